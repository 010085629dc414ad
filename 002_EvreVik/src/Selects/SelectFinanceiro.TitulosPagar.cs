/*
 * Loads payable titles, unconfirmed bank slips and monthly totals for the finance screens, either
 * from PostgreSQL through Npgsql or, when SharedVariables.apps.VersaoWeb is set, by delegating to
 * wTitulos. Each method fills a collection field of the partial class (ListNaoConfirmado,
 * ListTituloReceber, ListAgrupamento) and also returns it, so the caller gets the same instance
 * that was last assigned to the field. Search values travel as query parameters, while a column
 * name supplied by the caller is spliced into the SQL only after ColunaFiltro checks it against
 * ColunaComparacaoRegex. Exceptions are caught inside each method and passed to
 * Aux.MessagemErrosPostgres; when that returns false they are emailed and shown in a message box,
 * so callers receive a possibly empty or partly filled collection instead of an exception.
 */
using EvreVik.ViewModel;
using Npgsql;
using NpgsqlTypes;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;

namespace EvreVik.Selects
{
    public partial class SelectFinanceiro
    {
        /// <summary>
        /// Accepts a column reference followed by a comparison operator and nothing else: an
        /// identifier starting with a letter or underscore, optionally qualified by one dotted
        /// prefix, then =, &gt;=, &lt;= or !=, with spaces allowed around them. "d.num_nfe=" and "
        /// vdup &gt;= " match; "d.num_nfe" with no operator, "a.b.c=" and "x=1" do not, because the
        /// pattern is anchored at both ends.
        /// </summary>
        private static readonly Regex ColunaComparacaoRegex = new Regex(@"^\s*[\p{L}_][\p{L}\p{N}_$]*(\s*\.\s*[\p{L}_][\p{L}\p{N}_$]*)?\s*(=|>=|<=|!=)\s*$", RegexOptions.CultureInvariant);

        /// <summary>
        /// Returns the text unchanged when it matches ColunaComparacaoRegex and throws
        /// ArgumentException for null or anything else; this is the only check before the text is
        /// concatenated into a WHERE clause, so the value passed in must already carry its
        /// operator.
        /// </summary>
        private static string ColunaFiltro(string coluna)
        {
            if (coluna == null || !ColunaComparacaoRegex.IsMatch(coluna))
                throw new ArgumentException("Coluna de busca inválida.", nameof(coluna));
            return coluna;
        }

