/*
 * Builds a Microsoft Reporting LocalReport for one document type, loading its rows through the
 * Selects query classes and binding them as named data sources and report parameters. CriaPDFOrdem
 * first reads the company's own record into MeusDados and then branches on Tipo. "OR" and "ORS"
 * build the rlOrcamento and rlOrcamentoServico reports, "OC" builds rlOrdemCompra, "NFeCarta"
 * builds rlDanfeEventosNFe, and "NFe" hands off to ClassCriaDanfeNFe. The finished report is
 * stored in the public viewer, DanfeNFe or DanfeCarta field rather than returned, so a caller
 * awaits the method and then reads the field that matches the Tipo it passed.
 */
using Microsoft.Reporting.WinForms;
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows;

namespace EvreVik
{
    public class PreparaPDF
    {
        /// <summary>
        /// Set from the razaosocial of the last row that the company query returns; it keeps its
        /// earlier value if that query returns no rows.
        /// </summary>
        public string MyRazaoSocial = "";
        /// <summary>
        /// These instance-level query objects are used by the "OC" branch; the other branches
        /// declare local objects with the same names.
        /// </summary>
        Selects.SelectCongGeraisLogo s_Gerais = new Selects.SelectCongGeraisLogo();
        Selects.SelectOrdemCompra s_ordem = new Selects.SelectOrdemCompra();
        Selects.SelectsClifor s_clifor = new Selects.SelectsClifor();
        Selects.SelectFone s_Fone = new Selects.SelectFone();
        Selects.SelectEmail s_Email = new Selects.SelectEmail();
        /// <summary>
        /// Receives a new LocalReport on every "OR", "ORS" or "OC" call, replacing the previous
        /// one.
        /// </summary>
        public LocalReport viewer;
        /// <summary>
        /// Assigned only by the "NFe" branch.
        /// </summary>
        public LocalReport DanfeNFe;
        /// <summary>
        /// Assigned only by the "NFeCarta" branch, once for each NFe header row.
        /// </summary>
        public LocalReport DanfeCarta;
        public Warning[] warnings;
        public string[] streamids;
        public string mimeType;
        public string encoding;
        public string filenameExtension;
        /// <summary>
        /// Because this is a field, a tipo_frete value that matches no case leaves the text from an
        /// earlier call in place, or "" on the first call.
        /// </summary>
        string modFrete = "";
        /// <summary>
        /// Every path returns 0, including the error path, so the report has to be read from the
        /// fields. StrConn is used for the company query and the "OC" branch, while "OR", "ORS" and
        /// "NFeCarta" read SharedVariables.apps.StrConn instead.
        /// </summary>
        public async Task<int> CriaPDFOrdem(string StrConn, int UtimoId, string Tipo)
        {
            Selects.SelectsClifor sClifor = new EvreVik.Selects.SelectsClifor();
            ObservableCollection<ViewModel.classListClifor> MeusDados = await sClifor.ListaClifor(StrConn, "M", "ID", "-1");

            foreach (var c in MeusDados)
            {
                MyRazaoSocial = c.razaosocial;
            }

            // Equals is case-sensitive and is called on Tipo itself, so a null Tipo throws. An
            // unrecognised value skips every branch and returns 0 without creating a report.
            if (Tipo.Equals("OR"))
            {
                Selects.SelectCongGeraisLogo s_Gerais = new Selects.SelectCongGeraisLogo();
                Selects.SelectOrcamentoPedido s_Pedido = new Selects.SelectOrcamentoPedido();
                Selects.SelectFone s_Fone = new Selects.SelectFone();
                Selects.SelectEmail s_Email = new Selects.SelectEmail();

                // The four queries run one after another, each awaited before the next starts.
                ObservableCollection<global::ViewModel.classConfigGeral_Logo> Logo = await s_Gerais.ListaGerais(SharedVariables.apps.StrConn);
                ObservableCollection<ViewModel.classOrcamentoPedido> Pedido = await s_Pedido.ListaOrcamentoPedidoID(SharedVariables.apps.StrConn, UtimoId);
                ObservableCollection<global::ViewModel.classFone> Fone = await s_Fone.ListaFone(SharedVariables.apps.StrConn, -1, -1);
                ObservableCollection<ViewModel.classPedidoProdCliente> Produtos = await s_Pedido.ListaPedidoProduto(SharedVariables.apps.StrConn, UtimoId, 0);

                // Every row runs through the switch, so with several rows the last row that has a
                // matching code decides modFrete.
                foreach (var c in Pedido)
                {
                    switch (c.tipo_frete)
                    {
                        case 0: modFrete = "0 - Por Conta do Emitente (CIF)"; break;
                        case 1: modFrete = "1 - Por Conta do Destinatário (FOB)"; break;
                        case 2: modFrete = "2 - Por Conta de Terceiros"; break;
                        case 3: modFrete = "3 - Transp. Próprio Remetente"; break;
                        case 4: modFrete = "4 - Transp. Próprio Destinatário"; break;
                        case 9: modFrete = "9 - Sem Frete"; break;
                    }
                }

                // Appends each product's obs_produto to every order row's ped_obs, separated by
                // CRLF. For example, an empty ped_obs and products with notes "A" and "B" give
                // "A\r\nB". The Pedido objects change in place before they are bound as
                // dsOrcamento.
                foreach (var p in Produtos)
                {
                    foreach (var c in Pedido)
                    {
                        if (String.IsNullOrEmpty(c.ped_obs))
                            c.ped_obs = p.obs_produto;
                        else
                            c.ped_obs = c.ped_obs + "\r\n" + p.obs_produto;
                    }
                }

                // Each data source name must match a dataset name defined in the .rdlc file, or
                // the report cannot resolve its fields.
                ReportDataSource dsLogo = new ReportDataSource("dsLogo", Logo);
                ReportDataSource dsOrcamento = new ReportDataSource("dsOrcamento", Pedido);
                ReportDataSource dsMeusDados = new ReportDataSource("dsMeusDados", MeusDados);
                ReportDataSource dsFone = new ReportDataSource("dsFone", Fone);
                ReportDataSource dsPedidoProduto = new ReportDataSource("dsPedidoProduto", Produtos);

                // Blob receives the logo of the last Logo row; PaddingLeft is then read from this
                // object and passed to the report.
                ImageModel img = new ImageModel();
                foreach (var c in Logo)
                {
                    img.Blob = c.logo;
                }

                viewer = new LocalReport();

                // The resource name is the assembly's namespace, folder and file name joined with
                // dots, so moving or renaming the .rdlc file means updating this string.
                viewer.ReportEmbeddedResource = "EvreVik.Relatorios.rlOrcamento.rdlc";

                // Each parameter name passed to SetParameters has to exist in the report
                // definition.
                viewer.SetParameters(new ReportParameter("PaddingLeft", img.PaddingLeft));

                // The decimal-place setting is passed as text because the parameter is built from
                // a string.
                viewer.SetParameters(new ReportParameter("CasaDecimal", SharedVariables.apps.CasasDecimal.ToString()));

                viewer.DataSources.Add(dsLogo);
                viewer.DataSources.Add(dsOrcamento);
                viewer.DataSources.Add(dsPedidoProduto);
                viewer.DataSources.Add(dsMeusDados);
                viewer.DataSources.Add(dsFone);


                viewer.SetParameters(new ReportParameter("modFrete", modFrete));
                viewer.SetParameters(new ReportParameter("transportador", SharedVariables.apps.transportador));

                return 0;
            }

            // Follows the same steps as "OR" with a different report, a shorter freight mapping,
            // and no merging of product notes into ped_obs.
            if (Tipo.Equals("ORS"))
            {
                Selects.SelectCongGeraisLogo s_Gerais = new Selects.SelectCongGeraisLogo();
                Selects.SelectOrcamentoPedido s_Pedido = new Selects.SelectOrcamentoPedido();
                Selects.SelectFone s_Fone = new Selects.SelectFone();
                Selects.SelectEmail s_Email = new Selects.SelectEmail();

                ObservableCollection<global::ViewModel.classConfigGeral_Logo> Logo = await s_Gerais.ListaGerais(SharedVariables.apps.StrConn);
                ObservableCollection<ViewModel.classOrcamentoPedido> Pedido = await s_Pedido.ListaOrcamentoPedidoID(SharedVariables.apps.StrConn, UtimoId);
                ObservableCollection<global::ViewModel.classFone> Fone = await s_Fone.ListaFone(SharedVariables.apps.StrConn, -1, -1);
                ObservableCollection<ViewModel.classPedidoProdCliente> Produtos = await s_Pedido.ListaPedidoProduto(SharedVariables.apps.StrConn, UtimoId, 0);

                foreach (var c in Pedido)
                {
                    switch (c.tipo_frete)
                    {
                        case 0: modFrete = "0 - Prestador do Serviço"; break;
                        case 1: modFrete = "1 - Tomador do Serviço"; break;
                        case 9: modFrete = "9 - Sem Frete"; break;
                    }
                }

                ReportDataSource dsLogo = new ReportDataSource("dsLogo", Logo);
                ReportDataSource dsOrcamento = new ReportDataSource("dsOrcamento", Pedido);
                ReportDataSource dsMeusDados = new ReportDataSource("dsMeusDados", MeusDados);
                ReportDataSource dsFone = new ReportDataSource("dsFone", Fone);
                ReportDataSource dsPedidoProduto = new ReportDataSource("dsPedidoProduto", Produtos);

                ImageModel img = new ImageModel();
                foreach (var c in Logo)
                {
                    img.Blob = c.logo;
                }

                viewer = new LocalReport();

                viewer.ReportEmbeddedResource = "EvreVik.Relatorios.rlOrcamentoServico.rdlc";

                viewer.SetParameters(new ReportParameter("PaddingLeft", img.PaddingLeft));

                viewer.SetParameters(new ReportParameter("CasaDecimal", SharedVariables.apps.CasasDecimal.ToString()));

                viewer.DataSources.Add(dsLogo);
                viewer.DataSources.Add(dsOrcamento);
                viewer.DataSources.Add(dsPedidoProduto);
                viewer.DataSources.Add(dsMeusDados);
                viewer.DataSources.Add(dsFone);


                viewer.SetParameters(new ReportParameter("modFrete", modFrete));
                viewer.SetParameters(new ReportParameter("transportador", SharedVariables.apps.transportador));

                return 0;
            }

            // Unlike the quote branches, this one uses the StrConn argument and the instance-level
            // query objects.
            if (Tipo.Equals("OC"))
            {
                ObservableCollection<global::ViewModel.classConfigGeral_Logo> Logo = await s_Gerais.ListaGerais(StrConn);
                ObservableCollection<ViewModel.classOrdemCompra> ordem = await s_ordem.ListaOrdemCompraID(StrConn, UtimoId);
                ObservableCollection<global::ViewModel.classFone> Fone = await s_Fone.ListaFone(StrConn, -1, -1);
                ObservableCollection<ViewModel.classOrdemProduto> OrdemProduto = await s_ordem.ListaOrdemProduto(StrConn, UtimoId);

                // The report is created before the loop because the loop below already sets a
                // parameter on it.
                viewer = new LocalReport();
                viewer.ReportEmbeddedResource = "EvreVik.Relatorios.rlOrdemCompra.rdlc";

                foreach (var c in ordem)
                {
                    switch (c.tipo_frete)
                    {
                        case 0: modFrete = "0 - Por Conta do Emitente (CIF)"; break;
                        case 1: modFrete = "1 - Por Conta do Destinatário (FOB)"; break;
                        case 2: modFrete = "2 - Por Conta de Terceiros"; break;
                        case 3: modFrete = "3 - Transp. Próprio Remetente"; break;
                        case 4: modFrete = "4 - Transp. Próprio Destinatário"; break;
                        case 9: modFrete = "9 - Sem Frete"; break;
                    }

                    // Pads the order id to six digits: 42 becomes "000042". With several rows, the
                    // last one's value stays set.
                    viewer.SetParameters(new ReportParameter("numOrdem", c.id_ordem.ToString("000000")));
                }

                ReportDataSource dsLogo = new ReportDataSource("dsLogo", Logo);
                ReportDataSource dsOrdemCompra = new ReportDataSource("dsOrdemCompra", ordem);
                ReportDataSource dsMeusDados = new ReportDataSource("dsMeusDados", MeusDados);
                ReportDataSource dsFone = new ReportDataSource("dsFone", Fone);
                ReportDataSource dsOrdemProduto = new ReportDataSource("dsOrdemProduto", OrdemProduto);

                ImageModel img = new ImageModel();
                foreach (var c in Logo)
                {
                    img.Blob = c.logo;
                }

                viewer.SetParameters(new ReportParameter("PaddingLeft", img.PaddingLeft));

                viewer.DataSources.Add(dsLogo);
                viewer.DataSources.Add(dsOrdemCompra);
                viewer.DataSources.Add(dsOrdemProduto);
                viewer.DataSources.Add(dsMeusDados);
                viewer.DataSources.Add(dsFone);

                viewer.SetParameters(new ReportParameter("modFrete", modFrete));
                viewer.SetParameters(new ReportParameter("transportador", SharedVariables.apps.transportador));
                // Runs the same loop over the same MeusDados as the start of the method, so
                // MyRazaoSocial ends with the same value.
                foreach (var c in MeusDados)
                {
                    MyRazaoSocial = c.razaosocial;
                }

                return 0;
            }

            if (Tipo.Equals("NFe"))
            {
                NFe.ClassCriaDanfeNFe Danfe = new NFe.ClassCriaDanfeNFe();
                // The second argument is passed as false; the call then falls through to the final
                // return 0.
                DanfeNFe = await Danfe.CriaDanfeNFe(UtimoId, false);
            }
            else if (Tipo.Equals("NFeCarta"))
            {
                global::ViewModel.classFoto auxLogo = new global::ViewModel.classFoto();
                EvreVik.Selects.SelectNfeCab s_NfeCab = new EvreVik.Selects.SelectNfeCab();
                EvreVik.Selects.SelectCongGeraisLogo s_Gerais = new EvreVik.Selects.SelectCongGeraisLogo();
                EvreVik.Selects.SelectAuxNFe sAuxNFe = new EvreVik.Selects.SelectAuxNFe();
                App app = Application.Current as App;
                try
                {
                    string RazaoSocial = "";
                    int id_destinatario = 0;
                    // ListaNFeCab fills s_NfeCab.ListNFeCab, which the loop below reads; the
                    // return value is not used.
                    await s_NfeCab.ListaNFeCab(SharedVariables.apps.StrConn, "ID", UtimoId.ToString());
                    string fmt = "000.##";
                    string modFrete = "";

                    // A new DanfeCarta is built for each header row, so when several rows come
                    // back the last row's report is kept.
                    foreach (var x in s_NfeCab.ListNFeCab)
                    {
                        id_destinatario = x.id_destinatario;

                        // The barcode is drawn in the LOGMARS symbology at 300 by 50 pixels, and
                        // only when the access key is not empty; otherwise rrr stays null.
                        BarcodeLib.Barcode Barcode = new BarcodeLib.Barcode(x.chave_nfe, BarcodeLib.TYPE.LOGMARS);
                        Image rrr = null;
                        if (!String.IsNullOrEmpty(x.chave_nfe))
                        {
                            rrr = Barcode.Encode(BarcodeLib.TYPE.LOGMARS, x.chave_nfe, 300, 50);
                        }
                        RazaoSocial = x.emi_xnome;
                        // The barcode image is stored as bytes in imgbarra so the report can
                        // display it from the bound header row.
                        x.imgbarra = ImageToByte(rrr);
                        string NovaChave = "";
                        // Splits the key into eleven 4-character groups separated by spaces, then
                        // trims the trailing space, giving "1234 5678 … 9012". Substring needs at
                        // least 44 characters for this to work.
                        if (x.chave_nfe.Length > 1)
                        {
                            for (int i = 0; i < 44; i = i + 4)
                            {
                                NovaChave = NovaChave + x.chave_nfe.Substring(i, 4) + " ";
                            }

                            x.chave_nfe = NovaChave.TrimEnd();
                        }

                        // Converting to UInt64 drops the formatting, and the pattern puts the CNPJ
                        // punctuation back, restoring leading zeros: "01234567000189" becomes
                        // 1234567000189 and then "01.234.567/0001-89".
                        x.emi_cnpj = Convert.ToUInt64(x.emi_cnpj).ToString(@"00\.000\.000\/0000-00");
                        try
                        {
                            // More than 11 characters is treated as a 14-digit CNPJ; otherwise the
                            // CPF pattern applies, so "12345678909" becomes "123.456.789-09". If
                            // the text is not a number, the catch leaves dest_cnpj_cpf as it was.
                            if (x.dest_cnpj_cpf.Length > 11)
                            {
                                x.dest_cnpj_cpf = Convert.ToUInt64(x.dest_cnpj_cpf).ToString(@"00\.000\.000\/0000-00");
                            }
                            else
                            {
                                x.dest_cnpj_cpf = Convert.ToUInt64(x.dest_cnpj_cpf).ToString(@"000\.000\.000\-00");
                            }

                        }
                        catch (Exception ex)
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


                        // The logo and the correction-letter events are queried once for each
                        // header row; the events are looked up by that row's id.
                        ObservableCollection<global::ViewModel.classConfigGeral_Logo> NFLogo = await s_Gerais.ListaGerais(SharedVariables.apps.StrConn);
                        ObservableCollection<ViewModel.classNFeCartaCorrecao> Eventos = await sAuxNFe.ListaCartaCorrecao(SharedVariables.apps.StrConn, x.id);

                        // Binds the whole ListNFeCab collection, including the rows whose key and
                        // documents were reformatted above.
                        ReportDataSource dsNFCab = new ReportDataSource("dsNFeCab", s_NfeCab.ListNFeCab);
                        ReportDataSource dsNFLogo = new ReportDataSource("dsLogo", NFLogo);
                        ReportDataSource dsEventos = new ReportDataSource("dsEventos", Eventos);

                        ImageModel img = new ImageModel();
                        foreach (var c in NFLogo)
                        {
                            img.Blob = c.logo;
                        }

                        DanfeCarta = new LocalReport();
                        DanfeCarta.DataSources.Add(dsNFCab);
                        DanfeCarta.DataSources.Add(dsNFLogo);
                        DanfeCarta.DataSources.Add(dsEventos);

                        DanfeCarta.ReportEmbeddedResource = "EvreVik.Relatorios.rlDanfeEventosNFe.rdlc";

                        var Condicao = "";
                        var TituloDoEventoGrande = "";
                        var TituloDoEventoPequeno = "";

                        // The titles and the legal condition text are fixed and are passed
                        // straight to the report as parameters.
                        TituloDoEventoGrande = "CARTA DE CORREÇÃO ELETRÔNICA";
                        TituloDoEventoPequeno = "CARTA DE CORREÇÃO DA";
                        Condicao = "§ 1º - A - Fica permitida a utilização de carta de correção, para regularização de erro ocorrido na emissão de documento fiscal, desde que o erro não esteja relacionado com:\r\nI - as variáveis que determinam o valor do imposto tais como: base de cálculo, alíquota, diferença de preço, quantidade, valor da operação ou da prestação;\r\nII - a correção de dados cadastrais que implique mudança do remetente ou do destinatário;";

                        DanfeCarta.SetParameters(new ReportParameter("TituloDoEventoGrande", TituloDoEventoGrande));
                        DanfeCarta.SetParameters(new ReportParameter("TituloDoEventoPequeno", TituloDoEventoPequeno));
                        DanfeCarta.SetParameters(new ReportParameter("PaddingLeft", img.PaddingLeft));
                        DanfeCarta.SetParameters(new ReportParameter("CondicaoDeUso", Condicao));
                        rrr = null;
                    }
                    return 0;
                }
                catch (Exception ex)
                {
                    // A missing printer driver is detected by searching the exception text for the
                    // InvalidPrinterException type name, and a specific message is shown; any
                    // other error shows the full exception text. Both paths return 0, the same
                    // value as success.
                    if (ex.ToString().Contains("System.Drawing.Printing.InvalidPrinterException"))
                        System.Windows.MessageBox.Show("Você não tem nenhum drive de impressora instalada! Não é possível gerar a Danfe sem um drive de impressora instaldo em seu computador...", "SSL - Info", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                    else
                        System.Windows.MessageBox.Show(ex.ToString(), "SSL - Info", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);

                    return 0;
                }
            }
            return 0;
        }

        /// <summary>
        /// Uses System.Drawing's ImageConverter to turn the image into an encoded byte array; here
        /// it produces the barcode bytes stored in imgbarra.
        /// </summary>
        public static byte[] ImageToByte(Image img)
        {
            ImageConverter converter = new ImageConverter();
            return (byte[])converter.ConvertTo(img, typeof(byte[]));
        }

    }
}
