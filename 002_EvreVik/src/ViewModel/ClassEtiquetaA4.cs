/*
 * Holds one label: its number numEtiq and the three text lines txt_1 to txt_3, all set from the
 * constructor arguments as given.
 */
namespace EvreVik.ViewModel
{
    public class ClassEtiquetaA4
    {
        public int numEtiq { get; set; }
        public string  txt_1 { get; set; }
        public string txt_2 { get; set; }
        public string txt_3 { get; set; }
        public ClassEtiquetaA4(int numEtiq, string txt_1, string txt_2, string txt_3)
        {
            this.numEtiq = numEtiq;
            this.txt_1 = txt_1;
            this.txt_2 = txt_2;
            this.txt_3 = txt_3;
            
        }
    }
}
