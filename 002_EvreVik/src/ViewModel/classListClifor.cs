/*
 * Defines a typed record of 66 public properties and a second, string-only shape of the same data.
 * RootClifor wraps an array of RowClifor objects in which every value, including numbers, flags
 * and dates, is text. To build a classListClifor from one, each string must be converted to the
 * int, bool, decimal or DateTime the constructor expects and passed in the constructor's order.
 * The two shapes do not line up exactly: RowClifor adds id, and classListClifor adds
 * razaosocial_nf_redu.
 */
using System;
using System.CodeDom;


namespace EvreVik.ViewModel
{
    public partial class classListClifor
    {
        /// <summary>
        /// id_clifor is an int here but a string on RowClifor. RowClifor also carries a separate id
        /// that has no property in this class.
        /// </summary>
        public int id_clifor { get; set; }
        public string cnpj_cpf { get; set; }
        public string tipojuridico { get; set; }
        public string inscricao_ci { get; set; }
        public string razaosocial { get; set; }
        public string razaosocial_nf_redu { get; set; }
        public string nomefantasia { get; set; }
        public string logradouro { get; set; }
        public string numero { get; set; }
        public string complemento { get; set; }
        public string bairro { get; set; }
        public string cep { get; set; }
        public string uf { get; set; }
        /// <summary>
        /// codcidade, cidade, uf and uf_ibge are stored independently, and nothing here checks that
        /// they agree with one another.
        /// </summary>
        public int codcidade { get; set; }
        public string cidade { get; set; }
        /// <summary>
        /// datacadastro is a non-nullable DateTime, so even a record with no date must be given
        /// some DateTime value before the constructor can be called.
        /// </summary>
        public DateTime datacadastro { get; set; }
        public int ramoatividade { get; set; }
        public string desc_ramoatividade { get; set; }
        /// <summary>
        /// mediavendas, limitedecredito, tabela_desconto and valor_cashback are decimal, so their
        /// RowClifor text must be parsed with a culture whose separators match it. Under a culture
        /// with a comma decimal separator, decimal.Parse reads "1234.56" as 123456, because the dot
        /// is taken as a group separator.
        /// </summary>
        public decimal mediavendas { get; set; }
        public string estadocivil { get; set; }
        public decimal limitedecredito { get; set; }
        public int transportadorpadrao { get; set; }
        public int default_pagtofrete { get; set; }
        /// <summary>
        /// The five cad_ flags are independent bools, so one record may have several of them true
        /// at once, or none. On RowClifor they arrive as strings in a different order, with
        /// cad_transportador first and cad_cliente last.
        /// </summary>
        public bool cad_cliente { get; set; }
        public bool cad_fornecedor { get; set; }
        public bool cad_transportador { get; set; }
        public bool cad_representante { get; set; }
        public bool cad_funcionario { get; set; }
        /// <summary>
        /// data_nascto is kept as a string, unlike datacadastro, so no date format is enforced and
        /// an empty or malformed value is stored unchanged.
        /// </summary>
        public string data_nascto { get; set; }
        public int id_prazopagamento { get; set; }
        public decimal tabela_desconto { get; set; }
        public string sitcadastro { get; set; }
        public int prazoentrega { get; set; }
        public bool usar_ccorrente { get; set; }
        public string abc { get; set; }
        public int carteira { get; set; }
        public string placa_transp { get; set; }
        public string placauf_transp { get; set; }
        public string transp_rntc { get; set; }
        public string tit_ultimopgto { get; set; }
        public string desconto_modo { get; set; }
        public string inscricao_municipal { get; set; }
        public string identidade { get; set; }
        public string filiacao_mae { get; set; }
        public string filiacao_pai { get; set; }
        public string nat_operacao { get; set; }
        public int nfe_crtribut { get; set; }
        public string criado_modificado { get; set; }
        public int nfse_regimeespecial { get; set; }
        public bool nfse_incentivocultural { get; set; }
        public int cont_contab { get; set; }
        public string www { get; set; }
        public int cfop { get; set; }
        public int uf_ibge { get; set; }
        public int ind_pres { get; set; }
        public int crt { get; set; }
        public int ind_ie_dest { get; set; }
        public string ind_escala { get; set; }
        public int indfinal { get; set; }
        public int id_representante { get; set; }
        /// <summary>
        /// repre_dia_vcto and repre_dia_fechamento are plain ints with no range check, so 0, 31 or
        /// a negative number are all stored as given.
        /// </summary>
        public int repre_dia_vcto { get; set; }
        public int repre_dia_fechamento { get; set; }
        public string crc_contador { get; set; }
        public decimal valor_cashback { get; set; }

