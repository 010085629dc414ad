/*
 * Fills a print preview of a production order using the quotation queries. The load handler awaits
 * the logo settings, the order and product rows for SharedVariables.apps.id_OrdemProducao, the
 * record ListaClifor returns for fixed arguments, and the phones. A freight label is derived from
 * tipo_frete. The results are then bound with their parameters to rlOrdemProducao.rdlc, which is
 * rendered. id_OrdemProducao must be set before the window loads.
 */
using System;
using System.Windows;
using Microsoft.Reporting.WinForms;
using EvreVik.ViewModel;
using System.Diagnostics.CodeAnalysis;
using System.Printing;
using System.Windows.Controls;
using System.Windows.Media;
using Selects;

namespace EvreVik.Relatorios
{
    /// <summary>
    /// Lógica interna para rlMainOrdemProducao.xaml
    /// </summary>
    public partial class rlMainOrdemProducao : Window
    {
        public rlMainOrdemProducao()
        {
            InitializeComponent();
        }

        Selects.SelectCongGeraisLogo s_Gerais = new Selects.SelectCongGeraisLogo();
        Selects.SelectOrcamentoPedido s_Pedido = new Selects.SelectOrcamentoPedido();
        Selects.SelectsClifor s_clifor = new Selects.SelectsClifor();
        Selects.SelectFone s_Fone = new Selects.SelectFone();
        Selects.SelectEmail s_Email = new Selects.SelectEmail();
        private App app = Application.Current as App;
        /// <summary>
        /// Starts empty; an unmatched tipo_frete leaves the label as it was.
        /// </summary>
        string modFrete = "";
        /// <summary>
        /// Because this is an async void handler, a failing query ends it before the viewer gets a
        /// definition or data.
        /// </summary>
        private async void OrdemProducao_Load(object sender, EventArgs e)
        {
            var Logo = await s_Gerais.ListaGerais(SharedVariables.apps.StrConn);
            // The production order id goes through the quotation query, so its rows have the same
            // shape as a quotation's.
            var Pedido = await s_Pedido.ListaOrcamentoPedidoID(SharedVariables.apps.StrConn, SharedVariables.apps.id_OrdemProducao);
            var MeusDados = await s_clifor.ListaClifor(SharedVariables.apps.StrConn, "M", "ID", "-1");
            var Fone = await s_Fone.ListaFone(SharedVariables.apps.StrConn, -1, 1);
            var Produtos = await s_Pedido.ListaPedidoProduto(SharedVariables.apps.StrConn, SharedVariables.apps.id_OrdemProducao, 0);

            // The last matching order row decides the label.
            foreach (var c in Pedido)
                switch (c.tipo_frete)
                {
                    case 0: modFrete = "0 - Por Conta do Emitente (CIF)"; break;
                    case 1: modFrete = "1 - Por Conta do Destinatário (FOB)"; break;
                    case 2: modFrete = "2 - Por Conta de Terceiros"; break;
                    case 3: modFrete = "3 - Transp. Próprio Remetente"; break;
                    case 4: modFrete = "4 - Transp. Próprio Destinatário"; break;
                    case 9: modFrete = "9 - Sem Frete"; break;
                }


            ReportDataSource dsLogo = new ReportDataSource("dsLogo", Logo);
            // Registered as "dsOrcamento" despite the variable name, since the name must equal the
            // dataset declared in rlOrdemProducao.rdlc.
            ReportDataSource dsOrdemProducao = new ReportDataSource("dsOrcamento", Pedido);
            ReportDataSource dsMeusDados = new ReportDataSource("dsMeusDados", MeusDados);
            ReportDataSource dsFone = new ReportDataSource("dsFone", Fone);
            ReportDataSource dsPedidoProduto = new ReportDataSource("dsPedidoProduto", Produtos);
            ImageModel img = new ImageModel();

            // The last logo row wins; an empty result leaves Blob unset when PaddingLeft is read.
            foreach (var c in Logo)
            {
                img.Blob = c.logo;
            }

            // Assigned before SetParameters, since LocalReport checks parameters against the
            // definition; unlike the quotation reports, no CasaDecimal is sent.
            OrdemProducao.LocalReport.ReportEmbeddedResource = "EvreVik.Relatorios.rlOrdemProducao.rdlc";
            OrdemProducao.LocalReport.SetParameters(new ReportParameter("PaddingLeft", img.PaddingLeft));
            System.Drawing.Printing.PageSettings newPageSettings = new System.Drawing.Printing.PageSettings();
            // Sizes are in hundredths of an inch, so 827 by 1169 is 8.27 by 11.69 inches, an A4
            // sheet printed with zero margins.
            newPageSettings.PaperSize = new System.Drawing.Printing.PaperSize("A4", 827, 1169) { RawKind = (int)System.Drawing.Printing.PaperKind.A4 };
            newPageSettings.Margins = new System.Drawing.Printing.Margins(0, 0, 0, 0);
            OrdemProducao.SetPageSettings(newPageSettings);

            
            // All five sources and both remaining parameters must be added before RefreshReport
            // renders.
            OrdemProducao.LocalReport.DataSources.Add(dsLogo);
            OrdemProducao.LocalReport.DataSources.Add(dsOrdemProducao);
            OrdemProducao.LocalReport.DataSources.Add(dsPedidoProduto);
            OrdemProducao.LocalReport.DataSources.Add(dsMeusDados);
            OrdemProducao.LocalReport.DataSources.Add(dsFone);
            OrdemProducao.LocalReport.SetParameters(new ReportParameter("modFrete", modFrete));
            OrdemProducao.LocalReport.SetParameters(new ReportParameter("transportador", SharedVariables.apps.transportador));


            OrdemProducao.SetDisplayMode(DisplayMode.PrintLayout);
            OrdemProducao.ZoomMode = Microsoft.Reporting.WinForms.ZoomMode.Percent;
            OrdemProducao.ZoomPercent = 100;
            OrdemProducao.RefreshReport();
        }
    }
}
