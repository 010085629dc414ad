/*
 * Runs a WPF window for reserved stock. It lists reservation rows, adds a reservation for a
 * product picked in a product dialog, changes a reservation's quantity, and returns a reservation
 * to its original stock. The field InsertOuEdit is set by the add and edit buttons and read by the
 * OK button to choose between inserting and updating. Selecting a row records Id_Produto and
 * QtdInicial, which the photo, save and OK handlers then use. Every quantity change is written as
 * a pair of opposite stock movements, one against the fixed value 4 and one against the item's
 * ax_padrao. The string Tags on the button images act as the enabled and mode flags.
 */
using EvreVik.Selects;
using EvreVik.sql_Insert;
using Npgsql;
using SharedList;
using SharedVariables;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using ViewModel;

namespace EvreVik
{
    /// <summary>
    /// Lógica interna para cad_estoque_reservado.xaml
    /// </summary>
    public partial class cad_estoque_reservado : Window
    {
        /// <summary>
        /// Loads the product photo, both as an image and as raw bytes, from the database for
        /// CarregaFoto and SalvarFoto_Click.
        /// </summary>
        private classFoto auxFoto = new classFoto();
        /// <summary>
        /// Runs raw SQL text. Used for the update and delete statements on estoque_prod_reservado.
        /// </summary>
        private ClassUpdate sql = new ClassUpdate();
        /// <summary>
        /// Writes stock movements and new reservation rows.
        /// </summary>
        private InsertEstoque eIEstoq = new InsertEstoque();
        /// <summary>
        /// Loads the reservation list and the highest reservation id. The list it holds also drives
        /// the button state in Habilitado.
        /// </summary>
        private SelectEstoque sEstoque = new SelectEstoque();
        private classAuxiliarTelas Aux = new classAuxiliarTelas();
        /// <summary>
        /// Shared application object. Its Produto collection carries the products chosen in the
        /// Tabela_Produto dialog.
        /// </summary>
        readonly App app = Application.Current as App;

        /// <summary>
        /// Product id of the selected grid row, set in GridTabProduto_SelectionChanged. It stays at
        /// the last value when the selection becomes null.
        /// </summary>
        private int Id_Produto = 0;
        /// <summary>
        /// Mode flag: "I" while adding, "E" while editing, "" when idle. Habilitado(false) and the
        /// end of btnOk_Click reset it.
        /// </summary>
        private string InsertOuEdit = "";

        /// <summary>
        /// Quantity of the selected row when it was selected. btnOk_Click uses it as the baseline
        /// to work out how much was added or removed.
        /// </summary>
        decimal QtdInicial = 0;

        public cad_estoque_reservado()
        {
            InitializeComponent();
            // BuscaProduto is async void and is not awaited, so the window opens before the list
            // has loaded.
            BuscaProduto();
        }

        private void CarregaFoto()
        {
            // The thread only posts work to the dispatcher. The photo fetch and every control
            // update run on the UI thread, because WPF controls can only be touched there.
            var threadFoto = new Thread(new ThreadStart(() =>
            {
                Thread.CurrentThread.IsBackground = true;
                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                new Action(async () =>
                {
                    LoaderImage2.Visibility = Visibility.Visible;
                    myFoto.Source = await auxFoto.SelectFoto(Id_Produto, apps.StrConn);

                    // When no photo is stored, the bundled placeholder image is shown instead.
                    if (myFoto.Source == null)
                    {
                        myFoto.Source = new BitmapImage(new Uri("pack://application:,,,/Icons;component/ImagensComum/semfoto.png", UriKind.RelativeOrAbsolute));
                    }

                    LoaderImage2.Visibility = Visibility.Hidden;
                }));
            }));

            threadFoto.Start();
        }

        private void edtBusca_KeyUp(object sender, KeyEventArgs e)
        {
            // Only the Enter key starts a search. Other keys just edit the search text.
            if (e.Key == Key.Return)
            {
                BuscaProduto();
            }
        }

        private void btnPesquisa_Click(object sender, RoutedEventArgs e)
        {
            BuscaProduto();
        }

