/*
 * Loads bank account settings from banco_contas for bank-slip handling and reads the table's
 * highest id. ListaContaBanco joins each account to its bank name in aux_banco and to its wallet
 * code through a left join on aux_banco_carteira. Nullable columns are given defaults, and two of
 * them are passed through Criptografia.Decrypt before each classBancoContaBoleto is built.
 * SelectMaxId runs independently on its own connection. Both methods catch database errors
 * themselves and return what they have instead of throwing.
 */
using EvreVik.Email;
using EvreVik.ViewModel;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using ViewModel;

namespace EvreVik.Selects
{
    public class SelectBancoConta
    {

        private App app = Application.Current as App;
        /// <summary>
        /// crypto is used to decrypt the stored account number and client code; email and Aux are
        /// used only in the catch blocks.
        /// </summary>
        private Criptografia crypto = new Criptografia();
        private EnviaEmailSSL email = new EnviaEmailSSL();
        private classAuxiliarTelas Aux = new classAuxiliarTelas();

        /// <summary>
        /// Replaced on each ListaContaBanco call that gets its connection open. After a failed open
        /// the previous contents, or null, are returned.
        /// </summary>
        public ObservableCollection<classBancoContaBoleto> ListContaBanco { get; set; }

        /// <summary>
        /// A blank codigo_banco lists every bank's accounts. A null one throws on Trim inside the
        /// try, so the catch handles it and the method returns the property's previous value.
        /// </summary>
        public async Task<ObservableCollection<classBancoContaBoleto>> ListaContaBanco(string StrCnn, string codigo_banco)
        {
            using (var Conex1 = new Npgsql.NpgsqlConnection(StrCnn))
            {
                string SQL = "";
                try
                {                    
                    Conex1.Open();
                    // Both queries join through the bank code and sort by the bank's description,
                    // so accounts of the same bank come out grouped together.
                    if (!codigo_banco.Trim().Equals("")) SQL = "SELECT cc.*, ab.descricao as nome_banco, ca.cod_carteira from aux_banco ab, banco_contas cc LEFT JOIN aux_banco_carteira ca ON ca.id_carteira = cc.id_carteira where cc.cod_banco = ab.codigo_banco and ab.codigo_banco = @codigo_banco order by nome_banco; ";
                    else SQL = "SELECT cc.*, ab.descricao as nome_banco, ca.cod_carteira from aux_banco ab, banco_contas cc LEFT JOIN aux_banco_carteira ca ON ca.id_carteira = cc.id_carteira where cc.cod_banco = ab.codigo_banco order by nome_banco; ";

                    ListContaBanco = new ObservableCollection<classBancoContaBoleto>();

                    using (var Cmd1 = new Npgsql.NpgsqlCommand(SQL, Conex1))
                    {
                        // The parameter is added even when the unfiltered query has no placeholder
                        // for it.
                        Cmd1.Parameters.AddWithValue("codigo_banco", codigo_banco);

                        using (Npgsql.NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // These defaults stand in for NULL columns. num_seq_arq_rem
                                    // starts at 1 while the other numbers start at 0.
                                    string conta_num = "";
                                    string cod_cliente = "";
                                    string cod_cliente_dig = "";
                                    string operacao_conta_posto = "";
                                    string api_chave = "";
                                    string api_id_cliente = "";
                                    string api_segredo = "";
                                    string cod_carteira = "";
                                    int nosso_numero_max = 0;
                                    int id_carteira = 0;
                                    int num_seq_arq_rem = 1;

                                    if (!ds1.IsDBNull(ds1.GetOrdinal("conta_num"))) conta_num = ds1.GetString(ds1.GetOrdinal("conta_num"));
                                    // Decrypt is called even when the column was NULL, so it then
                                    // receives an empty string; the same holds for cod_cliente.
                                    conta_num = crypto.Decrypt(conta_num);

                                    if (!ds1.IsDBNull(ds1.GetOrdinal("nosso_numero_max"))) nosso_numero_max = ds1.GetInt32(ds1.GetOrdinal("nosso_numero_max"));

                                    if (!ds1.IsDBNull(ds1.GetOrdinal("cod_cliente"))) cod_cliente = ds1.GetString(ds1.GetOrdinal("cod_cliente"));
                                    cod_cliente = crypto.Decrypt(cod_cliente);

                                    if (!ds1.IsDBNull(ds1.GetOrdinal("cod_cliente_dig"))) cod_cliente_dig = ds1.GetString(ds1.GetOrdinal("cod_cliente_dig"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_carteira"))) id_carteira = ds1.GetInt32(ds1.GetOrdinal("id_carteira"));
                                    // Because of the left join, an account with no matching wallet
                                    // still appears, and its NULL cod_carteira becomes an empty
                                    // string.
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("cod_carteira"))) cod_carteira = ds1.GetString(ds1.GetOrdinal("cod_carteira"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("api_chave"))) api_chave = ds1.GetString(ds1.GetOrdinal("api_chave"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("api_id_cliente"))) api_id_cliente = ds1.GetString(ds1.GetOrdinal("api_id_cliente"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("api_segredo"))) api_segredo = ds1.GetString(ds1.GetOrdinal("api_segredo"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("operacao_conta_posto"))) operacao_conta_posto = ds1.GetString(ds1.GetOrdinal("operacao_conta_posto"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("num_seq_arq_rem"))) num_seq_arq_rem = ds1.GetInt32(ds1.GetOrdinal("num_seq_arq_rem"));

                                    // The columns read directly here have no NULL check, so a NULL
                                    // in any of them throws. The catch then stops the loop and
                                    // keeps the accounts already added.
                                    ListContaBanco.Add(new classBancoContaBoleto(
                                                       ds1.GetInt32(ds1.GetOrdinal("id")),
                                                       ds1.GetString(ds1.GetOrdinal("cod_banco")),
                                                       ds1.GetString(ds1.GetOrdinal("nome_banco")),
                                                       ds1.GetString(ds1.GetOrdinal("agencia_cod")),
                                                       ds1.GetString(ds1.GetOrdinal("agencia_digito")),
                                                       operacao_conta_posto,
                                                       conta_num,
                                                       ds1.GetString(ds1.GetOrdinal("conta_digito")),
                                                       ds1.GetDecimal(ds1.GetOrdinal("boleto_perc_juros_dia")),
                                                       ds1.GetDecimal(ds1.GetOrdinal("boleto_perc_multa")),
                                                       ds1.GetBoolean(ds1.GetOrdinal("boleto_protestar")),
                                                       ds1.GetInt32(ds1.GetOrdinal("boleto_dias_protesto")),
                                                        ds1.GetInt32(ds1.GetOrdinal("nosso_numero")),
                                                        nosso_numero_max,
                                                       ds1.GetInt32(ds1.GetOrdinal("cnab")),
                                                       id_carteira,
                                                       cod_carteira,
                                                       ds1.GetDecimal(ds1.GetOrdinal("taxa_add")),
                                                       cod_cliente,
                                                       cod_cliente_dig,
                                                       ds1.GetBoolean(ds1.GetOrdinal("usar_api")),
                                                       ds1.GetInt32(ds1.GetOrdinal("tipo_ambiente")),
                                                       api_chave,
                                                       api_id_cliente,
                                                       api_segredo,
                                                       ds1.GetString(ds1.GetOrdinal("titulo_aceite")),
                                                       ds1.GetBoolean(ds1.GetOrdinal("boleto_negativar")),
                                                       ds1.GetInt32(ds1.GetOrdinal("boleto_dias_negativar")),
                                                       num_seq_arq_rem
                                                       ));
                                }
                            }//if (ds1.HasRows)
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors that Aux.MessagemErrosPostgres returns true for are neither emailed
                    // nor shown.
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectBancoConta ListaContaBanco()", ex.ToString());
                        MessageBox.Show("SelectBancoConta ListaContaBanco()\r\n\r\n" + ex.ToString(),"SSL Info",MessageBoxButton.OK,MessageBoxImage.Information);
                    }
                }
            }
            return ListContaBanco;
        }

        /// <summary>
        /// Returns 0 when banco_contas is empty, because max(id) then yields one row whose value is
        /// NULL. It also returns 0 when the query fails.
        /// </summary>
        public async Task<int> SelectMaxId(string StrCnn)
        {
            int MaxId = 0;
            using (var Conex1 = new Npgsql.NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    string SQL = "Select max(id) as id from banco_contas;";
                    using (var Cmd1 = new Npgsql.NpgsqlCommand(SQL, Conex1))
                    {
                        using (Npgsql.NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // With ids 3 and 7 the single row holds 7. On an empty table
                                    // it holds NULL and MaxId keeps its starting 0.
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id")))
                                    {
                                        MaxId = ds1.GetInt32(ds1.GetOrdinal("id"));
                                    }
                                }
                            }//if (ds1.HasRows)
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectBancoConta SelectMaxId()", ex.ToString());
                        MessageBox.Show("SelectBancoConta SelectMaxId()\r\n\r\n" + ex.ToString(), "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
            }
            return MaxId;
        }
    }
}
