/*
 * Handles several tabs of a client/supplier registration window: it saves an edited service line
 * through either a web call or a direct SQL update, fills address fields from a postal-code
 * lookup, and reloads accounting-account lists after a new account is created. It also maintains
 * the CPF/CNPJ numbers authorized for NFe access and the clients tied to a representative.
 * Handlers share mode state held elsewhere in the partial class, such as Habilit, InsertOuEdite,
 * InsertClienteRep and image Tag values ("D", "O", "A") that act as button modes. Clients picked
 * in search dialogs come back through app.Clifor. List contents live in shared collections
 * (sParticipante, s_ClienteRep, cidades) that the grids display and refresh after each change, and
 * database writes use SharedVariables.apps.StrConn through Update.ExcSql or a direct Npgsql
 * command.
 */
using ESC_POS_USB_NET.Printer;
using LiveCharts;
using LiveCharts.Wpf;
using Npgsql;
using Selects;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ViewModel;
using EvreVik.NFSe;
using EvreVik.wsCorreios;
using EvreVik.ViewModel;
using EvreVik.Custom_Dialog;
using EvreVik.Relatorios;
using FastReport;
using ViewModel.Email;
using System.Net.Http;

namespace EvreVik
{
    /// <summary>
    /// Interaction logic for cad_clifor.xaml
    /// </summary>
    public partial class cad_clifor : Window
    {
        /// <summary>
        /// Saves the edited values of the service selected in GridServico and mirrors them into
        /// that grid item. It returns true when nothing is selected, so callers treat "no service"
        /// as success, and false when the unit is missing or the save fails. The item's fields are
        /// only overwritten after the save has succeeded.
        /// </summary>
        async Task<bool> EditarServico()
        {
             
            string UPDATE = "";

            string UnidUso = "";

            var item = GridServico.SelectedItem as NFSe.classServicosCliente;
            if (item == null) return true;

            // Wrapping the single SelectedItem in a list lets the foreach cast it to classUnidade;
            // the loop runs exactly once, and a null selection reaches the check below.
            List<object> Lista1 = new List<object>();
            Lista1.Add(cbxUniUso.SelectedItem);
            foreach (classUnidade cl in Lista1)
            {
                if (cl == null)
                {
                    MessageBox.Show("A Unidade do Serviço é de preenchimento Obrigatório!", "Orbe - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                    // Switches to the tab at index 2, which holds the unit combo, and opens its
                    // dropdown so the user lands on the missing field.
                    TabCadastros.SelectedIndex = 2;
                    cbxUniUso.IsDropDownOpen = true;
                    cbxUniUso.Focus();
                    return false;
                }
                UnidUso = cl.sigla;
            }

            // The web version sends a one-element JSON array to the service instead of writing to
            // the database; UF and city code are passed empty for an edit.
            if (SharedVariables.apps.VersaoWeb)
            {
                if (!await wServCliente.CrudServicoCliente("eServCliente",
                    StringJsonServico(item.id.ToString(), "", "", UnidUso))) return false;
            }
            else { 
                
                // Decimal inputs are switched to dot separators for SQL, e.g. "2,5" becomes "2.5",
                // and single quotes in text are doubled so the literal stays closed.
                UPDATE = "update clifor_servico set " +
                     "alicota_iss='" + edtAlicota.Text.Trim().Replace(",", ".").Replace("'", "''") + "', " +
                     "valor_servico ='" + edtVlrServico.Value.ToString().Replace(",", ".") + "', " +
                     "valor_desconto ='" + edtVlrDesconto.Value.ToString().Replace(",", ".") + "', " +
                     "unidade ='" + UnidUso.Replace("'", "''") + "' " +
                     "where id ='" + item.id.ToString() + "';";

                GridServico.Items.Refresh();
                if (!await Update.ExcSql(SharedVariables.apps.StrConn, UPDATE)) return false;

            }
            // Values are converted again from the inputs with AuxTelas.ConverterParaDecimal and
            // stored in the bound item, so the grid shows them without reloading from the
            // database.
            item.alicota_iss = AuxTelas.ConverterParaDecimal(edtAlicota.Text.Trim());
            item.valor_servico = AuxTelas.ConverterParaDecimal(edtVlrServico.Value.ToString());
            item.valor_desconto = AuxTelas.ConverterParaDecimal(edtVlrDesconto.Value.ToString());
            item.unidade = UnidUso;

            return true;
        }

        /// <summary>
        /// Builds the payload by plain concatenation as a one-element array, with every value
        /// written as a JSON string and decimals switched to dots (12,50 becomes "12.50"). It takes
        /// id_clifor from the form and id_servico from SharedVariables.apps. If building the
        /// payload throws, the exception is shown and the empty string is returned.
        /// </summary>
        string StringJsonServico(string Id, string UF, string cod_ibge, string UnidUso)
        {
            string dados = "";

            try
            {
                dados = "[" +
                "{\"id_clifor\":\"" + id_clifor.ToString() + "\"," + 
                "\"id\":\"" + Id + "\"," +
                "\"id_servico\":\"" + SharedVariables.apps.id_servico.ToString() + "\"," +
                "\"uf\":\"" + UF + "\"," + 
                "\"codcidade\":\"" + cod_ibge + "\"," + 
                "\"alicota_iss\":\"" + edtAlicota.Text.Trim().Replace(",", ".") + "\"," + 
                "\"valor_servico\":\"" + edtVlrServico.Value.ToString().Replace(",", ".") + "\"," +
                "\"valor_desconto\":\"" + edtVlrDesconto.Value.ToString().Replace(",", ".") + "\"," +
                "\"unidade\":\"" + UnidUso + "\"}]";
            }
            catch (Exception ex)
            { 
                MessageBox.Show(ex.ToString());
            }

            return dados;

        }
     
        /// <summary>
        /// Stores the chosen carrier's id in id_Trans_Padrao; a null selection is skipped, so
        /// clearing the combo leaves the previous id in place.
        /// </summary>
        private void cbxTrans_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            List<object> Lista = new List<object>();
            Lista.Add(cbxTrans.SelectedItem);
            foreach (classListClifor cl in Lista)
            {
                if (cl != null)
                    id_Trans_Padrao = cl.id_clifor;
            }
        }

