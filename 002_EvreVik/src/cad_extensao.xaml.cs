/*
 * Maintains a list of file extensions through a grid and a single edit box, stored either through
 * a web service or in the PostgreSQL table extensao_arq, depending on VersaoWeb. The Tag strings
 * on the toolbar images act as button state: each handler returns at once on a blocking tag, and
 * Habilitado switches all the tags together with the read-only state. Add and Edit set
 * InsertOuEdite to "I" or "E". OK validates the text, calls Gravar or Editar, reloads the grid and
 * reselects the saved row. The fields id_Extensao and Extensao carry the current row's key and
 * text between Restaurar, the save methods and the reselection loops.
 */
using EvreVik.classWebServiceRestFull;
using EvreVik.Selects;
using EvreVik.ViewModel;
using Npgsql;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ViewModel;

namespace EvreVik
{
    /// <summary>
    /// Lógica interna para cad_extensao.xam
    /// </summary>
    public partial class cad_extensao : Window
    {
        /// <summary>
        /// Key of the row last copied into the edit box by Restaurar. Editar uses it to decide
        /// which record to update.
        /// </summary>
        private int id_Extensao;
        /// <summary>
        /// Extension text used to find and reselect the matching row after a reload.
        /// </summary>
        private string Extensao;
        /// <summary>
        /// True while adding or editing. Restaurar and Refresh do nothing in this state, and the
        /// delete button acts as cancel.
        /// </summary>
        private bool Habilit = false;
        /// <summary>
        /// "I" routes OK to Gravar and "E" routes it to Editar. It is reset to empty after a
        /// successful save.
        /// </summary>
        private string InsertOuEdite = "";

        private SelectExtensao s_extensao = new SelectExtensao();
        private classWebExtAquivo wExt = new classWebExtAquivo();

        private App app = Application.Current as App;

        public cad_extensao()
        {
            InitializeComponent();
            Inicializar();
        }

        /// <summary>
        /// Because this is async void, the constructor returns before the grid is filled.
        /// </summary>
        private async void Inicializar()
        {
            GridExtensao.ItemsSource = await s_extensao.ListaExtensao(SharedVariables.apps.StrConn);
        }        

        #region botoes superiores
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // A tag of "D" means the button is inactive, so the click is ignored.
            if (imgAdd.Tag.Equals("D")) return;

            Habilit = true;
            InsertOuEdite = "I";
            Habilitado(true);

            TipTitulo.Text = "Novo Cadastro";
            TipDetalhe.Text = "Clique aqui para adicionar um novo cadastro.";
            TipTilCancelar.Text = "Cancelar Ação";
            TipDetalheCalcelar.Text = "Cancelar está ação neste cadastro, as alterações feitas não serão salvas.";

            // Habilitado(true) set the cancel tag to "ED", which makes the delete/cancel handler
            // return at once. Overwriting it with "CA" keeps that button usable for cancelling.
            imgAdd.Tag = "D";
            imgCancelar.Tag = "CA";

            // The box is cleared so the new entry starts empty. Gravar does not read id_Extensao,
            // so its stale value does not matter here.
            LimpaCampos();
        }

        /// <summary>
        /// Keeps the text that Restaurar loaded from the selected row, so the user edits it in
        /// place.
        /// </summary>
        private void btnEditar_Click(object sender, RoutedEventArgs e)
        {
            if (imgEditar.Tag.Equals("D")) return;

            InsertOuEdite = "E";
            Habilit = true;
            Habilitado(true);

            // As in Add, the cancel tag becomes "CA" after Habilitado so the button can cancel.
            TipTilCancelar.Text = "Cancelar Ação";
            TipDetalheCalcelar.Text = "Cancelar está ação neste cadastro, as alterações feitas não serão salvas.";

            imgAdd.Tag = "D";
            imgCancelar.Tag = "CA";
        }

