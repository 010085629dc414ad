/*
 * Reads accounting accounts (classContaContabil) from AuxGeral/ContaContabil.php.
 * ListaContaContabil asks for the accounts under a prefix and BuscaContaContabil for a given
 * account code. Both post the operation name, their one parameter and the processed myCNPJ to the
 * same endpoint and use the same row mapping. The bare JSON array reply is wrapped under "rows"
 * and deserialized into Rootobject, and each string field is converted through Aux helpers into
 * typed constructor arguments. Exceptions are swallowed without logging, and the collection built
 * so far is returned.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Windows;
using EvreVik.ViewModel;
using Newtonsoft.Json;

namespace EvreVik.classWebServiceRestFull
{
    public class classWebContaContabil
    {
        App app = Application.Current as App;
        /// <summary>
        /// Aux provides the conversions used below (StringToInt, ConvertToBoolean) and the
        /// processing applied to myCNPJ on every request.
        /// </summary>
        global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();

        #region [REMOTO - SSH]
        /// <summary>
        /// Prefixo is sent as-is. An empty result can mean either that no accounts match or that
        /// the request failed, since both return an empty collection.
        /// </summary>
        public async System.Threading.Tasks.Task<ObservableCollection<classContaContabil>> ListaContaContabil(string Prefixo)
        {
            ObservableCollection<classContaContabil> ListContaContabil = new ObservableCollection<classContaContabil>();
            Rootobject root;
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                    {
                        { "Operacao", "sContaContab" },
                        { "Prefixo", Prefixo },
                        { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };

                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "AuxGeral/ContaContabil.php", content);

                    var StringJson = await response.Content.ReadAsStringAsync();
                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(System.Environment.NewLine, "") + "}";

                    root = JsonConvert.DeserializeObject<Rootobject>(StringJson);

                    foreach (var c in root.rows)
                    {
                        var desc_redu = "";
                        // desc_redu is the short form for display. A description over 35
                        // characters is cut to its first 35 plus "...", so a 40-character text
                        // becomes 38 characters; one of 35 or fewer is kept whole. A null
                        // descricao throws here and ends the loop.
                        if (c.descricao.Length > 35)
                            desc_redu = c.descricao.Substring(0, 35) + "...";
                        else
                            desc_redu = c.descricao;

                        // The argument order must match the classContaContabil constructor: id,
                        // prefixo, codigo_conta, full and short description, grupo_pai,
                        // sequencial, grupo_aux, id_pai, status, preferencial, pode_excluir.
                        ListContaContabil.Add(new classContaContabil(Aux.StringToInt(c.id), Aux.StringToInt(c.prefixo), c.codigo_conta, c.descricao, desc_redu, Aux.ConvertToBoolean(c.grupo_pai), Aux.StringToInt(c.sequencial), Aux.ConvertToBoolean(c.grupo_aux), Aux.StringToInt(c.id_pai), Aux.ConvertToBoolean(c.status), Aux.ConvertToBoolean(c.preferencial), Aux.ConvertToBoolean(c.pode_excluir)));
                    }
                }
            }
            catch (Exception)
            {
                return ListContaContabil;
            }
            return ListContaContabil;
        }

        /// <summary>
        /// Same request and mapping as ListaContaContabil but with Operacao "sCod_Conta". The
        /// result is still a collection and may hold zero, one or several accounts.
        /// </summary>
        public async System.Threading.Tasks.Task<ObservableCollection<classContaContabil>> BuscaContaContabil(string Cod_Conta)
        {
            ObservableCollection<classContaContabil> ListContaContabil = new ObservableCollection<classContaContabil>();
            Rootobject root;
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                    {
                        { "Operacao", "sCod_Conta" },
                        { "Cod_Conta", Cod_Conta },
                        { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };

                    var content = new FormUrlEncodedContent(values);

                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "AuxGeral/ContaContabil.php", content);

                    var StringJson = await response.Content.ReadAsStringAsync();
                    StringJson = "{\"rows\":" + StringJson.Replace("\t", "").Replace(System.Environment.NewLine, "") + "}";

                    root = JsonConvert.DeserializeObject<Rootobject>(StringJson);

                    foreach (var c in root.rows)
                    {
                        var desc_redu = "";
                        if (c.descricao.Length > 35)
                            desc_redu = c.descricao.Substring(0, 35) + "...";
                        else
                            desc_redu = c.descricao;

                        ListContaContabil.Add(new classContaContabil(Aux.StringToInt(c.id), Aux.StringToInt(c.prefixo), c.codigo_conta, c.descricao, desc_redu, Aux.ConvertToBoolean(c.grupo_pai), Aux.StringToInt(c.sequencial), Aux.ConvertToBoolean(c.grupo_aux), Aux.StringToInt(c.id_pai),Aux.ConvertToBoolean(c.status),Aux.ConvertToBoolean(c.preferencial), Aux.ConvertToBoolean(c.pode_excluir)));
                    }
                }
            }
            catch (Exception)
            {
                return ListContaContabil;
            }
            return ListContaContabil;
        }
        #endregion

        public class Rootobject
        {
            public Row[] rows { get; set; }
  
        }

        /// <summary>
        /// Every field arrives as a string, so numbers and flags are converted by the Aux helpers
        /// during mapping rather than by Json.NET.
        /// </summary>
        public class Row
        {
            public string id { get; set; }
            public string prefixo { get; set; }
            public string codigo_conta { get; set; }
            public string descricao { get; set; }
            public string grupo_pai { get; set; }
            public string sequencial { get; set; }
            public string grupo_aux { get; set; }
            public string id_pai { get; set; }
            public string status { get; set; }
            public string preferencial { get; set; }
            public string pode_excluir { get; set; }
        }
    }
}
