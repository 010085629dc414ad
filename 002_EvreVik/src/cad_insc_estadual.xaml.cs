/*
 * Window that lists, adds, edits and deletes the state registrations of the client or supplier
 * whose id is in SharedVariables.apps.id_clifor. The grid is bound to the list held by
 * sInscEstadual, and each write updates that list in place and then refreshes the grid instead of
 * reloading it. The Habilit flag and InsertOuEdite choose what the OK and cancel buttons do, and
 * Habilitado switches the editors and the button Tags between browsing and editing. Selecting a
 * row copies it into the editors through Restaurar. On closing, AtualizarAoSair is handed back as
 * DialogResult, so the opener knows whether anything was written.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Linq.Expressions;
using ViewModel;
using Npgsql;
using System.ComponentModel;
using System.Resources;
using System.Windows.Input;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using System.Net.Http;
using EvreVik.classWebServiceRestFull;
using EvreVik.Selects;
using System.Xml.Linq;
using System.Net.Http.Headers;
using System.Xml.Schema;
using EvreVik.ViewModel;

namespace EvreVik
{
    public partial class cad_insc_estadual : Window
    {
        //Variaveis globais
        private Boolean Habilit = false;
        /// <summary>
        /// Set after any successful insert, update or delete, and returned as DialogResult when the
        /// window closes.
        /// </summary>
        private Boolean AtualizarAoSair = false;
        /// <summary>
        /// "I" for insert, "E" for edit; btnOk_Click uses it to pick Gravar or Editar, and it is
        /// cleared after a successful save.
        /// </summary>
        private String InsertOuEdite = "";
        String UF = "";
        /// <summary>
        /// The client's own state code, passed in by the caller and removed from the state list
        /// offered in the combo box.
        /// </summary>
        String UFclifor = "";
        /// <summary>
        /// Id of the current record: set by Restaurar on selection, by Gravar from the new row, and
        /// used by Editar's WHERE clause and to reselect the row after a save or reload.
        /// </summary>
        int Id_Insc;
        classAuxiliarTelas Aux = new classAuxiliarTelas();
        SelectInscEstadual sInscEstadual = new SelectInscEstadual();
        SelectAuxEstado sEstados = new SelectAuxEstado();
        ClassUpdate SQL = new ClassUpdate();
        App app = Application.Current as App;

        /// <summary>
        /// The parameter is the client's state code; loading starts here but is not awaited, so the
        /// grid and combo box fill after the window is built.
        /// </summary>
        public cad_insc_estadual(string parametro)
        {
            InitializeComponent();
            UFclifor = parametro;
            BuscaId_InscAsync();
        }
        private async void BuscaId_InscAsync()
        {
            // Loads the registrations of the current client into the grid before the state list is
            // loaded.
            GridInsc.ItemsSource = await sInscEstadual.ListaInscEstadual(SharedVariables.apps.StrConn, SharedVariables.apps.id_clifor);
            AtualizaEstados();
            cbxEstado.SelectedIndex = -1;
        }
        private async void AtualizaEstados()
        {
            // Fills sEstados.ListAuxEstado with every state (empty filter), which is then trimmed
            // below.
            await sEstados.ListaAuxEstado(SharedVariables.apps.StrConn, "");            
            //remove o estado do cliente
            foreach (var e in sEstados.ListAuxEstado)
            {
                if (e.sigla.Equals(UFclifor))
                {
                    // Only the first state whose code matches is removed, and the break must stay:
                    // changing the list while the foreach is still enumerating it would throw on
                    // the next step.
                    sEstados.ListAuxEstado.Remove(e);
                    break;
                }
            }
            cbxEstado.ItemsSource = sEstados.ListAuxEstado;
           
        }
        /// <summary>
        /// Enters insert mode only when not already editing. The Tag assignments after
        /// Habilitado(true) override the "CD" it sets on imgCancelar, so they must stay after that
        /// call.
        /// </summary>
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            if (!Habilit)
            {
                Habilit = true;
                InsertOuEdite = "I";
                Habilitado(true);
                TipTitulo.Text = "Novo Cadastro";
                TipDetalhe.Text = "Clique aqui para adicionar um novo cadastro.";
                TipTilCancelar.Text = "Cancelar Ação";
                TipDetalheCalcelar.Text = "Cancelar está ação neste cadastro, as alterações feitas não serão salvas.";
                imgAdd.Tag = "D";
                imgCancelar.Tag = "CA";
                LimpaCampos();
            }
        }
        /// <summary>
        /// Enters edit mode for the record already shown in the editors; Id_Insc was set by
        /// Restaurar when the row was selected.
        /// </summary>
        private void btnEditar_Click(object sender, RoutedEventArgs e)
        {
            if (!Habilit)
            {
                InsertOuEdite = "E";
                Habilit = true;
                Habilitado(true);
                TipTilCancelar.Text = "Cancelar Ação";
                TipDetalheCalcelar.Text = "Cancelar está ação neste cadastro, as alterações feitas não serão salvas.";
                imgAdd.Tag = "D";
                imgCancelar.Tag = "CA";
            }
        }
        /// <summary>
        /// Ignored unless in edit mode. Both required fields are checked first. If the save fails,
        /// edit mode is kept so the user can correct the data.
        /// </summary>
        private async void btnOk_Click(object sender, RoutedEventArgs e)
        {
            if (!Habilit)
                return;
            if (edtInscEstadual.Text.Equals(""))
            {
                MessageBox.Show("O Campo Inscrição Estadual é de preenchimento Obrigatório!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                edtInscEstadual.Focus();
                return;
            }
            if (cbxEstado.SelectedIndex == -1)
            {
                MessageBox.Show("O Campo Estado é de preenchimento Obrigatório!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                cbxEstado.IsDropDownOpen = true;
                return;
            }
            if (InsertOuEdite.Equals("I"))
            {
                // Gravar returns the new id, or 0 when the insert failed or was refused as a
                // duplicate.
                if (await Gravar() == 0)
                    return;
            }
            else if (InsertOuEdite.Equals("E"))
            {
                if (!await Editar())
                {
                    return;
                }
            }
            // Reloads the state list so the combo box is rebuilt from the database after the
            // change.
            AtualizaEstados();
            InsertOuEdite = "";
            Habilit = false;
            Habilitado(false);
            imgCancelar.Tag = "EA";
            try
            {
                // Finds the saved row by Id_Insc in the grid source and selects and scrolls to it,
                // so the new or edited record stays highlighted.
                foreach (classInscEstadual drv in GridInsc.ItemsSource)
                {
                    if ((drv.id == Id_Insc))
                    {
                        GridInsc.SelectedItem = drv;
                        GridInsc.ScrollIntoView(drv);
                        GridInsc.Focus();
                    }
                }
            }
            catch (Exception ee)
            {
                MessageBox.Show(ee.Message);
            }
        }

        /// <summary>
        /// One button with two roles: in edit mode it cancels and reloads the selected row into the
        /// editors; otherwise it deletes the selected row after the user confirms.
        /// </summary>
        private async void btnExcluirCancelar_Click(object sender, RoutedEventArgs e)
        {
            classInscEstadual item = GridInsc.SelectedItem as classInscEstadual;
            if (Habilit)
            {
                Habilit = false;
                Habilitado(false);
                TipTilCancelar.Text = "Apagar um registro";
                TipDetalheCalcelar.Text = "Clique aqui para apagar este registro.\r\n\r\nObs.: Registros que já foram utilizados não podem ser apagados... ";
                imgCancelar.Tag = "EA";
                Restaurar();
            }
            else 
            {
                // A Tag of "ED" is set below when the last record is deleted, and it makes further
                // clicks do nothing.
                if (imgCancelar.Tag.Equals("ED")) //<< Desativa o botão.
                    return;
                if (item == null)
                    return;
                Habilit = false;
                Habilitado(false);
                MessageBoxResult result = MessageBox.Show("Deseja excluir essa Inscrição Estadual? \n\n" + item.insc_estadual + " - " + item.uf, "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
                switch (result)
                {
                    case MessageBoxResult.Yes:
                        // The id is an int, so building the statement from it only inserts digits.
                        if (await SQL.ExcSql(SharedVariables.apps.StrConn, "delete from clifor_insc_estadual where id='" + item.id.ToString() + "'"))
                        {
                            AtualizarAoSair = true;
                            // The row is removed from the bound list itself, and no reload is
                            // done, so the grid shows the change without a new query.
                            sInscEstadual.ListInscEstadual.Remove(item); //remove da lista local
                            LimpaCampos();
                            if (sInscEstadual.ListInscEstadual.Count == 0)
                                imgCancelar.Tag = "ED";
                            GridInsc.SelectedIndex = -1;
                        }
                        break;
                    case MessageBoxResult.No:
                        break;
                }

            }

        }
        /// <summary>
        /// Remembers the selected id before reloading; with no selection, item is null and the
        /// empty catch skips that step.
        /// </summary>
        private async void btnAtualizar_Click(object sender, RoutedEventArgs e)
        {
            if (Habilit)
                return;
            try
            {
                classInscEstadual item = GridInsc.SelectedItem as classInscEstadual;
                Id_Insc = item.id;
            }
            catch (Exception)
            { }
            GridInsc.ItemsSource = await sInscEstadual.ListaInscEstadual(SharedVariables.apps.StrConn, SharedVariables.apps.id_clifor);
            // Reloads the editors from the selection after the grid source has been replaced.
            Restaurar();
        }
        /*=========================CADASTRO INSCRIÇÃO ESTADUAL============================================*/
        private async Task<bool> Editar()
        {
            // Returns false without touching the database when no row is selected; btnOk_Click
            // then stays in edit mode.
            classInscEstadual item = GridInsc.SelectedItem as classInscEstadual;
            if (item == null)
                return false;
            var Lista1 = new List<Object>();
            Lista1.Add(cbxEstado.SelectedItem);
            // The selected combo item is wrapped in a one-item list so the foreach can cast it to
            // classAuxEstado and take its sigla.
            foreach (classAuxEstado c in Lista1)
            {
                UF = c.sigla;
            }
            // Single quotes are doubled so that text containing an apostrophe still forms a valid
            // SQL string literal.
            string UPDATE = "update clifor_insc_estadual set insc_estadual ='" + edtInscEstadual.Text.Replace(",",".").Replace("'", "''") + "', uf='" + UF.Replace("'", "''") + "'" + " WHERE id ='" + Id_Insc.ToString() + "'";
            if (await SQL.ExcSql(SharedVariables.apps.StrConn, UPDATE)) //<<--Grava o registro.
            {
                AtualizarAoSair = true;
                // Updates the matching object in the bound list; GridInsc.Items.Refresh below then
                // redraws it.
                foreach (classInscEstadual it in sInscEstadual.ListInscEstadual.Where(x => x.id == item.id)) //atualiza a lista local
                {
                    it.insc_estadual = edtInscEstadual.Text;
                    it.uf = UF;
                }
            }
            else
                return false;
            GridInsc.Items.Refresh();
            return true;
        }

        /*==========================CADASTRO DE ID_INSC Estadual========================================*/
        private async Task<int> Gravar()
        {
            // Takes the state code from the selected combo item; btnOk_Click has already made sure
            // an item is selected.
            var Lista1 = new List<Object>();
            Lista1.Add(cbxEstado.SelectedItem);
            foreach (classAuxEstado c in Lista1)
            {
                UF = c.sigla;
            }

            // In the web version the insert goes through the web service, and a returned id of 0
            // is treated as failure.
            if(SharedVariables.apps.VersaoWeb)
            {   //Versão Web
                classWebInscEstadualAux w_web = new classWebInscEstadualAux();
                Id_Insc = await w_web.InsertProduto(SharedVariables.apps.id_clifor.ToString(), edtInscEstadual.Text.Trim(), UF);
                if (Id_Insc == 0)
                    return 0;
                AtualizarAoSair = true;
                sInscEstadual.ListInscEstadual.Add(new classInscEstadual(Id_Insc, SharedVariables.apps.id_clifor, edtInscEstadual.Text.Trim(), UF)); //atualiza as lista local 
            }
            else
            {
                //Versão Local
                using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
                {
                     Conex1.Open();
                     // Parameterized insert; "returning id" makes ExecuteScalar yield the new
                     // row's id, which is stored in Id_Insc.
                     string INSERT = "insert into clifor_insc_estadual (id_clifor, insc_estadual, uf) values (@id_clifor, @insc_estadual, @uf) returning id";
                     using (NpgsqlCommand pgCom = new NpgsqlCommand(INSERT, Conex1))
                     {
                        pgCom.Parameters.AddWithValue("id_clifor", SharedVariables.apps.id_clifor);
                        pgCom.Parameters.AddWithValue("insc_estadual", edtInscEstadual.Text.Trim());
                        pgCom.Parameters.AddWithValue("uf", UF);
                        try
                        {
                            Id_Insc = Convert.ToInt32(pgCom.ExecuteScalar());
                            AtualizarAoSair = true;
                        }
                        catch (Exception ex)
                        {
                            // Detects a violation of the index named in the exception text and
                            // reports it as a registration already existing for that state.
                            if (ex.ToString().Contains("clifor_insc_estadual_idx"))
                            {
                                MessageBox.Show("Já existe uma Inscrição cadastrada para este estado!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                edtInscEstadual.Focus();
                                return 0;
                            }
                            MessageBox.Show(ex.ToString());
                            return 0;
                        }
                     }
                }
                // The local list can still be null if the initial load has not finished, so the
                // new row is only added when the list exists.
                if (sInscEstadual.ListInscEstadual != null)
                {
                    sInscEstadual.ListInscEstadual.Add(new classInscEstadual(Id_Insc, SharedVariables.apps.id_clifor, edtInscEstadual.Text.Trim(), UF)); //atualiza as lista local   
                }
            }
            GridInsc.Items.Refresh();
            return Id_Insc;
        }
        /*---------- CADASTRO INSCRIÇÃO ESTADUAL ---------*/
        private void Habilitado(Boolean SimNao)
        {
            // True makes the editors writable and sets the Tags for editing mode; false makes them
            // read-only and restores the browsing Tags.
            Util.TrocaCor(edtInscEstadual, SimNao);
            Util.TrocaCor(cbxEstado, SimNao);
            edtInscEstadual.IsReadOnly = !SimNao;
            cbxEstado.IsReadOnly = !SimNao;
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
            // Clears the editors and the state selection, used before a new insert and after a
            // delete.
            edtInscEstadual.Text = "";
            cbxEstado.SelectedIndex = -1;
        }
        /*====================================================================================================*/
        private void Restaurar()
        {
            // Does nothing during an edit so the user's typing is not overwritten. With no
            // selection it falls back to the first row, and if the grid is empty it returns early.
            if (Habilit)
                return;
            if (GridInsc.SelectedItem == null)
            {
                GridInsc.SelectedIndex = 0;
            }
            classInscEstadual a = GridInsc.SelectedItem as classInscEstadual;
            if (a == null)
                return;
            Id_Insc = a.id;
            edtInscEstadual.Text = (a.insc_estadual);
            // Looks up the row's state code in the loaded state list and selects that entry in the
            // combo box; the loop stops at a null entry or on the first match.
            foreach (classAuxEstado g in sEstados.ListAuxEstado)
            {
                if (g == null)
                {
                    break;
                }
                UF = g.sigla;
                if (g.sigla.Equals(a.uf))
                {
                    cbxEstado.SelectedItem = g;
                    break;
                }
            }
            TipTilCancelar.Text = "Apagar um registro";
            TipDetalheCalcelar.Text = "Clique aqui para apagar este registro.\r\n\r\nObs.: Registros que já foram utilizados não podem ser apagados... ";
            imgCancelar.Tag = "EA";
            try
            {
                // Selects and scrolls to the row whose id is Id_Insc, keeping the grid focused on
                // the record shown in the editors.
                foreach (classInscEstadual drv in GridInsc.ItemsSource)
                {
                    if ((drv.id == Id_Insc))
                    {
                        GridInsc.SelectedItem = drv;
                        GridInsc.ScrollIntoView(drv);
                        GridInsc.Focus();
                    }
                }
            }
            catch (Exception ee)
            {
                MessageBox.Show(ee.Message);
            }
        }
        /// <summary>
        /// Every change of grid selection copies the chosen row into the editors.
        /// </summary>
        private void GridInsc_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Restaurar();
        }
        private void GridInsc_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Passes the wheel event to the shared mouse helper, which handles scrolling for the
            // grid.
            mouse.PreviewMouseWheel(GridInsc, e);
        }
        private void cbxEstado_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            foreach (classAuxEstado c in sEstados.ListAuxEstado)
            {
                if(c == null)
                {
                    break;
                }
                UF = c.sigla;
            }                
        }
        /// <summary>
        /// Hands back whether any insert, update or delete succeeded, so the caller can decide
        /// whether to refresh its own data.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            DialogResult = AtualizarAoSair;
        }
    }
}
