/*
 * Defines a flat record for one imported item, with ids linking it to a product and to its source,
 * plus quantities, values and tax fields, and a wrapper whose rows array carries a batch. Every
 * value is set once through the constructor and stored exactly as passed.
 */
namespace ViewModel
{
    public class ProdImportNFeEntrada
    {
        public int id { get; set; }
        public int id_nf { get; set; }
        public int id_prod { get; set; }
        public string codigo { get; set; }
        public string cProd { get; set; }
        public string cEAN { get; set; }
        public string xProd { get; set; }
        public string nCM { get; set; }
        public string Cest { get; set; }
        /// <summary>
        /// cFOP is an int while the other codes here are strings, so any leading zeros or
        /// separators in a source value are lost once converted.
        /// </summary>
        public int cFOP { get; set; }
        public string unid_uso { get; set; }
        public string unid_compra { get; set; }
        public decimal qCom { get; set; }
        public decimal qtd_uso { get; set; }
        public decimal val_unit { get; set; }
        public decimal vProd { get; set; }
        public decimal vFrete { get; set; }
        public string icms_cst { get; set; }
        public int ax_padrao { get; set; }
        public decimal vicmsst { get; set; }
        public bool controlar_estoque { get; set; }
        public decimal qtd_aux_falcon { get; set; }





        /// <summary>
        /// The parameter order puts id_prod before id_nf, the reverse of the property order, so
        /// callers passing arguments by position must follow this signature and not the property
        /// list.
        /// </summary>
        public ProdImportNFeEntrada(int id, int id_prod, int id_nf, string codigo, string cProd, string cEAN,  string xProd, string nCM, string Cest, 
            int cFOP, string unid_uso, string unid_compra, decimal qCom, decimal qtd_uso, decimal val_unit, decimal vProd, decimal vFrete, string icms_cst, int ax_padrao, decimal vicmsst,
            bool controlar_estoque,  decimal qtd_aux_falcon)
        {
            this.id = id;
            this.id_prod = id_prod;
            this.id_nf = id_nf;
            this.codigo = codigo;
            this.cProd = cProd;
            this.cEAN = cEAN;
            this.xProd = xProd;
            this.nCM = nCM;
            this.Cest = Cest;
            this.cFOP = cFOP;
            this.unid_uso = unid_uso;
            this.unid_compra = unid_compra;
            this.qCom = qCom;
            this.qtd_uso = qtd_uso;
            this.val_unit = val_unit;
            this.vProd = vProd;
            this.vFrete = vFrete;
            this.icms_cst = icms_cst;
            this.ax_padrao = ax_padrao;
            this.vicmsst = vicmsst;
            this.controlar_estoque = controlar_estoque;
            this.qtd_aux_falcon = qtd_aux_falcon;
        }


    }

    /// <summary>
    /// Wraps a batch of rows; it has only the implicit parameterless constructor, so rows is filled
    /// by assignment.
    /// </summary>
    public class RootProdImpNFeEnt
    {
        /// <summary>
        /// Stays null until assigned, so code reading it must handle a missing array as well as an
        /// empty one.
        /// </summary>
        public RowProdImpNFeEnt[] rows { get; set; }
    }
}
