/*
 * Carries three decimal amounts for one id_nfe, one each for nacional, estadual and municipal. No
 * total is computed here.
 */
namespace EvreVik.ViewModel
{
    public class ClassListImpIBPT
    {
        public int id_nfe { get; set; }
        public decimal ValorTributoNacional { get; set; }
        public decimal ValorTributoEstadual { get; set; }
        public decimal ValorTributoMunicipal { get; set; }

        /// <summary>
        /// All three amounts are decimal and taken in the order nacional, estadual, municipal, so
        /// the compiler cannot catch a swap.
        /// </summary>
        public ClassListImpIBPT(int id_nfe, decimal ValorTributoNacional, decimal ValorTributoEstadual, decimal ValorTributoMunicipal)
        {
            this.id_nfe = id_nfe;
            this.ValorTributoNacional = ValorTributoNacional;
            this.ValorTributoEstadual = ValorTributoEstadual;
            this.ValorTributoMunicipal = ValorTributoMunicipal;
        }
    }
}
