using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using EvreVik.NFe;
using EvreVik.PDV_Telas.ClassesAux;
using EvreVik.Selects;
using EvreVik.sql_Insert;
using EvreVik.ViewModel;
using Microsoft.Win32;
using Npgsql;
using NpgsqlTypes;
using SharedVariables;
using ViewModel;
using Excel = ClosedXML.Excel;
using SelectPDV = EvreVik.Selects.SelectsPDV;

namespace EvreVik.PDV_Telas
{
    /// <summary>
    /// Interaction logic for BuscaNotaNFCe.xaml
    /// </summary>

    public partial class BuscaNotaNFCe : Window
    {
        /// <summary>
        /// Builds the cancellation event XML; the coupon cancel handler is its only user in this
        /// window.
        /// </summary>
        CriaXML c_XML = new CriaXML();
        /// <summary>
        /// Loads a coupon's payment rows when a single sold item is cancelled.
        /// </summary>
        SelectPDV sPdv = new SelectPDV();
        ClassUpdate sql = new ClassUpdate();
        AddProdNFe add_prod = new AddProdNFe();
        EnvioDeEvento env = new EnvioDeEvento();
        /// <summary>
        /// Its ListNFCeCab feeds both the coupon grid and the coupon spreadsheet, so the export
        /// always reflects the last completed search rather than anything filtered on screen.
        /// </summary>
        SelectNotaNFCe sNFCe = new SelectNotaNFCe();
        SelectProduto sProduto = new SelectProduto();
        InsertCabNFCe insertCab = new InsertCabNFCe();
        InsertEstoque movEstoque = new InsertEstoque();
        global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();
        SelectAuxDiversos AuxDiv = new SelectAuxDiversos();
        /// <summary>
        /// Shared list of coupon lines. Each ListaNFeProduto call replaces ListProduto, and the
        /// detail grid, the product export, the stock reversal and note creation all read it, so
        /// the most recent load decides what each of them sees.
        /// </summary>
        SelectNFeProduto sNfeProduto = new SelectNFeProduto();
        SelectConfigGerais sConfig = new SelectConfigGerais();
        /// <summary>
        /// Captured once at construction and used only to title-case text in the two spreadsheets.
        /// </summary>
        CultureInfo cultureInfo = Thread.CurrentThread.CurrentCulture;
        SelectImpressorasPDV sImpressora = new SelectImpressorasPDV();
        /// <summary>
        /// The exchange list is kept on the App object so the marks outlive this window.
        /// </summary>
        App app = Application.Current as App;
        /// <summary>
        /// A new timer is created each time a detail row opens; its tick stops it, so each one
        /// fires once.
        /// </summary>
        DispatcherTimer dispatcherTimer;

        /// <summary>
        /// tpamb stays 2 until Inicializa's configuration query finishes, and it is passed to the
        /// event sender. idDoCaixa selects this register's printers, and together with id_controle
        /// it is written into the cash-out record of an item cancellation.
        /// </summary>
        int tpamb = 2, idDoCaixa = 0, id_controle = 0;

        /// <summary>
        /// Dates of the last search with slashes turned into dots, so a short date shaped
        /// dd/MM/yyyy becomes dd.MM.yyyy; the period product view reuses them so it covers the same
        /// range as the grid.
        /// </summary>
        string DTINI = "", DTFinal = "";
        /// <summary>
        /// True when the detail grid lists a customer's products over the period; the tick then
        /// makes columns 1 and 8 visible, and false hides them.
        /// </summary>
        bool TodosOsProdutos = false;
        /// <summary>
        /// The one coupon row whose details are open. Each opener hides it before switching to
        /// another row, and while it is null every FindVisualChildren call on it yields nothing.
        /// </summary>
        DataGridRow row = null;

        public BuscaNotaNFCe(int id_caixa, int id_controle)
        {
            InitializeComponent();
            idDoCaixa = id_caixa;
            this.id_controle = id_controle;
            // The handlers are detached so that checking ckAtiva and setting both dates do not
            // each start a search; they are attached again afterwards and a single BuscaInfo runs.
            ckAtiva.Checked -= ckAtiva_Checked;
            cbxDtInicial.SelectedDateChanged -= cbxDtInicial_SelectedDateChanged;
            cbxDatafinal.SelectedDateChanged -= cbxDatafinal_SelectedDateChanged;
            ckAtiva.IsChecked = true;
            // Not awaited, so construction goes on while the configuration loads and tpamb can
            // still be 2 during the first search.
            Inicializa();

            // Number of days in the current month, such as 30, used to build the last day as a
            // day/month/year string like "30/4/<year>" for Aux.ConverterParaData; the first day is
            // always built with "01".
            int UltimoDiaMes = DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month);
            cbxDtInicial.SelectedDate = Aux.ConverterParaData("01/" + DateTime.Now.Month + "/" + DateTime.Now.Year);
            cbxDatafinal.SelectedDate = Aux.ConverterParaData(UltimoDiaMes + "/" + DateTime.Now.Month + "/" + DateTime.Now.Year);
            cbxDtInicial.SelectedDateChanged += cbxDtInicial_SelectedDateChanged;
            cbxDatafinal.SelectedDateChanged += cbxDatafinal_SelectedDateChanged;
            ckAtiva.Checked += ckAtiva_Checked;
            BuscaInfo();

            DataContext = this;

            // Cleared on every opening; the send-to-SEFAZ menu is the only place here that sets it
            // true, just before closing.
            SharedVariables.apps.ConvertReciboParaCupom = false;

            // Marks from an earlier opening are dropped: the user is warned, and a fresh empty
            // list replaces the old one for imgTrocar_MouseLeftButtonUp to fill.
            if (app.ListAuxTrocaMerc != null && app.ListAuxTrocaMerc.Count > 0)
            {
                MessageBox.Show("Remarque os produtos para troca, eles foram desmarcados!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            app.ListAuxTrocaMerc = new List<ClassAuxTrocaMerc>();
        }
        /// <summary>
        /// Reads the system configuration and keeps the tpamb of the last row returned; with no
        /// rows tpamb stays 2. Being async void, no caller can wait for it to finish.
        /// </summary>
        private async void Inicializa()
        {
            await sConfig.BuscaConfigSitema(apps.StrConn);
            foreach (var c in sConfig.ListConfig)
            {
                tpamb = c.tpamb;
            }
        }
        
        /// <summary>
        /// Reloads the coupon list from the two date pickers, the search text and the cancelled
        /// check box. DTINI and DTFinal are stored in fields because the period product view reuses
        /// them. Any exception is swallowed, and the grid then keeps its previous contents.
        /// </summary>
        private async void BuscaInfo()
        {
            try
            {
                // With either picker empty the whole current month is searched, from the 1st
                // through its last day.
                if (cbxDtInicial.SelectedDate == null || cbxDatafinal.SelectedDate == null)
                {
                    int UltimoDiaMes = DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month);
                    DTINI = Aux.ConverterParaData("01/" + DateTime.Now.Month + "/" + DateTime.Now.Year).ToShortDateString().Replace("/", ".");
                    DTFinal = Aux.ConverterParaData(UltimoDiaMes + "/" + DateTime.Now.Month + "/" + DateTime.Now.Year).ToShortDateString().Replace("/", ".");
                }
                else
                {
                    DTINI = cbxDtInicial.SelectedDate.Value.Date.ToShortDateString().Replace("/", ".");
                    DTFinal = cbxDatafinal.SelectedDate.Value.Date.ToShortDateString().Replace("/", ".");
                }
                // Only ckCancelada decides the status filter: checked asks for "C", otherwise "T".
                // ckAtiva only triggers a search and has no effect on the filter.
                string Status = ckCancelada.IsChecked == true ? "C" : "T";
                await sNFCe.BuscaNFCeCab(apps.StrConn, "TODOS", edtBusca.Text, DTINI, DTFinal, Status);
                // The grid is bound only if it exists, and it then shows the freshly replaced
                // list.
                if (GridNotaFiscal != null) GridNotaFiscal.ItemsSource = sNFCe.ListNFCeCab;
            }
            catch (Exception)
            {
            }
        }

        private void edtBusca_KeyUp(object sender, KeyEventArgs e)
        {
            // Only Enter searches, so typing does not query the database on each key.
            if (e.Key == Key.Return)
                BuscaInfo();
        }

        private void btnPesquisa_Click(object sender, RoutedEventArgs e)
        {
            BuscaInfo();
        }

        private void cbxDtInicial_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            BuscaInfo();
        }

