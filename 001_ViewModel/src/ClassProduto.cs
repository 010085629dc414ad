/*
 * Models one product as a wide record of identifiers, units, stock quantities, costs, prices, tax
 * settings and promotion data, all filled by a single constructor that copies each argument into
 * the property of the same name. The only logic is IsMyValueNegative, which reads ax_padrao to
 * pick one stock quantity and compares it with estoq_min. Because every property also has a public
 * setter, that flag is recomputed on each read and follows later changes to those values.
 */
using System;

namespace ViewModel
{
    /// <summary>
    /// Has no parameterless constructor, so an instance cannot be created empty and filled property
    /// by property; every caller passes all 86 arguments.
    /// </summary>
    public class classProduto
    {
        /// <summary>
        /// index is set like any other field and is not tied to id_prod; nothing here keeps it
        /// unique or in sequence.
        /// </summary>
        public int index { get; set; }



        /// <summary>
        /// id_prod and codigo are separate identifiers, one int and one string, and neither is
        /// checked.
        /// </summary>
        public int id_prod { get; set; }
        public int id_grupo { get; set; }
        public int tipo_produto { get; set; }
        public string codigo { get; set; }
        public string cod_clifor { get; set; }
        public string descricao { get; set; }
        public string desc_reduzida { get; set; }
        public string situacao { get; set; }
        public int id_marca { get; set; }
        public string localizador { get; set; }
        public string unid_compra { get; set; }
        public string unid_uso { get; set; }
        public int num_ra { get; set; }
        public string status_ra { get; set; }
        public int id_conv { get; set; }
        public decimal val_conv { get; set; }
        public decimal qtd_compras { get; set; }
        public bool gerar_etiqueta { get; set; }
        public bool controlar_estoque { get; set; }
        public bool soma_estoque { get; set; }
        public decimal peso { get; set; }
        public string peso_unidade { get; set; }
        public decimal altura { get; set; }
        public decimal largura { get; set; }
        public decimal comprimento { get; set; }
        public string unid_dimensao { get; set; }
        /// <summary>
        /// aliq_ipi is a string, unlike aliq_icms, aliq_pis and aliq_cofins, which are decimals;
        /// any arithmetic on it needs a parse first.
        /// </summary>
        public string aliq_ipi { get; set; }
        public decimal valor_cofins { get; set; }
        public decimal valor_iss { get; set; }
        public decimal valor_iof { get; set; }
        public decimal valor_issqn { get; set; }
        public int forn_padrao { get; set; }
        public bool cod_pai { get; set; }
        public bool contem_estrutura { get; set; }
        public int prod_origem { get; set; }
        public string cod_ncm { get; set; }
        public string cod_cest { get; set; }
        public string ind_escala { get; set; }
        public string cnpj_fab { get; set; }
        public string extipi { get; set; }
        public string cst_ipi { get; set; }
        public string enq_ipi { get; set; }
        /// <summary>
        /// Spelled cst_icsms here, while RowProduto carries the matching text as cst_icms, so a
        /// mapping between the two must pair these names by hand.
        /// </summary>
        public string cst_icsms { get; set; }
        public decimal aliq_icms { get; set; }
        public decimal aliq_icms_redu { get; set; }
        public decimal valor_venda { get; set; }
        public decimal margem_venda { get; set; }
        public string inf_adprod { get; set; }
        public string cod_barra_princ { get; set; }
        public string nfci { get; set; }
        public string cst_pis { get; set; }
        public string cst_cofins { get; set; }

        /// <summary>
        /// Three separate stock quantities; IsMyValueNegative reads qtd_estq_mp and qtd_estq_pa but
        /// never qtd_estq_pe.
        /// </summary>
        public decimal qtd_estq_mp { get; set; }
        public decimal qtd_estq_pe { get; set; }
        public decimal qtd_estq_pa { get; set; }

