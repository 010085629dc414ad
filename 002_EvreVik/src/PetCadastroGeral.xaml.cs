/*
 * A WPF window for keeping pet records, each tied to a client, together with each pet's vaccine
 * schedule, bath and grooming schedule, consultation notes and photo. Selecting a row in
 * GridClientePet runs Restaurar, which fills the form from the cached row and loads that pet's
 * child lists. Mode strings (InsertOuEdit, InsertVacina, InsertBanhoTosa, InserOrEditComent) and
 * the Tag strings on the toolbar images decide which handlers act; most handlers return at once
 * when their image Tag is "D". Writes go to PostgreSQL through Npgsql or Update.ExcSql, then the
 * matching in-memory list is changed and its grid refreshed. Photos are files named after id_pet
 * under CaminhoFotoPet. Vaccine or bath rows can be added to an open sales note through
 * CriarUmaNovaNota.
 */
using EvreVik.Custom_Control;
using EvreVik.Email;
using EvreVik.NFe;
using EvreVik.Selects;
using EvreVik.ViewModel;
using Microsoft.Win32;
using Npgsql;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ViewModel;

namespace EvreVik
{
    /// <summary>
    /// Interaction logic for PetCadastroGeral.xaml
    /// </summary>
    public partial class PetCadastroGeral : Window
    {
        /// <summary>
        /// The Select* helpers both query the database and keep the returned lists (ListCadPet,
        /// ListCronoVacina, ListCronoBanhoTosa, ListObservacaoPet and others). The methods below
        /// change those lists in place after each write and then call Items.Refresh, so the grids
        /// show the change without reloading.
        /// </summary>
        classFoto auxFoto = new classFoto();
        /// <summary>
        /// Used to read app.Produto and app.Clifor, which the product and client picker dialogs
        /// fill before they return true.
        /// </summary>
        App app = Application.Current as App;
        SelectAuxNFe nfe = new SelectAuxNFe();
        ClassUpdate Update = new ClassUpdate();
        SelectPetRaca sRaca = new SelectPetRaca();
        SelectsClifor sClifor = new SelectsClifor();
        EnviaEmailSSL e_email = new EnviaEmailSSL();
        SelectProduto sProduto = new SelectProduto();
        SelectPetGrupo sPetGrupo = new SelectPetGrupo();
        classAuxiliarTelas Aux = new classAuxiliarTelas();
        SelectPetListCad sPedCad = new SelectPetListCad();
        SelectPetEspecie sEspecie = new SelectPetEspecie();
        SelectPetConfig sPetConfig = new SelectPetConfig();
        SelectPetObservacao petObs = new SelectPetObservacao();
        SelectPetCronoVacina sCronoVac = new SelectPetCronoVacina();
        SelectPetProdutoGrupo sProdPorGrupo = new SelectPetProdutoGrupo();
        SelectPetCronoBanhoTosa sCronoBanhoTosa = new SelectPetCronoBanhoTosa();

        /// <summary>
        /// Ids picked in the form. 0 means nothing is picked. Insert and Editar send NULL instead
        /// of id_raca and the id_prod_opcao values when these are not greater than 0.
        /// </summary>
        int id_especie = 0, id_clifor = 0, id_raca = 0, id_prod_banho = 0, id_grupo_vacina = 0, id_prod_vacina = 0, id_grupo_banho_tosa = 0;
        int id_prod_opcao1 = 0, id_prod_opcao2 = 0, id_prod_opcao3 = 0, id_comentario = 0;
        /// <summary>
        /// The mode strings hold "" when idle, "I" while inserting and "E" while editing. The pet,
        /// vaccine, bath and comment editors each have their own flag, which the add and OK
        /// handlers check against each other.
        /// </summary>
        string InsertOuEdit = "", InsertVacina = "", InsertBanhoTosa = "", CaminhoFoto = "", nome_foto = "", CaminhoOrigFoto = "", InserOrEditComent = "";
        bool AtualizarAoSair = false;

        /// <summary>
        /// FileExt is set by AddArquivo from the chosen file. FotoParaSalvar holds the resized
        /// image from the last clipboard paste.
        /// </summary>
        string FileExt = "";
        BitmapFrame FotoParaSalvar = null;
        public PetCadastroGeral()
        {
            InitializeComponent();
            // The photo action buttons stay hidden until the pointer enters the photo area
            // (GridFoto_MouseEnter).
            btnActionFoto.Visibility = System.Windows.Visibility.Hidden;
            // Inicializa is async void and is not awaited, so the constructor returns before any
            // list has loaded.
            Inicializa();
            
        }

