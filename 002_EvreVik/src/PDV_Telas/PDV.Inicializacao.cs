/*
 * Sets up the point-of-sale window at startup. The constructor runs an async initialization that
 * hides the secondary panels and clears the sale. It then loads the system configuration, plus pet
 * settings when TipoComercio is 1, and identifies the terminal by the serial number of drive C. A
 * known terminal gets its stored number and the login panel; an unknown one goes through a mode
 * dialog and a registration panel. A one-minute timer refreshes the clock and counts down PIX
 * token lifetimes, renewing a token when its count reaches zero. Payment methods, product groups
 * and preferred products are loaded without the initialization waiting for them.
 */
using ClosedXML.Excel;
using EvreVik.ApiPix;
using EvreVik.classWebServiceRestFull;
using EvreVik.Email;
using EvreVik.NFe;
using EvreVik.Properties;
using EvreVik.Relatorios;
using EvreVik.Selects;
using EvreVik.sql_Insert;
using EvreVik.ViewModel;
using Npgsql;
using NpgsqlTypes;
using SharedList;
using SharedVariables;
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using ViewModel;
using Cursors = System.Windows.Input.Cursors;
using Image = System.Drawing.Image;
using Keyboard = System.Windows.Input.Keyboard;
using MessageBox = System.Windows.MessageBox;
using Point = System.Windows.Point;
using Size = System.Drawing.Size;
using TextBox = System.Windows.Controls.TextBox;
using Window = System.Windows.Window;
using System.ServiceModel;
using System.Security.Cryptography;
using Selects;
using System.Windows.Documents;

namespace EvreVik.PDV_Telas
{
    /// <summary>
    /// Interação lógica para PDV.xam
    /// </summary>
    public partial class PDV : Window
    {
        /// <summary>
        /// Helper objects live as long as the window. Several of them keep result lists, such as
        /// ListConfig or ListNomeCaixas, that an awaited call fills and the code reads right after,
        /// so each call must finish before its list is read.
        /// </summary>
        CriaXML c_XML = new CriaXML();
        classFoto auxFoto = new classFoto();
        SelectsPDV s_pdv = new SelectsPDV();
        classWebPDV wPDV = new classWebPDV();
        SelectFone s_Fone = new SelectFone();
        /// <summary>
        /// Because of the as cast, this is null when the running application is not an App, and
        /// LimpaCampos and VerificaSePodeMudarPreco use it without a check.
        /// </summary>
        App app = Application.Current as App;
        /// <summary>
        /// The global:: prefix takes Selects from the root namespace, since the imports also bring
        /// EvreVik.Selects into scope.
        /// </summary>
        global::Selects.SelectTef sDadosTef = new global::Selects.SelectTef();
        ClassURL_PIX URL = new ClassURL_PIX();
        EnvioXML_NFCe tx = new EnvioXML_NFCe();
        ClassUpdate Update = new ClassUpdate();
        AddProdNFe add_prod = new AddProdNFe();
        SelectEmail s_Email = new SelectEmail();
        EnviaEmailSSL email = new EnviaEmailSSL();
        SelectNfeCab sNfeCab = new SelectNfeCab();
        ClassApiIBPT apiIBPT = new ClassApiIBPT();
        SelectDadosPix sPix = new SelectDadosPix();
        SelectAuxNFe s_AuxNFe = new SelectAuxNFe();
        SelectProduto s_prod = new SelectProduto();
        ConfigRegionais cr = new ConfigRegionais();
        SelectsClifor sClifor = new SelectsClifor();
        SelectProduto sProduto = new SelectProduto();
        InsertCabNFCe insertCab = new InsertCabNFCe();
        SelectEstruturas sN1 = new SelectEstruturas();
        ClassChamadaTEF sCTef = new ClassChamadaTEF();
        SelectNumNFe s_NumerosNFE = new SelectNumNFe();
        InsertEstoque movEstoque = new InsertEstoque();
        CultureInfo cultura = new CultureInfo("pt-BR");
        SelectNumNFe s_NumAvulsoNF = new SelectNumNFe();
        SelectImpostoIBPT sIBPT = new SelectImpostoIBPT();
        classAuxiliarTelas Aux = new classAuxiliarTelas();
        SelectRastoProduto rast = new SelectRastoProduto();
        SelectAuxDiversos AuxDiv = new SelectAuxDiversos();
        SelectFinanceiro sDuplicata = new SelectFinanceiro();
        SelectGrupoProduto sGrupo = new SelectGrupoProduto();
        SelectConfigGerais sConfig = new SelectConfigGerais();
        SelectNFeProduto s_NFeProduto = new SelectNFeProduto();
        SelectRegraTribICMS s_RegraTrib = new SelectRegraTribICMS();
        SelectImpressorasPDV sImpressora = new SelectImpressorasPDV();
        SelectContaContabil sContaContabil = new SelectContaContabil();
        SelectUsuarioPermissao sPermissao = new SelectUsuarioPermissao();
        SelectCentral_Imposto s_CentralImposto = new SelectCentral_Imposto();
        ClassReciboAporteSangria RecAporteSangria = new ClassReciboAporteSangria();

