/*
 * Builds cash-register session lists from the pdv_abertura_fechamento table for display.
 * ListaAberturaFechamentoCaixa calls BuscaInfos twice, once for opening rows (tipo 'A') and once
 * for closing rows (tipo 'F'). It pairs them by id_controle and copies each merged result into
 * ListAberturaFechamentoCaixa through MontaLista. ListaSangria separately loads the other rows of
 * one session, those whose tipo is neither 'A' nor 'F'. Database errors are caught inside each
 * query method, so callers get a possibly empty or partial collection instead of an exception.
 */
using EvreVik.Email;
using EvreVik.ViewModel;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using ViewModel;

namespace EvreVik.Selects
{
    public class SelectAberturaFechamentoCaixa
    {

        private App app = Application.Current as App;
        /// <summary>
        /// Both helpers are used only inside the catch blocks: Aux decides from its return value
        /// whether an error is reported further, and e_email sends the ones it does not take.
        /// </summary>
        private EnviaEmailSSL e_email = new EnviaEmailSSL();
        private classAuxiliarTelas Aux = new classAuxiliarTelas();

        /// <summary>
        /// ListAberturaFechamentoCaixa is replaced at the start of each
        /// ListaAberturaFechamentoCaixa call, and ListSangria on each ListaSangria call that gets
        /// its connection open, so a caller holding an older instance keeps the old rows.
        /// </summary>
        public ObservableCollection<ClassAberturaFechamentoCaixa> ListAberturaFechamentoCaixa { get; set; }
        public ObservableCollection<ClassAberturaFechamentoCaixa> ListSangria { get; set; }

        /// <summary>
        /// These hold the raw opening and closing rows for the current call; their items are
        /// changed in place while merging, which is why the output is built from copies.
        /// </summary>
        private ObservableCollection<ClassAberturaFechamentoCaixa> List_A { get; set; }
        private ObservableCollection<ClassAberturaFechamentoCaixa> List_F { get; set; }


        /// <summary>
        /// The method has no await, so both queries and the merge have finished before the task is
        /// returned.
        /// </summary>
        public async Task<ObservableCollection<ClassAberturaFechamentoCaixa>> ListaAberturaFechamentoCaixa(string DataINI, string DataFIM)
        {
            List_A = new ObservableCollection<ClassAberturaFechamentoCaixa>();
            List_F = new ObservableCollection<ClassAberturaFechamentoCaixa>();
            ListAberturaFechamentoCaixa = new ObservableCollection<ClassAberturaFechamentoCaixa>();

            // The two queries run one after the other, each on its own connection, with the same
            // inclusive date range.
            List_A = BuscaInfos("A",DataINI,DataFIM);
            List_F = BuscaInfos("F", DataINI, DataFIM);

            // Achei records whether the current opening found at least one closing row; it is
            // reset after each opening so the next one starts false.
            bool Achei = false;

            foreach (ClassAberturaFechamentoCaixa a in List_A)
            {
                // A closing row is matched only through an opening in the same range, so a session
                // opened before DataINI but closed inside it does not appear at all.
                foreach (ClassAberturaFechamentoCaixa f in List_F.Where(x => x.id_controle == a.id_controle))
                {
                    // BuscaInfos filled both date fields of every row from data_lancamento, so the
                    // closing row still needs the opening's time. For example, an opening at 08:00
                    // and a closing at 18:00 with the same id_controle give one row running from
                    // 08:00 to 18:00.
                    f.data_abertura = a.data_abertura;
                    Achei = MontaLista(f);
                }

                // With no closing row the session is still open, so the opening row is listed with
                // its closing date blanked instead of repeating its own launch time.
                if (Achei == false) { a.data_fechamento = ""; MontaLista(a); }
                if (Achei == true) Achei = false;
            }


            return ListAberturaFechamentoCaixa;
        }

