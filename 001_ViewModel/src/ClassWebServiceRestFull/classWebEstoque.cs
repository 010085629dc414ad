/*
 * Wraps the web service's "Estoque/MovEstoque.php" endpoint so view models can read stock per
 * warehouse, reserved stock, movement history and scrap records, and can send stock inserts. Each
 * method builds a form-encoded POST whose "Operacao" field names the server action, and always
 * adds the unformatted myCNPJ. For reads, the method wraps the returned JSON array as {"rows":
 * ...} and maps each string-typed row into a client model through the Aux helpers. The methods
 * share only the Aux and Sql fields and the base URL and connection string from
 * SharedVariables.apps, so they can be called in any order. Failures are written to the console
 * and give an empty or partial collection, false, or 0 rather than an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using System.Net.Http;
using Newtonsoft.Json;
using System.Windows;
using SharedVariables;

namespace ViewModel.ClassWebServiceRestFull
{
    /// <summary>
    /// Keeps no per-call state; every method creates and disposes its own HttpClient inside a using
    /// block.
    /// </summary>
    public class classWebEstoque
    {
        /// <summary>
        /// Used only by InsertEstoque, to run a SQL statement on the local connection string when
        /// the server's answer mentions the reserved-stock sequence.
        /// </summary>
        ClassUpdate Sql = new ClassUpdate();

        #region Auxiliar

        /// <summary>
        /// Shared helper that strips formatting from myCNPJ and converts the server's string fields
        /// to int, decimal, bool and date values.
        /// </summary>
        classAuxiliarTelas Aux = new classAuxiliarTelas();
        #endregion

        #region 0. SelectEstoque
        /// <summary>
        /// Reads stock for one product in every warehouse returned by
        /// classWebAlmoxarifados.ListaEstoque, with one POST per warehouse. Each warehouse whose
        /// request does not throw adds either its real rows or one placeholder row.
        /// </summary>
        public async Task<ObservableCollection<classEstoque>> SelectEstoque(int id_prod)
        {
            classWebAlmoxarifados w_webAx = new classWebAlmoxarifados();

            ObservableCollection<classEstoque> ListEstoque = new ObservableCollection<classEstoque>();
            ObservableCollection<classAlmoxarifado> ListAx = new ObservableCollection<classAlmoxarifado>();
            ListAx = await w_webAx.ListaEstoque();

            foreach (classAlmoxarifado c in ListAx)
            {
                // The try sits inside the loop, so a failed request or unreadable JSON for one
                // warehouse is logged and the loop goes on to the next warehouse.
                try
                {
                    using (var client = new HttpClient())
                    {
                        // Operacao "sEstoque" is sent together with the product id and the id_ax
                        // of the warehouse in this iteration.
                        var values = new Dictionary<string, string>{
                            { "Operacao", "sEstoque" },
                            { "id_prod", id_prod.ToString() },
                            { "id_ax", c.id_ax.ToString() },
                            { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) },
                        };

                        var content = new FormUrlEncodedContent(values);

                        var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Estoque/MovEstoque.php", content);

                        var StringJson = await response.Content.ReadAsStringAsync();

                        // The server answers with a bare JSON array, so tabs and newlines are
                        // stripped and the array is wrapped to fit RootEstoque. For example,
                        // [{"id":"3"}] becomes {"rows":[{"id":"3"}]}.
                        StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "") + "}";

                        RootEstoque root = JsonConvert.DeserializeObject<RootEstoque>(StringJson);

                        if (root != null && root.rows.Count() > 0)
                        {
                            foreach (var y in root.rows)
                            {
                                // An empty or missing qtd leaves the quantity at 0 instead of
                                // passing an empty string to the converter.
                                decimal qtd = 0;

                                if (!String.IsNullOrEmpty(y.qtd))
                                    qtd = Aux.ConverterParaDecimal(y.qtd);

                                // The last four constructor arguments are filled with an empty
                                // string, 0, 0 and false, because the response carries no values
                                // for them.
                                ListEstoque.Add(new classEstoque(Aux.StringToInt(y.id), Aux.StringToInt(y.id_prod),
                                    y.codigo, y.descricao, qtd, y.unid_uso, Aux.StringToInt(y.id_ax), y.tip_estoque, "", 0, 0, false));
                            }
                        }
                        else
                        {
                            // With no rows, a placeholder is added for this warehouse: id 0, the
                            // requested id_prod, literal code and description text, unit "PC", and
                            // the warehouse's own id_ax and descricao. This way every warehouse
                            // still shows a line.
                            ListEstoque.Add(new classEstoque(0, id_prod, "CODIGO", "DESCRIÇÃO", 0, "PC", c.id_ax, c.descricao, "", 0, 0, false));
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                }
            }
            return ListEstoque;
        }

        /// <summary>
        /// Deserialization target for the wrapped response; rows holds the array that came back
        /// from the server.
        /// </summary>
        public class RootEstoque
        {
            public RowEstoque[] rows { get; set; }
        }

        /// <summary>
        /// Every field is a string, exactly as the server sends it; ids and quantities are
        /// converted when the classEstoque is built.
        /// </summary>
        public class RowEstoque
        {
            public string id { get; set; }
            public string id_prod { get; set; }
            public string codigo { get; set; }
            public string descricao { get; set; }
            public string qtd { get; set; }
            public string unid_uso { get; set; }
            public string id_ax { get; set; }
            public string tip_estoque { get; set; }
        }
        #endregion

        /// <summary>
        /// Posts a caller-built JSON payload under the given Operacao and reports whether the
        /// server's text answer contains "Sucesso!".
        /// </summary>
        public async Task<bool> InsertEstoque(string Operacao, string StringJson)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>{
                        { "Operacao", Operacao },
                        { "StringJson", StringJson },
                         { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) },
                    };

                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Estoque/MovEstoque.php", content);

                    var responseString = await response.Content.ReadAsStringAsync();

                    // Success is detected by a substring, not by the HTTP status code. If the
                    // answer instead mentions estoque_prod_reservado_id_seq, that sequence is
                    // created through Sql on SharedVariables.apps.StrConn. The method still
                    // returns false in that case, so the insert is not reported as done.
                    if (responseString.Contains("Sucesso!"))
                    {
                        return true;
                    }
                    else if (responseString.Contains("estoque_prod_reservado_id_seq"))
                        await Sql.ExcSql(SharedVariables.apps.StrConn, "CREATE SEQUENCE public.\"public.estoque_prod_reservado_id_seq\" INCREMENT 1 START 1;");


                    return false;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }

            return false;
        }

        /// <summary>
        /// Asks the server for the highest reserved-stock id and returns it as an int. An empty
        /// answer, or any exception including a non-numeric body, gives 0.
        /// </summary>
        public async Task<int> SelectMaxID()
        {
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>{
                        { "Operacao", "sMaxIdEstReservado" },
                         { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };

                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Estoque/MovEstoque.php", content);

                    var StringJson = await response.Content.ReadAsStringAsync();



                    // Only tabs and Environment.NewLine are removed; on Windows, for example,
                    // "\t42\r\n" becomes "42" and the method returns 42.
                    StringJson = StringJson
                                .Replace("\t", "")
                                .Replace(Environment.NewLine, "");

                    // An empty body is treated as "0" so that Convert.ToInt32 does not throw on
                    // it.
                    if (String.IsNullOrEmpty(StringJson))
                        StringJson = "0";

                    return Convert.ToInt32(StringJson);
                }
            }
            catch (Exception)
            {
            }

            return 0;

        }

        /// <summary>
        /// Lists the reserved-stock rows for the given order id; Id_pedido is passed to the server
        /// as text without being checked here.
        /// </summary>
        public async Task<ObservableCollection<classEstoqueReservado>> ListaEstoqueReservado(string Id_pedido)
        {
            ObservableCollection<classEstoqueReservado> ListEstoqueReservado = new ObservableCollection<classEstoqueReservado>();

            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>{
                        { "Operacao", "sEstoqueReservado" },
                        { "Id_pedido", Id_pedido },
                         { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };

                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Estoque/MovEstoque.php", content);

                    var StringJson = await response.Content.ReadAsStringAsync();



                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "") + "}";

                    RootEstoqueReservado root = JsonConvert.DeserializeObject<RootEstoqueReservado>(StringJson);

                    // root.rows is walked only when the deserialized wrapper has entries;
                    // otherwise the empty collection is returned.
                    if (root != null && root.rows.Count() > 0)
                    {
                        foreach (var c in root.rows)
                        {
                            // If a converter throws for one row, the outer catch ends the loop,
                            // and the rows already added are still returned.
                            ListEstoqueReservado.Add(
                              new classEstoqueReservado(Aux.StringToInt(c.id), Aux.StringToInt(c.id_prod), Aux.StringToInt(c.id_user),
                                Aux.StringToInt(c.id_pedido), Aux.ConverterParaDecimal(c.qtd),
                                Aux.StringToInt(c.ax_padrao), Aux.ConvertToBoolean(c.controlar_estoque), Aux.ConvertToBoolean(c.producao_auxiliar))

                            );
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }

            return ListEstoqueReservado;
        }

        /// <summary>
        /// Fetches a product's movement history, filtered on the server by the date range and
        /// search term, which are all passed through as strings.
        /// </summary>
        public async Task<ObservableCollection<class_hist_mov_estoque>> ListaHistoricoMovi(string id_prod, string DataINI, string DataFIM, string TermoDaBusca)
        {
            ObservableCollection<class_hist_mov_estoque> ListHistorico = new ObservableCollection<class_hist_mov_estoque>();

            System.Diagnostics.Stopwatch watch = new System.Diagnostics.Stopwatch();
            watch.Start();

            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>{
                        { "Operacao", "sHistoricoMovi" },
                        { "id_prod", id_prod },
                        { "DataINI", DataINI },
                        { "DataFIM", DataFIM },
                        { "TermoDaBusca", TermoDaBusca },
                         { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };

                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Estoque/MovEstoque.php", content);

                    var StringJson = await response.Content.ReadAsStringAsync();

                    // Same wrapping as the other reads, plus Trim, so spaces around the array are
                    // dropped before it is placed inside {"rows": ...}.
                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "").Trim() + "}";

                    RootHistMovEstoque root = JsonConvert.DeserializeObject<RootHistMovEstoque>(StringJson);

                    if (root != null && root.rows.Count() > 0)
                    {
                        foreach (var c in root.rows)
                        {
                            // Unlike the other reads, ids here use Convert.ToInt32, and qtd is
                            // parsed with the invariant culture after commas are turned into dots,
                            // so "2,5" becomes 2.5. A value that fails to parse throws, which ends
                            // the loop with the rows read so far.
                            ListHistorico.Add(new class_hist_mov_estoque(Convert.ToInt32(c.id_movimento), c.tipo_mov,
                                c.almoxarifado, c.tipo_ajuste, Convert.ToInt32(c.id_prod), c.codigo, c.descricao,
                                Double.Parse(c.qtd.Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture),
                                c.unid_uso, Convert.ToInt32(c.id_ax), c.detalhe, Aux.ConverterParaData(c.data_ajuste), c.nome));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }

            watch.Stop();
            // Get total elapsed time in milliseconds
            long responseTimeForCompleteRequest = watch.ElapsedMilliseconds;

            return ListHistorico;
        }

        #region 1. SelectEstoqueReservadoTela
        /// <summary>
        /// Loads reserved-stock lines for the reservation screen, filtered on the server by
        /// textBusca, and labels each line by where it came from.
        /// </summary>
        public async Task<ObservableCollection<classEstoqReservado>> SelectEstoqueReservadoTela(string textBusca)
        {
            ObservableCollection<classEstoqReservado> ListEstoqReservado = new ObservableCollection<classEstoqReservado>();
            RootEstoqResevadoTela root;
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>{
                        { "Operacao", "sEstoqReservadoTela" },
                        { "textBusca", textBusca },
                         { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }

                    };

                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Estoque/MovEstoque.php", content);

                    var StringJson = await response.Content.ReadAsStringAsync();

                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "").Trim() + "}";

                    root = JsonConvert.DeserializeObject<RootEstoqResevadoTela>(StringJson);

                    if (root != null && root.rows.Count() > 0)
                    {
                        foreach (var c in root.rows)
                        {
                            // Each linked id defaults to 0 and is converted only when present, so
                            // missing links stay 0 and the type stays "MANUAL".
                            string Tipo = "MANUAL";
                            int id_nfe = 0;
                            int id_nfse = 0;
                            int id_nf_prod = 0;
                            int id_pedido = 0;

                            if (!String.IsNullOrEmpty(c.id_nfe))
                                id_nfe = Aux.StringToInt(c.id_nfe);

                            if (!String.IsNullOrEmpty(c.id_nfse))
                                id_nfse = Aux.StringToInt(c.id_nfse);

                            if (!String.IsNullOrEmpty(c.id_nf_prod))
                                id_nf_prod = Aux.StringToInt(c.id_nf_prod);

                            if (!String.IsNullOrEmpty(c.id_pedido))
                                id_pedido = Aux.StringToInt(c.id_pedido);

                            if (id_nfe > 0)
                                Tipo = "NFE";
                            // The order check runs after the invoice check, so an order id wins.
                            // For example, id_nfe 7 with id_pedido 12 gives "ORDEM", and id_nfe 7
                            // with id_pedido 0 gives "NFE". id_nfse and id_nf_prod never change
                            // the type.
                            if (id_pedido > 0)
                                Tipo = "ORDEM";

                            ListEstoqReservado.Add(
                                new classEstoqReservado(Tipo, Aux.StringToInt(c.id), Aux.StringToInt(c.id_prod), c.codigo, c.descricao,
                                Aux.StringToInt(c.id_user), c.nome, id_pedido, Aux.ConverterParaDecimal(c.qtd), c.unid_uso,
                                id_nfe, id_nfse, id_nf_prod, Aux.StringToInt(c.ax_padrao))
                                 );
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }

            return ListEstoqReservado;
        }
        #endregion

        /// <summary>
        /// Lists scrap or discard records that match Busca, using the same request, wrap and map
        /// steps as the other reads.
        /// </summary>
        public async Task<ObservableCollection<classSucataDescarte>> ListaSucataDescarte(string Busca)
        {
            ObservableCollection<classSucataDescarte> ListSucata = new ObservableCollection<classSucataDescarte>();

            RootSucata root;
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>{
                        { "Operacao", "sSucata" },
                        { "Busca", Busca },
                         { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }

                    };

                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Estoque/MovEstoque.php", content);

                    var StringJson = await response.Content.ReadAsStringAsync();


                    // No Trim here, unlike ListaHistoricoMovi; only tabs and newlines are removed
                    // before wrapping.
                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "") + "}";

                    root = JsonConvert.DeserializeObject<RootSucata>(StringJson);

                    if (root != null && root.rows.Count() > 0)
                    {
                        foreach (var c in root.rows)
                        {
                            // The record date is converted with Aux.ConverterParaData, and the
                            // warehouse id comes from ax_padrao.
                            ListSucata.Add(new classSucataDescarte(Aux.StringToInt(c.id), Aux.StringToInt(c.id_prod),
                                c.codigo, c.descricao, Aux.ConverterParaDecimal(c.qtd), c.unid_uso,
                                Aux.StringToInt(c.id_user), Aux.ConverterParaData(c.data),
                                Aux.StringToInt(c.ax_padrao)));
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }

            // The collection is returned even after an exception, so a caller sees a failed
            // request the same way as an empty result.
            return ListSucata;
        }

    }
}
