/*
 * A WPF window for listing, adding, renaming and deleting rows of the produto_marcas table. The
 * grid is filled from s_marcas.ListaMarcas when the window opens. Add and Edit switch the form
 * into edit mode through Habilitado(true) and record the pending action in InsertOuEdite. Ok runs
 * Gravar or Editar, reloads the grid and reselects the brand by name. Restaurar copies the
 * selected row into the text box and id_Marca, except while Habilit is true. AtualizarAoSair is
 * set by successful writes and becomes the DialogResult when the window closes.
 */
using EvreVik.Selects;
using EvreVik.ViewModel;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using ViewModel;

namespace EvreVik
{
    /// <summary>
    /// Interaction logic for cad_marca.xaml
    /// </summary>
    public partial class cad_marca : Window
    {
        #region VARIAVEIS

        private App app = Application.Current as App;
        private ClassUpdate Update = new ClassUpdate();
        /// <summary>
        /// Id of the row last copied in by Restaurar; Editar's UPDATE targets this id.
        /// </summary>
        private int id_Marca;
        private SelectMarcas s_marcas = new SelectMarcas();
        /// <summary>
        /// True while the form is in edit mode, so that Restaurar does not overwrite the text being
        /// typed.
        /// </summary>
        private bool Habilit = false;
        /// <summary>
        /// Once a write succeeds this stays true for the rest of the window's life.
        /// </summary>
        private bool AtualizarAoSair = false;
        /// <summary>
        /// "I" means a pending insert, "E" a pending edit, and an empty string means idle;
        /// btnOk_Click branches on it.
        /// </summary>
        private string InsertOuEdite = "";
        /// <summary>
        /// Brand name remembered across a grid reload so the same row can be selected again.
        /// </summary>
        private String Marca = "";

        #endregion VARIAVEIS

        #region INICIALIZA

        public cad_marca()
        {
            InitializeComponent();
            Inicializa();
        }

        /// <summary>
        /// Async void because a constructor cannot await, so the grid is filled after the
        /// constructor has returned.
        /// </summary>
        private async void Inicializa()
        {
            GridMarcas.ItemsSource = await s_marcas.ListaMarcas(SharedVariables.apps.StrConn);
        }

        #endregion INICIALIZA

        #region BOTAO ADICINAR / ALTERAR

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // A Tag of "D" makes the click do nothing; Habilitado and the other handlers set these
            // tags to enable or disable the buttons.
            if (imgAdd.Tag.Equals("D"))
                return;

            Habilit = true;
            InsertOuEdite = "I";

            Habilitado(true);

            TipTitulo.Text = "Novo Cadastro";
            TipDetalhe.Text = "Clique aqui para adicionar um novo cadastro.";
            TipTilCancelar.Text = "Cancelar Ação";
            TipDetalheCalcelar.Text = "Cancelar está ação neste cadastro, as alterações feitas não serão salvas.";
            imgAdd.Tag = "D";
            imgCancelar.Tag = "CA";

            // The box is cleared so a new name can be typed; Edit instead keeps the text loaded by
            // Restaurar.
            this.edtMarca.Text = "";
        }

        private void btnEditar_Click(object sender, RoutedEventArgs e)
        {
            if (imgEditar.Tag.Equals("D"))
                return;

            InsertOuEdite = "E";
            Habilit = true;

            Habilitado(true);

            TipTilCancelar.Text = "Cancelar Ação";
            TipDetalheCalcelar.Text = "Cancelar está ação neste cadastro, as alterações feitas não serão salvas.";
            imgAdd.Tag = "D";
            imgCancelar.Tag = "CA";
        }

