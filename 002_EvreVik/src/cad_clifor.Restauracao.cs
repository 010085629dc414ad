/*
 * Fills the registration window from the row selected in GridClifor, and keeps the
 * person-or-company layout, the CPF/CNPJ and CEP masks and the CNPJ lookups in step with what the
 * user types. Restaurar copies the record into the controls and maps stored codes to combo
 * indices. It queues the dependent lists (phones, e-mails, representatives, participants, cities,
 * services) as async callbacks on the UI dispatcher, so they arrive after it returns. TipoJuridico
 * switches panels and labels between the two layouts and is called from Restaurar, the key and
 * focus handlers and the lookups. Leaving the CPF/CNPJ field reformats it, checks for an existing
 * record and may query a web API. btnBusca_Click runs a certificate-based search instead, resolves
 * the activity (CNAE) description and stores a newly found one in the cnae table.
 */
using FastReport;
using FastReport.Export.PdfSimple;
using System.Windows;
using System.Data;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Npgsql;
using System.Linq;
using Selects;
using System.Windows.Controls;
using System.Windows.Input;
using System.Globalization;
using System.Threading;
using System.Windows.Threading;
using EvreVik.ViewModel;
using static EvreVik.ViewModel.ClassJSonBuscaCNPJ;
using System.Threading.Tasks;
using Npgsql.PostgresTypes;
using EvreVik.Relatorios;


using NpgsqlTypes;



namespace EvreVik
{
    /// <summary>
    /// Lógica interna para cad_clifor.xaml
    /// </summary>
    ///
    public partial class cad_clifor : Window
    {
        /// <summary>
        /// Loads the selected GridClifor row into the form and returns true; while Habilit is set
        /// it changes nothing and returns false. Plain control values are set directly, but the
        /// grids, the city list, the payment-term selection and the service list are queued on the
        /// dispatcher and land after this method has returned.
        /// </summary>
        private bool Restaurar()
        {
            bool ret;
            if (Habilit)
            {
                ret = false;
            }
            else
            {

                // Kept false while the controls are being filled and set back to true just before
                // returning.
                Estado_SelectionChanged = false;
                if (sClifor.ListClifor != null)
                {
                    // With rows present but none selected, the first row is picked so a record is
                    // shown; an empty list leaves SelectedItem null and the whole field fill is
                    // skipped.
                    if (GridClifor.SelectedItem == null && sClifor.ListClifor.Count > 0)
                    {
                        GridClifor.SelectedIndex = 0;
                    }

                    var item = GridClifor.SelectedItem as ViewModel.classListClifor;
                    if (item != null)
                    {
                        id_clifor = item.id_clifor;


                        // For TipoDeCadastro "M" the id becomes -1, so the dependent lists below
                        // are queried with -1 instead of the row's own id.
                        if (TipoDeCadastro.Equals("M"))
                        {
                            id_clifor = -1;
                        }

                        // Each of these threads only queues an async lambda on the UI dispatcher
                        // and then ends; the database calls and ItemsSource assignments run on the
                        // UI thread. The lambdas read the id_clifor field when they run, not when
                        // they are queued, so a change to it in between changes what they load.
                        new System.Threading.Thread(() =>
                        {
                           Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(async () =>
                            {
                                GridFone.ItemsSource = await sFone.ListaFone(SharedVariables.apps.StrConn, id_clifor, -1);

                            }));
                        }).Start();

                        new System.Threading.Thread(() =>
                        {
                            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(async () =>
                            {
                                GridEmail.ItemsSource = await s_Email.ListaEmail(SharedVariables.apps.StrConn, id_clifor);

                            }));
                        }).Start();

                        new System.Threading.Thread(() =>
                        {
                            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(async () =>
                            {
                                // Representatives are queried with the id as a string and
                                // participants with the number; both grids are filled one after
                                // the other in the same callback.
                                GridClienteComissao.ItemsSource = await s_ClienteRep.ListaClienteRepresentante(SharedVariables.apps.StrConn, id_clifor.ToString());
                                GridClienteAutorizado.ItemsSource = await sParticipante.BuscaParticipante(SharedVariables.apps.StrConn, id_clifor);
                            }));
                        }).Start();


                        edtCNPJ.Text = item.cnpj_cpf;
                        edtInsEstad.Text = item.inscricao_ci;
                        edtInsMunicipal.Text = item.inscricao_municipal;
                        edtCRC_Contador.Text = item.crc_contador;
                        edtRG.Text = item.identidade;
                        edtRazao.Text = item.razaosocial;
                        edtFantasia.Text = item.nomefantasia;
                        edtEndereco.Text = item.logradouro;
                        edtNumero.Text = item.numero;
                        edtComp.Text = item.complemento;
                        edtBairro.Text = item.bairro;
                        edtCep.Text = item.cep;
                        edtRNTRC.Text = item.transp_rntc;
                        edtDiaVcto.Value = item.repre_dia_vcto;
                        edtDiaFecha.Value = item.repre_dia_fechamento;
                        // Reset first, so a cont_contab that matches no account leaves the combo
                        // empty rather than showing the previous record's account.
                        cbxContaContabil.SelectedIndex = -1;

                        if (s_ContaContabil.ListContaContabil.Count() > 0)
                        {
                            foreach (var item2 in s_ContaContabil.ListContaContabil)
                            {
                                if (item2.id == item.cont_contab)
                                {
                                    cbxContaContabil.SelectedItem = item2;
                                    break;
                                }
                            }
                        }

                        if (s_Estados.ListAuxEstado != null)
                        {
                            // The scan stops at the first null entry. Sigla is overwritten for
                            // every visited state, so after the loop it holds the matching state's
                            // sigla, or the last one visited when item.uf matches none.
                            foreach (var item2 in s_Estados.ListAuxEstado)
                            {
                                if (item2 == null)
                                {
                                    break;
                                }
                                Sigla = item2.sigla;
                                if (item2.sigla.Equals(item.uf))
                                {
                                    cbxEstado.SelectedItem = item2;
                                    break;
                                }
                            }
                        }

                        new System.Threading.Thread(() =>
                        {
                           Thread.CurrentThread.IsBackground = true;
                            // The cities are loaded for the record's own state, item.uf, on the UI dispatcher, and
                            // the record's city (codcidade) is selected among them, only while the window still
                            // shows that record (a new form cleared id_clifor to 0 meanwhile).
                            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(async () =>
                            {
                                if (id_clifor != item.id_clifor) return;
                                cbxCidades.ItemsSource = await cidades.BuscaCidades(SharedVariables.apps.StrConn, item.uf);
                                // FirstOrDefault yields null when no city has the record's
                                // codcidade as cod_ibge, which leaves the combo with no selection.
                                cbxCidades.SelectedItem = cidades.ListCidades.FirstOrDefault(c => c.cod_ibge == item.codcidade);
                            }));
                        }).Start();

                       

                 

