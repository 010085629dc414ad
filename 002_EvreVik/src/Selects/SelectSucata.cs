/*
 * Returns the estoque_sucata rows, joined to their produto_cad product, whose code or description
 * matches a search text. When SharedVariables.apps.VersaoWeb is set,
 * classWebEstoque.ListaSucataDescarte does the search and StrConn is ignored. Otherwise the method
 * queries PostgreSQL directly and builds one classSucataDescarte per row.
 */
using EvreVik.classWebServiceRestFull;
using Npgsql;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using ViewModel;

namespace EvreVik.Selects
{
    public class SelectSucata
    {
        App app = Application.Current as App;

        public ObservableCollection<classSucataDescarte> ListSucata { get; set; }

        /// <summary>
        /// The database path has no await, so the open, query and read all run on the calling
        /// thread before the returned task completes.
        /// </summary>
        public async Task<ObservableCollection<classSucataDescarte>> ListaSucata(string StrConn, string Busca)
        {
            classWebEstoque wEstoque = new classWebEstoque();

            if (SharedVariables.apps.VersaoWeb)
            {
                ListSucata = new ObservableCollection<classSucataDescarte>();
                ListSucata = await wEstoque.ListaSucataDescarte(Busca);

                return ListSucata;
            }
            
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
            {
                Conex1.Open();

                ListSucata = new ObservableCollection<classSucataDescarte>();

                string Select = "select s.*, p.codigo, p.descricao, p.unid_uso, p.ax_padrao " +
                                "from estoque_sucata s, produto_cad p " +
                                "where p.id_prod = s.id_prod and (p.codigo like @BuscaIni or p.descricao like @BuscaMeio)";
                using (NpgsqlCommand Cmd1 = new NpgsqlCommand(Select, Conex1))
                {
                    // Busca goes in as a parameter, not as SQL text. For Busca "12", the code must
                    // start with 12 ("12%") or the description must contain 12 ("%12%").
                    // PostgreSQL LIKE is case-sensitive.
                    Cmd1.Parameters.AddWithValue("BuscaIni", Busca + "%");
                    Cmd1.Parameters.AddWithValue("BuscaMeio", "%" + Busca + "%");

                    NpgsqlDataReader ds1 = Cmd1.ExecuteReader();

                    if (ds1.HasRows)
                    {
                        while (ds1.Read())
                        {
                            // Columns are looked up by name. A NULL in any of them makes the typed
                            // getter throw, and with no catch here the exception leaves the
                            // method.
                            ListSucata.Add(new classSucataDescarte(ds1.GetInt32(ds1.GetOrdinal("id")),
                                                                   ds1.GetInt32(ds1.GetOrdinal("id_prod")),
                                                                   ds1.GetString(ds1.GetOrdinal("codigo")),
                                                                   ds1.GetString(ds1.GetOrdinal("descricao")),
                                                                   ds1.GetDecimal(ds1.GetOrdinal("qtd")),
                                                                   ds1.GetString(ds1.GetOrdinal("unid_uso")),
                                                                   ds1.GetInt32(ds1.GetOrdinal("id_user")),
                                                                   ds1.GetDateTime(ds1.GetOrdinal("data")),
                                                                   ds1.GetInt32(ds1.GetOrdinal("ax_padrao"))));
                        }
                    }
                    ds1.Close();
                }
                return ListSucata;
            }
        }
    }

}
