/*
 * Carries seven values for one row as a plain data object; nothing in it validates or derives
 * anything.
 */
namespace ViewModel
{
    public class ClassListInfoXmlBaixar
    {
        public int id { get; set; }
        public string cnpj { get; set; }
        public string chave { get; set; }
        public string razao_social { get; set; }
        public string digval { get; set; }
        public string nprotoc { get; set; }
        public int csit_nfe { get; set; }

        /// <summary>
        /// Copies each argument into the property of the same name without checks, so null strings
        /// and any int for csit_nfe are kept as given.
        /// </summary>
        public ClassListInfoXmlBaixar(int id, string cnpj, string chave, string razao_social, string digval, string nprotoc, int csit_nfe)
        {
            this.id = id;
            this.cnpj = cnpj;
            this.chave = chave;
            this.razao_social = razao_social;
            this.digval = digval;
            this.nprotoc = nprotoc;
            this.csit_nfe = csit_nfe;
        }

    }
}
