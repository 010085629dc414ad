/*
 * Loads the discount options, each with an id and a decimal value, from aux_desconto in ascending
 * value order. When SharedVariables.apps.VersaoWeb is set, it gets them from the web service
 * instead, and either way returns them as a new collection.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace EvreVik.Selects
{
    class SelectDesconto
    {

        public ObservableCollection<EvreVik.ViewModel.classDesconto> ListDesconto { get; set; }

        public async Task<ObservableCollection<EvreVik.ViewModel.classDesconto>> ListaDesconto(string StrCnn)
        {
            classWebServiceRestFull.classWebDesconto w_web = new classWebServiceRestFull.classWebDesconto();
            // Created before either branch, so the database path returns an empty list, not null,
            // when the table is empty or the query fails. The web path replaces it with the
            // service's list.
            ListDesconto = new ObservableCollection<EvreVik.ViewModel.classDesconto>();
            if (SharedVariables.apps.VersaoWeb)
            {
                ListDesconto = await w_web.ListaDesconto();
                return ListDesconto;
            }

            using (Npgsql.NpgsqlConnection Conex1 = new Npgsql.NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    using (Npgsql.NpgsqlCommand Cmd1 = new Npgsql.NpgsqlCommand("SELECT * from aux_desconto order by valor", Conex1))
                    {
                        using (Npgsql.NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // id_desc is read as a 32-bit integer and valor as decimal,
                                    // with no NULL checks. A NULL in either sends control to the
                                    // catch, and the rows already read are kept.
                                    ListDesconto.Add(new EvreVik.ViewModel.classDesconto(
                                        ds1.GetInt32(ds1.GetOrdinal("id_desc")),
                                        ds1.GetDecimal(ds1.GetOrdinal("valor"))));
                                }
                            }
                        }
                    }

                }
                catch (Exception ex)
                {
                    if (Aux.MessagemErrosPostgres(ex.ToString()))
                    {

                    }
                    else
                    {
                        // Errors not flagged by Aux.MessagemErrosPostgres are reported by email
                        // and also shown to the user in a MessageBox.
                        if (!Aux.MessagemErrosPostgres(ex.ToString()))
                        {
                            email.EnviaErro("SelectDesconto - ListaDesconto()", ex.ToString());
                            MessageBox.Show(ex.ToString());
                        }
                    }
                }
            }
            return ListDesconto;
        }

        App app = Application.Current as App;
        EvreVik.Email.EnviaEmailSSL email = new EvreVik.Email.EnviaEmailSSL();
        global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();
    }
}
