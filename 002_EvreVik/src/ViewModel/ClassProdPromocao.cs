/*
 * Fifteen-property product row whose constructor copies each argument in order. It has no computed
 * members, so every value that looks derived comes in from the caller.
 */
using System;

namespace EvreVik.ViewModel
{
    public class ClassProdPromocao
    {
        public int id_prod { get; set; }

        public int id_grupo { get; set; }

        public string codigo { get; set; }

        public string descricao { get; set; }

        public decimal em_estoque { get; set; }

        public string unid_uso { get; set; }

        public int ax_padrao { get; set; }

        public decimal vlr_normal_venda { get; set; }

        public bool em_promocao { get; set; }

        public DateTime data_ini_promo { get; set; }

        public DateTime data_fim_promo { get; set; }

        public decimal prc_desc_promo { get; set; }

        /// <summary>
        /// vlr_desc_promo is stored independently of prc_desc_promo and vlr_normal_venda; changing
        /// either of those later does not update it.
        /// </summary>
        public decimal vlr_desc_promo { get; set; }

        /// <summary>
        /// enviar is a string, not a bool, and is copied unchanged.
        /// </summary>
        public string enviar { get; set; }

        /// <summary>
        /// promocao_valida is a stored bool, not computed from data_ini_promo and data_fim_promo
        /// the way ClassProdDescQtd.status is. It keeps whatever the caller set even after the date
        /// window passes, and em_promocao is independent of it.
        /// </summary>
        public bool promocao_valida { get; set; }

        public ClassProdPromocao(int id_prod, int id_grupo, string codigo, string descricao, decimal em_estoque,
                                string unid_uso, int ax_padrao, decimal vlr_normal_venda, bool em_promocao, DateTime data_ini_promo,
                                DateTime data_fim_promo, decimal prc_desc_promo, decimal vlr_desc_promo, string enviar, bool promocao_valida)
        {
            this.id_prod = id_prod;
            this.id_grupo = id_grupo;
            this.codigo = codigo;
            this.descricao = descricao;
            this.em_estoque = em_estoque;
            this.unid_uso = unid_uso;
            this.ax_padrao = ax_padrao;
            this.vlr_normal_venda = vlr_normal_venda;
            this.em_promocao = em_promocao;
            this.data_ini_promo = data_ini_promo;
            this.data_fim_promo = data_fim_promo;
            this.prc_desc_promo = prc_desc_promo;
            this.vlr_desc_promo = vlr_desc_promo;
            this.enviar = enviar;
            this.promocao_valida = promocao_valida;
        }
    }
}
