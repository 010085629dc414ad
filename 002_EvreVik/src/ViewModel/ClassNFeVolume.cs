/*
 * Describes one volume entry for the NFe given by id_nfe: an int qvol, the especie, sigla, marca
 * and num_vol texts, and two decimal weights.
 */
namespace EvreVik.ViewModel
{
    public class ClassNFeVolume
    {
        public int id { get; set; }
        public int id_nfe{ get; set; }
        public int qvol { get; set; }
        public string especie { get; set; }
        public string sigla { get; set; }
        public string marca { get; set; }
        /// <summary>
        /// num_vol is text, unlike the int qvol, so volume numbers keep any non-digit characters.
        /// </summary>
        public string num_vol { get; set; }
        /// <summary>
        /// The two weights are set independently; nothing here checks that peso_bruto is at least
        /// peso_liq.
        /// </summary>
        public decimal peso_liq { get; set; }
        public decimal peso_bruto { get; set; }

        public ClassNFeVolume(int id, int id_nfe, int qvol, string especie, string sigla, string marca, string num_vol, decimal peso_liq, decimal peso_bruto)
        {
            this.id = id;
            this.id_nfe = id_nfe;
            this.qvol = qvol;
            this.especie = especie;
            this.sigla = sigla;
            this.marca = marca;
            this.num_vol = num_vol;
            this.peso_liq = peso_liq;
            this.peso_bruto = peso_bruto;
        }
    }
}
