/*
 * Loads the payment-method, bank and bank-wallet lookup data for the finance screens. It reads
 * PostgreSQL through Npgsql, or, when SharedVariables.apps.VersaoWeb is set, calls the
 * classWebMetodoPagamento and classWebBancos wrappers instead. Each list method fills one of the
 * class's ObservableCollection properties and returns that same instance, so the property always
 * holds the last loaded result. Database errors are caught and passed to
 * Aux.MessagemErrosPostgres; when it returns false, the error is emailed and shown in a message
 * box, and the method still returns what it has. The max-id helpers return 0 for an empty table or
 * a failed query.
 */
using EvreVik.classWebServiceRestFull;
using EvreVik.Email;
using Npgsql;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using EvreVik.ViewModel;
using ViewModel;

namespace EvreVik.Selects
{
    public partial class SelectFinanceiro
    {
        public List<string> listAnos;

        public ObservableCollection<FatDiarioDetalhe> ListFatDiarioDetalhe { get; set; }
        /// <summary>
        /// Set by ListaMetodoPag. Each call assigns a new collection instead of clearing the old
        /// one, so anything holding the previous instance does not see the new rows.
        /// </summary>
        public ObservableCollection<classAuxMetodo> ListMetodoPag { get; set; }
        /// <summary>
        /// Set by SelectMetodoPagPdv. It is replaced with a new, empty collection before the query
        /// runs, so a failed load leaves it empty rather than holding stale rows.
        /// </summary>
        public ObservableCollection<classPdvMetodo> ListMetodoPagPdv { get; set; }
        /// <summary>
        /// Set by ListaAuxBanco, on both the web path and the database path. A new instance is
        /// assigned on every call.
        /// </summary>
        public ObservableCollection<classAuxBanco> ListAuxBanco { get; set; }
        /// <summary>
        /// Set by ListaCarteiraBanco, and replaced with a new instance on each call.
        /// </summary>
        public ObservableCollection<classAuxCarteira> ListCarteira { get; set; }
        public ObservableCollection<classTitulosReceber> ListTituloReceber { get; set; }
        public ObservableCollection<ClassListBoletoNaoConfirmado> ListNaoConfirmado { get; set; }
        public ObservableCollection<AgrupamentoReceber> ListAgrupamento { get; set; }
        public ObservableCollection<AgrupamentoDia> ListGroupDiario { get; set; }
        public ObservableCollection<classCadastroTitulo> ListCadTitulo { get; set; }
        public ObservableCollection<ClassDuplicataNFe> ListDuplicataNFe { get; set; }
        public ObservableCollection<classTitulosReceber> ListAuxTitulo { get; set; }
        public ObservableCollection<classDetPag> List_detPag { get; set; }
        public ObservableCollection<fluxoCaixa> ListFluxoDeCaixa { get; set; }
        public ObservableCollection<fluxoCaixa> ListFluxoSaidas { get; set; }
        public ObservableCollection<fluxoCaixa> ListFluxoEntradas { get; set; }
        public ObservableCollection<TotalVendas> ListTotalVendas { get; set; }
        public ObservableCollection<TotalCompras> ListTotalCompras { get; set; }
        public ObservableCollection<ClassContasContabil> ListContaContabil { get; set; }
        public ObservableCollection<classGraficDespReceita> ListGraficDespReceita { get; set; }
        public ObservableCollection<classClienteParticipacao> ListClienteParticipacao { get; set; }



        /// <summary>
        /// Maps a two-character payment-method code to 0, 1 or -1 by exact string match. Codes
        /// 01–04, 10–12 and 16–19 give 0; codes 05, 14 and 15 give 1. The codes 90 and 99, any
        /// other text and null all give -1. Because the match is on text, "5" gives -1 while "05"
        /// gives 1.
        /// </summary>
        public int indpag(string metodpag)
        {
            // This starting value is never returned, because every case and the default branch
            // assign _indPag before the return.
            int _indPag = 1;
            switch (metodpag)
            {
                case "01":
                    _indPag = 0;
                    break;
                case "02":
                    _indPag = 0;
                    break;
                case "03":
                    _indPag = 0;
                    break;
                case "04":
                    _indPag = 0;
                    break;
                case "05":
                    _indPag = 1;
                    break;
                case "10":
                    _indPag = 0;
                    break;
                case "11":
                    _indPag = 0;
                    break;
                case "12":
                    _indPag = 0;
                    break;
                case "14":
                    _indPag = 1;
                    break;
                case "15":
                    _indPag = 1;
                    break;
                case "16":
                    _indPag = 0;
                    break;
                case "17":
                    _indPag = 0;
                    break;
                case "18":
                    _indPag = 0;
                    break;
                case "19":
                    _indPag = 0;
                    break;
                // Codes 90 and 99 are listed explicitly, but they give the same -1 as the default
                // branch.
                case "90":
                    _indPag = -1;
                    break;
                case "99":
                    _indPag = -1;
                    break;
                default:
                    _indPag = -1;
                    break;
            }

            return _indPag;
        }


