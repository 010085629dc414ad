/*
 * Builds the DANFE report for one note and prints it page by page. CriaDanfeNFe loads the note
 * header by id and formats it in place on the header objects: the key, the tax ids, the freight
 * mode, the unit names and any delivery or pickup addresses. It then binds the headers, the logo
 * settings and the products as data sources of an embedded RDLC report and sets its parameters,
 * including up to eleven instalment lines. The report is kept in the DanfeNFe field. Exportar
 * renders that field to one EMF stream per page in _streams, and Imprimir sends those streams to a
 * named printer through Pd_PrintPage, so the three calls must run on the same instance in that
 * order.
 */
using EvreVik.Selects;
using EvreVik.ViewModel;
using Microsoft.Reporting.WinForms;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using BarcodeLib;
using ViewModel;
using System.Collections.ObjectModel;
using System.Linq;

namespace EvreVik.NFe
{
    public class ClassCriaDanfeNFe
    {
        
        #region Parametros
        /// <summary>
        /// One in-memory EMF stream per rendered page, filled by CreateStreamCallback during
        /// Exportar and read in order by Pd_PrintPage; LimparStreams disposes them before each new
        /// render.
        /// </summary>
        private List<Stream> _streams = new List<Stream>();
        /// <summary>
        /// Index into _streams of the next page to print; Imprimir resets it to zero before each
        /// print job.
        /// </summary>
        private int _streamAtual;
        /// <summary>
        /// Report built by CriaDanfeNFe; Exportar renders this field rather than its argument, so
        /// CriaDanfeNFe must have run on this instance first.
        /// </summary>
        private LocalReport DanfeNFe;

        #endregion

