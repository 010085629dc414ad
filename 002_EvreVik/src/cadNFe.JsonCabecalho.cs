/*
 * Saves edits to an NFe header, either by sending a JSON payload to a web service or by running
 * one PostgreSQL UPDATE against nfe_cabecalho. The path depends on SharedVariables.apps.VersaoWeb.
 * Both paths first call PreparaVariaveis, which fills the form-level fields (cuf, emi_*, dest_*,
 * transp_* and others). Those fields are then read together with the text of the window's
 * controls. CriaStringJSonCab calls PreparaVariaveis itself, so on the web path it runs a second
 * time. Editar reports success as a bool, and the database path also reports failures to the user
 * and by email.
 */
using EvreVik.Email;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace EvreVik
{
    /// <summary>
    /// Interaction logic for cadNFe.xaml
    /// </summary>
    public partial class cadNFe : Window
    {
        #region procedure EDITAR

        /// <summary>
        /// Returns true when the web update reports success or the UPDATE runs without throwing.
        /// Returns false when the command throws. An exception from opening the connection is not
        /// caught here and reaches the caller.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> Editar()
        {
            // Must run before either branch, because nearly every value written below is a field
            // that this call sets.
            PreparaVariaveis();

            if (SharedVariables.apps.VersaoWeb)
            {
                // The JSON is built from the same form state, and the service's bool result is
                // passed straight back to the caller.
                String JSon = CriaStringJSonCab();
                //
                return await wNFe.UpdateNFeCab(JSon);
            }
            else
            {
                // The using block closes the connection on every exit, including the returns
                // inside it.
                using (Npgsql.NpgsqlConnection Conex1 = new Npgsql.NpgsqlConnection(StrConn))
                {
                    Conex1.Open();

                    // Most values are wrapped in single quotes here, and free-text fields double
                    // any embedded quote, so a name such as O'Neil becomes O''Neil. Fields
                    // concatenated without quotes (ref_nfe, ind_pres, cfop_nf, emi_complemento,
                    // emi_email, emi_im, dest_im, infcpl, infadfisco and the transp_ values) are
                    // inserted verbatim, so each must already be a complete SQL value such as
                    // null, a number or a quoted string. Empty emi_num or dest_numero is stored as
                    // SN, and an id_representante of 0 becomes null. The row is chosen by id_nfe.
                    string UPDATE = " update nfe_cabecalho set cuf = '" + cuf.ToString() + "', tpamb ='" + tpamb.ToString() + "', tipo_nf ='" + cbxTipoNf.Text.Substring(0, 1) + "', fin_nfe ='" + cbxTipoFinalidade.Text.Split('-')[0].Trim() + "', ref_nfe =" + ref_nfe + ", ind_final ='" + cbxIndFinal.SelectedIndex.ToString() + "', ind_pres =" + ind_pres + ", ind_ie_dest ='" + ind_ie_dest.ToString() + "', id_dest ='" + id_dest.ToString() + "', cfop_nf =" + cfop_nf + ", desc_cfop = @desc_cfop, nat_operacao = @nat_operacao, indpag ='" + indpag.ToString() +
                                     "', data_emissao =" + Aux.FormatToDataSQL(data_emissao) + ", data_saida =" + Aux.FormatToDataSQL(data_saida) + ", emi_cnpj ='" + emi_cnpj.Replace(".", "").Replace("-", "").Replace("/", "") + "', emi_xnome ='" + emi_xnome.Replace("'", "''") + "', emi_xfantasia ='" + emi_xfantasia.Replace("'", "''") + "', emi_logradouro = '" + emi_logradouro.Replace("'", "''") + "', emi_num ='" + (string.IsNullOrEmpty(emi_num) ? "SN" : emi_num) + "', emi_complemento = " + emi_complemento + ", emi_bairro ='" + emi_bairro.Replace("'", "''") + "', " +

                                     "emi_ibge ='" + emi_ibge.ToString() + "', emi_cidade ='" + emi_cidade.Replace("'", "''") + "', emi_uf ='" + emi_uf + "', emi_cep ='" + emi_cep + "', emi_idpais ='" + emi_idpais.ToString() + "', emi_xpais ='" + emi_xpais + "', emi_fone ='" + emi_fone.Trim() + "', emi_email = " + emi_email + ", emi_ie ='" + emi_ie + "', emi_im = " + emi_im + ", emi_crt ='" + emi_crt.ToString() + "',emi_cnae = '" + emi_cnae.ToString() + "', id_destinatario ='" + id_destinatario.ToString() + "', dest_razao_social ='" + dest_razao_social.Replace("'", "''") + "'," +

                                     " dest_nome_fantasia ='" + dest_nome_fantasia.Replace("'", "''") + "', dest_cnpj_cpf = @dest_cnpj_cpf, dest_ie ='" + dest_ie + "',dest_im =" + dest_im + ", dest_logradouro = '" + dest_logradouro.Replace("'", "''") + "', dest_numero ='" + (string.IsNullOrEmpty(dest_numero) ? "SN" : dest_numero) + "', dest_complemento ='" + dest_complemento.Replace("'", "''") + "', dest_bairro ='" + dest_bairro.Replace("'", "''") + "', dest_cep ='" + dest_cep + "', dest_uf ='" + dest_uf + "', dest_ibge ='" + dest_ibge.ToString() + "', dest_cidade ='" + dest_cidade.Replace("'", "''") + "', dest_cpais ='" + dest_cpais.ToString() + "', dest_xpais ='" + dest_xpais + "', dest_fone = @dest_fone" +
                                     ", dest_email = @dest_email, tot_vbc ='" + Aux.ReplaceVirgula(edtBCICMS.Text) + "', tot_vicms ='" + Aux.ReplaceVirgula(edtValICMS.Text) + "', tot_vbcst ='" + Aux.ReplaceVirgula(edtICMS_ST.Text) + "', tot_vst ='" + Aux.ReplaceVirgula(edtValICMS_ST.Text) + "', tot_vprod ='" + Aux.ReplaceVirgula(edtValTotProd.Text) + "', tot_vfrete ='" + Aux.ReplaceVirgula(edtFrete.Text) + "', tot_vseg ='" + Aux.ReplaceVirgula(edtSeguro.Text) + "', tot_vdesc ='" + tot_vdesc + "', tot_vii ='" + Aux.ReplaceVirgula(edtValTotII.Text) + "', tot_vipi ='" + Aux.ReplaceVirgula(edtValIPI.Text) + "',tot_vpis ='" + Aux.ReplaceVirgula(edtValTotPIS.Text) +
                                     "', tot_vcofins ='" + Aux.ReplaceVirgula(edtValTotCOFINS.Text) + "', tot_voutros ='" + Aux.ReplaceVirgula(edtOutrasDesp.Text) + "', tot_vicms_deson ='" + Aux.ReplaceVirgula(edtValorICMSDeson.Text) + "', tot_vnf ='" + Aux.ReplaceVirgula(edtValTotNota.Text) + "', tot_vtot_trib ='" + Aux.ReplaceVirgula(edtValTotTributos.Text) + "', transp_id =" + transp_id + ", transp_modfrete =" + transp_modfrete + ", transp_cnpj =" + _transp_cnpj + ", transp_xname =" + _transp_xname + ", transp_ie =" + _transp_ie + ", transp_ender =" + _transp_ender + ", transp_xmun =" + _transp_xmun + ", transp_uf =" + _transp_uf +
                                     ", transp_placa =" + _transp_placa + ", transp_placa_uf =" + _transp_placa_uf + ", transp_rntc =" + _transp_rntc + ", transp_qvol =" + _transp_qvol + ", transp_especie =" + _transp_especie_sigla + ", transp_pesol ='" + transp_pesol + "', transp_pesob ='" + transp_pesob + "', cobr_vorig ='" + Aux.ReplaceVirgula(edtValorOrignal.Text) + "', cobr_vdesc ='" + Aux.ReplaceVirgula(edtDescTitulo.Text) + "', cobr_vliq ='" + Aux.ReplaceVirgula(edtValLiq.Text) + "', infcpl =" + infcpl + ", tipo_cadastro ='" + tipo_cadastro + "', infadfisco =" + infadfisco.Trim() + ", id_representante =" + (id_representante.ToString().Equals("0") ? "null" : "'" + id_representante.ToString() + "'") + ", comissao ='" + edtComissao.Text.Replace(",", ".").Trim() + "'" +
                                     ", tot_vipidevol ='" + Aux.ReplaceVirgula(edtValIPIDevol.Text) + "', tot_vfcp_ufdest ='" + Aux.ReplaceVirgula(edtvFCPUFDest.Text) + "', tot_vicms_ufdest ='" + Aux.ReplaceVirgula(edtICMS_UF_Dest.Text) + "', tot_vicms_ufremet ='" + Aux.ReplaceVirgula(edtICMS_UF_Remet.Text) + "'  where id ='" + id_nfe.ToString() + "'"
                        ;

                    using (Npgsql.NpgsqlCommand pgCom = new Npgsql.NpgsqlCommand(UPDATE, Conex1))
                    {
                        // Five values are bound as named parameters that match the @ placeholders
                        // in the statement. desc_cfop falls back to an empty string when the text
                        // is null. dest_email has single quotes removed and is trimmed before
                        // binding.
                        pgCom.Parameters.AddWithValue("desc_cfop", txtcfop.Text ?? "");
                        pgCom.Parameters.AddWithValue("nat_operacao", edtNatOper.Text.Trim());
                        pgCom.Parameters.AddWithValue("dest_cnpj_cpf", edtCPFCNPJ.Text.Trim());
                        pgCom.Parameters.AddWithValue("dest_fone", edtDestFone.Text.Trim());
                        pgCom.Parameters.AddWithValue("dest_email", edtEmailDest.Text.Replace("'", "").Trim());

                        try
                        {
                            // The affected-row count is not checked, so an id_nfe that matches no
                            // row still returns true.
                            pgCom.ExecuteNonQuery();
                            return true;
                        }
                        catch (Exception ex)
                        {
                            // On failure the exception is written to the console, sent by email
                            // and shown in a message box, and the method then returns false.
                            Console.WriteLine(ex.ToString());
                            // The mail body is the exception text, then blank lines, then the full
                            // UPDATE statement, so the exact SQL that failed can be seen.
                            email.EnviaErro("NFE - Editar()", ex.ToString() + "\r\n\r\n\r\n" + UPDATE);
                            MessageBox.Show(ex.ToString());
                            return false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds a one-element JSON array holding the header fields by string concatenation. Every
        /// value, including numbers and the word null, is written as a JSON string, so a null here
        /// arrives as the text "null" rather than JSON null. If building the string throws, the
        /// error is shown and an empty string is returned instead.
        /// </summary>
        private string CriaStringJSonCab()
        {
            PreparaVariaveis();

            try
            {
                // Only free-text values go through Aux.EscapaJson, and all other values are
                // appended as they are. Some sources differ from the SQL path. cfop_nf comes from
                // edtCFOPCod, tot_vdesc from edtTDesconto.Value, and transp_id from
                // id_Trans_Padrao (empty becomes null), and id_usuario and cnf are added here.
                // tpimp, cobr_nfat, id_csc and csc_token are fixed values. Dates use the current
                // culture's ToString with slashes turned into dots. Transport fields and ind_pres
                // have single quotes removed, because the SQL path uses those fields as ready-made
                // SQL values.
                return "[{\"id\":\"" + id_nfe.ToString()
                    + "\",\"cuf\":\"" + cuf.ToString()
                    + "\",\"cnf\":\"" + cNF()
                    + "\",\"tpamb\":\"" + tpamb.ToString()
                    + "\",\"tpimp\":\"" + 1.ToString()
                    + "\",\"modelo\":\"" + modelo.ToString()
                    + "\",\"tipo_nf\":\"" + cbxTipoNf.Text.Substring(0, 1)
                    + "\",\"fin_nfe\":\"" + cbxTipoFinalidade.Text.Split('-')[0].Trim()
                    + "\",\"ref_nfe\":\"" + ref_nfe
                    + "\",\"ind_final\":\"" + cbxIndFinal.SelectedIndex.ToString()
                    + "\",\"ind_pres\":\"" + ind_pres.Replace("'", "")
                    + "\",\"ind_ie_dest\":\"" + ind_ie_dest.ToString()
                    + "\",\"id_dest\":\"" + id_dest.ToString()
                    + "\",\"cfop_nf\":\"" + edtCFOPCod.Text.Trim()
                    + "\",\"desc_cfop\":\"" + Aux.EscapaJson(txtcfop.Text)
                    + "\",\"nat_operacao\":\"" + Aux.EscapaJson(edtNatOper.Text.Trim())
                    + "\",\"indpag\":\"" + indpag.ToString()
                    + "\",\"data_emissao\":\"" + data_emissao.ToString().Replace("/", ".")
                    + "\",\"data_saida\":\"" + data_saida.ToString().Replace("/", ".")
                    + "\",\"emi_cnpj\":\"" + emi_cnpj.Replace(".", "").Replace("-", "").Replace("/", "")
                    + "\",\"emi_xnome\":\"" + Aux.EscapaJson(emi_xnome)
                    + "\",\"emi_xfantasia\":\"" + Aux.EscapaJson(emi_xfantasia)
                    + "\",\"emi_logradouro\":\"" + Aux.EscapaJson(emi_logradouro)
                    + "\",\"emi_num\":\"" + (string.IsNullOrEmpty(emi_num) ? "SN" : emi_num)
                    + "\",\"emi_complemento\":\"" + Aux.EscapaJson(emi_complemento)
                    + "\",\"emi_bairro\":\"" + Aux.EscapaJson(emi_bairro)
                    + "\",\"emi_ibge\":\"" + emi_ibge.ToString()
                    + "\",\"emi_cidade\":\"" + Aux.EscapaJson(emi_cidade)
                    + "\",\"emi_uf\":\"" + emi_uf
                    + "\",\"emi_cep\":\"" + emi_cep
                    + "\",\"emi_idpais\":\"" + emi_idpais.ToString()
                    + "\",\"emi_xpais\":\"" + emi_xpais
                    + "\",\"emi_fone\":\"" + emi_fone.Trim()
                    + "\",\"emi_email\":\"" + emi_email
                    + "\",\"emi_ie\":\"" + emi_ie
                    + "\",\"emi_im\":\"" + emi_im
                    + "\",\"emi_crt\":\"" + emi_crt.ToString()
                    + "\",\"emi_cnae\":\"" + emi_cnae.ToString()
                    + "\",\"id_destinatario\":\"" + id_destinatario.ToString()
                    + "\",\"dest_razao_social\":\"" + Aux.EscapaJson(dest_razao_social)
                    + "\",\"dest_nome_fantasia\":\"" + Aux.EscapaJson(dest_nome_fantasia)
                    + "\",\"dest_cnpj_cpf\":\"" + edtCPFCNPJ.Text.Trim()
                    + "\",\"dest_ie\":\"" + dest_ie
                    + "\",\"dest_im\":\"" + dest_im
                    + "\",\"dest_logradouro\":\"" + Aux.EscapaJson(dest_logradouro)
                    + "\",\"dest_numero\":\"" + (string.IsNullOrEmpty(dest_numero) ? "SN" : dest_numero)
                    + "\",\"dest_complemento\":\"" + Aux.EscapaJson(dest_complemento)
                    + "\",\"dest_bairro\":\"" + Aux.EscapaJson(dest_bairro)
                    + "\",\"dest_cep\":\"" + dest_cep
                    + "\",\"dest_uf\":\"" + dest_uf
                    + "\",\"dest_ibge\":\"" + dest_ibge.ToString()
                    + "\",\"dest_cidade\":\"" + Aux.EscapaJson(dest_cidade)
                    + "\",\"dest_cpais\":\"" + dest_cpais.ToString()
                    + "\",\"dest_xpais\":\"" + dest_xpais
                    + "\",\"dest_fone\":\"" + edtDestFone.Text.Trim()
                    + "\",\"dest_email\":\"" + edtEmailDest.Text.Replace("'", "").Trim()
                    + "\",\"tot_vbc\":\"" + Aux.ReplaceVirgula(edtBCICMS.Text)
                    + "\",\"tot_vicms\":\"" + Aux.ReplaceVirgula(edtValICMS.Text)
                    + "\",\"tot_vbcst\":\"" + Aux.ReplaceVirgula(edtICMS_ST.Text)
                    + "\",\"tot_vst\":\"" + Aux.ReplaceVirgula(edtValICMS_ST.Text)
                    + "\",\"tot_vprod\":\"" + Aux.ReplaceVirgula(edtValTotProd.Text)
                    + "\",\"tot_vfrete\":\"" + Aux.ReplaceVirgula(edtFrete.Text)
                    + "\",\"tot_vseg\":\"" + Aux.ReplaceVirgula(edtSeguro.Text)
                    + "\",\"tot_vdesc\":\"" + Aux.ReplaceVirgula(edtTDesconto.Value.ToString())
                    + "\",\"tot_vii\":\"" + Aux.ReplaceVirgula(edtValTotII.Text)
                    + "\",\"tot_vipi\":\"" + Aux.ReplaceVirgula(edtValIPI.Text)
                    + "\",\"tot_vpis\":\"" + Aux.ReplaceVirgula(edtValTotPIS.Text)
                    + "\",\"tot_vcofins\":\"" + Aux.ReplaceVirgula(edtValTotCOFINS.Text)
                    + "\",\"tot_voutros\":\"" + Aux.ReplaceVirgula(edtOutrasDesp.Text)
                    + "\",\"tot_vicms_deson\":\"" + Aux.ReplaceVirgula(edtValorICMSDeson.Text)
                    + "\",\"tot_vnf\":\"" + Aux.ReplaceVirgula(edtValTotNota.Text)
                    + "\",\"tot_vtot_trib\":\"" + Aux.ReplaceVirgula(edtValTotTributos.Text)
                    + "\",\"transp_id\":\"" + (id_Trans_Padrao.ToString().Equals("") ? "null" : id_Trans_Padrao.ToString())
                    + "\",\"transp_modfrete\":\"" + transp_modfrete.Replace("'", "")
                    + "\",\"transp_cnpj\":\"" + _transp_cnpj.Replace("'", "")
                    + "\",\"transp_xname\":\"" + Aux.EscapaJson(_transp_xname.Replace("'", ""))
                    + "\",\"transp_ie\":\"" + _transp_ie.Replace("'", "")
                    + "\",\"transp_ender\":\"" + Aux.EscapaJson(_transp_ender.Replace("'", ""))
                    + "\",\"transp_xmun\":\"" + Aux.EscapaJson(_transp_xmun.Replace("'", ""))
                    + "\",\"transp_uf\":\"" + _transp_uf.Replace("'", "")
                    + "\",\"transp_placa\":\"" + _transp_placa.Replace("'", "")
                    + "\",\"transp_placa_uf\":\"" + _transp_placa_uf.Replace("'", "")
                    + "\",\"transp_rntc\":\"" + _transp_rntc.Replace("'", "")
                    + "\",\"transp_qvol\":\"" + _transp_qvol.Replace("'", "")
                    + "\",\"transp_especie\":\"" + _transp_especie_sigla.Replace("'", "")
                    + "\",\"transp_pesol\":\"" + transp_pesol.Replace("'", "")
                    + "\",\"transp_pesob\":\"" + transp_pesob.Replace("'", "")
                    + "\",\"cobr_vorig\":\"" + Aux.ReplaceVirgula(edtValorOrignal.Text)
                    + "\",\"cobr_vdesc\":\"" + Aux.ReplaceVirgula(edtDescTitulo.Text)
                    + "\",\"cobr_vliq\":\"" + Aux.ReplaceVirgula(edtValLiq.Text)
                    + "\",\"cobr_nfat\":\"" + 0.ToString()
                    + "\",\"infcpl\":\"" + (infcpl.Trim().Equals("") ? "null" : Aux.EscapaJson(infcpl.Replace("'", "").Trim()))
                    + "\",\"id_csc\":\"" + "null"
                    + "\",\"csc_token\":\"" + "null"
                    + "\",\"tipo_cadastro\":\"" + tipo_cadastro
                    + "\",\"infadfisco\":\"" + (infadfisco.Trim().Equals("") ? "null" : Aux.EscapaJson(infadfisco.Trim()))
                    + "\",\"id_usuario\":\"" + SharedVariables.apps.id_user.ToString()
                    + "\",\"id_representante\":\"" + (id_representante.ToString().Equals("0") ? "null" : id_representante.ToString())
                    + "\",\"comissao\":\"" + Aux.ReplaceVirgula(edtComissao.Text)
                    + "\",\"tot_vfcp_ufdest\":\"" + Aux.ReplaceVirgula(edtvFCPUFDest.Text)
                    + "\",\"tot_vicms_ufdest\":\"" + Aux.ReplaceVirgula(edtICMS_UF_Dest.Text)
                    + "\",\"tot_vicms_ufremet\":\"" + Aux.ReplaceVirgula(edtICMS_UF_Remet.Text)
                    + "\",\"tot_vipidevol\":\"" + Aux.ReplaceVirgula(edtValIPIDevol.Text)
                    +"\"}]";
            }
            catch (Exception e)
            {
                // Reached for example when a combo box is empty, since Substring(0, 1) then
                // throws, or when one of the fields used is null. The message is shown and
                // execution falls through to the empty result.
                MessageBox.Show(e.ToString());
            }
            // On the web path, Editar passes this empty string to wNFe.UpdateNFeCab just as it
            // would a full payload.
            return "";
        }
        #endregion procedure EDITAR

    }
}
