/*
 * Shows the tax rates returned by sImpostos for the current connection and
 * SharedVariables.apps.CRT, and lets the user edit one rate at a time. Selecting a row copies its
 * name and percentage into the text boxes. Editar enters edit mode through Habilita, which locks
 * the grid and opens the value box. OK saves the rate to central_impostos and, for four known tax
 * types, copies it into every row of produto_cad and nfe_imposto_padrao. The image Tag values act
 * as enable flags that the click handlers check before doing anything.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using EvreVik.Selects;
using ViewModel;
using EvreVik.ViewModel;
using MessageBox = System.Windows.MessageBox;

namespace EvreVik
{
    /// <summary>
    /// Lógica interna para central_de_imposto.xaml
    /// </summary>
    public partial class central_de_imposto : Window
    {
        ClassUpdate update = new ClassUpdate();
        classAuxiliarTelas Aux = new classAuxiliarTelas();
        /// <summary>
        /// Loads the grid's list; used at start-up, on cancel and on refresh.
        /// </summary>
        SelectCentral_Imposto sImpostos = new SelectCentral_Imposto();
        public central_de_imposto()
        {
            InitializeComponent();
            Inicializar();
        }
        /// <summary>
        /// The handler is async void, so the constructor returns and the window opens before the
        /// list arrives.
        /// </summary>
        private async void Inicializar()
        {
            GridImpostos.ItemsSource = await sImpostos.ListaCentralImposto(SharedVariables.apps.StrConn, SharedVariables.apps.CRT);
        }
        #region
        private void btnEditar_Click(object sender, RoutedEventArgs e)
        {
            // "D" is the disabled state set by Habilita, so clicks made while editing are ignored.
            if (imgEditar.Tag.Equals("D")) return;
            if (GridImpostos.SelectedIndex == -1)
            {
                MessageBox.Show("Selecione um imposto na tabela para poder editar!", "PRIRORA - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            else Habilita(true);
        }
        private async void btnOk_Click(object sender, RoutedEventArgs e)
        {
            if (imgOk.Tag.Equals("D")) return;
            classCentralImposto Item = GridImpostos.SelectedItem as classCentralImposto;
            if (Item == null)
                return;
            // Removes the "%" suffix that Restaura appends, so "18%" becomes "18".
            string strValor = edtValorImp.Text.Replace("%", "").Trim();
            if (strValor.Equals(""))
            {
                MessageBox.Show("O Campo Valor do Imposto é de preenchimento Obrigatório!", "PRIRORA - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            decimal valor;
            // Any exception from the conversion is reported as an invalid value, and edit mode
            // stays on.
            try { valor = Aux.ConverterParaDecimal(strValor); }
            catch (Exception)
            {
                MessageBox.Show("O Valor do Imposto informado não é valido!", "PRIRORA - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            // The invariant culture always writes a dot as the decimal separator, so 12.5 becomes
            // "12.5" whatever the system culture is.
            string strAliquota = valor.ToString(CultureInfo.InvariantCulture);
            // If this first update returns false, nothing is propagated and the window stays in
            // edit mode.
            if (!await update.ExcSql(SharedVariables.apps.StrConn, "update central_impostos set pecentual='" + strAliquota + "' where id='" + Item.id + "'"))
                return;
            // Any other tax type only updates central_impostos. These statements have no WHERE
            // clause, so they change every product and default row, and their results are not
            // checked.
            switch (Item.tipo)
            {
                case "ICMS":
                    await update.ExcSql(SharedVariables.apps.StrConn, "update produto_cad set aliq_icms='" + strAliquota + "'");
                    await update.ExcSql(SharedVariables.apps.StrConn, "update nfe_imposto_padrao set aliq_icms='" + strAliquota + "'");
                    break;
                case "PIS":
                    await update.ExcSql(SharedVariables.apps.StrConn, "update produto_cad set aliq_pis='" + strAliquota + "'");
                    await update.ExcSql(SharedVariables.apps.StrConn, "update nfe_imposto_padrao set aliq_pis='" + strAliquota + "'");
                    break;
                case "COFINS":
                    await update.ExcSql(SharedVariables.apps.StrConn, "update produto_cad set aliq_cofins='" + strAliquota + "'");
                    await update.ExcSql(SharedVariables.apps.StrConn, "update nfe_imposto_padrao set aliq_cofins='" + strAliquota + "'");
                    break;
                case "ALIQ. CREDITO ICMS SN":
                    await update.ExcSql(SharedVariables.apps.StrConn, "update produto_cad set pcredsn='" + strAliquota + "'");
                    await update.ExcSql(SharedVariables.apps.StrConn, "update nfe_imposto_padrao set pcredsn='" + strAliquota + "'");
                    break;
            }
            // Updates the bound object in place and redraws the grid instead of reloading it from
            // the database.
            Item.pecentual = valor;
            GridImpostos.Items.Refresh();
            Habilita(false);
        }
        /// <summary>
        /// Cancel discards the typed value by reloading from the database. With no selection it
        /// only leaves edit mode.
        /// </summary>
        private async void btnExcluirCancelar_Click(object sender, RoutedEventArgs e)
        {
            classCentralImposto Item = GridImpostos.SelectedItem as classCentralImposto;
            if (Item == null)
            {
                Habilita(false);
                return;
            }
            // The id is kept because the reload replaces every object, so the old reference can't
            // be reselected.
            int id = Item.id;
            Habilita(false);
            GridImpostos.ItemsSource = await sImpostos.ListaCentralImposto(SharedVariables.apps.StrConn, SharedVariables.apps.CRT);
            foreach (classCentralImposto drv in GridImpostos.ItemsSource)
            {
                if (drv.id == id)
                {
                    // Setting the selection raises SelectionChanged, and Restaura then refills the
                    // text boxes with the stored value.
                    GridImpostos.SelectedItem = drv;
                    GridImpostos.ScrollIntoView(drv);
                    edtValorImp.Focus();
                    break;
                }
            }
        }
        #endregion
        private async void btnAtualizar_Click(object sender, RoutedEventArgs e)
        {
            // Disabled while editing, so a reload can't replace the row being edited.
            if (imgAtualizar.Tag.Equals("D")) return;
            classCentralImposto Item = GridImpostos.SelectedItem as classCentralImposto;
            if (Item == null)
            {
                // With nothing selected, it only reloads the list.
                GridImpostos.ItemsSource = await sImpostos.ListaCentralImposto(SharedVariables.apps.StrConn, SharedVariables.apps.CRT);
                return;
            }
            int id = Item.id;
            GridImpostos.ItemsSource = await sImpostos.ListaCentralImposto(SharedVariables.apps.StrConn, SharedVariables.apps.CRT);
            foreach (classCentralImposto drv in GridImpostos.ItemsSource)
            {
                if (drv.id == id)
                {
                    GridImpostos.SelectedItem = drv;
                    GridImpostos.ScrollIntoView(drv);
                    edtValorImp.Focus();
                    break;
                }
            }
        }

        private void GridImpostos_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            global::ViewModel.mouse.PreviewMouseWheel(GridImpostos, e);
        }

        /// <summary>
        /// While editing, the grid is disabled, so the user can't change the selection and
        /// overwrite the typed value.
        /// </summary>
        private void GridImpostos_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Restaura();
        }
        /// <summary>
        /// True enters edit mode and false leaves it. The cancel image gets "CA"/"CD" instead of
        /// "A"/"D", and the cancel handler does not check its tag.
        /// </summary>
        private void Habilita(Boolean SimNao)
        {
            global::ViewModel.Util.TrocaCor(edtValorImp, SimNao);
            GridImpostos.IsEnabled = !SimNao;
            edtValorImp.IsReadOnly = !SimNao;
            if (SimNao)
            {
                imgEditar.Tag = "D";
                imgOk.Tag = "A";
                imgCancelar.Tag = "CA";
                imgAtualizar.Tag = "D";
            }
            else
            {
                imgEditar.Tag = "A";
                imgOk.Tag = "D";
                imgCancelar.Tag = "CD";
                imgAtualizar.Tag = "A";
            }
        }
        private void Restaura()
        {
            classCentralImposto Item = GridImpostos.SelectedItem as classCentralImposto;
            if (Item == null) return;
            edtNomeImposto.Text = Item.tipo;
            // The current culture formats the number, and the "%" is stripped again by
            // btnOk_Click.
            edtValorImp.Text = Item.pecentual.ToString() + "%";
        }
    }
}
