/*
 * Saves an NF-e header from this window's fields and controls, either as JSON through a web
 * service or with a direct PostgreSQL insert, chosen by SharedVariables.apps.VersaoWeb. After a
 * header is saved, id_nfe holds its id, and for finalidade codes 1.1, 1.2 and 3 a single
 * zero-value receivable title is created and shown in GridTitulo. Opening the product detail
 * dialog first publishes id_nfe, the NF-e type and the CFOP through SharedVariables. When the
 * dialog is confirmed, the product grid is reloaded and the totals are recalculated and written to
 * the header row and to the selected grid item. Errors are shown in message boxes, and the header
 * save and the total update also send them by email through email.EnviaErro.
 */
using FastReport;
using FastReport.Export.PdfSimple;
using EvreVik.ViewModel;
using Microsoft.Win32;
using Npgsql;
using Selects;
using System;
using System.Collections.ObjectModel;
using System.Data.SqlClient;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using static System.Windows.Forms.DataFormats;
using HttpClient = System.Net.Http.HttpClient;

namespace EvreVik
{
    /// <summary>
    /// Lógica interna para cadNFe.xaml
    /// </summary>
    public partial class cadNFe : Window
    {
        /// <summary>
        /// Returns true when the header was stored. On the web path that means the service returned
        /// an id above zero; on the database path any exception yields false after the error is
        /// emailed and shown. The result of the title insert is not checked, so a title that fails
        /// to save still leaves this method returning true.
        /// </summary>
        private async Task<bool> Gravar()
        {
            // Takes the text before the first hyphen as the finalidade code, e.g. "1.1 - X" gives
            // "1.1"; text with no hyphen is used whole after trimming. The code feeds the fin_nfe
            // column and decides whether a title is created.
            string TipoFinalidade = cbxTipoFinalidade.Text.Split('-')[0].Trim();
            // The web path has no try/catch, so an exception from the service call reaches the
            // caller instead of becoming a false result.
            if( SharedVariables.apps.VersaoWeb)
            {
                EvreVik.classWebServiceRestFull.classWebAuxSelectNFe wAuxNFe = new classWebServiceRestFull.classWebAuxSelectNFe();
                string JSon = CriaStringJSonCab();
                // The service returns the header id; zero or a negative value counts as failure,
                // and no title is created.
                id_nfe = await wAuxNFe.InsertOrUpdateCabNFe("iCabNFe", JSon);
                if (id_nfe > 0)
                {
                    // Only these three finalidade codes get an automatic zero-value title. It must
                    // run after id_nfe is set, because the title number and its link to the header
                    // are built from that id.
                    if (TipoFinalidade.Equals("1.1") || TipoFinalidade.Equals("1.2") || TipoFinalidade.Equals("3"))
                    {
                        await InsertTituloSemPagamento();
                    }

                    return true;
                }
                else
                    return false;
            }
            else
            {
                // Opening the connection and building every parameter both sit inside this try, so
                // a bad conversion, such as a non-numeric CFOP, lands in the catch below and
                // returns false.
                try
                {
                    using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
                    {
                        Conex1.Open();

                        // Each @name in the values list needs a matching AddWithValue below.
                        // Npgsql binds these parameters by name, so the order of the AddWithValue
                        // calls does not have to follow the column list.
                        string INSERT = "insert into nfe_cabecalho (cuf, cnf, tpamb, tipo_nf, modelo, cfop_nf, desc_cfop,nat_operacao,indpag,fin_nfe, ref_nfe, ind_final,ind_pres, id_dest, data_emissao, data_saida,emi_cnpj, emi_xnome,emi_xfantasia, emi_logradouro, emi_num, emi_complemento, emi_bairro, emi_ibge,emi_cidade,emi_uf,emi_cep, emi_idpais, emi_xpais, emi_fone, emi_email, emi_ie,emi_im, emi_crt, emi_cnae, id_destinatario,dest_razao_social,dest_nome_fantasia,dest_cnpj_cpf,dest_ie, dest_im, dest_logradouro, dest_numero, dest_complemento,dest_bairro, dest_cep,dest_uf, dest_ibge,dest_cidade, dest_cpais,dest_xpais,dest_fone,dest_email, ind_ie_dest, tot_vbc,tot_vicms, tot_vicms_deson, tot_vbcst, tot_vst,tot_vprod,tot_vfrete,tot_vseg,tot_vdesc,tot_vii, tot_vipi,tot_vcofins, tot_voutros, tot_vnf, tot_vtot_trib, transp_id, transp_modfrete, transp_cnpj, transp_xname,transp_ie,transp_ender,transp_xmun,transp_uf,transp_placa, transp_placa_uf, transp_rntc, transp_qvol, transp_especie, transp_pesol, transp_pesob,cobr_nfat,cobr_vorig, cobr_vdesc, cobr_vliq, infcpl, tipo_cadastro, infadfisco, id_usuario, id_representante, comissao, tot_vfcp_ufdest, tot_vicms_ufdest, tot_vicms_ufremet ) values ( @cuf, @cnf, @tpamb, @tipo_nf, @modelo, @cfop_nf, @desc_cfop, @nat_operacao,@indpag, @fin_nfe, @ref_nfe, @ind_final, @ind_pres, @id_dest, @data_emissao, @data_saida, @emi_cnpj, @emi_xnome, @emi_xfantasia, @emi_logradouro, @emi_num, @emi_complemento, @emi_bairro, @emi_ibge, @emi_cidade, @emi_uf, @emi_cep, @emi_idpais, @emi_xpais, @emi_fone, @emi_email, @emi_ie,@emi_im, @emi_crt,@emi_cnae, @id_destinatario, @dest_razao_social, @dest_nome_fantasia, @dest_cnpj_cpf, @dest_ie, @dest_im, @dest_logradouro, @dest_numero, @dest_complemento, @dest_bairro, @dest_cep, @dest_uf, @dest_ibge, @dest_cidade, @dest_cpais, @dest_xpais, @dest_fone, @dest_email, @ind_ie_dest, @tot_vbc, @tot_vicms, @tot_vicms_deson, @tot_vbcst, @tot_vst, @tot_vprod, @tot_vfrete, @tot_vseg, @tot_vdesc, @tot_vii, @tot_vipi, @tot_vcofins, @tot_voutros, @tot_vnf, @tot_vtot_trib, @transp_id, @transp_modfrete, @transp_cnpj, @transp_xname, @transp_ie, @transp_ender, @transp_xmun, @transp_uf, @transp_placa, @transp_placa_uf, @transp_rntc, @transp_qvol, @transp_especie, @transp_pesol, @transp_pesob, @cobr_nfat, @cobr_vorig, @cobr_vdesc, @cobr_vliq, @infcpl, @tipo_cadastro, @infadfisco, @id_usuario, @id_representante, @comissao, @tot_vfcp_ufdest, @tot_vicms_ufdest, @tot_vicms_ufremet)";

                        using (NpgsqlCommand pgCom = new NpgsqlCommand(INSERT, Conex1))
                        {
                            pgCom.Parameters.AddWithValue("cuf", cuf);
                            pgCom.Parameters.AddWithValue("cnf", cNF());
                            pgCom.Parameters.AddWithValue("tpamb", tpamb);
                            // With nothing selected the type defaults to 1. Otherwise the first
                            // character of the combo text is parsed, e.g. text starting with "0"
                            // stores 0, and a non-digit first character throws.
                            if (cbxTipoNf.SelectedIndex == -1)
                                pgCom.Parameters.AddWithValue("tipo_nf", 1);
                            else
                                pgCom.Parameters.AddWithValue("tipo_nf", Convert.ToInt16(cbxTipoNf.Text.Substring(0, 1)));
                            pgCom.Parameters.AddWithValue("modelo", modelo);
                            pgCom.Parameters.AddWithValue("indpag", System.DBNull.Value);
                            pgCom.Parameters.AddWithValue("fin_nfe", TipoFinalidade);
                            // An empty key box stores NULL; otherwise every space is removed, so a
                            // key typed in groups is stored as one unbroken string.
                            if (edtPesqChave.Text.Trim().Equals(""))
                                pgCom.Parameters.AddWithValue("ref_nfe", System.DBNull.Value);
                            else
                                pgCom.Parameters.AddWithValue("ref_nfe", edtPesqChave.Text.Replace(" ", "").Trim());
                            // The selected index itself is stored, so no selection writes -1.
                            pgCom.Parameters.AddWithValue("ind_final", cbxIndFinal.SelectedIndex);

                            // Uses the same first-character parse as tipo_nf, but no selection
                            // stores NULL instead of a default.
                            if (cbxIndPresenca.SelectedIndex == -1)
                                pgCom.Parameters.AddWithValue("ind_pres", System.DBNull.Value);
                            else
                                pgCom.Parameters.AddWithValue("ind_pres", Convert.ToInt16(cbxIndPresenca.Text.Substring(0, 1)));


                            pgCom.Parameters.AddWithValue("id_dest", id_dest);

                            // Convert.ToInt32 throws on non-numeric CFOP text, and the outer catch
                            // turns that into a false result.
                            if (edtCFOPCod.Text.Trim().Equals(""))
                                pgCom.Parameters.AddWithValue("cfop_nf", System.DBNull.Value);
                            else
                                pgCom.Parameters.AddWithValue("cfop_nf", Convert.ToInt32(edtCFOPCod.Text.Trim()));
                            pgCom.Parameters.AddWithValue("desc_cfop", txtcfop.Text.Trim());
                            pgCom.Parameters.AddWithValue("nat_operacao", edtNatOper.Text.Trim());
                            pgCom.Parameters.AddWithValue("data_emissao", data_emissao);
                            pgCom.Parameters.AddWithValue("data_saida", data_saida);
                            pgCom.Parameters.AddWithValue("emi_cnpj", emi_cnpj);
                            pgCom.Parameters.AddWithValue("emi_xnome", emi_xnome.Trim());
                            pgCom.Parameters.AddWithValue("emi_xfantasia", emi_xfantasia.Trim());
                            pgCom.Parameters.AddWithValue("emi_logradouro", emi_logradouro.Trim());
                            // An empty or whitespace-only street number is replaced by "SN", and
                            // the field itself is overwritten, so later reads of emi_num also see
                            // "SN".
                            if (string.IsNullOrEmpty(emi_num.Trim())) emi_num = "SN";
                            pgCom.Parameters.AddWithValue("emi_num", emi_num.Trim());
                            pgCom.Parameters.AddWithValue("emi_complemento", emi_complemento.Trim());
                            pgCom.Parameters.AddWithValue("emi_bairro", emi_bairro.Trim());
                            pgCom.Parameters.AddWithValue("emi_ibge", emi_ibge);
                            pgCom.Parameters.AddWithValue("emi_cidade", emi_cidade.Trim());
                            pgCom.Parameters.AddWithValue("emi_uf", emi_uf);
                            pgCom.Parameters.AddWithValue("emi_cep", emi_cep);
                            pgCom.Parameters.AddWithValue("emi_idpais", emi_idpais);
                            pgCom.Parameters.AddWithValue("emi_xpais", emi_xpais);
                            pgCom.Parameters.AddWithValue("emi_fone", emi_fone.Trim());
                            // The literal text "null" is treated like an empty value and stored as
                            // database NULL; emi_im follows the same rule.
                            if (emi_email.Equals("") || emi_email.Equals("null"))
                                pgCom.Parameters.AddWithValue("emi_email", System.DBNull.Value);
                            else
                                pgCom.Parameters.AddWithValue("emi_email", emi_email);
                            pgCom.Parameters.AddWithValue("emi_ie", emi_ie);
                            pgCom.Parameters.AddWithValue("emi_crt", emi_crt);
                            if (emi_im.Equals("") || emi_im.Equals("null"))
                                pgCom.Parameters.AddWithValue("emi_im", System.DBNull.Value);
                            else
                                pgCom.Parameters.AddWithValue("emi_im", emi_im);
                            pgCom.Parameters.AddWithValue("emi_cnae", emi_cnae);
                            pgCom.Parameters.AddWithValue("id_destinatario", id_destinatario);
                            pgCom.Parameters.AddWithValue("dest_razao_social", dest_razao_social.Trim());
                            pgCom.Parameters.AddWithValue("dest_nome_fantasia", dest_nome_fantasia.Trim());
                            pgCom.Parameters.AddWithValue("dest_cnpj_cpf", edtCPFCNPJ.Text.Trim());
                            pgCom.Parameters.AddWithValue("dest_ie", dest_ie);
                            // Unlike the emitter fields, only the empty string becomes NULL here,
                            // not the text "null".
                            if (dest_im.Equals(""))
                                pgCom.Parameters.AddWithValue("dest_im", System.DBNull.Value);
                            else
                                pgCom.Parameters.AddWithValue("dest_im", dest_im);
                            pgCom.Parameters.AddWithValue("dest_logradouro", dest_logradouro.Trim());
                            pgCom.Parameters.AddWithValue("dest_numero", dest_numero.Trim());
                            pgCom.Parameters.AddWithValue("dest_complemento", dest_complemento.Trim());
                            pgCom.Parameters.AddWithValue("dest_bairro", dest_bairro.Trim());
                            pgCom.Parameters.AddWithValue("dest_cep", dest_cep);
                            pgCom.Parameters.AddWithValue("dest_uf", dest_uf);
                            pgCom.Parameters.AddWithValue("dest_ibge", dest_ibge);
                            pgCom.Parameters.AddWithValue("dest_cidade", dest_cidade.Trim());
                            pgCom.Parameters.AddWithValue("dest_cpais", dest_cpais);
                            pgCom.Parameters.AddWithValue("dest_xpais", dest_xpais);
                            pgCom.Parameters.AddWithValue("dest_fone", edtDestFone.Text.Trim());
                            // Apostrophes are stripped from the e-mail before it is stored.
                            pgCom.Parameters.AddWithValue("dest_email", edtEmailDest.Text.Replace("'", "").Trim());
                            // -1 marks an unset indicator and is stored as NULL.
                            if (ind_ie_dest == -1)
                                pgCom.Parameters.AddWithValue("ind_ie_dest", System.DBNull.Value);
                            else
                                pgCom.Parameters.AddWithValue("ind_ie_dest", ind_ie_dest);
                            // Monetary totals come from the on-screen text or from the numeric
                            // editors' Value, and are converted by Aux.ConverterParaDecimal.
                            pgCom.Parameters.AddWithValue("tot_vbc", Aux.ConverterParaDecimal(edtBCICMS.Text));
                            pgCom.Parameters.AddWithValue("tot_vicms", Aux.ConverterParaDecimal(edtValICMS.Text));
                            pgCom.Parameters.AddWithValue("tot_vicms_deson", Aux.ConverterParaDecimal(edtValorICMSDeson.Value.ToString()));
                            pgCom.Parameters.AddWithValue("tot_vbcst", Aux.ConverterParaDecimal(edtICMS_ST.Text));
                            pgCom.Parameters.AddWithValue("tot_vst", Aux.ConverterParaDecimal(edtValICMS_ST.Text));
                            pgCom.Parameters.AddWithValue("tot_vprod", Aux.ConverterParaDecimal(edtValTotProd.Text));
                            pgCom.Parameters.AddWithValue("tot_vfrete", Aux.ConverterParaDecimal(edtFrete.Value.ToString()));
                            pgCom.Parameters.AddWithValue("tot_vseg", Aux.ConverterParaDecimal(edtSeguro.Value.ToString()));
                            pgCom.Parameters.AddWithValue("tot_vdesc", Aux.ConverterParaDecimal(edtTDesconto.Value.ToString()));
                            pgCom.Parameters.AddWithValue("tot_vii", Aux.ConverterParaDecimal(edtValTotII.Text));
                            pgCom.Parameters.AddWithValue("tot_vipi", Aux.ConverterParaDecimal(edtValIPI.Text));
                            pgCom.Parameters.AddWithValue("tot_vcofins", Aux.ConverterParaDecimal(edtValTotCOFINS.Text));
                            pgCom.Parameters.AddWithValue("tot_voutros", Aux.ConverterParaDecimal(edtOutrasDesp.Value.ToString()));
                            pgCom.Parameters.AddWithValue("tot_vicms_deson", Aux.ConverterParaDecimal(edtValorICMSDeson.Value.ToString()));
                            pgCom.Parameters.AddWithValue("tot_vnf", Aux.ConverterParaDecimal(edtValTotNota.Text));
                            pgCom.Parameters.AddWithValue("tot_vtot_trib", Aux.ConverterParaDecimal(edtValTotTributos.Text));
                            // 0 means no default carrier and is stored as NULL.
                            if (id_Trans_Padrao != 0)
                                pgCom.Parameters.AddWithValue("transp_id", id_Trans_Padrao);
                            else
                                pgCom.Parameters.AddWithValue("transp_id", System.DBNull.Value);
                            // Both a selection and non-empty text are needed before the first
                            // character is parsed as the freight mode; otherwise NULL is stored.
                            if (cbxTipFrete.SelectedIndex > -1 && !cbxTipFrete.Text.Equals(""))
                                pgCom.Parameters.AddWithValue("transp_modfrete", Convert.ToInt16(cbxTipFrete.Text.Substring(0, 1)));
                            else
                                pgCom.Parameters.AddWithValue("transp_modfrete", System.DBNull.Value);
                            // Carrier values held in form fields are checked with IsNullOrEmpty,
                            // and values read from text boxes are checked after trimming; both map
                            // an absent value to NULL.
                            if (string.IsNullOrEmpty(transp_cnpj))
                                pgCom.Parameters.AddWithValue("transp_cnpj", System.DBNull.Value);
                            else
                                pgCom.Parameters.AddWithValue("transp_cnpj", transp_cnpj.Trim());
                            if (string.IsNullOrEmpty(transp_xname))
                                pgCom.Parameters.AddWithValue("transp_xname", System.DBNull.Value);
                            else
                                pgCom.Parameters.AddWithValue("transp_xname", transp_xname);
                            if (edtTransIE.Text.Trim().Equals(""))
                                pgCom.Parameters.AddWithValue("transp_ie", System.DBNull.Value);
                            else
                                pgCom.Parameters.AddWithValue("transp_ie", edtTransIE.Text.Trim());
                            if (edtxEnder.Text.Trim().Equals(""))
                                pgCom.Parameters.AddWithValue("transp_ender", System.DBNull.Value);
                            else
                                pgCom.Parameters.AddWithValue("transp_ender", transp_ender.Trim());
                            if (string.IsNullOrEmpty(transp_xmun))
                                pgCom.Parameters.AddWithValue("transp_xmun", System.DBNull.Value);
                            else
                                pgCom.Parameters.AddWithValue("transp_xmun", transp_xmun);
                            if (string.IsNullOrEmpty(transp_uf))
                                pgCom.Parameters.AddWithValue("transp_uf", System.DBNull.Value);
                            else
                                pgCom.Parameters.AddWithValue("transp_uf", transp_uf);
                            if (string.IsNullOrEmpty(transp_placa))
                                pgCom.Parameters.AddWithValue("transp_placa", System.DBNull.Value);
                            else
                                pgCom.Parameters.AddWithValue("transp_placa", transp_placa);
                            if (string.IsNullOrEmpty(transp_placa_uf))
                                pgCom.Parameters.AddWithValue("transp_placa_uf", System.DBNull.Value);
                            else
                                pgCom.Parameters.AddWithValue("transp_placa_uf", transp_placa_uf);
                            if (edtRNTRC.Text.Trim().Equals(""))
                                pgCom.Parameters.AddWithValue("transp_rntc", System.DBNull.Value);
                            else
                                pgCom.Parameters.AddWithValue("transp_rntc", edtRNTRC.Text.Trim());
                            // The volume count goes through Aux.StringToInt, while the weights
                            // below use the decimal converter.
                            pgCom.Parameters.AddWithValue("transp_qvol", Aux.StringToInt(edtQtdVolume.Text));
                            if (cbxEmbalagem.SelectedIndex == -1)
                                pgCom.Parameters.AddWithValue("transp_especie", System.DBNull.Value);
                            else
                                pgCom.Parameters.AddWithValue("transp_especie", transp_especie);
                            pgCom.Parameters.AddWithValue("transp_pesol", Aux.ConverterParaDecimal(edtPesoLiquido.Text));
                            pgCom.Parameters.AddWithValue("transp_pesob", Aux.ConverterParaDecimal(edtPesoBruto.Text));
                            // The billing invoice number is always written as 0 on this path.
                            pgCom.Parameters.AddWithValue("cobr_nfat", 0);
                            pgCom.Parameters.AddWithValue("cobr_vorig", Aux.ConverterParaDecimal(edtValorOrignal.Text));
                            pgCom.Parameters.AddWithValue("cobr_vdesc", Aux.ConverterParaDecimal(edtDescTitulo.Text));
                            pgCom.Parameters.AddWithValue("cobr_vliq", Aux.ConverterParaDecimal(edtValLiq.Text));
                            // The emptiness check runs on the untrimmed text, so whitespace-only
                            // input is stored as an empty string rather than NULL. Apostrophes
                            // become spaces.
                            if (!edtInfoComple.Text.Equals(""))
                                pgCom.Parameters.AddWithValue("infcpl", edtInfoComple.Text.Replace("'", " ").Trim());
                            else
                                pgCom.Parameters.AddWithValue("infcpl", System.DBNull.Value);
                            pgCom.Parameters.AddWithValue("tipo_cadastro", tipo_cadastro);
                            // Apostrophes become spaces, and line breaks are removed after
                            // trimming, so a multi-line entry is stored as a single line.
                            if (edtInfoFisco.Text.Trim().Equals(""))
                                pgCom.Parameters.AddWithValue("infadfisco", System.DBNull.Value);
                            else
                                pgCom.Parameters.AddWithValue("infadfisco", edtInfoFisco.Text.Replace("'", " ").Trim().Replace(Environment.NewLine, ""));
                            pgCom.Parameters.AddWithValue("id_usuario", SharedVariables.apps.id_user);
                            // 0 means no representative and is stored as NULL.
                            if (id_representante == 0)
                                pgCom.Parameters.AddWithValue("id_representante", System.DBNull.Value);
                            else
                                pgCom.Parameters.AddWithValue("id_representante", id_representante);
                            // An empty commission box is set to "0" on screen before conversion,
                            // so the form shows 0 after saving.
                            if (edtComissao.Text.Trim().Equals(""))
                                edtComissao.Text = "0";
                            pgCom.Parameters.AddWithValue("comissao", Aux.ConverterParaDecimal(edtComissao.Text));
                            pgCom.Parameters.AddWithValue("tot_vfcp_ufdest", Aux.ConverterParaDecimal(edtvFCPUFDest.Text));
                            pgCom.Parameters.AddWithValue("tot_vicms_ufdest", Aux.ConverterParaDecimal(edtICMS_UF_Dest.Text));
                            pgCom.Parameters.AddWithValue("tot_vicms_ufremet", Aux.ConverterParaDecimal(edtICMS_UF_Remet.Text));
                            try
                            {
                                pgCom.ExecuteNonQuery();

                                // The new header id is taken as the highest id that
                                // s_NfeCab.SelectMaxID finds after the insert.
                                // InsertTituloSemPagamento depends on id_nfe holding this row's
                                // id.
                                id_nfe = await s_NfeCab.SelectMaxID(SharedVariables.apps.StrConn);

                                if (TipoFinalidade.Equals("1.1") || TipoFinalidade.Equals("1.2") || TipoFinalidade.Equals("3"))
                                {
                                    await InsertTituloSemPagamento();
                                }
                            }
                            catch (Exception ex)
                            {
                                // Errors from the insert, the id lookup or the title creation are
                                // emailed and shown, and the method reports failure.
                                email.EnviaErro("NFE - Gravar()", ex.ToString());
                                MessageBox.Show(ex.ToString());
                                return false;
                            }
                        }

                        return true;
                    }
                }
                catch (Exception ex)
                {
                    email.EnviaErro("NFE - Gravar()", ex.ToString());
                    MessageBox.Show(ex.ToString());
                    return false;
                }
            }
        }

