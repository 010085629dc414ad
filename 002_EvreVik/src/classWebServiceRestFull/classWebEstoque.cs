/*
 * Reads and writes Estoque records through the Estoque/MovEstoque.php endpoint. Every method posts
 * a URL-encoded form whose Operacao field selects the server action and whose myCNPJ field carries
 * the CNPJ, then interprets the reply. The list queries wrap the returned JSON array as
 * {"rows":...}, deserialize it into a Root class and map the string fields to view-model objects
 * through the classAuxiliarTelas conversions. SelectEstoque first loads the almoxarifados and
 * queries each one in turn. InsertEstoque can also run SQL through ClassUpdate on
 * SharedVariables.apps.StrConn when the reply names a particular sequence.
 */
using System;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Newtonsoft.Json;
using System.Diagnostics;
using ViewModel;

namespace EvreVik.classWebServiceRestFull
{
    public class classWebEstoque
    {
        App app = Application.Current as App;
        Selects.SelectEstoque sEstoque = new Selects.SelectEstoque();
        classAuxiliarTelas Aux = new classAuxiliarTelas();
        /// <summary>
        /// Used in this class only by InsertEstoque, to run its CREATE SEQUENCE statement.
        /// </summary>
        ClassUpdate Sql = new ClassUpdate();

        /// <summary>
        /// Shape of the wrapped reply for one almoxarifado. All values arrive as strings and are
        /// converted when mapped to classEstoque.
        /// </summary>
        public class RootEstoque
        {
            public RowEstoque[] rows { get; set; }
        }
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

        /// <summary>
        /// Returns the classEstoque rows for one product across every almoxarifado from
        /// classWebAlmoxarifados.ListaEstoque, making one request per almoxarifado in sequence. A
        /// failure for one almoxarifado is logged and skipped, so the others still contribute. If
        /// ListaEstoque itself throws, the exception reaches the caller, because that call sits
        /// outside the try.
        /// </summary>
        public async Task<ObservableCollection<classEstoque>>
        SelectEstoque(int id_prod)
        {
            classWebAlmoxarifados w_webAx = new classWebAlmoxarifados();
            ObservableCollection<classEstoque> ListEstoque = new ObservableCollection<classEstoque>();
            ObservableCollection<classAlmoxarifado> ListAx = new ObservableCollection<classAlmoxarifado>();

            ListAx = await w_webAx.ListaEstoque();

            RootEstoque root;
            foreach (classAlmoxarifado c in ListAx)
            {
                try
                {
                    using (HttpClient client = new HttpClient())
                    {
                        var values = new Dictionary<string, string>
                        {
                            { "Operacao", "sEstoque" },
                            { "id_prod", id_prod.ToString() },
                            { "id_ax", c.id_ax.ToString() },
                            { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                        };
                        var content = new FormUrlEncodedContent(values);

                        var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Estoque/MovEstoque.php", content);
                        string StringJson = await response.Content.ReadAsStringAsync();
                        // A bare JSON array body becomes {"rows":[...]} so it binds to
                        // RootEstoque.rows. An empty body becomes invalid JSON and throws, and
                        // that almoxarifado is skipped.
                        StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "") + "}";

                        root = JsonConvert.DeserializeObject<RootEstoque>(StringJson);

                        // root.rows is null when the body is the literal null; Count() then
                        // throws, and that almoxarifado adds nothing.
                        if (root != null && root.rows.Count() > 0)
                        {
                            foreach (var y in root.rows)
                            {
                                // qtd stays 0 when the field is empty or null, so a missing
                                // quantity never reaches the decimal converter.
                                decimal qtd = new decimal();

                                if (!String.IsNullOrEmpty(y.qtd))
                                    qtd = Aux.ConverterParaDecimal(y.qtd);

                                ListEstoque.Add(new classEstoque(Aux.StringToInt(y.id), Aux.StringToInt(y.id_prod), y.codigo, y.descricao, qtd, y.unid_uso, Aux.StringToInt(y.id_ax), y.tip_estoque, "", 0, 0, false));
                            }
                        }
                        else
                        {
                            // With no rows, a placeholder is added so the almoxarifado still
                            // appears. It carries id 0, the requested product, the literal CODIGO
                            // and DESCRIÇÃO texts, quantity 0 and unit PC. The almoxarifado's own
                            // id and description go into the slots that real rows fill from id_ax
                            // and tip_estoque.
                            ListEstoque.Add(new classEstoque(0, id_prod, "CODIGO", "DESCRIÇÃO", 0, "PC", c.id_ax, c.descricao, "", 0, 0, false));
                        }
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.ToString());
                }
            }

            return ListEstoque;
        }

