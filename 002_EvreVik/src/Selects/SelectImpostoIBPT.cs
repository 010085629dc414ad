/*
 * Looks up the rows of the ibpt table for one code and returns them as ClassIBPT objects in
 * ListImpIBPT. BuscaImpostoIBPT opens the connection, binds the code as a parameter and adds one
 * object per row read. On a database error the text goes through Aux.MessagemErrosPostgres. When
 * that returns false, the error is emailed together with the SQL and shown in a message box.
 */
using EvreVik.Email;
using EvreVik.ViewModel;
using Npgsql;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using ViewModel;

namespace EvreVik.Selects
{
    public class SelectImpostoIBPT
    {
        public ObservableCollection<ClassIBPT> ListImpIBPT { get; set; }

        App app = Application.Current as App;
        EnviaEmailSSL e_email = new EnviaEmailSSL();
        classAuxiliarTelas Aux = new classAuxiliarTelas();

        public async System.Threading.Tasks.Task<ObservableCollection<ClassIBPT>> BuscaImpostoIBPT(string StrCnn, string codigo)
        {
            // SQL is declared outside the try so the catch block can include the statement in the
            // emailed report.
            string SQL = "";
            using (var Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    ListImpIBPT = new ObservableCollection<ClassIBPT>();

                    SQL = "SELECT * from ibpt where codigo = @codigo";
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        // A null code is sent as DBNull. Since codigo = NULL is never true in SQL,
                        // such a call returns an empty list.
                        Cmd1.Parameters.AddWithValue("codigo", (object)codigo ?? DBNull.Value);
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    ListImpIBPT.Add(new ClassIBPT(
                                        ds1.GetInt32(ds1.GetOrdinal("id")),
                                        ds1.GetString(ds1.GetOrdinal("codigo")),
                                        ds1.GetDecimal(ds1.GetOrdinal("nacionafederal")),
                                        ds1.GetDecimal(ds1.GetOrdinal("estadual")),
                                        ds1.GetDecimal(ds1.GetOrdinal("municipal")),
                                        ds1.GetString(ds1.GetOrdinal("chave"))));

                                }
                            }
                        }


                    }
                }
                catch (NpgsqlException ex)
                {
                    // Only NpgsqlException is handled here; any other exception propagates to
                    // whoever awaits the task.
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        e_email.EnviaErro("SelectImpostoIBPT - BuscaImpostoIBPT", SQL + "\r\n\r\n" + ex.ToString());
                        MessageBox.Show(ex.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                }
            }

            return ListImpIBPT;
        }
    }
}
