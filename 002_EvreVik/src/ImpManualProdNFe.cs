/*
 * Carries one product row as plain settable properties: ids and codes, description, quantity and
 * unit, unit value, discount and total, plus an int flag and a bool flag.
 */
namespace EvreVik
{
    public class ImpManualProdNFe
    {
        public int id { get; set; }
        public int id_prod { get; set; }
        public string cod_prod { get; set; }
        public string cod_prod_fornec { get; set; }
        public string descricao { get; set; }
        public decimal qtd { get; set; }
        public string unidade { get; set; }
        public decimal val_uni { get; set; }
        public decimal val_desc { get; set; }
        public decimal val_total { get; set; }
        public int ax_padrao { get; set; }
        public bool controlar_estoq { get; set; }

        /// <summary>
        /// Copies each argument into the same-named property and does nothing else; val_total is
        /// stored as given and not computed from qtd, val_uni and val_desc, so any agreement among
        /// them is up to the caller.
        /// </summary>
        public ImpManualProdNFe(int id,int id_prod, string cod_prod, string cod_prod_fornec, string descricao, decimal qtd,
                               string unidade, decimal val_uni, decimal val_desc, decimal val_total, int ax_padrao, bool controlar_estoq)
        {
            this.id = id;
            this.id_prod = id_prod;
            this.cod_prod = cod_prod;
            this.cod_prod_fornec = cod_prod_fornec;
            this.descricao = descricao;
            this.qtd = qtd;
            this.unidade = unidade;
            this.val_uni = val_uni;
            this.val_desc = val_desc;
            this.val_total = val_total;
            this.ax_padrao = ax_padrao;
            this.controlar_estoq = controlar_estoq;
        }
    }
}
