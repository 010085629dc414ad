/*
 * Declares the same kind of row in two shapes. classEndEntrega uses int id and id_nfe.
 * RowEndEntrega holds every value as a string, and RootEndEntrega wraps those rows in an array. A
 * RowEndEntrega's id and id_nfe must be parsed to int before they can reach the classEndEntrega
 * constructor, while the shared text fields pass across as they are.
 */
namespace EvreVik.ViewModel
{
   public class classEndEntrega
    {
        public int id { get; set; }
        public int id_nfe { get; set; }
        public string cnpj_cpf { get; set; }
        public string logradouro { get; set; }
        public string numero { get; set; }
        public string complemento { get; set; }
        public string bairro { get; set; }
        public string c_municipio { get; set; }
        public string x_municipio { get; set; }
        public string uf { get; set; }

        public classEndEntrega(int id, int id_nfe, string cnpj_cpf, string logradouro, string numero, string complemento, string bairro, string c_municipio, string x_municipio, string uf)
        {
            this.id = id;
            this.id_nfe = id_nfe;
            this.cnpj_cpf = cnpj_cpf;
            this.logradouro = logradouro;
            this.numero = numero;
            this.complemento = complemento;
            this.bairro = bairro;
            this.c_municipio = c_municipio;
            this.x_municipio = x_municipio;
            this.uf = uf;

        }
    }
    public class RootEndEntrega
    {
        /// <summary>
        /// rows is a plain array that may be null or empty. Nothing here guards either case, and
        /// iterating a null rows throws NullReferenceException.
        /// </summary>
        public RowEndEntrega[] rows { get; set; }
    }

    public class RowEndEntrega
    {
        public string id { get; set; }
        public string id_nfe { get; set; }
        /// <summary>
        /// id_clifor and tipo have no matching property in classEndEntrega, so a classEndEntrega
        /// built from this row cannot keep them.
        /// </summary>
        public string id_clifor { get; set; }
        public string cnpj_cpf { get; set; }
        public string logradouro { get; set; }
        public string numero { get; set; }
        public string complemento { get; set; }
        public string bairro { get; set; }
        public string c_municipio { get; set; }
        public string x_municipio { get; set; }
        public string uf { get; set; }
        public string tipo { get; set; }

    }
}
