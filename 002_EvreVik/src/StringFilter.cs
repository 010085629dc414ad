namespace EvreVik
{
    /// <summary>
    /// A text filter of a product query: the column and the value it must equal
    /// (cad_produto.11 passes new StringFilter("codauxiliar", code) to ConsultaProduto.Select).
    /// </summary>
    public class StringFilter
    {
        public string Campo { get; private set; }
        public string Valor { get; private set; }

        public StringFilter(string Campo, string Valor)
        {
            this.Campo = Campo;
            this.Valor = Valor;
        }
    }
}
