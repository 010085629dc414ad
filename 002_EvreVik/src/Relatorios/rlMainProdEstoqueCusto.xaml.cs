/*
 * Shows a stock report with cost data in the window's report viewer. On load, it queries the logo
 * settings, the own-company record and its phone, and a product list chosen by the shared
 * TipoRelatorio. It registers these as named data sources of the embedded rlProdEstoqueCusto.rdlc,
 * sets the PaddingLeft and Titulo parameters, and fixes an A4 page with zero margins. The
 * connection string and report type are read from the shared apps state at load time.
 */
using EvreVik.Selects;
using System;
using System.Windows;
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Printing;


namespace EvreVik.Relatorios
{
    /// <summary>
    /// Lógica interna para rlMainProdEstoqueCusto.xaml
    /// </summary>
    public partial class rlMainProdEstoqueCusto : Window
    {
        SelectCongGeraisLogo s_Gerais = new SelectCongGeraisLogo();
        SelectsClifor s_clifor = new SelectsClifor();
        SelectFone s_Fone = new SelectFone();
        SelectEmail s_Email = new SelectEmail();
        SelectEstoque s_Estoq = new SelectEstoque();

        App app = (App.Current as App);
        public rlMainProdEstoqueCusto()
        {
            InitializeComponent();
        }

        private async void ProdEstCusto_Load(object sender, EventArgs e)
        {
            var Logo = await s_Gerais.ListaGerais(SharedVariables.apps.StrConn);
            var MeusDados = await s_clifor.ListaClifor(SharedVariables.apps.StrConn, "M", "ID", "-1");
            var Fone = await s_Fone.ListaFone(SharedVariables.apps.StrConn, -1, 1);
            // TipoRelatorio both filters this list and picks the title set below.
            var ListaProdutos = s_Estoq.ListaProdEstoqCusto(SharedVariables.apps.StrConn, SharedVariables.apps.TipoRelatorio);

            // DataSources
            Microsoft.Reporting.WinForms.ReportDataSource dsLogo = new Microsoft.Reporting.WinForms.ReportDataSource("dsLogo", Logo);
            Microsoft.Reporting.WinForms.ReportDataSource dsMeusDados = new Microsoft.Reporting.WinForms.ReportDataSource("dsMeusDados", MeusDados);
            Microsoft.Reporting.WinForms.ReportDataSource dsFone = new Microsoft.Reporting.WinForms.ReportDataSource("dsFone", Fone);
            // The variable is named dsEstrutura but registers under "dsProduto", which is the
            // dataset name the rdlc looks up.
            Microsoft.Reporting.WinForms.ReportDataSource dsEstrutura = new Microsoft.Reporting.WinForms.ReportDataSource("dsProduto", ListaProdutos);

            ImageModel img = new ImageModel();

            // The last row's logo wins, and an empty list leaves Blob at ImageModel's default.
            // PaddingLeft is read only after this loop.
            foreach (var c in Logo)
            {
                img.Blob = c.logo;
            }

            // Adicionar Logotipo do Relatório
            this.ProdEstCusto.LocalReport.ReportEmbeddedResource = "EvreVik.Relatorios.rlProdEstoqueCusto.rdlc";
            // ReportEmbeddedResource is assigned first so that the definition declaring
            // PaddingLeft is loaded when the parameter is set.
            this.ProdEstCusto.LocalReport.SetParameters(new Microsoft.Reporting.WinForms.ReportParameter("PaddingLeft", img.PaddingLeft));

            //===========================//
            // Descrição do Título
            //===========================//
            if (SharedVariables.apps.TipoRelatorio.Equals("TodoEstoque"))
                this.ProdEstCusto.LocalReport.SetParameters(new Microsoft.Reporting.WinForms.ReportParameter("Titulo", "Relatório de Produto Em Estoque"));
            else if (SharedVariables.apps.TipoRelatorio.Equals("ApenasMateriaPrima"))
                this.ProdEstCusto.LocalReport.SetParameters(new Microsoft.Reporting.WinForms.ReportParameter("Titulo", "Relatório de Matéria Prima Em Estoque"));

            //===========================//
            // Imprimir na folha tamanho A4
            //===========================//
            var newPageSettings = new PageSettings();
            // The size is in hundredths of an inch: 827 x 1169 gives 8.27 x 11.69 inches, an A4
            // sheet, and RawKind tags it as the A4 paper kind.
            newPageSettings.PaperSize = new System.Drawing.Printing.PaperSize("A4", 827, 1169) { RawKind = (int)System.Drawing.Printing.PaperKind.A4 }; // ISO A4
            newPageSettings.Margins = new System.Drawing.Printing.Margins(0, 0, 0, 0);
            this.ProdEstCusto.SetPageSettings(newPageSettings);

            this.ProdEstCusto.LocalReport.DataSources.Add(dsLogo);
            this.ProdEstCusto.LocalReport.DataSources.Add(dsEstrutura);
            this.ProdEstCusto.LocalReport.DataSources.Add(dsMeusDados);
            this.ProdEstCusto.LocalReport.DataSources.Add(dsFone);
            //===========================//
            this.ProdEstCusto.SetDisplayMode(Microsoft.Reporting.WinForms.DisplayMode.PrintLayout);
            // ZoomMode must be Percent for the ZoomPercent of 100 below to be used.
            this.ProdEstCusto.ZoomMode = Microsoft.Reporting.WinForms.ZoomMode.Percent;
            this.ProdEstCusto.ZoomPercent = 100;
            // Runs last so the render picks up all data sources, parameters and the page setup.
            this.ProdEstCusto.RefreshReport();
        }
    }
}
