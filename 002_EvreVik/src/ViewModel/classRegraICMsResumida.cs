/*
 * Pairs a field name with a single rule string, both copied in by the constructor.
 */
namespace EvreVik.ViewModel
{
    public class classRegraICMsResumida
    {
        public string campo { get; set; }
        public string regra { get; set; }

        public classRegraICMsResumida(string campo, string regra)
        {
            this.campo = campo;
            this.regra = regra;
        }
    }

}
