/*
 * Holds one row of twelve values (four ints, three strings and five bools), which the constructor
 * copies unchanged into publicly settable properties. No method here reads or derives any of them.
 */
namespace EvreVik.ViewModel
{
    public class classContaContabil
    {
        public int id { get; set; }
        public int prefixo { get; set; }
        public string codigo_conta { get; set; }
        public string descricao { get; set; }
        public string desc_redu { get; set; }
        public bool grupo_pai { get; set; }
        public int sequencial { get; set; }
        public bool grupo_aux { get; set; }
        /// <summary>
        /// id_pai is a non-nullable int, so a row with no parent still has to carry some integer.
        /// This class does not check that id_pai names an existing id.
        /// </summary>
        public int id_pai { get; set; }
        public bool status { get; set; }
        public bool preferencial { get; set; }
        /// <summary>
        /// pode_excluir is only stored. Nothing in this class refuses a change or removal when it
        /// is false.
        /// </summary>
        public bool pode_excluir { get; set; }

        public classContaContabil(int id, int prefixo, string codigo_conta, string descricao, string desc_redu, bool grupo_pai, int sequencial, bool grupo_aux, int id_pai, bool status, bool preferencial, bool pode_excluir)
        {
            this.id = id;
            this.prefixo = prefixo;
            this.codigo_conta = codigo_conta;
            this.descricao = descricao;
            this.desc_redu = desc_redu;
            this.grupo_pai = grupo_pai;
            this.sequencial = sequencial;
            this.grupo_aux = grupo_aux;
            this.id_pai = id_pai;
            this.status = status;
            this.preferencial = preferencial;
            this.pode_excluir = pode_excluir;
        }

    }

}
