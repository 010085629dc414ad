/*
 * Typed and text forms of one record type. classEstrutura holds 28 parsed values set through one
 * positional constructor, and RootEstrutura wraps a rows array of RowEstrutura whose values are
 * all strings. The text row names the unit unid_uso instead of unidade, adds data_criacao, and
 * lacks nivel and img_contem_estrutura. A caller mapping rows to classEstrutura must therefore
 * compute or supply those two. RootobjectEstruturaQtd and RowEstruturaQtd carry only id, id_pai,
 * id_prod and qtd.
 */
using System;

namespace ViewModel //Define o Escopo
{
    public class classEstrutura
    {
        public int id { get; set; }
        public int id_pai { get; set; }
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
        public string localizador { get; set; }

        /// <summary>
        /// Set only from the constructor argument. RowEstrutura has no nivel field, so the code
        /// that builds the object supplies it.
        /// </summary>
        public int nivel { get; set; }

        public int ax_padrao { get; set; }
        public Boolean controlar_estoque { get; set; }
        public Decimal qtd_estq_pa { get; set; }

        /// <summary>
        /// The parameter order differs from RowEstrutura's field order. Here pasta follows
        /// tercerizado, but in the row it follows contem_estrutura. Here the two cost values come
        /// after img_contem_estrutura, but in the row they come before flg_custo. A positional
        /// mapping must follow this list, not the row. Arguments are stored unchanged, and nothing
        /// checks that ini_validade precedes fim_validade.
        /// </summary>
        public classEstrutura(int id, int id_pai, string cod_pai, int id_prod, int id_grupo, string cod_prod, string descricao,
                              decimal qtd, string unidade, decimal peso, bool flg_custo, bool check_list,
                              bool packing_list, bool tercerizado, bool pasta, DateTime ini_validade, DateTime fim_validade, bool item_fantasma,
                              bool contem_estrutura, bool item_valido, string img_contem_estrutura, decimal custo_com_imp, decimal custo_sem_imp, 
                              string localizador,int nivel,
                              int ax_padrao, Boolean controlar_estoque, decimal qtd_estq_pa)
        {
            this.id = id;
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
            this.localizador = localizador;
            this.nivel = nivel;
            this.ax_padrao = ax_padrao;
            this.controlar_estoque = controlar_estoque;
            this.qtd_estq_pa = qtd_estq_pa;
        }
    }

    public class RootEstrutura
    {
        public RowEstrutura[] rows { get; set; }
    }

    public class RowEstrutura
    {
        public string id { get; set; }
        public string id_pai { get; set; }
        public string cod_pai { get; set; }
        public string id_prod { get; set; }
        public string id_grupo { get; set; }
        public string cod_prod { get; set; }
        public string descricao { get; set; }
        public string qtd { get; set; }
        public string unid_uso { get; set; }
        public string peso { get; set; }
        public string custo_com_imp { get; set; }
        public string custo_sem_imp { get; set; }
        /// <summary>
        /// Booleans arrive as text. bool.Parse accepts only true or false in any letter case, so
        /// other spellings need explicit handling.
        /// </summary>
        public string flg_custo { get; set; }
        public string check_list { get; set; }
        public string packing_list { get; set; }
        public string tercerizado { get; set; }
        /// <summary>
        /// Dates arrive as text and must be parsed to fill the DateTime properties of
        /// classEstrutura.
        /// </summary>
        public string ini_validade { get; set; }
        public string fim_validade { get; set; }
        public string item_fantasma { get; set; }

        public string contem_estrutura { get; set; }
        public string pasta { get; set; }
        public string item_valido { get; set; }
        public string localizador { get; set; }

        public string ax_padrao { get; set; }
        public string controlar_estoque { get; set; }
        public string qtd_estq_pa { get; set; }
        /// <summary>
        /// Has no counterpart in classEstrutura.
        /// </summary>
        public string data_criacao { get; set; }

    }

    public class RootobjectEstruturaQtd
    {
        public RowEstruturaQtd[] rows { get; set; }
    }

    /// <summary>
    /// A lighter row with only four values, all as text. id, id_pai and id_prod need parsing before
    /// they can be compared with the int fields of classEstrutura.
    /// </summary>
    public class RowEstruturaQtd
    {
        public string id { get; set; }
        public string id_pai { get; set; }
        public string id_prod { get; set; }
        public string qtd { get; set; }
    }
}
