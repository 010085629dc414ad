/*
 * Describes parent-child links of a product structure: classEstruturaPCP holds one typed link with
 * parent id and code, child id and code, quantity and flags, and RootEstruturaPCP carries an array
 * of RowEstruturaPCP with the same data as text. RowEstruturaPCP lacks prod_pedido and names the
 * unit unid_uso instead of unidade, so building a classEstruturaPCP from a row takes prod_pedido
 * from elsewhere and parses qtd, peso, ids and flags.
 */
namespace ViewModel
{
    public class classEstruturaPCP
    {
        public string prod_pedido { get; set; }
        /// <summary>
        /// Each link stores the parent both as an int id and as a code string; nothing here keeps
        /// the two consistent.
        /// </summary>
        public int id_pai { get; set; }
        public string cod_pai { get; set; }
        public int id_prod { get; set; }
        public string cod_prod { get; set; }
        public string descricao { get; set; }
        public decimal qtd { get; set; }
        public string unidade { get; set; }
        public decimal peso { get; set; }
        public bool tercerizado { get; set; }
        /// <summary>
        /// contem_estrutura only flags whether the child has its own structure; this class does not
        /// follow it to deeper levels.
        /// </summary>
        public bool contem_estrutura { get; set; }
        public string localizador { get; set; }
        public int ax_padrao { get; set; }
        public bool controlar_estoque { get; set; }

        /// <summary>
        /// Copies the fourteen arguments unchanged, in property order.
        /// </summary>
        public classEstruturaPCP(string prod_pedido, int id_pai, string cod_pai, int id_prod, string cod_prod, string descricao, decimal qtd, string unidade, decimal peso, bool tercerizado, bool contem_estrutura, string localizador, int ax_padrao, bool controlar_estoque)
        {
            this.prod_pedido = prod_pedido;
            this.id_pai = id_pai;
            this.cod_pai = cod_pai;
            this.id_prod = id_prod;
            this.cod_prod = cod_prod;
            this.descricao = descricao;
            this.qtd = qtd;
            this.unidade = unidade;
            this.peso = peso;
            this.tercerizado = tercerizado;
            this.contem_estrutura = contem_estrutura;
            this.localizador = localizador;
            this.ax_padrao = ax_padrao;
            this.controlar_estoque = controlar_estoque;
        }
    }

    public class RootEstruturaPCP
    {
        /// <summary>
        /// Null until assigned.
        /// </summary>
        public RowEstruturaPCP[] rows { get; set; }
    }

    public class RowEstruturaPCP
    {
        public string id_pai { get; set; }
        public string cod_pai { get; set; }
        public string id_prod { get; set; }
        public string cod_prod { get; set; }
        public string descricao { get; set; }
        public string qtd { get; set; }
        public string unid_uso { get; set; }
        public string peso { get; set; }
        public string tercerizado { get; set; }
        public string contem_estrutura { get; set; }
        public string localizador { get; set; }
        public string ax_padrao { get; set; }
        public string controlar_estoque { get; set; }
    }
}
