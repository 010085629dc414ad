/*
 * Holds the same five values as typed data, with amounts as decimal and indpag as int. The
 * constructor assigns each argument to its matching property unchanged.
 */
namespace EvreVik.Selects
{
    public class classDetPag
    {
        public string metodo { get; set; }
        public decimal vdup { get; set; }
        public decimal pdv_vlr_recebido { get; set; }
        public int indpag { get; set; }
        public string xpag { get; set; }

        public classDetPag(string metodo, decimal vdup, decimal pdv_vlr_recebido, int indpag, string xpag)
        {
            this.metodo = metodo;
            this.vdup = vdup;
            this.pdv_vlr_recebido = pdv_vlr_recebido;
            this.indpag = indpag;
            this.xpag = xpag;
        }
    }
}
