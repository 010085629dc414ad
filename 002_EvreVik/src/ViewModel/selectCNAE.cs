/*
 * Looks up CNAE records in one of two ways. When SharedVariables.apps.VersaoWeb is true, the
 * request goes to the classWebCNAE service. Otherwise the cnae table is read over a direct
 * PostgreSQL connection. Each method stores its result in a public property and returns it. Errors
 * are passed to Aux.MessagemErrosPostgres and emailed only when it returns false; no message box
 * is shown.
 */
using EvreVik.Email;
using EvreVik.classWebServiceRestFull;
using Npgsql;
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Threading.Tasks;
using System.Windows;

namespace EvreVik.ViewModel
{
    public class SelectCNAE
    {
        App app = Application.Current as App;
        classWebCNAE wCNAE = new classWebCNAE();
        public ObservableCollection<classCNAE> ListCNAE { get; set; }
        public ObservableCollection<classCNAE> ListRamoAtividade { get; set; }
        EnviaEmailSSL email = new EnviaEmailSSL();
        global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();

        public async Task<ObservableCollection<classCNAE>> ListaCNAE(string StrCnn, string Pesquisa)
        {
            ListCNAE = new ObservableCollection<classCNAE>();
            // In the web version StrCnn is ignored and the service's collection replaces the empty
            // one created above.
            if (SharedVariables.apps.VersaoWeb == true)
            {
                ListCNAE = await wCNAE.ListaCNAE(Pesquisa);
                return ListCNAE;
            }
            
            using NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn);
            try
            {
                
                string SQL = "";
               
                // The connection opens before the query is chosen, so a connection failure returns
                // the empty list.
                Conex1.Open();
                if (Pesquisa.Equals("SEM_BUSCA"))
                {
                    SQL = "SELECT * from cnae where  id > 0 and ativo = true order by id  limit 50";
                }
                else if (Pesquisa.Equals("TODOS"))
                {
                    SQL = "SELECT * from cnae where id > 0  order by ativo desc, id limit 50";
                }
                else
                {
                    SQL = "SELECT * from cnae where descricao like upper(@Pesquisa)  and id > 0 order by id limit 50";
                }


                using NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1);
                // The parameter is added for all three queries, although only the search query
                // refers to it.
                Cmd1.Parameters.AddWithValue("Pesquisa", Pesquisa + "%");
                using NpgsqlDataReader ds1 = Cmd1.ExecuteReader();
                if (ds1.HasRows)
                {
                    while (ds1.Read())
                    {
                        ListCNAE.Add(new classCNAE(
                            ds1.GetInt32(ds1.GetOrdinal("id")),
                            ds1.GetString(ds1.GetOrdinal("descricao")),
                            ds1.GetBoolean(ds1.GetOrdinal("ativo")))
                            );
                    }
                }
                
            }
            catch (Exception ex)
            {
                if (!Aux.MessagemErrosPostgres(ex.ToString()))
                {
                    email.EnviaErro("SelectCNAE - ListaCNAE()", ex.ToString());
                }
            }

            return ListCNAE;
        }

        /// <summary>
        /// A positive Id_CNAE fetches that one record whether active or not; otherwise only active
        /// records are returned, matched with a contains pattern, so "agri" becomes "%agri%".
        /// </summary>
        public async Task<ObservableCollection<classCNAE>> ListaRamoAtividade(string StrCnn, string BuscaText, int Id_CNAE)
        {
            if(SharedVariables.apps.VersaoWeb == true)
            {
                ListRamoAtividade = new ObservableCollection<classCNAE>();
                ListRamoAtividade = await wCNAE.ListaRamoAtividade(BuscaText,Id_CNAE.ToString());
                return ListRamoAtividade;
            }
            using NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn);
            try
            {
                Conex1.Open();
                string Select = "";
                if(Id_CNAE > 0)
                {
                    // The integer id is written into the SQL as a quoted literal, for example
                    // '12', which the server compares with id.
                    Select = "SELECT * from cnae where id ='" + Id_CNAE.ToString() +"' and id > 0 order by id, descricao ";
                }
                else
                {
                    Select = "SELECT * from cnae where descricao like @BuscaText and id > 0 and ativo = true order by id, descricao ";
                }
                // The property is replaced only after Open succeeds. If opening fails, the method
                // returns the list from the previous call, or null on the first call.
                ListRamoAtividade = new ObservableCollection<classCNAE>();
                using NpgsqlCommand Cmd1 = new NpgsqlCommand(Select, Conex1);
                Cmd1.Parameters.AddWithValue("BuscaText", "%" + BuscaText + "%");
                using NpgsqlDataReader ds1 = Cmd1.ExecuteReader();
                {
                    if (ds1.HasRows)
                    {
                        while (ds1.Read())
                        {
                            ListRamoAtividade.Add(new classCNAE(
                                ds1.GetInt32(ds1.GetOrdinal("id")),
                                ds1.GetString(ds1.GetOrdinal("descricao")),
                                ds1.GetBoolean(ds1.GetOrdinal("ativo"))));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (!Aux.MessagemErrosPostgres(ex.ToString()))
                {
                    email.EnviaErro("SelectCNAE - ListaRamoAtividade()", ex.ToString());
                }
            }

            // Returns the property instance, shared with any caller that kept an earlier
            // reference.
            return ListRamoAtividade;
        }

    }
}
