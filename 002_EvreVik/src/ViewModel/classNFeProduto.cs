/*
 * Holds every column of one invoice product line as typed values: most amounts as decimal, flags
 * as bool and the issue date as DateTime, which is the reason for importing System. The single
 * constructor takes one argument per property, in the same order as the declarations, and copies
 * each one in unchanged, with no checks or defaults. RowNFeProduto is the text-only counterpart,
 * and its strings must be parsed to fill this class. The two classes do not carry exactly the same
 * set of fields.
 */
using System;

namespace EvreVik.ViewModel
{
    public class classNFeProduto
    {
        public int id { get; set; }
        public int id_nfe { get; set; }
        /// <summary>
        /// Unsigned, so it cannot hold a negative number, and a signed int must be cast explicitly
        /// to assign it. RowNFeProduto has no matching column, so this value cannot be filled from
        /// that row alone.
        /// </summary>
        public uint num_nfe { get; set; }
        public int id_prod { get; set; }
        public int id_grupo { get; set; }
        public int num_item_nfe { get; set; }
        public string codigo_prod { get; set; }
        public string cod_barra { get; set; }
        public string descricao { get; set; }
        public string ncm { get; set; }
        public string cest { get; set; }
        public string ind_escala { get; set; }
        public string cnpj_fab { get; set; }
        public int cfop_nfe { get; set; }
        public string unid { get; set; }
        public decimal qtd { get; set; }
        public decimal val_unit { get; set; }
        /// <summary>
        /// Stored as given, not derived from qtd and val_unit. Passing qtd 3 and val_unit 2.50 with
        /// valor_total 0 leaves valor_total at 0, so the caller must supply the product itself.
        /// </summary>
        public decimal valor_total { get; set; }
        public string ean_trib { get; set; }
        public string unid_trib { get; set; }
        public decimal qtd_trib { get; set; }
        public decimal vdesc { get; set; }
        public decimal valor_total_trib { get; set; }
        /// <summary>
        /// voutros here and voutro further down are two separate decimals, each set from its own
        /// constructor parameter. Nothing keeps them equal, so code reading one will not see a
        /// change made to the other.
        /// </summary>
        public decimal voutros { get; set; }
        public int indtot { get; set; }
        public string xped { get; set; }
        public int nitem_ped { get; set; }
        public string inf_adprod { get; set; }
        public int orig { get; set; }
        public string icms_cst { get; set; }
        public int modbc { get; set; }
        public decimal predbc { get; set; }
        public decimal vbc { get; set; }
        public decimal picms { get; set; }
        public decimal vicms { get; set; }
        public int modbcst { get; set; }
        public decimal pmvast { get; set; }
        public decimal predbcst { get; set; }
        public decimal vbcst { get; set; }
        public decimal picmsst { get; set; }
        public decimal vicmsst { get; set; }
        public decimal icms_vbcstret { get; set; }
        public decimal icms_vicmsstret { get; set; }
        public decimal icms_vicmsdeson { get; set; }
        public int mot_des_icms { get; set; }
        public string cenq { get; set; }
        public string ipi_cst { get; set; }
        /// <summary>
        /// A string, unlike the decimal rates pis_ppis and cofins_pcofins, so any numeric use of it
        /// requires parsing.
        /// </summary>
        public string ipi_pipi { get; set; }
        public decimal ipi_bc { get; set; }
        public decimal ipi_vipi { get; set; }
        public decimal ipi_vipidevol { get; set; }
        public decimal ipi_pdevol { get; set; }
        public string pis_cst { get; set; }
        public decimal pis_vbc { get; set; }
        public decimal pis_ppis { get; set; }
        public decimal pis_vpis { get; set; }
        public string cofins_cst { get; set; }
        public decimal cofins_vbc { get; set; }
        public decimal cofins_pcofins { get; set; }
        public decimal cofins_vcofins { get; set; }
        public string nfci { get; set; }
        public decimal vseg { get; set; }
        public decimal vfrete { get; set; }
        public decimal voutro { get; set; }
        public decimal pcredsn { get; set; }
        public decimal vcredicmssn { get; set; }
        public decimal peso_liq { get; set; }
        public int ax_padrao { get; set; }
        public decimal vii { get; set; }
        public decimal icms_pst { get; set; }
        public decimal icms_pfcpstret { get; set; }
        public decimal icms_vfcpst { get; set; }
        public decimal icms_vbcfcpstret { get; set; }
        public decimal vbc_uf_dest { get; set; }
        public decimal vbc_fcpuf_dest { get; set; }
        public decimal pfcp_uf_dest { get; set; }
        public decimal picms_uf_dest { get; set; }
        public decimal picms_inter { get; set; }
        public decimal picms_inter_part { get; set; }
        public decimal vfcp_uf_dest { get; set; }
        public decimal vicms_uf_dest { get; set; }
        public decimal vicms_uf_remet { get; set; }
        public decimal qtd_aux_falcon { get; set; }
        public int id_prod_nfe_entrada { get; set; }
        public decimal prc_desconto { get; set; }
        public int id_tipo_servico { get; set; }
        public bool controlar_estoque { get; set; }
        /// <summary>
        /// An int here but a string in RowNFeProduto and RowProdutoNFeEntrada, so the row text has
        /// to be converted to fill it.
        /// </summary>
        public int ipi_ex { get; set; }
        public decimal prc_desc_avista { get; set; }
        /// <summary>
        /// DateTime is a value type, so this is never null; a default DateTime passed in is stored
        /// as is. RowNFeProduto has no issue-date column to source it from.
        /// </summary>
        public DateTime data_emissao { get; set; }
        /// <summary>
        /// These four icms_*efet fields have no columns in RowNFeProduto, though
        /// RowProdutoNFeEntrada carries all four.
        /// </summary>
        public decimal icms_predbcefet { get; set; }
        public decimal icms_vbcefet { get; set; }
        public decimal icms_picmsefet { get; set; }
        public decimal icms_vicmsefet { get; set; }
        /// <summary>
        /// These three flags are bools here, while the row classes hold them as strings, so the
        /// text must be turned into true or false when a row is mapped. RowProdutoNFeEntrada has
        /// desc_por_atacado but neither marcar nor calc_auto.
        /// </summary>
        public bool desc_por_atacado { get; set; }
        public bool marcar { get; set; }
        public bool calc_auto { get; set; }


