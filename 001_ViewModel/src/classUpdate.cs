/*
 * Runs SQL statements that return no rows, either directly against PostgreSQL through Npgsql or,
 * when SharedVariables.apps.VersaoWeb is set, by posting them base64-encoded to a web service.
 * ExcSql is the main entry point. When a command fails, it records the error text in ErrosSQL and
 * passes the exception to updateLiveMonitor on the WPF dispatcher. updateLiveMonitor turns known
 * constraint and connection errors into user messages and in some cases runs corrective SQL
 * through ExcSql or updateSql. webUpdate does its own error mapping from the reply text, and
 * ExcSql_SSL times one statement and returns a text report. Settings such as the connection
 * string, service URL and error text are read from and written to SharedVariables.apps.
 */
using Npgsql;
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using ViewModel.Email;

namespace ViewModel
{
    public class ClassUpdate
    {
        /// <summary>
        /// Used only by ExcSql, to send an error report when opening the connection fails while
        /// ServidorLigado is true.
        /// </summary>
        EnviaEmailSSL email = new EnviaEmailSSL();
        /// <summary>
        /// This class uses it for SemFormatacao on the CNPJ sent by webUpdate and StringToInt on
        /// the database port in updateLiveMonitor.
        /// </summary>
        classAuxiliarTelas Aux = new classAuxiliarTelas();

        // Aguardar o retorno da execução do UPDATE (ExeSSl)  
        public async Task<Boolean> ExcSql(string StrConn, string SQL)
        {
            // In web mode the connection string is ignored, and the result is whatever webUpdate
            // returns.
            if (SharedVariables.apps.VersaoWeb)
            {
                return await webUpdate(SQL);
            }


            // Returns true whenever ExecuteNonQuery finishes without throwing; the affected row
            // count is not checked, so an UPDATE matching zero rows still counts as success.
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
            {
                try
                {
                    Conex1.Open();//dll que acessa o banco de dados

                    using (NpgsqlCommand pgCom = new NpgsqlCommand(SQL, Conex1))
                    {
                        try
                        {
                            pgCom.ExecuteNonQuery();

                            return true;
                        }
                        catch (Exception ex) //erro especifico
                        {
                            //Pega o erro para ser verificado depois
                            try
                            {
                                // The full exception text is stored before the handler starts, so
                                // code reading ErrosSQL right after a false return sees this
                                // error.
                                SharedVariables.apps.ErrosSQL = ex.ToString();
                                // The handling runs on a new thread that only posts
                                // updateLiveMonitor to the UI dispatcher, so ExcSql returns false
                                // at once without waiting for any message box or corrective
                                // statement.
                                Thread thEmail = new Thread(() =>
                                {
                                    UpdateLive(ex, SQL);
                                });
                                thEmail.Start();

                                return false;
                            }
                            catch (Exception exx)
                            {
                            }
                        }
                    }
                }
                catch (Exception ex) //erro especifico
                {
                    // Reached when opening the connection throws; the e-mail report and the raw
                    // message box happen only while ServidorLigado is true, otherwise the caller
                    // just gets false.
                    if (SharedVariables.apps.ServidorLigado)
                    {
                        email.EnviaErro("ExcSql()", SQL + "\r\n\r\n" + ex.ToString());
                        MessageBox.Show(ex.ToString() );
                    }

                }

                return false;
            }
        }