        #region VARIÁVEIS GLOBAI
        /// <summary>
        /// StrCnn gets a copy of apps.StrConn in Inicializa; the queries in this part pass
        /// apps.StrConn directly.
        /// </summary>
        string StrCnn = "", PathMeusDocumentos = "";
        string natOP = "", emi_im = "", emi_complemento = "", emi_email = "", emi_num = "", csc_token = "", uid_caixa = "", pdv_modo = "", TipoOperacao = "V",
            PIX = "", Chave = "", InformCpl = "", token_ibpt = "", TipoPermicao = "", ChavePix = "";

        /// <summary>
        /// LimpaCampos sets id_nfe back to 0 for each new sale. AberturaFechamentoCaixa sets
        /// id_abertura_cx from the open ("A") cash-register record.
        /// </summary>
        int id_produto = 0, id_nfe = 0, id_abertura_cx = 0;
        uint nfce_num_seq = 0;

        /// <summary>
        /// LimpaCampos clears TRANSMITINDO. BuscaConfiguracao sets ModoLite to true when the CSC
        /// token is blank, and nothing here sets it back to false.
        /// </summary>
        bool NFe4_0, TRANSMITINDO = false, flgSangria = false, RecebendoCrediario = false, ModoLite = false, habilit_cashback = false,
            BuscaPorCodigoBarra = false, flgAporte = false, pdv_recalcula_peso = false;

        /// <summary>
        /// vlrSangriaD, vlrSangriaC, vlrAporteD and vlrAporteC hold the per-type sums that
        /// AberturaFechamentoCaixa computes. vTroco feeds the change field that LimpaCampos resets.
        /// </summary>
        decimal ValTotProd = 0, VrlAbertura = 0, QtdInicial = 1, vlrSangriaD = 0, vlrSangriaC = 0, vlrAporteD = 0, vlrAporteC = 0, vTroco = 0, 
            PixValor = 0, max_desc_venda = 0, max_desc_dia = 0, max_desc_mes = 0, prc_prc_cashback = 0;

        /// <summary>
        /// buscaDadosTef overwrites this from a background thread once per TEF row, so the last row
        /// wins.
        /// </summary>
        bool TefHabilitado = false;
        /// <summary>
        /// TipoComercio keeps 99 and CasasDecimais keeps 2 until BuscaConfiguracao reads a
        /// configuration row.
        /// </summary>
        int serie = 0, CFOP = 0, CasasDecimais = 2, id_csc = 0, idDoCaixa = 0, id_controle = 0, TipoComercio = 99, pet_id_grupo_racao = 0;

        ObservableCollection<ClassListImpIBPT> ListVlrIBPT = new ObservableCollection<ClassListImpIBPT>();
        bool pdv_hab_filtro_forne = false;

