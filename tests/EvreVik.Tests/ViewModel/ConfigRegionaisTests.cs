using System;
using System.IO;
using Microsoft.Data.Sqlite;
using ViewModel;
using Xunit;

namespace EvreVik.Tests.ViewModel
{
    /// <summary>
    /// The local SQLite settings store, on a file in a temp folder. The program reads it through
    /// SharedVariables.apps.SqliteConx, which names the file ConfigRegionais writes.
    /// </summary>
    [Collection("SQLite")]
    public class ConfigRegionaisTests : IDisposable
    {
        private readonly string pasta = Path.Combine(Path.GetTempPath(), "evrevik-sqlite-" + Guid.NewGuid().ToString("N"));

        public ConfigRegionaisTests()
        {
            Directory.CreateDirectory(pasta);
            ConfigRegionais.sqliteFile = Path.Combine(pasta, "ConfigRegionais.db");
            SharedVariables.apps.SqliteConx = ConfigRegionais.sqliteFile;
        }

        public void Dispose()
        {
            SqliteConnection.ClearAllPools();
            Directory.Delete(pasta, true);
        }

        private object Valor(string sql)
        {
            using (var con = new SqliteConnection("Data Source=" + ConfigRegionais.sqliteFile))
            {
                con.Open();
                using (var cmd = new SqliteCommand(sql, con))
                    return cmd.ExecuteScalar();
            }
        }

        [Fact]
        public void NewFileGetsTheDefaultConnectionAtTheCurrentVersion()
        {
            var config = new ConfigRegionais();

            Assert.Equal(11, config.Versao());
            Assert.Equal(1, config.MaxId());
            Assert.Equal("S", Valor("select preferencial from ConfigGerais where id = 1"));
            Assert.Equal("pdv+caixa", Valor("select pdv_modo from ConfigGerais where id = 1"));
        }

        [Fact]
        public void OldFileIsUpgradedStepByStep()
        {
            using (var con = new SqliteConnection("Data Source=" + ConfigRegionais.sqliteFile))
            {
                con.Open();
                using (var cmd = new SqliteCommand(
                    "CREATE TABLE ConfigGerais (id INTEGER PRIMARY KEY AUTOINCREMENT, NomeConexao TEXT, preferencial TEXT);" +
                    "CREATE TABLE vesao_db (versao INTEGER); insert into vesao_db (versao) values (5);" +
                    "insert into ConfigGerais (NomeConexao, preferencial) values ('SSL', 'S');", con))
                    cmd.ExecuteNonQuery();
            }

            var config = new ConfigRegionais();

            Assert.Equal(11, config.Versao());
            Assert.Equal("pdv+caixa", Valor("select pdv_modo from ConfigGerais where id = 1"));
            Assert.Equal("N", Valor("select VersaoWeb from ConfigGerais where id = 1"));
            Assert.Equal(80L, Valor("select tipo_bobina from ConfigGerais where id = 1"));
            Assert.Equal(1L, Valor("select count(*) from TelaContasReceber"));
            Assert.True(config.InsertLogErroOP(7, "sem estoque"));
            Assert.Equal(0L, Valor("select transmitido from LogErrosOP where num_op = 7"));
        }

        [Fact]
        public void PrintLayoutFallsBackToTheBuiltInOneUntilARowIsStored()
        {
            var config = new ConfigRegionais();

            Assert.Equal(0, Assert.Single(config.BuscaConfigImpressao(1)).id);

            int id = config.VerificaSeJaTemInsert(1, 58);

            var layout = Assert.Single(config.BuscaConfigImpressao(1));
            Assert.Equal(id, layout.id);
            Assert.Equal(58, layout.bobina);
            Assert.Equal(id, config.VerificaSeJaTemInsert(1, 58));
        }
    }
}
