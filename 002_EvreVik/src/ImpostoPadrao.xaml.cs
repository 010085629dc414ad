/*
 * Shows and edits the stored default NF-e tax settings, the row with id '1' in nfe_imposto_padrao,
 * in a WPF window. The constructor runs Inicializa, which loads that row and the code lists for
 * the combo boxes. It then calls Restaura, which copies the loaded values into the controls and
 * resolves the CFOP and IPI-classification codes to descriptions with further queries. The window
 * starts read-only. Editar calls Habilitado to switch on edit mode, and the picker buttons and the
 * ICMS rule handler check the shared Habilit flag. OK runs Salvar, which writes every control back
 * in one UPDATE and then asks whether the default should be applied automatically to new products.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using EvreVik.ViewModel;
using ViewModel;
using Npgsql;
using System.Threading.Tasks;
using EvreVik.Email;
using System.Windows.Input;
using System.Threading;
using System.Diagnostics.CodeAnalysis;
using EvreVik.Selects;
using EvreVik.Enumeradores;

namespace EvreVik
{
    /// <summary>
    /// Interação lógica para ImpostoPadrao.xaml
    /// </summary>
    public partial class ImpostoPadrao : Window
    {

        /// <summary>
        /// Each Select object below keeps the list that its last Lista* or Busca* call produced.
        /// Inicializa fills them, and Restaura and the combo boxes read those lists, so the same
        /// instances serve for both loading and matching.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        Selects.SelectOrigemProd s_origem = new Selects.SelectOrigemProd();
   
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        SelectNCM s_NCM = new SelectNCM();
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        Selects.SelectCST_IPI s_CST_IPI = new Selects.SelectCST_IPI();
        /// <summary>
        /// Restaura calls ListaEnqIPI and then reads its ListEnqIPI.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        Selects.SelectEnqIPI s_EnqIPI = new Selects.SelectEnqIPI();
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        Selects.SelectCST_ICMS s_ICMS = new Selects.SelectCST_ICMS();
        /// <summary>
        /// PIS and COFINS use the same lookup type but separate instances, so each combo box gets
        /// its own list and its own selected item.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        Selects.SelectCST_PIS_COFINS s_PIS = new Selects.SelectCST_PIS_COFINS();
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        Selects.SelectCST_PIS_COFINS s_COFINS = new Selects.SelectCST_PIS_COFINS();
        /// <summary>
        /// Restaura works on the lists that ListaCFOP returns, one query per direction.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        Selects.SelectCFOP s_cfop = new Selects.SelectCFOP();
        /// <summary>
        /// Supplies the per-field enable rules for a chosen CST ICMS, which
        /// CbxCST_ICMS_SelectionChanged reads.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        SelectRegraTribICMS_Resum s_RegraICMS_R = new SelectRegraTribICMS_Resum();

        
        /// <summary>
        /// Converts text fields into the decimal and int parameter values in Salvar.
        /// </summary>
        classAuxiliarTelas Aux = new classAuxiliarTelas();
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        SelectConfigGerais sConfig = new SelectConfigGerais();
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        SelectAuxDiversos s_AuxDiversos = new SelectAuxDiversos();
        /// <summary>
        /// Used in Salvar's catch block, where the error text goes to EnviaErro before it is shown
        /// to the user.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        EnviaEmailSSL email = new EnviaEmailSSL();

        /// <summary>
        /// Its ListImpPadrao holds the stored default row or rows that Restaura copies into the
        /// controls.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        SelectImpostoPadrao ImpPadrao = new SelectImpostoPadrao();
        /// <summary>
        /// Runs the separate statements that set the utilizar flag after a save.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        ClassUpdate Update = new ClassUpdate();
        /// <summary>
        /// Edit mode flag, false while the window is read-only. Habilitado is the only code that
        /// changes it. The CFOP and IPI-classification buttons return at once while it is false,
        /// and the ICMS rule handler then disables most ruled fields instead of following the
        /// rules.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        bool Habilit = false;

        App app = Application.Current as App;
        /// <summary>
        /// Inicializa is async void and is not awaited, so the constructor returns once the first
        /// await in Inicializa yields, while loading continues. Progress keeps the bar visible in
        /// the meantime.
        /// </summary>
        public ImpostoPadrao()
        {
            InitializeComponent();
            Inicializa();
        }
        /// <summary>
        /// Copies each row of ImpPadrao.ListImpPadrao into the controls, so with several rows the
        /// last one's values end up on screen. Combo selections are found by comparing codes with
        /// the lists Inicializa loaded, using whatever those lists hold at this moment. The CFOP
        /// and IPI-classification descriptions need their own queries, which finish later on the
        /// dispatcher.
        /// </summary>
        private void Restaura()
        {
            foreach (ClassImpostoPadrao x in ImpPadrao.ListImpPadrao)
            {
                //Preenche CFOP
                new Thread(() =>
                {
                    Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(async () =>
                    {
                        // The entry description is cleared before the query, so a stored code with
                        // no matching item leaves it empty instead of showing an earlier text.
                        edtCFOPDescImpNFe.Text = "";
                        //Preecnhe CFOP
                        // The returned list is used, not s_cfop.ListCFOP, which the exit lookup
                        // below replaces while this one is still awaited (web version).
                        var ListEntrada = await s_cfop.ListaCFOP(SharedVariables.apps.StrConn, x.cfop_entrada.ToString(),"", "E", false);

                        // A null item ends the search. Otherwise the first item whose code equals
                        // the stored code wins. A stored code of 0 or less never matches, so the
                        // description stays empty.
                        foreach (classCFOP c in ListEntrada)
                        {
                            if (c == null)
                            {
                                break;
                            }
                            else
                            {
                                if (c.codigo == x.cfop_entrada && x.cfop_entrada>0)
                                {
                                    edtCFOPCodImpNFe.Text = x.cfop_entrada.ToString();
                                    // Descriptions longer than 85 characters are cut for this
                                    // field. For example, a 100-character text shows its first 85
                                    // characters plus "...", 88 characters in all, while
                                    // txtCFOP_Entrada receives the full text.
                                    if (c.descricao.Length > 85)
                                        edtCFOPDescImpNFe.Text = c.descricao.Substring(0, 85) + "...";
                                    else
                                        edtCFOPDescImpNFe.Text = c.descricao;

                                    txtCFOP_Entrada.Text = c.descricao;
                                    break;
                                }
                            }
                        }
                    }));
                }).Start();


                //Preenche CFOP
                new Thread(() =>
                {
                    Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(async () =>
                    {
                        //Preecnhe CFOP
                        var ListSaida = await s_cfop.ListaCFOP(SharedVariables.apps.StrConn, x.cfop_saida.ToString(), "", "S", false);

                        // Same search for the exit CFOP, with a 57-character limit. The
                        // description is cleared after every item that does not match, and the
                        // break on a match skips that clearing. The field therefore shows the
                        // match, or ends empty when every item fails to match.
                        foreach (classCFOP c in ListSaida)
                        {
                            if (c == null)
                            {
                                break;
                            }
                            else
                            {
                                // The check x.cfop_saida > 0 keeps a stored 0 from matching any
                                // item.
                                if (c.codigo == x.cfop_saida && x.cfop_saida > 0)
                                {
                                    edtCFOPCodSaida.Text = x.cfop_saida.ToString();
                                    if (c.descricao.Length > 57)
                                        edtCFOPDesc.Text = c.descricao.Substring(0, 57) + "...";
                                    else
                                        edtCFOPDesc.Text = c.descricao;

                                    txtCFOP_Saida.Text = c.descricao;
                                    break;
                                }
                            }

                            edtCFOPDesc.Text = "";
                        }
                    }));
                }).Start();

                //Preecche Enquadramento IPI
                new Thread(() =>
                {
                    Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(async () =>
                    {

                        // ListaEnqIPI fills s_EnqIPI.ListEnqIPI, which the loop reads next, so the
                        // await has to finish first.
                        await s_EnqIPI.ListaEnqIPI(SharedVariables.apps.StrConn, x.enq_ipi, "");

                        // A null item or a non-matching item clears both code and description,
                        // while a match fills them. The fields end up showing the match, or empty
                        // if nothing matched.
                        foreach (classEnqIPI c in s_EnqIPI.ListEnqIPI)
                        {


                            if (c != null)
                            {
                                if (x.enq_ipi == c.codigo)
                                {
                                    edtCodEnqIpi.Text = c.codigo;
                                    // Same kind of cut as for CFOP, at 50 characters. For example,
                                    // a 60-character description shows 50 characters plus "...".
                                    if (c.descricao.Length > 50)
                                    {
                                        edtDescEnqIPI.Text = c.descricao.Substring(0, 50) + "...";
                                    }
                                    else
                                    {
                                        edtDescEnqIPI.Text = c.descricao;
                                    }
                                    // The lookup always adds code 999 after the match, which would clear it.
                                    break;
                                }
                                else
                                {
                                    edtCodEnqIpi.Text = "";
                                    edtDescEnqIPI.Text = "";
                                }
                            }
                            else
                            {
                                edtCodEnqIpi.Text = "";
                                edtDescEnqIPI.Text = "";
                            }
                        }

                    }));
                }).Start();

                // Consulta CST_ICMS
                foreach (classCST_ICMS c in s_ICMS.ListCST_ICMS)
                {
                    // Setting SelectedItem fires CbxCST_ICMS_SelectionChanged, which loads the
                    // field rules for this CST. Because Habilit is still false at that point, the
                    // handler disables most ruled fields. A stored CST with no item leaves the
                    // selection as it was.
                    if (c.cst.Equals(x.cst_icms))
                    {
                        cbxCST_ICMS.SelectedItem = c;
                        break;
                    }
                }


                // Consulta CST_PIS
                foreach (classCST_PIS_COFINS p in s_PIS.ListCST_PIS_COFINS)
                {
                    // PIS and COFINS are matched by codigo. A code with no item leaves that
                    // combo's selection unchanged.
                    if (p.codigo.Equals(x.cst_pis))
                    {
                        cbxCST_PIS.SelectedItem = p;
                        break;
                    }
                }


                // Consulta CST_COFINS
                foreach (classCST_PIS_COFINS c in s_COFINS.ListCST_PIS_COFINS)
                {
                    if (c.codigo.Equals(x.cst_cofins))
                    {
                        cbxCST_Cofins.SelectedItem = c;
                        break;
                    }
                }


                // Consulta Origem
                foreach (classOrigemProd c in s_origem.ListOrigemProd)
                {
                    // A stored origin of -1 clears the selection, which happens once for every
                    // item in the list. Any other value selects the item with that id_codigo. A
                    // value without a matching item, or an empty list, leaves the selection as it
                    // was.
                    if (x.prod_origem != -1)
                    {

                        if (c.id_codigo == x.prod_origem)
                        {
                            cbxOrigem.SelectedItem = c;
                            break;
                        }
                    }
                    else
                    {
                        cbxOrigem.SelectedIndex = -1;
                    }
                }

                // Consulta CST_IPI
                foreach (classCST_IPI c in s_CST_IPI.ListCST_IPI)
                {
                    // btnEqIPI_Click later takes the CST passed to the classification picker from
                    // this combo's text, so the restored selection carries over to it.
                    if (c.codigo.Equals(x.cst_ipi))
                    {
                        cbxCST_IPI.SelectedItem = c;
                        break;
                    }
                }

                // Bota valores no Geral


                edtAliqICMsNormal.Text = x.aliq_icms.ToString();
                // Values are written with their default ToString. Salvar reads the rate fields
                // back through Aux.ConverterParaDecimal.
                edtAliqICMsRedu.Text = x.aliq_icms_redu.ToString();
                edtAliqReduBC.Text = x.predbc.ToString();
                edtMVA.Text = x.pmvast.ToString();
                edtAliqICMSST.Text = x.picmsst.ToString();
                edtAliqICMsReduST.Text = x.predbcst.ToString();
                edtAliqCofins.Text = x.aliq_cofins.ToString();
                edtAliqPIS.Text = x.aliq_pis.ToString();
                edtpFCPST.Text = x.icms_pfcpst.ToString();
                // The stored modbc and modbcst values are used directly as item indexes, and
                // Salvar writes SelectedIndex back the same way. The order of the items in these
                // two combos therefore defines what each stored number means.
                cbxModBC.SelectedIndex = x.modbc;
                cbxModBCST.SelectedIndex = x.modbcst;
               
            }



        }

        /// <summary>
        /// The stored default is loaded first, because Restaura reads ImpPadrao.ListImpPadrao. The
        /// web branch posts each combo list load to the dispatcher and continues without waiting.
        /// The other branch awaits the five loads one after another and then binds the lists the
        /// Select objects keep. Both branches clear the selections and hide the progress bar, then
        /// Restaura runs.
        /// </summary>
        private async void Inicializa()
        {
            Progress(true);
            await ImpPadrao.BuscaImpPadrao(SharedVariables.apps.StrConn);

            // The system configuration is fetched on a separate thread and stored in
            // s_AuxDiversos.ConfigSitema. Nothing in this window waits for it.
            new Thread(async () =>
            {
               s_AuxDiversos.ConfigSitema = await sConfig.BuscaConfigSitema(SharedVariables.apps.StrConn);
            }).Start(); 

            // For CRT Regime_Normal or Simples_Nacional_EX the label reads "CST ICMS", and for any
            // other CRT it reads "CSOSN ICMS". ListaCST_ICMS is passed the same CRT further down.
            if (SharedVariables.apps.CRT == (int)ClassEnum.CRT.Regime_Normal || SharedVariables.apps.CRT == (int)ClassEnum.CRT.Simples_Nacional_EX)
                txtIcms.Text = "CST ICMS";
            else
                txtIcms.Text = "CSOSN ICMS";
            if (SharedVariables.apps.VersaoWeb)
            {
                new Thread(() =>
                {
                    Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(async () =>
                    {
                            // In the web branch the list returned by each call becomes the
                            // ItemsSource directly, and each load finishes on its own schedule.
                            cbxOrigem.ItemsSource = await s_origem.ListaOrigemProd(SharedVariables.apps.StrConn);
                    }));
                }).Start();

                new Thread(() =>
                {
                    Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(async () =>
                    {
                        cbxCST_IPI.ItemsSource = await s_CST_IPI.ListaCST_IPI(SharedVariables.apps.StrConn, 99);
                    }));
                }).Start();

                new Thread(() =>
                {
                    Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(async () =>
                    {
                        cbxCST_ICMS.ItemsSource = await s_ICMS.ListaCST_ICMS(SharedVariables.apps.StrConn, SharedVariables.apps.CRT,"");
                    }));
                }).Start();

                new Thread(() =>
                {
                    Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(async () =>
                    {
                        cbxCST_PIS.ItemsSource = await s_PIS.ListaCST_PIS_COFINS(SharedVariables.apps.StrConn);
                    }));
                }).Start();


                new Thread(() =>
                {
                    Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(async () =>
                    {
                        cbxCST_Cofins.ItemsSource = await s_COFINS.ListaCST_PIS_COFINS(SharedVariables.apps.StrConn);
                    }));
                }).Start();

                // These lines run as soon as the loads have been posted, not when they complete.
                cbxOrigem.SelectedIndex = -1;
                cbxCST_IPI.SelectedIndex = -1;
                cbxCST_ICMS.SelectedIndex = -1;
                cbxCST_PIS.SelectedIndex = -1;
                cbxCST_Cofins.SelectedIndex = -1;
                Progress(false);
            }
            else
            {

                // Each Lista* call fills the list property of its own Select object, which is
                // bound below. Awaiting them in turn makes the five queries run one after another.
                await s_origem.ListaOrigemProd(SharedVariables.apps.StrConn);
                
                await s_CST_IPI.ListaCST_IPI(SharedVariables.apps.StrConn, 99);

                await s_ICMS.ListaCST_ICMS(SharedVariables.apps.StrConn, SharedVariables.apps.CRT,"");
               


                await s_PIS.ListaCST_PIS_COFINS(SharedVariables.apps.StrConn);
                
                await s_COFINS.ListaCST_PIS_COFINS(SharedVariables.apps.StrConn);

                cbxOrigem.ItemsSource = s_origem.ListOrigemProd;
                cbxCST_IPI.ItemsSource = s_CST_IPI.ListCST_IPI;
                cbxCST_ICMS.ItemsSource = s_ICMS.ListCST_ICMS;
                cbxCST_PIS.ItemsSource = s_PIS.ListCST_PIS_COFINS;
                cbxCST_Cofins.ItemsSource = s_COFINS.ListCST_PIS_COFINS;

                // Clearing the selections before Restaura means a stored code with no matching
                // item leaves its combo empty.
                cbxOrigem.SelectedIndex = -1;
                cbxCST_IPI.SelectedIndex = -1;
                cbxCST_ICMS.SelectedIndex = -1;
                cbxCST_PIS.SelectedIndex = -1;
                cbxCST_Cofins.SelectedIndex = -1;
                Progress(false);
            }
            // Restaura matches against the combo lists as they stand at this point.
            Restaura();
        }
        /// <summary>
        /// Shows or hides the loading bar. The change is posted to the dispatcher from a background
        /// thread, so it takes effect when the UI thread next works through its queue, not at the
        /// moment of the call. Hidden keeps the bar's layout space.
        /// </summary>
        private void Progress(bool Visivel)
        {
            new Thread(() =>
            {
                // Marked as a background thread, so it cannot keep the process alive at exit.
                Thread.CurrentThread.IsBackground = true;
                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                {
                    if (Visivel)
                        CarregaProgresBar.Visibility = Visibility.Visible;
                    else
                        CarregaProgresBar.Visibility = Visibility.Hidden;

                }));
            }).Start();

        }
        /// <summary>
        /// Opens the CFOP picker for exit codes. Direction "S" and the current code are placed in
        /// SharedVariables.apps before BuscaCFOP opens. The chosen code and description are read
        /// back from SharedVariables.apps only when ShowDialog returns true; any other result
        /// leaves the fields unchanged.
        /// </summary>
        private void btnCFOP_Click(object sender, RoutedEventArgs e)
        {
            if (!Habilit)
                return;

            SharedVariables.apps.CFOP_ent_saida = "S";
            SharedVariables.apps.BuscCFOP = edtCFOPCodSaida.Text.Trim();
            // The dialog's owner is this window's owner, not this window.
            BuscaCFOP bsc = new BuscaCFOP("") { Owner = this.Owner };
            if (bsc.ShowDialog() == true)
            {
                edtCFOPCodSaida.Text = SharedVariables.apps.CFOPCod;
                // Same 57-character cut as in Restaura, so a picked description looks like a
                // restored one. txtCFOP_Saida keeps the full text.
                if (SharedVariables.apps.CFOPDesc.Length > 57)
                    edtCFOPDesc.Text = SharedVariables.apps.CFOPDesc.Substring(0, 57) + "...";
                else
                    edtCFOPDesc.Text = SharedVariables.apps.CFOPDesc;

                txtCFOP_Saida.Text = SharedVariables.apps.CFOPDesc;
            }
        }
        /// <summary>
        /// Entry counterpart of btnCFOP_Click. It uses direction "E", the entry code fields and the
        /// 85-character cut that Restaura uses for the entry description.
        /// </summary>
        private void btnCFOPImpNFe_Click(object sender, RoutedEventArgs e)
        {
            if (!Habilit)
                return;

            SharedVariables.apps.CFOP_ent_saida = "E";
            SharedVariables.apps.BuscCFOP = edtCFOPCodImpNFe.Text.Trim();
            BuscaCFOP bsc = new BuscaCFOP("") { Owner = this.Owner };
            if (bsc.ShowDialog() == true)
            {
                edtCFOPCodImpNFe.Text = SharedVariables.apps.CFOPCod;
                if (SharedVariables.apps.CFOPDesc.Length > 85)
                    edtCFOPDescImpNFe.Text = SharedVariables.apps.CFOPDesc.Substring(0, 85) + "...";
                else
                    edtCFOPDescImpNFe.Text = SharedVariables.apps.CFOPDesc;
                txtCFOP_Entrada.Text = SharedVariables.apps.CFOPDesc;
            }
        }
       


        /// <summary>
        /// Applies the per-field rules of the chosen CST ICMS. The selected item is put into a
        /// one-item list, and the foreach casts it to classCST_ICMS. ListaRegraTrib fills
        /// s_RegraICMS_R.ListRegraTrib for that cst. Each rule row names an input in campo and
        /// carries a regra flag, which RegraHabilit interprets. The handler also runs when Restaura
        /// selects an item, with Habilit false at that time.
        /// </summary>
        private async void CbxCST_ICMS_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbxCST_ICMS.SelectedItem != null)
            {
                List<object> icms = new List<object>();
                icms.Add(cbxCST_ICMS.SelectedItem);
                
                foreach(classCST_ICMS i in icms)
                {
                    try
                    {
                        // Any exception from the rule lookup or the loop is caught and dropped
                        // below. Controls then keep whatever state the loop had reached.
                        await s_RegraICMS_R.ListaRegraTrib(SharedVariables.apps.StrConn, i.cst);
                        foreach (classRegraICMsResumida c in s_RegraICMS_R.ListRegraTrib)
                        {
                            string campo = c.campo;

                            // Field names with no case, and the cases that contain only break,
                            // leave their controls untouched. Outside edit mode most cases disable
                            // their control whatever the rule says, but orig changes only in edit
                            // mode.
                            switch (campo)
                            {

                                case "orig":
                                    if (Habilit)
                                    {
                                        // TrocaCor and IsEnabled receive the same flag, so colour
                                        // and enabled state stay in step.
                                        Util.TrocaCor(cbxOrigem, RegraHabilit(c.regra));
                                        cbxOrigem.IsEnabled = RegraHabilit(c.regra);
                                    }
                                    break;
                                case "modBC":
                                    if (Habilit)
                                    {
                                        Util.TrocaCor(cbxModBC, RegraHabilit(c.regra));
                                        cbxModBC.IsEnabled = RegraHabilit(c.regra);
                                    }
                                    else
                                    {
                                        Util.TrocaCor(cbxModBC, false);
                                        cbxModBC.IsEnabled = false;
                                    }
                                    break;
                                case "pRedBC":
                                    if (Habilit)
                                    {
                                        Util.TrocaCor(edtAliqReduBC, RegraHabilit(c.regra));
                                        edtAliqReduBC.IsEnabled = RegraHabilit(c.regra);
                                    }
                                    else
                                    {
                                        Util.TrocaCor(edtAliqReduBC, false);
                                        edtAliqReduBC.IsEnabled = false;
                                    }
                                    // A reduction field the rule disables is reset to "0", so a
                                    // non-applicable value is saved as zero rather than as the old
                                    // text. Only the rule counts: outside edit mode, e.g. while
                                    // restoring, the loaded value is kept.
                                    if (!RegraHabilit(c.regra))
                                        edtAliqReduBC.Text = "0";
                                    break;
                                case "pICMS":
                                    if (Habilit)
                                    {
                                        Util.TrocaCor(edtAliqICMsNormal, RegraHabilit(c.regra));
                                        edtAliqICMsNormal.IsEnabled = RegraHabilit(c.regra);
                                    }
                                    else
                                    {
                                        Util.TrocaCor(edtAliqICMsNormal, false);
                                        edtAliqICMsNormal.IsEnabled = false;
                                    }
                                    // Same reset as for pRedBC, applied to the normal ICMS rate:
                                    // only the rule decides it.
                                    if (!RegraHabilit(c.regra))
                                        edtAliqICMsNormal.Text = "0";
                                    break;
                                case "pBCop":
                                    break;
                                case "UFST":
                                    break;
                                case "modBCST":
                                    if (Habilit)
                                    {
                                        Util.TrocaCor(cbxModBCST, RegraHabilit(c.regra));
                                        cbxModBCST.IsEnabled = RegraHabilit(c.regra);
                                    }
                                    else
                                    {
                                        Util.TrocaCor(cbxModBCST, false);
                                        cbxModBCST.IsEnabled = false;
                                    }
                                    break;
                                case "pMVAST":
                                    if (Habilit)
                                    {
                                        Util.TrocaCor(edtMVA, RegraHabilit(c.regra));
                                        edtMVA.IsEnabled = RegraHabilit(c.regra);
                                    }
                                    else
                                    {
                                        Util.TrocaCor(edtMVA, false);
                                        edtMVA.IsEnabled = false;
                                    }
                                    break;
                                case "pRedBCST":
                                    // Same logic as the other fields with the condition written
                                    // the other way round. Outside edit mode the field is
                                    // disabled, and in edit mode it follows the rule.
                                    if (!Habilit)
                                    {
                                        Util.TrocaCor(edtAliqICMsReduST, false);
                                        edtAliqICMsReduST.IsEnabled = false;
                                    }
                                    else
                                    {
                                        Util.TrocaCor(edtAliqICMsReduST, RegraHabilit(c.regra));
                                        edtAliqICMsReduST.IsEnabled = RegraHabilit(c.regra);
                                    }
                                    break;
                                case "pICMSST":
                                    if (Habilit)
                                    {
                                        Util.TrocaCor(edtAliqICMSST, RegraHabilit(c.regra));
                                        edtAliqICMSST.IsEnabled = RegraHabilit(c.regra);
                                    }
                                    else
                                    {
                                        Util.TrocaCor(edtAliqICMSST, false);
                                        edtAliqICMSST.IsEnabled = false;
                                    }
                                    break;
                                case "pDif":
                                    break;
                                case "pST":
                                    if (!Habilit)
                                    {
                                        Util.TrocaCor(edtpST, false);
                                        edtpST.IsEnabled = false;
                                    }
                                    else
                                    {
                                        Util.TrocaCor(edtpST, RegraHabilit(c.regra));
                                        edtpST.IsEnabled = RegraHabilit(c.regra);
                                    }
                                    break;
                                case "pCredSN":
                                    break;
                                case "motDesICMS":
                                    break;
                                case "vICMSSTDest":
                                    break;
                            }                             
                        }

                    }

                    catch (Exception)
                    {

                    }
                }
            }



        }

        /// <summary>
        /// Turns a rule flag into an enabled state, where only "N" disables. "S", any other text
        /// and null all give true, because a switch on a null string falls through to default.
        /// </summary>
        private bool RegraHabilit(string Tipo)
        {
            switch (Tipo)
            {
                case "N":
                    return false;
                case "S":
                    return true;
                default:
                    return true;                    
            }                
        }

        /// <summary>
        /// Opens the IPI classification picker for the selected CST IPI, which requires edit mode
        /// and a selected CST. The CST handed to BuscaEnqIPI is the first two characters of the
        /// combo's displayed text, so the text must have at least two characters; for example, a
        /// text starting with "50" passes "50". The chosen code and description come back through
        /// SharedVariables.apps.
        /// </summary>
        private void btnEqIPI_Click(object sender, RoutedEventArgs e)
        {
            if (!Habilit)
            {
                return;
            }

            if (cbxCST_IPI.SelectedIndex == -1)
            {
                MessageBox.Show("O Antes de selecionar o enquadramento do IPI você deve selecionar o CST do IPI.", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                cbxCST_IPI.Focus();
                return;
            }
            else
            {
                string CstIpi = cbxCST_IPI.Text.Substring(0, 2);

                BuscaEnqIPI bsc = new BuscaEnqIPI(CstIpi) { Owner = this.Owner };
                if (bsc.ShowDialog() == true)
                {
                    edtCodEnqIpi.Text = SharedVariables.apps.CodEnqIpi;
                    // Same 50-character cut as in Restaura. txtEqIPI keeps the full text.
                    if (SharedVariables.apps.DescEnqIPI.Length > 50)
                    {
                        edtDescEnqIPI.Text = SharedVariables.apps.DescEnqIPI.Substring(0, 50) + "...";
                    }
                    else
                    {
                        edtDescEnqIPI.Text = SharedVariables.apps.DescEnqIPI;
                    }
                    txtEqIPI.Text = SharedVariables.apps.DescEnqIPI;
                }
            }
        }
   

        /// <summary>
        /// The image tags carry the button states. "D" on Editar means edit mode is already on, so
        /// a second click does nothing.
        /// </summary>
        private void btnEditar_Click(object sender, RoutedEventArgs e)
        {
            if (imgEditar.Tag.Equals("D"))
                return;
            
            Habilitado(true);
        }

        /// <summary>
        /// Acts only in edit mode, when Habilitado has set the OK tag to something other than "D".
        /// Salvar leaves edit mode itself after writing. The call below runs only when Salvar
        /// returns true.
        /// </summary>
        private async void btnOk_Click(object sender, RoutedEventArgs e)
        {

            if (imgOk.Tag.Equals("D"))
                return;
            if (!await Salvar()) return;

            Habilitado(false);
        }

        /// <summary>
        /// Writes all controls into the row with id '1' in one parameterised UPDATE. The connection
        /// is opened and the statement executed synchronously, so the UI thread waits for the
        /// database. Empty selections and empty code fields become NULL. Rates go through
        /// Aux.ConverterParaDecimal and CFOP codes through Aux.StringToInt. On an exception the
        /// error goes to EnviaErro and is shown to the user, and false is returned.
        /// </summary>
        private async  Task<bool> Salvar()
        {
            try
            {
                classCST_ICMS icms = cbxCST_ICMS.SelectedItem as classCST_ICMS;
                classOrigemProd orig = cbxOrigem.SelectedItem as classOrigemProd;
                classCST_IPI cst_ipi = cbxCST_IPI.SelectedItem as classCST_IPI;
                classCST_PIS_COFINS cst_pis = cbxCST_PIS.SelectedItem as classCST_PIS_COFINS;
                classCST_PIS_COFINS cst_cofins = cbxCST_Cofins.SelectedItem as classCST_PIS_COFINS;

                // The using blocks dispose the command and the connection even when an exception
                // jumps to the catch.
                using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
                {
                    Conex1.Open();

                    // Only the existing row with id '1' is updated and nothing is inserted. If
                    // that row does not exist, the statement stores nothing and raises no error.
                    string INSERT = "update nfe_imposto_padrao set prod_origem = @prod_origem, extipi = @extipi, " +
                        "cst_ipi = @cst_ipi, enq_ipi = @enq_ipi, cst_icms = @cst_icms, aliq_ipi = @aliq_ipi, aliq_icms = @aliq_icms, aliq_icms_redu = @aliq_icms_redu, " +
                        "cst_pis = @cst_pis, cst_cofins = @cst_cofins, cfop_entrada = @cfop_entrada, cfop_saida=@cfop_saida, modbc = @modbc, " +
                        "predbc = @predbc, modbcst = @modbcst, pmvast = @pmvast, picmsst = @picmsst, predbcst = @predbcst, " +
                        "icms_pfcpst = @icms_pfcpst, aliq_pis = @aliq_pis, aliq_cofins = @aliq_cofins where id='1'";

                    using (NpgsqlCommand pgCom = new NpgsqlCommand(INSERT, Conex1))
                    {

                        // Npgsql binds these values by parameter name, so the order of the
                        // AddWithValue calls does not matter.
                        pgCom.Parameters.AddWithValue("aliq_icms", Aux.ConverterParaDecimal(edtAliqICMsNormal.Text));
                        pgCom.Parameters.AddWithValue("aliq_ipi", Aux.ConverterParaDecimal(edtAliqIPI.Text));
                        pgCom.Parameters.AddWithValue("aliq_pis", Aux.ConverterParaDecimal(edtAliqPIS.Text));
                        pgCom.Parameters.AddWithValue("aliq_cofins", Aux.ConverterParaDecimal(edtAliqCofins.Text));

                        // The origin combo is cleared when the stored origin is -1 (see Restaura),
                        // but an empty selection is saved as NULL, not as -1.
                        if (orig == null)
                            pgCom.Parameters.AddWithValue("prod_origem", DBNull.Value);
                        else
                            pgCom.Parameters.AddWithValue("prod_origem", orig.id_codigo);

                        pgCom.Parameters.AddWithValue("extipi", edtEXTIPI.Text);

                        if (cst_ipi == null)
                            pgCom.Parameters.AddWithValue("cst_ipi", DBNull.Value);
                        else
                            pgCom.Parameters.AddWithValue("cst_ipi", cst_ipi.codigo);

                        // An empty classification code is written as NULL. Any other text is
                        // stored as it is.
                        if (edtCodEnqIpi.Text.Equals(""))
                            pgCom.Parameters.AddWithValue("enq_ipi", DBNull.Value);
                        else
                            pgCom.Parameters.AddWithValue("enq_ipi", edtCodEnqIpi.Text);


                        if (icms == null)
                            pgCom.Parameters.AddWithValue("cst_icms", DBNull.Value);
                        else
                            pgCom.Parameters.AddWithValue("cst_icms", icms.cst);

                        pgCom.Parameters.AddWithValue("aliq_icms_redu", Aux.ConverterParaDecimal(edtAliqICMsRedu.Text));

                        if (cst_pis == null)
                            pgCom.Parameters.AddWithValue("cst_pis", DBNull.Value);
                        else                        
                            pgCom.Parameters.AddWithValue("cst_pis", cst_pis.codigo);

                        if (cst_cofins == null)
                            pgCom.Parameters.AddWithValue("cst_cofins", DBNull.Value);
                        else   
                            pgCom.Parameters.AddWithValue("cst_cofins", cst_cofins.codigo);

                        // An empty CFOP field becomes NULL. Otherwise Aux.StringToInt converts the
                        // text to the stored number.
                        if (edtCFOPCodImpNFe.Text.Equals(""))
                            pgCom.Parameters.AddWithValue("cfop_entrada", DBNull.Value);
                        else
                            pgCom.Parameters.AddWithValue("cfop_entrada", Aux.StringToInt(edtCFOPCodImpNFe.Text));

                        if (edtCFOPCodSaida.Text.Equals(""))
                            pgCom.Parameters.AddWithValue("cfop_saida", DBNull.Value);
                        else
                            pgCom.Parameters.AddWithValue("cfop_saida", Aux.StringToInt(edtCFOPCodSaida.Text));

                        // modbc is saved as the raw SelectedIndex, so an empty selection is stored
                        // as -1. An empty modbcst selection becomes NULL.
                        pgCom.Parameters.AddWithValue("modbc", cbxModBC.SelectedIndex);
                        pgCom.Parameters.AddWithValue("predbc", Aux.ConverterParaDecimal(edtAliqReduBC.Text));
                        if (cbxModBCST.SelectedIndex == -1)
                            pgCom.Parameters.AddWithValue("modbcst", DBNull.Value);
                        else
                            pgCom.Parameters.AddWithValue("modbcst", cbxModBCST.SelectedIndex);
                        pgCom.Parameters.AddWithValue("pmvast", Aux.ConverterParaDecimal(edtMVA.Text));
                        pgCom.Parameters.AddWithValue("picmsst", Aux.ConverterParaDecimal(edtAliqICMSST.Text));
                        pgCom.Parameters.AddWithValue("predbcst", Aux.ConverterParaDecimal(edtAliqICMsReduST.Text));
                        pgCom.Parameters.AddWithValue("icms_pfcpst", Aux.ConverterParaDecimal(edtpFCPST.Text));
                        pgCom.ExecuteNonQuery();
                        // The answer is stored by a separate statement run through Update.ExcSql:
                        // Yes writes 'T' and No writes 'F'. That statement has no WHERE clause, so
                        // it sets utilizar on every row of the table.
                        var result = MessageBox.Show("Deseja habilitar a configuração automática de imposto para nota fiscal ? Ao habilitar sempre que um produto for criado ele será configurado com essas informações como padrão!", "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
                        switch (result)
                        {
                            case MessageBoxResult.Yes:
                                await Update.ExcSql(SharedVariables.apps.StrConn, "update nfe_imposto_padrao set utilizar ='T';");                               
                                break;
                            case MessageBoxResult.No:
                                await Update.ExcSql(SharedVariables.apps.StrConn, "update nfe_imposto_padrao set utilizar ='F';");

                                break;
                        }
                        // Edit mode ends only after the UPDATE and the flag statement have both
                        // run.
                        Habilitado(false);

                    }
                }

            }
            catch (Exception erro)
            {
                // The method's name and the full exception text go to EnviaErro, and the same text
                // is then shown in a message box.
                email.EnviaErro("ImpostoPadrao - Salvar() \r\n\r\n\r\n", erro.ToString());
                System.Windows.MessageBox.Show(erro.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
            return false;

        }
        /// <summary>
        /// The "CA" tag is set only in edit mode. Cancelling switches back to read-only without
        /// reloading the stored values, so any edited texts stay on screen.
        /// </summary>
        private void btnExcluirCancelar_Click(object sender, RoutedEventArgs e)
        {
            if (imgCancelar.Tag.Equals("CA"))
            {
                Habilitado(false);
            }
        }

        private void btnAjuda_Click(object sender, RoutedEventArgs e)
        {

        }

        private void edtAliqIPI_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// Switches the window between edit and read mode. It sets Habilit, recolours the inputs,
        /// and either enables them or locks them read-only. In edit mode Editar gets the tag "D",
        /// OK gets "A" and Cancelar gets "CA". In read mode Editar gets "A", OK gets "D" and
        /// Cancelar gets "CD". The click handlers treat "D" as inactive, and Cancelar acts only on
        /// "CA".
        /// </summary>
        private void Habilitado(bool SimNao)
        {
            Habilit = SimNao;
            Util.TrocaCor(edtDescEnqIPI, SimNao);
            Util.TrocaCor(edtAliqICMsNormal, SimNao);
            Util.TrocaCor(edtAliqICMsRedu, SimNao);
            Util.TrocaCor(edtCFOPDesc, SimNao);
            Util.TrocaCor(edtCFOPDescImpNFe, SimNao);
            Util.TrocaCor(edtAliqReduBC, SimNao);
            Util.TrocaCor(edtMVA, SimNao);
            Util.TrocaCor(edtAliqICMSST, SimNao);
            Util.TrocaCor(edtAliqICMsReduST, SimNao);
            Util.TrocaCor(edtpFCPST, SimNao);
            Util.TrocaCor(cbxModBC, SimNao);
            Util.TrocaCor(cbxModBCST, SimNao);
            Util.TrocaCor(cbxOrigem, SimNao);
            Util.TrocaCor(cbxCST_ICMS, SimNao);
            
            // The two mode combos and the origin combo are enabled or disabled, while the CST
            // combos and text fields use IsReadOnly. A later CST ICMS selection can still change
            // the enabled state of the ruled fields.
            cbxModBC.IsEnabled = SimNao;
            cbxModBCST.IsEnabled = SimNao;
            cbxOrigem.IsEnabled = SimNao;
            cbxCST_ICMS.IsReadOnly = !SimNao;
            cbxCST_PIS.IsReadOnly = !SimNao;
            cbxCST_Cofins.IsReadOnly = !SimNao;
            edtDescEnqIPI.IsReadOnly = !SimNao;
            edtAliqICMsNormal.IsReadOnly = !SimNao;
            edtAliqICMsRedu.IsReadOnly = !SimNao;
            edtAliqReduBC.IsReadOnly = !SimNao;
            edtMVA.IsReadOnly = !SimNao;
            edtAliqICMSST.IsReadOnly = !SimNao;
            edtAliqICMsReduST.IsReadOnly = !SimNao;
            edtpFCPST.IsReadOnly = !SimNao;
            if (SimNao == true)
            {
                imgEditar.Tag = "D";
                imgOk.Tag = "A";
                imgCancelar.Tag = "CA";
            }
            else
            {
                imgEditar.Tag = "A";
                imgOk.Tag = "D";
                imgCancelar.Tag = "CD";
            }

        }
    }
}
