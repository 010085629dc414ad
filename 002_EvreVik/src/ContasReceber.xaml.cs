/*
 * Drives a WPF window that lists receivable or payable titles, filters them by period, status and
 * an optional column filter, and lets the user settle, edit, cancel, protest or reopen them. myTag
 * must be called after construction with "REC" or "PAG", since it sets the screen type and starts
 * the first loads. Most loads are queued from short-lived threads onto the dispatcher, so they run
 * on the UI thread after the calling method returns and finish in no fixed order. Settlement state
 * is shared through the baixar flag on the rows of sDuplicata.ListTituloReceber, the running
 * ValorTotalBaixar and the string Tags on the toolbar images, which the click handlers read to
 * decide what a button does. Settlement and protest writes go to a web service when VersaoWeb is
 * set and otherwise straight to PostgreSQL through Npgsql. For receivables the window also imports
 * bank return files with Boleto2Net and generates new boletos.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using EvreVik.ApiBoletos;
using EvreVik.Custom_Control;
using EvreVik.classWebServiceRestFull;
using EvreVik.Email;
using EvreVik.Relatorios;
using EvreVik.Selects;
using EvreVik.ViewModel;
using Microsoft.Win32;
using Npgsql;
using NpgsqlTypes;
using ViewModel;
using System.Diagnostics.CodeAnalysis;

namespace EvreVik
{
    /// <summary>
    /// Lógica interna para ContasReceber.xaml
    /// </summary>
    public partial class ContasReceber : Window
    {
        /// <summary>
        /// Stream of the return file picked in btnArqRet_Click; btnOKImportar_Click reads it later,
        /// so a file has to be chosen before importing.
        /// </summary>
        private Stream myStream;
        /// <summary>
        /// Preview rows built from the last imported return file, each tagged with a status ("AC",
        /// "PR", "RE" or "PG"); btnOKBaixar_Click settles only the "PG" rows.
        /// </summary>
        ObservableCollection<ClassFinanceiroAuxArqRetorno> AuxTitulos { get; set; } 

        /// <summary>
        /// btnOk_Click, btnAtualizar_Click and the calculator buttons do nothing while this is
        /// true; the methods here only ever set it to false.
        /// </summary>
        private Boolean Habilit = false;
        /// <summary>
        /// True after btnEditar_Click: btnOk_Click then edits the payment data of one paid title
        /// instead of settling the marked titles, and HabilitaEdicao leaves the marking column
        /// hidden. CancelaEscolhaTitulo resets it.
        /// </summary>
        private Boolean Editar = false;
        

        /// <summary>
        /// Face value of the last row handled by SelectionChanged, kept so the juros and desconto
        /// LostFocus handlers can recompute the paid value as vdup + juros − desconto.
        /// </summary>
        decimal vdup = 0;
        List<object> Lista = null;
        ClassUpdate Update = new ClassUpdate();
        EnviaEmailSSL email = new EnviaEmailSSL();
        ConfigRegionais cr = new ConfigRegionais();
        SelectFinanceiro sBanco = new SelectFinanceiro();
        global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();
        SelectFinanceiro s_Metodo = new SelectFinanceiro();
        classWebTitulos webTitulos = new classWebTitulos();
        SelectFinanceiro sDuplicata = new SelectFinanceiro();
        SelectBancoConta sBancoConta = new SelectBancoConta();
        SelectContaContabil s_ContaContabil = new SelectContaContabil();
        /// <summary>
        /// Reads the stored column visibility settings for the payable and receivable screens;
        /// btnAplicar_Click writes them back through cr.
        /// </summary>
        SelectSQLiteTelaContasReceber CustomGrid = new SelectSQLiteTelaContasReceber();
        App app = Application.Current as App;
        Boleto2Net.ArquivoRetorno ArqRet = null;
        Boleto2Net.Boletos boletos = new Boleto2Net.Boletos();

        /// <summary>
        /// Status keyword passed to the list query; set from cbxTipoBusca and empty until a status
        /// is picked there.
        /// </summary>
        private string TipoBusca = "";
        /// <summary>
        /// Period bounds as text; myTag sets them as day.month.year with dots, and the date pickers
        /// rewrite them through Aux.FormatData_MMddyyyy. BuscaDados queries only when both are
        /// non-empty.
        /// </summary>
        private string DataINI = "";
        private string DataFIM = "";
        /// <summary>
        /// "REC" for receivables or "PAG" for payables, set by myTag; almost every query, label and
        /// permission check branches on it.
        /// </summary>
        private string TipoCadastro = "";
        /// <summary>
        /// Value of the column filter; BuscaDados rewrites it to a validated, trimmed or %-wrapped
        /// form before it goes to the query.
        /// </summary>
        private string TEXTO = "";
        /// <summary>
        /// Database column used by the column filter; BuscaDados appends an operator to it only for
        /// the span of one call.
        /// </summary>
        private string COLUNA = "";
        /// <summary>
        /// Sum of vdup of the titles currently marked for settlement, shown in txtValMoviemnto;
        /// clamped at zero when unmarking and reset by CancelaEscolhaTitulo.
        /// </summary>
        decimal ValorTotalBaixar = 0;
        
        /// <summary>
        /// Context-menu entry built in code rather than XAML; its visibility is decided per row in
        /// GridContas_ContextMenuOpening.
        /// </summary>
        MenuItem mnDetalheComissao = new MenuItem();

        /// <summary>
        /// Shows the loader and hides the three import and boleto panels, then appends the
        /// commission entry with its 16x16 icon and click handler to the grid's context menu. No
        /// data is loaded here; myTag has to run afterwards to set the screen type and start the
        /// queries.
        /// </summary>
        public ContasReceber()
        {
            InitializeComponent();
            GridLoader.Visibility = Visibility.Visible;
            GridImportacaoArq.Visibility = Visibility.Collapsed;
            GridShowImportacaoArq.Visibility = Visibility.Collapsed;
            GridGeraNovosBoletos.Visibility = Visibility.Collapsed;

            var icon = new Image();
            mnDetalheComissao.Cursor = Cursors.Hand;
            mnDetalheComissao.Header = "Visualizar Comissões";
            mnDetalheComissao.Name = "mnDetalheComissao";

            icon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Icons;component/Imagens_16x16/detalhe_16x16.png", UriKind.RelativeOrAbsolute));
            mnDetalheComissao.Icon = icon;
            mnDetalheComissao.Click +=mnDetalheComissao_Click;
            gridMenu.Items.Add(mnDetalheComissao);
        }


        /// <summary>
        /// Configures the window for receivables ("REC") or payables (anything else) and starts
        /// every initial load. The period defaults to the current month: DataINI is day 01 and
        /// DataFIM the last day from DateTime.DaysInMonth, so in a 30-day month numbered 04 DataFIM
        /// becomes "30.04." followed by the year. Each thread only queues an async delegate on the
        /// dispatcher, so the grouping, method and account loads run on the UI thread after this
        /// method returns, while Permicoes, CustoDataGridContas and BuscaDados run first.
        /// </summary>
        public void myTag(string _Tag)
        {
            TipoCadastro = _Tag;
            GridLoader.Visibility = Visibility.Visible;

            if (TipoCadastro.Equals("REC"))
            {
                // Receivables hide the title-type filter and offer boleto generation; the
                // pending-boleto panel is filled right away.
                gridTipoTitulo.Visibility = Visibility.Collapsed;
                txtDescValPagar.Text = "R$ Valor a Receber:";
                mnGerarBoleto.Visibility = Visibility.Visible;
                BuscaBoletosNaoConfirmados();
            }
            else
            {
                // Payables drop the billing-type combo, boleto generation and the return-file
                // import, which only the receivable screen uses.
                cbxTipoFat.Visibility = Visibility.Collapsed;
                gridTipoTitulo.Visibility = Visibility.Visible;

                txtDescValPagar.Text = "R$ Valor a Pagar:";
                mnGerarBoleto.Visibility = Visibility.Collapsed;
                btnArqRet.Visibility = Visibility.Collapsed;

            }
           

            // Column 0 holds the marking control; it stays hidden until HabilitaEdicao enters
            // marking mode, and CancelaEscolhaTitulo hides it again.
            GridContas.Columns[0].Visibility = Visibility.Collapsed;
            

            var Dias = DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month);
            DataINI = "01." + DateTime.Now.Month.ToString("00") + "." + DateTime.Now.Year.ToString();
            cbxDtInicial.SelectedDate = Aux.ConverterParaData("01/" + DateTime.Now.Month.ToString() + "/" + DateTime.Now.Year.ToString());
    
            DataFIM = Dias.ToString() + "." + DateTime.Now.Month.ToString("00") + "." + DateTime.Now.Year.ToString();
            cbxDatafinal.SelectedDate = Aux.ConverterParaData(Dias.ToString() + "/" + DateTime.Now.Month.ToString() + "/" + DateTime.Now.Year.ToString());
            cbxDtMovimento.SelectedDate = DateTime.Now;

            // The grouping query queued below reads this year from txtAno, so it has to be set
            // before the thread starts.
            txtAno.Text = DateTime.Now.Year.ToString();

            new System.Threading.Thread(delegate ()
            {
                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(async delegate ()
                {
                    // cbxTipoFat index 0 selects "REC" grouping and any other index "FAT"; on
                    // payables the combo is hidden but its index is still read.
                    GridTotal.ItemsSource = await sDuplicata.ListaAgrupamento(SharedVariables.apps.StrConn, txtAno.Text, TipoCadastro, cbxTipoFat.SelectedIndex == 0 ? "REC" : "FAT");

                }));
            }).Start();

            new Thread(delegate ()
            {
                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(async delegate ()
                {
                    // The "S" and "N" arguments fill the bank combo and the payment method combo
                    // from the same query; SelectionChanged later matches rows against the lists
                    // these calls leave in sBanco and s_Metodo.
                    cbxBanco.ItemsSource = await sBanco.ListaMetodoPag(SharedVariables.apps.StrConn, "S");
                    cbxMetodo.ItemsSource = await s_Metodo.ListaMetodoPag(SharedVariables.apps.StrConn, "N");
                    cbxMetodo.SelectedIndex = -1;
                }));
            }).Start();

            if (TipoCadastro.Equals("PAG"))
            {
                new Thread(delegate ()
                {
                    Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(async delegate ()
                    {
                        // Only payables load the accounting accounts at start, with category 3;
                        // btnAddContaContabil_Click uses 4 for receivables when reloading.
                        cbxContaContabil.ItemsSource = await s_ContaContabil.ListaContaContabil(SharedVariables.apps.StrConn, 3);
                        cbxContaContabil.SelectedIndex = -1;
                    }));
                }).Start();
            }
            // Permissions are applied after the type is known because their codes carry a _REC or
            // _PAG suffix that Permicoes chooses from TipoCadastro.
            Permicoes();
            CustoDataGridContas();

            BuscaDados();
        }
      
        /// <summary>
        /// Hides controls for every permission entry of this screen type whose permissao is false;
        /// entries with true change nothing, so this method never shows a control again. Setting
        /// imgCancelar.Tag to "ED" makes btnCancelar_Click ignore the click, since it only acts on
        /// "CA" and "EA". Nothing is hidden when uPermissaoTelas is null.
        /// </summary>
        private void Permicoes()
        {
            if (SharedList.appl.uPermissaoTelas != null)
            {
                foreach (var item in SharedList.appl.uPermissaoTelas)
                {
                    if (TipoCadastro.Equals("REC"))
                    {
                        if (item.cod_tela.Equals("FNC_ADC_REC") && item.permissao == false)
                        {
                            btnAdd.Visibility = Visibility.Collapsed;
                            mnCadTitulo.Visibility = Visibility.Collapsed;
                        }
                        if (item.cod_tela.Equals("FNC_EDITAR_REC") && item.permissao == false)
                        {
                            btnEditar.Visibility = Visibility.Collapsed;
                            mnCadTitulo.Visibility = Visibility.Collapsed;
                            imgCancelar.Tag = "ED";
                        }
                        if (item.cod_tela.Equals("FNC_BAIXAR_REC") && item.permissao == false)
                        {
                            mnBaixarTitulo.Visibility = Visibility.Collapsed;
                            mnPotesto.Visibility = Visibility.Collapsed;
                            btnBaixarTitulo.Visibility = Visibility.Collapsed;
                        }
                        if (item.cod_tela.Equals("FNC_VSU_TOTAL_REC") && item.permissao == false)
                        {
                            gridTotal.Visibility = Visibility.Collapsed;
                            GridEstatistica.Visibility = Visibility.Collapsed;
                        }
                    }
                    else if (TipoCadastro.Equals("PAG"))
                    {
                        if (item.cod_tela.Equals("FNC_ADC_PAG") && item.permissao == false)
                        {
                            btnAdd.Visibility = Visibility.Collapsed;
                            mnCadTitulo.Visibility = Visibility.Collapsed;
                        }
                        if (item.cod_tela.Equals("FNC_EDITAR_PAG") && item.permissao == false)
                        {
                            btnEditar.Visibility = Visibility.Collapsed;
                            mnCadTitulo.Visibility = Visibility.Collapsed;
                            imgCancelar.Tag = "ED";
                        }
                        if (item.cod_tela.Equals("FNC_BAIXAR_PAG") && item.permissao == false)
                        {
                            mnBaixarTitulo.Visibility = Visibility.Collapsed;
                            mnPotesto.Visibility = Visibility.Collapsed;
                            btnBaixarTitulo.Visibility = Visibility.Collapsed;
                        }
                        if (item.cod_tela.Equals("FNC_VSU_TOTAL_PAG") && item.permissao == false)
                        {
                            gridTotal.Visibility = Visibility.Collapsed;
                            GridEstatistica.Visibility = Visibility.Collapsed;
                        }
                    }
                }
            }
        }

        private void btnPesquisa_Click(object sender, RoutedEventArgs e)
        {
            BuscaDados();
        }

        private void edtBusca_KeyUp(object sender, KeyEventArgs e)
        {
            // Only Return runs the search; every other key just edits the text.
            if (e.Key == Key.Return)
            {
                BuscaDados();
            }
        }
        /// <summary>
        /// Reloads GridContas and the three status counters for the current period, status and
        /// optional column filter. With the column filter on, it validates edtBusca by column type,
        /// builds TEXTO and an operator-suffixed column name in newColuna, then queues four
        /// dispatcher tasks: the list query at Send priority and the overdue, to-be-due and settled
        /// statistics at Normal priority. Nothing is queried unless DataINI and DataFIM are both
        /// set. The loader is hidden by the settled-statistics callback or by a validation failure.
        /// </summary>
        public void BuscaDados()
        {
            var bkpColuna = COLUNA;
            var newColuna = COLUNA;
            // The null checks cover calls made while the XAML is still loading, when date or combo
            // handlers can fire before later named elements exist.
            if (GridLoader != null) GridLoader.Visibility = Visibility.Visible;
            if (chkColunaBusca != null)
            {
                if (chkColunaBusca.IsChecked == true)
                {
                    #region Validação Das Colunas
                    // An NFe-number filter needs text that Aux.IsNumeric accepts and is passed
                    // trimmed.
                    if (COLUNA.Equals("num_nfe"))
                    {
                        if (Aux.IsNumeric(edtBusca.Text) == false)
                        {
                            MessageBox.Show("O filtro está definido para buscar um número de NFe.\r\n\r\n" + edtBusca.Text + " Não é um número de NFe válido! Caso queira fazer uma busca normal, desmarque o filtro!", "Orbix - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                            GridLoader.Visibility = Visibility.Collapsed;

                            return;
                        }
                        else
                        {
                            TEXTO = edtBusca.Text.Trim();
                        }
                    }
                    else if (COLUNA.Equals("data_lancamento") || COLUNA.Equals("dvenc"))
                    {
                        // ConverterParaData gives the default DateTime for text it can't read,
                        // whose short form is "01/01/0001" in both day-first and month-first
                        // cultures, so that string marks an invalid date. A valid dd/mm/yyyy entry
                        // is passed with dots in place of slashes.
                        string dat = Aux.ConverterParaData(edtBusca.Text).ToShortDateString();
                        if (dat.Equals("01/01/0001"))
                        {
                            MessageBox.Show("O filtro está definido para buscar por Data.\r\n\r\n" + edtBusca.Text + " Não é uma Data válida! Caso queira fazer uma busca normal, desmarque o filtro!", "Orbix - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                            GridLoader.Visibility = Visibility.Collapsed;
                            return;
                        }
                        else
                        {
                            TEXTO = edtBusca.Text.Replace("/", ".").Trim();
                        }
                    }
                    else if (COLUNA.Equals("vdup") || COLUNA.Equals("juros") || COLUNA.Equals("vDesconto") || COLUNA.Equals("vpago"))
                    {
                        // Value columns accept a comma decimal: ReplaceVirgula runs before the
                        // numeric check, and the query receives the converted text.
                        TEXTO = Aux.ReplaceVirgula(edtBusca.Text);

                        if (Aux.IsNumeric(TEXTO) == false)
                        {
                            MessageBox.Show("O filtro está definido para buscar um valor numérico.\r\n\r\n" + TEXTO + " Não é um valor numérico válido! Caso queira fazer busca por texto, desmarque o filtro!", "Orbix - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                            GridLoader.Visibility = Visibility.Collapsed;
                            return;
                        }
                    }
                    else
                    {
                        TEXTO = edtBusca.Text.Trim();
                    }
                    #endregion
                    #region Montar Like ou "="
                    // Name and note columns use a contains match: "ana" becomes TEXTO "%ana%" with
                    // the operator " like ", taken untrimmed from edtBusca. Every other column
                    // gets " =".
                    if (COLUNA.Equals("razaosocial")
                        || COLUNA.Equals("obs"))
                    {
                        newColuna = COLUNA += " like ";
                        TEXTO = "%" + edtBusca.Text + "%";
                    }
                    else
                    {
                        newColuna = COLUNA += " =";
                    }
                    #endregion

                }
                // Starting a thread per query adds no parallelism, since each thread immediately
                // hands its delegate to the UI dispatcher; Send priority puts the list load ahead
                // of Normal items already waiting.
                if (DataINI.Equals("") == false && DataFIM.Equals("") == false)
                {

                    new Thread(delegate ()
                    {
                        Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new Action(async delegate ()
                        {
                            GridContas.ItemsSource = await sDuplicata.ListaTituloReceber(SharedVariables.apps.StrConn, DataINI, DataFIM, edtBusca.Text.Trim(), TipoBusca, TipoCadastro, newColuna, TEXTO, cbxTipoFat.SelectedIndex == 0 ? "REC" : "FAT");
                        }));
                    }).Start();

                    // Each statistics call returns "count|amount"; the part before the bar goes to
                    // its own label and the amount is added to this captured Total, so
                    // txtTotalPeriodo ends with the sum of all three. If ConverterParaDecimal
                    // reads the amounts as 100, 50 and 25, the label ends at R$ 175,00, showing
                    // partial sums in between.
                    decimal Total;
                    Total = 0;

                    new Thread(delegate ()
                    {
                        Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(async delegate ()
                        {
                            string tot = await sDuplicata.EstatisticaAtrazo(SharedVariables.apps.StrConn, DataINI, DataFIM, edtBusca.Text.Trim(), TipoCadastro, cbxTipoFat.SelectedIndex == 0 ? "REC" : "FAT");

                            txtAtraso.Text = tot.Split(new Char[] { '|' })[0];
                            Total += Aux.ConverterParaDecimal(tot.Split(new Char[] { '|' })[1]);
                            txtTotalPeriodo.Text = "Total No Período: " + String.Format(new CultureInfo("pt-BR"), "{0:c}", Total);
                        }));
                    }).Start();

                    new Thread(delegate ()
                    {
                        Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(async delegate ()
                        {
                            string tot = await sDuplicata.EstatisticaParaVencer(SharedVariables.apps.StrConn, DataINI, DataFIM, edtBusca.Text.Trim(), TipoCadastro, cbxTipoFat.SelectedIndex == 0 ? "REC" : "FAT");

                            txtVencer.Text = tot.Split(new Char[] { '|' })[0];
                            Total += Aux.ConverterParaDecimal(tot.Split(new Char[] { '|' })[1]);
                            txtTotalPeriodo.Text = "Total No Período: " + String.Format(new CultureInfo("pt-BR"), "{0:c}", Total);

                        }));
                    }).Start();

                    new Thread(delegate ()
                    {
                        Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(async delegate ()
                        {
                            string tot = await sDuplicata.EstatisticaQuitados(SharedVariables.apps.StrConn, DataINI, DataFIM, edtBusca.Text.Trim(), TipoCadastro, cbxTipoFat.SelectedIndex == 0 ? "REC" : "FAT");

                            txtQuitados.Text = tot.Split(new Char[] { '|' })[0];
                            Total += Aux.ConverterParaDecimal(tot.Split(new Char[] { '|' })[1]);
                            txtTotalPeriodo.Text = "Total No Período: " + String.Format(new CultureInfo("pt-BR"), "{0:c}", Total);

                            // Only this callback hides the loader, so it can disappear before the
                            // other two statistics have arrived.
                            if (GridLoader != null) GridLoader.Visibility = Visibility.Collapsed;
                        }));
                    }).Start();

                }
            }
            // Undoes the suffix added above. The queued list query uses the local newColuna, so
            // restoring COLUNA doesn't change what that query receives.
            COLUNA = bkpColuna;
        }

        /// <summary>
        /// Turns the focused cell into a column filter: its displayed text becomes TEXTO, the
        /// column's SortMemberPath becomes COLUNA and its header labels chkColunaBusca. The grid
        /// properties vJuros and vDesconto are renamed to the database columns juros and desconto.
        /// If nothing is selected or the cell content is not a TextBlock, the null check or the
        /// swallowed exception leaves the earlier TEXTO and COLUNA in place, yet the filter is
        /// still switched on and the search runs.
        /// </summary>
        private void mnFiltrar_Click(object sender, RoutedEventArgs e)
        {
            classTitulosReceber itens = GridContas.SelectedItem as classTitulosReceber;
            try
            {
                if (itens != null)
                {
                    if (GridContas.CurrentCell.Column != null)
                    {
                        TEXTO = ((TextBlock)GridContas.CurrentCell.Column.GetCellContent(itens)).Text;
                        COLUNA = GridContas.CurrentCell.Column.SortMemberPath;
                        chkColunaBusca.Content = GridContas.CurrentCell.Column.Header.ToString();

                        if (COLUNA.Equals("vJuros")) COLUNA = "juros";
                        if (COLUNA.Equals("vDesconto")) COLUNA = "desconto";
                    }
                }
            }
            catch (Exception)
            {

            }
            chkColunaBusca.IsChecked = true;
            gridFiltrar.Visibility = Visibility.Visible;
            // Percent signs left by a previous like filter are removed before the text goes back
            // into the search box.
            edtBusca.Text = TEXTO.Replace("%", "");
            BuscaDados();
        }

        /// <summary>
        /// Each picker change rewrites its bound through Aux.FormatData_MMddyyyy and searches
        /// again; clearing a picker keeps the previous bound.
        /// </summary>
        private void cbxDtInicial_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbxDtInicial.SelectedDate.HasValue) DataINI = Aux.FormatData_MMddyyyy(cbxDtInicial.SelectedDate.Value);
            BuscaDados();
        }

        private void cbxDatafinal_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            // Same as the start-date handler, for the end of the period.
            if (cbxDatafinal.SelectedDate.HasValue) DataFIM = Aux.FormatData_MMddyyyy(cbxDatafinal.SelectedDate.Value);
            BuscaDados();
        }

        private void GridContas_LoadingRow(object sender, DataGridRowEventArgs e)
        {
        }

        /// <summary>
        /// Applies the stored column choices by finding each column through its header text, so
        /// these strings must match the XAML headers exactly; a header that is not found gives
        /// index -1, and Columns[-1] throws. If the settings list has several rows the last one
        /// wins, and an empty list leaves every column as it is.
        /// </summary>
        private void CustoDataGridContas()
        {
            if (TipoCadastro.Equals("PAG"))
            {
                var ListPag = CustomGrid.ListaTelaContasPagar();
                foreach (var clP in ListPag)
                {
                    int x = 0;
                    x = GridContas.Columns.ToList().FindIndex(c => c.Header.Equals("Nº da NFe"));
                    GridContas.Columns[x].Visibility = clP.col_num_nfe ? Visibility.Visible : Visibility.Collapsed;

                    x = GridContas.Columns.ToList().FindIndex(c => c.Header.Equals("Data Emissão"));
                    GridContas.Columns[x].Visibility = clP.col_data_emissao ? Visibility.Visible : Visibility.Collapsed;

                    x = GridContas.Columns.ToList().FindIndex(c => c.Header.Equals("$ Juros"));
                    GridContas.Columns[x].Visibility = clP.col_vJuros ? Visibility.Visible : Visibility.Collapsed;

                    x = GridContas.Columns.ToList().FindIndex(c => c.Header.Equals("$ Desconto"));
                    GridContas.Columns[x].Visibility = clP.col_vDesconto ? Visibility.Visible : Visibility.Collapsed;

                    x = GridContas.Columns.ToList().FindIndex(c => c.Header.Equals("$ Pago"));
                    GridContas.Columns[x].Visibility = clP.col_vpago ? Visibility.Visible : Visibility.Collapsed;

                    x = GridContas.Columns.ToList().FindIndex(c => c.Header.Equals("Data da Baixa"));
                    GridContas.Columns[x].Visibility = clP.col_data_baixa ? Visibility.Visible : Visibility.Collapsed;

                    x = GridContas.Columns.ToList().FindIndex(c => c.Header.Equals("Obs."));
                    GridContas.Columns[x].Visibility = clP.col_obs ? Visibility.Visible : Visibility.Collapsed;

                    x = GridContas.Columns.ToList().FindIndex(c => c.Header.Equals("Dias Em Atraso"));
                    GridContas.Columns[x].Visibility = clP.col_dias_atrazo ? Visibility.Visible : Visibility.Collapsed;
                }
            }
            if (TipoCadastro.Equals("REC"))
            {
                var ListRec = CustomGrid.ListaTelaContasReceber();
                foreach (var clP in ListRec)
                {
                    int x = 0;
                    x = GridContas.Columns.ToList().FindIndex(c => c.Header.Equals("Nº da NFe"));
                    GridContas.Columns[x].Visibility = clP.col_num_nfe ? Visibility.Visible : Visibility.Collapsed;

                    x = GridContas.Columns.ToList().FindIndex(c => c.Header.Equals("Data Emissão"));
                    GridContas.Columns[x].Visibility = clP.col_data_emissao ? Visibility.Visible : Visibility.Collapsed;

                    x = GridContas.Columns.ToList().FindIndex(c => c.Header.Equals("$ Juros"));
                    GridContas.Columns[x].Visibility = clP.col_vJuros ? Visibility.Visible : Visibility.Collapsed;

                    x = GridContas.Columns.ToList().FindIndex(c => c.Header.Equals("$ Desconto"));
                    GridContas.Columns[x].Visibility = clP.col_vDesconto ? Visibility.Visible : Visibility.Collapsed;

                    x = GridContas.Columns.ToList().FindIndex(c => c.Header.Equals("$ Pago"));
                    GridContas.Columns[x].Visibility = clP.col_vpago ? Visibility.Visible : Visibility.Collapsed;

                    x = GridContas.Columns.ToList().FindIndex(c => c.Header.Equals("Data da Baixa"));
                    GridContas.Columns[x].Visibility = clP.col_data_baixa ? Visibility.Visible : Visibility.Collapsed;

                    x = GridContas.Columns.ToList().FindIndex(c => c.Header.Equals("Obs."));
                    GridContas.Columns[x].Visibility = clP.col_obs ? Visibility.Visible : Visibility.Collapsed;

                    x = GridContas.Columns.ToList().FindIndex(c => c.Header.Equals("Dias Em Atraso"));
                    GridContas.Columns[x].Visibility = clP.col_dias_atrazo ? Visibility.Visible : Visibility.Collapsed;
                }
            }
        }

        private void ColorRow(DataGrid dg)
        {
            try
            {
                foreach (var item in GridContas.ItemsSource)
                {
                    GridContas.UpdateLayout();
                    DataGridRow dr = GridContas.ItemContainerGenerator.ContainerFromItem(item) as DataGridRow;
                    classTitulosReceber obj = dr.DataContext as classTitulosReceber;
                    if (obj != null)
                    {
                        if (obj.dias_atrazo > 0 && !obj.pago) dr.Background = new SolidColorBrush(Color.FromRgb(255, 176, 82));
                        if (obj.cancelado) dr.Background = new SolidColorBrush(Color.FromRgb(255, 183, 183));
                        if (obj.baixar) dr.Background = new SolidColorBrush(Color.FromRgb(158, 255, 130));
                        if (obj.protestado) dr.Background = new SolidColorBrush(Color.FromRgb(209, 209, 209));
                    }

                }
                GridContas.Items.Refresh();
            }
            catch (Exception)
            {
            }
        }

        private void GridContas_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            mouse.PreviewMouseWheel(GridContas, e);
        }

        /// <summary>
        /// Copies the selected title into the settlement editors and sets the toolbar Tags that
        /// decide what Edit and Cancel do. imgCancelar.Tag becomes "ED" (cancel ignored) for
        /// cancelled titles, "CA" (cancel ends marking) while column 0 is visible, and "EA" (cancel
        /// the title) otherwise. Only a paid row, recognized by its blue check icon, enables Edit:
        /// it runs CancelaEscolhaTitulo, which sets imgEditar to "A" but also leaves marking mode,
        /// resets imgCancelar to "EA" and unmarks every title. Any other row sets imgEditar to "D".
        /// </summary>
        private void GridContas_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            classTitulosReceber itens = GridContas.SelectedItem as classTitulosReceber;
            if (itens == null) return;

            if (itens.cancelado) imgCancelar.Tag = "ED";
            else
            {
                if (GridContas.Columns[0].Visibility == Visibility.Visible) imgCancelar.Tag = "CA";
                else imgCancelar.Tag = "EA";
            }

            if (itens.imgPago.Equals("pack://application:,,,/Icons;component/Imagens_16x16/Checks/azul_checked.png")) CancelaEscolhaTitulo();
            else imgEditar.Tag = "D";

            if (itens.imgPago.Equals("pack://application:,,,/Icons;component/Imagens_16x16/delete_X_16x16.png")) imgEditar.Tag = "D";

            edtJuros.Value = itens.vJuros;
            edtDesconto.Value = itens.vDesconto;
            edtValPago.Value = itens.vpago;
            edtValOrig.Text = String.Format(new CultureInfo("pt-BR"), "{0:c}", itens.vdup);

            // Paid titles show their settlement date, parsed as pt-BR text; unpaid ones clear the
            // date so one has to be chosen before settling.
            if (itens.pago) cbxDtMovimento.SelectedDate = DateTime.Parse(itens.data_baixa, new CultureInfo("pt-BR", true));
            else cbxDtMovimento.SelectedDate = null;

            cbxMetodo.SelectedIndex = -1;
            // metodpag_nfe is text that may or may not carry a leading zero, so method id 3
            // matches both "3" and "03". The combo stays empty when nothing matches.
            if (s_Metodo.ListMetodoPag != null && s_Metodo.ListMetodoPag.Count > 0)
            {
                foreach (classAuxMetodo c in s_Metodo.ListMetodoPag)
                {
                    if (itens.metodpag_nfe.Trim().Equals(c.id_metodo.ToString()) || itens.metodpag_nfe.Trim().Equals(c.id_metodo.ToString("00")))
                    {
                        cbxMetodo.SelectedItem = c;
                        break;
                    }
                }
            }
            
            // The bank combo is matched on the integer metodpag instead.
            cbxBanco.SelectedIndex = -1;
            if (sBanco.ListMetodoPag != null && sBanco.ListMetodoPag.Count > 0)
            {
                foreach (classAuxMetodo c in sBanco.ListMetodoPag)
                {
                    if (itens.metodpag == c.id_metodo)
                    {
                        cbxBanco.SelectedItem = c;
                        break;
                    }
                }
            }

            // A title without an accounting account (id 0) clears the combo; with an id but no
            // loaded account list the previous selection is kept.
            if (itens.id_conta_contabil > 0)
            {
                if (s_ContaContabil.ListContaContabil != null)
                {
                    foreach (classContaContabil c in s_ContaContabil.ListContaContabil)
                    {
                        if (c.id == itens.id_conta_contabil)
                        {
                            cbxContaContabil.SelectedItem = c;
                            break;
                        }
                    }
                }
                else { }

            }
            else
            {
                cbxContaContabil.SelectedIndex = -1;
            }

            // The movement total shows the face value only in edit mode; in marking mode it starts
            // at zero and grows as titles are marked.
            if (Editar)
            {
                txtValMoviemnto.Text = String.Format(new CultureInfo("pt-BR"), "{0:c}", itens.vdup);
            }
            else
            {
                txtValMoviemnto.Text = String.Format(new CultureInfo("pt-BR"), "{0:c}", 0);
            }

            // The proposed paid value is face value plus juros minus desconto, e.g. 100 + 5 − 2 =
            // 103. The editors hold nullable decimals, so an empty one makes the result empty.
            // vdup is kept for the LostFocus handlers.
            edtValPago.Value = itens.vdup + edtJuros.Value - edtDesconto.Value;
            vdup = itens.vdup;
            edtValOrig.Text = String.Format(new CultureInfo("pt-BR"), "{0:c}", itens.vdup);
            #region Validações
            // Reapplies the edit-permission check after the Tag changes above, which may have set
            // imgCancelar to "CA" or "EA" for a user without edit rights.
            if (TipoCadastro.Equals("REC"))
            {
                if (SharedList.appl.uPermissaoTelas != null)
                {
                    foreach (var item in SharedList.appl.uPermissaoTelas.Where(x => x.cod_tela.Equals("FNC_EDITAR_REC") && x.permissao == false))
                    {
                        imgCancelar.Tag = "ED";
                        mnImgCancelar.Tag = "D";
                        mnCancelar.IsEnabled = false;
                    }
                }
            } else if (TipoCadastro.Equals("PAG"))
            {
                if (SharedList.appl.uPermissaoTelas != null)
                {
                    foreach (var item in SharedList.appl.uPermissaoTelas.Where(x => x.cod_tela.Equals("FNC_EDITAR_PAG") && x.permissao == false))
                    {
                        imgCancelar.Tag = "ED";
                        mnImgCancelar.Tag = "D";
                        mnCancelar.IsEnabled = false;
                    }
                }
            }
            #endregion
        }

        /// <summary>
        /// Opens the title form in standalone mode (the "-AVULSO" suffix, party id 0) and, when it
        /// closes with true, reloads the list directly, without the statistics, using the bare
        /// COLUNA and the current TEXTO.
        /// </summary>
        private async void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            cad_titulos Titulos = new cad_titulos
            {
                Owner = this.Owner
            };

            await Titulos.myTag(TipoCadastro + "-AVULSO", 0,"");
            Titulos.AddTitulo();
            if (Titulos.ShowDialog() == true)
            {
                GridContas.ItemsSource = await sDuplicata.ListaTituloReceber(SharedVariables.apps.StrConn, DataINI, DataFIM, edtBusca.Text.Trim(), TipoBusca, TipoCadastro, COLUNA, TEXTO, cbxTipoFat.SelectedIndex == 0 ? "REC" : "FAT");
            }
        }

        /// <summary>
        /// Enters edit mode for one paid title, allowed only when imgEditar.Tag is not "D", which
        /// SelectionChanged sets for unpaid rows. The paid value is recomputed from the stored
        /// vdup, the face value of the last row SelectionChanged handled.
        /// </summary>
        private void btnEditar_Click(object sender, RoutedEventArgs e)
        {
            if (imgEditar.Tag.Equals("D")) return;

            Editar = true;
            HabilitaEdicao();
            classTitulosReceber itens = GridContas.SelectedItem as classTitulosReceber;
            if (itens != null)
            {
                edtJuros.Value = itens.vJuros;
                edtDesconto.Value = itens.vDesconto;
                txtValMoviemnto.Text = String.Format(new CultureInfo("pt-BR"), "{0:c}", itens.vdup);
            }
            edtValPago.Value = vdup + edtJuros.Value - edtDesconto.Value;
        }

        /// <summary>
        /// Starts marking mode only when the loaded list has at least one unpaid title;
        /// Items.Refresh first redraws rows whose flags changed.
        /// </summary>
        private void AcaoEscolhaTitulo()
        {
            GridContas.Items.Refresh();
            if (sDuplicata.ListTituloReceber.Where(x => x.pago == false).Count() > 0)
            {
                HabilitaEdicao();
            }
            else
            {
                MessageBox.Show("A Tabela não tem nenhum título que possa ser baixado!", "Orbix - Info", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Puts the screen into input mode: the editors become writable and are recolored through
        /// Util.TrocaCor, and the toolbar Tags set Add, Edit, Settle and Refresh to "D" and Ok to
        /// "A". The marking column appears only when not editing a single paid title. imgCancelar
        /// "CA" routes the Cancel button to CancelaEscolhaTitulo, and the tooltip text changes to
        /// match.
        /// </summary>
        private void HabilitaEdicao()
        {
            if (Editar == false) GridContas.Columns[0].Visibility = Visibility.Visible;

            Util.TrocaCor(edtJuros, true);
            Util.TrocaCor(edtDesconto, true);
            Util.TrocaCor(edtValPago, true);
            Util.TrocaCor(btnCalcJuros, true);
            Util.TrocaCor(btnCalcDesconto, true);
            Util.TrocaCor(btnCalcValPago, true);

            edtJuros.IsReadOnly = false;
            edtDesconto.IsReadOnly = false;
            edtValPago.IsReadOnly = false;
            cbxContaContabil.IsReadOnly = false;
            cbxMetodo.IsReadOnly = false;
            Habilit = false;
            imgAdd.Tag = "D";
            imgEditar.Tag = "D";
            imgBaixar.Tag = "D";
            imgOk.Tag = "A";
            imgCancelar.Tag = "CA";
            imgAtualizar.Tag = "D";

            TipTilCancelar.Text = "Cancelar Escolha de Título \r\n";
            TipDetalheCalcelar.Text = "Clique aqui para cancelar a escolha de títulos.";
        }
        /// <summary>
        /// Undoes HabilitaEdicao and every mark: the editors go read-only, the marking column
        /// hides, the Tags return to their idle values, ValorTotalBaixar is zeroed and each marked
        /// row is unmarked. imgCancelar "EA" makes Cancel cancel the selected title again. Editar
        /// is cleared last, so btnOk_Click is back in batch mode afterwards.
        /// </summary>
        private void CancelaEscolhaTitulo()
        {
            Habilit = false;
            Util.TrocaCor(edtJuros, false);
            Util.TrocaCor(edtDesconto, false);
            Util.TrocaCor(edtValPago, false);
            Util.TrocaCor(btnCalcJuros, false);
            Util.TrocaCor(btnCalcDesconto, false);
            Util.TrocaCor(btnCalcValPago, false);

            edtJuros.IsReadOnly = true;
            edtDesconto.IsReadOnly = true;
            edtValPago.IsReadOnly = true;
            cbxContaContabil.IsReadOnly = true;
            cbxMetodo.IsReadOnly = true;

            GridContas.Columns[0].Visibility = Visibility.Collapsed;

            imgCancelar.Tag = "EA";
            imgBaixar.Tag = "A";
            imgOk.Tag = "D";
            imgAtualizar.Tag = "A";
            imgEditar.Tag = "A";
            imgAdd.Tag = "A";

            ValorTotalBaixar = 0;
            TipTilCancelar.Text = "Apagar um registro \r\n";
            TipDetalheCalcelar.Text = "Clique aqui para apagar este registro.";

            txtValMoviemnto.Text = String.Format(new CultureInfo("pt-BR"), "{0:c}", ValorTotalBaixar);

            GridContas.Items.Refresh();

            // The flags are cleared on ListTituloReceber, which this screen treats as the grid's
            // rows; the refresh that follows redraws them.
            foreach (var item in sDuplicata.ListTituloReceber.Where(x => x.baixar == true))
            {
                item.baixar = false;
            }
            Editar = false;
            GridContas.Items.Refresh();
        }

        private void btnBaixarTitulo_Click(object sender, RoutedEventArgs e)
        {
            AcaoEscolhaTitulo();
        }

        /// <summary>
        /// Toggles the selected title's mark from the context menu, which is only shown when a row
        /// is selected; cancelled titles are left alone. Marking 100 and then 50 shows R$ 150,00;
        /// unmarking the 100 leaves 50, and a negative total is clamped to zero. With no marks left
        /// the screen leaves marking mode, otherwise it enters or stays in it.
        /// </summary>
        private void mnBaixarTitulo_Click(object sender, RoutedEventArgs e)
        {
            classTitulosReceber itens = GridContas.SelectedItem as classTitulosReceber;
            foreach (var item in sDuplicata.ListTituloReceber)
            {
                if (itens.id == item.id)
                {
                    if(item.cancelado)
                    {
                        break;
                    }
                    if (item.baixar == false)
                    {
                        ValorTotalBaixar += itens.vdup;
                        item.baixar = true;
                    }
                    else
                    {
                        ValorTotalBaixar -= itens.vdup;
                        if (ValorTotalBaixar < 0) ValorTotalBaixar = 0;
                        item.baixar = false;
                    }
                    break;
                }
            }
            txtValMoviemnto.Text = String.Format(new CultureInfo("pt-BR"), "{0:c}", ValorTotalBaixar);
            if(sDuplicata.ListTituloReceber.Where(x => x.baixar == true).Count() == 0)
            {
                CancelaEscolhaTitulo();
            }else AcaoEscolhaTitulo();
        }

        /// <summary>
        /// Rebuilds the context menu for the selected row, or hides the whole menu when nothing is
        /// selected, which lets the other menu handlers assume a selection. Titles typed "REC"
        /// never show commissions; other titles show them when ndup starts with "CV", which needs
        /// at least two characters, or when the account id is 158. Settle is hidden for cancelled
        /// or paid titles and its header flips between mark and unmark. The permission checks run
        /// last, so they override the choices made before them.
        /// </summary>
        private void GridContas_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            classTitulosReceber itens = GridContas.SelectedItem as classTitulosReceber;
            if (itens == null)
            {
                gridMenu.Visibility = Visibility.Collapsed;
                return;
            }

            gridMenu.Visibility = Visibility.Visible;

            foreach (var item in sDuplicata.ListTituloReceber)
            {
                if (itens.id == item.id)
                {
                    if (item.tipo_titulo.Equals("REC"))
                    {
                        img_mnCadTitulo.Tag = "RA";
                        mnDetalheComissao.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        img_mnCadTitulo.Tag = "PA";

                        if (itens.ndup.Substring(0, 2).Equals("CV") || itens.id_conta_contabil == 158) mnDetalheComissao.Visibility = Visibility.Visible;
                        else mnDetalheComissao.Visibility = Visibility.Collapsed;
                    }
                    if (item.cancelado || item.pago) mnBaixarTitulo.Visibility = Visibility.Collapsed;
                    else mnBaixarTitulo.Visibility = Visibility.Visible;

                    if (item.baixar)
                    {
                        mnBaixarTitulo.Header = "Desmarcar Título";
                        imgMenuBaixar.Tag = "FALSE";
                    }
                    else
                    {
                        mnBaixarTitulo.Header = "Marcar Título Para Baixar";
                        imgMenuBaixar.Tag = "TRUE";
                    }

                    if (item.protestado)
                    {
                        mnPotesto.Header = "Retira Marca de Protesto";
                    }
                    else
                    {
                        mnPotesto.Header = "Marcar Como Portestado";
                    }
                    break;
                }
            }
            
            if (itens.cancelado) mnImgCancelar.Tag = "D";
            else mnImgCancelar.Tag = "A";

            if(TipoCadastro.Equals("REC"))
            {
                if (SharedList.appl.uPermissaoTelas != null)
                {
                    foreach (var item in SharedList.appl.uPermissaoTelas.Where(x=>x.cod_tela.Equals("FNC_EDITAR_REC") && x.permissao == false))
                    {
                        imgCancelar.Tag = "ED";
                        mnImgCancelar.Tag = "D";
                        mnCancelar.IsEnabled = false;
                    }
                    foreach(var item in SharedList.appl.uPermissaoTelas.Where(x=>x.cod_tela.Equals("FNC_BAIXAR_REC") && x.permissao==false))
                    {
                        mnBaixarTitulo.Visibility = Visibility.Collapsed;
                    }
                }
            } else if(TipoCadastro.Equals("PAG"))
            {
                if (SharedList.appl.uPermissaoTelas != null)
                {
                    foreach (var item in SharedList.appl.uPermissaoTelas.Where(x => x.cod_tela.Equals("FNC_EDITAR_PAG") && x.permissao == false))
                    {
                        imgCancelar.Tag = "ED";
                        mnImgCancelar.Tag = "D";
                        mnCancelar.IsEnabled = false;
                    }
                    foreach (var item in SharedList.appl.uPermissaoTelas.Where(x => x.cod_tela.Equals("FNC_BAIXAR_PAG") && x.permissao == false))
                    {
                        mnBaixarTitulo.Visibility = Visibility.Collapsed;
                    }
                }
            }

            // A selected row always makes SelectedItems non-empty here, so the sum entry shows
            // whenever the menu does; mnSomaLinhas_Click itself requires more than one row.
            if (GridContas.SelectedItems.Count > 0) mnSomaLinhas.Visibility = Visibility.Visible;
            else mnSomaLinhas.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Marks or unmarks a title when the click lands on an image carrying a Tag inside a cell.
        /// The loop climbs the visual tree from the clicked element until it reaches a cell or a
        /// column header, so header clicks and untagged content are ignored. Paid titles are
        /// refused with a message. Unmarking the last marked title runs CancelaEscolhaTitulo;
        /// marking adds to the total and enables Ok without calling HabilitaEdicao.
        /// </summary>
        private void GridContas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            bool IsTag = false;
            DependencyObject source = (DependencyObject)e.OriginalSource;
            try
            {
                // A Tag on the clicked image is what sets the marking icon apart from ordinary
                // cell content.
                if ((source as Image) != null)
                    if (((Image)source).Tag != null) IsTag = true;
            }
            catch (Exception)
            {
                return;
            }
            
            while (source != null && !(source is DataGridCell) && !(source is DataGridColumnHeader))
                source = VisualTreeHelper.GetParent(source);

            if (source == null) return;

            if (source is DataGridCell && IsTag)
            {
                DataGridCell dgc = source as DataGridCell;
                classTitulosReceber _classDataGrid = dgc.DataContext as classTitulosReceber;

                if (_classDataGrid.pago)
                {
                    MessageBox.Show("Esse Título já foi baixado!", "Orbix - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                if (_classDataGrid.baixar == true)
                {
                    _classDataGrid.baixar = false;
                    ValorTotalBaixar -= _classDataGrid.vdup;
                    if (ValorTotalBaixar < 0) ValorTotalBaixar = 0;
                    if (sDuplicata.ListTituloReceber.Where(x => x.baixar == true).Count() > 0)
                    {

                    }
                    else
                    {
                        CancelaEscolhaTitulo();
                        return;
                    }
                }
                else
                {
                    ValorTotalBaixar += _classDataGrid.vdup;
                    imgOk.Tag = "A";
                    imgAtualizar.Tag = "D";
                    _classDataGrid.baixar = true;

                }
                txtValMoviemnto.Text = String.Format(new CultureInfo("pt-BR"), "{0:c}", ValorTotalBaixar);

                GridContas.Items.Refresh();
            }
        }

        /// <summary>
        /// Saves settlement data in one of two modes chosen by Editar. Batch mode (Editar false)
        /// checks the date, the method, a nonzero paid value and, for some method ids, a bank, then
        /// after confirmation settles every marked title with the same juros and desconto. Edit
        /// mode changes juros, desconto, method, bank, account and date of the selected paid title
        /// without touching its paid flag. Both modes use the web service when VersaoWeb is set and
        /// otherwise update nfe_duplicata with Npgsql parameters. Payables always need an
        /// accounting account.
        /// </summary>
        private async void btnOk_Click(object sender, RoutedEventArgs e)
        {
            if (Habilit) return;

            // id_conta_contabil and cod_banco hold literal-style text, either "null" or a quoted
            // value such as "'12'"; ValorSql converts them for parameters, while the JSON builder
            // copies them as they are.
            int id_metodo = 0;
            int id_metodo_nfe = 0;
            string id_conta_contabil = "null";
            string cod_banco = "null";
            string Mensagem = "";
            if (cbxContaContabil.SelectedIndex == -1 && TipoCadastro.Equals("PAG"))
            {
                MessageBox.Show("O Campo Conta Contábil é de preenchimento Obrigatório!", "Orbix - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                cbxContaContabil.IsDropDownOpen = true;
                return;
            }
            if (Editar == false)
            {
                if (cbxDtMovimento.SelectedDate.HasValue == false)
                {
                    MessageBox.Show("Você deve informar uma data da baixa para estes Títulos!", "Orbix - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    cbxDtMovimento.IsDropDownOpen = true;
                    return;
                }

                if (cbxMetodo.SelectedIndex == -1)
                {
                    MessageBox.Show("O Campo Método de pagamento é de preenchimento Obrigatório!", "Orbix - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                    cbxMetodo.IsDropDownOpen = true;
                    return;
                }
                if (edtValPago.Value == 0)
                {
                    MessageBox.Show("O valor de pagamento não pode ser Zero! Um valor maior que zero é de preenchimento Obrigatório!", "Orbix - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                    edtValPago.Focus();
                    return;
                }
                // For these method ids a collection bank is required; other methods may be saved
                // without one.
                if (cbxMetodo.SelectedIndex > -1 && cbxBanco.SelectedIndex == -1)
                {
                    classAuxMetodo Aux_Metodo = cbxMetodo.SelectedItem as classAuxMetodo;
                    if (Aux_Metodo != null)
                        if (Aux_Metodo.id_metodo == 3 || Aux_Metodo.id_metodo == 4 || Aux_Metodo.id_metodo == 14 || Aux_Metodo.id_metodo == 15 || Aux_Metodo.id_metodo == 16 || Aux_Metodo.id_metodo == 17 || Aux_Metodo.id_metodo == 18)
                        {
                            MessageBox.Show("O Campo Banco Cobrança é de preenchimento Obrigatório!", "Orbix - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                            cbxBanco.IsDropDownOpen = true;
                            return;
                        }
                }
                Mensagem = "Será baixado de forma automática todos os títulos marcados, Será aplicado para todos:\r\n\r\n" +
                        "Um acrécimos de: " + edtJuros.Text + "\r\n" +
                        "Um desconto de: " + edtDesconto.Text + "\r\n\r\n" +
                        "Deseja prosseguir com está operação?";
                
            }
            else
            {
                // Edit mode accepts only a paid title, the same rule SelectionChanged uses to
                // enable the Edit button.
                classTitulosReceber itens = GridContas.SelectedItem as classTitulosReceber;

                if (itens == null) return;

                if (itens.pago == false)
                {
                    MessageBox.Show("O item escolhido não possui dados a serem editados. Apenas itens que já foram pagos podem ser editado.", "Orbix - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                id_metodo = 0;
                id_conta_contabil = "null";
                classAuxMetodo Metodo_NFe = cbxMetodo.SelectedItem as classAuxMetodo;
                if (Metodo_NFe != null) id_metodo_nfe = Metodo_NFe.id_metodo;

                classAuxMetodo Banco = cbxBanco.SelectedItem as classAuxMetodo;
                // A bank whose codigo_banco is "0" counts as no bank: metodpag stays 0 and
                // cod_banco stays null.
                if (Banco != null)
                {
                    if (!Banco.codigo_banco.Equals("0"))
                    {
                        id_metodo = Banco.id_metodo;
                        cod_banco = "'" + Banco.codigo_banco + "'";
                    }
                }
                if (cbxContaContabil.SelectedIndex > -1 && TipoCadastro.Equals("PAG"))
                {
                    List<object> Lista2 = new List<object>();
                    Lista2.Add(cbxContaContabil.SelectedItem);
                    foreach (classContaContabil Conta in Lista2)
                    {
                        id_conta_contabil = "'" + Conta.id.ToString() + "'";
                        break;
                    }
                }
                // With no juros and no desconto the paid value has to equal the face value, so
                // vdup 100 with edtValPago 95 is refused. The value saved is still recomputed
                // below as vdup + juros − desconto rather than read from edtValPago.
                if ( edtDesconto.Value==0 && edtJuros.Value == 0 && edtValPago.Value != itens.vdup
                    )
                {
                    MessageBox.Show("O valor do Pagamento informado é diferente do valor original. Informe um valor de desconto ou de juros para esse pagamento", "Orbix - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                // This local vdup hides the field of the same name inside this block.
                decimal vdup = itens.vdup;
                decimal Valor = vdup + edtJuros.Value.Value - edtDesconto.Value.Value;

                if(SharedVariables.apps.VersaoWeb)
                {
                    // Under a comma-decimal culture ToString gives "103,50"; the replace sends
                    // "103.50" so the text reads as a decimal in the JSON.
                    string JSon = CriaStringJSonBaixaTitulo(itens.id.ToString(), Valor.ToString().Replace(',','.'), id_metodo.ToString(), id_conta_contabil, cod_banco);
                    bool Retorno = await webTitulos.BaixaTitulo("uInfoBaixa", JSon);
                    if (Retorno == false) return;
                }
                else
                {
                    // The update leaves pago untouched, so an edit never changes whether the title
                    // counts as settled. PostgreSQL errors that Aux.MessagemErrosPostgres does not
                    // handle are emailed with the SQL and shown, and the method returns before the
                    // row is changed locally. A paid row already has its date loaded by
                    // SelectionChanged, which the date parameters read.
                    using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
                    {
                        Conex1.Open();
                        string UPDATE = "update nfe_duplicata set juros = @juros, desconto = @desconto, vpago = @vpago, metodpag_nfe = @metodpag_nfe, metodpag = @metodpag, " +
                            "data_baixa = @data_baixa, id_conta_contabil = @id_conta_contabil, mes_baixa = @mes_baixa, ano_baixa = @ano_baixa, cod_banco = @cod_banco WHERE id = @id";

                        using (NpgsqlCommand pgCom = new NpgsqlCommand(UPDATE, Conex1))
                        {
                            AddParametro(pgCom, "juros", edtJuros.Value.ToString().Replace(',', '.'));
                            AddParametro(pgCom, "desconto", edtDesconto.Value.ToString().Replace(',', '.'));
                            AddParametro(pgCom, "vpago", Valor.ToString().Replace(',', '.'));
                            AddParametro(pgCom, "metodpag_nfe", id_metodo_nfe.ToString("00"));
                            AddParametro(pgCom, "metodpag", id_metodo.ToString());
                            AddParametro(pgCom, "data_baixa", cbxDtMovimento.SelectedDate.Value.ToShortDateString().Replace("/", "."));
                            AddParametro(pgCom, "id_conta_contabil", ValorSql(id_conta_contabil));
                            AddParametro(pgCom, "mes_baixa", cbxDtMovimento.SelectedDate.Value.Month.ToString());
                            AddParametro(pgCom, "ano_baixa", cbxDtMovimento.SelectedDate.Value.Year.ToString());
                            AddParametro(pgCom, "cod_banco", ValorSql(cod_banco));
                            AddParametro(pgCom, "id", itens.id.ToString());
                            try
                            {
                                pgCom.ExecuteNonQuery();
                             
                            }
                            catch (Exception ex)
                            {
                                if (!Aux.MessagemErrosPostgres(ex.ToString()))
                                {
                                    email.EnviaErro("ContasReceber - btnOk_Click()", UPDATE + "\r\n " + ex.ToString());
                                    MessageBox.Show(ex.ToString());
                                }
                                return;
                            }
                        }
                    }
                }
                
                // After a successful save the row object is updated in place so the grid shows the
                // change without a reload; the text "null" maps to account id 0.
                itens.data_baixa = "";
                itens.vJuros = edtJuros.Value.Value;
                itens.vDesconto = edtDesconto.Value.Value;
                itens.metodpag_nfe = id_metodo_nfe.ToString("00");
                itens.vpago = Valor;
                itens.imgPago = "pack://application:,,,/Icons;component/Imagens_16x16/Checks/azul_checked.png";
                itens.data_baixa = cbxDtMovimento.SelectedDate.Value.ToShortDateString();
                itens.id_conta_contabil = id_conta_contabil.Equals("null") ? 0 : Aux.StringToInt(id_conta_contabil.Replace("'", ""));
                GridContas.Items.Refresh();
                CancelaEscolhaTitulo();
                return;
            }
            // The confirmation lists the juros and desconto that every marked title will receive.
            MessageBoxResult result = MessageBox.Show(Mensagem, "Orbix - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
            switch (result)
            {
                case MessageBoxResult.Yes:
                    // Same method, bank and account resolution as edit mode. For payables the
                    // check at the start guarantees a selected account, so the loop always finds
                    // one.
                    id_metodo = 0;
                    id_conta_contabil = "null";
                    classAuxMetodo Metodo_NFe = cbxMetodo.SelectedItem as classAuxMetodo;
                    if (Metodo_NFe != null) id_metodo_nfe = Metodo_NFe.id_metodo;

                    classAuxMetodo Banco = cbxBanco.SelectedItem as classAuxMetodo;
                    if (Banco != null)
                    {
                        if (!Banco.codigo_banco.Equals("0"))
                        {
                            id_metodo = Banco.id_metodo;
                            cod_banco = "'" + Banco.codigo_banco + "'";
                        }
                    }
                    if (TipoCadastro.Equals("PAG"))
                    {
                        List<object> Lista2 = new List<object>();
                        Lista2.Add(cbxContaContabil.SelectedItem);
                        foreach (classContaContabil Conta in Lista2)
                        {
                            id_conta_contabil = "'" + Conta.id.ToString() + "'";
                            break;
                        }
                    }

                    // Web mode posts each marked title on its own; a failed post leaves that title
                    // unpaid locally and the loop goes on with the next one, after which
                    // CancelaEscolhaTitulo clears all marks.
                    if (SharedVariables.apps.VersaoWeb)
                    {
                        foreach (var item in sDuplicata.ListTituloReceber.Where(x => x.baixar == true))
                        {
                            decimal vdup = item.vdup;
                            // Every title gets the same juros and desconto: titles of 100, 200 and
                            // 50 with juros 10 and no desconto are saved as 110, 210 and 60.
                            decimal Valor = vdup + edtJuros.Value.Value - edtDesconto.Value.Value;
                            string JSon = CriaStringJSonBaixaTitulo(item.id.ToString(), Valor.ToString().Replace(',','.'), id_metodo.ToString(), id_conta_contabil, cod_banco);

                            bool Retorno = await webTitulos.BaixaTitulo("bTitulosREC", JSon);
                            if (Retorno)
                            {
                                item.pago = true;
                                item.data_baixa = cbxDtMovimento.SelectedDate.Value.ToShortDateString();
                                item.vJuros = edtJuros.Value.Value;
                                item.vDesconto = edtDesconto.Value.Value;
                                item.vpago = Valor;
                                item.imgPago = "pack://application:,,,/Icons;component/Imagens_16x16/Checks/azul_checked.png";
                            }
                        }
                        CancelaEscolhaTitulo();
                        return;
                    }

                    // One connection serves all updates, each a separate statement with no shared
                    // transaction. On the first failure the method returns: titles already saved
                    // are paid, the rest stay marked and marking mode stays on.
                    using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
                    {
                        Conex1.Open();
                        foreach (var item in sDuplicata.ListTituloReceber.Where(x => x.baixar == true))
                        {
                            decimal vdup = item.vdup;
                            decimal Valor = vdup + edtJuros.Value.Value - edtDesconto.Value.Value;

                            string UPDATE = "update nfe_duplicata set juros = @juros, desconto = @desconto, vpago = @vpago, metodpag_nfe = @metodpag_nfe, metodpag = @metodpag, " +
                                "pago ='T', data_baixa = @data_baixa, id_conta_contabil = @id_conta_contabil, mes_baixa = @mes_baixa, ano_baixa = @ano_baixa, cod_banco = @cod_banco WHERE id = @id";
                            using (NpgsqlCommand pgCom = new NpgsqlCommand(UPDATE, Conex1))
                            {
                                AddParametro(pgCom, "juros", edtJuros.Value.ToString().Replace(',', '.'));
                                AddParametro(pgCom, "desconto", edtDesconto.Value.ToString().Replace(',', '.'));
                                AddParametro(pgCom, "vpago", Valor.ToString().Replace(',', '.'));
                                AddParametro(pgCom, "metodpag_nfe", id_metodo_nfe.ToString("00"));
                                AddParametro(pgCom, "metodpag", id_metodo.ToString());
                                // The date is the first 10 characters of the nullable DateTime's
                                // string form, so this needs a culture whose date part is 10
                                // characters long, such as dd/MM/yyyy, which becomes dd.MM.yyyy.
                                AddParametro(pgCom, "data_baixa", cbxDtMovimento.SelectedDate.ToString().Substring(0, 10).Replace('/', '.'));
                                AddParametro(pgCom, "id_conta_contabil", ValorSql(id_conta_contabil));
                                AddParametro(pgCom, "mes_baixa", cbxDtMovimento.SelectedDate.Value.Month.ToString());
                                AddParametro(pgCom, "ano_baixa", cbxDtMovimento.SelectedDate.Value.Year.ToString());
                                AddParametro(pgCom, "cod_banco", ValorSql(cod_banco));
                                AddParametro(pgCom, "id", item.id.ToString());
                                try
                                {
                                    pgCom.ExecuteNonQuery();
                                    item.pago = true;
                                    item.data_baixa = cbxDtMovimento.SelectedDate.Value.ToShortDateString();
                                    item.vJuros = edtJuros.Value.Value;
                                    item.vDesconto = edtDesconto.Value.Value;
                                    item.vpago = Valor;
                                    item.imgPago = "pack://application:,,,/Icons;component/Imagens_16x16/Checks/azul_checked.png";
                                    item.metodpag_nfe = id_metodo_nfe.ToString("00");
                                    item.id_conta_contabil = id_conta_contabil.Equals("null") ? 0 : Aux.StringToInt(id_conta_contabil.Replace("'", ""));
                                    GridContas.Items.Refresh();
                                }
                                catch (Exception ex)
                                {
                                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                                    {
                                        email.EnviaErro("ContasReceber - btnOk_Click()", UPDATE + "\r\n " + ex.ToString());
                                        MessageBox.Show(ex.ToString());
                                    }
                                    return;
                                }
                            }
                        }
                        CancelaEscolhaTitulo();
                    }
                    break;

                case MessageBoxResult.No:
                    break;
            }
        }

        /// <summary>
        /// Turns the literal-style strings used in btnOk_Click into parameter values: null or the
        /// text "null" becomes DBNull, a value wrapped in single quotes loses them ("'12'" gives
        /// "12"), and anything else passes through unchanged. A lone "'" is shorter than two
        /// characters and is returned as it is.
        /// </summary>
        private static object ValorSql(string valor)
        {
            if (valor == null || valor.Equals("null")) return DBNull.Value;
            if (valor.Length >= 2 && valor.StartsWith("'") && valor.EndsWith("'")) return valor.Substring(1, valor.Length - 2);
            return valor;
        }

        /// <summary>
        /// Adds a parameter typed NpgsqlDbType.Unknown, so Npgsql sends the value as text of
        /// unknown type and PostgreSQL resolves it against the target column. That is why callers
        /// pass numbers and dates as strings with dot decimals and dotted dates. A null value
        /// becomes DBNull.
        /// </summary>
        private static void AddParametro(NpgsqlCommand cmd, string nome, object valor)
        {
            cmd.Parameters.Add(new NpgsqlParameter(nome, NpgsqlDbType.Unknown) { Value = valor ?? DBNull.Value });
        }

        /// <summary>
        /// Builds a one-element JSON array by string concatenation for the web settlement calls.
        /// Juros, desconto and the date are read from the screen editors, not from the arguments,
        /// and pago is always "T". Values are inserted without escaping, and id_conta_contabil and
        /// cod_banco keep their quotes or the text null, so "'12'" is sent inside the JSON string
        /// as '12'. Any exception, such as no date selected, is shown and "" is returned.
        /// </summary>
        private string CriaStringJSonBaixaTitulo(string id, string ValorPag, string id_metodo, string id_conta_contabil, string cod_banco)
        {
            string JSon = "";
            try
            {
                JSon = "[{\"id\":\"" + id +
                            "\",\"juros\":\"" + edtJuros.Value.ToString().Replace(',', '.') +
                            "\",\"desconto\":\"" + edtDesconto.Value.ToString().Replace(',', '.') +
                            "\",\"vpago\":\"" + ValorPag +
                            "\",\"metodpag\":\"" + id_metodo +
                            "\",\"pago\":\"T\",\"data_baixa\":\"" + cbxDtMovimento.SelectedDate.Value.Date.ToShortDateString().Replace('/', '.') + "\",\"id_conta_contabil\":\"" + id_conta_contabil +
                            "\",\"mes_baixa\":\"" + cbxDtMovimento.SelectedDate.Value.Month.ToString() +
                            "\",\"ano_baixa\":\"" + cbxDtMovimento.SelectedDate.Value.Year.ToString() +
                            "\",\"cod_banco\":\"" + cod_banco + "\"}]";

                return JSon;
            }
            catch (Exception f)
            {
                MessageBox.Show(f.ToString());
            }
            return "";
        }

        /// <summary>
        /// The Cancel button has two meanings picked by imgCancelar.Tag: "CA" ends marking mode and
        /// "EA" cancels the selected title; "ED" and any other value do nothing.
        /// </summary>
        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            if (imgCancelar.Tag.Equals("CA"))
            {
                CancelaEscolhaTitulo();
            }
            else if (imgCancelar.Tag.Equals("EA")) CancelarTitulo();
        }

        /// <summary>
        /// After confirmation flags the selected title as cancelled through Update.ExcSql, and only
        /// when that returns true marks the row cancelled and shows the delete icon. The id is
        /// placed in the SQL text, and there is no separate web-mode path.
        /// </summary>
        private async void CancelarTitulo()
        {
            classTitulosReceber itens = GridContas.SelectedItem as classTitulosReceber;

            if (itens == null) return;

            MessageBoxResult result = MessageBox.Show("Deseja cancelar este Título no valor de " + String.Format(new CultureInfo("pt-BR"), "{0:c}", itens.vdup) + "\r\nEmitido para: " + itens.razaosocial, "Orbix - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
            switch (result)
            {
                case MessageBoxResult.Yes:
                    string UPDATE = "update nfe_duplicata set cancelado = 'T' WHERE id ='" + itens.id.ToString() + "'";
                    bool Retorno = await Update.ExcSql(SharedVariables.apps.StrConn, UPDATE);
                    if (Retorno)
                    {
                        itens.cancelado = true;
                        itens.imgPago = "pack://application:,,,/Icons;component/Imagens_16x16/delete_X_16x16.png";
                        GridContas.Items.Refresh();
                    }
                    break;

                case MessageBoxResult.No:
                    break;
            }
        }

        private async void btnAtualizar_Click(object sender, RoutedEventArgs e)
        {
            // The grouping, the payment methods (with the "T" argument) and the list reload only
            // when Habilit is false; receivables recheck pending boletos either way.
            if (Habilit == false)
            {
                GridTotal.ItemsSource = await sDuplicata.ListaAgrupamento(SharedVariables.apps.StrConn, txtAno.Text, TipoCadastro, cbxTipoFat.SelectedIndex == 0 ? "REC" : "FAT");
                cbxMetodo.ItemsSource = await s_Metodo.ListaMetodoPag(SharedVariables.apps.StrConn, "T");
                
                BuscaDados();
            }
            if (TipoCadastro.Equals("REC")) BuscaBoletosNaoConfirmados();
        }

        /// <summary>
        /// Changing the billing type only relabels the date filter and reloads the grouping; the
        /// title list follows on the next search.
        /// </summary>
        private async void cbxTipoFat_DropDownClosed(object sender, EventArgs e)
        {
            txtNameFiltro.Header = cbxTipoFat.SelectedIndex == 0 ? "Filtrar Por Data Vencimento:" : "Filtrar Por Data Faturamento:";
            GridTotal.ItemsSource = await sDuplicata.ListaAgrupamento(SharedVariables.apps.StrConn, txtAno.Text, TipoCadastro, cbxTipoFat.SelectedIndex == 0 ? "REC" : "FAT");
        }

        /// <summary>
        /// The pending-boleto panel is visible only when the query leaves a non-empty
        /// ListNaoConfirmado.
        /// </summary>
        private async void BuscaBoletosNaoConfirmados()
        {
            myBoletosNaoConfirmado.ItemsSource = await sDuplicata.BuscaBoletoNaoConfirmado(SharedVariables.apps.StrConn);
            if (sDuplicata.ListNaoConfirmado == null || sDuplicata.ListNaoConfirmado.Count == 0) gridBoletosNaoConfirmados.Visibility = Visibility.Collapsed;
            else gridBoletosNaoConfirmados.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Maps combo index 0 to 4 onto the status keyword sent to the list query; any other index
        /// keeps the previous keyword. The null check covers selection changes raised while the
        /// window is still loading.
        /// </summary>
        private void cbxTipoBusca_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbxTipoBusca == null) return;

            if (cbxTipoBusca.SelectedIndex == 0)
            {
                TipoBusca = "ATRASO";
            }
            else if (cbxTipoBusca.SelectedIndex == 1)
            {
                TipoBusca = "ABERTO";
            }
            else if (cbxTipoBusca.SelectedIndex == 2)
            {
                TipoBusca = "QUITADOS";
            }
            else if (cbxTipoBusca.SelectedIndex == 3)
            {
                TipoBusca = "TODOS";
            }else if(cbxTipoBusca.SelectedIndex==4)
            {
                TipoBusca = "TODOS_NAO_CALCEL";
            }
            BuscaDados();
        }
        /// <summary>
        /// Clicking the year label swaps it for an editable box with its text selected.
        /// </summary>
        private void TextBlock_MouseUp(object sender, MouseButtonEventArgs e)
        {
            txtAno.Visibility = Visibility.Collapsed;
            edtAno.Visibility = Visibility.Visible;
            edtAno.Text = txtAno.Text;
            edtAno.Focus();
            edtAno.SelectAll();
        }

        /// <summary>
        /// Steps the year down by one and reloads the grouping; the label must hold a number that
        /// fits Int16, or Convert throws.
        /// </summary>
        private async void btnMenos_Click(object sender, RoutedEventArgs e)
        {
            txtAno.Text = (Convert.ToInt16(txtAno.Text) - 1).ToString();
            edtAno.Visibility = Visibility.Collapsed;
            txtAno.Visibility = Visibility.Visible;
            edtAno.Text = txtAno.Text;
            GridTotal.ItemsSource = await sDuplicata.ListaAgrupamento(SharedVariables.apps.StrConn, txtAno.Text, TipoCadastro, cbxTipoFat.SelectedIndex == 0 ? "REC" : "FAT");
        }

        private async void btnMais_Click(object sender, RoutedEventArgs e)
        {
            // Same as btnMenos_Click, one year up.
            txtAno.Text = (Convert.ToInt16(txtAno.Text) + 1).ToString();
            edtAno.Visibility = Visibility.Collapsed;
            txtAno.Visibility = Visibility.Visible;
            edtAno.Text = txtAno.Text;
            GridTotal.ItemsSource = await sDuplicata.ListaAgrupamento(SharedVariables.apps.StrConn, txtAno.Text, TipoCadastro, cbxTipoFat.SelectedIndex == 0 ? "REC" : "FAT");
        }

        private async void edtAno_KeyUp(object sender, KeyEventArgs e)
        {
            // Enter commits the typed year without any check and reloads the grouping with it.
            if (e.Key.Equals(Key.Return))
            {
                edtAno.Visibility = Visibility.Collapsed;
                txtAno.Text = edtAno.Text;
                txtAno.Visibility = Visibility.Visible;
                GridTotal.ItemsSource = await sDuplicata.ListaAgrupamento(SharedVariables.apps.StrConn, txtAno.Text, TipoCadastro, cbxTipoFat.SelectedIndex == 0 ? "REC" : "FAT");
            }
        }

        /// <summary>
        /// Opens the bank list dialog without its Add button; when it closes with true, the bank
        /// combo is reloaded and the payment method chosen before is reselected by id from
        /// s_Metodo.ListMetodoPag. A null earlier selection simply matches nothing.
        /// </summary>
        private async void btnAddBanco_Click(object sender, RoutedEventArgs e)
        {
            cad_MetodoPag MetodoPag = new cad_MetodoPag
            {
                Owner = Owner
            };
            MetodoPag.Listar_Banco("S");
            MetodoPag.btnAdd.Visibility = Visibility.Collapsed;
            if (MetodoPag.ShowDialog() == true)
            {
                List<object> Lista = new List<object>();
                Lista.Add(cbxMetodo.SelectedItem);
                cadPrazoPagamento CadPrazoPagamento = new cadPrazoPagamento()
                {
                    Owner = Owner
                };
                cbxBanco.ItemsSource = await sBanco.ListaMetodoPag(SharedVariables.apps.StrConn, "S");
                foreach (classAuxMetodo Met in s_Metodo.ListMetodoPag)
                {
                    foreach (classAuxMetodo a in Lista)
                    {
                        if (a != null)
                        {
                            if (Met.id_metodo == a.id_metodo)
                            {
                                cbxMetodo.SelectedItem = Met;
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each calculator button opens its editor's popup unless Habilit is set.
        /// </summary>
        private void btnCalcJuros_Click(object sender, RoutedEventArgs e)
        {
            if (Habilit) return;
            edtJuros.IsOpen = true;
        }

        private void btnCalcDesconto_Click(object sender, RoutedEventArgs e)
        {
            if (Habilit) return;
            edtDesconto.IsOpen = true;
        }

        private void btnCalcValPago_Click(object sender, RoutedEventArgs e)
        {
            if (Habilit) return;
            edtValPago.IsOpen = true;
        }

        /// <summary>
        /// These icons only change cbxTipoBusca; its SelectionChanged handler sets the keyword and
        /// runs the search.
        /// </summary>
        private void iconAtrazo_MouseUp(object sender, MouseButtonEventArgs e)
        {
            cbxTipoBusca.SelectedIndex = 0;
        }

        private void iconVencer_MouseUp(object sender, MouseButtonEventArgs e)
        {
            cbxTipoBusca.SelectedIndex = 1;
        }

        private void iconQuitado_MouseUp(object sender, MouseButtonEventArgs e)
        {
            cbxTipoBusca.SelectedIndex = 2;
        }

        private void mnCancelar_Click(object sender, RoutedEventArgs e)
        {
            // Tag "D", set for cancelled titles or a missing edit permission, blocks this menu
            // entry.
            if (mnImgCancelar.Tag.Equals("D")) return;
            CancelarTitulo();
        }

        /// <summary>
        /// Toggles the protest mark of the selected title after confirmation, sending "T" to mark
        /// and "F" to remove. Web mode calls ProtestaTitulo; otherwise nfe_duplicata is updated
        /// directly and PostgreSQL errors are reported as in btnOk_Click. The row's flag and icon,
        /// hammer or hourglass, are then changed locally after that call.
        /// </summary>
        private async void mnPotesto_Click(object sender, RoutedEventArgs e)
        {
            classTitulosReceber item = GridContas.SelectedItem as classTitulosReceber;
            string Textprotesto = "";
            string Protestado = "F";
            if (item.protestado==false)
            {
                Textprotesto = "Deseja marcar este título no valor de: " + String.Format(new CultureInfo("pt-BR"), "{0:c}", item.vdup) + "\r\n\r\nEmitido para: " + item.razaosocial + " Como protestado?";
                Protestado = "T";
            }
            else
            {
                Textprotesto = "Deseja retirar a marca de protesto para este título no valor de: " + String.Format(new CultureInfo("pt-BR"), "{0:c}", item.vdup) + "\r\n\r\nEmitido para: " + item.razaosocial;
                Protestado = "F";
            }
            MessageBoxResult result = MessageBox.Show(Textprotesto, "Orbix - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
            switch (result)
            {
                case MessageBoxResult.Yes:
                    if (SharedVariables.apps.VersaoWeb)
                    {
                        await webTitulos.ProtestaTitulo(Protestado, item.id.ToString());
                    }else
                    {
                        using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
                        {
                            Conex1.Open();
                            if (item != null)
                            {
                                string UPDATE = "update nfe_duplicata set protestado = @protestado WHERE id = @id";
                                using (NpgsqlCommand pgCom = new NpgsqlCommand(UPDATE, Conex1))
                                {
                                    AddParametro(pgCom, "protestado", Protestado);
                                    AddParametro(pgCom, "id", item.id.ToString());
                                    try
                                    {
                                        pgCom.ExecuteNonQuery();
                                    }
                                    catch (Exception ex)
                                    {
                                        if (!Aux.MessagemErrosPostgres(ex.ToString()))
                                        {
                                            email.EnviaErro("ContasReceber - mnPotesto_Click()", UPDATE + "\r\n " + ex.ToString());
                                            MessageBox.Show(ex.ToString());
                                        }
                                    }
                                }
                            }
                        }
                    }
                    if(Protestado.Equals("T"))
                    {
                        item.protestado = true; 
                        item.imgPago = "pack://application:,,,/Icons;component/Imagens_16x16/martelo16x16.png";
                    }
                    else
                    {
                        item.protestado = false;
                        item.imgPago = "pack://application:,,,/Icons;component/Imagens_16x16/hourglass16x16.png";
                    }
                    GridContas.Items.Refresh();
                    break;

                case MessageBoxResult.No:
                    break;
            }
        }

        private void edtJuros_LostFocus(object sender, RoutedEventArgs e)
        {
            // Recomputes the paid value from the stored vdup when juros loses focus; both editors
            // must hold a value, since .Value on an empty one throws.
            edtValPago.Value = vdup + edtJuros.Value.Value - edtDesconto.Value.Value;
        }

        private void edtDesconto_LostFocus(object sender, RoutedEventArgs e)
        {
            // Same recomputation when desconto loses focus.
            edtValPago.Value = vdup + edtJuros.Value.Value - edtDesconto.Value.Value;
        }

        private void mnCadTitulo_Click(object sender, RoutedEventArgs e)
        {
            AbrirTitulo();
        }

        /// <summary>
        /// Opens the title form for the selected row. The party type starts as "C" and each later
        /// true flag overrides it, so a row flagged both supplier and employee gets "E". The form
        /// is restored from the row's document ids (NF, NFS, incoming NF, standalone) and, if it
        /// closes with true, the list reloads without the statistics.
        /// </summary>
        private async void AbrirTitulo()
        {
            classTitulosReceber item = GridContas.SelectedItem as classTitulosReceber;
            if (item == null) return;

            string TipoCadClifor = "C";
            if (item.cad_cliente) TipoCadClifor = "C";
            if (item.cad_fornecedor) TipoCadClifor = "F";
            if (item.cad_transportador) TipoCadClifor = "T";
            if (item.cad_representante) TipoCadClifor = "R";
            if (item.cad_funcionario) TipoCadClifor = "E";

            cad_titulos Titulos = new cad_titulos
            {
                Owner = Owner
            };

            await Titulos.myTag(TipoCadastro, item.id_clifor,TipoCadClifor);
            await Titulos.Restaurar(item.id, item.id_nf, item.id_nfs, item.id_nfentrada, item.id_avulso, item.num_serie_nf, item.id_clifor);
            if (Titulos.ShowDialog() == true)
            {
                GridContas.ItemsSource = await sDuplicata.ListaTituloReceber(SharedVariables.apps.StrConn, DataINI, DataFIM, edtBusca.Text.Trim(), TipoBusca, TipoCadastro, COLUNA, TEXTO, cbxTipoFat.SelectedIndex == 0 ? "REC" : "FAT");
            }
        }

        /// <summary>
        /// Unchecking the filter empties the search text, TEXTO and COLUNA, so the next search runs
        /// with no column filter.
        /// </summary>
        private void chkColunaBusca_Unchecked(object sender, RoutedEventArgs e)
        {
            edtBusca.Text = "";
            TEXTO = "";
            COLUNA = "";
            gridFiltrar.Visibility = Visibility.Collapsed;
            BuscaDados();
        }

        /// <summary>
        /// Exports the whole grid with headers through the clipboard: all cells are selected,
        /// copied and read back in text format, which is tab-separated, then written to the Desktop
        /// as ContasReceber_ or ContasPagar_ plus today's short date with slashes made dashes and
        /// an .xls extension. The system clipboard is overwritten. A selected row is required, and
        /// any failure is silently ignored.
        /// </summary>
        private void mnExportar_Click(object sender, RoutedEventArgs e)
        {
            classTitulosReceber itens = GridContas.SelectedItem as classTitulosReceber;
            if (itens == null) return;

            try
            {
                GridContas.SelectAllCells();
                GridContas.ClipboardCopyMode = DataGridClipboardCopyMode.IncludeHeader;
                ApplicationCommands.Copy.Execute(null, GridContas);
                var csv = System.Text.Encoding.Default.GetBytes((string)Clipboard.GetData(DataFormats.CommaSeparatedValue));
                var csvDoc = System.Text.Encoding.Default.GetString(csv);

                var csv1 = System.Text.Encoding.Default.GetBytes((string)Clipboard.GetData(DataFormats.Text));
                var csvDoc1 = System.Text.Encoding.Default.GetString(csv1);
                GridContas.UnselectAllCells();
                var path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
                string NameArquivo = "";
                if (TipoCadastro.Equals("REC")) NameArquivo = "ContasReceber_" + DateTime.Now.Date.ToShortDateString().Replace("/", "-") + ".xls";
                else NameArquivo = "ContasPagar_" + DateTime.Now.Date.ToShortDateString().Replace("/", "-") + ".xls";
                using (StreamWriter sw = new StreamWriter(path + @"\" + NameArquivo, false, System.Text.Encoding.Default))
                {
                    sw.Write(csvDoc1);
                }
                MessageBox.Show("O Arquivo foi salvo no Desktop","Orbix Info", MessageBoxButton.OK, MessageBoxImage.Information);

            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Remembers the current account id, opens the account editor and, when it closes with
        /// true, reloads the accounts (category 4 for receivables, 3 otherwise) and reselects that
        /// id. An id of 0 matches nothing.
        /// </summary>
        private async void btnAddContaContabil_Click(object sender, RoutedEventArgs e)
        {
            int id_conta = 0;
            Lista = new List<object>();
            if (cbxContaContabil.SelectedItem != null)
            {
                Lista.Add(cbxContaContabil.SelectedItem);
                foreach (classContaContabil cat in Lista)
                {
                    if (cat != null) id_conta = cat.id;
                }
            }
            Cad_ContaContabil windows = new Cad_ContaContabil
            {
                Owner = Owner
            };

            if (windows.ShowDialog() == true)
            {
                if (TipoCadastro.Equals("REC")) cbxContaContabil.ItemsSource = await s_ContaContabil.ListaContaContabil(SharedVariables.apps.StrConn, 4);
                else cbxContaContabil.ItemsSource = await s_ContaContabil.ListaContaContabil(SharedVariables.apps.StrConn, 3);

                foreach (classContaContabil cat in s_ContaContabil.ListContaContabil)
                {
                    if (cat.id == id_conta)
                    {
                        cbxContaContabil.SelectedItem = cat;
                        break;
                    }
                }
            }
        }

        private void GridTotal_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            mouse.PreviewMouseWheel(GridTotal, e);
        }

        
        /// <summary>
        /// Opens the column settings panel with each toggle set from the stored settings of this
        /// screen type.
        /// </summary>
        private void mnCustomColumn_Click(object sender, RoutedEventArgs e)
        {
            if (TipoCadastro.Equals("PAG"))
            {
                var ListPag = CustomGrid.ListaTelaContasPagar();
                foreach (var clP in ListPag)
                {
                    tg_col_num_nfe.trocaStatus(clP.col_num_nfe);
                    tg_col_data_emissao.trocaStatus(clP.col_data_emissao);
                    tg_col_vJuros.trocaStatus(clP.col_vJuros);
                    tg_col_vDesconto.trocaStatus(clP.col_vDesconto);
                    tg_col_vpago.trocaStatus(clP.col_vpago);
                    tg_col_data_baixa.trocaStatus(clP.col_data_baixa);
                    tg_col_obs.trocaStatus(clP.col_obs);
                    tg_col_dias_atrazo.trocaStatus(clP.col_dias_atrazo);
                }
            }
            if (TipoCadastro.Equals("REC"))
            {
                var ListRec = CustomGrid.ListaTelaContasReceber();
                foreach (var clP in ListRec)
                {
                    tg_col_num_nfe.trocaStatus(clP.col_num_nfe);
                    tg_col_data_emissao.trocaStatus(clP.col_data_emissao);
                    tg_col_vJuros.trocaStatus(clP.col_vJuros);
                    tg_col_vDesconto.trocaStatus(clP.col_vDesconto);
                    tg_col_vpago.trocaStatus(clP.col_vpago);
                    tg_col_data_baixa.trocaStatus(clP.col_data_baixa);
                    tg_col_obs.trocaStatus(clP.col_obs);
                    tg_col_dias_atrazo.trocaStatus(clP.col_dias_atrazo);
                }
            }
            gridCustonColumn.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Saves each toggle as "T" or "F" into the screen's settings table, one SQLite update per
        /// column, then reapplies the visibility through CustoDataGridContas. The updates have no
        /// WHERE clause, so every row of the table receives the values.
        /// </summary>
        private void btnAplicar_Click(object sender, RoutedEventArgs e)
        {
            if (TipoCadastro.Equals("PAG"))
            {
                cr.Exec_SQLite("update TelaContasPagar set col_num_nfe='" + (tg_col_num_nfe.Toggled1 ? "T" : "F") + "';");
                cr.Exec_SQLite("update TelaContasPagar set col_data_emissao='" + (tg_col_data_emissao.Toggled1 ? "T" : "F") + "';");
                cr.Exec_SQLite("update TelaContasPagar set col_vJuros='" + (tg_col_vJuros.Toggled1 ? "T" : "F") + "';");
                cr.Exec_SQLite("update TelaContasPagar set col_vDesconto='" + (tg_col_vDesconto.Toggled1 ? "T" : "F") + "';");
                cr.Exec_SQLite("update TelaContasPagar set col_vpago='" + (tg_col_vpago.Toggled1 ? "T" : "F") + "';");
                cr.Exec_SQLite("update TelaContasPagar set col_data_baixa='" + (tg_col_data_baixa.Toggled1 ? "T" : "F") + "';");
                cr.Exec_SQLite("update TelaContasPagar set col_obs='" + (tg_col_obs.Toggled1 ? "T" : "F") + "';");
                cr.Exec_SQLite("update TelaContasPagar set col_dias_atrazo='" + (tg_col_dias_atrazo.Toggled1 ? "T" : "F") + "';");
            }
            if(TipoCadastro.Equals("REC"))
            {
                cr.Exec_SQLite("update TelaContasReceber set col_num_nfe='" + (tg_col_num_nfe.Toggled1 ? "T" : "F") + "';");
                cr.Exec_SQLite("update TelaContasReceber set col_data_emissao='" + (tg_col_data_emissao.Toggled1 ? "T" : "F") + "';");
                cr.Exec_SQLite("update TelaContasReceber set col_vJuros='" + (tg_col_vJuros.Toggled1 ? "T" : "F") + "';");
                cr.Exec_SQLite("update TelaContasReceber set col_vDesconto='" + (tg_col_vDesconto.Toggled1 ? "T" : "F") + "';");
                cr.Exec_SQLite("update TelaContasReceber set col_vpago='" + (tg_col_vpago.Toggled1 ? "T" : "F") + "';");
                cr.Exec_SQLite("update TelaContasReceber set col_data_baixa='" + (tg_col_data_baixa.Toggled1 ? "T" : "F") + "';");
                cr.Exec_SQLite("update TelaContasReceber set col_obs='" + (tg_col_obs.Toggled1 ? "T" : "F") + "';");
                cr.Exec_SQLite("update TelaContasReceber set col_dias_atrazo='" + (tg_col_dias_atrazo.Toggled1 ? "T" : "F") + "';");
            }
            CustoDataGridContas();
            gridCustonColumn.Visibility = Visibility.Collapsed;
        }

        private void btnCancelAplicar_Click(object sender, RoutedEventArgs e)
        {
            gridCustonColumn.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// Clicking a label flips the toggle next to it; nothing is saved until btnAplicar_Click.
        /// </summary>
        private void txt_num_nfe_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            tg_col_num_nfe.trocaStatus(!tg_col_num_nfe.Toggled1);
        }

        private void txt_data_emissao_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            tg_col_data_emissao.trocaStatus(!tg_col_data_emissao.Toggled1);
        }

        private void txt_vJuros_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            tg_col_vJuros.trocaStatus(!tg_col_vJuros.Toggled1);
        }

        private void txt_vDesconto_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            tg_col_vDesconto.trocaStatus(!tg_col_vDesconto.Toggled1);
        }

        private void txt_vpago_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            tg_col_vpago.trocaStatus(!tg_col_vpago.Toggled1);
        }

        private void txt_data_baixa_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            tg_col_data_baixa.trocaStatus(!tg_col_data_baixa.Toggled1);
        }

        private void txt_obs_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            tg_col_obs.trocaStatus(!tg_col_obs.Toggled1);
        }

        private void txt_dias_atrazo_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            tg_col_dias_atrazo.trocaStatus(!tg_col_dias_atrazo.Toggled1);
        }

        /// <summary>
        /// Sums the face values of the selected rows, skipping cancelled ones: 100, 50 and a
        /// cancelled 30 give R$ 150,00. Fewer than two rows show a hint instead. The selection is
        /// cleared afterwards.
        /// </summary>
        private void mnSomaLinhas_Click(object sender, RoutedEventArgs e)
        {
            if(GridContas.SelectedItems.Count>1)
            {
                List<classTitulosReceber> lstChkClientes = new List<classTitulosReceber>();
                for (int i = 0; i < GridContas.SelectedItems.Count; i++)
                {
                    lstChkClientes.Add((classTitulosReceber)GridContas.SelectedItems[i]) ;
                }

                decimal Soma = lstChkClientes.Where(x => x.cancelado == false).Sum(x => x.vdup);

                MessageBox.Show("Valor total selecionado: " + String.Format(new CultureInfo("pt-BR"), "{0:c}", Soma), "Orbix - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                GridContas.SelectedIndex = -1;
            }
            else
            {
                MessageBox.Show("Você deve selecionar mais de uma linha para Somar. Utilize a tecla Shift ou CTRL para selecionar mais de uma linha.", "Orbix - Info", MessageBoxButton.OK, MessageBoxImage.Information);

            }
        }

        /// <summary>
        /// Reopens every selected title: pago false, vpago 0 and the settlement date, month and
        /// year null, each row in its own statement awaited in turn. metodpag_nfe becomes '99' when
        /// it was "16" or "18" and NULL otherwise. The list reloads once at the end.
        /// </summary>
        private async void mnDefinirNaoPago_Click(object sender, RoutedEventArgs e)
        {
            if (GridContas.SelectedItems.Count > 0)
            {
                List<classTitulosReceber> customerList = new List<classTitulosReceber>();
                for (int i = 0; i < GridContas.SelectedItems.Count; i++)
                {
                    customerList.Add((classTitulosReceber)GridContas.SelectedItems[i]);
                }

                foreach(var item in customerList)
                {
                    string metodpag_nfe = "null";
                    if (item.metodpag_nfe.Equals("16") || item.metodpag_nfe.Equals("18")) metodpag_nfe = "'99'";
                    await Update.ExcSql(SharedVariables.apps.StrConn,"update nfe_duplicata set pago = false, vpago=0, data_baixa=null, metodpag_nfe="+ metodpag_nfe + ",mes_baixa=null, ano_baixa=null where id='" + item.id + "';");
                }
                BuscaDados();
              MessageBox.Show("Feito!", "Orbix - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                GridContas.SelectedIndex = -1;

            }
            else
            {
                MessageBox.Show("Você deve selecionar pelo menos uma linha para poder definir como não pago. Utilize a tecla Shift ou CTRL para selecionar mais de uma linha.", "Orbix - Info", MessageBoxButton.OK, MessageBoxImage.Information);

            }    
        }

        private void GridTotal_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            AgrupamentoReceber itens = GridTotal.SelectedItem as AgrupamentoReceber;

        }

        /// <summary>
        /// Loads the bank accounts, preselects the first, shows the import panel and asks for the
        /// return file. The filter extension comes from the last account in the list: "crt" for
        /// code "748", "ret" otherwise. The chosen file stays open in myStream for
        /// btnOKImportar_Click, and a background thread emails a copy as an attachment, ignoring
        /// any error. Cancelling the dialog hides the panel.
        /// </summary>
        private async void btnArqRet_Click(object sender, RoutedEventArgs e)
        {
            await sBancoConta.ListaContaBanco(SharedVariables.apps.StrConn, "");
            cbxBancoConta.ItemsSource = sBancoConta.ListContaBanco;
            if (sBancoConta.ListContaBanco != null && sBancoConta.ListContaBanco.Count > 0) cbxBancoConta.SelectedIndex = 0;
            else cbxBancoConta.SelectedIndex = -1;
            GridImportacaoArq.Visibility = Visibility.Visible;
            OpenFileDialog dlg = new OpenFileDialog();
            foreach (classBancoContaBoleto conta in sBancoConta.ListContaBanco) dlg.Filter = "Arquivo de Retorno(*." + (conta.cod_banco.Equals("748") ? "crt" : "ret") + ")|*." + (conta.cod_banco.Equals("748") ? "crt" : "ret") + "|All files (*.*)|*.*";
            if (dlg.ShowDialog() == true)
            {
                myStream = dlg.OpenFile();
                new System.Threading.Thread(delegate ()
                {
                    Thread.CurrentThread.IsBackground = true;
                    try
                    {
                        email.paramentrosMail("Orbix - Info XML", "suporte@orbix.example", "", "Arquivo De Retorno", SharedVariables.apps.myRazaoSocial + " - Arquivo De Retorno para teste de importação!");
                        email.AddAnexoPath(dlg.FileName);
                        email.EnviarEmail();
                    }
                    catch(Exception)
                    {

                    }
                }).Start();    
            }
            else
            {
                GridImportacaoArq.Visibility = Visibility.Collapsed;
            }

        }

        /// <summary>
        /// Reads the return file with Boleto2Net for the chosen account's bank, in CNAB400 layout
        /// when cnab is 400 and CNAB240 otherwise, and turns each returned boleto into preview
        /// rows. For the two handled bank codes it looks up matching titles, writes acceptance
        /// ("AC"), protest ("PR") or rejection ("RE") to nfe_duplicata at once, and shows a message
        /// for protests and rejections. Settlements are not written here: codes accepted by
        /// PodeBaixar only add "PG" rows, which btnOKBaixar_Click applies later. The preview opens
        /// only when at least one row was produced.
        /// </summary>
        private async void btnOKImportar_Click(object sender, RoutedEventArgs e)
        {
            classBancoContaBoleto Banco = cbxBancoConta.SelectedItem as classBancoContaBoleto;
            if (Banco == null)
            {
                MessageBox.Show("Selecione o Banco do Arquivo de retorno que você esta importando!", "Orbix - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                cbxBancoConta.IsDropDownOpen = true;
                return;
            }

            boletos.Banco = Boleto2Net.Banco.Instancia(Aux.StringToInt(Banco.cod_banco));

            if (Banco.cnab == 400) ArqRet = new Boleto2Net.ArquivoRetorno(boletos.Banco, Boleto2Net.TipoArquivo.CNAB400, false);
            else ArqRet = new Boleto2Net.ArquivoRetorno(boletos.Banco, Boleto2Net.TipoArquivo.CNAB240, false);

            AuxTitulos = new ObservableCollection<ClassFinanceiroAuxArqRetorno>();
            foreach (Boleto2Net.Boleto item in ArqRet.LerArquivoRetorno(myStream))
            {
                if (Banco.cod_banco.Equals("341"))
                {
                    // This bank's lookup passes 0 for the value argument, while the other handled
                    // code passes the boleto's ValorTitulo; both leave their matches in
                    // ListAuxTitulo for the branches below.
                    await sDuplicata.BuscaTitulo(SharedVariables.apps.StrConn, item.NumeroDocumento.Trim(), item.NumeroControleParticipante,0);
                    //Verifica se o arquivo é de entrada
                    if (item.CodigoOcorrencia.Equals("02") || item.CodigoOcorrencia.Equals("04"))
                    {
                        foreach (classTitulosReceber c in sDuplicata.ListAuxTitulo)
                        {
                            string UPDATE = "update nfe_duplicata set boleto_aceito='AC' where id='" + c.id.ToString() + "';";
                            await Update.ExcSql(SharedVariables.apps.StrConn, UPDATE);

                            AuxTitulos.Add(new ClassFinanceiroAuxArqRetorno(c.id, c.ndup, item.Banco.Codigo.ToString(), c.razaosocial, item.ValorPagoCredito, item.ValorMulta, item.ValorTitulo, item.ValorJurosDia, item.DataCredito, c.data_lancamento, c.dvenc, "AC"));
                        }
                    }
                    else if (item.CodigoOcorrencia.Equals("75"))
                    {
                        //75 CONFIRMAÇÃO DE RECEBIMENTO DE INSTRUÇÃO DE ENTRADA EM NEGATIVAÇÃO EXPRESSA;
                        foreach (classTitulosReceber c in sDuplicata.ListAuxTitulo)
                        {
                            string UPDATE = "update nfe_duplicata set protestado='T' where id='" + c.id.ToString() + "';";
                            await Update.ExcSql(SharedVariables.apps.StrConn, UPDATE);

                            AuxTitulos.Add(new ClassFinanceiroAuxArqRetorno(c.id, c.ndup, item.Banco.Codigo.ToString(), c.razaosocial, item.ValorPagoCredito, item.ValorMulta, item.ValorTitulo, item.ValorJurosDia, item.DataCredito, c.data_lancamento, c.dvenc, "PR"));
                            MessageBox.Show("Boleto " + c.ndup + "\r\n\r\n75 - CONFIRMAÇÃO DE RECEBIMENTO DE INSTRUÇÃO DE ENTRADA EM NEGATIVAÇÃO EXPRESSA", "Orbix - Info", MessageBoxButton.OK, MessageBoxImage.Warning);
                        }
                    }else if(!item.CodigoOcorrencia.Equals("06")&& !item.CodigoOcorrencia.Equals("09"))
                    {
                        // Any code other than 06 and 09 reaching this branch is recorded as a
                        // rejection; 06 and 09 are left to PodeBaixar.
                        foreach (classTitulosReceber c in sDuplicata.ListAuxTitulo)
                        {
                            string UPDATE = "update nfe_duplicata set boleto_aceito='RE' where id='" + c.id.ToString() + "';";
                            await Update.ExcSql(SharedVariables.apps.StrConn, UPDATE);

                            AuxTitulos.Add(new ClassFinanceiroAuxArqRetorno(c.id, c.ndup, item.Banco.Codigo.ToString(), c.razaosocial, item.ValorPagoCredito, item.ValorMulta, item.ValorTitulo, item.ValorJurosDia, item.DataCredito, c.data_lancamento, c.dvenc, "RE"));
                            MessageBox.Show("Boleto " + c.ndup + "\r\n\r\n" + item.CodigoOcorrencia + " - " + item.DescricaoOcorrencia, "Orbix - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                    }
                }
                else if (Banco.cod_banco.Equals("748"))
                {
                    await sDuplicata.BuscaTitulo(SharedVariables.apps.StrConn, item.NumeroDocumento.Trim(), item.NumeroControleParticipante, item.ValorTitulo);
                    //Verifica se o arquivo é de entrada
                    if (item.CodigoOcorrencia.Equals("02") || item.CodigoOcorrencia.Equals("04"))
                    {
                        foreach (classTitulosReceber c in sDuplicata.ListAuxTitulo)
                        {
                            string UPDATE = "update nfe_duplicata set boleto_aceito='AC' where id='" + c.id.ToString() + "';";
                            await Update.ExcSql(SharedVariables.apps.StrConn, UPDATE);

                            AuxTitulos.Add(new ClassFinanceiroAuxArqRetorno(c.id, c.ndup, item.Banco.Codigo.ToString(), c.razaosocial, item.ValorPagoCredito, item.ValorMulta, item.ValorTitulo, item.ValorJurosDia, item.DataCredito, c.data_lancamento, c.dvenc, "AC"));
                        }
                    }else if(item.CodigoOcorrencia.Equals("23")||item.CodigoOcorrencia.Equals("80"))
                    {
                        foreach (classTitulosReceber c in sDuplicata.ListAuxTitulo)
                        {
                            string UPDATE = "update nfe_duplicata set protestado='T' where id='" + c.id.ToString() + "';";
                            await Update.ExcSql(SharedVariables.apps.StrConn, UPDATE);

                            AuxTitulos.Add(new ClassFinanceiroAuxArqRetorno(c.id, c.ndup, item.Banco.Codigo.ToString(), c.razaosocial, item.ValorPagoCredito, item.ValorMulta, item.ValorTitulo, item.ValorJurosDia, item.DataCredito, c.data_lancamento, c.dvenc, "PR"));
                            MessageBox.Show("Boleto " + c.ndup + "\r\n\r\n23 - Entrada de título em cartório!", "Orbix - Info", MessageBoxButton.OK, MessageBoxImage.Warning);
                        }
                    } else if(item.CodigoOcorrencia.Equals("28"))
                    {
                        
                    }else if(item.CodigoOcorrencia.Equals("03") || item.CodigoOcorrencia.Equals("24") || item.CodigoOcorrencia.Equals("29") || item.CodigoOcorrencia.Equals("30") || item.CodigoOcorrencia.Equals("32"))
                    {
                        // Code 28 falls into an empty branch and changes nothing; 03, 24, 29, 30
                        // and 32 are rejections, with 29 shown under its own message title.
                        foreach (classTitulosReceber c in sDuplicata.ListAuxTitulo)
                        {
                            string UPDATE = "update nfe_duplicata set boleto_aceito='RE' where id='" + c.id.ToString() + "';";
                            await Update.ExcSql(SharedVariables.apps.StrConn, UPDATE);

                            AuxTitulos.Add(new ClassFinanceiroAuxArqRetorno(c.id, c.ndup, item.Banco.Codigo.ToString(), c.razaosocial, item.ValorPagoCredito, item.ValorMulta, item.ValorTitulo, item.ValorJurosDia, item.DataCredito, c.data_lancamento, c.dvenc, "RE"));
                            if (item.CodigoOcorrencia.Equals("29")) MessageBox.Show("Boleto " + c.ndup + "\r\n\r\n" + item.CodigoOcorrencia + " - " + item.DescricaoOcorrencia, "Rejeitado pelo pagador", MessageBoxButton.OK, MessageBoxImage.Information);
                            else MessageBox.Show("Boleto " + c.ndup + "\r\n\r\n" + item.CodigoOcorrencia + " - " + item.DescricaoOcorrencia, "Boleto Rejeição", MessageBoxButton.OK, MessageBoxImage.Information);

                        }
                    }
                }

                // PodeBaixar reads ListAuxTitulo from this boleto's lookup; for any other bank
                // code no lookup runs and PodeBaixar returns false, so no earlier result is
                // reused.
                if (PodeBaixar(Banco.cod_banco, item.CodigoOcorrencia)) 
                {
                    #region Verifica se o banco retornou o Valor Pago
                    foreach (classTitulosReceber c in sDuplicata.ListAuxTitulo)
                    {
                        // The received amount is ValorPagoCredito, or ValorPago when the credit is
                        // 0: a credit of 0 with a paid value of 98,50 gives 98,50.
                        decimal ValorRecebido = item.ValorPagoCredito == 0 ? item.ValorPago : item.ValorPagoCredito;

                        AuxTitulos.Add(new ClassFinanceiroAuxArqRetorno(c.id, c.ndup, item.Banco.Codigo.ToString(), c.razaosocial, ValorRecebido, item.ValorMulta, item.ValorTitulo, item.ValorJurosDia, item.DataCredito, c.data_lancamento, c.dvenc, "PG"));
                    }
                    #endregion
                }
            }
          

            GridBoletos.ItemsSource = AuxTitulos;
            GridBoletos.Items.Refresh();

            GridImportacaoArq.Visibility = Visibility.Collapsed;
            if (AuxTitulos != null && AuxTitulos.Count > 0) GridShowImportacaoArq.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Decides which occurrence codes settle a title. For bank codes "341" and "748", "06" and
        /// "09" return true and anything else false; every other bank returns false at once. For
        /// "341" with "09" the case breaks and the check after the switch returns true.
        /// </summary>
        private bool PodeBaixar(string cod_banco, string CodigoOcorrencia)
        {
            switch(cod_banco)
            {
                case "341":
                    if (CodigoOcorrencia.Equals("06")) return true;
                    break;
                case "748":
                    if (CodigoOcorrencia.Equals("06")) return true;
                    break;
                default:
                    return false;
            }
            if (CodigoOcorrencia.Equals("09")) return true;
            return false;
        }

        private void btnCancelImportacao_Click(object sender, RoutedEventArgs e)
        {
            GridImportacaoArq.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Applies the "PG" preview rows whose ValorPagoCredito and id_titulo are positive, one
        /// update each. The saved paid value is multa + title value + daily interest, e.g. 2 + 100
        /// + 0,50 = 102,50, and the credit date supplies data_baixa, month and year. Both method
        /// fields become '15', protest is cleared and a note is appended to obs. The WHERE clause
        /// skips titles already paid unless they are protested. Juros and desconto come from the
        /// screen editors. Afterwards the list reloads and the preview is emptied.
        /// </summary>
        private async void btnOKBaixar_Click(object sender, RoutedEventArgs e)
        {
            foreach(ClassFinanceiroAuxArqRetorno c in AuxTitulos.Where(x=>x.status.Equals("PG")))
            {
                if (c.ValorPagoCredito > 0 && c.id_titulo>0)
                {
                    decimal Valor = c.ValorMulta + c.ValorTitulo + c.ValorJurosDia;
                    string UPDATE = "update nfe_duplicata set pago=true, juros = '" + edtJuros.Value.ToString().Replace(',', '.') +
                                        "', desconto ='" + edtDesconto.Value.ToString().Replace(',', '.') +
                                        "', vpago ='" + Aux.ReplaceVirgula(Valor.ToString()) +
                                        "', metodpag_nfe ='15', metodpag='15', protestado=false, data_baixa ='" + c.DataCredito.ToShortDateString().Replace("/", ".") + "', mes_baixa='" + c.DataCredito.Month.ToString() +
                                        "', ano_baixa='" + c.DataCredito.Year.ToString() + "', obs = obs || ' - Baixado Pelo Arquivo de Retorno' WHERE id ='" + c.id_titulo.ToString() + "' and (pago=false or protestado=true);";

                    await Update.ExcSql(SharedVariables.apps.StrConn, UPDATE);
                }
            }
            BuscaDados();
            MessageBox.Show("O Arquivo de Retorno foi importando!", "Orbix - Info", MessageBoxButton.OK, MessageBoxImage.Information);
            AuxTitulos = new ObservableCollection<ClassFinanceiroAuxArqRetorno>();
            GridBoletos.Items.Refresh();
            GridShowImportacaoArq.Visibility = Visibility.Collapsed;
        }

        private void GridBoletos_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            mouse.PreviewMouseWheel(GridBoletos, e);
        }

        private void btnFecharListaBoleto_Click(object sender, RoutedEventArgs e)
        {
            gridBoletosNaoConfirmados.Visibility = Visibility.Collapsed;
        }

        private void myBoletosNaoConfirmado_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-clicking a pending boleto filters the grid to its title number with an exact
            // match on ndup.
            ClassListBoletoNaoConfirmado itemsel = myBoletosNaoConfirmado.SelectedItem as ClassListBoletoNaoConfirmado;
            if (itemsel == null) return;

            edtBusca.Text = itemsel.ndup;
            COLUNA = "ndup";
            chkColunaBusca.IsChecked = true;
            chkColunaBusca.Content = "Nº do Título";
            gridFiltrar.Visibility = Visibility.Visible;

            BuscaDados();
        }

        private void btnCancelBaixar_Click(object sender, RoutedEventArgs e)
        {
            GridShowImportacaoArq.Visibility = Visibility.Collapsed;
        }

        private void btnAjuda_Click(object sender, RoutedEventArgs e)
        {
            // Opens the help video in the in-app player and falls back to the default browser if
            // that fails.
            try
            {
                myPlayer mp = new myPlayer
                {
                    Owner = Owner
                };

                mp.PassaURL("_UYS5UPRpJs");
                mp.Show();
            }
            catch (Exception)
            {
                System.Diagnostics.Process.Start("https://www.youtube.com/watch?v=_UYS5UPRpJs&t=6s");
            }
        }

        private void btnImprimir_Click(object sender, RoutedEventArgs e)
        {
           
            // Opens the report with the same period, status, search text and column filter as the
            // grid; COLUNA arrives without the operator BuscaDados appends during its own call.
            rlMainContasPagarReceber rl = new rlMainContasPagarReceber(DataINI, DataFIM, edtBusca.Text.Trim(), TipoBusca, TipoCadastro, COLUNA, TEXTO, cbxTipoFat.SelectedIndex == 0 ? "REC" : "FAT")
            {
                Owner = Owner
            };
            rl.ShowDialog();
        }

        private void mnDetalheComissao_Click(object sender, RoutedEventArgs e)
        {
            // Opens the commission detail for the row's party over the current period; both date
            // pickers must hold a date, or .Value throws.
            classTitulosReceber itens = GridContas.SelectedItem as classTitulosReceber;
            if (itens == null) return;

            var relatorio = new ComissaoDetalhe(itens.id_clifor, cbxDtInicial.SelectedDate.Value.ToShortDateString(), cbxDatafinal.SelectedDate.Value.ToShortDateString())
            {
                Owner = Owner
            };
            relatorio.ShowDialog();

        }

        /// <summary>
        /// Prepares boleto generation for the selected title. A title whose metodpag_nfe is not
        /// "15" is reported as not paid by boleto: the form opens, the list is reloaded and a row
        /// with the same id is reselected. Otherwise the titles of the same source document (NF,
        /// NFS or standalone, checked in that order) are loaded and shown for confirmation in
        /// GridNovosBoletos.
        /// </summary>
        private async void mnGerarBoleto_Click(object sender, RoutedEventArgs e)
        {
            classTitulosReceber itens = GridContas.SelectedItem as classTitulosReceber;
            if (itens == null) return;
            int id = itens.id;
            if(!itens.metodpag_nfe.Equals("15"))
            {
                MessageBox.Show("Não foi utilizado a opção de pagamento Boleto para este Título!", "Orbix - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                AbrirTitulo();
                BuscaDados();
                foreach (var x in GridContas.ItemsSource)
                {
                    classTitulosReceber drv = x as classTitulosReceber;
                    if (drv.id == id)
                    {
                        this.GridContas.SelectedItem = drv;
                        this.GridContas.ScrollIntoView(drv);
                        break;
                    }
                }

                return;
            }
            SelectFinanceiro s_Duplicata = new SelectFinanceiro();
            if (itens.id_nf > 0) await s_Duplicata.ListaCadTitulo(SharedVariables.apps.StrConn, itens.id_nf, 0, 0, 0, 0, itens.id_clifor, "REC");
            else if (itens.id_nfs > 0) await s_Duplicata.ListaCadTitulo(SharedVariables.apps.StrConn, 0, itens.id_nfs, 0, 0, 0, itens.id_clifor, "REC");
            else await s_Duplicata.ListaCadTitulo(SharedVariables.apps.StrConn, 0, 0, 0, itens.id_avulso, 0, itens.id_clifor, "REC");

            ObservableCollection<ClassListBoletoNaoConfirmado> ListNovosBoletos = new ObservableCollection<ClassListBoletoNaoConfirmado>();
            foreach (classCadastroTitulo novoTitulo in s_Duplicata.ListCadTitulo)
            {
                ListNovosBoletos.Add(new ClassListBoletoNaoConfirmado(novoTitulo.id, novoTitulo.num_nfe, novoTitulo.ndup, itens.razaosocial, novoTitulo.vdup, novoTitulo.data_lancamento, novoTitulo.dvenc));
            }
            this.GridNovosBoletos.ItemsSource = ListNovosBoletos;
            GridGeraNovosBoletos.Visibility = Visibility.Visible;
        }

        private void GridNovosBoletos_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            mouse.PreviewMouseWheel(GridNovosBoletos, e);
        }

        private void btnOKCriarBoleto_Click(object sender, RoutedEventArgs e)
        {
            // Generation works from the currently selected grid row, not from the rows listed in
            // the preview.
            CriaNovoBoleto();
            GridGeraNovosBoletos.Visibility = Visibility.Collapsed;
        }

        private void btnCancelCriarBoleto_Click(object sender, RoutedEventArgs e)
        {
            GridNovosBoletos.ItemsSource = null;
            GridGeraNovosBoletos.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Generates the boleto(s) for the selected title's source document once BoletoHomologado
        /// confirms the bank code is enabled. On success it tells where the files are saved and, if
        /// the PDF exists at the expected path (documents folder, CNPJ with slashes as dashes,
        /// issue date, then title number and party name with &amp; as E and / as -), opens Explorer
        /// with the file selected. Errors while building that path are emailed, not shown.
        /// </summary>
        private async void CriaNovoBoleto()
        {
            classTitulosReceber itens = GridContas.SelectedItem as classTitulosReceber;
            if (itens == null) return;
           
            CriaBoleto b = new CriaBoleto();
            bool Retorno = false;

            bool BoletoHomologado = await b.BoletoHomologado(itens.cod_banco);
            if (BoletoHomologado)
            {
                if (itens.id_nf > 0) Retorno = await b.Boleto(itens.id_nf, itens.id_clifor, "NFe");
                else if (itens.id_nfs > 0) Retorno = await b.Boleto(itens.id_nfs, itens.id_clifor, "NFSe");
                else
                {
                    Retorno = await b.Boleto(itens.id_avulso, itens.id_clifor, "AVULSO");
                }
                
                if (Retorno)
                {
                    string filePath = "";
                    MessageBox.Show("O Boleto(s) e Arquivo de Remessa foi salvo na pasta MeusDocumentos\\ZALLENIX\\" + SharedVariables.apps.myCNPJ.Replace("/", "-") + "\\Boletos.", "Orbix - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    try
                    {
                        filePath = SharedVariables.apps.PathMeusDocumentos +
                                                "\\ZALLENIX\\" + SharedVariables.apps.myCNPJ.Replace("/", "-") + "\\Boletos\\" +
                                                itens.data_lancamento.ToShortDateString().Replace("/", "-") + "\\" +
                                                itens.ndup + " - " + itens.razaosocial.Replace("&", "E").Replace("/", "-") + ".pdf";
                        if (File.Exists(filePath))
                        {
                            string argument = "/select, \"" + filePath + "\"";
                            System.Diagnostics.Process.Start("explorer.exe", argument);
                        }
                    }
                    catch (Exception ex)
                    {
                        email.EnviaErro("ContasReceber - CriaNovoBoleto()", filePath + "\r\n " + ex.ToString());
                    }
                }
                else MessageBox.Show("Não foi possível gerar o(s) Boletos.", "Orbix - Info", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                MessageBox.Show("A emissão de boleto para este banco não está autorizada. É preciso fazer a homologação no banco antes, entre em contato com nosso suporte e veja como proceder..", "Orbix - Info", MessageBoxButton.OK, MessageBoxImage.Information);
            } 

        }
    }
}
