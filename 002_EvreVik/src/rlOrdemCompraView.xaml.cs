/*
 * Fills the window's local report viewer with one purchase order, using the connection string,
 * order id and carrier from SharedVariables.apps, which must be set before the load handler runs.
 * The handler awaits five queries, then loads the embedded RDLC definition and sets the
 * order-number and freight parameters. It binds each query result as a named data source and sets
 * a left padding taken from the logo image. Finally it forces an A4 page with no margins, print
 * layout at 100% zoom, and renders.
 */
using EvreVik.Selects;
using EvreVik.ViewModel;
using Microsoft.Reporting.WinForms;
using SharedVariables;
using System;
using System.Drawing.Printing;
using System.Windows;
using ViewModel;

namespace EvreVik
{
    /// <summary>
    /// Interação lógica para rlOrdemCompraView.xam
    /// </summary>
    public partial class rlOrdemCompraView : Window
    {  
        SelectCongGeraisLogo s_Gerais = new SelectCongGeraisLogo();
        SelectOrdemCompra s_ordem = new SelectOrdemCompra();
        SelectsClifor s_clifor = new SelectsClifor();
        SelectFone s_Fone = new SelectFone();
        SelectEmail s_Email = new SelectEmail();

        App app = System.Windows.Application.Current as App;

        /// <summary>
        /// Holds the freight text for the report; it stays empty when no order row comes back or
        /// the freight code is not one of the listed cases.
        /// </summary>
        string modFrete = "";

        public rlOrdemCompraView()
        {
            InitializeComponent();
        }

        private async void OrdemCompra_Load(object sender, EventArgs e)
        {
            var Logo = await s_Gerais.ListaGerais(SharedVariables.apps.StrConn);
            var ordem = await s_ordem.ListaOrdemCompraID(SharedVariables.apps.StrConn, SharedVariables.apps.id_ordem_compra);
            var MeusDados = await s_clifor.ListaClifor(SharedVariables.apps.StrConn, "M", "ID", "-1");
            var Fone = await s_Fone.ListaFone(SharedVariables.apps.StrConn, -1, 1);
            var OrdemProduto = await s_ordem.ListaOrdemProduto(SharedVariables.apps.StrConn, SharedVariables.apps.id_ordem_compra);
            
            // Must come before any SetParameters call, because parameters are checked against this
            // report definition.
            OrdemCompra.LocalReport.ReportEmbeddedResource = "EvreVik.Relatorios.rlOrdemCompra.rdlc";

            // Each row overwrites the order number and freight text, so with several rows the last
            // one wins.
            foreach (var o in ordem)
            {
                // Codes outside 0–4 and 9 leave modFrete unchanged.
                switch (o.tipo_frete)
                {
                    case 0:
                        modFrete = "0 - Por Conta do Emitente (CIF)";
                        break;
                    case 1:
                        modFrete = "1 - Por Conta do Destinatário (FOB)";
                        break;
                    case 2:
                        modFrete = "2 - Por Conta de Terceiros";
                        break;
                    case 3:
                        modFrete = "3 - Transp. Próprio Remetente";
                        break;
                    case 4:
                        modFrete = "4 - Transp. Próprio Destinatário";
                        break;
                    case 9:
                        modFrete = "9 - Sem Frete";
                        break;
                }
                // The "000000" format pads to six digits, so order 42 prints as "000042".
                OrdemCompra.LocalReport.SetParameters(new ReportParameter("numOrdem", o.id_ordem.ToString("000000")));
            }

            // Each data source name must match a dataset name declared in the RDLC file.
            ReportDataSource dsLogo = new ReportDataSource("dsLogo", Logo);
            ReportDataSource dsOrdemCompra = new ReportDataSource("dsOrdemCompra", ordem);
            ReportDataSource dsMeusDados = new ReportDataSource("dsMeusDados", MeusDados);
            ReportDataSource dsFone = new ReportDataSource("dsFone", Fone);
            ReportDataSource dsOrdemProduto = new ReportDataSource("dsOrdemProduto", OrdemProduto);
            ImageModel img = new ImageModel();
            
            // With several logo rows only the last blob is kept, and PaddingLeft is read from that
            // image.
            foreach (var l in Logo)
            {
                img.Blob = l.logo;                
            }

            OrdemCompra.LocalReport.SetParameters(new ReportParameter("PaddingLeft", img.PaddingLeft));

            PageSettings newPageSettings = new PageSettings();
            // PaperSize is in hundredths of an inch, so 827 x 1169 is 8.27 x 11.69 in, the A4
            // sheet.
            newPageSettings.PaperSize = new System.Drawing.Printing.PaperSize("A4", 827, 1169) { RawKind = (int)System.Drawing.Printing.PaperKind.A4 };
            newPageSettings.Margins = new Margins(0, 0, 0, 0);
            OrdemCompra.SetPageSettings(newPageSettings);
            OrdemCompra.LocalReport.DataSources.Add(dsLogo);
            OrdemCompra.LocalReport.DataSources.Add(dsOrdemCompra);            
            OrdemCompra.LocalReport.DataSources.Add(dsOrdemProduto);
            OrdemCompra.LocalReport.DataSources.Add(dsMeusDados);
            OrdemCompra.LocalReport.DataSources.Add(dsFone);

            OrdemCompra.LocalReport.SetParameters(new ReportParameter("modFrete", modFrete));
            OrdemCompra.LocalReport.SetParameters(new ReportParameter("transportador", SharedVariables.apps.transportador));

            OrdemCompra.SetDisplayMode(DisplayMode.PrintLayout);
            OrdemCompra.ZoomMode = ZoomMode.Percent;
            OrdemCompra.ZoomPercent = 100;



            // Renders only now, after every data source and parameter is in place.
            this.OrdemCompra.RefreshReport();
        }
    }
}
