/*
 * Keeps a table that maps a supplier's spelling of a unit (unidade) to a standard unit
 * (unidade_pai) picked from a combo box. Inicializar fills the grid from s_ConvUnid and the combo
 * from s_unid. Choosing a grid row calls Restaurar, which copies that row into the editors. Add
 * and Edit set Habilit and InsertOuEdite and unlock the editors. Ok checks the input and then
 * calls Gravar to insert or Editar to update; each writes through Npgsql, then changes the list
 * held by s_ConvUnid in place and redraws the grid instead of reloading it. Any successful write
 * sets AtulizarAoSair, which becomes the window's DialogResult when it closes.
 */
using EvreVik.Selects;
using EvreVik.ViewModel;
using Npgsql;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ViewModel;
using EvreVik.classWebServiceRestFull;
using System.Windows.Media.Imaging;

namespace EvreVik
{
    public partial class UnidadeMedidaPadronizada : Window
    {
        /// <summary>
        /// s_unid fills the combo, and Restaurar searches its ListUnidades to match a row's
        /// unidade_pai; s_ConvUnid holds the list whose items are added, patched and removed after
        /// each database write.
        /// </summary>
        selectUnidades s_unid = new selectUnidades();
        ClassUpdate sql = new ClassUpdate();
        SelectConvUnidade s_ConvUnid = new SelectConvUnidade();
        classWebUnidade w_web = new classWebUnidade();

        /// <summary>
        /// Habilit is true while the editors are unlocked for an insert or an edit, and most
        /// handlers and Restaurar check it before doing anything.
        /// </summary>
        bool Habilit = false;
        /// <summary>
        /// AtulizarAoSair is set by each successful insert or update and is handed back as
        /// DialogResult on closing, so the caller can tell whether anything changed.
        /// </summary>
        bool AtulizarAoSair = false;

        /// <summary>
        /// "I" means insert and "E" means edit; btnOk_Click uses it to choose between Gravar and
        /// Editar, and "" means idle.
        /// </summary>
        string InsertOuEdite = "";
        /// <summary>
        /// Compared against grid row ids in btnOk_Click and Restaurar to find the row to select
        /// again.
        /// </summary>
        int id_ConvUnid;
        /// <summary>
        /// Holds the id of the row selected when edit mode began, so selection changes during the
        /// edit don't move the update to another row.
        /// </summary>
        int id_Editando;

        App app = Application.Current as App;

        public UnidadeMedidaPadronizada()
        {
            InitializeComponent();
            Inicializar();
        }

        /// <summary>
        /// Loads the grid and then the combo, one after the other, and clears the combo selection
        /// and the text box only after both loads finish.
        /// </summary>
        public async void Inicializar()
        {
            GridUnidades.ItemsSource = await s_ConvUnid.ListaUnidadesPadronizada(SharedVariables.apps.StrConn);
            cbxUniPadrao.ItemsSource = await s_unid.BuscaAvancUnid(SharedVariables.apps.StrConn, "T");
            cbxUniPadrao.SelectedIndex = -1;
            edtNovaUnid.Text = "";
        }


        /// <summary>
        /// Passing true unlocks the editors and marks only imgOk with "A"; passing false locks them
        /// and marks Add, Edit and Refresh "A" again. Callers sometimes set tags again right after
        /// this call.
        /// </summary>
        private void Habilitado(bool SimNao)
        {
            Util.TrocaCor(cbxUniPadrao, SimNao);
            Util.TrocaCor(edtNovaUnid, SimNao);

            cbxUniPadrao.IsReadOnly = !SimNao;
            edtNovaUnid.IsReadOnly = !SimNao;

            if (SimNao)
            {
                imgAdd.Tag = "D";
                imgEditar.Tag = "D";
                imgOk.Tag = "A";
                imgCancelar.Tag = "CD";
                imgAtualizar.Tag = "D";
            }
            else
            {
                imgAdd.Tag = "A";
                imgEditar.Tag = "A";
                imgOk.Tag = "D";
                imgCancelar.Tag = "CA";
                imgAtualizar.Tag = "A";
            }
        }

