/*
 * Manages parts of the product registration window: the wholesale (quantity discount) panel, a
 * client's own price for the product, the restaurant notes (dish description and recipe), the
 * slide-out error list and pasting a product photo. Wholesale rows live in
 * sProduto.ListProdDescQtd and GridAtacado; they are edited through shared text flags.
 * InsertOrEditAtacado is "I", "E" or "" and holds the mode. imgAddDesc.Tag switches the add button
 * between starting a row ("A") and saving it ("O"). imgCancelDesc.Tag records the cancel state.
 * The restaurant notes use Editando and idObs to choose the column and to decide between insert
 * and update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using static EvreVik.ViewModel.classListaErroNFe;
using Npgsql;
using NpgsqlTypes;
using ViewModel;
using System.Windows.Interop;
using System.Drawing.Imaging;
using ZXing;
using System.Windows.Threading;
using BarcodeLib;
using ClosedXML.Excel;
using System.Windows.Controls.Ribbon;
using EvreVik.ViewModel;
using System.Threading;
using System.Windows.Controls.Primitives;
using static ViewModel.Util;
using System.ServiceModel;
using static System.Net.WebRequestMethods;
using Selects;

namespace EvreVik
{
    /// <summary>
    /// Interaction logic for cad_produto.xaml
    /// </summary>
    public partial class cad_produto : Window
    {

        private async System.Threading.Tasks.Task<bool> EditarProdCliente()
        {
            bool Retorno = true;
            classProdCliente Item = GridCliente.SelectedItem as classProdCliente;
            // With nothing selected, an empty grid means there is nothing to save, so it reports
            // success; a non-empty grid with no selection reports failure.
            if (Item == null) { if (GridCliente.Items.Count == 0) return true; return false; }

            // Rows with id 0 or below are skipped and the method returns true without saving.
            if (Item.id > 0)
            {
                object cod_cliente = null;
                string vlr_venda_cliente = "0";
                string qtd_min_venda = "0";

                // Blank inputs become DBNull or "0", so the update never sends an empty string for
                // a numeric column.
                if (edtCodigoC.Text.Trim().Equals("")) cod_cliente = DBNull.Value; else cod_cliente = edtRefCliente.Text.Trim();
                if (edtVlrVendaPadraoC.Value == 0 || edtVlrVendaPadraoC.Value == null) vlr_venda_cliente = "0"; else vlr_venda_cliente = Aux.ReplaceVirgula(edtVlrVendaPadraoC.Value.ToString());
                if (edtLoteC.Text.Trim().Equals("")) qtd_min_venda = "0"; else qtd_min_venda = Aux.ReplaceVirgula(edtLoteC.Text);
                // Writes "0" back into the lot field so the screen matches the value that was
                // saved.
                if (edtLoteC.Text.Trim().Equals("")) edtLoteC.Text = "0";

                // In the web build the row goes through a JSON service call instead of a direct
                // database connection, and a failed call returns false.
                if (SharedVariables.apps.VersaoWeb)
                {
                    String JSon = CriaStringJSonProdCliente(Item.id.ToString());
                    if (!await wProdCliente.InsertOrUpdate("uProdCliente", JSon)) return false;
                }
                else
                {
                    using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
                    {
                        Conex1.Open();
                        string UPDATE = "update produto_cliente set cod_cliente = @cod_cliente, vlr_venda_cliente = @vlr_venda_cliente" +
                            ", qtd_min_venda = @qtd_min_venda, alterado_por = @alterado_por where id = @id";
                        using (NpgsqlCommand pgCom = new NpgsqlCommand(UPDATE, Conex1))
                        {
                            AddParametro(pgCom, "cod_cliente", cod_cliente);
                            AddParametro(pgCom, "vlr_venda_cliente", vlr_venda_cliente);
                            AddParametro(pgCom, "qtd_min_venda", qtd_min_venda);
                            AddParametro(pgCom, "alterado_por", SharedVariables.apps.id_user.ToString());
                            AddParametro(pgCom, "id", Item.id.ToString());
                            // A database failure is emailed, shown to the user and turned into a
                            // false result; the connection and command are still disposed by the
                            // using blocks.
                            try
                            {
                                pgCom.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                email.EnviaErro("Cadastro de Produto - EditarProdCliente() \r\n\r\n\r\n", Convert.ToString(ex.ToString()));
                                MessageBox.Show("Houve um erro ao salvar produto do cliente.", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                                Retorno = false;
                            }
                        }
                    }
                }
            }
            return Retorno;
        }

        /// <summary>
        /// Binds every parameter as NpgsqlDbType.Unknown, so the value is sent as untyped text and
        /// PostgreSQL infers the type from the column. Callers therefore pass numbers as strings,
        /// and a null value is bound as DBNull.
        /// </summary>
        private static void AddParametro(NpgsqlCommand cmd, string nome, object valor)
        {
            cmd.Parameters.Add(new NpgsqlParameter(nome, NpgsqlDbType.Unknown) { Value = valor ?? DBNull.Value });
        }

        private async System.Threading.Tasks.Task<bool> ExecutaSqlObs(string SQL, string obs, string id)
        {
            try
            {
                using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
                {
                    await Conex1.OpenAsync();
                    using (NpgsqlCommand pgCom = new NpgsqlCommand(SQL, Conex1))
                    {
                        AddParametro(pgCom, "obs", obs);
                        AddParametro(pgCom, "id", id);
                        await pgCom.ExecuteNonQueryAsync();
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                // The error label names btnOKInfo_Click, the caller of this method in this code.
                email.EnviaErro("Cadastro de Produto - btnOKInfo_Click() \r\n\r\n\r\n", Convert.ToString(ex.ToString()));
                MessageBox.Show("Houve um erro ao salvar as informações do produto.", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                return false;
            }
        }

        /// <summary>
        /// Toggles the error panel between 0 and 450 pixels wide. Opening it clears the list
        /// selection and moves focus into it, so that ListErros_LostFocus can close it later.
        /// </summary>
        private void ButtonOpenMenu_Click(object sender, RoutedEventArgs e)
        {
            if (GridMenuAba.Width == 450)
            {
                GridMenuAba.Width = 0;
                imgMenu.Visibility = Visibility.Visible;
            }
            else 
            { 
                imgMenu.Visibility = Visibility.Visible; 
                ListErros.SelectedIndex = -1;
                GridMenuAba.Width = 450;
                GridMenuAba.Focus(); 
            }
        }

        private void btnExcItemList_Click(object sender, RoutedEventArgs e)
        {
            // Each row's delete button takes the error object from its DataContext, which is the
            // item the row is bound to.
            Button btn = (Button)sender;
            var dc = (classListaErroNFe)btn.DataContext;
            Erros.Remove(dc);
            // Refresh redraws the list so the removed item disappears from the screen.
            ListErros.Items.Refresh();
            // The panel collapses once the last error is removed.
            if (Erros.Count == 0) GridMenuAba.Width = 0;
        }

        private void ListErros_LostFocus(object sender, RoutedEventArgs e)
        {
            GridMenuAba.Width = 0;
        }

        private void mnHistoricoPreco_Click(object sender, RoutedEventArgs e)
        {
            classProdCliente Item = GridCliente.SelectedItem as classProdCliente;
            if (Item == null)
                return;

            // The history dialog receives the product code typed on screen plus the product and
            // client ids from the selected row. It is owned by this window's owner.
            var tela = new HistoricoPrecoVenda(edtCodigo.Text.Trim(), Item.id_prod, Item.id_clifor) { Owner = this.Owner };
            tela.ShowDialog();
        }

        private void Progress(bool Visivel)
        {
            // The background thread only posts the change to the UI dispatcher. The visibility
            // update therefore runs later on the UI thread, not during this call.
            new System.Threading.Thread(() =>
            {
                System.Threading.Thread.CurrentThread.IsBackground = true;
                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                {
                    if (Visivel)
                        this.CarregaProgresBar.Visibility = Visibility.Visible;
                    else
                        this.CarregaProgresBar.Visibility = Visibility.Hidden;
                }));
            }).Start();
        }

        private async void btnDescPrato_Click(object sender, RoutedEventArgs e)
        {
            // "D" in both the icon tag and Editando tells btnOKInfo_Click to write the desc_prato
            // column.
            this.IconRestObs.Tag = "D";
            var Valores = await sProduto.BuscaObsDoProduto(SharedVariables.apps.StrConn, this.Id_Produto);
            // idObs keeps the id of the note row that was found; btnOKInfo_Click inserts when it
            // is 0 and updates when it is positive.
            this.idObs = Aux.StringToInt(Valores["id"]);
            Editando = "D";
            this.txtTituloObs.Text = "Descrição do Prato";
            this.edtObs.Text = Valores["desc_prato"];
            this.gridObs.Visibility = Visibility.Visible;
        }

        private async void btnReceita_Click(object sender, RoutedEventArgs e)
        {
            // "R" makes the save write the receita column; the same note row is read for both
            // buttons.
            this.IconRestObs.Tag = "R";
            var Valores = await sProduto.BuscaObsDoProduto(SharedVariables.apps.StrConn, this.Id_Produto);
            this.idObs = Aux.StringToInt(Valores["id"]);
            Editando = "R";
            this.txtTituloObs.Text = "Receita";
            this.edtObs.Text = Valores["receita"];
            this.gridObs.Visibility = Visibility.Visible;        
        }

        private async void btnOKInfo_Click(object sender, RoutedEventArgs e)
        {
            string Campo = "";
            // Campo is always one of two fixed column names, chosen by Editando. Any value other
            // than "D" means the receita column.
            if (Editando.Equals("D"))
                Campo = "desc_prato";
            else
                Campo = "receita";

            // With no note row yet, a new one is inserted and @id carries the product id.
            if (this.idObs == 0)
            {
                string SQL = "insert into produto_obs_restaurante (" +  Campo + ", id_prod) values (@obs, @id);";
                if (!await ExecutaSqlObs(SQL, this.edtObs.Text.Trim(), this.Id_Produto.ToString())) return;
            }
            else if( this.idObs > 0)
            {
                // An existing row is updated by its own id (idObs), not by the product id.
                string SQL = "update produto_obs_restaurante set " + Campo + " = @obs where id = @id;";
                // On a failed save the method returns early, which leaves the panel open with the
                // typed text intact.
                if (!await ExecutaSqlObs(SQL, this.edtObs.Text.Trim(), this.idObs.ToString())) return;
            }
            // Clearing idObs and the text after saving keeps the next open from reusing stale
            // state. A negative idObs skips both statements but still reaches this reset.
            this.idObs = 0;
            this.edtObs.Text = "";
            this.gridObs.Visibility = Visibility.Hidden;
        }

        private void btnCancelInfo_Click(object sender, RoutedEventArgs e)
        {
            this.idObs = 0;
            this.edtObs.Text = "";
            this.gridObs.Visibility = Visibility.Hidden;
        }

        private async void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // A tag of "D" on imgOk blocks the paste shortcut entirely.
            if (this.imgOk.Tag.Equals("D")) return;

            if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && e.Key == Key.V)
            {
                if (System.Windows.Clipboard.ContainsImage())
                {
                    // The WinForms clipboard returns a System.Drawing image. It is converted to a
                    // PNG-based ImageSource, scaled to 160×160 and stored in FotoParaSalvar before
                    // SalvaFoto writes it.
                    var img = System.Windows.Forms.Clipboard.GetImage();
                    var bmp = auxFoto.ToImageSource(img, ImageFormat.Png);
                    this.myFoto.Source = bmp;
                    this.FotoParaSalvar = auxFoto.CreateResizedImage(bmp, 160, 160, 0);
                    this.myFoto.Source = this.FotoParaSalvar;
                    await SalvaFoto();
                }
            }

        }

        private void btnImageAjuda_Click(object sender, RoutedEventArgs e)
        {
        }

        private void chkAtacado_Checked(object sender, RoutedEventArgs e)
        {
            // Only reacts while the second tab (index 1) is selected.
            if (myTab.SelectedIndex != 1) return;

            // When discount rows already exist, it only expands the group to 392 and shows the
            // buttons.
            if (sProduto.ListProdDescQtd != null && sProduto.ListProdDescQtd.Count > 0)
            {
                this.GrupoAtacado.Height = 392;
                this.BtnsAtacado.Visibility = Visibility.Visible;
            }
            else
            {
                // Otherwise the fields are cleared and HabilitaAtacado runs before the mode
                // becomes "I". It therefore enables the fields only if the product is in edit mode
                // (InsertOuEdite "E") or the previous wholesale mode was "E".
                LimparAtacado();
                HabilitaAtacado();
                InsertOrEditAtacado = "I";
            }

        }

        private void HabilitaAtacado()
        {
            // Fields are unlocked only in product edit mode or wholesale edit mode, and only while
            // the wholesale box is checked.
            if (InsertOuEdite.Equals("E") || InsertOrEditAtacado.Equals("E")) 
            {
                if (this.chkAtacado.IsChecked == true)
                {
                    this.GrupoAtacado.Height = 392;
                    this.BtnsAtacado.Visibility = Visibility.Visible;
                }
                else
                    return;

                TrocaCor(this.cbxAtacadoDtInicial, true);
                TrocaCor(this.cbxAtacadoDtFinal, true);
                TrocaCor(this.edtQtdAtacado, true);
                TrocaCor(this.edtDescAtacado, true);
                TrocaCor(this.edtVlrVendaAtacado, true);
                TrocaCor(this.btnCalcDescAtacado, true);
                TrocaCor(this.btnCalcVlrAtacado, true);

                // The grid is disabled while a row is being typed, so a selection change cannot
                // overwrite the fields through RestauraVlrAtacado.
                this.GridAtacado.IsEnabled = false;
                this.cbxAtacadoDtInicial.IsEnabled = true;
                this.cbxAtacadoDtFinal.IsEnabled = true;
                this.edtQtdAtacado.IsReadOnly = false;
                this.edtDescAtacado.IsReadOnly = false;
                this.edtVlrVendaAtacado.IsReadOnly = false;
                this.txtAtacado.FontWeight = FontWeights.Bold;
                // "O" turns the next click on the add button into a save instead of a new row.
                imgAddDesc.Tag = "O";
            }

        }

        private void LimparAtacado()
        {
            this.cbxAtacadoDtInicial.SelectedDate = null;
            this.cbxAtacadoDtFinal.SelectedDate = null;
            this.edtQtdAtacado.Text = "";
            this.edtDescAtacado.Value = 0;
            this.edtVlrVendaAtacado.Value = 0;
        }

        private void chkAtacado_Unchecked(object sender, RoutedEventArgs e)
        {
            // Shrinks the group back from 392 to 321 and locks the fields.
            this.GrupoAtacado.Height = 321;
            this.BtnsAtacado.Visibility = Visibility.Hidden;
            this.txtAtacado.FontWeight = FontWeights.Normal;
            DesabilitaCamposAtacado();
        }

        private void mnEditarAtacado_Click(object sender, RoutedEventArgs e)
        {
            // Edit mode with cancel tag "CA"; HabilitaAtacado then unlocks the fields for the
            // selected row.
            InsertOrEditAtacado = "E";
            this.imgCancelDesc.Tag = "CA";
            HabilitaAtacado();
        }

        private void edtDescAtacado_KeyUp(object sender, KeyEventArgs e)
        {
        }

        private void edtDescAtacado_LostFocus(object sender, RoutedEventArgs e)
        {
            // The discount is a fraction of the normal sale price. For a price of 10 and a
            // discount of 0.15: 10 - 10 × 0.15 = 8.5. A null price gives a null result through
            // lifted arithmetic.
            if (this.edtDescAtacado.Value == null) this.edtDescAtacado.Value = 0;
            this.edtVlrVendaAtacado.Value = this.edtVlrVenda.Value - (this.edtVlrVenda.Value * this.edtDescAtacado.Value); 
        }

        private void edtVlrVendaAtacado_LostFocus(object sender, RoutedEventArgs e)
        {
            if (this.edtDescAtacado.Value == null) this.edtDescAtacado.Value = 0;
            // Leaving the price field recomputes it from the discount. A price typed without
            // pressing Return is therefore replaced by the discount-derived value.
            this.edtVlrVendaAtacado.Value = this.edtVlrVenda.Value - (this.edtVlrVenda.Value * this.edtDescAtacado.Value);
        }

        private void edtVlrVendaAtacado_KeyUp(object sender, KeyEventArgs e)
        {
            // On Return the discount is derived back from the typed price. For a wholesale price
            // of 8.5 and a normal price of 10: (100 - 850 / 10) / 100 = (100 - 85) / 100 = 0.15.
            int ConstCem = 100;
            if (e.Key == Key.Return || e.Key == Key.Return)
                this.edtDescAtacado.Value = (ConstCem  - ((this.edtVlrVendaAtacado.Value * ConstCem) / this.edtVlrVenda.Value)) / ConstCem;
        }

        private void GridAtacado_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // The context menu (edit and delete) is shown only when discount rows exist.
            if (sProduto.ListProdDescQtd != null && sProduto.ListProdDescQtd.Count > 0)
                this.ContextMenuAtacado.Visibility = Visibility.Visible;
            else
                this.ContextMenuAtacado.Visibility = Visibility.Hidden;
        }

        private void GridAtacado_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            global::ViewModel.mouse.PreviewMouseWheel(GridAtacado, e);
        }

        private void GridAtacado_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            RestauraVlrAtacado();
        }

        private void RestauraVlrAtacado()
        {
            // Copies the selected row into the input fields and recomputes the wholesale price
            // from the stored discount, using the current normal price.
            ClassProdDescQtd dr = GridAtacado.SelectedItem as ClassProdDescQtd;
            if (dr == null) return;

            this.cbxAtacadoDtInicial.SelectedDate = dr.data_ini;
            this.cbxAtacadoDtFinal.SelectedDate = dr.data_fim;
            this.edtQtdAtacado.Text = dr.qtd.ToString();
            this.edtDescAtacado.Value = dr.prc_desconto;
            this.edtVlrVendaAtacado.Value = this.edtVlrVenda.Value - (this.edtVlrVenda.Value * this.edtDescAtacado.Value);
            // Sets "EA" only outside insert and edit mode, so a selection during editing does not
            // change the cancel state.
            if (InsertOrEditAtacado.Equals("")) this.imgCancelDesc.Tag = "EA";
        }

        private async void mnExcluirItemAtacado_Click(object sender, RoutedEventArgs e)
        {
            ClassProdDescQtd item = GridAtacado.SelectedItem as ClassProdDescQtd;
            if (item == null) return;

            MessageBoxResult result = MessageBox.Show("Deseja apagar este valor de atacado?", "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
            switch (result)
            {
                case MessageBoxResult.Yes:

                    // The row is removed from the in-memory list only after the database delete
                    // reports success.
                    if (await Update.ExcSql(SharedVariables.apps.StrConn, "delete from produto_desc_qtd where id='" + item.id.ToString() + "';"))
                    {
                        sProduto.ListProdDescQtd.Remove(item);
                        if (sProduto.ListProdDescQtd != null && sProduto.ListProdDescQtd.Count > 0) 
                        {
                            // "CD" is set only while other rows remain after the removal.
                            this.imgCancelDesc.Tag = "CD";
                        }
                    }

                    break;
            }

        }

        private void btnCalcDescAtacado_Click(object sender, RoutedEventArgs e)
        {
            // The calculator popups open and close only while Habilit is true.
            if (Habilit == true)
            {
                if (edtDescAtacado.IsOpen == true)
                    edtDescAtacado.IsOpen = false;
                else
                    edtDescAtacado.IsOpen = true;
            }
        }

        private void btnCalcVlrAtacado_Click(object sender, RoutedEventArgs e)
        {
            if (Habilit == true)
            {
                if (edtVlrVendaAtacado.IsOpen == true)
                    edtVlrVendaAtacado.IsOpen = false;
                else
                    edtVlrVendaAtacado.IsOpen = true;
            }
        }

        private async void btnAddDesconto_Click(object sender, RoutedEventArgs e)
        {
            // With tag "A" the button starts a new row; with any other tag it validates and saves.
            if (this.imgAddDesc.Tag.Equals("A"))
            {
                InsertOrEditAtacado = "I";
                if (sProduto.ListProdDescQtd != null && sProduto.ListProdDescQtd.Count > 0)
                {
                    // The loop breaks after the first element, so the new row starts with the
                    // dates of the first existing discount.
                    foreach (var item in sProduto.ListProdDescQtd)
                    {
                        this.cbxAtacadoDtInicial.SelectedDate = item.data_ini;
                        this.cbxAtacadoDtFinal.SelectedDate = item.data_fim;
                        break;
                    }
                }
                else
                {
                    this.cbxAtacadoDtInicial.SelectedDate = null;
                    this.cbxAtacadoDtFinal.SelectedDate = null;
                }

                this.edtQtdAtacado.Text = "";
                this.edtDescAtacado.Value = 0;
                this.edtVlrVendaAtacado.Value = 0;
                GridAtacado.IsEnabled = false;
                // Mode is already "I" here, so the fields unlock only when the product itself is
                // in edit mode (see HabilitaAtacado).
                HabilitaAtacado();
                this.imgCancelDesc.Tag = "CA";
            }
            else
            {
                if (!this.ValidaAtacado())
                    return;

                // A mode of "" or anything else skips both saves but still locks the fields below.
                if (InsertOrEditAtacado.Equals("I"))
                {
                    if (!await GravarAtacado()) return;
                }
                else if (InsertOrEditAtacado.Equals("E"))
                {
                    if (!await this.EditarAtacado()) return;
                }

                DesabilitaCamposAtacado();
                // The cancel tag becomes "EA" when a grid row is selected, which GravarAtacado
                // arranges after an insert, and "CA" otherwise.
                dynamic de = GridAtacado.SelectedItem;
                ClassProdDescQtd item  = de as ClassProdDescQtd;
                if (item == null)
                    this.imgCancelDesc.Tag = "CA";
                else
                    this.imgCancelDesc.Tag = "EA";
            }
        }

        private bool ValidaAtacado()
        {
            if (this.cbxAtacadoDtInicial.SelectedDate == null)
            {
                MessageBox.Show("A data inicial é de preenchimento obrigatório!", "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                this.cbxAtacadoDtInicial.IsDropDownOpen = true;
                return false;
            }

            // A blank end date becomes 2199-01-01, which makes the discount effectively
            // open-ended.
            if (this.cbxAtacadoDtFinal.SelectedDate == null)
            {
                this.cbxAtacadoDtFinal.SelectedDate = new DateTime(2199, 01, 01);
            }

            int compare = DateTime.Compare((DateTime)this.cbxAtacadoDtInicial.SelectedDate, (DateTime)this.cbxAtacadoDtFinal.SelectedDate);
            // Compare returns 1 when the start date is later than the end date; equal dates are
            // accepted.
            if (compare == 1)
            {
                MessageBox.Show("A data final não pode ser menor que a data inicial!", "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                this.cbxAtacadoDtFinal.IsDropDownOpen = true;
                return false;
            }

            // The quantity is read from text, so a blank field converts to the same value as a
            // typed zero and is rejected by this check.
            if (Aux.ConverterParaDecimal(this.edtQtdAtacado.Text) == 0)
            {
                MessageBox.Show("A quantidade mínima não pode ser zero!", "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                this.edtQtdAtacado.Focus();
                return false;
            }

            if (this.edtDescAtacado.Value <= 0)
            {
                MessageBox.Show("O valor do desconto não pode ser menor ou igual zero!", "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                this.edtDescAtacado.Focus();
                return false;
            }

            if (this.edtVlrVendaAtacado.Value <= 0)
            {
                MessageBox.Show("O valor de venda não pode ser menor ou igual a zero!", "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                this.edtVlrVendaAtacado.Focus();
                return false;
            }


            return true;
        }

        private async System.Threading.Tasks.Task<bool> GravarAtacado()
        {
            try
            {
                using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
                {
                    Conex1.Open();
                    string INSERT = "insert into produto_desc_qtd (id_prod, qtd, prc_desconto, data_ini, data_fim) " +
                                    "values (@id_prod, @qtd, @prc_desconto, @data_ini, @data_fim) ";

                    using (NpgsqlCommand pgCom = new NpgsqlCommand(INSERT, Conex1))
                    {
                        // Unlike AddParametro, AddWithValue lets Npgsql infer each type from the
                        // .NET value: decimals, the discount value and the nullable dates.
                        pgCom.Parameters.AddWithValue("id_prod", this.Id_Produto);
                        pgCom.Parameters.AddWithValue("qtd", Aux.ConverterParaDecimal(this.edtQtdAtacado.Text));
                        pgCom.Parameters.AddWithValue("prc_desconto", this.edtDescAtacado.Value);
                        pgCom.Parameters.AddWithValue("data_ini", this.cbxAtacadoDtInicial.SelectedDate);
                        pgCom.Parameters.AddWithValue("data_fim", this.cbxAtacadoDtFinal.SelectedDate);
                        pgCom.ExecuteNonQuery();
                        // The largest id in the table is taken as the id of the row just inserted.
                        int id = await sProduto.BuscaMaxIdAtacado(SharedVariables.apps.StrConn);

                        // The grid is reloaded in ascending order. The new row is then found by
                        // id; dynamic is used because ItemsSource is untyped, and the row is
                        // selected, scrolled into view and focused.
                        this.GridAtacado.ItemsSource = await sProduto.BuscaDescontoPorQuantidade(SharedVariables.apps.StrConn, this.Id_Produto, "ASC");

                        foreach (var wDr in this.GridAtacado.ItemsSource)
                        {
                            dynamic ad = wDr;
                            if (ad.id == id)
                            {
                                this.GridAtacado.SelectedItem = ad;
                                this.GridAtacado.ScrollIntoView(ad);
                                this.GridAtacado.Focus();
                            }
                        }

                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is emailed only when MessagemErrosPostgres returns false. The full
                // exception text is shown in every case and the method returns false.
                if (!Aux.MessagemErrosPostgres(ex.ToString()))
                {
                    email.EnviaErro("Cadastro de Produto - GravarAtacado()", Convert.ToString(ex.ToString()));
                }
                MessageBox.Show(ex.ToString());
                return false;
            }
        }

    }
}
