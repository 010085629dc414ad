/*
 * Plain data holders for titles and for the figures in financial summaries: monthly and daily
 * totals, cash flow, sales and purchase totals, ledger account values and unconfirmed bank slips.
 * The types come in two shapes. Root/Row pairs wrap a rows array whose fields are all strings, so
 * any number or date in them has to be parsed by whoever reads them. The other classes hold typed
 * values and are filled through a constructor that copies each argument into the property of the
 * same name. No type here has behaviour or state beyond its own properties.
 */
using System;
using System.Windows;
using System.Net.Http;
using EvreVik.classWebServiceRestFull;

namespace EvreVik.ViewModel
{
    /// <summary>
    /// One title record with every column passed to a single constructor; there is no parameterless
    /// constructor, so code that builds one must supply all 25 values in the listed order.
    /// </summary>
    public class classCadastroTitulo
    {
        public int id { get; set; }
        public int id_clifor { get; set; }
        public int id_nf { get; set; }
        /// <summary>
        /// uint, so a negative number cannot be stored and a signed source value needs an explicit
        /// conversion before it is passed in.
        /// </summary>
        public uint num_nfe { get; set; }
        public int num_serie_nf { get; set; } = 0;
        public string ndup { get; set; }
        public DateTime data_lancamento { get; set; }
        public DateTime dvenc { get; set; }
        public decimal vdup { get; set; }
        public string tipo_titulo { get; set; }
        public int id_conta_contabil { get; set; }
        public string obs { get; set; }
        public bool cancelado { get; set; }
        public int metodpag { get; set; }
        public string cod_banco { get; set; }
        public int id_carteira { get; set; }
        public int id_prazoPag { get; set; }
        public string metodpag_nfe { get; set; }
        public int indpag { get; set; }
        public bool pago { get; set; }
        public int id_nfs { get; set; }
        public int id_nfentrada { get; set; }
        public int id_avulso { get; set; }
        public decimal desconto { get; set; }
        public string xpag { get; set; }
        /// <summary>
        /// Parameters follow the property order above; many neighbours share a type (id_clifor and
        /// id_nf, or id_nfs, id_nfentrada and id_avulso), so swapping two of them still compiles
        /// and silently stores the values in the wrong fields.
        /// </summary>
        public classCadastroTitulo(int id, int id_clifor, int id_nf, uint num_nfe, int num_serie_nf, string ndup, DateTime data_lancamento
            , DateTime dvenc, decimal vdup, string tipo_titulo, int id_conta_contabil, string obs, bool cancelado
            , int metodpag, string cod_banco, int id_carteira, int id_prazoPag, string metodpag_nfe, int indpag, bool pago
            , int id_nfs, int id_nfentrada, int id_avulso, decimal desconto, string xpag)
        {
            this.id = id;
            this.id_clifor = id_clifor;
            this.id_nf = id_nf;
            this.num_nfe = num_nfe;
            this.num_serie_nf = num_serie_nf;
            this.ndup = ndup;
            this.data_lancamento = data_lancamento;
            this.dvenc = dvenc;
            this.vdup = vdup;
            this.tipo_titulo = tipo_titulo;
            this.id_conta_contabil = id_conta_contabil;
            this.obs = obs;
            this.cancelado = cancelado;
            this.metodpag = metodpag;
            this.cod_banco = cod_banco;
            this.id_carteira = id_carteira;
            this.id_prazoPag = id_prazoPag;
            this.metodpag_nfe = metodpag_nfe;
            this.indpag = indpag;
            this.pago = pago;
            this.id_nfs = id_nfs;
            this.id_nfentrada = id_nfentrada;
            this.id_avulso = id_avulso;
            this.desconto = desconto;
            this.xpag = xpag;
        }
    }
    /// <summary>
    /// Typed total for one month; mes is an int here, while Row.mes holds the same kind of value as
    /// a string.
    /// </summary>
    public class AgrupamentoReceber
    {
        public int mes { get; set; }
        public decimal total { get; set; }

        public AgrupamentoReceber(int mes, decimal total)
        {
            this.mes = mes;
            this.total = total;
        }
    }
    /// <summary>
    /// Same shape as AgrupamentoReceber, keyed by day of month instead of month.
    /// </summary>
    public class AgrupamentoDia
    {
        public int dia { get; set; }
        public decimal total { get; set; }

        public AgrupamentoDia(int dia, decimal total)
        {
            this.dia = dia;
            this.total = total;
        }
    }
    /// <summary>
    /// Daily total split further by payment method, carrying both the method's numeric id and its
    /// text so the two never need a separate lookup.
    /// </summary>
    public class FatDiarioDetalhe
    {
        public int dia { get; set; }
        public decimal total { get; set; }
        public int id_metodo { get; set; }
        public string metodo { get; set; }
        public FatDiarioDetalhe(int dia, decimal total, int id_metodo, string metodo)
        {
            this.dia = dia;
            this.total = total;
            this.id_metodo = id_metodo;
            this.metodo = metodo;
        }
    }
    /// <summary>
    /// Wrapper for a rows array of month/total pairs; rows stays null until something assigns it,
    /// so readers must check it before looping.
    /// </summary>
    public class RootobjectAgrup
    {
        public Row[] rows { get; set; }
    }

