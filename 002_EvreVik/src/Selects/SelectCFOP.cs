/*
 * Loads CFOP rows into the ListCFOP collection and returns it, either from the web service when
 * SharedVariables.apps.VersaoWeb is set or straight from the PostgreSQL cfop table. In database
 * mode the SQL text is assembled from optional fragments: a numeric search term is matched against
 * the code cast to text, any other term against the description, and the entry/exit, out-of-state
 * and PDV arguments each add a condition only when supplied. Exceptions are not rethrown. They are
 * reported by e-mail and message box unless Aux.MessagemErrosPostgres returns true, and whatever
 * ListCFOP holds at that point is returned.
 */
using EvreVik.classWebServiceRestFull;
using EvreVik.ViewModel;
using Npgsql;
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using ViewModel;

namespace EvreVik.Selects
{
    public class SelectCFOP
    {
        EvreVik.Email.EnviaEmailSSL email = new EvreVik.Email.EnviaEmailSSL();
        classAuxiliarTelas Aux = new classAuxiliarTelas();
        /// <summary>
        /// Replaced on every call, so it holds the result of the most recent ListaCFOP call.
        /// </summary>
        public ObservableCollection<classCFOP> ListCFOP { get; set; }

        /// <summary>
        /// Pesquisa is used as a prefix. An empty EntSaida or ForaEstado means no filter on that
        /// column. cfop_pdv only affects the database path.
        /// </summary>
        public async Task<ObservableCollection<classCFOP>> ListaCFOP(string StrCnn, string Pesquisa, string ForaEstado, string EntSaida, bool cfop_pdv = false)
        {
            // Web mode returns before any connection is opened. Only Pesquisa, ForaEstado and
            // EntSaida are passed on; StrCnn and cfop_pdv are not used.
            if (SharedVariables.apps.VersaoWeb)
            {
                classWebCFOP webAx = new classWebCFOP();
                ListCFOP = new ObservableCollection<classCFOP>();
                ListCFOP = await webAx.ListaCFOP(Pesquisa, ForaEstado, EntSaida);
                return ListCFOP; 
            }
            using (var Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    string SQL = "";
                    // The original value is kept because EntSaida is overwritten below with an SQL
                    // fragment, while the value itself is still needed for the @ent_saida
                    // parameter.
                    string EntSaidaValor = EntSaida;
                    if (!EntSaida.Equals(""))
                    {
                        EntSaida = " and ent_saida = @ent_saida ";
                    }
                    else
                    {
                        EntSaida = "";
                    }
                    string BuscaCfopPDV = "";
                    if(cfop_pdv)
                    {
                        // Ends in "and" because it is spliced in directly after "where" and before
                        // the search condition.
                        BuscaCfopPDV = " cfop_pdv = 'T' and ";
                    }
                  
                    string ForaEstadoValor = ForaEstado;
                    if (!string.IsNullOrEmpty(ForaEstado)) ForaEstado = " and fora_estado = @fora_estado ";
                    // For example, Pesquisa "51" takes this branch and matches codes 5101 or 5102
                    // through their text form. Any non-numeric text searches descricao instead.
                    if (Aux.IsNumeric(Pesquisa))
                    {
                        SQL = "SELECT * from cfop where " + BuscaCfopPDV + " (CAST(codigo as VARCHAR)) LIKE upper(@pesquisa) and id > 0 " + EntSaida + ForaEstado + " order by id";
                    }
                    else
                    {
                        // upper() is applied only to the parameter, so a description matches only
                        // if it is stored in upper case.
                        SQL = "SELECT * from cfop where " + BuscaCfopPDV + " descricao like upper(@pesquisa)  and id > 0 " + EntSaida + ForaEstado + " order by id";
                    }

                    ListCFOP = new ObservableCollection<classCFOP>();
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        // Appending "%" turns the search into a prefix match; an empty Pesquisa
                        // becomes "%" and matches every row.
                        Cmd1.Parameters.AddWithValue("pesquisa", Pesquisa + "%");
                        // Each parameter is added under the same test that added its fragment, so
                        // the SQL and its parameters stay in step.
                        if (!EntSaidaValor.Equals("")) Cmd1.Parameters.AddWithValue("ent_saida", EntSaidaValor);
                        if (!string.IsNullOrEmpty(ForaEstadoValor)) Cmd1.Parameters.AddWithValue("fora_estado", ForaEstadoValor);
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            if (ds1.HasRows == true)
                            {
                                while (ds1.Read())
                                {
                                    ListCFOP.Add(new classCFOP(
                                        ds1.GetInt32(ds1.GetOrdinal("id")),
                                        ds1.GetInt32(ds1.GetOrdinal("codigo")),
                                        ds1.GetString(ds1.GetOrdinal("descricao")),
                                        ds1.GetInt32(ds1.GetOrdinal("cfopentrada")),
                                        ds1.GetInt32(ds1.GetOrdinal("tipo")),
                                        ds1.GetString(ds1.GetOrdinal("aplicacao")),
                                        ds1.GetString(ds1.GetOrdinal("status"))));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {                    
                    // If no row matched, ListCFOP is the empty collection created above. If an
                    // exception occurred, it is the collection as filled up to that point.
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectCFOP ListaCFOP()", ex.ToString());
                        MessageBox.Show("SelectCFOP ListaCFOP()\r\n\r\n" + ex.ToString(), "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
               
            }
            return ListCFOP;
        }
    }
}
