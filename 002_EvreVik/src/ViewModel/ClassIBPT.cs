/*
 * A plain data holder with an int id, the codigo and chave strings, and three decimal values, all
 * still settable after construction.
 */
namespace EvreVik.ViewModel
{
    public class ClassIBPT
    {
        public int id { get; set; }
        public string codigo { get; set; }
        public decimal nacionafederal { get; set; }
        public decimal estadual { get; set; }
        public decimal municipal { get; set; }
        public string chave { get; set; }

        /// <summary>
        /// Copies each argument into the property of the same name without validation. The three
        /// decimals are taken in the order nacionafederal, estadual, municipal.
        /// </summary>
        public ClassIBPT(int id, string codigo, decimal nacionafederal, decimal estadual, decimal municipal, string chave)
        {
            this.id = id;
            this.codigo = codigo;
            this.nacionafederal = nacionafederal;
            this.estadual = estadual;
            this.municipal = municipal;
            this.chave = chave;
        }
    }
}