        /// <summary>
        /// Returns null when the note has no key outside version L and outside receipt mode; Recibo
        /// lets a note without a key through with the fixed barcode below.
        /// </summary>
        public async Task<LocalReport> CriaDanfeNFe(int UtimoId, bool Recibo = false)
        {
            classFoto auxLogo = new classFoto();

            //Instanciar Classes SELECT
            SelectNfeCab s_NfeCab = new SelectNfeCab();
            selectUnidades s_unidU = new selectUnidades();
            SelectNFeVolume sVolume = new SelectNFeVolume();
            SelectFinanceiro s_Duplicata = new SelectFinanceiro();
            SelectNFeProduto s_NFeProduto = new SelectNFeProduto();
            SelectEndEntrega s_EndEntrega = new SelectEndEntrega();
            SelectCongGeraisLogo s_Gerais = new SelectCongGeraisLogo();

            //Criando o relatório da DanfeNFe
            DanfeNFe = new LocalReport();
            App app = Application.Current as App;

            // modFrete and the instalments fetched into s_Duplicata are read after the header
            // loop, so with several header rows they come from the last one.
            int id_destinatario = 0;
            string RazaoSocial = "";
            string TipoDoc = "NF-e";
            string modFrete = "";

            #region Buscando NF Cabeçalho
            // Loads the header rows for this id into s_NfeCab.ListNFeCab, and on the next line all
            // units into s_unidU.ListUnidades; the code below reads those lists, not return
            // values.
            await s_NfeCab.ListaNFeCab(SharedVariables.apps.StrConn, "ID", UtimoId.ToString());
            await s_unidU.ListaUnidades(SharedVariables.apps.StrConn);       
            //Carregando objeto dentro de DataSource
            foreach (classNFeCabecalho x in s_NfeCab.ListNFeCab)
            {
                // Instalments are fetched for this note and recipient here; the Ft parameters are
                // filled from them after the loop.
                RazaoSocial = x.emi_xnome;
                id_destinatario = x.id_destinatario;

                #region Duplicatas
                //Buscar Duplicatas Nfe
                await s_Duplicata.BuscaDuplicataNFe(SharedVariables.apps.StrConn, UtimoId, id_destinatario, "NFE");

                #endregion
                //Altera Chave
                if (SharedVariables.apps.TipoVersao.Equals("L"))
                {
                    // In version L the emitter CNPJ takes the key's place, so it is what the empty
                    // check below sees and what the report shows.
                    x.chave_nfe = x.emi_cnpj;
                    TipoDoc = "Documento";
                }

                //** GERANDO CODIGO DE BARRAS DA NOTA *//
                Barcode Barcode = new Barcode(x.chave_nfe, BarcodeLib.TYPE.CODE128);

                // A missing key aborts the report only for a fiscal note outside version L;
                // receipts and version L go on with the fixed code below.
                if (String.IsNullOrEmpty(x.chave_nfe) && !SharedVariables.apps.TipoVersao.Equals("L") && !Recibo)
                {
                    MessageBox.Show("A chave da Nfe é nula", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return null;
                }

                Image imagembarras;
                // The real key is encoded only under the same three conditions; every other case
                // encodes the fixed literal, at the same 300 by 50 size.
                if (!String.IsNullOrEmpty(x.chave_nfe) && !SharedVariables.apps.TipoVersao.Equals("L") && !Recibo)
                    imagembarras = Barcode.Encode(BarcodeLib.TYPE.CODE128, x.chave_nfe.ToString(), 300, 50);
                else
                    imagembarras = Barcode.Encode(BarcodeLib.TYPE.CODE128, "00000000000000000000000000000000000000000000", 300, 50);

                // Any exception in this block skips the formatting steps after it for this row,
                // but the report is still built from whatever was already set.
                try
                {
                    // The barcode image is taken from the key before the spacing or replacement
                    // below changes it.
                    x.imgbarra = ImageToByte(imagembarras);

                    string NovaChave = "";
                    // Version "F" splits the key into 11 groups of 4 separated by spaces, for
                    // example "01234567..." becomes "0123 4567 ...". A key shorter than 44
                    // characters, such as the empty key of a receipt, is kept as it is.
                    if (SharedVariables.apps.TipoVersao.Equals("F"))
                    {
                        if (x.chave_nfe.Length >= 44)
                        {
                            for (int i = 0; i < 44; i += 4)
                            {
                                NovaChave += x.chave_nfe.Substring(i, 4) + " ";
                            }
                            x.chave_nfe = NovaChave.TrimEnd();
                        }
                    }
                    else
                    {
                        // Outside version F the key field only carries this label, and both dates
                        // show the moment of printing.
                        x.chave_nfe = "Documento Não Fiscal";
                        x.dhrecbto = DateTime.Now;
                        x.data_saida = DateTime.Now;
                    }

                    // The numeric mask puts back the leading zeros that UInt64 drops, for example
                    // "12345678000199" becomes "12.345.678/0001-99". A non-numeric value is kept
                    // as it is.
                    try
                    {
                        x.emi_cnpj = Convert.ToUInt64(x.emi_cnpj).ToString(@"00\.000\.000\/0000-00");
                    }
                    catch (Exception)
                    {
                    }

                    try
                    {
                        // More than 11 characters takes the CNPJ mask, otherwise the CPF mask, for
                        // example "12345678901" becomes "123.456.789-01"; a value that does not
                        // convert is left unchanged.
                        if (x.dest_cnpj_cpf.Length > 11)
                        {
                            x.dest_cnpj_cpf = Convert.ToUInt64(x.dest_cnpj_cpf).ToString(@"00\.000\.000\/0000-00");
                        }
                        else
                        {
                            x.dest_cnpj_cpf = Convert.ToUInt64(x.dest_cnpj_cpf).ToString(@"000\.000\.000\-00");
                        }
                    }
                    catch(Exception ex)
                    {
                        if (x.dest_cnpj_cpf.Length > 11)
                        {
                            x.dest_cnpj_cpf = x.dest_cnpj_cpf;
                        }
                        else
                        {
                            x.dest_cnpj_cpf = x.dest_cnpj_cpf;
                        }
                    }

                    #region Modalidade de Frete
                    // Codes not listed leave modFrete as it was, which is empty unless an earlier
                    // row set it.
                    switch (x.transp_modfrete)
                    {
                        case 0:
                            modFrete = "0 – Emitente";
                            break;
                        case 1:
                            modFrete = "1 – Dest/Rem";
                            break;
                        case 2:
                            modFrete = "2 – Terceiros";
                            break;
                        case 3:
                            modFrete = "3 – Próprio Rem";
                            break;
                        case 4:
                            modFrete = "4 – Próprio Dest";
                            break;
                        case 9:
                            modFrete = "9 – Sem Frete";
                            break;
                        default:
                            break;
                    }
                    #endregion

                    #region Grupo de Unidades
                    //Grupo de Unidades
                    foreach (classUnidade sunidades in s_unidU.ListUnidades)
                    {
                        // The header's unit code is swapped for the description of the first unit
                        // whose sigla matches it exactly.
                        if (x.transp_especie.Equals(sunidades.sigla))
                        {
                            x.transp_especie = sunidades.descricao;
                            break;
                        }
                    }
                    #endregion

                    //** ENDEREÇO DE ENTREGA **//
                    if (await s_EndEntrega.ListaEndEntrega(SharedVariables.apps.StrConn, x.id.ToString(), "E") != null)
                    {
                        // Each delivery address found is appended to the additional info after a
                        // blank line; the selector's list is read, not the call's return value.
                        string Compl = "";
                        foreach (classEndEntrega z in s_EndEntrega.ListEndEntrega)
                        {

                            if (z.complemento.Equals(""))
                                Compl = "";
                            else
                                Compl = "COMPLEMENTO: " + z.complemento + " - ";

                                x.infcpl += "\r\n" + "\r\n" + "ENDEREÇO DE ENTREGA: " + z.logradouro + " - Nº " + z.numero + " - " + Compl +
                                "BAIRRO: " + z.bairro + " - " + z.x_municipio + " - " + z.uf;
                            
                        }
                    }

                    //** ENDEREÇO DE RETIRADA **//
                    if (await s_EndEntrega.ListaEndEntrega(SharedVariables.apps.StrConn, x.id.ToString(), "R") != null)
                    {
                        // The same selector is reused for pickup addresses, so its list now holds
                        // the rows loaded for type R.
                        string Compl = "";
                        foreach (classEndEntrega z in s_EndEntrega.ListEndEntrega)
                        {
                            if (z.complemento.Equals(""))
                                Compl = "";
                            else
                                Compl = "COMPLEMENTO: " + z.complemento + " - ";

                            x.infcpl += "\r\n" + "\r\n" + "ENDEREÇO DE RETIRADA: " + z.logradouro + " - Nº " + z.numero + " - " + Compl +
                            "BAIRRO: " + z.bairro + " - " + z.x_municipio + " - " + z.uf;
                        }
                    }
                }
                catch (Exception ex)
                {
                    
                }


                //Buscando configuração Logo
                ObservableCollection<classConfigGeral_Logo> NFLogo = await s_Gerais.ListaGerais(SharedVariables.apps.StrConn);

                //Buscando produtos da nota
                ObservableCollection<classNFeProduto> NFProduto = await s_NFeProduto.ListaNFeProduto(SharedVariables.apps.StrConn, UtimoId.ToString(), "ID_NFE", 0, "", "");

                foreach (classNFeProduto p in NFProduto)
                {
                    // The CST column shows the origin digit before the code, for example origin 0
                    // and CST "20" give "020".
                    p.icms_cst = p.orig.ToString() + p.icms_cst;

                    // Additional product info goes under the description on its own line.
                    if (!String.IsNullOrEmpty(p.inf_adprod))
                        p.descricao += Environment.NewLine + p.inf_adprod;
                }

                //CRIANDO OS DATASOURCES

                #region DataSource
                ReportDataSource dsNFCab = new ReportDataSource("dsNFeCab", s_NfeCab.ListNFeCab);
                // The names given to the data sources must match the dataset names inside the
                // embedded report.
                ReportDataSource dsNFLogo = new ReportDataSource("dsLogo", NFLogo);
                ReportDataSource dsNFProduto = new ReportDataSource("dsproduto", NFProduto);

                //CONFIGURANDO LOGO NO RELATORIO
                ImageModel img = new ImageModel();
                foreach (var logo in NFLogo)
                {
                    // With several logo rows only the last blob is kept, and its PaddingLeft feeds
                    // the report parameter below.
                    img.Blob = logo.logo;
                }
                #endregion

                //Passando os dados
                DanfeNFe.DataSources.Add(dsNFCab);
                DanfeNFe.DataSources.Add(dsNFLogo);
                DanfeNFe.DataSources.Add(dsNFProduto);

                DanfeNFe.ReportEmbeddedResource = "EvreVik.NFe.Danfe.rdlc";
            
                //Passando parametros
                DanfeNFe.SetParameters(new ReportParameter("RecebemosDe", "RECEBEMOS DE " + RazaoSocial + " OS PRODUTOS ABAIXO"));
                DanfeNFe.SetParameters(new ReportParameter("PaddingLeft", img.PaddingLeft));
                DanfeNFe.SetParameters(new ReportParameter("tpamb", x.tpamb.ToString()));
                DanfeNFe.SetParameters(new ReportParameter("TipoDoc", TipoDoc));
                DanfeNFe.SetParameters(new ReportParameter("TipoVersao", SharedVariables.apps.TipoVersao));

                // Emitters in either Simples Nacional regime get the CSOSN column title; all
                // others get CST.
                if (x.emi_crt == (int)Enumeradores.ClassEnum.CRT.Simples_Nacional || x.emi_crt == (int)Enumeradores.ClassEnum.CRT.Simples_Nacional_EX)
                    DanfeNFe.SetParameters(new ReportParameter("CST", "CSOSN"));
                else
                    DanfeNFe.SetParameters(new ReportParameter("CST", "CST"));

                #region Transportadora
                // Volumes are summed over all rows of this note. A total of zero or less prints
                // blank, and weights show three decimals, so 12.5 shows as 12.500 with the current
                // culture's separator. When the list is null none of the transport parameters are
                // set.
                await sVolume.BuscaVolumes(SharedVariables.apps.StrConn, x.id);
                if (sVolume.ListNFeVolumes != null)
                {
                    decimal transp_pesob = sVolume.ListNFeVolumes.Sum(v => v.peso_bruto);
                    decimal transp_pesol = sVolume.ListNFeVolumes.Sum(v => v.peso_liq);
                    decimal transp_qvol = sVolume.ListNFeVolumes.Sum(v => v.qvol);

                    if (transp_pesob <= 0)
                        DanfeNFe.SetParameters(new ReportParameter("transp_pesob", ""));
                    else
                        DanfeNFe.SetParameters(new ReportParameter("transp_pesob", transp_pesob.ToString("N3")));

                    if (transp_pesol <= 0)
                        DanfeNFe.SetParameters(new ReportParameter("transp_pesol", ""));
                    else
                        DanfeNFe.SetParameters(new ReportParameter("transp_pesol", transp_pesol.ToString("N3")));

                    if (transp_qvol <= 0)
                        DanfeNFe.SetParameters(new ReportParameter("transp_qvol", ""));
                    else
                        DanfeNFe.SetParameters(new ReportParameter("transp_qvol", transp_qvol.ToString()));

                    string transp_especie = "";
                    string transp_marca = "";
                    string transp_numero = "";
                    // Species, marks and numbers of all volumes are joined with ", "; an empty
                    // first value adds no separator before the next one.
                    foreach (ClassNFeVolume v in sVolume.ListNFeVolumes)
                    {
                        if (!string.IsNullOrEmpty(transp_especie)) transp_especie += ", ";
                        transp_especie += v.especie;

                        if (!string.IsNullOrEmpty(transp_marca)) transp_marca += ", ";
                        transp_marca += v.marca;

                        if (!string.IsNullOrEmpty(transp_numero)) transp_numero += ", ";
                        transp_numero += v.num_vol;
                    }

                    // The joined species and numbers are cut to 30 characters and the marks to 15.
                    if (!string.IsNullOrEmpty(transp_especie)) {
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
                    
                    DanfeNFe.SetParameters(new ReportParameter("transp_especie", transp_especie));
                    DanfeNFe.SetParameters(new ReportParameter("transp_marca", transp_marca));
                    DanfeNFe.SetParameters(new ReportParameter("transp_numero", transp_numero));
                }
                #endregion
            }
            #endregion

            // Codigo Para ler até 11 Duplicatas NFe
            string NomeParametro = "";
            int IndexParametro = 1;
            // Up to eleven instalments fill Ft1 to Ft11 in list order, skipping those with payment
            // method "90". The index only grows when a parameter is set, so three instalments with
            // the second one "90" fill Ft1 and Ft2.
            foreach (ClassDuplicataNFe x in s_Duplicata.ListDuplicataNFe)
            {
                if (IndexParametro < 12 && !x.metodpag_nfe.Equals("90"))
                {
                    NomeParametro = "Ft" + IndexParametro++;

                    // Each line shows the number, the amount with two decimals and the due date,
                    // separated by two spaces, a dash and two spaces.
                    DanfeNFe.SetParameters(new ReportParameter(NomeParametro, x.ndup + "  -  " + String.Format("{0:N}", x.vdup) + "  -  " + x.dvenc.ToString("dd/MM/yyyy")));
                }
            }

            DanfeNFe.SetParameters(new ReportParameter("modFrete", modFrete));

            return DanfeNFe;
        }

        #region Métodos Relatorios

        /// <summary>
        /// Encodes the image into a byte array through ImageConverter, the form the header's
        /// imgbarra field holds for the report.
        /// </summary>
        public static byte[] ImageToByte(Image img)
        {
            ImageConverter converter = new ImageConverter();
            return (byte[])converter.ConvertTo(img, typeof(byte[]));
        }

        /// <summary>
        /// Renders the DanfeNFe field, not the relatorio argument; a render exception is swallowed,
        /// and _streams keeps whatever pages were written before it.
        /// </summary>
        public void Exportar(LocalReport relatorio)
        {
            try
            {
                LimparStreams();
                Warning[] warnings;
                DanfeNFe.Render(
                    "image",
                    CriarDeviceInfo(),
                    CreateStreamCallback,
                    out warnings);
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Disposes and drops the pages of the previous render, so a new export starts with an
        /// empty list.
        /// </summary>
        private void LimparStreams()
        {
            foreach (Stream s in _streams)
            {
                s.Dispose();
            }

            _streams.Clear();
        }

        /// <summary>
        /// The renderer calls this once per page; each page goes to a new MemoryStream kept in
        /// _streams in page order.
        /// </summary>
        public Stream CreateStreamCallback(string name, string extension, Encoding encoding, string mimeType, bool willSeek)
        {
            Stream stream = new MemoryStream();
            _streams.Add(stream);
            return stream;
        }

        /// <summary>
        /// Device info for EMF output on an A4 page, 21 by 29.7 cm, with zero margins.
        /// </summary>
        private string CriarDeviceInfo()
        {
            string deviceinfo = "";

            deviceinfo = "<DeviceInfo><OutputFormat>EMF</OutputFormat><PageWidth>21cm</PageWidth><PageHeight>29.7cm</PageHeight><MarginTop>0cm</MarginTop><MarginLeft>0cm</MarginLeft><MarginRight>0cm</MarginRight><MarginBottom>0cm </MarginBottom></DeviceInfo>";

            return string.Format(System.Globalization.CultureInfo.InvariantCulture, deviceinfo.Replace(",", "."));
        }

        /// <summary>
        /// Copies the report's own paper size and margins to the print job, then prints the pages
        /// left in _streams by Exportar.
        /// </summary>
        public void Imprimir(LocalReport relatorio, string NomeImpressora)
        {
            try
            {
                using (var printDocument = new PrintDocument())
                {
                    printDocument.PrinterSettings.PrinterName = NomeImpressora;
                    var ps = new PageSettings();
                    var relatorioPs = relatorio.GetDefaultPageSettings();
                    ps.PaperSize = relatorioPs.PaperSize;
                    ps.Margins = relatorioPs.Margins;
                    printDocument.DefaultPageSettings = ps;

                    // PrintPage fires once per page until HasMorePages is false; the index is
                    // reset so a second print of the same export starts at page one.
                    printDocument.PrintPage += Pd_PrintPage;
                    _streamAtual = 0;
                    printDocument.Print();
                }
            }
            catch (Exception ex)
            {
                // The only caller is async void, so the failure is shown here instead of thrown.
                MessageBox.Show("Não foi possível imprimir o DANFE.\r\n\r\n" + ex.Message, "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Each call prints the next stored page stretched to the full page bounds; the stream is
        /// rewound first because rendering left it at its end.
        /// </summary>
        private void Pd_PrintPage(object sender, PrintPageEventArgs e)
        {
            Stream stream = _streams[_streamAtual];
            stream.Seek(0, SeekOrigin.Begin);
            using (var metafile = new Metafile(stream))
            {
                e.Graphics.DrawImage(metafile, e.PageBounds);
            }
            _streamAtual++;

            // HasMorePages stays true while pages remain, so three streams give three PrintPage
            // calls.
            e.HasMorePages = _streamAtual < _streams.Count;
        }
        #endregion
    }
}
