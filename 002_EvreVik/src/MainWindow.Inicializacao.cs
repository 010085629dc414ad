using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using Npgsql;
using ViewModel;

namespace EvreVik
{
    /// <summary>
    /// The constructor, the fields the other MainWindow pieces use, and the start sequence.
    /// </summary>
    public partial class MainWindow : Window
    {
        private App app = Application.Current as App;

        private classAuxiliarTelas Aux = new classAuxiliarTelas();
        private classFoto auxFoto = new classFoto();
        private Criptografia cp = new Criptografia();
        private ConfigRegionais cr = new ConfigRegionais();
        private ClassUpdate Update = new ClassUpdate();
        private Selects.Controles sGerais = new Selects.Controles();
        private Email.EnviaEmailSSL email = new Email.EnviaEmailSSL();

        private Selects.SelectSenha sUser = new Selects.SelectSenha();
        private Selects.SelectsClifor s_clifor = new Selects.SelectsClifor();
        private Selects.SelectAniversariantes sAniver = new Selects.SelectAniversariantes();
        private Selects.SelectConfigGerais sConfig = new Selects.SelectConfigGerais();
        private Selects.SelectUsuarioPermissao sPermissao = new Selects.SelectUsuarioPermissao();
        private Selects.SelectGrupoProduto gp = new Selects.SelectGrupoProduto();

        private Telegram.SelectAuxTelegram AuxTelegram = new Telegram.SelectAuxTelegram();
        private Telegram.ClassGetMessageCliente GetMsgCliente = new Telegram.ClassGetMessageCliente();
        private Telegram.ClassGetMessageSSL vMessage = new Telegram.ClassGetMessageSSL();

        private BancoDados.ClassBackUp backUp = new BancoDados.ClassBackUp();
        private EvreVik.ViewModel.classPostgreSQLBackup bp = new EvreVik.ViewModel.classPostgreSQLBackup();
        private EvreVik.ViewModel.classAlterTable tabelas = new EvreVik.ViewModel.classAlterTable();
        private EvreVik.ViewModel.classEnviaLogErro LogErro = new EvreVik.ViewModel.classEnviaLogErro();
        private EvreVik.ViewModel.classPRIRORAFinanceiro SSL = new EvreVik.ViewModel.classPRIRORAFinanceiro();
        private classWebServiceRestFull.classWebBuscaLicenca wLicencas = new classWebServiceRestFull.classWebBuscaLicenca();

        /// <summary>
        /// Started with the window; VerificaLicencasTelaLogin stops it once the login is decided.
        /// </summary>
        private Stopwatch watch = Stopwatch.StartNew();

        /// <summary>
        /// Counts the tabs built by NovaAba; the tab and close-button names carry it.
        /// </summary>
        private int idTab = 0;

        /// <summary>
        /// The schema version this program expects: the versao_banco that BancoDados\zallenix.sql
        /// writes into aux_zallenix. AtualizaBancoDados compares it with the database's.
        /// </summary>
        private int newVersaoDataBase = 1;

        private string VersaoAtual = "";
        private string VersaoNoServidor = "";
        private bool TemAtualizacao = false;
        private bool BaixandoAtualizacao = false;
        /// <summary>
        /// False only while an update is downloading; ZALLENIX_Solutions_Closing refuses to close
        /// then.
        /// </summary>
        private bool PodeFechar = true;
        private bool SemInternet = false;
        /// <summary>
        /// Start date VerificaVencidos hands to the traceability tab.
        /// </summary>
        private DateTime DataVct = DateTime.Now.Date;

        /// <summary>
        /// Content of the purchase QR code CriaPix draws on GridPixPrincipal. The maker's payment
        /// code is not in the tree; the QR leads to the plans page that btnPlanos_Click opens.
        /// </summary>
        private string PIX = "https://vendor.example/#";

        /// <summary>
        /// Used by dispatcherBuscaXML_Tick; made on the first tick.
        /// </summary>
        private NFe.DownloadNFe BuscaXML;

