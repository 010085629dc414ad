/*
 * Reads pet registrations from a PostgreSQL database, both for a search list and for an id lookup.
 * BuscaCadPet runs one joined query filtered by a search text on the owner's name or tax number.
 * It turns each row into a ClassPetListCad and stores the result in ListCadPet, which every call
 * replaces. BuscaMaxId returns the highest pet id. Both methods open their own connection from the
 * given string and close it on exit, and they pass any exception text to Aux.MessagemErrosPostgres
 * before reporting it any further.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Windows;
using EvreVik.Email;
using EvreVik.ViewModel;
using Npgsql;

namespace EvreVik.Selects
{
    public class SelectPetListCad
    {
        private App app = Application.Current as App;
        /// <summary>
        /// Decides whether a database exception is reported further: when its MessagemErrosPostgres
        /// returns true, neither the e-mail nor the message is sent.
        /// </summary>
        private global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();
        /// <summary>
        /// Sends the error reports from both catch blocks.
        /// </summary>
        private EnviaEmailSSL e_email = new EnviaEmailSSL();

        /// <summary>
        /// Replaced with a new collection at the start of every BuscaCadPet call, so a caller
        /// holding the previous instance does not see later results.
        /// </summary>
        public ObservableCollection<ClassPetListCad> ListCadPet { get; set; }

        /// <summary>
        /// Marked async but contains no await, so the query runs on the calling thread and the
        /// returned task is already complete. On error the collection is still returned, holding
        /// the rows added before the failure, or none.
        /// </summary>
        public async System.Threading.Tasks.Task<ObservableCollection<ClassPetListCad>> BuscaCadPet(string StrConn, string Busca)
        {
            ListCadPet = new ObservableCollection<ClassPetListCad>();

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
            {
                try
                {
                    Conex1.Open();
                    // Pet, owner and species are joined in the WHERE clause, so a pet whose owner
                    // or species row is missing is left out. The breed uses a LEFT OUTER JOIN, so
                    // a pet without a breed still appears with raca NULL. Each preferred-product
                    // description comes from a subquery limited to one row and is NULL when the id
                    // has no match. Rows are sorted by owner name, then pet name.
                    string SQL = "select  p.*, e.especie, r.raca, c.razaosocial, " +
                                 "(select descricao from produto_cad where id_prod = p.id_prod_opcao1 Limit 1) as desc_prod_opcao1, " +
                                 "(select descricao from produto_cad where id_prod = p.id_prod_opcao2 Limit 1) as desc_prod_opcao2, " +
                                 "(select descricao from produto_cad where id_prod = p.id_prod_opcao3 Limit 1) as desc_prod_opcao3 " +
                                 "from clifor c, pet_especie e, pet_cadastro p  " +
                                 "LEFT OUTER JOIN pet_raca r ON r.id_raca = p.id_raca " +
                                 "where p.id_clifor = c.id_clifor and p.id_especie = e.id_especie and " +
                                 " (c.razaosocial LIKE @busca or c.cnpj_cpf LIKE @busca) " +
                                 "order by c.razaosocial, p.nome_pet";
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        // The single parameter fills both @busca placeholders. Wrapping it in %
                        // makes a substring match, so Busca "12" matches a cnpj_cpf of "3124". An
                        // empty or null Busca yields "%%", which matches every owner whose name or
                        // number is not NULL. PostgreSQL's LIKE is case-sensitive.
                        Cmd1.Parameters.AddWithValue("busca", "%" + Busca + "%");
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // These are the defaults kept when a nullable column is NULL:
                                    // 0 for the ids and duracao_racao, an empty string for the
                                    // text fields, and DateTime's default value for data_nascto.
                                    int id_raca = 0,
                                        id_prod_opcao1 = 0,
                                        id_prod_opcao2 = 0,
                                        id_prod_opcao3 = 0,
                                        duracao_racao = 0;
                                    string nome_pet = "",
                                           desc_prod_opcao1 = "",
                                           desc_prod_opcao2 = "",
                                           desc_prod_opcao3 = "",
                                           foto_pet = "",
                                           raca = "";
                                    DateTime data_nascto = new DateTime();

                                    if (!ds1.IsDBNull(ds1.GetOrdinal("nome_pet"))) nome_pet = ds1.GetString(ds1.GetOrdinal("nome_pet"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("data_nascto"))) data_nascto = ds1.GetDateTime(ds1.GetOrdinal("data_nascto"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_raca"))) id_raca = ds1.GetInt32(ds1.GetOrdinal("id_raca"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_prod_opcao1"))) id_prod_opcao1 = ds1.GetInt32(ds1.GetOrdinal("id_prod_opcao1"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("desc_prod_opcao1"))) desc_prod_opcao1 = ds1.GetString(ds1.GetOrdinal("desc_prod_opcao1"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_prod_opcao2"))) id_prod_opcao2 = ds1.GetInt32(ds1.GetOrdinal("id_prod_opcao2"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("desc_prod_opcao2"))) desc_prod_opcao2 = ds1.GetString(ds1.GetOrdinal("desc_prod_opcao2"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_prod_opcao3"))) id_prod_opcao3 = ds1.GetInt32(ds1.GetOrdinal("id_prod_opcao3"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("desc_prod_opcao3"))) desc_prod_opcao3 = ds1.GetString(ds1.GetOrdinal("desc_prod_opcao3"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("duracao_racao"))) duracao_racao = ds1.GetInt32(ds1.GetOrdinal("duracao_racao"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("foto_pet"))) foto_pet = ds1.GetString(ds1.GetOrdinal("foto_pet"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("raca"))) raca = ds1.GetString(ds1.GetOrdinal("raca"));

                                    // id_pet, id_clifor, razaosocial, id_especie, especie,
                                    // tosa_dias and banho_dias are read without a NULL check. A
                                    // NULL in any of them throws, which ends the loop and goes to
                                    // the catch block, keeping the rows already added.
                                    ListCadPet.Add(new ClassPetListCad(ds1.GetInt32(ds1.GetOrdinal("id_pet")),
                                                                       ds1.GetInt32(ds1.GetOrdinal("id_clifor")),
                                                                       ds1.GetString(ds1.GetOrdinal("razaosocial")),
                                                                       nome_pet,
                                                                       data_nascto,
                                                                       ds1.GetInt32(ds1.GetOrdinal("id_especie")),
                                                                       ds1.GetString(ds1.GetOrdinal("especie")),
                                                                       id_raca, 
                                                                       raca,
                                                                       id_prod_opcao1,
                                                                       desc_prod_opcao1,
                                                                       id_prod_opcao2,
                                                                       desc_prod_opcao2,
                                                                       id_prod_opcao3,
                                                                       desc_prod_opcao3,
                                                                       duracao_racao,
                                                                       foto_pet,
                                                                       ds1.GetInt32(ds1.GetOrdinal("tosa_dias")),
                                                                       ds1.GetInt32(ds1.GetOrdinal("banho_dias"))
                                                                       ));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A true result means the message was handled there, so nothing more is
                    // reported.
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        e_email.EnviaErro("SelectPetListCad BuscaCadPet()\r\n\r\n" + ex.ToString(), ex.ToString());
                        MessageBox.Show("SelectPetListCad BuscaCadPet()\r\n\r\n" + ex.ToString(), "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
            }
            return ListCadPet;
        }

        /// <summary>
        /// Returns 0 both when pet_cadastro is empty and when the query fails, so callers cannot
        /// tell those cases apart.
        /// </summary>
        public int BuscaMaxId(string StrCnn)
        {
            using (NpgsqlConnection conx2 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    conx2.Open();
                    string sql = "";
                    // MAX over an empty table still returns one row holding NULL, which the check
                    // below turns into 0.
                    sql = "SELECT Max(id_pet) as id_pet from pet_cadastro;";

                    using (NpgsqlCommand cmd2 = new NpgsqlCommand(sql, conx2))
                    {
                        using (NpgsqlDataReader dr = cmd2.ExecuteReader())
                        {
                            if (dr.HasRows)
                            {
                                // The body returns on the first row, and the aggregate produces
                                // only one row.
                                while (dr.Read())
                                {
                                    if (dr.IsDBNull(dr.GetOrdinal("id_pet"))) return 0;
                                    return dr.GetInt32(dr.GetOrdinal("id_pet"));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {                        
                        // Unlike BuscaCadPet, this path writes to the console instead of showing a
                        // message box.
                        e_email.EnviaErro("SelectPetGrupo - BuscaMaxId()", ex.ToString());
                        Console.WriteLine(ex.ToString());
                    }
                }
            }
            return 0;
        }
    }
}
