/*
 * Hands out and inspects document numbers kept in PostgreSQL. It covers the per-model sequence
 * counters in nfe_num, in both the plain and the _homo columns, the highest transmitted number in
 * nfe_cabecalho and nfs_cabecalho, the carta_nseqevento and id_lote pair for one nfe_cabecalho
 * row, and the id_avulso_desp counter. Every public method except MenorNumeracaoValidaNFSe first
 * checks SharedVariables.apps.VersaoWeb and, when it is set, returns what a web-service client
 * yields without touching the database. On the database path each statement gets its own
 * connection, and counters are read in one connection and written back in another, so a read and
 * its write are not one transaction. Errors go through Aux.MessagemErrosPostgres; when it returns
 * false they are emailed and shown, and the method returns null for list results or 0 for the
 * counter.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using ViewModel;
using EvreVik.ViewModel;
using EvreVik.Email;
using Npgsql;

namespace EvreVik.Selects
{
    /// <summary>
    /// Keeps no connection of its own: every method receives the connection string, so one instance
    /// can serve any database, and each list field holds only the result of the last call to its
    /// method.
    /// </summary>
    public class SelectNumNFe
    {
        /// <summary>
        /// Replaced by a new list at the start of every SelectNumSeqNFe call; on a null return it
        /// keeps whatever rows were read before the failure.
        /// </summary>
        public List<classNumNFe> ListNumerosSeqNFe;
        /// <summary>
        /// Same role as ListNumerosSeqNFe for SelectNumSeqNFeHomo.
        /// </summary>
        public List<classNumNFe> ListNumerosSeqNFeHomo;

        /// <summary>
        /// Filled by NFeNumAtual with the stored values, not raised by one.
        /// </summary>
        public List<classNumNFe> ListNumerosAtual;

        /// <summary>
        /// Holds at most one entry, since the query behind it ends in limit 1.
        /// </summary>
        public List<classNumNFe> ListNumeracaoValida;
        /// <summary>
        /// At most one entry, with only the NFSe number and series filled.
        /// </summary>
        public List<classNumNFe> ListNumeracaoValidaNFSe;

        /// <summary>
        /// Filled by SelectCartaNumEvento; empty when the nfe_cabecalho row does not exist.
        /// </summary>
        public List<classNumCartaCorrecao> ListNumCartaCorrecao;
        /// <summary>
        /// Returns each nfe_num row with its three counters already raised by one and reserves the
        /// one chosen by Modelo. Example: stored nfe_num_seq 120 with Modelo "55" gives 121 in the
        /// list; the update then sets 121 where the value is still 120, and if another process
        /// moved it to 121 first, no row matches and the method runs again, reading 122. On the
        /// database path nothing is awaited before the recursion, so that work runs synchronously
        /// on the caller's thread.
        /// </summary>
        public async Task<List<classNumNFe>> SelectNumSeqNFe(String StrConn, String Modelo)
        {
            ListNumerosSeqNFe = new List<classNumNFe>();

            // The database read and the write-back below are both skipped; the web client's list
            // is returned as it comes.
            if (SharedVariables.apps.VersaoWeb)
            {
                ListNumerosSeqNFe = await wNumNFe.SelectNumSeqNFe(Modelo);
                return ListNumerosSeqNFe;
            }

            using (var Conex1 = new NpgsqlConnection(StrConn))
            {
                // Hold the last row's raised values, and the update below uses these; they stay 0
                // when the table has no rows.
                int nfe_num_seq = 0, ncfe_num_seq = 0, nfse_num_seq = 0;

                try
                {
                    Conex1.Open();
                    // Grouping by every selected column makes each group a single distinct row, so
                    // each Max(...) + 1 is that row's own value plus one, not a table-wide
                    // maximum.
                    using (var Cmd1 = new NpgsqlCommand("SELECT (Max(nfe_num_seq) + 1) as nfe_num_seq, serie, (Max(nfce_num_seq) + 1) as nfce_num_seq, serie_nfce,  (Max(nfse_num_seq) + 1) as nfse_num_seq, nfse_serie from nfe_num group by nfe_num_seq, serie, nfce_num_seq, serie_nfce, nfse_num_seq, nfse_serie", Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(System.Data.CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    nfe_num_seq = ds1.GetInt32(ds1.GetOrdinal("nfe_num_seq"));
                                    ncfe_num_seq = ds1.GetInt32(ds1.GetOrdinal("nfce_num_seq"));
                                    nfse_num_seq = ds1.GetInt32(ds1.GetOrdinal("nfse_num_seq"));

                                    // Each value is read again from the reader instead of reusing
                                    // the locals, and the counters are cast to UInt32 for
                                    // classNumNFe.
                                    ListNumerosSeqNFe.Add(new classNumNFe((UInt32)ds1.GetInt32(ds1.GetOrdinal("nfe_num_seq")), ds1.GetInt32(ds1.GetOrdinal("serie")), (UInt32)ds1.GetInt32(ds1.GetOrdinal("nfce_num_seq")), ds1.GetInt32(ds1.GetOrdinal("serie_nfce")), (UInt32)ds1.GetInt32(ds1.GetOrdinal("nfse_num_seq")), ds1.GetString(ds1.GetOrdinal("nfse_serie"))));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // When MessagemErrosPostgres returns true the error is neither emailed nor
                    // shown, yet null is still returned, so callers must expect null as well as an
                    // empty list.
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectNumNFe - SelectNumSeqNFe()", ex.ToString());
                        MessageBox.Show("SelectNumNFe - SelectNumSeqNFe()" + "\r\n\r\n" + ex.ToString(), "SSL - Erro", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    return null;
                }

                String UPDATE = "";

                // Only "55", "65" and "98" pick a column, and only that column is written back.
                // The list still carries the other two incremented values, and those are not
                // stored. The update only writes rows still holding the value that was read; if
                // none does, the number was already taken elsewhere and the next one is read again.
                if (Modelo.Equals("55"))
                    UPDATE = "update nfe_num set nfe_num_seq = '" + (nfe_num_seq).ToString() + "' where nfe_num_seq = @lido";
                else if (Modelo.Equals("65"))
                    UPDATE = "update nfe_num set nfce_num_seq = '" + (ncfe_num_seq).ToString() + "' where nfce_num_seq = @lido";
                else if (Modelo.Equals("98"))
                    UPDATE = "update nfe_num set nfse_num_seq = '" + (nfse_num_seq).ToString() + "' where nfse_num_seq = @lido";

                using (var Conex2 = new NpgsqlConnection(StrConn))
                {
                    try
                    {
                        // A second connection is opened for the write while the read connection is
                        // still open inside the enclosing using.
                        Conex2.Open();
                        using (var pgCom = new NpgsqlCommand(UPDATE, Conex2))
                        {
                            // @lido is the value just read, the raised number minus one, so the
                            // update acts as a compare-and-set. With an empty table the locals are
                            // 0, @lido is -1, no row matches, and the Count check returns the
                            // empty list instead of looping.
                            pgCom.Parameters.AddWithValue("lido", (Modelo.Equals("55") ? nfe_num_seq : Modelo.Equals("65") ? ncfe_num_seq : nfse_num_seq) - 1);
                            // Callers read ListNumerosSeqNFe, so a number taken meanwhile is read again.
                            if (pgCom.ExecuteNonQuery() == 0 && ListNumerosSeqNFe.Count > 0)
                                return await SelectNumSeqNFe(StrConn, Modelo);
                        }
                    }
                    catch (Exception ex)
                    {
                        if (!Aux.MessagemErrosPostgres(ex.ToString()))
                        {
                            email.EnviaErro("SelectNumNFe - SelectNumSeqNFe()", UPDATE + "\r\n\r\n" + ex.ToString());
                            MessageBox.Show("SelectNumNFe - SelectNumSeqNFe()" + "\r\n\r\n" + ex.ToString(), "SSL - Erro", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                        // A null here means the number may have been read but not stored, so the
                        // value must not be used.
                        return null;
                    }
                }
            }
            return ListNumerosSeqNFe;
        }

        /// <summary>
        /// Reads the stored counters and series of every nfe_num row without raising or writing
        /// anything; the values match what SelectNumSeqNFe would hand out minus one.
        /// </summary>
        public async Task<List<classNumNFe>> NFeNumAtual(String StrConn)
        {
            ListNumerosAtual = new List<classNumNFe>();

            if (SharedVariables.apps.VersaoWeb)
            {
                ListNumerosAtual = await wNumNFe.NFeNumAtual();
                return ListNumerosAtual;
            }

            using (var Conex1 = new NpgsqlConnection(StrConn))
            {
                try
                {
                    Conex1.Open();
                    // No grouping or increment: each row comes back exactly as stored.
                    using (var Cmd1 = new NpgsqlCommand("SELECT nfe_num_seq, serie, nfce_num_seq, serie_nfce, nfse_num_seq, nfse_serie from nfe_num", Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(System.Data.CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    ListNumerosAtual.Add(new classNumNFe((UInt32)ds1.GetInt32(ds1.GetOrdinal("nfe_num_seq")), ds1.GetInt32(ds1.GetOrdinal("serie")), (UInt32)ds1.GetInt32(ds1.GetOrdinal("nfce_num_seq")), ds1.GetInt32(ds1.GetOrdinal("serie_nfce")), (UInt32)ds1.GetInt32(ds1.GetOrdinal("nfse_num_seq")), ds1.GetString(ds1.GetOrdinal("nfse_serie"))));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectNumNFe - NFeNumAtual()", ex.ToString());
                        MessageBox.Show("SelectNumNFe - NFeNumAtual()" + "\r\n\r\n" + ex.ToString(), "SSL - Erro", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    return null;
                }
            }
            return ListNumerosAtual;
        }

        /// <summary>
        /// Finds the production row (tpamb = 1, status 'T') of nfe_cabecalho with the largest
        /// num_nfe and returns its NFe and NFCe numbers and series. The NFSe slots are fixed at 0
        /// and "A".
        /// </summary>
        public async Task<List<classNumNFe>> MenorNumeracaoValida(String StrConn)
        {
            ListNumeracaoValida = new List<classNumNFe>();

            if (SharedVariables.apps.VersaoWeb)
            {
                ListNumeracaoValida = await wNumNFe.MenorNumeracaoValida();
                return ListNumeracaoValida;
            }

            using (var Conex1 = new NpgsqlConnection(StrConn))
            {
                try
                {
                    Conex1.Open();
                    // NULLS LAST keeps a group whose num_nfe is NULL behind every numbered one; only
                    // when no numbered group exists do the IsDBNull checks below turn it into
                    // 0. Each group is one combination of the four columns, so every max() is that
                    // group's own value and the four values belong together.
                    string SQL = "select max(n.num_nfe) as num_nfe, max(n.serie)as serie, max(num_nfce) as num_nfce, max(serie_nfce) as serie_nfce FROM nfe_cabecalho n where n.tpamb = 1 and n.status = 'T' GROUP  by num_nfe, serie, num_nfce, serie_nfce order by num_nfe DESC NULLS LAST limit 1; ";

                    using (var Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(System.Data.CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // Reset for each row, so a NULL column yields 0 rather than a
                                    // value left from an earlier row.
                                    uint num_nfe = 0, num_nfce = 0;
                                    int serie = 0, serie_nfce = 0;

                                    // Each column is checked on its own, so a group with a number
                                    // but a NULL series still keeps its number and gets series 0.
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("num_nfe")))
                                        num_nfe = (uint)ds1.GetInt32(ds1.GetOrdinal("num_nfe"));

                                    if (!ds1.IsDBNull(ds1.GetOrdinal("serie")))
                                        serie = ds1.GetInt32(ds1.GetOrdinal("serie"));

                                    if (!ds1.IsDBNull(ds1.GetOrdinal("num_nfce")))
                                        num_nfce = (uint)ds1.GetInt32(ds1.GetOrdinal("num_nfce"));

                                    if (!ds1.IsDBNull(ds1.GetOrdinal("serie_nfce")))
                                        serie_nfce = ds1.GetInt32(ds1.GetOrdinal("serie_nfce"));

                                    // Example: top group num_nfe 350, serie 1, num_nfce NULL,
                                    // serie_nfce NULL gives (350, 1, 0, 0, 0, "A").
                                    ListNumeracaoValida.Add(new classNumNFe(num_nfe, serie, num_nfce, serie_nfce, 0, "A"));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectNumNFe - MenorNumeracaoValida()", ex.ToString());
                        MessageBox.Show("SelectNumNFe - MenorNumeracaoValida()" + "\r\n\r\n" + ex.ToString(), "SSL - Erro", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    return null;
                }
            }
            return ListNumeracaoValida;
        }

        /// <summary>
        /// Same search over nfs_cabecalho, filtered by ambienteemi = 1 and status 'T'. It has no
        /// VersaoWeb branch, so it always queries the database through StrConn.
        /// </summary>
        public async Task<List<classNumNFe>> MenorNumeracaoValidaNFSe(String StrConn)
        {
            ListNumeracaoValidaNFSe = new List<classNumNFe>();

            using (var Conex1 = new NpgsqlConnection(StrConn))
            {
                try
                {
                    Conex1.Open();
                    // As in the NFe query, NULLS LAST keeps a NULL nnfs_e group behind every
                    // numbered one; only then do the guards below yield number 0 and series "A".
                    // Grouping by both columns makes each max() the group's own value.
                    string SQL = "select max(n.nnfs_e) as num_nfe, max(n.serie)as serie FROM nfs_cabecalho n where n.ambienteemi = 1 and n.status = 'T' GROUP  by nnfs_e, serie order by nnfs_e DESC NULLS LAST limit 1; ";

                    using (var Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(System.Data.CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    uint nnfs_e = 0;
                                    // Used as the series when the column is NULL, matching the "A"
                                    // that MenorNumeracaoValida puts in its NFSe slot.
                                    string serie = "A";

                                    if (!ds1.IsDBNull(ds1.GetOrdinal("num_nfe")))
                                        nnfs_e = (uint)ds1.GetInt32(ds1.GetOrdinal("num_nfe"));

                                    if (!ds1.IsDBNull(ds1.GetOrdinal("serie")))
                                        serie = ds1.GetString(ds1.GetOrdinal("serie"));

                                    // Only the NFSe slots are filled. Example: top row nnfs_e 57
                                    // with serie "B" gives (0, 0, 0, 0, 57, "B").
                                    ListNumeracaoValidaNFSe.Add(new classNumNFe(0,0,0,0, nnfs_e, serie));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectNumNFe - MenorNumeracaoValidaNFSe()", ex.ToString());
                        MessageBox.Show("SelectNumNFe - MenorNumeracaoValidaNFSe()" + "\r\n\r\n" + ex.ToString(), "SSL - Erro", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    return null;
                }
            }
            return ListNumeracaoValidaNFSe;
        }

        /// <summary>
        /// Same reservation as SelectNumSeqNFe, applied to the _homo counters and series columns.
        /// It has its own result field and the same retry when the compare-and-set update matches
        /// no row.
        /// </summary>
        public async Task<List<classNumNFe>> SelectNumSeqNFeHomo(String StrConn, String Modelo)
        {
            ListNumerosSeqNFeHomo = new List<classNumNFe>();

            if (SharedVariables.apps.VersaoWeb)
            {
                ListNumerosSeqNFeHomo = await wNumNFe.SelectNumSeqNFeHomo(Modelo);
                return ListNumerosSeqNFeHomo;
            }

            using (var Conex1 = new NpgsqlConnection(StrConn))
            {
                // The last row read drives the update below; all three stay 0 when no row is read.
                int nfe_num_seq_homo = 0, nfce_num_seq_homo = 0, nfse_num_seq_homo = 0;
                try
                {
                    Conex1.Open();
                    // Each counter comes back already raised by one, so the list holds the numbers
                    // to use, not the stored ones.
                    using (var Cmd1 = new NpgsqlCommand("SELECT (Max(nfe_num_seq_homo) + 1) as nfe_num_seq_homo, serie_homo, (Max(nfce_num_seq_homo) + 1) as nfce_num_seq_homo, serie_nfce_homo, (Max(nfse_num_seq_homo) + 1) as nfse_num_seq_homo,nfse_serie_homo from nfe_num group by nfe_num_seq, serie_homo, nfce_num_seq_homo, serie_nfce_homo, nfse_num_seq_homo, nfse_serie_homo ", Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(System.Data.CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("nfe_num_seq_homo")))
                                    {
                                        nfe_num_seq_homo = ds1.GetInt32(ds1.GetOrdinal("nfe_num_seq_homo"));
                                    }
                                    nfce_num_seq_homo = ds1.GetInt32(ds1.GetOrdinal("nfce_num_seq_homo"));
                                    nfse_num_seq_homo = ds1.GetInt32(ds1.GetOrdinal("nfse_num_seq_homo"));

                                    // The list entry is built from the reader directly, as in the
                                    // production method, with the _homo series in the series
                                    // slots.
                                    ListNumerosSeqNFeHomo.Add(new classNumNFe((UInt32)ds1.GetInt32(ds1.GetOrdinal("nfe_num_seq_homo")), ds1.GetInt32(ds1.GetOrdinal("serie_homo")), (UInt32)ds1.GetInt32(ds1.GetOrdinal("nfce_num_seq_homo")), ds1.GetInt32(ds1.GetOrdinal("serie_nfce_homo")), (UInt32)ds1.GetInt32(ds1.GetOrdinal("nfse_num_seq_homo")), ds1.GetString(ds1.GetOrdinal("nfse_serie_homo"))));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectNumNFe - SelectNumSeqNFeHomo()", ex.ToString());
                        MessageBox.Show("SelectNumNFe - SelectNumSeqNFeHomo()" + "\r\n\r\n" + ex.ToString(), "SSL - Erro", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    return null;
                }

                String UPDATE = "";

                // Only "55", "65" and "98" pick a _homo column. As in production, the update only
                // writes rows still holding the value that was read, else the next one is read again.
                if (Modelo.Equals("55"))
                    UPDATE = "update nfe_num set nfe_num_seq_homo = '" + (nfe_num_seq_homo).ToString() + "' where nfe_num_seq_homo = @lido";
                else if (Modelo.Equals("65"))
                    UPDATE = "update nfe_num set nfce_num_seq_homo = '" + (nfce_num_seq_homo).ToString() + "' where nfce_num_seq_homo = @lido";
                else if (Modelo.Equals("98"))
                    UPDATE = "update nfe_num set nfse_num_seq_homo = '" + (nfse_num_seq_homo).ToString() + "' where nfse_num_seq_homo = @lido";

                using (var Conex2 = new NpgsqlConnection(StrConn))
                {
                    try
                    {
                        Conex2.Open();
                        using (var pgCom = new NpgsqlCommand(UPDATE, Conex2))
                        {
                            // With an empty table the locals are 0, @lido is -1, no row is
                            // updated, and the Count check returns the empty list instead of
                            // retrying.
                            pgCom.Parameters.AddWithValue("lido", (Modelo.Equals("55") ? nfe_num_seq_homo : Modelo.Equals("65") ? nfce_num_seq_homo : nfse_num_seq_homo) - 1);
                            if (pgCom.ExecuteNonQuery() == 0 && ListNumerosSeqNFeHomo.Count > 0)
                                return await SelectNumSeqNFeHomo(StrConn, Modelo);
                        }
                    }
                    catch (Exception ex)
                    {
                        if (!Aux.MessagemErrosPostgres(ex.ToString()))
                        {
                            email.EnviaErro("SelectNumNFe - SelectNumSeqNFeHomo()", UPDATE + "\r\n\r\n" + ex.ToString());
                            MessageBox.Show("SelectNumNFe - SelectNumSeqNFeHomo()" + "\r\n\r\n" + ex.ToString(), "SSL - Erro", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                        return null;
                    }
                }
            }
            return ListNumerosSeqNFeHomo;
        }

        /// <summary>
        /// Prepares an event for nfe_cabecalho row id_nfe. It takes the next id_lote from nfe_num
        /// and the next carta_nseqevento of that row, returns them together, and writes both back.
        /// Example: max id_lote 7 and carta_nseqevento 2 give one entry (3, 8), nfe_num.id_lote
        /// becomes 8, and the row gets carta_nseqevento 3 and carta_correcao 'S'.
        /// </summary>
        public async Task<List<classNumCartaCorrecao>> SelectCartaNumEvento(String StrConn, int id_nfe)
        {
            ListNumCartaCorrecao = new List<classNumCartaCorrecao>();

            if (SharedVariables.apps.VersaoWeb)
            {
                classWebServiceRestFull.classWebNFe wNFe = new classWebServiceRestFull.classWebNFe();
                ListNumCartaCorrecao = await wNFe.SelectCartaNumEvento(id_nfe.ToString());
                return ListNumCartaCorrecao;
            }

            // carta_nseqevento stays 0 when no nfe_cabecalho row has id_nfe. The list is then
            // empty, the lot counter is still written, and the second update matches no row.
            int carta_nseqevento = 0, id_lote = 0;

            // Both reads share one try, so a failure in either returns null before anything is
            // written.
            try
            {
                using (var Conex1 = new NpgsqlConnection(StrConn))
                {
                    Conex1.Open();
                    // Without GROUP BY the aggregate always yields exactly one row: the table-wide
                    // maximum plus one.
                    using (var Cmd1 = new NpgsqlCommand("SELECT (max(id_lote) + 1) as id_lote from nfe_num", Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(System.Data.CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // Runs once, since the aggregate query returns a single row.
                                    id_lote = ds1.GetInt32(ds1.GetOrdinal("id_lote"));
                                }
                            }
                        }
                    }
                }

                using (var Conex1 = new NpgsqlConnection(StrConn))
                {
                    Conex1.Open();
                    // id_nfe is an int, so the quoted literal holds only digits; a row with more
                    // than one match would add one entry per match, each paired with the same
                    // id_lote.
                    using (var Cmd1 = new NpgsqlCommand("SELECT ((carta_nseqevento) + 1) as carta_nseqevento from nfe_cabecalho where id ='" + id_nfe.ToString() + "'", Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(System.Data.CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    carta_nseqevento = ds1.GetInt32(ds1.GetOrdinal("carta_nseqevento"));

                                    ListNumCartaCorrecao.Add(new classNumCartaCorrecao(ds1.GetInt32(ds1.GetOrdinal("carta_nseqevento")), id_lote));
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (!Aux.MessagemErrosPostgres(ex.ToString()))
                {
                    email.EnviaErro("SelectNumNFe - SelectCartaNumEvento()", ex.ToString());
                    MessageBox.Show("SelectNumNFe - SelectCartaNumEvento()" + "\r\n\r\n" + ex.ToString(), "SSL - Erro", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                return null;
            }
            // With no WHERE clause every nfe_num row gets the new lot number. A failure here
            // returns null even though ListNumCartaCorrecao already holds the entry.
            String UPDATE = "update nfe_num set id_lote ='" + id_lote.ToString() + "'";

            using (var Conex2 = new NpgsqlConnection(StrConn))
            {
                try
                {
                    Conex2.Open();
                    using (var pgCom = new NpgsqlCommand(UPDATE, Conex2))
                    {
                        pgCom.ExecuteNonQuery();
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectNumNFe - SelectCartaNumEvento()", UPDATE + "\r\n\r\n" + ex.ToString());
                        MessageBox.Show("SelectNumNFe - SelectCartaNumEvento()" + "\r\n\r\n" + ex.ToString(), "SSL - Erro", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    return null;
                }
            }
            // Written after the lot counter in a separate connection; if this write fails, id_lote
            // has already advanced.
            UPDATE = "update nfe_cabecalho set carta_nseqevento = '" + carta_nseqevento.ToString() + "', carta_correcao ='S' where id ='" + id_nfe.ToString() + "'";

            using (var Conex2 = new NpgsqlConnection(StrConn))
            {
                try
                {
                    Conex2.Open();
                    using (var pgCom = new NpgsqlCommand(UPDATE, Conex2))
                    {
                        pgCom.ExecuteNonQuery();
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectNumNFe - SelectCartaNumEvento()", UPDATE + "\r\n\r\n" + ex.ToString());
                        MessageBox.Show("SelectNumNFe - SelectCartaNumEvento()" + "\r\n\r\n" + ex.ToString(), "SSL - Erro", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    return null;
                }
            }
            return ListNumCartaCorrecao;
        }

        /// <summary>
        /// Looks in nfe_duplicata for the given id_clifor, number and series and returns id_nf of
        /// the last row read, or 0 when none matches. A failure returns Existe as it stands,
        /// normally 0, so 0 covers both an absent record and a failed query.
        /// </summary>
        public async Task<int> VerifSeNFExiste(String StrConn, int id_clifor, int num_nfe, int num_serie_nf)
        {
            int Existe = 0;

            if (SharedVariables.apps.VersaoWeb)
            {
                classWebServiceRestFull.classWebNumNFe w_web = new classWebServiceRestFull.classWebNumNFe();
                return await w_web.VerifSeNFExiste(id_clifor.ToString(), num_nfe.ToString(), num_serie_nf.ToString());
            }

            using (var Conex1 = new NpgsqlConnection(StrConn))
            {
                try
                {
                    Conex1.Open();
                    using (var Cmd1 = new NpgsqlCommand("select d.id_nf from nfe_duplicata d where d.id_clifor = '" + id_clifor.ToString() + "' and d.num_nfe = '" + num_nfe.ToString() + "' and d.num_serie_nf = '" + num_serie_nf.ToString() + "'", Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(System.Data.CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                                while (ds1.Read())
                                {
                                    // With several matches each overwrites the previous one, and
                                    // the query sets no ORDER BY, so which id_nf survives is not
                                    // fixed.
                                    Existe = ds1.GetInt32(ds1.GetOrdinal("id_nf"));
                                }
                        }
                    }
                    // Returned from inside the using, so the connection is disposed after the
                    // value is taken.
                    return Existe;
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectNumNFe - VerifSeNFExiste()", ex.ToString());
                        MessageBox.Show("SelectNumNFe - VerifSeNFExiste()" + "\r\n\r\n" + ex.ToString(), "SSL - Erro", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    return Existe;
                }
            }
        }

        /// <summary>
        /// Reserves the next id_avulso_desp by reading max + 1 from nfe_num and writing it to every
        /// row. Example: stored 41 returns 42, and every row then holds 42. It returns 0 when
        /// either step fails, so callers can treat 0 as no id.
        /// </summary>
        public async Task<int> CriaIdNFTitulo(String StrConn)
        {
            Int32 id_avulso_desp = 0;

            if (SharedVariables.apps.VersaoWeb)
            {
                classWebServiceRestFull.classWebNumNFe w_web = new classWebServiceRestFull.classWebNumNFe();
                return await w_web.CriaIdNFTitulo();
            }

            using (var Conex1 = new NpgsqlConnection(StrConn))
            {
                try
                {
                    Conex1.Open();
                    // Without GROUP BY this yields one row; it holds NULL only if every stored
                    // value is NULL or the table is empty.
                    using (var Cmd1 = new NpgsqlCommand("SELECT (Max(id_avulso_desp) + 1) as id_avulso_desp from nfe_num ", Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(System.Data.CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    id_avulso_desp = ds1.GetInt32(ds1.GetOrdinal("id_avulso_desp"));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectNumNFe - CriaIdNFTitulo()", ex.ToString());
                        MessageBox.Show("SelectNumNFe - CriaIdNFTitulo()" + "\r\n\r\n" + ex.ToString(), "SSL - Erro", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    // Returning here skips the write, so the counter is not advanced on a failed
                    // read.
                    return 0;
                }
            }
            // No WHERE clause, so every row of nfe_num receives the value, as with id_lote.
            String UPDATE = "update nfe_num set id_avulso_desp = '" + id_avulso_desp.ToString() + "'";

            using (var Conex3 = new NpgsqlConnection(StrConn))
            {
                try
                {
                    Conex3.Open();
                    using (var pgCom = new NpgsqlCommand(UPDATE, Conex3))
                    {
                        pgCom.ExecuteNonQuery();
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectNumNFe - CriaIdNFTitulo()", UPDATE + "\r\n\r\n" + ex.ToString());
                        MessageBox.Show("SelectNumNFe - CriaIdNFTitulo()" + "\r\n\r\n" + ex.ToString(), "SSL - Erro", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    return 0;
                }
            }
            // The value is returned only after the write-back succeeded.
            return id_avulso_desp;
        }

        #region Variaveis de Conexão

        /// <summary>
        /// Current WPF application cast with as, so it is null when the running Application is not
        /// an App.
        /// </summary>
        readonly App app = Application.Current as App;
        /// <summary>
        /// Its MessagemErrosPostgres result decides, in every catch block, whether an error is
        /// emailed and shown or stays silent.
        /// </summary>
        readonly classAuxiliarTelas Aux = new classAuxiliarTelas();
        /// <summary>
        /// Sends the error reports, each tagged with class and method name and, for failed writes,
        /// with the SQL text.
        /// </summary>
        readonly EnviaEmailSSL email = new EnviaEmailSSL();
        /// <summary>
        /// One web client shared by the methods whose VersaoWeb branch goes through wNumNFe;
        /// SelectCartaNumEvento, VerifSeNFExiste and CriaIdNFTitulo create their own client
        /// instead.
        /// </summary>
        private readonly classWebServiceRestFull.classWebNumNFe wNumNFe = new classWebServiceRestFull.classWebNumNFe();

        #endregion
    }
}
