/*
 * Loads headers of model 65 (NFCe) invoices from PostgreSQL into an observable collection of
 * classPDV_Pendencias. BuscaNFCeCab builds one of two queries. One looks up a single row by id.
 * The other filters by status and date range, then matches customer name or NFCe number. Each row
 * is then mapped with defaults for null columns and a chosen display number. The list is kept in
 * ListNFCeCab and also returned. On any exception the error goes through Aux, and possibly email
 * and a message box, and whatever rows were already read are returned.
 */
using EvreVik.Email;
using EvreVik.ViewModel;
using Npgsql;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using ViewModel;

namespace EvreVik.Selects
{
    public class SelectNotaNFCe
    {
        App app = Application.Current as App;
        Criptografia cp = new Criptografia();
        /// <summary>
        /// Used only in the catch block, to send the failing SQL and exception text.
        /// </summary>
        EnviaEmailSSL email = new EnviaEmailSSL();
        classAuxiliarTelas Aux = new classAuxiliarTelas();

        /// <summary>
        /// Replaced by a new collection on every BuscaNFCeCab call, so earlier references keep the
        /// old rows.
        /// </summary>
        public ObservableCollection<classPDV_Pendencias> ListNFCeCab { get; set; }


        /// <summary>
        /// TipoPesquisa "ID" selects the lookup by id, and any other value selects the filtered
        /// search. The date strings are cast to date by PostgreSQL. Despite returning a Task, the
        /// body has no await, so it runs synchronously on the calling thread.
        /// </summary>
        public async Task<ObservableCollection<classPDV_Pendencias>> BuscaNFCeCab(string StrCnn, string TipoPesquisa, string Parametro, string DT_Inicial,string DT_Final, string Status = "A")
        {
            ListNFCeCab = new ObservableCollection<classPDV_Pendencias>();


            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                string SQL = "";
                try
                {
                    Conex1.Open();
                    string BuscaNumNFe = "";
                    // Keeps the raw search text, null turned into "", because Parametro is
                    // overwritten below with an SQL fragment.
                    string ValorPesquisa = Parametro ?? "";
                    int valor = 0;
                    try
                    {
                        // Text such as " 123 " parses to 123 and adds an OR match on num_nfce.
                        // Non-numeric text throws and is caught, and so does null, where Trim
                        // throws. Either way the name match alone is used.
                        valor = Convert.ToInt32(Parametro.Trim());
                        BuscaNumNFe = " or num_nfce = @num_nfce";
                        

                    }
                    catch (Exception ex)
                    {
                        BuscaNumNFe = "";
                    }

                    if (!TipoPesquisa.Equals("ID"))
                    {
                        // With an empty search, like '%' || '' || '%' matches every non-null name.
                        // The extra IS null term also lets rows without a PDV customer name
                        // through.
                        if (string.IsNullOrEmpty(Parametro))
                            Parametro = "n.dest_razao_social like '%' || @pesquisa || '%' or pdv_nome_cliente like '%' || @pesquisa || '%' or pdv_nome_cliente IS null ";
                        else
                            Parametro = "n.dest_razao_social like '%' || @pesquisa || '%' or pdv_nome_cliente like '%' || @pesquisa || '%' ";


                        // The name and number alternatives sit inside one pair of parentheses, so
                        // status, model, the inclusive date range and the user join apply to all
                        // of them. Results are newest first.
                        SQL = "select n.id, n.status, n.num_nfe, n.num_nfce, n.chave_nfe, n.data_emissao, n.id_destinatario, n.dest_cnpj_cpf, n.dest_razao_social,case WHEN n.pdv_nome_cliente is NULL THEN n.dest_razao_social ELSE n.pdv_nome_cliente end as pdv_nome_cliente, u.nome as operador, pdv_tipo, tot_vnf, n.nprot, n.xjust, n.cuf from nfe_cabecalho n, usuarios u where  n.id_usuario = u.id and n.status = @status and modelo = 65 and data_emissao::date BETWEEN CAST(@dt_inicial AS date) and CAST(@dt_final AS date) and (" + Parametro + BuscaNumNFe + ") order by data_emissao desc, num_nfce desc";
                    }
                    else
                    {
                        // Ignores status and dates. The id arrives as a string parameter, hence
                        // the cast.
                        SQL = "SELECT n.*, u.nome as operador from nfe_cabecalho n, usuarios u where n.id_usuario = u.id and n.id = CAST(@id AS integer) order by n.id desc";
                    }
                    

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        if (!TipoPesquisa.Equals("ID"))
                        {
                            // Only parameters whose placeholders exist in the chosen SQL are
                            // added. @num_nfce is added only when the number clause was appended.
                            Cmd1.Parameters.AddWithValue("@status", Status ?? "");
                            Cmd1.Parameters.AddWithValue("@dt_inicial", DT_Inicial ?? "");
                            Cmd1.Parameters.AddWithValue("@dt_final", DT_Final ?? "");
                            Cmd1.Parameters.AddWithValue("@pesquisa", ValorPesquisa);
                            if (!string.IsNullOrEmpty(BuscaNumNFe))
                                Cmd1.Parameters.AddWithValue("@num_nfce", valor);
                        }
                        else
                        {
                            Cmd1.Parameters.AddWithValue("@id", ValorPesquisa);
                        }

                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            // No matching rows leaves the list empty rather than null.
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // Defaults used when the nullable columns are NULL.
                                    int id_destinatario = 0;
                                    uint num_nfe = 0;
                                    string dest_cnpj_cpf = "", chave_nfe = "", dest_razao_social = "", pdv_nome_cliente ="", nprot="", xjust="";

                                    if (!ds1.IsDBNull(ds1.GetOrdinal("dest_razao_social")))
                                        dest_razao_social = ds1.GetString(ds1.GetOrdinal("dest_razao_social"));

                                    if (!ds1.IsDBNull(ds1.GetOrdinal("pdv_nome_cliente")))
                                        pdv_nome_cliente = ds1.GetString(ds1.GetOrdinal("pdv_nome_cliente"));

                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_destinatario")))
                                        id_destinatario = ds1.GetInt32(ds1.GetOrdinal("id_destinatario"));

                                    if (!ds1.IsDBNull(ds1.GetOrdinal("dest_cnpj_cpf")))
                                        dest_cnpj_cpf = ds1.GetString(ds1.GetOrdinal("dest_cnpj_cpf"));

                                    if (!ds1.IsDBNull(ds1.GetOrdinal("chave_nfe")))
                                        chave_nfe = ds1.GetString(ds1.GetOrdinal("chave_nfe"));

                                    if (!ds1.IsDBNull(ds1.GetOrdinal("nprot")))
                                        nprot = ds1.GetString(ds1.GetOrdinal("nprot"));

                                    if (!ds1.IsDBNull(ds1.GetOrdinal("xjust")))
                                        xjust = ds1.GetString(ds1.GetOrdinal("xjust"));


                                    // When TipoVersao is "L" or the note has no protocol, the row
                                    // id is shown as the number. Otherwise num_nfce is used if
                                    // present.
                                    if (SharedVariables.apps.TipoVersao.Equals("L")|| String.IsNullOrEmpty(nprot))
                                    {
                                        num_nfe = (uint)ds1.GetInt32(ds1.GetOrdinal("id"));
                                    }
                                    else
                                    { 
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("num_nfce")))
                                            num_nfe = (uint)ds1.GetInt32(ds1.GetOrdinal("num_nfce"));
                                    }


