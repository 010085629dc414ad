/*
 * Holds a client's sales share: its sales, the total and the percentage. vPorcent is taken as
 * given rather than derived from vVenda and vTotal, so the caller must supply all three
 * consistently.
 */
namespace EvreVik.ViewModel {
    public class classClienteParticipacao {
        public int id_clifor { get; set; }
        public string razaosocial { get; set; }
        public decimal vVenda { get; set; }
        public decimal vTotal { get; set; }
        public decimal vPorcent { get; set; }


        public classClienteParticipacao(int id_clifor, string razaosocial, decimal vVenda, decimal vTotal, decimal vPorcent ) {
            this.id_clifor = id_clifor;
            this.razaosocial = razaosocial;
            this.vVenda = vVenda;
            this.vTotal = vTotal;
            this.vPorcent = vPorcent;
        }
    }
}
