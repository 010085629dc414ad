/*
 * A WPF window for viewing, adding, editing and deleting one row of nfe_end_entrega, which is
 * keyed by an NFe id and an address type. The caller constructs the window and then calls
 * TipoEndereco, which loads the state list and runs Restaurar to fill the fields from the stored
 * row, if there is one. The buttons are images whose Tag strings act as flags ("A" active, "D"
 * disabled, "EA" delete mode, "CA" cancel mode, "ED" cancel/delete disabled), and each click
 * handler checks its tag first. Habilitado switches between view mode and edit mode. Ok validates
 * the form and then inserts or updates according to InsertOuEdite. Whenever code sets the state
 * combo itself, it detaches the state SelectionChanged handler, because that handler reloads the
 * cities and clears the chosen city.
 */
using EvreVik.Selects;
using EvreVik.ViewModel;
using Npgsql;
using SharedVariables;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ViewModel;

namespace EvreVik
{
    /// <summary>
    /// Interaction logic for nfe_end_entrega_retirada.xaml
    /// </summary>
    public partial class nfe_end_entrega_retirada : Window
    {

        /// <summary>
        /// Loads the cities of a state, both as a return value and in its ListCidades property,
        /// which btnBuscaCep_Click reads.
        /// </summary>
        Selects.SelectCidades cidades = new Selects.SelectCidades();
        SelectAuxEstado s_Estados = new SelectAuxEstado();
        SelectEndEntrega s_EndEntrega = new SelectEndEntrega();
        classAuxiliarTelas ax = new classAuxiliarTelas();
        ClassUpdate sql = new ClassUpdate();

        /// <summary>
        /// Address type passed to TipoEndereco; it filters the lookup in Restaurar and is written
        /// to the tipo column on insert.
        /// </summary>
        string TipEnd = "";
        /// <summary>
        /// "I" makes Ok insert, "E" makes it update, and "" (set by Habilitado(false)) makes Ok
        /// only lock the fields.
        /// </summary>
        string InsertOuEdite = "";
        /// <summary>
        /// State code that is written to the uf column. Restaurar and btnOk_Click set it; the state
        /// SelectionChanged handler uses a local variable of the same name and leaves this field
        /// alone.
        /// </summary>
        string UF = "";
        int id_nfe = 0;
        /// <summary>
        /// Key of the loaded row; 0 means no row is stored, which enables Add and makes Cancel
        /// clear the fields instead of reloading them.
        /// </summary>
        int id = 0;
        int cod_ibge = 0;

        private App app = Application.Current as App;

        public nfe_end_entrega_retirada()
        {
            InitializeComponent();
            // Detaches the state handler so that selections made while loading do not reset the
            // city list; Add attaches it again.
            cbxEstado.SelectionChanged -= cbxEstado_SelectionChanged;
        }

        /// <summary>
        /// Entry point that must run before the window is used: it stores the type and NFe id,
        /// awaits the state list so that Restaurar can match against it, and then restores. Being
        /// async void, its errors are not observable by the caller.
        /// </summary>
        public async void TipoEndereco(string Tipo, int _id_nfe)
        {
            TipEnd = Tipo;
            id_nfe = _id_nfe;
            cbxEstado.ItemsSource = await s_Estados.ListaAuxEstado(SharedVariables.apps.StrConn, "");
            Restaurar();
        }

