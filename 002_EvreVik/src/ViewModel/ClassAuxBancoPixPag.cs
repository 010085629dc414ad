/*
 * Holds one bank account's Pix settings, twelve values set together through the single
 * constructor.
 */
namespace EvreVik.ViewModel
{
    /// <summary>
    /// There is no parameterless constructor, so every instance must be built with all twelve
    /// values in the constructor's order.
    /// </summary>
    public class ClassAuxBancoPixPag
    {
        public int id_banco_contas { get; set; }
        public string cod_banco { get; set; }
        public string NomeBanco { get; set; }
        public string Conta { get; set; }
        public string ChavePix { get; set; }
        public string client_id { get; set; }
        /// <summary>
        /// Kept as plain text in memory, like Token below.
        /// </summary>
        public string client_secret { get; set; }
        public string Token { get; set; }
        /// <summary>
        /// An integer expiry value; its unit is not set anywhere in this class.
        /// </summary>
        public int pix_expires_in { get; set; }
        public string pix_url_token { get; set; }
        public string pix_url_consulta_receb { get; set; }
        /// <summary>
        /// Boolean flag kept next to the query URL; nothing here reads it.
        /// </summary>
        public bool flg_consulta_pix { get; set; }

        public ClassAuxBancoPixPag(int id_banco_contas,
                                    string cod_banco,
                                    string NomeBanco,
                                    string Conta,
                                    string ChavePix,
                                    string client_id,
                                    string client_secret,
                                    string Token,
                                    int pix_expires_in,
                                    string pix_url_token,
                                    string pix_url_consulta_receb,
                                    bool flg_consulta_pix
            )
        {
            this.id_banco_contas = id_banco_contas;
            this.cod_banco = cod_banco;
            this.NomeBanco = NomeBanco;
            this.Conta = Conta;
            this.ChavePix = ChavePix;
            this.client_id = client_id;
            this.client_secret = client_secret;
            this.Token = Token;
            this.pix_expires_in = pix_expires_in;
            this.pix_url_token = pix_url_token;
            this.pix_url_consulta_receb = pix_url_consulta_receb;
            this.flg_consulta_pix = flg_consulta_pix;
        }
    }
}
