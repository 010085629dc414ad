/*
 * Generates boletos (bank payment slips) for one customer's receivable titles of one invoice,
 * using Boleto2Net to build the slips, remessa files and PDFs. Boleto first loads the system
 * config, the issuer (cedente) and the payer (sacado). It then walks each matching title and
 * builds a Boleto2Net.Boleto for every account row of that title's bank. Each slip is either sent
 * through the API classes (bank 341 only) or written as a CNAB remessa file plus PDF. A single
 * Boletos collection grows across titles, so each later remessa is built from every slip added so
 * far. The nosso número and remessa sequence counters are bumped with SQL text escaped by
 * EscapaSql, and each error path shows a MessageBox and returns false at once.
 */
using Boleto2Net;
using EvreVik.ApiBoletos.Itau;
using EvreVik.ApiBoletos.Itau.Retornos;
using EvreVik.NFSe;
using EvreVik.Selects;
using EvreVik.ViewModel;
using Newtonsoft.Json;
using SharedVariables;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using ViewModel;

namespace EvreVik.ApiBoletos
{
    public class CriaBoleto
    {
        ClassUpdate up = new ClassUpdate();
        App app = Application.Current as App;
        SelectNfeCab s_NfeCab = new SelectNfeCab();
        SelectNFSCab s_NfSeCab = new SelectNFSCab();
        SelectsClifor s_clifor = new SelectsClifor();
        classAuxiliarTelas Aux = new classAuxiliarTelas();
        SelectsClifor scliforAvulso = new SelectsClifor();
        SelectFinanceiro sMetodo = new SelectFinanceiro();
        SelectAuxDiversos AuxDiv = new SelectAuxDiversos();
        SelectFinanceiro s_Duplicata = new SelectFinanceiro();
        SelectBancoConta sBancoConta = new SelectBancoConta();
        SelectConfigGerais sConfig = new SelectConfigGerais();

        List<ItauParamentros> JsonItau = new List<ItauParamentros>();
        string cod_banco = "";

        /// <summary>
        /// Set per account row from tipo_ambiente, then lowered from 2 to 1 when any loaded config
        /// row has tpamb 2; the value 1 makes the protest and negativation messages carry the test
        /// suffix.
        /// </summary>
        int TipoAmbiente;

        /// <summary>
        /// Remessa file path. As an instance field it is set only while empty, so the first name
        /// chosen by this instance is reused for every later remessa write, across calls too.
        /// </summary>
        string NomeCompletoArq = "";

        /// <summary>
        /// Doubles single quotes so the value can sit inside a single-quoted SQL literal, e.g.
        /// O'Brien becomes O''Brien; null gives an empty string.
        /// </summary>
        static string EscapaSql(string valor)
        {
            return (valor ?? "").Replace("'", "''");
        }