        /// <summary>
        /// Only runs while editing is enabled (Habilit). InformaCep leaves the typed postal code in
        /// SharedVariables.apps.CEP, which is cleared before the dialog and again after the lookup
        /// so a stale code can't be reused.
        /// </summary>
        private async void btnBuscaCep_Click(object sender, RoutedEventArgs e)
        {
        
            if (!Habilit) return;

            SharedVariables.apps.CEP = "";

            InformaCep windows = new InformaCep();
            windows.Owner = this.Owner;
            Nullable<bool> result = windows.ShowDialog();
            if (result == true)
            {
                try
                {
                     
                    using (AtendeClienteClient webService = new AtendeClienteClient())
                    {
                        // Queries the postal-code web service. Any exception in the lookup or
                        // filling is written to the console, and the fields already filled before
                        // it stay as they are.
                        enderecoERP rsp = webService.consultaCEP(SharedVariables.apps.CEP);

                        if (rsp != null)
                        {
                            if (rsp.end != null)
                                edtEndereco.Text = rsp.end.ToUpper();

                            if (rsp.complemento != null)
                                edtComp.Text = rsp.complemento.ToUpper();

                            if (rsp.bairro != null)
                                edtBairro.Text = rsp.bairro.ToUpper();


                            // Scans the state list for the sigla returned by the service and
                            // selects the match in cbxEstado. Sigla keeps the last sigla examined,
                            // and a null entry stops the scan.
                            foreach (classAuxEstado Estado in s_Estados.ListAuxEstado)
                            {
                                if (Estado == null)
                                    break;

                                Sigla = Estado.sigla;
                                 
                                if (Estado.sigla.Equals(rsp.uf.ToUpper()))
                                {
                                    cbxEstado.SelectedItem = Estado;
                                    break;
                                }
                            }

                            // Cities for that state are loaded only when the city list is still
                            // empty; otherwise the list already loaded is searched as it is.
                            if (!string.IsNullOrEmpty(Sigla) && cidades.ListCidades.Count == 0)
                                cbxCidades.ItemsSource = await cidades.BuscaCidades(SharedVariables.apps.StrConn, Sigla);

                            // Matches by exact upper-case municipality name. The loop has no
                            // break, so with duplicate names the last match stays selected.
                            foreach (classCidades cc in cidades.ListCidades)
                            {
                                if (cc.nom_municipio.Equals(rsp.cidade.ToUpper()))
                                {
                                    cbxCidades.SelectedItem = cc;
                                }
                            }
                            // The returned CEP is reduced with Aux.SemFormatacao and reformatted
                            // with Aux.FormataCep before display.
                            edtCep.Text = Aux.FormataCep(Aux.SemFormatacao(rsp.cep));


                        }

                    }

                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                }
                SharedVariables.apps.CEP = "";
            }

        }

