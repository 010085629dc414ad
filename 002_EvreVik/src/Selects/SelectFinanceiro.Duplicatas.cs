/*
 * Reads rows of nfe_duplicata from PostgreSQL into observable collections of title objects.
 * ListaCadTitulo picks its filter from whichever source id is set, or passes the request to
 * wTitulos when SharedVariables.apps.VersaoWeb is on. BuscaDuplicataNFe reads the 'REC' titles of
 * one note chosen by TipoNota. BuscaTitulo finds 'REC' titles by id, or by number plus value,
 * joined with the client's razaosocial. Each method opens its own connection from the given
 * string, fills a class-level collection and returns that same instance, so later calls replace
 * what earlier callers received. On a database error, the text goes to Aux.MessagemErrosPostgres,
 * and when that returns false it is emailed and shown in a message box instead of being thrown.
 */
using EvreVik.classWebServiceRestFull;
using EvreVik.Email;
using EvreVik.ViewModel;
using Npgsql;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;

namespace EvreVik.Selects
{
    public partial class SelectFinanceiro
    {
        /// <summary>
        /// Returns the titles of one source document for a client and title type. Only the first
        /// positive id among id_nfs, id_nfentrada, id_avulso and num_serie picks the query, and
        /// id_nfe is the fallback. For example, id_nfs=5 with id_nfentrada=3 filters on id_nfs
        /// only. StrCnn is not used on the web path.
        /// </summary>
        public async Task<ObservableCollection<classCadastroTitulo>> ListaCadTitulo(String StrCnn, int id_nfe, int id_nfs, int id_nfentrada, int id_avulso, int num_serie, int id_clifor, string TipoTitulo)
        {
            // In web mode the database is not touched at all; the result comes from wTitulos, with
            // the NFe id, series and client passed as text.
            if (SharedVariables.apps.VersaoWeb)
            {
                ListCadTitulo = new ObservableCollection<classCadastroTitulo>();
                ListCadTitulo = await wTitulos.ListaCadTitulo(id_nfe.ToString(), id_nfs, id_nfentrada, id_avulso, num_serie.ToString(), id_clifor.ToString(), TipoTitulo);
                return ListCadTitulo;
            }

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    String SQL = "", Cliente = "";
                    int indpag = -1;
                    // The client filter is built as a SQL fragment. id_clifor 0 becomes "id_clifor
                    // is null", and 42 becomes "id_clifor ='42'", so 0 selects titles without a
                    // client rather than titles of any client.
                    if (id_clifor == 0)
                        Cliente = "is null";
                    else
                        Cliente = "='" + id_clifor.ToString() + "'";

                    // The branch order sets the priority. A service note wins over an entry note,
                    // which wins over a standalone title, which wins over an NFe filtered by
                    // series.
                    if (id_nfs > 0) // Nota de Serviço
                    {
                        SQL = "select * from nfe_duplicata where id_nfs = '" + id_nfs.ToString() + "' and id_clifor " + Cliente + " and tipo_titulo = @tipo_titulo order by id";
                    }
                    else if (id_nfentrada > 0) // Nota de Entrada
                    {
                        SQL = "select * from nfe_duplicata where id_nfentrada = '" + id_nfentrada.ToString() + "' and id_clifor " + Cliente + " and tipo_titulo = @tipo_titulo order by id";
                    }
                    else if (id_avulso > 0) // Titulo Avulso
                    {
                        SQL = "select * from nfe_duplicata where id_avulso = '" + id_avulso.ToString() + "' and id_clifor " + Cliente + " and tipo_titulo = @tipo_titulo order by id";
                    }
                    else if (num_serie > 0) // Numero de Serie NFe
                    {
                        // Only this branch also matches num_serie_nf. The last branch matches
                        // id_nf alone, so NFe titles of every series with that number come back.
                        SQL = "select * from nfe_duplicata where id_nf = '" + id_nfe.ToString() + "' and num_serie_nf ='" + num_serie.ToString() + "' and id_clifor " + Cliente + " and tipo_titulo = @tipo_titulo order by id";
                    }
                    else
                    {
                        SQL = "select * from nfe_duplicata where id_nf = '" + id_nfe.ToString() + "' and id_clifor " + Cliente + " and tipo_titulo = @tipo_titulo order by id";
                    }

                    // The member is replaced only after the connection opens. If Open fails, the
                    // method returns whatever the member held from an earlier call.
                    ListCadTitulo = new ObservableCollection<classCadastroTitulo>();
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        // TipoTitulo is the only bound parameter. A null becomes an empty string,
                        // so the parameter always has a value.
                        Cmd1.Parameters.AddWithValue("@tipo_titulo", TipoTitulo ?? "");
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // num_nfe is read as a signed integer and then cast to uint.
                                    uint num_nfe = 0; 
                                    // Defaults stand in for null columns: -5 for num_serie_nf, 0
                                    // for the ids, empty strings for text, and DateTime.MinValue
                                    // for dvenc.
                                    int id_conta_contabil = 0, num_serie_nf = -5, Id_Clifor = 0, id_nf = 0, id_carteira = 0, metodpag = 0, id_prazo = 0;
                                    String obs = "", cod_banco = "", metodpag_nfe = "", xpag="";
                                    DateTime dvenc = DateTime.MinValue;

                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_clifor"))) Id_Clifor = ds1.GetInt32(ds1.GetOrdinal("id_clifor"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_conta_contabil"))) id_conta_contabil = ds1.GetInt32(ds1.GetOrdinal("id_conta_contabil"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_nf"))) id_nf = ds1.GetInt32(ds1.GetOrdinal("id_nf"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("num_nfe"))) num_nfe = (uint)ds1.GetInt32(ds1.GetOrdinal("num_nfe"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("num_serie_nf"))) num_serie_nf = ds1.GetInt32(ds1.GetOrdinal("num_serie_nf"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("dvenc"))) dvenc= ds1.GetDateTime(ds1.GetOrdinal("dvenc"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("obs"))) obs = ds1.GetString(ds1.GetOrdinal("obs"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("cod_banco"))) cod_banco = ds1.GetString(ds1.GetOrdinal("cod_banco"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_carteira"))) id_carteira = ds1.GetInt16(ds1.GetOrdinal("id_carteira"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("metodpag"))) metodpag = ds1.GetInt16(ds1.GetOrdinal("metodpag"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_prazo"))) id_prazo = ds1.GetInt16(ds1.GetOrdinal("id_prazo"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("metodpag_nfe"))) metodpag_nfe = ds1.GetString(ds1.GetOrdinal("metodpag_nfe"));
                                    // indpag is declared outside the loop, so a null indpag keeps
                                    // the value from the previous row, or -1 on the first row.
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("indpag"))) indpag = ds1.GetInt16(ds1.GetOrdinal("indpag"));
                                    // These assignments overwrite the method parameters. When a
                                    // column is null, the variable keeps the caller's value or the
                                    // value from an earlier row.
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_nfs"))) id_nfs = ds1.GetInt16(ds1.GetOrdinal("id_nfs"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_nfentrada"))) id_nfentrada = ds1.GetInt16(ds1.GetOrdinal("id_nfentrada"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_avulso"))) id_avulso = ds1.GetInt16(ds1.GetOrdinal("id_avulso"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("xpag"))) xpag = ds1.GetString(ds1.GetOrdinal("xpag"));

                                    // The columns read here without a null check are id, ndup,
                                    // data_lancamento, vdup, tipo_titulo, cancelado, pago and
                                    // desconto. A null in any of them throws inside the loop, ends
                                    // the read in the catch, and leaves only the rows added so
                                    // far.
                                    ListCadTitulo.Add(new classCadastroTitulo(ds1.GetInt32(ds1.GetOrdinal("id")), Id_Clifor, id_nf, num_nfe, num_serie_nf, ds1.GetString(ds1.GetOrdinal("ndup")), ds1.GetDateTime(ds1.GetOrdinal("data_lancamento")), dvenc, ds1.GetDecimal(ds1.GetOrdinal("vdup")), ds1.GetString(ds1.GetOrdinal("tipo_titulo")),
                                        id_conta_contabil, obs, ds1.GetBoolean(ds1.GetOrdinal("cancelado")), metodpag, cod_banco, id_carteira, id_prazo, metodpag_nfe, indpag, ds1.GetBoolean(ds1.GetOrdinal("pago")), id_nfs, id_nfentrada, id_avulso,
                                        ds1.GetDecimal(ds1.GetOrdinal("desconto")),xpag));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The email and the message box happen only when Aux.MessagemErrosPostgres
                    // returns false. Either way the exception is swallowed.
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectFinanceiro ListaCadTitulo()", ex.ToString());
                        MessageBox.Show("ListaCadTitulo()\r\n\r\n" + ex.ToString(), "SSL - Erro", MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                }
            }
            // The caller gets the member itself, which after a failure can be partly filled.
            return ListCadTitulo;
        }

        /// <summary>
        /// Reads the titles with tipo_titulo 'REC' of one note, where id_nfe is matched against
        /// id_nf for "NFE" or against id_nfs for "NFSE". The client id is always compared as a
        /// value, with no null case. There is no web branch here.
        /// </summary>
        public async Task<ObservableCollection<ClassDuplicataNFe>> BuscaDuplicataNFe(String StrCnn, int id_nfe, int id_clifor, string TipoNota)
        {
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                String SQL = "";
                try
                {
                    Conex1.Open();
                    // Only the exact strings "NFE" and "NFSE" set a query. Any other TipoNota
                    // leaves SQL empty.
                    if (TipoNota.Equals("NFE"))
                        SQL = "select * from nfe_duplicata where id_nf = '" + id_nfe.ToString() + "' and id_clifor ='" + id_clifor.ToString() + "' and tipo_titulo ='REC' order by id";
                    else if (TipoNota.Equals("NFSE"))
                        SQL = "select * from nfe_duplicata where id_nfs = '" + id_nfe.ToString() + "' and id_clifor ='" + id_clifor.ToString() + "' and tipo_titulo ='REC' order by id";

                    // As in ListaCadTitulo, the member is replaced only after Open succeeds.
                    ListDuplicataNFe = new ObservableCollection<ClassDuplicataNFe>();
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // Every variable here is re-declared per row, so null columns
                                    // fall back to these defaults and never to an earlier row's
                                    // value.
                                    int id_conta_contabil = 0, indpag = -1, num_serie_nf = -5, num_nfe = 0, Id_Clifor = 0, id_nf = 0, id_carteira = 0, metodpag = 0, id_prazo = 0;
                                    String obs = "", cod_banco = "", metodpag_nfe = "";
                                    DateTime dvenc = DateTime.MinValue;

                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_clifor"))) Id_Clifor = ds1.GetInt32(ds1.GetOrdinal("id_clifor"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_conta_contabil"))) id_conta_contabil = ds1.GetInt32(ds1.GetOrdinal("id_conta_contabil"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_nf"))) id_nf = ds1.GetInt32(ds1.GetOrdinal("id_nf"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("num_nfe"))) num_nfe = ds1.GetInt32(ds1.GetOrdinal("num_nfe"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("num_serie_nf"))) num_serie_nf = ds1.GetInt32(ds1.GetOrdinal("num_serie_nf"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("dvenc"))) dvenc = ds1.GetDateTime(ds1.GetOrdinal("dvenc"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("obs"))) obs = ds1.GetString(ds1.GetOrdinal("obs"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("cod_banco"))) cod_banco = ds1.GetString(ds1.GetOrdinal("cod_banco"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_carteira"))) id_carteira = ds1.GetInt16(ds1.GetOrdinal("id_carteira"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("metodpag"))) metodpag = ds1.GetInt16(ds1.GetOrdinal("metodpag"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_prazo"))) id_prazo = ds1.GetInt16(ds1.GetOrdinal("id_prazo"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("metodpag_nfe"))) metodpag_nfe = ds1.GetString(ds1.GetOrdinal("metodpag_nfe"));

                                    // nfe_pode_gerar_boleto is read without a null check and goes
                                    // into the object together with the payment fields. The
                                    // id_nfs, id_nfentrada and id_avulso columns are not read in
                                    // this method.
                                    ListDuplicataNFe.Add(new ClassDuplicataNFe(ds1.GetInt32(ds1.GetOrdinal("id")), Id_Clifor, id_nf, num_nfe, num_serie_nf, ds1.GetString(ds1.GetOrdinal("ndup")), ds1.GetDateTime(ds1.GetOrdinal("data_lancamento")), dvenc, ds1.GetDecimal(ds1.GetOrdinal("vdup")),
                                        metodpag, cod_banco, id_carteira, id_prazo, metodpag_nfe, ds1.GetBoolean(ds1.GetOrdinal("nfe_pode_gerar_boleto")), obs));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectFinanceiro BuscaDuplicataNFe()", ex.ToString());
                        MessageBox.Show("BuscaDuplicataNFe()\r\n\r\n" + ex.ToString(), "SSL - Erro", MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                }
            }
            return ListDuplicataNFe;
        }

        /// <summary>
        /// Looks up one 'REC' title. With ValorTitulo &gt; 0 it matches ndup = num_titulo and vdup
        /// = ValorTitulo; otherwise it matches the integer in id. When nothing is found, the user
        /// is warned and an empty list is returned.
        /// </summary>
        public async Task<ObservableCollection<classTitulosReceber>> BuscaTitulo(String StrCnn, string num_titulo, string id, decimal ValorTitulo=0)
        {
            // The member is replaced before any check, so every early return hands back a fresh
            // empty list.
            ListAuxTitulo = new ObservableCollection<classTitulosReceber>();
            // Without a value to search by, id must be an integer. For example, id "abc" with
            // ValorTitulo 0 shows the warning and returns before any connection is opened.
            if (!Aux.IsInteiro(id) && ValorTitulo == 0)
            {
                id = "";
                MessageBox.Show("O Boleto Nº " + num_titulo + " Não foi criado no PrinoMex. Sendo assim não é possível usar essas informações para atualizar o título no PrinoMex!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Warning);
                return ListAuxTitulo;
            }
            // In the id search, the text is passed through Aux.StringToInt and back to a string
            // before it is bound.
            if (ValorTitulo == 0) id = Aux.StringToInt(id).ToString();

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                String SQL = "", Cliente="";
                try
                {
                    Conex1.Open();
                    int indpag = -1;

                    // The comma join with the clifor condition keeps only titles whose id_clifor
                    // exists in clifor. A title without a matching client is reported as not
                    // found.
                    if (ValorTitulo > 0)
                        SQL = "select d.*, c.razaosocial from nfe_duplicata d, clifor c where d.id_clifor = c.id_clifor and tipo_titulo = 'REC' and (ndup = @ndup and vdup = CAST(@vdup AS numeric));";
                    else
                        SQL = "select d.*, c.razaosocial from nfe_duplicata d, clifor c where d.id_clifor = c.id_clifor and tipo_titulo = 'REC' and id = CAST(@id AS integer);";

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        if (ValorTitulo > 0)
                        {
                            Cmd1.Parameters.AddWithValue("@ndup", num_titulo ?? "");
                            // The value is bound as text from Aux.ConverterDecimalString, and the
                            // SQL casts it to numeric before comparing it with vdup.
                            Cmd1.Parameters.AddWithValue("@vdup", Aux.ConverterDecimalString(ValorTitulo));
                        }
                        else
                            Cmd1.Parameters.AddWithValue("@id", id ?? "");
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    int id_conta_contabil = 0, num_serie_nf = -5, num_nfe = 0, id_nf = 0, id_carteira = 0, metodpag = 0, id_nfs = 0, id_nfentrada = 0, id_avulso = 0;
                                    // DataBaixa is kept as text. A null data_baixa gives an empty
                                    // string; otherwise ToShortDateString formats the date with
                                    // the current culture.
                                    String obs = "", cod_banco = "", metodpag_nfe = "", DataBaixa="", xpag="", boleto_aceito="";
                                    DateTime dvenc = DateTime.MinValue;
                                    bool EmAtrazo = false, gerou_boleto=false;
                                    decimal vpago = 0;

                                    if (!ds1.IsDBNull(ds1.GetOrdinal("data_baixa"))) DataBaixa = ds1.GetDateTime(ds1.GetOrdinal("data_baixa")).ToShortDateString();
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("metodpag"))) metodpag = ds1.GetInt16(ds1.GetOrdinal("metodpag"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_conta_contabil"))) id_conta_contabil = ds1.GetInt32(ds1.GetOrdinal("id_conta_contabil"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_nf"))) id_nf = ds1.GetInt32(ds1.GetOrdinal("id_nf"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("num_nfe"))) num_nfe = ds1.GetInt32(ds1.GetOrdinal("num_nfe"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("num_serie_nf"))) num_serie_nf = ds1.GetInt32(ds1.GetOrdinal("num_serie_nf"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("obs"))) obs = ds1.GetString(ds1.GetOrdinal("obs"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("cod_banco"))) cod_banco = ds1.GetString(ds1.GetOrdinal("cod_banco"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_carteira"))) id_carteira = ds1.GetInt16(ds1.GetOrdinal("id_carteira"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("indpag"))) indpag = ds1.GetInt16(ds1.GetOrdinal("indpag"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_nfentrada"))) id_nfentrada = ds1.GetInt16(ds1.GetOrdinal("id_nfentrada"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_nfs"))) id_nfs = ds1.GetInt16(ds1.GetOrdinal("id_nfs"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_avulso"))) id_avulso = ds1.GetInt16(ds1.GetOrdinal("id_avulso"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("metodpag_nfe"))) metodpag_nfe = ds1.GetString(ds1.GetOrdinal("metodpag_nfe"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("xpag"))) xpag = ds1.GetString(ds1.GetOrdinal("xpag"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("gerou_boleto"))) gerou_boleto = ds1.GetBoolean(ds1.GetOrdinal("gerou_boleto"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("boleto_aceito"))) boleto_aceito = ds1.GetString(ds1.GetOrdinal("boleto_aceito"));
                                    // A title that generated a boleto but has no boleto_aceito is
                                    // marked "AG". For example, gerou_boleto true with a null
                                    // boleto_aceito gives "AG", and gerou_boleto false leaves it
                                    // empty.
                                    if (gerou_boleto && String.IsNullOrEmpty(boleto_aceito)) boleto_aceito = "AG";
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("gerou_boleto"))) gerou_boleto = ds1.GetBoolean(ds1.GetOrdinal("gerou_boleto"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("vpago"))) vpago = ds1.GetDecimal(ds1.GetOrdinal("vpago"));

                                    // EmAtrazo is passed as false for every row, and the two
                                    // leading strings are empty. razaosocial, dvenc, juros and
                                    // protestado are read without null checks, so a null there
                                    // ends the read in the catch.
                                    ListAuxTitulo.Add(new classTitulosReceber("", "", ds1.GetInt32(ds1.GetOrdinal("id")), ds1.GetInt32(ds1.GetOrdinal("id_clifor")), id_nf, id_nfentrada, id_nfs, id_avulso, num_nfe, num_serie_nf, ds1.GetString(ds1.GetOrdinal("razaosocial")), ds1.GetString(ds1.GetOrdinal("ndup")),
                                        ds1.GetDateTime(ds1.GetOrdinal("data_lancamento")), ds1.GetDateTime(ds1.GetOrdinal("dvenc")), ds1.GetDecimal(ds1.GetOrdinal("vdup")), DataBaixa, 0, ds1.GetBoolean(ds1.GetOrdinal("pago")), ds1.GetString(ds1.GetOrdinal("tipo_titulo")), ds1.GetDecimal(ds1.GetOrdinal("juros")), ds1.GetDecimal(ds1.GetOrdinal("desconto")),
                                        vpago, ds1.GetBoolean(ds1.GetOrdinal("cancelado")), false, metodpag, ds1.GetBoolean(ds1.GetOrdinal("protestado")), id_conta_contabil, obs, cod_banco, id_carteira, indpag, EmAtrazo, true, true, true, true, true, metodpag_nfe, xpag, gerou_boleto, boleto_aceito));
                                }
                            }
                            else
                            {
                                // No matching row shows the same warning as a non-integer id. The
                                // return inside the using blocks still disposes the reader,
                                // command and connection.
                                MessageBox.Show("O Boleto Nº " + num_titulo + " Não foi criado no PrinoMex. Sendo assim não é possível usar essas informações para atualizar o título no PrinoMex!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Warning);
                                return ListAuxTitulo;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectFinanceiro BuscaTitulo()", ex.ToString());
                        MessageBox.Show("BuscaTitulo()\r\n\r\n" + ex.ToString(), "SSL - Erro", MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                }
            }
            // After an exception the list may already hold the rows added before the failure.
            return ListAuxTitulo;
        }
    }
}