        /// <summary>
        /// Creates one placeholder receivable title for the current id_nfe, through the web service
        /// or a direct insert, and on success loads it into GridTitulo. Returns whether the title
        /// was stored. A database error is only shown in a message box; it is neither rethrown nor
        /// emailed.
        /// </summary>
        private async Task<bool> InsertTituloSemPagamento()
        {
            bool Atualiza = false;
            // The title number is the header id with the suffix "-01", e.g. id_nfe 57 gives
            // "57-01".
            var ndup = id_nfe + "-01";

            if( SharedVariables.apps.VersaoWeb)
            {
                string StrJSon = CriaStringJSonSemPagamento();
                // wNFe reports success as a bool; false leaves the grid untouched.
                Atualiza = await wNFe.InsertTituloSemPagamento(StrJSon);
            }
            else
            {
                // Uses the shared connection string from SharedVariables, while Gravar and
                // RecalculaTotais use StrConn.
                using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
                {
                    Conex1.Open();

                    // The posting date is today's short date in the current culture with slashes
                    // turned into dots. That date and id_nfe, stored as num_nfe, are written into
                    // the SQL text rather than bound as parameters. The series is the literal '0'.
                    string INSERT = "insert into nfe_duplicata (id_nf, ndup, data_lancamento, dvenc, id_conta_contabil, vdup, num_nfe, num_serie_nf, obs, tipo_titulo, metodpag, cod_banco, id_carteira, id_prazo, metodpag_nfe ) values (@id_nf, @ndup, '" + DateTime.Now.ToShortDateString().Replace("/", ".") + "', @dvenc, @id_conta_contabil, @vdup," + id_nfe.ToString() + ",'0', @obs, @tipo_titulo, @metodpag, @cod_banco, @id_carteira, @id_prazo, @metodpag_nfe )";
                    using (NpgsqlCommand pgCom = new NpgsqlCommand(INSERT, Conex1))
                    {
                        pgCom.Parameters.Clear();
                        pgCom.Parameters.AddWithValue("id_nf", id_nfe);
                        pgCom.Parameters.AddWithValue("ndup", ndup);
                        // The due date is the emission date, and the amount is zero.
                        pgCom.Parameters.AddWithValue("dvenc", data_emissao);
                        // The account, title type and payment method are fixed values; the
                        // remaining optional columns are NULL.
                        pgCom.Parameters.AddWithValue("id_conta_contabil", 172);
                        pgCom.Parameters.AddWithValue("vdup", 0);
                        pgCom.Parameters.AddWithValue("obs", DBNull.Value);
                        pgCom.Parameters.AddWithValue("tipo_titulo", "REC");
                        pgCom.Parameters.AddWithValue("metodpag", DBNull.Value);
                        pgCom.Parameters.AddWithValue("cod_banco", DBNull.Value);
                        pgCom.Parameters.AddWithValue("id_carteira", DBNull.Value);
                        pgCom.Parameters.AddWithValue("id_prazo", DBNull.Value);
                        pgCom.Parameters.AddWithValue("metodpag_nfe", "90");
                        pgCom.Parameters.AddWithValue("indpag", -1);

                        try
                        {
                            pgCom.ExecuteNonQuery();
                            // Atualiza becomes true only after the insert succeeds; on error the
                            // message box is the only report, and the method returns false.
                            Atualiza = true;
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.ToString());
                        }
                    }
                }
            }
            // After a successful insert on either path, the new title's id is read as the highest
            // duplicate id in the database. The grid's list is then replaced by a new collection
            // that holds only this title, so any titles shown before are no longer listed.
            if(Atualiza)
            {
                int id_dup = await s_Duplicata.SelectMaxId(SharedVariables.apps.StrConn);

                s_Duplicata.ListDuplicataNFe = new ObservableCollection<ClassDuplicataNFe>();
                // The in-memory item is built from the same values that were stored rather than
                // read back; only id_dup comes from the database.
                s_Duplicata.ListDuplicataNFe.Add(new ClassDuplicataNFe(id_dup, id_destinatario, id_nfe, 0, 0, ndup, data_emissao, data_emissao, 0, 0, "", 0, 0, "90", false, ""));
                GridTitulo.ItemsSource = s_Duplicata.ListDuplicataNFe;
                GridTitulo.Items.Refresh();
            }
            return Atualiza;
        }

