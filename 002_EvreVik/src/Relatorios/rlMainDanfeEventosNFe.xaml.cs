/*
 * Renders an electronic-invoice event document, either a correction letter or a cancellation, for
 * the invoice whose id is in apps.id_nfe at construction. The load handler queries the invoice
 * header. For each header row it draws a CODE128 barcode of the access key, groups the key into
 * blocks of four, formats the issuer and recipient tax numbers, and loads the logo and the event
 * rows for that invoice. It then binds these to the embedded rlDanfeEventosNFe definition. Titles
 * and the condition-of-use text depend on the type passed to the constructor, and any failure is
 * shown in a message box, with a dedicated text when no printer is installed.
 */
using EvreVik.Selects;
using EvreVik.ViewModel;
using Microsoft.Reporting.WinForms;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Linq;
using System.Windows;
using SharedVariables;
using ViewModel;

namespace EvreVik.Relatorios
{
    /// <summary>
    /// Interaction logic for rlMainDanfeEventosNFe.xaml
    /// </summary> 
    public partial class rlMainDanfeEventosNFe : Window
    {
        classFoto auxLogo = new classFoto();
        SelectNfeCab s_NfeCab = new SelectNfeCab();
        SelectCongGeraisLogo s_Gerais = new SelectCongGeraisLogo();
        SelectAuxNFe sAuxNFe = new SelectAuxNFe();

        App app = System.Windows.Application.Current as App;

        /// <summary>
        /// Snapshot of apps.id_nfe taken in the constructor; later changes to apps.id_nfe do not
        /// affect this window.
        /// </summary>
        string ID = "";
        /// <summary>
        /// Compared with "CARTA" exactly and case-sensitively; any other value, including empty,
        /// produces the cancellation titles.
        /// </summary>
        string TipoEvento = "";

        public rlMainDanfeEventosNFe(string Tipo)
        {
            InitializeComponent();
            ID = apps.id_nfe.ToString();
            TipoEvento = Tipo;
        }                

