/*
 * Type shapes for deserializing a CNPJ lookup reply. The outer class only groups nested types:
 * JSonDados is the root holding one rows object, and Rows carries the company fields plus the
 * Atividade_Principal, Atividades_Secundarias and Qsa arrays. No attributes rename any property,
 * so each property name is the key the serializer matches.
 */
using System;

namespace EvreVik.ViewModel
{
    public class ClassJSonBuscaCNPJ
    {
        public class JSonDados
        {
            /// <summary>
            /// A single object here, not an array as in RootInscEstadual and RootNFeCabSaida.
            /// </summary>
            public Rows rows { get; set; }
        }

        public class Rows
        {
            public String abertura { get; set; }
            public String situacao { get; set; }
            public String tipo { get; set; }
            public String nome { get; set; }
            public String fantasia { get; set; }
            public String porte { get; set; }
            public String natureza_juridica { get; set; }
            public Atividade_Principal[] atividade_principal { get; set; }
            public String logradouro { get; set; }
            public String numero { get; set; }
            public String municipio { get; set; }
            public String bairro { get; set; }
            public String uf { get; set; }
            public String cep { get; set; }
            public String email { get; set; }
            public String telefone { get; set; }
            public String data_situacao { get; set; }
            public String cnpj { get; set; }
            /// <summary>
            /// The only field typed as DateTime, so its text must parse as a date. The other dates,
            /// abertura, data_situacao and data_situacao_especial, stay as raw strings.
            /// </summary>
            public DateTime ultima_atualizacao { get; set; }
            public String status { get; set; }
            public String complemento { get; set; }
            public String efr { get; set; }
            public String motivo_situacao { get; set; }
            public String situacao_especial { get; set; }
            public String data_situacao_especial { get; set; }
            public Atividades_Secundarias[] atividades_secundarias { get; set; }
            public String capital_social { get; set; }
            public Qsa[] qsa { get; set; }
            public Extra extra { get; set; }
            public Billing billing { get; set; }
        }

        /// <summary>
        /// Has no members, so nothing inside extra is kept after deserializing.
        /// </summary>
        public class Extra
        {

        }

        public class Billing
        {
            public bool free { get; set; }
            public bool database { get; set; }
        }
        public class Atividade_Principal
        {
            public string code { get; set; }
            public string text { get; set; }
        }

        /// <summary>
        /// Same code and text shape as Atividade_Principal but a separate type, so the two arrays
        /// are not interchangeable.
        /// </summary>
        public class Atividades_Secundarias
        {
            public string code { get; set; }
            public string text { get; set; }
        }

        public class Qsa
        {
            public string nome { get; set; }
            public string qual { get; set; }
            public string pais_origem { get; set; }
            public string nome_rep_legal { get; set; }
            public string qual_rep_legal { get; set; }
        }
    }
}
