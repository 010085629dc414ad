/*
 * Stores an int id with two strings, tipo and decriClassif, exactly as the constructor receives
 * them. Nothing is trimmed or checked.
 */
namespace EvreVik.ViewModel
{
    public class classClassificacaoProd
    {
        public int id { get; set; }
        public string tipo { get; set; }
        public string decriClassif { get; set; }

        public classClassificacaoProd(int id, string tipo, string decriClassif)
        {
            this.id = id;
            this.tipo = tipo;
            this.decriClassif = decriClassif;
        }
    }
}