        #endregion

        #region MMULTIPLICAFORMAPAGAMENTO
        /// <summary>
        /// The clock tick uses this to request new PIX tokens.
        /// </summary>
        ClassRequestPagamentos pix = new ClassRequestPagamentos();
        string DEMO = "3350", ITI = "3351", REDE = "3352";
        string CREDITO = "01", DEBITO = "02";
        string A_VISTA = "01", PARCELADO_EMISSOR = "02", PARCELADO_LOJA = "04";

        System.Windows.Controls.DataGridRow row = null;
        Selects.SelectProdExtraNFCe sProdExtra = new Selects.SelectProdExtraNFCe();
        #endregion

        /// <summary>
        /// InitializeComponent must run first because Inicializa touches named controls at once.
        /// Inicializa is async void, so the constructor returns at its first await and the rest
        /// runs later on the UI thread.
        /// </summary>
        public PDV()
        {
            InitializeComponent();
            Inicializa();
        }

        #region FUNÇÕES E PROCEDIMENTOS

        /// <summary>
        /// The order of steps matters. Configuration is awaited before TipoComercio is tested,
        /// because the field still holds its default of 99 until then. The terminal is identified
        /// before BuscaMeuCadastro and before the decision on the login panel.
        /// </summary>
        private async void Inicializa()
        {
            StrCnn = apps.StrConn;
            Atalhos.Visibility = System.Windows.Visibility.Collapsed;
            GridPix.Visibility = System.Windows.Visibility.Collapsed;
            gridResumo.Visibility = System.Windows.Visibility.Collapsed;
            txtPromocao.Visibility = System.Windows.Visibility.Collapsed;
            TelaCobanca.Visibility = System.Windows.Visibility.Collapsed;
            gridProdPref.Visibility = System.Windows.Visibility.Collapsed;
            GridAutoPermi.Visibility = System.Windows.Visibility.Collapsed;
            GridAberturaCaixa.Visibility = System.Windows.Visibility.Collapsed;
            // A width of 0 keeps the side menu closed while leaving it in the layout.
            GridMenuLateral.Width = 0;
            apps.CFOP_fora_estado = "D";
            apps.CFOP_ent_saida = "S";

            LimpaCampos();
            await BuscaConfiguracao();
            // Only TipoComercio 1 loads pet settings. If several rows come back, the last one's
            // id_grupo_racao is kept.
            if (TipoComercio == 1)
            {
                SelectPetConfig sPetConfig = new SelectPetConfig();
                await sPetConfig.BuscaConfigPet(apps.StrConn);
                foreach (ClassPetConfig c in sPetConfig.ListConfigPet)
                    pet_id_grupo_racao = c.id_grupo_racao;
            }
            // This is not awaited, so the price permission is applied whenever its query finishes.
            VerificaSePodeMudarPreco();

            edtBarra.SelectAll();
            edtBarra.Focus();
            ListPg = new ObservableCollection<Pagamentos>();
            data_emissao = DateTime.Now;

            // WMI's win32_logicaldisk gives the volume serial of drive C. Upper-cased, it serves
            // as the key that identifies this terminal in the cash-register table.
            string drive = "C";
            System.Management.ManagementObject dsk = new System.Management.ManagementObject(@"win32_logicaldisk.deviceid=""" + drive + @":""");
            dsk.Get();
            uid_caixa = dsk["VolumeSerialNumber"].ToString().ToUpper();

            await s_pdv.BuscaInfoCaixa(apps.StrConn, uid_caixa);
            if (s_pdv.ListNomeCaixas.Count > 0)
            {
                // Both branches break, so only the first matching record sets idDoCaixa and the
                // label. A pdv_modo of "pdv" gives "Terminal", and any other value gives "Caixa".
                // For example, num_caixa 3 gives "Terminal 03".
                foreach (pdv_caixas c in s_pdv.ListNomeCaixas)
                {
                    idDoCaixa = c.id;
                    if (pdv_modo.Equals("pdv"))
                    {
                        txtNomeCaixa.Text = "Terminal " + c.num_caixa.ToString("00");
                        break;
                    }
                    else
                    {
                        txtNomeCaixa.Text = "Caixa " + c.num_caixa.ToString("00");
                        break;
                    }
                }
                gridDefNomeCaixa.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                MessageBox.Show("Escolha como este terminal vai trabalhar.", "PDV - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                // pdv_modo takes apps.pdv_modo only when the dialog returns true. Otherwise it
                // keeps its current value, which then selects the "Caixa" wording.
                pdv_trab_modo pdv_trab_modo = new pdv_trab_modo() { Owner = Owner };
                var CancelaEnvio = pdv_trab_modo.ShowDialog();
                if (CancelaEnvio == true)
                {
                    pdv_modo = apps.pdv_modo;
                }

                MessageBox.Show("Para usar o Frente de Caixa você precisa atribuir um número para este terminal.", "PDV - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                if (pdv_modo.Equals("pdv"))
                {
                    txtInfoNumeTerm.Text = "Informe um Número e uma descrição para este Terminal...";
                    txtNumterminal.Text = "Nº do Terminal:";
                }

                // Awaiting the dispatcher operation of an async lambda waits only until the lambda
                // reaches its first await. The registration grid is therefore visible before
                // BuscaMeuCadastro runs, while the proposed number may arrive later. For example,
                // a next ID of 7 fills "07" and "Caixa 07".
                await System.Windows.Application.Current.Dispatcher.BeginInvoke(
                        DispatcherPriority.Send,
                        new Action(async () =>
                        {
                            gridDefNomeCaixa.Visibility = System.Windows.Visibility.Visible;
                            int NewId = await s_pdv.BuscaProximoIDCaixa(apps.StrConn);
                            edtNumCaixa.Text = NewId.ToString("00");
                            if (pdv_modo.Equals("pdv"))
                                edtDescCaixa.Text = "Terminal " + NewId.ToString("00");
                            else
                                edtDescCaixa.Text = "Caixa " + NewId.ToString("00");
                        })
                    );
            }

            await BuscaMeuCadastro();

            // Login is shown only when the registration grid is not visible. The last user name
            // from the settings is filled in unless apps.id_user is -1.
            if (gridDefNomeCaixa.IsVisible == false)
            {
                if (apps.id_user != -1)
                    edtUser.Text = Settings.Default.ultimo_usuario;
                GridLogin.Visibility = System.Windows.Visibility.Visible;
            }

            // The timer fires every minute, so the clock text is set once here and would otherwise
            // stay blank for the first 60 seconds.
            dispatcher_relogio = new System.Windows.Threading.DispatcherTimer();
            dispatcher_relogio.Tick += new EventHandler(dispatcher_relogio_Tick);
            dispatcher_relogio.Interval = new TimeSpan(0, 1, 0);
            dispatcher_relogio.Start();
            txtRelogio.Text = (DateTime.Now.ToString("HH:mm"));

            ClienteSemIdentificacao();

            BuscaMetodosPagamento();

            BuscaGrupos();

            BuscaProdutosPreferenciais();

            // This loads the PIX account list that dispatcher_relogio_Tick walks on each tick.
            await sPix.BuscaDadosPixPDV(apps.StrConn);
        }

        /// <summary>
        /// Stopping the timer ends the clock and PIX countdown ticks once the window closes.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (dispatcher_relogio != null)
                dispatcher_relogio.Stop();
        }

        /// <summary>
        /// The background thread only queues the work. The query and the binding run on the UI
        /// thread at Normal priority. An id_grupo of 0 is passed through to SelectProdPreferencial
        /// unchanged, and Items.Refresh makes the list re-read the new source.
        /// </summary>
        private void BuscaProdutosPreferenciais(int id_grupo = 0)
        {
            new System.Threading.Thread(() =>
            {
                System.Threading.Thread.CurrentThread.IsBackground = true;
                System.Windows.Application.Current.Dispatcher.BeginInvoke(
                    DispatcherPriority.Normal,
                    new Action(() =>
                    {
                        sProduto.SelectProdPreferencial(apps.StrConn, id_grupo);
                        myListaPreferencial.ItemsSource = sProduto.ListProdPreferencial;
                        myListaPreferencial.Items.Refresh();
                    })
                );
            }).Start();
        }

        /// <summary>
        /// Works like BuscaProdutosPreferenciais: the query and the binding are queued onto the UI
        /// thread.
        /// </summary>
        private void BuscaGrupos()
        {
            new System.Threading.Thread(() =>
            {
                System.Threading.Thread.CurrentThread.IsBackground = true;
                System.Windows.Application.Current.Dispatcher.BeginInvoke(
                    DispatcherPriority.Normal,
                    new Action(() =>
                    {
                        sGrupo.SelectGrupoComImagem(apps.StrConn);
                        myListaGrupos.ItemsSource = sGrupo.ListGruposProdComImagem;
                        myListaGrupos.Items.Refresh();
                    })
                );
            }).Start();
        }

        /// <summary>
        /// Unlike the loaders above, the TEF query runs on the background thread. Only hiding
        /// ItemTEF is sent to the dispatcher. Nothing here shows the item again. BuscaConfiguracao
        /// starts this once per configuration row.
        /// </summary>
        private void buscaDadosTef()
        {
            new System.Threading.Thread(async () =>
            {
                System.Threading.Thread.CurrentThread.IsBackground = true;
                await sDadosTef.BuscaDadosTef(apps.StrConn);
                foreach (var c in sDadosTef.ListDadosTef)
                {
                    TefHabilitado = c.status;
                    if (TefHabilitado == false)
                    {
                        System.Windows.Application.Current.Dispatcher.BeginInvoke(
                        DispatcherPriority.Normal,
                        new Action(() =>
                        {
                            ItemTEF.Visibility = System.Windows.Visibility.Collapsed;
                        })
                    );
                    }
                }
            }).Start();
        }

        /// <summary>
        /// This is async void, so callers go on at once. The list returned by SelectMetodoPagPdv is
        /// bound directly as the source of the payment options.
        /// </summary>
        private async void BuscaMetodosPagamento()
        {
            ListOpcaoPag.ItemsSource = (await sDuplicata.SelectMetodoPagPdv(apps.StrConn, true));
        }

        /// <summary>
        /// The permissions of apps.id_user_pdv are stored on the App only when the list is not
        /// null. Each "PRECO_VENDA" entry makes edtValor read-only when its permission is false,
        /// and the last such entry wins. With no such entry, edtValor keeps its current setting.
        /// </summary>
        private async void VerificaSePodeMudarPreco()
        {
            ObservableCollection<PermissaoTelas> uPermissaoPDV = await sPermissao.ListaPermissaoTelas(apps.StrConn, apps.id_user_pdv);
            if (uPermissaoPDV != null)
            {
                app.uPermissaoPDV = uPermissaoPDV;
                TipoPermicao = "PRECO_VENDA";

                foreach (PermissaoTelas c in app.uPermissaoPDV.Where(x => x.cod_tela.Equals(TipoPermicao)))
                {
                    edtValor.IsReadOnly = !c.permissao;
                }
            }
        }

        /// <summary>
        /// Every configuration row overwrites the fields. A tpamb of 1 picks the production CSC and
        /// a blue status bar, and 2 picks the homologation CSC and an orange bar. Any other value
        /// leaves id_csc and csc_token as they were. The method always returns true.
        /// </summary>
        private async Task<bool> BuscaConfiguracao()
        {
            await sConfig.BuscaConfigSitema(apps.StrConn);
            foreach (classConfigSistema c in sConfig.ListConfig)
            {
                NFe4_0 = c.nfe_4_0;
                string Tipo = " - 4.0";
                pdv_hab_filtro_forne = c.pdv_hab_filtro_forne;
                CasasDecimais = c.casas_decimal;
                tpamb = c.tpamb;
                if (tpamb == 1)
                {
                    id_csc = c.id_csc;
                    csc_token = c.csc_token;
                    txtAmb.Text = "Ambiente Produção" + Tipo;
                    gdBarraStatus.Background = new SolidColorBrush(Color.FromRgb(0, 122, 204));
                }
                if (tpamb == 2)
                {
                    id_csc = c.id_csc_homo;
                    csc_token = c.csc_token_homo;
                    txtAmb.Text = "Ambiente Homologação" + Tipo;
                    gdBarraStatus.Background = new SolidColorBrush(Color.FromRgb(202, 81, 0));
                }
                InformCpl = c.infcpl;
                TipoComercio = c.tipo_comercio;
                token_ibpt = c.token_ibpt;
                habilit_cashback = c.habilit_cashback;
                prc_prc_cashback = c.prc_cashback;
                opcao_impresao_cupom = c.opcao_impresao_cupom;
                vrl_minimo_opcao_cupom = c.vrl_minimo_opcao_cupom;
                pdv_recalcula_peso = c.pdv_recalcula_peso;

                // A token that is empty after trimming switches the window to ModoLite.
                if (string.IsNullOrEmpty(csc_token.Trim()))
                    ModoLite = true;

                // Any tpamb other than 1 marks the application as homologation.
                apps.NFeHomolocacao = tpamb == 1 ? false : true;
                apps.NFeHomolocacao = tpamb == 1 ? false : true;
                buscaDadosTef();
            }
            return true;
        }

        /// <summary>
        /// Each PIX account flagged for queries holds a countdown in ticks. A count of 3 becomes 2,
        /// 1 and then 0 on three ticks, and the fourth tick renews the token.
        /// </summary>
        private void dispatcher_relogio_Tick(object sender, EventArgs e)
        {
            new System.Threading.Thread(async () =>
            {
                System.Threading.Thread.CurrentThread.IsBackground = true;
                foreach (ClassAuxBancoPixPag c in sPix.ListAuxPixPDV.Where(x => x.flg_consulta_pix == true))
                {
                    if (c.pix_expires_in == 0)
                    {
                        // getToken leaves its result in apps.pix_expires_in and apps.pix_token.
                        // These are copied into the account and then cleared, so the next renewal
                        // starts from empty values.
                        await pix.getToken(c);
                        c.pix_expires_in = apps.pix_expires_in;
                        c.Token = apps.pix_token;
                        apps.pix_expires_in = 0;
                        apps.pix_token = "";
                    }
                    else
                        c.pix_expires_in--;

                }
            }).Start();
            // This runs on the UI thread, because Tick is raised by the DispatcherTimer, while the
            // PIX work above goes on in the background.
            txtRelogio.Text = (DateTime.Now.ToString("HH:mm"));
        }

        /// <summary>
        /// The anonymous customer record with id -10 is inserted only when the count check returns
        /// 0. A null MeuEstado becomes empty, and single quotes are doubled so the SQL literal
        /// stays intact, for example "A'B" becomes "A''B".
        /// </summary>
        private async void ClienteSemIdentificacao()
        {
            if (await sClifor.VerificaSeClientePDVTaCadastrado(apps.StrConn) == 0)
                await Update.ExcSql(apps.StrConn, "INSERT INTO CLIFOR(id_clifor, cnpj_cpf, razaosocial, cad_cliente, uf, cfop) " +
                    "VALUES('-10', '000.000.000-00', 'CLIENTE SEM IDENTIFICAÇÃO (FRENTE DE CAIXA)', 'T', '" + (apps.MeuEstado ?? "").Replace("'", "''") + "', '5102'); ");
        }

        /// <summary>
        /// Every record for this user and terminal is walked, so the last "A" or "F" record decides
        /// the state. "A" stores the opening id and value and sets the tags to "F". "F" sets the
        /// tags to "A" and shows the status grid.
        /// </summary>
        private async void AberturaFechamentoCaixa()
        {
            await s_pdv.ListaAbreFechaCaixa(apps.StrConn, apps.id_user_pdv, idDoCaixa);
            grpEspecie.Visibility = System.Windows.Visibility.Visible;
            if (s_pdv.ListAbreFechaCaixa.Count > 0)
            {
                foreach (Abre_Fecha_cx c in s_pdv.ListAbreFechaCaixa)
                {
                    if (c.tipo.Equals("A"))
                    {
                        id_abertura_cx = c.id;
                        txtMnAberCaixa.Tag = "F";
                        imgArtFecha.Tag = "F";
                        VrlAbertura = c.vlr_abertura_caixa;
                        id_controle = c.id;
                        gridStatusCaixa.Visibility = System.Windows.Visibility.Collapsed;
                        edtBarra.Focus();
                    }
                    else
                    {
                        if (c.tipo.Equals("F"))
                        {
                            txtMnAberCaixa.Tag = "A";
                            imgArtFecha.Tag = "A";
                            gridStatusCaixa.Visibility = System.Windows.Visibility.Visible;
                            edtBarra.Focus();
                        }
                    }
                }
                // The movements are summed by type code. For example, two "SD" records of 50 and
                // 20 give vlrSangriaD = 70, and a missing type sums to 0.
                vlrSangriaD = s_pdv.ListAbreFechaCaixa.Where(x=>x.tipo.Equals("SD")).Sum(x => x.vlr_informado);
                vlrSangriaC = s_pdv.ListAbreFechaCaixa.Where(x => x.tipo.Equals("SC")).Sum(x => x.vlr_informado);
                vlrAporteD = s_pdv.ListAbreFechaCaixa.Where(x => x.tipo.Equals("AD")).Sum(x => x.vlr_informado);
                vlrAporteC = s_pdv.ListAbreFechaCaixa.Where(x => x.tipo.Equals("AC")).Sum(x => x.vlr_informado);
            }
            else
            {
                // With no records at all, the terminal is shown in the same state as after an "F"
                // record.
                gridStatusCaixa.Visibility = System.Windows.Visibility.Visible;
                txtMnAberCaixa.Tag = "A";
                imgArtFecha.Tag = "A";
            }
        }

        /// <summary>
        /// Resets one sale: it clears the identifiers, the card and PIX selections and the product
        /// and payment lists, then resets the display fields. Monetary fields show 0 formatted with
        /// the current culture's currency to two decimals.
        /// </summary>
        private void LimpaCampos()
        {
            id_nfe = 0;
            vTroco = 0;
            // app.Produto and s_NFeProduto.ListProduto are cleared in place, so the grids bound to
            // them empty without being given new objects.
            if (app.Produto != null)
                app.Produto.Clear();
            if (s_NFeProduto.ListProduto != null)
                s_NFeProduto.ListProduto.Clear();
            apps.id_banco_contas = 0;
            apps.id_bandeira = 0;
            apps.taxa_cartao = 0;
            ChavePix = "";
            apps.ConvertReciboParaCupom = false;

            RecebendoCrediario = false;

            GridProduto.ItemsSource = s_NFeProduto.ListProduto;
            edtBarra.Text = "";
            edtQtd.Text = "";
            txtQtd.Text = "Quantidade:";
            txtNomeProd.Text = "";
            edtValor.Text = (string.Format("{0:C2}", 0));
            edtDescProd.Text = (string.Format("{0:C2}", 0));
            edtValUnit.Text = (string.Format("{0:C2}", 0));
            edtQuantidade.Text = "0";
            edtDeconto.Text = (string.Format("{0:C2}", 0));
            edtSubTotal.Text = (string.Format("{0:C2}", 0));
            edtValTotNota.Text = (string.Format("{0:C2}", 0));
            edtTotalSemDesc.Text = (string.Format("{0:C2}", 0));
            ValTotProd = 0;
            if (ListPg != null)
                ListPg.Clear();
            GridPagamentos.ItemsSource = ListPg;
            edtTotalFinal.Text = (string.Format("{0:C2}", 0));
            edtAcrecimo.Text = (string.Format("{0:C2}", 0));
            edtDescTotal.Text = (string.Format("{0:C2}", 0));
            edtTotPagar.Text = (string.Format("{0:C2}", 0));
            edtValPago.Text = (string.Format("{0:C2}", 0));
            edtFaltante.Text = (string.Format("{0:C2}", 0));
            edtTroco.Text = (string.Format("{0:C2}", vTroco));
            // This is the CPF mask placeholder that the CPF field shows when empty.
            edtCpf.Text = "___.___.___-__";
            edtEmail.Text = "";
            // Not awaited: the folder set-up and the logo load finish after LimpaCampos returns.
            Task<bool> taskCarregaLogo = CarregaLogo();

            edtBarra.Focus();
            CarregaProgresBar.Visibility = System.Windows.Visibility.Collapsed;
            // Clearing TRANSMITINDO marks the window as ready for a new sale.
            TRANSMITINDO = false;
        }

        /// <summary>
        /// Builds the monthly XML folder path and then loads the logo. For March this gives
        /// ...\ZALLENIX\&lt;CNPJ&gt;\XML_NFC-e\&lt;year&gt;\3 - MARÇO\.
        /// </summary>
        private async Task<bool> CarregaLogo()
        {
            await Task.Run(() =>
            {
                string MesPasta = (DateTime.Now.Month.ToString() + " - " + CultureInfo.CurrentCulture.TextInfo.ToTitleCase(DateTime.Now.ToString("MMMM", CultureInfo.CreateSpecificCulture("pt-BR"))));
                // Personal is the user's Documents folder, which is the root of the XML path.
                PathMeusDocumentos = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                // Slashes in the CNPJ become hyphens so they are not read as path separators. The
                // month folder is upper-cased, so the earlier title-casing does not show in the
                // path.
                PathMeusDocumentos = (PathMeusDocumentos + @"\ZALLENIX\" + apps.myCNPJ.Replace(@"/", "-") + @"\XML_NFC-e\" + DateTime.Now.Year.ToString() + @"\" + MesPasta.ToUpper() + @"\");

                // CreateDirectory also creates any missing parent folders, such as a new year
                // folder.
                if (!Directory.Exists(PathMeusDocumentos))
                {
                    DirectoryInfo di = Directory.CreateDirectory(PathMeusDocumentos);
                }

                #region BUSCA IMAGEM LOGO PDV   |   BUSCA IMAGEM PRODUTO 
                // BeginInvoke is not awaited. The Task.Run work ends once the logo load is queued,
                // so CarregaLogo returns true before the image is shown. The same brush fills both
                // the product and the logo shapes.
                System.Windows.Application.Current.Dispatcher.BeginInvoke(
                    DispatcherPriority.Normal,
                    new Action(async () =>
                    {
                        var Imagem = new System.Windows.Media.ImageBrush();
                        Imagem.ImageSource = auxFoto.DecodificarFoto(await auxFoto.SelectLogo(apps.StrConn));
                        myImgProduto.Fill = Imagem;
                        myImgLogo.Fill = Imagem;
                        if (myImgProduto.Fill == null)
                        {
                            Imagem.ImageSource = new BitmapImage(new Uri(@"/Icons;component/ImagensComum/photo.png", UriKind.RelativeOrAbsolute));
                            myImgProduto.Fill = Imagem;
                            myImgLogo.Fill = Imagem;
                        }
                    })
                );
                #endregion

            });

            return true;
        }


        #endregion
    }
}
