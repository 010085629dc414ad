using Npgsql;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;

namespace ViewModel.Email
{
    public class SelectsEmailUser
    {
        EnviaEmailSSL e_email = new EnviaEmailSSL();
        classAuxiliarTelas Aux = new classAuxiliarTelas();
        ClassWebServiceRestFull.classWebConfigEmail w_web = new ClassWebServiceRestFull.classWebConfigEmail();

        public ObservableCollection<classUserEmailSenha> ListEmailUser { get; set; }

        public async Task<ObservableCollection<classUserEmailSenha>> ListaEmailUser(string StrConn, string TipoBusca, string Paramento)
        {
            if (SharedVariables.apps.VersaoWeb == true)
            {
                ListEmailUser = new ObservableCollection<classUserEmailSenha>();
                ListEmailUser = await w_web.ListaEmailUser(TipoBusca, Paramento);
                return ListEmailUser;
            }

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
            {

                try
                {
                    Conex1.Open();
                    string SQL = "";

                    // Any other TipoBusca leaves SQL empty.
                    switch (TipoBusca)
                    {
                        case "ID":
                            // The id is sent as text and cast in SQL, so a non-numeric Paramento
                            // makes the query fail rather than match nothing.
                            SQL = "SELECT ue.id_user, u.nome, ue.email, ue.senha from usuario_email ue, usuarios u where u.id = ue.id_user and ue.id_user = CAST(@id_user AS integer) order by nome";
                            break;

                        case "TODOS":
                            SQL = "SELECT ue.id_user, u.nome, ue.email, ue.senha from usuario_email ue, usuarios u where u.id = ue.id_user order by nome";
                            break;
                    }
                                        
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        if (TipoBusca == "ID")
                            Cmd1.Parameters.AddWithValue("id_user", (object)Paramento ?? DBNull.Value);

                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            ListEmailUser = new ObservableCollection<classUserEmailSenha>();

                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    int id_user = 0; string nome = ""; string email = ""; string senha = "";
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_user"))) { id_user = ds1.GetInt32(ds1.GetOrdinal("id_user")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("nome"))) { nome = ds1.GetString(ds1.GetOrdinal("nome")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("email"))) { email = ds1.GetString(ds1.GetOrdinal("email")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("senha"))) { senha = ds1.GetString(ds1.GetOrdinal("senha")); }

                                    ListEmailUser.Add(new classUserEmailSenha(id_user, nome, email, senha));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The error is mailed and shown only when MessagemErrosPostgres returns false.
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        e_email.EnviaErro("SelectsEmailUser ListaEmailUser()", ex.ToString());
                        MessageBox.Show("SelectsEmailUser ListaEmailUser()" + "\r\n\r\n" + ex.ToString(), "Sistema Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                }

                return ListEmailUser;
            }
        }
    }
}
