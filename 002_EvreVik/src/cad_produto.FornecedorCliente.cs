/*
 * Lets a WPF product-registration window link a product to suppliers and clients, pick entry and
 * exit CFOP codes, open the barcode editor, and decide whether tax fields are enabled. Supplier
 * and client links are kept in sProduto.ListProdForn and sProduto.ListProdCliente. Rows with id 0
 * are new and get inserted by the Gravar methods. Each save goes either to a web service as a JSON
 * string (when SharedVariables.apps.VersaoWeb is set) or straight to PostgreSQL through Npgsql.
 * The lookup dialogs return their choice through SharedVariables.apps: id_clifor, RazaoSocial,
 * CFOPCod and CFOPDesc are read after ShowDialog returns true. Context-menu handlers set image Tag
 * values to "A" or "D", and the click handlers read them back to allow or block an action.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using ViewModel;

namespace EvreVik
{
    /// <summary>
    /// Interaction logic for cad_produto.xaml
    /// </summary>
    public partial class cad_produto : Window
    {

        #region Fornecedor
        /// <summary>
        /// Inserts every supplier link whose id is still 0 and returns false if a required field is
        /// missing or a save fails. All new rows take their values from the same editor fields on
        /// the supplier tab, so the fields describe the row being added. Rows that already have an
        /// id are skipped here; EditarProdForn updates those.
        /// </summary>
        private async Task<bool> GravarProdForn()
        {
            bool Retorno = true;
            // With no list loaded, nothing is inserted. The result is true only when the grid is
            // empty or the form is in edit mode ("E"). Otherwise it is false.
            if (sProduto.ListProdForn == null)
            {
                gridProdFornecedor.Items.Refresh();
                if (gridProdFornecedor.Items.Count == 0 || InsertOuEditeProdForne.Equals("E"))
                    return true;
                else
                    return false;
            }
            foreach (var c in sProduto.ListProdForn)
            {
                // A blank delivery term is turned into "0" so that the check below and the later
                // decimal conversion both see a number.
                if (edtPrazo.Text.Trim().Equals(""))
                    edtPrazo.Text = "0";

                // A nonzero term needs a term type. Without one the method stops before saving
                // anything for this row, switches to tab index 4 and opens the combo box so the
                // user can choose.
                if(!edtPrazo.Text.Trim().ToString().Equals("0"))
                {
                    if(cbxTipoPrazo.SelectedIndex == -1)
                    {
                        MessageBox.Show("O Campo \"Tipo Prazo\" deve ser informado!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        myTab.SelectedIndex = 4;
                        cbxTipoPrazo.IsDropDownOpen = true;
                        return false;
                    }
                }

                bool forne_padrao = false;
                // The list item stores the default-supplier flag as text. Only "T" becomes true;
                // any other value, including "F", is saved as false.
                if (c.forne_padrao.Equals("T"))
                    forne_padrao = true;

                if (edtLote.Text.Trim().Equals("")) edtLote.Text = "0";

                // Only new rows are saved. After a successful insert the id is filled in, so
                // calling this method again does not insert the row twice.
                if (c.id == 0)
                {
                    if (SharedVariables.apps.VersaoWeb)
                    {
                        // The JSON carries id "0" to mark an insert. The web call is told which
                        // operation to run by the "iProdFonec" name.
                        string JSon = CriaJSonProdForn("0", forne_padrao.ToString());

                        if (await wProdForn.InsertOrUpdate("iProdFonec", JSon))
                        {
                            // The new key is read back as the highest id in produto_fornecedor and
                            // stored on the list item.
                            c.id = await sAuxDiversos.MaxIdProdForn(SharedVariables.apps.StrConn);
                            // On the web path Retorno is reassigned for every new row, so the
                            // returned value follows the last row handled this way.
                            Retorno = true;
                        }
                        else
                            Retorno = false;
                    }
                    else
                    {
                        // Each new row opens and disposes its own connection, using the connection
                        // string shared through SharedVariables.apps.
                        using (Npgsql.NpgsqlConnection Conex1 = new Npgsql.NpgsqlConnection(SharedVariables.apps.StrConn))
                        {
                            Conex1.Open();
                            string INSERT = "insert into produto_fornecedor (id_prod, id_clifor, cod_fornecedor, vlr_padrao_compra, qtd_min_compra, forne_padrao, prazo_entrega, tipo_prazo)"
                                    + " values ( @id_prod, @id_clifor, @cod_fornecedor, @vlr_padrao_compra, @qtd_min_compra, @forne_padrao, @prazo_entrega, @tipo_prazo ) ";

                            using (Npgsql.NpgsqlCommand pgCom = new Npgsql.NpgsqlCommand(INSERT, Conex1))
                            {
                                // The link ties the current product to the supplier held in
                                // SharedVariables.apps.id_clifor, the value left there by the
                                // supplier lookup.
                                pgCom.Parameters.AddWithValue("id_prod", Id_Produto);
                                pgCom.Parameters.AddWithValue("id_clifor", SharedVariables.apps.id_clifor);
                                if (edtCodigoF.Text.Trim().Equals(""))
                                    pgCom.Parameters.AddWithValue("cod_fornecedor", DBNull.Value);
                                else
                                    pgCom.Parameters.AddWithValue("cod_fornecedor", edtRefForn.Text.Trim());

                                // A null or zero cost is written as 0. Any other value goes
                                // through its string form and Aux.ConverterParaDecimal.
                                if (edtCustoPadraoF.Value == null || edtCustoPadraoF.Value == 0 || edtCustoPadraoF.Value == null)
                                    pgCom.Parameters.AddWithValue("vlr_padrao_compra", 0);
                                else
                                    pgCom.Parameters.AddWithValue("vlr_padrao_compra", Aux.ConverterParaDecimal(edtCustoPadraoF.Value.ToString()));

                                pgCom.Parameters.AddWithValue("qtd_min_compra", Aux.ConverterParaDecimal(edtLote.Text.ToString()));
                                pgCom.Parameters.AddWithValue("forne_padrao", forne_padrao);

                                pgCom.Parameters.AddWithValue("prazo_entrega", Aux.ConverterParaDecimal(edtPrazo.Text.Trim().ToString()));
                                // Only the first character of the combo box's displayed text is
                                // stored as the term type. A blank selection is stored as NULL.
                                if (cbxTipoPrazo.SelectedIndex == -1)
                                    pgCom.Parameters.AddWithValue("tipo_prazo", DBNull.Value);
                                else
                                    pgCom.Parameters.AddWithValue("tipo_prazo", cbxTipoPrazo.Text.Substring(0, 1));

                                // A failed insert is mailed through email.EnviaErro, shown to the
                                // user and written to the debug output. The method then moves on
                                // to the next row and returns false at the end.
                                try
                                {
                                    pgCom.ExecuteNonQuery();

                                    c.id = await sAuxDiversos.MaxIdProdForn(SharedVariables.apps.StrConn);
                                }
                                catch (System.Exception ex)
                                {
                                    email.EnviaErro("Cadastro de Produto - GravarProdForn() \r\n\r\n\r\n", ex.ToString());
                                    MessageBox.Show("Houve um erro ao salvar um fornecedor para este produto.", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    System.Diagnostics.Debug.WriteLine(ex.ToString());
                                    Retorno = false;
                                }
                            }
                        }
                    }
                }
            }
            return Retorno;
        }
        /// <summary>
        /// Builds the web-service payload as a one-element JSON array in which every value is a
        /// quoted string. Text fields are wrapped in single quotes with inner quotes doubled, or
        /// given the bare word null, so the receiving side gets ready-made SQL literals. For
        /// example, a supplier reference of O'Brien becomes 'O''Brien' before JSON escaping.
        /// </summary>
        private string CriaJSonProdForn(string idProdForn, string forne_padrao)
        {
            string JSon = "";
            try
            {
                // Casting edtCustoPadraoF.Value to decimal throws when the field is null. The
                // catch below then shows the exception and the method returns an empty string.
                JSon = @"[{""id"":""" + idProdForn
                                          + @""",""id_prod"":""" + Id_Produto.ToString()
                                          + @""",""id_clifor"":""" + SharedVariables.apps.id_clifor.ToString()
                                          + @""",""cod_fornecedor"":""" + (edtRefForn.Text.Trim().Equals("") ? "null" : "'" + Aux.EscapaJson(edtRefForn.Text.Trim().Replace("'", "''")) + "'")
                                          + @""",""vlr_padrao_compra"":""" + Aux.ConverterDecimalString((decimal)edtCustoPadraoF.Value)
                                          + @""",""qtd_min_compra"":""" + (edtLote.Text.Equals("") == true ? "0" : Aux.ReplaceVirgula(edtLote.Text))
                                          + @""",""forne_padrao"":""" + forne_padrao
                                          + @""",""prazo_entrega"":""" + edtPrazo.Text.Trim().Replace(",", ".")
                                          + @""",""tipo_prazo"":""" + (cbxTipoPrazo.SelectedIndex == -1 ? "null" : "'" + cbxTipoPrazo.Text.Substring(0, 1) + "'")
                                        + "\"}]";

                return JSon;
            }
            catch (Exception e)
            {
                // Any exception while building the string is shown in a message box instead of
                // being passed on, so callers receive "".
                MessageBox.Show(e.ToString());
            }
            return "";
        }
        /// <summary>
        /// Saves the editor fields onto the supplier link selected in GridFornecedor. It returns
        /// false when nothing is selected or a required field is missing, and true without touching
        /// the database when the selected row has no positive id.
        /// </summary>
        private async Task<bool> EditarProdForn()
        {
            bool Retorno = true;
            classProdForncedor Item = GridFornecedor.SelectedItem as classProdForncedor;
            if (Item == null)
                return false;

            if (Item.id > 0)
            {
                // The default flag is taken unchanged from the selected item as text rather than
                // from a check box. The SQL converts it with CAST(@forne_padrao AS boolean).
                string forne_padrao = "";

                forne_padrao = Item.forne_padrao;

                // A blank or "0" delivery term is written back as "0", so only a real nonzero term
                // needs a term type below.
                if (edtPrazo.Text.Trim().Equals("") || edtPrazo.Text.Trim().Equals("0"))
                    edtPrazo.Text = "0";

                if (!edtPrazo.Text.Trim().Equals("0"))
                {
                    if (cbxTipoPrazo.SelectedIndex == -1)
                    {
                        MessageBox.Show("O Campo \"Tipo Prazo\" deve ser informado!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        myTab.SelectedIndex = 4;
                        cbxTipoPrazo.IsDropDownOpen = true;
                        return false;
                    }
                }

                if (edtLote.Text.Trim().Equals("")) edtLote.Text = "0";

                if (SharedVariables.apps.VersaoWeb)
                {
                    string JSon = CriaJSonProdForn(Item.id.ToString(), forne_padrao);

                    // The web path returns the service result directly with "uProdFonec" and the
                    // existing id. It skips the local error handling below.
                    return await wProdForn.InsertOrUpdate("uProdFonec", JSon);
                }
                else
                {
                    using (Npgsql.NpgsqlConnection Conex1 = new Npgsql.NpgsqlConnection(SharedVariables.apps.StrConn))
                    {
                        Conex1.Open();
                        // The update changes the code, cost, minimum quantity, default flag and
                        // delivery fields. id_prod and id_clifor are left as they are, so a link
                        // cannot be moved to another product or supplier.
                        String UPDATE = "update produto_fornecedor set cod_fornecedor = @cod_fornecedor, vlr_padrao_compra = @vlr_padrao_compra"
                        + ", qtd_min_compra = @qtd_min_compra"
                        + ", forne_padrao = CAST(@forne_padrao AS boolean)"
                        + ", prazo_entrega = @prazo_entrega"
                        + ", tipo_prazo = @tipo_prazo"
                        + " where id = @id";

                        using (Npgsql.NpgsqlCommand pgCom = new Npgsql.NpgsqlCommand(UPDATE, Conex1))
                        {
                            if (edtCodigoF.Text.Trim().Equals(""))
                                pgCom.Parameters.AddWithValue("cod_fornecedor", DBNull.Value);
                            else
                                pgCom.Parameters.AddWithValue("cod_fornecedor", edtRefForn.Text.Trim());

                            // A null or zero cost is stored as 0. The null test comes first so the
                            // cast to decimal is reached only when there is a value.
                            if (edtCustoPadraoF.Value == null || (decimal)edtCustoPadraoF.Value == 0)
                                pgCom.Parameters.AddWithValue("vlr_padrao_compra", 0);
                            else
                                pgCom.Parameters.AddWithValue("vlr_padrao_compra", Aux.ConverterParaDecimal(edtCustoPadraoF.Value.ToString()));

                            pgCom.Parameters.AddWithValue("qtd_min_compra", Aux.ConverterParaDecimal(edtLote.Text));
                            // A null flag is sent as an empty string and left to the SQL cast.
                            pgCom.Parameters.AddWithValue("forne_padrao", forne_padrao ?? "");
                            pgCom.Parameters.AddWithValue("prazo_entrega", Aux.ConverterParaDecimal(edtPrazo.Text.Trim()));

                            if (cbxTipoPrazo.SelectedIndex == -1)
                                pgCom.Parameters.AddWithValue("tipo_prazo", DBNull.Value);
                            else
                                pgCom.Parameters.AddWithValue("tipo_prazo", cbxTipoPrazo.Text.Substring(0, 1));

                            pgCom.Parameters.AddWithValue("id", Item.id);

                            try
                            {
                                pgCom.ExecuteNonQuery();
                            }
                            catch (System.Exception ex)
                            {
                                email.EnviaErro("Cadastro de Produto - EditarProdForn() \r\n\r\n\r\n", ex.ToString());
                                // When the error text names the index produto_fornecedor_idx, the
                                // user is told that the same supplier code cannot be registered
                                // twice for one supplier. Any other error is shown in full.
                                if (ex.ToString().Contains("produto_fornecedor_idx"))
                                    MessageBox.Show("Não é possível que um código de fornecedor esteja cadastrado 2 veses para um mesmo fornecedor! ", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                else
                                    MessageBox.Show("Houve um erro ao salvar um fornecedor para este produto." + ex.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                                System.Diagnostics.Debug.WriteLine(ex.ToString());
                                Retorno = false;
                            }
                        }
                    }
                }
            }

            return Retorno;
        }
        /// <summary>
        /// Unlinks the selected supplier from the product after a Yes/No confirmation. The row is
        /// deleted in the database first and then removed from the in-memory list.
        /// </summary>
        private async void mnExcluirItem_Click(object sender, RoutedEventArgs e)
        {
            classProdForncedor Item = GridFornecedor.SelectedItem as classProdForncedor;
            // The "D" tag is set by GridFornecedor_ContextMenuOpening when the form is not enabled
            // for editing, so the menu item does nothing in that state.
            if (Item == null || imgCancelItem.Tag.Equals("D"))
                return;

            MessageBoxResult result = MessageBox.Show("Deseja desvincular este produto: " + edtCodigo.Text + " - " + edtDesc.Text + "\r\npara este fornecedor: " + Item.razaosocial,
                "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
            switch (result)
            {
                case MessageBoxResult.Yes:
                    // The id is placed into the SQL text as a quoted literal. The list and grid
                    // change only when Update.ExcSql reports success.
                    if (await Update.ExcSql(SharedVariables.apps.StrConn, "delete from produto_fornecedor where id ='" + Item.id.ToString() + "'"))
                    {
                        sProduto.ListProdForn.Remove(Item);
                        gridProdFornecedor.Items.Refresh();
                    }

                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Runs before the context menu is shown and records in imgCancelItem.Tag whether deleting
        /// is allowed ("A") or blocked ("D"). mnExcluirItem_Click reads that tag.
        /// </summary>
        private void GridFornecedor_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            if (Habilit)
                imgCancelItem.Tag = "A";
            else
                imgCancelItem.Tag = "D";
        }
        #endregion

        #region Cliente
        /// <summary>
        /// Delete is allowed only while the form is enabled and a client row is selected.
        /// imgDelPrecoCliente.Tag carries the answer to mnExcluirItemCliente_Click.
        /// </summary>
        private void GridCliente_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            if (Habilit)
            {
                if(GridCliente.SelectedItem == null)
                    imgDelPrecoCliente.Tag = "D";
                else
                    imgDelPrecoCliente.Tag = "A";
            }
            else
                imgDelPrecoCliente.Tag = "D";
        }

        /// <summary>
        /// Removes the selected client link after confirmation. The database row is deleted first,
        /// and the item is removed from sProduto.ListProdCliente only when the delete reports
        /// success.
        /// </summary>
        private async void mnExcluirItemCliente_Click(object sender, RoutedEventArgs e)
        {
            classProdCliente Item = GridCliente.SelectedItem as classProdCliente;
            if (Item == null || imgDelPrecoCliente.Tag.Equals("D"))
                return;

            MessageBoxResult result = MessageBox.Show("Deseja remover esse produto: " + edtCodigo.Text + " - " + edtDesc.Text + "\r\n deste Cliente: " + Item.razaosocial,
                "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
            switch (result)
            {
                case MessageBoxResult.Yes:
                    if (await Update.ExcSql(SharedVariables.apps.StrConn, "delete from produto_cliente where id ='" + Item.id.ToString() + "';"))
                    {
                        sProduto.ListProdCliente.Remove(Item);
                    }
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Turns the mouse wheel into row-by-row selection. Wheel up moves to the previous row and
        /// wheel down to the next, limited to the first and last rows.
        /// </summary>
        private void GridCliente_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            int i = GridCliente.SelectedIndex;

            if (e.Delta > 0)
            {
                // With no selection (index -1), wheel up gives -2 and the clamp below sets it to
                // 0. Wheel down gives 0 as well, so either direction selects the first row.
                if (GridCliente.SelectedIndex != 0)
                {
                    i--;
                }
            }
            else
            {
                // At the last row (for example index 2 of 3 items), 2 < 2 is false and the
                // selection stays put.
                if (GridCliente.SelectedIndex < GridCliente.Items.Count - 1)
                {
                    i++;
                }
            }
            if (i < 0)
            {
                i = 0;
            }

            GridCliente.SelectedIndex = i;
        }

        /// <summary>
        /// Shows the selected client link in the detail fields. With no selection it clears those
        /// fields, makes them read-only and switches their colour back with Util.TrocaCor(...,
        /// false).
        /// </summary>
        private void GridCliente_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            classProdCliente Item = GridCliente.SelectedItem as classProdCliente;
            if (Item == null)
            {
                edtRefCliente.Text = "";
                edtLoteC.Text = "";
                txtUniLoteC.Text = "";
                edtVlrVendaPadraoC.Value = 0;
                edtDataUtimaCompC.Text = "";
                edtValorPagoC.Text = "";
                edtQtdVendida.Text = "";
                txtUniCompradaC.Text = "";

                // edtCodigoC and edtQtdVendida are locked here but are not among the fields
                // cleared above.
                edtCodigoC.IsReadOnly = true;
                edtRefCliente.IsReadOnly = true;
                edtLoteC.IsReadOnly = true;
                edtVlrVendaPadraoC.IsReadOnly = true;
                edtDataUtimaCompC.IsReadOnly = true;
                edtValorPagoC.IsReadOnly = true;
                edtQtdVendida.IsReadOnly = true;

                Util.TrocaCor(edtCodigoC, false);
                Util.TrocaCor(edtRefCliente, false);
                Util.TrocaCor(edtLoteC, false);
                Util.TrocaCor(edtVlrVendaPadraoC, false);
                Util.TrocaCor(edtDataUtimaCompC, false);
                Util.TrocaCor(edtValorPagoC, false);
                Util.TrocaCor(edtQtdVendida, false);
            }
            else
            {
                edtRefCliente.Text = Item.cod_cliente;
                edtLoteC.Text = Item.qtd_min_venda.ToString();
                edtVlrVendaPadraoC.Value = Item.vlr_venda_cliente;
                edtDataUtimaCompC.Text = Item.utima_compra;
                // The amount is formatted as currency with CasasDecimais decimal places. With
                // CasasDecimais = 2 the format is "{0:C2}", and the currency symbol follows the
                // current culture.
                edtValorPagoC.Text = String.Format("{0:C" + CasasDecimais.ToString() + "}", Item.vlr_prod);
                edtQtdVendida.Text = Item.utima_qtd_comp.ToString();
                txtUniCompradaC.Text = Item.unid;
            }
        }

        /// <summary>
        /// Opens the client lookup and adds the chosen client to the product as a new, unsaved row
        /// (id 0), then puts the form into client-insert mode. GravarProdCliente later inserts that
        /// row.
        /// </summary>
        private void btnAddCliente_Click(object sender, RoutedEventArgs e)
        {
            if (imgAddCliente.Tag.Equals("D"))
                return;

            // Products whose status text reads "Inativo" cannot get new clients.
            if (Status.Text.Equals("Inativo"))
            {
                MessageBox.Show("Este Produto está marcado como Inativo. Não é possível atribuir um cliente para um produto Inativo!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            BuscaClifor windows = new BuscaClifor { Owner = this.Owner };
            // The lookup leaves the chosen client in SharedVariables.apps.id_clifor and
            // RazaoSocial, which are read once the dialog returns true.
            windows.ParametroInicial("C", "Produto", false);
            bool? result = windows.ShowDialog();

            if (result == true)
            {
                // Only one link per product and client is allowed. A second pick of the same
                // client is refused before anything is added.
                if (sProduto.ListProdCliente.Where(x => x.id_prod == Id_Produto && x.id_clifor == SharedVariables.apps.id_clifor).Count() > 0)
                {
                    MessageBox.Show("Este Cliente já está cadastrado para este produto!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
                // The new row starts with id 0, empty codes, zero prices and quantities, the
                // current time, and the unit from txtUnidCompra.
                sProduto.ListProdCliente.Add(new classProdCliente(0, Id_Produto, "", SharedVariables.apps.id_clifor, SharedVariables.apps.RazaoSocial, "", "", 0, txtUnidCompra.Text, 0, 0, 0, DateTime.Now));
                GridCliente.Items.Refresh();

                // The grid is refreshed first so the new row exists in ItemsSource, then the first
                // row for this client is selected and scrolled into view.
                foreach (classProdCliente Item in GridCliente.ItemsSource)
                {
                    if (Item.id_clifor == SharedVariables.apps.id_clifor)
                    {
                        GridCliente.SelectedItem = Item;
                        GridCliente.ScrollIntoView(Item);
                        GridCliente.Focus();

                        break;
                    }
                }

                // Blocks adding another client until the action ends. It also disables the main
                // add and edit buttons, turns cancel into "CA" and enables OK, so the new row is
                // saved or dropped through those buttons.
                imgAddCliente.Tag = "D";
                TipTilCancelar.Text = "Cancelar Ação";
                TipDetalheCalcelar.Text = "Cancelar está ação neste cadastro, as alterações feitas não serão salvas.";

                // "I" records that the pending client change is an insert. The editor fields are
                // unlocked for the user.
                InsertOuEditeProdCliente = "I";
                Util.TrocaCor(edtRefCliente, true);
                Util.TrocaCor(edtLoteC, true);
                Util.TrocaCor(edtVlrVendaPadraoC, true);
                Util.TrocaCor(btnCalcCustoPadraoC, true);

                edtRefCliente.IsReadOnly = false;
                edtLoteC.IsReadOnly = false;
                edtVlrVendaPadraoC.IsReadOnly = false;

                imgAdd.Tag = "D";
                imgEditar.Tag = "D";
                imgCancelar.Tag = "CA";
                imgOk.Tag = "A";
            }
            else
            {
                imgAddCliente.Tag = "A";
            }
        }
        /// <summary>
        /// Inserts every client link whose id is still 0 and returns false if any database insert
        /// fails. As with suppliers, every new row takes its values from the same client editor
        /// fields.
        /// </summary>
        private async Task<bool> GravarProdCliente()
        {
            bool Retorno = true;
            if (sProduto.ListProdCliente != null)
            {
                foreach (var c in sProduto.ListProdCliente)
                {
                    if (c.id == 0)
                    {
                        if (edtLoteC.Text.Trim().Equals("")) edtLoteC.Text = "0";
                        if (SharedVariables.apps.VersaoWeb)
                        {
                            // On the web path the payload carries id "0" and "iProdCliente". No
                            // price-history row is written here.
                            string JSon = CriaStringJSonProdCliente("0");

                            if (await wProdCliente.InsertOrUpdate("iProdCliente", JSon))
                            {
                                // The new key is read back as the highest id in produto_cliente
                                // and stored on the list item.
                                c.id = await sAuxDiversos.MaxIdProdCliente(SharedVariables.apps.StrConn);
                                Retorno = true;
                            }
                            else
                                Retorno = false;
                        }
                        else
                        {
                            using (Npgsql.NpgsqlConnection Conex1 = new Npgsql.NpgsqlConnection(SharedVariables.apps.StrConn))
                            {
                                Conex1.Open();
                                string INSERT = "insert into produto_cliente (id_prod, id_clifor, cod_cliente, vlr_venda_cliente, qtd_min_venda, alterado_por)"
                                        + " values (@id_prod, @id_clifor, @cod_cliente, @vlr_venda_cliente, @qtd_min_venda, @alterado_por ) ";

                                using (Npgsql.NpgsqlCommand pgCom = new Npgsql.NpgsqlCommand(INSERT, Conex1))
                                {
                                    pgCom.Parameters.AddWithValue("id_prod", Id_Produto);
                                    pgCom.Parameters.AddWithValue("id_clifor", SharedVariables.apps.id_clifor);
                                    pgCom.Parameters.AddWithValue("cod_cliente", edtRefCliente.Text.Trim());
                                    if (edtVlrVendaPadraoC.Value == null || edtVlrVendaPadraoC.Value == 0 || edtVlrVendaPadraoC.Value == null)
                                        pgCom.Parameters.AddWithValue("vlr_venda_cliente", 0);
                                    else
                                        pgCom.Parameters.AddWithValue("vlr_venda_cliente", Aux.ConverterParaDecimal(edtVlrVendaPadraoC.Value.ToString()));
                                    pgCom.Parameters.AddWithValue("qtd_min_venda", Aux.ConverterParaDecimal(edtLoteC.Text));
                                    pgCom.Parameters.AddWithValue("alterado_por", SharedVariables.apps.id_user);
                                    try
                                    {
                                        pgCom.ExecuteNonQuery();

                                        c.id = await sAuxDiversos.MaxIdProdCliente(SharedVariables.apps.StrConn);
                                        // Each desktop insert also records a price-history row
                                        // from 0 to the entered price, by the current user. A null
                                        // price is recorded as 0.
                                        await Update.ExcSql(SharedVariables.apps.StrConn, "insert into hist_preco_venda_cliente (id_prod, id_clifor, valor_anterior, valor_atual, usuario) values ('"
                                                                                        + Id_Produto.ToString() + "','" + SharedVariables.apps.id_clifor.ToString() + "','" + Aux.ConverterDecimalString(0) + "','" + Aux.ConverterDecimalString(edtVlrVendaPadraoC.Value ?? 0) + "','" + SharedVariables.apps.id_user.ToString() + "');");

                                        // Keeps the saved price in bckPrecoVendaCliente, with null
                                        // treated as 0.
                                        bckPrecoVendaCliente = edtVlrVendaPadraoC.Value ?? 0;
                                    }
                                    catch (System.Exception ex)
                                    {
                                        email.EnviaErro("Cadastro de Produto - GravarProdCliente() \r\n\r\n\r\n", ex.ToString());
                                        MessageBox.Show("Houve um erro ao salvar um cliente para este produto.\r\n\r\n\r\n" + ex.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        Retorno = false;
                                        // After an error the loop goes on with the next new row.
                                        // The returned value stays false.
                                        continue;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return Retorno;
        }
        /// <summary>
        /// Builds the client-link payload as a one-element JSON array of string values. Text values
        /// are given as single-quoted SQL literals with inner quotes doubled; a blank client
        /// reference becomes a quoted single space.
        /// </summary>
        private string CriaStringJSonProdCliente(string idProdCliente)
        {
            string JSon = "";
            try
            {
                JSon = @"[{""id"":""" + idProdCliente
                                   + @""",""id_prod"":""" + Id_Produto.ToString()
                                   + @""",""id_clifor"":""" + SharedVariables.apps.id_clifor.ToString()
                                   + @""",""cod_cliente"":""" + (edtRefCliente.Text.Trim().Equals("") ? "' '" : "'" + Aux.EscapaJson(edtRefCliente.Text.Trim().Replace("'", "''")) + "'")
                                   + @""",""vlr_venda_cliente"":""" + Aux.ConverterDecimalString((decimal)edtVlrVendaPadraoC.Value)
                                   + @""",""alterado_por"":""" + SharedVariables.apps.id_user.ToString()
                                   + @""",""qtd_min_venda"":""" + (edtLoteC.Text.Equals("") == true ? "0" : Aux.ReplaceVirgula(edtLoteC.Text))
                                 + "\"}]";

                return JSon;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
            }
            return "";
        }
        #endregion

        #region CFOPS

        /// <summary>
        /// Opens the CFOP lookup for output ("S") codes, starting from the current code. On OK it
        /// fills the code and the description fields.
        /// </summary>
        private void btnCFOP_Click(object sender, RoutedEventArgs e)
        {
            if (!Habilit)
                return;

            SharedVariables.apps.CFOP_ent_saida = "S";
            SharedVariables.apps.BuscCFOP = edtCFOPCodSaida.Text.Trim();

            // edtCSTDesc.Tag is passed to the dialog as a string, so it must be set before the
            // button is used.
            BuscaCFOP windows = new BuscaCFOP(edtCSTDesc.Tag.ToString()) { Owner = this.Owner };
            bool? result = windows.ShowDialog();
            if (result == true)
            {
                edtCFOPCodSaida.Text = SharedVariables.apps.CFOPCod;
                // The description box shows at most 57 characters plus "...". A 70-character
                // description becomes 60 characters on screen, while txtCFOP_Saida keeps the full
                // text.
                if (SharedVariables.apps.CFOPDesc.Length > 57)
                    edtCFOPDesc.Text = SharedVariables.apps.CFOPDesc.Substring(0, 57) + "...";
                else
                    edtCFOPDesc.Text = SharedVariables.apps.CFOPDesc;
                txtCFOP_Saida.Text = SharedVariables.apps.CFOPDesc;
            }
        }
        /// <summary>
        /// Works like btnCFOP_Click but for entry ("E") codes used when importing an NF-e. The
        /// description is cut at 85 characters instead of 57.
        /// </summary>
        private void btnCFOPImpNFe_Click(object sender, RoutedEventArgs e)
        {
            if (!Habilit)
                return;

            SharedVariables.apps.CFOP_ent_saida = "E";
            SharedVariables.apps.BuscCFOP = edtCFOPCodImpNFe.Text.Trim();

            BuscaCFOP windows = new BuscaCFOP(edtCSTDesc.Tag.ToString()) { Owner = this.Owner };
            bool? result = windows.ShowDialog();
            if (result == true)
            {
                edtCFOPCodImpNFe.Text = SharedVariables.apps.CFOPCod;

                if (SharedVariables.apps.CFOPDesc.Length > 85)
                    edtCFOPDescImpNFe.Text = SharedVariables.apps.CFOPDesc.Substring(0, 85) + "...";
                else
                    edtCFOPDescImpNFe.Text = SharedVariables.apps.CFOPDesc;
                txtCFOP_Entrada.Text = SharedVariables.apps.CFOPDesc;
            }
        }
        #endregion

        #region CodBarras
        /// <summary>
        /// Opens the barcode editor for a product that is already saved. On OK it reloads the
        /// barcode list and puts the default code in edtCEAN.
        /// </summary>
        private async void btnBarras_Click(object sender, RoutedEventArgs e)
        {
            int GrardaID = Id_Produto;
            // Blocked while the barcode button is disabled or while a new product is being
            // inserted, since the product has no stored id for barcodes to attach to.
            if (imgBuscaBarra.Tag.Equals("D") || InsertOuEdite.Equals("I"))
                return;
            // The editor reads the product from SharedVariables.apps.id_produto, so it is set just
            // before the dialog opens.
            if (InsertOuEdite.Equals("I"))
                SharedVariables.apps.id_produto = 0;
            else
                SharedVariables.apps.id_produto = Id_Produto;

            cad_cod_barra windows = new cad_cod_barra() { Owner = this.Owner };
            bool? result = windows.ShowDialog();
            if (result == true)
            {
                await sProduto.BuscaListaCodBarra(SharedVariables.apps.StrConn, Id_Produto);
                // When several barcodes are marked as default, edtCEAN ends up with the last one
                // in the list.
                foreach (classProdBarra Item in sProduto.ListCodBarras.Where(x => x.padrao == true))
                    edtCEAN.Text = Item.cod_barra;
            }
            // Puts the saved id back in the shared variable after the dialog closes, whatever the
            // dialog returned.
            SharedVariables.apps.id_produto = GrardaID;
        }
        #endregion

        //Regras para Habilitar os Campos na Aba Tributação Produtos
        private bool RegraHabilit(string Tipo)
        {
            // "N" disables the tax-tab fields and "S" enables them. Any other value, including
            // null, leaves them enabled.
            switch (Tipo)
            {
                case "N":
                    {
                        return false;
                    }
                case "S":
                    {
                        return true;
                    }
            }
            return true;
        }
    }
}
