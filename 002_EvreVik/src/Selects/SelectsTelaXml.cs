/*
 * Supports importing XML documents into the nfe tables. It looks up an import header by key, the
 * highest header id, a supplier's id by CNPJ, and the products linked to a supplier. It also reads
 * stored XML bytes and saves an XML file or byte array into nfe_xml_entrada. Methods with a web
 * counterpart check SharedVariables.apps.VersaoWeb and delegate to the shared wImport instance;
 * SelectMaxId, the byte readers and the byte-array save always use PostgreSQL. Lookups report
 * failure by returning 0, null or the list built so far.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Npgsql;
using System.Diagnostics;
using System.Windows;
using ViewModel;
using EvreVik.classWebServiceRestFull;

namespace EvreVik.Selects
{
    public class SelectsTelaXml
    {
        /// <summary>
        /// Used only to reset the id sequence after a primary-key clash when saving XML.
        /// </summary>
        ClassUpdate sql = new ClassUpdate();
        classWebImportNFe wImport = new classWebImportNFe();
        /// <summary>
        /// Null until BuscaMeuCodigo runs; it then holds the last list that method produced.
        /// </summary>
        public List<prodFornecedor> myList = null;

        public async System.Threading.Tasks.Task<int> IdCabNFEntrada(string StrCnn, string Chave)
        {
            if (SharedVariables.apps.VersaoWeb)
            {
                return await wImport.IdCabNFEntrada(Chave);
            }
            else
            {
                using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
                {
                    try
                    {
                        Conex1.Open();
                        // Only rows with cancelado = 'F' match, so a key whose import was
                        // cancelled gives 0. The first matching id is returned, and a null Chave
                        // is sent as an empty string.
                        string SQL = "select id from nfe_imp_cab_xml where chave = @chave and cancelado = 'F'";

                        using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                        {
                            Cmd1.Parameters.AddWithValue("chave", Chave ?? "");

                            using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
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
                        // Errors go only to the console, and the method then returns 0.
                        Console.WriteLine(ex.ToString());
                    }
                    return 0;
                }
            }
        }

        /// <summary>
        /// Database-only. On an empty table max gives NULL, so GetInt32 throws and the catch turns
        /// that into 0.
        /// </summary>
        public async System.Threading.Tasks.Task<int> SelectMaxId(string StrCnn)
        {
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    string SQL = "select max(id) as id from nfe_imp_cab_xml";

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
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
                    Console.WriteLine(ex.ToString());
                }
                return 0;
            }
        }

        public async System.Threading.Tasks.Task<int> VerificExistFornecedor(string StrCnn, string CNPJ)
        {
            if (SharedVariables.apps.VersaoWeb)
            {
                return await wImport.VerificExistFornecedor(CNPJ);
            }

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();
                    // Returns id_clifor of the first row whose cnpj_cpf matches, or 0 when nothing
                    // matches or an error occurs. A null CNPJ is sent as an empty string.
                    string SQL = "select id_clifor, cnpj_cpf from clifor where cnpj_cpf = @cnpj_cpf";

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        Cmd1.Parameters.AddWithValue("cnpj_cpf", CNPJ ?? "");

                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    return ds1.GetInt32(ds1.GetOrdinal("id_clifor"));                                    
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(ex.Message);
                    return 0;
                }
                return 0;
            }
        }

        public async System.Threading.Tasks.Task<List<prodFornecedor>> BuscaMeuCodigo(string StrCnn, string CodFonecedor, int id_fornec, int id_prod)
        {
            if (SharedVariables.apps.VersaoWeb)
            {
                // In web mode only the supplier code and supplier id are passed, so id_prod has no
                // effect here.
                myList = await wImport.BuscaMeuCodigo(CodFonecedor, id_fornec.ToString());

                return myList;
            }
            else
            {
                using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
                {
                    try
                    {
                        // The list is reset before Open, so after an error the caller gets an
                        // empty or partly filled list, never the previous one.
                        myList = new List<prodFornecedor>();
                        Conex1.Open();
                        string SQL = "";
                        // With id_prod > 0 the link is found by product id and CodFonecedor is
                        // ignored. Otherwise it is found by the supplier's product code. Both
                        // variants are limited to the supplier id_fornec.
                        if (id_prod > 0)
                            SQL = "Select pf.id, pf.id_prod, p.codigo, p.descricao, p.unid_uso, p.ax_padrao, p.controlar_estoque, p.cfop_entrada from produto_cad p, produto_fornecedor pf where p.id_prod = pf.id_prod and pf.id_prod = '" + id_prod.ToString() + "' and pf.id_clifor ='" + id_fornec.ToString() + "'";
                        else
                            SQL = "Select pf.id, pf.id_prod, p.codigo, p.descricao, p.unid_uso, p.ax_padrao, p.controlar_estoque, p.cfop_entrada from produto_cad p, produto_fornecedor pf where p.id_prod = pf.id_prod and pf.cod_fornecedor = @cod_fornecedor and pf.id_clifor ='" + id_fornec.ToString() + "'";

                        using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                        {
                            // The parameter is added only for the variant whose SQL contains
                            // @cod_fornecedor.
                            if (id_prod <= 0)
                                Cmd1.Parameters.AddWithValue("cod_fornecedor", CodFonecedor ?? "");

                            using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                            {
                                if (ds1.HasRows)
                                {
                                    while (ds1.Read())
                                    {
                                        string cfop_entrada = "";
                                        // cfop_entrada is read as an integer and kept as text;
                                        // NULL becomes an empty string.
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("cfop_entrada"))) cfop_entrada = ds1.GetInt32(ds1.GetOrdinal("cfop_entrada")).ToString();
                                        
                                        // ax_padrao is read as a 16-bit value and widened to int,
                                        // while the other text columns are read with no null
                                        // check.
                                        myList.Add(new prodFornecedor(ds1.GetInt32(ds1.GetOrdinal("id")),
                                                                      ds1.GetInt32(ds1.GetOrdinal("id_prod")),
                                                                      ds1.GetString(ds1.GetOrdinal("codigo")), 
                                                                      ds1.GetString(ds1.GetOrdinal("descricao")),
                                                                      ds1.GetString(ds1.GetOrdinal("unid_uso")),
                                                                      ds1.GetInt16(ds1.GetOrdinal("ax_padrao")),
                                                                      ds1.GetBoolean(ds1.GetOrdinal("controlar_estoque")),
                                                                      cfop_entrada));
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Debug.WriteLine(ex.Message);
                    }
                    return myList;
                }
            }
        }       

        /// <summary>
        /// One product linked to a supplier, built from a row of the join in BuscaMeuCodigo, with
        /// cfop_entrada kept as text.
        /// </summary>
        public class prodFornecedor
        {
            public int id { get; set; }
            public int id_prod { get; set; }
            public string codigo { get; set; }
            public string descricao { get; set; }
            public string unid_uso { get; set; }
            public int ax_padrao { get; set; }
            public bool controlar_estoque { get; set; }
            public string cfop_entrada { get; set; }

            public prodFornecedor(int id, int id_prod, string codigo, string descricao, string unid_uso, int ax_padrao, bool controlar_estoque, string cfop_entrada)
            {
                this.id = id;
                this.id_prod = id_prod;
                this.codigo = codigo;
                this.descricao = descricao;
                this.unid_uso = unid_uso;
                this.ax_padrao = ax_padrao;
                this.controlar_estoque = controlar_estoque;
                this.cfop_entrada = cfop_entrada;
            }
        }

        /// <summary>
        /// Returns the xml column for id_nf = Id_NFe. With no matching row ExecuteScalar gives
        /// null, and the cast passes that through. A NULL column or any other failure is caught and
        /// also gives null.
        /// </summary>
        public byte[] SelectByteXML(string StrConn, int Id_NFe)
        {
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
            {
                try
                {
                    Conex1.Open();
                    NpgsqlCommand cmd = new NpgsqlCommand("SELECT xml from nfe_xml_entrada where id_nf ='" + Id_NFe.ToString() + "'", Conex1);

                    return (byte[])cmd.ExecuteScalar();
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Same lookup as SelectByteXML but against nfe_xml_baixar by id, with the same null
        /// results on no row or failure.
        /// </summary>
        public byte[] SelectXMLPendente(string StrConn, int id)
        {
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
            {
                try
                {
                    Conex1.Open();
                    NpgsqlCommand cmd = new NpgsqlCommand("SELECT xml from nfe_xml_baixar where id ='" + id.ToString() + "'", Conex1);
                    return (byte[])cmd.ExecuteScalar();
                }
                catch (Exception)
                {
                    return null;
                }
            }

        }

        /// <summary>
        /// The whole file is read into memory in both modes. Its length is cast to int for
        /// ReadBytes, and a missing file throws before any branch is taken.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> GravarXMLEntrada(string StrConn, string varFilePath, int Id_NFe, DateTime dataEmisao)
        {
            byte[] file;
            using (var stream = new System.IO.FileStream(varFilePath, System.IO.FileMode.Open, System.IO.FileAccess.Read))
            {
                using (var reader = new System.IO.BinaryReader(stream))
                {
                    file = reader.ReadBytes((int)stream.Length);
                }
            }

            if (SharedVariables.apps.VersaoWeb)
            {
                string base64String = System.Convert.ToBase64String(file);
                // The emission date is sent as the current culture's short date with '/' replaced
                // by '.', so the exact format depends on the machine's culture.
                return await wImport.InsertXMLEntrada(base64String, Id_NFe.ToString(), dataEmisao.ToShortDateString().Replace("/", "."));
            }
            else
            {
                using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
                {
                    // Open is outside the try, so a connection failure propagates to the caller
                    // instead of returning false.
                    Conex1.Open();
                    string INSERT = "insert into nfe_xml_entrada (id_nf, xml, data_emisao) values (@id_nf, @xml, @data_emisao) ";

                    using (var pgCom = new NpgsqlCommand(INSERT, Conex1))
                    {
                        pgCom.Parameters.AddWithValue("id_nf", Id_NFe);
                        // The bytes are sent as a bytea parameter sized to the array length.
                        pgCom.Parameters.Add("xml", NpgsqlTypes.NpgsqlDbType.Bytea, file.Length).Value = file;
                        pgCom.Parameters.AddWithValue("data_emisao", dataEmisao);

                        try
                        {
                            pgCom.ExecuteNonQuery();
                        }
                        catch (Exception ex)
                        {
                            // A clash on nfe_xml_entrada_pkey is handled by moving the sequence
                            // nfe_xml_entrada_id_seq to the table's current max(id), so later
                            // inserts draw ids above it. The current insert is not retried and the
                            // method still returns false.
                            if (ex.ToString().Contains("nfe_xml_entrada_pkey"))
                            {
                                await sql.ExcSql(StrConn, "select setval('nfe_xml_entrada_id_seq', (select max(id) from nfe_xml_entrada));");
                                return false;
                            }
                            else
                            {
                                // Any other insert failure returns false with nothing reported.
                                return false;
                            }
                        }
                    }
                    return true;
                }
            }
        }

        /// <summary>
        /// Overload for XML already in memory. It always writes to PostgreSQL, with the same insert
        /// and the same sequence handling as the file version.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> GravarXMLEntrada(string StrConn, byte[] file, int Id_NFe, DateTime dataEmisao)
        {
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
            {
                Conex1.Open();
                string INSERT = "insert into nfe_xml_entrada (id_nf, xml, data_emisao) values (@id_nf, @xml, @data_emisao) ";

                using (var pgCom = new NpgsqlCommand(INSERT, Conex1))
                {
                    pgCom.Parameters.AddWithValue("id_nf", Id_NFe);
                    pgCom.Parameters.Add("xml", NpgsqlTypes.NpgsqlDbType.Bytea, file.Length).Value = file;
                    pgCom.Parameters.AddWithValue("data_emisao", dataEmisao);

                    try
                    {
                        pgCom.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        if (ex.ToString().Contains("nfe_xml_entrada_pkey"))
                        {
                            await sql.ExcSql(StrConn, "select setval('nfe_xml_entrada_id_seq', (select max(id) from nfe_xml_entrada));");
                            return false;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
                return true;
            }

        }

        /// <summary>
        /// Holds a rows array whose entries carry the same columns as prodFornecedor, but with
        /// every field typed as string.
        /// </summary>
        public class RootProdFornecedor
        {
            public RowProdFornecedor[] rows { get; set; }
        }

        public class RowProdFornecedor
        {
            public string id { get; set; }
            public string id_prod { get; set; }
            public string codigo { get; set; }
            public string descricao { get; set; }
            public string unid_uso { get; set; }
            public string ax_padrao { get; set; }
            public string controlar_estoque { get; set; }
            public string cfop_entrada { get; set; }
        }
    }
}
