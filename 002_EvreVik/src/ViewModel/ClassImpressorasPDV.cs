/*
 * Holds one printer entry for an id_caixa, with name, location and tipo_papel text. The
 * constructor copies the five arguments as given, so a null string stays null.
 */
namespace EvreVik.ViewModel
{
    public class ClassImpressorasPDV
    {
        public int id { get; set; }
        public int id_caixa { get; set; }
        public string nome_impressora { get; set; }
        public string local_impressora { get; set; }
        public string tipo_papel { get; set; }

        public ClassImpressorasPDV(int id, int id_caixa, string nome_impressora, string local_impressora, string tipo_papel)
        {
            this.id = id;
            this.id_caixa = id_caixa;
            this.nome_impressora = nome_impressora;
            this.local_impressora = local_impressora;
            this.tipo_papel = tipo_papel;
        }
    }
}
