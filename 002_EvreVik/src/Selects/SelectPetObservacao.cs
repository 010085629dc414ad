/*
 * Reads the observation history of one pet, and the highest observation id, from PostgreSQL.
 * BuscaObsPet loads every observation of the given pet together with the name of the user who
 * recorded it. It maps each row to a ClassPetListObservacao and stores the new collection in
 * ListObservacaoPet, replacing the previous one. BuscaMaxId returns the largest id in
 * pet_observacoes, or 0. Each method opens and closes its own connection. Errors not handled by
 * Aux.MessagemErrosPostgres are e-mailed and then shown in a message box or written to the
 * console.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Windows;
using EvreVik.Email;
using EvreVik.ViewModel;
using Npgsql;

namespace EvreVik.Selects
{
    public class SelectPetObservacao
    {
        private App app = Application.Current as App;
        private global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();
        private EnviaEmailSSL e_email = new EnviaEmailSSL();

        /// <summary>
        /// Replaced at the start of every BuscaObsPet call.
        /// </summary>
        public ObservableCollection<ClassPetListObservacao> ListObservacaoPet { get; set; }

        /// <summary>
        /// Contains no await, so it completes synchronously. On error the list is returned with the
        /// rows added so far, possibly none.
        /// </summary>
        public async System.Threading.Tasks.Task<ObservableCollection<ClassPetListObservacao>> BuscaObsPet(string StrConn, int id_pet)
        {
            ListObservacaoPet = new ObservableCollection<ClassPetListObservacao>();            

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
            {
                try
                {
                    Conex1.Open();
                    // The join with usuarios drops observations whose id_user has no matching
                    // user. id_pet is written in as a quoted literal, which PostgreSQL converts to
                    // the column's type. Rows are ordered by id descending, not by the data
                    // column.
                    string SQL = "select p.*, u.nome as nome_user from pet_observacoes p, usuarios u where p.id_user = u.id and p.id_pet='" + id_pet.ToString() + "' order by p.id desc";
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                // data and nome_user are read without a NULL check, so a NULL
                                // there throws into the catch block.
                                while (ds1.Read())
                                {
                                    // A consulta, queixa_cli, exame_clinico or tratamento stored as
                                    // NULL is read as an empty string.
                                    ListObservacaoPet.Add(new ClassPetListObservacao(ds1.GetInt32(ds1.GetOrdinal("id")),
                                                                                     ds1.GetInt32(ds1.GetOrdinal("id_pet")),
                                                                                     ds1.GetDateTime(ds1.GetOrdinal("data")),
                                                                                     ds1.IsDBNull(ds1.GetOrdinal("consulta")) ? "" : ds1.GetString(ds1.GetOrdinal("consulta")),
                                                                                     ds1.IsDBNull(ds1.GetOrdinal("queixa_cli")) ? "" : ds1.GetString(ds1.GetOrdinal("queixa_cli")),
                                                                                     ds1.IsDBNull(ds1.GetOrdinal("exame_clinico")) ? "" : ds1.GetString(ds1.GetOrdinal("exame_clinico")),
                                                                                     ds1.IsDBNull(ds1.GetOrdinal("tratamento")) ? "" : ds1.GetString(ds1.GetOrdinal("tratamento")),
                                                                                     ds1.GetString(ds1.GetOrdinal("nome_user")))
                                                                                     );                                                             
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        e_email.EnviaErro("SelectPetObservacao BuscaObsPet()\r\n\r\n" + ex.ToString(), ex.ToString());
                        MessageBox.Show("SelectPetObservacao BuscaObsPet()\r\n\r\n" + ex.ToString(), "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
            }
            return ListObservacaoPet;
        }

        /// <summary>
        /// Returns 0 for an empty table and also after any error.
        /// </summary>
        public int BuscaMaxId(string StrCnn)
        {
            using (NpgsqlConnection conx2 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    conx2.Open();
                    string sql = "";
                    // On an empty table MAX yields a single NULL row, which the check below turns
                    // into 0.
                    sql = "SELECT Max(id) as id from pet_observacoes;";

                    using (NpgsqlCommand cmd2 = new NpgsqlCommand(sql, conx2))
                    {
                        using (NpgsqlDataReader dr = cmd2.ExecuteReader())
                        {
                            if (dr.HasRows)
                            {
                                // The body returns on the first and only row of the aggregate.
                                while (dr.Read())
                                {
                                    if (dr.IsDBNull(dr.GetOrdinal("id"))) return 0;
                                    return dr.GetInt32(dr.GetOrdinal("id"));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {                        
                        e_email.EnviaErro("SelectPetObservacao - BuscaMaxId()", ex.ToString());
                        // This path reports to the console rather than in a message box.
                        Console.WriteLine(ex.ToString());
                    }
                }
            }
            return 0;
        }
    }
}