        private async void Inicializa()
        {
            // Species load first because Restaurar, which runs when BuscaCadPet selects the first
            // pet, looks up the pet's species in sEspecie.ListEspeciePet.
            await BuscaEspecie(0);
            await BuscaCadPet();
            // The pet configuration supplies the vaccine product group for the vaccine picker and
            // the bath and grooming group ids that mnBanhoTosaLancarPDV compares against.
            await sPetConfig.BuscaConfigPet(SharedVariables.apps.StrConn);
            gridCometario.Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// Entry point for opening this window from a client record: it starts an insert already
        /// linked to that client.
        /// </summary>
        public void InicializaPeloCadClifor(int id_clifor, string razaosocial)
        {
            // Limpar sets id_clifor to 0, so the client id and name must be assigned after it, not
            // before.
            Limpar();
            this.id_clifor = id_clifor;
            edtCliente.Text = razaosocial;
            InsertOuEdit = "I";
            Habilitado(true);
            // Turning the grid off keeps a row click from running Restaurar and overwriting the
            // prefilled client.
            GridClientePet.IsEnabled = false;
            
        }

        private async System.Threading.Tasks.Task<bool> BuscaCadPet()
        {
            // The search text is trimmed and passed to the query. The returned collection becomes
            // the grid source, so later Add and Remove calls on sPedCad.ListCadPet act on what the
            // grid shows.
            GridClientePet.ItemsSource = await sPedCad.BuscaCadPet(SharedVariables.apps.StrConn, edtBusca.Text.Trim());
            // Selecting index 0 raises GridClientePet_SelectionChanged, which loads the first pet
            // into the form. When the result is empty nothing is selected and the form keeps its
            // current contents.
            if (sPedCad.ListCadPet != null && sPedCad.ListCadPet.Count > 0)
                GridClientePet.SelectedIndex = 0;
            return true;
        }

        /// <summary>
        /// Reloads breeds for the species held in the id_especie field. The async void overload
        /// further down takes the species id as a parameter and cannot be awaited.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> BuscaRaca()
        {
            cbxRaca.ItemsSource = await sRaca.BuscaRacaPet(SharedVariables.apps.StrConn, id_especie);
            return true;
        }

        private void cbxEspecie_LostFocus(object sender, RoutedEventArgs e)
        {
            ValidaEspecie();
        }
        /// <summary>
        /// Checks the species combo only while inserting or editing (InsertOuEdit not ""). It
        /// returns false after showing a message when typed text matches no species. Empty text
        /// passes here, and Validar then rejects it through SelectedIndex == -1.
        /// </summary>
        private bool ValidaEspecie()
        {
            if (!InsertOuEdit.Equals(""))
            {
                // No ClassPetEspecie is selected, so the user typed free text. The exact text
                // "CAO" is taken as the first species in the list. Any other non-blank text is
                // refused.
                if (!(cbxEspecie.SelectedItem is ClassPetEspecie))
                {
                    if (cbxEspecie.Text.Equals("CAO"))
                    {
                        cbxEspecie.SelectedIndex = 0;
                        return true;
                    }
                    if (!cbxEspecie.Text.Trim().Equals(""))
                    {
                        MessageBox.Show("A espécie informada não está cadastrada. Tente verificar se essa espécie está cadastrada ou se a ortografia está correta!", "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                        return false;
                    }
                }
                else
                {
                    // An item is selected, but the text is still checked, since an editable combo
                    // can keep an item while its text changes.
                    if (!cbxEspecie.Text.Trim().Equals(""))
                    {
                        if (cbxEspecie.Text.Equals("CAO"))
                        {
                            cbxEspecie.SelectedIndex = 0;
                            return true;
                        }
                        // Exact, case-sensitive match on the species name after trimming. Text
                        // that differs from a listed name only in letter case counts as not
                        // registered.
                        if (sEspecie.ListEspeciePet.Where(x => x.especie.Equals(cbxEspecie.Text.Trim())).Count() == 0)
                        {
                            MessageBox.Show("A espécie informada não está cadastrada. Tente verificar se essa espécie está cadastrada ou se a ortografia está correta!", "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Callers in the shown code pass 0 for id_grupo.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> BuscaEspecie(int id_grupo)
        {
            cbxEspecie.ItemsSource = await sEspecie.BuscaEspeciePet(SharedVariables.apps.StrConn, id_grupo);
            return true;
        }

        /// <summary>
        /// After the breed dialog closes with true, the breed list is reloaded and the old position
        /// is selected again. The match is by index, not by id, so the selection lands on whatever
        /// breed now sits at that position.
        /// </summary>
        private async void btnAddRaca_Click(object sender, RoutedEventArgs e)
        {
            int gSelect = cbxRaca.SelectedIndex;
            PetRaca windows = new PetRaca() { Owner = this.Owner };
            if (windows.ShowDialog() == true)
            {
                await BuscaRaca();
                cbxRaca.SelectedIndex = gSelect;
            }
        }

        /// <summary>
        /// Fire-and-forget reload used by cbxEspecie_SelectionChanged. Code after its call runs
        /// before the new list arrives.
        /// </summary>
        private async void BuscaRaca(int id_especie)
        {
            cbxRaca.ItemsSource = await sRaca.BuscaRacaPet(SharedVariables.apps.StrConn, id_especie);
        }

        /// <summary>
        /// A new species reloads its breeds and clears the breed choice. Restaurar sets the species
        /// and then searches for the breed, so this handler runs in between.
        /// </summary>
        private void cbxEspecie_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ClassPetEspecie especie = cbxEspecie.SelectedItem as ClassPetEspecie;
            if (especie == null)
                return;
            id_especie = especie.id_especie;
            // Not awaited: the breed list is replaced when the query finishes, after this handler
            // has returned.
            BuscaRaca(id_especie);
            cbxRaca.SelectedIndex = -1;
        }

        private async void btnAddEspecie_Click(object sender, RoutedEventArgs e)
        {
            int gSelect = cbxEspecie.SelectedIndex;
            PetEspecie windows = new PetEspecie() { Owner = this.Owner };
            if (windows.ShowDialog() == true)
            {
                await BuscaEspecie(0);
                cbxEspecie.SelectedIndex = gSelect;
            }
        }

        /// <summary>
        /// Exports the stored photo (CaminhoFotoPet\id_pet.jpg) to a path the user picks, starting
        /// on the desktop with the pet's name as the file name. If no stored photo exists, the
        /// dialog still shows but nothing is copied and no message appears.
        /// </summary>
        private void SalvarFoto_Click(object sender, RoutedEventArgs e)
        {
            ClassPetListCad petList = GridClientePet.SelectedItem as ClassPetListCad;
            if (petList == null)
                return;

            string myDoc = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);

            try
            {
                SaveFileDialog saveFileDialog1 = new SaveFileDialog();
                saveFileDialog1.InitialDirectory = myDoc;
                saveFileDialog1.FileName = petList.nome_pet + ".jpg";
                saveFileDialog1.Filter = "Imagem file (*.jpg)|*.jpg";
                if (saveFileDialog1.ShowDialog() == true)
                {
                    string Caminho = SharedVariables.apps.CaminhoFotoPet + @"\" + petList.id_pet.ToString() + ".jpg";

                    if (File.Exists(Caminho))
                    {
                        // The third argument true lets the copy overwrite an existing file at the
                        // target path.
                        File.Copy(Caminho, saveFileDialog1.FileName, true);
                        MessageBox.Show("O Arquivo foi salvo no local especificado!", "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
            }
            catch (Exception erro)
            {
                e_email.EnviaErro("PetCadastroGeral - SalvarFoto_Click()", erro.ToString());
                MessageBox.Show(erro.Message);
            }
        }

        /// <summary>
        /// Deletes the stored photo file of the selected pet after a Yes/No confirmation. A YesNo
        /// box only returns Yes or No, so the switch covers every result.
        /// </summary>
        private void ApgFoto_Click(object sender, RoutedEventArgs e)
        {
            ClassPetListCad petList = GridClientePet.SelectedItem as ClassPetListCad;
            if (petList == null)
                return;

            MessageBoxResult result = MessageBox.Show("Deseja excluir a foto desse Pet? \r\n" + edtNomePet.Text, "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
            switch (result)
            {
                case MessageBoxResult.Yes:
                    break;
                case MessageBoxResult.No:
                    return;
            }
            try
            {
                string Caminho = SharedVariables.apps.CaminhoFotoPet + @"\" + petList.id_pet.ToString() + ".jpg";

                // The placeholder image is shown only when a file was actually deleted. If no file
                // existed, the current image stays on screen.
                if (File.Exists(Caminho))
                {
                    File.Delete(Caminho);
                    myFotoPet.Source = new BitmapImage(new Uri("/Icons;component/ImagensComum/semfoto.png", UriKind.RelativeOrAbsolute));
                }
            }
            catch (Exception erro)
            {
                e_email.EnviaErro("PetCadastroGeral - ApgFoto_Click()", erro.ToString());
                MessageBox.Show(erro.ToString());
            }
        }

        private async void edtBusca_KeyUp(object sender, KeyEventArgs e)
        {
            // imgOk.Tag is "A" only while Habilitado(true) is in effect, so searching is blocked
            // during insert or edit and the pet list cannot be replaced under the form.
            if (imgOk.Tag.Equals("A"))
                return;

            if (e.Key == Key.Return)
                await BuscaCadPet();
        }

        private async void btnPesquisa_Click(object sender, RoutedEventArgs e)
        {
            if (imgOk.Tag.Equals("A"))
                return;

            await BuscaCadPet();
        }

        /// <summary>
        /// Resets the form for a new pet. id_especie and id_raca are not reset here;
        /// Validar recomputes the species and breed ids before saving. Setting the species index to
        /// -1 fires cbxEspecie_SelectionChanged, which returns on the null item.
        /// </summary>
        private void Limpar()
        {
            id_prod_banho = 0; id_prod_vacina = 0; id_grupo_vacina = 0; id_grupo_banho_tosa = 0;
            id_clifor = 0;
            edtCliente.Text = "";
            edtNomePet.Text = "";
            cbxDataNacimento.SelectedDate = null;
            cbxEspecie.SelectedIndex = -1;
            cbxRaca.SelectedIndex = -1;
            edtRacaoPref1.Text = "";
            edtRacaoPref2.Text = "";
            edtRacaoPref3.Text = "";
            edtDuracaoRacao.Text = "";
            edtDuracaoTosa.Text = "";
            edtDuracaoBanho.Text = "";
            CaminhoFoto = "";
            myFotoPet.Source = new BitmapImage(new Uri("/Icons;component/ImagensComum/semfoto.png", UriKind.RelativeOrAbsolute));
            edtNomeVacina.Text = "";
            cbxDtAplicacao.SelectedDate = null;
            tgVacinaAplic.trocaStatus(false);
            edtDescServico.Text = "";
            cbxDtBanhoTosa.SelectedDate = null;
            tgBanhoTosa.trocaStatus(false);
            id_prod_opcao1 = 0;
            id_prod_opcao2 = 0;
            id_prod_opcao3 = 0;
        }
        /// <summary>
        /// Switches the window between editing (HB true) and browsing (HB false). It does this by
        /// setting the image Tag strings that gate the toolbar handlers, the enabled and read-only
        /// state of the fields, and the color given by Util.TrocaCor. Callers set InsertOuEdit
        /// before calling, because this method reads it.
        /// </summary>
        private void Habilitado(bool HB)
        {
            if (HB)
            {
                imgAdd.Tag = "D";
                imgEditar.Tag = "D";
                imgOk.Tag = "A";
                imgCancelar.Tag = "CA";
                imgAtualizar.Tag = "D";
                imgAddCliente.Tag = "A";
                imgAddRacaoPref1.Tag = "A";
                imgAddRacaoPref2.Tag = "A";
                imgAddRacaoPref3.Tag = "A";
                imgExcRacaoPref1.Tag = "A";
                imgExcRacaoPref2.Tag = "A";
                imgExcRacaoPref3.Tag = "A";
                // In edit mode the vaccine and bath editors unlock only when their list has rows
                // and a row is selected. Without a selected row there is nothing for UpdateVacina
                // or UpdateBanhoTosa to write.
                if (this.InsertOuEdit.Equals("E"))
                {
                    if (sCronoVac.ListCronoVacina.Count > 0 && GridVacinas.SelectedIndex > -1)
                    {
                        Util.TrocaCor(edtNomeVacina, true);
                        Util.TrocaCor(cbxDtAplicacao, true);
                        cbxDtAplicacao.IsEnabled = true;
                        tgVacinaAplic.IsEnabled = true;
                    }
                    if (sCronoBanhoTosa.ListCronoBanhoTosa.Count > 0 && GridBanhoTosa.SelectedIndex > -1)
                    {
                        Util.TrocaCor(edtDescServico, true);
                        Util.TrocaCor(cbxDtBanhoTosa, true);
                        cbxDtBanhoTosa.IsEnabled = true;
                        tgBanhoTosa.IsEnabled = true;
                    }
                    if (InsertOuEdit.Equals("E"))
                        abaObservacao.Visibility = System.Windows.Visibility.Visible;
                }

                // The notes tab is hidden during an insert, since notes need the id_pet that
                // exists only after the pet is saved.
                if (InsertOuEdit.Equals("I"))
                    abaObservacao.Visibility = System.Windows.Visibility.Hidden;

                GridClientePet.IsEnabled = false;
                TipTilCancelar.Text = "Cancelar Ação";
                TipDetalheCalcelar.Text = "Clique aqui para cancelar sua ultima ação";
            }
            else
            {
                // Edit and delete are offered only when at least one pet is listed. With an empty
                // list the cancel button gets "ED", which btnCancelarExcluir_Click ignores.
                if (sPedCad.ListCadPet.Count > 0)
                {
                    imgEditar.Tag = "A";
                    imgCancelar.Tag = "EA";
                }
                else
                {
                    imgEditar.Tag = "D";
                    imgCancelar.Tag = "ED";
                }
                imgAdd.Tag = "A";                
                imgOk.Tag = "D";
                imgAddCommet.Tag = "A";
                imgAddVacina.Tag = "D";
                imgAddBanhoTosa.Tag = "D";
                imgAddCliente.Tag = "D";
                imgAtualizar.Tag = "A";
                imgAddRacaoPref1.Tag = "D";
                imgAddRacaoPref2.Tag = "D";
                imgAddRacaoPref3.Tag = "D";
                imgExcRacaoPref1.Tag = "D";
                imgExcRacaoPref2.Tag = "D";
                imgExcRacaoPref3.Tag = "D";
                // Leaving edit mode resets all mode flags and the vaccine and bath product ids, so
                // the next add starts from "".
                id_prod_banho = 0; id_prod_vacina = 0; id_grupo_vacina = 0; id_grupo_banho_tosa = 0;
                InsertOuEdit = ""; InsertVacina = ""; InsertBanhoTosa = "";
                GridClientePet.IsEnabled = true;
                TipTilCancelar.Text = "Apagar um registro";
                TipDetalheCalcelar.Text = "Clique aqui para apagar este registro.\r\n\r\nObs.: Registros que já foram utilizados não podem ser apagados...";
                Util.TrocaCor(edtNomeVacina, false);
                edtNomeVacina.IsReadOnly = true;
                Util.TrocaCor(cbxDtAplicacao, false);
                cbxDtAplicacao.IsEnabled = false;
                tgVacinaAplic.IsEnabled = false;
                Util.TrocaCor(edtDescServico, false);
                edtDescServico.IsReadOnly = true;
                Util.TrocaCor(cbxDtBanhoTosa, false);
                cbxDtBanhoTosa.IsEnabled = false;
                tgBanhoTosa.IsEnabled = false;
            }

            Util.TrocaCor(edtCliente, HB);
            Util.TrocaCor(edtNomePet, HB);
            Util.TrocaCor(cbxDataNacimento, HB);
            Util.TrocaCor(cbxEspecie, HB);
            Util.TrocaCor(cbxRaca, HB);
            Util.TrocaCor(edtRacaoPref1, HB);
            Util.TrocaCor(edtRacaoPref2, HB);
            Util.TrocaCor(edtRacaoPref3, HB);
            Util.TrocaCor(edtDuracaoRacao, HB);
            Util.TrocaCor(edtDuracaoTosa, HB);
            Util.TrocaCor(edtDuracaoBanho, HB);
            // The three food-preference boxes get only the color change and are not made writable
            // here. Their values are set through the product picker and the delete buttons.
            edtCliente.IsReadOnly = !HB;
            edtNomePet.IsReadOnly = !HB;
            cbxDataNacimento.IsEnabled = HB;
            cbxEspecie.IsReadOnly = !HB;
            cbxRaca.IsReadOnly = !HB;
            edtDuracaoTosa.IsReadOnly = !HB;
            edtDuracaoBanho.IsReadOnly = !HB;
            edtDuracaoRacao.IsReadOnly = !HB;
        }

        /// <summary>
        /// Starts a new pet. InsertOuEdit becomes "I" before Habilitado so the notes tab is hidden.
        /// Habilitado sets imgAddCliente.Tag to "A" before BuscaCliente checks it, so the client
        /// picker opens right away.
        /// </summary>
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            if (imgAdd.Tag.Equals("D"))
                return;

            InsertOuEdit = "I";
            Limpar();
            Habilitado(true);
            // Set after Habilitado, so new notes stay blocked until the pet is saved.
            imgAddCommet.Tag = "D";
            BuscaCliente();
            GridClientePet.IsEnabled = false;
        }

        /// <summary>
        /// Enters edit mode for the selected pet. The vaccine and bath flags also become "E", so OK
        /// also saves the selected vaccine and bath rows.
        /// </summary>
        private void btnEditar_Click(object sender, RoutedEventArgs e)
        {
            if (imgEditar.Tag.Equals("D"))
                return;
            InsertOuEdit = "E";
            imgAddVacina.Tag = "A";
            imgAddBanhoTosa.Tag = "A";
            InsertVacina = "E";
            InsertBanhoTosa = "E";
            Habilitado(true);
        }

        /// <summary>
        /// Saves the form. After Validar it inserts or updates the pet. In edit mode it then saves
        /// the selected vaccine and bath rows. Habilitado(false) returns to browsing only when no
        /// step returned false.
        /// </summary>
        private async void btnOk_Click(object sender, RoutedEventArgs e)
        {
            if (imgOk.Tag.Equals("D"))
                return;

            if (!Validar())
                return;

            if (InsertOuEdit.Equals("I"))
            {
                if (!await Insert())
                    return;
            }
            else if (InsertOuEdit.Equals("E"))
            {
                if (!await Editar())
                    return;
                if (InsertVacina.Equals("E"))
                {
                    // UpdateVacina also returns false when no vaccine row is selected. A failure
                    // stops the save only when a row is selected; a missing row does not block
                    // leaving edit mode.
                    if (!await UpdateVacina())
                    { if (GridVacinas.SelectedIndex > -1) { return; } }
                }
                // The bath row is saved only when one is selected, so an empty bath grid never
                // blocks the save.
                if ((GridBanhoTosa.SelectedItem as ClassPetCronoBanhoTosa) != null)
                {
                    if (InsertBanhoTosa.Equals("E"))
                    {
                        if (!await UpdateBanhoTosa())
                            return;
                    }
                }
            }
            Habilitado(false);
        }

        /// <summary>
        /// Runs the species check and the required-species rule, then copies the species and breed
        /// ids from the combos into the fields that Insert and Editar read.
        /// </summary>
        private bool Validar()
        {
            if (!ValidaEspecie())
                return false;
            if (cbxEspecie.SelectedIndex == -1)
            {
                MessageBox.Show("O Especie é de preenchimento Obrigatório!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                cbxEspecie.IsDropDownOpen = true;
                cbxEspecie.Focus();
                return false;
            }

            // The selected item goes into a one-element list, and the typed foreach casts it to
            // read the id. A null item is skipped by the inner check.
            List<Object> list = new List<Object>();
            list.Add(cbxEspecie.SelectedItem);

            foreach (ClassPetEspecie utr in list)
            {
                if (utr != null)
                {
                    id_especie = utr.id_especie;                    
                }
            }

            // Reset first so that a cleared breed combo leaves 0, which Insert and Editar write as
            // NULL.
            id_raca = 0;
            list = new List<Object>();
            list.Add(cbxRaca.SelectedItem);

            foreach (ClassPetRaca utr in list)
            {
                if (utr != null)
                {
                    id_raca = utr.id_raca;
                }
            }
            return true;

        }

        /// <summary>
        /// Inserts the pet and adds a matching row to the cached list. The method has no await, so
        /// it runs to the end on the UI thread before the Task it returns completes. Any exception
        /// returns false. Aux.MessagemErrosPostgres is given the text first, and only when it
        /// returns false is the error emailed and shown.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> Insert()
        {
            try
            {
                using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
                {
                    Conex1.Open();
                    string INSERT = "insert into pet_cadastro (id_clifor, nome_pet, data_nascto, id_especie, id_raca, id_prod_opcao1, id_prod_opcao2, id_prod_opcao3, duracao_racao, foto_pet, tosa_dias, banho_dias) values (@id_clifor, @nome_pet, @data_nascto, @id_especie, @id_raca, @id_prod_opcao1, @id_prod_opcao2, @id_prod_opcao3, @duracao_racao, @foto_pet, @tosa_dias, @banho_dias ) returning id_pet ";
                    using (NpgsqlCommand pgCom = new NpgsqlCommand(@INSERT, Conex1))
                    {
                        pgCom.Parameters.AddWithValue("id_clifor", id_clifor);
                        pgCom.Parameters.AddWithValue("nome_pet", edtNomePet.Text.Trim());
                        // A blank birth date is stored as NULL. The cached row gets
                        // default(DateTime) instead, which Editar later treats as no date.
                        if (cbxDataNacimento.SelectedDate != null)
                            pgCom.Parameters.AddWithValue("data_nascto", cbxDataNacimento.SelectedDate);
                        else
                            pgCom.Parameters.AddWithValue("data_nascto", DBNull.Value);
                        pgCom.Parameters.AddWithValue("id_especie", id_especie);
                        if (id_raca > 0)
                            pgCom.Parameters.AddWithValue("id_raca", id_raca);
                        else
                            pgCom.Parameters.AddWithValue("id_raca", DBNull.Value);

                        if (id_prod_opcao1 > 0)
                            pgCom.Parameters.AddWithValue("id_prod_opcao1", id_prod_opcao1);
                        else
                            pgCom.Parameters.AddWithValue("id_prod_opcao1", DBNull.Value);

                        if (id_prod_opcao2 > 0)
                            pgCom.Parameters.AddWithValue("id_prod_opcao2", id_prod_opcao2);
                        else
                            pgCom.Parameters.AddWithValue("id_prod_opcao2", DBNull.Value);

                        if (id_prod_opcao3 > 0)
                            pgCom.Parameters.AddWithValue("id_prod_opcao3", id_prod_opcao3);
                        else
                            pgCom.Parameters.AddWithValue("id_prod_opcao3", DBNull.Value);

                        // The three day counts go through Aux.StringToInt. The KeyDown handlers
                        // already allow only digit keys in these boxes.
                        pgCom.Parameters.AddWithValue("duracao_racao", Aux.StringToInt(edtDuracaoRacao.Text));
                        if (!string.IsNullOrEmpty(CaminhoFoto))
                            pgCom.Parameters.AddWithValue("foto_pet", CaminhoFoto);
                        else
                            pgCom.Parameters.AddWithValue("foto_pet", DBNull.Value);
                        pgCom.Parameters.AddWithValue("tosa_dias", Aux.StringToInt(edtDuracaoTosa.Text));
                        pgCom.Parameters.AddWithValue("banho_dias", Aux.StringToInt(edtDuracaoBanho.Text));
                        // The new id_pet is returned by the insert itself. It is
                        // used for the cached row, the grid selection and the pet's photo file
                        // name.
                        int id_pet = Convert.ToInt32(pgCom.ExecuteScalar());
                        // The cached row takes its display texts from the controls. The breed text
                        // is "" unless a breed is selected, so the grid does not show stale combo
                        // text.
                        sPedCad.ListCadPet.Add(new ClassPetListCad(id_pet, id_clifor, edtCliente.Text,
                            edtNomePet.Text, cbxDataNacimento.SelectedDate == null ? default(DateTime) : cbxDataNacimento.SelectedDate.Value, id_especie, cbxEspecie.Text,
                            id_raca, cbxRaca.SelectedIndex > -1 ? cbxRaca.Text : "", id_prod_opcao1, edtRacaoPref1.Text, id_prod_opcao2, edtRacaoPref2.Text, 
                            id_prod_opcao3, edtRacaoPref3.Text, Aux.StringToInt(edtDuracaoRacao.Text), nome_foto, Aux.StringToInt(edtDuracaoTosa.Text), Aux.StringToInt(edtDuracaoBanho.Text)));

                        GridClientePet.Items.Refresh();

                        // Selecting the new row raises GridClientePet_SelectionChanged, so
                        // Restaurar reloads the form and the child lists from the row just cached.
                        foreach (var dr in GridClientePet.ItemsSource)
                        {
                            ClassPetListCad cli = dr as ClassPetListCad;
                            if (cli.id_pet == id_pet)
                            {
                                GridClientePet.SelectedItem = dr;
                                GridClientePet.ScrollIntoView(dr);
                                GridClientePet.Focus();
                            }
                        }

                        return true;

                    }
                }
            }
            catch (Exception ex)
            {
                // Both branches return false. The branch only decides whether the error is also
                // emailed and shown in full.
                if(!Aux.MessagemErrosPostgres(ex.ToString()))
                {
                    e_email.EnviaErro("PetCadastroGeral - Insert()", ex.ToString());
                    MessageBox.Show(ex.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }

                return false;
            }
            
        }

        /// <summary>
        /// Updates the pet held by the selected grid row and changes that cached row to match. The
        /// grid is disabled during edit, so the selection is the pet that was loaded.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> Editar()
        {
            ClassPetListCad itemPet = GridClientePet.SelectedItem as ClassPetListCad;
            if (itemPet == null)
                return false;

            try
            {
                using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
                {
                    Conex1.Open();
                    string UPDATE = "update pet_cadastro set id_clifor = @id_clifor, nome_pet = @nome_pet, data_nascto = @data_nascto, id_especie = @id_especie, id_raca = @id_raca, id_prod_opcao1 = @id_prod_opcao1, id_prod_opcao2 = @id_prod_opcao2, id_prod_opcao3 = @id_prod_opcao3, duracao_racao = @duracao_racao, foto_pet = @foto_pet, tosa_dias = @tosa_dias,banho_dias = @banho_dias where id_pet = @id_pet;";
                    using (NpgsqlCommand pgCom = new NpgsqlCommand(@UPDATE, Conex1))
                    {
                        pgCom.Parameters.AddWithValue("id_pet", itemPet.id_pet);
                        pgCom.Parameters.AddWithValue("id_clifor", id_clifor);
                        pgCom.Parameters.AddWithValue("nome_pet", edtNomePet.Text.Trim());
                        // A date equal to Aux.ConverterParaData("01/01/0001") is also sent as
                        // NULL. Rows cached without a birth date hold default(DateTime), and
                        // Restaurar puts that value into the picker, so without this check an
                        // untouched empty date would be written as year 1.
                        if (cbxDataNacimento.SelectedDate == null || cbxDataNacimento.SelectedDate.Value == Aux.ConverterParaData("01/01/0001"))
                            pgCom.Parameters.AddWithValue("data_nascto", DBNull.Value);
                        else
                            pgCom.Parameters.AddWithValue("data_nascto", cbxDataNacimento.SelectedDate);
                        pgCom.Parameters.AddWithValue("id_especie", id_especie);
                        if (id_raca > 0)
                            pgCom.Parameters.AddWithValue("id_raca", id_raca);
                        else
                            pgCom.Parameters.AddWithValue("id_raca", DBNull.Value);

                        if (id_prod_opcao1 > 0)
                            pgCom.Parameters.AddWithValue("id_prod_opcao1", id_prod_opcao1);
                        else
                            pgCom.Parameters.AddWithValue("id_prod_opcao1", DBNull.Value);

                        if (id_prod_opcao2 > 0)
                            pgCom.Parameters.AddWithValue("id_prod_opcao2", id_prod_opcao2);
                        else
                            pgCom.Parameters.AddWithValue("id_prod_opcao2", DBNull.Value);

                        if (id_prod_opcao3 > 0)
                            pgCom.Parameters.AddWithValue("id_prod_opcao3", id_prod_opcao3);
                        else
                            pgCom.Parameters.AddWithValue("id_prod_opcao3", DBNull.Value);

                        pgCom.Parameters.AddWithValue("duracao_racao", Aux.StringToInt(edtDuracaoRacao.Text));
                        if (!string.IsNullOrEmpty(CaminhoFoto))
                            pgCom.Parameters.AddWithValue("foto_pet", CaminhoFoto);
                        else
                            pgCom.Parameters.AddWithValue("foto_pet", DBNull.Value);
                        pgCom.Parameters.AddWithValue("tosa_dias", Aux.StringToInt(edtDuracaoTosa.Text));
                        pgCom.Parameters.AddWithValue("banho_dias", Aux.StringToInt(edtDuracaoBanho.Text));
                        pgCom.ExecuteNonQuery();

                        // Every cached row with this id_pet is updated, so the grid shows the edit
                        // without reloading from the database.
                        foreach (ClassPetListCad det in sPedCad.ListCadPet.Where(x => x.id_pet == itemPet.id_pet))
                        {
                            det.id_clifor = id_clifor;
                            det.razaosocial = edtCliente.Text;
                            det.nome_pet = edtNomePet.Text;
                            det.data_nascto = cbxDataNacimento.SelectedDate.HasValue ? cbxDataNacimento.SelectedDate.Value : default(DateTime);
                            det.id_especie = id_especie;
                            det.especie = cbxEspecie.Text;
                            det.id_raca = id_raca;
                            det.raca = cbxRaca.SelectedIndex > -1 ? cbxRaca.Text : "";
                            det.id_prod_opcao1 = id_prod_opcao1;
                            det.desc_prod_opcao1 = edtRacaoPref1.Text;
                            det.id_prod_opcao2 = id_prod_opcao2;
                            det.desc_prod_opcao2 = edtRacaoPref2.Text;
                            det.id_prod_opcao3 = id_prod_opcao3;
                            det.desc_prod_opcao3 = edtRacaoPref3.Text;
                            det.duracao_racao = Aux.StringToInt(edtDuracaoRacao.Text);
                            det.foto_pet = nome_foto;
                            det.tosa_dias = Aux.StringToInt(edtDuracaoTosa.Text);
                            det.banho_dias = Aux.StringToInt(edtDuracaoBanho.Text);
                        }

                        GridClientePet.Items.Refresh();

                        return true;

                    }
                }
            }
            catch (Exception ex)
            {
                if (!Aux.MessagemErrosPostgres(ex.ToString()))
                {
                    e_email.EnviaErro("PetCadastroGeral - Editar()", ex.ToString());
                    MessageBox.Show(ex.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }

                return false;
            }

        }

        /// <summary>
        /// One button with two roles, chosen by imgCancelar.Tag: "EA" deletes the selected pet,
        /// "CA" cancels the current insert or edit, and "ED" does nothing.
        /// </summary>
        private void btnCancelarExcluir_Click(object sender, RoutedEventArgs e)
        {
            if (imgCancelar.Tag.Equals("ED"))
                return;
            if (imgCancelar.Tag.Equals("EA"))
            {
                Excluir();
            }
            else if (imgCancelar.Tag.Equals("CA"))
            {
                // With no selected pet the form is cleared. Otherwise the first row is selected
                // and reloaded, so cancelling moves to the top of the list and not to the row that
                // was being edited.
                ClassPetListCad petList = GridClientePet.SelectedItem as ClassPetListCad;
                if (petList == null)
                {
                    GridClientePet.SelectedIndex = -1;
                    Limpar();
                }
                else
                {
                    petList = GridClientePet.SelectedItem as ClassPetListCad;
                    if (petList != null)
                    {
                        GridClientePet.SelectedIndex = 0;
                        Restaurar();
                    }
                }

                // The notes tab is shown again because an insert hid it.
                abaObservacao.Visibility = System.Windows.Visibility.Visible;
                GridClientePet.IsEnabled = true;
                Habilitado(false);
                id_prod_banho = 0; id_prod_vacina = 0; id_grupo_vacina = 0; id_grupo_banho_tosa = 0;
            }
        }

        /// <summary>
        /// Only the pet configuration is reloaded; the pet list and form stay as they are.
        /// </summary>
        private async void btnAtualizar_Click(object sender, RoutedEventArgs e)
        {
            await sPetConfig.BuscaConfigPet(SharedVariables.apps.StrConn);
        }

        private void mnExcluir_Click(object sender, RoutedEventArgs e)
        {
            Excluir();
        }

        /// <summary>
        /// Deletes the selected pet after confirmation. It does nothing while imgAdd.Tag is "D",
        /// that is, during insert or edit.
        /// </summary>
        private async void Excluir()
        {
            if (imgAdd.Tag.Equals("D"))
                return;

            ClassPetListCad clifor = GridClientePet.SelectedItem as ClassPetListCad;
            if (clifor != null)
            {
                MessageBoxResult result = MessageBox.Show("Deseja excluir esse Pet? \r\n" + this.edtNomePet.Text, "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
                switch (result)
                {
                    case MessageBoxResult.Yes:
                        break;
                    case MessageBoxResult.No:
                        return;
                }

                // Rows that point to the pet are deleted first: notifications, vaccine schedule,
                // bath schedule, then notes. Only the result of the final pet_cadastro delete
                // decides whether the file and the cached row are removed.
                await Update.ExcSql(SharedVariables.apps.StrConn, "delete from pet_reg_notific where id_pet ='" + clifor.id_pet.ToString() + "'");
                await Update.ExcSql(SharedVariables.apps.StrConn, "delete from pet_crono_vacina where id_pet ='" + clifor.id_pet.ToString() + "'");
                await Update.ExcSql(SharedVariables.apps.StrConn, "delete from pet_crono_banho_tosa where id_pet ='" + clifor.id_pet.ToString() + "'");
                await Update.ExcSql(SharedVariables.apps.StrConn, "delete from pet_observacoes where id_pet='" + clifor.id_pet.ToString() + "';");
                bool Resultado = await Update.ExcSql(SharedVariables.apps.StrConn, "delete from pet_cadastro where id_pet ='" + clifor.id_pet.ToString() + "'");

                // The photo file is named by id_pet, so it is deleted together with the record. If
                // the delete failed, the file and the cached row stay.
                if (Resultado)
                {
                    string _Path = SharedVariables.apps.CaminhoFotoPet + @"\" + clifor.id_pet.ToString() + ".jpg";
                    if (File.Exists(_Path))
                        File.Delete(_Path);

                    sPedCad.ListCadPet.Remove(clifor);
                }
            }

            // Runs whether or not a pet was deleted: it moves to the first row, or clears the form
            // and disables edit when the list is empty.
            if (sPedCad.ListCadPet.Count > 0)
            {
                GridClientePet.SelectedIndex = 0;
                Restaurar();
            }
            else
            {
                Limpar();
                imgEditar.Tag = "D";
            }
        }

        private void GridClientePet_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            if (GridClientePet.SelectedIndex == -1)
                gridMenuPet.Visibility = System.Windows.Visibility.Hidden;
            else
                gridMenuPet.Visibility = System.Windows.Visibility.Visible;
        }

        private void GridClientePet_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            mouse.PreviewMouseWheel(GridClientePet, e);
        }

        private void GridClientePet_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ClassPetListCad petList = GridClientePet.SelectedItem as ClassPetListCad;
            if (petList == null)
                return;
            Restaurar();
        }

        /// <summary>
        /// Shows the pet's stored photo, or the placeholder when GetByteArrayFoto returns null.
        /// </summary>
        private void CarregaFoto(int id_pet)
        {
            // The background thread only posts a delegate to the dispatcher. The file read and the
            // decode run on the UI thread at Normal priority, after the current handler has
            // returned.
            new System.Threading.Thread(() =>
            {
                Thread.CurrentThread.IsBackground = true;

                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                {
                    LoaderImage2.Visibility = System.Windows.Visibility.Visible;

                    // The path has the same form as in every other photo method: CaminhoFotoPet, a
                    // backslash, the id_pet and ".jpg".
                    byte[] b = auxFoto.GetByteArrayFoto(SharedVariables.apps.CaminhoFotoPet + @"\" + id_pet.ToString() + ".jpg");
                    if (b != null)
                    {
                        myFotoPet.Source = auxFoto.DecodificarFoto(b);
                    }
                    else
                        myFotoPet.Source = new BitmapImage(new Uri("/Icons;component/ImagensComum/semfoto.png", UriKind.RelativeOrAbsolute));

                    LoaderImage2.Visibility = System.Windows.Visibility.Hidden;
                }));
            }).Start();
        }

        /// <summary>
        /// Fills the form from the selected cached row, starts the photo load, selects species and
        /// breed by id, then awaits the vaccine, bath and note lists for that pet. It is async
        /// void, so callers continue while those lists load.
        /// </summary>
        private async void Restaurar()
        {
            ClassPetListCad petList = GridClientePet.SelectedItem as ClassPetListCad;
            if (petList == null)
                return;

            // Also restores id_clifor and the three product option ids, which Editar writes back.
            // Without them an edit would clear the pet's client and food preferences.
            CarregaFoto(petList.id_pet);
            id_clifor = petList.id_clifor;
            edtCliente.Text = petList.razaosocial;
            edtNomePet.Text = petList.nome_pet;
            cbxDataNacimento.SelectedDate = petList.data_nascto;
            edtRacaoPref1.Text = petList.desc_prod_opcao1;
            edtRacaoPref2.Text = petList.desc_prod_opcao2;
            edtRacaoPref3.Text = petList.desc_prod_opcao3;
            edtDuracaoRacao.Text = petList.duracao_racao.ToString();
            edtDuracaoTosa.Text = petList.tosa_dias.ToString();
            edtDuracaoBanho.Text = petList.banho_dias.ToString();
            id_prod_opcao1 = petList.id_prod_opcao1;
            id_prod_opcao2 = petList.id_prod_opcao2;
            id_prod_opcao3 = petList.id_prod_opcao3;

            // A linear search by id. It stops at the first null entry. Selecting the species
            // raises cbxEspecie_SelectionChanged, which starts a breed reload and clears the breed
            // combo before the breed search below.
            if (sEspecie.ListEspeciePet != null)
            {
                foreach (ClassPetEspecie espe in sEspecie.ListEspeciePet)
                {
                    if (espe == null)
                        break;

                    if (espe.id_especie == petList.id_especie)
                    {
                        id_especie = espe.id_especie;
                        cbxEspecie.SelectedItem = espe;
                        break;
                    }
                }
            }
            // The breed search walks sRaca.ListRacaPet as it is at this moment. The reload started
            // by the species change is not awaited.
            if (sEspecie.ListEspeciePet != null)
            {
                foreach (ClassPetRaca raca in sRaca.ListRacaPet)
                {
                    if (raca == null)
                        break;

                    if (raca.id_raca == petList.id_raca)
                    {
                        id_raca = raca.id_raca;
                        cbxRaca.SelectedItem = raca;
                        break;
                    }
                }
            }
            // A row is loaded, so edit, delete and add-note are available.
            imgEditar.Tag = "A";
            imgCancelar.Tag = "EA";
            imgAddCommet.Tag = "A";

            // Each call replaces the list inside its helper and returns it as the grid source.
            // Later inserts and deletes edit these lists in place.
            GridVacinas.ItemsSource = await sCronoVac.BuscaCronoVacina(SharedVariables.apps.StrConn, petList.id_pet);
            GridBanhoTosa.ItemsSource = await sCronoBanhoTosa.BuscaCronoBanhoTosa(SharedVariables.apps.StrConn, petList.id_pet);
            myListObservacao.ItemsSource = await petObs.BuscaObsPet(SharedVariables.apps.StrConn, petList.id_pet);

            // The vaccine and bath editors are emptied because no child row is selected yet after
            // the lists change.
            edtNomeVacina.Text = "";
            cbxDtAplicacao.SelectedDate = null;
            tgVacinaAplic.trocaStatus(false);
            txtVacinaAplic.Text = "Não";

            edtDescServico.Text = "";
            cbxDtBanhoTosa.SelectedDate = null;
            tgBanhoTosa.trocaStatus(false);
            txtBanhoTosaAplic.Text = "Não";
        }

        /// <summary>
        /// Opens the product table as a modal picker. When it returns true, the first product in
        /// app.Produto gives its description to food option box 1, 2 or 3 and its id is returned.
        /// If the dialog is cancelled or no product is selected, 0 is returned.
        /// </summary>
        private int BuscaProduto(int Opcao)
        {
            
            Tabela_Produto windows = new Tabela_Produto() { Owner = this.Owner };
            windows.Width = 900;
            windows.Height = 400;
            windows.btnAjuda.Visibility = System.Windows.Visibility.Hidden;
            windows.btnOk.Visibility = System.Windows.Visibility.Visible;
            windows.ResizeMode = ResizeMode.NoResize;
            if (windows.ShowDialog() == true)
            {
                // The loop returns on its first item, so only one product is used even if several
                // are selected.
                foreach (classProduto pr in app.Produto)
                {
                    if (Opcao == 1)
                        edtRacaoPref1.Text = pr.descricao;
                    else if (Opcao == 2)
                        edtRacaoPref2.Text = pr.descricao;
                    else if (Opcao == 3)
                        edtRacaoPref3.Text = pr.descricao;

                    return pr.id_prod;
                }
            }
            return 0;
        }

        /// <summary>
        /// The return value is always assigned, so cancelling the picker sets the option id to 0
        /// while the box keeps its old description. The next save then writes NULL for that option.
        /// </summary>
        private void btnAddRacaoPref1_Click(object sender, RoutedEventArgs e)
        {
            id_prod_opcao1 = BuscaProduto(1);
        }

        private void btnAddRacaoPref2_Click(object sender, RoutedEventArgs e)
        {
            id_prod_opcao2 = BuscaProduto(2);
        }

        private void btnAddRacaoPref3_Click(object sender, RoutedEventArgs e)
        {
            id_prod_opcao3 = BuscaProduto(3);
        }

        /// <summary>
        /// Enter or Tab moves focus along name, birth date, species, breed and the first food
        /// option.
        /// </summary>
        private void edtNomePet_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Tab)
                cbxDataNacimento.Focus();
        }

        private void cbxDtInicial_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Tab)
                cbxEspecie.Focus();
        }

        private void cbxEspecie_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Tab)
                cbxRaca.Focus();
        }

        private void cbxRaca_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Tab)
                edtRacaoPref1.Focus();
        }

        /// <summary>
        /// Only the number row and numpad digits get through. Every other key, including Backspace,
        /// Delete, arrows and Tab, is marked handled and blocked. The bath and grooming handlers
        /// below use the same rule.
        /// </summary>
        private void edtDuracaoRacao_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)
                e.Handled = false;
            else if (e.Key >= Key.D0 && e.Key <= Key.D9)
                e.Handled = false;
            else e.Handled = true;

        }

