/*
 * Carries one row of a nested item listing as plain settable properties: a link to a parent row, a
 * nivel depth, quantity, cost and validity fields, and display values such as a WPF Thickness.
 * Values arrive either through the positional constructor, which copies each argument straight
 * into the matching property, or one by one after the empty constructor. IsMyValorDesconsiderado
 * is the only derived member. It is recomputed from nivel and contem_estrutura on every read, so
 * it needs no refresh when either of them changes.
 */
using System;

namespace ViewModel {
    public class classViewEstrutura {
        /// <summary>
        /// Leaves every property at its default: numbers are 0, bools false and strings null, both
        /// DateTimes are DateTime.MinValue and the Thickness is all zero.
        /// </summary>
        public classViewEstrutura() { }
        public int index { get; set; }
        public int id { get; set; }
        public int id_pai { get; set; }
        public int idx_pai { get; set; }
        public string cod_pai { get; set; }
        public int id_prod { get; set; }
        public int id_grupo { get; set; }
        public string cod_prod { get; set; }
        public string descricao { get; set; }
        public decimal qtd { get; set; }
        public string unidade { get; set; }
        public decimal peso { get; set; }
        public bool flg_custo { get; set; }
        public bool check_list { get; set; }
        public bool packing_list { get; set; }
        public bool tercerizado { get; set; }
        public bool pasta { get; set; }
        public DateTime ini_validade { get; set; }
        public DateTime fim_validade { get; set; }
        public bool item_fantasma { get; set; }
        public bool contem_estrutura { get; set; }
        public bool item_valido { get; set; }
        public string img_contem_estrutura { get; set; }
        public decimal custo_com_imp { get; set; }
        public decimal custo_sem_imp { get; set; }
        public decimal custo_calc_com_imp { get; set; }
        public decimal custo_calc_sem_imp { get; set; }
        public string localizador { get; set; }
        public int nivel { get; set; }
        public int ax_padrao { get; set; }
        public bool controlar_estoque { get; set; }
        public decimal qtd_estq_pa { get; set; }
        public bool pode_mostrar { get; set; }
        /// <summary>
        /// A System.Windows.Thickness, so this class depends on the WPF framework assemblies.
        /// </summary>
        public System.Windows.Thickness endentacao { get; set; }
        public string seta { get; set; }
        public DateTime data_criacao { get; set; }

        /// <summary>
        /// True only for rows deeper than level 2 that do not contain a structure of their own. For
        /// example, nivel 3 with contem_estrutura false gives true, nivel 3 with contem_estrutura
        /// true gives false, and nivel 2 gives false either way.
        /// </summary>
        public bool IsMyValorDesconsiderado
        {
            get
            {
                // Any level of 2 or below ends here before contem_estrutura is read, including the
                // 0 of an unset property.
                if (this.nivel <= 2)
                    return false;

                // A row that contains a structure is never flagged, whatever its depth.
                if (this.contem_estrutura)
                    return false;

                return true;
            }
        }

        /// <summary>
        /// Parameter order differs from property order: idx_pai comes before id_pai here, so
        /// positional callers must pass them in this order. No argument is validated, and null
        /// strings are stored as null.
        /// </summary>
        public classViewEstrutura(int index, int id, int idx_pai, int id_pai, string cod_pai, int id_prod, int id_grupo, string cod_prod, string descricao, decimal qtd, string unidade, decimal peso, bool flg_custo, bool check_list, bool packing_list, bool tercerizado, bool pasta, DateTime ini_validade, DateTime fim_validade, bool item_fantasma, bool contem_estrutura, bool item_valido, string img_contem_estrutura, decimal custo_com_imp, decimal custo_sem_imp, decimal custo_calc_com_imp, decimal custo_calc_sem_imp, string localizador, int nivel, int ax_padrao, bool controlar_estoque, decimal qtd_estq_pa, bool pode_mostrar, System.Windows.Thickness endentacao, string seta, DateTime data_criacao) {
            this.index = index;
            this.id = id;
            this.idx_pai = idx_pai;
            this.id_pai = id_pai;
            this.cod_pai = cod_pai;
            this.id_prod = id_prod;
            this.id_grupo = id_grupo;
            this.cod_prod = cod_prod;
            this.descricao = descricao;
            this.qtd = qtd;
            this.unidade = unidade;
            this.peso = peso;
            this.flg_custo = flg_custo;
            this.check_list = check_list;
            this.packing_list = packing_list;
            this.tercerizado = tercerizado;
            this.pasta = pasta;
            this.ini_validade = ini_validade;
            this.fim_validade = fim_validade;
            this.item_fantasma = item_fantasma;
            this.contem_estrutura = contem_estrutura;
            this.item_valido = item_valido;
            this.img_contem_estrutura = img_contem_estrutura;
            this.custo_com_imp = custo_com_imp;
            this.custo_sem_imp = custo_sem_imp;
            this.custo_calc_com_imp = custo_calc_com_imp;
            this.custo_calc_sem_imp = custo_calc_sem_imp;
            this.localizador = localizador;
            this.nivel = nivel;
            this.ax_padrao = ax_padrao;
            this.controlar_estoque = controlar_estoque;
            this.qtd_estq_pa = qtd_estq_pa;
            this.pode_mostrar = pode_mostrar;
            this.endentacao = endentacao;
            this.seta = seta;
            this.data_criacao = data_criacao;
        }
    }
}
