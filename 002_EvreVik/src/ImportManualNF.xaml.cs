/*
 * Runs a window where an incoming invoice is typed by hand and then saved to PostgreSQL. The user
 * starts a note, picks a supplier and products, and edits each row's quantity, price and discount.
 * Those edits are written back into the row whose id is held in id_prod_atual. The first OK
 * validates the note, inserts the header (whose returned id goes into id_cab_nfe), then the
 * product rows, supplier code links and stock movements, and then opens the title dialog. Which
 * buttons respond is decided by "A"/"D" strings in the image Tags. A second OK clears the note,
 * checking s_Duplicata.ListCadTitulo to see whether titles exist.
 */
using EvreVik.Email;
using EvreVik.Selects;
using EvreVik.sql_Insert;
using EvreVik.ViewModel;
using Npgsql;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using ViewModel;
using static ViewModel.Util;

namespace EvreVik
{
    /// <summary>
    /// Interaction logic for ImportManualNF.xaml
    /// </summary>
    public partial class ImportManualNF : Window
    {
        /* Classe ViewModel */
        ClassUpdate sql = new ClassUpdate();
        /// <summary>
        /// The search handlers read app.Clifor and app.Produto after their dialogs close to get the
        /// chosen supplier and products.
        /// </summary>
        private App app = Application.Current as App;
        /// <summary>
        /// A second ClassUpdate, used only by the title delete handler; InsertCab uses the one in
        /// sql.
        /// </summary>
        ClassUpdate Update = new ClassUpdate();
        /***************************************************************************************************************************************/
        /* Classes Seleccts*/
        EnviaEmailSSL email = new EnviaEmailSSL();
        SelectProduto sProduto = new SelectProduto();
        SelectsClifor s_Clifor = new SelectsClifor();
        InsertEstoque inEstoque = new InsertEstoque();
        SelectsTelaXml s_Selects = new SelectsTelaXml();
        classAuxiliarTelas Aux = new classAuxiliarTelas();
        Inserts_ImportNFe inserts = new Inserts_ImportNFe();
        /// <summary>
        /// The code treats a non-empty ListCadTitulo on this object as meaning the current note
        /// already has titles, both to block a second insert and to decide how OK finishes.
        /// </summary>
        SelectFinanceiro s_Duplicata = new SelectFinanceiro();
        /// <summary>
        /// BuscaFornecedor searches this object's ListContaContabil to preselect the supplier's
        /// ledger account.
        /// </summary>
        SelectContaContabil s_ContaContabil = new SelectContaContabil();
        /****************************************************************************************************************************************/

        private ObservableCollection<ImpManualProdNFe> ListProd = new ObservableCollection<ImpManualProdNFe>();

        /// <summary>
        /// Holds the last value passed to Habilitar.
        /// </summary>
        private bool Habilit = false;
        /// <summary>
        /// Set once the header and products are stored; mnExcluir_Click refuses to remove rows
        /// while it is true, and btnAdd_Click resets it.
        /// </summary>
        private bool DigitacaoFinalizada = false;
        /// <summary>
        /// Shared by two jobs: it is the id of the row being edited (set from grid selection) and
        /// the running counter BuscaProduto uses to number new rows. Ids start at 1, so 0 matches
        /// no row and edits then only touch the screen fields.
        /// </summary>
        private int id_prod_atual = 0;
        /// <summary>
        /// Stays 0 until InsertCab succeeds; afterwards it is the id_nf of every product row, the
        /// title number and the filter for reloading titles.
        /// </summary>
        private int id_cab_nfe = 0;
        /// <summary>
        /// 0 means no supplier chosen; btnBuscaProd_Click checks this before allowing a product
        /// search.
        /// </summary>
        private int id_clifor = 0;

        public ImportManualNF()
        {
            InitializeComponent();
            Inicializa();
            // The grid is bound to ListProd, so Limpar has to rebind whenever it replaces the
            // collection.
            GridProduto.ItemsSource = ListProd;
        }

        private void Inicializa()
        {
            // The thread only queues work on the UI dispatcher and then ends; the awaited query
            // and the ItemsSource assignment both run on the UI thread.
            Thread t = new Thread(() =>
            {
                Thread.CurrentThread.IsBackground = true;
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(async () =>
                {
                    cbxContaContabil.ItemsSource = await s_ContaContabil.ListaContaContabil(SharedVariables.apps.StrConn,3);
                    // No account is chosen at start; BuscaFornecedor later selects the supplier's
                    // account.
                    cbxContaContabil.SelectedIndex = -1;
                }));
            });
            t.Start();
        }