        private void edtDuracaoBanho_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)
                e.Handled = false;
            else if (e.Key >= Key.D0 && e.Key <= Key.D9)
                e.Handled = false;
            else e.Handled = true;
        }

        private void edtDuracaoTosa_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)
                e.Handled = false;
            else if (e.Key >= Key.D0 && e.Key <= Key.D9)
                e.Handled = false;
            else e.Handled = true;
        }

        /// <summary>
        /// Opens the client search and copies the chosen client's id and name into the form. It
        /// does nothing while imgAddCliente.Tag is "D" or when app.Clifor is null after the dialog.
        /// </summary>
        private void BuscaCliente()
        {
            if (imgAddCliente.Tag.Equals("D"))
                return;
            BuscaClifor windows = new BuscaClifor() { Owner = this.Owner };
            windows.ParametroInicial("C", "", false);

            if (windows.ShowDialog() == true)
            {
                if (app.Clifor == null)
                    return;

                // If several clients come back, the last one in the collection is kept.
                foreach (classListClifor item in app.Clifor)
                {
                    this.id_clifor = item.id_clifor;
                    this.edtCliente.Text = item.razaosocial;
                }
            }
        }

        private void tgVacinaAplic_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.txtVacinaAplic.Text = this.tgVacinaAplic.Toggled1 ? "Sim" : "Não";
        }

        private void btnAddCliente_Click(object sender, RoutedEventArgs e)
        {
            BuscaCliente();
        }

        private void cbxDtAplicacao_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Adds a vaccine row for the selected pet. A pending edit of the selected vaccine is saved
        /// first, then a vaccine product is picked and inserted. While a bath row is in "I" state
        /// the add is refused, so only one child editor is pending at a time.
        /// </summary>
        private async void btnAddVacina_Click(object sender, RoutedEventArgs e)
        {
            if (imgAddVacina.Tag.Equals("D"))
                return;

            if (InsertBanhoTosa.Equals("I"))
            {
                MessageBox.Show("O Banho/Tosa não foi salvo!", "SSL - Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // In "E" state the selected vaccine is saved first. On success the flag moves to "I"
            // and falls into the insert branch. On failure it stays "E", the insert is skipped,
            // and only the editor reset at the end runs.
            if (InsertVacina.Equals("E"))
            {
                if (await UpdateVacina())
                    InsertVacina = "I";                
            }

            // The vaccine product group comes from the pet configuration. With several
            // configuration rows the last one wins; with none the group stays 0.
            int id_grupo = 0;
            foreach (ClassPetConfig pet in sPetConfig.ListConfigPet)
                id_grupo = pet.id_grupo_vacina;

            if (InsertVacina.Equals("") || InsertVacina.Equals("I"))
            {
                // The required-date check applies only in "I" state. There the date had to be
                // present for UpdateVacina to succeed just before, so after a successful update it
                // passes.
                if (InsertVacina.Equals("I") && cbxDtAplicacao.SelectedDate == null)
                {
                    MessageBox.Show("A Data de aplicação da vacina é de preenchimento obrigatório!", "SSL - Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                    myTab.SelectedIndex = 1;
                    cbxDtAplicacao.IsDropDownOpen = true;
                    return;
                }    

                // The picker is limited to id_grupo. The last product returned gives the name,
                // product id and group for the new row.
                BuscaProduto windows = new BuscaProduto(id_grupo) { Owner = this.Owner };
                if (windows.ShowDialog() == true)
                {
                    foreach (classProduto pr in app.Produto)
                    {
                        edtNomeVacina.Text = pr.descricao;
                        id_prod_vacina = pr.id_prod;
                        id_grupo_vacina = pr.id_grupo;
                    }
                    // On success the flag goes back to "E". GravaInsertVacina selects the new row,
                    // and its selection handler fills the editor before the reset below clears the
                    // date and the toggle.
                    if (await GravaInsertVacina())
                        InsertVacina = "E";
                }
            }

            // Runs on every path that gets past the early returns. The editor is cleared and
            // unlocked so a date and applied state can be entered for the row just added.
            cbxDtAplicacao.SelectedDate = null;
            tgVacinaAplic.trocaStatus(false);
            txtVacinaAplic.Text = "Não";
            Util.TrocaCor(edtNomeVacina, true);
            edtNomeVacina.IsReadOnly = false;
            Util.TrocaCor(cbxDtAplicacao, true);
            cbxDtAplicacao.IsEnabled = true;
            tgVacinaAplic.IsEnabled = true;
        }

        private void edtNomeVacina_LostFocus(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Writes the vaccine editor back to the selected vaccine row. It works only in pet edit
        /// mode with the vaccine flag not "I". With no selected row it sets the flag to "" and
        /// returns false, which btnOk_Click treats as nothing to save.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> UpdateVacina()
        {
            if (!InsertOuEdit.Equals("E") || InsertVacina.Equals("I"))
                return false;

            ClassPetCronoVacina vacina = GridVacinas.SelectedItem as ClassPetCronoVacina;
            if (vacina == null)
            {
                InsertVacina = "";
                return false;
            }

            // The application date is required for an update but not for an insert.
            if (cbxDtAplicacao.SelectedDate == null)
            {
                MessageBox.Show("A Data de aplicação da vacina é de preenchimento obrigatório!", "SSL - Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                myTab.SelectedIndex = 1;
                cbxDtAplicacao.IsDropDownOpen = true;
                return false;
            }

            try
            {
                using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
                {
                    Conex1.Open();
                    string UPDATE = "update pet_crono_vacina set desc_vacina = @desc_vacina, data_aplicacao = @data_aplicacao, aplicada = @aplicada " +
                                    " where id_crono_vacina = @id_crono_vacina;";
                    using (NpgsqlCommand pgCom = new NpgsqlCommand(@UPDATE, Conex1))
                    {
                        pgCom.Parameters.AddWithValue("id_crono_vacina", vacina.id_crono_vacina);
                        pgCom.Parameters.AddWithValue("desc_vacina", this.edtNomeVacina.Text.Trim());
                        pgCom.Parameters.AddWithValue("data_aplicacao", cbxDtAplicacao.SelectedDate);
                        pgCom.Parameters.AddWithValue("aplicada", this.tgVacinaAplic.Toggled1);
                        pgCom.ExecuteNonQuery();

                        // The cached row is updated with the same trimmed name, date and toggle
                        // that were written, so the grid agrees with the database.
                        foreach (ClassPetCronoVacina det in sCronoVac.ListCronoVacina.Where(x => x.id_crono_vacina == vacina.id_crono_vacina))
                        {
                            det.desc_vacina = this.edtNomeVacina.Text.Trim();
                            det.data_aplicacao = cbxDtAplicacao.SelectedDate.Value;
                            det.aplicada = this.tgVacinaAplic.Toggled1;
                        }
                        GridVacinas.Items.Refresh();
                        return true;

                    }
                }
            }
            catch (Exception ex)
            {
                // Errors that Aux.MessagemErrosPostgres reports as handled also end up at the
                // final return false.
                if (!Aux.MessagemErrosPostgres(ex.ToString()))
                {
                    e_email.EnviaErro("PetCadastroGeral - UpdateVacina()", ex.ToString());
                    MessageBox.Show(ex.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Inserts a schedule row for the selected pet using the picked vaccine product.
        /// data_aplicacao is not in the column list, so the date is left to the database. The
        /// cached row uses the picker's date, or default(DateTime) when none is set.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> GravaInsertVacina()
        {
            ClassPetListCad itemPet = GridClientePet.SelectedItem as ClassPetListCad;
            if (itemPet == null)
                return false;

            try
            {
                using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
                {
                    Conex1.Open();
                    string UPDATE = "insert into pet_crono_vacina (id_prod, desc_vacina, aplicada, id_pet) values (@id_prod, @desc_vacina, @aplicada, @id_pet);";
                    using (NpgsqlCommand pgCom = new NpgsqlCommand(@UPDATE, Conex1))
                    {
                        pgCom.Parameters.AddWithValue("id_pet", itemPet.id_pet);
                        pgCom.Parameters.AddWithValue("id_prod", id_prod_vacina);
                        pgCom.Parameters.AddWithValue("desc_vacina", this.edtNomeVacina.Text.Trim());
                        pgCom.Parameters.AddWithValue("aplicada", this.tgVacinaAplic.Toggled1);
                        pgCom.ExecuteNonQuery();

                        // The new id is taken from BuscaMaxId after the insert and used as this
                        // row's id in the cache and for selecting the new row below.
                        int id_crono_vacina = sCronoVac.BuscaMaxId(SharedVariables.apps.StrConn);
                        sCronoVac.ListCronoVacina.Add(new ClassPetCronoVacina(id_crono_vacina, id_prod_vacina, itemPet.id_pet,
                            edtNomeVacina.Text.Trim(), cbxDtAplicacao.SelectedDate == null ? default(DateTime) : cbxDtAplicacao.SelectedDate.Value, 
                            this.tgVacinaAplic.Toggled1, false));

                        GridVacinas.Items.Refresh();

                        // Selecting the new row raises GridVacinas_SelectionChanged, which copies
                        // its values into the editor.
                        foreach (var dr in GridVacinas.ItemsSource)
                        {
                            ClassPetCronoVacina proj = dr as ClassPetCronoVacina;
                            if (proj.id_crono_vacina == id_crono_vacina)
                            {
                                GridVacinas.SelectedItem = dr;
                                GridVacinas.ScrollIntoView(dr);
                                GridVacinas.Focus();
                            }
                        }

                        return true;

                    }
                }
            }
            catch (Exception ex)
            {
                if (!Aux.MessagemErrosPostgres(ex.ToString()))
                {
                    e_email.EnviaErro("PetCadastroGeral - GravaInsertVacina()", ex.ToString());
                    MessageBox.Show(ex.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Deletes the selected vaccine schedule row after confirmation. The editor is cleared only
        /// when the delete succeeded.
        /// </summary>
        private async void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            ClassPetCronoVacina vacina = GridVacinas.SelectedItem as ClassPetCronoVacina;
            if (vacina == null)
                return;

            MessageBoxResult result = MessageBox.Show("Deseja excluir esse Vacina? \r\n" + vacina.desc_vacina, "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
            switch (result)
            {
                case MessageBoxResult.Yes:
                    break;
                case MessageBoxResult.No:
                    return;
            }



            bool Resultado = await Update.ExcSql(SharedVariables.apps.StrConn, "delete from pet_crono_vacina where id_crono_vacina ='" + vacina.id_crono_vacina.ToString() + "'");
            if (Resultado)
            {
                sCronoVac.ListCronoVacina.Remove(vacina);
                edtNomeVacina.Text = "";
                cbxDtAplicacao.SelectedDate = null;
                tgVacinaAplic.trocaStatus(false);
                txtVacinaAplic.Text = "Não";
            }
        }

        private void GridVacinas_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            mouse.PreviewMouseWheel(GridVacinas, e);
        }

        /// <summary>
        /// Copies the selected vaccine row into the editor. In pet edit mode it also unlocks the
        /// editor, so a row picked after entering edit mode can be changed.
        /// </summary>
        private void GridVacinas_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ClassPetCronoVacina vacina = GridVacinas.SelectedItem as ClassPetCronoVacina;
            if (vacina == null)
                return;

            if (this.InsertOuEdit.Equals("E") && sCronoVac.ListCronoVacina.Count > 0)
            {
                Util.TrocaCor(edtNomeVacina, true);
                edtNomeVacina.IsReadOnly = false;
                Util.TrocaCor(cbxDtAplicacao, true);
                cbxDtAplicacao.IsEnabled = true;
                tgVacinaAplic.IsEnabled = true;
            }

            edtNomeVacina.Text = vacina.desc_vacina;
            // A stored date shown as "01/01/0001" is displayed as an empty picker. The comparison
            // is on ToShortDateString text, so it depends on the current culture's date pattern.
            if (vacina.data_aplicacao.ToShortDateString().Equals("01/01/0001"))
                cbxDtAplicacao.SelectedDate = null;
            else
                cbxDtAplicacao.SelectedDate = vacina.data_aplicacao;            
            tgVacinaAplic.trocaStatus(vacina.aplicada);
            txtVacinaAplic.Text = vacina.aplicada ? "Sim" : "Não";
        }

        private void GridVacinas_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            if (GridVacinas.SelectedIndex == -1)
                gridMenuVacina.Visibility = System.Windows.Visibility.Hidden;
            else
                gridMenuVacina.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Adds the selected vaccine's product to a sales note for the pet's client. On success it
        /// clears the pending vaccine notification, marks the row as launched and applied with
        /// today's date, and shows that in the editor.
        /// </summary>
        private async void mnVacinaLancarPDV_Click(object sender, RoutedEventArgs e)
        {
            var d = GridClientePet.SelectedItem;
            ClassPetListCad itemPet = d as ClassPetListCad;
            if (itemPet == null) return;

            d = GridVacinas.SelectedItem;
            ClassPetCronoVacina item = d as ClassPetCronoVacina;
            if (item == null) return;

            if (await CriarUmaNovaNota(item.id_prod, item.lancado_venda))
            {
                await Update.ExcSql(SharedVariables.apps.StrConn, "update pet_reg_notific set dt_not_vacina = null, flg_not_vacina='S' where id_clifor ='" + itemPet.id_clifor.ToString() + "' and id_pet='" + item.id_pet.ToString() + "';");
                // Slashes in the short date become dots before the date goes into the SQL text, so
                // a pattern like dd/MM/yyyy is sent as dd.MM.yyyy.
                string Hoje = DateTime.Now.Date.ToShortDateString().Replace("/", ".");
                // 'T' is written for the two boolean columns. The cached item gets the same
                // values, so no reload is needed.
                await Update.ExcSql(SharedVariables.apps.StrConn, "update pet_crono_vacina set lancado_venda='T', aplicada='T', data_aplicacao='" + Hoje + "' where id_crono_vacina='" + item.id_crono_vacina.ToString() + "';");
                item.lancado_venda = true;
                item.aplicada = true;
                item.data_aplicacao = DateTime.Now.Date;
                tgVacinaAplic.trocaStatus(true);
                txtVacinaAplic.Text = "SIM";
                cbxDtAplicacao.SelectedDate = DateTime.Now.Date;
                GridVacinas.Items.Refresh();
            }            
        }

        /// <summary>
        /// The bath and grooming version of btnAddVacina_Click. It refuses to start while a vaccine
        /// insert is pending, saves a pending edit, then picks a service product and inserts a row.
        /// </summary>
        private async void btnAddBanhoTosa_Click(object sender, RoutedEventArgs e)
        {
            if (imgAddBanhoTosa.Tag.Equals("D"))
                return;

            if (InsertVacina.Equals("I"))
            {
                MessageBox.Show("A Vacina não foi salvo!", "SSL - Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // A successful save of the selected row moves the flag to "I" and leads into the
            // insert. A failed save leaves "E" and goes to the else branch, which clears the
            // editor.
            if (InsertBanhoTosa.Equals("E"))
            {
                if (await UpdateBanhoTosa())
                    InsertBanhoTosa = "I";
            }

            if (InsertBanhoTosa.Equals("") || InsertBanhoTosa.Equals("I"))
            {
                if (InsertBanhoTosa.Equals("I") && this.cbxDtBanhoTosa.SelectedDate == null)
                {
                    MessageBox.Show("A Data do Banho ou Tosa é de preenchimento obrigatório!", "SSL - Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                    myTab.SelectedIndex = 2;
                    cbxDtBanhoTosa.IsDropDownOpen = true;
                    return;
                }

                // The product table is limited to services by ApenasServisos. Unlike the vaccine
                // picker, no configuration group filter is used.
                Tabela_Produto windows = new Tabela_Produto() { Owner = this.Owner };
                windows.ApenasServisos();
                windows.btnOk.Visibility = System.Windows.Visibility.Visible;
                windows.ResizeMode = ResizeMode.NoResize;
                if (windows.ShowDialog() == true)
                {
                    // The date dropdown is opened for each returned product. The last product sets
                    // the description, product id and group.
                    foreach (classProduto pr in app.Produto)
                    {
                        edtDescServico.Text = pr.descricao;
                        id_prod_banho = pr.id_prod;
                        id_grupo_banho_tosa = pr.id_grupo;
                        this.cbxDtBanhoTosa.IsDropDownOpen = true;
                    }

                    // On success the flag returns to "E". The new row is selected, and its
                    // selection handler fills the editor.
                    if (await GravaInsertBanhoTosa())
                        InsertBanhoTosa = "E";
                }
            }
            else
            {
                edtDescServico.Text = "";
                cbxDtBanhoTosa.SelectedDate = null;
                tgBanhoTosa.trocaStatus(false);
                txtBanhoTosaAplic.Text = "Não";
            }
            
            Util.TrocaCor(edtDescServico, true);
            edtDescServico.IsReadOnly = false;
            Util.TrocaCor(cbxDtBanhoTosa, true);
            cbxDtBanhoTosa.IsEnabled = true;
            tgBanhoTosa.IsEnabled = true;
        }

        /// <summary>
        /// Writes the bath editor back to the selected bath row. The preconditions match
        /// UpdateVacina: pet edit mode, flag not "I", a selected row (otherwise the flag is reset
        /// to ""), and a service date.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> UpdateBanhoTosa()
        {

            if (!InsertOuEdit.Equals("E") || InsertBanhoTosa.Equals("I"))
                return false;

            ClassPetCronoBanhoTosa banhoTosa = GridBanhoTosa.SelectedItem as ClassPetCronoBanhoTosa;
            if (banhoTosa == null)
            {
                InsertBanhoTosa = "";
                return false;
            }
            

            if (cbxDtBanhoTosa.SelectedDate == null)
            {
                MessageBox.Show("A Data do Banho ou Tosa é de preenchimento obrigatório!", "SSL - Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                cbxDtBanhoTosa.IsDropDownOpen = true;
                myTab.SelectedIndex = 2;
                return false;
            }

            // Opening the connection, the execute and the cache update are inside the try.
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
            {
                string UPDATE = "update pet_crono_banho_tosa set desc_servico = @desc_servico, data_servico = @data_servico, servi_realizado = @servi_realizado where id_banho_tosa = @id_banho_tosa;";
                using (NpgsqlCommand pgCom = new NpgsqlCommand(@UPDATE, Conex1))
                {
                    pgCom.Parameters.AddWithValue("id_banho_tosa", banhoTosa.id_banho_tosa);
                    pgCom.Parameters.AddWithValue("desc_servico", this.edtDescServico.Text.Trim());
                    pgCom.Parameters.AddWithValue("data_servico", cbxDtBanhoTosa.SelectedDate);
                    pgCom.Parameters.AddWithValue("servi_realizado", this.tgBanhoTosa.Toggled1);
                    try
                    {
                        Conex1.Open();
                        pgCom.ExecuteNonQuery();

                        // Cached rows with the same id get the values just written.
                        foreach (ClassPetCronoBanhoTosa det in sCronoBanhoTosa.ListCronoBanhoTosa.Where(x => x.id_banho_tosa == banhoTosa.id_banho_tosa))
                        {
                            det.desc_servico = this.edtDescServico.Text.Trim();
                            det.data_servico = cbxDtBanhoTosa.SelectedDate.Value;
                            det.servi_realizado = this.tgBanhoTosa.Toggled1;
                        }
                        GridBanhoTosa.Items.Refresh();
                        return true;

                    }
                    catch (Exception ex)
                    {
                        if (!Aux.MessagemErrosPostgres(ex.ToString()))
                        {
                            e_email.EnviaErro("PetCadastroGeral - UpdateBanhoTosa()", ex.ToString());
                            MessageBox.Show(ex.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Error);
                            return false;
                        }
                    }
                }
            }
            return false;
        }

        private void GridBanhoTosa_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            if (GridBanhoTosa.SelectedIndex == -1)
                gridMenuBanhoTosa.Visibility = System.Windows.Visibility.Hidden;
            else
                gridMenuBanhoTosa.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Scrolls the sender by the wheel delta. A notch of +120 at offset 300 moves to 180.
        /// Marking the event handled keeps inner controls from scrolling as well.
        /// </summary>
        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            var scrollviewer = (ScrollViewer)sender;
            scrollviewer.ScrollToVerticalOffset(scrollviewer.VerticalOffset - e.Delta);
            e.Handled = true;
        }

        /// <summary>
        /// Each delete button for a food option works only while its image Tag is not "D", that is,
        /// only during insert or edit.
        /// </summary>
        private void btnExcRacaoPref1_Click(object sender, RoutedEventArgs e)
        {
            if (this.imgExcRacaoPref1.Tag.Equals("D"))
                return;
            ExcluirOpcaoRacao1();
        }

        private void btnExcRacaoPref2_Click(object sender, RoutedEventArgs e)
        {
            if (this.imgExcRacaoPref2.Tag.Equals("D"))
                return;
            ExcluirOpcaoRacao2();
        }

        private void btnExcRacaoPref3_Click(object sender, RoutedEventArgs e)
        {
            if (this.imgExcRacaoPref3.Tag.Equals("D"))
                return;
            ExcluirOpcaoRacao3();
        }

        /// <summary>
        /// The Delete key in a food option box does the same as its delete button. It is gated by
        /// the same Tag.
        /// </summary>
        private void edtRacaoPref1_KeyDown(object sender, KeyEventArgs e)
        {
            if (imgExcRacaoPref1.Tag.Equals("D"))
                return;
            if (e.Key == Key.Delete)
                ExcluirOpcaoRacao1();
        }

        private void edtRacaoPref2_KeyDown(object sender, KeyEventArgs e)
        {
            if (imgExcRacaoPref2.Tag.Equals("D"))
                return;
            if (e.Key == Key.Delete)
                ExcluirOpcaoRacao2();
        }

        private void edtRacaoPref3_KeyDown(object sender, KeyEventArgs e)
        {
            if (imgExcRacaoPref3.Tag.Equals("D"))
                return;
            if (e.Key == Key.Delete)
                ExcluirOpcaoRacao3();
        }

        /// <summary>
        /// Clears food option 1 in the database at once, outside the OK flow, after confirmation.
        /// It needs a selected pet; while inserting, that is the previously selected row.
        /// </summary>
        private async void ExcluirOpcaoRacao1()
        {
            ClassPetListCad petList = GridClientePet.SelectedItem as ClassPetListCad;
            if (petList == null)
                return;

            MessageBoxResult result = MessageBox.Show("Deseja excluir esse Porduto?", "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
            switch (result)
            {
                case MessageBoxResult.Yes:
                    break;
                case MessageBoxResult.No:
                    return;
            }

         
            // On success the field, the form id and the cached row are all cleared, so a later
            // Editar does not write the old id back.
            bool Resultado = await Update.ExcSql(SharedVariables.apps.StrConn, "update pet_cadastro set id_prod_opcao1=null where id_pet ='" + petList.id_pet.ToString() + "'");
            if (Resultado)
            {
                this.edtRacaoPref1.Text = "";
                this.id_prod_opcao1 = 0;
                petList.desc_prod_opcao1 = "";
                petList.id_prod_opcao1 = 0;
                GridClientePet.Items.Refresh();
            }
        }

        private async void ExcluirOpcaoRacao2()
        {
            ClassPetListCad petList = GridClientePet.SelectedItem as ClassPetListCad;
            if (petList == null)
                return;

            MessageBoxResult result = MessageBox.Show("Deseja excluir esse Porduto?", "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
            switch (result)
            {
                case MessageBoxResult.Yes:
                    break;
                case MessageBoxResult.No:
                    return;
            }

          
            bool Resultado = await Update.ExcSql(SharedVariables.apps.StrConn, "update pet_cadastro set id_prod_opcao2=null where id_pet ='" + petList.id_pet.ToString() + "'");
            if (Resultado)
            {
                this.edtRacaoPref2.Text = "";
                this.id_prod_opcao2 = 0;
                petList.desc_prod_opcao2 = "";
                petList.id_prod_opcao2 = 0;
                GridClientePet.Items.Refresh();
            }
        }

        private async void ExcluirOpcaoRacao3()
        {
            ClassPetListCad petList = GridClientePet.SelectedItem as ClassPetListCad;
            if (petList == null)
                return;

            MessageBoxResult result = MessageBox.Show("Deseja excluir esse Porduto?", "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
            switch (result)
            {
                case MessageBoxResult.Yes:
                    break;
                case MessageBoxResult.No:
                    return;
            }

            bool Resultado = await Update.ExcSql(SharedVariables.apps.StrConn, "update pet_cadastro set id_prod_opcao3=null where id_pet ='" + petList.id_pet.ToString() + "'");
            if (Resultado)
            {
                this.edtRacaoPref3.Text = "";                
                this.id_prod_opcao3 = 0;
                petList.desc_prod_opcao3 = "";
                petList.id_prod_opcao3 = 0;
                GridClientePet.Items.Refresh();
            }
        }

        /// <summary>
        /// Inserts a bath or grooming row for the selected pet with the picked service product and
        /// its group id. data_servico is not in the column list. The cached row takes the picker's
        /// date, or default(DateTime) when none is set.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> GravaInsertBanhoTosa()
        {
            ClassPetListCad item = GridClientePet.SelectedItem as ClassPetListCad;
            if (item == null) return false;

            // Only the execute and what follows are inside the try.
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
            {
                Conex1.Open();
                string UPDATE = "insert into pet_crono_banho_tosa (id_prod, desc_servico, servi_realizado, id_pet, id_grupo) values (@id_prod, @desc_servico, @servi_realizado, @id_pet, @id_grupo);";

                using (NpgsqlCommand pgCom = new NpgsqlCommand(@UPDATE, Conex1))
                {
                    pgCom.Parameters.AddWithValue("id_prod", id_prod_banho);
                    pgCom.Parameters.AddWithValue("id_pet", item.id_pet);
                    pgCom.Parameters.AddWithValue("desc_servico", this.edtDescServico.Text.Trim());
                    pgCom.Parameters.AddWithValue("servi_realizado", this.tgBanhoTosa.Toggled1);
                    pgCom.Parameters.AddWithValue("id_grupo", id_grupo_banho_tosa);
                    try
                    {

                        pgCom.ExecuteNonQuery();

                        // As with vaccines, the id of the new row is taken from BuscaMaxId right
                        // after the insert.
                        int id_banho_tosa = sCronoBanhoTosa.BuscaMaxId(SharedVariables.apps.StrConn);
                        sCronoBanhoTosa.ListCronoBanhoTosa.Add(new ClassPetCronoBanhoTosa(id_banho_tosa, id_prod_banho, id_grupo_banho_tosa, item.id_pet,
                            edtDescServico.Text.Trim(), cbxDtBanhoTosa.SelectedDate == null ? default(DateTime) : cbxDtBanhoTosa.SelectedDate.Value, tgBanhoTosa.Toggled1, false));

                        GridBanhoTosa.Items.Refresh();

                        // Selecting the new row raises GridBanhoTosa_SelectionChanged, which fills
                        // the editor.
                        foreach (var dr in GridBanhoTosa.ItemsSource)
                        {
                            ClassPetCronoBanhoTosa proj = dr as ClassPetCronoBanhoTosa;
                            if (proj.id_banho_tosa == id_banho_tosa)
                            {
                                GridBanhoTosa.SelectedItem = dr;
                                GridBanhoTosa.ScrollIntoView(dr);
                                GridBanhoTosa.Focus();
                            }
                        }

                        return true;
                    }
                    catch (Exception ex)
                    {
                        if (!Aux.MessagemErrosPostgres(ex.ToString()))
                        {
                            e_email.EnviaErro("PetCadastroGeral - GravaInsertBanhoTosa()", ex.ToString());
                            MessageBox.Show(ex.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Error);
                            return false;
                        }
                    }
                }
            }
            return false;
        }

        private void edtDescServiço_LostFocus(object sender, RoutedEventArgs e)
        {

        }

        private void tgBanhoTosa_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.txtBanhoTosaAplic.Text = this.tgBanhoTosa.Toggled1 ? "Sim" : "Não";
        }

        private void cbxDtBanhoTosa_LostFocus(object sender, RoutedEventArgs e)
        {

        }

        private void GridBanhoTosa_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            mouse.PreviewMouseWheel(GridBanhoTosa, e);
        }

        /// <summary>
        /// Deletes the selected bath or grooming row after confirmation. The cached row and the
        /// editor are cleared only when the delete succeeded.
        /// </summary>
        private async void mnExluirBanhoTosa_Click(object sender, RoutedEventArgs e)
        {
            ClassPetCronoBanhoTosa banhoTosa = GridBanhoTosa.SelectedItem as ClassPetCronoBanhoTosa;
            if (banhoTosa == null)
                return;

            MessageBoxResult result = MessageBox.Show("Deseja excluir esse Banho/Tosa? \r\n" + banhoTosa.desc_servico, "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
            switch (result)
            {
                case MessageBoxResult.Yes:
                    break;
                case MessageBoxResult.No:
                    return;
            }

            bool Resultado = await Update.ExcSql(SharedVariables.apps.StrConn, "delete from pet_crono_banho_tosa where id_banho_tosa ='" + banhoTosa.id_banho_tosa.ToString() + "'");
            if (Resultado)
            {
                sCronoBanhoTosa.ListCronoBanhoTosa.Remove(banhoTosa);
                edtDescServico.Text = "";
                cbxDtBanhoTosa.SelectedDate = null;
                tgBanhoTosa.trocaStatus(false);
                txtBanhoTosaAplic.Text = "Não";                
            }
        }

        /// <summary>
        /// Copies the selected bath row into the editor and unlocks it in pet edit mode, in the
        /// same way as GridVacinas_SelectionChanged.
        /// </summary>
        private void GridBanhoTosa_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ClassPetCronoBanhoTosa banhoTosa = GridBanhoTosa.SelectedItem as ClassPetCronoBanhoTosa;
            if (banhoTosa == null)
                return;

            if (this.InsertOuEdit.Equals("E") && sCronoBanhoTosa.ListCronoBanhoTosa.Count > 0)
            {
                Util.TrocaCor(edtDescServico, true);
                edtDescServico.IsReadOnly = false;
                Util.TrocaCor(cbxDtBanhoTosa, true);
                cbxDtBanhoTosa.IsEnabled = true;
                tgBanhoTosa.IsEnabled = true;
            }

            edtDescServico.Text = banhoTosa.desc_servico;
            // The same text comparison against "01/01/0001" as for vaccines, so a stored default
            // date is shown as empty.
            if (banhoTosa.data_servico.ToShortDateString().Equals("01/01/0001"))
                cbxDtBanhoTosa.SelectedDate = null;
            else
                cbxDtBanhoTosa.SelectedDate = banhoTosa.data_servico;
            tgBanhoTosa.trocaStatus(banhoTosa.servi_realizado);                       
            txtBanhoTosaAplic.Text = banhoTosa.servi_realizado ? "Sim" : "Não";
        }

        /// <summary>
        /// Adds the selected bath or grooming service to a sales note. On success the row is marked
        /// launched and done with today's date, and the matching notification date is cleared.
        /// </summary>
        private async void mnBanhoTosaLancarPDV_Click(object sender, RoutedEventArgs e)
        {
            var d = GridClientePet.SelectedItem;
            ClassPetListCad itemPet = d as ClassPetListCad;
            if (itemPet == null) return;

            d = GridBanhoTosa.SelectedItem;
            ClassPetCronoBanhoTosa item = d as ClassPetCronoBanhoTosa;
            if (item == null) return;

            if (await CriarUmaNovaNota(item.id_prod, item.lancado_venda))
            {
                // Each configuration row is checked. The item's group decides whether the bath
                // notification or the grooming notification date is cleared; a group matching
                // neither clears nothing.
                foreach (ClassPetConfig lvar in sPetConfig.ListConfigPet)
                {
                    if (item.id_grupo == lvar.id_grupo_banho)
                        await Update.ExcSql(SharedVariables.apps.StrConn, "update pet_reg_notific set dt_not_banho = null where id_clifor ='" + itemPet.id_clifor.ToString() + "' and id_pet='" + item.id_pet.ToString() + "';");
                    else if (item.id_grupo == lvar.id_grupo_tosa)
                        await Update.ExcSql(SharedVariables.apps.StrConn, "update pet_reg_notific set dt_not_tosa = null where id_clifor ='" + itemPet.id_clifor.ToString() + "' and id_pet='" + item.id_pet.ToString() + "';");
                }
                // Today's date is written with dots instead of slashes, as in the vaccine version.
                string Hoje = DateTime.Now.Date.ToShortDateString().Replace("/", ".");
                await Update.ExcSql(SharedVariables.apps.StrConn, "update pet_crono_banho_tosa set lancado_venda='T', servi_realizado='T', data_servico='" + Hoje + "' where id_banho_tosa='" + item.id_banho_tosa.ToString() + "';");
                item.lancado_venda = true;
                item.servi_realizado = true;
                item.data_servico = DateTime.Now.Date;
                tgBanhoTosa.trocaStatus(true);
                txtBanhoTosaAplic.Text = "SIM";
                cbxDtBanhoTosa.SelectedDate = DateTime.Now.Date;
                GridBanhoTosa.Items.Refresh();
            }
        }
        /// <summary>
        /// Adds one product to an open sales note for the selected pet's client and recalculates
        /// its totals. It returns false if the user declines a second launch, if no note id can be
        /// found or created, or if no pet is selected.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> CriarUmaNovaNota(int id_prod, bool JaFoiLancado)
        {
            ClassPetListCad item = GridClientePet.SelectedItem as ClassPetListCad;
            if (item == null) return false;

            int id_nfe = 0;

            // JaFoiLancado comes from the row's lancado_venda flag, so a repeat launch needs a
            // Yes.
            if (JaFoiLancado)
            {
                MessageBoxResult result = MessageBox.Show("Esse produto e/ou serviço já foi lançado no Frente de Caixa. Deseja lançar novamente?", "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
                switch (result)
                {
                    case MessageBoxResult.Yes:
                        break;
                    case MessageBoxResult.No:
                        return false;
                }
            }

            //busca os id das notas abertas do cliente em questão
            await nfe.ListaEscolhaNFe(SharedVariables.apps.StrConn, item.id_clifor, "NFe");
            // With no open note for the client, a new header is created with model 65, and the id
            // it returns is used.
            if (nfe.ListEscolhaNFe.Count == 0)
            {
                NFe.NFeInsertTelaOrcamento Insert = new NFe.NFeInsertTelaOrcamento();
                id_nfe = await Insert.AddCabecalho(SharedVariables.apps.StrConn,
                    65, // Nfce
                    item.id_clifor,
                    "9",
                    "",
                    "1",
                    0,
                    "");
            }
            else
            {
                // With several open notes, the last one in the list is used.
                foreach (CabNFeEscolha cab in nfe.ListEscolhaNFe)
                {
                    id_nfe = cab.id;
                }
            }

            // A returned id of 0 means no note could be created, so nothing is added.
            if (id_nfe == 0)
            {
                return false;
            }
                

            // When a note was just created the list is still empty, so this loop does nothing and
            // the new id stays.
            foreach (CabNFeEscolha cab in nfe.ListEscolhaNFe)
                id_nfe = cab.id;

            AddProdNFe add_prod = new AddProdNFe();
            // The product is loaded by id ("ID" mode). Its sale price and promotional values are
            // passed to AddProd for each returned row.
            ObservableCollection<classProduto> produto = await sProduto.ListaProduto(SharedVariables.apps.StrConn, id_prod.ToString(), "ID", 0, false);
            foreach (classProduto vProd in produto)
                await add_prod.AddProd(SharedVariables.apps.StrConn, id_nfe, "S", 1, "0", produto, item.id_clifor, 
                    65, false, 1, vProd.valor_venda, vProd.vlr_desc_promo, SharedVariables.apps.id_user, 0, vProd.prc_desc_promo, "", 0);

            // Totals are recalculated after the items are added, so the note's totals include the
            // new line.
            CalculaTotaisNFe rTotais = new CalculaTotaisNFe();
            rTotais.SelectsTotaisNFe(SharedVariables.apps.StrConn, id_nfe);

            MessageBox.Show("Esse Produtos/Serviço foi adicionado no Frente de Caixa!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);            
            
            return true;
        }

        /// <summary>
        /// The note to delete comes from the DataContext of the clicked button, which is the list
        /// item in the row template, not the list's selection.
        /// </summary>
        private async void btnExcluirObs_Click(object sender, RoutedEventArgs e)
        {
            Button bt = (Button)sender;
            var x = bt.DataContext;
            ClassPetListObservacao item = x as ClassPetListObservacao;

            if (item == null)
            {
                MessageBox.Show("Selecione um item para poder excluir!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            MessageBoxResult result = MessageBox.Show("Deseja realmente excluir essa observação?", "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
            switch (result)
            {
                case MessageBoxResult.Yes:
                    break;
                case MessageBoxResult.No:
                    return;
            }

            try
            {
                // The cached note and the list display are changed only when the delete reports
                // success.
                if (await Update.ExcSql(SharedVariables.apps.StrConn, "delete from pet_observacoes where id='" + item.id.ToString() + "';"))
                {
                    petObs.ListObservacaoPet.Remove(item);
                    this.myListObservacao.Items.Refresh();
                }
            }
            catch (Exception erro)
            {
                MessageBox.Show(erro.ToString());
            }
        }

        /// <summary>
        /// Loads the clicked note into the note editor and sets edit mode. id_comentario tells
        /// btnOKComent_Click which row to update.
        /// </summary>
        private void btnEditarObs_Click(object sender, RoutedEventArgs e)
        {
            Button bt = (Button)sender;
            var x = bt.DataContext;
            ClassPetListObservacao item = x as ClassPetListObservacao;
            if (item == null)
            {
                MessageBox.Show("Selecione um item para poder editar!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            this.id_comentario = item.id;
            InserOrEditComent = "E";
            this.edtConsulta.Text = item.consulta;
            this.edtQueixaPrinc.Text = item.queixa_cli;
            this.edtExames.Text = item.exame_clinico;
            this.edtTratamento.Text = item.tratamento;
            this.gridCometario.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Opens an empty note editor in insert mode. Unlike btnAddComment_Click, it neither resets
        /// id_comentario nor blocks during a pet insert.
        /// </summary>
        private void btnAddObs_Click(object sender, RoutedEventArgs e)
        {
            InserOrEditComent = "I";
            this.edtConsulta.Text = "";
            this.edtQueixaPrinc.Text = "";
            this.edtExames.Text = "";
            this.edtTratamento.Text = "";
            this.gridCometario.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Starts a new note from the toolbar. It is blocked while the pet is being inserted, since
        /// a note needs a saved id_pet, and it switches to tab 3, where the note list is.
        /// </summary>
        private void btnAddComment_Click(object sender, RoutedEventArgs e)
        {
            if (InsertOuEdit.Equals("I"))
                return;

            this.id_comentario = 0;
            InserOrEditComent = "I";
            this.edtConsulta.Text = "";
            this.edtQueixaPrinc.Text = "";
            this.edtExames.Text = "";
            this.edtTratamento.Text = "";
            this.myTab.SelectedIndex = 3;
            this.gridCometario.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Saves the note editor for the selected pet: an insert in "I" mode, an update in "E"
        /// mode. A Consulta text is required.
        /// </summary>
        private async void btnOKComent_Click(object sender, RoutedEventArgs e)
        {
            ClassPetListCad item = GridClientePet.SelectedItem as ClassPetListCad;
            if (item == null)
                return;

            if (this.edtConsulta.Text.Trim().Equals(""))
            {
                MessageBox.Show("O campo Consulta/Observação é preenchimento Obrigatório!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                this.edtConsulta.Focus();
                return;
            }


            if (InserOrEditComent.Equals("I"))
            {
                using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
                {
                    string UPDATE = "insert into pet_observacoes (id_pet, data, consulta, queixa_cli, exame_clinico, tratamento, id_user) values " +
                                    "(@id_pet, @data, @consulta, @queixa_cli, @exame_clinico, @tratamento, @id_user);";

                    using (NpgsqlCommand pgCom = new NpgsqlCommand(@UPDATE, Conex1))
                    {
                        pgCom.Parameters.AddWithValue("id_pet", item.id_pet);
                        // The note is stamped with today's date and the current user id. The
                        // cached copy shows the user's name instead.
                        pgCom.Parameters.AddWithValue("data", DateTime.Now.Date);
                        pgCom.Parameters.AddWithValue("consulta", this.edtConsulta.Text.Trim());
                        pgCom.Parameters.AddWithValue("queixa_cli", this.edtQueixaPrinc.Text.Trim());
                        pgCom.Parameters.AddWithValue("exame_clinico", this.edtExames.Text.Trim());
                        pgCom.Parameters.AddWithValue("tratamento", this.edtTratamento.Text.Trim());
                        pgCom.Parameters.AddWithValue("id_user", SharedVariables.apps.id_user);
                        try
                        {
                            Conex1.Open();

                            pgCom.ExecuteNonQuery();

                            // The new note's id comes from BuscaMaxId after the insert. It is used
                            // in the cached row and to select the new note below.
                            this.id_comentario = petObs.BuscaMaxId(SharedVariables.apps.StrConn);
                            petObs.ListObservacaoPet.Add(new ClassPetListObservacao(id_comentario, item.id_pet, DateTime.Now.Date, this.edtConsulta.Text.Trim(), this.edtQueixaPrinc.Text.Trim(), this.edtExames.Text.Trim(), this.edtTratamento.Text.Trim(), SharedVariables.apps.NomeUser));

                            GridVacinas.Items.Refresh();

                            foreach (var dr in this.myListObservacao.ItemsSource)
                            {
                                ClassPetListObservacao observ = dr as ClassPetListObservacao;
                                if (observ.id == id_comentario)
                                {
                                    this.myListObservacao.SelectedItem = dr;
                                    this.myListObservacao.ScrollIntoView(dr);
                                    this.myListObservacao.Focus();
                                }
                            }

                        }
                        catch (Exception ex)
                        {
                            if (!Aux.MessagemErrosPostgres(ex.ToString()))
                            {
                                e_email.EnviaErro("PetCadastroGeral - btnOKComent_Click()", ex.ToString());
                                MessageBox.Show(ex.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Error);
                            }
                        }

                    }
                }
            }
            else if (InserOrEditComent.Equals("E"))
            {
                // Gravou becomes true only after the update finishes, so the cached note changes
                // only when the database write succeeded.
                bool Gravou = false;
                try
                {
                    using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
                    {
                        Conex1.Open();
                        string UPDATE = "update pet_observacoes set consulta = @consulta, queixa_cli = @queixa_cli, exame_clinico = @exame_clinico, tratamento = @tratamento where id = @id;";
                        using (NpgsqlCommand pgCom = new NpgsqlCommand(@UPDATE, Conex1))
                        {
                            pgCom.Parameters.AddWithValue("id", this.id_comentario);
                            pgCom.Parameters.AddWithValue("consulta", this.edtConsulta.Text.Trim());
                            pgCom.Parameters.AddWithValue("queixa_cli", this.edtQueixaPrinc.Text.Trim());
                            pgCom.Parameters.AddWithValue("exame_clinico", this.edtExames.Text.Trim());
                            pgCom.Parameters.AddWithValue("tratamento", this.edtTratamento.Text.Trim());
                            await pgCom.ExecuteNonQueryAsync();
                            Gravou = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        e_email.EnviaErro("PetCadastroGeral - btnOKComent_Click()", ex.ToString());
                        MessageBox.Show(ex.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }

                if (Gravou)
                {
                    foreach (ClassPetListObservacao det in petObs.ListObservacaoPet.Where(x => x.id == id_comentario))
                    {
                        det.consulta = this.edtConsulta.Text.Trim();
                        det.queixa_cli = this.edtQueixaPrinc.Text.Trim();
                        det.exame_clinico = this.edtExames.Text.Trim();
                        det.tratamento = this.edtTratamento.Text.Trim();
                    }
                }
            }

            // This reset runs after both insert and update, including when the write failed, so
            // the editor closes and the typed text is discarded either way.
            this.gridCometario.Visibility = System.Windows.Visibility.Hidden;
            this.myListObservacao.Items.Refresh();
            InserOrEditComent = "";
            this.edtConsulta.Text = "";
            this.edtQueixaPrinc.Text = "";
            this.edtExames.Text = "";
            this.edtTratamento.Text = "";
            id_comentario = 0;
        }

        /// <summary>
        /// Closes the note editor without saving and resets its mode and id.
        /// </summary>
        private void btnCancelComent_Click(object sender, RoutedEventArgs e)
        {
            id_comentario = 0;
            InserOrEditComent = "";
            this.edtConsulta.Text = "";
            this.edtQueixaPrinc.Text = "";
            this.edtExames.Text = "";
            this.edtTratamento.Text = "";
            this.gridCometario.Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// The add-note button shows only on tab index 3, the tab that btnAddComment_Click switches
        /// to.
        /// </summary>
        private void myTab_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            
            if(this.myTab.SelectedIndex == 3)
                this.btnAddComment.Visibility = System.Windows.Visibility.Visible;
            else
                this.btnAddComment.Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// Ctrl+V with an image on the clipboard replaces the selected pet's photo file at once.
        /// This works only while imgOk.Tag is not "D", that is, during insert or edit.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            ClassPetListCad item = GridClientePet.SelectedItem as ClassPetListCad;
            if (item == null)
                return;

            if (this.imgOk.Tag.Equals("D"))
                return;

            if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && e.Key == Key.V)
            {
                // Presence is checked through the WPF clipboard, but the image is read through the
                // Windows Forms clipboard, because the conversion helper takes a
                // System.Drawing.Image.
                if (Clipboard.ContainsImage())
                {
                    System.Drawing.Image posted = System.Windows.Forms.Clipboard.GetImage();
                    ImageSource imgS = auxFoto.ToImageSource(posted, ImageFormat.Png);
                    this.myFotoPet.Source = imgS;
                    // The pasted image is converted to PNG, resized with the arguments 800, 600
                    // and 0, shown, and then saved over the pet's .jpg file.
                    FotoParaSalvar = auxFoto.CreateResizedImage(imgS, 800, 600, 0);
                    this.myFotoPet.Source = FotoParaSalvar;
                    auxFoto.ResizeImageSalveFile(FotoParaSalvar, SharedVariables.apps.CaminhoFotoPet + @"\" + item.id_pet.ToString() + ".jpg", 800, 600, true);

                }
            }
        }

        /// <summary>
        /// Only the first dropped file path is used. AddArquivo checks its mode and extension.
        /// </summary>
        private void foto_Drop(object sender, DragEventArgs e)
        {
            // The cast assumes the drop carries file names.
            string[] MyString = (string[])e.Data.GetData(DataFormats.FileDrop);
            AddArquivo(MyString[0]);
        }

        /// <summary>
        /// Chooses an image file and passes it to AddArquivo. Photos are refused during an insert
        /// because the file is named by id_pet, which does not exist yet.
        /// </summary>
        private void btnAddFoto_Click(object sender, RoutedEventArgs e)
        {
            if (this.InsertOuEdit.Equals("I"))
            {
                MessageBox.Show("Coloque a foto do Pet após salvar o seu cadastro.", "SSL - Obrigatório", MessageBoxButton.OK, MessageBoxImage.Stop);
                return;
            }

            ClassPetListCad petList = this.GridClientePet.SelectedItem as ClassPetListCad;
            if (petList == null)
            {
                MessageBox.Show("Selecione um Pet na tabela para salvar a foto", "SSL - Obrigatório", MessageBoxButton.OK, MessageBoxImage.Stop);
                return;
            }

            try
            {
                // Create OpenFileDialog 
                Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();

                // Set filter for file extension and default file extension 
                dlg.Filter = "Image Files(*.JPG;)|*.JPG;|All files (*.*)|*.*";

                // Display OpenFileDialog by calling ShowDialog method 
                Nullable<bool> result = dlg.ShowDialog();

                if (result == true)
                {
                    string filename = dlg.FileName;
                    AddArquivo(filename);

                }
            }
            catch (Exception ex)
            {
                // An access error is recognised by searching the exception text. Only that case
                // gets a message; any other error is emailed without being shown.
                if (ex.ToString().Contains("System.UnauthorizedAccessException"))
                {
                    MessageBox.Show("O PrinoMex não conseguiu ler e/ou salvar essa imagem. O Acesso foi negado, ou o arquivo esta sendo usado por outro processo!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    e_email.EnviaErro("PetCadastroGeral - btnAddFoto_Click()", ex.ToString());
                }
            }
        }

        /// <summary>
        /// Stores a chosen image as the selected pet's photo: resized with 800 and 600, written to
        /// CaminhoFotoPet\id_pet.jpg, then read back from that file to display it. The same
        /// insert-mode and selection checks as btnAddFoto_Click apply, because a drop reaches this
        /// method directly.
        /// </summary>
        private void AddArquivo(string files)
        {
            if (this.InsertOuEdit.Equals("I"))
            {
                MessageBox.Show("Coloque a foto do Pet após salvar o seu cadastro.", "SSL - Obrigatório", MessageBoxButton.OK, MessageBoxImage.Stop);
                return;
            }

            ClassPetListCad petList = this.GridClientePet.SelectedItem as ClassPetListCad;
            if (petList == null)
            {
                MessageBox.Show("Selecione um Pet na tabela para salvar a foto", "SSL - Obrigatório", MessageBoxButton.OK, MessageBoxImage.Stop);
                return;
            }

            CaminhoOrigFoto = files;
            FileExt = System.IO.Path.GetExtension(files);
            // The extension is compared after removing the dot and upper-casing it. "photo.Jpeg"
            // gives "JPEG" and is accepted; "photo.png" gives "PNG" and is refused.
            FileExt = FileExt.Replace(".", "").ToUpper();
            if (!FileExt.Equals("JPG") && !FileExt.Equals("JPEG"))
            {
                MessageBox.Show("Este arquivo não é um arquivo de imagem válido. Ex. jpg, jpeg", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            auxFoto.ResizeImageSalveFile(CaminhoOrigFoto, SharedVariables.apps.CaminhoFotoPet + @"\" + petList.id_pet.ToString() + ".jpg", 800, 600, true);

            // Reading the saved file back shows what was actually stored.
            byte[] b = auxFoto.GetByteArrayFoto(SharedVariables.apps.CaminhoFotoPet + @"\" + petList.id_pet.ToString() + ".jpg");
            myFotoPet.Source = auxFoto.DecodificarFoto(b);
        }

        /// <summary>
        /// The photo action buttons show only while the pointer is over the photo area.
        /// </summary>
        private void GridFoto_MouseEnter(object sender, MouseEventArgs e)
        {
            btnActionFoto.Visibility = System.Windows.Visibility.Visible;
        }

        private void GridFoto_MouseLeave(object sender, MouseEventArgs e)
        {
            btnActionFoto.Visibility = System.Windows.Visibility.Hidden;
        }

        private void btnImageAjuda_Click(object sender, RoutedEventArgs e)
        {
            try
            {
            }
            catch (Exception)
            {

            }
        }
    }
}
