/*
 * Lists pending NFC-e records (model 65, status 'D') in a grid and lets the operator pick one,
 * finalize it as a sale, view its XML, or delete one or all of them. TipoBusca must be called
 * first: it sets the mode in OrcamentoOrCupom, which selects which pdv_tipo rows
 * ListaPendenciasNFCe loads and which context-menu options appear. Rows come from the web service
 * when SharedVariables.apps.VersaoWeb is set, otherwise from PostgreSQL. A chosen row is handed
 * back by writing its id to SharedVariables.apps.id_nfe and setting DialogResult to true. Deletion
 * removes the saved XML file, then TEF log, duplicates, stock movements, items and header, in that
 * order.
 */
using EvreVik.Email;
using EvreVik.sql_Insert;
using EvreVik.Selects;
using EvreVik.ViewModel;
using EvreVik.classWebServiceRestFull;
using Npgsql;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ViewModel;

namespace EvreVik.PDV_Telas
{
    public partial class NFCePendencias : Window
    {
        /// <summary>
        /// Replaced by a new collection on every load, and the grid's ItemsSource is set to that
        /// same instance, so removals from it show after GridNFe.Items.Refresh().
        /// </summary>
        public ObservableCollection<classPDV_Pendencias> ListPendencias { get; set; }

        classWebPDV wPDV = new classWebPDV();
        App app = Application.Current as App;
        ClassUpdate Update = new ClassUpdate();
        EnviaEmailSSL email = new EnviaEmailSSL();
        SelectAuxNFe s_AuxNFe = new SelectAuxNFe();
        InsertEstoque movEstoque = new InsertEstoque();
        classAuxiliarTelas Aux = new classAuxiliarTelas();
        SelectFinanceiro s_Duplicata = new SelectFinanceiro();
        SelectNFeProduto s_NFeProduto = new SelectNFeProduto();

        /// <summary>
        /// Query and menu mode: "V" loads rows with pdv_tipo 'V' and hides the finalize option; any
        /// other value, including this default "C", loads rows with pdv_tipo 'O'.
        /// </summary>
        string OrcamentoOrCupom = "C";

