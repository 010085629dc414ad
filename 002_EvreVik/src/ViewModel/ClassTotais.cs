/*
 * Holds summed figures for one id_grupo: descricao, qtd_franq, the vlr_franquia and vlr_extra
 * values, utilizado and excedido counts, total_ex and total_pagar.
 */
namespace EvreVik.ViewModel
{
    public class ClassTotais
    {
        public int id_grupo { get; set; }
        public string descricao { get; set; }
        public decimal qtd_franq { get; set; }
        public decimal vlr_extra { get; set; }
        public decimal vlr_franquia { get; set; }
        public int utilizado { get; set; }
        public int excedido { get; set; }
        public decimal total_ex { get; set; }
        public decimal total_pagar { get; set; }

        /// <summary>
        /// The parameters list vlr_franquia before vlr_extra, the reverse of the property order;
        /// assignment is by name. Passing 100m then 0.05m in those two slots sets vlr_franquia to
        /// 100 and vlr_extra to 0.05.
        /// </summary>
        public ClassTotais(int id_grupo ,string descricao, decimal qtd_franq, decimal vlr_franquia, decimal vlr_extra, int utilizado, int excedido, decimal total_ex, decimal total_pagar)
        {
            this.id_grupo = id_grupo;
            this.descricao = descricao;
            this.qtd_franq = qtd_franq;
            this.vlr_extra = vlr_extra;
            this.vlr_franquia = vlr_franquia;
            this.utilizado = utilizado;
            this.excedido = excedido;
            this.total_ex = total_ex;
            this.total_pagar = total_pagar;
        }
    }
}