        private void cbxDatafinal_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            BuscaInfo();
        }

        private void ckCancelada_Checked(object sender, RoutedEventArgs e)
        {
            BuscaInfo();
        }

        private void ckAtiva_Checked(object sender, RoutedEventArgs e)
        {
            BuscaInfo();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Topmost is turned off first so the printer choice dialog opened by Reimprimir does
            // not stay hidden behind this window.
            Topmost = false;
            global::ViewModel.AuxTelas.AllowUIToUpdate();
            Reimprimir();
        }

        /// <summary>
        /// Prints the selected coupon on one of this register's printers, those whose
        /// local_impressora is "CX", and then closes the window with DialogResult true.
        /// </summary>
        private async void Reimprimir()
        {
            if (!(GridNotaFiscal.SelectedItem is classPDV_Pendencias item)) return;

            await sImpressora.BuscaImpressoras(apps.StrConn, idDoCaixa);

            classeImprimeDanfe ImpDanfe = new classeImprimeDanfe();
            // With two or more register printers the user chooses in EscolhaDeImpressora; if that
            // dialog closes with false, apps.id_impressora becomes 0, and the print loop below
            // then looks for a printer with id 0.
            if (sImpressora.ListImpressoras.Where(x => x.local_impressora.Equals("CX")).Count() > 1)
            {
                EscolhaDeImpressora windows = new EscolhaDeImpressora(idDoCaixa, "CX") { Owner = Owner };
                if (windows.ShowDialog() == false)
                {
                    apps.id_impressora = 0;
                }
            }
            else
            {
                // With exactly one register printer its id is taken; with none, apps.id_impressora
                // keeps whatever value it already held.
                foreach (var c in sImpressora.ListImpressoras.Where(x => x.local_impressora.Equals("CX")))
                {
                    apps.id_impressora = c.id;
                }
            }

            foreach (var c in sImpressora.ListImpressoras.Where(x => x.id == apps.id_impressora))
            {
                // A coupon with a protocol number nprot prints as a fiscal coupon; one without
                // prints as a receipt, and the last argument is true when the coupon has no access
                // key chave.
                if (!string.IsNullOrEmpty(item.nprot))
                {
                    ImpDanfe.CupomFiscal(item.id.ToString(), c.nome_impressora, c.tipo_papel, c.id);
                }
                else
                {
                    classeImprimeRecibo ImpRec = new classeImprimeRecibo();
                    ImpRec.CupomFiscal(item.id.ToString(), c.nome_impressora, c.tipo_papel, c.id, string.IsNullOrEmpty(item.chave) ? true : false);
                }
            }

            // Set even when no printer matched, so every call that gets past the selection check
            // closes the window.
            DialogResult = true;
        }

        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void GridNotaFiscal_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Nothing happens until a detail row has been opened at least once.
            if (row != null)
            {
                // While the details are open the wheel is left to the nested grid; otherwise
                // mouse.PreviewMouseWheel receives the outer grid and the event.
                if (row.DetailsVisibility == Visibility.Visible) return;
                mouse.PreviewMouseWheel(GridNotaFiscal, e);
            }
        }

        private void mnCopiar_Click(object sender, RoutedEventArgs e)
        {
            if (!(GridNotaFiscal.SelectedItem is classPDV_Pendencias Item)) return;
            // A cell in the first displayed column is not copied. A cell whose content is not a
            // TextBlock gives null, and the resulting exception is swallowed like any clipboard
            // failure.
            int currentrow = GridNotaFiscal.CurrentCell.Column.DisplayIndex;
            if (currentrow == 0) return;
            var selectedCell = GridNotaFiscal.CurrentCell.Column.GetCellContent(Item) as TextBlock;
            try
            {
                Clipboard.SetDataObject(selectedCell.Text);
            }
            catch (Exception)
            {
            }
        }

        private void Reimprimir_Click(object sender, RoutedEventArgs e)
        {
            Reimprimir();
        }

        private void GridNotaFiscal_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Runs only for a selected coupon. The copy item's header names the current column, so
            // a header "cliente" gives "Copiar Cliente..."; with no current cell the exception
            // hides the copy item.
            if (!(GridNotaFiscal.SelectedItem is classPDV_Pendencias item)) return;
            try
            {
                gridMenu.Visibility = Visibility.Visible;
                mnCopiar.Visibility = Visibility.Visible;
                var headerName = GridNotaFiscal.CurrentCell.Column.Header.ToString();
                var info = System.Threading.Thread.CurrentThread.CurrentCulture;
                var title = info.TextInfo;
                mnCopiar.Header = "Copiar " + title.ToTitleCase(headerName) + "...";
            }
            catch (Exception)
            {
                mnCopiar.Visibility = Visibility.Hidden;
            }
            // The SEFAZ send item is set first by version "L", but the status check that follows
            // always overrides that: only status "R" leaves it visible.
            if (apps.TipoVersao.Equals("L"))
                mnEnvioSefaz.Visibility = Visibility.Hidden;
            else
                mnEnvioSefaz.Visibility = Visibility.Visible;

            if (!item.status.Equals("R"))
                mnEnvioSefaz.Visibility = Visibility.Hidden;
            else
                mnEnvioSefaz.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Cancels the selected coupon: it asks for confirmation and a justification, stores the
        /// justification on nfe_cabecalho, then either sends a SEFAZ cancellation event or cancels
        /// in the database only and reverses stock. The progress bar appears at the confirmation
        /// and is hidden again on each return.
        /// </summary>
        private async void mnCancelNFCe_Click(object sender, RoutedEventArgs e)
        {
            if (!(GridNotaFiscal.SelectedItem is classPDV_Pendencias item)) return;

            // A coupon already cancelled is refused before any progress bar or question appears.
            if (item.status.Equals("C"))
            {
                MessageBox.Show("Esse Cupom já foi cancelado!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            CarregaProgresBar.Visibility = Visibility.Visible;
            MessageBoxResult result = MessageBox.Show("Você tem certeza que deseja cancelar esse Cupom?", "Cancelamento de Cupum", MessageBoxButton.YesNo, MessageBoxImage.Question);
            switch (result)
            {
                case MessageBoxResult.Yes:
                    break;
                case MessageBoxResult.No:
                    CarregaProgresBar.Visibility = Visibility.Hidden;
                    return;
            }

            string xJust = "";

            CustomInputDIalog custo_dialog = new CustomInputDIalog() { Owner = Owner };
            custo_dialog.Topmost = true;
            // The justification comes from apps.Justificativa, filled by the dialog. Single quotes
            // are doubled for the SQL literal, so d'agua becomes d''agua, and the grid item is
            // updated only when the update succeeds.
            if (custo_dialog.ShowDialog() == true)
            {
                xJust = apps.Justificativa;
                if (await sql.ExcSql(apps.StrConn, "update nfe_cabecalho set xjust='" + (xJust ?? "").Replace("'", "''") + "' where id ='" + item.id.ToString() + "'"))
                {
                    item.xjust = xJust;
                    GridNotaFiscal.Items.Refresh();
                }
            }
            else
            {
                CarregaProgresBar.Visibility = Visibility.Hidden;
                return;
            }

            // Month folder name: month 3 gives "3 - março", title-cased to "3 - Março" and
            // upper-cased below to "3 - MARÇO". The path runs through Documents, a company folder,
            // the CNPJ with "/" as "-", XML_NFC-e, the year, the month and the customer name with
            // "&" as "E" and "/" as "-".
            string Mes = item.data_emissao.Month + " - " + CultureInfo.CurrentCulture.TextInfo.ToTitleCase(item.data_emissao.ToString("MMMM", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR")));
            string Caminho = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            Caminho = Caminho + "\\ZALLENIX\\" + apps.myCNPJ.Replace("/", "-");
            Caminho = Caminho + "\\XML_NFC-e\\" + item.data_emissao.Date.Year + "\\" + Mes.ToUpper() + "\\" + item.dest_razao_social.Replace("&", "E").Replace("/", "-");
            // Version "L", and coupons with no protocol in any version, skip SEFAZ: status "C" is
            // written to the database and stock is reversed locally. Only a coupon with a
            // protocol, outside version "L", gets a cancellation event.
            if (!apps.TipoVersao.Equals("L"))
            {
                if (!string.IsNullOrEmpty(item.nprot))
                {
                    // The event XML is written under the CANCELAMENTO subfolder before
                    // EnvioDeEventoNFe sends it; the grid item is marked cancelled here only if
                    // sending returns true.
                    await c_XML.evento_cancelamento(item.id, item.uf_ibge, apps.StrConn, Caminho + "\\CANCELAMENTO\\", apps.CaminhoCertificado, apps.SenhaCertificado, xJust);
                    if (await EnvioDeEventoNFe("Cancelar"))
                    {
                        item.status = "C";
                        item.cancelado = true;
                    }
                }
                else
                {
                    await sql.ExcSql(apps.StrConn, "update nfe_cabecalho set status='C' where id ='" + item.id.ToString() + "'");
                    if (await EstonoModoLiteCancelamento())
                    {
                        item.status = "C";
                        item.cancelado = true;
                    }
                }
            }
            else
            {
                await sql.ExcSql(apps.StrConn, "update nfe_cabecalho set status='C' where id ='" + item.id.ToString() + "'");
                if (await EstonoModoLiteCancelamento())
                {
                    item.status = "C";
                    item.cancelado = true;
                }
            }
            // The refresh redraws the rows so the new status and cancelled flag show.
            CarregaProgresBar.Visibility = Visibility.Hidden;
            GridNotaFiscal.Items.Refresh();
        }
        /// <summary>
        /// Sends the event named by Tipo for the selected coupon as model 65 and, on success,
        /// reverses stock through TrataCancelamento. It returns false when sending fails with no
        /// error list, or when an error appears whose text does not contain "501".
        /// </summary>
        public async Task<bool> EnvioDeEventoNFe(string Tipo)
        {
            if (!(GridNotaFiscal.SelectedItem is classPDV_Pendencias item)) return false;

            dadosEventos ListDadosEventos = new dadosEventos(item.id, 65, item.chave, apps.MeuEstado, item.data_emissao, item.dest_razao_social, "", 1);
            if (await env.EnvioDeEventoNFeNFCe(tpamb, Tipo, ListDadosEventos, apps.CaminhoCertificado, apps.SenhaCertificado))
            {
                await TrataCancelamento();
            }
            else
            {
                // A failure that comes with an empty or missing error list returns false without
                // any message.
                if (env.ListaErros == null || !env.ListaErros.Any()) return false;
                if (env.ListaErros != null)
                {
                    foreach (var c in env.ListaErros)
                    {
                        // An error containing "501" is handled as the expired deadline the message
                        // describes: stock is reversed, the header gets status "C" and the
                        // receivable duplicates ("REC") are cancelled in the database only. The
                        // first error of any other kind is shown and ends the method with false.
                        if (c.desc_erro.Contains("501"))
                        {
                            MessageBox.Show("O prazo de cancelamento na Sefaz expirou! A nota será cancelada apenas no sistema.",
                                "Retorno da SEFAZ", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            await TrataCancelamento();
                            await sql.ExcSql(apps.StrConn, "update nfe_cabecalho set status ='C' where id = '" + item.id.ToString() + "'");
                            await sql.ExcSql(apps.StrConn, "update nfe_duplicata set cancelado = 'T' where id_nf ='" + item.id.ToString() + "' and tipo_titulo = 'REC'");
                        }
                        else
                        {
                            MessageBox.Show(c.desc_erro, "Retorno da SEFAZ", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            return false;
                        }
                    }
                }
            }

            // Reached after a successful send, or when every error was a "501" one.
            MessageBox.Show("O Cupom foi cancelado!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            return true;
        }
        /// <summary>
        /// Reverses the selected coupon in stock and finance. It marks the grid item cancelled,
        /// loads the coupon's lines and, for each line, records an "S" movement with 4 and an "E"
        /// movement with the line's ax_padrao, both for its quantity. Reserved quantities then go
        /// to zero, every duplicate is flagged cancelled with a note added to obs, and the coupon's
        /// own status is not written here. It reads GridNotaFiscal.SelectedItem, so the selection
        /// must still be that coupon.
        /// </summary>
        private async Task<bool> TrataCancelamento()
        {
            if (!(GridNotaFiscal.SelectedItem is classPDV_Pendencias item)) return false;

            item.status = "C";
            item.cancelado = true;
            GridNotaFiscal.Items.Refresh();

            await sNfeProduto.ListaNFeProduto(apps.StrConn, item.id.ToString(), "ID_NFE", 0, "", "");
            foreach (var p in sNfeProduto.ListProduto)
            {
                await movEstoque.InsertEstoqueMovimentos(apps.StrConn, "S", "S", p.id_prod, p.qtd, 4, "ID NFe " + p.id_nfe.ToString() + " MOV. DE ESTOQUE CANCELAMENTO NFE", apps.id_user, "NFE", p.id_nfe);
                await movEstoque.InsertEstoqueMovimentos(apps.StrConn, "E", "S", p.id_prod, p.qtd, p.ax_padrao, "ID NFe " + p.id_nfe.ToString() + " MOV. DE ESTOQUE CANCELAMENTO NFE", apps.id_user, "NFE", p.id_nfe);
            }

            // Zeroes every reserved quantity held for this note.
            await sql.ExcSql(apps.StrConn, "update estoque_prod_reservado set qtd = '0' where id_nfe ='" + item.id.ToString() + "'");
            await sql.ExcSql(apps.StrConn, "update nfe_duplicata set cancelado = 'T', obs = obs || ' - CANCELADO PELA NFE' WHERE id_nf = '" + item.id.ToString() + "'");
            // Only lines taken from an entry note line, with id_prod_nfe_entrada above 0, give
            // their quantity back to that line's qtd_aux_falcon; the quantity text passes through
            // Aux.ReplaceVirgula before it enters the SQL.
            foreach (var c in sNfeProduto.ListProduto.Where(x => x.id_prod_nfe_entrada > 0))
            {
                await sql.ExcSql(apps.StrConn, "update nfe_imp_produto set qtd_aux_falcon = qtd_aux_falcon + '" + Aux.ReplaceVirgula(c.qtd.ToString()) + "' where id ='" + c.id_prod_nfe_entrada.ToString() + "';");
            }
            return true;
        }
        /// <summary>
        /// Same reversal as TrataCancelamento, followed by a confirmation message; each caller
        /// writes status "C" to nfe_cabecalho before calling it.
        /// </summary>
        private async Task<bool> EstonoModoLiteCancelamento()
        {
            if (!(GridNotaFiscal.SelectedItem is classPDV_Pendencias item)) return false;

            item.status = "C";
            item.cancelado = true;
            GridNotaFiscal.Items.Refresh();

            await sNfeProduto.ListaNFeProduto(apps.StrConn, item.id.ToString(), "ID_NFE", 0, "", "");
            foreach (var p in sNfeProduto.ListProduto)
            {
                await movEstoque.InsertEstoqueMovimentos(apps.StrConn, "S", "S", p.id_prod, p.qtd, 4, "ID NFe " + p.id_nfe.ToString() + " MOV. DE ESTOQUE CANCELAMENTO NFE", apps.id_user, "NFE", p.id_nfe);
                await movEstoque.InsertEstoqueMovimentos(apps.StrConn, "E", "S", p.id_prod, p.qtd, p.ax_padrao, "ID NFe " + p.id_nfe.ToString() + " MOV. DE ESTOQUE CANCELAMENTO NFE", apps.id_user, "NFE", p.id_nfe);
            }

            await sql.ExcSql(apps.StrConn, "update estoque_prod_reservado set qtd = '0' where id_nfe ='" + item.id.ToString() + "'");
            await sql.ExcSql(apps.StrConn, "update nfe_duplicata set cancelado = 'T', obs = obs || ' - CANCELADO PELA NFE' WHERE id_nf = '" + item.id.ToString() + "'");
            foreach (var c in sNfeProduto.ListProduto.Where(x => x.id_prod_nfe_entrada > 0))
            {
                await sql.ExcSql(apps.StrConn, "update nfe_imp_produto set qtd_aux_falcon = qtd_aux_falcon + '" + Aux.ReplaceVirgula(c.qtd.ToString()) + "' where id ='" + c.id_prod_nfe_entrada.ToString() + "';");
            }

            MessageBox.Show("O Cupom foi cancelado!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            return true;
        }
        /// <summary>
        /// Shows the selected coupon's lines under its row. The coupon is taken from the first
        /// selected cell of the grid the menu was opened on.
        /// </summary>
        private async void mnVisProdComp_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = (MenuItem)sender;
            ContextMenu contextMenu = (ContextMenu)menuItem.Parent;
            DataGrid item = (DataGrid)contextMenu.PlacementTarget;
            classPDV_Pendencias itemNF = (classPDV_Pendencias)item.SelectedCells[0].Item;

            // The previously open row is hidden first; if it is this same row, the toggle below
            // turns it back to Visible, so repeating the command keeps it open.
            if (row != null)
            {
                row.DetailsVisibility = Visibility.Hidden;
            }

            TodosOsProdutos = false;
            row = (DataGridRow)GridNotaFiscal.ItemContainerGenerator.ContainerFromItem(GridNotaFiscal.SelectedItem);
            IEnumerable<DataGrid> GridProd = FindVisualChildren<DataGrid>(row);
            foreach (DataGrid childGrid in GridProd)
            {
                childGrid.Width = Double.NaN;
                childGrid.Height = Double.NaN;
                // Detail height cap: a window taller than 300 gives ActualHeight - 230, so 700
                // gives 470; anything else gives 100.
                childGrid.MaxHeight = this.ActualHeight > 300 ? this.ActualHeight - 230 : 100;
                // Columns 0, 1 and 8 are hidden for a single coupon; the tick repeats the settings
                // for 1 and 8 once the grid is bound.
                childGrid.Columns[0].Visibility = Visibility.Hidden;
                childGrid.Columns[1].Visibility = Visibility.Hidden;
                childGrid.Columns[8].Visibility = Visibility.Hidden;
            }

            await sNfeProduto.ListaNFeProduto(apps.StrConn, itemNF.id.ToString(), "ID_NFE", 0, "", "");
            foreach (var c in sNfeProduto.ListProduto)
            {
                // Each line gets the coupon's number, which the product export writes in its first
                // column in the period layout.
                c.num_nfe = itemNF.num_nfce;
            }

            if (row.DetailsVisibility == Visibility.Visible) row.DetailsVisibility = Visibility.Hidden; else row.DetailsVisibility = Visibility.Visible;

            if (row.DetailsVisibility == Visibility.Visible)
            {
                // The nested grid is filled on the timer tick, 10 ms later, not here:
                // dispatcherTimer_Tick binds sNfeProduto.ListProduto and sets the columns.
                dispatcherTimer = new DispatcherTimer();
                dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
                dispatcherTimer.Interval = TimeSpan.FromMilliseconds(10);
                dispatcherTimer.Start();
            }
        }
        /// <summary>
        /// Lists every product the coupon's customer bought between DTINI and DTFinal, the range of
        /// the last search, with columns 1 and 8 visible.
        /// </summary>
        private async void VisProdPeriodo_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = (MenuItem)sender;
            ContextMenu contextMenu = (ContextMenu)menuItem.Parent;
            DataGrid item = (DataGrid)contextMenu.PlacementTarget;
            classPDV_Pendencias itemNF = (classPDV_Pendencias)item.SelectedCells[0].Item;

            // -10 is the destinatário id of a sale with no customer, the same id mnCriar_Click
            // gives an unidentified customer, so the period view is refused for it.
            if (itemNF.id_destinatario == -10)
            {
                MessageBox.Show("Essa venda não tem um cliente vinculado!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            if (row != null)
            {
                row.DetailsVisibility = Visibility.Hidden;
            }

            TodosOsProdutos = true;
            row = (DataGridRow)GridNotaFiscal.ItemContainerGenerator.ContainerFromItem(GridNotaFiscal.SelectedItem);
            IEnumerable<DataGrid> GridProd = FindVisualChildren<DataGrid>(row);
            foreach (DataGrid childGrid in GridProd)
            {
                childGrid.Width = Double.NaN;
                childGrid.Height = Double.NaN;
                childGrid.MaxHeight = this.ActualHeight > 300 ? this.ActualHeight - 230 : 100;
                childGrid.Columns[1].Visibility = Visibility.Visible;
                childGrid.Columns[8].Visibility = Visibility.Visible;
            }

            // num_nfe is not filled here; each line keeps whatever the period query returned.
            await sNfeProduto.ListaNFeProduto(apps.StrConn, itemNF.id.ToString(), "TODOS_DO_PERIODO", itemNF.id_destinatario, DTINI, DTFinal);

            if (row.DetailsVisibility == Visibility.Visible) row.DetailsVisibility = Visibility.Hidden; else row.DetailsVisibility = Visibility.Visible;

            if (row.DetailsVisibility == Visibility.Visible)
            {
                dispatcherTimer = new DispatcherTimer();
                dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
                dispatcherTimer.Interval = TimeSpan.FromMilliseconds(10);
                dispatcherTimer.Start();
            }
        }

        private void CadProduto_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = (MenuItem)sender;
            ContextMenu contextMenu = (ContextMenu)menuItem.Parent;
            DataGrid item = (DataGrid)contextMenu.PlacementTarget;
            classNFeProduto itemGrid = (classNFeProduto)item.SelectedCells[0].Item;
            // The product id is handed to cad_produto through apps.id_produto; AbreCadastro sets
            // it back to 0 once the dialog closes.
            apps.id_produto = itemGrid.id_prod;

            AbreCadastro();
        }

        /// <summary>
        /// Opens the product form modally; whatever it returns, apps.id_produto is reset to 0, and
        /// any exception is shown in full.
        /// </summary>
        private async void AbreCadastro()
        {
            try
            {
                cad_produto Cad_Produto = new cad_produto() { Owner = Owner };
                Cad_Produto.Topmost = true;
                if (Cad_Produto.ShowDialog() == true)
                {
                }
                apps.id_produto = 0;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        private void GridProduto_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            try
            {
                // Sets the first item of each nested grid's context menu to name that grid's
                // current column, as the coupon grid does; failures such as a missing current cell
                // are ignored.
                IEnumerable<DataGrid> GridProd = FindVisualChildren<DataGrid>(row);
                foreach (DataGrid mGrid in GridProd)
                {
                    MenuItem menuItemCopiar = (MenuItem)mGrid.ContextMenu.Items.GetItemAt(0);
                    menuItemCopiar.Visibility = Visibility.Visible;
                    var headerName = mGrid.CurrentCell.Column.Header.ToString();
                    var info = System.Threading.Thread.CurrentThread.CurrentCulture;
                    var title = info.TextInfo;
                    menuItemCopiar.Header = "Copiar " + title.ToTitleCase(headerName) + "...";
                }
            }
            catch (Exception)
            {
            }
        }

        private void MnCopiarProd_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                IEnumerable<DataGrid> GridProd = FindVisualChildren<DataGrid>(row);
                foreach (DataGrid mGrid in GridProd)
                {
                    // A nested grid with no selected line ends the whole handler; the DisplayIndex
                    // check stops only a negative index.
                    if (!(mGrid.SelectedItem is classNFeProduto selected)) return;
                    int currentrow = mGrid.CurrentCell.Column.DisplayIndex;
                    if (currentrow < 0) return;
                    var selectedCell = mGrid.CurrentCell.Column.GetCellContent(selected) as TextBlock;
                    try
                    {
                        Clipboard.SetDataObject(selectedCell.Text);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Opens or closes the details of the row that was double-clicked and reloads its coupon's
        /// lines. Unlike the menu commands, it toggles between Collapsed and Visible.
        /// </summary>
        private async void RowDoubleClick(object sender, RoutedEventArgs e)
        {
            if (row != null)
            {
                row.DetailsVisibility = Visibility.Hidden;
            }

            TodosOsProdutos = false;
            row = ((DataGridRow)sender);
            classPDV_Pendencias Item = row.DataContext as classPDV_Pendencias;

            IEnumerable<DataGrid> GridProd = FindVisualChildren<DataGrid>(row);
            foreach (DataGrid childGrid in GridProd)
            {
                childGrid.Width = Double.NaN;
                childGrid.Height = Double.NaN;
                childGrid.MaxHeight = this.ActualHeight > 300 ? this.ActualHeight - 230 : 100;
                childGrid.Columns[1].Visibility = Visibility.Hidden;
                childGrid.Columns[8].Visibility = Visibility.Hidden;
            }

            // Only a Collapsed row opens. Hidden, which the step above puts on the previously open
            // row, becomes Collapsed, so double-clicking the open row closes it. The toggle comes
            // before the load, and the timer starts only after the lines are in.
            row.DetailsVisibility = row.DetailsVisibility == Visibility.Collapsed ? Visibility.Visible : Visibility.Collapsed;
            await sNfeProduto.ListaNFeProduto(apps.StrConn, Item.id.ToString(), "ID_NFE", 0, "", "");
            foreach (var c in sNfeProduto.ListProduto)
            {
                c.num_nfe = Item.num_nfce;
            }

            if (row.DetailsVisibility == Visibility.Visible)
            {
                dispatcherTimer = new DispatcherTimer();
                dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
                dispatcherTimer.Interval = TimeSpan.FromMilliseconds(10);
                dispatcherTimer.Start();
            }
        }

        /// <summary> 
        /// Find All visual childs.
        /// </summary>
        /// <typeparam name="T">Type of DependencyObject.</typeparam>
        /// <param name="depObj">The dependency object.</param>
        /// <returns>Return FrameworkElement.</returns>
        public static IEnumerable<T> FindVisualChildren<T> (FrameworkElement depObj) where T : FrameworkElement
        {
            // Walks the visual tree depth first and yields each match before its own descendants;
            // a null root yields nothing.
            if (depObj != null)
            {
                for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    System.Windows.DependencyObject child = System.Windows.Media.VisualTreeHelper.GetChild(depObj, i) as System.Windows.DependencyObject;
                    if (child != null && child is T)
                    {
                        yield return (T)child;
                    }

                    // Children are searched whether or not they matched, so a DataGrid nested
                    // inside another DataGrid is found as well.
                    foreach (T childOfChild in FindVisualChildren<T>((FrameworkElement)child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }

        private void mnFiltrar_Click(object sender, RoutedEventArgs e)
        {
            if (!(GridNotaFiscal.SelectedItem is classPDV_Pendencias Item)) return;

            // Narrows the list to the selected coupon's customer by putting the customer's name in
            // the search box and searching again.
            edtBusca.Text = Item.pdv_nome_cliente;
            BuscaInfo();
        }

        /// <summary>
        /// Builds a "Vendas" sheet of the searched coupons in two sections, status "T" coupons
        /// first and then all the others as receipts. Each section has a header row, banded rows
        /// and a total, placed below a heading with the company data and logo, and the user chooses
        /// where to save the file.
        /// </summary>
        private async void mnExportExcelNFCe_Click(object sender, RoutedEventArgs e)
        {
            if (!(GridNotaFiscal.SelectedItem is classPDV_Pendencias item)) return;
            classFoto AuxFoto = new classFoto();
            SelectFone s_Fone = new SelectFone();
            SelectsClifor s_clifor = new SelectsClifor();
            SelectCongGeraisLogo sGerais = new SelectCongGeraisLogo();

            string folder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

            Excel.XLWorkbook workbook = new Excel.XLWorkbook();
            workbook.AddWorksheet("Vendas");

            Excel.IXLWorksheet ws = workbook.Worksheet("Vendas");

            // Column letters are computed from char codes: 65 is 'A', so Col 65 with Linha 9 names
            // cell "A9", and adding 1 moves one letter to the right.
            int Col = 65; ws.Column("A").Width = 18; ws.Column("B").Width = 50;
            ws.Column("C").Width = 14; ws.Column("D").Width = 19; int Linha = 1;

            // The first section's total is taken from the whole last search result, before any
            // cell is written.
            decimal Total = sNFCe.ListNFCeCab.Where(x => x.status.Equals("T")).Sum(x => x.tot_vnf);
            string Titulo = " Cupons Emitidos no período de " + cbxDtInicial.Text + " à " + cbxDatafinal.Text;
            ws.Cell("A1").Value = Titulo;
            ws.Cell("A1").Style.Font.Bold = true; ws.Range("A1:E1").Row(1).Merge();

            ws.Cell("A1").Style.Alignment.SetHorizontal(Excel.XLAlignmentHorizontalValues.Center);

            string myEmpresa = "";
            TextInfo textInfo = cultureInfo.TextInfo;

            ObservableCollection<classListClifor> MeusDados = await s_clifor.ListaClifor(apps.StrConn, "M", "ID", "-1");
            ObservableCollection<classFone> Fone = await s_Fone.ListaFone(apps.StrConn, -1, 1);
            ObservableCollection<classConfigGeral_Logo> Logo = await sGerais.ListaGerais(apps.StrConn);

            // Each logo row is written to this path by AuxFoto.SalvaByteArrayFoto. The picture is
            // added only if a file of the same name ending in ".jpg" exists, and it is placed at
            // A2 at 193 by 100, with A2:A6 merged to hold it.
            string myLogo = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\ZALLENIX\\Logo";
            if (Logo != null)
            {
                foreach (var c in Logo)
                {
                    AuxFoto.SalvaByteArrayFoto(myLogo, c.logo);
                }
            }
            myLogo = myLogo + ".jpg";
            if (File.Exists(myLogo))
            {
                var imagePath = myLogo;
                var image = ws.AddPicture(imagePath).MoveTo(ws.Cell("A2")).Scale(1);
                image.Width = 193;
                image.Height = 100;
            }
            ws.Range("A2:A6").Merge();
            ws.Cell("A2").Style.Alignment.Horizontal = Excel.XLAlignmentHorizontalValues.Center;
            ws.Cell("A2").Style.Alignment.Vertical = Excel.XLAlignmentVerticalValues.Center;
            // Company data comes from the register with type "M" and id -1; with several rows,
            // later rows overwrite the same cells.
            foreach (var c in MeusDados)
            {
                myEmpresa = c.razaosocial.ToLower();
                ws.Cell("B2").Value = textInfo.ToTitleCase(myEmpresa);
                ws.Range("B2:C2").Row(1).Merge();
                ws.Cell("B3").Value = textInfo.ToTitleCase("Rua: " + (c.logradouro + ", " + c.numero).ToLower());
                ws.Range("B3:C3").Row(1).Merge();
                ws.Cell("B4").Value = textInfo.ToTitleCase(("Bairro: " + c.bairro + " CEP: " + c.cep).ToLower());
                ws.Range("B4:C4").Row(1).Merge();
                ws.Cell("B4").Value = textInfo.ToTitleCase((c.cidade + " - ").ToLower()) + c.uf + " - Brasil";
                ws.Range("B4:C4").Row(1).Merge();
            }
            foreach (var c in Fone)
            {
                ws.Cell("B5").Value = "Fone: " + textInfo.ToTitleCase(("(" + c.ddd + ") " + c.numerofone).ToLower());
                ws.Range("B5:C5").Row(1).Merge();
            }
            // The section title goes in row 8, merged over A8:B8, and the column headers in row 9,
            // so coupons start in row 10.
            Linha = 9;
            ws.Range("A8:B8").Row(1).Merge();
            ws.Range("A8:B8").Style.Font.Bold = true;
            ws.Cell("" + (char)Col + "" + (Linha - 1)).Value = "Vendas com cupom Fiscal";
            ws.Cell("" + (char)Col + "" + Linha).Value = "Nº NFCe"; Col = Col + 1;
            ws.Cell("" + (char)Col + "" + Linha).Value = "Cliente"; Col = Col + 1;
            ws.Cell("" + (char)Col + "" + Linha).Value = "Data da Venda"; Col = Col + 1;
            ws.Cell("" + (char)Col + "" + Linha).Value = "Valor da Venda (R$)"; Col = Col + 1;
            string Range = "A" + Linha + ":D" + Linha; ws.Range(Range).Style.Font.Bold = true;
            ws.Range(Range).Style.Font.FontColor = Excel.XLColor.White;
            ws.Range(Range).Style.Alignment.SetHorizontal(Excel.XLAlignmentHorizontalValues.Center);
            ws.Range(Range).Style.Border.TopBorder = Excel.XLBorderStyleValues.Thin; ws.Range(Range).Style.Border.TopBorderColor = Excel.XLColor.Black;
            ws.Range(Range).Style.Border.BottomBorder = Excel.XLBorderStyleValues.Thin; ws.Range(Range).Style.Border.BottomBorderColor = Excel.XLColor.Black;
            ws.Range(Range).Style.Border.LeftBorder = Excel.XLBorderStyleValues.Thin; ws.Range(Range).Style.Border.LeftBorderColor = Excel.XLColor.Black;
            ws.Range(Range).Style.Fill.BackgroundColor = Excel.XLColor.FromArgb(5202472);
            Linha = Linha + 1;

            foreach (var c in sNFCe.ListNFCeCab.Where(x => x.status.Equals("T")))
            {
                // Col restarts at 64 so that the first ++Col gives 65, column A; the four values
                // land in A to D of the current row, as in A10:D10.
                Col = 64;
                // The leading apostrophe keeps numbers and dates as text.
                ws.Cell("" + (char)++Col + "" + Linha).Value = "'" + c.num_nfce.ToString();
                ws.Cell("" + (char)Col + "" + Linha).Style.Alignment.SetHorizontal(Excel.XLAlignmentHorizontalValues.Center);
                ws.Cell("" + (char)++Col + "" + Linha).Value = "'" + c.dest_razao_social;
                ws.Cell("" + (char)++Col + "" + Linha).Value = "'" + c.data_emissao.ToShortDateString();
                ws.Cell("" + (char)Col + "" + Linha).Style.Alignment.SetHorizontal(Excel.XLAlignmentHorizontalValues.Right);
                ws.Cell("" + (char)++Col + "" + Linha).Value = c.tot_vnf;
                ws.Cell("" + (char)Col + "" + Linha).Style.NumberFormat.Format = "R$ #,##0.00";
                Range = "A" + Linha + ":D" + Linha;
                ws.Range(Range).Style.Border.TopBorder = Excel.XLBorderStyleValues.Thin; ws.Range(Range).Style.Border.TopBorderColor = Excel.XLColor.Black;
                ws.Range(Range).Style.Border.BottomBorder = Excel.XLBorderStyleValues.Thin; ws.Range(Range).Style.Border.BottomBorderColor = Excel.XLColor.Black;
                // Rows are banded by parity: odd rows take one fill colour and even rows the
                // other.
                int Cor = Linha % 2 == 0 ? 0 : 1;
                ws.Range(Range).Style.Fill.BackgroundColor = Cor == 1 ? Excel.XLColor.FromArgb(12900251) : Excel.XLColor.FromArgb(16777215);
                Range = "A" + Linha + ":E" + Linha;
                ws.Range(Range).Style.Border.LeftBorder = Excel.XLBorderStyleValues.Thin; ws.Range(Range).Style.Border.LeftBorderColor = Excel.XLColor.Black;
                Linha = Linha + 1;
            }

            // After one blank row, the label goes in column C (67) and the total in D.
            Linha = Linha + 1; Col = 67;
            ws.Cell("" + (char)Col + "" + Linha).Value = "Total:"; ws.Cell("" + (char)Col + "" + Linha).Style.Alignment.SetHorizontal(Excel.XLAlignmentHorizontalValues.Right);
            ws.Cell("" + (char)++Col + "" + Linha).Value = Total; ws.Cell("" + (char)Col + "" + Linha).Style.Font.Bold = true;
            ws.Cell("" + (char)Col + "" + Linha).Style.NumberFormat.Format = "R$ #,##0.00";
            // Reused for the receipt section: every coupon whose status is not "T".
            Total = sNFCe.ListNFCeCab.Where(x => !x.status.Equals("T")).Sum(x => x.tot_vnf);

            // Three rows further down, so two blank rows separate the sections.
            Linha = Linha + 3; Col = 65; ws.Range("A" + Linha + ":B" + Linha).Row(1).Merge();
            ws.Range("A" + Linha + ":B" + Linha).Style.Font.Bold = true;
            ws.Cell("" + (char)Col + "" + Linha).Value = "Vendas com recibo";
            Linha = Linha + 1;
            ws.Cell("" + (char)Col + "" + Linha).Value = "Nº NFCe"; Col = Col + 1;
            ws.Cell("" + (char)Col + "" + Linha).Value = "Cliente"; Col = Col + 1;
            ws.Cell("" + (char)Col + "" + Linha).Value = "Data da Venda"; Col = Col + 1;
            ws.Cell("" + (char)Col + "" + Linha).Value = "Valor da Venda (R$)"; Col = Col + 1;
            Range = "A" + Linha + ":D" + Linha; ws.Range(Range).Style.Font.Bold = true;
            ws.Range(Range).Style.Font.FontColor = Excel.XLColor.White;
            ws.Range(Range).Style.Alignment.SetHorizontal(Excel.XLAlignmentHorizontalValues.Center);
            ws.Range(Range).Style.Border.TopBorder = Excel.XLBorderStyleValues.Thin; ws.Range(Range).Style.Border.TopBorderColor = Excel.XLColor.Black;
            ws.Range(Range).Style.Border.BottomBorder = Excel.XLBorderStyleValues.Thin; ws.Range(Range).Style.Border.BottomBorderColor = Excel.XLColor.Black;
            ws.Range(Range).Style.Border.LeftBorder = Excel.XLBorderStyleValues.Thin; ws.Range(Range).Style.Border.LeftBorderColor = Excel.XLColor.Black;
            ws.Range(Range).Style.Fill.BackgroundColor = Excel.XLColor.FromArgb(5202472);
            Linha = Linha + 1;

            foreach (var c in sNFCe.ListNFCeCab.Where(x => !x.status.Equals("T")))
            {
                Col = 64;
                ws.Cell("" + (char)++Col + "" + Linha).Value = "'" + c.num_nfce.ToString();
                ws.Cell("" + (char)Col + "" + Linha).Style.Alignment.SetHorizontal(Excel.XLAlignmentHorizontalValues.Center);
                ws.Cell("" + (char)++Col + "" + Linha).Value = "'" + c.dest_razao_social;
                ws.Cell("" + (char)++Col + "" + Linha).Value = "'" + c.data_emissao.ToShortDateString();
                ws.Cell("" + (char)Col + "" + Linha).Style.Alignment.SetHorizontal(Excel.XLAlignmentHorizontalValues.Right);
                ws.Cell("" + (char)++Col + "" + Linha).Value = c.tot_vnf;
                ws.Cell("" + (char)Col + "" + Linha).Style.NumberFormat.Format = "R$ #,##0.00";
                Range = "A" + Linha + ":D" + Linha;
                ws.Range(Range).Style.Border.TopBorder = Excel.XLBorderStyleValues.Thin; ws.Range(Range).Style.Border.TopBorderColor = Excel.XLColor.Black;
                ws.Range(Range).Style.Border.BottomBorder = Excel.XLBorderStyleValues.Thin; ws.Range(Range).Style.Border.BottomBorderColor = Excel.XLColor.Black;
                int Cor = Linha % 2 == 0 ? 0 : 1;
                ws.Range(Range).Style.Fill.BackgroundColor = Cor == 1 ? Excel.XLColor.FromArgb(12900251) : Excel.XLColor.FromArgb(16777215);
                Range = "A" + Linha + ":E" + Linha;
                ws.Range(Range).Style.Border.LeftBorder = Excel.XLBorderStyleValues.Thin; ws.Range(Range).Style.Border.LeftBorderColor = Excel.XLColor.Black;
                Linha = Linha + 1;
            }

            Linha = Linha + 1; Col = 67;
            ws.Cell("" + (char)Col + "" + Linha).Value = "Total:"; ws.Cell("" + (char)Col + "" + Linha).Style.Alignment.SetHorizontal(Excel.XLAlignmentHorizontalValues.Right);
            ws.Cell("" + (char)++Col + "" + Linha).Value = Total; ws.Cell("" + (char)Col + "" + Linha).Style.Font.Bold = true;
            ws.Cell("" + (char)Col + "" + Linha).Style.NumberFormat.Format = "R$ #,##0.00";

            folder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

            try
            {
                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.InitialDirectory = folder;
                saveFileDialog.FileName = "NFCe Emitidas.xlsx";
                saveFileDialog.Filter = "Excel file (*.xlsx)|*.xlsx";
                if (saveFileDialog.ShowDialog() == true)
                {
                    workbook.SaveAs(saveFileDialog.FileName);
                    MessageBox.Show("O Arquivo foi salvo na pasta especificada!", "SSL Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
            catch (Exception ex)
            {
                // A file held open elsewhere is recognised by the Portuguese text of the exception
                // and reported; any other save error passes without a message.
                if (ex.ToString().Contains("porque ele está sendo usado por outro processo"))
                {
                    MessageBox.Show("O Arquivo está aberto feche para poder atualizar", "SSL Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
            }
        }
        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            dispatcherTimer.Stop();
            IEnumerable<DataGrid> GridProd = FindVisualChildren<DataGrid>(row);
            try
            {
                foreach (DataGrid mGrid in GridProd)
                {
                    mGrid.ItemsSource = sNfeProduto.ListProduto;
                    mGrid.Items.Refresh();
                    // Reassigning GridProd has no effect on the foreach, which keeps enumerating
                    // the sequence it started with.
                    GridProd = FindVisualChildren<DataGrid>(row);
                    if (TodosOsProdutos)
                    {
                        mGrid.Width = Double.NaN;
                        mGrid.Height = Double.NaN;
                        mGrid.MaxHeight = this.ActualHeight > 300 ? this.ActualHeight - 230 : 100;
                        mGrid.Columns[1].Visibility = Visibility.Visible;
                        mGrid.Columns[8].Visibility = Visibility.Visible;
                    }
                    else
                    {
                        mGrid.Width = Double.NaN;
                        mGrid.Height = Double.NaN;
                        mGrid.MaxHeight = this.ActualHeight > 300 ? this.ActualHeight - 230 : 100;
                        mGrid.Columns[1].Visibility = Visibility.Hidden;
                        mGrid.Columns[8].Visibility = Visibility.Hidden;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Lets the user drag the right and bottom edges of the open detail grid to resize it. The
        /// cursor shape set on earlier moves decides which dimension follows the mouse while the
        /// left button is down.
        /// </summary>
        private void GridNotaFiscal_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            IEnumerable<DataGrid> GridProd = FindVisualChildren<DataGrid>(row);
            foreach (DataGrid mGrid in GridProd)
            {
                // Position relative to the nested grid, so Height and Width take the mouse
                // coordinates directly.
                var position = e.GetPosition(mGrid);
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    try
                    {
                        if (mGrid.Cursor == Cursors.SizeNWSE)
                        {
                            // Resizing both height and width:
                            mGrid.Height = position.Y;
                            mGrid.Width = position.X;
                        }
                        else if (mGrid.Cursor == Cursors.SizeNS)
                        {
                            // Resizing only height:
                            mGrid.Height = position.Y;
                        }
                        else if (mGrid.Cursor == Cursors.SizeWE)
                        {
                            // Resizing only width:
                            mGrid.Width = position.X;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                // The grip band runs from 5 px inside each edge to 10 px outside it, so a grid 300
                // wide has its right grip for X between 295 and 310.
                var bottomRightCorner = mGrid.ActualHeight - 5.0;
                var rightCorner = mGrid.ActualWidth - 5.0;
                if (position.Y > bottomRightCorner
                && position.Y < (mGrid.ActualHeight + 10)
                && position.X > rightCorner
                && position.X < (mGrid.ActualWidth + 10))
                {
                    // If the mouse cursor within the grip area in the corner,
                    // show diagonal resize cursor:
                    mGrid.Cursor = Cursors.SizeNWSE;
                }
                else if (position.Y > bottomRightCorner && position.Y
                            < (mGrid.ActualHeight + 10))
                {
                    // Otherwise, if mouse is in the grip area at the bottom,
                    // show vertical cursor:
                    mGrid.Cursor = Cursors.SizeNS;
                }
                else if (position.X > rightCorner && position.X
                    < (mGrid.ActualWidth + 10) && position.Y < mGrid.ActualHeight - 5)
                {
                    // Otherwise, if mouse is in the grip are at the right,
                    // show horizontal cursor:
                    mGrid.Cursor = Cursors.SizeWE;
                }
                else
                    // Otherwise show the regular mouse cursor:
                    mGrid.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Reapplies the size caps to the open detail grid. Height is capped as in the openers;
        /// width becomes ActualWidth - 375 above 400, so 1000 gives 625, and 200 otherwise. This is
        /// the only place MaxWidth is set.
        /// </summary>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (row != null)
            {
                IEnumerable<DataGrid> GridProd = FindVisualChildren<DataGrid>(row);
                foreach (DataGrid childGrid in GridProd)
                {
                    childGrid.Width = Double.NaN;
                    childGrid.Height = Double.NaN;
                    childGrid.MaxHeight = this.ActualHeight > 300 ? this.ActualHeight - 230 : 100;
                    childGrid.MaxWidth = this.ActualWidth > 400 ? this.ActualWidth - 375 : 200;
                }
            }
        }

        private async void mnExportExcelProd_Click(object sender, RoutedEventArgs e)
        {
            if (!(GridNotaFiscal.SelectedItem is classPDV_Pendencias item)) return;

            classFoto AuxFoto = new classFoto();
            SelectFone s_Fone = new SelectFone();
            SelectsClifor s_clifor = new SelectsClifor();
            SelectCongGeraisLogo sGerais = new SelectCongGeraisLogo();

            bool TodosProd = false;
            if (row != null)
            {
                IEnumerable<DataGrid> GridProd = FindVisualChildren<DataGrid>(row);
                foreach (DataGrid childGrid in GridProd)
                {
                    if (childGrid.Columns[1].Visibility == Visibility.Visible) TodosProd = true;
                }
            }

            string folder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

            Excel.XLWorkbook workbook = new Excel.XLWorkbook();
            workbook.AddWorksheet("Produtos Vendidos");

            Excel.IXLWorksheet ws = workbook.Worksheet("Produtos Vendidos");

            int Col = 65;

            // The period layout has eight columns, A to H, with the note number first and the date
            // last; the single-coupon layout has six, A to F.
            if (TodosProd)
            {
                ws.Column("A").Width = 28; ws.Column("B").Width = 15.6; ws.Column("C").Width = 50;
                ws.Column("D").Width = 14; ws.Column("E").Width = 10; ws.Column("F").Width = 19;
                ws.Column("G").Width = 19.2; ws.Column("H").Width = 12;
            }
            else
            {
                ws.Column("A").Width = 28; ws.Column("B").Width = 50; ws.Column("C").Width = 14;
                ws.Column("D").Width = 10; ws.Column("E").Width = 19; ws.Column("F").Width = 19.2;
            }
            int Linha = 1;

            // Sums valor_total as stored, not the values written through Aux.Truncar.
            decimal Total = sNfeProduto.ListProduto.Sum(x => x.valor_total);
            string Titulo = " Produtos Vendido cliente " + item.pdv_nome_cliente;
            if (TodosProd) Titulo = " Produtos Vendido cliente " + item.pdv_nome_cliente + " período de " + cbxDtInicial.Text + " à " + cbxDatafinal.Text;
            ws.Cell("A1").Value = Titulo;
            ws.Cell("A1").Style.Font.Bold = true; ws.Range("A1:E1").Row(1).Merge();

            ws.Cell("A1").Style.Alignment.SetHorizontal(Excel.XLAlignmentHorizontalValues.Center);

            string myEmpresa = "";
            TextInfo textInfo = cultureInfo.TextInfo;

            ObservableCollection<classListClifor> MeusDados = await s_clifor.ListaClifor(apps.StrConn, "M", "ID", "-1");
            ObservableCollection<classFone> Fone = await s_Fone.ListaFone(apps.StrConn, -1, 1);
            ObservableCollection<classConfigGeral_Logo> Logo = await sGerais.ListaGerais(apps.StrConn);

            string myLogo = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\ZALLENIX\\Logo";
            if (Logo != null)
            {
                foreach (var c in Logo)
                {
                    AuxFoto.SalvaByteArrayFoto(myLogo, c.logo);
                }
            }
            myLogo = myLogo + ".jpg";
            if (File.Exists(myLogo))
            {
                var imagePath = myLogo;
                var image = ws.AddPicture(imagePath).MoveTo(ws.Cell("A2")).Scale(1);
                image.Width = 193;
                image.Height = 100;
            }
            ws.Range("A2:A6").Merge();
            ws.Cell("A2").Style.Alignment.Horizontal = Excel.XLAlignmentHorizontalValues.Center;
            ws.Cell("A2").Style.Alignment.Vertical = Excel.XLAlignmentVerticalValues.Center;
            foreach (var c in MeusDados)
            {
                myEmpresa = c.razaosocial.ToLower();
                ws.Cell("B2").Value = textInfo.ToTitleCase(myEmpresa);
                ws.Range("B2:C2").Row(1).Merge();
                ws.Cell("B3").Value = textInfo.ToTitleCase("Rua: " + (c.logradouro + ", " + c.numero).ToLower());
                ws.Range("B3:C3").Row(1).Merge();
                ws.Cell("B4").Value = textInfo.ToTitleCase(("Bairro: " + c.bairro + " CEP: " + c.cep).ToLower());
                ws.Range("B4:C4").Row(1).Merge();
                ws.Cell("B4").Value = textInfo.ToTitleCase((c.cidade + " - ").ToLower()) + c.uf + " - Brasil";
                ws.Range("B4:C4").Row(1).Merge();
            }
            foreach (var c in Fone)
            {
                ws.Cell("B5").Value = "Fone: " + textInfo.ToTitleCase(("(" + c.ddd + ") " + c.numerofone).ToLower());
                ws.Range("B5:C5").Row(1).Merge();
            }
            Linha = 9;
            if (TodosProd) ws.Cell("" + (char)Col++ + "" + Linha).Value = "Nº NFCe";
            ws.Cell("" + (char)Col++ + "" + Linha).Value = "Código";
            ws.Cell("" + (char)Col++ + "" + Linha).Value = "Descrição";
            ws.Cell("" + (char)Col++ + "" + Linha).Value = "Qdt. Vendida";
            ws.Cell("" + (char)Col++ + "" + Linha).Value = "Unid.";
            ws.Cell("" + (char)Col++ + "" + Linha).Value = "Valor Unit. (R$)";
            ws.Cell("" + (char)Col++ + "" + Linha).Value = "Total de Venda (R$)";
            if (TodosProd) ws.Cell("" + (char)Col++ + "" + Linha).Value = "Data";
            string Range = "A" + Linha + ":" + (TodosProd ? "H" : "F") + Linha; ws.Range(Range).Style.Font.Bold = true;
            ws.Range(Range).Style.Font.FontColor = Excel.XLColor.White;
            ws.Range(Range).Style.Alignment.SetHorizontal(Excel.XLAlignmentHorizontalValues.Center);
            ws.Range(Range).Style.Border.TopBorder = Excel.XLBorderStyleValues.Thin; ws.Range(Range).Style.Border.TopBorderColor = Excel.XLColor.Black;
            ws.Range(Range).Style.Border.BottomBorder = Excel.XLBorderStyleValues.Thin; ws.Range(Range).Style.Border.BottomBorderColor = Excel.XLColor.Black;
            ws.Range(Range).Style.Border.LeftBorder = Excel.XLBorderStyleValues.Thin; ws.Range(Range).Style.Border.LeftBorderColor = Excel.XLColor.Black;
            ws.Range(Range).Style.Fill.BackgroundColor = Excel.XLColor.FromArgb(5202472);
            Linha = Linha + 1;

            foreach (var c in sNfeProduto.ListProduto)
            {
                // Restarting at 64 and using ++Col puts the first cell of each line in A, aligned
                // with the headers.
                Col = 64;
                if (TodosProd) ws.Cell("" + (char)++Col + "" + Linha).Value = "'" + c.num_nfe.ToString();
                ws.Cell("" + (char)++Col + "" + Linha).Value = "'" + c.codigo_prod;
                ws.Cell("" + (char)++Col + "" + Linha).Value = c.descricao;
                ws.Cell("" + (char)++Col + "" + Linha).Value = c.qtd;
                ws.Cell("" + (char)++Col + "" + Linha).Value = c.unid;
                ws.Cell("" + (char)Col + "" + Linha).Style.Alignment.SetHorizontal(Excel.XLAlignmentHorizontalValues.Center);
                // The currency format is set before the value, which comes from Aux.Truncar with
                // 2.
                ws.Cell("" + (char)++Col + "" + Linha).Style.NumberFormat.Format = "R$ #,##0.00";
                ws.Cell("" + (char)Col + "" + Linha).Value = Aux.Truncar(c.val_unit, 2);
                ws.Cell("" + (char)Col + "" + Linha).Style.Alignment.SetHorizontal(Excel.XLAlignmentHorizontalValues.Right);
                ws.Cell("" + (char)++Col + "" + Linha).Style.NumberFormat.Format = "R$ #,##0.00";
                ws.Cell("" + (char)Col + "" + Linha).Value = Aux.Truncar(c.valor_total, 2);
                ws.Cell("" + (char)Col + "" + Linha).Style.Alignment.SetHorizontal(Excel.XLAlignmentHorizontalValues.Right);
                if (TodosProd)
                {
                    ws.Cell("" + (char)++Col + "" + Linha).Value = "'" + c.data_emissao.ToShortDateString();
                    ws.Cell("" + (char)Col + "" + Linha).Style.Alignment.SetHorizontal(Excel.XLAlignmentHorizontalValues.Right);
                }
                Range = "A" + Linha + ":" + (TodosProd ? "H" : "F") + Linha;
                ws.Range(Range).Style.Border.TopBorder = Excel.XLBorderStyleValues.Thin; ws.Range(Range).Style.Border.TopBorderColor = Excel.XLColor.Black;
                ws.Range(Range).Style.Border.BottomBorder = Excel.XLBorderStyleValues.Thin; ws.Range(Range).Style.Border.BottomBorderColor = Excel.XLColor.Black;
                int Cor = Linha % 2 == 0 ? 0 : 1;
                ws.Range(Range).Style.Fill.BackgroundColor = Cor == 1 ? Excel.XLColor.FromArgb(12900251) : Excel.XLColor.FromArgb(16777215);
                Range = "A" + Linha + ":" + (TodosProd ? "I" : "G") + Linha;
                ws.Range(Range).Style.Border.LeftBorder = Excel.XLBorderStyleValues.Thin; ws.Range(Range).Style.Border.LeftBorderColor = Excel.XLColor.Black;
                Linha = Linha + 1;
            }

            // The label goes one column left of the total: E (69) with F for six columns, F (70)
            // with G for eight.
            Linha = Linha + 1; Col = 69; if (TodosProd) Col = 70;
            ws.Cell("" + (char)Col + "" + Linha).Value = "Total:"; ws.Cell("" + (char)Col + "" + Linha).Style.Alignment.SetHorizontal(Excel.XLAlignmentHorizontalValues.Right);
            ws.Cell("" + (char)++Col + "" + Linha).Value = Total; ws.Cell("" + (char)Col + "" + Linha).Style.Font.Bold = true;
            ws.Cell("" + (char)Col + "" + Linha).Style.NumberFormat.Format = "R$ #,##0.00";

            folder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

            try
            {
                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.InitialDirectory = folder;
                saveFileDialog.FileName = "Produtos Vendido cliente.xlsx";
                saveFileDialog.Filter = "Excel file (*.xlsx)|*.xlsx";
                if (saveFileDialog.ShowDialog() == true)
                {
                    workbook.SaveAs(saveFileDialog.FileName);
                    MessageBox.Show("O Arquivo foi salvo na pasta especificada!", "SSL Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
            catch (Exception ex)
            {
                if (ex.ToString().Contains("porque ele está sendo usado por outro processo"))
                {
                    MessageBox.Show("O Arquivo está aberto feche para poder atualizar", "SSL Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
            }
        }

        /// <summary>
        /// After confirmation, cancels the sale of the lines selected in the open detail grid. Each
        /// line goes back into stock. When its coupon had a single payment, that duplicate is
        /// reduced, and a payment of kind "01" also gets a cash-out record for this register and
        /// control. Nothing happens without an open row or a selected line.
        /// </summary>
        private async void mnCancelarItem_Click(object sender, RoutedEventArgs e)
        {
            if (!(GridNotaFiscal.SelectedItem is classPDV_Pendencias item)) return;
            if (row != null)
            {
                IEnumerable<DataGrid> GridProd = FindVisualChildren<DataGrid>(row);
                MessageBoxResult result = MessageBox.Show("Você tem certeza que deseja cancelar a venda desse item??", "Cancelamento", MessageBoxButton.YesNo, MessageBoxImage.Question);
                switch (result)
                {
                    case MessageBoxResult.Yes:
                        break;
                    case MessageBoxResult.No:
                        return;
                }
                foreach (DataGrid gp in GridProd)
                {
                    classNFeProduto p = gp.SelectedItem as classNFeProduto;
                    if (p == null) continue;
                    await movEstoque.InsertEstoqueMovimentos(apps.StrConn, "E", "S", p.id_prod, p.qtd, p.ax_padrao, "DEVOLUÇÃO PRODUTO CLIENTE ITEM NFCE", apps.id_user_pdv, "NFE", p.id_nfe);
                    // The payments are those of the item's own coupon. In the period view the
                    // item may come from a coupon other than the selected one.
                    await sPdv.ListaPagamentosTela(apps.StrConn, p.id_nfe);
                    // With two or more payments no row passes the count check, so only the stock
                    // movement is recorded. For vItem, valor_total 12.00, vdesc 2.00 and voutro
                    // 0.50 give 10.50.
                    int countPag = sPdv.ListPagamentos.Count();
                    // What the customer paid for the item: its line total less its share of the
                    // discount plus its share of the surcharge.
                    decimal vItem = p.valor_total - p.vdesc + p.voutro;
                    foreach (var c in sPdv.ListPagamentos)
                    {
                        if (countPag == 1)
                        {
                            // The item's value comes off vpago, the amount kept, and the
                            // duplicate is cancelled only once nothing is left of it: 25.00 less
                            // a 10.00 item leaves 15.00 and the duplicate stands. vdup keeps what
                            // was taken at the till, since the register's closing sums it,
                            // cancelled or not, with the cash-out below. A store-credit duplicate
                            // not yet paid has no vpago: the item comes off the debt, vdup, and
                            // it is cancelled once nothing is owed.
                            string UPDATE = "update nfe_duplicata set vdup = case when vpago is null then vdup - @valor else vdup end, vpago = vpago - @valor, cancelado = (round(coalesce(vpago, vdup) - @valor, 2) <= 0) WHERE id = @id";
                            if (await ConfigSistema.ExecutaSqlParametrizado(UPDATE, new NpgsqlParameter("valor", NpgsqlDbType.Numeric) { Value = vItem }, new NpgsqlParameter("id", NpgsqlDbType.Integer) { Value = c.id_dup }))
                            {
                                // Only a payment whose metodpag_nfe is "01" adds a cash-out
                                // record, and only after its duplicate update succeeds.
                                if (c.metodpag_nfe.Equals("01"))
                                {
                                    // The cash-out amount is the item's value negated, e.g. a
                                    // 10.00 item gives -10.00.
                                    string INSERT = "insert into pdv_abertura_fechamento (vlr_informado, tipo, id_user, id_caixa, id_controle, obs) values (@valor,'SD','" + apps.id_user_pdv.ToString() + "','" + idDoCaixa.ToString() + "','" + id_controle.ToString() + "','DEVOLUÇÃO DINHEIRO CANCELAMENTO DE VENDA PRODUTO AO CLIENTE')";
                                    if (await ConfigSistema.ExecutaSqlParametrizado(INSERT, new NpgsqlParameter("valor", NpgsqlDbType.Numeric) { Value = vItem * -1 }))
                                    {

                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        private async void mnMarcarTrocaItem_Click(object sender, RoutedEventArgs e)
        {
            if (row != null)
            {
                row.DetailsVisibility = Visibility.Hidden;
            }

            TodosOsProdutos = true;
            row = (DataGridRow)GridNotaFiscal.ItemContainerGenerator.ContainerFromItem(GridNotaFiscal.SelectedItem);
            IEnumerable<DataGrid> GridProd = FindVisualChildren<DataGrid>(row);

            foreach (DataGrid childGrid in GridProd)
            {
                childGrid.Width = Double.NaN;
                childGrid.Height = Double.NaN;
                childGrid.MaxHeight = this.ActualHeight > 300 ? this.ActualHeight - 230 : 100;
                childGrid.Columns[0].Visibility = Visibility.Visible;
            }

            if (row.DetailsVisibility == Visibility.Visible) row.DetailsVisibility = Visibility.Hidden; else row.DetailsVisibility = Visibility.Visible;

            if (row.DetailsVisibility == Visibility.Visible)
            {
                dispatcherTimer = new DispatcherTimer();
                dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
                dispatcherTimer.Interval = TimeSpan.FromMilliseconds(10);
                dispatcherTimer.Start();
            }
        }

        /// <summary>
        /// Toggles marcar on each nested grid's selected line and mirrors it in
        /// app.ListAuxTrocaMerc, keyed by id_prod alone.
        /// </summary>
        private void imgTrocar_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            row = (DataGridRow)GridNotaFiscal.ItemContainerGenerator.ContainerFromItem(GridNotaFiscal.SelectedItem);
            IEnumerable<DataGrid> GridProd = FindVisualChildren<DataGrid>(row);
            foreach (DataGrid mGrid in GridProd)
            {
                classNFeProduto item = mGrid.SelectedItem as classNFeProduto;

                if (item != null)
                {
                    if (item.marcar == false) item.marcar = true; else item.marcar = false;

                    // An empty list and a product not yet listed both add a new entry with the
                    // current mark; a product already listed only has its status updated, so
                    // marking and then unmarking a line leaves one entry with status false. Lines
                    // of the same product from different coupons share that one entry.
                    if (app.ListAuxTrocaMerc.Count == 0) app.ListAuxTrocaMerc.Add(new ClassAuxTrocaMerc(item.id_nfe, item.id_prod, item.num_nfe, item.qtd, item.valor_total, item.ax_padrao, item.marcar));
                    else
                    {
                        if (app.ListAuxTrocaMerc.Where(x => x.id_prod == item.id_prod).Count() == 0)
                        {
                            app.ListAuxTrocaMerc.Add(new ClassAuxTrocaMerc(item.id_nfe, item.id_prod, item.num_nfe, item.qtd, item.valor_total, item.ax_padrao, item.marcar));
                        }
                        else
                        {
                            foreach (var p in app.ListAuxTrocaMerc.Where(x => x.id_prod == item.id_prod)) p.status = item.marcar;
                        }
                    }
                }
                mGrid.Items.Refresh();
            }
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Escape closes the window from anywhere in it.
            if (e.Key == Key.Escape)
            {
                Close();
            }
        }
        
        private void mnEnvioSefaz_Click(object sender, RoutedEventArgs e)
        {
            if (!(GridNotaFiscal.SelectedItem is classPDV_Pendencias item)) return;

            // Only receipts, with status "R", can be sent: the coupon id and
            // ConvertReciboParaCupom set to true are passed through apps and the window closes.
            if (!item.status.Equals("R"))
            {
                MessageBox.Show("Apenas cupom emitidos como recibo pode ser reenviado para Sefaz!", "Envio Para Sefaz", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else
            {
                apps.id_nfe = item.id;
                apps.ConvertReciboParaCupom = true;
                Close();
            }
        }

        /// <summary>
        /// Creates a new note for an unidentified customer holding the lines of every selected
        /// coupon, then sets apps.NovaNotaCriada and closes.
        /// </summary>
        private async void mnCriar_Click(object sender, RoutedEventArgs e)
        {
            IEnumerable<classPDV_Pendencias> itens = GridNotaFiscal.SelectedItems.OfType<classPDV_Pendencias>();
            if (itens == null) return;

            // If GravarCab returns 0, no header exists and nothing else happens; otherwise its id
            // goes to apps.id_nfe.
            int id_nfe = await insertCab.GravarCab(-10, "CLIENTE SEM IDENTIFICAÇÃO (FRENTE DE CAIXA)",0);
            if (id_nfe == 0) return;
            else apps.id_nfe = id_nfe;

            foreach (var n in itens)
            {
                await sNfeProduto.ListaNFeProduto(apps.StrConn, n.id.ToString(), "ID_NFE", 0, "", "");
                foreach (var p in sNfeProduto.ListProduto)
                {
                    // Each line's product is reloaded by id and added with its current
                    // valor_venda, the coupon line's quantity and its CFOP; a product that is not
                    // found adds nothing.
                    await sProduto.ListaProduto(apps.StrConn, p.id_prod.ToString(), "ID", 0, false);
                    foreach (var c in sProduto.ListProduto)
                    {
                        ObservableCollection<classProduto> Produto = new ObservableCollection<classProduto>() { c };
                        await add_prod.AddProd(apps.StrConn, id_nfe, "S", 1, p.cfop_nfe.ToString(), Produto, 0, 65, false, p.qtd, c.valor_venda, 0, apps.id_user_pdv,0,0,"",0);
                    }
                }
            }

            SharedVariables.apps.NovaNotaCriada = true;

            Close();
        }
    }
}
