/*
 * Shows a payable or receivable titles report in a ReportViewer window. The constructor only
 * stores the filter arguments and builds two header texts, the account type with the status of the
 * titles and the period, and nothing is queried until the viewer's load handler runs. That handler
 * fetches the titles with those same filters, plus the logo, own company data and phones. It keeps
 * only titles that are not cancelled and have a positive value, then renders the embedded report
 * on an A4 page with no margins.
 */
using EvreVik.ViewModel;
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Printing;
using System.Linq;
using System.Printing;
using System.Security;
using System.Windows;

namespace EvreVik.Relatorios
{
    /// <summary>
    /// Interaction logic for rlMainContasPagarReceber.xaml
    /// </summary>
    public partial class rlMainContasPagarReceber : Window
    {
        /// <summary>
        /// TipoRelatorio defaults to REC; for receivables it chooses between the Recebimento and
        /// Faturamento period labels, and it is also passed to the titles query.
        /// </summary>
        public rlMainContasPagarReceber(string _DataINI, string _DataFIM, string _edtBusca, string _TipoBusca, string _TipoCadastro, string _COLUNA, string _TEXTO, string TipoRelatorio = "REC")
        {
            InitializeComponent();
            // This assignment overrides the field initializer of TipoRelatorio, since initializers
            // run before the constructor body.
            this.TipoRelatorio = TipoRelatorio;
            DataINI = _DataINI;
            DataFIM = _DataFIM;
            edtBusca = _edtBusca;
            TipoBusca = _TipoBusca;
            TipoCadastro = _TipoCadastro;
            COLUNA = _COLUNA;
            TEXTO = _TEXTO;
            // Only PAG and REC set a prefix and a period; for any other TipoCadastro, TipoConta
            // stays null, the += below yields just the status text, and Periodo stays empty.
            if (TipoCadastro.Equals("PAG"))
            {
                TipoConta = "Contas a Pagar ";
                // Every dot in the dates becomes a slash, so a value written as 1.2.3 shows as
                // 1/2/3.
                Periodo = DataINI.Replace(".", "/") + " a " + DataFIM.Replace(".", "/");
            }
            else if (TipoCadastro.Equals("REC"))
            {
                TipoConta = "Contas a Receber ";
                // Example: TipoCadastro REC with the default TipoRelatorio gives Periodo
                // "Recebimento de: " followed by the converted dates; any other TipoRelatorio
                // gives "Faturamento de: ".
                Periodo = (TipoRelatorio.Equals("REC") ? "Recebimento de: " : "Faturamento de: ") + DataINI.Replace(".", "/") + " a " + DataFIM.Replace(".", "/");
            }
            switch (TipoBusca)
            {
                case "ATRASO":
                    TipoConta += "Títulos Em Atraso";
                    break;
                case "ABERTO":
                    TipoConta += "Títulos Em Aberto";
                    break;
                case "QUITADOS":
                    TipoConta += "Títulos Quitados";
                    break;
                case "TODOS":
                    TipoConta += "Todos Os Títulos No Período";
                    break;
                case "TODOS_NAO_CALCEL":
                    TipoConta += "Todos Os Títulos No Período";
                    break;
            }
        }

        /// <summary>
        /// Filter values captured by the constructor and read again in the load handler for the
        /// query and the report parameters.
        /// </summary>
        private string Periodo = "";
        private string DataINI, DataFIM;
        private string edtBusca, TipoBusca;
        private string TipoCadastro, COLUNA, TEXTO;
        private string TipoConta, TipoRelatorio = "";

        Selects.SelectFone s_Fone = new Selects.SelectFone();
        App app = System.Windows.Application.Current as App;
        Selects.SelectEmail s_Email = new Selects.SelectEmail();
        Selects.SelectsClifor s_clifor = new Selects.SelectsClifor();
        Selects.SelectFinanceiro s_Duplicata = new Selects.SelectFinanceiro();
        Selects.SelectCongGeraisLogo s_Gerais = new Selects.SelectCongGeraisLogo();

