/*
 * Builds and shows the production-order report in the window's report viewer. On load, the handler
 * queries the logo settings, the production orders filtered by the shared TipoRelatorio, the
 * own-company record and its phone. It wraps each result in a named report data source, loads the
 * embedded rdlc, sets the PaddingLeft and NomeRelatorio parameters, and fixes an A4 page with no
 * margins. The connection string and report type both come from the shared apps state, which must
 * be set before this window loads.
 */
using EvreVik.Selects;
using EvreVik.ViewModel;
using Npgsql;
using SharedVariables;
using System;
using System.Data.Common;

using System.Windows;

namespace EvreVik.Relatorios
{
    /// <summary>
    /// Lógica interna para rlMainOrdemProducaoPendente.xaml
    /// </summary>
    public partial class rlMainOrdemProducaoPendente : Window
    {

        SelectCongGeraisLogo s_Gerais = new SelectCongGeraisLogo();
        SelectOrdemProducao s_Pedido = new SelectOrdemProducao();
        SelectsClifor s_clifor = new SelectsClifor();
        SelectFone s_Fone = new SelectFone();
        SelectEmail s_Email = new SelectEmail();
        String modFrete = "";

        App app = (App.Current as App);
        public rlMainOrdemProducaoPendente()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each query is awaited before the next one starts, so the four lists are fetched one
        /// after another.
        /// </summary>
        private async void Ordem_Producao_Pendente_Load(object sender, System.EventArgs e)
        {
            //ViewModel
            var Logo = await s_Gerais.ListaGerais(SharedVariables.apps.StrConn);
            // The same TipoRelatorio value that picks the title below also filters which orders
            // are listed.
            var Pedido = await s_Pedido.ListaRelatoriOrdemAtrazo(apps.StrConn, apps.TipoRelatorio);
            var MeusDados = await s_clifor.ListaClifor(apps.StrConn, "M", "ID", "-1");
            var Fone = await s_Fone.ListaFone(apps.StrConn, -1, 1);

            // DataSources
            Microsoft.Reporting.WinForms.ReportDataSource dsLogo = new Microsoft.Reporting.WinForms.ReportDataSource("dsLogo", Logo);
            // The name given to each ReportDataSource must match the dataset name inside the rdlc,
            // or the report cannot bind that dataset.
            Microsoft.Reporting.WinForms.ReportDataSource dsRelatOrdemPoducaoAtrazo = new Microsoft.Reporting.WinForms.ReportDataSource("dsRelatOrdemPoducaoAtrazo", Pedido);
            Microsoft.Reporting.WinForms.ReportDataSource dsMeusDados = new Microsoft.Reporting.WinForms.ReportDataSource("dsMeusDados", MeusDados);
            Microsoft.Reporting.WinForms.ReportDataSource dsFone = new Microsoft.Reporting.WinForms.ReportDataSource("dsFone", Fone);

            ImageModel img = new ImageModel();

            // Only the last row's logo survives: with two rows the second overwrites the first,
            // and with no rows Blob keeps ImageModel's default.
            foreach (var c in Logo)
            {
                img.Blob = c.logo;
            }

            // The embedded definition is set before SetParameters because the parameters are
            // checked against the ones this rdlc declares.
            this.Ordem_Producao_Pendente.LocalReport.ReportEmbeddedResource = "EvreVik.Relatorios.rlOrdemProducaoPendente.rdlc";
            this.Ordem_Producao_Pendente.LocalReport.SetParameters(new Microsoft.Reporting.WinForms.ReportParameter("PaddingLeft", img.PaddingLeft));

            //===========================//
            // Imprimir na folha tamanho A4
            //===========================//
            var newPageSettings = new System.Drawing.Printing.PageSettings();
            // PaperSize is in hundredths of an inch, so 827 x 1169 is 8.27 x 11.69 inches, an A4
            // sheet.
            newPageSettings.PaperSize = new System.Drawing.Printing.PaperSize("A4", 827, 1169) { RawKind = (int)System.Drawing.Printing.PaperKind.A4 }; // ISO A4
            newPageSettings.Margins = new System.Drawing.Printing.Margins(0, 0, 0, 0);
            this.Ordem_Producao_Pendente.SetPageSettings(newPageSettings);

            this.Ordem_Producao_Pendente.LocalReport.DataSources.Add(dsLogo);
            this.Ordem_Producao_Pendente.LocalReport.DataSources.Add(dsRelatOrdemPoducaoAtrazo);
            this.Ordem_Producao_Pendente.LocalReport.DataSources.Add(dsMeusDados);
            this.Ordem_Producao_Pendente.LocalReport.DataSources.Add(dsFone);
            String NomeRelatorio = "PEDIDOS PENDENTES:";

            // Any value other than the two matched here keeps the default title. TipoRelatorio
            // must not be null, or Equals throws.
            if (SharedVariables.apps.TipoRelatorio.Equals("OrdemProducaoAtrazo")) NomeRelatorio = "PRODUÇÃO EM ATRASO:";
            else if (SharedVariables.apps.TipoRelatorio.Equals("OrdemProducaoPendente")) NomeRelatorio = "PRODUÇÃO PENDENTE:";
            this.Ordem_Producao_Pendente.LocalReport.SetParameters(new Microsoft.Reporting.WinForms.ReportParameter("NomeRelatorio", NomeRelatorio));

            this.Ordem_Producao_Pendente.SetDisplayMode(Microsoft.Reporting.WinForms.DisplayMode.PrintLayout);
            this.Ordem_Producao_Pendente.ZoomMode = Microsoft.Reporting.WinForms.ZoomMode.Percent;
            this.Ordem_Producao_Pendente.ZoomPercent = 100;
            // Called last so rendering sees every data source, parameter and page setting
            // configured above.
            this.Ordem_Producao_Pendente.RefreshReport();
        }
    }
}
