namespace EvreVik.ApiBoletos
{
    /// <summary>
    /// Body of the bank's slip registration request, filled by ClassCriaJSonItau.CriaJsonItau and
    /// serialized with default settings, so the property names are the JSON field names.
    /// </summary>
    public class ItauParamentros
    {
        public int tipo_ambiente { get; set; }
        public int tipo_registro { get; set; }
        public int tipo_cobranca { get; set; }
        public string tipo_produto { get; set; }
        public string subproduto { get; set; }
        public Beneficiario beneficiario { get; set; }
        public Debito debito { get; set; }
        public string identificador_titulo_empresa { get; set; }
        public string uso_banco { get; set; }
        public string titulo_aceite { get; set; }
        public Pagador pagador { get; set; }
        // Never filled: CriaJsonItau removes its "null" from the JSON it returns.
        public object sacador_avalista { get; set; }
        public int tipo_carteira_titulo { get; set; }
        public Moeda moeda { get; set; }
        public string nosso_numero { get; set; }
        public string digito_verificador_nosso_numero { get; set; }
        public string codigo_barras { get; set; }
        public string data_vencimento { get; set; }
        public string valor_cobrado { get; set; }
        public string seu_numero { get; set; }
        public string especie { get; set; }
        public string data_emissao { get; set; }
        public string data_limite_pagamento { get; set; }
        public int tipo_pagamento { get; set; }
        public bool indicador_pagamento_parcial { get; set; }
        public int quantidade_pagamento_parcial { get; set; }
        public int quantidade_parcelas { get; set; }
        public string instrucao_cobranca_1 { get; set; }
        public string quantidade_dias_1 { get; set; }
        public string data_instrucao_1 { get; set; }
        public string instrucao_cobranca_2 { get; set; }
        public string quantidade_dias_2 { get; set; }
        public string data_instrucao_2 { get; set; }
        public string instrucao_cobranca_3 { get; set; }
        public string quantidade_dias_3 { get; set; }
        public string data_instrucao_3 { get; set; }
        public string valor_abatimento { get; set; }
        public Juros juros { get; set; }
        public Multa multa { get; set; }
        public Grupo_Desconto[] grupo_desconto { get; set; }
        public Recebimento_Divergente recebimento_divergente { get; set; }
    }

    public class Beneficiario
    {
        public string agencia_beneficiario { get; set; }
        public string conta_beneficiario { get; set; }
        public string digito_verificador_conta_beneficiario { get; set; }
        public string cpf_cnpj_beneficiario { get; set; }
    }

    public class Pagador
    {
        public string cpf_cnpj_pagador { get; set; }
        public string nome_pagador { get; set; }
        public string logradouro_pagador { get; set; }
        public string bairro_pagador { get; set; }
        public string cidade_pagador { get; set; }
        public string uf_pagador { get; set; }
        public string cep_pagador { get; set; }
        public Grupo_Email_Pagador[] grupo_email_pagador { get; set; }
    }

    /// <summary>
    /// Dates, amounts and percentages are strings, formatted by the caller, as in Juros.
    /// </summary>
    public class Multa
    {
        public string data_multa { get; set; }
        public int tipo_multa { get; set; }
        public string valor_multa { get; set; }
        public string percentual_multa { get; set; }
    }

    public class Grupo_Desconto
    {
        public string data_desconto { get; set; }
        public int tipo_desconto { get; set; }
        public string valor_desconto { get; set; }
        public string percentual_desconto { get; set; }
    }

    public class Recebimento_Divergente
    {
        public string tipo_autorizacao_recebimento { get; set; }
        public string tipo_valor_percentual_recebimento { get; set; }
        public string valor_minimo_recebimento { get; set; }
        public string percentual_minimo_recebimento { get; set; }
        public string valor_maximo_recebimento { get; set; }
        public string percentual_maximo_recebimento { get; set; }
    }
}
