/*
 * Builds the JSON request body for CriaBoleto's API branch from Boleto2Net slips, the title row
 * and the bank account row. Each slip's cedente, sacado, amounts and dates are copied into an
 * ItauParamentros object. Fixed codes are written as given, money and percentages become
 * zero-padded digit strings, and dates become yyyy-MM-dd text. The object is serialized with
 * Newtonsoft defaults, and a null sacador_avalista entry is stripped before returning.
 */
using Boleto2Net;
using EvreVik.ViewModel;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using ViewModel;

namespace EvreVik.ApiBoletos.Itau
{
    public class ClassCriaJSonItau
    {
        classAuxiliarTelas Aux = new classAuxiliarTelas();
        /// <summary>
        /// One parameter object is reused and Json is overwritten on each pass, so only the last
        /// slip's JSON is returned. Any exception is passed on to the caller.
        /// </summary>
        public string CriaJsonItau(Boletos boletos, int Ambiente, classCadastroTitulo d, classBancoContaBoleto cc)
        {
            string Json = "";
            try
            {
                ItauParamentros Paramentros = new ItauParamentros();
                foreach (var item in boletos)
                {
                    // Ambiente is the value CriaBoleto resolved from the account and the system
                    // config.
                    Paramentros.tipo_ambiente = Ambiente;
                    Paramentros.tipo_registro = 1;
                    Paramentros.tipo_cobranca = 1;
                    Paramentros.tipo_produto = "00006";
                    Paramentros.subproduto = "00008";
                    // Beneficiary and debit use the same account. The account number is parsed as
                    // int and padded to 7 digits, e.g. 12345 becomes 0012345; non-numeric text
                    // throws FormatException.
                    Paramentros.beneficiario = new Beneficiario
                    {
                        agencia_beneficiario = item.Banco.Cedente.ContaBancaria.Agencia,
                        conta_beneficiario = Convert.ToInt32(item.Banco.Cedente.ContaBancaria.Conta).ToString("0000000"),
                        digito_verificador_conta_beneficiario = item.Banco.Cedente.ContaBancaria.DigitoConta,
                        cpf_cnpj_beneficiario = item.Banco.Cedente.CPFCNPJ
                    };

                    Paramentros.debito = new Debito
                    {
                        agencia_debito = item.Banco.Cedente.ContaBancaria.Agencia,
                        conta_debito = Convert.ToInt32(item.Banco.Cedente.ContaBancaria.Conta).ToString("0000000"),
                        digito_verificador_conta_debito = item.Banco.Cedente.ContaBancaria.DigitoConta
                    };

                    // The title id is sent as the company's identifier, matching
                    // NumeroControleParticipante in CriaBoleto.
                    Paramentros.identificador_titulo_empresa = d.id.ToString();
                    Paramentros.uso_banco = "";
                    Paramentros.titulo_aceite = cc.titulo_aceite;
                    // One email entry with an empty address is always sent.
                    List<Grupo_Email_Pagador> grupo_Email_Pagadors = new List<Grupo_Email_Pagador>();
                    Grupo_Email_Pagador grupo_Email_Pagador = new Grupo_Email_Pagador
                    {
                        email_pagador = ""
                    };
                    grupo_Email_Pagadors.Add(grupo_Email_Pagador);
                    // The payer name is cut to its first 30 characters.
                    Paramentros.pagador = new Pagador
                    {
                        cpf_cnpj_pagador = item.Sacado.CPFCNPJ,
                        nome_pagador = item.Sacado.Nome.Length>30 ? item.Sacado.Nome.Substring(0, 30): item.Sacado.Nome,
                        logradouro_pagador = item.Sacado.Endereco.LogradouroEndereco,
                        bairro_pagador = item.Sacado.Endereco.Bairro,
                        cidade_pagador = item.Sacado.Endereco.Cidade,
                        uf_pagador = item.Sacado.Endereco.UF,
                        cep_pagador = item.Sacado.Endereco.CEP,
                        grupo_email_pagador = grupo_Email_Pagadors.ToArray()
                    };
                    Paramentros.tipo_carteira_titulo = Aux.StringToInt(item.Carteira);
                    Paramentros.moeda = new Moeda()
                    {
                        codigo_moeda_cnab = "09",
                        quantidade_moeda = ""
                    };
                    // Nosso número, its check digit and the bar code are taken from the values
                    // Boleto2Net computed on the slip.
                    Paramentros.nosso_numero = item.NossoNumero;
                    Paramentros.digito_verificador_nosso_numero = item.NossoNumeroDV;
                    Paramentros.codigo_barras = item.CodigoBarra.CodigoDeBarras;
                    Paramentros.data_vencimento = item.DataVencimento.ToString("yyyy-MM-dd");
                    // N2 uses the current culture's separators, and stripping both commas and dots
                    // leaves cents either way. E.g. 1234.5 gives 123450, padded to
                    // 00000000000123450. The cents figure must fit in Int32, so up to
                    // 21,474,836.47.
                    Paramentros.valor_cobrado = Convert.ToInt32(item.ValorTitulo.ToString("N2").Replace(",", "").Replace(".", "")).ToString("00000000000000000");
                    // seu_numero takes the title's num_nfe.
                    Paramentros.seu_numero = d.num_nfe.ToString();
                    Paramentros.especie = "01";
                    Paramentros.data_emissao = item.DataEmissao.ToString("yyyy-MM-dd");
                    Paramentros.data_limite_pagamento = "";
                    Paramentros.tipo_pagamento = 3;
                    Paramentros.indicador_pagamento_parcial = false;
                    Paramentros.quantidade_pagamento_parcial = 0;
                    Paramentros.quantidade_parcelas = 0;
                    Paramentros.instrucao_cobranca_1 = cc.boleto_protestar ? "09" : "10";
                    // Protest days come from the slip. The date is due date plus days plus one,
                    // e.g. due on the 10th with 5 days gives the 16th; no date is sent when the
                    // protest code is Nenhum.
                    Paramentros.quantidade_dias_1 = cc.boleto_protestar ? item.DiasProtesto.ToString() : "";
                    Paramentros.data_instrucao_1 = item.CodigoProtesto == Boleto2Net.TipoCodigoProtesto.Nenhum ? "" : item.DataVencimento.AddDays(item.DiasProtesto + 1).ToString("yyyy-MM-dd");
                    Paramentros.instrucao_cobranca_2 = cc.boleto_negativar ? "66" : "67";
                    Paramentros.quantidade_dias_2 = cc.boleto_negativar? cc.boleto_dias_negativar.ToString() : "";
                    // This date is computed even when negativation is off, as due date plus
                    // boleto_dias_negativar.
                    Paramentros.data_instrucao_2 = item.DataVencimento.AddDays(cc.boleto_dias_negativar).ToString("yyyy-MM-dd");
                    Paramentros.instrucao_cobranca_3 = "";
                    Paramentros.quantidade_dias_3 = "";
                    Paramentros.data_instrucao_3 = "";
                    Paramentros.valor_abatimento = "";
                    // With daily interest above zero, the type is 2, the amount is 17-digit cents
                    // and the rate is formatted to 5 decimals as 12 digits, e.g. 3.3 becomes
                    // 3.30000, then 000000330000. Otherwise the type is 5 and the fields are
                    // empty.
                    Paramentros.juros = new Juros
                    {
                        data_juros = item.ValorJurosDia > 0 ? item.DataJuros.ToString("yyyy-MM-dd") : "",
                        tipo_juros = item.ValorJurosDia > 0 ? 2 : 5,
                        valor_juros = item.ValorJurosDia > 0 ? Convert.ToInt32(item.ValorJurosDia.ToString("N2").Replace(",", "").Replace(".", "")).ToString("00000000000000000") : "",
                        percentual_juros = item.ValorJurosDia > 0 ? Convert.ToInt32(item.PercentualJurosDia.ToString("N5").Replace(",","").Replace(".", "")).ToString("000000000000") : ""
                    };
                    // The fine mirrors interest: type 2 when a percentage is set and 3 otherwise,
                    // with the same digit formats.
                    Paramentros.multa = new Multa
                    {
                        data_multa = item.PercentualMulta > 0 ? item.DataMulta.ToString("yyyy-MM-dd") : "",
                        tipo_multa = item.PercentualMulta > 0 ? 2 : 3,
                        valor_multa = item.PercentualMulta > 0 ? Convert.ToInt32(item.ValorMulta.ToString("N2").Replace(",", "").Replace(".", "")).ToString("00000000000000000") : "",
                        percentual_multa = item.PercentualMulta > 0 ? Convert.ToInt32(item.PercentualMulta.ToString("N5").Replace(",", "").Replace(".", "")).ToString("000000000000") : ""
                    };
                    // A single blank discount entry with type 0 is always sent.
                    List<Grupo_Desconto> Grupo_Descontos = new List<Grupo_Desconto>();
                    Grupo_Desconto grupo_Desconto = new Grupo_Desconto
                    {
                        data_desconto = "",
                        tipo_desconto = 0,
                        valor_desconto = "",
                        percentual_desconto = ""
                    };
                    Grupo_Descontos.Add(grupo_Desconto);
                    Paramentros.grupo_desconto = Grupo_Descontos.ToArray();
                    Paramentros.recebimento_divergente = new Recebimento_Divergente()
                    {
                        tipo_autorizacao_recebimento = "3",
                        tipo_valor_percentual_recebimento = "",
                        valor_minimo_recebimento = "",
                        percentual_minimo_recebimento = "",
                        valor_maximo_recebimento = "",
                        percentual_maximo_recebimento = ""
                    };

                    // Each slip is serialized with default settings, so null properties appear as
                    // null.
                    Json = JSon(Paramentros);


                }
            }
            catch (Exception)
            {
                throw;
            }
            // Removes the key only in this exact form with a trailing comma; CriaBoleto later
            // turns any remaining null tokens into [].
            Json = Json.Replace("\"sacador_avalista\":null,", "");
            return Json;
        }

        public string JSon(ItauParamentros Paramentros)
        {
            return JsonConvert.SerializeObject(Paramentros);
        }
    }
}
