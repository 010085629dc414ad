using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using EvreVik.Email;
using EvreVik.NFe_S;
using EvreVik.ViewModel;
using Npgsql;
using ViewModel;

namespace EvreVik.Selects
{
    /// <summary>
    /// Helper queries of the invoice (NF-e / NFC-e) windows: totals of the lines, referenced keys,
    /// correction letters, open notes of a customer, pending NFC-e, the XML kept for a note and
    /// the few deletes and highest ids those windows need. Each list method also leaves its result
    /// in the matching List property. A failure is reported like the other Select classes do and
    /// leaves the rows read so far.
    /// </summary>
    public class SelectAuxNFe
    {
        classAuxiliarTelas Aux = new classAuxiliarTelas();
        EnviaEmailSSL email = new EnviaEmailSSL();

        public List<string> listProdAnos { get; set; }
        public ObservableCollection<CabNFeEscolha> ListEscolhaNFe { get; set; } = new ObservableCollection<CabNFeEscolha>();
        public ObservableCollection<classTotaisNFe> ListTotaisNFe { get; set; } = new ObservableCollection<classTotaisNFe>();
        public ObservableCollection<ClassChaveReferenciada> ListChaveRef { get; set; } = new ObservableCollection<ClassChaveReferenciada>();
        public ClassPedidoCompraCabec ListPedCompra { get; set; }

        private void Erro(string Metodo, Exception ex)
        {
            if (!Aux.MessagemErrosPostgres(ex.ToString()))
            {
                email.EnviaErro("SelectAuxNFe - " + Metodo, ex.ToString());
                MessageBox.Show("SelectAuxNFe - " + Metodo + "\r\n\r\n" + ex.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private static decimal Dec(NpgsqlDataReader ds, int i)
        {
            return ds.IsDBNull(i) ? 0 : ds.GetDecimal(i);
        }

        /// <summary>
        /// The 8-digit random code (cNF) of a new note.
        /// </summary>
        public string cNF()
        {
            return Aux.cNF();
        }

        /// <summary>
        /// The years, newest first, in which notes with products were issued, as text for the year
        /// pickers of the charts.
        /// </summary>
        public async Task<List<string>> SelectAnoProdNF(string StrConn)
        {
            listProdAnos = new List<string>();
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
            {
                try
                {
                    await Conex1.OpenAsync();
                    string SQL = "SELECT DISTINCT CAST(EXTRACT(YEAR FROM c.data_emissao) AS integer) AS ano FROM nfe_cabecalho c " +
                                 "WHERE c.data_emissao IS NOT NULL AND EXISTS (SELECT 1 FROM nfe_produtos p WHERE p.id_nfe = c.id) ORDER BY ano DESC";
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                    {
                        while (ds1.Read())
                            listProdAnos.Add(ds1.GetInt32(0).ToString());
                    }
                }
                catch (Exception ex) { Erro("SelectAnoProdNF()", ex); }
            }
            return listProdAnos;
        }

        /// <summary>
        /// The notes still being written (status 'D') of one customer, of model 55 for "NFe" and
        /// 65 otherwise, none of them chosen yet.
        /// </summary>
        public async Task<ObservableCollection<CabNFeEscolha>> ListaEscolhaNFe(string StrConn, int id_clifor, string Tipo)
        {
            ListEscolhaNFe = new ObservableCollection<CabNFeEscolha>();
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
            {
                try
                {
                    await Conex1.OpenAsync();
                    string SQL = "SELECT id, num_nfe, dest_cnpj_cpf, dest_razao_social, emi_ibge FROM nfe_cabecalho " +
                                 "WHERE id_destinatario = @id_clifor AND status = 'D' AND modelo = @modelo ORDER BY id";
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        Cmd1.Parameters.AddWithValue("id_clifor", id_clifor);
                        Cmd1.Parameters.AddWithValue("modelo", "NFe".Equals(Tipo) ? 55 : 65);
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            while (ds1.Read())
                            {
                                ListEscolhaNFe.Add(new CabNFeEscolha(ds1.GetInt32(0),
                                    ds1.IsDBNull(1) ? "" : ds1.GetValue(1).ToString(),
                                    ds1.IsDBNull(2) ? "" : ds1.GetString(2),
                                    ds1.IsDBNull(3) ? "" : ds1.GetString(3),
                                    false,
                                    ds1.IsDBNull(4) ? 0 : Convert.ToInt32(ds1.GetValue(4))));
                            }
                        }
                    }
                }
                catch (Exception ex) { Erro("ListaEscolhaNFe()", ex); }
            }
            return ListEscolhaNFe;
        }

        /// <summary>
        /// Whether the CFOP is a sale or transfer in which the issuer, as substitute taxpayer,
        /// charges the ICMS of substitution (ST): 5401, 5402, 5403, 5410 and their interstate
        /// 6xxx codes. Any other code, or text that is not a CFOP, gives false.
        /// </summary>
        public Task<bool> CalcularST(string StrConn, string CFOP)
        {
            string cfop = (CFOP ?? "").Trim();
            bool st = cfop.Length == 4 && (cfop[0] == '5' || cfop[0] == '6') &&
                      (cfop.EndsWith("401") || cfop.EndsWith("402") || cfop.EndsWith("403") || cfop.EndsWith("410"));
            return Task.FromResult(st);
        }

        /// <summary>
        /// How many NFC-e are still pending (status 'A').
        /// </summary>
        public async Task<int> PendenciasNFCe(string StrConn)
        {
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
            {
                try
                {
                    await Conex1.OpenAsync();
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand("SELECT count(*) FROM nfe_cabecalho WHERE modelo = 65 AND status = 'A'", Conex1))
                        return Convert.ToInt32(Cmd1.ExecuteScalar());
                }
                catch (Exception ex) { Erro("PendenciasNFCe()", ex); }
            }
            return 0;
        }

