/*
 * Loads every CST PIS/COFINS code from cst_pis_cofins in codigo order, or from a web service when
 * SharedVariables.apps.VersaoWeb is set. The CST_PIS_COFINS property stores a separate collection
 * and raises ChangedCST_PIS_COFINS only when a different reference is assigned.
 */
using EvreVik.ViewModel;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace EvreVik.Selects
{
    public class SelectCST_PIS_COFINS
    {
        private ObservableCollection<EvreVik.ViewModel.classCST_PIS_COFINS> myCST_PIS_COFINS;
        public ObservableCollection<EvreVik.ViewModel.classCST_PIS_COFINS> ListCST_PIS_COFINS { get; set; }

        public event System.ComponentModel.PropertyChangedEventHandler ChangedCST_PIS_COFINS;
        public ObservableCollection<EvreVik.ViewModel.classCST_PIS_COFINS> CST_PIS_COFINS
        {
            get { return myCST_PIS_COFINS; }
            set
            {
                if (value != myCST_PIS_COFINS)
                {
                    myCST_PIS_COFINS = value; ChangedCST_PIS_COFINS?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("CST_PIS_COFINS"));
                }
            }
        }
        /// <summary>
        /// Takes no filter, and on the web path the service's list becomes the property value as
        /// returned.
        /// </summary>
        public async Task<ObservableCollection<EvreVik.ViewModel.classCST_PIS_COFINS>> ListaCST_PIS_COFINS(string StrConn)
        {
            if(SharedVariables.apps.VersaoWeb)
            {
                classWebServiceRestFull.classWebCST_PIS_COFINS webAx = new classWebServiceRestFull.classWebCST_PIS_COFINS();
                ListCST_PIS_COFINS  =new ObservableCollection< classCST_PIS_COFINS >();
                ListCST_PIS_COFINS = await webAx.ListaCST_PIS_COFINS();
                return ListCST_PIS_COFINS;
            }
            using (Npgsql.NpgsqlConnection Conex1 = new Npgsql.NpgsqlConnection(StrConn))
            {
                try
                {
                    Conex1.Open();
                    using (Npgsql.NpgsqlCommand Cmd1 = new Npgsql.NpgsqlCommand("SELECT * from cst_pis_cofins order by codigo", Conex1))
                    {
                        using (Npgsql.NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                // A new list is made only when the query returns rows. An empty
                                // table, or an error before this point, leaves ListCST_PIS_COFINS
                                // as it was, null on a new instance, and that value is returned.
                                ListCST_PIS_COFINS = new ObservableCollection<EvreVik.ViewModel.classCST_PIS_COFINS>();
                                while (ds1.Read())
                                {
                                    ListCST_PIS_COFINS.Add((new EvreVik.ViewModel.classCST_PIS_COFINS(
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
                        // The label passed to EnviaErro already carries the exception text, and
                        // the same text is passed again as the second argument.
                        e_email.EnviaErro("SelectCST_PIS_COFINS ListaCST_PIS_COFINS()\r\n\r\n" + ex.ToString(), ex.ToString());
                    }
                }

                return ListCST_PIS_COFINS;
            }
        }

        App app = System.Windows.Application.Current as App;
        EvreVik.Email.EnviaEmailSSL e_email = new EvreVik.Email.EnviaEmailSSL();
        global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();
    }
}
