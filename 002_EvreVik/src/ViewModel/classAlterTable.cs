/*
 * Applies schema-change SQL to the database and reports failures by e-mail. Atualiza sends the
 * script through ClassUpdate.ExcSql when SharedVariables.apps.VersaoWeb is set. Otherwise it runs
 * the script over an Npgsql connection built from strConex, and on failure passes the message to
 * EnviaErro, which mails it from a background thread. AtualizaMetodoPaga writes one payment-method
 * row through ExecSQL_Metodo: it tries an insert and falls back to an update.
 */
using EvreVik.classWebServiceRestFull;
using EvreVik.Email;
using EvreVik.Selects;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using ViewModel;

namespace EvreVik.ViewModel
{
    public partial class classAlterTable
    {
        private App app = Application.Current as App;
        private Criptografia crp = new Criptografia();
        private EnviaEmailSSL email = new EnviaEmailSSL();

        private SelectAuxDiversos AuxDiverso = new SelectAuxDiversos();

        private SelectUsuarioPermissao sPermiUser = new SelectUsuarioPermissao();
        private classWebAtualizarBancoDados Web = new classWebAtualizarBancoDados();

        /// <summary>
        /// Used only to label error messages; the e-mail reports VersaoAtualBanco + 1, while the
        /// console line prints VersaoAtualBanco itself.
        /// </summary>
        private int VersaoAtualBanco = 0;
        /// <summary>
        /// Connection string for every direct Npgsql path in this class; Atualiza's non-web branch
        /// and ExecSQL_Metodo each open a new connection with it on every call.
        /// </summary>
        private string strConex = "";

        public async Task<bool> Atualiza(string ALTERACOES)
        {
            if (SharedVariables.apps.VersaoWeb)
            {
                ClassUpdate sql = new ClassUpdate();
                return (await sql.ExcSql(SharedVariables.apps.StrConn, ALTERACOES));
            }
            else
            {
                using (Npgsql.NpgsqlConnection Conex = new Npgsql.NpgsqlConnection(strConex))
                {
                    // Open runs outside the try, so a connection failure throws to the caller
                    // instead of returning false.
                    Conex.Open();
                    using (Npgsql.NpgsqlCommand pgCom = new Npgsql.NpgsqlCommand(ALTERACOES, Conex))
                    {
                        try
                        {
                            pgCom.ExecuteNonQuery();
                            return true;
                        }
                        catch (Exception ex)
                        {
                            // Errors whose text contains "already exists", such as a CREATE for an
                            // object already present, return false without any report.
                            if (!ex.ToString().Contains("already exists"))
                            {
                                EnviaErro("ERRO na Atualização " + (VersaoAtualBanco + 1).ToString() + "   -   " + ALTERACOES + " - " + ex.ToString());
                                Console.WriteLine("ERRO na Atualização " + VersaoAtualBanco.ToString() + "   -   " + ex.ToString());
                            }
                            return false;
                        }
                    }
                }
            }

        }

        public void AtualizaMetodoPaga(string id, string Desc)
        {
            // The insert runs first. Any exception, such as a duplicate id, makes ExecSQL_Metodo
            // return false and triggers the update, so the row ends up created or overwritten. If
            // both statements fail, the caller gets no signal.
            if (!ExecSQL_Metodo("insert into aux_metodpag(id_metodo, descricao) values (@id, @desc);", id, Desc))
                ExecSQL_Metodo("update aux_metodpag set id_metodo=@id, descricao=@desc where id_metodo =@id;", id, Desc);
        }

        private bool ExecSQL_Metodo(string SQL, string id, string Desc)
        {
            using (Npgsql.NpgsqlConnection Conex = new Npgsql.NpgsqlConnection(strConex))
            {
                Conex.Open();
                using (Npgsql.NpgsqlCommand pgCom = new Npgsql.NpgsqlCommand(SQL, Conex))
                {
                    // NpgsqlDbType.Unknown sends the value as text and lets PostgreSQL infer the
                    // column type; null arguments become empty strings.
                    pgCom.Parameters.Add(new Npgsql.NpgsqlParameter("id", NpgsqlTypes.NpgsqlDbType.Unknown) { Value = id ?? "" });
                    pgCom.Parameters.Add(new Npgsql.NpgsqlParameter("desc", NpgsqlTypes.NpgsqlDbType.Unknown) { Value = Desc ?? "" });
                    try
                    {
                        pgCom.ExecuteNonQuery();
                        return true;
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                }
            }
        }


        public void EnviaErro(string Erro)
        {
            // Messages containing "already exists" are dropped here too, matching the filter in
            // Atualiza.
            if (Erro.Contains("already exists"))
            {
               
            }
            else
                new Thread(() =>
                {
                    // The thread is a background thread, so a slow mail send does not keep the
                    // process alive on exit; any send error is swallowed.
                    Thread.CurrentThread.IsBackground = true;

                    try
                    {
                        email.paramentrosMail("ERP Suporte - Atulização do Banco", "suporte@erp-suporte.example", "", "ERRO AO AtualizaR BANCO DE DADOS", Erro);
                        email.EnviarEmail();
                    }
                    catch (Exception)
                    {

                    }
                }).Start();
        }

      
    }
}
