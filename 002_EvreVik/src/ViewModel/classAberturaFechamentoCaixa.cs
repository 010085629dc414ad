/*
 * Holds one cash-register opening or closing record, with opening, sales and informed amounts,
 * their difference, and dates kept as strings. IsMyValueNegative gives a ready-made flag for
 * styling rows where dif_valor is below zero.
 */
namespace EvreVik.ViewModel {
    public class ClassAberturaFechamentoCaixa {
        public int id { get; set; }
        public int num_caixa { get; set; }
        public string nome_caixa { get; set; }
        public decimal vlr_abertura_caixa { get; set; }
        public decimal vlr_venda { get; set; }
        public decimal vlr_informado { get; set; }
        /// <summary>
        /// Stored as given; the class does not compute it from vlr_informado and vlr_venda, so
        /// callers must keep them consistent.
        /// </summary>
        public decimal dif_valor { get; set; }
        public string tipo { get; set; }
        public string data_abertura { get; set; }
        public string data_fechamento { get; set; }
        public int id_user { get; set; }
        public int id_caixa { get; set; }
        public int id_controle { get; set; }
        public string nome_user { get; set; }
        /// <summary>
        /// Recomputed on every read, so it follows later changes to dif_valor: -0.50 gives true,
        /// while 0 and 3.20 give false.
        /// </summary>
        public bool IsMyValueNegative => (dif_valor < 0);
        public ClassAberturaFechamentoCaixa(int id, int num_caixa, string nome_caixa, decimal vlr_abertura_caixa, decimal vlr_venda, decimal vlr_informado, decimal dif_valor, string tipo, string data_abertura, string data_fechamento, int id_user, int id_caixa, int id_controle, string nome_user) {
            this.id = id;
            this.num_caixa = num_caixa;
            this.nome_caixa = nome_caixa;
            this.vlr_abertura_caixa = vlr_abertura_caixa;
            this.vlr_venda = vlr_venda;
            this.vlr_informado = vlr_informado;
            this.dif_valor = dif_valor;
            this.tipo = tipo;
            this.data_abertura = data_abertura;
            this.data_fechamento = data_fechamento;
            this.id_user = id_user;
            this.id_caixa = id_caixa;
            this.id_controle = id_controle;
            this.nome_user = nome_user;
        }
    }
}
