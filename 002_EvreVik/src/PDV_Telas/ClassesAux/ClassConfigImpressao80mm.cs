/*
 * Carries the saved margin settings for one printer id; ClassImprimeQRCodePix reads the row for a
 * printer and writes these four margins, in centimetres, into the report device info.
 */
namespace EvreVik.PDV_Telas.ClassesAux
{
    public class ClassConfigImpressao80mm
    {
        public int id { get; set; }
        public int id_impressora { get; set; }
        /// <summary>
        /// Margins are decimals, so their ToString output follows the current culture's decimal
        /// separator.
        /// </summary>
        public decimal margin_top { get; set; }
        public decimal margin_left { get; set; }
        public decimal margin_right { get; set; }
        public decimal margin_bottom { get; set; }

        public ClassConfigImpressao80mm(int id, int id_impressora, decimal margin_top, decimal margin_left, decimal margin_right, decimal margin_bottom)
        {
            this.id = id;
            this.id_impressora = id_impressora;
            this.margin_top = margin_top;
            this.margin_left = margin_left;
            this.margin_right = margin_right;
            this.margin_bottom = margin_bottom;
        }
    }
}
