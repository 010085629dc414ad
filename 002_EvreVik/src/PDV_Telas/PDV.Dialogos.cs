/*
 * Loads the point-of-sale settings and the issuer's own data, and handles the menu, mouse and
 * window events of the PDV window. It also runs the payment, discount and surcharge dialogs.
 * BuscaMeuCadastro reads the local SQLite settings. When the main database has no "CX" printer for
 * this cash register, it moves the local printer there. It then fills the emi_* issuer fields from
 * the "M" clifor list. The three dialog methods act only while TelaCobanca is visible and read
 * their results back through SharedVariables.apps (DialogValor, metodpag, id_bandeira,
 * taxa_cartao, EhAredondamento). They write to nfe_produtos, nfe_cabecalho and nfe_duplicata, then
 * call CarregaPagamentos, AdjPagamentos or RecalculaTotais so the totals on screen follow the
 * database.
 */
using EvreVik.Custom_Dialog;
using EvreVik.sql_Insert;
using EvreVik.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Control = System.Windows.Controls.Control;
using DataFormats = System.Windows.DataFormats;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using TextBox = System.Windows.Controls.TextBox;
using Timer = System.Windows.Forms.Timer;
using Microsoft.Data.Sqlite;
using System.Data.Common;
using Muxx.Lib.ValueObjects;
using ViewModel;
using Muxx.Lib.ValueObjects.Enums;

namespace EvreVik.PDV_Telas
{
    /// <summary>
    ///     Interação lógica para PDV.xaml
    /// </summary>
    public partial class PDV : Window
    {

        #region Usuários e Config.

        /// <summary>
        /// Returns true as soon as the first clifor record has been copied into the emi_* fields.
        /// Returns false when the list is empty or when a required nature of operation is missing.
        /// </summary>
        private async Task<bool> BuscaMeuCadastro()
        {
            // Stays empty when there are no rows or tipo_bobina is NULL, so the printer insert
            // below then writes '' as tipo_papel.
            string TipoPapel = "";

            using (var db = new SqliteConnection("Data Source=" + app.SqliteConx))
            {
                db.Open();
                using var command = new SqliteCommand("SELECT impressora_pdv, pdv_modo, tipo_bobina " +
                                                       "FROM ConfigGerais where preferencial='S'", db);

                using SqliteDataReader reader = command.ExecuteReader();
                // Each row first resets impressora_pdv and pdv_modo to their defaults, so with
                // several preferred rows the last row wins. With no rows, pdv_modo keeps whatever
                // value it had before.
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        SharedVariables.apps.impressora_pdv = "";

                        pdv_modo = "pdv+caixa";

                        if (!reader.IsDBNull(0)) SharedVariables.apps.impressora_pdv = reader.GetString(0);

                        if (!reader.IsDBNull(1)) pdv_modo = reader.GetString(1);

                        // tipo_bobina is read as an integer and kept as text only to be
                        // concatenated into the insert below.
                        if (!reader.IsDBNull(2)) TipoPapel = reader.GetInt32(2).ToString();
                    }
                }
                db.Close();
            }

            // Only the exact value "caixa" shows the charge panel here. "pdv+caixa" does not.
            if (pdv_modo.Equals("caixa")) TelaCobanca.Visibility = Visibility.Visible;

            // Fills sImpressora.ListImpressoras for this cash register, which the "CX" check on
            // the next statement depends on.
            await sImpressora.BuscaImpressoras(SharedVariables.apps.StrConn, idDoCaixa);

            // The local printer is moved into pdv_impressora only when no printer with local "CX"
            // exists and SQLite held a name. Single quotes in the name are doubled to keep the SQL
            // literal intact.
            if (sImpressora.ListImpressoras.Where(x => x.local_impressora.Equals("CX")).Count() == 0 && !string.IsNullOrEmpty(SharedVariables.apps.impressora_pdv))
            {
                //coloca impressora sqlite no banco principal
                string SQL = "insert into pdv_impressora (id_caixa, nome_impressora, local_impressora, tipo_papel) values ('" + idDoCaixa.ToString() + "','" + SharedVariables.apps.impressora_pdv.Replace("'", "''") + "','CX','" + TipoPapel + "');";

                // The list is reloaded after the insert so the new CX row is picked up by the loop
                // below. The SQLite value is then blanked, so the next call finds nothing to move.
                await Update.ExcSql(SharedVariables.apps.StrConn, SQL);
                await sImpressora.BuscaImpressoras(SharedVariables.apps.StrConn, idDoCaixa);
                //limpa do sqlite
                cr.Exec_SQLite("update ConfigGerais set impressora_pdv = '' where preferencial='S';");
            }

