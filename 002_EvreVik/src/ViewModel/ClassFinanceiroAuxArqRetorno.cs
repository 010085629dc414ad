/*
 * Holds one title row: its id and number, the bank code and client name, four decimal amounts,
 * three dates and a status text, all copied by the constructor as given.
 */
using System;

namespace EvreVik.ViewModel
{
    public class ClassFinanceiroAuxArqRetorno
    {

        public int id_titulo { get; set; }
        public string  num_titulo { get; set; }
        public string cod_banco { get; set; }
        public string cliente { get; set; }
        public decimal ValorPagoCredito { get; set; }
        public decimal ValorMulta { get; set; }
        public decimal ValorTitulo { get; set; }
        public decimal ValorJurosDia { get; set; }
        public DateTime DataCredito { get; set; }
        public DateTime DataEmissao { get; set; }
        public DateTime DataVencimeto { get; set; }
        public string status { get; set; }
        /// <summary>
        /// The arguments take four decimals and then three DateTimes in the order credit, issue,
        /// due. Swapping neighbours of the same type still compiles, so callers must keep this
        /// order.
        /// </summary>
        public ClassFinanceiroAuxArqRetorno(int id_titulo, string num_titulo, string cod_banco, string cliente, decimal ValorPagoCredito, decimal ValorMulta, decimal ValorTitulo, decimal ValorJurosDia,DateTime DataCredito, DateTime DataEmissao, DateTime DataVencimeto, string status)
        {
            this.id_titulo = id_titulo;
            this.num_titulo = num_titulo;
            this.cod_banco = cod_banco;
            this.cliente = cliente;
            this.ValorPagoCredito = ValorPagoCredito;
            this.ValorMulta = ValorMulta;
            this.ValorTitulo = ValorTitulo;
            this.ValorJurosDia = ValorJurosDia;
            this.DataCredito = DataCredito;
            this.DataEmissao = DataEmissao;
            this.DataVencimeto = DataVencimeto;
            this.status = status;

        }
    }
}
