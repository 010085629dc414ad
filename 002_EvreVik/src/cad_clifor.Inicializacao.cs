/*
 * Sets up the registration window for clifor records and configures it for the kind of record
 * named by a tag. The constructor hides two buttons and starts CarregaDadosAsync, keeping its task
 * in Carregamento; the lookup lists load from the database into the combo boxes. _myTag stores the
 * tag in TipoDeCadastro and shows or hides tabs and grids for that kind. For "M" and "MC" it makes
 * sure a fixed row with id -1 or -2 exists. It then awaits Carregamento, fills the transporter
 * combo, the main grid and the account list, and picks a starting row. For "M" and "MC" it
 * restores the fixed row through Restaurar and sets Habilit to true when the grid has rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using EvreVik.Selects;
using ViewModel;
using Npgsql;
using Selects;
using EvreVik.ViewModel;
using EvreVik.classWebServiceRestFull;
using EvreVik.NFSe;
using System.Diagnostics;
using System.Threading;
using Newtonsoft.Json;
using System.Net.Http;

namespace EvreVik
{
    public partial class cad_clifor : Window
    {
        /// <summary>
        /// _myTag sets this to false while Restaurar runs for "M" and "MC". It sets it to true
        /// afterwards only when the grid holds at least one row.
        /// </summary>
        public bool Habilit = false;
        private SelectFone sFone = new SelectFone();
        private SelectCFOP s_cfop = new SelectCFOP();
        /// <summary>
        /// Holds the tag passed to _myTag. Every branch in _myTag compares against it, so it must
        /// be set before any of them run.
        /// </summary>
        private string TipoDeCadastro = "";
        private int id_cnae = 0;
        private int cont_contab = 0;
        private int id_Trans_Padrao = 0;
        private int id_Prazo;
        private string InsertOuEdite = "";
        private string InsertOuEditeServico = "";
        private string InsertClienteRep = "";
        private string Situacao = "A";
        private string Sigla = "";

        /// <summary>
        /// Both this and StrCnn hold Application.Current cast with as, so each is null when the
        /// running application is not an App.
        /// </summary>
        private App app = Application.Current as App;
        private ClassUpdate Update = new ClassUpdate();

        private App StrCnn = Application.Current as App;
        private SelectEmail s_Email = new SelectEmail();
        private classWebFone wFone = new classWebFone();
        private Email.EnviaEmailSSL email = new Email.EnviaEmailSSL();
        private classWebEmail wEmail = new classWebEmail();
        private SelectCidades cidades = new SelectCidades();
        private webCliforList w_clifor = new webCliforList();
        private SelectsClifor sClifor = new SelectsClifor();
        private SelectsClifor sTransp = new SelectsClifor();
        private selectUnidades s_unidU = new selectUnidades();
        private SelectCNAE s_RamoAtividade = new SelectCNAE();
        private SelectDesconto s_Desconto = new SelectDesconto();

        private classAuxiliarTelas Aux = new classAuxiliarTelas();
        private SelectAuxEstado s_Estados = new SelectAuxEstado();
        private List<classEmail> ListEmail = new List<classEmail>();
        private SelectConfigGerais sConfig = new SelectConfigGerais();
        private classWebServicos wServCliente = new classWebServicos();

        private classAuxiliarTelas AuxTelas = new classAuxiliarTelas();
        private SelectAuxEstado s_EstadosPlaca = new SelectAuxEstado();
        private SelectAuxDiversos AuxDiversos = new SelectAuxDiversos();
        private classWebRepresentante wRep = new classWebRepresentante();
        private SelectPrazoPagamento s_Prazo = new SelectPrazoPagamento();
        private classCliforConsultaCad buscaCad = new classCliforConsultaCad();
        private SelectContaContabil s_ContaContabil = new SelectContaContabil();

        private SelectServicoCliente s_ServCLiente = new SelectServicoCliente();

        private SelectParticipanteNFe sParticipante = new SelectParticipanteNFe();
        private SelectCodigosServicos s_CodigosServ = new SelectCodigosServicos();
        private SelectClienteRepresentante s_ClienteRep = new SelectClienteRepresentante();

        private string transp_rntc = "";

        private bool dialogResul = false;
        /// <summary>
        /// Set to true only when the database date format did not read "ISO, DMY" and the ALTER
        /// DATABASE statement was sent.
        /// </summary>
        private bool DataEm_MDA = false;

        /// <summary>
        /// Only hides btnBusca and btnGeraNovoCPF before loading begins. The rest of the screen
        /// setup waits until _myTag is called with a tag.
        /// </summary>
        public cad_clifor()
        {
            InitializeComponent();
            this.btnBusca.Visibility = Visibility.Hidden;
            this.btnGeraNovoCPF.Visibility = Visibility.Hidden;
            // The constructor does not wait for this call, so _myTag can start before the lookup
            // combos have their items; _myTag awaits Carregamento before it restores a row.
            Carregamento = CarregaDadosAsync();
        }

        /// <summary>
        /// Task of the running CarregaDadosAsync call. _myTag awaits it before it fills the grid.
        /// </summary>
        private System.Threading.Tasks.Task Carregamento;

        bool Estado_SelectionChanged = true;
        Stopwatch watch = new Stopwatch();
        private bool SelectionChangedEnable = true;

        /// <summary>
        /// Fills the shared lookup objects and the unit, state, plate-state, payment-term and
        /// discount combos from the connection string in SharedVariables.apps.StrConn.
        /// </summary>
        private async System.Threading.Tasks.Task CarregaDadosAsync()
        {

            // The web version starts one thread per list, and each thread only queues an async
            // action on the UI dispatcher. The method then reaches the selection resets below
            // without waiting for those actions. The desktop version awaits each list in turn on
            // the calling context.
            if (SharedVariables.apps.VersaoWeb)
            {
                new Thread(() =>
                {
                    // Each query and each ItemsSource assignment runs on the UI thread through
                    // BeginInvoke, because WPF controls may only be touched on the thread that
                    // owns them.
                    Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                    new Action(async () =>
                    {
                        // Fills s_cfop and sConfig (next block) without binding them to a control;
                        // their results are kept inside those objects.
                        await s_cfop.ListaCFOP(SharedVariables.apps.StrConn, "", "", "", false);
                    }
                    ));
                }).Start();

                new Thread(() =>
                {
                    Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                    new Action(async () =>
                    {
                        await sConfig.BuscaConfigSitema(SharedVariables.apps.StrConn);
                    }
                    ));
                }).Start();

                new Thread(() =>
                {
                    Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                    new Action(async () =>
                    {
                        cbxUniUso.ItemsSource = await s_unidU.ListaUnidades(SharedVariables.apps.StrConn);
                        // Clears the selection so that no unit appears chosen after the list
                        // arrives.
                        cbxUniUso.SelectedIndex = -1;
                    }
                    ));
                }).Start();

                new Thread(() =>
                {
                    Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                    new Action(async () =>
                    {
                        // cbxEstado and cbxUF get separate SelectAuxEstado instances, so each
                        // combo binds to its own list.
                        cbxEstado.ItemsSource = await s_Estados.ListaAuxEstado(SharedVariables.apps.StrConn, "");
                    }
                    ));
                }).Start();

                new Thread(() =>
                {
                    Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                    new Action(async () =>
                    {
                        cbxUF.ItemsSource = await s_EstadosPlaca.ListaAuxEstado(SharedVariables.apps.StrConn, "");
                    }
                    ));
                }).Start();

                new Thread(() =>
                {
                    Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                    new Action(async () =>
                    {
                        cbxFormaPg.ItemsSource = await s_Prazo.ListaPrazo(SharedVariables.apps.StrConn);
                    }
                    ));
                }).Start();

                new Thread(() =>
                {
                    Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                    new Action(async () =>
                    {
                        cbxDesconto.ItemsSource = await s_Desconto.ListaDesconto(SharedVariables.apps.StrConn);
                    }
                    ));
                }).Start();
            }
            else
            {
                // Configuration is loaded first here, before the CFOP list, which is the reverse
                // of the order in which the web threads are started.
                await sConfig.BuscaConfigSitema(SharedVariables.apps.StrConn);
                await s_cfop.ListaCFOP(SharedVariables.apps.StrConn, "", "", "", false);
                cbxUniUso.ItemsSource = await s_unidU.ListaUnidades(SharedVariables.apps.StrConn);
                cbxUniUso.SelectedIndex = -1;

                cbxEstado.ItemsSource = await s_Estados.ListaAuxEstado(SharedVariables.apps.StrConn, "");
                cbxUF.ItemsSource = await s_EstadosPlaca.ListaAuxEstado(SharedVariables.apps.StrConn, "");
                cbxFormaPg.ItemsSource = await s_Prazo.ListaPrazo(SharedVariables.apps.StrConn);
                cbxDesconto.ItemsSource = await s_Desconto.ListaDesconto(SharedVariables.apps.StrConn);
            }

            // Clears the state selections so a new form starts with no state chosen.
            cbxEstado.SelectedIndex = -1;
            cbxUF.SelectedIndex = -1;

            // SelectedValue on cbxEstado then returns the id_estado property of the chosen item.
            cbxEstado.SelectedValuePath = "id_estado";
        }

        /// <summary>
        /// Declared async void, so callers cannot await it and it returns to them at its first
        /// await. The tag chooses the layout: "T", "R" and "E" have their own branches, and every
        /// other tag, including "M" and "MC", takes the last branch.
        /// </summary>
        public async void _myTag(string _Tag) //Iniciação da tela
        {
            this.TipoDeCadastro = _Tag;
            this.TabClienteRepresentante.Visibility = Visibility.Hidden;
            this.gridRepDiaPagamento.Visibility = Visibility.Hidden;
            this.gridNatOP.Visibility = Visibility.Hidden;
            this.GridCRT.Visibility = Visibility.Hidden;
            this.TabAutorizadoNFe.Visibility = Visibility.Hidden;
            // For "T", cbxIndFinal is forced to index 0, and the final-consumer, freight-type and
            // transporter grids are hidden.
            if (TipoDeCadastro.Equals("T"))
            {
                cbxIndFinal.SelectedIndex = 0;
                this.gridIndFinal.Visibility = Visibility.Hidden;
                this.gridTipoFrete.Visibility = Visibility.Hidden;
                this.gridTransportador.Visibility = Visibility.Hidden;

                this.GridTransport.Header = "Veículo Padrão";
            }
            else if (TipoDeCadastro.Equals("R"))
            {
                this.GridCfop.Visibility = Visibility.Hidden;
                this.TabDadosServico.Visibility = Visibility.Hidden;
                this.TabDadosComp.Visibility = Visibility.Hidden;
                this.TabClienteRepresentante.Visibility = Visibility.Visible;
                this.gridRepDiaPagamento.Visibility = Visibility.Visible;
            }
            else if (TipoDeCadastro.Equals("E"))
            {
                this.TabDadosComp.Visibility = Visibility.Visible;
                this.Filiacao.Visibility = Visibility.Visible;
                this.groupNFe.Visibility = Visibility.Hidden;
                this.GridCfop.Visibility = Visibility.Hidden;
                this.TabDadosServico.Visibility = Visibility.Hidden;
                this.TabClienteRepresentante.Visibility = Visibility.Hidden;
                this.gridRepDiaPagamento.Visibility = Visibility.Hidden;
                this.Financeiro.Visibility = Visibility.Hidden;
                this.GridTransport.Visibility = Visibility.Hidden;
            }
            else
            {
                // If creating the icon throws, the exception is ignored. The freight and
                // transporter grids and the header set after it are then left unchanged.
                try
                {
                    Uri iconUri = new Uri("pack://application:,,,/Icons;component/Imagens_32x32/cliente32x32.png", UriKind.RelativeOrAbsolute);
                    this.Icon = BitmapFrame.Create(iconUri);

                    this.gridTipoFrete.Visibility = Visibility.Visible;
                    this.gridTransportador.Visibility = Visibility.Visible;

                    this.GridTransport.Header = "Transportador Padrão";
                }
                catch (Exception) { }
            }

            // The company setup uses the fixed id -1, and SharedVariables.apps.id_clifor gets the
            // same value.
            if (TipoDeCadastro.Equals("M")) //Parâmetro para Empresa
            {
                id_clifor = -1;
                SharedVariables.apps.id_clifor = id_clifor;
                cbxIndFinal.SelectedIndex = 0;
                // The row is inserted only when the grid is empty and the desktop version is
                // running. The web version skips both the date-style change and the insert.
                if (GridClifor.Items.Count == 0)
                {
                    if (!SharedVariables.apps.VersaoWeb)
                    {
                        Controles Ctr1 = new Controles();
                        string Formato = Ctr1.VerificaFormatoDaData();
                        // When the reported format is anything other than "ISO, DMY", the
                        // database's datestyle is changed. The database name is wrapped in double
                        // quotes with any inner double quote doubled, and a null name becomes an
                        // empty identifier.
                        if (!Formato.Equals("ISO, DMY"))
                        {
                            DataEm_MDA = true;
                            await Update.ExcSql(SharedVariables.apps.StrConn, "ALTER DATABASE \"" + (SharedVariables.apps.DataBaseName ?? "").Replace("\"", "\"\"") + "\" SET datestyle TO 'ISO, DMY';");
                        }
                        using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
                        {
                            Conex1.Open();
                            // Inserts the fixed row with id -1, marked as a customer with indfinal
                            // 0. Any exception from the insert is only written to debug output, so
                            // an existing row with that id leaves the screen running.
                            using (NpgsqlCommand pgCom = new NpgsqlCommand("insert into clifor (id_clifor, tipojuridico, cnpj_cpf, razaosocial, cad_cliente, indfinal) values ('-1','J', '', '', 'True', '0')", Conex1))
                                try
                                {
                                    pgCom.ExecuteNonQuery();
                                }
                                catch (Exception ex)
                                {
                                    System.Diagnostics.Debug.WriteLine(ex.Message.ToString());
                                }
                        }
                    }
                }
                this.btnAddInsc.Visibility = Visibility.Visible;
                gridNatOP.Visibility = Visibility.Visible;
                // With TipoVersao "L", ICMS indicator 2, final-consumer 1, presence 1 and freight
                // type 5 are preselected, and the ICMS grid is hidden.
                if (SharedVariables.apps.TipoVersao.Equals("L") || TipoDeCadastro.Equals("E"))
                {
                    GridIndICMS.Visibility = Visibility.Hidden; cbxIndICMS.SelectedIndex = 2;
                    cbxIndFinal.SelectedIndex = 1; cbxIndPresenca.SelectedIndex = 1; cbxTipFrete.SelectedIndex = 5;
                }
                GridTipoOperacao.Visibility = Visibility.Hidden;
                GridCRT.Visibility = Visibility.Visible;
                this.Filiacao.Visibility = Visibility.Hidden;
                this.Financeiro.Visibility = Visibility.Hidden;
                btnAdd.Visibility = Visibility.Hidden;
                // imgAdd.Tag and imgEditar.Tag hold one-letter markers, "D" or "A", that are set
                // throughout this method.
                this.imgAdd.Tag = "D";
            }

            // The accountant setup uses the fixed id -2. It inserts that row, marked as a
            // supplier, only when the list returned for tag "MC" is empty.
            if (TipoDeCadastro.Equals("MC")) //Parâmetro para Contador
            {
                id_clifor = -2;
                cbxIndFinal.SelectedIndex = 0;
                await sClifor.ListaClifor(SharedVariables.apps.StrConn, TipoDeCadastro, "SEM_BUSCA", "");
                if (sClifor.ListClifor.Count() == 0)
                {
                    await Update.ExcSql(SharedVariables.apps.StrConn, "insert into clifor (id_clifor, tipojuridico, cnpj_cpf, razaosocial, cad_fornecedor, indfinal) values ('-2','J', '', '', 'True', '0')");
                }
                txtCPF_CNPJ.Text = "CPF do Contador:";

                gridNatOP.Visibility = Visibility.Visible;
                GridIndICMS.Visibility = Visibility.Hidden;
                GridTipoOperacao.Visibility = Visibility.Hidden;
                GridCRT.Visibility = Visibility.Visible;
                this.Filiacao.Visibility = Visibility.Hidden;
                this.Financeiro.Visibility = Visibility.Hidden;
                btnAdd.Visibility = Visibility.Hidden;
                this.TabDadosComp.Visibility = Visibility.Hidden;
                this.TabDadosServico.Visibility = Visibility.Hidden;
                GridInscMunip.Visibility = Visibility.Hidden;
                GridCRC_Contador.Visibility = Visibility.Visible;
                imgAdd.Tag = "D";
            }

            // The loader's combo resets must run before a row is restored, or they clear its state.
            await Carregamento;
            // The transporter combo always lists type "T" records, whatever the current tag is.
            cbxTrans.ItemsSource = await sTransp.ListaClifor(SharedVariables.apps.StrConn, "T", "SEM_BUSCA", "");
            // The return value is ignored; the grid reads the ListClifor property that this call
            // fills.
            await sClifor.ListaClifor(SharedVariables.apps.StrConn, TipoDeCadastro, "SEM_BUSCA", "");
            if (TipoDeCadastro.Equals("M") == true)
            {
                // For "M" and "MC", the grid shows only the fixed row with id -1 or -2, and
                // HabilitaEdicao runs at once.
                GridClifor.ItemsSource = sClifor.ListClifor.Where(x => x.id_clifor == -1);
                HabilitaEdicao();
            }
            else if (TipoDeCadastro.Equals("MC") == true)
            {
                GridClifor.ItemsSource = sClifor.ListClifor.Where(x => x.id_clifor == -2);
                HabilitaEdicao();
            }
            else
                GridClifor.ItemsSource = sClifor.ListClifor;

            // The account list is requested with 4 for "C", 0 for "M", and 3 for every other tag.
            // Only "C" clears the final-consumer choice and shows that grid.
            switch (TipoDeCadastro)
            {
                case "C":
                    cbxContaContabil.ItemsSource = await s_ContaContabil.ListaContaContabil(SharedVariables.apps.StrConn, 4);
                    cbxIndFinal.SelectedIndex = -1;
                    this.gridIndFinal.Visibility = Visibility.Visible;
                    if (SharedVariables.apps.TipoVersao.Equals("F"))
                        TabAutorizadoNFe.Visibility = Visibility.Visible;
                    break;

                case "M":
                    cbxContaContabil.ItemsSource = await s_ContaContabil.ListaContaContabil(SharedVariables.apps.StrConn, 0);
                    cbxIndFinal.SelectedIndex = 0;
                    this.gridIndFinal.Visibility = Visibility.Hidden;
                    break;

                default:
                    cbxContaContabil.ItemsSource = await s_ContaContabil.ListaContaContabil(SharedVariables.apps.StrConn, 3);
                    cbxIndFinal.SelectedIndex = 0;
                    this.gridIndFinal.Visibility = Visibility.Hidden;
                    break;
            }

            if (TipoDeCadastro.Equals("R"))
            {
                // For "R", the account with id 158 is selected and the combo is locked. If no
                // account has that id, nothing is selected and the combo stays enabled.
                foreach (classContaContabil c in s_ContaContabil.ListContaContabil.Where(x => x.id == 158))
                {
                    cbxContaContabil.SelectedItem = c;
                    cbxContaContabil.IsEnabled = false;
                }
            }

            if (TipoDeCadastro.Equals("E"))
            {
                // For "E", the account with id 147 is preselected but the combo stays editable.
                foreach (classContaContabil c in s_ContaContabil.ListContaContabil.Where(x => x.id == 147))
                {
                    cbxContaContabil.SelectedItem = c;
                }
            }


            if (!TipoDeCadastro.Equals("M") && !TipoDeCadastro.Equals("MC"))
            {
                // Selecting index 0 picks the first record for the unfiltered tags. With an empty
                // list no row gets selected.
                GridClifor.SelectedIndex = 0;
            }

            // The test uses the full ListClifor, not the filtered grid. For "M", a list without
            // the -1 row but with other rows still counts as not empty here.
            if (sClifor.ListClifor.Count == 0)
                AtivarDesativarBotoes(false);
            else
                this.imgEditar.Tag = "A";

            // These three combos are cleared after the grid selection changes, so a new record
            // starts with no transporter, discount or payment term.
            cbxTrans.SelectedIndex = -1;
            cbxDesconto.SelectedIndex = -1;
            cbxFormaPg.SelectedIndex = -1;

            // The loader grid is shown around the Restaurar call. Habilit stays false until the
            // checks below.
            if (TipoDeCadastro.Equals("M") || TipoDeCadastro.Equals("MC"))
            {
                Habilit = false;
                GridLoader.Visibility = Visibility.Visible;
                Restaurar();
                GridLoader.Visibility = Visibility.Hidden;
            }
            // Editing is flagged as available only when the filtered grid actually holds the fixed
            // row.
            if (TipoDeCadastro.Equals("M") && GridClifor.Items.Count > 0)
            {
                this.imgEditar.Tag = "D";
                Habilit = true;
            }
            if (TipoDeCadastro.Equals("MC") && GridClifor.Items.Count > 0)
            {
                this.imgEditar.Tag = "D";
                Habilit = true;
            }
        }

    }
}
