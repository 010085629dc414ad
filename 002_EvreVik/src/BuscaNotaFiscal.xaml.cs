/*
 * Implements a dialog for finding an incoming ("ENTRADA") or outgoing note and handing the chosen
 * one back through SharedVariables.apps. The caller runs TipoNota, which fixes the type and the
 * destinatário id and runs the first search. Busca_NotaFiscal is the single search routine, run
 * again by Enter in the text box, the search button and either date picker. It turns the date
 * pickers into DataINI/DataFIM strings and fills the grid from one of two select classes. The type
 * string in SharedVariables.apps.strTipoNFe is shared by every handler and decides both the query
 * and which row class the OK and double-click paths expect.
 */
using EvreVik.Selects;
using EvreVik.ViewModel;
using System;
using System.Windows;
using System.Windows.Input;
using ViewModel;

namespace EvreVik
{
    public partial class BuscaNotaFiscal : Window
    {
        App app = System.Windows.Application.Current as App;
        /// <summary>
        /// Query object for outgoing notes; the incoming ones use s_NfeCab_E below.
        /// </summary>
        SelectNfeCab s_NfeCab_S = new SelectNfeCab();
        SelectNFeXmlEntrada s_NfeCab_E = new SelectNFeXmlEntrada();

        string DataINI = "";
        string DataFIM = "";

        int idDestinatario = 0;
        /// <summary>
        /// Holds the real destinatário id while "ckQualquer" is checked, so unchecking can restore
        /// it.
        /// </summary>
        int bckIdDestinatario = 0;

        public BuscaNotaFiscal()
        {
            InitializeComponent();

            // Desativar o evento para não sujar o modelo
            cbxDtInicial.SelectedDateChanged -= cbxDtInicial_SelectedDateChanged;
            cbxDatafinal.SelectedDateChanged -= cbxDatafinal_SelectedDateChanged;

            cbxDtInicial.SelectedDate = DateTime.Now.AddDays(-30);
            cbxDatafinal.SelectedDate = DateTime.Now;

            // Reativa o evento;
            cbxDtInicial.SelectedDateChanged += cbxDtInicial_SelectedDateChanged;
            cbxDatafinal.SelectedDateChanged += cbxDatafinal_SelectedDateChanged;
        }

        public void TipoNota(string Tipo, int id_destinatario)
        {
            // The type is kept in shared state rather than a field, because the later event
            // handlers and the caller read it from there.
            SharedVariables.apps.strTipoNFe = Tipo;
            if (SharedVariables.apps.strTipoNFe.Equals("ENTRADA"))
            {
                ckEntrada.IsChecked = true;
                ckSaida.IsChecked = false;
            }
            else
            {
                ckEntrada.IsChecked = false;
                ckSaida.IsChecked = true;
            }
            idDestinatario = id_destinatario;
            Busca_NotaFiscal(SharedVariables.apps.strTipoNFe);
        }

        /// <summary>
        /// Declared async void, so callers cannot await it. Overlapping runs simply assign
        /// ItemsSource in whatever order their queries finish.
        /// </summary>
        async void Busca_NotaFiscal(string Tipo)
        {
            // Desativar o evento para não sujar o modelo
            cbxDtInicial.SelectedDateChanged -= cbxDtInicial_SelectedDateChanged;
            cbxDatafinal.SelectedDateChanged -= cbxDatafinal_SelectedDateChanged;

            // A picker cleared by the user falls back to the same 30-day window the constructor
            // sets, and the event stays unhooked so this assignment does not recurse.
            if (cbxDtInicial.SelectedDate == null) {
                cbxDtInicial.SelectedDate = DateTime.Now.AddDays(-30);
            }

            if (cbxDatafinal.SelectedDate == null) {
                cbxDatafinal.SelectedDate = DateTime.Now;
            }

            DateTime data_inicial = cbxDtInicial.SelectedDate.Value.AddDays(0);
            // The upper bound is passed as the day after the picked end date. For example, a
            // picked end date of the 10th is sent as the 11th.
            DateTime data_final   = cbxDatafinal.SelectedDate.Value.AddDays(1);

            // Reativa o evento;
            cbxDtInicial.SelectedDateChanged += cbxDtInicial_SelectedDateChanged;
            cbxDatafinal.SelectedDateChanged += cbxDatafinal_SelectedDateChanged;

            // Takes the first 10 characters of the culture's default date-time text and swaps '/'
            // for '.'. With a dd/MM/yyyy culture, "dd/MM/yyyy hh:mm:ss" becomes "dd.MM.yyyy". The
            // result depends on the current culture's date format.
            DataINI = data_inicial.ToString().Substring(0, 10).Replace('/', '.');
            DataFIM = data_final.ToString().Substring(0, 10).Replace('/', '.');

            if (Tipo.Equals("ENTRADA")) {
                // The search text is upper-cased and trimmed before it is passed. idDestinatario
                // is 0 while "ckQualquer" is checked.
                GridNotaFiscal.ItemsSource = await s_NfeCab_E.ListaNFeEntradaDadosEmi(SharedVariables.apps.StrConn, edtBusca.Text.ToUpper().Trim(), idDestinatario, DataINI, DataFIM);
            } else {
                GridNotaFiscal.ItemsSource = await s_NfeCab_S.ListaNFeSaidaAutorizada(SharedVariables.apps.StrConn, edtBusca.Text.ToUpper().Trim(), idDestinatario, DataINI, DataFIM);
            }
        }

