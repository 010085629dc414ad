/*
 * Reads rows of the clifor table from PostgreSQL through Npgsql and turns them into
 * classListClifor objects. When SharedVariables.apps.VersaoWeb is set, it passes the same Tag,
 * TipoBusca and Parametro to a web client instead. ListaClifor builds one of five SELECT texts
 * from a Tag filter and a search mode, reads each row with defaults for nullable columns, and
 * stores the result in the ListClifor property before returning it. The smaller methods each open
 * their own connection from the string they are given and return one id or cashback value, with 0
 * meaning both "nothing found" and "failed". Each public method catches its exceptions, emails
 * those that MessagemErrosPostgres does not recognise, and then returns normally.
 */
using Npgsql;

using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Threading.Tasks;

using ViewModel;

namespace EvreVik.Selects
{
    /// <summary>
    /// Holds no connection between calls: every method opens and disposes its own NpgsqlConnection
    /// from the StrCnn argument. The only state kept across calls is ListClifor.
    /// </summary>
    public class SelectsClifor
    {
        /// <summary>
        /// Used in every catch block to email the method name and the full exception text when the
        /// error is not one MessagemErrosPostgres recognises.
        /// </summary>
        Email.EnviaEmailSSL e_email = new Email.EnviaEmailSSL();
        /// <summary>
        /// Its MessagemErrosPostgres result decides whether a caught exception is emailed. A true
        /// result suppresses the email.
        /// </summary>
        private classAuxiliarTelas Aux = new classAuxiliarTelas();
        /// <summary>
        /// The as-cast yields null instead of throwing when the running WPF application object is
        /// not of type App.
        /// </summary>
        private App app = System.Windows.Application.Current as App;
        /// <summary>
        /// Each call to ListaClifor replaces this collection, and the method returns the same
        /// reference. Callers that share one SelectsClifor instance therefore see the most recent
        /// result.
        /// </summary>
        public ObservableCollection<ViewModel.classListClifor> ListClifor { get; set; }

