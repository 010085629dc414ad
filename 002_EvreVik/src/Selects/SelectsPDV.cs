/*
 * Loads point-of-sale payment, cash-register and closing data from PostgreSQL into observable
 * collections that screens can bind to. Most methods first check SharedVariables.apps.VersaoWeb
 * and, when it is true, hand the request to the wPDV web client instead; ListaPagamentosID,
 * BuscaProximoIDCaixa, ListaSomaCrediario and BuscaSomaMetodosPag always read the database. Each
 * database path opens its own connection from StrCnn, runs one query and maps each row into a
 * ViewModel object, turning two-character payment codes into readable labels. Results are kept in
 * public collection properties that are replaced on every call and also returned.
 * ListaSomaFechamento calls ListaSomaCrediario and merges its totals into the closing totals.
 */
using Npgsql;
using NpgsqlTypes;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Data;
using EvreVik.ViewModel;

namespace EvreVik.Selects
{
    public class SelectsPDV
    {
        App app = Application.Current as App;
        /// <summary>
        /// Web client used in place of the database by every method that checks
        /// SharedVariables.apps.VersaoWeb.
        /// </summary>
        classWebServiceRestFull.classWebPDV wPDV = new classWebServiceRestFull.classWebPDV();
        /// <summary>
        /// Sends error reports from the catch blocks, but only for errors that
        /// Aux.MessagemErrosPostgres does not handle.
        /// </summary>
        Email.EnviaEmailSSL email = new Email.EnviaEmailSSL();
        /// <summary>
        /// Its MessagemErrosPostgres receives each exception text first; only when it returns false
        /// is the error emailed and shown to the user.
        /// </summary>
        global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();

        /// <summary>
        /// Replaced by a new collection at the start of ListaPagamentos, ListaPagamentosTela,
        /// ListaPagamentosID and ListaPagamentosCupom, so it only holds the result of the most
        /// recent of those calls.
        /// </summary>
        public ObservableCollection<ViewModel.Pagamentos> ListPagamentos { get; set; }
        /// <summary>
        /// Filled by BuscaInfoCaixa with the register rows whose uid_caixa matches.
        /// </summary>
        public ObservableCollection<ViewModel.pdv_caixas> ListNomeCaixas { get; set; }
        /// <summary>
        /// Filled by ListaAbreFechaCaixa with the rows linked to the latest opening of one user's
        /// register.
        /// </summary>
        public ObservableCollection<ViewModel.Abre_Fecha_cx> ListAbreFechaCaixa { get; set; }
        /// <summary>
        /// Written by both ListaSomaFechamento and BuscaSomaMetodosPag, so whichever runs last
        /// decides its contents; a caller holding an earlier reference keeps the old collection.
        /// </summary>
        public ObservableCollection<ViewModel.pdvfechamento> ListSomaFechamento { get; set; }
        /// <summary>
        /// Set by ListaSomaCrediario; ListaSomaFechamento reads it right after calling that method
        /// to merge instalment receipts into the closing totals.
        /// </summary>
        public ObservableCollection<ViewModel.pdvfechamento> ListSomaCrediario { get; set; }
        


