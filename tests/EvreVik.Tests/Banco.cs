using System;
using System.Diagnostics;
using System.IO;
using Npgsql;
using Xunit;

namespace EvreVik.Tests
{
    /// <summary>
    /// A new database in the PostgreSQL that .ci/run starts (EVREVIK_TEST_PG), made the way the program
    /// makes one: an empty database, then psql runs BancoDados/zallenix.sql in it. The program's global
    /// connection (SharedVariables.apps.StrConn) points at it while the tests run.
    /// </summary>
    public sealed class Banco : IDisposable
    {
        private readonly string servidor;
        private readonly string nome = "evrevik_" + Guid.NewGuid().ToString("N").Substring(0, 12);

        public string StrConn { get; }

        public Banco()
        {
            servidor = Environment.GetEnvironmentVariable("EVREVIK_TEST_PG")
                ?? throw new InvalidOperationException("EVREVIK_TEST_PG is not set: .ci/run starts PostgreSQL and sets it");
            Executar(servidor, "CREATE DATABASE " + nome + " ENCODING 'UTF8' TEMPLATE template0");

            var dados = new NpgsqlConnectionStringBuilder(servidor) { Database = nome };
            string script = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BancoDados", "zallenix.sql");
            if (Rodar("psql", $"-h {dados.Host} -p {dados.Port} -U {dados.Username} -d {nome} -q -v ON_ERROR_STOP=1 -f \"{script}\"",
                    out string erros) != 0)
                throw new InvalidOperationException("zallenix.sql failed to load: " + erros);

            StrConn = dados.ToString();
            SharedVariables.apps.StrConn = StrConn;
        }

        public void Executar(string sql) => Executar(StrConn, sql);

        public object Valor(string sql)
        {
            using (var con = new NpgsqlConnection(StrConn))
            {
                con.Open();
                using (var cmd = new NpgsqlCommand(sql, con))
                    return cmd.ExecuteScalar();
            }
        }

        /// <summary>Runs a PostgreSQL client program to its end; its exit code, and in erros what it wrote to stderr.</summary>
        internal static int Rodar(string programa, string argumentos, out string erros)
        {
            var info = new ProcessStartInfo(programa, argumentos)
            {
                UseShellExecute = false,
                RedirectStandardError = true,
                RedirectStandardOutput = true,
            };
            using (var processo = Process.Start(info))
            {
                var saida = processo.StandardOutput.ReadToEndAsync();
                erros = processo.StandardError.ReadToEnd();
                processo.WaitForExit();
                saida.Wait();
                return processo.ExitCode;
            }
        }

        internal static void Executar(string conexao, string sql)
        {
            using (var con = new NpgsqlConnection(conexao))
            {
                con.Open();
                using (var cmd = new NpgsqlCommand(sql, con))
                    cmd.ExecuteNonQuery();
            }
        }

        public void Dispose()
        {
            NpgsqlConnection.ClearAllPools();
            Executar(servidor, "DROP DATABASE IF EXISTS " + nome + " WITH (FORCE)");
        }
    }

    [CollectionDefinition("Banco")]
    public class BancoCollection : ICollectionFixture<Banco>
    {
    }
}
