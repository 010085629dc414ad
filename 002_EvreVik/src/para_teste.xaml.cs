/*
 * A WPF window that loads its XAML layout in the constructor and then runs its own setup step. It
 * holds a report composition object, the running App instance and a fixed product id as fields.
 */
using System.Windows;
using ClosedXML.Excel;
using EvreVik.ViewModel;
using EvreVik.Selects;
using FastReport.Export.PdfSimple;

namespace EvreVik
{
    /// <summary>
    /// Interaction logic for para_teste.xaml
    /// </summary>
    public partial class para_teste : Window
    {
        ComposicaoRelatRoteiro s_Estrutura = new ComposicaoRelatRoteiro();
        App app = Application.Current as App;
        int id_prod = 129;
        public para_teste()
        {
            InitializeComponent();
            Inicializa();
        }

        private void Inicializa()
        {

        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