                        edtWWW.Text = item.www;
                        // A CFOP of 0 shows an empty code box instead of "0"; the description
                        // lookup below compares list ids against this text.
                        if (item.cfop.ToString().Equals("0"))
                        {
                            edtCFOPCod.Text = "";
                        }
                        else
                        {
                            edtCFOPCod.Text = item.cfop.ToString();
                        }

                        edtMae.Text = item.filiacao_mae;
                        edtPai.Text = item.filiacao_pai;

                        edtNatOperacao.Text = item.nat_operacao;
                        edtLimit.Text = item.limitedecredito.ToString();
                        edtPlaca.Text = item.placa_transp;


                        // Longer descriptions are cut to 59 characters with "..." appended, e.g.
                        // an 80-character text shows as 62 characters; the activity itself is kept
                        // in id_cnae.
                        if (item.desc_ramoatividade.Length > 59)
                        {
                            edtDescCNAE.Text = item.desc_ramoatividade.Substring(0, 59) + "...";
                        }
                        else
                        {
                            edtDescCNAE.Text = item.desc_ramoatividade;
                        }
                      
                        id_cnae = item.ramoatividade;



                        string Tipo;
                        bool achou;
                        // For a positive CFOP each list entry's id is compared as text with
                        // edtCFOPCod.Text. The short box cuts a matching description at 58
                        // characters plus "...", while txtcfop receives the full text. The scan
                        // stops at a null entry.
                        if (item.cfop > 0)
                        {
                            Tipo = "F";
                            if (Sigla.Equals(SharedVariables.apps.MeuEstado))
                            {
                                Tipo = "D";
                            }
                            achou = false;
                            if (s_cfop.ListCFOP != null)
                            {
                                foreach (var item2 in s_cfop.ListCFOP)
                                {
                                    if (item2 == null)
                                    {
                                        break;
                                    }
                                    achou = true;

                                    if (item2.id.ToString() == edtCFOPCod.Text)
                                    {
                                        if (item2.descricao.Length > 58)
                                        {
                                            edtCFOPDesc.Text = item2.descricao.Substring(0, 58) + "...";
                                        }
                                        else
                                        {
                                            edtCFOPDesc.Text = item2.descricao;
                                        }
                                        txtcfop.Text = item2.descricao;

                                        break;
                                    }
                                }
                            }

                            if (achou == false)
                            {
                                edtCFOPDesc.Text = "";
                                txtcfop.Text = "";
                            }
                        }
                        else if (item.cfop == 0)
                        {
                            edtCFOPDesc.Text = "";
                            txtcfop.Text = "";
                        }

