/*
 * Search dialog for registered parties (client, supplier, representative, carrier and, optionally,
 * accountant) that returns the picked row through SharedVariables.apps and app.Clifor. The caller
 * must call ParametroInicial after construction, because the constructor only sets up the compact
 * layout. ParametroInicial sets the party type, the title, the filter panel and the first
 * unfiltered load. The check boxes form one exclusive group that sets TipoCad, which every later
 * PESQUISAR call passes to s_clifor.ListaClifor. Window_PreviewKeyDown maps letter and Ctrl+letter
 * shortcuts onto the same actions, and OKSair is the only path that records a selection.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ViewModel;
using EvreVik.Selects;
using EvreVik;
using EvreVik.ViewModel;

namespace EvreVik
{
    /// <summary>
    /// Interaction logic for BuscaClifor.xaml
    /// </summary>
    public partial class BuscaClifor : Window
    {
        App app = System.Windows.Application.Current as App;
        SelectsClifor s_clifor = new SelectsClifor();
        /// <summary>
        /// Party-type code sent with every query: "C", "F", "R", "T" or "MC". It stays empty until
        /// ParametroInicial or a check box sets it.
        /// </summary>
        string TipoCad = "";
        /// <summary>
        /// Starts in the compact layout: the accountant box is hidden, the filter group is 110 high
        /// and the shortcut panel is hidden; ParametroInicial may enlarge it.
        /// </summary>
        public BuscaClifor()
        {
            InitializeComponent();
            chkContador.Visibility = System.Windows.Visibility.Collapsed;
            gpBusca.Height = 110;
            Atalhos.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Checking a box here also fires its Checked handler, which sets the same TipoCad and
        /// title again. A TipoCad other than the four letters leaves the title and boxes unchanged
        /// but is still used for the query. The filter group is shown only when TipoTela is "NFe".
        /// The grid is then filled with the unfiltered "SEM_BUSCA" list.
        /// </summary>
        public async void ParametroInicial(string _TipoCad,string TipoTela,bool BuscaContador = false)
        {
            TipoCad = _TipoCad;
            if (BuscaContador)
            {
                // The taller group makes room for the accountant box.
                this.gpBusca.Height = 150;
                this.chkContador.Visibility = System.Windows.Visibility.Visible;
            }
            if (TipoCad.Equals("C"))
            {
                this.Title = "Busca Cliente";
                this.chkCliente.IsChecked = true;
            }
            else if (TipoCad.Equals("F"))
            {
                this.Title = "Busca Fornecedor";
                this.chkFornecedor.IsChecked = true;
            }
            else if (TipoCad.Equals("R"))
            {
                this.Title = "Busca Representante";
                this.chkRep.IsChecked = true;
            }
            else if (TipoCad.Equals("T"))
            {
                this.Title = "Busca Transportador";
                this.chkTransp.IsChecked = true;
            }

            if (TipoTela.Equals("NFe"))
            {
                gpBusca.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                gpBusca.Visibility = System.Windows.Visibility.Collapsed;
            }
             GridClifor.ItemsSource = await s_clifor.ListaClifor(SharedVariables.apps.StrConn, TipoCad, "SEM_BUSCA", "");
        }

        private void btnPesquisa_Click(object sender, RoutedEventArgs e)
        {
            PESQUISAR();
        }

        private void edtBusca_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
                PESQUISAR();
        }

        /// <summary>
        /// Chooses the query mode from the search text: an empty box gives the unfiltered
        /// "SEM_BUSCA" list, digits give "CNPJ_LIKE" and anything else gives "NOME".
        /// </summary>
        private async void PESQUISAR()
        {
            if (edtBusca.Text.Equals(""))
            {
                GridClifor.ItemsSource = await s_clifor.ListaClifor(SharedVariables.apps.StrConn, TipoCad, "SEM_BUSCA", "");
            }
            else
            {
                // The parsed number is never used; the parse only tests the text. After dots,
                // dashes and slashes are removed, "12.345.678/0001-90" becomes 14 digits and
                // parses, so the CNPJ query runs with the text as typed, punctuation included.
                // "Silva" throws a format error and the catch runs the name query, as does a
                // number too long for a long.
                try
                {
                    //se for um cnpj para pesquisa
                    long cnpj = Convert.ToInt64(edtBusca.Text.Replace(".", "").Replace("-", "").Replace("/", ""));
                    GridClifor.ItemsSource = await s_clifor.ListaClifor(SharedVariables.apps.StrConn, TipoCad, "CNPJ_LIKE", edtBusca.Text);
                }
                catch (Exception caughtEx)
                {
                    //se for for pesquisa por nome
                    GridClifor.ItemsSource = await s_clifor.ListaClifor(SharedVariables.apps.StrConn, TipoCad, "NOME", edtBusca.Text);
                }
            }//fim else
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            OKSair();
        }

        private void GridClifor_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            OKSair();
        }

        /// <summary>
        /// Shared exit for OK, double-click and the O shortcuts; with no selected row nothing
        /// happens. The id and company name go to SharedVariables.apps. app.Clifor is replaced by a
        /// new collection holding only this row, so it never keeps an earlier pick.
        /// </summary>
        private void OKSair()
        {
            classListClifor item = GridClifor.SelectedItem as classListClifor;
            if (item == null) return;
            SharedVariables.apps.id_clifor = item.id_clifor;
            SharedVariables.apps.RazaoSocial = item.razaosocial;
            app.Clifor = new System.Collections.ObjectModel.ObservableCollection<classListClifor>();
            app.Clifor.Add(item);
            
            this.DialogResult = true;
        }

        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void GridClifor_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            mouse.PreviewMouseWheel(GridClifor, e);
        }

        /// <summary>
        /// The check boxes behave like radio buttons: each Checked handler unchecks the others,
        /// sets the title and stores its TipoCad. Unchecking raises Unchecked rather than Checked,
        /// so the handlers do not call each other in a loop. This one also guards each sibling box
        /// against null and discards any exception.
        /// </summary>
        private void chkCliente_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Title = "Busca Cliente";
                this.chkCliente.IsChecked = true;
                if (this.chkFornecedor != null)
                    this.chkFornecedor.IsChecked = false;
                if (this.chkTransp != null)
                    this.chkTransp.IsChecked = false;
                if (this.chkRep != null)
                    this.chkRep.IsChecked = false;
                TipoCad = "C";
                if (chkContador != null)
                    chkContador.IsChecked = false;
            }
            catch (Exception)
            {
            }
        }

        private void chkFornecedor_Checked(object sender, RoutedEventArgs e)
        {
            this.Title = "Busca Fornecedor";
            this.chkCliente.IsChecked = false;
            this.chkFornecedor.IsChecked = true;
            this.chkTransp.IsChecked = false;
            this.chkRep.IsChecked = false;
            this.chkContador.IsChecked = false;
            TipoCad = "F";
        }

        private void chkTransp_Checked(object sender, RoutedEventArgs e)
        {
            this.Title = "Busca Transportador";
            this.chkCliente.IsChecked = false;
            this.chkFornecedor.IsChecked = false;
            this.chkTransp.IsChecked = true;
            this.chkRep.IsChecked = false;
            this.chkContador.IsChecked = false;
            TipoCad = "T";
        }

        private void chkRep_Checked(object sender, RoutedEventArgs e)
        {
            this.Title = "Busca Representante";
            this.chkCliente.IsChecked = false;
            this.chkFornecedor.IsChecked = false;
            this.chkTransp.IsChecked = false;
            this.chkContador.IsChecked = false;
            this.chkRep.IsChecked = true;
            TipoCad = "R";
        }

        private void chkContador_Checked(object sender, RoutedEventArgs e)
        {
            this.Title = "Busca Contador";
            this.chkCliente.IsChecked = false;
            this.chkFornecedor.IsChecked = false;
            this.chkTransp.IsChecked = false;
            this.chkRep.IsChecked = false;
            this.chkContador.IsChecked = true;
            // Accountant search uses the code "MC". The box can be reached only when
            // ParametroInicial was called with BuscaContador, since no shortcut checks it.
            TipoCad = "MC";
        }

        /// <summary>
        /// Shortcuts run in the tunneling preview phase, before the focused control sees the key,
        /// and setting Handled keeps the key from reaching that control. Each action has a
        /// Ctrl+letter form that works anywhere and a bare-letter form that works only while the
        /// search box is not focused, so letters typed into the search still arrive there. The
        /// first matching branch wins, so the Ctrl checks come before the bare-letter ones.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Escape first hides the shortcut panel if it is open; only a second Escape closes the
            // window.
            if (e.Key == Key.Escape)
            {
                e.Handled = true;
                if (!Atalhos.IsVisible)
                    this.Close();
                Atalhos.Visibility = System.Windows.Visibility.Collapsed;
            }
        
            else if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && e.Key == Key.A)
            {
                e.Handled = true;
                if (Atalhos.IsVisible==true)
                    Atalhos.Visibility = System.Windows.Visibility.Collapsed;
                else
                    Atalhos.Visibility = System.Windows.Visibility.Visible;

            }
            else if (e.Key == Key.A && edtBusca.IsFocused==false)
            {
                e.Handled = true;
                if (Atalhos.IsVisible == true)
                    Atalhos.Visibility = System.Windows.Visibility.Collapsed;
                else
                    Atalhos.Visibility = System.Windows.Visibility.Visible;

            }            
            else if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && e.Key == Key.C)
            {
                e.Handled = true;
                this.chkCliente.IsChecked = true;
            }
            else if (e.Key == Key.C && edtBusca.IsFocused == false)
            {
                e.Handled = true;
                this.chkCliente.IsChecked = true;
            }
            else if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && e.Key == Key.F)
            {
                e.Handled = true;
                this.chkFornecedor.IsChecked = true;
            }
            else if (e.Key == Key.F && edtBusca.IsFocused == false)
            {
                e.Handled = true;
                this.chkFornecedor.IsChecked = true;
            }
            else if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && e.Key == Key.O)
            {
                e.Handled = true;
                  OKSair();
            }
            else if (e.Key == Key.O && edtBusca.IsFocused == false)
            {
                e.Handled = true;
                OKSair();
            }
            else if((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && e.Key == Key.P)
            {
                e.Handled = true;
                // P searches only while the grid itself has focus.
                if (GridClifor.IsFocused)
                 PESQUISAR();
            }
            else if (e.Key == Key.P && edtBusca.IsFocused == false)
            {
                e.Handled = true;
                if (GridClifor.IsFocused)
                    PESQUISAR();
            }
            else if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && e.Key == Key.R)
            {
                e.Handled = true;
                this.chkRep.IsChecked = true;
            }
            else if (e.Key == Key.R && edtBusca.IsFocused == false)
            {
                e.Handled = true;
                this.chkRep.IsChecked = true;
            }
            else if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && e.Key == Key.S)
            {
                // S closes without setting a result.
                e.Handled = true;
                this.Close();
            }
            else if (e.Key == Key.S && edtBusca.IsFocused == false)
            {
                e.Handled = true;
                this.Close();
            }
            else if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && e.Key == Key.T)
            {
                e.Handled = true;
                this.chkTransp.IsChecked = true;
            }
            else if (e.Key == Key.T && edtBusca.IsFocused == false)
            {
                e.Handled = true;
                this.chkTransp.IsChecked = true;
            }

            else if ((e.Key == Key.Tab && edtBusca.IsFocused == true && GridClifor.Items.Count>0) ||
            e.Key == Key.Down && edtBusca.IsFocused == true)
            {
                // Because && binds tighter than ||, Tab moves into the grid only when it has rows,
                // while Down moves there from the search box even when the grid is empty. The
                // first row is then selected.
                e.Handled = true;
                
                this.GridClifor.Focus();               
                
                GridClifor.SelectedIndex = 0;

            }
            else if (e.Key == Key.Down && GridClifor.IsFocused == true)
            {
                // Moves the selection manually within bounds: with 3 rows, Down at index 2 stays
                // at 2 and Up at index 0 stays at 0. Handled stops the grid from moving the
                // selection a second time.
                int Ult_Index = GridClifor.Items.Count - 1;
                if (GridClifor.SelectedIndex != Ult_Index)
                    GridClifor.SelectedIndex++;
                e.Handled = true;
            }
            else if (e.Key == Key.Up && GridClifor.IsFocused == true)
            {
                if (GridClifor.SelectedIndex > 0)
                    GridClifor.SelectedIndex--;
                e.Handled = true;
            }



        }
    }
}