        /// <summary>
        /// updateLiveMonitor shows message boxes, so it is queued through BeginInvoke on
        /// Application.Current.Dispatcher to run on the UI thread.
        /// </summary>
        private async Task UpdateLive(Exception ex, string SQL)
        {
            await Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => { updateLiveMonitor(ex, SQL); }));
        }

        public async Task<String> ExcSql_SSL(string StrConn, string SQL)
        {
            // Timing starts before the connection opens, so the reported time includes setup: for
            // example, 30 ms to open plus 12 ms for the statement gives "execution total time: 42
            // ms".
            System.Diagnostics.Stopwatch watch = new System.Diagnostics.Stopwatch();

            watch.Start();
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
            {
                // This method does not check VersaoWeb and does not catch a failure from Open, so
                // such an exception reaches the caller.
                Conex1.Open();
                using (NpgsqlCommand pgCom = new NpgsqlCommand(SQL, Conex1))
                {
                    try
                    {
                        pgCom.ExecuteNonQuery();
                        watch.Stop();

                        long responseTime = watch.ElapsedMilliseconds;

                        return "Query OK, (execution total time: " + responseTime + " ms;)";
                    }
                    catch (NpgsqlException ex)
                    {
                        // Only NpgsqlException is turned into the returned string, which is its
                        // Message; other exception types from the command propagate.
                        watch.Stop();
                        return ex.Message;
                    }
                }
            }
        }


        /// <summary>
        /// Same direct or web path as ExcSql, but a failed command just returns false with no
        /// logging, dialogs or dispatcher work, so calling it from updateLiveMonitor starts no
        /// further error handling; a failure in Open is not caught here.
        /// </summary>
        private async Task<Boolean> updateSql(string StrConn, string SQL)
        {
            if (SharedVariables.apps.VersaoWeb)
            {
                return await webUpdate(SQL);
            }



            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
            {
                Conex1.Open();
                using (NpgsqlCommand pgCom = new NpgsqlCommand(SQL, Conex1))
                {
                    try
                    {

                        pgCom.ExecuteNonQuery();

                        return true;
                    }
                    catch (Exception ex) //erro especifico
                    {
                        return false;
                    }
                }
            }
        }

        public async Task<Boolean> webUpdate(string UPDATE)
        {
            // The statement travels as base64 of its UTF-8 bytes; for example, "abc" becomes
            // "YWJj" in the UPDATE form field.
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(UPDATE);
            string base64 = Convert.ToBase64String(bytes);
            // A new HttpClient is created and disposed for each call.
            using (var client = new HttpClient())
            {
                var values = new System.Collections.Generic.Dictionary<string, string>
                {
                    { "Operacao", "UPDATE" },
                    { "UPDATE", base64 },
                    { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                };


                var content = new FormUrlEncodedContent(values);

                // The endpoint is UrlWebService with "AuxGeral/Updates.php" appended directly, so
                // UrlWebService must end with a slash for the path to join correctly.
                var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "AuxGeral/Updates.php", content);

                var responseString = await response.Content.ReadAsStringAsync();
                // Success depends only on the reply text containing "Sucesso!"; the HTTP status
                // code is not checked.
                if (responseString.Contains("Sucesso!"))
                { return true; }
                else
                {
                    // These checks search the reply text for PostgreSQL constraint names and show
                    // a matching explanation; any other reply returns false with no message.
                    if (responseString.Contains("\"pcp_processos\" violates foreign key constraint"))
                    {
                        MessageBox.Show("Este item está sem usado em algum roteiro de fabricação e não pode ser excluido! Porem você pode inativalo isso fará com que ele não seja mais mostrado no Roteiro de Fabricação", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                        return false;
                    }

                    if (responseString.Contains("violates foreign key constraint \"clifor_fk1\""))
                    {
                        MessageBox.Show("Este item está sem usado em algum cliente e/ou fornecedor e não pode ser excluido! Porem você pode inativalo isso fará com que ele não seja mais mostrado nas pesquisas.", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                        return false;
                    }
                    if (responseString.Contains("unique constraint \"pdv_nome_caixas_uid_caixa_key\""))
                    {
                        MessageBox.Show("Este Número de caixa já está em uso e não pode ser usado novamente!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                        return false;
                    }


                }
                return false;
            }
        }

        /// <summary>
        /// Maps an exception to a user message or corrective action. ex.Message holds only the
        /// message text, while ex.ToString() adds the type, stack trace and inner exceptions, so
        /// checks on ToString can match text found only in an inner exception.
        /// </summary>
        private async Task updateLiveMonitor(Exception ex, string SQL)
        {
            // For a connection failure, it gets an address from PortScannerIP.ScanIpNetworkAsync
            // using the DataBasePorta value and writes it into the local SQLite ConfigGerais row
            // marked preferencial 'S'. On success it returns early, which skips ErroGeral.
            if (ex.ToString().Contains("Failed to connect"))
            {
                string strRetonoIP;
                string myIP = PortScannerIP.GetLocalIPAddress();
                strRetonoIP = await PortScannerIP.ScanIpNetworkAsync(null, Aux.StringToInt(SharedVariables.apps.DataBasePorta));
                if (!string.IsNullOrEmpty(strRetonoIP))
                {
                    if (!string.IsNullOrEmpty(strRetonoIP))
                    {
                        // When the address found is this machine's own, "localhost" is stored
                        // instead.
                        if (strRetonoIP.Equals(myIP)) strRetonoIP = "localhost";
                        var conf = new ConfigRegionais();
                        // Single quotes in the address are doubled before it is placed inside the
                        // SQLite string literal.
                        if (conf.Exec_SQLite($"Update ConfigGerais set IpServer ='{strRetonoIP.Replace("'", "''")}' where preferencial ='S';"))
                        {
                            MessageBox.Show("Conexão com o Banco de dados configurada!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                            return;
                        }
                        conf = null;
                    }
                }
                myIP = strRetonoIP = null;
            }

            // The first two checks are plain ifs, not part of the else-if chain below. An error
            // matching one of them still runs through the chain and can also reach the final
            // branch that shows the raw exception.
            if (ex.ToString().Contains("produto_cod_barra_ean_barra_key"))
            {
                MessageBox.Show("Este Código de Barra já esta Cadastrado!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
            }


            if (ex.Message.Contains("\"pcp_processos\" violates foreign key constraint"))
            {
                MessageBox.Show("Este item está sem usado em algum roteiro de fabricação e não pode ser excluido! Porem você pode inativalo isso fará com que ele não seja mais mostrado no Roteiro de Fabricação", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
            }

            // From here only the first matching branch runs, so a broader text placed earlier
            // would hide a later, more specific one.
            if (ex.Message.Contains("cad_produto_fk"))
            {
                MessageBox.Show("Este item já está sem usado em algum produto e não pode ser excluido! Considere excluir antes o produto que está utiliando este grupo.", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else if (ex.ToString().Contains("pdv_tef_logs_fk"))
            {
                MessageBox.Show("Essa nota não pode ser excluida sem antes ser cancelado os pagamentos a cartão!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else if (ex.Message.Contains("violates foreign key constraint \"clifor_fk1\""))
            {
                MessageBox.Show("Este item está sem usado em algum cliente e/ou fornecedor e não pode ser excluido! Porem você pode inativalo isso fará com que ele não seja mais mostrado nas pesquisas.", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else if (ex.Message.Contains("unique constraint \"pdv_nome_caixas_uid_caixa_key\""))
            {
                MessageBox.Show("Este Número de caixa já está em uso e não pode ser usado novamente!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else if (ex.Message.ToString().Contains("estoque_movimentos_fk"))
            {
                MessageBox.Show("Este Produto já movimentou estoque e não pode mais ser excluido!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else if (ex.Message.ToString().Contains("cnae_pkey"))
            {
                MessageBox.Show("Esse CNAE já está cadastrado e não pode ser cadastrado novamente!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else if (ex.Message.ToString().Contains("log_erros_id_erro_seq"))
            {
                // A missing log_erros_id_erro_seq sequence is created starting at 1 through
                // updateSql, which reports nothing if it fails.
                await updateSql(SharedVariables.apps.StrConn, "CREATE SEQUENCE public.log_erros_id_erro_seq START 1; ");

            }
            else if (ex.Message.ToString().Contains("already exists"))
            {
            }

            else if (ex.Message.ToString().Contains("id_prod") && ex.Message.ToString().Contains("id_grupo") && ex.Message.ToString().Contains("produto_demanda_fk1"))
            {
                MessageBox.Show("Não é possível excluir um código que está sendo usado em uma Ordem de produção! Aguarde finalizar a Ordem de Produção em questão para poder excluir esse código!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else if (ex.ToString().Contains("duplicate key value violates unique constraint \"produto_estrutura_pkey\""))
            {
                MessageBox.Show("Não é possível colocar um produto duas vezes, em um mesmo nível da estrutura!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else if (ex.ToString().Contains("produto_estrutura_fk"))
            {
                MessageBox.Show("Não é possível excluir esse produto porque ele ta sendo usado em uma estrutura!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else if (ex.ToString().Contains("produto_estrutura_idx"))
            {
                MessageBox.Show("Um produto não pode estar repetido dentro do mesmo nível de uma estrutura!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else if (ex.ToString().Contains("pet_especie_fk"))
            {
                MessageBox.Show("Não é possível excluir essa especie porque ela está sendo usada!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else if (ex.ToString().Contains("aux_banco_carteira_fk"))
            {
                MessageBox.Show("Não é possível excluir esse Banco porque ele já foi utilizado!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
            }

            else if (ex.ToString().Contains("telegram_contole_id"))
            {
            }

            else if (ex.ToString().Contains("produto_cod_barra_ean_idx"))
            {
                // Rebuilds the failed statement as a delete on produto_cod_barra_ean using
                // everything from the first lowercase "where" onward. For example, "update
                // produto_cod_barra_ean set ean='1' where id_prod=5" becomes "delete from
                // produto_cod_barra_ean where id_prod=5". With no "where", nothing runs.
                var IndexProcurado = SQL.IndexOf("where");
                if (IndexProcurado >= 0)
                {
                    string delete1 = "delete from produto_cod_barra_ean " + SQL.Substring(IndexProcurado, SQL.Length - IndexProcurado);
                    ExcSql(SharedVariables.apps.StrConn, delete1);
                }
            }

            else if (ex.ToString().Contains("date/time field value out of range"))
            {
                var ControleX = new ClassControles();
                // The database date style is changed only when VerificaFormatoDaData does not
                // return exactly "ISO, DMY"; the user is then told to restart before using the
                // system.
                var TipoFormato = ControleX.VerificaFormatoDaData();
                if (!TipoFormato.Equals("ISO, DMY"))
                {
                    ExcSql(SharedVariables.apps.StrConn, $"ALTER DATABASE \"{SharedVariables.apps.DataBaseName}\" SET datestyle TO 'ISO, DMY';");
                    MessageBox.Show("Seu computador precisa ser reiniciado para que possamos terminar as configurações do sistema! Por favor não utilize o sistema antes de reiniciar seu computador!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                ControleX = null;
                TipoFormato = null;
            }

            else if (ex.ToString().Contains("pdv_abertura_fechamento_pkey"))
            {
                // The id sequence is set to the current max(id), so the next generated id is max
                // plus one, for example 120 gives 121; the user is then asked to try again.
                ExcSql(SharedVariables.apps.StrConn, "select setval('pdv_abertura_fechamento_id_seq', (select max(id) from pdv_abertura_fechamento));");
                MessageBox.Show("Descupe! Uma Falha ocorreu tente novamente", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
            }

            else if (!ex.ToString().Contains("nfe_duplicata_fk9"))
            {
                // Any error not matched above is shown raw, except ones mentioning
                // nfe_duplicata_fk9, which show nothing.
                MessageBox.Show(ex.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
            }

            // Runs on every path except the early return after a successful connection
            // reconfiguration.
            SharedVariables.apps.ErroGeral = ex.ToString();
        }

    }

}