        /// <summary>
        /// Collects unpaid, non-cancelled titles that generated a bank slip more than two days ago
        /// and whose boleto_aceito is still 'AG' or 'RE'. There is no await, so the query runs
        /// synchronously on the calling thread and the returned task is already completed.
        /// </summary>
        public async Task<ObservableCollection<ClassListBoletoNaoConfirmado>> BuscaBoletoNaoConfirmado(string StrCnn)
        {
            // A new collection is assigned on every call, so a caller still holding the previous
            // instance does not see these rows.
            ListNaoConfirmado = new ObservableCollection<ClassListBoletoNaoConfirmado>();
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                string SQL = "";
                try
                {
                    Conex1.Open();
                    
                    // CURRENT_DATE - data_lancamento is a day count, so a title launched on the
                    // 10th first appears on the 13th (3 > 2). Descending boleto_aceito puts 'RE'
                    // rows before 'AG' rows, then the newest id first.
                    SQL = "SELECT d.id, d.num_nfe, d.ndup, c.razaosocial, d.data_lancamento, d.dvenc, d.vdup, boleto_aceito from nfe_duplicata d, clifor c where d.pago = 'F' and d.id_clifor = c.id_clifor and d.cancelado = 'F' and gerou_boleto = 'T' and(CURRENT_DATE - d.data_lancamento) > 2 and (boleto_aceito = 'AG' or boleto_aceito = 'RE') order by boleto_aceito desc, d.id desc";
                    
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // Columns are looked up by name, so the SELECT order does not
                                    // matter; none of these values is null-checked, so a NULL ndup
                                    // or dvenc throws inside the loop and lands in the catch
                                    // below.
                                    ListNaoConfirmado.Add(new ClassListBoletoNaoConfirmado(
                                     ds1.GetInt32(ds1.GetOrdinal("id")),
                                     (uint)ds1.GetInt32(ds1.GetOrdinal("num_nfe")),
                                     ds1.GetString(ds1.GetOrdinal("ndup")),
                                     ds1.GetString(ds1.GetOrdinal("razaosocial")),
                                     ds1.GetDecimal(ds1.GetOrdinal("vdup")),
                                     ds1.GetDateTime(ds1.GetOrdinal("data_lancamento")),
                                     ds1.GetDateTime(ds1.GetOrdinal("dvenc"))));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // When Aux.MessagemErrosPostgres returns true nothing else is reported;
                    // otherwise the full exception goes by email and to a blocking message box.
                    // Either way the list is returned, holding whatever rows were added before the
                    // failure.
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectFinanceiro BuscaBoletoNaoConfirmado()", ex.ToString());
                        MessageBox.Show("BuscaBoletoNaoConfirmado()\r\n\r\n" + ex.ToString(), "SSL - Erro", MessageBoxButton.OK, MessageBoxImage.Stop);
                    }
                }
            }
            return ListNaoConfirmado;
        }

        /// <summary>
        /// Builds one of five SQL variants over nfe_duplicata joined to clifor, limited to
        /// tipo_titulo 'PAG', and maps each row into classTitulosReceber. The WHERE clause always
        /// ends with a search condition chosen from Coluna, and TipoBusca picks the status filter
        /// and ordering.
        /// </summary>
        public async Task<ObservableCollection<classTitulosReceber>> ListaTituloPagar(string StrCnn, string DataINI, string DataFIM, string Busca, string TipoBusca, string Coluna, string Texto)
        {
            ListTituloReceber = new ObservableCollection<classTitulosReceber>();

            // In web mode the connection string is ignored and the remote call receives the same
            // filters plus the fixed kind "PAG".
            if (SharedVariables.apps.VersaoWeb)
            {
                ListTituloReceber = await wTitulos.ListaTituloReceber(DataINI, DataFIM, Busca, TipoBusca, "PAG", Coluna, Texto);
                return ListTituloReceber;
            }
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                string SQL = "";
                string ParamentoBusca = "";
                try
                {
                    Conex1.Open();
                    // Coluna is tested by substring in this order, so any value containing
                    // "razaosocial" wins over the later tests; a null Coluna throws
                    // NullReferenceException here, which the catch handles.
                    if (Coluna.Contains("razaosocial"))
                    {
                        // Name and observation searches put @Busca inside a LIKE '%…%' pattern,
                        // which PostgreSQL matches case-sensitively; this condition references
                        // only @Busca, not @Texto.
                        ParamentoBusca = "c.razaosocial like '%' || @Busca || '%'";
                    }
                    else if (Coluna.Contains("obs"))
                    {
                        ParamentoBusca = "d.obs like '%' || @Busca || '%'";
                    }
                    else if (Coluna.Contains("num_nfe") || Coluna.Contains("ndup"))
                    {
                        // Appends "=" only when no "=" is present, so "d.num_nfe" becomes
                        // "d.num_nfe=" and "d.vdup >" becomes "d.vdup >="; values already holding
                        // ">=" or "!=" pass through as given.
                        if (!Coluna.Contains("=")) Coluna += "=";
                        // ColunaFiltro throws ArgumentException for anything that is not a bare
                        // column plus operator; being inside the try, that goes to the error
                        // handler and the method returns an empty list.
                        ParamentoBusca = ColunaFiltro(Coluna) + "@Texto";
                        DataINI = "01.01.0001";
                        DataFIM = "01.01.3099";
                        TipoBusca = "TODOS";
                    }
                    else
                    {
                        // For any other column an empty Texto falls back to the name search on
                        // @Busca, so no column is compared with an empty string; a null Texto
                        // throws on Equals and ends in the catch.
                        if (!Coluna.Contains("=")) Coluna += "=";
                        if (Texto.Equals("")) ParamentoBusca = "c.razaosocial like '%' || @Busca || '%'";
                        else ParamentoBusca = ColunaFiltro(Coluna) + "@Texto";
                    }

                    switch (TipoBusca)
                    {
                        case "ATRASO":
                            // dias_atrazo is measured up to today while data_baixa is null, or up
                            // to data_baixa once it is set, and never goes below zero: with dvenc
                            // on the 10th, today the 15th and no data_baixa it is 5, and with
                            // data_baixa on the 8th it is 0. The outer SELECT exists so the alias
                            // can be filtered.
                            SQL = "SELECT * from (SELECT d.id, d.id_nf, d.id_nfentrada, d.id_nfs, d.id_avulso, d.num_nfe, d.num_serie_nf, d.id_clifor, c.razaosocial, d.ndup, d.data_lancamento, d.dvenc, d.vdup, d.data_baixa, juros, desconto, vpago, cancelado, metodpag, metodpag_nfe, xpag, gerou_boleto, boleto_aceito, protestado, id_conta_contabil, obs, d.cod_banco, d.id_carteira, CASE WHEN(d.data_baixa is NULL and (CURRENT_DATE - d.dvenc) <= 0) THEN(0) WHEN(d.data_baixa is NULL and (CURRENT_DATE - d.dvenc) > 0) THEN(CURRENT_DATE - d.dvenc) WHEN(d.data_baixa is not NULL and(d.data_baixa - d.dvenc) <= 0) THEN(0) WHEN(d.data_baixa is not NULL) THEN(d.data_baixa - d.dvenc)  end as dias_atrazo, d.pago, d.tipo_titulo, d.indpag, c.cad_cliente, c.cad_fornecedor, c.cad_transportador, c.cad_representante, c.cad_funcionario from nfe_duplicata d, clifor c where d.id_clifor = c.id_clifor and d.cancelado = 'F' and d.pago = 'F' and d.tipo_titulo = 'PAG' and d.dvenc BETWEEN @DataINI and @DataFIM and " + ParamentoBusca + " order by dias_atrazo DESC,dvenc asc, c.razaosocial, d.vdup DESC ) as AA where dias_atrazo > 0";
                            break;

                        case "ABERTO":
                            // Unlike ATRASO, titles not yet due (dias_atrazo 0) stay in this
                            // result.
                            SQL = "SELECT * from (SELECT d.id, d.id_nf, d.id_nfentrada, d.id_nfs, d.id_avulso, d.num_nfe, d.num_serie_nf, d.id_clifor, c.razaosocial, d.ndup, d.data_lancamento, d.dvenc, d.vdup, d.data_baixa, juros, desconto,vpago,cancelado, metodpag, metodpag_nfe, xpag, gerou_boleto, boleto_aceito, protestado, id_conta_contabil, obs, d.cod_banco, d.id_carteira, CASE WHEN(d.data_baixa is NULL and (CURRENT_DATE - d.dvenc) <= 0) THEN(0) WHEN(d.data_baixa is NULL and (CURRENT_DATE - d.dvenc) > 0) THEN(CURRENT_DATE - d.dvenc) WHEN(d.data_baixa is not NULL and(d.data_baixa - d.dvenc) <= 0) THEN(0) WHEN(d.data_baixa is not NULL) THEN(d.data_baixa - d.dvenc)  end as dias_atrazo, d.pago, d.tipo_titulo, d.indpag, c.cad_cliente, c.cad_fornecedor, c.cad_transportador, c.cad_representante, c.cad_funcionario from nfe_duplicata d, clifor c where d.id_clifor = c.id_clifor and d.cancelado = 'F' and d.tipo_titulo = 'PAG' and d.dvenc BETWEEN @DataINI and @DataFIM and " + ParamentoBusca + " order by dias_atrazo DESC,dvenc asc, c.razaosocial, d.vdup DESC) as AA where pago = 'F'";
                            break;

                        case "QUITADOS":
                            // Cancelled titles are not excluded here, so a title that is both paid
                            // and cancelled appears; further down it gets the cancelled icon.
                            SQL = "SELECT * from (SELECT d.id, d.id_nf, d.id_nfentrada, d.id_nfs, d.id_avulso, d.num_nfe, d.num_serie_nf, d.id_clifor, c.razaosocial, d.ndup, d.data_lancamento, d.dvenc, d.vdup, d.data_baixa, juros, desconto, vpago, cancelado, metodpag, metodpag_nfe, xpag, gerou_boleto, boleto_aceito, protestado, id_conta_contabil, obs, d.cod_banco, d.id_carteira, CASE WHEN(d.data_baixa is NULL and (CURRENT_DATE - d.dvenc) <= 0) THEN(0) WHEN(d.data_baixa is NULL and (CURRENT_DATE - d.dvenc) > 0) THEN(CURRENT_DATE - d.dvenc) WHEN(d.data_baixa is not NULL and(d.data_baixa - d.dvenc) <= 0) THEN(0) WHEN(d.data_baixa is not NULL) THEN(d.data_baixa - d.dvenc)  end as dias_atrazo, d.pago, d.tipo_titulo, d.indpag, c.cad_cliente, c.cad_fornecedor, c.cad_transportador, c.cad_representante, c.cad_funcionario from nfe_duplicata d, clifor c where d.id_clifor = c.id_clifor and d.tipo_titulo = 'PAG' and d.dvenc BETWEEN @DataINI and @DataFIM and " + ParamentoBusca + " order by dias_atrazo DESC,dvenc asc, c.razaosocial, d.vdup DESC ) as AA where pago = 'T'";
                            break;

                        case "TODOS":
                            SQL = "SELECT d.id, d.id_nf, d.id_nfentrada, d.id_nfs, d.id_avulso, d.num_nfe, d.num_serie_nf, d.id_clifor, c.razaosocial, d.ndup, d.data_lancamento, d.dvenc, d.vdup, d.data_baixa, juros, desconto, vpago, cancelado, metodpag, metodpag_nfe, xpag, gerou_boleto, boleto_aceito, protestado, id_conta_contabil, obs, d.cod_banco, d.id_carteira, CASE WHEN(d.data_baixa is NULL and (CURRENT_DATE - d.dvenc) <= 0) THEN(0) WHEN(d.data_baixa is NULL and (CURRENT_DATE - d.dvenc) > 0) THEN(CURRENT_DATE - d.dvenc) WHEN(d.data_baixa is not NULL and(d.data_baixa - d.dvenc) <= 0) THEN(0) WHEN(d.data_baixa is not NULL) THEN(d.data_baixa - d.dvenc)  end as dias_atrazo, d.pago, d.tipo_titulo, d.indpag, c.cad_cliente, c.cad_fornecedor, c.cad_transportador, c.cad_representante, c.cad_funcionario from nfe_duplicata d, clifor c where d.id_clifor = c.id_clifor and d.tipo_titulo = 'PAG' and d.dvenc BETWEEN @DataINI and @DataFIM and " + ParamentoBusca + " order by d.cancelado, dias_atrazo DESC,dvenc asc, c.razaosocial, d.vdup DESC";
                            break;
                        default:
                            SQL = "SELECT d.id,d.id_nf, d.id_nfentrada, d.id_nfs, d.id_avulso, d.num_nfe, d.num_serie_nf, d.id_clifor, c.razaosocial, d.ndup, d.dvenc, d.vdup, d.data_lancamento, d.data_baixa, juros, desconto,vpago,cancelado, metodpag, metodpag_nfe, xpag, gerou_boleto, boleto_aceito, protestado, id_conta_contabil, obs, d.cod_banco, d.id_carteira, CASE WHEN(d.data_baixa is NULL and (CURRENT_DATE - d.dvenc) <= 0) THEN(0) WHEN(d.data_baixa is NULL and (CURRENT_DATE - d.dvenc) > 0) THEN(CURRENT_DATE - d.dvenc) WHEN(d.data_baixa is not NULL and(d.data_baixa - d.dvenc) <= 0) THEN(0) WHEN(d.data_baixa is not NULL) THEN(d.data_baixa - d.dvenc)  end as dias_atrazo, d.pago, d.tipo_titulo, d.indpag, c.cad_cliente, c.cad_fornecedor, c.cad_transportador, c.cad_representante, c.cad_funcionario from nfe_duplicata d, clifor c where d.id_clifor = c.id_clifor and d.tipo_titulo = 'PAG' and d.dvenc BETWEEN @DataINI and @DataFIM and " + ParamentoBusca + " order by d.cancelado, dias_atrazo DESC,dvenc asc, c.razaosocial, d.vdup DESC";
                            break;
                    }

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        // Busca is typed as text for the LIKE concatenation, while Texto and the
                        // dates go as Unknown so PostgreSQL infers their type from what they are
                        // compared with, such as date for dvenc or integer for num_nfe. Null
                        // inputs are sent as empty strings.
                        Cmd1.Parameters.Add(new NpgsqlParameter("Busca", NpgsqlDbType.Text) { Value = Busca ?? "" });
                        Cmd1.Parameters.Add(new NpgsqlParameter("Texto", NpgsqlDbType.Unknown) { Value = Texto ?? "" });
                        Cmd1.Parameters.Add(new NpgsqlParameter("DataINI", NpgsqlDbType.Unknown) { Value = DataINI ?? "" });
                        Cmd1.Parameters.Add(new NpgsqlParameter("DataFIM", NpgsqlDbType.Unknown) { Value = DataFIM ?? "" });
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // Defaults for nullable columns: numbers become 0, indpag
                                    // becomes -1, and strings stay empty.
                                    int metodpag = 0, id_conta_contabil = 0, num_serie_nf = 0, id_nfentrada = 0, id_nfs = 0, id_avulso = 0, num_nfe = 0, id_nf = 0, id_carteira = 0;
                                    int indpag = -1;
                                    string DataBaixa = "";
                                    string imgPago = "", imgCheck = "", obs = "", cod_banco = "";
                                    string metodpag_nfe = "";
                                    string xpag = "";
                                    string boleto_aceito = "";
                                    decimal vpago = 0;
                                    bool EmAtrazo = false;
                                    bool gerou_boleto = false;
                                    
                                    // data_baixa is kept as a display string in the current
                                    // culture's short date format, and stays empty when the column
                                    // is null.
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("data_baixa"))) DataBaixa = ds1.GetDateTime(ds1.GetOrdinal("data_baixa")).ToShortDateString();
                                    // Icon precedence: paid and not cancelled, then cancelled,
                                    // then protestado, otherwise the hourglass; a paid and
                                    // cancelled title therefore shows the cancelled icon.
                                    if (ds1.GetBoolean(ds1.GetOrdinal("pago")) && !ds1.GetBoolean(ds1.GetOrdinal("cancelado")))
                                    {
                                        imgPago = "/Icons;component/Imagens_16x16\\Checks\\azul_checked.png"; imgCheck = "";
                                    }
                                    else if (ds1.GetBoolean(ds1.GetOrdinal("cancelado")))
                                    {
                                        imgPago = "/Icons;component/Imagens_16x16\\delete_X_16x16.png"; imgCheck = "";
                                    }
                                    else if (ds1.GetBoolean(ds1.GetOrdinal("protestado"))) imgPago = "/Icons;component/Imagens_16x16\\martelo16x16.png";
                                    else imgPago = "/Icons;component/Imagens_16x16\\hourglass16x16.png";
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("metodpag"))) metodpag = ds1.GetInt32(ds1.GetOrdinal("metodpag"));
                                    // Only titles that are neither cancelled nor paid get the
                                    // selectable check icon; this line sets imgCheck for every
                                    // row, after the branches above.
                                    if (!ds1.GetBoolean(ds1.GetOrdinal("cancelado")) && !ds1.GetBoolean(ds1.GetOrdinal("pago"))) imgCheck = "/Icons;component/Imagens_16x16\\Checks\\verde_unchecked.png"; else imgCheck = "";
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_conta_contabil")))  id_conta_contabil = ds1.GetInt32(ds1.GetOrdinal("id_conta_contabil"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_nf")))              id_nf = ds1.GetInt32(ds1.GetOrdinal("id_nf"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("num_nfe")))            num_nfe = ds1.GetInt32(ds1.GetOrdinal("num_nfe"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("num_serie_nf")))       num_serie_nf = ds1.GetInt32(ds1.GetOrdinal("num_serie_nf"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("obs")))                obs = ds1.GetString(ds1.GetOrdinal("obs"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("cod_banco")))          cod_banco = ds1.GetString(ds1.GetOrdinal("cod_banco"));
                                    // These five columns are read with GetInt16 and widened to
                                    // int.
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_carteira")))        id_carteira = ds1.GetInt16(ds1.GetOrdinal("id_carteira"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("indpag")))             indpag = ds1.GetInt16(ds1.GetOrdinal("indpag"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_nfentrada")))       id_nfentrada = ds1.GetInt16(ds1.GetOrdinal("id_nfentrada"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_nfs")))             id_nfs = ds1.GetInt16(ds1.GetOrdinal("id_nfs"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_avulso")))          id_avulso = ds1.GetInt16(ds1.GetOrdinal("id_avulso"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("metodpag_nfe")))       metodpag_nfe = ds1.GetString(ds1.GetOrdinal("metodpag_nfe"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("xpag")))               xpag = ds1.GetString(ds1.GetOrdinal("xpag"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("gerou_boleto")))       gerou_boleto = ds1.GetBoolean(ds1.GetOrdinal("gerou_boleto"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("boleto_aceito")))      boleto_aceito = ds1.GetString(ds1.GetOrdinal("boleto_aceito"));
                                    // A title with a generated slip but no recorded acceptance is
                                    // treated as "AG", the same state BuscaBoletoNaoConfirmado
                                    // selects on.
                                    if (gerou_boleto && string.IsNullOrEmpty(boleto_aceito)) boleto_aceito = "AG";

                                    // EmAtrazo needs both a positive dias_atrazo and pago false,
                                    // so a title settled after its due date keeps its day count
                                    // but is not flagged.
                                    if (ds1.GetInt32(ds1.GetOrdinal("dias_atrazo")) > 0 && !ds1.GetBoolean(ds1.GetOrdinal("pago"))) EmAtrazo = true; else EmAtrazo = false;
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("vpago"))) vpago = ds1.GetDecimal(ds1.GetOrdinal("vpago"));
                                    // Columns read without an IsDBNull check (id, names, dates,
                                    // vdup, juros, desconto, the flags and the cad_ fields) must
                                    // be non-null; a NULL throws, stops the loop and leaves the
                                    // rows read so far in the list.
                                    ListTituloReceber.Add(new classTitulosReceber(
                                        imgCheck, imgPago,
                                        ds1.GetInt32(ds1.GetOrdinal("id")), ds1.GetInt32(ds1.GetOrdinal("id_clifor")),
                                        id_nf, id_nfentrada, id_nfs, id_avulso, num_nfe, num_serie_nf,
                                        ds1.GetString(ds1.GetOrdinal("razaosocial")), ds1.GetString(ds1.GetOrdinal("ndup")),
                                        ds1.GetDateTime(ds1.GetOrdinal("data_lancamento")), ds1.GetDateTime(ds1.GetOrdinal("dvenc")),
                                        ds1.GetDecimal(ds1.GetOrdinal("vdup")), DataBaixa, ds1.GetInt32(ds1.GetOrdinal("dias_atrazo")),
                                        ds1.GetBoolean(ds1.GetOrdinal("pago")), ds1.GetString(ds1.GetOrdinal("tipo_titulo")),
                                        ds1.GetDecimal(ds1.GetOrdinal("juros")), ds1.GetDecimal(ds1.GetOrdinal("desconto")), vpago,
                                        ds1.GetBoolean(ds1.GetOrdinal("cancelado")), false, metodpag, ds1.GetBoolean(ds1.GetOrdinal("protestado")),
                                        id_conta_contabil, obs, cod_banco, id_carteira, indpag, EmAtrazo,
                                        ds1.GetBoolean(ds1.GetOrdinal("cad_cliente")), ds1.GetBoolean(ds1.GetOrdinal("cad_fornecedor")), ds1.GetBoolean(ds1.GetOrdinal("cad_transportador")),
                                        ds1.GetBoolean(ds1.GetOrdinal("cad_representante")), ds1.GetBoolean(ds1.GetOrdinal("cad_funcionario")),
                                        metodpag_nfe, xpag, gerou_boleto, boleto_aceito)
                                        );
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The email includes the generated SQL, so the chosen variant and search
                    // condition can be seen alongside the exception.
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectFinanceiro ListaTituloReceber()", SQL + "  - - -  " + ex.ToString());
                        MessageBox.Show("ListaTituloReceber()\r\n\r\n" + ex.ToString(), "SSL - Erro", MessageBoxButton.OK, MessageBoxImage.Stop);
                    }
                }
            }
            return ListTituloReceber;
        }

        /// <summary>
        /// Returns twelve monthly totals for the year in Ano. Web mode and TipoTitulo "PAG" both
        /// return early through other loaders, so the local query below covers receivable titles
        /// only.
        /// </summary>
        public async Task<ObservableCollection<AgrupamentoReceber>> ListaAgrupamento(string StrCnn, string Ano, string TipoTitulo, string TipoRelatorio = "REC")
        {
            ObservableCollection<AgrupamentoReceber> FluxoAgrupamento = new ObservableCollection<AgrupamentoReceber>();
            if (SharedVariables.apps.VersaoWeb)
            {
                ListAgrupamento = new ObservableCollection<AgrupamentoReceber>();
                ListAgrupamento = await wTitulos.ListaAgrupamento(Ano, TipoTitulo);
                return ListAgrupamento;
            }
            else
            if (TipoTitulo.Equals("PAG"))
            {
                ListAgrupamento = await ListaAgrupamentoPagar(StrCnn, Ano);
                return ListAgrupamento;
            }
            
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                string SQL = "";
                string TipoDeData = "dvenc";
                try
                {
                    Conex1.Open();
                    // TipoDeData is always one of two fixed column names, so only those reach the
                    // concatenated SQL; any TipoRelatorio other than "REC" groups by launch date
                    // instead of due date.
                    TipoDeData = TipoRelatorio.Equals("REC") ? "dvenc" : "data_lancamento";
                    // The first branch sums titles tied to an nfe_cabecalho with status 'T', the
                    // second sums titles with no id_nf, and the outer query adds both per month;
                    // titles whose invoice has another status are left out. For example, 100 from
                    // invoices and 50 without one in March give a single row with mes 3 and total
                    // 150.
                    SQL = "select mes, sum(total) as total from " +
                    "(select CAST(EXTRACT(MONTH from d." + TipoDeData + ")as INTEGER) as mes, sum(d.vdup) as total " +
                    "from nfe_duplicata d, nfe_cabecalho n where d.id_nf = n.id and n.status = 'T' and d.tipo_titulo = 'REC' and EXTRACT(YEAR from d." + TipoDeData + ") = @Ano and d.cancelado = 'F' group by mes " +
                    "UNION all" +
                    " select CAST(EXTRACT(MONTH from d." + TipoDeData + ") as INTEGER) as mes, sum(d.vdup) as total from nfe_duplicata d where d.tipo_titulo = 'REC' and EXTRACT(YEAR from d." + TipoDeData + ") = @Ano and d.id_nf is null and d.cancelado = 'F' group by mes) as g " +
                    "group by mes";

                    ListAgrupamento = new ObservableCollection<AgrupamentoReceber>();

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        // Ano goes as Unknown so the server compares it with the EXTRACT result as
                        // a number.
                        Cmd1.Parameters.Add(new NpgsqlParameter("Ano", NpgsqlDbType.Unknown) { Value = Ano ?? "" });
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    FluxoAgrupamento.Add(new AgrupamentoReceber(ds1.GetInt16(ds1.GetOrdinal("mes")), ds1.GetDecimal(ds1.GetOrdinal("total"))));
                                }
                            }
                        }
                    }

                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectFinanceiro ListaAgrupamento()", ex.ToString());
                        MessageBox.Show("ListaAgrupamento()\r\n\r\n" + ex.ToString(), "SSL - Erro", MessageBoxButton.OK, MessageBoxImage.Stop);
                    }
                }
            }
            
            // Months with no row get zero totals appended after the real rows, so FluxoAgrupamento
            // ends up holding all twelve months, but not in calendar order.
            if (FluxoAgrupamento.Count() == 0)
            {
                for (int mes = 1; mes <= 12; mes++)
                {
                    FluxoAgrupamento.Add(new AgrupamentoReceber(mes, 0));
                }
            }
            else
            {
                for (int mes = 1; mes <= 12; mes++)
                {
                    if(FluxoAgrupamento.Where(x => x.mes == mes).Count() == 0) FluxoAgrupamento.Add(new AgrupamentoReceber(mes, 0));
                }
            }
            // Copies into ListAgrupamento month by month to restore calendar order: rows for
            // months 3 and 7 plus ten zero fillers become months 1 through 12, with months 3 and 7
            // carrying their totals. Because the query groups by mes, each month occurs once.
            for (int mes = 1; mes <= 12; mes++)
            {
                foreach (var c in FluxoAgrupamento.Where(x => x.mes == mes)) ListAgrupamento.Add(new AgrupamentoReceber(mes, c.total));
            }

            return ListAgrupamento;
        }
    }
}
