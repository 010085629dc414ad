/*
 * Loads PIX payment settings from PostgreSQL into observable collections, either the PIX rows of
 * one bank account or every PIX row flagged for point-of-sale use, joined with its account and
 * bank data. Each method opens its own connection from the given string, swaps in a fresh
 * collection on its property, fills it row by row and returns it. Stored client credentials are
 * decrypted with the shared crypto instance. On any exception the error is reported through the
 * Aux, e-mail and message box helpers, and whatever collection the property holds at that point is
 * returned.
 */
using EvreVik.Email;
using EvreVik.ViewModel;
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
    public class SelectDadosPix
        {
        /// <summary>
        /// Backing store for the per-account result; it is replaced by a new collection on each
        /// successful open in BuscaDadosPixIdContas.
        /// </summary>
        ObservableCollection<ClassDadosPIX> _ListDadosPix;
        public ObservableCollection<ClassDadosPIX> ListDadosPix { get { return _ListDadosPix; } set { _ListDadosPix = value; } }

        /// <summary>
        /// Backing store for the point-of-sale result; it is replaced by a new collection in
        /// BuscaDadosPixPDV.
        /// </summary>
        ObservableCollection<ClassAuxBancoPixPag> _ListAuxPixPDV;
        public ObservableCollection<ClassAuxBancoPixPag> ListAuxPixPDV { get { return _ListAuxPixPDV; } set { _ListAuxPixPDV = value; } }


        App app = Application.Current as App;
        /// <summary>
        /// Decrypts client_id and client_secret in both methods, and also conta_num in the
        /// point-of-sale query.
        /// </summary>
        global::ViewModel.Criptografia crypto = new global::ViewModel.Criptografia();

        Email.EnviaEmailSSL e_email = new EnviaEmailSSL();
        /// <summary>
        /// Its MessagemErrosPostgres result decides whether a caught exception still needs an
        /// e-mail and a message box.
        /// </summary>
        global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();


        /// <summary>
        /// Has no await, so the query runs synchronously on the caller's thread before the task is
        /// returned. If Open fails, the assignment below never runs and the previous ListDadosPix
        /// (null on a first call) comes back.
        /// </summary>
        public async Task<ObservableCollection<ClassDadosPIX>> BuscaDadosPixIdContas(string StrCnn, int id_banco_contas)
            {
            using (NpgsqlConnection Conex1 = new Npgsql.NpgsqlConnection(StrCnn))
                {
                try
                    {
                    Conex1.Open();
                    string SQL = "select * from banco_pix where id_banco_contas = @id_banco_contas;";
                    // A new collection instead of clearing the old one, so callers holding the
                    // earlier reference do not see these rows.
                    ListDadosPix = new ObservableCollection<ClassDadosPIX>();
                    using (var Cmd1 = new NpgsqlCommand(SQL, Conex1))
                        {
                        Cmd1.Parameters.AddWithValue("@id_banco_contas", id_banco_contas);
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                            {
                            // With no matching rows the loop is skipped and an empty collection is
                            // returned.
                            if (ds1.HasRows)
                                {
                                while (ds1.Read())
                                    {
                                    // Defaults let NULL columns arrive as an empty string or false
                                    // instead of throwing in GetString or GetBoolean.
                                    bool flg_consulta_pix = false;
                                    string tipo_chave = "";
                                    string chave = "";
                                    string client_id = "";
                                    string client_secret = "";
                                    string benficiario = "";
                                    string cidade = "";

                                    if (!ds1.IsDBNull(ds1.GetOrdinal("tipo_chave"))) tipo_chave = ds1.GetString(ds1.GetOrdinal("tipo_chave"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("chave"))) chave = ds1.GetString(ds1.GetOrdinal("chave"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("benficiario"))) benficiario = ds1.GetString(ds1.GetOrdinal("benficiario"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("cidade"))) cidade = ds1.GetString(ds1.GetOrdinal("cidade"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("client_id"))) client_id = ds1.GetString(ds1.GetOrdinal("client_id"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("client_secret"))) client_secret = ds1.GetString(ds1.GetOrdinal("client_secret"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("flg_consulta_pix"))) flg_consulta_pix = ds1.GetBoolean(ds1.GetOrdinal("flg_consulta_pix"));

                                    // Only non-empty values are decrypted, so a NULL credential
                                    // stays an empty string.
                                    if (!string.IsNullOrEmpty(client_id)) client_id = crypto.Decrypt(client_id);
                                    if (!string.IsNullOrEmpty(client_secret)) client_secret = crypto.Decrypt(client_secret);


                                    // id, id_banco_contas and flg_usar_pdv are read without NULL
                                    // checks. A NULL there throws into the catch, and the rows
                                    // added so far are still returned.
                                    ListDadosPix.Add(new ClassDadosPIX(
                                        ds1.GetInt32(ds1.GetOrdinal("id")),
                                        ds1.GetInt32(ds1.GetOrdinal("id_banco_contas")),
                                        tipo_chave,
                                        chave,
                                        client_id,
                                        client_secret,
                                        benficiario,
                                        cidade,
                                        ds1.GetBoolean(ds1.GetOrdinal("flg_usar_pdv")),
                                        flg_consulta_pix
                                        ));
                                    }
                                }
                            }
                        }
                    }
                catch (Exception ex)
                    {
                    // The e-mail and the box are skipped only when MessagemErrosPostgres returns
                    // true for the exception text.
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                        {
                        e_email.EnviaErro("SelectDadosPix BuscaDadosPix()", ex.ToString());
                        MessageBox.Show("SelectDadosPix BuscaDadosPix()" + "\r\n\r\n" + ex.ToString(), "SSL Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                    }
                }
            return ListDadosPix;
            }

        /// <summary>
        /// Also synchronous despite the Task return type. It returns PIX settings usable at the
        /// point of sale, one entry per qualifying banco_pix row.
        /// </summary>
        public async Task<ObservableCollection<ClassAuxBancoPixPag>> BuscaDadosPixPDV(string StrCnn)
           {
           using (NpgsqlConnection Conex1 = new Npgsql.NpgsqlConnection(StrCnn))
               {
               try
                   {
                   Conex1.Open();
                   // The comma joins are inner joins, so a PIX row whose account or bank code has
                   // no match is left out. Only rows with flg_usar_pdv true are kept.
                   string SQL = "select p.id_banco_contas, c.cod_banco, b.descricao, c.conta_num, p.chave, p.client_id, p.client_secret, p.flg_consulta_pix, b.pix_url_token, b.pix_url_consulta_receb from banco_pix p, banco_contas c, aux_banco b where p.id_banco_contas = c.id and b.codigo_banco = c.cod_banco and p.flg_usar_pdv = true;";
                   ListAuxPixPDV = new ObservableCollection<ClassAuxBancoPixPag>();
                   using (var Cmd1 = new NpgsqlCommand(SQL, Conex1))
                       {
                       using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                           {
                           if (ds1.HasRows)
                               {
                               while (ds1.Read())
                                   {
                                   bool flg_consulta_pix = false;
                                   string client_id = "";
                                   string client_secret = "";
                                   string pix_url_token = "";
                                   string pix_url_consulta_receb = "";
                                   // conta_num is decrypted with no NULL check. A NULL account
                                   // number throws and ends the whole load in the catch.
                                   string Conta = crypto.Decrypt(ds1.GetString(ds1.GetOrdinal("conta_num")));

                                   if (!ds1.IsDBNull(ds1.GetOrdinal("client_id"))) client_id = ds1.GetString(ds1.GetOrdinal("client_id"));
                                   if (!ds1.IsDBNull(ds1.GetOrdinal("client_secret"))) client_secret = ds1.GetString(ds1.GetOrdinal("client_secret"));
                                   if (!ds1.IsDBNull(ds1.GetOrdinal("pix_url_token"))) pix_url_token = ds1.GetString(ds1.GetOrdinal("pix_url_token"));
                                   if (!ds1.IsDBNull(ds1.GetOrdinal("pix_url_consulta_receb"))) pix_url_consulta_receb = ds1.GetString(ds1.GetOrdinal("pix_url_consulta_receb"));

                                   if (!ds1.IsDBNull(ds1.GetOrdinal("flg_consulta_pix"))) flg_consulta_pix = ds1.GetBoolean(ds1.GetOrdinal("flg_consulta_pix"));

                                   if (!string.IsNullOrEmpty(client_id)) client_id = crypto.Decrypt(client_id);
                                   if (!string.IsNullOrEmpty(client_secret)) client_secret = crypto.Decrypt(client_secret);


                                   // The display text joins bank description and decrypted
                                   // account, so "Banco X" with account "123" gives "Banco X - CC
                                   // 123". The empty string and 0 are fixed values for this list.
                                   // cod_banco, descricao and chave have no NULL checks.
                                   ListAuxPixPDV.Add(new ClassAuxBancoPixPag(
                                        ds1.GetInt32(ds1.GetOrdinal("id_banco_contas")),
                                        ds1.GetString(ds1.GetOrdinal("cod_banco")),
                                        ds1.GetString(ds1.GetOrdinal("descricao")) + " - CC " + Conta,
                                        Conta,
                                        ds1.GetString(ds1.GetOrdinal("chave")),
                                        client_id,
                                        client_secret,
                                        "",
                                        0,
                                        pix_url_token,
                                        pix_url_consulta_receb,
                                        flg_consulta_pix
                                        ));
                                   }
                               }
                           }
                       }
                   }
               catch (Exception ex)
                   {
                   // Same reporting rule as the per-account query, labelled with this method's
                   // name.
                   if (!Aux.MessagemErrosPostgres(ex.ToString()))
                       {
                       e_email.EnviaErro("SelectDadosPix BuscaDadosPixPDV()", ex.ToString());
                       MessageBox.Show("SelectDadosPix BuscaDadosPixPDV()" + "\r\n\r\n" + ex.ToString(), "SSL Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                       }
                   }
               }
           // Partly filled if a row failed, or the previous collection (possibly null) if the
           // connection never opened.
           return ListAuxPixPDV;
           }




        }
    }
