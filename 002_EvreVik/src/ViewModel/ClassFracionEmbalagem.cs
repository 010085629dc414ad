/*
 * Holds one packaging line of a product: its own id, the product id, code and description, the
 * barra text, a decimal quantity and a unit. The constructor stores each value without checks.
 */
namespace EvreVik.ViewModel
{
    public class ClassFracionEmbalagem
    {
        public int id { get; set; }
        public int id_prod { get; set; }
        public string codigo_prod { get; set; }
        public string descricao { get; set; }
        public string barra { get; set; }
        public decimal qtd { get; set; }
        public string unidade { get; set; }

        public ClassFracionEmbalagem(int id, int id_prod, string codigo_prod, string descricao, string barra, decimal qtd, string unidade)
        {
            this.id = id;
            this.id_prod = id_prod;
            this.codigo_prod = codigo_prod;
            this.descricao = descricao;
            this.barra = barra;
            this.qtd = qtd;
            this.unidade = unidade;
        }
    }
}
