/*
 * Copies the product lines of an existing NFe, given by id_nfe_referencia, into new nfe_produtos
 * rows that belong to id_nfe. Each product goes either straight into PostgreSQL through a
 * parameterized Npgsql insert or, when SharedVariables.apps.VersaoWeb is true, into a one-element
 * JSON array posted through the web helper. InsertProdutoNfeSaida copies the rows fetched by
 * ListaNFeProduto and rewrites their CFOP. InsertProdutoNfeEntrada reads ListaProdutoXMLEntrada,
 * sizes each quantity from the product structure, third-party stock and qtd_aux_falcon, maps CFOPs
 * and picks CSTs from crt. Both insert methods first fill lists held in the shared helper fields
 * and then walk them, using the private JSON builders for the web path.
 */
using EvreVik.Email;
using EvreVik.Selects;
using EvreVik.ViewModel;
using Npgsql;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace EvreVik.sql_Insert
{
    /// <summary>
    /// Holds no per-call data of its own beyond the helper objects below; in the database path each
    /// public method opens and disposes one connection per product.
    /// </summary>
    public class InsertProdutoNotaComplementar
    {
        private App app = Application.Current as App;
        /// <summary>
        /// Receives the full exception text of a failed database insert, but only when
        /// Aux.MessagemErrosPostgres returns false for that text.
        /// </summary>
        private EnviaEmailSSL email = new EnviaEmailSSL();
        /// <summary>
        /// Supplies MessagemErrosPostgres for insert errors and EscapaJson for the free-text fields
        /// descricao and inf_adprod in both JSON builders.
        /// </summary>
        private global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();
        /// <summary>
        /// Holds the fetched product lists: ListProduto after ListaNFeProduto and
        /// ListProdNFeEntrada after ListaProdutoXMLEntrada; each insert method iterates whatever
        /// list its preceding fetch left in this shared instance.
        /// </summary>
        private SelectNFeProduto s_NFeProduto = new SelectNFeProduto();
        /// <summary>
        /// Receives each JSON array built below through InsertProdClienteNFe when the web version
        /// is active.
        /// </summary>
        private classWebServiceRestFull.classWebAuxSelectNFe wAuxNFe = new classWebServiceRestFull.classWebAuxSelectNFe();
        /// <summary>
        /// Filled by BuscaEstoqTerceiroProdutos with per-product qtd_faltante values, which cap the
        /// return quantities in InsertProdutoNfeEntrada.
        /// </summary>
        private SelectEstoqueTerceiros sEstoqTerceiros = new SelectEstoqueTerceiros();

        /// <summary>
        /// Declared async void, so the caller gets control back at the first await that does not
        /// finish synchronously and cannot await completion or catch what the awaited calls throw.
        /// For each product of the referenced note it adds a copy under id_nfe; a non-empty
        /// UsarCFOP replaces every CFOP in the database path, and crt only reaches the JSON
        /// builder.
        /// </summary>
        public async void InsertProdutoNfeSaida(string StrConn, int crt, int id_nfe_referencia, int id_nfe, string UsarCFOP)
        {
            // Loads the products whose ID_NFE equals the referenced note into
            // s_NFeProduto.ListProduto; the remaining arguments are passed as 0 and empty strings.
            await s_NFeProduto.ListaNFeProduto(StrConn, id_nfe_referencia.ToString(), "ID_NFE", 0, "", "");
            // An empty list inserts nothing and shows nothing. Each product is handled on its own,
            // so a failed insert does not stop the next one.
            foreach (classNFeProduto c in s_NFeProduto.ListProduto)
            {
                // The choice between the web service and the database is read again for every
                // product from SharedVariables.apps.VersaoWeb.
                if (SharedVariables.apps.VersaoWeb)
                {
                    // The web path sends quantities, values and most tax amounts as zero and uses
                    // c.cfop_nfe unchanged; the UsarCFOP and CFOPCod rules below apply only to the
                    // database path.
                    string JSon = CriarJSonProdutoNFeSaida(c, id_nfe, crt);
                    // The web call is awaited before the next product is handled, so products are
                    // sent one at a time in list order.
                    int MaxIdProd = await wAuxNFe.InsertProdClienteNFe(JSon);
                }
                else
                {
                    // A new connection is opened and disposed for every product, and no
                    // transaction spans the loop, so rows already inserted stay when a later one
                    // fails.
                    using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
                    {
                        Conex1.Open();
                        // Npgsql binds the @names by parameter name, so the AddWithValue calls
                        // below need not follow the column order, but every placeholder must
                        // receive exactly one parameter on each branch.
                        String INSERT = "insert into nfe_produtos (id_nfe, id_prod, codigo_prod, cod_barra, descricao, ncm, cest, cfop_nfe, unid, qtd, val_unit, valor_total, ean_trib, unid_trib, qtd_trib, vdesc, valor_total_trib, voutros, indtot, xped, nitem_ped, inf_adprod, orig, icms_cst, modbc, predbc, vbc, picms, vicms, icms_vicmsdeson, mot_des_icms, modbcst, pmvast, icms_vbcstret, icms_vicmsstret, predbcst, vbcst, picmsst, vicmsst, cenq, ipi_cst, ipi_pipi, ipi_bc, ipi_vipi, pis_cst, pis_vbc, pis_ppis, pis_vpis, cofins_cst, cofins_vbc, cofins_pcofins, cofins_vcofins, nfci, vseg, vfrete, voutro, pcredsn, vcredicmssn, vii, peso_liq, ind_escala, ax_padrao, cnpj_fab) values (@id_nfe, @id_prod, @codigo_prod, @cod_barra, @descricao, @ncm, @cest, @cfop_nfe, @unid, @qtd, @val_unit, @valor_total, @ean_trib, @unid_trib, @qtd_trib, @vdesc, @valor_total_trib, @voutros, @indtot, @xped, @nitem_ped, @inf_adprod, @orig, @icms_cst, @modbc, @predbc, @vbc, @picms, @vicms, @icms_vicmsdeson, @mot_des_icms, @modbcst, @pmvast, @icms_vbcstret, @icms_vicmsstret, @predbcst, @vbcst, @picmsst, @vicmsst, @cenq, @ipi_cst, @ipi_pipi, @ipi_bc, @ipi_vipi, @pis_cst, @pis_vbc, @pis_ppis, @pis_vpis, @cofins_cst, @cofins_vbc, @cofins_pcofins, @cofins_vcofins, @nfci, @vseg, @vfrete, @voutro, @pcredsn, @vcredicmssn, @vii, @peso_liq, @ind_escala, @ax_padrao, @cnpj_fab) ";
                        using (NpgsqlCommand pgCom = new NpgsqlCommand(INSERT, Conex1))
                        {
                            pgCom.Parameters.AddWithValue("id_nfe", id_nfe);
                            pgCom.Parameters.AddWithValue("id_prod", c.id_prod);
                            pgCom.Parameters.AddWithValue("codigo_prod", c.codigo_prod);
                            pgCom.Parameters.AddWithValue("cod_barra", c.cod_barra);
                            pgCom.Parameters.AddWithValue("descricao", c.descricao);
                            pgCom.Parameters.AddWithValue("ncm", c.ncm);
                            pgCom.Parameters.AddWithValue("cest", c.cest);
                            string CFOP = "";
                            // Without UsarCFOP, the CFOP keeps the last three digits of the
                            // product's CFOP and takes its first digit from
                            // SharedVariables.apps.CFOPCod; for example CFOPCod "6102" and
                            // cfop_nfe 5101 give "6" + "101" = 6101. Substring(1, 3) needs
                            // cfop_nfe to print as at least four characters, or it throws before
                            // the insert runs.
                            if (!String.IsNullOrEmpty(UsarCFOP))
                                CFOP = UsarCFOP;
                            else
                                CFOP = SharedVariables.apps.CFOPCod.Substring(0, 1) + c.cfop_nfe.ToString().Substring(1, 3);
                            // Convert.ToInt16 throws if the text is not numeric or exceeds 32767;
                            // any four-digit CFOP fits.
                            pgCom.Parameters.AddWithValue("cfop_nfe", Convert.ToInt16(CFOP));
                            pgCom.Parameters.AddWithValue("unid", c.unid);
                            // Quantity, unit price and total are copied from the source line as
                            // loaded; only the JSON builder zeroes them.
                            pgCom.Parameters.AddWithValue("qtd", c.qtd);
                            pgCom.Parameters.AddWithValue("val_unit", c.val_unit);                            
                            pgCom.Parameters.AddWithValue("valor_total", c.valor_total); 
                            
                            pgCom.Parameters.AddWithValue("ean_trib", c.ean_trib);
                            pgCom.Parameters.AddWithValue("unid_trib", c.unid_trib);
                            pgCom.Parameters.AddWithValue("qtd_trib", c.qtd_trib);
                            pgCom.Parameters.AddWithValue("vdesc", c.vdesc);
                            pgCom.Parameters.AddWithValue("valor_total_trib", c.valor_total_trib);
                            pgCom.Parameters.AddWithValue("voutros", c.voutros);
                            pgCom.Parameters.AddWithValue("indtot", c.indtot);
                            pgCom.Parameters.AddWithValue("xped", c.xped);
                            pgCom.Parameters.AddWithValue("nitem_ped", c.nitem_ped);
                            pgCom.Parameters.AddWithValue("inf_adprod", c.inf_adprod);
                            pgCom.Parameters.AddWithValue("orig", c.orig);

                            // CFOPs 5929 and 6929, passed in UsarCFOP, force the fixed CSTs below
                            // and zero every ICMS, IPI, PIS and COFINS base, rate and amount,
                            // whatever the source line carried.
                            if (!string.IsNullOrEmpty(UsarCFOP) && (UsarCFOP.Equals("5929") || UsarCFOP.Equals("6929")))
                            {
                                pgCom.Parameters.AddWithValue("icms_cst", "900");//Outras
                                pgCom.Parameters.AddWithValue("ipi_cst", "99");//99 = Outras Saídas
                                pgCom.Parameters.AddWithValue("pis_cst", "49");//49 = Outras Operações de Saída
                                pgCom.Parameters.AddWithValue("cofins_cst", "49");//49 = Outras Operações de Saída

                                // modbc is fixed at 3 alongside the zeroed ICMS fields of this
                                // branch.
                                pgCom.Parameters.AddWithValue("modbc", 3);
                                pgCom.Parameters.AddWithValue("vbc", 0);
                                pgCom.Parameters.AddWithValue("picms", 0);
                                pgCom.Parameters.AddWithValue("vicms", 0);

                                pgCom.Parameters.AddWithValue("ipi_pipi", 0);
                                pgCom.Parameters.AddWithValue("ipi_bc", 0);
                                pgCom.Parameters.AddWithValue("ipi_vipi", 0);
                                pgCom.Parameters.AddWithValue("pis_vbc", 0);
                                pgCom.Parameters.AddWithValue("pis_ppis", 0);
                                pgCom.Parameters.AddWithValue("pis_vpis", 0);
                                pgCom.Parameters.AddWithValue("cofins_vbc", 0);
                                pgCom.Parameters.AddWithValue("cofins_pcofins", 0);
                                pgCom.Parameters.AddWithValue("cofins_vcofins", 0);

                                // cenq is fixed at 999 here instead of being copied from the
                                // product.
                                pgCom.Parameters.AddWithValue("cenq", 999);
                            }
                            else
                            {
                                // Any other CFOP copies the ICMS base mode, the four CSTs, the
                                // IPI, PIS and COFINS bases, rates and amounts, and cenq from the
                                // source line.
                                pgCom.Parameters.AddWithValue("modbc", c.modbc);
                                pgCom.Parameters.AddWithValue("vbc", c.vbc);
                                pgCom.Parameters.AddWithValue("picms", c.picms);
                                pgCom.Parameters.AddWithValue("vicms", c.vicms);
                                pgCom.Parameters.AddWithValue("icms_cst", c.icms_cst);
                                pgCom.Parameters.AddWithValue("ipi_cst", c.ipi_cst);
                                pgCom.Parameters.AddWithValue("pis_cst", c.pis_cst);
                                pgCom.Parameters.AddWithValue("cofins_cst", c.cofins_cst);

                                pgCom.Parameters.AddWithValue("ipi_pipi", c.ipi_pipi);
                                pgCom.Parameters.AddWithValue("ipi_bc", c.ipi_bc);
                                pgCom.Parameters.AddWithValue("ipi_vipi", c.ipi_vipi);
                                pgCom.Parameters.AddWithValue("pis_vbc", c.pis_vbc);
                                pgCom.Parameters.AddWithValue("pis_ppis", c.pis_ppis);
                                pgCom.Parameters.AddWithValue("pis_vpis", c.pis_vpis);
                                pgCom.Parameters.AddWithValue("cofins_vbc", c.cofins_vbc);
                                pgCom.Parameters.AddWithValue("cofins_pcofins", c.cofins_pcofins);
                                pgCom.Parameters.AddWithValue("cofins_vcofins", c.cofins_vcofins);
                                pgCom.Parameters.AddWithValue("cenq", c.cenq);
                            }
                            // These ICMS reduction, exemption and substitution fields are copied
                            // on both branches, the 5929/6929 branch included.
                            pgCom.Parameters.AddWithValue("predbc", c.predbc);
                            pgCom.Parameters.AddWithValue("icms_vicmsdeson", c.icms_vicmsdeson);
                            pgCom.Parameters.AddWithValue("mot_des_icms", c.mot_des_icms);
                            pgCom.Parameters.AddWithValue("modbcst", c.modbcst);                           
                            pgCom.Parameters.AddWithValue("pmvast", c.pmvast);
                            pgCom.Parameters.AddWithValue("icms_vbcstret", c.icms_vbcstret);
                            pgCom.Parameters.AddWithValue("icms_vicmsstret", c.icms_vicmsstret);
                            pgCom.Parameters.AddWithValue("predbcst", c.predbcst);
                            pgCom.Parameters.AddWithValue("vbcst", c.vbcst);
                            pgCom.Parameters.AddWithValue("picmsst", c.picmsst);
                            pgCom.Parameters.AddWithValue("vicmsst", c.vicmsst);

                            pgCom.Parameters.AddWithValue("nfci", c.nfci);
                            pgCom.Parameters.AddWithValue("vseg", c.vseg);
                            pgCom.Parameters.AddWithValue("vfrete", c.vfrete);
                            // The voutro column is bound to the same voutros value already bound
                            // to the voutros column.
                            pgCom.Parameters.AddWithValue("voutro", c.voutros);

                            pgCom.Parameters.AddWithValue("pcredsn", c.pcredsn);
                            pgCom.Parameters.AddWithValue("vcredicmssn", c.vcredicmssn);

                            pgCom.Parameters.AddWithValue("vii", c.vii);
                            pgCom.Parameters.AddWithValue("peso_liq", c.peso_liq);
                            // A null or empty ind_escala is stored as SQL NULL instead of an empty
                            // string.
                            if (String.IsNullOrEmpty(c.ind_escala))
                                pgCom.Parameters.AddWithValue("ind_escala", DBNull.Value);
                            else
                                pgCom.Parameters.AddWithValue("ind_escala", c.ind_escala);
                            pgCom.Parameters.AddWithValue("ax_padrao", c.ax_padrao);
                            pgCom.Parameters.AddWithValue("cnpj_fab", c.cnpj_fab);
                            // The try covers only this product's insert, so an error is reported
                            // and the loop moves on to the next product.
                            try
                            {
                                pgCom.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                // MessagemErrosPostgres gets the full exception text; when it
                                // returns false, the error is e-mailed and then shown in full.
                                if (!Aux.MessagemErrosPostgres(ex.ToString()))
                                {
                                    //Gera o email de log de erro do programa 
                                    email.EnviaErro("class InsertProdutoNotaComplementar", ex.ToString());

                                    // The message box shows the complete exception text, stack
                                    // trace included.
                                    MessageBox.Show(ex.ToString());
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Builds by concatenation a JSON array holding one object whose values are all quoted
        /// strings. Only descricao and inf_adprod pass through Aux.EscapaJson; other text fields
        /// are inserted as they are. Quantities, prices, bases and most tax amounts are sent as
        /// "0".
        /// </summary>
        private string CriarJSonProdutoNFeSaida(classNFeProduto c, int id_nfe, int crt)
        {
            // The two decimals that are sent, picms and peso_liq, have commas replaced by dots, so
            // a culture that prints 12,5 still sends "12.5". icms_cst is "900" for
            // Simples_Nacional and "00" for any other crt. A null or empty ind_escala becomes the
            // quoted text "null", not a JSON null.
            string Json = "[{" +
                "\"id_nfe\":\"" + id_nfe.ToString() +
                "\",\"id_prod\":\"" + c.id_prod.ToString() +
                "\",\"codigo_prod\":\"" + c.codigo_prod +
                "\",\"cod_barra\":\"" + c.cod_barra +
                "\",\"descricao\":\"" + Aux.EscapaJson(c.descricao) +
                "\",\"ncm\":\"" + c.ncm +
                "\",\"cest\":\"" + c.cest +
                "\",\"cfop_nfe\":\"" + c.cfop_nfe.ToString() +
                "\",\"unid\":\"" + c.unid +
                "\",\"qtd\":\"" + (0).ToString() +
                "\",\"val_unit\":\"" + (0).ToString() +
                "\",\"valor_total\":\"" + (0).ToString() +
                "\",\"ean_trib\":\"" + c.ean_trib +
                "\",\"unid_trib\":\"" + c.unid_trib +
                "\",\"qtd_trib\":\"" + (0).ToString() +
                "\",\"vdesc\":\"" + (0).ToString() +
                "\",\"valor_total_trib\":\"" + (0).ToString() +
                "\",\"voutros\":\"" + (0).ToString() +
                "\",\"indtot\":\"" + (0).ToString() +
                "\",\"xped\":\"" + c.xped +
                "\",\"nitem_ped\":\"" + c.nitem_ped.ToString() +
                "\",\"inf_adprod\":\"" + Aux.EscapaJson(c.inf_adprod) +
                "\",\"orig\":\"" + c.orig.ToString() +
                "\",\"icms_cst\":\"" + (crt == (int)Enumeradores.ClassEnum.CRT.Simples_Nacional ? "900" : "00") +
                "\",\"modbc\":\"" + (3).ToString() +
                "\",\"predbc\":\"" + (0).ToString() +
                "\",\"vbc\":\"" + (0).ToString() +
                "\",\"picms\":\"" + c.picms.ToString().Replace(",", ".") +
                "\",\"vicms\":\"" + (0).ToString() +
                "\",\"icms_vicmsdeson\":\"" + (0).ToString() +
                "\",\"mot_des_icms\":\"" + c.mot_des_icms.ToString() +
                "\",\"modbcst\":\"" + c.modbcst.ToString() +
                "\",\"pmvast\":\"" + (0).ToString() +
                "\",\"icms_vbcstret\":\"" + (0).ToString() +
                "\",\"icms_vicmsstret\":\"" + (0).ToString() +
                "\",\"predbcst\":\"" + (0).ToString() +
                "\",\"vbcst\":\"" + (0).ToString() +
                "\",\"picmsst\":\"" + (0).ToString() +
                "\",\"vicmsst\":\"" + (0).ToString() +
                "\",\"cenq\":\"" + c.cenq +
                "\",\"ipi_cst\":\"" + c.ipi_cst +
                "\",\"ipi_pipi\":\"" + (0).ToString() +
                "\",\"ipi_bc\":\"" + (0).ToString() +
                "\",\"ipi_vipi\":\"" + (0).ToString() +
                "\",\"pis_cst\":\"" + c.pis_cst +
                "\",\"pis_vbc\":\"" + (0).ToString() +
                "\",\"pis_ppis\":\"" + (0).ToString() +
                "\",\"pis_vpis\":\"" + (0).ToString() +
                "\",\"cofins_cst\":\"" + c.cofins_cst +
                "\",\"cofins_vbc\":\"" + (0).ToString() +
                "\",\"cofins_pcofins\":\"" + (0).ToString() +
                "\",\"cofins_vcofins\":\"" + (0).ToString() +
                "\",\"nfci\":\"" + c.nfci +
                "\",\"vseg\":\"" + (0).ToString() +
                "\",\"vfrete\":\"" + (0).ToString() +
                "\",\"voutro\":\"" + (0).ToString() +
                "\",\"pcredsn\":\"" + (0).ToString() +
                "\",\"vcredicmssn\":\"" + (0).ToString() +
                "\",\"vii\":\"" + (0).ToString() +
                "\",\"peso_liq\":\"" + c.peso_liq.ToString().Replace(",", ".") +
                "\",\"ind_escala\":\"" + (String.IsNullOrEmpty(c.ind_escala) ? "null" : c.ind_escala) +
                "\",\"ax_padrao\":\"" + c.ax_padrao.ToString() +
                "\",\"cnpj_fab\":\"" + c.cnpj_fab +
                "\"" + "}]";
            return Json;
        }
        /// <summary>
        /// Declared async void like the outgoing method. Adds return lines to id_nfe from the entry
        /// note id_nfe_referencia: TipoNFeCustom "1.6" limits quantities to the structure of idPai
        /// scaled by QtdProdPai, tipoNfe 4 with crt below 3 moves the IPI into the return fields,
        /// and crt picks the CSTs. TipoNFeCustom and each product's ind_escala must be non-null,
        /// since Equals is called on them.
        /// </summary>
        public async void InsertProdutoNfeEntrada(string StrConn, int crt, int id_nfe_referencia, int id_nfe, int tipoNfe, string TipoNFeCustom, int idPai, decimal QtdProdPai, bool ApenasItensDaEstrutura)
        {
            //Se for uma NFe de Retorno de Industrialização, então considera apenas a Estrutura para esse retorno
            ObservableCollection<global::ViewModel.classViewEstrutura> ListEstrutura = null;
            // Only for "1.6" is ListEstrutura filled; for every other type it stays null, which
            // turns off the structure limit below even when ApenasItensDaEstrutura is true. With
            // "1.6" but ApenasItensDaEstrutura false, the loaded structure is not used.
            if (TipoNFeCustom.Equals("1.6"))//Retorno de Industrialização
            {
                ClassEstruturaSomaMateriaPrima sBuscaRecur = new ClassEstruturaSomaMateriaPrima();
                // AddItemNivel1 returns the structure items of idPai; their qtd values are treated
                // as amounts per unit of the parent.
                ListEstrutura = await sBuscaRecur.AddItemNivel1(idPai, false, 0);
                // Scales each item to the parent quantity being returned, so 2 units per parent
                // with QtdProdPai 5 gives 10. The list items are changed in place.
                foreach (var item in ListEstrutura)
                    item.qtd *= QtdProdPai;
            }
            //Busca o que já foi devolvido dessa nota
            await sEstoqTerceiros.BuscaEstoqTerceiroProdutos(SharedVariables.apps.StrConn, id_nfe_referencia);

            // Loads the entry note's products into ListProdNFeEntrada using StrConn, while the
            // third-party stock above is read through SharedVariables.apps.StrConn rather than the
            // StrConn argument.
            await s_NFeProduto.ListaProdutoXMLEntrada(StrConn, id_nfe_referencia.ToString(), "ID_NFE");
            // A null or empty list means nothing is left to return, so the method shows an
            // information box and inserts nothing.
            if (s_NFeProduto.ListProdNFeEntrada == null || s_NFeProduto.ListProdNFeEntrada.Count == 0)
            {
                MessageBox.Show("Essa NFe que foi vinculada já foi totalmente devolvida!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            foreach (classNFeProduto c in s_NFeProduto.ListProdNFeEntrada)
            {
                // Qtd restarts at 0 for each product, and only the structure branch can set it
                // before the fallback below.
                decimal Qtd = 0;
                //Se não for uma NFe de Retorno de Industrialização, então considera toda a NFe
                if (ListEstrutura != null && ApenasItensDaEstrutura)
                {
                    // Sums every structure item with the same id_prod, since one product may
                    // appear in several items: 4 and 6 give 10.
                    foreach (var item in ListEstrutura.Where(x => x.id_prod == c.id_prod))
                    {
                        Qtd += item.qtd;
                    }
                    // Caps the sum at each matching qtd_faltante in turn, which leaves the
                    // smallest of them; a sum of 10 with qtd_faltante 6 gives Qtd 6.
                    foreach (var est in sEstoqTerceiros.ListEstoqTerceiroProdutos.Where(x => x.id_prod == c.id_prod))
                    {
                        if (Qtd > est.qtd_faltante)
                            Qtd = est.qtd_faltante;
                    }
                    // A product absent from the structure, or with nothing left to return, is
                    // skipped, so in this branch the fallback below never replaces a zero.
                    if (Qtd == 0)
                        continue;
                }

                // When no capped quantity was worked out, the quantity falls back to
                // qtd_aux_falcon, and negative values become 0. Both paths send this Qtd.
                if (Qtd == 0)
                    Qtd = (c.qtd_aux_falcon <= 0 ? 0 : c.qtd_aux_falcon);

                if (SharedVariables.apps.VersaoWeb)
                {
                    // c.qtd is overwritten on the shared list item because
                    // CriarJSonProdutoNFeEntrada reads qtd and qtd_trib from c; the database path
                    // binds Qtd directly and leaves c.qtd as loaded.
                    c.qtd = Qtd;
                    string JSon = CriarJSonProdutoNFeEntrada(c, id_nfe, crt, tipoNfe, TipoNFeCustom);
                    // Awaited per product, so lines are posted one at a time in list order.
                    int MaxIdProd = await wAuxNFe.InsertProdClienteNFe(JSon);
                }
                else
                {
                    // Uses the same per-product connection and per-product error handling as the
                    // outgoing method.
                    using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
                    {
                        Conex1.Open();
                        // Besides the outgoing columns, this insert also fills ipi_vipidevol,
                        // ipi_pdevol and id_prod_nfe_entrada.
                        String INSERT = "insert into nfe_produtos (id_nfe, id_prod, codigo_prod, cod_barra, descricao, ncm, cest, cfop_nfe, unid, qtd, val_unit, valor_total, ean_trib, unid_trib, qtd_trib, vdesc, valor_total_trib, voutros, indtot, xped, nitem_ped, inf_adprod, orig, icms_cst, modbc, predbc, vbc, picms, vicms, icms_vicmsdeson, mot_des_icms, modbcst, pmvast, icms_vbcstret, icms_vicmsstret, predbcst, vbcst, picmsst, vicmsst, cenq, ipi_cst, ipi_pipi, ipi_bc, ipi_vipi, ipi_vipidevol, ipi_pdevol, pis_cst, pis_vbc, pis_ppis, pis_vpis, cofins_cst, cofins_vbc, cofins_pcofins, cofins_vcofins, nfci, vseg, vfrete, voutro, pcredsn, vcredicmssn, vii, peso_liq, ind_escala, ax_padrao, cnpj_fab, id_prod_nfe_entrada) values (@id_nfe, @id_prod, @codigo_prod, @cod_barra, @descricao, @ncm, @cest, @cfop_nfe, @unid, @qtd, @val_unit, @valor_total, @ean_trib, @unid_trib, @qtd_trib, @vdesc, @valor_total_trib, @voutros, @indtot, @xped, @nitem_ped, @inf_adprod, @orig, @icms_cst, @modbc, @predbc, @vbc, @picms, @vicms, @icms_vicmsdeson, @mot_des_icms, @modbcst, @pmvast, @icms_vbcstret, @icms_vicmsstret, @predbcst, @vbcst, @picmsst, @vicmsst, @cenq, @ipi_cst, @ipi_pipi, @ipi_bc, @ipi_vipi, @ipi_vipidevol, @ipi_pdevol, @pis_cst, @pis_vbc, @pis_ppis, @pis_vpis, @cofins_cst, @cofins_vbc, @cofins_pcofins, @cofins_vcofins, @nfci, @vseg, @vfrete, @voutro, @pcredsn, @vcredicmssn, @vii, @peso_liq, @ind_escala, @ax_padrao, @cnpj_fab, @id_prod_nfe_entrada) ";
                        using (NpgsqlCommand pgCom = new NpgsqlCommand(INSERT, Conex1))
                        {
                            pgCom.Parameters.AddWithValue("id_nfe", id_nfe);
                            pgCom.Parameters.AddWithValue("id_prod", c.id_prod);
                            pgCom.Parameters.AddWithValue("codigo_prod", c.codigo_prod);
                            pgCom.Parameters.AddWithValue("cod_barra", c.cod_barra);
                            pgCom.Parameters.AddWithValue("descricao", c.descricao);
                            pgCom.Parameters.AddWithValue("ncm", c.ncm);
                            pgCom.Parameters.AddWithValue("cest", c.cest);

                            // Maps the entry CFOP to its return CFOP: 5901 and 6901 go to 5902 and
                            // 6902, or to 5903 and 6903 when TipoNFeCustom is "1.5", while 5924
                            // and 6924 go to 5925 and 6925. Every other CFOP is stored as NULL.
                            if ((c.cfop_nfe == 5901 || c.cfop_nfe == 6901 || c.cfop_nfe == 5924 || c.cfop_nfe == 6924))
                            {
                                if (c.cfop_nfe == 5901)
                                {
                                    if (!TipoNFeCustom.Equals("1.5"))
                                    {
                                        pgCom.Parameters.AddWithValue("cfop_nfe", 5902);
                                    }
                                    else
                                    {
                                        pgCom.Parameters.AddWithValue("cfop_nfe", 5903);
                                    }
                                }
                                else if (c.cfop_nfe == 6901)
                                {
                                    if (!TipoNFeCustom.Equals("1.5"))
                                        pgCom.Parameters.AddWithValue("cfop_nfe", 6902);
                                    else
                                        pgCom.Parameters.AddWithValue("cfop_nfe", 6903);
                                }

                                else if (c.cfop_nfe == 5924)
                                    pgCom.Parameters.AddWithValue("cfop_nfe", 5925);
                                else if (c.cfop_nfe == 6924)
                                    pgCom.Parameters.AddWithValue("cfop_nfe", 6925);
                                else
                                    pgCom.Parameters.AddWithValue("cfop_nfe", DBNull.Value);
                            }
                            else
                            {
                                pgCom.Parameters.AddWithValue("cfop_nfe", DBNull.Value);
                            }
                            pgCom.Parameters.AddWithValue("unid", c.unid);
                            // Both qtd and qtd_trib take the computed Qtd, while val_unit and
                            // valor_total are copied as loaded and are not recomputed from Qtd.
                            pgCom.Parameters.AddWithValue("qtd", Qtd);
                            pgCom.Parameters.AddWithValue("qtd_trib", Qtd);
                            pgCom.Parameters.AddWithValue("val_unit", c.val_unit); 
                            pgCom.Parameters.AddWithValue("valor_total", c.valor_total);
                            // The tributary EAN and unit repeat the product's cod_barra and unid
                            // rather than its ean_trib and unid_trib.
                            pgCom.Parameters.AddWithValue("ean_trib", c.cod_barra);
                            pgCom.Parameters.AddWithValue("unid_trib", c.unid);
                            pgCom.Parameters.AddWithValue("vdesc", c.vdesc);

                            // For the four mapped CFOPs valor_total_trib is 0; every other line
                            // keeps the loaded value.
                            if ((c.cfop_nfe == 5901 || c.cfop_nfe == 6901 || c.cfop_nfe == 5924 || c.cfop_nfe == 6924))
                                pgCom.Parameters.AddWithValue("valor_total_trib", 0);
                            else
                                pgCom.Parameters.AddWithValue("valor_total_trib", c.valor_total_trib);

                            pgCom.Parameters.AddWithValue("voutros", c.voutros);
                            pgCom.Parameters.AddWithValue("indtot", c.indtot);
                            pgCom.Parameters.AddWithValue("xped", c.xped);
                            pgCom.Parameters.AddWithValue("nitem_ped", c.nitem_ped);
                            pgCom.Parameters.AddWithValue("inf_adprod", c.inf_adprod);
                            pgCom.Parameters.AddWithValue("orig", c.orig);
                            if (c.cfop_nfe == 5901 || c.cfop_nfe == 6901)
                                pgCom.Parameters.AddWithValue("modbc", 3);
                            else
                                pgCom.Parameters.AddWithValue("modbc", 3);

                            // ICMS, substitution and IPI base, rate and amount fields are copied
                            // as loaded, whatever the CFOP.
                            pgCom.Parameters.AddWithValue("predbc", c.predbc);
                            pgCom.Parameters.AddWithValue("vbc", c.vbc);
                            pgCom.Parameters.AddWithValue("picms", c.picms);
                            pgCom.Parameters.AddWithValue("vicms", c.vicms);
                            pgCom.Parameters.AddWithValue("icms_vicmsdeson", c.icms_vicmsdeson);
                            pgCom.Parameters.AddWithValue("mot_des_icms", c.mot_des_icms);
                            pgCom.Parameters.AddWithValue("modbcst", c.modbcst);
                            pgCom.Parameters.AddWithValue("pmvast", c.pmvast);
                            pgCom.Parameters.AddWithValue("icms_vbcstret", c.icms_vbcstret);
                            pgCom.Parameters.AddWithValue("icms_vicmsstret", c.icms_vicmsstret);
                            pgCom.Parameters.AddWithValue("predbcst", c.predbcst);
                            pgCom.Parameters.AddWithValue("vbcst", c.vbcst);
                            pgCom.Parameters.AddWithValue("picmsst", c.picmsst);
                            pgCom.Parameters.AddWithValue("vicmsst", c.vicmsst);                           
                            pgCom.Parameters.AddWithValue("ipi_pipi", c.ipi_pipi);
                            pgCom.Parameters.AddWithValue("ipi_bc", c.ipi_bc);
                            pgCom.Parameters.AddWithValue("ipi_vipi", c.ipi_vipi);
                            // With crt below 3 and tipoNfe 4, the full IPI amount is also bound to
                            // ipi_vipidevol with ipi_pdevol 100, while ipi_vipi keeps the same
                            // amount in this path. Otherwise both return fields are 0.
                            if (crt < 3 && tipoNfe == 4)
                            {
                                pgCom.Parameters.AddWithValue("ipi_vipidevol", c.ipi_vipi);
                                pgCom.Parameters.AddWithValue("ipi_pdevol", 100);
                            }
                            else
                            {
                                pgCom.Parameters.AddWithValue("ipi_vipidevol", 0);
                                pgCom.Parameters.AddWithValue("ipi_pdevol", 0);
                            }
                            // PIS and COFINS bases, rates and amounts are copied as loaded, even
                            // for the four mapped CFOPs that receive fixed CSTs below.
                            pgCom.Parameters.AddWithValue("pis_vbc", c.pis_vbc);
                            pgCom.Parameters.AddWithValue("pis_ppis", c.pis_ppis);
                            pgCom.Parameters.AddWithValue("pis_vpis", c.pis_vpis);
                            pgCom.Parameters.AddWithValue("cofins_vbc", c.cofins_vbc);
                            pgCom.Parameters.AddWithValue("cofins_pcofins", c.cofins_pcofins);
                            pgCom.Parameters.AddWithValue("cofins_vcofins", c.cofins_vcofins);

                            pgCom.Parameters.AddWithValue("nfci", c.nfci);
                            pgCom.Parameters.AddWithValue("vseg", c.vseg);                           
                            pgCom.Parameters.AddWithValue("vfrete", c.vfrete);
                            pgCom.Parameters.AddWithValue("voutro", c.voutros);
                            // The Simples Nacional credit rate and credit amount are always 0 on
                            // return lines.
                            pgCom.Parameters.AddWithValue("pcredsn", 0);
                            pgCom.Parameters.AddWithValue("vcredicmssn", 0);

                            pgCom.Parameters.AddWithValue("vii", c.vii);

                            pgCom.Parameters.AddWithValue("peso_liq", c.peso_liq);

                            // Equals throws if ind_escala is null; an empty value is stored as
                            // NULL.
                            if (c.ind_escala.Equals(""))
                                pgCom.Parameters.AddWithValue("ind_escala", DBNull.Value);
                            else
                                pgCom.Parameters.AddWithValue("ind_escala", c.ind_escala);

                            pgCom.Parameters.AddWithValue("ax_padrao", c.ax_padrao);
                            pgCom.Parameters.AddWithValue("cnpj_fab", c.cnpj_fab);
                            // For the four mapped CFOPs the CSTs depend only on the regime and
                            // cenq is 999; Simples_Nacional and Simples_Nacional_EX share one set
                            // of codes and Regime_Normal has another.
                            if ((c.cfop_nfe == 5901 || c.cfop_nfe == 6901 || c.cfop_nfe == 5924 || c.cfop_nfe == 6924))
                            {
                                if (crt == (int)Enumeradores.ClassEnum.CRT.Simples_Nacional || crt == (int)Enumeradores.ClassEnum.CRT.Simples_Nacional_EX)
                                {
                                    pgCom.Parameters.AddWithValue("icms_cst", "400");//Isenta
                                    pgCom.Parameters.AddWithValue("ipi_cst", "53");//53 = Saída de mercadoria não tributada
                                    pgCom.Parameters.AddWithValue("pis_cst", "99");//99 = Outras Saídas
                                    pgCom.Parameters.AddWithValue("cofins_cst", "99");//99 = Outras Saídas
                                }
                                else if (crt == (int)Enumeradores.ClassEnum.CRT.Regime_Normal)
                                {
                                    pgCom.Parameters.AddWithValue("icms_cst", "50");//Isenta
                                    pgCom.Parameters.AddWithValue("ipi_cst", "53");//53 = Saída de mercadoria não tributada
                                    pgCom.Parameters.AddWithValue("pis_cst", "08");//08 = Sem Incidência da Contribuição
                                    pgCom.Parameters.AddWithValue("cofins_cst", "08");//08 = Sem Incidência da Contribuição
                                }
                                pgCom.Parameters.AddWithValue("cenq", "999");
                            }
                            else
                            {
                                // Other CFOPs get icms_cst 900 only for Simples_Nacional, so
                                // Simples_Nacional_EX gets 00 here, and they keep the loaded IPI,
                                // PIS and COFINS CSTs.
                                pgCom.Parameters.AddWithValue("icms_cst", (crt == (int)Enumeradores.ClassEnum.CRT.Simples_Nacional ? "900" : "00"));
                                pgCom.Parameters.AddWithValue("ipi_cst", c.ipi_cst);
                                pgCom.Parameters.AddWithValue("pis_cst", c.pis_cst);
                                pgCom.Parameters.AddWithValue("cofins_cst", c.cofins_cst);
                                // A null or empty cenq is stored as NULL.
                                if (String.IsNullOrEmpty(c.cenq))
                                    pgCom.Parameters.AddWithValue("cenq", DBNull.Value);
                                else
                                    pgCom.Parameters.AddWithValue("cenq", c.cenq);
                            }
                            // Links the new row to the source entry product through that product's
                            // id.
                            pgCom.Parameters.AddWithValue("id_prod_nfe_entrada", c.id);

                            try
                            {
                                pgCom.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                // Same reporting rule as the outgoing insert: only errors for
                                // which MessagemErrosPostgres returns false are e-mailed and
                                // displayed.
                                if (!Aux.MessagemErrosPostgres(ex.ToString()))
                                {
                                    //Gera o email de log de erro do programa 
                                    email.EnviaErro("class InsertProdutoNotaComplementar", ex.ToString());

                                    MessageBox.Show(ex.ToString());
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Builds the return-line JSON in segments so the CFOP, IPI return and CST blocks can vary.
        /// Quantities come from c.qtd, which the caller sets to Qtd beforehand. Decimals use the
        /// dot separator, id_prod_nfe_entrada carries c.id, and every value is a quoted string.
        /// </summary>
        private string CriarJSonProdutoNFeEntrada(classNFeProduto c, int id_nfe, int crt, int tipoNfe, string TipoNFeCustom)
        {
            string Json = "[{\"id_nfe\":\"" + id_nfe.ToString() + "\",\"id_prod_nfe_entrada\":\"" + c.id.ToString() +
                "\",\"id_prod\":\"" + c.id_prod.ToString() +
                "\",\"codigo_prod\":\"" + c.codigo_prod +
                "\",\"cod_barra\":\"" + c.cod_barra +
                "\",\"descricao\":\"" + Aux.EscapaJson(c.descricao) +
                "\",\"ncm\":\"" + c.ncm +
                "\",\"cest\":\"" + c.cest + "\",";
            // Uses the same CFOP mapping as the database path; an unmapped CFOP becomes the quoted
            // text "null".
            if ((c.cfop_nfe == 5901 || c.cfop_nfe == 6901 || c.cfop_nfe == 5924 || c.cfop_nfe == 6924))
            {
                if (c.cfop_nfe == 5901)
                    Json += "\"cfop_nfe\":\"" + (TipoNFeCustom.Equals("1.5") ? 5903 : 5902) + "\",";
                else if (c.cfop_nfe == 6901)
                    Json += "\"cfop_nfe\":\"" + (TipoNFeCustom.Equals("1.5") ? 6903 : 6902) + "\",";

                else if (c.cfop_nfe == 5924)
                    Json += "\"cfop_nfe\":\"" + 5925 + "\",";
                else if (c.cfop_nfe == 6924)
                    Json += "\"cfop_nfe\":\"" + 6925 + "\",";
                else
                    Json += "\"cfop_nfe\":\"null\",";
            }
            else
            {
                Json += "\"cfop_nfe\":\"null\",";
            }
            // Unlike the outgoing JSON, quantities, values, bases and tax amounts are sent as
            // loaded; ean_trib and unid_trib repeat cod_barra and unid, and modbc is fixed at 3.
            Json= Json + "\"unid\":\"" + c.unid +
                "\",\"qtd\":\"" + c.qtd.ToString().Replace(",", ".") +
                "\",\"val_unit\":\"" + c.val_unit.ToString().Replace(",", ".") +
                "\",\"valor_total\":\"" + c.valor_total.ToString().Replace(",", ".") +
                "\",\"ean_trib\":\"" + c.cod_barra +
                "\",\"unid_trib\":\"" + c.unid +
                "\",\"qtd_trib\":\"" + c.qtd.ToString().Replace(",", ".") +
                "\",\"vdesc\":\"" + c.vdesc.ToString().Replace(",", ".") +
                "\",\"valor_total_trib\":\"" + c.valor_total_trib.ToString().Replace(",", ".") +
                "\",\"voutros\":\"" + c.voutros.ToString().Replace(",", ".") +
                "\",\"indtot\":\"" + c.indtot.ToString().Replace(",", ".") +
                "\",\"xped\":\"" + c.xped +
                "\",\"nitem_ped\":\"" + c.nitem_ped.ToString() +
                "\",\"inf_adprod\":\"" + Aux.EscapaJson(c.inf_adprod) +
                "\",\"orig\":\"" + c.orig.ToString() +
                "\",\"modbc\":\"" + (3).ToString() +
                "\",\"predbc\":\"" + c.predbc.ToString().Replace(",", ".") +
                "\",\"vbc\":\"" + c.vbc.ToString().Replace(",", ".") +
                "\",\"picms\":\"" + c.picms.ToString().Replace(",", ".") +
                "\",\"vicms\":\"" + c.vicms.ToString().Replace(",", ".") +
                "\",\"icms_vicmsdeson\":\"" + c.icms_vicmsdeson.ToString().Replace(",", ".") +
                "\",\"mot_des_icms\":\"" + c.mot_des_icms.ToString().Replace(",", ".") +
                "\",\"modbcst\":\"" + c.modbcst.ToString() +
                "\",\"pmvast\":\"" + c.pmvast.ToString().Replace(",", ".") +
                "\",\"icms_vbcstret\":\"" + c.icms_vbcstret.ToString().Replace(",", ".") +
                "\",\"icms_vicmsstret\":\"" + c.icms_vicmsstret.ToString().Replace(",", ".") +
                "\",\"predbcst\":\"" + c.predbcst.ToString().Replace(",", ".") +
                "\",\"vbcst\":\"" + c.vbcst.ToString().Replace(",", ".") +
                "\",\"picmsst\":\"" + c.picmsst.ToString().Replace(",", ".") +
                "\",\"vicmsst\":\"" + c.vicmsst.ToString().Replace(",", ".") +
                "\",\"ipi_pipi\":\"" + c.ipi_pipi.ToString().Replace(",", ".") +
                "\",\"ipi_bc\":\"" + c.ipi_bc.ToString().Replace(",", ".") +
                "\",\"ipi_vipi\":\"" + c.ipi_vipi.ToString().Replace(",", ".") +
                "\",";
            // With crt below 3 and tipoNfe 4, an ipi_vipi of "0" follows the ipi_vipi already
            // written above, and the IPI amount goes under ipi_vipidevols with ipi_pdevol 100.
            // Otherwise the loaded IPI amount is written again and both return fields are 0.
            if (crt < 3 && tipoNfe == 4)
            {
                Json = Json +
                "\"ipi_vipi\":\"" + (0).ToString() +
                "\",\"ipi_vipidevols\":\"" + c.ipi_vipi.ToString().Replace(",", ".") +
                    "\",\"ipi_pdevol\":\"" + (100).ToString() +
                    "\",";
            }
            else
            {
                Json = Json +
                    "\"ipi_vipi\":\"" + c.ipi_vipi.ToString().Replace(",", ".") +
                    "\",\"ipi_vipidevols\":\"" + (0).ToString() +
                    "\",\"ipi_pdevol\":\"" + (0).ToString() +
                    "\",";
            }
            // voutro, pcredsn and vcredicmssn are sent as 0, whereas the database path binds
            // voutro from voutros.
            Json = Json + "\"pis_vbc\":\"" + c.pis_vbc.ToString().Replace(",", ".") +
                "\",\"pis_ppis\":\"" + c.pis_ppis.ToString().Replace(",", ".") +
                "\",\"pis_vpis\":\"" + c.pis_vpis.ToString().Replace(",", ".") +
                "\",\"cofins_vbc\":\"" + c.cofins_vbc.ToString().Replace(",", ".") +
                "\",\"cofins_pcofins\":\"" + c.cofins_pcofins.ToString().Replace(",", ".") +
                "\",\"cofins_vcofins\":\"" + c.cofins_vcofins.ToString().Replace(",", ".") +
                "\",\"nfci\":\"" + c.nfci +
                "\",\"vseg\":\"" + c.vseg.ToString().Replace(",", ".") +                
                "\",\"vfrete\":\"" + c.vfrete.ToString().Replace(",", ".") +
                "\",\"voutro\":\"" + (0).ToString() +
                "\",\"pcredsn\":\"" + (0).ToString() +
                "\",\"vcredicmssn\":\"" + (0).ToString() +
                "\",\"vii\":\"" + c.vii.ToString().Replace(",", ".") +
                "\",\"peso_liq\":\"" + c.peso_liq.ToString().Replace(",", ".") +
                "\",";
            // Equals requires a non-null ind_escala; an empty value becomes the quoted text
            // "null".
            if (c.ind_escala.Equals(""))
                Json += "\"ind_escala\":\"null\",";
            else
                Json = Json + "\"ind_escala\":\"" + c.ind_escala + "\",";

            Json = Json + "\"ax_padrao\":\"" + c.ax_padrao.ToString() +
                "\",\"cnpj_fab\":\"" + c.cnpj_fab + "\",";
            // Applies the same CST rules as the database path for the four mapped CFOPs; each
            // branch ends with a comma so cenq 999 and the closing }] can follow.
            if ((c.cfop_nfe == 5901 || c.cfop_nfe == 6901 || c.cfop_nfe == 5924 || c.cfop_nfe == 6924))
            {
                if (crt == (int)Enumeradores.ClassEnum.CRT.Simples_Nacional || crt == (int)Enumeradores.ClassEnum.CRT.Simples_Nacional_EX)
                {
                    Json += "\"icms_cst\":\"400\"," +//Isenta
                    "\"ipi_cst\":\"53\"," +//53 = Saída de mercadoria não tributada
                    "\"pis_cst\":\"99\"," +//99 = Outras Saídas
                    "\"cofins_cst\":\"99\",";//99 = Outras Saídas
                }
                else if (crt == (int)Enumeradores.ClassEnum.CRT.Regime_Normal)
                {
                    Json += "\"icms_cst\":\"50\"," +//Isenta
                    "\"ipi_cst\":\"53\"," +//53 = Saída de mercadoria não tributada
                    "\"pis_cst\":\"08\"," +//08 = Sem Incidência da Contribuição
                    "\"cofins_cst\":\"08\",";//08 = Sem Incidência da Contribuição
                }
                Json += "\"cenq\":\"999\"" + "}]";
            }
            else
            {
                // Other CFOPs send cenq as "-1" instead of the loaded value, and icms_cst 900 only
                // for Simples_Nacional.
                Json = Json + "\"icms_cst\":\"" + (crt == (int)Enumeradores.ClassEnum.CRT.Simples_Nacional ? "900" : "00") +
                    "\",\"ipi_cst\":\"" + c.ipi_cst.ToString().Replace(",", ".") +
                    "\",\"pis_cst\":\"" + c.pis_cst.ToString().Replace(",", ".") +
                    "\",\"cofins_cst\":\"" + c.cofins_cst.ToString().Replace(",", ".") +
                    "\",\"cenq\":\"" + (-1).ToString() +
                    "\"" +
                "}]";
            }
            return Json;
        }
    }
}
