/*
 * Plain data carrier with ten public read-write properties, each filled by the single constructor
 * from the argument of the same name. No member computes or validates anything.
 */
namespace EvreVik.ViewModel
{
    public class ClassAuxServ
    {
        public int id { get; set; }

        public int id_prod_serv { get; set; }

        public int id_prod { get; set; }

        public string codigo { get; set; }
        
        public string descricao { get; set; }

        public string unid_uso { get; set; }
        
        public decimal qtd { get; set; }
        
        public decimal vlr_unitario { get; set; }
        
        public decimal vlr_total { get; set; }

        public bool servico { get; set; }

        /// <summary>
        /// vlr_total is stored exactly as passed and is not derived from qtd times vlr_unitario. A
        /// caller that later changes qtd or vlr_unitario must set vlr_total too.
        /// </summary>
        public ClassAuxServ(int id, int id_prod_serv, int id_prod, string codigo, string descricao, string unid_uso,
                            decimal qtd, decimal vlr_unitario, decimal vlr_total, bool servico)
        {
            this.id = id;
            this.id_prod_serv = id_prod_serv;
            this.id_prod = id_prod;
            this.codigo = codigo;
            this.descricao = descricao;
            this.unid_uso = unid_uso;
            this.qtd = qtd;
            this.vlr_unitario = vlr_unitario;
            this.vlr_total = vlr_total;
            this.servico = servico;
        }
    }
}
