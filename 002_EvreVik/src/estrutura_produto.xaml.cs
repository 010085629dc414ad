/*
 * Shows a product's parent/child structure as a tree in tv and, in GridDetalheEstrutura, as the
 * child links of one node with quantity, validity dates and flags, and lets the user add, remove,
 * rename and edit those links. MontaTreeView loads the root picked in Tabela_Produto or passed by
 * another window, then walks add_filho_Nivel2 to add_filho_Nivel6, which attach rows through the
 * shared fields NoPai and Nivel1 to Nivel5. Each node header's Label Tag reads "id-T" or "id-F";
 * selecting a node stores that tag and the node in fields that menu and toolbar handlers read
 * later. Habilitado keeps HabilitaEdicao and imgEditar.Tag in step, and btnOk saves through Gravar
 * before rebuilding the tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ViewModel;
using EvreVik.Selects;
using System.Globalization;
using Npgsql;
using Xceed.Wpf.Toolkit.Primitives;
using System.IO;
using EvreVik.ViewModel;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using EvreVik.Relatorios;

namespace EvreVik
{
    /// <summary>
    /// Lógica interna para estrutura_produto.xaml
    /// </summary>    

    public partial class estrutura_produto : Window
    {
        /// <summary>
        /// List bound to GridDetalheEstrutura. Several handlers replace it with a freshly loaded
        /// list and rebind the grid, while IncluirItemEstrutura adds to it and mnExcluir_Click
        /// removes from it, so those calls always act on whichever instance was assigned last.
        /// </summary>
        public ObservableCollection<classEstrutura> ListEstrutura
        {
            set; get;
        }

        /// <summary>
        /// Loads, exports and deletes the photo of the product behind the selected grid row.
        /// SelectionChanged, SalvarFoto_Click and ApgFoto_Click reach it with the row's product id.
        /// </summary>
        private classFoto auxFoto = new classFoto();
        /// <summary>
        /// Its Produto list carries the products picked in Tabela_Produto; btnPesquisa_Click and
        /// IncluirItemEstrutura read it only after that dialog returns true.
        /// </summary>
        private App app = Application.Current as App;
        /// <summary>
        /// Runs the raw delete and update statements; the bool it returns decides whether the
        /// screen is changed afterwards (grid row removed, tree node hidden, editors refreshed).
        /// </summary>
        private ClassUpdate Update = new ClassUpdate();

        #region CamposDaClasse
        /// <summary>
        /// Shared by MontaTreeView and the add_filho methods. Each ListaProduto call is followed
        /// straight away by a loop over ListProduto, so the loops read the list of the call just
        /// made.
        /// </summary>
        private EvreVik.Selects.SelectProduto s_Prod = new EvreVik.Selects.SelectProduto();
        /// <summary>
        /// Holds the root's child list for MontaTreeView and also answers RetUnidUso when a folder
        /// is renamed.
        /// </summary>
        private EvreVik.Selects.SelectEstruturas s_Estru = new EvreVik.Selects.SelectEstruturas();
        /// <summary>
        /// Supplies integer checks, decimal and date conversion and date formatting for the editors
        /// and the update text.
        /// </summary>
        private global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();
        private EvreVik.Selects.SelectAuxDiversos AuxDiv = new EvreVik.Selects.SelectAuxDiversos();

        /// <summary>
        /// Used only when SharedVariables.apps.VersaoWeb is true, to add a structure link through a
        /// JSON call instead of a direct insert.
        /// </summary>
        private classWebServiceRestFull.classWebEstruturas wEstru = new classWebServiceRestFull.classWebEstruturas();

        /// <summary>
        /// Copy of the connection string taken in Inicializa; the delete handlers pass this copy,
        /// while most other calls read SharedVariables.apps.StrConn directly.
        /// </summary>
        private string StrCnn = "";

        /// <summary>
        /// Code part of the selected node's label text, i.e. what comes before the first '-' in
        /// "code - description - cost", trimmed.
        /// </summary>
        private string RefCodeTreeview = "";
        /// <summary>
        /// Product id of the last selected node, taken from the first part of its label Tag.
        /// Handlers compare label tags against it to find the target label; it stays empty until a
        /// node is selected, and btnImprimir_Click then falls back to Id_PaiPrincipal.
        /// </summary>
        private string IdFilhoTreeview = "";
        /// <summary>
        /// Edit mode flag. Validar refuses inserts while it is false and btnOk_Click saves only
        /// while it is true; Habilitado is the place that sets it together with the editors.
        /// </summary>
        private bool HabilitaEdicao = false;

        /// <summary>
        /// Foreground the selected label had before tv_SelectedItemChanged painted it white;
        /// tv_LostFocus puts it back.
        /// </summary>
        private Brush CorDaFonte = null;


        /// <summary>
        /// Split Tag of the label handled last: [0] is the product id and [1] is "T" or "F" for
        /// whether it may hold children. Many handlers overwrite it, and Validar and AddItem_Click
        /// read it, so it reflects whichever label was scanned most recently.
        /// </summary>
        private string[] ArrayTag = null;
        /// <summary>
        /// Split Tag of the first label found under the container that holds the selected node;
        /// IncluirItemEstrutura reads [0] to stop a product being added under that parent. For a
        /// node directly under tv the container is tv itself, whose first label belongs to the top
        /// node.
        /// </summary>
        private string[] ArrayTagIdPai = null;

        /// <summary>
        /// Product id of the grid row selected last; photo export and photo delete use it, and it
        /// stays 0 until a row has been selected.
        /// </summary>
        private int Id_Produto = 0;
        /// <summary>
        /// Number of decimals in the "c" currency format of every cost in the labels; with 2 the
        /// format string is "c2", so 7.5 shows with two decimals in the current culture's currency
        /// form.
        /// </summary>
        private int CasasDecimais = 2;
        /// <summary>
        /// Root product of the tree; save, refresh, cost recompute and print fall back to it when
        /// rebuilding or when no node is selected.
        /// </summary>
        private int Id_PaiPrincipal = 0;
        /// <summary>
        /// Id whose child links the grid currently lists. btnAdd_Click and AddItem_Click compare it
        /// with IdItemSelecionado to decide whether the grid must be reloaded first.
        /// </summary>
        private int ItemNaTabela = 0;
        /// <summary>
        /// Integer form of the selected node's id, set only in tv_SelectedItemChanged; btnAdd_Click
        /// uses it as the parent for the insert.
        /// </summary>
        private int IdItemSelecionado = 0;

        //Chave que controla qual Valor de custo será exibido na tela de Estrutura.
        //"COM_IMP"
        //"SEM_IMP"
        private string MostrarCustoComImp = "COM_IMP";

        //Cria os item de menu para inclusão do produto.
        TreeViewItem NoPai, Nivel1, Nivel2, Nivel3, Nivel4, Nivel5, Nivel6, Nivel7, Child = null;
        /// <summary>
        /// Node that receives new children in IncluirItemEstrutura and whose subtree Gravar
        /// repaints. Selection, mouse up, double click, the detail menu entry and MontaTreeView
        /// (which points it at the root) all set it.
        /// </summary>
        TreeViewItem getNode = null;
        /// <summary>
        /// One context menu shared by every non-folder node, so its handlers find the node that
        /// opened it through the menu's PlacementTarget rather than through a captured variable.
        /// </summary>
        ContextMenu menu = null;
        /// <summary>
        /// Shared context menu for folder nodes, i.e. rows flagged pasta or products with id_grupo
        /// -1.
        /// </summary>
        ContextMenu menuPasta = null;
        #endregion

        public estrutura_produto()
        {
            InitializeComponent();
            // Inicializa contains no await, so it runs to its end here and both menus exist before
            // the constructor returns.
            Inicializa();
        }

        /// <summary>
        /// Builds the two context menus, reads the connection string and decimal setting, then
        /// queues a click on btnPesquisa so the product lookup opens once the window is up.
        /// </summary>
        private async void Inicializa()
        {
            StrCnn = SharedVariables.apps.StrConn;

            // Starts with an empty list so handlers that add to ListEstrutura before any load have
            // an instance to work on.
            ListEstrutura = new ObservableCollection<classEstrutura>();

            #region MenuArvore
            //Cria o menu dos itens que não estão marcados como pasta.
            Image img0 = new Image();
            Image img1 = new Image();
            Image img2 = new Image();
            Image img3 = new Image();
            Image img4 = new Image();

            MenuItem mnuItem0 = new MenuItem();
            mnuItem0.Cursor = Cursors.Hand;
            // The header strings set here are matched literally by AntesDeAbrirMenu_Click and
            // AntesDeAbrirMenuPasta_Click, so renaming a header also removes it from the
            // enable/disable handling.
            mnuItem0.Header = "Incluir um novo item";
            img0.Source = new BitmapImage(new Uri(@"/Icons;component/Imagens_16x16/inc_prod_16x16.png", UriKind.RelativeOrAbsolute));
            mnuItem0.Icon = img0;

            MenuItem mnuItem1 = new MenuItem();
            mnuItem1.Cursor = Cursors.Hand;
            mnuItem1.Header = "Abrir cadastro deste item";
            img1.Source = new BitmapImage(new Uri(@"/Icons;component/Imagens_16x16/produto_16x16.png", UriKind.RelativeOrAbsolute));
            mnuItem1.Icon = img1;

            MenuItem mnuItem2 = new MenuItem();
            mnuItem2.Cursor = Cursors.Hand;
            mnuItem2.Header = "Abrir detalhe deste item";
            img2.Source = new BitmapImage(new Uri(@"/Icons;component/Imagens_16x16/detalhe_16x16.png", UriKind.RelativeOrAbsolute));
            mnuItem2.Icon = img2;

            MenuItem mnuItem3 = new MenuItem();
            mnuItem3.Cursor = Cursors.Hand;
            mnuItem3.Header = "Criar uma nova pasta";
            img3.Source = new BitmapImage(new Uri(@"/Icons;component/Imagens_16x16/Folder/orange-folder.png", UriKind.RelativeOrAbsolute));
            mnuItem3.Icon = img3;

            MenuItem mnuItem4 = new MenuItem();
            mnuItem4.Cursor = Cursors.Hand;
            mnuItem4.Header = "Excluir";
            img4.Source = new BitmapImage(new Uri(@"/Icons;component/Imagens_16x16/delete_x_16x16.png", UriKind.RelativeOrAbsolute));
            mnuItem4.Icon = img4;
            // chamo o evento no click do botão no contextmenu
            mnuItem0.Click += new RoutedEventHandler(AddItem_Click);
            // Non-folder nodes get open-record, open-detail, new-folder and delete entries; the
            // insert entry goes through AddItem_Click, shared with the folder menu.
            mnuItem1.Click += new RoutedEventHandler(MenuAbrirCadasto_Click);
            mnuItem2.Click += new RoutedEventHandler(MenuAbrirDetalhe_Click);
            mnuItem3.Click += new RoutedEventHandler(MenuCriarPasta_Click);
            mnuItem4.Click += new RoutedEventHandler(ExcluirItem_Click);

            // Entries are added in the order they appear in the menu; the Loaded handler finds
            // them by header text, not by position.
            menu = new ContextMenu();
            menu.Items.Add(mnuItem0);
            menu.Items.Add(mnuItem1);
            menu.Items.Add(mnuItem2);
            menu.Items.Add(mnuItem3);
            menu.Items.Add(mnuItem4);
            menu.Cursor = Cursors.Hand;
            // The Loaded handler recomputes each entry's enabled state and icon from
            // imgEditar.Tag, so the menu follows the current edit mode.
            menu.Loaded += AntesDeAbrirMenu_Click;

            //Cria Menu para Pasta.
            Image image0 = new Image();
            Image image1 = new Image();
            Image image2 = new Image();
            Image image3 = new Image();

            // The folder menu reuses the insert and detail handlers but has its own delete
            // (ExcluirPasta_Click) and a rename entry instead of open-record and new-folder.
            MenuItem mnuPasta0 = new MenuItem();
            mnuPasta0.Cursor = Cursors.Hand;
            mnuPasta0.Header = "Incluir um novo item";
            image0.Source = new BitmapImage(new Uri(@"/Icons;component/Imagens_16x16/inc_prod_16x16.png", UriKind.RelativeOrAbsolute));
            mnuPasta0.Icon = image0;

            MenuItem mnuPasta1 = new MenuItem();
            mnuPasta1.Cursor = Cursors.Hand;
            mnuPasta1.Header = "Abrir detalhe deste item";
            image1.Source = new BitmapImage(new Uri(@"/Icons;component/Imagens_16x16/detalhe_16x16.png", UriKind.RelativeOrAbsolute));
            mnuPasta1.Icon = image1;

            MenuItem mnuPasta2 = new MenuItem();
            mnuPasta2.Cursor = Cursors.Hand;
            mnuPasta2.Header = "Excluir";
            image2.Source = new BitmapImage(new Uri(@"/Icons;component/Imagens_16x16/delete_x_16x16.png", UriKind.RelativeOrAbsolute));
            mnuPasta2.Icon = image2;

            MenuItem mnuPasta3 = new MenuItem();
            mnuPasta3.Cursor = Cursors.Hand;
            mnuPasta3.Header = "Editar/Renomear";
            image3.Source = new BitmapImage(new Uri(@"/Icons;component/Imagens_16x16/renomear_50.png", UriKind.RelativeOrAbsolute));
            mnuPasta3.Icon = image3;

            // chamo o evento no click do botão no contextmenu
            mnuPasta0.Click += new RoutedEventHandler(AddItem_Click);
            // Folder deletion runs through a confirmation dialog in ExcluirPasta_Click instead of
            // deleting directly as ExcluirItem_Click does.
            mnuPasta1.Click += new RoutedEventHandler(MenuAbrirDetalhe_Click);
            mnuPasta2.Click += new RoutedEventHandler(ExcluirPasta_Click);
            mnuPasta3.Click += new RoutedEventHandler(RenomearPasta_Click);

            menuPasta = new ContextMenu();
            menuPasta.Items.Add(mnuPasta0);
            menuPasta.Items.Add(mnuPasta1);
            menuPasta.Items.Add(mnuPasta2);
            menuPasta.Items.Add(mnuPasta3);
            // Same Loaded refresh as the item menu, handled by AntesDeAbrirMenuPasta_Click.
            menuPasta.Loaded += AntesDeAbrirMenuPasta_Click;
            #endregion

            // Busca a quantidade de Casas Decimais da Unidade de Medidas
            CasasDecimais = SharedVariables.apps.CasasDecimal;

            #region Codigo_Thread
            // The background thread only posts work to the dispatcher; the click is raised on the
            // UI thread after the constructor and the already queued messages, so the lookup opens
            // after the window is set up.
            new System.Threading.Thread(delegate ()
            {
                // Marking the thread as background keeps it from holding the process open if the
                // window closes first.
                System.Threading.Thread.CurrentThread.IsBackground = true;

                //this runs on the Dispatcher thread
                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                {
                    //Monta TreeView
                    btnPesquisa.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                }
                ));
            }).Start();
            #endregion
        }

        //Monta uma tela de consulta da estrutura
        public async void AbriEstruturaPorOutraTela(string EditandoEm, int id_prod)
        {
            // Sets the caption and Id_PaiPrincipal before building, so later save, refresh and
            // cost actions rebuild this same product.
            edtEditandoEm.Text = EditandoEm;
            Id_PaiPrincipal = id_prod;

            //Monta TreeView
            await MontaTreeView(id_prod.ToString());
        }

        /// <summary>
        /// For each entry whose header is one of the edit actions, a tag of "A" disables it and
        /// swaps in the icon file with the cz suffix, and "D" enables it with the normal icon.
        /// Entries with other headers, and tags other than "A" or "D", are left as they are.
        /// </summary>
        private void AntesDeAbrirMenu_Click(object sender, RoutedEventArgs e)
        {
            // The foreach casts every entry to MenuItem, so the menu must hold only MenuItem
            // objects.
            foreach (MenuItem item in menu.Items)
            {
                if (item.Header.Equals("Incluir um novo item") && imgEditar.Tag.Equals("A"))
                {
                    Image image = new Image();
                    item.IsEnabled = false;
                    image.Source = new BitmapImage(new Uri(@"/Icons;component/Imagens_16x16/inc_prod_16x16cz.png", UriKind.RelativeOrAbsolute));
                    item.Icon = image;
                }
                else if (item.Header.Equals("Incluir um novo item") && imgEditar.Tag.Equals("D"))
                {
                    Image image = new Image();
                    item.IsEnabled = true;
                    image.Source = new BitmapImage(new Uri(@"/Icons;component/Imagens_16x16/inc_prod_16x16.png", UriKind.RelativeOrAbsolute));
                    item.Icon = image;
                }

                if (item.Header.Equals("Excluir") && imgEditar.Tag.Equals("A"))
                {
                    Image image = new Image();
                    item.IsEnabled = false;
                    image.Source = new BitmapImage(new Uri(@"/Icons;component/Imagens_16x16/delete_x_16x16cz.png", UriKind.RelativeOrAbsolute));
                    item.Icon = image;
                }
                else if (item.Header.Equals("Excluir") && imgEditar.Tag.Equals("D"))
                {
                    Image image = new Image();
                    item.IsEnabled = true;
                    image.Source = new BitmapImage(new Uri(@"/Icons;component/Imagens_16x16/delete_x_16x16.png", UriKind.RelativeOrAbsolute));
                    item.Icon = image;
                }


                if (item.Header.Equals("Editar/Renomear") && imgEditar.Tag.Equals("A"))
                {
                    Image image = new Image();
                    item.IsEnabled = false;
                    image.Source = new BitmapImage(new Uri(@"/Icons;component/Imagens_16x16/renomear_50cz.png", UriKind.RelativeOrAbsolute));
                    item.Icon = image;
                }
                else if (item.Header.Equals("Editar/Renomear") && imgEditar.Tag.Equals("D"))
                {
                    Image image = new Image();
                    item.IsEnabled = true;
                    image.Source = new BitmapImage(new Uri(@"/Icons;component/Imagens_16x16/renomear_50.png", UriKind.RelativeOrAbsolute));
                    item.Icon = image;
                }


                if (item.Header.Equals("Criar uma nova pasta") && imgEditar.Tag.Equals("A"))
                {
                    Image image = new Image();
                    item.IsEnabled = false;
                    image.Source = new BitmapImage(new Uri(@"/Icons;component/Imagens_16x16/Folder/orange-foldercz.png", UriKind.RelativeOrAbsolute));
                    item.Icon = image;
                }
                else if (item.Header.Equals("Criar uma nova pasta") && imgEditar.Tag.Equals("D"))
                {
                    Image image = new Image();
                    item.IsEnabled = true;
                    image.Source = new BitmapImage(new Uri(@"/Icons;component/Imagens_16x16/Folder/orange-folder.png", UriKind.RelativeOrAbsolute));
                    item.Icon = image;
                }

            }
        }

        /// <summary>
        /// Same rule as AntesDeAbrirMenu_Click applied to the folder menu; the detail entry is not
        /// among the matched headers, so it is never disabled.
        /// </summary>
        private void AntesDeAbrirMenuPasta_Click(object sender, RoutedEventArgs e)
        {
            foreach (MenuItem item in menuPasta.Items)
            {
                if (item.Header.Equals("Incluir um novo item") && imgEditar.Tag.Equals("A"))
                {
                    Image image = new Image();
                    item.IsEnabled = false;
                    image.Source = new BitmapImage(new Uri(@"/Icons;component/Imagens_16x16/inc_prod_16x16cz.png", UriKind.RelativeOrAbsolute));
                    item.Icon = image;
                }
                else if (item.Header.Equals("Incluir um novo item") && imgEditar.Tag.Equals("D"))
                {
                    Image image = new Image();
                    item.IsEnabled = true;
                    image.Source = new BitmapImage(new Uri(@"/Icons;component/Imagens_16x16/inc_prod_16x16.png", UriKind.RelativeOrAbsolute));
                    item.Icon = image;
                }

                if (item.Header.Equals("Excluir") && imgEditar.Tag.Equals("A"))
                {
                    Image image = new Image();
                    item.IsEnabled = false;
                    image.Source = new BitmapImage(new Uri(@"/Icons;component/Imagens_16x16/delete_x_16x16cz.png", UriKind.RelativeOrAbsolute));
                    item.Icon = image;
                }
                else if (item.Header.Equals("Excluir") && imgEditar.Tag.Equals("D"))
                {
                    Image image = new Image();
                    item.IsEnabled = true;
                    image.Source = new BitmapImage(new Uri(@"/Icons;component/Imagens_16x16/delete_x_16x16.png", UriKind.RelativeOrAbsolute));
                    item.Icon = image;
                }


                if (item.Header.Equals("Editar/Renomear") && imgEditar.Tag.Equals("A"))
                {
                    Image image = new Image();
                    item.IsEnabled = false;
                    image.Source = new BitmapImage(new Uri(@"/Icons;component/Imagens_16x16/renomear_50cz.png", UriKind.RelativeOrAbsolute));
                    item.Icon = image;
                }
                else if (item.Header.Equals("Editar/Renomear") && imgEditar.Tag.Equals("D"))
                {
                    Image image = new Image();
                    item.IsEnabled = true;
                    image.Source = new BitmapImage(new Uri(@"/Icons;component/Imagens_16x16/renomear_50.png", UriKind.RelativeOrAbsolute));
                    item.Icon = image;
                }

            }
        }

        /// <summary>
        /// Gives NoPai and every level field a new detached item; MontaTreeView calls this before
        /// clearing tv and then assigns NoPai yet again.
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
        /// Builds a node header: an Image whose Tag is the id string and a Label with the text and
        /// a Tag of "id-T" or "id-F". Pasta forces the folder icon whatever path is passed; Valido
        /// picks red or blue text. The method has no await, so its task is already complete when
        /// returned.
        /// </summary>
        private async Task<StackPanel> CriaPainel(string imagePath, string Descricao, int ID, bool ContemEstrutura, bool Pasta, bool Valido)
        {
            StackPanel stack = new StackPanel();
            stack.Orientation = Orientation.Horizontal;

            Image image = new Image();
            image.Height = 16;
            image.Tag = ID.ToString();

            if (Pasta)
                imagePath = @"/Icons;component/Imagens_16x16/Folder/orange-folder.png";

            // A relative pack path such as "/Icons;component/..." is resolved against the Icons
            // assembly by WPF.
            image.Source = new BitmapImage(new Uri(imagePath, UriKind.RelativeOrAbsolute));

            Label lbl = new Label();
            lbl.Content = Descricao;

            // Red marks a row flagged not valid, blue a valid one; Gravar and tv_LostFocus repaint
            // labels with these same two brushes.
            if (!Valido)
                lbl.Foreground = Brushes.Red;
            else
                lbl.Foreground = Brushes.Blue;

            // Bold text is applied only when the path equals this exact literal.
            if (imagePath.Equals(@"/Icons;component/Imagens_16x16/nidade16.png"))
            {
                lbl.FontWeight = FontWeights.Bold;
            }

            // Example: ID 42 with ContemEstrutura true gives Tag "42-T", which later splits into
            // ArrayTag ["42","T"].
            string ContEstrutura = ContemEstrutura ? "T" : "F";
            lbl.Tag = ID.ToString() + "-" + ContEstrutura;

            stack.Children.Add(image);
            stack.Children.Add(lbl);

            return stack;
        }

        /// <summary>
        /// Callers store the product id in SharedVariables.apps.id_produto before this runs; both
        /// dialog outcomes reset it to 0 so the next opening does not inherit it.
        /// </summary>
        private void AbreCadastro()
        {
            cad_produto cad_prods = new cad_produto();
            cad_prods.Owner = this.Owner;
            if (cad_prods.ShowDialog() == true)
            {
                int id_prod = SharedVariables.apps.id_produto;
                new System.Threading.Thread(delegate ()
                {
                    System.Threading.Thread.CurrentThread.IsBackground = true;

                    //this runs on the Dispatcher thread
                    Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                    {
                    }
                    ));
                }).Start();
                SharedVariables.apps.id_produto = 0;
            }
            else
            {
                SharedVariables.apps.id_produto = 0;
            }
        }

        /// <summary>
        /// Writes the id of the label matching IdFilhoTreeview to SharedVariables.apps.id_produto
        /// before opening the record window; when no label matches, the stored id is left as it
        /// was.
        /// </summary>
        private void MenuAbrirCadasto_Click(object sender, RoutedEventArgs e)
        {
            //get the clicked MenuItem
            var menuItem = (MenuItem)sender;

            //get the ContextMenu for the menuItem
            var contextMenu = (ContextMenu)menuItem.Parent;

            //that ContextMenu's PlacementTarget should be your TreeViewItem.
            var item = (TreeViewItem)contextMenu.PlacementTarget;

            ArrayTag = null;
            // FindVisualChildren walks the whole visual subtree, so labels of expanded child nodes
            // are also visited; comparing with IdFilhoTreeview picks out the selected node's own
            // label.
            foreach (Label c in FindVisualChildren<Label>(item))
            {
                ArrayTag = c.Tag.ToString().Split('-');
                if (ArrayTag[0].Equals(this.IdFilhoTreeview))
                {
                    SharedVariables.apps.id_produto = Convert.ToInt32(ArrayTag[0]);
                    break;
                }
            }

            AbreCadastro();
        }

        /// <summary>
        /// Reloads the grid with the child links of the clicked node and makes it the target for
        /// later inserts. Nodes whose tag ends in "F" only get a message.
        /// </summary>
        private async void MenuAbrirDetalhe_Click(object sender, RoutedEventArgs e)
        {
            //get the clicked MenuItem
            var menuItem = (MenuItem)sender;

            //get the ContextMenu for the menuItem
            var contextMenu = (ContextMenu)menuItem.Parent;

            //that ContextMenu's PlacementTarget should be your TreeViewItem.
            var item = (TreeViewItem)contextMenu.PlacementTarget;

            // Pointing getNode at this node makes later inserts attach their tree items under it.
            getNode = (TreeViewItem)contextMenu.PlacementTarget;

            this.ArrayTag = null;
            String ID = "";
            // Only the first label is ever considered: IdFilhoTreeview is set from that label's
            // tag just before the comparison, so the test always succeeds and breaks.
            foreach (Label c in FindVisualChildren<Label>(item))
            {
                string Texto = c.Content.ToString();
                string[] ArrayFind = Texto.Split('-');

                RefCodeTreeview = ArrayFind[0].Trim();

                ArrayTag = c.Tag.ToString().Split('-');
                this.IdFilhoTreeview = ArrayTag[0];

                // "F" means the item was built with contem_estrutura false, so there is nothing to
                // list; the grid is left untouched.
                if (ArrayTag[1].Equals("F"))
                {
                    MessageBox.Show("O item " + c.Content.ToString() + "\r\n\r\nNão possui um detalhe para poder ser visualizado!", "Norvik - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                if (ArrayTag[0].Equals(this.IdFilhoTreeview))
                {
                    ID = ArrayTag[0];
                    // ItemNaTabela records that the grid now shows this node's children, which
                    // btnAdd_Click checks before inserting.
                    ItemNaTabela = Convert.ToInt32(ID);
                    edtEditandoEm.Text = c.Content.ToString();
                    break;
                }
            }

            EvreVik.Selects.SelectEstruturas s_N1 = new EvreVik.Selects.SelectEstruturas();
            // When the node has no label, ID stays "" and the load still runs with that empty id.
            ListEstrutura = await s_N1.ListaEstrutura(SharedVariables.apps.StrConn, ID, "IDs");
            GridDetalheEstrutura.ItemsSource = ListEstrutura;
            GridDetalheEstrutura.SelectedIndex = 0;
        }

        /// <summary>
        /// Opens CriarPasta for the clicked node and, on confirmation, appends a folder node built
        /// from SharedVariables.apps Mascara, NomePasta and ID_Pasta under it. Nodes tagged "F" are
        /// refused.
        /// </summary>
        private async void MenuCriarPasta_Click(object sender, RoutedEventArgs e)
        {
            //get the clicked MenuItem
            var menuItem = (MenuItem)sender;

            //get the ContextMenu for the menuItem
            var contextMenu = (ContextMenu)menuItem.Parent;

            //that ContextMenu's PlacementTarget should be your TreeViewItem.
            var item = (TreeViewItem)contextMenu.PlacementTarget;

            this.ArrayTag = null;

            string Descricao = "";
            // If no label matches IdFilhoTreeview, ArrayTag keeps the tag of the last label
            // scanned and Descricao stays empty.
            foreach (Label c in FindVisualChildren<Label>(item))
            {
                ArrayTag = c.Tag.ToString().Split('-');
                if (ArrayTag[0].Equals(this.IdFilhoTreeview))
                {
                    Descricao = c.Content.ToString();
                    break;
                }
            }

            // The test uses ArrayTag as left by the loop above.
            if (ArrayTag[1].Equals("F"))
            {
                MessageBox.Show("O item " + Descricao + "\r\n\r\nNão pode conter estrutura!", "Norvik - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            CriarPasta NovaPasta = new CriarPasta();
            NovaPasta.Owner = this.Owner;
            // Passes the parent id and its label text to the dialog before it is shown.
            NovaPasta._CriarPasta(ArrayTag[0], Descricao);

            if (NovaPasta.ShowDialog() == true)
            {
                TreeViewItem Filho = new TreeViewItem();
                // The folder label has no cost suffix; with Mascara "01" and NomePasta "Tools" it
                // reads "01 - Tools". The flags make it a valid folder that may hold children.
                Filho.Header = await CriaPainel(@"/Icons;component/Imagens_16x16/Folder/orange-folder.png", SharedVariables.apps.Mascara + " - " + SharedVariables.apps.NomePasta, Convert.ToInt32(SharedVariables.apps.ID_Pasta), true, true, true);
                Filho.Tag = SharedVariables.apps.ID_Pasta;
                Filho.ContextMenu = menuPasta;
                // Adding to the clicked node's Items shows the folder at once without rebuilding
                // the tree.
                item.Items.Add(Filho);
            }
        }

        /// <summary>
        /// Finds the parent id from the first label under the node's container, loads the rows
        /// returned for the node's id in "ID_FILHO" mode, and deletes each one's link to that
        /// parent. The node is hidden only when the last delete reports success.
        /// </summary>
        private async void ExcluirItem_Click(object sender, RoutedEventArgs e)
        {
            //get the clicked MenuItem
            var menuItem = (MenuItem)sender;

            //get the ContextMenu for the menuItem
            var contextMenu = (ContextMenu)menuItem.Parent;

            //that ContextMenu's PlacementTarget should be your TreeViewItem.
            var item = (TreeViewItem)contextMenu.PlacementTarget;

            // Starts false, so an empty row list leaves the node visible.
            bool Result = false;

            string xID_PAI = "";
            string xID_FILHO = "";
            this.ArrayTagIdPai = null;
            TreeViewItem xitem = (TreeViewItem)contextMenu.PlacementTarget;
            if (xitem != null)
            {
                // ItemsControlFromItemContainer gives the TreeViewItem or the tree that owns this
                // node; its first label supplies the parent id.
                ItemsControl parent = ItemsControl.ItemsControlFromItemContainer(xitem);
                if (parent != null)
                {
                    foreach (Label c in FindVisualChildren<Label>(parent))
                    {
                        ArrayTagIdPai = c.Tag.ToString().Split('-');
                        xID_PAI = ArrayTagIdPai[0];
                        break;
                    }
                }
            }

            this.ArrayTag = null;
            foreach (Label c in FindVisualChildren<Label>(item))
            {
                ArrayTag = c.Tag.ToString().Split('-');
                if (ArrayTag[0].Equals(this.IdFilhoTreeview))
                {
                    ArrayTag = c.Tag.ToString().Split('-');

                    // Busca as informações dos itens filhos
                    EvreVik.Selects.SelectEstruturas s_Detalhe_Filho = new EvreVik.Selects.SelectEstruturas();
                    // The loop below reads s_Detalhe_Filho.ListEstrutura after this awaited call
                    // rather than a returned value.
                    await s_Detalhe_Filho.ListaEstrutura(StrCnn, ArrayTag[0], "ID_FILHO");

                    // Exclui cada um dos itens.
                    foreach (classEstrutura x in s_Detalhe_Filho.ListEstrutura)
                    {
                        // Each pass overwrites Result. Example: x.id_prod 15 and xID_PAI "7"
                        // delete the row where id_prod='15' and id_pai='7'.
                        Result = await Update.ExcSql(SharedVariables.apps.StrConn, 
                            "delete from produto_estrutura where id_prod ='" + x.id_prod.ToString() + 
                            "' and id_pai='" + xID_PAI + "'");
                    }


                    if (!Result)
                    {
                        break;
                    }

                    // Collapsed hides the node but leaves it in its parent's Items; it disappears
                    // for good on the next MontaTreeView.
                    item.Visibility = Visibility.Collapsed;
                    break;
                }
            }
        }

        /// <summary>
        /// Collects the rows returned for the folder's id in "ID_FILHO" mode, checks that the
        /// parent id and each child id are integers, hands each to CustomDialogEstrutura and hides
        /// the node only when the dialog returns true. This method issues no delete itself.
        /// </summary>
        private async void ExcluirPasta_Click(object sender, RoutedEventArgs e)
        {
            //get the clicked MenuItem
            var menuItem = (MenuItem)sender;

            //get the ContextMenu for the menuItem
            var contextMenu = (ContextMenu)menuItem.Parent;

            //that ContextMenu's PlacementTarget should be your TreeViewItem.
            var item = (TreeViewItem)contextMenu.PlacementTarget;

            string xID_PAI = "";
            string xID_FILHO = "";
            this.ArrayTagIdPai = null;
            TreeViewItem xitem = (TreeViewItem)contextMenu.PlacementTarget;
            if (xitem != null)
            {
                // Parent lookup as in ExcluirItem_Click; without a parent label xID_PAI stays ""
                // and the integer check below fails.
                ItemsControl parent = ItemsControl.ItemsControlFromItemContainer(xitem);
                if (parent != null)
                {
                    foreach (Label c in FindVisualChildren<Label>(parent))
                    {
                        ArrayTagIdPai = c.Tag.ToString().Split('-');
                        xID_PAI = ArrayTagIdPai[0];
                        break;
                    }
                }
            }

            this.ArrayTag = null;
            foreach (Label c in FindVisualChildren<Label>(item))
            {
                ArrayTag = c.Tag.ToString().Split('-');
                if (ArrayTag[0].Equals(this.IdFilhoTreeview))
                {
                    ArrayTag = c.Tag.ToString().Split('-');

                    try
                    {
                        CustomDialogEstrutura CustomDialog = new CustomDialogEstrutura();
                        CustomDialog.Owner = this.Owner;

                        // Busca as informações dos itens filhos
                        EvreVik.Selects.SelectEstruturas s_Detalhe_Filho = new EvreVik.Selects.SelectEstruturas();
                        // Reads the list filled by this call on the next line; an exception
                        // anywhere in the block ends the handler through the catch without a
                        // message.
                        await s_Detalhe_Filho.ListaEstrutura(StrCnn, ArrayTag[0], "ID_FILHO");

                        // Exclui cada um dos itens.
                        foreach (classEstrutura x in s_Detalhe_Filho.ListEstrutura)
                        {
                            // A non-integer parent or child id shows the message and returns
                            // before the dialog opens.
                            if (!Aux.IsInteiro(xID_PAI) || !Aux.IsInteiro(x.id_prod.ToString()))
                            {
                                MessageBox.Show("Selecione o item antes de tentar excluir!", "Norvik - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                                return;
                            }

                            // Each row is passed with its own id, the parent id and its product
                            // id; several rows mean several calls on the same dialog.
                            CustomDialog.ValoresIniciais(x.id, xID_PAI, x.id_prod.ToString());
                        }

                        if (CustomDialog.ShowDialog() == true)
                        {
                            item.Visibility = Visibility.Collapsed;
                        }
                        break;
                    }
                    catch (Exception)
                    {
                        // Errors are swallowed here, so a failed load or dialog leaves the node
                        // visible with no message.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Reopens CriarPasta in rename mode for the matching folder label, preselects its current
        /// unit, and on confirmation updates the label text and the matching grid row's description
        /// and unit.
        /// </summary>
        private async void RenomearPasta_Click(object sender, RoutedEventArgs e)
        {
            //get the clicked MenuItem
            var menuItem = (MenuItem)sender;

            //get the ContextMenu for the menuItem
            var contextMenu = (ContextMenu)menuItem.Parent;

            //that ContextMenu's PlacementTarget should be your TreeViewItem.
            var item = (TreeViewItem)contextMenu.PlacementTarget;

            this.ArrayTagIdPai = null;
            TreeViewItem xitem = (TreeViewItem)contextMenu.PlacementTarget;
            if (xitem != null)
            {
                ItemsControl parent = ItemsControl.ItemsControlFromItemContainer(xitem);
                if (parent != null)
                {
                    foreach (Label c in FindVisualChildren<Label>(parent))
                    {
                        ArrayTagIdPai = c.Tag.ToString().Split('-');
                        break;
                    }
                }
            }

            this.ArrayTag = null;
            foreach (Label c in FindVisualChildren<Label>(item))
            {
                ArrayTag = c.Tag.ToString().Split('-');
                if (ArrayTag[0].Equals(this.IdFilhoTreeview))
                {

                    // The label text is "code - name - cost", so splitting on '-' gives the code
                    // in [0] and the name in [1]; a name that itself contains '-' is cut at its
                    // first '-'.
                    string Texto = c.Content.ToString();
                    string[] ArrayFind = Texto.Split('-');

                    CriarPasta NovaPasta = new CriarPasta();
                    NovaPasta.Owner = this.Owner;
                    // Example: text "010 - Old - 5.00" gives ArrayFind[0] "010 " and ArrayFind[1]
                    // " Old ", so "Old" is shown as the current name.
                    NovaPasta._CriarPasta(ArrayTag[0], ArrayFind[1].Trim());
                    // The same CriarPasta window is relabelled so it reads as a rename instead of
                    // a new folder.
                    NovaPasta.Title = "Renomear Pasta";
                    NovaPasta.txtDestino.Text = "Nome Atual:";
                    NovaPasta.txtNomePasta.Text = "Digite um novo nome para está pasta:";

                    // Unit currently stored for the folder id; the loop selects the entry in the
                    // dialog's unit list whose sigla equals it, or leaves the selection alone when
                    // none does.
                    string Unidade = await s_Estru.RetUnidUso(SharedVariables.apps.StrConn, ArrayTag[0].Trim());
                    foreach (var x in NovaPasta.s_unidU.ListUnidades)
                    {
                        if (x.sigla.Equals(Unidade))
                        {
                            NovaPasta.cbxUniUso.SelectedItem = x;
                            break;
                        }
                    }

                    // Cancelling leaves label and grid as they were.
                    if (NovaPasta.ShowDialog() != true)
                        break;

                    // Continuing the example, "010 " + "- " + "New" gives "010 - New"; the cost
                    // suffix is dropped until the tree is rebuilt.
                    c.Content = ArrayFind[0] + "- " + SharedVariables.apps.NomePasta;
                    // Only the first grid row with the folder's id is changed.
                    foreach (var x in ListEstrutura)
                    {
                        if (x.id_prod == Convert.ToInt32(ArrayTag[0]))
                        {
                            x.descricao = SharedVariables.apps.NomePasta;
                            x.unidade = SharedVariables.apps.UnidadeUso;
                            break;
                        }
                    }

                    // Items.Refresh redraws the grid so the changed description and unit show up.
                    GridDetalheEstrutura.Items.Refresh();

                    break;
                }
            }
        }
        #region Botões de Pesquisa, adiciona e Limpar todos os campos para exibir o resultado da TreeViewItem

        //Pesquisa novo produto para adicionar na árvore.
        private async void btnPesquisa_Click(object sender, RoutedEventArgs e)
        {
            // Opens Tabela_Produto in its "ESTRUTURA" mode with an OK button and a fixed size; on
            // confirmation the first picked product becomes the tree root.
            Tabela_Produto TabelaDeProduto = new Tabela_Produto();
            TabelaDeProduto.Owner = this.Owner;
            TabelaDeProduto.Width = 800;
            TabelaDeProduto.Height = 400;
            TabelaDeProduto.btnOk.Visibility = Visibility.Visible;
            TabelaDeProduto.ResizeMode = ResizeMode.NoResize;
            // The "E" argument is passed as given to the lookup window's filter.
            TabelaDeProduto.BuscaApenasMateriaPrima("E");
            TabelaDeProduto.DefineTipoTelaChamada("ESTRUTURA");
            TabelaDeProduto.mnEstruProd.Visibility = Visibility.Collapsed;
            if (TabelaDeProduto.ShowDialog() == true)
            {
                // The editors are cleared and the tree rebuilt only when the dialog returns true
                // and the picked list exists.
                if (app.Produto != null)
                {
                    foreach (var produto in app.Produto)
                    {
                        edtCod.Text = "";
                        edtDesc.Text = "";
                        edtQtd.Text = "";
                        edtUnid.Text = "";

                        // Defaults for a fresh product: start date today, end date the same fixed
                        // literal year that IncluirItemEstrutura and Gravar write, every flag
                        // cleared.
                        cbxDtInicio.SelectedDate = DateTime.Now;
                        cbxDtFim.SelectedDate = new DateTime(2117, 01, 01);
                        chkCheckList.IsChecked = false;
                        chkCusto.IsChecked = false;
                        chkFantasma.IsChecked = false;
                        chkPackingList.IsChecked = false;
                        chkTercerizado.IsChecked = false;
                        
                        // The caption also serves btnEditar_Click as the test that a product is
                        // loaded.
                        edtEditandoEm.Text = produto.codigo + " - " + produto.descricao;
                        Id_PaiPrincipal = produto.id_prod;

                        //Monta TreeView
                        await MontaTreeView(produto.id_prod.ToString());

                        // Only the first picked product is used; any others are ignored.
                        break;
                    }
                }
            }
        }

        //Com essa rotina "ExpandAllNodes" vou expandir toda a árvore.
        private void ExpandAllNodes(TreeViewItem rootItem)
        {
            // Depth-first: each child's descendants are expanded before the child itself;
            // rootItem's own IsExpanded is left as it is.
            foreach (var item in rootItem.Items)
            {
                TreeViewItem treeItem = (TreeViewItem)item;
                if (treeItem != null)
                {
                    // Recursion goes as deep as the tree, at most six levels below the root as
                    // built here.
                    ExpandAllNodes(treeItem);
                    treeItem.IsExpanded = true;
                }
            }
        }

        //Com essa rotina "FechaAllNodes" vou Fechar toda a árvore.
        private void FechaAllNodes(TreeViewItem rootItem)
        {
            foreach (var item in rootItem.Items)
            {
                TreeViewItem treeItem = (TreeViewItem)item;
                if (treeItem != null)
                {
                    ExpandAllNodes(treeItem);
                    treeItem.IsExpanded = false;
                }
            }
        }
        #endregion

        #region Métodos que criam e montam a árvore dos itens
        //Método que monta a árvore principal.
        private async Task<bool> MontaTreeView(string Id_Pai)
        {
            // Unbinding first keeps the grid from showing the previous list while the new one
            // loads.
            GridDetalheEstrutura.ItemsSource = null;
            // The returned list feeds the grid, and the loop further down reads
            // s_Estru.ListEstrutura filled by the same call.
            ListEstrutura = await s_Estru.ListaEstrutura(SharedVariables.apps.StrConn, Id_Pai, "IDs");
            ItemNaTabela = Convert.ToInt32(Id_Pai);
            GridDetalheEstrutura.ItemsSource = ListEstrutura;
            GridDetalheEstrutura.SelectedIndex = 0;

            // Old nodes are dropped before the rebuild so repeated calls do not stack copies of
            // the tree.
            Limpar();
            tv.Items.Clear();

            // A new root item, already expanded so the first level shows without a click.
            NoPai = new TreeViewItem();
            NoPai.IsExpanded = true;

            //A primeira parte é responsável por incluir uma família na Tree.
            await s_Prod.ListaProduto(SharedVariables.apps.StrConn, Id_Pai, "ID", 0, false);
            // Only the first product returned for the root id is used; with none, NoPai is never
            // added to tv and the tree stays empty although children are still attached to it.
            foreach (classProduto p in s_Prod.ListProduto)
            {

                #region MostraCustoItem
                string Valor = "";
                switch (MostrarCustoComImp)
                {
                    case "COM_IMP":
                        // Example: custo_com_imp 12.5 with CasasDecimais 2 formats as " - " plus
                        // 12.5 in the current culture's currency with two decimals; the
                        // double.Parse round trip uses the current culture both ways.
                        Valor = " - " + double.Parse(p.custo_com_imp.ToString()).ToString("c" + CasasDecimais.ToString());
                        break;
                    case "SEM_IMP":
                        Valor = " - " + double.Parse(p.custo_sem_imp.ToString()).ToString("c" + CasasDecimais.ToString());
                        break;
                }
                #endregion

                // id_grupo -1 marks a product that acts as a folder: orange folder icon and the
                // folder menu.
                if (p.id_grupo == -1)
                {
                    NoPai.Foreground = Brushes.Red;
                    NoPai.Header = await CriaPainel(@"/Icons;component/Imagens_16x16/Folder/orange-folder.png", p.codigo + " - " + p.descricao + Valor, p.id_prod, true, true, true);
                    NoPai.ContextMenu = menuPasta;
                }
                else
                {
                    NoPai.Header = await CriaPainel(@"/Icons;component/Imagens_16x16/unidade16.png", p.codigo + " - " + p.descricao + Valor, p.id_prod, p.contem_estrutura, false, true);
                    NoPai.ContextMenu = menu;
                }

                // The root goes into tv before its children are attached; the children show
                // because NoPai is expanded.
                tv.Items.Add(NoPai);

                // With no node selected, inserts go under the root.
                getNode = NoPai;
                break;
            }

            // Each child row shows qtd times cost; example qtd 3 and custo_com_imp 2.5 display
            // 7.5. Rows that may hold children become Nivel1 and recurse; the others become plain
            // leaves.
            bool TemFilhos = false;
            // Esse é prioritário, tendo que ficar na frente do "For"
            foreach (classEstrutura N1 in s_Estru.ListEstrutura)
            {
                TemFilhos = true;
                string Valor = "";

                #region MostraCustoItem
                switch (MostrarCustoComImp)
                {
                    case "COM_IMP":
                        Valor = " - " + double.Parse((N1.qtd * N1.custo_com_imp).ToString()).ToString("c" + CasasDecimais.ToString());
                        break;
                    case "SEM_IMP":
                        Valor = " - " + double.Parse((N1.qtd * N1.custo_sem_imp).ToString()).ToString("c" + CasasDecimais.ToString());
                        break;
                }
                #endregion

                if (N1.contem_estrutura)
                {
                    Nivel1 = new TreeViewItem();

                    if (N1.pasta)
                        Nivel1.ContextMenu = menuPasta;
                    else
                        Nivel1.ContextMenu = menu;

                    // The icon path comes from the row's img_contem_estrutura, but CriaPainel
                    // replaces it with the folder icon when pasta is true.
                    Nivel1.Header = await CriaPainel(N1.img_contem_estrutura, N1.cod_prod + " - " + N1.descricao + Valor, N1.id_prod, N1.contem_estrutura, N1.pasta, N1.item_valido);
                    NoPai.Items.Add(Nivel1);

                    // Awaiting here before the next sibling matters: add_filho_Nivel2 appends to
                    // the shared Nivel1, so letting the next sibling replace Nivel1 first would
                    // send grandchildren to the wrong node.
                    await add_filho_Nivel2(N1.id_prod.ToString());
                }
                else
                {
                    // Leaf rows reuse the shared Child field; each gets a new item, so earlier
                    // leaves are not affected.
                    Child = new TreeViewItem();

                    if (N1.pasta)
                        Child.ContextMenu = menuPasta;
                    else
                        Child.ContextMenu = menu;

                    Child.Header = await CriaPainel(N1.img_contem_estrutura, N1.cod_prod + " - " + N1.descricao + Valor, N1.id_prod, N1.contem_estrutura, N1.pasta, N1.item_valido);
                    NoPai.Items.Add(Child);
                }
            }

            return true;
        }

        //-- Daqui por diante os itens são identicos, para facilitar o entendimento os comentários foram colocados apenas em um deles.
        //-- O foco do Level(X) é sempre no item anterior ao da classe que está sendo executada, como mostrado abaixo.
        //-- evento que adiciona os filho na tree do Level1.
        private async Task<bool> add_filho_Nivel2(string id_prod)
        {
            // A new query object per call keeps nested calls from replacing the list this loop is
            // walking; s_Prod, by contrast, is shared.
            EvreVik.Selects.SelectEstruturas s_N1 = new EvreVik.Selects.SelectEstruturas();
            bool TemFilhos = false;

            //Usar a instância abaixo para todas as rotinas descendentes.
            await s_N1.ListaEstrutura(SharedVariables.apps.StrConn, id_prod, "IDs");
            // Same pattern as the root loop, one level down: structured rows become Nivel2 under
            // Nivel1 and recurse, the rest become leaves under Nivel1.
            foreach (global::ViewModel.classEstrutura N1 in s_N1.ListEstrutura)
            {
                TemFilhos = true;
                string Valor = "";
                #region MostraCustoItem
                switch (MostrarCustoComImp)
                {
                    case "COM_IMP":
                        Valor = " - " + double.Parse((N1.qtd * N1.custo_com_imp).ToString()).ToString("c" + CasasDecimais.ToString());
                        break;
                    case "SEM_IMP":
                        Valor = " - " + double.Parse((N1.qtd * N1.custo_sem_imp).ToString()).ToString("c" + CasasDecimais.ToString());
                        break;
                }
                #endregion

                if (N1.contem_estrutura)
                {
                    Nivel2 = new TreeViewItem();
                    Nivel2.Header = await CriaPainel(N1.img_contem_estrutura, N1.cod_prod + " - " + N1.descricao + Valor, N1.id_prod, N1.contem_estrutura, N1.pasta, N1.item_valido);

                    if (N1.pasta)
                        Nivel2.ContextMenu = menuPasta;
                    else
                        Nivel2.ContextMenu = menu;

                    // Nivel1 here is the node the caller created just before awaiting this method.
                    Nivel1.Items.Add(Nivel2);

                    //NOTA: Todas essas rotinas são somente para criar as estruturas Em forma de Arvores proporcionais.
                    await add_filho_Nivel3(N1.id_prod.ToString());

                }
                else
                {
                    Child = new TreeViewItem();
                    Child.Header = await CriaPainel(N1.img_contem_estrutura, N1.cod_prod + " - " + N1.descricao + Valor, N1.id_prod, N1.contem_estrutura, N1.pasta, N1.item_valido);

                    if (N1.pasta)
                        Child.ContextMenu = menuPasta;
                    else
                        Child.ContextMenu = menu;

                    Nivel1.Items.Add(Child);
                }
            }


            // TemFilhos becomes true as soon as one child row is read, so this branch runs only
            // for an empty child list.
            if (!TemFilhos)
            {
                await s_Prod.ListaProduto(SharedVariables.apps.StrConn, id_prod, "TODOS_ID", 0, false);
                foreach (classProduto p in s_Prod.ListProduto)
                {
                    Nivel2 = new TreeViewItem();
                    string Valor = "";
                    #region MostraCustoItem
                    switch (MostrarCustoComImp)
                    {
                        case "COM_IMP":
                            Valor = " - " + double.Parse(p.custo_com_imp.ToString()).ToString("c" + CasasDecimais.ToString());
                            break;
                        case "SEM_IMP":
                            Valor = " - " + double.Parse(p.custo_sem_imp.ToString()).ToString("c" + CasasDecimais.ToString());
                            break;
                    }
                    #endregion

                    if (p.id_grupo == -1)
                    {
                        Nivel2.Header = await CriaPainel(@"/Icons;component/Imagens_16x16/Folder/orange-folder.png", p.codigo + " - " + p.descricao + Valor, p.id_prod, true, true, true);
                        Nivel2.ContextMenu = menuPasta;
                    }
                    else
                    {
                        Nivel2.Header = await CriaPainel(@"/Icons;component/Imagens_16x16/unidade16.png", p.codigo + " - " + p.descricao + Valor, p.id_prod, false, false, true);
                        Nivel2.ContextMenu = menu;
                    }
                }
            }

            return true;
        }

        private async Task<bool> add_filho_Nivel3(string id_prod)
        {
            // Own query object for the same reason as in add_filho_Nivel2; rows attach to Nivel2,
            // set by the caller.
            EvreVik.Selects.SelectEstruturas s_N1 = new EvreVik.Selects.SelectEstruturas();
            bool TemFilhos = false;

            await s_N1.ListaEstrutura(SharedVariables.apps.StrConn, id_prod, "IDs");
            foreach (global::ViewModel.classEstrutura N1 in s_N1.ListEstrutura)
            {
                TemFilhos = true;
                string Valor = "";
                #region MostraCustoItem
                switch (MostrarCustoComImp)
                {
                    case "COM_IMP":
                        Valor = " - " + double.Parse((N1.qtd * N1.custo_com_imp).ToString()).ToString("c" + CasasDecimais.ToString());
                        break;
                    case "SEM_IMP":
                        Valor = " - " + double.Parse((N1.qtd * N1.custo_sem_imp).ToString()).ToString("c" + CasasDecimais.ToString());
                        break;
                }
                #endregion

                if (N1.contem_estrutura)
                {
                    Nivel3 = new TreeViewItem();
                    Nivel3.Header = await CriaPainel(N1.img_contem_estrutura, N1.cod_prod + " - " + N1.descricao + Valor, N1.id_prod, N1.contem_estrutura, N1.pasta, N1.item_valido);

                    if (N1.pasta)
                        Nivel3.ContextMenu = menuPasta;
                    else
                        Nivel3.ContextMenu = menu;

                    // Structured rows become Nivel3 under Nivel2 and the walk continues at
                    // add_filho_Nivel4.
                    Nivel2.Items.Add(Nivel3);

                    await add_filho_Nivel4(N1.id_prod.ToString());
                }
                else
                {
                    Child = new TreeViewItem();
                    Child.Header = await CriaPainel(N1.img_contem_estrutura, N1.cod_prod + " - " + N1.descricao + Valor, N1.id_prod, N1.contem_estrutura, N1.pasta, N1.item_valido);

                    if (N1.pasta)
                        Child.ContextMenu = menuPasta;
                    else
                        Child.ContextMenu = menu;

                    Nivel2.Items.Add(Child);

                }
            }

            // Here the product lookup runs before the TemFilhos test, so it happens even when
            // child rows were found.
            await s_Prod.ListaProduto(SharedVariables.apps.StrConn, id_prod, "TODOS_ID", 0, false);
            if (!TemFilhos)
            {
                foreach (classProduto p in s_Prod.ListProduto)
                {
                    string Valor = "";
                    #region MostraCustoItem
                    switch (MostrarCustoComImp)
                    {
                        case "COM_IMP":
                            Valor = " - " + double.Parse(p.custo_com_imp.ToString()).ToString("c" + CasasDecimais.ToString());
                            break;
                        case "SEM_IMP":
                            Valor = " - " + double.Parse(p.custo_sem_imp.ToString()).ToString("c" + CasasDecimais.ToString());
                            break;
                    }
                    #endregion

                    Nivel3 = new TreeViewItem();
                    if (p.id_grupo == -1)
                    {
                        Nivel3.Header = await CriaPainel(@"/Icons;component/Imagens_16x16/Folder/orange-folder.png", p.codigo + " - " + p.descricao + Valor, p.id_prod, true, true, true);
                        Nivel3.ContextMenu = menuPasta;
                    }
                    else
                    {
                        Nivel3.Header = await CriaPainel(@"/Icons;component/Imagens_16x16/unidade16.png", p.codigo + " - " + p.descricao + Valor, p.id_prod, false, false, true);
                        Nivel3.ContextMenu = menu;
                    }
                }
            }
            return true;
        }

        private async Task<bool> add_filho_Nivel4(string id_prod)
        {
            // Third level below the root: rows attach to Nivel3, and structured ones recurse into
            // add_filho_Nivel5.
            EvreVik.Selects.SelectEstruturas s_N1 = new EvreVik.Selects.SelectEstruturas();
            bool TemFilhos = false;

            await s_N1.ListaEstrutura(SharedVariables.apps.StrConn, id_prod, "IDs");
            foreach (global::ViewModel.classEstrutura N1 in s_N1.ListEstrutura)
            {
                TemFilhos = true;
                string Valor = "";
                #region MostraCustoItem
                switch (MostrarCustoComImp)
                {
                    case "COM_IMP":
                        Valor = " - " + double.Parse((N1.qtd * N1.custo_com_imp).ToString()).ToString("c" + CasasDecimais.ToString());
                        break;
                    case "SEM_IMP":
                        Valor = " - " + double.Parse((N1.qtd * N1.custo_sem_imp).ToString()).ToString("c" + CasasDecimais.ToString());
                        break;
                }
                #endregion
                if (N1.contem_estrutura)
                {
                    Nivel4 = new TreeViewItem();
                    Nivel4.Header = await CriaPainel(N1.img_contem_estrutura, N1.cod_prod + " - " + N1.descricao + Valor, N1.id_prod, N1.contem_estrutura, N1.pasta, N1.item_valido);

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
                    Child.Header = await CriaPainel(N1.img_contem_estrutura, N1.cod_prod + " - " + N1.descricao + Valor, N1.id_prod, N1.contem_estrutura, N1.pasta, N1.item_valido);

                    if (N1.pasta)
                        Child.ContextMenu = menuPasta;
                    else
                        Child.ContextMenu = menu;

                    Nivel3.Items.Add(Child);
                }
            }

            await s_Prod.ListaProduto(SharedVariables.apps.StrConn, id_prod, "TODOS_ID", 0, false);
            if (!TemFilhos)
            {
                foreach (classProduto p in s_Prod.ListProduto)
                {
                    Nivel4 = new TreeViewItem();
                    string Valor = "";
                    #region MostraCustoItem
                    switch (MostrarCustoComImp)
                    {
                        case "COM_IMP":
                            Valor = " - " + double.Parse(p.custo_com_imp.ToString()).ToString("c" + CasasDecimais.ToString());
                            break;
                        case "SEM_IMP":
                            Valor = " - " + double.Parse(p.custo_sem_imp.ToString()).ToString("c" + CasasDecimais.ToString());
                            break;
                    }
                    #endregion
                    if (p.id_grupo == -1)
                    {
                        Nivel4.Header = await CriaPainel(@"/Icons;component/Imagens_16x16/Folder/orange-folder.png", p.codigo + " - " + p.descricao + Valor, p.id_prod, true, true, true);
                        Nivel4.ContextMenu = menuPasta;
                    }
                    else
                    {
                        Nivel4.Header = await CriaPainel(@"/Icons;component/Imagens_16x16/unidade16.png", p.codigo + " - " + p.descricao + Valor, p.id_prod, false, false, true);
                        Nivel4.ContextMenu = menu;
                    }
                }
            }

            return true;
        }

        private async Task<bool> add_filho_Nivel5(string id_prod)
        {
            // Fourth level below the root: rows attach to Nivel4, and structured ones recurse into
            // add_filho_Nivel6.
            EvreVik.Selects.SelectEstruturas s_N1 = new EvreVik.Selects.SelectEstruturas();
            bool TemFilhos = false;

            await s_N1.ListaEstrutura(SharedVariables.apps.StrConn, id_prod, "IDs");
            foreach (global::ViewModel.classEstrutura N1 in s_N1.ListEstrutura)
            {
                TemFilhos = true;
                string Valor = "";
                #region MostraCustoItem
                switch (MostrarCustoComImp)
                {
                    case "COM_IMP":
                        Valor = " - " + double.Parse((N1.qtd * N1.custo_com_imp).ToString()).ToString("c" + CasasDecimais.ToString());
                        break;
                    case "SEM_IMP":
                        Valor = " - " + double.Parse((N1.qtd * N1.custo_sem_imp).ToString()).ToString("c" + CasasDecimais.ToString());
                        break;
                }
                #endregion
                if (N1.contem_estrutura)
                {
                    Nivel5 = new TreeViewItem();
                    Nivel5.Header = await CriaPainel(N1.img_contem_estrutura, N1.cod_prod + " - " + N1.descricao + Valor, N1.id_prod, N1.contem_estrutura, N1.pasta, N1.item_valido);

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
                    Child.Header = await CriaPainel(N1.img_contem_estrutura, N1.cod_prod + " - " + N1.descricao + Valor, N1.id_prod, N1.contem_estrutura, N1.pasta, N1.item_valido);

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
                foreach (classProduto p in s_Prod.ListProduto)
                {
                    Nivel5 = new TreeViewItem();
                    string Valor = "";
                    #region MostraCustoItem
                    switch (MostrarCustoComImp)
                    {
                        case "COM_IMP":
                            Valor = " - " + double.Parse(p.custo_com_imp.ToString()).ToString("c" + CasasDecimais.ToString());
                            break;
                        case "SEM_IMP":
                            Valor = " - " + double.Parse(p.custo_sem_imp.ToString()).ToString("c" + CasasDecimais.ToString());
                            break;
                    }
                    #endregion
                    if (p.id_grupo == -1)
                    {
                        Nivel5.Header = await CriaPainel(@"/Icons;component/Imagens_16x16/Folder/orange-folder.png", p.codigo + " - " + p.descricao + Valor, p.id_prod, true, true, true);
                        Nivel5.ContextMenu = menuPasta;
                    }
                    else
                    {
                        Nivel5.Header = await CriaPainel(@"/Icons;component/Imagens_16x16/unidade16.png", p.codigo + " - " + p.descricao + Valor, p.id_prod, false, false, true);
                        Nivel5.ContextMenu = menu;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Last level built: only rows that hold no children are added, as leaves under Nivel5, so
        /// the tree shows at most six levels under the root.
        /// </summary>
        private async Task<bool> add_filho_Nivel6(string id_prod)
        {
            EvreVik.Selects.SelectEstruturas s_N1 = new EvreVik.Selects.SelectEstruturas();

            await s_N1.ListaEstrutura(SharedVariables.apps.StrConn, id_prod, "IDs");
            foreach (global::ViewModel.classEstrutura N1 in s_N1.ListEstrutura)
            {
                string Valor = "";
                #region MostraCustoItem
                switch (MostrarCustoComImp)
                {
                    case "COM_IMP":
                        Valor = " - " + double.Parse((N1.qtd * N1.custo_com_imp).ToString()).ToString("c" + CasasDecimais.ToString());
                        break;
                    case "SEM_IMP":
                        Valor = " - " + double.Parse((N1.qtd * N1.custo_sem_imp).ToString()).ToString("c" + CasasDecimais.ToString());
                        break;
                }
                #endregion
                // Rows flagged contem_estrutura at this depth are skipped and do not show in the
                // tree.
                if (!N1.contem_estrutura)
                {
                    Child = new TreeViewItem();
                    // Leaves here always use the fixed leaf icon instead of the row's
                    // img_contem_estrutura.
                    Child.Header = await CriaPainel(@"/Icons;component/Imagens_16x16/folha16x16.png", N1.cod_prod + " - " + N1.descricao + Valor, N1.id_prod, N1.contem_estrutura, N1.pasta, N1.item_valido);

                    if (N1.pasta)
                        Child.ContextMenu = menuPasta;
                    else
                        Child.ContextMenu = menu;

                    Nivel5.Items.Add(Child);
                }
            }
            return true;
        }

        #endregion

        #region Métodos para selecionar, alterar o valor, dar foco, duploclick, retirar foco do item selecionado na TreeView.
        //Evento que define o valor padrão da fonte do item.
        private void tv_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Counts the selected node's depth: 1 for the node itself plus one per TreeViewItem
            // ancestor, so a child of the root gives 2.
            int i = 0;
            var tv = sender as TreeView;

            //Pega o controle.
            var elemento = tv.Template.FindName("_tv_scrollviewer_", tv) as ScrollViewer;
            //Aqui acontece a mágica, o scroll torna a ir para o lado esquerdo.
            elemento.ScrollToHorizontalOffset(0);

            // Refreshes the shared selection state: parent tag, node id, code, and the white
            // colour of the selected label.
            if (tv.SelectedValue != null)
            {
                i++;
                TreeViewItem node = tv.SelectedItem as TreeViewItem;
                // Every later menu or toolbar insert attaches under this node.
                getNode = tv.SelectedItem as TreeViewItem;
                this.ArrayTagIdPai = null;

                if (node != null)
                {
                    // Parent tag comes from the first label in the parent container; for the root,
                    // whose container is the tree, that is the root's own label.
                    ItemsControl parent = ItemsControl.ItemsControlFromItemContainer(node);
                    if (parent != null)
                    {
                        foreach (Label c in FindVisualChildren<Label>(parent))
                        {
                            ArrayTagIdPai = c.Tag.ToString().Split('-');
                            break;
                        }
                    }
                }

                // Only the first label, the node's header, is handled; its colour is saved before
                // it turns white so tv_LostFocus can put it back.
                foreach (Label c in FindVisualChildren<Label>(node))
                {
                    string Texto = c.Content.ToString();
                    CorDaFonte = c.Foreground;
                    c.Foreground = Brushes.White;
                    string[] ArrayFind = Texto.Split('-');
                    RefCodeTreeview = ArrayFind[0].Trim();

                    ArrayTag = c.Tag.ToString().Split('-');
                    IdFilhoTreeview = ArrayTag[0];
                    // Convert.ToInt32 parses the id text of the tag, e.g. "42" from "42-T".
                    IdItemSelecionado = Convert.ToInt32(IdFilhoTreeview);
                    break;
                }

                // Selects and scrolls to the grid row whose id_prod equals the node id; if the
                // grid lists another node's children, no row matches and the grid selection stays.
                foreach (var drv in GridDetalheEstrutura.ItemsSource)
                {
                    if ((((classEstrutura)drv).id_prod) == (long)Convert.ToUInt32(IdFilhoTreeview))
                    {
                        GridDetalheEstrutura.SelectedItem = drv;
                        GridDetalheEstrutura.ScrollIntoView(drv);
                        break;
                    }
                }

                //Descobre em qual nivel da estrutura esta o item selecionado.
                ItemsControl parenti = ItemsControl.ItemsControlFromItemContainer(node);

                // Walks up containers until the tree itself is reached, adding one per
                // TreeViewItem level.
                while (parenti is TreeViewItem)
                {
                    i++;
                    parenti = ItemsControl.ItemsControlFromItemContainer(parenti);
                }
                string LenIndex = i.ToString();
            }
        }

        //Double click para desfocar o item e exibir os itens da estrutura
        private async void tv_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Reloads the grid by product code in "CODIGO" mode and puts code and description in
            // the caption.
            var tv = sender as TreeView;
            if (tv.SelectedValue != null)
            {
                // getNode moves to the double-clicked node, so later inserts go under it.
                getNode = tv.SelectedItem as TreeViewItem;

                EvreVik.Selects.SelectEstruturas s_N1 = new EvreVik.Selects.SelectEstruturas();
                // Only the first label is used; it is painted white like a selected one.
                foreach (Label c in FindVisualChildren<Label>(getNode))
                {
                    string Texto = c.Content.ToString();
                    c.Foreground = Brushes.White;
                    string[] ArrayFind = Texto.Split('-');

                    RefCodeTreeview = ArrayFind[0].Trim();

                    ArrayTag = c.Tag.ToString().Split('-');
                    this.IdFilhoTreeview = ArrayTag[0];

                    // Example: text "010 - Pump - 5.00" gives caption "010 - Pump "; a label
                    // without '-' throws on ArrayFind[1] and the catch keeps just the whole text.
                    try
                    {
                        edtEditandoEm.Text = ArrayFind[0] + "-" + ArrayFind[1];
                    }
                    catch (Exception)
                    {
                        edtEditandoEm.Text = ArrayFind[0];
                    }
                    // The load is keyed by the trimmed code, and ItemNaTabela is left unchanged,
                    // so btnAdd_Click may still reload the grid before an insert.
                    ListEstrutura = await s_N1.ListaEstrutura(SharedVariables.apps.StrConn, ArrayFind[0].Trim(), "CODIGO");
                    GridDetalheEstrutura.ItemsSource = ListEstrutura;
                    GridDetalheEstrutura.SelectedIndex = 0;

                    break;
                }
            }
        }

        //Foi criado esse método LostFocus para após adicionar colocar a cor da fonte em red.
        private void tv_LostFocus(object sender, RoutedEventArgs e)
        {
            // Restores the selected label's colour. CorDaFonte is set in tv_SelectedItemChanged,
            // so a selection must have happened first.
            var tv = sender as TreeView;
            if (tv.SelectedValue != null)
            {
                TreeViewItem node = tv.SelectedItem as TreeViewItem;

                foreach (Label c in FindVisualChildren<Label>(node))
                {
                    // The saved brush is compared by its string form.
                    string corDaFonte = CorDaFonte.ToString();
                    Int32 Id = Convert.ToInt32(ArrayTag[0]);

                    // When the saved colour is the literal white value, the label had already been
                    // painted white, so blue is used in its place.
                    if (corDaFonte.Equals("#FFFFFFFF"))
                    {
                        c.Foreground = Brushes.Blue;
                        break;
                    }
                    c.Foreground = CorDaFonte;
                    break;
                }
            }
        }

        //Evento que desfoca da cor de fundo selecionada na TreeView
        private void tv_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Paints the selected node's first label white on every mouse up and resets the
            // horizontal scroll.
            var tv = sender as TreeView;
            if (tv.SelectedValue != null)
            {

                TreeViewItem node = tv.SelectedItem as TreeViewItem;
                // Keeps getNode on the clicked node even when the selection itself did not change.
                getNode = tv.SelectedItem as TreeViewItem;
                foreach (Label c in FindVisualChildren<Label>(node))
                {
                    c.Foreground = Brushes.White;
                    break;
                }
            }

            //Pega o controle.
            var elemento = tv.Template.FindName("_tv_scrollviewer_", tv) as ScrollViewer;
            //Aqui acontece a mágica, o scroll torna a ir para o lado esquerdo.
            elemento.ScrollToHorizontalOffset(0);

        }

        //Evento que busca os itens que compõem a Estrutura selecionada na TreeView.
        public static IEnumerable<T> FindVisualChildren<T>(FrameworkElement depObj)
           where T : FrameworkElement
        {

            // Lazy depth-first walk: each matching child is yielded before its own descendants,
            // then the next sibling follows. A caller that breaks out early stops the walk; a null
            // element yields nothing.
            if (depObj != null)
            {
                // Each visual child is cast to FrameworkElement before the type test, so the walk
                // expects FrameworkElement children.
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    FrameworkElement child = (FrameworkElement)VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T)
                    {
                        yield return (T)child;
                    }

                    // The recursion also descends below matching elements, so a Label inside a
                    // Label would be returned too.
                    foreach (T childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }
        #endregion

        private void GridDetalheEstrutura_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
        }

        private void GridDetalheEstrutura_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }

        private void GridDetalheEstrutura_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            mouse.PreviewMouseWheel(GridDetalheEstrutura, e);
        }

        //evento para verificar qual linha foi selecionada e exibir as informações dos produto. Codigo, Desc, Unid, Qtd,...
        private void GridDetalheEstrutura_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Copies the selected row into the editors and stores its product id, then loads the
            // row's photo after the grid has been updated.
            var selectedItem = GridDetalheEstrutura.SelectedItem as classEstrutura;
            if (selectedItem == null) return;

            edtCod.Text = selectedItem.cod_prod;
            edtDesc.Text = selectedItem.descricao;
            // The quantity goes through Aux.ConverterParaDecimal from its string form before
            // reaching the numeric editor.
            edtQtd.Value = Aux.ConverterParaDecimal(selectedItem.qtd.ToString());
            cbxDtInicio.Text = selectedItem.ini_validade.ToString();
            cbxDtFim.Text = selectedItem.fim_validade.ToString();
            edtUnid.Text = selectedItem.unidade;
            this.Id_Produto = selectedItem.id_prod;
            chkCusto.IsChecked = selectedItem.flg_custo;
            chkCheckList.IsChecked = selectedItem.check_list;
            chkPackingList.IsChecked = selectedItem.packing_list;
            chkTercerizado.IsChecked = selectedItem.tercerizado;
            chkFantasma.IsChecked = selectedItem.item_fantasma;
            // Tag "A" makes the menus' Loaded handlers disable the edit entries the next time a
            // menu loads.
            imgEditar.Tag = "A";

            //Busca Imagem em outra thread para no atrapalhar o carregamento do gride.
            new System.Threading.Thread(delegate ()
            {
                // The thread only posts to the dispatcher; the captured selectedItem keeps the
                // photo tied to this row even if the selection changes before the post runs.
                System.Threading.Thread.CurrentThread.IsBackground = true;

                //this runs on the Dispatcher thread
                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(async () =>
                {
                    LoaderImage.Visibility = Visibility.Visible;
                    // The async lambda runs on the UI thread; the loader image stays visible until
                    // the awaited photo arrives.
                    myFoto.Source = await auxFoto.SelectFoto(selectedItem.id_prod, SharedVariables.apps.StrConn);

                    // With no stored photo the placeholder image is shown.
                    if (myFoto.Source == null)
                    {
                        myFoto.Source = new BitmapImage(new Uri(@"/Icons;component/ImagensComum/semfoto.png", UriKind.RelativeOrAbsolute));
                    }
                    LoaderImage.Visibility = Visibility.Collapsed;
                }
                ));
            }).Start();
        }

        private void GridDetalheEstrutura_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            var item = e.Row.DataContext as classEstrutura;
            if (item != null)
            {
                // A row is highlighted when today is on or before its start or on or after its
                // end; Gravar applies the same rule to item_valido.
                if (DateTime.Now <= item.ini_validade || DateTime.Now >= item.fim_validade)
                {
                    e.Row.Background = new SolidColorBrush(Color.FromRgb(255, 183, 183));
                }
            }
        }


        private void CadProduto_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = (MenuItem)sender;
            ContextMenu contextMenu = (ContextMenu)item.Parent;
            DataGrid dataGrid = (DataGrid)contextMenu.PlacementTarget;
            // The id comes from the row of the first selected cell, then AbreCadastro opens that
            // product.
            var ID = ((classEstrutura)dataGrid.SelectedCells[0].Item).id_prod;

            SharedVariables.apps.id_produto = ID;
            AbreCadastro();
        }

        private async void mnExcluir_Click(object sender, RoutedEventArgs e)
        {
            //get the clicked MenuItem
            var menuItem = (MenuItem)sender;

            //get the ContextMenu for the menuItem
            var contextMenu = (ContextMenu)menuItem.Parent;
            // The grid that opened the menu is found through PlacementTarget, as the tree menus
            // do.
            var item = (DataGrid)contextMenu.PlacementTarget;

            classEstrutura itemProduto = (classEstrutura)item.SelectedItem;
            if (itemProduto.id_pai.ToString().Equals(""))
            {
                MessageBox.Show("Selecione o item antes de tentar excluir!", "Norvik - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // Deletes one link, the row with this parent and product id pair.
            bool Result = await Update.ExcSql(SharedVariables.apps.StrConn, "delete from produto_estrutura where id_pai ='" + itemProduto.id_pai.ToString() + "' and id_prod ='" + itemProduto.id_prod.ToString() + "'");

            if (Result)
            {
                // Removing from the collection updates the grid; the tree node stays until the
                // tree is rebuilt.
                ListEstrutura.Remove((classEstrutura)item.SelectedItem);
            }
        }

        #region Métodos diversos da classe estrutura

        //Inclui um produto no item selecionado da árvore pelo botão da barra.
        private async void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // Validar checks the selection, the "T" flag and edit mode before anything else.
            if (!Validar())
                return;

            // Example: the grid lists node 10's children while node 25 is selected, so the grid is
            // reloaded with 25's children first and the new row lands in the right list.
            if (ItemNaTabela != IdItemSelecionado)
            {
                EvreVik.Selects.SelectEstruturas s_N1 = new EvreVik.Selects.SelectEstruturas();
                ListEstrutura = await s_N1.ListaEstrutura(SharedVariables.apps.StrConn, IdItemSelecionado.ToString(), "IDs");
                GridDetalheEstrutura.ItemsSource = ListEstrutura;
            }

            // The selected node's id is the parent of the new link.
            await IncluirItemEstrutura(IdItemSelecionado);
        }

        //Este é utilizado para incluir um produto na árvore de estrutura.
        private async void AddItem_Click(object sender, RoutedEventArgs e)
        {
            // Context-menu insert: the parent is ArrayTag[0], the tag scanned last, and the grid
            // is reloaded after the insert, not before as in btnAdd_Click.
            if (!Validar())
                return;

            try
            {
                // Because the insert comes first, the row IncluirItemEstrutura adds goes into the
                // old list, which the reload below then replaces.
                await IncluirItemEstrutura(Convert.ToInt32(ArrayTag[0]));

                if (ItemNaTabela != IdItemSelecionado)
                {
                    EvreVik.Selects.SelectEstruturas s_N1 = new EvreVik.Selects.SelectEstruturas();
                    ListEstrutura = await s_N1.ListaEstrutura(SharedVariables.apps.StrConn, IdItemSelecionado.ToString(), "IDs");
                    GridDetalheEstrutura.ItemsSource = ListEstrutura;
                }

                // Selects the row whose id equals SharedVariables.apps.id_produto, which
                // IncluirItemEstrutura leaves at the last product picked.
                foreach (classEstrutura drv in ListEstrutura)
                {
                    if (drv.id_prod == SharedVariables.apps.id_produto)
                    {
                        GridDetalheEstrutura.SelectedItem = drv;
                        GridDetalheEstrutura.ScrollIntoView(drv);
                        GridDetalheEstrutura.Focus();
                        break;
                    }
                }
            }
            catch (Exception)
            {
                // Any exception, for example with no tag stored yet, ends up in this one message.
                MessageBox.Show("Para poder incluir Produto Selecione um item na Árvore de Estrutura.", "Norvik - Info", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Checks run in order: no selected node shows a message, a node tagged "F" shows another,
        /// and edit mode off returns false with no message.
        /// </summary>
        private bool Validar()
        {
            // tv's SelectedItem is null until a node is picked.
            if (tv.SelectedItem == null)
            {
                MessageBox.Show("Para poder incluir Produto Selecione um item na Árvore de Estrutura.", "Norvik - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                return false;
            }
            else if (ArrayTag[1].Equals("F"))
            {
                MessageBox.Show("Este item não pode conter estrutura.", "Norvik - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                return false;
            }
            else if (!HabilitaEdicao)
            {
                return false;
            }
            else
                return true;
        }

        /// <summary>
        /// Picks products in Tabela_Produto and, for each, rejects adding the node or its parent
        /// into itself, inserts a link with quantity 1 and the cost flag set, appends a grid row
        /// with parent IdFilhoTreeview and start now, and appends a tree item under getNode. Any
        /// failure returns false, and products already handled stay inserted.
        /// </summary>
        private async Task<bool> IncluirItemEstrutura(int id_pai)
        {
            if (!Validar())
            {
                return false;
            }

            // Same lookup window as btnPesquisa_Click, here without the "E" filter call.
            Tabela_Produto TabelaDeProduto = new Tabela_Produto();
            TabelaDeProduto.Owner = this.Owner;
            TabelaDeProduto.Width = 800;
            TabelaDeProduto.Height = 400;
            TabelaDeProduto.btnOk.Visibility = Visibility.Visible;
            TabelaDeProduto.ResizeMode = ResizeMode.NoResize;
            TabelaDeProduto.DefineTipoTelaChamada("ESTRUTURA");
            if (TabelaDeProduto.ShowDialog() == true)
            {
                bool Pasta = false;

                //Pega o valor do item que foi selecionado.
                int ID_PROD = 0;
                // Each picked product goes through the checks, the insert and the screen update
                // before the next one.
                foreach (var produtos_estru in app.Produto)
                {
                    #region validações iniciais
                    // After the loop this holds the last product handled; AddItem_Click uses it to
                    // select the new row.
                    SharedVariables.apps.id_produto = produtos_estru.id_prod;
                    Pasta = false;
                    // id_grupo -1 marks the product as a folder, the same rule MontaTreeView uses
                    // for icons.
                    if (produtos_estru.id_grupo == -1)
                    {
                        Pasta = true;
                    }

                    // Example: node 25 selected under parent 10; picking product 10 or 25 shows
                    // the message and stops the whole loop.
                    if (produtos_estru.id_prod == Convert.ToInt32(ArrayTagIdPai[0]) || produtos_estru.id_prod == Convert.ToInt32(ArrayTag[0]))
                    {
                        MessageBox.Show("Não é possível colocar um produto dentro dele mesmo! Escolha outro produto!", "Norvik - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                        return false;
                    }
                    #endregion

                    string StrJSon = "";
                    // Parsed with InvariantCulture so the in-memory row carries the same fixed end
                    // date the insert and the JSON write.
                    DateTime DataFinal = DateTime.ParseExact("2117-01-01", "yyyy-MM-dd", CultureInfo.InvariantCulture);

                    // The web path posts JSON; the other path inserts directly with Npgsql.
                    if (SharedVariables.apps.VersaoWeb)
                    {
                        try
                        {
                            // Every value is sent as a quoted string, and bool.ToString gives
                            // "True" or "False". Example: id_pai 25, product 40, not a folder
                            // gives [{"id_pai":"25","id_prod":"40","qtd":"1",…,"pasta":"False"}].
                            StrJSon = "[{\"id_pai\":\"" + id_pai.ToString() + "\",\"id_prod\":\"" + produtos_estru.id_prod.ToString() +
                                      "\",\"qtd\":\"" + 1.ToString() + "\",\"fim_validade\":\"01.01.2117\",\"flg_custo\":\"True\",\"pasta\":\"" + Pasta.ToString() + "\"}]";
                        }
                        catch (Exception e)
                        {
                            MessageBox.Show(e.ToString());
                            return false;
                        }

                        // A false result returns at once, skipping the remaining products.
                        if (await wEstru.IncluirItemEstrutura(StrJSon))
                        {
                            ID_PROD = produtos_estru.id_prod;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        // The using block disposes the connection after each product; Open runs
                        // synchronously.
                        using (NpgsqlConnection Conex4 = new NpgsqlConnection(SharedVariables.apps.StrConn))
                        {
                            Conex4.Open();
                            // The end date is part of the SQL text; the other values go in as
                            // named parameters.
                            string INSERT = "insert into produto_estrutura " +
                                "( id_pai, id_prod, qtd, fim_validade, flg_custo, pasta) " +
                                "values (@id_pai, @id_prod, @qtd, '01.01.2117', @flg_custo, @pasta)";

                            using (NpgsqlCommand pgCom = new NpgsqlCommand(INSERT, Conex4))
                            {
                                // Parameter names match the @ names in the SQL text without the
                                // '@' prefix.
                                pgCom.Parameters.AddWithValue("id_pai", id_pai);
                                pgCom.Parameters.AddWithValue("id_prod", Convert.ToInt32(produtos_estru.id_prod));
                                pgCom.Parameters.AddWithValue("qtd", 1);
                                pgCom.Parameters.AddWithValue("flg_custo", true);
                                pgCom.Parameters.AddWithValue("pasta", Pasta);

                                try
                                {
                                    pgCom.ExecuteNonQuery();
                                }
                                catch (Exception e)
                                {
                                    // When the exception text names the produto_estrutura_pkey
                                    // unique constraint, a friendly message replaces the full
                                    // exception text; both cases return false.
                                    if (e.ToString().Contains("duplicate key value violates unique constraint \"produto_estrutura_pkey\""))
                                        MessageBox.Show("Não é possível colocar um produto duas vezes, em um mesmo nível da estrutura!", "Norvik - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                                    else
                                        MessageBox.Show(e.ToString());
                                    return false;
                                }
                            }

                            // ID_PROD is used below to select the new row in the grid.
                            ID_PROD = produtos_estru.id_prod;
                        }
                    }

                    #region carregaTela
                    //Insere os itens na lista de exibição.
                    ListEstrutura.Add(new classEstrutura(
                        0,
                        Convert.ToInt32(IdFilhoTreeview),
                        RefCodeTreeview,
                        produtos_estru.id_prod,
                        produtos_estru.id_grupo,
                        produtos_estru.codigo,
                        produtos_estru.descricao,
                        1,
                        produtos_estru.unid_uso,
                        produtos_estru.peso,
                        true,
                        false,
                        false,
                        false,
                        Pasta,
                        DateTime.Now,
                        DataFinal,
                        false,
                        produtos_estru.contem_estrutura,
                        true,
                        IconeContemEstrutura(produtos_estru.contem_estrutura),
                        produtos_estru.custo_com_imp,
                        produtos_estru.custo_sem_imp,
                        "",
                        0,
                        produtos_estru.ax_padrao,
                        produtos_estru.controlar_estoque,
                        produtos_estru.qtd_estq_pa));

                    #region TreeView
                    // The label shows the product's unit cost; with quantity 1 this equals
                    // quantity times cost as shown for rows loaded from the database.
                    string Valor = "";
                    #region MostraCustoItem
                    switch (MostrarCustoComImp)
                    {
                        case "COM_IMP":
                            Valor = " - " + double.Parse(produtos_estru.custo_com_imp.ToString()).ToString("c" + CasasDecimais.ToString());
                            break;
                        case "SEM_IMP":
                            Valor = " - " + double.Parse(produtos_estru.custo_sem_imp.ToString()).ToString("c" + CasasDecimais.ToString());
                            break;
                    }
                    #endregion

                    // New node built here so the tree shows the link without a rebuild.
                    TreeViewItem Filho = new TreeViewItem();

                    #region controleImagemFolder
                    // A structured folder gets the orange folder, another structured product the
                    // blue folder, and anything else the leaf icon, the same paths
                    // IconeContemEstrutura returns.
                    if (produtos_estru.contem_estrutura && Pasta)
                        Filho.Header = await CriaPainel(@"/Icons;component/Imagens_16x16/Folder/orange-folder.png", produtos_estru.codigo + " - " + produtos_estru.descricao + Valor, Convert.ToInt32(produtos_estru.id_prod), true, true, true);
                    else if (produtos_estru.contem_estrutura)
                        Filho.Header = await CriaPainel(@"/Icons;component/Imagens_16x16/Folder/blue-folder.png", produtos_estru.codigo + " - " + produtos_estru.descricao + Valor, Convert.ToInt32(produtos_estru.id_prod), true, false, true);
                    else
                        Filho.Header = await CriaPainel(@"/Icons;component/Imagens_16x16/Folder/folha16x16.png", produtos_estru.codigo + " - " + produtos_estru.descricao + Valor, Convert.ToInt32(produtos_estru.id_prod), false, false, true);
                    #endregion

                    // bool.ToString makes this e.g. "40-True"; the handlers read the Label Tag,
                    // not this one.
                    Filho.Tag = produtos_estru.id_prod + "-" + produtos_estru.contem_estrutura;

                    if (Pasta)
                        Filho.ContextMenu = menuPasta;
                    else
                        Filho.ContextMenu = menu;

                    // getNode must be set by a selection or by MontaTreeView; it is expanded so
                    // the new child is visible.
                    getNode.Items.Add(Filho);
                    getNode.IsExpanded = true;
                    #endregion

                    // Refresh redraws the grid with the added row, then the row whose id equals
                    // ID_PROD is selected and scrolled into view.
                    GridDetalheEstrutura.Items.Refresh();
                    foreach (var drv in GridDetalheEstrutura.ItemsSource)
                    {
                        if ((((classEstrutura)drv).id_prod) == ID_PROD)
                        {
                            GridDetalheEstrutura.SelectedItem = drv;
                            GridDetalheEstrutura.ScrollIntoView(drv);
                            break;
                        }
                    }
                    #endregion
                }
            }

            return true;
        }

        /// <summary>
        /// Icon stored on new grid rows: blue folder when the product holds children, otherwise the
        /// leaf.
        /// </summary>
        private string IconeContemEstrutura(bool contem_estrutura)
        {
            if (contem_estrutura)
                return @"/Icons;component/Imagens_16x16/Folder/blue-folder.png";
            else
                return @"/Icons;component/Imagens_16x16/Folder/folha16x16.png";

        }

        /// <summary>
        /// Writes the editors to the link of the selected grid row, then updates every matching row
        /// in ListEstrutura, recomputes its icon and validity, and repaints the matching label and
        /// image under getNode. Returns false only when refreshing the screen throws.
        /// </summary>
        private async Task<bool> Gravar()
        {
            //Testa se algum item foi selecionado.
            int id_pai = 0;
            int id_prod = 0;
            // With no selected row both ids stay 0, and the update targets id_pai '0' and id_prod
            // '0'.
            var selectedItem = GridDetalheEstrutura.SelectedItem as classEstrutura;
            if (selectedItem != null)
            {
                id_pai = selectedItem.id_pai;
                id_prod = selectedItem.id_prod;
            }

            // Dates go into the SQL as text from Aux.FormatData_MMddyyyy.
            string DtInicio = "";
            string DtFim = "";
            // An empty start date becomes now and is written back to the picker, because the loop
            // below casts SelectedDate.
            if (cbxDtInicio.SelectedDate == null)
            {
                cbxDtInicio.SelectedDate = DateTime.Now;
                DtInicio = Aux.FormatData_MMddyyyy(DateTime.Now);
            }
            else
                DtInicio = Aux.FormatData_MMddyyyy((DateTime)cbxDtInicio.SelectedDate);

            // An empty end date becomes the fixed literal year, in the text and in the picker.
            if (cbxDtFim.SelectedDate == null)
            {
                DtFim = "01.01.2117";
                cbxDtFim.SelectedDate = Aux.ConverterParaData("01/01/2117");
            }
            else
                DtFim = Aux.FormatData_MMddyyyy((DateTime)cbxDtFim.SelectedDate);

            //Monta UPDATE com a Datas.
            string qtd = Convert.ToString(edtQtd.Value, CultureInfo.InvariantCulture);
            // qtd is formatted with InvariantCulture, so a decimal comma typed as 2,5 is sent as
            // "2.5". Nullable bool ToString gives "True", "False", or "" when unset.
            string UPDATE = "update produto_estrutura set qtd = '" + qtd + "', ini_validade ='" + DtInicio + "', fim_validade='" + DtFim + 
                            "',flg_custo= " + chkCusto.IsChecked.ToString() + ", check_list= " + chkCheckList.IsChecked.ToString() +
                            ", packing_list= " + chkPackingList.IsChecked.ToString() + ", tercerizado= " + chkTercerizado.IsChecked.ToString() + 
                            ", item_fantasma =" + chkFantasma.IsChecked.ToString() + " where id_pai ='" + id_pai.ToString() + "' and id_prod ='" + id_prod.ToString() + "'";

            //Confirma se atualiza a conta e segue para atualiza o GridView.
            if (await Update.ExcSql(SharedVariables.apps.StrConn, UPDATE))
            {
                // Runs only after the update reports success.
                try
                {
                    foreach (classEstrutura itens in ListEstrutura)
                    {
                        // Validity is false when now is on or before the start or on or after the
                        // end, and the result is written to selectedItem.
                        if (DateTime.Now  <= cbxDtInicio.SelectedDate || DateTime.Now >= cbxDtFim.SelectedDate)
                            selectedItem.item_valido = false;
                        else
                            selectedItem.item_valido = true;

                        // The loop has no break, so every row with this product id is updated.
                        if (itens.id_prod == id_prod)
                        {
                            // The quantity comes from the editor's text through
                            // Aux.ConverterParaDecimal.
                            itens.qtd = Aux.ConverterParaDecimal(edtQtd.Text);
                            itens.ini_validade = (DateTime)cbxDtInicio.SelectedDate;
                            itens.fim_validade = (DateTime)cbxDtFim.SelectedDate;

                            if ((bool)chkCusto.IsChecked == true)
                            {
                                itens.flg_custo = true;
                            }
                            else
                            {
                                itens.flg_custo = false;
                            }

                            if ((bool)chkCheckList.IsChecked == true)
                            {
                                itens.check_list = true;
                            }
                            else
                            {
                                itens.check_list = false;
                            }

                            if ((bool)chkPackingList.IsChecked == true)
                            {
                                itens.packing_list = true;
                            }
                            else
                            {
                                itens.packing_list = false;
                            }

                            if ((bool)chkTercerizado.IsChecked == true)
                            {
                                itens.tercerizado = true;
                            }
                            else
                            {
                                itens.tercerizado = false;
                            }

                            if ((bool)chkFantasma.IsChecked == true)
                            {
                                itens.item_fantasma = true;
                            }
                            else
                            {
                                itens.item_fantasma = false;
                            }

                            // Later assignments win. Example: a structured valid folder with only
                            // check_list ends on the green mark folder icon, since the mark test
                            // runs after the red and orange folder tests.
                            if (itens.contem_estrutura)
                            {
                                if (itens.item_fantasma)
                                {
                                    itens.img_contem_estrutura = @"/Icons;component/Imagens_16x16/Folder/black-folder.png";
                                }
                                if(itens.item_valido)
                                {
                                    itens.img_contem_estrutura = @"/Icons;component/Imagens_16x16/Folder/red-folder.png";
                                }
                                if (itens.pasta)
                                {
                                    itens.img_contem_estrutura = @"/Icons;component/Imagens_16x16/Folder/orange-folder.png";
                                }
                                if (itens.packing_list && itens.check_list)
                                {
                                    itens.img_contem_estrutura = @"/Icons;component/Imagens_16x16/Folder/folder-mark-vd-vm.png";
                                }
                                else if (itens.packing_list)
                                {
                                    itens.img_contem_estrutura = @"/Icons;component/Imagens_16x16/Folder/folder-mark-vermelho.png";
                                }
                                else if (itens.check_list)
                                {
                                    itens.img_contem_estrutura = @"/Icons;component/Imagens_16x16/Folder/folder-mark-verde.png";
                                }
                            }
                            else
                            {
                                // Leaf rows start from the ghost or leaf icon, marks then replace
                                // it, and an invalid row finally gets the delete icon over all of
                                // them.
                                if (itens.item_fantasma)
                                {
                                    itens.img_contem_estrutura = @"/Icons;component/Imagens_16x16/Folder/ghost-icon.png";
                                }
                                else
                                {
                                    itens.img_contem_estrutura = @"/Icons;component/Imagens_16x16/Folder/folha16x16.png";
                                }


                                if (itens.check_list && itens.packing_list)
                                {
                                    itens.img_contem_estrutura = @"/Icons;component/Imagens_16x16/Checks/mark_vd_vm.png";
                                }
                                else if (itens.check_list)
                                {
                                    itens.img_contem_estrutura = @"/Icons;component/Imagens_16x16/Checks/mark_verde.png";
                                }
                                else if (itens.packing_list)
                                {
                                    itens.img_contem_estrutura = @"/Icons;component/Imagens_16x16/Checks/mark_vermelho.png";
                                }
                                else if (itens.check_list)
                                {
                                    itens.img_contem_estrutura = @"/Icons;component/Imagens_16x16/Checks/mark_verde.png";
                                }

                                // Applied last, so validity beats every mark.
                                if(!itens.item_valido)
                                    itens.img_contem_estrutura = @"/Icons;component/Imagens_16x16/delete_x_16x16.png";

                            }

                            //Troca a cor do TreeView em tempo de execução
                            ArrayTag = null;
                            // Searches all labels under getNode, descendants included, for the tag
                            // id of this row; ArrayTag is overwritten along the way.
                            foreach (Label c in FindVisualChildren<Label>(getNode))
                            {
                                ArrayTag = c.Tag.ToString().Split('-');
                                if (ArrayTag[0].Equals(itens.id_prod.ToString()))
                                {
                                    // Same red/blue rule CriaPainel uses for validity.
                                    if(!itens.item_valido)
                                    {
                                        c.Foreground = Brushes.Red;
                                    }
                                    else
                                    {
                                        c.Foreground = Brushes.Blue;
                                    }

                                    // Images are matched by the id string that CriaPainel stores
                                    // in Image.Tag.
                                    foreach (Image img in FindVisualChildren<Image>(getNode))
                                    {
                                        if (img.Tag.Equals(itens.id_prod.ToString()))
                                        {
                                            // For structured nodes, the orange folder comes first
                                            // for pasta rows and the mark icons then replace it.
                                            if (itens.contem_estrutura)
                                            {
                                                if (itens.pasta)
                                                {
                                                    img.Source = new BitmapImage(new Uri(@"/Icons;component/Imagens_16x16/Folder/orange-folder.png", UriKind.RelativeOrAbsolute));
                                                }
                                                if (itens.packing_list && itens.check_list)
                                                {
                                                    img.Source = new BitmapImage(new Uri(@"/Icons;component/Imagens_16x16/Folder/folder-mark-vd-vm.png", UriKind.RelativeOrAbsolute));
                                                }
                                                else if (itens.packing_list)
                                                {
                                                    img.Source = new BitmapImage(new Uri(@"/Icons;component/Imagens_16x16/Folder/folder-mark-vermelho.png", UriKind.RelativeOrAbsolute));
                                                }
                                                else if (itens.check_list)
                                                {
                                                    img.Source = new BitmapImage(new Uri(@"/Icons;component/Imagens_16x16/Folder/folder-mark-verde.png", UriKind.RelativeOrAbsolute));
                                                }
                                            }
                                            else
                                            {
                                                // For leaf nodes the final if/else always assigns,
                                                // so the icon ends on delete, ghost or leaf as
                                                // chosen last.
                                                if (itens.packing_list && itens.check_list)
                                                {
                                                    img.Source = new BitmapImage(new Uri(@"/Icons;component/Imagens_16x16/Checks/mark_vd_vm.png", UriKind.RelativeOrAbsolute));
                                                }
                                                else if (itens.packing_list)
                                                {
                                                    img.Source = new BitmapImage(new Uri(@"/Icons;component/Imagens_16x16/Checks/mark_vermelho.png", UriKind.RelativeOrAbsolute));
                                                }
                                                else if (itens.check_list)
                                                {
                                                    img.Source = new BitmapImage(new Uri(@"/Icons;component/Imagens_16x16/Checks/mark_verde.png", UriKind.RelativeOrAbsolute));
                                                }

                                                if(!itens.item_valido)
                                                {
                                                    img.Source = new BitmapImage(new Uri(@"/Icons;component/Imagens_16x16/delete_x_16x16.png", UriKind.RelativeOrAbsolute));
                                                }
                                                else if (itens.item_fantasma)
                                                {
                                                    img.Source = new BitmapImage(new Uri(@"/Icons;component/Imagens_16x16/Folder/ghost-icon.png", UriKind.RelativeOrAbsolute));
                                                }
                                                else
                                                {
                                                    img.Source = new BitmapImage(new Uri(@"/Icons;component/Imagens_16x16/Folder/folha16x16.png", UriKind.RelativeOrAbsolute));
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Redraws the grid with the changed values.
                    GridDetalheEstrutura.Items.Refresh();
                }
                catch (Exception e)
                {
                    // The database row is already updated at this point; returning false keeps
                    // btnOk_Click from leaving edit mode.
                    MessageBox.Show(e.ToString());
                    return false;
                }
            }
            return true;
        }

        //Essa parte trata dos métodos que controlam a adição, confirmação, cancelamento e atualização. BOTÕES.
        private void btnEditar_Click(object sender, RoutedEventArgs e)
        {
            // Refuses while already editing or while the caption is empty, i.e. before any product
            // has been loaded.
            if (HabilitaEdicao || edtEditandoEm.Text.Trim().Equals(""))
            {
                MessageBox.Show("Escolha um item antes para fazer a edição.", "Norvik - Info", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                // Habilitado sets HabilitaEdicao again and unlocks the editors and icons.
                HabilitaEdicao = true;
                Habilitado(HabilitaEdicao);
                Util.TrocaCor(edtQtd, HabilitaEdicao);
                Util.TrocaCor(btnCalcQtd, HabilitaEdicao);
            }
        }

        /// <summary>
        /// Rejects an empty or zero quantity, saves through Gravar, then leaves edit mode, runs
        /// SomaCusto1 for the root and rebuilds and expands the tree.
        /// </summary>
        private async void btnOk_Click(object sender, RoutedEventArgs e)
        {
            //Aqui verifica se o campo Qtd esta em branco ou esta zerado, então não será permitido
            // editar a estrutura.
            if (edtQtd.Value == null || edtQtd.Value == 0)
            {
                MessageBox.Show("A quantidade de produto deve ser maior que zero!", "Detalhes da Conta", MessageBoxButton.OK, MessageBoxImage.Information);
                edtQtd.Focus();
                return;
            }

            // Outside edit mode nothing is saved and no message is shown.
            if (!HabilitaEdicao)
                return;

            
            if (await Gravar())
            {
                HabilitaEdicao = false;
                Habilitado(HabilitaEdicao);
                Util.TrocaCor(edtQtd, HabilitaEdicao);
                Util.TrocaCor(btnCalcQtd, HabilitaEdicao);

                // SomaCusto1 is called without await before the rebuild.
                SomaCusto csto = new SomaCusto();
                csto.SomaCusto1(SharedVariables.apps.StrConn, Id_PaiPrincipal);

                // The rebuild starts at the root, not at the edited node, so the whole tree is
                // reloaded.
                await MontaTreeView(Id_PaiPrincipal.ToString());
                ExpandAllNodes(NoPai);
            }
        }

        /// <summary>
        /// Single place that switches edit mode: the flag, the editors' read-only and enabled
        /// states, toolbar icons, and imgEditar.Tag ("D" while editing, "A" otherwise), which the
        /// menus' Loaded handlers read.
        /// </summary>
        private void Habilitado(bool SimNao)
        {
            HabilitaEdicao = SimNao;

            // The quantity editor stays enabled but read-only, while the other editors are
            // disabled outright.
            edtQtd.IsReadOnly = !HabilitaEdicao;
            cbxDtInicio.IsEnabled = HabilitaEdicao;
            cbxDtFim.IsEnabled = HabilitaEdicao;
            chkCusto.IsEnabled = HabilitaEdicao;
            chkCheckList.IsEnabled = HabilitaEdicao;
            chkPackingList.IsEnabled = HabilitaEdicao;
            chkTercerizado.IsEnabled = HabilitaEdicao;
            chkFantasma.IsEnabled = HabilitaEdicao;

            // While editing, the refresh button turns into cancel, matching btnAtualizar_Click,
            // which leaves edit mode when HabilitaEdicao is true.
            if (SimNao)
            {
                imgAdd.Source = new BitmapImage(new Uri(@"/Icons;component/Imagens_32x32/Add_32x32.png", UriKind.RelativeOrAbsolute));
                imgEditar.Tag = "D";
                imgOk.Source = new BitmapImage(new Uri(@"/Icons;component/Imagens_32x32/ok_32x32.png", UriKind.RelativeOrAbsolute));
                imgCancelar.Source = new BitmapImage(new Uri(@"/Icons;component/Imagens_32x32/deletar_32x32.png", UriKind.RelativeOrAbsolute));
                // The refresh button shows the cancel icon while editing.
                imgAtualizar.Source = new BitmapImage(new Uri(@"/Icons;component/Imagens_32x32/cancelar_32x32.png", UriKind.RelativeOrAbsolute));
                txtTilAtualizar.Text = "Cancelar Edição.";
                txtDescAtualizar.Text = "Clique aqui para desabilitar a edição nesta estrutura.";
            }
            else
            {
                imgAdd.Source = new BitmapImage(new Uri(@"/Icons;component/Imagens_32x32/Add_32x32cz.png", UriKind.RelativeOrAbsolute));
                imgEditar.Tag = "A";
                imgOk.Source = new BitmapImage(new Uri(@"/Icons;component/Imagens_32x32/ok_32x32cz.png", UriKind.RelativeOrAbsolute));
                imgCancelar.Source = new BitmapImage(new Uri(@"/Icons;component/Imagens_32x32/deletar_32x32cz.png", UriKind.RelativeOrAbsolute));
                imgAtualizar.Source = new BitmapImage(new Uri(@"/Icons;component/Imagens_32x32/atualizar32x32.png", UriKind.RelativeOrAbsolute));
                txtTilAtualizar.Text = "Atualizar";
                txtDescAtualizar.Text = "Clique aqui para atualizar as informações desta tabela.";
            }
        }

        /// <summary>
        /// Only leaves edit mode; no row is deleted here.
        /// </summary>
        private void btnExcluir_Click(object sender, RoutedEventArgs e)
        {
            if (HabilitaEdicao)
            {
                Habilitado(false);
            }
        }

        /// <summary>
        /// While editing this acts as cancel: edit mode ends without saving and the editors keep
        /// what was typed. Otherwise it rebuilds the tree from Id_PaiPrincipal.
        /// </summary>
        private async void btnAtualizar_Click(object sender, RoutedEventArgs e)
        {
            if (HabilitaEdicao)
            {
                HabilitaEdicao = false;
                Habilitado(HabilitaEdicao);
                return;
            }
            // With no product loaded Id_PaiPrincipal is 0 and the rebuild runs for id "0".
            await MontaTreeView(Id_PaiPrincipal.ToString());
            ExpandAllNodes(NoPai);
        }

        /// <summary>
        /// The quantity popup opens only in edit mode.
        /// </summary>
        private void btnCalcQtd_Click(object sender, RoutedEventArgs e)
        {
            if (HabilitaEdicao)
            {
                edtQtd.IsOpen = true;
            }
        }
        #endregion

        #region B-> Imagem <-
        /// <summary>
        /// Writes the photo bytes of Id_Produto to the desktop as the row's code plus ".JPG"; any
        /// error, including no stored photo, is shown as its message.
        /// </summary>
        private async void SalvarFoto_Click(object sender, RoutedEventArgs e)
        {
            var selectedItem = GridDetalheEstrutura.SelectedItem as classEstrutura;
            if (selectedItem == null)
                return;

            try
            {
                string folder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
                // File.WriteAllBytes replaces an existing file of the same name.
                File.WriteAllBytes(folder + "\\" + selectedItem.cod_prod + ".JPG", await auxFoto.SelectByteFoto(Id_Produto, SharedVariables.apps.StrConn));
                MessageBox.Show("A imagem do produto foi salvo no Desktop", "Detalhes da Conta", MessageBoxButton.OK, MessageBoxImage.Information);

            }
            catch (Exception d)
            {
                MessageBox.Show(d.Message);
            }
        }

        /// <summary>
        /// Deletes the photo of Id_Produto after a Yes answer and shows the placeholder; Id_Produto
        /// is 0 until a grid row has been selected.
        /// </summary>
        private async void ApgFoto_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MessageBoxResult result = MessageBox.Show("Deseja apagar está Foto?", "Norvik - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);

                switch (result)
                {
                    case MessageBoxResult.Yes:
                        // The placeholder is set only after the awaited delete returns without
                        // throwing.
                        await auxFoto.ExcluirtFoto(Id_Produto, SharedVariables.apps.StrConn);
                        myFoto.Source = new BitmapImage(new Uri(@"/Icons;component/ImagensComum/semfoto.png", UriKind.RelativeOrAbsolute));
                        break;
                    case MessageBoxResult.No:
                        break;
                }
            }
            catch (Exception d)
            {
                MessageBox.Show(d.Message);
            }

        }

        /// <summary>
        /// Runs SomaCusto1 for the root and reloads the tree unless imgCalcCusto.Tag is "D".
        /// </summary>
        private async void btnCalcCusto_Click(object sender, RoutedEventArgs e)
        {
            if (imgCalcCusto.Tag.Equals("D"))
                return;

            // The call is not awaited, and the rebuild follows straight after.
            SomaCusto csto = new SomaCusto();
            csto.SomaCusto1(SharedVariables.apps.StrConn, Id_PaiPrincipal);

            await MontaTreeView(Id_PaiPrincipal.ToString());
            ExpandAllNodes(NoPai);

        }
        #endregion

        private void btnImprimir_Click(object sender, RoutedEventArgs e)
        {
            // Prints the selected node or, when none has been selected, the root.
            string ID = "";
            //Descobre qual item da árvore principal foi selecionado

            if(IdFilhoTreeview.Equals(""))
            {
                ID = Id_PaiPrincipal.ToString();
            }
            else
            {
                ID = IdFilhoTreeview;
            }

            // The report window is handed its product through SharedVariables.apps.id_produto.
            SharedVariables.apps.id_produto = Convert.ToInt32(ID);
            // MultEstrutura is reset to 0 before every report opening.
            SharedVariables.apps.MultEstrutura = 0;
            rlEstruturaView formOrderView = new rlEstruturaView();
            formOrderView.Owner = this.Owner;

            formOrderView.ShowDialog();
        }
    }
}