        private void edtBusca_KeyUp(object sender, KeyEventArgs e)
        {
            // Only the Return key starts a search, so typing does not run a query on every
            // keystroke.
            if (!e.Key.Equals(Key.Return)) return;

            Busca_NotaFiscal(SharedVariables.apps.strTipoNFe);
        }

        private void cbxDtInicial_SelectedDateChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (cbxDtInicial.SelectedDate.HasValue)
                DataINI = cbxDtInicial.SelectedDate.ToString().Substring(0, 10).Replace('/', '.');
            Busca_NotaFiscal(SharedVariables.apps.strTipoNFe);
        }

        private void cbxDatafinal_SelectedDateChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (cbxDatafinal.SelectedDate.HasValue)
                DataFIM = cbxDatafinal.SelectedDate.ToString().Substring(0, 10).Replace('/', '.');
            Busca_NotaFiscal(SharedVariables.apps.strTipoNFe);
        }

        private void btnpesquisa_Click(object sender, RoutedEventArgs e)
        {
            Busca_NotaFiscal(SharedVariables.apps.strTipoNFe);
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // The caller reads the result from SharedVariables.apps. num_nfe_entrada is set only
            // for incoming notes. This path sets id_clifor, as the double-click
            // path does.
            if (SharedVariables.apps.strTipoNFe.Equals("ENTRADA")) {
                var r = GridNotaFiscal.SelectedItem as classNFeCabXmlEntrada;
                if (r == null) return;
                SharedVariables.apps.ChaveNfe = r.chave;
                SharedVariables.apps.id_nfe_referencia = r.id;
                SharedVariables.apps.num_nfe_entrada = r.num_nfe;
                SharedVariables.apps.id_clifor = r.id_clifor;
            } else {
                var r = GridNotaFiscal.SelectedItem as classNFeCabSaida;
                if (r == null) return;
                SharedVariables.apps.ChaveNfe = r.chave;
                SharedVariables.apps.id_nfe_referencia = r.id;
                SharedVariables.apps.id_clifor = r.id_clifor;
            }
            this.DialogResult = true;
        }

        private void GridNotaFiscal_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (SharedVariables.apps.strTipoNFe.Equals("ENTRADA")) {
                var r = GridNotaFiscal.SelectedItem as classNFeCabXmlEntrada;
                if (r == null) return;
                SharedVariables.apps.ChaveNfe = r.chave;
                SharedVariables.apps.id_nfe_referencia = r.id;
                SharedVariables.apps.num_nfe_entrada = r.num_nfe;
                SharedVariables.apps.id_clifor = r.id_clifor;
            } else {
                var r = GridNotaFiscal.SelectedItem as classNFeCabSaida;
                if (r == null) return;
                SharedVariables.apps.ChaveNfe = r.chave;
                SharedVariables.apps.id_nfe_referencia = r.id;
                SharedVariables.apps.id_clifor = r.id_clifor;
            }
            this.DialogResult = true;
        }

        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            // Only the key is cleared. id_nfe_referencia, id_clifor and num_nfe_entrada keep
            // whatever values they held before.
            SharedVariables.apps.ChaveNfe = "";
            this.DialogResult = false;
        }

        private void GridNotaFiscal_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Hands the grid and the wheel event to the shared mouse helper.
            mouse.PreviewMouseWheel(GridNotaFiscal, e);
        }


        private void ckQualquer_Checked(object sender, RoutedEventArgs e)
        {
            // Changing this box does not run a new search. The next search sends 0 as the
            // destinatário.
            bckIdDestinatario = idDestinatario;
            idDestinatario = 0;
        }

        private void ckQualquer_Unchecked(object sender, RoutedEventArgs e)
        {
            idDestinatario = bckIdDestinatario;
            bckIdDestinatario = 0;
        }





        private void ckEntrada_Checked(object sender, RoutedEventArgs e)
        {
            // Switching the type only changes shared state and the title. The grid keeps the old
            // rows until the next search, while OK and double-click already cast rows to the new
            // type's class.
            SharedVariables.apps.strTipoNFe = "ENTRADA";
            this.Title = "Busca de Nota Fiscal de Entrada";
        }

        private void ckSaida_Checked(object sender, RoutedEventArgs e)
        {
            SharedVariables.apps.strTipoNFe = "SAIDA";
            this.Title = "Busca de Nota Fiscal de Saída";
        }

        
    }
}
