/*
 * Imports one product line of a loaded NF-e (held in `response`) as a new product and records the
 * note's lot data. InsertProduto checks the grid's selected item, then inserts a provisional
 * produto_cad row. The row goes through a web service in web mode, or directly into PostgreSQL
 * with codes and taxes taken from the XML or from the default tax profile. It then opens the
 * product form so the user can complete the product, and links the supplier code.
 * InsertProdutoRastro later writes produto_rastro rows from the id_prod values placed on the grid
 * entries. EditaProdutoFornecedor updates an existing product-supplier link. The fields response,
 * prod, id_clifor, id_cab_nfe and fileName must be set before these methods run, and failures are
 * reported by email from a background thread.
 */
using FastReport;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using ViewModel;
using EvreVik.ViewModel;
using EvreVik.Email;
using Npgsql;
using EvreVik.Selects;
using EvreVik.sql_Insert;
using EvreVik.Functions;

namespace EvreVik
{
    /// <summary>
    /// Lógica interna para ImportNFe.xaml
    /// </summary>
    public partial class ImportNFe : Window
    {
        /// <summary>
        /// Parsed NF-e document. InsertProduto and InsertProdutoRastro both walk its infNFe.det
        /// items, so it has to be loaded before either method is called.
        /// </summary>
        private nfeProc response;

        /// <summary>
        /// Updates the produto_fornecedor row matching both id_prod and id_clifor with the latest
        /// unit price, entry date, quantity and upper-cased unit, and returns what sql.ExcSql
        /// reports. Numbers go through ToString and then Aux.ReplaceVirgula. Text values have
        /// single quotes doubled because they are spliced into the SQL text. A null Data_Entrada is
        /// written as an empty string, while a null uCom throws on ToUpper.
        /// </summary>
        private async Task<bool> EditaProdutoFornecedor(int id_prod, int id_clifor, double Vlr_Prod, string Data_Entrada, double qtdComp, string uCom)
        {
            return await sql.ExcSql(SharedVariables.apps.StrConn,
                "update produto_fornecedor set vlr_prod ='" + Aux.ReplaceVirgula(Vlr_Prod.ToString()) + "', "
                + "utima_compra ='" + (Data_Entrada ?? "").Replace("'", "''") + "', "
                + "utima_qtd_comp ='" + Aux.ReplaceVirgula(qtdComp.ToString()) + "', "
                + "unid='" + uCom.ToUpper().Replace("'", "''") + "' "
                + "where id_prod ='" + id_prod.ToString() + "' and id_clifor ='" + id_clifor.ToString() + "'");
        }