    /// <summary>
    /// Declares no constructor and so keeps the parameterless one, which lets it be filled through
    /// setters, unlike the typed classes that require every value up front.
    /// </summary>
    public class Row
    {
        public string mes { get; set; }
        public string total { get; set; }
    }
    /// <summary>
    /// Constructor order is saldo then mes, the reverse of AgrupamentoReceber, which takes mes
    /// first.
    /// </summary>
    public class fluxoCaixa
    {
        public decimal saldo { get; set; }
        public int mes { get; set; }
        public fluxoCaixa(decimal saldo, int mes)
        {
            this.saldo = saldo;
            this.mes = mes;
        }
    }
    public class RootFluxoCaixa
    {
        public RowFluxoCaixa[] rows { get; set; }
    }

    /// <summary>
    /// Keeps mes and ano apart as strings, so the same month in two different years stays distinct
    /// until both are parsed.
    /// </summary>
    public class RowFluxoCaixa
    {
        public string mes { get; set; }
        public string ano { get; set; }
        public string realizado { get; set; }
    }
    public class RootEntrada
    {
        public RowEntrada[] rows { get; set; }
    }

    /// <summary>
    /// Same three string fields as RowSaida; the two types differ only by name.
    /// </summary>
    public class RowEntrada
    {
        public string valor { get; set; }
        public string mes { get; set; }
        public string ano { get; set; }
    }
    public class RootSaida
    {
        public RowSaida[] rows { get; set; }
    }

    public class RowSaida
    {
        public string valor { get; set; }
        public string mes { get; set; }
        public string ano { get; set; }
    }
    /// <summary>
    /// Typed monthly total; the constructor takes the amount first and the month second, and
    /// TotalCompras below has the same shape.
    /// </summary>
    public class TotalVendas
    {
        public decimal vdup { get; set; }
        public int mes { get; set; }

        public TotalVendas(decimal vdup, int mes)
        {
            this.vdup = vdup;
            this.mes = mes;
        }
    }
    public class RootTotalVendas
    {
        public RowTotalVendas[] rows { get; set; }
    }

    public class RowTotalVendas
    {
        public string vdup { get; set; }
        public string mes { get; set; }
    }
    public class TotalCompras
    {
        public decimal vdup { get; set; }
        public int mes { get; set; }

        public TotalCompras(decimal vdup, int mes)
        {
            this.vdup = vdup;
            this.mes = mes;
        }
    }

    public class RootTotalCompras
    {
        public RowTotalCompras[] rows { get; set; }
    }

    public class RowTotalCompras
    {
        public string vdup { get; set; }
        public string mes { get; set; }
    }
    /// <summary>
    /// Holds the amount twice, as the decimal valor and as the caller-supplied text
    /// descricao_valor; the constructor does not derive one from the other, so the two can
    /// disagree.
    /// </summary>
    public class ClassContasContabil
    {
        public decimal valor { get; set; }
        public string descricao { get; set; }
        public string descricao_valor { get; set; }
        public int mes { get; set; }
        public int ano { get; set; }

        public ClassContasContabil(decimal valor, string descricao, string descricao_valor,  int mes, int ano)
        {
            this.valor = valor;
            this.descricao = descricao;
            this.descricao_valor = descricao_valor;
            this.mes = mes;
            this.ano = ano;
        }
    }

    public class RootgContasContabil
    {
        public RowgContasContabil[] rows { get; set; }
    }

    /// <summary>
    /// Has no descricao_valor, so that value has to be produced by whatever code builds a
    /// ClassContasContabil from this row.
    /// </summary>
    public class RowgContasContabil
    {
        public string valor { get; set; }
        public string descricao { get; set; }
        public string mes { get; set; }
        public string ano { get; set; }
    }
    public class RootAnoVencDup
    {
        public RowAnoVencDup[] rows { get; set; }
    }

    /// <summary>
    /// Carries only a year, as text.
    /// </summary>
    public class RowAnoVencDup
    {
        public string ano { get; set; }
    }
    public class RootgDespVsReceita
    {
        public RowgDespVsReceita[] rows { get; set; }
    }

    /// <summary>
    /// All four values, including percent and the account id, arrive as strings and are not
    /// converted here.
    /// </summary>
    public class RowgDespVsReceita
    {
        public string tot_pagar { get; set; }
        public string id_conta_contabil { get; set; }
        public string percent { get; set; }
        public string desc_conta { get; set; }
    }

    /// <summary>
    /// The due date is named data_venc here but dvenc in classCadastroTitulo; code that copies
    /// between the two has to map the names itself.
    /// </summary>
    public class ClassListBoletoNaoConfirmado
    {
        public int id_titulo { get; set; }
        public uint num_nfe { get; set; }
        public string ndup { get; set; }
        public string razaosocial { get; set; }
        public decimal vdup { get; set; }
        public DateTime data_lancamento { get; set; }
        public DateTime data_venc { get; set; }

        public ClassListBoletoNaoConfirmado(int id_titulo, uint num_nfe, string ndup, string razaosocial, decimal vdup, DateTime data_lancamento, DateTime data_venc)
        {
            this.id_titulo = id_titulo;
            this.num_nfe = num_nfe;
            this.ndup = ndup;
            this.razaosocial = razaosocial;
            this.vdup = vdup;
            this.data_lancamento = data_lancamento;
            this.data_venc = data_venc;
        }
    }
}
