using ViewModel;
using Xunit;

namespace EvreVik.Tests.Sistema
{
    /// <summary>
    /// The version/licence row (aux_zallenix id 1) as the start checks read it through ListaVersao.
    /// MainWindow's sGerais (EvreVik.Selects.Controles) holds an App field, so it
    /// can't be loaded without WPF; ViewModel.ClassControles runs the same ListaVersao, line for line.
    /// </summary>
    [Collection("Banco")]
    public class LicencaTests
    {
        private readonly Banco banco;

        public LicencaTests(Banco banco)
        {
            this.banco = banco;
            SharedVariables.apps.StrConn = banco.StrConn;
            SharedVariables.apps.VersaoWeb = false;
        }

        [Fact]
        public async System.Threading.Tasks.Task StartChecksReadNoPurchaseTheOfflineCounterAndTheSchemaVersion()
        {
            // Over 150 offline-trial days: AtualizaBancoDados hides login and shows GridFraude.
            // The value differs from the read's default (0), so a column the read misses shows.
            banco.Executar("update aux_zallenix set verif_ssl_net = 151 where id = 1");
            try
            {
                var linha = Assert.Single(await new ClassControles().ListaVersao(banco.StrConn));

                // Empty comprado: BuscaLicenca shows GridFraude and returns -1 (locked).
                Assert.Equal("", linha.comprado);
                Assert.Equal(151, linha.verif_ssl_net);
                // tipo_versao is "L", the plan MainWindow gives a licence that names none, not the
                // full plan "F" a NULL would read as; versao_banco equals MainWindow's
                // newVersaoDataBase (1), so AtualizaBancoDados runs no schema upgrade
                // (classAlterTable.Alterar).
                Assert.Equal("L", linha.tipo_versao);
                Assert.Equal(1, linha.versao_banco);
            }
            finally
            {
                banco.Executar("update aux_zallenix set verif_ssl_net = 0 where id = 1");
            }
        }
    }
}