        /// <summary>
        /// Creates a product for the row selected in GridProduto. It returns false when the unit is
        /// unknown, the supplier code is already linked, the insert fails or the id sequence had to
        /// be reset. Otherwise it returns true, even when the user cancels the product form, in
        /// which case the provisional rows are deleted before returning.
        /// </summary>
        public async Task<bool> InsertProduto()
        {
            // The row comes from SelectedItem; with no selection, item is null and the next access
            // to it throws.
            DetProd item = GridProduto.SelectedItem as DetProd;

            //verificar se o codigo da unidade da nota existe na unidade
            string Unid = await s_Unid.VerifExisteUnid(SharedVariables.apps.StrConn, item.unid_uso.Equals("") ? item.uCom : item.unid_uso);
            if (Unid.Equals(""))
            {
                MessageBox.Show("Você não possui a Unidade de Medida \"" + item.uCom.ToUpper() + "\" cadastrada em seu sistema. " +
                                "Para poder proseguir você deve antes cadastrar essa nova unidade ou substituir ela por uma equivalente.", "Sistema - Info",
                                MessageBoxButton.OK, MessageBoxImage.Information);
                return false;
            }


            // id_prod stays 0 until MaxIdProd fills it after a successful insert. Continuar
            // becomes true only when the web call or the local insert succeeds, and it decides
            // between the form dialog and the error email.
            int id_prod = 0;
            bool Continuar = false;


            //verificar se o codigo que o fornecedor enviou não existe em algum outro produto, caso exista e que dizer que esse codigo já foi 
            List<SelectsTelaXml.prodFornecedor> myList = await s_Selects.BuscaMeuCodigo(SharedVariables.apps.StrConn, item.cProd, id_clifor, 0);
            if (myList != null && myList.Count > 0)
            {
                MessageBox.Show("O produto \"" + item.cProd.ToUpper() + " - " + item.xProd + "\" já foi criado em seu sistema, e não é possível criar novamente a partir da importação do XML. Se for o caso apenas vincule esse produto com um de seus produtos já existente.", "Sistema - Info",
                    MessageBoxButton.OK, MessageBoxImage.Information);
                return false;
            }


            // imp ends up holding the last entry of ImpPadrao.ListImpPadrao, or null when the list
            // is empty. Every later test `imp?.utilizar == true` treats null like a profile that
            // is not in use, so the XML values are taken.
            ClassImpostoPadrao imp = null;
            foreach (ClassImpostoPadrao i in ImpPadrao.ListImpPadrao) imp = i;

            //Deleta algum produto que pode ter ficado travado no cadastro de produtos apenas com a inserção do fornecedor
            await sql.ExcSql(SharedVariables.apps.StrConn, "delete from produto_cad where codigo LIKE '%SUBSTITUA ESSE CODIGO%';");
            // In web mode, CriaStrJsonProd builds the product JSON for this item number and
            // Continuar takes the service's result. None of the parameter mapping below runs in
            // that case.
            if (SharedVariables.apps.VersaoWeb)
            {
                classWebServiceRestFull.classWebProduto wProduto = new classWebServiceRestFull.classWebProduto();
                string JSon = CriaStrJsonProd(item.num_item);
                Continuar = await wProduto.InsertProdutoNFeEntrada(JSon);
            }
            else
            {
                // Local mode opens one connection synchronously for the whole loop, and the using
                // block disposes it.
                using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
                {
                    Conex1.Open();
                    //preencher tabela externa produto_cad
                    //Cadastrar os produtos existente dentro da nota que não existe no cadastro de produtos
                    string INSERT = "insert into produto_cad (id_grupo, tipo_produto, codigo, descricao, desc_reduzida, situacao, id_marca, unid_compra, unid_uso, "
                                                           + "gerar_etiqueta, controlar_estoque, soma_estoque,forn_padrao, prod_origem, cod_ncm, cod_cest, extipi, cst_ipi, enq_ipi, "
                                                           + "cst_icms, aliq_icms, aliq_icms_redu, aliq_pis, aliq_cofins, cst_pis, cst_cofins, ax_padrao, "
                                                           + "cfop_entrada, cfop_saida, custo_com_imp, permite_venda_pdv, ind_escala) "
                                                           + "values (@id_grupo, @tipo_produto, @codigo, @descricao, @desc_reduzida, @situacao, @id_marca, @unid_compra, @unid_uso, @gerar_etiqueta, "
                                                           + "@controlar_estoque, @soma_estoque, @forn_padrao, @prod_origem, @cod_ncm, @cod_cest, @extipi, @cst_ipi, @enq_ipi, "
                                                           + "@cst_icms, @aliq_icms, @aliq_icms_redu, @aliq_pis, @aliq_cofins, @cst_pis, @cst_cofins, @ax_padrao, "
                                                           + "@cfop_entrada, @cfop_saida, @custo_com_imp, @permite_venda_pdv, @ind_escala)";
                    // Walks every det of the note but acts only on the one whose nItem equals the
                    // selected row's num_item. The cProd check inside must also match, or nothing
                    // is inserted and Continuar stays false.
                    foreach (nfeProcNFeInfNFeDet c in response.NFe.infNFe.det)
                    {
                        if (c.nItem == item.num_item)
                        {
                            using (NpgsqlCommand pgCom = new NpgsqlCommand(INSERT, Conex1))
                            {
                                try
                                {
                                    // Both units get the same value: the user's unid_uso when it
                                    // is set and differs from the XML uCom, otherwise uCom in
                                    // upper case. For example, uCom "cx" and unid_uso "UN" gives
                                    // "UN" for both, while unid_uso "" gives "CX" for both.
                                    string unid_compra = "";
                                    string unid_uso = "";

                                    if (!item.unid_uso.Equals(c.prod.uCom) && !string.IsNullOrEmpty(item.unid_uso))
                                        unid_compra = item.unid_uso;
                                    else unid_compra = c.prod.uCom.ToUpper();

                                    if (!item.unid_uso.Equals(c.prod.uCom) && !string.IsNullOrEmpty(item.unid_uso))
                                        unid_uso = item.unid_uso;
                                    else unid_uso = c.prod.uCom.ToUpper();

                                    // Only the XML code is trimmed before the comparison, so the
                                    // grid's cProd has to be stored already trimmed.
                                    if (item.cProd.Equals(c.prod.cProd.Trim()))
                                    {
                                        pgCom.Parameters.AddWithValue("id_grupo", -1);
                                        pgCom.Parameters.AddWithValue("tipo_produto", 1);
                                        // The code is the supplier code in upper case plus " -
                                        // SUBSTITUA ESSE CODIGO". The LIKE deletes in this method
                                        // find provisional rows by that suffix.
                                        pgCom.Parameters.AddWithValue("codigo", c.prod.cProd.ToUpper() + " - SUBSTITUA ESSE CODIGO");
                                        // Line breaks are removed and each pair of spaces becomes
                                        // one in a single pass, so four spaces become two. The
                                        // text is then upper-cased, and the same value fills
                                        // descricao and desc_reduzida.
                                        pgCom.Parameters.AddWithValue("descricao", c.prod.xProd.Replace(Environment.NewLine, "").Replace("  ", " ").ToUpper());
                                        pgCom.Parameters.AddWithValue("desc_reduzida", c.prod.xProd.Replace(Environment.NewLine, "").Replace("  ", " ").ToUpper());
                                        pgCom.Parameters.AddWithValue("situacao", "A");
                                        pgCom.Parameters.AddWithValue("id_marca", DBNull.Value);
                                        pgCom.Parameters.AddWithValue("unid_compra", unid_compra);
                                        pgCom.Parameters.AddWithValue("unid_uso", unid_uso);
                                        pgCom.Parameters.AddWithValue("gerar_etiqueta", true);//Caso eu não coloque o assunto de estoque fica gerando etiqueta a todo instante
                                        pgCom.Parameters.AddWithValue("controlar_estoque", true);//Caso eu não coloque o assunto de estoque fica gerando etiqueta a todo instante
                                        pgCom.Parameters.AddWithValue("soma_estoque", true);//Caso eu não coloque o assunto de estoque fica gerando etiqueta a todo instante
                                        // The supplier of the note becomes the product's default
                                        // supplier.
                                        pgCom.Parameters.AddWithValue("forn_padrao", id_clifor);
                                        //origem do produto conforme o grupo de ICMS presente no XML
                                        if (c.imposto.ICMS.ICMS00 != null)
                                        {
                                            int orig = Convert.ToInt16(c.imposto.ICMS.ICMS00.orig);
                                            pgCom.Parameters.AddWithValue("prod_origem", orig == 1 ? 2 : orig);
                                        }
                                        if (c.imposto.ICMS.ICMS10 != null)
                                        {
                                            int orig = Convert.ToInt16(c.imposto.ICMS.ICMS10.orig);
                                            pgCom.Parameters.AddWithValue("prod_origem", orig == 1 ? 2 : orig);
                                        }
                                        else if (c.imposto.ICMS.ICMS20 != null)
                                        {
                                            int orig = Convert.ToInt16(c.imposto.ICMS.ICMS20.orig);
                                            pgCom.Parameters.AddWithValue("prod_origem", orig == 1 ? 2 : orig);
                                        }
                                        else if (c.imposto.ICMS.ICMS30 != null)
                                        {
                                            int orig = Convert.ToInt16(c.imposto.ICMS.ICMS30.orig);
                                            pgCom.Parameters.AddWithValue("prod_origem", orig == 1 ? 2 : orig);
                                        }
                                        else if (c.imposto.ICMS.ICMS40 != null)
                                        {
                                            int orig = Convert.ToInt16(c.imposto.ICMS.ICMS40.orig);
                                            pgCom.Parameters.AddWithValue("prod_origem", orig == 1 ? 2 : orig);
                                        }
                                        else if (c.imposto.ICMS.ICMS51 != null)
                                        {
                                            int orig = Convert.ToInt16(c.imposto.ICMS.ICMS51.orig);
                                            pgCom.Parameters.AddWithValue("prod_origem", orig == 1 ? 2 : orig);
                                        }
                                        else if (c.imposto.ICMS.ICMS60 != null)
                                        {
                                            int orig = Convert.ToInt16(c.imposto.ICMS.ICMS60.orig);
                                            pgCom.Parameters.AddWithValue("prod_origem", orig == 1 ? 2 : orig);
                                        }
                                        else if (c.imposto.ICMS.ICMS70 != null)
                                        {
                                            int orig = Convert.ToInt16(c.imposto.ICMS.ICMS70.orig);
                                            pgCom.Parameters.AddWithValue("prod_origem", orig == 1 ? 2 : orig);
                                        }
                                        else if (c.imposto.ICMS.ICMS90 != null)
                                        {
                                            int orig = Convert.ToInt16(c.imposto.ICMS.ICMS90.orig);
                                            pgCom.Parameters.AddWithValue("prod_origem", orig == 1 ? 2 : orig);
                                        }
                                        else if (c.imposto.ICMS.ICMSSN101 != null)
                                        {
                                            int orig = Convert.ToInt16(c.imposto.ICMS.ICMSSN101.orig);
                                            pgCom.Parameters.AddWithValue("prod_origem", orig == 1 ? 2 : orig);
                                        }
                                        else if (c.imposto.ICMS.ICMSSN102 != null)
                                        {
                                            int orig = Convert.ToInt16(c.imposto.ICMS.ICMSSN102.orig);
                                            pgCom.Parameters.AddWithValue("prod_origem", orig == 1 ? 2 : orig);
                                        }
                                        else if (c.imposto.ICMS.ICMSSN201 != null)
                                        {
                                            int orig = Convert.ToInt16(c.imposto.ICMS.ICMSSN201.orig);
                                            pgCom.Parameters.AddWithValue("prod_origem", orig == 1 ? 2 : orig);
                                        }
                                        else if (c.imposto.ICMS.ICMSSN202 != null)
                                        {
                                            int orig = Convert.ToInt16(c.imposto.ICMS.ICMSSN202.orig);
                                            pgCom.Parameters.AddWithValue("prod_origem", orig == 1 ? 2 : orig);
                                        }
                                        else if (c.imposto.ICMS.ICMSSN500 != null)
                                        {
                                            int orig = Convert.ToInt16(c.imposto.ICMS.ICMSSN500.orig);
                                            pgCom.Parameters.AddWithValue("prod_origem", orig == 1 ? 2 : orig);
                                        }
                                        else if (c.imposto.ICMS.ICMSSN900 != null)
                                        {
                                            int orig = Convert.ToInt16(c.imposto.ICMS.ICMSSN900.orig);
                                            pgCom.Parameters.AddWithValue("prod_origem", orig == 1 ? 2 : orig);
                                        }

                                        // The NCM is copied exactly as it appears in the XML.
                                        pgCom.Parameters.AddWithValue("cod_ncm", c.prod.NCM);
                                        //este codigo ira se repetir varias vezes alem disso outro produto pode receber mais de um codigo cest
                                        if (string.IsNullOrEmpty(c.prod.CEST))
                                        {
                                            pgCom.Parameters.AddWithValue("cod_cest", DBNull.Value);
                                            pgCom.Parameters.AddWithValue("ind_escala", DBNull.Value);
                                        }
                                        else
                                        {
                                            pgCom.Parameters.AddWithValue("cod_cest", c.prod.CEST);
                                            pgCom.Parameters.AddWithValue("ind_escala", "S");
                                        }
                                        // extipi is filled only from a default profile that is in
                                        // use and has a value; in every other case it is null.
                                        if (imp?.utilizar == true && !string.IsNullOrEmpty(imp.extipi))
                                        {
                                            pgCom.Parameters.AddWithValue("extipi", imp.extipi);
                                        }
                                        else pgCom.Parameters.AddWithValue("extipi", DBNull.Value);

                                        //Usar os impostos padrões
                                        //PIS
                                        if (imp?.utilizar != true)
                                        {
                                            if (c.imposto.PIS.PISNT != null)
                                            {
                                                pgCom.Parameters.AddWithValue("cst_pis", c.imposto.PIS.PISNT.CST);
                                            }
                                            if (c.imposto.PIS.PISAliq != null)
                                            {
                                                pgCom.Parameters.AddWithValue("cst_pis", c.imposto.PIS.PISAliq.CST);
                                            }
                                            if (c.imposto.PIS.PISOutr != null)
                                            {
                                                pgCom.Parameters.AddWithValue("cst_pis", c.imposto.PIS.PISOutr.CST);
                                            }

                                            pgCom.Parameters.AddWithValue("aliq_pis", 0);
                                        }
                                        else
                                        {
                                            if (!string.IsNullOrEmpty(imp.cst_pis)) pgCom.Parameters.AddWithValue("cst_pis", imp.cst_pis);
                                            else pgCom.Parameters.AddWithValue("cst_pis", DBNull.Value);

                                            pgCom.Parameters.AddWithValue("aliq_pis", imp.aliq_pis);
                                        }

                                        //COFINS
                                        if (imp?.utilizar != true)
                                        {
                                            if (c.imposto.COFINS.COFINSNT != null)
                                            {
                                                pgCom.Parameters.AddWithValue("cst_cofins", c.imposto.COFINS.COFINSNT.CST);
                                            }
                                            else if (c.imposto.COFINS.COFINSAliq != null)
                                            {
                                                pgCom.Parameters.AddWithValue("cst_cofins", c.imposto.COFINS.COFINSAliq.CST);
                                            }
                                            else if (c.imposto.COFINS.COFINSOutr != null)
                                            {
                                                pgCom.Parameters.AddWithValue("cst_cofins", c.imposto.COFINS.COFINSOutr.CST);
                                            }

                                            pgCom.Parameters.AddWithValue("aliq_cofins", 0);
                                        }
                                        else
                                        {
                                            if (!string.IsNullOrEmpty(imp.cst_cofins)) pgCom.Parameters.AddWithValue("cst_cofins", imp.cst_cofins);
                                            else pgCom.Parameters.AddWithValue("cst_cofins", DBNull.Value);
                                            pgCom.Parameters.AddWithValue("aliq_cofins", imp.aliq_cofins);
                                        }
                                        //IPI
                                        if (c.imposto.IPI != null)
                                        {
                                            if (imp?.utilizar == true)
                                            {
                                                if (!string.IsNullOrEmpty(imp.cst_ipi)) pgCom.Parameters.AddWithValue("cst_ipi", imp.cst_ipi);
                                                else pgCom.Parameters.AddWithValue("cst_ipi", DBNull.Value);

                                                if (!string.IsNullOrEmpty(imp.enq_ipi)) pgCom.Parameters.AddWithValue("enq_ipi", imp.enq_ipi);
                                                else pgCom.Parameters.AddWithValue("enq_ipi", DBNull.Value);
                                            }
                                            else if (c.imposto.IPI.IPINT != null)
                                            {
                                                pgCom.Parameters.AddWithValue("cst_ipi", c.imposto.IPI.IPINT.CST);
                                            }
                                            else if (c.imposto.IPI.IPITrib != null)
                                            {
                                                pgCom.Parameters.AddWithValue("cst_ipi", c.imposto.IPI.IPITrib.CST);
                                            }

                                            pgCom.Parameters.AddWithValue("enq_ipi", c.imposto.IPI.cEnq);
                                        }
                                        else
                                        {
                                            if (imp?.utilizar == true)
                                            {
                                                if (!string.IsNullOrEmpty(imp.cst_ipi)) pgCom.Parameters.AddWithValue("cst_ipi", imp.cst_ipi);
                                                else pgCom.Parameters.AddWithValue("cst_ipi", DBNull.Value);

                                                if (!string.IsNullOrEmpty(imp.enq_ipi)) pgCom.Parameters.AddWithValue("enq_ipi", imp.enq_ipi);
                                                else pgCom.Parameters.AddWithValue("enq_ipi", DBNull.Value);
                                            }
                                            else
                                            {
                                                pgCom.Parameters.AddWithValue("cst_ipi", DBNull.Value);
                                                pgCom.Parameters.AddWithValue("enq_ipi", DBNull.Value);
                                            }
                                        }

                                        //ICMS
                                        if (imp?.utilizar == true)
                                        {
                                            if (!string.IsNullOrEmpty(imp.cst_icms)) pgCom.Parameters.AddWithValue("cst_icms", imp.cst_icms);
                                            else pgCom.Parameters.AddWithValue("cst_icms", DBNull.Value);
                                        }
                                        else
                                        {
                                            if (c.imposto.ICMS.ICMS00 != null)
                                            {
                                                pgCom.Parameters.AddWithValue("cst_icms", c.imposto.ICMS.ICMS00.CST);
                                            }
                                            if (c.imposto.ICMS.ICMS10 != null)
                                            {
                                                pgCom.Parameters.AddWithValue("cst_icms", c.imposto.ICMS.ICMS10.CST);
                                            }
                                            else if (c.imposto.ICMS.ICMS20 != null)
                                            {
                                                pgCom.Parameters.AddWithValue("cst_icms", c.imposto.ICMS.ICMS20.CST);
                                            }
                                            else if (c.imposto.ICMS.ICMS30 != null)
                                            {
                                                pgCom.Parameters.AddWithValue("cst_icms", c.imposto.ICMS.ICMS30.CST);
                                            }
                                            else if (c.imposto.ICMS.ICMS40 != null)
                                            {
                                                pgCom.Parameters.AddWithValue("cst_icms", c.imposto.ICMS.ICMS40.CST);
                                            }
                                            else if (c.imposto.ICMS.ICMS51 != null)
                                            {
                                                pgCom.Parameters.AddWithValue("cst_icms", c.imposto.ICMS.ICMS51.CST);
                                            }
                                            else if (c.imposto.ICMS.ICMS60 != null)
                                            {
                                                pgCom.Parameters.AddWithValue("cst_icms", c.imposto.ICMS.ICMS60.CST);
                                            }
                                            else if (c.imposto.ICMS.ICMS70 != null)
                                            {
                                                pgCom.Parameters.AddWithValue("cst_icms", c.imposto.ICMS.ICMS70.CST);
                                            }
                                            else if (c.imposto.ICMS.ICMS90 != null)
                                            {
                                                pgCom.Parameters.AddWithValue("cst_icms", c.imposto.ICMS.ICMS90.CST);
                                            }
                                            else if (c.imposto.ICMS.ICMSSN101 != null)
                                            {
                                                pgCom.Parameters.AddWithValue("cst_icms", c.imposto.ICMS.ICMSSN101.CSOSN);
                                            }
                                            else if (c.imposto.ICMS.ICMSSN102 != null)
                                            {
                                                pgCom.Parameters.AddWithValue("cst_icms", c.imposto.ICMS.ICMSSN102.CSOSN);
                                            }
                                            else if (c.imposto.ICMS.ICMSSN201 != null)
                                            {
                                                pgCom.Parameters.AddWithValue("cst_icms", c.imposto.ICMS.ICMSSN201.CSOSN);
                                            }
                                            else if (c.imposto.ICMS.ICMSSN202 != null)
                                            {
                                                pgCom.Parameters.AddWithValue("cst_icms", c.imposto.ICMS.ICMSSN202.CSOSN);
                                            }
                                            else if (c.imposto.ICMS.ICMSSN500 != null)
                                            {
                                                pgCom.Parameters.AddWithValue("cst_icms", c.imposto.ICMS.ICMSSN500.CSOSN);
                                            }
                                            else if (c.imposto.ICMS.ICMSSN900 != null)
                                            {
                                                pgCom.Parameters.AddWithValue("cst_icms", c.imposto.ICMS.ICMSSN900.CSOSN);
                                            }
                                        }
                                        // ICMS rates and both CFOPs are taken only from the
                                        // profile, and a CFOP of 0 or less is stored as null.
                                        // Without the profile, all four are null.
                                        if (imp?.utilizar == true)
                                        {
                                            pgCom.Parameters.AddWithValue("aliq_icms", imp.aliq_icms);
                                            pgCom.Parameters.AddWithValue("aliq_icms_redu", imp.aliq_icms_redu);

                                            if (imp.cfop_saida > 0) pgCom.Parameters.AddWithValue("cfop_saida", imp.cfop_saida);
                                            else pgCom.Parameters.AddWithValue("cfop_saida", DBNull.Value);

                                            if (imp.cfop_entrada > 0) pgCom.Parameters.AddWithValue("cfop_entrada", imp.cfop_entrada);
                                            else pgCom.Parameters.AddWithValue("cfop_entrada", DBNull.Value);
                                        }
                                        else
                                        {
                                            pgCom.Parameters.AddWithValue("aliq_icms", DBNull.Value);
                                            pgCom.Parameters.AddWithValue("aliq_icms_redu", DBNull.Value);
                                            pgCom.Parameters.AddWithValue("cfop_saida", DBNull.Value);
                                            pgCom.Parameters.AddWithValue("cfop_entrada", DBNull.Value);
                                        }

                                        // Unit cost with taxes = (vProd + ST + IPI + vFrete +
                                        // vOutro + vSeg) / qCom. For example, 100 + 10 + 5 + 5 + 0
                                        // + 0 over qCom 4 gives 30. A qCom of 0 throws
                                        // DivideByZeroException, which the outer catch shows while
                                        // Continuar stays false.
                                        decimal ST = CalculaST(c.imposto.ICMS);
                                        decimal IPI = CalculaIPI(c.imposto.IPI);
                                        decimal custo_com_imp = (c.prod.vProd + ST + IPI + c.prod.vFrete + c.prod.vOutro + c.prod.vSeg) / c.prod.qCom;

                                        //Custo / Margem
                                        pgCom.Parameters.AddWithValue("custo_com_imp", custo_com_imp);
                                        //Ax Padrão
                                        pgCom.Parameters.AddWithValue("ax_padrao", 1);

                                        // permite_venda_pdv is true only when RamoAtividade is
                                        // exactly "C".
                                        if (SharedVariables.apps.RamoAtividade.Equals("C")) pgCom.Parameters.AddWithValue("permite_venda_pdv", true);
                                        else pgCom.Parameters.AddWithValue("permite_venda_pdv", false);

                                        // Only the execution itself sits in this inner try, so its
                                        // failures can clean up and stop the loop.
                                        try
                                        {
                                            pgCom.ExecuteNonQuery();
                                            Continuar = true;
                                        }
                                        catch (Exception ex)
                                        {
                                            Continuar = false;
                                            // A duplicate on cad_produto_pkey resets
                                            // produto_cad_id_prod_seq to the current maximum id,
                                            // so the next nextval returns max + 1. The method then
                                            // returns false at once, without the email. Any other
                                            // error deletes the provisional rows, shows the
                                            // exception and leaves the loop with Continuar false,
                                            // which leads to the error email.
                                            if (ex.ToString().Contains("cad_produto_pkey"))
                                            {
                                                await sql.ExcSql(SharedVariables.apps.StrConn, "select setval('produto_cad_id_prod_seq', (select max(id_prod) from produto_cad));");
                                                return false;
                                            }
                                            await sql.ExcSql(SharedVariables.apps.StrConn, "delete from produto_cad where codigo LIKE '%SUBSTITUA ESSE CODIGO%';");
                                            Console.WriteLine(ex.ToString());
                                            MessageBox.Show(ex.ToString());
                                            break;
                                        }
                                    }
                                }
                                catch (Exception exp)
                                {
                                    MessageBox.Show(exp.ToString());
                                }
                            }
                        }
                    }
                }
            }


            //Depois que eu cadastro os produtos preciso adicionar o fornecedor nesse produto com base no caminho inverso
            if (Continuar)
            {
                // Runs for each det with the selected supplier code, but both branches end with
                // break, so at most one form is opened.
                foreach (var c in response.NFe.infNFe.det.Where(x => x.prod.cProd.Equals(item.cProd)))
                {
                    //pegar o ID desse produto
                    id_prod = await s_AuxDiversos.MaxIdProd(SharedVariables.apps.StrConn);
                    SharedVariables.apps.id_produto = id_prod;

                    // The form is owned by this window's owner and opens in edit mode with group
                    // and type cleared, new code generation allowed and mode "AltoNFe".
                    cad_produto Cad_Produto = new cad_produto() { Owner = Owner };
                    Cad_Produto.ClickEditar();

                    Cad_Produto.cbxGrupoProd.SelectedIndex = -1;
                    Cad_Produto.cbxTipoProd.SelectedIndex = -1;
                    Cad_Produto.PermirtGerarNovoCodigo = true;

                    item.id_prod = id_prod;
                    Cad_Produto.TipoCadastro("AltoNFe");

                    // When the form is confirmed, the supplier code and unit are linked to the new
                    // product and the row is marked with check_code "T". BuscaMeuCodigo is then
                    // run again; its return value is ignored and the new data is read from
                    // s_Selects.myList.
                    if (Cad_Produto.ShowDialog() == true)
                    {
                        await inserts.InsertProdutoFornec(SharedVariables.apps.StrConn, id_prod, id_clifor, item.cProd, item.uCom);

                        item.img_check = "/Icons;component/Imagens_16x16/Checks/mark_vermelho.png";
                        item.check_code = "T";

                        //pega os dados do produto novo e atualiza a tela com os dados disponiveis novos
                        await s_Selects.BuscaMeuCodigo(SharedVariables.apps.StrConn, c.prod.cProd, id_clifor, 0);
                        foreach (var x in s_Selects.myList)
                        {
                            item.ax_padrao = x.ax_padrao;
                            item.referencia = x.codigo;
                            item.unid_uso = x.unid_uso;

                            // When the XML unit in upper case equals the product's unid_uso, the
                            // row also gets the second icon and check_unid "T"; otherwise
                            // check_unid is left as it was.
                            if (item.uCom.ToUpper().Equals(x.unid_uso)) { item.img_check = "/Icons;component/Imagens_16x16/Checks/mark_vd_vm.png"; item.check_code = "T"; item.check_unid = "T"; }

                            // Every entry in prod with the same supplier code receives the same
                            // id_prod, code, unit and marks. This lets repeated lines of one
                            // product in the note point to the new record, which
                            // InsertProdutoRastro later relies on.
                            foreach (var f in prod.Where(p => p.cProd.Equals(item.cProd)))
                            {
                                f.id_prod = x.id_prod;
                                f.ax_padrao = x.ax_padrao;
                                f.referencia = x.codigo;
                                f.unid_uso = x.unid_uso;
                                f.img_check = item.img_check;
                                f.check_code = item.check_code;
                                f.check_unid = item.check_unid;
                            }
                        }
                        // Items.Refresh redraws the grid so the changed DetProd values show, and
                        // break stops after this one product.
                        GridProduto.Items.Refresh();
                        break;
                    }
                    else
                    {
                        // When the form is cancelled, the product's photos, every provisional row
                        // and the row with this id are deleted, so no half-made product is left
                        // behind. The method still returns true after this.
                        await sql.ExcSql(SharedVariables.apps.StrConn, "delete from produto_foto where id_produto ='" + id_prod.ToString() + "'");
                        await sql.ExcSql(SharedVariables.apps.StrConn, "delete from produto_cad where codigo LIKE '%SUBSTITUA ESSE CODIGO%';");
                        await sql.ExcSql(SharedVariables.apps.StrConn, "delete from produto_cad where id_prod ='" + id_prod.ToString() + "'");
                        GridProduto.Items.Refresh();
                        break;
                    }
                }
            }
            else
            {
                // After an insert failure, an email with the imported file (fileName) attached is
                // sent from a background thread so the window does not wait for it. Any error
                // while sending is swallowed, and the method returns false.
                new System.Threading.Thread(delegate ()
                {
                    System.Threading.Thread.CurrentThread.IsBackground = true;
                    try
                    {
                        email.paramentrosMail("Sistema - Info XML", "erro@suporte.example", "", "ERRO CADASTRO DE PODUTO DO XML", "NÃO FOI POSSIVEL CRIAR UM NOVO PRODUTO APARTIR DO PRODUTO DA NOTA FISCAL");
                        email.AddAnexoPath(fileName);
                        email.EnviarEmail();
                    }
                    catch (Exception)
                    {
                        // ignored
                    }
                }).Start();
                return false;
            }

            return true;
        }

