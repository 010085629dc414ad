using System;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

namespace EvreVik
{
    public partial class cad_clifor
    {
        /// <summary>
        /// Selects in cbxFormaPg the payment term stored on the record chosen in GridClifor
        /// (id_prazopagamento) and keeps its id in id_Prazo, only while the window still shows that
        /// record (a new form cleared id_clifor to 0 meanwhile). It runs on a worker thread, so the
        /// grid and the combo are reached through the dispatcher. A record without a term, or with
        /// one that is not in the list, leaves the selection as it is.
        /// </summary>
        private void CarregaFormaPg()
        {
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                var item = GridClifor.SelectedItem as EvreVik.ViewModel.classListClifor;
                if (item == null || s_Prazo.ListPrazo == null || id_clifor != item.id_clifor) return;

                foreach (var prazo in s_Prazo.ListPrazo.Where(p => p.id == item.id_prazopagamento))
                {
                    cbxFormaPg.SelectedItem = prazo;
                    id_Prazo = prazo.id;
                    break;
                }
            }));
        }
    }
}