                        // The payment term is not read from the record: the first ListPrazo entry
                        // whose id is not 0 is chosen. id_Prazo is set at once, while the combo
                        // selection is queued with Send priority. A list that is empty or holds
                        // only zero ids leaves id 0 and no selection.
                        cbxFormaPg.SelectedIndex = -1;
                        id_Prazo = 0;


                        foreach (var item2 in s_Prazo.ListPrazo.Where(p => p.id != 0))
                        {
                            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Send, new Action(() =>
                            {
                                cbxFormaPg.SelectedItem = item2;
                            }));

                            id_Prazo = item2.id;
                            break;
                        }



                        cbxTrans.SelectedIndex = -1;
                        id_Trans_Padrao = 0;

                        // The carrier is matched by id against item.transportadorpadrao (the id the
                        // save writes), and the first match wins. No match leaves no selection and
                        // id 0.
                        foreach (var item2 in sTransp.ListClifor.Where(p => p.id_clifor == item.transportadorpadrao))
                        {
                            cbxTrans.SelectedItem = item2;
                            id_Trans_Padrao = item2.id_clifor;
                            break;
                        }

                        // Codes 0 to 5 select the same index and 9 selects index 6. Any other code
                        // selects index 6 when TipoVersao is "L" and nothing otherwise, e.g. code
                        // 7 under "L" shows as if it were 9.
                        switch (item.ind_pres)
                        {
                            case 0:
                                cbxIndPresenca.SelectedIndex = 0;
                                break;
                            case 1:
                                cbxIndPresenca.SelectedIndex = 1;
                                break;
                            case 2:
                                cbxIndPresenca.SelectedIndex = 2;
                                break;
                            case 3:
                                cbxIndPresenca.SelectedIndex = 3;
                                break;
                            case 4:
                                cbxIndPresenca.SelectedIndex = 4;
                                break;
                            case 5:
                                cbxIndPresenca.SelectedIndex = 5;
                                break;
                            case 9:
                                cbxIndPresenca.SelectedIndex = 6;
                                break;

                            default:
                                if (SharedVariables.apps.TipoVersao.Equals("L"))
                                {
                                    cbxIndPresenca.SelectedIndex = 6;
                                }
                                else
                                    cbxIndPresenca.SelectedIndex = -1;
                                break;
                        }

                        // Same scheme for freight: codes 0 to 4 keep their index and 9 maps to 5.
                        // Unknown codes go to 5 under TipoVersao "L" and to no selection
                        // otherwise.
                        switch (item.default_pagtofrete)
                        {
                            case 0:
                                cbxTipFrete.SelectedIndex = 0;
                                break;
                            case 1:
                                cbxTipFrete.SelectedIndex = 1;
                                break;
                            case 2:
                                cbxTipFrete.SelectedIndex = 2;
                                break;
                            case 3:
                                cbxTipFrete.SelectedIndex = 3;
                                break;
                            case 4:
                                cbxTipFrete.SelectedIndex = 4;
                                break;
                            case 9:
                                cbxTipFrete.SelectedIndex = 5;
                                break;
                            default:
                                if (SharedVariables.apps.TipoVersao.Equals("L"))
                                {
                                    cbxTipFrete.SelectedIndex = 5;
                                }
                                else
                                    cbxTipFrete.SelectedIndex = -1;
                                break;
                        }

                        // CRT codes 1 to 4 shift down by one to indices 0 to 3; anything else, 0
                        // included, clears the combo, with no TipoVersao fallback.
                        switch (item.crt)
                        {
                            case 1:
                                cbxCRT.SelectedIndex = 0;
                                break;
                            case 2:
                                cbxCRT.SelectedIndex = 1;
                                break;
                            case 3:
                                cbxCRT.SelectedIndex = 2;
                                break;
                            case 4:
                                cbxCRT.SelectedIndex = 3;
                                break;
                            default:
                                cbxCRT.SelectedIndex = -1;
                                break;
                        }

                        // Codes 1, 2 and 9 map to indices 0, 1 and 2; other codes fall back to 2
                        // under TipoVersao "L" and to no selection otherwise.
                        switch (item.ind_ie_dest)
                        {
                            case 1:
                                cbxIndICMS.SelectedIndex = 0;
                                break;
                            case 2:
                                cbxIndICMS.SelectedIndex = 1;
                                break;
                            case 9:
                                cbxIndICMS.SelectedIndex = 2;
                                break;
                            default:
                                if (SharedVariables.apps.TipoVersao.Equals("L"))
                                {
                                    cbxIndICMS.SelectedIndex = 2;
                                }
                                else
                                    cbxIndICMS.SelectedIndex = -1;
                                break;
                        }

