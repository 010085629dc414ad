using System;
using System.Reflection;

namespace SharedVariables
{
    /// <summary>
    /// The program's global settings and the values one window hands to the next. Each member keeps
    /// the type its readers and writers use. Nothing here is loaded by itself: the start-up code
    /// (MainWindow and the configuration windows) fills the connection, company and certificate
    /// values, and the windows set the rest as they go. The strings the code calls methods on
    /// (Equals, Trim, Replace...) start empty, so they can be read before a branch has set them.
    /// </summary>
    public static class apps
    {
        #region Connection and installation
        /// <summary>PostgreSQL connection string; set at start-up.</summary>
        public static string StrConn;
        /// <summary>Local SQLite file of connection settings: the file ConfigRegionais creates and writes.</summary>
        public static string SqliteConx = ViewModel.ConfigRegionais.sqliteFile;
        /// <summary>The user's Documents folder, without a trailing separator.</summary>
        public static string PathMeusDocumentos = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        public static string DataBaseName;
        public static string DataBasePorta;
        /// <summary>True when the PostgreSQL server is this machine (its address is localhost).</summary>
        public static bool heServidor;
        public static bool ServidorLigado;
        /// <summary>PostgreSQL installation folder.</summary>
        public static string PostgreSQL;
        /// <summary>Full path of pg_dump.exe, found at start in a PostgreSQL bin folder (MainWindow.IniciaSistema).</summary>
        public static string pgDumpPath;
        public static string pgErro;
        public static string ErrosSQL;
        public static string ErroGeral = "";
        public static bool MostrarTutoPostgres;
        public static bool Notificar;
        #endregion

        #region Version, web service and licence
        /// <summary>Version of the running program, "major.minor.build.revision".</summary>
        public static string appVersao = (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Version.ToString();
        /// <summary>Version shown in the About window.</summary>
        public static string appVersao2 = appVersao;
        /// <summary>Schema version of the database.</summary>
        public static int appVersaoBanco;
        /// <summary>True when the data goes through the maker's web service instead of PostgreSQL.</summary>
        public static bool VersaoWeb;
        /// <summary>Base address of the maker's web service; empty until configured.</summary>
        public static string UrlWebService = "";
        public static string UrlAtualizador = "";
        /// <summary>Plan of the installation: "L", "C" or "F"; empty until read.</summary>
        public static string TipoVersao = "";
        public static string chaveSecreta;
        public static string chaveSecretaRecebida;
        /// <summary>Disk serials accepted without registration; empty, so none is.</summary>
        public static string MAC_Beldaren = "";
        public static string MAC_SYSALOR = "";
        #endregion

        #region Company (own registration) and configuration
        public static string myCNPJ = "";
        public static string myRazaoSocial = "";
        public static string myNomeFantasia;
        public static string MeuEstado = "";
        public static string MinhaCidade;
        public static int UF_IBGE;
        /// <summary>Tax regime code (1 to 4) of the company.</summary>
        public static int CRT;
        public static string RamoAtividade = "";
        public static int TipoComercio;
        public static int CasasDecimal;
        public static string CaminhoFotoPet;
        public static string EmailNFe = "";
        public static string EmailNFeSenha = "";
        public static bool NFeHomolocacao;
        public static bool PDV_Habilitado;
        public static string TelegramFalconToken;
        /// <summary>Token of the maker's notice bot that ClassGetMessageSSL polls; empty until configured, and then nothing is polled.</summary>
        public static string TelegramSSLToken;
        public static int ultimo_unix_time;
        public static int ultimo_unix_time_cli;
        public static bool PararRecebimento;
        #endregion

        #region Digital certificate
        public static string CaminhoCertificado;
        public static string SenhaCertificado;
        public static string info_certificado;
        /// <summary>Days until the certificate expires; negative once it has.</summary>
        public static int dias_validade_certificado;
        #endregion

        #region User
        public static int id_user;
        public static int id_user_pdv;
        public static string NomeUser = "";
        public static string EmailUser;
        #endregion

        #region Values handed between windows
        public static int id_produto;
        public static int id_clifor;
        public static int id_nfe;
        public static int id_nfse;
        public static int id_prod_nfe;
        public static int id_nfe_referencia;
        public static uint num_nfe_entrada;
        public static string ChaveNfe = "";
        public static string strTipoNFe = "";
        public static int TipoNFe;
        public static int id_servico;
        public static int id_nfServico;
        public static int id_OrdemProducao;
        public static int id_tab_prod_ordem;
        public static int id_orcamento_pedido;
        public static int id_ordem_compra;
        public static int id_impressora;
        public static int id_fone;
        public static int id_email;
        public static int id_dest_email;
        public static int id_cnae;
        public static int Cliente_CRT;
        public static int OutsourcingGrupoID;
        public static int emi_cmun;
        public static decimal MultEstrutura;
        public static string CFOPCod = "";
        public static string CFOPDesc = "";
        public static string CFOP_ent_saida;
        public static string CFOP_fora_estado = "";
        public static string BuscCFOP;
        public static string BuscNCM;
        public static string CodNCM;
        public static string DescNCM = "";
        public static string CodCest;
        public static string ExtIPI;
        public static string AliqIPI = "";
        public static string BuscEnqIPI;
        public static string CodEnqIpi;
        public static string DescEnqIPI = "";
        public static string CST;
        public static string CST_ICMS;
        public static string CST_DESC;
        public static string DescCNAE;
        public static string CNPJ;
        public static string CEP;
        public static string RazaoSocial;
        public static string DestinatarioCNPJ;
        public static string EmailCliente;
        public static bool PessoaFisica;
        public static bool ConsumidorFinal;
        public static string Justificativa = "";
        public static string TipoRelatorio = "";
        public static string PedidoClienteTipo = "";
        public static string transportador;
        public static string inf_adprod;
        public static string escolha = "";
        public static string paginaRoteiro;
        public static string UnidadeUso;
        public static string NomePasta;
        public static string Mascara;
        public static string ID_Pasta;
        public static bool NovoCadastro;
        #endregion

        #region Point of sale and payments
        public static string pdv_modo;
        public static string impressora_pdv = "";
        public static bool ConvertReciboParaCupom;
        public static bool NovaNotaCriada;
        public static bool CarregarUmaNFCe;
        public static bool UsarNFCeOuNFeAtual;
        public static bool EhAredondamento;
        public static decimal DialogValor;
        public static decimal ValorCashBack;
        public static decimal taxa_cartao;
        public static string metodpag = "";
        public static string tipo_desconto;
        public static string cod_banco;
        public static int id_banco_contas;
        public static int id_bandeira;
        public static string pix_token;
        /// <summary>Minutes until the PIX token expires.</summary>
        public static int pix_expires_in;
        public static string TEF_OPERACAO;
        public static string TEF_TIPO_DE_CARTAO;
        public static string TEF_TIPO_FINANCIAMENTO;
        public static string TEF_NUMERO_DE_PARCELAS;
        public static string TEF_VALOR;
        public static string TEF_REF;
        #endregion
    }
}
