/*
 * Gathers three lists from PostgreSQL for a date range: the business partners, the units of
 * measure and the items that appear in invoices and related records. Each query method opens its
 * own connection and runs one UNION ALL query, with the range passed as two text parameters. It
 * maps each row to a small data class and stores the list in a public property before returning
 * it. The methods share only the email sender and the screen helper, and none depends on another
 * being called first. They are declared async but contain no await, so each runs to completion
 * synchronously on the calling thread.
 */
using EvreVik.Email;
using Npgsql;
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Threading.Tasks;
using System.Windows;

namespace EvreVik.SpedContabil
{
    /// <summary>
    /// Every list method follows the same pattern: replace its property with a new collection,
    /// query, fill, and on any exception report it and return whatever rows were added before the
    /// failure.
    /// </summary>
    public class SelectBloco0
    {
        /// <summary>
        /// Used only in the catch blocks to send the exception text when Aux.MessagemErrosPostgres
        /// returns false.
        /// </summary>
        EnviaEmailSSL email = new EnviaEmailSSL();
        /// <summary>
        /// Reassigned on each call to ListaParticipantes, so a caller holding the previous
        /// collection keeps the old rows instead of seeing the new ones.
        /// </summary>
        public ObservableCollection<Participantes> ListParticipantes { get; set; }
        /// <summary>
        /// Reassigned on each call to ListaUnParticipantes.
        /// </summary>
        public ObservableCollection<UnParticipantes> ListUnParticipantes { get; set; }
        /// <summary>
        /// Reassigned on each call to ListaIdentificacaoDoItem.
        /// </summary>
        public ObservableCollection<IdentificacaoDoItem> ListIdentificacaoDoItem { get; set; }
        global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();
        /// <summary>
        /// Merges partners from three sources: non-cancelled imported invoices joined to clifor,
        /// model '55' issued invoices with status 'T', and nfs_cabecalho records with status 'T'.
        /// The outer DISTINCT compares all ten columns, so one id_clifor appears twice if its name
        /// or address differs between sources. Partners from imported invoices always get country
        /// '1058'.
        /// </summary>
        public async Task<ObservableCollection<Participantes>> ListaParticipantes(string StrCnn, string DT_INI, string DT_FIN)
        {
            // The list is created before the try, so a failed connection returns an empty list,
            // and a failure partway through reading returns the rows read so far.
            ListParticipantes = new ObservableCollection<Participantes>();            
            using NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn);
            try
            {
                string SQL = "";
                // Columns are cast to VARCHAR so that the three UNION branches line up by type and
                // GetString can read codes that are stored as numbers.
                SQL =
                    @"select DISTINCT(id_clifor), razaosocial, cpais, cnpj_cpf, CAST(inscricao_ci as VARCHAR) as inscricao_ci, CAST(codcidade as VARCHAR) as codcidade, logradouro, numero, complemento, bairro 
                        from(
                            SELECT DISTINCT(x.id_clifor), c.razaosocial, '1058' as cpais, c.cnpj_cpf, c.inscricao_ci, c.codcidade, c.logradouro, c.numero, c.complemento, c.bairro 
                                from nfe_imp_cab_xml x, clifor c 
                                where x.id_clifor = c.id_clifor and x.data_emissao::date BETWEEN @DT_INI::date and @DT_FIN::date and cancelado=false " +
                           @"UNION all 
                            select DISTINCT(n.id_destinatario) as id_clifor, n.dest_razao_social, CAST(n.dest_cpais as VARCHAR) as cpais, n.dest_cnpj_cpf, n.dest_ie, n.dest_ibge, n.dest_logradouro, n.dest_numero, n.dest_complemento, n.dest_bairro 
                                from nfe_cabecalho n 
                                where n.modelo = '55' and n.data_saida::date BETWEEN @DT_INI::date and @DT_FIN::date and n.status = 'T' " +
                          @"UNION all 
                            select DISTINCT(n.dest_id) as id_clifor, n.dest_xnome, CAST(n.dest_cpais as VARCHAR) as cpais, n.dest_cnpj, n.dest_ie, n.dest_cmun, n.dest_xlgr, n.dest_nro, n.dest_xcpl, n.dest_xbairro 
                                from nfs_cabecalho n 
                                where n.demi::date BETWEEN @DT_INI::date and @DT_FIN::date and n.status = 'T' " +
                          @") as xx ";


                // The connection is opened synchronously; the 'using' declaration closes it when
                // the method returns, on success or on error.
                Conex1.Open();
                using NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1);
                // The dates go in as text and are cast with ::date inside the SQL, so the strings
                // must be in a form the server's date parsing accepts.
                Cmd1.Parameters.AddWithValue("DT_INI", DT_INI);
                Cmd1.Parameters.AddWithValue("DT_FIN", DT_FIN);
                using NpgsqlDataReader ds1 = Cmd1.ExecuteReader();
                // When there are no rows the loop is skipped and the empty list is returned.
                if (ds1.HasRows)
                {
                    while (ds1.Read())
                    {
                        // GetString throws on NULL, so the columns read directly must be filled;
                        // state registration, complement and district become "" when NULL.
                        ListParticipantes.Add(new Participantes(
                            ds1.GetInt32(ds1.GetOrdinal("id_clifor")),
                            ds1.GetString(ds1.GetOrdinal("razaosocial")),
                            ds1.GetString(ds1.GetOrdinal("cpais")),
                            ds1.GetString(ds1.GetOrdinal("cnpj_cpf")),
                            ds1.IsDBNull(ds1.GetOrdinal("inscricao_ci")) ? "" : ds1.GetString(ds1.GetOrdinal("inscricao_ci")),
                            ds1.GetString(ds1.GetOrdinal("codcidade")),
                            ds1.GetString(ds1.GetOrdinal("logradouro")),
                            ds1.GetString(ds1.GetOrdinal("numero")),
                            ds1.IsDBNull(ds1.GetOrdinal("complemento")) ? "" : ds1.GetString(ds1.GetOrdinal("complemento")),
                            ds1.IsDBNull(ds1.GetOrdinal("bairro")) ? "" : ds1.GetString(ds1.GetOrdinal("bairro"))
                            )); ;
                    }
                }
                
            }
            catch (Exception ex)
            {
                // The exception text goes first to the helper. An email and a message box follow
                // only when the helper returns false.
                if (!Aux.MessagemErrosPostgres(ex.ToString()))
                {
                    email.EnviaErro("SelectBloco0 - ListaParticipantes()", ex.ToString());
                    MessageBox.Show(ex.ToString());
                }
            }

