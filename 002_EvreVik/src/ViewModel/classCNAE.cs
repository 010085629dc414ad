/*
 * classCNAE is the typed form, with an int id and a bool ativo. RootCNAE and RowCNAE mirror a rows
 * array whose values are all strings, so they need conversion before a classCNAE can be built.
 */
namespace EvreVik.ViewModel {
    public class classCNAE {
        public int id { get; set; }
        public string descricao { get; set; }
        public bool ativo { get; set; }

        public classCNAE(int id, string descricao, bool ativo) {
            this.id = id;
            this.descricao = descricao;
            this.ativo = ativo;
        }
    }

    public class RootCNAE {
        public RowCNAE[] rows { get; set; }
    }

    public class RowCNAE {
        public string id { get; set; }
        public string descricao { get; set; }
        public string ativo { get; set; }
    }
}
