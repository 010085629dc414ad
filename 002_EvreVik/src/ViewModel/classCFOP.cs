/*
 * Carries seven values for one record, four ints and three strings. The constructor copies each
 * argument into the same-named public property without validating it, so zero or null values are
 * kept as given.
 */
namespace EvreVik.ViewModel
{
    public class classCFOP
    {
        public int id { get; set; }
        public int codigo { get; set; }
        public string descricao { get; set; }
        public int cfopentrada { get; set; }
        public int tipo { get; set; }
        public string aplicacao { get; set; }
        public string status { get; set; }


        /// <summary>
        /// Parameters follow the property declaration order. id, codigo, cfopentrada and tipo are
        /// all int, so two of them swapped by mistake still compile.
        /// </summary>
        public classCFOP(int id, int codigo, string descricao, int cfopentrada, int tipo, string aplicacao, string status)
        {
            this.id = id;
            this.codigo = codigo;
            this.descricao = descricao;
            this.cfopentrada = cfopentrada;
            this.tipo = tipo;
            this.aplicacao = aplicacao;
            this.status = status;
        }
    }
}
