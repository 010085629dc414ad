/*
 * Runs a polling chat bot on the Telegram Bot API that lets registered users query and adjust data
 * from a chat. A DispatcherTimer calls GetMessage, which fetches getUpdates and skips messages
 * whose date is not newer than the stored unix time. It checks the sender against
 * SharedList.appl.ListUserGram and its screen permissions, then sends text to TrataAsMensagem and
 * photos to GetPhoto. Conversation state lives in app.OndeEstou, where onde_estou names the
 * current step and parametro carries a client or product id between messages; EnviaTelaInical
 * resets it to Inicio. Photos are downloaded to a local folder and, once DownloadCompleted
 * releases the waiting thread, are either saved as a product picture or decoded as a barcode. Most
 * work methods are async void and are not awaited, so replies can go out while later steps still
 * run, and the query helpers and DownloadProgress are shared by all of them.
 */
using EvreVik.Email;
using EvreVik.Selects;
using EvreVik.sql_Insert;
using Newtonsoft.Json;
using Npgsql;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using ViewModel;
using ZXing;
using EvreVik.Telegram.AuxiliarPhoto;

namespace EvreVik.Telegram
{
    class ClassGetMessageCliente
    {
        /// <summary>
        /// SQL runs the raw update in SetaUpdateId. The selector objects below return their results
        /// in list properties such as ListProduto, which callers read right after awaiting each
        /// query instead of using a return value.
        /// </summary>
        ClassUpdate SQL = new ClassUpdate();
        classFoto AuxFoto = new classFoto();
        /// <summary>
        /// On this instance, app.OndeEstou holds the per-chat conversation state that every handler
        /// here reads and changes.
        /// </summary>
        App app = App.Current as App;
        EnviaEmailSSL e_email = new EnviaEmailSSL();

        SelectsClifor sClifor = new SelectsClifor();
        SelectProduto sProduto = new SelectProduto();
        SelectFinanceiro sFinac = new SelectFinanceiro();
        classAuxiliarTelas Aux = new classAuxiliarTelas();
        SelectTicketMedio sTicketMedio = new SelectTicketMedio();
        /// <summary>
        /// Only one timer is kept, and TimerRequest stops the previous one before replacing it.
        /// </summary>
        DispatcherTimer dispatcherApiTelegram;
        /// <summary>
        /// DownloadProgress is one field shared by every photo download. It is set to 0 before a
        /// download starts and to 100 by DownloadCompleted, and AguardaDownload waits on it.
        /// </summary>
        int DownloadProgress = 0;
        SelectUsuarioPermissao sPermissao = new SelectUsuarioPermissao();
        /// <summary>
        /// Holds the last permission list loaded by VerificaPermicao. Each call overwrites it, and
        /// the handlers read it right after awaiting.
        /// </summary>
        ObservableCollection<global::ViewModel.PermissaoTelas> uPermissaoTelas;
        /// <summary>
        /// Restarts polling so that each Tick calls GetMessage(0), with Minuto and Segundo forming
        /// the interval; (0, 1) polls every second. GetMessage itself calls this with (0, 1)
        /// whenever a message from a known user arrives.
        /// </summary>
        public async void TimerRequest(int Minuto, int Segundo)
        {
            if (dispatcherApiTelegram != null)
                dispatcherApiTelegram.Stop();
            dispatcherApiTelegram = new DispatcherTimer();
            dispatcherApiTelegram.Tick += dispatcherTelegram_Tick;
            dispatcherApiTelegram.Interval = new TimeSpan(0, Minuto, Segundo);
            dispatcherApiTelegram.Start();
        }

        void dispatcherTelegram_Tick(object sender, EventArgs e)
        {
            // Passing 0 sends no offset, so GetMessage relies on the stored unix time to skip
            // updates it has already handled.
            GetMessage(0);
        }

        /// <summary>
        /// Loads the screen permission list for id_user_falcon. If the query fails, the exception
        /// is swallowed and the field's previous value, possibly null, is returned.
        /// </summary>
        private async Task<System.Collections.ObjectModel.ObservableCollection<global::ViewModel.PermissaoTelas>> VerificaPermicao(int id_user_falcon)
        {
            try
            {
                uPermissaoTelas = await sPermissao.ListaPermissaoTelas(SharedVariables.apps.StrConn, id_user_falcon);
            }
            catch (Exception)
            {

            }
            return uPermissaoTelas;
        }

