/*
 * Holds one bank account's boleto configuration as settable properties: bank, agency and account
 * codes, interest and fine percentages, protest and negativar options, nosso_numero counters, CNAB
 * layout, carteira and API settings. It is a plain data carrier filled by one positional
 * constructor, and it checks no ranges or formats.
 */
namespace EvreVik.ViewModel {
    public class classBancoContaBoleto {
        public int id { get; set; }
        /// <summary>
        /// Bank, agency and account codes are strings, which keeps leading zeros such as 001 that
        /// an int would drop.
        /// </summary>
        public string cod_banco { get; set; }
        public string nome_banco { get; set; }
        public string agencia_cod { get; set; }
        public string agencia_digito { get; set; }
        public string OperacaoContaPosto { get; set; }
        public string conta_num { get; set; }
        public string conta_digito { get; set; }
        public decimal boleto_perc_juros_dia { get; set; }
        public decimal boleto_perc_multa { get; set; }
        /// <summary>
        /// Each flag has a matching day count (boleto_dias_protesto, boleto_dias_negativar); the
        /// class stores the count even when its flag is false.
        /// </summary>
        public bool boleto_protestar { get; set; }
        public int boleto_dias_protesto { get; set; }
        /// <summary>
        /// nosso_numero and nosso_numero_max are plain ints stored side by side; nothing in this
        /// class keeps the first below the second.
        /// </summary>
        public int nosso_numero { get; set; }
        public int nosso_numero_max { get; set; }
        public int cnab { get; set; }
        public int id_carteira { get; set; }
        public string cod_carteira { get; set; }
        public decimal taxa_add { get; set; }
        public string cod_cliente { get; set; }
        public string cod_cliente_dig { get; set; }
        public bool usar_api { get; set; }
        public int tipo_ambiente { get; set; }
        public string api_chave { get; set; }
        public string api_id_cliente { get; set; }
        public string api_segredo { get; set; }
        public string titulo_aceite { get; set; }
        public bool boleto_negativar { get; set; }
        public int boleto_dias_negativar { get; set; }
        /// <summary>
        /// num_seq_arq_rem is only stored; nothing in this class advances it.
        /// </summary>
        public int num_seq_arq_rem { get; set; }

        /// <summary>
        /// Twenty-nine positional parameters in declaration order; many neighbours share a type,
        /// such as agencia_cod and agencia_digito or nosso_numero and nosso_numero_max, so a
        /// swapped argument compiles without complaint.
        /// </summary>
        public classBancoContaBoleto(int id, string cod_banco, string nome_banco, string agencia_cod, string agencia_digito, string OperacaoContaPosto, string conta_num, string conta_digito, decimal boleto_perc_juros_dia, decimal boleto_perc_multa, bool boleto_protestar, int boleto_dias_protesto, int nosso_numero, int nosso_numero_max, int cnab, int id_carteira, string cod_carteira, decimal taxa_add, string cod_cliente, string cod_cliente_dig, bool usar_api, int tipo_ambiente, string api_chave, string api_id_cliente, string api_segredo, string titulo_aceite, bool boleto_negativar, int boleto_dias_negativar, int num_seq_arq_rem) {
            this.id = id;
            this.cod_banco = cod_banco;
            this.nome_banco = nome_banco;
            this.agencia_cod = agencia_cod;
            this.agencia_digito = agencia_digito;
            this.OperacaoContaPosto = OperacaoContaPosto;
            this.conta_num = conta_num;
            this.conta_digito = conta_digito;
            this.boleto_perc_juros_dia = boleto_perc_juros_dia;
            this.boleto_perc_multa = boleto_perc_multa;
            this.boleto_protestar = boleto_protestar;
            this.boleto_dias_protesto = boleto_dias_protesto;
            this.nosso_numero = nosso_numero;
            this.nosso_numero_max = nosso_numero_max;
            this.cnab = cnab;
            this.id_carteira = id_carteira;
            this.cod_carteira = cod_carteira;
            this.taxa_add = taxa_add;
            this.cod_cliente = cod_cliente;
            this.cod_cliente_dig = cod_cliente_dig;
            this.usar_api = usar_api;
            this.tipo_ambiente = tipo_ambiente;
            this.api_chave = api_chave;
            this.api_id_cliente = api_id_cliente;
            this.api_segredo = api_segredo;
            this.titulo_aceite = titulo_aceite;
            this.boleto_negativar = boleto_negativar;
            this.boleto_dias_negativar = boleto_dias_negativar;
            this.num_seq_arq_rem = num_seq_arq_rem;
        }
    }
}
