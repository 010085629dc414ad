/*
 * Shapes for titles. classTitulosReceber is the typed view: source-document ids, amounts, dates,
 * status flags, party-role flags and image strings, all filled through its 41-parameter
 * constructor. RootTitulosReceber/RowTitulosReceber and RootobjectCadTitulo/RowCadTitulo each wrap
 * a rows array of all-string records. The first pair matches the typed view, and the second a
 * title record with extra month, year and cash-session fields. Those strings must be converted to
 * int, decimal, bool and DateTime to fill the typed class.
 */
using System;

namespace EvreVik.ViewModel
{
    public class classTitulosReceber
    {
        public string imgCheck { get; set; }
        public string imgPago { get; set; }
        public int id { get; set; }
        public int id_clifor { get; set; }
        /// <summary>
        /// id_nf, id_nfentrada, id_nfs and id_avulso are separate source-document ids. Being int,
        /// none of them can be null, so a title without that kind of source still needs a number
        /// here.
        /// </summary>
        public int id_nf { get; set; }
        public int id_nfentrada { get; set; }
        public int id_nfs { get; set; }
        public int id_avulso { get; set; }
        public int num_nfe { get; set; }
        public int num_serie_nf { get; set; }
        public string razaosocial { get; set; }
        public string ndup { get; set; }
        /// <summary>
        /// data_lancamento and dvenc are DateTime while data_baixa is a string, so only data_baixa
        /// can be null or empty.
        /// </summary>
        public DateTime data_lancamento { get; set; }
        public DateTime dvenc { get; set; }
        /// <summary>
        /// vdup, vJuros, vDesconto and vpago are independent decimals; this class computes no total
        /// or balance.
        /// </summary>
        public decimal vdup { get; set; }
        public string data_baixa { get; set; }
        /// <summary>
        /// dias_atrazo and atrazado are both stored as given; nothing here derives them from dvenc.
        /// </summary>
        public int dias_atrazo { get; set; }      
        public bool pago { get; set; }        
        public string tipo_titulo { get; set; }        
        public decimal vJuros { get; set; }        
        public decimal vDesconto { get; set; }        
        public decimal vpago { get; set; }        
        public bool cancelado { get; set; }        
        /// <summary>
        /// baixar, imgCheck, imgPago and atrazado have no counterpart in RowTitulosReceber, so they
        /// must be set from something other than the row.
        /// </summary>
        public bool baixar { get; set; }        
        public int metodpag { get; set; }
        public bool protestado { get; set; }        
        public int id_conta_contabil { get; set; }        
        public string obs { get; set; }
        public string cod_banco { get; set; }
        public int id_carteira { get; set; }
        public int indpag { get; set; }
        public bool atrazado { get; set; }
        public bool cad_cliente { get; set; }
        public bool cad_fornecedor { get; set; }
        public bool cad_transportador { get; set; }
        public bool cad_representante { get; set; }
        public bool cad_funcionario { get; set; }
        public string metodpag_nfe { get; set; }
        public string xPag { get; set; }
        public bool gerou_boleto { get; set; }
        public string boleto_aceito { get; set; }



        /// <summary>
        /// Copies the 41 arguments in declaration order with no checks. Many neighbours share a
        /// type, such as the run of ints and the five cad_ flags, so a swapped argument compiles
        /// silently.
        /// </summary>
        public classTitulosReceber(string imgCheck, string imgPago, int id, int id_clifor, int id_nf, int id_nfentrada, int id_nfs, int id_avulso, int num_nfe, int num_serie_nf, string razaosocial, string ndup, DateTime data_lancamento, DateTime dvenc, decimal vdup, string data_baixa, int dias_atrazo,
            bool pago, string tipo_titulo, decimal vJuros, decimal vDesconto, decimal vpago, bool cancelado, bool baixar, int metodpag, bool protestado, int id_conta_contabil, string obs, string cod_banco, int id_carteira, int indpag, bool atrazado, bool cad_cliente, bool cad_fornecedor, bool cad_transportador, bool cad_representante, bool cad_funcionario, string metodpag_nfe, string xPag, bool gerou_boleto, string boleto_aceito)
        {
            this.imgCheck = imgCheck;
            this.imgPago = imgPago;
            this.id = id;
            this.id_clifor = id_clifor;
            this.id_nf = id_nf;
            this.id_nfentrada = id_nfentrada;
            this.id_nfs = id_nfs;
            this.id_avulso = id_avulso;
            this.num_nfe = num_nfe;
            this.num_serie_nf = num_serie_nf;
            this.razaosocial = razaosocial;
            this.ndup = ndup;
            this.data_lancamento = data_lancamento;
            this.dvenc = dvenc;
            this.vdup = vdup;
            this.data_baixa = data_baixa;
            this.dias_atrazo = dias_atrazo;
            this.pago = pago;
            this.tipo_titulo = tipo_titulo;
            this.vJuros = vJuros;
            this.vDesconto = vDesconto;
            this.vpago = vpago;
            this.cancelado = cancelado;
            this.baixar = baixar;
            this.metodpag = metodpag;
            this.protestado = protestado;
            this.id_conta_contabil = id_conta_contabil;
            this.obs = obs;
            this.cod_banco = cod_banco;
            this.id_carteira = id_carteira;
            this.indpag = indpag;
            this.atrazado = atrazado;
            this.cad_cliente = cad_cliente;
            this.cad_fornecedor = cad_fornecedor;
            this.cad_transportador = cad_transportador;
            this.cad_representante = cad_representante;
            this.cad_funcionario = cad_funcionario;
            this.metodpag_nfe = metodpag_nfe;
            this.xPag = xPag;
            this.gerou_boleto = gerou_boleto;
            this.boleto_aceito = boleto_aceito;
        }
    }