        /// <summary>
        /// Fills the form from the stored row. ListaEndEntrega is not awaited, and everything
        /// before the first await (the tags and id) runs synchronously, so callers such as
        /// FazInsert see the new id as soon as the call returns. Cities are loaded afterward for
        /// the matched state.
        /// </summary>
        private async void Restaurar()
        {
            if(s_EndEntrega.ListaEndEntrega(SharedVariables.apps.StrConn, id_nfe.ToString(), TipEnd) != null)
            {
                foreach (classEndEntrega c in s_EndEntrega.ListEndEntrega)
                {
                    // With a row present, Add is disabled and Cancel becomes Delete.
                    imgAdd.Tag = "D";
                    imgCancelar.Tag = "EA";

                    id = c.id;
                    edtCNPJ.Text = c.cnpj_cpf;
                    edtEndereco.Text = c.logradouro;
                    edtNumero.Text = c.numero;
                    edtComp.Text = c.complemento;
                    edtBairro.Text = c.bairro;

                    // The state is chosen with the handler off, so the cities loaded below keep
                    // their selection; if no state matches, UF keeps its earlier value.
                    cbxEstado.SelectionChanged -= cbxEstado_SelectionChanged;

                    foreach (classAuxEstado x in cbxEstado.ItemsSource)
                    {
                        if (c.uf.Equals(x.sigla))
                        {
                            UF = x.sigla;
                            cbxEstado.SelectedItem = x;
                            break;
                        }
                    }

                    cbxEstado.SelectionChanged += cbxEstado_SelectionChanged;

                    // Cities load for the state of the stored address.
                    cbxCidades.ItemsSource = await cidades.BuscaCidades(SharedVariables.apps.StrConn, UF);

                    foreach (classCidades x in cbxCidades.ItemsSource)
                    {
                        // The stored c_municipio is text, so it is compared with the IBGE code
                        // converted to a string.
                        if (c.c_municipio.Equals(x.cod_ibge.ToString()))
                        {
                            cbxCidades.SelectedItem = x;
                            break;
                        }
                    }
                }
            }
            else
            {
                // With no row, there is nothing to edit; only Add stays usable.
                imgEditar.Tag = "D";
                cbxEstado.SelectedIndex = -1;
            }
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            if (imgAdd.Tag.Equals("D")) return;
            // Removing before adding leaves exactly one subscription, however many times Add is
            // pressed.
            cbxEstado.SelectionChanged -= cbxEstado_SelectionChanged;
            cbxEstado.SelectionChanged += cbxEstado_SelectionChanged;
            InsertOuEdite = "I";
            Habilitado(true);
        }

        private void btnEditar_Click(object sender, RoutedEventArgs e)
        {
            if (imgEditar.Tag.Equals("D")) return;
            InsertOuEdite = "E";
            Habilitado(true);
        }

