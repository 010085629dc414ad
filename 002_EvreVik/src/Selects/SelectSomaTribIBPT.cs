/*
 * Sums the national, state and municipal tax columns of every nfe_ibpt row for one id_nfe and
 * returns the totals as a collection holding one ClassListImpIBPT. Each call opens its own
 * connection, reads the single aggregate row, treats a NULL sum as zero, and pairs the three
 * totals with the given id. Errors are emailed and written to the console instead of thrown, so
 * the caller receives whatever the list held when the failure happened.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using EvreVik.Email;
using EvreVik.ViewModel;
using Npgsql;

namespace EvreVik.Selects
{
    public class SelectSomaTribIBPT
    {
        App app = Application.Current as App;
        EnviaEmailSSL e_email = new EnviaEmailSSL();

        /// <summary>
        /// Replaced with a new collection on each successful Open, so a list returned by an earlier
        /// call is not modified afterwards, but the property then points at the newer one.
        /// </summary>
        ObservableCollection<ClassListImpIBPT> _ListValorTributos;
        public ObservableCollection<ClassListImpIBPT> ListValorTributos { get => _ListValorTributos; set => _ListValorTributos = value; }
        
        public async Task<ObservableCollection<ClassListImpIBPT>> BuscaValorTributos(string StrConn, int id_nfe)
        {
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
            {
                try
                {
                    Conex1.Open();
                    ListValorTributos = new ObservableCollection<ClassListImpIBPT>();
                    // An aggregate without GROUP BY yields exactly one row even when nothing
                    // matches, with each sum NULL; for example, id_nfe 10 with no nfe_ibpt rows
                    // still produces one item, (10, 0, 0, 0).
                    string Select = "select sum(i.trib_nacional) as trib_nacional, sum(i.trib_estadual) as trib_estadual, sum(i.trib_municipal) as trib_municipal from nfe_ibpt i where i.id_nfe = '" + id_nfe.ToString() + "';";

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(Select, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    decimal trib_nacional = 0;
                                    decimal trib_estadual = 0;
                                    decimal trib_municipal = 0;
                                    // The checks are required because a SUM over no rows or only
                                    // NULLs is NULL, and GetDecimal throws on a NULL column.
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("trib_nacional")))
                                        trib_nacional = ds1.GetDecimal(ds1.GetOrdinal("trib_nacional"));

                                    if (!ds1.IsDBNull(ds1.GetOrdinal("trib_estadual")))
                                        trib_estadual = ds1.GetDecimal(ds1.GetOrdinal("trib_estadual"));

                                    if (!ds1.IsDBNull(ds1.GetOrdinal("trib_municipal")))
                                        trib_municipal = ds1.GetDecimal(ds1.GetOrdinal("trib_municipal"));

                                    ListValorTributos.Add(new ClassListImpIBPT(id_nfe, trib_nacional, trib_estadual, trib_municipal));
                                }

                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    e_email.EnviaErro("SelectSomaTribIBPT - BuscaValorTributos()", ex.ToString());
                    Console.WriteLine(ex.ToString());
                }
                return ListValorTributos;
            }

        }


    }
}
