/*
 * Loads every row of the default tax table into an observable collection of ClassImpostoPadrao,
 * each row joined to its ICMS CST description. One method opens a PostgreSQL connection from the
 * given connection string and reads the rows through a data reader. Database NULLs in optional
 * columns are replaced with fixed defaults, and the result is stored in a public property before
 * that same collection is returned. Errors are shown to the user in a message box and are not
 * rethrown.
 */
using Npgsql;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using NpgsqlTypes;
using System.Windows;
using EvreVik.ViewModel;

namespace EvreVik.Selects
{
    public class SelectImpostoPadrao
    {
        /// <summary>
        /// The cast runs when the object is constructed, so building this class when
        /// Application.Current is not an App throws InvalidCastException.
        /// </summary>
        private App app = (App)Application.Current;
        private global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();
        /// <summary>
        /// Reassigned only after Open succeeds, and BuscaImpPadrao returns this same instance, so a
        /// caller holding an earlier collection keeps its old rows.
        /// </summary>
        public ObservableCollection<ClassImpostoPadrao> ListImpPadrao { get; set; }

        /// <summary>
        /// There is no await, so opening, querying and reading all run on the caller's thread, and
        /// the task is already complete when it is returned. If Open throws, the property is not
        /// reset and its previous value is returned, which is null on a fresh instance.
        /// </summary>
        public async Task<ObservableCollection<ClassImpostoPadrao>> BuscaImpPadrao(string StrCnn)
        {
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    string SQL;
                    // The left join keeps tax rows whose cst_icms has no match in cst_icms; for
                    // those rows desc_cst comes back NULL and becomes an empty string below.
                    // Columns are looked up by name, so the order of imp.* does not matter.
                    SQL = "SELECT imp.*, cst.descricao as desc_cst from nfe_imposto_padrao imp left join cst_icms cst on imp.cst_icms = cst.cst";
                    ListImpPadrao = new ObservableCollection<ClassImpostoPadrao>();

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(System.Data.CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // Per-row defaults for nullable columns: -1 for prod_origem,
                                    // modbc and modbcst, 0 for the two CFOPs, and an empty string
                                    // for the codes. Example: a row with prod_origem NULL and
                                    // modbc 3 yields prod_origem -1 and modbc 3.
                                    int prod_origem = -1;
                                    int cfop_entrada = 0;
                                    int cfop_saida = 0;
                                    int modbc = -1;
                                    int modbcst = -1;
                                    
                                    string extipi = "";
                                    string cst_ipi = "";
                                    string enq_ipi = "";
                                    string cst_icms = "";
                                    string cst_pis = "";
                                    string cst_cofins = "";
                                    
                                    string desc_cst = "";

                                    if (!ds1.IsDBNull(ds1.GetOrdinal("prod_origem"))) prod_origem = ds1.GetInt32(ds1.GetOrdinal("prod_origem"));
                                    
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("extipi"))) extipi = ds1.GetString(ds1.GetOrdinal("extipi"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("cst_ipi"))) cst_ipi = ds1.GetString(ds1.GetOrdinal("cst_ipi"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("enq_ipi"))) enq_ipi = ds1.GetString(ds1.GetOrdinal("enq_ipi"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("cst_icms"))) cst_icms = ds1.GetString(ds1.GetOrdinal("cst_icms"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("desc_cst"))) desc_cst = ds1.GetString(ds1.GetOrdinal("desc_cst"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("cst_pis"))) cst_pis = ds1.GetString(ds1.GetOrdinal("cst_pis"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("cst_cofins"))) cst_cofins = ds1.GetString(ds1.GetOrdinal("cst_cofins"));

                                    if (!ds1.IsDBNull(ds1.GetOrdinal("cfop_entrada"))) cfop_entrada = ds1.GetInt32(ds1.GetOrdinal("cfop_entrada"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("cfop_saida"))) cfop_saida = ds1.GetInt32(ds1.GetOrdinal("cfop_saida"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("modbc"))) modbc = ds1.GetInt32(ds1.GetOrdinal("modbc"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("modbcst"))) modbcst = ds1.GetInt32(ds1.GetOrdinal("modbcst"));

                                    // Arguments are positional, so their order must match
                                    // ClassImpostoPadrao's constructor. The id, the decimal rates
                                    // and utilizar have no NULL guard, so a NULL in any of them
                                    // throws, stops the loop, and leaves only the rows already
                                    // added.
                                    ListImpPadrao.Add(new ClassImpostoPadrao
                                        (
                                        ds1.GetInt32(ds1.GetOrdinal("id")),
                                        
                                        prod_origem,
                                        
                                        extipi,
                                        cst_ipi,
                                        enq_ipi,

                                        cst_icms,
                                        
                                        ds1.GetDecimal(ds1.GetOrdinal("aliq_icms")),
                                        ds1.GetDecimal(ds1.GetOrdinal("aliq_icms_redu")),
                                        cst_pis,
                                        cst_cofins,

                                        cfop_entrada,
                                        cfop_saida,

                                        modbc,
                                        ds1.GetDecimal(ds1.GetOrdinal("pcredsn")),
                                        ds1.GetDecimal(ds1.GetOrdinal("predbc")),

                                        modbcst,
                                        ds1.GetDecimal(ds1.GetOrdinal("pmvast")),
                                        ds1.GetDecimal(ds1.GetOrdinal("picmsst")),
                                        ds1.GetDecimal(ds1.GetOrdinal("predbcst")),
                                        ds1.GetDecimal(ds1.GetOrdinal("icms_pfcpst")),
                                        ds1.GetDecimal(ds1.GetOrdinal("aliq_pis")),
                                        ds1.GetDecimal(ds1.GetOrdinal("aliq_cofins")),

                                        desc_cst,
                                        ds1.GetBoolean(ds1.GetOrdinal("utilizar"))
                                        ));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The full exception text is shown and nothing is rethrown, so a caller cannot
                    // tell a failed read from a short table.
                    MessageBox.Show(ex.ToString());
                }
            }

            return ListImpPadrao;
        }
    }
}