        /// <summary>
        /// Fetches one batch of updates and dispatches each new message from a registered user. An
        /// update_id above 0 adds an offset query, so 42 gives ?offset=42; the timer always passes
        /// 0.
        /// </summary>
        public async void GetMessage(int update_id)
        {
            string offset = "";
            // Receiving stops while the PararRecebimento flag is set, or when myCNPJ is empty
            // after Aux.SemFormatacao strips its formatting.
            string myCNPJ = Aux.SemFormatacao(SharedVariables.apps.myCNPJ);
            if (update_id > 0) offset = string.Format("?offset={0}", update_id);
            if (SharedVariables.apps.PararRecebimento) return;
            if (string.IsNullOrEmpty(myCNPJ)) return;
            try
            {
                // These ServicePointManager settings are process-wide and apply to every later
                // HTTP request, not only this one.
                System.Net.ServicePointManager.Expect100Continue = true;
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                ClassGetUpdates root;
                using (var client = new HttpClient())
                {
                    var uri = "https://api.telegram.org/bot" + SharedVariables.apps.TelegramFalconToken + "/getUpdates" + offset;

                    var response = await client.GetAsync(uri);
                    string StringJson = await response.Content.ReadAsStringAsync();
                    // Tabs and newlines are stripped from the JSON before Newtonsoft.Json turns it
                    // into ClassGetUpdates; the other Bot API calls below clean their replies the
                    // same way.
                    StringJson = StringJson.Replace("\t", "").Replace(Environment.NewLine, "");
                    root = JsonConvert.DeserializeObject<ClassGetUpdates>(StringJson);
                }
                if (root.ok)
                {
                    foreach (var c in root.result)
                    {
                        if (c.message != null)
                        {
                            // A message whose date is not later than ultimo_unix_time_cli is
                            // skipped, and this check, not the offset, keeps handled updates from
                            // running again. With a stored value of 1000, an update dated 1000 is
                            // ignored and one dated 1001 is handled.
                            if (c.message.date > SharedVariables.apps.ultimo_unix_time_cli)
                            {
                                // When no registered users are loaded, the whole batch is
                                // abandoned, not only this message.
                                if (SharedList.appl.ListUserGram != null && SharedList.appl.ListUserGram.Count() > 0)
                                {
                                    // Only chats linked to a user with a nonzero id_user_falcon
                                    // are served. Messages from other chats get no reply and their
                                    // date is not stored.
                                    if (SharedList.appl.ListUserGram.Where(x => x.chat_id == c.message.chat.id && x.id_user_falcon != 0).Count() > 0)
                                    {
                                        foreach (var u in SharedList.appl.ListUserGram.Where(x => x.chat_id == c.message.chat.id && x.id_user_falcon != 0))
                                        {
                                            // A handled message puts polling at a one-second
                                            // interval and stores its date at once, before the
                                            // permission check, so a refused message is not picked
                                            // up again.
                                            TimerRequest(0, 1);
                                            SetaUpdateId(c.message.date);

                                            uPermissaoTelas = await VerificaPermicao(u.id_user_falcon);

                                            if (uPermissaoTelas != null)
                                            {
                                                // One ABA_TELEGRAM entry with permissao false ends
                                                // the entire pass, so later updates in this batch
                                                // wait for the next tick.
                                                foreach (var p in uPermissaoTelas.Where(x => x.cod_tela.Equals("ABA_TELEGRAM") && x.permissao == false))
                                                {
                                                    return;
                                                }
                                            }
                                            // A photo goes to GetPhoto with the last element of
                                            // its photo array and ends the pass. Text is
                                            // upper-cased first, so every test in TrataAsMensagem
                                            // sees upper case. A message with neither photo nor
                                            // text only has its date stored.
                                            if ((c.message != null)&&(c.message.photo != null))
                                            {
                                                GetPhoto(c.message.photo[c.message.photo.Length - 1].file_id, c.message.message_id, c.message.date, c.message.chat.id);
                                                return;
                                            }
                                            else if (c.message.text != null)
                                                TrataAsMensagem(c.message.text.ToUpper(), c.message.message_id, c.message.date, c.message.chat.id, u.id_user_falcon);
                                            else
                                                SetaUpdateId(c.message.date);
                                        }
                                    }
                                }
                                else
                                {
                                    return;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures go to e_email.EnviaErro only when Aux.MessagemErrosPostgres returns
                // false and the text contains none of the listed network or Telegram markers. A
                // dropped connection therefore produces no report.
                if(!Aux.MessagemErrosPostgres(ex.ToString()))
                {
                    if (ex.ToString().Contains("System.Net.Http.HttpRequestException")) return;
                    if (ex.ToString().Contains("Could not create SSL/TLS")) return;
                    if (ex.ToString().Contains("System.Net.Http.HttpClient")) return;
                    if (ex.ToString().Contains("api.telegram.org")) return;

                    e_email.EnviaErro("ClassGetMessageCliente GetMessage()", ex.ToString());
                }
                
            }

        }

        /// <summary>
        /// Stores the date of the newest handled message in memory, where GetMessage compares
        /// against it, and through SQL.ExcSql. The update has no WHERE clause, so every row of
        /// telegram_contole_id gets the value.
        /// </summary>
        private void SetaUpdateId(int unix_time_cli)
        {
            SharedVariables.apps.ultimo_unix_time_cli = unix_time_cli;
            SQL.ExcSql(SharedVariables.apps.StrConn, "update telegram_contole_id set unix_time_cli='" + SharedVariables.apps.ultimo_unix_time_cli.ToString() + "';");
        }

        /// <summary>
        /// Routes one upper-cased text message through the chat's conversation state. Most branches
        /// break after handling one entry. Steps that hand off to an async void helper return
        /// before that helper finishes.
        /// </summary>
        private async void TrataAsMensagem(string Mensagem, long message_id, int unix_time_cli, long chat_id, int id_user_falcon)
        {
            // A chat without state gets one Inicio entry per ListUserGram row for that chat_id. A
            // chat linked to two users therefore gets two entries, and the loop below visits both
            // unless a branch breaks.
            if (app.OndeEstou == null || app.OndeEstou.Count == 0)
            {
                foreach (var c in SharedList.appl.ListUserGram.Where(x => x.chat_id == chat_id))
                    app.OndeEstou.Add(new ClassControleFluxo("0", c.id_user_falcon, chat_id, "Inicio", ""));
            }
            else if (app.OndeEstou.Where(x => x.usuario_id == chat_id).Count() == 0)
            {
                foreach (var c in SharedList.appl.ListUserGram.Where(x => x.chat_id == chat_id))
                    app.OndeEstou.Add(new ClassControleFluxo("0", c.id_user_falcon, chat_id, "Inicio", ""));
            }

            foreach (var c in app.OndeEstou.Where(x => x.usuario_id == chat_id))
            {
                // Menu keywords take priority over any pending step. The Equals tests need the
                // whole text, but the Contains tests match anywhere, so a search such as COIFA
                // holds OI and opens the menu.
                if (Mensagem.Trim().ToUpper().Equals("/MENU")
                    || Mensagem.Trim().ToUpper().Equals("MENU")
                    || Mensagem.Trim().Equals("?")
                    || Mensagem.ToUpper().Equals("/START")
                    || Mensagem.ToUpper().Contains("BOM DIA")
                    || Mensagem.ToUpper().Contains("BOA TARDE")
                    || Mensagem.ToUpper().Contains("BOA NOITE")
                    || Mensagem.ToUpper().Contains("OI")
                    || Mensagem.ToUpper().Contains("OLÁ")
                    || Mensagem.ToUpper().Contains("OLA")
                    ||Mensagem.ToUpper().Equals("SAIR"))
                {
                    EnviaTelaInical(chat_id);
                    break;
                }
                else if ((c.onde_estou.Equals("Inicio")) && (Mensagem.Equals("1")) || (Mensagem.Equals("/1")))
                {
                    c.parametro = "";
                    c.onde_estou = "BuscaProduto";
                    SendMessage(chat_id, "Buscando Produto...\r\nDigite um Código ou a Descrição de um produto para buscar");
                    break;
                }
                else if ((c.onde_estou.Equals("Inicio")) && (Mensagem.Equals("1.1")) || (Mensagem.ToLower().Equals("/add_foto_prod")))
                {
                    c.parametro = "";
                    c.onde_estou = "AddFotoProduto";
                    SendMessage(chat_id, "Buscando Produto...\r\nDigite o Código do produto para adicionar uma foto");
                    break;
                }
                else if ((c.onde_estou.Equals("Inicio")) && (Mensagem.Equals("2")) || (Mensagem.Equals("/2")))
                {
                    c.parametro = "";
                    c.onde_estou = "BuscaProdutoClienteCNPJ";
                    SendMessage(chat_id, "Localizando o cliente...\r\nDigite o CNPJ do cliente para pesquisar...");
                    break;
                }
                else if ((c.onde_estou.Equals("Inicio")) && (Mensagem.Equals("3")) || (Mensagem.Equals("/3")))
                {
                    // Options 3 to 5 reload permissions first. A permissao false entry for the
                    // option's screen code refuses it and leaves the chat at Inicio.
                    uPermissaoTelas = await VerificaPermicao(id_user_falcon);
                    if (uPermissaoTelas != null)
                    {
                        foreach (var p in uPermissaoTelas.Where(x => x.cod_tela.Equals("PDG_ESTOQUE") && x.permissao == false))
                        {
                            SendMessage(chat_id, "Você não tem permissão para fazer ajustes no estoque!");
                            return;
                        }
                    }
                    c.parametro = "";
                    c.onde_estou = "AjusteEstoque";
                    SendMessage(chat_id, "Ajustando Estoque...\r\nDigite o Código do produto para ser ajustado");
                    break;
                }
                else if ((c.onde_estou.Equals("Inicio")) && (Mensagem.Equals("4")) || (Mensagem.Equals("/4")))
                {
                    uPermissaoTelas = await VerificaPermicao(id_user_falcon);
                    if (uPermissaoTelas != null)
                    {
                        foreach (var p in uPermissaoTelas.Where(x => x.cod_tela.Equals("GRAM_FATURAMENTO") && x.permissao == false))
                        {
                            SendMessage(chat_id, "Função indisponível");
                            return;
                        }
                    }
                    c.parametro = "";
                    c.onde_estou = "FaturamentoDiario";
                    // The example in the prompt is built from today's month and year, in
                    // month/year form with no zero padding.
                    SendMessage(chat_id, "Faturamento Diário...\r\nDigite o mês e o ano para ver o faturamento. Ex. " + DateTime.Now.Date.Month.ToString() + "/" + DateTime.Now.Date.Year.ToString());
                    break;
                }
                else if ((c.onde_estou.Equals("Inicio")) && (Mensagem.Equals("5")) || (Mensagem.Equals("/5")))
                {
                    uPermissaoTelas = await VerificaPermicao(id_user_falcon);
                    if (uPermissaoTelas != null)
                    {
                        foreach (var p in uPermissaoTelas.Where(x => x.cod_tela.Equals("CMC_RELT_TICKET") && x.permissao == false))
                        {
                            SendMessage(chat_id, "Função indisponível");
                            return;
                        }
                    }
                    c.parametro = "";
                    c.onde_estou = "TicketMedio";
                    SendMessage(chat_id, "Faturamento Mensal...\r\nInforme o ano para ver o Ticket Médio. Ex. " + DateTime.Now.Date.Year.ToString());
                    break;
                }
                else if (c.onde_estou.Equals("BuscaProdutoClienteCNPJ"))
                {
                    // For an invalid CPF or CNPJ, BuscaIdCliente sends its own message, so the
                    // user also gets the no-results reply. The step is unchanged, so the user can
                    // type again.
                    int id_Clifor = await BuscaIdCliente(Mensagem, chat_id);
                    if (id_Clifor > 0)
                    {
                        // The client id is kept in parametro as text and read back with
                        // Aux.StringToInt for every product search that follows.
                        c.parametro = id_Clifor.ToString();
                        c.onde_estou = "BuscaProdutoCliente";
                        SendMessage(chat_id, "Buscando Produto...\r\nDigite o Código ou a Descrição do produto para buscar");
                    }
                    else
                    {
                        SendMessage(chat_id, "A busca não retornou resultados!");
                    }

                    break;
                }
                else if (c.onde_estou.Equals("BuscaProdutoCliente"))
                {
                    // A search needs at least five characters. The step is kept, so each further
                    // text searches again for the same client.
                    if (Mensagem.Length < 5)
                    {
                        SendMessage(chat_id, "Informe um texto maior para fazer a busca!");
                        break;
                    }
                    BuscaProdDetalhe(Mensagem, chat_id, Aux.StringToInt(c.parametro));
                    break;
                }
                else if (c.onde_estou.Equals("BuscaProduto"))
                {
                    if (Mensagem.Length < 5)
                    {
                        SendMessage(chat_id, "Informe um texto maior para fazer a busca!");
                        break;
                    }
                    // BuscaProduto sends the search prompt again itself, and the chat stays in
                    // this step until the menu is asked for.
                    BuscaProduto(Mensagem.ToUpper(), chat_id, "DESC");
                    break;
                }
                else if(c.onde_estou.Equals("AddFotoProduto"))
                {
                    // BuscaProdutoId moves the chat to SetFotoProduto when the code is found, and
                    // AguardaDownload then saves the next photo for that product.
                    BuscaProdutoId(Mensagem.ToUpper(), chat_id, "CODIGO");
                    break;
                }
                else if (c.onde_estou.Equals("AjusteEstoque"))
                {
                    // parametro gets the product id, or 0 when nothing matched; in that case the
                    // step stays AjusteEstoque and the next text is read as a new code. A barcode
                    // photo sent in this step is handled by RotinaBarCode.
                    int id_prod = await BuscaProdutoPeloCodigo(Mensagem.Trim(), chat_id);
                    c.parametro = id_prod.ToString();
                    if (id_prod > 0)
                    {
                        c.onde_estou = "SetQtdEstoque";
                        SendMessage(chat_id, "Informe a nova quantidade em estoque");
                    }
                    else
                        SendMessage(chat_id, "A busca não retornou resultados\r\nDigite o Código do produto");
                    break;

                }
                else if (c.onde_estou.Equals("SetQtdEstoque"))
                {
                    // Aux.IsNumeric gates the quantity. AjustaEstoque is not awaited, and when it
                    // finishes it calls EnviaTelaInical, which puts the chat back at Inicio.
                    if(!Aux.IsNumeric(Mensagem))
                    {
                        SendMessage(chat_id, "A quantidade informada não é valida!\r\nInforme a nova quantidade em estoque");
                        break;
                    }
                    AjustaEstoque(Mensagem, chat_id);
                }
                else if(c.onde_estou.Equals("FaturamentoDiario"))
                {
                    // Only the presence of a slash is checked here, and BuscaFaturamentoDiario
                    // splits on it.
                    if (!Mensagem.Contains("/"))
                    {
                        SendMessage(chat_id, "A data informada não é valida!\r\nDigite o mês e o ano para ver o faturamento. Ex. " + DateTime.Now.Date.Month.ToString() + "/" + DateTime.Now.Date.Year.ToString());
                        break;

                    }
                    BuscaFaturamentoDiario(chat_id, Mensagem);
                }
                else if(c.onde_estou.Equals("TicketMedio"))
                {
                    // Any text is passed on, and BuscaTicketMedio converts it with
                    // Aux.StringToInt.
                    BuscaTicketMedio(chat_id, Mensagem);
                }
                else
                {
                    // An unknown step falls back to the menu, which also resets the state.
                    EnviaTelaInical(chat_id);
                }
            }
        }

        /// <summary>
        /// Lists revenue per day for a month typed as month/year. A two-digit year gets the 20
        /// prefix, so 3/24 becomes month 3 and year 2024. Both parts go to sFinac as strings, and
        /// its ListGroupDiario is read afterwards.
        /// </summary>
        private async void BuscaFaturamentoDiario(long chat_id, string Mensagem)
        {
            string[] Valor = Mensagem.Split('/');
            if(Valor[1].Length == 2)
                Valor[1] = "20" + Valor[1];

            await sFinac.SelectFaturamentoDiario(SharedVariables.apps.StrConn, Valor[0], Valor[1]);
            if (sFinac.ListGroupDiario.Count == 0)
            {
                SendMessage(chat_id, "O mês e o ano informado ainda não possui faturamento.");
                return;
            }
            // Soma is the month total; days of 100.00 and 250.50 give 350.50. It is formatted with
            // {0:C2}, the current culture's currency with two decimals.
            decimal Soma = sFinac.ListGroupDiario.Sum(x => x.total);

            string Envio = "";
            Envio += "Dia do Mês         Faturamento\r\n";
            foreach(var c in sFinac.ListGroupDiario)
            {
                // Day numbers are padded to two digits, so 5 becomes 05.
                Envio += "       " + c.dia.ToString("00") + "                   " + string.Format("{0:C2}", c.total) + "\r\n";
            }
            if (!string.IsNullOrEmpty(Envio))
            {
                Envio += "\r\nTotal Faturado " + string.Format("{0:C2}", Soma);
                SendMessage(chat_id, Envio);
            }

        }

        /// <summary>
        /// Builds the average-ticket report for a year. A two-digit year such as 24 becomes 2024
        /// before Aux.StringToInt.
        /// </summary>
        private async void BuscaTicketMedio(long chat_id, string Mensagem)
        {
            string Valor = Mensagem;
            if (Valor.Length == 2)
                Valor = "20" + Valor;

            await sTicketMedio.BuscaTicketMedio(SharedVariables.apps.StrConn, Aux.StringToInt(Valor));
            if (sTicketMedio.ListTicketMedio.Count == 0)
            {
                SendMessage(chat_id, "O ano informado ainda não possui faturamento.");
                return;
            }
            string Envio = "";

            Envio += "Mês do Faturamento" + "\r\n";
            foreach (var c in sTicketMedio.ListTicketMedio)
            {
                // GetMonthName uses the current culture's month names and takes mes as 1 to 12.
                Envio += System.Globalization.DateTimeFormatInfo.CurrentInfo.GetMonthName(c.mes).ToUpper() + "\r\n";

                Envio += "Valor das Vendas: " + string.Format("{0:C2}", c.tot_vnf) + "\r\n";
                Envio += "Qtd. de Atendimentos: " + string.Format("{0:N0}", c.qtd) + "\r\n";
                Envio += "Ticket Médio: " + string.Format("{0:C2}", c.ticket_medio) + "\r\n";
                Envio += "\r\n";
            }
            decimal TotVenda = sTicketMedio.ListTicketMedio.Sum(x => x.tot_vnf);
            decimal TotQdt = sTicketMedio.ListTicketMedio.Sum(x => x.qtd);

            Envio += "TOTAL GERAL" + "\r\n";
            Envio += "Total Faturado: " + string.Format("{0:C2}", TotVenda) + "\r\n";
            Envio += "Total de Atendimentos: " + string.Format("{0:N0}", TotQdt) + "\r\n";
            // The overall ticket is total sales divided by total attendances, not the mean of the
            // monthly tickets. Sales of 10,000 over 40 and 2,000 over 10 give 12,000 / 50 = 240.
            Envio += "Ticket Médio Geral: " + string.Format("{0:C2}", (TotVenda/TotQdt)) ;

            if (!string.IsNullOrEmpty(Envio))
            {
                SendMessage(chat_id, Envio);
            }
        }

        /// <summary>
        /// Turns the typed quantity into a manual stock movement for the product id kept in
        /// parametro. It reads the current stock and records the difference as an entry (E) or an
        /// exit (S). With current stock 40, a new value of 25 gives S of 15 and a new value of 60
        /// gives E of 20.
        /// </summary>
        private async void AjustaEstoque(string Mensagem, long chat_id)
        {
            InsertEstoque iEstoque = new InsertEstoque();
            decimal NovoValorEstoque = Aux.ConverterParaDecimal(Mensagem);
            foreach (var c in app.OndeEstou.Where(x => x.usuario_id == chat_id))
            {
                string tipo_adj = "";
                decimal VlrDoAdj = 0;
                int id_prod = Aux.StringToInt(c.parametro);

                await sProduto.ListaProduto(SharedVariables.apps.StrConn, id_prod.ToString(), "ID",0 ,false);
                foreach (var p in sProduto.ListProduto)
                {
                    decimal VlrAtual = 0;
                    // ax_padrao picks which stock column counts: 1 for mp, 2 for pe, 3 for pa. Any
                    // other value leaves VlrAtual at 0.
                    if (p.ax_padrao == 1) VlrAtual = p.qtd_estq_mp;
                    if (p.ax_padrao == 2) VlrAtual = p.qtd_estq_pe;
                    if (p.ax_padrao == 3) VlrAtual = p.qtd_estq_pa;

                    if (NovoValorEstoque == VlrAtual)
                    {
                        SendMessage(chat_id, "A quantidade informada deve ser diferente da quantidade atual!");
                        return;
                    }
                    else if (NovoValorEstoque > VlrAtual)
                    {
                        tipo_adj = "E";
                        VlrDoAdj = NovoValorEstoque - VlrAtual;
                    }
                    else if (NovoValorEstoque < VlrAtual)
                    {
                        tipo_adj = "S";
                        VlrDoAdj = VlrAtual - NovoValorEstoque;
                    }
                    // A new quantity of zero always becomes an exit of the whole current stock,
                    // overriding the branches above.
                    if(NovoValorEstoque == 0)
                    {
                        tipo_adj = "S";
                        VlrDoAdj = VlrAtual;
                    }
                    // The type and amount go to InsertEstoqueMovimentos together with M and the
                    // product's ax_padrao, and the chat then returns to the menu.
                    await iEstoque.InsertEstoqueMovimentos(SharedVariables.apps.StrConn, tipo_adj, "M", id_prod, VlrDoAdj, p.ax_padrao, "AJUSTE MANUAL DE ESTOQUE", c.id_user_Falcon, "", 0);
                    SendMessage(chat_id, "O Estoque foi ajustado...");
                    EnviaTelaInical(chat_id);
                }

            }
        }

        /// <summary>
        /// Looks a product up by code, sends its code, description and stock, and returns its id.
        /// With several matches all are listed and the last one's id is returned; with none it
        /// returns 0 without sending anything.
        /// </summary>
        private async Task<int> BuscaProdutoPeloCodigo(string Busca, long chat_id)
        {
            string Envio = "";


            await sProduto.ListaProduto(SharedVariables.apps.StrConn, Busca, "CODIGO", 0, false);
            int count = sProduto.ListProduto.Count();
            int id_prod = 0;
            foreach (var c in sProduto.ListProduto)
            {
                Envio += c.codigo + " - " + c.descricao + "\r\n\r\n";
                // The stock shown is qtd_estq_mp when ax_padrao is 1 and qtd_estq_pa otherwise;
                // the other listings below use the same rule.
                Envio += "Em estoque: " + (c.ax_padrao == 1 ? c.qtd_estq_mp.ToString() : c.qtd_estq_pa.ToString()) + " " + c.unid_uso + "\r\n";
                id_prod = c.id_prod;
            }
            if (string.IsNullOrEmpty(Envio))
                return 0;
            if (!string.IsNullOrEmpty(Envio))
                SendMessage(chat_id, Envio);
            return id_prod;
        }


        /// <summary>
        /// Lists matching products. With 100 or more matches the user only gets a request for a
        /// narrower search. The search prompt is sent again after every result.
        /// </summary>
        private async void BuscaProduto(string Busca, long chat_id, string TipoBusca = "DESC")
        {
            string Envio = "";


            await sProduto.ListaProduto(SharedVariables.apps.StrConn, Busca, TipoBusca, 0, false);
            int count = sProduto.ListProduto.Count();
            if (count < 100)
            {
                int ContaEnvios = 0;
                foreach (var c in sProduto.ListProduto)
                {
                    ContaEnvios++;
                    // Listings go out in messages of 25 products: at the 26th item the 25 already
                    // gathered are sent and the counter restarts at 1. With 60 matches, messages
                    // of 25, 25 and 10 products are sent.
                    if (ContaEnvios == 26)
                    {
                        ContaEnvios = 1;
                        SendMessage(chat_id, Envio);
                        Envio = "";
                    }
                    Envio += c.codigo + " - " + c.descricao + "\r\n\r\n";
                    Envio += "Em estoque: " + (c.ax_padrao == 1 ? c.qtd_estq_mp.ToString() : c.qtd_estq_pa.ToString()) + " " + c.unid_uso + "\r\n";
                    Envio += "Preço Padrão: " + string.Format("{0:C2}", c.valor_venda) + "\r\n";
                    Envio += "_______________________________________\r\n";
                }
            }
            else
            {
                Envio = "O valor informado retorna uma pesquisa muito grande. Para deixar a pesquisa menor digite mais alguma coisa..";
            }
            if (string.IsNullOrEmpty(Envio))
                Envio = "A busca não retornou resultados";
            if (!string.IsNullOrEmpty(Envio))
                SendMessage(chat_id, Envio);
            SendMessage(chat_id, "Buscando Produto...\r\nDigite o Código ou a Descrição do produto para buscar");
        }

        /// <summary>
        /// Finds a product by code for a photo upload. The chat's entries move to SetFotoProduto
        /// with parametro set to the product id, and the user is asked for a photo.
        /// </summary>
        private async void BuscaProdutoId(string Busca, long chat_id, string TipoBusca = "CODIGO")
        {
            string Envio = "";
            await sProduto.ListaProduto(SharedVariables.apps.StrConn, Busca, TipoBusca, 0, false);
            int count = sProduto.ListProduto.Count();
            if (count > 0)
            {
                foreach (var p in sProduto.ListProduto)
                {
                    // With several matches, each pass rewrites parametro, so the last product gets
                    // the photo. Each pass also sends all the text gathered so far, repeating the
                    // earlier products.
                    foreach (var c in app.OndeEstou.Where(x => x.usuario_id == chat_id))
                    {
                        c.id = "0";
                        c.onde_estou = "SetFotoProduto";
                        c.parametro = p.id_prod.ToString();
                    }

                    Envio += p.codigo + " - " + p.descricao + "\r\n\r\n";
                    Envio += "Anexe uma foto da galeria ou tire uma foto com a câmera do seu celular" + "\r\n";

                    SendMessage(chat_id, Envio);

                }
            }
            // With no match the chat stays in AddFotoProduto, so the next text is tried as another
            // code.
            if (string.IsNullOrEmpty(Envio))
            {
                Envio = "A busca não retornou resultados!";
                Envio += "\r\n\r\n" + "Buscando Produto...\r\nDigite o Código ou a Descrição do produto para buscar";

                SendMessage(chat_id, Envio);
            }
        }

        /// <summary>
        /// Lists products for the client id in parametro, with stock, production, standard price
        /// and the client's own price. It uses the same 100-result limit as BuscaProduto.
        /// </summary>
        private async void BuscaProdDetalhe(string Busca, long chat_id, int id_clifor)
        {
            string Envio = "";


            await sProduto.BuscaProdDetalhe(SharedVariables.apps.StrConn, Busca, id_clifor);
            int count = sProduto.ListProdDetalhe.Count();
            if (count < 100)
            {
                int ContaEnvios = 0;
                foreach (var c in sProduto.ListProdDetalhe)
                {
                    ContaEnvios++;
                    // Batches here hold 19 products: the 20th item sends the 19 before it,
                    // followed by a progress note.
                    if (ContaEnvios == 20)
                    {
                        ContaEnvios = 1;
                        SendMessage(chat_id, Envio);
                        SendMessage(chat_id, "Pesquisando Produto do Cliente");
                        Envio = "";
                    }
                    Envio += c.codigo + " - " + c.descricao + "\r\n\r\n";
                    Envio += "Em estoque: " + (c.ax_padrao == 1 ? c.qtd_estq_mp.ToString() : c.qtd_estq_pa.ToString()) + " " + c.unid_uso + "\r\n";
                    Envio += "Em Produção: " + c.qtd_produzindo.ToString() + " ";
                    // Delivery date and order number are added only while something is in
                    // production. id_pedido is padded to five digits, so 42 becomes 00042.
                    if (c.qtd_produzindo > 0)
                    {
                        Envio += c.unid_uso + " para " + c.data_entrega.ToShortDateString() + "\r\n";
                        Envio += "Nº Ordem Produção: " + c.id_pedido.ToString("00000") + "\r\n";
                    }
                    else
                        Envio += "\r\n";
                    Envio += "Preço Padrão: " + string.Format("{0:C2}", c.valor_venda) + "\r\n";
                    Envio += "Preço do Cliente: " + string.Format("{0:C2}", c.vlr_venda_cliente) + "\r\n";
                    Envio += "_______________________________________\r\n";
                }
            }
            else
            {
                Envio = "O valor informado retorna uma pesquisa muito grande. Para deixar a pesquisa menor digite mais alguma coisa..";
            }
            if (string.IsNullOrEmpty(Envio))
                Envio = "A busca não retornou resultados";
            if (!string.IsNullOrEmpty(Envio))
                SendMessage(chat_id, Envio);
        }

        /// <summary>
        /// Resolves a typed CPF or CNPJ to a client id. Formatting is stripped and the digits
        /// validated. More than 13 digits is formatted as a CNPJ and anything shorter as a CPF
        /// before the lookup.
        /// </summary>
        private async Task<int> BuscaIdCliente(string Busca, long chat_id)
        {
            Busca = Aux.SemFormatacao(Busca);
            if (!Aux.ValidaCPF_CNPJSemFormatacao(Busca))
            {
                SendMessage(chat_id, "O CNPJ ou o CPF informado não é valido!");
                return 0;
            }
            if (Busca.Trim().Length > 13)
                Busca = Aux.FormatCNPJ(Busca);
            else
                Busca = Aux.FormatCPF(Busca);
            await sClifor.ListaClifor(SharedVariables.apps.StrConn, "C", "CNPJ-CPF", Busca);
            // The first client returned for type C wins; none gives 0.
            foreach (var c in sClifor.ListClifor)
                return c.id_clifor;

            return 0;
        }

        /// <summary>
        /// Sends the main menu, greeting the user by name, then puts the chat's state back to
        /// Inicio. The last ListUserGram row for the chat supplies the name and id. With no row the
        /// greeting is empty and id 0 is used for the permission lookup.
        /// </summary>
        public async void EnviaTelaInical(long chat_id)
        {
            string User = "";
            int id_user_falcon = 0;
            foreach (var c in SharedList.appl.ListUserGram.Where(x => x.chat_id == chat_id))
            {
                id_user_falcon = c.id_user_falcon;
                User = c.nome_usuario + ", ";
            }

            uPermissaoTelas = await VerificaPermicao(id_user_falcon);

            string Menu = "Escolha o que deseja fazer." + "\r\n" + "/1 - Busca Normal de Produto" + "\r\n" + "/add_foto_prod - Add Foto ao Produto" + "\r\n" + "/2 - Produto do Cliente" + "\r\n" + "/3 - Ajuste de Estoque" + "\r\n" + "/4 - Faturamento Diário" + "\r\n" + "/5 - Faturamento Mensal" + "\r\n" + "/Menu - Retornar ao menu inicial" + "\r\n";
            if (uPermissaoTelas != null)
            {
                // Options the user may not use are removed by exact text match, so the Replace
                // strings must stay identical to the lines in Menu.
                foreach(var c in uPermissaoTelas)
                {
                    if (c.cod_tela.Equals("PDG_ESTOQUE") && c.permissao == false)
                    {
                        Menu = Menu.Replace("/3 - Ajuste de Estoque" + "\r\n", "");
                    }
                    if (c.cod_tela.Equals("GRAM_FATURAMENTO") && c.permissao == false)
                    {
                        Menu = Menu.Replace("/4 - Faturamento Diário" + "\r\n", "");
                    }

                }
            }

            SendMessage(chat_id, User + Menu);


            foreach (var c in app.OndeEstou.Where(x => x.usuario_id == chat_id))
            {
                c.id = "0";
                c.onde_estou = "Inicio";
                c.parametro = "";
            }


        }

        /// <summary>
        /// Sends text through the Bot API sendmessage call as a GET. The text is percent-encoded
        /// with Uri.EscapeDataString and null becomes empty. modo adds parse_mode only for HTML or
        /// Markdown; any other value sends plain text. The reply is read but not inspected.
        /// </summary>
        public async void SendMessage(long chat_id, string msg, string modo = "Normal")
        {
            try
            {
                using (var client = new HttpClient())
                {
                    string newModo = "";
                    if (modo.Equals("HTML"))
                        newModo = "&parse_mode=HTML";
                    if (modo.Equals("Markdown"))
                        newModo = "&parse_mode=Markdown";
                    string URL = string.Format("https://api.telegram.org/bot{0}/sendmessage?chat_id={1}{2}&text={3}", SharedVariables.apps.TelegramFalconToken, chat_id, newModo, Uri.EscapeDataString(msg ?? ""));
                    var response = await client.GetAsync(URL);
                    string StringJson = await response.Content.ReadAsStringAsync();
                    StringJson = StringJson.Replace("\t", "").Replace(Environment.NewLine, "");
                }
            }
            catch (Exception ex)
            {
                if (!Aux.MessagemErrosPostgres(ex.ToString()))
                {
                    e_email.EnviaErro("ClassGetMessageCliente SendMessage()", ex.ToString());
                    Console.WriteLine(ex.ToString());
                }
            }
        }

        /// <summary>
        /// Resolves file_id to a file_path with the getFile call and starts the download when the
        /// reply reports ok.
        /// </summary>
        public async void GetPhoto(string file_id, long message_id, int unix_time_cli, long chat_id)
        {
            ClassPathFotoTelegram root;
            try
            {
                using (var client = new HttpClient())
                {
                    var uri = "https://api.telegram.org/bot" + SharedVariables.apps.TelegramFalconToken + "/getFile?file_id=" + file_id;

                    var response = await client.GetAsync(uri);
                    string StringJson = await response.Content.ReadAsStringAsync();
                    StringJson = StringJson.Replace("\t", "").Replace(Environment.NewLine, "");
                    root = JsonConvert.DeserializeObject<ClassPathFotoTelegram>(StringJson);
                    if (root.ok)
                    {
                        GetPhotoDownload(root.result.file_path, message_id, chat_id);

                    }
                }
            }
            catch (Exception ex)
            {
                if (!Aux.MessagemErrosPostgres(ex.ToString()))
                {
                    e_email.EnviaErro("ClassGetMessageCliente GetPhoto()", ex.ToString());
                    Console.WriteLine(ex.ToString());
                }
            }
        }

        /// <summary>
        /// Downloads the photo to a local path that mirrors file_path and hands the wait to a
        /// background thread, so this call returns at once. State entries are created first, as in
        /// TrataAsMensagem, so AguardaDownload finds the chat's step.
        /// </summary>
        public async void GetPhotoDownload(string file_path, long message_id, long chat_id)
        {

            try
            {
                if (app.OndeEstou == null || app.OndeEstou.Count == 0)
                {
                    foreach (var c in SharedList.appl.ListUserGram.Where(x => x.chat_id == chat_id))
                        app.OndeEstou.Add(new ClassControleFluxo("0", c.id_user_falcon, chat_id, "Inicio", ""));
                }
                else if (app.OndeEstou.Where(x => x.usuario_id == chat_id).Count() == 0)
                {
                    foreach (var c in SharedList.appl.ListUserGram.Where(x => x.chat_id == chat_id))
                        app.OndeEstou.Add(new ClassControleFluxo("0", c.id_user_falcon, chat_id, "Inicio", ""));
                }

                // The local copy mirrors file_path under ZALLENIX, and any earlier file at that
                // path is removed first.
                string MyFile = SharedVariables.apps.PathMeusDocumentos + "\\ZALLENIX\\" + file_path;
                // The file itself is fetched from the Bot API's file/bot path, not the method path
                // used by the other calls.
                string uri = "https://api.telegram.org/file/bot" + SharedVariables.apps.TelegramFalconToken + "/" + file_path;

                try
                {
                    if (System.IO.File.Exists(MyFile))
                        System.IO.File.Delete(MyFile);
                }
                catch(Exception ex)
                {

                }

                using (WebClient wc = new WebClient())
                {
                    // Only the photos subfolder is created, which covers file_path values under
                    // photos/.
                    if (!System.IO.Directory.Exists(SharedVariables.apps.PathMeusDocumentos + "\\ZALLENIX\\photos"))
                    {
                        System.IO.Directory.CreateDirectory(SharedVariables.apps.PathMeusDocumentos + "\\ZALLENIX\\photos");
                    }
                    wc.DownloadFileCompleted += DownloadCompleted;
                    wc.DownloadProgressChanged += wc_DownloadProgressChanged;
                    // DownloadProgress is reset before the download starts so that AguardaDownload
                    // does not see the 100 left by an earlier download.
                    DownloadProgress = 0;
                    wc.DownloadFileAsync(new System.Uri(uri), MyFile);
                    // The wait runs on a background thread so that it does not hold up the thread
                    // GetMessage runs on.
                    Thread t1 = new Thread(new ThreadStart(() => AguardaDownload(file_path, message_id, chat_id)));
                    t1.IsBackground = true;
                    t1.Start();

                }

            }
            catch (Exception ex)
            {
                if (!Aux.MessagemErrosPostgres(ex.ToString()))
                {
                    e_email.EnviaErro("ClassGetMessageCliente GetPhotoDownload()", ex.ToString());
                    Console.WriteLine(ex.ToString());
                }
            }
        }

        /// <summary>
        /// Spins until DownloadCompleted sets DownloadProgress to 100, which happens whether the
        /// download succeeded, failed or was cancelled, then resets it and acts on the chat's step.
        /// SetFotoProduto saves the picture for the product in parametro; any other step reads the
        /// picture as a barcode.
        /// </summary>
        private async void AguardaDownload(string file_path, long message_id, long chat_id)
        {
            string MyFile = SharedVariables.apps.PathMeusDocumentos + "\\ZALLENIX\\" + file_path;

            do
            {

            } while (DownloadProgress < 100);
            DownloadProgress = 0;
            foreach (var c in app.OndeEstou.Where(x => x.usuario_id == chat_id))
            {
                if(c.onde_estou.Equals("SetFotoProduto"))
                {
                    bool v = await SalvaFoto(MyFile, c.parametro, chat_id);
                    if(v)
                    {
                        // After a saved photo the menu is sent, resetting the step. On failure the
                        // step stays SetFotoProduto, so the user can send another photo.
                        SendMessage(chat_id, "Sua foto foi salva");
                        EnviaTelaInical(chat_id);
                    }
                    else
                        SendMessage(chat_id, "Não foi possível salva sua foto");
                }
                else
                {
                    RotinaBarCode(file_path, message_id, chat_id);
                }
            }

        }

        /// <summary>
        /// Saves the downloaded file as the product's picture. The extension loses its dot and is
        /// upper-cased, so file_5.jpg gives JPG. AuxFoto resizes the image with 160 and 160 as the
        /// size arguments, and the result is true only when GravarFoto reports success.
        /// </summary>
        private async Task<bool> SalvaFoto(string file_path, string id_prod, long chat_id)
        {
            string ext_foto = System.IO.Path.GetExtension(file_path).Replace(".", "").ToUpper();
            BitmapFrame FotoParaSalvar = AuxFoto.CreateResizedImage(file_path, 160, 160, 0);
            if (FotoParaSalvar != null)
            {
                if ((await AuxFoto.GravarFoto(FotoParaSalvar, SharedVariables.apps.StrConn, Aux.StringToInt(id_prod), ext_foto)) == true)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Decodes a barcode from the downloaded photo with ZXing and looks up products carrying
        /// that code. When no code is read, the user is told and the file is deleted.
        /// </summary>
        private async void RotinaBarCode(string file_path, long message_id, long chat_id)
        {
            string MyFile = SharedVariables.apps.PathMeusDocumentos + "\\ZALLENIX\\" + file_path;
            try
            {
                BarcodeReader barcodeReader = new BarcodeReader();
                byte[] BytesFoto = AuxFoto.GetByteArrayFoto(MyFile);
                var barcodeResult = barcodeReader.Decode(AuxFoto.DecodificarFoto(BytesFoto));
                if (barcodeResult == null)
                {
                    SendMessage(chat_id, "Não foi possível ler esse código de barra. Tente uma imagem com mais qualidade. Recortar a imagem antes de enviar ajuda a identificar melhor");
                    if (System.IO.File.Exists(MyFile))
                        System.IO.File.Delete(MyFile);
                }
                else
                {
                    string Envio = "";

                    await sProduto.BuscaProdDetalheBarra(SharedVariables.apps.StrConn, barcodeResult.Text.ToString());
                    int count = sProduto.ListProdDetalheBarra.Count();
                    if (count < 100)
                    {
                        int ContaEnvios = 0;
                        string CodigoPoduto = "";
                        foreach (var c in sProduto.ListProdDetalheBarra)
                        {
                            ContaEnvios++;
                            // CodigoPoduto ends holding the code of the last product listed, which
                            // is the only product when the stock-adjustment path below goes ahead.
                            CodigoPoduto = c.codigo;
                            if (ContaEnvios == 26)
                            {
                                ContaEnvios = 1;
                                SendMessage(chat_id, Envio);
                                Envio = "";
                            }
                            Envio += c.codigo + " - " + c.descricao + "\r\n\r\n";
                            Envio += "Em estoque: " + (c.ax_padrao == 1 ? c.qtd_estq_mp.ToString() : c.qtd_estq_pa.ToString()) + " " + c.unid_uso + "\r\n";
                            Envio += "Preço Padrão: " + string.Format("{0:C2}", c.valor_venda) + "\r\n";
                            Envio += "_______________________________________\r\n";
                        }
                        foreach (var c in app.OndeEstou.Where(x => x.usuario_id == chat_id))
                        {
                            // In the stock-adjustment step a barcode stands in for a typed code.
                            // One match moves the chat to SetQtdEstoque as the text path does;
                            // more than one asks for the product code. Both cases return before
                            // the listing is sent and before the file is deleted.
                            if (c.onde_estou.Equals("AjusteEstoque"))
                            {
                                if (sProduto.ListProdDetalheBarra.Count() > 1)
                                {
                                    SendMessage(chat_id, "Esse código de barras está associado a mais de um produto informe o código do produto correto para ajustar o estoque");
                                    return;
                                }
                                int id_prod = await BuscaProdutoPeloCodigo(CodigoPoduto, chat_id);
                                c.parametro = id_prod.ToString();
                                if (id_prod > 0)
                                {
                                    c.onde_estou = "SetQtdEstoque";
                                    SendMessage(chat_id, "Informe a nova quantidade em estoque");
                                }
                                else
                                    SendMessage(chat_id, "A busca não retornou resultados");
                                return;

                            }
                        }

                    }
                    else
                    {
                        Envio = "O valor informado retorna uma pesquisa muito grande. Para deixar a pesquisa menor digite mais alguma coisa..";
                    }
                    // In other steps the listing is sent, with the same 100-result limit and
                    // batches of 25 as BuscaProduto, and the downloaded file is then removed,
                    // ignoring deletion errors.
                    if (string.IsNullOrEmpty(Envio))
                        Envio = "A busca não retornou resultados";
                    if (!string.IsNullOrEmpty(Envio))
                        SendMessage(chat_id, Envio);
                    try
                    {
                        if (System.IO.File.Exists(MyFile))
                            System.IO.File.Delete(MyFile);
                    }
                    catch (Exception)
                    {

                    }
                }
            }
            catch(Exception ex)
            {
                if (!Aux.MessagemErrosPostgres(ex.ToString()))
                {
                    // Errors here are reported under the label of AguardaDownload, the method that
                    // calls this one.
                    e_email.EnviaErro("ClassGetMessageCliente AguardaDownload()", ex.ToString());
                    Console.WriteLine(ex.ToString());
                }
            }
        }

        private void wc_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {

        }

        /// <summary>
        /// This is the only place DownloadProgress reaches 100, and it releases the wait in
        /// AguardaDownload.
        /// </summary>
        private void DownloadCompleted(object sender, AsyncCompletedEventArgs e)
        {
            DownloadProgress = 100;
        }

        /// <summary>
        /// Asks the Bot API to delete message_id in chat_id. The reply is not checked, and failures
        /// are reported as in SendMessage.
        /// </summary>
        public async void DeletarMenssagemLida(int message_id, int chat_id)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    string uri = string.Format("https://api.telegram.org/bot{0}/deleteMessage?chat_id={1}&message_id={2}", SharedVariables.apps.TelegramFalconToken, chat_id, message_id);
                    var response = await client.GetAsync(uri);
                    string StringJson = await response.Content.ReadAsStringAsync();
                    StringJson = StringJson.Replace("\t", "").Replace(Environment.NewLine, "");
                }
            }
            catch (Exception ex)
            {
                if (!Aux.MessagemErrosPostgres(ex.ToString()))
                {
                    e_email.EnviaErro("ClassGetMessageCliente DeletarMenssagemLida()", ex.ToString());
                    Console.WriteLine(ex.ToString());
                }
            }
        }



    }
}
