using System;
using System.Collections.Generic;
using System.Diagnostics;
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
        /// Same order as myConexoes_SelectionChanged, which re-runs it for another connection:
        /// local settings, company data, screens by line of business, licence, machine check and
        /// login.
        /// </summary>
        private async void IniciaSistema()
        {
            // Backup and restore wait for apps.pgDumpPath, which localizarArquivo sets when it
            // finds pg_dump.exe under a folder where PostgreSQL installs; the search runs in the
            // background.
            _ = Task.Run(() =>
            {
                foreach (string pasta in new string[] { @"C:\PrinoMex\postgres", @"%ProgramFiles(x86)%\PostgreSQL", @"%ProgramW6432%\PostgreSQL" })
                    bp.localizarArquivo(Environment.ExpandEnvironmentVariables(pasta), "pg_dump.exe");
            });

            BuscaConfigSQLite();
            await CarregaMeusDados();

            OcultaTelaPorRamoAtividade();

            int Licencas = await BuscaLicenca();
            await sGerais.AtualizaNumeroLicencas(Licencas);

            // As in myConexoes_SelectionChanged: the machine check and the login only when the
            // licence count is above zero.
            if (Licencas > 0)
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