        /// <summary>
        /// Sums the lines of a note (only the lines of product id_prod when it is not 0) into one
        /// classTotaisNFe in ListTotaisNFe. tot_vnf is the note total: products - discount -
        /// relieved ICMS + ST + freight + insurance + other + import tax + IPI + returned IPI.
        /// </summary>
        public async Task<ObservableCollection<classTotaisNFe>> TotaisNFe(string StrConn, int id_nfe, int id_prod)
        {
            ListTotaisNFe = new ObservableCollection<classTotaisNFe>();
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
            {
                try
                {
                    await Conex1.OpenAsync();
                    string SQL = "SELECT COALESCE(SUM(valor_total),0), COALESCE(SUM(vdesc),0), COALESCE(SUM(vfrete),0), COALESCE(SUM(vseg),0), COALESCE(SUM(voutro),0), " +
                                 "COALESCE(SUM(vicms),0), COALESCE(SUM(vicmsst),0), COALESCE(SUM(CAST(NULLIF(icms_vicmsdeson,'') AS numeric)),0), " +
                                 "COALESCE(SUM(ipi_vipi),0), COALESCE(SUM(cofins_vcofins),0), COALESCE(SUM(pis_vpis),0), COALESCE(SUM(valor_total_trib),0), " +
                                 "COALESCE(SUM(CAST(NULLIF(vii,'') AS numeric)),0), COALESCE(SUM(CAST(NULLIF(peso_liq,'') AS numeric) * qtd),0), " +
                                 "COALESCE(SUM(vbc),0), COALESCE(SUM(vbcst),0), COALESCE(SUM(CAST(NULLIF(ipi_vipidevol,'') AS numeric)),0), " +
                                 "COALESCE(SUM(CAST(NULLIF(vfcp_uf_dest,'') AS numeric)),0), COALESCE(SUM(CAST(NULLIF(vicms_uf_dest,'') AS numeric)),0), " +
                                 "COALESCE(SUM(CAST(NULLIF(vicms_uf_remet,'') AS numeric)),0) " +
                                 "FROM nfe_produtos WHERE id_nfe = @id_nfe" + (id_prod != 0 ? " AND id_prod = @id_prod" : "");
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        Cmd1.Parameters.AddWithValue("id_nfe", id_nfe);
                        if (id_prod != 0) Cmd1.Parameters.AddWithValue("id_prod", id_prod);
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            while (ds1.Read())
                            {
                                decimal totalproduto = Dec(ds1, 0), vdesc = Dec(ds1, 1), vfrete = Dec(ds1, 2), vseg = Dec(ds1, 3), voutro = Dec(ds1, 4),
                                        vicms = Dec(ds1, 5), vicmsst = Dec(ds1, 6), deson = Dec(ds1, 7), vipi = Dec(ds1, 8), vcofins = Dec(ds1, 9),
                                        vpis = Dec(ds1, 10), vtottrib = Dec(ds1, 11), vii = Dec(ds1, 12), peso = Dec(ds1, 13), vbc = Dec(ds1, 14),
                                        vbcst = Dec(ds1, 15), vipidevol = Dec(ds1, 16), vfcp_ufdest = Dec(ds1, 17), vicms_ufdest = Dec(ds1, 18),
                                        vicms_ufremet = Dec(ds1, 19);
                                decimal tot_vnf = totalproduto - vdesc - deson + vicmsst + vfrete + vseg + voutro + vii + vipi + vipidevol;
                                ListTotaisNFe.Add(new classTotaisNFe(totalproduto, vdesc, vfrete, vseg, voutro, tot_vnf, vicms, vicmsst, deson, vipi, vcofins, vpis,
                                                                     vtottrib, vii, peso, vbc, vbcst, vipidevol, vfcp_ufdest, vicms_ufdest, vicms_ufremet));
                            }
                        }
                    }
                }
                catch (Exception ex) { Erro("TotaisNFe()", ex); }
            }
            return ListTotaisNFe;
        }

        /// <summary>
        /// The access keys a note refers to (nfe_referenciada). num_nfce is the note number held
        /// in the key (digits 26 to 34), 0 when the key is not 44 digits long.
        /// </summary>
        public async Task<ObservableCollection<ClassChaveReferenciada>> BuscaChavesReferenciadas(string StrConn, int id_nfe)
        {
            ListChaveRef = new ObservableCollection<ClassChaveReferenciada>();
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
            {
                try
                {
                    await Conex1.OpenAsync();
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand("SELECT id, id_nfe, chave_nfe, id_clifor FROM nfe_referenciada WHERE id_nfe = @id_nfe ORDER BY id", Conex1))
                    {
                        Cmd1.Parameters.AddWithValue("id_nfe", id_nfe);
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            while (ds1.Read())
                            {
                                string chave = ds1.IsDBNull(2) ? "" : ds1.GetString(2);
                                uint num = 0;
                                if (chave.Length == 44) uint.TryParse(chave.Substring(25, 9), out num);
                                ListChaveRef.Add(new ClassChaveReferenciada(ds1.GetInt32(0),
                                    ds1.IsDBNull(1) ? 0 : ds1.GetInt32(1),
                                    num,
                                    chave,
                                    ds1.IsDBNull(3) ? 0 : ds1.GetInt32(3)));
                            }
                        }
                    }
                }
                catch (Exception ex) { Erro("BuscaChavesReferenciadas()", ex); }
            }
            return ListChaveRef;
        }

        /// <summary>
        /// The order a note was made from (pedido_tab_nfe) into ListPedCompra; null when there is
        /// none.
        /// </summary>
        public async Task<ClassPedidoCompraCabec> BuscaPedidoCompra(string StrConn, int id_nfe)
        {
            ListPedCompra = null;
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
            {
                try
                {
                    await Conex1.OpenAsync();
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand("SELECT id_pedido FROM pedido_tab_nfe WHERE id_nfe = @id_nfe AND id_pedido IS NOT NULL ORDER BY id_pedido LIMIT 1", Conex1))
                    {
                        Cmd1.Parameters.AddWithValue("id_nfe", id_nfe);
                        object r = Cmd1.ExecuteScalar();
                        if (r != null && r != DBNull.Value)
                            ListPedCompra = new ClassPedidoCompraCabec { id = Convert.ToInt32(r), n_documento = r.ToString() };
                    }
                }
                catch (Exception ex) { Erro("BuscaPedidoCompra()", ex); }
            }
            return ListPedCompra;
        }

        /// <summary>
        /// Whether the customer is an ICMS taxpayer (clifor.ind_ie_dest); 0 when not filled in.
        /// </summary>
        public async Task<int> BuscaCRT(string StrConn, int id_clifor)
        {
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
            {
                try
                {
                    await Conex1.OpenAsync();
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand("SELECT ind_ie_dest FROM clifor WHERE id_clifor = @id_clifor", Conex1))
                    {
                        Cmd1.Parameters.AddWithValue("id_clifor", id_clifor);
                        object r = Cmd1.ExecuteScalar();
                        if (r != null && r != DBNull.Value)
                            return Convert.ToInt32(r);
                    }
                }
                catch (Exception ex) { Erro("BuscaCRT()", ex); }
            }
            return 0;
        }

        private async Task<int> MaxId(string StrConn, string SQL, int id_nfe, string Metodo)
        {
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
            {
                try
                {
                    await Conex1.OpenAsync();
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        Cmd1.Parameters.AddWithValue("id_nfe", id_nfe);
                        object r = Cmd1.ExecuteScalar();
                        if (r != null && r != DBNull.Value)
                            return Convert.ToInt32(r);
                    }
                }
                catch (Exception ex) { Erro(Metodo, ex); }
            }
            return 0;
        }

        /// <summary>
        /// Id of the latest correction letter of a note; 0 when it has none.
        /// </summary>
        public Task<int> MaxIdCartaCorrecao(string StrConn, int id_nfe)
        {
            return MaxId(StrConn, "SELECT max(id) FROM nfe_carta_correcao WHERE id_nfe = @id_nfe", id_nfe, "MaxIdCartaCorrecao()");
        }

        /// <summary>
        /// Id of the line last added to a note; 0 when it has none.
        /// </summary>
        public Task<int> MaxIdProdNFe(string StrConn, int id_nfe)
        {
            return MaxId(StrConn, "SELECT max(id) FROM nfe_produtos WHERE id_nfe = @id_nfe", id_nfe, "MaxIdProdNFe()");
        }

        private async Task<bool> Executa(string StrConn, string SQL, int id, string Metodo)
        {
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
            {
                try
                {
                    await Conex1.OpenAsync();
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        Cmd1.Parameters.AddWithValue("id", id);
                        Cmd1.ExecuteNonQuery();
                        return true;
                    }
                }
                catch (Exception ex) { Erro(Metodo, ex); }
            }
            return false;
        }

        /// <summary>
        /// Deletes one line of a note.
        /// </summary>
        public Task<bool> DeletarItem(string StrConn, int id)
        {
            return Executa(StrConn, "DELETE FROM nfe_produtos WHERE id = @id", id, "DeletarItem()");
        }

        /// <summary>
        /// Deletes every line of a note.
        /// </summary>
        public Task<bool> DeletarTodosItem(string StrConn, int id_nfe)
        {
            return Executa(StrConn, "DELETE FROM nfe_produtos WHERE id_nfe = @id", id_nfe, "DeletarTodosItem()");
        }

        /// <summary>
        /// The correction letters of a note with the note's key, oldest first.
        /// </summary>
        public async Task<ObservableCollection<classNFeCartaCorrecao>> ListaCartaCorrecao(string StrConn, int id_nfe)
        {
            ObservableCollection<classNFeCartaCorrecao> Lista = new ObservableCollection<classNFeCartaCorrecao>();
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
            {
                try
                {
                    await Conex1.OpenAsync();
                    string SQL = "SELECT cc.id, cc.id_nfe, cc.xcorrecao, cc.dhreg_evento, cc.nprot, cc.xml, c.chave_nfe FROM nfe_carta_correcao cc " +
                                 "LEFT JOIN nfe_cabecalho c ON c.id = cc.id_nfe WHERE cc.id_nfe = @id_nfe ORDER BY cc.id";
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        Cmd1.Parameters.AddWithValue("id_nfe", id_nfe);
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            while (ds1.Read())
                            {
                                DateTime dhreg;
                                if (ds1.IsDBNull(3) || !DateTime.TryParse(ds1.GetString(3), out dhreg))
                                    dhreg = DateTime.MinValue;
                                Lista.Add(new classNFeCartaCorrecao(ds1.GetInt32(0),
                                    ds1.IsDBNull(1) ? 0 : ds1.GetInt32(1),
                                    ds1.IsDBNull(2) ? "" : ds1.GetString(2),
                                    dhreg,
                                    ds1.IsDBNull(4) ? "" : ds1.GetString(4),
                                    ds1.IsDBNull(5) ? null : (byte[])ds1.GetValue(5),
                                    ds1.IsDBNull(6) ? "" : ds1.GetString(6)));
                            }
                        }
                    }
                }
                catch (Exception ex) { Erro("ListaCartaCorrecao()", ex); }
            }
            return Lista;
        }

        /// <summary>
        /// The XML kept for an issued note (nfe_xml_saida), as UTF-8 bytes ready to be written to
        /// a file; null when the note has none.
        /// </summary>
        public async Task<byte[]> SelectByteXMLSaida(string StrConn, int id_nfe)
        {
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
            {
                try
                {
                    await Conex1.OpenAsync();
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand("SELECT xml FROM nfe_xml_saida WHERE id_nf = @id_nfe AND xml IS NOT NULL ORDER BY id DESC LIMIT 1", Conex1))
                    {
                        Cmd1.Parameters.AddWithValue("id_nfe", id_nfe);
                        object r = Cmd1.ExecuteScalar();
                        if (r != null && r != DBNull.Value)
                            return Encoding.UTF8.GetBytes(r.ToString());
                    }
                }
                catch (Exception ex) { Erro("SelectByteXMLSaida()", ex); }
            }
            return null;
        }
    }
}
