/*
 * Loads the 80 mm print margins for one printer from pdv_config_impressao80mm. It follows the same
 * read, insert-if-missing and max-id steps as the 58 mm settings, through BuscaConfigImp80,
 * ClassUpdate.ExcSql and MaxIdConfig80. Unlike the 58 mm version, a default entry is always
 * returned when no row was read, even if the insert did not succeed.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using EvreVik.PDV_Telas.ClassesAux;
using Npgsql;
using System.Data.Common;
using EvreVik.Email;
using ViewModel;
using System.Threading.Tasks;
using System.Windows;

namespace EvreVik.Selects
{
    public class SelectPDV_Config_Imp80
    {
        // Carrega o value
        ClassUpdate Update = new ClassUpdate(); 
        EvreVik.Email.EnviaEmailSSL e_email = new EnviaEmailSSL();
        classAuxiliarTelas Aux = new classAuxiliarTelas();

        /// <summary>
        /// BuscaConfigImp80 replaces this property and also returns it.
        /// </summary>
        public ObservableCollection<ClassConfigImpressao80mm> ListConfigImp80 { get; set; }

        /// <summary>
        /// Returns the margin rows for id_impressora, or a single default entry when none could be
        /// read.
        /// </summary>
        public async Task<ObservableCollection<ClassConfigImpressao80mm>> BuscaConfigImp80(string StrCnn, int id_impressora)
        {
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    string SQL = "select * from pdv_config_impressao80mm where id_impressora = @id_impressora;";
                    // The list is created only after Open succeeds, so a connection failure leaves
                    // the earlier value (null on a first call) for the check below.
                    ListConfigImp80 = new ObservableCollection<ClassConfigImpressao80mm>();

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        Cmd1.Parameters.AddWithValue("@id_impressora", id_impressora);
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {


                                    // The four margins are read as decimals in the order top,
                                    // left, right, bottom, matching the constructor.
                                    ListConfigImp80.Add(new ClassConfigImpressao80mm(ds1.GetInt32(ds1.GetOrdinal("id")),
                                                                                     ds1.GetInt32(ds1.GetOrdinal("id_impressora")),
                                                                                     ds1.GetDecimal(ds1.GetOrdinal("margin_top")),
                                                                                     ds1.GetDecimal(ds1.GetOrdinal("margin_left")),
                                                                                     ds1.GetDecimal(ds1.GetOrdinal("margin_right")),
                                                                                     ds1.GetDecimal(ds1.GetOrdinal("margin_bottom"))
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
                        e_email.EnviaErro("SelectPDV_Config_Imp80 BuscaConfigImp80()", ex.ToString());
                        MessageBox.Show("SelectPDV_Config_Imp80 BuscaConfigImp80()\r\n\r\n" + ex.ToString(), "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);    
                    }
                }
            }
            //Atualiza a coluna id_impressora na tabela pdv_config_impressao, Isso é feito porque inicialmente o cliente pode só ter a impressora cadastrada, mas não ter essa relacionada 
            if ((ListConfigImp80 == null) || (ListConfigImp80.Count == 0))
            {
                int id = 0;

                if (ListConfigImp80 == null)
                    ListConfigImp80 = new ObservableCollection<ClassConfigImpressao80mm>();
                
                // Inserts a row holding only id_impressora, leaving the other columns to the
                // table's own values.
                if (await Update.ExcSql(StrCnn, "insert into pdv_config_impressao80mm (id_impressora) values ('" + id_impressora.ToString() + "');"))
                {
                    // The highest id is taken as the id of the row just inserted. If the insert
                    // failed, id stays 0.
                    id = await MaxIdConfig80(StrCnn);
                }
                // The defaults are top 1, left 0, right 0.03 and bottom 1. They are added whether
                // or not the insert succeeded.
                ListConfigImp80.Add(new ClassConfigImpressao80mm(id, id_impressora, 1, 0, (decimal)0.03, 1));
                
            }
            return ListConfigImp80;
        }
        /// <summary>
        /// Returns 0 for an empty table (max is NULL) or when the query throws.
        /// </summary>
        public async Task<int> MaxIdConfig80(string StrCnn)
        {
            int MaxId = 0;
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    string SQL = "Select max(id) as id from pdv_config_impressao80mm;";


                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    if (!(ds1.IsDBNull(ds1.GetOrdinal("id"))))
                                        MaxId = ds1.GetInt32(ds1.GetOrdinal("id"));
                                    
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Failures not handled by MessagemErrosPostgres are emailed and printed to the
                    // console only.
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        e_email.EnviaErro("SelectPDV_Config_Imp80 MaxIdConfig80()", ex.ToString());
                        Console.WriteLine(ex.Message);    
                    }
                    
                }
            }
            return MaxId;
        }
    }
}
