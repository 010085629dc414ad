/*
 * Writes the header row of an NFCe-model outgoing invoice for a final consumer. The header goes
 * either straight into PostgreSQL or, when the app runs in its web version, as JSON through a web
 * PDV client. GravarCab drives the flow: BuscaConfiguracao first reads the system settings
 * (environment, CSC pair, complementary text), then BuscaMeuCadastro loads the issuer's own
 * registration, first phone and e-mail into instance fields. Both ways of writing build the header
 * from those shared fields plus fixed defaults, with every tax, freight and billing total at zero.
 * The caller gets the new header id, or 0 when a step stops or fails.
 */
using EvreVik.Email;
using EvreVik.Selects;
using EvreVik.ViewModel;
using Npgsql;
using System;
using System.Threading.Tasks;
using System.Windows;
using ViewModel;

namespace EvreVik.sql_Insert
{
    /// <summary>
    /// As a Window it has an Owner, which BuscaMeuCadastro passes on to the registration dialog it
    /// opens. Its instance fields carry state from the two lookup methods into both ways of writing
    /// the header. Values from one GravarCab call therefore stay in place for the next call on the
    /// same instance unless they are overwritten.
    /// </summary>
    public class InsertCabNFCe : Window
    {
        /// <summary>
        /// Read by BuscaMeuCadastro for the issuer's phones; only the first one listed is used.
        /// </summary>
        private SelectFone s_Fone = new SelectFone();
        private App app = Application.Current as App;
        /// <summary>
        /// Web client used instead of the database when SharedVariables.apps.VersaoWeb is set; it
        /// receives the JSON built by CriaJSonCab.
        /// </summary>
        private classWebServiceRestFull.classWebPDV wPDV = new classWebServiceRestFull.classWebPDV();
        /// <summary>
        /// Read by BuscaMeuCadastro for the issuer's e-mails; only the first one listed is looked
        /// at.
        /// </summary>
        private SelectEmail s_Email = new SelectEmail();

        /// <summary>
        /// Provides the cNF value, which each of the two header paths requests on its own.
        /// </summary>
        SelectAuxNFe sAuxNFe = new SelectAuxNFe();
        /// <summary>
        /// Used by both catch blocks of GravarCab to send the full exception text.
        /// </summary>
        EnviaEmailSSL email = new EnviaEmailSSL();        
        SelectNfeCab s_NfeCab = new SelectNfeCab();
        SelectsClifor sClifor = new SelectsClifor();
        /// <summary>
        /// Supplies the Postgres error check used in GravarCab's outer catch and the JSON escaping
        /// used throughout CriaJSonCab.
        /// </summary>
        classAuxiliarTelas Aux = new classAuxiliarTelas();
        SelectAuxDiversos AuxDiv = new SelectAuxDiversos();
        /// <summary>
        /// Read by BuscaConfiguracao; its ListConfig is the source of the environment, the CSC pair
        /// and the complementary text.
        /// </summary>
        SelectConfigGerais sConfig = new SelectConfigGerais();

        /// <summary>
        /// These start as empty strings, so the Trim and Equals calls made on them later work even
        /// when the lookups leave them untouched. TipoOperacao keeps V and is written as pdv_tipo
        /// in both paths.
        /// </summary>
        string
            natOP = "",
            emi_im = "",
            emi_complemento = "",
            emi_email = "",
            emi_num = "",
            csc_token = "",
            uid_caixa = "",
            pdv_modo = "",
            TipoOperacao = "V"
            ;

        int
            id_produto = 0,
            id_nfe = 0,
            id_abertura_cx = 0
            ;

        /// <summary>
        /// InformCpl is filled by BuscaConfiguracao and becomes infcpl in both the insert and the
        /// JSON.
        /// </summary>
        string
            Chave = "",
            InformCpl = "",
            token_ibpt = "",
            TipoPermicao = "";

        /// <summary>
        /// CasasDecimais, id_csc and tipo_comercio are replaced by BuscaConfiguracao, and CFOP by
        /// BuscaMeuCadastro; the initial values only last until those calls run.
        /// </summary>
        int
            nfe_num_seq = 0,
            serie = 0,
            CFOP = 0,
            CasasDecimais = 2,
            id_csc = 0,
            idDoCaixa = 0,
            id_controle = 0,
            tipo_comercio = (int)Enumeradores.ClassEnum.tipo_comercio.Outros,
            pet_id_grupo_racao = 0;

        /// <summary>
        /// Set to true by BuscaConfiguracao when the chosen CSC token is blank. Once true, nothing
        /// in this class sets it back. While it is true, BuscaMeuCadastro skips the
        /// nature-of-operation check.
        /// </summary>
        bool ModoLite = false;

        decimal
            ValTotProd = 0,
            VrlAbertura = 0,
            QtdInicial = 1,
            prc_prc_cashback = 0;