        private async void DanfeEventosNFe_Load(object sender, EventArgs e)
        {
            try
            {
                string RazaoSocial = "";
                Int32 id_destinatario = 0;

                // The header rows are read afterwards from s_NfeCab.ListNFeCab, which is also the
                // collection bound as dsNFeCab, so every change made to x in the loop shows up in
                // the report.
                await s_NfeCab.ListaNFeCab(apps.StrConn, "ID", ID);

                string fmt = "000.##";
                string modFrete = "";

                foreach (var x in s_NfeCab.ListNFeCab)
                {
                    id_destinatario = x.id_destinatario;

                    //------------------Gerar Código de Barra-------------------
                    BarcodeLib.Barcode Barcode = new BarcodeLib.Barcode(x.chave_nfe, BarcodeLib.TYPE.CODE128);

                    Image rrr = null;

                    // Encode runs only for a non-empty key; otherwise rrr stays null and that null
                    // is passed to ImageToByte.
                    if (!string.IsNullOrEmpty(x.chave_nfe))
                    {
                        rrr = Barcode.Encode(BarcodeLib.TYPE.CODE128, x.chave_nfe, 300, 50);
                    }

                    RazaoSocial = x.emi_xnome;

                    x.imgbarra = ImageToByte(rrr);

                    //--------------------------------------------------------------------

                    String NovaChave = "";

                    if (x.chave_nfe.Length > 1)
                    {
                        // Splits the first 44 characters into eleven groups of four joined by
                        // spaces, e.g. a key starting 35190412 becomes "3519 0412 ..."; TrimEnd
                        // then drops the space after the last group.
                        for (int i = 0; i < 44; i += 4)
                        {
                            NovaChave = NovaChave + x.chave_nfe.Substring(i, 4) + " ";
                        }

                        x.chave_nfe = NovaChave.TrimEnd();
                    }
                    else
                    {
                        // A key of length 0 or 1 hides the print and export buttons.
                        DanfeEventosNFe.ShowPrintButton = false;
                        DanfeEventosNFe.ShowExportButton = false;
                    }

                    // Parsing to UInt64 drops any formatting and leading zeros, and the mask pads
                    // them back, e.g. 12345678000195 becomes 12.345.678/0001-95.
                    x.emi_cnpj = Convert.ToUInt64(x.emi_cnpj).ToString(@"00\.000\.000\/0000-00");
                    try
                    {
                        // More than 11 digits gets the 14-digit mask and anything else the
                        // 11-digit one, e.g. 12345678901 becomes 123.456.789-01.
                        if (x.dest_cnpj_cpf.Length > 11)
                        {
                            x.dest_cnpj_cpf = Convert.ToUInt64(x.dest_cnpj_cpf).ToString(@"00\.000\.000\/0000-00");
                        }
                        else
                        {
                            x.dest_cnpj_cpf = Convert.ToUInt64(x.dest_cnpj_cpf).ToString(@"000\.000\.000\-00");
                        }
                    }
                    catch (Exception m)
                    {
                        // Both branches assign the value to itself, so a value that fails to
                        // convert is shown as stored.
                        if (x.dest_cnpj_cpf.Length > 11)
                        {
                            x.dest_cnpj_cpf = x.dest_cnpj_cpf;
                        }
                        else
                        {
                            x.dest_cnpj_cpf = x.dest_cnpj_cpf;
                        }
                    }


                    ObservableCollection<classConfigGeral_Logo> NFLogo = await s_Gerais.ListaGerais(apps.StrConn);
                    ObservableCollection<classNFeCartaCorrecao> Eventos = await sAuxNFe.ListaCartaCorrecao(SharedVariables.apps.StrConn, x.id);

                    ReportDataSource dsNFCab = new ReportDataSource("dsNFeCab", s_NfeCab.ListNFeCab);
                    ReportDataSource dsNFLogo = new ReportDataSource("dsLogo", NFLogo);
                    ReportDataSource dsEventos = new ReportDataSource("dsEventos", Eventos);

                    ImageModel img = new ImageModel();
                    // The last logo row decides the Blob used for PaddingLeft.
                    foreach (var c in NFLogo)
                    {
                        img.Blob = c.logo;
                    }


                    PageSettings newPageSettings = new PageSettings();
                    newPageSettings.PaperSize = new PaperSize("A4", 827, 1169) { RawKind = (int)PaperKind.A4 };
                    newPageSettings.Margins = new Margins(0, 0, 0, 0);
                    DanfeEventosNFe.SetPageSettings(newPageSettings);

                    DanfeEventosNFe.LocalReport.DataSources.Add(dsNFCab);
                    DanfeEventosNFe.LocalReport.DataSources.Add(dsNFLogo);
                    DanfeEventosNFe.LocalReport.DataSources.Add(dsEventos);
                    // The definition is chosen before the SetParameters calls below, since
                    // parameters are validated against the loaded report.
                    DanfeEventosNFe.LocalReport.ReportEmbeddedResource = "EvreVik.Relatorios.rlDanfeEventosNFe.rdlc";

                    string Condicao = "";
                    string TituloDoEventoGrande = "";
                    string TituloDoEventoPequeno = "";

                    if (TipoEvento.Equals("CARTA"))
                    {
                        TituloDoEventoGrande = "CARTA DE CORREÇÃO ELETRÔNICA";
                        TituloDoEventoPequeno = "CARTA DE CORREÇÃO DA";
                        Condicao = @"§ 1º - A - Fica permitida a utilização de carta de correção, para regularização de erro ocorrido na emissão de documento fiscal, desde que o erro não esteja relacionado com:
I - as variáveis que determinam o valor do imposto tais como: base de cálculo, alíquota, diferença de preço, quantidade, valor da operação ou da prestação;
II - a correção de dados cadastrais que implique mudança do remetente ou do destinatário;";
                    }
                    else
                    {
                        TituloDoEventoGrande = "CANCELAMENTO DA NFE ELETRÔNICA";
                        TituloDoEventoPequeno = "CANCELAMENTO DA";
                        Condicao = "";
                    }

                    DanfeEventosNFe.LocalReport.SetParameters(new ReportParameter("TituloDoEventoGrande", TituloDoEventoGrande));
                    DanfeEventosNFe.LocalReport.SetParameters(new ReportParameter("TituloDoEventoPequeno", TituloDoEventoPequeno));
                    DanfeEventosNFe.LocalReport.SetParameters(new ReportParameter("PaddingLeft", img.PaddingLeft));
                    DanfeEventosNFe.LocalReport.SetParameters(new ReportParameter("CondicaoDeUso", Condicao));

                    rrr = null;
                }

                DanfeEventosNFe.SetDisplayMode(DisplayMode.PrintLayout);
                DanfeEventosNFe.ZoomMode = ZoomMode.FullPage;
                DanfeEventosNFe.ZoomPercent = 150;
                DanfeEventosNFe.RefreshReport();

            }
            catch (Exception m)
            {
                // Exception.ToString includes inner exceptions, so this check also matches when
                // InvalidPrinterException is wrapped.
                if (m.ToString().Contains("System.Drawing.Printing.InvalidPrinterException"))
                    System.Windows.MessageBox.Show("Você não tem nenhum drive de impressora instalada! Não é possível gerar a Danfe sem um drive de impressora instaldo em seu computador...", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                else
                {
                    System.Windows.MessageBox.Show(m.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
        }

        /// <summary>
        /// Converts a System.Drawing image to bytes through ImageConverter, so the barcode can be
        /// stored in imgbarra on the rows the report reads.
        /// </summary>
        public static byte[] ImageToByte(Image img)
        {
            ImageConverter converter = new ImageConverter();
            return (byte[])converter.ConvertTo(img, typeof(byte[]));
        }
    }
}
