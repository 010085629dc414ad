/*
 * Builds and shows the DANFE print view for the NF-e whose id is read once when the window is
 * created. On load, the handler reads the header rows and rewrites fields on each one in place:
 * the barcode, the grouped access key, the masked CNPJ/CPF, the volume species and the delivery
 * and pickup addresses. It then loads the logo and product rows, binds three data sources to the
 * embedded RDLC and sets report parameters such as freight mode, volume totals and installment
 * lines. ImageModel turns the logo's aspect ratio into a left padding string for the report. Any
 * exception is shown in a message box, with a separate message when no printer driver is
 * installed.
 */
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using BarcodeLib;
using EvreVik.Selects;
using EvreVik.ViewModel;
using Microsoft.Data.Sqlite;
using Microsoft.Reporting.WinForms;
using ViewModel;
using EvreVik.Enumeradores;

namespace EvreVik
{
    /// <summary>
    /// Lógica interna para DanfeView.xaml
    /// </summary>
    public partial class DanfeView : Window
    {
        classFoto auxLogo = new classFoto();
        /// <summary>
        /// Its ListNFeCab items are edited in the loop and then passed directly as the dsNFeCab
        /// data source, so the report shows the edited values.
        /// </summary>
        SelectNfeCab s_NfeCab = new SelectNfeCab();
        SelectCongGeraisLogo s_Gerais = new SelectCongGeraisLogo();
        SelectFinanceiro s_Duplicata = new SelectFinanceiro();
        SelectNFeProduto s_NFeProduto = new SelectNFeProduto();
        selectUnidades s_unidU = new selectUnidades();
        /// <summary>
        /// One instance serves both address lookups, so ListEndEntrega holds whatever the most
        /// recent call loaded.
        /// </summary>
        SelectEndEntrega s_EndEntrega = new SelectEndEntrega();
        SelectNFeVolume sVolume = new SelectNFeVolume();

        App app = Application.Current as App;

        /// <summary>
        /// Holds the NF-e id as text; the header and product queries use it as is, and the title
        /// query parses it with Convert.ToInt32.
        /// </summary>
        string ID = "";
        string tpamb = "2";
        string transp_pesol = "";
        string transp_pesob = "";
        public DanfeView()
        {
            InitializeComponent();
            // The id is read only here, so later changes to the shared value do not affect a
            // window that is already open.
            ID = SharedVariables.apps.id_nfe.ToString();
        }
       
