/*
 * WPF dialog that loads one auxiliary product row by id, lets the user edit its quantity and unit
 * value, and saves quantity, unit value and total back with an update statement. The constructor
 * stores the id and starts the load without awaiting it. Leaving any numeric box recomputes the
 * total as quantity times unit value. OK recomputes once more before saving, and the dialog closes
 * with true only when the statement succeeds.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EvreVik
{
    /// <summary>
    /// Interaction logic for PedidoAuxProd.xaml
    /// </summary>
    public partial class PedidoAuxProd : Window
    {
        global::ViewModel.ClassUpdate SQL = new global::ViewModel.ClassUpdate();
        App app = System.Windows.Application.Current as App;
        global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();
        Selects.SelectPedidoServico sProd = new Selects.SelectPedidoServico();
        /// <summary>
        /// Row id from the constructor; it selects the row to load and is the only filter in the
        /// update's where clause.
        /// </summary>
        int id = 0;

        public PedidoAuxProd(int id)
        {
            InitializeComponent();

            this.id = id;

            // BuscaInfo is async void and not awaited, so the window can appear before the boxes
            // are filled.
            BuscaInfo(id);
        }

        private async void BuscaInfo(int id)
        {
            await sProd.BuscaProdAuxServ(SharedVariables.apps.StrConn, 0, id);

            // When the list holds several rows the last one wins; when it is empty the boxes keep
            // their XAML values.
            foreach (var c in sProd.ListProdAuxServ)
            {
                edtCod.Text = c.codigo;
                edtDesc.Text = c.descricao;
                edtQtd.Text = c.qtd.ToString();
                edtUnidade.Text = c.unid_uso;
                edtVlrUni.Text = c.vlr_unitario.ToString();
                edtVlrTotal.Text = c.vlr_total.ToString();
            }
        }

        private async void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // calculo vlr total
            CalcVlrtotal();

            decimal qtd = Aux.ConverterParaDecimal(edtQtd.Text);
            decimal vlrUni = Aux.ConverterParaDecimal(edtVlrUni.Text);
            decimal vlrTotal = Aux.ConverterParaDecimal(edtVlrTotal.Text);

            string UPDATE = "update pedido_aux_serv set qtd ='" + Aux.ConverterParaNumeric(qtd.ToString()) + "', " +
                "vlr_unitario ='" + Aux.ConverterParaNumeric(vlrUni.ToString()) + "', " +
                "vlr_total ='" + Aux.ConverterParaNumeric(vlrTotal.ToString()) + "' where id='" + id.ToString() + "';";

            // If ExcSql returns false, DialogResult stays unset and the dialog remains open.
            if (await SQL.ExcSql(SharedVariables.apps.StrConn, UPDATE))
                this.DialogResult = true;
        }

        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void edtQtd_KeyDown(object sender, KeyEventArgs e)
        {
            global::ViewModel.EditBox.ApenasNumerosVirgula(sender, e);
        }

        private void edtQtd_KeyUp(object sender, KeyEventArgs e)
        {
            // ao pressionar enter salta
            if (e.Key == Key.Return || e.Key == Key.Return || e.Key == Key.Tab)
            {
                edtVlrUni.Focus();
                edtVlrUni.SelectAll();
            }
        }

        private void edtVlrUni_KeyDown(object sender, KeyEventArgs e)
        {
            global::ViewModel.EditBox.ApenasNumerosVirgula(sender, e);
        }

        private void edtVlrUni_KeyUp(object sender, KeyEventArgs e)
        {
            // ao pressionar enter salta
            if (e.Key == Key.Return || e.Key == Key.Return || e.Key == Key.Tab)
            {
                edtVlrTotal.Focus();
                edtVlrTotal.SelectAll();
            }
        }

        private void edtVlrTotal_KeyDown(object sender, KeyEventArgs e)
        {
            global::ViewModel.EditBox.ApenasNumerosVirgula(sender, e);
        }

        private void edtQtd_LostFocus(object sender, RoutedEventArgs e)
        {
            // valida vlr
            if (edtQtd.Text.Trim().Equals("")) edtQtd.Text = "1";

            // calculo vlr total
            CalcVlrtotal();
        }

        private void edtVlrUni_LostFocus(object sender, RoutedEventArgs e)
        {
            // valida vlr
            if (edtVlrUni.Text.Trim().Equals("")) edtVlrUni.Text = "0";

            // calculo vlr total
            CalcVlrtotal();
        }

        private void edtVlrTotal_LostFocus(object sender, RoutedEventArgs e)
        {
            // calculo vlr total
            CalcVlrtotal();
        }

        private void CalcVlrtotal()
        {
            decimal qtd = Aux.ConverterParaDecimal(edtQtd.Text);
            decimal vlr = Aux.ConverterParaDecimal(edtVlrUni.Text);

            decimal vlrTotal = qtd * vlr;

            // decimal.ToString() formats with the current culture.
            edtVlrTotal.Text = vlrTotal.ToString();
        }
    }
}
