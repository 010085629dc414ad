// Stand-in for the Boleto2Net bank-slip library (namespace Boleto2Net), written from 002_EvreVik's callers
// (ApiBoletos/CriaBoleto.cs, ApiBoletos/Itau/ClassCriaJSonItau.cs, ContasReceber.xaml.cs).
// A stand-in: bank, issuer, payer and slip hold the values they are set to. No bank's rules are rebuilt:
// no check digit, "nosso número" digit or bar code is computed, and ValidarDados checks nothing.
using System;
using System.Collections.Generic;

namespace Boleto2Net
{
    public class Endereco
    {
        public string LogradouroEndereco { get; set; }
        public string LogradouroNumero { get; set; }
        public string LogradouroComplemento { get; set; }
        public string Bairro { get; set; }
        public string Cidade { get; set; }
        public string UF { get; set; }
        public string CEP { get; set; }
    }

    public class ContaBancaria
    {
        public string Agencia { get; set; }
        public string DigitoAgencia { get; set; }
        public string OperacaoConta { get; set; }
        public string Conta { get; set; }
        public string DigitoConta { get; set; }
        public string CarteiraPadrao { get; set; }
        public string VariacaoCarteiraPadrao { get; set; }
        public TipoCarteira TipoCarteiraPadrao { get; set; }
        public TipoFormaCadastramento TipoFormaCadastramento { get; set; }
        public TipoImpressaoBoleto TipoImpressaoBoleto { get; set; }
        public TipoDocumento TipoDocumento { get; set; }
    }

    /// <summary>The issuer of the slips (the company).</summary>
    public class Cedente
    {
        public string CPFCNPJ { get; set; }
        public string Nome { get; set; }
        public string Observacoes { get; set; }
        public ContaBancaria ContaBancaria { get; set; }
        public string Codigo { get; set; }
        public string CodigoDV { get; set; }
        public string CodigoTransmissao { get; set; }
        /// <summary>The issuer code as printed on the slip; set by Banco.FormataCedente.</summary>
        public string CodigoFormatado { get; set; }
        public Endereco Endereco { get; set; }
    }

    /// <summary>The payer of a slip.</summary>
    public class Sacado
    {
        public string CPFCNPJ { get; set; }
        public string Nome { get; set; }
        public string Observacoes { get; set; }
        public Endereco Endereco { get; set; }
    }

    public class Banco
    {
        private Banco(int codigo)
        {
            Codigo = codigo;
        }

        /// <summary>The bank's code (341, 748, ...).</summary>
        public int Codigo { get; private set; }

        public Cedente Cedente { get; set; }

        /// <summary>The bank of the given code. The stand-in takes any code; it knows no bank's rules.</summary>
        public static Banco Instancia(int codigoBanco)
        {
            return new Banco(codigoBanco);
        }

        /// <summary>
        /// Sets the issuer's printed code from its issuer code and digit as they are set (no bank's layout is
        /// applied). Throws when no issuer or account is set.
        /// </summary>
        public void FormataCedente()
        {
            if (Cedente == null)
                throw new InvalidOperationException("Cedente não informado.");
            if (Cedente.ContaBancaria == null)
                throw new InvalidOperationException("Conta bancária do cedente não informada.");
            string codigo = Cedente.Codigo ?? string.Empty;
            Cedente.CodigoFormatado = string.IsNullOrEmpty(Cedente.CodigoDV) ? codigo : codigo + "-" + Cedente.CodigoDV;
        }
    }

    /// <summary>The bar code of a slip; the stand-in computes none, so it stays empty.</summary>
    public class CodigoBarra
    {
        public string CodigoDeBarras { get; set; } = string.Empty;
    }

    public class Boleto
    {
        /// <summary>A slip of the bank; its portfolio is the issuer account's default portfolio.</summary>
        public Boleto(Banco banco)
        {
            Banco = banco;
            if (banco != null && banco.Cedente != null && banco.Cedente.ContaBancaria != null)
                Carteira = banco.Cedente.ContaBancaria.CarteiraPadrao;
        }

        public Banco Banco { get; set; }
        public Sacado Sacado { get; set; }
        public string Carteira { get; set; }

        public string CodigoOcorrencia { get; set; }
        public string DescricaoOcorrencia { get; set; }
        public string NumeroDocumento { get; set; }
        public string NumeroControleParticipante { get; set; }
        public string NossoNumero { get; set; }
        public string NossoNumeroDV { get; set; } = string.Empty;
        public CodigoBarra CodigoBarra { get; set; } = new CodigoBarra();

        public DateTime DataEmissao { get; set; }
        public DateTime DataVencimento { get; set; }
        public DateTime DataCredito { get; set; }
        public decimal ValorTitulo { get; set; }
        public decimal ValorPago { get; set; }
        public decimal ValorPagoCredito { get; set; }
        public string Aceite { get; set; }
        public TipoEspecieDocumento EspecieDocumento { get; set; }

        public DateTime DataMulta { get; set; }
        public decimal PercentualMulta { get; set; }
        public decimal ValorMulta { get; set; }
        public DateTime DataJuros { get; set; }
        public decimal PercentualJurosDia { get; set; }
        public decimal ValorJurosDia { get; set; }

        public string MensagemInstrucoesCaixa { get; set; }
        public string CodigoInstrucao1 { get; set; }
        public string ComplementoInstrucao1 { get; set; }
        public string CodigoInstrucao2 { get; set; }
        public string ComplementoInstrucao2 { get; set; }
        public TipoCodigoProtesto CodigoProtesto { get; set; }
        public int DiasProtesto { get; set; }
        public TipoCodigoBaixaDevolucao CodigoBaixaDevolucao { get; set; }
        public int DiasBaixaDevolucao { get; set; }

        /// <summary>Would check the slip against its bank's rules; the stand-in knows none and checks nothing.</summary>
        public void ValidarDados()
        {
        }
    }

    /// <summary>The slips of one bank.</summary>
    public class Boletos : List<Boleto>
    {
        public Banco Banco { get; set; }
    }
}
