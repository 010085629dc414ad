/*
 * Holds one group's descricao, its decimal qtd_franq, vlr_franquia and vlr_ex_imp, and an ativo
 * flag.
 */
namespace EvreVik.ViewModel
{
    public class ClassOutsourcingGrupo
    {
        public int id { get; set; }
        public string descricao { get; set; }
        public decimal qtd_franq { get; set; }
        public decimal vlr_franquia { get; set; }
        public decimal vlr_ex_imp { get; set; }
        /// <summary>
        /// ativo is stored as given; this class does not filter out inactive groups.
        /// </summary>
        public bool ativo { get; set; }

        public ClassOutsourcingGrupo(int id, string descricao, decimal qtd_franq, decimal vlr_franquia, decimal vlr_ex_imp, bool ativo)
        {
            this.id = id;
            this.descricao = descricao;
            this.qtd_franq = qtd_franq;
            this.vlr_franquia = vlr_franquia;
            this.vlr_ex_imp = vlr_ex_imp;
            this.ativo = ativo;
        }
    }
}