        /// <summary>
        /// Appends a field-by-field copy of c to ListAberturaFechamentoCaixa and returns true in
        /// every case, which is how the caller sets Achei.
        /// </summary>
        private bool MontaLista(ClassAberturaFechamentoCaixa c)
        {
            ListAberturaFechamentoCaixa.Add(new ClassAberturaFechamentoCaixa(
                                                c.id,
                                                c.num_caixa,
                                                c.nome_caixa,
                                                c.vlr_abertura_caixa,
                                                c.vlr_venda,
                                                c.vlr_informado,
                                                c.dif_valor,
                                                c.tipo,
                                                c.data_abertura,
                                                c.data_fechamento,
                                                c.id_user,
                                                c.id_caixa,
                                                c.id_controle,
                                                c.nome_user));

            return true;
        }

        /// <summary>
        /// Each row's data_abertura and data_fechamento are both set to its data_lancamento, and
        /// the caller decides which one is meaningful. On error the rows read before the failure
        /// are still returned.
        /// </summary>
        private ObservableCollection<ClassAberturaFechamentoCaixa> BuscaInfos(string Tipo,string DataINI,string DataFIM)
        {
            ObservableCollection<ClassAberturaFechamentoCaixa> lst = new ObservableCollection<ClassAberturaFechamentoCaixa>();

            using (var Conex1 = new Npgsql.NpgsqlConnection(SharedVariables.apps.StrConn))
            {
                try
                {
                    Conex1.Open();
                    // The dates arrive as text and the server casts them to date under its
                    // datestyle, so the day and month order in DataINI and DataFIM must match that
                    // setting. BETWEEN on dates includes both end days.
                    string SQL = "select c.num_caixa, c.descricao, a.*, u.nome from pdv_abertura_fechamento a, usuarios u, pdv_nome_caixas c " +
                                 "where a.id_user = u.id and c.id = a.id_caixa and CAST(a.data_lancamento as date) BETWEEN CAST(@DataINI as date) and CAST(@DataFIM as date) and a.tipo = @Tipo ORDER by a.id, a.id_controle";

                    using (var Cmd1 = new Npgsql.NpgsqlCommand(SQL, Conex1))
                    {
                        // A null argument is sent as an empty string rather than as a database
                        // NULL.
                        Cmd1.Parameters.AddWithValue("DataINI", (object)DataINI ?? "");
                        Cmd1.Parameters.AddWithValue("DataFIM", (object)DataFIM ?? "");
                        Cmd1.Parameters.AddWithValue("Tipo", (object)Tipo ?? "");

                        using (Npgsql.NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    lst.Add(new ClassAberturaFechamentoCaixa(
                                            ds1.GetInt32(ds1.GetOrdinal("id")),
                                            ds1.GetInt32(ds1.GetOrdinal("num_caixa")),
                                            ds1.GetString(ds1.GetOrdinal("descricao")),
                                            ds1.GetDecimal(ds1.GetOrdinal("vlr_abertura_caixa")),
                                            ds1.GetDecimal(ds1.GetOrdinal("vlr_venda")),
                                            ds1.GetDecimal(ds1.GetOrdinal("vlr_informado")),
                                            ds1.GetDecimal(ds1.GetOrdinal("dif_valor")),
                                            ds1.GetString(ds1.GetOrdinal("tipo")),
                                            ds1.GetDateTime(ds1.GetOrdinal("data_lancamento")).ToString(),
                                            ds1.GetDateTime(ds1.GetOrdinal("data_lancamento")).ToString(),
                                            ds1.GetInt32(ds1.GetOrdinal("id_user")),
                                            ds1.GetInt32(ds1.GetOrdinal("id_caixa")),
                                            ds1.GetInt32(ds1.GetOrdinal("id_controle")),
                                            ds1.GetString(ds1.GetOrdinal("nome"))
                                            ));
                                }
                            }//if (ds1.HasRows)
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The date-style branch runs only for errors that Aux.MessagemErrosPostgres
                    // returns false for.
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        // A date parse failure is answered by checking the server's datestyle
                        // instead of reporting the error.
                        if (ex.ToString().Contains("date/time field value out of range"))
                        {
                            Controles update = new Controles();
                            string Format = update.VerificaFormatoDaData();
                            if (!Format.Equals("ISO, DMY"))
                            {
                                ClassUpdate UPPg = new ClassUpdate();
                                // This changes the database default, and the message tells the
                                // user to restart, so the failed query itself is not retried and
                                // the caller gets an empty list.
                                UPPg.ExcSql(SharedVariables.apps.StrConn, "ALTER DATABASE \"" + SharedVariables.apps.DataBaseName + "\" SET datestyle TO 'ISO, DMY';");
                                MessageBox.Show("Seu computador precisa ser reiniciado para que possamos terminar as configurações do sistema! Por favor não utilize o sistema antes de reiniciar seu computador!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                            }
                        }
                        else
                        {
                            e_email.EnviaErro("SelectAberturaFechamentoCaixa - ListaAberturaFechamentoCaixa", ex.ToString());
                            MessageBox.Show(ex.ToString());
                        }
                    }
                }
            }
            // The reader loop only appends rows, so a failure midway leaves lst holding the rows
            // read up to that point.
            return lst;
        }

        /// <summary>
        /// Runs on the connection string passed in rather than on the shared one, and has no await,
        /// so the query finishes before the task is returned.
        /// </summary>
        public async Task<ObservableCollection<ClassAberturaFechamentoCaixa>> ListaSangria(string StrCnn, int id_controle)
        {
            using (var Conex1 = new Npgsql.NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    // The id_controle value is written into the SQL text as a quoted number. The
                    // tipo filter keeps every row of the session except its opening and closing.
                    string SQL = "select c.num_caixa, c.descricao, a.*, u.nome from pdv_abertura_fechamento a, usuarios u, pdv_nome_caixas c " +
                                 "where a.id_user = u.id and c.id = a.id_caixa and a.id_controle='" + id_controle + "' and a.tipo != 'F' and a.tipo != 'A' ORDER by a.id, a.id_controle";

                    // The collection is replaced only after Open succeeds. If the connection
                    // fails, the method returns whatever ListSangria held before, which is null on
                    // a first call.
                    ListSangria = new ObservableCollection<ClassAberturaFechamentoCaixa>();

                    using (var Cmd1 = new Npgsql.NpgsqlCommand(SQL, Conex1))
                    {
                        using (Npgsql.NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    ListSangria.Add(new ClassAberturaFechamentoCaixa(
                                            ds1.GetInt32(ds1.GetOrdinal("id")),
                                            ds1.GetInt32(ds1.GetOrdinal("num_caixa")),
                                            ds1.GetString(ds1.GetOrdinal("descricao")),
                                            ds1.GetDecimal(ds1.GetOrdinal("vlr_abertura_caixa")),
                                            ds1.GetDecimal(ds1.GetOrdinal("vlr_venda")),
                                            ds1.GetDecimal(ds1.GetOrdinal("vlr_informado")),
                                            ds1.GetDecimal(ds1.GetOrdinal("dif_valor")),
                                            ds1.GetString(ds1.GetOrdinal("tipo")),
                                            ds1.GetDateTime(ds1.GetOrdinal("data_lancamento")).ToString(),
                                            ds1.GetDateTime(ds1.GetOrdinal("data_lancamento")).ToString(),
                                            ds1.GetInt32(ds1.GetOrdinal("id_user")),
                                            ds1.GetInt32(ds1.GetOrdinal("id_caixa")),
                                            ds1.GetInt32(ds1.GetOrdinal("id_controle")),
                                            ds1.GetString(ds1.GetOrdinal("nome"))
                                            ));
                                }
                            }//if (ds1.HasRows)
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        e_email.EnviaErro("SelectAberturaFechamentoCaixa - ListaSangria", ex.ToString());
                        MessageBox.Show(ex.ToString());
                    }
                }
            }
            // The rows read before any error stay in the returned collection.
            return ListSangria;
        }

    }
}
