/*
 * A WPF window for keeping unit conversions, each mapping a "De" unit to a "Para" unit with an
 * action code and a value, shown in GridConvUnidade. The Add and Edit buttons switch the form into
 * an editing mode, and the Ok button checks the fields and saves. Saving goes either to a web
 * service or straight to PostgreSQL through Npgsql, chosen by SharedVariables.apps.VersaoWeb.
 * After a save, the in-memory list behind the grid is patched and the grid is refreshed. Selecting
 * a row copies it back into the form through Restaurar while editing is off. On close,
 * DialogResult tells the caller whether anything was saved.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using EvreVik.classWebServiceRestFull;
using EvreVik.Selects;
using EvreVik.ViewModel;
using Npgsql;
using ViewModel;

namespace EvreVik
{
    public partial class conv_unidade
    {
        /// <summary>
        /// Each combo has its own selectUnidades instance, because Restaurar searches that
        /// instance's ListUnidades to find the object to select in the matching combo.
        /// </summary>
        selectUnidades s_unidDe = new selectUnidades();
        selectUnidades s_unidPara = new selectUnidades();
        ClassUpdate sql = new ClassUpdate();
        /// <summary>
        /// Loads the grid's rows, and its ListConvUnidades list is patched in place after inserts,
        /// edits and deletes so the grid can be refreshed without a reload.
        /// </summary>
        SelectConvUnidade s_ConvUnid = new SelectConvUnidade();
        classWebUnidade w_web = new classWebUnidade();

        int id_ConvUnid;

        classAuxiliarTelas Aux = new classAuxiliarTelas();
        /// <summary>
        /// True while the form is in insert or edit mode. Restaurar and the refresh button do
        /// nothing while it is set, so the user's unsaved input is not overwritten.
        /// </summary>
        bool Habilit = false;
        /// <summary>
        /// Set after any successful insert or update and returned as the window's DialogResult on
        /// close.
        /// </summary>
        bool AtulizarAoSair = false;
        /// <summary>
        /// Holds "I" for insert, "E" for edit, or "" when idle. It decides which save path
        /// btnOk_Click takes.
        /// </summary>
        String InsertOuEdite = "";

        App app = System.Windows.Application.Current as App;

        public conv_unidade()
        {
            InitializeComponent();
            Inicializar();
        }

        /// <summary>
        /// Called from the constructor as async void, so the window appears before the lists
        /// arrive. Both combos are filled with the same "U" query, then the grid gets all
        /// conversions ("T"). All three selections are then cleared so the form starts empty.
        /// </summary>
        public async void Inicializar()
        {

            cbxUniDe.ItemsSource = await s_unidDe.BuscaAvancUnid(SharedVariables.apps.StrConn, "U");
            cbxUniPara.ItemsSource = await s_unidPara.BuscaAvancUnid(SharedVariables.apps.StrConn, "U");
            GridConvUnidade.ItemsSource = await s_ConvUnid.ListaConvUnidades(SharedVariables.apps.StrConn, "", "T");
            cbxUniDe.SelectedIndex = -1;
            cbxUniPara.SelectedIndex = -1;
            cbxConvAcao.SelectedIndex = -1;
        }

        /// <summary>
        /// Switches the editable controls between editable and read-only, and sets each toolbar
        /// image's Tag. A Tag of "D" marks a button as inactive, and the click handlers check it
        /// and return early. While editing, only Ok and Cancel are active; otherwise Add, Edit and
        /// Refresh are active and Ok is not.
        /// </summary>
        private void Habilitado(bool SimNao)
        {


            Util.TrocaCor(cbxUniDe, SimNao);
            Util.TrocaCor(cbxUniPara, SimNao);
            Util.TrocaCor(cbxConvAcao, SimNao);
            Util.TrocaCor(edtValor, SimNao);

            cbxUniDe.IsReadOnly = !SimNao;
            cbxUniPara.IsReadOnly = !SimNao;
            cbxConvAcao.IsReadOnly = !SimNao;

            edtValor.IsReadOnly = !SimNao;

            if (SimNao)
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

        /// <summary>
        /// Clears only the input controls. The description text is cleared separately by the
        /// caller.
        /// </summary>
        private void LimpaCampos()
        {

            cbxUniDe.SelectedIndex = -1;
            cbxUniPara.SelectedIndex = -1;
            cbxConvAcao.SelectedIndex = -1;

            edtValor.Text = "";


        }

        /// <summary>
        /// Starts insert mode, unless the Add image is tagged inactive. The Cancel image is
        /// retagged "CA" so the shared cancel/delete button acts as cancel.
        /// </summary>
        private void btnAdd_Click(object sender, System.Windows.RoutedEventArgs e)
        {

            if (imgAdd.Tag.Equals("D")) return;

            Habilit = true;
            InsertOuEdite = "I";

            Habilitado(true);

            TipTitulo.Text = "Novo Cadastro";
            TipDetalhe.Text = "Clique aqui para adicionar um novo cadastro.";
            TipTilCancelar.Text = "Cancelar Ação";
            TipDetalheCalcelar.Text = "Cancelar esta ação neste cadastro, as alterações feitas não serão salvas.";


            imgAdd.Tag = "D";
            imgCancelar.Tag = "CA";

            LimpaCampos();

            txtDesc.Text = "";

        }

        /// <summary>
        /// Edit mode keeps the current field values, which Restaurar filled from the selected row.
        /// Only the mode flag and button states change.
        /// </summary>
        private void btnEditar_Click(object sender, System.Windows.RoutedEventArgs e)
        {

            if (imgEditar.Tag.Equals("D")) return;

            InsertOuEdite = "E";

            Habilit = true;
            Habilitado(true);

            TipTilCancelar.Text = "Cancelar Ação";
            TipDetalheCalcelar.Text = "Cancelar esta ação neste cadastro, as alterações feitas não serão salvas.";

            imgAdd.Tag = "D";
            imgCancelar.Tag = "CA";

        }


        /// <summary>
        /// Does nothing outside edit mode. It checks that all four fields are filled, showing a
        /// message and stopping at the first empty one. On success it leaves edit mode and reloads
        /// the form from the selected row.
        /// </summary>
        private async void btnOk_Click(object sender, System.Windows.RoutedEventArgs e)
        {

            string DE = "";
            string PARA = "";

            if (!Habilit) return;


            if (cbxUniDe.SelectedIndex == -1)
            {

                MessageBox.Show("O Campo \"De\" é de preenchimento Obrigatório!", "PRIRORA - Campo Obrigatório",
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);

                return;
            }

            if (cbxUniPara.SelectedIndex == -1)
            {

                MessageBox.Show("O Campo \"Para\" é de preenchimento Obrigatório!", "PRIRORA - Campo Obrigatório",
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);

                return;
            }

            if (cbxConvAcao.SelectedIndex == -1)
            {

                MessageBox.Show("O Campo \"Ação\" é de preenchimento Obrigatório!", "PRIRORA - Campo Obrigatório",
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);

                return;
            }


            if (edtValor.Text.Equals(""))
            {

                MessageBox.Show("O Campo \"Valor\" é de preenchimento Obrigatório!", "PRIRORA - Campo Obrigatório",
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                return;

            }

            // Both combos are known to have a selection here, so taking sigla from the selected
            // classUnidade is safe. Wrapping the item in a one-element list and breaking after the
            // first pass just casts it.
            if (InsertOuEdite.Equals("I"))
            {

                List<object> Lista1 = new List<object>();
                Lista1.Add(cbxUniDe.SelectedItem);
                foreach (classUnidade s in Lista1)
                {

                    DE = s.sigla;
                    break;
                }

                List<object> Lista2 = new List<object>();
                Lista2.Add(cbxUniPara.SelectedItem);
                foreach (classUnidade s in Lista2)
                {

                    PARA = s.sigla;
                    break;
                }

                // A count above zero makes the check reject the unit; the message says the unit
                // looks like a packaging rather than a unit of measure. Both ends are checked
                // before anything is written. This check runs only for inserts, not for edits.
                if (await s_ConvUnid.VerificaPossibilidade(SharedVariables.apps.StrConn, DE) > 0)
                {

                    MessageBox.Show("A Unidade \"" + DE.Trim() + "\" não pode ser atribuída para uma conversão especifica." +
                    "Está unidade parece ser uma EMBLAGEM e não uma unidade de medida.",
                    "PRIRORA - Info", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);

                    return;

                }

                if (await s_ConvUnid.VerificaPossibilidade(SharedVariables.apps.StrConn, PARA) > 0)
                {

                    MessageBox.Show("A Unidade \"" + PARA.Trim() + "\" não pode ser atribuída para uma conversão especifica." +
                    "Está unidade parece ser uma EMBLAGEM e não uma unidade de medida.",
                    "PRIRORA - Info", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);

                    return;

                }


                // If the save fails, the form stays in edit mode so the user can correct the data
                // and try again.
                if (!await Gravar()) return;

            }
            else if (InsertOuEdite.Equals("E"))
            {

                if (!await Editar()) return;

            }

            // These steps must run in this order: Habilit is cleared before Restaurar, because
            // Restaurar returns at once while Habilit is true.
            InsertOuEdite = "";
            Habilit = false;

            Habilitado(false);
            Restaurar();


            try
            {
                foreach (classConvUnidade drv in GridConvUnidade.ItemsSource)
                {

                    if (drv.id == id_ConvUnid)
                    {

                        GridConvUnidade.SelectedItem = drv;
                        GridConvUnidade.ScrollIntoView(drv);
                        GridConvUnidade.Focus();

                    }

                }
            }
            catch (Exception ee)
            {
                MessageBox.Show(ee.Message);

            }


        }

        /// <summary>
        /// Inserts a new conversion and appends it to the grid's list. The new row's id is taken
        /// afterwards with SelectMaxId, so it is the highest id in the table at that moment, not a
        /// value returned by the insert. It returns false, leaving edit mode on, when the web call
        /// fails or the database insert throws.
        /// </summary>
        public async Task<bool> Gravar()
        {

            int maxAge = 0;
            string DE = "";
            string PARA = "";
            string ACAO = "";

            List<object> Lista1 = new List<object>();
            Lista1.Add(cbxUniDe.SelectedItem);
            foreach (classUnidade s in Lista1)
            {

                DE = s.sigla;
                break;
            }

            List<object> Lista2 = new List<object>();
            Lista2.Add(cbxUniPara.SelectedItem);
            foreach (classUnidade s in Lista2)
            {

                PARA = s.sigla;
                break;
            }

            // The action combo is read by position: index 0 is stored as "D" and any other index
            // as "M". Restaurar maps "D" back to 0 and "M" back to 1, so the combo's item order
            // must match.
            if (cbxConvAcao.SelectedIndex == 0) ACAO = "D"; else ACAO = "M";

            decimal VALOR;

            if (SharedVariables.apps.VersaoWeb)
            {

                // The web call receives the value as text with commas turned into dots, for
                // example "2,5" becomes "2.5". It passes "0" as the id for an insert.
                if (await w_web.CrudConvUnidade("iConvUnid", DE.Trim(), PARA.Trim(), ACAO.Trim(), edtValor.Text.Replace(",", "."), "0"))
                {

                    VALOR = Aux.ConverterParaDecimal(edtValor.Text);


                    maxAge = await s_ConvUnid.SelectMaxId(SharedVariables.apps.StrConn);
                    s_ConvUnid.ListConvUnidades.Add(new classConvUnidade(maxAge, DE, PARA, ACAO, VALOR));
                    GridConvUnidade.Items.Refresh();

                    AtulizarAoSair = true;
                }
                else
                {

                    return false;

                }

            }
            else
            {

                // In desktop mode the insert is parameterized, and the value is converted to
                // decimal by the helper before binding.
                using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
                {

                    Conex1.Open();
                    string INSERT = "insert into unidade_conversoes (de, para, acao, valor) values (@de, @para, @acao, @valor) ";

                    using (NpgsqlCommand pgCom = new NpgsqlCommand(INSERT, Conex1))
                    {
                        VALOR = Aux.ConverterParaDecimal(edtValor.Text);

                        pgCom.Parameters.AddWithValue("de", DE.Trim());
                        pgCom.Parameters.AddWithValue("para", PARA.Trim());
                        pgCom.Parameters.AddWithValue("acao", ACAO.Trim());
                        pgCom.Parameters.AddWithValue("valor", VALOR);

                        try
                        {
                            pgCom.ExecuteNonQuery();
                            AtulizarAoSair = true;
                        }
                        catch (Exception ex)
                        {

                            // A failure whose message names the unidade_conversoes_idx index is
                            // shown as a duplicate De -> Para pair. Any other error shows the full
                            // exception text. Both cases return false.
                            if (ex.Message.Contains("unidade_conversoes_idx"))
                            {

                                MessageBox.Show("Já existe uma conversão de " + DE.Trim() + " -> " + PARA.Trim() + "\r\n\r\nPor favor cadastre uma conversao diferente.",
                                "PRIRORA - Info", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);


                            }
                            else
                            {

                                MessageBox.Show(ex.ToString());
                            }

                            return false;

                        }

                    }

                    maxAge = await s_ConvUnid.SelectMaxId(SharedVariables.apps.StrConn);
                    s_ConvUnid.ListConvUnidades.Add(new classConvUnidade(maxAge, DE, PARA, ACAO, VALOR));
                    GridConvUnidade.Items.Refresh();

                }

            }


            //
            // verificar se localiza o ultimo registro(maxAge)...
            //
            foreach (classConvUnidade drv in GridConvUnidade.ItemsSource)
            {

                // Selects and scrolls to the row whose id equals the max id read after the insert,
                // so the new record is highlighted.
                if (drv.id == maxAge)
                {

                    GridConvUnidade.SelectedItem = drv;
                    GridConvUnidade.ScrollIntoView(drv);
                    GridConvUnidade.Focus();

                }

            }

            // Rebuilds the readable "1 X is equal to N Y" text for the saved values.
            Descritivo();

            return true;

        }


        /// <summary>
        /// Updates the record that was selected when editing began. Its id is captured first,
        /// before the grid's source is replaced by a fresh query. Habilit is still true here, so
        /// the Restaurar call returns at once and the combos and value keep the user's edits; the
        /// values read afterwards are the edited ones. If no row was selected, id stays 0.
        /// </summary>
        public async Task<bool> Editar()
        {

            int id = 0;

            string DE = "";
            string PARA = "";
            string ACAO = "";




            classConvUnidade item = GridConvUnidade.SelectedItem as classConvUnidade;
            if (item != null) id = item.id;



            GridConvUnidade.ItemsSource = await s_ConvUnid.ListaConvUnidades(SharedVariables.apps.StrConn, "", "T");

            Restaurar();

            try
            {
                foreach (classConvUnidade drv in GridConvUnidade.ItemsSource)
                {

                    if (drv.id == id_ConvUnid)
                    {

                        GridConvUnidade.SelectedItem = drv;
                        GridConvUnidade.ScrollIntoView(drv);
                        GridConvUnidade.Focus();

                    }

                }
            }
            catch (Exception ee)
            {
                MessageBox.Show(ee.Message);

            }



            List<object> Lista1 = new List<object>();
            Lista1.Add(cbxUniDe.SelectedItem);
            foreach (classUnidade s in Lista1)
            {

                DE = s.sigla;
                break;
            }

            List<object> Lista2 = new List<object>();
            Lista2.Add(cbxUniPara.SelectedItem);
            foreach (classUnidade s in Lista2)
            {

                PARA = s.sigla;
                break;
            }

            if (cbxConvAcao.SelectedIndex == 0) ACAO = "D"; else ACAO = "M";

            if (SharedVariables.apps.VersaoWeb)
            {

                // The web update sends the same fields as the insert, plus the captured id as
                // text.
                if (!await w_web.CrudConvUnidade("uConvUnid", DE.Trim(), PARA.Trim(), ACAO.Trim(), edtValor.Text.Replace(",", "."), id.ToString()))
                {

                    return false;

                }

                AtulizarAoSair = true;

            }
            else
            {

                using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
                {

                    Conex1.Open();
                    // The string pieces join into "de = @de,para = ..."; the missing space after
                    // the comma is still valid SQL.
                    string UPDATE = "update unidade_conversoes set de = @de," +
                                    "para = @para, acao = @acao, " +
                                    "valor = @valor " +
                                    "WHERE id = @id";


                    using (NpgsqlCommand pgCom = new NpgsqlCommand(UPDATE, Conex1))
                    {

                        pgCom.Parameters.AddWithValue("de", DE.Trim());
                        pgCom.Parameters.AddWithValue("para", PARA.Trim());
                        pgCom.Parameters.AddWithValue("acao", ACAO.Trim());
                        pgCom.Parameters.AddWithValue("valor", Aux.ConverterParaDecimal(edtValor.Text));
                        pgCom.Parameters.AddWithValue("id", id);

                        try
                        {
                            pgCom.ExecuteNonQuery();
                            AtulizarAoSair = true;
                        }
                        catch (Exception ex)
                        {

                            MessageBox.Show(ex.ToString());
                            return false;

                        }
                    }
                }
            }

            // Copies the saved values into the matching entry of ListConvUnidades so the grid
            // shows them after Items.Refresh without another query.
            foreach (classConvUnidade it in s_ConvUnid.ListConvUnidades)
            {

                if (it.id == id)
                {

                    it.de = DE;
                    it.para = PARA;
                    it.acao = ACAO;
                    it.valor = Aux.ConverterParaDecimal(edtValor.Text);



                }

            }

            GridConvUnidade.Items.Refresh();

            return true;



        }

        /// <summary>
        /// One button with two jobs, chosen by Habilit. While editing it cancels: edit mode is
        /// dropped and the fields are reloaded from the selected row, so unsaved changes are
        /// discarded. Otherwise it deletes the selected conversion after a Yes/No prompt. Tags "ED"
        /// and "CD" mark it inactive.
        /// </summary>
        private async void btnExcluir_Click(object sender, System.Windows.RoutedEventArgs e)
        {

            if (imgCancelar.Tag.Equals("ED")) return;
            if (imgCancelar.Tag.Equals("CD")) return;

            classConvUnidade item = GridConvUnidade.SelectedItem as classConvUnidade;

            if (Habilit)
            {

                Habilit = false;
                Habilitado(false);

                TipTilCancelar.Text = "Apagar um registro\r\n";
                TipDetalheCalcelar.Text = "Clique aqui para apagar este registro.\r\n\r\nObs.: Registros que já foram utilizados não podem ser apagados... ";
                imgCancelar.Tag = "EA";

                Restaurar();


            }
            else
            {

                Habilit = false;
                Habilitado(false);

                if (item != null)
                {

                    MessageBoxResult result = MessageBox.Show("Deseja apagar esta Conversão?", "PRIRORA - Info",
                    MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question);

                    switch (result)
                    {

                        case MessageBoxResult.Yes:

                            // The row leaves the in-memory list only when ExcSql reports success.
                            if (await sql.ExcSql(SharedVariables.apps.StrConn, "delete from unidade_conversoes where id ='" + item.id.ToString() + "'"))
                            {
                                s_ConvUnid.ListConvUnidades.Remove(item);
                            }

                            break;
                        case MessageBoxResult.No:
                            break;

                    }

                }


            }



        }

        /// <summary>
        /// Ignored while editing, so a reload cannot replace the list under unsaved input.
        /// </summary>
        private async void btnAtualizar_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (Habilit) return;

            GridConvUnidade.ItemsSource = await s_ConvUnid.ListaConvUnidades(SharedVariables.apps.StrConn, "", "T");

            Restaurar();

        }

        private void GridConvUnidade_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            Restaurar();

        }

        /// <summary>
        /// Copies the selected grid row into the form and does nothing while editing or when no row
        /// is selected. Units are matched by comparing each combo's sigla with the row's trimmed
        /// de/para text, so a unit missing from the combo's list leaves that combo's previous
        /// selection unchanged. The cancel/delete button is then set back to delete mode.
        /// </summary>
        private void Restaurar()
        {

            if (Habilit) return;

            classConvUnidade item = GridConvUnidade.SelectedItem as classConvUnidade;

            if (item == null) return;

            if (s_unidDe.ListUnidades != null)
            {

                foreach (classUnidade z in s_unidDe.ListUnidades)
                {

                    if (z.sigla.Equals(item.de.Trim()))
                    {

                        cbxUniDe.SelectedItem = z;

                        break;

                    }


                }

            }

            if (s_unidPara.ListUnidades != null)
            {

                foreach (classUnidade z in s_unidPara.ListUnidades)
                {

                    if (z.sigla.Equals(item.para.Trim()))
                    {

                        cbxUniPara.SelectedItem = z;

                        break;

                    }


                }

            }

            // Any action code other than "D" or "M" clears the action combo.
            if (item.acao.Equals("D"))
            {
                cbxConvAcao.SelectedIndex = 0;
            }
            else if (item.acao.Equals("M"))
            {
                cbxConvAcao.SelectedIndex = 1;
            }
            else
            {
                cbxConvAcao.SelectedIndex = -1;
            }

            edtValor.Text = item.valor.ToString();


            TipTilCancelar.Text = "Apagar um registro";
            TipDetalheCalcelar.Text = "Clique aqui para apagar este registro.\r\n\r\nObs.: Registros que já foram utilizados não podem ser apagados... ";
            imgCancelar.Tag = "EA";

            Descritivo();


            try
            {
                foreach (classConvUnidade drv in GridConvUnidade.ItemsSource)
                {

                    if (drv.id == id_ConvUnid)
                    {

                        GridConvUnidade.SelectedItem = drv;
                        GridConvUnidade.ScrollIntoView(drv);
                        GridConvUnidade.Focus();

                    }

                }
            }
            catch (Exception ap)
            {
                MessageBox.Show(ap.Message);

            }

        }

        /// <summary>
        /// Builds the description as "1 &lt;descricao&gt; (&lt;sigla&gt;) é igual a &lt;value&gt;
        /// &lt;descricao&gt; (&lt;sigla&gt;)". When the converted value has no fractional part,
        /// Math.Truncate turns it into a whole decimal, so a value such as 12.000 shows as "12".
        /// Otherwise, for example 2.5, the value is printed as it is.
        /// </summary>
        void Descritivo()
        {

            string CBXDE = "";
            string CBXPARA = "";

            List<object> Lista1 = new List<object>();
            Lista1.Add(cbxUniDe.SelectedItem);
            foreach (classUnidade s in Lista1)
            {

                CBXDE = s.descricao + " (" + s.sigla + ")";
                break;
            }

            List<object> Lista2 = new List<object>();
            Lista2.Add(cbxUniPara.SelectedItem);
            foreach (classUnidade s in Lista2)
            {

                CBXPARA = s.descricao + " (" + s.sigla + ")";
                break;
            }

            // The remainder after dividing by 1 is the fractional part; for 2.5 it is 0.5, and for
            // 12 it is 0, which picks the whole-number branch.
            decimal resultant = Aux.ConverterParaDecimal(edtValor.Text) % 1;

            if (resultant == 0)
                txtDesc.Text = "1 " + CBXDE + " \r\né igual a \r\n" + (decimal.One * Math.Truncate(Aux.ConverterParaDecimal(edtValor.Text))).ToString() + " " + CBXPARA;
            else
                txtDesc.Text = "1 " + CBXDE + " \r\né igual a \r\n" + (decimal.One * Aux.ConverterParaDecimal(edtValor.Text)).ToString() + " " + CBXPARA;

        }


        /// <summary>
        /// Hands the grid's wheel event to the shared mouse helper.
        /// </summary>
        private void GridConvUnidade_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            mouse.PreviewMouseWheel(GridConvUnidade, e);
        }

        /// <summary>
        /// Sends the saved-something flag back to the window that opened this one, whatever the
        /// user did before closing.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {

            DialogResult = AtulizarAoSair;

        }


    }
}
