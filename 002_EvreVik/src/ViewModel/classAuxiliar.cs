/*
 * Declares plain data holders in two forms: Root classes that wrap a rows array of Row classes
 * whose every property is a string, and typed classes whose int, decimal and bool properties are
 * set through one constructor taking every field. Several pairs mirror each other by field name,
 * such as RowAuxFornecedor and classDadosAuxFornecedor, RowDemanda and classDemanda,
 * RowDadosAuxProduto and DadosAuxProduto, and RowPreParaRoteiro and ItensPreParaRoteiro. String
 * values therefore have to be converted elsewhere before a typed object can be built. The classes
 * hold no logic and no shared state.
 */
namespace EvreVik.ViewModel
{
    /// <summary>
    /// Every property is a string, and this class has no Root wrapper or typed counterpart here;
    /// any property not assigned stays null.
    /// </summary>
    public class RowAuxProdForn
    {
        public string id_clifor { get; set; }
        public string id_prod { get; set; }
        public string codigo { get; set; }
        public string cod_fornecedor { get; set; }
        public string descricao { get; set; }
        public string qtd_min_compra { get; set; }
        public string unid_compra { get; set; }
        public string vlr_padrao_compra { get; set; }
        public string prazo_entrega { get; set; }
        public string tipo_prazo { get; set; }
        public string forne_padrao { get; set; }
    }

    /// <summary>
    /// Declaring this constructor removes the implicit parameterless one, so no instance can be
    /// created without passing all five values.
    /// </summary>
    public class classDadosAuxFornecedor
    {
        public int id_clifor { get; set; }
        public int id_prazopagamento { get; set; }
        public int transportadorpadrao { get; set; }
        public int default_pagtofrete { get; set; }
        public int id_email { get; set; }

        public classDadosAuxFornecedor(int id_clifor, int id_prazopagamento, int transportadorpadrao, int default_pagtofrete, int id_email)
        {
            // The parameters share their names with the properties, so the this. prefix is
            // required; writing id_clifor = id_clifor would assign the parameter to itself and
            // leave the property at 0.
            this.id_clifor = id_clifor;
            this.id_prazopagamento = id_prazopagamento;
            this.transportadorpadrao = transportadorpadrao;
            this.default_pagtofrete = default_pagtofrete;
            this.id_email = id_email;
        }
    }

    /// <summary>
    /// rows stays null until something assigns it, so a foreach over rows throws
    /// NullReferenceException unless it is checked first.
    /// </summary>
    public class RootAuxFornecedor
    {
        public RowAuxFornecedor[] rows { get; set; }
    }

    /// <summary>
    /// Same five names as classDadosAuxFornecedor, but held as text; a value such as "7" in
    /// id_email must become the int 7 before it can be passed to that constructor.
    /// </summary>
    public class RowAuxFornecedor
    {
        #region Propriedades
        public string id_clifor { get; set; }
        public string id_prazopagamento { get; set; }
        public string transportadorpadrao { get; set; }
        public string default_pagtofrete { get; set; }
        public string id_email { get; set; }
        #endregion
    }

    /// <summary>
    /// Every value is supplied at construction, but the setters stay public, so any field can still
    /// be changed afterwards; fase and ped_obs are the only string fields.
    /// </summary>
    public class InsertUpdateOrdem
    {
        public int id_clifor { get; set; }
        public int id_prazo_pag { get; set; }
        public string fase { get; set; }
        public int tipo_frete { get; set; }
        public int id_user { get; set; }
        public string ped_obs { get; set; }
        public int id_transp { get; set; }
        public int id_email { get; set; }
        public InsertUpdateOrdem(int id_clifor, int id_prazo_pag, string fase, int tipo_frete, int id_user, string ped_obs, int id_transp, int id_email)
        {
            this.id_clifor = id_clifor;
            this.id_prazo_pag = id_prazo_pag;
            this.fase = fase;
            this.tipo_frete = tipo_frete;
            this.id_user = id_user;
            this.ped_obs = ped_obs;
            this.id_transp = id_transp;
            this.id_email = id_email;
        }
    }

    public class classOrdemPendente
    {
        public int id { get; set; }
        public int id_ordem { get; set; }
        public int id_clifor { get; set; }
        public int id_prod { get; set; }
        /// <summary>
        /// Quantities are decimal, so base-10 fractions stay exact: 0.1 plus 0.2 gives exactly 0.3,
        /// which a double would not.
        /// </summary>
        public decimal qtd { get; set; }
        public decimal qtd_entregue { get; set; }
        public string unid_compra { get; set; }

        public classOrdemPendente(int id, int id_ordem, int id_clifor, int id_prod, decimal qtd, decimal qtd_entregue, string unid_compra)
        {
            this.id = id;
            this.id_ordem = id_ordem;
            this.id_clifor = id_clifor;
            this.id_prod = id_prod;
            this.qtd = qtd;
            this.qtd_entregue = qtd_entregue;
            this.unid_compra = unid_compra;
        }
    }

    #region Demandas
    public class classOrdemProducao
    {
    }

    public class RootDemanda
    {
        public RowDemanda[] rows { get; set; }
    }

    /// <summary>
    /// Flags such as tercerizado, cancelado and controlar_estoque arrive as text here, while
    /// classDemanda holds them as bool.
    /// </summary>
    public class RowDemanda
    {
        public string id_demanda { get; set; }
        public string id_pedido { get; set; }
        public string id_prod { get; set; }
        public string codigo { get; set; }
        public string descricao { get; set; }
        public string qtd { get; set; }
        public string unid_uso { get; set; }
        public string tercerizado { get; set; }
        public string contem_estrutura { get; set; }
        public string cancelado { get; set; }
        public string localizador { get; set; }
        public string qtd_estq_mp { get; set; }
        public string qtd_estq_pa { get; set; }
        public string qtd_compras { get; set; }
        public string ax_padrao { get; set; }
        public string controlar_estoque { get; set; }
        public string tem_qtd_reservada { get; set; }
        public string estoq_min { get; set; }
    }

