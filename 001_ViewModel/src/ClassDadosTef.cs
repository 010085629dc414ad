/*
 * A plain data holder. The constructor copies its five arguments unchanged into the same-named
 * public properties and validates nothing, so max_parcelas may be any int, including zero or
 * negative, and quem_paga_taxa may be null.
 */
namespace ViewModel
{
    public class ClassDadosTef
    {
        public int id { get; set; }
        public bool status { get; set; }
        public bool pode_parcelar { get; set; }
        public int max_parcelas { get; set; }
        public string quem_paga_taxa { get; set; }

        public ClassDadosTef(int id, bool status, bool pode_parcelar,int max_parcelas, string quem_paga_taxa)
        {
            this.id = id;
            this.status = status;
            this.pode_parcelar = pode_parcelar;
            this.max_parcelas = max_parcelas;
            this.quem_paga_taxa = quem_paga_taxa;
        }
    }
}
