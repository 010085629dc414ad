/*
 * Lists the cities of a state. When SharedVariables.apps.VersaoWeb is set they come from the web
 * service through classWebCidades; otherwise they come straight from the PostgreSQL cidades table.
 * Both BuscaCidades overloads share that switch, and the offline query of the second also requires
 * an exact nom_municipio match. Both store the result in ListCidades and return it. Neither
 * catches exceptions, so connection or read errors reach the caller.
 */
using EvreVik.classWebServiceRestFull;
using EvreVik.ViewModel;
using Npgsql;
using NpgsqlTypes;
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Threading.Tasks;
using System.Windows;

namespace EvreVik.Selects
{
    public class SelectCidades
    {
        public ObservableCollection<classCidades> ListCidades { get; set; }

        App app = Application.Current as App;

        /// <summary>
        /// Offline rows match est_ibge to UF and are sorted by nom_municipio; only the web branch
        /// actually awaits.
        /// </summary>
        public async Task<ObservableCollection<classCidades>> BuscaCidades(string StrConn, string UF)
        {
            classWebCidades w_web = new classWebCidades();

            if (SharedVariables.apps.VersaoWeb)
            {
                ListCidades = new ObservableCollection<classCidades>();
                ListCidades = await w_web.BuscaCidades(UF);
                return ListCidades;

            }
            else
            {
                using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
                {
                    Conex1.Open();

                    ListCidades = new ObservableCollection<classCidades>();

                        string Select = "SELECT * from cidades where est_ibge = @uf order by nom_municipio";

                        using (NpgsqlCommand Cmd1 = new NpgsqlCommand(Select, Conex1))
                        {
                            // NpgsqlDbType.Unknown sends the value untyped, so PostgreSQL infers
                            // its type from the est_ibge comparison; a null UF is sent as an empty
                            // string rather than DBNull.
                            Cmd1.Parameters.Add(new NpgsqlParameter("@uf", NpgsqlDbType.Unknown) { Value = UF ?? "" });

                            using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                            {
                                if (ds1.HasRows)
                                {
                                    while (ds1.Read())
                                    {
                                        // cod_ibge, nom_municipio, cod_estado and est_ibge are
                                        // read without null checks, so a NULL in any of them
                                        // throws out of the method.
                                        ListCidades.Add(new classCidades(ds1.GetInt32(ds1.GetOrdinal("cod_ibge")), ds1.GetString(ds1.GetOrdinal("nom_municipio")),
                                            ds1.GetInt32(ds1.GetOrdinal("cod_estado")), ds1.GetString(ds1.GetOrdinal("est_ibge"))));
                                    }
                                }
                            }
                        }

                    return ListCidades;
                }
             }
            
        }



        /// <summary>
        /// The offline query adds an equality test on nom_municipio, so only rows with exactly that
        /// name in state UF are returned, and an empty collection means no match.
        /// </summary>
        public async Task<ObservableCollection<classCidades>> BuscaCidades(string StrConn, string UF, string Cidade)
        {
            classWebCidades w_web = new classWebCidades();

            if (SharedVariables.apps.VersaoWeb)
            {
                ListCidades = new ObservableCollection<classCidades>();
                ListCidades = await w_web.BuscaCidades(UF);
                return ListCidades;

            }
            else
            {
                using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
                {
                    Conex1.Open();

                    ListCidades = new ObservableCollection<classCidades>();

                        string Select = "SELECT * from cidades where nom_municipio = @cidade and est_ibge = @uf order by nom_municipio";

                        using (NpgsqlCommand Cmd1 = new NpgsqlCommand(Select, Conex1))
                        {
                            // Both values are sent untyped, and null arguments become empty
                            // strings.
                            Cmd1.Parameters.Add(new NpgsqlParameter("@cidade", NpgsqlDbType.Unknown) { Value = Cidade ?? "" });
                            Cmd1.Parameters.Add(new NpgsqlParameter("@uf", NpgsqlDbType.Unknown) { Value = UF ?? "" });

                            using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                            {
                                if (ds1.HasRows)
                                {
                                    while (ds1.Read())
                                    {
                                        ListCidades.Add(new classCidades(ds1.GetInt32(ds1.GetOrdinal("cod_ibge")), ds1.GetString(ds1.GetOrdinal("nom_municipio")),
                                            ds1.GetInt32(ds1.GetOrdinal("cod_estado")), ds1.GetString(ds1.GetOrdinal("est_ibge"))));
                                    }
                                }
                            }
                        }

                    return ListCidades;
                }
             }
            
        }
    }
}