        /// <summary>
        /// Builds the web-service payload for the placeholder title as a JSON array with one
        /// object. Every value, including the numbers and the word null, is written as a quoted
        /// string, so the receiving side has to convert them.
        /// </summary>
        private string CriaStringJSonSemPagamento()
        {
            var ndup = id_nfe + "-01";
            try
            {
                return "[{\"id_nf\":\"" + id_nfe.ToString() + "\",\"ndup\":\"" + ndup + "\",\"dvenc\":\"" + data_emissao.ToString() +
                    "\",\"id_conta_contabil\":\"" + 172.ToString() + "\",\"vdup\":\"" + 0.ToString() + "\",\"dvenc\":\"" + DateTime.Now.ToShortDateString().Replace("/", ".") + "" +
                    "\",\"obs\":\"" + "null" + "" +
                    "\",\"tipo_titulo\":\"" + "REC" + "" +
                    "\",\"metodpag\":\"" + "null" + "" +
                    "\",\"cod_banco\":\"" + "null" + "" +
                    "\",\"id_carteira\":\"" + "null" + "" +
                    "\",\"id_prazo\":\"" + "null" + "" +
                    "\",\"metodpag_nfe\":\"" + "90" + "" +
                    "\",\"indpag\":\"" + (-1).ToString() + "" +
                    "\"}]";
            }
            catch (Exception ex)
            {
                // If building the text throws, the error is shown and an empty string is returned,
                // and that empty string becomes the payload of the web call.
                MessageBox.Show(ex.ToString());
            }
            return "";
        }

