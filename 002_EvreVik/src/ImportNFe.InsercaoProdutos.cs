/*
 * Imports the product lines of an electronic invoice into nfe_imp_produto, either through the
 * wImport service call or by direct inserts over Npgsql, depending on
 * SharedVariables.apps.VersaoWeb. In the direct path each entry of prod is paired with the det
 * element whose cProd matches. The tax group found on that det decides which ICMS, IPI, PIS and
 * COFINS values are bound and which are zeroed or nulled. After each successful insert the
 * supplier price is updated, and for CFOPs listed in sEstoqTerceiros the quantity is moved to
 * third-party stock. The flags retorno and falhou then choose between registering barcodes and
 * deleting the invoice rows and header and mailing on a background thread. The method reads class
 * state set elsewhere: prod, response, id_cab_nfe, id_clifor, DataEmisao and fileName.
 */
using EvreVik.ViewModel;
using Microsoft.Win32;
using System;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using Npgsql;

namespace EvreVik
{
    public partial class ImportNFe : Window
    {
        /// <summary>
        /// Inserts one nfe_imp_produto row for each entry in prod, belonging to invoice header
        /// id_cab_nfe and supplier id_clifor. For each row it updates the supplier price and may
        /// move goods to third-party stock. When retorno ends true, barcodes are registered. When
        /// it ends false, the invoice rows and header are deleted and support is mailed. retorno
        /// ends true only when every item succeeded.
        /// </summary>
        public async Task<bool> InsertPordutoNFe()
        {
            // Holds the product id of the item being inserted, so the supplier price update and
            // the third-party stock move after the insert refer to the same product as the row
            // just written.
            int _id_prod = 0;
            // Reassigned for every item before its insert and read again after the insert to look
            // the CFOP up in sEstoqTerceiros.ListEstoqueCFOP, so at that point it always belongs
            // to the current item.
            int cfop_nfe = 0;
            // Starts false. In the direct path an empty prod never enters the loop, so retorno
            // stays false and the method ends in the branch that deletes the header and sends the
            // mail.
            bool retorno = false;
            // Set on the first failed item and never cleared. It is what keeps a later successful
            // item from setting retorno back to true, because success assigns retorno = !falhou.
            bool falhou = false;
            // Uppercased usage unit of the current item. It is bound to the insert and reused
            // unchanged for the stock move, so both see the same spelling.
            string unidade_uso = "";
            // The web flag picks the whole strategy. Only one of the two branches runs, and both
            // leave their outcome in retorno for the barcode or cleanup step below.
            if(SharedVariables.apps.VersaoWeb == true)
            {
                foreach (var c in prod)
                {
                    _id_prod = c.id_prod;
                }
                // One call hands the item list, the invoice's det array, the header id and the
                // supplier id to wImport. Its boolean alone becomes retorno. The per-item price
                // update, third-party stock move and error dialog of the direct path do not run in
                // this branch.
                retorno = await wImport.InsertPordutoNFe(prod, response.NFe.infNFe.det, id_cab_nfe, id_clifor);
            }
            else
            {
                // A single connection serves every item and is disposed when the block ends. No
                // explicit transaction is opened, so each insert stands on its own, and a failure
                // later in the loop leaves earlier rows in place until the cleanup below deletes
                // them by id_nf.
                using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
                {
                    Conex1.Open();
                    // The placeholders are matched to parameters by name, so the order of the
                    // AddWithValue calls below does not matter. Every placeholder in this text
                    // needs a parameter of the same name on each command.
                    string INSERT = "insert into nfe_imp_produto (id_nf, id_clifor, id_prod," +
                            "num_item, cod_forn, cod_barra, descricao, ncm, cest, ind_escala, cnpj_fab," +
                            "cfop_nfe, unid_uso, unid_compra, qtd_compra, qtd_uso, val_unit," +
                            "valor_total, vdesc, voutros, indtot, orig, icms_cst, modbc, predbc," +
                            "vbc, picms, vicms, modbcst, pmvast, predbcst, vbcst, picmsst, vicmsst, " +
                            "icms_vbcstret, icms_vicmsstret, cenq, ipi_cst, ipi_pipi, ipi_bc, ipi_vipi," +
                            "pis_cst,  pis_vbc, pis_ppis, pis_vpis, cofins_cst, cofins_vbc, cofins_pcofins," +
                            "cofins_vcofins, nfci, vseg, vfrete, voutro, pcredsn, fator_conv, tipo_conv, qtd_aux_falcon)" +
                            "values (@id_nf, @id_clifor, @id_prod, " +
                            "@num_item, @cod_forn, @cod_barra, @descricao, @ncm, @cest, @ind_escala, @cnpj_fab," +
                            "@cfop_nfe, @unid_uso, @unid_compra, @qtd_compra, @qtd_uso, @val_unit," +
                            "@valor_total, @vdesc, @voutros, @indtot, @orig, @icms_cst, @modbc, @predbc," +
                            "@vbc, @picms, @vicms, @modbcst, @pmvast, @predbcst, @vbcst, @picmsst, @vicmsst, " +
                            "@icms_vbcstret, @icms_vicmsstret, @cenq, @ipi_cst, @ipi_pipi, @ipi_bc, @ipi_vipi," +
                            "@pis_cst,  @pis_vbc, @pis_ppis, @pis_vpis, @cofins_cst, @cofins_vbc, @cofins_pcofins," +
                            "@cofins_vcofins, @nfci, @vseg, @vfrete, @voutro, @pcredsn, @fator_conv, @tipo_conv, @qtd_aux_falcon)";


                    // Items are inserted one by one in list order. A failure does not stop the
                    // loop: the remaining items are still attempted, but the result can no longer
                    // become true.
                    foreach (var c in prod)
                    {
                        // A fresh command is built for each item because its parameters are added
                        // anew every time. Adding the same names again to one command would create
                        // duplicate parameters.
                        using (var pgCom = new NpgsqlCommand(INSERT, Conex1))
                        {
                            _id_prod = c.id_prod;
                            // The header id and the supplier id are the same for every row, which
                            // lets the cleanup path remove all rows of this invoice with one
                            // delete on id_nf.
                            pgCom.Parameters.AddWithValue("id_nf", id_cab_nfe);
                            pgCom.Parameters.AddWithValue("id_clifor", id_clifor);
                            pgCom.Parameters.AddWithValue("id_prod", c.id_prod);
                            pgCom.Parameters.AddWithValue("cod_forn", c.cProd);
                            // Only a barcode that is neither empty nor the text SEM GTIN is
                            // stored. For example, a cEAN of "SEM GTIN" is written as NULL, while
                            // "7890000000000" is written as given.
                            if (!c.cEAN.Equals("") && c.cEAN != null && !c.cEAN.Equals("SEM GTIN"))
                                pgCom.Parameters.AddWithValue("cod_barra", c.cEAN);
                            else
                                pgCom.Parameters.AddWithValue("cod_barra", DBNull.Value);
                            // Line breaks equal to Environment.NewLine are removed and the text is
                            // uppercased. For example, "Parafuso\r\nzincado" becomes
                            // "PARAFUSOZINCADO", because the two parts are joined with no space.
                            pgCom.Parameters.AddWithValue("descricao", c.xProd.Replace(Environment.NewLine, "").ToUpper());
                            pgCom.Parameters.AddWithValue("ncm", c.nCM);
                            // A missing CEST is stored as NULL rather than as an empty string.
                            if (c.Cest == null)
                                pgCom.Parameters.AddWithValue("cest", DBNull.Value);
                            else
                                pgCom.Parameters.AddWithValue("cest", c.Cest);
                            // The CFOP text is parsed as a 16-bit integer. For example, "5102"
                            // becomes 5102. The same number is used after the insert to decide
                            // whether the stock move applies.
                            cfop_nfe = Convert.ToInt16(c.cFOP);
                            pgCom.Parameters.AddWithValue("cfop_nfe", cfop_nfe);
                            // Both the purchase unit and the usage unit are uppercased, so "un"
                            // and "UN" are stored alike. The purchase unit is uppercased again in
                            // the same way for the supplier price update.
                            pgCom.Parameters.AddWithValue("unid_compra", c.uCom.ToUpper());
                            unidade_uso = c.unid_uso.ToUpper();
                            pgCom.Parameters.AddWithValue("unid_uso", unidade_uso);
                            pgCom.Parameters.AddWithValue("qtd_compra", c.qCom);
                            // Kept in a local so that the stock move after the insert uses the
                            // quantity of this item.
                            decimal qtd_uso = c.qtd_uso;
                            pgCom.Parameters.AddWithValue("qtd_uso", c.qtd_uso);
                            pgCom.Parameters.AddWithValue("val_unit", c.vUnCom);
                            pgCom.Parameters.AddWithValue("valor_total", c.vProd);
                            // A conversion factor of zero is stored as 1, so later quantity
                            // conversions never multiply or divide by zero. For example, a factor
                            // of 0 is saved as 1 and a factor of 12 stays 12.
                            pgCom.Parameters.AddWithValue("fator_conv", c.fator_conv == 0 ? 1 : c.fator_conv);
                            pgCom.Parameters.AddWithValue("tipo_conv", c.tipo_conv);
                            // qtd_aux_falcon receives the same value as qtd_uso at import time.
                            pgCom.Parameters.AddWithValue("qtd_aux_falcon", c.qtd_uso);

                            #region FOREACH

                            // The det array is scanned in document order for the line matching
                            // this item. Every parameter bound inside this block depends on
                            // finding that match. If no det has the item's cProd, none of these
                            // names is added to the command.
                            foreach (var x in response.NFe.infNFe.det)
                            {
                                // Matching is by supplier product code only, and the loop stops at
                                // the first hit. If two invoice lines share a cProd, both items
                                // take the item number and tax values of the first such line.
                                if (x.prod.cProd.Equals(c.cProd))
                                {
                                    // The item number is converted through its string form to a
                                    // 16-bit integer. For example, an nItem of 3 is stored as 3.
                                    pgCom.Parameters.AddWithValue("num_item", Convert.ToInt16(x.nItem.ToString()));
                                    // Optional fields absent from the invoice are stored as NULL
                                    // rather than as empty text, both here and for the
                                    // manufacturer's CNPJ below.
                                    if (x.prod.indEscala == null)
                                        pgCom.Parameters.AddWithValue("ind_escala", DBNull.Value);
                                    else
                                        pgCom.Parameters.AddWithValue("ind_escala", x.prod.indEscala);
                                    if (x.prod.CNPJFab == null)
                                        pgCom.Parameters.AddWithValue("cnpj_fab", DBNull.Value);
                                    else
                                        pgCom.Parameters.AddWithValue("cnpj_fab", x.prod.CNPJFab);
                                    
                                    // Discount and other charges come from the matched det, not
                                    // from the prod entry. The total indicator is stored as a
                                    // 16-bit integer.
                                    pgCom.Parameters.AddWithValue("vdesc", x.prod.vDesc);
                                    pgCom.Parameters.AddWithValue("voutros", x.prod.vOutro);
                                    pgCom.Parameters.AddWithValue("indtot", Convert.ToInt16(x.prod.indTot));

                                    // Exactly one ICMS group is used: the first non-null one in
                                    // the order tested here. Every branch binds the same seventeen
                                    // names, orig through vcredicmssn, and fields the group does
                                    // not carry are zero, or NULL for modbc in some groups. If no
                                    // group matches, these names stay unbound for this item.
                                    if (x.imposto.ICMS.ICMS00 != null)
                                    {
                                        pgCom.Parameters.AddWithValue("orig", Convert.ToInt16(x.imposto.ICMS.ICMS00.orig));
                                        // A fixed "0" is put before the CST in the regular-regime
                                        // branches, while the Simples Nacional branches store the
                                        // CSOSN unchanged. If CST renders as "00", the stored
                                        // value is "000", the same length as a CSOSN such as
                                        // "102".
                                        pgCom.Parameters.AddWithValue("icms_cst", "0" + x.imposto.ICMS.ICMS00.CST);
                                        pgCom.Parameters.AddWithValue("modbc", Convert.ToInt16(x.imposto.ICMS.ICMS00.modBC));
                                        // This group carries no base reduction or substitution
                                        // data, so those columns are written as zero.
                                        pgCom.Parameters.AddWithValue("predbc", 0);
                                        pgCom.Parameters.AddWithValue("vbc", x.imposto.ICMS.ICMS00.vBC);
                                        pgCom.Parameters.AddWithValue("picms", x.imposto.ICMS.ICMS00.pICMS);
                                        pgCom.Parameters.AddWithValue("vicms", x.imposto.ICMS.ICMS00.vICMS);
                                        pgCom.Parameters.AddWithValue("modbcst", 0);
                                        pgCom.Parameters.AddWithValue("pmvast", 0);
                                        pgCom.Parameters.AddWithValue("predbcst", 0);
                                        pgCom.Parameters.AddWithValue("vbcst", 0);
                                        pgCom.Parameters.AddWithValue("picmsst", 0);
                                        pgCom.Parameters.AddWithValue("vicmsst", 0);
                                        pgCom.Parameters.AddWithValue("icms_vbcstret", 0);
                                        pgCom.Parameters.AddWithValue("icms_vicmsstret", 0);
                                        pgCom.Parameters.AddWithValue("pcredsn", 0);
                                        pgCom.Parameters.AddWithValue("vcredicmssn", 0);
                                    }
                                    else if (x.imposto.ICMS.ICMS10 != null)
                                    {
                                        // This group carries both the item's own ICMS and the
                                        // substitution values, so both sets are copied and only
                                        // the retained and credit columns are zero.
                                        pgCom.Parameters.AddWithValue("orig", Convert.ToInt16(x.imposto.ICMS.ICMS10.orig));
                                        pgCom.Parameters.AddWithValue("icms_cst", "0" + x.imposto.ICMS.ICMS10.CST);
                                        pgCom.Parameters.AddWithValue("modbc", Convert.ToInt16(x.imposto.ICMS.ICMS10.modBC));
                                        pgCom.Parameters.AddWithValue("predbc", 0);
                                        pgCom.Parameters.AddWithValue("vbc", x.imposto.ICMS.ICMS10.vBC);
                                        pgCom.Parameters.AddWithValue("picms", x.imposto.ICMS.ICMS10.pICMS);
                                        pgCom.Parameters.AddWithValue("vicms", x.imposto.ICMS.ICMS10.vICMS);
                                        // The substitution base mode is cast to decimal before
                                        // binding. The Simples Nacional 201 and 202 branches below
                                        // bind it without this cast.
                                        pgCom.Parameters.AddWithValue("modbcst", (decimal)x.imposto.ICMS.ICMS10.modBCST);
                                        pgCom.Parameters.AddWithValue("pmvast", x.imposto.ICMS.ICMS10.pMVAST);
                                        pgCom.Parameters.AddWithValue("predbcst", x.imposto.ICMS.ICMS10.pRedBCST);
                                        pgCom.Parameters.AddWithValue("vbcst", x.imposto.ICMS.ICMS10.vBCST);
                                        pgCom.Parameters.AddWithValue("picmsst", x.imposto.ICMS.ICMS10.pICMSST);
                                        pgCom.Parameters.AddWithValue("vicmsst", x.imposto.ICMS.ICMS10.vICMSST);
                                        pgCom.Parameters.AddWithValue("icms_vbcstret", 0);
                                        pgCom.Parameters.AddWithValue("icms_vicmsstret", 0);
                                        pgCom.Parameters.AddWithValue("pcredsn", 0);
                                        pgCom.Parameters.AddWithValue("vcredicmssn", 0);
                                    }
                                    else if (x.imposto.ICMS.ICMS20 != null)
                                    {
                                        // Of the regular groups, only this one and ICMS70 fill
                                        // predbc from the invoice. The others write zero there.
                                        pgCom.Parameters.AddWithValue("orig", Convert.ToInt16(x.imposto.ICMS.ICMS20.orig));
                                        pgCom.Parameters.AddWithValue("icms_cst", "0" + x.imposto.ICMS.ICMS20.CST);
                                        pgCom.Parameters.AddWithValue("modbc", Convert.ToInt16(x.imposto.ICMS.ICMS20.modBC));
                                        pgCom.Parameters.AddWithValue("predbc", x.imposto.ICMS.ICMS20.pRedBC);
                                        pgCom.Parameters.AddWithValue("vbc", x.imposto.ICMS.ICMS20.vBC);
                                        pgCom.Parameters.AddWithValue("picms", x.imposto.ICMS.ICMS20.pICMS);
                                        pgCom.Parameters.AddWithValue("vicms", x.imposto.ICMS.ICMS20.vICMS);
                                        pgCom.Parameters.AddWithValue("modbcst", 0);
                                        pgCom.Parameters.AddWithValue("pmvast", 0);
                                        pgCom.Parameters.AddWithValue("predbcst", 0);
                                        pgCom.Parameters.AddWithValue("vbcst", 0);
                                        pgCom.Parameters.AddWithValue("picmsst", 0);
                                        pgCom.Parameters.AddWithValue("vicmsst", 0);
                                        pgCom.Parameters.AddWithValue("icms_vbcstret", 0);
                                        pgCom.Parameters.AddWithValue("icms_vicmsstret", 0);
                                        pgCom.Parameters.AddWithValue("pcredsn", 0);
                                        pgCom.Parameters.AddWithValue("vcredicmssn", 0);
                                    }
                                    else if (x.imposto.ICMS.ICMS30 != null)
                                    {
                                        // This group has no own ICMS values. modbc is written as
                                        // the number 0 here, whereas the ICMS40, ICMS60 and ICMSST
                                        // branches write NULL.
                                        pgCom.Parameters.AddWithValue("orig", Convert.ToInt16(x.imposto.ICMS.ICMS30.orig));
                                        pgCom.Parameters.AddWithValue("icms_cst", "0" + x.imposto.ICMS.ICMS30.CST);
                                        pgCom.Parameters.AddWithValue("modbc", 0);
                                        pgCom.Parameters.AddWithValue("predbc", 0);
                                        pgCom.Parameters.AddWithValue("vbc", 0);
                                        pgCom.Parameters.AddWithValue("picms", 0);
                                        pgCom.Parameters.AddWithValue("vicms", 0);
                                        pgCom.Parameters.AddWithValue("modbcst", (decimal)x.imposto.ICMS.ICMS30.modBCST);
                                        pgCom.Parameters.AddWithValue("pmvast", x.imposto.ICMS.ICMS30.pMVAST);
                                        pgCom.Parameters.AddWithValue("predbcst", 0);
                                        pgCom.Parameters.AddWithValue("vbcst", x.imposto.ICMS.ICMS30.vBCST);
                                        pgCom.Parameters.AddWithValue("picmsst", x.imposto.ICMS.ICMS30.pICMSST);
                                        pgCom.Parameters.AddWithValue("vicmsst", x.imposto.ICMS.ICMS30.vICMSST);
                                        pgCom.Parameters.AddWithValue("icms_vbcstret", 0);
                                        pgCom.Parameters.AddWithValue("icms_vicmsstret", 0);
                                        pgCom.Parameters.AddWithValue("pcredsn", 0);
                                        pgCom.Parameters.AddWithValue("vcredicmssn", 0);
                                    }
                                    else if (x.imposto.ICMS.ICMS40 != null)
                                    {
                                        // This group carries only origin and CST. modbc is NULL
                                        // and every value column is zero.
                                        pgCom.Parameters.AddWithValue("orig", Convert.ToInt16(x.imposto.ICMS.ICMS40.orig));
                                        pgCom.Parameters.AddWithValue("icms_cst", "0" + x.imposto.ICMS.ICMS40.CST);
                                        pgCom.Parameters.AddWithValue("modbc", DBNull.Value);
                                        pgCom.Parameters.AddWithValue("predbc", 0);
                                        pgCom.Parameters.AddWithValue("vbc", 0);
                                        pgCom.Parameters.AddWithValue("picms", 0);
                                        pgCom.Parameters.AddWithValue("vicms", 0);
                                        pgCom.Parameters.AddWithValue("modbcst", 0);
                                        pgCom.Parameters.AddWithValue("pmvast", 0);
                                        pgCom.Parameters.AddWithValue("predbcst", 0);
                                        pgCom.Parameters.AddWithValue("vbcst", 0);
                                        pgCom.Parameters.AddWithValue("picmsst", 0);
                                        pgCom.Parameters.AddWithValue("vicmsst", 0);
                                        pgCom.Parameters.AddWithValue("icms_vbcstret", 0);
                                        pgCom.Parameters.AddWithValue("icms_vicmsstret", 0);
                                        pgCom.Parameters.AddWithValue("pcredsn", 0);
                                        pgCom.Parameters.AddWithValue("vcredicmssn", 0);
                                    }
                                    else if (x.imposto.ICMS.ICMS51 != null)
                                    {
                                        // The base mode is copied from the invoice, but base, rate
                                        // and amount are written as zero for this group.
                                        pgCom.Parameters.AddWithValue("orig", Convert.ToInt16(x.imposto.ICMS.ICMS51.orig));
                                        pgCom.Parameters.AddWithValue("icms_cst", "0" + x.imposto.ICMS.ICMS51.CST);
                                        pgCom.Parameters.AddWithValue("modbc", Convert.ToInt16(x.imposto.ICMS.ICMS51.modBC));
                                        pgCom.Parameters.AddWithValue("predbc", 0);
                                        pgCom.Parameters.AddWithValue("vbc", 0);
                                        pgCom.Parameters.AddWithValue("picms", 0);
                                        pgCom.Parameters.AddWithValue("vicms", 0);
                                        pgCom.Parameters.AddWithValue("modbcst", 0);
                                        pgCom.Parameters.AddWithValue("pmvast", 0);
                                        pgCom.Parameters.AddWithValue("predbcst", 0);
                                        pgCom.Parameters.AddWithValue("vbcst", 0);
                                        pgCom.Parameters.AddWithValue("picmsst", 0);
                                        pgCom.Parameters.AddWithValue("vicmsst", 0);
                                        pgCom.Parameters.AddWithValue("icms_vbcstret", 0);
                                        pgCom.Parameters.AddWithValue("icms_vicmsstret", 0);
                                        pgCom.Parameters.AddWithValue("pcredsn", 0);
                                        pgCom.Parameters.AddWithValue("vcredicmssn", 0);
                                    }
                                    else if (x.imposto.ICMS.ICMS60 != null)
                                    {
                                        // Only the previously retained substitution base and
                                        // amount are copied. Every other value column is zero and
                                        // modbc is NULL.
                                        pgCom.Parameters.AddWithValue("orig", Convert.ToInt16(x.imposto.ICMS.ICMS60.orig));
                                        pgCom.Parameters.AddWithValue("icms_cst", "0" + x.imposto.ICMS.ICMS60.CST);
                                        pgCom.Parameters.AddWithValue("modbc", DBNull.Value);
                                        pgCom.Parameters.AddWithValue("predbc", 0);
                                        pgCom.Parameters.AddWithValue("vbc", 0);
                                        pgCom.Parameters.AddWithValue("picms", 0);
                                        pgCom.Parameters.AddWithValue("vicms", 0);
                                        pgCom.Parameters.AddWithValue("modbcst", 0);
                                        pgCom.Parameters.AddWithValue("pmvast", 0);
                                        pgCom.Parameters.AddWithValue("predbcst", 0);
                                        pgCom.Parameters.AddWithValue("vbcst", 0);
                                        pgCom.Parameters.AddWithValue("picmsst", 0);
                                        pgCom.Parameters.AddWithValue("vicmsst", 0);
                                        pgCom.Parameters.AddWithValue("icms_vbcstret", x.imposto.ICMS.ICMS60.vBCSTRet);
                                        pgCom.Parameters.AddWithValue("icms_vicmsstret", x.imposto.ICMS.ICMS60.vICMSSTRet);
                                        pgCom.Parameters.AddWithValue("pcredsn", 0);
                                        pgCom.Parameters.AddWithValue("vcredicmssn", 0);
                                    }
                                    else if (x.imposto.ICMS.ICMS70 != null)
                                    {
                                        // The most complete regular group: own ICMS with base
                                        // reduction plus all substitution fields are copied.
                                        pgCom.Parameters.AddWithValue("orig", Convert.ToInt16(x.imposto.ICMS.ICMS70.orig));
                                        pgCom.Parameters.AddWithValue("icms_cst", "0" + x.imposto.ICMS.ICMS70.CST);
                                        pgCom.Parameters.AddWithValue("modbc", Convert.ToInt16(x.imposto.ICMS.ICMS70.modBC));
                                        pgCom.Parameters.AddWithValue("predbc", x.imposto.ICMS.ICMS70.pRedBC);
                                        pgCom.Parameters.AddWithValue("vbc", x.imposto.ICMS.ICMS70.vBC);
                                        pgCom.Parameters.AddWithValue("picms", x.imposto.ICMS.ICMS70.pICMS);
                                        pgCom.Parameters.AddWithValue("vicms", x.imposto.ICMS.ICMS70.vICMS);
                                        pgCom.Parameters.AddWithValue("modbcst", (decimal)x.imposto.ICMS.ICMS70.modBCST);
                                        pgCom.Parameters.AddWithValue("pmvast", x.imposto.ICMS.ICMS70.pMVAST);
                                        pgCom.Parameters.AddWithValue("predbcst", x.imposto.ICMS.ICMS70.pRedBCST);
                                        pgCom.Parameters.AddWithValue("vbcst", x.imposto.ICMS.ICMS70.vBCST);
                                        pgCom.Parameters.AddWithValue("picmsst", x.imposto.ICMS.ICMS70.pICMSST);
                                        pgCom.Parameters.AddWithValue("vicmsst", x.imposto.ICMS.ICMS70.vICMSST);
                                        pgCom.Parameters.AddWithValue("icms_vbcstret", 0);
                                        pgCom.Parameters.AddWithValue("icms_vicmsstret", 0);
                                        pgCom.Parameters.AddWithValue("pcredsn", 0);
                                        pgCom.Parameters.AddWithValue("vcredicmssn", 0);
                                    }
                                    else if (x.imposto.ICMS.ICMS90 != null)
                                    {
                                        // Own base, rate and amount are copied, while base
                                        // reduction and every substitution column are written as
                                        // zero.
                                        pgCom.Parameters.AddWithValue("orig", Convert.ToInt16(x.imposto.ICMS.ICMS90.orig));
                                        pgCom.Parameters.AddWithValue("icms_cst", "0" + x.imposto.ICMS.ICMS90.CST);
                                        pgCom.Parameters.AddWithValue("modbc", Convert.ToInt16(x.imposto.ICMS.ICMS90.modBC));
                                        pgCom.Parameters.AddWithValue("predbc", 0);
                                        pgCom.Parameters.AddWithValue("vbc", x.imposto.ICMS.ICMS90.vBC);
                                        pgCom.Parameters.AddWithValue("picms", x.imposto.ICMS.ICMS90.pICMS);
                                        pgCom.Parameters.AddWithValue("vicms", x.imposto.ICMS.ICMS90.vICMS);
                                        pgCom.Parameters.AddWithValue("modbcst", 0);
                                        pgCom.Parameters.AddWithValue("pmvast", 0);
                                        pgCom.Parameters.AddWithValue("predbcst", 0);
                                        pgCom.Parameters.AddWithValue("vbcst", 0);
                                        pgCom.Parameters.AddWithValue("picmsst", 0);
                                        pgCom.Parameters.AddWithValue("vicmsst", 0);
                                        pgCom.Parameters.AddWithValue("icms_vbcstret", 0);
                                        pgCom.Parameters.AddWithValue("icms_vicmsstret", 0);
                                        pgCom.Parameters.AddWithValue("pcredsn", 0);
                                        pgCom.Parameters.AddWithValue("vcredicmssn", 0);
                                    }
                                    else if (x.imposto.ICMS.ICMSSN101 != null)
                                    {
                                        // Simples Nacional groups store the CSOSN as is. This one
                                        // is the first in the chain that fills the credit columns
                                        // pcredsn and vcredicmssn.
                                        pgCom.Parameters.AddWithValue("orig", Convert.ToInt16(x.imposto.ICMS.ICMSSN101.orig));
                                        pgCom.Parameters.AddWithValue("icms_cst", x.imposto.ICMS.ICMSSN101.CSOSN);
                                        pgCom.Parameters.AddWithValue("modbc", DBNull.Value);
                                        pgCom.Parameters.AddWithValue("predbc", 0);
                                        pgCom.Parameters.AddWithValue("vbc", 0);
                                        pgCom.Parameters.AddWithValue("picms", 0);
                                        pgCom.Parameters.AddWithValue("vicms", 0);
                                        pgCom.Parameters.AddWithValue("modbcst", 0);
                                        pgCom.Parameters.AddWithValue("pmvast", 0);
                                        pgCom.Parameters.AddWithValue("predbcst", 0);
                                        pgCom.Parameters.AddWithValue("vbcst", 0);
                                        pgCom.Parameters.AddWithValue("picmsst", 0);
                                        pgCom.Parameters.AddWithValue("vicmsst", 0);
                                        pgCom.Parameters.AddWithValue("icms_vbcstret", 0);
                                        pgCom.Parameters.AddWithValue("icms_vicmsstret", 0);
                                        pgCom.Parameters.AddWithValue("pcredsn", x.imposto.ICMS.ICMSSN101.pCredSN);
                                        pgCom.Parameters.AddWithValue("vcredicmssn", x.imposto.ICMS.ICMSSN101.vCredICMSSN);
                                    }
                                    else if (x.imposto.ICMS.ICMSSN102 != null)
                                    {
                                        // This group carries no values, so every numeric column is
                                        // zero and modbc is NULL.
                                        pgCom.Parameters.AddWithValue("orig", Convert.ToInt16(x.imposto.ICMS.ICMSSN102.orig));
                                        pgCom.Parameters.AddWithValue("icms_cst", x.imposto.ICMS.ICMSSN102.CSOSN);
                                        pgCom.Parameters.AddWithValue("modbc", DBNull.Value);
                                        pgCom.Parameters.AddWithValue("predbc", 0);
                                        pgCom.Parameters.AddWithValue("vbc", 0);
                                        pgCom.Parameters.AddWithValue("picms", 0);
                                        pgCom.Parameters.AddWithValue("vicms", 0);
                                        pgCom.Parameters.AddWithValue("modbcst", 0);
                                        pgCom.Parameters.AddWithValue("pmvast", 0);
                                        pgCom.Parameters.AddWithValue("predbcst", 0);
                                        pgCom.Parameters.AddWithValue("vbcst", 0);
                                        pgCom.Parameters.AddWithValue("picmsst", 0);
                                        pgCom.Parameters.AddWithValue("vicmsst", 0);
                                        pgCom.Parameters.AddWithValue("icms_vbcstret", 0);
                                        pgCom.Parameters.AddWithValue("icms_vicmsstret", 0);
                                        pgCom.Parameters.AddWithValue("pcredsn", 0);
                                        pgCom.Parameters.AddWithValue("vcredicmssn", 0);
                                    }
                                    else if (x.imposto.ICMS.ICMSSN201 != null)
                                    {
                                        // Substitution base, rate and amount are copied together
                                        // with the credit rate and value. pmvast and predbcst are
                                        // written as zero even when present on the invoice.
                                        pgCom.Parameters.AddWithValue("orig", Convert.ToInt16(x.imposto.ICMS.ICMSSN201.orig));
                                        pgCom.Parameters.AddWithValue("icms_cst", x.imposto.ICMS.ICMSSN201.CSOSN);
                                        pgCom.Parameters.AddWithValue("modbc", DBNull.Value);
                                        pgCom.Parameters.AddWithValue("predbc", 0);
                                        pgCom.Parameters.AddWithValue("vbc", 0);
                                        pgCom.Parameters.AddWithValue("picms", 0);
                                        pgCom.Parameters.AddWithValue("vicms", 0);
                                        pgCom.Parameters.AddWithValue("modbcst", x.imposto.ICMS.ICMSSN201.modBCST);
                                        pgCom.Parameters.AddWithValue("pmvast", 0);
                                        pgCom.Parameters.AddWithValue("predbcst", 0);
                                        pgCom.Parameters.AddWithValue("vbcst", x.imposto.ICMS.ICMSSN201.vBCST);
                                        pgCom.Parameters.AddWithValue("picmsst", x.imposto.ICMS.ICMSSN201.pICMSST);
                                        pgCom.Parameters.AddWithValue("vicmsst", x.imposto.ICMS.ICMSSN201.vICMSST);
                                        pgCom.Parameters.AddWithValue("icms_vbcstret", 0);
                                        pgCom.Parameters.AddWithValue("icms_vicmsstret", 0);
                                        pgCom.Parameters.AddWithValue("pcredsn", x.imposto.ICMS.ICMSSN201.pCredSN);
                                        pgCom.Parameters.AddWithValue("vcredicmssn", x.imposto.ICMS.ICMSSN201.vCredICMSSN);
                                    }
                                    else if (x.imposto.ICMS.ICMSSN202 != null)
                                    {
                                        // Like the 201 branch for substitution values, but the
                                        // credit columns are written as zero.
                                        pgCom.Parameters.AddWithValue("orig", Convert.ToInt16(x.imposto.ICMS.ICMSSN202.orig));
                                        pgCom.Parameters.AddWithValue("icms_cst", x.imposto.ICMS.ICMSSN202.CSOSN);
                                        pgCom.Parameters.AddWithValue("modbc", DBNull.Value);
                                        pgCom.Parameters.AddWithValue("predbc", 0);
                                        pgCom.Parameters.AddWithValue("vbc", 0);
                                        pgCom.Parameters.AddWithValue("picms", 0);
                                        pgCom.Parameters.AddWithValue("vicms", 0);
                                        pgCom.Parameters.AddWithValue("modbcst", x.imposto.ICMS.ICMSSN202.modBCST);
                                        pgCom.Parameters.AddWithValue("pmvast", 0);
                                        pgCom.Parameters.AddWithValue("predbcst", 0);
                                        pgCom.Parameters.AddWithValue("vbcst", x.imposto.ICMS.ICMSSN202.vBCST);
                                        pgCom.Parameters.AddWithValue("picmsst", x.imposto.ICMS.ICMSSN202.pICMSST);
                                        pgCom.Parameters.AddWithValue("vicmsst", x.imposto.ICMS.ICMSSN202.vICMSST);
                                        pgCom.Parameters.AddWithValue("icms_vbcstret", 0);
                                        pgCom.Parameters.AddWithValue("icms_vicmsstret", 0);
                                        pgCom.Parameters.AddWithValue("pcredsn", 0);
                                        pgCom.Parameters.AddWithValue("vcredicmssn", 0);
                                    }
                                    else if (x.imposto.ICMS.ICMSSN500 != null)
                                    {
                                        // Only the retained substitution base and amount are
                                        // copied, as in the ICMS60 branch.
                                        pgCom.Parameters.AddWithValue("orig", Convert.ToInt16(x.imposto.ICMS.ICMSSN500.orig));
                                        pgCom.Parameters.AddWithValue("icms_cst", x.imposto.ICMS.ICMSSN500.CSOSN);
                                        pgCom.Parameters.AddWithValue("modbc", DBNull.Value);
                                        pgCom.Parameters.AddWithValue("predbc", 0);
                                        pgCom.Parameters.AddWithValue("vbc", 0);
                                        pgCom.Parameters.AddWithValue("picms", 0);
                                        pgCom.Parameters.AddWithValue("vicms", 0);
                                        pgCom.Parameters.AddWithValue("modbcst", 0);
                                        pgCom.Parameters.AddWithValue("pmvast", 0);
                                        pgCom.Parameters.AddWithValue("predbcst", 0);
                                        pgCom.Parameters.AddWithValue("vbcst", 0);
                                        pgCom.Parameters.AddWithValue("picmsst", 0);
                                        pgCom.Parameters.AddWithValue("vicmsst", 0);
                                        pgCom.Parameters.AddWithValue("icms_vbcstret", x.imposto.ICMS.ICMSSN500.vBCSTRet);
                                        pgCom.Parameters.AddWithValue("icms_vicmsstret", x.imposto.ICMS.ICMSSN500.vICMSSTRet);
                                        pgCom.Parameters.AddWithValue("pcredsn", 0);
                                        pgCom.Parameters.AddWithValue("vcredicmssn", 0);
                                    }
                                    else if (x.imposto.ICMS.ICMSSN900 != null)
                                    {
                                        // Copies own ICMS, substitution base, rate and amount, and
                                        // the credit values. The substitution margin and reduction
                                        // are written as zero.
                                        pgCom.Parameters.AddWithValue("orig", Convert.ToInt16(x.imposto.ICMS.ICMSSN900.orig));
                                        pgCom.Parameters.AddWithValue("icms_cst", x.imposto.ICMS.ICMSSN900.CSOSN);
                                        pgCom.Parameters.AddWithValue("modbc", Convert.ToInt16(x.imposto.ICMS.ICMSSN900.modBC));
                                        pgCom.Parameters.AddWithValue("predbc", 0);
                                        pgCom.Parameters.AddWithValue("vbc", x.imposto.ICMS.ICMSSN900.vBC);
                                        pgCom.Parameters.AddWithValue("picms", x.imposto.ICMS.ICMSSN900.pICMS);
                                        pgCom.Parameters.AddWithValue("vicms", x.imposto.ICMS.ICMSSN900.vICMS);
                                        pgCom.Parameters.AddWithValue("modbcst", (decimal)x.imposto.ICMS.ICMSSN900.modBCST);
                                        pgCom.Parameters.AddWithValue("pmvast", 0);
                                        pgCom.Parameters.AddWithValue("predbcst", 0);
                                        pgCom.Parameters.AddWithValue("vbcst", x.imposto.ICMS.ICMSSN900.vBCST);
                                        pgCom.Parameters.AddWithValue("picmsst", x.imposto.ICMS.ICMSSN900.pICMSST);
                                        pgCom.Parameters.AddWithValue("vicmsst", x.imposto.ICMS.ICMSSN900.vICMSST);
                                        pgCom.Parameters.AddWithValue("icms_vbcstret", 0);
                                        pgCom.Parameters.AddWithValue("icms_vicmsstret", 0);
                                        pgCom.Parameters.AddWithValue("pcredsn", x.imposto.ICMS.ICMSSN900.pCredSN);
                                        pgCom.Parameters.AddWithValue("vcredicmssn", x.imposto.ICMS.ICMSSN900.vCredICMSSN);
                                    }
                                    else if (x.imposto.ICMS.ICMSST != null)
                                    {
                                        // The substitution rate pST is stored in picmsst while
                                        // vicmsst is zero, and the retained base and amount fill
                                        // the retained columns.
                                        pgCom.Parameters.AddWithValue("orig", Convert.ToInt16(x.imposto.ICMS.ICMSST.orig));
                                        pgCom.Parameters.AddWithValue("icms_cst", "0" + x.imposto.ICMS.ICMSST.CST);
                                        pgCom.Parameters.AddWithValue("modbc", DBNull.Value);
                                        pgCom.Parameters.AddWithValue("predbc", 0);
                                        pgCom.Parameters.AddWithValue("vbc", 0);
                                        pgCom.Parameters.AddWithValue("picms", 0);
                                        pgCom.Parameters.AddWithValue("vicms", 0);
                                        pgCom.Parameters.AddWithValue("modbcst", 0);
                                        pgCom.Parameters.AddWithValue("pmvast", 0);
                                        pgCom.Parameters.AddWithValue("predbcst", 0);
                                        pgCom.Parameters.AddWithValue("vbcst", 0);
                                        pgCom.Parameters.AddWithValue("picmsst", x.imposto.ICMS.ICMSST.pST);
                                        pgCom.Parameters.AddWithValue("vicmsst", 0);
                                        pgCom.Parameters.AddWithValue("icms_vbcstret", x.imposto.ICMS.ICMSST.vBCSTRet);
                                        pgCom.Parameters.AddWithValue("icms_vicmsstret", x.imposto.ICMS.ICMSST.vICMSSTRet);
                                        pgCom.Parameters.AddWithValue("pcredsn", 0);
                                        pgCom.Parameters.AddWithValue("vcredicmssn", 0);
                                    }
                                    
                                    // cenq is taken whenever an IPI group exists. The CST and
                                    // values come from whichever subgroup is present. If IPI
                                    // exists but has neither subgroup, ipi_cst, ipi_pipi, ipi_bc
                                    // and ipi_vipi stay unbound.
                                    if (x.imposto.IPI != null)
                                    {
                                        pgCom.Parameters.AddWithValue("cenq", x.imposto.IPI.cEnq);
                                        // The non-taxed subgroup keeps only its CST, and the rate,
                                        // base and amount are written as zero.
                                        if (x.imposto.IPI.IPINT != null)
                                        {
                                            pgCom.Parameters.AddWithValue("ipi_cst", x.imposto.IPI.IPINT.CST);
                                            pgCom.Parameters.AddWithValue("ipi_pipi", 0);
                                            pgCom.Parameters.AddWithValue("ipi_bc", 0);
                                            pgCom.Parameters.AddWithValue("ipi_vipi", 0);
                                        }
                                        else if (x.imposto.IPI.IPITrib != null)
                                        {
                                            pgCom.Parameters.AddWithValue("ipi_cst", x.imposto.IPI.IPITrib.CST);
                                            pgCom.Parameters.AddWithValue("ipi_pipi", x.imposto.IPI.IPITrib.pIPI);
                                            pgCom.Parameters.AddWithValue("ipi_bc", x.imposto.IPI.IPITrib.vBC);
                                            pgCom.Parameters.AddWithValue("ipi_vipi", x.imposto.IPI.IPITrib.vIPI);
                                        }
                                    }
                                    else
                                    {
                                        // Without any IPI group, the enquadramento code and CST
                                        // are NULL and the numeric values are zero, so sums over
                                        // these columns treat the item as having no IPI.
                                        pgCom.Parameters.AddWithValue("cenq", DBNull.Value);
                                        pgCom.Parameters.AddWithValue("ipi_cst", DBNull.Value);
                                        pgCom.Parameters.AddWithValue("ipi_pipi", 0);
                                        pgCom.Parameters.AddWithValue("ipi_bc", 0);
                                        pgCom.Parameters.AddWithValue("ipi_vipi", 0);
                                    }

                                    // PIS follows the same pattern as IPI. The first present
                                    // subgroup among PISNT, PISAliq and PISOutr supplies the CST,
                                    // and only the last two supply base, rate and amount. If PIS
                                    // exists with none of them, its four names stay unbound.
                                    if (x.imposto.PIS != null)
                                    {
                                        if (x.imposto.PIS.PISNT != null)
                                        {
                                            pgCom.Parameters.AddWithValue("pis_cst", x.imposto.PIS.PISNT.CST);
                                            pgCom.Parameters.AddWithValue("pis_vbc", 0);
                                            pgCom.Parameters.AddWithValue("pis_ppis", 0);
                                            pgCom.Parameters.AddWithValue("pis_vpis", 0);
                                        }
                                        else if (x.imposto.PIS.PISAliq != null)
                                        {
                                            pgCom.Parameters.AddWithValue("pis_cst", x.imposto.PIS.PISAliq.CST);
                                            pgCom.Parameters.AddWithValue("pis_vbc", x.imposto.PIS.PISAliq.vBC);
                                            pgCom.Parameters.AddWithValue("pis_ppis", x.imposto.PIS.PISAliq.pPIS);
                                            pgCom.Parameters.AddWithValue("pis_vpis", x.imposto.PIS.PISAliq.vPIS);
                                        }
                                        else if (x.imposto.PIS.PISOutr != null)
                                        {
                                            pgCom.Parameters.AddWithValue("pis_cst", x.imposto.PIS.PISOutr.CST);
                                            pgCom.Parameters.AddWithValue("pis_vbc", x.imposto.PIS.PISOutr.vBC);
                                            pgCom.Parameters.AddWithValue("pis_ppis", x.imposto.PIS.PISOutr.pPIS);
                                            pgCom.Parameters.AddWithValue("pis_vpis", x.imposto.PIS.PISOutr.vPIS);
                                        }
                                    }
                                    else
                                    {
                                        // Without a PIS group, the CST is NULL and the values are
                                        // zero.
                                        pgCom.Parameters.AddWithValue("pis_cst", DBNull.Value);
                                        pgCom.Parameters.AddWithValue("pis_vbc", 0);
                                        pgCom.Parameters.AddWithValue("pis_ppis", 0);
                                        pgCom.Parameters.AddWithValue("pis_vpis", 0);
                                    }

                                    // COFINS mirrors the PIS handling, with the same three-way
                                    // subgroup choice and zeroed values for the non-taxed case.
                                    if (x.imposto.COFINS != null)
                                    {
                                        if (x.imposto.COFINS.COFINSNT != null)
                                        {
                                            pgCom.Parameters.AddWithValue("cofins_cst", x.imposto.COFINS.COFINSNT.CST);
                                            pgCom.Parameters.AddWithValue("cofins_vbc", 0);
                                            pgCom.Parameters.AddWithValue("cofins_pcofins", 0);
                                            pgCom.Parameters.AddWithValue("cofins_vcofins", 0);
                                        }
                                        else if (x.imposto.COFINS.COFINSAliq != null)
                                        {
                                            pgCom.Parameters.AddWithValue("cofins_cst", x.imposto.COFINS.COFINSAliq.CST);
                                            pgCom.Parameters.AddWithValue("cofins_vbc", x.imposto.COFINS.COFINSAliq.vBC);
                                            pgCom.Parameters.AddWithValue("cofins_pcofins", x.imposto.COFINS.COFINSAliq.pCOFINS);
                                            pgCom.Parameters.AddWithValue("cofins_vcofins", x.imposto.COFINS.COFINSAliq.vCOFINS);
                                        }
                                        else if (x.imposto.COFINS.COFINSOutr != null)
                                        {
                                            pgCom.Parameters.AddWithValue("cofins_cst", x.imposto.COFINS.COFINSOutr.CST);
                                            pgCom.Parameters.AddWithValue("cofins_vbc", x.imposto.COFINS.COFINSOutr.vBC);
                                            pgCom.Parameters.AddWithValue("cofins_pcofins", x.imposto.COFINS.COFINSOutr.pCOFINS);
                                            pgCom.Parameters.AddWithValue("cofins_vcofins", x.imposto.COFINS.COFINSOutr.vCOFINS);
                                        }
                                    }
                                    else
                                    {
                                        // Without a COFINS group, the CST is NULL and the values
                                        // are zero.
                                        pgCom.Parameters.AddWithValue("cofins_cst", DBNull.Value);
                                        pgCom.Parameters.AddWithValue("cofins_vbc", 0);
                                        pgCom.Parameters.AddWithValue("cofins_pcofins", 0);
                                        pgCom.Parameters.AddWithValue("cofins_vcofins", 0);
                                    }
                                    // A null or empty FCI number is stored as NULL.
                                    if (!string.IsNullOrEmpty(x.prod.nFCI))
                                        pgCom.Parameters.AddWithValue("nfci", x.prod.nFCI);
                                    else
                                        pgCom.Parameters.AddWithValue("nfci", DBNull.Value);
                                    // Insurance, freight and other charges are copied from the
                                    // matched det. vOutro fills both voutro here and voutros
                                    // above.
                                    pgCom.Parameters.AddWithValue("vseg", x.prod.vSeg);
                                    pgCom.Parameters.AddWithValue("vfrete", x.prod.vFrete);
                                    pgCom.Parameters.AddWithValue("voutro", x.prod.vOutro);
                                    // Stops the scan after the first matching line, so each item
                                    // binds its tax parameters only once.
                                    break;
                                }
                            }
                            #endregion
                            // Everything after the insert sits in the same try, so a failure in
                            // the price update or the stock move also marks the item as failed,
                            // even though its row has already been written.
                            try
                            {
                                // Runs the insert on the shared connection. The row is kept from
                                // this point on unless the failure path deletes it by id_nf.
                                pgCom.ExecuteNonQuery();
                                // Called right after the insert, so its result reflects the table
                                // after this item's row. That value is passed on as the last
                                // argument of the stock move.
                                var id = await s_nfe_ent.SelectMaxIdProdImp(SharedVariables.apps.StrConn);
                                // Updates the supplier's data for this product from the invoice
                                // line. The issue date is passed as text with slashes replaced by
                                // dots, so a culture that prints day/month/year as dd/MM/yyyy
                                // yields dd.MM.yyyy followed by the time part.
                                await EditaProdutoFornecedor(_id_prod, id_clifor, Convert.ToDouble(c.vUnCom), DataEmisao.ToString().Replace("/", "."), Convert.ToDouble(c.qCom), c.uCom.ToUpper());

                                //Em algumas ocasiões o produto precisa ficar no estoque de terceiros
                                if (sEstoqTerceiros.ListEstoqueCFOP.Where(x => x.cfop == cfop_nfe && x.tipo_cfop.Equals("E")).Count() > 0)
                                {
                                    // Applies only when ListEstoqueCFOP holds an entry with this
                                    // item's CFOP and tipo_cfop "E". For example, with an entry
                                    // for CFOP 1915 of type "E", an item with CFOP 1915 has its
                                    // qtd_uso, in unidade_uso, moved for this header, supplier and
                                    // product.
                                    await sEstoqTerceiros.MoveParaEstoqueDeTerceiros(id_cab_nfe,id_clifor,_id_prod, qtd_uso, unidade_uso, "E", id);
                                }

                                // retorno stays false once any earlier item has failed, so after
                                // the loop it is true only if every item succeeded.
                                retorno = !falhou;
                            }
                            catch (Exception ex)
                            {
                                // The text check looks for the primary key constraint name in the
                                // exception. When it matches, the id sequence is reset to the
                                // current maximum id, so the next nextval returns max plus one.
                                // For example, with a largest id of 500 the next row gets 501. The
                                // current item still counts as failed.
                                if (ex.ToString().Contains("nfe_imp_produto_pkey"))
                                {
                                    await sql.ExcSql(SharedVariables.apps.StrConn, "select setval('nfe_imp_produto_id_seq', (select max(id) from nfe_imp_produto));");
                                }
                                // Shows the full exception text. The dialog blocks until it is
                                // dismissed, so the remaining items wait for the user.
                                MessageBox.Show(ex.ToString());
                                // Marks the import as failed for good. Later successful items keep
                                // retorno false through the !falhou assignment.
                                falhou = true;
                                retorno = false;
                            }
                        }                            
                    }
                }
            }

            // Barcodes are registered only after the whole import succeeded, in either path, and
            // in the order of prod.
            if (retorno)
            {
                foreach (var c in prod)
                {
                    // Uses the same exclusion as the insert: empty values and SEM GTIN are
                    // skipped. Every other cEAN is passed with the item's product id.
                    if (!c.cEAN.ToString().Equals("") && !c.cEAN.ToString().Equals("SEM GTIN"))
                        await s_produ.BuscaCodBarraInsert(SharedVariables.apps.StrConn, c.id_prod, c.cEAN.ToString());
                }
            }

            // Any failure removes the whole invoice: its product rows first and then the header
            // whose id is id_cab_nfe. Earlier supplier price updates and third-party stock moves
            // made for successful items are not reversed by these two statements.
            if (!retorno)
            {
                // Removes every row written for this invoice by either path, since each row
                // carries id_cab_nfe as id_nf.
                await sql.ExcSql(SharedVariables.apps.StrConn, "delete from nfe_imp_produto where id_nf ='" + id_cab_nfe.ToString() + "'");
                // The header is deleted after its product rows, so no product row is left pointing
                // at a header that no longer exists.
                await sql.ExcSql(SharedVariables.apps.StrConn, "delete from nfe_imp_cab_xml where id ='" + id_cab_nfe.ToString() + "'");

                // The mail is sent on a separate thread, so the method returns its result without
                // waiting for delivery.
                Thread _email = new Thread(delegate ()
                {
                    // Marked as a background thread, so closing the application does not wait for
                    // the mail to finish.
                    Thread.CurrentThread.IsBackground = true;
                    try
                    {
                        // Sets a fixed sender label, recipient list, subject and body reporting
                        // that the products of this invoice could not be saved to nfe_imp_produto.
                        email.paramentrosMail("Suporte - Info XML", "suporte@vendor.example;atendimento@partner.example", "",
                                                     "ERRO CADASTRO DE PODUTO DO XML", "NÃO FOI POSSIVEL SALVAR OS PRODUTOS DESTA NOTA NA TABELA \"nfe_imp_produto\"");
                        // Attaches the imported file named by fileName, so support receives the
                        // document that failed.
                        email.AddAnexoPath(fileName);
                        // Any exception while preparing or sending is swallowed by the empty
                        // catch, so a mail failure never reaches the user or stops the thread
                        // abruptly.
                        email.EnviarEmail();
                    }
                    catch (Exception)
                    {
                    }
                });
                // Started without a join. The mail may still be in progress when the caller
                // receives false.
                _email.Start();
            }

            // True only when every item succeeded. In that case the barcode registration has
            // already run.
            return retorno;
        }
    }
}
