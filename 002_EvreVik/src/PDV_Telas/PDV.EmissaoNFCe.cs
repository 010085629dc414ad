/*
 * Completes an NFC-e (fiscal model 65) sale on the PDV window. GeraArquivoXML fixes the number and
 * series, builds the access key with CalcChave, writes the header and renumbers the duplicates,
 * then saves the XML. dispatcherTimer_Tick checks the authorization return for the loaded header
 * and, on success, runs the post-sale steps: it renumbers duplicates, records IBPT tax values,
 * credits cashback, offers the email and prints the receipt and carnê. FinalizaNFCe runs the same
 * steps without checking the return and also moves stock and traceability. The methods share the
 * window fields id_nfe, nfce_num_seq, serie, tpamb, Chave, cuf, emi_cnpj, sNfeCab.ListNFeCab and
 * ListPg, so NovoNumeroNFCe must run before CalcChave.
 */
using Boleto2Net;
using EvreVik.Email;
using EvreVik.Enumeradores;
using EvreVik.NFe;
using EvreVik.Relatorios;
using EvreVik.Selects;
using EvreVik.sql_Insert;
using EvreVik.ViewModel;
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;


namespace EvreVik.PDV_Telas
{
    /// <summary>
    /// Lógica interna para PDV.xaml
    /// </summary>
    public partial class PDV : Window
    {
        /// <summary>
        /// Reloads the header for id_nfe and checks its return. On success it runs the post-sale
        /// steps, and on failure it lists the errors and takes a new number on rejection 539. With
        /// no header loaded, only TRANSMITINDO is cleared.
        /// </summary>
        private async void dispatcherTimer_Tick(object sender, EventArgs e)
        {

                /// Carrega dados NFe
                await sNfeCab.ListaNFeCab(StrCnn, "ID", id_nfe.ToString() );
                // The header query is filtered by ID, so this loop normally sees the single header
                // of id_nfe.
                foreach (var xItem in sNfeCab.ListNFeCab)
                {

                    // The timer goes on raising Tick while this handler awaits, so it is stopped
                    // first to keep a second tick from starting another check of the same note.
                    // Nothing shown here restarts it.
                    if (dispatcherTimer != null) dispatcherTimer.Stop();
                    // A true result is taken as authorization. The false branch below shows
                    // tx.Erros instead.
                    if (await tx.RetornoDaSefaz(SharedVariables.apps.CasasDecimal, SharedVariables.apps.id_user_pdv))
                    {
                        myErros.ItemsSource = null;
                        // Status and icon are set on the loaded row only, and no SQL in this
                        // handler writes them.
                        xItem.status = "T";
                        xItem.img = "/Icons;component/Imagens_16x16/nfe_16x16.png";

                        NomeFantasia.Text = NomeFantasia.Text.Replace(" - Orçamento", "");
                        ListVlrIBPT = new ObservableCollection<ClassListImpIBPT>();
                        string CNPJ = "11111111000111";
                        // The CNPJ sent to the IBPT lookup ends up as the emitter's CNPJ with its
                        // formatting stripped.
                        CNPJ = Aux.SemFormatacao(xItem.emi_cnpj);

                        //Atualiza Duplicata
                        await sDuplicata.ListaCadTitulo(SharedVariables.apps.StrConn, id_nfe, 0, 0, 0, serie, xItem.id_destinatario, "REC");
                        // Receivable ("REC") duplicates of this note take the final number. With
                        // nfce_num_seq 1520, ndup "77-2" becomes "1520-2" and num_nfe becomes
                        // "1520".
                        foreach (var item in sDuplicata.ListCadTitulo)
                        {
                            // ndup must contain a '-'. Without it NumDup[1] throws, and the
                            // remaining duplicates and all later steps are skipped.
                            string[] NumDup = item.ndup.Split('-');

                            // Quotes in the kept suffix are doubled so the value stays inside its
                            // SQL literal.
                            await Update.ExcSql(SharedVariables.apps.StrConn, "update nfe_duplicata set num_nfe='" + nfce_num_seq.ToString() + "', ndup ='" + nfce_num_seq.ToString()  + "-" + NumDup[1].Replace("'", "''") + "' where id='" + item.id.ToString() + "'");

                        }

                        //Alimentado IBPT
                        if (!string.IsNullOrEmpty(token_ibpt))
                        {
                            /// ---- Alimenta IBPT ONLINE ----
                            foreach (classNFeProduto c in s_NFeProduto.ListProduto.Where(x => x.id_tipo_servico == 0))
                            {
                                // Only non-service items (id_tipo_servico 0) are queried, one call
                                // per item. An empty barcode is sent as "SEM GTIN".
                                await apiIBPT.Get(xItem.id, token_ibpt, CNPJ, c.ncm, xItem.emi_uf, c.ipi_ex, c.codigo_prod, c.descricao, c.unid, c.valor_total, string.IsNullOrEmpty(c.cod_barra) ? "SEM GTIN" : c.cod_barra);

                            }
                        }
                        else
                        {
                            /// ---- Alimenta IBPT OFFLINE ----
                            BuscaIBPTLocal(xItem.id, xItem.tot_vnf);
                        }

                        

                        //Saldo Cashback Cliente
                        await SalvaValorCashback(xItem.dest_cnpj_cpf, xItem.tot_vnf);
                        
                        // The email step runs only when the email box has text, but the recipient
                        // passed on is the header's dest_email, not the box text.
                        if (!edtEmail.Text.Trim().Equals(""))
                        {
                            string EmailDestinatario = xItem.dest_email;

                            EmailEnvio envio_email = new EmailEnvio
                            {
                                Owner = this.Owner
                            };
                            await envio_email.PassaIdOrdem(xItem.id_destinatario, xItem.id, EmailDestinatario, "NFe");


                            // The dialog is modal, so the handler waits here until it closes. Its
                            // result changes nothing.
                            if (envio_email.ShowDialog() == true) { }
                        }

                        /// Impressão de Cupom Fiscal
                        classeImprimeDanfe Imp = new classeImprimeDanfe();
                    // 0 prints nothing and 1 always prints. 2 asks only when the total is at most
                    // vrl_minimo_opcao_cupom and prints without asking above it: with a threshold
                    // of 50, a 30 sale asks and an 80 sale prints directly. 3 always asks. Any
                    // other value prints nothing.
                    switch (opcao_impresao_cupom)
                    {
                        case 0:
                            break;
                        case 1: // Sempre
                            // Printing goes only to the printer whose id equals
                            // SharedVariables.apps.id_impressora after this call. If no printer in
                            // the list matches, no receipt is printed.
                            VerificaSeTemMaisDeUmaImpressora();
                            foreach (var c in sImpressora.ListImpressoras.Where(x => x.id == SharedVariables.apps.id_impressora))
                            {
                                Imp.CupomFiscal(id_nfe.ToString(), c.nome_impressora, c.tipo_papel, c.id);
                            }
                            break;
                        case 2: // Perguntar em PDF
                            if (xItem.tot_vnf <= vrl_minimo_opcao_cupom)
                            {
                                var result = MessageBox.Show("Deseja Imprimir o Cupom?", "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
                                if (result == MessageBoxResult.Yes)
                                {
                                    VerificaSeTemMaisDeUmaImpressora();
                                    foreach (var c in sImpressora.ListImpressoras.Where(x => x.id == SharedVariables.apps.id_impressora))
                                    {
                                        Imp.CupomFiscal(id_nfe.ToString(), c.nome_impressora, c.tipo_papel, c.id);
                                    }
                                }
                            }
                            else
                            {
                                VerificaSeTemMaisDeUmaImpressora();
                                foreach (var c in sImpressora.ListImpressoras.Where(x => x.id == SharedVariables.apps.id_impressora))
                                {
                                    Imp.CupomFiscal(id_nfe.ToString(), c.nome_impressora, c.tipo_papel, c.id);
                                }
                            }
                            break;
                        case 3: // Perguntar Sempre
                            if (MessageBox.Show("Deseja Imprimir o Cupom?", "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                            {
                                VerificaSeTemMaisDeUmaImpressora();
                                foreach (var c in sImpressora.ListImpressoras.Where(x => x.id == SharedVariables.apps.id_impressora))
                                {
                                    Imp.CupomFiscal(id_nfe.ToString(), c.nome_impressora, c.tipo_papel, c.id);
                                }
                            }
                            break;
                    }
                    

                    /// Impressão de Carne
                    if (ListPg.Where(x => x.metodpag_nfe.Equals("05")).Count() > 0)
                    {
                        // Unlike the receipt, the carnê calls printer selection only when no
                        // printer id is set yet (id 0).
                        if (SharedVariables.apps.id_impressora == 0) VerificaSeTemMaisDeUmaImpressora();

                        foreach (var c in sImpressora.ListImpressoras.Where(x => x.id == SharedVariables.apps.id_impressora))
                        {
                            // One carnê is printed per payment with method "05", all on this
                            // printer.
                            ImprimeCarneCrediario(c.nome_impressora, c.tipo_papel, c.id);
                        }
                    }

                    // Outside "caixa" mode the charge screen is hidden. In both modes the fields
                    // are then cleared for the next sale.
                    if (!pdv_modo.Equals("caixa")) TelaCobanca.Visibility = System.Windows.Visibility.Hidden;

                        LimpaCampos();
                    CarregaProgresBar.Visibility = System.Windows.Visibility.Hidden;
                }
                else
                {
                    /// Exibe na tela mensagem de Erro

                    myErros.ItemsSource = tx.Erros;
                    // The error list stays bound on screen so the operator can read the rejection
                    // reasons.
                    CarregaProgresBar.Visibility = System.Windows.Visibility.Hidden;
                    
                    /// Verifica se é Rejeicao: 539 - Rejeicao: Duplicidade de NF-e, com diferenca na Chave de Acesso
                    foreach (var c in tx.Erros)
                    {
                        // Rejection 539 is detected by substring. Each matching error draws a new
                        // number, so two matching entries would draw twice.
                        if (c.desc_erro.Contains("539 - Rejeicao"))
                        {
                            await NovoNumeroNFCe();

                            // The new number and series go to the loaded row and to nfe_cabecalho.
                            // The key is not rebuilt here, but GeraArquivoXML rebuilds it from
                            // these stored values when the key already exists.
                            xItem.num_nfce = nfce_num_seq;
                            xItem.serie_nfce = serie;

                            await Update.ExcSql(SharedVariables.apps.StrConn, "update nfe_cabecalho set num_nfce= '"+
                                nfce_num_seq.ToString() + "', serie_nfce='"+serie.ToString()+"' where id='"+xItem.id+"';");

                            
                        }
                    }
                }
            }

            // Cleared after every tick, whether the note was authorized, rejected or not found.
            TRANSMITINDO = false;
        }
        
        /// <summary>
        /// Sums the local IBPT rates over non-service items and saves them as one value entry for
        /// id_nfe. It is async void, so callers run on to cashback and printing without waiting.
        /// Exceptions are emailed and written to the console, not rethrown.
        /// </summary>
        private async void BuscaIBPTLocal(int id_nfe, decimal tot_vnf)
        {
            try
            {
                decimal vrlNacional = 0, vlrEstadual = 0, vlrMunicipal = 0;
                foreach (var p in s_NFeProduto.ListProduto.Where(x => x.id_tipo_servico == 0))
                {
                    // ListImpIBPT is reloaded for each item's NCM, so the inner loop sees only
                    // that NCM's rate rows.
                    await sIBPT.BuscaImpostoIBPT(SharedVariables.apps.StrConn, p.ncm);
                    foreach (var i in sIBPT.ListImpIBPT)
                    {
                        // Rates are percentages of each product's own total: valor_total 200 with a
                        // federal rate of 13.45 adds 26.90. Each rate row of each non-service
                        // product adds to the sums.
                        vrlNacional += (p.valor_total * i.nacionafederal / 100);
                        vlrEstadual += (p.valor_total * i.estadual / 100);
                        vlrMunicipal += (p.valor_total * i.municipal / 100);
                    }
                }
                // The shared list is replaced by a single entry holding the three sums before
                // SalvaValorImposto persists it for id_nfe.
                apiIBPT.ListValorIBPT = new ObservableCollection<ClassListImpIBPT>();
                apiIBPT.ListValorIBPT.Add(
                            new ClassListImpIBPT(
                                id_nfe,
                                vrlNacional,
                                vlrEstadual,
                                vlrMunicipal
                                )
                        );

                apiIBPT.SalvaValorImposto(id_nfe);
            }
            catch (Exception ex)
            {
                email.EnviaErro("PDV - BuscaIBPTLocal()", ex.ToString());
                Console.WriteLine(ex.ToString());

            }
        }
        /// <summary>
        /// Runs the post-sale steps for each loaded header without checking any authorization
        /// return, and adds the stock and traceability movements. It returns true in every case,
        /// including when no header is loaded and nothing runs.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> FinalizaNFCe()
        {
            foreach (var xItem in sNfeCab.ListNFeCab)
            {

                myErros.ItemsSource = null;
                xItem.status = "T";
                xItem.img = "/Icons;component/Imagens_16x16/nfe_16x16.png";

                NomeFantasia.Text = NomeFantasia.Text.Replace(" - Orçamento", "");
                ListVlrIBPT = new ObservableCollection<ClassListImpIBPT>();
                string CNPJ = "11111111000111";
                // For the two listed MAC_CLIENTE values the fixed CNPJ literal is sent to IBPT.
                // For any other value the emitter's unformatted CNPJ is sent.
                if (app.MAC_CLIENTE.Equals("FC1735FD") || app.MAC_CLIENTE.Equals("1097171E"))
                    CNPJ = "11111111000111";
                else
                    CNPJ = Aux.SemFormatacao(xItem.emi_cnpj);
                //Atualiza Duplicata
                await sDuplicata.ListaCadTitulo(SharedVariables.apps.StrConn, id_nfe, 0, 0, 0, serie, xItem.id_destinatario, "REC");
                foreach (var item in sDuplicata.ListCadTitulo)
                {
                    string[] NumDup = item.ndup.Split('-');

                    // Same renumbering as in dispatcherTimer_Tick, with the same need for a '-' in
                    // ndup.
                    await Update.ExcSql(SharedVariables.apps.StrConn, "update nfe_duplicata set num_nfe='" + nfce_num_seq.ToString() + "', ndup ='" + nfce_num_seq.ToString() + "-" + NumDup[1].Replace("'", "''") + "' where id='" + item.id.ToString() + "'");

                }

                //Alimentado IBPT
                if (!string.IsNullOrEmpty(token_ibpt))
                {
                    /// ---- Alimenta IBPT ONLINE ----
                    foreach (classNFeProduto c in s_NFeProduto.ListProduto.Where(x => x.id_tipo_servico == 0))
                    {
                        // The online lookup is awaited per item, so each item's call finishes
                        // before the next one starts.
                        await apiIBPT.Get(xItem.id, token_ibpt, CNPJ, c.ncm, xItem.emi_uf, c.ipi_ex, c.codigo_prod, c.descricao, c.unid, c.valor_total, string.IsNullOrEmpty(c.cod_barra) ? "SEM GTIN" : c.cod_barra);
                        
                    }
                }
                else
                {
                    /// ---- Alimenta IBPT OFFLINE ----
                    BuscaIBPTLocal(xItem.id, xItem.tot_vnf);

                }


                // For each non-service item, bar and restaurant shops also move the item's
                // composition stock. Every shop lowers traceability stock by the sold quantity.
                foreach (classNFeProduto c in s_NFeProduto.ListProduto.Where(x => x.id_tipo_servico == 0))
                {
                    // Verifica Posição de Estoque
                    if (TipoComercio == (int)ClassEnum.tipo_comercio.Bares_Restaurante_Lanchonete)
                        await MoveEstoqueComposicao(c.id_prod);
                    /// Lançando Rastreabilidade
                    await rast.BaixaProdRastro(SharedVariables.apps.StrConn, c.id_prod, c.qtd);
                }

                //Saldo Cashback Cliente
                await SalvaValorCashback(xItem.dest_cnpj_cpf, xItem.tot_vnf);
                

                // As in dispatcherTimer_Tick, the box text only switches the step on, and the
                // address comes from the header.
                if (!edtEmail.Text.Trim().Equals(""))
                {
                    string EmailDestinatario = xItem.dest_email;
                    EmailEnvio envio_email = new EmailEnvio
                    {
                        Owner = this.Owner
                    };
                    await envio_email.PassaIdOrdem(xItem.id_destinatario, xItem.id, EmailDestinatario, "NFe");


                    if (envio_email.ShowDialog() == true) { }
                }

                /// Impressão de Cupom Fiscal
                classeImprimeDanfe Imp = new classeImprimeDanfe();
                // Same print choices as in dispatcherTimer_Tick. Case 2 compares this header's
                // total with vrl_minimo_opcao_cupom.
                switch (opcao_impresao_cupom)
                {
                    case 0:
                        break;
                    case 1: // Sempre
                        VerificaSeTemMaisDeUmaImpressora();
                        foreach (var c in sImpressora.ListImpressoras.Where(x => x.id == SharedVariables.apps.id_impressora))
                        {
                            Imp.CupomFiscal(id_nfe.ToString(), c.nome_impressora, c.tipo_papel,c.id);
                        }
                        break;
                    case 2: // Perguntar em PDF
                        if (xItem.tot_vnf <= vrl_minimo_opcao_cupom)
                        {
                            var result = MessageBox.Show("Deseja Imprimir o Cupom?", "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
                            if (result == MessageBoxResult.Yes)
                            {
                                VerificaSeTemMaisDeUmaImpressora();
                                foreach (var c in sImpressora.ListImpressoras.Where(x => x.id == SharedVariables.apps.id_impressora))
                                {
                                    Imp.CupomFiscal(id_nfe.ToString(), c.nome_impressora, c.tipo_papel, c.id);
                                }
                            }
                        }
                        else
                        {
                            VerificaSeTemMaisDeUmaImpressora();
                            foreach (var c in sImpressora.ListImpressoras.Where(x => x.id == SharedVariables.apps.id_impressora))
                            {
                                Imp.CupomFiscal(id_nfe.ToString(), c.nome_impressora, c.tipo_papel, c.id);
                            }
                                
                        }
                        break;
                    case 3: // Perguntar Sempre
                        if (MessageBox.Show("Deseja Imprimir o Cupom?", "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                        {
                            VerificaSeTemMaisDeUmaImpressora();
                            foreach (var c in sImpressora.ListImpressoras.Where(x => x.id == SharedVariables.apps.id_impressora))
                            {
                                Imp.CupomFiscal(id_nfe.ToString(), c.nome_impressora, c.tipo_papel, c.id);
                            }
                                
                        }
                        break;
                }

                // Carnês print when any payment uses method "05".
                if (ListPg.Where(x => x.metodpag_nfe.Equals("05")).Count() > 0)
                {
                    if (SharedVariables.apps.id_impressora == 0) VerificaSeTemMaisDeUmaImpressora();
                    /// Impressão de Carne
                    foreach (var c in sImpressora.ListImpressoras.Where(x => x.id == SharedVariables.apps.id_impressora))
                    {
                        ImprimeCarneCrediario(c.nome_impressora, c.tipo_papel, c.id);
                    }
                }
                if (!pdv_modo.Equals("caixa")) TelaCobanca.Visibility = System.Windows.Visibility.Hidden;

                    LimpaCampos();
                // The progress bar is hidden per header, inside the loop.
                CarregaProgresBar.Visibility = System.Windows.Visibility.Hidden;
            }
            
            
            
            return true;
        }
        /// <summary>
        /// Creates one ClassImprimeCarnes per "05" payment and passes its id_dup, so each
        /// installment plan prints separately. With no such payment nothing prints.
        /// </summary>
        private void ImprimeCarneCrediario(string NomeImpressora, string TipoPapel, int id_impressora)
        {
            
            foreach(var c in ListPg.Where(x => x.metodpag_nfe.Equals("05")))
            {
                ClassImprimeCarnes d = new ClassImprimeCarnes();
                d.ImprimeCarneCrediario(id_nfe.ToString(), c.id_dup, NomeImpressora, TipoPapel, id_impressora);
            }
        }
        private bool ValidaInformacoes() {
            ValidacaoXML vxml = new ValidacaoXML();
            return true;
        }
        /// <summary>
        /// Fixes the number, key and dates of the header for id_nfe, writes them, and saves the
        /// XML. The "L" version and ModoLite return true at once and skip all of this. Returns
        /// false when no header loads, the key comes back empty, or id_nfe is 0. Only the first
        /// header is handled.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> GeraArquivoXML()
        {
            if (SharedVariables.apps.TipoVersao.Equals("L") || ModoLite) return true;

            await sNfeCab.ListaNFeCab(StrCnn, "ID", id_nfe.ToString());

            foreach (var c in sNfeCab.ListNFeCab)
            {

                if (ValidaInformacoes())
                {
                    
                    string UPDATE = "";
                    // The number and key are reset so that values from an earlier sale cannot
                    // carry over into this one.
                    nfce_num_seq = 0;
                    Chave = "";
                    cuf = c.cuf;
                    emi_cnpj = c.emi_cnpj;
                    // A new number is taken when there is no key yet, or when a homologation
                    // header (2) is sent while the window is in production (1). That row is then
                    // moved to production with status "D". Otherwise the stored number and series
                    // are reused, which keeps the note's number on a retry.
                    if (string.IsNullOrEmpty(c.chave_nfe) || ((c.tpamb == 2) && (tpamb == 1)))
                    {
                        if ((c.tpamb == 2) && (tpamb == 1))
                        {
                            c.tpamb = 1;
                            c.status = "D";
                        }

                        // cuf and emi_cnpj were set just above, and NovoNumeroNFCe sets serie and
                        // nfce_num_seq. CalcChave reads all four.
                        await NovoNumeroNFCe();

                        c.num_nfce = nfce_num_seq;
                    }
                    else
                    {
                        // serie also comes from the header, so CalcChave pads the same series the
                        // note was first given.
                        nfce_num_seq = c.num_nfce;
                        serie = c.serie_nfce;
                    }

                    Chave = CalcChave();

                    data_emissao = DateTime.Now;
                    data_saida = DateTime.Now;

                    c.data_emissao = data_emissao;
                    c.data_saida = data_saida;

                    /// Altera Duplicata
                    await sDuplicata.ListaCadTitulo(StrCnn, id_nfe, 0, 0, 0, c.serie, c.id_destinatario, "REC");
                    foreach (var item in sDuplicata.ListCadTitulo)
                    {
                        string[] NumDup = item.ndup.Split('-');

                        /// Ajuste duplicata
                        await Update.ExcSql(SharedVariables.apps.StrConn, "update nfe_duplicata set ndup ='" + nfce_num_seq.ToString() + "-" + NumDup[1].Replace("'", "''") + "' where id='" + item.id.ToString() + "'");

                    }

                    // An empty key means CalcChave found no 44-character result, so nothing is
                    // written.
                    if (String.IsNullOrEmpty(Chave))
                    {
                        return false;
                    }

                    if (id_nfe == 0) return false;

                    // c_dv takes the 44th character of the key, the check digit. Dates go as ISO
                    // literals with their time, read the same whatever the machine's date format.
                    UPDATE = @"update nfe_cabecalho set num_nfce='" + nfce_num_seq.ToString() + @"', serie_nfce ='" + serie.ToString() + @"', chave_nfe = '" + Chave + @"', c_dv = '" + Chave.Substring(43, 1) + @"', cobr_nfat ='" + nfce_num_seq.ToString() + @"', data_emissao =" 
                        + Aux.FormatToDataSQL(data_emissao) + @", data_saida =" + Aux.FormatToDataSQL(data_saida) + @", tpamb ='" + tpamb.ToString() + @"' where id ='" 
                        + id_nfe.ToString() + @"'";

                    // The header's number, series, key, check digit, dates and environment are
                    // saved before the XML is built from the database.
                    await Update.ExcSql(SharedVariables.apps.StrConn, UPDATE);


                    // The output folder is named after the recipient, with "/" turned into "-" so
                    // the name does not open a subfolder. "A/B Ltda" becomes "A-B Ltda\" under
                    // PathMeusDocumentos. The certificate path and password are passed for the XML
                    // step.
                    await c_XML.Salva_ArquivoXml_4_0(id_nfe, StrCnn, SharedVariables.apps.CaminhoCertificado, SharedVariables.apps.SenhaCertificado, PathMeusDocumentos + c.dest_razao_social.Replace("/", "-") + "\\", (int)classModeloDanfe.Modelo.DANFE_NFCe);
                    
                    // Returns after the first header, so any further headers in the list are never
                    // processed.
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Loads the model "65" sequence for production (tpamb 1) or homologation (tpamb 2). If
        /// several rows come back, the last one wins. With no rows, or any other tpamb, serie and
        /// nfce_num_seq keep their previous values. It always returns true.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> NovoNumeroNFCe()
        {

            if (tpamb == 1)
            {

                await s_NumerosNFE.SelectNumSeqNFe(StrCnn, "65");
                foreach (var itemNum in s_NumerosNFE.ListNumerosSeqNFe)
                {
                    nfce_num_seq = itemNum.nfce_num_seq;
                    serie = itemNum.serie;
                }
            }
            else if (tpamb == 2)
            {
                await s_NumerosNFE.SelectNumSeqNFeHomo(StrCnn, "65");
                foreach (var itemNum in s_NumerosNFE.ListNumerosSeqNFeHomo)
                {
                    nfce_num_seq = itemNum.nfce_num_seq;
                    // The homologation list names its series field serie_nfce, while the
                    // production list names it serie.
                    serie = itemNum.serie_nfce;
                }
            }
            return true;
        }
        /// <summary>
        /// Builds the access key from cuf, emi_cnpj, serie, nfce_num_seq and each header's emission
        /// month and cNF. CalculoOnze's result is accepted only when it is exactly 44 characters.
        /// </summary>
        private string CalcChave()
        {
            CriaXML x = new CriaXML();
            string Retorno = "", month = "", nNFCOM = serie.ToString(), TNfce = nfce_num_seq.ToString();
            foreach (var xCab in sNfeCab.ListNFeCab)
            {
                int y = 0;
                // The series is left-padded to 3 digits, so series 1 becomes "001".
                while (nNFCOM.Length < 3)
                {
                    nNFCOM = "0" + nNFCOM;
                    y++;
                }
                int w = 0;
                // The number is left-padded to 9 digits, so 1520 becomes "000001520".
                while (TNfce.Length < (9))
                {
                    TNfce = "0" + TNfce;
                    w++;
                }
                // The month is padded to two digits, so March gives "03" and October stays "10".
                if (xCab.data_emissao.Month.ToString().Length < 2)
                {
                    month = "0" + xCab.data_emissao.Month.ToString();
                }
                else
                {
                    month = xCab.data_emissao.Month.ToString();
                }
                
                // The standard key order is cUF, YYMM, CNPJ, model 65, series, number, emission
                // type (the literal 1) and cNF. For example a 2024 March emission contributes
                // "2403".
                Retorno = cuf.ToString() + xCab.data_emissao.Year.ToString().Substring(2, 2) + month + emi_cnpj + "65" + nNFCOM + TNfce + 1 + xCab.cnf;
                Retorno = x.CalculoOnze(Retorno);
                // Returns the first 44-character key. Otherwise the loop goes on, and with no
                // 44-character key (or no header loaded) the result is empty, which
                // GeraArquivoXML treats as failure.
                if (Retorno.Length == 44)
                {
                    return Retorno;
                }
            }
            return "";
        }

        /// <summary>
        /// Credits the customer with prc_prc_cashback percent of the sale total. A 150.00 sale at 2
        /// gives 3.00, formatted to 2 places by Aux.TruncarDStr. It runs only when a CPF/CNPJ is
        /// given and cashback is enabled, and otherwise returns false. The UPDATE changes only an
        /// existing clifor_cashback row for that document.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> SalvaValorCashback(string cnpj_cpf, decimal tot_vnf)
        {
            if (!string.IsNullOrEmpty(cnpj_cpf) && habilit_cashback)
                
                return await Update.ExcSql(SharedVariables.apps.StrConn, "update clifor_cashback set valor_cashback= valor_cashback + '" + Aux.TruncarDStr(tot_vnf * (prc_prc_cashback / 100), 2) + "' where cnpj_cpf='" + cnpj_cpf.Replace("'", "''") + "';");

            return false;
        }

        /// <summary>
        /// Subtracts the value of the first payment with method "19" from the customer's cashback
        /// and returns that result. Any later "19" payments are not subtracted. With no such
        /// payment it returns false, and a null document is matched as an empty string.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> DescontaCashbackUsado(string cnpj_cpf)
        {
            foreach(var c in ListPg)
            {
                if (c.metodpag_nfe.Equals("19"))
                {
                    return await Update.ExcSql(SharedVariables.apps.StrConn, "update clifor_cashback set valor_cashback= valor_cashback - '" + Aux.ReplaceVirgula(c.Valor.ToString()) + "' where cnpj_cpf='" + (cnpj_cpf ?? "").Replace("'", "''") + "';");

                }
            }

            return false;
        }


    }
}
