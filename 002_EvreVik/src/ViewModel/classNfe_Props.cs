/*
 * Data holders for NF-e product lines and unit conversion. DetProd carries one item line: invoice
 * values, the matching product id, usage unit and conversion fields, plus image and check strings.
 * classConvUnidade and classUnidadePadrao hold conversion rules and unit pairings.
 * RootConvUnidade/RowConvUnidade give a string-only shape with a rows array for conversion data.
 */
using EvreVik.classWebServiceRestFull;
using EvreVik.Selects;


namespace EvreVik.ViewModel
{
    /// <summary>
    /// Property names such as cProd, xProd, nCM, cFOP, uCom, qCom, vUnCom, vProd and indTot follow
    /// NF-e item element names.
    /// </summary>
    public class DetProd
    {
        public int num_item { get; set; }
        public string img_busca { get; set; }
        public string img_check { get; set; }
        public string check_code { get; set; }
        public string check_unid { get; set; }
        public int id_prod { get; set; }
        public string referencia { get; set; }
        public string cProd { get; set; }
        /// <summary>
        /// cEAN and cEANTrib are typed object rather than string, so they can hold any value,
        /// including null; they must be converted before being used as text.
        /// </summary>
        public object cEAN { get; set; }
        public string xProd { get; set; }
        public string nCM { get; set; }
        public string Cest { get; set; }
        public string cFOP { get; set; }
        public string cfop_entrada { get; set; }
        public string imgCFOP_Ent { get; set; }
        public string uCom { get; set; }
        public decimal qCom { get; set; }
        public decimal qtd_uso { get; set; }

        public decimal vUnCom { get; set; }
        public decimal vProd { get; set; }
        public object cEANTrib { get; set; }
        public string uTrib { get; set; }
        public decimal qTrib { get; set; }
        public decimal vUnTrib { get; set; }
        public decimal vFrete { get; set; }
        public string indTot { get; set; }
        public int ax_padrao { get; set; }
        public bool controlar_estoque { get; set; }

        public string unid_uso { get; set; }
        /// <summary>
        /// fator_conv and tipo_conv are stored as given; nothing in this class applies the
        /// conversion to qCom or qtd_uso.
        /// </summary>
        public decimal fator_conv { get; set; }
        public string tipo_conv { get; set; }

        /// <summary>
        /// Copies all 31 arguments to the same-named properties in order, with no validation or
        /// defaults, so every field must be supplied at construction.
        /// </summary>
        public DetProd(int num_item, string img_busca, string img_check, string check_code, string check_unid, int id_prod, string referencia, string cProd, object cEAN, string xProd, string nCM, string Cest, string cFOP, string cfop_entrada, string imgCFOP_Ent, string uCom, decimal qCom, decimal qtd_uso, decimal vUnCom, decimal vProd, object cEANTrib, string uTrib, decimal qTrib, decimal vUnTrib, decimal vFrete, string indTot,
            int ax_padrao, bool controlar_estoque, string unid_uso, decimal fator_conv, string tipo_conv)
        {
            this.num_item = num_item;
            this.img_busca = img_busca;
            this.img_check = img_check;
            this.check_code = check_code;
            this.check_unid = check_unid;
            this.id_prod = id_prod;
            this.referencia = referencia;
            this.cProd = cProd;
            this.cEAN = cEAN;
            this.xProd = xProd;
            this.nCM = nCM;
            this.Cest = Cest;
            this.cFOP = cFOP;
            this.cfop_entrada = cfop_entrada;
            this.imgCFOP_Ent = imgCFOP_Ent;
            this.uCom = uCom;
            this.qCom = qCom;
            this.qtd_uso = qtd_uso;

            this.vUnCom = vUnCom;
            this.vProd = vProd;
            this.cEANTrib = cEANTrib;
            this.uTrib = uTrib;
            this.qTrib = qTrib;
            this.vUnTrib = vUnTrib;
            this.vFrete = vFrete;
            this.indTot = indTot;
            this.ax_padrao = ax_padrao;
            this.controlar_estoque = controlar_estoque;

            this.unid_uso = unid_uso;
            this.fator_conv = fator_conv;
            this.tipo_conv = tipo_conv;
        }
    }
    /// <summary>
    /// A typed conversion rule from unit de to unit para. acao and valor are stored as given, and
    /// nothing here sets how they combine.
    /// </summary>
    public class classConvUnidade
    {
        public int id { get; set; }
        public string de { get; set; }
        public string para { get; set; }
        public string acao { get; set; }
        public decimal valor { get; set; }
        public classConvUnidade(int id, string de, string para, string acao, decimal valor)
        {
            this.id = id;
            this.de = de;
            this.para = para;
            this.acao = acao;
            this.valor = valor;
        }
    }
    public class RootConvUnidade
    {
        /// <summary>
        /// The rows array matches a payload shaped as an object with a rows list.
        /// </summary>
        public RowConvUnidade[] rows { get; set; }
    }
    /// <summary>
    /// String-only twin of classConvUnidade: id and valor arrive as text and must be converted to
    /// int and decimal before building the typed class.
    /// </summary>
    public class  RowConvUnidade
        {
        public string id { get; set; }
        public string de { get; set; }
        public string para { get; set; }
        public string acao { get; set; }
        public string valor { get; set; }
    }

    /// <summary>
    /// Pairs a unidade with its unidade_pai under an id; the constructor only copies the three
    /// values.
    /// </summary>
    public class classUnidadePadrao
    {
        public int id { get; set; }
        public string unidade_pai { get; set; }
        public string unidade { get; set; }

        public classUnidadePadrao(int id, string unidade_pai, string unidade)
        {
            this.id = id;
            this.unidade_pai = unidade_pai;
            this.unidade = unidade;
        }
    }


}
