/*
 * Collects a customer name, CPF or CNPJ, phone and birth date for one sales document and writes
 * them to that document's nfe_cabecalho row. PassaId must be called first with the row id: it
 * fills the fields from the document and from the client and phone lookups. Key handlers mask and
 * reformat the CPF/CNPJ text, filter input and move focus along a fixed chain of fields, while
 * window-level shortcuts open a client search, cancel or save. Salvar validates the fields, may
 * insert a CLIFOR row and a phone row, then updates the document, and on success sets DialogResult
 * to true. Every path shares id_clifor, which stays 0 while no client is linked.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ViewModel;
using EvreVik.Selects;

namespace EvreVik.Custom_Dialog
{
    /// <summary>
    /// Interaction logic for DialogInfoNameCPF.xaml
    /// </summary>
    public partial class DialogInfoNameCPF : Window
    {
        /// <summary>
        /// Runs the INSERT and UPDATE statements built in Salvar; ExcSql's bool result decides
        /// whether the dialog closes.
        /// </summary>
        ClassUpdate sql = new ClassUpdate();

        SelectsPDV sPDV     = new SelectsPDV();
        SelectFone sFone    = new SelectFone();
        App app             = Application.Current as App;
        SelectsClifor Clifor= new SelectsClifor();
        classAuxiliarTelas Aux = new classAuxiliarTelas();   
     
        /// <summary>
        /// Set when a key goes down on the Cancel button; the next Tab handled by the name box's
        /// KeyUp or KeyDown skips its focus move once and clears the flag.
        /// </summary>
        bool flgCancel = false;
        /// <summary>
        /// Guards Salvar against running twice while its awaits are pending, since Enter, Ctrl+O, O
        /// and the OK button all call it.
        /// </summary>
        bool flgSalvando = false;

        /// <summary>
        /// Id of the nfe_cabecalho row being edited, used in the WHERE clause of the final UPDATE.
        /// </summary>
        int id_nfe = 0;
        /// <summary>
        /// Client id linked to the document; 0 means none, which makes Salvar look the client up or
        /// insert one, and leaves id_destinatario out of the UPDATE.
        /// </summary>
        int id_clifor = 0;

        public DialogInfoNameCPF()
        {
            InitializeComponent();           
            // The name box gets focus first, and the shortcut panel starts hidden until Ctrl+A
            // shows it.
            edtNomeCliente.Focus();
            Atalhos.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Loads the document's current CPF/CNPJ and name, then its phone and birth date. It
        /// expects BuscaCNPJeNome to return "cnpj|name"; a result with no pipe leaves Valor with
        /// one element, so Valor[1] throws.
        /// </summary>
        public async void PassaId( int _id_nfe )
        {
            id_nfe = _id_nfe;

            var CNPJeNome = await sPDV.BuscaCNPJeNome( SharedVariables.apps.StrConn, id_nfe );

            string[] Valor = CNPJeNome.Split('|');

            edtCpfCNPJ.Text = Valor[0];
            edtNomeCliente.Text = Valor[1];

            // Not awaited, so the phone lookup runs alongside the birth-date lookup below.
            BuscaTelefone();           

            // Searches clients of kind "C" by the loaded CPF/CNPJ; when several have a birth date,
            // the last one in the list fills the fields.
            await Clifor.ListaClifor(SharedVariables.apps.StrConn, "C", "CNPJ-CPF", edtCpfCNPJ.Text);
            foreach (var c in Clifor.ListClifor)
            {
                if (!c.data_nascto.Equals(""))
                {
                    // Expects the stored date as day/month/year, e.g. "05/03/1990" gives day 05,
                    // month 03, year 1990.
                    var Data = c.data_nascto.Split('/');
                    edtDia.Text = Data[0];
                    edtMes.Text = Data[1];
                    edtAno.Text = Data[2];
                }                                  
            }
        }

        /// <summary>
        /// Resolves id_clifor from the CPF/CNPJ text, then shows a phone for that client. When
        /// ListFone has several entries the last one wins, and an empty list leaves the DDD and
        /// phone boxes unchanged.
        /// </summary>
        private async void BuscaTelefone()
        {
            id_clifor = await Clifor.BuscaIdByCNPJ(SharedVariables.apps.StrConn, edtCpfCNPJ.Text);

            await sFone.ListaFone(SharedVariables.apps.StrConn, id_clifor, -1);
            foreach (var c in sFone.ListFone)
            {
                edtDDD.Text = c.ddd;
                edtFone.Text = c.numerofone;
            }
        }

        void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        private void EdtNomeCliente_KeyUp(object sender, KeyEventArgs e)
        {
            switch ( e.Key )
            {
                case Key.Back:
                    break;

                // Enter in the name box moves focus on to the next control.
                case Key.Return:
                    (sender as UIElement).MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                    e.Handled = false;
                    break;

                case Key.Tab:
                    e.Handled = true;                    
                    
                    // A Tab that follows a key press on Cancel is swallowed once, so focus stays
                    // on the name box after BtnCancelar_KeyDown moved it there.
                    if ( flgCancel == false )
                        (sender as UIElement).MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                    else                   
                        flgCancel = false;                                            
                    
                    break;

                default:
                    break;
            }
        }

        private void EdtNomeCliente_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Tab:
                    e.Handled = true;

                    if (flgCancel == false)
                        (sender as UIElement).MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                    else
                        flgCancel = false;

                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Marks Tab as handled here and jumps straight to the CPF/CNPJ box.
        /// </summary>
        private void EdtNomeCliente_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Tab:
                    edtCpfCNPJ.Focus();
                    e.Handled = true;
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Builds the CNPJ mask while digits are typed: lengths 2, 6, 10 and 15 get '.', '.', '/'
        /// and '-'. For example "12" becomes "12.", "12.345" becomes "12.345.", "12.345.678"
        /// becomes "12.345.678/" and "12.345.678/0001" becomes "12.345.678/0001-". A CPF typed this
        /// way is reformatted later by CorrigeCPF.
        /// </summary>
        private void edtCpfCNPJ_KeyUp(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Back:
                    // Backspace adds no separator, so deleting past a mark does not put it
                    // straight back.
                    e.Handled = true;                    
                    break;

                default:
                    // Enter saves before the mask step below runs on the current text.
                    if (e.Key == Key.Return)
                        Salvar();

                    if (edtCpfCNPJ.Text.Length == 2)
                    {
                        edtCpfCNPJ.Text += ".";
                        // Moves the caret to the end after the text is replaced, so typing
                        // continues after the new separator.
                        edtCpfCNPJ.Select(edtCpfCNPJ.Text.Length, 0);
                    }
                    else if (edtCpfCNPJ.Text.Length == 6)
                    {
                        edtCpfCNPJ.Text += ".";
                        edtCpfCNPJ.Select(edtCpfCNPJ.Text.Length, 0);
                    }
                    else if (edtCpfCNPJ.Text.Length == 10)
                    {
                        edtCpfCNPJ.Text += "/";
                        edtCpfCNPJ.Select(edtCpfCNPJ.Text.Length, 0);
                    }
                    else if (edtCpfCNPJ.Text.Length == 15)
                    {
                        edtCpfCNPJ.Text += "-";
                        edtCpfCNPJ.Select(edtCpfCNPJ.Text.Length, 0);
                    }
                    break;
            }
        }

        private void edtCpfCNPJ_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Tab:
                    edtDDD.Focus();
                    e.Handled = true;
                    break;

                default:
                    // Only top-row and numpad digits get through; every other key except Tab is
                    // marked handled here, and the KeyUp handler adds the separators.
                    if ( e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9 )
                        e.Handled = false;
                    else if (e.Key >= Key.D0 && e.Key <= Key.D9)
                        e.Handled = false;
                    else
                        e.Handled = true;
                    break;
            }
        }

        private void EdtCpfCNPJ_LostFocus(object sender, RoutedEventArgs e)
        {
            CorrigeCPF();            
        }

        /// <summary>
        /// Normalises the CPF/CNPJ text and then refreshes the phone. Empty text becomes the
        /// placeholder "___.___.___-__". Otherwise the text without separators is parsed as a
        /// number: 11 digits are laid out as a CPF ("123.456.789/01" becomes "123.456.789-01"), and
        /// any other count as a CNPJ, left-padded with zeros ("123" becomes "00.000.000/0001-23").
        /// </summary>
        private void CorrigeCPF()
        {
            if( edtCpfCNPJ.Text.Equals("") ) edtCpfCNPJ.Text = "___.___.___-__";
            try
            {
                if (!edtCpfCNPJ.Text.Equals("___.___.___-__"))
                {
                    //QTD de digitos para CPF é 11
                    if (edtCpfCNPJ.Text.Replace(".", "").Replace("-", "").Replace("/", "").Length == 11)
                    {
                        // Parsing to a number and formatting with zero placeholders brings back
                        // leading zeros, e.g. "01234567890" becomes "012.345.678-90".
                        edtCpfCNPJ.Text = Convert.ToUInt64(edtCpfCNPJ.Text.Replace(".", "").Replace("-", "").Replace("/", "")).ToString(@"000\.000\.000\-00");
                    }
                    //qtd de digitos para CNPJ é 14
                    else
                    {
                        if (!edtCpfCNPJ.Text.Trim().Equals(""))
                        {
                            edtCpfCNPJ.Text = Convert.ToUInt64(edtCpfCNPJ.Text.Replace(".", "").Replace("-", "").Replace("/", "")).ToString(@"00\.000\.000\/0000\-00");
                        }
                    }
                }
                // Only reached when parsing worked, so invalid text shows the message and skips
                // the phone lookup.
                BuscaTelefone();
            }
            catch (Exception)
            {
                // Also shown when the digits overflow UInt64 or the text holds non-digit
                // characters, because Convert.ToUInt64 throws for either.
                MessageBox.Show("O CPF ou CNPJ informado não é válido", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        private void EdtCpfCNPJ_GotFocus(object sender, RoutedEventArgs e)
        {
            // Clears the placeholder on focus or click so typing starts on an empty box;
            // CorrigeCPF puts it back when the box is left empty.
            if (edtCpfCNPJ.Text.Equals("___.___.___-__")) edtCpfCNPJ.Text = "";
        }

        private void EdtCpfCNPJ_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (edtCpfCNPJ.Text.Equals("___.___.___-__")) edtCpfCNPJ.Text = "";
        }

        private void BtnCancelar_Click(object sender, RoutedEventArgs e)
        {
            Cancelar();
        }

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            Salvar();
        }

        /// <summary>
        /// Doubles single quotes so that names like "D'AVILA" stay inside the quoted SQL literal;
        /// null becomes an empty string.
        /// </summary>
        private static string EscapaSql(string valor)
        {
            return valor == null ? "" : valor.Replace("'", "''");
        }

        /// <summary>
        /// Validates the fields, links or creates the client, stores the phone, then updates the
        /// document; each early return clears flgSalvando so the user can correct the field and
        /// save again.
        /// </summary>
        private async void Salvar()
        {
            if (flgSalvando) return;
            flgSalvando = true;

            // Stays the SQL keyword null unless both day and month are filled.
            string strData = "null";
            if (!edtDia.Text.Trim().Equals("") && !edtMes.Text.Trim().Equals(""))
            {
                strData = "";
                strData += edtDia.Text.Trim() + "/" + edtMes.Text.Trim();
                
                // When the year is blank or StringToInt gives 0 the year is written as "/01";
                // otherwise day 5, month 3, year 1990 gives "5/3/1990" before the helpers convert
                // and re-format it.
                if (edtAno.Text.Trim().Equals("") || Aux.StringToInt( edtAno.Text ) == 0)
                    strData += "/01";
                else
                    strData += "/" + edtAno.Text.Trim();

                // Wraps the formatted date in quotes so it can be concatenated into the INSERT as
                // a literal.
                strData = "'" + Aux.FormatData_MMddyyyy(Aux.ConverterParaData(strData)) + "'";
            }

            //Apenas se não for branco o campo cpf_cnpj
            if (!edtCpfCNPJ.Text.Trim().Equals("") && !edtCpfCNPJ.Text.Trim().Equals("___.___.___-__"))
            {
                // A blank box or the placeholder skips validation, so a document can be saved
                // without a CPF/CNPJ.
                if (!Aux.ValidaCPF_CNPJ(edtCpfCNPJ.Text.Trim()))
                {
                    MessageBox.Show("O CPF ou CNPJ informado não é válido", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    flgSalvando = false;
                    return;
                }
                //FORMATA CPF ou CNPJ
                CorrigeCPF();     
            }

            // The phone and client inserts below only run while gridAux is visible, so the DDD
            // check applies only then.
            if (gridAux.IsVisible)
            {
                if (!edtFone.Text.Trim().Equals("") && edtDDD.Text.Trim().Equals(""))
                {
                    MessageBox.Show("O DDD é de preenchimento obrigatório!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    edtDDD.Focus();
                    flgSalvando = false;
                    return;
                }
            }

            string tipojuridico = "";
            // A formatted CNPJ is 18 characters ("00.000.000/0000-00"); anything else, including a
            // 14-character CPF or the placeholder, is treated as a natural person "F".
            if (edtCpfCNPJ.Text.Length == 18)
            {
                tipojuridico = "J";
            }
            else
            {
                tipojuridico = "F";
            }

            SharedVariables.apps.ValorCashBack = await Clifor.BuscaValorCashBack(SharedVariables.apps.StrConn, edtCpfCNPJ.Text.Trim());

            // With no linked client, the first step is a lookup across all client kinds; when
            // several match, the last match sets id_clifor and the shortened name.
            if (id_clifor == 0 && !edtCpfCNPJ.Text.Trim().Equals("___.___.___-__"))
            {
                await Clifor.ListaClifor(SharedVariables.apps.StrConn, "TODOS", "CNPJ-CPF", edtCpfCNPJ.Text.Trim());
                if (Clifor.ListClifor != null && Clifor.ListClifor.Count > 0)
                {
                    foreach ( var c in Clifor.ListClifor )
                    {
                        id_clifor = c.id_clifor;                        
                        edtNomeCliente.Text = AjustaNome( c.razaosocial );                                            
                    }
                }
               else
                {
                    if( gridAux.IsVisible)
                    {
                        // Creates the client with fixed values for cad_cliente, cfop and indfinal
                        // and the state from SharedVariables; strData is either null or a quoted
                        // date.
                        await sql.ExcSql(SharedVariables.apps.StrConn, "INSERT INTO CLIFOR (cnpj_cpf, tipojuridico, razaosocial, cad_cliente, uf, cfop, data_nascto, indfinal) " +
                            "VALUES ('" + EscapaSql(edtCpfCNPJ.Text) + "','" + tipojuridico + "', '" + EscapaSql(edtNomeCliente.Text) + "', 'T', '" + SharedVariables.apps.MeuEstado + "', '5102', " + strData + ", '1'); ");
                    
                        // Takes the highest id as the new client's id, which relies on the row
                        // just inserted having the highest id.
                        id_clifor = await Clifor.MaxId(SharedVariables.apps.StrConn);
                    }
                }
            }

            if (!edtFone.Text.Trim().Equals("") && !edtDDD.Text.Trim().Equals(""))
            {
                if (gridAux.IsVisible)
                {
                    // Adds the phone only when VerificaFoneExiste reports 0 for this client and
                    // number, so saving again does not duplicate it.
                    if (await sFone.VerificaFoneExiste(SharedVariables.apps.StrConn, id_clifor, edtFone.Text.Trim()) == 0)
                    {
                        await sql.ExcSql(SharedVariables.apps.StrConn, "INSERT INTO clifor_fone(id_clifor, codtipofone, ddd, numerofone, f_contato, f_setor) " +
                        "VALUES('" + id_clifor.ToString() + "', '3', '" + EscapaSql(edtDDD.Text.Trim()) + "','" + EscapaSql(edtFone.Text.Trim()) + "','" + EscapaSql(edtNomeCliente.Text) + "', '17'); ");
                    }                        
              
                }
            }

            // The placeholder or a blank box is stored as SQL null rather than as text.
            string CNPJ; if (edtCpfCNPJ.Text.Trim().Equals("___.___.___-__") || edtCpfCNPJ.Text.Trim().Equals("")) CNPJ = "null"; else CNPJ = "'" + EscapaSql(edtCpfCNPJ.Text.Trim()) + "'";            
            string Cliente; if (edtNomeCliente.Text.Trim().Equals("")) Cliente = "null"; else Cliente = "'" + EscapaSql(edtNomeCliente.Text.Trim()) + "'";

            string UPDATE;
            // Without a client only the CPF/CNPJ and display name are written; with one,
            // id_destinatario and dest_razao_social are set as well.
            if (id_clifor == 0)
                UPDATE = "update nfe_cabecalho set dest_cnpj_cpf =" + CNPJ + ", pdv_nome_cliente =" + Cliente + " where id='" + id_nfe.ToString() + "'";
            else
                UPDATE = "update nfe_cabecalho set dest_cnpj_cpf =" + CNPJ + ", id_destinatario='" + id_clifor.ToString() + "', dest_razao_social='" + EscapaSql(edtNomeCliente.Text.Trim()) + "', pdv_nome_cliente =" + Cliente + " where id='"+id_nfe.ToString()+"'";

            bool gravou = await sql.ExcSql(SharedVariables.apps.StrConn, UPDATE);
            // Cleared before the result is checked, so a failed UPDATE leaves the dialog open and
            // ready for another attempt.
            flgSalvando = false;
            if (gravou == true)
            {
                SharedVariables.apps.DestinatarioCNPJ = edtCpfCNPJ.Text.Trim();
                // Setting DialogResult on a window shown with ShowDialog closes it and returns
                // true to the caller.
                DialogResult = true;
            }             
        }

        /// <summary>
        /// Shows the full razão social in txtAjuda and returns it cut to whole words within 30
        /// characters. Each word counts its length plus one space. For "COMERCIO DE ALIMENTOS BOA
        /// VISTA LTDA" the totals are 9, 12, 22, 26, 32 and 37, so the result is "COMERCIO DE
        /// ALIMENTOS BOA". Once the total passes 30 no later word is added, even a short one.
        /// </summary>
        private string AjustaNome(string RazaoSocial)
        {
            var Retorno = "";
            txtAjuda.Text = RazaoSocial;
            if (RazaoSocial.Length > 30)
            {
                int x = 0;
                string[] Palavras = RazaoSocial.Split(' ');
                for (int i = 0; i < Palavras.Length; i++)
                {
                    x += Palavras[i].Length + 1;
                    if (x < 30 || x == 30)
                    {
                        Retorno += Palavras[i] + " ";
                    }                        
                }
            }
            else Retorno = RazaoSocial;

            return Retorno.Trim();
        }

        private void BtnCancelar_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            flgCancel = true;
        }

        /// <summary>
        /// Keeps the key from acting on the button and sends focus back to the name box; flgCancel
        /// then stops the following Tab from leaving it.
        /// </summary>
        private void BtnCancelar_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;
            edtNomeCliente.Focus();
        }

        /// <summary>
        /// Clears the linked client and the name, then closes with DialogResult false. Setting
        /// DialogResult throws when the window was not shown with ShowDialog, and the empty catch
        /// swallows that.
        /// </summary>
        private void Cancelar()
        {
            try
            {
                id_clifor = 0;
                edtNomeCliente.Text = "";
                DialogResult = false;
            }
            catch (Exception)
            {
            }

        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                // The first Escape hides the shortcut panel when it is showing; Escape with the
                // panel hidden closes the window.
                case Key.Escape:
                    e.Handled = true;
                    if ( !Atalhos.IsVisible ) Close();                    
                    Atalhos.Visibility = Visibility.Collapsed;
                    break;

                default:
                    if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && e.Key == Key.A)
                    {
                        e.Handled = true;
                        Atalhos.Visibility = Visibility.Visible;
                    }

                    if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && e.Key == Key.P)
                    {
                        e.Handled = true;
                        BuscaCliente();
                    }

                    // Ctrl+S and Ctrl+C both cancel.
                    if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && (e.Key == Key.S || e.Key == Key.C))
                    {
                        e.Handled = true;
                        Cancelar();
                    }

                    if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && e.Key == Key.O)
                    {
                        e.Handled = true;
                        Salvar();
                    }
                    else if (!edtNomeCliente.IsFocused && (Keyboard.Modifiers & ModifierKeys.Control) != ModifierKeys.Control)
                    {
                        if (e.Key == Key.P)
                        {
                            e.Handled = true;
                            BuscaCliente();
                        }
                        if (e.Key == Key.S || e.Key == Key.C)
                        {
                            e.Handled = true;
                            Cancelar();
                        }

                        if (e.Key == Key.Return || e.Key == Key.O)
                        {
                            e.Handled = true;
                            Salvar();
                        }
                        else
                        {
                            // Runs for every key other than Enter and O, including P, S and C, so
                            // after those actions the key is left unhandled and still reaches the
                            // focused control.
                            e.Handled = false;
                        }
                    }

                    break;
            }
        }

        private void btnAddCliente_Click(object sender, RoutedEventArgs e)
        {
            BuscaCliente();
        }

        /// <summary>
        /// Tab goes from DDD to phone; every other key goes to EditBox.ApenasNumerosInteiros.
        /// </summary>
        private void edtDDD_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Tab:
                    e.Handled = true;
                    edtFone.Focus();
                    break;

                default:
                    global::ViewModel.EditBox.ApenasNumerosInteiros(e);
                    break;
            }
        }

        private void edtDDD_KeyUp(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// Tab goes from phone to day, and ApenasNumerosInteiros runs after the switch, so it also
        /// receives the Tab.
        /// </summary>
        private void edtFone_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Tab:
                    e.Handled = true;
                    edtDia.Focus();
                    break;
            }
            global::ViewModel.EditBox.ApenasNumerosInteiros(e);
        }

        private void edtFone_KeyUp(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// Moves to the month box once the day has two characters; the month box moves on to the
        /// year the same way.
        /// </summary>
        private void edtDia_KeyUp(object sender, KeyEventArgs e)
        {
            if (edtDia.Text.Trim().Length == 2)
                edtMes.Focus();
        }

        private void edtMes_KeyUp(object sender, KeyEventArgs e)
        {
            if (edtMes.Text.Trim().Length == 2)
                edtAno.Focus();
        }

        private void edtAno_KeyUp(object sender, KeyEventArgs e)
        {
        }

        private void edtDia_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Tab:
                    e.Handled = true;
                    edtMes.Focus();
                    break;
            }

            global::ViewModel.EditBox.ApenasNumerosInteiros(e);
        }

        private void edtMes_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Tab:
                    e.Handled = true;
                    edtAno.Focus();
                    break;

            }

            global::ViewModel.EditBox.ApenasNumerosInteiros(e);
        }

        /// <summary>
        /// Tab from the year box lands on OK, which ends the chain name, CPF/CNPJ, DDD, phone, day,
        /// month, year.
        /// </summary>
        private void edtAno_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Tab:
                    e.Handled = true;
                    btnOK.Focus();
                    break;
            }

            global::ViewModel.EditBox.ApenasNumerosInteiros(e);
        }

        /// <summary>
        /// Opens the client search with the same owner as this dialog. When it returns true, the
        /// dialog is filled from app.Clifor, stopping at the first null entry. With several entries
        /// the last one sets id_clifor, cash back, name, CPF/CNPJ, birth date and phone.
        /// </summary>
        async void BuscaCliente()
        {
            BuscaClifor Cad_Clifor = new BuscaClifor() { Owner = Owner };
            Cad_Clifor.Topmost = true;
            Cad_Clifor.ParametroInicial("C", "NFe", false);

            if (Cad_Clifor.ShowDialog() == true)
            {
                foreach (ViewModel.classListClifor c in app.Clifor)
                {
                    if (c == null) break;
                    id_clifor = c.id_clifor;
                    SharedVariables.apps.ValorCashBack = await Clifor.BuscaValorCashBack(SharedVariables.apps.StrConn, c.cnpj_cpf);
                    
                    edtNomeCliente.Text = AjustaNome(c.razaosocial);
                    edtCpfCNPJ.Text = c.cnpj_cpf;

                    if (!string.IsNullOrEmpty(c.data_nascto))
                    {
                        // ConverterParaData is called once for each part, so all three parts come
                        // from the same stored text.
                        edtDia.Text = Aux.ConverterParaData(c.data_nascto).Day.ToString();
                        edtMes.Text = Aux.ConverterParaData(c.data_nascto).Month.ToString();
                        edtAno.Text = Aux.ConverterParaData(c.data_nascto).Year.ToString();
                    }

                    // Shows a phone for the chosen client; with several phones the last entry in
                    // ListFone wins.
                    await sFone.ListaFone(SharedVariables.apps.StrConn, id_clifor, -1);
                    foreach (var f in sFone.ListFone)
                    {
                        edtDDD.Text = f.ddd;
                        edtFone.Text = f.numerofone;
                    }
                }
            }                  
        }

    }
}
