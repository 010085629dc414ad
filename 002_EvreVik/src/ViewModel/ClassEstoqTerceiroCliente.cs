/*
 * Holds one third-party stock record per client. It carries an id, the NF-e number and issue date,
 * the entry NF-e id, the client id and razaosocial, a devolvido flag, and a second id and name
 * pair (id_cli_tercerizado, cliente_tercerizado). The constructor assigns all nine values exactly
 * as passed.
 */
using System;

namespace EvreVik.ViewModel
{
    public class ClassEstoqTerceiroCliente
    {
        public int id { get; set; }
        public int num_nfe { get; set; }
        public DateTime data_emissao { get; set; }        
        public int id_nfe_entrada { get; set; }
        public int id_clifor { get; set; }
        public string razaosocial { get; set; }
        public bool devolvido { get; set; }
        public int id_cli_tercerizado { get; set; }
        public string cliente_tercerizado { get; set; }
        public ClassEstoqTerceiroCliente(int id, int num_nfe, DateTime data_emissao, int id_nfe_entrada, int id_clifor, string razaosocial, bool devolvido, int id_cli_tercerizado, string cliente_tercerizado)
        {
            this.id = id;
            this.num_nfe = num_nfe;
            this.data_emissao = data_emissao;
            this.id_nfe_entrada = id_nfe_entrada;
            this.id_clifor = id_clifor;
            this.razaosocial = razaosocial;
            this.devolvido = devolvido;
            this.id_cli_tercerizado = id_cli_tercerizado;
            this.cliente_tercerizado = cliente_tercerizado;
        }
    }
}