        /// <summary>
        /// ax_padrao picks which quantity IsMyValueNegative tests: 1 uses qtd_estq_mp, 3 uses
        /// qtd_estq_pa, and any other value makes the flag false.
        /// </summary>
        public int ax_padrao { get; set; }
        public decimal custo_sem_imp { get; set; }
        public decimal custo_com_imp { get; set; }
        /// <summary>
        /// marcado is held as a string rather than a bool and has no counterpart in RowProduto.
        /// </summary>
        public string marcado { get; set; }
        public bool permite_venda_pdv { get; set; }
        public int cfop_entrada { get; set; }
        public int cfop_saida { get; set; }
        public int modbc { get; set; }
        public decimal pcredsn { get; set; }
        public decimal predbc { get; set; }
        public int modbcst { get; set; }
        public decimal pmvast { get; set; }
        public decimal picmsst { get; set; }
        public decimal predbcst { get; set; }
        public decimal icms_pfcpst { get; set; }
        public decimal aliq_pis { get; set; }
        public decimal aliq_cofins { get; set; }
        public int id_tipo_servico { get; set; }
        /// <summary>
        /// estoq_min is the threshold IsMyValueNegative compares against; a stock exactly equal to
        /// it does not count as below.
        /// </summary>
        public decimal estoq_min { get; set; }
        public bool em_promocao { get; set; }
        /// <summary>
        /// Non-nullable DateTime values, so a product outside a promotion still carries two dates;
        /// nothing here checks that data_ini_promo precedes data_fim_promo or ties them to
        /// em_promocao.
        /// </summary>
        public DateTime data_ini_promo { get; set; }
        public DateTime data_fim_promo { get; set; }
        public decimal prc_desc_promo { get; set; }
        public decimal vlr_desc_promo { get; set; }

        public string aux_cor { get; set; }
        public string aux_tamanho { get; set; }

        public string cst_desc { get; set; }
        public decimal prc_desc_avista { get; set; }
        public bool preferencial { get; set; }

        public bool desc_por_atacado { get; set; }

        /// <summary>
        /// Computed on every read with no backing field, so it always reflects the current
        /// ax_padrao, stock quantities and estoq_min.
        /// </summary>
        public bool IsMyValueNegative
        {
            // && binds tighter than ||, so this reads as (ax_padrao == 1 and qtd_estq_mp <
            // estoq_min) or (ax_padrao == 3 and qtd_estq_pa < estoq_min). Example: ax_padrao 1,
            // qtd_estq_mp 2, estoq_min 5 gives true; ax_padrao 3, qtd_estq_pa 5, estoq_min 5 gives
            // false because the test is strict; ax_padrao 2 gives false whatever the quantities.
            get { return ax_padrao == 1 && qtd_estq_mp < estoq_min || ax_padrao == 3 && qtd_estq_pa < estoq_min; }

        }

