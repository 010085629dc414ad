/*
 * Fills the product-detail window's tax and unit fields for one NFe product line: the ICMS, PIS,
 * COFINS and IPI code lists, units of measure and product origin. PegaInfo_icms starts six
 * background tasks. Each task only hands a lambda to the WPF dispatcher, so the database loading
 * and the control updates all run on the UI thread, in whatever order the dispatcher takes them.
 * Each lambda loads its lookup list from the connection string in SharedVariables.apps, binds the
 * list to a combo box, clears the selection and then selects the first entry matching the
 * product's stored code. The progress loader is shown at the start and hidden once the ICMS lookup
 * finishes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using EvreVik.Classes;
using EvreVik.ViewModel;
using Xceed.Wpf.Toolkit;
using Xceed.Wpf.Toolkit.Primitives;
using System.Windows.Automation.Provider;
using EvreVik.Custom_Control;
using static Npgsql.PostgresTypes.PostgresCompositeType;
using Label = System.Windows.Controls.Label;

namespace EvreVik
{
    /// <summary>
    /// Interaction logic for NFeProdutoDetalhe.xaml
    /// </summary>
    public partial class NFeProdutoDetalhe : Window
    {
        /// <summary>
        /// Holds the ICMS CST list for this window; ListCST_ICMS is read only after ListaCST_ICMS
        /// has been awaited to fill it.
        /// </summary>
        localiza_cst s_cst = new localiza_cst();


        /// <summary>
        /// c supplies the codes to preselect: icms_cst, pis_cst, cofins_cst, ipi_cst, unid and
        /// orig. The method returns as soon as the six tasks are queued, so a caller cannot await
        /// the lookups or know when the fields are filled.
        /// </summary>
        public async void PegaInfo_icms(classNFeProduto c)
        {
            ProgresLoader.Visibility = Visibility.Visible;
            Task.Run(() =>
            {
                // The raised priority applies only to the pool thread making the short BeginInvoke
                // call; the lambda itself runs later on the dispatcher thread.
                System.Threading.Thread.CurrentThread.Priority = System.Threading.ThreadPriority.Highest;
                // Controls may only be touched from the UI thread, hence the dispatch; Send is the
                // highest dispatcher priority, so this work goes ahead of other queued UI work.
                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new Action(async () =>
                {
                    await s_cst.ListaCST_ICMS(SharedVariables.apps.StrConn);

                    // Only the first entry whose code equals the line's ICMS code is shown, with
                    // the code in the Tag that saving reads. If none matches, the text box keeps
                    // its previous text.
                    foreach (var item in s_cst.ListCST_ICMS.Where(x => x.cst.Equals(c.icms_cst)))
                    {
                        edtCSTDesc.Text = item.id_codigo + " - " + item.descricao;
                        edtCSTDesc.Tag = item.cst;
                        break;
                    }

                    // The loader is hidden when the ICMS lookup ends, even if the PIS, COFINS,
                    // IPI, unit or origin lists are still loading.
                    ProgresLoader.Visibility = Visibility.Hidden;
                }));
            });

            //////////////////////////////PIS///////////////////////
            Task.Run(() =>
            {
                System.Threading.Thread.CurrentThread.Priority = System.Threading.ThreadPriority.Highest;
                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new Action(async () =>
                {
                    await s_PIS.ListaCST_PIS_COFINS(SharedVariables.apps.StrConn);
                    cbxCST_PIS.ItemsSource = s_PIS.ListCST_PIS_COFINS;
                    // Clearing the selection first means a product whose code matches no entry
                    // shows an empty combo box.
                    cbxCST_PIS.SelectedIndex = -1;

                    foreach (var item in s_PIS.ListCST_PIS_COFINS.Where(x => x.codigo.Equals(c.pis_cst)))
                    {
                        cbxCST_PIS.SelectedItem = item;
                        break;
                    }
                }));
            });

            /////////////////////////////COFINS///////////
            Task.Run(() =>
            {
                System.Threading.Thread.CurrentThread.Priority = System.Threading.ThreadPriority.Highest;
                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new Action(async () =>
                {
                    await s_COFINS.ListaCST_PIS_COFINS(SharedVariables.apps.StrConn);
                    cbxCST_Cofins.ItemsSource = s_COFINS.ListCST_PIS_COFINS;
                    cbxCST_Cofins.SelectedIndex = -1;

                    foreach (var item in s_COFINS.ListCST_PIS_COFINS.Where(x => x.codigo.Equals(c.cofins_cst)))
                    {
                        cbxCST_Cofins.SelectedItem = item;
                        break;
                    }
                }));
            });

            //////////////////////////IPI/////////////////////
            Task.Run(() =>
            {
                System.Threading.Thread.CurrentThread.Priority = System.Threading.ThreadPriority.Highest;
                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new Action(async () =>
                {
                    // The IPI list is also loaded by TipoNFe, so the codes offered can differ with
                    // the note type.
                    await s_CST_IPI.ListaCST_IPI(SharedVariables.apps.StrConn, SharedVariables.apps.TipoNFe);
                    cbxCST_IPI.ItemsSource = s_CST_IPI.ListCST_IPI;
                    cbxCST_IPI.SelectedIndex = -1;

                    foreach (var item in s_CST_IPI.ListCST_IPI.Where(x => x.codigo.Equals(c.ipi_cst)))
                    {
                        cbxCST_IPI.SelectedItem = item;
                        break;
                    }
                }));
            });

            //////////////Unidades de Medida////////
            Task.Run(() =>
            {
                System.Threading.Thread.CurrentThread.Priority = System.Threading.ThreadPriority.Highest;
                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new Action(async () =>
                {
                    await s_unidU.ListaUnidades(SharedVariables.apps.StrConn);
                    cbxUniUso.ItemsSource = s_unidU.ListUnidades;
                    cbxUniUso.SelectedIndex = -1;
                    // Units are matched by sigla against the product's unid, for example unid "UN"
                    // selects the entry whose sigla is "UN".
                    foreach (var item in s_unidU.ListUnidades.Where(x => x.sigla.Equals(c.unid)))
                    {
                        cbxUniUso.SelectedItem = item;
                        break;
                    }
                }));
            });

            //////////////////Origem do produto///////////////////////
            Task.Run(() =>
            {
                System.Threading.Thread.CurrentThread.Priority = System.Threading.ThreadPriority.Highest;
                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new Action(async () =>
                {
                    await s_origem.ListaOrigemProd(SharedVariables.apps.StrConn);
                    cbxOrigem.ItemsSource = s_origem.ListOrigemProd;
                    cbxOrigem.SelectedIndex = -1;

                    foreach (var item in s_origem.ListOrigemProd)
                    {
                        // An orig of -1 means the product has no origin, and the loop only keeps
                        // the selection cleared. Any other value selects the first item whose
                        // id_codigo equals it, for example orig 2 selects the entry with id_codigo
                        // 2.
                        if (c.orig != -1)
                        {
                            if (item.id_codigo == c.orig)
                            {
                                cbxOrigem.SelectedItem = item;
                                break;
                            }
                        }
                        else
                        {
                            cbxOrigem.SelectedIndex = -1;
                        }
                    }
                }));
            });
        }
    }
}
