/*
 * Loads the pet settings and four product-group lists from the database and shows them in a window
 * where the user can view them, edit them, and save them back. When loading, each combo box is
 * bound to its own group list, and the group whose id matches the stored setting is preselected.
 * Habilitar switches between view and edit mode by enabling the controls and writing state strings
 * into the Tag of the edit, OK and cancel images, and each button handler checks those Tags first.
 * Saving builds an update statement from the current selections and runs it through ClassUpdate,
 * then returns the window to view mode if it succeeds. Creating groups in the group dialog reloads
 * the lists while keeping the current selections.
 */
#define CODE_ANALYSIS
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using EvreVik.Selects;
using EvreVik.ViewModel;
using ViewModel;
using static ViewModel.Util;


namespace EvreVik
{
    /// <summary>
    /// Lógica interna para PetConfiguracao.xaml
    /// </summary>
    public partial class PetConfiguracao : Window
    {
        public PetConfiguracao()
        {
            InitializeComponent();
            // Restaurar is async void and is not awaited, so the constructor returns before the
            // data arrives and the combos fill in later. The selector fields declared further down
            // already exist here, because field initializers run before the constructor body.
            Restaurar();         
        }
        
        App app = Application.Current as App;

        SelectPetConfig sPetConfig = new SelectPetConfig();

        private async void Restaurar()
        {
            // The settings and the four lists are fetched one after another, and each group list
            // is requested with the same empty second argument.
            await sPetConfig.BuscaConfigPet(SharedVariables.apps.StrConn);

            await sGrupoRacao.ListaGrupo(SharedVariables.apps.StrConn, "");
            await sGrupoVacina.ListaGrupo(SharedVariables.apps.StrConn, "");
            await sGrupoBanho.ListaGrupo(SharedVariables.apps.StrConn, "");
            await sGrupoTosa.ListaGrupo(SharedVariables.apps.StrConn, "");
            

            cbxGrupoRacao.ItemsSource = sGrupoRacao.ListGrupo;
            cbxGrupoVacina.ItemsSource = sGrupoVacina.ListGrupo;
            cbxGrupoBanho.ItemsSource = sGrupoBanho.ListGrupo;
            cbxGrupoTosa.ItemsSource = sGrupoTosa.ListGrupo;

            // Clearing the selection first means a combo stays empty when no stored group id
            // matches any group in its list.
            cbxGrupoRacao.SelectedIndex = -1;
            cbxGrupoVacina.SelectedIndex = -1;
            cbxGrupoBanho.SelectedIndex = -1;
            cbxGrupoTosa.SelectedIndex = -1;


            // If ListConfigPet holds several rows, the last matching row decides the selections
            // and the day count. If it is empty, nothing is selected and the text box keeps its
            // current value.
            foreach (var c in sPetConfig.ListConfigPet)
            {
                foreach (var g in sGrupoRacao.ListGrupo)
                {
                    // A null entry ends the search for this combo, so groups listed after it
                    // cannot be selected.
                    if (g == null)
                        break;

                    if (c.id_grupo_racao == g.id_grupo)
                    {
                        cbxGrupoRacao.SelectedItem = g;
                        break;
                    }
                }

                foreach (var g in sGrupoVacina.ListGrupo)
                {
                    if (g == null)
                        break;

                    if (c.id_grupo_vacina == g.id_grupo)
                    {
                        cbxGrupoVacina.SelectedItem = g;
                        break;
                    }
                }

                foreach (var g in sGrupoBanho.ListGrupo)
                {
                    if (g == null)
                        break;

                    if (c.id_grupo_banho == g.id_grupo)
                    {
                        cbxGrupoBanho.SelectedItem = g;
                        break;
                    }
                }

                foreach (var g in sGrupoTosa.ListGrupo)
                {
                    if (g == null)
                        break;

                    if (c.id_grupo_tosa == g.id_grupo)
                    {
                        cbxGrupoTosa.SelectedItem = g;
                        break;
                    }
                }

                // Shows the stored number of days as plain text, for example 15 becomes "15".
                edtDiasNotificar.Text = c.dias_notificar.ToString(); ;

            }


        }

        /// <summary>
        /// Each combo gets its own selector, so each has a separate list instance as its
        /// ItemsSource.
        /// </summary>
        SelectGrupoProduto sGrupoRacao = new SelectGrupoProduto();
        SelectGrupoProduto sGrupoVacina = new SelectGrupoProduto();
        SelectGrupoProduto sGrupoBanho = new SelectGrupoProduto();
        SelectGrupoProduto sGrupoTosa = new SelectGrupoProduto();
       
        ClassUpdate Update = new ClassUpdate();

        /// <summary>
        /// With true, the controls become editable, Editar is tagged "D", and OK and Cancelar are
        /// tagged "A" and "CA". With false, these tags are reversed. The click handlers read these
        /// tags to ignore clicks that do not apply to the current mode.
        /// </summary>
        private void Habilitar(Boolean SimNao)
        {
            TrocaCor(cbxGrupoRacao, SimNao);
            TrocaCor(cbxGrupoVacina, SimNao);
            TrocaCor(cbxGrupoBanho, SimNao);
            TrocaCor(cbxGrupoTosa, SimNao);
            TrocaCor(edtDiasNotificar, SimNao);

            cbxGrupoRacao.IsEnabled = SimNao;
            cbxGrupoVacina.IsEnabled = SimNao;
            cbxGrupoBanho.IsEnabled = SimNao;
            cbxGrupoTosa.IsEnabled = SimNao;          
            
             edtDiasNotificar.IsReadOnly = !SimNao;
             

            if (SimNao)
            {
                imgEditar.Tag = "D";
                imgOk.Tag = "A";
                imgCancelar.Tag = "CA";
            }
            else
            {
                imgEditar.Tag = "A";
                imgOk.Tag = "D";
                imgCancelar.Tag = "CD";
            }
        }