        /// <summary>
        /// All arguments are required and positional, and many neighbouring ones share a type.
        /// Swapping two decimals or two strings therefore compiles without error and stores each
        /// value in the wrong property; named arguments make a call checkable by reading.
        /// </summary>
        public classNFeProduto(int id, int id_nfe, uint num_nfe, int id_prod, int id_grupo, int num_item_nfe, string codigo_prod, string cod_barra, string descricao, string ncm, string cest, string ind_escala, string cnpj_fab, int cfop_nfe, string unid, decimal qtd, decimal val_unit, decimal valor_total, string ean_trib, string unid_trib, decimal qtd_trib, decimal vdesc, decimal valor_total_trib, decimal voutros, int indtot, string xped, int nitem_ped, string inf_adprod, int orig, string icms_cst, int modbc, decimal predbc, decimal vbc, decimal picms, decimal vicms, int modbcst, decimal pmvast, decimal predbcst, decimal vbcst, decimal picmsst, decimal vicmsst, decimal icms_vbcstret, decimal icms_vicmsstret, decimal icms_vicmsdeson, int mot_des_icms, string cenq, string ipi_cst, string ipi_pipi, decimal ipi_bc, decimal ipi_vipi, decimal ipi_vipidevol, decimal ipi_pdevol, string pis_cst, decimal pis_vbc, decimal pis_ppis, decimal pis_vpis, string cofins_cst, decimal cofins_vbc, decimal cofins_pcofins, decimal cofins_vcofins, string nfci, decimal vseg, decimal vfrete, decimal voutro, decimal pcredsn, decimal vcredicmssn, decimal peso_liq, int ax_padrao, decimal vii, decimal icms_pst, decimal icms_pfcpstret, decimal icms_vfcpst, decimal icms_vbcfcpstret, decimal vbc_uf_dest, decimal vbc_fcpuf_dest, decimal pfcp_uf_dest, decimal picms_uf_dest, decimal picms_inter, decimal picms_inter_part, decimal vfcp_uf_dest, decimal vicms_uf_dest, decimal vicms_uf_remet, decimal qtd_aux_falcon, int id_prod_nfe_entrada, decimal prc_desconto, int id_tipo_servico, bool controlar_estoque, int ipi_ex, decimal prc_desc_avista, DateTime data_emissao, decimal icms_predbcefet, decimal icms_vbcefet, decimal icms_picmsefet,decimal icms_vicmsefet, bool desc_por_atacado, bool marcar, bool calc_auto)
        {
            // Each assignment copies its argument unchanged: strings may stay null, decimals keep
            // the scale they were given, and nothing is rounded or validated.
            this.id = id;
            this.id_nfe = id_nfe;
            this.num_nfe = num_nfe;
            this.id_prod = id_prod;
            this.id_grupo = id_grupo;
            this.num_item_nfe = num_item_nfe;
            this.codigo_prod = codigo_prod;
            this.cod_barra = cod_barra;
            this.descricao = descricao;
            this.ncm = ncm;
            this.cest = cest;
            this.ind_escala = ind_escala;
            this.cnpj_fab = cnpj_fab;
            this.cfop_nfe = cfop_nfe;
            this.unid = unid;
            this.qtd = qtd;
            this.val_unit = val_unit;
            this.valor_total = valor_total;
            this.ean_trib = ean_trib;
            this.unid_trib = unid_trib;
            this.qtd_trib = qtd_trib;
            this.vdesc = vdesc;
            // Also stored as given; no relation to valor_total, vdesc or the tax amounts is
            // enforced here.
            this.valor_total_trib = valor_total_trib;
            this.voutros = voutros;
            this.indtot = indtot;
            this.xped = xped;
            this.nitem_ped = nitem_ped;
            this.inf_adprod = inf_adprod;
            this.orig = orig;
            this.icms_cst = icms_cst;
            this.modbc = modbc;
            this.predbc = predbc;
            this.vbc = vbc;
            this.picms = picms;
            this.vicms = vicms;
            this.modbcst = modbcst;
            this.pmvast = pmvast;
            this.predbcst = predbcst;
            this.vbcst = vbcst;
            this.picmsst = picmsst;
            this.vicmsst = vicmsst;
            this.icms_vbcstret = icms_vbcstret;
            this.icms_vicmsstret = icms_vicmsstret;
            this.icms_vicmsdeson = icms_vicmsdeson;
            this.mot_des_icms = mot_des_icms;
            this.cenq = cenq;
            this.ipi_cst = ipi_cst;
            this.ipi_pipi = ipi_pipi;
            this.ipi_bc = ipi_bc;
            this.ipi_vipi = ipi_vipi;
            this.ipi_vipidevol = ipi_vipidevol;
            this.ipi_pdevol = ipi_pdevol;
            this.pis_cst = pis_cst;
            this.pis_vbc = pis_vbc;
            this.pis_ppis = pis_ppis;
            this.pis_vpis = pis_vpis;
            this.cofins_cst = cofins_cst;
            this.cofins_vbc = cofins_vbc;
            this.cofins_pcofins = cofins_pcofins;
            this.cofins_vcofins = cofins_vcofins;
            this.nfci = nfci;
            this.vseg = vseg;
            this.vfrete = vfrete;
            this.voutro = voutro;
            this.pcredsn = pcredsn;
            this.vcredicmssn = vcredicmssn;
            this.peso_liq = peso_liq;
            this.ax_padrao = ax_padrao;
            this.vii = vii;
            this.icms_pst = icms_pst;
            this.icms_pfcpstret = icms_pfcpstret;
            this.icms_vfcpst = icms_vfcpst;
            this.icms_vbcfcpstret = icms_vbcfcpstret;
            this.vbc_uf_dest = vbc_uf_dest;
            this.vbc_fcpuf_dest = vbc_fcpuf_dest;
            this.pfcp_uf_dest = pfcp_uf_dest;
            this.picms_uf_dest = picms_uf_dest;
            this.picms_inter = picms_inter;
            this.picms_inter_part = picms_inter_part;
            this.vfcp_uf_dest = vfcp_uf_dest;
            this.vicms_uf_dest = vicms_uf_dest;
            this.vicms_uf_remet = vicms_uf_remet;
            this.qtd_aux_falcon = qtd_aux_falcon;
            this.id_prod_nfe_entrada = id_prod_nfe_entrada;
            this.prc_desconto = prc_desconto;
            this.id_tipo_servico = id_tipo_servico;
            this.controlar_estoque = controlar_estoque;
            this.ipi_ex = ipi_ex;
            this.prc_desc_avista = prc_desc_avista;
            this.data_emissao = data_emissao;
            this.icms_predbcefet = icms_predbcefet;
            this.icms_vbcefet = icms_vbcefet;
            this.icms_picmsefet = icms_picmsefet;
            this.icms_vicmsefet = icms_vicmsefet;
            this.desc_por_atacado = desc_por_atacado;
            this.marcar = marcar;
            this.calc_auto = calc_auto;

        }
    }
}
