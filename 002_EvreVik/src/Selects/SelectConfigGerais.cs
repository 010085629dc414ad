/*
 * Reads the single row of general system settings and returns it as one classConfigSistema inside
 * the ListConfig collection, from the web service when SharedVariables.apps.VersaoWeb is set or
 * from config_gerais otherwise. Columns are read in three tiers. The first group of optional
 * columns is checked for NULL and falls back to a default. Two further groups do the same, but
 * each sits inside its own try block that swallows any exception. The remaining columns are read
 * directly with no NULL check. Any exception outside the inner blocks reaches the outer catch,
 * which reports it unless Aux.MessagemErrosPostgres returns true, leaving ListConfig empty.
 */
using EvreVik.classWebServiceRestFull;
using EvreVik.Email;
using Npgsql;
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using ViewModel;

namespace EvreVik.Selects
{
    public class SelectConfigGerais
    {
        EnviaEmailSSL e_email = new EnviaEmailSSL();
        classAuxiliarTelas Aux = new classAuxiliarTelas();
        /// <summary>
        /// Web client used only when the application runs in web mode.
        /// </summary>
        global::ViewModel.ClassWebServiceRestFull.classWebConfigGerais wConfigGeral = new global::ViewModel.ClassWebServiceRestFull.classWebConfigGerais();

