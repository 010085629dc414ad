/*
 * Checks NF-e data in two separate ways: it validates an XML file against an XSD schema, and it
 * checks a note's header, products, transport volumes and payment titles against a set of business
 * rules. ValidarXml streams the XML through a validating reader and records any schema error in
 * the shared falhou flag. ValidaInfoXML loads products, volumes and duplicates through the Select
 * helpers held as fields, and applies each rule on its own. It returns every rule that fails as an
 * entry in an ObservableCollection, so one note can produce several errors.
 */
using EvreVik.Selects;
using System;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Schema;

namespace EvreVik.NFe
{
    public class ValidacaoXML
    {
        /// <summary>
        /// Result of the most recent ValidarXml call; both the reader loop and
        /// ValidationEventHandler write it, so it must be reset before each validation run.
        /// </summary>
        private bool falhou;

        /// <summary>
        /// Exposes the outcome of the last ValidarXml call to callers that do not use its return
        /// value.
        /// </summary>
        public bool Falhou
        {
            get { return falhou; }
        }

        /// <summary>
        /// Returns true when the file is well formed and matches the schema. Schema errors reach
        /// ValidationEventHandler and set falhou without stopping the read, so every error is
        /// printed. Malformed XML raises XmlException, which ends the read early.
        /// </summary>
        public bool ValidarXml(string xmlFilename, string schemaFilename)
        {
            var settings = new XmlReaderSettings();
            settings.ValidationType = ValidationType.Schema;

            var schemaSet = new XmlSchemaSet();
            settings.Schemas = schemaSet;
            // A null target namespace makes the schema set take the namespace declared inside the
            // XSD file itself.
            schemaSet.Add(null, schemaFilename);

            // Because a handler is attached, schema validation errors are reported as events
            // instead of being thrown as exceptions.
            settings.ValidationEventHandler += new ValidationEventHandler(ValidationEventHandler);

            var reader = XmlReader.Create(xmlFilename, settings);

            // Reset here so that a failure from an earlier call on the same instance does not
            // carry over.
            this.falhou = false;
            try
            {
                // The loop body is empty on purpose: reading every node is what drives validation,
                // and the results come only through the handler and the catch block.
                while (reader.Read())
                {

                }
            }
            catch (XmlException ex)
            {
                Console.WriteLine("Ocorreu um erro critico durante a validacao XML.");
                Console.WriteLine(ex.Message);
                this.falhou = true;
            }
            finally
            {
                // Closing in finally releases the file even when a malformed document stops the
                // read.
                reader.Close();
            }

            return !falhou;
        }

        /// <summary>
        /// Called once for each schema error or warning found while reading; any such event marks
        /// the run as failed.
        /// </summary>
        private void ValidationEventHandler(object sender, ValidationEventArgs args)
        {
            this.falhou = true;
            Console.WriteLine("Erros da validação : " + args.Message);
            Console.WriteLine();
        }

        /// <summary>
        /// These three helpers are reused on every ValidaInfoXML call; the method reads the lists
        /// they hold after each awaited load.
        /// </summary>
        Selects.SelectNFeProduto s_NFeProduto = new SelectNFeProduto();
        Selects.SelectFinanceiro s_Duplicata = new SelectFinanceiro();
        SelectNFeVolume sVolume = new SelectNFeVolume();

