/*
 * Loads the cost lines of one parent product's component structure, either from the web service
 * when the app runs in web mode or directly from PostgreSQL. The database path returns one summary
 * row holding the summed quantity times cost of the components flagged without a structure, plus
 * one row per component that has its own structure, whose costs the query leaves at zero. The rows
 * are gathered into an ObservableCollection that is stored on the SelectCusto instance and also
 * returned.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.Common;
using Npgsql;
using System.Diagnostics;
using System.Threading.Tasks;
using ViewModel.ClassWebServiceRestFull;

namespace ViewModel
{
    /// <summary>
    /// One cost line: in the summary row id_pai and id_prod are 0 and contem_estrutura is false,
    /// while structured component rows carry real ids and zero costs.
    /// </summary>
    public class classCalcCusto
    {
        public int id_pai { get; set; }
        public int id_prod { get; set; }
        public bool contem_estrutura { get; set; }
        public decimal custo_com_imp { get; set; }
        public decimal custo_sem_imp { get; set; }

        public classCalcCusto(int id_pai, int id_prod, bool contem_estrutura, decimal custo_com_imp, decimal custo_sem_imp)
        {
            this.id_pai = id_pai;
            this.id_prod = id_prod;
            this.contem_estrutura = contem_estrutura;
            this.custo_com_imp = custo_com_imp;
            this.custo_sem_imp = custo_sem_imp;
        }
    }

    public class ListSoma
    {
        public decimal custo_com_imp { get; set; }
        public decimal custo_sem_imp { get; set; }

        public ListSoma(decimal custo_com_imp, decimal custo_sem_imp)
        {
            this.custo_com_imp = custo_com_imp;
            this.custo_sem_imp = custo_sem_imp;
        }
    }

    public class RootCalcCusto
    {
        public RowCalcCusto[] rows { get; set; }
    }

    /// <summary>
    /// Same columns as the query, qtd included, but every value is held as a string.
    /// </summary>
    public class RowCalcCusto
    {
        public string id_pai { get; set; }
        public string id_prod { get; set; }
        public string contem_estrutura { get; set; }
        public string qtd { get; set; }
        public string custo_com_imp { get; set; }
        public string custo_sem_imp { get; set; }
    }

    public class SelectCusto
    {
        /// <summary>
        /// Replaced by a new collection on every CalcCusto call, so a previous result is dropped
        /// rather than added to.
        /// </summary>
        public ObservableCollection<classCalcCusto> ListCusto { get; set; }

        public async Task<ObservableCollection<classCalcCusto>> CalcCusto(string StrCnn, int ID_PAI)
        {
            classWebEstruturas sEstruCusto = new classWebEstruturas();
            ListCusto = new ObservableCollection<classCalcCusto>();

            if (SharedVariables.apps.VersaoWeb)
            {
                // In web mode the service result replaces the list and the database is not
                // touched.
                ListCusto = await sEstruCusto.CustoEstrutura(ID_PAI);
                return ListCusto;
            }

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    // The first SELECT aggregates with no GROUP BY, so it always yields exactly
                    // one row, with 0 from coalesce when no component matches; e.g. components of
                    // qtd 2 at 5.00 and qtd 3 at 1.50 give 14.50. Both parts keep only links valid
                    // today with flg_custo 'T'.
                    Conex1.Open();
                    //verifica quem não ta com a flag contém estrutura true
                    string SQL = "select 0 as id_pai, 0 as id_prod, (false) as contem_estrutura, (0) as qtd, coalesce(sum(e.qtd * p.custo_com_imp), 0) as custo_com_imp , coalesce(sum(e.qtd * p.custo_sem_imp), 0) as custo_sem_imp from produto_estrutura e, produto_cad p where e.id_prod = p.id_prod and e.id_pai = '" + ID_PAI.ToString() + "'and  e.ini_validade <= CURRENT_DATE and e.fim_validade > CURRENT_DATE and e.flg_custo = 'T'  and contem_estrutura = 'F'  ";
                    //verifica quem ta com a flag contém estrutura true
                    SQL += "UNION select e.id_pai, e.id_prod,p.contem_estrutura, e.qtd, (0) as custo_com_imp , (0) as custo_sem_imp from produto_estrutura e, produto_cad p where e.id_prod = p.id_prod and e.id_pai = '" + ID_PAI.ToString() + "' and  e.ini_validade <= CURRENT_DATE and e.fim_validade > CURRENT_DATE and e.flg_custo = 'T' and contem_estrutura = 'T'";

                    // Sorting true before false puts the structured component rows first and the
                    // single summary row last.
                    SQL += " order by contem_estrutura desc";

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (DbDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            // Because the summary row is always present, HasRows holds whenever
                            // the query runs.
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    ListCusto.Add
                                        (
                                        new classCalcCusto(ds1.GetInt32(ds1.GetOrdinal("id_pai")),
                                            ds1.GetInt32(ds1.GetOrdinal("id_prod")),
                                            ds1.GetBoolean(ds1.GetOrdinal("contem_estrutura")),
                                            ds1.GetDecimal(ds1.GetOrdinal("custo_com_imp")),
                                            ds1.GetDecimal(ds1.GetOrdinal("custo_sem_imp"))));
                                }
                            }
                        }
                    };
                }
                catch (Exception ex)
                {
                    // The error goes to debug output and is rethrown, so callers still see the
                    // failure; the using block still closes the connection.
                    Debug.WriteLine(ex.ToString());
                    throw;
                }
            }
            return ListCusto;
        }
    }
}
