/*
 * Plain data holders for configuration: a logo image, a certificate path and password, two receipt
 * print layouts, the full system settings record and the entries of a settings tab list. Each
 * constructor copies its arguments one to one into same-named public properties, with no checks or
 * defaults, and every property stays settable afterwards.
 */
using System;
using System.Windows;
using ViewModel.ClassWebServiceRestFull;

namespace ViewModel
{
    /// <summary>
    /// Holds the logo as raw bytes; the constructor keeps the array reference it is given, so later
    /// changes to that array show through here.
    /// </summary>
    public class classConfigGeral_Logo
    {
        public byte[] logo { get; set; }

        public classConfigGeral_Logo(byte[] logo)
        {
            this.logo = logo;
        }
    }

    /// <summary>
    /// Pairs a record id with a certificate path and its password, both kept as plain strings.
    /// </summary>
    public class classConfigGeral_Dados
    {
        public int id { get; set; }
        public string CaminhoCetificado { get; set; }
        public string SenhaCertificado { get; set; }

        public classConfigGeral_Dados(int id, string CaminhoCetificado, string SenhaCertificado)
        {
            this.id = id;
            this.CaminhoCetificado = CaminhoCetificado;
            this.SenhaCertificado = SenhaCertificado;
        }
    }

    /// <summary>
    /// Print layout tied to a general configuration record through id_config_geral; font sizes are
    /// float here, unlike the decimal sizes in ClassConfigImpressao58.
    /// </summary>
    public class ClassConfigImpressao
    {
        public int id { get; set; }
        public int id_config_geral { get; set; }
        public float font_cab_tab_prod { get; set; }
        public string cab_tab_prod { get; set; }
        public float font_resumo_valores { get; set; }
        public float font_forma_pag { get; set; }
        public float font_chave_nfe { get; set; }
        public float fonte_tributos { get; set; }
        public int espacamento_troco { get; set; }
        public int bobina { get; set; }

        /// <summary>
        /// Ten positional parameters, several floats in a row, so swapped arguments still compile;
        /// keep calls in the order of the property list.
        /// </summary>
        public ClassConfigImpressao(int id, int id_config_geral, float font_cab_tab_prod, string cab_tab_prod, float font_resumo_valores, float font_forma_pag, float font_chave_nfe, float fonte_tributos, int espacamento_troco, int bobina)
        {
            this.id = id;
            this.id_config_geral = id_config_geral;
            this.font_cab_tab_prod = font_cab_tab_prod;
            this.cab_tab_prod = cab_tab_prod;
            this.font_resumo_valores = font_resumo_valores;
            this.font_forma_pag = font_forma_pag;
            this.font_chave_nfe = font_chave_nfe;
            this.fonte_tributos = fonte_tributos;
            this.espacamento_troco = espacamento_troco;
            this.bobina = bobina;
        }
    }

    /// <summary>
    /// Layout keyed by id_impressora instead of a general configuration id, with decimal font sizes
    /// and two more int settings, tipo_fonte and altura_linha.
    /// </summary>
    public class ClassConfigImpressao58
    {
        public int id { get; set; }
        public int id_impressora { get; set; }
        public decimal font_cab_tab_prod { get; set; }
        public string cab_tab_prod { get; set; }
        public decimal font_resumo_valores { get; set; }
        public decimal font_forma_pag { get; set; }
        public decimal font_chave_nfe { get; set; }
        public decimal fonte_tributos { get; set; }
        public int espacamento_troco { get; set; }
        public int bobina { get; set; }
        public int tipo_fonte { get; set; }
        public int altura_linha { get; set; }

