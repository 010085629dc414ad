/*
 * Loads a user's screen permissions from the web service and reads the highest permission id. Each
 * method creates its own HttpClient and posts a form-encoded request to PermissoesUsuario.php. The
 * request carries an "Operacao" selector and the company CNPJ with its formatting removed by
 * Aux.SemFormatacao. The two list methods turn the reply into view-model collections through the
 * Aux conversion helpers. A failure in a list method is written to the console and the method
 * returns the rows added so far. A failure in MaxIdPermissao is shown in a dialog and the method
 * returns 0.
 */
using EvreVik.Email;
using Newtonsoft.Json;
using SharedVariables;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using ViewModel;

namespace EvreVik.classWebServiceRestFull
{
    public class classWebPermissoes
    {
        /// <summary>
        /// Shared by every method: it removes the CNPJ formatting and turns the server's string
        /// fields into ints and booleans.
        /// </summary>
        private classAuxiliarTelas Aux = new classAuxiliarTelas();

        /// <summary>
        /// Posts sListPermissao for the given user and builds one classUsuariosPermissao per
        /// returned row, including the parent and child grouping flags. A failed request gives an
        /// empty collection. A row that fails to convert stops the loop, and the rows added before
        /// it are still returned.
        /// </summary>
        public async Task<System.Collections.ObjectModel.ObservableCollection<classUsuariosPermissao>> ListaPermissao(string id_usuario)
        {
            System.Collections.ObjectModel.ObservableCollection<classUsuariosPermissao> ListPermissao = new System.Collections.ObjectModel.ObservableCollection<classUsuariosPermissao>();
            RootUsuariosPermissao root;
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    var values = new System.Collections.Generic.Dictionary<string, string>  {
                       { "Operacao", "sListPermissao" },
                       { "id_usuario", id_usuario },
                       { "myCNPJ", Aux.SemFormatacao(apps.myCNPJ) }
                    };

                    var content = new FormUrlEncodedContent(values);
                    var response = await client.PostAsync(apps.UrlWebService + "PermissoesUsuario/PermissoesUsuario.php", content);
                    var StringJson = await response.Content.ReadAsStringAsync();

                    // The server sends a bare JSON array, so it is wrapped into an object whose
                    // "rows" member matches the root type. Tabs and CR-LF line breaks are removed
                    // first. For example, the body [{"id_telas":"3"}] becomes
                    // {"rows":[{"id_telas":"3"}]}.
                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "") + "}";
                    root = JsonConvert.DeserializeObject<RootUsuariosPermissao>(StringJson);

                    // A body of "null" leaves rows null, so this loop throws and the catch below
                    // returns the empty collection.
                    foreach (var c in root.rows)
                    {
                        ListPermissao.Add(new classUsuariosPermissao(Aux.StringToInt(c.id_telas), 
                                                                       Aux.StringToInt(c.id_pai), 
                                                                       Aux.ConvertToBoolean(c.grupo_pai), 
                                                                       Aux.ConvertToBoolean(c.tem_filhos), 
                                                                       c.descricao, 
                                                                       Aux.StringToInt(c.id_permissao), 
                                                                       Aux.ConvertToBoolean(c.permissao), 
                                                                       c.cod_tela));
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception goes only to the console, so the caller cannot tell a failed call
                // from a user with no permissions.
                System.Console.WriteLine(ex.ToString());             
            }
            return ListPermissao;
        }

        /// <summary>
        /// Uses the same request shape and endpoint as ListaPermissao, with operation
        /// sPermissaoTelas. Each row keeps only the permission id, description, screen code and the
        /// allowed flag.
        /// </summary>
        public async Task<System.Collections.ObjectModel.ObservableCollection<PermissaoTelas>> ListaPermissaoTelas(string id_usuario)
        {
            System.Collections.ObjectModel.ObservableCollection<PermissaoTelas> ListUnidades = new System.Collections.ObjectModel.ObservableCollection<PermissaoTelas>();
            RootPermissaoTelas root;
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    var values = new System.Collections.Generic.Dictionary<string, string>  {
                       { "Operacao", "sPermissaoTelas" },
                       { "id_usuario", id_usuario },
                       { "myCNPJ", Aux.SemFormatacao(apps.myCNPJ) }
                    };

                    var content = new FormUrlEncodedContent(values);
                    var response = await client.PostAsync(apps.UrlWebService + "PermissoesUsuario/PermissoesUsuario.php", content);
                    var StringJson = await response.Content.ReadAsStringAsync();

                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "") + "}";
                    root = JsonConvert.DeserializeObject<RootPermissaoTelas>(StringJson);

                    foreach (var c in root.rows)
                    {
                        // The constructor argument order is id_permissao, descricao, cod_tela,
                        // permissao, which differs from the order in ListaPermissao.
                        ListUnidades.Add(new PermissaoTelas(Aux.StringToInt(c.id_permissao), c.descricao, c.cod_tela, Aux.ConvertToBoolean(c.permissao)));
                    }
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.ToString());
            }
            return ListUnidades;
        }

        /// <summary>
        /// Returns the server's value as is. An empty body becomes 0; a parse or network failure is
        /// shown to the user and also returns 0.
        /// </summary>
        public async Task<Int32> MaxIdPermissao()
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    var values = new System.Collections.Generic.Dictionary<string, string>  {
                       { "Operacao", "sMaxIdPermissao" },
                       { "myCNPJ", Aux.SemFormatacao(apps.myCNPJ) }
                    };

                    var content = new FormUrlEncodedContent(values);
                    var response = await client.PostAsync(apps.UrlWebService + "PermissoesUsuario/PermissoesUsuario.php", content);
                    var StringJson = await response.Content.ReadAsStringAsync();

                    // Only tabs and CR-LF are removed, so the remaining text must be a bare
                    // integer such as "57" for the conversion to succeed.
                    StringJson = StringJson.Replace("\t", "").Replace(Environment.NewLine, "");
                    if (string.IsNullOrEmpty(StringJson)) StringJson = "0";
                    return System.Convert.ToInt32(StringJson);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("classWebPermissoes - MaxIdPermissao()" + "\r\n\r\n" + ex.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            return 0;
        }
    }
}
