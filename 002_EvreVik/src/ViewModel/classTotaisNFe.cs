/*
 * Holds the totals of one invoice as decimals, copied unchanged by a constructor that takes one
 * argument per property in declaration order. Nothing is summed or checked here. tot_vnf is stored
 * as passed, so it agrees with totalproduto, vdesc, vfrete and the other parts only if the caller
 * made it so.
 */
namespace EvreVik.ViewModel
{
    public class classTotaisNFe
    {
        public decimal totalproduto { get; set; }
        public decimal vdesc { get; set; }
        public decimal vfrete { get; set; }
        public decimal vseg { get; set; }
        public decimal voutro { get; set; }
        public decimal tot_vnf { get; set; }
        public decimal vicms { get; set; }
        public decimal vicmsst { get; set; }
        public decimal icms_vicmsdeson { get; set; }
        public decimal ipi_vipi { get; set; }
        public decimal cofins_vcofins { get; set; }
        public decimal pis_vpis { get; set; }
        public decimal vtottrib { get; set; }
        public decimal vii { get; set; }
        /// <summary>
        /// Named peso_L here but peso_liq in RowTotaisNFe, just as icms_vbc below is vbc there, so
        /// mapping between the two cannot rely on matching names.
        /// </summary>
        public decimal peso_L { get; set; }
        public decimal icms_vbc { get; set; }
        public decimal vbcst { get; set; }
        public decimal tot_vipidevol { get; set; }
        public decimal tot_vfcp_ufdest { get; set; }
        public decimal tot_vicms_ufdest { get; set; }
        public decimal tot_vicms_ufremet { get; set; }

        /// <summary>
        /// Twenty-one decimal parameters in a row: any two swapped positional arguments still
        /// compile, so named arguments keep a call readable and checkable.
        /// </summary>
        public classTotaisNFe(decimal totalproduto, decimal vdesc, decimal vfrete, decimal vseg, decimal voutro, decimal tot_vnf, decimal vicms, decimal vicmsst, decimal icms_vicmsdeson, decimal ipi_vipi, decimal cofins_vcofins, decimal pis_vpis, decimal vtottrib, decimal vii, decimal peso_L, decimal icms_vbc, decimal vbcst, decimal tot_vipidevol, decimal tot_vfcp_ufdest, decimal tot_vicms_ufdest, decimal tot_vicms_ufremet)
        {
            this.totalproduto = totalproduto;
            this.vdesc = vdesc;
            this.vfrete = vfrete;
            this.vseg = vseg;
            this.voutro = voutro;
            this.tot_vnf = tot_vnf;
            this.vicms = vicms;
            this.vicmsst = vicmsst;
            this.icms_vicmsdeson = icms_vicmsdeson;
            this.ipi_vipi = ipi_vipi;
            this.cofins_vcofins = cofins_vcofins;
            this.pis_vpis = pis_vpis;
            this.vtottrib = vtottrib;
            this.vii = vii;
            this.peso_L = peso_L;
            this.icms_vbc = icms_vbc;
            this.vbcst = vbcst;
            this.tot_vipidevol = tot_vipidevol;
            this.tot_vfcp_ufdest = tot_vfcp_ufdest;
            this.tot_vicms_ufdest = tot_vicms_ufdest;
            this.tot_vicms_ufremet = tot_vicms_ufremet;
        }
    }
}
