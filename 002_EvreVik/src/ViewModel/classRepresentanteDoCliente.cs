/*
 * Holds a client's representative, with a commission rate and the representative's due and closing
 * days. RootRepresentanteDoCliente and RowRepresentanteDoCliente mirror a rows array with every
 * value as text.
 */
namespace EvreVik.ViewModel {
    public class classRepresentanteDoCliente {
        public int id { get; set; }
        public string razaosocial { get; set; }
        public decimal comissao { get; set; }
        public int repre_dia_vcto { get; set; }
        public int repre_dia_fechamento { get; set; }

        /// <summary>
        /// Takes repre_dia_vcto before repre_dia_fechamento, the reverse of ClassComissaoDetalhe's
        /// order; both are int, so a swap compiles silently.
        /// </summary>
        public classRepresentanteDoCliente(int id, string razaosocial, decimal comissao, int repre_dia_vcto, int repre_dia_fechamento) {
            this.id = id;
            this.razaosocial = razaosocial;
            this.comissao = comissao;
            this.repre_dia_vcto = repre_dia_vcto;
            this.repre_dia_fechamento = repre_dia_fechamento;
        }
    }

    public class RootRepresentanteDoCliente {
        public RowRepresentanteDoCliente[] rows { get; set; }
    }

    public class RowRepresentanteDoCliente {
        public string id { get; set; }
        public string razaosocial { get; set; }
        public string comissao { get; set; }
        public string repre_dia_vcto { get; set; }
        public string repre_dia_fechamento { get; set; }
    }
}
