/*
 * Queries the CNAE endpoint and maps each returned row to classCNAE. Both methods post a form to
 * the same script and differ only in the Operacao value and filter fields: ListaRamoAtividade
 * sends sCNAE_ID with BuscaText and Id_CNAE, and ListaCNAE sends sCNAE with Pesquisa. The reply
 * array is wrapped as {"rows": ...}, deserialized into RootCNAE and converted row by row. Any
 * exception is printed to the console, and the partly filled list is returned.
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
    public class classWebCNAE
    {
        private App app = Application.Current as App;
        classAuxiliarTelas Aux = new classAuxiliarTelas();
        #region Lista RamoAtividade 
        /// <summary>
        /// Returns an empty collection, not null, when the request or parsing fails before any row
        /// is added.
        /// </summary>
        public async Task<ObservableCollection<classCNAE>> ListaRamoAtividade(string BuscaText, string Id_CNAE)
        {
            ObservableCollection<classCNAE> ListRamoAtividade = new ObservableCollection<classCNAE>();
            RootCNAE root;
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                    {
                       { "Operacao", "sCNAE_ID" },
                       { "BuscaText", BuscaText },
                       { "Id_CNAE", Id_CNAE },
                       { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };

                    var content = new FormUrlEncodedContent(values);
                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService.ToString() + "AuxGeral/CNAE.php", content);
                    var StringJson = await response.Content.ReadAsStringAsync();
                    // Wrapping the bare array under "rows" lets it deserialize into RootCNAE,
                    // whose rows property receives the array; tabs and newlines are stripped
                    // first.
                    StringJson = @"{""rows"":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "") + "}";
                    root = Newtonsoft.Json.JsonConvert.DeserializeObject<RootCNAE>(StringJson);
                    foreach (RowCNAE c in root.rows)
                    {
                        // Only "F" or "f" in ativo gives false. "T", an empty string or any other
                        // text gives true, and a null ativo throws, which ends the loop in the
                        // catch.
                        ListRamoAtividade.Add(new classCNAE(Aux.StringToInt(c.id), c.descricao, c.ativo.ToUpper().Equals("F") ? false : true));
                    }
                }
            }
            catch (Exception ex) { Console.WriteLine(ex.ToString()); }
            return ListRamoAtividade;
        }

        /// <summary>
        /// Same flow and error handling as ListaRamoAtividade, but with a single free-text filter
        /// and the sCNAE operation.
        /// </summary>
        public async Task<ObservableCollection<classCNAE>> ListaCNAE(string Pesquisa)
        {
            ObservableCollection<classCNAE> ListRamoAtividade = new ObservableCollection<classCNAE>();
            RootCNAE root;
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                    {
                       { "Operacao", "sCNAE" },
                       { "Pesquisa", Pesquisa },
                       { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };

                    var content = new FormUrlEncodedContent(values);
                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService.ToString() + "AuxGeral/CNAE.php", content);
                    var StringJson = await response.Content.ReadAsStringAsync();
                    StringJson = @"{""rows"":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "") + "}";
                    root = Newtonsoft.Json.JsonConvert.DeserializeObject<RootCNAE>(StringJson);
                    foreach (RowCNAE c in root.rows)
                    {
                        // Same activity rule as above: for example, "f" becomes false and "S"
                        // becomes true.
                        ListRamoAtividade.Add(new classCNAE(Aux.StringToInt(c.id), c.descricao, c.ativo.ToUpper().Equals("F") ? false : true));
                    }
                }
            }
            catch (Exception ex)
            { Console.WriteLine(ex.ToString()); }
            return ListRamoAtividade;
        }
        #endregion

    }
}
