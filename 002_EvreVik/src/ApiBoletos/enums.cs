/*
 * Holds the fixed codes and payload shapes for boleto requests. There is a catalogue of interest
 * types kept as a list of code and text pairs, and string constants for the acceptance, product
 * and subproduct fields. Enums cover document species, collection type, registration operation,
 * environment and payment mode. Plain data classes carry the debit account, payer email, currency,
 * interest and payment-split groups, with almost every field held as a string.
 */
using System.Collections.Generic;

namespace EvreVik.ApiBoletos
{
    public class enum_Itau
    {
        /// <summary>
        /// Filled by List_tipo_juros, which appends nine entries with codes 1 to 9. Each further
        /// call appends the same nine again.
        /// </summary>
        List<tipo_juros> ListTipoJuros = new List<tipo_juros>();

        private void List_tipo_juros()
        {
            // Codes 1–4 start one calendar day after the due date (daily value, then daily,
            // monthly and annual percentage). Code 5 means no interest. Codes 6–9 repeat 1–4 but
            // start one business day after the due date.
            ListTipoJuros.Add(new tipo_juros(1, "Valor diário para incidência de juros após um dia corrido da Data de Vencimento"));
            ListTipoJuros.Add(new tipo_juros(2, "Percentual diário para incidência de juros após um dia corrido da Data de Vencimento"));
            ListTipoJuros.Add(new tipo_juros(3, "Percentual mensal para incidência de juros após um dia corrido da Data de Vencimento"));
            ListTipoJuros.Add(new tipo_juros(4, "Percentual anual para incidência de juros após um dia corrido da Data de Vencimento"));
            ListTipoJuros.Add(new tipo_juros(5, "Isento de Juros: Não se aplica juros caso o título seja pago após a Data de Vencimento"));
            ListTipoJuros.Add(new tipo_juros(6, "Valor diário para incidência de juros após um dia útil da Data de Vencimento"));
            ListTipoJuros.Add(new tipo_juros(7, "Percentual diário para incidência de juros após um dia útil da Data de Vencimento"));
            ListTipoJuros.Add(new tipo_juros(8, "Percentual mensal para incidência de juros após um dia útil da Data de Vencimento"));
            ListTipoJuros.Add(new tipo_juros(9, "Percentual anual para incidência de juros após um dia útil da Data de Vencimento"));
        }

        /// <summary>
        /// Pairs a numeric interest-type code with its descriptive text.
        /// </summary>
        public class tipo_juros
        {
            public int valor { get; set; }
            public string descricao { get; set; }

            public tipo_juros(int valor, string descricao)
            {
                this.valor = valor;
                this.descricao = descricao;
            }
        }


        /// <summary>
        /// The acceptance flag is a single letter: "S" for a collection slip and "N" for a proposal
        /// slip.
        /// </summary>
        public static class titulo_aceite
        {
            public const string BoletoCobrança = "S";
            public const string BoletoProposta = "N";
        }

        /// <summary>
        /// Kept as a string so the five-character zero-padded code keeps its leading zeros.
        /// </summary>
        public static class tipo_produto
        {
            public const string Cliente = "00006";
        }

        public static class subproduto
        {
            public const string Cliente = "00008";
        }

        /// <summary>
        /// Species codes are not contiguous: 10–12 and 14 are absent, and 99 is the catch-all. For
        /// example, (int)especie.Nota_de_Debitos is 13.
        /// </summary>
        public enum especie
        {
            Duplicata_Mercantil = 1,
            Nota_Promissoria = 2,
            Nota_de_Seguro = 3,
            Mensalidade_Escolar = 4,
            Recibo = 5,
            Contrato = 6,
            Cosseguros = 7,
            Duplicata_de_Servico = 8,
            Letra_de_Cambio = 9,
            Nota_de_Debitos = 13,
            Documento_de_Divida = 15,
            Encargos_Condominiais = 16,
            Prestação_de_Serviços = 17,
            Boleto_de_Proposta = 18,
            Diversos = 99
        }


        public enum tipo_cobranca
        {
            Boletos = 1,
            DebitoAutomático = 2,
            CartãoDeCredito = 3,
            TEF_Reversa = 4
        }

        public enum tipo_registro
        {
            Registro = 1,
            Alteração = 2,
            Consulta = 3
        }

        public enum tipo_ambiente
        {
            ParaTestes = 1,
            producao = 2
        }

        /// <summary>
        /// The values skip 2: 1 is payment in cash and 3 is payment on term.
        /// </summary>
        public enum tipo_pagamento
        {
            Avista = 1,
            Aprazo = 3
        }
    }

    public class Debito
    {
        public string agencia_debito { get; set; }
        public string conta_debito { get; set; }
        public string digito_verificador_conta_debito { get; set; }
    }

    public class Grupo_Email_Pagador
    {
        public string email_pagador { get; set; }

    }

    public class Moeda
    {
        public string codigo_moeda_cnab { get; set; }
        public string quantidade_moeda { get; set; }
    }

    /// <summary>
    /// The value and the percentage sit in separate string fields. tipo_juros is the only numeric
    /// member.
    /// </summary>
    public class Juros
    {
        public string data_juros { get; set; }

        public int tipo_juros { get; set; }

        public string valor_juros { get; set; }

        public string percentual_juros { get; set; }

    }

    /// <summary>
    /// Describes one split target: the agency, account and check digit, plus the split type and its
    /// value or percentage, all as strings.
    /// </summary>
    public class Grupo_Rateio
    {

        public string agencia_grupo_rateio { get; set; }
        public string conta_grupo_rateio { get; set; }
        public string digito_verificador_conta_grupo_rateio { get; set; }
        public string tipo_rateio { get; set; }
        public string valor_percentual_rateio { get; set; }
    }



}