        /// <summary>
        /// Remembers the selected accounting account, opens the account registration dialog and,
        /// when it returns true, reloads the list for this registration type and reselects the
        /// remembered account by id.
        /// </summary>
        private async void btnAddNovaConta_Click(object sender, RoutedEventArgs e)
        {
            int id_conta = 0;

            List<object> Lista = new List<object>();
            if (cbxContaContabil.SelectedItem != null)
            {
                Lista.Add(cbxContaContabil.SelectedItem);
                foreach (classContaContabil cc in Lista)
                {
                    if (cc != null)
                        id_conta = cc.id;
                }
            }

            Cad_ContaContabil windows = new Cad_ContaContabil();
            windows.Owner = this.Owner;
            Nullable<bool> result = windows.ShowDialog();
            if (result == true)
            {

                // TipoDeCadastro chooses the list argument. "C" passes 4 and shows the
                // final-consumer indicator grid with nothing selected. "M" passes 0 and any other
                // value passes 3; both hide that grid and select its first option.
                switch (TipoDeCadastro)
                {
                    case "C":
                        cbxContaContabil.ItemsSource = await s_ContaContabil.ListaContaContabil(SharedVariables.apps.StrConn, 4);
                        cbxIndFinal.SelectedIndex = -1;
                        gridIndFinal.Visibility = Visibility.Visible;
                        break;
                    case "M":
                        cbxContaContabil.ItemsSource = await s_ContaContabil.ListaContaContabil(SharedVariables.apps.StrConn, 0);
                        cbxIndFinal.SelectedIndex = 0;
                        gridIndFinal.Visibility = Visibility.Hidden;
                        break;
                    default:
                        cbxContaContabil.ItemsSource = await s_ContaContabil.ListaContaContabil(SharedVariables.apps.StrConn, 3);
                        cbxIndFinal.SelectedIndex = 0;
                        gridIndFinal.Visibility = Visibility.Hidden;
                        break;
                }

                // With no earlier selection id_conta stays 0, so only an account whose id is 0
                // would be reselected.
                foreach (classContaContabil cc in s_ContaContabil.ListContaContabil)
                {
                    if (cc.id == id_conta)
                    {
                        cbxContaContabil.SelectedItem = cc;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// The phone context menu entries are shown only for phones whose type code is 3 and hidden
        /// for every other type.
        /// </summary>
        private void GridFone_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            var item = GridFone.SelectedItem as classFone;
            if (item == null) return;

            if (item.codtipofone == 3)
                gridMenuFone.Visibility = Visibility.Visible;
            else
                gridMenuFone.Visibility = Visibility.Hidden;

        }

        /// <summary>
        /// Builds a messaging web link from the fixed prefix, the area code and the digits-only
        /// number, and opens it with the default handler. If the shell can't start it
        /// (Win32Exception), the link is passed to IExplore.exe instead.
        /// </summary>
        private void mnWhatsapp_Click(object sender, RoutedEventArgs e)
        {
            var item = GridFone.SelectedItem as classFone;
            if (item == null) return;
            
            string url = "https://api.whatsapp.com/send?phone=550" + item.ddd + Aux.SemFormatacao(item.numerofone) + "&text=Olá";
            try
            {
                System.Diagnostics.Process.Start(url);
            }
            catch (System.ComponentModel.Win32Exception)
            {
                System.Diagnostics.Process.Start("IExplore.exe", url);
            }
        }

        /// <summary>
        /// Copies the selected representative client into the name and commission boxes. Only in
        /// edit mode ("E") are the boxes recolored and the commission made editable.
        /// </summary>
        private void GridClienteComissao_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var item = GridClienteComissao.SelectedItem as classClienteRepresentante;
            if (item == null) return;

            edtNomeCliente.Text = item.razaosocial;
            edtComissao.Text = item.comissao.ToString();

            if (InsertOuEdite.Equals("E"))
            {
                Util.TrocaCor(edtNomeCliente, true);
                Util.TrocaCor(edtComissao, true);
                edtComissao.IsReadOnly = false;
            }
        }

        private void edtCNPJAutorizado_KeyDown(object sender, KeyEventArgs e)
        {
            EditBox.ApenasNumerosInteiros(e);
        }

        /// <summary>
        /// Formats the CNPJ while it is typed. Enter submits through ValidaSalvaAutorizado and Tab
        /// moves focus to the next control. Backspace takes the empty branch, so separators are
        /// never re-added while deleting.
        /// </summary>
        private void edtCNPJAutorizado_KeyUp(object sender, KeyEventArgs e)
        {
            {
                if (e.Key == Key.Back)
                {
                }
                else if (e.Key == Key.Return || e.Key == Key.Return)
                {
                    e.Handled = true;
                    ValidaSalvaAutorizado();                 
                }
                else
                {
                    if (e.Key == Key.Tab)
                    {
                        UIElement element = sender as UIElement;
                        if (element != null)
                            element.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                    }


                    // Separators follow the mask 00.000.000/0000-00: a "." after 2 characters,
                    // another "." at length 6 (2 digits, dot, 3 digits), "/" at 10 and "-" at 15.
                    // The caret is moved to the end each time so typing continues after the
                    // inserted character.
                    if (edtCNPJAutorizado.Text.Length == 2)
                    {
                        edtCNPJAutorizado.Text = edtCNPJAutorizado.Text + ".";
                        edtCNPJAutorizado.Select(edtCNPJAutorizado.Text.Length, 0);

                    }
                    else if (edtCNPJAutorizado.Text.Length == 6)
                    {
                        edtCNPJAutorizado.Text = edtCNPJAutorizado.Text + ".";
                        edtCNPJAutorizado.Select(edtCNPJAutorizado.Text.Length, 0);
                    }
                    else if (edtCNPJAutorizado.Text.Length == 10)
                    {
                        edtCNPJAutorizado.Text = edtCNPJAutorizado.Text + "/";
                        edtCNPJAutorizado.Select(edtCNPJAutorizado.Text.Length, 0);

                    }
                    else if (edtCNPJAutorizado.Text.Length == 15)
                    {
                        edtCNPJAutorizado.Text = edtCNPJAutorizado.Text + "-";
                        edtCNPJAutorizado.Select(edtCNPJAutorizado.Text.Length, 0);

                    }
                }
            }
        }

        /// <summary>
        /// On leaving the field it reformats by digit count: 11 digits get the CPF mask, e.g.
        /// "12345678901" becomes "123.456.789-01", and any other count gets the CNPJ mask with
        /// leading zeros. For example, "12345" becomes "00.000.000/0123-45". When the digits can't
        /// be parsed as UInt64, the catch shows the invalid-number message and the text is left
        /// unchanged.
        /// </summary>
        private void edtCNPJAutorizado_LostFocus(object sender, RoutedEventArgs e)
        {
            if (Habilit)
            {
                try
                {

                    if (!edtCNPJAutorizado.Text.Trim().Equals(""))
                    {
                        if (Aux.SemFormatacao(edtCNPJAutorizado.Text).Length == 11)
                        {
                            edtCNPJAutorizado.Text = Convert.ToUInt64(Aux.SemFormatacao(edtCNPJAutorizado.Text)).ToString("000\\.000\\.000\\-00");
                        }
                        else
                        {
                            edtCNPJAutorizado.Text = Convert.ToUInt64(Aux.SemFormatacao(edtCNPJAutorizado.Text)).ToString("00\\.000\\.000\\/0000\\-00");
                        }

                    }
                }
                catch (Exception)
                {
                    MessageBox.Show("O CPF e/ou CNPJ informado não é válido!", "Orbe Info", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
        }

        /// <summary>
        /// A Tag of "D" on the search image means adding is unavailable, and the message shown
        /// depends on imgOk's Tag and on InsertOuEdite. Otherwise each client picked in the search
        /// dialog is inserted as an authorized CPF/CNPJ, one await at a time.
        /// </summary>
        private async void btnBuscaAutorizado_Click(object sender, RoutedEventArgs e)
        {

            if (imgBuscaAutorizado.Tag.Equals("D"))
            {
                if (imgOk.Tag.Equals("D"))
                    MessageBox.Show("Para autorizar um novo CPNJ/CPF você precisa antes clicar no botão editar.", "Orbe Info", MessageBoxButton.OK, MessageBoxImage.Information);
                if (InsertOuEdite.Equals("I"))
                    MessageBox.Show("Para autorizar um novo CPNJ/CPF primeiro salve esse novo cadastro.", "Orbe Info", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            BuscaClifor windows = new BuscaClifor();
            windows.Owner = this.Owner;
            windows.ParametroInicial("C", "NFe", true);
            Nullable<bool> result = windows.ShowDialog();
            if (result == true)
            {
                InsertClienteRep = "I";
                if (app.Clifor != null)
                {
                    foreach (classListClifor dr in app.Clifor)
                    {
                        await InsertNovoAutorizadoNFe(dr.id_clifor, dr.cnpj_cpf, dr.razaosocial);
                    }
                }
            }
            // The grid is refreshed even when the dialog was cancelled.
            GridClienteAutorizado.Items.Refresh();
        }

        /// <summary>
        /// Inserts one authorized CPF/CNPJ for the client selected in GridClifor, then appends it
        /// to sParticipante.ListParticipante and selects it in the grid. The id_clifor argument
        /// only fills the in-memory entry, while the database row takes the id from the grid
        /// selection.
        /// </summary>
        async Task<bool> InsertNovoAutorizadoNFe(int id_clifor, string cnpj_cpf, string razao_social)
        {
            var item = GridClifor.SelectedItem as classListClifor;
            if (item == null) return false;

            edtCNPJAutorizado.Text = "";

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
            {
                Conex1.Open();
                string INSERT = "insert into clifor_cnpf_autorizado_nfe (id_clifor, cnpj_cpf) values(@id_clifor, @cnpj_cpf)";

                using (NpgsqlCommand pgCom = new NpgsqlCommand(INSERT, Conex1))
                {
                    pgCom.Parameters.AddWithValue("id_clifor", item.id_clifor);
                    pgCom.Parameters.AddWithValue("cnpj_cpf", cnpj_cpf);

                    try
                    {
                        pgCom.ExecuteNonQuery();

                        // The new row's id comes from sParticipante.BuscaMaxId after the insert,
                        // so the in-memory entry carries the id that the delete menu later uses.
                        int id = sParticipante.BuscaMaxId(SharedVariables.apps.StrConn);
                        if (sParticipante.ListParticipante == null)
                            sParticipante.ListParticipante = new ObservableCollection<ClassParticipanteNFe>();

                        // Tag "A" puts the add button back into its start state and re-enables the
                        // grid that btnAddAutorizado_Click disabled.
                        imgAddAutorizado.Tag = "A";
                        GridClienteAutorizado.IsEnabled = true;

                        sParticipante.ListParticipante.Add(new ClassParticipanteNFe(id, id_clifor, cnpj_cpf, razao_social));
                        GridClienteAutorizado.Items.Refresh();

                        // Finds the new entry by its cnpj_cpf text to select, scroll to and focus
                        // it; the first match wins.
                        foreach (ClassParticipanteNFe drv in GridClienteAutorizado.ItemsSource)
                        {
                            if (drv.cnpj_cpf.Equals(cnpj_cpf))
                            {

                                GridClienteAutorizado.SelectedItem = drv;
                                GridClienteAutorizado.ScrollIntoView(drv);
                                GridClienteAutorizado.Focus();

                                break;
                            }
                            
                        }

                        return true;
                    }
                    catch (Exception ex)
                    {
                        // A duplicate is recognised by the unique index name appearing in the
                        // exception text and returns false with a message. Any other error shows
                        // the full exception and falls through to false.
                        if (ex.ToString().Contains("clifor_cnpf_autorizado_nfe_idx"))
                        {
                            MessageBox.Show("Esse CPNJ/CPF já está cadastrado para esse cliente!", "Orbe Info", MessageBoxButton.OK, MessageBoxImage.Information);
                            return false;
                        }
                        else
                            MessageBox.Show(ex.ToString());
                    }
                }
            }
            return false;
        }

        private void GridClienteAutorizado_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            mouse.PreviewMouseWheel(GridClienteAutorizado, e);
        }

        /// <summary>
        /// After a Yes answer, deletes the selected authorization by id. It is removed from the
        /// shared list and the field is cleared only when the SQL succeeds.
        /// </summary>
        private async void mnExcluirAutorizado_Click(object sender, RoutedEventArgs e)
        {
            var item = GridClienteAutorizado.SelectedItem as ClassParticipanteNFe;
            if (item == null) return;

            MessageBoxResult result = MessageBox.Show("Deseja excluir este CNPJ/CPF Autorizado ao acesso da NFe?", "Orbe - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
            switch (result)
            {
                case MessageBoxResult.No:
                    return;
            }

            if (await Update.ExcSql(SharedVariables.apps.StrConn, "delete from clifor_cnpf_autorizado_nfe where id ='" + item.id.ToString() + "';"))
            {
                edtCNPJAutorizado.Text = "";
                sParticipante.ListParticipante.Remove(item);
                GridClienteAutorizado.Items.Refresh();
            }
        }

        /// <summary>
        /// Collapses the menu entries when no row is selected, so the delete entry can't act on
        /// nothing.
        /// </summary>
        private void GridClienteAutorizado_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            var item = GridClienteAutorizado.SelectedItem as ClassParticipanteNFe;
            if (item == null)
            {
                mnAutorizados.Visibility = Visibility.Collapsed;
                return;
            }
            else
                mnAutorizados.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Shows the selected authorization's number in the entry field.
        /// </summary>
        private void GridClienteAutorizado_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var item = GridClienteAutorizado.SelectedItem as ClassParticipanteNFe;
            if (item == null) return;

            edtCNPJAutorizado.Text = item.cnpj_cpf;
        }

        /// <summary>
        /// imgAddAutorizado.Tag drives a two-step button. "D" ignores the click and "O" saves what
        /// was typed. Any other tag clears and unlocks the field, disables the grid and sets the
        /// tag to "O" until a save succeeds.
        /// </summary>
        private async void btnAddAutorizado_Click(object sender, RoutedEventArgs e)
        {
            if (imgAddAutorizado.Tag.Equals("D")) return;

            if (imgAddAutorizado.Tag.Equals("O"))
            {
                await ValidaSalvaAutorizado();
                return;
            }

            Util.TrocaCor(edtCNPJAutorizado, true);
            edtCNPJAutorizado.Text = "";
            GridClienteAutorizado.IsEnabled = false;
            edtCNPJAutorizado.IsReadOnly = false;
            edtCNPJAutorizado.Focus();
            imgAddAutorizado.Tag = "O";
        }

        /// <summary>
        /// Works only while the add tag is "O". An empty number, or one rejected by
        /// Aux.ValidaCPF_CNPJ, returns false with a message. On success the field color is reset,
        /// and InsertNovoAutorizadoNFe has already set the tag back to "A".
        /// </summary>
        async Task<bool> ValidaSalvaAutorizado()
        {
            var item = GridClifor.SelectedItem as classListClifor;
            if (item == null) return false;

            if (imgAddAutorizado.Tag.Equals("O"))
            {
                if (edtCNPJAutorizado.Text.Equals(""))
                {
                    MessageBox.Show("O Campo CNPJ/CPF Autorizado NFe deve ser preenchido!", "Orbe - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    return false;
                }

                if (!Aux.ValidaCPF_CNPJ(edtCNPJAutorizado.Text))
                {
                    MessageBox.Show("O CNPJ/CPF Informado não é válido!", "Orbe - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    return false;
                }

                if (await InsertNovoAutorizadoNFe(item.id_clifor, edtCNPJAutorizado.Text.Trim(), ""))
                {
                    Util.TrocaCor(edtCNPJAutorizado, false);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// In edit mode it asks before replacing the existing number; in insert mode the CPF from
        /// Aux.GerarCpf is written directly into edtCNPJ.
        /// </summary>
        private void btnGeraNovoCPF_Click(object sender, RoutedEventArgs e)
        {
            if (InsertOuEdite.Equals("E"))
            {
                MessageBoxResult res = MessageBox.Show(
                    "Deseja realmente gerar um novo número de CPF para este cliente?",
                    "Orbe - Info",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Question);

                switch (res)
                {
                    case MessageBoxResult.No:
                        return;
                }
            }

            edtCNPJ.Text = Aux.GerarCpf();
        }

        /// <summary>
        /// Loads the LGPD consent template from the Relatorios folder under the application base
        /// directory. It fills the header with the company name and the selected client's name and
        /// CPF/CNPJ, then previews it.
        /// </summary>
        private async void mnLGPD_Click(object sender, RoutedEventArgs e)
        {
            var item = GridClifor.SelectedItem as classListClifor;
            if (item == null) return;

            Report report = new Report();
            string Domian = AppDomain.CurrentDomain.BaseDirectory;
            report.Load(Domian + @"\Relatorios\LGPD.frx");
            string Cabecalho = "A ORBE SISTEMAS, ora representada por seu cliente " + SharedVariables.apps.myRazaoSocial +
                ", não compartilhão seus dados com terceiros não autorizados e para que você " + item.razaosocial +
                ", CPF/CNPJ nº " + item.cnpj_cpf +
                " possa se beneficiar de todas as vantagens dos nossos Programa de Fidelidade e/ou crediário, solicitamos que você nos forneça algumas informações, " +
                "nos termos da Lei nº 13.709/2018 (LGPD – Lei Geral de Proteção de Dados). Essas informações são utilizadas para as seguintes finalidades:";
            report.SetParameterValue("Cabecalho", Cabecalho);
             
            // The protocol is the Base64 of the ASCII bytes of the current date-time text, so it
            // differs on each call. It is saved to clifor.lgpd_protocolo before the preview, and
            // the preview opens whether or not that update succeeded.
            byte[] textoAsBytes = System.Text.Encoding.ASCII.GetBytes(DateTime.Now.ToString());
            string Protocolo = Convert.ToBase64String(textoAsBytes);

            report.SetParameterValue("Protocolo", Protocolo);
            report.SetParameterValue("DataProtocolo", DateTime.Now.ToString());

            //update na tabela salvar o Protocolo

            string SQL = "update clifor set lgpd_protocolo = '" + Protocolo + "' where id_clifor ='" + item.id_clifor.ToString() + "';";
            if (await Update.ExcSql(SharedVariables.apps.StrConn, SQL))
            { 
            }

            RelatoriosPreview windows = new RelatoriosPreview(report, "LGPD");
            windows.Owner = this.Owner;
            windows.Title = "Termo de aceite LGPD";

            Nullable<bool> result = windows.ShowDialog();
            if (result == true)
            {
            }


        }

        /// <summary>
        /// Marks consent in the database, and on the grid item only when the update succeeds; the
        /// grid refreshes either way.
        /// </summary>
        private async void mnLGPDAceite_Click(object sender, RoutedEventArgs e)
        {
            var item = GridClifor.SelectedItem as classListClifor;
            if (item == null) return;

             string SQL = "update clifor set lgpd_aceite = true where id_clifor ='" + item.id_clifor.ToString() + "';";
             if (await Update.ExcSql(SharedVariables.apps.StrConn, SQL))
             {
                item.lgpd_aceite = true;
             }

            GridClifor.Items.Refresh();

        }

        private void GridClienteComissao_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            mouse.PreviewMouseWheel(GridClienteComissao, e);
        }

        /// <summary>
        /// Unlinks a client from the representative by deleting the commission row and then
        /// clearing clifor.id_representante. The item leaves the list only when both statements
        /// succeed; if the second one fails, the commission row is already gone.
        /// </summary>
        private async void MnExcluirCliente_Click(object sender, RoutedEventArgs e)
        {
            var item = GridClienteComissao.SelectedItem as classClienteRepresentante;
            if (item == null) return;

            MessageBoxResult result = MessageBox.Show("Deseja excluir este cliente: " + item.razaosocial +
                " para este representante? \r\n", "Orbe - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
            switch (result)
            {
                case MessageBoxResult.Yes:
                    if (await Update.ExcSql(SharedVariables.apps.StrConn,
                        "delete from cad_comissao_rep where id ='" + item.id.ToString() + "'"))
                    {
                        if (await Update.ExcSql(SharedVariables.apps.StrConn,
                        "update clifor set id_representante = null where id_clifor ='" + item.id_clifor.ToString() + "';"))
                        {
                            s_ClienteRep.ListClienteRepresentante.Remove(item);
                            GridClienteComissao.Items.Refresh();
                        }

                    }
                    break;
            }
        }

        /// <summary>
        /// Before searching for another client, it saves the pending row: in insert mode ("I")
        /// through GravarClienteRepresentante, otherwise by updating the selected row. A commission
        /// of zero blocks both paths and switches to tab index 3.
        /// </summary>
        private async void BtnBuscaCliente_Click(object sender, RoutedEventArgs e)
        {
            if (imgAddCliente.Tag.Equals("D")) return;

            if (InsertClienteRep.Equals("I"))
            {
                if (AuxTelas.ConverterParaDecimal(edtComissao.Text) == 0)
                {
                    MessageBox.Show("O Campo Comissão é de preenchimento Obrigatório! Seu valor não pode ser Zero!", "Orbe - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                    TabCadastros.SelectedIndex = 3;
                    edtComissao.Focus();
                    return;
                }

                if (!await GravarClienteRepresentante())
                    return;
            }
            else
            {
                var item = GridClienteComissao.SelectedItem as classClienteRepresentante;
                if (item != null)
                {
                    if (AuxTelas.ConverterParaDecimal(edtComissao.Text) == 0)
                    {
                        MessageBox.Show("O Campo Comissão é de preenchimento Obrigatório! Seu valor não pode ser Zero!", "Orbe - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                        TabCadastros.SelectedIndex = 3;
                        edtComissao.Focus();
                        return;
                    }

                    if (!await UpdateClienteRepresentante())
                        return;
                }
            }

            BuscaClifor windows = new BuscaClifor();
            windows.Owner = this.Owner;
            windows.ParametroInicial("C", "Clifor", false);
            Nullable<bool> result = windows.ShowDialog();

            if (result == true)
            {
                // Each picked client is appended with id 0 and commission 0, and InsertClienteRep
                // becomes "I" so the next click saves the row.
                InsertClienteRep = "I";
                if (app.Clifor != null)
                {
                    foreach (classListClifor dr in app.Clifor)
                    {
                // A client that already has a representative (id above 0) stops the loop, clears
                // the pick list and resets InsertClienteRep. Clients added earlier in the same
                // loop stay in the list.
                if (dr.id_representante > 0)
                        {
                            InsertClienteRep = "";
                            MessageBox.Show("O Esse cliente ja está em uso em outro Representante!", "Orbe - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                            app.Clifor.Clear();
                            return;
                        }
                        else
                        {
                            // The name box ends up showing the last client added, with the
                            // commission cleared and focused for the user to type.
                            edtNomeCliente.Text = dr.razaosocial;
                            edtComissao.Text = "";
                            edtComissao.Focus();
                            s_ClienteRep.ListClienteRepresentante.Add(new classClienteRepresentante(0, dr.id_representante,
                                dr.id_clifor, dr.cnpj_cpf, dr.razaosocial, 0));
                        }
                    }

                }
            }
            GridClienteComissao.Items.Refresh();
        }

        /// <summary>
        /// Requires a state on the main record. Its sigla is passed to the state registration
        /// window, which receives the current id_clifor through SharedVariables.apps.id_clifor.
        /// </summary>
        private void btnAddInsc_Click(object sender, RoutedEventArgs e)
        {
            string sigla = "";

            List<object> Lista = new List<object>();

            if (cbxEstado.SelectedItem == null)
            {
                MessageBox.Show("Você deve terminar seu cadastro antes de acrecentar outras Incrição Estadual. Lembre-se aqui você só deve incluir as Inscrições Estadual para recolhimento de imposto em outros estados!", "Orbe - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            Lista.Add(cbxEstado.SelectedItem);

            foreach (classAuxEstado Est in Lista)
            {
                sigla = Est.sigla;
            }

            SharedVariables.apps.id_clifor = id_clifor;
            cad_insc_estadual windows = new cad_insc_estadual(sigla);
            windows.Owner = this.Owner;
            Nullable<bool> result = windows.ShowDialog();
            if (result == true)
            {
                return;
            }
        }

        /// <summary>
        /// Opens the pet registration window at a fixed 470 by 600 size with the photo panel
        /// hidden, prefilled with the selected client's id and name.
        /// </summary>
        private void mnCadPet_Click(object sender, RoutedEventArgs e)
        {
            var item = GridClifor.SelectedItem as classListClifor;
            if (item == null) return;

            PetCadastroGeral windows = new PetCadastroGeral();
            windows.Owner = this.Owner;
            windows.stPainelFoto.Visibility = Visibility.Hidden;
            windows.Width = 470;
            windows.Height = 600;
            windows.InicializaPeloCadClifor(item.id_clifor, item.razaosocial);

            Nullable<bool> result = windows.ShowDialog();
            if (result == true)
            {
                return;
            }
        }

        

    }
}
