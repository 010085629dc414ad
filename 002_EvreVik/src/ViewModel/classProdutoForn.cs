/*
 * classAuxProdForn pairs a product (id_prod, codigo, descricao) with an id_clifor and the purchase
 * terms for that pair: cod_fornecedor, qtd_min_compra, unid_compra, default value and discount,
 * prazo_entrega with its tipo_prazo, a data_entrega and a forne_padrao flag. All of these are set
 * by one constructor without validation. RootAuxProdForn wraps an array of RowAuxProdForn rows.
 */
using System;

namespace EvreVik.ViewModel
{
    public class classAuxProdForn
    {
        public int id_clifor { get; set; }
        public int id_prod { get; set; }
        public string codigo { get; set; }

        public string cod_fornecedor { get; set; }
        public string descricao { get; set; }
        /// <summary>
        /// qtd_min_compra is only stored; nothing here rejects an order quantity below it.
        /// </summary>
        public decimal qtd_min_compra { get; set; }
        public string unid_compra { get; set; }
        public decimal vlr_padrao_compra { get; set; }
        public decimal vlr_desc { get; set; }
        /// <summary>
        /// prazo_entrega, tipo_prazo and data_entrega are stored independently, and data_entrega is
        /// not computed from the term here, so a prazo_entrega of 5 does not move the date.
        /// </summary>
        public int prazo_entrega { get; set; }
        public string tipo_prazo { get; set; }
        public DateTime data_entrega { get; set; }

        /// <summary>
        /// Nothing in this class keeps forne_padrao true for only one entry per id_prod; that rule,
        /// if wanted, belongs to the code that holds the list.
        /// </summary>
        public bool forne_padrao { get; set; }

        public classAuxProdForn( int id_clifor, int id_prod, string codigo, string cod_fornecedor, string descricao, decimal qtd_min_compra, string unid_compra, decimal vlr_padrao_compra, decimal vlr_desc, int prazo_entrega, string tipo_prazo, DateTime data_entrega,
           bool forne_padrao)
        {        
                this.id_clifor = id_clifor;
                this.id_prod = id_prod;
                this.codigo = codigo;
                this.cod_fornecedor = cod_fornecedor;
                this.descricao = descricao;
                this.qtd_min_compra = qtd_min_compra;
                this.unid_compra = unid_compra;
                this.vlr_padrao_compra = vlr_padrao_compra;
                this.vlr_desc = vlr_desc;
                this.prazo_entrega = prazo_entrega;
                this.tipo_prazo = tipo_prazo;
                this.data_entrega = data_entrega;
                this.forne_padrao = forne_padrao;

        }
    }

    public class RootAuxProdForn
    {
        public RowAuxProdForn[] rows { get; set; }

    }
}