        /// <summary>
        /// lgpd_aceite and lgpd_protocolo are independent. The constructor neither requires a
        /// protocolo when aceite is true nor clears it when aceite is false.
        /// </summary>
        public bool lgpd_aceite { get; set; }
        public string lgpd_protocolo { get; set; }


        /// <summary>
        /// Takes all 66 values positionally, in property declaration order. Runs of same-typed
        /// neighbours, such as the twelve strings from cnpj_cpf to uf or the five cad_ bools, let
        /// swapped arguments compile without error. Every value is stored unchanged, with no
        /// trimming, parsing or null checks.
        /// </summary>
        public classListClifor(int id_clifor, string cnpj_cpf, string tipojuridico, string inscricao_ci, string razaosocial, string razaosocial_nf_redu, string nomefantasia, string logradouro, string numero, string complemento, string bairro, string cep, string uf, int codcidade, string cidade, DateTime datacadastro, int ramoatividade, string desc_ramoatividade, decimal mediavendas, string estadocivil, decimal limitedecredito, int transportadorpadrao, int default_pagtofrete, bool cad_cliente, bool cad_fornecedor, bool cad_transportador, bool cad_representante,bool cad_funcionario, string data_nascto, int id_prazopagamento, decimal tabela_desconto, string sitcadastro, int prazoentrega, bool usar_ccorrente, string abc, int carteira, string placa_transp, string placauf_transp, string transp_rntc, string tit_ultimopgto, string desconto_modo, string inscricao_municipal, string identidade, string filiacao_mae, string filiacao_pai, string nat_operacao, int nfe_crtribut, string criado_modificado, int nfse_regimeespecial, bool nfse_incentivocultural, int cont_contab, string www, int cfop, int uf_ibge, int ind_pres, int crt, int ind_ie_dest, string ind_escala, int indfinal, int id_representante, int repre_dia_vcto, int repre_dia_fechamento, string crc_contador, decimal valor_cashback,
            bool lgpd_aceite, string lgpd_protocolo)
        {
            // The this. prefix separates each property from the parameter of the same name.
            // Without it, the parameter would be assigned to itself and the property would keep
            // its default.
            this.id_clifor = id_clifor;
            this.cnpj_cpf = cnpj_cpf;
            this.tipojuridico = tipojuridico;
            this.inscricao_ci = inscricao_ci;
            this.razaosocial = razaosocial;
            this.razaosocial_nf_redu = razaosocial_nf_redu;
            this.nomefantasia = nomefantasia;
            this.logradouro = logradouro;
            this.numero = numero;
            this.complemento = complemento;
            this.bairro = bairro;
            this.cep = cep;
            this.uf = uf;
            this.codcidade = codcidade;
            this.cidade = cidade;
            this.datacadastro = datacadastro;
            this.ramoatividade = ramoatividade;
            this.desc_ramoatividade = desc_ramoatividade;
            this.mediavendas = mediavendas;
            this.estadocivil = estadocivil;
            this.limitedecredito = limitedecredito;
            this.transportadorpadrao = transportadorpadrao;
            this.default_pagtofrete = default_pagtofrete;
            this.cad_cliente = cad_cliente;
            this.cad_fornecedor = cad_fornecedor;
            this.cad_transportador = cad_transportador;
            this.cad_representante = cad_representante;
            this.cad_funcionario = cad_funcionario;
            this.data_nascto = data_nascto;
            this.id_prazopagamento = id_prazopagamento;
            this.tabela_desconto = tabela_desconto;
            this.sitcadastro = sitcadastro;
            this.prazoentrega = prazoentrega;
            this.usar_ccorrente = usar_ccorrente;
            this.abc = abc;
            this.carteira = carteira;
            this.placa_transp = placa_transp;
            this.placauf_transp = placauf_transp;
            this.transp_rntc = transp_rntc;
            this.tit_ultimopgto = tit_ultimopgto;
            this.desconto_modo = desconto_modo;
            this.inscricao_municipal = inscricao_municipal;
            this.identidade = identidade;
            this.filiacao_mae = filiacao_mae;
            this.filiacao_pai = filiacao_pai;
            this.nat_operacao = nat_operacao;
            this.nfe_crtribut = nfe_crtribut;
            this.criado_modificado = criado_modificado;
            this.nfse_regimeespecial = nfse_regimeespecial;
            this.nfse_incentivocultural = nfse_incentivocultural;
            this.cont_contab = cont_contab;
            this.www = www;
            this.cfop = cfop;
            this.uf_ibge = uf_ibge;
            this.ind_pres = ind_pres;
            this.crt = crt;
            this.ind_ie_dest = ind_ie_dest;
            this.ind_escala = ind_escala;
            this.indfinal = indfinal;
            this.id_representante = id_representante;
            this.repre_dia_vcto = repre_dia_vcto;
            this.repre_dia_fechamento = repre_dia_fechamento;
            this.crc_contador = crc_contador;
            this.valor_cashback = valor_cashback;
            this.lgpd_aceite = lgpd_aceite;
            this.lgpd_protocolo = lgpd_protocolo;
        }

    }

