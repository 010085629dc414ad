/*
 * Shows product lot and expiry records from the produto_rastro table in a grid and lets the user
 * search, filter by a grid column, and insert, edit or delete records through Npgsql.
 * BuscaInformacoes builds a WHERE clause from the due-date range, the search box and an optional
 * column filter chosen from the context menu, then loads the rows into GridProduto. Selecting a
 * row fills the edit fields and loads the product photo. Habilitar switches between browse and
 * edit mode. The OK button runs Validar, then Gravar or Editar, depending on InsertOuEdit. The Tag
 * strings on the toolbar images act as shared state that decides whether each button handler runs.
 */
using Npgsql;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Xceed.Wpf.Toolkit;
using ViewModel;
using Application = System.Windows.Application;
using Control = System.Windows.Controls.Control;
using Cursors = System.Windows.Input.Cursors;
using MessageBox = System.Windows.MessageBox;
using EvreVik.ViewModel;
using EvreVik.sql_Insert;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using System.Collections.ObjectModel;
using System.Net.Http;
using FastReport;
using EvreVik.Relatorios;
using EvreVik.Email;

namespace EvreVik
{
    public partial class ProdutoRastreabilidade : System.Windows.Window
    {
        ClassUpdate sql = new ClassUpdate();
        classFoto auxFoto = new classFoto();
        App app = Application.Current as App;
        EnviaEmailSSL e_email = new EnviaEmailSSL();
        InsertEstoque inEstoque = new InsertEstoque();
        classAuxiliarTelas Aux = new classAuxiliarTelas();
        EvreVik.Selects.SelectRastoProduto sRastro = new EvreVik.Selects.SelectRastoProduto();
        string Domian = System.AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// Holds "I" after btnAdd_Click and "E" after btnEditar_Click, and is emptied when editing
        /// is cancelled; btnOk_Click reads it to choose between Gravar and Editar.
        /// </summary>
        string InsertOuEdit = "";
        string TEXTO = "";
        /// <summary>
        /// SortMemberPath of the column picked with "Filtrar por"; BuscaInformacoes uses it only
        /// while chkColunaBusca is checked, and unchecking empties it.
        /// </summary>
        string COLUNA = "";
        /// <summary>
        /// Keys of the product and entry invoice being edited; they come from the selected row or
        /// the lookup dialogs, and an id_nfe of 0 is written to the database as NULL.
        /// </summary>
        int id_prod = 0;
        int id_nfe = 0;

        /// <summary>
        /// Sets a default due-date window of one year before and after now, then runs the first
        /// search without awaiting it.
        /// </summary>
        public ProdutoRastreabilidade()
        {
            InitializeComponent();
            cbxDtInicial.SelectedDate = DateTime.Now.AddDays(-365);
            cbxDatafinal.SelectedDate = DateTime.Now.AddDays(365);
            BuscaInformacoes();
        }

