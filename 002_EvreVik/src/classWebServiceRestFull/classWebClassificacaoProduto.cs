/*
 * Retrieves the product classification list from the web service. ClassificacaoProduto sends only
 * the operation code and the shared CNPJ, then wraps the returned array as {"rows": ...} and
 * deserializes it. It builds one classClassificacaoProd per row, with id converted through
 * Aux.StringToInt. Any exception is written to the console, and the collection built up to that
 * point is returned.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using EvreVik.ViewModel;
using ViewModel;

namespace EvreVik.classWebServiceRestFull
{
    public class classWebClassificacaoProduto
    {
        private App app = Application.Current as App;
        classAuxiliarTelas Aux = new classAuxiliarTelas();

        #region Lista Classificação do Produto
        /// <summary>
        /// Takes no filter, so the whole list for the company identified by myCNPJ is requested.
        /// </summary>
        public async Task<ObservableCollection<classClassificacaoProd>> ClassificacaoProduto()
        {
            ObservableCollection<classClassificacaoProd> ListClassificacao = new ObservableCollection<classClassificacaoProd>();
            Rootobject root;
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                    {
                       { "Operacao", "sClassProduto" },
                       { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };

                    var content = new FormUrlEncodedContent(values);
                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService.ToString() + "Produto/ClassificacaoProduto.php", content);
                    var StringJson = await response.Content.ReadAsStringAsync();
                    // Tabs and newlines are removed, then the bare array is placed under "rows" so
                    // it fits Rootobject.
                    StringJson = @"{""rows"":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "") + "}";
                    root = Newtonsoft.Json.JsonConvert.DeserializeObject<Rootobject>(StringJson);
                    foreach (Row c in root.rows)
                    {
                        ListClassificacao.Add(new classClassificacaoProd(Aux.StringToInt(c.id), c.tipo, c.descricao));
                    }
                }
            }
            catch (Exception ex) { Console.WriteLine(ex.ToString()); }
            return ListClassificacao;
        }

        public class Rootobject
        {
            public Row[] rows { get; set; }
        }

        /// <summary>
        /// tipo and descricao pass through to classClassificacaoProd unchanged as strings.
        /// </summary>
        public class Row
        {
            public string id { get; set; }
            public string tipo { get; set; }
            public string descricao { get; set; }
        }
        #endregion

    }
}