        private async void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // Wrapping SelectedItem in a one-item list lets foreach cast it to the typed variable;
            // a null selection still yields one null item, which the check below catches.
            foreach (classAuxEstado c in new List<object>() { cbxEstado.SelectedItem })
            {
                if(c == null)
                {
                    MessageBox.Show("O Campo Estado é de preenchimento Obrigatório!", "SSL - Campo Obrigatório",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    cbxEstado.IsDropDownOpen = true;
                    return;
                }
                // The field UF comes from the current selection here, because the SelectionChanged
                // handler does not update it.
                UF = c.sigla;
            }

            foreach (classCidades c in new List<object>() { cbxCidades.SelectedItem })
            {
                if(c == null)
                {
                    MessageBox.Show("O Campo Cidade é de preenchimento Obrigatório!", "SSL - Campo Obrigatório",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    cbxCidades.IsDropDownOpen = true;
                    return;
                }
                // cod_ibge is set only at this point, so the insert and the update always use the
                // city that was validated here.
                cod_ibge = c.cod_ibge;
            }

            // The text is checked as it appears, separators included, exactly as the mask and
            // LostFocus formatting left it.
            if (!ax.ValidaCPF_CNPJ(edtCNPJ.Text.Trim()))
            {
                MessageBox.Show("O CPF/CNPJ Informado é invalido!", "SSL - Campo Obrigatório",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                edtCNPJ.Focus();
                return;
            }

            if (InsertOuEdite.Equals("I"))
            {
                // On a failed save the method returns before Habilitado(false), so the form stays
                // editable with the user's input.
                if (!FazInsert()) return;
            }
            else if (InsertOuEdite.Equals("E"))
            {
                if (!await FazUpdate()) return;
            }

            // Reached also when InsertOuEdite is "", in which case the fields are only locked
            // again.
            Habilitado(false);
        }

        /// <summary>
        /// Inserts the form as a new row for id_nfe and TipEnd. The inner catch logs command errors
        /// to Debug, and the outer catch drops connection errors silently; both end in false.
        /// </summary>
        private bool FazInsert()
        {
            try
            {
                using (NpgsqlConnection conn = new NpgsqlConnection(SharedVariables.apps.StrConn))
                {
                    conn.Open();
                    string Sql = "insert into nfe_end_entrega (id_nfe, cnpj_cpf, logradouro, numero, complemento, bairro, c_municipio, x_municipio, uf, tipo) " +
                                "values (@id_nfe, @cnpj_cpf, @logradouro, @numero, @complemento, @bairro, @c_municipio, @x_municipio, @uf, @tipo)";
                    using(NpgsqlCommand cmd = new NpgsqlCommand(Sql, conn))
                    {
                        cmd.Parameters.AddWithValue("id_nfe", id_nfe);
                        cmd.Parameters.AddWithValue("cnpj_cpf", edtCNPJ.Text.Trim());
                        cmd.Parameters.AddWithValue("logradouro", edtEndereco.Text.Trim());
                        // A blank number is stored as "S/N", and a blank complement is stored as
                        // SQL NULL; FazUpdate applies the same rules.
                        if(edtNumero.Text.Trim().Equals("")) cmd.Parameters.AddWithValue("numero", "S/N");
                        else cmd.Parameters.AddWithValue("numero", edtNumero.Text.Trim());
                        if(edtComp.Text.Trim().Equals("")) cmd.Parameters.AddWithValue("complemento", DBNull.Value);
                        else cmd.Parameters.AddWithValue("complemento", edtComp.Text.Trim());
                        cmd.Parameters.AddWithValue("bairro", edtBairro.Text.Trim());
                        cmd.Parameters.AddWithValue("c_municipio", cod_ibge);
                        // The city name is taken from the combo's display text, while c_municipio
                        // holds the IBGE code of the selected item.
                        cmd.Parameters.AddWithValue("x_municipio", cbxCidades.Text.Trim());
                        cmd.Parameters.AddWithValue("uf", UF);
                        cmd.Parameters.AddWithValue("tipo", TipEnd);
                        try
                        {
                            cmd.ExecuteNonQuery();
                            // Reloads the row so that id gets the new key; otherwise id would stay
                            // 0, and Habilitado(false) in Ok would re-enable Add.
                            Restaurar();
                            return true;
                        }catch(Exception err) { Debug.WriteLine(err.Message); }
                    }
                }
            }catch(Exception) { }

            return false;
        }

        /// <summary>
        /// Updates the row keyed by id with the form values; id_nfe and tipo are left as they are.
        /// Any exception is written to Debug and returns false.
        /// </summary>
        private async Task<bool> FazUpdate()
        {
            string UPDATE = "", Numero = "";
            object Complemento = DBNull.Value;

            if (edtNumero.Text.Trim().Equals("")) Numero = "S/N";
            else Numero = edtNumero.Text.Trim();

            if (edtComp.Text.Trim().Equals("")) Complemento = DBNull.Value;
            else Complemento = edtComp.Text.Trim();

            UPDATE = "update nfe_end_entrega set cnpj_cpf=@cnpj_cpf," +
                "logradouro=@logradouro, numero=@numero, complemento=@complemento," +
                "bairro=@bairro, c_municipio=@c_municipio, x_municipio=@x_municipio," +
                "uf=@uf where id=@id";

            try
            {
                using (NpgsqlConnection conn = new NpgsqlConnection(SharedVariables.apps.StrConn))
                {
                    await conn.OpenAsync();
                    using (NpgsqlCommand cmd = new NpgsqlCommand(UPDATE, conn))
                    {
                        cmd.Parameters.AddWithValue("cnpj_cpf", edtCNPJ.Text.Trim());
                        cmd.Parameters.AddWithValue("logradouro", edtEndereco.Text.Trim());
                        cmd.Parameters.AddWithValue("numero", Numero);
                        cmd.Parameters.AddWithValue("complemento", Complemento);
                        cmd.Parameters.AddWithValue("bairro", edtBairro.Text.Trim());
                        cmd.Parameters.AddWithValue("c_municipio", cod_ibge);
                        // Unlike the insert, the city text is not trimmed here.
                        cmd.Parameters.AddWithValue("x_municipio", cbxCidades.Text);
                        cmd.Parameters.AddWithValue("uf", UF);
                        cmd.Parameters.AddWithValue("id", id);
                        await cmd.ExecuteNonQueryAsync();
                        return true;
                    }
                }
            }
            catch (Exception err) { Debug.WriteLine(err.Message); }

            return false;
        }

        /// <summary>
        /// Enter moves focus to the next control in tab order, like the other KeyUp handlers below.
        /// </summary>
        private void edtEndereco_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                var element = sender as UIElement;
                if (element != null)
                    element.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }

        private void edtBairro_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                var element = sender as UIElement;
                if (element != null)
                    element.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }

        private void edtComp_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                var element = sender as UIElement;
                if (element != null)
                    element.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }

        private void edtCNPJ_KeyDown(object sender, KeyEventArgs e)
        {
            // Only the top-row and numpad digit keys pass; every other key is marked handled.
            if (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)
            {
                e.Handled = false;
            }
            else if (e.Key >= Key.D0 && e.Key <= Key.D9)
            {
                e.Handled = false;
            }
            else e.Handled = true;
        }

