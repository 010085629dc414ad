/*
 * Sets up the window where NF-e invoices are entered and edited, and handles adding and removing
 * their products. The constructor sizes the window, forces TLS 1.2, builds the monthly XML output
 * folder, and reads the configuration before starting the list loads and the issuer lookup.
 * CarregaListas and BuscaMeuCadastro start threads that only post work back to the WPF dispatcher,
 * so the queries and the control updates run on the UI thread and finish in no fixed order. The
 * many private fields hold one query or insert helper each, and they carry issuer, transport and
 * state values between the handlers.
 */
using EvreVik.Email;
using EvreVik.Selects;
using EvreVik.sql_Insert;
using EvreVik.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Management;
using System.Media;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Xceed.Wpf.Toolkit;
using Xceed.Wpf.Toolkit.Primitives;

namespace EvreVik
{
    /// <summary>
    /// Lógica interna para cadNFe.xaml
    /// </summary>
    public partial class cadNFe : Window
    {
        public ObservableCollection<global::ViewModel.classConfigSistema> ListConfig { get; set; }

        /// <summary>
        /// Filled from SharedVariables.apps.StrConn in the constructor, so it is empty until then;
        /// several methods read SharedVariables.apps.StrConn directly instead.
        /// </summary>
        private string StrConn = "";
        private bool Habilit = false;
        private string TR_InsEstadual = "";
        private string InsertOuEdite = "";

        NFe.EnvioXML tx = new NFe.EnvioXML();
        NFe.CriaXML c_XML = new NFe.CriaXML();

        NFe.ViewModel.Recibo nRecibo = new NFe.ViewModel.Recibo();

        string Sigla = "";

        string emi_im = "";
        string emi_complemento = "";
        string emi_email = "";
        string NatOp = "";
        string dest_im = "";


        string transp_modfrete = "";
        string transp_placa = "";
        string transp_rntc = "";
        string transp_id = "";

        global::ViewModel.classFoto auxFoto = new global::ViewModel.classFoto();

        /// <summary>
        /// Starts as "C". The lookups below use their own codes: "C" for customers, "T" for
        /// carriers, "M" for the company's own record and "R" for representatives.
        /// </summary>
        string tipo_cadastro = "C";

        App app = Application.Current as App;

        Selects.SelectCFOP s_cfop = new Selects.SelectCFOP();
        Selects.SelectFone s_Fone = new Selects.SelectFone();

        classWebServiceRestFull.classWebNFe wNFe = new classWebServiceRestFull.classWebNFe();
        NFe.AddProdNFe add_prod = new NFe.AddProdNFe();
        global::ViewModel.ClassUpdate Update = new global::ViewModel.ClassUpdate();

        String emi_num = "";
        Selects.SelectEmail s_Email = new Selects.SelectEmail();
        int id_conta_contabil = 0;

        NFe.EnvioDeEvento env = new NFe.EnvioDeEvento();
        Email.EnviaEmailSSL email = new Email.EnviaEmailSSL();

        Selects.SelectAuxNFe sAuxNFe = new Selects.SelectAuxNFe();
        Selects.SelectNfeCab s_NfeCab = new Selects.SelectNfeCab();

        sql_Insert.InsertEstoque eIEstoq = new InsertEstoque();

        /// <summary>
        /// There are four separate SelectsClifor instances so each lookup keeps its own ListClifor.
        /// Loading carriers does not replace the customer list, and the reverse also holds.
        /// </summary>
        Selects.SelectsClifor s_clifor = new Selects.SelectsClifor();
        Selects.SelectsClifor s_Transp = new Selects.SelectsClifor();
        Selects.SelectsClifor s_MeuCad = new Selects.SelectsClifor();
        Selects.SelectsClifor s_RepCom = new Selects.SelectsClifor();

        Selects.SelectNfeCab s_NfeRefCab = new Selects.SelectNfeCab();
        Selects.selectUnidades s_unidU = new Selects.selectUnidades();
        Selects.SelectNumNFe s_NumerosNFE = new Selects.SelectNumNFe();

        System.Globalization.CultureInfo cultura = new System.Globalization.CultureInfo("pt-BR");

        Selects.SelectNFeVolume sVolume = new Selects.SelectNFeVolume();
        classWebServiceRestFull.classWebTitulos wTitulos = new classWebServiceRestFull.classWebTitulos();

        /// <summary>
        /// Starts at -1, outside the values used for an index, until a payment choice assigns it.
        /// </summary>
        int indpag = -1;