        /// <summary>
        /// Returns the clifor rows chosen by Tag (which cad_* flag or special id) and TipoBusca
        /// (SEM_BUSCA, ID, CNPJ-CPF, NOME or CNPJ_LIKE), using Parametro as the single bound value.
        /// Because the method has no await on the database path, that path runs synchronously on
        /// the caller's thread and returns an already completed Task. Errors are swallowed, so the
        /// caller always gets a collection reference back and never an exception.
        /// </summary>
        public async Task<ObservableCollection<ViewModel.classListClifor>> ListaClifor(String StrCnn, String Tag, String TipoBusca, String Parametro)
        {
            classWebServiceRestFull.webCliforList w_clifor = new classWebServiceRestFull.webCliforList();
            // In web mode StrCnn is not used. The result comes entirely from
            // webCliforList.ListaClifor, and no SQL below runs.
            if(SharedVariables.apps.VersaoWeb)
            {
                ListClifor = new ObservableCollection<ViewModel.classListClifor>();
                ListClifor = await w_clifor.ListaClifor(Tag, TipoBusca, Parametro);
                return ListClifor;
            }
            
            // Stays the empty string if TipoBusca matches none of the five modes, because no
            // branch below assigns it.
            string SelectClifor = "";
            try
            {

                // Default filter for any Tag not listed below, including an empty one: rows where
                // cad_cliente is true, with id_clifor above -1. The comparisons are
                // case-sensitive, so "c" falls to this default rather than to "C".
                string SqlWhere = "cad_cliente = true and id_clifor > '-1'";

                // Each Tag swaps the whole filter. For example, "F" keeps suppliers with id_clifor
                // above -2, and "M" and "MC" select the single rows with id -1 and -2 regardless
                // of the cad_* flags. A null Tag throws here and goes straight to the catch.
                if (Tag.Equals("C")) { SqlWhere = "cad_cliente = true "; }
                else if (Tag.Equals("F")) { SqlWhere = "cad_fornecedor = true and id_clifor > '-2'"; }
                else if (Tag.Equals("E")) { SqlWhere = "cad_funcionario = true "; }
                else if (Tag.Equals("T")) { SqlWhere = "cad_transportador = true "; }
                else if (Tag.Equals("R")) { SqlWhere = "cad_representante = true and id_clifor > '-1'"; }
                else if (Tag.Equals("M")) { SqlWhere = "id_clifor = '-1'"; }
                else if (Tag.Equals("MC")) { SqlWhere = "id_clifor = '-2'"; }
                else if (Tag.Equals("TODOS")) { SqlWhere = "(cad_cliente = true or cad_fornecedor = true or cad_transportador = true or cad_representante = true) "; }


                // SEM_BUSCA, NOME and CNPJ_LIKE append SqlWhere plus "id_clifor > -10", so they
                // never return the -10 row or anything below it. ID and CNPJ-CPF ignore SqlWhere
                // and the Tag completely.
                if (TipoBusca.Equals("SEM_BUSCA"))
                {
                    // The inner select renames ramoatividade to id so that USING(id) can join it
                    // to cnae.id. The cnae side supplies both ramoatividade and
                    // desc_ramoatividade. Because the join is LEFT OUTER, a clifor row without a
                    // matching cnae row is still returned, but with both of those columns NULL.
                    SelectClifor = "Select * from (select id_clifor, tipojuridico, razaosocial, nomefantasia, cnpj_cpf, inscricao_ci, logradouro, numero, complemento, bairro, cep, uf, codcidade, cidade, ramoatividade as id,estadocivil,limitedecredito,transportadorpadrao,default_pagtofrete, cad_transportador, cad_fornecedor, cad_representante, cad_funcionario, cad_cliente,data_nascto,datacadastro,id_prazopagamento,mediavendas,tabela_desconto,sitcadastro,prazoentrega,usar_ccorrente,abc,carteira,placa_transp,placauf_transp,tit_ultimopgto,desconto_modo,inscricao_municipal,identidade,filiacao_mae,filiacao_pai, nat_operacao, nfe_crtribut,criado_modificado,nfse_regimeespecial,nfse_incentivocultural,cont_contab,www,cfop,uf_ibge,ind_pres,crt,ind_ie_dest, ind_escala, transp_rntc, indfinal, id_representante, repre_dia_vcto, repre_dia_fechamento, crc_contador, valor_cashback, lgpd_aceite, lgpd_protocolo from clifor) as dd LEFT OUTER JOIN(select id as ramoatividade, id, descricao as desc_ramoatividade from cnae c ) as aaBB USING(id) where " + SqlWhere + " and id_clifor > -10 order by razaosocial";
                }
                else if (TipoBusca.Equals("ID"))
                {
                    // Matches one id only. The text is cast to integer in SQL, so Parametro must
                    // hold digits. Unlike the other modes there is no -10 floor, so special
                    // negative ids can be fetched this way.
                    SelectClifor = "Select * from (select id_clifor, tipojuridico, razaosocial, nomefantasia, cnpj_cpf, inscricao_ci, logradouro, numero, complemento, bairro, cep, uf, codcidade, cidade, ramoatividade as id,estadocivil,limitedecredito,transportadorpadrao,default_pagtofrete, cad_transportador,cad_fornecedor,cad_representante, cad_funcionario,cad_cliente,data_nascto,datacadastro,id_prazopagamento,mediavendas,tabela_desconto,sitcadastro,prazoentrega,usar_ccorrente,abc,carteira,placa_transp,placauf_transp,tit_ultimopgto,desconto_modo,inscricao_municipal,identidade,filiacao_mae,filiacao_pai, nat_operacao, nfe_crtribut,criado_modificado,nfse_regimeespecial,nfse_incentivocultural,cont_contab,www,cfop,uf_ibge,ind_pres,crt,ind_ie_dest,ind_escala,transp_rntc, indfinal, id_representante, repre_dia_vcto, repre_dia_fechamento, crc_contador, valor_cashback, lgpd_aceite, lgpd_protocolo from clifor) as dd LEFT OUTER JOIN(select id as ramoatividade, id, descricao as desc_ramoatividade from cnae c ) as aaBB USING(id) where id_clifor = CAST(@Parametro AS integer) order by razaosocial";
                }
                else if (TipoBusca.Equals("CNPJ-CPF"))
                {
                    // Exact match on cnpj_cpf. Neither the Tag filter nor any flag applies, so a
                    // row is returned whatever roles it has, as long as its id is above -10.
                    SelectClifor = "Select * from (select id_clifor, tipojuridico, razaosocial, nomefantasia, cnpj_cpf, inscricao_ci, logradouro, numero, complemento, bairro, cep, uf, codcidade, cidade, ramoatividade as id,estadocivil,limitedecredito,transportadorpadrao,default_pagtofrete, cad_transportador,cad_fornecedor,cad_representante, cad_funcionario,cad_cliente,data_nascto,datacadastro,id_prazopagamento,mediavendas,tabela_desconto,sitcadastro,prazoentrega,usar_ccorrente,abc,carteira,placa_transp,placauf_transp,tit_ultimopgto,desconto_modo,inscricao_municipal,identidade,filiacao_mae,filiacao_pai, nat_operacao, nfe_crtribut,criado_modificado,nfse_regimeespecial,nfse_incentivocultural,cont_contab,www,cfop,uf_ibge,ind_pres,crt,ind_ie_dest,ind_escala,transp_rntc, indfinal, id_representante, repre_dia_vcto, repre_dia_fechamento, crc_contador, valor_cashback, lgpd_aceite, lgpd_protocolo from clifor) as dd LEFT OUTER JOIN(select id as ramoatividade, id, descricao as desc_ramoatividade from cnae c ) as aaBB USING(id) where cnpj_cpf = @Parametro and id_clifor > -10 order by razaosocial";
                }
                else if (TipoBusca.Equals("NOME"))
                {
                    // Prefix search: @Parametro || '%' with Parametro "ABC" becomes the pattern
                    // 'ABC%', which matches "ABC Ltda" but not "Casa ABC". LIKE here is
                    // case-sensitive.
                    SelectClifor = "Select * from (select id_clifor, tipojuridico, razaosocial, nomefantasia, cnpj_cpf, inscricao_ci, logradouro, numero, complemento, bairro, cep, uf, codcidade, cidade, ramoatividade as id,estadocivil,limitedecredito,transportadorpadrao,default_pagtofrete, cad_transportador,cad_fornecedor,cad_representante, cad_funcionario,cad_cliente,data_nascto,datacadastro,id_prazopagamento,mediavendas,tabela_desconto,sitcadastro,prazoentrega,usar_ccorrente,abc,carteira,placa_transp,placauf_transp,tit_ultimopgto,desconto_modo,inscricao_municipal,identidade,filiacao_mae,filiacao_pai, nat_operacao, nfe_crtribut,criado_modificado,nfse_regimeespecial,nfse_incentivocultural,cont_contab,www,cfop,uf_ibge,ind_pres,crt,ind_ie_dest,ind_escala,transp_rntc, indfinal, id_representante, repre_dia_vcto, repre_dia_fechamento, crc_contador, valor_cashback, lgpd_aceite, lgpd_protocolo from clifor) as dd LEFT OUTER JOIN(select id as ramoatividade, id, descricao as desc_ramoatividade from cnae c ) as aaBB USING(id) where " + SqlWhere + " and razaosocial like (@Parametro || '%')  and id_clifor > -10 order by razaosocial";
                }
                else if (TipoBusca.Equals("CNPJ_LIKE"))
                {
                    // The same prefix match as NOME, applied to cnpj_cpf. For example, "123" finds
                    // every document number that starts with 123.
                    SelectClifor = "Select * from (select id_clifor, tipojuridico, razaosocial, nomefantasia, cnpj_cpf, inscricao_ci, logradouro, numero, complemento, bairro, cep, uf, codcidade, cidade, ramoatividade as id,estadocivil,limitedecredito,transportadorpadrao,default_pagtofrete, cad_transportador,cad_fornecedor, cad_representante, cad_funcionario,cad_cliente,data_nascto,datacadastro,id_prazopagamento,mediavendas,tabela_desconto,sitcadastro,prazoentrega,usar_ccorrente, abc, carteira, placa_transp, placauf_transp,tit_ultimopgto,desconto_modo,inscricao_municipal,identidade,filiacao_mae,filiacao_pai, nat_operacao, nfe_crtribut, criado_modificado,nfse_regimeespecial,nfse_incentivocultural,cont_contab,www,cfop,uf_ibge,ind_pres,crt,ind_ie_dest,ind_escala,transp_rntc, indfinal, id_representante, repre_dia_vcto, repre_dia_fechamento, crc_contador, valor_cashback, lgpd_aceite, lgpd_protocolo from clifor) as dd LEFT OUTER JOIN(select id as ramoatividade, id, descricao as desc_ramoatividade from cnae c ) as aaBB USING(id) where " + SqlWhere + " and cnpj_cpf like (@Parametro || '%') and id_clifor > -10 order by razaosocial";
                }

                // The collection is replaced only after the SQL text is chosen. An exception
                // raised before this line therefore returns whatever ListClifor held from an
                // earlier call, which is null on the first call.
                ListClifor = new ObservableCollection<ViewModel.classListClifor>();
                using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
                {
                    Conex1.Open();

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SelectClifor, Conex1))
                    {
                        // One parameter is bound for every mode, even those whose SQL has no
                        // @Parametro. A null Parametro is sent as an empty string, so NOME and
                        // CNPJ_LIKE then match every row that passes the Tag filter.
                        Cmd1.Parameters.AddWithValue("Parametro", Parametro ?? "");
                        // Set only after Open succeeded. A failure to connect skips this line and
                        // goes to the catch.
                        SharedVariables.apps.ServidorLigado = true;
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // Defaults for nullable columns: numbers become 0 and text
                                    // becomes "", except ind_pres and ind_ie_dest, which default
                                    // to -1. A NULL in the database is therefore indistinguishable
                                    // from a stored 0 or empty string for most fields.
                                    int transportadorpadrao = 0; int cont_contab = 0; int ramoatividade = 0;
                                    int carteira = 0; int id_representante = 0; int cfop = 0; int uf_ibge = 0;
                                    int id_prazopagamento = 0; int codcidade = 0; int ind_pres = -1; int crt = 0;

                                    int ind_ie_dest = -1;

                                    decimal mediavendas = 0.0M; decimal valor_cashback = 0.0M; decimal tabela_desconto = 0.0M; string tit_ultimopgto = ""; string razaosocial_nf_redu = "";
                                    string desconto_modo = ""; string crc_contador = "";

                                    string logradouro = ""; string inscricao_municipal = ""; string nomefantasia = ""; string numero = ""; string www = ""; string inscricao_ci = "";
                                    string identidade = ""; string filiacao_mae = ""; string filiacao_pai = ""; string placauf_transp = ""; string data_nascto = "";
                                    string nat_operacao = ""; string lgpd_protocolo = ""; string desc_ramoatividade = ""; string ind_escala = ""; string transp_rntc = ""; string estadocivil = "";
                                    string complemento = ""; string bairro = ""; string cep = "";

                                    string uf = ""; string cidade = ""; string placa_transp = "";

                                    bool lgpd_aceite = false;

                                    if (!ds1.IsDBNull(ds1.GetOrdinal("transportadorpadrao"))) { transportadorpadrao = ds1.GetInt32(ds1.GetOrdinal("transportadorpadrao")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("tit_ultimopgto"))) { tit_ultimopgto = ds1.GetString(ds1.GetOrdinal("tit_ultimopgto")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("desconto_modo"))) { desconto_modo = ds1.GetString(ds1.GetOrdinal("desconto_modo")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("inscricao_municipal"))) { inscricao_municipal = ds1.GetString(ds1.GetOrdinal("inscricao_municipal")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("www"))) { www = ds1.GetString(ds1.GetOrdinal("www")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("nat_operacao"))) { nat_operacao = ds1.GetString(ds1.GetOrdinal("nat_operacao")); }
                                    // ramoatividade here comes from the cnae side of the join. It
                                    // stays 0 whenever the clifor code has no cnae match, even if
                                    // clifor itself stores a value.
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("ramoatividade"))) { ramoatividade = ds1.GetInt32(ds1.GetOrdinal("ramoatividade")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("mediavendas"))) { mediavendas = ds1.GetDecimal(ds1.GetOrdinal("mediavendas")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("cfop"))) { cfop = ds1.GetInt32(ds1.GetOrdinal("cfop")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_prazopagamento"))) { id_prazopagamento = ds1.GetInt32(ds1.GetOrdinal("id_prazopagamento")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("placauf_transp"))) { placauf_transp = ds1.GetString(ds1.GetOrdinal("placauf_transp")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("tabela_desconto"))) { tabela_desconto = ds1.GetDecimal(ds1.GetOrdinal("tabela_desconto")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("desc_ramoatividade"))) { desc_ramoatividade = ds1.GetString(ds1.GetOrdinal("desc_ramoatividade")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("codcidade"))) { codcidade = ds1.GetInt32(ds1.GetOrdinal("codcidade")); }
                                    // ind_pres, crt and ind_ie_dest are read as 16-bit values and
                                    // widened to int. Reading them with GetInt32 would not match a
                                    // smallint column.
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("ind_pres"))) { ind_pres = ds1.GetInt16(ds1.GetOrdinal("ind_pres")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("crt"))) { crt = ds1.GetInt16(ds1.GetOrdinal("crt")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("ind_ie_dest"))) { ind_ie_dest = ds1.GetInt16(ds1.GetOrdinal("ind_ie_dest")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("ind_escala"))) { ind_escala = ds1.GetString(ds1.GetOrdinal("ind_escala")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("transp_rntc"))) { transp_rntc = ds1.GetString(ds1.GetOrdinal("transp_rntc")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("cont_contab"))) cont_contab = ds1.GetInt32(ds1.GetOrdinal("cont_contab"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("carteira"))) carteira = ds1.GetInt32(ds1.GetOrdinal("carteira"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("estadocivil"))) estadocivil = ds1.GetString(ds1.GetOrdinal("estadocivil"));
                                    // razaosocial is read without a DBNull check, so every
                                    // returned row is expected to have one.
                                    razaosocial_nf_redu = ds1.GetString(ds1.GetOrdinal("razaosocial"));
                                    // Names up to 38 characters are kept whole. Longer ones are
                                    // cut to 34 characters plus "...", so a 40-character name
                                    // becomes a 37-character string and a 38-character name stays
                                    // at 38.
                                    if (ds1.GetString(ds1.GetOrdinal("razaosocial")).Length > 38) razaosocial_nf_redu = ds1.GetString(ds1.GetOrdinal("razaosocial")).Substring(0, 34) + "...";
                                    // ToShortDateString formats with the current culture, so the
                                    // same date can produce different text on machines with
                                    // different regional settings.
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("data_nascto"))) data_nascto = ds1.GetDateTime(ds1.GetOrdinal("data_nascto")).ToShortDateString();
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_representante"))) id_representante = ds1.GetInt32(ds1.GetOrdinal("id_representante"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("inscricao_ci"))) inscricao_ci = ds1.GetString(ds1.GetOrdinal("inscricao_ci"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("crc_contador"))) crc_contador = ds1.GetString(ds1.GetOrdinal("crc_contador"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("complemento"))) complemento = ds1.GetString(ds1.GetOrdinal("complemento"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("bairro"))) bairro = ds1.GetString(ds1.GetOrdinal("bairro"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("cep"))) cep = ds1.GetString(ds1.GetOrdinal("cep"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("uf"))) uf = ds1.GetString(ds1.GetOrdinal("uf"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("cidade"))) cidade = ds1.GetString(ds1.GetOrdinal("cidade"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("placa_transp"))) placa_transp = ds1.GetString(ds1.GetOrdinal("placa_transp"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("identidade"))) identidade = ds1.GetString(ds1.GetOrdinal("identidade"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("filiacao_mae"))) filiacao_mae = ds1.GetString(ds1.GetOrdinal("filiacao_mae"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("filiacao_pai"))) filiacao_pai = ds1.GetString(ds1.GetOrdinal("filiacao_pai"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("uf_ibge"))) uf_ibge = ds1.GetInt32(ds1.GetOrdinal("uf_ibge"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("lgpd_aceite"))) lgpd_aceite = ds1.GetBoolean(ds1.GetOrdinal("lgpd_aceite"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("lgpd_protocolo"))) lgpd_protocolo = ds1.GetString(ds1.GetOrdinal("lgpd_protocolo"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("nomefantasia"))) nomefantasia = ds1.GetString(ds1.GetOrdinal("nomefantasia"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("logradouro"))) logradouro = ds1.GetString(ds1.GetOrdinal("logradouro"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("numero"))) numero = ds1.GetString(ds1.GetOrdinal("numero"));
                                    // A failure while reading valor_cashback, of any kind, is
                                    // ignored and leaves the value at 0. The rest of the row is
                                    // still added.
                                    try
                                    {
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("valor_cashback"))) valor_cashback = ds1.GetDecimal(ds1.GetOrdinal("valor_cashback"));
                                    }
                                    catch (Exception)
                                    {
                                    }
                                    // The arguments are positional and their order must match the
                                    // classListClifor constructor, following the 0–65 markers.
                                    // Columns read directly here (cnpj_cpf, datacadastro,
                                    // limitedecredito, the cad_* flags, sitcadastro, prazoentrega
                                    // and others) must not be NULL. An exception on any row ends
                                    // the loop in the catch, and the rows already added are still
                                    // returned.
                                    ListClifor.Add(new ViewModel.classListClifor(ds1.GetInt32(ds1.GetOrdinal("id_clifor")), //0
                                                                                 ds1.GetString(ds1.GetOrdinal("cnpj_cpf")), //1
                                                                                 ds1.GetString(ds1.GetOrdinal("tipojuridico")), //2
                                                                                 inscricao_ci, //3
                                                                                 ds1.GetString(ds1.GetOrdinal("razaosocial")), //4
                                                                                 razaosocial_nf_redu, //5
                                                                                 nomefantasia, //6
                                                                                 logradouro, //7
                                                                                 numero, //8
                                                                                 complemento, //9
                                                                                 bairro, //10
                                                                                 cep, //11
                                                                                 uf, //12
                                                                                 codcidade, //13
                                                                                 cidade, //14
                                                                                 ds1.GetDateTime(ds1.GetOrdinal("datacadastro")), //15
                                                                                 ramoatividade, //16
                                                                                 desc_ramoatividade, //17 DESCRICAO DO RAMO DE ATIVIDADE/CNAE
                                                                                 mediavendas, //18
                                                                                 estadocivil, //19
                                                                                 ds1.GetDecimal(ds1.GetOrdinal("limitedecredito")), //20
                                                                                 transportadorpadrao, //21
                                                                                 ds1.GetInt16(ds1.GetOrdinal("default_pagtofrete")), //22
                                                                                 ds1.GetBoolean(ds1.GetOrdinal("cad_cliente")), //23
                                                                                 ds1.GetBoolean(ds1.GetOrdinal("cad_fornecedor")), //24
                                                                                 ds1.GetBoolean(ds1.GetOrdinal("cad_transportador")), //25
                                                                                 ds1.GetBoolean(ds1.GetOrdinal("cad_representante")), //26
                                                                                 ds1.GetBoolean(ds1.GetOrdinal("cad_funcionario")), //27
                                                                                 data_nascto, //28
                                                                                 id_prazopagamento, //29                           
                                                                                 tabela_desconto, //30
                                                                                 ds1.GetString(ds1.GetOrdinal("sitcadastro")), //31
                                                                                 ds1.GetInt32(ds1.GetOrdinal("prazoentrega")), //32
                                                                                 ds1.GetBoolean(ds1.GetOrdinal("usar_ccorrente")), //33  
                                                                                 ds1.GetString(ds1.GetOrdinal("abc")), //34
                                                                                 carteira, //35
                                                                                 placa_transp, //36     
                                                                                 placauf_transp, //37
                                                                                 transp_rntc, //38 
                                                                                 tit_ultimopgto, //39
                                                                                 desconto_modo, //40
                                                                                 inscricao_municipal, //41
                                                                                 identidade, //42
                                                                                 filiacao_mae, //43
                                                                                 filiacao_pai, //44
                                                                                 nat_operacao, //45
                                                                                 ds1.GetInt32(ds1.GetOrdinal("nfe_crtribut")), //46
                                                                                 ds1.GetString(ds1.GetOrdinal("criado_modificado")), //47
                                                                                 ds1.GetInt32(ds1.GetOrdinal("nfse_regimeespecial")), //48
                                                                                 ds1.GetBoolean(ds1.GetOrdinal("nfse_incentivocultural")), //49
                                                                                 cont_contab, //50
                                                                                 www, //51
                                                                                 cfop, //52
                                                                                 uf_ibge, //53
                                                                                 ind_pres, //54
                                                                                 crt, //55
                                                                                 ind_ie_dest, //56
                                                                                 ind_escala, //57
                                                                                 ds1.GetInt32(ds1.GetOrdinal("indfinal")), //58
                                                                                 id_representante, //59
                                                                                 ds1.GetInt32(ds1.GetOrdinal("repre_dia_vcto")), //60
                                                                                 ds1.GetInt32(ds1.GetOrdinal("repre_dia_fechamento")), //61
                                                                                 crc_contador, //62
                                                                                 valor_cashback, //63
                                                                                 lgpd_aceite, //64
                                                                                 lgpd_protocolo //65
                                                                                 ));
                                }
                            }
                            ds1.Close();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the full ex.ToString() text is used below, both for recognition and for the
                // email.
                string DataBase = ex.Message;

                // Errors that MessagemErrosPostgres recognises (it returns true) are not emailed.
                // Others are sent with the full exception text.
                if (!Aux.MessagemErrosPostgres(ex.ToString()))
                {
                    e_email.EnviaErro("SelectsClifor - ObservableCollection<classListClifor> ListaClifor()", ex.ToString());
                }
            }
            
            // Reached after success and after a caught error alike. Callers cannot tell an empty
            // result from a failed query.
            return ListClifor;
        }


        /// <summary>
        /// Takes the text between the first two double quotes of DataBase, after removing every
        /// backslash, and deletes the ConfigGerais rows whose DatabaseName equals it. For example,
        /// the message: database "loja1" does not exist gives Data = loja1. With no quote, Data
        /// stays "". With only an opening quote, everything after it is collected.
        /// </summary>
        private void ApagaNoSqLiteBaseQueNaoExiste(string DataBase)
        {
            
                string Data = "";

                bool achouAspas = false;

                foreach (var item in DataBase.Replace("\\","").ToCharArray())
                {
                    // The first quote only switches collection on. The next quote stops the loop,
                    // so later quoted parts of the message are ignored.
                    if (item.ToString().Equals("\"") && !achouAspas)
                    {
                        achouAspas = true;
                    }
                    else if (achouAspas)
                    {
                        if (!item.ToString().Equals("\""))
                        {
                            Data += item.ToString();
                        }
                        else
                        {
                            break;
                        }
                    }
                }

                //--APAGA A CONEXAO NO SQLITE
                global::ViewModel.ConfigRegionais ConfigRegionais = new global::ViewModel.ConfigRegionais();
                // Single quotes in the extracted name are doubled so that they stay inside the SQL
                // string literal. For example, a'b becomes a''b.
                ConfigRegionais.Exec_SQLite($"delete from ConfigGerais where DatabaseName ='{Data.Replace("'", "''")}';");
            
            
            
        }




        /// <summary>
        /// Returns -10 when a clifor row with id -10 exists, and 0 when it does not or when the
        /// query fails. Like the other single-value lookups it has no await, so it runs
        /// synchronously.
        /// </summary>
        public async Task<int> VerificaSeClientePDVTaCadastrado(string StrCnn)
        {

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();

                    string SQL = "SELECT id_clifor from clifor where id_clifor = '-10'";

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // The return leaves the using blocks, which dispose the
                                    // reader, the command and the connection.
                                    return ds1.GetInt32(ds1.GetOrdinal("id_clifor"));
                                }
                            }
                        }
                    }
                }

                catch (Exception ex)
                {
                    // Unrecognised errors are both emailed and written to the console. After that,
                    // the method falls through to return 0.
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        e_email.EnviaErro("SelectsClifor - VerificaSeClientePDVTaCadastrado()", ex.ToString());
                        Console.WriteLine(ex.ToString());
                    }
                }
            }

            return 0;
        }



        /// <summary>
        /// Returns the largest id_clifor, or 0 on error. The negative special ids are included in
        /// max, so a table holding only those returns a negative number.
        /// </summary>
        public async Task<int> MaxId(string StrCnn)
        {

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();

                    string SQL = "SELECT max(id_clifor) as id_clifor from clifor";

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // On an empty table max gives a NULL row. GetInt32 cannot read
                                    // a NULL, so the call ends in the catch and 0 is returned.
                                    return ds1.GetInt32(ds1.GetOrdinal("id_clifor"));
                                }
                            }
                        }
                    }
                }

                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        e_email.EnviaErro("SelectsClifor - MaxId()", ex.ToString());
                        Console.WriteLine(ex.ToString());
                    }
                }
            }

            return 0;
        }


        /// <summary>
        /// Returns the id of a row whose cnpj_cpf equals the argument exactly. A null argument is
        /// searched as an empty string. With no match or on error the result is 0. If several rows
        /// share the value, the first one the server returns is used, since there is no ORDER BY.
        /// </summary>
        public async Task<int> BuscaIdByCNPJ(string StrCnn, string cnpj)
        {

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();

                    string SQL = "SELECT id_clifor from clifor where cnpj_cpf = @cnpj";

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        Cmd1.Parameters.AddWithValue("cnpj", cnpj ?? "");
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    return ds1.GetInt32(ds1.GetOrdinal("id_clifor"));
                                }
                            }
                        }
                    }
                }

                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        e_email.EnviaErro("SelectsClifor - BuscaIdByCNPJ()", ex.ToString());
                        Console.WriteLine(ex.ToString());
                    }
                }
            }

            return 0;
        }




        /// <summary>
        /// Reads the balance for cnpj_cpf from clifor_cashback. When no row exists, it inserts an
        /// empty row for that key and returns 0, so a later call finds the row. Errors also return
        /// 0.
        /// </summary>
        public async Task<Decimal> BuscaValorCashBack(string StrCnn, string cnpj_cpf)
        {
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                string SQL = "";
                try
                {
                    Conex1.Open();

                    SQL = "SELECT valor_cashback from clifor_cashback where cnpj_cpf = @cnpj_cpf";

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        Cmd1.Parameters.AddWithValue("cnpj_cpf", cnpj_cpf ?? "");
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // A NULL valor_cashback makes GetDecimal throw. The catch then
                                    // returns 0, and no insert is attempted.
                                    return ds1.GetDecimal(ds1.GetOrdinal("valor_cashback"));
                                }
                            }
                        }
                    }
                    // Reached only when the reader had no rows, because a found row returns inside
                    // the loop above. The insert goes through ClassUpdate.ExcSql with the same
                    // connection string rather than through Conex1.
                    global::ViewModel.ClassUpdate up = new global::ViewModel.ClassUpdate();
                    // The key is inlined with single quotes doubled. A null cnpj_cpf inserts an
                    // empty string, which matches the value the lookup above searched for.
                    up.ExcSql(StrCnn,$"insert into clifor_cashback (cnpj_cpf) values('{(cnpj_cpf ?? "").Replace("'", "''")}');");
                }

                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        e_email.EnviaErro("SelectsClifor - BuscaValorCashBack()", ex.ToString());
                        Console.WriteLine(ex.ToString());
                    }
                }
            }

            // Shared by the "inserted new row" path and the error path. In both cases the balance
            // reported is 0.
            return 0;
        }




    }

}
