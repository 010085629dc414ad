/*
 * Carries one product line's price, quantity and tax figures as a plain mutable record. The
 * constructor copies each argument into the property of the same name and does nothing else. No
 * value is computed here: icms_vbc 100 and picms 18 passed with vicms 0 leave vicms at 0, so any
 * amounts must be worked out before construction or written to the properties afterwards.
 */
namespace EvreVik.ViewModel
{
    public class classDadosCalcImpostoProd
    {
        public decimal val_unit { get; set; }
        public decimal qtd { get; set; }
        public decimal ipi_bc { get; set; }
        /// <summary>
        /// Held as a string while the other rate-like fields are decimal, so arithmetic on it needs
        /// a parse first. classNFeProduto also declares this field as a string, so the value passes
        /// between the two without conversion.
        /// </summary>
        public string ipi_pipi { get; set; }
        public decimal ipi_vipi { get; set; }
        public decimal pis_vbc { get; set; }
        public decimal pis_ppis { get; set; }
        public decimal pis_vpis { get; set; }
        public decimal cofins_vbc { get; set; }
        public decimal cofins_pcofins { get; set; }
        public decimal cofins_vcofins { get; set; }
        public decimal icms_vbc { get; set; }
        public decimal picms { get; set; }
        public decimal picmsst { get; set; }
        public decimal vicms { get; set; }
        public decimal vbcst { get; set; }
        public decimal pmvast { get; set; }
        public decimal predbc { get; set; }
        public decimal predbcst { get; set; }
        public decimal vicmsst { get; set; }
        public decimal vseg { get; set; }
        public decimal vfrete { get; set; }
        public decimal voutro { get; set; }
        public decimal vii { get; set; }
        public decimal vdesc { get; set; }
        public decimal valor_total_trib { get; set; }
        public string cst { get; set; }

        /// <summary>
        /// The parameter order does not follow the property order: vseg, vfrete, voutro, vii and
        /// vdesc come right after vicms, and vbcst through vicmsst follow them. Most parameters are
        /// decimal, so swapping two positional arguments still compiles and silently stores values
        /// in the wrong properties; named arguments avoid this.
        /// </summary>
        public classDadosCalcImpostoProd(decimal val_unit, decimal qtd, decimal ipi_bc, string ipi_pipi, decimal ipi_vipi, decimal pis_vbc, decimal pis_ppis, decimal pis_vpis, decimal cofins_vbc, decimal cofins_pcofins, decimal cofins_vcofins, decimal icms_vbc, decimal picms, decimal picmsst, decimal vicms, decimal vseg, decimal vfrete, decimal voutro, decimal vii, decimal vdesc, decimal vbcst, decimal pmvast, decimal predbc, decimal predbcst, decimal vicmsst, decimal valor_total_trib, string cst)
        {
            this.val_unit = val_unit;
            this.qtd = qtd;
            this.ipi_bc = ipi_bc;
            this.ipi_pipi = ipi_pipi;
            this.ipi_vipi = ipi_vipi;
            this.pis_vbc = pis_vbc;
            this.pis_ppis = pis_ppis;
            this.pis_vpis = pis_vpis;
            this.cofins_vbc = cofins_vbc;
            this.cofins_pcofins = cofins_pcofins;
            this.cofins_vcofins = cofins_vcofins;
            this.icms_vbc = icms_vbc;
            this.picms = picms;
            this.picmsst = picmsst;
            this.vicms = vicms;
            this.vbcst = vbcst;
            this.pmvast = pmvast;
            this.predbc = predbc;
            this.predbcst = predbcst;
            this.vicmsst = vicmsst;
            this.vseg = vseg;
            this.vfrete = vfrete;
            this.voutro = voutro;
            this.vii = vii;
            this.vdesc = vdesc;
            this.valor_total_trib = valor_total_trib;
            this.cst = cst;
        }
    }
}
