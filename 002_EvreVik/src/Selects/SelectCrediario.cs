/*
 * Builds the list of title rows shown on screen from nfe_duplicata joined to clifor on id_clifor.
 * Every query is limited to tipo_titulo 'REC', metodpag_nfe '05' and a dvenc year between AnoINI
 * and AnoFIM. TipoBusca picks one of five query texts that differ only in their status filter and
 * ordering, and a search clause built from Coluna and Texto, or from Busca, is inserted into each.
 * The database computes the day count dias_atrazo, while the C# loop replaces NULL columns with
 * defaults, picks icon paths from the pago, cancelado and protestado flags, and wraps each row in
 * a classTitulosReceber. The work runs synchronously despite the async signature, and errors are
 * both emailed and shown in a message box.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;

using System.Threading.Tasks;

namespace EvreVik.Selects
{
    public class SelectCrediario
    {
        /// <summary>
        /// Reset at the start of every call, so it holds only the rows of the latest call, partly
        /// filled if that call failed midway.
        /// </summary>
        public ObservableCollection<ViewModel.classTitulosReceber> ListCrediarioReceber { get; set; }

        private App app = Application.Current as App;
        /// <summary>
        /// Sends the error report from the catch block; no check is made before emailing.
        /// </summary>
        private Email.EnviaEmailSSL e_email = new Email.EnviaEmailSSL();

        public async Task<ObservableCollection<ViewModel.classTitulosReceber>> ListaCrediarioReceber(string StrCnn, string AnoINI, string AnoFIM, string Busca, string TipoBusca, string Coluna, string Texto)
        {
            ListCrediarioReceber = new ObservableCollection<ViewModel.classTitulosReceber>();
            using (Npgsql.NpgsqlConnection Conex1 = new Npgsql.NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    string SQL = "";
                    string ParamentoBusca = Coluna + "@texto";
                    if (Texto.Equals(""))
                        ParamentoBusca = "c.razaosocial like @busca";
                    // Any TipoBusca value not listed falls to default, which applies no status
                    // filter.
                    switch (TipoBusca)
                    {
                        case "ATRASO":
                            // dias_atrazo counts days late, never below 0. Without data_baixa it
                            // runs from dvenc to today; with data_baixa it runs from dvenc to
                            // data_baixa. For example, dvenc ten days ago with no data_baixa gives
                            // 10, data_baixa three days after dvenc gives 3, and data_baixa before
                            // dvenc gives 0. ATRASO keeps rows with cancelado and pago both 'F'
                            // and a count above 0. The outer ORDER BY id sets the final order.
                            SQL = "SELECT * from (SELECT d.id, d.id_nf, d.id_nfentrada, d.id_nfs, d.id_avulso, d.num_nfe, d.num_serie_nf, d.id_clifor, c.razaosocial, d.ndup, d.data_lancamento, d.dvenc, d.vdup, d.data_baixa, juros, desconto, vpago, cancelado, xpag, gerou_boleto, boleto_aceito, metodpag, metodpag_nfe, protestado, id_conta_contabil, obs, d.cod_banco, d.id_carteira, CASE WHEN(d.data_baixa is NULL and (CURRENT_DATE - d.dvenc) <= 0) THEN(0) WHEN(d.data_baixa is NULL and (CURRENT_DATE - d.dvenc) > 0) THEN(CURRENT_DATE - d.dvenc) WHEN(d.data_baixa is not NULL and(d.data_baixa - d.dvenc) <= 0) THEN(0) WHEN(d.data_baixa is not NULL) THEN(d.data_baixa - d.dvenc)  end as dias_atrazo, d.pago, d.tipo_titulo, d.indpag, c.cad_cliente, c.cad_fornecedor, c.cad_transportador, c.cad_representante, c.cad_funcionario from nfe_duplicata d, clifor c where d.id_clifor = c.id_clifor and d.cancelado = 'F' and d.pago = 'F' and metodpag_nfe = '05' and d.tipo_titulo = 'REC' and EXTRACT(YEAR FROM d.dvenc) BETWEEN @anoini and @anofim and " + ParamentoBusca + " order by dias_atrazo DESC,dvenc asc, c.razaosocial, d.vdup DESC ) as AA where dias_atrazo > 0 order by id";
                            break;
                        case "ABERTO":
                            // ABERTO keeps rows that are neither cancelled nor paid, whatever
                            // their dias_atrazo, so rows not yet due are included; the final order
                            // is again by id.
                            SQL = "SELECT * from (SELECT d.id, d.id_nf, d.id_nfentrada, d.id_nfs, d.id_avulso, d.num_nfe, d.num_serie_nf, d.id_clifor, c.razaosocial, d.ndup, d.data_lancamento, d.dvenc, d.vdup, d.data_baixa, juros, desconto,vpago, cancelado, xpag, gerou_boleto, boleto_aceito, metodpag, metodpag_nfe, protestado, id_conta_contabil, obs, d.cod_banco, d.id_carteira, CASE WHEN(d.data_baixa is NULL and (CURRENT_DATE - d.dvenc) <= 0) THEN(0) WHEN(d.data_baixa is NULL and (CURRENT_DATE - d.dvenc) > 0) THEN(CURRENT_DATE - d.dvenc) WHEN(d.data_baixa is not NULL and(d.data_baixa - d.dvenc) <= 0) THEN(0) WHEN(d.data_baixa is not NULL) THEN(d.data_baixa - d.dvenc)  end as dias_atrazo, d.pago, d.tipo_titulo, d.indpag, c.cad_cliente, c.cad_fornecedor, c.cad_transportador, c.cad_representante, c.cad_funcionario from nfe_duplicata d, clifor c where d.id_clifor = c.id_clifor and d.cancelado = 'F' and d.tipo_titulo = 'REC' and metodpag_nfe = '05' and EXTRACT(YEAR FROM d.dvenc) BETWEEN @anoini and @anofim and " + ParamentoBusca + " order by dias_atrazo DESC,dvenc asc, c.razaosocial, d.vdup DESC) as AA where pago = 'F' order by id";
                            break;
                        case "QUITADOS":
                            // QUITADOS has no cancelado condition, so a cancelled row marked as
                            // paid is included; only rows with pago 'T' pass the outer filter.
                            SQL = "SELECT * from (SELECT d.id, d.id_nf, d.id_nfentrada, d.id_nfs, d.id_avulso, d.num_nfe, d.num_serie_nf, d.id_clifor, c.razaosocial, d.ndup, d.data_lancamento, d.dvenc, d.vdup, d.data_baixa, juros, desconto, vpago, cancelado, metodpag, metodpag_nfe, xpag, gerou_boleto, boleto_aceito, protestado, id_conta_contabil, obs, d.cod_banco, d.id_carteira, CASE WHEN(d.data_baixa is NULL and (CURRENT_DATE - d.dvenc) <= 0) THEN(0) WHEN(d.data_baixa is NULL and (CURRENT_DATE - d.dvenc) > 0) THEN(CURRENT_DATE - d.dvenc) WHEN(d.data_baixa is not NULL and(d.data_baixa - d.dvenc) <= 0) THEN(0) WHEN(d.data_baixa is not NULL) THEN(d.data_baixa - d.dvenc)  end as dias_atrazo, d.pago, d.tipo_titulo, d.indpag, c.cad_cliente, c.cad_fornecedor, c.cad_transportador, c.cad_representante, c.cad_funcionario from nfe_duplicata d, clifor c where d.id_clifor = c.id_clifor and d.tipo_titulo = 'REC' and metodpag_nfe = '05' and EXTRACT(YEAR FROM d.dvenc) BETWEEN @anoini and @anofim and " + ParamentoBusca + " order by dias_atrazo DESC,dvenc asc, c.razaosocial, d.vdup DESC ) as AA where pago = 'T' order by id";
                            break;
                        case "TODOS":
                            SQL = "SELECT d.id, d.id_nf, d.id_nfentrada, d.id_nfs, d.id_avulso, d.num_nfe, d.num_serie_nf, d.id_clifor, c.razaosocial, d.ndup, d.data_lancamento, d.dvenc, d.vdup, d.data_baixa, juros, desconto, vpago, cancelado, metodpag, metodpag_nfe, xpag, gerou_boleto, boleto_aceito, protestado, id_conta_contabil, obs, d.cod_banco, d.id_carteira, CASE WHEN(d.data_baixa is NULL and (CURRENT_DATE - d.dvenc) <= 0) THEN(0) WHEN(d.data_baixa is NULL and (CURRENT_DATE - d.dvenc) > 0) THEN(CURRENT_DATE - d.dvenc) WHEN(d.data_baixa is not NULL and(d.data_baixa - d.dvenc) <= 0) THEN(0) WHEN(d.data_baixa is not NULL) THEN(d.data_baixa - d.dvenc)  end as dias_atrazo, d.pago, d.tipo_titulo, d.indpag, c.cad_cliente, c.cad_fornecedor, c.cad_transportador, c.cad_representante, c.cad_funcionario from nfe_duplicata d, clifor c where d.id_clifor = c.id_clifor and d.tipo_titulo = 'REC' and metodpag_nfe = '05' and EXTRACT(YEAR FROM d.dvenc) BETWEEN @anoini and @anofim and " + ParamentoBusca + " order by d.id, d.cancelado, dias_atrazo DESC,dvenc asc, c.razaosocial, d.vdup DESC";
                            break;
                        default:
                            SQL = "SELECT d.id,d.id_nf, d.id_nfentrada, d.id_nfs, d.id_avulso, d.num_nfe, d.num_serie_nf, d.id_clifor, c.razaosocial, d.ndup, d.dvenc, d.vdup, d.data_lancamento, d.data_baixa, juros, desconto,vpago,cancelado, metodpag, metodpag_nfe, xpag, gerou_boleto, boleto_aceito, protestado, id_conta_contabil, obs, d.cod_banco, d.id_carteira, CASE WHEN(d.data_baixa is NULL and (CURRENT_DATE - d.dvenc) <= 0) THEN(0) WHEN(d.data_baixa is NULL and (CURRENT_DATE - d.dvenc) > 0) THEN(CURRENT_DATE - d.dvenc) WHEN(d.data_baixa is not NULL and(d.data_baixa - d.dvenc) <= 0) THEN(0) WHEN(d.data_baixa is not NULL) THEN(d.data_baixa - d.dvenc)  end as dias_atrazo, d.pago, d.tipo_titulo, d.indpag, c.cad_cliente, c.cad_fornecedor, c.cad_transportador, c.cad_representante, c.cad_funcionario from nfe_duplicata d, clifor c where d.id_clifor = c.id_clifor and d.tipo_titulo = 'REC' and metodpag_nfe = '05' and EXTRACT(YEAR FROM d.dvenc) BETWEEN @anoini and @anofim and " + ParamentoBusca + " order by d.cancelado, dias_atrazo DESC,dvenc asc, c.razaosocial, d.vdup DESC";
                            break;
                    }

                    using (Npgsql.NpgsqlCommand Cmd1 = new Npgsql.NpgsqlCommand(SQL, Conex1))
                    {
                        // The year bounds are sent untyped (NpgsqlDbType.Unknown), so PostgreSQL
                        // converts the text to the type it is compared with in EXTRACT(YEAR ...).
                        // A null bound is turned into an empty string before being sent.
                        Cmd1.Parameters.AddWithValue("@anoini", NpgsqlTypes.NpgsqlDbType.Unknown, AnoINI ?? "");
                        Cmd1.Parameters.AddWithValue("@anofim", NpgsqlTypes.NpgsqlDbType.Unknown, AnoFIM ?? "");
                        if (Texto.Equals(""))
                            Cmd1.Parameters.AddWithValue("@busca", "%" + Busca + "%");
                        else
                            Cmd1.Parameters.AddWithValue("@texto", NpgsqlTypes.NpgsqlDbType.Unknown, Texto);
                        using (Npgsql.NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // Defaults kept when the matching column is NULL. indpag
                                    // starts at -1, so a NULL stays distinct from a stored 0.
                                    int metodpag = 0;
                                    int id_conta_contabil = 0;
                                    int num_serie_nf = 0;
                                    int id_nfentrada = 0;
                                    int id_nfs = 0;
                                    int id_avulso = 0;
                                    int num_nfe = 0;
                                    int id_nf = 0;
                                    int id_carteira = 0;
                                    int indpag = -1;
                                    string DataBaixa = "";
                                    string imgPago = "";
                                    string imgCheck = "";
                                    string obs = "";
                                    string cod_banco = "";
                                    string metodpag_nfe = "";
                                    string xpag = "";
                                    string boleto_aceito = "";
                                    bool EmAtrazo = false;
                                    bool gerou_boleto = false;

                                    // data_baixa becomes a short date string in the current
                                    // culture, or stays empty when it is NULL.
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("data_baixa")))
                                        DataBaixa = ds1.GetDateTime(ds1.GetOrdinal("data_baixa")).ToShortDateString();
                                    // Icon order of precedence: paid and not cancelled first, then
                                    // cancelled, then protestado, then the hourglass for every
                                    // other row. A cancelled row that is also protested therefore
                                    // shows the cancelled icon.
                                    if (ds1.GetBoolean(ds1.GetOrdinal("pago")) == true && ds1.GetBoolean(ds1.GetOrdinal("cancelado")) == false)
                                    {
                                        imgPago = "/Icons;component/Imagens_16x16\\Checks\\azul_checked.png";
                                        imgCheck = "";
                                    }
                                    else if (ds1.GetBoolean(ds1.GetOrdinal("cancelado")) == true)
                                    {
                                        imgPago = "/Icons;component/Imagens_16x16\\delete_X_16x16.png";
                                        imgCheck = "";
                                    }
                                    else if (ds1.GetBoolean(ds1.GetOrdinal("protestado")) == true)
                                        imgPago = "/Icons;component/Imagens_16x16\\martelo16x16.png";
                                    else
                                        imgPago = "/Icons;component/Imagens_16x16\\hourglass16x16.png";

                                    if (!ds1.IsDBNull(ds1.GetOrdinal("metodpag")))
                                        metodpag = ds1.GetInt32(ds1.GetOrdinal("metodpag"));

                                    // imgCheck is decided here for every row, overriding whatever
                                    // the branches above set: the unchecked icon only for rows
                                    // neither cancelled nor paid, and empty otherwise.
                                    if (!ds1.GetBoolean(ds1.GetOrdinal("cancelado")) && !ds1.GetBoolean(ds1.GetOrdinal("pago")))
                                        imgCheck = "pack://application:,,,/Icons;component/Imagens_16x16/Checks/verde_unchecked.png";
                                    else
                                        imgCheck = "";

                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_conta_contabil")))
                                        id_conta_contabil = ds1.GetInt32(ds1.GetOrdinal("id_conta_contabil"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_nf")))
                                        id_nf = ds1.GetInt32(ds1.GetOrdinal("id_nf"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("num_nfe")))
                                        num_nfe = ds1.GetInt32(ds1.GetOrdinal("num_nfe"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("num_serie_nf")))
                                        num_serie_nf = ds1.GetInt32(ds1.GetOrdinal("num_serie_nf"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("obs")))
                                        obs = ds1.GetString(ds1.GetOrdinal("obs"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("cod_banco")))
                                        cod_banco = ds1.GetString(ds1.GetOrdinal("cod_banco"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_carteira")))
                                        id_carteira = ds1.GetInt16(ds1.GetOrdinal("id_carteira"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("indpag")))
                                        indpag = ds1.GetInt16(ds1.GetOrdinal("indpag"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_nfentrada")))
                                        id_nfentrada = ds1.GetInt16(ds1.GetOrdinal("id_nfentrada"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_nfs")))
                                        id_nfs = ds1.GetInt16(ds1.GetOrdinal("id_nfs"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_avulso")))
                                        id_avulso = ds1.GetInt16(ds1.GetOrdinal("id_avulso"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("metodpag_nfe")))
                                        metodpag_nfe = ds1.GetString(ds1.GetOrdinal("metodpag_nfe"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("xpag")))
                                        xpag = ds1.GetString(ds1.GetOrdinal("xpag"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("gerou_boleto")))
                                        gerou_boleto = ds1.GetBoolean(ds1.GetOrdinal("gerou_boleto"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("boleto_aceito")))
                                        boleto_aceito = ds1.GetString(ds1.GetOrdinal("boleto_aceito"));

                                    // A row with gerou_boleto set but no boleto_aceito value gets
                                    // "AG" instead of an empty string.
                                    if (gerou_boleto && String.IsNullOrEmpty(boleto_aceito))
                                        boleto_aceito = "AG";

                                    // EmAtrazo needs both a positive day count and an unpaid row.
                                    // An unpaid row with dvenc five days ago gives true, while a
                                    // row paid five days late keeps dias_atrazo 5 but gets false.
                                    if (ds1.GetInt32(ds1.GetOrdinal("dias_atrazo")) > 0 && !ds1.GetBoolean(ds1.GetOrdinal("pago")))
                                        EmAtrazo = true;
                                    else
                                        EmAtrazo = false;

                                    // Columns read directly with GetString, GetDateTime,
                                    // GetDecimal or GetBoolean here have no NULL check, so a NULL
                                    // in any of them throws. The catch then ends loading, keeping
                                    // the rows added so far.
                                    ListCrediarioReceber.Add(new ViewModel.classTitulosReceber(
                                        imgCheck,
                                        imgPago,
                                        ds1.GetInt32(ds1.GetOrdinal("id")),
                                        ds1.GetInt32(ds1.GetOrdinal("id_clifor")),
                                        id_nf,
                                        id_nfentrada,
                                        id_nfs,
                                        id_avulso,
                                        num_nfe,
                                        num_serie_nf,
                                        ds1.GetString(ds1.GetOrdinal("razaosocial")),
                                        ds1.GetString(ds1.GetOrdinal("ndup")),
                                        ds1.GetDateTime(ds1.GetOrdinal("data_lancamento")),
                                        ds1.GetDateTime(ds1.GetOrdinal("dvenc")),
                                        ds1.GetDecimal(ds1.GetOrdinal("vdup")),
                                        DataBaixa,
                                        ds1.GetInt32(ds1.GetOrdinal("dias_atrazo")),
                                        ds1.GetBoolean(ds1.GetOrdinal("pago")),
                                        ds1.GetString(ds1.GetOrdinal("tipo_titulo")),
                                        ds1.GetDecimal(ds1.GetOrdinal("juros")),
                                        ds1.GetDecimal(ds1.GetOrdinal("desconto")),
                                        ds1.GetDecimal(ds1.GetOrdinal("vpago")),
                                        ds1.GetBoolean(ds1.GetOrdinal("cancelado")),
                                        false,
                                        metodpag,
                                        ds1.GetBoolean(ds1.GetOrdinal("protestado")),
                                        id_conta_contabil,
                                        obs,
                                        cod_banco,
                                        id_carteira,
                                        indpag,
                                        EmAtrazo,
                                        ds1.GetBoolean(ds1.GetOrdinal("cad_cliente")),
                                        ds1.GetBoolean(ds1.GetOrdinal("cad_fornecedor")),
                                        ds1.GetBoolean(ds1.GetOrdinal("cad_transportador")),
                                        ds1.GetBoolean(ds1.GetOrdinal("cad_representante")),
                                        ds1.GetBoolean(ds1.GetOrdinal("cad_funcionario")),
                                        metodpag_nfe,
                                        xpag,
                                        gerou_boleto,
                                        boleto_aceito
                                        ));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The email subject is the method label followed by the full exception text.
                    // The same text is then shown in a message box, which blocks until the user
                    // closes it.
                    e_email.EnviaErro("Select Financeiro ListaTituloReceber()\r\n\r\n" + ex.ToString(), ex.ToString());
                    MessageBox.Show("Select Financeiro ListaTituloReceber()\r\n\r\n" + ex.ToString(), "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            // Returned even after an error, so the list may be empty or partial.
            return ListCrediarioReceber;
        }
    }
}
