/*
 * Reads payment terms (description, days between installments, installment count) and the highest
 * term id, either through a web service or directly from the aux_prazo_pagamento table. ListaPrazo
 * picks the source from SharedVariables.apps.VersaoWeb and keeps the result in ListPrazo, while
 * MaxPrazoID always queries PostgreSQL. Both methods pass exceptions to
 * classAuxiliarTelas.MessagemErrosPostgres and, when it returns false, email the error text and
 * show it in a message box instead of rethrowing.
 */
using EvreVik.Email;
using EvreVik.ViewModel;
using Npgsql;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace EvreVik.Selects
{
    class SelectPrazoPagamento
    {
        public ObservableCollection<classPrazoPagamento> ListPrazo { get; set; }
        App app = Application.Current as App;

        EnviaEmailSSL email = new EnviaEmailSSL();
        /// <summary>
        /// Its answer, based on the exception text, decides whether the catch blocks go on to email
        /// and display the error.
        /// </summary>
        global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();

        public async Task<ObservableCollection<classPrazoPagamento>> ListaPrazo(string StrCnn)
        {

            // Built on every call, though only the web branch uses it.
            classWebServiceRestFull.classWebPrazo w_web = new classWebServiceRestFull.classWebPrazo();
            if (SharedVariables.apps.VersaoWeb)
            {
                ListPrazo = new ObservableCollection<classPrazoPagamento>();
                ListPrazo = await w_web.ListaPrazo();
                
                return ListPrazo;
            }

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {

                try
                {
                    Conex1.Open();
                    // Assigned after Open, so if the connection fails ListPrazo keeps whatever it
                    // held before, null on a first call, and that value is returned.
                    ListPrazo = new ObservableCollection<classPrazoPagamento>();
                    // Rows are sorted by the description text, not by id.
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand("SELECT * from aux_prazo_pagamento order by desc_prazo", Conex1))
                    {
                        using (var ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // The reader expects an integer id and 16-bit dias_entre_parc
                                    // and qtd_parcela. Another column type or a NULL throws into
                                    // the catch and stops the read, leaving the rows gathered so
                                    // far.
                                    ListPrazo.Add(new classPrazoPagamento(ds1.GetInt32(ds1.GetOrdinal("id")),
                                                                          ds1.GetString(ds1.GetOrdinal("desc_prazo")),
                                                                          ds1.GetInt16(ds1.GetOrdinal("dias_entre_parc")),
                                                                          ds1.GetInt16(ds1.GetOrdinal("qtd_parcela"))));
                                }
                            }

                        }
                    }
                }
                catch (System.Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {

                        email.EnviaErro("SelectPrazoPagamento ListaPrazo()", ex.ToString());
                        MessageBox.Show("SelectPrazoPagamento ListaPrazo()\r\n\r\n" + ex.ToString(), "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
            }




            return ListPrazo;
        }

        /// <summary>
        /// Returns the largest id in aux_prazo_pagamento, or 0 when the table is empty or the query
        /// fails. With ids 1, 3 and 7 it returns 7.
        /// </summary>
        public int MaxPrazoID(string StrCnn)
        {
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand("SELECT max(id) as id from aux_prazo_pagamento ", Conex1))
                    {
                        using (var ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // The max aggregate yields one row even on an empty table,
                                    // with NULL as its value, so this check is what tells an empty
                                    // table from a real id.
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id")))
                                        return ds1.GetInt32(ds1.GetOrdinal("id"));
                                    
                                }
                            }

                        }
                    }
                }
                catch (System.Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectPrazoPagamento MaxPrazoID()", ex.ToString());
                        MessageBox.Show("SelectPrazoPagamento MaxPrazoID()\r\n\r\n" + ex.ToString(), "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
                // Reached on an empty table or after an exception, so callers cannot tell the two
                // apart.
                return 0;
            }
        }
    }
}