        /// <summary>
        /// Twelve positional parameters in property order; the four decimal sizes after
        /// cab_tab_prod differ only by position.
        /// </summary>
        public ClassConfigImpressao58(int id, int id_impressora, decimal font_cab_tab_prod, string cab_tab_prod, decimal font_resumo_valores, decimal font_forma_pag, decimal font_chave_nfe, decimal fonte_tributos, int espacamento_troco, int bobina, int tipo_fonte, int altura_linha)
        {
            this.id = id;
            this.id_impressora = id_impressora;
            this.font_cab_tab_prod = font_cab_tab_prod;
            this.cab_tab_prod = cab_tab_prod;
            this.font_resumo_valores = font_resumo_valores;
            this.font_forma_pag = font_forma_pag;
            this.font_chave_nfe = font_chave_nfe;
            this.fonte_tributos = fonte_tributos;
            this.espacamento_troco = espacamento_troco;
            this.bobina = bobina;
            this.tipo_fonte = tipo_fonte;
            this.altura_linha = altura_linha;
        }
    }

    /// <summary>
    /// Flat record of 41 system settings mixing ints, strings, bools and decimals; it has no
    /// parameterless constructor, so it is built through the positional constructor below.
    /// </summary>
    public class classConfigSistema
    {
        public int id { get; set; }
        public int casas_decimal { get; set; }
        public int tpamb { get; set; }
        public int tpamb_nfse { get; set; }
        public int qtd_itens_custo { get; set; }
        public Boolean nfe_4_0 { get; set; }
        public string ramo_atividade { get; set; }
        /// <summary>
        /// The CSC id and token come in two pairs, one plain and one with the _homo suffix, each
        /// set separately.
        /// </summary>
        public int id_csc { get; set; }
        public string csc_token { get; set; }
        public int id_csc_homo { get; set; }
        public string csc_token_homo { get; set; }
        public string infcpl { get; set; }
        public string email_env_nfe { get; set; }
        public string email_nfe_senha { get; set; }
        public int nfs_canhoto { get; set; }
        public string margem_venda_tipo { get; set; }
        public Boolean verificar_cfop_entrada { get; set; }
        public Boolean aceita_quebra_produ { get; set; }
        public string custom_msg_cupom { get; set; }
        public int tipo_comercio { get; set; }
        public string caminho_foto_pet { get; set; }
        
        public string token_ibpt { get; set; }
        /// <summary>
        /// habilit_cashback is kept beside the decimal prc_cashback, and the class does not tie one
        /// to the other.
        /// </summary>
        public bool habilit_cashback { get; set; }

        public decimal prc_cashback { get; set; }

        public int tipo_cupom { get; set; }
        public bool permitir_venda_estoq_zerado { get; set; }
        /// <summary>
        /// nfce_xml_indsinc and nfe_xml_indsinc are separate ints, each stored as passed.
        /// </summary>
        public int nfce_xml_indsinc { get; set; }
        public int nfe_xml_indsinc { get; set; }

        public int opcao_impresao_cupom { get; set; }
        /// <summary>
        /// The decimal values from here to prc_juro_atraso are stored exactly as passed, with no
        /// rounding or range check.
        /// </summary>
        public decimal vrl_minimo_opcao_cupom { get; set; }
        public decimal prc_acrecimo_crediario { get; set; }
        public decimal prc_multa_atraso { get; set; }
        public decimal prc_juro_atraso { get; set; }
        public bool prod_cod_estruturado { get; set; }
        /// <summary>
        /// Stored as passed; zero or negative values are not rejected.
        /// </summary>
        public int qtd_zeros_num_seq { get; set; }
        public bool pdv_recalcula_peso { get; set; }

        public bool pdv_hab_filtro_forne { get; set; }
        public bool op_wifi { get; set; }
        public bool download_nfe { get; set; }

        public bool env_obs_pedido_orc_nfe { get; set; }
        public bool env_obs_pedido_serv_nfe { get; set; }

