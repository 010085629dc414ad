/*
 * Holds twelve values for one record, which the constructor copies unchanged. aliqnac, aliqimp,
 * aliqestadual and aliqmunicipal are decimal and usable in arithmetic directly. aliq_ipi is a
 * string, like ncm and cest, so its text is kept exactly, leading zeros included.
 */
namespace EvreVik.ViewModel
{
    public class classNCM
    {
        public string ncm { get; set; }
        public string cest { get; set; }
        public string ex { get; set; }
        public string aliq_ipi { get; set; }
        public string descricao { get; set; }
        public decimal aliqnac { get; set; }
        public decimal aliqimp { get; set; }
        public decimal aliqestadual { get; set; }
        public decimal aliqmunicipal { get; set; }
        public string segmento { get; set; }
        public string item { get; set; }
        public string situacao { get; set; }



        /// <summary>
        /// No argument is checked, so null strings and negative decimals are stored as given.
        /// </summary>
        public classNCM(string ncm, string cest, string ex, string aliq_ipi, string descricao, decimal aliqnac, decimal aliqimp, decimal aliqestadual, decimal aliqmunicipal, string segmento, string item, string situacao)
        {
            this.ncm = ncm;
            this.cest = cest;
            this.ex = ex;
            this.aliq_ipi = aliq_ipi;
            this.descricao = descricao;
            this.aliqnac = aliqnac;
            this.aliqimp = aliqimp;
            this.aliqestadual = aliqestadual;
            this.aliqmunicipal = aliqmunicipal;
            this.segmento = segmento;
            this.item = item;
            this.situacao = situacao;

        }
    }
}
