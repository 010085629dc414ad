/*
 * Defines a compact product line, ListaSeparacao, filled through its constructor, and a pair of
 * text-only types, RootobjectProduto holding an array of RowProduto, whose properties mirror most
 * of classProduto but keep every value as a string. The row types have only the implicit
 * parameterless constructor and public setters, so they are filled one property at a time. Turning
 * a RowProduto into a classProduto means parsing each numeric, boolean and date string and pairing
 * the fields whose names differ between the two.
 */
namespace ViewModel
{
    /// <summary>
    /// Keeps both the requested qtd and the em_estoque amount on one line so they can be compared;
    /// for example qtd 10 with em_estoque 4 leaves 6 uncovered, though the class computes no such
    /// difference.
    /// </summary>
    public class ListaSeparacao
    {
        public int id_prod { get; set; }
        public string codigo { get; set; }
        public string descricao { get; set; }
        public string desc_reduzida { get; set; }
        public string unid_uso { get; set; }
        public decimal qtd { get; set; }
        public int forn_padrao { get; set; }
        public decimal em_estoque { get; set; }
        public string codigo_barra { get; set; }
        public decimal preco_venda { get; set; }

        /// <summary>
        /// Copies all ten arguments as given, with no checks on quantity, stock or price.
        /// </summary>
        public ListaSeparacao(int id_prod, string codigo, string descricao, string desc_reduzida, string unid_uso, decimal qtd, int forn_padrao, decimal em_estoque, string codigo_barra, decimal preco_venda)
        {
            this.id_prod = id_prod;
            this.codigo = codigo;
            this.descricao = descricao;
            this.desc_reduzida = desc_reduzida;
            this.unid_uso = unid_uso;
            this.qtd = qtd;
            this.forn_padrao = forn_padrao;
            this.em_estoque = em_estoque;
            this.codigo_barra = codigo_barra;
            this.preco_venda = preco_venda;
        }
    }



    /// <summary>
    /// Wrapper for a batch of product rows, built with its implicit parameterless constructor.
    /// </summary>
    public class RootobjectProduto
    {
        /// <summary>
        /// Null until assigned; an empty array and a missing one are different states for any
        /// reader.
        /// </summary>
        public RowProduto[] rows { get; set; }
    }

    /// <summary>
    /// Every property is a string, including ids, quantities, flags and dates, so parsing rules and
    /// culture-dependent decimal and date formats apply when converting to typed values.
    /// </summary>
    public class RowProduto
    {
        public string id_prod { get; set; }
        public string id_grupo { get; set; }
        public string tipo_produto { get; set; }
        public string codigo { get; set; }
        /// <summary>
        /// Named cod_cliente here, while classProduto uses cod_clifor for its matching code.
        /// </summary>
        public string cod_cliente { get; set; }
        public string descricao { get; set; }
        public string desc_reduzida { get; set; }
        public string situacao { get; set; }
        public string id_marca { get; set; }
        public string localizador { get; set; }
        public string unid_compra { get; set; }
        public string unid_uso { get; set; }
        public string num_ra { get; set; }
        public string status_ra { get; set; }
        public string id_conv { get; set; }
        public string val_conv { get; set; }
        public string qtd_compras { get; set; }
        public string gerar_etiqueta { get; set; }
        public string controlar_estoque { get; set; }
        public string soma_estoque { get; set; }
        public string peso { get; set; }
        public string peso_unidade { get; set; }
        public string altura { get; set; }
        public string largura { get; set; }
        public string comprimento { get; set; }
        public string unid_dimensao { get; set; }
        /// <summary>
        /// valor_ipi here lines up with aliq_ipi in classProduto; both are strings.
        /// </summary>
        public string valor_ipi { get; set; }
        public string valor_cofins { get; set; }
        public string valor_iss { get; set; }
        public string valor_iof { get; set; }
        public string valor_issqn { get; set; }
        public string forn_padrao { get; set; }
        public string cod_pai { get; set; }
        public string contem_estrutura { get; set; }
        public string prod_origem { get; set; }
        public string cod_ncm { get; set; }
        public string cod_cest { get; set; }
        public string extipi { get; set; }
        public string cst_ipi { get; set; }
        public string enq_ipi { get; set; }
        public string cst_icms { get; set; }
        public string aliq_icms { get; set; }
        public string aliq_icms_redu { get; set; }
        public string valor_venda { get; set; }
        public string margem_venda { get; set; }
        /// <summary>
        /// classProduto has no property for id_tab_desc, ponto_reposicao or qtd_estq_re, so those
        /// values have nowhere to go in that class.
        /// </summary>
        public string id_tab_desc { get; set; }
        public string inf_adprod { get; set; }
        public string cod_barra_princ { get; set; }
        public string nfci { get; set; }
        public string cst_pis { get; set; }
        public string cst_cofins { get; set; }
        public string ind_escala { get; set; }
        public string cnpj_fab { get; set; }
        public string qtd_estq_mp { get; set; }
        public string qtd_estq_pe { get; set; }
        public string qtd_estq_pa { get; set; }
        public string ax_padrao { get; set; }
        public string estoq_min { get; set; }
        public string ponto_reposicao { get; set; }
        public string custo_com_imp { get; set; }
        public string custo_sem_imp { get; set; }
        public string cfop_entrada { get; set; }
        public string permite_venda_pdv { get; set; }
        public string cfop_saida { get; set; }
        public string modbc { get; set; }
        public string pcredsn { get; set; }
        public string predbc { get; set; }
        public string modbcst { get; set; }
        public string pmvast { get; set; }
        public string picmsst { get; set; }
        public string predbcst { get; set; }
        public string icms_pfcpst { get; set; }
        public string qtd_estq_re { get; set; }
        public string aliq_pis { get; set; }
        public string aliq_cofins { get; set; }
        public string id_tipo_servico { get; set; }

        /// <summary>
        /// Promotion flag and dates are text; data_ini_promo and data_fim_promo must be parsed into
        /// the non-nullable DateTime fields of classProduto, so a missing value needs a chosen
        /// fallback.
        /// </summary>
        public string em_promocao { get; set; }
        public string data_ini_promo { get; set; }
        public string data_fim_promo { get; set; }
        public string prc_desc_promo { get; set; }
        public string vlr_desc_promo { get; set; }

        public string aux_cor { get; set; }
        public string aux_tamanho { get; set; }

        public string cst_desc { get; set; }
        public string prc_desc_avista { get; set; }
        /// <summary>
        /// preferencial and desc_por_atacado arrive as text and map to bool properties of
        /// classProduto.
        /// </summary>
        public string preferencial { get; set; }
        public string desc_por_atacado { get; set; }
    }
}