        private void chkColunaBusca_Unchecked(object sender, RoutedEventArgs e)
        {
            // Hides the filter panel and the checkbox itself, and clears its check state.
            gridFiltrar.Visibility = Visibility.Hidden;
            chkColunaBusca.Visibility = Visibility.Hidden;
            chkColunaBusca.IsChecked = false;
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            Habilitado(true);
            // Insert mode is set before the dialog opens. If the dialog is cancelled, the else
            // branch undoes it.
            InsertOuEdit = "I";

            gridDetalhe.Visibility = Visibility.Visible;

            Tabela_Produto Cons_Prod = new Tabela_Produto();
            Cons_Prod.Owner = this.Owner;
            Cons_Prod.Width = 800;
            Cons_Prod.Height = 400;
            Cons_Prod.btnOk.Visibility = Visibility.Visible;
            Cons_Prod.ResizeMode = ResizeMode.NoResize;
            if (Cons_Prod.ShowDialog() == true)
            {
                // Every product in app.Produto overwrites the same text boxes, so if several were
                // picked, the last one is shown.
                foreach (classProduto dr in app.Produto)
                {
                    edtCodigo.Text = dr.codigo;
                    edtDesc.Text = dr.descricao;

                    edtQtd.Focus();
                    edtQtd.SelectAll();
                }
            }
            else
            {
                gridDetalhe.Visibility = Visibility.Hidden;
                Habilitado(false);
                InsertOuEdit = "";
            }
        }

