using System;
using Boleto2Net;
using EvreVik.ApiBoletos.Itau;
using EvreVik.ViewModel;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EvreVik.Tests.Outros
{
    /// <summary>
    /// The slip registration body CriaBoleto sends to the bank for cod_banco 341 (API mode),
    /// built by ClassCriaJSonItau.CriaJsonItau from the slip, the title and the bank account.
    /// </summary>
    public class ItauBoletoJsonTests
    {
        private static Boletos Boleto(TipoCodigoProtesto protesto, decimal jurosDia, decimal multa)
        {
            var banco = Boleto2Net.Banco.Instancia(341);
            banco.Cedente = new Cedente
            {
                CPFCNPJ = "11222333000181",
                ContaBancaria = new ContaBancaria { Agencia = "1500", Conta = "12345", DigitoConta = "6", CarteiraPadrao = "109" },
            };
            var boleto = new Boleto(banco)
            {
                Sacado = new Sacado
                {
                    CPFCNPJ = "44555666000108",
                    Nome = "COMERCIO DE MATERIAIS ELETRICOS SERRA LTDA",
                    Endereco = new Endereco { LogradouroEndereco = "RUA A", Bairro = "CENTRO", Cidade = "CAXIAS DO SUL", UF = "RS", CEP = "95010000" },
                },
                NossoNumero = "00000123",
                NossoNumeroDV = "4",
                DataEmissao = new DateTime(2026, 12, 1),
                DataVencimento = new DateTime(2026, 12, 10),
                ValorTitulo = 102.50m,
                CodigoProtesto = protesto,
                DiasProtesto = 5,
                ValorJurosDia = jurosDia,
                PercentualJurosDia = 0.033m,
                DataJuros = new DateTime(2026, 12, 11),
                PercentualMulta = multa,
                ValorMulta = 2.05m,
                DataMulta = new DateTime(2026, 12, 11),
            };
            return new Boletos { boleto };
        }

        private static classCadastroTitulo Titulo() => new classCadastroTitulo(77, 5, 0, 1234, 1, "1/1", DateTime.Today,
            new DateTime(2026, 12, 10), 102.50m, "R", 0, "", false, 15, "341", 1, 0, "15", 1, false, 0, 0, 0, 0m, "");

        private static classBancoContaBoleto Conta(bool protestar, bool negativar) => new classBancoContaBoleto(1, "341", "ITAU",
            "1500", "", "", "12345", "6", 0.033m, 2m, protestar, 5, 123, 999999, 400, 1, "109", 0m, "", "", true, 2, "", "", "",
            "S", negativar, 10, 1);

        [Fact]
        public void SlipWithProtestNegativationInterestAndFineGoesOutInTheBanksLayout()
        {
            string json = new ClassCriaJSonItau().CriaJsonItau(Boleto(TipoCodigoProtesto.ProtestarDiasCorridos, 0.03m, 2m), 2, Titulo(), Conta(true, true));

            Assert.DoesNotContain("sacador_avalista", json);
            var j = JObject.Parse(json);
            Assert.Equal(2, (int)j["tipo_ambiente"]);
            Assert.Equal("0012345", (string)j["beneficiario"]["conta_beneficiario"]);
            Assert.Equal("0012345", (string)j["debito"]["conta_debito"]);
            Assert.Equal("77", (string)j["identificador_titulo_empresa"]);
            Assert.Equal("1234", (string)j["seu_numero"]);
            Assert.Equal("COMERCIO DE MATERIAIS ELETRICO", (string)j["pagador"]["nome_pagador"]);
            Assert.Equal(109, (int)j["tipo_carteira_titulo"]);
            Assert.Equal("2026-12-10", (string)j["data_vencimento"]);
            Assert.Equal("00000000000010250", (string)j["valor_cobrado"]);
            Assert.Equal("09", (string)j["instrucao_cobranca_1"]);
            Assert.Equal("5", (string)j["quantidade_dias_1"]);
            Assert.Equal("2026-12-16", (string)j["data_instrucao_1"]);
            Assert.Equal("66", (string)j["instrucao_cobranca_2"]);
            Assert.Equal("10", (string)j["quantidade_dias_2"]);
            Assert.Equal("2026-12-20", (string)j["data_instrucao_2"]);
            Assert.Equal(2, (int)j["juros"]["tipo_juros"]);
            Assert.Equal("00000000000000003", (string)j["juros"]["valor_juros"]);
            Assert.Equal("000000003300", (string)j["juros"]["percentual_juros"]);
            Assert.Equal(2, (int)j["multa"]["tipo_multa"]);
            Assert.Equal("00000000000000205", (string)j["multa"]["valor_multa"]);
            Assert.Equal("000000200000", (string)j["multa"]["percentual_multa"]);
        }

        [Fact]
        public void SlipWithoutProtestNegativationInterestOrFineTakesTheNoInstructionCodes()
        {
            string json = new ClassCriaJSonItau().CriaJsonItau(Boleto(TipoCodigoProtesto.Nenhum, 0m, 0m), 1, Titulo(), Conta(false, false));

            var j = JObject.Parse(json);
            Assert.Equal("10", (string)j["instrucao_cobranca_1"]);
            Assert.Equal("", (string)j["quantidade_dias_1"]);
            Assert.Equal("", (string)j["data_instrucao_1"]);
            Assert.Equal("67", (string)j["instrucao_cobranca_2"]);
            Assert.Equal("", (string)j["quantidade_dias_2"]);
            Assert.Equal(5, (int)j["juros"]["tipo_juros"]);
            Assert.Equal("", (string)j["juros"]["valor_juros"]);
            Assert.Equal(3, (int)j["multa"]["tipo_multa"]);
            Assert.Equal("", (string)j["multa"]["percentual_multa"]);
        }

        [Fact]
        public void AccountNumberThatIsNotANumberIsReportedToTheCaller()
        {
            var boletos = Boleto(TipoCodigoProtesto.Nenhum, 0m, 0m);
            boletos[0].Banco.Cedente.ContaBancaria.Conta = "12A45";

            Assert.Throws<FormatException>(() => new ClassCriaJSonItau().CriaJsonItau(boletos, 1, Titulo(), Conta(false, false)));
        }
    }
}