        /// <summary>
        /// Builds the WHERE clause and reloads the grid. A column filter replaces the default
        /// code/description search, and both are always combined with the due-date range. Because
        /// it is async void, callers continue before the reload finishes.
        /// </summary>
        public async void BuscaInformacoes()
        {
            string Busca = "";
            var bkpColuna = COLUNA;
            // Dates are sent as text in the current culture's short format with "/" replaced by
            // ".", so a dd/MM/yyyy culture produces dd.MM.yyyy; these defaults are used only if a
            // picker has no date.
            string dt_ini = DateTime.Now.AddDays(-365).ToShortDateString().Replace("/", ".");
            string dt_fim = DateTime.Now.AddDays(365).ToShortDateString().Replace("/", ".");

            if (cbxDtInicial.SelectedDate.HasValue) dt_ini = cbxDtInicial.SelectedDate.Value.ToShortDateString().Replace("/",".");
            if (cbxDatafinal.SelectedDate.HasValue) dt_fim = cbxDatafinal.SelectedDate.Value.ToShortDateString().Replace("/", ".");
            
            // The column filter applies only when a column was chosen through mnFiltrarPor_Click
            // and the check box is still checked; otherwise Busca stays empty and the default
            // search below is used.
            if (chkColunaBusca != null && !String.IsNullOrEmpty(COLUNA))
            {
                if (chkColunaBusca.IsChecked == true)
                {
                    TEXTO = edtBusca.Text.Trim();

                    // Text columns get the helper's LIKE expression, date columns are parsed and
                    // reformatted as SQL dates, and any other column is compared for exact
                    // equality.
                    if (COLUNA.Equals("razaosocial") || COLUNA.Equals("descricao"))
                    {
                        TEXTO = Aux.LikeAprimorado(COLUNA, edtBusca.Text);
                    }
                    else if (COLUNA.Equals("data_fabricacao") || COLUNA.Equals("data_vencimento"))
                    {
                        TEXTO = COLUNA + " =" + Aux.FormatToDataSQL(Aux.ConverterParaData(edtBusca.Text));
                    }
                    else
                    {
                        // Single quotes are doubled so the value stays inside the literal, e.g.
                        // D'AGUA becomes 'D''AGUA'.
                        TEXTO = COLUNA + "='" + edtBusca.Text.Replace("'", "''") + "'";
                    }

                    Busca = " where data_vencimento BETWEEN '" + dt_ini + "' and '" + dt_fim + "' and " + TEXTO;
                }
            }
            COLUNA = bkpColuna;

            if (String.IsNullOrEmpty(Busca))
            {
                // Default search matches codes that start with the typed text or descriptions
                // through LikeAprimorado; typing "12" finds code "1234" but not "3412".
                Busca = " where data_vencimento BETWEEN '" + dt_ini + "' and '" + dt_fim + "' and (codigo like '" + edtBusca.Text.Replace("'", "''") + "%' or " + Aux.LikeAprimorado("descricao", edtBusca.Text) + ")";
            }

            await sRastro.BuscaProdutos(SharedVariables.apps.StrConn, Busca);
            GridProduto.ItemsSource = sRastro.ListProdRastro;
            GridProduto.Items.Refresh();

            // With no rows, Edit and Export are disabled and Cancel gets "ED", a value that
            // btnExcluir_Click ignores.
            if (sRastro.ListProdRastro == null || sRastro.ListProdRastro.Count == 0)
            {
                imgEditar.Tag = "D";
                imgExportar.Tag = "D";
                imgCancelar.Tag = "ED";
            }
            else
            {
                imgExportar.Tag = "A";
            }

            // A fresh reload normally leaves no selection, so this check disables the buttons
            // again. Export therefore stays enabled only when the list has rows and a row is
            // selected.
            if (GridProduto.SelectedItem == null)
            {
                imgEditar.Tag = "D";
                imgExportar.Tag = "D";
                imgCancelar.Tag = "ED";
            }
        }

        /// <summary>
        /// Clearing COLUNA makes the next search fall back to the default code/description match.
        /// </summary>
        private void chkColunaBusca_Unchecked(object sender, RoutedEventArgs e)
        {
            COLUNA = "";
            gridFiltrar.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Both comparisons test the same key, so only Enter starts a search.
        /// </summary>
        private void edtBusca_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return || e.Key == System.Windows.Input.Key.Return)
                BuscaInformacoes();
        }

        private void btnPesquisa_Click(object sender, RoutedEventArgs e)
        {
            BuscaInformacoes();
        }

