/*
 * Code-behind for the NFe import window's product grid. Each row is a DetProd in the shared prod
 * collection, and the handlers edit those rows in place and then call GridProduto.Items.Refresh.
 * Supplier items are linked to the user's own products, and each row gets an entry CFOP, a unit
 * conversion or a barcode fractioning value. Modal dialogs get and return their values through
 * SharedVariables.apps fields such as BuscCFOP, CFOPCod and id_produto, and the product table
 * dialog returns its selection in app.Produto. InsertCab saves the invoice header from the
 * deserialized response object, through a web service when VersaoWeb is set and otherwise with a
 * direct PostgreSQL insert, then reads the new id back by access key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Serialization;
using Npgsql;
using NpgsqlTypes;
using System.Threading;
using System.Threading.Tasks;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using System.Windows.Media.Animation;
using System.Globalization;
using SharedVariables;
using EvreVik.Selects;
using System.Data.Common;
using Npgsql.PostgresTypes;
using ZXing;
using System.Security.Cryptography;
using System.Windows.Interop;
using EvreVik.ViewModel;
using ViewModel;
using Selects;
using EvreVik.Functions;

namespace EvreVik
{
    /// <summary>
    /// Interaction logic for ImportNFe.xaml
    /// </summary>
    public partial class ImportNFe : Window
    {
        #region EVENTOS DO BOTAO Atualizar IMPOSTOS PADRÕES ALERTAS - 2.3.51 a 2.3.52
        /// <summary>
        /// Sets both image tags to "D" and swaps the cancel button icon before clearing the form
        /// with LimpaCampos.
        /// </summary>
        public void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            imgOk.Tag = "D";
            imgCancelar.Tag = "D";
            imgCancelar.Source = new BitmapImage(new Uri(@"/Icons;component/Imagens_32x32/cancelar_32x32cz.png", UriKind.RelativeOrAbsolute));
            LimpaCampos();

        }

        /// <summary>
        /// Loads the default tax data on a separate thread, so the click returns at once.
        /// </summary>
        public void btnAtualizar_Click(object sender, RoutedEventArgs e)
        {
            // The lambda is started and not awaited, so nothing in this handler waits for
            // BuscaImpPadrao or reports its result.
            Thread NewThread = new Thread(async () =>
            {
                await ImpPadrao.BuscaImpPadrao(SharedVariables.apps.StrConn);
            });
            NewThread.Start();
        }

        #endregion

        #region EVENTOS DO MENU CFOP
        private void btnBuscaCFOP_Click(object sender, RoutedEventArgs e)
        {
            VincularCFOPEntrada();
        }

        private void mnVincCFOP_Click(object sender, RoutedEventArgs e)
        {
            VincularCFOPEntrada();
        }

        /// <summary>
        /// Shared by the CFOP button and the CFOP menu item. It needs a selected row whose cFOP has
        /// at least four characters, because both Substring calls below index into it.
        /// </summary>
        private void VincularCFOPEntrada()
        {
            // With no selected row the method returns before anything is changed, and the grid is
            // not refreshed.
            DetProd myDetItem = this.GridProduto.SelectedItem as DetProd;
            if (myDetItem == null) return;

            //******************* Verifica e traz o tipo de CFOP aa tela de 5forma55 ************************
            string Cfop = myDetItem.cFOP.Substring(1, 3);
            string strIdentificador = myDetItem.cFOP.Substring(0, 1);

            // These shared values are set before the lookup dialog is created. CFOP_ent_saida is
            // always "E" here, and CFOP_fora_estado stays empty when the first digit is not 5, 6
            // or 7.
            SharedVariables.apps.CFOP_ent_saida = "E";
            SharedVariables.apps.CFOP_fora_estado = "";

            if (strIdentificador.Equals("5"))
                SharedVariables.apps.CFOP_fora_estado = "D";
            else if (strIdentificador.Equals("6") || strIdentificador.Equals("7"))     // Verifica se é interestadual
                SharedVariables.apps.CFOP_fora_estado = "F";
            //********************* Fim da Verificação *********************

            //*********** Selecina o tipo caso seja de saida para Nfe de saida de Cupom **********************
            switch (strIdentificador)
            {
                // Swaps the leading digit and keeps the other three: a note CFOP of "5102" becomes
                // the search value "1102", and "6102" becomes "2102". Any other first digit leaves
                // BuscCFOP holding whatever value it had before.
                case "5":
                    SharedVariables.apps.BuscCFOP = "1" + Cfop;      // Interna
                    break;
                case "6":
                    SharedVariables.apps.BuscCFOP = "2" + Cfop;      // Links, externas e interestaudais   
                    break;
                case "7":
                    SharedVariables.apps.BuscCFOP = "3" + Cfop;      // Para o exterior
                    break;
            }
            //******************** fim ***********************

            BuscaCFOP BuscaCFOP = new BuscaCFOP("") { Owner = this.Owner };
            // The dialog returns its choice in SharedVariables.apps.CFOPCod, which is read only
            // when ShowDialog returns true.
            var result = BuscaCFOP.ShowDialog();

            if (result == true)
            {
                // Every row with the same supplier code (cProd) gets the chosen entry CFOP, not
                // just the selected row, so repeated lines of one item stay consistent.
                foreach (DetProd item in prod)
                {
                    if (item.cProd == myDetItem.cProd)
                    {
                        item.cfop_entrada = SharedVariables.apps.CFOPCod;
                    }
                }
            }
            // Runs even when the dialog was cancelled. Rows are changed in place, so the grid has
            // to redraw to show the new values.
            this.GridProduto.Items.Refresh();
        }

        #endregion

        #region EVENTOS VINCULAR MEU CÓDIGO COM O FORNECEDOR
        /// <summary>
        /// Starts a product link only when the click lands on an Image whose Tag is set and that
        /// image sits inside a data cell. Clicks on headers or on untagged parts of a cell do
        /// nothing.
        /// </summary>
        public void GridProduto_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            bool ImgClic = false;

            // The original source is the innermost element that was hit, such as the image itself,
            // and not the cell.
            var cell = (DependencyObject)e.OriginalSource;

            try
            {
                var imgClass = cell as Image;
                if (imgClass != null)
                    if (imgClass.Tag != null) ImgClic = true;
            }
            catch (Exception) { return; }


            // Walks up the visual tree until it reaches a DataGridCell or a column header. If it
            // reaches the root first it ends at null and the handler returns.
            while (cell != null && !(cell is DataGridCell) && !(cell is System.Windows.Controls.Primitives.DataGridColumnHeader))
                cell = VisualTreeHelper.GetParent(cell);

            if (cell == null)
                return;

            if (cell is System.Windows.Controls.Primitives.DataGridColumnHeader)
            {
                var columnName = (cell as System.Windows.Controls.Primitives.DataGridColumnHeader);
            }

            // The row object comes from the cell's DataContext, because the clicked row need not
            // be the selected one.
            if (cell is DataGridCell && ImgClic)
            {
                DataGridCell Celula = (DataGridCell)cell;
                DetProd dataContext = Celula.DataContext as DetProd;

                VincularComMeuCodigo(dataContext);
            }

        }

        private void mnVincularMeuCodigo_Click(object sender, RoutedEventArgs e)
        {
            DetProd myDetItem = this.GridProduto.SelectedItem as DetProd;
            if (myDetItem == null) return;
            VincularComMeuCodigo(myDetItem);
        }

        /// <summary>
        /// Links a supplier item to one of the user's own products. Only rows whose img_busca is
        /// still the magnifier icon path are processed. Any other row just gets the grid refreshed.
        /// </summary>
        private async void VincularComMeuCodigo(DetProd item)
        {
            if (item.img_busca.Equals("/Icons;component/Imagens_16x16/Lupa_16x16.png"))
            {
                // Looks up products already linked to this supplier code for the current supplier
                // (id_clifor). Any hit stops the link, because one supplier code must point to
                // only one product.
                List<SelectsTelaXml.prodFornecedor> myList = await s_Selects.BuscaMeuCodigo(SharedVariables.apps.StrConn, item.cProd, id_clifor, 0);

                // The warning lists each existing link as "codigo - descricao;" on its own line,
                // and the method returns without refreshing the grid.
                if (myList.Count > 0)
                {
                    string Msg = "Este produto " + item.cProd + " - " + item.xProd + " já está vinculado no seguinte produto e não pode ser vinculado novamente:\r\n\r\n";
                    foreach (SelectsTelaXml.prodFornecedor item2 in myList)
                    {
                        Msg = Msg + item2.codigo + " - " + item2.descricao + ";\r\n";
                    }
                    Msg = Msg + "\r\nPor favor se for o caso corrija essa entradas e tente novamente. O código do fornecedor deve ser único para cada um de seus produtos.";
                    MessageBox.Show(Msg, "SSL - Importação de XML", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }


                // Opens the product table at a fixed 800x400 size with OK visible. A confirmed
                // choice is read from app.Produto.
                Tabela_Produto TabelaDeProduto = new Tabela_Produto() { Owner = this.Owner };
                TabelaDeProduto.Width = 800.0;
                TabelaDeProduto.Height = 400.0;
                TabelaDeProduto.btnAjuda.Visibility = Visibility.Collapsed;
                TabelaDeProduto.btnOk.Visibility = Visibility.Visible;
                TabelaDeProduto.ResizeMode = ResizeMode.NoResize;
                var result = TabelaDeProduto.ShowDialog();
                if (result == true)
                {
                    // Each product in app.Produto is written to every row with the same cProd. If
                    // app.Produto held several products, the last one would overwrite the others.
                    foreach (classProduto item2 in app.Produto)
                    {
                        foreach (DetProd item3 in prod)
                        {
                            if (item3.cProd == item.cProd)
                            {
                                item3.id_prod = item2.id_prod;
                                item3.referencia = item2.codigo;
                                item3.unid_uso = item2.unid_uso;
                                item3.ax_padrao = item2.ax_padrao;

                                // Compares the product's usage unit with the note's commercial
                                // unit in upper case: "UN" matches uCom "un". A match sets the
                                // green mark and both checks. A mismatch sets the red mark and
                                // only check_code, so the unit still needs converting.
                                if (item3.unid_uso.Equals(item.uCom.ToUpper()))
                                {
                                    item.img_check = "/Icons;component/Imagens_16x16/Checks/mark_vd_vm.png";
                                    item.check_code = "T";
                                    item.check_unid = "T";
                                }
                                else
                                {
                                    // The check icon and flags in this loop are written to the
                                    // clicked row (item), not to item3. The loop below copies them
                                    // to the rows that share its code.
                                    item.img_check = "/Icons;component/Imagens_16x16/Checks/mark_vermelho.png";
                                    item.check_code = "T";
                                }
                            }

                        }
                    }

                    //Transfere todas as informações caso haja mais de um itemda mesma NFe
                    foreach (DetProd item4 in from p in prod where p.cProd.Equals(item.cProd) select p)
                    {
                        // Copies the clicked row's link values and check state to every row with
                        // the same cProd, so duplicate lines of the same item in the NFe match.
                        item4.ax_padrao = item.ax_padrao;
                        item4.referencia = item.referencia;
                        item4.unid_uso = item.unid_uso;
                        item4.img_check = item.img_check;
                        item4.check_code = item.check_code;
                        item4.check_unid = item.check_unid;

                    }


                }
            }
            // Refreshes in every case except the early return after the duplicate-link warning.
            this.GridProduto.Items.Refresh();
        }

        #endregion

        #region EVENTO PARA TRAS O MOUSEFIX PARA O DATAGRIG PRODUTO
        /// <summary>
        /// Hands wheel scrolling for the product grid to the shared mouse helper.
        /// </summary>
        public void GridProduto_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            mouse.PreviewMouseWheel(this.GridProduto, e);
        }

        public void GridProduto_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }
        #endregion

        #region EVENTOS PARA ABRIR O CADASTRO DE PRODUTO


        /// <summary>
        /// Reaches the grid through the menu item's parent ContextMenu and its PlacementTarget. It
        /// uses the first selected cell's row, so it needs at least one selected cell.
        /// </summary>
        private void ABrirCadProduto_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = (MenuItem)sender;
            ContextMenu ctxMenu = (ContextMenu)item.Parent;
            DataGrid dataGrid = (DataGrid)ctxMenu.PlacementTarget;

            // The linked product id is passed to the registration window through
            // SharedVariables.apps.id_produto.
            DetProd MyDetProd = (DetProd)dataGrid.SelectedCells[0].Item;
            SharedVariables.apps.id_produto = MyDetProd.id_prod;
            AbreCadastro();
        }

        /// <summary>
        /// Opens the product registration window modally. The shared id_produto is reset to 0
        /// whatever the result, so a later opening does not pick up a stale product.
        /// </summary>
        private void AbreCadastro()
        {
            cad_produto cadProd = new cad_produto() { Owner = this.Owner };
            var result = cadProd.ShowDialog();

            if (result == true)
            {
                int check = SharedVariables.apps.id_produto;
                SharedVariables.apps.id_produto = 0;
            }
            else
            {
                SharedVariables.apps.id_produto = 0;
            }
        }
        #endregion

        #region EVENTO DO CONTEXTMENU PARA O DATAGRID PRODUTO
        /// <summary>
        /// Marks the event handled first, so the menu stays closed when no row is selected. It is
        /// released again only on the last line, after the menu items are set up.
        /// </summary>
        private void GridProduto_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            e.Handled = true;
            DetProd MyDetItem = this.GridProduto.SelectedItem as DetProd;
            if (MyDetItem == null) return;

            // The default CFOP item is shown only for rows already linked to a product (id_prod
            // other than 0). The stock item's label changes to the opposite of the row's current
            // controlar_estoque setting.
            if (MyDetItem.id_prod == 0) mn_cfopPadrao.Visibility = Visibility.Collapsed; else mn_cfopPadrao.Visibility = Visibility.Visible;
            if (MyDetItem.controlar_estoque) mnControlarEstoque.Header = "Não Movimentar Estoque"; else mnControlarEstoque.Header = "Movimentar Estoque";
            //***************  Se o faturamento gerar igual a 1 mostra o vincualr Cliente  *****************
            bool chVincCli = false;
            // Builds a "Copiar <Column>..." label from the current column header, so a header
            // "descrição" gives "Copiar Descrição...". If there is no current cell or column, the
            // exception hides the copy item instead.
            try
            {
                gridMenu.Visibility = Visibility.Visible;
                mnCopiar.Visibility = Visibility.Visible;
                string Header = this.GridProduto.CurrentCell.Column.Header.ToString();
                CultureInfo cultureInfo = System.Threading.Thread.CurrentThread.CurrentCulture;
                TextInfo textInfo = cultureInfo.TextInfo;
                mnCopiar.Header = "Copiar " + textInfo.ToTitleCase(Header) + "...";
            }
            catch (Exception)
            {
                mnCopiar.Visibility = Visibility.Collapsed;
            }
            chVincCli = false;
            if (prod != null)
            {
                foreach (DetProd item in prod)
                {
                    // The link-client item is shown when at least one row in the note has CFOP
                    // 5924 or 6924. The scan stops at the first match.
                    if (item.cFOP.Equals("5924") || item.cFOP.Equals("6924"))
                    {
                        chVincCli = true;
                        break;
                    }
                }
            }
            if (chVincCli) mnVincCliente.Visibility = Visibility.Visible; else mnVincCliente.Visibility = Visibility.Collapsed;

            gridMenu.Visibility = Visibility.Visible;
            // Setting Handled back to false lets the context menu open.
            e.Handled = false;
        }

        #endregion

        #region EVENTOS PARA FUNCIONAR O FIX NO DATAGRID TITULOS ========================
        private void GridTitulos_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            mouse.PreviewMouseWheel(this.GridTitulos, e);
        }

        #endregion

        #region EVENTO DO CHECK BOX TITULOS ===============================
        /// <summary>
        /// The three toggles below work the same way. A click moves the knob to the other side and
        /// sets the label to "Sim" or "Não" and the Tag to "S" or "N". The track is painted green
        /// when on and grey when off.
        /// </summary>
        private void checkTitulos_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (Toggle.HorizontalAlignment == HorizontalAlignment.Left)
            {
                Toggle.HorizontalAlignment = HorizontalAlignment.Right;
                chkTitulosStatus.Text = "Sim";
                chkTitulosStatus.Tag = "S";
                // On state for the titles toggle.
                Fundo.Fill = new SolidColorBrush(Color.FromArgb(255, 0, 137, 06));
            }
            else
            {
                Toggle.HorizontalAlignment = HorizontalAlignment.Left;
                chkTitulosStatus.Text = "Não";
                chkTitulosStatus.Tag = "N";
                Fundo.Fill = new SolidColorBrush(Color.FromArgb(255, 126, 126, 126));
            }
        }
        #endregion

        #region EVENTO DO CHECK BOX MOVIMENTAR ESTOQUE GERAL ===============
        /// <summary>
        /// Same toggle pattern for the general stock movement option, using Toggle1, chkMovStatus
        /// and Fundo1.
        /// </summary>
        private void checkMovimentos_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (Toggle1.HorizontalAlignment == HorizontalAlignment.Left)
            {
                Toggle1.HorizontalAlignment = HorizontalAlignment.Right;
                chkMovStatus.Text = "Sim";
                chkMovStatus.Tag = "S";
                Fundo1.Fill = new SolidColorBrush(Color.FromArgb(255, 0, 137, 06));
            }
            else
            {
                Toggle1.HorizontalAlignment = HorizontalAlignment.Left;
                chkMovStatus.Text = "Não";
                chkMovStatus.Tag = "N";
                Fundo1.Fill = new SolidColorBrush(Color.FromArgb(255, 126, 126, 126));
            }
        }
        #endregion

        #region EVENTO CHEK BOX GUARDAR O XML ====================================
        /// <summary>
        /// Same toggle pattern for the keep-XML option, using Toggle2, chkGuardXml and Fundo2.
        /// </summary>
        private void checkGuardar_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (Toggle2.HorizontalAlignment == HorizontalAlignment.Left)
            {
                Toggle2.HorizontalAlignment = HorizontalAlignment.Right;
                chkGuardXml.Text = "Sim";
                chkGuardXml.Tag = "S";
                Fundo2.Fill = new SolidColorBrush(Color.FromArgb(255, 0, 137, 06));
            }
            else
            {
                Toggle2.HorizontalAlignment = HorizontalAlignment.Left;
                chkGuardXml.Text = "Não";
                chkGuardXml.Tag = "N";
                Fundo2.Fill = new SolidColorBrush(Color.FromArgb(255, 126, 126, 126));
            }
        }

        #endregion

        #region EVENTO PARA INSERIR NOVO PRODUTO
        /// <summary>
        /// Waits for InsertProduto, which does the actual insertion.
        /// </summary>
        private async void NovoProduto_Click(object sender, RoutedEventArgs e)
        {
            await InsertProduto();
        }

        #endregion

        #region EVENTO PARA ABRIR GRID TROCA DE UNIDADE
        private async void mnTrocaUnidade_Click(object sender, RoutedEventArgs e)
        {
            await TrocarUnidadeMedida();
        }

        /// <summary>
        /// Opens the unit change panel. It loads the unit list, shows the selected row's unit and
        /// quantity, and starts the preview as "&lt;unit&gt; --&gt; ". It always returns true.
        /// </summary>
        private async Task<bool> TrocarUnidadeMedida()
        {
            // The list is reloaded each time the panel opens, before the panel becomes visible.
            cbxUniCompra.ItemsSource = await s_unidC.ListaUnidades(SharedVariables.apps.StrConn);
            gridTrocaUnidade.Visibility = Visibility.Visible;
            DetProd myDetItem = this.GridProduto.SelectedItem as DetProd;
            if (myDetItem != null)
            {
                UnidadeDaNota = myDetItem.uCom;
                edtUnidadeAtual.Text = UnidadeDaNota;
                edtQtdAtual.Text = myDetItem.qCom.ToString();
                edtExemp.Text = UnidadeDaNota + " --> ";

                // Looks for a unit to preselect across every row in prod, not only the selected
                // one. It takes the first row with a non-empty unid_uso whose value matches a
                // unit's sigla or descricao, then returns at once.
                foreach (DetProd item in prod)
                {
                    if (!(item.unid_uso.Equals("")))
                    {
                        foreach (classUnidade pdLista in s_unidC.ListUnidades)
                        {
                            if (pdLista.sigla.Equals(item.unid_uso) || pdLista.descricao.Equals(item.unid_uso))
                            {
                                cbxUniCompra.SelectedItem = pdLista;
                                return true;
                            }
                        }
                    }
                }
            }
            // Reached when no row is selected or no row's unit matches. The combo is left with
            // nothing selected.
            cbxUniCompra.SelectedIndex = -1;
            return true;
        }

        /// <summary>
        /// Completes the conversion preview. With note unit "CX" and chosen unit "UN" the text
        /// reads "CX --&gt; UN".
        /// </summary>
        private void cbxUniCompra_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            List<object> FilterList = new List<object>();
            if (cbxUniCompra.SelectedItem != null)
            {
                // The selection is wrapped in a one-item list and cast to classUnidade in the
                // loop.
                FilterList.Add(cbxUniCompra.SelectedItem);
                foreach (classUnidade item in FilterList)
                {
                    edtExemp.Text = UnidadeDaNota + " --> " + item.sigla;
                }
            }
        }

        /// <summary>
        /// Applies the unit change to the selected row. It needs a chosen unit and a non-zero
        /// converted quantity, otherwise it shows a message and leaves the panel open.
        /// </summary>
        private void btnOK_Unid_Click(object sender, RoutedEventArgs e)
        {
            DetProd myDetItem;

            if (cbxUniCompra.SelectedIndex == -1)
            {
                MessageBox.Show("Você precisa selecionar uma unidade de medida!", "SSL - Impot. XML", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else if (edtCalcConv.Value == 0 || edtCalcConv.Text.Equals(""))
            {
                MessageBox.Show("Você precisa informar uma nova quantidade que seja maior que zero!", "SSL - Impot. XML", MessageBoxButton.OK, MessageBoxImage.Information);
                edtCalcConv.Focus();
            }
            else
            {
                // If no row is selected, the panel is still reset and closed below without
                // changing any row.
                myDetItem = this.GridProduto.SelectedItem as DetProd;
                if (myDetItem != null)
                {
                    List<object> FilterList = new List<object>();
                    FilterList.Add(cbxUniCompra.SelectedItem);
                    foreach (classUnidade item in FilterList)
                    {
                        myDetItem.unid_uso = item.sigla;
                        // The value typed in edtCalcConv is the quantity in the new unit, and the
                        // factor is derived from it and the note's qCom.
                        myDetItem.qtd_uso = (decimal)edtCalcConv.Value;
                        // The larger quantity is always divided by the smaller. qCom 2 (CX) and 24
                        // (UN) give factor 12 with type "M". qCom 10 and 2 give type "D" with
                        // factor 5. Equal quantities give factor 1 with "M".
                        if (myDetItem.qtd_uso >= myDetItem.qCom)
                        {
                            myDetItem.fator_conv = myDetItem.qtd_uso / myDetItem.qCom;
                            myDetItem.tipo_conv = "M";
                        }
                        else if (myDetItem.qtd_uso < myDetItem.qCom)
                        {
                            myDetItem.tipo_conv = "D";
                            myDetItem.fator_conv = myDetItem.qCom / myDetItem.qtd_uso;
                        }
                    }

                    // Also rewrites every matching det entry in the deserialized NFe. Commercial
                    // and tax units and quantities both take the new unit and quantity, so later
                    // reads of response see converted values. The DetProd row keeps its original
                    // qCom.
                    foreach (nfeProcNFeInfNFeDet item in response.NFe.infNFe.det)
                    {
                        if (item.prod.cProd.Equals(myDetItem.cProd))
                        {
                            item.prod.uCom = myDetItem.unid_uso;
                            item.prod.uTrib = myDetItem.unid_uso;
                            item.prod.qCom = (decimal)edtCalcConv.Value;
                            item.prod.qTrib = (decimal)edtCalcConv.Value;
                        }
                    }

                    // After a conversion the row gets the green mark and check_unid. check_code is
                    // set only when the row is already linked to a product.
                    myDetItem.img_check = "/Icons;component/Imagens_16x16/Checks/mark_vd_vm.png";
                    if (myDetItem.id_prod > 0)
                        myDetItem.check_code = "T";
                    myDetItem.check_unid = "T";
                }
                // Resets the panel inputs so the next opening starts empty.
                cbxUniCompra.SelectedIndex = -1;
                edtCalcConv.Value = 0;

                this.GridProduto.Items.Refresh();

                this.gridTrocaUnidade.Visibility = Visibility.Collapsed;
            }
        }

        #endregion

        #region EVENTO PARA ABRIR O FRACIONAMENTO DO PRODUTO

        /// <summary>
        /// Opens the fractioning dialog with no barcode preset. On OK it applies the stored value
        /// to every row that shares the selected row's barcode. The progress overlay is turned off
        /// in every case.
        /// </summary>
        private void btnFracEmb_Click(object sender, RoutedEventArgs e)
        {
            ProdutoFracionEmbalagem prodEmb = new ProdutoFracionEmbalagem() { Owner = Owner };

            var result = prodEmb.ShowDialog();
            // AplicaFracNaTabela is not awaited. The handler goes on as soon as that method
            // reaches its first await.
            if (result == true)
            {
                ProgressTodaTela(true);
                AplicaFracNaTabela();
            }
            ProgressTodaTela(false);
        }

        /// <summary>
        /// Permite configurar a quantidade real que deverá ser lançada na unidade e define a quantidade 1 a cada registro baixado pelo codigo de barra
        /// </summary>
        private void mnFracionamento_Click(object sender, RoutedEventArgs e)
        {
            // Needs a selected row that is already linked to a product, because the dialog is
            // given the row's id_prod.
            DetProd myDetItem = this.GridProduto.SelectedItem as DetProd;
            if (myDetItem == null) return;
            if (myDetItem.id_prod == 0)
            {
                MessageBox.Show("Para utilizar o Fracionamento, você antes deve ter o produto da NFe já vinculado com um dos seus códigos!", "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            ProdutoFracionEmbalagem prodEmb = new ProdutoFracionEmbalagem() { Owner = Owner };
            // A barcode that is empty or "SEM GTIN" shows a message, but the dialog still opens
            // with no preset values and with its add button visible.
            if (myDetItem.cEAN.ToString().Equals("") || myDetItem.cEAN.ToString().Equals("SEM GTIN"))
            {
                MessageBox.Show("Esse produto não tem um codigo de barra na NFe", "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                // Presets the dialog with the row's barcode and product id and hides the add
                // button.
                prodEmb.InformacoesIniciais(myDetItem.cEAN.ToString(), myDetItem.id_prod.ToString());
                prodEmb.btnAdd.Visibility = Visibility.Collapsed;
            }

            var result = prodEmb.ShowDialog();
            if (result == true)
            {
                AplicaFracNaTabela();
            }
            ProgressTodaTela(false);
        }

        /// <summary>
        /// Reads the fractioning value stored for the selected row's barcode and applies it to
        /// every row with the same cEAN. It does nothing when no row is selected.
        /// </summary>
        private async void AplicaFracNaTabela()
        {
            object myObject = this.GridProduto.SelectedItem;

            DetProd myDetItem = myObject as DetProd;
            if (myDetItem == null) return;

            // The value is looked up by barcode, so all rows that share a cEAN get the same
            // factor.
            decimal VlrFrac = await sFracEmb.BuscaValorFracionamento(SharedVariables.apps.StrConn, myDetItem.cEAN.ToString());

            if (prod != null)
            {
                foreach (DetProd item in from x in prod where x.cEAN.ToString().Equals(myDetItem.cEAN.ToString()) select x)
                {
                    // A value of zero means nothing is stored for that barcode. The row's
                    // conversion is cleared and check_unid is set to "F".
                    if (VlrFrac == 0)
                    {
                        item.qtd_uso = 0;
                        item.check_unid = "F";
                        item.fator_conv = 0;
                        item.tipo_conv = "";
                    }
                    else
                    {
                        // Multiplies the note quantity by the stored value, so qCom 3 with value
                        // 12 gives qtd_uso 36, factor 12 and type "M".
                        item.qtd_uso = item.qCom * VlrFrac;
                        item.check_unid = "T";
                        item.fator_conv = VlrFrac;
                        item.tipo_conv = "M";
                    }
                }

            }
            this.GridProduto.Items.Refresh();
            //**************************** fim ********************
        }

        #endregion

        #region EVENTO PARA CANCELAR A TROCA DE UNIDADE
        /// <summary>
        /// Closes the unit panel and clears both inputs without changing any row.
        /// </summary>
        private void btnCancelarUN_Click(object sender, RoutedEventArgs e)
        {
            this.gridTrocaUnidade.Visibility = Visibility.Collapsed;
            cbxUniCompra.SelectedIndex = -1;
            edtCalcConv.Value = 0;
        }

        #endregion

        #region EVENTO PARA ATIVAR O CALCULADOR PERSONALIZADO

        /// <summary>
        /// Opens the calculator popup attached to the conversion quantity field.
        /// </summary>
        private void BtnCalcConv_Click(object sender, RoutedEventArgs e)
        {
            edtCalcConv.IsOpen = true;
        }
        #endregion

        #region EVENTO PARA ABRIR A TELA DE CONVERSÃO AUTOMÁTICA NFe
        /// <summary>
        /// Opens the automatic unit conversion window modally. Its result is not used here.
        /// </summary>
        private void btnConvUnid_Click(object sender, RoutedEventArgs e)
        {
            conv_unidade ConvUnidade = new conv_unidade() { Owner = Owner };
            ConvUnidade.ShowDialog();
        }
        #endregion

        //**************************  INICIO DA INSERÇÃO DO CABEÇALHO ********************
        public async Task<bool> InsertCab()
        {
            // Refuses a key that already has a header id and returns false. On success id_cab_nfe
            // is always read back by access key, so later inserts can refer to the new header.
            if (await s_Selects.IdCabNFEntrada(SharedVariables.apps.StrConn, chave) > 0)
            {
                MessageBox.Show("Está NFe já foi importada e não pode ser importada novamente!", "SSL - XML Inválido", MessageBoxButton.OK, MessageBoxImage.Information);
                return false;
            }

            // In web mode the header goes as JSON to wImport, and the local database is skipped
            // except for reading back the id.
            if (SharedVariables.apps.VersaoWeb)
            {
                // An empty string from CriaJsonCabXML (its failure result) is still passed to
                // wImport.InsertCab.
                string StringJson = CriaJsonCabXML();
                if (await wImport.InsertCab(StringJson))
                {
                    id_cab_nfe = await s_Selects.IdCabNFEntrada(SharedVariables.apps.StrConn, chave);
                    return true;
                }
                return false;
            }

            // Direct mode opens its own connection and runs a parameterized insert. Supplier,
            // number, series, key and date come from fields of this class, and all totals come
            // from ICMSTot.
            using (var Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
            {
                Conex1.Open();
                string INSERT = "insert into nfe_imp_cab_xml (id_clifor, id_cli_tercerizado, num_nfe,serie,chave,data_emissao,tot_vbc,tot_vicms,tot_vicms_deson,tot_vbcst,tot_vst,tot_vprod,tot_vfrete,tot_vseg,tot_vdesc,tot_vii,tot_vipi,tot_vipidevol,tot_vpis,tot_vcofins,tot_voutros,tot_vnf,tot_vtot_trib,tot_vfcp,tot_vfcpst,tot_vfcpstret) values (@id_clifor, @id_cli_tercerizado, @num_nfe, @serie, @chave, @data_emissao, @tot_vbc, @tot_vicms, @tot_vicms_deson, @tot_vbcst, @tot_vst, @tot_vprod, @tot_vfrete, @tot_vseg, @tot_vdesc, @tot_vii, @tot_vipi, @tot_vipidevol, @tot_vpis, @tot_vcofins, @tot_voutros, @tot_vnf, @tot_vtot_trib, @tot_vfcp, @tot_vfcpst, @tot_vfcpstret)";
                NpgsqlCommand pgCom;
                // Each ICMSTot total goes to the tot_ column of the same name, except vOutro,
                // which goes to tot_voutros.
                nfeProcNFeInfNFeTotalICMSTot myICMSTot = response.NFe.infNFe.total.ICMSTot;
                using (pgCom = new NpgsqlCommand(INSERT, Conex1))
                {
                    pgCom.Parameters.AddWithValue("id_clifor", id_clifor);
                    // An id_cli_tercerizado of 0 is stored as SQL NULL rather than 0.
                    if (id_cli_tercerizado == 0)
                        pgCom.Parameters.AddWithValue("id_cli_tercerizado", DBNull.Value);
                    else
                        pgCom.Parameters.AddWithValue("id_cli_tercerizado", id_cli_tercerizado);

                    pgCom.Parameters.AddWithValue("num_nfe", num_nfe);
                    pgCom.Parameters.AddWithValue("serie", serie);
                    pgCom.Parameters.AddWithValue("chave", chave);
                    pgCom.Parameters.AddWithValue("data_emissao", DataEmisao);
                    pgCom.Parameters.AddWithValue("tot_vbc", myICMSTot.vBC);
                    pgCom.Parameters.AddWithValue("tot_vicms", myICMSTot.vICMS);
                    pgCom.Parameters.AddWithValue("tot_vicms_deson", myICMSTot.vICMSDeson);
                    pgCom.Parameters.AddWithValue("tot_vbcst", myICMSTot.vBCST);
                    pgCom.Parameters.AddWithValue("tot_vst", myICMSTot.vST);
                    pgCom.Parameters.AddWithValue("tot_vprod", myICMSTot.vProd);
                    pgCom.Parameters.AddWithValue("tot_vfrete", myICMSTot.vFrete);
                    pgCom.Parameters.AddWithValue("tot_vseg", myICMSTot.vSeg);
                    pgCom.Parameters.AddWithValue("tot_vdesc", myICMSTot.vDesc);
                    pgCom.Parameters.AddWithValue("tot_vii", myICMSTot.vII);
                    pgCom.Parameters.AddWithValue("tot_vipi", myICMSTot.vIPI);
                    pgCom.Parameters.AddWithValue("tot_vipidevol", myICMSTot.vIPIDevol);
                    pgCom.Parameters.AddWithValue("tot_vpis", myICMSTot.vPIS);
                    pgCom.Parameters.AddWithValue("tot_vcofins", myICMSTot.vCOFINS);
                    pgCom.Parameters.AddWithValue("tot_voutros", myICMSTot.vOutro);
                    pgCom.Parameters.AddWithValue("tot_vnf", myICMSTot.vNF);
                    pgCom.Parameters.AddWithValue("tot_vtot_trib", myICMSTot.vTotTrib);
                    pgCom.Parameters.AddWithValue("tot_vfcp", myICMSTot.vFCP);
                    pgCom.Parameters.AddWithValue("tot_vfcpst", myICMSTot.vFCPST);
                    pgCom.Parameters.AddWithValue("tot_vfcpstret", myICMSTot.vFCPSTRet);
                    try
                    {
                        pgCom.ExecuteNonQuery();
                        // The generated id is not returned by the insert, so it is fetched again
                        // by the access key just inserted.
                        id_cab_nfe = await s_Selects.IdCabNFEntrada(SharedVariables.apps.StrConn, chave);
                        return true;
                    }
                    catch (Exception ex)
                    {
                        // A primary key clash on the header table resets its id sequence to the
                        // current max(id), so the next try gets a free id. This attempt still
                        // shows the error and returns false.
                        if (ex.ToString().Contains("nfe_imp_cab_xml_pkey"))
                        {
                            await sql.ExcSql(SharedVariables.apps.StrConn, "select setval('nfe_imp_cab_xml_id_seq', (select max(id) from nfe_imp_cab_xml));");
                        }
                        Console.WriteLine(ex.ToString());
                        MessageBox.Show(ex.ToString());
                    }
                }
            }
            // Reached only after a failed direct insert.
            return false;
        }

        /// <summary>
        /// Builds the web header payload by string concatenation as a one-element JSON array. Every
        /// value is a quoted string, with the date from Aux.FormatData_MMddyyyy and the totals from
        /// Aux.ConverterDecimalString.
        /// </summary>
        private string CriaJsonCabXML()
        {
            string mySTR = "";
            nfeProcNFeInfNFeTotalICMSTot myICMSTot = response.NFe.infNFe.total.ICMSTot;
            try
            {

                // Unlike the SQL insert, the payload carries no id_cli_tercerizado field.
                mySTR =
                      "[{\"id_clifor\":\"" + id_clifor.ToString() +
                      "\",\"num_nfe\":\"" + num_nfe.ToString() +
                      "\",\"serie\":\"" + serie.ToString() +
                      "\",\"chave\":\"" + chave +
                      "\",\"data_emissao\":\"" + Aux.FormatData_MMddyyyy(DataEmisao) +
                      "\",\"tot_vbc\":\"" + Aux.ConverterDecimalString(myICMSTot.vBC) +
                      "\",\"tot_vicms\":\"" + Aux.ConverterDecimalString(myICMSTot.vICMS) +
                      "\",\"tot_vicms_deson\":\"" + Aux.ConverterDecimalString(myICMSTot.vICMSDeson) +
                      "\",\"tot_vbcst\":\"" + Aux.ConverterDecimalString(myICMSTot.vBCST) +
                      "\",\"tot_vst\":\"" + Aux.ConverterDecimalString(myICMSTot.vST) +
                      "\",\"tot_vprod\":\"" + Aux.ConverterDecimalString(myICMSTot.vProd) +
                      "\",\"tot_vfrete\":\"" + Aux.ConverterDecimalString(myICMSTot.vFrete) +
                      "\",\"tot_vseg\":\"" + Aux.ConverterDecimalString(myICMSTot.vSeg) +
                      "\",\"tot_vdesc\":\"" + Aux.ConverterDecimalString(myICMSTot.vDesc) +
                      "\",\"tot_vii\":\"" + Aux.ConverterDecimalString(myICMSTot.vII) +
                      "\",\"tot_vipi\":\"" + Aux.ConverterDecimalString(myICMSTot.vIPI) +
                      "\",\"tot_vipidevol\":\"" + Aux.ConverterDecimalString(myICMSTot.vIPIDevol) +
                      "\",\"tot_vpis\":\"" + Aux.ConverterDecimalString(myICMSTot.vPIS) +
                      "\",\"tot_vcofins\":\"" + Aux.ConverterDecimalString(myICMSTot.vCOFINS) +
                      "\",\"tot_voutros\":\"" + Aux.ConverterDecimalString(myICMSTot.vOutro) +
                      "\",\"tot_vnf\":\"" + Aux.ConverterDecimalString(myICMSTot.vNF) +
                      "\",\"tot_vtot_trib\":\"" + Aux.ConverterDecimalString(myICMSTot.vTotTrib) +
                      "\",\"tot_vfcp\":\"" + Aux.ConverterDecimalString(myICMSTot.vFCP) +
                      "\",\"tot_vfcpst\":\"" + Aux.ConverterDecimalString(myICMSTot.vFCPST) +
                      "\",\"tot_vfcpstret\":\"" + Aux.ConverterDecimalString(myICMSTot.vFCPSTRet) + "\"}]";
                return mySTR;
            }
            catch (Exception e)
            {
                // On any error it shows the exception and returns an empty string instead of JSON.
                MessageBox.Show(e.ToString());
            }
            return "";
        }
        //**************************  FIM DO METODO QUE INSERE O Cabeçalho  ******************** 
    }
}
