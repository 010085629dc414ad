/*
 * Lets an operator grant or deny one user's access to each screen, shown as a tree of permission
 * entries. Choosing a user clears the tree and rebuilds it from the database by mutual recursion
 * between MontaLista and MontaNivel1, which share the NoPai/Nivel1 fields to know where each node
 * goes. Selecting a node runs EncontraNode, which loads that entry's id_permissao, id_tela and
 * cod_tela into fields. The grant and deny buttons then insert or update the row and call
 * EncontraNode again to recolour the node. The PDV_DESCONTO screen also opens a panel that edits
 * the user's discount limits.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Collections.ObjectModel;
using ViewModel;

namespace EvreVik
{
    /// <summary>
    /// Lógica interna para UsuariosPermissao.xaml
    /// </summary>
    public partial class UsuariosPermissao : Window
    {
        private App app = Application.Current as App;
        ClassUpdate Update = new ClassUpdate();
        /// <summary>
        /// Loads the user list for the combo box; the refresh button reloads it as well.
        /// </summary>
        private Selects.SelectSenha s_user = new Selects.SelectSenha();
        private classAuxiliarTelas Aux = new classAuxiliarTelas();

        /// <summary>
        /// Data source for the permission entries, and for the id of a newly inserted permission
        /// row.
        /// </summary>
        Selects.SelectUsuarioPermissao sPermissao = new Selects.SelectUsuarioPermissao();

        List<int> listAdd = new List<int>();

        /// <summary>
        /// Most recently created node at each level. MontaLista attaches later nodes to whichever
        /// nodes these fields hold at that moment, so they must persist between calls; Limpar
        /// resets them.
        /// </summary>
        TreeViewItem NoPai = new TreeViewItem();
        TreeViewItem Nivel1 = new TreeViewItem();
        TreeViewItem Nivel2 = new TreeViewItem();
        ContextMenu menu;
        /// <summary>
        /// Container of the current tree selection, set in EncontraNode and searched when the
        /// selected item is not itself a TreeViewItem.
        /// </summary>
        TreeViewItem getNode = new TreeViewItem();
        /// <summary>
        /// Screen code of the selected entry; "PDV_DESCONTO" switches the grant and deny buttons
        /// into discount-limit handling.
        /// </summary>
        private string cod_tela = "";

        /// <summary>
        /// id_usuario is the user whose tree is shown. id_permissao is the selected entry's
        /// permission row, where 0 means no row exists yet and the next button click inserts one.
        /// id_tela is the selected screen, where 0 blocks both buttons.
        /// </summary>
        int id_usuario = 0;
        int id_permissao = 0;
        int id_tela = 0;

        public UsuariosPermissao()
        {
            InitializeComponent();
            // The discount panel stays hidden until a grant on the PDV_DESCONTO screen opens it.
            gridValorDesconto.Visibility = Visibility.Collapsed;

            Limpar();
            Inicializar();

        }

        /// <summary>
        /// async void, so the constructor continues before the list arrives and the combo box is
        /// filled later on the UI thread.
        /// </summary>
        private async void Inicializar()
        {
            cbxUsuarios.ItemsSource = await s_user.ListaTodosUsuario(SharedVariables.apps.StrConn);
            
        }
        /// <summary>
        /// Replaces the level fields with fresh nodes as well as emptying the tree, so a rebuild
        /// cannot attach nodes to items from the previous user.
        /// </summary>
        private void Limpar()
        {

            NoPai = new TreeViewItem();
            Nivel1 = new TreeViewItem();
            Nivel2 = new TreeViewItem();


            mytreeview.Items.Clear();
            mytreeview.Items.Refresh();


        }

        /// <summary>
        /// Adds the children of id_pai, with 0 meaning the top level. A group-parent entry becomes
        /// a new root. A non-group entry with children goes under the current NoPai. A childless
        /// entry goes under the current Nivel1. Each root and child group is expanded through
        /// MontaNivel1. Example: root A (id 1) calls MontaNivel1(A, 1). Child B has children, so
        /// Nivel1 becomes B and MontaLista(B) runs. B's leaf C then lands under Nivel1, which is B.
        /// </summary>
        private void MontaLista(int id_pai)
        {
            ObservableCollection<classUsuariosPermissao> listaPermissoes = new ObservableCollection<classUsuariosPermissao>();
            listaPermissoes = sPermissao.BuscaPermissaoById(SharedVariables.apps.StrConn, id_usuario, id_pai);

            foreach (classUsuariosPermissao drv in listaPermissoes)
            {

                if (drv.grupo_pai == true)
                {

                    NoPai = new TreeViewItem();
                    NoPai.IsExpanded = true;
                    NoPai.Header = CriaPainel(drv.descricao, drv);
                    NoPai.ContextMenu = menu;
                    mytreeview.Items.Add(NoPai);
                    // Expanding the root here sets Nivel1 to its child groups before any of their
                    // leaves are placed.
                    MontaNivel1(NoPai, drv.id_telas);
                }
                else if (drv.grupo_pai == false && drv.tem_filhos == true) {

                    Nivel1 = new TreeViewItem();
                    Nivel1.ContextMenu = menu;
                    Nivel1.Header = CriaPainel(drv.descricao, drv);
                    NoPai.Items.Add(Nivel1);
                    MontaNivel1(Nivel1, drv.id_telas);
                }
                else if (drv.tem_filhos == false) {

                    Nivel2 = new TreeViewItem();
                    Nivel2.ContextMenu = menu;
                    Nivel2.Header = CriaPainel(drv.descricao, drv);
                    Nivel1.Items.Add(Nivel2);
                }
            }



        }
        /// <summary>
        /// Adds id_pai's children directly under Node. A child with children of its own becomes the
        /// new Nivel1 and is filled by MontaLista. Here an entry with both grupo_pai and tem_filhos
        /// true matches neither branch and is not added.
        /// </summary>
        private void MontaNivel1(TreeViewItem Node, int id_pai)
        {

            ObservableCollection<classUsuariosPermissao> listaPermissoes = new ObservableCollection<classUsuariosPermissao>();
            listaPermissoes = sPermissao.BuscaPermissaoById(SharedVariables.apps.StrConn, id_usuario, id_pai);

            foreach (classUsuariosPermissao drv in listaPermissoes)
            {

                if (drv.grupo_pai == false && drv.tem_filhos == true)
                {

                    Nivel1 = new TreeViewItem();
                    Nivel1.ContextMenu = menu;
                    Nivel1.Header = CriaPainel(drv.descricao, drv);
                    Node.Items.Add(Nivel1);
                    // MontaLista places this entry's leaves through the Nivel1 field, which is why
                    // Nivel1 is assigned just above.
                    MontaLista(drv.id_telas);
                }
                else if (drv.tem_filhos == false) {

                    TreeViewItem folha = new TreeViewItem();
                    folha.ContextMenu = menu;
                    folha.Header = CriaPainel(drv.descricao, drv);
                    Node.Items.Add(folha);
                }

            }



        }

        /// <summary>
        /// Builds the node header as an icon followed by the description. The TextBlock and the
        /// Image both carry the same permission object in Tag, so EncontraNode can recognise them
        /// by reference. A denied entry gets red, struck-through text, a granted one green text,
        /// and group parents are bold.
        /// </summary>
        private StackPanel CriaPainel(string Descricao, classUsuariosPermissao c)
        {

            string img = "";
            StackPanel sp = new StackPanel();
            sp.Orientation = Orientation.Horizontal;
            sp.Height = 18;
            Image Icon = new Image();
            Icon.Height = 16;

            TextBlock txt = new TextBlock();
            txt.Text = Descricao;
            txt.Tag = (classUsuariosPermissao)c;
            txt.Margin = new Thickness(5, 0, 0, 0);
            if (c.permissao == false)
            {
                txt.Foreground = Brushes.Red;
                txt.TextDecorations = TextDecorations.Strikethrough;
                img = "/Icons;component/Imagens_16x16/delete_x_16x16.png";
            }
            else if (c.permissao == true)
            {
                txt.Foreground = Brushes.Green;
                img = "/Icons;component/Imagens_16x16/Ok_16x16.png";
            }

            if (c.grupo_pai == true)
                txt.FontWeight = System.Windows.FontWeights.Bold;
            Icon.Tag = (classUsuariosPermissao)c;
            Icon.Source = new BitmapImage(new Uri(img, UriKind.RelativeOrAbsolute));

            sp.Children.Add(Icon);
            sp.Children.Add(txt);

            return sp;


        }

        /// <summary>
        /// Depth-first, pre-order walk of the visual tree. Each match is yielded before its
        /// descendants, and the walk also recurses into matches. A null root yields nothing.
        /// Descendants only exist once the element's template has been applied.
        /// </summary>
        public static IEnumerable<T> FindVisualChildren<T>(FrameworkElement depObj) where T : System.Windows.FrameworkElement
        {
            if (depObj != null)
            {
                for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    FrameworkElement child = (FrameworkElement)System.Windows.Media.VisualTreeHelper.GetChild(depObj, i);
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

        private void btnAjuda_Click(object sender, RoutedEventArgs e)
        {

        }
        /// <summary>
        /// Grants access to the selected screen for the chosen user. Both a user and a node
        /// selected by EncontraNode (id_tela not 0) are required.
        /// </summary>
        private async void btnOk_Click(object sender, RoutedEventArgs e)
        {
            classUsuarioSenha item = cbxUsuarios.SelectedItem as classUsuarioSenha;
            if (item == null) return;

            if (mytreeview.SelectedItem == null || id_tela == 0)
            {
                MessageBox.Show("Para poder trocar a permissão do usuário você deve selecionar um item para alterar", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // Shows the user's current limits truncated to two decimals and opens the panel, where
            // btnOkDesc_Click saves any edits.
            if (cod_tela.Equals("PDV_DESCONTO"))
            {
                edtDescVenda.Text = Aux.Truncar(item.max_desc_venda, 2).ToString();
                edtDescDia.Text = Aux.Truncar(item.max_desc_dia, 2).ToString();
                edtDescMes.Text = Aux.Truncar(item.max_desc_mes, 2).ToString();
                gridValorDesconto.Visibility = Visibility.Visible;
            }

            // No row exists yet, so one is inserted with 'T'. The highest id in the table is then
            // taken as the new row's id, so that later clicks update this row instead of inserting
            // another.
            if (id_permissao == 0)
            {
                if (await Update.ExcSql(SharedVariables.apps.StrConn, "insert into usuario_permissoes (id_usuario, id_tela, permissao) values ('" + item.id
                                                                                                                              + "','" + id_tela + "','T');"))
                {
                    id_permissao = await sPermissao.MaxIdPermissao(SharedVariables.apps.StrConn);
                }
            }
            else
            {
                await Update.ExcSql(SharedVariables.apps.StrConn, "update usuario_permissoes set permissao='T' where id_permissao='" + id_permissao + "';");
            }


            // Passes the new id explicitly because EncontraNode reloads the id_permissao field
            // from the node's stored object, which still holds 0 for a row inserted just now.
            EncontraNode("S", true, id_permissao);


        }
        /// <summary>
        /// Mirrors btnOk_Click but stores 'F'. On the discount screen it also resets all three
        /// limits to 0, both in the database and in the combo box item.
        /// </summary>
        private async void btnExcluirCancelar_Click(object sender, RoutedEventArgs e)
        {
            classUsuarioSenha item = cbxUsuarios.SelectedItem as classUsuarioSenha;
            if (item == null) return;

            if (mytreeview.SelectedItem == null || id_tela == 0)
            {
                MessageBox.Show("Para poder trocar a permissão do usuário você deve selecionar um item para alterar", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            if (cod_tela.Equals("PDV_DESCONTO"))
            {
                await Update.ExcSql(SharedVariables.apps.StrConn, "update usuarios set max_desc_venda='0', max_desc_dia='0', max_desc_mes='0' where id='" + item.id + "';");
                item.max_desc_venda = 0;
                item.max_desc_dia = 0;
                item.max_desc_mes = 0;

            }

            if (id_permissao == 0)
            {
                if (await Update.ExcSql(SharedVariables.apps.StrConn, "insert into usuario_permissoes (id_usuario, id_tela, permissao) values ('" + item.id
                                                                                                                              + "','" + id_tela + "','F');"))
                {
                    id_permissao = await sPermissao.MaxIdPermissao(SharedVariables.apps.StrConn);
                }
            }
            else
            {
                await Update.ExcSql(SharedVariables.apps.StrConn, "update usuario_permissoes set permissao='F' where id_permissao='" + id_permissao + "';");
            }


            EncontraNode("S", false, id_permissao);


        }
        /// <summary>
        /// Finds the permission object behind the selected node and copies its ids and screen code
        /// into the fields. With UpdateValor "S" it also recolours the text and swaps the icon to
        /// match permissao. With "N", used on selection change, nothing is changed on screen.
        /// </summary>
        private void EncontraNode(string UpdateValor, bool permissao, int new_id_permissao)
        {
            try
            {
                string img = "";
                string txtItem = "";
                bool achou = false;

                // Cleared first so that id_tela stays 0 and the buttons stay blocked when no
                // tagged entry is found.
                id_tela = 0;

                getNode = ContainerFromItem(mytreeview.ItemContainerGenerator, mytreeview.SelectedItem);
                if (mytreeview.SelectedValue != null)
                {
                    TreeViewItem getItem = mytreeview.SelectedItem as TreeViewItem;

                    List<object> list_objeto = new List<object>();
                    List<object> list_image = new List<object>();

                    // Nodes are added as TreeViewItems, so SelectedItem is normally the node
                    // itself. Its first TextBlock in pre-order is the header's own text, whose Tag
                    // matches at once, so child nodes' texts are not reached.
                    if (getItem != null)
                    {
                        foreach (TextBlock tb in FindVisualChildren<TextBlock>(getItem))
                        {
                            list_objeto.Add(tb.Tag);
                            txtItem = tb.Text;
                            foreach (classUsuariosPermissao class_usuario_permissoes in list_objeto)
                            {
                                if ((object)class_usuario_permissoes == tb.Tag)
                                {
                                    achou = true;
                                    id_permissao = class_usuario_permissoes.id_permissao;
                                    id_tela = class_usuario_permissoes.id_telas;
                                    cod_tela = class_usuario_permissoes.cod_tela;
                                    if (UpdateValor.Equals("S"))
                                    {
                                        if (permissao == true)
                                        {
                                            tb.Foreground = Brushes.Green;
                                            tb.TextDecorations = null;
                                            img = "/Icons;component/Imagens_16x16/Ok_16x16.png";
                                        }

                                        else
                                        {
                                            tb.Foreground = Brushes.Red;
                                            tb.TextDecorations = TextDecorations.Strikethrough;
                                            img = "/Icons;component/Imagens_16x16/delete_x_16x16.png";
                                        }

                                        // Only a freshly inserted row reaches this branch; storing
                                        // the id in the tagged object makes the next EncontraNode
                                        // read the real id instead of 0.
                                        if (id_permissao == 0)
                                        {
                                            class_usuario_permissoes.id_permissao = new_id_permissao;
                                            id_permissao = new_id_permissao;
                                        }

                                    }
                                    break;

                                }


                            }
                            if (achou == true)
                            {
                                break;
                            }

                        }

                        // The icon is replaced in a second walk because Image and TextBlock are
                        // separate children of the header panel. img was chosen in the text pass
                        // above.
                        if (UpdateValor.Equals("S"))
                        {

                            achou = false;

                            foreach (Image b in FindVisualChildren<Image>(getItem))
                            {

                                list_image.Add(b.Tag);
                                foreach (classUsuariosPermissao class_usuario_permissoes in list_image)
                                {
                                    if ((object)class_usuario_permissoes == b.Tag)
                                    {
                                        achou = true;
                                        b.Source = new BitmapImage(new Uri(img, UriKind.RelativeOrAbsolute));
                                        break;
                                    }


                                }
                                if (achou == true)
                                {
                                    break;
                                }
                            }
                        }


                    }
                    else
                    {
                        // Path for a selected item that is not a TreeViewItem. Entries are matched
                        // by description text instead of by reference, and only id_permissao and
                        // id_tela are loaded here, not cod_tela.
                        foreach (TextBlock tb in FindVisualChildren<TextBlock>(getNode))
                        {

                            list_objeto.Add(tb.Tag);
                            txtItem = tb.Text;
                            foreach (classUsuariosPermissao class_usuario_permissoes in list_objeto)
                            {
                                if (txtItem.Equals(class_usuario_permissoes.descricao))
                                {

                                    id_permissao = class_usuario_permissoes.id_permissao;
                                    id_tela = class_usuario_permissoes.id_telas;

                                    if (UpdateValor.Equals("S"))
                                    {
                                        if (permissao == true)
                                        {
                                            tb.Foreground = Brushes.Green;
                                            tb.TextDecorations = null;
                                            img = "/Icons;component/Imagens_16x16/Ok_16x16.png";
                                        }

                                        else
                                        {
                                            tb.Foreground = Brushes.Red;
                                            tb.TextDecorations = TextDecorations.Strikethrough;
                                            img = "/Icons;component/Imagens_16x16/delete_x_16x16.png";
                                        }

                                        if (id_permissao == 0)
                                        {
                                            class_usuario_permissoes.id_permissao = new_id_permissao;
                                            id_permissao = new_id_permissao;
                                        }




                                    }


                                    break;

                                }

                            }




                        }

                        if (UpdateValor.Equals("S"))
                        {

                            foreach (Image b in FindVisualChildren<Image>(getNode))
                            {

                                list_image.Add(b.Tag);
                                foreach (classUsuariosPermissao class_usuario_permissoes in list_image)
                                {
                                    if (txtItem.Equals(class_usuario_permissoes.descricao))
                                    {
                                        b.Source = new BitmapImage(new Uri(img, UriKind.RelativeOrAbsolute));
                                        break;

                                    }

                                }

                            }
                        }

                    }

                }
            }
            catch (Exception)
            {
            }


        }

        /// <summary>
        /// Looks for the container of item first in this generator, then in each realized child's
        /// generator, recursing depth-first. It returns null when the item sits under a collapsed
        /// or unrealized node.
        /// </summary>
        static TreeViewItem ContainerFromItem(ItemContainerGenerator containerGenerator, object item)
        {
            TreeViewItem container = (TreeViewItem)containerGenerator.ContainerFromItem(item);
            if (container != null)
                return container;

            foreach (object curChildItem in containerGenerator.Items)
            {
                TreeViewItem parent = containerGenerator.ContainerFromItem(curChildItem) as TreeViewItem;
                if (parent == null)
                    continue;

                container = parent.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;
                if (container != null)
                    return container;

                container = ContainerFromItem(parent.ItemContainerGenerator, item);
                if (container != null)
                    return container;
            }

            return null;
        }


        /// <summary>
        /// The reloaded list holds new objects, so the previous user is found again by id rather
        /// than by reference. Setting SelectedItem may also raise cbxUsuarios_SelectionChanged and
        /// build the tree, after which the lines below clear and rebuild it once more.
        /// </summary>
        private async void btnAtualizar_Click(object sender, RoutedEventArgs e)
        {
            classUsuarioSenha item = cbxUsuarios.SelectedItem as classUsuarioSenha;
            if (item == null) return;
            int id_user = item.id;

            cbxUsuarios.ItemsSource = await s_user.ListaTodosUsuario(SharedVariables.apps.StrConn);

            foreach (classUsuarioSenha drv in cbxUsuarios.ItemsSource)
            {
                if (drv.id == id_user)
                {
                    cbxUsuarios.SelectedItem = drv;
                    cbxUsuarios.Focus();
                    break;
                }
            }

            Limpar();
            // Uses the id saved from the earlier selection, which matches the reselected user.
            id_usuario = item.id;
            MontaLista(0);
            mytreeview.Items.Refresh();

        }

        private void mytreeview_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Only reads the selection; the third argument does not matter because "N" skips every
            // update.
            EncontraNode("N", false, id_permissao);
        }
        private void edtDescVenda_KeyDown(object sender, KeyEventArgs e)
        {
            // Input filtering for the three discount fields is delegated to the shared EditBox
            // routine.
            EditBox.ApenasNumerosVirgula(sender, e);
        }
        private void edtDescDia_KeyDown(object sender, KeyEventArgs e)
        {
            EditBox.ApenasNumerosVirgula(sender, e);
        }
        private void edtDescMes_KeyDown(object sender, KeyEventArgs e)
        {
            EditBox.ApenasNumerosVirgula(sender, e);
        }

        private void btnCancelarDesc_Click(object sender, RoutedEventArgs e)
        {
            // Closes the panel without saving the limits; the permission set by the grant button
            // remains.
            gridValorDesconto.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Saves the three discount limits for the chosen user and copies them into the combo box
        /// item, so reopening the panel shows them without a reload.
        /// </summary>
        private async void btnOkDesc_Click(object sender, RoutedEventArgs e)
        {
            classUsuarioSenha item = cbxUsuarios.SelectedItem as classUsuarioSenha;
            if (item == null) return;

            decimal descVenda = Aux.ConverterParaDecimal(edtDescVenda.Text);
            decimal descDia = Aux.ConverterParaDecimal(edtDescDia.Text);
            decimal descMes = Aux.ConverterParaDecimal(edtDescMes.Text);

            // Invariant culture writes a decimal point whatever the UI culture, so 2.5 goes to the
            // database as '2.5' and not as '2,5'.
            await Update.ExcSql(SharedVariables.apps.StrConn, "update usuarios set max_desc_venda='" + descVenda.ToString(CultureInfo.InvariantCulture) + 
                                                                                  "', max_desc_dia='" + descDia.ToString(CultureInfo.InvariantCulture) + 
                                                                                  "', max_desc_mes='" + descMes.ToString(CultureInfo.InvariantCulture) +
                                                                                  "' where id='" + item.id + "';");
            item.max_desc_venda = descVenda;
            item.max_desc_dia = descDia;
            item.max_desc_mes = descMes;
            gridValorDesconto.Visibility = Visibility.Collapsed;


        }

        /// <summary>
        /// Every user change discards the current tree and rebuilds it from the top level, parent
        /// id 0, for the new id_usuario.
        /// </summary>
        private void cbxUsuarios_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            classUsuarioSenha item = cbxUsuarios.SelectedItem as classUsuarioSenha;
            if (item == null) return;
            Limpar();
            id_usuario = item.id;
            MontaLista(0);
            mytreeview.Items.Refresh();
        }
    }


}