        private void Habilitar(bool SimNao)
        {
            Habilit = SimNao;

            // A Tag of "D" makes the matching click handler return at once, so these tags act as
            // enable flags.
            imgAddFornec.Tag = SimNao ? "A" : "D";
            imgAddProd.Tag = SimNao ? "A" : "D";

            Util.TrocaCor(cbxContaContabil, SimNao);
            Util.TrocaCor(edtCodFornec, SimNao);
            Util.TrocaCor(btnCalcQtd, SimNao);
            Util.TrocaCor(edtQtd, SimNao);
            Util.TrocaCor(edtValorUni, SimNao);
            Util.TrocaCor(btnCalcValor, SimNao);
            Util.TrocaCor(edtDesconto, SimNao);
            Util.TrocaCor(btnCalcDesconto, SimNao);
            Util.TrocaCor(edtNumNota, SimNao);
            Util.TrocaCor(edtChave, SimNao);
            Util.TrocaCor(edtNumSerieNota, SimNao);

            // The account combo and the supplier code field stay editable whatever SimNao is.
            cbxContaContabil.IsEnabled = true;
            edtCodFornec.IsReadOnly = false;
            edtQtd.IsReadOnly = !SimNao;
            edtValorUni.IsReadOnly = !SimNao;
            edtDesconto.IsReadOnly = !SimNao;
            edtNumNota.IsReadOnly = !SimNao;
            edtChave.IsReadOnly = !SimNao;
            edtNumSerieNota.IsReadOnly = !SimNao;
            cbxDtEmisao.IsEnabled = SimNao;

            // Inverted on purpose: while a note is being typed, Add is blocked so the current note
            // cannot be cleared by accident.
            imgAdd.Tag = SimNao ? "D" : "A";
            // Titles are always blocked here; only btnOk_Click reopens them, after the products
            // are saved.
            imgAddTitulo.Tag = "D";
            imgOk.Tag = SimNao ? "A" : "D";
            // Cancel gets "CA" or "CD" rather than "A"/"D"; btnCancelar_Click does not check it.
            imgCancelar.Tag = SimNao ? "CA" : "CD";
        }

        /// <summary>
        /// A new collection is bound instead of clearing the old one, so the grid drops every
        /// earlier row. s_Duplicata.ListCadTitulo is cleared here as well.
        /// </summary>
        private void Limpar()
        {
            // With these ids back at 0, the next OK inserts a fresh header, and a product search
            // asks for a supplier first.
            id_cab_nfe = 0;
            id_clifor = 0;
            id_prod_atual = 0;
            edtQtd.Value = 0;
            edtValorUni.Value = 0;
            edtDesconto.Value = 0;
            edtCodFornec.Text = "";
            edtNumNota.Text = "";
            edtChave.Text = "";
            edtNumSerieNota.Text = "";
            edtCliente.Text = "";
            edtCodProd.Text = "";
            edtTotal.Text = "";
            cbxContaContabil.SelectedIndex = -1;
            cbxDtEmisao.SelectedDate = null;
            ListProd = new ObservableCollection<ImpManualProdNFe>();
            GridProduto.ItemsSource = ListProd;
            GridTitulos.ItemsSource = null;
            // The list may never have been loaded, hence the null check.
            if (s_Duplicata.ListCadTitulo != null)
                s_Duplicata.ListCadTitulo.Clear();
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // Only the "A" state clears the form and enables editing; editing then stays on until
            // OK or Cancel.
            if (imgAdd.Tag.Equals("D")) return;
            if (imgAdd.Tag.Equals("A"))
            {
                Limpar();
                Habilitar(true);
                DigitacaoFinalizada = false;
            }
        }

        /// <summary>
        /// Opens the title form already filled in for this note. It is async void, so callers go on
        /// without waiting for the dialog.
        /// </summary>
        private async void IncluirTitulo()
        {
            cad_titulos Titulos = new cad_titulos();
            Titulos.Owner = this.Owner;
            Titulos.TelaChamado("xmlNF_Entrada");

            // The supplier id and "PAG" are passed in and awaited before AddTitulo runs on the
            // dialog.
            await Titulos.myTag("PAG", id_clifor, "TODOS");
            Titulos.AddTitulo();

            // The title number is the header id, and the note number and series are copied and
            // locked so the title stays tied to this note.
            Titulos.edtNumTitulo.Text = id_cab_nfe.ToString();
            Titulos.edtNumTitulo.IsEnabled = false;
            Titulos.edtNumNF.IsEnabled = false;
            Titulos.edtNumSerieNF.IsEnabled = false;
            Titulos.edtNumNF.Text = this.edtNumNota.Text;
            Titulos.edtNumSerieNF.Text = this.edtNumSerieNota.Text;
            Titulos.DefineClientePelaNfe(id_clifor, id_cab_nfe);
            Titulos.imgAddCliente.Tag = "D";
            Titulos.cbxMetodo.SelectedIndex = 11;
            // The amount is prefilled with the sum of row totals, e.g. rows of 32.50 and 10.00
            // give 42.50.
            Titulos.edtValPago.Value = ListProd.Sum(x => x.val_total);
            // The index is copied, not the item, so it picks the same position in the dialog's own
            // account list.
            Titulos.cbxContaContabil.SelectedIndex = cbxContaContabil.SelectedIndex;

            if (Titulos.ShowDialog() == true)
            {
                // After the dialog is accepted, the titles for this header, supplier and "PAG" are
                // reloaded and the titles tab is shown.
                GridTitulos.ItemsSource = await s_Duplicata.ListaCadTitulo(SharedVariables.apps.StrConn, 0, 0, id_cab_nfe, 0, 0, id_clifor, "PAG");
                TabCadastros.SelectedIndex = 1;
            }
        }

