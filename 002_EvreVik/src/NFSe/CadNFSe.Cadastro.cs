/*
 * Backs a WPF window for service invoices (NFS-e). At startup it loads the system configuration,
 * the combo lists, the invoice grid and the issuer's own registry into the emi_* fields, and it
 * creates a per-month XML folder under the user's documents. The Add and Edit buttons put the form
 * into editing mode by setting Habilit and InsertOuEdite. Save then runs the checks and calls
 * Gravar or Editar. After an edit it can rebuild the invoice's installments with
 * ReCALCULAR_Titulo, which deletes the nfe_duplicata rows, recreates them through the web service
 * or directly through Npgsql, and moves any rounding difference onto the first installment.
 */
using Dropbox.Api;
using EvreVik.classWebServiceRestFull;
using EvreVik.Email;
using EvreVik.Enumeradores;
using EvreVik.Selects;
using EvreVik.ViewModel;
using Newtonsoft.Json;
using Npgsql;
using Selects;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Mail;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using ViewModel;

namespace EvreVik.NFSe
{
    /// <summary>
    /// Interaction logic for CadNFSe.xaml
    /// </summary>
    public partial class CadNFSe : Window
    {

        CriaXML_NFS xml = new CriaXML_NFS();
        ClassUpdate sql = new ClassUpdate();
        SelectFone s_Fone = new SelectFone();
        App app = (App)Application.Current;
        SelectEmail s_Email = new SelectEmail();        
        EnviaEmailSSL email = new EnviaEmailSSL();
        SelectAuxNFe s_AuxNFe = new SelectAuxNFe();
        SelectNFSCab s_NfSeCab = new SelectNFSCab();
        SelectsClifor s_clifor = new SelectsClifor();
        SelectsClifor s_Transp = new SelectsClifor();
        SelectsClifor s_MeuCad = new SelectsClifor();
        SelectCidades sCidades = new SelectCidades();
        selectUnidades s_unidU = new selectUnidades();
        SelectNumNFe s_NumerosNFSe = new SelectNumNFe();
        SelectAuxEstado sEstados = new SelectAuxEstado();
        classWebTitulos wTitulos = new classWebTitulos();
        classAuxiliarTelas Aux = new classAuxiliarTelas();
        SelectAuxDiversos AuxDiv = new SelectAuxDiversos();
        classAuxiliarTelas auxUI = new classAuxiliarTelas();
        SelectConfigGerais sConfig = new SelectConfigGerais();
        SelectFinanceiro s_Duplicata = new SelectFinanceiro();
        SelectAuxEstado s_EstadosPlaca = new SelectAuxEstado();
        SelectNFsDadosObra sDadosObra = new SelectNFsDadosObra();
        SelectPrazoPagamento s_Prazo = new SelectPrazoPagamento();
        SelectNFS_Servicos s_NFSeServico = new SelectNFS_Servicos();
        SelectServicoCliente s_ServClifor = new SelectServicoCliente();
        SelectCodigosServicos s_CodigosServ = new SelectCodigosServicos();
        SelectCentral_Imposto s_CentralImposto = new SelectCentral_Imposto();

        /// <summary>
        /// Set to "I" by Add or "E" by Edit; Save uses it to choose between Gravar and Editar.
        /// </summary>
        string InsertOuEdite = "";
        /// <summary>
        /// True while a record is being added or edited. Add and Edit act only while it is false,
        /// and Save acts only while it is true.
        /// </summary>
        bool Habilit = false;
        int CasasDecimais = 0;
        /// <summary>
        /// Starts at 1 and is replaced by the tpamb_nfse value once BuscaConfiguracao finishes its
        /// query. Per the status-bar texts, 1 means production and 2 means homologation.
        /// </summary>
        int ambienteemi = 1;
        int nfs_canhoto = 0;
        int id_conta_contabil = 0;
        string Sigla = "";
        string StrConn = "";