        /// <summary>
        /// Saves the selected product's stored photo bytes to a .jpg file chosen by the user; the
        /// file name defaults to the product code on the desktop.
        /// </summary>
        private async void SalvarFoto_Click(object sender, RoutedEventArgs e)
        {
            if (!(GridProduto.SelectedItem is ClassProdutoRasto item)) return;
            var folder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

            try
            {
                var dialog = new SaveFileDialog
                {
                    InitialDirectory = folder,
                    FileName = item.codigo + ".jpg",
                    Filter = "Imagem file (*.jpg)|*.jpg"
                };

                // Cancelling the dialog returns before the success message; read and write
                // failures go to the catch, which emails the error text and shows the message.
                if (dialog.ShowDialog() == true)
                {
                    System.IO.File.WriteAllBytes(dialog.FileName, await auxFoto.SelectByteFoto(item.id_prod, SharedVariables.apps.StrConn));
                }
                else
                    return;

                MessageBox.Show("O Arquivo foi salvo no local especificado!", "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                e_email.EnviaErro("EstoqueTerceiros - SalvarFoto_Click()", ex.ToString());
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Titles the copy menu item after the current column using the thread culture, e.g. header
        /// "data vencimento" gives "Copiar Data Vencimento..."; any failure only hides the copy
        /// item.
        /// </summary>
        private void GridProduto_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            try
            {
                gridMenu.Visibility = Visibility.Visible;
                mnCopiar.Visibility = Visibility.Visible;
                if (GridProduto.CurrentCell.Column != null)
                {
                    string strHeader = GridProduto.CurrentCell.Column.Header.ToString();
                    var ciSelected = System.Threading.Thread.CurrentThread.CurrentCulture;
                    var ti = ciSelected.TextInfo;
                    mnCopiar.Header = "Copiar " + ti.ToTitleCase(strHeader) + "...";
                }
            }
            catch (Exception)
            {
                mnCopiar.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Turns the clicked cell into a column filter: it takes the cell text and the column's
        /// SortMemberPath, labels the check box with the header, and searches at once.
        /// </summary>
        private void mnFiltrarPor_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (GridProduto.SelectedItem is ClassProdutoRasto linha)
                {
                    if (GridProduto.CurrentCell.Column != null)
                    {
                        // Cells whose content is not a TextBlock make the cast yield null, and the
                        // resulting exception lands in the catch, which turns the filter off.
                        TEXTO = ((GridProduto.CurrentCell.Column.GetCellContent(linha)) as TextBlock).Text;
                        COLUNA = GridProduto.CurrentCell.Column.SortMemberPath;
                        chkColunaBusca.Content = GridProduto.CurrentCell.Column.Header.ToString();
                        // For id_pedido the text goes through StringToInt and back to a string
                        // before it is used as the filter value.
                        if (COLUNA.Equals("id_pedido")) TEXTO = Aux.StringToInt(TEXTO).ToString();
                    }
                }
            }
            catch (Exception)
            {
                chkColunaBusca.IsChecked = false;
                gridFiltrar.Visibility = Visibility.Collapsed;
                return;
            }

            // If no column was captured, nothing changes; otherwise the filter is shown, "%" signs
            // are removed from the search text, and the list is reloaded.
            if (!COLUNA.Equals(""))
            {
                chkColunaBusca.IsChecked = true;
                gridFiltrar.Visibility = Visibility.Visible;
                edtBusca.Text = TEXTO.Replace("%","");
                BuscaInformacoes();
            }
        }

        /// <summary>
        /// Copies the current cell's text to the clipboard. The first displayed column and cells
        /// that are not TextBlocks are skipped.
        /// </summary>
        private void mnCopiar_Click(object sender, RoutedEventArgs e)
        {
            if (!(GridProduto.SelectedItem is ClassProdutoRasto linha)) return;
            //Find the Column you want to retrieve the value.
            if (GridProduto.CurrentCell.Column == null) return;
            var numero = GridProduto.CurrentCell.Column.DisplayIndex;

            if (numero == 0) return;

            if (!(GridProduto.CurrentCell.Column.GetCellContent(linha) is TextBlock tbCell)) return;
            var strCOll = tbCell.Text;

            try
            {
                // SetDataObject can throw when another process holds the clipboard; such failures
                // are ignored.
                Clipboard.SetDataObject(strCOll);
            }
            catch (Exception)
            {

            }
        }

        private void GridProduto_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            global::ViewModel.mouse.PreviewMouseWheel(GridProduto, e);
        }

        /// <summary>
        /// Copies the selected record into the edit fields and the id fields that Gravar and Editar
        /// write, starts loading its photo, and enables Edit, Export and Delete ("EA").
        /// </summary>
        private void GridProduto_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (!(GridProduto.SelectedItem is ClassProdutoRasto item)) return;
            id_prod = item.id_prod;
            id_nfe = item.id_nfe;
            edtCodigo.Text = item.codigo;
            edtDescricao.Text = item.descricao;
            edtNumNFe.Text = item.num_nfe.ToString();
            edtNumLote.Text = item.num_lote;
            edtQtdComprada.Text = item.qtd_lote.ToString();
            edtQtdUsada.Text = item.qtd_usada.ToString();
            cbxDtFab.SelectedDate = item.data_fabricacao;
            cbxDtVcto.SelectedDate = item.data_vencimento;
            CarregaFoto(item.id_prod);

            imgEditar.Tag = "A";
            imgExportar.Tag = "A";
            imgCancelar.Tag = "EA";
        }

