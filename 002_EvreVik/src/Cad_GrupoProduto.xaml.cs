/*
 * WPF window for maintaining product group records: it fills the lookup comboboxes, lists the
 * groups in GridGrupoProd, and lets the user add, edit or delete one group at a time. The form has
 * an idle mode and an editing mode. Habilit and InsertOuEdite record which mode is active,
 * Habilitado switches the controls and the button Tags, and Restaurar copies the selected row into
 * the fields only while idle. Saving goes through btnOk_Click to Gravar or Editar, which write
 * either through the web service, when VersaoWeb is set, or straight to PostgreSQL with Npgsql.
 * After a save or a delete the matching entry in sg.ListGrupo is updated in place and the row is
 * reselected. Separate controls set up the product code format (structured mask, count of zeros)
 * and show preview references, and AtualizarAoSair becomes the DialogResult when the window
 * closes.
 */
namespace EvreVik
{
    using Npgsql;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Media.Imaging;
    using System.Windows.Threading;
    using global::ViewModel;
    using EvreVik.ViewModel;
    using EvreVik.Selects;
    using Microsoft.Win32;
    using System.Diagnostics.CodeAnalysis;
    using EvreVik.classWebServiceRestFull;
    using EvreVik.Enumeradores;

    /// <summary>
    /// Interação lógica para Cad_GrupoProduto.xaml
    /// </summary>
    public partial class Cad_GrupoProduto : Window
    {
        #region Variaveis Globais privadas

        /// <summary>
        /// Id of the group last loaded by Restaurar, sent as id_grupo in CriaStringJson.
        /// LimpaCampos does not reset it, so during an insert it still holds the id of the row
        /// shown before Add was clicked.
        /// </summary>
        private int id_Grupo;
        private classFoto auxFoto = new classFoto();
        /// <summary>
        /// Runs the raw SQL statements for the delete and for the code-configuration update; ExcSql
        /// reports success as a bool.
        /// </summary>
        private ClassUpdate sql = new ClassUpdate();
        private App app = Application.Current as App;
        private selectUnidades s = new selectUnidades();
        /// <summary>
        /// se_p and se_s fill the extension comboboxes at startup; extProd and extSupr reload them
        /// after the extension dialog closes with true.
        /// </summary>
        private SelectExtensao se_p = new SelectExtensao();
        private SelectExtensao se_s = new SelectExtensao();
        private SelectEstoque s_Estoq = new SelectEstoque();
        private SelectExtensao extProd = new SelectExtensao();
        private SelectExtensao extSupr = new SelectExtensao();
        /// <summary>
        /// Source of the grid rows (ListaGrupo), of the cached list ListGrupo that saves and
        /// deletes update in place, and of MaxIdGrupo after a database insert.
        /// </summary>
        private SelectGrupoProduto sg = new SelectGrupoProduto();
        private classAuxiliarTelas Aux = new classAuxiliarTelas();
        private SelectConfigGerais sConfig = new SelectConfigGerais();
        private SelectClassifProduto sclp = new SelectClassifProduto();
        private SelectAuxDiversos AuxDiversos = new SelectAuxDiversos();
        /// <summary>
        /// Used only when VersaoWeb is set: it sends the JSON from CriaStringJson with "iGrupo" or
        /// "eGrupo" and lists the groups to find a new id.
        /// </summary>
        private classWebGrupoProduto wGrupo = new classWebGrupoProduto();

        /// <summary>
        /// id_ax of the stock chosen in cbxEstoqPadrao, set in btnOk_Click and written to ax_padrao
        /// by both save paths.
        /// </summary>
        private int ax_padrao = 0;
        /// <summary>
        /// Bounds and default for the NUD text box that holds autonum_qtd: the buttons and
        /// TextChanged keep it within 0..100, and 5 replaces text that does not parse.
        /// </summary>
        private int minvalue = 0;
        private int maxvalue = 100;
        private int startvalue = 5;
        /// <summary>
        /// Filled from the classification and extension comboboxes at every Ok click. They are
        /// cleared first, so values from an earlier save do not leak into this one.
        /// </summary>
        private int idClasif = 0;
        private string Máscara = "";
        /// <summary>
        /// InsertOuEdite is "I" after Add, "E" after Edit and "" after a successful save.
        /// btnOk_Click and cbxClasificacao_SelectionChanged branch on it.
        /// </summary>
        private string InsertOuEdite = "", classif = "", Extprodu = "", ExtSupri = "";
        /// <summary>
        /// True while the form is in editing mode. Ok, the file pickers and Restaurar check it
        /// before doing anything.
        /// </summary>
        private bool Habilit = false;
        /// <summary>
        /// Copied from the system configuration by BuscaConfiguracoes. It decides whether the mask
        /// is shown, editable, required and checked for uniqueness.
        /// </summary>
        private bool UsarCodigoEstruturado = false;
        /// <summary>
        /// Set by any successful save or image upload; Window_Closing hands it to the caller as
        /// DialogResult.
        /// </summary>
        private bool AtualizarAoSair = false;
        #endregion
        /// <summary>
        /// Both code-type boxes start unchecked and the code-configuration panel stays hidden until
        /// Inicializar finds at most one group.
        /// </summary>
        public Cad_GrupoProduto()
        {
            InitializeComponent();
            chkCodSeq.IsChecked = false;
            chkCodEstru.IsChecked = false;
            gridConfigCodigo.Visibility = Visibility.Hidden;
            Inicializar();
        }

