/*
 * Shows a 100x60 shipping label in a WinForms ReportViewer (EtiqExp) hosted in a WPF window. The
 * constructor stores the product data and lot number. The load handler builds a QR code from the
 * order id and product code and loads the company logo, the company's own record and its phone
 * list. It then passes these to the embedded RDLC as parameters and data sources. Last, it fixes a
 * borderless custom page size and refreshes the viewer. Any exception during loading is shown in a
 * message box.
 */
using Microsoft.Reporting.WinForms;
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows;
using ZXing;
using ZXing.Common;
using ZXing.Rendering;
using EvreVik.Selects;
using EvreVik.ViewModel;

namespace EvreVik.Relatorios.Etiqueta
{
    public partial class mainEtiquetaExpedicao : Window
    {
        #region Variaveis / Instancias
        /// <summary>
        /// Holds the label fields (order, NF-e and OC numbers, customer, code, description, date,
        /// quantity and unit) set once by the constructor.
        /// </summary>
        private ProdutoEtiquetaExped Produtos;
        private global::ViewModel.classFoto sFoto = new global::ViewModel.classFoto();
        private App app = System.Windows.Application.Current as App;
        private SelectFone s_Fone = new SelectFone();
        private EvreVik.Selects.SelectsClifor s_clifor = new EvreVik.Selects.SelectsClifor();
        private global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();

        //Configurações e Logo da Empresa
        private EvreVik.Selects.SelectCongGeraisLogo s_Gerais = new EvreVik.Selects.SelectCongGeraisLogo();
        private EvreVik.Selects.SelectOrcamentoPedido s_Pedido = new EvreVik.Selects.SelectOrcamentoPedido();

        private string Lote = "";
        private bool ImprimirDireto = false;
        #endregion

        /// <summary>
        /// The fields are only stored here; the report is built when the viewer fires EtiqExp_Load.
        /// </summary>
        public mainEtiquetaExpedicao(ProdutoEtiquetaExped p, string Lote)
        {
            InitializeComponent();
            Produtos = p;
            this.Lote = Lote;
        }

        #region Codigo
        /// <summary>
        /// async void: the awaits resume on the UI thread, and failures after an await are still
        /// caught by this try.
        /// </summary>
        private async void EtiqExp_Load(object sender, EventArgs e)
        {
            try
            {
                //Gerar QR Code
                BarcodeWriter writer = new BarcodeWriter();
                // QR image is 113x113 pixels with no quiet zone, so the RDLC layout supplies any
                // spacing.
                EncodingOptions options = new EncodingOptions
                {
                    Width = 113,
                    Height = 113,
                    Margin = 0
                };
                writer.Options = options;
                writer.Format = BarcodeFormat.QR_CODE;
                // Encoded text for id_ordem 15 and codigo "A10" is "OP: 15 Cód: A10".
                Bitmap imgQRCode = new Bitmap(writer.Write("OP: " + Produtos.id_ordem + " Cód: " + Produtos.codigo));
                // The RDLC receives the image as a base64 string parameter, not as a bitmap.
                string QRCode = sFoto.ConvertArrayToBase64(sFoto.ImageToByte(imgQRCode));

                //Logo da Empresa
                var Logo = await s_Gerais.ListaGerais(SharedVariables.apps.StrConn);
                Microsoft.Reporting.WinForms.ReportDataSource dsLogo = new Microsoft.Reporting.WinForms.ReportDataSource("dsLogo", Logo);
                ImageModel img = new ImageModel();
                // If several rows come back, the last row's logo wins; with no rows Blob stays
                // unset.
                foreach (var c in Logo)
                {
                    img.Blob = c.logo;
                }

                //Meus Dados
                var MeusDados = await s_clifor.ListaClifor(SharedVariables.apps.StrConn, "M", "ID", "-1");
                var Fone = await s_Fone.ListaFone(SharedVariables.apps.StrConn, -1, 1);
                Microsoft.Reporting.WinForms.ReportDataSource dsMeusDados = new Microsoft.Reporting.WinForms.ReportDataSource("dsClifor", MeusDados);
                Microsoft.Reporting.WinForms.ReportDataSource dsFone = new Microsoft.Reporting.WinForms.ReportDataSource("dsFone", Fone);

                //Carregar RDLC Etiqueta..
                EtiqExp.LocalReport.ReportEmbeddedResource = "EvreVik.Relatorios.Etiqueta.rlEtiquetaExpedicao_100x60.rdlc";

                //Parametros.
                EtiqExp.LocalReport.SetParameters(new ReportParameter("qrcode", QRCode));
                EtiqExp.LocalReport.SetParameters(new ReportParameter("num_nfe", Produtos.num_nfe));
                EtiqExp.LocalReport.SetParameters(new ReportParameter("num_oc", Produtos.num_oc));
                EtiqExp.LocalReport.SetParameters(new ReportParameter("cliente", Produtos.cliente));
                EtiqExp.LocalReport.SetParameters(new ReportParameter("codigo", Produtos.codigo));
                EtiqExp.LocalReport.SetParameters(new ReportParameter("descricao", Produtos.descricao));
                // When nao_espec_data is true, a blank date template prints so the date can be
                // written by hand.
                EtiqExp.LocalReport.SetParameters(new ReportParameter("data_exp", Produtos.nao_espec_data == true ? "  /  /    " : Produtos.data_entrega));
                EtiqExp.LocalReport.SetParameters(new ReportParameter("qtd", Produtos.qtd.ToString() + " - " + Produtos.unid));
                EtiqExp.LocalReport.SetParameters(new ReportParameter("lote", Lote));
                
                // Shifts the logo's left padding 27 points left, for example "40pt" gives 40 - 27
                // = 13 and "13pt" is sent.
                int Pad = Aux.StringToInt(img.PaddingLeft.Replace("pt", "")) - 27;

                EtiqExp.LocalReport.SetParameters(new ReportParameter("PaddingLeft", Pad.ToString()+"pt"));

                // Data source names must match the dataset names inside the RDLC, or rendering
                // fails.
                EtiqExp.LocalReport.DataSources.Add(dsLogo);
                EtiqExp.LocalReport.DataSources.Add(dsMeusDados);
                EtiqExp.LocalReport.DataSources.Add(dsFone);

                PageSettings newPageSettings = new PageSettings();
                // PaperSize units are hundredths of an inch: 4.10 x 2.36 inches, about 104 x 60
                // mm.
                newPageSettings.PaperSize = new PaperSize("Custom", 410, 236);
                newPageSettings.Margins = new Margins(0, 0, 0, 0);

                EtiqExp.SetPageSettings(newPageSettings);

                EtiqExp.SetDisplayMode(Microsoft.Reporting.WinForms.DisplayMode.PrintLayout);
                EtiqExp.ZoomMode = ZoomMode.Percent;
                EtiqExp.ZoomPercent = 100;
                // Called last so the report renders once with every parameter, data source and
                // page setting in place.
                EtiqExp.RefreshReport();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }

        }
        #endregion 

    }
}