        /// <summary>
        /// The emi_* fields describe the issuer and are filled from the first "M" registry row by
        /// BuscaMeuCadastro.
        /// </summary>
        string emi_xmun = "";
        string emi_fone = "";
        string emi_cnpj = "";
        string emi_xnome = "";
        string emi_xfant = "";
        string emi_xlgr = "";
        string emi_xbairro = "";
        string emi_uf = "";
        string emi_cep = "";
        string emi_xpais = "";
        string emi_ie = "";
        string emi_im = "";
        string emi_xcpl = "";
        string emi_xemail = "";
        string NatOp = "";
        string emi_xsite = "";
        string dest_ie = "";
        string dest_im = "";
        string dest_xlgr = "";
        string dest_nro = "";
        string dest_xcpl = "";
        string dest_xbairro = "";
        string dest_cep = "";
        string dest_uf = "";
        string dest_xmun = "";
        string dest_xpais = "";
        string dest_fone = "";
        string trans_xinsc_est = "";
        string transp_placa_uf = "";
        string trans_cnpj = "";
        string trans_xnome = "";        
        string transp_ie = "";
        string trans_xend = "";
        string trans_xmun = "";
        string trans_uf = "";
        string trans_xplaca = "";
        string tipo_cadastro = "C";
        string emi_nro = "";
        /// <summary>
        /// The configured complementary information. Add pushes it into ListaObservacao as a
        /// starting observation.
        /// </summary>
        string InformCpl = "";
        int trans_cmun = 0;
        /// <summary>
        /// Set by BuscaCadastroAsync to the current month's XML folder, ending in a backslash.
        /// </summary>
        string PathMeusDocumentos = "";

        string Observacoes = "";
        /// <summary>
        /// Bound to myListInfoAdd in the constructor, so adding to this collection shows the item
        /// in the list.
        /// </summary>
        System.Collections.ObjectModel.ObservableCollection<string> ListaObservacao = new System.Collections.ObjectModel.ObservableCollection<string>();