        /// <summary>
        /// The 41 parameters follow the property order exactly; many neighbours share a type, such
        /// as the run of bools from pdv_recalcula_peso to env_obs_pedido_serv_nfe, so a swapped
        /// argument compiles and lands in the wrong property.
        /// </summary>
        public classConfigSistema(int id, int casas_decimal, int tpamb, int tpamb_nfse, int qtd_itens_custo, Boolean nfe_4_0, string ramo_atividade, int id_csc, string csc_token, int id_csc_homo, string csc_token_homo, string infcpl, string email_env_nfe, string email_nfe_senha, int nfs_canhoto, string margem_venda_tipo, Boolean verificar_cfop_entrada, Boolean aceita_quebra_produ, string custom_msg_cupom, int tipo_comercio, string caminho_foto_pet,string token_ibpt,bool habilit_cashback,
            decimal prc_cashback, int tipo_cupom, bool permitir_venda_estoq_zerado,int nfce_xml_indsinc,int nfe_xml_indsinc,
            int opcao_impresao_cupom,decimal vrl_minimo_opcao_cupom,decimal prc_acrecimo_crediario,decimal prc_multa_atraso,
            decimal prc_juro_atraso,bool prod_cod_estruturado, int qtd_zeros_num_seq, bool pdv_recalcula_peso, bool pdv_hab_filtro_forne,bool op_wifi,bool download_nfe,
            bool env_obs_pedido_orc_nfe, bool env_obs_pedido_serv_nfe)
        {
            this.id = id;
            this.casas_decimal = casas_decimal;
            this.tpamb = tpamb;
            this.tpamb_nfse = tpamb_nfse;
            this.qtd_itens_custo = qtd_itens_custo;
            this.nfe_4_0 = nfe_4_0;
            this.ramo_atividade = ramo_atividade;
            this.id_csc = id_csc;
            this.csc_token = csc_token;
            this.id_csc_homo = id_csc_homo;
            this.csc_token_homo = csc_token_homo;
            this.infcpl = infcpl;
            this.email_env_nfe = email_env_nfe;
            this.email_nfe_senha = email_nfe_senha;
            this.nfs_canhoto = nfs_canhoto;
            this.margem_venda_tipo = margem_venda_tipo;
            this.verificar_cfop_entrada = verificar_cfop_entrada;
            this.aceita_quebra_produ = aceita_quebra_produ;
            this.custom_msg_cupom = custom_msg_cupom;
            this.tipo_comercio = tipo_comercio;
            this.caminho_foto_pet = caminho_foto_pet;
            this.token_ibpt = token_ibpt;
            this.habilit_cashback = habilit_cashback;
            this.prc_cashback = prc_cashback;
            this.tipo_cupom = tipo_cupom;
            this.permitir_venda_estoq_zerado = permitir_venda_estoq_zerado;
            this.nfce_xml_indsinc = nfce_xml_indsinc;
            this.nfe_xml_indsinc = nfe_xml_indsinc;
            this.opcao_impresao_cupom = opcao_impresao_cupom;
            this.vrl_minimo_opcao_cupom = vrl_minimo_opcao_cupom;
            this.prc_acrecimo_crediario = prc_acrecimo_crediario;
            this.prc_multa_atraso = prc_multa_atraso;
            this.prc_juro_atraso = prc_juro_atraso;
            this.prod_cod_estruturado = prod_cod_estruturado;
            this.qtd_zeros_num_seq = qtd_zeros_num_seq;
            this.pdv_recalcula_peso = pdv_recalcula_peso;
            this.pdv_hab_filtro_forne = pdv_hab_filtro_forne;
            this.op_wifi = op_wifi;
            this.download_nfe = download_nfe;
            this.env_obs_pedido_orc_nfe = env_obs_pedido_orc_nfe;
            this.env_obs_pedido_serv_nfe = env_obs_pedido_serv_nfe;
        }
    }

    /// <summary>
    /// One entry of a settings tab list: a numeric tab id, a name, an image given as a string
    /// rather than bytes, and a description.
    /// </summary>
    public class TipoConfig
    {
        public int id_myTab { get; set; }
        public string Name { get; set; }
        public string img { get; set; }
        public string descricao { get; set; }

        public TipoConfig(int id_myTab, string Name, string img, string descricao)
        {
            this.id_myTab = id_myTab;
            this.Name = Name;
            this.img = img;
            this.descricao = descricao;
        }
    }
}
