/*
 * Edits the four margins of the 80 mm receipt for one printer. The constructor loads the stored
 * margins into the controls. OK writes them back by printer id and records success in Resultado.
 * Every close copies Resultado into DialogResult, so Cancel reports true after an earlier
 * successful save. Test prints the latest note on the printer's "CX" entries.
 */
using EvreVik.PDV_Telas.ClassesAux;
using EvreVik.Selects;
using EvreVik.ViewModel;
using System;
using System.Linq;
using System.Windows;
using ViewModel;

namespace EvreVik.PDV_Telas
{
    /// <summary>
    /// Lógica interna para configimpressao80mm.xaml
    /// </summary>
    public partial class ConfigImpressao80mm : Window
    {
        App app = Application.Current as App;
        ClassUpdate Update = new ClassUpdate();
        SelectNfeCab sNfeCab = new SelectNfeCab();
        classAuxiliarTelas Aux = new classAuxiliarTelas();
        private int id_impressora = 0;
        SelectImpressorasPDV sImpressora = new SelectImpressorasPDV();
        SelectPDV_Config_Imp80 sConfig = new SelectPDV_Config_Imp80();
        /// <summary>
        /// This becomes true after the first successful save and is never reset.
        /// </summary>
        bool Resultado = false;
        public ConfigImpressao80mm(int id_impressora)
        {
            InitializeComponent();
            this.id_impressora = id_impressora;
            Inicializa();
        }

        private async void Inicializa()
        {
            await sConfig.BuscaConfigImp80(SharedVariables.apps.StrConn, id_impressora);
            // When there are several rows, the last one wins. When there are none, the controls
            // keep their XAML values.
            foreach (ClassConfigImpressao80mm c in sConfig.ListConfigImp80)
            {
                edtMarginTop.Value = c.margin_top;
                edtMarginLeft.Value = c.margin_left;
                edtMarginRight.Value = c.margin_right;
                edtMarginBottom.Value = c.margin_bottom;
            }
        }
        private async void btnTest_Click(object sender, RoutedEventArgs e)
        {
            classeImprimeRecibo ImpRec = new classeImprimeRecibo();
            int id_nfe = await sNfeCab.SelectMaxID(SharedVariables.apps.StrConn);
            // SelectMaxID returning 0 is treated as no note existing yet.
            if (id_nfe == 0)
            {
                MessageBox.Show("Você ainda não emitiu nenhuma nota para poder imprimir!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            await sImpressora.BuscaImpressorasById(SharedVariables.apps.StrConn, id_impressora);
            // Each matching entry passes its own paper type and id to the receipt printer.
            foreach (ClassImpressorasPDV c in sImpressora.ListImpressoras.Where(x => x.local_impressora.Equals("CX")))
                ImpRec.CupomFiscal(id_nfe.ToString(), c.nome_impressora, c.tipo_papel, c.id, true);
        }

        /// <summary>
        /// Null margins become 0 so ToString yields a number. The update matches on id_impressora,
        /// not on a configuration id. The window stays open after saving.
        /// </summary>
        private async void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if (edtMarginTop.Value == null)
                edtMarginTop.Value = 0;
            if (edtMarginLeft.Value == null)
                edtMarginLeft.Value = 0;
            if (edtMarginRight.Value == null)
                edtMarginRight.Value = 0;
            if (edtMarginBottom.Value == null)
                edtMarginBottom.Value = 0;
            string UPDATE = "update pdv_config_impressao80mm set margin_top='" + Aux.ReplaceVirgula(edtMarginTop.Value.ToString()) +
                "', margin_left='" + Aux.ReplaceVirgula(edtMarginLeft.Value.ToString()) +
                "', margin_right = '" + Aux.ReplaceVirgula(edtMarginRight.Value.ToString()) +
                "', margin_bottom = '" + Aux.ReplaceVirgula(edtMarginBottom.Value.ToString()) +
                "' where id_impressora ='" + id_impressora.ToString() + "';";
            if (await Update.ExcSql(SharedVariables.apps.StrConn, UPDATE))
            {
                Resultado = true;
                MessageBox.Show("As informações foram salvas!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Cancel and the title-bar close both pass through here, so the caller sees true only if a
        /// save succeeded earlier.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            DialogResult = Resultado;
        }
    }
}