        private async void rlFinanceiro_Load(object sender, EventArgs e)
        {

            // The titles query receives every stored filter unchanged, while the other three
            // queries take fixed arguments.
            ObservableCollection<ViewModel.classTitulosReceber> ListTitulos = await s_Duplicata.ListaTituloReceber(SharedVariables.apps.StrConn, DataINI, DataFIM, edtBusca, TipoBusca, TipoCadastro, COLUNA, TEXTO, TipoRelatorio);
            ObservableCollection<global::ViewModel.classConfigGeral_Logo> Logo = await s_Gerais.ListaGerais(SharedVariables.apps.StrConn);
            ObservableCollection<classListClifor> MeusDados = await s_clifor.ListaClifor(SharedVariables.apps.StrConn, "M", "ID", "-1");
            ObservableCollection<global::ViewModel.classFone> Fone = await s_Fone.ListaFone(SharedVariables.apps.StrConn, -1, 1);

            Microsoft.Reporting.WinForms.ReportDataSource dsLogo = new Microsoft.Reporting.WinForms.ReportDataSource("dsLogo", Logo);
            // Cancelled titles and titles whose vdup is zero or negative are dropped, so a title
            // with vdup 0 never reaches the report; Where is evaluated only when the report reads
            // the source.
            Microsoft.Reporting.WinForms.ReportDataSource dsTitulos = new Microsoft.Reporting.WinForms.ReportDataSource("dsTitulos", ListTitulos.Where(x => x.cancelado == false && x.vdup > 0));
            Microsoft.Reporting.WinForms.ReportDataSource dsMeusDados = new Microsoft.Reporting.WinForms.ReportDataSource("dsMeusDados", MeusDados);
            Microsoft.Reporting.WinForms.ReportDataSource dsFone = new Microsoft.Reporting.WinForms.ReportDataSource("dsFone", Fone);

            ImageModel img = new ImageModel();
            // The last logo row supplies the blob in place when PaddingLeft is read; an empty list
            // leaves the ImageModel defaults.
            foreach (global::ViewModel.classConfigGeral_Logo c in Logo)
            {
                img.Blob = c.logo;
            }


            // The definition is chosen before the three parameters are set, since they are checked
            // against it.
            rlFinanceiro.LocalReport.ReportEmbeddedResource = "EvreVik.Relatorios.rlContasPagarReceber.rdlc";
            rlFinanceiro.LocalReport.SetParameters(new Microsoft.Reporting.WinForms.ReportParameter("PaddingLeft", img.PaddingLeft));
            rlFinanceiro.LocalReport.SetParameters(new Microsoft.Reporting.WinForms.ReportParameter("TipoConta", TipoConta));
            rlFinanceiro.LocalReport.SetParameters(new Microsoft.Reporting.WinForms.ReportParameter("Periodo", Periodo));

            PageSettings newPageSettings = new PageSettings();
            // 827 by 1169 hundredths of an inch is the A4 sheet, and zero margins let the report
            // layout control all spacing.
            newPageSettings.PaperSize = new PaperSize("A4", 827, 1169) { RawKind = (int)PaperKind.A4 };
            newPageSettings.Margins = new Margins(0, 0, 0, 0);

            rlFinanceiro.SetPageSettings(newPageSettings);

            // Source names must match the dataset names in the .rdlc, because the report binds
            // each dataset by name.
            rlFinanceiro.LocalReport.DataSources.Add(dsLogo);
            rlFinanceiro.LocalReport.DataSources.Add(dsTitulos);
            rlFinanceiro.LocalReport.DataSources.Add(dsMeusDados);

            // RefreshReport runs after all sources and parameters are in place, so the render uses
            // them.
            rlFinanceiro.SetDisplayMode(Microsoft.Reporting.WinForms.DisplayMode.PrintLayout);
            rlFinanceiro.ZoomMode = Microsoft.Reporting.WinForms.ZoomMode.PageWidth;
            rlFinanceiro.ZoomPercent = 100;
            rlFinanceiro.RefreshReport();
        }

    }
}
