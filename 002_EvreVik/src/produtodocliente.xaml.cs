/*
 * Runs a WPF window that lists a customer's products, or the company's own when no customer is
 * chosen, with cost, margin and sale price, and lets the user stage new prices and save them.
 * Prices are staged in four ways: a percentage applied to every row (mode "R"), a new margin for
 * every row ("M"), edits to one row in a side panel, or an imported Excel sheet ("Excel"). Each
 * way writes novo_vlr_venda_cliente and margem onto the items of sProd.ListProdutoDoCliente and
 * sets their alterar flag. btnOk_Click then writes each flagged row to produto_cliente when
 * id_clifor is positive, or to produto_cad otherwise, and logs the old and new price in
 * hist_preco_venda_cliente. String tags on imgOk and imgCancelar decide whether saving and
 * cancelling are allowed, and the CRT tax regime in SharedVariables.apps picks which cost column
 * is shown and used in every calculation.
 */
using EvreVik.Enumeradores;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Threading;
using EvreVik.Selects;
using EvreVik.ViewModel;
using EvreVik.Email;
using System.Data;
using System.Data.OleDb;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace EvreVik
{
    public partial class ProdutoDoCliente : Window
    {
        /// <summary>
        /// Filled by AddArquivo with the rows of the imported Excel sheet.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        private DataRowCollection LinhasArquivo;

        /// <summary>
        /// Recalculates cost only for products that have a structure (contem_estrutura); other
        /// products go through sProd.AtualizaCusto instead.
        /// </summary>
        private SomaCusto Custo = new SomaCusto();
        /// <summary>
        /// Fetches, exports and deletes the product photo shown in myFoto.
        /// </summary>
        private global::ViewModel.classFoto auxFoto = new global::ViewModel.classFoto();

        /// <summary>
        /// app.Clifor holds the customers picked in the search dialog; BuscaProdutos reads the name
        /// from it and clears it on cancel.
        /// </summary>
        private App app = Application.Current as App;

        /// <summary>
        /// ExcSql runs every update and history insert issued by btnOk_Click.
        /// </summary>
        private readonly global::ViewModel.ClassUpdate Update = new global::ViewModel.ClassUpdate();
        /// <summary>
        /// Reports photo errors with the method name and the full exception text.
        /// </summary>
        private readonly EnviaEmailSSL sEmail = new EnviaEmailSSL();
        /// <summary>
        /// Provides the truncation and the decimal/string conversions used in margin math and in
        /// the values written into SQL.
        /// </summary>
        private readonly global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();
        /// <summary>
        /// Reads back both cost figures of a product after its cost has been recalculated.
        /// </summary>
        private readonly classProdutoCusto sCusto = new classProdutoCusto();
        private readonly SelectGrupoProduto s_gproduto = new SelectGrupoProduto();
        /// <summary>
        /// Both loads the grid and keeps ListProdutoDoCliente, the list that every bulk operation
        /// in this window iterates and changes.
        /// </summary>
        private readonly SelectProdutoDoCliente sProd = new SelectProdutoDoCliente();

        /// <summary>
        /// -1 for the company's own listing set at startup, 0 after a cancelled customer search,
        /// positive for a chosen customer; only a positive value sends saves to produto_cliente.
        /// </summary>
        private int id_clifor = 0;
        private int id_grupo = -1000;
        /// <summary>
        /// Percentage typed in GridReajuste, for example 10 for a 10% change.
        /// </summary>
        private decimal ValorDoReajuste = 0;
        /// <summary>
        /// "R", "M" or "Excel": chooses how btnOKReajuste_Click computes new prices and which
        /// branch btnOk_Click uses to save them.
        /// </summary>
        private string ReajusteOuMargem = "R";
        /// <summary>
        /// True while per-row edits are piling up; Reajustar clears the other rows' flags only
        /// while this is false.
        /// </summary>
        private bool AlteracaoAndamento = false;
        /// <summary>
        /// Holds the sheet list returned by the schema query first, then the sheet data.
        /// </summary>
        private DataTable ds = null;
        /// <summary>
        /// Replaced with a new empty collection on each import.
        /// </summary>
        ObservableCollection<ClassNomeColunasExcel> ListColunas = new ObservableCollection<ClassNomeColunasExcel>();

        /// <summary>
        /// Hides both adjustment panels and starts loading the groups. It keeps only the cost
        /// column that matches the tax regime, hides columns the user has no permission for, and
        /// then loads the company listing.
        /// </summary>
        public ProdutoDoCliente()
        {
            InitializeComponent();
            GridReajuste.Visibility = Visibility.Hidden;
            GridReajusteItem.Visibility = Visibility.Hidden;

            BuscaGrupo();

            // Simples Nacional regimes show and use the cost with taxes; every other regime uses
            // the cost without taxes. The same test picks the cost in each calculation below.
            if (SharedVariables.apps.CRT == (int)ClassEnum.CRT.Simples_Nacional || SharedVariables.apps.CRT == (int)ClassEnum.CRT.Simples_Nacional_MEI)
            {
                // Escondendo coluna do grid
                global::ViewModel.Util.EsconderColuna(GridProduto, "Custo S/ Imp.");
            }
            else
            {
                // Escondendo coluna do grid
                global::ViewModel.Util.EsconderColuna(GridProduto, "Custo C/ Imp.");
            }

            // With no permission list, nothing more is hidden; each entry whose permissao is false
            // hides its columns, and PDT_VSU_CUSTO hides both cost columns.
            if (SharedList.appl.uPermissaoTelas != null)
            {
                foreach (global::ViewModel.PermissaoTelas prog in SharedList.appl.uPermissaoTelas)
                {
                    if(prog.cod_tela.Equals("PDT_VSU_CUSTO") && prog.permissao == false)
                    {
                        global::ViewModel.Util.EsconderColuna(GridProduto, "Custo C/ Imp.");
                        global::ViewModel.Util.EsconderColuna(GridProduto, "Custo S/ Imp.");
                    }

                    if (prog.cod_tela.Equals("PDT_VSU_LUCRO") && prog.permissao == false)
                        global::ViewModel.Util.EsconderColuna(GridProduto, "% Margem");

                    if (prog.cod_tela.Equals("PDT_VSU_VENDA") && prog.permissao == false)
                        global::ViewModel.Util.EsconderColuna(GridProduto, "R$ P/ Venda");
                }
            }

            BuscaTodosOsProdutos();
        }

        /// <summary>
        /// Default listing: id_clifor -1 with the company name in the search box, filtered by the
        /// current id_grupo.
        /// </summary>
        private async void BuscaTodosOsProdutos()
        {
            
            id_clifor = -1;
            edtBusca.Text = SharedVariables.apps.myRazaoSocial;

            // Escondendo coluna do grid
            global::ViewModel.Util.EsconderColuna(GridProduto, "Novo Valor Venda");
            // The proposed-price column stays hidden until an adjustment is staged.
            GridProduto.ItemsSource = await sProd.ListaProdutoDoCliente(SharedVariables.apps.StrConn, id_clifor, id_grupo);
            
           
        }

        /// <summary>
        /// The new thread only queues work onto the UI dispatcher, so the group query and the combo
        /// updates run on the UI thread. The "all groups" entry is added after the list arrives and
        /// is then selected by its text.
        /// </summary>
        private void BuscaGrupo()
        {
            new Thread(() =>
            {
                    Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, 
                    new Action(async () =>
                    {
                        cbxGrupoProd.ItemsSource = await s_gproduto.ListaGrupo(SharedVariables.apps.StrConn, "");
                        // Adicionando o todos os grupos no comboBox
                        s_gproduto.ListGrupo.Add(new classGrupoProd(-1000, "TODOS OS GRUPOS", "", "", false, 0, 0, "", false, 0, false, "", "", "", "", false, 0, 0, null));
                        cbxGrupoProd.Text = "TODOS OS GRUPOS";
                    })
                   );
            }).Start();
        }

        /// <summary>
        /// Opens the customer search. On OK it takes the chosen id from
        /// SharedVariables.apps.id_clifor and reloads the grid for that customer; on cancel it
        /// clears the grid and the shared selection.
        /// </summary>
        private async void BuscaProdutos()
        {
            var Cad_Clifor = new BuscaClifor { Owner = this.Owner };
            Cad_Clifor.ParametroInicial("C", "Outros", false);

            if (Cad_Clifor.ShowDialog() == true)
            {
                id_clifor = SharedVariables.apps.id_clifor;

                // Each pass overwrites the box, so the name of the last customer in app.Clifor is
                // the one shown.
                foreach (classListClifor produto in app.Clifor)
                {
                    edtBusca.Text = produto.razaosocial;
                }

                // Escondendo coluna do grid
                global::ViewModel.Util.EsconderColuna(GridProduto, "Novo Valor Venda");
                GridProduto.ItemsSource = await sProd.ListaProdutoDoCliente(SharedVariables.apps.StrConn, id_clifor, id_grupo);
            }
            else
            {
                GridProduto.ItemsSource = null;
                app.Clifor = null;
                // Sets 0 rather than -1, so saves still go to produto_cad, but the adjustment
                // panel shows the search-box text instead of a blank.
                id_clifor = 0;
                SharedVariables.apps.id_clifor = 0;
            }
        }

        /// <summary>
        /// Any key release empties the box and opens the search dialog, so the box is never typed
        /// into directly.
        /// </summary>
        private void edtBusca_KeyUp(object sender, KeyEventArgs e)
        {
            edtBusca.Text = "";
            BuscaProdutos();
        }

        private void btnPesquisa_Click(object sender, RoutedEventArgs e)
        {
            BuscaProdutos();
        }

        /// <summary>
        /// Prepares the context menu for the selected row; with no selection the whole menu grid is
        /// hidden.
        /// </summary>
        private void GridProduto_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            classProdutoDoCliente item = GridProduto.SelectedItem as classProdutoDoCliente;

            if (item == null)
            {
                gridMenuOrdem.Visibility = Visibility.Hidden;
                return;
            }
            else
            {
                gridMenuOrdem.Visibility = Visibility.Visible;

                try
                {
                    mnCopiar.Visibility = Visibility.Visible;
                    // The copy item is titled from the column header, for example "descrição"
                    // becomes "Copiar Descrição...". ToTitleCase leaves all-capital words as they
                    // are, and any exception hides the item.
                    if (GridProduto.CurrentCell.Column == null)
                    {
                        mnCopiar.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        string strCelula = GridProduto.CurrentCell.Column.Header.ToString();
                        System.Globalization.CultureInfo cultura = System.Threading.Thread.CurrentThread.CurrentCulture;
                        System.Globalization.TextInfo TI = cultura.TextInfo;
                        mnCopiar.Header = "Copiar " + TI.ToTitleCase(strCelula) + "...";
                    }
                }
                catch (Exception)
                {
                    mnCopiar.Visibility = Visibility.Hidden;
                }

             

                // With a row selected, the rounding item ends up enabled with tag "A".
                if (coolNovoVlr.Visibility == Visibility.Visible)
                {
                    mnAredondar.Tag = "A";
                    mnAredondar.IsEnabled = true;
                }
                else
                {
                    mnAredondar.Tag = "A";
                    mnAredondar.IsEnabled = true;
                }


                // Controle de permissão do menu para acessar a tela
                if (SharedList.appl.uPermissaoTelas != null)
                {
                    // Each permission entry set to false hides the matching menu action.
                    foreach (global::ViewModel.PermissaoTelas prog in SharedList.appl.uPermissaoTelas)
                    {
                        if (prog.cod_tela.Equals("PDT_REC_CUSTO") && prog.permissao == false)
                            mnReCalCustoItem.Visibility = Visibility.Hidden;

                        if (prog.cod_tela.Equals("PDT_REC_CUSTO_TOTAL") && prog.permissao == false)
                            mnReCalcCustoTodos.Visibility = Visibility.Hidden;

                        if (prog.cod_tela.Equals("PDT_REC_VENDA") && prog.permissao == false)
                            mnReajuste.Visibility = Visibility.Hidden;

                        if (prog.cod_tela.Equals("PDT_VSU_VENDA") && prog.permissao == false)
                            mnHistoricoPreco.Visibility = Visibility.Hidden;
                    }

                }
            }
            
        }

        private void GridProduto_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Delegates wheel scrolling of the grid to the shared mouse helper.
            global::ViewModel.mouse.PreviewMouseWheel(GridProduto, e);
        }

        #region Foto

        /// <summary>
        /// Exports the selected product's stored photo bytes. The suggested file on the desktop is
        /// named after the product code plus .jpg, and cancelling the dialog returns before the
        /// confirmation message.
        /// </summary>
        private async void SalvarFoto_Click(object sender, RoutedEventArgs e)
        {
            classProdutoDoCliente Item = GridProduto.SelectedItem as classProdutoDoCliente;

            if (Item == null) return;

            string folder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

            try
            {
                var sfd = new Microsoft.Win32.SaveFileDialog();
                sfd.InitialDirectory = folder;
                sfd.FileName = Item.codigo + ".jpg";
                sfd.Filter = "Imagem file (*.jpg)|*.jpg";

                if (sfd.ShowDialog() == true)
                {
                    File.WriteAllBytes(sfd.FileName, await auxFoto.SelectByteFoto(Item.id_prod, SharedVariables.apps.StrConn));
                }
                else
                    return;

                MessageBox.Show("O Arquivo foi salvo no local especificado!", "SSL Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            catch (Exception erro)
            {
                sEmail.EnviaErro("ProdutoDoCliente - SalvarFoto_Click()", erro.ToString());
                MessageBox.Show(erro.Message);
            }

        }

        /// <summary>
        /// Deletes the stored photo only after a Yes answer, then shows the bundled placeholder
        /// image.
        /// </summary>
        private async void ApgFoto_Click(object sender, RoutedEventArgs e)
        {
            classProdutoDoCliente Item = GridProduto.SelectedItem as classProdutoDoCliente;

            if (Item == null) return;

            try
            {
                var result = MessageBox.Show("Deseja apagar está Foto?", "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
                switch (result)
                {
                    case MessageBoxResult.Yes:
                        await auxFoto.ExcluirtFoto(Item.id_prod, SharedVariables.apps.StrConn);
                        myFoto.Source = new BitmapImage(new Uri(@"/Icons;component/ImagensComum/semfoto.png", UriKind.RelativeOrAbsolute));
                        break;
                    case MessageBoxResult.No:
                        break;
                }
            }
            catch (Exception erro)
            {
                sEmail.EnviaErro("ProdutoDoCliente - SalvarFoto_Click()", erro.ToString());
                MessageBox.Show(erro.Message);
            }

        }

        /// <summary>
        /// Every change of selection reloads the photo for the newly selected product.
        /// </summary>
        private void GridProduto_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            classProdutoDoCliente Item = GridProduto.SelectedItem as classProdutoDoCliente;

            if (Item == null) return;

            CarregaFoto(Item.id_prod);
        }

        /// <summary>
        /// As in BuscaGrupo, the thread only queues work onto the UI dispatcher. The loader shows
        /// while the photo is fetched, and a null result is replaced by the placeholder;
        /// IsBackground keeps the thread from holding the process open.
        /// </summary>
        private void CarregaFoto(int id_prod)
        {
            new Thread(() =>
            {
                Thread.CurrentThread.IsBackground = true;
                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                new Action(async () =>
                {
                    LoaderImage2.Visibility = Visibility.Visible;
                    myFoto.Source = await auxFoto.SelectFoto(id_prod, SharedVariables.apps.StrConn);
                    if (myFoto.Source == null)
                    {
                        myFoto.Source = new BitmapImage(new Uri(@"/Icons;component/ImagensComum/semfoto.png", UriKind.RelativeOrAbsolute));
                    }
                    LoaderImage2.Visibility = Visibility.Hidden;
                }));
            }).Start();
        }

        #endregion

        /// <summary>
        /// Copies the text shown in the current cell of the selected row. The first displayed
        /// column is skipped, and a cell that holds no TextBlock fails inside the try, so nothing
        /// is copied.
        /// </summary>
        private void mnCopiar_Click(object sender, RoutedEventArgs e)
        {
            classProdutoDoCliente Item = GridProduto.SelectedItem as classProdutoDoCliente;

            if (Item == null) return;

            try
            {
                int iCol = GridProduto.CurrentCell.Column.DisplayIndex;
                if (iCol == 0) return;
                string strCelula = (GridProduto.CurrentCell.Column.GetCellContent(Item) as TextBlock).Text;
                Clipboard.SetDataObject(strCelula);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Passes the product id to the product form through SharedVariables.apps.id_produto.
        /// </summary>
        private void CadProduto_Click(object sender, RoutedEventArgs e)
        {
            classProdutoDoCliente Item = GridProduto.SelectedItem as classProdutoDoCliente;
            if (Item == null) return;
            SharedVariables.apps.id_produto = Item.id_prod;
            AbreCadastro();
        }

        /// <summary>
        /// After OK, reloads the photo for the product edited in the form; the shared id is reset
        /// to 0 on either outcome.
        /// </summary>
        private void AbreCadastro()
        {
            var Cadproduto = new cad_produto { Owner = this.Owner };

            if (Cadproduto.ShowDialog() == true)
            {
                // A local copy is taken because the queued lambda runs only after the shared id
                // has already been reset to 0.
                int id_prod = SharedVariables.apps.id_produto;

                new Thread(() =>
                {
                    Thread.CurrentThread.IsBackground = true;
                    Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                    new Action(async () =>
                    {
                        LoaderImage2.Visibility = Visibility.Visible;
                        myFoto.Source = await auxFoto.SelectFoto(id_prod, SharedVariables.apps.StrConn);
                        if (myFoto.Source == null)
                        {
                            myFoto.Source = new BitmapImage(new Uri(@"/Icons;component/ImagensComum/semfoto.png", UriKind.RelativeOrAbsolute));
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
        /// Mode "R": the panel value will be a percentage applied to each row's current price.
        /// </summary>
        private void mnReajuste_Click(object sender, RoutedEventArgs e)
        {
            ReajusteOuMargem = "R";
            txtReajusteMargem.Text = "% do Reajuste:";
            GridReajuste.Visibility = Visibility.Visible;
            // The company listing (id_clifor -1) shows no customer name in the panel.
            if (id_clifor == -1)
                txtDescReajuste.Text = "";
            else
                txtDescReajuste.Text = edtBusca.Text;
            edtQtdReajuste.Value = 0;    
        }

        /// <summary>
        /// Mode "M": the panel value will become every row's margin.
        /// </summary>
        private void mnNovaMargem_Click(object sender, RoutedEventArgs e)
        {
            ReajusteOuMargem = "M";
            txtReajusteMargem.Text = "Informe um novo valor para margem de lucro %";
            GridReajuste.Visibility = Visibility.Visible;
            if (id_clifor == -1)
                txtDescReajuste.Text = "";
            else
                txtDescReajuste.Text = edtBusca.Text;
            edtQtdReajuste.Value = 0;
        }

        /// <summary>
        /// Only closes the panel; nothing has been staged at this point.
        /// </summary>
        private void btnCancelSeparar_Click(object sender, RoutedEventArgs e)
        {
            GridReajuste.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Applies the panel value to every row of the list, flags each row and arms save and
        /// cancel with the tags "A" and "CA".
        /// </summary>
        private void btnOKReajuste_Click(object sender, RoutedEventArgs e)
        {
            imgOk.Tag = "A";
            imgCancelar.Tag = "CA";
            ValorDoReajuste = edtQtdReajuste.Value.Value;
            GridReajuste.Visibility = Visibility.Hidden;
           
            if (ReajusteOuMargem.Equals("R"))
            {
                foreach (classProdutoDoCliente produto in sProd.ListProdutoDoCliente)
                {
                    // A row with no customer price starts from the regime's cost: cost 50 with 10%
                    // gives 55, and the margin 55*100/50-100 = 10, measured against custo_com_imp.
                    // With a zero custo_com_imp the margin just grows by the percentage.
                    if (produto.vlr_venda_cliente == 0)
                    {
                        if (SharedVariables.apps.CRT == (int)ClassEnum.CRT.Simples_Nacional || SharedVariables.apps.CRT == (int)ClassEnum.CRT.Simples_Nacional_MEI)
                            produto.novo_vlr_venda_cliente = produto.custo_com_imp + ((produto.custo_com_imp) * (ValorDoReajuste / 100));
                        else
                            produto.novo_vlr_venda_cliente = produto.custo_sem_imp + ((produto.custo_sem_imp) * (ValorDoReajuste / 100));

                        if (produto.custo_com_imp == 0)
                            produto.margem += ValorDoReajuste;
                        else
                            produto.margem = Aux.Truncar((produto.novo_vlr_venda_cliente * 100) / produto.custo_com_imp, 2) - 100;
                    }
                    else
                    {
                        // A row with a customer price is raised from that price: 80 with 5% gives
                        // 84, and against custo_sem_imp 60 the margin is 8400/60-100 = 40,
                        // truncated to 2 decimals.
                        produto.novo_vlr_venda_cliente = produto.vlr_venda_cliente + (produto.vlr_venda_cliente * (ValorDoReajuste / 100));
                        if (produto.custo_sem_imp == 0)
                            produto.margem += ValorDoReajuste;
                        else
                            produto.margem = Aux.Truncar((produto.novo_vlr_venda_cliente * 100) / produto.custo_sem_imp, 2) - 100;
                    }
                    produto.alterar = true;
                }
                       
            }
            else
            {
                // The margin is set directly and the price is rebuilt from the regime's cost: cost
                // 40 with margin 25 gives 50.
                foreach (classProdutoDoCliente produto in sProd.ListProdutoDoCliente)
                {
                    produto.margem = ValorDoReajuste;
                    if (SharedVariables.apps.CRT == (int)ClassEnum.CRT.Simples_Nacional || SharedVariables.apps.CRT == (int)ClassEnum.CRT.Simples_Nacional_MEI)
                        produto.novo_vlr_venda_cliente = produto.custo_com_imp + ((produto.custo_com_imp) * (ValorDoReajuste / 100));
                    else
                        produto.novo_vlr_venda_cliente = produto.custo_sem_imp + ((produto.custo_sem_imp) * (ValorDoReajuste / 100));
                    produto.alterar = true;
                }
                    
            }
            
            // Mostrando coluna do grid
            global::ViewModel.Util.MostrarColuna(GridProduto, "Novo Valor Venda");
            // Refreshes the grid so the changed item values are shown.
            GridProduto.Items.Refresh();
        }

        /// <summary>
        /// Saves every flagged row in the way the current ReajusteOuMargem selects, then reloads
        /// the list and disarms save and cancel.
        /// </summary>
        private async void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // Only an armed save (tag "A") does anything.
            if (!imgOk.Tag.Equals("A")) return;
            if (sProd.ListProdutoDoCliente != null)
            {
                int index = 0;
                string msg = "Deseja realmente salvar essas alterações?";
                // The progress bar shows before the confirmation and is hidden at the end on every
                // path through the method.
                CarregaProgresBar.Visibility = Visibility.Visible;

                var result = MessageBox.Show(msg, "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
                switch (result)
                {
                    case MessageBoxResult.Yes:
                        if (ReajusteOuMargem.Equals("R"))
                        {
                        
                            foreach (classProdutoDoCliente produto in sProd.ListProdutoDoCliente.Where(x=> x.alterar==true).ToList())
                            {
                                // A chosen customer only gets the new price in produto_cliente,
                                // stamped with the user id.
                                if (id_clifor >0)
                                {
                                    await Update.ExcSql(SharedVariables.apps.StrConn, "update produto_cliente set vlr_venda_cliente ='" + Aux.ConverterDecimalString(produto.novo_vlr_venda_cliente) + "', alterado_por='" + SharedVariables.apps.id_user.ToString() + "' where id_prod='" + produto.id_prod.ToString() + "' and id_clifor ='" + id_clifor.ToString() + "';");
                                }
                                else
                                {
                                    // Without a customer, the margin is recomputed from the new
                                    // price against the regime's cost and truncated to 2 decimals;
                                    // a zero cost keeps the row's margin.
                                    decimal margem = 0;
                                    if (SharedVariables.apps.CRT == (int)ClassEnum.CRT.Simples_Nacional || SharedVariables.apps.CRT == (int)ClassEnum.CRT.Simples_Nacional_MEI)
                                    {
                                        if (produto.custo_com_imp > 0)
                                            margem = Aux.Truncar((produto.novo_vlr_venda_cliente * 100) / produto.custo_com_imp, 2) - 100;
                                        else
                                            margem = produto.margem;
                                    }
                                    else
                                    {
                                        if (produto.custo_sem_imp > 0)
                                            margem = Aux.Truncar((produto.novo_vlr_venda_cliente * 100) / produto.custo_sem_imp, 2) - 100;
                                        else
                                            margem = produto.margem;
                                    }
                                    
                                    // margem_venda is stored as a fraction: a margin of 25 is
                                    // written as margem/100 = 0.25.
                                    await Update.ExcSql(SharedVariables.apps.StrConn, "update produto_cad set valor_venda ='" + Aux.ConverterDecimalString(produto.novo_vlr_venda_cliente) + "', margem_venda='" + Aux.ReplaceVirgula((margem / 100).ToString()) + "' where id_prod='" + produto.id_prod.ToString() + "';");
                                }

                                // Every saved row also gets a history row with its previous
                                // vlr_venda_cliente and the new price, using id_clifor as it
                                // stands (-1 or 0 for the company).
                                await Update.ExcSql(SharedVariables.apps.StrConn, "insert into hist_preco_venda_cliente (id_prod, id_clifor, valor_anterior, valor_atual, usuario) values ('" + produto.id_prod.ToString() + "','" + id_clifor.ToString() + "','" + Aux.ConverterDecimalString(produto.vlr_venda_cliente) + "','" + Aux.ConverterDecimalString(produto.novo_vlr_venda_cliente) + "','" + SharedVariables.apps.id_user.ToString() + "');");
                            }


                        }
                        else if (ReajusteOuMargem.Equals("M"))
                        {
                            // Same destinations as mode "R", but the margin written to produto_cad
                            // is the staged one rather than a recomputed one.
                            foreach (classProdutoDoCliente produto in sProd.ListProdutoDoCliente.Where(x => x.alterar == true).ToList())
                            {
                                
                                if (id_clifor > 0)
                                {
                                    await Update.ExcSql(SharedVariables.apps.StrConn, "update produto_cliente set vlr_venda_cliente ='" + Aux.ConverterDecimalString(produto.novo_vlr_venda_cliente) + "', alterado_por='" + SharedVariables.apps.id_user.ToString() + "' where id_prod='" + produto.id_prod.ToString() + "' and id_clifor ='" + id_clifor.ToString() + "';");
                                }
                                else
                                {
                                    if (SharedVariables.apps.CRT == (int)ClassEnum.CRT.Simples_Nacional || SharedVariables.apps.CRT == (int)ClassEnum.CRT.Simples_Nacional_MEI)
                                        await Update.ExcSql(SharedVariables.apps.StrConn, "update produto_cad set valor_venda ='" + Aux.ConverterDecimalString(produto.novo_vlr_venda_cliente) + "' , margem_venda='" + Aux.ReplaceVirgula((produto.margem/100).ToString()) + "' where id_prod='" + produto.id_prod.ToString() + "';");
                                    else
                                        await Update.ExcSql(SharedVariables.apps.StrConn, "update produto_cad set valor_venda ='" + Aux.ConverterDecimalString(produto.novo_vlr_venda_cliente) + "', margem_venda='" + Aux.ReplaceVirgula((produto.margem / 100).ToString()) + "' where id_prod='" + produto.id_prod.ToString() + "';");
                                }
                                await Update.ExcSql(SharedVariables.apps.StrConn, "insert into hist_preco_venda_cliente (id_prod, id_clifor, valor_anterior, valor_atual, usuario) values ('" + produto.id_prod.ToString() + "','" + id_clifor.ToString() + "','" + Aux.ConverterDecimalString(produto.vlr_venda_cliente) + "','" + Aux.ConverterDecimalString(produto.novo_vlr_venda_cliente) + "','" + SharedVariables.apps.id_user.ToString() + "');");
                            }
                        }

                        else if (ReajusteOuMargem.Equals("Excel"))
                        {
                            // Rows flagged by the import are saved to produto_cliente or
                            // produto_cad with the margin that AddArquivo computed, plus a history
                            // row.
                            foreach (classProdutoDoCliente produto in sProd.ListProdutoDoCliente.Where(x => x.alterar == true).ToList())
                            {
                                if (id_clifor > 0)
                                    await Update.ExcSql(SharedVariables.apps.StrConn, "update produto_cliente set vlr_venda_cliente ='" + Aux.ConverterDecimalString(produto.novo_vlr_venda_cliente) + "', alterado_por='" + SharedVariables.apps.id_user.ToString() + "' where id_prod='" + produto.id_prod.ToString() + "' and id_clifor ='" + id_clifor.ToString() + "';");
                                else
                                    await Update.ExcSql(SharedVariables.apps.StrConn, "update produto_cad set valor_venda ='" + Aux.ConverterDecimalString(produto.novo_vlr_venda_cliente) + "' , margem_venda='" + Aux.ConverterDecimalString(produto.margem / 100) + "' where id_prod='" + produto.id_prod.ToString() + "';");
                                await Update.ExcSql(SharedVariables.apps.StrConn, "insert into hist_preco_venda_cliente (id_prod, id_clifor, valor_anterior, valor_atual, usuario) values ('" + produto.id_prod.ToString() + "','" + id_clifor.ToString() + "','" + Aux.ConverterDecimalString(produto.vlr_venda_cliente) + "','" + Aux.ConverterDecimalString(produto.novo_vlr_venda_cliente) + "','" + SharedVariables.apps.id_user.ToString() + "');");
                            }
                        }

                        CarregaProgresBar.Visibility = Visibility.Hidden;
                        AlteracaoAndamento = false;
                        // Finds the proposed-price column by its header text to hide it before
                        // reloading.
                        index = GridProduto.Columns.IndexOf(GridProduto.Columns.FirstOrDefault(c => c.Header.Equals("Novo Valor Venda")));
                        GridProduto.Columns[index].Visibility = Visibility.Hidden;
                        GridProduto.ItemsSource = await sProd.ListaProdutoDoCliente(SharedVariables.apps.StrConn, id_clifor, id_grupo);
                        MessageBox.Show("O Reajuste foi aplicado!", "SSL Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        imgOk.Tag = "D";
                        imgCancelar.Tag = "CD";

                        break;
                    // Declining hides the column and disarms save and cancel; the staged values
                    // and flags stay on the rows.
                    case MessageBoxResult.No:
                        // Escondendo coluna do grid
                        global::ViewModel.Util.EsconderColuna(GridProduto, "Novo Valor Venda");
                        imgOk.Tag = "D";
                        imgCancelar.Tag = "CD";
                        break;
                }
            }
            CarregaProgresBar.Visibility = Visibility.Hidden;
        }

        private void btnAjuda_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Works only while cancel is armed ("CA"). It zeroes every row's proposed price and hides
        /// the column; the alterar flags are left as they are.
        /// </summary>
        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            if (imgCancelar.Tag.Equals("CA"))
            {
                imgOk.Tag = "D";
                imgCancelar.Tag = "CD";
                ValorDoReajuste = 0;
                AlteracaoAndamento = false;
                // Escondendo coluna do grid
                global::ViewModel.Util.EsconderColuna(GridProduto, "Novo Valor Venda");

                foreach (classProdutoDoCliente produto in sProd.ListProdutoDoCliente)
                {
                    produto.novo_vlr_venda_cliente = 0;
                }
            }
        }

        /// <summary>
        /// Disarms any staged change and reloads the groups and the products with the current
        /// customer and group.
        /// </summary>
        private async void btnAtualizar_Click(object sender, RoutedEventArgs e)
        {
            imgOk.Tag = "D";
            imgCancelar.Tag = "CD";
            AlteracaoAndamento = false;
            // Escondendo coluna do grid
            global::ViewModel.Util.EsconderColuna(GridProduto, "Novo Valor Venda");
            BuscaGrupo();
            GridProduto.ItemsSource = await sProd.ListaProdutoDoCliente(SharedVariables.apps.StrConn, id_clifor, id_grupo);
        }

        private void btnImprimir_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Toggles the calculator popup of the percentage field.
        /// </summary>
        private void btnCalucQtdSucata_Click(object sender, RoutedEventArgs e)
        {
            if (edtQtdReajuste.IsOpen)
                edtQtdReajuste.IsOpen = false;
            else
                edtQtdReajuste.IsOpen = true;
        }

        /// <summary>
        /// Recalculates the cost of the selected row, then reads both costs back into the row and
        /// refreshes the grid without reloading the list.
        /// </summary>
        private async void mnReCalCustoItem_Click(object sender, RoutedEventArgs e)
        {
            classProdutoDoCliente item = GridProduto.SelectedItem as classProdutoDoCliente;

            if (item == null) return;

            decimal CustoComImposto = 0, CustoSemImposto = 0;
            if (!item.contem_estrutura)
                await sProd.AtualizaCusto(SharedVariables.apps.StrConn, item.id_prod);
            else
                Custo.SomaCusto1(SharedVariables.apps.StrConn, item.id_prod);

            sCusto.BuscaCustoProduto(item.id_prod, out CustoComImposto, out CustoSemImposto);
            item.custo_com_imp = CustoComImposto;
            item.custo_sem_imp = CustoSemImposto;

            GridProduto.Items.Refresh();

        }

        /// <summary>
        /// Needs a selected row, but recalculates every flagged row: products without a structure
        /// first, then those with one, and then reloads the list.
        /// </summary>
        private async void mnReCalcCustoTodos_Click(object sender, RoutedEventArgs e)
        {
            classProdutoDoCliente item = GridProduto.SelectedItem as classProdutoDoCliente;

            if (item == null) return;

            CarregaProgresBar.Visibility = Visibility.Visible;

            var result = MessageBox.Show("Deseja recalcular o Custo de todos os produtos desse cliente?", "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
            switch (result)
            {
                case MessageBoxResult.Yes:
                    foreach (classProdutoDoCliente produto in sProd.ListProdutoDoCliente.Where(x => x.contem_estrutura==false && x.alterar==true).ToList())
                    {
                        await sProd.AtualizaCusto(SharedVariables.apps.StrConn, produto.id_prod);
                    }

                    foreach (classProdutoDoCliente produto in sProd.ListProdutoDoCliente.Where(x => x.contem_estrutura == true && x.alterar == true).ToList())
                    {
                        Custo.SomaCusto1(SharedVariables.apps.StrConn, produto.id_prod);
                    }

                    GridProduto.ItemsSource = await sProd.ListaProdutoDoCliente(SharedVariables.apps.StrConn, id_clifor, id_grupo);
                    break;
                case MessageBoxResult.No:
                    break;
            }

            CarregaProgresBar.Visibility = Visibility.Hidden;

        }

        private void GridProduto_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
          
            // A double click opens the per-row adjustment panel for the selected row.
            Reajustar();
        }

        /// <summary>
        /// Opens the price history for the selected product and current id_clifor; the dialog
        /// result is not used.
        /// </summary>
        private void Historico_Click(object sender, RoutedEventArgs e)
        {
            classProdutoDoCliente item = GridProduto.SelectedItem as classProdutoDoCliente;

            if (item == null) return;

            var HistoricoPreco = new HistoricoPrecoVenda(item.codigo, item.id_prod, id_clifor) { Owner = this.Owner };

            if (HistoricoPreco.ShowDialog() == true)
            {
                
            }
        }

        /// <summary>
        /// Toggles a row's alterar flag when the click lands on an Image with a Tag inside a grid
        /// cell; all other clicks return early.
        /// </summary>
        private void GridProduto_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            bool click = false ;
            DependencyObject src = (DependencyObject)e.OriginalSource;

            
            try
            {
                Image oImg = src as Image;
                if (oImg == null) return;
                if (oImg.Tag != null)
                    click = true;

            }
            catch(Exception)
            {
                return;
            }

            // Walks up the visual tree from the hit element to its cell or column header; clicks
            // on a header change nothing.
            while ((src != null) && (!(src is DataGridCell) && !(src is DataGridColumnHeader)))
            {
                src = System.Windows.Media.VisualTreeHelper.GetParent(src);
            }
            if (src == null) return;
            if (src is DataGridCell && click)
            {
                DataGridCell dgc = src as DataGridCell;
                classProdutoDoCliente item = dgc.DataContext as classProdutoDoCliente;
                if (item.alterar == true)
                {
                    item.alterar = false;
                }
                else
                {
                    item.alterar = true;
                }
                GridProduto.Items.Refresh();
               
                

            }
        }

        /// <summary>
        /// Remembers the chosen group for later reloads and reloads the products of the current
        /// customer.
        /// </summary>
        private async void cbxGrupoProd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            classGrupoProd item = cbxGrupoProd.SelectedItem as classGrupoProd;
            if (item == null) return;
           
            id_grupo = item.id_grupo;
            GridProduto.ItemsSource = await sProd.ListaProdutoDoCliente(SharedVariables.apps.StrConn, id_clifor, item.id_grupo);
        }

        /// <summary>
        /// With a customer chosen, a product sold to them but not registered for them
        /// (venda_sem_cad) cannot be adjusted. The company listing (-1) and no customer (0) always
        /// go on to Reajustar.
        /// </summary>
        private void mnReajusteItem_Click(object sender, RoutedEventArgs e)
        {
            classProdutoDoCliente item = GridProduto.SelectedItem as classProdutoDoCliente;
            if (item == null) return;
            if (id_clifor > 0 && item.venda_sem_cad)
                MessageBox.Show("Esse produto é vendido para o cliente, porem ele não esta cadastrado para o clinte. Sendo assim não é possível aplicar um valor de reajuste para o clinte ja que ele não esta cadastrado para o cliente.", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            else
            {
                Reajustar();
            }
        }

        /// <summary>
        /// Opens the side panel for the selected row and flags that row for saving.
        /// </summary>
        private void Reajustar()
        {
            classProdutoDoCliente item = GridProduto.SelectedItem as classProdutoDoCliente;
            if (item == null) return;
            // While the proposed-price column is hidden, the edit counts as mode "M".
            if(coolNovoVlr.Visibility != Visibility.Visible)
                ReajusteOuMargem = "M";

            txtDescProd.Text = item.codigo + " - " + item.descricao;
            if (SharedVariables.apps.CRT == (int)ClassEnum.CRT.Simples_Nacional || SharedVariables.apps.CRT == (int)ClassEnum.CRT.Simples_Nacional_MEI)
                edtValorCusto.Text = "R$ " + item.custo_com_imp.ToString();
            else
                edtValorCusto.Text = "R$ " + item.custo_sem_imp.ToString();
            // The panel edits the margin as a fraction: a margin of 25 is shown as 0.25.
            edtPrcReajuste.Value = item.margem/100;

            // An already staged price is preferred over the current customer price.
            if(item.novo_vlr_venda_cliente>0)
                edtVlrVenda.Value = item.novo_vlr_venda_cliente;
            else
                edtVlrVenda.Value = item.vlr_venda_cliente;

            GridReajusteItem.Visibility = Visibility.Visible;

            // Mostrando coluna do grid
            global::ViewModel.Util.MostrarColuna(GridProduto, "Novo Valor Venda");

            

           

            // The first edit clears every flag, so only rows edited in this round are saved; later
            // edits in the same round keep the earlier rows flagged.
            if(!AlteracaoAndamento)
            {
                foreach (classProdutoDoCliente produto in sProd.ListProdutoDoCliente)
                {
                    produto.alterar = false;
                }
            }

            // Arms save and cancel and sets the refresh button's tag to "D" until the panel is
            // closed.
            imgOk.Tag = "A";
            imgCancelar.Tag = "CA";
            imgAtualizar.Tag = "D";
            item.alterar = true;

            AlteracaoAndamento = true;
            GridProduto.Items.Refresh();
        }

        private void btnCalcPercReajuste_Click(object sender, RoutedEventArgs e)
        {
            edtPrcReajuste.IsOpen = true;
        }

        private void btnCalcVlrVenda_Click(object sender, RoutedEventArgs e)
        {
            edtVlrVenda.IsOpen = true;
        }

        /// <summary>
        /// Tab or Enter is marked handled so focus does not move on its own. The price is
        /// recomputed from the percentage and focus moves to the price field.
        /// </summary>
        private void edtPrcReajuste_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Tab || e.Key == Key.Return || e.Key == Key.Return)
            {
                e.Handled = true;
                CalculaValorVendaItem();
                edtVlrVenda.Focus();
            }
        }

        private void edtVlrVenda_KeyDown(object sender, KeyEventArgs e)
        {
            // A zero cost is skipped because CalculaValorMargemItem divides by the cost.
            if (Aux.ConverterParaDecimal(edtValorCusto.Text) == 0) return;

            if (e.Key == Key.Return || e.Key == Key.Return)
            {
                e.Handled = true;
                CalculaValorMargemItem();
            }
        }

        /// <summary>
        /// The cost is parsed from the "R$ " text. A cost of 40 with 0.25 gives a price of 40 +
        /// 40*0.25 = 50.
        /// </summary>
        private void CalculaValorVendaItem()
        {
            decimal ValorCusto = Aux.ConverterParaDecimal(edtValorCusto.Text);
            edtVlrVenda.Value = ValorCusto + (ValorCusto * edtPrcReajuste.Value);
        }

        /// <summary>
        /// Reverses CalculaValorVendaItem: a price of 50 over a cost of 40 gives
        /// ((5000/40)-100)/100 = (125-100)/100 = 0.25.
        /// </summary>
        private void CalculaValorMargemItem()
        {
            int divide = 100;
            edtPrcReajuste.Value = (((edtVlrVenda.Value * divide) / Aux.ConverterParaDecimal(edtValorCusto.Text)) - divide) / divide;
        }

        /// <summary>
        /// In mode "M" an open edit is dropped: this row is unflagged and save is disarmed. The
        /// in-progress state always ends, so the next edit starts a new round.
        /// </summary>
        private void btnCancelReajusteItem_Click(object sender, RoutedEventArgs e)
        {
            classProdutoDoCliente item = GridProduto.SelectedItem as classProdutoDoCliente;
            if (item == null) return;
            if (AlteracaoAndamento && ReajusteOuMargem.Equals("M"))
            {
                item.alterar = false;
                imgOk.Tag = "D";
                imgCancelar.Tag = "CD";
            }
               
            imgAtualizar.Tag = "A";
            AlteracaoAndamento = false;
            GridProduto.Items.Refresh();
            GridReajusteItem.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Writes the panel back to the row, turning the fraction into a percentage (0.25 becomes
        /// 25). AlteracaoAndamento stays true, so the next row joins the same round.
        /// </summary>
        private void btnOKReajusteItem_Click(object sender, RoutedEventArgs e)
        {
            classProdutoDoCliente item = GridProduto.SelectedItem as classProdutoDoCliente;
            if (item == null) return;
            item.margem = edtPrcReajuste.Value.Value * 100;
            item.novo_vlr_venda_cliente = edtVlrVenda.Value.Value;
            imgAtualizar.Tag = "A";
            GridProduto.Items.Refresh();
            GridReajusteItem.Visibility = Visibility.Hidden;
        }

        #region Importar Excel

        /// <summary>
        /// Explains the required Código and Preço columns, then lets the user pick a workbook.
        /// </summary>
        private void btnImportar_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("O Arquivo de importação deve ter apenas 2 colunas identificada, sendo uma coluna com a descrição Código e outra com a descrição Preço. O arquivo de Excel deve estar no formato .xlsx", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);

            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.Filter = "Arquivos (*.xlsx;)|*.xlsx;|All files (*.*)|*.*";
            if (dialog.ShowDialog() == true)
            {
                AddArquivo(dialog.FileName);
            }
            
        }

        /// <summary>
        /// Reloads all groups, reads the first worksheet of the .xlsx file, finds its code and
        /// price columns, and stages the sheet price on every product whose code matches.
        /// </summary>
        private async void AddArquivo(string path)
        {
            string Extensao = System.IO.Path.GetExtension(path);
            // The handler is detached so that setting the text does not reload a second time. The
            // explicit reload below uses all groups so that any row in the sheet can find its
            // product.
            cbxGrupoProd.SelectionChanged -= cbxGrupoProd_SelectionChanged;
            cbxGrupoProd.Text = "TODOS OS GRUPOS";
            cbxGrupoProd.SelectionChanged += cbxGrupoProd_SelectionChanged;
            id_grupo = -1000;
            GridProduto.ItemsSource = await sProd.ListaProdutoDoCliente(SharedVariables.apps.StrConn, id_clifor, id_grupo);

            // The extension is checked only after the list has been reloaded.
            if (!Extensao.Contains("xlsx"))
            {
                MessageBox.Show("Este arquivo não é um arquivo de Excel válido. Utilize apenas arquivos com extensão .xlsx", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            try
            {
                // HDR=YES makes the sheet's first row the column names that the header search
                // below reads.
                string CONN = @"Provider = Microsoft.ACE.OLEDB.12.0; Data Source = " + path + "; Extended Properties ='Excel 12.0 Xml; HDR = YES';";
                using (OleDbConnection conn = new OleDbConnection(CONN))
                {
                    conn.Open();
                    ds = conn.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, null);
                    if (ds == null) return;

                    string NomeTabelaExcel = "";
                    // The provider lists worksheets with a "$" in their names; the first such
                    // entry is the sheet that gets read.
                    foreach (DataRow row in ds.Rows)
                    {
                        if (row["TABLE_NAME"].ToString().Contains("$"))
                        {
                            NomeTabelaExcel = row["TABLE_NAME"].ToString();
                            break;
                        }
                    }

                    // A workbook without such a sheet ends the import silently.
                    if (string.IsNullOrEmpty(NomeTabelaExcel)) return;

                    OleDbDataAdapter oleDbAdapter = new OleDbDataAdapter("select * from[" + NomeTabelaExcel + "]", conn);
                    ds = new DataTable();
                    oleDbAdapter.Fill(ds);
                    conn.Close();

                    // g is the running column index; ColunaCodigo and ColunaPreco keep the index
                    // of the last matching column, and QtdePossiveisDescrColunaPreco counts
                    // matches of both kinds.
                    int g = 0, ColunaCodigo = 0 , ColunaPreco = 0, QtdePossiveisDescrColunaPreco = 0;
                    ListColunas = new ObservableCollection<ClassNomeColunasExcel>();
                    List<string> ColunasCodigo = new List<string>();
                    List<string> ColunasPreco = new List<string>();

                    foreach (var item in ds.Columns.Cast<DataColumn>())
                    {
                        // Spaces become underscores before matching, so "Código Produto" becomes
                        // "Código_Produto", which still contains CÓDIGO.
                        var header = item.ToString().Replace(" ","_");
                        if ((header.ToUpper().Trim().Contains("CODIGO")) || (header.ToUpper().Trim().Contains("CÓDIGO")))
                        {
                            ColunaCodigo = g;
                            ColunasCodigo.Add(header);
                            QtdePossiveisDescrColunaPreco++;
                        }
                        if ((header.ToUpper().Trim().Contains("PREÇO")) || (header.ToUpper().Trim().Contains("PRECO")))
                        {
                            ColunaPreco = g;
                            ColunasPreco.Add(header);
                            QtdePossiveisDescrColunaPreco++;
                        }
                        g++;
                    }

                    string Conflito = "";
                    // More than two matches reports whichever kind repeats, fewer than two reports
                    // the missing kind, and exactly two goes on to the import.
                    if (QtdePossiveisDescrColunaPreco > 2)
                    {
                        if (ColunasCodigo.Count > 1)
                        {
                            foreach (string coluna in ColunasCodigo)
                                Conflito = Conflito + coluna + "\r\n";
                            MessageBox.Show("Só deve existir uma coluna com a descrição Código exclua a coluna que não é nessesária antes de continuar!\r\n\r\nConflito:\r\n\r\n" + Conflito, "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            return;
                        }
                        if (ColunasPreco.Count > 1)
                        {
                            foreach (string coluna in ColunasPreco)
                                Conflito = Conflito + coluna + "\r\n";
                            MessageBox.Show("Só deve existir uma coluna com a descrição Preço exclua a coluna que não é nessesária antes de continuar!\r\n\r\nConflito:\r\n\r\n" + Conflito, "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            return;
                        }
                    }
                    else if (QtdePossiveisDescrColunaPreco < 2)
                    {
                        if (ColunasCodigo.Count == 0)
                        {
                            MessageBox.Show("A coluna Código não foi encontrada." + Conflito, "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            return;
                        }
                        if (ColunasPreco.Count == 0)
                        {
                            MessageBox.Show("A coluna Preço não foi encontrada." + Conflito, "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            return;
                        }
                    }

                    global::ViewModel.Util.MostrarColuna(GridProduto, "Novo Valor Venda");

                    // Earlier staged prices and flags are cleared so that only rows found in the
                    // sheet get saved.
                    foreach (classProdutoDoCliente produto in sProd.ListProdutoDoCliente)
                    {
                        produto.novo_vlr_venda_cliente = 0;
                        produto.alterar = false;
                    }

                    LinhasArquivo = ds.DefaultView.Table.Rows;

                    foreach (DataRow row in ds.DefaultView.Table.Rows)
                    {
                        // The code cell is compared as exact text with each product's codigo, and
                        // every product that matches takes the sheet price parsed into id.
                        string codprod = row[ColunaCodigo].ToString();
                        decimal id = 0;
                        id = Aux.ConverterParaDecimal(row[ColunaPreco].ToString());

                        foreach (classProdutoDoCliente item in sProd.ListProdutoDoCliente.Where(x => x.codigo.Equals(codprod)))
                        {
                            decimal CustoItem = 0;
                            CustoItem = 0;

                            // The cost follows the regime; a price of 60 over a cost of 48 gives a
                            // margin of 6000/48-100 = 25, with no truncation.
                            if (SharedVariables.apps.CRT == (int)ClassEnum.CRT.Simples_Nacional || SharedVariables.apps.CRT == (int)ClassEnum.CRT.Simples_Nacional_MEI)
                            {
                                CustoItem = item.custo_com_imp;
                            }
                            else
                            {
                                CustoItem = item.custo_sem_imp;
                            }

                            // In percent, as the loaded margin; a zero cost keeps the loaded one.
                            if (CustoItem != 0)
                                item.margem = (id * 100/CustoItem) -100;

                            item.novo_vlr_venda_cliente = id;
                            item.alterar = true;

                        }
                    }
                    // Arms save and cancel for the staged import.
                    imgOk.Tag = "A";
                    imgCancelar.Tag = "CA";
                    // In Excel mode the save updates the selected customer's prices, or
                    // produto_cad when no customer is selected, as the other save paths do.
                    ReajusteOuMargem = "Excel";
                    GridProduto.Items.Refresh();
                }
            }
            catch (Exception ex)
            {
                // Errors are only written to the console; the user sees no message.
                Console.WriteLine("Erro ao acessar os dados:" + ex.Message);
            }
            finally
            {
            }

        }

        #endregion

        /// <summary>
        /// Rounds each flagged row's proposed price to 2 decimals. Math.Round on a decimal rounds
        /// half to even, so 10.125 becomes 10.12 and 10.135 becomes 10.14.
        /// </summary>
        private void mnAredondar_Click(object sender, RoutedEventArgs e)
        {

           foreach (classProdutoDoCliente produto in sProd.ListProdutoDoCliente.Where(x => x.alterar == true).ToList())
            {
                produto.novo_vlr_venda_cliente = Math.Round(produto.novo_vlr_venda_cliente, 2);
            }
              
            GridProduto.Items.Refresh();
        }
    }
}
