/*
 * Sends an SQL statement to the remote web service for the current CNPJ and reports whether the
 * server answered with a success marker. A failed update triggers an error email, sent on a
 * background thread by EnviaErro, unless the reply mentions something that already exists.
 * Exceptions from the HTTP call are only printed and yield false.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using ViewModel;
using Newtonsoft.Json;
using EvreVik.Email;
using System.Threading;

namespace EvreVik.classWebServiceRestFull {
    public class classWebAtualizarBancoDados {
        private App app = System.Windows.Application.Current as App;
        private classAuxiliarTelas Aux = new classAuxiliarTelas();
        private EnviaEmailSSL email = new EnviaEmailSSL();

        public async Task<bool> Atualizar(string SQL) {
            try {
                using (HttpClient client = new HttpClient()) {

                    // Unlike the almoxarifado request, these fields are sent as a JSON body rather
                    // than as form data.
                    var values = new Dictionary<string, string>
                    {
                        { "Operacao", "uDATABASE" },
                        { "SQL", SQL},
                        { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };

                    var stringPayload = JsonConvert.SerializeObject(values);
                    var content = new StringContent(stringPayload, Encoding.UTF8, "application/json");


                    HttpResponseMessage response = await client.PostAsync(SharedVariables.apps.UrlWebService + "AuxGeral/AtualizarBancoDados.php", content);
                    string responseString = await response.Content.ReadAsStringAsync();

                    responseString = responseString.Replace("\t", "").Replace(Environment.NewLine, "");

                    // Success is decided by a substring of the reply text, not by the HTTP status
                    // code.
                    if (responseString.Contains("Sucesso!")) {
                        return true;
                    }
                    else {
                        // Replies containing "already exists" still return false, but they are
                        // neither emailed nor printed.
                        if (!responseString.ToString().Contains("already exists")) {
                            EnviaErro("ERRO na Atualização " + responseString + " - CNPJ:" + SharedVariables.apps.myCNPJ);
                            Console.WriteLine("ERRO na Atualização "  + responseString);
                        }
                        return false;
                    }

                }
            }
            catch (Exception ex) {
                Console.WriteLine(ex.ToString());
            }

            return false;
        }

        /// <summary>
        /// Returns at once for "already exists" messages, so the check holds for callers other than
        /// Atualizar too. The email goes out on a new thread, and the caller does not wait for it.
        /// </summary>
        public void EnviaErro(string Erro) {
            if (Erro.Contains("already exists")) {
                return;
            }
            //Processa o Envio do email em um thread separada.
            new Thread(() => {

                // Marked as a background thread so that a pending email does not keep the process
                // alive at exit.
                Thread.CurrentThread.IsBackground = true;
                // Exceptions are caught inside the thread because an unhandled exception on that
                // thread would end the whole process.
                try {

                    email.paramentrosMail("Suporte - Atulização do Banco", "suporte@empresa-exemplo.example", "", "ERRO AO ATUALIZAR BANCO DE DADOS", Erro);

                    email.EnviarEmail();


                }
                catch (Exception ex) {
                    Console.WriteLine(ex.ToString());
                }
            }).Start();
        }
    }
}
