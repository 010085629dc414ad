/*
 * Keeps an id with the CaminhoCetificado and SenhaCertificado strings exactly as passed. Nothing
 * here opens, checks or alters either value, and both may be null.
 */
namespace EvreVik.ViewModel
{
   public class classConfigGeral_Dados
    {
        public int id { get; set; }
        public string CaminhoCetificado { get; set; }
        public string SenhaCertificado { get; set; }

        public classConfigGeral_Dados(int id, string CaminhoCetificado, string SenhaCertificado)
        {
            this.id = id;
            this.CaminhoCetificado = CaminhoCetificado;
            this.SenhaCertificado = SenhaCertificado;
        }
    }
}