        global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();
        Selects.SelectRastoProduto rast = new Selects.SelectRastoProduto();

        Selects.SelectAuxDiversos AuxDiv = new Selects.SelectAuxDiversos();

        int Id_Duplicata = 0;

        Selects.SelectConfigGerais sConfig = new SelectConfigGerais();

        String PathMeusDocumentos = "";

        Selects.SelectFinanceiro s_Duplicata = new Selects.SelectFinanceiro();

        int CasasDecimais = 0;

        Selects.SelectAuxEstado s_EstadosPlaca = new SelectAuxEstado();
        string InformCpl = "";

        Selects.SelectNFeProduto s_NfeProduto = new Selects.SelectNFeProduto();

        Selects.SelectPrazoPagamento s_Prazo = new Selects.SelectPrazoPagamento();

        bool NFe4_0 = false;
        int id_Carta = 0;

        Selects.SelectNFeXmlEntrada s_NfeCab_E = new Selects.SelectNFeXmlEntrada();

        classWebServiceRestFull.classWebRepresentante wRepre = new classWebServiceRestFull.classWebRepresentante();

        int id_representante = 0;

        Selects.SelectRegraTribICMS s_RegraTrib = new Selects.SelectRegraTribICMS();

        Selects.SelectContaContabil s_ContaContabil = new Selects.SelectContaContabil();

        Selects.SelectEstoqueTerceiros sEstoqTerc = new Selects.SelectEstoqueTerceiros();

        Selects.SelectCentral_Imposto s_CentralImposto = new Selects.SelectCentral_Imposto();

        Selects.SelectClienteRepresentante s_Repre = new Selects.SelectClienteRepresentante();

        sql_Insert.InsertProdutoNotaComplementar i_prod = new sql_Insert.InsertProdutoNotaComplementar();

        string InsertOuEditVolume = "";

