/*
 * Holds one sales commission row in which every column, including ids, amounts, dates and
 * flg_pago, is a string. There is no constructor, so values are set through the properties, and
 * any parsing is left to whoever reads the row.
 */
using System;

namespace EvreVik.ViewModel
{
    public class RowComissaoVendas
    {
        public String id_comissao { get; set; }
        public string id_representante { get; set; }
        public string id_clifor { get; set; }
        public string id_nfe { get; set; }
        public string comissao { get; set; }
        public string valor_venda { get; set; }
        public string valor_comissao { get; set; }
        public string data_venda { get; set; }
        public string data_vencimento { get; set; }
        public string flg_pago { get; set; }
    }
}