        public NFCePendencias()
        {
            this.InitializeComponent();
            // The shortcut panel starts hidden; the A key (with or without Ctrl) toggles it in
            // Window_PreviewKeyDown.
            Atalhos.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Entry point after construction: stores the mode before loading because
        /// ListaPendenciasNFCe reads OrcamentoOrCupom to choose its query.
        /// </summary>
        public async void TipoBusca(string Tipo)
        {
            OrcamentoOrCupom = Tipo;
            // Assigns the returned collection, which is also ListPendencias, so the Count check
            // below reads the rows just loaded.
            GridNFe.ItemsSource = await ListaPendenciasNFCe(SharedVariables.apps.StrConn);

            if (ListPendencias.Count > 0)
            {
                // Preselecting the first row lets Enter or O return it at once through
                // EscolherSair.
                GridNFe.SelectedIndex = 0;
                GridNFe.Focus();
            }
        }

        /// <summary>
        /// Shared by the delete and view handlers; each one rebuilds it from the selected row
        /// before use, so no value carries over between calls.
        /// </summary>
        string PathMeusDocumentos = "";
       
        private async void Cancela_Nfe(object sender, RoutedEventArgs e)
        {
            var linha = GridNFe.SelectedItem;
            if (linha is classPDV_Pendencias)
            {
                var itemSelecionado = linha as classPDV_Pendencias;

               // Only the confirmed branch does anything; No or closing the box leaves the record
               // untouched.
               MessageBoxResult result = MessageBox.Show("Deseja apagar este cupom? \r\n\r\n Cupom Nº" + itemSelecionado.num_nfce.ToString(), "PRIRORA - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
                switch (result)
                {
                    case MessageBoxResult.Yes:

                        // Month folder name is "<month number> - <pt-BR month name>", upper-cased
                        // below; a March emission gives "3 - março", title-cased to "3 - Março",
                        // then "3 - MARÇO".
                        string Mes = itemSelecionado.data_emissao.Month.ToString() + " - " + CultureInfo.CurrentCulture.TextInfo.ToTitleCase(itemSelecionado.data_emissao.ToString("MMMM", CultureInfo.CreateSpecificCulture("pt-BR")));
                        PathMeusDocumentos = Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                        // Slashes in the CNPJ are replaced because '/' would split the folder
                        // path. The full path is
                        // Documents\ZALLENIX\<CNPJ>\XML_NFC-e\<year>\<month>\.
                        PathMeusDocumentos = PathMeusDocumentos + "\\ZALLENIX\\" + SharedVariables.apps.myCNPJ.Replace("/","-") + "\\XML_NFC-e\\" + itemSelecionado.data_emissao.Year.ToString() + "\\" + Mes.ToUpper() + "\\";

                        try
                        {
                            if (Directory.Exists(PathMeusDocumentos))
                            {
                                // The XML sits in a subfolder named after the recipient, with &
                                // turned into E and / into -, so "A&B/C" looks in folder "AEB-C";
                                // a missing folder or file is skipped and the database cleanup
                                // still runs.
                                if (File.Exists(PathMeusDocumentos + itemSelecionado.dest_razao_social.Replace("&", "E").Replace("/", "-") + "\\" + itemSelecionado.chave + ".xml"))
                                {
                                    File.Delete(PathMeusDocumentos + itemSelecionado.dest_razao_social.Replace("&", "E").Replace("/", "-") + "\\" + itemSelecionado.chave + ".xml");
                                }
                            }

                            //APAGA LOG TEF
                            await s_Duplicata.DeletarLogTef(SharedVariables.apps.StrConn, itemSelecionado.id);

                            //APAGA DUPLICATAS GERADAS
                            await s_Duplicata.DeletarDuplicataNFe(SharedVariables.apps.StrConn, itemSelecionado.id, itemSelecionado.id_destinatario);

                            //APAGA ITEM
                            await s_NFeProduto.ListaNFeProduto(SharedVariables.apps.StrConn, itemSelecionado.id.ToString(), "ID_NFE", 0, "", "");
                            // ListProduto is filled by the ListaNFeProduto call just above, so
                            // that call must precede this loop; each product's stock movement for
                            // this note is reversed by the current PDV user.
                            foreach (classNFeProduto itemNFeCFOP in s_NFeProduto.ListProduto)
                            {
                                await movEstoque.EstornoEstoqueNFeNFCe(SharedVariables.apps.StrConn, itemNFeCFOP.id_prod, itemNFeCFOP.ax_padrao, itemSelecionado.id, SharedVariables.apps.id_user_pdv);

                            }
                            // Items are deleted only after the stock reversal, which works from
                            // the product list loaded before this point.
                            await s_AuxNFe.DeletarTodosItem(SharedVariables.apps.StrConn, itemSelecionado.id);

                            //DELETA NO BANCO DE DADOS
                            if (await Update.ExcSql(SharedVariables.apps.StrConn, "delete from nfe_cabecalho where id ='"+ itemSelecionado.id.ToString() +"'"))
                            {
                                // The row leaves the grid only when the header delete reports
                                // success; otherwise it stays listed even though the steps above
                                // have already run.
                                ListPendencias.Remove(itemSelecionado);
                                GridNFe.Items.Refresh();
                            }

                        }
                        catch (Exception ex)
                        {
                            // Earlier steps are not undone when a later one throws. The error is
                            // e-mailed and shown only when MessagemErrosPostgres returns false,
                            // and the return skips the break.
                            if (!Aux.MessagemErrosPostgres(ex.ToString()))
                            {
                                email.EnviaErro("Tela - NFCePendencias - Cancela_Nfe()", "\r\n\r\n" + ex.ToString());
                                MessageBox.Show(ex.ToString());// Mensagem de erro ao inserir;
                            }
                            return;
                        }
                        break;
                    case MessageBoxResult.No:
                        break;
                }
            }
        }

        /// <summary>
        /// A selected row is required to open the confirmation, yet the loop below processes every
        /// row in ListPendencias, not just the selection.
        /// </summary>
        private async void mnCancelTodasNF_Click(object sender, RoutedEventArgs e)
        {

            var linha = GridNFe.SelectedItem;
            if (linha is classPDV_Pendencias)
            {
                var item = linha as classPDV_Pendencias;

                MessageBoxResult result = MessageBox.Show("Deseja apagar todos esses cupons?", "PRIRORA - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
                switch (result)
                {
                    case MessageBoxResult.Yes:

                        // Runs the same steps as Cancela_Nfe for each row; the try sits inside the
                        // loop, so one failing note is reported and the loop moves on to the next.
                        foreach (classPDV_Pendencias itemSelecionado in ListPendencias)
                        {
                            string Mes = itemSelecionado.data_emissao.Month.ToString() + " - " + CultureInfo.CurrentCulture.TextInfo.ToTitleCase(itemSelecionado.data_emissao.ToString("MMMM", CultureInfo.CreateSpecificCulture("pt-BR")));
                            PathMeusDocumentos = Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                            PathMeusDocumentos = PathMeusDocumentos + "\\ZALLENIX\\" + SharedVariables.apps.myCNPJ.Replace("/", "-") + "\\XML_NFC-e\\" + itemSelecionado.data_emissao.Year.ToString() + "\\" + Mes.ToUpper() + "\\";

                            try
                            {
                                if (Directory.Exists(PathMeusDocumentos))
                                {
                                    string arq = PathMeusDocumentos + itemSelecionado.dest_razao_social.Replace("&", "E").Replace("/", "-") + "\\" + itemSelecionado.chave + ".xml";
                                    if (File.Exists(arq))
                                    {
                                        File.Delete(arq);
                                    }
                                }

                                //APAGA LOG TEF
                                await s_Duplicata.DeletarLogTef(SharedVariables.apps.StrConn, itemSelecionado.id);

                                //APAGA DUPLICATAS GERADAS
                                await s_Duplicata.DeletarDuplicataNFe(SharedVariables.apps.StrConn, itemSelecionado.id, itemSelecionado.id_destinatario);

                                //APAGA ITEM
                                await s_NFeProduto.ListaNFeProduto(SharedVariables.apps.StrConn, itemSelecionado.id.ToString(), "ID_NFE", 0, "", "");
                                // ListProduto is reloaded for each note by the call above, so this
                                // loop only sees the current note's products.
                                foreach (classNFeProduto itemNFeCFOP in s_NFeProduto.ListProduto)
                                {
                                    await movEstoque.EstornoEstoqueNFeNFCe(SharedVariables.apps.StrConn, itemNFeCFOP.id_prod, itemNFeCFOP.ax_padrao, itemSelecionado.id, SharedVariables.apps.id_user_pdv);

                                }
                                await s_AuxNFe.DeletarTodosItem(SharedVariables.apps.StrConn, itemSelecionado.id);

                                //DELETA NO BANCO DE DADOS
                                await Update.ExcSql(SharedVariables.apps.StrConn, "delete from nfe_cabecalho where id ='" + itemSelecionado.id.ToString() + "'");

                            }
                            catch (Exception ex)
                            {
                                if (!Aux.MessagemErrosPostgres(ex.ToString()))
                                {
                                    email.EnviaErro("Tela - NFCePendencias - mnCancelTodasNF_Click()", "\r\n\r\n" + ex.ToString());
                                    MessageBox.Show(ex.ToString());// Mensagem de erro ao inserir;
                                }
                            }
                        }

                        // Clears the grid even if some notes threw above, so failed rows drop out
                        // of view until the next load.
                        ListPendencias.Clear();
                        GridNFe.Items.Refresh();
                        break;
                    case MessageBoxResult.No:
                        break;
                }
            }
        }

        private void mnVisualizarXML_Click(object sender, RoutedEventArgs e)
        {
            var linha = GridNFe.SelectedItem;
            // Needs a selected row; the Tag check below relies on GridNFe_ContextMenuOpening
            // having run for that row.
            if (!(linha is classPDV_Pendencias)) return;

            var qTableNota = linha as classPDV_Pendencias;

            // Cupom sem chave não tem XML
            if (imgMnXML.Tag.Equals("D")) return;

            string Mes = qTableNota.data_emissao.Month.ToString() + " - " + CultureInfo.CurrentCulture.TextInfo.ToTitleCase(qTableNota.data_emissao.ToString("MMMM", CultureInfo.CreateSpecificCulture("pt-BR")));
            PathMeusDocumentos = Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            PathMeusDocumentos = PathMeusDocumentos + "\\ZALLENIX\\" + SharedVariables.apps.myCNPJ.Replace("/", "-") + "\\XML_NFC-e\\" + qTableNota.data_emissao.Year.ToString() + "\\" + Mes.ToUpper() + "\\";

            // Same path scheme as the delete handlers: month folder, then recipient folder with &
            // to E and / to -, then <chave>.xml.
            string arq = PathMeusDocumentos + qTableNota.dest_razao_social.Replace("&", "E").Replace("/", "-") + "\\" + qTableNota.chave + ".xml";
            if (!File.Exists(arq))
            {
                MessageBox.Show("Arquivo não encontrado", "PRIRORA Info", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // The XML file is opened as a file Uri in a modal browser window owned by this
            // window's owner.
            SSL_WebBrowser viewDanfe = new SSL_WebBrowser();
            viewDanfe.Owner = this.Owner;
            viewDanfe.txtAjuda.Visibility = Visibility.Hidden;
            viewDanfe.Browser.Source = new Uri(arq);
            viewDanfe.ShowDialog();
        }

        /// <summary>
        /// Rebuilds the menu state each time it opens: every option starts visible, then mode, key
        /// and permission checks hide or disable some.
        /// </summary>
        private void GridNFe_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            var linha = GridNFe.SelectedItem;
            if (!(linha is classPDV_Pendencias))
            {
                // Without a selected row the whole options panel is hidden, so no menu action can
                // run on a missing item.
                gridOpcNFe.Visibility = Visibility.Hidden;
                return;
            }
            else
            {
                gridOpcNFe.Visibility = Visibility.Visible;
                mnExcluirNF.Visibility = Visibility.Visible;
                mnExcluirTodasNF.Visibility = Visibility.Visible;
                mnFinalizarVenda.Visibility = Visibility.Visible;

                // In "V" mode the rows already have pdv_tipo 'V', so finalizing is not offered.
                if (OrcamentoOrCupom.Equals("V"))
                    mnFinalizarVenda.Visibility = Visibility.Hidden;

                var qTableNota = linha as classPDV_Pendencias;

                if (string.IsNullOrEmpty(qTableNota.chave))
                {
                    // "D" marks a row with an empty chave; mnVisualizarXML_Click reads this Tag
                    // and returns when it is "D".
                    imgMnXML.Tag = "D";
                    mnVisualizarXML.IsEnabled = false;
                }
                else
                {
                    imgMnXML.Tag = "A";
                    mnVisualizarXML.IsEnabled = true;
                }
                
                // Every PDV_EXCL_PROD entry is checked; any one whose permission is false hides
                // both delete options, and with no permission list they stay visible.
                if (app.uPermissaoPDV != null)
                {
                    foreach (PermissaoTelas itemP in app.uPermissaoPDV)
                    {
                        if (itemP.cod_tela.Equals("PDV_EXCL_PROD"))
                        {
                            if (!itemP.permissao)
                            {
                                mnExcluirNF.Visibility = Visibility.Hidden;
                                mnExcluirTodasNF.Visibility = Visibility.Hidden;
                            }

                        }
                    }
                }
            }
        }

        
        private void GridNFe_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            mouse.PreviewMouseWheel(GridNFe, e);
        }

        private void GridNFe_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// Double-click does the same as EscolherSair: the selected id goes to
        /// SharedVariables.apps.id_nfe and ShowDialog returns true to the caller.
        /// </summary>
        private void GridNFe_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var linha = GridNFe.SelectedItem;
            if (!(linha is classPDV_Pendencias)) return;

            var qTableNota = linha as classPDV_Pendencias;
            SharedVariables.apps.id_nfe = qTableNota.id;
            this.DialogResult = true;
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            EscolherSair();
        }

        /// <summary>
        /// Shared by the OK button and the Enter/O keys; with no row selected nothing is set and
        /// the window stays open.
        /// </summary>
        private void EscolherSair()
        {
            var linha = GridNFe.SelectedItem;
            if (!(linha is classPDV_Pendencias)) return;

            var itemSelecionado = linha as classPDV_Pendencias;
            SharedVariables.apps.id_nfe = itemSelecionado.id;
            this.DialogResult = true;
        }

        /// <summary>
        /// Sets pdv_tipo to 'V' on the header, moving the note from the 'O' list to the 'V' list,
        /// then returns its id like EscolherSair.
        /// </summary>
        private async void mnFinalizarVenda_Click(object sender, RoutedEventArgs e)
        {
            var linha = GridNFe.SelectedItem;
            if (linha is classPDV_Pendencias)
            {
                var qTableNota = linha as classPDV_Pendencias;
                var NotaVenda = await Update.ExcSql(SharedVariables.apps.StrConn, "update nfe_cabecalho set pdv_tipo='V' where id ='" + qTableNota.id.ToString() + "'");
                SharedVariables.apps.id_nfe = qTableNota.id;
                this.DialogResult = true;
            }
        }

        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            // ShowDialog returns false and SharedVariables.apps.id_nfe is not touched.
            this.DialogResult = false;
        }

        private async Task<ObservableCollection<classPDV_Pendencias>> ListaPendenciasNFCe(string StrCnn)
        {
            // A new collection is made before either branch, so a failure or empty result still
            // leaves ListPendencias non-null for TipoBusca.
            ListPendencias = new ObservableCollection<classPDV_Pendencias>();

            if (SharedVariables.apps.VersaoWeb)
            {
                // The web branch returns the service's collection directly and never touches the
                // database or its error handling.
                ListPendencias = await wPDV.ListaPendenciasNFCe(OrcamentoOrCupom);
                return ListPendencias;
            }

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    var SQL = "";
                    Conex1.Open();
                    // Both queries differ only in the pdv_tipo filter and keep status 'D', model
                    // '65' and newest id first; the operator name comes from the usuarios join.
                    if (OrcamentoOrCupom.Equals("V"))
                        SQL = "select n.id, n.status, n.num_nfe, n.num_nfce, n.chave_nfe, n.data_emissao, n.id_destinatario, n.dest_cnpj_cpf, n.dest_razao_social, n.pdv_nome_cliente, u.nome as operador, pdv_tipo, tot_vnf, n.nprot, n.xjust, n.cuf " +
                                                "from nfe_cabecalho n, usuarios u " +
                                                "where n.id_usuario = u.id and n.status = 'D' and n.modelo = '65' and pdv_tipo ='V' order by id DESC";
                    else
                        SQL = "select n.id, n.status, n.num_nfe, n.num_nfce, n.chave_nfe, n.data_emissao, n.id_destinatario, n.dest_cnpj_cpf, n.dest_razao_social, n.pdv_nome_cliente, u.nome as operador, pdv_tipo, tot_vnf, n.nprot, n.xjust, n.cuf " +
                                            "from nfe_cabecalho n, usuarios u " +
                                            "where n.id_usuario = u.id and n.status = 'D' and n.modelo = '65' and pdv_tipo ='O' order by id DESC";


                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // Nullable columns default to 0 or "" below, so null fields
                                    // never reach the constructor; id, status, data_emissao,
                                    // operador, tot_vnf and cuf are read without null checks.
                                    uint num_nfe = 0;
                                    uint num_nfce = 0;
                                    int id_destinatario = 0;
                                    string dest_cnpj_cpf = "";
                                    string chave_nfe = "";
                                    string pdv_nome_cliente = "";
                                    string xjust = "";
                                    string nprot = "";
                                    string dest_razao_social = "";


                                    // The number columns are read as int and cast to uint.
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("num_nfe"))) num_nfe = (uint)ds1.GetInt32(ds1.GetOrdinal("num_nfe"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("num_nfce"))) num_nfce = (uint)ds1.GetInt32(ds1.GetOrdinal("num_nfce"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("pdv_nome_cliente"))) pdv_nome_cliente = ds1.GetString(ds1.GetOrdinal("pdv_nome_cliente"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_destinatario"))) id_destinatario = ds1.GetInt32(ds1.GetOrdinal("id_destinatario"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("dest_cnpj_cpf"))) dest_cnpj_cpf = ds1.GetString(ds1.GetOrdinal("dest_cnpj_cpf"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("chave_nfe"))) chave_nfe = ds1.GetString(ds1.GetOrdinal("chave_nfe"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("dest_razao_social"))) dest_razao_social = ds1.GetString(ds1.GetOrdinal("dest_razao_social"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("nprot"))) nprot = ds1.GetString(ds1.GetOrdinal("nprot"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("xjust"))) xjust = ds1.GetString(ds1.GetOrdinal("xjust"));

                                    // The displayed number is num_nfce unless it is 0, in which
                                    // case num_nfe is used: num_nfce null and num_nfe 123 gives
                                    // 123. The boolean argument is true only when status equals
                                    // "C".
                                    ListPendencias.Add(new classPDV_Pendencias(ds1.GetInt32(ds1.GetOrdinal("id")), ds1.GetString(ds1.GetOrdinal("status")),
                                        (num_nfce == 0 ? num_nfe : num_nfce), chave_nfe, ds1.GetDateTime(ds1.GetOrdinal("data_emissao")),
                                        id_destinatario, dest_cnpj_cpf, dest_razao_social, pdv_nome_cliente, ds1.GetString(ds1.GetOrdinal("operador")),
                                        ds1.GetDecimal(ds1.GetOrdinal("tot_vnf")), ds1.GetString(ds1.GetOrdinal("status")).Equals("C") ? true : false, nprot, xjust, ds1.GetInt32(ds1.GetOrdinal("cuf"))));
                                }
                            }
                        }
                    }

                }
                catch (Exception ex)
                {
                    // On a read error the rows added so far are kept and returned; the error is
                    // e-mailed and shown only when MessagemErrosPostgres returns false.
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("Tela - NFCePendencias - ListaPendenciasNFCe()", "\r\n\r\n" + ex.ToString());
                        MessageBox.Show(ex.ToString());// Mensagem de erro ao inserir;
                    }
                }


            }
            return ListPendencias;
        }

        /// <summary>
        /// Uses PreviewKeyDown, so keys marked handled here never reach the focused control: A,
        /// Enter, O, T, Tab, and Up/Down in the grid are taken over by the window.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // CTRL + A
            if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && e.Key == Key.A)
            {
                e.Handled = true;
                if (Atalhos.IsVisible) Atalhos.Visibility = Visibility.Hidden;
                else Atalhos.Visibility = Visibility.Visible;
            }
            else if (e.Key == Key.A)
            {
                e.Handled = true;
                if (Atalhos.IsVisible) Atalhos.Visibility = Visibility.Hidden;
                else Atalhos.Visibility = Visibility.Visible;
            }
            else
            {
                // Enter or O returns the selected row; with no row selected EscolherSair returns
                // and the window stays open.
                if (e.Key == Key.Enter || e.Key == Key.O)
                {
                    e.Handled = true;
                    EscolherSair();
                }

                // Baixo
                if (e.Key == Key.Down && GridNFe.IsFocused)
                {
                    // Stops at the last row instead of wrapping; with two rows and index 1
                    // selected, Down leaves the selection at 1.
                    if (GridNFe.SelectedIndex != GridNFe.Items.Count - 1)
                        GridNFe.SelectedIndex = GridNFe.SelectedIndex + 1;
                    e.Handled = true;
                }
                // Cima
                else if (e.Key == Key.Up && GridNFe.IsFocused)
                {
                    // Stops at the first row; at index 0, Up leaves the selection unchanged.
                    if (GridNFe.SelectedIndex > 0)
                        GridNFe.SelectedIndex = GridNFe.SelectedIndex - 1;

                    e.Handled = true;
                }
                // TAB / T
                else if (e.Key == Key.Tab || e.Key == Key.T || (e.Key == Key.Down && this.GridNFe.IsFocused == false && this.GridNFe.Items.Count > 0))
                {
                    GridNFe.Focus();
                    GridNFe.SelectedIndex = 0;
                    e.Handled = true;
                }
                else if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && (e.Key == Key.S || e.Key == Key.C))
                {
                    // S or C, with or without Ctrl, closes without setting DialogResult, so
                    // ShowDialog returns false as with the cancel button.
                    e.Handled = false;
                    this.Close();
                }
                else if (e.Key == Key.S || e.Key == Key.C)
                {
                    e.Handled = false;
                    this.Close();
                }
            }
        }
    }
}
