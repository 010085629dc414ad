using EvreVik.Email;
using EvreVik.sql_Insert;
using Npgsql;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace EvreVik.NFe
{
    /// <summary>
    /// Adds registered products as lines of an NF-e/NFC-e (nfe_produtos), each with the tax
    /// defaults of its registration, and reserves the stock of an outgoing line.
    /// </summary>
    public class AddProdNFe
    {
        private EnviaEmailSSL email = new EnviaEmailSSL();
        private global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();

        /// <summary>
        /// Columns whose type differs between databases (percentages and weight kept as text or
        /// numbers) get untyped parameters, which the server converts to the column's type.
        /// Writes one line per product of Produto into invoice id_nfe and returns the id of the
        /// last line written, 0 when none was.
        /// CFOP "0" (or empty) takes the product's exit CFOP, turned into the interstate one
        /// (first digit 6) when ForaEstado. A zero Qtd means one unit and a zero ValorUnit the
        /// product's sale price; ValorDesc is the line discount and prc_desc_promo its percentage.
        /// An exit line ("S") of a product with stock control reserves its quantity for the
        /// invoice, except under CFOP 5922/6922, for which no stock moves, as when a line is
        /// removed. id_clifor, TipoNFe and Modelo identify the invoice the caller is filling and
        /// change nothing in the line.
        /// </summary>
        public async Task<int> AddProd(string StrConn, int id_nfe, string TipoES, int TipoNFe, string CFOP,
            ObservableCollection<global::ViewModel.classProduto> Produto, int id_clifor, int Modelo, bool ForaEstado,
            decimal Qtd, decimal ValorUnit, decimal ValorDesc, int id_user, int id_pedido, decimal prc_desc_promo,
            string xPed, int nItemPed)
        {
            int id_linha = 0;
            if (Produto == null) return 0;

            foreach (global::ViewModel.classProduto p in Produto)
            {
                int cfop = 0;
                if (!string.IsNullOrEmpty(CFOP) && !CFOP.Trim().Equals("0"))
                    int.TryParse(CFOP.Trim(), out cfop);
                else
                {
                    cfop = p.cfop_saida;
                    if (ForaEstado && cfop >= 5000 && cfop < 6000) cfop += 1000;
                }

                decimal qtd = Qtd > 0 ? Qtd : 1;
                decimal val_unit = ValorUnit > 0 ? ValorUnit : p.valor_venda;
                decimal valor_total = Math.Round(qtd * val_unit, 2);
                decimal vdesc = ValorDesc;
                decimal baseCalc = valor_total - vdesc;

                decimal picms = p.aliq_icms;
                decimal predbc = p.aliq_icms_redu;
                decimal vbc = picms > 0 ? Math.Round(baseCalc * (1 - predbc / 100), 2) : 0;
                decimal vicms = Math.Round(vbc * picms / 100, 2);

                decimal pipi = Aux.ConverterParaDecimal(p.aliq_ipi ?? "0");
                decimal ipi_bc = pipi > 0 ? valor_total : 0;
                decimal ipi_vipi = Math.Round(ipi_bc * pipi / 100, 2);

                decimal pis_vbc = p.aliq_pis > 0 ? baseCalc : 0;
                decimal pis_vpis = Math.Round(pis_vbc * p.aliq_pis / 100, 2);
                decimal cofins_vbc = p.aliq_cofins > 0 ? baseCalc : 0;
                decimal cofins_vcofins = Math.Round(cofins_vbc * p.aliq_cofins / 100, 2);

                decimal vcredicmssn = Math.Round(baseCalc * p.pcredsn / 100, 2);

                using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
                {
                    try
                    {
                        Conex1.Open();
                        string INSERT = "insert into nfe_produtos (id_nfe, id_prod, num_item_nfe, codigo_prod, cod_barra, descricao, ncm, cest, cfop_nfe, unid, qtd, val_unit, valor_total," +
                            " ean_trib, unid_trib, qtd_trib, vdesc, prc_desconto, valor_total_trib, voutros, voutro, indtot, xped, nitem_ped, id_pedido, inf_adprod, orig," +
                            " icms_cst, modbc, predbc, vbc, picms, vicms, icms_vicmsdeson, modbcst, pmvast, icms_vbcstret, icms_vicmsstret, predbcst, vbcst, picmsst, vicmsst, icms_pst," +
                            " cenq, ipi_cst, ipi_ex, ipi_pipi, ipi_bc, ipi_vipi, ipi_pdevol, ipi_vipidevol," +
                            " pis_cst, pis_vbc, pis_ppis, pis_vpis, cofins_cst, cofins_vbc, cofins_pcofins, cofins_vcofins," +
                            " nfci, vseg, vfrete, pcredsn, vcredicmssn, vii, peso_liq, ind_escala, cnpj_fab, ax_padrao, calc_auto," +
                            " vbc_uf_dest, vbc_fcpuf_dest, pfcp_uf_dest, picms_uf_dest, picms_inter, picms_inter_part, vfcp_uf_dest, vicms_uf_dest, vicms_uf_remet)" +
                            " values (@id_nfe, @id_prod, (select count(*) + 1 from nfe_produtos where id_nfe = @id_nfe), @codigo_prod, @cod_barra, @descricao, @ncm, @cest, @cfop_nfe, @unid, @qtd, @val_unit, @valor_total," +
                            " @cod_barra, @unid, @qtd, @vdesc, @prc_desconto, 0, 0, 0, 1, @xped, @nitem_ped, @id_pedido, @inf_adprod, @orig," +
                            " @icms_cst, @modbc, @predbc, @vbc, @picms, @vicms, 0, @modbcst, @pmvast, 0, 0, @predbcst, 0, @picmsst, 0, 0," +
                            " @cenq, @ipi_cst, @ipi_ex, @ipi_pipi, @ipi_bc, @ipi_vipi, 0, 0," +
                            " @pis_cst, @pis_vbc, @pis_ppis, @pis_vpis, @cofins_cst, @cofins_vbc, @cofins_pcofins, @cofins_vcofins," +
                            " @nfci, 0, 0, @pcredsn, @vcredicmssn, 0, @peso_liq, @ind_escala, @cnpj_fab, @ax_padrao, 'true'," +
                            " 0, 0, 0, 0, 0, 0, 0, 0, 0) returning id";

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
                            pgCom.Parameters.AddWithValue("val_unit", val_unit);
                            pgCom.Parameters.AddWithValue("valor_total", valor_total);
                            pgCom.Parameters.AddWithValue("vdesc", vdesc);
                            pgCom.Parameters.Add(new NpgsqlParameter("prc_desconto", NpgsqlTypes.NpgsqlDbType.Unknown) { Value = prc_desc_promo.ToString(System.Globalization.CultureInfo.InvariantCulture) });
                            pgCom.Parameters.AddWithValue("xped", xPed ?? "");
                            pgCom.Parameters.AddWithValue("nitem_ped", nItemPed);
                            pgCom.Parameters.AddWithValue("id_pedido", id_pedido);
                            pgCom.Parameters.AddWithValue("inf_adprod", p.inf_adprod ?? "");
                            pgCom.Parameters.AddWithValue("orig", p.prod_origem);
                            pgCom.Parameters.AddWithValue("icms_cst", p.cst_icsms ?? "");
                            pgCom.Parameters.AddWithValue("modbc", p.modbc);
                            pgCom.Parameters.AddWithValue("predbc", predbc);
                            pgCom.Parameters.AddWithValue("vbc", vbc);
                            pgCom.Parameters.AddWithValue("picms", picms);
                            pgCom.Parameters.AddWithValue("vicms", vicms);
                            pgCom.Parameters.AddWithValue("modbcst", p.modbcst);
                            pgCom.Parameters.AddWithValue("pmvast", p.pmvast);
                            pgCom.Parameters.AddWithValue("predbcst", p.predbcst);
                            pgCom.Parameters.AddWithValue("picmsst", p.picmsst);
                            pgCom.Parameters.AddWithValue("cenq", p.enq_ipi ?? "");
                            pgCom.Parameters.AddWithValue("ipi_cst", p.cst_ipi ?? "");
                            if (string.IsNullOrEmpty(p.extipi))
                                pgCom.Parameters.AddWithValue("ipi_ex", 0);
                            else
                                pgCom.Parameters.Add(new NpgsqlParameter("ipi_ex", NpgsqlTypes.NpgsqlDbType.Unknown) { Value = p.extipi });
                            pgCom.Parameters.Add(new NpgsqlParameter("ipi_pipi", NpgsqlTypes.NpgsqlDbType.Unknown) { Value = pipi.ToString(System.Globalization.CultureInfo.InvariantCulture) });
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
                            pgCom.Parameters.AddWithValue("vcredicmssn", vcredicmssn);
                            pgCom.Parameters.Add(new NpgsqlParameter("peso_liq", NpgsqlTypes.NpgsqlDbType.Unknown) { Value = p.peso.ToString(System.Globalization.CultureInfo.InvariantCulture) });
                            if (string.IsNullOrEmpty(p.ind_escala))
                                pgCom.Parameters.AddWithValue("ind_escala", DBNull.Value);
                            else
                                pgCom.Parameters.AddWithValue("ind_escala", p.ind_escala);
                            pgCom.Parameters.AddWithValue("cnpj_fab", p.cnpj_fab ?? "");
                            pgCom.Parameters.AddWithValue("ax_padrao", (short)p.ax_padrao);

                            id_linha = Convert.ToInt32(pgCom.ExecuteScalar());
                        }

                        // ST where the product's CST (10, 70) or a CFOP of the substitute taxpayer calls
                        // for it, and the destination state's share where the invoice's header does, by
                        // the calculators the item window runs on the line (NFeProdutoDetalhe).
                        var cab = new EvreVik.ViewModel.classNFeCabecalho();
                        using (NpgsqlCommand pgCab = new NpgsqlCommand("select ind_final, id_dest, ind_ie_dest from nfe_cabecalho where id = @id_nfe", Conex1))
                        {
                            pgCab.Parameters.AddWithValue("id_nfe", id_nfe);
                            using (NpgsqlDataReader ds1 = pgCab.ExecuteReader())
                                if (ds1.Read())
                                {
                                    cab.ind_final = Aux.StringToInt(ds1["ind_final"].ToString());
                                    cab.id_dest = Aux.StringToInt(ds1["id_dest"].ToString());
                                    cab.ind_ie_dest = Aux.StringToInt(ds1["ind_ie_dest"].ToString());
                                }
                        }
                        SharedVariables.apps.id_prod_nfe = id_linha;
                        if ("10".Equals(p.cst_icsms) || "70".Equals(p.cst_icsms) || await new EvreVik.Selects.SelectAuxNFe().CalcularST(StrConn, cfop.ToString()))
                            new EvreVik.Classes.classImpostoICMSST().CalculodoICMSST(cab);
                        string ncm = p.cod_ncm ?? "";
                        new EvreVik.Classes.classICMSUFDestino().GetProdutoNCM(cab, ncm.StartsWith("72") || ncm.StartsWith("73"));
                    }
                    catch (Exception ex)
                    {
                        if (!Aux.MessagemErrosPostgres(ex.ToString()))
                            email.EnviaErro("AddProdNFe - AddProd()", ex.ToString());
                        return 0;
                    }
                }

                // InsertEstoque is created only here: it holds the WPF application object, which
                // the rest of AddProd does not need.
                if ("S".Equals(TipoES) && p.controlar_estoque && cfop != 5922 && cfop != 6922)
                    await new InsertEstoque().InsertEstoqueReservadosNFe(StrConn, p.ax_padrao, p.id_prod, qtd, id_user, id_nfe, id_linha);
            }
            return id_linha;
        }
    }
}
