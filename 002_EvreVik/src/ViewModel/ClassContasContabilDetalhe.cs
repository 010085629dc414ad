/*
 * Carries one detail line for an account: a client id and name, a decimal amount, the account
 * description and a note, and the month and year as separate ints. The constructor copies each
 * value as given.
 */
namespace EvreVik.ViewModel
{
    public class ClassContasContabilDetalhe
    {
        
        public int id_clifor { get; set; }        
        public string razaosocial { get; set; }
        public decimal vdup { get; set; }
        public string desc_conta { get; set; }
        public string obs { get; set; }
        /// <summary>
        /// mes and ano are not checked, so keeping the month within 1 to 12 is up to the caller.
        /// </summary>
        public int mes { get; set; }
        public int ano { get; set; }
        public ClassContasContabilDetalhe(int id_clifor, string razaosocial, decimal vdup, string desc_conta, string obs, int mes, int ano)
        {
            this.id_clifor = id_clifor;         
            this.razaosocial = razaosocial;
            this.vdup = vdup;
            this.desc_conta=desc_conta;
            this.obs = obs;    
            this.mes = mes;
            this.ano = ano;

        }
    }
}