        /// <summary>
        /// Because this is an async void handler, the outer try block is the only place that
        /// catches errors thrown after an await.
        /// </summary>
        async private void DanfeViewer_Load(object sender, EventArgs e)
        {
            try
            {
                string RazaoSocial = "";
                int id_destinatario = 0;

                await s_NfeCab.ListaNFeCab(SharedVariables.apps.StrConn, "ID", ID);

                string fmt = "000.##";

                // Declared outside the loop, so the value passed at the end comes from the last
                // header row.
                string modFrete = "";
                foreach (classNFeCabecalho x in s_NfeCab.ListNFeCab)
                {
                    // The last header's recipient id is the one used later for the installment
                    // query.
                    id_destinatario = x.id_destinatario; 
                    Barcode Barcode = new Barcode(x.chave_nfe, TYPE.CODE128);

                    System.Drawing.Image rrr = null;

                    // An empty key leaves rrr null, and that null is then passed to ImageToByte.
                    if (!string.IsNullOrEmpty(x.chave_nfe))
                    {
                        rrr = Barcode.Encode(TYPE.CODE128, x.chave_nfe, 300, 50);
                    }

                    RazaoSocial = x.emi_xnome;

                    // The barcode bytes are stored on the header object so the report can draw
                    // them from dsNFeCab.
                    x.imgbarra = ImageToByte(rrr);
                    
                    string NovaChave = "";
                    if (x.chave_nfe.Length > 1)
                    {
                        // The loop reads exactly 44 characters as 11 groups of four, so
                        // "1234567890…" becomes "1234 5678 90…", and TrimEnd removes the final
                        // space.
                        for (int i = 0; i < 44; i=i+4) { NovaChave += x.chave_nfe.Substring(i, 4) + " "; }
                        x.chave_nfe = NovaChave.TrimEnd(); 
                    }
                    else
                    {
                        // A key of length 0 or 1 hides the viewer's print and export buttons.
                        DanfeNFe.ShowPrintButton = false;
                        DanfeNFe.ShowExportButton = false;
                    }

                    // The digits are parsed as a number and masked, so "12345678000195" becomes
                    // "12.345.678/0001-95"; the zero placeholders restore leading zeros.
                    x.emi_cnpj = Convert.ToUInt64(x.emi_cnpj).ToString(@"00\.000\.000\/0000-00");
                    try
                    {
                        // More than 11 characters gets the CNPJ mask, otherwise the CPF mask
                        // ("12345678901" becomes "123.456.789-01"); if parsing throws, the catch
                        // leaves the value unchanged.
                        if (x.dest_cnpj_cpf.Length > 11) { x.dest_cnpj_cpf = Convert.ToUInt64(x.dest_cnpj_cpf).ToString(@"00\.000\.000\/0000-00"); }
                        else { x.dest_cnpj_cpf = Convert.ToUInt64(x.dest_cnpj_cpf).ToString(@"000\.000\.000\-00"); }
                    }
                    catch (Exception ex) {

                        if (x.dest_cnpj_cpf.Length > 11) { x.dest_cnpj_cpf = x.dest_cnpj_cpf; }
                        else { x.dest_cnpj_cpf = x.dest_cnpj_cpf; }
                    }

                    // Codes not listed here leave modFrete as it was.
                    switch (x.transp_modfrete)
                    {
                        case 0: modFrete = "0 – Emitente"; break;
                        case 1: modFrete = "1 – Dest/Rem"; break;
                        case 2: modFrete = "2 – Terceiros"; break;
                        case 3: modFrete = "3 – Próprio Rem"; break;
                        case 4: modFrete = "4 – Próprio Dest"; break;
                        case 9: modFrete = "9 – Sem Frete"; break;
                    }

                    await s_unidU.ListaUnidades(SharedVariables.apps.StrConn);
                    foreach (classUnidade y in s_unidU.ListUnidades)
                    {
                        // The species abbreviation is replaced by the description of the first
                        // unit whose sigla matches exactly.
                        if (x.transp_especie.Equals(y.sigla)) { x.transp_especie = y.descricao; break; }
                    }

                    // A non-null result gates the loop, which reads the rows from ListEndEntrega;
                    // each address goes onto infcpl after two line breaks, with a COMPLEMENTO part
                    // only when that field is not empty.
                    if (s_EndEntrega.ListaEndEntrega(SharedVariables.apps.StrConn, x.id.ToString(), "E") != null)
                    {
                        string Compl = "";
                        foreach (classEndEntrega c in s_EndEntrega.ListEndEntrega)
                        {
                            if (c.complemento.Equals("")) Compl = ""; else Compl = "COMPLEMENTO: " + c.complemento + " - ";
                            x.infcpl = x.infcpl + "\r\n\r\nENDEREÇO DE ENTREGA: " + c.logradouro + " - Nº " + c.numero + " - " + Compl + "BAIRRO: " + c.bairro + " - " + c.x_municipio + " - " + c.uf;
                        }
                    }

                    // Same as above with "R", labelled as the pickup address.
                    if (s_EndEntrega.ListaEndEntrega(SharedVariables.apps.StrConn, x.id.ToString(), "R") != null)
                    {
                        string Compl = "";
                        foreach (classEndEntrega c in s_EndEntrega.ListEndEntrega)
                        {
                            if (c.complemento.Equals("")) Compl = ""; else Compl = "COMPLEMENTO: " + c.complemento + " - ";
                            x.infcpl = x.infcpl + "\r\n\r\nENDEREÇO DE RETIRADA: " + c.logradouro + " - Nº " + c.numero + " - " + Compl + "BAIRRO: " + c.bairro + " - " + c.x_municipio + " - " + c.uf;
                        }
                    }

                    ObservableCollection<classConfigGeral_Logo> NFLogo = await s_Gerais.ListaGerais(SharedVariables.apps.StrConn);

                    ObservableCollection<classNFeProduto> NFProduto = await s_NFeProduto.ListaNFeProduto(SharedVariables.apps.StrConn, ID, "ID_NFE",0,"","");

                    foreach (classNFeProduto p in NFProduto)
                    {
                        // The origin text is put before the CST, so orig "0" with cst "00" gives
                        // "000".
                        p.icms_cst = p.orig + p.icms_cst;
                        if (!string.IsNullOrEmpty(p.inf_adprod)) p.descricao = p.descricao + Environment.NewLine + p.inf_adprod;
                    }

                    // Carrega o relatório
                    ReportDataSource dsNFCab = new ReportDataSource("dsNFeCab", s_NfeCab.ListNFeCab);
                    // These names must match the dataset names declared inside the RDLC.
                    ReportDataSource dsNFLogo = new ReportDataSource("dsLogo", NFLogo);
                    ReportDataSource dsNFProduto = new ReportDataSource("dsproduto", NFProduto);

                    ImageModel img = new ImageModel();
                    // When several config rows come back, the last row's logo wins.
                    foreach (classConfigGeral_Logo c in NFLogo)
                    {
                        img.Blob = c.logo;
                    }

                    PageSettings newPageSettings = new PageSettings(); 
                    // PaperSize takes hundredths of an inch, so 827 × 1169 is A4; the margins are
                    // set to zero.
                    newPageSettings.PaperSize = new PaperSize("A4", 827, 1169) { RawKind = (int)PaperKind.A4 };
                    newPageSettings.Margins = new Margins(0,0,0,0);
                    DanfeNFe.SetPageSettings(newPageSettings);

                    DanfeNFe.LocalReport.DataSources.Add(dsNFCab);
                    DanfeNFe.LocalReport.DataSources.Add(dsNFLogo);
                    DanfeNFe.LocalReport.DataSources.Add(dsNFProduto);

                    DanfeNFe.LocalReport.ReportEmbeddedResource = "EvreVik.NFe.Danfe.rdlc";

                    DanfeNFe.LocalReport.SetParameters(new ReportParameter("RecebemosDe", "RECEBEMOS DE " + RazaoSocial + " OS PRODUTOS ABAIXO"));
                    DanfeNFe.LocalReport.SetParameters(new ReportParameter("PaddingLeft", img.PaddingLeft));
                    DanfeNFe.LocalReport.SetParameters(new ReportParameter("tpamb", x.tpamb.ToString()));
                    // Builds a .NET numeric format such as "N2" from the configured number of
                    // decimal places.
                    DanfeNFe.LocalReport.SetParameters(new ReportParameter("CasaDecimal", "N" + SharedVariables.apps.CasasDecimal));
                    DanfeNFe.LocalReport.SetParameters(new ReportParameter("TipoDoc", "Documento"));
                    DanfeNFe.LocalReport.SetParameters(new ReportParameter("TipoVersao", SharedVariables.apps.TipoVersao));
                    
                    // Simple National regimes get the column title CSOSN and all others get CST.
                    if (x.emi_crt == (int)ClassEnum.CRT.Simples_Nacional || x.emi_crt == (int)ClassEnum.CRT.Simples_Nacional_EX) DanfeNFe.LocalReport.SetParameters(new ReportParameter("CST", "CSOSN")); else DanfeNFe.LocalReport.SetParameters(new ReportParameter("CST", "CST")); 

                    await sVolume.BuscaVolumes(SharedVariables.apps.StrConn, x.id);
                    if (sVolume.ListNFeVolumes != null)
                    {
                        // These totals are summed across all volume rows of this NF-e.
                        decimal transp_pesob = sVolume.ListNFeVolumes.Sum(v => v.peso_bruto);
                        decimal transp_pesol = sVolume.ListNFeVolumes.Sum(v => v.peso_liq);
                        decimal transp_qvol = sVolume.ListNFeVolumes.Sum(v => v.qvol);

                        // A zero or negative total is sent as an empty string so the field is left
                        // blank; weights use three decimals, so 12.5 becomes "12.500" in the
                        // current culture.
                        if (transp_pesob <= 0) DanfeNFe.LocalReport.SetParameters(new ReportParameter("transp_pesob", "")); else DanfeNFe.LocalReport.SetParameters(new ReportParameter("transp_pesob", transp_pesob.ToString("N3")));
                        if (transp_pesol <= 0) DanfeNFe.LocalReport.SetParameters(new ReportParameter("transp_pesol", "")); else DanfeNFe.LocalReport.SetParameters(new ReportParameter("transp_pesol", transp_pesol.ToString("N3")));
                        if (transp_qvol <= 0) DanfeNFe.LocalReport.SetParameters(new ReportParameter("transp_qvol", "")); else DanfeNFe.LocalReport.SetParameters(new ReportParameter("transp_qvol", transp_qvol.ToString()));

                        string transp_especie = ""; string transp_marca = ""; string transp_numero = "";
                        // Each field is joined across volumes with ", ", and a separator is added
                        // only once the text is not empty.
                        foreach (var v in sVolume.ListNFeVolumes)
                        { 
                           
                            if (!string.IsNullOrEmpty(transp_especie)) transp_especie +=", ";
                            transp_especie = transp_especie + v.especie;
                           
                            if (!string.IsNullOrEmpty(transp_marca)) transp_marca += ", ";
                            transp_marca = transp_marca + v.marca;

                            if (!string.IsNullOrEmpty(transp_numero)) transp_numero += ", ";
                            transp_numero = transp_numero + v.num_vol;
                        }

                        if (!string.IsNullOrEmpty(transp_especie))
                        {
                            // The joined texts are cut to 30, 15 and 30 characters to fit their
                            // report fields.
                            if (transp_especie.Length > 30) transp_especie = transp_especie.Substring(0, 30);
                        }
                        if (!string.IsNullOrEmpty(transp_marca))
                        {
                            if (transp_marca.Length > 15) transp_marca = transp_marca.Substring(0, 15);
                        }
                        if (!string.IsNullOrEmpty(transp_numero))
                        {
                            if (transp_numero.Length > 30) transp_numero = transp_numero.Substring(0, 30);
                        }

                        DanfeNFe.LocalReport.SetParameters(new ReportParameter("transp_especie", transp_especie));
                        DanfeNFe.LocalReport.SetParameters(new ReportParameter("transp_marca", transp_marca));
                        DanfeNFe.LocalReport.SetParameters(new ReportParameter("transp_numero", transp_numero));
                    }
                }

                string NomeParametro = "";
                int IndexParametro = 1;
                // Loads the "REC" titles for this NF-e and recipient.
                await s_Duplicata.ListaCadTitulo(SharedVariables.apps.StrConn, Convert.ToInt32(ID), 0, 0, 0, 0, id_destinatario, "REC");
                foreach (classCadastroTitulo c in s_Duplicata.ListCadTitulo)
                {
                    // At most eleven parameters, Ft1 to Ft11, are filled, and titles with payment
                    // method "90" are skipped without using up a slot; each reads "number  -
                    // amount  -  dd/MM/yyyy".
                    if (IndexParametro < 12 && !c.metodpag_nfe.Equals("90"))
                    {
                        NomeParametro = "Ft"+IndexParametro++;
                        DanfeNFe.LocalReport.SetParameters(new ReportParameter(NomeParametro, c.ndup + "  -  " + String.Format("{0:N}", c.vdup) + "  -  " + c.dvenc.ToString("dd/MM/yyyy")));
                    }
                }

                DanfeNFe.LocalReport.SetParameters(new ReportParameter("modFrete", modFrete));
                
                // The report opens in print layout at page width; RefreshReport then renders it
                // with every source and parameter set above.
                DanfeNFe.SetDisplayMode(DisplayMode.PrintLayout);

                DanfeNFe.ZoomMode = ZoomMode.PageWidth;
                DanfeNFe.ZoomPercent = 150;

                DanfeNFe.RefreshReport();
            }
            catch (Exception crp)
            {
                // The printer case is found by searching the exception text for
                // InvalidPrinterException; any other error shows its full text.
                if (crp.ToString().Contains("System.Drawing.Printing.InvalidPrinterException")) MessageBox.Show("Você não tem nenhum drive de impressora instalada! Não é possível gerar a Danfe sem um drive de impressora instaldo em seu computador...", "Nortex - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                else MessageBox.Show(crp.ToString(), "Nortex - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// Converter de Image para Byte
        /// </summary>
        /// <param name="img"></param>
        /// <returns></returns>
        public static byte[] ImageToByte(System.Drawing.Image img)
        {
            ImageConverter converter = new ImageConverter();
            // ImageConverter serializes the image into a byte array for the report image field.
            return (byte[])converter.ConvertTo(img, typeof(byte[]));
        }
    }
    
    /// <summary>
    /// Holds the logo bytes and computes padding strings from the picture's proportions.
    /// </summary>
    public class ImageModel
    {
        public int ImgId { get; set; }
        public byte[] Blob { get; set; }
        public string PaddingLeft
        {
            get
            {
                var AuxBtm = auxFoto.DecodificarFoto(Blob);

                // When the blob cannot be decoded to a bitmap, there is no padding.
                if (AuxBtm == null) return "0pt";

                // For a 200×100 logo the ratio is 2: 254 − 66.6×2 = 120.8, divided by 2.5 gives
                // 48.32, and the int cast truncates that to "48pt".
                return @"" + ((int)((254f - (66.6f * ((float)AuxBtm.Width / (float)AuxBtm.Height))) / 2.5f)) + "pt";
            }
        }
        public string PaddingTop
        {
            get
            {
                var AuxBtm = auxFoto.DecodificarFoto(Blob);
                
                if (AuxBtm == null) return "0pt";

                // Uses height over width and divides by 2, so the same 200×100 logo gives (254 −
                // 33.3) / 2 = 110.35, which becomes "110pt".
                return @"" + ((int)((254f - (66.6f * ((float)AuxBtm.Height / (float)AuxBtm.Width))) / 2f)) + "pt";
            }
        }
        classFoto auxFoto = new classFoto();
        public ImageModel()
        {
        }

    }
}