        public MainWindow()
        {
            InitializeComponent();

            VersaoAtual = SharedVariables.apps.appVersao;
            Title = "PrinoMex Versão - " + VersaoAtual;

            // One counter per screen NovaAba opens in a tab; NomeJanela is the Tag its handler
            // passes, and MyButtonFecharAba uses the same keys.
            foreach (string NomeJanela in new string[] {
                "CadFornecedor", "CadCliente", "CadTransportador", "CadRepresentante", "CadFuncionario",
                "GrupoProduto", "TabelaDeProduto", "CadastroNFe", "EstruturaProduto", "ContasReceber",
                "CadastroBancos", "ContasPagar", "ImportNfe", "OrdemCompra", "OrcamentoPedido",
                "OrcamentoServico", "OrdemProducao", "CadCnae", "Projecao", "fluxoCaixa",
                "gContasContabeis", "movimentosBancarios", "ComprasFaturamento", "RoteiroDeProducao",
                "CadNcmIpiCest", "CadNFs", "HistMovEstoque", "despXreceita", "CadEstoqReserv",
                "gCliParticipacao", "ProdutoDoCliente", "FechamentosDeCaixa", "Promocoes",
                "CadastroGeralPet", "PetEnvioNotificacao", "graficProdMaisVendido",
                "graficGrupoParticipFaturamento", "ProdutosVendidos", "TicketMedio", "EstoqueTerceiros",
                "ProdutoRastreabilidade", "gFaturamentoDiario", "Outsourcing", "ProdutoHistoricoCliente",
                "GraficMetodosPagamento" })
            {
                myJanelas.Add(new ListJanelasAbertas(NomeJanela, 0));
            }

            // The start runs once the window is shown, so the IsVisible tests in it see the
            // overlays as they are on screen.
            Loaded += MainWindow_Loaded;
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Loaded -= MainWindow_Loaded;
            IniciaSistema();
        }

        /// <summary>
        /// Local settings, company data, screens by line of business, licence, then the machine
        /// check and login every time, as RibbonApplicationMenuItem_Click re-runs them after the
        /// database settings: BuscaLicenca also returns 0 when it fails, and the licence screens
        /// it shows lie over the login.
        /// </summary>
        private async void IniciaSistema()
        {
            // Backup and restore wait for apps.pgDumpPath: pg_dump.exe in the bin folder of
            // C:\PrinoMex\postgres or of a version under PostgreSQL in Program Files. Only bin is
            // looked at, since the installer leaves each version's data folder unreadable to other
            // users. The search runs in the background.
            _ = Task.Run(() =>
            {
                List<string> versoes = new List<string> { @"C:\PrinoMex\postgres" };
                foreach (string pasta in new string[] { @"%ProgramFiles(x86)%\PostgreSQL", @"%ProgramW6432%\PostgreSQL" })
                    if (Directory.Exists(Environment.ExpandEnvironmentVariables(pasta)))
                        versoes.AddRange(Directory.GetDirectories(Environment.ExpandEnvironmentVariables(pasta)));
                foreach (string versao in versoes)
                    if (File.Exists(versao + @"\bin\pg_dump.exe"))
                        SharedVariables.apps.pgDumpPath = versao + @"\bin\pg_dump.exe";
            });

            BuscaConfigSQLite();
            await CarregaMeusDados();

            OcultaTelaPorRamoAtividade();

            int Licencas = await BuscaLicenca();
            await sGerais.AtualizaNumeroLicencas(Licencas);

            await VerificaLicencasTelaLogin();
        }

        /// <summary>
        /// Brings the IBPT tax table up to date when the table server has a newer version than the
        /// one recorded in aux_zallenix.versao_ibpt: the server's script for this state is run and
        /// the new version is recorded.
        /// </summary>
        private async void AtualizaIBPT()
        {
            try
            {
                classWebServiceRestFull.ClassBuscaIBPTAccept ibpt = new classWebServiceRestFull.ClassBuscaIBPTAccept();
                string versao = await ibpt.BuscaVersao();
                if (string.IsNullOrEmpty(versao)) return;

                await sGerais.ListaVersao(SharedVariables.apps.StrConn);
                if (sGerais.ListVersao == null) return;
                foreach (ClassVersao v in sGerais.ListVersao)
                {
                    if (versao.Equals(v.versao_ibpt)) return;
                }

                if (string.IsNullOrEmpty(SharedVariables.apps.MeuEstado)) return;
                string script = await ibpt.BuscaAtualizacao(SharedVariables.apps.MeuEstado);
                if (string.IsNullOrEmpty(script)) return;

                if (await Update.ExcSql(SharedVariables.apps.StrConn, script))
                {
                    using (NpgsqlConnection Conex = new NpgsqlConnection(SharedVariables.apps.StrConn))
                    {
                        await Conex.OpenAsync();
                        using (NpgsqlCommand pgCom = new NpgsqlCommand("update aux_zallenix set versao_ibpt = @versao;", Conex))
                        {
                            pgCom.Parameters.AddWithValue("versao", versao);
                            await pgCom.ExecuteNonQueryAsync();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                email.EnviaErro("AtualizaIBPT()", ex.ToString());
            }
        }

        /// <summary>
        /// Fetches the NF-e addressed to this company from the national distribution service with
        /// the certificate of the preferred connection.
        /// </summary>
        private void dispatcherBuscaXML_Tick(object sender, EventArgs e)
        {
            if (BuscaXML == null) BuscaXML = new NFe.DownloadNFe();
            BuscaXML.BuscaNotasFiscais(SharedVariables.apps.CaminhoCertificado, SharedVariables.apps.SenhaCertificado);
        }
    }
}