        /// <summary>
        /// Opens the product detail dialog for the selected header and returns false when no header
        /// is selected. Headers with status "T" or "C" open read-only without edit mode. Any other
        /// status needs Habilit set; otherwise a message is shown and false is returned.
        /// </summary>
        private async Task<bool> AbreDetalheProduto()
        {
            classNFeCabecalho cab = GridNFe.SelectedItem as classNFeCabecalho;
            if (cab == null)
                return false;

            // The empty branch means these statuses skip the edit-mode check.
            if(cab.status.Equals("T") || cab.status.Equals("C"))
            {

            }
            else
            {
                if (!Habilit)
                {
                    System.Windows.MessageBox.Show("Para abrir o detalhe deste item você precisa antes clicar no botão editar.", "SSL - Info", (System.Windows.MessageBoxButton)MessageBoxButton.OK, (System.Windows.MessageBoxImage)MessageBoxImage.Asterisk);
                    return false;
                }
            }

            // Keeps the selected product's id so the same row can be reselected after the grid
            // reloads; with no selection, id_produto keeps its previous value.
            classNFeProduto produt = GridProduto.SelectedItem as classNFeProduto;
            if (produt != null)
            {
                id_produto = produt.id;
            }

            // These shared values are set before the dialog is constructed, so they are already in
            // place when it opens.
            SharedVariables.apps.id_nfe = id_nfe;

            // Parses the first character of the NF-e type text; an empty combo text makes
            // Substring throw.
            SharedVariables.apps.TipoNFe = Convert.ToInt16(cbxTipoNf.Text.Substring(0, 1));

            SharedVariables.apps.CFOPCod = edtCFOPCod.Text.Trim();

            // The dialog is owned by this window's owner, not by this window.
            NFeProdutoDetalhe DetalheProduto = new NFeProdutoDetalhe(cab) { Owner = this.Owner};
            // Read-only statuses hide the OK button, so the dialog can only be viewed.
            if(cab.status.Equals("T") || cab.status.Equals("C"))
            {
                DetalheProduto.btnOK.Visibility = Visibility.Collapsed;
            }
            string Finalidade = cbxTipoFinalidade.Text.Split('-')[0].Trim();
            DetalheProduto.tipoNotaFiscal(Finalidade, "");

                // Only a true dialog result triggers the reload and recalculation. Cancelling
                // returns true with nothing refreshed.
                if (DetalheProduto.ShowDialog() == true)
            {


                    // Reloads every product of this header, queried by id_nfe.
                    GridProduto.ItemsSource = await s_NfeProduto.ListaNFeProduto(StrConn, id_nfe.ToString(), "ID_NFE", 0, "", "");

                    // Looks for the remembered product by id to reselect it and scroll to it; if
                    // that product is gone, no row is selected.
                    foreach (ViewModel.classNFeProduto drv in GridProduto.ItemsSource)
                    {
                        if (drv.id == id_produto)
                        {
                            GridProduto.SelectedItem = drv;
                            GridProduto.ScrollIntoView(drv);
                            GridProduto.Focus();
                            break;
                        }
                    }

                    if (GridNFe.SelectedItem == null)
                    {
                        if (s_clifor.ListClifor.Count > 0)
                        {
                            GridNFe.SelectedIndex = 0;
                        }
                    }

                    // For finalidade text starting with "1.6" and no referenced key entered,
                    // BuscaNotaReferenciada is called with an empty key. Substring(0, 3) needs at
                    // least three characters of text.
                    if (cbxTipoFinalidade.Text.Substring(0, 3).Equals("1.6") && edtPesqChave.Text.Equals(""))
                    {
                        await BuscaNotaReferenciada("");
                    }

                    // The dialog's outcome is replaced by the result of RecalculaTotais.
                    return await RecalculaTotais();
                }
            return true;
        }