        /// <summary>
        /// For each det that has traceability data, inserts one produto_rastro row per grid entry
        /// with that item number, using id_cab_nfe and that entry's id_prod. Lot number, quantity
        /// and dates come from rastro. When med is present, it adds the ANVISA code and vPMC;
        /// otherwise the code is null and the value is 0. It always returns true.
        /// </summary>
        public async Task<bool> InsertProdutoRastro()
        {
            //FZ O PRODUTO AGORA TENHO QUE INSERIR OU ATUALIZAR OS DADOS DE RASTREAMENTO NO PRODUTO CASO HAJA ALGUMA INFORMAÇÃO TB
            //PRECISO INSERIR PRIMEIRO NA tabela produto_rastro
            bool TemProblema = false;
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
            {
                Conex1.Open();
                string INSERT = "insert into produto_rastro (id_nfe, id_prod, num_lote, qtd_lote, data_fabricacao, data_vencimento, cod_anvisa, vlr_pcm) "
                              + "values (@id_nfe, @id_prod, @num_lote, @qtd_lote, @data_fabricacao, @data_vencimento, @cod_anvisa, @vlr_pcm)";
                foreach (nfeProcNFeInfNFeDet c in response.NFe.infNFe.det)
                {
                    // Items without a rastro element get no row.
                    if (c.prod.rastro == null) continue;
                    // Matching is by num_item against nItem, so each grid entry for that line gets
                    // its own row with its id_prod, and an entry with id_prod still 0 is written
                    // with 0.
                    foreach (DetProd p in prod.Where(x => x.num_item == c.nItem))
                    {
                        using (NpgsqlCommand pgCom = new NpgsqlCommand(INSERT, Conex1))
                        {
                            pgCom.Parameters.AddWithValue("id_nfe", id_cab_nfe);
                            pgCom.Parameters.AddWithValue("id_prod", p.id_prod);
                            pgCom.Parameters.AddWithValue("num_lote", c.prod.rastro.nLote);
                            pgCom.Parameters.AddWithValue("qtd_lote", c.prod.rastro.qLote);
                            pgCom.Parameters.AddWithValue("data_fabricacao", c.prod.rastro.dFab);
                            pgCom.Parameters.AddWithValue("data_vencimento", c.prod.rastro.dVal);
                            if (c.prod.med == null)
                            {
                                pgCom.Parameters.AddWithValue("cod_anvisa", DBNull.Value);
                                pgCom.Parameters.AddWithValue("vlr_pcm", 0);
                            }
                            else
                            {
                                pgCom.Parameters.AddWithValue("cod_anvisa", c.prod.med.cProdANVISA);
                                pgCom.Parameters.AddWithValue("vlr_pcm", c.prod.med.vPMC);
                            }

                            // A failed row only sets TemProblema, and the loop goes on. Rows
                            // already inserted stay, since no transaction wraps the loop.
                            try
                            {
                                pgCom.ExecuteNonQuery();
                            }
                            catch (Exception)
                            {
                                TemProblema = true;
                            }
                        }
                    }
                }
            }

            // At most one email is sent for all failed rows, with the imported file attached. The
            // method's result stays true either way, so callers learn of failures only from that
            // email.
            if (TemProblema)
            {
                new System.Threading.Thread(delegate ()
                {
                    System.Threading.Thread.CurrentThread.IsBackground = true;
                    try
                    {
                        email.paramentrosMail("Sistema - Info XML", "erro@suporte.example", "", "ERRO AO SALVAR INFORMAÇOES RASTREAMENTO", "NÃO FOI POSSIVEL SALVAR AS INFORMAÇOES DE RASTREAMENTO");
                        email.AddAnexoPath(fileName);
                        email.EnviarEmail();
                    }
                    catch (Exception)
                    {
                        // ignored
                    }
                }).Start();
            }
            return true;
        }
    }
}