        private async void btnOk_Click(object sender, RoutedEventArgs e)
        {
            if (imgOk.Tag.Equals("D")) return;

            if(edtExtensao.Text.Equals(""))
            {
                MessageBox.Show("O Campo Extensão é de preenchimento Obrigatório!", "PRIRORA - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // Requires the dot as the first character. ".pdf" gives 0 and passes, while "pdf"
            // gives -1 and "a.pdf" gives 1, and both are rejected.
            if (edtExtensao.Text.IndexOf('.') != 0)
            {
                MessageBox.Show("A Extensão deve conter ponto Ex.: \r\n\r\n.pdf\r\n.docx\r\n.jpg", "PRIRORA - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // A false result from Gravar or Editar leaves edit mode on, so the user can correct
            // the value and retry.
            if (InsertOuEdite.Equals("I"))
            {
                if (await Gravar() == false) return;
            }
            else if (InsertOuEdite.Equals("E"))
            {
                if (await Editar() == false) { return;}
            }

            InsertOuEdite = "";
            Habilit = false;
            Habilitado(false);

            // The text is captured before the reload so the saved row can be found in the new
            // list.
            Extensao = edtExtensao.Text;

            GridExtensao.ItemsSource = await s_extensao.ListaExtensao(SharedVariables.apps.StrConn);
            Restaurar();
            try
            {
                //posiciona no registro editado        
                foreach (classExtArquivos drv in GridExtensao.ItemsSource)
                {
                    // The loop does not stop at a match, so if several rows share the same text,
                    // the last one ends up selected.
                    if (drv.tipo.Equals(Extensao))
                    {
                        GridExtensao.SelectedItem = drv;
                        GridExtensao.ScrollIntoView(drv);
                        GridExtensao.Focus();
                    }
                }
            }
            catch(Exception ee)
            {
                MessageBox.Show(ee.Message);
            }
        }

        private async void btnExcluirCancelar_Click(object sender, RoutedEventArgs e)
        {
            // Blocking tags end the click here. After Add or Edit the tag is "CA", and after
            // Habilitado(false) or Restaurar it is "EA", so both pass.
            if (imgCancelar.Tag.Equals("ED") || imgCancelar.Tag.Equals("CD")) return;

            classExtArquivos item = GridExtensao.SelectedItem as classExtArquivos;

            // While editing, this button cancels. Restaurar then refills the box from the selected
            // row, discarding the typed text.
            if (Habilit == true)
            {
                Habilit = false;
                Habilitado(false);
                TipTilCancelar.Text = "Apagar um registro";
                TipDetalheCalcelar.Text = "Clique aqui para apagar este registro.\r\n\r\nObs.: Registros que já foram utilizados não podem ser apagados... ";
                imgCancelar.Tag = "EA";

                Restaurar();
            }
            else // apagar
            {
                Habilit = false;
                Habilitado(false);

                // Deleting needs a selected row. Without one, edit mode has already been switched
                // off and nothing else happens.
                if (item == null) return;

                MessageBoxResult result = MessageBox.Show("Deseja apagar esta Extensão? \n\n" + item.tipo, "PRIRORA - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
                switch (result)
                {
                    case MessageBoxResult.Yes:

                        if (SharedVariables.apps.VersaoWeb)
                        {
                           // The web delete sends "dExt" with empty text and the row id. The
                           // in-memory list loses the row only when the service returns true.
                           if( await wExt.InsertUpdateExtArqui("dExt", "", item.id.ToString()) )
                            {
                                s_extensao.ListExtensao.Remove(item);
                            }                           
                        }
                        else
                        {
                            using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
                            {
                                Conex1.Open();

                                string DELETE = "delete from extensao_arq where id = @id";

                                using (NpgsqlCommand pgCom = new NpgsqlCommand(DELETE, Conex1))
                                {
                                    pgCom.Parameters.AddWithValue("id", item.id);
                                    try
                                    {
                                        pgCom.ExecuteNonQuery();
                                    }
                                    catch (Exception ex)
                                    {
                                        MessageBox.Show(ex.ToString());
                                    }
                                }

                                s_extensao.ListExtensao.Remove(item);
                            }
                        }


                        break;

                    case MessageBoxResult.No:
                        break;
                }
            }
        }


        /// <summary>
        /// Refresh is ignored during editing, so an unsaved edit is not overwritten by a reload.
        /// </summary>
        private async void btnAtualizar_Click(object sender, RoutedEventArgs e)
        {
            if (imgAtualizar.Tag.Equals("D")) return;
            if (Habilit == true) return;

            Extensao = edtExtensao.Text;

            GridExtensao.ItemsSource = await s_extensao.ListaExtensao(SharedVariables.apps.StrConn);

            Restaurar();
        }
        #endregion

        /// <summary>
        /// In the web path, sends "uExt" with the trimmed text and id_Extensao, and on success
        /// patches the matching in-memory entry. In the local path, updates the extensao_arq row
        /// with that id.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> Editar()
        {
            classExtArquivos item = GridExtensao.SelectedItem as classExtArquivos;
            Extensao = edtExtensao.Text;

            if (SharedVariables.apps.VersaoWeb)
            {
                if( await wExt.InsertUpdateExtArqui("uExt", edtExtensao.Text.Trim(), id_Extensao.ToString()))
                {
                    foreach(var it in s_extensao.ListExtensao)
                    {
                        if(it.id == id_Extensao)
                        {
                            // The in-memory entry receives the untrimmed text, while the service
                            // received the trimmed value.
                            it.tipo = edtExtensao.Text;
                        }
                    }
                    return true;
                }
                else
                {
                    return false;
                }
                
            }
            else
            {
                using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
                {
                    Conex1.Open();

                    string UPDATE = "update extensao_arq set extensao = @extensao WHERE id = @id";

                    using (NpgsqlCommand pgCom = new NpgsqlCommand(UPDATE, Conex1))
                    {
                        pgCom.Parameters.AddWithValue("extensao", edtExtensao.Text);
                        pgCom.Parameters.AddWithValue("id", id_Extensao);
                        try
                        {
                            pgCom.ExecuteNonQuery();                          

                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.ToString());

                        }
                    }

                    
                    return true;
                }
            }


        }

        /// <summary>
        /// Inserts the extension. The web path sends "iExt" with id "0", while the local path
        /// inserts into extensao_arq and then appends a local list entry.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> Gravar()
        {
            if (SharedVariables.apps.VersaoWeb)
            {
                // The service result is returned as is, without touching the local list. The
                // reload in btnOk_Click brings in the new row.
                return await wExt.InsertUpdateExtArqui("iExt", edtExtensao.Text.Trim(), "0");
            }
            else
            {
                using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
                {
                    Conex1.Open();

                    string INSERT = "insert into extensao_arq (extensao) values (@extensao) ";

                    using (NpgsqlCommand pgCom = new NpgsqlCommand(INSERT, Conex1))
                    {
                        pgCom.Parameters.AddWithValue("extensao", edtExtensao.Text.Trim());
                        try
                        {
                            pgCom.ExecuteNonQuery();

                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.ToString());
                            // Returning false keeps edit mode active in btnOk_Click.
                            return false;
                        }
                    }

                    // The new local entry gets the highest id plus one, for example 8 when the
                    // largest is 7. An empty list gives 1.
                    if (s_extensao.ListExtensao != null)
                    {
                        var maxAge = s_extensao.ListExtensao.Select(t => t.id).DefaultIfEmpty(0).Max();
                        s_extensao.ListExtensao.Add(new classExtArquivos(maxAge + 1, edtExtensao.Text));
                    }
                    return true;
                }
            }
           
        }
       
        /// <summary>
        /// Keeps the chosen row as the one to reselect. Restaurar has no effect while inserting or
        /// editing, because it returns early.
        /// </summary>
        private void GridExtensao_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {            
            classExtArquivos sel = GridExtensao.SelectedItem as classExtArquivos;
            if (sel != null) Extensao = sel.tipo;
            Restaurar();
        }

        #region controle interno
        /// <summary>
        /// True makes the box editable, disables Add, Edit and Refresh, enables OK, and sets the
        /// cancel tag to "ED". False reverses each of these. Callers that need Cancel active
        /// overwrite its tag afterwards.
        /// </summary>
        private void Habilitado(bool SimNao)
        {
            global::ViewModel.Util.TrocaCor(edtExtensao, SimNao);
            edtExtensao.IsReadOnly = !SimNao;

          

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

        private void LimpaCampos()
        {
            edtExtensao.Text = "";
        }


        /// <summary>
        /// When not editing and a row is selected, copies its id and text into the fields, sets the
        /// delete tooltip and tag, and enables Edit. It then reselects the row whose text equals
        /// Extensao.
        /// </summary>
        private void Restaurar()
        {
            if (Habilit == true)
                return;

            classExtArquivos item = GridExtensao.SelectedItem as classExtArquivos;

            if (item == null)
                return;

            id_Extensao = item.id;
            edtExtensao.Text = item.tipo;

            TipTilCancelar.Text = "Apagar um registro";
            TipDetalheCalcelar.Text = "Clique aqui para apagar este registro.\r\n\r\nObs.: Registros que já foram utilizados não podem ser apagados... ";
            imgCancelar.Tag = "EA";

            imgEditar.Tag = "A";

            try
            {
                //posiciona no registro editado        
                foreach (classExtArquivos drv in GridExtensao.ItemsSource)
                {
                    if (drv.tipo.Equals(Extensao))
                    {
                        GridExtensao.SelectedItem = drv;
                        GridExtensao.ScrollIntoView(drv);
                        GridExtensao.Focus();
                    }
                }
            }
            catch (Exception ee)
            {
                MessageBox.Show(ee.Message);
            }
           
        }
        #endregion

        /// <summary>
        /// The wheel moves the selection one row instead of scrolling. Delta above 0 moves up and
        /// below 0 moves down, with the index kept within the grid's rows. For example, with
        /// nothing selected (-1), wheel down gives 0.
        /// </summary>
        private void GridExtensao_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            int selecionado = GridExtensao.SelectedIndex;

            if (e.Delta > 0)
            {
                if (GridExtensao.SelectedIndex != 0)
                {
                    selecionado -= 1;
                }
            }
            else
            {
                if (GridExtensao.SelectedIndex < GridExtensao.Items.Count - 1)
                {
                    selecionado += 1;
                }
            }

            // Covers the case of no selection with the wheel moving up: -1 is not 0, so it becomes
            // -2, and is then clamped to 0.
            if (selecionado < 0) { selecionado = 0; }

            GridExtensao.SelectedIndex = selecionado;

        }
    }
}