        /// <summary>
        /// Posts a caller-built JSON payload under the caller's Operacao code and returns true only
        /// when the raw reply contains "Sucesso!". Whitespace is not stripped from this reply.
        /// Exceptions, including any from the SQL call below, are logged and give false.
        /// </summary>
        public async Task<bool>
        InsertEstoque(string Operacao, string StringJson)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                    {
                        { "Operacao", Operacao },
                        { "StringJson", StringJson },
                        { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };
                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Estoque/MovEstoque.php", content);
                    string responseString = await response.Content.ReadAsStringAsync();

                    if (responseString.Contains("Sucesso!"))
                    {
                        return true;
                    }
                    else
                    {
                        // When the failure text names estoque_prod_reservado_id_seq, a CREATE
                        // SEQUENCE statement is run on SharedVariables.apps.StrConn. The method
                        // still returns false and does not retry, so the caller must send the
                        // insert again.
                        if(responseString.Contains("estoque_prod_reservado_id_seq"))/* CORRIGE A TABELA!*/
                            await Sql.ExcSql(SharedVariables.apps.StrConn, "CREATE SEQUENCE public.\"public.estoque_prod_reservado_id_seq\" INCREMENT 1 START 1;");

                        return false;
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }

            return false;
        }

        /// <summary>
        /// Returns the integer the server sends for sMaxIdEstReservado; for example, a reply of
        /// "15" followed by a newline gives 15. An empty reply gives 0, and so does a non-numeric
        /// reply or a failed request, because the exception is swallowed. Callers therefore cannot
        /// tell these cases from a real 0.
        /// </summary>
        public async Task<int> 
        SelectMaxID()
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                    {
                        { "Operacao", "sMaxIdEstReservado" },
                        { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };
                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Estoque/MovEstoque.php", content);
                    string StringJson = await response.Content.ReadAsStringAsync();
                    StringJson = StringJson.Replace("\t", "").Replace(Environment.NewLine, "");

                    if (String.IsNullOrEmpty(StringJson))
                        StringJson = "0";

                    return Convert.ToInt32(StringJson);
                }
            }
            catch (Exception)
            {
                return 0;
            }
        }
        /// <summary>
        /// Lists the classEstoqueReservado entries for one Id_pedido, converting each string
        /// through Aux; controlar_estoque and producao_auxiliar become booleans via
        /// Aux.ConvertToBoolean. On any failure the error is only logged, and the list built so far
        /// is returned.
        /// </summary>
        public async Task<ObservableCollection<classEstoqueReservado>>
        ListaEstoqueReservado(string Id_pedido)
        {
            ObservableCollection<classEstoqueReservado> ListEstoqueReservado = new ObservableCollection<classEstoqueReservado>();
            RootEstoqueReservado root;
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                    {
                        { "Operacao", "sEstoqueReservado" },
                        { "Id_pedido", Id_pedido },
                        { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };
                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Estoque/MovEstoque.php", content);
                    string StringJson = await response.Content.ReadAsStringAsync();
                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "") + "}";

                    root = JsonConvert.DeserializeObject<RootEstoqueReservado>(StringJson);

                    if (root != null && root.rows.Count() > 0)
                    {
                        foreach (var c in root.rows)
                        {
                            ListEstoqueReservado.Add(new classEstoqueReservado(Aux.StringToInt(c.id), Aux.StringToInt(c.id_prod), Aux.StringToInt(c.id_user), Aux.StringToInt(c.id_pedido), Aux.ConverterParaDecimal(c.qtd), Aux.StringToInt(c.ax_padrao), Aux.ConvertToBoolean(c.controlar_estoque), Aux.ConvertToBoolean(c.producao_auxiliar)));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }

            return ListEstoqueReservado;
        }

        /// <summary>
        /// Lists the class_hist_mov_estoque entries for a product, date range and search term. The
        /// date strings are sent exactly as the caller gives them. The ids here use
        /// Convert.ToInt32, so a null id becomes 0, while a non-numeric one throws and stops the
        /// mapping, keeping the rows added before it.
        /// </summary>
        public async Task<ObservableCollection<class_hist_mov_estoque>>
        ListaHistoricoMovi(string id_prod, string DataINI, string DataFIM, string TermoDaBusca)
        {
            ObservableCollection<class_hist_mov_estoque> ListHistorico = new ObservableCollection<class_hist_mov_estoque>();
            Stopwatch watch = new Stopwatch();
            watch.Start();

            RootHistMovEstoque root;
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                    {
                        { "Operacao", "sHistoricoMovi" },
                        { "id_prod", id_prod },
                        { "DataINI", DataINI },
                        { "DataFIM", DataFIM },
                        { "TermoDaBusca", TermoDaBusca },
                        { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };
                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Estoque/MovEstoque.php", content);
                    string StringJson = await response.Content.ReadAsStringAsync();
                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "").Trim() + "}";

                    root = JsonConvert.DeserializeObject<RootHistMovEstoque>(StringJson);

                    if (root != null && root.rows.Count() > 0)
                    {
                        foreach (var c in root.rows)
                        {
                            // qtd is parsed with the invariant culture after commas become dots,
                            // so "12,5" gives 12.5 whatever the machine's regional settings.
                            ListHistorico.Add(new class_hist_mov_estoque(Convert.ToInt32(c.id_movimento), c.tipo_mov, c.almoxarifado, c.tipo_ajuste, Convert.ToInt32(c.id_prod), c.codigo, c.descricao, double.Parse(c.qtd.Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture), c.unid_uso, Convert.ToInt32(c.id_ax), c.detalhe, Aux.ConverterParaData(c.data_ajuste), c.nome));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }

            watch.Stop();
            var responseTimeForCompleteRequest = watch.ElapsedMilliseconds;

            return ListHistorico;
        }

        /// <summary>
        /// Lists the classEstoqReservado entries matching textBusca and labels each row with a Tipo
        /// derived from its linked ids.
        /// </summary>
        public async Task<ObservableCollection<classEstoqReservado>>
        SelectEstoqueReservadoTela(string textBusca)
        {
            ObservableCollection<classEstoqReservado> ListEstoqReservado = new ObservableCollection<classEstoqReservado>();
            RootEstoqResevadoTela root;
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                    {
                        { "Operacao", "sEstoqReservadoTela" },
                        { "textBusca", textBusca },
                        { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };
                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Estoque/MovEstoque.php", content);
                    string StringJson = await response.Content.ReadAsStringAsync();
                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "").Trim() + "}";

                    root = JsonConvert.DeserializeObject<RootEstoqResevadoTela>(StringJson);

                    if (root != null && root.rows.Count() > 0)
                    {
                        foreach (var c in root.rows)
                        {
                            // Tipo starts as MANUAL, becomes NFE when id_nfe is positive and ORDEM
                            // when id_pedido is positive. The id_pedido check runs last, so a row
                            // with id_nfe 12 and id_pedido 7 is labelled ORDEM. id_nfse and
                            // id_nf_prod are passed along but never change the label, and empty
                            // ids stay 0 without a call to StringToInt.
                            string Tipo = "MANUAL";
                            int id_nfe = 0;
                            int id_nfse = 0;
                            int id_nf_prod = 0;
                            int id_pedido = 0;

                            if (!String.IsNullOrEmpty(c.id_nfe)) id_nfe = Aux.StringToInt(c.id_nfe);
                            if (!String.IsNullOrEmpty(c.id_nfse)) id_nfse = Aux.StringToInt(c.id_nfse);
                            if (!String.IsNullOrEmpty(c.id_nf_prod)) id_nf_prod = Aux.StringToInt(c.id_nf_prod);
                            if (!String.IsNullOrEmpty(c.id_pedido)) id_pedido = Aux.StringToInt(c.id_pedido);

                            if (id_nfe > 0)
                                Tipo = "NFE";
                            if (id_pedido > 0)
                                Tipo = "ORDEM";

                            ListEstoqReservado.Add(new classEstoqReservado(Tipo, Aux.StringToInt(c.id), Aux.StringToInt(c.id_prod), c.codigo, c.descricao, Aux.StringToInt(c.id_user), c.nome, id_pedido, Aux.ConverterParaDecimal(c.qtd), c.unid_uso, id_nfe, id_nfse, id_nf_prod, Aux.StringToInt(c.ax_padrao)));

                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }

            return ListEstoqReservado;
        }

        /// <summary>
        /// Lists the classSucataDescarte entries matching Busca, converting the ids, quantity and
        /// date through Aux. As with the other lists, an error is logged and the partial or empty
        /// list is returned.
        /// </summary>
        public async Task<ObservableCollection<classSucataDescarte>>
        ListaSucataDescarte(string Busca)
        {
            ObservableCollection<classSucataDescarte> ListSucata = new ObservableCollection<classSucataDescarte>();
            RootSucata root;
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                    {
                        { "Operacao", "sSucata" },
                        { "Busca", Busca },
                        { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };
                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "Estoque/MovEstoque.php", content);
                    string StringJson = await response.Content.ReadAsStringAsync();
                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "") + "}";

                    root = JsonConvert.DeserializeObject<RootSucata>(StringJson);

                    if (root != null && root.rows.Count() > 0)
                    {
                        foreach (var c in root.rows)
                        {
                            ListSucata.Add(new classSucataDescarte(Aux.StringToInt(c.id), Aux.StringToInt(c.id_prod), c.codigo, c.descricao, Aux.ConverterParaDecimal(c.qtd), c.unid_uso, Aux.StringToInt(c.id_user), Aux.ConverterParaData(c.data), Aux.StringToInt(c.ax_padrao)));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }

            return ListSucata;
        }
    }
}