        /// <summary>
        /// Rules are checked in order (header, transport, products, payments), and none of them
        /// returns early, so the list holds every failure found. Each entry carries an icon path, a
        /// title, a detail text, the name of the field to fix, and an id. The id is 0 for
        /// note-level errors and the product id for product errors.
        /// </summary>
        public async Task<System.Collections.ObjectModel.ObservableCollection<EvreVik.ViewModel.classListaErroNFe>>
            ValidaInfoXML(string StrConn, EvreVik.ViewModel.classNFeCabecalho c)
        {
            // Counts the products visited in the loop, so a note with no products can be flagged
            // after it.
            int prodcont = 0;
            string DetalheErro = "";
            System.Collections.ObjectModel.ObservableCollection<EvreVik.ViewModel.classListaErroNFe> ListaErros = new System.Collections.ObjectModel.ObservableCollection<EvreVik.ViewModel.classListaErroNFe>();
            //Validando NFe Operação com cliente final
            if (c.tipo_nf.Equals("1") && !c.dest_uf.Equals(c.emi_uf) && c.ind_pres == 1 && c.ind_final == 1)
            {
                // Applies only when tipo_nf is "1", the destination state differs from the
                // issuer's state, and ind_pres and ind_final are both 1.
                DetalheErro = "Notas com cliente de outro estado e informado como Operação Presencial e como Cliente Final, entao deve se informar local da entrega da mercadoria em um local dentro do mesmo estado.";
                ListaErros.Add(new EvreVik.ViewModel.classListaErroNFe("/Icons;component/ImagensComum\\erro.png",
                    "Operação Com Cliente Final", DetalheErro, "end_entrega", 0));
            }

            if (c.ind_ie_dest == 9 && (c.cfop_nf == 5929 || c.cfop_nf == 6929))
            {
                // Only CFOPs 5929 and 6929 are checked here, and only when ind_ie_dest is 9.
                DetalheErro = "Não é possível emitir uma nota com Cupom Fiscal referenciados quando o Destinatário não é Contribuinte do ICMS";
                ListaErros.Add(new EvreVik.ViewModel.classListaErroNFe("/Icons;component/ImagensComum\\erro.png",
                    "Operação Com Não Contribuinte", DetalheErro, "ind_final", 0));
            }

            if ((c.cfop_nf == 5911 || c.cfop_nf == 6911) && c.id_representante > 0)
            {
                // Any id_representante above 0 counts as having a representative.
                DetalheErro = "Notas de Remessa Grátis não pode ter Representante!";
                ListaErros.Add(new EvreVik.ViewModel.classListaErroNFe("/Icons;component/ImagensComum\\erro.png",
                    "Comissão Representante", DetalheErro, "Representante", 0));
            }
            
            //Validando os campos obrigatórios
            if (c.ind_ie_dest == 9 && !(c.ind_final == 1))
            {
                // This points to the same field as the cupom fiscal rule, so both entries can
                // appear together for a note with ind_ie_dest 9.
                DetalheErro = "Operação com não Contribuinte deve indicar operação com consumidor final.";
                ListaErros.Add(new EvreVik.ViewModel.classListaErroNFe("/Icons;component/ImagensComum\\erro.png",
                    "Operação Com Não Contribuinte", DetalheErro, "ind_final", 0));
            }

            // Fires only when the state registration is an empty string, the document number is
            // longer than 14 characters, and ind_ie_dest is 1.
            if (c.dest_ie.Equals("") && c.dest_cnpj_cpf.Length > 14 && c.ind_ie_dest == 1)
            {
                DetalheErro = "O cliente " + c.dest_razao_social + "\r\nnão tem uma inscrição estadual cadastrada.";
                ListaErros.Add(new EvreVik.ViewModel.classListaErroNFe("/Icons;component/ImagensComum\\erro.png",
                    "Inscrição Estadual", DetalheErro, "", 0));
            }

            // Zero or a negative value means the type of IE was never chosen for the client.
            if (c.ind_ie_dest <= 0)
            {
                DetalheErro = "Este cliente não possui cadastrado do tipo de IE. Abra o Cadastro deste cliente na aba Dados Complementares informar no campo \"Contribuinte do ICMS o tipo de IE\"";
                ListaErros.Add(new EvreVik.ViewModel.classListaErroNFe("/Icons;component/ImagensComum\\erro.png", "Tipo de IE não informado", DetalheErro, "", 0));
            }

            if (c.nat_operacao.Trim().Equals(""))
            {
                // Trim makes a nature of operation made only of spaces count as missing.
                DetalheErro = "Informe a natureza da operação de que decorrer a saída ou a entrada, tais como: venda, compra, transferência, devolução, importação, consignação, remessa (para fins de demonstração, de industrialização, etc...)";
                ListaErros.Add(new EvreVik.ViewModel.classListaErroNFe("/Icons;component/ImagensComum\\erro.png",
                    "Natureza da Operação não Informada", DetalheErro, "nat_operacao", 0));
            }

            // The CNAE is required only once a municipal registration exists; with no IM, a CNAE
            // of 0 is accepted.
            if (!c.emi_im.Trim().Equals("") && c.emi_cnae == 0)
            {
                DetalheErro = "Entre no seu seu cadastro e informe o CNAE correspondente de sua empressa. Sempre que for informado a Inscrição Municipal deve ser informado o CNAE da Empressa!";
                ListaErros.Add(new EvreVik.ViewModel.classListaErroNFe("/Icons;component/ImagensComum\\erro.png", "CNAE não foi informado", DetalheErro, "emi_cnae", 0));

            }

            // Both fin_nfe "2" and "4" need a referenced key; the two checks differ only in the
            // message.
            if (c.fin_nfe.Equals("2") && c.ref_nfe.Trim().Equals(""))
            {
                DetalheErro = "Nota fiscal Complementar precisa ter a chave da nota fiscal referenciada informada.";
                ListaErros.Add(new EvreVik.ViewModel.classListaErroNFe("/Icons;component/ImagensComum\\erro.png", "Nota Fiscal Referenciada", DetalheErro, "ref_nfe", 0));
            }

            if (c.fin_nfe.Equals("4") && c.ref_nfe.Trim().Equals(""))
            {
                DetalheErro = "Notas de Devolução ou Retorno precisa ter a chave da nota fiscal referenciada informada.";
                ListaErros.Add(new EvreVik.ViewModel.classListaErroNFe("/Icons;component/ImagensComum\\erro.png", "Nota Fiscal Referenciada", DetalheErro, "ref_nfe", 0));
            }

            if (c.transp_modfrete == -1)
            {
                // -1 means no freight mode was chosen; it also passes the next check, so volumes
                // are queried as well.
                DetalheErro = "A modalidade do frete deve ser informada.";
                ListaErros.Add(new EvreVik.ViewModel.classListaErroNFe("/Icons;component/ImagensComum\\erro.png", "Modalidade do Frete", DetalheErro, "transp_modfrete", 0));
            }

            // For any freight mode other than 9 or 0, the volumes of this note are loaded, and a
            // null or empty list is reported.
            if (c.transp_modfrete != 9 && c.transp_modfrete != 0)
            {
                await sVolume.BuscaVolumes(StrConn, c.id);
                if (sVolume.ListNFeVolumes == null || sVolume.ListNFeVolumes.Count == 0)
                {
                    DetalheErro = "As informações do(s) Volume(s) transportado(s) deve ser informada.";
                    ListaErros.Add(new EvreVik.ViewModel.classListaErroNFe("/Icons;component/ImagensComum\\erro.png", "Transporte Embalagem", DetalheErro, "transp_especie", 0));
                }
            }

            //A partir de 04/10/2016 O SEFAZ passou obrigar que as NFes Modelo 55 tenham o telefone do cliente preenchido.
            if (string.IsNullOrEmpty(c.dest_fone) && c.modelo == 55)
            {
                // IsNullOrEmpty treats a missing phone and an empty one the same, and the rule
                // applies only to model 55.
                DetalheErro = "O cliente precisa ter um telefone cadastrado.";
                ListaErros.Add(new EvreVik.ViewModel.classListaErroNFe("/Icons;component/ImagensComum\\erro.png", "Telefone Cliente", DetalheErro, "fone", 0));
            }

            //Validando os campos de produtos
            await s_NFeProduto.ListaNFeProduto(StrConn, c.id.ToString(), "ID_NFE", 0, "", "");

            // Products are loaded by the note id just before this loop. Each product is checked
            // against every rule below, so a single item can add several entries.
            foreach (EvreVik.ViewModel.classNFeProduto item in s_NFeProduto.ListProduto)
            {
                if (item.icms_cst.Equals(""))
                {
                    DetalheErro = "O produto " + item.descricao + " não tem um CST ou CSOSN cadastrado.";
                    ListaErros.Add(new EvreVik.ViewModel.classListaErroNFe("/Icons;component/ImagensComum\\erro.png", "CST / CSOSN Faltante", DetalheErro, "icms_cst", item.id));
                }
                // An empty CST is reported above and matches none of these codes, so the CEST and
                // escala checks skip it.
                if (item.icms_cst.Equals("10") || item.icms_cst.Equals("30") || item.icms_cst.Equals("60") ||
                    item.icms_cst.Equals("70") || item.icms_cst.Equals("90") || item.icms_cst.Equals("201") ||
                    item.icms_cst.Equals("202") || item.icms_cst.Equals("203") || item.icms_cst.Equals("500") || item.icms_cst.Equals("900"))
                {
                    // CEST de preenchimento obrigatorio quando o CST do ICMS for => 10, 30, 60, 70, 90, 201, 202, 203, 500, 900
                    // art. 2º do Convênio ICMS 92/15
                    if ( item.cfop_nfe != 5949 && item.cfop_nfe != 5411 && item.cfop_nfe != 6411 && item.cfop_nfe != 1949 && !c.fin_nfe.Equals("4"))
                    {
                        // Skipped for CFOPs 5949, 5411, 6411 and 1949, and for return notes
                        // (fin_nfe "4"). The CEST must be exactly 7 characters long, so "1234567"
                        // passes while "123456" or "12345678" is flagged.
                        if (item.cest.Length != 7)
                        {
                            DetalheErro = "O Código Especificador da Substituição Tributária – CEST, deve possuir 7 caractéres!";
                            ListaErros.Add(new EvreVik.ViewModel.classListaErroNFe("/Icons;component/ImagensComum\\erro.png", "Código Especificador da Substituição Tributária", DetalheErro, "cest", item.id));
                        }

                        // art. 26 § 2º do Anexo do Convênio ICMS 142/2018
                        if (item.ind_escala.Equals(""))
                        {
                            // An empty indicator is reported first. Only when it is present is the
                            // manufacturer CNPJ checked.
                            DetalheErro = "O Indicador de Escala de fabricação relevante é de preencimento obrigatório.\r\n O produto " + item.descricao + " precisa ter o Indicador de Escala Fabricação Relevante preenchido.";
                            ListaErros.Add(new EvreVik.ViewModel.classListaErroNFe("/Icons;component/ImagensComum\\erro.png", "Indicador de Escala Relevante", DetalheErro, "ind_escala", item.id));
                        }
                        else if (item.ind_escala.Equals("N") && item.cnpj_fab.Equals(""))
                        {
                            // Only the value "N" requires a manufacturer CNPJ; any other non-empty
                            // indicator passes.
                            DetalheErro = "O CNPJ do Fabricante do Produto é obrigatório para escala de fabricação não relevante.\r\n O produto " + item.descricao + " Está marcado como Escala Farbicação Não Relevante porem não possui um CNPJ de fabricante Cadastrado.";
                            ListaErros.Add(new EvreVik.ViewModel.classListaErroNFe("/Icons;component/ImagensComum\\erro.png", "Indicador de Escala Relevante", DetalheErro, "cnpj_fab", item.id));
                        }
                    }
                }
                // A null or empty NCM gets the generic message. A shorter value such as "8471300"
                // (7 characters) gets the product-specific one. Any value of 8 or more characters
                // passes.
                if (string.IsNullOrEmpty(item.ncm))
                {
                    DetalheErro = "O Código NCM é de preenchimento obrigatório!";
                    ListaErros.Add(new EvreVik.ViewModel.classListaErroNFe("/Icons;component/ImagensComum\\erro.png", "Código NCM", DetalheErro, "ncm", item.id));
                }
                else if (item.ncm.Length < 8)
                {
                    DetalheErro = "O produto " + item.descricao + " precisa ter uma NCM válida com 8 digitos";
                    ListaErros.Add(new EvreVik.ViewModel.classListaErroNFe("/Icons;component/ImagensComum\\erro.png", "Código NCM", DetalheErro, "ncm", item.id));
                }

                // A zero unit price is accepted for fin_nfe "2" and "3" and rejected for every
                // other purpose.
                if (item.val_unit == 0 && !c.fin_nfe.Equals("2") && !c.fin_nfe.Equals("3"))
                {
                    DetalheErro = "O Produto " + item.codigo_prod + " - " + item.descricao + " tem valor Unitário igual a zero!";
                    ListaErros.Add(new EvreVik.ViewModel.classListaErroNFe("/Icons;component/ImagensComum\\erro.png", "Valor Unitario do Produto", DetalheErro, "val_unit", item.id));
                }

                // An enquadramento code is required only when the product has an IPI CST.
                if (string.IsNullOrEmpty(item.cenq) && !string.IsNullOrEmpty(item.ipi_cst))
                {
                    DetalheErro = "O Código de enquadramento do IPI deve ser informado";
                    ListaErros.Add(new EvreVik.ViewModel.classListaErroNFe("/Icons;component/ImagensComum\\erro.png", "Enquadramento IPI", DetalheErro, "cEnqIPI", item.id));
                }

                if (item.cfop_nfe == 0)
                {
                    // A CFOP of 0 means the product has none.
                    DetalheErro = "O Código de CFOP no produto: " + item.codigo_prod + " - " + item.descricao + " deve ser informado";
                    ListaErros.Add(new EvreVik.ViewModel.classListaErroNFe("/Icons;component/ImagensComum\\erro.png", "Código da CFOP", DetalheErro, "CFOP", item.id));
                }

                //Conforme o parágrafo 2º, item XII, da NT 2016.002, a responsabilidade do recolhimento do Icms Uf destino é:
                //Deve ser informado somente pelo remetente da mercadoria, para destinatários NÃO contribuintes
                if (c.id_dest == 2 && c.ind_final == 1 && c.ind_ie_dest == 9)
                {
                    // Runs only when id_dest is 2, ind_final is 1 and ind_ie_dest is 9. Each of
                    // the two rates is checked on its own, so a product missing both adds two
                    // entries.
                    if (item.picms_uf_dest == 0)
                    {
                        DetalheErro = "O Campo Alícota Interna UF Destino do produto: " + item.codigo_prod + " - " + item.descricao + " deve ser informado";
                        ListaErros.Add(new EvreVik.ViewModel.classListaErroNFe("/Icons;component/ImagensComum\\erro.png", "ICMS UF Destino", DetalheErro, "pICMSUFDest", item.id));
                    }
                    if (item.picms_inter == 0)
                    {
                        DetalheErro = "O Campo Alícota Interestadual das UFs do produto: " + item.codigo_prod + " - " + item.descricao + " deve ser informado";
                        ListaErros.Add(new EvreVik.ViewModel.classListaErroNFe("/Icons;component/ImagensComum\\erro.png", "ICMS UF Destino", DetalheErro, "pICMSInter", item.id));
                    }
                }
                prodcont++;
            }

            // Validando se tem produtos na NF-e.
            if (prodcont == 0)
            {
                // prodcont stays 0 only when the product list was empty, so a note with no items
                // gets this single entry.
                DetalheErro = "Você deve adicionar ao menos um produto na nota fiscal!";
                ListaErros.Add(new EvreVik.ViewModel.classListaErroNFe("/Icons;component/ImagensComum\\erro.png", "Produto não Informado", DetalheErro, "add_produto", 0));
            }

            // Loaded outside the CFOP filter because the duplicate-count check at the end needs
            // the list for every note.
            await s_Duplicata.Lista_DetPag(StrConn, c.id);

            //Só valida se as cfop for diferente de cliente de fora do estado, ou data frete, ou cobertura seguro....
            if (c.cfop_nf != 5124 && c.cfop_nf != 6124 && c.cfop_nf != 5916 && c.cfop_nf != 6916 && c.cfop_nf != 5125 && c.cfop_nf != 5925)
            {
                //Validando os campos de cobranças
                decimal valor = 0;
                // Sums vdup across all duplicates. This is skipped for CFOPs 5124, 6124, 5916,
                // 6916, 5125 and 5925.
                foreach (Selects.classDetPag x in s_Duplicata.List_detPag)
                {
                    valor = valor + x.vdup;
                }

                // Flags only a shortfall of at least 0.1. With cobr_vliq 100.00 and duplicates
                // summing 99.85, the gap is 0.15 and is reported. At 99.95 the gap is 0.05 and
                // passes. A sum above cobr_vliq gives a negative gap, which is never reported. A
                // sum of 0 is left to the next check.
                if ((c.cobr_vliq - valor) >= 0.1m && valor != 0 && c.fin_nfe != "1.6")
                {
                    DetalheErro = "O valor total de títulos diverge da soma total dos valores das duplicatas";
                    ListaErros.Add(new EvreVik.ViewModel.classListaErroNFe("/Icons;component/ImagensComum\\erro.png", "Títulos de Cobrança", DetalheErro, "titulos", c.id_destinatario));
                }
            }

            // Notes with fin_nfe "1.1", "2", "3" or "4" may have no duplicates; for any other
            // value, an empty list is reported.
            if (!c.fin_nfe.Equals("1.1") && !c.fin_nfe.Equals("2") && !c.fin_nfe.Equals("3") && !c.fin_nfe.Equals("4") && s_Duplicata.List_detPag.Count == 0)
            {
                DetalheErro = "Não foi gerado duplicatas para essa Nota Fiscal!";
                ListaErros.Add(new EvreVik.ViewModel.classListaErroNFe("/Icons;component/ImagensComum\\erro.png", "Cobranças", DetalheErro, "cobranca", 0));
            }
        
            // An empty collection means no rule failed.
            return ListaErros;
        }
    }

}