        /// <summary>
        /// Funcão para pesquisar e gravar os pagamentos da venda ListPagamentos
        /// </summary>
        /// <param name="StrCnn"></param>
        public async Task<ObservableCollection<ViewModel.Pagamentos>> ListaPagamentos(String StrCnn, int id_nfe)
        {
            // A fresh collection on every call means a failed or empty query returns an empty list
            // instead of rows from an earlier call.
            ListPagamentos = new ObservableCollection<ViewModel.Pagamentos>();
            // In web mode the whole result comes from the web client and the SQL below never runs.
            if (SharedVariables.apps.VersaoWeb)
            {
                ListPagamentos = await wPDV.ListaPagamentos(id_nfe.ToString());
                return ListPagamentos;
            }

            // The database path runs synchronously on the caller's thread; only the web branch
            // actually awaits.
            using (var Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    // Picks the sale's receivable ('REC') duplicates that are not cancelled,
                    // ordered by id so instalments come back in the order they were stored; the
                    // sale id is placed into the SQL text as a quoted literal.
                    string cSQL = "select d.id, d.ndup, d.metodpag_nfe, d.vdup, d.dvenc, d.id_banco_contas, d.id_banco_contas from nfe_duplicata d where d.id_nf ='" + id_nfe.ToString() + "' and tipo_titulo = 'REC' and cancelado = false order by id";
                    using (var Cmd1 = new NpgsqlCommand(cSQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            // With no matching rows nothing is added and the empty collection is
                            // returned.
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    int id_banco_contas = 0;
                                    string metodpag = "";
                                    // A null metodpag_nfe is treated as code "01", so such a row
                                    // gets the Dinheiro label.
                                    string metodpag_cod = "01";
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("metodpag_nfe"))) metodpag_cod = ds1.GetString(ds1.GetOrdinal("metodpag_nfe"));

                                    // A null bank account is passed on as 0.
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_banco_contas"))) id_banco_contas = ds1.GetInt32(ds1.GetOrdinal("id_banco_contas"));
                                    // Codes not listed here, such as "12" or "90", leave the label
                                    // as an empty string while the raw code is still stored; "14"
                                    // and "15" share one label.
                                    switch (metodpag_cod)
                                    {
                                        case "01":
                                            metodpag = "Dinheiro";
                                            break;
                                        case "02":
                                            metodpag = "Cheque";
                                            break;
                                        case "03":
                                            metodpag = "Cartão de Crédito";
                                            break;
                                        case "04":
                                            metodpag = "Cartão de Débito";
                                            break;
                                        case "05":
                                            // For store credit the due date is added to the label,
                                            // formatted with the current culture's short date
                                            // pattern.
                                            metodpag = "Crédito Loja Vencimento " + ds1.GetDateTime(ds1.GetOrdinal("dvenc")).ToShortDateString();
                                            break;
                                        case "10":
                                            metodpag = "Vale Alimentação";
                                            break;
                                        case "11":
                                            metodpag = "Vale Refeição";
                                            break;
                                        case "14":
                                            metodpag = "Boleto Bancário";
                                            break;
                                        case "15":
                                            metodpag = "Boleto Bancário";
                                            break;
                                        case "16":
                                            metodpag = "Depósito Bancário";
                                            break;
                                        case "17":
                                            metodpag = "Pagamento Instantâneo (PIX)";
                                            break;
                                        case "18":
                                            metodpag = "Transferência Bancária ou Carteira Digital";
                                            break;
                                        case "19":
                                            metodpag = "Programa de Fidelidade ou Cashback";
                                            break;
                                        case "99":
                                            metodpag = "Outros";
                                            break;
                                    }
                                    // The amount shown is the full instalment value vdup; the
                                    // stored code (possibly the "01" default) and the label travel
                                    // together with id, ndup, due date and bank account.
                                    ListPagamentos.Add(new ViewModel.Pagamentos(ds1.GetInt32(ds1.GetOrdinal("id")), ds1.GetString(ds1.GetOrdinal("ndup")), metodpag_cod, metodpag, ds1.GetDecimal(ds1.GetOrdinal("vdup")), ds1.GetDateTime(ds1.GetOrdinal("dvenc")), id_banco_contas));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors that MessagemErrosPostgres handles produce no email or message box;
                    // in every case the rows read before the failure are still returned.
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectsPDV ListaCartaCorrecao()", ex.ToString());
                        MessageBox.Show("ListaCartaCorrecao()\r\n\r\n" + ex.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            // Reached after a normal read and after a caught error alike.
            return ListPagamentos;
        }

        /// <summary>
        /// Funcão para pesquisar e gravar os pagamentos da venda ListPagamentos
        /// </summary>
        /// <param name="StrCnn"></param>
        public async Task<ObservableCollection<ViewModel.Pagamentos>> ListaPagamentosTela(String StrCnn, int id_nfe)
        {
            // Same flow as ListaPagamentos, except the amount placed in each entry is the amount
            // received at the register rather than the instalment value.
            ListPagamentos = new ObservableCollection<ViewModel.Pagamentos>();
            // Web mode uses the same web call as ListaPagamentos, so the web result does not show
            // the received-amount difference made below.
            if (SharedVariables.apps.VersaoWeb)
            {
                ListPagamentos = await wPDV.ListaPagamentos(id_nfe.ToString());
                return ListPagamentos;
            }

            using (var Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    // Adds pdv_vlr_recebido, which is the amount used for each entry below; vdup
                    // is selected but not read.
                    string cSQL = "select d.id, d.ndup, d.metodpag_nfe, d.dvenc, d.vdup, d.pdv_vlr_recebido, d.id_banco_contas from nfe_duplicata d where d.id_nf ='" + id_nfe.ToString() + "' and tipo_titulo = 'REC' and cancelado = false order by id";
                    using (var Cmd1 = new NpgsqlCommand(cSQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    int id_banco_contas = 0;
                                    string metodpag = "";
                                    string metodpag_cod = "01";

                                    // Same null defaults as in ListaPagamentos: code "01" and bank
                                    // account 0.
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("metodpag_nfe"))) metodpag_cod = ds1.GetString(ds1.GetOrdinal("metodpag_nfe"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_banco_contas"))) id_banco_contas = ds1.GetInt32(ds1.GetOrdinal("id_banco_contas"));

                                    // Same code-to-label mapping as ListaPagamentos, including the
                                    // due date on store-credit entries.
                                    switch (metodpag_cod)
                                    {
                                        case "01":
                                            metodpag = "Dinheiro";
                                            break;
                                        case "02":
                                            metodpag = "Cheque";
                                            break;
                                        case "03":
                                            metodpag = "Cartão de Crédito";
                                            break;
                                        case "04":
                                            metodpag = "Cartão de Débito";
                                            break;
                                        case "05":
                                            metodpag = "Crédito Loja Vencimento " + ds1.GetDateTime(ds1.GetOrdinal("dvenc")).ToShortDateString();
                                            break;
                                        case "10":
                                            metodpag = "Vale Alimentação";
                                            break;
                                        case "11":
                                            metodpag = "Vale Refeição";
                                            break;
                                        case "14":
                                            metodpag = "Boleto Bancário";
                                            break;
                                        case "15":
                                            metodpag = "Boleto Bancário";
                                            break;
                                        case "16":
                                            metodpag = "Depósito Bancário";
                                            break;
                                        case "17":
                                            metodpag = "Pagamento Instantâneo (PIX)";
                                            break;
                                        case "18":
                                            metodpag = "Transferência Bancária ou Carteira Digital";
                                            break;
                                        case "19":
                                            metodpag = "Programa de Fidelidade ou Cashback";
                                            break;
                                        case "99":
                                            metodpag = "Outros";
                                            break;
                                    }
                                    // pdv_vlr_recebido is read with no null check, so a null there
                                    // raises an exception and the catch block ends the read with
                                    // the rows gathered so far.
                                    ListPagamentos.Add(new ViewModel.Pagamentos(ds1.GetInt32(ds1.GetOrdinal("id")), ds1.GetString(ds1.GetOrdinal("ndup")), metodpag_cod, metodpag, ds1.GetDecimal(ds1.GetOrdinal("pdv_vlr_recebido")), ds1.GetDateTime(ds1.GetOrdinal("dvenc")), id_banco_contas));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectsPDV ListaPagamentosTela()", ex.ToString());
                        MessageBox.Show("ListaPagamentosTela()\r\n\r\n" + ex.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            return ListPagamentos;
        }

        /// <summary>
        /// Funcão para pesquisar e gravar os pagamentos da venda ListPagamentos
        /// </summary>
        /// <param name="StrCnn"></param>
        public async Task<ObservableCollection<ViewModel.Pagamentos>> ListaPagamentosID(String StrCnn, int id_dupl)
        {
            // Always reads the database; there is no web branch in this method.
            ListPagamentos = new ObservableCollection<ViewModel.Pagamentos>();
            using (var Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    // Looks up one duplicate by its own id rather than by sale, with no
                    // receivable-type filter, so at most the rows carrying that id are returned.
                    string cSQL = "select d.id, d.ndup, d.metodpag_nfe, d.vdup, d.dvenc, d.id_banco_contas from nfe_duplicata d where d.id ='" + id_dupl.ToString() + "' and cancelado = false;";
                    using (var Cmd1 = new NpgsqlCommand(cSQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    int id_banco_contas = 0;
                                    string metodpag = "";
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_banco_contas"))) id_banco_contas = ds1.GetInt32(ds1.GetOrdinal("id_banco_contas"));
                                    // The code is read directly with no default, unlike the other
                                    // payment lists.
                                    switch (ds1.GetString(ds1.GetOrdinal("metodpag_nfe")))
                                    {
                                        case "01":
                                            metodpag = "Dinheiro";
                                            break;
                                        case "02":
                                            metodpag = "Cheque";
                                            break;
                                        case "03":
                                            metodpag = "Cartão de Crédito";
                                            break;
                                        case "04":
                                            metodpag = "Cartão de Débito";
                                            break;
                                        case "05":
                                            // Store credit here gets no due date in its label.
                                            metodpag = "Crédito Loja";
                                            break;
                                        case "10":
                                            metodpag = "Vale Alimentação";
                                            break;
                                        case "11":
                                            metodpag = "Vale Refeição";
                                            break;
                                        case "14":
                                            metodpag = "Boleto Bancário";
                                            break;
                                        case "15":
                                            metodpag = "Boleto Bancário";
                                            break;
                                        case "16":
                                            metodpag = "Depósito Bancário";
                                            break;
                                        case "17":
                                            metodpag = "Pagamento Instantâneo (PIX)";
                                            break;
                                        case "18":
                                            metodpag = "Transferência Bancária ou Carteira Digital";
                                            break;
                                        case "19":
                                            metodpag = "Programa de Fidelidade ou Cashback";
                                            break;
                                        case "99":
                                            metodpag = "Outros";
                                            break;
                                    }
                                    // The raw code from the row is stored next to its label, and
                                    // the amount is the instalment value vdup.
                                    ListPagamentos.Add(new ViewModel.Pagamentos(ds1.GetInt32(ds1.GetOrdinal("id")), ds1.GetString(ds1.GetOrdinal("ndup")), ds1.GetString(ds1.GetOrdinal("metodpag_nfe")), metodpag, ds1.GetDecimal(ds1.GetOrdinal("vdup")), ds1.GetDateTime(ds1.GetOrdinal("dvenc")), id_banco_contas));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectsPDV ListaPagamentosID()", ex.ToString());
                        MessageBox.Show("ListaPagamentosID()\r\n\r\n" + ex.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            return ListPagamentos;
        }

        /// <summary>
        /// Funcão para pesquisar e gravar os pagamentos da venda ListPagamentos
        /// </summary>
        /// <param name="StrCnn"></param>
        public async Task<ObservableCollection<ViewModel.Pagamentos>> ListaPagamentosCupom(String StrCnn, uint id_nfe)
        {
            // Takes the sale id as uint, unlike the int used by the other payment lists.
            ListPagamentos = new ObservableCollection<ViewModel.Pagamentos>();
            if (SharedVariables.apps.VersaoWeb)
            {
                // Web mode calls the web client's ListaPagamentoCupom, a different call from the
                // one the other payment lists use.
                ListPagamentos = await wPDV.ListaPagamentoCupom(id_nfe.ToString());
                return ListPagamentos;
            }
            string cSQL = "";
            using (var Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    // The first query lists the sale's payments, taking vdup for store credit
                    // ("05") and the received amount for every other code. UNION ALL adds one row
                    // from the sale header with code '98', the change value vtroco, today's date,
                    // a blank ndup and bank account 0, so the change shows up as an extra payment
                    // line whenever the header row exists.
                    cSQL = "select * from (select d.id, d.ndup, d.metodpag_nfe, (case WHEN d.metodpag_nfe = '05' THEN d.vdup ELSE d.pdv_vlr_recebido END) as vpago, d.dvenc, d.id_banco_contas from nfe_duplicata d where d.id_nf ='" + id_nfe.ToString() + "' and tipo_titulo = 'REC' and cancelado = false order by id) as AA UNION ALL " +
                        "SELECT n.id, ' ', '98' as metodpag_nfe, n.vtroco, CAST(now() as date) as dvenc, 0 as id_banco_contas FROM nfe_cabecalho n where id = '" + id_nfe.ToString() + "'";
                    using (var Cmd1 = new NpgsqlCommand(cSQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    string metodpag = "";
                                    // Per-row defaults: amount 0 and bank account 0 when the
                                    // columns are null.
                                    decimal vpago = 0;
                                    int id_banco_contas = 0;
                                    switch (ds1.GetString(ds1.GetOrdinal("metodpag_nfe")))
                                    {
                                        case "01":
                                            metodpag = "Dinheiro";
                                            break;
                                        case "02":
                                            metodpag = "Cheque";
                                            break;
                                        case "03":
                                            metodpag = "Cartão de Crédito";
                                            break;
                                        case "04":
                                            metodpag = "Cartão de Débito";
                                            break;
                                        case "05":
                                            metodpag = "Crédito Loja";
                                            break;
                                        case "10":
                                            metodpag = "Vale Alimentação";
                                            break;
                                        case "11":
                                            metodpag = "Vale Refeição";
                                            break;
                                        case "14":
                                            metodpag = "Boleto Bancário";
                                            break;
                                        case "15":
                                            metodpag = "Boleto Bancário";
                                            break;
                                        case "16":
                                            metodpag = "Depósito Bancário";
                                            break;
                                        case "17":
                                            metodpag = "Pagamento Instantâneo (PIX)";
                                            break;
                                        case "18":
                                            metodpag = "Transferência Bancária ou Carteira Digital";
                                            break;
                                        case "19":
                                            metodpag = "Programa de Fidelidade ou Cashback";
                                            break;
                                        case "98":
                                            // Code "98" only comes from the header row added by
                                            // the UNION, and it gives the change line its label.
                                            metodpag = "Troco";
                                            break;
                                        case "99":
                                            metodpag = "Outros";
                                            break;
                                    }

                                    // Store credit gets its due date after the label from the
                                    // switch, giving "Crédito Loja Vencimento" plus the short
                                    // date.
                                    if (ds1.GetString(ds1.GetOrdinal("metodpag_nfe")).Equals("05"))
                                    {
                                        metodpag = metodpag + " Vencimento " + ds1.GetDateTime(ds1.GetOrdinal("dvenc")).ToShortDateString();
                                    }

                                    // A sale whose vtroco is null still gets a change row, with an
                                    // amount of 0.
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("vpago"))) vpago = ds1.GetDecimal(ds1.GetOrdinal("vpago"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_banco_contas"))) id_banco_contas = ds1.GetInt32(ds1.GetOrdinal("id_banco_contas"));
                                    // Each entry, the change row included, keeps the raw code so
                                    // callers can tell change ("98") apart from real payments.
                                    ListPagamentos.Add(new ViewModel.Pagamentos(ds1.GetInt32(ds1.GetOrdinal("id")), ds1.GetString(ds1.GetOrdinal("ndup")), ds1.GetString(ds1.GetOrdinal("metodpag_nfe")), metodpag, vpago, ds1.GetDateTime(ds1.GetOrdinal("dvenc")), id_banco_contas));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectAuxNFe ListaPagamentosCupom()", ex.ToString());
                        MessageBox.Show("ListaPagamentosCupom()\r\n\r\n" + ex.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            return ListPagamentos;
        }

        /// <summary>
        /// Returns the sale header's document number and customer name joined as "document|name"; a
        /// missing value is an empty string on its side of the bar.
        /// </summary>
        public async Task<string> BuscaCNPJeNome(String StrCnn, int id_nfe)
        {
            if (SharedVariables.apps.VersaoWeb)
            {
                return await wPDV.BuscaCNPJeNome(id_nfe.ToString());
            }

            using (var Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    // Reads the sale header by id, placing the id into the SQL text as a quoted
                    // literal.
                    string cSQL = "select dest_cnpj_cpf, pdv_nome_cliente from nfe_cabecalho where id ='" + id_nfe.ToString() + "'";
                    using (var Cmd1 = new NpgsqlCommand(cSQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    String Cpf = "";
                                    String Nome = "";
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("dest_cnpj_cpf"))) Cpf = ds1.GetString(ds1.GetOrdinal("dest_cnpj_cpf"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("pdv_nome_cliente"))) Nome = ds1.GetString(ds1.GetOrdinal("pdv_nome_cliente"));
                                    // For example, a document "X" with a null name gives "X|", and
                                    // a null document with name "Ana" gives "|Ana"; a bar inside
                                    // either value would add another separator.
                                    string Valor = Cpf + "|" + Nome;
                                    // Returns from the first row, so any further rows are ignored.
                                    return Valor;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectAuxNFe BuscaCNPJeNome()", ex.ToString());
                        MessageBox.Show("BuscaCNPJeNome()\r\n\r\n" + ex.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            // Returned when no header row exists or the query fails, which looks the same as a
            // header with both values null.
            return "|";
        }

        public async Task<ObservableCollection<ViewModel.pdv_caixas>> BuscaInfoCaixa(String StrCnn, string uid)
        {
            // Reset first so that a null uid, no match or an error all return an empty collection.
            ListNomeCaixas = new ObservableCollection<ViewModel.pdv_caixas>();
            if (SharedVariables.apps.VersaoWeb)
            {
                ListNomeCaixas = await wPDV.BuscaInfoCaixa(uid);
                return ListNomeCaixas;
            }

            using (var Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    // The only query in this class that passes its value as a parameter rather
                    // than inside the SQL text.
                    string cSQL = "select * from pdv_nome_caixas where uid_caixa = @uid";
                    using (var Cmd1 = new NpgsqlCommand(cSQL, Conex1))
                    {
                        // A null uid is sent as SQL NULL, and "uid_caixa = NULL" never matches, so
                        // no rows come back.
                        Cmd1.Parameters.AddWithValue("uid", (object)uid ?? DBNull.Value);
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    string descricao = "";
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("descricao"))) descricao = ds1.GetString(ds1.GetOrdinal("descricao"));
                                    // Only descricao is null-checked; id, num_caixa and uid_caixa
                                    // are read directly.
                                    ListNomeCaixas.Add(new ViewModel.pdv_caixas(ds1.GetInt32(ds1.GetOrdinal("id")), ds1.GetInt32(ds1.GetOrdinal("num_caixa")), ds1.GetString(ds1.GetOrdinal("uid_caixa")), descricao));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectAuxNFe BuscaInfoCaixa()", ex.ToString());
                        MessageBox.Show("BuscaInfoCaixa()\r\n\r\n" + ex.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            return ListNomeCaixas;
        }

        /// <summary>
        /// Always reads the database and returns the id that follows the current highest register
        /// id.
        /// </summary>
        public async Task<int> BuscaProximoIDCaixa(String StrCnn)
        {
            using (var Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    // COALESCE turns the NULL from an empty table into 1; for example, a highest
                    // id of 7 gives 8, and an empty table gives 1.
                    string cSQL = "SELECT COALESCE((SELECT MAX(id) + 1 FROM pdv_nome_caixas), 1) AS id;";
                    using (var Cmd1 = new NpgsqlCommand(cSQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // The query always returns exactly one row, so the value is
                                    // taken from the first read.
                                    return ds1.GetInt32(ds1.GetOrdinal("id"));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectAuxNFe BuscaProximoIDCaixa()", ex.ToString());
                        MessageBox.Show("BuscaProximoIDCaixa()\r\n\r\n" + ex.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            // Returned only when the query fails, because the query itself never yields 0 unless
            // the highest id is -1.
            return 0;
        }

        /// <summary>
        /// Finds the newest opening record (tipo 'A') of the given user on the given register and
        /// returns every row whose id_controle points to it.
        /// </summary>
        public async Task<ObservableCollection<ViewModel.Abre_Fecha_cx>> ListaAbreFechaCaixa(String StrCnn, int id_user_pdv, int id_caixa)
        {
            ListAbreFechaCaixa = new ObservableCollection<ViewModel.Abre_Fecha_cx>();
            if (SharedVariables.apps.VersaoWeb)
            {
                ListAbreFechaCaixa = await wPDV.ListaAbreFechaCaixa(id_user_pdv.ToString(), id_caixa.ToString());
                return ListAbreFechaCaixa;
            }

            using (var Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    // The subquery picks the largest id among that user's openings on that
                    // register; if none exist it yields NULL, no row matches, and the collection
                    // comes back empty.
                    string cSQL = "select * from pdv_abertura_fechamento where id_controle = (select max(a.id) as id from pdv_abertura_fechamento a where a.id_user ='" + id_user_pdv.ToString() + "' and a.id_caixa ='" + id_caixa.ToString() + "' and a.tipo= 'A')";
                    using (var Cmd1 = new NpgsqlCommand(cSQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // Integer columns are read as 16-bit values, and tipo is
                                    // trimmed so values padded with spaces compare cleanly.
                                    ListAbreFechaCaixa.Add(new ViewModel.Abre_Fecha_cx(ds1.GetInt16(ds1.GetOrdinal("id")),
                                         ds1.GetDecimal(ds1.GetOrdinal("vlr_abertura_caixa")),
                                         ds1.GetDecimal(ds1.GetOrdinal("vlr_venda")),
                                         ds1.GetDecimal(ds1.GetOrdinal("vlr_informado")),
                                         ds1.GetDecimal(ds1.GetOrdinal("dif_valor")),
                                         ds1.GetString(ds1.GetOrdinal("tipo")).Trim(),
                                         ds1.GetDateTime(ds1.GetOrdinal("data_lancamento")),
                                         ds1.GetInt16(ds1.GetOrdinal("id_user")),
                                         ds1.GetInt16(ds1.GetOrdinal("id_caixa")),
                                         ds1.GetInt16(ds1.GetOrdinal("dia")),
                                         ds1.GetInt16(ds1.GetOrdinal("mes")),
                                         ds1.GetInt16(ds1.GetOrdinal("ano"))));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectAuxNFe ListaAbreFechaCaixa()", ex.ToString());
                        MessageBox.Show("ListaAbreFechaCaixa()\r\n\r\n" + ex.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            return ListAbreFechaCaixa;
        }

        /// <summary>
        /// Builds the closing totals per payment label for one register opening, then adds the
        /// instalment receipts from ListaSomaCrediario.
        /// </summary>
        public async Task<ObservableCollection<ViewModel.pdvfechamento>> ListaSomaFechamento(String StrCnn, int id_abertura_cx, int id_caixa)
        {
            ListSomaFechamento = new ObservableCollection<ViewModel.pdvfechamento>();
            // The web result is returned as is; the instalment merge below only happens on the
            // database path.
            if (SharedVariables.apps.VersaoWeb)
            {
                ListSomaFechamento = await wPDV.ListaSomaFechamento(id_abertura_cx.ToString(), id_caixa.ToString());
                return ListSomaFechamento;
            }

            using (var Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    // The first part sums paid duplicates per code for this opening and register,
                    // with codes mapped to labels; codes missing from the CASE, "05" among them,
                    // get a NULL label and are dropped by the outer filter. The second part adds
                    // one 'Crédito Loja' total over all "05" duplicates of the opening, paid or
                    // not. Rows are ordered by label.
                    string cSQL = "select * from (select CASE WHEN(d.metodpag_nfe = '01') THEN('Dinheiro') WHEN(d.metodpag_nfe = '02') THEN('Cheque') " +
                        "WHEN(d.metodpag_nfe = '03') THEN('Cartão de Crédito') WHEN(d.metodpag_nfe = '04') THEN('Cartão de Débito') WHEN(d.metodpag_nfe = '10') THEN('Vale Alimentação') " +
                        "WHEN(d.metodpag_nfe = '11') THEN('Vale Refeição') WHEN(d.metodpag_nfe = '12') THEN('Vale Presente') WHEN(d.metodpag_nfe = '13') THEN('Vale Combustível') " +
                        "WHEN(d.metodpag_nfe = '14') THEN('Boleto Bancário') WHEN(d.metodpag_nfe = '15') THEN('Boleto Bancário') WHEN(d.metodpag_nfe = '16') THEN('Depósito Bancário') " +
                        "WHEN(d.metodpag_nfe = '17') THEN('Pagamento Instantâneo (PIX)') WHEN(d.metodpag_nfe = '18') THEN('Transferência Bancária ou Carteira Digital') " +
                        "WHEN(d.metodpag_nfe = '19') THEN('Programa de fidelidade ou Cashback') WHEN(d.metodpag_nfe = '90') THEN('Sem pagamento') WHEN(d.metodpag_nfe = '99') THEN('Outros') " +
                        "END as metodpag_nfe, SUM(d.vdup) as vdup from nfe_duplicata d where d.pago = true and d.id_abertura_cx = '" + id_abertura_cx.ToString() + "' and id_caixa ='" + id_caixa.ToString() + "' " +
                        "group by d.metodpag_nfe UNION all select 'Crédito Loja' as metodpag_nfe, SUM(d.vdup) as vdup from nfe_duplicata d where d.id_abertura_cx = '" + id_abertura_cx.ToString() + "' and id_caixa = '" + id_caixa.ToString() + "' " +
                        "and metodpag_nfe = '05' group by d.metodpag_nfe) as AA where metodpag_nfe is not null order by metodpag_nfe";
                    using (var Cmd1 = new NpgsqlCommand(cSQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // Each row becomes a label-and-total entry; "14" and "15" are
                                    // grouped apart, so "Boleto Bancário" can appear twice.
                                    ListSomaFechamento.Add(new ViewModel.pdvfechamento(ds1.GetString(ds1.GetOrdinal("metodpag_nfe")),
                                         ds1.GetDecimal(ds1.GetOrdinal("vdup"))));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectAuxNFe ListaSomaFechamento()", ex.ToString());
                        MessageBox.Show("ListaSomaFechamento()\r\n\r\n" + ex.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                // Runs after the try/catch, so the merge still happens when the totals query
                // fails; ListaSomaCrediario opens its own connection.
                await ListaSomaCrediario(StrCnn, id_abertura_cx);
                // ListSomaCrediario was just replaced by the call above, so it holds only this
                // opening's receipts, or nothing if that query failed.
                if (ListSomaCrediario.Count > 0)
                {
                    foreach (ViewModel.pdvfechamento cred in ListSomaCrediario)
                    {
                        bool Achei = false;
                        foreach (ViewModel.pdvfechamento soma in ListSomaFechamento)
                        {
                            // Matching is by label text, so both queries must spell each label
                            // exactly the same way for amounts to combine.
                            if (cred.metodpag_nfe.Equals(soma.metodpag_nfe))
                            {
                                // The amount is added to every total whose label matches, since
                                // the inner loop keeps going after a match.
                                soma.vpago += cred.vpago;
                                Achei = true;
                            }
                        }
                        // For example, totals Dinheiro 100 with receipts Dinheiro 30 and PIX 20
                        // give Dinheiro 130 plus a new PIX 20 entry added at the end, outside the
                        // sort order.
                        if (!Achei) ListSomaFechamento.Add(new ViewModel.pdvfechamento(cred.metodpag_nfe, cred.vpago));
                    }
                }
                return ListSomaFechamento;
            }
        }

        /// <summary>
        /// Sums the instalment receipts recorded in pdv_rec_crediario for one register opening, per
        /// payment label.
        /// </summary>
        public async Task<ObservableCollection<ViewModel.pdvfechamento>> ListaSomaCrediario(String StrCnn, int id_abertura_cx)
        {
            ListSomaCrediario = new ObservableCollection<ViewModel.pdvfechamento>();
            using (var Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    // Unlike the closing query, this mapping includes "05" as 'Crédito Loja' and
                    // has no filter for unmapped codes, and it groups by the raw code before
                    // ordering by label.
                    string cSQL = "select * from (select CASE WHEN(d.metodopag = '01') THEN('Dinheiro') WHEN(d.metodopag = '02') THEN('Cheque') " +
                        "WHEN(d.metodopag = '03') THEN('Cartão de Crédito') WHEN(d.metodopag = '04') THEN('Cartão de Débito') WHEN(d.metodopag = '05') THEN('Crédito Loja') WHEN(d.metodopag = '10') THEN('Vale Alimentação') " +
                        "WHEN(d.metodopag = '11') THEN('Vale Refeição') WHEN(d.metodopag = '12') THEN('Vale Presente') WHEN(d.metodopag = '13') THEN('Vale Combustível') " +
                        "WHEN(d.metodopag = '14') THEN('Boleto Bancário') WHEN(d.metodopag = '15') THEN('Boleto Bancário') WHEN(d.metodopag = '16') THEN('Depósito Bancário') " +
                        "WHEN(d.metodopag = '17') THEN('Pagamento Instantâneo (PIX)') WHEN(d.metodopag = '18') THEN('Transferência Bancária ou Carteira Digital') " +
                        "WHEN(d.metodopag = '19') THEN('Programa de fidelidade ou Cashback') WHEN(d.metodopag = '90') THEN('Sem pagamento') WHEN(d.metodopag = '99') THEN('Outros') " +
                        "END as metodopag, SUM(d.valor) as valor from pdv_rec_crediario d where  d.id_abertura_cx = '" + id_abertura_cx.ToString() + "' " +
                        "group by d.metodopag) as AA order by metodopag";
                    using (var Cmd1 = new NpgsqlCommand(cSQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // Each grouped row becomes a label-and-total entry that
                                    // ListaSomaFechamento can merge by label.
                                    ListSomaCrediario.Add(new ViewModel.pdvfechamento(ds1.GetString(ds1.GetOrdinal("metodopag")),
                                         ds1.GetDecimal(ds1.GetOrdinal("valor"))));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectAuxNFe ListaSomaCrediario()", ex.ToString());
                        MessageBox.Show("ListaSomaCrediario()\r\n\r\n" + ex.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                // Returns the new collection, which is empty if the query failed.
                return ListSomaCrediario;
            }
        }

        /// <summary>
        /// Sums paid, non-cancelled receivable duplicates per payment label over a date range and
        /// keeps only positive totals.
        /// </summary>
        public async Task<ObservableCollection<ViewModel.pdvfechamento>> BuscaSomaMetodosPag(String StrCnn, string data_ini, string data_fim)
        {
            // This writes to the same ListSomaFechamento property that ListaSomaFechamento uses.
            ListSomaFechamento = new ObservableCollection<ViewModel.pdvfechamento>();
            using (var Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    // BETWEEN includes both ends of the range; "where vdup > 0" drops groups whose
                    // total is zero, negative or null.
                    string cSQL = "select * from (select CASE WHEN(d.metodpag_nfe = '01') THEN('Dinheiro') WHEN(d.metodpag_nfe = '02') THEN('Cheque') WHEN(d.metodpag_nfe = '03') THEN('Cartão de Crédito') WHEN(d.metodpag_nfe = '04') THEN('Cartão de Débito') WHEN(d.metodpag_nfe = '05') THEN('Crédito Loja') WHEN(d.metodpag_nfe = '10') THEN('Vale Alimentação') WHEN(d.metodpag_nfe = '11') THEN('Vale Refeição') WHEN(d.metodpag_nfe = '12') THEN('Vale Presente') WHEN(d.metodpag_nfe = '13') THEN('Vale Combustível') WHEN(d.metodpag_nfe = '14') THEN('Boleto Bancário') WHEN(d.metodpag_nfe = '15') THEN('Boleto Bancário') WHEN(d.metodpag_nfe = '16') THEN('Depósito Bancário') WHEN(d.metodpag_nfe = '17') THEN('Pagamento Instantâneo (PIX)') WHEN(d.metodpag_nfe = '18') THEN('Transferência Bancária ou Carteira Digital') WHEN(d.metodpag_nfe = '19') THEN('Programa de fidelidade ou Cashback') WHEN(d.metodpag_nfe = '90') THEN('Sem pagamento') WHEN(d.metodpag_nfe = '99') THEN('Outros') END as metodpag_nfe, SUM(d.vdup) as vdup from nfe_duplicata d where d.pago = true and d.tipo_titulo = 'REC' and d.cancelado = 'F' and d.data_lancamento BETWEEN @data_ini and @data_fim group by d.metodpag_nfe) as AA where vdup > 0";
                    using (var Cmd1 = new NpgsqlCommand(cSQL, Conex1))
                    {
                        // With NpgsqlDbType.Unknown the date strings go to the server untyped, so
                        // PostgreSQL converts them to the type of data_lancamento; a null bound
                        // becomes SQL NULL, so BETWEEN matches nothing.
                        Cmd1.Parameters.Add(new NpgsqlParameter("data_ini", NpgsqlDbType.Unknown) { Value = (object)data_ini ?? DBNull.Value });
                        Cmd1.Parameters.Add(new NpgsqlParameter("data_fim", NpgsqlDbType.Unknown) { Value = (object)data_fim ?? DBNull.Value });
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // Codes "14" and "15" are summed as separate groups, so two
                                    // "Boleto Bancário" entries can appear.
                                    ListSomaFechamento.Add(new ViewModel.pdvfechamento(ds1.GetString(ds1.GetOrdinal("metodpag_nfe")),
                                         ds1.GetDecimal(ds1.GetOrdinal("vdup"))));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectAuxNFe BuscaSomaMetodosPag()", ex.ToString());
                        MessageBox.Show("BuscaSomaMetodosPag()\r\n\r\n" + ex.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                // Returns the totals read before any error, or an empty collection.
                return ListSomaFechamento;
            }
        }
    }
}
