/*
 * Reads user records for login and user screens, either from the web service in wUSUARIOS when
 * SharedVariables.apps.VersaoWeb is set or straight from PostgreSQL through Npgsql using the given
 * connection string. Each list method builds a new ObservableCollection, stores it in a public
 * property and also returns it, so callers can bind to the property or use the result. Database
 * exceptions are caught and passed to Aux.MessagemErrosPostgres; when it returns false the text
 * goes to the console, and the list lookups also set SharedVariables.apps.ServidorLigado to false
 * when the text contains the refused-connection phrase. Scalar lookups return 0 or false when
 * nothing is found or an error occurs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using EvreVik.classWebServiceRestFull;
using Npgsql;

namespace EvreVik.Selects
{
    public class SelectSenha
    {
        App app = Application.Current as App;
        /// <summary>
        /// Used only by BuscaSenhaDoUsuarioPorEmail to decrypt the stored senha_cripto column.
        /// </summary>
        global::ViewModel.Criptografia cpt = new global::ViewModel.Criptografia();
        ObservableCollection<ClassEmailUser> _ListEmailUser;
        public ObservableCollection<ClassEmailUser> ListEmailUser { get => _ListEmailUser; set => _ListEmailUser = value; }
        ObservableCollection<global::ViewModel.classUsuarioSenha> _ListUsuarioSenha;
        public ObservableCollection<global::ViewModel.classUsuarioSenha> ListUsuarioSenha { get => _ListUsuarioSenha; set => _ListUsuarioSenha = value; }
        ObservableCollection<global::ViewModel.classUsuarioSenha> _ListTodosUsuario;
        public ObservableCollection<global::ViewModel.classUsuarioSenha> ListTodosUsuario { get => _ListTodosUsuario; set => _ListTodosUsuario = value; }

        /// <summary>
        /// Its MessagemErrosPostgres result decides whether a caught exception is also written to
        /// the console and checked for a refused connection.
        /// </summary>
        global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();
        /// <summary>
        /// Web-service counterpart used in web mode by ListaUsuarioSenha, ListaTodosUsuario,
        /// BuscaIdRepresentante and MaxIdUser; StrCnn is ignored on that path.
        /// </summary>
        classWebUsuariosSenha wUSUARIOS = new classWebUsuariosSenha();

        /// <summary>
        /// Returns the active users whose senha and nome both equal the inputs, each joined to its
        /// sector name; the collection is empty when nothing matches. The database path awaits
        /// nothing, so it runs synchronously on the caller's thread.
        /// </summary>
        public async Task<ObservableCollection<global::ViewModel.classUsuarioSenha>> ListaUsuarioSenha(string StrCnn, string SENHA, string USER)
        {
                if (SharedVariables.apps.VersaoWeb)
                {
                // The empty collection is replaced at once by the service result, so the property
                // ends up holding whatever the service returns.
                ListUsuarioSenha = new ObservableCollection<global::ViewModel.classUsuarioSenha>();
                ListUsuarioSenha = await wUSUARIOS.ListaUsuarioSenha(SENHA, USER);
                return ListUsuarioSenha;
                }

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    string SQL = "";

                    SQL = "SELECT u.*, s.setor FROM usuarios u, empresa_setores s where u.id_setor = s.id_setor and u.senha = @senha and nome = @nome and status ='A'";

                    // Set only after Open succeeds, so if opening the connection throws, the
                    // method returns the previous list, or null on the first call.
                    this.ListUsuarioSenha = new ObservableCollection<global::ViewModel.classUsuarioSenha>();
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        // Null inputs are bound as empty strings, so the query still runs and
                        // simply matches no name or password that is null.
                        Cmd1.Parameters.AddWithValue("@senha", SENHA ?? "");
                        Cmd1.Parameters.AddWithValue("@nome", USER ?? "");
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                string email = "";
                                string senha_cripto = "";
                                while (ds1.Read())
                                {
                                    // Status starts as 'A' and the try guards reading status and
                                    // senha_cripto, so a failed read there leaves the defaults and
                                    // the row is still added.
                                    string status = "A";
                                    try
                                    {
                                        status = ds1.GetString(ds1.GetOrdinal("status"));
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("senha_cripto")))
                                            senha_cripto = ds1.GetString(ds1.GetOrdinal("senha_cripto"));
                                    }
                                    catch (Exception e)
                                    {

                                    }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("email")))
                                        email = ds1.GetString(ds1.GetOrdinal("email"));

                                    // Arguments in order: id, nome, id_setor, setor, senha,
                                    // senha_cripto, email, status, max_desc_venda, max_desc_dia,
                                    // max_desc_mes. These columns are read without a NULL check,
                                    // so a NULL in one of them throws, ends the loop and reaches
                                    // the outer catch, with the rows already added kept.
                                    ListUsuarioSenha.Add(new global::ViewModel.classUsuarioSenha(ds1.GetInt32(ds1.GetOrdinal("id")), ds1.GetString(ds1.GetOrdinal("nome")), ds1.GetInt32(ds1.GetOrdinal("id_setor")), ds1.GetString(ds1.GetOrdinal("setor")), ds1.GetString(ds1.GetOrdinal("senha")), senha_cripto, email, status, ds1.GetDecimal(

                                        ds1.GetOrdinal("max_desc_venda")),
                                        ds1.GetDecimal(

                                        ds1.GetOrdinal("max_desc_dia")),
                                        ds1.GetDecimal(

                                        ds1.GetOrdinal("max_desc_mes"))));
                                }

                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The phrase check runs only for exceptions the helper did not already handle.
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        if (ex.ToString().Contains("recusou ativamente"))
                            SharedVariables.apps.ServidorLigado = false;

                        Console.WriteLine(ex.ToString());
                    }
                }
            }

            // May hold only part of the rows if reading stopped on an exception.
            return ListUsuarioSenha;
        }


        /// <summary>
        /// Has no web-mode branch and no status filter: every user with that exact nome yields one
        /// entry pairing its email with the decrypted senha_cripto.
        /// </summary>
        public async Task<ObservableCollection<ClassEmailUser>> BuscaSenhaDoUsuarioPorEmail(string StrCnn, string usuario)
        {
            List<string> EmailUser = new List<string>();
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    string SQL = "";

                    SQL = "SELECT u.email, u.senha_cripto FROM usuarios u where u.nome = @nome";

                    ListEmailUser = new ObservableCollection<ClassEmailUser>();
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        Cmd1.Parameters.AddWithValue("@nome", usuario ?? "");
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // Declared per row, so each row starts from empty values
                                    // rather than inheriting the previous row's.
                                    string email = "";
                                    string senha_cripto = "";
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("email")))
                                        email = ds1.GetString(ds1.GetOrdinal("email"));

                                     try
                                    {
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("senha_cripto")))
                                            senha_cripto = ds1.GetString(ds1.GetOrdinal("senha_cripto"));
                                        // Decrypt also runs on the empty string when the column is
                                        // NULL. If it throws, senha_cripto keeps the raw stored
                                        // value assigned just above, or stays empty, and the entry
                                        // is still added.
                                        senha_cripto = cpt.Decrypt(senha_cripto);
                                    }
                                    catch (Exception e)
                                    {

                                    }
                                    ListEmailUser.Add(new ClassEmailUser(email, senha_cripto));
                                }

                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        if (ex.ToString().Contains("recusou ativamente"))

                            SharedVariables.apps.ServidorLigado = false;

                        Console.WriteLine(ex.ToString());
                    }
                }
            }

            return ListEmailUser;
        }

        /// <summary>
        /// Lists every active user with a non-negative id together with its sector name, ordered by
        /// nome; in web mode the service supplies the list instead.
        /// </summary>
        public async Task<ObservableCollection<global::ViewModel.classUsuarioSenha>> ListaTodosUsuario(string StrCnn)
        {
            if (SharedVariables.apps.VersaoWeb)
            {
                ListTodosUsuario = new ObservableCollection<global::ViewModel.classUsuarioSenha>();
                ListTodosUsuario = await wUSUARIOS.ListaTodosUsuario();
                return ListTodosUsuario;
            }

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    string SQL = "";

                    // The comma join with u.id_setor = s.id_setor leaves out users whose id_setor
                    // has no row in empresa_setores, and u.id > -1 leaves out negative ids.
                    SQL = "SELECT u.*, s.setor FROM usuarios u, empresa_setores s where u.id > -1 and u.id_setor = s.id_setor and u.status = 'A' order by nome";

                    this.ListTodosUsuario = new ObservableCollection<global::ViewModel.classUsuarioSenha>();
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // Fresh defaults per row; status falls back to 'A' if reading
                                    // it fails inside the try.
                                    string status = "A";
                                    string email = "";
                                    string senha_cripto = "";

                                        try
                                        {
                                            status = ds1.GetString(ds1.GetOrdinal("status"));
                                            if (!ds1.IsDBNull(ds1.GetOrdinal("senha_cripto")))
                                                senha_cripto = ds1.GetString(ds1.GetOrdinal("senha_cripto"));
                                           
                                        }
                                        catch (Exception e)
                                        {

                                        }

                                    if (!ds1.IsDBNull(ds1.GetOrdinal("email")))
                                    {
                                        email = ds1.GetString(ds1.GetOrdinal("email"));
                                    }
                                   

                                    // Same constructor order as in ListaUsuarioSenha; a NULL in
                                    // nome, setor, senha or a max_desc column throws and stops the
                                    // listing with the earlier rows kept.
                                    this.ListTodosUsuario.Add(new global::ViewModel.classUsuarioSenha(ds1.GetInt32(ds1.GetOrdinal("id")), ds1.GetString(ds1.GetOrdinal("nome")), ds1.GetInt32(ds1.GetOrdinal("id_setor")), ds1.GetString(ds1.GetOrdinal("setor")), ds1.GetString(ds1.GetOrdinal("senha")), senha_cripto, email, status, ds1.GetDecimal(

                                        ds1.GetOrdinal("max_desc_venda")),
                                        ds1.GetDecimal(

                                        ds1.GetOrdinal("max_desc_dia")),
                                        ds1.GetDecimal(

                                        ds1.GetOrdinal("max_desc_mes"))));
                                }

                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        if (ex.ToString().Contains("recusou ativamente"))
                            SharedVariables.apps.ServidorLigado = false;

                        Console.WriteLine(ex.ToString());
                    }
                }
            }

            return ListTodosUsuario;
        }

        /// <summary>
        /// Returns id_clifor for the clifor row whose cnpj_cpf equals the input, or 0 when there is
        /// no match or the query fails. Unlike the list methods, its catch never changes
        /// ServidorLigado.
        /// </summary>
        public async Task<int> BuscaIdRepresentante(string StrCnn,string CPFouCNPJ)
        {
            if (SharedVariables.apps.VersaoWeb)
            {
                return await wUSUARIOS.BuscaIdRepresentante(CPFouCNPJ);
            }

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    string SQL = "";

                    SQL = "select id_clifor from clifor where cnpj_cpf = @cnpj_cpf;";

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        Cmd1.Parameters.AddWithValue("@cnpj_cpf", CPFouCNPJ ?? "");
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                   // Returning inside the loop reads only the first matching row;
                                   // the using blocks still dispose the reader and the connection.
                                   return ds1.GetInt32(ds1.GetOrdinal("id_clifor"));
                                }

                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                        Console.WriteLine(ex.ToString());
                }
            }

            return 0;
        }

        /// <summary>
        /// Hashes the UTF-8 bytes of input and writes each of the 16 hash bytes as two hex digits,
        /// giving 32 characters, then uppercases the whole string: a byte 0xAB becomes "ab" and
        /// then "AB". A null input makes GetBytes throw.
        /// </summary>
        public string MD5(string input)
        {
            // Use input string to calculate MD5 hash
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            System.Security.Cryptography.MD5CryptoServiceProvider x = new System.Security.Cryptography.MD5CryptoServiceProvider();
            byte[] bs = System.Text.Encoding.UTF8.GetBytes(input);
            bs = x.ComputeHash(bs);            
            for (int i = 0; i < bs.Length; i++)
            {
                sb.Append(bs[i].ToString("x2"));
            }
            return sb.ToString().ToUpper();
        }

        /// <summary>
        /// Returns the highest id among active users. MAX always yields one row, so when no active
        /// user exists that row holds NULL, GetInt32 throws, the catch logs it and the method
        /// returns 0.
        /// </summary>
        public async Task<int> MaxIdUser(string StrCnn)
        {
            if (SharedVariables.apps.VersaoWeb)
            {
                return await wUSUARIOS.MaxIdUser();
            }

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    string SQL = "";

                    SQL = "SELECT Max(id) as id FROM usuarios where status='A';";

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                   return  ds1.GetInt32(ds1.GetOrdinal("id"));
                                }

                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                        Console.WriteLine(ex.ToString());
                }
            }

            return 0;
        }

        /// <summary>
        /// True when some user with that nome has status 'I' and an id greater than 0; an inactive
        /// row with id 0 or below does not count. There is no web-mode branch, so this always
        /// queries the database.
        /// </summary>
        public async Task<bool> UserInativo(string StrCnn, string User)
        {
            bool Retorno = false;
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    string SQL = "";

                    SQL = "SELECT id FROM usuarios where nome = @nome and status='I';";

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        Cmd1.Parameters.AddWithValue("@nome", User ?? "");
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    if(ds1.GetInt32(ds1.GetOrdinal("id")) > 0)
                                    Retorno = true;
                                }

                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                        Console.WriteLine(ex.ToString());
                }
            }

            return Retorno;
        }
    }

    /// <summary>
    /// Carries one email and password pair as built by BuscaSenhaDoUsuarioPorEmail, where senha is
    /// the decrypted senha_cripto when decryption succeeded.
    /// </summary>
    public class ClassEmailUser
    {
        public string email { get; set; }

        public string senha { get; set; }

        public ClassEmailUser(string email, string senha)
        {
            this.email = email;
            this.senha = senha;
        }
    }
}
