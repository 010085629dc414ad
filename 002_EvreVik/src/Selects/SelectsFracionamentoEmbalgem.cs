/*
 * Reads the package fractioning entries stored in produto_fracion_barra: the quantity for one
 * barcode, a searchable listing joined to produto_cad, and the highest id. Each method opens its
 * own connection from the given string, and the connection is disposed when the method returns.
 * The two lookups pass errors to Aux.MessagemErrosPostgres; only when it returns false do they
 * email the error and show a dialog. BuscaMaxId only emails the error and writes it to the
 * console. Failures and misses come back as 0 or an empty or partly filled list, not as
 * exceptions.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using EvreVik.Email;
using EvreVik.ViewModel;
using Npgsql;

namespace EvreVik.Selects
{
    public class SelectsFracionamentoEmbalgem
    {
        App app = Application.Current as App;
        global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();
        EnviaEmailSSL e_email = new EnviaEmailSSL();

        /// <summary>
        /// Recreated at the start of every BuscaTabelaFracionamento call, before the try, so even a
        /// failed call returns a fresh collection.
        /// </summary>
        ObservableCollection<ClassFracionEmbalagem> _ListFracEmbalagem;
        public ObservableCollection<ClassFracionEmbalagem> ListFracEmbalagem { get => _ListFracEmbalagem; set => _ListFracEmbalagem = value; }

        public async Task<decimal> BuscaValorFracionamento(string StrConn, string Barra)
        {
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
            {
                try
                {
                    Conex1.Open();
                    string SQL = "";

                    // The barcode must match exactly, and a null Barra is sent as an empty string.
                    // There is no ORDER BY, so if several rows share a barcode, the row returned
                    // is whichever one the server yields first.
                    SQL = "select * from produto_fracion_barra where barra = @barra;";

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        Cmd1.Parameters.AddWithValue("@barra", Barra ?? "");
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {

                                    // Returns from inside the loop, so only the first row is used.
                                    // A NULL qtd makes GetDecimal throw, and the method ends in
                                    // the catch and returns 0.
                                    return ds1.GetDecimal(ds1.GetOrdinal("qtd"));
                                }

                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // When MessagemErrosPostgres returns true, the email and dialog are skipped.
                    // Either way, execution falls through to return 0.
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        e_email.EnviaErro("SelectPetGrupo BuscaValorFracionamento()", ex.ToString());
                        MessageBox.Show("SelectPetGrupo BuscaValorFracionamento()" + "\r\n" + "\r\n" + ex.ToString(), "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);

                    }

                }
                // No match, a null barcode and an error all give 0, so callers cannot tell these
                // cases apart.
                return 0;
            }
        }

        public async Task<ObservableCollection<ClassFracionEmbalagem>> BuscaTabelaFracionamento(string StrConn, string Busca)
        {
            ListFracEmbalagem = new ObservableCollection<ClassFracionEmbalagem>();
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
            {
                try
                {
                    Conex1.Open();
                    string SQL = "";

                    // A null or empty search lists every fractioning entry that has a matching
                    // product, sorted by barcode, code and description.
                    if (string.IsNullOrEmpty(Busca))
                    {
                        SQL = "select f.*, p.codigo, p.descricao, p.unid_uso from produto_fracion_barra f, produto_cad p where f.id_prod = p.id_prod order by barra, codigo, descricao";
                    }
                    else
                    {
                        // Barcode and code match as prefixes, while the description matches
                        // anywhere. For example, Busca "12" binds "12%" and "%12%". PostgreSQL
                        // LIKE is case-sensitive. Because this is an inner join, entries whose
                        // id_prod has no produto_cad row never appear.
                        SQL = "select f.*, p.codigo, p.descricao, p.unid_uso from produto_fracion_barra f, produto_cad p where f.id_prod = p.id_prod and (f.barra LIKE @busca_inicio or p.codigo like @busca_inicio or p.descricao like @busca_meio) order by barra, codigo, descricao";
                    }

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        if (!string.IsNullOrEmpty(Busca))
                        {
                            Cmd1.Parameters.AddWithValue("@busca_inicio", Busca + "%");
                            Cmd1.Parameters.AddWithValue("@busca_meio", "%" + Busca + "%");
                        }
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // A NULL in codigo, descricao, barra, qtd or unid_uso makes
                                    // the typed getter throw and ends the read. Rows added before
                                    // that point stay in the returned list.
                                    ListFracEmbalagem.Add(new ClassFracionEmbalagem(ds1.GetInt32(ds1.GetOrdinal("id")), ds1.GetInt32(ds1.GetOrdinal("id_prod")), ds1.GetString(ds1.GetOrdinal("codigo")), ds1.GetString(ds1.GetOrdinal("descricao")), ds1.GetString(ds1.GetOrdinal("barra")), ds1.GetDecimal(ds1.GetOrdinal("qtd")), ds1.GetString(ds1.GetOrdinal("unid_uso"))));
                                }

                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        e_email.EnviaErro("SelectsFracionamentoEmbalgem BuscaValorFracionamento()", ex.ToString());
                        MessageBox.Show("SelectsFracionamentoEmbalgem BuscaValorFracionamento()" + "\r\n" + "\r\n" + ex.ToString(), "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);

                    }

                }
                return ListFracEmbalagem;
            }
        }

        /// <summary>
        /// For ids 3 and 7 this returns 7. On an empty table MAX yields one NULL row, GetInt32
        /// throws, and the catch leads to 0, the same result as a connection error.
        /// </summary>
        public int BuscaMaxId(string StrCnn)
        {
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    string SQL = "";

                    SQL = "SELECT Max(id) as id from produto_fracion_barra;";

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    return ds1.GetInt32(ds1.GetOrdinal("id"));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    e_email.EnviaErro("SelectsFracionamentoEmbalgem - BuscaMaxId()", ex.ToString());
                    Console.WriteLine(ex.ToString());
                }
                return 0;
            }
        }

    }


}