        /// <summary>
        /// Passes the bank code straight to SelectFinanceiro.BoletoHomologado with the shared
        /// connection string and returns its answer.
        /// </summary>
        public async Task<bool> BoletoHomologado(string codigo_banco)
        {
            return await sMetodo.BoletoHomologado(apps.StrConn, codigo_banco);
        }
        /// <summary>
        /// Returns true once at least one slip was produced and nothing returned early. The first
        /// error returns false after a message, and files and counter updates already done stay in
        /// place.
        /// </summary>
        public async Task<bool> Boleto(int id_nf,int id_cliente, string TipoNF)
        {
            int NumRemessa = 0;
            string agencia_cod = "", cod_banco = "";
            // Must run before the title loop, since it fills sConfig.ListConfig, which the
            // environment checks read.
            await sConfig.BuscaConfigSitema(apps.StrConn);
            // Slashes in the CNPJ become dashes so it can be used as a folder name;
            // CreateDirectory also makes any missing parent folders.
            string Caminho = apps.PathMeusDocumentos + "\\ZALLENIX\\" + apps.myCNPJ.Replace("/", "-") + "\\Boletos";
            if (!Directory.Exists(Caminho))
                Directory.CreateDirectory(Caminho);

            string cedente_cpfCnpj = "";
            string cedente_nome = "";
            string cedente_endereco = "";
            string cedente_bairro = "";
            string cedente_cidade = "";
            string cedente_cep = "";
            string cedente_uf = "";
            string cedente_logradouro_numero = "";
            string cedente_logradouro_complemento = "";


            Boletos boletos = new Boletos();

            // NFe puts id_nf in the first id slot, NFSe in the second and any other TipoNF in the
            // fourth; the results land in s_Duplicata.ListCadTitulo.
            if (TipoNF.Equals("NFe"))
                await s_Duplicata.ListaCadTitulo(apps.StrConn, id_nf, 0,0,0,0,id_cliente,"REC");
            else
                if(TipoNF.Equals("NFSe"))
                    await s_Duplicata.ListaCadTitulo(apps.StrConn, 0, id_nf,0, 0,0, id_cliente, "REC");
                else
                    await s_Duplicata.ListaCadTitulo(apps.StrConn, 0, 0,0, id_nf,0, id_cliente, "REC");

            // Copies the issuer from the rows of this query. With several rows the last one wins;
            // with none, every cedente field stays empty.
            await s_clifor.ListaClifor(apps.StrConn, "M", "SEM_BUSCA", "");
            foreach (classListClifor c in s_clifor.ListClifor)
            {
                cedente_cpfCnpj = c.cnpj_cpf;
                cedente_nome = c.razaosocial;
                cedente_endereco = c.logradouro;
                // A neighbourhood longer than 15 characters is cut to 14 plus a dot, so a
                // 20-character name becomes 15 characters; exactly 15 is kept as is.
                cedente_bairro = c.bairro.Length >15 ? c.bairro.Substring(0, 14)+"." : c.bairro;
                cedente_cidade = c.cidade;
                cedente_cep = Aux.SemFormatacao(c.cep);
                cedente_uf = c.uf;
                cedente_logradouro_numero = c.numero;
                cedente_logradouro_complemento = c.complemento;
            }

            string sacado_cpfCnpj = "";
            string sacado_nome = "";
            string sacado_endereco = "";
            string sacado_bairro = "";
            string sacado_cidade = "";
            string sacado_cep = "";
            string sacado_uf = "";
            string sacado_logradouro_numero = "";
            string sacado_logradouro_complemento = "";

            // Reuses s_clifor and replaces its ListClifor, so the cedente copy above has to come
            // first.
            await s_clifor.ListaClifor(apps.StrConn, "TODOS", "ID", id_cliente.ToString());
            foreach(classListClifor c in s_clifor.ListClifor)
            {
                sacado_cpfCnpj = c.cnpj_cpf;
                sacado_nome = c.razaosocial;
                sacado_endereco = c.logradouro;
                sacado_bairro = c.bairro.Length > 15 ? c.bairro.Substring(0, 14)+"." : c.bairro;
                sacado_cidade = c.cidade;
                sacado_cep = Aux.SemFormatacao(c.cep);
                sacado_uf = c.uf;
                sacado_logradouro_numero = c.numero;
                sacado_logradouro_complemento = c.complemento;
            }
            bool GeroBoletos = false;
            // Only titles with payment method code 15 and type REC get slips. GeroBoletos records
            // whether any slip got through.
            foreach (classCadastroTitulo d in s_Duplicata.ListCadTitulo.Where(x =>x.metodpag_nfe.Equals("15") && x.tipo_titulo.Equals("REC")))
            {
                // Each title gets a subfolder named after its posting date in the current
                // culture's short date format, with slashes turned to dashes.
                Caminho = apps.PathMeusDocumentos + "\\ZALLENIX\\" + apps.myCNPJ.Replace("/", "-") + "\\Boletos\\" + d.data_lancamento.ToShortDateString().Replace("/", "-");
                if (!Directory.Exists(Caminho))
                    Directory.CreateDirectory(Caminho);

                await sBancoConta.ListaContaBanco(apps.StrConn, d.cod_banco);
                // A title whose bank has no account row stops the whole call, and titles not yet
                // processed are skipped.
                if (sBancoConta.ListContaBanco == null || (sBancoConta.ListContaBanco.Count() == 0))
                {
                    MessageBox.Show("Seus dados bancários ainda não foram cadastrados para esse banco! Cadastre e tente novamente!", "PRIRORA - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    return false;
                }
                // A new Banco is made for each title. The cedente below is attached to it, and the
                // slip is built from it.
                boletos.Banco = Banco.Instancia(Aux.StringToInt(d.cod_banco));
                foreach (classBancoContaBoleto cc in sBancoConta.ListContaBanco)
                {
                    cod_banco = cc.cod_banco;
                    // Bank 748 takes its remessa sequence from the account row. For 341,
                    // NumRemessa starts at 0 and gains 1 per slip further down.
                    switch (cod_banco)
                    {
                        case "341":
                            break;
                        case "748":
                            NumRemessa = cc.num_seq_arq_rem;
                            break;
                    }

                    // Carteira text may hold a variation after / or -. When both appear, - wins
                    // because it is checked last. E.g. 109/01 gives carteira 109 and variation 01;
                    // text with neither separator is used whole with an empty variation.
                    string CarcterSplit = "";
                    if (cc.cod_carteira.Contains("/"))
                        CarcterSplit = "/";

                    if (cc.cod_carteira.Contains("-"))
                        CarcterSplit = "-";

                    agencia_cod = cc.agencia_cod;
                    cod_banco = cc.cod_banco;

                    // OperacaoConta is filled only for bank 748; the other account fields come
                    // straight from the row.
                    boletos.Banco.Cedente = new Boleto2Net.Cedente()
                    {
                        CPFCNPJ = cedente_cpfCnpj,
                        Nome = cedente_nome,
                        Observacoes = string.Empty,
                        ContaBancaria = new ContaBancaria()
                        {
                            Agencia = cc.agencia_cod,
                            DigitoAgencia = cc.agencia_digito,
                            OperacaoConta = cc.cod_banco == "748" ? cc.OperacaoContaPosto : string.Empty,
                            Conta = cc.conta_num,
                            DigitoConta = cc.conta_digito,
                            CarteiraPadrao = string.IsNullOrEmpty(CarcterSplit) ? cc.cod_carteira : cc.cod_carteira.Split(char.Parse(CarcterSplit))[0],
                            VariacaoCarteiraPadrao = string.IsNullOrEmpty(CarcterSplit) ? "" : cc.cod_carteira.Split(char.Parse(CarcterSplit))[1],
                            TipoCarteiraPadrao = Boleto2Net.TipoCarteira.CarteiraCobrancaSimples,
                            TipoFormaCadastramento = Boleto2Net.TipoFormaCadastramento.ComRegistro,
                            TipoImpressaoBoleto = Boleto2Net.TipoImpressaoBoleto.Empresa,
                            TipoDocumento = Boleto2Net.TipoDocumento.Tradicional,
                        },
                        Codigo = cc.cod_cliente,
                        CodigoDV = cc.cod_cliente_dig,
                        CodigoTransmissao = string.Empty,
                        Endereco = new Endereco()
                        {
                            LogradouroEndereco = cedente_endereco,
                            LogradouroNumero = cedente_logradouro_numero,
                            LogradouroComplemento = cedente_logradouro_complemento,
                            Bairro = cedente_bairro,
                            Cidade = cedente_cidade,
                            UF = cedente_uf,
                            CEP = cedente_cep
                        }

                    };
                    
                    try
                    {
                        // Boleto2Net checks and formats the cedente here. A thrown message is
                        // shown and the call ends.
                        boletos.Banco.FormataCedente();
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message, "PRIRORA - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                        return false;
                    }

                    // Registration occurrence 01, with the title's duplicate number, the title id
                    // as control number and the account's current nosso número.
                    Boleto2Net.Boleto boleto = new Boleto2Net.Boleto(boletos.Banco)
                    {
                        Sacado = new Boleto2Net.Sacado()
                        {
                            CPFCNPJ = sacado_cpfCnpj,
                            Nome = sacado_nome,
                            Observacoes = string.Empty,
                            Endereco = new Boleto2Net.Endereco()
                            {
                                LogradouroEndereco = sacado_endereco,
                                LogradouroNumero = sacado_logradouro_numero,
                                LogradouroComplemento = sacado_logradouro_complemento,
                                Bairro = sacado_bairro,
                                Cidade = sacado_cidade,
                                UF = sacado_uf,
                                CEP = sacado_cep
                            }
                        },
                        CodigoOcorrencia="01",
                        DescricaoOcorrencia= "Remessa Registrar",
                        NumeroDocumento = d.ndup,
                        NumeroControleParticipante = d.id.ToString(),
                        NossoNumero = cc.nosso_numero.ToString()
                    };
                    // The stored nosso número is advanced right after use and before validation,
                    // so a later error still uses up that number.
                    await up.ExcSql(apps.StrConn, "update banco_contas set nosso_numero = nosso_numero+1 where cod_banco='" + EscapaSql(cc.cod_banco) + "' and agencia_cod ='" + EscapaSql(cc.agencia_cod) + "';");
                    boleto.DataEmissao = d.data_lancamento;
                    boleto.DataVencimento = d.dvenc;
                    // The slip value is the installment value plus the account's added fee.
                    boleto.ValorTitulo = d.vdup + cc.taxa_add;
                    boleto.Aceite = cc.titulo_aceite;

                    switch (cod_banco)
                    {
                        case "341":
                            boleto.EspecieDocumento = Boleto2Net.TipoEspecieDocumento.DM;
                            break;
                        case "748":
                            boleto.EspecieDocumento = Boleto2Net.TipoEspecieDocumento.DMI;
                            break;
                    }
                   
                    // The fine starts the day after the due date. E.g. value 200.00 at 2% gives
                    // ValorMulta 4.00, quoted in pt-BR currency in the cashier message.
                    if (cc.boleto_perc_multa > 0)
                    {
                        boleto.DataMulta = d.dvenc.AddDays(1);
                        boleto.PercentualMulta = Aux.ConverterParaDecimal(cc.boleto_perc_multa.ToString());
                        boleto.ValorMulta = boleto.ValorTitulo * boleto.PercentualMulta / 100;
                        boleto.MensagemInstrucoesCaixa = "Cobrar Multa de " + string.Format(CultureInfo.GetCultureInfo("pt-BR"), "{0:C2}",boleto.ValorMulta) + " após o vencimento.";
                    }

                    string msgProtesto = "";
                    string msgNegativar = "";
                    // The protest and negativation messages are built only inside this block, so
                    // without daily interest msgProtesto and msgNegativar stay empty.
                    if (cc.boleto_perc_juros_dia > 0)
                    {
                        decimal prcJuros = Aux.ConverterParaDecimal(cc.boleto_perc_juros_dia.ToString());
                        decimal vlrJuros;

                        // Multiplies the rate by 10 until the daily amount reaches one cent. E.g.
                        // value 0.50 at 0.033% gives 0.000165, then 0.33% gives 0.00165, then 3.3%
                        // gives 0.0165, and the loop stops with rate 3.3.
                        do
                        {
                            vlrJuros = boleto.ValorTitulo * prcJuros / 100;

                            if (vlrJuros < 0.01M)
                                prcJuros = prcJuros * 10;

                        } while (vlrJuros < 0.01M);
                        boleto.DataJuros = d.dvenc.AddDays(1);
                        boleto.PercentualJurosDia = prcJuros;
                        // Recomputed from the final rate and raised to at least 0.01.
                        boleto.ValorJurosDia = boleto.ValorTitulo * boleto.PercentualJurosDia / 100;

                        if (boleto.ValorJurosDia < 0.01M)
                            boleto.ValorJurosDia = 0.01M;

                        string instrucao = "Cobrar juros de " + string.Format(CultureInfo.GetCultureInfo("pt-BR"), "{0:C2}", boleto.ValorJurosDia) + " por dia de atraso";

                        // Appended after any fine text with a <br> separator.
                        if (string.IsNullOrEmpty(boleto.MensagemInstrucoesCaixa))
                            boleto.MensagemInstrucoesCaixa = instrucao;
                        else
                            boleto.MensagemInstrucoesCaixa += "<br>" + instrucao;

                        TipoAmbiente = cc.tipo_ambiente;

                        foreach (global::ViewModel.classConfigSistema c in sConfig.ListConfig)
                        {
                            if (TipoAmbiente == 2 && c.tpamb == 2)
                            {
                                TipoAmbiente = 1;
                            }
                        }

                        // The test suffix is added only when TipoAmbiente is 1.
                        msgProtesto = !cc.boleto_protestar ? string.Empty : string.Format("TÍTULO SUJEITO A PROTESTO {0} DIAS APÓS VENCIMENTO", cc.boleto_dias_protesto)+(TipoAmbiente == 1?" - (BOLETO PARA TESTE)":"");
                        if (!string.IsNullOrEmpty(msgProtesto))
                        {
                            boleto.MensagemInstrucoesCaixa += "<br><br>" + msgProtesto;
                        }

                        msgNegativar = !cc.boleto_negativar ? string.Empty : string.Format("SUJEITO A NEGATIVAÇÃO {0} DIAS APÓS O VENCIMENTO", cc.boleto_dias_negativar)+ (TipoAmbiente == 1 ? " - (BOLETO PARA TESTE)" : "");
                        if (!string.IsNullOrEmpty(msgNegativar))
                        {
                            boleto.MensagemInstrucoesCaixa += "<br><br>" + msgNegativar;
                        }

                    }
                    // Instruction codes and complements follow the protest and negativation flags.
                    // The protest code is Nenhum when not protesting or when zero days are set.
                    boleto.CodigoInstrucao1 = cc.boleto_protestar ? "09": "10";
                    boleto.ComplementoInstrucao1 = msgProtesto;
                    boleto.CodigoInstrucao2 = cc.boleto_negativar ? "66" : "67";
                    boleto.ComplementoInstrucao2 = msgNegativar;
                    boleto.CodigoProtesto= !cc.boleto_protestar || cc.boleto_dias_protesto == 0 ? TipoCodigoProtesto.Nenhum : TipoCodigoProtesto.ProtestarDiasCorridos;
                     boleto.DiasProtesto = cc.boleto_dias_protesto;
                    boleto.CodigoBaixaDevolucao = TipoCodigoBaixaDevolucao.NaoBaixarNaoDevolver;
                    boleto.DiasBaixaDevolucao = 0;

                    string retonoItau = "";

                    try
                    {
                        // ValidarDados runs before Add, so a slip that fails validation never
                        // joins the collection; the catch below shows the message.
                        boleto.ValidarDados();
                        boletos.Add(boleto);
                       
                        // & becomes E and / becomes - so the payer name fits in a file name, e.g.
                        // A&B/C gives AEB-C.
                        string NomeDoSacado = sacado_nome.Replace("&", "E").Replace("/", "-");

                        // API sending is accepted only for bank 341. Any other bank with usar_api
                        // set ends the call.
                        if (cc.usar_api)
                        {
                            if (cc.cod_banco.Equals("341"))
                            {
                                ItauEnvio itauEnv = new ItauEnvio();
                                ClassCriaJSonItau cJson = new ClassCriaJSonItau();
                                // The token is fetched with the account's client id and secret. If
                                // it does not deserialize to an object, nothing is sent and
                                // retonoItau stays empty.
                                string token = await itauEnv.BuscaToken(cc.api_id_cliente, cc.api_segredo);
                                class_ret_token root = JsonConvert.DeserializeObject<class_ret_token>(token);

                                // Same environment rule as above, repeated because this path can
                                // run without daily interest.
                                TipoAmbiente = cc.tipo_ambiente;

                                foreach (global::ViewModel.classConfigSistema c in sConfig.ListConfig)
                                {
                                    if (TipoAmbiente == 2 && c.tpamb == 2)
                                    {
                                        TipoAmbiente = 1;
                                    }
                                }
                                string Json = cJson.CriaJsonItau(boletos,TipoAmbiente,d, cc);


                                if (root != null)
                                {
                                    // Every literal null text in the JSON becomes [], including
                                    // null inside string values.
                                    Json = Json.Replace("null", "[]");
                                    retonoItau = await itauEnv.EnviaJson(Json, cc.api_chave, root.access_token, Aux.SemFormatacao(apps.myCNPJ));
                                }

                                List<ClassRetornoErro> ListErro = new List<ClassRetornoErro>();
                                List<ClassRetornoOK> ListStatusOK = new List<ClassRetornoOK>();

                                // The reply is first read as an error object. A non-null codigo
                                // means rejection; a null codigo is handled as success.
                                ClassRetornoErro erro = JsonConvert.DeserializeObject<ClassRetornoErro>(retonoItau);
                                ListErro.Add(erro);

                                string msgErro = "";
                                foreach (ClassRetornoErro c in ListErro)
                                {
                                    if (c.codigo!=null)
                                    {
                                        // An empty codigo ends the call with false and shows no
                                        // message.
                                        if (string.IsNullOrEmpty(c.codigo))
                                        {
                                            return false;
                                        }
                                        else
                                        if (c.codigo.Equals("validation_error"))
                                        {
                                            // For validation_error, only the first entry of campos
                                            // is reported.
                                            msgErro += c.codigo+ c.campos[0].campo+" - "+ c.campos[0].valor+" - "+c.campos[0].mensagem+";\r\n";
                                        }
                                        else
                                        {
                                            msgErro += c.codigo + ";\r\n";
                                        }
                                    }
                                    else
                                    {
                                        // The success path reads the same reply again as
                                        // ClassRetornoOK. A PDF is written only when it has a
                                        // beneficiario.
                                        ClassRetornoOK OK = JsonConvert.DeserializeObject<ClassRetornoOK>(retonoItau);
                                        ListStatusOK.Add(OK);
                                        foreach (ClassRetornoOK o in ListStatusOK)
                                        {
                                            if (o.beneficiario != null)
                                            {
                                                // Spaces are removed from the formatted cedente code
                                                // before the PDF is built.
                                                boleto.Banco.Cedente.CodigoFormatado = boleto.Banco.Cedente.CodigoFormatado.Replace(" ", "");
                                                BoletoBancario boletoBancario = new BoletoBancario
                                                {
                                                    Boleto = boleto
                                                };

                                                boletoBancario.MostrarEnderecoCedente = true;

                                                var pdf = boletoBancario.MontaBytesPDF();
                                                string pathPDF = Caminho + "\\" + d.ndup + " - " + NomeDoSacado + ".pdf";
                                                File.WriteAllBytes(pathPDF, pdf);

                                                GeroBoletos = true;
                                            }
                                        }
                                    }
                                }
                                // The collected rejection text is shown and the call returns
                                // false.
                                if (!string.IsNullOrEmpty(msgErro))
                                {
                                    MessageBox.Show(msgErro, "PRIRORA - Erro ao validar o Boleto", MessageBoxButton.OK, MessageBoxImage.Information);
                                    return false;
                                }
                            }
                            else
                            {
                                MessageBox.Show("Envio por API disponível apenas para o banco 341!", "PRIRORA - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                                return false;
                            }
                        }
                        // Bank 341 advances the remessa number once per slip, so the first remessa
                        // of a call uses 1.
                        switch (cod_banco)
                        {
                            case "341":
                                NumRemessa++;
                                break;
                            case "748":
                                break;
                        }

                        // Builds the remessa as CNAB240 when cnab is 240 and CNAB400 otherwise,
                        // from every slip in boletos, not just this one.
                        if (!cc.usar_api)
                        {
                            MemoryStream stream = new MemoryStream();
                            ArquivoRemessa remessa = new ArquivoRemessa(boletos.Banco, cc.cnab==240? Boleto2Net.TipoArquivo.CNAB240 : Boleto2Net.TipoArquivo.CNAB400, NumRemessa);
                            remessa.GerarArquivoRemessa(boletos, stream);
                            // The path is Boleto2Net's file name placed in the current title's
                            // folder.
                            if (string.IsNullOrEmpty(NomeCompletoArq))
                                NomeCompletoArq = Caminho + "\\" + remessa.NomeArquivo;

                            switch (cod_banco)
                            {
                                case "341":
                                    break;
                                case "748":
                                    // Bank 748 swaps the upper-case extension for .CRM, e.g. X.REM
                                    // becomes X.CRM. Replace is case-sensitive, so a lower-case
                                    // extension is left unchanged.
                                    string ext = Path.GetExtension(NomeCompletoArq);
                                    NomeCompletoArq = NomeCompletoArq.Replace(ext.ToUpper(), ".CRM");
                                    break;
                            }

                            // Overwrites the remessa file with the full content generated above.
                            File.WriteAllBytes(NomeCompletoArq, stream.ToArray());

                            // Renders every slip collected so far to a PDF, using a path built
                            // from the current title and payer only.
                            foreach (var item in boletos)
                            {
                                BoletoBancario boletoBancario = new BoletoBancario
                                {
                                    Boleto = item
                                };

                                var pdf = boletoBancario.MontaBytesPDF();
                                string pathPDF = Caminho + "\\" + d.ndup + " - " + NomeDoSacado + ".pdf";
                                File.WriteAllBytes(pathPDF, pdf);
                            }
                        }
                        // Reached after either path once no earlier return fired.
                        GeroBoletos = true;
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message, "PRIRORA - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                        return false;
                    }
                }
            }

            // Runs once after all titles. It bumps the remessa sequence only for the bank and
            // agency of the last account row handled.
            await up.ExcSql(apps.StrConn, "update banco_contas set num_seq_arq_rem = num_seq_arq_rem+1 where cod_banco='" + EscapaSql(cod_banco) + "' and agencia_cod ='" + EscapaSql(agencia_cod) + "';");

            return GeroBoletos;
        }
    }
}
