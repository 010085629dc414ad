/*
 * Exports one month's XML documents from PostgreSQL into a zip on the Desktop, and lists the years
 * that have documents. SelectXMLs rebuilds a folder named from Mes and Ano, then calls the
 * outgoing, service and incoming queries in that order, writing each document as its key plus .xml
 * into a subfolder per kind, with cancellation XMLs in an XML Cancelamento subfolder. Each query
 * method replaces the shared XMLs list, fills it from a DataTable and returns it, or null on any
 * error, which stops the export. The folder is then zipped beside itself and deleted.
 */
using EvreVik.Email;
using EvreVik.sql_Insert;
using ViewModel;
using Npgsql;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace EvreVik.Selects
{
    public class SelectXMLContador
    {
        /// <summary>
        /// Mails the exception text from the query methods, from BuscaAnos and from the zip step.
        /// </summary>
        private EnviaEmailSSL email = new EnviaEmailSSL();
        private classAuxiliarTelas Aux = new classAuxiliarTelas();
        /// <summary>
        /// Replaced by a new list at the start of each query method rather than cleared, so a list
        /// already returned to SelectXMLs is not changed by the next query.
        /// </summary>
        private List<ClassXMLs> XMLs = new List<ClassXMLs>();

        /// <summary>
        /// Mes and Ano go both into the folder name and, as text, into the SQL casts; with Mes 5
        /// the folder is the Desktop path followed by "XMLs 5-" and Ano.
        /// </summary>
        public void SelectXMLs(string StrConn, string Mes, string Ano)
        {
            string PastaPrincipal = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

            string Pasta = PastaPrincipal + @"\XMLs " + Mes + @"-" + Ano;

            // Removing an earlier export of the same period keeps its files out of the new zip;
            // the check below then finds the folder gone and recreates it empty.
            if (Directory.Exists(Pasta))
            {
                Directory.Delete(Pasta, true);
            }

            bool ExistsDir = System.IO.Directory.Exists(Pasta);

            if (!ExistsDir)
                System.IO.Directory.CreateDirectory(Pasta);

            // An early return here or after a later query leaves the folder on the Desktop holding
            // the files written so far, and no zip is made.
            List<ClassXMLs> list1 = SelectByteXMLSaida(StrConn, Mes, Ano);
            // A failed query or an unreadable row gives null: the export stops there and the
            // success message below is not shown.
            if (list1 == null)
            {
                MessageBox.Show("Não foi possível ler os XMLs no banco de dados. Os XMLs não foram salvos.", "SSL Info", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // Rows are split by model: those equal to the NFCe enum value go to NFCe, those with
            // 55 go to NFe, and a row matching neither is not written. Subfolders are made only
            // when a row needs them, so a period with no NFCe has no NFCe folder.
            foreach (var x in list1.Where(x => x.modelo == (int)classModeloDanfe.Modelo.DANFE_NFCe))
            {
                ExistsDir = System.IO.Directory.Exists(Pasta + @"\XML de Saida\NFCe");
                if (!ExistsDir)
                    System.IO.Directory.CreateDirectory(Pasta + @"\XML de Saida\NFCe");

                // WriteAllBytes replaces an existing file, so when two rows share a key, for
                // instance a note joined to two cancellation rows, only the last row read remains
                // on disk.
                System.IO.File.WriteAllBytes(Pasta + @"\XML de Saida\NFCe\" + x.chave + ".xml", x.xml_nota.ToArray());

                // xml_cancel is null when the LEFT JOIN found no cancellation row for the note.
                if (x.xml_cancel != null)
                {
                    ExistsDir = System.IO.Directory.Exists(Pasta + @"\XML de Saida\NFCe\XML Cancelamento");
                    if (!ExistsDir)
                        System.IO.Directory.CreateDirectory(Pasta + @"\XML de Saida\NFCe\XML Cancelamento");

                    System.IO.File.WriteAllBytes(Pasta + @"\XML de Saida\NFCe\XML Cancelamento\" + x.chave + ".xml", x.xml_cancel.ToArray());

                }
            }

            // Same layout for model 55 rows, under NFe.
            foreach (var x in list1.Where(x => x.modelo == 55))
            {
                ExistsDir = System.IO.Directory.Exists(Pasta + @"\XML de Saida\NFe");
                if (!ExistsDir)
                    System.IO.Directory.CreateDirectory(Pasta + @"\XML de Saida\NFe");

                System.IO.File.WriteAllBytes(Pasta + @"\XML de Saida\NFe\" + x.chave + ".xml", x.xml_nota.ToArray());

                if (x.xml_cancel != null)
                {
                    ExistsDir = System.IO.Directory.Exists(Pasta + @"\XML de Saida\NFe\XML Cancelamento");
                    if (!ExistsDir)
                        System.IO.Directory.CreateDirectory(Pasta + @"\XML de Saida\NFe\XML Cancelamento");

                    System.IO.File.WriteAllBytes(Pasta + @"\XML de Saida\NFe\XML Cancelamento\" + x.chave + ".xml", x.xml_cancel.ToArray());
                }
            }

            List<ClassXMLs> list2 = SelectByteXMLServico(StrConn, Mes, Ano);
            if (list2 == null)
            {
                MessageBox.Show("Não foi possível ler os XMLs no banco de dados. Os XMLs não foram salvos.", "SSL Info", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // Every service row goes to NFSe whatever its modelo value.
            foreach (var x in list2)
            {
                ExistsDir = System.IO.Directory.Exists(Pasta + @"\XML de Saida\NFSe");
                if (!ExistsDir)
                    System.IO.Directory.CreateDirectory(Pasta + @"\XML de Saida\NFSe");

                System.IO.File.WriteAllBytes(Pasta + @"\XML de Saida\NFSe\" + x.chave + ".xml", x.xml_nota.ToArray());

                if (x.xml_cancel != null)
                {
                    ExistsDir = System.IO.Directory.Exists(Pasta + @"\XML de Saida\NFSe\XML Cancelamento");
                    if (!ExistsDir)
                        System.IO.Directory.CreateDirectory(Pasta + @"\XML de Saida\NFSe\XML Cancelamento");

                    System.IO.File.WriteAllBytes(Pasta + @"\XML de Saida\NFSe\XML Cancelamento\" + x.chave + ".xml", x.xml_cancel.ToArray());
                }
            }

            List<ClassXMLs> list3 = SelectByteXMLEntrada(StrConn, Mes, Ano);
            if (list3 == null)
            {
                MessageBox.Show("Não foi possível ler os XMLs no banco de dados. Os XMLs não foram salvos.", "SSL Info", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // Incoming rows never carry a cancellation XML, so only the note file is written,
            // under XML de Entrada.
            foreach (var x in list3)
            {
                ExistsDir = System.IO.Directory.Exists(Pasta + @"\XML de Entrada\NFe");
                if (!ExistsDir)
                    System.IO.Directory.CreateDirectory(Pasta + @"\XML de Entrada\NFe");

                System.IO.File.WriteAllBytes(Pasta + @"\XML de Entrada\NFe\" + x.chave + ".xml", x.xml_nota.ToArray());
            }

            // Only the zip step is inside this try, so file-writing errors above go to the caller.
            try
            {
                // ZipFile.CreateFromDirectory throws when the target file already exists, so an
                // older zip of the same period is removed first. The zip sits next to the folder,
                // with the same name plus .zip.
                if (File.Exists(Pasta + ".zip"))
                {
                    File.Delete(Pasta + ".zip");
                }

                ZipFile.CreateFromDirectory(Pasta, Pasta + ".zip");

                Thread.Sleep(500);
                // The folder is removed only after the zip has been created; if zipping throws,
                // the folder stays on the Desktop and the catch reports the error.
                if (Directory.Exists(Pasta))
                    Directory.Delete(Pasta, true);
            }
            catch (Exception erro)
            {
                email.EnviaErro("SelectXMLs - SelectByteXML()", erro.ToString());
                MessageBox.Show(erro.ToString(), "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
            }

            // Reached after the catch as well, so this message also follows a failed zip step.
            MessageBox.Show("Os XMLs foram salvos no Desktop na pasta XMLs " + Mes + " - " + Ano, "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// EXTRACT returns double precision, so Mes and Ano are cast to the same type in SQL. Text
        /// that is not a number makes the cast fail, the catch runs and null is returned.
        /// </summary>
        public List<ClassXMLs> SelectByteXMLSaida(string StrConn, string Mes, string Ano)
        {
            DataTable dt = new DataTable();
            XMLs = new List<ClassXMLs>();

            using (NpgsqlConnection Conex = new NpgsqlConnection(StrConn))
            {
                try
                {
                    Conex.Open();
                    // Each header is matched with its stored outgoing XML by id_nf; the LEFT JOIN
                    // keeps notes that have no cancellation, giving NULL in xml_cancel. The period
                    // is taken from the XML row's data_emisao, not from the header.
                    string SQL = "select c.modelo, c.chave_nfe, x.xml as xml_nota, " +
                                        "nc.xml as xml_cancel " +
                                        "from nfe_xml_saida x, nfe_cabecalho c " +
                                        "LEFT join nfe_xml_cancelamento nc on c.id = nc.id_nf " +
                                        "where x.id_nf = c.id and EXTRACT(MONTH from x.data_emisao) = CAST(@Mes AS double precision) and EXTRACT(year from x.data_emisao) = CAST(@Ano AS double precision)";

                    using (NpgsqlCommand Cmd = new NpgsqlCommand(SQL, Conex))
                    {
                        // A null Mes or Ano is sent as SQL NULL, the comparison is never true, and
                        // an empty list comes back rather than null. Text such as "05" casts to 5
                        // and matches the fifth month.
                        Cmd.Parameters.AddWithValue("Mes", (object)Mes ?? DBNull.Value);
                        Cmd.Parameters.AddWithValue("Ano", (object)Ano ?? DBNull.Value);

                        using (NpgsqlDataReader rdr = Cmd.ExecuteReader(CommandBehavior.Default))
                        {
                            // With no rows the empty list is returned, which SelectXMLs treats as
                            // success with nothing to write.
                            if (rdr.HasRows)
                            {
                                // Load reads the whole result into memory, so every XML of the
                                // period is held at once before any file is written.
                                dt.Load(rdr);
                                foreach (DataRow x in dt.Rows)
                                {
                                    byte[] by = null;
                                    // x[3] is the fourth selected column, xml_cancel; the check by
                                    // position and the read by name point at the same column only
                                    // while the SELECT keeps this column order.
                                    if (x[3] != DBNull.Value)
                                        by = (byte[])x["xml_cancel"];

                                    // A NULL xml_nota fails the byte[] cast, and the catch then
                                    // returns null.
                                    XMLs.Add(new ClassXMLs(Convert.ToInt16(x["modelo"]), x["chave_nfe"].ToString(), (byte[])x["xml_nota"], by));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // When MessagemErrosPostgres returns true the error is not mailed; null is
                    // returned in both cases.
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectXMLContador - SelectByteXML()", ex.ToString());
                    }

                    return null;
                }
            }

            return XMLs;
        }

        /// <summary>
        /// Reads the period's service documents; aliasing mod and refnf to modelo and chave_nfe
        /// lets the row mapping match SelectByteXMLSaida's.
        /// </summary>
        public List<ClassXMLs> SelectByteXMLServico(string StrConn, string Mes, string Ano)
        {
            DataTable dt = new DataTable();
            XMLs = new List<ClassXMLs>();

            using (NpgsqlConnection Conex = new NpgsqlConnection(StrConn))
            {
                try
                {
                    Conex.Open();
                    // Cancellations are joined on id_nfs, and the period again comes from the XML
                    // row's data_emisao.
                    string SQL = "select c.mod as modelo, c.refnf as chave_nfe, x.xml as xml_nota, " +
                                        "nc.xml as xml_cancel " +
                                        "from nfs_xml_saida x, nfs_cabecalho c " +
                                        "LEFT join nfse_xml_cancelamento nc on c.id = nc.id_nfs " +
                                        "where x.id_nfs = c.id and EXTRACT(MONTH from x.data_emisao) = CAST(@Mes AS double precision) and EXTRACT(year from x.data_emisao) = CAST(@Ano AS double precision)";

                    using (NpgsqlCommand Cmd = new NpgsqlCommand(SQL, Conex))
                    {
                        Cmd.Parameters.AddWithValue("Mes", (object)Mes ?? DBNull.Value);
                        Cmd.Parameters.AddWithValue("Ano", (object)Ano ?? DBNull.Value);

                        using (NpgsqlDataReader rdr = Cmd.ExecuteReader(CommandBehavior.Default))
                        {
                            if (rdr.HasRows)
                            {
                                dt.Load(rdr);
                                foreach (DataRow x in dt.Rows)
                                {
                                    byte[] by = null;
                                    // Same positional check: index 3 has to stay the xml_cancel
                                    // column.
                                    if (x[3] != DBNull.Value)
                                        by = (byte[])x["xml_cancel"];

                                    // A NULL xml_nota fails the cast here too, and the catch turns
                                    // the whole result into null.
                                    XMLs.Add(new ClassXMLs(Convert.ToInt16(x["modelo"]), x["chave_nfe"].ToString(), (byte[])x["xml_nota"], by));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectXMLContador - SelectByteXML()", ex.ToString());
                    }

                    return null;
                }
            }

            return XMLs;
        }

        /// <summary>
        /// Reads the period's incoming documents; they carry no cancellation XML, and every row
        /// gets model 55.
        /// </summary>
        public List<ClassXMLs> SelectByteXMLEntrada(string StrConn, string Mes, string Ano)
        {
            DataTable dt = new DataTable();
            XMLs = new List<ClassXMLs>();

            using (NpgsqlConnection Conex = new NpgsqlConnection(StrConn))
            {
                try
                {
                    Conex.Open();
                    // The literal '55' comes back as text and Convert.ToInt16 below turns it into
                    // 55; the key comes from c.chave instead of chave_nfe.
                    string SQL = "select '55' as modelo, c.chave, x.xml as xml_nota " +
                                        "from nfe_xml_entrada x, nfe_imp_cab_xml c " +
                                        "where x.id_nf = c.id and EXTRACT(MONTH from x.data_emisao) = CAST(@Mes AS double precision) and EXTRACT(year from x.data_emisao) = CAST(@Ano AS double precision)";

                    using (NpgsqlCommand Cmd = new NpgsqlCommand(SQL, Conex))
                    {
                        Cmd.Parameters.AddWithValue("Mes", (object)Mes ?? DBNull.Value);
                        Cmd.Parameters.AddWithValue("Ano", (object)Ano ?? DBNull.Value);

                        using (NpgsqlDataReader rdr = Cmd.ExecuteReader(CommandBehavior.Default))
                        {
                            if (rdr.HasRows)
                            {
                                dt.Load(rdr);
                                foreach (DataRow x in dt.Rows)
                                {

                                    // The cancellation slot is always null for incoming rows.
                                    XMLs.Add(new ClassXMLs(Convert.ToInt16(x["modelo"]), x["chave"].ToString(), (byte[])x["xml_nota"], null));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectXMLContador - SelectByteXML()", ex.ToString());
                    }

                    return null;
                }
            }

            return XMLs;
        }

        /// <summary>
        /// Lists the distinct years found in the issue dates of outgoing headers, imported headers
        /// and service headers, newest first, as text. Errors are caught, and whatever years were
        /// added before the failure are returned.
        /// </summary>
        public async Task<ObservableCollection<string>> BuscaAnos(string StrCnn)
        {
            ObservableCollection<string> ListAnos = new ObservableCollection<string>();

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    // No await is reached, so the query runs on the calling thread and the task is
                    // complete when returned.
                    Conex1.Open();
                    // A NULL date gives a NULL row, and PostgreSQL sorts NULL first under DESC.
                    // Such rows are skipped below before GetDouble reads them.
                    string SQL = "select distinct EXTRACT(year from data_emissao) as data_emissao from (select data_emissao " +
                                        "from nfe_cabecalho UNION all select data_emissao " +
                                        "from nfe_imp_cab_xml UNION all select demi as data_emissao " +
                                        "from nfs_cabecalho UNION all select data_emissao " +
                                        "from nfe_imp_cab_xml) as aa order by data_emissao desc";

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    if (ds1.IsDBNull(ds1.GetOrdinal("data_emissao")))
                                        continue;

                                    // The year is formatted with the current culture, and any '.'
                                    // or ',' in that text is removed before the string is added.
                                    string Anos = ds1.GetDouble(ds1.GetOrdinal("data_emissao")).ToString().Replace(".","").Replace(",", "");

                                    ListAnos.Add(Anos);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectXMLContador - BuscaAnos()", ex.ToString());
                    }
                }
            }

            return ListAnos;
        }
    }
}
