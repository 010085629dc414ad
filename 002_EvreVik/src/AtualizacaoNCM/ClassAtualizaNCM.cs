/*
 * Synchronises the PostgreSQL table ncm_cest from three Excel sheets stored beside the executable,
 * read through the ACE OLE DB provider. AtualizarNCM reads the NCM sheet, marks every row active,
 * inserts codes that are missing, then calls NcmExcluir to mark listed codes inactive and
 * AtualizarCest to write CEST data onto matching NCM rows. Inserts block row by row. The
 * inactivation and CEST passes run in async void methods that return at their first await, so
 * their remaining updates continue after the caller moves on and can interleave with each other.
 * Errors are written to the console and never rethrown.
 */
using Npgsql;
using NpgsqlTypes;
using System;
using System.Data;
using System.Data.OleDb;
using System.Threading.Tasks;
using ViewModel;
using System.Windows;
using EvreVik.ViewModel;

namespace EvreVik.AtualizacaoNCM
{
    public class ClassAtualizaNCM
    {
        /// <summary>
        /// Used here only for the bulk status reset.
        /// </summary>
        private ClassUpdate SQL = new ClassUpdate();

        App app = Application.Current as App;

        public ClassAtualizaNCM()
        {
        }

        public void AtualizarNCM()
        {
            // BaseDirectory ends with a separator, so the relative folder is appended directly to
            // it.
            string path = System.AppDomain.CurrentDomain.BaseDirectory + @"AtualizacaoNCM\Tabela_NCM.xlsx";

            // HDR=YES treats the first sheet row as column headers, so linha[0] in the loops is
            // the first data column.
            using (OleDbConnection conn = new OleDbConnection("Provider = Microsoft.ACE.OLEDB.12.0; Data Source = " + path + "; Extended Properties ='Excel 12.0 Xml; HDR = YES';"))
            {
                OleDbDataAdapter da = new OleDbDataAdapter("select * from[Tabela NCM$]", conn);

                try
                {
                    conn.Open();

                    DataTable ds = new DataTable();
                    da.Fill(ds);
                    // Closing right after Fill releases the workbook before the database work
                    // starts. The Close in finally then runs on a connection that is already
                    // closed.
                    conn.Close();

                    InsertOuUpdateNCM(ds);
                    // Runs after the reset and the inserts, so codes listed for exclusion end up
                    // 'I' even though the reset set them to 'A'.
                    NcmExcluir();

                    AtualizarCest();
                    
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Erro ao acessar os dados:" + ex.Message);
                }
                finally
                {
                    conn.Close();
                }
            }
        }


        private void InsertOuUpdateNCM(DataTable ds)
        {

            if (ds == null)
                return;

            // Every row becomes 'A' first, so a code missing from the NCM sheet stays active
            // unless the exclusion sheet lists it.
            Task.Run(() => SQL.ExcSql(SharedVariables.apps.StrConn, "update ncm_cest set situacao ='A';")).Wait();

            foreach (DataRow linha in ds.DefaultView.Table.Rows)
            {
                // Removes dots and line breaks; for example, "0101.21.00" becomes "01012100".
                string NCM = linha[0].ToString().Replace(".", "").Replace("\r\n", "");
                bool Result = BuscaNCM(SharedVariables.apps.StrConn, NCM);

                if (Result == false)
                {
                    // Only missing codes are inserted; existing rows keep their description.
                    // Apostrophes are stripped and the text is uppercased. Wait makes the inserts
                    // run in sheet order.
                    Task.Run(() => ExecutarComando("insert into ncm_cest (ncm, descricao) values (@p0, @p1);", NCM, linha[1].ToString().Replace("'", "").ToUpper())).Wait();
                }
            }

        }

        public void NcmExcluir()
        {

            string path = System.AppDomain.CurrentDomain.BaseDirectory + @"AtualizacaoNCM\NCM_Excluir.xlsx";

            using (OleDbConnection conn = new OleDbConnection("Provider = Microsoft.ACE.OLEDB.12.0; Data Source = " + path + "; Extended Properties ='Excel 12.0 Xml; HDR = YES';"))
            {
                OleDbDataAdapter da = new OleDbDataAdapter("select * from[NCM$]", conn);

                try
                {
                    conn.Open();

                    DataTable ds = new DataTable();
                    da.Fill(ds);
                    conn.Close();

                    VerificacoesInativar(ds);

                }
                catch (Exception ex)
                {
                    Console.WriteLine("Erro ao acessar os dados:" + ex.Message);
                }
                finally
                {
                    conn.Close();
                }
            }
        }