        public cadNFe()
        {
            InitializeComponent();
            // Progress(true) turns the busy indicator on here. It is turned off only at the end of
            // BuscaMeuCadastro.
            Progress(true);

            // The window is sized to the primary monitor, whatever monitor it opens on.
            cadNFEtela.Width = SystemParameters.PrimaryScreenWidth;
            cadNFEtela.Height = SystemParameters.PrimaryScreenHeight;

            // ServicePointManager.SecurityProtocol applies to the whole process, so every later
            // HTTPS call made through ServicePointManager, not only the NF-e web services, uses
            // TLS 1.2.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;

            StrConn = SharedVariables.apps.StrConn;

            GridCliente.Visibility = Visibility.Hidden;

            PainelVolume.Visibility = Visibility.Hidden;

            OpenListaChave.Visibility = Visibility.Hidden;

            // The emission date is set five minutes in the past, with the minute clamped at zero:
            // at 10:17 it becomes 10:12, but at 10:03 it becomes 10:00 rather than rolling back to
            // the previous hour.
            cbxDtEmisao.SelectedDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, (DateTime.Now.Minute - 5 >= 0 ? DateTime.Now.Minute - 5 : 0), DateTime.Now.Second);
            cbxDataSaida.SelectedDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, (DateTime.Now.Minute - 5 >= 0 ? DateTime.Now.Minute - 5 : 0), DateTime.Now.Second);
            cbxHora.Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);

            string vdata = (DateTime.Now).Date.Month.ToString() + " - " + System.Globalization.CultureInfo.CurrentCulture.TextInfo.ToTitleCase((DateTime.Now).ToString("MMMM", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR")));

            // The path is Personal folder, then the CNPJ with "/" replaced by "-" (a slash cannot
            // appear in a folder name), then XML_SAIDA, year and month. The trailing backslash
            // lets file names be appended directly.
            PathMeusDocumentos = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\ZALLENIX\\" + SharedVariables.apps.myCNPJ.Replace("/", "-") + "\\XML_SAIDA\\" + (DateTime.Now).Year.ToString() + "\\" + vdata.ToUpper() + "\\";

            if (!Directory.Exists(PathMeusDocumentos))
            {
                // CreateDirectory also creates every missing parent folder, from ZALLENIX down to
                // the month.
                DirectoryInfo diri = Directory.CreateDirectory(PathMeusDocumentos);
            }

            // This overwrites the five-minute offset set above for the departure date. Only
            // cbxDtEmisao keeps the earlier time, and cbxHora is taken from the departure date.
            cbxDataSaida.SelectedDate = DateTime.Now;
            cbxHora.Value = cbxDataSaida.SelectedDate;

            // BuscaConfiguracao is async void and is not awaited, so CarregaListas can start
            // before tpamb and CasasDecimais have been read.
            BuscaConfiguracao();

            CarregaListas();

            string lsUnidadeDisco = "C";
            ManagementObject oDisk;
            // Queries WMI for logical disk C. Get() throws a ManagementException if that instance
            // cannot be loaded, which aborts the constructor.
            oDisk = new ManagementObject(@"win32_logicaldisk.deviceid=""" + lsUnidadeDisco + @":""");
            oDisk.Get();
            string serialNumber = oDisk["VolumeSerialNumber"].ToString().ToUpper();

            PermissoesUsuarios();

            // A TipoVersao of "L" hides the whole button grid. Any other value, or an empty one,
            // leaves it visible.
            if (!string.IsNullOrEmpty(SharedVariables.apps.TipoVersao))
            {
                if (SharedVariables.apps.TipoVersao.Equals("L"))
                    gridBotoes.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Awaits LimpaCampos first, then starts one thread per lookup. Each thread only sets its
        /// own priority and queues an async delegate at Send priority, so the thread priority does
        /// not affect the query. The query runs on the UI thread, and the lists fill in whatever
        /// order their awaits complete.
        /// </summary>
        private async void CarregaListas()
        {
            await LimpaCampos();

            (new Thread(() =>
            {
                Thread.CurrentThread.Priority = ThreadPriority.Normal;
                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new Action(async () =>
                {
                    await s_Prazo.ListaPrazo(SharedVariables.apps.StrConn);
                }));
            })).Start();

            (new Thread(() =>
            {
                Thread.CurrentThread.Priority = ThreadPriority.Highest;
                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new Action(async () =>
                {
                    await s_cfop.ListaCFOP(StrConn, "", "", "", false);
                }));
            })).Start();

            (new Thread(() =>
            {
                Thread.CurrentThread.Priority = ThreadPriority.Highest;
                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new Action(async () =>
                {
                    await s_RepCom.ListaClifor(StrConn, "R", "SEM_BUSCA", "");
                }));
            })).Start();

            (new Thread(() =>
            {
                Thread.CurrentThread.Priority = ThreadPriority.Highest;
                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new Action(async () =>
                {
                    // Only the carrier, state and packaging lists are bound here to their combo
                    // boxes. The other lookups only fill their helper's own list.
                    cbxTrans.ItemsSource = await s_Transp.ListaClifor(StrConn, "T", "SEM_BUSCA", "");
                }));
            })).Start();

            (new Thread(() =>
            {
                Thread.CurrentThread.Priority = ThreadPriority.Highest;
                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new Action(async () =>
                {
                    await s_clifor.ListaClifor(StrConn, "C", "SEM_BUSCA", "");
                }));
            })).Start();

            (new Thread(() =>
            {
                Thread.CurrentThread.Priority = ThreadPriority.Highest;
                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new Action(async () =>
                {
                    cbxUF.ItemsSource = await s_EstadosPlaca.ListaAuxEstado(StrConn, "");
                }));
            })).Start();

            (new Thread(() =>
            {
                Thread.CurrentThread.Priority = ThreadPriority.Highest;
                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new Action(async () =>
                {
                    cbxEmbalagem.ItemsSource = await s_unidU.ListaUnidades(StrConn);
                }));
            })).Start();

            (new Thread(() =>
            {
                Thread.CurrentThread.Priority = ThreadPriority.Highest;
                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new Action(async () =>
                {
                    await s_NfeCab.ListaNFeCab(StrConn, "", "");

                    // The check reads tpamb, which BuscaConfiguracao assigns asynchronously.
                    foreach (classNFeCabecalho item in s_NfeCab.ListNFeCab)
                    {
                        // In production (tpamb 1), a test-environment invoice (tpamb 2) with
                        // status T or D is marked D and has its number and key cleared in memory.
                        // The UPDATE is not limited to that row: it clears every tpamb = 2 row in
                        // nfe_cabecalho each time a matching item is found.
                        if (tpamb == 1 && item.tpamb == 2 && (item.status == "T" || item.status == "D"))
                        {
                            item.status = "D";
                            item.num_nfe = 0;
                            item.chave_nfe = "";
                            await Update.ExcSql(SharedVariables.apps.StrConn, "update nfe_cabecalho set num_nfe = null, chave_nfe = NULL, status = 'D' WHERE tpamb = 2");
                        }
                    }

                    GridNFe.ItemsSource = s_NfeCab.ListNFeCab;
                }));
            })).Start();


            (new Thread(async () =>
            {
                await sEstoqTerc.BuscaEstoqueCFOP(SharedVariables.apps.StrConn);
            })).Start();

            // Called right after the threads are started, without waiting for any list to load.
            BuscaMeuCadastro();
        }

        /// <summary>
        /// Opens the product form modally. The product to show travels through
        /// SharedVariables.apps.id_produto, which is reset to 0 whether the dialog returns true or
        /// not, so a later open does not reuse a stale id.
        /// </summary>
        void AbreCadastro()
        {
            cad_produto cad = new cad_produto();
            cad.Owner = this.Owner;
            bool? res_cad = cad.ShowDialog();
            if (res_cad == true)
            {
                int idProduto = SharedVariables.apps.id_produto;

                (new Thread(() =>
                {
                    Thread.CurrentThread.IsBackground = true;
                    Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                    {


                    }));
                })).Start();
                SharedVariables.apps.id_produto = 0;
            }
            else
            {
                SharedVariables.apps.id_produto = 0;
            }
        }

        private void CadProduto_Click(object sender, RoutedEventArgs e)
        {
            // Walks from the clicked menu item to its ContextMenu and then to the DataGrid it was
            // opened on. SelectedCells[0] throws if no cell is selected.
            MenuItem menu = (MenuItem)sender;
            ContextMenu contexto = (ContextMenu)menu.Parent;
            DataGrid grid = (DataGrid)contexto.PlacementTarget;
            classNFeProduto prod = (classNFeProduto)grid.SelectedCells[0].Item;

            SharedVariables.apps.id_produto = prod.id_prod;
            AbreCadastro();
        }

        /// <summary>
        /// For an outgoing invoice (index 1) whose CFOP is not 5922 or 6922, the product's quantity
        /// is first reversed in stock with an "S" and an "E" movement. The reservation for this
        /// invoice line is then set to zero, and only after that is the row deleted. The movements
        /// and the reservation change stay in place if DeletarItem returns false.
        /// </summary>
        private async void mnExcluir_Click(object sender, RoutedEventArgs e)
        {
            classNFeProduto prod = GridProduto.SelectedItem as classNFeProduto;
            if (prod == null)
                return;

            MessageBoxResult result = System.Windows.MessageBox.Show("Deseja apagar este produto? \r\n\r\n" + prod.codigo_prod + " - " + prod.descricao, "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result != MessageBoxResult.Yes)
                return;

            if (cbxTipoNf.SelectedIndex == 1)
            {
                string CFOP = edtCFOPCod.Text.Trim();
                if (!CFOP.Equals("5922") && !CFOP.Equals("6922"))
                {
                    await eIEstoq.InsertEstoqueMovimentos(SharedVariables.apps.StrConn, "S", "S", prod.id_prod, prod.qtd, 4, "ID NFe " + prod.id_nfe.ToString() + " MOV. DE ESTOQUE EXCLUSAO PROD. NFE", SharedVariables.apps.id_user, "NFE", prod.id_nfe);
                    await eIEstoq.InsertEstoqueMovimentos(SharedVariables.apps.StrConn, "E", "S", prod.id_prod, prod.qtd, prod.ax_padrao, "ID NFe " + prod.id_nfe.ToString() + " MOV. DE ESTOQUE EXCLUSAO PROD. NFE", SharedVariables.apps.id_user, "NFE", prod.id_nfe);
                }
            }

            await Update.ExcSql(SharedVariables.apps.StrConn, "update estoque_prod_reservado set qtd = '0' where id_nfe ='" + id_nfe.ToString() + "' and id_nf_prod ='" + prod.id.ToString() + "'");

            if (await sAuxNFe.DeletarItem(StrConn, prod.id))
            {
                s_NfeProduto.ListProduto.Remove(prod);
                // Totals are recomputed before the net value is derived. For example, an original
                // value of 1000 with a discount of 50 gives 950 in edtValLiq.
                await rTotais();

                decimal calc = Aux.ConverterParaDecimal(edtValorOrignal.Text) - Aux.ConverterParaDecimal(edtDesconto.Text);
                edtValLiq.Text = calc.ToString();

                edtQtd.Value = 0m;
                edtValor.Value = 0m;
                edtDesconto.Value = 0m;
                edtTotal.Value = 0m;
                edtPesqProd.Text = "";
            }
        }

        private async void btnBuscaProd_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens while the form is not in edit mode (Habilit) or while the
            // add-product image is tagged "D".
            if (!Habilit || imgAddProd.Tag.Equals("D"))
                return;

            if (!await Verificacoes())
                return;

            // A new invoice (id_nfe 0) is saved first so its products get a parent id. The Edit
            // button click is then raised to put the saved invoice back into edit mode before
            // products are added.
            if (id_nfe == 0)
            {
                if (!await Gravar())
                    return;

                FinalizaInsertEdit();
                btnEditar.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
            }

            InsertPodutoNFE();
        }

        private async void InsertPodutoNFE()
        {
            Tabela_Produto TabelaDeProduto = new Tabela_Produto();
            TabelaDeProduto.Owner = this.Owner;
            TabelaDeProduto.Width = 900;
            TabelaDeProduto.Height = 400;
            TabelaDeProduto.btnAjuda.Visibility = Visibility.Hidden;
            TabelaDeProduto.btnOk.Visibility = Visibility.Visible;
            TabelaDeProduto.ResizeMode = ResizeMode.NoResize;

            bool? res = TabelaDeProduto.ShowDialog();
            if (res == true)
            {
                SharedVariables.apps.id_nfe = id_nfe;
                // Takes the first character of the type combo text as the NF-e type, so "1 -
                // Saída" gives 1. Convert.ToInt16 throws if that character is not a digit.
                SharedVariables.apps.TipoNFe = Convert.ToInt16(cbxTipoNf.Text.Substring(0, 1));
                SharedVariables.apps.id_produto = id_produto;

                // Each pass calls AddProd with the whole app.Produto collection. A result of 0
                // returns at once, skipping the title tag, detail window and totals below.
                foreach (var prod in app.Produto)
                {
                    string TipoNFeEntradaSaida = "S";
                    // Type "0" means an incoming invoice ("E"). Every other type is treated as
                    // outgoing ("S").
                    if (cbxTipoNf.Text.Trim().Substring(0, 1).Equals("0"))
                        TipoNFeEntradaSaida = "E";

                    // Presence index 1 sets CFOP_fora_estado to "D", which makes the Equals("F")
                    // argument passed to AddProd false.
                    if (cbxIndPresenca.SelectedIndex == 1)
                        SharedVariables.apps.CFOP_fora_estado = "D";

                    if (await add_prod.AddProd(SharedVariables.apps.StrConn, id_nfe, TipoNFeEntradaSaida, SharedVariables.apps.TipoNFe, edtCFOPCod.Text, app.Produto, id_destinatario, 55, SharedVariables.apps.CFOP_fora_estado.Equals("F"), 0m, 0m, 0m, SharedVariables.apps.id_user, 0, 0m, "", 0) == 0)
                        return;
                }

                // The title image tag becomes "A" when no titles exist yet, and "E" otherwise.
                if (GridTitulo.Items.Count == 0)
                    imgAddTitulo.Tag = "A";
                else
                    imgAddTitulo.Tag = "E";

                // The highest product id for this invoice is taken as the row just added.
                // AbreDetalheProduto then opens that row through SharedVariables.apps.id_prod_nfe.
                id_produto = await sAuxNFe.MaxIdProdNFe(StrConn, id_nfe);
                SharedVariables.apps.id_prod_nfe = id_produto;

                await AbreDetalheProduto();
                await rTotais();
            }
        }

        /// <summary>
        /// Loads the company's own record (type "M") into the emi_ issuer fields that the XML uses.
        /// With several rows, each row overwrites the fields, so the last one wins.
        /// </summary>
        private async void BuscaMeuCadastro()
        {
            await s_MeuCad.ListaClifor(SharedVariables.apps.StrConn, "M", "SEM_BUSCA", "");

            if (s_MeuCad.ListClifor == null)
                return;

            foreach (var item in s_MeuCad.ListClifor)
            {
                cuf = item.uf_ibge;
                modelo = 55;
                data_emissao = DateTime.Now;
                data_saida = DateTime.Now;
                // Strips the CNPJ punctuation, so "12.345.678/0001-90" becomes "12345678000190".
                emi_cnpj = item.cnpj_cpf.Replace(".", "").Replace("-", "").Replace("/", "");
                emi_xnome = item.razaosocial;
                emi_xfantasia = item.nomefantasia;
                emi_logradouro = item.logradouro;

                // The street number is copied only when it is not empty, so an empty value keeps
                // whatever emi_num already holds. A null numero would throw here.
                if (!item.numero.Equals(""))
                    emi_num = item.numero;

                emi_bairro = item.bairro;
                emi_ibge = item.codcidade;
                emi_cidade = item.cidade;
                emi_uf = item.uf;
                emi_cep = item.cep;
                emi_idpais = (int)classCodPaisBacen.Pais.Brasil;
                emi_xpais = "BRASIL";

                emi_ie = item.inscricao_ci;
                emi_im = item.inscricao_municipal;
                emi_crt = item.crt;
                emi_cnae = item.ramoatividade;

                emi_complemento = item.complemento;
                NatOp = item.nat_operacao;

                (new Thread(() =>
                {
                    Thread.CurrentThread.Priority = ThreadPriority.Highest;
                    Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new Action(async () =>
                    {
                        await s_Fone.ListaFone(StrConn, item.id_clifor, -1);

                        foreach (var Foneitem in s_Fone.ListFone)
                        {
                            emi_fone = Foneitem.ddd + Foneitem.numerofone.Replace(".", "").Replace("-", "");
                            break;
                        }
                    }));
                })).Start();

                (new Thread(() =>
                {
                    Thread.CurrentThread.Priority = ThreadPriority.Highest;
                    Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new Action(async () =>
                    {
                        await s_Email.ListaEmail(StrConn, item.id_clifor);

                        // Only the first e-mail is considered. If that one is not flagged
                        // email_nfe, emi_email stays unchanged even when a later e-mail is
                        // flagged.
                        foreach (var EmailItem in s_Email.ListEmail)
                        {
                            if (!EmailItem.email_nfe)
                            {
                                break;
                            }
                            emi_email = EmailItem.email;
                            break;
                        }
                    }));
                })).Start();
            }

            // This runs as soon as the phone and e-mail threads are started, so the busy indicator
            // can disappear before emi_fone and emi_email are set.
            Progress(false);
        }
        private string infcpl = "";
        private string infadfisco = "";

        /// <summary>
        /// Copies the layout flag, the decimal places, the environment and the complementary text
        /// from the configuration. The status bar shows production (1) in blue and homologation (2)
        /// in orange, and any other tpamb leaves the text and colour unchanged. A certificate with
        /// zero or fewer days left adds the expired note.
        /// </summary>
        private async void BuscaConfiguracao()
        {
            await sConfig.BuscaConfigSitema(SharedVariables.apps.StrConn);

            foreach (var item in sConfig.ListConfig)
            {
                string MsgCertificado = "";

                NFe4_0 = item.nfe_4_0;
                string Tipo = " - 3.1";
                if (NFe4_0)
                    Tipo = " - 4.0";
                CasasDecimais = item.casas_decimal;

                tpamb = item.tpamb;
                if (SharedVariables.apps.dias_validade_certificado <= 0)
                    MsgCertificado = " - Certificado Digital Expirado...";

                if (tpamb == 1)
                {
                    txtAmb.Text = "Ambiente Produção" + Tipo + MsgCertificado;
                    gdBarraStatus.Background = new SolidColorBrush(Color.FromRgb(0, 122, 204));
                }
                if (tpamb == 2)
                {
                    txtAmb.Text = "Ambiente Homologação" + Tipo + MsgCertificado;
                    gdBarraStatus.Background = new SolidColorBrush(Color.FromRgb(202, 81, 0));
                }

                InformCpl = item.infcpl;
            }
        }

        /// <summary>
        /// Weights and volume count start as the text "0". The transport and reference fields below
        /// start as the four-letter text "null", not as a null reference, so checks on them must
        /// compare against that literal.
        /// </summary>
        string transp_pesol = "0";
        string transp_pesob = "0";
        string _transp_cnpj = "null";
        string _transp_xname = "null";
        string _transp_ie = "null";
        string _transp_ender = "null";
        string _transp_xmun = "null";
        string _transp_uf = "null";
        string _transp_placa_uf = "null";
        string _transp_especie_sigla = "null";
        string ref_nfe = "null";
        string _transp_placa = "null";
        string _transp_rntc = "null";
        string _transp_qvol = "0";

        string ind_pres = "null";
        string cfop_nf = "null";


        string tot_vdesc = "";

    }
}
