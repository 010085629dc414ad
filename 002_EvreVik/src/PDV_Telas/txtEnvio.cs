/*
 * Wraps one string, given at construction, in a settable Texto property.
 */
namespace EvreVik.PDV_Telas
{
    public class txtEnvio
    {
        public string Texto { get; set; }

        public txtEnvio(string Texto)
        {
            this.Texto = Texto;
        }
    }
}