                                    // If the chosen number is still 0, for example protocol
                                    // present but num_nfce NULL, the num_nfe column is used
                                    // instead. A row without protocol is reported with status "R"
                                    // whatever is stored. The flag before nprot is true only when
                                    // the stored status is "C".
                                    ListNFCeCab.Add(new classPDV_Pendencias(ds1.GetInt32(ds1.GetOrdinal("id")),
                                                                           nprot.Equals("") ? "R":ds1.GetString(ds1.GetOrdinal("status")),
                                                                               num_nfe == 0 ? (uint)ds1.GetInt32(ds1.GetOrdinal("num_nfe")):num_nfe, 
                                                                               chave_nfe,
                                                                              ds1.GetDateTime(ds1.GetOrdinal("data_emissao")),
                                                                              id_destinatario,
                                                                              dest_cnpj_cpf,
                                                                              dest_razao_social,
                                                                              pdv_nome_cliente,
                                                                              ds1.GetString(ds1.GetOrdinal("operador")),
                                                                              ds1.GetDecimal(ds1.GetOrdinal("tot_vnf")),
                                                                              ds1.GetString(ds1.GetOrdinal("status")).Equals("C")?true:false,
                                                                              nprot,
                                                                              xjust,
                                                                              ds1.GetInt32(ds1.GetOrdinal("cuf"))));
                                
                                }
                            }

                            // The enclosing using would also close the reader; closing here ends
                            // it before the command is disposed.
                            ds1.Close();
                        }
                    }

                }
                catch (Exception ex)
                {

                    // Email and a message box follow only when MessagemErrosPostgres returns
                    // false. The exception is never rethrown.
                    if (Aux.MessagemErrosPostgres(ex.ToString()) == false)
                    {
                        email.EnviaErro("SelectNotaNFCe - BuscaNFCeCab()", "\r\n\r\n" + SQL + " - " + ex.ToString());

                        MessageBox.Show(ex.ToString());
                    }


                }


            }

            // After a failure this may hold only the rows read before the error.
            return ListNFCeCab;

        }


    }
}
