/*
 * Links a client to a representative with a commission rate. classClienteRepresentante holds typed
 * values, while RootClienteRepresentante and RowClienteRepresentante mirror a rows array in which
 * every field, even the ids and comissao, is a string.
 */
namespace EvreVik.ViewModel {
    public class classClienteRepresentante {
        public int id { get; set; }
        public int id_representante { get; set; }
        public int id_clifor { get; set; }
        public string cnpj_cpf { get; set; }
        public string razaosocial { get; set; }
        public decimal comissao { get; set; }

        public classClienteRepresentante(int id, int id_representante, int id_clifor, string cnpj_cpf, string razaosocial, decimal comissao) {
            this.id = id;
            this.id_representante = id_representante;
            this.id_clifor = id_clifor;
            this.cnpj_cpf = cnpj_cpf;
            this.razaosocial = razaosocial;
            this.comissao = comissao;
        }
    }

    public class RootClienteRepresentante {
        public RowClienteRepresentante[] rows { get; set; }
    }

    /// <summary>
    /// Values stay strings here, so turning comissao into a decimal must respect the text's decimal
    /// separator, as in 2.5 versus 2,5.
    /// </summary>
    public class RowClienteRepresentante {
        public string id { get; set; }
        public string id_representante { get; set; }
        public string id_clifor { get; set; }
        public string cnpj_cpf { get; set; }
        public string razaosocial { get; set; }
        public string comissao { get; set; }
    }
}
