/*
 * Holds one ClassImpostoPadrao row: string code fields, decimal rates, int cfop and mode values,
 * desc_cst text and a utilizar flag. It has no logic; the constructor only copies its 24 arguments
 * into the matching properties.
 */
namespace EvreVik.ViewModel
{
    public class ClassImpostoPadrao
    {
        public int id { get; set; }
        public int prod_origem { get; set;}
        public string extipi{ get; set; }
        /// <summary>
        /// The cst_* and enq_ipi values are strings, so codes keep any leading zeros. The int
        /// cfop_entrada and cfop_saida fields below would not keep them.
        /// </summary>
        public string cst_ipi { get; set; }
        public string enq_ipi { get; set; }
        public string cst_icms { get; set; }
        public decimal aliq_icms { get; set; }
        public decimal aliq_icms_redu { get; set; }
        public string cst_pis { get; set; }
        public string cst_cofins { get; set; }
        public int cfop_entrada { get; set; }
        public int cfop_saida { get; set; }
        public int modbc { get; set; }
        public decimal pcredsn { get; set; }
        public decimal predbc { get; set; }
        public int modbcst { get; set; }
        public decimal pmvast { get; set; }
        public decimal picmsst { get; set; }
        public decimal predbcst { get; set; }
        public decimal icms_pfcpst { get; set; }
        public decimal aliq_pis { get; set; }
        public decimal aliq_cofins { get; set; }
        public string desc_cst { get; set; }
        public bool utilizar { get; set; }

        /// <summary>
        /// All 24 parameters are positional, and long runs share one type. For example, pmvast,
        /// picmsst, predbcst, icms_pfcpst, aliq_pis and aliq_cofins are all decimal, so a swapped
        /// pair still compiles and callers must follow this exact order.
        /// </summary>
        public ClassImpostoPadrao(int id,int prod_origem ,string extipi,string cst_ipi,string enq_ipi,string cst_icms,decimal aliq_icms,decimal aliq_icms_redu, string cst_pis, string cst_cofins,
            int cfop_entrada,int cfop_saida,int modbc,decimal pcredsn, decimal predbc,int modbcst, decimal pmvast, decimal picmsst, decimal predbcst, decimal icms_pfcpst,decimal aliq_pis, decimal aliq_cofins,
            string desc_cst, bool utilizar)
        {
            this.id = id;
            this.prod_origem = prod_origem;
            this.extipi = extipi;
            this.cst_ipi = cst_ipi;
            this.enq_ipi = enq_ipi;
            this.cst_icms = cst_icms;
            this.aliq_icms = aliq_icms;
            this.aliq_icms_redu = aliq_icms_redu;
            this.cst_pis = cst_pis;
            this.cst_cofins = cst_cofins;
            this.cfop_entrada = cfop_entrada;
            this.cfop_saida = cfop_saida;
            this.modbc = modbc;
            this.pcredsn = pcredsn;
            this.predbc = predbc;
            this.modbcst = modbcst;
            this.pmvast = pmvast;
            this.picmsst = picmsst;
            this.predbcst = predbcst;
            this.icms_pfcpst = icms_pfcpst;
            this.aliq_pis = aliq_pis;
            this.aliq_cofins = aliq_cofins;
            this.desc_cst = desc_cst;
            this.utilizar = utilizar;
        }
    }
}
