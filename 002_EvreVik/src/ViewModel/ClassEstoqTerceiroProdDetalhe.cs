/*
 * Describes one product line. It links an entry NF-e id to an exit NF-e id and number with its
 * issue date, and names the product by id, code and description. It also carries qtd_devolvida and
 * qtd_Terceiro with their unit.
 */
using System;

namespace EvreVik.ViewModel
{
    public class ClassEstoqTerceiroProdDetalhe
    {
        public int id_nfe_entrada { get; set; }
        public int id_nfe_saida { get; set; }
        public int num_nfe_saida { get; set; }
        public DateTime data_emissao { get; set; }
        public int id_prod { get; set; }
        public string codigo { get; set; }
        public string descricao { get; set; }
        /// <summary>
        /// Both quantities are decimals stored as given; nothing here relates one to the other or
        /// to unidade.
        /// </summary>
        public decimal qtd_devolvida { get; set; }
        public decimal qtd_Terceiro { get; set; }
        public string unidade { get; set; }
        public ClassEstoqTerceiroProdDetalhe(int id_nfe_entrada, int id_nfe_saida, int num_nfe_saida, DateTime data_emissao, int id_prod, string codigo, string descricao, decimal qtd_devolvida,  decimal qtd_Terceiro, string unidade)
        {
            this.id_nfe_entrada = id_nfe_entrada;
            this.id_nfe_saida = id_nfe_saida;
            this.num_nfe_saida = num_nfe_saida;
            this.data_emissao = data_emissao;
            this.id_prod = id_prod;
            this.codigo = codigo;
            this.descricao = descricao;            
            this.qtd_devolvida = qtd_devolvida;
            this.qtd_Terceiro = qtd_Terceiro;
            this.unidade = unidade;
        }
    }
}
