/*
 * Reads the phone numbers stored for one id_clifor and turns them into view-model items, each
 * carrying a 16x16 icon chosen by phone type. In web mode the numbers come from the web service;
 * otherwise they are read from PostgreSQL. A second method checks whether a given number already
 * exists for that id and returns its id_fone. Each method opens its own connection per call.
 * Exceptions go to the shared helper, and when it returns false they are emailed and shown in a
 * message box.
 */
using EvreVik.classWebServiceRestFull;
using EvreVik.Email;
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
    public class SelectFone
    {
        private App app = Application.Current as App;
        private EnviaEmailSSL email = new EnviaEmailSSL();
        private global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();

        /// <summary>
        /// Replaced with a fresh collection at the start of every ListaFone call, so results from
        /// earlier calls are never merged with new ones.
        /// </summary>
        public ObservableCollection<global::ViewModel.classFone> ListFone { get; set; }

        public async Task<ObservableCollection<global::ViewModel.classFone>> ListaFone(string StrConn, int id_clifor, int codtipofone)
        {
            // A codtipofone of -1 or lower adds no type filter, so every phone type for the id is
            // returned. A value of 0 or higher restricts the query to that type; for example, 3
            // appends " and codtipofone = '3'".
            string str_codtipofone = ""; if (codtipofone > -1) str_codtipofone = " and codtipofone = '" + codtipofone.ToString() + "'";
            ListFone = new ObservableCollection<global::ViewModel.classFone>();

            classWebFone w_Fone = new classWebFone();

            // In web mode the same id and type code are forwarded to the web client, and its
            // collection replaces ListFone.
            if (SharedVariables.apps.VersaoWeb)
            {
                ListFone = new ObservableCollection<global::ViewModel.classFone>();
                ListFone = await w_Fone.ListaFone(id_clifor, codtipofone);
                return ListFone;
            }

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
            {
                try
                {
                    Conex1.Open();

                    // The join condition on empresa_setores keeps only phones whose f_setor
                    // matches a sector row. Rows come back ordered by contact name.
                    string SQL = "SELECT id_fone, id_clifor, codtipofone, ddd, numerofone, f_contato, f_setor, s.setor " +
                        " from clifor_fone f, empresa_setores s " +
                        " where f.f_setor = s.id_setor and id_clifor ='" + id_clifor.ToString() + "' " + str_codtipofone +
                        " order by f_contato";
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (var ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    int f_setor = 0; string setor = "";
                                    System.Windows.Media.Imaging.BitmapImage Icon = null;
                                    // Type codes 0 to 5 each map to one icon resource. Any other
                                    // code leaves Icon null, and the phone is still added to the
                                    // list.
                                    switch (ds1.GetInt32(ds1.GetOrdinal("codtipofone")))
                                    {
                                        case 0: Icon = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"/Icons;component/Imagens_16x16/residencial_16x16.png", UriKind.RelativeOrAbsolute)); break;
                                        case 1: Icon = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"/Icons;component/Imagens_16x16/fixo_16x16.png", UriKind.RelativeOrAbsolute)); break;
                                        case 2: Icon = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"/Icons;component/Imagens_16x16/industria_16x16.png", UriKind.RelativeOrAbsolute)); break;
                                        case 3: Icon = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"/Icons;component/Imagens_16x16/whatsapp_16x16.png", UriKind.RelativeOrAbsolute)); break; 
                                        case 4: Icon = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"/Icons;component/Imagens_16x16/viber_16x16.png", UriKind.RelativeOrAbsolute)); break; 
                                        case 5: Icon = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"/Icons;component/Imagens_16x16/telegram_16x16.png", UriKind.RelativeOrAbsolute)); break; 
                                    }
                                    // f_setor and setor fall back to 0 and an empty string when
                                    // the column is NULL. ddd, numerofone and f_contato are read
                                    // without that check.
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("f_setor"))) f_setor = ds1.GetInt32(ds1.GetOrdinal("f_setor"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("setor"))) setor = ds1.GetString(ds1.GetOrdinal("setor"));
                                    ListFone.Add(new global::ViewModel.classFone(ds1.GetInt32(ds1.GetOrdinal("id_fone")), ds1.GetInt32(ds1.GetOrdinal("id_clifor")), ds1.GetInt32(ds1.GetOrdinal("codtipofone")), ds1.GetString(ds1.GetOrdinal("ddd")), ds1.GetString(ds1.GetOrdinal("numerofone")), ds1.GetString(ds1.GetOrdinal("f_contato")), f_setor, setor, Icon));
                                    Icon = null;
                                }
                            }
                        }
                    }
                }
                catch (Exception Ex)
                {
                    if (!Aux.MessagemErrosPostgres(Ex.ToString()))
                    {
                        email.EnviaErro("SelectFone ListaFone()", Ex.ToString());
                        MessageBox.Show("SelectFone ListaFone()" + "\r\n\r\n" + Ex.ToString(), "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
                // If the read fails partway, the rows added before the exception stay in ListFone,
                // so the caller can receive a partial list.
                return ListFone;
            }
        }

        /// <summary>
        /// Returns the id_fone of the row whose numerofone equals fone exactly for the given
        /// id_clifor. It returns 0 when nothing matches or the query fails. This method has no
        /// web-mode branch. When several rows match, the loop keeps the last one read.
        /// </summary>
        public async Task<int> VerificaFoneExiste(string StrConn, int id_clifor, string fone)
        {
            int id_fone = 0;
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
            {
                try
                {
                    Conex1.Open();

                    string SQL = "SELECT id_fone " +
                        " from clifor_fone f where f.numerofone = @fone and id_clifor='" + id_clifor.ToString() + "'";
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        // A null fone is sent as an empty string, so the parameter value is never
                        // null.
                        Cmd1.Parameters.AddWithValue("fone", fone ?? "");
                        using (var ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    id_fone = ds1.GetInt32(ds1.GetOrdinal("id_fone"));
                                }
                            }
                        }
                    }
                }
                catch (Exception Ex)
                {
                    if (!Aux.MessagemErrosPostgres(Ex.ToString()))
                    {
                        email.EnviaErro("SelectFone VerificaFoneExiste()", Ex.ToString());
                        MessageBox.Show("SelectFone VerificaFoneExiste()" + "\r\n\r\n" + Ex.ToString(), "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
                return id_fone;
            }
        }
    }
}
