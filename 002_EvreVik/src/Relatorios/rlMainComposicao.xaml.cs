/*
 * Builds and shows a composition report for the production order in apps.id_OrdemProducao when the
 * viewer loads. The handler loads the logo, the company's own data and its phones of kind
 * enumFonte.Fisica, then fills the PCP demand list for the order. From that list it keeps the rows
 * that have no structure of their own and are not cancelled, sorted by localizador. These feed the
 * embedded rlComposicao definition as named data sources, with the order number and customer name
 * as the ItemPai parameter, on an A4 page with zero margins.
 */
using EvreVik.Selects;
using EvreVik.ViewModel;
using Microsoft.Reporting.WinForms;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Printing;
using System.Linq;
using System.Windows;
using SharedVariables;
using System.Windows.Controls;
using ViewModel;

namespace EvreVik.Relatorios
{
    /// <summary>
    /// Interaction logic for rlMainComposicao.xaml
    /// </summary> 
    public partial class rlMainComposicao : Window
    {
        SelectCongGeraisLogo s_Gerais = new SelectCongGeraisLogo();
        EvreVik.ViewModel.Composicao s_Estrutura = new EvreVik.ViewModel.Composicao();
        SelectsClifor s_clifor = new SelectsClifor();
        SelectFone s_Fone = new SelectFone();
        SelectEmail s_Email = new SelectEmail();
        SelectProduto s_Produto = new SelectProduto();
        SelectsPCP s_PCP = new SelectsPCP();
        SelectOrcamentoPedido s_pedido = new SelectOrcamentoPedido();
        App app = System.Windows.Application.Current as App;

        public rlMainComposicao()
        {
            InitializeComponent();
        }

        private async void Composicao_Load(object sender, EventArgs e)
        {
            ObservableCollection<classConfigGeral_Logo> Logo = await s_Gerais.ListaGerais(apps.StrConn);
            ObservableCollection<classListClifor> MeusDados = await s_clifor.ListaClifor(SharedVariables.apps.StrConn, "M", "ID", "-1");
            ObservableCollection<classFone> Fone = await s_Fone.ListaFone(SharedVariables.apps.StrConn, -1, (int)SharedVariables.enumFonte.Fisica);
            // The rows are read afterwards from s_PCP.ListDemandaOrdem rather than from a return
            // value, so this call must complete before the query below.
            await s_PCP.ListaDemandaOrdem(SharedVariables.apps.StrConn, apps.id_OrdemProducao);
            // The query is deferred: it is enumerated when the report reads dsComposicao, so it
            // reflects ListDemandaOrdem at that moment.
            var ListaEstrutura = from x in s_PCP.ListDemandaOrdem where x.contem_estrutura == false && x.cancelado == false orderby x.localizador select x;
            ObservableCollection<classOrcamentoPedido> ItemPai = await s_pedido.ListaOrcamentoPedidoID(apps.StrConn, apps.id_OrdemProducao);                
                            
            ReportDataSource dsLogo = new ReportDataSource("dsLogo", Logo);
            ReportDataSource dsMeusDados = new ReportDataSource("dsMeusDados", MeusDados);
            ReportDataSource dsFone = new ReportDataSource("dsFone", Fone);
            ReportDataSource dsEstrutura = new ReportDataSource("dsComposicao", ListaEstrutura);

            ImageModel img = new ImageModel();
            // The last logo row wins, and PaddingLeft is read from img after the loop.
            foreach (var x in Logo)
            {
                img.Blob = x.logo;
            }

            Composicao.LocalReport.ReportEmbeddedResource = "EvreVik.Relatorios.rlComposicao.rdlc";
            Composicao.LocalReport.SetParameters(new ReportParameter("PaddingLeft", img.PaddingLeft));

            PageSettings newPageSettings = new PageSettings();
            // PaperSize dimensions are in hundredths of an inch, so 827 by 1169 is 8.27 by 11.69
            // inches, the A4 sheet.
            newPageSettings.PaperSize = new PaperSize("A4", 827, 1169) { RawKind = (int)PaperKind.A4 };
            newPageSettings.Margins = new Margins(0, 0, 0, 0);

            Composicao.SetPageSettings(newPageSettings);
            Composicao.LocalReport.DataSources.Add(dsLogo);
            Composicao.LocalReport.DataSources.Add(dsEstrutura);
            Composicao.LocalReport.DataSources.Add(dsMeusDados);
            Composicao.LocalReport.DataSources.Add(dsFone);

            // Only the first order row is used; for example, id_pedido 42 becomes "00042 - "
            // followed by razaosocial.
            foreach (var x in ItemPai)
            {
                Composicao.LocalReport.SetParameters(new ReportParameter("ItemPai", x.id_pedido.ToString("00000") + " - " + x.razaosocial));
                break;
            }

            Composicao.SetDisplayMode(DisplayMode.PrintLayout);
            Composicao.ZoomMode = ZoomMode.FullPage;
            Composicao.ZoomPercent = 100;
            Composicao.RefreshReport();
        }
    }
}
