/*
 * Groups the address fields of one record that points to another record through id_nfs; the only
 * constructor copies every argument as given.
 */
namespace ViewModel
{
    public class ClassNFsDadosObra
    {
        public int id { get; set; }
        /// <summary>
        /// Links this record to another by its id; the class itself never checks that such a record
        /// exists.
        /// </summary>
        public int id_nfs { get; set; }
        public string xlog_obra { get; set; }
        public string xcompl_obra { get; set; }
        public string vnumero_obra { get; set; }
        public string xbairro_obra { get; set; }
        public string xcep_obra { get; set; }
        /// <summary>
        /// Each place is held twice, as an int code (ccidade_obra, cpais_obra) and as text
        /// (xcidade_obra, xpais_obra); nothing here keeps each pair consistent.
        /// </summary>
        public int ccidade_obra { get; set; }
        public string xcidade_obra { get; set; }
        public string xuf_obra { get; set; }
        public int cpais_obra { get; set; }
        public string xpais_obra { get; set; }

        /// <summary>
        /// The twelve parameters follow the property order, so arguments bind by position; swapping
        /// two of the many string parameters still compiles.
        /// </summary>
        public ClassNFsDadosObra(int id, int id_nfs, string xlog_obra, string xcompl_obra, string vnumero_obra, string xbairro_obra, string xcep_obra, int ccidade_obra, string xcidade_obra, string xuf_obra, int cpais_obra, string xpais_obra)
        {
            this.id = id;
            this.id_nfs = id_nfs;
            this.xlog_obra = xlog_obra;
            this.xcompl_obra = xcompl_obra;
            this.vnumero_obra = vnumero_obra;
            this.xbairro_obra = xbairro_obra;
            this.xcep_obra = xcep_obra;
            this.ccidade_obra = ccidade_obra;
            this.xcidade_obra = xcidade_obra;
            this.xuf_obra = xuf_obra;
            this.cpais_obra = cpais_obra;
            this.xpais_obra = xpais_obra;
        }

    }
}