        /// <summary>
        /// Issuer data, null until BuscaMeuCadastro fills it from the own registration. GravarCab
        /// and CriaJSonCab trim several of these, so both depend on that method having returned
        /// true first.
        /// </summary>
        string
            emi_fone,
            emi_cnpj,
            emi_xnome,
            emi_xfantasia,
            emi_logradouro,
            emi_bairro,
            emi_cidade,
            emi_uf,
            emi_cep,
            emi_xpais,
            emi_ie;


        /// <summary>
        /// cuf, tpamb and modelo go into the header unchanged. tpamb also decides in
        /// BuscaConfiguracao which CSC pair is used.
        /// </summary>
        int
            emi_ibge,
            cuf,
            emi_crt,
            emi_cnae,
            tpamb,
            modelo,
            emi_idpais;

        /// <summary>
        /// Both dates are set in BuscaMeuCadastro. GravarCab then sets data_emissao again just
        /// before writing.
        /// </summary>
        DateTime
            data_emissao,
            data_saida;

        /// <summary>
        /// Returns the new nfe_cabecalho id, or 0 when the own registration is missing or
        /// incomplete or the write fails. id_clifor and RazaoSocial fill the recipient id and name.
        /// id_user_web, when not 0, takes over id_usuario and fills pdv_nome_cliente. In the web
        /// path none of the three parameters is used, since CriaJSonCab takes no arguments.
        /// </summary>
        public async Task<int> GravarCab(int id_clifor, string RazaoSocial, int id_user_web = 0)
        {
            // Must run before BuscaMeuCadastro, because that method reads ModoLite, which this
            // call sets. Its bool result is not checked.
            await this.BuscaConfiguracao();

            // A false result means either no own registration row came back, or the nature of
            // operation was empty and the registration dialog was shown. In both cases nothing is
            // written.
            if (!await this.BuscaMeuCadastro())
                return 0;

            // Overwrites the time set in BuscaMeuCadastro, so the emission time is taken after the
            // lookups, close to the write.
            data_emissao = DateTime.Now;

            // In the web version the header goes to the web PDV client and whatever id it returns
            // is passed back unchanged. No database connection is opened.
            if (SharedVariables.apps.VersaoWeb)
            {
                return await wPDV.GravarCab(CriaJSonCab());
            }

            #region InsertItem

            try
            {
                // The using blocks close the connection and dispose the command on every exit,
                // including the returns inside them.
                using (var Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
                {
                    // A failure to open the connection is outside the inner try, so it goes
                    // straight to the outer catch.
                    Conex1.Open();

                    // The column list and the VALUES list are matched by position, so they must
                    // keep the same order and count. The returning id clause is what makes
                    // ExecuteScalar yield the new row's key.
                    var INSERT = "insert into nfe_cabecalho (" +
                                "cuf, cnf, tpamb, tipo_nf, modelo, tpimp, cfop_nf, desc_cfop," +
                                "nat_operacao,indpag," +
                                "fin_nfe, ref_nfe, ind_final," +
                                "ind_pres, id_dest, " +
                                "data_emissao, data_saida," +
                                "emi_cnpj, emi_xnome,emi_xfantasia, emi_logradouro, emi_num, emi_complemento, emi_bairro, emi_ibge," +
                                "emi_cidade,emi_uf,emi_cep, emi_idpais, emi_xpais, emi_fone, emi_email, emi_ie," +
                                "emi_im, emi_crt, emi_cnae, id_destinatario,dest_razao_social,dest_nome_fantasia,dest_cnpj_cpf,dest_ie, dest_im," +
                                "dest_logradouro, dest_numero, dest_complemento, dest_bairro, dest_cep,dest_uf, dest_ibge,dest_cidade," +
                                "dest_cpais,dest_xpais,dest_fone,dest_email," +
                                "ind_ie_dest, tot_vbc,tot_vicms, tot_vicms_deson, tot_vbcst, tot_vst,tot_vprod,tot_vfrete,tot_vseg,tot_vdesc,tot_vii, " +
                                "tot_vipi,tot_vcofins, tot_voutros, tot_vnf, tot_vtot_trib, transp_id, transp_modfrete, transp_cnpj, transp_xname," +
                                "transp_ie,transp_ender,transp_xmun,transp_uf,transp_placa, transp_placa_uf, transp_rntc," +
                                "transp_qvol, transp_especie, transp_pesol, transp_pesob," +
                                "cobr_nfat,cobr_vorig, cobr_vdesc, cobr_vliq, infcpl, " +
                                "tipo_cadastro, infadfisco, " +
                                "id_usuario, id_csc, csc_token, pdv_tipo, pdv_nome_cliente )  values ( " +
                                "@cuf, @cnf, @tpamb, @tipo_nf, @modelo, @tpimp, @cfop_nf, @desc_cfop, " +
                                "@nat_operacao,@indpag, @fin_nfe, @ref_nfe, @ind_final," +
                                "@ind_pres, @id_dest, @data_emissao, @data_saida, " +
                                "@emi_cnpj, @emi_xnome, @emi_xfantasia, @emi_logradouro, @emi_num, @emi_complemento, @emi_bairro, @emi_ibge, " +
                                "@emi_cidade, @emi_uf, @emi_cep, @emi_idpais, @emi_xpais, @emi_fone, @emi_email, @emi_ie," +
                                "@emi_im, @emi_crt,@emi_cnae, @id_destinatario, @dest_razao_social, @dest_nome_fantasia, @dest_cnpj_cpf, " +
                                "@dest_ie, @dest_im, @dest_logradouro, @dest_numero, @dest_complemento, @dest_bairro, @dest_cep, " +
                                "@dest_uf, @dest_ibge, @dest_cidade, @dest_cpais, @dest_xpais, @dest_fone, @dest_email, " +
                                "@ind_ie_dest, @tot_vbc, @tot_vicms, @tot_vicms_deson, @tot_vbcst, @tot_vst, @tot_vprod," +
                                "@tot_vfrete, @tot_vseg, @tot_vdesc, @tot_vii, @tot_vipi, @tot_vcofins, @tot_voutros, @tot_vnf, @tot_vtot_trib," +
                                "@transp_id, @transp_modfrete, @transp_cnpj, @transp_xname, @transp_ie, @transp_ender, @transp_xmun, @transp_uf," +
                                "@transp_placa, @transp_placa_uf, @transp_rntc, @transp_qvol, @transp_especie, @transp_pesol, @transp_pesob," +
                                "@cobr_nfat,@cobr_vorig, @cobr_vdesc, @cobr_vliq, @infcpl, " +
                                "@tipo_cadastro, @infadfisco, " +
                                "@id_usuario, @id_csc, @csc_token, @pdv_tipo, @pdv_nome_cliente) returning id";

                    // Parameters are bound by name, so the order of the AddWithValue calls below
                    // does not have to follow the SQL text.
                    using (var pgCom = new NpgsqlCommand(INSERT, Conex1))
                    {
                        pgCom.Parameters.AddWithValue("cuf", cuf);
                        // cNF is requested here and again in CriaJSonCab, so each path gets its
                        // own value.
                        pgCom.Parameters.AddWithValue("cnf", sAuxNFe.cNF());
                        pgCom.Parameters.AddWithValue("tpamb", tpamb);
                        pgCom.Parameters.AddWithValue("tipo_nf", (int)classTipoNota.TipoNota.Saida);
                        pgCom.Parameters.AddWithValue("modelo", modelo); // 55 => Nfe / 65 => Nfce / 57 => CTe
                        pgCom.Parameters.AddWithValue("tpimp", (int)classTipoDanfe.TipoDANFE.DANFE_NFCe);
                        // Values the header does not fill yet are passed as DBNull, so the column
                        // is stored as NULL rather than as an empty string or zero.
                        pgCom.Parameters.AddWithValue("indpag", DBNull.Value);
                        pgCom.Parameters.AddWithValue("fin_nfe", (int)classTipoFinalidade.ValorFinalidade.Normal);
                        pgCom.Parameters.AddWithValue("ind_final", (int)classFinalidadeConsumidor.ValorFinalCons.ConsumidorFinal);
                        pgCom.Parameters.AddWithValue("ref_nfe", DBNull.Value);
                        pgCom.Parameters.AddWithValue("ind_pres", (int)classPresencaComprador.TpPres.PresencialPessoalmente);
                        pgCom.Parameters.AddWithValue("id_dest", (int)classDestinoOperacao.IdDestino.OpInterna);
                        pgCom.Parameters.AddWithValue("cfop_nf", DBNull.Value);
                        pgCom.Parameters.AddWithValue("desc_cfop", DBNull.Value);
                        pgCom.Parameters.AddWithValue("nat_operacao", natOP); // Descrição NOP
                        pgCom.Parameters.AddWithValue("data_emissao", data_emissao);
                        pgCom.Parameters.AddWithValue("data_saida", data_saida);
                        pgCom.Parameters.AddWithValue("emi_cnpj", emi_cnpj); // CNPJ Emitente 
                        // Exceptions raised while building parameters, such as Trim on a null
                        // field, are outside the inner try, so the outer catch handles them.
                        pgCom.Parameters.AddWithValue("emi_xnome", emi_xnome.Trim()); // Nome Emitente
                        pgCom.Parameters.AddWithValue("emi_xfantasia", emi_xfantasia.Trim()); // Nome Fantasia
                        pgCom.Parameters.AddWithValue("emi_logradouro", emi_logradouro.Trim()); // Logradouro
                        pgCom.Parameters.AddWithValue("emi_num", emi_num.Trim()); // Número
                        pgCom.Parameters.AddWithValue("emi_complemento", emi_complemento.Trim()); // Complemento Endereço
                        pgCom.Parameters.AddWithValue("emi_bairro", emi_bairro.Trim()); // Bairro Emitente
                        pgCom.Parameters.AddWithValue("emi_ibge", emi_ibge); // Código Mun do ibge - Tabela
                        pgCom.Parameters.AddWithValue("emi_cidade", emi_cidade.Trim()); // Cidade Emitente
                        pgCom.Parameters.AddWithValue("emi_uf", emi_uf); // Estado Emitente
                        pgCom.Parameters.AddWithValue("emi_cep", emi_cep); // CEP
                        pgCom.Parameters.AddWithValue("emi_idpais", emi_idpais);
                        pgCom.Parameters.AddWithValue("emi_xpais", emi_xpais); // Nome Pais
                        // An issuer without a phone keeps emi_fone null or empty, and the column
                        // is stored as NULL.
                        if (string.IsNullOrEmpty(emi_fone))
                            pgCom.Parameters.AddWithValue("emi_fone", DBNull.Value);
                        else
                            pgCom.Parameters.AddWithValue("emi_fone", emi_fone);
                        // Both the empty string and the literal text null count as missing and are
                        // stored as NULL; emi_im below follows the same rule.
                        if (emi_email.Equals("") || emi_email.Equals("null"))
                            pgCom.Parameters.AddWithValue("emi_email", DBNull.Value);
                        else
                            pgCom.Parameters.AddWithValue("emi_email", emi_email);
                        pgCom.Parameters.AddWithValue("emi_ie", emi_ie); // IE Empresa                        
                        pgCom.Parameters.AddWithValue("emi_crt", emi_crt);
                        if (emi_im.Equals("") || emi_im.Equals("null"))
                            pgCom.Parameters.AddWithValue("emi_im", DBNull.Value);
                        else
                            pgCom.Parameters.AddWithValue("emi_im", emi_im);
                        pgCom.Parameters.AddWithValue("emi_cnae", emi_cnae);
                        // Only the recipient id and name are recorded. Every other recipient
                        // column is NULL, and the indicator further down marks a non-contributor.
                        pgCom.Parameters.AddWithValue("id_destinatario", id_clifor);
                        pgCom.Parameters.AddWithValue("dest_razao_social", RazaoSocial);
                        pgCom.Parameters.AddWithValue("dest_nome_fantasia", DBNull.Value);
                        pgCom.Parameters.AddWithValue("dest_cnpj_cpf", DBNull.Value);
                        pgCom.Parameters.AddWithValue("dest_ie", DBNull.Value);
                        pgCom.Parameters.AddWithValue("dest_im", DBNull.Value); // NULL
                        pgCom.Parameters.AddWithValue("dest_logradouro", DBNull.Value); // NULL
                        pgCom.Parameters.AddWithValue("dest_numero", DBNull.Value); // NULL
                        pgCom.Parameters.AddWithValue("dest_complemento", DBNull.Value); // NULL
                        pgCom.Parameters.AddWithValue("dest_bairro", DBNull.Value); // NULL
                        pgCom.Parameters.AddWithValue("dest_cep", DBNull.Value); // NULL
                        pgCom.Parameters.AddWithValue("dest_uf", DBNull.Value); // NULL
                        pgCom.Parameters.AddWithValue("dest_ibge", DBNull.Value); // NULL
                        pgCom.Parameters.AddWithValue("dest_cidade", DBNull.Value); // NULL
                        pgCom.Parameters.AddWithValue("dest_cpais", DBNull.Value); // NULL
                        pgCom.Parameters.AddWithValue("dest_xpais", DBNull.Value); // NULL
                        pgCom.Parameters.AddWithValue("dest_fone", DBNull.Value); // NULL
                        pgCom.Parameters.AddWithValue("dest_email", DBNull.Value); // NULL
                        pgCom.Parameters.AddWithValue("ind_ie_dest", (int)classIndicadorIEDestinatario.TipoIndIEDest.NaoContribuinte);
                        // All totals start at zero here; nothing in this class updates them after
                        // the header is written.
                        pgCom.Parameters.AddWithValue("tot_vbc", 0);
                        pgCom.Parameters.AddWithValue("tot_vicms", 0);
                        pgCom.Parameters.AddWithValue("tot_vicms_deson", 0);
                        pgCom.Parameters.AddWithValue("tot_vbcst", 0);
                        pgCom.Parameters.AddWithValue("tot_vst", 0);
                        pgCom.Parameters.AddWithValue("tot_vprod", 0);
                        pgCom.Parameters.AddWithValue("tot_vfrete", 0);
                        pgCom.Parameters.AddWithValue("tot_vseg", 0);
                        pgCom.Parameters.AddWithValue("tot_vdesc", 0);
                        pgCom.Parameters.AddWithValue("tot_vii", 0);
                        pgCom.Parameters.AddWithValue("tot_vipi", 0);
                        pgCom.Parameters.AddWithValue("tot_vcofins", 0);
                        pgCom.Parameters.AddWithValue("tot_voutros", 0);
                        pgCom.Parameters.AddWithValue("tot_vicms_deson", 0);
                        pgCom.Parameters.AddWithValue("tot_vnf", 0);
                        pgCom.Parameters.AddWithValue("tot_vtot_trib", 0);
                        pgCom.Parameters.AddWithValue("transp_id", DBNull.Value); // NULL
                        // Freight mode is fixed to no transport, and the carrier columns that
                        // follow are NULL or zero to match.
                        pgCom.Parameters.AddWithValue("transp_modfrete", (int)classModalidadeFrete.TipoModFrete.semTransporte);
                        pgCom.Parameters.AddWithValue("transp_cnpj", DBNull.Value); // NULL
                        pgCom.Parameters.AddWithValue("transp_xname", DBNull.Value); // NULL
                        pgCom.Parameters.AddWithValue("transp_ie", DBNull.Value); // NULL
                        pgCom.Parameters.AddWithValue("transp_ender", DBNull.Value); // NULL
                        pgCom.Parameters.AddWithValue("transp_xmun", DBNull.Value); // NULL
                        pgCom.Parameters.AddWithValue("transp_uf", DBNull.Value); // NULL
                        pgCom.Parameters.AddWithValue("transp_placa", DBNull.Value); // NULL
                        pgCom.Parameters.AddWithValue("transp_placa_uf", DBNull.Value); // NULL
                        pgCom.Parameters.AddWithValue("transp_rntc", DBNull.Value); // NULL
                        pgCom.Parameters.AddWithValue("transp_qvol", 0);
                        pgCom.Parameters.AddWithValue("transp_especie", DBNull.Value); // NULL
                        pgCom.Parameters.AddWithValue("transp_pesol", 0);
                        pgCom.Parameters.AddWithValue("transp_pesob", 0);
                        pgCom.Parameters.AddWithValue("cobr_nfat", 0);
                        pgCom.Parameters.AddWithValue("cobr_vorig", 0);
                        pgCom.Parameters.AddWithValue("cobr_vdesc", 0);
                        pgCom.Parameters.AddWithValue("cobr_vliq", 0);
                        pgCom.Parameters.AddWithValue("infcpl", InformCpl);
                        pgCom.Parameters.AddWithValue("tipo_cadastro", "C");
                        pgCom.Parameters.AddWithValue("infadfisco", DBNull.Value);
                        // User precedence is id_user_web if it is not 0, else id_user_pdv if it is
                        // not 0, else id_user. With id_user_web 0, id_user_pdv 0 and id_user 7,
                        // the value is 7. With id_user_web 12, it is 12 whatever the other two
                        // hold.
                        pgCom.Parameters.AddWithValue("id_usuario", id_user_web == 0 ? (SharedVariables.apps.id_user_pdv == 0 ? SharedVariables.apps.id_user : SharedVariables.apps.id_user_pdv) : id_user_web);
                        pgCom.Parameters.AddWithValue("id_csc", id_csc);
                        pgCom.Parameters.AddWithValue("csc_token", csc_token);
                        pgCom.Parameters.AddWithValue("pdv_tipo", TipoOperacao);
                        // pdv_nome_cliente only carries RazaoSocial when the call comes with a web
                        // user id; otherwise it is NULL.
                        if (id_user_web == 0) pgCom.Parameters.AddWithValue("pdv_nome_cliente", DBNull.Value); else pgCom.Parameters.AddWithValue("pdv_nome_cliente", RazaoSocial);

                        try
                        {
                            // The insert returns the new header id itself, so a header another
                            // terminal inserts at the same moment is never taken for this one.
                            return Convert.ToInt32(pgCom.ExecuteScalar());
                        }
                        catch (Exception ex)
                        {
                            // A failed insert is e-mailed and shown in full. Control then falls
                            // through to the return 0 below.
                            email.EnviaErro("NFCe - Gravar()", ex.ToString());
                            MessageBox.Show(ex.ToString());
                        }

                    }

                    // Reached only after the inner catch has handled a failed insert.
                    return 0;
                }
            }
            catch (Exception ex)
            {
                // MessagemErrosPostgres receives the whole exception text. When it returns true,
                // no e-mail or message box is raised here.
                if (!Aux.MessagemErrosPostgres(ex.ToString()))
                {
                    email.EnviaErro("NFCe - Gravar()", ex.ToString());
                    MessageBox.Show(ex.ToString());
                }

                // The caller gets the same 0 as for a missing registration, so the two cases
                // cannot be told apart from the result.
                return 0;
            }
            #endregion
        }

        /// <summary>
        /// Builds the same header as the insert, as a JSON array holding one object for the web PDV
        /// client. Every value is written as a JSON string: numbers are quoted, and absent fields
        /// carry the text null in quotes, not a JSON null. Free text goes through Aux.EscapaJson.
        /// Field values come from the latest BuscaConfiguracao and BuscaMeuCadastro calls.
        /// </summary>
        string CriaJSonCab()
        {
            try
            {
                // Dates use DateTime.ToString(), so their text follows the machine's current
                // culture. Unlike the database path, id_destinatario and dest_razao_social are
                // sent as null and pdv_nome_cliente is not sent. id_usuario only falls back
                // between id_user_pdv and id_user.
                return "[" +
                        "{" +
                            "\"cuf\":\"" + cuf.ToString() + "\"," +
                            "\"cnf\":\"" + sAuxNFe.cNF() + "\"," +
                            "\"tpamb\":\"" + tpamb.ToString() + "\"," +
                            "\"tipo_nf\":\"" + 1.ToString() + "\"," +
                            "\"modelo\":\"" + modelo.ToString() + "\"," +
                            "\"tpimp\":\"" + ((int)classTipoDanfe.TipoDANFE.DANFE_NFCe).ToString() + "\"," +
                            "\"indpag\":\"" + "null" + "\"," +
                            "\"fin_nfe\":\"" + ((int)classTipoFinalidade.ValorFinalidade.Normal).ToString() + "\"," +
                            "\"ind_final\":\"" + ((int)classFinalidadeConsumidor.ValorFinalCons.ConsumidorFinal).ToString() + "\"," +
                            "\"ref_nfe\":\"" + "null" + "\"," +
                            "\"ind_pres\":\"" + ((int)classPresencaComprador.TpPres.PresencialPessoalmente).ToString() + "\"," +
                            "\"id_dest\":\"" + ((int)classDestinoOperacao.IdDestino.OpInterna).ToString() + "\"," +
                            "\"cfop_nf\":\"" + "null" + "\"," +
                            "\"desc_cfop\":\"" + "null" + "\"," +
                            "\"nat_operacao\":\"" + Aux.EscapaJson(natOP) + "\"," +
                            "\"data_emissao\":\"" + data_emissao.ToString() + "\"," +
                            "\"data_saida\":\"" + data_saida.ToString() + "\"," +
                            "\"emi_cnpj\":\"" + Aux.EscapaJson(emi_cnpj) + "\"," +
                            "\"emi_xnome\":\"" + Aux.EscapaJson(emi_xnome.Trim()) + "\"," +
                            "\"emi_xfantasia\":\"" + Aux.EscapaJson(emi_xfantasia.Trim()) + "\"," +
                            "\"emi_logradouro\":\"" + Aux.EscapaJson(emi_logradouro.Trim()) + "\"," +
                            "\"emi_num\":\"" + Aux.EscapaJson(emi_num.Trim()) + "\"," +
                            "\"emi_complemento\":\"" + Aux.EscapaJson(emi_complemento.Trim()) + "\"," +
                            "\"emi_bairro\":\"" + Aux.EscapaJson(emi_bairro.Trim()) + "\"," +
                            "\"emi_ibge\":\"" + emi_ibge.ToString() + "\"," +
                            "\"emi_cidade\":\"" + Aux.EscapaJson(emi_cidade.Trim()) + "\"," +
                            "\"emi_uf\":\"" + Aux.EscapaJson(emi_uf) + "\"," +
                            "\"emi_cep\":\"" + Aux.EscapaJson(emi_cep) + "\"," +
                            "\"emi_idpais\":\"" + emi_idpais.ToString() + "\"," +
                            "\"emi_xpais\":\"" + Aux.EscapaJson(emi_xpais) + "\"," +
                            "\"emi_fone\":\"" + Aux.EscapaJson(emi_fone) + "\"," +
                            "\"emi_email\":\"" + (string.IsNullOrEmpty(emi_email) ? "null" : Aux.EscapaJson(emi_email)) + "\"," +
                            "\"emi_ie\":\"" + Aux.EscapaJson(emi_ie) + "\"," +
                            "\"emi_crt\":\"" + emi_crt.ToString() + "\"," +
                            "\"emi_im\":\"" + (string.IsNullOrEmpty(emi_im) ? "null" : Aux.EscapaJson(emi_im)) + "\"," +
                            "\"emi_cnae\":\"" + emi_cnae.ToString() + "\"," +
                            "\"id_destinatario\":\"" + "null" + "\"," +
                            "\"dest_razao_social\":\"" + "null" + "\"," +
                            "\"dest_nome_fantasia\":\"" + "null" + "\"," +
                            "\"dest_cnpj_cpf\":\"" + "null" + "\"," +
                            "\"dest_ie\":\"" + "null" + "\"," +
                            "\"dest_im\":\"" + "null" + "\"," +
                            "\"dest_logradouro\":\"" + "null" + "\"," +
                            "\"dest_numero\":\"" + "null" + "\"," +
                            "\"dest_complemento\":\"" + "null" + "\"," +
                            "\"dest_bairro\":\"" + "null" + "\"," +
                            "\"dest_cep\":\"" + "null" + "\"," +
                            "\"dest_uf\":\"" + "null" + "\"," +
                            "\"dest_ibge\":\"" + "null" + "\"," +
                            "\"dest_cidade\":\"" + "null" + "\"," +
                            "\"dest_cpais\":\"" + "null" + "\"," +
                            "\"dest_xpais\":\"" + "null" + "\"," +
                            "\"dest_fone\":\"" + "null" + "\"," +
                            "\"dest_email\":\"" + "null" + "\"," +
                            "\"ind_ie_dest\":\"" + "9" + "\"," +
                            "\"tot_vbc\":\"" + "0" + "\"," +
                            "\"tot_vicms\":\"" + "0" + "\"," +
                            "\"tot_vicms_deson\":\"" + "0" + "\"," +
                            "\"tot_vbcst\":\"" + "0" + "\"," +
                            "\"tot_vst\":\"" + "0" + "\"," +
                            "\"tot_vprod\":\"" + "0" + "\"," +
                            "\"tot_vfrete\":\"" + "0" + "\"," +
                            "\"tot_vseg\":\"" + "0" + "\"," +
                            "\"tot_vdesc\":\"" + "0" + "\"," +
                            "\"tot_vii\":\"" + "0" + "\"," +
                            "\"tot_vipi\":\"" + "0" + "\"," +
                            "\"tot_vcofins\":\"" + "0" + "\"," +
                            "\"tot_voutros\":\"" + "0" + "\"," +
                            "\"tot_vicms_deson\":\"" + "0" + "\"," +
                            "\"tot_vnf\":\"" + "0" + "\"," +
                            "\"tot_vtot_trib\":\"" + "0" + "\"," +
                            "\"transp_id\":\"" + "null" + "\"," +
                            "\"transp_modfrete\":\"" + "9" + "\"," +
                            "\"transp_cnpj\":\"" + "null" + "\"," +
                            "\"transp_xname\":\"" + "null" + "\"," +
                            "\"transp_ie\":\"" + "null" + "\"," +
                            "\"transp_ender\":\"" + "null" + "\"," +
                            "\"transp_xmun\":\"" + "null" + "\"," +
                            "\"transp_uf\":\"" + "null" + "\"," +
                            "\"transp_placa\":\"" + "null" + "\"," +
                            "\"transp_placa_uf\":\"" + "null" + "\"," +
                            "\"transp_rntc\":\"" + "null" + "\"," +
                            "\"transp_qvol\":\"" + "0" + "\"," +
                            "\"transp_especie\":\"" + "null" + "\"," +
                            "\"transp_pesol\":\"" + "0" + "\"," +
                            "\"transp_pesob\":\"" + "0" + "\"," +
                            "\"cobr_nfat\":\"" + "0" + "\"," +
                            "\"cobr_vorig\":\"" + "0" + "\"," +
                            "\"cobr_vdesc\":\"" + "0" + "\"," +
                            "\"cobr_vliq\":\"" + "0" + "\"," +
                            "\"infcpl\":\"" + Aux.EscapaJson(InformCpl) + "\"," +
                            "\"tipo_cadastro\":\"" + "C" + "\"," +
                            "\"infadfisco\":\"" + "null" + "\"," +
                            "\"id_usuario\":\"" + (SharedVariables.apps.id_user_pdv == 0 ? SharedVariables.apps.id_user : SharedVariables.apps.id_user_pdv).ToString() + "\"," +
                            "\"id_csc\":\"" + id_csc.ToString() + "\"," +
                            "\"csc_token\":\"" + Aux.EscapaJson(csc_token) + "\"," +
                            "\"pdv_tipo\":\"" + Aux.EscapaJson(TipoOperacao) + "\"" +
                        "}" +
                "]";
            }
            catch (Exception)
            { }

            // Reached only when building the string threw. The web client then receives an empty
            // string instead of JSON.
            return "";
        }

        /// <summary>
        /// Loads the system configuration and copies it into fields. With several rows each one
        /// overwrites the previous, so the last row wins; with none, the fields keep their
        /// defaults. It returns true in every case.
        /// </summary>
        async Task<bool> BuscaConfiguracao()
        {
            await sConfig.BuscaConfigSitema(SharedVariables.apps.StrConn);

            foreach (var item in sConfig.ListConfig)
            {
                CasasDecimais = item.casas_decimal;
                tpamb = item.tpamb;

                // The environment picks the CSC pair: production uses id_csc and csc_token, and
                // any other tpamb value uses the homologation pair.
                if (tpamb == (int)classTipoAmbiente.ValorAmbiente.Producao)
                {
                    id_csc = item.id_csc;
                    csc_token = item.csc_token;
                }
                else
                {
                    id_csc = item.id_csc_homo;
                    csc_token = item.csc_token_homo;
                }

                // This text becomes infcpl in both the insert and the JSON.
                InformCpl = item.infcpl;
                tipo_comercio = item.tipo_comercio;
                token_ibpt = item.token_ibpt;

                prc_prc_cashback = item.prc_cashback;

                // A token that is blank after trimming, such as two spaces, switches on ModoLite.
                // A non-empty token leaves ModoLite as it was, so it is never switched back off
                // here.
                if (string.IsNullOrEmpty(csc_token.Trim()))
                    ModoLite = true;

            }

            return true;
        }

        /// <summary>
        /// Reads the own registration (type M), fills the issuer fields from the first row and
        /// returns true. An empty list returns false without any message, and GravarCab then writes
        /// nothing.
        /// </summary>
        async Task<bool> BuscaMeuCadastro()
        {
            await sClifor.ListaClifor(SharedVariables.apps.StrConn, "M", "SEM_BUSCA", "");

            foreach (var item in sClifor.ListClifor)
            {
                // The nature-of-operation check only applies when TipoVersao is not L and ModoLite
                // is off. In those two cases an empty nat_operacao is written as it is.
                if (!SharedVariables.apps.TipoVersao.Equals("L") && !ModoLite)
                {
                    if (string.IsNullOrEmpty(item.nat_operacao))
                    {
                        MessageBox.Show("Para usar o Frente de Caixa você precisa antes cadastra uma Natureza de Operação. " +
                            "Cadastre a Natureza da Operação em Meu cadastro e tente novamente.",
                            "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                        // Opens the registration window modally with the same owner, in
                        // own-registration mode, on the second tab, with the nature-of-operation
                        // field focused and selected. After the window closes the method still
                        // returns false, so the sale has to be started again to pick up the new
                        // value.
                        cad_clifor MeuCadastro = new cad_clifor { Owner = this.Owner };
                        MeuCadastro._myTag("M"); // Tag é Para Modo Meu Cadastro
                        MeuCadastro.Width = 570;
                        MeuCadastro.myCadCifor.Title = "Meu Cadastro";
                        MeuCadastro.ResizeMode = ResizeMode.NoResize;
                        MeuCadastro.HabilitaEdicao();
                        MeuCadastro.TabCadastros.SelectedIndex = 1;
                        MeuCadastro.edtNatOperacao.Focus();
                        MeuCadastro.edtNatOperacao.SelectAll();
                        MeuCadastro.ShowDialog();
                        
                        return false;
                    }
                }

                // From here the row is copied into fields. modelo is always the NFCe model,
                // whatever the row holds.
                cuf = item.uf_ibge;
                modelo = (int)classModeloDanfe.Modelo.DANFE_NFCe;
                data_emissao = DateTime.Now;
                data_saida = DateTime.Now;
                // Dots, dashes and slashes are removed, so 12.345.678/0001-90 becomes
                // 12345678000190.
                emi_cnpj = item.cnpj_cpf.Replace(".", "").Replace("-", "").Replace("/", "");
                emi_xnome = item.razaosocial;
                emi_xfantasia = item.nomefantasia;
                emi_logradouro = item.logradouro;
                // An empty number leaves emi_num as it was: "" on a first call, or the value from
                // an earlier call on this instance.
                if (!item.numero.Equals(""))
                    emi_num = item.numero;
                emi_bairro = item.bairro;
                emi_ibge = item.codcidade;
                emi_cidade = item.cidade;
                emi_uf = item.uf;
                emi_cep = item.cep;
                emi_idpais = (int)classCodPaisBacen.Pais.Brasil;
                emi_xpais = "BRASIL";
                emi_ie = item.inscricao_ci;
                emi_im = item.inscricao_municipal;
                emi_crt = item.crt;
                emi_cnae = item.ramoatividade;
                emi_complemento = item.complemento;
                CFOP = item.cfop;               

                // natOP can still be empty here when the check above was skipped.
                natOP = item.nat_operacao;

                //fone
                await s_Fone.ListaFone(SharedVariables.apps.StrConn, item.id_clifor, -1);
                // Only the first phone is used. A ddd of 11 with numerofone 9.8765-4321 gives
                // 11987654321. With no phone, emi_fone is left unchanged.
                foreach (var f in s_Fone.ListFone)
                {
                    emi_fone = f.ddd + f.numerofone.Replace(".", "").Replace("-", "");
                    break;
                }

                //e-mail
                await s_Email.ListaEmail(SharedVariables.apps.StrConn, item.id_clifor);
                // Only the first e-mail is looked at. If its email_nfe flag is false, the loop
                // ends without setting emi_email, even when a later address has the flag set.
                foreach (var f in s_Email.ListEmail)
                {
                    if (!f.email_nfe)
                    { break; }
                    else
                    {
                        emi_email = f.email;
                        break;
                    }
                }

                // Returning inside the loop means only the first registration row is ever used.
                return true;

            }

            // Reached only when the own registration list is empty.
            return false;
        }
    }
}
