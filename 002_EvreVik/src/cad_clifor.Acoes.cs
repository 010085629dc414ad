/*
 * Runs the action buttons of a registration form whose kind is held in TipoDeCadastro. Add and
 * Edit switch the form into editing through the shared Habilit flag and the InsertOuEdite mode,
 * "I" or "E". OK then checks for duplicates on insert and validates the fields in a fixed order,
 * stopping at the first failure. It then saves the main record, the representative-client link and
 * the service data, reloads the grid and reselects the record by CNPJ/CPF. The cancel/delete
 * button leaves editing and Atualizar reloads the lists; the image Tag values act as state markers
 * that the handlers read from each other.
 */
using EvreVik.classWebServiceRestFull;
using EvreVik.Custom_Dialog;
using EvreVik.Relatorios;
using EvreVik.Selects;
using EvreVik.ViewModel;
using Microsoft.Data.Sqlite;
using Microsoft.Win32;
using Newtonsoft.Json;
using Npgsql;
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using ViewModel;
using static EvreVik.Selects.SelectsClifor;

namespace EvreVik
{
    /// <summary>
    /// Interação lógica para cad_clifor.xaml
    /// </summary>
    public partial class cad_clifor : System.Windows.Window
    {
        /// <summary>
        /// Runs only on insert. For each registration already holding the typed CNPJ/CPF, it warns
        /// and opens the dialog to add the current registration type to it. It returns true when the
        /// dialog is closed without confirming on a client, supplier or carrier registration (the
        /// types the dialog can add), or when the confirmed dialog leads to the record showing in
        /// the refreshed grid. btnOk_Click then stops without saving.
        /// </summary>
        private async Task<Boolean> VerificaCadastroJaExistente()
        {
            // Edits skip the check and fall to false, so btnOk_Click continues with validation.
            if (InsertOuEdite.Equals("I"))
            {
                SelectsClifor c = new SelectsClifor();
                await c.ListaClifor(SharedVariables.apps.StrConn, "TODOS", "CNPJ-CPF", edtCNPJ.Text.Trim());
                // Each match gets its own warning and dialog, so a CNPJ/CPF held by two records
                // prompts twice unless an earlier pass returns.
                foreach (var x in c.ListClifor)
                {
                    MessageBox.Show("Este cadastro já existe!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    Custom_Dialog.DefinirTipoCadastro window = new Custom_Dialog.DefinirTipoCadastro();
                    window.Owner = this.Owner;
                    // Seeds the dialog with the existing record's id, the current registration
                    // type and that record's client, supplier and carrier flags.
                    window.DefiniValorInicial(x.id_clifor, TipoDeCadastro, x.cad_cliente, x.cad_fornecedor, x.cad_transportador);
                    var dialog = window.ShowDialog();
                    // ShowDialog returns a nullable bool, so only an explicit true counts as
                    // confirmed; false and null take the else branch.
                    if(dialog == true)
                    {
                        // The scan below reads GridClifor.ItemsSource as it stands after PESQUISAR
                        // runs.
                        PESQUISAR();
                        Boolean Achou = false;
                        foreach (classListClifor drv in GridClifor.ItemsSource)
                        {
                            // Compares against the untrimmed field text, while the search above
                            // used the trimmed text, so only an exact string match selects the
                            // row.
                            if (drv.cnpj_cpf.Equals(edtCNPJ.Text))
                            {
                                // Leaves editing with the found row selected and visible;
                                // returning true makes btnOk_Click stop without saving.
                                Habilit = false;
                                Habilitado(false);
                                Achou = true;
                                GridClifor.SelectedItem = drv;
                                GridClifor.ScrollIntoView(drv);
                                GridClifor.Focus();
                                btnBusca.Visibility = System.Windows.Visibility.Hidden;
                                return true;
                            }
                        }
                        // When no row matches, the form is cleared and editing is left, but the
                        // method does not return: it moves on to the next match and ends with
                        // false when none remains.
                        if (!Achou)
                        {
                            LimpaCampos();
                            Habilit = false;
                            Habilitado(false);
                            btnBusca.Visibility = System.Windows.Visibility.Hidden;
                        }
                    }
                    else if (TipoDeCadastro.Equals("C") || TipoDeCadastro.Equals("F") || TipoDeCadastro.Equals("T"))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            HabilitaInsert();
        }
        public void HabilitaInsert()
        {
            // Does nothing while the form is already editing, so a second click cannot wipe fields
            // the user has typed.
            if(!Habilit)
            {
                Habilit = true;
                InsertOuEdite = "I";
                Habilitado(true);
                TipTitulo.Text = "Novo Cadastro";
                TipDetalhe.Text = "Clique aqui para adicionar um novo cadastro.";
                TipTilCancelar.Text = "Cancelar Ação";
                TipDetalheCalcelar.Text = "Cancelar esta ação neste cadastro, as alterações feitas não serão salvas.";               
                // These tags are read as state by the other handlers, and imgCancelar switches
                // between "CA" here and "EA" in btnExcluir_Click.
                imgAdd.Tag = "D";
                imgCancelar.Tag = "CA";
                // Fields are cleared before the defaults below are applied, so the defaults
                // survive.
                LimpaCampos();
                AtivarDesativarBotoes(false);
                btnBusca.Visibility = System.Windows.Visibility.Visible;

                // For RamoAtividade "C", the state combo is preselected with the entry whose sigla
                // equals MeuEstado; the city is filled only when such an entry is found.
                if (SharedVariables.apps.RamoAtividade.Equals("C"))
                {
                    if (s_Estados.ListAuxEstado != null)
                    {
                        foreach (var x in s_Estados.ListAuxEstado)
                        {
                            if (x.sigla.Equals(SharedVariables.apps.MeuEstado))
                            {
                                cbxEstado.SelectedItem = x;
                                if(SharedVariables.apps.TipoVersao.Equals("L") || SharedVariables.apps.RamoAtividade.Equals("C"))
                                {
                                    cbxCidades.Text = SharedVariables.apps.MinhaCidade;
                                }                                                                
                                break;
                            }
                        }
                    }
                    // These are positional indexes into each combo's items, so reordering the
                    // items changes the default chosen.
                    cbxIndICMS.SelectedIndex = 2;
                    cbxIndFinal.SelectedIndex = 1;
                    cbxIndPresenca.SelectedIndex = 1;
                    cbxTipFrete.SelectedIndex = 5;
                }

                // Version "L" applies the same four defaults whatever the RamoAtividade.
                if (SharedVariables.apps.TipoVersao.Equals("L"))
                {
                    cbxIndICMS.SelectedIndex = 2;
                    cbxIndFinal.SelectedIndex = 1;
                    cbxIndPresenca.SelectedIndex = 1;
                    cbxTipFrete.SelectedIndex = 5;
                }

                // On insert, the CPF-generation button is shown only for type "C"; on edit it is
                // shown for every type except "M".
                if (TipoDeCadastro.Equals("C"))
                {
                    btnGeraNovoCPF.Visibility = System.Windows.Visibility.Visible;
                }
            }            
        }
        private void btnEditar_Click(object sender, RoutedEventArgs e)
        {
            // Tag "D" marks Edit as disabled; btnExcluir_Click sets it when the list is empty.
            if (!imgEditar.Tag.Equals("D"))
                HabilitaEdicao();
        }
        public void HabilitaEdicao()
        {
            if(!Habilit)
            {
                // Both modes become "E", so btnOk_Click will call Editar and EditarServico, not
                // the insert paths; unlike insert, no fields are cleared, which keeps the loaded
                // record.
                InsertOuEdite = "E";
                InsertOuEditeServico = "E";
                Habilit = true;
                Habilitado(true);
                imgAddCliente.Tag = "A";

                // With a client-commission row selected, the client name and commission fields are
                // switched on for change and the commission becomes editable; otherwise both
                // fields are blanked.
                classClienteRepresentante c = GridClienteComissao.SelectedItem as classClienteRepresentante;
                if (c != null)
                {
                    Util.TrocaCor(edtNomeCliente, true);
                    Util.TrocaCor(edtComissao, true);
                    edtComissao.IsReadOnly = false;

                }
                else
                {
                    edtNomeCliente.Text = "";
                    edtComissao.Text = "";
                }

                TipTilCancelar.Text = "Cancelar Ação";
                TipDetalheCalcelar.Text = "Cancelar esta ação neste cadastro, as alterações feitas não serão salvas.";
                if(!TipoDeCadastro.Equals("M"))
                    btnGeraNovoCPF.Visibility = System.Windows.Visibility.Visible;
                btnBusca.Visibility = System.Windows.Visibility.Visible;
                imgAdd.Tag = "D";
                imgCancelar.Tag = "CA";
            }
            
        }
        private async void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // The button is ignored unless the form is in the editing state.
            if (!Habilit)
                return;
            // The duplicate check runs before any validation, and true ends the click with nothing
            // saved.
            if (await VerificaCadastroJaExistente())
                return;
            // The authorized-CNPJ entry is saved first when its add image is tagged "O" and the
            // field has text; a failure there aborts the whole save.
            if(imgAddAutorizado.Tag.Equals("O") && !edtCNPJAutorizado.Text.Equals(""))
            {
                if (!await ValidaSalvaAutorizado())
                    return;
            }
            // From here each check shows a message, moves to the offending tab and field and
            // returns, so the first failing rule wins and nothing is written.
            if (TipoDeCadastro.Equals("M") && edtFantasia.Text.Length > 60)
            {
                MessageBox.Show("O Nome Fantasia de sua empresa não pode ter mais que 60 Caracteres!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TabCadastros.SelectedIndex = 0;
                edtFantasia.Focus();
                return;
            }

            if (TipoDeCadastro.Equals("MC") && edtCRC_Contador.Text.Trim().Equals(""))
            {
                MessageBox.Show("O Campo CRC do Contador é de preenchimento Obrigatório!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TabCadastros.SelectedIndex = 0;
                edtCRC_Contador.Focus();
                return;
            }

            // Besides the validator, the all-zero CPF mask is rejected explicitly.
            if (!Aux.ValidaCPF_CNPJ(edtCNPJ.Text.Trim()) || edtCNPJ.Text.Equals("000.000.000-00"))
            {
                MessageBox.Show("O CNPJ/CPF Informado não é válido!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            if (edtCNPJ.Text.Equals(""))
            {
                MessageBox.Show("O Campo CNPJ/CPF é de preenchimento Obrigatório!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                edtCNPJ.Focus();
                return;
            }
            if (edtRazao.Text.Equals(""))
            {
                MessageBox.Show("O Campo \"Razão Social/Nome\" é de preenchimento Obrigatório!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                edtRazao.Focus();
                return;
            }

            // Complemento is capped at 30 characters; 31 characters stops the save here.
            if(edtComp.Text.Length>30)
            {
                MessageBox.Show("A informação do Campo \"Complemento\" está muito grande. O Máximo é de 30 Caracteres", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                edtComp.Focus();
                return;
            }

            // For type "M" in version "L", CRT is forced to the first item, so the empty-CRT check
            // below cannot stop it.
            if (TipoDeCadastro.Equals("M") && SharedVariables.apps.TipoVersao.Equals("L"))
                cbxCRT.SelectedIndex = 0;

            if (TipoDeCadastro.Equals("M"))
            {
                if (cbxCRT.SelectedIndex == -1)
                {
                    MessageBox.Show("O Campo \"Códigos de Regime Tributário\" é de preenchimento Obrigatório!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TabCadastros.SelectedIndex = 1;
                    cbxCRT.IsDropDownOpen = true;
                    cbxCRT.Focus();
                    return;
                }
                // For type "M", filling Inscrição Municipal requires a chosen CNAE; id_cnae of 0
                // means none was picked.
                if (!edtInsMunicipal.Text.Equals("") && id_cnae == 0)
                {
                    MessageBox.Show("O Campo \"Ramo de Atividade (CNAE)\" é de preenchimento obrigatório quando for informado a Inscrição Municipal!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TabCadastros.SelectedIndex = 0;
                    TabAuxiliares.SelectedIndex = 2;
                    edtDescCNAE.Focus();
                    return;
                }
            }

            if (!TipoDeCadastro.Equals("C"))
            {
                // If ICMS is unset, its hidden grid is first made visible so the combo the message
                // points to can be seen.
                if (cbxIndICMS.SelectedIndex == -1 && !GridIndICMS.IsVisible)
                {
                    GridIndICMS.Visibility = System.Windows.Visibility.Visible;
                }

                // Type "E" may be saved with ICMS left empty; every other non-"C" type needs it.
                if (cbxIndICMS.SelectedIndex == -1 && !TipoDeCadastro.Equals("E"))
                {
                    MessageBox.Show("O Campo \"Contribuinte do ICMS\" é de preenchimento Obrigatório!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TabCadastros.SelectedIndex = 1;
                    cbxIndICMS.IsDropDownOpen = true;
                    cbxIndICMS.Focus();
                    return;
                }
            }

            if(TipoDeCadastro.Equals("C"))
            {
                // Type "C" always gets consumer-final index 1 before the check below runs.
                cbxIndFinal.SelectedIndex = 1;
            }
            if(!SharedVariables.apps.TipoVersao.Equals("L"))
            {
                if (cbxIndFinal.SelectedIndex == -1 && TipoDeCadastro.Equals("C"))
                {
                    MessageBox.Show("O Campo \"Consumidor Final\" é de preenchimento Obrigatório!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TabCadastros.SelectedIndex = 1;
                    cbxIndFinal.IsDropDownOpen = true;
                    cbxIndFinal.Focus();
                    return;
                }
            }


            // RamoAtividade "I" requires Bairro and limits the trimmed CEP to 10 characters;
            // "12345-678" (9) passes and an 11-character entry stops the save.
            if (SharedVariables.apps.RamoAtividade.Equals("I"))
            {
                if(edtBairro.Text.Trim().Equals("") && SharedVariables.apps.RamoAtividade.Equals("I"))
                {
                    MessageBox.Show("O Campo Bairro é de preenchimento Obrigatório!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TabCadastros.SelectedIndex = 0;
                    edtBairro.Focus();
                    return;
                }

                if (edtCep.Text.Trim().Length > 10)
                {
                    MessageBox.Show("Confira o CEP informado, O CEP que foi informado contem mais caracteres do que o necessário!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    edtCep.SelectAll();
                    edtCep.Focus();
                    return;
                }
            }
            else
            {
                // For any other RamoAtividade, the state and city are overwritten with the
                // company's own state and city on every save, whatever the user picked.
                foreach (var x in s_Estados.ListAuxEstado.Where(x => x.sigla.Equals(SharedVariables.apps.MeuEstado)))
                {
                    if (x == null)
                    {
                        break;
                    }
                    cbxEstado.SelectedItem = x;
                }
                cbxCidades.Text = SharedVariables.apps.MinhaCidade;
            }

            // For type "R", the commission must be non-zero only when a client row is selected;
            // the closing day and the due day must always be above zero.
            if (TipoDeCadastro.Equals("R"))
            {
                classClienteRepresentante item = GridClienteComissao.SelectedItem as classClienteRepresentante;
                if (item != null)
                {
                    if (AuxTelas.ConverterParaDecimal(edtComissao.Text) == 0)
                    {
                        MessageBox.Show("O Campo Comissão é de preenchimento Obrigatório! Seu valor não pode ser Zero!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        TabCadastros.SelectedIndex = 3;
                        edtComissao.Focus();
                        return;
                    }
                }

                if (edtDiaFecha.Value == 0)
                {
                    MessageBox.Show("O dia de fechamento da comissão é de preenchimento Obrigatório! Seu valor precisa ser maior que zero!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TabCadastros.SelectedIndex = 0;
                    TabAuxiliares.SelectedIndex = 2;
                    edtDiaFecha.Focus();
                    return;
                }

                if (edtDiaVcto.Value == 0)
                {
                    MessageBox.Show("O dia de vencimento da comissão é de preenchimento Obrigatório! Seu valor precisa ser maior que zero!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TabCadastros.SelectedIndex = 0;
                    TabAuxiliares.SelectedIndex = 2;
                    edtDiaVcto.Focus();
                    return;
                }
            }

            // On insert, the main record is written first, and only then the pending
            // representative-client link, because that link is saved with this record's id_clifor.
            if (InsertOuEdite.Equals("I"))
            {
                if (!await Gravar())
                    return;
                if(TipoDeCadastro.Equals("R") && InsertClienteRep.Equals("I"))
                {
                    if (!await GravarClienteRepresentante())
                    {
                        return;
                    }
                }
            }

            else if (InsertOuEdite.Equals("E"))
            {
                if (!await Editar())
                    return;
                if(TipoDeCadastro.Equals("M"))
                {
                    // After editing the "M" record, the running session's myCNPJ takes the new
                    // CNPJ.
                    SharedVariables.apps.myCNPJ = edtCNPJ.Text.Trim();
                }
                // A pending link ("I") is inserted; otherwise the selected link row, if any, has
                // its commission updated.
                if (TipoDeCadastro.Equals("R") && InsertClienteRep.Equals("I"))
                {
                    if (!await GravarClienteRepresentante())
                    {
                        return;
                    }
                }
                else if (TipoDeCadastro.Equals("R"))
                {
                    classClienteRepresentante item = GridClienteComissao.SelectedItem as classClienteRepresentante;
                    if (item != null)
                    {
                        if (!await UpdateClienteRepresentante())
                            return;
                    }
                }
            }

            // Service data is saved after the main record according to its own mode; an empty mode
            // skips it.
            if (InsertOuEditeServico.Equals("I"))
            {
                if (!await InsertServisoCliente())
                    return;
            }
            else if(InsertOuEditeServico.Equals("E"))
            {
                if (!await EditarServico())
                    return;
            }

            // The CNPJ/CPF is kept before the modes are reset and the grid reloaded, so the saved
            // record can be found again.
            string CnpjCpf = edtCNPJ.Text;
            InsertOuEdite = "";
            InsertOuEditeServico = "";
            Habilit = false;
            Habilitado(false);
            // Reloads the grid with the current type and no search filter.
            GridClifor.ItemsSource = await sClifor.ListaClifor(SharedVariables.apps.StrConn, TipoDeCadastro, "SEM_BUSCA", "");
            Restaurar();
            
            try
            {
                // The loop does not break, so with several rows sharing the CNPJ/CPF the last one
                // stays selected; any exception in the scan is only shown.
                foreach (classListClifor drv in GridClifor.ItemsSource)
                {
                    if (drv.cnpj_cpf.Equals(CnpjCpf))
                    {
                        GridClifor.SelectedItem = drv;
                        GridClifor.ScrollIntoView(drv);
                        GridClifor.Focus();
                    }
                }
            }
            catch (Exception ee)
            {
                MessageBox.Show(ee.Message.ToString());
            }
            AtivarDesativarBotoes(true);
            btnBusca.Visibility = System.Windows.Visibility.Hidden;
            btnGeraNovoCPF.Visibility = System.Windows.Visibility.Hidden;
            // DataEm_MDA is set outside these handlers; when true, the user is asked to restart
            // after the save.
            if(DataEm_MDA)
                MessageBox.Show("Seu computador precisa ser reiniciado para que possamos terminar as configurações do sistema! Por favor não utilize o sistema antes de reiniciar seu computador!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        /// <summary>
        /// Returns false when no link row is selected, so btnOk_Click treats that case as a
        /// failure.
        /// </summary>
        private async Task<Boolean> UpdateClienteRepresentante()
        {
            classClienteRepresentante item = GridClienteComissao.SelectedItem as classClienteRepresentante;
            if (item != null)
            {
                if (SharedVariables.apps.VersaoWeb)
                {
                    // The web path sends the commission text with commas turned into dots.
                    if (!await wRep.UpdateClienteRepresentante(item.id, edtComissao.Text.Trim().Replace(",", ".")))
                        return false;
                }
                else
                {
                    // The decimal is rendered with InvariantCulture, so the SQL literal uses a dot
                    // separator whatever the machine's culture.
                    string comissao = AuxTelas.ConverterParaDecimal(edtComissao.Text.Trim().Replace(",", ".")).ToString(CultureInfo.InvariantCulture);
                    if (!await Update.ExcSql(SharedVariables.apps.StrConn, "update cad_comissao_rep set comissao ='" + comissao + "' where id ='" + item.id.ToString() + "';"))
                        return false;
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// Inserts one link for each client in app.Clifor, with this record's id_clifor as the
        /// representative.
        /// </summary>
        private async Task<Boolean> GravarClienteRepresentante()
        {
            int id = 0;
            // id is overwritten on each pass, so only the last insert's id is kept; an empty
            // app.Clifor leaves it 0.
            foreach (var x in app.Clifor)
            {
                if (SharedVariables.apps.VersaoWeb)
                {
                    id = await wRep.InsertClienteRepresentante(id_clifor, x.id_clifor, edtComissao.Text.Trim().Replace(",", "."));
                }
                else                
                {                    
                    id = InsertNovoClienteRepre(id_clifor, x.id_clifor, edtComissao.Text.Trim().Replace(",", "."));
                }
            }
            // Zero means there was nothing to insert or the last insert failed, and btnOk_Click
            // then stops.
            if (id == 0)
                return false;
            // Only the first grid row still holding id 0 receives the new id and commission,
            // because of the break.
            foreach (var x in s_ClienteRep.ListClienteRepresentante.Where(y => y.id == 0)) 
            {
                x.id = id;
                x.comissao = AuxTelas.ConverterParaDecimal(edtComissao.Text.Trim());
                break;
            }
            GridClienteComissao.Items.Refresh();
            // Clearing the pending clients and InsertClienteRep keeps a later OK from inserting
            // the same links again.
            app.Clifor.Clear();
            InsertClienteRep = "";
            return true;
        }
        /// <summary>
        /// Returns the new link's id, or 0 after showing the exception when the insert or the
        /// follow-up calls fail.
        /// </summary>
        private int InsertNovoClienteRepre(int id_representante,int id_clifor,string comissao)
        {
            using (var DB = new NpgsqlConnection(SharedVariables.apps.StrConn))
            {
                DB.Open();
                string InsertCommand = "insert into cad_comissao_rep(id_representante, id_clifor, comissao) values(@id_representante, @id_clifor, @comissao)";
                using (var cmd = new NpgsqlCommand(InsertCommand, DB))
                {
                    cmd.Parameters.AddWithValue("id_representante", id_representante);
                    cmd.Parameters.AddWithValue("id_clifor", id_clifor);
                    // The commission text is converted to a decimal before it is bound as a
                    // parameter.
                    cmd.Parameters.AddWithValue("comissao", AuxTelas.ConverterParaDecimal(comissao));

                    try
                    {
                        cmd.ExecuteNonQuery();
                        // After the insert, the representative is set on the client, and MaxId's
                        // result is taken as the new row's id.
                        s_ClienteRep.SetRepresentanteNoCliente(SharedVariables.apps.StrConn, id_representante, id_clifor);
                        return s_ClienteRep.MaxId(SharedVariables.apps.StrConn);
                    }
                    catch (Exception t)
                    {
                        MessageBox.Show(t.ToString());
                    }
                }
            }

            return 0;
        }

        private void btnExcluir_Click(object sender, RoutedEventArgs e)
        {
            // While editing, this button acts as cancel: it leaves editing, then turns the tooltip
            // and the "EA" tag into the delete action for the next click.
            if(Habilit)
            {
                Habilit = false;
                Habilitado(false);
                TipTilCancelar.Text = "Apagar um registro";
                TipDetalheCalcelar.Text = "Clique aqui para apagar este registro.\r\n\r\nObs.: Registros que já foram utilizados não podem ser apagados... ";
                imgCancelar.Tag = "EA";
                Restaurar();
                // The service mode is cleared so a later OK does not save service data from the
                // abandoned edit.
                InsertOuEditeServico = "";
                btnBusca.Visibility = System.Windows.Visibility.Hidden;
                btnGeraNovoCPF.Visibility = System.Windows.Visibility.Hidden;
                // With an empty list, Edit is tagged "D" and the buttons are disabled, since there
                // is no record to act on.
                if(sClifor.ListClifor.Count == 0)
                {
                    imgEditar.Tag = "D";
                    AtivarDesativarBotoes(false);
                }
                else
                {
                    AtivarDesativarBotoes(true);
                }
            }
            else
            {
                // Outside editing, the form is only kept disabled.
                Habilit = false;
                Habilitado(false);
            }            
        }

        private async void btnAtualizar_Click(object sender, RoutedEventArgs e)
        {
            // Reloading is refused while editing so unsaved fields are not replaced.
            if (Habilit)
                return;
            // The selection is remembered before the reload so it can be restored afterwards.
            classListClifor item = GridClifor.SelectedItem as classListClifor;
            // The state handler is detached while the lists reload and Restaurar runs, so it does
            // not react to those changes; it is reattached at the end.
            cbxEstado.SelectionChanged -= cbxEstado_SelectionChanged;

            GridClifor.ItemsSource = await sClifor.ListaClifor(SharedVariables.apps.StrConn, TipoDeCadastro, "SEM_BUSCA", "");

            cbxUniUso.ItemsSource = await s_unidU.ListaUnidades(SharedVariables.apps.StrConn);
            cbxTrans.ItemsSource = await sTransp.ListaClifor(SharedVariables.apps.StrConn, "T", "SEM_BUSCA", "");
            if (item != null)
            {
                if (sClifor.ListClifor != null)
                {
                    // The row is found again by id_clifor rather than by reference, and only the
                    // first match is selected.
                    foreach (classListClifor x in sClifor.ListClifor.Where(x => x.id_clifor == item.id_clifor))
                    {
                        GridClifor.SelectedItem = x;
                        break;
                    }
                }
            }
            Restaurar();
            cbxEstado.SelectionChanged += cbxEstado_SelectionChanged;

        }
    }
}