        /// <summary>
        /// Reset at the start of each call, so it never keeps settings from an earlier call.
        /// </summary>
        public ObservableCollection<classConfigSistema> ListConfig { get; set; }
        public async Task<ObservableCollection<classConfigSistema>> BuscaConfigSitema(string StrConn)
        {
            ListConfig = new ObservableCollection<classConfigSistema>();
            if (SharedVariables.apps.VersaoWeb)
            {
                ListConfig = await wConfigGeral.BuscaConfigSitema();
                return ListConfig;
            }
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
            {
                try
                {
                    Conex1.Open();
                    // limit 1 means the loop below runs at most once and ListConfig ends with zero
                    // or one element.
                    string SQL = "select * from config_gerais limit 1";
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader(CommandBehavior.Default))
                        {
                            if (ds1.HasRows == true)
                            {
                                while (ds1.Read())
                                {
                                    // These are the values used when a column is NULL or, in the
                                    // guarded groups, could not be read. Examples are id_csc 1,
                                    // tipo_cupom 80, qtd_zeros_num_seq 5, vrl_minimo_opcao_cupom
                                    // 5, ramo_atividade "I" and permitir_venda_estoq_zerado true.
                                    int id_csc = 1;
                                    int id_csc_homo = 1;
                                    int tipo_cupom = 80;
                                    int nfce_xml_indsinc = 0;
                                    int nfe_xml_indsinc = 0;
                                    int opcao_impresao_cupom = 1;
                                    int qtd_zeros_num_seq = 5;

                                    bool pdv_hab_filtro_forne = false;
                                    bool permitir_venda_estoq_zerado = true;
                                    bool prod_cod_estruturado = false;
                                    bool pdv_recalcula_peso = false;
                                    bool op_wifi = false;
                                    bool download_nfe = false;
                                    bool env_obs_pedido_orc_nfe = false;
                                    bool env_obs_pedido_serv_nfe = false;
                                    string csc_token = "";
                                    string token_ibpt = "";
                                    string infcpl = "";
                                    string email_env_nfe = "";
                                    string email_nfe_senha = "";
                                    string ramo_atividade = "I";
                                    string custom_msg_cupom = "";
                                    string caminho_foto_pet = "";
                                    string csc_token_homo = "";
                                    decimal vrl_minimo_opcao_cupom = 5;
                                    decimal prc_acrecimo_crediario = 0;
                                    decimal prc_multa_atraso = 0;
                                    decimal prc_juro_atraso = 0;

                                    // These reads are not inside an inner try. A missing column or
                                    // failed conversion here abandons the row and goes to the
                                    // outer catch, so nothing is added to ListConfig.
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_csc"))) id_csc = ds1.GetInt16(ds1.GetOrdinal("id_csc"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("csc_token"))) csc_token = ds1.GetString(ds1.GetOrdinal("csc_token"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("infcpl"))) infcpl = ds1.GetString(ds1.GetOrdinal("infcpl"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("email_env_nfe"))) email_env_nfe = ds1.GetString(ds1.GetOrdinal("email_env_nfe"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("email_nfe_senha"))) email_nfe_senha = ds1.GetString(ds1.GetOrdinal("email_nfe_senha"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("ramo_atividade"))) ramo_atividade = ds1.GetString(ds1.GetOrdinal("ramo_atividade"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("custom_msg_cupom"))) custom_msg_cupom = ds1.GetString(ds1.GetOrdinal("custom_msg_cupom"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("caminho_foto_pet"))) caminho_foto_pet = ds1.GetString(ds1.GetOrdinal("caminho_foto_pet"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("token_ibpt"))) token_ibpt = ds1.GetString(ds1.GetOrdinal("token_ibpt"));

                                    // The first exception in this block skips the reads that
                                    // follow it, and those variables keep their defaults while the
                                    // row is still built. For example, if nfe_xml_indsinc cannot
                                    // be read, nfce_xml_indsinc keeps its read value, but
                                    // tipo_cupom through pdv_recalcula_peso stay at their
                                    // defaults.
                                    try
                                    {
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("nfce_xml_indsinc"))) nfce_xml_indsinc = ds1.GetInt16(ds1.GetOrdinal("nfce_xml_indsinc"));
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("nfe_xml_indsinc"))) nfe_xml_indsinc = ds1.GetInt16(ds1.GetOrdinal("nfe_xml_indsinc"));
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("tipo_cupom"))) tipo_cupom = ds1.GetInt16(ds1.GetOrdinal("tipo_cupom"));
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("permitir_venda_estoq_zerado"))) permitir_venda_estoq_zerado = ds1.GetBoolean(ds1.GetOrdinal("permitir_venda_estoq_zerado"));
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("opcao_impresao_cupom"))) opcao_impresao_cupom = ds1.GetInt16(ds1.GetOrdinal("opcao_impresao_cupom"));
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("vrl_minimo_opcao_cupom"))) vrl_minimo_opcao_cupom = ds1.GetDecimal(ds1.GetOrdinal("vrl_minimo_opcao_cupom"));
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("prc_acrecimo_crediario"))) prc_acrecimo_crediario = ds1.GetDecimal(ds1.GetOrdinal("prc_acrecimo_crediario"));
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("prc_multa_atraso"))) prc_multa_atraso = ds1.GetDecimal(ds1.GetOrdinal("prc_multa_atraso"));
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("prc_juro_atraso"))) prc_juro_atraso = ds1.GetDecimal(ds1.GetOrdinal("prc_juro_atraso"));
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("pdv_recalcula_peso"))) pdv_recalcula_peso = ds1.GetBoolean(ds1.GetOrdinal("pdv_recalcula_peso"));
                                    }
                                    catch (Exception)
                                    {

                                    }

                                    // This second guarded group works independently of the first,
                                    // so a failure above does not stop these reads, and a failure
                                    // here only resets the variables after the failing line.
                                    try
                                    {
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("prod_cod_estruturado"))) prod_cod_estruturado = ds1.GetBoolean(ds1.GetOrdinal("prod_cod_estruturado"));
                                        // This is the only integer in the guarded groups read with
                                        // GetInt32; the others use GetInt16.
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("qtd_zeros_num_seq"))) qtd_zeros_num_seq = ds1.GetInt32(ds1.GetOrdinal("qtd_zeros_num_seq"));
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("id_csc_homo"))) id_csc_homo = ds1.GetInt16(ds1.GetOrdinal("id_csc_homo"));
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("csc_token_homo"))) csc_token_homo = ds1.GetString(ds1.GetOrdinal("csc_token_homo"));
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("pdv_hab_filtro_forne"))) pdv_hab_filtro_forne = ds1.GetBoolean(ds1.GetOrdinal("pdv_hab_filtro_forne"));
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("op_wifi"))) op_wifi = ds1.GetBoolean(ds1.GetOrdinal("op_wifi"));
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("download_nfe"))) download_nfe = ds1.GetBoolean(ds1.GetOrdinal("download_nfe"));
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("env_obs_pedido_orc_nfe"))) env_obs_pedido_orc_nfe = ds1.GetBoolean(ds1.GetOrdinal("env_obs_pedido_orc_nfe"));
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("env_obs_pedido_serv_nfe"))) env_obs_pedido_serv_nfe = ds1.GetBoolean(ds1.GetOrdinal("env_obs_pedido_serv_nfe"));
                                    }
                                    catch (Exception)
                                    {

                                    }
                                    // Arguments are positional and must follow the order of the
                                    // classConfigSistema constructor. Columns read inline here,
                                    // such as id, margem_venda, habilit_cashback and prc_cashback,
                                    // have no NULL fallback. A NULL or missing column among them
                                    // throws into the outer catch, and no configuration is added.
                                    ListConfig.Add(new classConfigSistema(
                                        ds1.GetInt16(ds1.GetOrdinal("id")),
                                        ds1.GetInt16(ds1.GetOrdinal("casas_decimal")),
                                        ds1.GetInt16(ds1.GetOrdinal("tpamb")),
                                        ds1.GetInt16(ds1.GetOrdinal("tpamb_nfse")),
                                        ds1.GetInt16(ds1.GetOrdinal("qtd_itens_custo")),
                                        ds1.GetBoolean(ds1.GetOrdinal("nfe_4_0")),
                                        ramo_atividade,
                                        id_csc,
                                        csc_token,
                                        id_csc_homo,
                                        csc_token_homo,
                                        infcpl,
                                        email_env_nfe,
                                        email_nfe_senha,
                                        ds1.GetInt16(ds1.GetOrdinal("nfs_canhoto")),
                                        ds1.GetString(ds1.GetOrdinal("margem_venda")),
                                        ds1.GetBoolean(ds1.GetOrdinal("verificar_cfop_entrada")),
                                        ds1.GetBoolean(ds1.GetOrdinal("aceita_quebra_produ")),
                                        custom_msg_cupom,
                                        ds1.GetInt16(ds1.GetOrdinal("tipo_comercio")),
                                        caminho_foto_pet,
                                        token_ibpt,
                                        ds1.GetBoolean(ds1.GetOrdinal("habilit_cashback")),
                                        ds1.GetDecimal(ds1.GetOrdinal("prc_cashback")),
                                        tipo_cupom,
                                        permitir_venda_estoq_zerado,
                                        nfce_xml_indsinc,
                                        nfe_xml_indsinc,
                                        opcao_impresao_cupom,
                                        vrl_minimo_opcao_cupom,
                                        prc_acrecimo_crediario,
                                        prc_multa_atraso,
                                        prc_juro_atraso,
                                        prod_cod_estruturado,
                                        qtd_zeros_num_seq,
                                        pdv_recalcula_peso,
                                        pdv_hab_filtro_forne,
                                        op_wifi,
                                        download_nfe,
                                        env_obs_pedido_orc_nfe,
                                        env_obs_pedido_serv_nfe));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The catch covers failures in opening the connection, running the query and
                    // reading unguarded columns.
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        e_email.EnviaErro("SelectConfigGerais BuscaConfigSitema()", ex.ToString());
                        MessageBox.Show(ex.ToString());
                    }
                }
            }
            // An empty collection means either the table had no row or the read failed.
            return ListConfig;
        }
    }
}
