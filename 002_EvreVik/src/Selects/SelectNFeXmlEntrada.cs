/*
 * Reads headers of imported NF-e entry documents from PostgreSQL, joining table nfe_imp_cab_xml
 * with clifor, and turns each row into a view-model object inside an ObservableCollection. Most
 * methods first check SharedVariables.apps.VersaoWeb; when it is true they return the result of a
 * web-service client and never open StrCnn. Each list method stores its result in a public
 * property and returns that same instance, so a caller holding the property sees the latest call.
 * ListaAnoEmissao, Listafornecedor, ListaMesEmissao and ListaForneProd take parameters that narrow
 * step by step: a year, then a supplier in that year, then a month for both. Every database error
 * is caught and, unless Aux.MessagemErrosPostgres returns true, is emailed and shown in a message
 * box; the method then returns whatever it had gathered.
 */
using EvreVik.ViewModel;
using Npgsql;
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows;

namespace EvreVik.Selects
{
    public class SelectNFeXmlEntrada
    {
        private App app = System.Windows.Application.Current as App;
        /// <summary>
        /// Each catch block passes the method name and the full exception text to EnviaErro when
        /// the Postgres error check returns false.
        /// </summary>
        private Email.EnviaEmailSSL email = new Email.EnviaEmailSSL();
        /// <summary>
        /// MessagemErrosPostgres receives the exception text; a true result stops the email and the
        /// message box in every catch block here.
        /// </summary>
        private global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();
        /// <summary>
        /// Web client for ListaPorID_NFeEntrada, ListaAnoEmissao, Listafornecedor, ListaMesEmissao
        /// and ListaForneProd when VersaoWeb is true.
        /// </summary>
        private classWebServiceRestFull.classWebImportNFe wImpNfe = new classWebServiceRestFull.classWebImportNFe();
        /// <summary>
        /// Web client for ListaNFeEntradaDadosEmi and ListaNFeEntradaAno when VersaoWeb is true.
        /// </summary>
        private classWebServiceRestFull.classWebSelectsAuxImport wImpNfeSelcAux = new classWebServiceRestFull.classWebSelectsAuxImport();

        /// <summary>
        /// Shared by ListaNFeEntradaDadosEmi and ListaPorID_NFeEntrada: each call replaces the
        /// collection, so a binding to this property shows the result of whichever method ran last.
        /// </summary>
        public ObservableCollection<classNFeCabXmlEntrada> ListNFeEntradaDadosEmi { get; set; }
        
