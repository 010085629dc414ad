/*
 * Holds one merchandise-exchange line as a plain data carrier: the document and product ids, the
 * NFC-e number, quantity, value, ax_padrao and a status flag.
 */
namespace EvreVik.PDV_Telas.ClassesAux
{
    public class ClassAuxTrocaMerc
    {
        public int id_nfe { get; set; }
        public int id_prod { get; set; }
        public uint num_nfce { get; set; }
        public decimal qtd { get; set; }
        public decimal valor { get; set; }
        public int ax_padrao { get; set; }
        public bool status { get; set; }

        /// <summary>
        /// Every argument is copied to the property of the same name, so the object is complete
        /// once constructed.
        /// </summary>
        public ClassAuxTrocaMerc(int id_nfe, int id_prod, uint num_nfce, decimal qtd, decimal valor, int ax_padrao,bool status)
        {
            this.id_nfe = id_nfe;
            this.id_prod = id_prod;
            this.num_nfce = num_nfce;
            this.qtd = qtd;
            this.valor = valor;
            this.ax_padrao = ax_padrao;
            this.status = status;
        }
    }
}
