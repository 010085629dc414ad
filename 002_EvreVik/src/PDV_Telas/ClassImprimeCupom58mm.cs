/*
 * Prints an NFC-e consumer receipt, or a non-fiscal payment receipt, on a 58mm ESC/POS printer.
 * ImprimeCupom58mm loads the printer layout settings, system config, the NF-e header, items,
 * payments and tax totals. For each header row it queues plain text through printer.Font and
 * bitmap blocks built by DrawText, then cuts the paper and sends the whole buffer once.
 * AjustaPara42Caracter, AjustaEspacamento and AjustaLinha pad text into columns around a
 * 42-character line, and mySeparator prints a 42-character rule. The printer field is created
 * inside ImprimeCupom58mm and used by mySeparator, so mySeparator only works after that point in a
 * print run.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using EvreVik.ViewModel;
using EvreVik.Selects;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Threading;
using Muxx.Lib;
using EvreVik.PDV_Telas.ClassesAux;

namespace EvreVik.PDV_Telas
{
    public class ClassImprimeCupom58mm
    {
        private SelectsPDV pdv = new SelectsPDV();
        private SelectNfeCab s_NfeCab = new SelectNfeCab();
        private global::ViewModel.Email.EnviaEmailSSL e_email = new global::ViewModel.Email.EnviaEmailSSL();
        private selectUnidades s_unidU = new selectUnidades();
        /// <summary>
        /// Used only by AjustaLinha for item quantity and prices. The currency amounts elsewhere
        /// are formatted with "{0:C2}" and the current thread culture.
        /// </summary>
        private CultureInfo cultura = new System.Globalization.CultureInfo("pt-BR");
        private global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();
        private Selects.SelectSomaTribIBPT Trib = new Selects.SelectSomaTribIBPT();
        private EvreVik.Selects.SelectAuxDiversos AuxDiv = new EvreVik.Selects.SelectAuxDiversos();
        private EvreVik.Selects.SelectConfigGerais sConfig = new EvreVik.Selects.SelectConfigGerais();
        private EvreVik.Selects.SelectFinanceiro s_Duplicata = new EvreVik.Selects.SelectFinanceiro();
        private EvreVik.Selects.SelectNFeProduto s_NFeProduto = new EvreVik.Selects.SelectNFeProduto();
        private Selects.SelectCongGeraisLogo s_Gerais = new Selects.SelectCongGeraisLogo();
        private EvreVik.Selects.SelectPDV_Config_Imp58 sConfigImp58 = new EvreVik.Selects.SelectPDV_Config_Imp58();
        /// <summary>
        /// Stays null until ImprimeCupom58mm creates it. mySeparator dereferences it without a
        /// check.
        /// </summary>
        ESC_POS_USB_NET.Printer.Printer printer = null;

        /// <summary>
        /// When CupomOuRecibo is "C", the fiscal layout is printed: access key, lookup address,
        /// protocol, QR code and tax line. Any other value prints the non-fiscal disclaimer and
        /// leaves those parts out. ID_NFCe must parse as an Int32 for the Convert.ToInt32 calls.
        /// The method is async void, so callers cannot await it, and exceptions outside the final
        /// try are not returned to them.
        /// </summary>
        public async void ImprimeCupom58mm(string CupomOuRecibo, string ID_NFCe, int id_impressora, string NomeImpressora)
        {
            string path = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            // Registering the code-pages provider makes legacy code pages such as IBM437 available
            // on .NET Core and later. It must run before the printer is constructed with "IBM437".
            System.Text.EncodingProvider provider = System.Text.CodePagesEncodingProvider.Instance;
            System.Text.Encoding.RegisterProvider(provider);
            // Fills sConfigImp58.ListConfigImp58, which the layout loop below reads.
            await sConfigImp58.BuscaConfigImp58(SharedVariables.apps.StrConn, id_impressora);
            ObservableCollection<global::ViewModel.classConfigSistema> ListConfig = await sConfig.BuscaConfigSitema(SharedVariables.apps.StrConn);
            ObservableCollection<ViewModel.classNFeCabecalho> NfeCab = await s_NfeCab.ListaNFeCab(SharedVariables.apps.StrConn, "ID", ID_NFCe);
            ObservableCollection<ViewModel.classNFeProduto> NFProduto = await s_NFeProduto.ListaNFeProduto(SharedVariables.apps.StrConn, ID_NFCe, "ID_NFE", 0, "", "");
            ObservableCollection<ViewModel.Pagamentos> NFPagamentos = await pdv.ListaPagamentosCupom(SharedVariables.apps.StrConn, (uint)Convert.ToInt32(ID_NFCe));
            // Fills Trib.ListValorTributos, which is read only when the fiscal tax line is built.
            await Trib.BuscaValorTributos(SharedVariables.apps.StrConn, Aux.StringToInt(ID_NFCe));

            // If there are several config rows, the last one wins. If there are none, the closing
            // message stays empty.
            string custom_msg_cupom = "";
            foreach (global::ViewModel.classConfigSistema c in ListConfig)
                custom_msg_cupom = c.custom_msg_cupom;

            string RazaoSocial = "";
            string txtValorPagar = "";
            // These defaults apply when the printer has no layout row: line height 24, FontB, and
            // the literal column header.
            int AlturaLinha = 24;
            ESC_POS_USB_NET.Enums.Fonts myFonte = ESC_POS_USB_NET.Enums.Fonts.FontB;
            printer = new ESC_POS_USB_NET.Printer.Printer(NomeImpressora, "IBM437");

            decimal font_cab_tab_prod = 14;
            string cab_tab_prod   = "Cód.     Descrição     Qtd.      VlrUnit.   VlrTot";
            decimal font_resumo_valores = 13;
            decimal font_forma_pag = 13;
            decimal font_chave_nfe = 10;
            decimal fonte_tributos = 13;
            int espacamento_troco = 61;

            // Every row overwrites all the values, so only the last row of the configuration takes
            // effect.
            foreach (global::ViewModel.ClassConfigImpressao58 c in sConfigImp58.ListConfigImp58)
            {
                font_cab_tab_prod = c.font_cab_tab_prod;
                cab_tab_prod = c.cab_tab_prod;
                font_resumo_valores = c.font_resumo_valores;
                font_forma_pag = c.font_forma_pag;
                font_chave_nfe = c.font_chave_nfe;
                fonte_tributos = c.fonte_tributos;
                espacamento_troco = c.espacamento_troco;
                // The byte cast keeps only the low 8 bits in the default unchecked context, so 300
                // becomes 44.
                AlturaLinha = (byte)c.altura_linha;
                // Values 0 to 6 map in order from FontA to SpecialFontB. Any other value falls
                // back to FontB.
                switch (c.tipo_fonte)
                {
                    case 0:
                        myFonte = ESC_POS_USB_NET.Enums.Fonts.FontA;
                        break;
                    case 1:
                        myFonte = ESC_POS_USB_NET.Enums.Fonts.FontB;
                        break;
                    case 2:
                        myFonte = ESC_POS_USB_NET.Enums.Fonts.FontC;
                        break;
                    case 3:
                        myFonte = ESC_POS_USB_NET.Enums.Fonts.FontD;
                        break;
                    case 4:
                        myFonte = ESC_POS_USB_NET.Enums.Fonts.FontE;
                        break;
                    case 5:
                        myFonte = ESC_POS_USB_NET.Enums.Fonts.SpecialFontA;
                        break;
                    case 6:
                        myFonte = ESC_POS_USB_NET.Enums.Fonts.SpecialFontB;
                        break;
                    default:
                        myFonte = ESC_POS_USB_NET.Enums.Fonts.FontB;
                        break;
                }
            }

            // Initialization, line height, normal width and centering are set once, before any
            // content is queued.
            printer.InitializePrint();
            printer.SetLineHeight((byte)AlturaLinha);
            printer.CondensedMode(ESC_POS_USB_NET.Enums.PrinterModeState.Off);
            printer.AlignCenter();

            // This check comes after initialization but before any content or cut. An empty result
            // shows the message and sends nothing to the printer.
            if (NfeCab == null || NfeCab.Count() == 0)
            {
                MessageBox.Show("Para poder fazer um teste de impressão antes você precisa emitir um cupom para que ele possa ser impresso!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // Every header row appends to the same printer buffer, which is cut and printed once
            // after the loop. txtValorPagar is declared outside the loop, so its state carries
            // over between rows.
            foreach (ViewModel.classNFeCabecalho cab in NfeCab)
            {
                decimal vNF = cab.tot_vnf;
                decimal TotalDesconto = cab.tot_vdesc;

                string qrValue = await s_NfeCab.QRCode(SharedVariables.apps.StrConn, Convert.ToInt32(ID_NFCe));
                // For version "L" with no stored QR data, the emitter name, street and city are
                // joined so that a QR code can still be printed.
                if (string.IsNullOrEmpty(qrValue) && SharedVariables.apps.TipoVersao.Equals("L"))
                    qrValue = cab.emi_xnome + " - " + cab.emi_logradouro + " - " + cab.emi_cidade;

                // URL[0] is the part before the first '?', and it is printed later as the lookup
                // address. With no '?' it is the whole string.
                string[] URL = qrValue.Split('?');
                string emi_cnpj = cab.emi_cnpj;

                try
                {
                    // A blank document becomes "NÃO IDENTIFICADO" and the name is cleared. More
                    // than 11 characters is formatted with the CNPJ mask, for example
                    // 12345678000190 becomes 12.345.678/0001-90. Otherwise the CPF mask is used,
                    // for example 12345678901 becomes 123.456.789-01.
                    if (cab.dest_cnpj_cpf.Trim().Equals(""))
                    {
                        cab.dest_cnpj_cpf = "NÃO IDENTIFICADO";
                        cab.dest_razao_social = "";
                    }
                    else
                    {
                        if (cab.dest_cnpj_cpf.Length > 11)
                        {
                            cab.dest_cnpj_cpf = Convert.ToUInt64(cab.dest_cnpj_cpf).ToString(@"00\.000\.000\/0000-00");
                        }
                        else
                        {
                            cab.dest_cnpj_cpf = Convert.ToUInt64(cab.dest_cnpj_cpf).ToString(@"000\.000\.000\-00");
                        }
                    }
                }
                catch (Exception ex)
                {
                    // If the text is not numeric or overflows UInt64, the document is kept exactly
                    // as stored.
                    if (cab.dest_cnpj_cpf.Length > 11)
                    {
                        cab.dest_cnpj_cpf = cab.dest_cnpj_cpf;
                    }
                    else
                    {
                        cab.dest_cnpj_cpf = cab.dest_cnpj_cpf;
                    }
                }

                string emi_fone = cab.emi_fone;
                try
                {
                    // More than 10 digits gets the five-digit mask, for example 11987654321
                    // becomes (11) 98765-4321. Otherwise the four-digit mask is used, for example
                    // 1134567890 becomes (11) 3456-7890.
                    if (emi_fone.Length > 10)
                        emi_fone = long.Parse(emi_fone).ToString(@"(00) 00000-0000");
                    else
                        emi_fone = long.Parse(emi_fone).ToString(@"(00) 0000-0000");
                }
                catch (Exception ex)
                {
                    // A parse failure leaves the phone unformatted. The error is emailed unless
                    // MessagemErrosPostgres returns true for its text.
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        e_email.EnviaErro("ClassImprimeCupom58mm ImprimeCupom58mm()", "\r\n\r\n" + emi_fone + "\r\n\r\n" + ex.ToString());
                    }
                }
                
                string NovaChave = "";
                // A 44-character key becomes eleven groups of four separated by single spaces. The
                // Substring calls need at least 44 characters whenever the key is longer than one.
                if (cab.chave_nfe.Length > 1)
                {
                    for (int i = 0; i < 44; i += 4)
                    {
                        NovaChave = NovaChave + cab.chave_nfe.Substring(i, 4) + " ";
                    }
                    cab.chave_nfe = NovaChave.TrimEnd();
                }

                printer.CondensedMode(ESC_POS_USB_NET.Enums.PrinterModeState.On);
                // The trade name replaces the legal name only when the legal name exceeds 42
                // characters. The chosen name is then cut to 42, the width of one line.
                RazaoSocial  = (cab.emi_xnome.Length > 42) ? cab.emi_xfantasia : cab.emi_xnome;
                if (RazaoSocial.Length > 42)
                    RazaoSocial = RazaoSocial.Substring(0, 42);

                printer.Font(Aux.SubstituiCaracterEspecial(RazaoSocial, ""), myFonte);
                printer.Font(Aux.SubstituiCaracterEspecial("CNPJ " + cab.emi_cnpj + ((String.IsNullOrEmpty(cab.emi_ie)) ? "" : " - I.E. " + Aux.SemFormatacao(cab.emi_ie)), ""), myFonte);
                printer.Font(Aux.SubstituiCaracterEspecial(cab.emi_logradouro + ", " + cab.emi_num + ", B. " + cab.emi_bairro + " - " + cab.emi_cidade + " " + emi_fone, ""), myFonte);
                mySeparator('-', myFonte);

                printer.CondensedMode(ESC_POS_USB_NET.Enums.PrinterModeState.Off);
                printer.BoldMode(ESC_POS_USB_NET.Enums.PrinterModeState.Off);
                if (CupomOuRecibo.Equals("C"))
                {
                    printer.Font(Aux.SubstituiCaracterEspecial("DOCUMENTO AUXILIAR DA NOTA", ""), myFonte);
                    printer.Font(Aux.SubstituiCaracterEspecial("FISCAL DE CONSUMIDOR ELETRONICA", ""), myFonte);
                }
                else
                {
                    printer.Font(Aux.SubstituiCaracterEspecial("ESTE RECIBO DE PAGAMENTO NAO É VALIDO", ""), myFonte);
                    printer.Font(Aux.SubstituiCaracterEspecial("COMO DOCUMENTO FISCAL", ""), myFonte);
                }
                
                printer.BoldMode(ESC_POS_USB_NET.Enums.PrinterModeState.On);
                mySeparator('-', ESC_POS_USB_NET.Enums.Fonts.FontB);
                printer.AlignLeft();

                printer.CondensedMode(ESC_POS_USB_NET.Enums.PrinterModeState.Off);
                // The column header is rasterized at the configured point size rather than sent as
                // printer text.
                var font001 = new System.Drawing.Font("SimSum", (float)font_cab_tab_prod);     // 14
                printer.Image(DrawText(cab_tab_prod, font001, System.Drawing.Color.Black), true);      // "Cód.     Descrição     Qtd.      VlrUnit.   VlrTot"

                printer.CondensedMode(ESC_POS_USB_NET.Enums.PrinterModeState.Off);
                string TextoLinha = "";
                // AjustaLinha returns 84 characters for each item: code and description in the
                // first 42 columns, and quantity, unit, price and total right-aligned in the next
                // 42.
                foreach (ViewModel.classNFeProduto p in NFProduto)
                {
                    TextoLinha = AjustaLinha(p);
                    printer.Font(Aux.SubstituiCaracterEspecial(TextoLinha, ""), myFonte);
                }
                mySeparator('-', ESC_POS_USB_NET.Enums.Fonts.FontB);

                printer.CondensedMode(ESC_POS_USB_NET.Enums.PrinterModeState.Off);
                // The item total is summed from s_NFeProduto.ListProduto. The discount and the
                // amount due come from the header's tot_vdesc and tot_vnf.
                decimal Total = s_NFeProduto.ListProduto.Sum(y => y.valor_total);
                var font01 = new System.Drawing.Font("SimSum", (float)font_resumo_valores);     //13
                
                // Each label is padded to its own target length, from 55 to 58, and the four lines
                // are drawn together as one bitmap.
                string Texto = AjustaPara42Caracter("QTD. TOTAL DE ITENS", NFProduto.Count().ToString(), 56) + "\r\n" +
                    AjustaPara42Caracter("VALOR TOTAL", string.Format("{0:C2}", Total), 57) + "\r\n" + 
                    AjustaPara42Caracter("DESCONTO", string.Format("{0:C2}", TotalDesconto), 58) + "\r\n" + 
                    AjustaPara42Caracter("VALOR A PAGAR", string.Format("{0:C2}", vNF), 55);
                printer.Image(DrawText(Texto, font01, System.Drawing.Color.Black), true);     //Qtd. Total de Items, Valor Total, Desconto, Valor a Pagar

                printer.CondensedMode(ESC_POS_USB_NET.Enums.PrinterModeState.Off);
                var font002 = new System.Drawing.Font("SimSum", (float)font_forma_pag);      //13
                // The label starts as "VALOR PAGO" for a payment other than 05 or 98, or as "VALOR
                // A PAGAR" for 05. Either way, it becomes "VALOR PAGO/A PAGAR" once the other kind
                // appears. Example: 05 then 01 gives "VALOR A PAGAR", then "VALOR PAGO/" plus "A
                // PAGAR". Payments with 98 alone never change it.
                foreach (ViewModel.Pagamentos c in NFPagamentos)
                {
                    // Once both kinds have been seen, the label is final, so the scan stops.
                    if (txtValorPagar.Equals("VALOR PAGO/A PAGAR"))
                    {
                        break;
                    }

                    if (c.metodpag_nfe.Equals("05") && txtValorPagar.Contains("VALOR PAGO"))       //MetodoPag = aPrazo
                        txtValorPagar = txtValorPagar + "/A PAGAR";
                    else if (!c.metodpag_nfe.Equals("05") && !c.metodpag_nfe.Equals("98") &&       //MetodoPag != aPrazo - 05 E != Troco - 98
                        txtValorPagar.Contains("A PAGAR"))
                        txtValorPagar = "VALOR PAGO/" + txtValorPagar.Replace("VALOR ", "");
                    else if (!c.metodpag_nfe.Equals("05") && !c.metodpag_nfe.Equals("98"))
                        txtValorPagar = "VALOR PAGO";
                    else if (c.metodpag_nfe.Equals("05"))
                        txtValorPagar = "VALOR A PAGAR";
                }
                
                printer.NewLines(1);
                printer.CondensedMode(ESC_POS_USB_NET.Enums.PrinterModeState.Off);
                printer.BoldMode(ESC_POS_USB_NET.Enums.PrinterModeState.Off);
                printer.Font(Aux.SubstituiCaracterEspecial(AjustaPara42Caracter("FORMA DE PAGAMENTO", txtValorPagar, 42), ""), myFonte);

                printer.BoldMode(ESC_POS_USB_NET.Enums.PrinterModeState.On);
                Texto = "";
                // Lines whose description contains "TROCO" use the configured espacamento_troco
                // width. All other lines use 61.
                foreach (ViewModel.Pagamentos c in NFPagamentos)
                {
                    if (c.desc_metodo.ToUpper().Contains("TROCO"))
                        Texto = Texto + AjustaEspacamento(c.desc_metodo.ToUpper(), string.Format("{0:C2}", c.Valor), espacamento_troco) + "\r\n";
                    else
                        Texto = Texto + AjustaEspacamento(c.desc_metodo.ToUpper(), string.Format("{0:C2}", c.Valor), 61)  + "\r\n";       //61
                }
                printer.Image(DrawText(Texto, font002, System.Drawing.Color.Black), true);     //Forma de pagamento

                mySeparator('-', ESC_POS_USB_NET.Enums.Fonts.FontB);
                if (CupomOuRecibo.Equals("C"))
                {
                    printer.AlignCenter();

                    printer.CondensedMode(ESC_POS_USB_NET.Enums.PrinterModeState.Off);
                    printer.Font(Aux.SubstituiCaracterEspecial("Consulte pela chave de acesso em:", ""), myFonte);
                    // The scheme is stripped and '?' is added back, so the printed address ends
                    // just before the query string.
                    URL[0] = URL[0].Replace("https://", "");
                    printer.Font(Aux.SubstituiCaracterEspecial(URL[0] + "?", ""), myFonte);
                    printer.AlignLeft();

                    var font003 = new System.Drawing.Font("SimSum", (float)font_chave_nfe);     //10
                    // An empty key is not drawn, because DrawText would otherwise be handed empty
                    // text.
                    if (!string.IsNullOrEmpty(cab.chave_nfe))
                        printer.Image(DrawText(cab.chave_nfe, font003, System.Drawing.Color.Black), true);
                }

                printer.AlignCenter();

                printer.CondensedMode(ESC_POS_USB_NET.Enums.PrinterModeState.Off);
                // The consumer name is cut to 42 characters. It is omitted when it contains
                // "FRENTE DE CAIXA", and otherwise goes on its own line under the document.
                string DestRazaoSocial = (cab.dest_razao_social.Length > 42) ? cab.dest_razao_social.Substring(0, 42) : cab.dest_razao_social;
                printer.Font(Aux.SubstituiCaracterEspecial("Consumidor - CPF: " + cab.dest_cnpj_cpf +
                    (DestRazaoSocial.Contains("FRENTE DE CAIXA") ? "" : Environment.NewLine + DestRazaoSocial), ""), myFonte);

                if (CupomOuRecibo.Equals("C"))
                {
                    printer.NewLines(2);
                    printer.Font(Aux.SubstituiCaracterEspecial("NFCe " + cab.num_nfce + " Série " + cab.serie_nfce + " Emissão " + cab.data_emissao.ToString("dd/MM/yy HH:mm"), ""), myFonte);
                    printer.Font(Aux.SubstituiCaracterEspecial("Protocolo de Autorização:" + cab.nprot, ""), myFonte);
                    printer.Font(Aux.SubstituiCaracterEspecial("Data da Autorização:"+ cab.dhrecbto.ToString("dd/MM/yy HH:mm"), ""), myFonte);
                }
                
                printer.CondensedMode(ESC_POS_USB_NET.Enums.PrinterModeState.Off);
                if (CupomOuRecibo.Equals("C"))
                {
                    printer.NewLines(2);
                    // The QR code encodes the full qrValue, including the query part that is not
                    // printed as text.
                    printer.QrCode(qrValue, ESC_POS_USB_NET.Enums.QrCodeSize.Size2);
                    printer.NewLines(2);

                    string Tributos = "";
                    // Each row overwrites Tributos, so only the last row is printed. It is drawn
                    // with the same font as the value summary.
                    foreach (ViewModel.ClassListImpIBPT t in Trib.ListValorTributos) {
                        Tributos = "Trib. Aprox. " + string.Format("{0:C2}", t.ValorTributoNacional) + " Federal, " + string.Format("{0:C2}", t.ValorTributoEstadual) + " Estadual\r\nFonte: IBPT";
                    }

                    printer.AlignLeft();
                    if (!string.IsNullOrEmpty(Tributos))
                        printer.Image(DrawText(Tributos, font01, System.Drawing.Color.Black), true);
                }                
                
                mySeparator('-', ESC_POS_USB_NET.Enums.Fonts.FontB);

                printer.CondensedMode(ESC_POS_USB_NET.Enums.PrinterModeState.Off);
                printer.Font(Aux.SubstituiCaracterEspecial(custom_msg_cupom, ""), myFonte);
                printer.NewLines(3);
                printer.CondensedMode(ESC_POS_USB_NET.Enums.PrinterModeState.On);
            }

            // The cut and the send happen once, after every header row has been queued. A failure
            // at either step shows a message and is not rethrown.
            try
            {
                printer.FullPaperCut();
                printer.PrintDocument();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Não é possível imprimir na impressora que foi selecionada!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Prints the character 42 times as one line, which is the text width used throughout this
        /// receipt.
        /// </summary>
        public void mySeparator(char speratorChar = '-', ESC_POS_USB_NET.Enums.Fonts fonte = ESC_POS_USB_NET.Enums.Fonts.FontA)
        {
            printer.Font(new String(speratorChar, 42), fonte);
        }

        /// <summary>
        /// Spaces are added between the two texts until the combined length reaches colunas.
        /// Example: an 11-character label and an 8-character value with colunas 57 get 38 spaces.
        /// If the texts already reach colunas, they are joined with no space and nothing is cut.
        /// </summary>
        private string AjustaPara42Caracter(string Texto1, string Texto2, int colunas = 42)
        {
            String TextoFinal = "";
            String Espacamento = "";
            for (int i = 0; ((Texto1 + Espacamento + Texto2).Length) < colunas; i++)
                Espacamento = Espacamento + " ";
            TextoFinal = Texto1 + Espacamento + Texto2;
            return TextoFinal;
        }

        /// <summary>
        /// The target length is colunas plus a correction from n = 16. When the two texts total
        /// less than 16, the correction is (16 − length) − 2, otherwise it is 16 − length. Example:
        /// 10 characters with colunas 61 gives 6 − 2 = 4, so the target is 65. With 20 characters
        /// the correction is −4, so the target is 57.
        /// </summary>
        private string AjustaEspacamento(string Texto1, string Texto2, int colunas = 42)
        {
            string TextoFinal = "";
            string Espacamento = "";
            int n = 16;
            int Tamanho = (Texto1 + Texto2).Length;
            int resultado = n - Tamanho;
            if (resultado > 0)
                resultado = resultado - 2;

            for (int i = 0; ((Texto1 + Espacamento + Texto2).Length) < (colunas + resultado); i++)
            {
                Espacamento = Espacamento + " ";
            }

            TextoFinal = Texto1 + Espacamento + Texto2;
            return TextoFinal;
        }

        /// <summary>
        /// Builds two 42-column segments for one item. The first is code and description, cut or
        /// right-padded to 42. The second is quantity, unit, "X", unit price and total, left-padded
        /// to 42 so it sits right-aligned.
        /// </summary>
        private string AjustaLinha(ViewModel.classNFeProduto p)
        {
            String TextoFinal  = "";
            String TextoFinal2 = "";
            String Texto1 = p.codigo_prod;
            String Texto2 = p.descricao.Replace(" - ", "-");
            // Uses pt-BR: a quantity of 2 formats as "2,0000", which the padding below turns into
            // " 2,0000".
            String Texto3 = string.Format(cultura, "{0:N4}", p.qtd);
            String Texto4 = p.unid;
            String Texto5 = string.Format(cultura, "{0:N2}", p.val_unit);
            String Texto6 = string.Format(cultura, "{0:N2}", p.valor_total);
            String Espacamento = "";

            if (Texto1.Length < 4)
            {
                for (int i = 0; Texto1.Length < 4; i++)
                    Texto1 = " " + Texto1;
            }

            // The quantity is left-padded to 7 characters, the unit to 3, the unit price to 6 and
            // the total to 7. Longer values are kept whole.
            if (Texto3.Length < 7)
            {
                Espacamento = Texto3;
                for (int i = 0; Espacamento.Length < 7; i++)
                    Espacamento = " " + Espacamento;
                Texto3 = Espacamento;
            }

            if (Texto4.Length < 3)
            {
                Espacamento = Texto4;
                for (int i = 0; Espacamento.Length < 3; i++)
                    Espacamento = " " + Espacamento;
                Texto4 = Espacamento;
            }

            if (Texto5.Length < 6)
            {
                Espacamento = Texto5;
                for (int i = 0; Espacamento.Length < 6; i++)
                    Espacamento = " " + Espacamento;
                Texto5 = Espacamento;
            }

            if (Texto6.Length < 7)
            {
                Espacamento = Texto6;
                for (int i = 0; Espacamento.Length < 7; i++)
                    Espacamento = " " + Espacamento;
                Texto6 = Espacamento;
            }

            // The description has " - " collapsed to "-" so more of it fits in the 42 columns.
            TextoFinal = (p.codigo_prod + " " + Texto2);
            TextoFinal2 = (" "+ Texto3 + " " + Texto4 + " X "+ Texto5 + " " + Texto6);

            if (TextoFinal.Length > 42)
            {
                TextoFinal = TextoFinal.Substring(0, 42);
            }
            else
            {
                Espacamento = TextoFinal;
                for (int i = 0; Espacamento.Length < 42; i++)
                    Espacamento = Espacamento + " ";
                TextoFinal = Espacamento;
            }

            if (TextoFinal2.Length > 42)
            {
                TextoFinal2 = TextoFinal.Substring(0, 42);
            }
            else
            {
                // Left padding pushes the numbers against the right edge of the second 42-column
                // half.
                Espacamento = TextoFinal2;
                for (int i = 0; Espacamento.Length < 42; i++)
                    Espacamento = " " + Espacamento;
                TextoFinal2 = Espacamento;
            }

            return TextoFinal + TextoFinal2;
        }

        /// <summary>
        /// Returns a bitmap with a white background, sized to the measured text, with the text
        /// drawn at the top-left. The bitmap is not disposed here.
        /// </summary>
        private System.Drawing.Image DrawText(string text, Font font, System.Drawing.Color textColor)
        {
            //first, create a dummy bitmap just to get a graphics object
            System.Drawing.Image img = new Bitmap(1, 1);
            // A 1×1 bitmap is needed only to get a Graphics object for MeasureString, because the
            // final size is not known yet.
            Graphics drawing = Graphics.FromImage(img);

            //measure the string to see how big the image needs to be
            SizeF textSize = drawing.MeasureString(text, font);

            //free up the dummy image and old graphics object
            img.Dispose();
            drawing.Dispose();

            //create a new image of the right size
            img = new Bitmap((int)textSize.Width, (int)textSize.Height);

            // The measured width and height are truncated to whole pixels, so a fraction of a
            // pixel at the edges can be lost.
            drawing = Graphics.FromImage(img);

            //paint the background
            drawing.Clear(System.Drawing.Color.White);

            //create a brush for the text
            System.Drawing.Brush textBrush = new SolidBrush(textColor);

            drawing.DrawString(text, font, textBrush, 0, 0);

            drawing.Save();

            textBrush.Dispose();
            drawing.Dispose();

            return img;
        }
    }
}
