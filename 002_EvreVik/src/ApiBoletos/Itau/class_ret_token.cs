/*
 * Receives the token JSON from ItauEnvio.BuscaToken; CriaBoleto reads access_token.
 */
using Newtonsoft.Json;

namespace EvreVik.ApiBoletos.Itau
{

    public class class_ret_token
    {
        public string access_token { get; set; }

        public int expires_in { get; set; }

        public string token_type { get; set; }
    }
}
