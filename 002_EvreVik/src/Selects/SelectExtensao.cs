/*
 * Loads the list of file extensions and keeps it in the ListExtensao property. In web mode the
 * list comes from the web service client. Otherwise it is read from the PostgreSQL table
 * extensao_arq through Npgsql, ordered by extension. A database error goes to a helper, which
 * decides whether the error is also reported by email.
 */
using EvreVik.classWebServiceRestFull;
using EvreVik.Email;
using EvreVik.ViewModel;
using Npgsql;
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;

namespace EvreVik.Selects
{
    public class SelectExtensao
    {
        /// <summary>
        /// Backing store for ListExtensao; it stays null until a database read finds rows or the
        /// web call returns a collection.
        /// </summary>
        private ObservableCollection<classExtArquivos> myListExtensao;
        private App app = Application.Current as App;
        private EnviaEmailSSL email = new EnviaEmailSSL();
        private global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();

        public ObservableCollection<classExtArquivos> ListExtensao
        {
            get { return myListExtensao; }
            set { myListExtensao = value; }
        }

        public async Task<ObservableCollection<classExtArquivos>> ListaExtensao(string StrCnn)
        {
            classWebExtAquivo w_web = new classWebExtAquivo();
            // In web mode the connection string is ignored and the web client's collection is
            // returned as it is.
            if (SharedVariables.apps.VersaoWeb)
            {
                ListExtensao = new ObservableCollection<classExtArquivos>();
                ListExtensao = await w_web.ListaExtensao();
                return ListExtensao;
            }
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    string SQL = "SELECT * from extensao_arq order by extensao";
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (var ds1 = Cmd1.ExecuteReader())
                        {
                            // The list is replaced only when rows exist. With no rows, or when the
                            // open or query fails, the method returns whatever ListExtensao held
                            // before, which is null on a fresh instance.
                            if (ds1.HasRows)
                            {
                                ListExtensao = new ObservableCollection<classExtArquivos>();
                                while (ds1.Read())
                                {
                                    ListExtensao.Add(new classExtArquivos(ds1.GetInt32(ds1.GetOrdinal("id")), ds1.GetString(ds1.GetOrdinal("extensao"))));
                                }
                            }
                        }
                    }
                }
                catch (Exception Ex)
                {
                    // The exception text is emailed only when the helper returns false for it.
                    if (!Aux.MessagemErrosPostgres(Ex.ToString()))
                        email.EnviaErro("SelectExtensao - ListaExtensao()", Ex.ToString());
                }
            }
            return ListExtensao;
        }
    }
}
