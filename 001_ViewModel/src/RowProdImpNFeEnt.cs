/*
 * Holds one product line as plain string properties with no logic or checks. Quantities, prices
 * and tax values such as qtd_compra, val_unit and vicmsst stay as text, so any code that sums or
 * compares them must parse them first, and a property never assigned stays null rather than zero.
 */
namespace ViewModel
{
    public class RowProdImpNFeEnt
    {
        public string id { get; set; }

        public string id_prod { get; set; }

        public string id_nf { get; set; }

        public string codigo { get; set; }

        public string cod_forn { get; set; }

        public string cod_barra { get; set; }

        public string descricao { get; set; }

        public string ncm { get; set; }

        public string cest { get; set; }

        public string cfop_nfe { get; set; }

        public string unid_uso { get; set; }

        public string unid_compra { get; set; }

        public string qtd_compra { get; set; }

        public string qtd_uso { get; set; }

        public string val_unit { get; set; }

        public string valor_total { get; set; }

        public string vfrete { get; set; }

        public string icms_cst { get; set; }

        public string ax_padrao { get; set; }

        public string vicmsst { get; set; }

        public string controlar_estoque { get; set; }

        public string qtd_aux_falcon { get; set; }
    }
}
