/*
 * Builds two pet reminder lists. The first holds pets whose owner is due to buy again from a
 * product group. The second holds pets with vaccinations not yet applied that are due soon or
 * overdue. Each method opens its own connection and runs one grouped query. It maps every row to a
 * ClassPetNotificacao and stores the new collection in its own property, replacing the previous
 * one. The group and day values are written into the SQL text, not bound as parameters. Database
 * errors go first to Aux.MessagemErrosPostgres and, when it returns false, are e-mailed and shown,
 * after which the method returns what it collected.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Text.RegularExpressions;
using System.Windows;
using EvreVik.Email;
using EvreVik.ViewModel;
using Npgsql;

namespace EvreVik.Selects
{
    public class SelectPetNotificacao
    {
        private App app = Application.Current as App;
        /// <summary>
        /// Its MessagemErrosPostgres result decides whether a caught exception is e-mailed and
        /// shown.
        /// </summary>
        private global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();
        private EnviaEmailSSL e_email = new EnviaEmailSSL();

        /// <summary>
        /// Filled only by BuscaPetNotificRacao and replaced on each of its calls.
        /// </summary>
        public ObservableCollection<ClassPetNotificacao> ListPetNotificRacao { get; set; }
        /// <summary>
        /// Filled only by BuscaPetNotificVacina and replaced on each of its calls.
        /// </summary>
        public ObservableCollection<ClassPetNotificacao> ListPetNotificVacina { get; set; }

        /// <summary>
        /// Lists, once per owner and pet, the sales of products in group id_grupo that are older
        /// than the pet's interval in TipoDuracao minus diasNotificar. For example, with an
        /// interval of 30 and diasNotificar 5, a sale must be more than 25 days old, so the first
        /// qualifying day is day 26. A sale of the group inside that threshold keeps the pet out.
        /// Pets whose interval is 0 or less are never listed.
        /// </summary>
        public async System.Threading.Tasks.Task<ObservableCollection<ClassPetNotificacao>> BuscaPetNotificRacao(string StrConn, int diasNotificar, int id_grupo, string TipoDuracao)
        {
            // Created before the check below, so a rejected TipoDuracao still returns an empty,
            // non-null collection without touching the database.
            ListPetNotificRacao = new ObservableCollection<ClassPetNotificacao>();

            // TipoDuracao is a column name and cannot be passed as a parameter
            if (TipoDuracao == null || !Regex.IsMatch(TipoDuracao, @"^[A-Za-z0-9_.]+$"))
                return ListPetNotificRacao;

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
            {
                try
                {
                    Conex1.Open();
                    // The inner query pairs every item of an invoice sent to a customer with every
                    // pet of that customer. Nothing ties the product to a specific pet, so one
                    // sale counts for all of the owner's pets. A pet is left out when the owner
                    // has any sale of the group inside the threshold, so data_emissao is the
                    // latest sale of the group, and max(id) is taken independently of it. fone
                    // is the first phone with codtipofone 3, formatted as "(ddd)number". prod1 is
                    // the pet's first preferred product, and only when that product belongs to the
                    // same group; otherwise it is NULL. TipoDuracao is inserted unquoted and
                    // evaluated per row as a whole-day count. id_grupo is compared as a quoted
                    // literal.
                    string SQL =
                        "SELECT " + 
                        "id_clifor, " +
                        "id_pet, " +
                        "max(id) as id_nfe, " +
                        "max(data_emissao) as data_emissao, " +
                        "razaosocial, " +
                        "nome_pet, " +
                        "fone, " +
                        "prod1, " +
                        "banho_dias, " +
                        "duracao_racao, " +
                        "tosa_dias " +
                        "from " +
                        "(SELECT " +
                        "c.id_clifor, " +
                        "pet.id_pet, " +
                        "pn.id, " +
                        "n.data_emissao, " +
                        "c.razaosocial, " +
                        "pet.nome_pet, " +
                        "pet.banho_dias, " +
                        "pet.duracao_racao, " +
                        "pet.tosa_dias, " +
                        "(CURRENT_DATE::date - n.data_emissao::date) as dias, " +
                        "(select '(' || f.ddd || ')' || f.numerofone from clifor_fone f where f.codtipofone = 3 and c.id_clifor = f.id_clifor LIMIT 1) as fone, " +
                        "(select prod.descricao from produto_cad prod where prod.id_prod = pet.id_prod_opcao1 and prod.id_grupo = '" + id_grupo.ToString() + "') as prod1 " +
                        "from nfe_produtos pn, nfe_cabecalho n, clifor c, pet_cadastro pet, produto_cad p, produto_grupo g " +
                        "where n.id_destinatario = c.id_clifor and c.id_clifor = pet.id_clifor and pn.id_nfe = n.id and p.id_prod = pn.id_prod " +
                        "and p.id_grupo = g.id_grupo and p.id_grupo = '" + id_grupo.ToString() +
                        "' and (CURRENT_DATE::date - n.data_emissao::date) > " + TipoDuracao + " - " + diasNotificar.ToString() + " " +
                        "and not exists (select 1 from nfe_produtos pn2, nfe_cabecalho n2, produto_cad p2 where n2.id_destinatario = c.id_clifor and pn2.id_nfe = n2.id and p2.id_prod = pn2.id_prod and p2.id_grupo = p.id_grupo and (CURRENT_DATE::date - n2.data_emissao::date) <= " + TipoDuracao + " - " + diasNotificar.ToString() + ") " +
                        "and " + TipoDuracao + " > 0) as reg " +
                        "GROUP by " +
                        "id_clifor, " +
                        "id_pet, " +
                        "razaosocial, " +
                        "nome_pet, " +
                        "fone, " +
                        "prod1, " +
                        "banho_dias, " +
                        "duracao_racao, " +
                        "tosa_dias";                           
                    
                    // Worked case with TipoDuracao duracao_racao and diasNotificar 5: an owner's
                    // latest sale of the group was 40 days ago, and the owner has pets with
                    // duracao_racao 30 and 60. The first pet's threshold is 25; 40 > 25 and no
                    // sale falls within 25 days, so it is listed. The second pet's threshold is
                    // 55, so it is not. A pet with duracao_racao 0 would get a threshold of -5 but
                    // is removed by the > 0 test.
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // fone is NULL when the owner has no phone of type 3. prod1 is
                                    // NULL when the first preferred product is unset or outside
                                    // the group. Both become empty strings.
                                    string fone = "", prod1 = "";
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("fone"))) fone = ds1.GetString(ds1.GetOrdinal("fone"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("prod1"))) prod1 = ds1.GetString(ds1.GetOrdinal("prod1"));

                                    // data_emissao, razaosocial, nome_pet and the three interval
                                    // columns are read without a NULL check. A NULL in any of them
                                    // throws into the catch block, leaving the rows already added
                                    // in the list.
                                    ListPetNotificRacao.Add(new ClassPetNotificacao(ds1.GetInt32(ds1.GetOrdinal("id_clifor")),
                                                                                    ds1.GetInt32(ds1.GetOrdinal("id_pet")),
                                                                                    ds1.GetDateTime(ds1.GetOrdinal("data_emissao")),
                                                                                    ds1.GetString(ds1.GetOrdinal("razaosocial")),
                                                                                    ds1.GetString(ds1.GetOrdinal("nome_pet")),
                                                                                    fone,
                                                                                    prod1,
                                                                                    ds1.GetInt32(ds1.GetOrdinal("duracao_racao")),
                                                                                    ds1.GetInt32(ds1.GetOrdinal("banho_dias")),
                                                                                    ds1.GetInt32(ds1.GetOrdinal("tosa_dias"))
                                                                                    ));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Same reporting rule as the other catch blocks: a true result suppresses the
                    // e-mail and the message box.
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        e_email.EnviaErro("SelectPetNotificacao BuscaPetNotificRacao()\r\n\r\n" + ex.ToString(), ex.ToString());
                        MessageBox.Show("SelectPetNotificacao BuscaPetNotificRacao()\r\n\r\n" + ex.ToString(), "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
            }
            return ListPetNotificRacao;
        }

        /// <summary>
        /// Lists, once per owner and pet, vaccinations with aplicada false whose data_aplicacao is
        /// at most diasNotificar days ahead. Earlier, still unapplied dates of any age are included
        /// as well. For diasNotificar 3 the test is (data_aplicacao - today) &lt; 4, so dates from
        /// today up to three days ahead qualify. The method has no await and finishes before its
        /// task is returned.
        /// </summary>
        public async System.Threading.Tasks.Task<ObservableCollection<ClassPetNotificacao>> BuscaPetNotificVacina(string StrConn, int diasNotificar)
        {
            ListPetNotificVacina = new ObservableCollection<ClassPetNotificacao>();

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
            {
                try
                {
                    Conex1.Open();
                    // The outer max(data_aplicacao) keeps the latest qualifying date per pet, so a
                    // pet with both an overdue and an upcoming dose reports the upcoming one.
                    // prod1 is a constant empty string, which lets the reader below use GetString
                    // without a NULL check.
                    string SQL =
                            "SELECT " +
                            "id_clifor, " +
                            "id_pet, " +
                            "max(data_aplicacao) as data_aplicacao, " +
                            "razaosocial, " +
                            "nome_pet, " +
                            "fone, " +
                            "'' as prod1 " +
                            "from " +
                            "(select " +
                            "c.id_clifor, " +
                            "v.id_pet, " +
                            "0 as id_nfe, " +
                            "c.razaosocial, " +
                            "pet.nome_pet, " +
                            "v.data_aplicacao, " +
                            "(select '(' || f.ddd || ')' || f.numerofone from clifor_fone f where f.codtipofone = 3 and c.id_clifor = f.id_clifor LIMIT 1) as fone " +
                            "from pet_crono_vacina v, pet_cadastro pet, clifor c " +
                            "WHERE pet.id_pet = v.id_pet and pet.id_clifor = c.id_clifor " +
                            "and(v.data_aplicacao::date - CURRENT_DATE::date) < " + (diasNotificar + 1).ToString() + " and v.aplicada = false) as reg " +
                            "GROUP by " +
                            "id_clifor, " +
                            "id_pet, " +
                            "razaosocial, " +
                            "nome_pet, " +
                            "fone, " +
                            "prod1";                        

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    string fone = "";
                                    // A missing phone of type 3 gives NULL, read as an empty
                                    // string.
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("fone"))) fone = ds1.GetString(ds1.GetOrdinal("fone"));
                                    // The positions that BuscaPetNotificRacao fills with
                                    // duracao_racao, banho_dias and tosa_dias get 0 here, because
                                    // this query does not select those columns.
                                    ListPetNotificVacina.Add(new ClassPetNotificacao(ds1.GetInt32(ds1.GetOrdinal("id_clifor")),
                                                                                     ds1.GetInt32(ds1.GetOrdinal("id_pet")),
                                                                                     ds1.GetDateTime(ds1.GetOrdinal("data_aplicacao")),
                                                                                     ds1.GetString(ds1.GetOrdinal("razaosocial")),
                                                                                     ds1.GetString(ds1.GetOrdinal("nome_pet")),
                                                                                     fone,
                                                                                     ds1.GetString(ds1.GetOrdinal("prod1")),
                                                                                     0,
                                                                                     0,
                                                                                     0
                                                                                     ));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Same reporting rule: only an exception not handled by MessagemErrosPostgres
                    // is e-mailed and shown.
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        e_email.EnviaErro("SelectPetNotificacao BuscaPetNotificVacina()\r\n\r\n" + ex.ToString(), ex.ToString());
                        MessageBox.Show("SelectPetNotificacao BuscaPetNotificVacina()\r\n\r\n" + ex.ToString(), "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
            }
            return ListPetNotificVacina;
        }
    }
}
