using System.Collections.Generic;
using System.Threading.Tasks;

namespace EvreVik.ViewModel
{
    public partial class classAlterTable
    {
        /// <summary>
        /// Upgrade script of each schema version, by the version it leads to. Version 1 is the
        /// schema BancoDados\zallenix.sql creates; the tree holds no script of a later version.
        /// </summary>
        private static readonly Dictionary<int, string> AlteracoesPorVersao = new Dictionary<int, string>();

        /// <summary>
        /// Brings the database from versaoBanco up to novaVersao one version at a time: each
        /// version's script goes through Atualiza, and the version reached is recorded in
        /// aux_zallenix.versao_banco. It stops at the first version with no script or whose script
        /// fails, so the database keeps the last version it really reached.
        /// </summary>
        public async void Alterar(string StrConn, int novaVersao, int versaoBanco)
        {
            strConex = StrConn;
            VersaoAtualBanco = versaoBanco;

            while (VersaoAtualBanco < novaVersao)
            {
                if (!AlteracoesPorVersao.TryGetValue(VersaoAtualBanco + 1, out string ALTERACOES))
                    break;
                if (!await Atualiza(ALTERACOES))
                    break;

                VersaoAtualBanco++;
                await GravaVersao(VersaoAtualBanco);
            }
        }

        private async Task GravaVersao(int versao)
        {
            using (Npgsql.NpgsqlConnection Conex = new Npgsql.NpgsqlConnection(strConex))
            {
                await Conex.OpenAsync();
                using (Npgsql.NpgsqlCommand pgCom = new Npgsql.NpgsqlCommand("update aux_zallenix set versao_banco = @versao;", Conex))
                {
                    pgCom.Parameters.AddWithValue("versao", (short)versao);
                    await pgCom.ExecuteNonQueryAsync();
                }
            }
        }
    }
}