            // Returns the property instance itself, not a copy.
            return ListParticipantes;
        }
        
        /// <summary>
        /// Lists the unit codes used on products of non-cancelled imported invoices and of model
        /// '55' issued invoices with status 'T', joined to unidade by sigla. A code with no
        /// matching unidade row is dropped. The inner DISTINCT makes each code appear once, unless
        /// unidade holds several rows with the same sigla.
        /// </summary>
        public async Task<ObservableCollection<UnParticipantes>> ListaUnParticipantes(string StrCnn, string DT_INI, string DT_FIN)
        {
            ListUnParticipantes = new ObservableCollection<UnParticipantes>();
            using NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn);
            try
            {
                string SQL = "";
                SQL =
                    @"SELECT u.sigla, u.descricao from unidade u, (select DISTINCT(unid) as unid from(select DISTINCT(p.unid) as unid 
                        from nfe_imp_cab_xml x, nfe_imp_produto p 
                        where x.id = p.id_nf and x.data_emissao::date BETWEEN @DT_INI::date and @DT_FIN::date and x.cancelado = false " +
                          @"UNION all 
                        select DISTINCT(p.unid) as unid 
                        from nfe_cabecalho n, nfe_produtos p 
                        where n.id = p.id_nfe and n.modelo = '55' and n.data_saida::date BETWEEN @DT_INI::date and @DT_FIN::date and n.status = 'T') as xx ) as un where un.unid = u.sigla ";

                Conex1.Open();
                using NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1);
                Cmd1.Parameters.AddWithValue("DT_INI", DT_INI);
                Cmd1.Parameters.AddWithValue("DT_FIN", DT_FIN);
                using NpgsqlDataReader ds1 = Cmd1.ExecuteReader();
                if (ds1.HasRows)
                {
                    while (ds1.Read())
                    {
                        // Both columns are read without a NULL check, so a unit with no
                        // description throws here and ends the list at the rows read so far.
                        ListUnParticipantes.Add(new UnParticipantes(
                            ds1.GetString(ds1.GetOrdinal("sigla")),
                            ds1.GetString(ds1.GetOrdinal("descricao"))
                            )); ;
                    }
                }

            }
            catch (Exception ex)
            {
                if (!Aux.MessagemErrosPostgres(ex.ToString()))
                {
                    email.EnviaErro("SelectBloco0 - ListaUnParticipantes()", ex.ToString());
                    MessageBox.Show(ex.ToString());
                }

            }
            return ListUnParticipantes;
        }

        /// <summary>
        /// Collects items from four sources: products on model '55' issued invoices, products on
        /// non-cancelled imported invoices, service lines on nfs invoices, and produto_demanda
        /// records modified in the range. The result is ordered by codigo_prod. The outer DISTINCT
        /// compares all ten columns, so one code appears more than once when, for example, the
        /// imported invoice's picms differs from the product's valor_icms. Service rows fill lei
        /// from clcserv and leave the barcode, NCM, extipi, picms and cest empty.
        /// </summary>
        public async Task<ObservableCollection<IdentificacaoDoItem>> ListaIdentificacaoDoItem(string StrCnn, string DT_INI, string DT_FIN)
        {
            ListIdentificacaoDoItem = new ObservableCollection<IdentificacaoDoItem>();
            using NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn);
            try
            {
                string SQL = "";
                SQL =
                      @"select DISTINCT codigo_prod, descricao, cod_barra_princ, unid_uso, tipo,cod_ncm, extipi, lei, picms, cod_cest
                        FROM(
                            select DISTINCT(p.codigo_prod) as codigo_prod, pc.descricao, pc.cod_barra_princ, pc.unid_uso, (g.prefixo) as tipo, pc.cod_ncm, pc.extipi, '' as lei, CAST(pc.valor_icms as VARCHAR) as picms, pc.cod_cest 
                                from nfe_produtos p, nfe_cabecalho c, produto_cad pc, produto_class g 
                                where c.id = p.id_nfe and p.id_prod = pc.id_prod and pc.tipo_produto = g.id and c.data_emissao::date BETWEEN @DT_INI::date and @DT_FIN::date and c.status = 'T' and c.modelo = '55' " +
                           @"UNION all 
                            select DISTINCT(p.codigo) as codigo, p.descricao, p.cod_barra_princ, p.unid_uso, (g.prefixo) as tipo, CAST(p.cod_ncm as VARCHAR) as ncm, CAST(p.extipi as VARCHAR) as extipi, '' as lei, CAST(xp.picms as VARCHAR) as picms, p.cod_cest 
                                from nfe_imp_produto xp, nfe_imp_cab_xml cx, produto_cad p, produto_class g 
                                where cx.id = xp.id_nf and xp.id_prod = p.id_prod and g.id = p.tipo_produto and cx.data_emissao::date BETWEEN @DT_INI::date and @DT_FIN::date and cx.cancelado = 'F' " +
                          @"UNION all 
                            select DISTINCT(pc.codigo) as codigo_prod, pc.descricao, '' as cod_barra, pc.unid_uso, (g.prefixo) as tipo, '' as ncm, '' as cenq, CAST(s.clcserv as VARCHAR) as lei, '' as picms, '' as cest 
                                from nfs_servicos s, nfs_cabecalho c, produto_cad pc, produto_class g 
                                where c.id = s.id_nfs and s.id_prod = pc.id_prod and pc.tipo_produto = g.id and c.demi::date BETWEEN @DT_INI::date and @DT_FIN::date and c.status = 'T'  " +
                           @"UNION all 
                            select DISTINCT(p.codigo) as codigo, p.descricao, p.cod_barra_princ, p.unid_uso, (g.prefixo) as tipo, p.cod_ncm, p.extipi, '' as lei, CAST(p.valor_icms as VARCHAR) as picms, p.cod_cest 
                                from produto_demanda d, produto_cad p, produto_class g 
                                where d.id_prod = p.id_prod and p.id_prod = p.id_prod and p.tipo_produto = g.id and d.cancelado = false and d.data_modificacao::date BETWEEN @DT_INI::date and @DT_FIN::date" +
                          @" )  as xx order by codigo_prod ";

                Conex1.Open();
                using NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1);
                Cmd1.Parameters.AddWithValue("DT_INI", DT_INI);
                Cmd1.Parameters.AddWithValue("DT_FIN", DT_FIN);
                using NpgsqlDataReader ds1 = Cmd1.ExecuteReader();
                if (ds1.HasRows)
                {
                    while (ds1.Read())
                    {
                        // Defaults of "" are kept when a column is NULL, so every
                        // IdentificacaoDoItem field is a non-null string.
                        string codigo_prod = "";
                        string descricao = "";
                        string cod_barra_princ = "";
                        string unid_uso = "";
                        string tipo = "";
                        string cod_ncm ="";
                        string extipi = "";
                        string lei = "";
                        string picms = "";
                        string cod_cest = "";
                        
                        // Unlike the other two methods, every column here is checked for NULL, so
                        // NULL values do not throw.
                        if (!ds1.IsDBNull(ds1.GetOrdinal("codigo_prod"))) codigo_prod = ds1.GetString(ds1.GetOrdinal("codigo_prod"));
                        if (!ds1.IsDBNull(ds1.GetOrdinal("descricao"))) descricao = ds1.GetString(ds1.GetOrdinal("descricao"));
                        if (!ds1.IsDBNull(ds1.GetOrdinal("cod_barra_princ"))) cod_barra_princ = ds1.GetString(ds1.GetOrdinal("cod_barra_princ"));
                        if (!ds1.IsDBNull(ds1.GetOrdinal("unid_uso"))) unid_uso = ds1.GetString(ds1.GetOrdinal("unid_uso"));
                        if (!ds1.IsDBNull(ds1.GetOrdinal("tipo"))) tipo = ds1.GetString(ds1.GetOrdinal("tipo"));
                        if (!ds1.IsDBNull(ds1.GetOrdinal("cod_ncm"))) cod_ncm = ds1.GetString(ds1.GetOrdinal("cod_ncm"));
                        if (!ds1.IsDBNull(ds1.GetOrdinal("extipi"))) extipi = ds1.GetString(ds1.GetOrdinal("extipi"));
                        if (!ds1.IsDBNull(ds1.GetOrdinal("lei"))) lei = ds1.GetString(ds1.GetOrdinal("lei"));
                        if (!ds1.IsDBNull(ds1.GetOrdinal("picms"))) picms = ds1.GetString(ds1.GetOrdinal("picms"));
                        if (!ds1.IsDBNull(ds1.GetOrdinal("cod_cest"))) cod_cest = ds1.GetString(ds1.GetOrdinal("cod_cest"));


                        ListIdentificacaoDoItem.Add(new IdentificacaoDoItem(
                            codigo_prod,
                            descricao,
                            cod_barra_princ,
                            unid_uso,
                            tipo,
                            cod_ncm,
                            extipi,
                            lei,
                            picms,
                            cod_cest));
                    }
                }

            }
            catch (Exception ex)
            {
                // Same reporting as the other methods: an email and a message box only when the
                // helper returns false.
                if (!Aux.MessagemErrosPostgres(ex.ToString()))
                {
                    email.EnviaErro("SelectBloco0 - ListaIdentificacaoDoItem()", ex.ToString());
                    MessageBox.Show(ex.ToString());
                }

            }
            return ListIdentificacaoDoItem;
        }


    }
    /// <summary>
    /// Holds one row from ListaParticipantes, with all codes kept as text.
    /// </summary>
    public class Participantes
    {
        public int id_clifor { get; set; }
        public string razaosocial { get; set; }
        /// <summary>
        /// Text: the constant '1058' for partners from imported invoices, otherwise dest_cpais cast
        /// to text.
        /// </summary>
        public string cpais { get; set; }
        public string cnpj_cpf { get; set; }
        /// <summary>
        /// "" when the database value is NULL.
        /// </summary>
        public string inscricao_ci { get; set; }
        /// <summary>
        /// The city code as text, taken from codcidade, dest_ibge or dest_cmun depending on the
        /// source.
        /// </summary>
        public string codcidade { get; set; }
        public string logradouro { get; set; }
        public string numero { get; set; }
        /// <summary>
        /// "" when NULL, as is bairro below.
        /// </summary>
        public string complemento { get; set; }
        public string bairro { get; set; }

        /// <summary>
        /// Leaves every property null; only the ten-argument constructor is used by the query.
        /// </summary>
        public Participantes() { }
        public Participantes(int id_clifor
            ,string razaosocial
            , string cpais
            , string cnpj_cpf
            , string inscricao_ci
            , string codcidade
            , string logradouro
            , string numero
            , string complemento
            , string bairro)
        {
            this.id_clifor = id_clifor;
            this.razaosocial = razaosocial;
            this.cpais = cpais;
            this.cnpj_cpf = cnpj_cpf;
            this.inscricao_ci = inscricao_ci;
            this.codcidade = codcidade;
            this.logradouro = logradouro;
            this.numero= numero;
            this.complemento = complemento;
            this.bairro = bairro;
            
        }

    }

    /// <summary>
    /// Holds one unit of measure: its sigla (the code matched against product units) and its
    /// description.
    /// </summary>
    public class UnParticipantes
    {
        public string sigla { get; set; }
        public string descricao { get; set; }

        public UnParticipantes() { }
        public UnParticipantes(string sigla, string descricao)
        {
            this.sigla = sigla;
            this.descricao = descricao;
        }

    }

    /// <summary>
    /// Holds one item row. It has no parameterless constructor, so every instance needs all ten
    /// values.
    /// </summary>
    public class IdentificacaoDoItem
    {
        public string codigo_prod { get; set; }
        public string descricao { get; set; }
        public string cod_barra_princ { get; set; }
        public string unid_uso { get; set; }
        /// <summary>
        /// Filled from produto_class.prefixo of the product's tipo_produto.
        /// </summary>
        public string tipo { get; set; }
        public string cod_ncm { get; set; }
        public string extipi { get; set; }
        /// <summary>
        /// Filled only for service rows (from clcserv); "" for every other source.
        /// </summary>
        public string lei { get; set; }
        /// <summary>
        /// Stored as text: the product's valor_icms, or the picms of the imported invoice item, or
        /// "" for services.
        /// </summary>
        public string picms { get; set; }
        public string cod_cest { get; set; }

        public IdentificacaoDoItem(
            string codigo_prod,
            string descricao,
            string cod_barra_princ,
            string unid_uso,
            string tipo,
            string cod_ncm,
            string extipi, 
            string lei,
            string picms,
            string cod_cest
            )
        {
            this.codigo_prod = codigo_prod;
            this.descricao = descricao;
            this.cod_barra_princ = cod_barra_princ;
            this.unid_uso = unid_uso;
            this.tipo = tipo;
            this.cod_ncm = cod_ncm;
            this.extipi = extipi;
            this.lei = lei;
            this.picms = picms;
            this.cod_cest = cod_cest;
        }

    }
}
