using EvreVik.ViewModel;
using Npgsql;
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Threading.Tasks;
using System.Windows;

namespace EvreVik.Selects
{
    /// <summary>
    /// Invoice helpers shared by the sale screens (PDV, orders, pet sales): the open invoices of
    /// a customer, the pending NFC-e count, the line totals of an invoice and the removal of its
    /// lines. Partial, so the invoice screens can hold their own helpers of this class in another
    /// piece. Errors are reported, never rethrown.
    /// </summary>
    public partial class SelectAuxNFe
    {
        private Email.EnviaEmailSSL email = new Email.EnviaEmailSSL();
        private global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();

        /// <summary>
        /// Holds the last result of ListaEscolhaNFe.
        /// </summary>
        public ObservableCollection<CabNFeEscolha> ListEscolhaNFe { get; set; }

        /// <summary>
        /// Holds the last result of TotaisNFe: one row of sums.
        /// </summary>
        public ObservableCollection<classTotaisNFe> ListTotaisNFe { get; set; }

        /// <summary>
        /// The customer's invoices still being typed (status 'D'), newest first, for the user to
        /// pick one to add to. Tipo "NFe" lists model 55, any other value model 65 (NFC-e).
        /// </summary>
        public async Task<ObservableCollection<CabNFeEscolha>> ListaEscolhaNFe(string StrCnn, int id_clifor, string Tipo)
        {
            ListEscolhaNFe = new ObservableCollection<CabNFeEscolha>();
            using (var Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    await Conex1.OpenAsync();
                    const string SQL = "select id, num_nfe, dest_cnpj_cpf, dest_razao_social, emi_ibge from nfe_cabecalho where id_destinatario = @id_clifor and status = 'D' and modelo = @modelo order by id desc";
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        Cmd1.Parameters.AddWithValue("id_clifor", id_clifor);
                        Cmd1.Parameters.AddWithValue("modelo", Tipo.Equals("NFe") ? 55 : 65);
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            while (ds1.Read())
                            {
                                string num_nfe = "", dest_cnpj_cpf = "", dest_razao_social = "";
                                int emi_ibge = 0;
                                if (!ds1.IsDBNull(ds1.GetOrdinal("num_nfe"))) num_nfe = ds1.GetValue(ds1.GetOrdinal("num_nfe")).ToString();
                                if (!ds1.IsDBNull(ds1.GetOrdinal("dest_cnpj_cpf"))) dest_cnpj_cpf = ds1.GetString(ds1.GetOrdinal("dest_cnpj_cpf"));
                                if (!ds1.IsDBNull(ds1.GetOrdinal("dest_razao_social"))) dest_razao_social = ds1.GetString(ds1.GetOrdinal("dest_razao_social"));
                                if (!ds1.IsDBNull(ds1.GetOrdinal("emi_ibge"))) emi_ibge = Convert.ToInt32(ds1.GetValue(ds1.GetOrdinal("emi_ibge")));
                                ListEscolhaNFe.Add(new CabNFeEscolha(ds1.GetInt32(ds1.GetOrdinal("id")), num_nfe, dest_cnpj_cpf, dest_razao_social, false, emi_ibge));
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectAuxNFe ListaEscolhaNFe()", ex.ToString());
                        MessageBox.Show("SelectAuxNFe ListaEscolhaNFe()\r\n\r\n" + ex.ToString(), "SSL - Erro", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            return ListEscolhaNFe;
        }

        /// <summary>
        /// How many NFC-e (model 65) are still pending (status 'D'), sales and quotes alike; the
        /// PDV shows the number on its menu and clears its fields only when it is 0.
        /// </summary>
        public async Task<int> PendenciasNFCe(string StrCnn)
        {
            using (var Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    await Conex1.OpenAsync();
                    const string SQL = "select count(*) from nfe_cabecalho where status = 'D' and modelo = 65";
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        return Convert.ToInt32(await Cmd1.ExecuteScalarAsync());
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                        email.EnviaErro("SelectAuxNFe PendenciasNFCe()", ex.ToString());
                }
            }
            return 0;
        }

        /// <summary>
        /// Sums the lines of invoice id_nfe (only those of product id_prod when it is not 0) into
        /// ListTotaisNFe. tot_vnf is the invoice total as the NF-e defines it (products less
        /// discount and relieved ICMS, plus ST, freight, insurance, other costs, import tax and
        /// IPI); vtottrib is the sum of the taxes of the lines.
        /// </summary>
        public async Task<bool> TotaisNFe(string StrCnn, int id_nfe, int id_prod)
        {
            ListTotaisNFe = new ObservableCollection<classTotaisNFe>();
            using (var Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    await Conex1.OpenAsync();
                    const string SQL = "select coalesce(sum(valor_total), 0) as totalproduto, coalesce(sum(vdesc), 0) as vdesc, coalesce(sum(vfrete), 0) as vfrete, " +
                        "coalesce(sum(vseg), 0) as vseg, coalesce(sum(voutro), 0) as voutro, coalesce(sum(vicms), 0) as vicms, coalesce(sum(vicmsst), 0) as vicmsst, " +
                        "coalesce(sum(icms_vicmsdeson), 0) as icms_vicmsdeson, coalesce(sum(ipi_vipi), 0) as ipi_vipi, coalesce(sum(cofins_vcofins), 0) as cofins_vcofins, " +
                        "coalesce(sum(pis_vpis), 0) as pis_vpis, coalesce(sum(vii), 0) as vii, coalesce(sum(peso_liq), 0) as peso_liq, coalesce(sum(vbc), 0) as vbc, " +
                        "coalesce(sum(vbcst), 0) as vbcst, coalesce(sum(ipi_vipidevol), 0) as tot_vipidevol, coalesce(sum(vfcp_uf_dest), 0) as tot_vfcp_ufdest, " +
                        "coalesce(sum(vicms_uf_dest), 0) as tot_vicms_ufdest, coalesce(sum(vicms_uf_remet), 0) as tot_vicms_ufremet " +
                        "from nfe_produtos where id_nfe = @id_nfe and (@id_prod = 0 or id_prod = @id_prod)";
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        Cmd1.Parameters.AddWithValue("id_nfe", id_nfe);
                        Cmd1.Parameters.AddWithValue("id_prod", id_prod);
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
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
                                decimal vii = ds1.GetDecimal(ds1.GetOrdinal("vii"));
                                decimal peso_liq = ds1.GetDecimal(ds1.GetOrdinal("peso_liq"));
                                decimal vbc = ds1.GetDecimal(ds1.GetOrdinal("vbc"));
                                decimal vbcst = ds1.GetDecimal(ds1.GetOrdinal("vbcst"));
                                decimal tot_vipidevol = ds1.GetDecimal(ds1.GetOrdinal("tot_vipidevol"));
                                decimal tot_vfcp_ufdest = ds1.GetDecimal(ds1.GetOrdinal("tot_vfcp_ufdest"));
                                decimal tot_vicms_ufdest = ds1.GetDecimal(ds1.GetOrdinal("tot_vicms_ufdest"));
                                decimal tot_vicms_ufremet = ds1.GetDecimal(ds1.GetOrdinal("tot_vicms_ufremet"));

                                decimal tot_vnf = totalproduto - vdesc - icms_vicmsdeson + vicmsst + vfrete + vseg + voutro + vii + ipi_vipi + tot_vipidevol;
                                decimal vtottrib = vicms + vicmsst + ipi_vipi + pis_vpis + cofins_vcofins + vii;

                                ListTotaisNFe.Add(new classTotaisNFe(totalproduto, vdesc, vfrete, vseg, voutro, tot_vnf, vicms, vicmsst, icms_vicmsdeson,
                                    ipi_vipi, cofins_vcofins, pis_vpis, vtottrib, vii, peso_liq, vbc, vbcst, tot_vipidevol, tot_vfcp_ufdest,
                                    tot_vicms_ufdest, tot_vicms_ufremet));
                            }
                        }
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectAuxNFe TotaisNFe()", ex.ToString());
                        MessageBox.Show("SelectAuxNFe TotaisNFe()\r\n\r\n" + ex.ToString(), "SSL - Erro", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Deletes one invoice line. True when the delete ran.
        /// </summary>
        public async Task<bool> DeletarItem(string StrCnn, int id)
        {
            return await Deletar(StrCnn, "delete from nfe_produtos where id = @id", id, "DeletarItem");
        }

        /// <summary>
        /// Deletes every line of invoice id_nfe. True when the delete ran.
        /// </summary>
        public async Task<bool> DeletarTodosItem(string StrCnn, int id_nfe)
        {
            return await Deletar(StrCnn, "delete from nfe_produtos where id_nfe = @id", id_nfe, "DeletarTodosItem");
        }

        private async Task<bool> Deletar(string StrCnn, string SQL, int id, string Metodo)
        {
            using (var Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    await Conex1.OpenAsync();
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        Cmd1.Parameters.AddWithValue("id", id);
                        await Cmd1.ExecuteNonQueryAsync();
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        email.EnviaErro("SelectAuxNFe " + Metodo + "()", ex.ToString());
                        MessageBox.Show("SelectAuxNFe " + Metodo + "()\r\n\r\n" + ex.ToString(), "SSL - Erro", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            return false;
        }
    }
}
