/*
 * Fills in product NCM codes by barcode. PesquisaNCMPorCodBarra repeatedly lists products through
 * SelectProduto and stamps each one with cod_ncm 'NC'. For products with a usable barcode,
 * BuscaNCMOnline reads a web page keyed by that barcode and returns the first code it finds.
 * SalvaNCM then looks that code up through SelectNCM, writes its ncm, cest and ex values onto the
 * product, and passes an insert of the barcode and code to SalvaNCM_SSL, which posts it
 * base64-encoded to the configured web service.
 */
using EvreVik.Selects;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;

namespace EvreVik.ViewModel
{
    public class ClassGetNCM
    {
        private global::ViewModel.ClassUpdate sql = new global::ViewModel.ClassUpdate();
        App app = Application.Current as App;
        private SelectProduto sProdu = new SelectProduto();

        /// <summary>
        /// Re-runs the same listing on each pass instead of paging through it, and stops only when
        /// a listing leaves ListProduto empty. When the loop ends, a completion message is shown.
        /// </summary>
        public async void PesquisaNCMPorCodBarra()
        {
            do
            {
                await sProdu.ListaProduto(SharedVariables.apps.StrConn, "", "NCM", 0, false);
                if (sProdu.ListProduto != null && sProdu.ListProduto.Count > 0)
                {
                    foreach (global::ViewModel.classProduto c in sProdu.ListProduto)
                    {
                        // The stamp is written before the barcode check, so products that are
                        // skipped, or whose lookup finds nothing, still end up with 'NC'.
                        await sql.ExcSql(SharedVariables.apps.StrConn, "update produto_cad set cod_ncm='NC' where id_prod ='" + c.id_prod.ToString() + "';");

                        //Pesquisa por Código de barra
                        if (c.codigo.Equals(c.cod_barra_princ) || c.cod_barra_princ.Length < 8)
                            continue;

                        // Reached only when the main barcode differs from codigo and has at least
                        // 8 characters; a 7-character barcode, for example, was skipped above.
                        string CodBarra = c.cod_barra_princ;

                        string NCM = await BuscaNCMOnline(CodBarra);

                        if (!string.IsNullOrEmpty(NCM))
                        {
                            // Not awaited, and SalvaNCM is async void. The loop moves on to the
                            // next product once SalvaNCM reaches its first unfinished await, so
                            // the final message can appear before these saves finish.
                            SalvaNCM(NCM, CodBarra, c.id_prod);
                        }

                    }
                }

            } while (sProdu.ListProduto.Count > 0);

            MessageBox.Show("Feito!", "SSL Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        private async Task<string> BuscaNCMOnline(string CodBarra)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    var response = await client.GetAsync("https://www.systax.com.br/ean/" + CodBarra);
                    var StringJson = await response.Content.ReadAsStringAsync();

                    // Lazily takes the text after each 'ncm/' (in any case) up to the next
                    // whitespace. For example, ncm/8471.30.12" followed by a space yields
                    // 8471.30.12", which the cleanup below turns into 84713012.
                    MatchCollection NCM = Regex.Matches(StringJson, @"(?<=ncm/)(.*?)(?=\s)", RegexOptions.IgnoreCase);

                    foreach (var c in NCM)
                    {
                        string newNCM = c.ToString().Trim();

                        if (!string.IsNullOrEmpty(newNCM))
                        {                            
                            return newNCM.Replace("\"", "").Replace(".", "").Replace("/", "").Trim();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A network or read failure is only written to debug output and then falls through
                // to the empty result, which the caller treats as no code found.
                Debug.WriteLine(ex.Message);
            }

            return "";
        }

        private static string EscapaSql(string valor)
        {
            // Doubles each single quote so the value can sit inside a quoted SQL literal: D'Agua
            // becomes D''Agua. A null value is returned as null.
            return valor == null ? null : valor.Replace("'", "''");
        }

        private async void SalvaNCM(string NCM, string CodBarra, int id_prod)
        {

            SelectNCM selNCM = new SelectNCM();
            await selNCM.ListaNCM(SharedVariables.apps.StrConn, NCM);

            // Each row returned for the code runs its own UPDATE in order, so with several rows
            // the last row's values remain; with no rows the product keeps 'NC'.
            foreach (classNCM item in selNCM.ListNCM)
            {
                await sql.ExcSql(SharedVariables.apps.StrConn, "update produto_cad set cod_ncm='" + EscapaSql(item.ncm) +
                        "', cod_cest='" + EscapaSql(item.cest) + "', extipi='" + EscapaSql(item.ex) +
                        "' where id_prod='" + id_prod.ToString() + "';");
            }

            // Sent whether or not any rows were found. The returned Task is discarded, so its
            // success flag is not read.
            SalvaNCM_SSL("insert into ssl_ncm (cod_barra, ncm) values ('" + EscapaSql(CodBarra) + "','" + EscapaSql(NCM) + "');");
        }

        private async Task<bool> SalvaNCM_SSL(string Sql)
        {
            try
            {
                var bytes = Encoding.UTF8.GetBytes(Sql);
                var base64 = Convert.ToBase64String(bytes);

                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                        {
                            { "Operacao", "SQL" },
                            { "SQL", base64 }
                        };

                    var content = new FormUrlEncodedContent(values);
                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "ControleSSL/Licencas.php", content);
                    var StringJson = await response.Content.ReadAsStringAsync();

                    // Tabs and newlines are removed before the substring test. The method returns
                    // true only when the success marker is present, and false for any other reply
                    // or for any exception.
                    StringJson = StringJson.Replace("\t", "").Replace(Environment.NewLine, "");
                    if (StringJson.Contains("OK - Sucesso!"))
                        return true;
                }
            }
            catch (Exception)
            {

            }

            return false;
        }
    }


}