        private void btnEditar_Click(object sender, RoutedEventArgs e)
        {
            if (imgEditar.Equals("D")) return;
            Habilitar(true);            
        }

        private async void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // Saving is ignored outside edit mode.
            if (imgOk.Tag.Equals("D")) return;

            // The unquoted literal null is written when a combo has no selection. A selected group
            // is written quoted, so id 7 becomes '7'.
            string id_grupo_racao = "null";
            string id_grupo_vacina = "null";
            string id_grupo_banho = "null";
            string id_grupo_tosa = "null";
            string dias_notificar = "null";

            classGrupoProd Racao = cbxGrupoRacao.SelectedItem as classGrupoProd;
            if (Racao != null)
                id_grupo_racao = "'" + Racao.id_grupo.ToString() + "'";

            classGrupoProd Vacina = cbxGrupoVacina.SelectedItem as classGrupoProd;
            if (Vacina != null)
                id_grupo_vacina = "'" + Vacina.id_grupo.ToString() + "'";

            classGrupoProd Banho = cbxGrupoBanho.SelectedItem as classGrupoProd;
            if (Banho != null)
                id_grupo_banho = "'" + Banho.id_grupo.ToString() + "'";

            classGrupoProd Tosa = cbxGrupoTosa.SelectedItem as classGrupoProd;
            if (Tosa != null)
                id_grupo_tosa = "'" + Tosa.id_grupo.ToString() + "'";

            // An empty box is shown as 0 before parsing.
            if (edtDiasNotificar.Text.Equals(""))
                edtDiasNotificar.Text = "0";

            int dias;
            // Keystrokes are filtered, but pasted text is not, so any non-numeric content is saved
            // as 0.
            if (!int.TryParse(edtDiasNotificar.Text, out dias))
                dias = 0;
            dias_notificar = dias.ToString();

            // The statement has no where clause, so these columns are set on every row of
            // pet_configuracoes.
            string SQL = "update pet_configuracoes set id_grupo_racao=" + id_grupo_racao + ", id_grupo_vacina =" + id_grupo_vacina + ", id_grupo_banho =" + id_grupo_banho + ", id_grupo_tosa =" + id_grupo_tosa + ", dias_notificar ='" + dias_notificar + "'";

            // If the update fails, the window stays in edit mode so the user can try again.
            if (await Update.ExcSql(SharedVariables.apps.StrConn, SQL))
            {
             
                Habilitar(false);
            }
        }

        /// <summary>
        /// Cancel discards edits by reloading the stored values. Because Restaurar is not awaited,
        /// the controls are locked first and the combos refill afterwards.
        /// </summary>
        private void btnExcluirCancelar_Click(object sender, RoutedEventArgs e)
        {
            if (imgCancelar.Tag.Equals("CD")) return;
            Restaurar();
            Habilitar(false);
            imgCancelar.Tag = "CD";
        }

        private void btnGrupo_Click(object sender, RoutedEventArgs e)
        {
            // The dialog gets this window's owner as its owner, and the lists are reloaded only
            // when the dialog returns true.
            Cad_GrupoProduto grupo = new Cad_GrupoProduto();
            grupo.Owner = this.Owner;
            if (grupo.ShowDialog() == true)
            {
                Atualizar();
            }

        }

        /// <summary>
        /// Selections are restored by their position in the reloaded lists, not by group id. The
        /// settings are fetched again but not applied here.
        /// </summary>
        private async void Atualizar()
        {
            int Racao = cbxGrupoRacao.SelectedIndex;
            int Vacina = cbxGrupoVacina.SelectedIndex;
            int Banho = cbxGrupoBanho.SelectedIndex;
            int Tosa = cbxGrupoTosa.SelectedIndex;
            
            await sPetConfig.BuscaConfigPet(SharedVariables.apps.StrConn);

            await sGrupoRacao.ListaGrupo(SharedVariables.apps.StrConn, "");
            await sGrupoVacina.ListaGrupo(SharedVariables.apps.StrConn, "");
            await sGrupoBanho.ListaGrupo(SharedVariables.apps.StrConn, "");
            await sGrupoTosa.ListaGrupo(SharedVariables.apps.StrConn, "");
            

            cbxGrupoRacao.ItemsSource = sGrupoRacao.ListGrupo;
            cbxGrupoVacina.ItemsSource = sGrupoVacina.ListGrupo;
            cbxGrupoBanho.ItemsSource = sGrupoBanho.ListGrupo;
            cbxGrupoTosa.ItemsSource = sGrupoTosa.ListGrupo;

            cbxGrupoRacao.SelectedIndex = Racao;
            cbxGrupoVacina.SelectedIndex = Vacina;
            cbxGrupoBanho.SelectedIndex = Banho;
            cbxGrupoTosa.SelectedIndex = Tosa;
        }

        private void edtDiasNotificar_KeyDown(object sender, KeyEventArgs e)
        {           
            // Only the top-row digit keys and the numeric keypad digits reach the text box. Every
            // other key is marked handled and dropped.
            if (e.Key >= Key.D0 && e.Key <= Key.D9)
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
    }

}
