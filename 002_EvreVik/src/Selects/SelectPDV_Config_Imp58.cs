/*
 * Loads the 58 mm receipt print settings for one printer from pdv_config_impressao58mm. When the
 * printer has none, it inserts a row and returns a matching in-memory default. BuscaConfigImp58
 * does the read; if nothing comes back, it inserts through ClassUpdate.ExcSql and then calls
 * MaxIdConfig58 to get the id of the new row. Errors are first given to
 * classAuxiliarTelas.MessagemErrosPostgres, and only when it returns false are they emailed and
 * shown or logged.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using ViewModel;
using Npgsql;
using System.Data.Common;
using System.Threading.Tasks;
using EvreVik.Email;
using System.Windows;

namespace EvreVik.Selects
{
    public class SelectPDV_Config_Imp58
    {
        ClassUpdate Update = new ClassUpdate(); 
        // Carrega o value
        EvreVik.Email.EnviaEmailSSL e_email = new EnviaEmailSSL();
        classAuxiliarTelas Aux = new classAuxiliarTelas();

        /// <summary>
        /// BuscaConfigImp58 fills this property and also returns it.
        /// </summary>
        public ObservableCollection<ClassConfigImpressao58> ListConfigImp58 { get; set; }

        /// <summary>
        /// Returns the settings rows stored for id_impressora, or a one-item default list after
        /// creating the row.
        /// </summary>
        public async Task<ObservableCollection<ClassConfigImpressao58>> BuscaConfigImp58(string StrCnn, int id_impressora)
        {
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    string SQL = "select * from pdv_config_impressao58mm where id_impressora = @id_impressora;";
                    // The list is created only after the connection opens. If Open throws, the
                    // property keeps what it held before (null on a first call), and the empty
                    // check below handles both cases.
                    ListConfigImp58 = new ObservableCollection<ClassConfigImpressao58>();

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        Cmd1.Parameters.AddWithValue("@id_impressora", id_impressora);
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // tipo_fonte is read as a 16-bit integer and widened to int.
                                    // The literal 58 sits in the same argument position as in the
                                    // default built below.
                                    ListConfigImp58.Add(new ClassConfigImpressao58(ds1.GetInt32(ds1.GetOrdinal("id")),
                                                                                   ds1.GetInt32(ds1.GetOrdinal("id_impressora")),
                                                                                   ds1.GetDecimal(ds1.GetOrdinal("font_cab_tab_prod")),
                                                                                   ds1.GetString(ds1.GetOrdinal("cab_tab_prod")),
                                                                                   ds1.GetDecimal(ds1.GetOrdinal("font_resumo_valores")),
                                                                                   ds1.GetDecimal(ds1.GetOrdinal("font_forma_pag")),
                                                                                   ds1.GetDecimal(ds1.GetOrdinal("font_chave_nfe")),
                                                                                   ds1.GetDecimal(ds1.GetOrdinal("fonte_tributos")),
                                                                                   ds1.GetInt32(ds1.GetOrdinal("espacamento_troco")),
                                                                                   58,
                                                                                   (int)ds1.GetInt16(ds1.GetOrdinal("tipo_fonte")),
                                                                                   ds1.GetInt32(ds1.GetOrdinal("altura_linha"))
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
                        e_email.EnviaErro("SelectPDV_Config_Imp58 BuscaConfigImp58()", ex.ToString());
                        MessageBox.Show("SelectPDV_Config_Imp58 BuscaConfigImp58()\r\n\r\n" + ex.ToString(), "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);                                
                    }                    
                }
            }
            //Atualiza a coluna id_impressora na tabela pdv_config_impressao, Isso é feito porque inicialmente o cliente pode só ter a impressora cadastrada, mas não ter essa relacionada 
            if (ListConfigImp58 == null || ListConfigImp58.Count == 0)
            {
                if (ListConfigImp58 == null)
                    ListConfigImp58 = new ObservableCollection<ClassConfigImpressao58>();

                // Inserts a row that carries only id_impressora, leaving the other columns to the
                // table's own values. If ExcSql reports failure, nothing is added and the list is
                // returned empty.
                if (await Update.ExcSql(StrCnn, "insert into pdv_config_impressao58mm (id_impressora) values ('" + id_impressora.ToString() + "');"))
                {
                    // MaxIdConfig58 returns the highest id in the table, which is taken as the id
                    // of the row just inserted.
                    int id = await MaxIdConfig58(StrCnn);
                    // Builds the in-memory defaults in the read path's argument order: header font
                    // 14, header text, summary font 13, payment font 13, NF-e key font 10, tax
                    // font 13, change spacing 61, then 58, font type 1 and line height 24.
                    ListConfigImp58.Add(new ClassConfigImpressao58(id,
                                                                   id_impressora,
                                                                   14,
                                                                   "Cód.     Descrição     Qtd.      VlrUnit.   VlrTot",
                                                                   13,
                                                                   13,10,13,61,58,1,24 ));
                }

            }
            return ListConfigImp58;
        }
        /// <summary>
        /// Returns 0 when the table is empty (max yields NULL) or when the query throws.
        /// </summary>
        public async Task<int> MaxIdConfig58(string StrCnn)
        {
            
            int MaxId = 0;
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    string SQL = "Select max(id) as id from pdv_config_impressao58mm;";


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
                    // Failures not handled by MessagemErrosPostgres are emailed and written to the
                    // console, without a message box.
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        e_email.EnviaErro("SelectPDV_Config_Imp58 MaxIdConfig58()", ex.ToString());
                        Console.WriteLine(ex.Message);    
                    }
                    
                }
            }
            return MaxId;
        }
    }
}
