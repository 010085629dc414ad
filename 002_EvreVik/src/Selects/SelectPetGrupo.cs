/*
 * Reads all pet groups from pet_grupo, ordered by description, into ClassPetGrupo items held in
 * ListGrupoPet and returned. BuscaMaxId fetches the highest id_grupo and returns 0 when no row is
 * read or an error is caught. Each method opens its own connection per call. The list query
 * reports errors only when Aux.MessagemErrosPostgres returns false. BuscaMaxId emails and prints
 * every caught error without consulting Aux.
 */
using EvreVik.Email;
using EvreVik.ViewModel;
using Npgsql;
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Threading.Tasks;
using System.Windows;

namespace EvreVik.Selects
{
    public class SelectPetGrupo
    {

        public ObservableCollection<ClassPetGrupo> ListGrupoPet { get; set; }
        public async Task<ObservableCollection<ClassPetGrupo>> BuscaGrupoPet(string StrConn)
        {
            // The collection is replaced on each call; after a caught error it holds only the rows
            // read before the failure.
            ListGrupoPet = new ObservableCollection<ClassPetGrupo>();
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
            {
                try
                {

                    Conex1.Open();
                    string SQL;
                    // There is no filter parameter: every group is returned, sorted alphabetically
                    // by descricao.
                    SQL = "select * from pet_grupo order by descricao";

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // Both columns are read without a NULL check.
                                    ListGrupoPet.Add(new ClassPetGrupo(
                                        ds1.GetInt32(ds1.GetOrdinal("id_grupo")), 
                                        ds1.GetString(ds1.GetOrdinal("descricao"))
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
                        e_email.EnviaErro("SelectPetGrupo BuscaGrupoPet()", ex.ToString());
                        MessageBox.Show("SelectPetGrupo BuscaGrupoPet()" + "\r\n" + "\r\n" + ex.ToString(), "SSL Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                }
            }

            return ListGrupoPet;
        }


        /// <summary>
        /// Returns the largest id_grupo. The aggregate yields one row, so the loop body returns on
        /// the first read.
        /// </summary>
        public int BuscaMaxId(string StrCnn)
        {
            using (NpgsqlConnection Conex = new NpgsqlConnection(StrCnn))
            {
                try
                {

                    Conex.Open();
                    string SQL = "";
                    SQL = "SELECT Max(id_grupo) as id_grupo from pet_grupo;";

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    return ds1.GetInt32(ds1.GetOrdinal("id_grupo"));
                                }
                            }
                        }
                    }

                }
                catch (Exception ex)
                {

                    // Here the error is emailed and printed without first calling
                    // Aux.MessagemErrosPostgres, so no caught error is filtered out.
                    e_email.EnviaErro("SelectPetGrupo - BuscaMaxId()", ex.ToString());
                    Console.WriteLine(ex.ToString());
                }
            }

            // 0 is returned both when nothing was read and after the catch.
            return 0;
        }

        App app = Application.Current as App;
        global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();
        EnviaEmailSSL e_email = new EnviaEmailSSL();
    }
}