                        // 0 and 1 map directly; any other value selects 1 under TipoVersao "L" and
                        // nothing otherwise.
                        switch (item.indfinal)
                        {
                            case 0:
                                cbxIndFinal.SelectedIndex = 0;
                                break;
                            case 1:
                                cbxIndFinal.SelectedIndex = 1;
                                break;
                            default:
                                if (SharedVariables.apps.TipoVersao.Equals("L"))
                                {
                                    cbxIndFinal.SelectedIndex = 1;
                                }
                                else
                                    cbxIndFinal.SelectedIndex = -1;
                                break;
                        }

                        // The letters C, D, S and V map to indices 0 to 3 in that order. An
                        // unknown letter, or a null string, which a C# string switch sends to
                        // default, clears the combo.
                        switch (item.estadocivil)
                        {
                            case "C":
                                cbxEstCivil.SelectedIndex = 0;
                                break;
                            case "D":
                                cbxEstCivil.SelectedIndex = 1;
                                break;
                            case "S":
                                cbxEstCivil.SelectedIndex = 2;
                                break;
                            case "V":
                                cbxEstCivil.SelectedIndex = 3;
                                break;
                            default:
                                cbxEstCivil.SelectedIndex = -1;
                                break;
                        }


                        cbxDesconto.Text = item.tabela_desconto.ToString();
                        cbxUF.Text = item.placauf_transp;


                        // CarregaFormaPg is started on a thread-pool thread and not awaited; the
                        // task is only held in a local, so Restaurar continues before it finishes.
                        var tarefa = Task.Run(() => CarregaFormaPg());
                        // The layout follows the stored tipojuridico, so the panels match the
                        // loaded record before the birth date is set.
                        TipoJuridico(item.tipojuridico);



                        string Data = item.data_nascto;
                        try
                        {
                            // An empty value and "01/01/0001" both mean no birth date and leave
                            // the picker cleared. Equals is evaluated first, so a null data_nascto
                            // throws and is handled by the catch below.
                            if (Data.Equals("01/01/0001") || string.IsNullOrEmpty(Data))
                            {
                                cbxDataAniver.SelectedDate = DateTime.Now.Date;
                                cbxDataAniver.SelectedDate = null;
                            }
                            else
                            {
                                // Only text in the exact day/month/year form with slashes is
                                // accepted, e.g. "05/03/1990" becomes 5 March 1990, while
                                // "1990-03-05" throws.
                                cbxDataAniver.SelectedDate = DateTime.ParseExact(item.data_nascto, "dd/MM/yyyy", CultureInfo.InvariantCulture);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A date that can't be read clears the picker and is reported through
                            // email.EnviaErro with the raw text and the exception.
                            cbxDataAniver.SelectedDate = null;
                            email.EnviaErro("clifor Restaurar()", "Erro na data de Nascimento " + Data + " - " + ex.ToString());
                        }



                        // Set only when a record was loaded; the phone and e-mail tags further
                        // down are set on every call that gets past Habilit.
                        imgEditar.Tag = "A";
                    }

                    // Each config entry overwrites both formats, so the last entry wins. With
                    // casas_decimal 2 the service value gets "C2" (currency, two decimals) and the
                    // discount gets "N2", standard .NET format strings.
                    foreach (var aux in sConfig.ListConfig)
                    {
                        edtVlrServico.FormatString = "C" + aux.casas_decimal.ToString();
                        edtVlrDesconto.FormatString = "N" + aux.casas_decimal.ToString();
                    }




