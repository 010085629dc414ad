/*
 * Loads per-user screen permissions from PostgreSQL through Npgsql, or from the classWebPermissoes
 * service when SharedVariables.apps.VersaoWeb is set. It also reads maximum ids, finds a screen id
 * by its code and inserts a permission row. The list methods put their result in the public
 * ListPermissao or ListPermissaoTelas property and return that same collection, so a caller
 * holding the instance can read the last result later. Each database method opens its own
 * connection and releases it through using. Read errors are written to console or debug output,
 * and the method then returns the collection as built so far, or 0. The insert reports a failure
 * with a message box and a false result.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using EvreVik.classWebServiceRestFull;
using Npgsql;
using ViewModel;

namespace EvreVik.Selects
{
    public class SelectUsuarioPermissao
    {
        /// <summary>
        /// Filled by both ListaPermissao and BuscaPermissaoById, and each call assigns a new
        /// collection, so the property holds only the result of the most recent of those two calls.
        /// </summary>
        public ObservableCollection<classUsuariosPermissao> ListPermissao { get; set; }
        /// <summary>
        /// Written only by ListaPermissaoTelas, which replaces it on every call.
        /// </summary>
        public ObservableCollection<PermissaoTelas> ListPermissaoTelas { get; set; }
        App app = Application.Current as App;

        public async Task<ObservableCollection<classUsuariosPermissao>> ListaPermissao(string StrCnn, int id_usuario)
        {
            classWebPermissoes wPermissoes = new classWebPermissoes();

            // In web mode the service supplies the list. The empty collection created first is
            // replaced at once by the awaited result, so the caller gets exactly what the service
            // returns.
            if (SharedVariables.apps.VersaoWeb)
            {
                ListPermissao =  new ObservableCollection<classUsuariosPermissao>();
                ListPermissao = await wPermissoes.ListaPermissao(id_usuario.ToString());
                return ListPermissao;
            }

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            { try
                {
                    Conex1.Open();
                    string SQL = "";

                    // The left outer join keeps every falcon_telas row even when the user has no
                    // matching usuario_permissoes row. The CASE expressions then give 0 for the
                    // permission id and true for the flag, so a screen with no stored entry comes
                    // back as (id, parent, ..., 0, true, code). The user id is compared as text
                    // inside quotes.
                    SQL = "select f.id_telas, f.id_pai, f.grupo_pai, f.tem_filhos, f.descricao, CASE WHEN p.id_permissao iSNULL THEN 0 ELSE p.id_permissao END, CASE WHEN p.permissao ISNULL THEN true ELSE p.permissao END, f.cod_tela " +
                          "from falcon_telas f left OUTER JOIN usuario_permissoes p on f.id_telas = p.id_tela and p.id_usuario = '" + id_usuario.ToString() + "' order by id_telas, id_pai, descricao ASC";

                    // Open runs before this assignment. If Open throws, the property keeps the
                    // previous call's collection, or null on a first call, and that is what the
                    // method returns.
                    ListPermissao = new ObservableCollection<classUsuariosPermissao>();

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                    {
                        // With no rows the loop is skipped and the new empty collection is
                        // returned.
                        if (ds1.HasRows)
                        {
                            while (ds1.Read())
                            {
                                // Columns are read by name and passed in this order: screen id,
                                // parent id, group flag, has-children flag, description,
                                // permission id, permission flag, screen code.
                                ListPermissao.Add(new classUsuariosPermissao(
                                    ds1.GetInt32(ds1.GetOrdinal("id_telas")),
                                    ds1.GetInt32(ds1.GetOrdinal("id_pai")),
                                    ds1.GetBoolean(ds1.GetOrdinal("grupo_pai")),
                                    ds1.GetBoolean(ds1.GetOrdinal("tem_filhos")),
                                    ds1.GetString(ds1.GetOrdinal("descricao")),
                                    ds1.GetInt32(ds1.GetOrdinal("id_permissao")),
                                    ds1.GetBoolean(ds1.GetOrdinal("permissao")),
                                    ds1.GetString(ds1.GetOrdinal("cod_tela"))));

                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The exception is only printed. A caller cannot tell a failed query from one
                    // with fewer rows, because both paths return the collection.
                    Console.WriteLine(ex.ToString());
                }
            }
            return ListPermissao;
        }
        /// <summary>
        /// Returns only the nodes whose parent is id_pai, with the same defaults for screens that
        /// have no user row. It has no web-mode branch, so it always queries the database at
        /// StrCnn. It also overwrites ListPermissao, replacing any list built by ListaPermissao.
        /// </summary>
        public ObservableCollection<classUsuariosPermissao> BuscaPermissaoById(string StrCnn, int id_usuario, int id_pai)
        {
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    string SQL = "";

                    // The inner select is the full permission query of ListaPermissao. The outer
                    // where keeps one level of the tree: id_pai 3 returns only the screens whose
                    // id_pai is 3.
                    SQL = "select * from " +
                          "(select f.id_telas, f.id_pai, f.grupo_pai, f.tem_filhos, f.descricao, CASE WHEN p.id_permissao iSNULL THEN 0 ELSE p.id_permissao END, CASE WHEN p.permissao ISNULL THEN true ELSE p.permissao END, f.cod_tela " +
                          "from falcon_telas f left OUTER JOIN usuario_permissoes p on f.id_telas = p.id_tela and p.id_usuario = '" + id_usuario.ToString() + "' order by id_telas, id_pai, descricao ASC) as A "+
                          "where id_pai='"+id_pai.ToString()+"'";

                    ListPermissao = new ObservableCollection<classUsuariosPermissao>();

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                    {
                        if (ds1.HasRows)
                        {
                            while (ds1.Read())
                            {
                                ListPermissao.Add(new classUsuariosPermissao(
                                    ds1.GetInt32(ds1.GetOrdinal("id_telas")),
                                    ds1.GetInt32(ds1.GetOrdinal("id_pai")),
                                    ds1.GetBoolean(ds1.GetOrdinal("grupo_pai")),
                                    ds1.GetBoolean(ds1.GetOrdinal("tem_filhos")),
                                    ds1.GetString(ds1.GetOrdinal("descricao")),
                                    ds1.GetInt32(ds1.GetOrdinal("id_permissao")),
                                    ds1.GetBoolean(ds1.GetOrdinal("permissao")),
                                    ds1.GetString(ds1.GetOrdinal("cod_tela"))));

                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                }
            }
            return ListPermissao;
        }

        /// <summary>
        /// Returns only the screens that already have a stored row for the user, each with its
        /// permission id, description, code and flag. Unlike ListaPermissao, it applies no
        /// defaults.
        /// </summary>
        public async Task<ObservableCollection<PermissaoTelas>> ListaPermissaoTelas(string StrCnn, int id_usuario)
        {
            classWebPermissoes wPermissoes = new classWebPermissoes();

            if (SharedVariables.apps.VersaoWeb)
            {
                ListPermissaoTelas = new ObservableCollection<PermissaoTelas>();
                ListPermissaoTelas = await wPermissoes.ListaPermissaoTelas(id_usuario.ToString());
                return ListPermissaoTelas;
            }

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    string SQL = "";
                    // The comma join with its where condition works as an inner join, so screens
                    // without a usuario_permissoes row for this user are left out. Results are
                    // sorted by screen description.
                    SQL = "select p.id_permissao, f.descricao, f.cod_tela, p.permissao from falcon_telas f, usuario_permissoes p "+
                          "where p.id_tela = f.id_telas and p.id_usuario = '" + id_usuario.ToString() + "' order by f.descricao";

                    ListPermissaoTelas = new ObservableCollection<PermissaoTelas>();

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                    {
                        if (ds1.HasRows)
                        {
                            while (ds1.Read())
                            {
                                // Constructor order: permission id, description, screen code,
                                // permission flag.
                                ListPermissaoTelas.Add(new PermissaoTelas(ds1.GetInt32(ds1.GetOrdinal("id_permissao")),
                                                                          ds1.GetString(ds1.GetOrdinal("descricao")),
                                                                          ds1.GetString(ds1.GetOrdinal("cod_tela")),
                                                                          ds1.GetBoolean(ds1.GetOrdinal("permissao"))));

                            }
                        }
                    }

                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                }
            }

            return ListPermissaoTelas;
        }

        /// <summary>
        /// Returns the largest id_permissao, from the service in web mode or from
        /// usuario_permissoes otherwise. It returns 0 when the value cannot be read.
        /// </summary>
        public async Task<int> MaxIdPermissao(string StrCnn)
        {
            classWebPermissoes wPermissoes = new classWebPermissoes();

            if (SharedVariables.apps.VersaoWeb)
            {
                return await wPermissoes.MaxIdPermissao();
            }

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand("select max(id_permissao) as id_permissao from usuario_permissoes", Conex1))
                    using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                    {
                        if (ds1.HasRows)
                        {
                            while (ds1.Read())
                            {
                                // The aggregate always yields one row, so the first Read returns
                                // its value. On an empty table max gives NULL, GetInt32 throws,
                                // the catch logs it, and the method falls through to return 0.
                                return ds1.GetInt32(ds1.GetOrdinal("id_permissao"));
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(ex.ToString());
                }
            }
            return 0;
        }

        /// <summary>
        /// Same pattern as MaxIdPermissao, applied to falcon_telas.id_telas, but with no web-mode
        /// branch.
        /// </summary>
        public async Task<int> MaxIdFalconTelas(string StrCnn)
        {
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand("select max(id_telas) as id_telas from falcon_telas;", Conex1))
                    using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                    {
                        if (ds1.HasRows)
                        {
                            while (ds1.Read())
                            {
                                return ds1.GetInt32(ds1.GetOrdinal("id_telas"));
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(ex.ToString());
                }
            }
            return 0;
        }

        /// <summary>
        /// Returns the id of the screen whose cod_tela equals Tela, or 0 when none matches or the
        /// query fails. The connection string comes from SharedVariables.apps.StrConn rather than
        /// from a parameter.
        /// </summary>
        public async Task<int> IdFalconTelas(string Tela)
        {
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
            {
                try
                {
                    Conex1.Open();

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand("select id_telas from falcon_telas where cod_tela = @cod_tela;", Conex1))
                    {
                        // A null Tela is bound as an empty string, so the parameter always has a
                        // value. In that case only a screen with an empty code would match.
                        Cmd1.Parameters.AddWithValue("cod_tela", (object)Tela ?? "");

                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // If several screens share the code, the first row the server
                                    // returns wins.
                                    return ds1.GetInt32(ds1.GetOrdinal("id_telas"));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(ex.ToString());
                }
            }
            return 0;
        }

        /// <summary>
        /// Inserts one permission row for a user and screen. id_permissao is not supplied, so its
        /// value comes from the table's default.
        /// </summary>
        public bool InsertPermicaoUsuario(int idUser, int id_tela, bool permicao)
        {
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
            {
                // Open sits outside the try, so a connection failure reaches the caller as an
                // exception instead of a false result.
                Conex1.Open();
                string sql = "insert into usuario_permissoes (id_usuario, id_tela, permissao) " +
                             "values (@id_usuario, @id_tela, @permissao); ";
                using (NpgsqlCommand cmdtela = new NpgsqlCommand(sql, Conex1))
                {
                    cmdtela.Parameters.AddWithValue("id_usuario", idUser);
                    cmdtela.Parameters.AddWithValue("id_tela", id_tela);
                    cmdtela.Parameters.AddWithValue("permissao", permicao);

                    try
                    {
                        cmdtela.ExecuteNonQuery();
                        return true;

                    } catch (Exception ex)
                    {
                        // Only a failure of the insert itself is caught here. The full exception
                        // text is shown, and the method goes on to return false.
                        MessageBox.Show(ex.ToString(), "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                }
            }

            return false;
        }

    }
}
