/*
 * Reads NF-e header rows from nfe_cabecalho into view objects and stores XML files as bytea in
 * nfe_xml_saida, nfe_xml_cancelamento and nfe_carta_correcao. Every public method except
 * BuscaInfoNFe first checks SharedVariables.apps.VersaoWeb. When the flag is set, the method
 * returns whatever wNFe or wAuxNFe answers; otherwise it opens its own Npgsql connection from the
 * string passed in. The two list properties are the only state kept between calls, and each list
 * call replaces its collection. Database errors go to Aux.MessagemErrosPostgres, and only when it
 * returns false are they mailed through EnviaErro and shown or printed. Outside the web branch
 * nothing is awaited, so queries run synchronously on the calling thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using EvreVik.classWebServiceRestFull;
using EvreVik.Email;
using EvreVik.ViewModel;
using Npgsql;
using NpgsqlTypes;
using ViewModel;

namespace EvreVik.Selects
{
    /// <summary>
    /// Each instance builds its own mail sender, web clients and decryptor when created. The
    /// methods need no call order, since each opens and disposes its own connection.
    /// </summary>
    public class SelectNfeCab
    {
        /// <summary>
        /// Sends error reports from the catch blocks, but only when Aux.MessagemErrosPostgres
        /// returns false for the exception text.
        /// </summary>
        Email.EnviaEmailSSL email = new Email.EnviaEmailSSL();
        /// <summary>
        /// Supplies IsInteiro, which decides whether ListaNFeCab adds a num_nfe match. It also
        /// supplies MessagemErrosPostgres, whose result decides whether an error is also mailed and
        /// shown.
        /// </summary>
        classAuxiliarTelas Aux = new classAuxiliarTelas();
        /// <summary>
        /// Web clients used instead of the database when VersaoWeb is set. wAuxNFe answers the
        /// authorised-output list and the maximum id, and wNFe answers the other web calls.
        /// </summary>
        classWebAuxSelectNFe wAuxNFe = new classWebAuxSelectNFe();
        classWebNFe wNFe = new classWebNFe();
        /// <summary>
        /// Decrypts the csc_token column before it is placed in a header object; every other column
        /// is passed as read.
        /// </summary>
        Criptografia cp = new Criptografia();
        App app = Application.Current as App;
        /// <summary>
        /// Replaced by a new collection at the start of each ListaNFeCab call. A caller that kept
        /// the earlier reference keeps the earlier rows and does not see the new ones.
        /// </summary>
        public ObservableCollection<classNFeCabecalho> ListNFeCab { get; set; }
        /// <summary>
        /// Follows the same replace-on-call rule as ListNFeCab, applied by ListaNFeSaidaAutorizada.
        /// </summary>
        public ObservableCollection<classNFeCabSaida> ListNFeSaidaAutorizada { get; set; }

        /// <summary>
        /// Builds the header list for a search. TipoPesquisa "ID" loads the single row whose id
        /// equals Parametro. Any other value runs four model-55 queries, one per status E, D, T and
        /// C in that order, each filtered by Parametro and appended to the same collection. StrCnn
        /// is ignored in the web branch. On any error the method still returns the collection,
        /// holding whatever rows were added before the failure.
        /// </summary>
        public async Task<ObservableCollection<classNFeCabecalho>> ListaNFeCab(string StrCnn, string TipoPesquisa, string Parametro)
        {
            ListNFeCab = new ObservableCollection<classNFeCabecalho>();

            // In web mode the web client's collection becomes ListNFeCab and the database is never
            // touched.
            if (SharedVariables.apps.VersaoWeb)
            {
                ListNFeCab = await wNFe.ListaNFeCab(TipoPesquisa, Parametro);
                return ListNFeCab;
            }

            // The using disposes, and so closes, the connection whether the loop finishes or the
            // catch runs.
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    // Opening inside the try means a bad connection string or an unreachable
                    // server ends in the catch below, and the empty collection is returned.
                    Conex1.Open();

                    string SQL = "SELECT * from nfe_cabecalho where status = 'D' order by id desc";

                    // The extra OR clause on num_nfe is added only when Parametro reads as a whole
                    // number, so a text search never asks PostgreSQL to cast text to integer.
                    string BuscaNumNFe = "";

                    try
                    {
                        // A null Parametro makes Trim throw, and the catch leaves the clause
                        // empty. Example: Parametro "123" adds the clause, so a row matches when
                        // its dest_razao_social contains "123", is NULL, or its num_nfe is 123.
                        // Parametro "ACME" matches only on the name or a NULL name.
                        if (Aux.IsInteiro(Parametro.Trim())) BuscaNumNFe = " or num_nfe = cast(@parametro as integer)";
                    }
                    catch (Exception) { BuscaNumNFe = ""; }

                    // Four passes with one query each, so the results come grouped by status in
                    // the order E, D, T, C, and within each group by data_emissao then num_nfe,
                    // both descending. The ID branch sets i to 4, so the loop's increment ends it
                    // after a single pass.
                    for (int i = 0; i < 4; i++)
                    {
                        if (!TipoPesquisa.Equals("ID"))
                        {
                            // LIKE in PostgreSQL is case-sensitive, so "acme" does not match
                            // "ACME". The IS null test keeps every row with no recipient name in
                            // every non-ID search, whatever Parametro holds. BuscaNumNFe is
                            // spliced inside the parentheses, so it joins the OR group and does
                            // not weaken the modelo and status filters.
                            if (i == 0) { SQL = "SELECT * from nfe_cabecalho where modelo='55' and status = 'E' and (dest_razao_social like '%' || @parametro || '%' or dest_razao_social IS null " + BuscaNumNFe + ") order by data_emissao desc, num_nfe desc"; }
                            if (i == 1) { SQL = "SELECT * from nfe_cabecalho where modelo='55' and status = 'D' and (dest_razao_social like '%' || @parametro || '%' or dest_razao_social IS null " + BuscaNumNFe + ") order by data_emissao desc, num_nfe desc"; }
                            if (i == 2) { SQL = "SELECT * from nfe_cabecalho where modelo='55' and status = 'T' and (dest_razao_social like '%' || @parametro || '%' or dest_razao_social IS null " + BuscaNumNFe + ") order by data_emissao desc, num_nfe desc"; }
                            if (i == 3) { SQL = "SELECT * from nfe_cabecalho where modelo='55' and status = 'C' and (dest_razao_social like '%' || @parametro || '%' or dest_razao_social IS null " + BuscaNumNFe + ") order by data_emissao desc, num_nfe desc"; }

                        }
                        else
                        {
                            i = 4;
                            // PostgreSQL performs the cast, so an ID search with a non-numeric
                            // Parametro fails at execution and returns through the catch with an
                            // empty list.
                            SQL = "SELECT * from nfe_cabecalho where id = cast(@parametro as integer)";
                        }
                        using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                        {
                            // One parameter serves every query form. A null Parametro becomes "",
                            // which turns the LIKE pattern into '%%' and matches every non-null
                            // name, so a null search lists all model-55 rows of each status.
                            Cmd1.Parameters.AddWithValue("parametro", Parametro ?? "");

                            using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                            {
                                if (ds1.HasRows)
                                {
                                    while (ds1.Read())
                                    {
                                        // Defaults for nullable text columns: each stays "" when
                                        // its column is NULL, except fin_nfe, which stays "-1".
                                        // img is never assigned from the row, so the header object
                                        // always receives "".
                                        string chave_nfe = "",
											   img = "",
											   cnf = "",
											   transp_ie = "",
											   transp_ender = "",
											   transp_uf = "",
											   infcpl = "",
											   emi_im = "",
											   dest_im = "",
											   nat_operacao = "",
											   emi_iest = "",
											   dest_email = "",
											   emi_complemento = "",
											   emi_email = "",
											   transp_rntc = "",
											   transp_placa = "",
											   transp_placa_uf = "",
											   tipo_cadastro = "",
											   transp_especie = "",
											   transp_xname = "",
											   transp_xmun = "",
											   transp_cnpj = "",
											   infadfisco = "",
											   nprot = "",
											   xjust = "",
											   ref_nfe = "",
											   emi_num = "",
											   carta_correcao = "",
											   desc_cfop = "",
											   tipo_nf = "",
											   dest_razao_social = "",
											   dest_nome_fantasia = "",
											   dest_cnpj_cpf = "",
											   dest_ie = "",
											   dest_logradouro = "",
											   dest_numero = "",
											   dest_complemento = "",
											   dest_bairro = "",
											   dest_cep = "",
											   dest_uf = "",
											   dest_cidade = "",
											   dest_xpais = "",
											   dest_fone = "",
                                               csc_token = "",
                                               pdv_tipo = "",
                                               obs_duplicata = "",
                                               fin_nfe = "-1",
                                               emi_fone = "";

                                        // Defaults for nullable numeric columns. When NULL,
                                        // ind_pres, tpemis, indpag and transp_modfrete stay -1,
                                        // tpimp and ind_final stay 1, and the rest stay 0. For
                                        // those four fields a NULL can therefore be told apart
                                        // from a stored 0.
                                        int ind_pres = -1,
                                            emi_cnae = 0,
                                            id_dest = 0,
                                            tpemis = -1,
                                            tpimp = 1,
                                            ind_final = 1,
                                            dest_cpais = 0,
                                            c_dv = 0,
                                            ind_ie_dest = 0,
                                            serie = 0,
                                            indpag = -1,
                                            transp_id = 0,
                                            id_lote = 0,
                                            canc_nseqevento = 0,
                                            carta_nseqevento = 0,
                                            transp_modfrete = -1,
                                            cfop_nf = 0,
                                            id_destinatario = 0,
                                            dest_ibge = 0,
                                            id_csc = 0,
                                            serie_nfce = 0,
                                            id_representante = 0;

                                        // These are read as int and cast to uint. The cast is
                                        // unchecked by default, so a negative stored value would
                                        // wrap, for example -1 to 4294967295.
                                        uint num_nfe = 0, num_nfce = 0;
                                        // new DateTime() is DateTime.MinValue, which the header
                                        // receives when dhrecbto or data_saida is NULL.
                                        DateTime dhrecbto = new DateTime(), data_saida = new DateTime();

                                        // Each column is looked up by name through GetOrdinal, so
                                        // column order in SELECT * does not matter. A renamed or
                                        // dropped column, however, throws and sends the whole
                                        // search to the catch.
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("num_nfe"))) { num_nfe = (uint)ds1.GetInt32(ds1.GetOrdinal("num_nfe")); }

                                        // id_dest, serie and the other fields fetched with
                                        // GetInt16 are widened to int on assignment.
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("id_dest"))) { id_dest = ds1.GetInt16(ds1.GetOrdinal("id_dest")); }
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("serie"))) { serie = ds1.GetInt16(ds1.GetOrdinal("serie")); }
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("chave_nfe"))) { chave_nfe = ds1.GetString(ds1.GetOrdinal("chave_nfe")); }
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("ind_pres"))) { ind_pres = ds1.GetInt16(ds1.GetOrdinal("ind_pres")); }
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("tipo_nf"))) { tipo_nf = ds1.GetString(ds1.GetOrdinal("tipo_nf")); }
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("cfop_nf"))) { cfop_nf = ds1.GetInt32(ds1.GetOrdinal("cfop_nf")); }
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("desc_cfop"))) { desc_cfop = ds1.GetString(ds1.GetOrdinal("desc_cfop")); }
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("indpag"))) { indpag = ds1.GetInt16(ds1.GetOrdinal("indpag")); }
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("nat_operacao"))) { nat_operacao = ds1.GetString(ds1.GetOrdinal("nat_operacao")); }
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("tpemis"))) { tpemis = ds1.GetInt16(ds1.GetOrdinal("tpemis")); }
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("tpimp"))) { tpimp = ds1.GetInt16(ds1.GetOrdinal("tpimp")); }
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("fin_nfe"))) { fin_nfe = ds1.GetString(ds1.GetOrdinal("fin_nfe")); }
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("ref_nfe"))) { ref_nfe = ds1.GetString(ds1.GetOrdinal("ref_nfe")); }
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("ind_final"))) { ind_final = ds1.GetInt16(ds1.GetOrdinal("ind_final")); }
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("cnf"))) { cnf = ds1.GetString(ds1.GetOrdinal("cnf")); }
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("c_dv"))) { c_dv = ds1.GetInt16(ds1.GetOrdinal("c_dv")); }
                                        
                                        // The NFC-e number and series follow the same NULL-to-zero
                                        // rule as the fields above.
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("num_nfce"))) num_nfce = (uint)ds1.GetInt32(ds1.GetOrdinal("num_nfce"));
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("serie_nfce"))) serie_nfce = ds1.GetInt32(ds1.GetOrdinal("serie_nfce"));

                                        // These are the emitter fields that may be NULL; the
                                        // required emitter columns are read directly in the
                                        // constructor call below.
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("emi_iest"))) { emi_iest = ds1.GetString(ds1.GetOrdinal("emi_iest")); }
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("emi_cnae"))) { emi_cnae = ds1.GetInt32(ds1.GetOrdinal("emi_cnae")); }
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("emi_num"))) { emi_num = ds1.GetString(ds1.GetOrdinal("emi_num")); }
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("emi_im"))) { emi_im = ds1.GetString(ds1.GetOrdinal("emi_im")); }
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("emi_complemento"))) { emi_complemento = ds1.GetString(ds1.GetOrdinal("emi_complemento")); }
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("emi_email"))) { emi_email = ds1.GetString(ds1.GetOrdinal("emi_email")); }

                                        // Recipient fields. A note whose recipient columns are
                                        // NULL leaves each of them at its empty or zero default.
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("id_destinatario"))) { id_destinatario = ds1.GetInt32(ds1.GetOrdinal("id_destinatario")); }
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("dest_razao_social"))) { dest_razao_social = ds1.GetString(ds1.GetOrdinal("dest_razao_social")); }
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("dest_nome_fantasia"))) { dest_nome_fantasia = ds1.GetString(ds1.GetOrdinal("dest_nome_fantasia")); }
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("dest_cnpj_cpf"))) { dest_cnpj_cpf = ds1.GetString(ds1.GetOrdinal("dest_cnpj_cpf")); }
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("dest_ie"))) { dest_ie = ds1.GetString(ds1.GetOrdinal("dest_ie")); }
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("ind_ie_dest"))) { ind_ie_dest = ds1.GetInt16(ds1.GetOrdinal("ind_ie_dest")); }
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("dest_email"))) { dest_email = ds1.GetString(ds1.GetOrdinal("dest_email")); }
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("dest_im"))) { dest_im = ds1.GetString(ds1.GetOrdinal("dest_im")); }
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("dest_logradouro"))) { dest_logradouro = ds1.GetString(ds1.GetOrdinal("dest_logradouro")); }
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("dest_numero"))) { dest_numero = ds1.GetString(ds1.GetOrdinal("dest_numero")); }
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("dest_complemento"))) { dest_complemento = ds1.GetString(ds1.GetOrdinal("dest_complemento")); }
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("dest_bairro"))) { dest_bairro = ds1.GetString(ds1.GetOrdinal("dest_bairro")); }
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("dest_cep"))) { dest_cep = ds1.GetString(ds1.GetOrdinal("dest_cep")); }
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("dest_uf"))) { dest_uf = ds1.GetString(ds1.GetOrdinal("dest_uf")); }
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("dest_ibge"))) { dest_ibge = ds1.GetInt32(ds1.GetOrdinal("dest_ibge")); }
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("dest_cidade"))) { dest_cidade = ds1.GetString(ds1.GetOrdinal("dest_cidade")); }
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("dest_cpais"))) { dest_cpais = ds1.GetInt32(ds1.GetOrdinal("dest_cpais")); }
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("dest_xpais"))) { dest_xpais = ds1.GetString(ds1.GetOrdinal("dest_xpais")); }
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("dest_fone"))) { dest_fone = ds1.GetString(ds1.GetOrdinal("dest_fone")); }

                                        // Carrier fields. transp_modfrete keeps -1 when NULL and
                                        // the rest keep their empty or zero defaults, while
                                        // transp_qvol and the two weights are read below with no
                                        // NULL check.
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("transp_rntc"))) { transp_rntc = ds1.GetString(ds1.GetOrdinal("transp_rntc")); }
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("transp_id"))) { transp_id = ds1.GetInt16(ds1.GetOrdinal("transp_id")); }
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("transp_uf"))) { transp_uf = ds1.GetString(ds1.GetOrdinal("transp_uf")); }
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("transp_placa_uf"))) { transp_placa_uf = ds1.GetString(ds1.GetOrdinal("transp_placa_uf")); }
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("transp_placa"))) { transp_placa = ds1.GetString(ds1.GetOrdinal("transp_placa")); }
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("transp_especie"))) { transp_especie = ds1.GetString(ds1.GetOrdinal("transp_especie")); }
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("transp_xname"))) { transp_xname = ds1.GetString(ds1.GetOrdinal("transp_xname")); }
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("transp_xmun"))) { transp_xmun = ds1.GetString(ds1.GetOrdinal("transp_xmun")); }
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("transp_cnpj"))) { transp_cnpj = ds1.GetString(ds1.GetOrdinal("transp_cnpj")); }
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("transp_modfrete"))) { transp_modfrete = ds1.GetInt32(ds1.GetOrdinal("transp_modfrete")); }
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("transp_ie"))) { transp_ie = ds1.GetString(ds1.GetOrdinal("transp_ie")); }
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("transp_ender"))) { transp_ender = ds1.GetString(ds1.GetOrdinal("transp_ender")); }
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("infadfisco"))) { infadfisco = ds1.GetString(ds1.GetOrdinal("infadfisco")); }
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("infcpl"))) { infcpl = ds1.GetString(ds1.GetOrdinal("infcpl")); }
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("nprot"))) { nprot = ds1.GetString(ds1.GetOrdinal("nprot")); }
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("id_lote"))) { id_lote = ds1.GetInt32(ds1.GetOrdinal("id_lote")); }
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("canc_nseqevento"))) { canc_nseqevento = ds1.GetInt32(ds1.GetOrdinal("canc_nseqevento")); }
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("carta_nseqevento"))) { carta_nseqevento = ds1.GetInt32(ds1.GetOrdinal("carta_nseqevento")); }
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("xjust"))) { xjust = ds1.GetString(ds1.GetOrdinal("xjust")); }
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("dhrecbto"))) { dhrecbto = ds1.GetDateTime(ds1.GetOrdinal("dhrecbto")); }
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("data_saida"))) { data_saida = ds1.GetDateTime(ds1.GetOrdinal("data_saida")); }
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("carta_correcao"))) { carta_correcao = ds1.GetString(ds1.GetOrdinal("carta_correcao")); }
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("tipo_cadastro"))) { tipo_cadastro = ds1.GetString(ds1.GetOrdinal("tipo_cadastro")); }
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("id_csc"))) { id_csc = ds1.GetInt16(ds1.GetOrdinal("id_csc")); }
                                        // Only a non-NULL token is decrypted; a NULL leaves
                                        // csc_token as "". An exception thrown inside Decrypt ends
                                        // the search through the catch like any read error.
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("csc_token"))) csc_token = cp.Decrypt(ds1.GetString(ds1.GetOrdinal("csc_token")));

                                        if (!ds1.IsDBNull(ds1.GetOrdinal("id_representante"))) id_representante = ds1.GetInt32(ds1.GetOrdinal("id_representante"));
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("pdv_tipo"))) pdv_tipo = ds1.GetString(ds1.GetOrdinal("pdv_tipo"));
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("obs_duplicata"))) obs_duplicata = ds1.GetString(ds1.GetOrdinal("obs_duplicata"));
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("emi_fone"))) emi_fone = ds1.GetString(ds1.GetOrdinal("emi_fone"));

                                        // Columns read inline here have no NULL check. A NULL in
                                        // any of them throws, and no further rows or status passes
                                        // are read: id, cuf, tpamb, modelo, ver_proc,
                                        // data_emissao, the required emi_ fields, the totals,
                                        // transp_qvol, transp_pesol, transp_pesob, the cobr_
                                        // fields, status, tot_vfcp_ufdest, tipo_pis, vtroco,
                                        // comissao or num_reserv. The argument order must match
                                        // the classNFeCabecalho constructor exactly, and the
                                        // duplicates argument is passed as null.
                                        ListNFeCab.Add(new classNFeCabecalho(ds1.GetInt32(ds1.GetOrdinal("id")),
                                                                             ds1.GetInt32(ds1.GetOrdinal("cuf")),
                                                                             num_nfe,
                                                                             cnf,
                                                                             chave_nfe,
                                                                             ds1.GetInt32(ds1.GetOrdinal("tpamb")),
                                                                             tipo_nf,
                                                                             serie,
                                                                             ds1.GetInt32(ds1.GetOrdinal("modelo")),
                                                                             c_dv,
                                                                             cfop_nf,
                                                                             desc_cfop,
                                                                             nat_operacao,
                                                                             indpag,
                                                                             ind_pres,
                                                                             id_dest,
                                                                             tpemis,
                                                                             tpimp,
                                                                             fin_nfe,
                                                                             ref_nfe,
                                                                             ind_final,
                                                                             ds1.GetString(ds1.GetOrdinal("ver_proc")),
                                                                             ds1.GetDateTime(ds1.GetOrdinal("data_emissao")),
                                                                             data_saida,
                                                                             ds1.GetString(ds1.GetOrdinal("emi_cnpj")),
                                                                             ds1.GetString(ds1.GetOrdinal("emi_xnome")),
                                                                             ds1.GetString(ds1.GetOrdinal("emi_xfantasia")),
                                                                             ds1.GetString(ds1.GetOrdinal("emi_logradouro")),
                                                                             emi_num,
                                                                             emi_complemento,
                                                                             ds1.GetString(ds1.GetOrdinal("emi_bairro")),
                                                                             ds1.GetInt32(ds1.GetOrdinal("emi_ibge")),
                                                                             ds1.GetString(ds1.GetOrdinal("emi_cidade")),
                                                                             ds1.GetString(ds1.GetOrdinal("emi_uf")),
                                                                             ds1.GetString(ds1.GetOrdinal("emi_cep")),
                                                                             ds1.GetInt32(ds1.GetOrdinal("emi_idpais")),
                                                                             ds1.GetString(ds1.GetOrdinal("emi_xpais")),
                                                                             emi_fone,
                                                                             emi_email,
                                                                             ds1.GetString(ds1.GetOrdinal("emi_ie")),
                                                                             emi_iest,
                                                                             emi_im,
                                                                             ds1.GetInt32(ds1.GetOrdinal("emi_crt")),
                                                                             emi_cnae,
                                                                             //------------------------------------
                                                                             id_destinatario,
                                                                             dest_razao_social,
                                                                             dest_nome_fantasia,
                                                                             dest_cnpj_cpf,
                                                                             dest_ie,
                                                                             dest_im,
                                                                             dest_logradouro,
                                                                             dest_numero,
                                                                             dest_complemento,
                                                                             dest_bairro,
                                                                             dest_cep,
                                                                             dest_uf,
                                                                             dest_ibge,
                                                                             dest_cidade,
                                                                             dest_cpais,
                                                                             dest_xpais,
                                                                             dest_fone,
                                                                             dest_email,
                                                                             ind_ie_dest,
                                                                             //------------------------------------
                                                                             ds1.GetDecimal(ds1.GetOrdinal("tot_vbc")),
                                                                             ds1.GetDecimal(ds1.GetOrdinal("tot_vicms")),
                                                                             ds1.GetDecimal(ds1.GetOrdinal("tot_vicms_deson")),
                                                                             ds1.GetDecimal(ds1.GetOrdinal("tot_vbcst")),
                                                                             ds1.GetDecimal(ds1.GetOrdinal("tot_vst")),
                                                                             ds1.GetDecimal(ds1.GetOrdinal("tot_vprod")),
                                                                             ds1.GetDecimal(ds1.GetOrdinal("tot_vfrete")),
                                                                             ds1.GetDecimal(ds1.GetOrdinal("tot_vseg")),
                                                                             ds1.GetDecimal(ds1.GetOrdinal("tot_vdesc")),
                                                                             ds1.GetDecimal(ds1.GetOrdinal("tot_vii")),
                                                                             ds1.GetDecimal(ds1.GetOrdinal("tot_vipi")),
                                                                             ds1.GetDecimal(ds1.GetOrdinal("tot_vipidevol")),
                                                                             ds1.GetDecimal(ds1.GetOrdinal("tot_vpis")),
                                                                             ds1.GetDecimal(ds1.GetOrdinal("tot_vcofins")),
                                                                             ds1.GetDecimal(ds1.GetOrdinal("tot_voutros")),
                                                                             ds1.GetDecimal(ds1.GetOrdinal("tot_vnf")),
                                                                             ds1.GetDecimal(ds1.GetOrdinal("tot_vtot_trib")),
                                                                             ds1.GetDecimal(ds1.GetOrdinal("tot_vfcp")),
                                                                             ds1.GetDecimal(ds1.GetOrdinal("tot_vfcpst")),
                                                                             ds1.GetDecimal(ds1.GetOrdinal("tot_vfcpstret")),
                                                                             ds1.GetDecimal(ds1.GetOrdinal("tot_vicms_ufdest")),
                                                                             ds1.GetDecimal(ds1.GetOrdinal("tot_vicms_ufremet")),
                                                                             //------------------------------------
                                                                             transp_id,
                                                                             transp_modfrete,
                                                                             transp_cnpj,
                                                                             transp_xname,
                                                                             transp_ie,
                                                                             transp_ender,
                                                                             transp_xmun,
                                                                             transp_uf,
                                                                             transp_placa,
                                                                             transp_placa_uf,
                                                                             transp_rntc,
                                                                             ds1.GetInt32(ds1.GetOrdinal("transp_qvol")),
                                                                             transp_especie,
                                                                             ds1.GetDecimal(ds1.GetOrdinal("transp_pesol")),
                                                                             ds1.GetDecimal(ds1.GetOrdinal("transp_pesob")),
                                                                             //------------------------------------
                                                                             ds1.GetString(ds1.GetOrdinal("cobr_nfat")),
                                                                             ds1.GetDecimal(ds1.GetOrdinal("cobr_vorig")),
                                                                             ds1.GetDecimal(ds1.GetOrdinal("cobr_vdesc")),
                                                                             ds1.GetDecimal(ds1.GetOrdinal("cobr_vliq")),
                                                                             ds1.GetString(ds1.GetOrdinal("status")),
                                                                             img,
                                                                             ds1.GetDecimal(ds1.GetOrdinal("tot_vfcp_ufdest")),
                                                                             ds1.GetInt16(ds1.GetOrdinal("tipo_pis")),
                                                                             infcpl,
                                                                             null,//array de duplicatas
                                                                             tipo_cadastro,
                                                                             infadfisco,
                                                                             nprot,
                                                                             id_lote,
                                                                             canc_nseqevento,
                                                                             carta_nseqevento,
                                                                             xjust,
                                                                             dhrecbto,
                                                                             carta_correcao,
                                                                             id_csc,
                                                                             csc_token,
                                                                             ds1.GetDecimal(ds1.GetOrdinal("vtroco")),
                                                                             num_nfce,
                                                                             serie_nfce,
                                                                             id_representante,
                                                                             ds1.GetDecimal(ds1.GetOrdinal("comissao")),
                                                                             pdv_tipo,
                                                                             obs_duplicata,
                                                                             ds1.GetBoolean(ds1.GetOrdinal("num_reserv"))));
                                    }
                                }
                                // Closing here frees the connection before the next pass builds a
                                // new command on it, since Npgsql allows one open reader per
                                // connection. The enclosing using would also close the reader.
                                ds1.Close();
                            }
                        }
                    }
                }
                catch (Exception ex) { if(!Aux.MessagemErrosPostgres(ex.ToString())) { email.EnviaErro("SelectNFeCab - ObservableCollection<classNFeCabecalho> ListaNFeCab", ex.ToString()); MessageBox.Show("SelectNFeCab()\r\n\r\n" + ex.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Error); } }
            }

            // Reached after success or after the catch. If a later pass fails, the rows of earlier
            // statuses remain in the returned collection.
            return ListNFeCab;
        }
        
        /// <summary>
        /// Returns the qrcode text of the header whose id is IdNfe. It returns "" when no such row
        /// exists, the column is NULL, or the query fails. In web mode the web client's answer is
        /// returned instead.
        /// </summary>
        public async Task<string>QRCode(string StrCnn, int IdNfe)
        {
            string Valor = "";

            if (SharedVariables.apps.VersaoWeb)
            {
                return await wNFe.QRCode(IdNfe.ToString());
            }

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();

                    // IdNfe is an int, so the quoted literal holds only digits and an optional
                    // minus sign. PostgreSQL converts it to the id column's type before comparing.
                    string SQL = "select qrcode from nfe_cabecalho where id='"+IdNfe.ToString()+"'";

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // Returning inside the using blocks disposes the reader,
                                    // command and connection on the way out. A NULL value falls
                                    // through to the next row, if any.
                                    if(!ds1.IsDBNull(ds1.GetOrdinal("qrcode")))return ds1.GetString(ds1.GetOrdinal("qrcode"));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex) { if (!Aux.MessagemErrosPostgres(ex.ToString())) { email.EnviaErro("SelectNFeCab QRCode()", ex.ToString()); MessageBox.Show("SelectNFeCab()\r\n\r\n" + ex.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Error); } }
            }

            // Valor is never reassigned, so reaching this line always gives "".
            return Valor;
        }
        
        /// <summary>
        /// Lists headers with status 'T' issued between DataINI and DataFim whose num_nfe text or
        /// dest_razao_social starts with ValorPesquisa. id_destinatario 0 means any recipient but
        /// also requires nprot to be present. Any other value restricts the list to that recipient
        /// without the nprot test. Example: ValorPesquisa "12" matches num_nfe 12, 120 and 1234 and
        /// names starting with "12", while an empty value matches every row with a non-null num_nfe
        /// or name.
        /// </summary>
        public async Task<ObservableCollection<classNFeCabSaida>> ListaNFeSaidaAutorizada(string StrCnn, string ValorPesquisa, int id_destinatario, string DataINI, string DataFim)
        {
            ListNFeSaidaAutorizada = new ObservableCollection<classNFeCabSaida>();

            if (SharedVariables.apps.VersaoWeb)
            {
                // Web mode sends the recipient id as text and returns the web client's collection,
                // which replaces the property.
                ListNFeSaidaAutorizada = await wAuxNFe.ListaNFeSaidaAutorizada(ValorPesquisa, id_destinatario.ToString(), DataINI, DataFim);
                return ListNFeSaidaAutorizada;
            }

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    // Opening inside the try sends connection failures to the catch, which leaves
                    // the list empty.
                    Conex1.Open();

                    string SQL = "";

                    // The two query forms differ only in the recipient filter and the nprot test.
                    // Both select the same column list, which the reader below depends on by name.
                    if (id_destinatario == 0)
                    {
                        SQL = "SELECT id, num_nfe, serie, chave_nfe, modelo, num_nfce, id_destinatario, dest_razao_social, num_nfe, data_emissao, tot_vbc, tot_vicms, tot_vicms_deson, tot_vbcst, tot_vst, tot_vprod, tot_vfrete, tot_vseg, tot_vdesc, tot_vii, tot_vipi, tot_vipidevol, tot_vpis, tot_vcofins, tot_voutros, tot_vnf, tot_vtot_trib, tot_vfcp, tot_vfcpst, tot_vfcpstret, status, data_saida " +
                             "from nfe_cabecalho where nprot is not null and status = 'T' and data_emissao BETWEEN cast(@data_ini as timestamp) and cast(@data_fim as timestamp) " +
                             "and (cast(num_nfe as varchar) like @valor || '%' or dest_razao_social like @valor || '%') order by num_nfe desc, dest_razao_social";
                    }
                    else
                    {
                        SQL = "SELECT id, num_nfe, serie, chave_nfe, modelo, num_nfce, id_destinatario, dest_razao_social, num_nfe, data_emissao, tot_vbc, tot_vicms, tot_vicms_deson, tot_vbcst, tot_vst, tot_vprod, tot_vfrete, tot_vseg, tot_vdesc, tot_vii, tot_vipi, tot_vipidevol, tot_vpis, tot_vcofins, tot_voutros, tot_vnf, tot_vtot_trib, tot_vfcp, tot_vfcpst, tot_vfcpstret, status, data_saida " +
                              "from nfe_cabecalho where status = 'T' and id_destinatario ='" + id_destinatario.ToString() + "' and data_emissao BETWEEN cast(@data_ini as timestamp) and cast(@data_fim as timestamp) " +
                              "and (cast(num_nfe as varchar) like @valor || '%' or dest_razao_social like @valor || '%') order by num_nfe desc, dest_razao_social";
                    }
                    
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        // The dates are passed as text and cast to timestamp by PostgreSQL, so
                        // their format must be one it accepts. A null becomes "", which fails the
                        // cast and returns through the catch with an empty list. BETWEEN includes
                        // both ends, and a date with no time means midnight, so notes issued later
                        // on the DataFim day fall outside the range.
                        Cmd1.Parameters.AddWithValue("data_ini", DataINI ?? "");
                        Cmd1.Parameters.AddWithValue("data_fim", DataFim ?? "");
                        // This is the search prefix; a null becomes "", which makes the pattern
                        // '%' and matches every non-null value.
                        Cmd1.Parameters.AddWithValue("valor", ValorPesquisa ?? "");

                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // modelo defaults to 55 when NULL, which makes the displayed
                                    // number come from num_nfe.
                                    int serie = 0, modelo = 55;
                                    uint num_nfce = 0;
                                    string chave_nfe = "";

                                    DateTime DataSaida = new DateTime();

                                    // A NULL data_saida is passed on as DateTime.MinValue.
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("data_saida"))) DataSaida = ds1.GetDateTime(ds1.GetOrdinal("data_saida"));

                                    if (!ds1.IsDBNull(ds1.GetOrdinal("serie"))) serie = ds1.GetInt16(ds1.GetOrdinal("serie"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("chave_nfe"))) chave_nfe = ds1.GetString(ds1.GetOrdinal("chave_nfe"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("num_nfce"))) num_nfce = (uint)ds1.GetInt32(ds1.GetOrdinal("num_nfce"));
                                    // modelo decides which number is shown: 55 takes num_nfe, read
                                    // with no NULL check, and any other model takes num_nfce,
                                    // which is 0 when NULL. The conditional operator reads num_nfe
                                    // only for model 55, so a NULL num_nfe on another model does
                                    // not throw. A status of 'C' becomes a true flag and any other
                                    // text becomes false.
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("modelo"))) modelo = ds1.GetInt16(ds1.GetOrdinal("modelo"));

                                    // id, id_destinatario and dest_razao_social are read with
                                    // no NULL check. A NULL in any of them ends the listing
                                    // through the catch.
                                    ListNFeSaidaAutorizada.Add(new classNFeCabSaida(ds1.GetInt32(ds1.GetOrdinal("id")),
                                                                                    ds1.GetInt32(ds1.GetOrdinal("id_destinatario")),
                                                                                    ds1.GetString(ds1.GetOrdinal("dest_razao_social")),
                                                                                    modelo == 55 ? (uint)ds1.GetInt32(ds1.GetOrdinal("num_nfe")) : num_nfce, //Se for NFe o atributo recebe o número da nota fiscal, se for NFCe o atributo recebe o número da NFCe
                                                                                    serie,
                                                                                    chave_nfe,
                                                                                    ds1.GetDateTime(ds1.GetOrdinal("data_emissao")),
                                                                                    ds1.GetDecimal(ds1.GetOrdinal("tot_vbc")),
                                                                                    ds1.GetDecimal(ds1.GetOrdinal("tot_vicms")),
                                                                                    ds1.GetDecimal(ds1.GetOrdinal("tot_vicms_deson")),
                                                                                    ds1.GetDecimal(ds1.GetOrdinal("tot_vbcst")),
                                                                                    ds1.GetDecimal(ds1.GetOrdinal("tot_vst")),
                                                                                    ds1.GetDecimal(ds1.GetOrdinal("tot_vprod")),
                                                                                    ds1.GetDecimal(ds1.GetOrdinal("tot_vfrete")),
                                                                                    ds1.GetDecimal(ds1.GetOrdinal("tot_vseg")),
                                                                                    ds1.GetDecimal(ds1.GetOrdinal("tot_vdesc")),
                                                                                    ds1.GetDecimal(ds1.GetOrdinal("tot_vii")),
                                                                                    ds1.GetDecimal(ds1.GetOrdinal("tot_vipi")),
                                                                                    ds1.GetDecimal(ds1.GetOrdinal("tot_vipidevol")),
                                                                                    ds1.GetDecimal(ds1.GetOrdinal("tot_vpis")),
                                                                                    ds1.GetDecimal(ds1.GetOrdinal("tot_vcofins")),
                                                                                    ds1.GetDecimal(ds1.GetOrdinal("tot_voutros")),
                                                                                    ds1.GetDecimal(ds1.GetOrdinal("tot_vnf")),
                                                                                    ds1.GetDecimal(ds1.GetOrdinal("tot_vtot_trib")),
                                                                                    ds1.GetDecimal(ds1.GetOrdinal("tot_vfcp")),
                                                                                    ds1.GetDecimal(ds1.GetOrdinal("tot_vfcpst")),
                                                                                    ds1.GetDecimal(ds1.GetOrdinal("tot_vfcpstret")),
                                                                                    ds1.GetString(ds1.GetOrdinal("status")).Equals("C") ? true : false,
                                                                                    DataSaida));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex) { if (!Aux.MessagemErrosPostgres(ex.ToString())) { email.EnviaErro("Clase SelectNFeCab - ListaNFeSaidaAutorizada", ex.ToString()); MessageBox.Show("SelectNFeCab()\r\n\r\n" + ex.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Error); } }
            }

            // Holds the rows read before any failure, or an empty collection when nothing matched.
            return ListNFeSaidaAutorizada;
        }
        
        /// <summary>
        /// Returns the highest id in nfe_cabecalho, or 0 when the table is empty or the query
        /// fails. Unlike the list methods, a failure is written to the console and not shown in a
        /// message box. In web mode wAuxNFe supplies the value.
        /// </summary>
        public async Task<int> SelectMaxID(string StrCnn)
        {
            int id = 0;

            if (SharedVariables.apps.VersaoWeb)
            {
                return await wAuxNFe.SelectMaxID();
            }

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();

                    // An aggregate without GROUP BY always yields exactly one row. On an empty
                    // table max(id) is NULL, which the read below turns into 0.
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand("SELECT max(id) as id from nfe_cabecalho", Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id"))) id = ds1.GetInt32(ds1.GetOrdinal("id")); else id = 0;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex) { if (!Aux.MessagemErrosPostgres(ex.ToString())) { email.EnviaErro("SelectNFeCab - SelectMaxID()", "Clase SelectNFeCab - SelectMaxID()\r\n\r\n" + ex.ToString()); Console.WriteLine(ex.ToString()); } id = 0; }
            }

            // The catch also sets id to 0, so the value alone cannot tell an empty table from a
            // failed query.
            return id;
        }
        
        /// <summary>
        /// Stores the file at varFilePath as bytea in nfe_xml_saida together with the note id and
        /// issue date. It returns false when the insert fails and true once the insert runs.
        /// Reading the file and opening the connection sit outside any try, so a missing file or an
        /// unreachable database throws to the caller and no false is returned.
        /// </summary>
        public async Task<bool> GravarXMLSaida(string StrConn, string varFilePath, int Id_NFe, DateTime dataEmisao)
        {
            byte[] file;

            // The whole file is read into memory before the mode check, so the web and database
            // paths send the same bytes. The stream length is cast to int for ReadBytes.
            using (var stream = new FileStream(varFilePath, FileMode.Open, FileAccess.Read))
            {
                using (var reader = new BinaryReader(stream))
                {
                    file = reader.ReadBytes((int)stream.Length);
                }
            }

            if (SharedVariables.apps.VersaoWeb)
            {
                // The web client takes the file bytes as a Base64 string.
                string base64String = Convert.ToBase64String(file);

                // dataEmisao is formatted with the current culture's default pattern and its
                // slashes are replaced by dots. Under a dd/MM/yyyy culture the date part becomes
                // dd.MM.yyyy, while the time part keeps its colons.
                return await wNFe.InsertXMLSaida(base64String, Id_NFe.ToString(), dataEmisao.ToString().Replace("/", "."));
            }

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
            {
                Conex1.Open();

                string INSERT = "insert into nfe_xml_saida (id_nf, xml, data_emisao) values (@id_nf, @xml, @data_emisao) ";

                using (NpgsqlCommand pgCom = new NpgsqlCommand(INSERT, Conex1))
                {
                    pgCom.Parameters.AddWithValue("id_nf", Id_NFe);
                    // The bytea parameter is declared with the array length as its size, so the
                    // whole file content is sent.
                    pgCom.Parameters.Add("xml", NpgsqlDbType.Bytea, file.Length).Value = file;
                    pgCom.Parameters.AddWithValue("data_emisao", dataEmisao);

                    // Any failure of the insert is reported and turned into false. The return true
                    // below is reached only after the insert completes.
                    try { pgCom.ExecuteNonQuery(); }
                    catch (Exception ex) { if (!Aux.MessagemErrosPostgres(ex.ToString())) { email.EnviaErro("SelectNFeCab - GravarXMLSaida()", ex.ToString()); Console.WriteLine(ex.ToString()); } return false; }
                }

                return true;
            }
        }
        
        /// <summary>
        /// Writes the file at FilePath into the xml column of the nfe_carta_correcao row with the
        /// given id. A result of true means the UPDATE ran, not that a row matched: an unknown id
        /// updates nothing and still returns true. Only NpgsqlException is caught, so other
        /// exceptions reach the caller, as do file and connection errors raised before the try.
        /// </summary>
        public async Task<bool> GravaXMLCartaCorrecao(string StrConn, string FilePath, int id)
        {
            byte[] file;

            using (var _stream = new FileStream(FilePath, FileMode.Open, FileAccess.Read))
            {
                using (var reader = new BinaryReader(_stream))
                {
                    file = reader.ReadBytes((int)_stream.Length);
                }
            }

            if (SharedVariables.apps.VersaoWeb)
            {
                string base64String = Convert.ToBase64String(file);

                // The web client receives the id as text and the file bytes as Base64.
                return await wNFe.UpdateXMLCartaCorrecao(id.ToString(), base64String);
            }

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
            {
                Conex1.Open();
                
                // This statement uses :name placeholders, which Npgsql accepts alongside the @name
                // form used by the other commands here.
                using (NpgsqlCommand pgCom = new NpgsqlCommand("update nfe_carta_correcao set xml = :xml where id = :id;", Conex1))
                {
                    try
                    {
                        // Parameters are added without values and then filled by index, so the
                        // order of these two Add calls must match indexes 0 and 1 below.
                        pgCom.Parameters.Add(new NpgsqlParameter("xml", NpgsqlDbType.Bytea));
                        pgCom.Parameters.Add(new NpgsqlParameter("id", NpgsqlDbType.Integer));

                        pgCom.Parameters[0].Value = file;
                        pgCom.Parameters[1].Value = id;

                        pgCom.ExecuteNonQuery();

                        return true;
                    }
                    catch (NpgsqlException ex) { if (!Aux.MessagemErrosPostgres(ex.ToString())) { email.EnviaErro("SelectNFeCab - GravaXMLCartaCorrecao()", ex.ToString()); Console.WriteLine(ex.ToString()); } return false; }
                }
            }
        }
        
        /// <summary>
        /// Follows the same flow as GravarXMLSaida but stores the file in nfe_xml_cancelamento. In
        /// web mode it calls InsertXMLCancelamento with the same dot-separated date text.
        /// </summary>
        public async Task<bool> GravarXMLCancelamento(string StrConn, string varFilePath, int Id_NFe, DateTime dataEmisao)
        {
            byte[] file;

            // The file is read before the mode check and outside any try, so a missing or locked
            // file throws to the caller in both modes.
            using (var stream = new FileStream(varFilePath, FileMode.Open, FileAccess.Read))
            {
                using (var reader = new BinaryReader(stream))
                {
                    file = reader.ReadBytes((int)stream.Length);
                }
            }

            if (SharedVariables.apps.VersaoWeb)
            {
                string base64String = Convert.ToBase64String(file);

                return await wNFe.InsertXMLCancelamento(base64String, Id_NFe.ToString(), dataEmisao.ToString().Replace("/", "."));
            }

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
            {
                Conex1.Open();

                string INSERT = "insert into nfe_xml_cancelamento (id_nf, xml, data_emisao) values (@id_nf, @xml, @data_emisao) ";

                using (NpgsqlCommand pgCom = new NpgsqlCommand(INSERT, Conex1))
                {
                    pgCom.Parameters.AddWithValue("id_nf", Id_NFe);
                    pgCom.Parameters.Add("xml", NpgsqlDbType.Bytea, file.Length).Value = file;
                    pgCom.Parameters.AddWithValue("data_emisao", dataEmisao);

                    // As in GravarXMLSaida, a failed insert is reported and gives false, and the
                    // method returns true only after the insert completes.
                    try { pgCom.ExecuteNonQuery(); }
                    catch (Exception ex) { if (!Aux.MessagemErrosPostgres(ex.ToString())) { email.EnviaErro("SelectNFeCab - GravarXMLCancelamento()", ex.ToString()); Console.WriteLine(ex.ToString()); } return false; }
                }

                return true;
            }
        }
        
        /// <summary>
        /// Looks up a note by number and series and returns its id, dest_razao_social and tot_vnf
        /// as strings under those keys. It has no web branch and always queries the database at
        /// StrCnn. No match gives an empty dictionary. When two rows match, the second
        /// values.Add("id") throws ArgumentException for the duplicate key, and the catch handles
        /// it. The dictionary then keeps the first row's three values.
        /// </summary>
        public async Task<Dictionary<string, string>> BuscaInfoNFe(string StrCnn, int num_nfe, int serie_nfe)
        {
            Dictionary<string, string> values = new Dictionary<string, string>();

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();

                    // num_nfe and serie are ints embedded as quoted literals, which PostgreSQL
                    // converts to the column types. No ORDER BY is given, so when several rows
                    // match, which one is read first is not fixed.
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand("SELECT id, dest_razao_social, tot_vnf from nfe_cabecalho where num_nfe='" + num_nfe.ToString() + "' and serie='" + serie_nfe.ToString() + "';", Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // NULLs become "0", "" and "0", so all three keys are present
                                    // whenever a row is read.
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id"))) values.Add("id", ds1.GetInt32(ds1.GetOrdinal("id")).ToString()); else values.Add("id", "0");

                                    if (!ds1.IsDBNull(ds1.GetOrdinal("dest_razao_social"))) values.Add("dest_razao_social", ds1.GetString(ds1.GetOrdinal("dest_razao_social"))); else values.Add("dest_razao_social", "");

                                    // decimal.ToString uses the current culture, so under a
                                    // comma-decimal culture a total of 1234.50 becomes "1234,50".
                                    // A caller parsing this value must use the same culture.
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("tot_vnf"))) values.Add("tot_vnf", ds1.GetDecimal(ds1.GetOrdinal("tot_vnf")).ToString()); else values.Add("tot_vnf", "0");
                                }
                            }
                        }
                    }
                }
                catch (Exception ex) { if (!Aux.MessagemErrosPostgres(ex.ToString())) { email.EnviaErro("SelectNFeCab - BuscaIdNFe()", ex.ToString()); Console.WriteLine(ex.ToString()); } }
            }

            // Returned after success or after the catch; the dictionary may be empty or hold one
            // row's values.
            return values;
        }
    }
}