    /// <summary>
    /// Holds a single estoque where RowDemanda has both qtd_estq_mp and qtd_estq_pa, and unidade
    /// where the row has unid_uso; how one row maps onto this class is not defined here.
    /// </summary>
    public class classDemanda
    {
        public int id_demanda { get; set; }
        public int id_pedido { get; set; }
        public int id_prod { get; set; }
        public string codigo { get; set; }
        public string descricao { get; set; }
        public decimal qtd { get; set; }
        public string unidade { get; set; }
        public bool tercerizado { get; set; }
        public bool contem_estrutura { get; set; }
        public bool cancelado { get; set; }
        public string localizador { get; set; }
        public decimal estoque { get; set; }
        public decimal qtd_compras { get; set; }
        public int ax_padrao { get; set; }
        public bool controlar_estoque { get; set; }
        public bool tem_qtd_reservada { get; set; }
        public decimal estoq_min { get; set; }
        


        /// <summary>
        /// Seventeen positional parameters with runs of the same type, for example the three bools
        /// tercerizado, contem_estrutura and cancelado, so swapping two arguments still compiles
        /// and silently stores values in the wrong fields.
        /// </summary>
        public classDemanda(int id_demanda, int id_pedido, int id_prod, string codigo, 
                            string descricao, decimal qtd, string unidade, bool tercerizado, 
                            bool contem_estrutura, bool cancelado, string localizador, decimal estoque,
                            decimal qtd_compras, int ax_padrao, bool controlar_estoque, bool tem_qtd_reservada,
                            decimal estoq_min)
        {
            this.id_demanda = id_demanda;
            this.id_pedido = id_pedido;
            this.id_prod = id_prod;
            this.codigo = codigo;
            this.descricao = descricao;
            this.qtd = qtd;
            this.unidade = unidade;
            this.tercerizado = tercerizado;
            this.contem_estrutura = contem_estrutura;
            this.cancelado = cancelado;
            this.localizador = localizador;
            this.estoque = estoque;
            this.qtd_compras = qtd_compras;
            this.ax_padrao = ax_padrao;
            this.controlar_estoque = controlar_estoque;
            this.tem_qtd_reservada = tem_qtd_reservada;
            this.estoq_min = estoq_min;
        }
    }
    #endregion

    /// <summary>
    /// Quantities are decimal but aliq_ipi stays a string, so its text passes through unparsed; the
    /// Row counterpart also carries id, id_prod, valor_venda and vlr_venda_cliente, which this
    /// class does not keep.
    /// </summary>
    public class DadosAuxProduto
    {
        public string codigo { get; set; }
        public string descricao { get; set; }
        public decimal qtd_min_venda { get; set; }
        public string aliq_ipi { get; set; }
        public int ax_padrao { get; set; }
        public string unid_uso { get; set; }
        public decimal em_estoq { get; set; }

        public DadosAuxProduto(string codigo, string descricao, decimal qtd_min_venda, string aliq_ipi, int ax_padrao, string unid_uso, decimal em_estoq)
        {
            this.codigo = codigo;
            this.descricao = descricao;
            this.qtd_min_venda = qtd_min_venda;
            this.aliq_ipi = aliq_ipi;
            this.ax_padrao = ax_padrao;
            this.unid_uso = unid_uso;
            this.em_estoq = em_estoq;
        }
    }
    
    public class RootDadosAuxProduto
    {
        /// <summary>
        /// Same wrapper shape as the other Root classes: rows is null until assigned.
        /// </summary>
        public RowDadosAuxProduto[] rows { get; set; }
    }

    public class RowDadosAuxProduto
    {
        public string id { get; set; }
        public string id_prod { get; set; }
        public string codigo { get; set; }
        public string descricao { get; set; }
        public string aliq_ipi { get; set; }
        public string valor_venda { get; set; }
        public string qtd_min_venda { get; set; }
        public string unid_uso { get; set; }
        public string vlr_venda_cliente { get; set; }
        public string ax_padrao { get; set; }
        public string em_estoq { get; set; }
    }

    /// <summary>
    /// Carries every field of RowPreParaRoteiro except id_pedido, with id_prod, qtd and tercerizado
    /// typed instead of text.
    /// </summary>
    public class ItensPreParaRoteiro
    {
        public int id_prod { get; set; }
        public string codigo { get; set; }
        public string descricao { get; set; }
        public decimal qtd { get; set; }
        public string unid_uso { get; set; }
        public bool tercerizado { get; set; }

        /// <summary>
        /// A row whose id_prod is "12", qtd "3.5" and tercerizado "true" would need converting to
        /// 12, 3.5m and true before this call.
        /// </summary>
        public ItensPreParaRoteiro(int id_prod, string codigo, string descricao, decimal qtd, string unid_uso, bool tercerizado)
        {
            this.id_prod = id_prod;
            this.codigo = codigo;
            this.descricao = descricao;
            this.qtd = qtd;
            this.unid_uso = unid_uso;
            this.tercerizado = tercerizado;
        }
    }

    public class RootPreParaRoteiro
    {
        public RowPreParaRoteiro[] rows { get; set; }
    }

    public class RowPreParaRoteiro
    {
        public string id_pedido { get; set; }
        public string id_prod { get; set; }
        public string codigo { get; set; }
        public string descricao { get; set; }
        public string qtd { get; set; }
        public string unid_uso { get; set; }
        public string tercerizado { get; set; }
    }
}
