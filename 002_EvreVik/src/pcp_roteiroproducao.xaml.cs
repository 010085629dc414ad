/*
 * Shows a product's structure as a tree loaded from the database and lets the user build a
 * production route, an ordered list of process steps, for a node of that tree. Choosing a product
 * in btnBuscar_Click fills the tree through MontaTreeView and the chain add_filho_Nivel2 to
 * add_filho_Nivel6; each level loads its rows with its own SelectEstruturas and appends nodes to
 * the Nivel field of the level above. Every node label carries a Tag of the form
 * "id-T/F-id_estrutura", and the selection, context-menu and add handlers split it to get the
 * product id, whether the item has a structure, and the structure row id. Picking a line in
 * cbxLinha lists that line's processes minus those already in the route, and AddRoteiro,
 * ExcluirRoteio and the move handlers keep the two grids and the database in step. Habilitado
 * switches edit mode on and off, and InsertOrEdit ("I", "E" or empty) tells the OK and LostFocus
 * handlers whether edits are written back.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using EvreVik.Custom_Control;
using EvreVik.Relatorios;
using EvreVik.Selects;
using ViewModel;

namespace EvreVik
{
    /// <summary>
    /// Interação lógica para pcp_roteiroproducao.xaml
    /// </summary>
    public partial class pcp_RoteiroProducao : Window
    {
        /// <summary>
        /// Root node of the tree; MontaTreeView replaces it on every rebuild, and ExpandAllNodes
        /// and btnAtualizar_Click start from it.
        /// </summary>
        TreeViewItem NoPai = null;
        /// <summary>
        /// Nivel1 to Nivel6 each hold the node created last at their depth, and each
        /// add_filho_NivelN method appends to the field of the depth above. Tree building therefore
        /// depends on a subtree being finished before the next sibling at the same depth overwrites
        /// the field.
        /// </summary>
        TreeViewItem Nivel1 = null;
        TreeViewItem Nivel2 = null;
        TreeViewItem Nivel3 = null;
        TreeViewItem Nivel4 = null;
        TreeViewItem Nivel5 = null;
        TreeViewItem Nivel6 = null;
        TreeViewItem Nivel7 = null;
        /// <summary>
        /// Child holds the last leaf node created. getNode is the node last selected, clicked or
        /// right-clicked, and btnAdd_Click reads the target item from it rather than from
        /// tv.SelectedItem.
        /// </summary>
        TreeViewItem Child = null;
        TreeViewItem getNode = null;
        /// <summary>
        /// menu offers both opening the product record and opening the route detail. menuPasta
        /// offers only the detail and is given to folder nodes.
        /// </summary>
        ContextMenu menu = null;
        ContextMenu menuPasta = null;

        classFoto auxFoto = new classFoto();
        SelectsPCP s_pcp = new SelectsPCP();
        /// <summary>
        /// Reassigned by several handlers with the structure rows of the item they act on.
        /// </summary>
        public ObservableCollection<classEstrutura> ListEstrutura { get; set; }
        App app = Application.Current as App;
        private ClassUpdate Update = new ClassUpdate();
        private SelectProduto s_Prod = new SelectProduto();
        private SelectEstruturas s_Estru = new SelectEstruturas();

        private classAuxiliarTelas Aux = new classAuxiliarTelas();
        string StrCnn = "";
        /// <summary>
        /// Product code of the current node, taken as the text before the first '-' in the label;
        /// SalvarFoto_Click uses it as the file name.
        /// </summary>
        string RefCodeTreeview = "";
        /// <summary>
        /// Product id of the current node as a string, from field 0 of the label Tag; empty until a
        /// node has been read.
        /// </summary>
        string IdFilhoTreeview = "";
        /// <summary>
        /// True while edit mode is on. btnAtualizar_Click rebuilds the tree only when it is false,
        /// and btnCalc_Click opens the time picker only when it is true.
        /// </summary>
        bool HabilitaEdicao = false;
        /// <summary>
        /// When true, the LostFocus handlers of cbxHora and edtDescOperacao write every loaded
        /// route step to the database and then clear it.
        /// </summary>
        bool btnOKClick = false;
        /// <summary>
        /// Label colour saved just before selection paints it white, so tv_LostFocus can restore
        /// it.
        /// </summary>
        System.Windows.Media.Brush CorDaFonte = null;
        /// <summary>
        /// Last split label Tag: [0] product id, [1] "T" if the item has a structure and "F" if
        /// not, [2] structure row id.
        /// </summary>
        string[] ArrayTag = null;
        string[] ArrayTagIdPai = null;
        /// <summary>
        /// Product chosen in the search window; it is the root for rebuilding the tree and the
        /// product passed to the report.
        /// </summary>
        int Id_PaiPrincipal = 0;
        /// <summary>
        /// Structure row id of the current node, from field 2 of its Tag; root and product nodes
        /// built by CriaPainel callers with 0 carry 0.
        /// </summary>
        int id_estrutura = 0;
        /// <summary>
        /// Product id whose structure rows are loaded next, set from the node being opened or from
        /// the root.
        /// </summary>
        int ItemNaTabela = 0;
        /// <summary>
        /// Position of the next step in the route. AddRoteiro recomputes it from the highest
        /// id_seq in the route before saving.
        /// </summary>
        int Max_id_seq = 0;
        /// <summary>
        /// Id of the route step being edited; the LostFocus handlers fall back to it when the route
        /// grid has no selection.
        /// </summary>
        int ID_Edicao = 0;
        /// <summary>
        /// "I" after CarregaInfoPrimeiroNivel, "E" after btnEditar_Click, empty after saving or
        /// cancelling.
        /// </summary>
        string InsertOrEdit = "";

        /// <summary>
        /// Keeps the action, process and line panels hidden until a node is opened for a route,
        /// then builds the two context menus the tree nodes share.
        /// </summary>
        public pcp_RoteiroProducao()
        {
            InitializeComponent();
            gridBtnAcao.Visibility = System.Windows.Visibility.Hidden;
            GridProcessoProducao.Visibility = System.Windows.Visibility.Hidden;
            gridcbxLinha.Visibility = System.Windows.Visibility.Hidden;
            StrCnn = SharedVariables.apps.StrConn;
            ListEstrutura = new ObservableCollection<classEstrutura>();

            Image img = new Image();
            Image img1 = new Image();
            Image img2 = new Image();
            MenuItem mnAbrirCadastro = new MenuItem();
            mnAbrirCadastro.Cursor = Cursors.Hand;
            mnAbrirCadastro.Header = "Abrir cadastro deste item";
            // Relative pack-style URI into the Icons assembly's resources; the other icons below
            // follow the same form.
            img.Source = new BitmapImage(new Uri(@"/Icons;component/Imagens_16x16/produto_16x16.png", UriKind.Relative));
            mnAbrirCadastro.Icon = img;

            MenuItem mnAbrirDetalhe = new MenuItem();
            mnAbrirDetalhe.Cursor = Cursors.Hand;
            mnAbrirDetalhe.Header = "Abrir detalhe deste item";
            img1.Source = new BitmapImage(new Uri(@"/Icons;component/Imagens_16x16/arrow-right-end_16x16.png", UriKind.Relative));
            mnAbrirDetalhe.Icon = img1;

            mnAbrirCadastro.Click += MenuAbrirCadasto_Click;
            mnAbrirDetalhe.Click += MenuAbrirDetalhe_Click;

            menu = new ContextMenu();
            menu.Items.Add(mnAbrirCadastro);
            menu.Items.Add(mnAbrirDetalhe);
            menu.Cursor = Cursors.Hand;

            Image img3 = new Image();
            Image img4 = new Image();
            Image img5 = new Image();
            Image img6 = new Image();

            MenuItem mnAbrirDetalheFolder = new MenuItem();
            mnAbrirDetalheFolder.Cursor = Cursors.Hand;
            mnAbrirDetalheFolder.Header = "Abrir detalhe deste item";
            img4.Source = new BitmapImage(new Uri(@"/Icons;component/Imagens_16x16/arrow-right-end_16x16.png", UriKind.Relative));
            mnAbrirDetalheFolder.Icon = img4;
            // Both detail entries use MenuAbrirDetalhe_Click, which finds its node through the
            // context menu's PlacementTarget, so one handler serves either menu.
            mnAbrirDetalheFolder.Click += MenuAbrirDetalhe_Click;

            menuPasta = new ContextMenu();
            menuPasta.Items.Add(mnAbrirDetalheFolder);
            // Inicializa raises the search button's click once the window has been constructed.
            Inicializa();

        }

        /// <summary>
        /// A background thread only queues a delegate on the UI dispatcher, so the raised click
        /// runs on the UI thread. Because the constructor itself is running on that thread, the
        /// queued delegate can only run after the constructor has returned.
        /// </summary>
        private async void Inicializa()
        {
            new Thread(new ThreadStart(delegate
            {
                Thread.CurrentThread.IsBackground = true;
                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate
                {
                    // Raising ClickEvent directly runs whatever Click handler the XAML attaches to
                    // btnPesquisa, just as a user click would.
                    btnPesquisa.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Button.ClickEvent));


                }));
            })).Start();

        }

        /// <summary>
        /// Replaces every level field with a fresh, detached item so that a rebuild never appends
        /// to nodes left over from the previous tree.
        /// </summary>
        private void Limpar()
        {
            NoPai = new TreeViewItem();
            Nivel1 = new TreeViewItem();
            Nivel2 = new TreeViewItem();
            Nivel3 = new TreeViewItem();
            Nivel4 = new TreeViewItem();
            Nivel5 = new TreeViewItem();
            Nivel6 = new TreeViewItem();
            Nivel7 = new TreeViewItem();
        }

        /// <summary>
        /// Builds a node header from an icon and a label. The label is red for an invalid item;
        /// otherwise it is blue when the item has a structure and gray when it does not. The Tag
        /// joins id, T/F and structure id with '-': ID 42, ContemEstrutura true and id_estrutura 7
        /// give "42-T-7". Every handler that splits a Tag on '-' depends on this order.
        /// </summary>
        private StackPanel CriaPainel(string imagePath, string Descricao, int id_estrutura, int ID, bool ContemEstrutura, bool Pasta, bool Valido)
        {
            StackPanel aux = new StackPanel();
            aux.Orientation = Orientation.Horizontal;

            Image img = new Image();
            img.Height = 16;
            img.Tag = ID.ToString();
            // A folder always shows the folder icon, whatever path the caller passed. The bold
            // check further down therefore sees the folder path.
            if(Pasta)
                imagePath = "/Icons;component/Imagens_16x16/Folder/orange-folder.png";

            img.Source = new BitmapImage(new Uri(imagePath, UriKind.RelativeOrAbsolute));

            Label lblDesc = new Label();
            lblDesc.Content = Descricao;
            if (!Valido)
                lblDesc.Foreground = Brushes.Red;
            else
            {
                if (ContemEstrutura)
                    lblDesc.Foreground = Brushes.Blue;
                else
                    lblDesc.Foreground = Brushes.Gray;
            }

            // Only headers built with the unidade16 icon and not as folders are shown in bold.
            if (imagePath.Equals("/Icons;component/Imagens_16x16/unidade16.png"))
            {
                lblDesc.FontWeight = FontWeights.Bold;
            }

            string cont = ContemEstrutura ? "T" : "F";
            lblDesc.Tag = ID.ToString() + "-"+cont + "-" + id_estrutura.ToString();

            aux.Children.Add(img);
            aux.Children.Add(lblDesc);

            return aux;
        }

        /// <summary>
        /// Opens the product record modally. MenuAbrirCadasto_Click sets id_produto beforehand, and
        /// it is reset to 0 whichever way the dialog closes so later screens do not pick it up.
        /// </summary>
        private void AbreCadastro()
        {
            cad_produto window = new cad_produto();
            window.Owner = this.Owner;
            Nullable<bool> result = window.ShowDialog();
            if (result == true)
            {
                SharedVariables.apps.id_produto = 0;
            }else
            {
                SharedVariables.apps.id_produto = 0;
            }
        }
        /// <summary>
        /// Finds the right-clicked node and looks for a label whose Tag id equals IdFilhoTreeview,
        /// the id of the node read last. Only a match sets id_produto; without one the record
        /// window still opens, with id_produto left as it was.
        /// </summary>
        private void MenuAbrirCadasto_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = (MenuItem)sender;
            ContextMenu contextMenu = (ContextMenu)menuItem.Parent;
            TreeViewItem item = (TreeViewItem)contextMenu.PlacementTarget;

            ArrayTag = null;
            foreach (Label x in FindVisualChildren<Label>(item))
            {

                ArrayTag = x.Tag.ToString().Split('-');
                if (ArrayTag[0].Equals(IdFilhoTreeview))
                {
                    SharedVariables.apps.id_produto = Aux.StringToInt(ArrayTag[0]);
                    break;
                }
            }
            AbreCadastro();
        }
        /// <summary>
        /// Loads the route of the right-clicked node. The first label found gives the ids; an item
        /// whose Tag says "F" is refused. Otherwise the route steps for the product and structure
        /// id fill GridProcessoRoteiro, steps saved without a structure id are backfilled in the
        /// background, and the header fields show the item's code and description. Finally, the
        /// structure rows of the item are loaded into ListEstrutura.
        /// </summary>
        private async void MenuAbrirDetalhe_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = (MenuItem)sender;
            ContextMenu contextMenu = (ContextMenu)menuItem.Parent;
            TreeViewItem item = (TreeViewItem)contextMenu.PlacementTarget;

            getNode = (TreeViewItem)contextMenu.PlacementTarget;

            ArrayTag = null;
            string ID = "";
            foreach (Label x in FindVisualChildren<Label>(item))
            {
                string Texto = x.Content.ToString();
                // Content has the form "code - description" and is split on every '-'. A code or
                // description that itself contains '-' therefore shifts the fields: "AB-1 - Eixo"
                // yields "AB" as the code.
                string[] Array = Texto.Split('-');
               
                ArrayTag = x.Tag.ToString().Split('-');
                IdFilhoTreeview = ArrayTag[0];
                id_estrutura = Aux.StringToInt(ArrayTag[2]);
                if (ArrayTag[1].Equals("F"))
                {
                    MessageBox.Show("Matéria Prima não pode ter um Roteiro de Fabricação.\r\n\r\nO item " + x.Content.ToString() + "\r\nNão possui um detalhe para poder ser visualizado!",
                        "PRIRORA - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }



                // The count check below reads s_pcp.ListProcessosRoteiro, which this call fills as
                // well as returning it for the grid.
                GridProcessoRoteiro.ItemsSource = await s_pcp.ListaProcessosRoteiro(SharedVariables.apps.StrConn, Aux.StringToInt(IdFilhoTreeview), id_estrutura);
                if (s_pcp.ListProcessosRoteiro.Count > 0)
                {
                    Max_id_seq = s_pcp.ListProcessosRoteiro.Max(p => Max_id_seq);
                    // The image tags hold state strings; here "A" marks editing as available
                    // because the route has steps.
                    imgEditar.Tag = "A";
                }
                else
                {
                    Max_id_seq = 1;
                }


                try
                {
                    // Not awaited: the thread starts and the handler carries on, so the grid may
                    // show steps before their rows are updated. The surrounding catch only sees
                    // errors raised while creating or starting the thread.
                    new Thread(new ThreadStart(async delegate
                    {
                        Thread.CurrentThread.IsBackground = true;
                        
                        foreach (var roteiro in s_pcp.ListProcessosRoteiro)
                        {
                            // Acts only when the node has a structure id and the loaded step has
                            // none. The SQL additionally requires the stored id_estrutura to be
                            // null.
                            if (roteiro.id_estrutura == 0 && id_estrutura > 0)
                                await Update.ExcSql(SharedVariables.apps.StrConn, "update pcp_roteiro_producao set id_estrutura='"
                                    + id_estrutura.ToString() + "' where id='" + roteiro.id.ToString() + "' and id_estrutura is null;");
                        }
                        
                    })).Start();
                }
                catch (Exception)
                {
                    
                }
                RefCodeTreeview = Array[0].Trim();
                edtCodProd.Text = RefCodeTreeview;
                edtDescProd.Text = Array[1].Trim();

                // Clears the line and description fields left from a previous node and hides the
                // line picker, so nothing from the earlier selection stays in view.
                edtNomeLinha.Text = "";
                edtDescOperacao.Document.Blocks.Clear();
                gridcbxLinha.Visibility = System.Windows.Visibility.Hidden;

                // IdFilhoTreeview was assigned from ArrayTag[0] a few lines above, so this matches
                // and the loop stops after the first label.
                if (ArrayTag[0].Equals(IdFilhoTreeview))
                {
                    ID = ArrayTag[0];
                    ItemNaTabela = Aux.StringToInt(ID);
                    break;
                }
            }

            // If no label was found, ID stays empty and that empty id is what gets queried.
            SelectEstruturas s_N1_1 = new SelectEstruturas();
            ListEstrutura = await s_N1_1.ListaEstrutura(SharedVariables.apps.StrConn, ID, "IDs");
        }

        /// <summary>
        /// Opens the product search set up for structures. On OK, the first product in app.Produto
        /// becomes the root, the tree is rebuilt for it and the detail fields are cleared. Printing
        /// is enabled after OK even when no product came back.
        /// </summary>
        private void btnBuscar_Click(object sender, RoutedEventArgs e)
        {


            Tabela_Produto windows = new Tabela_Produto();
            windows.Owner = this.Owner;
            windows.Width = 800;
            windows.Height = 400;
            windows.btnOk.Visibility = Visibility.Visible;
            windows.ResizeMode = ResizeMode.NoResize;
            windows.DefineTipoTelaChamada("ESTRUTURA");
            windows.mnEstruProd.Visibility = Visibility.Hidden;
            windows.BuscaApenasMateriaPrima("E");


            Nullable<bool> result = windows.ShowDialog();
            if (result == true)
            {
                foreach (classProduto item in app.Produto)
                {
                    Id_PaiPrincipal = item.id_prod;
                    MontaTreeView(item.id_prod.ToString());
                    edtDescProd.Text = "";
                    edtCodProd.Text = "";
                    edtDescOperacao.Document.Blocks.Clear();
                    edtNomeLinha.Text = "";
                    imgAdd.Tag = "A";
                    break;
                }
                imgImprimir.Tag = "A";

            }

        }

        /// <summary>
        /// Recurses depth-first, expanding each child after its own descendants; entries that are
        /// not TreeViewItem are skipped. The root passed in is not expanded here, but MontaTreeView
        /// already sets NoPai.IsExpanded.
        /// </summary>
        private void ExpandAllNodes(TreeViewItem rootItem)
        {
            foreach (object obj in rootItem.Items)
            {

                TreeViewItem childItem = obj as TreeViewItem;
                if (childItem != null)
                {
                    ExpandAllNodes(childItem);
                    childItem.IsExpanded = true;
                }
            }
        }

        /// <summary>
        /// Rebuilds the tree for one product. It loads that product's structure rows and the
        /// product row, creates the root node, then adds one node per valid structure row,
        /// recursing through add_filho_Nivel2 for rows that have their own structure. Being async
        /// void, it returns to its caller at the first await, before the tree exists.
        /// </summary>
        private async void MontaTreeView(string Id_Pai)
        {

            ListEstrutura = await s_Estru.ListaEstrutura(SharedVariables.apps.StrConn, Id_Pai, "IDs");
            ItemNaTabela = Convert.ToInt32(Id_Pai);
            Limpar();
            // The old tree is cleared before the new root is added, so only one root is ever
            // shown.
            tv.Items.Clear();
            NoPai = new TreeViewItem();
            NoPai.IsExpanded = true;

            // Fills s_Prod.ListProduto with the product row used for the root header.
            await s_Prod.ListaProduto(SharedVariables.apps.StrConn, Id_Pai, "ID", 0, false);

            foreach (classProduto cp in s_Prod.ListProduto)
            {
                // A product with id_grupo -1 is shown as a folder and gets the detail-only menu;
                // any other gets the unit icon and the full menu. In both cases the header is
                // given structure id 0.
                if (cp.id_grupo == -1)
                {
                    NoPai.Foreground = Brushes.Red;
                    NoPai.Header = CriaPainel("/Icons;component/Imagens_16x16/Folder/orange-folder.png", cp.codigo + " - " + cp.descricao, 0, cp.id_prod, true, true, true);
                    NoPai.ContextMenu = menuPasta;
                }
                else
                {
                    NoPai.Header = CriaPainel("/Icons;component/Imagens_16x16/unidade16.png", cp.codigo + " - " + cp.descricao, 0, cp.id_prod, cp.contem_estrutura, false, true);
                    NoPai.ContextMenu = menu;
                }
                tv.Items.Add(NoPai);
                getNode = NoPai;
                // Only the first product row becomes the root.
                break;
            }

            // Reads s_Estru.ListEstrutura, which the call at the top of this method filled; rows
            // whose item_valido is false never get a node.
            foreach (classEstrutura N1 in s_Estru.ListEstrutura.Where(x => x.item_valido))
            {
                if (N1.contem_estrutura)
                {
                    Nivel1 = new TreeViewItem();
                    if (N1.pasta)
                        Nivel1.ContextMenu = menuPasta;
                    else
                        Nivel1.ContextMenu = menu;

                    Nivel1.Header = CriaPainel(N1.img_contem_estrutura, N1.cod_prod + " - " + N1.descricao, N1.id, N1.id_prod, N1.contem_estrutura, N1.pasta, N1.item_valido);
                    NoPai.Items.Add(Nivel1);

                    // Awaiting keeps Nivel1 pointing at this node while its descendants are
                    // appended, before the next sibling replaces it.
                    await add_filho_Nivel2(N1.id_prod.ToString());
                }
                else
                {
                    Child = new TreeViewItem();
                    if (N1.pasta)
                        Child.ContextMenu = menuPasta;
                    else
                        Child.ContextMenu = menu;

                    Child.Header = CriaPainel("/Icons;component/Imagens_16x16/Folder/folha16x16cz.png", N1.cod_prod + " - " + N1.descricao, N1.id, N1.id_prod, N1.contem_estrutura, N1.pasta, N1.item_valido);
                    NoPai.Items.Add(Child);
                }


            }
        }

        /// <summary>
        /// Builds depth 2 under the current Nivel1, following the same pattern as MontaTreeView. A
        /// local SelectEstruturas is used so nested calls cannot replace the list being iterated.
        /// TemFilhos records whether any valid row was found, and the method always returns true.
        /// </summary>
        private async Task<bool> add_filho_Nivel2(string id_prod)
        {
            bool TemFilhos = false;
            SelectEstruturas s_N1 = new SelectEstruturas();
            await s_N1.ListaEstrutura(SharedVariables.apps.StrConn, id_prod, "IDs");

            foreach (classEstrutura N1 in s_N1.ListEstrutura.Where(x => x.item_valido))

            {
                TemFilhos = true;
                if (N1.contem_estrutura)
                {
                    Nivel2 = new TreeViewItem();
                    Nivel2.Header = CriaPainel(N1.img_contem_estrutura, N1.cod_prod + " - " + N1.descricao, N1.id, N1.id_prod, N1.contem_estrutura, N1.pasta, N1.item_valido);
                    if (N1.pasta)
                        Nivel2.ContextMenu = menuPasta;
                    else
                        Nivel2.ContextMenu = menu;

                    // Appends to Nivel1, which is whatever node MontaTreeView created just before
                    // awaiting this call.
                    Nivel1.Items.Add(Nivel2);

                    await add_filho_Nivel3(N1.id_prod.ToString());
                }
                else
                {
                    Child = new TreeViewItem();
                    Child.Header = CriaPainel("/Icons;component/Imagens_16x16/Folder/folha16x16cz.png", N1.cod_prod + " - " + N1.descricao, N1.id, N1.id_prod, N1.contem_estrutura, N1.pasta, N1.item_valido);
                    if (N1.pasta)
                        Child.ContextMenu = menuPasta;
                    else
                        Child.ContextMenu = menu;

                    Nivel1.Items.Add(Child);
                }
            }

            if (!TemFilhos)
            {
                await s_Prod.ListaProduto(SharedVariables.apps.StrConn, id_prod, "TODOS_ID", 0, false);

                foreach (classProduto cp in s_Prod.ListProduto)
                {
                    Nivel2 = new TreeViewItem();

                    if (cp.id_grupo == -1)
                    {
                        Nivel2.Header = CriaPainel("/Icons;component/Imagens_16x16/Folder/orange-folder.png", cp.codigo + " - " + cp.descricao, 0, cp.id_prod, true, true, true);
                        Nivel2.ContextMenu = menuPasta;
                    }
                    else
                    {
                        Nivel2.Header = CriaPainel("/Icons;component/Imagens_16x16/unidade16.png", cp.codigo + " - " + cp.descricao, 0, cp.id_prod, false, false, true);
                        Nivel2.ContextMenu = menu;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Builds depth 3 under the current Nivel2 in the same way, awaiting add_filho_Nivel4 for
        /// each row that has a structure.
        /// </summary>
        private async Task<bool> add_filho_Nivel3(string id_prod)
        {
            bool TemFilhos = false;
            SelectEstruturas s_N1 = new SelectEstruturas();
            await s_N1.ListaEstrutura(SharedVariables.apps.StrConn, id_prod, "IDs");

            foreach (classEstrutura N1 in s_N1.ListEstrutura.Where(x => x.item_valido))
            {
                TemFilhos = true;
                if (N1.contem_estrutura)
                {
                    Nivel3 = new TreeViewItem();
                    Nivel3.Header = CriaPainel(N1.img_contem_estrutura, N1.cod_prod + " - " + N1.descricao, N1.id, N1.id_prod, N1.contem_estrutura, N1.pasta, N1.item_valido);
                    if (N1.pasta)
                        Nivel3.ContextMenu = menuPasta;
                    else
                        Nivel3.ContextMenu = menu;

                    Nivel2.Items.Add(Nivel3);

                    await add_filho_Nivel4(N1.id_prod.ToString());
                }
                else
                {
                    Child = new TreeViewItem();
                    Child.Header = CriaPainel("/Icons;component/Imagens_16x16/Folder/folha16x16cz.png", N1.cod_prod + " - " + N1.descricao, N1.id, N1.id_prod, N1.contem_estrutura, N1.pasta, N1.item_valido);
                    if (N1.pasta)
                        Child.ContextMenu = menuPasta;
                    else
                        Child.ContextMenu = menu;

                    Nivel2.Items.Add(Child);
                }
            }

            if (!TemFilhos)
            {
                await s_Prod.ListaProduto(SharedVariables.apps.StrConn, id_prod, "TODOS_ID", 0, false);

                foreach (classProduto cp in s_Prod.ListProduto)
                {
                    Nivel3 = new TreeViewItem();

                    if (cp.id_grupo == -1)
                    {
                        Nivel3.Header = CriaPainel("/Icons;component/Imagens_16x16/Folder/orange-folder.png", cp.codigo + " - " + cp.descricao, 0, cp.id_prod, true, true, true);
                        Nivel3.ContextMenu = menuPasta;
                    }
                    else
                    {
                        Nivel3.Header = CriaPainel("/Icons;component/Imagens_16x16/unidade16.png", cp.codigo + " - " + cp.descricao, 0, cp.id_prod, false, false, true);
                        Nivel3.ContextMenu = menu;
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Builds depth 4 under the current Nivel3 in the same way, awaiting add_filho_Nivel5 for
        /// rows that have a structure.
        /// </summary>
        private async Task<bool> add_filho_Nivel4(string id_prod)
        {
            SelectEstruturas s_N1 = new SelectEstruturas();
            bool TemFilhos = false;
            await s_N1.ListaEstrutura(SharedVariables.apps.StrConn, id_prod, "IDs");
            foreach (classEstrutura N1 in s_N1.ListEstrutura.Where(x => x.item_valido))
            {
                TemFilhos = true;
                if (N1.contem_estrutura)
                {
                    Nivel4 = new TreeViewItem();
                    Nivel4.Header = CriaPainel(N1.img_contem_estrutura, N1.cod_prod + " - " + N1.descricao, N1.id, N1.id_prod, N1.contem_estrutura, N1.pasta, N1.item_valido);
                    if (N1.pasta)
                        Nivel4.ContextMenu = menuPasta;
                    else
                        Nivel4.ContextMenu = menu;

                    Nivel3.Items.Add(Nivel4);

                    await add_filho_Nivel5(N1.id_prod.ToString());
                }
                else
                {
                    Child = new TreeViewItem();
                    Child.Header = CriaPainel("/Icons;component/Imagens_16x16/Folder/folha16x16cz.png", N1.cod_prod + " - " + N1.descricao, N1.id, N1.id_prod, N1.contem_estrutura, N1.pasta, N1.item_valido);
                    if (N1.pasta)
                        Child.ContextMenu = menuPasta;
                    else
                        Child.ContextMenu = menu;

                    Nivel3.Items.Add(Child);
                }
            }

            if (!TemFilhos)
            {
                await s_Prod.ListaProduto(SharedVariables.apps.StrConn, id_prod, "TODOS_ID", 0, false);

                foreach (classProduto cp in s_Prod.ListProduto)
                {
                    Nivel4 = new TreeViewItem();

                    if (cp.id_grupo == -1)
                    {
                        Nivel4.Header = CriaPainel("/Icons;component/Imagens_16x16/Folder/orange-folder.png", cp.codigo + " - " + cp.descricao, 0, cp.id_prod, true, true, true);
                        Nivel4.ContextMenu = menuPasta;
                    }
                    else
                    {
                        Nivel4.Header = CriaPainel("/Icons;component/Imagens_16x16/unidade16.png", cp.codigo + " - " + cp.descricao, 0, cp.id_prod, false, false, true);
                        Nivel4.ContextMenu = menu;
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Builds depth 5 under the current Nivel4 in the same way, awaiting add_filho_Nivel6 for
        /// rows that have a structure.
        /// </summary>
        private async Task<bool> add_filho_Nivel5(string id_prod)
        {
            SelectEstruturas s_N1 = new SelectEstruturas();
            bool TemFilhos = false;
            await s_N1.ListaEstrutura(SharedVariables.apps.StrConn, id_prod, "IDs");
            foreach (classEstrutura N1 in s_N1.ListEstrutura.Where(x => x.item_valido))
            {
                TemFilhos = true;
                if (N1.contem_estrutura)
                {
                    Nivel5 = new TreeViewItem();
                    Nivel5.Header = CriaPainel(N1.img_contem_estrutura, N1.cod_prod + " - " + N1.descricao, N1.id, N1.id_prod, N1.contem_estrutura, N1.pasta, N1.item_valido);
                    if (N1.pasta)
                        Nivel5.ContextMenu = menuPasta;
                    else
                        Nivel5.ContextMenu = menu;

                    Nivel4.Items.Add(Nivel5);

                    await add_filho_Nivel6(N1.id_prod.ToString());
                }
                else
                {
                    Child = new TreeViewItem();
                    Child.Header = CriaPainel("/Icons;component/Imagens_16x16/Folder/folha16x16cz.png", N1.cod_prod + " - " + N1.descricao, N1.id, N1.id_prod, N1.contem_estrutura, N1.pasta, N1.item_valido);
                    if (N1.pasta)
                        Child.ContextMenu = menuPasta;
                    else
                        Child.ContextMenu = menu;

                    Nivel4.Items.Add(Child);
                }
            }

            if (!TemFilhos)
            {
                await s_Prod.ListaProduto(SharedVariables.apps.StrConn, id_prod, "TODOS_ID", 0, false);

                foreach (classProduto cp in s_Prod.ListProduto)
                {
                    Nivel5 = new TreeViewItem();

                    if (cp.id_grupo == -1)
                    {
                        Nivel5.Header = CriaPainel("/Icons;component/Imagens_16x16/Folder/orange-folder.png", cp.codigo + " - " + cp.descricao, 0, cp.id_prod, true, true, true);
                        Nivel5.ContextMenu = menuPasta;
                    }
                    else
                    {
                        Nivel5.Header = CriaPainel("/Icons;component/Imagens_16x16/unidade16.png", cp.codigo + " - " + cp.descricao, 0, cp.id_prod, false, false, true);
                        Nivel5.ContextMenu = menu;
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Deepest level: only valid rows without their own structure get a node, appended under
        /// the current Nivel5.
        /// </summary>
        private async Task<bool> add_filho_Nivel6(string id_prod)
        {
            SelectEstruturas s_N1 = new SelectEstruturas();
            await s_N1.ListaEstrutura(SharedVariables.apps.StrConn, id_prod, "IDs");
            foreach (classEstrutura N1 in s_N1.ListEstrutura.Where(x => x.item_valido))
            {

                if (N1.contem_estrutura)
                {
                }
                else
                {
                    Child = new TreeViewItem();
                    Child.Header = CriaPainel("/Icons;component/Imagens_16x16/folha16x16cz.png", N1.cod_prod + " - " + N1.descricao, N1.id, N1.id_prod, N1.contem_estrutura, N1.pasta, N1.item_valido);
                    if (N1.pasta)
                        Child.ContextMenu = menuPasta;
                    else
                        Child.ContextMenu = menu;


                    Nivel5.Items.Add(Child);
                }
            }
            return true;
        }

        /// <summary>
        /// On selection, resets horizontal scrolling, records the parent's Tag, and saves the label
        /// colour before painting it white. It then takes code, Tag and product id from the first
        /// label and loads the photo for IdFilhoTreeview.
        /// </summary>
        private void tv_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            int aux = 0;
            TreeView tree = sender as TreeView;
            // The TreeView template must contain a part named "_tv_scrollviewer_"; FindName
            // returns null otherwise, and the next line would throw.
            var scrollViewer = tv.Template.FindName("_tv_scrollviewer_", tv) as ScrollViewer;
            scrollViewer.ScrollToHorizontalOffset(0);
            if (tree.SelectedValue != null)
            {

                aux++;
                TreeViewItem selectedItem = tree.SelectedItem as TreeViewItem;

                getNode = tree.SelectedItem as TreeViewItem;

                #region Id Pai
                ArrayTagIdPai = null;
                if (selectedItem != null)
                {
                    // For a top-level node the parent is the TreeView itself, so the first label
                    // found belongs to the tree's content rather than to a parent node.
                    ItemsControl parentItem = ItemsControl.ItemsControlFromItemContainer(selectedItem);
                    if (parentItem != null)
                    {
                        foreach (Label x in FindVisualChildren<Label>(parentItem))
                        {


                            ArrayTagIdPai = x.Tag.ToString().Split('-');
                            break;
                        }
                    }
                }

                #endregion

                foreach (Label x in FindVisualChildren<Label>(selectedItem))
                {
                    string Texto = x.Content.ToString();
                    CorDaFonte = x.Foreground;
                    x.Foreground = Brushes.White;
                    string[] ArrayFind = Texto.Split('-');
                    RefCodeTreeview = ArrayFind[0].Trim();
                    ArrayTag = x.Tag.ToString().Split('-');
                    IdFilhoTreeview = ArrayTag[0];


                    break;
                }

                // aux ends as 1 plus the number of TreeViewItem ancestors: a node under the root
                // gives 2, a node under a Nivel1 gives 3.
                ItemsControl currentContainer = ItemsControl.ItemsControlFromItemContainer(selectedItem);

                for (; currentContainer != null && currentContainer.GetType() == typeof(TreeViewItem);
                    currentContainer = ItemsControl.ItemsControlFromItemContainer(currentContainer))
                {
                    aux++;
                }
                string AuxNivel = aux.ToString();
            }
            CarregaFoto(Convert.ToInt32(IdFilhoTreeview));
        }

        /// <summary>
        /// A background thread queues the load on the UI dispatcher, where the async delegate
        /// awaits the stored photo for the given product id. When no photo comes back, the
        /// placeholder image is shown instead.
        /// </summary>
        private void CarregaFoto(int IdFilhoTreeview)
        {
            new Thread(new ThreadStart(delegate
            {
                Thread.CurrentThread.IsBackground = true;
                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(async delegate
                {
                    myFoto.Source = await auxFoto.SelectFoto(IdFilhoTreeview, SharedVariables.apps.StrConn);
                    if (myFoto.Source == null)
                    {
                        myFoto.Source = new BitmapImage(new Uri(@"/Icons;component/ImagensComum/semfoto.png", UriKind.Relative));

                    }
                }));
            })).Start();
        }

        /// <summary>
        /// On double-click, paints the label white, updates the code, Tag and id fields, and loads
        /// the structure rows of the item by its product code ("CODIGO") rather than by id.
        /// </summary>
        private async void tv_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            TreeView tree = sender as TreeView;
            if (tree.SelectedValue != null)
            {
                getNode = tree.SelectedItem as TreeViewItem;

                SelectEstruturas s_N1 = new SelectEstruturas();
                foreach (Label x in FindVisualChildren<Label>(getNode))
                {
                    string Texto = x.Content.ToString();
                    x.Foreground = Brushes.White;
                    string[] ArrayFind = Texto.Split('-');
                    RefCodeTreeview = ArrayFind[0].Trim();
                    ArrayTag = x.Tag.ToString().Split('-');
                    IdFilhoTreeview = ArrayTag[0];


                    ListEstrutura = await s_N1.ListaEstrutura(SharedVariables.apps.StrConn, ArrayFind[0].Trim(), "CODIGO");

                    break;
                }
            }
        }

        /// <summary>
        /// Restores the colour saved at selection. A saved colour of opaque white ("#FFFFFFFF", the
        /// ARGB form a SolidColorBrush gives from ToString) means the label was already white when
        /// selected, so blue is used instead.
        /// </summary>
        private void tv_LostFocus(object sender, RoutedEventArgs e)
        {
            TreeView tree = sender as TreeView;
            if (tree.SelectedValue != null)
            {
                TreeViewItem selectedItem = tree.SelectedItem as TreeViewItem;
                foreach (Label x in FindVisualChildren<Label>(selectedItem))
                {
                    string aux = CorDaFonte.ToString();
                    int Valido = Convert.ToInt32(ArrayTag[0]);
                    if (aux.Equals("#FFFFFFFF"))
                    {
                        x.Foreground = Brushes.Blue;
                        break;
                    }
                    x.Foreground = CorDaFonte;
                    break;
                }
            }
        }
        /// <summary>
        /// Mouse-up repaints the selected label white and makes that node the target for
        /// btnAdd_Click, then resets the horizontal scroll as selection does.
        /// </summary>
        private void tv_MouseUp(object sender, MouseButtonEventArgs e)
        {
            TreeView tree = sender as TreeView;
            if (tree.SelectedValue != null)
            {
                TreeViewItem selectedItem = tree.SelectedItem as TreeViewItem;
                getNode = tree.SelectedItem as TreeViewItem;
                foreach (Label x in FindVisualChildren<Label>(selectedItem))
                {
                    x.Foreground = Brushes.White;
                    break;
                }
            }

            var scrollViewer = tv.Template.FindName("_tv_scrollviewer_", tv) as ScrollViewer;
            scrollViewer.ScrollToHorizontalOffset(0);
        }

        /// <summary>
        /// Walks the visual tree lazily and depth-first, yielding each matching child before that
        /// child's descendants; a null root yields nothing. Every child is cast to
        /// FrameworkElement, so the walk expects a visual tree made only of FrameworkElements.
        /// </summary>
        public static IEnumerable<T> FindVisualChildren<T>(System.Windows.FrameworkElement depObj) where T : System.Windows.FrameworkElement
        {
            if (depObj != null)
            {
                for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    System.Windows.FrameworkElement child = (System.Windows.FrameworkElement)System.Windows.Media.VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T)
                    {
                        yield return (T)child;
                    }

                    foreach (T childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }
        private void AddItem_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Opens the route of getNode for adding steps. It needs a selected node whose last read
        /// Tag says "T". It re-reads the first label of getNode, loads that item's route, then
        /// switches the window into insert mode through CarregaInfoPrimeiroNivel.
        /// </summary>
        private async void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            if (tv.SelectedItem == null)
            {
                MessageBox.Show("Para poder incluir um Roteiro selecione um item na Árvore de Estrutura.", "PRIRORA - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            if (ArrayTag[1].Equals("F"))
            {
                MessageBox.Show("Materia prima não pode conter um Roteiro.", "PRIRORA - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;

            }
            // ArrayTag is cleared and rebuilt from getNode, which can differ from the selected
            // item after a right-click. That is also why the "F" check is repeated inside the
            // loop.
            ArrayTag = null;
            TreeViewItem item = getNode;
            string ID = "";

            foreach (Label x in FindVisualChildren<Label>(item))
            {
                string Texto = x.Content.ToString();
                string[] Array = Texto.Split('-');
                RefCodeTreeview = Array[0].Trim();
                edtCodProd.Text = RefCodeTreeview;
                edtDescProd.Text = Array[1].Trim();

                ArrayTag = x.Tag.ToString().Split('-');
                IdFilhoTreeview = ArrayTag[0];
                id_estrutura = Aux.StringToInt(ArrayTag[2]);

                GridProcessoRoteiro.ItemsSource = await s_pcp.ListaProcessosRoteiro(SharedVariables.apps.StrConn, Convert.ToInt32(IdFilhoTreeview), id_estrutura);
                if(s_pcp.ListProcessosRoteiro.Count > 0)
                    Max_id_seq = s_pcp.ListProcessosRoteiro.Max(p => Max_id_seq);
                else
                    Max_id_seq = 1;

                if (ArrayTag[1].Equals("F"))
                {
                    MessageBox.Show("O item " + x.Content.ToString() + "\r\n\r\nNão possui um detalhe para poder ser visualizado!",
                        "PRIRORA - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }

                if (ArrayTag[0].Equals(IdFilhoTreeview))
                {
                    ID = ArrayTag[0];
                    ItemNaTabela = Convert.ToInt32(ID);
                    break;
                }
            }

            CarregaInfoPrimeiroNivel();


        }

        /// <summary>
        /// Reloads the structure of ItemNaTabela, enters edit mode and shows the process grid and
        /// line picker, with the description and time panels hidden, in insert mode "I". Being
        /// async void, callers go on before any of this has happened.
        /// </summary>
        public async void CarregaInfoPrimeiroNivel()
        {
            SelectEstruturas s_N1 = new SelectEstruturas();
            ListEstrutura = await s_N1.ListaEstrutura(SharedVariables.apps.StrConn, ItemNaTabela.ToString(), "IDs");

            HabilitaEdicao = true;
            Habilitado(HabilitaEdicao);
            gridDescoperacao.Visibility = Visibility.Hidden;
            gridHora.Visibility = Visibility.Hidden;
            GridProcessoProducao.Visibility = Visibility.Visible;
            gridcbxLinha.Visibility = Visibility.Visible;
            gridBtnAcao.Visibility = Visibility.Visible;
            imgAdd.Tag = "D";
            imgOk.Tag = "A";
            InsertOrEdit = "I";
        }
        /// <summary>
        /// Needs a step selected in the route grid. Records its id and enters edit mode "E" with
        /// the description and time panels visible.
        /// </summary>
        private void btnEditar_Click(object sender, RoutedEventArgs e)
        {

            classProcessosRoteiro item = GridProcessoRoteiro.SelectedItem as classProcessosRoteiro;
            if (item == null)
            {
                MessageBox.Show("Escolha um item na tabela abaixo para poder editar!", "PRIRORA - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            
            
            ID_Edicao = item.id;
            HabilitaEdicao = true;
            Habilitado(HabilitaEdicao);
            gridDescoperacao.Visibility = Visibility.Visible;
            gridHora.Visibility = Visibility.Visible;
            InsertOrEdit = "E";
        }

        /// <summary>
        /// In edit mode "E", writes the description and time of every loaded route step, not only
        /// the edited one. In insert mode nothing is saved here, because AddRoteiro saves each step
        /// as soon as it is added. Either way, edit mode is then switched off.
        /// </summary>
        private async void btnOk_Click(object sender, RoutedEventArgs e)
        {

            gridDescoperacao.Visibility = Visibility.Visible;
            gridHora.Visibility = Visibility.Visible;
            if (InsertOrEdit.Equals("E"))
            {
                // Null when no route has been loaded for any node yet.
                if (s_pcp.ListProcessosRoteiro == null)
                {
                    MessageBox.Show("Você não selecionou nenhum processo para salvar no roterio de produção!", "PRIRORA Info",
                        MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }

                foreach (var item in s_pcp.ListProcessosRoteiro)
                {
                    await s_pcp.UpdateDados(SharedVariables.apps.StrConn, item.descricao_operacao, item.tempo_de_processo, item.id);
                }
                btnOKClick = false;
            }
            HabilitaEdicao = false;
            Habilitado(HabilitaEdicao);
            InsertOrEdit = "";
        }

        /// <summary>
        /// Switches between editing and viewing. On: marks add and edit unavailable, OK available
        /// and cancel active, then loads the active production lines into cbxLinha with no line
        /// selected. Off: restores the tags, marks edit available only if the route has steps, and
        /// hides the action panels. Because the method is async void, the colour and read-only
        /// changes below run only after the line list has loaded when turning on.
        /// </summary>
        private async void Habilitado(bool SimNao)
        {
            if (SimNao)
            {
                imgAdd.Tag = "D";
                imgEditar.Tag = "D";
                imgOk.Tag = "A";
                imgCancelar.Tag = "CA";
                TipTilCancelar.Text = "Cancelar Edição.";
                TipDetalheCalcelar.Text = "Clique aqui para desabilitar a edição do Roteiro.";
                await s_pcp.ListaLinhaProducao(SharedVariables.apps.StrConn);
                cbxLinha.ItemsSource = s_pcp.ListLinhaProducao.Where(x => x.ativo);
                cbxLinha.SelectedIndex = -1;
            }
            else
            {
                imgAdd.Tag = "A";
                // Turning edit mode off expects a loaded route list; ListProcessosRoteiro must not
                // be null here.
                if (s_pcp.ListProcessosRoteiro.Count > 0)
                    imgEditar.Tag = "A";

                imgOk.Tag = "D";
                imgCancelar.Tag = "CD";
                imgAtualizar.Tag = "A";
                txtTilAtualizar.Text = "Atualizar";
                txtDescAtualizar.Text = "Clique aqui para atualizar as informações desta tabela.";
                gridBtnAcao.Visibility = Visibility.Hidden;
                GridProcessoProducao.Visibility = Visibility.Hidden;
                gridcbxLinha.Visibility = Visibility.Hidden;
                gridDescoperacao.Visibility = Visibility.Visible;
                gridHora.Visibility = Visibility.Visible;
                InsertOrEdit = "";

            }

            Util.TrocaCor(edtDescOperacao, SimNao);
            Util.TrocaCor(cbxHora, SimNao);
            Util.TrocaCor(cbxLinha, SimNao);
            Util.TrocaCor(btnCalc, SimNao);

            // The same flag that enables the controls' look also lifts their read-only state.
            edtDescOperacao.IsReadOnly = !SimNao;
            cbxHora.IsReadOnly = !SimNao;
            cbxLinha.IsReadOnly = !SimNao;



        }

        /// <summary>
        /// Works as cancel only while the tag is "CA", which Habilitado(true) sets. Values already
        /// copied into the in-memory steps by the LostFocus handlers stay there; only the database
        /// write done by btnOk_Click is skipped.
        /// </summary>
        private void btnExcluir_Click(object sender, RoutedEventArgs e)
        {
            if (imgCancelar.Tag.Equals("CA"))
            {

                InsertOrEdit = "";
                Habilitado(false);

            }
            else
            {

            }
        }


        /// <summary>
        /// Outside edit mode, rebuilds the tree from the root and expands it. With a line selected,
        /// it reloads the line list and restores the selection by position; with none, it empties
        /// the available-process grid.
        /// </summary>
        private async void btnAtualizar_Click(object sender, RoutedEventArgs e)
        {
            if (!HabilitaEdicao)
            {
                MontaTreeView(Id_PaiPrincipal.ToString());
                ExpandAllNodes(NoPai);
            }

            classLinhaProducao id_linha = cbxLinha.SelectedItem as classLinhaProducao;
            if (id_linha == null)
            {
                if (s_pcp.ListProcessosProducao != null)
                    s_pcp.ListProcessosProducao.Clear();
                GridProcessoProducao.Items.Refresh();
                return;
            }
            int index = cbxLinha.SelectedIndex;
            // The reload produces a new list of lines; restoring the old index selects whichever
            // line now sits at that position.
            cbxLinha.ItemsSource = await s_pcp.ListaLinhaProducao(SharedVariables.apps.StrConn);
            cbxLinha.SelectedIndex = index;


        }

        /// <summary>
        /// Writes the stored photo of the current product to the Desktop as "&lt;code&gt;.JPG",
        /// overwriting any file of that name. Any failure, such as no node being read yet, only
        /// shows the exception message.
        /// </summary>
        private async void SalvarFoto_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string folder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                File.WriteAllBytes(folder + "\\" + RefCodeTreeview + ".JPG",
                    await auxFoto.SelectByteFoto(Convert.ToInt32(IdFilhoTreeview), SharedVariables.apps.StrConn));

                MessageBox.Show("A imagem do produto foi salvo no Desktop", "PRIRORA Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// After a Yes confirmation, deletes the stored photo of the current product and shows the
        /// placeholder image.
        /// </summary>
        private async void ApgFoto_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                MessageBoxResult result = MessageBox.Show("Deseja apagar está Foto?", "PRIRORA - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
                switch (result)
                {
                    case MessageBoxResult.Yes:
                        await auxFoto.ExcluirtFoto(Aux.StringToInt(IdFilhoTreeview), SharedVariables.apps.StrConn);
                        myFoto.Source = new BitmapImage(new Uri(@"/Icons;component/ImagensComum/semfoto.png", UriKind.Relative));
                        break;

                    case MessageBoxResult.No:
                        break;

                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Shows the processes of the chosen line. When a node has been read, it also reloads that
        /// node's route and removes from the available list every process already in it, so the
        /// same process cannot be added twice.
        /// </summary>
        private async void cbxLinha_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            object item = cbxLinha.SelectedItem as object;

            classLinhaProducao id_linha = item as classLinhaProducao;
            if (id_linha == null)
            {
                s_pcp.ListProcessosProducao.Clear();
                GridProcessoProducao.Items.Refresh();
                return;
            }

            GridProcessoProducao.ItemsSource = await s_pcp.ListaProcessosProducao(SharedVariables.apps.StrConn, id_linha.id);
            if (!IdFilhoTreeview.Equals(""))
            {
                await s_pcp.ListaProcessosRoteiro(SharedVariables.apps.StrConn, Convert.ToInt32(IdFilhoTreeview), id_estrutura);

                if (s_pcp.ListProcessosRoteiro.Count > 0)
                    Max_id_seq = s_pcp.ListProcessosRoteiro.Max(x => Max_id_seq);
                else
                    Max_id_seq = 1;

                foreach (var item_1 in s_pcp.ListProcessosRoteiro)
                {
                    try
                    {
                        // First throws when a route step's process is not on this line's list; the
                        // empty catch just moves on to the next step.
                        if (s_pcp.ListProcessosProducao.Count > 0)
                            s_pcp.ListProcessosProducao.Remove(s_pcp.ListProcessosProducao.Where(y => y.id == item_1.id_processo).First());

                    }
                    catch (Exception)
                    {


                    }
                }
                GridProcessoProducao.Items.Refresh();
                // The route grid is bound to s_pcp's own list, so AddRoteiro and ExcluirRoteio
                // changes appear after Refresh without rebinding.
                GridProcessoRoteiro.ItemsSource = s_pcp.ListProcessosRoteiro;
                GridProcessoRoteiro.Items.Refresh();
            }

        }

        /// <summary>
        /// Opens the production-line register. On OK, it reloads the lines and selects again the
        /// line that had been selected, matched by id; with none selected, id 0 matches only a line
        /// whose id is 0.
        /// </summary>
        private async void btnAddLinha_Click(object sender, RoutedEventArgs e)
        {
            pcp_cad_linhaProducao windows = new pcp_cad_linhaProducao();
            windows.Owner = this.Owner;
            Nullable<bool> result = windows.ShowDialog();
            if (result == true)
            {
                int id = 0;
                var item = cbxLinha.SelectedItem as classLinhaProducao;
                if (item != null)
                    id = item.id;

                cbxLinha.ItemsSource = await s_pcp.ListaLinhaProducao(SharedVariables.apps.StrConn);
                foreach (classLinhaProducao drv in cbxLinha.ItemsSource)
                {
                    if (drv.id == id)
                    {
                        cbxLinha.SelectedItem = drv;
                        cbxLinha.Focus();
                    }
                }
            }
        }

        /// <summary>
        /// Hides the process grid's menu when there is nothing to act on; ListProcessosProducao
        /// must already be loaded.
        /// </summary>
        private void GridProcessoProducao_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            if (s_pcp.ListProcessosProducao.Count == 0)
                ContextMenu1.Visibility = Visibility.Hidden;
            else
                ContextMenu1.Visibility = Visibility.Visible;
        }

        private void GridProcessoProducao_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            mouse.PreviewMouseWheel(GridProcessoProducao, e);
        }

        private void GridProcessoProducao_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// Hides the route menu when the route is empty and marks move-up as available once a step
        /// is selected.
        /// </summary>
        private void GridProcessoRoteiro_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            if (s_pcp.ListProcessosRoteiro.Count == 0)
                ContextMenuRoteiro.Visibility = Visibility.Hidden;
            else
                ContextMenuRoteiro.Visibility = Visibility.Visible;

            classProcessosRoteiro item = GridProcessoRoteiro.SelectedItem as classProcessosRoteiro;
            if (item == null)
                return;
            imgMoveAcima.Tag = "A";

        }

        private void GridProcessoRoteiro_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            mouse.PreviewMouseWheel(GridProcessoRoteiro, e);
        }

        /// <summary>
        /// Copies the selected step into the edit fields and records its id. When the line picker
        /// is visible, it also selects the step's line; First throws when no loaded line has that
        /// id.
        /// </summary>
        private void GridProcessoRoteiro_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            object item = GridProcessoRoteiro.SelectedItem as object;

            classProcessosRoteiro drv = item as classProcessosRoteiro;

            if (drv == null)
                return;

            ID_Edicao = drv.id;
            edtNomeLinha.Text = drv.nome_linha;
            edtDescOperacao.Document.Blocks.Clear();
            edtDescOperacao.AppendText(drv.descricao_operacao);
            cbxHora.Value = drv.tempo_de_processo;


            if (gridcbxLinha.IsVisible && s_pcp.ListLinhaProducao != null)
                cbxLinha.SelectedItem = s_pcp.ListLinhaProducao.Where(x => x.id == drv.id_linha).First();
        }

        private async void mnIncluir_Click(object sender, RoutedEventArgs e)
        {

            await AddRoteiro();

        }

        private void mnExcluirRoteiro_Click(object sender, RoutedEventArgs e)
        {
            ExcluirRoteio();
        }

        private async void btnAddRoteiro_Click(object sender, RoutedEventArgs e)
        {
            await AddRoteiro();
        }

        private void btnExcluirRoteiro_Click(object sender, RoutedEventArgs e)
        {
            ExcluirRoteio();
        }

        /// <summary>
        /// Saves the step selected in the available-process grid at the end of the route. The new
        /// position is the highest id_seq plus one: with steps 1, 3, the new one gets id_seq 4. The step
        /// moves from the available list to the route list only when the save returns an id above
        /// 0; otherwise both lists stay as they are.
        /// </summary>
        async Task<bool> AddRoteiro()
        {
            // Only a row selected in the available-process grid can be added.
            object item = GridProcessoProducao.SelectedItem as object;

            classProcessos drv = item as classProcessos;
            if (drv == null)
                return false;

            // Whatever earlier handlers stored in Max_id_seq, the position is recomputed here from
            // the highest id_seq in the route.
            Max_id_seq = s_pcp.ListProcessosRoteiro.Count > 0 ? s_pcp.ListProcessosRoteiro.Max(x => x.id_seq) + 1 : 1;

            // cbxHora.Value is a nullable decimal; an empty time field is saved as zero.
            decimal horas = cbxHora.Value.GetValueOrDefault();
            // Stores the structure id, product id, process, process description, hours and the
            // position computed above; the returned value is the new row id.
            int RetornoID = await s_pcp.SalvarRoteiro(SharedVariables.apps.StrConn, id_estrutura, Aux.StringToInt(IdFilhoTreeview),
                drv.id, drv.desc_processo, horas, Max_id_seq);

            if (RetornoID > 0)
            {
                // The new route entry takes its line name from the text shown in cbxLinha and its
                // description from the process.
                s_pcp.ListProcessosRoteiro.Add(new classProcessosRoteiro(RetornoID, id_estrutura, Aux.StringToInt(IdFilhoTreeview),
                    drv.id, drv.id_linha, cbxLinha.Text, drv.nome_processo, drv.desc_processo,
                    horas, Max_id_seq));

                s_pcp.ListProcessosProducao.Remove(drv);
                GridProcessoProducao.Items.Refresh();
                GridProcessoRoteiro.Items.Refresh();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Deletes the selected step in the database. When that succeeds, the process returns to
        /// the available list (if that list is loaded) and the step leaves the route. Remaining
        /// positions are not renumbered: deleting step 2 of 1, 2, 3 leaves 1, 3, and the next add
        /// gets 4.
        /// </summary>
        private async void ExcluirRoteio()
        {
            object item = GridProcessoRoteiro.SelectedItem as object;

            classProcessosRoteiro drv = item as classProcessosRoteiro;

            if (drv == null)
                return;

            if (await s_pcp.RemoveRoteiro(SharedVariables.apps.StrConn, drv.id))
            {
                if (s_pcp.ListProcessosProducao != null)
                    s_pcp.ListProcessosProducao.Add(new classProcessos(drv.id_processo, drv.id_linha, drv.nome_processo, drv.descricao_operacao, true));


                s_pcp.ListProcessosRoteiro.Remove(drv);

                GridProcessoProducao.Items.Refresh();
                GridProcessoRoteiro.Items.Refresh();
            }


        }

        /// <summary>
        /// Swaps the selected step with the one a position above: at 3, it becomes 2 and the step
        /// at 2 becomes 3. Every step's id_seq is written back, changed or not, then the route is
        /// reloaded. If no step sits at the position above (steps 1, 3 moving 3 up), the step
        /// simply becomes 2.
        /// </summary>
        private async void mnMoveAcima_Click(object sender, RoutedEventArgs e)
        {
            object item = GridProcessoRoteiro.SelectedItem as object;

            classProcessosRoteiro drv_aux = item as classProcessosRoteiro;

            if (drv_aux == null)
                return;

            int id_seq_atual = drv_aux.id_seq;
            int novo_id = drv_aux.id_seq - 1;

            // A step already first is not moved; the route is only reloaded.
            if (id_seq_atual == 1)
            {
                GridProcessoRoteiro.ItemsSource = await s_pcp.ListaProcessosRoteiro(SharedVariables.apps.StrConn, drv_aux.id_prod, drv_aux.id_estrutura);
                GridProcessoRoteiro.Items.Refresh();
                return;
            }


            foreach (var item_1 in s_pcp.ListProcessosRoteiro)
            {
                if (item_1.id_seq == novo_id)
                {
                    item_1.id_seq = id_seq_atual;
                }
                else if (item_1.id_seq == id_seq_atual)
                {
                    item_1.id_seq = novo_id;
                }
                await s_pcp.UpdateIdSeq(SharedVariables.apps.StrConn, item_1.id_seq, item_1.id);
            }

            GridProcessoRoteiro.ItemsSource = await s_pcp.ListaProcessosRoteiro(SharedVariables.apps.StrConn, drv_aux.id_prod, drv_aux.id_estrutura);
            GridProcessoRoteiro.Items.Refresh();

            // The reload creates new objects, so the moved step is found again by id to restore
            // the selection.
            foreach (classProcessosRoteiro drv in GridProcessoRoteiro.ItemsSource)
            {
                if (drv.id == drv_aux.id)
                {
                    GridProcessoRoteiro.SelectedItem = drv;
                    GridProcessoRoteiro.Focus();
                }
            }


        }

        /// <summary>
        /// Once the whole document text exceeds 500 characters, KeyDown is marked handled. The
        /// count is taken over the TextRange text, which includes paragraph breaks.
        /// </summary>
        private void edtDescOperacao_KeyDown(object sender, KeyEventArgs e)
        {
            string richText = new TextRange(edtDescOperacao.Document.ContentStart, edtDescOperacao.Document.ContentEnd).Text;
            if (richText.Length > 500)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Mirror of mnMoveAcima_Click: swaps the step with the one a position below, writes every
        /// id_seq back and reloads. A step already holding the highest id_seq is only reloaded.
        /// </summary>
        private async void mnMoveAbaixo_Click(object sender, RoutedEventArgs e)
        {
            object item = GridProcessoRoteiro.SelectedItem as object;

            classProcessosRoteiro drv_aux = item as classProcessosRoteiro;

            if (drv_aux == null)
                return;

            int id_seq_atual = drv_aux.id_seq;
            int novo_id = drv_aux.id_seq + 1;

            if (id_seq_atual == s_pcp.ListProcessosRoteiro.Max(x => x.id_seq))
            {
                GridProcessoRoteiro.ItemsSource = await s_pcp.ListaProcessosRoteiro(SharedVariables.apps.StrConn, drv_aux.id_prod, drv_aux.id_estrutura);
                GridProcessoRoteiro.Items.Refresh();
                return;
            }

            foreach (var item_1 in s_pcp.ListProcessosRoteiro)
            {
                if (item_1.id_seq == novo_id)
                {
                    item_1.id_seq = id_seq_atual;
                }
                else if (item_1.id_seq == id_seq_atual)
                {
                    item_1.id_seq = novo_id;
                }
                await s_pcp.UpdateIdSeq(SharedVariables.apps.StrConn, item_1.id_seq, item_1.id);
            }

            GridProcessoRoteiro.ItemsSource = await s_pcp.ListaProcessosRoteiro(SharedVariables.apps.StrConn, drv_aux.id_prod, drv_aux.id_estrutura);
            GridProcessoRoteiro.Items.Refresh();

            foreach (classProcessosRoteiro drv in GridProcessoRoteiro.ItemsSource)
            {
                if (drv.id == drv_aux.id)
                {
                    GridProcessoRoteiro.SelectedItem = drv;
                    GridProcessoRoteiro.Focus();
                }
            }

        }

        /// <summary>
        /// The time picker opens only in edit mode.
        /// </summary>
        private void btnCalc_Click(object sender, RoutedEventArgs e)
        {
            if (HabilitaEdicao)
                cbxHora.IsOpen = true;
        }

        /// <summary>
        /// Finds the step being edited, from the grid selection or else by ID_Edicao. In mode "E",
        /// or when btnOKClick is set, it copies the chosen time into that step in memory. With
        /// btnOKClick it also writes every step to the database and leaves edit mode.
        /// </summary>
        private async void cbxHora_LostFocus(object sender, RoutedEventArgs e)
        {
            object item = GridProcessoRoteiro.SelectedItem as object;

            classProcessosRoteiro drv = item as classProcessosRoteiro;
            if (drv == null)
            {
                foreach (classProcessosRoteiro drv2 in s_pcp.ListProcessosRoteiro)
                {
                    if (drv2.id == ID_Edicao)
                    {
                        drv = drv2;
                        break;
                    }
                }
            }

            if (InsertOrEdit.Equals("E") || btnOKClick)
            {

                if (cbxHora.Value != null)
                {
                    drv.tempo_de_processo = cbxHora.Value.Value;

                    if (btnOKClick)
                    {
                        btnOKClick = false;
                        foreach (var item_1 in s_pcp.ListProcessosRoteiro)
                        {
                            await s_pcp.UpdateDados(SharedVariables.apps.StrConn, item_1.descricao_operacao, item_1.tempo_de_processo, item_1.id);
                        }

                        HabilitaEdicao = false;
                        Habilitado(HabilitaEdicao);
                    }
                }
            }

        }

        /// <summary>
        /// In mode "E", copies the trimmed editor text into the step being edited, found the same
        /// way as in cbxHora_LostFocus. If no step is found, the assignment throws and the catch
        /// clears the editor. With btnOKClick set, every step is also written to the database.
        /// </summary>
        private async void edtDescOperacao_LostFocus(object sender, RoutedEventArgs e)
        {
            object item = GridProcessoRoteiro.SelectedItem as object;

            classProcessosRoteiro drv = item as classProcessosRoteiro;

            if (drv == null)
            {
                if (s_pcp.ListProcessosRoteiro != null)
                {
                    foreach (classProcessosRoteiro drv2 in s_pcp.ListProcessosRoteiro)
                    {
                        if (drv2.id == ID_Edicao)
                        {
                            drv = drv2;
                            break;
                        }
                    }
                }
            }
            if (InsertOrEdit.Equals("E"))
            {
                try
                {
                    string richText = new TextRange(edtDescOperacao.Document.ContentStart, edtDescOperacao.Document.ContentEnd).Text;
                    if (richText != null)
                        drv.descricao_operacao = richText.Trim();
                    else
                        drv.descricao_operacao = "";

                }
                catch (Exception)
                {
                    edtDescOperacao.Document.Blocks.Clear();
                }

                if (btnOKClick)
                {
                    btnOKClick = false;
                    foreach (var item_1 in s_pcp.ListProcessosRoteiro)
                    {
                        await s_pcp.UpdateDados(SharedVariables.apps.StrConn, item_1.descricao_operacao, item_1.tempo_de_processo, item_1.id);
                    }
                }
            }


        }

        /// <summary>
        /// Does nothing while the print tag is "D". Otherwise it passes the root product through
        /// SharedVariables, with order id 0, and opens the route report modally.
        /// </summary>
        private void btnImprimir_Click(object sender, RoutedEventArgs e)
        {
            if (imgImprimir.Tag.Equals("D"))
                return;

            SharedVariables.apps.id_OrdemProducao = 0;
            SharedVariables.apps.id_produto = Id_PaiPrincipal;
            rlMainRoteiroProducao windows = new rlMainRoteiroProducao();
            windows.Owner = this.Owner;
            Nullable<bool> result = windows.ShowDialog();
            if (result == true)
            {
            }
        }
    }
}