            if (sImpressora.ListImpressoras != null)
            {
                // If several printers are marked "CX", the last one in the list becomes
                // impressora_pdv. With none, the value read from SQLite stays.
                foreach (ClassImpressorasPDV c in sImpressora.ListImpressoras.Where(x => x.local_impressora.Equals("CX"))) SharedVariables.apps.impressora_pdv = c.nome_impressora;
                // With a loaded printer list, DefinirImpressora runs only when at least one cash
                // register name exists. With a null list, it always runs.
                if (s_pdv.ListNomeCaixas.Count > 0) DefinirImpressora();
            }
            else
            {
                DefinirImpressora();
            }

            

            // Loads the clifor list with type "M", the same tag passed to the registration window
            // below.
            await sClifor.ListaClifor(SharedVariables.apps.StrConn, "M", "SEM_BUSCA", "");
            // Only the first record is ever used, because every path through the loop body
            // returns.
            foreach (classListClifor item in sClifor.ListClifor)
            {
                #region Verifica se tem Natureza de Operacao
                // The nature-of-operation check is skipped when TipoVersao is "L" or ModoLite is
                // set.
                if (!SharedVariables.apps.TipoVersao.Equals("L") && !ModoLite) { 
                    if (string.IsNullOrEmpty(item.nat_operacao))
                    {
                        MessageBox.Show("Para usar o Frente de Caixa você precisa antes cadastra uma Natureza de Operação. " +
                            "Cadastre a Natureza da Operação em Meu cadastro e tente novamente.", "SSL - Info",
                            MessageBoxButton.OK, MessageBoxImage.Asterisk);

                        // Opens the registration window on its second tab with the
                        // nature-of-operation field focused. The method returns false whether that
                        // window is saved or cancelled, so no emi_* field is filled on this call.
                        cad_clifor MeuCadastro = new()
                        {
                            Owner = Owner
                        };
                        MeuCadastro._myTag("M");
                        MeuCadastro.Width = 570;
                        MeuCadastro.myCadCifor.Title = "Meu Cadastro";
                        MeuCadastro.ResizeMode = ResizeMode.NoResize;
                        MeuCadastro.HabilitaEdicao();
                        MeuCadastro.TabCadastros.SelectedIndex = 1;
                        MeuCadastro.edtNatOperacao.Focus();
                        MeuCadastro.edtNatOperacao.SelectAll();
                        if (MeuCadastro.ShowDialog() == true)
                        {
                            return false;
                        }
                        return false;
                    }
                }
                #endregion

                // For a quote ("O"), the suffix is appended only if it is not already there, so
                // repeated calls do not stack it. Any other operation takes the name from the
                // record with the suffix removed.
                if (TipoOperacao.Equals("O"))
                {
                    if (!NomeFantasia.Text.Contains("Orçamento")) NomeFantasia.Text += " - Orçamento";
                }
                else
                {
                    NomeFantasia.Text = item.nomefantasia.Replace(" - Orçamento", "");
                }
                cuf = item.uf_ibge;
                modelo = (int)classModeloDanfe.Modelo.DANFE_NFCe;
                data_emissao = DateTime.Now;
                data_saida = DateTime.Now;
                // Punctuation is stripped so only digits remain, e.g. "12.345.678/0001-90" becomes
                // "12345678000190".
                emi_cnpj = item.cnpj_cpf.Replace(".", "").Replace("-", "").Replace("/", "");
                emi_xnome = item.razaosocial;
                emi_xfantasia = item.nomefantasia;
                emi_logradouro = item.logradouro;
                // An empty numero leaves emi_num at its previous value.
                if (!item.numero.Equals("")) emi_num = item.numero;
                emi_bairro = item.bairro;
                emi_ibge = item.codcidade;
                emi_cidade = item.cidade;
                emi_uf = item.uf;
                emi_cep = item.cep;
                emi_idpais = (int)classCodPaisBacen.Pais.Brasil;

                emi_xpais = "BRASIL";
                emi_ie = item.inscricao_ci;
                emi_im = item.inscricao_municipal;
                emi_crt = item.crt;
                emi_cnae = item.ramoatividade;
                emi_complemento = item.complemento;
                CFOP = item.cfop;
                natOP = item.nat_operacao;

                // Only the first phone is used. The area code is joined to the number without dots
                // or dashes, e.g. "11" and "9876-5432" give "1198765432".
                await s_Fone.ListaFone(StrCnn, item.id_clifor, -1);
                foreach (global::ViewModel.classFone f in s_Fone.ListFone)
                {
                    emi_fone = f.ddd + f.numerofone.Replace(".", "").Replace("-", "");
                    break;
                }

                // Only the first e-mail is looked at. If its email_nfe flag is false, the loop
                // stops and emi_email keeps its previous value.
                await s_Email.ListaEmail(StrCnn, item.id_clifor);
                foreach (global::ViewModel.classEmail f in s_Email.ListEmail)
                {
                    if (!f.email_nfe) break;
                    emi_email = f.email;
                    break;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// After the printer settings window is accepted, the regional config list is replaced by
        /// an empty collection. Printers and regional settings are then reloaded.
        /// </summary>
        private async void nmConfigImpre_Click(object sender, RoutedEventArgs e)
        {
            ConfigImpressoraPDV windows = new(idDoCaixa)
            {
                Owner = Owner
            };
            if (windows.ShowDialog() == true)
            {
                appr.ListConfigSQLite = new ObservableCollection<global::ViewModel.ListConfigRegionais>();
                await sImpressora.BuscaImpressoras(SharedVariables.apps.StrConn, idDoCaixa);
                cr.BuscaConfigRegionais();
            }

        }

        #endregion


        #region MouseUp

        private void edtDescProd_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            edtDescProd.SelectAll();
            edtDescProd.Focus();
        }

        /// <summary>
        /// Opens the clicked grid's own context menu at the grid. If the sender is not a Grid or
        /// has no ContextMenu, the resulting exception is swallowed and nothing opens.
        /// </summary>
        private void Grid_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Grid obj = sender as Grid;
                var menu = obj.ContextMenu;
                menu.PlacementTarget = obj;
                menu.IsOpen = true;
            }
            catch (Exception) { }
        }

        /// <summary>
        /// When the mode window is accepted, the local pdv_modo is refreshed from
        /// SharedVariables.apps.pdv_modo. FecharSair and BuscaMeuCadastro read this value.
        /// </summary>
        private void nmConfigModTrab_Click(object sender, RoutedEventArgs e)
        {
            pdv_trab_modo windows = new()
            {
                Owner = Owner
            };
            if (windows.ShowDialog() == true)
            {
                pdv_modo = SharedVariables.apps.pdv_modo;
            }
        }
        #endregion

        private void edtDescProd_GotFocus(object sender, RoutedEventArgs e)
        {
            (sender as TextBox).SelectAll();
        }

        /// <summary>
        /// Collapses the side menu by setting its width to 0. Fields are cleared only when
        /// PendenciasNFCe reports no pending NFC-e. The two handlers below do the same.
        /// </summary>
        private async void Grid_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            GridMenuLateral.Width = 0;
            int Count = await s_AuxNFe.PendenciasNFCe(SharedVariables.apps.StrConn);
            if (Count == 0) LimpaCampos();
        }

        private async void Grid_MouseUp_2(object sender, MouseButtonEventArgs e)
        {
            GridMenuLateral.Width = 0;
            int Count = await s_AuxNFe.PendenciasNFCe(SharedVariables.apps.StrConn);
            if (Count == 0) LimpaCampos();
        }

        /// <summary>
        /// After the same menu and pending check, the barcode field is selected and focused for the
        /// next scan.
        /// </summary>
        private async void edtBarra_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            GridMenuLateral.Width = 0;
            int Count = await s_AuxNFe.PendenciasNFCe(SharedVariables.apps.StrConn);
            if (Count == 0) LimpaCampos();
            edtBarra.SelectAll();
            edtBarra.Focus();
        }

        #region Eventos de Form

        private void nmSair_Click(object sender, RoutedEventArgs e)
        {
            FecharSair();
        }

        /// <summary>
        /// Adds a warning when the mode contains "caixa" and imgArtFecha.Tag is "F". The mode is
        /// shown in upper case with "+" turned into "/", e.g. "pdv+caixa" becomes "PDV/CAIXA".
        /// Anything but Yes keeps the window open.
        /// </summary>
        private void FecharSair()
        {
            string AddMSg = "";
            if (pdv_modo.Contains("caixa") && imgArtFecha.Tag.Equals("F")) AddMSg = " O Caixa ainda está Aberto!!";
            if (MessageBox.Show("Deseja realmente fechar o " + pdv_modo.ToUpper().Replace("+", "/") + "?" + AddMSg, "SSL - Info",
                MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) return;

            Close();
        }

        /// <summary>
        /// Does not minimize; it turns the window into a normal bordered window. nmMax turns it
        /// back into a borderless maximized window.
        /// </summary>
        private void nmMin_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Normal;
            WindowStyle = WindowStyle.SingleBorderWindow;
        }

        private void nmMax_Click(object sender, RoutedEventArgs e)
        {
            WindowStyle = WindowStyle.None;
            WindowState = WindowState.Maximized;
        }

        /// <summary>
        /// Makes bordaImage square by copying its rendered width into its height. Errors are passed
        /// to email.EnviaErro.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                bordaImage.Height = bordaImage.ActualWidth;
            }
            catch (Exception ex)
            {
                email.EnviaErro("Window_Loaded", ex.ToString());
            }
        }

        /// <summary>
        /// When the window is bordered, any change other than to Minimized puts it back into
        /// borderless maximized mode. Setting WindowState inside this handler raises StateChanged
        /// again, but WindowStyle is None at each of those moments, so the outer check stops the
        /// recursion.
        /// </summary>
        private void Window_StateChanged(object sender, EventArgs e)
        {
            try
            {
                if (WindowStyle == WindowStyle.SingleBorderWindow)
                    switch (WindowState)
                    {
                        case WindowState.Minimized:
                            WindowState = WindowState.Minimized;
                            break;
                        default:
                            if (WindowState != WindowState.Maximized || WindowState == WindowState.Maximized)
                            {
                                WindowStyle = WindowStyle.None;
                                WindowState = WindowState.Normal;
                                WindowStyle = WindowStyle.SingleBorderWindow;

                                WindowStyle = WindowStyle.None;
                                WindowState = WindowState.Maximized;
                            }
                            break;
                    }
            }
            catch (Exception) { }

        }


        /// <summary>
        /// metodpag is a two-character method code and desc_metodo its description. IdsDescAvista
        /// records which products got the cash discount during this call, so a cancelled dialog
        /// undoes only those.
        /// </summary>
        private async void DialogoPagamento(string metodpag, string desc_metodo)
        {
            int id_dup = 0;
            List<string> IdsDescAvista = new();

            if (TelaCobanca.IsVisible)
            {
                // The card brand and fee are cleared before the dialog, so values from an earlier
                // payment cannot trigger the fee entry or the fee deletion below.
                SharedVariables.apps.id_bandeira = 0;
                SharedVariables.apps.taxa_cartao = 0;
                EntradaValores windows = new()
                {
                    Owner = Owner
                };
                windows.Title = "Valor do Pagamento (" + desc_metodo + ")";
                // The dialog opens pre-filled with the remaining amount shown in edtFaltante.
                windows.edtValor.Value = Aux.ConverterParaDecimal(edtFaltante.Text);

                // Code "19" shows a cashback layout with the current balance.
                if (metodpag.Equals("19"))
                {
                    windows.Title = "Cashback";
                    windows.Icon.Source = new BitmapImage(new Uri("/Icons;component/Imagens_128x128/wallet_icon128x128.png", UriKind.RelativeOrAbsolute));
                    windows.txtEntrada.Text = "Saldo Atual " + string.Format("{0:C2}", SharedVariables.apps.ValorCashBack) + " Informe o valor que deseja usar...";
                    windows.Height = 200;
                }
                else
                {
                    // Code "99" shows a method selector. The chosen method is read back from
                    // SharedVariables.apps.metodpag after the dialog closes.
                    if (metodpag.Equals("99"))
                    {
                        windows.GridMetodo.Visibility = Visibility.Visible;
                        windows.Height = 215;
                    }
                    else
                    {
                        // For "03" and "04", each TEF config whose status is false makes the
                        // dialog show the card-brand list.
                        if (metodpag.Equals("03") || metodpag.Equals("04"))
                        {
                            foreach (ClassDadosTef c in sDadosTef.ListDadosTef)
                            {
                                if (!c.status)
                                {
                                    windows.Icon.Source = new BitmapImage(new Uri("/Icons;component/Imagens_128x128/operadora_cartao128.png", UriKind.RelativeOrAbsolute));
                                    windows.BuscaBandeiras();
                                }

                            }
                        }
                        else
                        {
                            // Any description containing "PIX" shows the bank selection.
                            if (desc_metodo.Contains("PIX"))
                            {
                                windows.gridBancoPix.Visibility = Visibility.Visible;
                                windows.VerificaPix();
                            }

                        }
                    }
                }

                // For "01" and "17", the cash discount is applied before the dialog opens, so the
                // remaining amount already reflects it. prc_desc_avista is used as a fraction,
                // e.g. valor_total 50 and 0.05 give vdesc 2.50. Only products with vdesc 0
                // qualify, so reopening the dialog does not stack the discount.
                if (metodpag.Equals("01") || metodpag.Equals("17"))
                {
                    if (s_NFeProduto.ListProduto != null && !RecebendoCrediario)
                    {
                        foreach (classNFeProduto c in s_NFeProduto.ListProduto.Where(x => (x.prc_desc_avista > 0) && (x.vdesc == 0)))
                        {
                            decimal vdesc = c.valor_total * c.prc_desc_avista;
                            // The in-memory vdesc and the undo list change only when the database
                            // update succeeds.
                            if(await Update.ExcSql(SharedVariables.apps.StrConn, "update nfe_produtos set vdesc=vdesc+'" + Aux.ConverterParaNumeric(vdesc.ToString()) + "' where id = '" + c.id.ToString() + "'")) { c.vdesc += vdesc; IdsDescAvista.Add(c.id.ToString()); }
                        }

                        // The header is stored with the sum of the product discounts, while the
                        // in-memory header copies edtDescTotal. Every header in the list updates
                        // the same id_nfe row.
                        decimal DescTotal = s_NFeProduto.ListProduto.Sum(x => x.vdesc);

                        foreach (classNFeCabecalho c in sNfeCab.ListNFeCab)
                        {
                            c.tot_vdesc =  Aux.ConverterParaDecimal(edtDescTotal.Text);
                            await Update.ExcSql(SharedVariables.apps.StrConn, "update nfe_cabecalho set tot_vdesc='" + Aux.ReplaceVirgula(DescTotal.ToString()) + "' where id ='" + id_nfe.ToString() + "'");
                        }

                        // Reloads payments so the screen shows the new remaining amount.
                        // AllowUIToUpdate lets the window repaint before the modal dialog opens.
                        await CarregaPagamentos();
                    }

                    AllowUIToUpdate();
                }

                windows.Topmost = true;
                if (windows.ShowDialog() == true)
                {
                    if (metodpag.Equals("99"))
                    {
                        // The selector value starts with the code and carries the description from
                        // index 4. For example, "03 - Credito" gives "03" and "Credito".
                        metodpag = SharedVariables.apps.metodpag.Substring(0, 2).Trim();
                        desc_metodo = SharedVariables.apps.metodpag.Substring(4, SharedVariables.apps.metodpag.Length - 4).Trim();
                    }
                    if(metodpag.Equals("17"))
                    {
                        // Code "17" calls CriaPix with the entered value and bank before the
                        // payment row is inserted.
                        CriaPix(SharedVariables.apps.DialogValor, SharedVariables.apps.id_banco_contas, "Dialogo");
                    }


                    if (!RecebendoCrediario)
                    {
                        // A "REC" entry is stored for the entered value, with the bank code passed
                        // only for "17". When a brand and a fee were chosen, a "PAG" entry for
                        // value times fee follows, e.g. 100 × 0.03 = 3.00.
                        id_dup = await InsertPagamento(metodpag, desc_metodo, SharedVariables.apps.DialogValor, "REC", metodpag.Equals("17") ? SharedVariables.apps.cod_banco: "");
                        if (SharedVariables.apps.id_bandeira > 0 && SharedVariables.apps.taxa_cartao > 0)
                            id_dup = await InsertPagamento(metodpag, desc_metodo, SharedVariables.apps.DialogValor * SharedVariables.apps.taxa_cartao, "PAG", SharedVariables.apps.cod_banco);
                    }
                    else
                    {
                        // While receiving a credit sale, nothing is inserted. The payment goes
                        // only into ListPg with id 0 and today's date, and the grid is refreshed.
                        ListPg.Add(new Pagamentos(0, "", metodpag, desc_metodo, SharedVariables.apps.DialogValor, DateTime.Now.Date, SharedVariables.apps.id_banco_contas));
                        GridPagamentos.Items.Refresh();

                    }
                    // Sets TipoOperacao to "V", so a later BuscaMeuCadastro strips the quote
                    // suffix from the name.
                    TipoOperacao = "V";

                    if (metodpag.Equals("19"))
                    {
                        // For cashback, the header is reloaded and the used amount is deducted
                        // using the buyer's document number.
                        await sNfeCab.ListaNFeCab(StrCnn, "ID", id_nfe.ToString());
                        foreach (classNFeCabecalho xItem in sNfeCab.ListNFeCab)
                        {
                            await DescontaCashbackUsado(xItem.dest_cnpj_cpf);
                        }
                    }

                    // Each active TEF config runs a sale. tpamb 1 selects REDE, any other value
                    // DEMO. "03" sets credit; "04" sets debit paid in one go.
                    if (metodpag.Equals("03") || metodpag.Equals("04"))
                    {
                        foreach (ClassDadosTef c in sDadosTef.ListDadosTef.Where(x => x.status))
                        {
                            if (tpamb == 1) SharedVariables.apps.TEF_OPERACAO = REDE;
                            else SharedVariables.apps.TEF_OPERACAO = DEMO;
                            if (metodpag.Equals("03"))
                            {
                                SharedVariables.apps.TEF_TIPO_DE_CARTAO = CREDITO;
                            }
                            if (metodpag.Equals("04"))
                            {
                                SharedVariables.apps.TEF_TIPO_DE_CARTAO = DEBITO;
                                SharedVariables.apps.TEF_TIPO_FINANCIAMENTO = A_VISTA;
                            }
                            // A failed card transaction undoes the newest payment: the one with
                            // the highest id_dup loses its TEF log and its receivable entry. Then,
                            // if this payment had a card fee, the newest PAG entry of this invoice
                            // is deleted. The on-screen row is removed only if the receivable delete
                            // succeeded, and only that one payment is undone.
                            if (!await sCTef.NewTransacExecute(PWOPER.PWOPER_VENDA, "CONFIG", id_nfe, id_dup))
                            {
                                // Starts at 0, so if ListPg has no positive id_dup, maiorIdDup
                                // stays 0. Then item stays null and the deletes target id 0.
                                int maiorIdDup = 0;
                                foreach (EvreVik.ViewModel.Pagamentos t in ListPg.Where(x => x.id_dup > maiorIdDup))
                                {
                                    maiorIdDup = t.id_dup;
                                }

                                EvreVik.ViewModel.Pagamentos item = null;

                                foreach (EvreVik.ViewModel.Pagamentos t in ListPg.Where(x => x.id_dup == maiorIdDup))
                                {
                                    item = t;
                                }

                                await Update.ExcSql(SharedVariables.apps.StrConn, "delete from pdv_tef_logs where id_duplicata='" + maiorIdDup.ToString() + "'");
                                bool Excluiu = await Update.ExcSql(SharedVariables.apps.StrConn, "delete from nfe_duplicata where id='" + maiorIdDup.ToString() + "'");
                                if (Excluiu)
                                {
                                    if (SharedVariables.apps.id_bandeira > 0 && SharedVariables.apps.taxa_cartao > 0)
                                        await Update.ExcSql(SharedVariables.apps.StrConn, "DELETE FROM nfe_duplicata WHERE id = (SELECT MAX(id) FROM nfe_duplicata where id_nf='" + id_nfe.ToString() + "' and tipo_titulo = 'PAG')");
                                    if (item == null) break;
                                    ListPg.Remove(item);
                                    break;
                                }
                                else
                                {
                                    // When the receivable delete fails, the loop moves on to the
                                    // next active TEF config, which runs another sale attempt.
                                    item = null;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // On cancel, the cash discount is subtracted again only from products listed
                    // in IdsDescAvista, using the same computed amount, and the header total is
                    // recomputed.
                    if (metodpag.Equals("01") || metodpag.Equals("17"))
                    {
                        if (s_NFeProduto.ListProduto != null && !RecebendoCrediario)
                        {
                            foreach (classNFeProduto c in s_NFeProduto.ListProduto.Where(x => (x.prc_desc_avista > 0) && IdsDescAvista.Contains(x.id.ToString())))
                            {
                                decimal vdesc = c.valor_total * c.prc_desc_avista;
                                if(await Update.ExcSql(SharedVariables.apps.StrConn, "update nfe_produtos set vdesc=vdesc-'" + Aux.ConverterParaNumeric(vdesc.ToString()) + "' where id = '" + c.id.ToString() + "'")) c.vdesc -= vdesc;
                            }

                            decimal DescTotal = s_NFeProduto.ListProduto.Sum(x => x.vdesc);

                            foreach (classNFeCabecalho c in sNfeCab.ListNFeCab)
                            {
                                c.tot_vdesc = Aux.ConverterParaDecimal(edtDescTotal.Text);
                                await Update.ExcSql(SharedVariables.apps.StrConn, "update nfe_cabecalho set tot_vdesc='" + Aux.ReplaceVirgula(DescTotal.ToString()) + "' where id ='" + id_nfe.ToString() + "'");
                            }

                            await CarregaPagamentos();
                        }

                        AllowUIToUpdate();
                    }
                }

                // AdjPagamentos runs whether the dialog was accepted or cancelled.
                await AdjPagamentos();

            }
        }


        /// <summary>
        /// ValorAtual is total plus surcharge minus the current discount, e.g. 200 + 0 − 10 = 190.
        /// It is handed to the dialog. EhAredondamento is reset first, so only this dialog can set
        /// rounding mode.
        /// </summary>
        private async void DialogoDesconto()
        {
            SharedVariables.apps.EhAredondamento = false;
            decimal ValorAtual = Aux.ConverterParaDecimal(edtTotalFinal.Text) + Aux.ConverterParaDecimal(edtAcrecimo.Text) -
                                 Aux.ConverterParaDecimal(edtDescTotal.Text);
            if (TelaCobanca.IsVisible)
            {
                DialogoDescontoAcrecimo windows =
                    new DialogoDescontoAcrecimo(ValorAtual)
                    {
                        Owner = Owner
                    };
                windows.Title = "Aplicar Desconto";
                windows.txtEntrada.Text = "Informe a porcentagem % do desconto.";
                windows.Topmost = true;
                if (windows.ShowDialog() == true)
                {
                    bool AredondouParaMais = false;
                    decimal DifSomar,Desconto;
                    DifSomar = Desconto = 0;
                    string ValorAnterior = edtDescTotal.Text;
                    // In rounding mode, DialogValor is the target final amount, not a percentage.
                    if (SharedVariables.apps.EhAredondamento)
                    {
                       
                        // A target below the total becomes a discount of total + surcharge −
                        // target. For example, 103.40 with target 100 gives 3.40, about 3.29%.
                        // This is checked against max_desc_venda as a percentage, and the previous
                        // text is restored when it is exceeded.
                        if (SharedVariables.apps.DialogValor < Aux.ConverterParaDecimal(edtTotalFinal.Text))
                        {
                            edtDescTotal.Text = string.Format("{0:C2}",
                                Aux.ConverterParaDecimal(edtTotalFinal.Text) + Aux.ConverterParaDecimal(edtAcrecimo.Text) -
                                SharedVariables.apps.DialogValor);

                            decimal prcDesc, VlrMax;
                            prcDesc = Aux.ConverterParaDecimal(edtDescTotal.Text) * 100 / Aux.ConverterParaDecimal(edtTotalFinal.Text);
                            
                            // Maximum discount in money, e.g. total 103.40 with max_desc_venda 10
                            // gives 10.34. It is used only in the message.
                            VlrMax= Aux.ConverterParaDecimal(edtTotalFinal.Text) *
                                    (max_desc_venda / 100);

                            if (prcDesc > max_desc_venda)
                            {
                                MessageBox.Show(
                                    "O valor de desconto aplicado é maior que o permitido! O desconto máximo para essa vende é de " +
                                    string.Format(cultura, "{0:C2}",
                                        VlrMax),
                                    "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                edtDescTotal.Text = string.Format(cultura, "{0:C2}", Aux.ConverterParaDecimal(ValorAnterior));
                            }
                        }
                        else
                        {
                            // A target at or above the total means rounding up. The discount is
                            // cleared and DifSomar holds the amount to add, e.g. target 100 on
                            // 98.50 gives 1.50.
                            AredondouParaMais = true;
                            DifSomar = SharedVariables.apps.DialogValor - (Aux.ConverterParaDecimal(edtTotalFinal.Text) + Aux.ConverterParaDecimal(edtAcrecimo.Text));
                            edtDescTotal.Text = string.Format("{0:C2}", 0);
                        }
                    }
                    else
                    {

                        // In percentage mode, DialogValor is a percent, e.g. 200 with 5 gives
                        // 10.00. The limit is compared with the entered percent directly.
                        Desconto = (Aux.ConverterParaDecimal(edtTotalFinal.Text) + Aux.ConverterParaDecimal(edtAcrecimo.Text)) * (SharedVariables.apps.DialogValor / 100);
                        edtDescTotal.Text = string.Format("{0:C2}", Desconto);
                        decimal VlrMax = Aux.ConverterParaDecimal(edtTotalFinal.Text) *
                                         (max_desc_venda / 100);
                        if (SharedVariables.apps.DialogValor > max_desc_venda)
                        {
                            MessageBox.Show(
                            "O valor de desconto aplicado é maior que o permitido! O desconto máximo para essa vende é de " +
                            string.Format(cultura, "{0:C2}",
                                VlrMax),
                            "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            edtDescTotal.Text = string.Format(cultura, "{0:C2}", Aux.ConverterParaDecimal(ValorAnterior));
                        }
                    }
                    // The field's discount becomes a percentage of edtTotalFinal and is spread
                    // over every product. It replaces, rather than adds to, any earlier vdesc,
                    // including the cash discount.
                    if (Aux.ConverterParaDecimal(edtDescTotal.Text) > 0)
                    {
                        decimal prctDesc = Aux.ConverterParaDecimal(edtDescTotal.Text) * 100 / Aux.ConverterParaDecimal(edtTotalFinal.Text);
                        if (s_NFeProduto.ListProduto != null && !RecebendoCrediario)
                        {
                            foreach (var c in s_NFeProduto.ListProduto)
                            {

                                decimal vdesc = c.valor_total * prctDesc / 100;
                                if(await Update.ExcSql(SharedVariables.apps.StrConn, "update nfe_produtos set vdesc='" +
                                                                  Aux.ConverterParaNumeric(vdesc.ToString()) +
                                                                  "' where id = '" + c.id.ToString() + "'")) c.vdesc = vdesc;
                            }
                        }
                    }
                    else
                    {
                        // A zero or cleared discount sets every product's vdesc to 0, both in the
                        // database and in memory.
                        if (s_NFeProduto.ListProduto != null && !RecebendoCrediario)
                        {
                            foreach (var c in s_NFeProduto.ListProduto)
                            {
                               
                                decimal vdesc = 0;
                                if(await Update.ExcSql(SharedVariables.apps.StrConn, "update nfe_produtos set vdesc='" +
                                                                     Aux.ConverterParaNumeric(vdesc.ToString()) +
                                                                     "' where id = '" + c.id.ToString() + "'")) c.vdesc = vdesc;
                            }
                        }
                    }

                    if (!RecebendoCrediario)
                    {
                        // Desconto is non-zero only in percentage mode. The loop below then writes
                        // the value from edtDescTotal to the same header row.
                        await Update.ExcSql(SharedVariables.apps.StrConn, "update nfe_cabecalho set tot_vdesc='" + Aux.ReplaceVirgula(Desconto.ToString()) + "' where id = '" + id_nfe.ToString() + "';");

                        // Rounding up splits DifSomar evenly per item and then per unit. For
                        // example, 1.50 over 3 items gives 0.50 per item, and with qtd 2 the
                        // val_unit rises by 0.25. valor_total becomes unit × qty − vdesc.
                        if(AredondouParaMais && DifSomar > 0)
                        {
                            int QtdItens = s_NFeProduto.ListProduto.Count();
                            DifSomar = DifSomar / QtdItens;
                            foreach (var xItem in s_NFeProduto.ListProduto)
                            {
                                xItem.val_unit = xItem.val_unit + (DifSomar / xItem.qtd);
                                decimal TotalSemDesconto = xItem.val_unit * xItem.qtd;
                                xItem.valor_total = TotalSemDesconto - xItem.vdesc;

                                // For ICMS CST "60", vbc is written as 0 instead of the
                                // pre-discount total.
                                if (xItem.icms_cst.Equals("60")) TotalSemDesconto = 0;

                                string TotSemDEsc, val_unit, valor_total;

                                TotSemDEsc = Aux.ConverterParaNumeric(TotalSemDesconto.ToString());
                                val_unit = Aux.ConverterParaNumeric(xItem.val_unit.ToString());
                                valor_total = Aux.ConverterParaNumeric(xItem.valor_total.ToString());

                                await Update.ExcSql(SharedVariables.apps.StrConn, "update nfe_produtos set val_unit='" + val_unit + "', valor_total='" + valor_total + "', vbc='" + TotSemDEsc + "' where id = '" + xItem.id.ToString() + "'");


                            }
                        }


                        foreach (classNFeCabecalho c in sNfeCab.ListNFeCab)
                        {
                            c.tot_vdesc = Aux.ConverterParaDecimal(edtDescTotal.Text);
                            await Update.ExcSql(SharedVariables.apps.StrConn, "update nfe_cabecalho set tot_vdesc='" +
                                                              Aux.ReplaceVirgula(c.tot_vdesc.ToString()) +
                                                              "' where id ='" + id_nfe.ToString() + "'");
                        }
                    }
                }

                // Setting SelectedIndex to −1 and then 0 forces a selection change even when the
                // first row was already selected.
                GridProduto.Items.Refresh();
                GridProduto.SelectedIndex = -1;
                GridProduto.SelectedIndex = 0;
                edtDescTotal.Focus();

                // Payments are reloaded, then adjusted, and totals are recomputed in that order,
                // after either result of the dialog.
                await CarregaPagamentos();
                await AdjPagamentos();
                await RecalculaTotais();
            }
        }

        /// <summary>
        /// The surcharge is a percentage of edtTotalFinal, e.g. 200 with 2 gives 4.00. It is only
        /// written to edtAcrecimo, not to the database. AdjPagamentos runs even when the dialog is
        /// cancelled.
        /// </summary>
        private async void DialogoAcrecimo()
        {
            if (TelaCobanca.IsVisible)
            {
                DialogoDescontoAcrecimo windows =
                    new DialogoDescontoAcrecimo(0)
                    {
                        Owner = Owner
                    };
                windows.Title = "Aplicar Acréscimo";
                windows.txtEntrada.Text = "Informe a porcentagem % do acrécimo.";
                windows.Topmost = true;
                if (windows.ShowDialog() == true)
                {
                    decimal acrescimo =
                        Aux.ConverterParaDecimal(edtTotalFinal.Text) * (SharedVariables.apps.DialogValor / 100);

                    edtAcrecimo.Text = string.Format("{0:C2}", acrescimo);
                }
                await AdjPagamentos();
            }
        }
        #endregion

    }
}
