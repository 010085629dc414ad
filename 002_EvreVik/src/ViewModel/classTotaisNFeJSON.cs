/*
 * Describes the JSON shape of the invoice totals: a root with a rows array whose rows hold each
 * total as a string, to be parsed into the decimals of classTotaisNFe.
 */
namespace EvreVik.ViewModel
{
    public class RootTotaisNFe
    {
        public RowTotaisNFe[] rows { get; set; }
    }

    public class RowTotaisNFe
    {
        public string totalproduto { get; set; }
        public string vdesc { get; set; }
        public string vfrete { get; set; }
        public string vseg { get; set; }
        public string voutro { get; set; }
        public string tot_vnf { get; set; }
        public string vicms { get; set; }
        public string vicmsst { get; set; }
        public string icms_vicmsdeson { get; set; }
        public string ipi_vipi { get; set; }
        /// <summary>
        /// vii comes before cofins_vcofins here but after vtottrib in classTotaisNFe. peso_liq and
        /// vbc correspond to peso_L and icms_vbc there, so a positional or name-based copy would
        /// misplace values.
        /// </summary>
        public string vii { get; set; }
        public string cofins_vcofins { get; set; }
        public string pis_vpis { get; set; }
        public string vtottrib { get; set; }
        public string peso_liq { get; set; }
        public string vbc { get; set; }
        public string vbcst { get; set; }
        public string tot_vipidevol { get; set; }
        public string tot_vfcp_ufdest { get; set; }
        public string tot_vicms_ufdest { get; set; }
        public string tot_vicms_ufremet { get; set; }
    }
}
