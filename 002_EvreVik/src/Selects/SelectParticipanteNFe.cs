/*
 * Reads the clifor_cnpf_autorizado_nfe entries linked to one client, adding the company name found
 * by matching cnpj_cpf in clifor, and returns them as an observable list. BuscaMaxId separately
 * reports the table's highest id. Read errors go through classAuxiliarTelas.MessagemErrosPostgres
 * before any email or message box.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Data.Common;
using Npgsql;
using EvreVik.ViewModel;
using EvreVik.Email;
using ViewModel;

namespace EvreVik.Selects
{
    public class SelectParticipanteNFe
    {
        /*
         Visaõ Geral 
        
          se refere a tabela clifor_cnpf_autorizado_nfe do banco de dados
         
         */

        // Carrega o value
        App app = (App)System.Windows.Application.Current;

        EvreVik.Email.EnviaEmailSSL e_email = new EnviaEmailSSL();
        classAuxiliarTelas Aux = new classAuxiliarTelas();
        
        /// <summary>
        /// BuscaParticipante reassigns this property on each call and returns it.
        /// </summary>
        public ObservableCollection<ClassParticipanteNFe> ListParticipante { get; set; }

        /// <summary>
        /// The query runs synchronously despite the async signature, so the caller's thread blocks
        /// for the duration of the read.
        /// </summary>
        public async System.Threading.Tasks.Task<ObservableCollection<ClassParticipanteNFe>> BuscaParticipante(string StrConn, int id_clifor)
        {
            ListParticipante = new ObservableCollection<ClassParticipanteNFe>();

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
            {
                try
                {
                    Conex1.Open();
                    // The LEFT JOIN keeps entries whose cnpj_cpf has no clifor row; their
                    // razaosocial is null, and they sort by that null name.
                    string SQL = "select a.*, c.razaosocial from clifor_cnpf_autorizado_nfe a LEFT JOIN clifor c on a.cnpj_cpf = c.cnpj_cpf where a.id_clifor = @id_clifor order by c.razaosocial";
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        Cmd1.Parameters.AddWithValue("@id_clifor", id_clifor);
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // A missing name becomes an empty string, so the constructor
                                    // never receives a database null here.
                                    string razaosocial = "";
                                    if (!(ds1.IsDBNull(ds1.GetOrdinal("razaosocial"))))
                                        razaosocial = ds1.GetString(ds1.GetOrdinal("razaosocial"));

                                    ListParticipante.Add(new ClassParticipanteNFe(ds1.GetInt32(ds1.GetOrdinal("id")),
                                                                                  ds1.GetInt32(ds1.GetOrdinal("id_clifor")),
                                                                                  ds1.GetString(ds1.GetOrdinal("cnpj_cpf")),
                                                                                  razaosocial
                                                                                 )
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
                        // The method name and the full exception text go into the email subject as
                        // well as the body.
                        e_email.EnviaErro("SelectParticipanteNFe BuscaParticipante()\r\n\r\n" + ex.ToString(), ex.ToString());
                        MessageBox.Show("SelectParticipanteNFe BuscaParticipante()\r\n\r\n" + ex.ToString(), "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);    
                    }
                }
            }
            return ListParticipante;

        }
        /// <summary>
        /// This method is synchronous, unlike BuscaParticipante, and returns the highest id in the
        /// table.
        /// </summary>
        public int BuscaMaxId(string StrCnn)
        {
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    string SQL = "";

                    SQL = "SELECT Max(id) as id from clifor_cnpf_autorizado_nfe;";

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // max() produces a single row, so the loop returns on its
                                    // first pass.
                                    return ds1.GetInt32(ds1.GetOrdinal("id"));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Every exception here is emailed directly, without the MessagemErrosPostgres
                    // filter used by BuscaParticipante.
                    e_email.EnviaErro("SelectParticipanteNFe - BuscaMaxId()", ex.ToString());
                    Console.WriteLine(ex.ToString());
                }
            }
            // Reached when the query produced no row or threw an exception.
            return 0;
        }
    }
}