        /// <summary>
        /// Parameters follow the property order, so positional arguments must match it exactly;
        /// many neighbouring parameters share a type, so swapping two decimals or two strings
        /// compiles silently.
        /// </summary>
        public classProduto(int index, int id_prod, int id_grupo, int tipo_produto, string codigo, string cod_clifor, string descricao, string desc_reduzida, string situacao,
            int id_marca, string localizador, string unid_compra, string unid_uso, int num_ra, string status_ra, int id_conv, decimal val_conv, decimal qtd_compras,
            bool gerar_etiqueta, bool controlar_estoque, bool soma_estoque, decimal peso, string peso_unidade, decimal altura, decimal largura, decimal comprimento, string unid_dimensao, 
            string aliq_ipi, decimal valor_cofins, decimal valor_iss, decimal valor_iof, decimal valor_issqn, int forn_padrao, bool cod_pai, bool contem_estrutura, int prod_origem, string cod_ncm, 
            string cod_cest, string ind_escala, string cnpj_fab, string extipi, string cst_ipi, string enq_ipi, string cst_icsms, decimal aliq_icms, decimal aliq_icms_redu, decimal valor_venda, decimal margem_venda, 
            string inf_adprod, string cod_barra_princ, string nfci, string cst_pis, string cst_cofins, decimal qtd_estq_mp, decimal qtd_estq_pe, decimal qtd_estq_pa, int ax_padrao, decimal custo_sem_imp, 
            decimal custo_com_imp, string marcado, bool permite_venda_pdv, int cfop_entrada, int cfop_saida, int modbc, decimal pcredsn, decimal predbc, int modbcst, decimal pmvast, decimal picmsst, 
            decimal predbcst, decimal icms_pfcpst, decimal aliq_pis, decimal aliq_cofins, int id_tipo_servico, decimal estoq_min, bool em_promocao, DateTime data_ini_promo, DateTime data_fim_promo, 
            decimal prc_desc_promo, decimal vlr_desc_promo, string aux_cor, string aux_tamanho, string cst_desc, decimal prc_desc_avista, bool preferencial, bool desc_por_atacado)
        {
            // Each line copies one argument unchanged; no default, rounding or range check is
            // applied, so nulls and negative values are stored as passed.
            this.index = index;
            this.id_prod = id_prod;
            this.id_grupo = id_grupo;
            this.tipo_produto = tipo_produto;
            this.codigo = codigo;
            this.cod_clifor = cod_clifor;
            this.descricao = descricao;
            this.desc_reduzida = desc_reduzida;
            this.situacao = situacao;
            this.id_marca = id_marca;
            this.localizador = localizador;
            this.unid_compra = unid_compra;
            this.unid_uso = unid_uso;
            this.num_ra = num_ra;
            this.status_ra = status_ra;
            this.id_conv = id_conv;
            this.val_conv = val_conv;
            this.qtd_compras = qtd_compras;
            this.gerar_etiqueta = gerar_etiqueta;
            this.controlar_estoque = controlar_estoque;
            this.soma_estoque = soma_estoque;
            this.peso = peso;
            this.peso_unidade = peso_unidade;
            this.altura = altura;
            this.largura = largura;
            this.comprimento = comprimento;
            this.unid_dimensao = unid_dimensao;
            this.aliq_ipi = aliq_ipi;
            this.valor_cofins = valor_cofins;
            this.valor_iss = valor_iss;
            this.valor_iof = valor_iof;
            this.valor_issqn = valor_issqn;
            this.forn_padrao = forn_padrao;
            this.cod_pai = cod_pai;
            this.contem_estrutura = contem_estrutura;
            this.prod_origem = prod_origem;
            this.cod_ncm = cod_ncm;
            this.cod_cest = cod_cest;
            this.ind_escala = ind_escala;
            this.cnpj_fab = cnpj_fab;
            this.extipi = extipi;
            this.cst_ipi = cst_ipi;
            this.enq_ipi = enq_ipi;
            this.cst_icsms = cst_icsms;
            this.aliq_icms = aliq_icms;
            this.aliq_icms_redu = aliq_icms_redu;
            this.valor_venda = valor_venda;
            this.margem_venda = margem_venda;
            this.inf_adprod = inf_adprod;
            this.cod_barra_princ = cod_barra_princ;
            this.nfci = nfci;
            this.cst_pis = cst_pis;
            this.cst_cofins = cst_cofins;
            this.qtd_estq_mp = qtd_estq_mp;
            this.qtd_estq_pe = qtd_estq_pe;
            this.qtd_estq_pa = qtd_estq_pa;
            this.ax_padrao = ax_padrao;
            this.custo_sem_imp = custo_sem_imp;
            this.custo_com_imp = custo_com_imp;
            this.marcado = marcado;
            this.permite_venda_pdv = permite_venda_pdv;
            this.cfop_entrada = cfop_entrada;
            this.cfop_saida = cfop_saida;
            this.modbc = modbc;
            this.pcredsn = pcredsn;
            this.predbc = predbc;
            this.modbcst = modbcst;
            this.pmvast = pmvast;
            this.picmsst = picmsst;
            this.predbcst = predbcst;
            this.icms_pfcpst = icms_pfcpst;
            this.aliq_pis = aliq_pis;
            this.aliq_cofins = aliq_cofins;
            this.id_tipo_servico = id_tipo_servico;
            this.estoq_min = estoq_min;
            this.em_promocao = em_promocao;
            this.data_ini_promo = data_ini_promo;
            this.data_fim_promo = data_fim_promo;
            this.prc_desc_promo = prc_desc_promo;
            this.vlr_desc_promo = vlr_desc_promo;
            this.aux_cor = aux_cor;
            this.aux_tamanho = aux_tamanho;
            this.cst_desc = cst_desc;
            this.prc_desc_avista = prc_desc_avista;
            this.preferencial = preferencial;
            this.desc_por_atacado = desc_por_atacado;
        }
    }
}
