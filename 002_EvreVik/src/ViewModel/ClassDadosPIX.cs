/*
 * Holds the PIX settings for one bank account row: the key type and key, the client_id and
 * client_secret pair, the beneficiary name, the city and two bool flags. The constructor copies
 * each argument into the property of the same name without checks, so empty or null strings pass
 * through unchanged.
 */
namespace EvreVik.ViewModel
{
    public class ClassDadosPIX
    {
        public int id { get; set; }
        public int id_banco_contas { get; set; }
        public string tipo_chave { get; set; }
        public string chave { get; set; }
        public string client_id { get; set; }
        public string client_secret { get; set; }
        public string benficiario { get; set; }       
        public string cidade { get; set; }
        public bool flg_usar_pdv { get; set; }
        public bool flg_consulta_pix { get; set; }
        public ClassDadosPIX(int id, int id_banco_contas, string tipo_chave, string chave, string client_id, string client_secret, string benficiario, string cidade, bool flg_usar_pdv, bool flg_consulta_pix)
        {
            this.id = id;
            this.id_banco_contas = id_banco_contas;
            this.tipo_chave = tipo_chave;
            this.chave = chave;
            this.client_id = client_id;
            this.client_secret = client_secret;
            this.benficiario = benficiario;            
            this.cidade = cidade;
            this.flg_usar_pdv = flg_usar_pdv;
            this.flg_consulta_pix = flg_consulta_pix;
        }
    }
}