        /// <summary>
        /// Recomputes totals on screen with rTotais and CalcTotalDuplicata. It then writes the note
        /// total and the billing original and net values to the header, through the web service or
        /// an UPDATE, and copies them into the selected header item. Returns false only on a
        /// database error; when the web update returns false the method still returns true, but the
        /// grid item is left unchanged.
        /// </summary>
        private async Task<bool> RecalculaTotais()
        {
            bool Atualizar = false;
            // Awaited before the text boxes are read below.
            await rTotais();

            CalcTotalDuplicata();

            
            if(SharedVariables.apps.VersaoWeb)
            {
                Atualizar = await wNFe.UpdateTotaisNFe(Aux.ReplaceVirgula(edtValTotNota.Text), Aux.ReplaceVirgula(edtValorOrignal.Text), Aux.ReplaceVirgula(edtValLiq.Text), id_nfe.ToString());
            }
            else
            {
                using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
                {
                    Conex1.Open();

                    // The values are sent as text from Aux.ReplaceVirgula and cast to numeric in
                    // SQL, so the text must be in a form PostgreSQL's numeric cast accepts;
                    // otherwise ExecuteNonQuery throws and the catch returns false.
                    string UPDATE = "update nfe_cabecalho set tot_vnf = CAST(@tot_vnf AS numeric), cobr_vorig = CAST(@cobr_vorig AS numeric), cobr_vliq = CAST(@cobr_vliq AS numeric) where id = @id";
                    using (NpgsqlCommand pgCom = new NpgsqlCommand(UPDATE, Conex1))
                    {
                        pgCom.Parameters.AddWithValue("tot_vnf", Aux.ReplaceVirgula(edtValTotNota.Text));
                        pgCom.Parameters.AddWithValue("cobr_vorig", Aux.ReplaceVirgula(edtValorOrignal.Text.Trim()));
                        pgCom.Parameters.AddWithValue("cobr_vliq", Aux.ReplaceVirgula(edtValLiq.Text).Trim());
                        pgCom.Parameters.AddWithValue("id", id_nfe);
                        try
                        {
                            pgCom.ExecuteNonQuery();
                            Atualizar = true;
                        }
                        catch (Exception ex)
                        {
                            // The error is written to the console, sent by email and shown in a
                            // message box.
                            Console.WriteLine(ex.ToString());
                            email.EnviaErro("NFE - RecalculaTotais()", ex.ToString());
                            MessageBox.Show(ex.ToString());
                            return false;
                        }
                    }
                }
            }
            // A header must be selected in GridNFe, because cab is used without a null check. The
            // item gets the same on-screen values that were saved, so the grid matches the
            // database without a reload.
            if (Atualizar)
            {
                classNFeCabecalho cab = GridNFe.SelectedItem as classNFeCabecalho;
                cab.tot_vnf = Aux.ConverterParaDecimal(edtValTotNota.Text);
                cab.cobr_vorig = Aux.ConverterParaDecimal(edtValorOrignal.Text);
                cab.cobr_vliq = Aux.ConverterParaDecimal(edtValLiq.Text);
            }
            return true;
        }
    }
}
