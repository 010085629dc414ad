/*
 * Holds twelve values in public properties, each copied unchanged by the constructor; nothing is
 * validated or derived.
 */
namespace EvreVik.NFSe {
    public class classServicosCliente {
        public int id { get; set; }
        public int id_clifor { get; set; }
        public int id_servico { get; set; }
        public int cod_servico { get; set; }
        public int lei { get; set; }
        public string descricao { get; set; }
        public int codcidade { get; set; }
        public string uf { get; set; }
        /// <summary>
        /// alicota_iss, valor_servico and valor_desconto are plain decimals with no range check. A
        /// negative figure, or a valor_desconto larger than valor_servico, is stored as given.
        /// </summary>
        public decimal alicota_iss { get; set; }
        public decimal valor_servico { get; set; }
        public decimal valor_desconto { get; set; }
        public string unidade { get; set; }

        public classServicosCliente(int id, int id_clifor, int id_servico, int cod_servico, int lei, string descricao, int codcidade, string uf, decimal alicota_iss, decimal valor_servico, decimal valor_desconto, string unidade) {
            this.id = id;
            this.id_clifor = id_clifor;
            this.id_servico = id_servico;
            this.cod_servico = cod_servico;
            this.lei = lei;
            this.descricao = descricao;
            this.codcidade = codcidade;
            this.uf = uf;
            this.alicota_iss = alicota_iss;
            this.valor_servico = valor_servico;
            this.valor_desconto = valor_desconto;
            this.unidade = unidade;
        }
    }
}