        /// <summary>
        /// async void: NcmExcluir gets control back at the first await and returns before all rows
        /// are updated.
        /// </summary>
        private async void VerificacoesInativar(DataTable ds)
        {
            if (ds == null)
                return;

            foreach (DataRow linha in ds.DefaultView.Table.Rows)
            {
                string NCM = linha[0].ToString().Replace(".", "").Replace("\r\n", "");

                // Awaited, so the updates within this loop run one after another.
                await ExecutarComando("update ncm_cest set situacao ='I' where ncm = @p0;", NCM);
            }
        }



        private void AtualizarCest()
        {
            string path = System.AppDomain.CurrentDomain.BaseDirectory + @"AtualizacaoNCM\TABELA_CEST.xlsx";

            using (OleDbConnection conn = new OleDbConnection("Provider = Microsoft.ACE.OLEDB.12.0; Data Source = " + path + "; Extended Properties ='Excel 12.0 Xml; HDR = YES';"))
            {
                OleDbDataAdapter da = new OleDbDataAdapter("select * from[CEST$]", conn);

                try
                {
                    conn.Open();

                    DataTable ds = new DataTable();
                    da.Fill(ds);
                    conn.Close();

                    VerificacoesCest(ds);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Erro ao acessar os dados:" + ex.Message);
                }
                finally
                {
                    conn.Close();
                }
            }
        }

        public async void VerificacoesCest(DataTable ds)
        {
            if (ds == null)
                return;

            foreach (DataRow linha in ds.DefaultView.Table.Rows)
            {
                // Uses columns 0–3 and 5; column 4 is ignored. For example, a CEST of "01.001.00"
                // becomes "0100100".
                string CEST = linha[0].ToString().Replace(".", "").Replace("\r\n", "").Trim();
                string NCM = linha[1].ToString().Replace(".", "").Replace("\r\n", "").Trim();
                string SEGMENTO = linha[2].ToString().ToUpper().Replace("\r\n", "").Trim();
                string ITEM = linha[3].ToString().Replace("\r\n", "").Trim();
                string IND_ESCALA = linha[5].ToString().Replace("\r\n", "").Trim();

                // Matches rows by NCM, so a CEST row whose NCM is not in the table changes
                // nothing. When several CEST rows share one NCM, the last one processed wins.
                await ExecutarComando("update ncm_cest set cest = @p0, segmento = @p1, item = @p2, ind_escala = @p3 where ncm = @p4;", CEST, SEGMENTO, ITEM, IND_ESCALA, NCM);
            }
        }

        private async Task ExecutarComando(string sql, params object[] valores)
        {
            using (NpgsqlConnection conn = new NpgsqlConnection(SharedVariables.apps.StrConn))
            {
                try
                {
                    await conn.OpenAsync();

                    using (NpgsqlCommand comando = new NpgsqlCommand(sql, conn))
                    {
                        for (int i = 0; i < valores.Length; i++)
                            comando.Parameters.Add(new NpgsqlParameter("p" + i, NpgsqlDbType.Unknown) { Value = (object)valores[i] ?? DBNull.Value });

                        await comando.ExecuteNonQueryAsync();
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                }
            }
        }


        /// <summary>
        /// Returns true on the first matching row. It returns false when there is no match or when
        /// the query fails, and the caller then attempts an insert.
        /// </summary>
        public bool BuscaNCM(string StrCnn, string Pesquisa)
        {

            using (NpgsqlConnection conn = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    conn.Open();

                    var sqlConsulta = "SELECT * from ncm_cest where ncm = @ncm;";

                    using (NpgsqlCommand comando1 = new NpgsqlCommand(sqlConsulta, conn))
                    {
                        // The parameter name "ncm" binds to @ncm in the query.
                        comando1.Parameters.AddWithValue("ncm", (object)Pesquisa ?? DBNull.Value);

                        using (var dr = comando1.ExecuteReader())
                        {
                            if (dr.HasRows)
                            {
                                while (dr.Read())
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                }
            }



            return false;
        }
    }
}