        private void btnAddTitulo_Click(object sender, RoutedEventArgs e)
        {
            if (imgAddTitulo.Tag.Equals("D")) return;
            // Only one set of titles per note: existing ones must be deleted through the grid menu
            // before new ones can be added.
            if (s_Duplicata.ListCadTitulo == null || s_Duplicata.ListCadTitulo.Count == 0)
                IncluirTitulo();
            else
                MessageBox.Show("Você já incluiu os títulos dessa NF. Se for o caso exclua e insira novamente!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private async void btnOk_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult result;

            // A Title tag of "A" means the products were already saved, so this click only
            // finishes the note and skips every insert below.
            if (imgAddTitulo.Tag.Equals("A"))
            {
                if (s_Duplicata.ListCadTitulo == null || s_Duplicata.ListCadTitulo.Count == 0)
                {
                    result = MessageBox.Show("Você não inseriu os Títulos desta NF. Deseja finalizar mesmo assim?",
                    "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
                    // Yes clears the note without titles; No returns and leaves the note on screen
                    // so titles can still be added.
                    switch (result)
                    {
                        case MessageBoxResult.Yes:
                            Limpar();
                            MessageBox.Show("Nota Finalizada!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                            return;
                        case MessageBoxResult.No:
                            return;
                    }
                }

                Limpar();
                MessageBox.Show("Nota Finalizada!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                TabCadastros.SelectedIndex = 0;
                return;
            }

            // First OK: confirm, validate, then insert the header before the products, because the
            // product rows need the header id.
            result = MessageBox.Show("Deseja realmente finalizar a inclusão de produtos nessa nota? Após finalizar não será possível colocar mais produtos ou mesmo modificá-los!",
                "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);

            switch (result)
            {
                case MessageBoxResult.Yes:
                    if (!Verificacoes()) return;
                    if (await InsertCab())
                    {
                        // Supplier code links and stock movements run only when every product row
                        // was stored.
                        if (InsertProduto())
                        {
                            // Vincula o código do produto ao fornecedor;
                            foreach (var item in ListProd)
                            {
                                // Rows with a blank supplier code get no link.
                                if (!string.IsNullOrEmpty(item.cod_prod_fornec.Trim()))
                                    await inserts.InsertProdutoFornec(SharedVariables.apps.StrConn, item.id_prod, id_clifor, item.cod_prod_fornec, item.unidade);
                            }

                            // Movimenta o estoque;
                            foreach (var item in ListProd)
                            {
                                // Only rows whose controlar_estoq flag is set move stock; the flag
                                // can be toggled per row from the grid menu.
                                if (item.controlar_estoq)
                                    await inEstoque.InsertEstoqueMovimentos(SharedVariables.apps.StrConn, "E", "S",
                                        item.id_prod, item.qtd, item.ax_padrao, "IMPORT. MANUAL NF", SharedVariables.apps.id_user, "", 0);
                            }
                        }

                        MessageBox.Show("Digitação da Nota Finalizada! Você deve incluir agora a modalidade de pagamento",
                        "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                        // Habilitar(false) sets every tag; the lines after it override three of
                        // them so OK stays active and now takes the finishing branch, Add stays
                        // blocked and titles open up.
                        Habilitar(false);
                        imgOk.Tag = "A";
                        imgAdd.Tag = "D";
                        imgAddTitulo.Tag = "A";
                        DigitacaoFinalizada = true;
                        // The title dialog opens at once, with the header id and supplier already
                        // set.
                        IncluirTitulo();
                    }
                    break;
                case MessageBoxResult.No:
                    break;
            }
        }

        /// <summary>
        /// Returns true only when the header fields are filled and every row passes. Header checks
        /// stop at the first failure and focus that field.
        /// </summary>
        private bool Verificacoes()
        {
            if (edtNumNota.Text.Trim().Equals(""))
            {
                MessageBox.Show("O número da Nota Fiscal é de preenchimento obrigatório!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                edtNumNota.Focus();
                return false;
            }

            if (edtNumSerieNota.Text.Trim().Equals(""))
            {
                MessageBox.Show("O número série da Nota Fiscal é de preenchimento obrigatório!","SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                edtNumSerieNota.Focus();
                return false;
            }

            if (cbxDtEmisao.SelectedDate == null)
            {
                MessageBox.Show("O campo Data da Emissão é de preenchimento obrigatório!","SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                cbxDtEmisao.IsDropDownOpen = true;
                cbxDtEmisao.Focus();
                return false;
            }

            if (edtCliente.Text.Trim().Equals(""))
            {
                MessageBox.Show("A inclusão de um Fornecedor é de preenchimento obrigatório!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                // The supplier search opens right away, but false is still returned, so the user
                // has to click OK again after choosing.
                this.BuscaFornecedor();
                return false;
            }

            if (ListProd == null || ListProd.Count == 0)
            {
                MessageBox.Show("Você deve informar ao menos um produto!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                // BuscaProduto is async void and is not awaited; the method returns false before a
                // product can be added.
                this.BuscaProduto();
                return false;
            }

            // Holds the id of the last failing row. Row checks do not stop early, so every problem
            // on every row gets its own message.
            int id = 0;

            foreach (var item in ListProd)
            {
                if (string.IsNullOrEmpty(item.cod_prod_fornec.Trim()))
                {
                    id = item.id;
                    MessageBox.Show("O campo Código do fornecedor é de preenchimento obrigatório!\r\n\r\n" +
                        "Não foi informado o Código do Fornecedor para produto " + item.cod_prod + ", caso o Fornecedor não tenha um codigo específico para este produto utilize o seu código de produto no lugar.\r\n\r\n",
                        "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                    // This focuses the edit field, but that field shows the selected row; the
                    // failing row is selected further down, which loads its values.
                    edtCodFornec.Focus();
                }

                // Zero and negative quantities are both rejected, i.e. quantity must be greater
                // than 0.
                if (item.qtd == 0 || item.qtd < 0)
                {
                    id = item.id;
                    MessageBox.Show("O produto " + item.cod_prod + " não pode ter Quantidade menor ou igual a zero!",
                        "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                    edtQtd.Focus();
                }

                if (item.val_uni == 0 || item.val_uni < 0)
                {
                    id = item.id;
                    MessageBox.Show("O produto " + item.cod_prod + " não pode ter Valor Unitário menor ou igual a zero!",
                        "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                    edtValorUni.Focus();
                }

                // Discount may be 0 but not negative.
                if (item.val_desc < 0)
                {
                    id = item.id;
                    MessageBox.Show("O produto " + item.cod_prod + " não pode ter Valor de Desconto menor que zero!",
                        "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                    edtDesconto.Focus();
                }

                // This compares with the row's own quantity × unit price.
                if (item.val_desc > item.qtd * item.val_uni)
                {
                    id = item.id;
                    MessageBox.Show("O produto " + item.cod_prod + " não pode ter um Valor de Desconto maior que o valor Total!",
                        "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                    edtDesconto.Focus();
                }
            }

            // Row ids start at 1, so id > 0 means some row failed. E.g. if rows 1 and 3 fail, row
            // 3 is selected; the SelectionChanged handler then loads it into the edit fields.
            if (id > 0)
            {
                foreach (ImpManualProdNFe item in GridProduto.ItemsSource)
                {
                    if (item.id == id)
                    {
                        GridProduto.SelectedItem = item;
                        GridProduto.ScrollIntoView(item);
                        return false;
                    }
                }
            }
            return true;
        }

        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            // Only locks the fields and resets the tags; the typed data, ids and rows stay as they
            // are.
            Habilitar(false);
        }

        private void btnConvUnid_Click(object sender, RoutedEventArgs e)
        {
            conv_unidade Conv = new conv_unidade();
            Conv.Owner = this.Owner;
            if (Conv.ShowDialog() == true)
            {
            }
        }

        private void btnUnidPadrao_Click(object sender, RoutedEventArgs e)
        {
            UnidadeMedidaPadronizada UMP = new UnidadeMedidaPadronizada();
            UMP.Owner = this.Owner;
            if (UMP.ShowDialog() == true)
            {
            }
        }

        /// <summary>
        /// Loads the selected row into the edit fields and makes it the target of later edits
        /// through id_prod_atual.
        /// </summary>
        private void GridProduto_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ImpManualProdNFe Prod = GridProduto.SelectedItem as ImpManualProdNFe;
            // When the selection is cleared, id_prod_atual keeps its old value.
            if (Prod == null) return;

            id_prod_atual = Prod.id;

            edtCodProd.Text = Prod.cod_prod;
            edtCodFornec.Text = Prod.cod_prod_fornec;
            edtDescProd.Text = Prod.descricao;
            edtQtd.Value = Prod.qtd;
            edtValorUni.Value = Prod.val_uni;
            edtDesconto.Value = Prod.val_desc;
            // C2 formats as currency with two decimals in the current culture.
            edtTotal.Text = string.Format("{0:C2}", Prod.val_total);
        }

        private void btnAddFornec_Click(object sender, RoutedEventArgs e)
        {
            if (imgAddFornec.Tag.Equals("D")) return;
            BuscaFornecedor();
        }

        private void BuscaFornecedor()
        {
            BuscaClifor cc = new BuscaClifor();
            cc.Owner = this.Owner;
            // The arguments "F", "NFe" and false are passed as they are to the search dialog.
            cc.ParametroInicial("F", "NFe", false);
            if (cc.ShowDialog() == true)
            {
                if (app.Clifor == null) return;
                // If more than one entry comes back, the last one wins for both id and name.
                foreach (var item in app.Clifor)
                {
                    id_clifor = item.id_clifor;
                    edtCliente.Text = item.razaosocial;
                    // Selects the combo item whose id equals the supplier's cont_contab; if none
                    // matches, the current selection stays.
                    foreach (var itemcc in s_ContaContabil.ListContaContabil.Where(x => x.id == item.cont_contab))
                    {
                        cbxContaContabil.SelectedItem = itemcc;
                    }
                }
            }
        }

        private void btnBuscaProd_Click(object sender, RoutedEventArgs e)
        {
            if (imgAddProd.Tag.Equals("D")) return;
            // The supplier must come first, because BuscaProduto looks up the supplier's own
            // product code using id_clifor.
            if (id_clifor == 0)
            {
                MessageBox.Show("Antes de buscar o Produto busque o Fornecedor", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                BuscaFornecedor();
            }
            else
                this.BuscaProduto();
        }

        private async void BuscaProduto()
        {
            Tabela_Produto TabelaDeProduto = new Tabela_Produto();
            TabelaDeProduto.Owner = this.Owner;
            TabelaDeProduto.Width = 800;
            TabelaDeProduto.Height = 400;
            TabelaDeProduto.btnOk.Visibility = Visibility.Visible;
            TabelaDeProduto.ResizeMode = ResizeMode.NoResize;
            if (TabelaDeProduto.ShowDialog() == true)
            {
                // Renumbers existing rows 1..n before new rows are added, so ids stay contiguous
                // after removals. E.g. rows 1,2,3 with 2 removed become 1,2 and the next product
                // gets 3.
                id_prod_atual = 0;
                if (ListProd != null)
                {
                    foreach (var item in ListProd)
                    {
                        id_prod_atual += 1;
                        item.id = id_prod_atual;
                    }
                }

                // Each chosen product becomes a new row numbered after the others; the edit fields
                // end up showing the last one.
                foreach (var item in app.Produto)
                {
                    edtCodProd.Text = item.codigo;
                    edtDescProd.Text = item.descricao;
                    edtUnid.Text = item.unid_uso;
                    id_prod_atual += 1;
                    // The stored supplier code for this product is fetched and put into both the
                    // field and the new row, which keeps the field and the row in step.
                    edtCodFornec.Text = await sProduto.BuscaCodFornecedor(SharedVariables.apps.StrConn, item.id_prod, id_clifor);
                    ListProd.Add(new ImpManualProdNFe(id_prod_atual, item.id_prod, item.codigo, edtCodFornec.Text, item.descricao, 0, item.unid_uso, 0, 0, 0, item.ax_padrao,true));
                    // Items.Refresh redraws rows whose properties changed in place.
                    GridProduto.Items.Refresh();
                }
            }
        }

        /// <summary>
        /// Recomputes the total from the edit fields and writes the values into the row with id
        /// id_prod_atual.
        /// </summary>
        private void CalculaTotal()
        {
            // Empty spinners are set to 0 so the arithmetic below does not work on nulls.
            if (edtQtd.Value == null) edtQtd.Value = 0;
            if (edtValorUni.Value == null) edtValorUni.Value = 0;
            if (edtDesconto.Value == null) edtDesconto.Value = 0;

            // Total is quantity × price − discount, e.g. 3 × 12.50 − 5.00 = 32.50.
            decimal Valor = (decimal)(edtQtd.Value * edtValorUni.Value) - (decimal)edtDesconto.Value;

            edtTotal.Text = string.Format("{0:C2}", Valor);

            if (ListProd != null)
            {
                // Only the current row is updated; if no row has that id, only the total text
                // changes.
                foreach (var item in ListProd.Where(x => x.id == id_prod_atual))
                {
                    item.qtd = (decimal)edtQtd.Value;
                    item.val_uni = (decimal)edtValorUni.Value;
                    item.val_desc = (decimal)edtDesconto.Value;
                    item.val_total = Valor;
                }
            }
            GridProduto.Items.Refresh();
        }

        private void ABrirCadProduto_Click(object sender, RoutedEventArgs e)
        {
            // Walks from the clicked menu item to its ContextMenu and then to the grid it was
            // opened on, and takes the row of the first selected cell.
            MenuItem sen = (MenuItem)sender;
            ContextMenu edt = (ContextMenu)sen.Parent;
            DataGrid dg = (DataGrid)edt.PlacementTarget;
            ImpManualProdNFe row = (ImpManualProdNFe)dg.SelectedCells[0].Item;

            // The product id is handed to the product form through the shared
            // SharedVariables.apps.id_produto.
            SharedVariables.apps.id_produto = row.id_prod;
            AbreCadastro();
        }

        private void AbreCadastro()
        {
            cad_produto myProd = new cad_produto();
            myProd.Owner = this.Owner;
            if (myProd.ShowDialog() == true)
            {
            }
            else
            {
            }
        }

        /// <summary>
        /// Inserts the note header and keeps the returned id in id_cab_nfe. Returns true only when
        /// the insert succeeded.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> InsertCab()
        {
            int id_contacontabel = 0;

            // vProd adds up val_total, which already has discounts taken off, so the discount is
            // also sent on its own as tot_vdesc.
            decimal vDesc = ListProd.Sum(x => x.val_desc);
            decimal vProd = ListProd.Sum(x => x.val_total);
            // Total, taxed total and product total are the same value, e.g. rows of 32.50 and
            // 10.00 put 42.50 in all three.
            decimal vTotTrib = vProd;
            decimal vNF = vProd;

            // Without a selected account the id stays 0, which is stored as NULL below.
            var cc = cbxContaContabil.SelectedItem; if (cc is classContaContabil) id_contacontabel = ((classContaContabil)cc).id;

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
            {
                Conex1.Open();
                string INSERT = "insert into nfe_imp_cab_xml (id_clifor,num_nfe,serie,chave,data_emissao," +
                    "tot_vbc,tot_vicms,tot_vicms_deson,tot_vbcst,tot_vst,tot_vprod,tot_vfrete,tot_vseg,tot_vdesc,tot_vii," +
                    "tot_vipi,tot_vipidevol,tot_vpis,tot_vcofins,tot_voutros,tot_vnf,tot_vtot_trib,tot_vfcp,tot_vfcpst," +
                    "tot_vfcpstret, conta_contabil) values (@id_clifor, @num_nfe, @serie, @chave, @data_emissao, " +
                    "@tot_vbc, @tot_vicms, @tot_vicms_deson, @tot_vbcst, @tot_vst, @tot_vprod, @tot_vfrete, @tot_vseg, @tot_vdesc, @tot_vii, " +
                    "@tot_vipi, @tot_vipidevol, @tot_vpis, @tot_vcofins, @tot_voutros, @tot_vnf, @tot_vtot_trib, @tot_vfcp, @tot_vfcpst, @tot_vfcpstret, " +
                    "@conta_contabil) returning id";

                using (NpgsqlCommand pgCom = new NpgsqlCommand(INSERT, Conex1))
                {
                    pgCom.Parameters.AddWithValue("id_clifor", id_clifor);
                    pgCom.Parameters.AddWithValue("num_nfe", Aux.StringToInt(edtNumNota.Text));
                    pgCom.Parameters.AddWithValue("serie", Aux.StringToInt(edtNumSerieNota.Text));
                    // A blank key is stored as NULL; in PostgreSQL NULLs do not clash under a
                    // unique constraint, so several keyless notes can be saved.
                    if (edtChave.Text.Trim().Equals(""))
                        pgCom.Parameters.AddWithValue("chave", DBNull.Value);
                    else
                        pgCom.Parameters.AddWithValue("chave", edtChave.Text);
                    // Verificacoes already rejects a missing date, so .Value has a value here.
                    pgCom.Parameters.AddWithValue("data_emissao", cbxDtEmisao.SelectedDate.Value);
                    // Tax and freight totals are zero for a note typed by hand; only the product,
                    // discount and note totals come from the rows.
                    pgCom.Parameters.AddWithValue("tot_vbc", 0);
                    pgCom.Parameters.AddWithValue("tot_vicms", 0);
                    pgCom.Parameters.AddWithValue("tot_vicms_deson", 0);
                    pgCom.Parameters.AddWithValue("tot_vbcst", 0);
                    pgCom.Parameters.AddWithValue("tot_vst", 0);
                    pgCom.Parameters.AddWithValue("tot_vprod", vProd);
                    pgCom.Parameters.AddWithValue("tot_vfrete", 0);
                    pgCom.Parameters.AddWithValue("tot_vseg", 0);
                    pgCom.Parameters.AddWithValue("tot_vdesc", vDesc);
                    pgCom.Parameters.AddWithValue("tot_vii", 0);
                    pgCom.Parameters.AddWithValue("tot_vipi", 0);
                    pgCom.Parameters.AddWithValue("tot_vipidevol", 0);
                    pgCom.Parameters.AddWithValue("tot_vpis", 0);
                    pgCom.Parameters.AddWithValue("tot_vcofins", 0);
                    pgCom.Parameters.AddWithValue("tot_voutros", 0);
                    pgCom.Parameters.AddWithValue("tot_vnf", vNF);
                    pgCom.Parameters.AddWithValue("tot_vtot_trib", vTotTrib);
                    pgCom.Parameters.AddWithValue("tot_vfcp", 0);
                    pgCom.Parameters.AddWithValue("tot_vfcpst", 0);
                    pgCom.Parameters.AddWithValue("tot_vfcpstret", 0);
                    if (id_contacontabel == 0)
                        pgCom.Parameters.AddWithValue("conta_contabil", DBNull.Value);
                    else
                        pgCom.Parameters.AddWithValue("conta_contabil", id_contacontabel);

                    try
                    {
                        // The new header id is returned by the insert itself. It becomes id_nf for
                        // the product rows and the title number.
                        id_cab_nfe = Convert.ToInt32(pgCom.ExecuteScalar());
                        return true;
                    }
                    catch (Exception ex)
                    {
                        // The helper is tried first; the cases below run only when it returns
                        // false.
                        if (!Aux.MessagemErrosPostgres(ex.ToString()))
                        {
                            // A duplicate on the key column means this note was already entered.
                            if (ex.ToString().Contains("nfe_imp_cab_xml_chave_key"))
                            {
                                MessageBox.Show("Essa nota fiscal já foi lançada! escolha uma outra nota fiscal para lançar!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                                return false;
                            }
                            else if (ex.ToString().Contains("nfe_imp_cab_xml_pkey"))
                            {
                                // A primary key clash realigns the id sequence to the current
                                // max(id), so nextval on the next OK click gives max+1; false is
                                // returned for now.
                                await sql.ExcSql(SharedVariables.apps.StrConn, "select setval('nfe_imp_cab_xml_id_seq', (select max(id) from nfe_imp_cab_xml));");
                                return false;
                            }
                            else
                            {
                                // Other errors are emailed and shown, and the method ends with
                                // false.
                                email.EnviaErro("ImportManualNF InsertCab()", ex.ToString());
                                MessageBox.Show(ex.ToString(), "SSL - Erro", MessageBoxButton.OK, MessageBoxImage.Error);
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Inserts one nfe_imp_produto row per grid row over a single connection, with no
        /// transaction, so rows stored before a failure stay in the table.
        /// </summary>
        private bool InsertProduto()
        {
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
            {
                Conex1.Open();
                foreach (var item in ListProd)
                {
                    string INSERT = "insert into nfe_imp_produto (id_nf, id_clifor, id_prod, num_item, cod_forn, descricao, unid_uso, qtd_compra, " +
                        "qtd_uso, val_unit, valor_total, vdesc, fator_conv, tipo_conv, qtd_aux_falcon) values ( " +
                        "@id_nf, @id_clifor, @id_prod, @num_item, @cod_forn, @descricao, @unid_uso, @qtd_compra, " +
                        "@qtd_uso, @val_unit, @valor_total, @vdesc, @fator_conv, @tipo_conv, @qtd_aux_falcon)";

                    using (NpgsqlCommand pgCom = new NpgsqlCommand(INSERT, Conex1))
                    {
                        // Needs the header id from InsertCab, so it can only run after that insert
                        // succeeds.
                        pgCom.Parameters.AddWithValue("id_nf", id_cab_nfe);
                        pgCom.Parameters.AddWithValue("id_clifor", id_clifor);
                        pgCom.Parameters.AddWithValue("id_prod", item.id_prod);
                        // The item number is the grid row id, contiguous because BuscaProduto
                        // renumbers rows.
                        pgCom.Parameters.AddWithValue("num_item", item.id);
                        pgCom.Parameters.AddWithValue("cod_forn", item.cod_prod_fornec);
                        pgCom.Parameters.AddWithValue("descricao", item.descricao);
                        pgCom.Parameters.AddWithValue("unid_uso", item.unidade);
                        // The three quantity columns all get the typed quantity, with a fixed
                        // factor of 1 and type "M".
                        pgCom.Parameters.AddWithValue("qtd_compra", item.qtd);
                        pgCom.Parameters.AddWithValue("qtd_uso", item.qtd);
                        pgCom.Parameters.AddWithValue("val_unit", item.val_uni);
                        pgCom.Parameters.AddWithValue("vdesc", item.val_desc);
                        pgCom.Parameters.AddWithValue("valor_total", item.val_total);
                        pgCom.Parameters.AddWithValue("fator_conv", 1);
                        pgCom.Parameters.AddWithValue("tipo_conv", "M");
                        pgCom.Parameters.AddWithValue("qtd_aux_falcon", item.qtd);
                        try
                        {
                            pgCom.ExecuteNonQuery();
                        }
                        catch (Exception ex)
                        {
                            if (!Aux.MessagemErrosPostgres(ex.ToString()))
                            {
                                email.EnviaErro("ImportManualNF InsertProduto()", ex.ToString());
                                MessageBox.Show(ex.ToString(), "SSL - Erro", MessageBoxButton.OK, MessageBoxImage.Error);
                            }
                            // Returns at the first failing row; the rows after it are not tried.
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        private void NovoProduto_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Toggles the stock flag of the row being edited; btnOk_Click moves stock only for rows
        /// with the flag set.
        /// </summary>
        private void mnControlarEstoque_Click(object sender, RoutedEventArgs e)
        {
            foreach (var item in ListProd.Where(x=>x.id==id_prod_atual))
            {
                item.controlar_estoq = !item.controlar_estoq;
            }
            GridProduto.Items.Refresh();
        }

        /// <summary>
        /// The trimmed code is stored in the current row, and Verificacoes then requires it to be
        /// non-blank for every row.
        /// </summary>
        private void edtCodFornec_LostFocus(object sender, RoutedEventArgs e)
        {
            if (ListProd != null)
            {
                foreach (var item in ListProd.Where(x => x.id == id_prod_atual))
                {
                    item.cod_prod_fornec = edtCodFornec.Text.Trim();
                }
            }
            GridProduto.Items.Refresh();
        }

        /// <summary>
        /// Lets through only Enter, Tab, digits from either keypad, the decimal and comma keys and
        /// Backspace; Handled = true drops any other key.
        /// </summary>
        private void edtNumNota_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Tab)
            {
                e.Handled = false;
                return;
            }
            else if (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9 || e.Key == Key.Decimal)
            {
                e.Handled = false;
                return;
            }
            else if (e.Key >= Key.D0 && e.Key <= Key.D9 || e.Key == Key.OemComma)
            {
                e.Handled = false;
                return;
            }
            else if (e.Key == Key.Back)
            {
                e.Handled = false;
                return;
            }
            else
                e.Handled = true;
        }

        /// <summary>
        /// Same key filter as the note number field.
        /// </summary>
        private void edtNumSerieNota_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Tab)
            {
                e.Handled = false;
                return;
            }
            else if (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9 || e.Key == Key.Decimal)
            {
                e.Handled = false;
                return;
            }
            else if (e.Key >= Key.D0 && e.Key <= Key.D9 || e.Key == Key.OemComma)
            {
                e.Handled = false;
                return;
            }
            else if (e.Key == Key.Back)
            {
                e.Handled = false;
                return;
            }
            else
                e.Handled = true;
        }

        /// <summary>
        /// Deletes the bank movements of every title in ListCadTitulo, then every duplicate for the
        /// selected row's note and supplier.
        /// </summary>
        private async void mnExcluirTitulos_Click(object sender, RoutedEventArgs e)
        {
            classCadastroTitulo row = GridTitulos.SelectedItem as classCadastroTitulo;
            if (row == null) return;

            MessageBoxResult result = MessageBox.Show("Deseja realmente excluir esses Títulos?", "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
            switch (result)
            {
                case MessageBoxResult.Yes:
                    if (s_Duplicata.ListCadTitulo != null) //-- Excluindo os registros de banco_movimentos --
                    {
                        foreach (var item in s_Duplicata.ListCadTitulo)
                            await Update.ExcSql(SharedVariables.apps.StrConn, "delete from banco_movimentos where id_titulo =" + "'" + item.id.ToString() + "';");
                    }

                    // The list is cleared only when the duplicate delete reports success, and an
                    // empty list lets btnAddTitulo_Click add titles again.
                    if (await Update.ExcSql(SharedVariables.apps.StrConn, "delete from nfe_duplicata where id_nfentrada = " + "'" + row.id_nfentrada.ToString() + "' and id_clifor =" + "'" + row.id_clifor.ToString() + "';"))
                    {
                        s_Duplicata.ListCadTitulo.Clear();
                        GridTitulos.Items.Refresh();
                    }
                    break;
                case MessageBoxResult.No:
                    break;
            }
        }

        private void GridProduto_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // The row menu is hidden when the grid has no rows.
            if (ListProd != null && ListProd.Count != 0)
                gridMenu.Visibility = Visibility.Visible;
            else
                gridMenu.Visibility = Visibility.Collapsed;
        }

        private void GridProduto_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Wheel handling is passed to the shared mouse helper for this grid.
            global::ViewModel.mouse.PreviewMouseWheel(GridProduto, e);
        }

        private void btnCalcQtd_Click(object sender, RoutedEventArgs e)
        {
            // Opens or closes the quantity spinner's popup.
            if (edtQtd.IsOpen == false)
                edtQtd.IsOpen = true;
            else
                edtQtd.IsOpen = false;
        }

        private void btnCalcValor_Click(object sender, RoutedEventArgs e)
        {
            if (edtValorUni.IsOpen == false)
                edtValorUni.IsOpen = true;
            else
                edtValorUni.IsOpen = false;
        }

        private void btnCalcDesc_Click(object sender, RoutedEventArgs e)
        {
            if (edtDesconto.IsOpen == false)
                edtDesconto.IsOpen = true;
            else
                edtDesconto.IsOpen = false;
        }

        private void edtQtd_LostFocus(object sender, RoutedEventArgs e)
        {
            // Each spinner recomputes the total when it loses focus; this is how typed values
            // reach the current row.
            CalculaTotal();
        }

        private void edtValor_LostFocus(object sender, RoutedEventArgs e)
        {
            CalculaTotal();
        }

        private void edtDesconto_LostFocus(object sender, RoutedEventArgs e)
        {
            CalculaTotal();
        }

        private void GridTitulos_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // The titles menu is shown only when titles are loaded.
            if (s_Duplicata.ListCadTitulo != null && s_Duplicata.ListCadTitulo.Count != 0)
                gridMenuTit.Visibility = Visibility.Visible;
            else
                gridMenuTit.Visibility = Visibility.Collapsed;
        }

        private void mnExcluir_Click(object sender, RoutedEventArgs e)
        {
            ImpManualProdNFe classProd = GridProduto.SelectedItem as ImpManualProdNFe;
            if (classProd == null) return;
            // Once the rows are stored, they can no longer be removed.
            if (DigitacaoFinalizada) return;

            MessageBoxResult result = MessageBox.Show("Deseja realmente excluir esse produto?\r\n\r\n" + classProd.cod_prod + " - " + classProd.descricao,
                "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);

            switch (result)
            {
                case MessageBoxResult.Yes:
                    // id_prod_atual still holds the removed row's id, so the next edits match no
                    // row until another row is selected.
                    ListProd.Remove(classProd);
                    GridProduto.Items.Refresh();
                    edtCodProd.Text = "";
                    edtCodFornec.Text = "";
                    edtDescProd.Text = "";
                    edtUnid.Text = "";
                    edtTotal.Text = "";
                    edtQtd.Value = 0;
                    edtValorUni.Value = 0;
                    edtDesconto.Value = 0;
                    break;
            }
        }

        private void GridTitulos_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            global::ViewModel.mouse.PreviewMouseWheel(GridTitulos, e);
        }

        private void cbxContaContabil_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }
    }
}
