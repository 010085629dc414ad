using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using EvreVik.Email;
using EvreVik.Selects;
using Npgsql;
using ViewModel;

namespace EvreVik.NFe
{
    /// <summary>
    /// Opens a new note for a customer from a screen that sells (quotation/order, pet
    /// services): the header only, filled from the company's own record (emitente), the
    /// customer's record (destinatario) and the system settings, with all totals at zero; the
    /// lines are added afterwards with AddProdNFe.
    /// </summary>
    public class NFeInsertTelaOrcamento
    {
        classAuxiliarTelas Aux = new classAuxiliarTelas();
        EnviaEmailSSL email = new EnviaEmailSSL();
        SelectsClifor sClifor = new SelectsClifor();
        SelectConfigGerais sConfig = new SelectConfigGerais();
        SelectNFeXmlEntrada sChave = new SelectNFeXmlEntrada();

        /// <summary>
        /// Inserts the header and returns its id, 0 when the company's or the customer's record is
        /// missing or the insert fails. modelo is 55 (NF-e) or 65 (NFC-e); ModFrete the freight
        /// mode code; fin_nfe the purpose code as the invoice window keeps it ("1", "1.6", ...);
        /// id_nfe_entrada, when above 0, the incoming note this one refers to, whose key is
        /// recorded in nfe_referenciada; InfCpl the additional information. The customer's order
        /// number (xPed) belongs to the lines, where AddProdNFe records it; the header has no field
        /// for it. An NF-e starts as a draft (status 'D'), an NFC-e as pending (status 'A').
        /// </summary>
        public async Task<int> AddCabecalho(string StrConn, int modelo, int id_clifor, string ModFrete, string xPed, string fin_nfe, int id_nfe_entrada, string InfCpl)
        {
            var emitente = (await sClifor.ListaClifor(StrConn, "M", "ID", "-1")).LastOrDefault();
            var dest = (await sClifor.ListaClifor(StrConn, "TODOS", "ID", id_clifor.ToString())).LastOrDefault();
            if (emitente == null || dest == null)
                return 0;

            int tpamb = 2;
            foreach (classConfigSistema c in await sConfig.BuscaConfigSitema(StrConn))
                tpamb = c.tpamb;

            DateTime agora = DateTime.Now;
            // 1 = operation inside the state, 2 = to another state.
            int id_dest = string.Equals(emitente.uf, dest.uf, StringComparison.OrdinalIgnoreCase) ? 1 : 2;

            string INSERT = "insert into nfe_cabecalho (cuf, cnf, tpamb, tipo_nf, modelo, cfop_nf, nat_operacao, fin_nfe, ind_final, ind_pres, id_dest, data_emissao, data_saida, " +
                            "emi_cnpj, emi_xnome, emi_xfantasia, emi_logradouro, emi_num, emi_complemento, emi_bairro, emi_ibge, emi_cidade, emi_uf, emi_cep, emi_ie, emi_im, emi_crt, " +
                            "id_destinatario, dest_razao_social, dest_nome_fantasia, dest_cnpj_cpf, dest_ie, dest_logradouro, dest_numero, dest_complemento, dest_bairro, dest_cep, dest_uf, dest_ibge, dest_cidade, ind_ie_dest, " +
                            "tot_vbc, tot_vicms, tot_vicms_deson, tot_vbcst, tot_vst, tot_vprod, tot_vfrete, tot_vseg, tot_vdesc, tot_vii, tot_vipi, tot_vcofins, tot_voutros, tot_vnf, tot_vtot_trib, " +
                            "transp_modfrete, infcpl, id_usuario, id_representante, status) values (" +
                            "@cuf, @cnf, @tpamb, @tipo_nf, @modelo, @cfop_nf, @nat_operacao, @fin_nfe, @ind_final, @ind_pres, @id_dest, @data_emissao, @data_saida, " +
                            "@emi_cnpj, @emi_xnome, @emi_xfantasia, @emi_logradouro, @emi_num, @emi_complemento, @emi_bairro, @emi_ibge, @emi_cidade, @emi_uf, @emi_cep, @emi_ie, @emi_im, @emi_crt, " +
                            "@id_destinatario, @dest_razao_social, @dest_nome_fantasia, @dest_cnpj_cpf, @dest_ie, @dest_logradouro, @dest_numero, @dest_complemento, @dest_bairro, @dest_cep, @dest_uf, @dest_ibge, @dest_cidade, @ind_ie_dest, " +
                            "0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, " +
                            "@transp_modfrete, @infcpl, @id_usuario, @id_representante, @status) RETURNING id";
            int id_nfe = 0;
            try
            {
                using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
                {
                    await Conex1.OpenAsync();
                    using (NpgsqlCommand pgCom = new NpgsqlCommand(INSERT, Conex1))
                    {
                        pgCom.Parameters.AddWithValue("cuf", emitente.uf_ibge);
                        pgCom.Parameters.AddWithValue("cnf", Aux.cNF());
                        pgCom.Parameters.AddWithValue("tpamb", tpamb);
                        pgCom.Parameters.AddWithValue("tipo_nf", "1");
                        pgCom.Parameters.AddWithValue("modelo", (short)modelo);
                        pgCom.Parameters.AddWithValue("cfop_nf", dest.cfop > 0 ? (object)dest.cfop : DBNull.Value);
                        pgCom.Parameters.AddWithValue("nat_operacao", (object)dest.nat_operacao ?? DBNull.Value);
                        pgCom.Parameters.AddWithValue("fin_nfe", fin_nfe ?? "1");
                        pgCom.Parameters.AddWithValue("ind_final", (short)dest.indfinal);
                        pgCom.Parameters.AddWithValue("ind_pres", (short)dest.ind_pres);
                        pgCom.Parameters.AddWithValue("id_dest", (short)id_dest);
                        pgCom.Parameters.AddWithValue("data_emissao", agora);
                        pgCom.Parameters.AddWithValue("data_saida", agora);
                        pgCom.Parameters.AddWithValue("emi_cnpj", emitente.cnpj_cpf ?? "");
                        pgCom.Parameters.AddWithValue("emi_xnome", (emitente.razaosocial ?? "").Trim());
                        pgCom.Parameters.AddWithValue("emi_xfantasia", (emitente.nomefantasia ?? "").Trim());
                        pgCom.Parameters.AddWithValue("emi_logradouro", (emitente.logradouro ?? "").Trim());
                        pgCom.Parameters.AddWithValue("emi_num", string.IsNullOrWhiteSpace(emitente.numero) ? "SN" : emitente.numero.Trim());
                        pgCom.Parameters.AddWithValue("emi_complemento", (emitente.complemento ?? "").Trim());
                        pgCom.Parameters.AddWithValue("emi_bairro", (emitente.bairro ?? "").Trim());
                        pgCom.Parameters.AddWithValue("emi_ibge", emitente.codcidade);
                        pgCom.Parameters.AddWithValue("emi_cidade", (emitente.cidade ?? "").Trim());
                        pgCom.Parameters.AddWithValue("emi_uf", emitente.uf ?? "");
                        pgCom.Parameters.AddWithValue("emi_cep", emitente.cep ?? "");
                        pgCom.Parameters.AddWithValue("emi_ie", emitente.inscricao_ci ?? "");
                        pgCom.Parameters.AddWithValue("emi_im", string.IsNullOrEmpty(emitente.inscricao_municipal) ? (object)DBNull.Value : emitente.inscricao_municipal);
                        pgCom.Parameters.AddWithValue("emi_crt", emitente.crt);
                        pgCom.Parameters.AddWithValue("id_destinatario", id_clifor);
                        pgCom.Parameters.AddWithValue("dest_razao_social", (dest.razaosocial ?? "").Trim());
                        pgCom.Parameters.AddWithValue("dest_nome_fantasia", (dest.nomefantasia ?? "").Trim());
                        pgCom.Parameters.AddWithValue("dest_cnpj_cpf", dest.cnpj_cpf ?? "");
                        pgCom.Parameters.AddWithValue("dest_ie", dest.inscricao_ci ?? "");
                        pgCom.Parameters.AddWithValue("dest_logradouro", (dest.logradouro ?? "").Trim());
                        pgCom.Parameters.AddWithValue("dest_numero", (dest.numero ?? "").Trim());
                        pgCom.Parameters.AddWithValue("dest_complemento", (dest.complemento ?? "").Trim());
                        pgCom.Parameters.AddWithValue("dest_bairro", (dest.bairro ?? "").Trim());
                        pgCom.Parameters.AddWithValue("dest_cep", dest.cep ?? "");
                        pgCom.Parameters.AddWithValue("dest_uf", dest.uf ?? "");
                        pgCom.Parameters.AddWithValue("dest_ibge", dest.codcidade);
                        pgCom.Parameters.AddWithValue("dest_cidade", (dest.cidade ?? "").Trim());
                        pgCom.Parameters.AddWithValue("ind_ie_dest", dest.ind_ie_dest > 0 ? (object)(short)dest.ind_ie_dest : DBNull.Value);
                        int modfrete;
                        pgCom.Parameters.AddWithValue("transp_modfrete", int.TryParse(ModFrete, out modfrete) ? (object)modfrete : DBNull.Value);
                        pgCom.Parameters.AddWithValue("infcpl", InfCpl ?? "");
                        pgCom.Parameters.AddWithValue("id_usuario", SharedVariables.apps.id_user);
                        pgCom.Parameters.AddWithValue("id_representante", dest.id_representante > 0 ? (object)dest.id_representante : DBNull.Value);
                        pgCom.Parameters.AddWithValue("status", modelo == 65 ? "A" : "D");
                        id_nfe = Convert.ToInt32(await pgCom.ExecuteScalarAsync());
                    }

                    if (id_nfe > 0 && id_nfe_entrada > 0)
                    {
                        string Chave = await sChave.SelectChaveNFeEntrada(StrConn, id_nfe_entrada);
                        using (NpgsqlCommand pgRef = new NpgsqlCommand("INSERT INTO nfe_referenciada (id_nfe, chave_nfe, id_clifor, id_nfe_ref, tipo_nfe) VALUES (@id_nfe, @chave_nfe, @id_clifor, @id_nfe_ref, 'E')", Conex1))
                        {
                            pgRef.Parameters.AddWithValue("id_nfe", id_nfe);
                            pgRef.Parameters.AddWithValue("chave_nfe", Chave ?? "");
                            pgRef.Parameters.AddWithValue("id_clifor", id_clifor);
                            pgRef.Parameters.AddWithValue("id_nfe_ref", id_nfe_entrada);
                            await pgRef.ExecuteNonQueryAsync();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (!Aux.MessagemErrosPostgres(ex.ToString()))
                {
                    email.EnviaErro("NFeInsertTelaOrcamento - AddCabecalho()", ex.ToString());
                    MessageBox.Show(ex.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            return id_nfe;
        }
    }
}
