/*
 * Links an id_clifor to its cnpj_cpf and razaosocial under this row's own id; the constructor only
 * copies the four values.
 */
namespace EvreVik.ViewModel
{
    public class ClassParticipanteNFe
    {
        public int id { get; set; }
        public int id_clifor { get; set; }
        public string cnpj_cpf { get; set; }
        public string razaosocial { get; set; }

        public ClassParticipanteNFe(int id, int id_clifor, string cnpj_cpf, string razaosocial)
        {
            this.id = id;
            this.id_clifor = id_clifor;
            this.cnpj_cpf = cnpj_cpf;
            this.razaosocial = razaosocial;
        }
    }
}
