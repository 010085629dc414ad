/*
 * Shows a stock report with sales data in the window's report viewer. On load, it queries the logo
 * settings, the own-company record and its phone, and a product list filtered by the shared
 * TipoRelatorio. It binds these as named data sources of the embedded rlProdEstqVenda.rdlc, sets
 * PaddingLeft and a fixed Titulo, and lays the report out on an A4 page with zero margins. Any
 * exception during this sequence is shown in an error message box instead of leaving the handler.
 */
using EvreVik.Selects;
using System;
using System.Windows;
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Printing;

namespace EvreVik.Relatorios
{
    /// <summary>
    /// Lógica interna para rlMainProdEstoqueVenda.xaml
    /// </summary>
    public partial class rlMainProdEstoqueVenda : Window
    {
        SelectCongGeraisLogo s_Gerais = new SelectCongGeraisLogo();
        SelectsClifor s_clifor = new SelectsClifor();
        SelectFone s_Fone = new SelectFone();
        SelectEmail s_Email = new SelectEmail();
        SelectEstoque s_Estoq = new SelectEstoque();


        public rlMainProdEstoqueVenda()
        {
            InitializeComponent();
        }

        private async void ProdEstVenda_Load(object sender, EventArgs e)
        {
            // The try covers every query, parameter and render step. A failed connection, or a
            // parameter the rdlc does not declare, ends in the message box below, and the steps
            // after the failure do not run.
            try
            {
                var Logo = await s_Gerais.ListaGerais(SharedVariables.apps.StrConn);
                var MeusDados = await s_clifor.ListaClifor(SharedVariables.apps.StrConn, "M", "ID", "-1");
                var Fone = await s_Fone.ListaFone(SharedVariables.apps.StrConn, -1, 1);
                // TipoRelatorio only filters this list here; unlike in the cost report, it does
                // not change the title.
                var ListaProdutos = s_Estoq.BuscaEstoqVenda(SharedVariables.apps.StrConn, SharedVariables.apps.TipoRelatorio);

                // DataSources
                Microsoft.Reporting.WinForms.ReportDataSource dsLogo = new Microsoft.Reporting.WinForms.ReportDataSource("dsLogo", Logo);
                Microsoft.Reporting.WinForms.ReportDataSource dsMeusDados = new Microsoft.Reporting.WinForms.ReportDataSource("dsMeusDados", MeusDados);
                Microsoft.Reporting.WinForms.ReportDataSource dsFone = new Microsoft.Reporting.WinForms.ReportDataSource("dsFone", Fone);
                Microsoft.Reporting.WinForms.ReportDataSource dsProduto = new Microsoft.Reporting.WinForms.ReportDataSource("dsProduto", ListaProdutos);


                ImageModel img = new ImageModel();

                // The last row's logo wins, and with no rows Blob stays at ImageModel's default.
                foreach (var c in Logo)
                {
                    img.Blob = c.logo;
                }

                // Adicionar Logotipo do Relatório
                this.ProdEstVenda.LocalReport.ReportEmbeddedResource = "EvreVik.Relatorios.rlProdEstqVenda.rdlc";
                this.ProdEstVenda.LocalReport.SetParameters(new Microsoft.Reporting.WinForms.ReportParameter("PaddingLeft", img.PaddingLeft));
                // The title is the same for every TipoRelatorio value.
                this.ProdEstVenda.LocalReport.SetParameters(new Microsoft.Reporting.WinForms.ReportParameter("Titulo", "Relatório de Produto Em Estoque"));


                //===========================//
                // Imprimir na folha tamanho A4
                //===========================//
                var newPageSettings = new PageSettings();
                // 827 x 1169 hundredths of an inch is 8.27 x 11.69 inches, an A4 sheet.
                newPageSettings.PaperSize = new System.Drawing.Printing.PaperSize("A4", 827, 1169) { RawKind = (int)System.Drawing.Printing.PaperKind.A4 }; // ISO A4
                newPageSettings.Margins = new System.Drawing.Printing.Margins(0, 0, 0, 0);
                this.ProdEstVenda.SetPageSettings(newPageSettings);

                // The registered names, "dsProduto" included, must match the rdlc dataset names,
                // or the report cannot bind them.
                this.ProdEstVenda.LocalReport.DataSources.Add(dsLogo);
                this.ProdEstVenda.LocalReport.DataSources.Add(dsProduto);
                this.ProdEstVenda.LocalReport.DataSources.Add(dsMeusDados);
                this.ProdEstVenda.LocalReport.DataSources.Add(dsFone);
                //===========================//

                this.ProdEstVenda.SetDisplayMode(Microsoft.Reporting.WinForms.DisplayMode.PrintLayout);
                this.ProdEstVenda.ZoomMode = Microsoft.Reporting.WinForms.ZoomMode.Percent;
                this.ProdEstVenda.ZoomPercent = 100;
                // This is the last step, so rendering uses everything configured above.
                this.ProdEstVenda.RefreshReport();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
            }
 
        }
    }
}
