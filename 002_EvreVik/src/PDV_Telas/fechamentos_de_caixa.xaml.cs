/*
 * Lists cash register opening and closing records for a date range, and builds a closing summary
 * for the selected record to show in GridResumo or to print. PreparaValores is the shared step. It
 * refills s_pdv.ListSomaFechamento with the opening amount, payment totals, withdrawals and
 * contributions. It then computes TotalCalculado and shows any surplus or shortfall. MostraValores
 * and btnImprimir_Click both read that list afterwards, so PreparaValores must finish first, and
 * btnOKDetalhe_Click empties the list again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;

using System.Data.SqlClient;
using System.Data.Sql;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Drawing.Printing;
using EvreVik.ViewModel;
using System.Linq;

namespace EvreVik.PDV_Telas
{
	/// <summary>
	/// Lógica interna para FechamentosDeCaixa.xaml
	/// </summary>
	public partial class FechamentosDeCaixa : Window
	{
        #region Variaveis
        App app = System.Windows.Application.Current as App;
        global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();
        Selects.SelectAberturaFechamentoCaixa sCaixa = new Selects.SelectAberturaFechamentoCaixa();
        Selects.SelectsPDV s_pdv = new Selects.SelectsPDV();
        /// <summary>
        /// Rows handed to the report window; recreated on every print so earlier rows do not carry
        /// over.
        /// </summary>
        ObservableCollection<ViewModel.ClassMovimentacaoCaixa> ListMovimentos { get; set; }

        decimal ValorDaAbertura = 0;
        /// <summary>
        /// Expected amount for the selected record, set by PreparaValores and read by
        /// MostraValores.
        /// </summary>
        decimal TotalCalculado = 0;
        /// <summary>
        /// Contribution totals for the codes containing AD and AC; they are assigned only when
        /// ListSangria is not null, and they feed TotalCalculado.
        /// </summary>
        decimal vlrAporteD = 0;
        decimal vlrAporteC = 0;
        String DataINI = "";
        String DataFIM = "";
        #endregion


        public FechamentosDeCaixa()
		{
			this.InitializeComponent();
            GridResumo.Visibility = Visibility.Hidden;
            // Defaults the range to the current month, from day 01 to the month's last day (30 for
            // a 30-day month), built as day/month/year text for Aux.ConverterParaData.
            int days = DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month);

            cbxDtInicial.SelectedDate = Aux.ConverterParaData("01/" + DateTime.Now.Month.ToString() + "/" + DateTime.Now.Year.ToString());
            cbxDatafinal.SelectedDate = Aux.ConverterParaData(days.ToString() + "/" + DateTime.Now.Month.ToString() + "/" + DateTime.Now.Year.ToString());

            Buscar();
		}
        private async void Buscar()
        {
            // Dates go to the query as the current culture's short date with '/' replaced by '.',
            // so a dd/MM/yyyy culture yields dd.MM.yyyy. Both pickers need a selected date, since
            // .Value is read directly.
            DataINI = cbxDtInicial.SelectedDate.Value.ToShortDateString().Replace("/", ".");
            DataFIM = cbxDatafinal.SelectedDate.Value.ToShortDateString().Replace("/", ".");
            GridFechamentos.ItemsSource = await sCaixa.ListaAberturaFechamentoCaixa(DataINI, DataFIM);
            
        }

        private void btnPesquisa_Click(object sender, RoutedEventArgs e)
        {
            Buscar();
        }

        private void GridFechamentos_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            
        }

        private void GridFechamentos_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {

            global::ViewModel.mouse.PreviewMouseWheel(GridFechamentos, e);
        }

        private void GridFechamentos_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            ClassAberturaFechamentoCaixa ac = GridFechamentos.SelectedItem as ClassAberturaFechamentoCaixa;
            // A cleared selection is ignored; otherwise the opening amount is kept and the detail
            // image tag is set to "A".
            if (ac == null) return;
            ValorDaAbertura = ac.vlr_abertura_caixa;
            imgDetalhe.Tag = "A";
            
            
            
        }
        #region Detalhes
        private async void mnDetalhe_Click(object sender, RoutedEventArgs e)
        {
            decimal TotalInformado = await PreparaValores();
            MostraValores(TotalInformado);
          
        }

        private async void btnDetalhe_Click(object sender, RoutedEventArgs e)
        {
            decimal TotalInformado = await PreparaValores();
            MostraValores(TotalInformado);

        }

        private void MostraValores(decimal TotalInformado)
        {
            myListFechamento.ItemsSource = s_pdv.ListSomaFechamento;
            txtTotalInformado.Text = string.Format("{0:C2}", TotalInformado);
            txtTotalCalculado.Text = string.Format("{0:C2}", TotalCalculado);
            GridResumo.Visibility = Visibility.Visible;
        }

        private async System.Threading.Tasks.Task<decimal> PreparaValores()
        {
            ClassAberturaFechamentoCaixa ac = GridFechamentos.SelectedItem as ClassAberturaFechamentoCaixa;
            // Without a selected record nothing is loaded and callers get 0, with TotalCalculado
            // left as it was.
            if (ac == null) return 0;
            decimal VlrSangria = 0;
            GridDiferenca.Visibility = Visibility.Hidden;
            await s_pdv.ListaSomaFechamento(SharedVariables.apps.StrConn, ac.id_controle, ac.id_caixa);

            decimal TotalNoCaixa = (from UH in s_pdv.ListSomaFechamento
                                    where (UH.metodpag_nfe.Equals("Dinheiro") || UH.metodpag_nfe.Equals("Cheque"))
                                    select UH).Sum(p => p.vpago);
            
            // The loaded totals are copied, then the list is cleared and refilled so the opening
            // amount comes first, followed by the payment totals in their loaded order.
            List<ViewModel.pdvfechamento> copy = new List<ViewModel.pdvfechamento>();
            foreach (var x1 in s_pdv.ListSomaFechamento)
            {
                copy.Add(new ViewModel.pdvfechamento(x1.metodpag_nfe, x1.vpago));
            }
            s_pdv.ListSomaFechamento.Clear();
            s_pdv.ListSomaFechamento.Add(new ViewModel.pdvfechamento("Abertura do Caixa", ac.vlr_abertura_caixa));
            foreach(var x1 in copy)
            {
                s_pdv.ListSomaFechamento.Add(new ViewModel.pdvfechamento(x1.metodpag_nfe, x1.vpago));
            }

            await sCaixa.ListaSangria(SharedVariables.apps.StrConn, ac.id_controle);
            if (sCaixa.ListSangria != null)
            {


                // Contribution codes are matched with Contains and withdrawal codes SC and SD with
                // Equals; each group is summed by its own query.
                vlrAporteD = (from us in sCaixa.ListSangria
                              where us.tipo.Contains("AD")
                              select us).Sum(y => y.vlr_informado);

                vlrAporteC = (from us in sCaixa.ListSangria
                              where us.tipo.Contains("AC")
                              select us).Sum(y => y.vlr_informado);


                decimal VlrSangriaCheque = (from us in sCaixa.ListSangria
                                            where us.tipo.Equals("SC")
                                            select us).Sum(y => y.vlr_informado);
                // Withdrawal rows are added only when their sum is not zero, contribution rows
                // only when above zero.
                if (VlrSangriaCheque != 0)
                {
                    VlrSangria = VlrSangria + VlrSangriaCheque;
                    s_pdv.ListSomaFechamento.Add(new ViewModel.pdvfechamento("Sangria Cheque", VlrSangriaCheque));
                }

                VlrSangriaCheque = (from us in sCaixa.ListSangria
                                    where us.tipo.Equals("SD")
                                    select us).Sum(y => y.vlr_informado);
                if (VlrSangriaCheque != 0)
                {
                    VlrSangria = VlrSangria + VlrSangriaCheque;
                    s_pdv.ListSomaFechamento.Add(new ViewModel.pdvfechamento("Sangria Dinheiro", VlrSangriaCheque));
                }





                if (vlrAporteD > 0) { s_pdv.ListSomaFechamento.Add(new ViewModel.pdvfechamento("Aporte Dinheiro", vlrAporteD)); }
                if (vlrAporteC > 0) { s_pdv.ListSomaFechamento.Add(new ViewModel.pdvfechamento("Aporte Cheque", vlrAporteC)); }

            }
            // Example: opening 100, sales 500, no contributions and withdrawals of 50 give 100 +
            // 500 + 0 + 0 + 50 = 650.
            TotalCalculado = ac.vlr_abertura_caixa + ac.vlr_venda+vlrAporteD+vlrAporteC+VlrSangria;
            
            // With 640 informed against 650, the second test shows "Falta No Caixa" and the
            // difference 640 - 650, formatted as -10. When both are equal, GridDiferenca stays
            // hidden from the earlier step.
            if (ac.vlr_informado > TotalCalculado) { txtInfDif.Text = "Sobra No Caixa"; txtVlrDif.Text = string.Format("{0:C2}", ac.vlr_informado - TotalCalculado); GridDiferenca.Visibility = Visibility.Visible; }
            if (ac.vlr_informado < TotalCalculado) { txtInfDif.Text = "Falta No Caixa"; txtVlrDif.Text = string.Format("{0:C2}", ac.vlr_informado - TotalCalculado); GridDiferenca.Visibility = Visibility.Visible; }
            
            // The informed amount is returned for display; the calculated one travels through the
            // TotalCalculado field.
            return ac.vlr_informado;
        }
        #endregion
        private void btnOKDetalhe_Click(object sender, RoutedEventArgs e)
        {
            GridResumo.Visibility = Visibility.Hidden;
            // Clearing the shared list and refreshing leaves the summary empty until the next
            // PreparaValores run.
            if (s_pdv.ListSomaFechamento != null) s_pdv.ListSomaFechamento.Clear();
            myListFechamento.Items.Refresh();
        }
        #region Imprimir
        private async void btnImprimir_Click(object sender, RoutedEventArgs e)
        {
            ClassAberturaFechamentoCaixa ac = GridFechamentos.SelectedItem as ClassAberturaFechamentoCaixa;
            if (ac == null)
            {
                MessageBox.Show("Escolha um item na tabela para imprimir o relatório!", "Nexora Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            ListMovimentos = new ObservableCollection<ViewModel.ClassMovimentacaoCaixa>();
            await PreparaValores();
            // Reads the list only after PreparaValores has rebuilt it for the selected record.
            foreach(var x1 in s_pdv.ListSomaFechamento)
            {
                ListMovimentos.Add(new ViewModel.ClassMovimentacaoCaixa(x1.metodpag_nfe, x1.vpago));
            }
            // The report window gets this window's owner rather than this window, and is shown
            // modally.
            Relatorios.rlMainMovimentacaoCaixa windows = new Relatorios.rlMainMovimentacaoCaixa(ListMovimentos, ac) { Owner = this.Owner };
            windows.ShowDialog();
        }
        #endregion
    }
}