        /// <summary>
        /// Returns entry notes issued between DataINI and DataFim whose number, company name or key
        /// starts with ValorPesquisa; id_destinatario of zero means any clifor, any other value
        /// restricts to that clifor.
        /// </summary>
        public async Task<ObservableCollection<classNFeCabXmlEntrada>> ListaNFeEntradaDadosEmi(string StrCnn, string ValorPesquisa, int id_destinatario, string DataINI, string DataFim)
        {
            // The list is created before the web branch, so even a failed database call returns an
            // empty collection rather than null.
            ListNFeEntradaDadosEmi = new ObservableCollection<classNFeCabXmlEntrada>();

            // In web mode StrCnn is ignored and the web client's collection replaces the one
            // created above.
            if (SharedVariables.apps.VersaoWeb == true)
            {
                ListNFeEntradaDadosEmi = await wImpNfeSelcAux.ListaNFeEntradaDadosEmi(ValorPesquisa, id_destinatario.ToString(), DataINI, DataFim);
                return ListNFeEntradaDadosEmi;
            }

            int id = 0;

            // The try sits inside the using block, so the connection is disposed both after
            // success and after a caught exception.
            using (var Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();

                    string SQL = "";

                    // Zero selects the query without a clifor filter; any other id adds a clause
                    // on n.id_clifor.
                    if (id_destinatario == 0)
                    {
                        // The comma join with n.id_clifor = c.id_clifor drops notes whose clifor
                        // row is missing. The phone and email subqueries each take one row with
                        // limit 1 and no order, so when a clifor has several phones or several
                        // emails flagged email_nfe, which one appears is not fixed. Phone text is
                        // built as "(ddd) numero". Rows sort by note number descending, then
                        // company name.
                        SQL = "Select n.id, n.num_nfe, n.chave, c.razaosocial, c.nomefantasia, c.cnpj_cpf, c.cidade, c.uf, c.id_clifor, " +
                            "c.inscricao_ci, c.ind_ie_dest, c.inscricao_municipal, c.codcidade, c.logradouro, c.numero, c.complemento, c.bairro, c.cep, " +
                            "'1058' as emi_idpais, 'BRASIL' as emi_xpais, c.crt, 'F' as tipo_cadastro, (select '(' || ddd || ') ' || numerofone from clifor_fone f where n.id_clifor = f.id_clifor limit 1) as dest_fone, " +
                            "(select email from clifor_email e where e.id_clifor = n.id_clifor and e.email_nfe = true limit 1) as email, " +
                            "data_emissao, n.cancelado, n.tot_vnf from nfe_imp_cab_xml n, clifor c " +
                            "where n.id_clifor = c.id_clifor " +
                            "and data_emissao BETWEEN @DataINI and @DataFim " +
                            "and (cast(num_nfe as varchar) like @ValorPesquisa or razaosocial like @ValorPesquisa or n.chave like @ValorPesquisa ) " +
                            "order by num_nfe desc, razaosocial";
                    }
                    else
                    {
                        // Same column list as the query above, plus n.id_clifor compared with the
                        // integer's text inside a quoted literal, which PostgreSQL converts to the
                        // column's type.
                        SQL = "Select n.id, n.num_nfe, n.chave, c.razaosocial, c.nomefantasia, c.cnpj_cpf, c.cidade, c.uf, c.id_clifor, " +
                            "c.inscricao_ci, c.ind_ie_dest, c.inscricao_municipal, c.codcidade, c.logradouro, c.numero, c.complemento, c.bairro, c.cep, " +
                            "'1058' as emi_idpais, 'BRASIL' as emi_xpais, c.crt, 'F' as tipo_cadastro, (select '(' || ddd || ') ' || numerofone from clifor_fone f where n.id_clifor = f.id_clifor limit 1) as dest_fone, " +
                            "(select email from clifor_email e where e.id_clifor = n.id_clifor and e.email_nfe = true limit 1) as email, " +
                            "data_emissao, n.cancelado, n.tot_vnf from nfe_imp_cab_xml n, clifor c " +
                            "where n.id_clifor = c.id_clifor " +
                            "and n.id_clifor ='" + id_destinatario.ToString() + "' and data_emissao BETWEEN @DataINI and @DataFim " +
                            "and (cast(num_nfe as varchar) like @ValorPesquisa or razaosocial like @ValorPesquisa or n.chave like @ValorPesquisa) " +
                            "order by num_nfe desc, razaosocial";
                    }


                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        // NpgsqlDbType.Unknown sends the date text untyped, so the server reads it
                        // with the type of data_emissao. A null date becomes an empty string,
                        // which the server cannot read as a date; the resulting error lands in the
                        // catch block and the list stays empty.
                        Cmd1.Parameters.Add(new NpgsqlParameter("DataINI", NpgsqlTypes.NpgsqlDbType.Unknown) { Value = DataINI ?? "" });
                        Cmd1.Parameters.Add(new NpgsqlParameter("DataFim", NpgsqlTypes.NpgsqlDbType.Unknown) { Value = DataFim ?? "" });
                        // Prefix match: ValorPesquisa "12" becomes "12%", matching note numbers
                        // 12, 120 or 1234 and any name or key starting with "12". An empty or null
                        // ValorPesquisa becomes "%", which matches every non-null value. LIKE in
                        // PostgreSQL is case-sensitive.
                        Cmd1.Parameters.AddWithValue("ValorPesquisa", ValorPesquisa + "%");

                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {

                                    // Defaults used when the matching column is NULL: crt -1,
                                    // ind_ie_dest 1, empty strings for email, phone and municipal
                                    // registration.
                                    Int32 crt = -1;
                                    Int32 ind_ie_dest = 1;
                                    string email = "";
                                    string dest_fone = "";
                                    string inscricao_municipal = "";

                                    // Holds the current row id; the constructor call below reads
                                    // the id column again on its own.
                                    id = ds1.GetInt32(ds1.GetOrdinal("id"));

                                    if (!ds1.IsDBNull(ds1.GetOrdinal("email"))) email = ds1.GetString(ds1.GetOrdinal("email"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("dest_fone"))) dest_fone = ds1.GetString(ds1.GetOrdinal("dest_fone"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("inscricao_municipal"))) inscricao_municipal = ds1.GetString(ds1.GetOrdinal("inscricao_municipal"));
                                    // crt is read with GetInt16, so the column must hold a type
                                    // the reader accepts as Int16.
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("crt"))) crt = ds1.GetInt16(ds1.GetOrdinal("crt"));

                                    // ind_ie_dest is read with GetInt16 here; when it is NULL the
                                    // value is derived from inscricao_ci instead of keeping the
                                    // default.
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("ind_ie_dest"))) ind_ie_dest = ds1.GetInt16(ds1.GetOrdinal("ind_ie_dest"));
                                    else
                                    {
                                        string inscricao_ci = "";
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("inscricao_ci"))) inscricao_ci = ds1.GetString(ds1.GetOrdinal("inscricao_ci"));

                                        // Example: NULL ind_ie_dest with inscricao_ci NULL or ""
                                        // gives 2; with inscricao_ci "123456" it gives 1.
                                        if (string.IsNullOrEmpty(inscricao_ci)) ind_ie_dest = 2;// 2- Contribuinte isento de Inscrição;
                                        else ind_ie_dest = 1;
                                    }


                                    // Arguments are positional and must keep the order of the
                                    // classNFeCabXmlEntrada constructor. num_nfe is read as Int32
                                    // and cast to uint. Columns read straight with GetString,
                                    // GetInt32 and the like have no NULL check, so a NULL in any
                                    // of them throws, the loop stops, and rows already added stay
                                    // in the returned list.
                                    ListNFeEntradaDadosEmi.Add(new classNFeCabXmlEntrada(ds1.GetInt32(ds1.GetOrdinal("id")), (uint)ds1.GetInt32(ds1.GetOrdinal("num_nfe")), ds1.GetString(ds1.GetOrdinal("chave")),
                                        ds1.GetString(ds1.GetOrdinal("razaosocial")), ds1.GetString(ds1.GetOrdinal("nomefantasia")), ds1.GetString(ds1.GetOrdinal("cnpj_cpf")), ds1.GetString(ds1.GetOrdinal("cidade")),
                                        ds1.GetString(ds1.GetOrdinal("uf")), ds1.GetInt32(ds1.GetOrdinal("id_clifor")), ds1.GetString(ds1.GetOrdinal("inscricao_ci")),
                                        inscricao_municipal, ds1.GetInt32(ds1.GetOrdinal("codcidade")), ds1.GetString(ds1.GetOrdinal("logradouro")),
                                        ds1.GetString(ds1.GetOrdinal("numero")), ds1.GetString(ds1.GetOrdinal("complemento")), ds1.GetString(ds1.GetOrdinal("bairro")),
                                        ds1.GetString(ds1.GetOrdinal("cep")), ds1.GetString(ds1.GetOrdinal("emi_idpais")), ds1.GetString(ds1.GetOrdinal("emi_xpais")),
                                        crt, ds1.GetString(ds1.GetOrdinal("tipo_cadastro")), dest_fone, email, ds1.GetBoolean(ds1.GetOrdinal("cancelado")), 
                                        ds1.GetDecimal(ds1.GetOrdinal("tot_vnf")), ds1.GetDateTime(ds1.GetOrdinal("data_emissao")), ind_ie_dest));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // When the check returns false the error is reported twice, by email and in a
                    // blocking message box, both tagged with this method's name.
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        this.email.EnviaErro("SelectNFeXmlEntrada ListaNFeEntradaDadosEmi()", ex.ToString());
                        MessageBox.Show("SelectNFeXmlEntrada ListaNFeEntradaDadosEmi()\r\n\r\n" + ex.ToString(), "SSL - Erro", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            // The list may be partial if a row failed mid-loop, or empty if the connection or
            // query failed.
            return ListNFeEntradaDadosEmi;
        }


        /// <summary>
        /// Filled only by ListaNFeEntradaAno.
        /// </summary>
        public ObservableCollection<classNFeCabXmlEntrada> ListNFeEntradaXML { get; set; }
        
        /// <summary>
        /// Filters notes by year, month, supplier id or access key according to which of the string
        /// arguments are empty; all four are compared with "" and not checked for null.
        /// </summary>
        public async Task<ObservableCollection<classNFeCabXmlEntrada>> ListaNFeEntradaAno(string StrCnn, 
            string ano, string mes, string id_fornecedor, string chave)
        {
            // Created first, so the return value is never null in database mode.
            ListNFeEntradaXML = new ObservableCollection<classNFeCabXmlEntrada>();

            if (SharedVariables.apps.VersaoWeb == true)
            {
                // The web client receives the four filters as given, without the branch selection
                // done below.
                ListNFeEntradaXML = await wImpNfeSelcAux.ListaNFeEntradaAno(ano, mes, id_fornecedor, chave);
                return ListNFeEntradaXML;
            }

            using (var Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();

                    string SQL = "";
                    // Branches are tested in order: year only; year and supplier; year, month and
                    // supplier; then key; otherwise every note. Example: year and month set but
                    // supplier empty matches none of the first three, so with chave empty it falls
                    // to the last branch and returns all notes. chave is only looked at when the
                    // first three fail, so a key passed together with a year alone is ignored. A
                    // null argument makes Equals throw, and the catch block handles it.
                    if (!ano.Equals("") && mes.Equals("") && id_fornecedor.Equals(""))
                    { 
                        SQL = "Select n.id, n.num_nfe, n.chave, c.razaosocial, c.nomefantasia, c.cnpj_cpf, c.cidade, c.uf, c.id_clifor, " +
                            "c.inscricao_ci, c.ind_ie_dest, c.inscricao_municipal, c.codcidade, c.logradouro, c.numero, c.complemento, c.bairro, c.cep, " +
                            "'1058' as emi_idpais, 'BRASIL' as emi_xpais, c.crt, 'F' as tipo_cadastro, (select '(' || ddd || ') ' || numerofone from clifor_fone f where n.id_clifor = f.id_clifor limit 1) as dest_fone, " +
                            "(select email from clifor_email e where e.id_clifor = n.id_clifor and e.email_nfe = true limit 1) as email, " +
                            "data_emissao, n.cancelado, n.tot_vnf from nfe_imp_cab_xml n, clifor c " +
                            "where n.id_clifor = c.id_clifor " +
                            "and EXTRACT(YEAR FROM n.data_emissao) = @ano order by num_nfe desc, razaosocial";
                    }
                    else if (!ano.Equals("") && mes.Equals("") && !id_fornecedor.Equals(""))
                    {
                        SQL = "Select n.id, n.num_nfe, n.chave, c.razaosocial, c.nomefantasia, c.cnpj_cpf, c.cidade, c.uf, c.id_clifor, " +
                            "c.inscricao_ci, c.ind_ie_dest, c.inscricao_municipal, c.codcidade, c.logradouro, c.numero, c.complemento, c.bairro, c.cep, " +
                            "'1058' as emi_idpais, 'BRASIL' as emi_xpais, c.crt, 'F' as tipo_cadastro, (select '(' || ddd || ') ' || numerofone from clifor_fone f where n.id_clifor = f.id_clifor limit 1) as dest_fone, " +
                            "(select email from clifor_email e where e.id_clifor = n.id_clifor and e.email_nfe = true limit 1) as email, " +
                            "data_emissao, n.cancelado, n.tot_vnf from nfe_imp_cab_xml n, clifor c " +
                            "where n.id_clifor = c.id_clifor " +
                            "and EXTRACT(YEAR FROM n.data_emissao) = @ano and c.id_clifor = @id_fornecedor order by num_nfe desc, razaosocial";
                    }
                    else if (!ano.Equals("") && !mes.Equals("") && !id_fornecedor.Equals(""))
                    {
                        // Needs all three of year, month and supplier; a month without a supplier
                        // never reaches this branch.
                        SQL = "Select n.id, n.num_nfe, n.chave, c.razaosocial, c.nomefantasia, c.cnpj_cpf, c.cidade, c.uf, c.id_clifor, " +
                            "c.inscricao_ci, c.ind_ie_dest, c.inscricao_municipal, c.codcidade, c.logradouro, c.numero, c.complemento, c.bairro, c.cep, " +
                            "'1058' as emi_idpais, 'BRASIL' as emi_xpais, c.crt, 'F' as tipo_cadastro, (select '(' || ddd || ') ' || numerofone from clifor_fone f where n.id_clifor = f.id_clifor limit 1) as dest_fone, " +
                            "(select email from clifor_email e where e.id_clifor = n.id_clifor and e.email_nfe = true limit 1) as email, " +
                            "data_emissao, n.cancelado, n.tot_vnf from nfe_imp_cab_xml n, clifor c " +
                            "where n.id_clifor = c.id_clifor " +
                            "and " +
                            "EXTRACT(YEAR FROM n.data_emissao) = @ano and EXTRACT(MONTH FROM n.data_emissao) = @mes and c.id_clifor = @id_fornecedor order by num_nfe desc, razaosocial";
                    }
                    else if (!chave.Equals(""))
                    {
                        SQL = "Select n.id, n.num_nfe, n.chave, c.razaosocial, c.nomefantasia, c.cnpj_cpf, c.cidade, c.uf, c.id_clifor, " +
                            "c.inscricao_ci, c.ind_ie_dest, c.inscricao_municipal, c.codcidade, c.logradouro, c.numero, c.complemento, c.bairro, c.cep, " +
                            "'1058' as emi_idpais, 'BRASIL' as emi_xpais, c.crt, 'F' as tipo_cadastro, (select '(' || ddd || ') ' || numerofone from clifor_fone f where n.id_clifor = f.id_clifor limit 1) as dest_fone, " +
                            "(select email from clifor_email e where e.id_clifor = n.id_clifor and e.email_nfe = true limit 1) as email, " +
                            "data_emissao, n.cancelado, n.tot_vnf from nfe_imp_cab_xml n, clifor c " +
                            "where n.id_clifor = c.id_clifor " +
                            "and " +
                            "n.chave = @chave order by num_nfe desc, razaosocial";
                    }
                    else
                    {
                        // No filter beyond the join: every note with a matching clifor row.
                        SQL = "Select n.id, n.num_nfe, n.chave, c.razaosocial, c.nomefantasia, c.cnpj_cpf, c.cidade, c.uf, c.id_clifor, " +
                            "c.inscricao_ci, c.ind_ie_dest, c.inscricao_municipal, c.codcidade, c.logradouro, c.numero, c.complemento, c.bairro, c.cep, " +
                            "'1058' as emi_idpais, 'BRASIL' as emi_xpais, c.crt, 'F' as tipo_cadastro, (select '(' || ddd || ') ' || numerofone from clifor_fone f where n.id_clifor = f.id_clifor limit 1) as dest_fone, " +
                            "(select email from clifor_email e where e.id_clifor = n.id_clifor and e.email_nfe = true limit 1) as email, " +
                            "data_emissao, n.cancelado, n.tot_vnf from nfe_imp_cab_xml n, clifor c " +
                            "where n.id_clifor = c.id_clifor order by num_nfe desc, razaosocial";
                    }
                    
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        // All four parameters are added whatever branch built the SQL; a null
                        // value becomes an empty string.
                        Cmd1.Parameters.Add(new NpgsqlParameter("ano", NpgsqlTypes.NpgsqlDbType.Unknown) { Value = ano ?? "" });
                        Cmd1.Parameters.Add(new NpgsqlParameter("mes", NpgsqlTypes.NpgsqlDbType.Unknown) { Value = mes ?? "" });
                        Cmd1.Parameters.Add(new NpgsqlParameter("id_fornecedor", NpgsqlTypes.NpgsqlDbType.Unknown) { Value = id_fornecedor ?? "" });
                        Cmd1.Parameters.Add(new NpgsqlParameter("chave", NpgsqlTypes.NpgsqlDbType.Unknown) { Value = chave ?? "" });

                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {

                                    // Same defaults as ListaNFeEntradaDadosEmi, but here a NULL
                                    // ind_ie_dest simply keeps 1, with no derivation from
                                    // inscricao_ci.
                                    Int32 crt = -1;
                                    Int32 ind_ie_dest = 1;
                                    string email = "";
                                    string dest_fone = "";
                                    string inscricao_municipal = "";

                                    if (!ds1.IsDBNull(ds1.GetOrdinal("email"))) email = ds1.GetString(ds1.GetOrdinal("email"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("dest_fone"))) dest_fone = ds1.GetString(ds1.GetOrdinal("dest_fone"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("inscricao_municipal"))) inscricao_municipal = ds1.GetString(ds1.GetOrdinal("inscricao_municipal"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("crt"))) crt = ds1.GetInt16(ds1.GetOrdinal("crt"));
                                    // ind_ie_dest is read with GetInt32 in this method.
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("ind_ie_dest"))) ind_ie_dest = ds1.GetInt32(ds1.GetOrdinal("ind_ie_dest"));

                                    // Same positional constructor call as in
                                    // ListaNFeEntradaDadosEmi; inscricao_ci and the other
                                    // unchecked columns throw on NULL.
                                    ListNFeEntradaXML.Add(new classNFeCabXmlEntrada(ds1.GetInt32(ds1.GetOrdinal("id")), (uint)ds1.GetInt32(ds1.GetOrdinal("num_nfe")), ds1.GetString(ds1.GetOrdinal("chave")),
                                        ds1.GetString(ds1.GetOrdinal("razaosocial")), ds1.GetString(ds1.GetOrdinal("nomefantasia")), ds1.GetString(ds1.GetOrdinal("cnpj_cpf")), ds1.GetString(ds1.GetOrdinal("cidade")),
                                        ds1.GetString(ds1.GetOrdinal("uf")), ds1.GetInt32(ds1.GetOrdinal("id_clifor")), ds1.GetString(ds1.GetOrdinal("inscricao_ci")),
                                        inscricao_municipal, ds1.GetInt32(ds1.GetOrdinal("codcidade")), ds1.GetString(ds1.GetOrdinal("logradouro")),
                                        ds1.GetString(ds1.GetOrdinal("numero")), ds1.GetString(ds1.GetOrdinal("complemento")), ds1.GetString(ds1.GetOrdinal("bairro")),
                                        ds1.GetString(ds1.GetOrdinal("cep")), ds1.GetString(ds1.GetOrdinal("emi_idpais")), ds1.GetString(ds1.GetOrdinal("emi_xpais")),
                                        crt, ds1.GetString(ds1.GetOrdinal("tipo_cadastro")), dest_fone, email, ds1.GetBoolean(ds1.GetOrdinal("cancelado")),
                                        ds1.GetDecimal(ds1.GetOrdinal("tot_vnf")), ds1.GetDateTime(ds1.GetOrdinal("data_emissao")), ind_ie_dest));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        this.email.EnviaErro("SelectNFeXmlEntrada ListaNFeEntradaAno()", ex.ToString());
                        MessageBox.Show("SelectNFeXmlEntrada ListaNFeEntradaAno()\r\n\r\n" + ex.ToString(), "SSL - Erro", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            // Empty when no branch's query matched or when the catch block ran.
            return ListNFeEntradaXML;
        }


        /// <summary>
        /// Looks up the access key of one note by its id, with no web branch. Returns "" when no
        /// row matches, when the key is NULL, or after a caught error.
        /// </summary>
        public async Task<string> SelectChaveNFeEntrada(string StrCnn, int id)
        {
            string chave = "";

            using (var Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();

                    // The integer's text is placed in a quoted literal compared with the id
                    // column.
                    string SQL = "Select chave from nfe_imp_cab_xml where id='" + id.ToString() + "';";

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                // If several rows came back, the last non-null key would win.
                                while (ds1.Read())
                                {
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("chave")))
                                    {
                                        chave = ds1.GetString(ds1.GetOrdinal("chave"));
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectNFeXmlEntrada SelectChaveNFeEntrada()", ex.ToString());
                        MessageBox.Show("SelectNFeXmlEntrada SelectChaveNFeEntrada()\r\n\r\n" + ex.ToString(), "SSL - Erro", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            return chave;
        }


        /// <summary>
        /// Loads a single note by id into ListNFeEntradaDadosEmi, so it replaces any list produced
        /// by ListaNFeEntradaDadosEmi.
        /// </summary>
        public async Task<ObservableCollection<classNFeCabXmlEntrada>> ListaPorID_NFeEntrada(string StrCnn, int id_nfe)
        {
            ListNFeEntradaDadosEmi = new ObservableCollection<classNFeCabXmlEntrada>();

            if (SharedVariables.apps.VersaoWeb == true)
            {
                // Uses wImpNfe, not the auxiliary client used by the search method.
                ListNFeEntradaDadosEmi = await wImpNfe.ListaPorID_NFeEntrada(id_nfe.ToString());
                return ListNFeEntradaDadosEmi;
            }

            using (var Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();

                    string SQL = "";

                    // Same column list as the search queries, filtered only by n.id; there is no
                    // date or text filter and no ORDER BY.
                    SQL = "Select n.id, n.num_nfe, n.chave, c.razaosocial, c.nomefantasia, c.cnpj_cpf, c.cidade, c.uf, c.id_clifor, " +
                        "c.inscricao_ci, c.ind_ie_dest, c.inscricao_municipal, c.codcidade, c.logradouro, c.numero, c.complemento, c.bairro, c.cep, " +
                        "'1058' as emi_idpais, 'BRASIL' as emi_xpais, c.crt, 'F' as tipo_cadastro, (select '(' || ddd || ') ' || numerofone from clifor_fone f where n.id_clifor = f.id_clifor limit 1) as dest_fone, " +
                        "(select email from clifor_email e where e.id_clifor = n.id_clifor and e.email_nfe = true limit 1) as email, " +
                        "data_emissao, n.cancelado, n.tot_vnf from nfe_imp_cab_xml n, clifor c " +
                        "where n.id_clifor = c.id_clifor " +
                        "and n.id ='" + id_nfe.ToString() + "'";

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // Defaults here differ from the other two header readers: crt
                                    // and ind_ie_dest fall back to 0, and inscricao_ci is
                                    // null-checked and falls back to "".
                                    string email = "";
                                    string dest_fone = "";
                                    string inscricao_municipal = "";
                                    string inscricao_ci = "";
                                    int ind_ie_dest = 0;
                                    int crt = 0; 

                                    if (!ds1.IsDBNull(ds1.GetOrdinal("email"))) email = ds1.GetString(ds1.GetOrdinal("email"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("dest_fone"))) dest_fone = ds1.GetString(ds1.GetOrdinal("dest_fone"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("inscricao_municipal"))) inscricao_municipal = ds1.GetString(ds1.GetOrdinal("inscricao_municipal"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("inscricao_ci"))) inscricao_ci = ds1.GetString(ds1.GetOrdinal("inscricao_ci"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("ind_ie_dest"))) ind_ie_dest = ds1.GetInt32(ds1.GetOrdinal("ind_ie_dest"));
                                    // crt and ind_ie_dest are read with GetInt32 in this method.
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("crt"))) crt = ds1.GetInt32(ds1.GetOrdinal("crt"));

                                    // With a unique id the list holds one element, or none when
                                    // the id or its clifor row is missing.
                                    ListNFeEntradaDadosEmi.Add(new classNFeCabXmlEntrada(ds1.GetInt32(ds1.GetOrdinal("id")), (uint)ds1.GetInt32(ds1.GetOrdinal("num_nfe")), ds1.GetString(ds1.GetOrdinal("chave")),
                                        ds1.GetString(ds1.GetOrdinal("razaosocial")), ds1.GetString(ds1.GetOrdinal("nomefantasia")), ds1.GetString(ds1.GetOrdinal("cnpj_cpf")), ds1.GetString(ds1.GetOrdinal("cidade")),
                                        ds1.GetString(ds1.GetOrdinal("uf")), ds1.GetInt32(ds1.GetOrdinal("id_clifor")), inscricao_ci, inscricao_municipal, ds1.GetInt32(ds1.GetOrdinal("codcidade")), 
                                        ds1.GetString(ds1.GetOrdinal("logradouro")), ds1.GetString(ds1.GetOrdinal("numero")), ds1.GetString(ds1.GetOrdinal("complemento")), 
                                        ds1.GetString(ds1.GetOrdinal("bairro")), ds1.GetString(ds1.GetOrdinal("cep")), ds1.GetString(ds1.GetOrdinal("emi_idpais")), ds1.GetString(ds1.GetOrdinal("emi_xpais")),
                                        crt, ds1.GetString(ds1.GetOrdinal("tipo_cadastro")), dest_fone, email, ds1.GetBoolean(ds1.GetOrdinal("cancelado")), 
                                        ds1.GetDecimal(ds1.GetOrdinal("tot_vnf")), ds1.GetDateTime(ds1.GetOrdinal("data_emissao")), ind_ie_dest));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        this.email.EnviaErro("SelectNFeXmlEntrada ListaPorID_NFeEntrada()", ex.ToString());
                        MessageBox.Show("SelectNFeXmlEntrada ListaPorID_NFeEntrada()\r\n\r\n" + ex.ToString(), "SSL - Erro", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            return ListNFeEntradaDadosEmi;
        }


        /// <summary>
        /// Holds rows built as classNFeCabSaida even though they come from the entry table.
        /// </summary>
        public ObservableCollection<classNFeCabSaida> ListCabNfeEntrada { get; set; }

        /// <summary>
        /// Synchronous and without a web branch: always queries StrCnn. Returns note number,
        /// series, key, dates, cancel flag and every stored total for notes in the date range.
        /// </summary>
        public ObservableCollection<classNFeCabSaida> ListaCabNfeEntrada(string StrCnn, string ValorBusca, 
            string DataINI, string DataFim)
        {
            ListCabNfeEntrada = new ObservableCollection<classNFeCabSaida>();

            using (var Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();

                    // The prefix filter covers note number and company name only, not the key as
                    // in ListaNFeEntradaDadosEmi.
                    string SQL = "SELECT n.id, n.num_nfe, n.serie, n.id_clifor, c.razaosocial, n.chave, n.data_emissao, n.tot_vbc, n.tot_vicms, n.tot_vicms_deson, " +
                        "n.tot_vbcst, n.tot_vst, n.tot_vprod, n.tot_vfrete, n.tot_vseg, n.tot_vdesc, n.tot_vii, n.tot_vipi, n.tot_vipidevol, n.tot_vpis, n.tot_vcofins, " +
                        "n.tot_voutros, n.tot_vnf, n.tot_vtot_trib, n.tot_vfcp, n.tot_vfcpst, n.tot_vfcpstret, n.cancelado, n.data_importacao from nfe_imp_cab_xml n, clifor c " +
                        "where c.id_clifor = n.id_clifor " +
                        "and data_emissao BETWEEN @DataINI and @DataFim and (cast(n.num_nfe as varchar) like @ValorBusca " +
                        "or c.razaosocial like @ValorBusca) order by n.num_nfe desc, c.razaosocial";

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        Cmd1.Parameters.Add(new NpgsqlParameter("DataINI", NpgsqlTypes.NpgsqlDbType.Unknown) { Value = DataINI ?? "" });
                        Cmd1.Parameters.Add(new NpgsqlParameter("DataFim", NpgsqlTypes.NpgsqlDbType.Unknown) { Value = DataFim ?? "" });
                        // Same prefix rule as the search above: "5" becomes "5%", an empty value
                        // matches all.
                        Cmd1.Parameters.AddWithValue("ValorBusca", ValorBusca + "%");

                        NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default);
                        // Every column below is read without a NULL check, so a NULL total or date
                        // throws and leaves the rows added so far.
                        if (ds1.HasRows)
                        {
                            while (ds1.Read())
                            {
                                // serie is read as Int16, so that column must hold a type the
                                // reader accepts as Int16.
                                ListCabNfeEntrada.Add(new classNFeCabSaida(ds1.GetInt32(ds1.GetOrdinal("id")), ds1.GetInt32(ds1.GetOrdinal("id_clifor")), ds1.GetString(ds1.GetOrdinal("razaosocial")), (uint)ds1.GetInt32(ds1.GetOrdinal("num_nfe")),
                                    ds1.GetInt16(ds1.GetOrdinal("serie")), ds1.GetString(ds1.GetOrdinal("chave")), ds1.GetDateTime(ds1.GetOrdinal("data_emissao")), ds1.GetDecimal(ds1.GetOrdinal("tot_vbc")), ds1.GetDecimal(ds1.GetOrdinal("tot_vicms")),
                                    ds1.GetDecimal(ds1.GetOrdinal("tot_vicms_deson")), ds1.GetDecimal(ds1.GetOrdinal("tot_vbcst")), ds1.GetDecimal(ds1.GetOrdinal("tot_vst")),
                                    ds1.GetDecimal(ds1.GetOrdinal("tot_vprod")), ds1.GetDecimal(ds1.GetOrdinal("tot_vfrete")), ds1.GetDecimal(ds1.GetOrdinal("tot_vseg")),
                                    ds1.GetDecimal(ds1.GetOrdinal("tot_vdesc")), ds1.GetDecimal(ds1.GetOrdinal("tot_vii")), ds1.GetDecimal(ds1.GetOrdinal("tot_vipi")),
                                    ds1.GetDecimal(ds1.GetOrdinal("tot_vipidevol")), ds1.GetDecimal(ds1.GetOrdinal("tot_vpis")), ds1.GetDecimal(ds1.GetOrdinal("tot_vcofins")),
                                    ds1.GetDecimal(ds1.GetOrdinal("tot_voutros")), ds1.GetDecimal(ds1.GetOrdinal("tot_vnf")), ds1.GetDecimal(ds1.GetOrdinal("tot_vtot_trib")),                                   
                                    ds1.GetDecimal(ds1.GetOrdinal("tot_vfcp")), ds1.GetDecimal(ds1.GetOrdinal("tot_vfcpst")), ds1.GetDecimal(ds1.GetOrdinal("tot_vfcpstret")), 
                                    ds1.GetBoolean(ds1.GetOrdinal("cancelado")), ds1.GetDateTime(ds1.GetOrdinal("data_importacao"))));
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectNFeXmlEntrada ListaCabNfeEntrada()", ex.ToString());
                        MessageBox.Show("SelectNFeXmlEntrada ListaCabNfeEntrada()\r\n\r\n" + ex.ToString(), "SSL - Erro", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            // Empty, partial or full depending on where an error, if any, occurred.
            return ListCabNfeEntrada;
        }

        /// <summary>
        /// Filled by ListaAnoEmissao; stays null on a fresh instance until a call succeeds in
        /// reaching the assignment.
        /// </summary>
        public ObservableCollection<classAnoEmissao> ListAnoEmissao { get; set; }
        
        /// <summary>
        /// Lists each distinct year of data_emissao, newest first.
        /// </summary>
        public async Task<ObservableCollection<classAnoEmissao>> ListaAnoEmissao(string StrCnn)
        {
            if (SharedVariables.apps.VersaoWeb == true)
            {
                // In web mode the property is set straight from the web client.
                ListAnoEmissao = await wImpNfe.ListaAnoEmissao();
                return ListAnoEmissao;
            }

            using (var Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();

                    // The year is cast to four-character text, so the descending text sort matches
                    // numeric order for four-digit years.
                    string SQL = "SELECT DISTINCT(CAST(EXTRACT(YEAR FROM n.data_emissao) as VARCHAR(4))) as ano from nfe_imp_cab_xml n order by ano desc";

                    // Created only after Open succeeds; if Open throws, the property keeps its
                    // previous value, which is null on a fresh instance.
                    ListAnoEmissao = new ObservableCollection<classAnoEmissao>();

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // The four-digit text is parsed back to a short for
                                    // classAnoEmissao.
                                    ListAnoEmissao.Add(new classAnoEmissao(Convert.ToInt16(ds1.GetString(ds1.GetOrdinal("ano")))));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectNFeXmlEntrada ListaAnoEmissao()", ex.ToString());
                        MessageBox.Show("SelectNFeXmlEntrada ListaAnoEmissao()\r\n\r\n" + ex.ToString(), "SSL - Erro", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            return ListAnoEmissao;
        }

        /// <summary>
        /// Filled by Listafornecedor; like the year list, it is assigned only after the connection
        /// opens.
        /// </summary>
        public ObservableCollection<classfornecedor> Listfornecedor { get; set; }
        
        /// <summary>
        /// Lists the clifor entries that have at least one note issued in the given year, sorted by
        /// company name.
        /// </summary>
        public async Task<ObservableCollection<classfornecedor>> Listafornecedor(string StrCnn, int ano)
        {
            if (SharedVariables.apps.VersaoWeb == true)
            {
                Listfornecedor = await wImpNfe.Listafornecedor(ano.ToString());
                return Listfornecedor;
            }

            using (var Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();

                    // DISTINCT applies to the whole selected row, not only to the parenthesised
                    // id; because the name comes from a subquery keyed by the same id, each
                    // supplier still appears once. The year is compared as a quoted literal that
                    // PostgreSQL converts for the comparison.
                    string SQL = "SELECT DISTINCT(n.id_clifor) as id_clifor, (select cc.razaosocial from clifor cc where cc.id_clifor = n.id_clifor ) as razaosocial from nfe_imp_cab_xml n, clifor c " +
                        "WHERE n.id_clifor = c.id_clifor and EXTRACT(YEAR FROM n.data_emissao) ='" + ano.ToString() + "' order by razaosocial";
                    
                    Listfornecedor = new ObservableCollection<classfornecedor>();

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    { 

                        NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default);
                        if (ds1.HasRows)
                        {
                            while (ds1.Read())
                            {
                                // Both columns are read without a NULL check, so a supplier with a
                                // NULL company name would throw here.
                                Listfornecedor.Add(new classfornecedor(ds1.GetInt32(ds1.GetOrdinal("id_clifor")), ds1.GetString(ds1.GetOrdinal("razaosocial"))));
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectNFeXmlEntrada Listafornecedor()", ex.ToString());
                        MessageBox.Show("SelectNFeXmlEntrada Listafornecedor()\r\n\r\n" + ex.ToString(), "SSL - Erro", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }

            return Listfornecedor;
        }

        /// <summary>
        /// Filled by ListaMesEmissao; assigned only after the connection opens.
        /// </summary>
        public ObservableCollection<classMesEmissao> ListMesEmissao { get; set; }
        
        /// <summary>
        /// Lists the distinct months in which the given clifor has notes in the given year, latest
        /// month first, each with a display label.
        /// </summary>
        public async Task<ObservableCollection<classMesEmissao>> ListaMesEmissao(string StrCnn, int ano, int id_clifor)
        {
            if (SharedVariables.apps.VersaoWeb == true)
            {
                // The web call receives year and supplier as text.
                ListMesEmissao = await wImpNfe.ListaMesEmissao(ano.ToString(), id_clifor.ToString());
                return ListMesEmissao;
            }

            using (var Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();

                    // Both year and supplier id are embedded as quoted literals; the month is cast
                    // to integer before DISTINCT, so each month appears once.
                    string SQL = "SELECT  DISTINCT(CAST(EXTRACT(MONTH FROM n.data_emissao)as INTEGER)) as mes  from nfe_imp_cab_xml n, clifor c " +
                        "WHERE n.id_clifor = c.id_clifor and EXTRACT(YEAR FROM n.data_emissao) ='" + ano.ToString() + "' and n.id_clifor ='" + id_clifor.ToString() + "' order by mes desc";

                    ListMesEmissao = new ObservableCollection<classMesEmissao>();

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    { 

                        NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default);
                        if (ds1.HasRows)
                        {
                            while (ds1.Read())
                            {
                                // Label is the number, a dash and the upper-cased month name in
                                // the current culture. Example: month 3 under English gives "3 -
                                // MARCH"; under Portuguese the name follows that culture.
                                ListMesEmissao.Add(new classMesEmissao(ds1.GetInt16(ds1.GetOrdinal("mes")), ds1.GetInt16(ds1.GetOrdinal("mes")).ToString() + " - " +
                                    DateTimeFormatInfo.CurrentInfo.GetMonthName(ds1.GetInt16(ds1.GetOrdinal("mes"))).ToUpper()));
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectNFeXmlEntrada ListaMesEmissao()", ex.ToString());
                        MessageBox.Show("SelectNFeXmlEntrada ListaMesEmissao()\r\n\r\n" + ex.ToString(), "SSL - Erro", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            return ListMesEmissao;
        }


        /// <summary>
        /// Filled by ListaForneProd; assigned only after the connection opens.
        /// </summary>
        public ObservableCollection<classForneProd> Listforneprod { get; set; }
        
        /// <summary>
        /// Lists note number and access key for one clifor in one year and month, highest number
        /// first.
        /// </summary>
        public async Task<ObservableCollection<classForneProd>> ListaForneProd(string StrCnn, int id_clifor, int ano, int mes)
        {
            if (SharedVariables.apps.VersaoWeb == true)
            {
                // The web call receives the values in the order month, year, supplier, unlike this
                // method's own parameter order.
                Listforneprod = await wImpNfe.ListaForneProd(mes.ToString(), ano.ToString(), id_clifor.ToString());
                return Listforneprod;
            }

            using (var Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();

                    // All three filters are embedded as quoted literals; a month with no notes
                    // gives an empty list.
                    string SQL = "SELECT n.num_nfe, n.chave from nfe_imp_cab_xml n where EXTRACT(YEAR FROM n.data_emissao) ='" + ano.ToString() + "' and n.id_clifor ='" +
                        id_clifor.ToString() + "' and EXTRACT(MONTH FROM n.data_emissao) ='" + mes.ToString() + "' order by num_nfe desc";

                    Listforneprod = new ObservableCollection<classForneProd>();

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    { 

                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // num_nfe is passed as an int here, not cast to uint as in the
                                    // header readers.
                                    Listforneprod.Add(new classForneProd(ds1.GetInt32(ds1.GetOrdinal("num_nfe")), ds1.GetString(ds1.GetOrdinal("chave"))));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectNFeXmlEntrada ListaForneProd()", ex.ToString());
                        MessageBox.Show("SelectNFeXmlEntrada ListaForneProd()\r\n\r\n" + ex.ToString(), "SSL - Erro", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }

            return Listforneprod;
        }


        /// <summary>
        /// Returns the largest id in nfe_imp_produto, with no web branch. Example: ids 1 through 5
        /// give 5.
        /// </summary>
        public async Task<int> SelectMaxIdProdImp(string StrCnn)
        {
            int MaxId = 0;

            using (var Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();

                    string SQL = "Select max(id) as id from nfe_imp_produto;";

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // max() over an empty table yields one NULL row, which this
                                    // check turns into the default 0.
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id")))
                                    {
                                        MaxId = ds1.GetInt32(ds1.GetOrdinal("id"));
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectNFeXmlEntrada SelectMaxIdProdImp()", ex.ToString());
                        MessageBox.Show("SelectNFeXmlEntrada SelectMaxIdProdImp()\r\n\r\n" + ex.ToString(), "SSL - Erro", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            // Zero either for an empty table or after a caught error; callers cannot tell the two
            // apart from the value.
            return MaxId;
        }


        /// <summary>
        /// Finds the clifor of the note that owns a product row, following p.id_nf to n.id, with no
        /// web branch.
        /// </summary>
        public async Task<int> SelectIdClifor(string StrCnn, int id_prod)
        {
            int IdClifor = 0;

            using (var Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();

                    // The product id is embedded as a quoted literal; no match leaves the result
                    // at 0.
                    string SQL = "select n.id_clifor from nfe_imp_cab_xml n, nfe_imp_produto p where n.id = p.id_nf and p.id = '" + id_prod.ToString() + "';";

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // If several rows came back, the last non-null id would win.
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_clifor")))
                                    {
                                        IdClifor = ds1.GetInt32(ds1.GetOrdinal("id_clifor"));
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectNFeXmlEntrada SelectIdClifor()", ex.ToString());
                        MessageBox.Show("SelectNFeXmlEntrada SelectIdClifor()\r\n\r\n" + ex.ToString(), "SSL - Erro", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            // Zero when the product does not exist, its note is missing, or an error was caught.
            return IdClifor;
        }

    }
}
