/*
 * Loads CST IPI codes from cst_ipi, narrowed by the TipoNFE argument, or from a web service when
 * SharedVariables.apps.VersaoWeb is set. The CST_IPI property is a separate holder that raises
 * ChangedCST_IPI when a different collection reference is assigned.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;

namespace EvreVik.Selects
{
    public class SelectCST_IPI
    {

        public event System.ComponentModel.PropertyChangedEventHandler ChangedCST_IPI;
        public ObservableCollection<EvreVik.ViewModel.classCST_IPI> ListCST_IPI { get; set; }

        private ObservableCollection<EvreVik.ViewModel.classCST_IPI> myCST_IPI;
        public ObservableCollection<EvreVik.ViewModel.classCST_IPI> CST_IPI
        {
            get { return myCST_IPI; }
            set
            {
                if (value != myCST_IPI)
                {
                    myCST_IPI = value; ChangedCST_IPI?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("CST_IPI"));
                }
            }
        }

        /// <summary>
        /// TipoNFE 0 keeps codes 0 to 49, 1 keeps codes above 49, and any other value keeps all
        /// codes. codigo is cast to integer for the comparison, so 05 counts as 5. The web path
        /// sends TipoNFE as text.
        /// </summary>
        public async Task<ObservableCollection<EvreVik.ViewModel.classCST_IPI>> ListaCST_IPI(string StrConn, int TipoNFE)
        {
            if(SharedVariables.apps.VersaoWeb)
            {
                classWebServiceRestFull.classWebCST_IPI w_web = new classWebServiceRestFull.classWebCST_IPI();
                ListCST_IPI = new ObservableCollection<EvreVik.ViewModel.classCST_IPI>();
                this.ListCST_IPI = await w_web.ListaCST_IPI(TipoNFE.ToString());
                return ListCST_IPI;
            }
            using (Npgsql.NpgsqlConnection Conex1 = new Npgsql.NpgsqlConnection(StrConn))
            {
                try
                {
                    string SQL;
                    if (TipoNFE == 0)
                    {
                        SQL = "SELECT * from cst_ipi where CAST(codigo as INTEGER) BETWEEN 0 and 49 order by codigo";
                    }
                    else if (TipoNFE == 1)
                    {
                        SQL = "SELECT * from cst_ipi where CAST(codigo as INTEGER) > 49 order by codigo";
                    }
                    else
                    {
                        SQL = "SELECT * from cst_ipi order by codigo";
                    }
                    Conex1.Open();
                    using (Npgsql.NpgsqlCommand Cmd1 = new Npgsql.NpgsqlCommand(SQL, Conex1))
                    {
                        using (Npgsql.NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                // The list is replaced only when rows come back. With no rows, or
                                // an error before this point, the method returns whatever
                                // ListCST_IPI already held, which is null on a new instance.
                                ListCST_IPI = new ObservableCollection<EvreVik.ViewModel.classCST_IPI>();
                                while (ds1.Read())
                                {
                                    ListCST_IPI.Add((new EvreVik.ViewModel.classCST_IPI(
                                    ds1.GetString(ds1.GetOrdinal("codigo")), ds1.GetString(ds1.GetOrdinal("descricao")))));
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
                        // Errors that Aux.MessagemErrosPostgres does not flag are reported, and
                        // the method still returns the list, possibly partly filled.
                        email.EnviaErro("SelectCST_IPI - ListaCST_IPI()", ex.ToString());
                    }
                }

                return ListCST_IPI;
            }
        }

        App app = Application.Current as App;
        EvreVik.Email.EnviaEmailSSL email = new EvreVik.Email.EnviaEmailSSL();
        global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();
    }
}