    public class RootTitulosReceber
    {
        public RowTitulosReceber[] rows { get; set; }
    }

    /// <summary>
    /// Row names mostly mirror the typed class, but juros, desconto and xpag map to vJuros,
    /// vDesconto and xPag. Numbers, dates and flags all arrive as text.
    /// </summary>
    public class RowTitulosReceber
    {
        public string id { get; set; }
        public string id_nf { get; set; }
        public string id_nfentrada { get; set; }
        public string id_nfs { get; set; }
        public string id_avulso { get; set; }
        public string num_nfe { get; set; }       
        public string num_serie_nf { get; set; }
        public string id_clifor { get; set; }
        public string razaosocial { get; set; }
        public string ndup { get; set; }
        public string data_lancamento { get; set; }
        public string dvenc { get; set; }
        public string vdup { get; set; }
        /// <summary>
        /// data_baixa is a string in both shapes, so it passes across without conversion.
        /// </summary>
        public string data_baixa { get; set; }
        public string juros { get; set; }
        public string desconto { get; set; }
        public string vpago { get; set; }
        public string cancelado { get; set; }
        public string metodpag { get; set; }
        public string protestado { get; set; }
        public string id_conta_contabil { get; set; }
        public string obs { get; set; }
        public string cod_banco { get; set; }
        public string id_carteira { get; set; }
        public string dias_atrazo { get; set; }
        public string pago { get; set; }
        public string tipo_titulo { get; set; }
        public string indpag { get; set; }
        public string cad_cliente { get; set; }
        public string cad_fornecedor { get; set; }
        public string cad_transportador { get; set; }
        public string cad_representante { get; set; }
        public string cad_funcionario { get; set; }
        public string metodpag_nfe { get; set; }
        public string xpag { get; set; }
        public string gerou_boleto { get; set; }
        public string boleto_aceito { get; set; }

    }


    /// <summary>
    /// A separate wrapper for a fuller title record; its rows differ from RowTitulosReceber and are
    /// not interchangeable.
    /// </summary>
    public class RootobjectCadTitulo
    {
        public RowCadTitulo[] rows { get; set; }

       
    }

    /// <summary>
    /// Has fields that RowTitulosReceber lacks (id_prazo, mes_baixa, ano_baixa, mes_lanc, ano_lanc,
    /// id_abertura_cx). It lacks razaosocial, dias_atrazo, the cad_ flags, gerou_boleto and
    /// boleto_aceito.
    /// </summary>
    public class RowCadTitulo
    {
        public string id { get; set; }
        public string id_clifor { get; set; }
        public string id_nf { get; set; }
        public string ndup { get; set; }
        public string dvenc { get; set; }
        public string vdup { get; set; }
        public string tipo_titulo { get; set; }
        public string data_lancamento { get; set; }
        public string juros { get; set; }
        public string desconto { get; set; }
        public string vpago { get; set; }
        public string metodpag { get; set; }
        public string data_baixa { get; set; }
        public string cancelado { get; set; }
        public string pago { get; set; }
        public string protestado { get; set; }
        public string id_conta_contabil { get; set; }
        public string num_nfe { get; set; }
        public string num_serie_nf { get; set; }
        public string obs { get; set; }
        public string cod_banco { get; set; }
        public string id_carteira { get; set; }
        public string id_prazo { get; set; }
        public string metodpag_nfe { get; set; }
        public string indpag { get; set; }
        /// <summary>
        /// Month and year values are carried as separate strings next to the full data_baixa and
        /// data_lancamento values.
        /// </summary>
        public string mes_baixa { get; set; }
        public string ano_baixa { get; set; }
        public string mes_lanc { get; set; }
        public string ano_lanc { get; set; }
        public string id_abertura_cx { get; set; }
        public string id_nfs { get; set; }
        public string id_nfentrada { get; set; }
        public string id_avulso { get; set; }
        public string xpag { get; set; }

    }
}
