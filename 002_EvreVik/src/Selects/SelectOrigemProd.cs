/*
 * Loads the list of product origins from a web service or from the produto_origem table in
 * PostgreSQL, chosen by the global SharedVariables.apps.VersaoWeb flag. ListaOrigemProd keeps the
 * result in ListOrigemProd and returns it; it does not set the OrigemProd property. Database
 * errors go to classAuxiliarTelas first, and only when that returns false are they emailed and
 * shown in a message box.
 */
using EvreVik.ViewModel;
using Npgsql;
using SharedVariables;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;

namespace EvreVik.Selects
{
    public class SelectOrigemProd
    {
        public ObservableCollection<classOrigemProd> ListOrigemProd { get; set; }
        App app = Application.Current as App;
        Email.EnviaEmailSSL email = new Email.EnviaEmailSSL();
        global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();

        public event PropertyChangedEventHandler ChangedOrigemProd;

        ObservableCollection<classOrigemProd> myOrigemProd;

        /// <summary>
        /// Setting this raises ChangedOrigemProd only when Equals reports a different value. For a
        /// collection that means a different instance, so changing items inside the same collection
        /// raises nothing.
        /// </summary>
        public ObservableCollection<classOrigemProd> OrigemProd
        {
            get
            {
                return myOrigemProd;
            }

            set
            {
                if (!Equals(value, myOrigemProd))
                {
                    myOrigemProd = value;

                    ChangedOrigemProd?.Invoke(this, new PropertyChangedEventArgs("OrigemProd"));
                }
            }
        }

        public async Task<ObservableCollection<classOrigemProd>> ListaOrigemProd(string StrConn)
        {
            // In web mode the database is never opened and StrConn is ignored.
            if (SharedVariables.apps.VersaoWeb)
            {
                classWebServiceRestFull.classWebOrigemProd w_web = new classWebServiceRestFull.classWebOrigemProd();
                ListOrigemProd = new ObservableCollection<classOrigemProd>();
                ListOrigemProd = await w_web.ListaOrigemProd();

                return ListOrigemProd;
            }


            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
            {
                // Created before the try, so a failure mid-read still returns the rows added so
                // far, or an empty collection if Open fails.
                ListOrigemProd = new ObservableCollection<classOrigemProd>();
                try
                {
                    Conex1.Open();

                    // The description comes back prefixed with its code, so id 2 with descricao X
                    // yields "2 - X".
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand("SELECT id_codigo, (id_codigo || ' - ' || descricao) as descricao, explicacao " +
                                                                  "from produto_origem order by id_codigo", Conex1))
                    {
                        using (var ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // id_codigo is read as a 16-bit value, and a NULL in descricao
                                    // or explicacao makes GetString throw into the catch below.
                                    ListOrigemProd.Add(new classOrigemProd(ds1.GetInt16(ds1.GetOrdinal("id_codigo")),
                                                                           ds1.GetString(ds1.GetOrdinal("descricao")),
                                                                           ds1.GetString(ds1.GetOrdinal("explicacao"))));
                                }
                            }

                        }
                    }

                }
                catch (System.Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectOrigemProd - ListaOrigemProd()", ex.StackTrace.ToString());
                        MessageBox.Show(ex.ToString());
                    }
                }

                return ListOrigemProd;
            }
        }
    }
}