        /// <summary>
        /// Both security settings below are process-wide. The callback is added again on each
        /// construction and accepts a server certificate only when there are no SSL policy errors.
        /// </summary>
        public CadNFSe()
        {
            InitializeComponent();
            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            System.Net.ServicePointManager.ServerCertificateValidationCallback += (s, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;
            StrConn = SharedVariables.apps.StrConn;
            GridCliente.Visibility = Visibility.Hidden;
            myListInfoAdd.ItemsSource = ListaObservacao;

            // These three async void calls each run to their first await and then return, so the
            // constructor finishes before their data has arrived.
            BuscaConfiguracao();
            BuscaCadastroAsync();
            PermissoesUsuarios();

            // When TipoVersao is "L", the whole button grid is hidden.
            if (SharedVariables.apps.TipoVersao.Equals("L")) gridBotoes.Visibility = Visibility.Hidden;
        }

        private async void BuscaCadastroAsync()
        {
            // The thread only posts work to the UI dispatcher, so the state combo is actually
            // filled on the UI thread, alongside the awaits below.
            new Thread(() =>
            {
                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(async () =>
                {
                    cbxEstado.ItemsSource = await sEstados.ListaAuxEstado(SharedVariables.apps.StrConn, "");
                    if (sEstados.ListAuxEstado != null)
                    {

                        // Selects the user's own state and types the user's city into the city
                        // combo. If no state matches, nothing is selected.
                        foreach (var c in sEstados.ListAuxEstado.Where(x => x.sigla.Equals(SharedVariables.apps.MeuEstado)))
                        {
                            cbxEstado.SelectedItem = c;
                            cbxCidades.Text = SharedVariables.apps.MinhaCidade;
                        }

                    }
                }));
            }).Start();

            // Carriers are loaded with type "T" and customers with "C". The plate-state list uses
            // its own SelectAuxEstado instance, separate from sEstados.
            cbxTrans.ItemsSource = await s_Transp.ListaClifor(StrConn, "T", "SEM_BUSCA", "");
            cbxCliente.ItemsSource = await s_clifor.ListaClifor(StrConn, "C", "SEM_BUSCA", "");
            cbxUF.ItemsSource = await s_EstadosPlaca.ListaAuxEstado(StrConn, "");

            System.Collections.ObjectModel.ObservableCollection<classListNFSCab> ListNFe = s_NfSeCab.ListaNFSeCab(StrConn, "", "");
            foreach (var NFeSearch in ListNFe)
            {
                // In production, an invoice issued in homologation with status T or D is reset in
                // memory to draft with no number. The UPDATE clears every ambienteemi = 2 row,
                // whatever its status, and runs again for each matching row.
                if (ambienteemi == 1 && NFeSearch.ambienteemi == 2)
                {
                    if (NFeSearch.status == "T" || NFeSearch.status == "D")
                    {
                        NFeSearch.status = "D";
                        NFeSearch.nnfs_e = 0;
                        NFeSearch.refnf = "";
                        NFeSearch.ambienteemi = 1;
                        await sql.ExcSql(StrConn, "update nfs_cabecalho set nnfs_e = null, refnf = NULL, status = 'D' WHERE ambienteemi = 2");

                    };
                };

            };
            // The grid is bound to the list held by s_NfSeCab, not to the local ListNFe variable.
            GridNFe.ItemsSource = s_NfSeCab.ListNFSeCab;

            // Subtracts five minutes but clamps at minute zero: 10:20 gives 10:15, while 10:03
            // gives 10:00. Only the emission date keeps this offset, because the exit date and
            // time are overwritten after LimpaCampos below.
            cbxDtEmisao.SelectedDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, (DateTime.Now.Minute - 5 >= 0 ? DateTime.Now.Minute - 5 : 0), DateTime.Now.Second);
            cbxDataSaida.SelectedDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, (DateTime.Now.Minute - 5 >= 0 ? DateTime.Now.Minute - 5 : 0), DateTime.Now.Second);
            cbxHora.Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);

            // Builds the month folder name from the month number and the title-cased pt-BR month
            // name, for example "3 - Março". The path below uppercases it.
            var Mes = DateTime.Now.Date.Month + " - " + System.Threading.Thread.CurrentThread.CurrentCulture.TextInfo.ToTitleCase(DateTime.Now.ToString("MMMM", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR")));

            PathMeusDocumentos = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            // Slashes in the CNPJ become hyphens so they don't add folder levels. Result:
            // Documents\ZALLENIX\<cnpj>\XML_SERVICO\<year>\<month>\.
            PathMeusDocumentos = PathMeusDocumentos + "\\ZALLENIX\\" + SharedVariables.apps.myCNPJ.Replace("/", "-") + "\\" + "XML_SERVICO\\" + DateTime.Now.Year.ToString() + "\\" + Mes.ToUpper() + "\\";

            // CreateDirectory also creates any missing parent folders in the path.
            if (!(Directory.Exists(PathMeusDocumentos)))
            {
                DirectoryInfo di = Directory.CreateDirectory(PathMeusDocumentos);
            }

            // The exit date and time are set after LimpaCampos, so the clearing does not wipe
            // them. BuscaMeuCadastro runs last and is not awaited.
            LimpaCampos();
            cbxDataSaida.SelectedDate = DateTime.Now;
            cbxHora.Value = cbxDataSaida.SelectedDate;
            BuscaMeuCadastro();
        }

        /// <summary>
        /// Loops over every configuration row, so if there are several, the last row's values win.
        /// </summary>
        private async void BuscaConfiguracao()
        {
            await sConfig.BuscaConfigSitema(SharedVariables.apps.StrConn);

            foreach (var c in sConfig.ListConfig)
            {
                string MsgCertificado = "";
                CasasDecimais = c.casas_decimal;
                ambienteemi = c.tpamb_nfse;

                // A negative number of validity days appends an expired-certificate notice to the
                // environment text.
                if (SharedVariables.apps.dias_validade_certificado < 0) MsgCertificado = "- Certificado Digital Expirado...";
                // Production gets a blue status bar and homologation an orange one. Any other
                // value leaves the text and color unchanged.
                if (ambienteemi == 1)
                {
                    txtAmb.Text = "Ambiente Produção" + MsgCertificado;
                    gdBarraStatus.Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 122, 204));
                }
                if (ambienteemi == 2)
                {
                    txtAmb.Text = "Ambiente Homologação" + MsgCertificado;
                    gdBarraStatus.Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(202, 81, 00));
                }

                nfs_canhoto = c.nfs_canhoto;
                InformCpl = c.infcpl;
            }
        }

        private async void BuscaMeuCadastro()
        {
            // Type "M" selects the user's own registry. The break at the end of the loop means
            // only the first row is used.
            await s_MeuCad.ListaClifor(SharedVariables.apps.StrConn, "M", "SEM_BUSCA", "");
            foreach (var item in s_MeuCad.ListClifor)
            {
                cuf = item.uf_ibge;
                modelo = 98;
                data_emissao = DateTime.Now;
                data_saida = DateTime.Now;

                // The CNPJ/CPF is stored as digits only, with dots, hyphens and slashes removed.
                emi_cnpj = item.cnpj_cpf.Replace(".", "").Replace("-", "").Replace("/", "");
                emi_xnome = item.razaosocial;
                emi_xfant = item.nomefantasia;
                emi_xlgr = item.logradouro;
                if (!item.numero.Equals("")) emi_nro = item.numero; else emi_nro = "";                
                emi_xbairro = item.bairro;
                emi_cmun = item.codcidade;
                emi_xmun = item.cidade;
                emi_uf = item.uf;
                emi_cep = item.cep;
                emi_cpais = 1058;
                emi_xpais = "BRASIL";
                emi_ie = item.inscricao_ci;
                emi_im = item.inscricao_municipal;
                emi_crt = item.crt;
                // A MEI CRT is sent as Simples_Nacional_EX. Every other CRT is kept as stored.
                if (emi_crt == (int)ClassEnum.CRT.Simples_Nacional_MEI) emi_crt = (int)ClassEnum.CRT.Simples_Nacional_EX;
               
                emi_cnae = item.ramoatividade;
                emi_xcpl = item.complemento;
                NatOp = item.nat_operacao;
                emi_xsite = item.www;

                await s_Fone.ListaFone(StrConn, item.id_clifor, -1);
                // Only the first phone is used: the area code followed by the number with dots and
                // hyphens removed.
                foreach (var f in s_Fone.ListFone)
                {
                    emi_fone = f.ddd + f.numerofone.Replace(".", "").Replace("-", "");
                    break;
                }

                await s_Email.ListaEmail(StrConn, item.id_clifor);
                // Only the first e-mail is examined. It becomes emi_xemail only if it is flagged
                // for NFe; otherwise emi_xemail stays empty. The return exits the method, which
                // ends the outer loop as well.
                foreach (var f in s_Email.ListEmail)
                {
                    if (f.email_nfe == true)
                    {
                        emi_xemail = f.email;
                        return;
                    };
                    break;
                }
                break;
            };
        }

        private async void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // Ignored while a record is already being edited.
            if (Habilit == false)
            {
                Habilit = true;
                InsertOuEdite = "I";                
                imgCadTipo.Tag = "C";
                // Reloads customers of type "C" to match the "C" set on imgCadTipo above.
                cbxCliente.ItemsSource = await s_clifor.ListaClifor(SharedVariables.apps.StrConn, "C", "SEM_BUSCA", "");
                LimpaCampos();
                Habilitado(true);

                TipTitulo.Text = "Novo Cadastro";
                TipDetalhe.Text = "Clique aqui para adicionar um novo cadastro.";

                TipTilCancelar.Text = "Cancelar Ação\r\n";
                TipDetalheCalcelar.Text = "Cancelar esta ação neste cadastro, as alterações feitas não serão salvas.";

                // These Tag values switch the toolbar images' states; Edit checks imgEditar.Tag
                // for "D" the same way.
                imgAdd.Tag = "D";
                imgCancelar.Tag = "CA";
                imgOk.Tag = "A";
                imgAddProd.Tag = "A";
                imgEmail.Tag = "D";
                imgSituacao.Tag = "D";
                // An id_nfse and dest_id of zero mark the record as new until Gravar stores it.
                id_nfse = 0;
                dest_id = 0;
                edtSituacao.Text = "Em Digitação";
                // Added after LimpaCampos, so the configured text becomes the new record's
                // observation.
                ListaObservacao.Add(InformCpl);
                myListInfoAdd.Items.Refresh();
                // New records are fixed to the second invoice type, and the user cannot change it.
                cbxTipoNf.SelectedIndex = 1;
                cbxTipoNf.IsEnabled = false;
            }
        }
        private async void btnEditar_Click(object sender, RoutedEventArgs e)
        {
            // A "D" tag blocks editing, for example while a record is already open.
            if (imgEditar.Tag.Equals("D")) return;

            if (Habilit == false)
            {

                if (GridNFe.SelectedIndex == -1)
                {
                    MessageBox.Show("Selecione um registro na tabela ao lado para poder Editar", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                classListNFSCab item = GridNFe.SelectedItem as classListNFSCab;

                imgCadTipo.Tag = item.tipo_cadastro;
                // The customer list is reloaded for the record's own registry type, so the stored
                // customer can be found in the combo.
                cbxCliente.ItemsSource = await s_clifor.ListaClifor(StrConn, item.tipo_cadastro, "SEM_BUSCA", "");

                InsertOuEdite = "E";
                Habilit = true;
                Habilitado(true);

                // Restaurar is awaited so the form is loaded before the button tags change.
                await Restaurar();

                TipTilCancelar.Text = "Cancelar Ação\r\n";
                TipDetalheCalcelar.Text = "Cancelar esta ação neste cadastro, as alterações feitas não serão salvas.";

                imgAdd.Tag = "D";
                imgCancelar.Tag = "CA";
                imgAddProd.Tag = "A";
                imgEditar.Tag = "D";
                imgBtnCorreios.Tag = "A";
            };
        }
        private async void btnOk_Click(object sender, RoutedEventArgs e) //SALVAR
        {
            if (Habilit == false)
            {
                return;
            }
           
            // Observations are collected into the record before the checks and the save run.
            SalvaObservacoes();
           
            if (!await Verificacoes()) return;
            if (InsertOuEdite.Equals("I"))
            {
                if (!Gravar()) return;
            }
            else if (InsertOuEdite.Equals("E"))
            {                
                if (await Editar() == false)
                {
                    return;
                }

                // After an edit, the recalculation question is skipped when the title has exactly
                // one installment with metodpag_nfe "90".
                if (s_Duplicata.ListCadTitulo != null && s_Duplicata.ListCadTitulo.Count > 0)
                {
                    if (s_Duplicata.ListCadTitulo.Count == 1)
                    {
                        foreach (var d in s_Duplicata.ListCadTitulo)
                        {
                            if (d.metodpag_nfe.Equals("90"))
                            {
                                FinalizaInsertEdit();
                                return;
                            };
                        }
                    }


                    // Only Yes triggers recalculation. With YesNo buttons the Cancel case never
                    // occurs, and No goes straight to FinalizaInsertEdit.
                    MessageBoxResult result = MessageBox.Show("Deseja recalcular os valores das duplicatas desse Título?", "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
                    switch (result)
                    {
                        case MessageBoxResult.Yes:
                            // ReCALCULAR_Titulo is async void and is not awaited, so
                            // FinalizaInsertEdit below runs once it reaches its first await.
                            ReCALCULAR_Titulo();
                            break;
                        case MessageBoxResult.Cancel:
                            break;
                    }
                }
            }
            FinalizaInsertEdit();
        }

        private async void ReCALCULAR_Titulo()
        {
            int dias = 0;
            int id_prazo = 0;
            int QtdParcela = 0;
            DateTime datapagar = DateTime.Today;

            // The first row of the title grid serves as the template for the customer, account,
            // payment method and term of every new installment.
            if (GridTitulo.ItemsSource != null) GridTitulo.SelectedIndex = 0;
            EvreVik.ViewModel.classCadastroTitulo item = GridTitulo.SelectedItem as EvreVik.ViewModel.classCadastroTitulo;
            if (item == null) return;

            await s_Prazo.ListaPrazo(SharedVariables.apps.StrConn);
            foreach (var p in s_Prazo.ListPrazo)
            {
                if (p != null)
                {
                    if (item.id_prazoPag == p.id)
                    {
                        // For the "A ESCOLHER" term, or id -2, the spacing is the number of days
                        // from the template's launch date to its due date. Example: launched on
                        // the 1st and due on the 31st gives 30 days. Other terms use their
                        // configured days between installments.
                        if (p.desc_prazo.Equals("A ESCOLHER") || p.id == -2)
                        {
                            DateTime DataEmisao = item.data_lancamento.Date;
                            TimeSpan valor = item.dvenc.Subtract(DataEmisao);
                            dias = valor.Days;
                        }
                        else dias = p.dias_entre_parc;
                        id_prazo = p.id;
                        QtdParcela = p.qtd_parcela;
                    }
                }
            }

            // With no term matching the template, QtdParcela stays 0: the old installments are
            // kept and nothing is recalculated.
            if (QtdParcela == 0)
            {
                MessageBox.Show("O prazo de pagamento do Título não foi encontrado. As duplicatas não foram recalculadas!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // All existing installments of this invoice for this customer are deleted before being
            // recreated. If a later step fails, the deleted rows are not restored.
            await sql.ExcSql(SharedVariables.apps.StrConn, "delete from nfe_duplicata where id_nfs = '" + id_nfse + "' and id_clifor = '" + item.id_clifor + "';");
            s_Duplicata.ListCadTitulo.Clear();

            decimal ValorFatura = Aux.ConverterParaDecimal(edtValLiq.Text);

            // QtdParcela is above zero here: a template with no matching term returned above.
            decimal vParcela = ValorFatura / QtdParcela;
            // Rounds the installment to two decimals through a format-and-parse step. Example:
            // 100.00 / 3 = 33.333… gives 33.33; the leftover cent is handled after the loop.
            vParcela = decimal.Parse(string.Format("{0:0.00}", vParcela));

            if (SharedVariables.apps.VersaoWeb)
            {
                string StringJson = "";
                for (int i = 1; i <= QtdParcela; i++)
                {
                    // Installment numbers are the invoice id, a hyphen and the sequence number,
                    // for example 57-1 and 57-2.
                    string ndup = id_nfse.ToString() + "-" + i.ToString();
                    // Due dates accumulate from today. With 30 days, the first installment falls
                    // due in 30 days and the second in 60.
                    datapagar = datapagar.Date.AddDays(dias);

                    try
                    {
                        // Sends one installment per request as a one-element JSON array. Dates use
                        // dots instead of slashes, and empty optional fields are sent as the text
                        // "null".
                        StringJson = "[{\"id\":\"0\",\"id_nf\":\"null\",\"nnfs_e\":\"" + item.num_nfe.ToString() +
                            "\",\"num_serie_nf\":\"" + item.num_serie_nf.ToString() +
                            "\",\"ndup\":\"" + ndup +
                            "\",\"id_clifor\":\"" + item.id_clifor.ToString() +
                            "\",\"id_conta_contabil\":\"" + item.id_conta_contabil.ToString() +
                            "\",\"data_lancamento\":\"" + DateTime.Now.ToShortDateString().Replace("/", ".") +
                            "\",\"dvenc\":\"" + datapagar.Date.ToShortDateString().Replace("/", ".") +
                            "\",\"vdup\":\"" + Aux.ReplaceVirgula(vParcela.ToString()) +
                            "\",\"obs\":\"" + Aux.EscapaJson(item.obs) +
                            "\",\"tipo_titulo\":\"REC\",\"cod_banco\":\"" + (string.IsNullOrEmpty(item.cod_banco) ? "null" : item.cod_banco) +
                            "\",\"id_carteira\":\"" + (item.id_carteira != 0 ? item.id_carteira.ToString() : "null") +
                            "\",\"metodpag\":\"" + (item.metodpag != 0 ? item.metodpag.ToString() : "null") +
                            "\",\"metodpag_nfe\":\"" + (string.IsNullOrEmpty(item.metodpag_nfe) ? "null" : item.metodpag_nfe) +
                            "\",\"id_abertura_cx\":\"null\",\"id_nfs\":\"" + id_nfse.ToString() +
                            "\",\"id_prazo\":\"" + id_prazo.ToString() +
                            "\",\"indpag\":\"" + s_Duplicata.indpag(item.metodpag_nfe).ToString() + "\"}]";
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.ToString());
                        return;
                    }

                    // A positive id means the service created the installment. Any other result
                    // stops the method, so the remaining installments and the rounding adjustment
                    // are skipped.
                    int id_dup = await wTitulos.InsertUpdateTitulo("iTitulo", StringJson);
                    if (id_dup > 0)
                    {
                        s_Duplicata.ListCadTitulo.Add(new EvreVik.ViewModel.classCadastroTitulo(id_dup, item.id_clifor, 0, item.num_nfe, item.num_serie_nf, ndup, DateTime.Now, datapagar, vParcela, "REC", item.id_conta_contabil, item.obs, false, item.metodpag, item.cod_banco, item.id_carteira, id_prazo, item.metodpag_nfe, s_Duplicata.indpag(item.metodpag_nfe), false, 0, 0, 0, decimal.Zero, item.xpag));
                    }
                    else return;
                }
            }
            else
            {
                try
                {
                    using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
                    {
                        Conex1.Open();
                        string[] aux = new string[7];
                        // One connection and one command are reused for every installment. Only
                        // the launch date and the invoice number and series are concatenated into
                        // the SQL text; everything else is a parameter.
                        aux[0] = "insert into nfe_duplicata (id_nfs, id_clifor, ndup, data_lancamento, dvenc, id_conta_contabil, vdup, num_nfe, num_serie_nf, obs, tipo_titulo, metodpag, cod_banco, id_carteira, id_prazo, metodpag_nfe, indpag ) values (@id_nfs, @id_clifor, @ndup, '";
                        aux[1] = System.DateTime.Now.ToShortDateString().Replace("/", ".");
                        aux[2] = "', @dvenc, @id_conta_contabil, @vdup,";
                        aux[3] = item.num_nfe.ToString();
                        aux[4] = ",";
                        aux[5] = item.num_serie_nf.ToString();
                        aux[6] = ", @obs, @tipo_titulo, @metodpag, @cod_banco, @id_carteira, @id_prazo, @metodpag_nfe, @indpag )";
                        string INSERT = string.Concat(aux);
                        using (NpgsqlCommand pgCom = new NpgsqlCommand(INSERT, Conex1))
                        {
                            for (int i = 1; i <= QtdParcela; i++)
                            {
                                // Parameters are cleared on each pass because the same command is
                                // executed once per installment.
                                pgCom.Parameters.Clear();

                                string ndup = id_nfse.ToString() + "-" + i.ToString();


                                datapagar = datapagar.Date.AddDays(dias);
                                
                                pgCom.Parameters.AddWithValue("id_nfs", id_nfse);
                                pgCom.Parameters.AddWithValue("id_clifor", item.id_clifor);
                                pgCom.Parameters.AddWithValue("ndup", ndup);
                                pgCom.Parameters.AddWithValue("id_conta_contabil", item.id_conta_contabil);                            
                                pgCom.Parameters.AddWithValue("vdup", vParcela);                            
                                pgCom.Parameters.AddWithValue("obs", item.obs);
                                pgCom.Parameters.AddWithValue("tipo_titulo", "REC");
                                pgCom.Parameters.AddWithValue("dvenc", datapagar);
                                // A zero payment method, an empty bank code or a zero wallet is
                                // stored as NULL.
                                if (item.metodpag == 0) pgCom.Parameters.AddWithValue("metodpag", DBNull.Value); else pgCom.Parameters.AddWithValue("metodpag", item.metodpag);
                                if (item.cod_banco.Equals("")) pgCom.Parameters.AddWithValue("cod_banco", DBNull.Value); else pgCom.Parameters.AddWithValue("cod_banco", item.cod_banco);
                                if (item.id_carteira == 0) pgCom.Parameters.AddWithValue("id_carteira", DBNull.Value); else pgCom.Parameters.AddWithValue("id_carteira", item.id_carteira);
                                pgCom.Parameters.AddWithValue("id_prazo", id_prazo);
                                pgCom.Parameters.AddWithValue("metodpag_nfe", item.metodpag_nfe);
                                pgCom.Parameters.AddWithValue("indpag", s_Duplicata.indpag(item.metodpag_nfe));                        
                                pgCom.ExecuteNonQuery();
                                
                                // The new row's id is taken as the highest id in the table right
                                // after the insert.
                                int id_dup = await s_Duplicata.SelectMaxId(SharedVariables.apps.StrConn);
                                s_Duplicata.ListCadTitulo.Add(new EvreVik.ViewModel.classCadastroTitulo(id_dup, item.id_clifor, 0, item.num_nfe, item.num_serie_nf, ndup, DateTime.Now, datapagar, vParcela, "REC",item.id_conta_contabil, item.obs, false, item.metodpag, item.cod_banco, item.id_carteira, id_prazo, item.metodpag_nfe, s_Duplicata.indpag(item.metodpag_nfe), false, id_nfse, 0, 0, item.desconto, ""));


                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors are e-mailed through EnviaErro and shown to the user, and the method
                    // stops before the rounding adjustment.
                    email.EnviaErro("NFE - ReCALCULAR_Titulo()", ex.ToString());
                    MessageBox.Show(ex.ToString());
                    return;
                }
            }

            // Rounding error is moved onto the first installment. Example: 100.00 in three
            // installments gives 3 × 33.33 = 99.99, so 0.01 is added and the first becomes 33.34.
            // Likewise, 200.00 gives 3 × 66.67 = 200.01, so 0.01 is subtracted and the first
            // becomes 66.66.
            decimal Soma = s_Duplicata.ListCadTitulo.Sum(x => x.vdup);

            if (ValorFatura != Soma)
            {
                int id = 0;
                decimal NovoValor = 0;

                if (ValorFatura > Soma)
                {
                    NovoValor = Math.Round(ValorFatura - Soma, 2);

                    foreach (var su in s_Duplicata.ListCadTitulo)
                    {
                        NovoValor = Decimal.Add(su.vdup, NovoValor);
                        su.vdup = NovoValor;
                        id = su.id;
                        break;
                    }
                }

                if (ValorFatura < Soma)
                {
                    NovoValor = Math.Round(Soma - ValorFatura, 2);
                    
                    foreach (var su in s_Duplicata.ListCadTitulo)
                    {
                        NovoValor = Decimal.Subtract(su.vdup, NovoValor);
                        su.vdup = NovoValor;
                        id = su.id;
                        break;
                    }
                }

                ClassUpdate up = new ClassUpdate();
                // Only that first installment is updated in the database. The other installments
                // already hold the rounded value.
                string SQL = "update nfe_duplicata set vdup ='" + Aux.ReplaceVirgula(NovoValor.ToString()) + "' where id ='" + id + "'";
                await up.ExcSql(SharedVariables.apps.StrConn, SQL);
            }
            // The installment list is changed in place, so the grid is refreshed to show the new
            // rows and the adjusted value.
            GridTitulo.Items.Refresh();

        }
    }

    //========================= FIM DA CLASSE ====================================
}
