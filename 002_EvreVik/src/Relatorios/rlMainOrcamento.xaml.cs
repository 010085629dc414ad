/*
 * Fills a print preview of one quotation. The load handler awaits, one after another, queries for
 * the logo settings, the order chosen by SharedVariables.apps.id_orcamento_pedido, the record
 * ListaClifor returns for fixed arguments, the phones and the order's products. It derives a
 * freight label from tipo_frete and appends every product note to ped_obs. It then binds five
 * named data sources and the parameters to rlOrcamento.rdlc and renders it. The shared id must be
 * set before the window loads.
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
    /// Lógica interna para rlMainOrcamento.xaml
    /// </summary>
    public partial class rlMainOrcamento : Window
    {
        public rlMainOrcamento()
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
        /// This is a field, so it starts empty, and a tipo_frete value that matches no case leaves
        /// the previous label in place.
        /// </summary>
        string modFrete = "";
        /// <summary>
        /// Because this is an async void handler, any failing query ends it before the viewer gets
        /// a definition or data.
        /// </summary>
        private async void Orcamento_Load(object sender, EventArgs e)
        {
            var Logo = await s_Gerais.ListaGerais(SharedVariables.apps.StrConn);
            var Pedido = await s_Pedido.ListaOrcamentoPedidoID(SharedVariables.apps.StrConn, SharedVariables.apps.id_orcamento_pedido);
            var MeusDados = await s_clifor.ListaClifor(SharedVariables.apps.StrConn, "M", "ID", "-1");
            var Fone = await s_Fone.ListaFone(SharedVariables.apps.StrConn, -1,1);
            var Produtos = await s_Pedido.ListaPedidoProduto(SharedVariables.apps.StrConn, SharedVariables.apps.id_orcamento_pedido, 0);

            // With several order rows, the last matching row decides the label.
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
            // Each product note is appended to each order row: an empty ped_obs with notes "A" and
            // "B" becomes "A\r\nB", and an existing "X" becomes "X\r\nA\r\nB".
            foreach (var p in Produtos)
            {
                foreach (var c in Pedido)
                {
                    if (string.IsNullOrEmpty(c.ped_obs))
                        c.ped_obs = p.obs_produto;
                    else
                        c.ped_obs += "\r\n" + p.obs_produto;
                }
            }


            
            // These names must equal the dataset names declared in the rdlc.
            ReportDataSource dsLogo = new ReportDataSource("dsLogo", Logo);
            ReportDataSource dsOrcamento = new ReportDataSource("dsOrcamento", Pedido);
            ReportDataSource dsMeusDados = new ReportDataSource("dsMeusDados", MeusDados);
            ReportDataSource dsFone = new ReportDataSource("dsFone", Fone);
            ReportDataSource dsPedidoProduto = new ReportDataSource("dsPedidoProduto", Produtos);
            ImageModel img = new ImageModel();

            // The last logo row wins; with no rows, Blob stays unset when PaddingLeft is read.
            foreach (var c in Logo)
            {
                img.Blob = c.logo;
            }
            
            // The definition is set before SetParameters, since LocalReport checks parameters
            // against those the definition declares.
            Orcamento.LocalReport.ReportEmbeddedResource = "EvreVik.Relatorios.rlOrcamento.rdlc";
            Orcamento.LocalReport.SetParameters(new ReportParameter("PaddingLeft", img.PaddingLeft));
            Orcamento.LocalReport.SetParameters(new ReportParameter("CasaDecimal", SharedVariables.apps.CasasDecimal.ToString()));

            System.Drawing.Printing.PageSettings newPageSettings = new System.Drawing.Printing.PageSettings();
            // Sizes are in hundredths of an inch, so 827 by 1169 is 8.27 by 11.69 inches, an A4
            // sheet.
            newPageSettings.PaperSize = new System.Drawing.Printing.PaperSize("A4", 827, 1169) { RawKind = (int)System.Drawing.Printing.PaperKind.A4 };
            newPageSettings.Margins = new System.Drawing.Printing.Margins(0, 0, 0, 0);
            Orcamento.SetPageSettings(newPageSettings);

                      
            // The data and the remaining parameters must be in place before RefreshReport renders.
            Orcamento.LocalReport.DataSources.Add(dsLogo);
            Orcamento.LocalReport.DataSources.Add(dsOrcamento);
            Orcamento.LocalReport.DataSources.Add(dsPedidoProduto);
            Orcamento.LocalReport.DataSources.Add(dsMeusDados);
            Orcamento.LocalReport.DataSources.Add(dsFone);
            Orcamento.LocalReport.SetParameters(new ReportParameter("modFrete", modFrete));
            Orcamento.LocalReport.SetParameters(new ReportParameter("transportador", SharedVariables.apps.transportador));
            

            Orcamento.SetDisplayMode(DisplayMode.PrintLayout);
            Orcamento.ZoomMode = Microsoft.Reporting.WinForms.ZoomMode.Percent;
            Orcamento.ZoomPercent = 100;
            Orcamento.RefreshReport();
        }
    }
}
