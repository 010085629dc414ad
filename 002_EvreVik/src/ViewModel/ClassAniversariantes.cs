/*
 * Holds one customer sales summary row. It has an id, name and phone texts, and three decimal
 * figures. The constructor sets every property from the argument of the same name, and all
 * properties stay settable afterwards.
 */
namespace EvreVik.ViewModel
{
    public class ClassAniversariantes
    {                
        public int id_clifor { get; set; }        
        public string razaosocial { get; set; }
        public string fone { get; set; }
        public decimal tot_vendas { get; set; }
        public decimal tickt_medio { get; set; }
        public decimal qtd_vendas { get; set; }
        public ClassAniversariantes(int id_clifor, string razaosocial, string fone, decimal tot_vendas, decimal tickt_medio, decimal qtd_vendas)
        {
            this.id_clifor = id_clifor;
            this.razaosocial = razaosocial;
            this.fone = fone;
            this.tot_vendas = tot_vendas;
            this.tickt_medio = tickt_medio;
            this.qtd_vendas = qtd_vendas;
        }
    }
}
