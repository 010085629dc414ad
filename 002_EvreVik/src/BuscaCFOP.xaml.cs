/*
 * Lets the user pick a CFOP and returns the choice through SharedVariables.apps.CFOPCod and
 * CFOPDesc. The constructor takes the CST, sets the in-state/out-of-state mode from
 * CFOP_fora_estado and starts the first load. PesquisaPor reloads the list; with NFCe set to "S",
 * it narrows the result to fixed id sets chosen by CST. After each load, the row whose codigo
 * equals BuscCFOP is selected, and BuscCFOP is cleared whenever the window closes.
 */
using System;
using System.Windows;
using System.Windows.Input;

using System.Diagnostics.CodeAnalysis;
using System.Linq;
using EvreVik.Selects;
using EvreVik.ViewModel;


namespace EvreVik
{
    /// <summary>
    /// public partial class BuscaCFOP : Window
    /// </summary>
    public partial class BuscaCFOP : Window
    {
        private App app = Application.Current as App;

        SelectCFOP s_cfop = new SelectCFOP();

        string NFCe = "";
        /// <summary>
        /// "D" is the default mode. "F" is set from the out-of-state checkbox or the shared
        /// setting.
        /// </summary>
        string TipoCFOP = "D";
        string CST = "";

        public BuscaCFOP(string cst)
        {
            InitializeComponent();

            CST = cst;

            // Any non-empty shared value is used as the mode. A value other than "F", for example
            // "X", keeps TipoCFOP as "X" but checks the in-state box.
            if (!string.IsNullOrEmpty(SharedVariables.apps.CFOP_fora_estado))
                TipoCFOP = SharedVariables.apps.CFOP_fora_estado;


            if (TipoCFOP.Equals("F"))
            {
                chkForaEstado.IsChecked = true;
                chkDentroEstado.IsChecked = false;
            }
            else
            {
                chkForaEstado.IsChecked = false;
                chkDentroEstado.IsChecked= true;
            }

            BuscaINICIAL_CFOP();
        }

        /// <summary>
        /// Called from the constructor without being awaited, so the window shows before the rows
        /// arrive.
        /// </summary>
        async void BuscaINICIAL_CFOP()
        { 
            GridCFOP.ItemsSource =  await s_cfop.ListaCFOP(SharedVariables.apps.StrConn, edtBusca.Text, TipoCFOP, SharedVariables.apps.CFOP_ent_saida,(bool)chkPDV.IsChecked);

            //posicionar na CFOP //
            foreach (classCFOP drv in GridCFOP.ItemsSource)
            {
                // Matches BuscCFOP against codigo and stops at the first hit, while Save returns
                // id. A match requires the two texts to be identical.
                if (drv.codigo.ToString().Equals(SharedVariables.apps.BuscCFOP))
                {
                    GridCFOP.SelectedItem = drv;
                    GridCFOP.ScrollIntoView(drv);
                    GridCFOP.Focus();
                    break;
                }
            }
        }
        public async void PesquisaPor(string TermoPesquisa, string _NFCe)
        { 
            NFCe = _NFCe;

            edtBusca.Text = TermoPesquisa;

            if (NFCe.Equals("S"))
            { 
                // The query's return value is discarded. The grid is then filled by filtering
                // ListCFOP instead.
                await s_cfop.ListaCFOP(SharedVariables.apps.StrConn, TermoPesquisa, TipoCFOP, SharedVariables.apps.CFOP_ent_saida, (bool)chkPDV.IsChecked);

                if (CST.Equals("500"))
                {
                    // CST "500" and "60" give the same three ids. Every other CST gets the five-id
                    // set in the else branch.
                    GridCFOP.ItemsSource = s_cfop.ListCFOP.Where(x => x.id == 5405
                                                                   || x.id == 5656
                                                                   || x.id == 5667);
                }
                else if (CST.Equals("60"))
                {
                    GridCFOP.ItemsSource = s_cfop.ListCFOP.Where(x => x.id == 5405
                                                                   || x.id == 5656
                                                                   || x.id == 5667);
                }
                else
                {
                    GridCFOP.ItemsSource = s_cfop.ListCFOP.Where(x => x.id == 5101
                                                                   || x.id == 5102
                                                                   || x.id == 5103
                                                                   || x.id == 5104
                                                                   || x.id == 5115);
                }

            }
            else
            {      
                GridCFOP.ItemsSource = await s_cfop.ListaCFOP(SharedVariables.apps.StrConn, TermoPesquisa, TipoCFOP, SharedVariables.apps.CFOP_ent_saida, (bool)chkPDV.IsChecked);
            }

            //posicionar na CFOP //
            foreach (classCFOP drv in GridCFOP.ItemsSource)
            {
                if (drv.codigo.ToString().Equals(SharedVariables.apps.BuscCFOP))
                {
                    GridCFOP.SelectedItem = drv;
                    GridCFOP.ScrollIntoView(drv);
                    GridCFOP.Focus();
                    break;
                }
            }

        }
        private void btnpesquisa_Click(object sender, RoutedEventArgs e)
        {
            // Reuses the last NFCe mode, so a search from the box keeps the same filtering as the
            // caller's call.
            PesquisaPor(edtBusca.Text, this.NFCe);
        }