        private void LimpaCampos()
        {
            cbxUniPadrao.SelectedIndex = -1;
            edtNovaUnid.Text = "";
        }


        #region ***********************      BOTOES DA BARRA SUPERIOR     *************************************************

        /// <summary>
        /// Does nothing unless the window is idle; it enters insert mode with empty editors and an
        /// empty description.
        /// </summary>
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            if (Habilit == false)
            {
                Habilit = true;
                InsertOuEdite = "I";
                Habilitado(true);
                TipTitulo.Text = "Novo Cadastro";
                TipDetalhe.Text = "Clique aqui para adicionar um novo cadastro.";
                TipTilCancelar.Text = "Cancelar Ação";
                TipDetalheCalcelar.Text = "Cancelar esta ação neste cadastro, as alterações feitas não serão salvas.";
                // Changes the Cancel tag from the "CD" that Habilitado(true) just set to "CA".
                imgAdd.Tag = "D";
                imgCancelar.Tag = "CA";
                LimpaCampos();
                txtDesc.Text = "";
            }
        }

        /// <summary>
        /// There is no check that a row is selected; with none, id_Editando becomes 0. The editors
        /// keep the values Restaurar last copied into them, which the user then changes.
        /// </summary>
        private void btnEditar_Click(object sender, RoutedEventArgs e)
        {
            if (Habilit == false)
            {
                InsertOuEdite = "E";
                var itemEditado = GridUnidades.SelectedItem as classUnidadePadrao;
                id_Editando = itemEditado != null ? itemEditado.id : 0;
                Habilit = true;
                Habilitado(true);

                TipTilCancelar.Text = "Cancelar Ação";
                TipDetalheCalcelar.Text = "Cancelar esta ação neste cadastro, as alterações feitas não serão salvas.";
                imgAdd.Tag = "D";
                imgCancelar.Tag = "CA";                
            }
        }

