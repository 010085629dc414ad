/*
 * Fills a ReportViewer window with a stock count report. When the viewer loads, the handler
 * queries the logo settings, the company's own registration, its phones and the product stock
 * list, all with the shared connection string, and wraps each result in a named report data
 * source. It then picks the embedded report definition and a title based on
 * SharedVariables.apps.TipoRelatorio, fixes the page to A4 with no margins and renders in print
 * layout.
 */
using EvreVik.ViewModel;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Printing;
using System.Printing;
using System.Security;
using System.Windows;

namespace EvreVik.Relatorios
{
    /// <summary>
    /// Interaction logic for rlMainContagemEstoque.xaml
    /// </summary>
    public partial class rlMainContagemEstoque : Window
    {
        public rlMainContagemEstoque()
        {
            InitializeComponent();
        }

        Selects.SelectFone s_Fone = new Selects.SelectFone();
        App app = System.Windows.Application.Current as App;
        Selects.SelectEstoque s_Estoq = new Selects.SelectEstoque();
        Selects.SelectsClifor s_clifor = new Selects.SelectsClifor();
        Selects.SelectCongGeraisLogo s_Gerais = new Selects.SelectCongGeraisLogo();

        private async void ContageEstoque_Load(object sender, EventArgs e)
        {
            ObservableCollection<global::ViewModel.classConfigGeral_Logo> Logo = await s_Gerais.ListaGerais(SharedVariables.apps.StrConn);
            ObservableCollection<classListClifor> MeusDados = await s_clifor.ListaClifor(SharedVariables.apps.StrConn, "M", "ID", "-1");
            ObservableCollection<global::ViewModel.classFone> Fone = await s_Fone.ListaFone(SharedVariables.apps.StrConn, -1, 1);
            // The product list is fetched synchronously, and the same TipoRelatorio value that
            // chooses the title below is also passed to this query.
            ObservableCollection<global::ViewModel.classProdEstoqCusto> ListaProdutos = s_Estoq.ListaProdEstoqCusto(SharedVariables.apps.StrConn, SharedVariables.apps.TipoRelatorio);

            Microsoft.Reporting.WinForms.ReportDataSource dsLogo = new Microsoft.Reporting.WinForms.ReportDataSource("dsLogo", Logo);
            Microsoft.Reporting.WinForms.ReportDataSource dsFone = new Microsoft.Reporting.WinForms.ReportDataSource("dsFone", Fone);
            Microsoft.Reporting.WinForms.ReportDataSource dsMeusDados = new Microsoft.Reporting.WinForms.ReportDataSource("dsMeusDados", MeusDados);
            // The variable is dsEstrutura, but the report binds by the name given here, dsProduto,
            // so that name must match the dataset in the .rdlc.
            Microsoft.Reporting.WinForms.ReportDataSource dsEstrutura = new Microsoft.Reporting.WinForms.ReportDataSource("dsProduto", ListaProdutos);

            ImageModel img = new ImageModel();
            // Each logo row overwrites the blob, so the last row wins; with no rows the ImageModel
            // keeps its defaults when PaddingLeft is read.
            foreach (global::ViewModel.classConfigGeral_Logo c in Logo)
            {
                img.Blob = c.logo;
            }

            // The report definition is set before SetParameters because parameters are checked
            // against the loaded definition.
            ContageEstoque.LocalReport.ReportEmbeddedResource = "EvreVik.Relatorios.rlContagemEstoque.rdlc";
            ContageEstoque.LocalReport.SetParameters(new Microsoft.Reporting.WinForms.ReportParameter("PaddingLeft", img.PaddingLeft));
            if (SharedVariables.apps.TipoRelatorio.Equals("TodosCadastrado"))
                ContageEstoque.LocalReport.SetParameters(new Microsoft.Reporting.WinForms.ReportParameter("Titulo", "Relatório Todos Prod. Cadastrado"));
            else
                ContageEstoque.LocalReport.SetParameters(new Microsoft.Reporting.WinForms.ReportParameter("Titulo", "Relatório Contagem de Estoque"));

            PageSettings newPageSettings = new PageSettings();
            // PaperSize takes hundredths of an inch, so 827 by 1169 is 8.27 by 11.69 inches, the
            // A4 sheet; RawKind marks it as the standard A4 kind.
            newPageSettings.PaperSize = new PaperSize("A4", 827, 1169) { RawKind = (int)PaperKind.A4 };
            newPageSettings.Margins = new Margins(0, 0, 0, 0);

            ContageEstoque.SetPageSettings(newPageSettings);

            ContageEstoque.LocalReport.DataSources.Add(dsLogo);
            ContageEstoque.LocalReport.DataSources.Add(dsEstrutura);
            ContageEstoque.LocalReport.DataSources.Add(dsMeusDados);
            ContageEstoque.LocalReport.DataSources.Add(dsFone);

            // Print layout with page-width zoom shows the sheet as it will print; RefreshReport
            // comes last so the sources and parameters above are used.
            ContageEstoque.SetDisplayMode(Microsoft.Reporting.WinForms.DisplayMode.PrintLayout);
            ContageEstoque.ZoomMode = Microsoft.Reporting.WinForms.ZoomMode.PageWidth;
            ContageEstoque.ZoomPercent = 100;
            ContageEstoque.RefreshReport();
        }
    }
}