        private void btnSalvar_Click(object sender, RoutedEventArgs e)
        {
            classCFOP piscarrow = GridCFOP.SelectedItem as classCFOP;
            if (piscarrow != null)
            {
                // An inactive CFOP (status not "A") shows a message and leaves the dialog open.
                // With no row selected, both outputs are cleared but the result is still true.
                if (piscarrow.status.Equals("A"))
                {
                    SharedVariables.apps.CFOPCod = piscarrow.id.ToString();
                    SharedVariables.apps.CFOPDesc = piscarrow.descricao.ToString();
                }
                else
                {
                    MessageBox.Show("Esta CFOP está inativa escolha uma outra CFOP.", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
            }
            else
            {
                SharedVariables.apps.CFOPCod = "";
                SharedVariables.apps.CFOPDesc = "";
            }

            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Closes without setting DialogResult, so ShowDialog returns false.
        /// </summary>
        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            SharedVariables.apps.BuscCFOP = "";
            Close();
        }

        private void edtBusca_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Return))
            {
                // The Enter search repeats the Pesquisar button search, with the same mode and PDV choice.
                PesquisaPor(edtBusca.Text, this.NFCe);
            }
        }

        private void GridFone_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Moves the selection one row per wheel notch and clamps at both ends. From
            // SelectedIndex -1, scrolling up gives -2, which is clamped to 0. Scrolling down from
            // -1 gives 0.
            int w_rodape = GridCFOP.SelectedIndex;

            if (e.Delta > 0)
            {
                if (GridCFOP.SelectedIndex != 0)
                {
                    w_rodape = w_rodape - 1;
                }
            }
            else
            {
                if (GridCFOP.SelectedIndex < GridCFOP.Items.Count - 1)
                {
                    w_rodape = w_rodape + 1;
                }
            }

            if (w_rodape < 0)
            {
                w_rodape = 0;
            }

            GridCFOP.SelectedIndex = w_rodape;

        }

        private void chkDentroEstado_Checked(object sender, RoutedEventArgs e)
        {
            TipoCFOP = "D";
        }

        /// <summary>
        /// Checking PDV also sets the in-state mode. Changes to the mode only take effect on the
        /// next search.
        /// </summary>
        private void chkPDV_Checked(object sender, RoutedEventArgs e)
        {
            TipoCFOP = "D";
        }

        private void chkForaEstado_Checked(object sender, RoutedEventArgs e)
        {
            TipoCFOP = "F";
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Runs on every close, so the preselected code does not carry over to the next time
            // the dialog opens.
            SharedVariables.apps.BuscCFOP = "";
        }
    }
}
