/*
 * Holds one client's outsourcing terms, keyed by id_clifor with its razaosocial. The terms are
 * stored as two parallel trios of values, one for color and one for mono.
 */
namespace EvreVik.ViewModel
{
    public class ClassOutsourcing
    {
        public int id { get; set; }
        public int id_clifor { get; set; }
        public string razaosocial { get; set; }
        /// <summary>
        /// qtd_franq is an int here, while ClassOutsourcingGrupo and ClassOutsourcingImp hold
        /// qtd_franq as decimal.
        /// </summary>
        public int color_qtd_franq { get; set; }
        public decimal color_vlr_franquia { get; set; }
        public decimal color_vlr_ex_imp { get; set; }
        public int mono_qtd_franq { get; set; }
        public decimal mono_vlr_franquia { get; set; }
        public decimal mono_vlr_ex_imp { get; set; }

        /// <summary>
        /// Takes the color trio (quantity, vlr_franquia, vlr_ex_imp) first, then the mono trio in
        /// the same order. The decimal pairs could be swapped without a compile error.
        /// </summary>
        public ClassOutsourcing(int id, int id_clifor, string razaosocial, int color_qtd_franq, decimal color_vlr_franquia,
                                decimal color_vlr_ex_imp, int mono_qtd_franq, decimal mono_vlr_franquia, decimal mono_vlr_ex_imp)
        {
            this.id = id;
            this.id_clifor = id_clifor;
            this.razaosocial = razaosocial;
            this.color_qtd_franq = color_qtd_franq;
            this.color_vlr_franquia = color_vlr_franquia;
            this.color_vlr_ex_imp = color_vlr_ex_imp;
            this.mono_qtd_franq = mono_qtd_franq;
            this.mono_vlr_franquia = mono_vlr_franquia;
            this.mono_vlr_ex_imp = mono_vlr_ex_imp;
        }
    }
}
