/*
 * Holds one sales commission entry that ties a representative, a client and an invoice to a rate,
 * sale and commission amounts, dates and a paid flag. RootComissaoVendas wraps a rows array for
 * deserialization.
 */
using System;

namespace EvreVik.ViewModel {
    public class classComissaoVendas {
        public int id_comissao { get; set; }
        public int id_representante { get; set; }
        public int id_clifor { get; set; }
        public int id_nfe { get; set; }
        public decimal comissao { get; set; }
        public decimal valor_venda { get; set; }
        /// <summary>
        /// valor_comissao is stored as given, not computed from comissao and valor_venda, so the
        /// caller must keep the three consistent.
        /// </summary>
        public decimal valor_comissao { get; set; }
        public DateTime data_venda { get; set; }
        public DateTime data_vencimento { get; set; }
        public bool flg_pago { get; set; }

        public classComissaoVendas(int id_comissao, int id_representante, int id_clifor, int id_nfe, decimal comissao, decimal valor_venda, decimal valor_comissao, DateTime data_venda, DateTime data_vencimento, bool flg_pago) {
            this.id_comissao = id_comissao;
            this.id_representante = id_representante;
            this.id_clifor = id_clifor;
            this.id_nfe = id_nfe;
            this.comissao = comissao;
            this.valor_venda = valor_venda;
            this.valor_comissao = valor_comissao;
            this.data_venda = data_venda;
            this.data_vencimento = data_vencimento;
            this.flg_pago = flg_pago;
        }
    }

    public class RootComissaoVendas {
        public RowComissaoVendas[] rows { get; set; }
    }
}
