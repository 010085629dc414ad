/*
 * Lists users in a grid and lets the operator add, edit and deactivate them, choose a sector and,
 * for sector id 15, link the user to a registered representative found by CPF or CNPJ. Habilit and
 * InsertOuEdite hold the edit mode. btnAdd and btnEditar set it, btnOk validates the form and
 * calls Gravar or Editar, and a successful save or the cancel button clears it. Gravar and Editar
 * save through a web service with a JSON string when SharedVariables.apps.VersaoWeb is set, and
 * straight to PostgreSQL through Npgsql otherwise. Restaurar copies the selected row into the form
 * whenever no edit is under way, and AtualizarAoSair becomes the window's DialogResult on close.
 * The name box's key and focus handlers format numeric input as CPF or CNPJ.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using Npgsql;

namespace EvreVik
{
    /// <summary>
    /// Interação lógica para Usuarios.xam
    /// </summary>
    public partial class Usuarios : Window
    {
        App app = Application.Current as App;
        /// <summary>
        /// The code treats s_user.ListTodosUsuario as the cached user list: it is checked after
        /// loading, and deactivated or inserted users are removed from it or added to it.
        /// </summary>
        EvreVik.Selects.SelectSenha s_user = new EvreVik.Selects.SelectSenha();
        global::ViewModel.ClassUpdate Update = new global::ViewModel.ClassUpdate();
        global::ViewModel.Criptografia crypto = new global::ViewModel.Criptografia();
        global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();
        /// <summary>
        /// Restaurar reads s_Setor.ListSetor to find the combo item for a user's sector, so
        /// ListaSetor must have run before a row is restored.
        /// </summary>
        Selects.SelectAuxDiversos s_Setor = new Selects.SelectAuxDiversos();
        Selects.SelectUsuarioPermissao sPerm = new Selects.SelectUsuarioPermissao();
        classWebServiceRestFull.classWebUsuariosSenha wUsuario = new classWebServiceRestFull.classWebUsuariosSenha();

        /// <summary>
        /// True while the form is in insert or edit mode. Most handlers return early or change what
        /// they do while it is set.
        /// </summary>
        bool Habilit = false;
        /// <summary>
        /// Set by Restaurar from the selected row. It is the key for the UPDATE and the "id" in the
        /// JSON, so on insert it still holds the last shown row's id.
        /// </summary>
        int IdUser = 0;
        int IdSetor = 0;
        /// <summary>
        /// Reset to 0 on every OK. 0 is written as a database null or as the text "null".
        /// </summary>
        int idRepresentante = 0;
        /// <summary>
        /// Becomes DialogResult when the window closes, so the caller learns whether any user was
        /// saved or deactivated.
        /// </summary>
        bool AtualizarAoSair = false;
        bool Resultado = false;
        /// <summary>
        /// Name taken before the grid is reloaded, so the saved row can be found and selected again
        /// by name.
        /// </summary>
        string Nome = "";
        string NomeSetor = "";
        /// <summary>
        /// "I" for insert, "E" for edit, "" when neither is under way.
        /// </summary>
        string InsertOuEdite = "";
        /// <summary>
        /// Shared by the name key handlers, EdtNome_LostFocus and btnOk. It is true when the name
        /// text, without formatting, parses as a number.
        /// </summary>
        bool IsNumero = false;

        public Usuarios()
        {
            InitializeComponent();

            // Inicializar is async void, so the constructor returns before the grid and the sector
            // combo are filled.
            Inicializar();   
        }

        private async void Inicializar()
        {
            // Users load first and sectors after, one after the other. Restaurar needs the sector
            // list before it can select a user's sector.
            GridUsuario.ItemsSource = await s_user.ListaTodosUsuario(SharedVariables.apps.StrConn);

            cbxSetor.ItemsSource = await s_Setor.ListaSetor(SharedVariables.apps.StrConn);
            // Starts with no sector chosen, so btnOk's required-sector check holds until the
            // operator picks one.
            cbxSetor.SelectedIndex = -1;

            // With no users, the edit image gets the same "D" tag that Habilitado sets in edit
            // mode. It gets "A" wherever a row is shown.
            if (s_user.ListTodosUsuario == null || s_user.ListTodosUsuario.Count == 0) imgEditar.Tag = "D";
        }
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // A second click while already editing is ignored.
            if (Habilit == false)
            {
                Habilit = true;
                InsertOuEdite = "I";
                Habilitado(true);
                TipTitulo.Text = "Novo Cadastro";
                TipDetalhe.Text = "Clique aqui para adicionar um novo usuário.";
                TipTilCancelar.Text = "Cancelar Ação";
                TipDetalheCalcelar.Text = "Cancelar está ação neste cadastro. As alterações feitas não serão salvas.";
                imgAdd.Source = new BitmapImage(new Uri(@"/Icons;component/Imagens_32x32/add_32x32cz.png", UriKind.RelativeOrAbsolute));
                imgCancelar.Source = new BitmapImage(new Uri(@"/Icons;component/Imagens_32x32/cancelar_32x32.png", UriKind.RelativeOrAbsolute));
                // Clears the fields after the mode is set. Because Habilit is already true,
                // Restaurar will not refill them from the grid.
                LimpaCampos();
            }
        }
        private void btnEditar_Click(object sender, RoutedEventArgs e)
        {
            if (Habilit == false)
            {
                InsertOuEdite = "E";
                Habilit = true;
                Habilitado(true);
                // Habilitado has just enabled the password box. Edit mode turns it off again, so
                // it keeps the password Restaurar loaded, and btnOk's required-password check
                // still passes.
                edtSenha.IsEnabled = false;
                TipTilCancelar.Text = "Cancelar Ação";
                TipDetalheCalcelar.Text = "Cancelar está ação neste cadastro, as alterações feitas não serão salvas.";
                imgAdd.Source = new BitmapImage(new Uri(@"/Icons;component/Imagens_32x32/add_32x32cz.png", UriKind.RelativeOrAbsolute));
                imgCancelar.Source = new BitmapImage(new Uri(@"/Icons;component/Imagens_32x32/cancelar_32x32.png", UriKind.RelativeOrAbsolute));
            }
        }
        private async void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // OK does nothing unless an insert or edit is under way.
            if (Habilit == false)  return;

            // The checks run in order: name, password, sector. The first that fails focuses its
            // control and stops the save.
            if (edtNome.Text.Equals(""))
            {
                MessageBox.Show("O Campo Nome é de preenchimento Obrigatório!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                edtNome.Focus();
                return;
            }
            if (edtSenha.Password.Equals(""))
            {
                MessageBox.Show("O Campo Senha é de preenchimento Obrigatório!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                edtSenha.Focus();
                return;
            }
            if (cbxSetor.SelectedIndex == -1)
            {
                MessageBox.Show("O Campo Setor é de preenchimento Obrigatório!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                cbxSetor.IsDropDownOpen = true;
                return;
            }

            // The selected item is placed in a one-item list so the foreach can cast it to
            // classSetor. An item of another type throws InvalidCastException.
            if (cbxSetor.SelectedItem != null)
            {
                List<Object> Lista2 = new List<Object>();
                Lista2.Add(cbxSetor.SelectedItem);
                foreach (global::ViewModel.classSetor c in Lista2)
                {
                    IdSetor = c.id_setor;
                    NomeSetor = c.setor;
                }
            }

            // The name counts as numeric only when Convert.ToInt64 accepts it after
            // Aux.SemFormatacao. Any exception, such as on empty or non-digit text or more digits
            // than Int64 holds, leaves IsNumero false.
            try
            {
                Convert.ToInt64(Aux.SemFormatacao(edtNome.Text.Trim()));
                IsNumero = true;
            }
            catch (Exception)
            {
                IsNumero = false;
            }

            // Cleared so that a representative found in an earlier attempt is not saved for a user
            // of another sector.
            idRepresentante = 0;
            // For sector id 15 the name must be numeric. It is then looked up, trimmed but with
            // its separators kept, through BuscaIdRepresentante. A result of 0 means no match and
            // stops the save.
            if (IdSetor == 15 && IsNumero == false)
            {
                MessageBox.Show("Quando Cadastrar um usuário como Representante Comercial, é obrigatório que no lugar do nome seja informado o CPF ou CNPJ informado no cadastro de Representante!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                edtNome.Focus();
                return;
            } else 
            if (IdSetor == 15 && IsNumero == true)
            {
                // Aqui se faz um busca para ver se o cpf e/ou o cnpj esta realmente cadastrado...
                idRepresentante = await s_user.BuscaIdRepresentante(SharedVariables.apps.StrConn, edtNome.Text.Trim());
                if (idRepresentante == 0)
                {
                    MessageBox.Show("Parece que você ainda não tem um representante cadastrado para este CPF e/ou CNPJ! Você precisa antes fazer o cadastro Correto do seu Representante!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
            }


            // If Gravar or Editar returns false, the form stays in edit mode so the operator can
            // correct the input and press OK again.
            if (InsertOuEdite.Equals("I"))
            {
               
                if (await Gravar() == false) return;
            }
            else if (InsertOuEdite.Equals("E"))
            {

                if (await Editar() == false) {
                    return;
                }
            }

            // Edit mode must end before the reload, because Restaurar returns at once while
            // Habilit is true.
            InsertOuEdite = "";
            Habilit = false;
            Habilitado(false);
            Nome = edtNome.Text;

            // Reloads from the database. Restaurar then shows the selected row, or the first one
            // if none is selected.
            GridUsuario.ItemsSource = await s_user.ListaTodosUsuario(SharedVariables.apps.StrConn);
            Restaurar();
            try
            {
                // Selects the first row whose name equals the saved name. If that row is the
                // logged-in user, SharedVariables.apps.EmailUser is updated from it.
                foreach (global::ViewModel.classUsuarioSenha drv in GridUsuario.ItemsSource)
                {
                    if (drv.nome.Equals(Nome))
                    {
                        if (SharedVariables.apps.id_user == drv.id) SharedVariables.apps.EmailUser = drv.email;
                        GridUsuario.SelectedItem = drv;
                        GridUsuario.ScrollIntoView(drv);
                        GridUsuario.Focus();
                        break;
                    }
                }
            }
            catch (Exception ee)
            {
                MessageBox.Show(ee.Message);
            }
        }
        /// <summary>
        /// The same button cancels an edit and deactivates the selected user, depending on Habilit
        /// and the selection.
        /// </summary>
        private async void btnExcluirCancelar_Click(object sender, RoutedEventArgs e)
        {
            var Selecionado = GridUsuario.SelectedItem;

            // Essa primeira condição, verifica se o botão cancelar esta esta com a função de apenas cancelar mesmo!
            // Caso não seja, vai cair no else e vai desativar o usuário na tabela do banco de dados...
            var itemSelecionado = Selecionado as global::ViewModel.classUsuarioSenha;
            // With no user selected, the button only cancels: it ends edit mode and restores the
            // delete icon and tooltips.
            if (itemSelecionado == null)
            {
                Habilit = false;
                Habilitado(false);
                TipTilCancelar.Text = "Apagar um registro";
                TipDetalheCalcelar.Text = "Clique aqui para apagar este registro.\r\n\r\nObs.: Registros que já foram utilizados não podem ser apagados... ";
                imgCancelar.Source = new BitmapImage(new Uri(@"/Icons;component/Imagens_32x32/deletar_32x32.png", UriKind.RelativeOrAbsolute));
                Restaurar();
                return;
            }

            // While editing, the button cancels. Restaurar then reloads the selected row into the
            // fields, which drops what was typed.
            if (Habilit == true)
            {
                Habilit = false;
                Habilitado(false);
                TipTilCancelar.Text = "Apagar um registro";
                TipDetalheCalcelar.Text = "Clique aqui para apagar este registro.\r\n\r\nObs.: Registros que já foram utilizados não podem ser apagados... ";
                imgCancelar.Source = new BitmapImage(new Uri(@"/Icons;component/Imagens_32x32/deletar_32x32.png", UriKind.RelativeOrAbsolute));
                Restaurar();
            }
            else
            {
                // Outside edit mode the button deactivates the selected user, after a yes/no
                // confirmation.
                Habilit = false;
                Habilitado(false);

                var item = GridUsuario.SelectedItem as global::ViewModel.classUsuarioSenha;
                MessageBoxResult result = MessageBox.Show("Deseja apagar o usuário \"" + item.nome.ToString() + "\"?", "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
                switch (result)
                {
                    case MessageBoxResult.Yes:
                        // The row is kept and only its status is set to 'I'. Only when that
                        // succeeds are the user's usuarios_telegram rows deleted and the item
                        // removed from the cached list.
                        if (await Update.ExcSql(SharedVariables.apps.StrConn, "update usuarios set status ='I' where id ='" + item.id.ToString() + "';"))
                        {
                            // buscar na tabela usuarios_telegram o id da tabela usuarios e apagar
                            await Update.ExcSql(SharedVariables.apps.StrConn, "delete from usuarios_telegram where id_user_falcon ='" + item.id.ToString() + "';");

                            LimpaCampos();
                            AtualizarAoSair = true;
                            s_user.ListTodosUsuario.Remove(item);
                        }
                        break;
                    case MessageBoxResult.No:
                        break;
                }
            }
        }
        private async void btnAtualizar_Click(object sender, RoutedEventArgs e)
        {
            // Refresh is ignored while editing, so typed values are not replaced by a reload.
            if (Habilit == true) return;

            Nome = edtNome.Text;
            // Reloads the users and shows the selected row, or the first one, through Restaurar.
            GridUsuario.ItemsSource = await s_user.ListaTodosUsuario(SharedVariables.apps.StrConn);
            Restaurar();
        }
        private void btnAddSetor_Click(object sender, RoutedEventArgs e)
        {
            
        }
        /// <summary>
        /// Switches the four fields between editable and read-only and swaps the button icons. In
        /// edit mode Add, Delete and Refresh get the "cz" images and OK the plain one. Leaving edit
        /// mode reverses each.
        /// </summary>
        private void Habilitado(Boolean SimNao)
        {
            global::ViewModel.Util.TrocaCor(edtNome, SimNao);       // Nome
            global::ViewModel.Util.TrocaCor(edtSenha, SimNao);       // Senha
            global::ViewModel.Util.TrocaCor(cbxSetor, SimNao);      // Setor
            global::ViewModel.Util.TrocaCor(edtEmail, SimNao);       // Email

            edtNome.IsReadOnly = !SimNao;
            edtSenha.IsEnabled = SimNao;
            cbxSetor.IsReadOnly = !SimNao;
            edtEmail.IsReadOnly = !SimNao;

            if (SimNao == true)
            {
                // btnAdd and btnEditar change imgCancelar after calling this, so the cancel icon
                // replaces the deletar_32x32cz set here.
                imgAdd.Source = new BitmapImage(new Uri(@"/Icons;component/Imagens_32x32/Add_32x32cz.png", UriKind.RelativeOrAbsolute));
                imgEditar.Tag = "D";
                imgOk.Source = new BitmapImage(new Uri(@"/Icons;component/Imagens_32x32/ok_32x32.png", UriKind.RelativeOrAbsolute));
                imgCancelar.Source = new BitmapImage(new Uri(@"/Icons;component/Imagens_32x32/deletar_32x32cz.png", UriKind.RelativeOrAbsolute));
                imgAtualizar.Source = new BitmapImage(new Uri(@"/Icons;component/Imagens_32x32/atualizar32x32cz.png", UriKind.RelativeOrAbsolute));
            }
            else
            {
                imgAdd.Source = new BitmapImage(new Uri(@"/Icons;component/Imagens_32x32/Add_32x32.png", UriKind.RelativeOrAbsolute));
                imgEditar.Tag = "A";
                imgOk.Source = new BitmapImage(new Uri(@"/Icons;component/Imagens_32x32/ok_32x32cz.png", UriKind.RelativeOrAbsolute));
                imgCancelar.Source = new BitmapImage(new Uri(@"/Icons;component/Imagens_32x32/deletar_32x32.png", UriKind.RelativeOrAbsolute));
                imgAtualizar.Source = new BitmapImage(new Uri(@"/Icons;component/Imagens_32x32/atualizar32x32.png", UriKind.RelativeOrAbsolute));
            }
        }
        /// <summary>
        /// Empties the name, password and email and clears the sector combo, without touching the
        /// grid selection.
        /// </summary>
        private void LimpaCampos()
        {
            edtNome.Text = "";
            edtSenha.Password = "";
            edtEmail.Text = "";
            cbxSetor.SelectedIndex = -1;
        }
        /// <summary>
        /// A no-op while editing, so a grid selection change cannot overwrite values being typed.
        /// </summary>
        private void Restaurar()
        {
            if (Habilit == true) return;

            IsNumero = false;

            if (GridUsuario.SelectedItem == null)
            {
                // Setting SelectedIndex raises SelectionChanged, which calls Restaurar again. The
                // nested call fills the form, and this call then repeats the same steps.
                GridUsuario.SelectedIndex = 0;
            }

            var drv = GridUsuario.SelectedItem as global::ViewModel.classUsuarioSenha;
            if (drv != null)
            {
                IdUser = drv.id;
                edtNome.Text = drv.nome.ToString();
                // The password box is filled with crypto.Decrypt of the stored senha_cripto field.
                // Editar and the required-password check both rely on it.
                edtSenha.Password = crypto.Decrypt(drv.senha_cripto);
                edtEmail.Text = drv.email;
                imgEditar.Tag = "A";

                // Selects the combo item whose id_setor matches the user. If none matches, the
                // combo keeps its earlier selection.
                foreach (global::ViewModel.classSetor c in s_Setor.ListSetor)
                {
                    if (c.id_setor == drv.id_setor)
                    {
                        cbxSetor.SelectedItem = c;
                    }
                }
            }

            TipTilCancelar.Text = "Apagar um registro";
            TipDetalheCalcelar.Text = "Clique aqui para apagar este registro.\r\n\r\nObs.: Registros que já foram utilizados não podem ser apagados... ";
            imgCancelar.Source = new BitmapImage(new Uri(@"/Icons;component/Imagens_32x32/deletar_32x32.png", UriKind.RelativeOrAbsolute));
        }
        /// <summary>
        /// Builds a one-item JSON array for the web service, with every value as a quoted string.
        /// An empty email and a representative id of 0 become the text "null". For example, with
        /// IdUser 7, no email and no representative, it contains "id":"7", "email":"null" and
        /// "id_representante":"null".
        /// </summary>
        private String CriaStringJson()
        {
            string email = "null";
            if (!edtEmail.Text.Trim().Equals(""))
                email = edtEmail.Text.Trim();           

            return "[{\"id\":\"" + IdUser.ToString() + "\",\"nome\":\"" + edtNome.Text.Trim() + "\",\"id_setor\":\"" + IdSetor.ToString() + "\",\"senha\":\"" + s_user.MD5(edtSenha.Password.Trim()) + "\",\"senha_cripto\":\"" + crypto.Encrypt(edtSenha.Password.Trim()) + "\",\"email\":\"" + email + "\",\"id_representante\":\"" + (idRepresentante.ToString().Equals("0") ? "null" : idRepresentante.ToString()) + "\"}]";
        }
        /// <summary>
        /// Saves the edited fields through the web service or a direct UPDATE. It then copies them
        /// into the selected row object, refreshes the grid and selects the row with IdUser again.
        /// It returns AtualizarAoSair.
        /// </summary>
        private async Task<Boolean> Editar()
        {
            // Captured before saving. If nothing is selected, the assignments below throw, and the
            // catch at the end shows the error.
            var item = GridUsuario.SelectedItem as global::ViewModel.classUsuarioSenha;

            if (SharedVariables.apps.VersaoWeb)
            {
                // Se faz um webservice para atualizar o usuário Online e off-line
                var StringJson = CriaStringJson();
                try
                {
                    AtualizarAoSair = await wUsuario.InsertUpdateUser("UPDATE", StringJson);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.ToString());
                    return false;
                }
            }
            else
            {
                using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
                {
                    Conex1.Open();
                    // The UPDATE leaves both password columns unchanged, which fits the disabled
                    // password box in edit mode.
                    string UPDATE = "update usuarios set nome = @nome, id_setor = @id_setor, email = @email, id_representante = @id_representante WHERE id = @id";
                    using (NpgsqlCommand pgCom = new NpgsqlCommand(UPDATE, Conex1))
                    {
                        pgCom.Parameters.AddWithValue("nome", edtNome.Text.Trim());
                        pgCom.Parameters.AddWithValue("id_setor", IdSetor);
                        if (edtEmail.Text.Trim().Equals(""))
                            pgCom.Parameters.AddWithValue("email", DBNull.Value);
                        else
                            pgCom.Parameters.AddWithValue("email", edtEmail.Text.Trim());

                        if (idRepresentante == 0)
                            pgCom.Parameters.AddWithValue("id_representante", DBNull.Value);
                        else
                            pgCom.Parameters.AddWithValue("id_representante", idRepresentante);

                        pgCom.Parameters.AddWithValue("id", IdUser);

                        try
                        {
                            pgCom.ExecuteNonQuery();
                            AtualizarAoSair = true;
                        }
                        catch (Exception ex)
                        {
                            // The text usuarios_nome_key in the error message marks a duplicate
                            // name and gets its own message. Any other error returns false without
                            // a message.
                            if (ex.Message.Contains("usuarios_nome_key"))
                            {
                                edtNome.Focus();
                                MessageBox.Show("Este usuário já esta cadastrado!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            }
                            return false;
                        }
                    }
                }
            }
            try
            {
                // Updates the row in memory so the grid shows the change. btnOk reloads the whole
                // list right after, which replaces these objects.
                item.nome = edtNome.Text;
                item.id_setor = IdSetor;
                item.setor = cbxSetor.Text;
                item.email = edtEmail.Text.Trim();

                GridUsuario.Items.Refresh();

                foreach (global::ViewModel.classUsuarioSenha drv in GridUsuario.ItemsSource)
                {
                    if (drv.id == IdUser)
                    {
                        GridUsuario.SelectedItem = drv;
                        GridUsuario.ScrollIntoView(drv);
                        GridUsuario.Focus();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "SSL - Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            return AtualizarAoSair;
        }
        /// <summary>
        /// Inserts a new user. In the database path, a name that clashes with an inactive user
        /// reactivates that user instead. On success it adds the user to the cached list and, for
        /// sector id 16, grants a fixed set of permissions.
        /// </summary>
        private async Task<Boolean> Gravar()
        {
            int idReativado = 0;
            // Both password forms come from the trimmed password, s_user.MD5 for senha and
            // crypto.Encrypt for senha_cripto, before the path is chosen.
            String Senha = s_user.MD5(edtSenha.Password.Trim());
            String SenhaCripto = crypto.Encrypt(edtSenha.Password.Trim());

            if (SharedVariables.apps.VersaoWeb)
            {
                // Se faz um webservice para criar um novoo usuário Online e off-line
                var StringJson = CriaStringJson();
                try
                {
                   // The web path returns the service's result directly. The cached-list entry and
                   // the sector 16 permissions below are not applied on it.
                   return await wUsuario.InsertUpdateUser("INSERT", StringJson);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.ToString());
                    return false;
                }
            }
            else
            {
                using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
                {
                    Conex1.Open();
                    string INSERT = "insert into usuarios (nome, id_setor, senha, senha_cripto, email, id_representante) values (@nome, @id_setor, @senha, @senha_cripto, @email, @id_representante) ";
                    using (NpgsqlCommand pgCom = new NpgsqlCommand(INSERT, Conex1))
                    {
                        pgCom.Parameters.AddWithValue("nome", edtNome.Text.Trim());
                        pgCom.Parameters.AddWithValue("id_setor", IdSetor);
                        pgCom.Parameters.AddWithValue("senha", Senha);
                        pgCom.Parameters.AddWithValue("senha_cripto", SenhaCripto);
                        if (edtEmail.Text.Trim().Equals(""))
                            pgCom.Parameters.AddWithValue("email", DBNull.Value);
                        else
                            pgCom.Parameters.AddWithValue("email", edtEmail.Text.Trim());

                        if (idRepresentante == 0)
                            pgCom.Parameters.AddWithValue("id_representante", DBNull.Value);
                        else
                            pgCom.Parameters.AddWithValue("id_representante", idRepresentante);

                        try
                        {
                            pgCom.ExecuteNonQuery();
                            AtualizarAoSair = true;
                        }
                        catch (Exception ex)
                        {
                            if (ex.Message.Contains("usuarios_nome_key"))
                            {
                                // A duplicate name that belongs to an inactive user is
                                // reactivated. ReativaTrocaSenha starts on its own connection
                                // without being awaited, and the id is then read by name on this
                                // connection so the row can be added to the list.
                                if (await s_user.UserInativo(SharedVariables.apps.StrConn, edtNome.Text.Trim()))
                                {
                                    ReativaTrocaSenha();
                                    AtualizarAoSair = true;
                                    using (NpgsqlCommand pgId = new NpgsqlCommand("select id from usuarios where nome = @nome", Conex1))
                                    {
                                        pgId.Parameters.AddWithValue("nome", edtNome.Text.Trim());
                                        idReativado = Convert.ToInt32(pgId.ExecuteScalar());
                                    }
                                }
                                else   // se o cliente já existe como ativo, faz um alerta para fazer alguma modificação...
                                {
                                    // A duplicate name that belongs to an active user is refused,
                                    // and edit mode stays on.
                                    edtNome.Focus();
                                    MessageBox.Show("Este usuário já está cadastrado!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    return false;
                                }
                            }
                            else   // Se o error não for dessa tabela...
                            {
                                return false;
                            }
                        }
                    }
                }
                // Se estiver cheio...
                if (s_user.ListTodosUsuario != null && s_user.ListTodosUsuario.Count > 0)
                {
                    // A reactivated user keeps the id read above. Otherwise the result of
                    // MaxIdUser is taken as the new row's id.
                    var maxAge = idReativado != 0 ? idReativado : await s_user.MaxIdUser(SharedVariables.apps.StrConn);
                    s_user.ListTodosUsuario.Add(new global::ViewModel.classUsuarioSenha(maxAge, edtNome.Text.Trim(), IdSetor, NomeSetor, Senha, SenhaCripto, edtEmail.Text, "A", 0, 0, 0));
                    // quando cadastrar um usuário para o portal
                    // Aqui ele faz todas as permisões de usuario para o portal
                    if (IdSetor == 16)
                    {
                        int PRM_USER = await sPerm.IdFalconTelas("PRM_USER");
                        sPerm.InsertPermicaoUsuario(maxAge, PRM_USER, false);
                        int FNC = await sPerm.IdFalconTelas("FNC");
                        sPerm.InsertPermicaoUsuario(maxAge, FNC, false);
                        int FNC_REC = await sPerm.IdFalconTelas("FNC_REC");
                        sPerm.InsertPermicaoUsuario(maxAge, FNC_REC, false);
                        int FNC_PAG = await sPerm.IdFalconTelas("FNC_PAG");
                        sPerm.InsertPermicaoUsuario(maxAge, FNC_PAG, false);
                        int FNC_VSU_TOTAL_REC = await sPerm.IdFalconTelas("FNC_VSU_TOTAL_REC");
                        sPerm.InsertPermicaoUsuario(maxAge, FNC_VSU_TOTAL_REC, false);
                        int FNC_VSU_TOTAL_PAG = await sPerm.IdFalconTelas("FNC_VSU_TOTAL_PAG");
                        sPerm.InsertPermicaoUsuario(maxAge, FNC_VSU_TOTAL_PAG, false);
                        int FNC_EDITAR_REC = await sPerm.IdFalconTelas("FNC_EDITAR_REC");
                        sPerm.InsertPermicaoUsuario(maxAge, FNC_EDITAR_REC, false);
                        int FNC_ADC_REC = await sPerm.IdFalconTelas("FNC_ADC_REC");
                        sPerm.InsertPermicaoUsuario(maxAge, FNC_ADC_REC, false);
                        int FNC_BAIXAR_REC = await sPerm.IdFalconTelas("FNC_BAIXAR_REC");
                        sPerm.InsertPermicaoUsuario(maxAge, FNC_BAIXAR_REC, false);
                        int FNC_EDITAR_PAG = await sPerm.IdFalconTelas("FNC_EDITAR_PAG");
                        sPerm.InsertPermicaoUsuario(maxAge, FNC_EDITAR_PAG, false);
                        int FNC_ADC_PAG = await sPerm.IdFalconTelas("FNC_ADC_PAG");
                        sPerm.InsertPermicaoUsuario(maxAge, FNC_ADC_PAG, false);
                        int FNC_BAIXAR_PAG = await sPerm.IdFalconTelas("FNC_BAIXAR_PAG");
                        sPerm.InsertPermicaoUsuario(maxAge, FNC_BAIXAR_PAG, false);
                        int FNC_VSU_FLUXO_CX = await sPerm.IdFalconTelas("FNC_VSU_FLUXO_CX");
                        sPerm.InsertPermicaoUsuario(maxAge, FNC_VSU_FLUXO_CX, false);
                        int FNC_VSU_CONT_CTB = await sPerm.IdFalconTelas("FNC_VSU_CONT_CTB");
                        sPerm.InsertPermicaoUsuario(maxAge, FNC_VSU_CONT_CTB, false);
                        int FNC_VSU_DESP_REC = await sPerm.IdFalconTelas("FNC_VSU_DESP_REC");
                        sPerm.InsertPermicaoUsuario(maxAge, FNC_VSU_DESP_REC, false);
                        int PDV_DESCONTO = await sPerm.IdFalconTelas("PDV_DESCONTO");
                        sPerm.InsertPermicaoUsuario(maxAge, PDV_DESCONTO, false);
                        int PDV_EXCLUIR = await sPerm.IdFalconTelas("PDV_EXCLUIR");
                        sPerm.InsertPermicaoUsuario(maxAge, PDV_EXCLUIR, false);
                        int PDV_EXCL_PROD = await sPerm.IdFalconTelas("PDV_EXCL_PROD");
                        sPerm.InsertPermicaoUsuario(maxAge, PDV_EXCL_PROD, false);
                        int NFE_CANCEL = await sPerm.IdFalconTelas("NFE_CANCEL");
                        sPerm.InsertPermicaoUsuario(maxAge, NFE_CANCEL, false);
                        int NFE_EXCLUIR = await sPerm.IdFalconTelas("NFE_EXCLUIR");
                        sPerm.InsertPermicaoUsuario(maxAge, NFE_EXCLUIR, false);
                        int PDT_VSU_CUSTO = await sPerm.IdFalconTelas("PDT_VSU_CUSTO");
                        sPerm.InsertPermicaoUsuario(maxAge, PDT_VSU_CUSTO, false);
                        int PDT_VSU_LUCRO = await sPerm.IdFalconTelas("PDT_VSU_LUCRO");
                        sPerm.InsertPermicaoUsuario(maxAge, PDT_VSU_LUCRO, false);
                        int PDG_ESTOQUE = await sPerm.IdFalconTelas("PDG_ESTOQUE");
                        sPerm.InsertPermicaoUsuario(maxAge, PDG_ESTOQUE, false);
                    }
                }
                // Returns true for both a fresh insert and a reactivation.
                return true;
            }
            
        }
        /// <summary>
        /// Updates the row matched by name: new sector, email, both password forms and status 'A'.
        /// id_representante is not changed. Errors are shown in a message box and not passed to the
        /// caller.
        /// </summary>
        public async void ReativaTrocaSenha()
        {
            String Senha = s_user.MD5(edtSenha.Password.Trim());
            String SenhaCripto = crypto.Encrypt(edtSenha.Password.Trim());

            string UPDATE = "update usuarios set id_setor = @id_setor, email = @email"
                + ", senha = @senha, senha_cripto = @senha_cripto, status='A' "
                + "WHERE nome = @nome;";

            try
            {
                using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
                {
                    await Conex1.OpenAsync();
                    using (NpgsqlCommand pgCom = new NpgsqlCommand(UPDATE, Conex1))
                    {
                        pgCom.Parameters.AddWithValue("id_setor", IdSetor);
                        if (edtEmail.Text.Trim().Equals(""))
                            pgCom.Parameters.AddWithValue("email", DBNull.Value);
                        else
                            pgCom.Parameters.AddWithValue("email", edtEmail.Text.Trim());
                        pgCom.Parameters.AddWithValue("senha", Senha);
                        pgCom.Parameters.AddWithValue("senha_cripto", SenhaCripto);
                        pgCom.Parameters.AddWithValue("nome", edtNome.Text.Trim());

                        await pgCom.ExecuteNonQueryAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        private void GridUsuario_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Hands the wheel event to ViewModel.mouse.PreviewMouseWheel for the grid.
            global::ViewModel.mouse.PreviewMouseWheel(GridUsuario, e);
        }
        /// <summary>
        /// KeyDown runs before the key's character is added. So when the text has exactly one
        /// character, that first character decides numeric mode: typing "1" then "2" sets IsNumero
        /// on the second key.
        /// </summary>
        private void EdtNome_KeyDown(object sender, KeyEventArgs e)
        {  
            if (edtNome.Text.Length == 1)
            {
                try
                {
                    int id = Convert.ToInt32(edtNome.Text.Trim());
                    IsNumero = true;
                }
                catch (Exception)
                {
                    IsNumero = false;
                }
            }

            // In numeric mode, digit keys from the top row and the keypad pass through, and every
            // other key is marked handled.
            if (IsNumero == true)
            {
                if (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9) // Teclas desde numero 0 teclado numerico
                {
                    e.Handled = false;
                }
                else if (e.Key >= Key.D0 && e.Key <= Key.D9) // Teclas desde numero 0 teclado normal
                {
                    e.Handled = false;
                }
                else
                    e.Handled = true;
            }
        }
        private void EdtNome_KeyUp(object sender, KeyEventArgs e)
        {
            // Backspace is left alone so that deleting does not add separators again.
            if (e.Key == Key.Back)
            {  // Se for backspace, mais a digitos não faz nada...
            }
            else
            {
                // Enter and Tab both move focus to the next control.
                if (e.Key == Key.Return)
                {
                    UIElement element = sender as UIElement;
                    if (element != null) element.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                }
                if (e.Key == Key.Tab)
                {
                    UIElement element = sender as UIElement;
                    if (element != null) element.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                }

                // Aqui faz o formato de um cpf ou cnpj
                if (IsNumero == true)    // Entra... i é um numero(cpf ou cnpj)...
                {
                    // Adds separators at fixed lengths while typing digits. For example, "12"
                    // becomes "12.", "12.345" becomes "12.345.", "12.345.678" becomes
                    // "12.345.678/", and "12.345.678/0001" becomes "12.345.678/0001-".
                    if (edtNome.Text.Length == 2)
                    {
                        edtNome.Text = edtNome.Text + ".";
                        edtNome.Select(edtNome.Text.Length, 0);
                    }
                    else if (edtNome.Text.Length == 6)
                    {
                        edtNome.Text = edtNome.Text + ".";
                        edtNome.Select(edtNome.Text.Length, 0);
                    }
                    else if (edtNome.Text.Length == 10)
                    {
                        edtNome.Text = edtNome.Text + "/";
                        edtNome.Select(edtNome.Text.Length, 0);
                    }
                    else if (edtNome.Text.Length == 15)
                    {
                        edtNome.Text = edtNome.Text + "-";
                        edtNome.Select(edtNome.Text.Length, 0);
                    }
                }
            }
        }
        private void EdtNome_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // Numeric mode is decided again from the whole text on leaving the box, because
                // the key handlers only look at the first character.
                Convert.ToInt64(Aux.SemFormatacao(edtNome.Text));
                IsNumero = true;
            }
            catch (Exception)
            {
                IsNumero = false;
            }

            if (IsNumero == true)
            {
                // faz um formato de cpf e cnpj
                if (edtNome.Text.Replace(".", "").Replace("-", "").Replace("/", "").Length == 11)
                {
                    // 11 digitos, formão de CPF
                    edtNome.Text = Convert.ToUInt64(Aux.SemFormatacao(edtNome.Text)).ToString(@"000\.000\.000\-00");
                }
                else
                {
                    // 14 digitos, formato de CNPJ
                    if (!edtNome.Text.Trim().Equals(""))
                    {
                        // Any other length is padded into the CNPJ mask. For example, "12345"
                        // becomes "00.000.000/0123-45".
                        edtNome.Text = Convert.ToUInt64(Aux.SemFormatacao(edtNome.Text)).ToString(@"00\.000\.000\/0000\-00");
                    }
                }
            }
        }
        private void GridUsuario_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Every selection change reloads the form. Restaurar itself skips this while editing.
            Restaurar();
        }
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Setting DialogResult requires the window to have been opened with ShowDialog.
            // Otherwise WPF throws InvalidOperationException.
            this.DialogResult = AtualizarAoSair;
        }
    }
}