        private void edtCNPJ_KeyUp(object sender, KeyEventArgs e)
        {
            // Backspace returns early so that deleting back to a separator position does not
            // append the separator again.
            if (e.Key == Key.Back) return;

            if (e.Key == Key.Return)
            {
                var element = sender as UIElement;
                if (element != null)
                    element.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
            if (e.Key == Key.Tab)
            {
                var element = sender as UIElement;
                if (element != null)
                    element.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }

            // Appends the CNPJ separators as the text grows: "12" becomes "12.", "12.345" becomes
            // "12.345.", "12.345.678" becomes "12.345.678/", and "12.345.678/0001" becomes
            // "12.345.678/0001-". The caret is then moved to the end.
            if (edtCNPJ.Text.Length == 2)
            {
                edtCNPJ.Text = edtCNPJ.Text + ".";
                edtCNPJ.Select(edtCNPJ.Text.Length, 0);
            }
            else if (edtCNPJ.Text.Length == 6)
            {
                edtCNPJ.Text = edtCNPJ.Text + ".";
                edtCNPJ.Select(edtCNPJ.Text.Length, 0);
            }
            else if (edtCNPJ.Text.Length == 10)
            {
                edtCNPJ.Text = edtCNPJ.Text + "/";
                edtCNPJ.Select(edtCNPJ.Text.Length, 0);
            }
            else if (edtCNPJ.Text.Length == 15)
            {
                edtCNPJ.Text = edtCNPJ.Text + "-";
                edtCNPJ.Select(edtCNPJ.Text.Length, 0);
            }
        }

        private void edtCNPJ_LostFocus(object sender, RoutedEventArgs e)
        {
            // With the separators removed, 11 digits are treated as a CPF. For example, the masked
            // "12.345.678/901" strips to 11 digits and is reformatted by FormatCPF; any other
            // non-blank text goes to FormatCNPJ.
            if (edtCNPJ.Text.Replace(".", "").Replace("-", "").Replace("/", "").Length == 11)
            {
                edtCNPJ.Text = ax.FormatCPF(edtCNPJ.Text);
                return;
            }
            else
            {
                if (!edtCNPJ.Text.Trim().Equals(""))
                {
                    edtCNPJ.Text = ax.FormatCNPJ(edtCNPJ.Text);
                    return;
                }
            }
        }

        private async void btnExcluirCancelar_Click(object sender, RoutedEventArgs e)
        {
            // The button serves as Cancel while editing and as Delete while viewing; "ED" disables
            // both.
            if (imgCancelar.Tag.Equals("ED")) return;

            // imgOk is "A" only in edit mode, so this branch cancels the edit.
            if (imgOk.Tag.Equals("A"))
            {
                // Locks the fields first, because Habilitado(false) resets the tags and the lines
                // below then override some of them for the no-row case.
                Habilitado(false);
                if(id == 0)
                {
                    LimpaCampo();
                    imgCancelar.Tag = "ED";
                    imgEditar.Tag = "D";
                }
                else { Restaurar(); }
            }
            else if (imgCancelar.Tag.Equals("EA"))
            {
                MessageBoxResult result = MessageBox.Show("Deseja excluir este endereço?", "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
                switch (result)
                {
                    case MessageBoxResult.Yes:
                        // The row is deleted by id through ClassUpdate; the form is cleared only
                        // if ExcSql returns true.
                        if(await sql.ExcSql(SharedVariables.apps.StrConn, "delete from nfe_end_entrega where id ='" + id.ToString() + "'"))
                        {
                            LimpaCampo();
                            imgCancelar.Tag = "ED";
                            imgAdd.Tag = "A";
                            imgEditar.Tag = "D";
                            // Resetting id to 0 marks that no row exists, so later Cancel and
                            // Habilitado calls treat the form as new.
                            id = 0;
                        }
                        break;
                }
            }
        }

        void LimpaCampo()
        {
            edtCNPJ.Text = "";
            edtEndereco.Text = "";
            edtNumero.Text = "";
            edtComp.Text = "";
            edtBairro.Text = "";
            cbxEstado.SelectedIndex = -1;
            cbxCidades.SelectedIndex = -1;
        }

        /// <summary>
        /// Reloads the cities for the newly selected state and clears the city choice; with no
        /// selection, an empty state code is passed.
        /// </summary>
        private async void cbxEstado_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string UF = "";
            foreach (classAuxEstado c in new List<object>() { cbxEstado.SelectedItem })
            {
                if (c != null)
                {
                    UF = c.sigla;
                    break;
                }
            }
            cbxCidades.ItemsSource = await cidades.BuscaCidades(SharedVariables.apps.StrConn, UF);
            cbxCidades.SelectedIndex = -1;
        }

        /// <summary>
        /// true opens the fields for editing, enables Ok, and turns Cancel and the address lookup
        /// on; false locks the fields, clears InsertOuEdite, and puts the buttons back into view
        /// mode.
        /// </summary>
        void Habilitado(bool SimNao)
        {
            Util.TrocaCor(edtCNPJ, SimNao);
            Util.TrocaCor(edtEndereco, SimNao);
            Util.TrocaCor(edtNumero, SimNao);
            Util.TrocaCor(edtComp, SimNao);
            Util.TrocaCor(edtBairro, SimNao);
            Util.TrocaCor(cbxEstado, SimNao);
            Util.TrocaCor(cbxCidades, SimNao);
            edtCNPJ.IsReadOnly = !SimNao;
            edtEndereco.IsReadOnly = !SimNao;
            edtNumero.IsReadOnly = !SimNao;
            edtComp.IsReadOnly = !SimNao;
            edtBairro.IsReadOnly = !SimNao;
            cbxEstado.IsReadOnly = !SimNao;
            cbxCidades.IsReadOnly = !SimNao;

            if (!SimNao)
            {
                InsertOuEdite = "";
                // Add stays available only while no row is stored.
                imgAdd.Tag = id == 0 ? "A" : "D";
                imgEditar.Tag = "A";
                imgOk.Tag = "D";
                imgCancelar.Tag = "EA";
                imgBtnCorreios.Tag = "D";
            }
            else
            {
                imgAdd.Tag = "D";
                imgEditar.Tag = "D";
                imgOk.Tag = "A";
                imgCancelar.Tag = "CA";
                imgBtnCorreios.Tag = "A";
            }
        }

        private async void btnBuscaCep_Click(object sender, RoutedEventArgs e)
        {
            // The address lookup works only in edit mode.
            if (imgBtnCorreios.Tag.Equals("D")) return;

            // Asks for a postal code; the lookup below reads SharedVariables.apps.CEP, not the
            // dialog itself.
            Custom_Dialog.InformaCep window = new Custom_Dialog.InformaCep { Owner = this.Owner };
            if (window.ShowDialog() == true)
            {
                try
                {
                    using (wsCorreios.AtendeClienteClient webService = new wsCorreios.AtendeClienteClient())
                    {
                        // Queries the Correios web service and copies each non-null field in upper
                        // case; empty results leave the fields unchanged.
                        wsCorreios.enderecoERP rsp = webService.consultaCEP(SharedVariables.apps.CEP);
                        if(rsp != null)
                        {
                            if(rsp.end != null)
                                edtEndereco.Text = rsp.end.ToUpper();
                            if (rsp.complemento != null)
                                edtComp.Text = rsp.complemento.ToUpper();
                            if (rsp.bairro != null)
                                edtBairro.Text = rsp.bairro.ToUpper();

                            string Sigla = "";
                            // The state is chosen with the handler detached so that it does not
                            // clear the city selected below.
                            cbxEstado.SelectionChanged -= cbxEstado_SelectionChanged;
                            foreach (classAuxEstado c in s_Estados.ListAuxEstado)
                            {
                                if (c == null) { break; }
                                if (c.sigla.Equals(rsp.uf.ToUpper()))
                                {
                                    Sigla = c.sigla;
                                    cbxEstado.SelectedItem = c;
                                    break;
                                }
                            }
                            cbxEstado.SelectionChanged += cbxEstado_SelectionChanged;
                            // The city list is fetched for the returned state. Matching below
                            // iterates cidades.ListCidades rather than the combo items.
                            cbxCidades.ItemsSource = await cidades.BuscaCidades(SharedVariables.apps.StrConn, Sigla);

                            // The city is matched by its upper-cased name against the list that
                            // BuscaCidades has just filled.
                            foreach (classCidades c in cidades.ListCidades)
                            {
                                if (c.nom_municipio.Equals(rsp.cidade.ToUpper()))
                                {
                                    cbxCidades.SelectedItem = c;
                                    break;
                                }
                            }
                        }
                        
                    }
                }
                catch (Exception ex)
                {
                    // Any failure, such as a network error or a missing uf or cidade in the reply,
                    // is only written to the console, and the fields already filled are kept.
                    Console.WriteLine(ex.ToString());
                }
            }
        }
    }
}
