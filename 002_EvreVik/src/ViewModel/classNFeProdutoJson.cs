/*
 * Describes the JSON shape of a result set of invoice product lines: a root object with a rows
 * array, each row a flat set of string properties. Every value, including ids, amounts and flags,
 * is text here, so converting a row into classNFeProduto means parsing each field. The row does
 * not mirror classNFeProduto one for one, and its property order differs from that class's, so
 * mapping by position would misalign fields.
 */
namespace EvreVik.ViewModel
{
    public class RootNFeProduto
    {
        /// <summary>
        /// Left unassigned, this is null rather than an empty array, so it should be tested before
        /// iterating.
        /// </summary>
        public RowNFeProduto[] rows { get; set; }
    }

    public class RowNFeProduto
    {
        /// <summary>
        /// Names follow the column names of classNFeProduto rather than C# casing conventions;
        /// renaming one breaks any binding or mapping keyed on that name.
        /// </summary>
        public string id { get; set; }
        public string id_nfe { get; set; }
        public string id_prod { get; set; }
        public string id_grupo { get; set; }
        public string num_item_nfe { get; set; }
        public string codigo_prod { get; set; }
        public string cod_barra { get; set; }
        public string descricao { get; set; }
        public string ncm { get; set; }
        public string cest { get; set; }
        public string ind_escala { get; set; }
        public string cnpj_fab { get; set; }
        public string cfop_nfe { get; set; }
        public string unid { get; set; }
        public string qtd { get; set; }
        public string val_unit { get; set; }
        public string valor_total { get; set; }
        public string ean_trib { get; set; }
        public string unid_trib { get; set; }
        public string qtd_trib { get; set; }
        public string vdesc { get; set; }
        public string valor_total_trib { get; set; }
        public string voutros { get; set; }
        public string indtot { get; set; }
        public string xped { get; set; }
        public string nitem_ped { get; set; }
        public string inf_adprod { get; set; }
        public string orig { get; set; }
        public string icms_cst { get; set; }
        public string modbc { get; set; }
        public string predbc { get; set; }
        public string vbc { get; set; }
        public string picms { get; set; }
        public string vicms { get; set; }
        public string modbcst { get; set; }
        public string pmvast { get; set; }
        public string predbcst { get; set; }
        public string vbcst { get; set; }
        public string picmsst { get; set; }
        public string vicmsst { get; set; }
        public string icms_vbcstret { get; set; }
        public string icms_vicmsstret { get; set; }
        public string cenq { get; set; }
        public string ipi_cst { get; set; }
        public string ipi_pipi { get; set; }
        public string ipi_bc { get; set; }
        public string ipi_vipi { get; set; }
        public string ipi_vipidevol { get; set; }
        public string ipi_pdevol { get; set; }
        /// <summary>
        /// ipi_ex sits after ipi_pdevol here but near the end of classNFeProduto, where it is an
        /// int. This is one of the places where the two declaration orders diverge.
        /// </summary>
        public string ipi_ex{ get; set; }
        public string pis_cst { get; set; }
        public string pis_vbc { get; set; }
        public string pis_ppis { get; set; }
        public string pis_vpis { get; set; }
        public string cofins_cst { get; set; }
        public string cofins_vbc { get; set; }
        public string cofins_pcofins { get; set; }
        public string cofins_vcofins { get; set; }
        public string nfci { get; set; }
        public string vseg { get; set; }
        public string vfrete { get; set; }
        public string voutro { get; set; }
        public string pcredsn { get; set; }
        public string vcredicmssn { get; set; }
        public string peso_liq { get; set; }
        public string ax_padrao { get; set; }
        /// <summary>
        /// icms_vicmsdeson and mot_des_icms come after ax_padrao here, whereas classNFeProduto
        /// declares them right after icms_vicmsstret.
        /// </summary>
        public string icms_vicmsdeson { get; set; }
        public string mot_des_icms { get; set; }
        public string vii { get; set; }
        public string icms_pst { get; set; }
        public string icms_pfcpstret { get; set; }
        public string icms_vbcfcpstret { get; set; }
        public string icms_vfcpst { get; set; }
        public string vbc_uf_dest { get; set; }
        public string vbc_fcpuf_dest { get; set; }
        public string pfcp_uf_dest { get; set; }
        public string picms_uf_dest { get; set; }
        public string picms_inter { get; set; }
        public string picms_inter_part { get; set; }
        public string vfcp_uf_dest { get; set; }
        public string vicms_uf_dest { get; set; }
        public string vicms_uf_remet { get; set; }
        public string qtd_aux_falcon { get; set; }
        public string id_prod_nfe_entrada { get; set; }
        public string prc_desconto { get; set; }
        public string id_tipo_servico { get; set; }
        public string controlar_estoque { get; set; }
        public string prc_desc_avista { get; set; }
        /// <summary>
        /// There are no num_nfe, data_emissao or icms_*efet properties, so those classNFeProduto
        /// fields cannot be filled from this row. The three flags at the end arrive as text and
        /// need converting to bool.
        /// </summary>
        public string desc_por_atacado { get; set; }
        public string marcar { get; set; }
        public string calc_auto { get; set; }
    }
    
}
