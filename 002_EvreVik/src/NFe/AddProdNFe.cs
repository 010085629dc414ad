using EvreVik.Email;
using EvreVik.sql_Insert;
using Npgsql;
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows;
using ViewModel;

namespace EvreVik.NFe
{
    /// <summary>
    /// Adds products as lines of an invoice (nfe_produtos): the PDV sale, the order screens that
    /// turn an order into an NF-e, the product table and cadNFe. Each line takes its fiscal codes
    /// and rates from the product record; the screens recalculate the line and the invoice totals
    /// afterwards.
    /// </summary>
    public class AddProdNFe
    {
        private EnviaEmailSSL email = new EnviaEmailSSL();
        private InsertEstoque movEstoque = new InsertEstoque();

        /// <summary>
        /// Inserts one line per product in Produto into invoice id_nfe and returns the id of the
        /// last line written, or 0 when a line could not be written.
        /// TipoMov "S" takes the quantity out of the product's stock axis into the reservation
        /// (axis 4) for a product whose stock is controlled; any other value moves no stock.
        /// tipo_nf 1 is an outgoing invoice (CFOP 5xxx/6xxx), 0 an incoming one (1xxx/2xxx).
        /// A CFOP of "0" or "" takes the product's outgoing CFOP. ForaDoEstado moves that CFOP to
        /// the other-state range. Qtd and VlrUnit of 0 mean one unit at the product's sale price.
        /// xPed and nItemPed are the customer's purchase order and its item number.
        /// </summary>
        public async Task<int> AddProd(string StrConn, int id_nfe, string TipoMov, int tipo_nf, string CFOP,
            ObservableCollection<classProduto> Produto, int id_clifor, int modelo, bool ForaDoEstado,
            decimal Qtd, decimal VlrUnit, decimal VlrDesc, int id_user, int id_pedido, decimal prc_desc_promo,
            string xPed, int nItemPed)
        {
            int MAX_ID = 0;
            if (Produto == null) return 0;

            foreach (classProduto p in Produto)
            {
                decimal qtd = Qtd > 0 ? Qtd : 1;
                decimal vUnit = VlrUnit > 0 ? VlrUnit : p.valor_venda;
                decimal vDesc = VlrDesc;
                decimal valor_total = Math.Round(qtd * vUnit, 2);

                int cfop = 0;
                int.TryParse(CFOP, out cfop);
                if (cfop == 0) cfop = p.cfop_saida;
                // The first digit says the direction and the place: 5/6 outgoing inside/outside the
                // state, 1/2 incoming inside/outside the state.
                if (cfop >= 1000)
                {
                    int resto = cfop % 1000;
                    if (tipo_nf == 1) cfop = (ForaDoEstado ? 6000 : 5000) + resto;
                    else cfop = (ForaDoEstado ? 2000 : 1000) + resto;
                }

                // ICMS on the net value, reduced by predbc percent.
                decimal vbc = 0, vicms = 0;
                if (p.aliq_icms > 0)
                {
                    vbc = Math.Round((valor_total - vDesc) * (1 - p.predbc / 100), 2);
                    vicms = Math.Round(vbc * p.aliq_icms / 100, 2);
                }
                // IPI on the gross value.
                decimal pipi = Percentual(p.aliq_ipi);
                decimal ipi_bc = pipi > 0 ? valor_total : 0;
                decimal ipi_vipi = Math.Round(ipi_bc * pipi / 100, 2);
                // PIS and COFINS on the net value.
                decimal pis_vbc = p.aliq_pis > 0 ? valor_total - vDesc : 0;
                decimal pis_vpis = Math.Round(pis_vbc * p.aliq_pis / 100, 2);
                decimal cofins_vbc = p.aliq_cofins > 0 ? valor_total - vDesc : 0;
                decimal cofins_vcofins = Math.Round(cofins_vbc * p.aliq_cofins / 100, 2);

                try
                {
                    using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
                    {
                        Conex1.Open();
                        string INSERT = "insert into nfe_produtos (id_nfe, id_prod, codigo_prod, cod_barra, descricao, ncm, cest, cfop_nfe, unid, qtd, val_unit, valor_total, ean_trib, unid_trib, qtd_trib, vdesc, valor_total_trib, voutros, indtot, xped, nitem_ped, inf_adprod, orig, icms_cst, modbc, predbc, vbc, picms, vicms, modbcst, pmvast, predbcst, picmsst, cenq, ipi_cst, ipi_pipi, ipi_bc, ipi_vipi, pis_cst, pis_vbc, pis_ppis, pis_vpis, cofins_cst, cofins_vbc, cofins_pcofins, cofins_vcofins, nfci, pcredsn, peso_liq, ind_escala, ax_padrao, cnpj_fab, id_pedido, prc_desconto) values (@id_nfe, @id_prod, @codigo_prod, @cod_barra, @descricao, @ncm, @cest, @cfop_nfe, @unid, @qtd, @val_unit, @valor_total, @ean_trib, @unid_trib, @qtd_trib, @vdesc, @valor_total_trib, @voutros, @indtot, @xped, @nitem_ped, @inf_adprod, @orig, @icms_cst, @modbc, @predbc, @vbc, @picms, @vicms, @modbcst, @pmvast, @predbcst, @picmsst, @cenq, @ipi_cst, @ipi_pipi, @ipi_bc, @ipi_vipi, @pis_cst, @pis_vbc, @pis_ppis, @pis_vpis, @cofins_cst, @cofins_vbc, @cofins_pcofins, @cofins_vcofins, @nfci, @pcredsn, @peso_liq, @ind_escala, @ax_padrao, @cnpj_fab, @id_pedido, @prc_desconto) returning id";
                        using (NpgsqlCommand pgCom = new NpgsqlCommand(INSERT, Conex1))
                        {
                            pgCom.Parameters.AddWithValue("id_nfe", id_nfe);
                            pgCom.Parameters.AddWithValue("id_prod", p.id_prod);
                            pgCom.Parameters.AddWithValue("codigo_prod", p.codigo ?? "");
                            pgCom.Parameters.AddWithValue("cod_barra", p.cod_barra_princ ?? "");
                            pgCom.Parameters.AddWithValue("descricao", p.descricao ?? "");
                            pgCom.Parameters.AddWithValue("ncm", p.cod_ncm ?? "");
                            pgCom.Parameters.AddWithValue("cest", p.cod_cest ?? "");
                            pgCom.Parameters.AddWithValue("cfop_nfe", cfop);
                            pgCom.Parameters.AddWithValue("unid", p.unid_uso ?? "");
                            pgCom.Parameters.AddWithValue("qtd", qtd);
                            pgCom.Parameters.AddWithValue("val_unit", vUnit);
                            pgCom.Parameters.AddWithValue("valor_total", valor_total);
                            pgCom.Parameters.AddWithValue("ean_trib", p.cod_barra_princ ?? "");
                            pgCom.Parameters.AddWithValue("unid_trib", p.unid_uso ?? "");
                            pgCom.Parameters.AddWithValue("qtd_trib", qtd);
                            pgCom.Parameters.AddWithValue("vdesc", vDesc);
                            pgCom.Parameters.AddWithValue("valor_total_trib", valor_total);
                            pgCom.Parameters.AddWithValue("voutros", 0m);
                            pgCom.Parameters.AddWithValue("indtot", 1); // the line adds to the invoice total
                            pgCom.Parameters.AddWithValue("xped", xPed ?? "");
                            pgCom.Parameters.AddWithValue("nitem_ped", nItemPed);
                            pgCom.Parameters.AddWithValue("inf_adprod", p.inf_adprod ?? "");
                            pgCom.Parameters.AddWithValue("orig", p.prod_origem);
                            pgCom.Parameters.AddWithValue("icms_cst", p.cst_icsms ?? "");
                            pgCom.Parameters.AddWithValue("modbc", p.modbc);
                            pgCom.Parameters.AddWithValue("predbc", p.predbc);
                            pgCom.Parameters.AddWithValue("vbc", vbc);
                            pgCom.Parameters.AddWithValue("picms", p.aliq_icms);
                            pgCom.Parameters.AddWithValue("vicms", vicms);
                            pgCom.Parameters.AddWithValue("modbcst", p.modbcst);
                            pgCom.Parameters.AddWithValue("pmvast", p.pmvast);
                            pgCom.Parameters.AddWithValue("predbcst", p.predbcst);
                            pgCom.Parameters.AddWithValue("picmsst", p.picmsst);
                            pgCom.Parameters.AddWithValue("cenq", p.enq_ipi ?? "");
                            pgCom.Parameters.AddWithValue("ipi_cst", p.cst_ipi ?? "");
                            pgCom.Parameters.AddWithValue("ipi_pipi", p.aliq_ipi ?? "");
                            pgCom.Parameters.AddWithValue("ipi_bc", ipi_bc);
                            pgCom.Parameters.AddWithValue("ipi_vipi", ipi_vipi);
                            pgCom.Parameters.AddWithValue("pis_cst", p.cst_pis ?? "");
                            pgCom.Parameters.AddWithValue("pis_vbc", pis_vbc);
                            pgCom.Parameters.AddWithValue("pis_ppis", p.aliq_pis);
                            pgCom.Parameters.AddWithValue("pis_vpis", pis_vpis);
                            pgCom.Parameters.AddWithValue("cofins_cst", p.cst_cofins ?? "");
                            pgCom.Parameters.AddWithValue("cofins_vbc", cofins_vbc);
                            pgCom.Parameters.AddWithValue("cofins_pcofins", p.aliq_cofins);
                            pgCom.Parameters.AddWithValue("cofins_vcofins", cofins_vcofins);
                            pgCom.Parameters.AddWithValue("nfci", p.nfci ?? "");
                            pgCom.Parameters.AddWithValue("pcredsn", p.pcredsn);
                            pgCom.Parameters.AddWithValue("peso_liq", p.peso * qtd);
                            pgCom.Parameters.AddWithValue("ind_escala", p.ind_escala ?? "");
                            pgCom.Parameters.AddWithValue("ax_padrao", p.ax_padrao);
                            pgCom.Parameters.AddWithValue("cnpj_fab", p.cnpj_fab ?? "");
                            if (id_pedido == 0)
                                pgCom.Parameters.AddWithValue("id_pedido", DBNull.Value);
                            else
                                pgCom.Parameters.AddWithValue("id_pedido", id_pedido);
                            pgCom.Parameters.AddWithValue("prc_desconto", prc_desc_promo);

                            MAX_ID = Convert.ToInt32(pgCom.ExecuteScalar());
                        }
                    }
                }
                catch (Exception ex)
                {
                    email.EnviaErro("AddProdNFe - AddProd()", ex.ToString());
                    MessageBox.Show(ex.ToString());
                    return 0;
                }

                // A sale reserves what it sells: the quantity leaves the product's axis for the
                // reservation axis 4 and a reservation row ties it to the invoice line.
                if (TipoMov == "S" && p.controlar_estoque)
                    await movEstoque.InsertEstoqueReservadosNFe(StrConn, p.ax_padrao, p.id_prod, qtd, id_user, id_nfe, MAX_ID);
            }
            return MAX_ID;
        }

        /// <summary>
        /// The product keeps its IPI rate as text; "5", "5,00" and "5.00" all read as 5.
        /// </summary>
        private static decimal Percentual(string valor)
        {
            decimal r;
            if (string.IsNullOrEmpty(valor)) return 0;
            if (decimal.TryParse(valor.Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture, out r)) return r;
            return 0;
        }
    }
}