        private async void btnOk_Click(object sender, RoutedEventArgs e)
        {
            if (imgOk.Tag.Equals("D"))
                return;
            // Only an exactly empty string is rejected here; the text is trimmed later, when the
            // SQL is built.
            if (this.edtMarca.Text.Equals(""))
            {
                MessageBox.Show("O Campo Marca é de preenchimento Obrigatório!", "PRIRORA - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            // If the write fails, the method returns early and the form stays in edit mode so the
            // user can retry.
            if (InsertOuEdite.Equals("I"))
            {
                if (!await Gravar())
                    return;
            }
            else if (InsertOuEdite.Equals("E"))
            {
                if (!await Editar())
                    return;
            }

            InsertOuEdite = "";
            Habilit = false;

            Habilitado(false);
            // The name is captured before the reload, because the reload and Restaurar can change
            // the grid's selection.
            Marca = this.edtMarca.Text;
            GridMarcas.ItemsSource = await s_marcas.ListaMarcas(SharedVariables.apps.StrConn);
            await Restaurar();

            if (GridMarcas.ItemsSource != null)
            {
                // The loop does not stop at the first match, so if two rows share the name the
                // last one ends up selected.
                foreach (classMarca drv in GridMarcas.ItemsSource)
                {
                    if (drv.marca.Equals(Marca))
                    {
                        GridMarcas.SelectedItem = drv;
                        GridMarcas.ScrollIntoView(drv);
                        GridMarcas.Focus();
                    }
                }
            }
        }

        #endregion BOTAO ADICINAR / ALTERAR

        #region BOTAO GRAVAR / EDITAR

        private async Task<bool> Editar()
        {
            // An edit needs a selected row; without one this returns false and btnOk_Click keeps
            // edit mode.
            classMarca item = GridMarcas.SelectedItem as classMarca;
            if (item == null)
                return false;


            Marca = this.edtMarca.Text;
            // Single quotes are doubled to fit inside the quoted literal, so a name like D'Or is
            // written as 'D''Or'.
            String UPDATE = "update produto_marcas set marca = '" + this.edtMarca.Text.Trim().Replace("'", "''") + "' WHERE id ='" + this.id_Marca.ToString() + "'";
            if (await Update.ExcSql(SharedVariables.apps.StrConn, UPDATE))
            {
                AtualizarAoSair = true;
                // The local row takes the untrimmed text; btnOk_Click reloads the grid from the
                // database afterwards.
                item.marca = this.edtMarca.Text;
                GridMarcas.Items.Refresh();
            }

            return AtualizarAoSair;
        }

        private async Task<bool> Gravar()
        {
            String INSERT = "insert into produto_marcas (marca) values ('" + this.edtMarca.Text.Trim().Replace("'", "''") + "');";
            if (await Update.ExcSql(SharedVariables.apps.StrConn, INSERT))
            {
                AtualizarAoSair = true;

                // The largest id read back is used as the id of the local entry for the new brand.
                int maxAge = await s_marcas.SelectMaxID(SharedVariables.apps.StrConn);
                // The local list may not exist yet, so one is created before the new entry is
                // added.
                if (s_marcas.ListMarcas == null)
                    s_marcas.ListMarcas = new System.Collections.ObjectModel.ObservableCollection<classMarca>();
                s_marcas.ListMarcas.Add(new classMarca(maxAge, this.edtMarca.Text));

                // Selects the grid row whose id equals the value read back, if the grid's source
                // contains it.
                if (GridMarcas.ItemsSource != null)
                {
                    foreach (classMarca drv in GridMarcas.ItemsSource)
                    {
                        if (drv.id == maxAge)
                        {
                            GridMarcas.SelectedItem = drv;
                            GridMarcas.ScrollIntoView(drv);
                            GridMarcas.Focus();
                        }
                    }
                }
            }

            return AtualizarAoSair;
        }

        #endregion BOTAO GRAVAR / EDITAR

        #region BOTAO EXCLUIR / CANCELAR

        private async void btnExcluirCancelar_Click(object sender, RoutedEventArgs e)
        {
            classMarca item = GridMarcas.SelectedItem as classMarca;
            // In edit mode this button acts as Cancel: it leaves edit mode and lets Restaurar put
            // the selected row's text back. Otherwise it deletes the selected row.
            if (Habilit)
            {
                Habilit = false;

                Habilitado(false);

                this.TipTilCancelar.Text = "Apagar um registro";
                this.TipDetalheCalcelar.Text = "Clique aqui para apagar este registro.\r\n\r\nObs.: Registros que já foram utilizados não podem ser apagados... ";

                // The cancel button's tag depends on whether a row is selected.
                if (item != null) this.imgCancelar.Tag = "EA";
                else this.imgCancelar.Tag = "ED";

                await Restaurar();
            }
            else
            {
                if (item == null)
                    return;

                Habilit = false;
                Habilitado(false);

                // Deletion happens only after the user answers Yes.
                MessageBoxResult result = MessageBox.Show("Deseja apagar está Marca? \n\n" + item.marca + ": ", "PRIRORA - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
                switch (result)
                {
                    case MessageBoxResult.Yes:
                        String DELETE = "delete from produto_marcas where id ='" + item.id.ToString() + "'";
                        if (await Update.ExcSql(SharedVariables.apps.StrConn, DELETE))
                        {
                            AtualizarAoSair = true;
                            // The row is removed from the local list only after the DELETE
                            // succeeds.
                            this.s_marcas.ListMarcas.Remove(item);
                            this.edtMarca.Text = "";
                            // With no brands left there is nothing to edit, so Edit is disabled.
                            if (this.s_marcas.ListMarcas.Count == 0)
                            {
                                this.imgEditar.Tag = "D";
                            }
                        }
                        break;

                    case MessageBoxResult.No:
                        break;
                }
            }
        }

        #endregion BOTAO EXCLUIR / CANCELAR

        private async void btnAtualizar_Click(object sender, RoutedEventArgs e)
        {
            // Ignored while imgOk's Tag is "A", which Habilitado(true) sets for edit mode, so a
            // refresh cannot discard typed text.
            if (imgOk.Tag.Equals("A"))
                return;

            this.Marca = this.edtMarca.Text;
            GridMarcas.ItemsSource = await s_marcas.ListaMarcas(SharedVariables.apps.StrConn);
            await Restaurar();
        }

        /// <summary>
        /// Passes wheel events to the mouse helper together with the grid.
        /// </summary>
        private void GridFone_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            mouse.PreviewMouseWheel(this.GridMarcas, e);
        }

        private async void GridMarcas_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            await Restaurar();
        }

        #region FUNCOES

        /// <summary>
        /// With true the text box becomes editable, Ok is enabled, and Add, Edit and Refresh are
        /// disabled; with false the tags are reversed and the box becomes read-only.
        /// </summary>
        private void Habilitado(Boolean SimNao)
        {
            Util.TrocaCor(this.edtMarca, SimNao);
            this.edtMarca.IsReadOnly = !SimNao;

            if (SimNao)
            {
                this.imgAdd.Tag = "D";
                this.imgEditar.Tag = "D";
                this.imgOk.Tag = "A";
                this.imgCancelar.Tag = "ED";
                this.imgAtualizar.Tag = "D";
            }
            else
            {
                this.imgAdd.Tag = "A";
                this.imgEditar.Tag = "A";
                this.imgOk.Tag = "D";
                this.imgCancelar.Tag = "EA";
                this.imgAtualizar.Tag = "A";
            }
        }

        /// <summary>
        /// Returns false and changes nothing in edit mode; with no selection it disables Edit and
        /// returns false; otherwise it loads the row's id and name and returns true.
        /// </summary>
        private async Task<bool> Restaurar()
        {
            if (Habilit)
                return false;

            classMarca item = GridMarcas.SelectedItem as classMarca;
            if (item == null)
            {
                imgEditar.Tag = "D";
                imgCancelar.Tag = "ED";
                return false;
            }

            this.id_Marca = item.id;
            this.edtMarca.Text = item.marca;

            this.TipTilCancelar.Text = "Apagar um registro";
            this.TipDetalheCalcelar.Text = "Clique aqui para apagar este registro.\r\n\r\nObs.: Registros que já foram utilizados não podem ser apagados... ";

            this.imgEditar.Tag = "A";
            this.imgCancelar.Tag = "EA";

            return true;
        }

        /// <summary>
        /// The window's DialogResult reports whether any insert, update or delete succeeded while
        /// the window was open.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            DialogResult = this.AtualizarAoSair;
        }

        #endregion FUNCOES

    }
}