        /// <summary>
        /// async void, so the window is already visible while this runs. Each lookup list is loaded
        /// by a thread that only posts an async lambda to the UI dispatcher, which means the awaits
        /// themselves run on the UI thread. Nothing here waits for those loads, so the comboboxes
        /// may still be empty when LimpaCampos runs at the end.
        /// </summary>
        private async void Inicializar()
        {
            // For these two commerce types ChkPai gets a different label and ChkEstrutura is
            // hidden.
            if (SharedVariables.apps.TipoComercio == (int)ClassEnum.tipo_comercio.Bares_Restaurante_Lanchonete || SharedVariables.apps.TipoComercio == (int)ClassEnum.tipo_comercio.Pizzaria)
            {
                ChkPai.Content = "Produto Com Composição";
                ChkEstrutura.Visibility = Visibility.Hidden;
            }
            // The thread ends as soon as BeginInvoke has queued the work, so the priority set here
            // affects only that short-lived thread, not the loading.
            new Thread(() =>
            {
                Thread.CurrentThread.Priority = ThreadPriority.Normal;
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Send, new Action(async () =>
                {
                    cbxEstoqPadrao.ItemsSource = await s_Estoq.ListaAx(SharedVariables.apps.StrConn);
                    cbxEstoqPadrao.SelectedIndex = -1;
                }));
            }).Start();
            new Thread(() =>
            {
                Thread.CurrentThread.Priority = ThreadPriority.Normal;
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Send, new Action(async () =>
                {
                    cbxUnidPadrao.ItemsSource = await s.ListaUnidades(SharedVariables.apps.StrConn);
                    cbxUnidPadrao.SelectedIndex = -1;
                }));
            }).Start();
            new Thread(() =>
            {
                Thread.CurrentThread.Priority = ThreadPriority.Normal;
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Send, new Action(async () =>
                {
                    cbxClasificacao.ItemsSource = await sclp.ListaClassificacaoProduto(SharedVariables.apps.StrConn);
                    cbxClasificacao.SelectedIndex = -1;
                }));
            }).Start();
            new Thread(() =>
            {
                Thread.CurrentThread.Priority = ThreadPriority.Normal;
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Send, new Action(async () =>
                {
                    cbExtProd.ItemsSource = await se_p.ListaExtensao(SharedVariables.apps.StrConn);
                    cbExtProd.SelectedIndex = -1;
                }));
            }).Start();
            new Thread(() =>
            {
                Thread.CurrentThread.Priority = ThreadPriority.Normal;
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Send, new Action(async () =>
                {
                    cbExtSupri.ItemsSource = await se_s.ListaExtensao(SharedVariables.apps.StrConn);
                    cbExtSupri.SelectedIndex = -1;
                }));
            }).Start();
            // Fills cbExtSupri again, from extSupr. This is the same instance btnCadExt_Click
            // reloads from, and the combobox ends up with whichever of the two posted loads
            // assigns its list last.
            new Thread(() =>
            {
                Thread.CurrentThread.Priority = ThreadPriority.Normal;
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Send, new Action(async () =>
                {
                    cbExtSupri.ItemsSource = await extSupr.ListaExtensao(SharedVariables.apps.StrConn);
                    cbExtSupri.SelectedIndex = -1;
                }));
            }).Start();

            // Also runs in the background, so UsarCodigoEstruturado may still be false when the
            // following lines run.
            BuscaConfiguracoes();
            NUDTextBox.Text = startvalue.ToString();

            // The first load is filtered by whatever is already in edtBusca; later reloads after
            // saves pass "".
            GridGrupoProd.ItemsSource = await sg.ListaGrupo(SharedVariables.apps.StrConn, edtBusca.Text);
            // With no list, Edit is disabled by setting its Tag to "D".
            if (sg.ListGrupo == null)
            {
                imgEditar.Tag = "D";
            }
            else
            {
                // Only a selection past the first row sets imgEditar's Tag to "A" here;
                // LimpaCampos and later selections decide the rest.
                if (GridGrupoProd.SelectedIndex > 0) imgEditar.Tag = "A";
                // The code-format panel is offered only while the table has at most one group, so
                // the numbering style can be chosen before groups pile up.
                if (sg.ListGrupo.Count <= 1) gridConfigCodigo.Visibility = Visibility.Visible;
            }
            LimpaCampos();
        }

        #region buscaconfiguraç~soes do sistema. 
        /// <summary>
        /// Loads the configuration rows and copies them into the form. When there are several rows
        /// the last one wins, because each pass overwrites the same fields.
        /// </summary>
        private void BuscaConfiguracoes()
        {
            new Thread(() =>
            {
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Send, new Action(async () =>
                {
                    await sConfig.BuscaConfigSitema(SharedVariables.apps.StrConn);
                    foreach (classConfigSistema c in sConfig.ListConfig)
                    {
                        UsarCodigoEstruturado = c.prod_cod_estruturado;
                        // Shows or hides the mask editor according to the structured-code setting.
                        if (UsarCodigoEstruturado)
                            GridMascara.Visibility = Visibility.Visible;
                        else
                            GridMascara.Visibility = Visibility.Hidden;

                        // The up-down control takes a decimal, hence the cast from the stored zero
                        // count.
                        edtUpDownQtdZeros.Value = (decimal)c.qtd_zeros_num_seq;
                    }
                }));
            }).Start();
        }
        #endregion

        #region Botão Add

        /// <summary>
        /// Ignored while already editing. Otherwise it starts insert mode with cleared fields.
        /// </summary>
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            if (!Habilit)
            {
                Habilit = true;
                InsertOuEdite = "I";
                // Habilitado(true) must run before LimpaCampos: LimpaCampos enables the checkboxes
                // and the classification only when imgOk's Tag is already "A".
                Habilitado(true);
                TipTitulo.Text = "Novo Cadastro";
                TipDetalhe.Text = "Clique aqui para adicionar um novo cadastro.";
                TipTilCancelar.Text = "Cancelar Ação";
                TipDetalheCalcelar.Text = "Cancelar está ação neste cadastro, as alterações feitas não serão salvas.";
                // Overrides the Tags set by Habilitado so that the delete/cancel button acts as
                // cancel ("CA") and not as delete.
                imgAdd.Tag = "D";
                imgCancelar.Tag = "CA";
                LimpaCampos();
                // Defaults for a new group after LimpaCampos has unchecked everything. PDV sale is
                // pre-checked unless RamoAtividade is "I".
                chkSomaEstoque.IsChecked = true;
                if (!SharedVariables.apps.RamoAtividade.Equals("I"))
                    ckPdv.IsChecked = true;
            }
        }
        #endregion
        #region Botão Editar

        /// <summary>
        /// Needs idle mode and an imgEditar Tag of "A", which Restaurar sets when a row is loaded.
        /// The fields are not cleared, so editing starts from the values Restaurar copied from the
        /// selected row.
        /// </summary>
        private void btnEditar_Click(object sender, RoutedEventArgs e)
        {
            if (!Habilit && imgEditar.Tag.Equals("A"))
            {
                InsertOuEdite = "E";
                Habilit = true;
                Habilitado(true);
                TipTilCancelar.Text = "Cancelar Ação";
                TipDetalheCalcelar.Text = "Cancelar está ação neste cadastro, as alterações feitas não serão salvas.";
                imgAdd.Tag = "D";
                imgCancelar.Tag = "CA";
            }
        }
        #endregion
        #region Botão Ok
        /// <summary>
        /// Validates in a fixed order and stops at the first problem, leaving the form in editing
        /// mode so the user can correct it. It then gathers the combobox values into fields, checks
        /// the mask, and calls Gravar or Editar. A result of 0 means failure, and the form then
        /// stays in editing mode.
        /// </summary>
        private async void btnOk_Click(object sender, RoutedEventArgs e)
        {
            int id_grupo = 0;
            if (!Habilit) return;
            // These are reset so that an empty optional combobox saves as "" and not as the value
            // from an earlier save.
            idClasif = 0;
            classif = "";
            Extprodu = "";
            ExtSupri = "";
            Máscara = edtMascara.Text.Trim();
            if (edtDesc.Text.Equals(""))
            {
                MessageBox.Show("O Campo Descrição é de preenchimento Obrigatório!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                edtDesc.Focus();
                return;
            }
            if (cbxEstoqPadrao.SelectedIndex == -1)
            {
                MessageBox.Show("O Campo Estoque Padrão é de preenchimento Obrigatório!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                cbxEstoqPadrao.IsDropDownOpen = true;
                return;
            }
            if (cbxUnidPadrao.SelectedIndex == -1)
            {
                MessageBox.Show("O Campo Unidade Padrão é de preenchimento Obrigatório!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                cbxUnidPadrao.IsDropDownOpen = true;
                return;
            }
            // The mask is required only when structured codes are enabled.
            if (UsarCodigoEstruturado && edtMascara.Text.Equals(""))
            {
                MessageBox.Show("O Campo Máscara é de preenchimento Obrigatório!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            // The single SelectedItem is wrapped in a list so the foreach can cast it. A null item
            // casts to a null c, which triggers the required-field message, while an item of
            // another type would throw InvalidCastException.
            List<object> Lista1 = new List<object>();
            Lista1.Add(cbxClasificacao.SelectedItem);
            foreach (classClassificacaoProd c in Lista1)
            {                
                if (c == null)
                {
                    MessageBox.Show("O Campo Classificação é de preenchimento Obrigatório!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
                idClasif = c.id;
                classif = c.tipo;
            }
            // The product and supply extensions are optional; when nothing is selected they stay
            // "".
            if (cbExtProd.SelectedItem != null)
            {                
                List<object> Lista2 = new List<object>();
                Lista2.Add(cbExtProd.SelectedItem);
                foreach (classExtArquivos c in Lista2)
                {
                    Extprodu = c.tipo;
                }
            }
            if (cbExtSupri.SelectedItem != null)
            {
                List<object> Lista3 = new List<object>();
                Lista3.Add(cbExtSupri.SelectedItem);
                foreach (classExtArquivos c in Lista3)
                {
                    ExtSupri = c.tipo;
                }
            }

            // The null check only guards the cast; the validation above has already required a
            // stock selection.
            List<object> Lista4 = new List<object>();
            Lista4.Add(cbxEstoqPadrao.SelectedItem);
            foreach (classAlmoxarifado c in Lista4)
            {
                if (c != null)
                    ax_padrao = c.id_ax;
            }
            // Mask uniqueness is checked only for inserts and only when structured codes are on.
            // It compares the trimmed text exactly against the mascara of every cached group.
            if (InsertOuEdite.Equals("I"))
            {
                //------------verifica se já existe um grupo com essa mascara, caso sim já cancela o salvamento------
                if (sg.ListGrupo != null)
                {
                    foreach (classGrupoProd c in sg.ListGrupo)
                    {
                        
                        if (c.mascara.Equals(edtMascara.Text.Trim()) && UsarCodigoEstruturado)
                        {
                            MessageBox.Show("Já existe um grupo de produto usando está máscara! A máscara deve ser única por grupo de produto!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            return;
                        }
                    }
                }
            }
            // When InsertOuEdite is neither "I" nor "E", id_grupo stays 0 and nothing below runs.
            if (InsertOuEdite.Equals("I"))
            {
                id_grupo = await Gravar();
            }
            else if (InsertOuEdite.Equals("E"))
            {
                id_grupo = await Editar();
            }
            // On success the form leaves editing mode and reloads the full list with an empty
            // filter. It then selects and scrolls to the row whose id matches the saved group.
            if (id_grupo > 0)
            {
                InsertOuEdite = "";
                Habilit = false;
                Habilitado(false);
                GridGrupoProd.ItemsSource = await sg.ListaGrupo(SharedVariables.apps.StrConn, "");
                try
                {
                    if (GridGrupoProd.ItemsSource != null)
                    {
                        foreach (classGrupoProd drv in GridGrupoProd.ItemsSource)
                        {
                            if (drv.id_grupo == id_grupo)
                            {
                                GridGrupoProd.SelectedItem = drv;
                                GridGrupoProd.ScrollIntoView(drv);
                                GridGrupoProd.Focus();
                            }
                        }
                    }
                }
                catch (Exception ee)
                {
                    MessageBox.Show(ee.Message);
                }
            }
        }

        /// <summary>
        /// Metodo responsável por criar uma string JSON e enviar para o WebService 
        /// </summary>
        /// <returns></returns>
        private async Task<int> Gravar()
        {
            // Returns the new group's id, or 0 when the web call or the database insert fails. On
            // success it also adds the group to the cached list.
            int id_grupo = 0;
            // VersaoWeb chooses between the web service and a direct PostgreSQL insert; the two
            // paths share the post-save steps below.
            if (SharedVariables.apps.VersaoWeb)
            {                
                if (await wGrupo.CrudGrupoProduto("iGrupo", CriaStringJson()))
                {
                    // The service gives no id back; the new group is the highest id it lists.
                    foreach (classGrupoProd g in await wGrupo.ListaGrupo())
                        if (g.id_grupo > id_grupo)
                            id_grupo = g.id_grupo;
                    AtualizarAoSair = true;
                }
                else
                    return id_grupo;
            }
            else
            {
                using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
                {
                    Conex1.Open();
                    // All values come straight from the controls and from the fields filled in
                    // btnOk_Click. mercgru_contabil is always written as 1.
                    string INSERT = "insert into produto_grupo " +
                                "(descricao,mascara,unidade_padrao,contem_estrutura,mercgru_categoria,mercgru_contabil," +
                                "permite_venda_pdv, autonum_qtd,grupo_pai,caminho_des_prod,ext_arquivo,caminho_des_supri,ext_des_supri,somar_calc_estoque, ax_padrao)" +
                                " values " +
                                "(@descricao,@mascara,@unidade_padrao,@contem_estrutura,@mercgru_categoria,@mercgru_contabil,@permite_venda_pdv,@autonum_qtd,@grupo_pai,@caminho_des_prod,@ext_arquivo,@caminho_des_supri,@ext_des_supri,@somar_calc_estoque, @ax_padrao) ";
                    using (NpgsqlCommand pgCom = new NpgsqlCommand(INSERT, Conex1))
                    {
                        pgCom.Parameters.AddWithValue("descricao", edtDesc.Text);
                        pgCom.Parameters.AddWithValue("mascara", edtMascara.Text);
                        pgCom.Parameters.AddWithValue("unidade_padrao", txtUnid.Text);
                        pgCom.Parameters.AddWithValue("contem_estrutura", ChkEstrutura.IsChecked);
                        pgCom.Parameters.AddWithValue("mercgru_categoria", idClasif);
                        pgCom.Parameters.AddWithValue("mercgru_contabil", 1);
                        pgCom.Parameters.AddWithValue("permite_venda_pdv", ckPdv.IsChecked);
                        // Aux.StringToInt converts the NUD text; the UI keeps that text between 0
                        // and 100.
                        pgCom.Parameters.AddWithValue("autonum_qtd", Aux.StringToInt(NUDTextBox.Text));
                        pgCom.Parameters.AddWithValue("grupo_pai", ChkPai.IsChecked);
                        pgCom.Parameters.AddWithValue("caminho_des_prod", edtEdtProd.Text);
                        pgCom.Parameters.AddWithValue("ext_arquivo", Extprodu);
                        pgCom.Parameters.AddWithValue("caminho_des_supri", edtSupri.Text);
                        pgCom.Parameters.AddWithValue("ext_des_supri", ExtSupri);
                        pgCom.Parameters.AddWithValue("somar_calc_estoque", chkSomaEstoque.IsChecked);
                        pgCom.Parameters.AddWithValue("ax_padrao", ax_padrao);
                        try
                        {
                            pgCom.ExecuteNonQuery();
                            // The new row's id is taken as the highest id MaxIdGrupo reports, the
                            // same rule the web path uses.
                            id_grupo = await sg.MaxIdGrupo(SharedVariables.apps.StrConn);
                            AtualizarAoSair = true;
                        }
                        catch (Exception ex)
                        {
                            // Shows the full exception and returns 0, so btnOk_Click keeps the
                            // form in editing mode.
                            MessageBox.Show(ex.ToString());
                            return 0;
                        }
                    }
                }
            }//FIM ELSE VERSÃO WEB 
            // With at least one group stored, Edit becomes available again.
            imgEditar.Tag = "A";
            if (sg.ListGrupo != null)
            {
                int numSequencial = 0;
                // The new entry is appended to the cached list with a sequence number of 0 and a
                // null last argument, instead of reloading from the source.
                sg.ListGrupo.Add(new classGrupoProd(id_grupo,edtDesc.Text, edtMascara.Text, txtUnid.Text, (bool)ChkEstrutura.IsChecked, idClasif, 1, classif, (bool)ckPdv.IsChecked, Aux.StringToInt(NUDTextBox.Text), (bool)ChkPai.IsChecked, edtEdtProd.Text, Extprodu, edtSupri.Text, ExtSupri, (bool)chkSomaEstoque.IsChecked,numSequencial,ax_padrao,null));
            }
            else
            {
                // With no cached list, the grid is reloaded from the source.
                GridGrupoProd.ItemsSource = await sg.ListaGrupo(SharedVariables.apps.StrConn, "");
            }
            return id_grupo;
        }
        /// <summary>
        /// Metodo responsável por criar uma string JSON e enviar para o WebService 
        /// </summary>
        /// <returns></returns>
        private async Task<int> Editar()
        {
            // Edits whatever row is selected. Habilitado(false) is not called until after the
            // save, and Habilitado(true) disables the grid, so the selection cannot change while
            // editing.
            classGrupoProd item = GridGrupoProd.SelectedItem as classGrupoProd;
            if (item == null)
                return 0;
            if(SharedVariables.apps.VersaoWeb)
            {
                // The JSON carries id_Grupo, which Restaurar set from this same selected row.
                if(await wGrupo.CrudGrupoProduto("eGrupo", CriaStringJson()))
                {
                    AtualizarAoSair = true;
                }
                else
                {
                    // Returning 0 keeps the form in editing mode in btnOk_Click.
                    return 0;
                }

            }
            else
            {
                using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
                {
                    Conex1.Open();
                    string UPDATE = "update produto_grupo " +
                                "  set descricao = @descricao" +
                                ", mascara = @mascara" +
                                ", unidade_padrao = @unidade_padrao" +
                                ", contem_estrutura = @contem_estrutura" +
                                ", mercgru_categoria = @mercgru_categoria" +
                                ", mercgru_contabil = @mercgru_contabil" +
                                ", permite_venda_pdv = @permite_venda_pdv" +
                                ", autonum_qtd = @autonum_qtd" +
                                ", grupo_pai = @grupo_pai" +
                                ", caminho_des_prod = @caminho_des_prod" +
                                ", ext_arquivo = @ext_arquivo" +
                                ", caminho_des_supri = @caminho_des_supri" +
                                ", ext_des_supri = @ext_des_supri" +
                                ", somar_calc_estoque = @somar_calc_estoque" +
                                ", ax_padrao = @ax_padrao" +
                                " where id_grupo = @id_grupo";
                    using (NpgsqlCommand pgCom = new NpgsqlCommand(UPDATE, Conex1))
                    {
                        pgCom.Parameters.AddWithValue("descricao", edtDesc.Text);
                        pgCom.Parameters.AddWithValue("mascara", edtMascara.Text);
                        pgCom.Parameters.AddWithValue("unidade_padrao", txtUnid.Text);
                        pgCom.Parameters.AddWithValue("contem_estrutura", ChkEstrutura.IsChecked);
                        pgCom.Parameters.AddWithValue("mercgru_categoria", idClasif);
                        pgCom.Parameters.AddWithValue("mercgru_contabil", 1);
                        pgCom.Parameters.AddWithValue("permite_venda_pdv", ckPdv.IsChecked);
                        pgCom.Parameters.AddWithValue("autonum_qtd", Aux.StringToInt(NUDTextBox.Text));
                        pgCom.Parameters.AddWithValue("grupo_pai", ChkPai.IsChecked);
                        pgCom.Parameters.AddWithValue("caminho_des_prod", edtEdtProd.Text);
                        pgCom.Parameters.AddWithValue("ext_arquivo", Extprodu);
                        pgCom.Parameters.AddWithValue("caminho_des_supri", edtSupri.Text);
                        pgCom.Parameters.AddWithValue("ext_des_supri", ExtSupri);
                        pgCom.Parameters.AddWithValue("somar_calc_estoque", chkSomaEstoque.IsChecked);
                        pgCom.Parameters.AddWithValue("ax_padrao", ax_padrao);
                        // The update targets only the selected row's id.
                        pgCom.Parameters.AddWithValue("id_grupo", item.id_grupo);
                        try
                        {
                            pgCom.ExecuteNonQuery();
                            AtualizarAoSair = true;
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.ToString());
                            return 0;
                        }
                    }
                }
            }//FIM ELSE VERSÃO WEB
            // Copies the saved values into the cached entry with the same id instead of reloading.
            // If the list is null, it reloads from the source.
            if (sg.ListGrupo != null)
            {
                foreach (classGrupoProd c in sg.ListGrupo)
                {
                    if (c.id_grupo != item.id_grupo)
                        continue;
                    c.descricao = edtDesc.Text;
                    c.mascara = edtMascara.Text;
                    c.unidade_padrao = txtUnid.Text;
                    c.contem_estrutura = (bool)ChkEstrutura.IsChecked;
                    c.classif = classif;
                    c.mercgru_categoria = idClasif;
                    c.mercgru_contabil = 1;
                    c.permite_venda_pdv = (bool)ckPdv.IsChecked;
                    c.autonum_qtd = Aux.StringToInt(NUDTextBox.Text);
                    c.grupo_pai = (bool)ChkPai.IsChecked;
                    c.caminho_des_prod = edtEdtProd.Text;
                    c.ext_arquivo = Extprodu;
                    c.caminho_des_supri = edtSupri.Text;
                    c.ext_des_supri = ExtSupri;
                    c.somar_calc_estoque = (bool)chkSomaEstoque.IsChecked;
                    c.ax_padrao = ax_padrao;
                }
            }
            else
            {
                GridGrupoProd.ItemsSource = await sg.ListaGrupo(SharedVariables.apps.StrConn, "");
            }
            // Returns the edited row's id on both paths, so btnOk_Click can reselect it after its
            // reload.
            return item.id_grupo;
        }

        /// <summary>
        /// Método que cria uma string para ser colocada no corpo de um JSON
        /// </summary>
        /// <returns>retorna string formatada para ser usada no import.NewtonSoft.JSON</returns>
        private string CriaStringJson()
        {
            // Builds a one-element JSON array in which every value is a quoted string. For
            // example, a group with id 7 and description "Bebidas" starts as
            // [{"id_grupo":"7","descricao":"Bebidas",... Checkbox states are written as "True" or
            // "False" by bool?.ToString().
            string StrJson = "";
            try
            {
                // Only the free-text fields go through Aux.EscapaJson; the NUD text, the extension
                // types and the numeric values are inserted as they are.
                StrJson = "[{\"id_grupo\":\"" + id_Grupo.ToString() + "\"" +
                    ",\"descricao\":\"" + Aux.EscapaJson(edtDesc.Text.Trim()) + "\"" +
                    ",\"mascara\":\"" + Aux.EscapaJson(edtMascara.Text.Trim()) + "\"" +
                    ",\"unidade_padrao\":\"" + Aux.EscapaJson(txtUnid.Text.Trim()) + "\"" +
                    ",\"contem_estrutura\":\"" + ChkEstrutura.IsChecked.ToString() + "\"" +
                    ",\"mercgru_categoria\":\"" + idClasif.ToString() + "\"" +
                    ",\"mercgru_contabil\":\"1" + "\"" +
                    ",\"permite_venda_pdv\":\"" + ckPdv.IsChecked.ToString() + "\"" +
                    ",\"autonum_qtd\":\"" + NUDTextBox.Text.Trim() + "\"" +
                    ",\"grupo_pai\":\"" + ChkPai.IsChecked.ToString() + "\"" +
                    ",\"caminho_des_prod\":\"" + Aux.EscapaJson(edtEdtProd.Text.Trim()) + "\"" +
                    ",\"ext_arquivo\":\"" + Extprodu + "\"" +
                    ",\"caminho_des_supri\":\"" + Aux.EscapaJson(edtSupri.Text.Trim()) + "\"" +
                    ",\"ext_des_supri\":\"" + ExtSupri + "\"" +
                    ",\"somar_calc_estoque\":\"" + chkSomaEstoque.IsChecked.ToString() + "\"" +
                    ",\"ax_padrao\":\"" + ax_padrao.ToString() + "\"" +
                    "}]";
                return StrJson;
            }
            catch (Exception e)
            {
                // On any exception the message is shown and "" is returned, and that empty body is
                // then sent to the web service.
                MessageBox.Show(e.ToString());
            }
            return "";
        }
        #endregion
        #region Botãp Excluir
        /// <summary>
        /// One button handles both delete and cancel. The choice depends on whether a row is
        /// selected, on imgCancelar's Tag and on Habilit.
        /// </summary>
        private async void btnExcluirCancelar_Click(object sender, RoutedEventArgs e)
        {
            classGrupoProd item = GridGrupoProd.SelectedItem as classGrupoProd;
            // With no row selected there is nothing to delete, so the form simply returns to idle
            // mode and reloads the fields.
            if (item == null)
            {
                Habilit = false;
                Habilitado(false);
                TipTilCancelar.Text = "Apagar um registro";
                TipDetalheCalcelar.Text = "Clique aqui para apagar este registro.\r\n\r\nObs.: Registros que já foram utilizados não podem ser apagados... ";
                imgCancelar.Tag = "ED";
                Restaurar();
                return;
            }
            // Deletion happens only when the Tag is "EA", which Habilitado(false) and Restaurar
            // set in idle mode. While editing the Tag is "CA" or "ED", so the click cancels
            // instead.
            if (imgCancelar.Tag.Equals("EA"))
            {
                MessageBoxResult result = MessageBox.Show("Deseja realmente deletar esse Grupo de Produto?"
                        , "SSL - Info"
                        , MessageBoxButton.YesNo
                        , MessageBoxImage.Question);

                switch (result)
                {
                    case MessageBoxResult.Yes:
                        // The cached entry is removed only when ExcSql reports success; the grid
                        // is then refreshed from that list.
                        if (await sql.ExcSql(SharedVariables.apps.StrConn, "delete from produto_grupo where id_grupo ='" + item.id_grupo.ToString() + "'"))
                            sg.ListGrupo.Remove(item);                        
                        // When the last group is gone, both delete and edit are disabled.
                        if (sg.ListGrupo.Count == 0)
                        {
                            imgCancelar.Tag = "ED";
                            imgEditar.Tag = "D";
                        }
                        LimpaCampos();
                        GridGrupoProd.Items.Refresh();
                        break;
                    case MessageBoxResult.No:
                        break;
                    default:
                        break;
                }
            }
            // When editing, the click cancels: the form leaves editing mode and Restaurar reloads
            // the selected row, discarding whatever was typed.
            if (Habilit)
            {
                Habilit = false;
                Habilitado(false);
                TipTilCancelar.Text = "Apagar um registro";
                TipDetalheCalcelar.Text = "Clique aqui para apagar este registro.\r\n\r\nObs.: Registros que já foram utilizados não podem ser apagados... ";
                imgCancelar.Tag = "EA";
                Restaurar();
            }
            else
            {
                // This is reached after a delete or a "No" answer. Habilitado(false) turns the
                // Tags back on, so the empty-list case disables them again afterwards.
                Habilit = false;
                Habilitado(false);
                if (sg.ListGrupo.Count == 0)
                {
                    imgCancelar.Tag = "ED";
                    imgEditar.Tag = "D";
                }
            }
        }
        #endregion
        #region Botão Atualizar
        /// <summary>
        /// Blocked while editing. Otherwise it reloads the configuration and the unfiltered list,
        /// then refreshes the fields.
        /// </summary>
        private async void btnAtualizar_Click(object sender, RoutedEventArgs e)
        {
            if (Habilit) return;
            BuscaConfiguracoes();
            GridGrupoProd.ItemsSource = await sg.ListaGrupo(SharedVariables.apps.StrConn, "");
            Restaurar();
        }
        #endregion
        #region Funçao de Restaurar Dados
        /// <summary>
        /// Does nothing while editing, so grid selection events cannot overwrite values being
        /// typed. Otherwise it selects the first row when none is selected and copies the selected
        /// group into the form.
        /// </summary>
        private void Restaurar()
        {
            if (Habilit) return;
            if (sg.ListGrupo != null)
            {
                if (GridGrupoProd.SelectedItem == null && sg.ListGrupo.Count > 0)
                {
                    GridGrupoProd.SelectedIndex = 0;
                }
            }

            classGrupoProd selectGrupoProd = GridGrupoProd.SelectedItem as classGrupoProd;
            if (selectGrupoProd != null)
            {
                id_Grupo = selectGrupoProd.id_grupo;
                edtDesc.Text = selectGrupoProd.descricao;
                edtMascara.Text = selectGrupoProd.mascara;
                NUDTextBox.Text = selectGrupoProd.autonum_qtd.ToString();
                edtEdtProd.Text = selectGrupoProd.caminho_des_prod;
                // The extension comboboxes are set through their Text, not through an item lookup.
                cbExtProd.Text = selectGrupoProd.ext_arquivo;
                edtSupri.Text = selectGrupoProd.caminho_des_supri;
                cbExtSupri.Text = selectGrupoProd.ext_des_supri;

                // The unit, classification and stock comboboxes are matched by sigla, tipo and
                // id_ax. If their lists have not loaded yet, nothing matches and the previous
                // selection stays.
                foreach (classUnidade c in cbxUnidPadrao.Items)
                {
                    if (c.sigla == selectGrupoProd.unidade_padrao)
                    {
                        cbxUnidPadrao.SelectedItem = c;
                        break;
                    }
                }
                foreach (classClassificacaoProd c in cbxClasificacao.Items)
                {
                    if (c.tipo == selectGrupoProd.classif)
                    {
                        cbxClasificacao.SelectedItem = c;
                        break;
                    }
                }
                foreach (classAlmoxarifado c in cbxEstoqPadrao.Items)
                {
                    if (c.id_ax == selectGrupoProd.ax_padrao)
                    {
                        cbxEstoqPadrao.SelectedItem = c;
                        break;
                    }
                }
                if (!Habilit) imgCancelar.Tag = "EA";
                imgEditar.Tag = "A";
                ChkPai.IsChecked = selectGrupoProd.grupo_pai;
                chkSomaEstoque.IsChecked = selectGrupoProd.somar_calc_estoque;
                ckPdv.IsChecked = selectGrupoProd.permite_venda_pdv;
                ChkEstrutura.IsChecked = selectGrupoProd.contem_estrutura;
            }
            else
            {
                // With no row, edit and delete are disabled.
                imgEditar.Tag = "D";
                imgCancelar.Tag = "ED";
            }
        }
        #endregion
        #region Função que Habilita ou Desabilitar os objetos da tela
        /// <summary>
        /// Switches every input between editable and read-only and sets the button Tags that the
        /// click handlers check. The grid is disabled while editing, which freezes the selection
        /// that Editar relies on.
        /// </summary>
        private void Habilitado(bool SimNao)
        {
            Util.TrocaCor(edtDesc, SimNao);
            // The mask stays read-only unless structured codes are enabled.
            if (!UsarCodigoEstruturado)
                Util.TrocaCor(edtMascara, false);
            else
                Util.TrocaCor(edtMascara, SimNao);
            Util.TrocaCor(NUDTextBox, SimNao);
            Util.TrocaCor(edtEdtProd, SimNao);
            Util.TrocaCor(edtSupri, SimNao);            
            Util.TrocaCor(cbxEstoqPadrao, SimNao);
            Util.TrocaCor(cbxUnidPadrao, SimNao);            
            Util.TrocaCor(cbxClasificacao, SimNao);
            Util.TrocaCor(cbExtProd, SimNao);
            Util.TrocaCor(cbExtSupri, SimNao);            
            edtDesc.IsReadOnly = !SimNao;
            cbxUnidPadrao.IsReadOnly = !SimNao;
            cbxClasificacao.IsReadOnly = !SimNao;            
            cbxEstoqPadrao.IsReadOnly = !SimNao;
            if (!UsarCodigoEstruturado)
                edtMascara.IsReadOnly = true;
            else
                edtMascara.IsReadOnly = !SimNao;
            NUDTextBox.IsReadOnly = !SimNao;            
            cbExtProd.IsReadOnly = !SimNao;
            cbExtSupri.IsReadOnly = !SimNao;
            GridGrupoProd.IsEnabled = !SimNao;
            GridMascara.IsEnabled = SimNao;
            chkSomaEstoque.IsEnabled = SimNao;
            ckPdv.IsEnabled = SimNao;            
            GridUpDown.IsEnabled = SimNao;
            // When RamoAtividade is "C", only the two restaurant-type businesses can use the
            // structure and parent checkboxes. For any other type they are cleared and locked.
            if (SharedVariables.apps.RamoAtividade.Equals("C"))
            {
                if (SharedVariables.apps.TipoComercio == (int)ClassEnum.tipo_comercio.Bares_Restaurante_Lanchonete || SharedVariables.apps.TipoComercio == (int)ClassEnum.tipo_comercio.Pizzaria)
                {
                    ChkEstrutura.IsEnabled = SimNao;
                    ChkPai.IsEnabled = SimNao;
                }
                else
                {
                    ChkEstrutura.IsChecked = false;
                    ChkPai.IsChecked = false;
                    ChkEstrutura.IsEnabled = false;
                    ChkPai.IsEnabled = false;
                }                
            }
            else
            {
                ChkEstrutura.IsEnabled = SimNao;
                ChkPai.IsEnabled = SimNao;
            }
            // The Tags for editing and idle mode. btnAdd_Click and btnEditar_Click then adjust
            // imgCancelar's Tag to "CA" for cancel.
            if (SimNao)
            {
                imgAdd.Tag = "D";
                imgEditar.Tag = "D";
                imgOk.Tag = "A";
                imgCancelar.Tag = "ED";
                imgAtualizar.Tag = "D";
            }
            else
            {
                imgAdd.Tag = "A";
                imgEditar.Tag = "A";
                imgOk.Tag = "D";
                imgCancelar.Tag = "EA";
                imgAtualizar.Tag = "A";
            }
        }
        #endregion
        #region Função para Limpar os Dados da Tela e setar combobox para primeiro indice
        /// <summary>
        /// Clears the inputs. For RamoAtividade "C" it also preselects the stock with id_ax 1 and
        /// the classification with id 3, provided those lists have already loaded.
        /// </summary>
        private void LimpaCampos()
        {
            edtDesc.Text = "";
            edtMascara.Text = "";
            // "5" matches startvalue, the NUD default.
            NUDTextBox.Text = "5";
            cbxUnidPadrao.SelectedIndex = -1;
            cbExtProd.SelectedIndex = -1;
            cbExtSupri.SelectedIndex = -1;
            cbxClasificacao.SelectedIndex = -1;
            cbxEstoqPadrao.SelectedIndex = -1;
            ChkPai.IsChecked = false;
            chkSomaEstoque.IsChecked = false;
            ckPdv.IsChecked = false;
            ChkEstrutura.IsChecked = false;

            #region tornar invisivel a aba Arquivos, a princio não está sendo usada. 
            if (SharedVariables.apps.RamoAtividade.Equals("C"))
            {
                ChkEstrutura.IsEnabled = false;
                ChkPai.IsEnabled = false;
                cbxEstoqPadrao.IsEnabled = true;
                tabDadosAdd.Visibility = Visibility.Hidden;
                // Outside the two restaurant types the stock combobox is locked as well, so the
                // preselected id_ax 1 is the only stock value that can be saved.
                if (!(SharedVariables.apps.TipoComercio == (int)ClassEnum.tipo_comercio.Bares_Restaurante_Lanchonete || SharedVariables.apps.TipoComercio == (int)ClassEnum.tipo_comercio.Pizzaria))
                {
                    ChkEstrutura.IsEnabled = false;
                    ChkPai.IsEnabled = false;
                    cbxEstoqPadrao.IsEnabled = false;
                }
                foreach (classAlmoxarifado c in cbxEstoqPadrao.Items)
                {
                    if (c.id_ax == 1)
                    {
                        cbxEstoqPadrao.SelectedItem = c;
                        break;
                    }
                }
                foreach (classClassificacaoProd c in cbxClasificacao.Items)
                {
                    if(c.id == 3)
                    {
                        cbxClasificacao.SelectedItem = c;
                        break;
                    }
                }
            }
            else
            {
                tabDadosAdd.Visibility = Visibility.Visible;
                // The checkboxes and classification are re-enabled only when Ok is active, that is
                // after Habilitado(true) has run.
                if (imgOk.Tag.Equals("A"))
                {
                    ChkEstrutura.IsEnabled = true;
                    ChkPai.IsEnabled = true;
                    cbxClasificacao.IsEnabled = true;
                    
                }
            } 
            #endregion
        }
        #endregion
        #region Botão para aumentar o valor do NUD
        /// <summary>
        /// Empty text counts as 0, and the value never goes above maxvalue: 99 becomes 100, and 100
        /// stays 100.
        /// </summary>
        private void NUDButtonUP_Click(object sender, RoutedEventArgs e)
        {
            int value;
            if (NUDTextBox.Text != "")
                value = Aux.StringToInt(NUDTextBox.Text);
            else
                value = 0;
            if (value < maxvalue)
                NUDTextBox.Text = Convert.ToString(value + 1);
        }
        #endregion
        #region Botão Para dimiuir o valor do NUD
        /// <summary>
        /// Empty text counts as 0, and the value never goes below minvalue: 1 becomes 0, and 0
        /// stays 0.
        /// </summary>
        private void NUDButtonDown_Click(object sender, RoutedEventArgs e)
        {
            int value;
            if (NUDTextBox.Text != "")
                value = Aux.StringToInt(NUDTextBox.Text);
            else
                value = 0;
            if (value > minvalue)
                NUDTextBox.Text = Convert.ToString(value - 1);
        }

        #endregion
        #region Controle do NUD
        /// <summary>
        /// Clamps the typed value. Text that does not parse is replaced with "5", and that change
        /// runs this handler again with valid text. When parsing fails, value stays 0, so neither
        /// clamp fires on the first pass. For example, "150" becomes "100".
        /// </summary>
        private void NUDTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            int value = 0;
            if (NUDTextBox.Text != "")
                if (!Int32.TryParse(NUDTextBox.Text, out value))
                    NUDTextBox.Text = startvalue.ToString();

            if (value > maxvalue)
                NUDTextBox.Text = maxvalue.ToString();

            if (value < minvalue)
                NUDTextBox.Text = minvalue.ToString();

            // Puts the caret at the end after any replacement, then refreshes the reference
            // preview.
            NUDTextBox.SelectionStart = NUDTextBox.Text.Length;
            CriaReferencia();
        }
        #endregion
        #region Preview Key do NUD
        /// <summary>
        /// The arrow keys click the matching button and, through reflection on the non-public
        /// IsPressed setter, also show it pressed.
        /// </summary>
        private void NUDTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up)
            {
                NUDButtonUP.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
                typeof(System.Windows.Controls.Button).GetMethod("set_IsPressed",
                    System.Reflection.BindingFlags.NonPublic
                    | System.Reflection.BindingFlags.Instance).Invoke(NUDButtonUP, new object[] { true });
            }
            if (e.Key == Key.Down)
            {
                NUDButtonDown.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
                typeof(System.Windows.Controls.Button).GetMethod("set_IsPressed",
                    System.Reflection.BindingFlags.NonPublic
                    | System.Reflection.BindingFlags.Instance).Invoke(NUDButtonDown, new object[] { true });
            }
        }

        /// <summary>
        /// Releases the pressed look that the key-down handler set.
        /// </summary>
        private void NUDTextBox_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up)
            {
                typeof(System.Windows.Controls.Button).GetMethod("set_IsPressed",
                    System.Reflection.BindingFlags.NonPublic
                    | System.Reflection.BindingFlags.Instance).Invoke(NUDButtonUP, new object[] { false });
            }
            if (e.Key == Key.Down)
            {
                typeof(System.Windows.Controls.Button).GetMethod("set_IsPressed",
                    System.Reflection.BindingFlags.NonPublic
                    | System.Reflection.BindingFlags.Instance).Invoke(NUDButtonDown, new object[] { false });
            }
        }
        #endregion
        #region Abrir Caminho do Arquivo
        
        /// <summary>
        /// Works only while editing and stores the full path of the chosen file.
        /// </summary>
        private void btnDesProd_Click(object sender, RoutedEventArgs e)
        {
            if (!Habilit) return;
            var folderBrowser = new Microsoft.Win32.OpenFileDialog()
            {
                Filter = "All files (*.*)|*.*"
            };
            if (folderBrowser.ShowDialog() == true)
            {
                edtEdtProd.Text = folderBrowser.FileName;
            }
        }
        /// <summary>
        /// Same as the product picker, but fills the supply path.
        /// </summary>
        private void btnDesSupri_Click(object sender, RoutedEventArgs e)
        {
            if (!Habilit) return;
            var folderBrowser = new Microsoft.Win32.OpenFileDialog()
            {
                Filter = "All files (*.*)|*.*"
            };
            if (folderBrowser.ShowDialog()==true)
            {
                edtSupri.Text = folderBrowser.FileName;
            }
        }
        #endregion
        #region Botão Pesquisar
        private void btnpesquisa_Click(object sender, RoutedEventArgs e)
        {
            BuscaGrupos();
        }
        #endregion
        #region TextChange da Busca
        private void edtBusca_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
                BuscaGrupos();
        }
        /// <summary>
        /// Reloads the grid filtered by the search text. It can be triggered by the button or by
        /// the Enter key.
        /// </summary>
        private async void BuscaGrupos()
        {
            GridGrupoProd.ItemsSource = await sg.ListaGrupo(SharedVariables.apps.StrConn, edtBusca.Text);
        }
        #endregion
        #region ComboBox dos Dados Adicionais
        /// <summary>
        /// Copies the unit's sigla into txtUnid, which is the value saved as unidade_padrao. A null
        /// selection, such as the one LimpaCampos sets, leaves txtUnid as it was.
        /// </summary>
        private void cbxUnidPadrao_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            List<object> Lista1 = new List<object>();
            Lista1.Add(cbxUnidPadrao.SelectedItem);
            foreach (classUnidade c in Lista1)
            {
                if (c != null)
                    txtUnid.Text = c.sigla;
            }
        }

        #endregion

        #region clique no nome da Unidade abre o cadastro de Unidades

        /// <summary>
        /// Opens the unit dialog modally; the unit combobox is not reloaded afterwards.
        /// </summary>
        private void txtUnid_MouseUp(object sender, MouseButtonEventArgs e)
        {
            cad_unidade c = new cad_unidade() { Owner = this.Owner };
            c.ShowDialog();
        }
        #endregion
        #region LoadingRow do Grid
        private void LoadingGridGrupo(object sender, DataGridRowEventArgs e)
        {
        }
        #endregion
        #region PreviewMouseWheel do Grid
        /// <summary>
        /// Passes wheel scrolling to the shared mouse helper.
        /// </summary>
        private void GridGrupo_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            mouse.PreviewMouseWheel(GridGrupoProd, e);
        }

        /// <summary>
        /// Restaurar does nothing while editing; the preview is refreshed either way.
        /// </summary>
        private void GridGrupo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Restaurar();
            CriaReferencia();
        }
        #endregion
        #region Clique nos CheckBox
        /// <summary>
        /// Unchecking clears the parent flag and the classification. Checking selects the
        /// classification whose tipo contains "03", and because the loop has no break the last
        /// match wins. Changing SelectedItem triggers cbxClasificacao_SelectionChanged, which in
        /// edit modes sets the checkboxes again.
        /// </summary>
        private void ChkEstrutura_Click(object sender, RoutedEventArgs e)
        {
            if (ChkEstrutura.IsChecked == false)
            {
                ChkPai.IsChecked = false;
                cbxClasificacao.SelectedIndex = -1;
            }                
            else
            {
                foreach (classClassificacaoProd c in cbxClasificacao.Items)
                {
                    if (c.tipo.Contains("03"))
                    {
                        cbxClasificacao.SelectedItem = c;
                    }
                }
            }
        }

        /// <summary>
        /// Checking parent also checks structure and picks the tipo containing "04"; unchecking
        /// picks the tipo containing "03".
        /// </summary>
        private void ChkPai_Click(object sender, RoutedEventArgs e)
        {
            string auxStr = "";
            if (ChkPai.IsChecked == true)
            {
                ChkEstrutura.IsChecked = true;
                auxStr = "04";
            }
            else
            {
                auxStr = "03";
            }

            foreach (classClassificacaoProd c in cbxClasificacao.Items)
            {
                if (c.tipo.Contains(auxStr))
                {
                    cbxClasificacao.SelectedItem = c;
                }
            }
        }
        #endregion
        #region ComboBox  Classificação

        /// <summary>
        /// Sets the checkboxes from the chosen classification, but only in "I" or "E" mode, so
        /// Restaurar's selection while idle leaves the loaded values alone. The Contains tests run
        /// in order and the first match decides. For example, a tipo containing "09" checks
        /// structure, unchecks parent and unchecks stock summing, while "03" and "08" leave stock
        /// summing as it was.
        /// </summary>
        private void cbxClasificacao_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            classClassificacaoProd selectClasif = cbxClasificacao.SelectedItem as classClassificacaoProd;
            if (selectClasif == null) return;

            if (InsertOuEdite.Equals("I") || InsertOuEdite.Equals("E"))
            {
                if (selectClasif.tipo.Contains("00"))
                {
                    ChkPai.IsChecked = false;
                    ChkEstrutura.IsChecked = false;
                    chkSomaEstoque.IsChecked = true;
                }
                else if (selectClasif.tipo.Contains("02"))
                {
                    ChkPai.IsChecked = false;
                    ChkEstrutura.IsChecked = false;
                    chkSomaEstoque.IsChecked = true;
                }
                else if (selectClasif.tipo.Contains("01"))
                {
                    ChkPai.IsChecked = false;
                    ChkEstrutura.IsChecked = false;
                    chkSomaEstoque.IsChecked = true;
                }
                else if (selectClasif.tipo.Contains("03"))
                {
                    ChkPai.IsChecked = false;
                    ChkEstrutura.IsChecked = true;
                }
                else if (selectClasif.tipo.Contains("04"))
                {
                    ChkPai.IsChecked = true;
                    ChkEstrutura.IsChecked = true;
                    chkSomaEstoque.IsChecked = true;
                }
                else if (selectClasif.tipo.Contains("08"))
                {
                    ChkPai.IsChecked = false;
                    ChkEstrutura.IsChecked = false;
                }
                else if (selectClasif.tipo.Contains("09"))
                {
                    ChkPai.IsChecked = false;
                    ChkEstrutura.IsChecked = true;
                    chkSomaEstoque.IsChecked = false;
                }
                else
                {
                    // Any other tipo only clears the parent flag.
                    if (!selectClasif.tipo.Contains("04"))
                        ChkPai.IsChecked = false;
                }
            }
        }
        #endregion

        #region inserir Extensões para Abertura dos Arquivos

        /// <summary>
        /// If the extension dialog returns true, both extension lists are reloaded; the current
        /// selections are not restored.
        /// </summary>
        private async void btnCadExt_Click(object sender, RoutedEventArgs e)
        {
            cad_extensao Cad_Extensao = new cad_extensao() { Owner = this.Owner };
            if (Cad_Extensao.ShowDialog() == true)
            {
                cbExtProd.ItemsSource = await extProd.ListaExtensao(SharedVariables.apps.StrConn);
                cbExtSupri.ItemsSource = await extSupr.ListaExtensao(SharedVariables.apps.StrConn);
            }
        }
        #endregion

        #region Ajuda
        /// <summary>
        /// Opens the help page with the system's default handler; any failure to launch it is
        /// ignored.
        /// </summary>
        private void btnAjuda_Click(object sender, RoutedEventArgs e)
        {
            try { System.Diagnostics.Process.Start("https://ajuda.example/grupo-produto"); }
            catch (Exception)
            {

            }
        }
        #endregion

        #region Ações do Menu Context...A Adiçao só funcionará para Imagens, e salvará direto no Banco..
        /// <summary>
        /// Saves an image for the selected group straight to the database, independent of the Ok
        /// button. The file is resized to 160 by 160 and its extension is stored uppercased without
        /// the dot, so "foto.jpg" gives "JPG". The row's imagem is replaced only when the save
        /// succeeds.
        /// </summary>
        private async void mnAddImagem_Click(object sender, RoutedEventArgs e)
        {
            classGrupoProd item = GridGrupoProd.SelectedItem as classGrupoProd;
            if (item == null) return;

            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = "Image Files(*.BMP;*.JPG;*.JPEG;*.PNG;)|*.BMP;*.JPG;*.JPEG;*.PNG*;|All files (*.*)|*.*";

            if (dlg.ShowDialog() == true)
            {
                string ext = Path.GetExtension(dlg.FileName).Replace(".", "").ToUpper();
                BitmapFrame FotoConvert = auxFoto.CreateResizedImage(dlg.FileName, 160, 160, 0);
                if (await auxFoto.GravarFotoGrupo(FotoConvert, SharedVariables.apps.StrConn, item.id_grupo, ext))
                {
                    item.imagem = auxFoto.BitmapFrameToBitmapImage(FotoConvert, ext);
                    AtualizarAoSair = true;
                }
            }
        }

        /// <summary>
        /// Hides the context menu when no row is selected, so the image action always has a target.
        /// </summary>
        private void GridGrupoProd_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            classGrupoProd item = GridGrupoProd.SelectedItem as classGrupoProd;
            if (item == null)
            {
                menuGrupo.Visibility = Visibility.Hidden;
            }
            else
                menuGrupo.Visibility = Visibility.Visible;
        }
        #endregion



        private void edtUpDownQtdZeros_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            AjustaZerosDaReferencia();
        }

        /// <summary>
        /// Shows four numbers padded with qtd + 1 zeros. For example, a value of 2 builds the
        /// format "000", so 1 is shown as "001". A null value is first set to 0. The null checks
        /// cover a call that comes before the example text blocks exist, and any exception is
        /// ignored.
        /// </summary>
        private void AjustaZerosDaReferencia()
        {
            try
            {
                //----------------configurações dos exemplos de referencias---------------------------
                if (edtUpDownQtdZeros.Value == null)
                    edtUpDownQtdZeros.Value = 0;
                string strZeros = "0";
                int qtd = (int)edtUpDownQtdZeros.Value;
                for (int a = 0; a < qtd; a++)
                {
                    strZeros += "0";
                }
                if (txtExp1 != null) txtExp1.Text = 1.ToString(strZeros);
                if (txtExp2 != null) txtExp2.Text = 2.ToString(strZeros);
                if (txtExp3 != null) txtExp3.Text = 3.ToString(strZeros);
                if (txtExp4 != null) txtExp4.Text = 4.ToString(strZeros);
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Requires one of the two code-type boxes to be checked. Only chkCodEstru's state is
        /// stored, written as True or False, and the UPDATE has no WHERE clause, so it changes
        /// every row of config_gerais. On success it reloads the configuration and hides the panel.
        /// </summary>
        private async void btnOkConfigCodigo_Click(object sender, RoutedEventArgs e)
        {
            if (chkCodEstru.IsChecked == false && chkCodSeq.IsChecked == false)
            {
                MessageBox.Show("Você precisa escolher entre um tipo de código para poder salvar!", "SSL - Info"
                        , MessageBoxButton.OK
                        , MessageBoxImage.Asterisk);
                return;
            }
            if (edtUpDownQtdZeros.Value == null)
                edtUpDownQtdZeros.Value = 0.0M;

            int qtd = (int)edtUpDownQtdZeros.Value;
            if (await sql.ExcSql(SharedVariables.apps.StrConn,
                "UPDATE config_gerais set prod_cod_estruturado =" + chkCodEstru.IsChecked.ToString() +
                ", qtd_zeros_num_seq='" + qtd.ToString() + "';"))
            {
                BuscaConfiguracoes();
                gridConfigCodigo.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Leaving the box empty fills in the mask length plus 3: a mask of "AB" gives 5.
        /// </summary>
        private void NUDTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (NUDTextBox.Text.Equals(""))
            {
                NUDTextBox.Text = (edtMascara.Text.Length + 3).ToString();
            }
        }

        /// <summary>
        /// Passes AtualizarAoSair to the caller so it knows whether to refresh. Setting
        /// DialogResult throws when the window was not opened with ShowDialog, and that exception
        /// is swallowed.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                this.DialogResult = AtualizarAoSair;
            }
            catch (Exception)
            {
                
            }
        }

        private void cbxEstoqPadrao_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            
        }

        /// <summary>
        /// Keeps the NUD value at least as large as the mask length plus 3. A four-character mask
        /// such as "AB.1" raises anything below 7 to 7. The preview is refreshed afterwards.
        /// </summary>
        private void edtMascara_KeyUp(object sender, KeyEventArgs e)
        {
            if (edtMascara.Text.Length + 3 > Aux.StringToInt(NUDTextBox.Text))
            {
                NUDTextBox.Text = (edtMascara.Text.Length + 3).ToString();
            }
            CriaReferencia();
        }

        /// <summary>
        /// Builds three sample codes as the mask, then zeros, then 1, 2 or 3, so that each sample
        /// is as long as the NUD value. With mask "01." (3 characters) and NUD 6, 6 - 3 - 1 = 2
        /// zeros are added, giving "01.001". A negative count adds no zeros.
        /// </summary>
        private void CriaReferencia()
        {
            txtRef_1.Text  = edtMascara.Text;
            txtRef_2.Text  = edtMascara.Text;
            txtRef_3.Text  = edtMascara.Text;
            if (!NUDTextBox.Text.Equals(""))
            {
                for (int a = 0; a < (Aux.StringToInt(NUDTextBox.Text) - edtMascara.Text.Length-1); a++)
                {
                    txtRef_1.Text += "0";
                    txtRef_2.Text += "0";
                    txtRef_3.Text += "0";
                }
            }           
            txtRef_1.Text += "1";
            txtRef_2.Text += "2";
            txtRef_3.Text += "3";
        }
    }
}
