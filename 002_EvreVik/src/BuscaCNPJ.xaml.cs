/*
 * A modal window that looks up a company's registration by CNPJ and state. On opening it fills the
 * state combo asynchronously and pre-fills the CNPJ from the shared settings. Key handlers limit
 * the CNPJ field to digits and insert the mask punctuation as the user types. Consulting runs the
 * lookup with the configured certificate on a background thread and stores the result in the
 * App-wide EmpresaCliente. The window closes with DialogResult true only when at least one company
 * came back.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ViewModel;
using Selects;

namespace EvreVik
{
    /// <summary>
    /// Interação lógica para BuscaCNPJ.xam
    /// </summary>
    public partial class BuscaCNPJ : Window
    {
        List<Empresa> myEmpresa = new List<Empresa>();
        App app = Application.Current as App;

        ViewModel.classCliforConsultaCad buscaCad = new ViewModel.classCliforConsultaCad();
        Selects.SelectAuxEstado s_Estados = new Selects.SelectAuxEstado();
        classAuxiliarTelas Util = new classAuxiliarTelas();

        public BuscaCNPJ()
        {
            InitializeComponent();
            // This call is not awaited, so the constructor returns before the states load, and the
            // combo stays empty until they arrive.
            BuscaEstadoAsync();
        }

        private async void BuscaEstadoAsync()
        {
            cbxEstado.ItemsSource = await s_Estados.ListaAuxEstado(SharedVariables.apps.StrConn, "");
            // Clears any selection so the user has to pick a state; btConsultar_Click rejects
            // index -1.
            cbxEstado.SelectedIndex = -1;
        }

        private void txtCNPJ_KeyUp(object sender, KeyEventArgs e)
        {
            //00.000.000/0000-00

            if (e.Key == Key.Back)
            {
            }
            else
            {
                if (e.Key == Key.Return)
                {
                    txtLetras.Focus();
                    txtLetras.SelectAll();
                    return;
                }

                // Separators are appended when the text reaches 2, 6, 10 and 15 characters, and
                // the caret is then moved to the end. Typing 12345678, then 0001, then 99 gives
                // 12.345.678/0001-99, which is 18 characters.
                if (edtCNPJ.Text.Length == 2)
                {
                    edtCNPJ.Text = edtCNPJ.Text + ".";
                    edtCNPJ.Select(edtCNPJ.Text.Length, 0);

                }
                else if (edtCNPJ.Text.Length == 6)
                {
                    edtCNPJ.Text = edtCNPJ.Text + ".";
                    edtCNPJ.Select(edtCNPJ.Text.Length, 0);
                }
                else if (edtCNPJ.Text.Length == 10)
                {
                    edtCNPJ.Text = edtCNPJ.Text + "/";
                    edtCNPJ.Select(edtCNPJ.Text.Length, 0);
                }
                else if (edtCNPJ.Text.Length == 15)
                {
                    edtCNPJ.Text = edtCNPJ.Text + "-";
                    edtCNPJ.Select(edtCNPJ.Text.Length, 0);
                }

                // A complete 18-character CNPJ moves focus on to the next field.
                if (edtCNPJ.Text.Length == 18)
                {
                    txtLetras.Focus();
                    txtLetras.SelectAll();
                }
            }
        }

        private void txtCNPJ_KeyDown(object sender, KeyEventArgs e)
        {
            var key = (int)e.Key;

            // Lets through numeric-keypad digits, top-row digits (Key values 34 to 43 are D0 to D9
            // in the WPF Key enumeration), Backspace, Delete and Tab. Every other key is marked
            // handled, so it never reaches the text box.
            if (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)
            {
                e.Handled = false;
            }

            else if (key >= 34 && key <= 43)
            {
                e.Handled = false;
            }

            //Backspace, Del, Tab
            else if (e.Key == Key.Back || e.Key == Key.Delete || e.Key == Key.Tab)
            {
                e.Handled = false;
            }

            else
                e.Handled = true;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            edtCNPJ.Text = SharedVariables.apps.CNPJ;
        }

        private void btConsultar_Click(object sender, RoutedEventArgs e)
        {
            // A lookup needs both a non-empty CNPJ and a selected state.
            if (edtCNPJ.Text.Equals("") || cbxEstado.SelectedIndex == -1)
            {
                System.Windows.MessageBox.Show("Todos os campos são de preenchimento obrigatório!", "Sistema de Gestão", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            else
            {
                buscaCadastro();
            }
        }

        public async void buscaCadastro()
        {
            string CNPJ = edtCNPJ.Text;
            string Sigla = "";

            var Lista1 = new List<object>();
            Lista1.Add(cbxEstado.SelectedItem);

            // The selected item is wrapped in a one-element list and cast to classAuxEstado in the
            // loop. With nothing selected the item is null, and Sigla stays empty.
            foreach (ViewModel.classAuxEstado c in Lista1)
            {
                if (c != null)
                {
                    Sigla = c.sigla;
                }
            }

            // The lookup runs on a thread-pool thread so the window stays responsive; its result
            // replaces app.EmpresaCliente even when it is null or empty.
            await Task.Run(() => {
                app.EmpresaCliente = buscaCad.buscaCadastro(SharedVariables.apps.CaminhoCertificado, SharedVariables.apps.SenhaCertificado, Util.RemovePontos(CNPJ), Sigla);
            });

            // Setting DialogResult closes the modal window. On a null or empty result nothing
            // happens, and the window stays open with no message.
            if (app.EmpresaCliente != null)
            {
                if (app.EmpresaCliente.Count > 0)
                {
                    this.DialogResult = true;
                }
            }
        }

        private void txtLetras_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Pressing Enter in this field runs the same handler as clicking Consultar.
                btConsultar.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
            }
        }
    }
}
