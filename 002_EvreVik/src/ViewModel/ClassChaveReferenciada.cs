/*
 * Holds one referenced key record: integer ids, an unsigned num_nfce that cannot hold negative
 * values, and chave_nfe as text, all set together by the constructor.
 */
namespace EvreVik.ViewModel {
    public class ClassChaveReferenciada {
        public int id { get; set; }
        public int id_nfe { get; set; }
        public uint num_nfce { get; set; }
        public string chave_nfe { get; set; }
        public int id_clifor { get; set; }

        public ClassChaveReferenciada(int id, int id_nfe, uint num_nfce, string chave_nfe, int id_clifor) {
            this.id = id;
            this.id_nfe = id_nfe;
            this.num_nfce = num_nfce;
            this.chave_nfe = chave_nfe;
            this.id_clifor = id_clifor;
        }
    }
}
