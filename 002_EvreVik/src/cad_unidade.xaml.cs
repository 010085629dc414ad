/*
 * Provides a window for listing, adding, editing and deleting measurement units, shown in a grid
 * loaded from selectUnidades.ListaUnidades. Each write goes either to a web service through
 * classWebUnidade.CrudExtUnidade or to the PostgreSQL unidade table, chosen by
 * SharedVariables.apps.VersaoWeb, and the in-memory ListUnidades is then patched to match. The
 * handlers share state through fields. Habilit marks edit mode, InsertOuEdite picks insert or
 * update for the OK button, id_Unidade and Sigla carry the current row between handlers, and the
 * Tag strings of the toolbar images decide which buttons respond. Add or Edit must come before OK,
 * and selecting a row refills the fields through Restaurar except while editing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using EvreVik.Selects;
using Npgsql;
using EvreVik.ViewModel;
using System.Diagnostics.CodeAnalysis;


namespace EvreVik
{
    /// <summary>
    /// Lógica interna para cad_unidade.xaml
    /// </summary>
    public partial class cad_unidade : Window
    {
        #region WebAPI
        /// <summary>
        /// Web client used only when VersaoWeb is true; each call returns a bool that decides
        /// whether the local list is patched.
        /// </summary>
        classWebServiceRestFull.classWebUnidade wUnidade = new classWebServiceRestFull.classWebUnidade();
        #endregion
        /// <summary>
        /// Id of the row last copied into the fields by Restaurar; Editar uses it to find the
        /// record to update and returns false if no row carries it.
        /// </summary>
        private int id_Unidade;
        /// <summary>
        /// True while the text boxes are editable; it blocks Restaurar and refresh, lets OK run,
        /// and turns the delete button into a cancel.
        /// </summary>
        private bool Habilit = false;
        /// <summary>
        /// Set to true after a successful save or a delete, and handed back as DialogResult when
        /// the window closes.
        /// </summary>
        private bool PodeAtualizar = false;
        /// <summary>
        /// "I" for insert, "E" for edit, empty when idle; with an empty value btnOk saves nothing
        /// but still resets the form.
        /// </summary>
        private string InsertOuEdite = "";
        private App app = System.Windows.Application.Current as App;
        Selects.selectUnidades s_und = new EvreVik.Selects.selectUnidades();
        /// <summary>
        /// Sigla to reselect after a reload; Restaurar consumes it once and clears it.
        /// </summary>
        private string Sigla = "";
        global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();

        public cad_unidade()
        {
            InitializeComponent();
            Inicializar();
        }
        /// <summary>
        /// Being async void, the grid fills after the constructor returns, and an exception from
        /// ListaUnidades is not caught here.
        /// </summary>
        private async void Inicializar()
        {
            GridUnidade.ItemsSource = await s_und.ListaUnidades(SharedVariables.apps.StrConn);
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // A Tag of "D" marks the button disabled; Habilitado sets it while editing, so a
            // second click during an insert is ignored.
            if (imgAdd.Tag.Equals("D"))
                return;

            Habilit = true;
            InsertOuEdite = "I";
            // Habilitado(true) sets imgCancelar.Tag to "ED", which btnExcluirCancelar rejects, so
            // the "CA" assignment below must come after this call for Cancel to work during the
            // insert.
            Habilitado(true);
            TipTitulo.Text = "Novo Cadastro";
            TipDetalhe.Text = "Clique aqui para adicionar um novo cadastro.";
            TipTilCancelar.Text = "Cancelar Ação";
            TipDetalheCalcelar.Text = "Cancelar esta ação neste cadastro, as alterações feitas não serão salvas.";

            imgAdd.Tag = "D";
            imgCancelar.Tag = "CA";

            // Clears the fields last, so the new record starts empty with valor 1.
            LimpaCampos();

        }

        private void btnEditar_Click(object sender, RoutedEventArgs e)
        {
            if (imgEditar.Tag.Equals("D"))
                return;

            // Unlike Add, the fields keep the values Restaurar copied from the selected row, and
            // id_Unidade still points at that row for Editar.
            InsertOuEdite = "E";
            Habilit = true;
            Habilitado(true);
            TipTilCancelar.Text = "Cancelar Ação";
            TipDetalheCalcelar.Text = "Cancelar esta ação neste cadastro, as alterações feitas não serão salvas.";

            // Same order as in Add: these Tags overwrite what Habilitado just set so Cancel stays
            // active.
            imgAdd.Tag = "D";
            imgCancelar.Tag = "CA";


        }

        private async void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // Without Add or Edit first there is nothing to save.
            if (Habilit == false)
                return;

            // Only the empty string is rejected; a description made of spaces passes this check.
            if (edtDesc.Text.Equals(""))
            {
                MessageBox.Show("O Campo Descrição é de preenchimento Obrigatório!",
                 "PRIRORA - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            if (edtSigla.Text.Equals(""))
            {
                MessageBox.Show("O Campo Sigla é de preenchimento Obrigatório!",
                 "PRIRORA - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            // Whatever valor was typed is replaced with 1 before saving, so Gravar and Editar both
            // store 1.
            edtValor.Text = "1";


            if (InsertOuEdite.Equals("I"))
            {
                // On failure the form stays as the save method left it; a duplicate sigla error
                // has already switched edit mode off.
                if (await Gravar() == false)
                    return;
            }
            else if (InsertOuEdite.Equals("E"))
            {
                if (await Editar() == false)
                    return;
            }

            PodeAtualizar = true;
            InsertOuEdite = "";
            Habilit = false;
            Habilitado(false);
            // Saved before the reload so the row just written can be found in the new list.
            Sigla = edtSigla.Text;
            GridUnidade.ItemsSource = await s_und.ListaUnidades(SharedVariables.apps.StrConn);
            // If no row is selected Restaurar returns early and leaves Sigla untouched, and the
            // loop below selects the row with that sigla.
            Restaurar();
            try
            {
                // Every row is checked, so with duplicate siglas the last match stays selected;
                // each selection raises SelectionChanged and so runs Restaurar.
                foreach (classUnidade g in GridUnidade.ItemsSource)
                {
                    classUnidade a = g;
                    if (a.sigla.Equals(Sigla))
                    {
                        GridUnidade.SelectedItem = g;
                        GridUnidade.ScrollIntoView(g);
                        GridUnidade.Focus();

                    }
                }
            }
            catch (Exception ee)
            {
                MessageBox.Show(ee.Message);
            }


        }

        private async void btnExcluirCancelar_Click(object sender, RoutedEventArgs e)
        {
            // "ED" and "CD" mark the button disabled; Habilitado(true) sets "ED", and Add or Edit
            // replace it with "CA".
            if (imgCancelar.Tag.Equals("ED") || imgCancelar.Tag.Equals("CD"))
                return;

            // In edit mode the button cancels: unsaved typing is discarded when Restaurar reloads
            // the selected row's values.
            if (Habilit == true)
            {
                Habilit = false;
                Habilitado(false);
                TipTilCancelar.Text = "Apagar um registro";
                TipDetalheCalcelar.Text = "Clique aqui para apagar este registro.\r\n\r\nObs.: Registros que já foram utilizados não podem ser apagados... ";
                var item = GridUnidade.SelectedItem as classUnidade;

                // With no selected row the button stays disabled, since there is nothing to
                // delete.
                if (item == null)
                    imgCancelar.Tag = "ED";
                else
                    imgCancelar.Tag = "EA";
                Restaurar();
                return;
            }


            var item2 = GridUnidade.SelectedItem as classUnidade;
            if (item2 == null)
                return;

            int aux = item2.id;
            var aux2 = item2.flgExcluir;

            // flgExcluir false marks a system-default unit, which cannot be deleted here; the
            // desktop insert writes new units with it set to true.
            if (aux2 == false)
            {
                MessageBox.Show("Esta unidade de medida é padrão do sistema e não pode ser excluida!",
                 "ERP PRIRORA - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            Habilit = false;
            Habilitado(false);


            MessageBoxResult result = MessageBox.Show("Deseja apagar esta Unidade? \n\n(" + item2.sigla + ") " + item2.descricao + "", "PRIRORA - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
            switch (result)
            {
                case MessageBoxResult.Yes:
                    #region WebAPI
                    if (SharedVariables.apps.VersaoWeb)
                    {
                        // Web delete sends only the id, with empty strings for the other
                        // arguments; the row leaves the local list only when the service returns
                        // true.
                        if (await wUnidade.CrudExtUnidade("dUnidade", "", "", "", item2.id.ToString()))
                        {
                            s_und.ListUnidades.Remove(item2);
                        }
                    }
                    #endregion
                    #region Desktop
                    else
                    {
                        using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
                        {

                            Conex1.Open();
                            // The desktop branch deletes by sigla, not by id, so every database
                            // row with that sigla goes.
                            string DELETE = "delete from unidade where sigla = @sigla";
                            using (NpgsqlCommand pgCom = new NpgsqlCommand(DELETE, Conex1))
                            {
                                pgCom.Parameters.AddWithValue("sigla", (object)item2.sigla ?? DBNull.Value);
                                try
                                {
                                    pgCom.ExecuteNonQuery();
                                    PodeAtualizar = true;
                                }
                                catch (Exception ex)
                                {
                                    // An error mentioning cad_produto_fk2 means a product still
                                    // uses this unit; break leaves the switch and skips the
                                    // removal from the local list below.
                                    if (ex.ToString().Contains("cad_produto_fk2"))
                                    {
                                        MessageBox.Show("Esta unidade de medida já foi utilizada e não pode ser mais ser excluida!",
                   "PRIRORA - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        break;
                                    }

                                    MessageBox.Show(ex.ToString());
                                }
                            }

                            // Runs after the command whether it succeeded or failed with any error
                            // other than cad_produto_fk2.
                            s_und.ListUnidades.Remove(item2);
                        }
                    }
                    #endregion
                    break;
                case MessageBoxResult.No:
                    break;
            }
        }

        private async void btnAtualizar_Click(object sender, RoutedEventArgs e)
        {
            // Refresh is ignored while editing, so typed values are not lost.
            if (Habilit == true)
                return;

            Sigla = edtSigla.Text;
            GridUnidade.ItemsSource = await s_und.ListaUnidades(SharedVariables.apps.StrConn);
            // Selects the first row whose sigla equals the one in the field, or nothing when none
            // matches.
            GridUnidade.SelectedItem = GridUnidade.ItemsSource?.Cast<classUnidade>().FirstOrDefault(u => u.sigla.Equals(Sigla));
            Restaurar();
        }
        #region metodos bancos
        private async Task<bool> Editar()
        {
            // Looks the row up in the grid by id_Unidade; returns false when that row is no longer
            // in the list.
            var item = GridUnidade.ItemsSource?.Cast<classUnidade>().FirstOrDefault(u => u.id == this.id_Unidade);
            if (item == null)
                return false;

            var aux2 = item.flgExcluir;

            // System-default units (flgExcluir false) cannot be edited either.
            if (aux2 == false)
            {
                MessageBox.Show("Esta unidade de medida é padrão do sistema e não pode ser editada!",
                 "PRIRORA - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
            Sigla = edtSigla.Text;

            #region WebAPI
            if (SharedVariables.apps.VersaoWeb)
            {
                // Sends trimmed text and the valor with a comma turned into a point, so "1,5"
                // becomes "1.5"; the id goes as a string.
                if (await wUnidade.CrudExtUnidade("eUnidade", edtSigla.Text.Trim(), edtDesc.Text.Trim(),
               edtValor.Text.Trim().Replace(",", "."), item.id.ToString()))
                {
                    foreach (var it in s_und.ListUnidades)
                    {
                        // This matches the id stored by Restaurar for the last displayed row, the
                        // same row as item.
                        if (it.id == this.id_Unidade)
                        {
                            it.sigla = edtSigla.Text;
                            it.descricao = edtDesc.Text;
                            it.unid_valor = Aux.ConverterParaDecimal(edtValor.Text);
                        }
                    }
                    return true;
                }
                else
                    return false;
            }
            #endregion
            #region Desktop
            else
            {
                using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
                {

                    Conex1.Open();

                    // The update is keyed by id, so the sigla itself may change.
                    string UPDATE = "update unidade set sigla = @sigla, descricao = @descricao, unid_valor = @unid_valor WHERE id = @id";
                    using (NpgsqlCommand pgCom = new NpgsqlCommand(UPDATE, Conex1))
                    {
                        pgCom.Parameters.AddWithValue("sigla", edtSigla.Text.Trim());
                        pgCom.Parameters.AddWithValue("descricao", edtDesc.Text);
                        pgCom.Parameters.AddWithValue("unid_valor", Aux.ConverterParaDecimal(edtValor.Text));
                        pgCom.Parameters.AddWithValue("id", item.id);
                        try
                        {
                            pgCom.ExecuteNonQuery();
                            foreach (var it in s_und.ListUnidades)
                            {
                                if (it.id == this.id_Unidade)
                                {
                                    it.sigla = edtSigla.Text;
                                    it.descricao = edtDesc.Text;
                                    it.unid_valor = Aux.ConverterParaDecimal(edtValor.Text);
                                }
                            }
                            return true;
                        }
                        catch (Exception ex)
                        {
                            // An error mentioning unidade_pkey is taken as a duplicate unit: the
                            // row with that sigla is selected and edit mode is switched off before
                            // returning false.
                            if (ex.ToString().Contains("unidade_pkey"))
                            {
                                MessageBox.Show("Esta unidade de medida já está cadastrada e não pode ser cadastrada novamente!",
                                 "PRIRORA - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                foreach (classUnidade g in GridUnidade.ItemsSource)
                                {
                                    classUnidade a = g;
                                    if (a.sigla.Equals(edtSigla.Text.Trim()))
                                    {
                                        GridUnidade.SelectedItem = g;
                                        GridUnidade.ScrollIntoView(g);
                                        GridUnidade.Focus();
                                    }
                                }
                                Habilit = false;
                                Habilitado(false);
                                return false;

                            }
                            else
                                MessageBox.Show(ex.ToString());
                            return false;
                        }
                        finally { }
                    }
                }
            }
            #endregion
        }

        private async Task<bool> Gravar()
        {
            #region WebAPI
            if (SharedVariables.apps.VersaoWeb)
            {
                // Insert over the web passes "0" as the id.
                if (await wUnidade.CrudExtUnidade("iUnidade", edtSigla.Text.Trim(), edtDesc.Text.Trim(), edtValor.Text.Trim().Replace(",", "."), "0"))
                {
                    // The new local row gets the highest id in the list plus one, so ids 1, 2 and
                    // 7 give 8; Max throws InvalidOperationException on an empty list.
                    var max = ((from t in s_und.ListUnidades select t.id).Max());
                    s_und.ListUnidades.Add(new ViewModel.classUnidade(max + 1, edtSigla.Text,
                                 edtDesc.Text, Aux.ConverterParaDecimal(edtValor.Text), true));
                    return true;
                }
                else
                    return false;
            }
            #endregion
            #region Desktop
            else
            {
                using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
                {

                    Conex1.Open();

                    string INSERT = "insert into unidade (sigla, descricao, unid_valor, flgExcluir) values (@sigla, @descricao, @unid_valor, @flgExcluir)";

                    using (NpgsqlCommand pgCom = new NpgsqlCommand(INSERT, Conex1))
                    {
                        pgCom.Parameters.AddWithValue("sigla", edtSigla.Text.Trim());
                        pgCom.Parameters.AddWithValue("descricao", edtDesc.Text.Trim());
                        pgCom.Parameters.AddWithValue("unid_valor", Aux.ConverterParaDecimal(edtValor.Text));
                        // New units are written with flgExcluir true, so unlike system defaults
                        // they can later be edited or deleted.
                        pgCom.Parameters.AddWithValue("flgExcluir", true);
                        try
                        {
                            pgCom.ExecuteNonQuery();
                            // Same local id rule as the web branch; it runs inside the try, so an
                            // exception here reaches the catch below after the insert has run.
                            var max = ((from t in this.s_und.ListUnidades select t.id).Max());
                            s_und.ListUnidades.Add(new ViewModel.classUnidade(max + 1, edtSigla.Text,
                                 edtDesc.Text, Aux.ConverterParaDecimal(edtValor.Text), true));
                            return true;
                        }
                        catch (Exception ex)
                        {
                            // Duplicate handling is the same as in Editar.
                            if (ex.ToString().Contains("unidade_pkey"))
                            {
                                MessageBox.Show("Esta unidade de medida já está cadastrada e não pode ser cadastrada novamente!",
                                 "PRIRORA - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                //seleciona o grid onde está
                                foreach (classUnidade g in GridUnidade.ItemsSource)
                                {
                                    classUnidade a = g;
                                    if (a.sigla.Equals(edtSigla.Text.Trim()))
                                    {
                                        GridUnidade.SelectedItem = g;
                                        GridUnidade.ScrollIntoView(g);
                                        GridUnidade.Focus();
                                    }
                                }
                                Habilit = false;
                                Habilitado(false);
                                return false;

                            }
                            else
                                MessageBox.Show(ex.ToString());
                            return false;
                        }
                        finally { }
                    }
                }
            }
            #endregion
        }
        #endregion


        private void GridUnidade_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            // Hands wheel scrolling over the grid to the shared ViewModel.mouse handler.
            global::ViewModel.mouse.PreviewMouseWheel(GridUnidade, e);
        }

        private void GridUnidade_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Every selection change refreshes the fields, except in edit mode, where Restaurar
            // returns at once.
            Restaurar();
        }

        #region metodos chamados por eventos
        /// <summary>
        /// SimNao true opens the three fields for typing, enables OK and disables Add, Edit,
        /// Refresh and the delete button; false does the reverse, with Tag "A" enabling and "D"
        /// disabling.
        /// </summary>
        private void Habilitado(bool SimNao)
        {
            global::ViewModel.Util.TrocaCor(edtDesc, SimNao);
            global::ViewModel.Util.TrocaCor(edtSigla, SimNao);
            global::ViewModel.Util.TrocaCor(edtValor, SimNao);


            edtDesc.IsReadOnly = !SimNao;
            edtSigla.IsReadOnly = !SimNao;
            edtValor.IsReadOnly = !SimNao;


            if (SimNao == true)
            {
                imgAdd.Tag = "D";
                imgEditar.Tag = "D";
                imgOk.Tag = "A";
                imgCancelar.Tag = "ED";
                imgAtualizar.Tag = "D";
            }
            else
            {
                imgAdd.Tag = "A";
                imgEditar.Tag = "A";
                imgOk.Tag = "D";
                imgCancelar.Tag = "EA";
                imgAtualizar.Tag = "A";
            }

        }

         private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Tells the caller whether anything was saved or deleted; WPF only accepts
            // DialogResult when the window was opened with ShowDialog.
            this.DialogResult = PodeAtualizar;

        }
        private void LimpaCampos()
        {
            edtDesc.Text = "";
            edtSigla.Text = "";
            // Valor defaults to 1.
            edtValor.Text = "1";
        }

        private void Restaurar()
        {
            // Skipped in edit mode so the user's typing is not overwritten.
            if (Habilit == true)
                return;

            var prod = GridUnidade.SelectedItem as classUnidade;

            if (prod == null)
                return;
            // Kept for Editar, which finds the record to update by this id.
            this.id_Unidade = prod.id;

            edtDesc.Text = prod.descricao;
            edtSigla.Text = prod.sigla;
            edtValor.Text = prod.unid_valor.ToString();
            TipTilCancelar.Text = "Apagar um registro";
            TipDetalheCalcelar.Text = "Clique aqui para apagar este registro.\r\n\r\nObs.: Registros que já foram utilizados não podem ser apagados... ";
            // "EA" re-enables the delete button now that a row is selected.
            imgCancelar.Tag = "EA";


            try
            {
                // This reselects the row whose sigla was saved in Sigla, once: Sigla is cleared
                // here, so later clicks are not pulled back. Selecting a different row re-enters
                // this method through SelectionChanged. The last match wins if there are several.
                string siglaAlvo = Sigla;
                Sigla = "";
                foreach (classUnidade g in GridUnidade.ItemsSource)
                {
                    classUnidade a = g;
                    if (a.sigla.Equals(siglaAlvo))
                    {
                        GridUnidade.SelectedItem = g;
                        GridUnidade.ScrollIntoView(g);
                        GridUnidade.Focus();

                    }
                }
            }
            catch (Exception ee)
            {
                MessageBox.Show(ee.Message);
            }

        }
        #endregion
    }
}