                    // Runs whether or not a record was loaded, with id_clifor as it stands when
                    // the callback runs. The selected service's id is remembered before the grid
                    // is reloaded, so the same service can be found again, selected, scrolled into
                    // view and focused.
                    new Thread(() =>
                        {
                            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(async () =>
                            {
                                int id_nfServico = 0;
                                var NfServ = GridServico.SelectedItem as EvreVik.NFSe.classServicosCliente;
                                if (NfServ != null) id_nfServico = NfServ.id;

                                GridServico.ItemsSource = await s_ServCLiente.ListaServicosCliente(SharedVariables.apps.StrConn, id_clifor);

                                foreach (EvreVik.NFSe.classServicosCliente i in GridServico.ItemsSource)
                                {
                                    if (i.id == id_nfServico)
                                    {
                                        GridServico.SelectedItem = i;
                                        GridServico.ScrollIntoView(i);
                                        GridServico.Focus();
                                        break;
                                    }
                                }

                                // An empty list clears the service editor fields; with services
                                // present, the first row is selected at the end.
                                if (s_ServCLiente.ListServicosCliente.Count == 0)
                                {
                                    edtCodServico.Text = "";
                                    edtDescSevico.Text = "";
                                    edtAlicota.Text = "0";
                                    edtVlrServico.Value = 0;
                                    edtVlrDesconto.Value = 0;
                                    cbxUniUso.SelectedIndex = -1;
                                }
                                else
                                    GridServico.SelectedIndex = 0;


                                GridServico.Items.Refresh();

                            }));
                        }).Start();
                }
                else
                {
                    // Without a loaded list the buttons are switched off and no field is touched.
                    AtivarDesativarBotoes(false);
                }
                // These four tags are reset on every call that gets past Habilit, whether or not a
                // list or record was present.
                imgEditarFone.Tag="D";
                imgCancelarFone.Tag = "D";
                imgEditarEmail.Tag = "D";
                imgCancelarEmail.Tag = "D";

                Estado_SelectionChanged = true;
                GridLoader.Visibility = Visibility.Collapsed;
                ret = true;
            }
            return ret;
        }

        /// <summary>
        /// Chooses between the person layout and the company layout. Tipo "F", or TipoDeCadastro
        /// "E" whatever Tipo is, gives the person layout: RG instead of state registration, with
        /// birthday, parents and civil status shown and the municipal registration and company grid
        /// hidden. GridCRC_Contador changes only in the company branch, so switching to the person
        /// layout keeps its previous visibility.
        /// </summary>
        private void TipoJuridico(string Tipo)
        {
            if (Tipo.Equals("F") || TipoDeCadastro.Equals("E"))
            {
                PanelInsEstad.Visibility = Visibility.Collapsed;
                PanelRG.Visibility = Visibility.Visible;

                // Inside this branch "MC" can only hold when Tipo was "F", since TipoDeCadastro
                // "E" is not "MC".
                if (TipoDeCadastro.Equals("MC"))
                    txtRazaoNome.Text = "Nome do Contador:";
                else
                    txtRazaoNome.Text = "Nome:";

                txtFantazia.Text = "Apelido:";
                GridAniversario.Visibility = Visibility.Visible;
                Filiacao.Visibility = Visibility.Visible;
                GridEstdoCivil.Visibility = Visibility.Visible;

                GridInscMunip.Visibility = Visibility.Collapsed;
                GridGeralJuridico.Visibility = Visibility.Collapsed;
            }
            else
            {
                txtRazaoNome.Text = "Razão Social:";
                txtFantazia.Text = "Nome Fantasia:";
                PanelInsEstad.Visibility = Visibility.Visible;
                PanelRG.Visibility = Visibility.Collapsed;
                GridAniversario.Visibility = Visibility.Collapsed;
                Filiacao.Visibility = Visibility.Collapsed;
                GridEstdoCivil.Visibility = Visibility.Collapsed;

                // For "MC" the CRC field takes the place of the municipal registration; for every
                // other type it is the reverse.
                if (TipoDeCadastro.Equals("MC"))
                {
                    GridCRC_Contador.Visibility = Visibility.Visible;
                    GridInscMunip.Visibility = Visibility.Collapsed;
                }
                else
                {
                    GridInscMunip.Visibility = Visibility.Visible;
                    GridCRC_Contador.Visibility = Visibility.Collapsed;
                }
                GridGeralJuridico.Visibility = Visibility.Visible;
            }
        }


        /// <summary>
        /// Selects the carrier whose id_clifor equals item. Every change is queued on the window's
        /// dispatcher and applies after the method returns. The scan has no break, so duplicate ids
        /// queue one selection each and the last one stays. The scan stops at a null entry, and an
        /// id of 0 or less queues clearing the combo.
        /// </summary>
        private void BuscaTrsp(int item)
        {
            if (item > 0)
            {
                foreach (var item2 in sTransp.ListClifor)
                {
                    if (item2 == null)
                    {
                        break;
                    }
                    if (item2.id_clifor == item)
                    {
                        Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                            {
                                cbxTrans.SelectedItem = item2;
                            }));
                    }
                }
            }
            else
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                            {
                                    cbxTrans.SelectedIndex = -1;
                            }));
            }
        }

        /// <summary>
        /// Fills the form from a certificate-based company search. Without a configured certificate
        /// path and password, the certificate dialog is offered first and the search goes on only
        /// if it returns true. A CPF/CNPJ that fails Aux.ValidaCPF_CNPJ stops the handler with a
        /// message.
        /// </summary>
        private async void btnBusca_Click(object sender, RoutedEventArgs e)
        {
            Aux.GerarCpf();

            if (string.IsNullOrEmpty(SharedVariables.apps.CaminhoCertificado) || string.IsNullOrEmpty(SharedVariables.apps.SenhaCertificado))
            {
                MessageBox.Show("Para usar essa função você precisa de um Certificado Digital instalado e configurado na sua maquina. " +
                    "Instale o certificado e configure ele no Falcon ERP.", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);

                CertificadoDigital view = new CertificadoDigital { Owner = this.Owner };

                if (view.ShowDialog() != true) return;
            }

            if (! Aux.ValidaCPF_CNPJ(edtCNPJ.Text.Trim()))
            {
                MessageBox.Show("O CNPJ/CPF Informado não é válido!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            try
            {
                BuscaCNPJ buscaCNPJ = new BuscaCNPJ { Owner = this.Owner };

                // The typed number is placed in shared state for the search and reset to empty at
                // the end of the try block.
                SharedVariables.apps.CNPJ = edtCNPJ.Text;

                string DescCNAE = "";

                // A fresh empty list is placed in app.EmpresaCliente before the dialog opens, so
                // only results from this search are read afterwards.
                app.EmpresaCliente = new List<global::ViewModel.Empresa>();
                app.EmpresaCliente.Clear();

                if (buscaCNPJ.ShowDialog() == true)
                {
                   if (app.EmpresaCliente.Count > 0)
                    {
                        foreach (var item in app.EmpresaCliente)
                        {
                            // A result whose cStat is not "111" shows its code and message and
                            // ends the handler; fields already filled from earlier results stay as
                            // they are.
                            if(!item.cStat.Equals("111"))
                            {
                                MessageBox.Show("Não foi possível localizar as informações... \r\n\r\n" + item.cStat +" - "+ item.xMotivo,
                                    "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                                return;
                            }
                            edtRazao.Text = item.RazaoSocial;
                            edtFantasia.Text = item.NomeFantasia;
                            edtEndereco.Text = item.Endereco;
                            edtNumero.Text = item.Numero;
                            edtComp.Text = item.Complemento;
                            edtBairro.Text = item.Bairro;
                            edtCep.Text = item.CEP;
                            edtInsEstad.Text = item.IE;

                            foreach (var itemEstados in s_Estados.ListAuxEstado)
                            {
                                if (itemEstados == null)
                                {
                                    break;
                                }

                                if (itemEstados.sigla.Equals(item.UF))
                                {
                                    cbxEstado.SelectedItem = itemEstados;
                                    break;
                                }
                            }

                            // Cities are reloaded for the returned state. Every city whose
                            // cod_ibge equals the numeric Cidade value is selected in turn, so the
                            // last match stays. A non-numeric Cidade throws into the outer catch.
                            cbxCidades.ItemsSource = await cidades.BuscaCidades(SharedVariables.apps.StrConn, item.UF);

                            foreach (var item2 in cidades.ListCidades)
                            {
                                if (item2.cod_ibge == Convert.ToInt32(item.Cidade))
                                {
                                    cbxCidades.SelectedItem = item2;
                                }
                            }

                            try
                            {
                                // Dots and hyphens are removed before parsing, e.g. "12.34-5"
                                // becomes 12345; text that still doesn't parse sets id_cnae to 0.
                                id_cnae = Convert.ToInt32(item.Cnae.Replace(".", "").Replace("-", ""));
                            }
                            catch (Exception ex1)
                            {
                                id_cnae = 0;
                            }
                        }
                    }

                    bool AchouCnae = false;

                    // The activity table is searched by id_cnae even when the dialog returned no
                    // entries, in which case the current id_cnae is used. Each returned row
                    // overwrites id_cnae and the shown description, so the last row wins, and any
                    // non-empty description counts as found.
                    await s_RamoAtividade.ListaRamoAtividade(SharedVariables.apps.StrConn, "", id_cnae);

                    if (s_RamoAtividade.ListRamoAtividade != null && s_RamoAtividade.ListRamoAtividade.Count > 0)
                    {
                        foreach (var item2 in s_RamoAtividade.ListRamoAtividade)
                        {
                            id_cnae = item2.id;
                            DescCNAE = item2.descricao;


                            if (DescCNAE.Length > 59)
                            {
                                edtDescCNAE.Text = DescCNAE.Substring(0, 59) + "...";
                            }
                            else
                            {
                                edtDescCNAE.Text = DescCNAE;
                            }

                            if (!DescCNAE.Equals(""))
                            {
                                AchouCnae = true;
                            }
                        }
                    }


                    // When no description was found, a CNAE search page on the IBGE site, keyed by
                    // id_cnae, is opened in an embedded browser dialog. After it returns true, the
                    // description is read back from SharedVariables.apps.DescCNAE, which is
                    // cleared here first.
                    if (!AchouCnae)
                    {
                        SharedVariables.apps.DescCNAE = "";
                        string _Caminho = @"https://concla.ibge.gov.br/busca-online-cnae.html?option=com_cnae&view=atividades&Itemid=6160&tipo=cnae&chave=" + id_cnae.ToString() + "&versao_classe=7.0.0&versao_subclasse=9.1.0";

                        SSL_WebBrowser nav = new SSL_WebBrowser { Owner = this.Owner };
                        nav.txtAjuda.Visibility = Visibility.Collapsed;
                        nav.GridDescCNAE.Visibility = Visibility.Visible;
                        nav.Browser.Source = new Uri(_Caminho);

                        if (nav.ShowDialog() == true)
                        {
                            DescCNAE = SharedVariables.apps.DescCNAE;
                            if (DescCNAE.Length > 59)
                            {
                                edtDescCNAE.Text = DescCNAE.Substring(0, 59) + "...";
                            }
                            else
                            {
                                edtDescCNAE.Text = DescCNAE;
                            }

                            // The description is stored as a new active row in the cnae table
                            // under id_cnae, using a parameterized insert; if the insert fails,
                            // the exception text is shown and the form keeps the description.
                            using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
                            {
                                Conex1.Open();
                                string INSERT = "insert into cnae (id, descricao, ativo) values ( @id, @descricao, @ativo) ";

                                using (NpgsqlCommand pgCom = new NpgsqlCommand(INSERT, Conex1))
                                {
                                    pgCom.Parameters.AddWithValue("id", id_cnae);
                                    pgCom.Parameters.AddWithValue("descricao", DescCNAE);
                                    pgCom.Parameters.AddWithValue("ativo", true);
                                    try
                                    {
                                        pgCom.ExecuteNonQuery();
                                    }
                                    catch (Exception ex)
                                    {
                                        MessageBox.Show(ex.ToString());
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Cancelling the browser dialog leaves the record without an activity:
                            // id_cnae becomes 0.
                            id_cnae = 0;
                        }

                    }
                }


                SharedVariables.apps.CNPJ = "";

            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Applies the CNPJ mask while typing: at 2, 6, 10 and 15 characters a ".", ".", "/" and
        /// "-" is appended and the caret moved to the end, e.g. "12" becomes "12." and
        /// "12.345.678/0001" becomes "12.345.678/0001-". Backspace returns before masking so
        /// separators can be deleted. Return and Tab move focus to the next element but still fall
        /// through to the mask.
        /// </summary>
        private void edtCNPJ_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Back)
            {
                return;
            }
            if (e.Key == Key.Return) {

                UIElement element = sender as UIElement;
                if (element != null)
                    element.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));

            }

            if (e.Key == Key.Tab) {

                UIElement element = sender as UIElement;
                if (element != null)
                    element.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));

            }


            if (edtCNPJ.Text.Length == 2)
            {
                edtCNPJ.Text = edtCNPJ.Text + ".";
                edtCNPJ.Select(edtCNPJ.Text.Length, 0);
            }
            else if (edtCNPJ.Text.Length == 6)
            {
                edtCNPJ.Text = edtCNPJ.Text + ".";
                edtCNPJ.Select(edtCNPJ.Text.Length, 0);
            }
            else if (edtCNPJ.Text.Length == 10)
            {
                edtCNPJ.Text = edtCNPJ.Text + "/";
                edtCNPJ.Select(edtCNPJ.Text.Length, 0);
            }
            else if (edtCNPJ.Text.Length == 15)
            {
                edtCNPJ.Text = edtCNPJ.Text + "-";
                edtCNPJ.Select(edtCNPJ.Text.Length, 0);
            }

            // Only a full 18-character CNPJ gives the company layout; on each key-up, any other
            // length switches to the person layout and selects index 1 in cbxIndFinal.
            if (edtCNPJ.Text.Length == 18)
            {
                TipoJuridico("J");

            }
            else
            {
                cbxIndFinal.SelectedIndex = 1;
                TipoJuridico("F");
            }
        }

        /// <summary>
        /// Only top-row and keypad digits pass; every other key, Backspace, Tab and arrows
        /// included, is marked handled.
        /// </summary>
        private void edtCNPJ_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)
            {
                e.Handled = false;
            }
            else if (e.Key >= Key.D0 && e.Key <= Key.D9)
            {
                e.Handled = false;
            }
            else
                e.Handled = true;
        }

        /// <summary>
        /// CEP mask while typing: "." after 2 characters and "-" after 6, e.g. "12" becomes "12."
        /// and "12.345" becomes "12.345-", ending as "12.345-678". Backspace and Return skip the
        /// mask.
        /// </summary>
        private void edtCep_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Back)
            {
                return;
            }

            if (e.Key == Key.Return)
            {
                return;
            }
            if (edtCep.Text.Length == 2)
            {
                edtCep.Text = edtCep.Text + ".";
                edtCep.Select(edtCep.Text.Length, 0);
            }
            else if (edtCep.Text.Length == 6)
            {
                edtCep.Text = edtCep.Text + "-";
                edtCep.Select(edtCep.Text.Length, 0);
            }
        }

        private void edtCep_LostFocus(object sender, RoutedEventArgs e)
        {
            // Reformats only while Habilit is set; the text is stripped with Aux.SemFormatacao and
            // rebuilt by Aux.FormataCep.
            if (!Habilit) return;

            edtCep.Text = Aux.FormataCep(Aux.SemFormatacao(edtCep.Text));
        }

        /// <summary>
        /// On leaving the field while Habilit is set, the number returned by Aux.SemFormatacao is
        /// reformatted. Exactly 11 digits take the CPF mask and the person layout; any other
        /// non-empty text takes the CNPJ mask and the company layout.
        /// </summary>
        private async void edtCNPJ_LostFocus(object sender, RoutedEventArgs e)
        {
            if (Habilit)
            {
                try
                {
                    if (Aux.SemFormatacao(edtCNPJ.Text).Length == 11)
                    {
                        // E.g. 12345678901 becomes "123.456.789-01".
                        edtCNPJ.Text = Convert.ToUInt64(Aux.SemFormatacao(edtCNPJ.Text)).ToString(@"000\.000\.000\-00");
                        TipoJuridico("F");
                    }
                    else
                    {
                        if (!edtCNPJ.Text.Trim().Equals(""))
                        {
                            // Shorter numbers are zero-padded by the mask, e.g. 12345 becomes
                            // "00.000.000/0123-45". Text that is not a number, or that exceeds
                            // ulong, makes Convert throw into the catch below, which shows a
                            // message and skips the checks.
                            edtCNPJ.Text = Convert.ToUInt64(Aux.SemFormatacao(edtCNPJ.Text)).ToString(@"00\.000\.000\/0000\-00");
                            TipoJuridico("J");
                        }
                    }
                }
                catch (Exception)
                {
                    MessageBox.Show("O CPF e/ou CNPJ informado não é válido!", "SSL Info",MessageBoxButton.OK,MessageBoxImage.Information);
                    return;
                }

                // An empty field also reaches this check. The web lookup runs only when
                // VerificaCadastroJaExistente returns false, and BuscaPorCNPJ, being async void,
                // is started without being awaited.
                bool fr = await VerificaCadastroJaExistente();

                if (fr == false)
                {
                    BuscaPorCNPJ();
                }

            }
        }

        /// <summary>
        /// Queries the web API with the formatted text and fills name, address, state, city and
        /// activity. It does nothing unless InsertOuEdite is "I", returns without changes on a null
        /// result or a status that is null or "ERROR", and swallows any exception.
        /// </summary>
        private async void BuscaPorCNPJ ()
        {
            if (!InsertOuEdite.Equals("I")) return;

            try
            {
                classWebServiceRestFull.ClassWebApiBuscaCNPJ Api = new classWebServiceRestFull.ClassWebApiBuscaCNPJ();
                JSonDados result = await Api.ApiBuscaCNPJ(edtCNPJ.Text.Trim());

                if (result != null)
                {
                    if(result.rows.status == null || result.rows.status.Equals("ERROR"))
                    {
                        return;
                    }

                    edtRazao.Text = result.rows.nome;
                    edtFantasia.Text = result.rows.fantasia;
                    edtEndereco.Text = result.rows.logradouro;
                    edtNumero.Text = result.rows.numero;
                    edtComp.Text = result.rows.complemento;
                    edtBairro.Text = result.rows.bairro;
                    edtCep.Text = result.rows.cep;

                    foreach (var itemEstados in s_Estados.ListAuxEstado)
                    {
                        if (itemEstados == null)
                        {
                            break;
                        }

                        if (itemEstados.sigla.Equals(result.rows.uf))
                        {
                            cbxEstado.SelectedItem = itemEstados;
                            break;
                        }
                    }

  
                    // Cities are matched by exact, case-sensitive name equality with municipio;
                    // each match is selected in turn, so the last one stays, and a name spelled
                    // differently leaves none selected.
                    cbxCidades.ItemsSource = await cidades.BuscaCidades(SharedVariables.apps.StrConn, result.rows.uf);

                    foreach(var c in cidades.ListCidades.Where(x=> x.nom_municipio.Equals(result.rows.municipio)))
                    {
                        cbxCidades.SelectedItem = c;
                    }

                    try
                    {
                        // Each principal activity overwrites id_cnae, so the last code in the list
                        // is kept, with dots and hyphens removed before Aux.StringToInt.
                        foreach (var itemCnae in result.rows.atividade_principal)
                        {
                            id_cnae = Aux.StringToInt(itemCnae.code.Replace(".", "").Replace("-", ""));
                        }

                    }
                    catch (Exception ex1)
                    {
                        id_cnae = 0;
                    }
                }

            }
            catch (Exception ex1)
            {
            }
        }
    }

}
