/*
 * Loads CST ICMS codes from the cst_icms table, or from a web service when
 * SharedVariables.apps.VersaoWeb is set. ListaCST_ICMS picks its SQL from the regime code and a
 * search text and fills a new list on every call. The CST_ICMS property is a separate holder that
 * raises ChangedCST_ICMS when a different collection is assigned.
 */
using EvreVik.Enumeradores;
using EvreVik.ViewModel;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;

namespace EvreVik.Selects
{
    public class SelectCST_ICMS
    {

        public event System.ComponentModel.PropertyChangedEventHandler ChangedCST_ICMS;
        public String ERRO;
        public ObservableCollection<EvreVik.ViewModel.classCST_ICMS> ListCST_ICMS { get; set; }

        private ObservableCollection<EvreVik.ViewModel.classCST_ICMS> myCST_ICMS;
        public ObservableCollection<EvreVik.ViewModel.classCST_ICMS> CST_ICMS
        {
            get { return myCST_ICMS; }
            set
            {
                if (value != myCST_ICMS)
                {
                    // Fires only when the reference changes. Assigning the same collection again
                    // raises nothing, and adding or removing items never raises it.
                    myCST_ICMS = value; ChangedCST_ICMS?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("CST_ICMS"));
                }
            }
        }


        /// <summary>
        /// In web mode only Busca is sent; _CRT and StrConn are not used there.
        /// </summary>
        public async Task<ObservableCollection<EvreVik.ViewModel.classCST_ICMS>> ListaCST_ICMS(string StrConn, int _CRT, string Busca)
        {
            string ParamBusca = "";
            ListCST_ICMS = new ObservableCollection<classCST_ICMS>();
            if (SharedVariables.apps.VersaoWeb)
            {
                classWebServiceRestFull.classWebCST_ICMS w_web = new classWebServiceRestFull.classWebCST_ICMS();
                ListCST_ICMS = await w_web.ListaCST_ICMS(Busca);
                return ListCST_ICMS;
            }

            using (Npgsql.NpgsqlConnection Conex1 = new Npgsql.NpgsqlConnection(StrConn))
            {
                string SQL = "";
                try
                {
                    Conex1.Open();
                    // Regime_Normal lists active codes with use N or T. Simples_Nacional lists
                    // active use-S codes whose cst, cast to integer, is above 90. Any other regime
                    // lists all active codes and ignores Busca. For example, Busca 10 under
                    // Regime_Normal matches cst exactly 10 or a descricao containing 10, and
                    // PostgreSQL LIKE is case-sensitive.
                    if (_CRT == (int)ClassEnum.CRT.Regime_Normal)
                        SQL = "SELECT * from cst_icms where situacao='A'and (cst=@busca or descricao like @buscaLike) and (uso='N' or uso='T') order by cst";
                    else if (_CRT == (int)ClassEnum.CRT.Simples_Nacional && _CRT != 0)
                        SQL = "SELECT * from cst_icms where situacao='A' and (cst=@busca or descricao like @buscaLike) and (uso='S') and CAST(cst AS INTEGER) > 90 order by cst";
                    else
                        SQL = "SELECT * from cst_icms where situacao='A' order by cst";


                    using (Npgsql.NpgsqlCommand Cmd1 = new Npgsql.NpgsqlCommand(SQL, Conex1))
                    {
                        // Parameters are bound only for the two filtered queries. A null Busca
                        // becomes an empty exact match and the pattern %%, which matches every
                        // non-null descricao, so the filter then keeps all rows of the chosen use.
                        if (SQL.Contains("@busca"))
                        {
                            Cmd1.Parameters.AddWithValue("busca", Busca ?? "");
                            Cmd1.Parameters.AddWithValue("buscaLike", "%" + Busca + "%");
                        }
                        using (Npgsql.NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {

                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    string desc_uso = "";
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("desc_uso")))
                                        desc_uso = ds1.GetString(ds1.GetOrdinal("desc_uso"));
                                    // The display text joins code and description: cst 10 with
                                    // descricao X gives "10 - X". desc_uso may be NULL and becomes
                                    // empty, while the other columns are read without NULL checks.
                                    ListCST_ICMS.Add(new EvreVik.ViewModel.classCST_ICMS(
                                    ds1.GetString(ds1.GetOrdinal("cst")),
                                    ds1.GetString(ds1.GetOrdinal("cst")) + " - " + ds1.GetString(ds1.GetOrdinal("descricao")),
                                   ds1.GetBoolean(ds1.GetOrdinal("pdv")),
                                   ds1.GetString(ds1.GetOrdinal("uso")),
                                   ds1.GetString(ds1.GetOrdinal("situacao")),
                                   ds1.GetBoolean(ds1.GetOrdinal("ex_sublimite")),
                                   desc_uso
                                   ));
                                }
                            }
                        }
                    }


                }
                catch (Exception ex)
                {
                    // Unflagged errors are reported by email and shown in a MessageBox, and rows
                    // read before the failure stay in the returned list.
                    if (Aux.MessagemErrosPostgres(ex.ToString()))
                    {

                    }
                    else
                    {
                        email.EnviaErro("SelectNotaNFCe - BuscaNFCeCab()", "\r\n\r\n" + ex.ToString());
                        MessageBox.Show(ex.ToString());
                    }
                }

                return ListCST_ICMS;
            }
        }

        App app = Application.Current as App;
        EvreVik.Email.EnviaEmailSSL email = new EvreVik.Email.EnviaEmailSSL();
        global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();
    }
}
