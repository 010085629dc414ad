/*
 * Shows a 100x50 product label in a WinForms ReportViewer (EtiqProd) hosted in a WPF window. The
 * constructor stores code, description and sale price. The load handler encodes the code as a QR
 * image and passes the values to the embedded RDLC as parameters. It then sets a borderless custom
 * page and refreshes the viewer. Errors are shown in a message box.
 */
using EvreVik.ViewModel;
using Microsoft.Reporting.WinForms;
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows;
using ZXing;
using ZXing.Common;
using ZXing.Rendering;

namespace EvreVik.Relatorios.Etiqueta
{
    /// <summary>
    /// Interaction logic for mainEtiquetaProd_100x50.xaml
    /// </summary>
    public partial class mainEtiquetaProd_100x50 : Window
    {
        private App app = System.Windows.Application.Current as App;
        private global::ViewModel.classFoto sFoto = new global::ViewModel.classFoto();
        /// <summary>
        /// Values are kept as given; the price is already formatted text.
        /// </summary>
        private string Codigo = "", Descricao = "", ValorVenda = "";
        public mainEtiquetaProd_100x50(string Codigo, string Descricao, string ValorVenda)
        {
            InitializeComponent();
            this.Codigo = Codigo;
            this.Descricao = Descricao;
            this.ValorVenda = ValorVenda;
        }

        #region Codigo
        /// <summary>
        /// Runs when the viewer loads, after the constructor has set the three fields.
        /// </summary>
        private void EtiqProd_Load(object sender, EventArgs e)
        {
            try
            {
                //Gerar QR Code
                BarcodeWriter writer = new BarcodeWriter();
                EncodingOptions options = new EncodingOptions
                {
                    Width = 113,
                    Height = 113,
                    Margin = 0
                };
                writer.Options = options;
                writer.Format = BarcodeFormat.QR_CODE;
                // QR carries the bare code, while the printed text below gets a "Cód.: " prefix.
                Bitmap imgQRCode = new Bitmap(writer.Write(Codigo));
                string QRCode = sFoto.ConvertArrayToBase64(sFoto.ImageToByte(imgQRCode));

                //Carregar RDLC Etiqueta..
                EtiqProd.LocalReport.ReportEmbeddedResource = "EvreVik.Relatorios.Etiqueta.rlEtiquetaProd_100x50.rdlc";

                //Parametros.
                EtiqProd.LocalReport.SetParameters(new ReportParameter("qrcode", QRCode));
                EtiqProd.LocalReport.SetParameters(new ReportParameter("codigo", "Cód.: " + Codigo));
                EtiqProd.LocalReport.SetParameters(new ReportParameter("descricao", Descricao));
                // A null ValorVenda throws here and the catch reports it.
                if(ValorVenda.Equals(""))
                    EtiqProd.LocalReport.SetParameters(new ReportParameter("ValorVenda", ""));
                else
                    EtiqProd.LocalReport.SetParameters(new ReportParameter("ValorVenda", ValorVenda));


                PageSettings newPageSettings = new PageSettings();
                // 4.10 x 1.96 inches in hundredths of an inch, about 104 x 50 mm, with no margins.
                newPageSettings.PaperSize = new PaperSize("Custom", 410, 196);
                newPageSettings.Margins = new Margins(0, 0, 0, 0);

                EtiqProd.SetPageSettings(newPageSettings);

                EtiqProd.SetDisplayMode(Microsoft.Reporting.WinForms.DisplayMode.PrintLayout);
                EtiqProd.ZoomMode = ZoomMode.Percent;
                EtiqProd.ZoomPercent = 100;
                EtiqProd.RefreshReport();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }

        }
        #endregion
    }
}
