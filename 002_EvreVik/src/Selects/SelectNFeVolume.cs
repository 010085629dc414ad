/*
 * Loads the nfe_volume rows for one id_nfe into ClassNFeVolume objects, highest id first, and
 * reports the largest id in that table. Both methods open their own PostgreSQL connection from the
 * given string and map columns by name. Errors are first checked with Aux.MessagemErrosPostgres
 * and otherwise emailed. The list method shows them in a message box, while the max-id method
 * writes them to the console.
 */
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
    public class SelectNFeVolume
    {
        private App app = (App)Application.Current;
        private global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();
        /// <summary>
        /// Reset at the start of each BuscaVolumes call, before connecting, so it never carries
        /// rows from a previous id_nfe.
        /// </summary>
        public ObservableCollection<ClassNFeVolume> ListNFeVolumes{ get; set; }
        private Email.EnviaEmailSSL e_email = new EnviaEmailSSL();

        public async Task<ObservableCollection<ClassNFeVolume>> BuscaVolumes(string StrConn, int id_nfe)
        {
            ListNFeVolumes = new ObservableCollection<ClassNFeVolume>();

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
            {
                try
                {
                    Conex1.Open();
                    string SQL;
                    // Sorted by descending id; for example, ids 4, 9 and 7 come back as 9, 7, 4.
                    SQL = "select v.* from nfe_volume v where v.id_nfe=@id_nfe order by v.id desc";
                    
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        Cmd1.Parameters.AddWithValue("id_nfe", id_nfe);

                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(System.Data.CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // marca and num_vol are the only guarded columns, and a NULL
                                    // in either becomes an empty string. qvol, especie, sigla and
                                    // both weights are read unguarded, so a NULL there throws and
                                    // ends the loop with only the rows read so far.
                                    string marca = "";
                                    string num_vol = "";
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("marca"))) marca = ds1.GetString(ds1.GetOrdinal("marca"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("num_vol"))) num_vol = ds1.GetString(ds1.GetOrdinal("num_vol"));

                                    ListNFeVolumes.Add(new ClassNFeVolume
                                        (
                                        ds1.GetInt32(ds1.GetOrdinal("id")),
                                        ds1.GetInt32(ds1.GetOrdinal("id_nfe")),
                                        ds1.GetInt32(ds1.GetOrdinal("qvol")),
                                        ds1.GetString(ds1.GetOrdinal("especie")),
                                        ds1.GetString(ds1.GetOrdinal("sigla")),
                                        marca,
                                        num_vol,
                                        ds1.GetDecimal(ds1.GetOrdinal("peso_liq")),
                                        ds1.GetDecimal(ds1.GetOrdinal("peso_bruto"))
                                        ));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        e_email.EnviaErro("SelectNFeVolume BuscaVolumes()", ex.ToString());
                        MessageBox.Show("SelectNFeVolume BuscaVolumes()\r\n\r\n" + ex.ToString(), "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
            }
            return ListNFeVolumes;
        }

        /// <summary>
        /// Synchronous, and returns the single max(id) row directly from inside the loop. An empty
        /// table gives NULL, GetInt32 throws, the catch runs, and the last line returns 0, so
        /// callers see 0 for both an empty table and a failure.
        /// </summary>
        public int BuscaMaxId(string StrCnn)
        {

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    string SQL;

                    SQL = "SELECT Max(id) as id from nfe_volume;";

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(System.Data.CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    return ds1.GetInt32(ds1.GetOrdinal("id"));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        e_email.EnviaErro("SelectNFeVolume - BuscaMaxId()", ex.ToString());
                        // Console output replaces the message box used by BuscaVolumes, so the
                        // user sees nothing when this method fails.
                        Console.WriteLine(ex.ToString());
                    }
                }
            }
            return 0;
        }
    }
}
