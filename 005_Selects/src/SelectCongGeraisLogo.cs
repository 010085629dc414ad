/*
 * Loads the logo image as a one-item collection of classConfigGeral_Logo. When apps.VersaoWeb is
 * set, the bytes come from the web service. Otherwise they come from the logo column of the
 * config_gerais row with id 1 in PostgreSQL. Database errors that Aux.MessagemErrosPostgres does
 * not accept are emailed, and the method then returns whatever ListLogo holds.
 */
using System;
using System.Collections.ObjectModel;
using ViewModel;
using ViewModel.ClassWebServiceRestFull;
using Npgsql;
using System.Data;
using ViewModel.Email;
using SharedVariables;
using System.Threading.Tasks;

namespace Selects
{
    public class SelectCongGeraisLogo
    {
        ClassUpdate SQL = new ClassUpdate();
        EnviaEmailSSL email = new EnviaEmailSSL();        
        classAuxiliarTelas Aux = new classAuxiliarTelas();

        classWebConfigGerais w_web      = new classWebConfigGerais();

        public ObservableCollection<classConfigGeral_Logo>
                      ListLogo
        { get; set; }

        public async Task<ObservableCollection<classConfigGeral_Logo>>
               ListaGerais(string StrCnn)
        {
        // The web branch returns before any connection is opened, so StrCnn is not used there.
        if (apps.VersaoWeb)
        {
            ListLogo = new ObservableCollection<classConfigGeral_Logo>();

            byte[] myByteArray = await w_web.SelectLogoMarca();

            ListLogo.Add(new classConfigGeral_Logo(myByteArray));

            return ListLogo;
        }
        using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
        {
            try
            {
                Conex1.Open();

              string SQL = "SELECT logo from config_gerais where id = '1'";

                using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                {
                    ListLogo = new ObservableCollection<classConfigGeral_Logo>();
                    // If no row matches, the cast yields null and that null is wrapped. A NULL
                    // logo arrives as DBNull and the cast throws, leaving ListLogo as the empty
                    // collection created just above.
                    ListLogo.Add(new classConfigGeral_Logo((byte[])Cmd1.ExecuteScalar()));
                    using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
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
                if (!Aux.MessagemErrosPostgres(ex.ToString()))
                {
                    // Exceptions whose text mentions System.DBNull, such as a NULL logo, are not
                    // emailed.
                    if (!ex.ToString().Contains("System.DBNull"))
                        email.EnviaErro("SelectCongGeraisLogo - ListaGerais()", ex.ToString());
                }
            }
        }
        // If opening the connection fails, ListLogo is never reassigned, so the value from an
        // earlier call is returned, or null on the first call.
        return ListLogo;
        }

    }
}