        /// <summary>
        /// Returns the payment methods with id_metodo above 0, sorted by descricao. ListarBanco "S"
        /// keeps only rows whose codigo_banco converts to an integer above 0, "N" keeps only rows
        /// where it converts to 0, and any other value keeps all rows. On the web path the filter
        /// value is passed straight to the service.
        /// </summary>
        public async Task<ObservableCollection<classAuxMetodo>> ListaMetodoPag(string StrCnn, string ListarBanco)
        {
            if (SharedVariables.apps.VersaoWeb)
            {
                classWebMetodoPagamento w_web = new classWebMetodoPagamento();
                // This empty collection is replaced at once by the one returned from the web
                // service, so the service alone decides the contents.
                ListMetodoPag = new ObservableCollection<classAuxMetodo>();
                ListMetodoPag = await w_web.ListaMetodoPag(ListarBanco);
                return ListMetodoPag;

            }
            else
            {
                // The database branch contains no await, so the query runs to completion before
                // the Task is returned to the caller.
                using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
                {
                    string SQL = "";
                    try
                    {
                        Conex1.Open();

                        // Equals is called on ListarBanco, so a null value throws inside the try
                        // block and ends in the error handler below.
                        if (ListarBanco.Equals("S"))
                        {
                            SQL = "select * from aux_metodpag where id_metodo > 0 and cast(codigo_banco as INTEGER) > 0 order by descricao";
                        }
                        else if (ListarBanco.Equals("N"))
                        {
                            SQL = "select * from aux_metodpag where id_metodo > 0 and cast(codigo_banco as INTEGER) = '0' order by descricao";
                        }
                        else
                        {
                            SQL = "select * from aux_metodpag where id_metodo > 0 order by descricao";
                        }

                        // The collection is created only after the connection has opened. If Open
                        // fails, the property keeps whatever it held before, and that value is
                        // returned.
                        ListMetodoPag = new ObservableCollection<classAuxMetodo>();
                        using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                        {
                            using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                            {
                                // When the query matches no rows, the loop is skipped and the new
                                // collection stays empty.
                                if (ds1.HasRows)
                                {
                                    while (ds1.Read())
                                    {
                                        // id_metodo is read with GetInt16, so the column must hold
                                        // values that fit a 16-bit read. descricao and
                                        // codigo_banco are read without a null check, so a NULL in
                                        // either one throws and stops the load partway.
                                        ListMetodoPag.Add(
                                            new classAuxMetodo(
                                             ds1.GetInt16(ds1.GetOrdinal("id_metodo")),
                                             ds1.GetString(ds1.GetOrdinal("descricao")),
                                             ds1.GetString(ds1.GetOrdinal("codigo_banco"))
                                            ));
                                    }

                                }
                            }
                        }



                    }
                    catch (Exception ex)
                    {

                        // Only errors that Aux.MessagemErrosPostgres does not handle itself, that
                        // is, where it returns false, are emailed and shown to the user. In both
                        // cases the method goes on to return the current list.
                        if (Aux.MessagemErrosPostgres(ex.ToString()) == false)
                        {
                            email.EnviaErro("SelectFinanceiro ListaMetodoPag()", ex.ToString());
                            MessageBox.Show("ListaMetodoPag()" + "\r\n\r\n" + ex.ToString(), "SSL - Erro", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }
                }
            }
            return ListMetodoPag;

        }
        

        /// <summary>
        /// Builds the active payment methods for the point-of-sale screen, filtered by the
        /// preferencial flag. It works out display colours for each method and overrides a few
        /// labels. There is no web branch, so this always queries the database given by StrCnn.
        /// </summary>
        public async Task<ObservableCollection<classPdvMetodo>> SelectMetodoPagPdv(string StrCnn, bool preferencial)
        {

            ListMetodoPagPdv = new ObservableCollection<classPdvMetodo>();
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    
                    // The bool is inserted as text, so C# produces True or False, which PostgreSQL
                    // accepts as boolean literals. Rows are sorted by the number left after
                    // removing F from tecla_atalho, so F2 (2) comes before F10 (10). Text that is
                    // still non-numeric after removing F makes the cast fail, and the whole query
                    // goes to the error handler.
                    string SQL = "select a.*, CAST(translate(a.tecla_atalho, 'F', '') as INTEGER) as ordem from aux_metodpag a where preferencial = " + preferencial + " and ativo = true order by ordem;";                          
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    string tecla_atalho = "";
                                    // Colours are 8-character hex strings. The first two
                                    // characters are replaced by an alpha value below, so the
                                    // default keeps its last six characters, 0000FF.
                                    string cor_primaria = "FF0000FF";
                                    string CorSec       = "";
                                    string descricao    = "";

                                    string user_cor_prim = "";
                                    string user_canal_alfa = "";

                                    int id_metodo = 0;
                                    int user_prc = 0;
                                    
                                    // canal_alfa is read without a null check and must be present.
                                    // user_canal_alfa is optional.
                                    int prc = ds1.GetInt32(ds1.GetOrdinal("canal_alfa"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("user_canal_alfa"))) user_prc = ds1.GetInt32(ds1.GetOrdinal("user_canal_alfa"));
                                    // A missing user alpha, or a user alpha of 0, falls back to
                                    // the method's own canal_alfa.
                                    if (user_prc == 0) user_prc = prc;


                                    if (!ds1.IsDBNull(ds1.GetOrdinal("cor_primaria"))) cor_primaria = ds1.GetString(ds1.GetOrdinal("cor_primaria"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("user_cor_prim"))) user_cor_prim = ds1.GetString(ds1.GetOrdinal("user_cor_prim"));
                                    // A missing or empty user colour falls back to cor_primaria.
                                    // cor_primaria itself falls back to the default above.
                                    if (string.IsNullOrEmpty(user_cor_prim)) user_cor_prim = cor_primaria;


                                    // The secondary colour is the alpha written as two hex digits
                                    // followed by the last six characters of the colour. For
                                    // example, prc 128 and colour FF1E90FF give 801E90FF. A stored
                                    // colour shorter than 8 characters makes Substring throw,
                                    // which ends the load in the catch block.
                                    if (!string.IsNullOrEmpty(cor_primaria)) CorSec = prc.ToString("X2") + cor_primaria.Substring(2, 6);
                                    // Same derivation for the user colour pair, using user_prc and
                                    // user_cor_prim.
                                    if (!string.IsNullOrEmpty(user_cor_prim)) user_canal_alfa = user_prc.ToString("X2") + user_cor_prim.Substring(2, 6);
                                    
                                    
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("tecla_atalho"))) tecla_atalho = ds1.GetString(ds1.GetOrdinal("tecla_atalho"));
                                    id_metodo = ds1.GetInt32(ds1.GetOrdinal("id_metodo"));
                                    descricao = ds1.GetString(ds1.GetOrdinal("descricao"));

                                    // For ids 17, 18 and 19, fixed labels replace the descricao
                                    // read from the table.
                                    if (id_metodo == 17) descricao = "(PIX) Pag. Instantâneo";
                                    if (id_metodo == 18) descricao = "Transferência Bancária";
                                    if (id_metodo == 19) descricao = "Programa de Cashback";

                                    // Each colour is prefixed with # before it is passed to the
                                    // constructor. The literal false is passed between the
                                    // secondary colour and the user colours.
                                    ListMetodoPagPdv.Add(
                                        new classPdvMetodo(
                                         id_metodo,
                                         descricao,
                                         ds1.GetString(ds1.GetOrdinal("codigo_banco")),
                                         tecla_atalho,
                                         ds1.GetBoolean(ds1.GetOrdinal("preferencial")),
                                         ds1.GetBoolean(ds1.GetOrdinal("ativo")),
                                         "#" + cor_primaria,
                                         "#" + CorSec, false,
                                         "#" + user_cor_prim,
                                         "#" + user_canal_alfa
                                        )
                                    );
                                }

                            }
                        }
                    }

                }
                catch (Exception ex)
                {

                    if (Aux.MessagemErrosPostgres(ex.ToString()) == false)
                    {
                        email.EnviaErro("SelectFinanceiro ListaMetodoPag()", ex.ToString());
                        MessageBox.Show("ListaMetodoPag()" + "\r\n\r\n" + ex.ToString(), "SSL - Erro", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            return ListMetodoPagPdv;

        }

        /// <summary>
        /// Returns the highest id_metodo, either from the web service or from the database. On the
        /// database path the result is 0 when the table is empty or the query fails.
        /// </summary>
        public async Task<int> MaxIdMetodoPag(string StrCnn)
        {
            if (SharedVariables.apps.VersaoWeb)
            {
                classWebMetodoPagamento w_web = new classWebMetodoPagamento();
                return await w_web.SelectMaxID();
              
            }
            else
            {
                int MaxIdMETODO = 0;
                using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
                {
                    try
                    {
                        Conex1.Open();
                        string SQL = "Select max(id_metodo) as id_metodo from aux_metodpag ";

                        using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                        {
                            using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                            {
                                if (ds1.HasRows)
                                {
                                    while (ds1.Read())
                                    {
                                        // max() returns one row even when the table is empty, with
                                        // NULL in it, so this check is what keeps the result at 0
                                        // in that case.
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("id_metodo")))
                                        {
                                            MaxIdMETODO = ds1.GetInt32(ds1.GetOrdinal("id_metodo"));
                                        }
                                    }

                                }
                            }
                        }

                    }
                    catch (Exception ex)
                    {

                        if (Aux.MessagemErrosPostgres(ex.ToString()) == false)
                        {
                            email.EnviaErro("SelectFinanceiro MaxIdMetodoPag()", ex.ToString());
                            MessageBox.Show("MaxIdMetodoPag()" + "\r\n\r\n" + ex.ToString(), "SSL - Erro", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }
                }
                return MaxIdMETODO;

            }
               
        }



        /// <summary>
        /// Lists the wallets for one bank code, sorted by nome_carteira. When Concatenar is true,
        /// the description is cod_carteira and nome_carteira joined with " - ", for example 109 and
        /// Simples giving "109 - Simples". Otherwise it is just the name.
        /// </summary>
        public async Task<ObservableCollection<classAuxCarteira>> ListaCarteiraBanco(string StrCnn, string ParamtroBusca, bool Concatenar)
        {
            if (SharedVariables.apps.VersaoWeb)
            {
                classWebBancos w_web = new classWebBancos();
                ListCarteira = new ObservableCollection<classAuxCarteira>();
                // On the web path, both the bank code and the Concatenar flag are passed to the
                // service, which builds the list.
                ListCarteira = await w_web.ListaCarteiraBanco(ParamtroBusca, Concatenar);
                return ListCarteira;
            }
            else
            {             
                using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
                {
                    try
                    {
                        Conex1.Open();
                        string SQL = "select * from aux_banco_carteira where codigo_banco = @codigo_banco order  by nome_carteira";

                        ListCarteira = new ObservableCollection<classAuxCarteira>();
                        using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                        {
                            // The bank code is sent as a parameter, not pasted into the SQL. A
                            // null code becomes an empty string, which matches only rows whose
                            // codigo_banco is empty.
                            Cmd1.Parameters.AddWithValue("codigo_banco", ParamtroBusca ?? "");
                            using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                            {
                                if (ds1.HasRows)
                                {
                                    while (ds1.Read())
                                    {
                                        string num_carteira = "";
                                        // num_carteira may be NULL and becomes an empty string.
                                        // cod_carteira, nome_carteira and codigo_banco are read
                                        // without a check and must be present.
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("num_carteira"))) num_carteira = ds1.GetString(ds1.GetOrdinal("num_carteira"));
                                        string Descricao = "";

                                        if (Concatenar)
                                            Descricao = ds1.GetString(ds1.GetOrdinal("cod_carteira")) + " - " + ds1.GetString(ds1.GetOrdinal("nome_carteira"));
                                        else
                                            Descricao = ds1.GetString(ds1.GetOrdinal("nome_carteira"));


                                        // id_carteira is read with GetInt16, the same narrow read
                                        // used for id_metodo.
                                        ListCarteira.Add(
                                            new classAuxCarteira(
                                             ds1.GetInt16(ds1.GetOrdinal("id_carteira")),
                                             ds1.GetString(ds1.GetOrdinal("codigo_banco")),
                                             ds1.GetString(ds1.GetOrdinal("cod_carteira")),
                                             num_carteira,
                                             Descricao
                                            ));
                                    }

                                }
                            }
                        }

                    }
                    catch (Exception ex)
                    {

                        if (Aux.MessagemErrosPostgres(ex.ToString()) == false)
                        {
                            email.EnviaErro("SelectFinanceiro ListaCarteiraBanco()", ex.ToString());
                            MessageBox.Show("ListaCarteiraBanco()" + "\r\n\r\n" + ex.ToString(), "SSL - Erro", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }
                }
            }
            return ListCarteira;
        }

        /// <summary>
        /// Returns the highest id_carteira, or 0 when the table is empty or the query fails. There
        /// is no web branch, so this always uses StrCnn.
        /// </summary>
        public async Task<int> SelectMaxIdCarteira(string StrCnn)
        {
            int MaxId = 0;
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();                    
                    string SQL = "Select max(id_carteira) as id_carteira from aux_banco_carteira;";

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_carteira")))
                                    {
                                        MaxId = ds1.GetInt32(ds1.GetOrdinal("id_carteira"));
                                    }
                                }

                            }
                        }
                    }

                }
                catch (Exception ex)
                {

                    if (Aux.MessagemErrosPostgres(ex.ToString()) == false)
                    {
                        email.EnviaErro("SelectFinanceiro SelectMaxIdCarteira()", ex.ToString());
                        MessageBox.Show("SelectMaxIdCarteira()" + "\r\n\r\n" + ex.ToString(), "SSL - Erro", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            return MaxId;
        }

        /// <summary>
        /// Returns banks ordered with preferential ones first, then alphabetically by description.
        /// An empty or null Busca lists every row. Otherwise a row matches when its code equals
        /// Busca exactly or its descricao contains Busca. On the web path, Busca is not passed on
        /// and the service's full list is returned.
        /// </summary>
        public async Task<ObservableCollection<classAuxBanco>> ListaAuxBanco(string StrCnn, string Busca)
        {

            if (SharedVariables.apps.VersaoWeb)
            {
                classWebBancos w_web = new classWebBancos();
                ListAuxBanco = new ObservableCollection<classAuxBanco>();
                ListAuxBanco = await w_web.ListaAuxBanco();
                return ListAuxBanco;
            }
            else
            {             
                using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
                {
                    try
                    {
                        Conex1.Open();

                        string SQL = "";
                        // LIKE is case-sensitive in PostgreSQL. Any % or _ inside Busca also act
                        // as wildcards, because the value is wrapped in % only on the server side.
                        if (string.IsNullOrEmpty(Busca)) SQL = "select * from aux_banco order by preferencial desc, descricao asc";
                        else SQL = "select * from aux_banco where codigo_banco = @busca or descricao like '%' || @busca || '%' order by preferencial desc, descricao asc";

                        ListAuxBanco = new ObservableCollection<classAuxBanco>();
                        using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                        {
                            // The parameter is added only when the search SQL, which refers to
                            // @busca, was chosen.
                            if (!string.IsNullOrEmpty(Busca)) Cmd1.Parameters.AddWithValue("busca", Busca);
                            using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                            {
                                if (ds1.HasRows)
                                {
                                    string imgCheck = "";
                                    string banco_site = "";
                                    string pix_url_token = "";
                                    string pix_url_consulta_receb = "";
                                    string pix_url_consulta_periodo = "";

                                    while (ds1.Read())
                                    {
                                        // The four optional fields are declared outside the loop,
                                        // so they are reset here for each row; otherwise a NULL
                                        // column would inherit the previous bank's value. imgCheck
                                        // needs no reset because both branches below always assign
                                        // it.
                                        banco_site = ""; pix_url_token = ""; pix_url_consulta_receb = ""; pix_url_consulta_periodo = "";

                                        // The preferential flag decides the icon shown in the
                                        // list: the marked icon for preferential banks, the
                                        // unchecked icon for the rest.
                                        if (ds1.GetBoolean(ds1.GetOrdinal("preferencial")))
                                        {
                                            imgCheck = "/Icons;component/Imagens_16x16\\Checks\\mark_vermelho.png";
                                        }
                                        else
                                        {
                                            imgCheck = "/Icons;component/Imagens_16x16\\Checks\\laranja_unchecked.png";
                                        }

                                        if (!ds1.IsDBNull(ds1.GetOrdinal("banco_site"))) banco_site = ds1.GetString(ds1.GetOrdinal("banco_site"));
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("pix_url_token"))) pix_url_token = ds1.GetString(ds1.GetOrdinal("pix_url_token"));
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("pix_url_consulta_receb"))) pix_url_consulta_receb = ds1.GetString(ds1.GetOrdinal("pix_url_consulta_receb"));
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("pix_url_consulta_periodo"))) pix_url_consulta_periodo = ds1.GetString(ds1.GetOrdinal("pix_url_consulta_periodo"));


                                        // The display text is the code and the description joined
                                        // by " - ". preferencial and boleto_homologado are read
                                        // without null checks and must be present.
                                        ListAuxBanco.Add(
                                            new classAuxBanco(
                                             ds1.GetInt16(ds1.GetOrdinal("id_banco")),
                                             ds1.GetString(ds1.GetOrdinal("codigo_banco")),
                                             ds1.GetString(ds1.GetOrdinal("descricao")),
                                             ds1.GetString(ds1.GetOrdinal("codigo_banco")) + " - " + ds1.GetString(ds1.GetOrdinal("descricao")),
                                             banco_site,
                                             ds1.GetBoolean(ds1.GetOrdinal("preferencial")),
                                             imgCheck,
                                             false,
                                             ds1.GetBoolean(ds1.GetOrdinal("boleto_homologado")),
                                             pix_url_token,
                                             pix_url_consulta_receb,
                                             pix_url_consulta_periodo
                                            ));
                                    }
                                }
                            }
                        }

                    }
                    catch (Exception ex)
                    {

                        if (Aux.MessagemErrosPostgres(ex.ToString()) == false)
                        {
                            email.EnviaErro("SelectFinanceiro ListaAuxBanco()", ex.ToString());
                            MessageBox.Show("ListaAuxBanco()" + "\r\n\r\n" + ex.ToString(), "SSL - Erro", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }
                }
            }
            return ListAuxBanco;
        }

        /// <summary>
        /// Synchronous version of the max-id lookup for aux_banco. It returns on the first row
        /// read; an empty table gives NULL and therefore 0. It also returns 0 after an error is
        /// handled.
        /// </summary>
        public int BuscaMaxIdBanco(string StrCnn)
        {
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {

                    Conex1.Open();
                    string SQL = "";
                    SQL = "SELECT Max(id_banco) as id_banco from aux_banco ";

                    using (NpgsqlCommand cmd = new NpgsqlCommand(SQL, Conex1))
                    {
                        NpgsqlDataReader ds1 = cmd.ExecuteReader(CommandBehavior.Default);

                        if (ds1.HasRows)
                        {

                            while (ds1.Read())
                            {
                                int ret = 0;
                                if (!ds1.IsDBNull(ds1.GetOrdinal("id_banco"))) ret = ds1.GetInt32(ds1.GetOrdinal("id_banco"));
                                // Returning from inside the loop leaves the using blocks, which
                                // closes the connection.
                                return ret;

                            }
                        }
                    }


                }
                catch (Exception ex)
                {

                    if (Aux.MessagemErrosPostgres(ex.ToString()) == false)
                    {
                        email.EnviaErro("SelectFinanceiro - BuscaMaxIdBanco()", ex.ToString());
                        MessageBox.Show(ex.ToString(), "SSL - Erro", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }

            return 0;
        }


        /// <summary>
        /// Reports whether the bank with the given code has boleto_homologado set. It returns the
        /// first non-null value read. Because the query has no ORDER BY, duplicate codes give
        /// whichever row comes first. No match, a NULL value or a handled error all give false.
        /// </summary>
        public async Task<bool> BoletoHomologado(string StrCnn, string codigo_banco)
        {
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
              
                    string SQL = "Select boleto_homologado from aux_banco where codigo_banco = @codigo_banco; ";

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        // A null code is sent as an empty string, so the query still runs and
                        // normally finds no row.
                        Cmd1.Parameters.AddWithValue("codigo_banco", codigo_banco ?? "");
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("boleto_homologado")))
                                    {
                                        return ds1.GetBoolean(ds1.GetOrdinal("boleto_homologado"));
                                    }
                                }

                            }
                        }
                    }

                }
                catch (Exception ex)
                {

                    if (Aux.MessagemErrosPostgres(ex.ToString()) == false)
                    {
                        email.EnviaErro("SelectFinanceiro BoletoHomologado()", ex.ToString());
                        MessageBox.Show("BoletoHomologado()" + "\r\n\r\n" + ex.ToString(), "SSL - Erro", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }

            return false;
        }
    }
}