        private void btnEditar_Click(object sender, RoutedEventArgs e)
        {
            // "D" is the disabled Tag set by Habilitado.
            if (imgEditar.Tag.Equals("D")) return;

            classEstoqReservado Item = (GridTabProduto.SelectedItem as classEstoqReservado);
            if (Item == null)
            {
                MessageBox.Show("Selecione um item na lista para editar.", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                // The lock applies only when the PDG_ESTOQUE screen entry has permissao false.
                // Users without that entry, or with permissao true, can edit rows linked to an NFe
                // or a production order.
                foreach (PermissaoTelas dr in appl.uPermissaoTelas)
                {
                    if (dr.cod_tela.Equals("PDG_ESTOQUE"))
                    {
                        if (dr.permissao == false)
                        {
                            if (Item.id_nfe > 0)
                            {
                                MessageBox.Show("Não é possível editar um produto que foi requisitado pela NFe. Produto requisitado pela NFe só é modificado pela própia NFe.", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                                return;
                            }
                            else if (Item.id_pedido > 0)
                            {
                                MessageBox.Show("Não é possível editar um produto que foi requisitado pela Ordem de Produção. Produto requisitado pela Ordem de Produção só é modificado pela própia Ordem de Produção.", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                                return;
                            }
                        }
                    }
                }

                gridDetalhe.Visibility = Visibility.Visible;

                edtCodigo.Text = Item.codigo;
                edtDesc.Text = Item.descricao;
                // The quantity comes from the row. QtdInicial was already set to the same value
                // when the row was selected.
                edtQtd.Text = Item.qtd.ToString();

                edtQtd.Focus();
                edtQtd.SelectAll();

                Habilitado(true);
                InsertOuEdit = "E";

            }
        }

        private async void btnOk_Click(object sender, RoutedEventArgs e)
        {
            int id = 0;
            if (imgOk.Tag.Equals("D")) return;

            // Blank input is rejected here. Other non-numeric text goes to
            // Aux.ConverterParaDecimal as is.
            if (edtQtd.Text.Trim().Equals(""))
            {
                MessageBox.Show("É Obrigatório informar uma quantidade.", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            if (InsertOuEdit.Equals("E"))
            {
                classEstoqReservado Item = (GridTabProduto.SelectedItem as classEstoqReservado);
                if (Item == null) return;
                id = Item.id;

                // Only the difference is moved. Example: QtdInicial 10 and new value 15 give
                // QtdFinal 5, which is an "E" movement of 5 on 4, an "S" movement of 5 on
                // ax_padrao, and qty + 5. If the values are equal, neither branch runs and nothing
                // is written.
                if (QtdInicial < Aux.ConverterParaDecimal(edtQtd.Text))
                {
                    decimal QtdFinal = Aux.ConverterParaDecimal(edtQtd.Text) - QtdInicial;
                    if (QtdFinal > 0)
                    {
                        //coloca no estoque
                        await eIEstoq.InsertEstoqueMovimentos(apps.StrConn, "E", "M",
                                                                    Item.id_prod, QtdFinal,
                                                                    4, "ALTERAÇÃO DO ESTOQUE RESERVADO", apps.id_user, "", 0);

                        await eIEstoq.InsertEstoqueMovimentos(apps.StrConn, "S", "M",
                                                                    Item.id_prod, QtdFinal,
                                                                    Item.ax_padrao, "ALTERAÇÃO DO ESTOQUE RESERVADO", apps.id_user, "", 0);

                        // The decimal's comma is replaced with a dot so the literal has the
                        // decimal point SQL expects, for example 2,5 becomes '2.5'.
                        await sql.ExcSql(apps.StrConn, "update estoque_prod_reservado set qtd = qtd + '" + QtdFinal.ToString().Replace(",", ".") + "' where id ='" + Item.id.ToString() + "'");
                    }
                }
                else if (QtdInicial > Aux.ConverterParaDecimal(edtQtd.Text))
                {
                    // Mirror of the increase case. Example: QtdInicial 10 and new value 6 give
                    // QtdFinal 4, which is an "S" movement on 4, an "E" movement on ax_padrao, and
                    // qty - 4.
                    decimal QtdFinal = QtdInicial - Aux.ConverterParaDecimal(edtQtd.Text);
                    if (QtdFinal > 0)
                    {
                        //tira do estoque
                        await eIEstoq.InsertEstoqueMovimentos(apps.StrConn, "S", "M",
                                                                    Item.id_prod, QtdFinal,
                                                                    4, "ALTERAÇÃO DO ESTOQUE RESERVADO", apps.id_user, "", 0);

                        await eIEstoq.InsertEstoqueMovimentos(apps.StrConn, "E", "M",
                                                                    Item.id_prod, QtdFinal,
                                                                    Item.ax_padrao, "ALTERAÇÃO DO ESTOQUE RESERVADO", apps.id_user, "", 0);

                        await sql.ExcSql(apps.StrConn, "update estoque_prod_reservado set qtd = qtd - '" + QtdFinal.ToString().Replace(",", ".") + "' where id ='" + Item.id.ToString() + "'");
                    }
                }
            }
            else if (InsertOuEdit.Equals("I"))
            {
                // Inserts one reservation per chosen product with the same typed quantity. After
                // each insert, id takes the highest id, so the id that remains after the loop is
                // used to select the new row.
                foreach (classProduto dr in app.Produto)
                {
                    await eIEstoq.InsertReservaDeEstoque(apps.StrConn, dr.ax_padrao,
                                                                        dr.id_prod, Aux.ConverterParaDecimal(edtQtd.Text),
                                                                        apps.id_user);

                    id = await sEstoque.SelectMaxID(apps.StrConn);
                }
            }

            // Reloads the grid, then looks for the row whose id matches the inserted or edited
            // one, so it can be selected and scrolled into view.
            BuscaProduto();

            foreach (classEstoqReservado item in sEstoque.ListEstoqReservado)
            {
                if (item.id == id)
                {
                    GridTabProduto.SelectedItem = item;
                    GridTabProduto.ScrollIntoView(item);
                    GridTabProduto.Focus();
                    break;
                }
            }



            gridDetalhe.Visibility = Visibility.Hidden;
            Habilitado(false);
            InsertOuEdit = "";

            // Clears the quantity so the next add or edit does not start with stale text.
            edtQtd.Text = "";
        }

        private async void btnExcluirCancelar_Click(object sender, RoutedEventArgs e)
        {
            // "CA" is the Tag Habilitado(true) sets while adding or editing. In that state this
            // button cancels instead of deleting, and nothing is written to the database.
            if (imgCancelar.Tag.Equals("CA"))
            {
                InsertOuEdit = "";
                Habilitado(false);
                gridDetalhe.Visibility = Visibility.Hidden;
            }
            else
            {
                classEstoqReservado Item = (GridTabProduto.SelectedItem as classEstoqReservado);
                if (Item == null) return;

                // Same permission lock as in btnEditar_Click, applied to deletion.
                foreach (PermissaoTelas dr in appl.uPermissaoTelas)
                {
                    if (dr.cod_tela.Equals("PDG_ESTOQUE"))
                    {
                        if (dr.permissao == false)
                        {
                            if (Item.id_nfe > 0)
                            {
                                MessageBox.Show("Não é possível Excluir um produto que foi requisitado pela NFe. Produto requisitado pela NFe só é modificado pela própia NFe.", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                                return;
                            }
                            else if (Item.id_pedido > 0)
                            {
                                MessageBox.Show("Não é possível Excluir um produto que foi requisitado pela Ordem de Produção. Produto requisitado pela Ordem de Produção só é modificado pela própia Ordem de Produção.", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                                return;
                            }
                        }
                    }
                }

                MessageBoxResult result = MessageBox.Show("Deseja devolver este produto ao seu estoque original?\n\n" + Item.codigo + " - " + Item.descricao, "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
                // The whole row quantity is moved back: out of 4 and into the item's ax_padrao.
                // Then the row is deleted and removed from the local list.
                if (result == MessageBoxResult.Yes)
                {
                    //tira do estoque reservado e coloca no estoque 
                    await eIEstoq.InsertEstoqueMovimentos(apps.StrConn, "S", "M",
                                                                Item.id_prod, Item.qtd,
                                                                4, "RETORNO AO ESTOQUE PADRÃO", apps.id_user, "", 0);

                    //coloca o produto no estoque
                    await eIEstoq.InsertEstoqueMovimentos(apps.StrConn, "E", "M",
                                                                Item.id_prod, Item.qtd,
                                                                Item.ax_padrao, "ENTRADA AO ESTOQUE PADRÃO", apps.id_user, "", 0);

                    await sql.ExcSql(apps.StrConn, "delete from estoque_prod_reservado where id='" + Item.id.ToString() + "';");
                    sEstoque.ListEstoqReservado.Remove(Item);
                }
            }

            // Runs on both the cancel and the delete paths, so the Edit and Cancel Tags follow the
            // list count after any removal.
            Habilitado(false);
        }

        private void btnAtualizar_Click(object sender, RoutedEventArgs e)
        {
            BuscaProduto();
        }

        private async void BuscaProduto()
        {
            // Resets the cancel button to its no-selection delete state before loading. Selecting
            // a row sets it back to "EA".
            imgCancelar.Tag = "ED";
            GridTabProduto.ItemsSource = await sEstoque.ListaEstoqueReservado(apps.StrConn, edtBusca.Text.Trim());
        }

        /// <summary>
        /// When true, enters editing mode: Add, Edit and Refresh are disabled, OK is enabled, and
        /// Cancel becomes a cancel button. When false, Edit and delete are enabled only if the
        /// reservation list has rows, and the mode flag is cleared.
        /// </summary>
        private void Habilitado(bool HB)
        {
            if(HB)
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
                if (sEstoque.ListEstoqReservado.Count > 0) imgEditar.Tag = "A"; else imgEditar.Tag = "D";
                imgOk.Tag = "D";
                if (sEstoque.ListEstoqReservado.Count > 0) imgCancelar.Tag = "EA"; else imgCancelar.Tag = "ED";
                imgAtualizar.Tag = "A";
                InsertOuEdit = "";
            }
        }

        private async void SalvarFoto_Click(object sender, RoutedEventArgs e)
        {
            classEstoqReservado Item = (GridTabProduto.SelectedItem as classEstoqReservado);
            if (Item == null) return;

            string folder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);

            try
            {
                // Defaults to the user's Desktop, with a file name built from the product code
                // plus ".jpg".
                Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
                saveFileDialog.InitialDirectory = folder;
                saveFileDialog.FileName = Item.codigo + ".jpg";
                saveFileDialog.Filter = "Imagem file (*.jpg)|*.jpg";
                if (saveFileDialog.ShowDialog() == true)
                {
                    // Writes the photo bytes for Id_Produto, the product of the last selected row.
                    // Any exception, including one from the fetch or the file write, is shown in a
                    // message box.
                    File.WriteAllBytes(saveFileDialog.FileName, await auxFoto.SelectByteFoto(Id_Produto, apps.StrConn));
                    MessageBox.Show("O Arquivo foi salvo no local especificado!", "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }

        private void GridTabProduto_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Passes the wheel event and the grid to mouse.PreviewMouseWheel.
            mouse.PreviewMouseWheel(GridTabProduto, e);
        }

        private void GridTabProduto_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            classEstoqReservado Item = (GridTabProduto.SelectedItem as classEstoqReservado);
            // A null selection, such as after the grid reloads, leaves the previously recorded
            // values in place.
            if (Item == null) return;
            
            Id_Produto = Item.id_prod;
            imgCancelar.Tag = "EA";
            // Records the baseline used by btnOk_Click to work out the quantity difference.
            QtdInicial = Item.qtd;

            CarregaFoto();
        }

        private void mnEscolhaFiltro_Click(object sender, RoutedEventArgs e)
        {
            
        }

        private void CadProduto_Click(object sender, RoutedEventArgs e)
        {
            
        }
    }
}
