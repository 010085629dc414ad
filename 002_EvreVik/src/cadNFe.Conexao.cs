using Npgsql;
using System;

namespace EvreVik
{
    /// <summary>
    /// The shared database connection the loaders in cadNFe.Consultas.cs use: they open it when
    /// it is closed and close it again after reading. It connects with the program's connection
    /// string.
    /// </summary>
    public static class Conexao
    {
        private static NpgsqlConnection _conn;

        public static NpgsqlConnection conn
        {
            get
            {
                if (_conn == null) _conn = new NpgsqlConnection(SharedVariables.apps.StrConn);
                return _conn;
            }
        }

        /// <summary>
        /// Records a database error through the program's error report.
        /// </summary>
        public static void GravaLogERRO(Exception ex)
        {
            new EvreVik.Email.EnviaEmailSSL().EnviaErro("Conexao - GravaLogERRO()", ex.ToString());
        }
    }

    /// <summary>
    /// The company and branch cadNFe.Consultas.cs reads the series, carriers and sellers for:
    /// company "001", branch "0001" (the codes its seller query uses), named as the program's own
    /// registration.
    /// </summary>
    public static class ClassFilial
    {
        public static string myCodEmpresa = "001";
        public static string myCodFilial = "0001";
        public static string myNomeEmp { get { return SharedVariables.apps.myRazaoSocial; } }
    }

    /// <summary>
    /// Captions of the error boxes cadNFe.Consultas.cs shows.
    /// </summary>
    public static class cliente
    {
        public const string GB = "SSL - Erro";
        public const string GC = "SSL - Erro";
    }
}
