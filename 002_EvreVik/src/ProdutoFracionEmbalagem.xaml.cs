/*
 * Window for linking barcodes to products with a quantity per barcode, stored in the
 * produto_fracion_barra table. Rows are loaded into sFracEmb.ListFracEmbalagem, which is the
 * grid's ItemsSource. Every insert, edit or delete runs its SQL through Crud first, then changes
 * that same list and refreshes the grid. Habilitar switches the form between a browse mode and an
 * entry mode. The image Tag strings it sets ("D", "A", "CA", "EA" and others) decide whether each
 * button handler does anything, while InsetOuEdit records whether the pending save inserts or
 * edits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SharedVariables;
using EvreVik.Selects;
using System.Management;

namespace EvreVik
{
    /// <summary>
    /// Interação lógica para ProdutoFracionEmbalagem.xaml
    /// </summary>
    public partial class ProdutoFracionEmbalagem : Window
    {
        /// <summary>
        /// BuscaProduto reads app.Produto after the picker dialog returns true.
        /// </summary>
        App app = App.Current as App;
        /// <summary>
        /// Runs the SQL statements; each call's bool result tells the handlers whether to go on and
        /// update the in-memory list.
        /// </summary>
        global::ViewModel.ClassUpdate Crud = new global::ViewModel.ClassUpdate();
        /// <summary>
        /// Used by InformacoesIniciais to load one product by its id.
        /// </summary>
        Selects.SelectProduto sProd = new SelectProduto();
        global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();
        /// <summary>
        /// Owns ListFracEmbalagem, the list bound to the grid; handlers change it after the SQL
        /// succeeds and then refresh the grid.
        /// </summary>
        Selects.SelectsFracionamentoEmbalgem sFracEmb = new SelectsFracionamentoEmbalgem();

        /// <summary>
        /// "I" for insert, "E" for edit, "" when no entry is pending; btnOk_Click picks its branch
        /// from it and Habilitar(false) resets it.
        /// </summary>
        string InsetOuEdit = "";
        /// <summary>
        /// Product id of the row being entered or last selected; it is the id_prod value written by
        /// the insert.
        /// </summary>
        int id_prod = 0;
        /// <summary>
        /// Set true once a save reaches its end, and passed as DialogResult when the window closes.
        /// </summary>
        bool Resultado = false;

        public ProdutoFracionEmbalagem()
        {
            InitializeComponent();
            // Loading is started without being awaited, so the constructor returns before the grid
            // is filled.
            this.BuscarInfo();
        }

        /// <summary>
        /// Doubles every single quote so the text can sit inside a quoted SQL literal, e.g. d'agua
        /// becomes d''agua; null is returned unchanged.
        /// </summary>
        private static string EscaparSql(string texto)
        {
            return texto == null ? texto : texto.Replace("'", "''");
        }

        /// <summary>
        /// Reloads the list using the search box text, binds it to the grid, clears the text boxes
        /// and deselects.
        /// </summary>
        private async void BuscarInfo()
        {           
            await this.sFracEmb.BuscaTabelaFracionamento(apps.StrConn, this.edtBusca.Text);
            this.GridProduto.ItemsSource = sFracEmb.ListFracEmbalagem;
            // With no rows there is nothing to edit, so the edit button is blocked.
            if (sFracEmb.ListFracEmbalagem == null || sFracEmb.ListFracEmbalagem.Count == 0)
                imgEditar.Tag = "D";
            Limpar();
            // Deselecting fires SelectionChanged, and Restaurar then sets the cancel and edit tags
            // for an empty selection.
            this.GridProduto.SelectedIndex = -1;            
        }

        /// <summary>
        /// Entry point for a caller that already has a barcode. A positive stored quantity means
        /// the link exists, so the matching grid row is selected for editing. Otherwise a new link
        /// is prepared, using idProd if it converts to a nonzero number or the product picker if
        /// not.
        /// </summary>
        public async void InformacoesIniciais(string Barra, string idProd)
        {            
            decimal VlrFracionamento = await sFracEmb.BuscaValorFracionamento(apps.StrConn, Barra);
            if (VlrFracionamento > 0)
            {
                InsetOuEdit = "E";               
                // Walks the bound rows; the first whose barcode equals Barra exactly is selected,
                // which also fills the text boxes through SelectionChanged.
                foreach (ViewModel.ClassFracionEmbalagem drv in GridProduto.ItemsSource)
                {
                    if (drv.barra.Equals(Barra))
                    {
                        this.GridProduto.SelectedItem = drv;
                        this.GridProduto.ScrollIntoView(drv);
                        this.GridProduto.Focus();
                        break;
                    }
                }
            }
            else
            {
                // An id converting to zero means no product was supplied, so the user must pick
                // one.
                if (Aux.ConverterParaDecimal(idProd) == 0)
                {
                    MessageBox.Show("Escolha um produto para vincular com esse código de Barra.", "PRIRORA Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    BuscaProduto();
                }
                else
                {
                    await this.sProd.ListaProduto(apps.StrConn, idProd, "ID", 0, false);
                    // Each product returned overwrites the fields, so with several matches the
                    // last one is shown.
                    foreach (global::ViewModel.classProduto pr in this.sProd.ListProduto)
                    {
                        InsetOuEdit = "I";  
                        id_prod = pr.id_prod;
                        edtCodigo.Text = pr.codigo;
                        edtDesc.Text = pr.descricao;
                        edtUnid.Text = pr.unid_uso;                        
                        Habilitar(true);
                        edtQtd.Focus();
                    }
                }
                // The barcode is filled after the product branch, so it is kept even though the
                // picker path clears the fields through Limpar.
                edtBarra.Text = Barra;
            }
            // Both paths end in entry mode; only Habilitar(false) resets InsetOuEdit, so the mode
            // chosen above survives this call.
            Habilitar(true);
        }

        private void Limpar()
        {
            this.edtCodigo.Text = "";
            this.edtBarra.Text = "";
            this.edtDesc.Text = "";
            this.edtQtd.Text = "";
            this.edtUnid.Text = "";
        }

        /// <summary>
        /// true switches to entry mode: only barcode and quantity become editable, the grid is
        /// locked, and only OK and cancel ("CA") stay usable. false returns to browse mode and
        /// clears InsetOuEdit.
        /// </summary>
        private  void Habilitar(bool SimNao)
        {
            global::ViewModel.Util.TrocaCor(edtCodigo, false);
            global::ViewModel.Util.TrocaCor(edtBarra, SimNao);
            global::ViewModel.Util.TrocaCor(edtDesc, false);
            global::ViewModel.Util.TrocaCor(edtQtd, SimNao);
            global::ViewModel.Util.TrocaCor(edtUnid, false);
            // Code, description and unit stay read-only in both modes because they come from the
            // chosen product.
            edtCodigo.IsReadOnly = true;
            edtBarra.IsReadOnly = !SimNao;
            edtDesc.IsReadOnly = true;
            edtQtd.IsReadOnly = !SimNao;
            edtUnid.IsReadOnly = true;
            // Locking the grid in entry mode stops a selection change from overwriting the typed
            // fields through Restaurar.
            GridProduto.IsEnabled = !SimNao;
            if (SimNao)
            {
                imgAdd.Tag = "D";
                imgEditar.Tag = "D";
                imgOk.Tag = "A";
                imgCancelar.Tag = "CA";
                imgCancelItem.Tag = "D";
                imgAtualizar.Tag = "D";
            }
            else
            {
                imgAdd.Tag = "A";
                imgEditar.Tag = "A";
                imgOk.Tag = "D";
                imgAtualizar.Tag = "A";                
                // With rows present, cancel acts as delete ("EA") and the context-menu delete is
                // enabled; with none, both are blocked and the form is emptied.
                if (sFracEmb.ListFracEmbalagem != null && sFracEmb.ListFracEmbalagem.Count > 0)
                {                    
                    imgCancelar.Tag = "EA";
                    imgCancelItem.Tag = "A";                    
                }
                else
                {                    
                    imgEditar.Tag = "D";
                    imgCancelar.Tag = "CD";
                    imgCancelItem.Tag = "D";
                    this.Limpar();
                    this.GridProduto.SelectedIndex = -1;                    
                }
                InsetOuEdit = "";
            }
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // Tag "D" marks a button as blocked; the other handlers use the same check.
            if (imgAdd.Tag.Equals("D"))
                return;
            BuscaProduto();
        }

        /// <summary>
        /// Opens the product picker modally; when it returns true, the product in app.Produto is
        /// copied into the fields and the form enters insert mode.
        /// </summary>
        private void BuscaProduto()
        {
            Tabela_Produto tbprod = new Tabela_Produto();
            tbprod.Owner = this.Owner;
            tbprod.Width = 900;
            tbprod.Height = 400;
            tbprod.btnAjuda.Visibility = Visibility.Collapsed;
            tbprod.btnOk.Visibility = Visibility.Visible;
            tbprod.ResizeMode = ResizeMode.NoResize;           
            if (tbprod.ShowDialog() == true)
            {
                InsetOuEdit = "I";
                // Each item clears and refills the fields, so if app.Produto holds several
                // products the last one wins.
                foreach (global::ViewModel.classProduto f in app.Produto)
                {
                    Limpar();
                    id_prod = f.id_prod;
                    edtCodigo.Text = f.codigo;
                    edtDesc.Text = f.descricao;
                    edtUnid.Text = f.unid_uso;                    
                    Habilitar(true);
                    // Focus goes to the barcode, the one field still empty after a pick.
                    edtBarra.Focus();                    
                }                
            }
        }

        private void btnEditar_Click(object sender, RoutedEventArgs e)
        {
            if (imgEditar.Tag.Equals("D"))
                return;
            // Habilitar(true) keeps "E", so the next OK updates the selected row by its id.
            InsetOuEdit = "E";
            Habilitar(true);
        }

        /// <summary>
        /// Validates barcode and quantity, saves according to InsetOuEdit, then writes the same
        /// quantity to every row sharing the barcode before returning to browse mode. A failed
        /// insert or edit returns early and leaves the form in entry mode.
        /// </summary>
        private async void btnOk_Click(object sender, RoutedEventArgs e)
        {
            if (imgOk.Tag.Equals("D"))
                return;
            if (edtBarra.Text.Equals(""))
            {
                MessageBox.Show("O campo do código de barra é de preenchimento obrigatório!", "PRIRORA Info", MessageBoxButton.OK, MessageBoxImage.Information);
                edtBarra.Focus();
                return;
            }
            // The empty and zero checks come before IsNumeric, so text that converts to zero gets
            // the required-field message rather than the invalid-number one.
            if (edtQtd.Text.Equals("") || Aux.ConverterParaDecimal(edtQtd.Text) == 0)
            {
                MessageBox.Show("O campo do quantidade é de preenchimento obrigatório! Seu valor não pode ser zero!", "PRIRORA Info", MessageBoxButton.OK, MessageBoxImage.Information);
                edtQtd.Focus();
                return;
            }
            if (!Aux.IsNumeric(edtQtd.Text))
            {
                MessageBox.Show("O campo quantidade deve ser um número válido!", "PRIRORA Info", MessageBoxButton.OK, MessageBoxImage.Information);
                edtQtd.Focus();
                return;
            }            
            if (InsetOuEdit.Equals("I"))
            {                
                // Every value, numbers included, is written as a quoted literal; only the barcode
                // goes through EscaparSql.
                if (await Crud.ExcSql(apps.StrConn, "insert into produto_fracion_barra " +
                                                    "(id_prod, " +                                                    
                                                    "barra, " +
                                                    "qtd) values " +
                                                    "('"+ id_prod.ToString() + "', " +
                                                    "'"+ EscaparSql(edtBarra.Text.Trim()) + "', " +
                                                    "'"+ Aux.ConverterParaNumeric(edtQtd.Text) + "');"))
                {                    
                    // The new row's id is read back as the table's highest id, and a list entry is
                    // built from the form values so the grid shows it without a reload.
                    int id = sFracEmb.BuscaMaxId(apps.StrConn);
                    sFracEmb.ListFracEmbalagem.Add(new ViewModel.ClassFracionEmbalagem(id, id_prod, edtCodigo.Text, edtDesc.Text, edtBarra.Text.Trim(), Aux.ConverterParaDecimal(edtQtd.Text), edtUnid.Text));                    
                    await Crud.ExcSql(apps.StrConn, "update produto_fracion_barra set " +                        
                                                    " qtd='" + Aux.ConverterParaNumeric(edtQtd.Text) + "' where barra='"+ EscaparSql(edtBarra.Text.Trim()) + "';");
                }
                else
                    return;                               
            }
            else if (InsetOuEdit.Equals("E"))
            {
                // Edit works on the grid's current selection, which the locked grid has kept since
                // the edit button was pressed.
                object SelectedRow = this.GridProduto.SelectedItem as object;
                ViewModel.ClassFracionEmbalagem Tabela = SelectedRow as ViewModel.ClassFracionEmbalagem;
                if (Tabela == null)
                {
                    MessageBox.Show("Você precisa selecionar um item na tabela para poder editar!", "PRIRORA Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                if (!await Crud.ExcSql(apps.StrConn, "update produto_fracion_barra set " +
                                                    "barra='"+ EscaparSql(edtBarra.Text.Trim()) + "', " +
                                                    "qtd='" + Aux.ConverterParaNumeric(edtQtd.Text) + "' where id='"+ Tabela.id.ToString() + "';"))
                    return;
                // Syncs the matching list entry with the saved values so the grid needs no reload.
                foreach (ViewModel.ClassFracionEmbalagem c in sFracEmb.ListFracEmbalagem)
                {
                    if (Tabela.id == c.id)
                    {                        
                        c.codigo_prod = edtCodigo.Text;
                        c.descricao = edtDesc.Text;
                        c.barra = edtBarra.Text.Trim();
                        c.qtd = Aux.ConverterParaDecimal(edtQtd.Text);
                        c.unidade = edtUnid.Text;                        
                    }
                }
            }
            // Runs after either branch and applies the barcode's quantity to all of its rows, in
            // the table and in the list. For example, if barcode 789 is linked to two products
            // with 6 and 12, saving 10 leaves both at 10.
            if (await Crud.ExcSql(apps.StrConn, "update produto_fracion_barra set " +                        
                        " qtd='" + Aux.ConverterParaNumeric(edtQtd.Text) + "' where barra='" + EscaparSql(edtBarra.Text.Trim()) + "';"))
            {                
                foreach (ViewModel.ClassFracionEmbalagem c in sFracEmb.ListFracEmbalagem.Where(x => x.barra.Equals(edtBarra.Text.Trim())))
                {
                    c.qtd = Aux.ConverterParaDecimal(edtQtd.Text);
                }
            }
            // Reached only when no branch returned early.
            Resultado = true;
            Habilitar(false);
            // Refresh makes the grid show values that were changed in place on the list entries.
            GridProduto.Items.Refresh();
        }
        
        /// <summary>
        /// Tag "CA" (entry mode) cancels: browse mode comes back and the selected row's values
        /// reload over the typed ones. Tag "EA" deletes the selected row. Other tags such as "CD"
        /// or "ED" do nothing.
        /// </summary>
        private async void btnExcluirCancelar_Click(object sender, RoutedEventArgs e)
        {
            if (imgCancelar.Tag.Equals("CA"))
            {
                this.Habilitar(false);
                // Must follow Habilitar(false): with rows present Habilitar leaves the typed text
                // in place, and Restaurar then overwrites it from the selection.
                this.Restaurar();
                return;
            }
            else if (imgCancelar.Tag.Equals("EA"))
            {
                await this.Excluir();
            }
        }

        private void mnExcluirItem_Click(object sender, RoutedEventArgs e)
        {
            if (imgCancelItem.Tag.Equals("D"))
                return;
            // Not awaited; the bool result of Excluir is not used here.
            this.Excluir();
        }

        /// <summary>
        /// Deletes the selected row after a Yes confirmation. It returns true only when the row was
        /// removed from both the table and the list, and false when nothing is selected, the answer
        /// is No or the SQL fails.
        /// </summary>
        private async Task<bool> Excluir()
        {
            object SelectedRow = this.GridProduto.SelectedItem as object;
            ViewModel.ClassFracionEmbalagem Tabela = SelectedRow as ViewModel.ClassFracionEmbalagem;
            if (Tabela == null)
                return false;            
            MessageBoxResult result = MessageBox.Show("Deseja excluir esse Fracionamento?", "PRIRORA - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result == MessageBoxResult.Yes)
            {
                if (await Crud.ExcSql(apps.StrConn, "delete from produto_fracion_barra where id='"+ Tabela.id.ToString() + "';"))
                {                                        
                    // Removes the same object the grid had selected.
                    sFracEmb.ListFracEmbalagem.Remove(Tabela);
                    GridProduto.Items.Refresh();
                    return true;
                }
            }
            return false;
        }

        private void btnAtualizar_Click(object sender, RoutedEventArgs e)
        {
            if (imgAtualizar.Tag.Equals("D"))
                return;
            // Reloads from the table, dropping in-memory changes and the current selection.
            BuscarInfo();      
        }

        /// <summary>
        /// Hides the whole menu when no row is selected. Otherwise the copy item is labelled with
        /// the current column's header; for example, header "descrição" gives "Copiar
        /// Descrição...".
        /// </summary>
        private void GridProduto_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            ViewModel.ClassFracionEmbalagem DRow = this.GridProduto.SelectedItem as ViewModel.ClassFracionEmbalagem;
            if (DRow == null)
            {
                this.ctxMenuProd.Visibility = Visibility.Collapsed;                
            }
            else
            {
                try
                {
                    this.ctxMenuProd.Visibility = Visibility.Visible;
                    this.mnCopiar.Visibility = Visibility.Visible;
                    // Throws when there is no current column or header; the catch then hides only
                    // the copy item.
                    string header = this.GridProduto.CurrentCell.Column.Header.ToString();
                    // Title casing follows the current thread culture.
                    System.Globalization.CultureInfo cultura = System.Threading.Thread.CurrentThread.CurrentCulture;
                    System.Globalization.TextInfo Sentenca = cultura.TextInfo;
                    this.mnCopiar.Header = "Copiar " + Sentenca.ToTitleCase(header) + "...";
                }
                catch (Exception)
                {
                    this.mnCopiar.Visibility = Visibility.Collapsed;
                }
            }
        }

        private void GridProduto_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Wheel handling is delegated to the shared helper, together with this grid.
            global::ViewModel.mouse.PreviewMouseWheel(this.GridProduto, e);
        }

        private void GridProduto_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Keeps the text boxes and tags in step with the selection, including selections made
            // in code.
            this.Restaurar();
        }

        /// <summary>
        /// Fills the fields from the selected row and enables edit and cancel-as-delete; with no
        /// selection both are blocked and the fields keep their text.
        /// </summary>
        private void Restaurar()
        {
            ViewModel.ClassFracionEmbalagem SelectedRow = this.GridProduto.SelectedItem as ViewModel.ClassFracionEmbalagem;
            if (SelectedRow == null)
            {
                imgCancelar.Tag = "ED";
                imgEditar.Tag = "D";                                            
            }
            else
            {
                imgEditar.Tag = "A";
                imgCancelar.Tag = "EA";

                id_prod = SelectedRow.id_prod;                
                edtCodigo.Text = SelectedRow.codigo_prod;
                edtBarra.Text = SelectedRow.barra;
                edtDesc.Text = SelectedRow.descricao;
                // Quantity text uses the current culture's number format.
                edtQtd.Text = SelectedRow.qtd.ToString();                
                edtUnid.Text = SelectedRow.unidade;                            
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing by any means hands Resultado back, so the caller sees true after at least
            // one completed save.
            this.DialogResult = Resultado;
        }

        /// <summary>
        /// Lets through digits from both the top row and the keypad, plus the comma, period and
        /// keypad decimal keys; every other key is marked handled.
        /// </summary>
        private void edtQtd_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.OemComma || e.Key == Key.Decimal || e.Key == Key.OemPeriod)
            {
                e.Handled = false;
            }
            else if (e.Key >= Key.D0 && e.Key <= Key.D9)
            {
                e.Handled = false;
            }
            else if (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)
            {
                e.Handled = false;
            }
            else
                e.Handled = true;
           
        }

        /// <summary>
        /// While entry mode is active (OK tag "A"), any key released in the search box only shows a
        /// warning, so a reload cannot clear unsaved input; otherwise Enter reloads.
        /// </summary>
        private void edtBusca_KeyUp(object sender, KeyEventArgs e)
        {
            if (imgOk.Tag.Equals("A"))
            {
                MessageBox.Show("Antes de fazer uma busca salve seu trabalho!", "PRIRORA Info", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else if (e.Key == Key.Return)
            {
                this.BuscarInfo();
            }

        }

        private void btnPesquisa_Click(object sender, RoutedEventArgs e)
        {
            // Same guard as the search box, but silent.
            if (imgOk.Tag.Equals("A"))
                return;
            this.BuscarInfo();
        }

        /// <summary>
        /// Copies the text of the selected row's cell in the current column to the clipboard.
        /// </summary>
        private void mnCopiar_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.ClassFracionEmbalagem SelectedRow = this.GridProduto.SelectedItem as ViewModel.ClassFracionEmbalagem;
            if (SelectedRow == null || this.GridProduto.CurrentCell.Column == null)
                return;
            int indice = this.GridProduto.CurrentCell.Column.DisplayIndex;
            // The first displayed column is never copied.
            if (indice == 0)
                return;
            // Only cells shown as a TextBlock yield text; anything else ends the copy.
            var celula = this.GridProduto.CurrentCell.Column.GetCellContent(SelectedRow) as TextBlock;
            if (celula == null)
                return;
            string Texto = celula.Text;
            // Clipboard exceptions are caught and dropped, so the copy then has no effect.
            try
            {
                Clipboard.SetDataObject(Texto);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Opens the product form for the selected row's product, passing its id through
        /// apps.id_produto before ShowDialog.
        /// </summary>
        private void CadProduto_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.ClassFracionEmbalagem SelectedRow = this.GridProduto.SelectedItem as ViewModel.ClassFracionEmbalagem;
            if (SelectedRow == null)
            {
                return;
            }
            apps.id_produto = SelectedRow.id_prod;
            cad_produto cp = new cad_produto();
            cp.Owner = this.Owner;
            cp.ShowDialog();
        }
    }    
}
