using EvreVik.Email;
using EvreVik.Selects;
using EvreVik.ViewModel;
using Npgsql;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace EvreVik.NFe
{
    /// <summary>
    /// Creates the header of a new outgoing invoice for a customer from the order screens
    /// (OrcamentoPedido: turn an order into an NF-e; PetCadastroGeral: a sale to a pet owner). The
    /// emitter comes from the own company record (id_clifor -1), the recipient from the customer's
    /// record; totals start at zero and are filled when the items are added.
    /// </summary>
    public class NFeInsertTelaOrcamento
    {
        private SelectFone s_Fone = new SelectFone();
        private SelectEmail s_Email = new SelectEmail();
        private SelectsClifor sClifor = new SelectsClifor();
        private SelectNfeCab s_NfeCab = new SelectNfeCab();
        private EnviaEmailSSL email = new EnviaEmailSSL();
        private SelectConfigGerais sConfig = new SelectConfigGerais();
        private SelectNFeXmlEntrada sChave = new SelectNFeXmlEntrada();

        /// <summary>
        /// Returns the new header id, or 0 when the own company record is missing or the insert
        /// fails. modelo is 55 (NF-e) or 65 (NFC-e); ModFrete is the freight mode code ("0" to
        /// "9"); NumPedidoCliente is the customer's purchase-order number; TipoNFe is the purpose
        /// code stored in fin_nfe ("1", or "1.6" for a return of goods sent for processing); a
        /// nonzero id_nfe_entrada is the incoming invoice the new one refers to; Obs becomes the
        /// complementary information.
        /// </summary>
        public async Task<int> AddCabecalho(string StrConn, int modelo, int id_clifor, string ModFrete, string NumPedidoCliente,
            string TipoNFe, int id_nfe_entrada, string Obs)
        {
            int tpamb = 2;
            await sConfig.BuscaConfigSitema(StrConn);
            foreach (var c in sConfig.ListConfig)
                tpamb = c.tpamb;

            classListClifor Emitente = null;
            foreach (var c in await sClifor.ListaClifor(StrConn, "M", "ID", "-1"))
                Emitente = c;
            if (Emitente == null) return 0;

            classListClifor Destinatario = null;
            foreach (var c in await sClifor.ListaClifor(StrConn, "C", "ID", id_clifor.ToString()))
                Destinatario = c;
            if (Destinatario == null) return 0;

            string emi_fone = "", emi_email = "", dest_fone = "", dest_email = "";
            foreach (var f in await s_Fone.ListaFone(StrConn, Emitente.id_clifor, -1))
            {
                emi_fone = f.ddd + f.numerofone.Replace(".", "").Replace("-", "");
                break;
            }
            foreach (var f in await s_Email.ListaEmail(StrConn, Emitente.id_clifor))
            {
                if (f.email_nfe) emi_email = f.email;
                break;
            }
            foreach (var f in await s_Fone.ListaFone(StrConn, id_clifor, -1))
            {
                dest_fone = f.ddd + f.numerofone.Replace(".", "").Replace("-", "");
                break;
            }
            foreach (var f in await s_Email.ListaEmail(StrConn, id_clifor))
            {
                if (f.email_nfe)
                {
                    dest_email = f.email;
                    break;
                }
            }

            // 1 = operation inside the state, 2 = to another state; the CFOP of the own record is
            // written for the first case and moves to the 6000 range for the second.
            int id_dest = Destinatario.uf.Equals(Emitente.uf) ? 1 : 2;
            int cfop_nf = Emitente.cfop;
            if (id_dest == 2 && cfop_nf >= 5000 && cfop_nf < 6000) cfop_nf += 1000;

            string infcpl = (Obs ?? "").Replace("'", " ").Trim();
            if (!string.IsNullOrEmpty(NumPedidoCliente))
                infcpl = ("Pedido de Compra: " + NumPedidoCliente.Trim() + " " + infcpl).Trim();

            try
            {
                using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
                {
                    Conex1.Open();
                    string INSERT = "insert into nfe_cabecalho (cuf, cnf, tpamb, tipo_nf, modelo, cfop_nf, desc_cfop, nat_operacao, indpag, fin_nfe, ref_nfe, ind_final, ind_pres, id_dest, data_emissao, data_saida, emi_cnpj, emi_xnome, emi_xfantasia, emi_logradouro, emi_num, emi_complemento, emi_bairro, emi_ibge, emi_cidade, emi_uf, emi_cep, emi_idpais, emi_xpais, emi_fone, emi_email, emi_ie, emi_im, emi_crt, emi_cnae, id_destinatario, dest_razao_social, dest_nome_fantasia, dest_cnpj_cpf, dest_ie, dest_im, dest_logradouro, dest_numero, dest_complemento, dest_bairro, dest_cep, dest_uf, dest_ibge, dest_cidade, dest_cpais, dest_xpais, dest_fone, dest_email, ind_ie_dest, tot_vbc, tot_vicms, tot_vicms_deson, tot_vbcst, tot_vst, tot_vprod, tot_vfrete, tot_vseg, tot_vdesc, tot_vii, tot_vipi, tot_vcofins, tot_voutros, tot_vnf, tot_vtot_trib, transp_id, transp_modfrete, transp_qvol, transp_pesol, transp_pesob, cobr_nfat, cobr_vorig, cobr_vdesc, cobr_vliq, infcpl, tipo_cadastro, id_usuario, id_representante, comissao) values (@cuf, @cnf, @tpamb, @tipo_nf, @modelo, @cfop_nf, @desc_cfop, @nat_operacao, @indpag, @fin_nfe, @ref_nfe, @ind_final, @ind_pres, @id_dest, @data_emissao, @data_saida, @emi_cnpj, @emi_xnome, @emi_xfantasia, @emi_logradouro, @emi_num, @emi_complemento, @emi_bairro, @emi_ibge, @emi_cidade, @emi_uf, @emi_cep, @emi_idpais, @emi_xpais, @emi_fone, @emi_email, @emi_ie, @emi_im, @emi_crt, @emi_cnae, @id_destinatario, @dest_razao_social, @dest_nome_fantasia, @dest_cnpj_cpf, @dest_ie, @dest_im, @dest_logradouro, @dest_numero, @dest_complemento, @dest_bairro, @dest_cep, @dest_uf, @dest_ibge, @dest_cidade, @dest_cpais, @dest_xpais, @dest_fone, @dest_email, @ind_ie_dest, @tot_vbc, @tot_vicms, @tot_vicms_deson, @tot_vbcst, @tot_vst, @tot_vprod, @tot_vfrete, @tot_vseg, @tot_vdesc, @tot_vii, @tot_vipi, @tot_vcofins, @tot_voutros, @tot_vnf, @tot_vtot_trib, @transp_id, @transp_modfrete, @transp_qvol, @transp_pesol, @transp_pesob, @cobr_nfat, @cobr_vorig, @cobr_vdesc, @cobr_vliq, @infcpl, @tipo_cadastro, @id_usuario, @id_representante, @comissao)";
                    using (NpgsqlCommand pgCom = new NpgsqlCommand(INSERT, Conex1))
                    {
                        pgCom.Parameters.AddWithValue("cuf", Emitente.uf_ibge);
                        pgCom.Parameters.AddWithValue("cnf", cNF());
                        pgCom.Parameters.AddWithValue("tpamb", tpamb);
                        pgCom.Parameters.AddWithValue("tipo_nf", 1); // 1 = saída
                        pgCom.Parameters.AddWithValue("modelo", modelo);
                        if (cfop_nf == 0)
                            pgCom.Parameters.AddWithValue("cfop_nf", DBNull.Value);
                        else
                            pgCom.Parameters.AddWithValue("cfop_nf", cfop_nf);
                        pgCom.Parameters.AddWithValue("desc_cfop", DBNull.Value);
                        pgCom.Parameters.AddWithValue("nat_operacao", Emitente.nat_operacao ?? "");
                        pgCom.Parameters.AddWithValue("indpag", DBNull.Value);
                        pgCom.Parameters.AddWithValue("fin_nfe", TipoNFe);
                        pgCom.Parameters.AddWithValue("ref_nfe", DBNull.Value);
                        pgCom.Parameters.AddWithValue("ind_final", Destinatario.indfinal);
                        if (Destinatario.ind_pres == -1)
                            pgCom.Parameters.AddWithValue("ind_pres", DBNull.Value);
                        else
                            pgCom.Parameters.AddWithValue("ind_pres", Destinatario.ind_pres);
                        pgCom.Parameters.AddWithValue("id_dest", id_dest);
                        pgCom.Parameters.AddWithValue("data_emissao", DateTime.Now);
                        pgCom.Parameters.AddWithValue("data_saida", DateTime.Now);
                        pgCom.Parameters.AddWithValue("emi_cnpj", Emitente.cnpj_cpf.Replace(".", "").Replace("-", "").Replace("/", ""));
                        pgCom.Parameters.AddWithValue("emi_xnome", Emitente.razaosocial.Trim());
                        pgCom.Parameters.AddWithValue("emi_xfantasia", (Emitente.nomefantasia ?? "").Trim());
                        pgCom.Parameters.AddWithValue("emi_logradouro", (Emitente.logradouro ?? "").Trim());
                        pgCom.Parameters.AddWithValue("emi_num", string.IsNullOrEmpty(Emitente.numero) ? "SN" : Emitente.numero.Trim());
                        pgCom.Parameters.AddWithValue("emi_complemento", (Emitente.complemento ?? "").Trim());
                        pgCom.Parameters.AddWithValue("emi_bairro", (Emitente.bairro ?? "").Trim());
                        pgCom.Parameters.AddWithValue("emi_ibge", Emitente.codcidade);
                        pgCom.Parameters.AddWithValue("emi_cidade", (Emitente.cidade ?? "").Trim());
                        pgCom.Parameters.AddWithValue("emi_uf", Emitente.uf);
                        pgCom.Parameters.AddWithValue("emi_cep", Emitente.cep ?? "");
                        pgCom.Parameters.AddWithValue("emi_idpais", 1058); // Brasil (tabela do Banco Central)
                        pgCom.Parameters.AddWithValue("emi_xpais", "BRASIL");
                        pgCom.Parameters.AddWithValue("emi_fone", emi_fone);
                        if (emi_email.Equals(""))
                            pgCom.Parameters.AddWithValue("emi_email", DBNull.Value);
                        else
                            pgCom.Parameters.AddWithValue("emi_email", emi_email);
                        pgCom.Parameters.AddWithValue("emi_ie", Emitente.inscricao_ci ?? "");
                        if (string.IsNullOrEmpty(Emitente.inscricao_municipal))
                            pgCom.Parameters.AddWithValue("emi_im", DBNull.Value);
                        else
                            pgCom.Parameters.AddWithValue("emi_im", Emitente.inscricao_municipal);
                        pgCom.Parameters.AddWithValue("emi_crt", Emitente.crt);
                        pgCom.Parameters.AddWithValue("emi_cnae", Emitente.ramoatividade);
                        pgCom.Parameters.AddWithValue("id_destinatario", id_clifor);
                        pgCom.Parameters.AddWithValue("dest_razao_social", Destinatario.razaosocial.Trim());
                        pgCom.Parameters.AddWithValue("dest_nome_fantasia", (Destinatario.nomefantasia ?? "").Trim());
                        pgCom.Parameters.AddWithValue("dest_cnpj_cpf", (Destinatario.cnpj_cpf ?? "").Trim());
                        pgCom.Parameters.AddWithValue("dest_ie", Destinatario.inscricao_ci ?? "");
                        if (string.IsNullOrEmpty(Destinatario.inscricao_municipal))
                            pgCom.Parameters.AddWithValue("dest_im", DBNull.Value);
                        else
                            pgCom.Parameters.AddWithValue("dest_im", Destinatario.inscricao_municipal);
                        pgCom.Parameters.AddWithValue("dest_logradouro", (Destinatario.logradouro ?? "").Trim());
                        pgCom.Parameters.AddWithValue("dest_numero", (Destinatario.numero ?? "").Trim());
                        pgCom.Parameters.AddWithValue("dest_complemento", (Destinatario.complemento ?? "").Trim());
                        pgCom.Parameters.AddWithValue("dest_bairro", (Destinatario.bairro ?? "").Trim());
                        pgCom.Parameters.AddWithValue("dest_cep", Destinatario.cep ?? "");
                        pgCom.Parameters.AddWithValue("dest_uf", Destinatario.uf ?? "");
                        pgCom.Parameters.AddWithValue("dest_ibge", Destinatario.codcidade);
                        pgCom.Parameters.AddWithValue("dest_cidade", (Destinatario.cidade ?? "").Trim());
                        pgCom.Parameters.AddWithValue("dest_cpais", 1058);
                        pgCom.Parameters.AddWithValue("dest_xpais", "BRASIL");
                        pgCom.Parameters.AddWithValue("dest_fone", dest_fone);
                        pgCom.Parameters.AddWithValue("dest_email", dest_email.Replace("'", "").Trim());
                        if (Destinatario.ind_ie_dest == -1)
                            pgCom.Parameters.AddWithValue("ind_ie_dest", DBNull.Value);
                        else
                            pgCom.Parameters.AddWithValue("ind_ie_dest", Destinatario.ind_ie_dest);
                        pgCom.Parameters.AddWithValue("tot_vbc", 0m);
                        pgCom.Parameters.AddWithValue("tot_vicms", 0m);
                        pgCom.Parameters.AddWithValue("tot_vicms_deson", 0m);
                        pgCom.Parameters.AddWithValue("tot_vbcst", 0m);
                        pgCom.Parameters.AddWithValue("tot_vst", 0m);
                        pgCom.Parameters.AddWithValue("tot_vprod", 0m);
                        pgCom.Parameters.AddWithValue("tot_vfrete", 0m);
                        pgCom.Parameters.AddWithValue("tot_vseg", 0m);
                        pgCom.Parameters.AddWithValue("tot_vdesc", 0m);
                        pgCom.Parameters.AddWithValue("tot_vii", 0m);
                        pgCom.Parameters.AddWithValue("tot_vipi", 0m);
                        pgCom.Parameters.AddWithValue("tot_vcofins", 0m);
                        pgCom.Parameters.AddWithValue("tot_voutros", 0m);
                        pgCom.Parameters.AddWithValue("tot_vnf", 0m);
                        pgCom.Parameters.AddWithValue("tot_vtot_trib", 0m);
                        // The customer's default carrier, when it has one.
                        if (Destinatario.transportadorpadrao != 0)
                            pgCom.Parameters.AddWithValue("transp_id", Destinatario.transportadorpadrao);
                        else
                            pgCom.Parameters.AddWithValue("transp_id", DBNull.Value);
                        if (string.IsNullOrEmpty(ModFrete))
                            pgCom.Parameters.AddWithValue("transp_modfrete", DBNull.Value);
                        else
                            pgCom.Parameters.AddWithValue("transp_modfrete", Convert.ToInt16(ModFrete.Substring(0, 1)));
                        pgCom.Parameters.AddWithValue("transp_qvol", 0);
                        pgCom.Parameters.AddWithValue("transp_pesol", 0m);
                        pgCom.Parameters.AddWithValue("transp_pesob", 0m);
                        pgCom.Parameters.AddWithValue("cobr_nfat", 0);
                        pgCom.Parameters.AddWithValue("cobr_vorig", 0m);
                        pgCom.Parameters.AddWithValue("cobr_vdesc", 0m);
                        pgCom.Parameters.AddWithValue("cobr_vliq", 0m);
                        if (infcpl.Equals(""))
                            pgCom.Parameters.AddWithValue("infcpl", DBNull.Value);
                        else
                            pgCom.Parameters.AddWithValue("infcpl", infcpl);
                        pgCom.Parameters.AddWithValue("tipo_cadastro", "C");
                        pgCom.Parameters.AddWithValue("id_usuario", SharedVariables.apps.id_user);
                        if (Destinatario.id_representante > 0)
                            pgCom.Parameters.AddWithValue("id_representante", Destinatario.id_representante);
                        else
                            pgCom.Parameters.AddWithValue("id_representante", DBNull.Value);
                        pgCom.Parameters.AddWithValue("comissao", 0m);

                        pgCom.ExecuteNonQuery();
                    }
                }

                int id_nfe = await s_NfeCab.SelectMaxID(StrConn);

                // The incoming invoice the new one returns goods of is recorded as its reference.
                if (id_nfe > 0 && id_nfe_entrada > 0)
                {
                    string Chave = await sChave.SelectChaveNFeEntrada(StrConn, id_nfe_entrada);
                    using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
                    {
                        Conex1.Open();
                        const string INSERT_REF = "insert into nfe_referenciada (id_nfe, chave_nfe, id_clifor, id_nfe_ref, tipo_nfe) values (@id_nfe, @chave_nfe, @id_clifor, @id_nfe_ref, @tipo_nfe)";
                        using (NpgsqlCommand pgCom = new NpgsqlCommand(INSERT_REF, Conex1))
                        {
                            pgCom.Parameters.AddWithValue("id_nfe", id_nfe);
                            pgCom.Parameters.AddWithValue("chave_nfe", Chave ?? "");
                            pgCom.Parameters.AddWithValue("id_clifor", id_clifor);
                            pgCom.Parameters.AddWithValue("id_nfe_ref", id_nfe_entrada);
                            pgCom.Parameters.AddWithValue("tipo_nfe", "E");
                            pgCom.ExecuteNonQuery();
                        }
                    }
                }
                return id_nfe;
            }
            catch (Exception ex)
            {
                email.EnviaErro("NFeInsertTelaOrcamento - AddCabecalho()", ex.ToString());
                MessageBox.Show(ex.ToString());
            }
            return 0;
        }

        /// <summary>
        /// Eight random digits for the invoice's numeric code (cNF), drawn as cadNFe draws them.
        /// </summary>
        private string cNF()
        {
            string num_a_converter = string.Empty;
            using (var oRand = System.Security.Cryptography.RandomNumberGenerator.Create())
            {
                byte[] sorteio = new byte[1];
                for (int i = 0; i < 8; i++)
                {
                    do
                    {
                        oRand.GetBytes(sorteio);
                    } while (sorteio[0] >= 250);
                    num_a_converter += (Convert.ToChar(48 + sorteio[0] % 10)).ToString();
                }
            }
            return num_a_converter;
        }
    }
}
