/*
 * Queries the IBPT products endpoint for one item's tax amounts and stores them against an invoice
 * id. Get builds the query string and reads the JSON into Rootobject. It wraps the national, state
 * and municipal amounts in a ClassListImpIBPT inside ListValorIBPT, then calls SalvaValorImposto,
 * which inserts every entry of that shared list into nfe_ibpt.
 */
using EvreVik.Email;
using Newtonsoft.Json;
using Npgsql;
using System;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;

namespace EvreVik.ViewModel {
    public class ClassApiIBPT {
        private App app = Application.Current as App;
        private EnviaEmailSSL e_email = new EnviaEmailSSL();

        /// <summary>
        /// Shared by Get, which replaces and fills it, and SalvaValorImposto, which reads it;
        /// SalvaValorImposto therefore needs a list assigned before it runs.
        /// </summary>
        public ObservableCollection<ClassListImpIBPT> ListValorIBPT { get; set; }

        public async Task<ObservableCollection<ClassListImpIBPT>> Get(int id_nfe, string token, string cnpj, string ncm, string uf, int ex, string codigoInterno = "", string descricao = "", string unidadeMedida = "", decimal valor = 0, string gtin = "") {
            try {
                // A fresh list on each call means one successful request saves exactly one row,
                // never rows from earlier calls.
                ListValorIBPT = new ObservableCollection<ClassListImpIBPT>();
                Rootobject root;

                using (HttpClient client = new HttpClient()) {
                    // The Replace turns a comma decimal separator into a dot, so 12,50 under a
                    // comma culture is sent as 12.50.
                    string url = $"https://apidoni.ibpt.org.br/api/v1/produtos?token={token}&cnpj={cnpj}&codigo={ncm}&uf={uf}&ex={ex}&codigoInterno={codigoInterno}&descricao={descricao}&unidadeMedida={unidadeMedida}&valor={valor.ToString().Replace(",", ".")}&gtin={gtin}";
                    var result = await client.GetAsync(url);
                    if (result.StatusCode == System.Net.HttpStatusCode.OK) {
                        string StringJson = await result.Content.ReadAsStringAsync();
                        root = JsonConvert.DeserializeObject<Rootobject>(StringJson);
                        ListValorIBPT.Add(new ClassListImpIBPT(id_nfe, root.ValorTributoNacional, root.ValorTributoEstadual, root.ValorTributoMunicipal));
                        SalvaValorImposto(id_nfe);
                    }
                    else {
                        // A non-OK reply saves nothing and returns the empty list.
                        Console.WriteLine("Falha");
                    }
                }
            }
            catch (Exception) {
            }

            // Exceptions from the request, the deserialization or the database are swallowed, so
            // callers receive whatever the list held at that point, possibly empty.
            return ListValorIBPT;
        }

        public void SalvaValorImposto(int id_nfe) {
            using (NpgsqlConnection conn = new NpgsqlConnection(SharedVariables.apps.StrConn)) {
                conn.Open();
                string cmdsql = @"insert into nfe_ibpt (id_nfe, trib_nacional, trib_estadual, trib_municipal) values (@id_nfe, @trib_nacional, @trib_estadual, @trib_municipal) ";

                foreach (ClassListImpIBPT item in ListValorIBPT) {
                    using (NpgsqlCommand cmd = new NpgsqlCommand(cmdsql, conn)) {
                        // Every row gets the id_nfe passed to this method, whatever the item
                        // itself holds.
                        cmd.Parameters.AddWithValue("id_nfe", id_nfe);
                        cmd.Parameters.AddWithValue("trib_nacional", item.ValorTributoNacional);
                        cmd.Parameters.AddWithValue("trib_estadual", item.ValorTributoEstadual);
                        cmd.Parameters.AddWithValue("trib_municipal", item.ValorTributoMunicipal);
                        // Each insert fails on its own: the error is e-mailed with the SQL text
                        // and printed, and the loop moves on to the next item.
                        try {
                            cmd.ExecuteNonQuery();
                        }
                        catch (Exception ex) {
                            e_email.EnviaErro("ClassApiIBPT - SalvaValorImposto()", cmdsql + "    " + ex.ToString());
                            Console.WriteLine(ex.ToString());
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// JSON shape of the IBPT reply; only the three ValorTributo amounts for national, state and
    /// municipal taxes are read here.
    /// </summary>
    public class Rootobject {
        public string Codigo { get; set; }
        public string UF { get; set; }
        public int EX { get; set; }
        public string Descricao { get; set; }
        public decimal Nacional { get; set; }
        public decimal Estadual { get; set; }
        public decimal Importado { get; set; }
        public decimal Municipal { get; set; }
        public string Tipo { get; set; }
        public string VigenciaInicio { get; set; }
        public string VigenciaFim { get; set; }
        public string Chave { get; set; }
        public string Versao { get; set; }
        public string Fonte { get; set; }
        public decimal Valor { get; set; }
        public decimal ValorTributoNacional { get; set; }
        public decimal ValorTributoEstadual { get; set; }
        public decimal ValorTributoImportado { get; set; }
        public decimal ValorTributoMunicipal { get; set; }
    }
}
