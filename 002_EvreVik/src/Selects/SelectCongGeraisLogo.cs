/*
 * Reads the logo bytes of the config_gerais row with id 1, or gets them from the web service when
 * SharedVariables.apps.VersaoWeb is set. The bytes are wrapped in a one-item list that is stored
 * in ListLogo and returned.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using ViewModel;

namespace EvreVik.Selects
{
    public class SelectCongGeraisLogo
    {
        public ObservableCollection<global::ViewModel.classConfigGeral_Logo> ListLogo { get; set; }
        public async Task<ObservableCollection<global::ViewModel.classConfigGeral_Logo>> ListaGerais(string StrCnn)
        {
            if (SharedVariables.apps.VersaoWeb)
            {
                // The web path adds exactly one entry, whatever bytes the service returns.
                ListLogo = new ObservableCollection<global::ViewModel.classConfigGeral_Logo>();
                var myByteArray = await w_web.SelectLogoMarca();
                ListLogo.Add(new global::ViewModel.classConfigGeral_Logo(myByteArray));
                return ListLogo;
            }
            using (Npgsql.NpgsqlConnection Conex1 = new Npgsql.NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();

                    ListLogo = new ObservableCollection<global::ViewModel.classConfigGeral_Logo>();
                    using (Npgsql.NpgsqlCommand Cmd1 = new Npgsql.NpgsqlCommand("SELECT logo from config_gerais where id = '1'", Conex1))
                    {


                        // ExecuteScalar gives the logo of the first matching row. A NULL logo
                        // comes back as DBNull, the cast throws, and nothing is added. If no row
                        // matches, the result is null, so an entry with null bytes is added.
                        ListLogo.Add(new global::ViewModel.classConfigGeral_Logo((byte[])Cmd1.ExecuteScalar()));

                        using (Npgsql.NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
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
                        // The failed cast of a NULL logo mentions System.DBNull in its text, so it
                        // is not reported, and the empty list is returned.
                        if (!ex.ToString().Contains("System.DBNull"))
                            email.EnviaErro("SelectCongGeraisLogo - ListaGerais()", ex.ToString());
                    }
                }
            }

            return ListLogo;
        }

        ClassUpdate SQL = new ClassUpdate();
        EvreVik.Email.EnviaEmailSSL email = new EvreVik.Email.EnviaEmailSSL();
        global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();
        global::ViewModel.ClassWebServiceRestFull.classWebConfigGerais w_web = new global::ViewModel.ClassWebServiceRestFull.classWebConfigGerais();

    }
}