        /// <summary>
        /// The checks run in order: the mode first, then the combo (its drop-down opens), then the
        /// text box. The first failure stops the handler.
        /// </summary>
        private async void btnOk_Click(object sender, RoutedEventArgs e)
        {
            string DE = "";
            if (Habilit == false) { return; }

            if (cbxUniPadrao.SelectedIndex == -1)
            {
                MessageBox.Show("O Campo \"cbxUniPadrao\" é de preenchimento Obrigatório!", "ERP - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                cbxUniPadrao.IsDropDownOpen = true;
                return;
            }

            if (edtNovaUnid.Text.Equals(""))
            {
                MessageBox.Show("O Campo \"Unidade Atual\" é de preenchimento Obrigatório!", "ERP - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                edtNovaUnid.Focus();
                return;
            }

            if (InsertOuEdite.Equals("I"))
            {
                List<Object> Lista1 = new List<object>();
                Lista1.Add(cbxUniPadrao.SelectedItem);
                foreach (classUnidade s in Lista1)
                {
                    DE = s.sigla;
                    break;
                }

                // When Gravar or Editar returns false, the handler returns before the reset below,
                // so the editors stay unlocked and the user can correct the input and press Ok
                // again.
                if (await Gravar() == false)
                {
                    return;
                }
            }
            else if (InsertOuEdite.Equals("E"))
            {
                if (await Editar() == false)
                {
                    return;
                }
            }
            // The mode is cleared before Restaurar runs, because Restaurar returns at once while
            // Habilit is true.
            InsertOuEdite = "";
            Habilit = false;
            Habilitado(false);
            Restaurar();

            try
            {
                foreach (classUnidadePadrao i in GridUnidades.ItemsSource)
                {
                    if (i.id == id_ConvUnid)
                    {
                        GridUnidades.SelectedItem = i;
                        GridUnidades.ScrollIntoView(i);
                        GridUnidades.Focus();
                    }
                }
            }
            catch (Exception ee)
            {
                MessageBox.Show(ee.Message);
            }
        }

       
        /// <summary>
        /// The one-item list and the foreach cast the combo's SelectedItem to classUnidade; an item
        /// of another type makes the foreach throw InvalidCastException. btnOk_Click has already
        /// made sure something is selected.
        /// </summary>
        public async Task<bool> Gravar()
        {
            int maxAge = 0;
            string UNIDADE_PAI = "";

            List<Object> Lista1 = new List<object>();
            Lista1.Add(cbxUniPadrao.SelectedItem);
            foreach (classUnidade s in Lista1)
            {
                UNIDADE_PAI = s.sigla;
                break;
            }

          
            // This method awaits nothing, so the connection, insert and id query all run
            // synchronously on the UI thread.
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
            {
                Conex1.Open();

                string INSERT = "insert into unidade_complementar (unidade_pai, unidade) values (@unidade_pai, @unidade) ";
                using (NpgsqlCommand pgCom = new NpgsqlCommand(INSERT, Conex1))
                {
                    pgCom.Parameters.AddWithValue("unidade_pai", UNIDADE_PAI.Trim());
                    pgCom.Parameters.AddWithValue("unidade", edtNovaUnid.Text.Trim());

                    try
                    {
                        pgCom.ExecuteNonQuery();
                        AtulizarAoSair = true;
                    }
                    catch (Exception ex)
                    {
                        // An error that names unidade_conversoes_idx gets the friendly duplicate
                        // message; any other error shows the full exception text. Both paths
                        // return false, and nothing is added to the list.
                        if (ex.Message.Contains("unidade_conversoes_idx") == false)
                        {
                            MessageBox.Show(ex.ToString());
                        }
                        else
                        {
                            MessageBox.Show("Já existe uma conversão de " + edtNovaUnid.Text + "\r\n\r\nPor favor cadastre uma conversao diferente.", "ERP - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                        return false;
                    }
                }

                // The new row's id is the value its serial just took in this connection.
                using (NpgsqlCommand pgId = new NpgsqlCommand("select currval(pg_get_serial_sequence('unidade_complementar', 'id'))", Conex1))
                    maxAge = Convert.ToInt32(pgId.ExecuteScalar());
                // The new row is added to the list in memory with its new id and the trimmed
                // values, and Items.Refresh redraws the grid without a second query.
                s_ConvUnid.ListUnidadesPadronizada.Add(new ViewModel.classUnidadePadrao
                                                       (

                                                          maxAge,
                                                          UNIDADE_PAI,
                                                          edtNovaUnid.Text.Trim()

                                                       ));
                GridUnidades.Items.Refresh();
            }

            // Selects, scrolls to and focuses the row just added, then rebuilds the description
            // text from the editors.
            foreach (classUnidadePadrao i in GridUnidades.ItemsSource)
            {
                if (i.id == maxAge)
                {
                    GridUnidades.SelectedItem = i;
                    GridUnidades.ScrollIntoView(i);
                    GridUnidades.Focus();
                }
            }
            Descritivo();
            return true;
        }


        /// <summary>
        /// Unlike Gravar, the connection opens inside the try, so a failed connection is shown in a
        /// message box and the method returns false instead of throwing.
        /// </summary>
        public async Task<bool> Editar()
        {
            int id = 0;
            string UNIDADE_PAI = "";
     

            // The row to update is the one selected when edit mode was entered. With nothing
            // selected then, id stays 0.
            id = id_Editando;

            List<Object> Lista1 = new List<object>();
            Lista1.Add(cbxUniPadrao.SelectedItem);
            foreach (classUnidade s in Lista1)
            {
                UNIDADE_PAI = s.sigla;
                break;
            }

            bool Atualizou = false;
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
            using (NpgsqlCommand pgCom = new NpgsqlCommand("update unidade_complementar set unidade_pai = @unidade_pai, unidade = @unidade where id = @id;", Conex1))
            {
                pgCom.Parameters.AddWithValue("unidade_pai", UNIDADE_PAI);
                pgCom.Parameters.AddWithValue("unidade", edtNovaUnid.Text.Trim());
                pgCom.Parameters.AddWithValue("id", id);
                try
                {
                    Conex1.Open();
                    await pgCom.ExecuteNonQueryAsync();
                    Atualizou = true;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }

            // The in-memory item is patched only after a successful update, by matching its id.
            // The return value is AtulizarAoSair, which has just been set to true.
            if (Atualizou == true)
            {
                AtulizarAoSair = true;
                foreach (classUnidadePadrao i in s_ConvUnid.ListUnidadesPadronizada)
                {
                    if (i.id == id)
                    {
                        i.unidade_pai = UNIDADE_PAI;
                        i.unidade = edtNovaUnid.Text.Trim();                    
                    }
                }

                GridUnidades.Items.Refresh();
                return AtulizarAoSair;
            }
            // A false result keeps edit mode on, in the same way as in Gravar.
            return false;
        }
        
       

        /// <summary>
        /// While editing, this button acts as Cancel: it leaves edit mode, restores the delete
        /// icon, and Restaurar copies the selected row back into the editors, which discards what
        /// was typed. InsertOuEdite is not cleared here; the next Add or Edit overwrites it. When
        /// idle, it deletes the selected row after a Yes/No prompt.
        /// </summary>
        private async void btnExcluir_Click(object sender, RoutedEventArgs e)
        {
            var item = GridUnidades.SelectedItem as classUnidadePadrao;
          
            if (Habilit == true)
            {
                Habilit = false;
                Habilitado(false);
                TipTilCancelar.Text = "Apagar um registro\r\n";
                TipDetalheCalcelar.Text = "Clique aqui para apagar este registro.\r\n\r\nObs.: Registros que já foram utilizados não podem ser apagados... ";
                imgCancelar.Source = new BitmapImage(new Uri("/Icons;component/Imagens_32x32/deletar_32x32.png", UriKind.RelativeOrAbsolute));

                Restaurar();
            }
            else 
            {
                Habilit = false;
                Habilitado(false);
                if (item != null)
                {
                    MessageBoxResult result = MessageBox.Show("Deseja apagar estas unidades?", "ERP - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
                    switch (result)
                    {
                        case MessageBoxResult.Yes:
                           // The item is removed from the list only when ExcSql reports success.
                           if (await sql.ExcSql(SharedVariables.apps.StrConn, "delete from unidade_complementar where id ='" + item.id + "';"))
                            {
                                s_ConvUnid.ListUnidadesPadronizada.Remove(item);
                                // Once the last row is gone, the editors are cleared and the
                                // Cancel image is tagged "ED".
                                if (s_ConvUnid.ListUnidadesPadronizada.Count == 0)
                                {
                                    cbxUniPadrao.SelectedIndex = -1;
                                    edtNovaUnid.Text = "";
                                    imgCancelar.Tag = "ED";
                                }
                            }          
                            break;

                        case MessageBoxResult.No:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Ignored while editing. Otherwise it reloads the grid from the database and fills the
        /// editors from the selection.
        /// </summary>
        private async void btnAtualizar_Click(object sender, RoutedEventArgs e)
        {
            if (Habilit == true) { return; }
            
            GridUnidades.ItemsSource = await s_ConvUnid.ListaUnidadesPadronizada(SharedVariables.apps.StrConn);
            Restaurar();
        }
       
        #endregion

       

        /// <summary>
        /// Returns at once while editing, so selection changes can't overwrite typed values. With
        /// no selection it selects the first row. If no unit's sigla equals the row's trimmed
        /// unidade_pai, the combo keeps its previous selection, but the text box is still
        /// overwritten.
        /// </summary>
        private void Restaurar()
        {
            if (Habilit == true) { return; }

            if (GridUnidades.SelectedItem == null)
            {
                GridUnidades.SelectedIndex = 0;
            }

            var item = GridUnidades.SelectedItem as classUnidadePadrao;
            if (item != null)
            {
                if (s_unid.ListUnidades != null)
                {
                    foreach (classUnidade s in s_unid.ListUnidades)
                    {
                        if (s.sigla.Equals(item.unidade_pai.Trim()))
                        {
                            cbxUniPadrao.SelectedItem = s;
                            break;
                        }
                    }
                }
                edtNovaUnid.Text = item.unidade;
            }

            // Puts the Cancel button back into its delete role after any edit or cancel.
            TipTilCancelar.Text = "Apagar um registro";
            TipDetalheCalcelar.Text = "Clique aqui para apagar este registro.\r\n\r\nObs.: Registros que já foram utilizados não podem ser apagados... ";
            imgCancelar.Source = new BitmapImage(new Uri("/Icons;component/Imagens_32x32/deletar_32x32.png", UriKind.RelativeOrAbsolute));

            Descritivo();

            imgEditar.Tag = "A";

            try
            {
                foreach (classUnidadePadrao i in GridUnidades.ItemsSource)
                {
                    if (i.id == id_ConvUnid)
                    {
                        GridUnidades.SelectedItem = i;
                        GridUnidades.ScrollIntoView(i);
                        GridUnidades.Focus();
                    }
                }
            }
            catch (Exception ee)
            {
                MessageBox.Show(ee.Message);
            }
        }

        /// <summary>
        /// Writes txtDesc only when the combo has a selection; otherwise the old text stays. For
        /// example, sigla "UN" with "UNID" typed gives "A unidade UN será igual a" and "unidade
        /// UNID" on the next line.
        /// </summary>
        private void Descritivo()
        {
            string DE = "";
            List<Object> Lista1 = new List<object>();
            if (cbxUniPadrao.SelectedIndex > -1)
            {
                Lista1.Add(cbxUniPadrao.SelectedItem);
                foreach (classUnidade s in Lista1)
                {
                    DE = s.sigla;
                    break;
                }
                txtDesc.Text = "A unidade " + DE + " será igual a \r\nunidade "
                + edtNovaUnid.Text.Trim();

            }
        }
       
        #region ****************  Padrões Para todas as telas, menos a ciaprincipal ********************

        /// <summary>
        /// Each selection change copies the chosen row into the editors, unless an edit is in
        /// progress.
        /// </summary>
        private void GridUnidades_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Restaurar();
        }

        /// <summary>
        /// Passes the grid's mouse-wheel preview event to mouse.PreviewMouseWheel.
        /// </summary>
        private void GridUnidades_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            mouse.PreviewMouseWheel(GridUnidades, e);
        }

        /// <summary>
        /// WPF accepts DialogResult only on a window opened with ShowDialog; on any other window
        /// this assignment throws InvalidOperationException.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            DialogResult = AtulizarAoSair;
        }

        #endregion

        /// <summary>
        /// The help text says this screen standardises the unit spellings suppliers use on imported
        /// invoices; it does not convert quantities between units.
        /// </summary>
        private void btnAjuda_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("O objetivo desta tela não é fazer conversão de unidade, o objetivo " +
                            "é padronizar a descrição das unidades de medidas tendo em vista que elas podem variar de " +
                            "fornecedor para fornecedor. Como neste caso onde a unidade UN pode vir na nota do fornecedor como " +
                            "U, UNI, UNID, U. e por ai vai... Nesses casos o Falcon não consegue identificar a unidade para uma " +
                            "correta utilização. Para resolver este problema basta cadastrar a unidade despadronizada do fornecedor" +
                            " nesta tela, assim na hora de importar a Nfe o Falcon saberá que essa unidade é igual a uma unidade " +
                            "padrão do sistema.", "ERP - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }
    }
}
