/*
 * Fetches the list of states from the web service and turns it into classAuxEstado objects.
 * ListaAuxEstado posts an operation code and the unformatted CNPJ as a form, wraps the returned
 * JSON array so it fits Rootobject, then maps each string-typed Row to a typed classAuxEstado. Any
 * failure is written to the console, and the method returns the items built so far, which may be
 * none.
 */
using EvreVik.Email;
using EvreVik.ViewModel;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using ViewModel;

namespace EvreVik.classWebServiceRestFull
{
    public class classWebAuxEstados
    {
        App app = Application.Current as App;
        EnviaEmailSSL email = new EnviaEmailSSL();
        classAuxiliarTelas Aux = new classAuxiliarTelas();
        public async Task<ObservableCollection<classAuxEstado>> ListaAuxEstado()
        {
            ObservableCollection<classAuxEstado> ListAuxEstado = new ObservableCollection<classAuxEstado>();

            try
            {
                Rootobject root;

                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                        {
                            { "Operacao", "sEstados"},
                            { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                        };

                    var content = new FormUrlEncodedContent(values);
                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "AuxGeral/AuxEstados.php", content);
                    string StringJson = await response.Content.ReadAsStringAsync();
                    // The service answers with a bare JSON array, so the reply is wrapped as an
                    // object whose rows property matches Rootobject; for example [{...}] becomes
                    // {"rows":[{...}]}. Tabs and line breaks are stripped first.
                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "").Trim() + "}";

                    root = JsonConvert.DeserializeObject<Rootobject>(StringJson);

                    foreach (var c in root.rows)
                    {
                        // An empty or null icms_uf keeps 0, and an empty iest becomes an empty
                        // string instead of null.
                        decimal icms_uf = 0;
                        string iest = "";
                        if (!string.IsNullOrEmpty(c.icms_uf)) icms_uf = Aux.ConverterParaDecimal(c.icms_uf);
                        if (!string.IsNullOrEmpty(c.iest)) iest = c.iest;

                        // Convert.ToInt32 throws on a non-numeric id or cod_ibge, which ends the
                        // loop and leaves a partial list. The flag path is built from sigla, so SP
                        // gives \Bandeiras\SP.png.
                        ListAuxEstado.Add(new classAuxEstado(Convert.ToInt32(c.id), c.sigla, c.nome, Convert.ToInt32(c.cod_ibge), c.site_sintegra, icms_uf, @"\Bandeiras\" + c.sigla + ".png", iest, c.consulta_nfc, c.consulta_nfce_homo));

                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            return ListAuxEstado;
        }

        public class Rootobject
        {
            public Row[] rows { get; set; }
        }

        public class Row
        {
            public string id { get; set; }
            public string sigla { get; set; }
            public string nome { get; set; }
            public string cod_ibge { get; set; }
            public string site_sintegra { get; set; }
            public string icms_uf { get; set; }
            public string iest { get; set; }
            public string consulta_nfc { get; set; }
            public string consulta_nfce_homo { get; set; }
        }
    }
}
