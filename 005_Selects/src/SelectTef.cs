/*
 * Reads TEF settings from pdv_tef and TEF return logs from pdv_tef_logs into observable
 * collections. Each method builds its list from scratch, stores it in a public property and
 * returns it. Database errors that Aux.MessagemErrosPostgres does not accept are emailed and shown
 * in a message box, after which the method returns the rows read so far. Neither method awaits
 * anything, so each runs synchronously on the caller's thread, and the using blocks dispose its
 * connection and reader.
 */
using Npgsql;
using System;
using System.Data;
using System.Collections.ObjectModel;
using ViewModel;
using ViewModel.Email;
using System.Windows;

namespace Selects
{   
    public class SelectTef
    {
        EnviaEmailSSL email = new EnviaEmailSSL();
        classAuxiliarTelas Aux = new classAuxiliarTelas();

        public ObservableCollection<ClassDadosTef>
                      ListDadosTef
        { get; set; }

        public ObservableCollection<ClassRetTef>
               ListRetsTef
        { get; set; }

        public async System.Threading.Tasks.Task<ObservableCollection<ClassDadosTef>> BuscaDadosTef(string StrCnn)
        {
            // The list is created before the try, so the caller gets an empty, non-null list when
            // the query fails or the table has no rows.
            ListDadosTef = new ObservableCollection<ClassDadosTef>();

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    string SQL = "SELECT * from pdv_tef";

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // Columns are looked up by name, so their order in pdv_tef
                                    // does not matter. A NULL in any of these five columns makes
                                    // its typed getter throw, which ends the loop in the catch
                                    // while keeping the rows already added.
                                    ListDadosTef.Add(new ClassDadosTef(ds1.GetInt32(ds1.GetOrdinal("id")),
                                                                       ds1.GetBoolean(ds1.GetOrdinal("status")),
                                                                       ds1.GetBoolean(ds1.GetOrdinal("pode_parcelar")),
                                                                       ds1.GetInt32(ds1.GetOrdinal("max_parcelas")),
                                                                       ds1.GetString(ds1.GetOrdinal("quem_paga_taxa"))));
                                }
                            }
                            ds1.Close();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The error is emailed and displayed to the user only when
                    // Aux.MessagemErrosPostgres returns false.
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectDadosTef BuscaDadosTef()", ex.ToString());
                        MessageBox.Show("SelectDadosTef BuscaDadosTef()" + "\r\n" +   "\r\n" +  ex.ToString(), "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
            }
            return ListDadosTef;
        }

        public async System.Threading.Tasks.Task<ObservableCollection<ClassRetTef>> BuscaRetornosTef(string StrCnn, int id_nfe, int id_duplicata, string TipoOperacao)
        {
            ListRetsTef = new ObservableCollection<ClassRetTef>();

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    string SQL = "";
                    // An id_duplicata of 0 means no duplicate filter. For id_nfe 15, the query
                    // matches every uncancelled log of that id_nfe with the given operation type,
                    // while id_duplicata 3 narrows it to that single duplicate.
                    if (id_duplicata == 0)
                        SQL = "SELECT * from pdv_tef_logs where cancelado = false and id_nfe ='" + id_nfe.ToString() + "' and tipo_operacao = @tipo_operacao;";
                    else
                        SQL = "SELECT * from pdv_tef_logs where cancelado = false and id_nfe ='" + id_nfe.ToString() + "' and id_duplicata ='" + id_duplicata.ToString() + "' and tipo_operacao = @tipo_operacao;";

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        // A null TipoOperacao is sent as an empty string. It then matches only
                        // rows whose tipo_operacao is empty, never rows where it is NULL.
                        Cmd1.Parameters.AddWithValue("@tipo_operacao", TipoOperacao ?? "");
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // valor and hora are read as strings and data as a date.
                                    // cancelado is always false here because of the WHERE clause.
                                    ListRetsTef.Add(new ClassRetTef(ds1.GetInt32(ds1.GetOrdinal("id")),
                                                                    ds1.GetInt32(ds1.GetOrdinal("id_nfe")),
                                                                    ds1.GetInt32(ds1.GetOrdinal("id_duplicata")),
                                                                    ds1.GetString(ds1.GetOrdinal("descricao")),
                                                                    ds1.GetString(ds1.GetOrdinal("valor")),
                                                                    ds1.GetDateTime(ds1.GetOrdinal("data")),
                                                                    ds1.GetString(ds1.GetOrdinal("hora")),
                                                                    ds1.GetBoolean(ds1.GetOrdinal("cancelado"))));
                                }
                            }
                            ds1.Close();
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectDadosTef BuscaRetornosTef()", ex.ToString());
                        MessageBox.Show("SelectDadosTef BuscaRetornosTef()" + "\r\n" + "\r\n" + ex.ToString(), "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
            }
            // Because ListRetsTef is reset at the start of each call, a failed query returns an
            // empty list rather than null or the previous call's results.
            return ListRetsTef;
        }
    }
}
