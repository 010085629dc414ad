/*
 * Describes the JSON shape of a result set of product lines: a root with a rows array of flat rows
 * in which every value is a string. It overlaps heavily with RowNFeProduto but is a separate type
 * with some columns renamed, some missing and some added. Code written for one row type therefore
 * cannot read the other without a field-by-field mapping.
 */
namespace EvreVik.ViewModel
{
    public class RootProdutoNFeEntrada
    {
        /// <summary>
        /// Stays null until assigned, so an absent array is not the same as an empty one.
        /// </summary>
        public RowProdutoNFeEntrada[] rows { get; set; }
    }

    public class RowProdutoNFeEntrada
    {
        /// <summary>
        /// Ids arrive as strings and need numeric parsing before they can fill int fields.
        /// </summary>
        public string id { get; set; }
        public string id_nfe { get; set; }
        public string id_prod { get; set; }
        public string id_grupo { get; set; }
        /// <summary>
        /// codigo, unid_compra and qtd_compra stand where RowNFeProduto has codigo_prod, unid and
        /// qtd, so a shared mapping has to translate these three names.
        /// </summary>
        public string codigo { get; set; }
        public string cod_barra { get; set; }
        public string descricao { get; set; }
        public string ncm { get; set; }
        public string cest { get; set; }
        public string ind_escala { get; set; }
        public string cnpj_fab { get; set; }
        public string cfop_nfe { get; set; }
        public string unid_compra { get; set; }
        public string qtd_compra { get; set; }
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
        public string ipi_ex { get; set; }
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
        public string controlar_estoque { get; set; }
        /// <summary>
        /// Compared with RowNFeProduto, this row lacks num_item_nfe, id_prod_nfe_entrada,
        /// prc_desconto, id_tipo_servico, prc_desc_avista, marcar and calc_auto. It adds these four
        /// icms_*efet columns, which RowNFeProduto does not have.
        /// </summary>
        public string icms_predbcefet { get; set; }
        public string icms_vbcefet { get; set; }
        public string icms_picmsefet { get; set; }
        public string icms_vicmsefet { get; set; }
        /// <summary>
        /// Text here and a bool in classNFeProduto, so its string must be converted when copied
        /// across.
        /// </summary>
        public string desc_por_atacado { get; set; }
    }
}
