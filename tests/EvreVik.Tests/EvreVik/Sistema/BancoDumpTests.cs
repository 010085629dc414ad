using System;
using System.IO;
using Npgsql;
using Xunit;

namespace EvreVik.Tests.Sistema
{
    /// <summary>
    /// The PostgreSQL tutorial's restore (tuto_postgres.RestauraBanco): pg_restore of the shipped
    /// BancoDados/zallenix.dmp as zallenix into an empty database that zallenix owns. The control is a
    /// WPF UserControl, so the test runs pg_restore with the arguments RestauraBanco builds.
    /// </summary>
    [Collection("Banco")]
    public class BancoDumpTests
    {
        [Fact]
        public void TheShippedDumpRestoresTheSchemaAndSeedRowsOfZallenixSql()
        {
            // A database just made from zallenix.sql: the shared one holds other tests' rows.
            string conexaoAntes = SharedVariables.apps.StrConn;
            var referencia = new Banco();
            var servidor = new NpgsqlConnectionStringBuilder(referencia.StrConn) { Database = "postgres" };
            string nome = "evrevik_dmp_" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // What CriaUsuarioSSL and CriaBancoDeDados make before the restore.
            Banco.Executar(servidor.ToString(), "DO $$ BEGIN IF NOT EXISTS (SELECT FROM pg_roles WHERE rolname = 'zallenix') THEN " +
                "CREATE ROLE zallenix SUPERUSER CREATEDB CREATEROLE INHERIT LOGIN; END IF; END $$");
            Banco.Executar(servidor.ToString(), "CREATE DATABASE " + nome + " WITH TEMPLATE = template0 ENCODING = 'UTF8' OWNER zallenix");
            try
            {
                string dump = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BancoDados", "zallenix.dmp");
                Assert.True(Banco.Rodar("pg_restore",
                    $" -h {servidor.Host} -p {servidor.Port} -U zallenix -d \"{nome}\" --role=\"zallenix\" -v \"{dump}\"",
                    out string erros) == 0, erros);

                var restaurado = new NpgsqlConnectionStringBuilder(referencia.StrConn) { Database = nome };
                string esperado = Ler(referencia.StrConn);
                Assert.Contains("aux_estados.consulta_nfc:text", esperado);
                Assert.Equal(esperado, Ler(restaurado.ToString()));
            }
            finally
            {
                NpgsqlConnection.ClearAllPools();
                Banco.Executar(servidor.ToString(), "DROP DATABASE IF EXISTS " + nome + " WITH (FORCE)");
                referencia.Dispose();
                SharedVariables.apps.StrConn = conexaoAntes;
            }
        }

        /// <summary>
        /// Every public column with its type, then each table's rows as one hash. The version row's
        /// data_ultima_modificacao is now() when written, so both databases get the same one first.
        /// </summary>
        private static string Ler(string conexao)
        {
            Banco.Executar(conexao, "update aux_zallenix set data_ultima_modificacao = '2000-01-01'");
            const string sql =
                "select string_agg(table_name || '.' || column_name || ':' || udt_name, E'\\n' order by table_name, column_name) " +
                "from information_schema.columns where table_schema = 'public' " +
                "union all " +
                "select string_agg(table_name || ' ' || (xpath('/row/h/text()', query_to_xml(format(" +
                "'select md5(coalesce(string_agg(t::text, ''|'' order by t::text), '''')) as h from %I t', table_name), false, true, '')))[1]::text, " +
                "E'\\n' order by table_name) " +
                "from information_schema.tables where table_schema = 'public' and table_type = 'BASE TABLE'";
            using (var con = new NpgsqlConnection(conexao))
            {
                con.Open();
                using (var cmd = new NpgsqlCommand(sql, con))
                using (var dr = cmd.ExecuteReader())
                {
                    string texto = "";
                    while (dr.Read())
                        texto += dr.GetString(0) + "\n";
                    return texto;
                }
            }
        }
    }
}
