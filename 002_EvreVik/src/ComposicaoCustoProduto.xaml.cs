/*
 * Lets the user choose a parent product, loads its component structure into GridEstrutura and
 * keeps the cost, sale price and margin fields consistent with that structure. A product arrives
 * from the Tabela_Produto picker (read back from app.Produto), by id through
 * AbriEstruturaPorOutraTela, or by code for the product register. Each path sets Id_PaiPrincipal
 * before reloading ListEstrutura, because every query and update uses it as id_pai. Structure
 * edits go to the database and then into RecalculaCustos, which sums component costs and derives
 * price or margin by the checked mode. The Tag strings on the button images act as enable flags
 * that the click handlers test before doing anything.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ViewModel;
using EvreVik.Selects;
using EvreVik.classWebServiceRestFull;
using System.Collections.ObjectModel;
using Npgsql;


namespace EvreVik
{
    /// <summary>
    /// Interaction logic for ComposicaoCustoProduto.xaml
    /// </summary>
    public partial class ComposicaoCustoProduto : Window
    {
        /// <summary>
        /// Reads the decimal-place setting first, because the quantity format and every later
        /// currency or number format string is built from CasasDecimais.
        /// </summary>
        public ComposicaoCustoProduto()
        {
            InitializeComponent();
            CasasDecimais = SharedVariables.apps.CasasDecimal;

            // With two decimal places this builds "N2", so a quantity of 1.5 is shown with two
            // decimals.
            edtQtdProd.FormatString = "N" + CasasDecimais.ToString();

            // The quantity editor stays hidden until an add or edit opens it.
            GridEditarQtd.Visibility = Visibility.Hidden;

        }

        /// <summary>
        /// Rows of the current parent's structure. Each reload replaces the whole collection and
        /// rebinds the grid; IncluirItemEstrutura appends to it instead. It is null until the first
        /// load, which RecalculaCustos checks for.
        /// </summary>
        ObservableCollection<classEstrutura> ListEstrutura
        {
            get;
            set;
        }

        App app = Application.Current as App;
        ClassUpdate Update = new ClassUpdate();
        SelectProduto sProduto = new SelectProduto();
        SelectEstruturas sN1 = new SelectEstruturas();
        classAuxiliarTelas Aux = new classAuxiliarTelas();
        
        classWebEstruturas wEstru = new classWebEstruturas();
        /// <summary>
        /// Id of the product whose structure is shown; 0 until a product is loaded.
        /// </summary>
        int Id_PaiPrincipal = 0;
        /// <summary>
        /// Id of the component last inserted, used to find and select its new row.
        /// </summary>
        int IdFilho = 0;
        /// <summary>
        /// Digits used in all the "C" and "N" format strings in this window.
        /// </summary>
        int CasasDecimais = 0;
        

        /// <summary>
        /// Opens the picker in "E" mode with its structure menu hidden, and loads the first product
        /// it returns.
        /// </summary>
        private async void btnPesquisar_Click(object sender, RoutedEventArgs e)
        {
            Tabela_Produto TabelaDeProduto = new Tabela_Produto
            {

                Owner = this.Owner

            };
            TabelaDeProduto.Width = 800;
            TabelaDeProduto.Height = 400;
            TabelaDeProduto.btnOk.Visibility = Visibility.Visible;
            TabelaDeProduto.ResizeMode = ResizeMode.NoResize;
            TabelaDeProduto.DefineTipoTelaChamada("ESTRUTURA");
            TabelaDeProduto.mnEstruProd.Visibility = Visibility.Hidden;
            TabelaDeProduto.BuscaApenasMateriaPrima("E");
            if (TabelaDeProduto.ShowDialog() == true)
            {
                foreach (var drv in app.Produto)
                {

                    edtCodigo.Text = drv.codigo;
                    edtDesc.Text = drv.descricao;
                    Id_PaiPrincipal = drv.id_prod;
                    // With CasasDecimais 2 the format becomes "{0:C2}". The stored margem_venda is
                    // a fraction shown as a percentage, so 0.35 is displayed as 35.00.
                    edtCusto.Text = String.Format("{0:C" + CasasDecimais.ToString()+ "}", drv.custo_com_imp);
                    edtVlrVenda.Text = String.Format("{0:C" + CasasDecimais.ToString() + "}", drv.valor_venda);
                    edtMargeDesejada.Text = String.Format("{0:N" + CasasDecimais.ToString() + "}", (drv.margem_venda * 100));
                    break;
                }
                // Tag "A" lets the add and save handlers run now that a parent is loaded.
                imgAdd.Tag = "A";
                imgOk.Tag = "A";
            }

            // This reload runs whether or not the dialog was confirmed, so a cancel refreshes the
            // structure of the current Id_PaiPrincipal.
            ListEstrutura = await sN1.ListaEstrutura(SharedVariables.apps.StrConn, Id_PaiPrincipal.ToString(), "IDs");
            GridEstrutura.ItemsSource = ListEstrutura;
            
            // Applies the read-only state of the chosen mode and recalculates the fields from the
            // new rows.
            VerificaModalidadeCalculo();
        }

        /// <summary>
        /// Loads the parent the same way as the picker path, but by id and without a dialog. If the
        /// lookup finds no product, the fields and Id_PaiPrincipal keep their previous values. It
        /// returns true once the load finishes.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> AbriEstruturaPorOutraTela(int id_prod)
        {
            await sProduto.ListaProduto(SharedVariables.apps.StrConn, id_prod.ToString(), "ID",0, false);
            foreach (var drv in sProduto.ListProduto)
            {
                edtCodigo.Text = drv.codigo;
                edtDesc.Text = drv.descricao;
                Id_PaiPrincipal = drv.id_prod;
                edtCusto.Text = String.Format("{0:C" + CasasDecimais.ToString() + "}", drv.custo_com_imp);
                edtVlrVenda.Text = String.Format("{0:C" + CasasDecimais.ToString() + "}", drv.valor_venda);
                edtMargeDesejada.Text = String.Format("{0:N" + CasasDecimais.ToString() + "}", (drv.margem_venda * 100));
                break;
            }
            imgAdd.Tag = "A";
            imgOk.Tag = "A";

            ListEstrutura = await sN1.ListaEstrutura(SharedVariables.apps.StrConn, Id_PaiPrincipal.ToString(), "IDs");
            GridEstrutura.ItemsSource = ListEstrutura;
            
            VerificaModalidadeCalculo();
            return true;
        }


        private async void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            int Incr = 1;
            // Tag "D" marks the add button as disabled.
            if (imgAdd.Tag.Equals("D"))
                return;

            // On success the new row is selected, so the quantity editor opened here edits that
            // row; it starts at 1, the quantity just inserted.
            var Resultado =  await IncluirItemEstrutura();
            if (Resultado)
            {
                GridEditarQtd.Visibility = Visibility.Visible;
                edtQtdProd.Value = Incr;
             
            }
        }

        /// <summary>
        /// Opens the quantity editor with the selected row's current quantity.
        /// </summary>
        private void btnEditar_Click(object sender, RoutedEventArgs e)
        {
            if (imgEditar.Tag.Equals("D"))
                return;

            var i = GridEstrutura.SelectedItem as classEstrutura;
            if (i == null)
                return;

            GridEditarQtd.Visibility = Visibility.Visible;
            edtQtdProd.Value = i.qtd;
        }

        private async void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // Only an empty margin field is rejected here.
            if (edtMargeDesejada.Text.Trim().Equals(""))
            {
                MessageBox.Show("A Margem de Lucro não pode ser Zero!", "PRIRORA - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            // The margin is divided by 100 to store a fraction, so "35" is saved as 0.35.
            // ReplaceVirgula is applied to both decimal strings before they go into the SQL text.
            string UPDATE = "update produto_cad set valor_venda = '" + Aux.ReplaceVirgula(Aux.ConverterParaDecimal(edtVlrVenda.Text).ToString()) + "', margem_venda='" + Aux.ReplaceVirgula((Aux.ConverterParaDecimal(edtMargeDesejada.Text) / 100).ToString()) + "' where id_prod ='" + Id_PaiPrincipal.ToString() + "'";
            if (await Update.ExcSql(SharedVariables.apps.StrConn, UPDATE))
            {
                // After a successful save, Tag "D" blocks further saves until an add or a load
                // sets it back to "A".
                imgOk.Tag = "D";
            }

        }

        /// <summary>
        /// Acts only when imgCancelar.Tag is "EA", which a row selection sets. The delete is keyed
        /// by the selected row's id_prod and id_pai.
        /// </summary>
        private async void btnExcluirCancelar_Click(object sender, RoutedEventArgs e)
        {
            var i = GridEstrutura.SelectedItem as classEstrutura;
            if (i == null)
                return;

            //Excluir o Item da Estrutura
            if (imgCancelar.Tag.Equals("EA"))
            {
                var result = MessageBox.Show("Deseja realmente excluir esse produto?", "PRIRORA - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
                switch (result)
                {
                    case MessageBoxResult.No:
                        return;

                    case MessageBoxResult.Yes:
                        bool Result = await Update.ExcSql(SharedVariables.apps.StrConn, "delete from produto_estrutura where id_prod ='" + i.id_prod.ToString() + "' and id_pai='" + i.id_pai.ToString() + "'");
                        if (Result)
                        {
                            ListEstrutura = await sN1.ListaEstrutura(SharedVariables.apps.StrConn, Id_PaiPrincipal.ToString(), "IDs");
                            GridEstrutura.ItemsSource = ListEstrutura;

                            // With no rows left there is nothing to edit or delete and no cost to
                            // save, so those buttons are flagged off.
                            if (ListEstrutura == null || ListEstrutura.Count == 0)
                            {
                                imgEditar.Tag = "D";
                                imgCancelar.Tag = "ED";
                                imgOk.Tag = "D";
                            }

                            RecalculaCustos();
                        }

                        break;
                }

            }


        }

        /// <summary>
        /// Reloads the rows from the database and recomputes the totals.
        /// </summary>
        private async void btnAtualizar_Click(object sender, RoutedEventArgs e)
        {
            ListEstrutura = await sN1.ListaEstrutura(SharedVariables.apps.StrConn, Id_PaiPrincipal.ToString(), "IDs");
       
            GridEstrutura.ItemsSource = ListEstrutura;

            RecalculaCustos();
        }

        private void GridEstrutura_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Passes the wheel event to the mouse helper together with the grid.
            mouse.PreviewMouseWheel(GridEstrutura, e);
        }

        /// <summary>
        /// Saves the quantity of the selected row, keyed by Id_PaiPrincipal and that row's id_prod.
        /// A missing value and a value of zero or less are rejected before any SQL runs.
        /// </summary>
        private async void btnOKQtdProd_Click(object sender, RoutedEventArgs e)
        {
            var i = GridEstrutura.SelectedItem as classEstrutura;
            if (i == null)
                return;

            if (edtQtdProd.Value == null)
            {

                MessageBox.Show("Você precisa informar alguma quantidade!", "PRIRORA - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            else if (edtQtdProd.Value <= 0)
            {
                MessageBox.Show("A Quantidade precisa ser maior que zero!", "PRIRORA - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            var qtd = Aux.ReplaceVirgula(edtQtdProd.Value.ToString());

            string UPDATE = "update produto_estrutura set qtd = '" + qtd + "' where id_pai ='" + Id_PaiPrincipal.ToString() + "' and id_prod ='" + i.id_prod.ToString() + "'";
            if (await Update.ExcSql(SharedVariables.apps.StrConn, UPDATE))
            {
                // The row in memory changes only if the update succeeded. The recalculation below
                // runs either way, using whatever quantities the rows hold.
                i.qtd = edtQtdProd.Value.Value;
           
            }
           RecalculaCustos();

           // Redraws the rows so the changed qtd shows in the grid.
           GridEstrutura.Items.Refresh();

           imgEditar.Tag = "A";
            

           GridEditarQtd.Visibility= Visibility.Hidden;
   
        }

        /// <summary>
        /// Hides the editor and resets its value without saving anything.
        /// </summary>
        private void btnCancelQtdprod_Click(object sender, RoutedEventArgs e)
        {
            GridEditarQtd.Visibility = Visibility.Hidden;
            edtQtdProd.Value = 0;
 

        }

        private void btnCalucQtdProd_Click(object sender, RoutedEventArgs e)
        {
            // Opens the quantity control's popup.
            edtQtdProd.IsOpen = true;
 
        }

        /// <summary>
        /// Selecting a row turns on edit and sets the delete button to its active "EA" state.
        /// </summary>
        private void GridEstrutura_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var i = GridEstrutura.SelectedItem as classEstrutura;
            if (i == null)
                return;

            imgEditar.Tag = "A";
            imgCancelar.Tag = "EA";
        }

        /// <summary>
        /// Copies the current cell's text. The column at display index 0 and cells whose content is
        /// not a TextBlock are skipped.
        /// </summary>
        private void mnCopiar_Click(object sender, RoutedEventArgs e)
        {
            string clipboardText = "";
            var i = GridEstrutura.SelectedItem as classEstrutura;
            if (i == null)
                return;
            if (GridEstrutura.CurrentCell.Column == null)
                return;
            int a = GridEstrutura.CurrentCell.Column.DisplayIndex;
            if (a == 0)
                return;

            var celula = GridEstrutura.CurrentCell.Column.GetCellContent(i) as TextBlock;
            if (celula == null)
                return;
            clipboardText = celula.Text;
            try
            {
                // Clipboard access can throw when another process holds the clipboard; the copy is
                // then silently dropped.
                Clipboard.SetDataObject(clipboardText);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Stores the row's product id in shared state, where AbreCadastro uses it to reselect the
        /// row and then clears it.
        /// </summary>
        private void ABrirCadProduto_Click(object sender, RoutedEventArgs e)
        {
            var i = GridEstrutura.SelectedItem as classEstrutura;
            if (i == null)
                return;

            SharedVariables.apps.id_produto = i.id_prod;
            AbreCadastro();
        }

        /// <summary>
        /// Names the copy item after the clicked column; a header "custo" gives "Copiar Custo...".
        /// Any failure hides the item instead.
        /// </summary>
        private void GridEstrutura_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            try
            {
                string strColuna = "";
                gridMenu.Visibility = Visibility.Visible;
                mnCopiar.Visibility = Visibility.Visible;
               
                if (GridEstrutura.CurrentCell.Column != null)
                {
                    strColuna = GridEstrutura.CurrentCell.Column.Header.ToString();

                    CultureInfo cultureInfo = Thread.CurrentThread.CurrentCulture;
                    TextInfo textInfo = cultureInfo.TextInfo;
                    mnCopiar.Header = "Copiar " + textInfo.ToTitleCase(strColuna) + "...";
                    
                }



            }
            catch (Exception)
            {
                mnCopiar.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Opens the product register as a modal window. When it is confirmed, the rows are
        /// reloaded, the row matching the shared id_produto is selected, and the costs are
        /// recomputed. The shared id is reset to 0 on both outcomes. Exceptions are shown as a
        /// message box, since this async void method cannot pass them to a caller.
        /// </summary>
        private async void AbreCadastro()
        {
            try
            {
                var Cad_Produto = new cad_produto
                {
                    Owner = this.Owner
                };

                if (Cad_Produto.ShowDialog() == true)
                {
                    ListEstrutura = await sN1.ListaEstrutura(SharedVariables.apps.StrConn, Id_PaiPrincipal.ToString(), "IDs");

                    GridEstrutura.ItemsSource = ListEstrutura;

                    foreach (classEstrutura drv in GridEstrutura.ItemsSource)
                    {
                        if (drv.id_prod == SharedVariables.apps.id_produto)
                        {
                            GridEstrutura.SelectedItem = drv;
                            GridEstrutura.ScrollIntoView(drv);
                            break;
                        }
                    }
                    SharedVariables.apps.id_produto = 0;

                    RecalculaCustos();
                }
                else
                {
                    SharedVariables.apps.id_produto = 0;
                }
               
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }

        }


        /// <summary>
        /// Both mode check boxes route to the same handler.
        /// </summary>
        private void chkMargemVenda_Checked(object sender, RoutedEventArgs e)
        {
            VerificaModalidadeCalculo();
        }

        private void chkVlrVenda_Checked(object sender, RoutedEventArgs e)
        {
            VerificaModalidadeCalculo();
        }

        /// <summary>
        /// The null checks matter because Checked can fire while InitializeComponent is still
        /// creating controls. In margin mode the price is typed and the margin is read-only; price
        /// mode reverses this. If both boxes are checked, the price branch runs last and its
        /// settings win.
        /// </summary>
        private void VerificaModalidadeCalculo()
        {
            if (chkMargemVenda != null && chkVlrVenda !=null)
            {
                if (chkMargemVenda.IsChecked == true)
                {
                    Util.TrocaCor(edtMargeDesejada, false);
                    Util.TrocaCor(edtVlrVenda, true);
                    edtMargeDesejada.IsReadOnly = true;
                    edtVlrVenda.IsReadOnly = false;

                }
                if (chkVlrVenda.IsChecked == true)
                {
                    Util.TrocaCor(edtMargeDesejada, true);
                    Util.TrocaCor(edtVlrVenda, false);
                    edtMargeDesejada.IsReadOnly = false;
                    edtVlrVenda.IsReadOnly = true;
                }
            }

            RecalculaCustos();
        }
        
        /// <summary>
        /// Leaving the price or margin field, or pressing Enter in either, recomputes the other
        /// values.
        /// </summary>
        private void edtVlrVenda_LostFocus(object sender, RoutedEventArgs e)
        {
            RecalculaCustos();
        }

        private void edtMargeDesejada_LostFocus(object sender, RoutedEventArgs e)
        {
            RecalculaCustos();
        }

        private void edtMargeDesejada_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter || e.Key == Key.Return)
            {
                RecalculaCustos();

            }

        }

        private void edtVlrVenda_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter || e.Key == Key.Return)
            {
                // Rewrites the typed price as currency before recalculating; with 2 digits, 12.5
                // becomes the culture's currency form of 12.50.
                edtVlrVenda.Text = String.Format("{0:C" + CasasDecimais.ToString() + "}", Aux.ConverterParaDecimal(edtVlrVenda.Text));
                RecalculaCustos();
            }
        }

        /// <summary>
        /// Looks up products by the displayed code. The loop has no braces, so it assigns
        /// id_produto for every match and the last one wins. The register then opens even when
        /// nothing matched.
        /// </summary>
        private async void btnProdu_Click(object sender, RoutedEventArgs e)
        {
            if (edtCodigo.Text.Equals(""))
                return;

            await sProduto.ListaProduto(SharedVariables.apps.StrConn, edtCodigo.Text, "CODIGO", 0, false);

            foreach (var drv in sProduto.ListProduto)

                SharedVariables.apps.id_produto = drv.id_prod;

            AbreCadastro();
        }

        /// <summary>
        /// Lets the user pick a component and inserts it with quantity 1. Returns false on cancel,
        /// on picking the parent itself, or when the insert throws or the service reports failure.
        /// Otherwise it appends the row to ListEstrutura and selects it.
        /// </summary>
        async System.Threading.Tasks.Task<bool> IncluirItemEstrutura()
        {
            Tabela_Produto TabelaDeProduto = new Tabela_Produto
            {

                Owner = this.Owner

            };
            TabelaDeProduto.Width = 800;
            TabelaDeProduto.Height = 400;
            TabelaDeProduto.btnOk.Visibility = Visibility.Visible;
            TabelaDeProduto.ResizeMode = ResizeMode.NoResize;
            TabelaDeProduto.DefineTipoTelaChamada("ESTRUTURA");
            // "M" mode here, unlike the "E" used to pick the parent.
            TabelaDeProduto.BuscaApenasMateriaPrima("M");
            if (TabelaDeProduto.ShowDialog() == true)
            {
                // The loop has no break, so each product in app.Produto is inserted in turn. Any
                // failure returns false right away.
                foreach (var drv in app.Produto)
                {
                    // Rejects the parent as its own component.
                    if (drv.id_prod == Id_PaiPrincipal)
                    {
                        MessageBox.Show("Não é possível colocar um produto dentro dele mesmo! Escolha outro produto!", "PRIRORA - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return false;
                    }
   
                    
                    string StrJSon = "";
                    DateTime DataFinal = DateTime.ParseExact("2117-01-01", "yyyy-MM-dd", CultureInfo.InvariantCulture);

                    // Web mode sends the row to the service; otherwise it is inserted directly
                    // through Npgsql.
                    if (SharedVariables.apps.VersaoWeb)
                    {
                        try
                        {
                            // A one-element JSON array with every value, including the quantity 1
                            // and the flags, written as a string.
                            StrJSon = "[{\"id_pai\":\"" + Id_PaiPrincipal.ToString() + "\",\"id_prod\":\"" + drv.id_prod.ToString() + "\",\"qtd\":\"" + (1).ToString() + "\",\"fim_validade\":\"01.01.2117\",\"flg_custo\":\"True\",\"pasta\":\"False\"}]";
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.ToString());
                            return false;
                        }

                        if ( await wEstru.IncluirItemEstrutura(StrJSon))
                        {
                            IdFilho = drv.id_prod;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        // This path binds values as parameters, with quantity 1, flg_custo true
                        // and pasta false, matching the web payload.
                        using (NpgsqlConnection Conex4 = new NpgsqlConnection(SharedVariables.apps.StrConn))
                        {
                            Conex4.Open();
                            string INSERT = "insert into produto_estrutura ( id_pai, id_prod, qtd, fim_validade, flg_custo, pasta) values (@id_pai, @id_prod, @qtd, '01.01.2117', @flg_custo, @pasta)";
                            using (NpgsqlCommand pgCom = new NpgsqlCommand(INSERT, Conex4))
                            {
                                pgCom.Parameters.AddWithValue("id_pai", Id_PaiPrincipal);
                                pgCom.Parameters.AddWithValue("id_prod", Convert.ToInt32(drv.id_prod));
                                pgCom.Parameters.AddWithValue("qtd", 1);
                                pgCom.Parameters.AddWithValue("flg_custo", true);
                                pgCom.Parameters.AddWithValue("pasta", false);
                                try
                                {
                                    pgCom.ExecuteNonQuery();
                                }
                                catch (Exception ex)
                                {
                                    // A duplicate on the produto_estrutura primary key is
                                    // recognised from the exception text and reported as the same
                                    // product used twice at one structure level.
                                    if (ex.ToString().Contains("duplicate key value violates unique constraint \"produto_estrutura_pkey\""))
                                        MessageBox.Show("Não é possível colocar um produto duas vezes, em um mesmo nível da estrutura!", "PRIRORA - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    else
                                        MessageBox.Show(ex.ToString());

                                    return false;
                                }
                            }
                            IdFilho = drv.id_prod;
                            // The description label is set only on the direct database path.
                            txtDescProd.Text = drv.codigo + " - " + drv.descricao;
                        }
                    }

                    
                    // The new row's id comes from a synchronous lookup of the highest id rather
                    // than from the insert.
                    int id = sN1.BuscaMaxId(SharedVariables.apps.StrConn);
                    ListEstrutura.Add(new classEstrutura(id,
                                                       Id_PaiPrincipal,
                                                       edtCodigo.Text,
                                                       drv.id_prod,
                                                       drv.id_grupo,
                                                       drv.codigo,
                                                       drv.descricao,
                                                       1,
                                                       drv.unid_uso,
                                                       drv.peso,
                                                       true,
                                                       false,
                                                       false,
                                                       false,
                                                       false,
                                                       DateTime.Now,
                                                       DataFinal,
                                                       false,
                                                       drv.contem_estrutura,
                                                       true,
                                                       "",
                                                       drv.custo_com_imp,
                                                       drv.custo_sem_imp,
                                                       "", 0
                                                       , drv.ax_padrao
                                                        ,drv.controlar_estoque
                                                        ,drv.qtd_estq_pa
                                                        ));


                   
                    // Shows the picked component's own cost; RecalculaCustos is not called here,
                    // so the total is not refreshed until a later recalculation.
                    edtCusto.Text = String.Format("{0:C" + CasasDecimais.ToString() + "}", drv.custo_com_imp);
                    GridEstrutura.Items.Refresh();

                    // Selects the row whose id_prod matches the inserted component, so the
                    // quantity editor opened by btnAdd_Click targets it.
                    foreach (classEstrutura drv2 in GridEstrutura.ItemsSource)
                    {
                        if (drv2.id_prod == IdFilho)
                        {
                            GridEstrutura.SelectedItem = drv2;
                            GridEstrutura.ScrollIntoView(drv2);
                            break;
                        }
                    }
                }
                // Edit is flagged off and save on after an insert.
                imgEditar.Tag = "D";
                imgOk.Tag = "A";

                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Total cost is the sum of custo_com_imp × qtd: rows of 10 × 2 and 5 × 1 give 25. A zero
        /// total leaves every field unchanged. In price mode the price is the cost plus the desired
        /// margin: 25 at 40 gives 25 + 10 = 35. In margin mode the typed price gives the margin as
        /// price × 100 / cost − 100: 30 against 25 gives 120 − 100 = 20.
        /// </summary>
        void RecalculaCustos()
        {
            decimal TotalCusto = 0;
            decimal Venda = 0;
            decimal MargeCalc = 0;

            if (ListEstrutura == null)
                return;

            foreach (var drv in ListEstrutura)
            {
                
                TotalCusto += drv.custo_com_imp * drv.qtd;
            }

            // Returning here also avoids dividing by a zero total in the margin formula below.
            if (TotalCusto == 0)
                return;


            edtCusto.Text = String.Format("{0:C" + CasasDecimais.ToString() + "}", TotalCusto);
            // Computed in both modes, but only price mode writes it out.
            Venda = TotalCusto + ((TotalCusto * Aux.ConverterParaDecimal(edtMargeDesejada.Text)) / 100);

            if (chkMargemVenda.IsChecked == true)
            {
                Venda = Aux.ConverterParaDecimal(edtVlrVenda.Text);
                MargeCalc = ((Venda * 100) / TotalCusto) - 100;

                edtMargeCalculada.Text = String.Format("{0:N" + CasasDecimais.ToString() + "}", MargeCalc);
            }

            if (chkVlrVenda.IsChecked == true )
            {
               edtVlrVenda.Text = String.Format("{0:C" + CasasDecimais.ToString() + "}", Venda);

               // In price mode the calculated margin is simply the desired one, since the price
               // was built from it.
               edtMargeCalculada.Text = edtMargeDesejada.Text;
            }
                
        }
    }
}
