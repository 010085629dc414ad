/*
 * Maintains NCM records in the ncm_cest table, each holding its CEST, EX, IPI rate, description,
 * segment and an active/inactive status, through a WPF window with a grid and edit fields. The
 * grid is filled through SelectNCM, and selecting a row copies that record into the fields. Add or
 * Edit unlocks the fields and records the mode in InsertOuEdit, and Ok validates the fields before
 * calling InsertNCM or EditarNCM. The Tag strings on the toolbar images act as shared state:
 * Habilitado sets them, and each click handler returns early while its image is tagged "D". A
 * delete that fails falls back to setting situacao to 'I'.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using EvreVik.ViewModel;
using Npgsql;
using ViewModel;

namespace EvreVik
{
    public partial class cad_ncm_ipi_cest : Window
    {
        App app = App.Current as App;
        /// <summary>
        /// Holds the loaded rows: Inicializa and Habilitado read ListNCM to pick the starting
        /// buttons, InsertNCM adds to it, and the delete path removes from it.
        /// </summary>
        SelectNCM s_NCM = new SelectNCM();
        ClassUpdate sql = new ClassUpdate();

        public cad_ncm_ipi_cest()
        {
            InitializeComponent();
            // Inicializa is async void, so the constructor returns before the first query
            // finishes, and the button tags are set only after it completes.
            Inicializa();
        }

        private async void Inicializa()
        {
            GridNCM.ItemsSource = await s_NCM.ListaNCM(SharedVariables.apps.StrConn, edtBusca.Text);
            // Selecting index 0 raises GridNCM_SelectionChanged, which copies the first record
            // into the fields; with no rows nothing is selected and the fields stay empty.
            GridNCM.SelectedIndex = 0;
            Habilitado(false);
            if (s_NCM.ListNCM != null)
            {
                if (s_NCM.ListNCM.Count == 0)
                    ToggleButton("I");
            }
            else
            {
                ToggleButton("I");
            }
            // Runs after Habilitado(false), so with no selected row Editar is disabled even when
            // Habilitado had enabled it.
            classNCM d = GridNCM.SelectedItem as classNCM;
            if (d == null)
            {
                imgEditar.Tag = "D";
                ToggleButton("I");
            }

        }

        /// <summary>
        /// "I" while inserting, "E" while editing, "" otherwise; btnOk_Click dispatches on it,
        /// GridStatus_MouseUp reads it, and only Habilitado(false) and btnOk_Click clear it.
        /// </summary>
        string InsertOuEdit = "";
        /// <summary>
        /// True enters input mode: only Ok and Cancel stay usable, and the Cancel image's "CA" tag
        /// makes that button cancel. False returns to browse mode: Add and Atualizar are enabled,
        /// Ok is disabled, and the Cancel button turns into delete ("EA") only when the list has
        /// rows, else "ED", which btnExcluirCancelar_Click ignores. Both modes set every field's
        /// color and read-only state together.
        /// </summary>
        private void Habilitado(Boolean SimNao)
        {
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
                // A list that was never loaded is handled like an empty one.
                if (s_NCM.ListNCM != null)
                {
                    if (s_NCM.ListNCM.Count > 0)
                    {
                        imgEditar.Tag = "A";
                        imgCancelar.Tag = "EA";
                    }
                    else
                    {
                        imgEditar.Tag = "D";
                        imgCancelar.Tag = "ED";
                    }
                }
                else
                {
                    imgEditar.Tag = "D";
                    imgCancelar.Tag = "ED";
                }
                imgAdd.Tag = "A";
                imgOk.Tag = "D";
                imgAtualizar.Tag = "A";
                InsertOuEdit = "";
            }
           
            Util.TrocaCor(edtNCM, SimNao);
            Util.TrocaCor(edtItemCest, SimNao);
            Util.TrocaCor(edtCest, SimNao);
            Util.TrocaCor(edtEx, SimNao);
            Util.TrocaCor(edtAliqIPI, SimNao);
            Util.TrocaCor(edtDescNCM, SimNao);
            Util.TrocaCor(edtSeg, SimNao);

            edtNCM.IsReadOnly = !SimNao;
            edtItemCest.IsReadOnly = !SimNao;
            edtCest.IsReadOnly = !SimNao;
            edtEx.IsReadOnly = !SimNao;
            edtAliqIPI.IsReadOnly = !SimNao;
            edtDescNCM.IsReadOnly = !SimNao;
            edtSeg.IsReadOnly = !SimNao; 
        }

        /// <summary>
        /// Does not reset the status toggle; btnAdd_Click sets it to active right after.
        /// </summary>
        private void limpaCampos()
        {
            edtNCM.Text = "";
            edtItemCest.Text = "";
            edtCest.Text = "";
            edtEx.Text = "";
            edtAliqIPI.Text = "";
            // The description is a RichTextBox, so it is emptied by clearing its blocks rather
            // than a Text property.
            edtDescNCM.Document.Blocks.Clear();
            edtSeg.Text = "";
        }

        private  void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            if (imgAdd.Tag.Equals("D"))
                return;

            TipTilCancelar.Text = "Cancelar Ação";
            TipDetalheCalcelar.Text = "Cancelar está ação neste cadastro, as alterações feitas não serão salvas.";

            InsertOuEdit = "I";
            limpaCampos();
            ToggleButton("A");
            Habilitado(true);
            // The grid is locked while typing, so a row change cannot raise SelectionChanged and
            // overwrite the fields.
            GridNCM.IsEnabled = false;
        }

        private void btnEditar_Click(object sender, RoutedEventArgs e)
        {
            if (imgEditar.Tag.Equals("D"))
                return;
            // EditarNCM uses the selected row's stored ncm as the key of the row to update, so the
            // selection must stay fixed until Ok or Cancel.
            GridNCM.IsEnabled = false;
            TipTilCancelar.Text = "Cancelar Ação";
            TipDetalheCalcelar.Text = "Cancelar está ação neste cadastro, as alterações feitas não serão salvas.";

            InsertOuEdit = "E";
            Habilitado(true);
        }

        /// <summary>
        /// Any validation or save failure returns early and leaves the window in input mode, so the
        /// user can correct the fields and press Ok again.
        /// </summary>
        private async void btnOk_Click(object sender, RoutedEventArgs e)
        {

            if (imgOk.Tag.Equals("D"))
                return;
            if (edtNCM.Text.Trim().Equals(""))
            {
                MessageBox.Show("O campo Código NCM é de Preenchimento Obrigatório!", "PRIRORA - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                edtNCM.Focus();
                return;
            }
            classAuxiliarTelas Aux = new classAuxiliarTelas();
            // The entry is rejected only when both tests hold, so an entry of 8 or more characters
            // passes this check whatever StringToInt returns.
            if(Aux.StringToInt(edtNCM.Text.Trim()) == 0 && edtNCM.Text.Length < 8)
            {
                MessageBox.Show("O esse Código NCM não é válido!", "PRIRORA - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                edtNCM.Focus();
                return;
            }
            // The description is read as plain text from the whole RichTextBox document, from
            // ContentStart to ContentEnd.
            TextRange textRange = new TextRange(edtDescNCM.Document.ContentStart, edtDescNCM.Document.ContentEnd);
            String richText = textRange.Text;
            if ( String.IsNullOrEmpty(richText))
            {
                MessageBox.Show("Uma descrição para a NCM é de Preenchimento Obrigatório!", "PRIRORA - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                edtNCM.Focus();
                return;
            }

            // If InsertOuEdit is neither "E" nor "I", nothing is saved, but the window still
            // returns to browse mode below.
            if (InsertOuEdit.Equals("E"))
            {
                if (!await EditarNCM())
                    return;
            }
            else if (InsertOuEdit.Equals("I"))
            {
                if (!await InsertNCM())
                    return;
            }
            // Habilitado(false) turns the Cancel button back into delete, so its tooltip text is
            // switched to match.
            TipTilCancelar.Text = "Apagar um registro";
            TipDetalheCalcelar.Text = "Clique aqui para apagar este registro.\r\n\r\nObs.: Registros que já foram utilizados não podem ser apagados... ";
            Habilitado(false);
            InsertOuEdit = "";
            GridNCM.IsEnabled = true;
        }

        /// <summary>
        /// Opens a new connection from SharedVariables.apps.StrConn for each call and runs one
        /// non-query statement. Any exception is written to the console and becomes false, so
        /// callers see only success or failure, and the delete path uses a false result to fall
        /// back to inactivation. True is returned whatever the number of affected rows.
        /// </summary>
        private static async Task<Boolean> ExecutaSql(string comando, params NpgsqlParameter[] parametros)
        {
            try
            {
                using (NpgsqlConnection conexao = new NpgsqlConnection(SharedVariables.apps.StrConn))
                {
                    await conexao.OpenAsync();
                    using (NpgsqlCommand pgCom = new NpgsqlCommand(comando, conexao))
                    {
                        foreach (NpgsqlParameter parametro in parametros)
                            pgCom.Parameters.Add(parametro);
                        await pgCom.ExecuteNonQueryAsync();
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                return false;
            }
        }

        private async Task<Boolean> EditarNCM()
        {
            
            classNCM d = GridNCM.SelectedItem as classNCM;
            if (d == null)
                return false;

            TextRange textRange = new TextRange(edtDescNCM.Document.ContentStart, edtDescNCM.Document.ContentEnd);
            String richText = textRange.Text;
            // Cut to 2000 characters, the same limit EdtDescNCM_KeyDown applies while typing.
            if (richText.Length > 2000)
                richText = richText.Substring(0, 2000);
            string UPDATE = "update ncm_cest set ncm = @ncm, item = @item, cest = @cest, ex = @ex, aliq_ipi = @aliq_ipi, situacao = @situacao, descricao = @descricao, segmento = @segmento where ncm = @ncm_atual";
            // Inputs are normalized before saving: "8471.30-12" becomes "84713012" for ncm, dots
            // are removed from the CEST, and an IPI of "12,50" becomes "12.50". A null stored ncm
            // is sent as DBNull.
            if (await ExecutaSql(UPDATE,
                new NpgsqlParameter("ncm", (object)edtNCM.Text.Trim().Replace(".", "").Replace("-", "")),
                new NpgsqlParameter("item", (object)edtItemCest.Text.Trim()),
                new NpgsqlParameter("cest", (object)edtCest.Text.Trim().Replace(".", "")),
                new NpgsqlParameter("ex", (object)edtEx.Text.Trim()),
                new NpgsqlParameter("aliq_ipi", (object)edtAliqIPI.Text.Trim().Replace(",", ".")),
                new NpgsqlParameter("situacao", (object)Status.Tag.ToString()),
                new NpgsqlParameter("descricao", (object)richText.Trim()),
                new NpgsqlParameter("segmento", (object)edtSeg.Text.Trim()),
                new NpgsqlParameter("ncm_atual", (object)d.ncm ?? DBNull.Value)))
            {
                // The in-memory row gets the same normalized values after a successful UPDATE, so
                // the grid shows what was written without reloading.
                d.ncm = edtNCM.Text.Trim().Replace(".", "").Replace("-","");
                d.item = edtItemCest.Text.Trim();
                d.cest = edtCest.Text.Trim().Replace(".", "");
                d.ex = edtEx.Text.Trim();
                d.aliq_ipi = edtAliqIPI.Text.Trim().Replace(",", ".");
                d.situacao = Status.Tag.ToString();
                d.descricao = richText.ToUpper().Trim();
                d.segmento = edtSeg.Text.Trim();
                // Refresh redraws the grid from the changed object.
                GridNCM.Items.Refresh();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Chooses one of two paths by SharedVariables.apps.VersaoWeb: the web path sends
        /// CriaJSon's text to classWebNCM.Insert, and the other path runs a parameterized INSERT.
        /// Either way, success adds the new row to ListNCM and selects it in the grid. The return
        /// value tells btnOk_Click whether to leave input mode.
        /// </summary>
        public async Task<Boolean> InsertNCM()
        {
            Boolean Retorno = false;
            if (SharedVariables.apps.VersaoWeb)
            {
                classWebNCM NCM = new classWebNCM();
                Retorno = await NCM.Insert(CriaJSon());
            }

            TextRange textRange = new TextRange(edtDescNCM.Document.ContentStart, edtDescNCM.Document.ContentEnd);
            String richText = textRange.Text;
            string ncm = edtNCM.Text.Trim().Replace(".", "").Replace("-", "");
            // This path uses blocking Open and ExecuteNonQuery calls, so the window waits for the
            // database.
            if (!SharedVariables.apps.VersaoWeb)
                using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
                {
                Conex1.Open();

                string INSERT = "insert into ncm_cest (ncm, item, cest, ex, aliq_ipi, situacao, descricao, segmento) values ( @ncm, @item, @cest, @ex, @aliq_ipi, @situacao, @descricao, @segmento) ";
                using (NpgsqlCommand pgCom = new NpgsqlCommand(INSERT, Conex1))
                {
                    pgCom.Parameters.AddWithValue("ncm", ncm);
                    pgCom.Parameters.AddWithValue("item", edtItemCest.Text.Trim());
                    pgCom.Parameters.AddWithValue("cest", edtCest.Text.Trim().Replace(".", ""));
                    pgCom.Parameters.AddWithValue("ex", edtEx.Text.Trim());
                    pgCom.Parameters.AddWithValue("aliq_ipi", edtAliqIPI.Text.Trim().Replace(",", "."));
                    pgCom.Parameters.AddWithValue("situacao", Status.Tag.ToString());
                    // The description is stored upper-cased and trimmed; the row added to ListNCM
                    // below uses the same text.
                    pgCom.Parameters.AddWithValue("descricao", richText.ToUpper().Trim());
                    pgCom.Parameters.AddWithValue("segmento", edtSeg.Text.Trim());
                    try
                    {
                        pgCom.ExecuteNonQuery();
                        Retorno = true;
                    }
                    catch (Exception ex)
                    {
                        // The exception is shown and false is returned before the list is touched,
                        // so btnOk_Click keeps input mode.
                        MessageBox.Show(ex.ToString());
                        Console.WriteLine(ex.ToString());
                        return false;
                    }
                }
            }
            // The grid is re-enabled here as well as in btnOk_Click, and the new row is searched
            // for by its normalized ncm; for example, an entry of "8471.30-12" is found as
            // "84713012".
            if (Retorno)
            {
                GridNCM.IsEnabled = true;
                s_NCM.ListNCM.Add(new classNCM(ncm, edtCest.Text.Trim().Replace(".", ""), edtEx.Text.Trim(), edtAliqIPI.Text.Trim().Replace(",", "."), richText.ToUpper().Trim(), 0, 0, 0, 0, edtSeg.Text.Trim(), edtItemCest.Text.Trim(), Status.Tag.ToString()));
                GridNCM.Items.Refresh();
                // Stops at the first row whose ncm matches.
                foreach (classNCM drv in GridNCM.ItemsSource)
                {
                    if (drv.ncm.Equals(ncm))
                    {
                        GridNCM.SelectedItem = drv;
                        GridNCM.ScrollIntoView(drv);
                        GridNCM.Focus();
                        break;
                    }
                }
            }
            return Retorno;
        }


        /// <summary>
        /// Builds a one-element JSON array by string concatenation, escaping each value with
        /// EscapaJson. An empty item, ex or segmento becomes the quoted text "null", as in
        /// "ex":"null", not a JSON null. Line breaks are removed from the description, and an
        /// exception while building the text shows a message and returns "".
        /// </summary>
        private string CriaJSon()
        {
            classAuxiliarTelas Aux = new classAuxiliarTelas();
            TextRange textRange = new TextRange(edtDescNCM.Document.ContentStart, edtDescNCM.Document.ContentEnd);
            String richText = textRange.Text;
            try
            {
                return "[{\"ncm\":\"" + Aux.EscapaJson(edtNCM.Text.Trim().Replace(".", "").Replace("-", "")) + "\",\"item\":\"" + (String.IsNullOrEmpty(edtItemCest.Text.Trim()) ? "null" : Aux.EscapaJson(edtItemCest.Text.Trim())) + "\",\"cest\":\"" + Aux.EscapaJson(edtCest.Text.Trim().Replace(".", "")) + "\",\"ex\":\"" + (String.IsNullOrEmpty(edtEx.Text.Trim()) ? "null" : Aux.EscapaJson(edtEx.Text.Trim())) + "\",\"aliq_ipi\":\"" + Aux.EscapaJson(edtAliqIPI.Text.Trim().Replace(",", ".")) + "\",\"situacao\":\"" + Aux.EscapaJson(Status.Tag.ToString()) + "\",\"descricao\":\"" + Aux.EscapaJson(richText.Replace(Environment.NewLine, "")) + "\",\"segmento\":\"" + (String.IsNullOrEmpty(edtSeg.Text.Trim()) ? "null" : Aux.EscapaJson(edtSeg.Text.Trim())) + "\"}]";
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
            return "";
        }

        /// <summary>
        /// The button has three states: "CA" cancels input mode, "EA" deletes the selected row
        /// after a Yes/No confirmation, and "ED" does nothing.
        /// </summary>
        private async void btnExcluirCancelar_Click(object sender, RoutedEventArgs e)
        {

            if (imgCancelar.Tag.Equals("CA"))
            {
                // Cancel returns to browse mode without reloading the fields from the selected
                // row.
                Habilitado(false);
                GridNCM.IsEnabled = true;
                TipTilCancelar.Text = "Apagar um registro";
                TipDetalheCalcelar.Text = "Clique aqui para apagar este registro.\r\n\r\nObs.: Registros que já foram utilizados não podem ser apagados... ";
                return;
            }
            else if (imgCancelar.Tag.Equals("EA"))
            {
                classNCM d = GridNCM.SelectedItem as classNCM;
                if (d == null)
                    return;
                MessageBoxResult result = MessageBox.Show("Deseja apagar está NCM e todas as suas informações?", "PRIRORA - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);

                switch (result)
                {
                    case MessageBoxResult.Yes:
                        // Any failure of the DELETE leads to an attempt to mark the row inactive
                        // instead; if that UPDATE also fails, no message is shown.
                        if (!await ExecutaSql("delete from ncm_cest where ncm = @ncm", new NpgsqlParameter("ncm", (object)d.ncm ?? DBNull.Value)))
                        {
                            if (await ExecutaSql("update ncm_cest set situacao ='I' where ncm = @ncm", new NpgsqlParameter("ncm", (object)d.ncm ?? DBNull.Value)))
                            {
                                // Only the in-memory row's status is changed; the grid is not
                                // refreshed on this path.
                                d.situacao = "I";
                                MessageBox.Show("Está NCM está em uso e não pode ser apagada, estamos inativando ela para você...", "PRIRORA - Info", MessageBoxButton.YesNo, MessageBoxImage.Asterisk);
                            }
                        }
                        else
                        {
                            // After a successful delete the row is removed from ListNCM and the
                            // grid is refreshed.
                            s_NCM.ListNCM.Remove(d);
                            MessageBox.Show("NCM apagada com sucesso!", "PRIRORA - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            GridNCM.Items.Refresh();
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Reloads with an empty filter, ignoring the search box, then reselects the previously
        /// selected NCM if it is still present.
        /// </summary>
        private async void btnAtualizar_Click(object sender, RoutedEventArgs e)
        {
            if (imgAtualizar.Tag.Equals("D"))
                return;
            classNCM d = GridNCM.SelectedItem as classNCM;
            if (d == null)
            {
                GridNCM.ItemsSource = await s_NCM.ListaNCM(SharedVariables.apps.StrConn, "");
                return;
            }
            // The key is read before the reload because the reload replaces the items, so the old
            // object is no longer in the new source.
            string key = d.ncm;
            GridNCM.ItemsSource = await s_NCM.ListaNCM(SharedVariables.apps.StrConn, "");
            GridNCM.Items.Refresh();
            foreach (classNCM drv in GridNCM.ItemsSource)
            {
                if (drv.ncm.Equals(key))
                {
                    GridNCM.SelectedItem = drv;
                    GridNCM.ScrollIntoView(drv);
                    GridNCM.Focus();
                    break;
                }
            }
        }

        /// <summary>
        /// Runs the search only when Enter is released; other keys are ignored.
        /// </summary>
        private async void edtBusca_KeyUp(object sender, KeyEventArgs e)
        {
            if (!e.Key.Equals(Key.Return))
                return;
            GridNCM.ItemsSource = await s_NCM.ListaNCM(SharedVariables.apps.StrConn, edtBusca.Text);
        }

        private async void btnPesquisa_Click(object sender, RoutedEventArgs e)
        {
            GridNCM.ItemsSource = await s_NCM.ListaNCM(SharedVariables.apps.StrConn, edtBusca.Text);
        }

        private void GridNCM_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            mouse.PreviewMouseWheel(GridNCM, e);
        }

        /// <summary>
        /// Works only in input mode, while Ok is enabled. Every branch flips the status; the first
        /// one flips it by the toggle's position through AtualizarTela, the others by Status.Tag.
        /// </summary>
        private void GridStatus_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (imgOk.Tag.Equals("D"))
                return;
            classNCM d = GridNCM.SelectedItem as classNCM;
            // On an existing row outside insert mode, only the toggle changes. The grid row and the
            // database change when Salvar is clicked.
            if (d != null && !InsertOuEdit.Equals("I"))
            {
                AtualizarTela();
                GridNCM.Items.Refresh();
            }
            else if (d == null && InsertOuEdit.Equals("I") && imgOk.Tag.Equals("A"))
            {
                if (Status.Tag.Equals("A"))
                    ToggleButton("I");
                else
                    ToggleButton("A");
            }
            else
            {
                if (Status.Tag.Equals("A"))
                    ToggleButton("I");
                else
                    ToggleButton("A");
            }


        }

        /// <summary>
        /// "A" shows the toggle on the right, green, with the text "Ativo"; any other value shows
        /// it on the left, grey, with "Inativo". Status.Tag is the value later saved as situacao.
        /// </summary>
        private void ToggleButton(string valor)
        {
            if (valor.Equals("A"))
            {
                Toggle.HorizontalAlignment = HorizontalAlignment.Right;
                Status.Text = "Ativo";
                Status.Tag = "A";
                Fundo.Fill = new SolidColorBrush(Color.FromArgb(0xFF, 0x00, 0x89, 0x06));
            }
            else
            {
                Toggle.HorizontalAlignment = HorizontalAlignment.Left;
                Status.Text = "Inativo";
                Status.Tag = "I";
                Fundo.Fill = new SolidColorBrush(Color.FromArgb(0xFF, 0x7E, 0x7E, 0x7E));
            }
        }

        /// <summary>
        /// Flips the status by the toggle's alignment and returns the new tag. It gives the same
        /// result as flipping by Status.Tag as long as ToggleButton keeps the two in step.
        /// </summary>
        private string AtualizarTela()
        {
            if (Toggle.HorizontalAlignment == HorizontalAlignment.Left)
            {
                Toggle.HorizontalAlignment = HorizontalAlignment.Right;
                Status.Text = "Ativo";
                Status.Tag = "A";
                Fundo.Fill = new SolidColorBrush(Color.FromArgb(0xFF, 0x00, 0x89, 0x06));
                
            }
            else
            {
                Toggle.HorizontalAlignment = HorizontalAlignment.Left;
                Status.Text = "Inativo";
                Status.Tag = "I";
                Fundo.Fill = new SolidColorBrush(Color.FromArgb(0xFF, 0x7E, 0x7E, 0x7E));
               
            }
            return Status.Tag.ToString();
        }

        /// <summary>
        /// Once the description is over 2000 characters, further key presses are marked handled, so
        /// the box ignores them.
        /// </summary>
        private void EdtDescNCM_KeyDown(object sender, KeyEventArgs e)
        {
           
            TextRange textRange = new TextRange(edtDescNCM.Document.ContentStart, edtDescNCM.Document.ContentEnd);
            String richText = textRange.Text;
            if (richText.Length > 2000)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// A null selection, such as after the list is emptied, leaves the fields unchanged.
        /// </summary>
        private void GridNCM_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            classNCM d = GridNCM.SelectedItem as classNCM;
            if (d == null)
                return;
            edtNCM.Text = d.ncm;
            edtItemCest.Text = d.item;
            edtCest.Text = d.cest;
            edtEx.Text = d.ex;
            // aliq_ipi is a string here, so the "0.00" format is not applied to it; the parse
            // below does the real formatting.
            edtAliqIPI.Text =string.Format(System.Globalization.CultureInfo.GetCultureInfo("pt-BR"), "{0:0.00}", d.aliq_ipi);
            edtDescNCM.Document.Blocks.Clear();
            edtDescNCM.AppendText(d.descricao);
            edtSeg.Text = d.segmento;
            ToggleButton(d.situacao);            
            try
            {
                // Accepts either separator: "12.5" and "12,5" both parse as 12.5 and are shown as
                // "12,50" in pt-BR; text that does not parse is shown with commas turned into
                // dots.
                double d1 = double.Parse(d.aliq_ipi.Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);
                edtAliqIPI.Text = String.Format(System.Globalization.CultureInfo.GetCultureInfo("pt-BR"), "{0:0.00}", d1);
            }
            catch (Exception) { edtAliqIPI.Text = d.aliq_ipi.Replace(",", "."); }

        }

        /// <summary>
        /// Normalizes on leaving the field the same way: "7.5" becomes "7,50", which the save code
        /// turns back into "7.50".
        /// </summary>
        private void EdtAliqIPI_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                double d1 = double.Parse(edtAliqIPI.Text.Trim().Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);
                edtAliqIPI.Text = String.Format(System.Globalization.CultureInfo.GetCultureInfo("pt-BR"), "{0:0.00}", d1);
            }
            catch (Exception) { edtAliqIPI.Text = edtAliqIPI.Text.Trim().Replace(",", "."); }
        }

        /// <summary>
        /// Clicking a cell in the description column scrolls the grid back to its left edge.
        /// </summary>
        private void GridNCM_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            classNCM d = GridNCM.SelectedItem as classNCM;
            if (d == null)
                return;

            int c1 = GridNCM.CurrentCell.Column.DisplayIndex;
            string coluna = GridNCM.CurrentCell.Column.SortMemberPath;

            if (!coluna.Equals("descricao"))
                return;

            try
            {
                // Finds the ScrollViewer by its name in the grid's template; if it is missing, the
                // null result throws, and the empty catch ignores it.
                ScrollViewer dataScrollViewer = (ScrollViewer)GridNCM.Template.FindName("DG_ScrollViewer", GridNCM);
                dataScrollViewer.ScrollToHorizontalOffset(0.0);
            }
            catch (Exception) { }
        }
    }
}