        /// <summary>
        /// The new thread only posts an async lambda to the UI dispatcher, so the database call and
        /// the image updates run on the UI thread while the loader icon is visible.
        /// </summary>
        private void CarregaFoto(int id_prod)
        {
            new Thread(() =>
            {
                Thread.CurrentThread.IsBackground = true;
                //equivalent to Control.Invoke in Winforms
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                    new Action(async () =>
                    {
                        LoaderImage2.Visibility = Visibility.Visible;
                        myFoto.Source = await auxFoto.SelectFoto(id_prod, SharedVariables.apps.StrConn);
                        // A product without a stored photo shows the bundled placeholder image
                        // instead.
                        if (myFoto.Source == null)
                        {
                            myFoto.Source = new BitmapImage(new Uri("/Icons;component/ImagensComum/semfoto.png", UriKind.RelativeOrAbsolute));
                        }
                        LoaderImage2.Visibility = Visibility.Hidden;
                    }));
            }).Start();
        }

        private void btnAjuda_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opens the help video in the default handler; failures to start it are ignored.
                System.Diagnostics.Process.Start("https://youtu.be/07uT2CNe1gM");
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Resets the edit fields for a new record. The fabrication date becomes today and the due
        /// date is emptied, so Validar requires the user to pick one.
        /// </summary>
        private void Limpar()
        {
            edtCodigo.Text = "";
            edtDescricao.Text = "";
            edtNumNFe.Text = "";
            edtNumLote.Text = "";
            edtQtdComprada.Text = "";
            edtQtdUsada.Text = "";
            cbxDtFab.SelectedDate = DateTime.Now.Date;
            cbxDtVcto.SelectedDate = null;
        }

        /// <summary>
        /// true enters edit mode: lot, quantities and dates become editable, the lookup buttons and
        /// OK are enabled, Cancel gets "CA", and Add, Edit and Atualizar are disabled. false
        /// restores browse mode with Cancel set to "EA". Code, description and invoice number stay
        /// read-only; they change only through the lookups.
        /// </summary>
        private void Habilitar(bool SimNao)
        {
            imgBuscaCodigo.Tag = SimNao ? "A" : "D";
            imgBuscaNFe.Tag = SimNao ? "A" : "D";

            Util.TrocaCor(edtNumLote, SimNao);
            Util.TrocaCor(edtQtdComprada, SimNao);
            Util.TrocaCor(edtQtdUsada, SimNao);
            Util.TrocaCor(cbxDtFab, SimNao);
            Util.TrocaCor(cbxDtVcto, SimNao);

            edtNumLote.IsReadOnly = !SimNao;
            edtQtdComprada.IsReadOnly = !SimNao;
            edtQtdUsada.IsReadOnly = !SimNao;
            cbxDtFab.IsEnabled = SimNao;
            cbxDtVcto.IsEnabled = SimNao;

            if (SimNao)
            {
                imgAdd.Tag = "D";
                imgEditar.Tag = "D";
                imgOk.Tag = "A";
                imgCancelar.Tag = "CA";
                imgAtualizar.Tag = "D";
            }
            else
            {
                imgAdd.Tag = "A";
                imgEditar.Tag = "A";
                imgCancelar.Tag = "EA";
                imgOk.Tag = "D";
                imgAtualizar.Tag = "A";
            }
        }

        /// <summary>
        /// Opens the product table as a modal picker. On OK it reads app.Produto, and if that
        /// collection holds several entries the last one wins.
        /// </summary>
        private void AddProduto()
        {
            Tabela_Produto window = new Tabela_Produto
            {
                Owner = this.Owner,
                Width = 900,
                Height = 400
            };

            window.btnAjuda.Visibility = Visibility.Hidden;
            window.btnOk.Visibility = Visibility.Visible;
            window.ResizeMode = ResizeMode.NoResize;

            if (window.ShowDialog() == true)
            {
                foreach (var Linha in app.Produto)
                {
                    id_prod = Linha.id_prod;
                    edtCodigo.Text = Linha.codigo;
                    edtDescricao.Text = Linha.descricao;
                }
            }
        }

        /// <summary>
        /// Starts an insert: clears the ids so Gravar stores a new record with no invoice unless
        /// one is looked up, then opens the product picker at once.
        /// </summary>
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            if (imgAdd.Tag.Equals("D")) return;

            id_prod = 0;
            id_nfe = 0;
            imgAdd.Tag = "D";
            InsertOuEdit = "I";

            Limpar();
            Habilitar(true);
            AddProduto();
        }

        /// <summary>
        /// Starts editing the selected record, keeping the values already shown in the fields.
        /// </summary>
        private void btnEditar_Click(object sender, RoutedEventArgs e)
        {
            if (imgEditar.Tag.Equals("D")) return;
            imgEditar.Tag = "D";
            InsertOuEdit = "E";
            Habilitar(true);
        }

        /// <summary>
        /// Runs only while OK is enabled. Edit mode ends only after a successful save, so a failed
        /// Gravar or Editar leaves the user's input in place; with an empty InsertOuEdit it simply
        /// leaves edit mode.
        /// </summary>
        private async void btnOk_Click(object sender, RoutedEventArgs e)
        {
            if (imgOk.Tag.Equals("D")) return;
            if (!Validar()) return;

            if (InsertOuEdit.Equals("I"))
            {
                if (!await Gravar()) return;
            }
            else if (InsertOuEdit.Equals("E"))
            {
                if (!await Editar()) return;
            }

            Habilitar(false);
        }

        /// <summary>
        /// Checks, in order: a product chosen (otherwise the picker reopens), purchased quantity
        /// above zero, used quantity not negative, a due date present, and a fabrication date
        /// strictly before the due date.
        /// </summary>
        private bool Validar()
        {
            if(id_prod == 0)
            {
                MessageBox.Show("Você de esconher um produto para poder cadastrar uma validade!", "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                AddProduto();
                return false;
            }

            if (Aux.ConverterParaDecimal(edtQtdComprada.Text) <= 0)
            {
                MessageBox.Show("A quantidade comprada deve ser maior que zero!", "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                edtQtdComprada.Focus();
                return false;
            }

            if (Aux.ConverterParaDecimal(edtQtdUsada.Text) < 0)
            {
                MessageBox.Show("A quantidade usada não pode ser menor que zero!", "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                edtQtdComprada.Focus();
                return false;
            }

            if (!cbxDtVcto.SelectedDate.HasValue)
            {
                MessageBox.Show("A data de validade é de preenchimento obrigatório!", "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                cbxDtVcto.IsDropDownOpen = true;
                return false;
            }
            else
            {
                // DateTime.Compare returns 0 for equal dates and 1 when fabrication is later, so
                // fabrication on the 10th with due date on the 5th is rejected by the second
                // branch.
                var Result = DateTime.Compare(cbxDtFab.SelectedDate.Value, cbxDtVcto.SelectedDate.Value);

                if (Result == 0)
                {
                    MessageBox.Show("A data de validade não pode ser igual a data de fabricação!", "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    cbxDtVcto.IsDropDownOpen = true;
                    return false;
                }
                if (Result == 1)
                {
                    MessageBox.Show("A data de validade não pode ser menor que a data de fabricação!", "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    cbxDtVcto.IsDropDownOpen = true;
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Inserts the record with named parameters, then finds the new row through SelectMaxID and
        /// reloads the grid to select it. Returns false after reporting any failure.
        /// </summary>
        private async Task<bool> Gravar()
        {
            try
            {
                using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
                {
                    Conex1.Open();
                    //Incluindo dados na tabela
                    string INSERT = "insert into produto_rastro (id_nfe, num_nfe, id_prod, num_lote, qtd_lote, data_fabricacao, data_vencimento, qtd_usada) values (@id_nfe, @num_nfe, @id_prod, @num_lote, @qtd_lote, @data_fabricacao, @data_vencimento, @qtd_usada) ";

                    using (NpgsqlCommand pgCom = new NpgsqlCommand(INSERT, Conex1))
                    {
                        // An id_nfe of 0 means no invoice was looked up, so NULL is stored
                        // instead.
                        if (id_nfe > 0) pgCom.Parameters.AddWithValue("id_nfe", id_nfe); else pgCom.Parameters.AddWithValue("id_nfe", System.DBNull.Value);
                        pgCom.Parameters.AddWithValue("num_nfe", Aux.StringToInt(edtNumNFe.Text));
                        pgCom.Parameters.AddWithValue("id_prod", id_prod);
                        pgCom.Parameters.AddWithValue("num_lote", edtNumLote.Text.Trim());
                        pgCom.Parameters.AddWithValue("qtd_lote", Aux.ConverterParaDecimal(edtQtdComprada.Text));
                        pgCom.Parameters.AddWithValue("qtd_usada", Aux.ConverterParaDecimal(edtQtdUsada.Text));
                        pgCom.Parameters.AddWithValue("data_fabricacao", cbxDtFab.SelectedDate.Value);
                        pgCom.Parameters.AddWithValue("data_vencimento", cbxDtVcto.SelectedDate.Value);
                        pgCom.ExecuteNonQuery();

                        // The new row's id is taken as the highest id returned by SelectMaxID.
                        int id = await sRastro.SelectMaxID(SharedVariables.apps.StrConn);

                        BuscaInformacoes();

                        // Selects and scrolls to the row whose id equals that value, in whatever
                        // list is bound to ItemsSource when the loop runs.
                        foreach (ClassProdutoRasto rows in GridProduto.ItemsSource)
                        {
                            if (rows.id == id)
                            {
                                GridProduto.SelectedItem = rows;
                                GridProduto.ScrollIntoView(rows);
                                GridProduto.Focus();
                            }
                        }

                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are emailed only when MessagemErrosPostgres returns false; the full
                // exception text is shown in either case.
                if (!Aux.MessagemErrosPostgres(ex.ToString()))
                {
                    e_email.EnviaErro("ProdutoRastreabilidade - Gravar()", ex.ToString());
                }
                MessageBox.Show(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Updates the selected record by its id. On success it copies the same values into the
        /// bound item and refreshes the grid instead of querying again.
        /// </summary>
        private async Task<bool> Editar()
        {
            if (!(GridProduto.SelectedItem is ClassProdutoRasto item)) return false;
            string UPDATE = "update produto_rastro set id_nfe = @id_nfe, num_nfe =  @num_nfe, id_prod = @id_prod, num_lote = @num_lote, qtd_lote = @qtd_lote, data_fabricacao = @data_fabricacao, data_vencimento = @data_vencimento, qtd_usada = @qtd_usada where id = @id;";

            try
            {
                using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
                {
                    Conex1.Open();

                    using (NpgsqlCommand pgCom = new NpgsqlCommand(UPDATE, Conex1))
                    {
                        pgCom.Parameters.AddWithValue("id", item.id);
                        if (id_nfe > 0) pgCom.Parameters.AddWithValue("id_nfe", id_nfe); else pgCom.Parameters.AddWithValue("id_nfe", System.DBNull.Value);
                        pgCom.Parameters.AddWithValue("num_nfe", Aux.StringToInt(edtNumNFe.Text));
                        pgCom.Parameters.AddWithValue("id_prod", id_prod);
                        pgCom.Parameters.AddWithValue("num_lote", edtNumLote.Text.Trim());
                        pgCom.Parameters.AddWithValue("qtd_lote", Aux.ConverterParaDecimal(edtQtdComprada.Text));
                        pgCom.Parameters.AddWithValue("qtd_usada", Aux.ConverterParaDecimal(edtQtdUsada.Text));
                        pgCom.Parameters.AddWithValue("data_fabricacao", cbxDtFab.SelectedDate.Value);
                        pgCom.Parameters.AddWithValue("data_vencimento", cbxDtVcto.SelectedDate.Value);
                        pgCom.ExecuteNonQuery();

                        item.id_nfe = id_nfe;
                        item.num_nfe = Aux.StringToInt(edtNumNFe.Text);
                        item.id_prod = id_prod;
                        item.num_lote = edtNumLote.Text.Trim();
                        item.qtd_lote = Aux.ConverterParaDecimal(edtQtdComprada.Text);
                        item.qtd_usada = Aux.ConverterParaDecimal(edtQtdUsada.Text);
                        item.data_fabricacao = cbxDtFab.SelectedDate.Value;
                        item.data_vencimento = cbxDtVcto.SelectedDate.Value;

                        GridProduto.Items.Refresh();

                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Here the email and the message box both appear only when MessagemErrosPostgres
                // returns false.
                if (!Aux.MessagemErrosPostgres(ex.ToString()))
                {
                    e_email.EnviaErro("ProdutoRastreabilidade - Editar()", UPDATE + "\r\n\r\n" + ex.ToString());
                    MessageBox.Show(ex.ToString());
                }
                return false;
            }
        }

        /// <summary>
        /// The Cancel/Delete button acts according to its tag: "CA" (edit mode) discards the edit,
        /// "EA" deletes the selected record, and any other value does nothing.
        /// </summary>
        private void btnExcluir_Click(object sender, RoutedEventArgs e)
        {
            if (imgCancelar.Tag.Equals("CA"))
            {
                InsertOuEdit = "";
                Habilitar(false);
            }
            else if (imgCancelar.Tag.Equals("EA"))
            {
                ExcluirProduto();
            }
        }

        private void mnExcluir_Click(object sender, RoutedEventArgs e)
        {
            ExcluirProduto();
        }

        /// <summary>
        /// Asks for confirmation, then deletes the record by id. When dias_vencimento is not
        /// positive it also posts two stock movements for the remaining quantity. It then removes
        /// the item from the bound list and clears the fields.
        /// </summary>
        private async void ExcluirProduto()
        {
            if (!(GridProduto.SelectedItem is ClassProdutoRasto item)) return;

            try
            {
                var result = MessageBox.Show("Deseja realmente deletar esse produto dessa tabela?", "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);

                switch (result)
                {
                    case MessageBoxResult.Yes:
                        if (await sql.ExcSql(SharedVariables.apps.StrConn, "delete from produto_rastro where id ='" + item.id.ToString() + "';"))
                        {
                            // The quantity moved is what was left of the lot, e.g. 10 purchased
                            // minus 4 used gives 6. The first movement uses the item's ax_padrao
                            // and the second uses 5.
                            if (!(item.dias_vencimento > 0))
                            {
                                await inEstoque.InsertEstoqueMovimentos(SharedVariables.apps.StrConn, "S", "M",
                             item.id_prod, (item.qtd_lote - item.qtd_usada), item.ax_padrao, "DESCARTE PRODUTO VENCIDO",
                             SharedVariables.apps.id_user, "",0);

                                await inEstoque.InsertEstoqueMovimentos(SharedVariables.apps.StrConn, "E", "M",
                             item.id_prod, (item.qtd_lote - item.qtd_usada), 5, "DESCARTE PRODUTO VENCIDO",
                             SharedVariables.apps.id_user, "", 0);

                                MessageBox.Show("O produto foi baixado do estoque.", "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                            }

                            sRastro.ListProdRastro.Remove(item);
                            GridProduto.Items.Refresh();
                            Limpar();

                            // When the last row is deleted, Edit and Export are disabled and
                            // Cancel gets "ED".
                            if (sRastro.ListProdRastro == null || sRastro.ListProdRastro.Count == 0)
                            {
                                imgEditar.Tag = "D";
                                imgExportar.Tag = "D";
                                imgCancelar.Tag = "ED";
                            }
                        }
                        break;

                    case MessageBoxResult.No:
                        break;

                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                e_email.EnviaErro("ProdutoRastreabilidade - btnExcluir_Click()", ex.ToString());
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Builds the report from Relatorios\rlRastreabilidade.frx under the application folder.
        /// The data comes from BuscaProdProximoVencimento, not from the grid's current filter, and
        /// is registered as "p", with the configured logos as "img". The report is then shown in a
        /// modal preview.
        /// </summary>
        private async void btnImprimir_Click(object sender, RoutedEventArgs e)
        {

            EvreVik.Selects.SelectCongGeraisLogo sGerais = new EvreVik.Selects.SelectCongGeraisLogo();
            ObservableCollection<global::ViewModel.classConfigGeral_Logo> Logo = await sGerais.ListaGerais(SharedVariables.apps.StrConn);
            Report report = new Report();
            System.Collections.Generic.List<ClassLogo> ListLogo = new System.Collections.Generic.List<ClassLogo>();

            report.Load(Domian + "\\Relatorios\\rlRastreabilidade.frx");

            ObservableCollection<ClassProdutoRasto> ListaProd = await sRastro.BuscaProdProximoVencimento(SharedVariables.apps.StrConn);

            report.RegisterData(ListaProd, "p");

            foreach (var c in Logo)
            {
                ListLogo.Add(new ClassLogo(c.logo));
            }

            report.RegisterData(ListLogo, "img");

            RelatoriosPreview windows = new RelatoriosPreview(report, "Validade dos Produtos") { Owner = this.Owner };
            windows.Title = "Validade dos Produtos";
            if (windows.ShowDialog() == true)
            {
            }
        }

        private void btnAtualizar_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Changing either date does not search; the range takes effect on the next search button
        /// click or Enter in the search box.
        /// </summary>
        private void cbxDtInicial_SelectedDateChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {

        }

        private void cbxDatafinal_SelectedDateChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// Runs only in edit mode, where Habilitar enables the product lookup.
        /// </summary>
        private void btnBuscaCodigo_Click(object sender, RoutedEventArgs e)
        {
            if (imgBuscaCodigo.Tag.Equals("D")) return;

            AddProduto();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Hands the selected product id to the product form through
        /// SharedVariables.apps.id_produto, then opens it.
        /// </summary>
        private void CadProduto_Click(object sender, RoutedEventArgs e)
        {
            if (!(GridProduto.SelectedItem is ClassProdutoRasto linha)) return;

            SharedVariables.apps.id_produto = linha.id_prod;

            AbreCadastro();
        }

        /// <summary>
        /// Opens the product form modally and resets the shared id to 0 whichever way the form
        /// closes.
        /// </summary>
        private void AbreCadastro()
        {
            cad_produto window = new cad_produto
            {
                Owner = this.Owner
            };

            if (window.ShowDialog() == true)
            {
                // The id is copied first because the dispatched lambda runs only after the shared
                // value is reset to 0 below.
                var aux_prod = SharedVariables.apps.id_produto;

                new Thread(() =>
                {
                    Thread.CurrentThread.IsBackground = true;
                    //equivalent to Control.Invoke in Winforms
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                        new Action(async () =>
                        {
                            LoaderImage2.Visibility = Visibility.Visible;
                            myFoto.Source = await auxFoto.SelectFoto(aux_prod, SharedVariables.apps.StrConn);
                            if (myFoto.Source == null)
                            {
                                myFoto.Source = new BitmapImage(new Uri("/Icons;component/ImagensComum/semfoto.png", UriKind.RelativeOrAbsolute));
                            }
                            LoaderImage2.Visibility = Visibility.Hidden;
                        }));
                }).Start();

                SharedVariables.apps.id_produto = 0;
            }
            else
            {
                SharedVariables.apps.id_produto = 0;
            }
        }
   
        /// <summary>
        /// Toggles a record's notificar flag when the user clicks an image with a non-null Tag
        /// inside a grid cell. The flag changes in memory only after the database update reports
        /// success.
        /// </summary>
        private async void GridProduto_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var HeImagem = false;

            System.Windows.DependencyObject dep = (DependencyObject)e.OriginalSource;

            try
            {              
                if (dep is Image img) if (img.Tag is object) HeImagem = true;
            }
            catch (Exception)
            {
                return;
            }

            // Walks up the visual tree from the clicked element until it reaches a cell or a
            // column header; clicks outside both end here.
            while ((dep != null) && !(dep is DataGridCell) && !(dep is DataGridColumnHeader))
            {
                dep = VisualTreeHelper.GetParent(dep);
            }
            if (dep == null)
                return;

            if (dep is DataGridColumnHeader)
            {
                DataGridColumnHeader columnHeader = dep as DataGridColumnHeader;
                if(columnHeader.Column.Header.Equals("?"))
                {

                }
            }

            if ((dep is DataGridCell) && HeImagem)
            {
                DataGridCell cell = dep as DataGridCell;

                var gg = (cell.DataContext as ClassProdutoRasto);

                if(gg.notificar)
                {
                    // The flag is stored as 'T' or 'F', and the item is updated only when ExcSql
                    // returns true, so a failed update leaves the displayed state unchanged.
                    if (await sql.ExcSql(SharedVariables.apps.StrConn, "update produto_rastro set notificar = 'F' where id ='" + gg.id.ToString() + "';")) gg.notificar = false;
                }
                else
                {
                    if (await sql.ExcSql(SharedVariables.apps.StrConn, "update produto_rastro set notificar = 'T' where id ='" + gg.id.ToString() + "';")) gg.notificar = true;
                }

                GridProduto.Items.Refresh();
            }
        }

        private void edtQtdComprada_KeyDown(object sender, KeyEventArgs e)
        {
            // Key filtering for both quantity boxes is delegated to EditBox.ApenasNumerosVirgula.
            EditBox.ApenasNumerosVirgula(sender, e);
        }

        private void edtQtdUsada_KeyDown(object sender, KeyEventArgs e)
        {
            EditBox.ApenasNumerosVirgula(sender, e);
        }

        /// <summary>
        /// Opens the invoice search limited to entry invoices from any supplier. On OK it takes the
        /// chosen invoice's id and number from SharedVariables, and Gravar and Editar later store
        /// them.
        /// </summary>
        private void btnBuscaNFe_Click(object sender, RoutedEventArgs e)
        {
            BuscaNotaFiscal window = new BuscaNotaFiscal
            {
                Owner = this.Owner,
                Title = "Busca de Nota Fiscal de Entrada",
                ckQualquer = { IsChecked = true, Content = "De Qualquer Fornecedor" },
                TipoDeNFe = {Visibility = Visibility.Collapsed},
            };

            window.TipoNota("ENTRADA", 0);
            if (window.ShowDialog() == true)
            {
                id_nfe = SharedVariables.apps.id_nfe_referencia;
                edtNumNFe.Text = SharedVariables.apps.num_nfe_entrada.ToString();
            }
        }
    }
}
