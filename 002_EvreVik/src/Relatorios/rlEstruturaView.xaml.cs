/*
 * Builds and shows a product-structure report for the product in apps.id_produto once the viewer
 * loads. The load handler fetches the logo, the company's own contact data and phones, the
 * recursive component list and the parent product. It scales each component quantity by
 * apps.MultEstrutura when that value is positive. The collections then become named data sources
 * of the embedded rlEstrutura definition, with parameters for logo padding and the parent item's
 * code and description, on an A4 page with zero margins.
 */
using EvreVik.Selects;
using EvreVik.ViewModel;
using Microsoft.Reporting.WinForms;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Printing;
using System.Windows;
using SharedVariables;
using ViewModel;

namespace EvreVik.Relatorios
{
    /// <summary>
    /// Interaction logic for rlEstruturaView.xaml
    /// </summary> 
    public partial class rlEstruturaView : Window
    {
        App app = System.Windows.Application.Current as App;
        SelectFone s_Fone = new SelectFone();
        SelectEmail s_Email = new SelectEmail();
        EvreVik.ViewModel.Composicao s_Estrutura = new EvreVik.ViewModel.Composicao();
        SelectsClifor s_clifor = new SelectsClifor();        
        SelectProduto s_Produto = new SelectProduto();
        classAuxiliarTelas Aux = new classAuxiliarTelas();
        SelectCongGeraisLogo s_Gerais = new SelectCongGeraisLogo();
        ClassEstruturaBuscaRecusiva sBuscaRecur = new ClassEstruturaBuscaRecusiva();
        public rlEstruturaView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs as the viewer's load handler and is async void, so exceptions from the awaited
        /// queries are not caught here, and the report is refreshed only after every query has
        /// finished.
        /// </summary>
        private async void Estrutura_Load(object sender, EventArgs e)
        {
            ObservableCollection<classConfigGeral_Logo> Logo = await s_Gerais.ListaGerais(apps.StrConn);
            ObservableCollection<classListClifor> MeusDados = await s_clifor.ListaClifor(SharedVariables.apps.StrConn, "M", "ID", "-1");
            ObservableCollection<classFone> Fone = await s_Fone.ListaFone(SharedVariables.apps.StrConn, -1, -1);

            ObservableCollection<classViewEstrutura> ListEstrutura = await sBuscaRecur.AddItemNivel1(apps.id_produto, false, 0) ;

            ObservableCollection<classProduto> ItemPais = await s_Produto.ListaProduto(apps.StrConn, apps.id_produto.ToString(), "ID", 0, false);

            // A positive multiplier scales the whole structure, e.g. qtd 2.5 with MultEstrutura 3
            // gives 7.5 before Aux.Truncar with 4; zero or a negative value leaves quantities
            // unscaled and only passes them through Aux.Truncar.
            if (SharedVariables.apps.MultEstrutura > 0)
            {
                foreach (var x in ListEstrutura)
                {
                    x.qtd = Aux.Truncar(x.qtd * SharedVariables.apps.MultEstrutura, 4);
                }
            }
            else
            {
                foreach (var x in ListEstrutura)
                {
                    x.qtd = Aux.Truncar(x.qtd, 4);
                }
            }

            ReportDataSource dsLogo = new ReportDataSource("dsLogo", Logo);
            ReportDataSource dsMeusDados = new ReportDataSource("dsMeusDados", MeusDados);
            ReportDataSource dsFone = new ReportDataSource("dsFone", Fone);
            ReportDataSource dsEstrutura = new ReportDataSource("dsEstrutura", ListEstrutura);

            ImageModel img = new ImageModel();
            // Each row overwrites Blob, so with several logo rows the last one decides
            // PaddingLeft; with no rows, Blob is never set.
            foreach (var x in Logo)
            {
                img.Blob = x.logo;
            }

            // The definition must be chosen before SetParameters, because parameters are checked
            // against the loaded report; the data source names above must match its dataset names.
            Estrutura.LocalReport.ReportEmbeddedResource = "EvreVik.Relatorios.rlEstrutura.rdlc";
            Estrutura.LocalReport.SetParameters(new ReportParameter("PaddingLeft", img.PaddingLeft));

            PageSettings newPageSettings = new PageSettings();
            newPageSettings.PaperSize = new PaperSize("A4", 827, 1169) { RawKind = (int)PaperKind.A4 };
            newPageSettings.Margins = new Margins(0, 0, 0, 0);

            Estrutura.SetPageSettings(newPageSettings);

            Estrutura.LocalReport.DataSources.Add(dsLogo);
            Estrutura.LocalReport.DataSources.Add(dsEstrutura);
            Estrutura.LocalReport.DataSources.Add(dsMeusDados);
            Estrutura.LocalReport.DataSources.Add(dsFone);

            if (ItemPais != null)
            {
                // Only the first product is used, because the break stops after setting ItemPai;
                // an empty list leaves the parameter unset.
                foreach (var x in ItemPais)
                {
                    Estrutura.LocalReport.SetParameters(new ReportParameter("ItemPai", x.codigo + " - " + x.descricao));
                    break;
                }
            }

            Estrutura.SetDisplayMode(DisplayMode.PrintLayout);
            Estrutura.ZoomMode = ZoomMode.FullPage;
            Estrutura.ZoomPercent = 100;
            Estrutura.RefreshReport();

        }
    }
}
