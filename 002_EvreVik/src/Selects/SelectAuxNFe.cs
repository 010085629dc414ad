using EvreVik.ViewModel;
using Npgsql;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace EvreVik.Selects
{
    /// <summary>
    /// Reads and small deletes around an NF-e/NFC-e: the invoice totals summed from its items,
    /// its referenced keys and correction letters, the open invoices of a customer, the pending
    /// NFC-e count, and the helpers the invoice windows need (ST by CFOP, the customer's ICMS
    /// indicator, the random cNF code, the stored XML).
    /// </summary>
    public class SelectAuxNFe
    {
        public List<string> listProdAnos { get; set; }
        public ObservableCollection<CabNFeEscolha> ListEscolhaNFe { get; set; }
        public ObservableCollection<classTotaisNFe> ListTotaisNFe { get; set; }
        public ObservableCollection<ClassChaveReferenciada> ListChaveRef { get; set; }

        private static readonly Random rnd = new Random();

        /// <summary>
        /// Sums the items of invoice id_nfe into one totals row; with id_prod other than 0 only
        /// the lines of that product are summed. The invoice total follows the NF-e rule: products
        /// less discount and released ICMS, plus ST, freight, insurance, other costs, import tax,
        /// IPI and returned IPI.
        /// </summary>
        public async Task TotaisNFe(string StrConn, int id_nfe, int id_prod)
        {
            ListTotaisNFe = new ObservableCollection<classTotaisNFe>();
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
            {
                try
                {
                    Conex1.Open();
                    string SQL =
                        "select" +
                        " coalesce(sum(valor_total),0) as totalproduto," +
                        " coalesce(sum(vdesc),0) as vdesc," +
                        " coalesce(sum(vfrete),0) as vfrete," +
                        " coalesce(sum(vseg),0) as vseg," +
                        " coalesce(sum(voutro),0) as voutro," +
                        " coalesce(sum(vicms),0) as vicms," +
                        " coalesce(sum(vicmsst),0) as vicmsst," +
                        " coalesce(sum(nullif(icms_vicmsdeson::text,'')::numeric),0) as icms_vicmsdeson," +
                        " coalesce(sum(ipi_vipi),0) as ipi_vipi," +
                        " coalesce(sum(cofins_vcofins),0) as cofins_vcofins," +
                        " coalesce(sum(pis_vpis),0) as pis_vpis," +
                        " coalesce(sum(valor_total_trib),0) as vtottrib," +
                        " coalesce(sum(nullif(vii::text,'')::numeric),0) as vii," +
                        " coalesce(sum(nullif(peso_liq::text,'')::numeric * coalesce(qtd,0)),0) as peso_l," +
                        " coalesce(sum(vbc),0) as icms_vbc," +
                        " coalesce(sum(vbcst),0) as vbcst," +
                        " coalesce(sum(nullif(ipi_vipidevol::text,'')::numeric),0) as tot_vipidevol," +
                        " coalesce(sum(nullif(vfcp_uf_dest::text,'')::numeric),0) as tot_vfcp_ufdest," +
                        " coalesce(sum(nullif(vicms_uf_dest::text,'')::numeric),0) as tot_vicms_ufdest," +
                        " coalesce(sum(nullif(vicms_uf_remet::text,'')::numeric),0) as tot_vicms_ufremet" +
                        " from nfe_produtos where id_nfe = @id_nfe" +
                        (id_prod != 0 ? " and id_prod = @id_prod" : "");

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        Cmd1.Parameters.AddWithValue("id_nfe", id_nfe);
                        if (id_prod != 0) Cmd1.Parameters.AddWithValue("id_prod", id_prod);
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            while (ds1.Read())
                            {
                                decimal totalproduto = ds1.GetDecimal(ds1.GetOrdinal("totalproduto"));
                                decimal vdesc = ds1.GetDecimal(ds1.GetOrdinal("vdesc"));
                                decimal vfrete = ds1.GetDecimal(ds1.GetOrdinal("vfrete"));
                                decimal vseg = ds1.GetDecimal(ds1.GetOrdinal("vseg"));
                                decimal voutro = ds1.GetDecimal(ds1.GetOrdinal("voutro"));
                                decimal vicms = ds1.GetDecimal(ds1.GetOrdinal("vicms"));
                                decimal vicmsst = ds1.GetDecimal(ds1.GetOrdinal("vicmsst"));
                                decimal icms_vicmsdeson = ds1.GetDecimal(ds1.GetOrdinal("icms_vicmsdeson"));
                                decimal ipi_vipi = ds1.GetDecimal(ds1.GetOrdinal("ipi_vipi"));
                                decimal cofins_vcofins = ds1.GetDecimal(ds1.GetOrdinal("cofins_vcofins"));
                                decimal pis_vpis = ds1.GetDecimal(ds1.GetOrdinal("pis_vpis"));
                                decimal vtottrib = ds1.GetDecimal(ds1.GetOrdinal("vtottrib"));
                                decimal vii = ds1.GetDecimal(ds1.GetOrdinal("vii"));
                                decimal peso_L = ds1.GetDecimal(ds1.GetOrdinal("peso_l"));
                                decimal icms_vbc = ds1.GetDecimal(ds1.GetOrdinal("icms_vbc"));
                                decimal vbcst = ds1.GetDecimal(ds1.GetOrdinal("vbcst"));
                                decimal tot_vipidevol = ds1.GetDecimal(ds1.GetOrdinal("tot_vipidevol"));

                                decimal tot_vnf = totalproduto - vdesc - icms_vicmsdeson + vicmsst + vfrete + vseg + voutro
                                                  + vii + ipi_vipi + tot_vipidevol;

                                ListTotaisNFe.Add(new classTotaisNFe(totalproduto, vdesc, vfrete, vseg, voutro, tot_vnf, vicms, vicmsst,
                                    icms_vicmsdeson, ipi_vipi, cofins_vcofins, pis_vpis, vtottrib, vii, peso_L, icms_vbc, vbcst,
                                    tot_vipidevol,
                                    ds1.GetDecimal(ds1.GetOrdinal("tot_vfcp_ufdest")),
                                    ds1.GetDecimal(ds1.GetOrdinal("tot_vicms_ufdest")),
                                    ds1.GetDecimal(ds1.GetOrdinal("tot_vicms_ufremet"))));
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                        e_email.EnviaErro("SelectAuxNFe TotaisNFe()\r\n\r\n" + ex.ToString(), ex.ToString());
                }
            }
        }

        /// <summary>
        /// True when the CFOP is one in which the issuer acts as the ST substitute taxpayer
        /// ("contribuinte substituto" in the CFOP table's description), so the item carries ICMS ST.
        /// </summary>
        public async Task<bool> CalcularST(string StrConn, string CFOP)
        {
            int codigo;
            if (!int.TryParse(CFOP == null ? "" : CFOP.Trim(), out codigo)) return false;

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
            {
                try
                {
                    Conex1.Open();
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(
                        "select count(*) from cfop where codigo = @codigo and upper(descricao) like '%SUBSTITUTO%'", Conex1))
                    {
                        Cmd1.Parameters.AddWithValue("codigo", codigo);
                        return Convert.ToInt32(Cmd1.ExecuteScalar()) > 0;
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                        e_email.EnviaErro("SelectAuxNFe CalcularST()\r\n\r\n" + ex.ToString(), ex.ToString());
                    return false;
                }
            }
        }

        /// <summary>
        /// Number of NFC-e (model 65) still in typing, status 'D', of either PDV kind.
        /// </summary>
        public async Task<int> PendenciasNFCe(string StrConn)
        {
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
            {
                try
                {
                    Conex1.Open();
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(
                        "select count(*) from nfe_cabecalho where status = 'D' and modelo = 65", Conex1))
                    {
                        return Convert.ToInt32(Cmd1.ExecuteScalar());
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                        e_email.EnviaErro("SelectAuxNFe PendenciasNFCe()\r\n\r\n" + ex.ToString(), ex.ToString());
                    return 0;
                }
            }
        }

        /// <summary>
        /// Keys referenced by invoice id_nfe (nfe_referenciada), with the NFC-e number of the
        /// referenced invoice when it is one of ours.
        /// </summary>
        public async Task<ObservableCollection<ClassChaveReferenciada>> BuscaChavesReferenciadas(string StrConn, int id_nfe)
        {
            ListChaveRef = new ObservableCollection<ClassChaveReferenciada>();
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
            {
                try
                {
                    Conex1.Open();
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(
                        "select r.id, r.id_nfe, coalesce(c.num_nfce,0) as num_nfce, r.chave_nfe, coalesce(r.id_clifor,0) as id_clifor" +
                        " from nfe_referenciada r left join nfe_cabecalho c on c.id = r.id_nfe_ref" +
                        " where r.id_nfe = @id_nfe order by r.id", Conex1))
                    {
                        Cmd1.Parameters.AddWithValue("id_nfe", id_nfe);
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            while (ds1.Read())
                            {
                                ListChaveRef.Add(new ClassChaveReferenciada(
                                    Convert.ToInt32(ds1["id"]),
                                    Convert.ToInt32(ds1["id_nfe"]),
                                    Convert.ToUInt32(ds1["num_nfce"]),
                                    ds1["chave_nfe"].ToString(),
                                    Convert.ToInt32(ds1["id_clifor"])));
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                        e_email.EnviaErro("SelectAuxNFe BuscaChavesReferenciadas()\r\n\r\n" + ex.ToString(), ex.ToString());
                }
            }
            return ListChaveRef;
        }

        /// <summary>
        /// Id of the newest correction letter of invoice id_nfe, 0 when it has none.
        /// </summary>
        public async Task<int> MaxIdCartaCorrecao(string StrConn, int id_nfe)
        {
            return await MaxId(StrConn, "select coalesce(max(id),0) from nfe_carta_correcao where id_nfe = @id_nfe", id_nfe, "MaxIdCartaCorrecao");
        }

        /// <summary>
        /// Id of the newest item of invoice id_nfe, 0 when it has none.
        /// </summary>
        public async Task<int> MaxIdProdNFe(string StrConn, int id_nfe)
        {
            return await MaxId(StrConn, "select coalesce(max(id),0) from nfe_produtos where id_nfe = @id_nfe", id_nfe, "MaxIdProdNFe");
        }

        private async Task<int> MaxId(string StrConn, string SQL, int id_nfe, string Metodo)
        {
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
            {
                try
                {
                    Conex1.Open();
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        Cmd1.Parameters.AddWithValue("id_nfe", id_nfe);
                        return Convert.ToInt32(Cmd1.ExecuteScalar());
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                        e_email.EnviaErro("SelectAuxNFe " + Metodo + "()\r\n\r\n" + ex.ToString(), ex.ToString());
                    return 0;
                }
            }
        }

        /// <summary>
        /// The customer's ICMS taxpayer indicator (clifor.ind_ie_dest: 1, 2 or 9), the field
        /// "Contribuinte do ICMS" of the customer's registration; 0 when it is not filled.
        /// </summary>
        public async Task<int> BuscaCRT(string StrConn, int id_clifor)
        {
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
            {
                try
                {
                    Conex1.Open();
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(
                        "select coalesce(ind_ie_dest,0) from clifor where id_clifor = @id_clifor", Conex1))
                    {
                        Cmd1.Parameters.AddWithValue("id_clifor", id_clifor);
                        object r = Cmd1.ExecuteScalar();
                        return r == null ? 0 : Convert.ToInt32(r);
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                        e_email.EnviaErro("SelectAuxNFe BuscaCRT()\r\n\r\n" + ex.ToString(), ex.ToString());
                    return 0;
                }
            }
        }

        /// <summary>
        /// Invoices of the customer still in typing (status 'D'): model 55 for "NFe", model 65
        /// otherwise. Each comes unchosen.
        /// </summary>
        public async Task<ObservableCollection<CabNFeEscolha>> ListaEscolhaNFe(string StrConn, int id_clifor, string Tipo)
        {
            ListEscolhaNFe = new ObservableCollection<CabNFeEscolha>();
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
            {
                try
                {
                    Conex1.Open();
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(
                        "select id, num_nfe, dest_cnpj_cpf, dest_razao_social, coalesce(emi_ibge,0) as emi_ibge from nfe_cabecalho" +
                        " where id_destinatario = @id_clifor and status = 'D' and modelo = @modelo order by id", Conex1))
                    {
                        Cmd1.Parameters.AddWithValue("id_clifor", id_clifor);
                        Cmd1.Parameters.AddWithValue("modelo", (short)(Tipo.Equals("NFe") ? 55 : 65));
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            while (ds1.Read())
                            {
                                ListEscolhaNFe.Add(new CabNFeEscolha(
                                    Convert.ToInt32(ds1["id"]),
                                    ds1["num_nfe"].ToString(),
                                    ds1["dest_cnpj_cpf"].ToString(),
                                    ds1["dest_razao_social"].ToString(),
                                    false,
                                    Convert.ToInt32(ds1["emi_ibge"])));
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                        e_email.EnviaErro("SelectAuxNFe ListaEscolhaNFe()\r\n\r\n" + ex.ToString(), ex.ToString());
                }
            }
            return ListEscolhaNFe;
        }

        /// <summary>
        /// Deletes every item of invoice id_nfe. Stock and reservations are the caller's.
        /// </summary>
        public async Task<bool> DeletarTodosItem(string StrConn, int id_nfe)
        {
            return await Deletar(StrConn, "delete from nfe_produtos where id_nfe = @id", id_nfe, "DeletarTodosItem");
        }

        /// <summary>
        /// Deletes the invoice item whose id is given. Stock and reservations are the caller's.
        /// </summary>
        public async Task<bool> DeletarItem(string StrConn, int id)
        {
            return await Deletar(StrConn, "delete from nfe_produtos where id = @id", id, "DeletarItem");
        }

        private async Task<bool> Deletar(string StrConn, string SQL, int id, string Metodo)
        {
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
            {
                try
                {
                    Conex1.Open();
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        Cmd1.Parameters.AddWithValue("id", id);
                        Cmd1.ExecuteNonQuery();
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                        e_email.EnviaErro("SelectAuxNFe " + Metodo + "()\r\n\r\n" + ex.ToString(), ex.ToString());
                    return false;
                }
            }
        }

        /// <summary>
        /// Correction letters of invoice id_nfe, oldest first, each with its event id (chave).
        /// </summary>
        public async Task<ObservableCollection<classNFeCartaCorrecao>> ListaCartaCorrecao(string StrConn, int id_nfe)
        {
            var Lista = new ObservableCollection<classNFeCartaCorrecao>();
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
            {
                try
                {
                    Conex1.Open();
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(
                        "select id, id_nfe, xcorrecao, dhreg_evento, nprot, xml, chave" +
                        " from nfe_carta_correcao where id_nfe = @id_nfe order by id", Conex1))
                    {
                        Cmd1.Parameters.AddWithValue("id_nfe", id_nfe);
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            while (ds1.Read())
                            {
                                Lista.Add(new classNFeCartaCorrecao(
                                    Convert.ToInt32(ds1["id"]),
                                    Convert.ToInt32(ds1["id_nfe"]),
                                    ds1["xcorrecao"].ToString(),
                                    DataEvento(ds1["dhreg_evento"]),
                                    ds1["nprot"].ToString(),
                                    ds1.IsDBNull(ds1.GetOrdinal("xml")) ? null : (byte[])ds1["xml"],
                                    ds1["chave"].ToString()));
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                        e_email.EnviaErro("SelectAuxNFe ListaCartaCorrecao()\r\n\r\n" + ex.ToString(), ex.ToString());
                }
            }
            return Lista;
        }

        // The event time is written as text by the letter's insert (dd.MM.yyyy) and by the
        // event return (the SEFAZ time as text); both read back as a date.
        private static DateTime DataEvento(object v)
        {
            if (v is DateTime) return (DateTime)v;
            DateTime d;
            if (v != null && DateTime.TryParse(v.ToString().Replace('.', '/'), new System.Globalization.CultureInfo("pt-BR"), System.Globalization.DateTimeStyles.None, out d))
                return d;
            return DateTime.MinValue;
        }

        /// <summary>
        /// A random eight-digit cNF, the numeric code the access key carries.
        /// </summary>
        public string cNF()
        {
            return rnd.Next(10000000, 100000000).ToString();
        }

        /// <summary>
        /// The stored authorized XML of invoice id_nf (the newest row in nfe_xml_saida), or null.
        /// </summary>
        public async Task<byte[]> SelectByteXMLSaida(string StrConn, int id_nf)
        {
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
            {
                try
                {
                    Conex1.Open();
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(
                        "select xml from nfe_xml_saida where id_nf = @id_nf order by id desc limit 1", Conex1))
                    {
                        Cmd1.Parameters.AddWithValue("id_nf", id_nf);
                        object r = Cmd1.ExecuteScalar();
                        return (r == null || r is DBNull) ? null : (byte[])r;
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                        e_email.EnviaErro("SelectAuxNFe SelectByteXMLSaida()\r\n\r\n" + ex.ToString(), ex.ToString());
                    return null;
                }
            }
        }

        /// <summary>
        /// Years in which invoices with items were issued, newest first; also kept in
        /// listProdAnos.
        /// </summary>
        public async Task<List<string>> SelectAnoProdNF(string StrConn)
        {
            listProdAnos = new List<string>();
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
            {
                try
                {
                    Conex1.Open();
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(
                        "select distinct cast(extract(year from c.data_emissao) as integer) as ano" +
                        " from nfe_cabecalho c join nfe_produtos p on p.id_nfe = c.id" +
                        " where c.data_emissao is not null order by ano desc", Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            while (ds1.Read())
                                listProdAnos.Add(ds1["ano"].ToString());
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                        e_email.EnviaErro("SelectAuxNFe SelectAnoProdNF()\r\n\r\n" + ex.ToString(), ex.ToString());
                }
            }
            return listProdAnos;
        }

        EvreVik.Email.EnviaEmailSSL e_email = new EvreVik.Email.EnviaEmailSSL();
        global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();
    }
}