    /// <summary>
    /// rows is a plain array that may be null or empty. Nothing here guards either case, and
    /// iterating a null rows throws NullReferenceException.
    /// </summary>
    public class RootClifor
    {
        public RowClifor[] rows { get; set; }
    }

    /// <summary>
    /// Every property is a string, so a flag such as cad_cliente or lgpd_aceite may hold any text,
    /// and this class gives the text no meaning. The properties are declared in a different order
    /// from classListClifor's constructor, so values must be matched by name, not by position.
    /// </summary>
    public class RowClifor
    {
        /// <summary>
        /// id has no counterpart in classListClifor, which keeps only id_clifor. The two are
        /// separate strings here, and nothing ties them together.
        /// </summary>
        public string id { get; set; }
        public string id_clifor { get; set; }
        public string tipojuridico { get; set; }
        /// <summary>
        /// This shape has no razaosocial_nf_redu, so a classListClifor built from a RowClifor has
        /// no source for that argument here.
        /// </summary>
        public string razaosocial { get; set; }
        public string nomefantasia { get; set; }
        public string cnpj_cpf { get; set; }
        public string inscricao_ci { get; set; }
        public string logradouro { get; set; }
        public string numero { get; set; }
        public string complemento { get; set; }
        public string bairro { get; set; }
        public string cep { get; set; }
        public string uf { get; set; }
        public string codcidade { get; set; }
        public string cidade { get; set; }
        public string estadocivil { get; set; }
        public string limitedecredito { get; set; }
        public string transportadorpadrao { get; set; }
        public string default_pagtofrete { get; set; }
        public string cad_transportador { get; set; }
        public string cad_fornecedor { get; set; }
        public string cad_representante { get; set; }
        public string cad_funcionario { get; set; }
        public string cad_cliente { get; set; }
        public string data_nascto { get; set; }
        /// <summary>
        /// datacadastro is text here but a DateTime on classListClifor, so an empty or malformed
        /// string cannot become one without a fallback value.
        /// </summary>
        public string datacadastro { get; set; }
        public string id_prazopagamento { get; set; }
        public string mediavendas { get; set; }
        public string tabela_desconto { get; set; }
        public string sitcadastro { get; set; }
        public string prazoentrega { get; set; }
        public string usar_ccorrente { get; set; }
        public string abc { get; set; }
        public string carteira { get; set; }
        public string placa_transp { get; set; }
        public string placauf_transp { get; set; }
        public string tit_ultimopgto { get; set; }
        public string desconto_modo { get; set; }
        public string inscricao_municipal { get; set; }
        public string identidade { get; set; }
        public string filiacao_mae { get; set; }
        public string filiacao_pai { get; set; }
        public string nat_operacao { get; set; }
        public string nfe_crtribut { get; set; }
        public string criado_modificado { get; set; }
        public string nfse_regimeespecial { get; set; }
        public string nfse_incentivocultural { get; set; }
        public string cont_contab { get; set; }
        public string www { get; set; }
        public string cfop { get; set; }
        public string uf_ibge { get; set; }
        public string ind_pres { get; set; }
        public string crt { get; set; }
        public string ind_ie_dest { get; set; }
        public string ind_escala { get; set; }
        public string transp_rntc { get; set; }
        public string indfinal { get; set; }
        public string ramoatividade { get; set; }
        public string desc_ramoatividade { get; set; }
        public string id_representante { get; set; }
        public string repre_dia_vcto { get; set; }
        public string repre_dia_fechamento { get; set; }
        public string crc_contador { get; set; }
        public string valor_cashback { get; set; }
        public string lgpd_aceite { get; set; }
        public string lgpd_protocolo { get; set; }
    }
}
