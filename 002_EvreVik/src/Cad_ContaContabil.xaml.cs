/*
 * Maintains a chart of accounts in a WPF window. It loads account rows through sConta, builds a
 * TreeView of root groups, auxiliary groups and plain accounts, and lets the user add, edit,
 * delete or inactivate accounts with SQL commands run through ClassUpdate. Selecting a node calls
 * EncontraNode, which stores the selected account's code in Cod_Conta and its container in
 * getNode; the Add, Edit and Delete handlers need that selection first. Add and Edit load an
 * account into ListAuxContaContabil, fill the detail grid and set InsertOuEdit, and btnOk_Click
 * reads those three to decide what to write. The Tag strings on the button images, set by
 * Habilitado, switch the window between browsing and editing and tell the Cancel button whether to
 * cancel or delete.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ViewModel;

namespace EvreVik
{

    public partial class Cad_ContaContabil : Window
    {
        /// <summary>
        /// Code of the account selected in the tree, set by EncontraNode. The Add, Edit and Delete
        /// handlers look the account up by this code, and Add and Edit refuse to start while it is
        /// empty.
        /// </summary>
        private string Cod_Conta = "";
        /// <summary>
        /// Most recently created root item while Atualizar builds the tree; each later non-root row
        /// met at the top level of the loop is attached under it.
        /// </summary>
        private TreeViewItem NoPai;
        /// <summary>
        /// Current auxiliary group item directly under NoPai during a build.
        /// </summary>
        private TreeViewItem Nivel1;
        /// <summary>
        /// Item created for a deeper auxiliary group inside AddItemNivel2.
        /// </summary>
        private TreeViewItem Nivel2;
        /// <summary>
        /// Single context menu shared by the group items, holding only the "Expandir Tudo..." entry
        /// wired in the constructor.
        /// </summary>
        private ContextMenu menu;
        /// <summary>
        /// Mode read by btnOk_Click: "I" inserts a child of the loaded account, "E" updates the
        /// loaded account, and "" makes Ok do nothing.
        /// </summary>
        private string InsertOuEdit = "";
        private App app = Application.Current as App;
        /// <summary>
        /// ListContaContabil holds the full list loaded by ListaContaContabil; ListAuxContaContabil
        /// holds the account loaded by BuscaContaContabil for the current operation.
        /// </summary>
        private Selects.SelectContaContabil sConta = new Selects.SelectContaContabil();
        private ClassUpdate Update = new ClassUpdate();
        /// <summary>
        /// Container of the current selection, found by EncontraNode; btnOk_Click adds a newly
        /// inserted account under it.
        /// </summary>
        private TreeViewItem getNode;
        /// <summary>
        /// Ids already placed during a build, so a row first reached through AddItemNivel2
        /// recursion is not added a second time when the main loop gets to it.
        /// </summary>
        List<int> listAdd = new List<int>();
        private bool Expanded = false;


        public Cad_ContaContabil()
        {
            InitializeComponent();

            // The menu is built before Atualizar runs, so the items created during loading can be
            // given it.
            MenuItem expandir = new MenuItem();
            expandir.Cursor = Cursors.Hand;
            expandir.Header = "Expandir Tudo...";
            expandir.Click += AddItem_Click;

            menu = new ContextMenu();
            menu.Items.Add(expandir);

            // The detail grid stays hidden until Add or Edit shows it.
            gridDetalhe.Visibility = Visibility.Hidden;

            // Atualizar is async void, so the constructor returns before the accounts are loaded
            // and the tree fills in later.
            Atualizar();
        }
        private void Limpar()
        {
            // Resets the build state so a reload starts with no placed ids and no current root.
            listAdd.Clear();
            NoPai = new TreeViewItem();
            Nivel1 = new TreeViewItem();
            Nivel2 = new TreeViewItem();
        }
        // Método para Atualizar a lista na treeView
        private async void Atualizar()
        {
            // Each call rebuilds the whole tree from the database, so expansion changes and the
            // selection are lost.
            Limpar();
            mytreeview.Items.Clear();
            // Loads all accounts into sConta.ListContaContabil. The loop relies on the list order,
            // because non-root rows go under whichever root was created last.
            await sConta.ListaContaContabil(SharedVariables.apps.StrConn, 0);
            string Ajuda = "";

            foreach (var c in sConta.ListContaContabil)
            {
                // A root group becomes a top-level expanded item with the help text for its code
                // as a tooltip.
                if (c.grupo_pai == true)
                {
                    listAdd.Add(c.id);
                    NoPai = new TreeViewItem();
                    NoPai.IsExpanded = true;
                    NoPai.Header = CriaPainel(c.codigo_conta + " - " + c.descricao, c);

                    TextBlock popupText = new TextBlock();
                    popupText.Width = 300;
                    popupText.TextWrapping = System.Windows.TextWrapping.Wrap;
                    // BuscaAJuda returns text only for the top-level codes "1." to "5.", so other
                    // roots get an empty tooltip.
                    popupText.Text = BuscaAJuda(c.codigo_conta.Trim());
                    ToolTip tooltip = new ToolTip();
                    tooltip.Content = popupText;
                    NoPai.ToolTip = tooltip;

                    NoPai.ContextMenu = menu;
                    mytreeview.Items.Add(NoPai);
                }
                else
                {
                    // Rows already placed by an AddItemNivel2 recursion are skipped here, while
                    // every row's id is still recorded below.
                    if (listAdd.Where(x => x == c.id).Count() == 0)
                    {
                        // An auxiliary group becomes its own TreeViewItem, and its whole subtree
                        // is filled at once by following id_pai downward.
                        if (c.grupo_aux == true)
                        {
                            Nivel1 = new TreeViewItem();
                            Nivel1.ContextMenu = menu;
                            Nivel1.Header = CriaPainel(c.codigo_conta + " - " + c.descricao, c);
                            NoPai.Items.Add(Nivel1);
                            AddItemNivel2(Nivel1, c.id);
                        }
                        else
                        {
                            // A plain account is added as a bare StackPanel, not a TreeViewItem.
                            // The TreeView wraps it in a generated container, which is why
                            // EncontraNode and ContainerFromItem must look up containers for leaf
                            // selections.
                            NoPai.ContextMenu = menu;
                            NoPai.Items.Add(CriaPainel(c.codigo_conta + " - " + c.descricao, c));
                        }
                    }
                    listAdd.Add(c.id);
                }
            }
        }
        //Adiciona o filho e Avó a cada node da treeview
        private void AddItemNivel2(TreeViewItem Node, int id_pai_N2)
        {
            // Depth-first fill. For each row whose id_pai is the given id, an auxiliary group gets
            // a new item and is descended into before the next sibling, and a plain account is
            // added as a panel. For example, group 10 with children 11 (group) and 12, where 11
            // has child 13, adds 11, 13, then 12.
            foreach (var c in sConta.ListContaContabil.Where(x => x.id_pai == id_pai_N2))
            {
                if (listAdd.Where(x => x == c.id).Count() == 0)
                {
                    if (c.grupo_aux == true)
                    {
                        Nivel2 = new TreeViewItem();
                        Nivel2.ContextMenu = menu;
                        Nivel2.Header = CriaPainel(c.codigo_conta + " - " + c.descricao, c);
                        Node.Items.Add(Nivel2);
                        AddItemNivel2(Nivel2, c.id);
                    }
                    else
                    {
                        Node.ContextMenu = menu;
                        Node.Items.Add(CriaPainel(c.codigo_conta + " - " + c.descricao, c));
                    }
                }
                listAdd.Add(c.id);
            }
        }
        // Criar um StackPanel de acordo com a necessidade.
        private StackPanel CriaPainel(string Descricao, ViewModel.classContaContabil c)
        {
            string cor = "";
            // Builds the header for an account: a horizontal panel whose only child is a
            // TextBlock. The TextBlock's Tag holds the account object, which EncontraNode later
            // reads back.
            StackPanel NewSp = new StackPanel();
            NewSp.Orientation = Orientation.Horizontal;
            NewSp.Height = 18;
            Image NewImg = new Image();
            NewImg.Height = 16;

            TextBlock NewTb = new TextBlock();
            NewTb.Text = Descricao;
            NewTb.Tag = c;
            NewTb.Margin = new Thickness(5, 0, 0, 0);
            // Inactive accounts are gray whatever their preferential flag; active ones are green
            // when preferential and black otherwise.
            if (!c.status)
            {
                NewTb.Foreground = Brushes.LightGray;
            }
            else
            {
                if (c.preferencial)
                {
                    NewTb.Foreground = Brushes.Green;
                }
                else
                    NewTb.Foreground = Brushes.Black;
            }
            NewSp.Children.Add(NewTb);
            return NewSp;
        }
        // Retorna o texto de ajuda referente ao código da conta
        private string BuscaAJuda(string CodConta)
        {
            // The trimmed code must match exactly, so codes such as "1" or "1.01" fall to the
            // empty default.
            switch (CodConta)
            {
                case "1.":
                    return "As contas ativas são os bens não palpáveis da empresa e representam as contas que fazem parte do patrimônio da empresa, como empréstimos, créditos e investimento. Inclusive, a sede da empresa é considerada um ativo, pois também contribui para o patrimônio empresarial.";
                case "2.":
                    return "Os passivos representam as contas que são devedoras de uma empresa, ou seja, suas obrigações e compromissos. Contas que se encaixam na categoria passivos são pagamentos para terceiros, como fornecedores de materiais e empréstimos financeiros. Boa parte das contas ativas, portanto, acabando entrando também na categoria passiva. Se um bem foi comprado, por exemplo, ele será um ativo. E o seu pagamento, um passivo.";
                case "3.":
                    return "As despesas, como o nome sugere, são os pagamentos feito a fornecedores, funcionários e compra de novos equipamentos. Aqui, portanto, é a documentação das contas passivas.";
                case "4.":
                    return "As receitas são todas as entradas no caixa da empresa. Representam, então, qualquer venda de produto ou serviço. A renda, no entanto, pode surgir de outros lugares que não as vendas de produto, como um aluguel feito, por exemplo.";
                case "5.":
                    return "O sistema de compensação é um controle à parte do sistema patrimonial, ou seja, enquanto este último engloba as contas que compõem o patrimônio da empresa como um todo (ativo, passivo e patrimônio líquido), aquele abrange contas que servem exclusivamente para controle, sem fazer parte do patrimônio.";

                default:
                    return "";
            }

        }
        // Menu para Expandir os nodes da Treeview
        private void AddItem_Click(object sender, RoutedEventArgs e)
        {
            // Works only on the selected item's subtree. When a leaf panel is selected, the cast
            // gives null, and ExpandAllNodes ends in its catch without changing anything.
            ExpandAllNodes(this.mytreeview.SelectedItem as TreeViewItem);
            this.mytreeview.Items.Refresh();
        }
        //Método para Expandir os nodes.
        private void ExpandAllNodes(TreeViewItem rootItem)
        {
            // Expands each TreeViewItem below rootItem and skips leaf panels, which have no
            // children. rootItem itself is not expanded here, and any exception, including one
            // from a null rootItem, is swallowed.
            try
            {
                foreach (var child in rootItem.Items)
                {
                    if (!(child is TreeViewItem))
                    {
                        continue;
                    }
                    else
                    {
                        TreeViewItem container = child as TreeViewItem;
                        container.IsExpanded = true;
                        foreach (TreeViewItem childC in container.Items.OfType<TreeViewItem>())
                        {
                            // Grandchild items are also re-enabled before their own subtrees are
                            // expanded.
                            childC.IsEnabled = true;
                            ExpandAllNodes(childC);
                        }

                        if (container != null)
                        {
                            container.IsExpanded = true;
                            ExpandAllNodes(container);
                            container.IsExpanded = true;
                        }
                    }
                }
            }
            catch (Exception) { }
        }
        // Localiza e captura o texto selecionado na treeview e retorna ele.
        private string CodConta(object sender)
        {
            string Cod = "";
            string texto = "";
            // The casts require sender to be a MenuItem held by a ContextMenu opened on a
            // TreeViewItem.
            MenuItem menu = (MenuItem)sender;
            ContextMenu cMenu = (ContextMenu)menu.Parent;
            TreeViewItem tView = (TreeViewItem)cMenu.PlacementTarget;

            var selecteditems = new List<object>();
            // The list only ever holds the current selection, so Cod ends as
            // SelectedItem.ToString(), and a selection is required.
            selecteditems.Add(this.mytreeview.SelectedItem);
            foreach (var item in selecteditems)
            {
                Cod = item.ToString();
            }

            foreach (TextBlock txtBlock in FindVisualChildren<TextBlock>(tView))
            {

                // texto is set only when the item's Header equals a TextBlock's text. For the
                // panels built by CriaPainel, the Header is a StackPanel rather than a string.
                if (txtBlock.Text.Equals(tView.Header))
                {
                    texto = txtBlock.Text;
                    break;
                }
            }

            if (tView != null)
            {
                // Searches the TextBlocks of whatever holds tView, either the tree or a parent
                // item. It returns Cod when a TextBlock there has exactly that text, otherwise the
                // header text found above.
                ItemsControl parentItemsControl = ItemsControl.ItemsControlFromItemContainer(tView);

                if (parentItemsControl != null)
                {
                    bool achou = false;
                    foreach (TextBlock txtBlock in FindVisualChildren<TextBlock>(parentItemsControl))
                    {
                        string x = txtBlock.Text;

                        if (x.Equals(Cod))
                        {
                            achou = true;
                            return Cod;
                        }
                    }

                    if (!achou)
                    {
                        return texto;
                    }
                }
            }
            return "";
        }
        // ### Localização dos nós
        public static IEnumerable<T> FindVisualChildren<T>(FrameworkElement depObj)
            where T : FrameworkElement
        {
            // Lazily walks the rendered visual tree depth-first and yields each match before its
            // descendants. A null element yields nothing, and items whose containers have not been
            // generated are not reached.
            if (depObj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    var child = (FrameworkElement)VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T)
                    {
                        // Matching elements are still searched below, so nested matches are
                        // returned too.
                        yield return (T)child;
                    }

                    foreach (T childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }
        // Habilitar botões Ok e Cancelar
        private void Habilitado(bool HB)
        {
            // true switches to editing, where only Ok and Cancel (tag "CA") are active. false
            // switches back to browsing: Add and Refresh become active, Edit is active only when
            // accounts are loaded, and the insert/edit mode is cleared.
            if (HB)
            {
                imgAdd.Tag = "D";
                imgEditar.Tag = "D";
                imgOk.Tag = "A";
                imgCancelar.Tag = "CA";
                imgAtualizar.Tag = "D";
            }
            else
            {
                imgAdd.Tag = "A";
                if (sConta.ListContaContabil.Count > 0)
                    imgEditar.Tag = "A";
                else
                    imgEditar.Tag = "D";
                imgOk.Tag = "D";
                // "EA" makes the Cancel button delete the selected account. With "ED", a click
                // only resets the button tags.
                if (sConta.ListContaContabil.Count > 0)
                    imgCancelar.Tag = "EA";
                else
                    imgCancelar.Tag = "ED";
                imgAtualizar.Tag = "A";
                InsertOuEdit = "";
            }
        }
        // Gestão do Insert
        private async void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // Cod_Conta is set only by EncontraNode, so a selection must have been processed
            // before a child can be added to it.
            if (mytreeview.SelectedItem == null || string.IsNullOrEmpty(Cod_Conta))
            {
                MessageBox.Show("Para poder incluir uma nova Conta, selecione um grupo na lista que receberá essa conta.", "Orbis - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            Habilitado(true);
            InsertOuEdit = "I";

            // Loads the selected account, which becomes the parent of the new one. btnOk_Click
            // reads its id, prefixo and grupo_aux from this list.
            await sConta.BuscaContaContabil(SharedVariables.apps.StrConn, Cod_Conta);
            foreach (var c in sConta.ListAuxContaContabil)
            {
                // Proposes the next child code from the parent code and its sequencial counter,
                // zero-padded to at least two digits. For example, "1.01" with sequencial 4 gives
                // "1.01.05", and sequencial 99 gives "1.01.100".
                edtCodigo.Text = c.codigo_conta.TrimEnd('.') + "." + (c.sequencial + 1).ToString("00");
                // A parent code that already ends in "." has its trailing dot dropped first. For
                // example, "1." with sequencial 0 gives "1.01".
                edtCodigo.Text = edtCodigo.Text.Replace("..0", ".");
                edtDescConta.Text = "";
            }
            // A new account starts as not preferential.
            tgPref.trocaStatus(false);
            gridDetalhe.Visibility = Visibility.Visible;
        }
        //Gestão do Editar
        private async void btnEditar_Click(object sender, RoutedEventArgs e)
        {
            if (mytreeview.SelectedItem == null)
            {
                MessageBox.Show("Para poder incluir uma nova Conta, selecione um grupo na lista que receberá essa conta.", "Orbis - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            if (string.IsNullOrEmpty(Cod_Conta))
            {
                MessageBox.Show("Para poder incluir uma nova Conta, selecione um grupo na lista que receberá essa conta.", "Orbis - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            Habilitado(true);
            // Edit loads the selected account itself. Its code is shown, but btnOk_Click writes
            // back only the description and the preferential flag.
            InsertOuEdit = "E";

            await sConta.BuscaContaContabil(SharedVariables.apps.StrConn, Cod_Conta);
            foreach (var c in sConta.ListAuxContaContabil)
            {
                edtCodigo.Text = c.codigo_conta;
                edtDescConta.Text = c.descricao;
                tgPref.trocaStatus(c.preferencial);
                if (c.preferencial)
                    txtStatus.Text = "Sim";
                else
                    txtStatus.Text = "Não";
            }
            gridDetalhe.Visibility = Visibility.Visible;
        }
        // Gestão do Ok ou Confirmar dados
        private async void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // id_conta, prefixo and grupo_aux come from the last entry in ListAuxContaContabil:
            // the parent for an insert, or the edited account for an edit. With an empty list they
            // stay 0 and false.
            int id_conta = 0, prefixo = 0;
            bool GrupoAux = false;

            foreach (var c in sConta.ListAuxContaContabil)
            {
                id_conta = c.id;
                GrupoAux = c.grupo_aux;
                prefixo = c.prefixo;
            }
            // A blank description returns early, and the form stays in editing mode.
            if (edtDescConta.Text.Trim().Equals(""))
            {
                MessageBox.Show("Uma descrição é de Obrigatória!", "Orbis - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            // Descriptions are lowercased and then title-cased with the current culture, so "CAIXA
            // geral" is stored as "Caixa Geral".
            TextInfo ti = CultureInfo.CurrentCulture.TextInfo;
            if (InsertOuEdit.Equals("I"))
            {
                // A plain account receiving its first child is marked as an auxiliary group, so
                // the next Atualizar builds it as an expandable item. The result of this update is
                // ignored.
                if (GrupoAux == false)
                {
                    if (await Update.ExcSql(SharedVariables.apps.StrConn,
                        "update conta_contabil set grupo_aux ='T' where id ='" + id_conta.ToString() + "';"))
                    {
                    }
                }

                string Descricao = ti.ToTitleCase(edtDescConta.Text.ToLower().Trim());
                // Single quotes are doubled before being embedded. The new row starts with
                // sequencial 0, grupo_aux 'F' and the loaded account as parent. If this or the
                // next command fails, the grid stays open in editing mode.
                if (await Update.ExcSql(SharedVariables.apps.StrConn,
                    "insert into conta_contabil " +
                    "( prefixo, codigo_conta, descricao, sequencial, grupo_aux, id_pai, preferencial) values " +
                    "('" + prefixo.ToString() + "'," +
                    "'" + edtCodigo.Text.Trim().Replace("'", "''") + "'," +
                    "'" + Descricao.Replace("'", "''") + "', " +
                    "'0'," +
                    "'F', " +
                    "'" + id_conta.ToString() + "'," +
                    "'" + (tgPref.Toggled1 ? "T" : "F") + "');"))
                {
                    // The highest id after the insert is taken as the new row's id.
                    int MaxId = await sConta.MaxIdContaContabil(SharedVariables.apps.StrConn);
                    // Incrementing the parent's sequencial makes the next proposed child code move
                    // on by one.
                    if (await Update.ExcSql(SharedVariables.apps.StrConn,
                        "update conta_contabil set sequencial = sequencial + '1' where id ='" + id_conta.ToString() + "';"))
                    {
                        // Adds the new account locally so its panel can be built without
                        // reloading. The object becomes the TextBlock's Tag, where EncontraNode
                        // can find it.
                        sConta.ListAuxContaContabil.Add(new ViewModel.classContaContabil(
                                                                MaxId, prefixo,
                                                                edtCodigo.Text.Trim(),
                                                                Descricao, Descricao, false, 0, false,
                                                                id_conta, true, tgPref.Toggled1, true));

                        TreeViewItem newNivel = new TreeViewItem();
                        foreach (var c in sConta.ListAuxContaContabil.Where(x => x.id == MaxId))
                        {
                            newNivel.Header = CriaPainel(edtCodigo.Text.Trim() + " - " + edtDescConta.Text.Trim(), c);
                        }
                        
                        // The new item goes under the container stored by the last EncontraNode
                        // call, and that node is expanded to show it.
                        getNode.Items.Add(newNivel);
                        getNode.IsExpanded = true;

                        gridDetalhe.Visibility = Visibility.Hidden;
                        Habilitado(false);
                    }
                }
            }
            else if (InsertOuEdit.Equals("E"))
            {
                // Only the description and the preferential flag are written; the code stays
                // unchanged.
                string Descricao = ti.ToTitleCase(edtDescConta.Text.ToLower().Trim());
                if (await Update.ExcSql(SharedVariables.apps.StrConn,
                    "update conta_contabil set descricao ='" + Descricao.Replace("'", "''") + "', " +
                    "preferencial='" + (tgPref.Toggled1 ? "T" : "F") + "' where id ='" + id_conta.ToString() + "';"))
                {
                    // Rewrites the selected node's text and color in place, with the description
                    // in upper case, instead of reloading the tree.
                    EncontraNode(Descricao.ToUpper(), tgPref.Toggled1);
                    gridDetalhe.Visibility = Visibility.Hidden;
                    Habilitado(false);
                }
            }
        }
        // Gestão de Excluir e cancelar dados
        private async void btnExcluirCancelar_Click(object sender, RoutedEventArgs e)
        {
            // "CA" is set while editing, so here the button discards the form. Every path that
            // does not return early ends at Habilitado(false), which restores browsing.
            if (imgCancelar.Tag.Equals("CA"))
            {
                InsertOuEdit = "";
                gridDetalhe.Visibility = Visibility.Hidden;
            }
            // "EA" is set while browsing with accounts loaded, so here the button deletes the
            // selected account.
            if (imgCancelar.Tag.Equals("EA"))
            {
                int id_conta = 0, id_pai = 0;
                string Conta = "", cod_conta = "";

                // Reloads the selected account so the checks and the delete use current database
                // values.
                await sConta.BuscaContaContabil(SharedVariables.apps.StrConn, Cod_Conta);
                foreach (var c in sConta.ListAuxContaContabil)
                {
                    id_pai = c.id_pai;
                    id_conta = c.id;
                    Conta = c.codigo_conta + " - " + c.descricao;
                    cod_conta = c.codigo_conta;
                    // Returning here skips Habilitado(false), so the button tags are left as they
                    // were.
                    if (!c.pode_excluir)
                    {
                        MessageBox.Show("Essa Conta não pode ser excluida ou inativada!", "Orbis - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                        return;
                    }
                }
                MessageBoxResult result = MessageBox.Show("Deseja excluir está Conta Contábil?\n\n" + Conta, "Orbis - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
                switch (result)
                {
                    case MessageBoxResult.Yes:
                        // The five top-level roots are refused even when pode_excluir allows them.
                        if (cod_conta.Equals("1.") || cod_conta.Equals("2.") || cod_conta.Equals("3.") ||
                            cod_conta.Equals("4.") || cod_conta.Equals("5."))
                        {
                            MessageBox.Show("Essa Conta não pode ser excluida ou inativada!", "Orbis - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                            return;
                        }
                        else
                            // The three statements go in one command, so they are applied together
                            // or not at all: a delete refused by the database also undoes the moves
                            // to the parent, and the account is inactivated below instead.
                            if (await Update.ExcSql(SharedVariables.apps.StrConn,
                                                    "update nfe_duplicata set id_conta_contabil='"
                                                    + id_pai.ToString() + "' where id_conta_contabil ='" + id_conta.ToString() + "';"
                                                    + "update conta_contabil set id_pai='" + id_pai.ToString() + "' where id_pai ='" + id_conta.ToString() + "';"
                                                    + "delete from conta_contabil where id ='" + id_conta.ToString() + "';"))
                        {
                            // The tree is rebuilt so the removed node disappears and its children
                            // show under their new parent.
                            Atualizar();
                        }
                        else
                        {
                            // After inactivation the tree is not rebuilt, so the node keeps its
                            // old color until the next refresh.
                            MessageBox.Show("Essa Conta não pode mais ser excluida e será apenas inativada!", "Orbis - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                            await Update.ExcSql(SharedVariables.apps.StrConn,
                                    "update conta_contabil set status ='F' where id ='" + id_conta.ToString() + "';");
                            MessageBox.Show("Essa Conta foi inativada!", "Orbis - Info", MessageBoxButton.OK, MessageBoxImage.Information);

                        }
                        break;
                    case MessageBoxResult.No:
                        break;
                }
            }
            Habilitado(false);

        }
        // Gestão do Botão Atualizar
        private void btnAtualizar_Click(object sender, RoutedEventArgs e)
        {
            // Reloads the tree from the database. The detail grid and button tags are left
            // unchanged.
            Atualizar();
        }
        // Gestão do botão Ajuda
        private void btnAjuda_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opens the help page with the system's default handler; a failure to start it is
                // ignored.
                Process.Start("https://www.treasy.com.br/blog/plano-de-contas/#");
            }
            catch (Exception) { }
        }
        // Gestão que recebe o código selecionado na treeview
        private void mytreeview_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // With empty text, EncontraNode only records Cod_Conta and getNode for the new
            // selection and changes no node.
            EncontraNode("", false);
        }
        // Atualizar um node da treeview
        private void EncontraNode(string NovoTexto, bool preferencial)
        {
            try
            {
                // For a group, the selected item is its own container. For a leaf, the selected
                // item is the panel, and this finds the generated TreeViewItem around it.
                getNode = ContainerFromItem(mytreeview.ItemContainerGenerator, mytreeview.SelectedItem);
                if (mytreeview.SelectedValue != null)
                {
                    // Group items are searched directly. For leaf panels the cast gives null, and
                    // the else branch searches through getNode instead.
                    TreeViewItem item = mytreeview.SelectedItem as TreeViewItem;
                    List<object> tag = new List<object>();
                    if (item != null)
                    {
                        // Only the first TextBlock is used, because the loop breaks after it. In
                        // pre-order that is the header text built by CriaPainel, whose Tag is the
                        // account.
                        foreach (TextBlock txtBlock in FindVisualChildren<TextBlock>(item))
                        {
                            tag.Add(txtBlock.Tag);

                            // The cast expects the tag to be a classContaContabil. Any other tag
                            // throws, the catch ends the search, and Cod_Conta keeps its earlier
                            // value.
                            foreach (ViewModel.classContaContabil x in tag)
                            {
                                // Splitting on '-' and taking the first part gives the code even
                                // when the description contains dashes. For example, "1.01 - Caixa
                                // - Filial" gives "1.01".
                                string[] CodTx = txtBlock.Text.Split('-');
                                string cod = CodTx[0].Trim();
                                if (cod.Equals(x.codigo_conta))
                                {
                                    Cod_Conta = x.codigo_conta;
                                    // With new text, the header, its color and the object's
                                    // preferential flag are updated to match what btnOk_Click
                                    // saved.
                                    if (!string.IsNullOrEmpty(NovoTexto))
                                    {
                                        txtBlock.Text = cod.Trim() + " - " + NovoTexto;
                                        if (preferencial)
                                            txtBlock.Foreground = Brushes.Green;
                                        else
                                            txtBlock.Foreground = Brushes.Black;

                                        x.preferencial = preferencial;
                                    }
                                }
                            }
                            break;
                        }
                    }

                    else
                    {
                        // Same match and update as above, applied to the generated container of a
                        // leaf.
                        foreach (TextBlock txtBlock in FindVisualChildren<TextBlock>(getNode))
                        {
                            tag.Add(txtBlock.Tag);

                            foreach (ViewModel.classContaContabil x in tag)
                            {
                                string[] CodTx = txtBlock.Text.Split('-');
                                string cod = CodTx[0].Trim();
                                if (cod.Equals(x.codigo_conta))
                                {
                                    Cod_Conta = x.codigo_conta;
                                    if (!string.IsNullOrEmpty(NovoTexto))
                                    {
                                        txtBlock.Text = cod.Trim() + " - " + NovoTexto;
                                        if (preferencial)
                                            txtBlock.Foreground = Brushes.Green;
                                        else
                                            txtBlock.Foreground = Brushes.Black;

                                        x.preferencial = preferencial;
                                    }
                                }
                            }
                            break;
                        }
                    }
                    // While not editing, a new selection makes the Cancel button act as delete for
                    // it.
                    if (imgOk.Tag.Equals("D"))
                        imgCancelar.Tag = "EA";
                }
                
            }
            catch (Exception)
            {
            }
        }
        // Gestão para encontrar um node na treeview e retornar ele como o item selecionado.
        public void findNode(TreeViewItem parent, string name)
        {
            // Selects a direct child whose Header equals name, and otherwise searches that child's
            // items. A recursive call does not stop this loop, so a later match can also be
            // selected, and the last selection wins.
            foreach (TreeViewItem child in parent.Items)
            {
                if (child.Header.Equals(name))
                {
                    child.IsSelected = true;
                    break;
                }

                if (child.HasItems)
                {
                    findNode(child, name);
                }
            }
        }
        // Gestão do trocaToggle para informar os certos dados na descrição da conta contábil
        private void tgPref_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Mirrors the toggle state into the "Sim"/"Não" label.
            if (tgPref.Toggled1)
                txtStatus.Text = "Sim";
            else
                txtStatus.Text = "Não";
        }
        // Gestão do evento de fechar a janela
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {  
            // WPF allows setting DialogResult only on a window opened with ShowDialog and throws
            // InvalidOperationException otherwise.
            this.DialogResult = true;
        }

        // Gerenciamento de métodos e funções auxiliares 
        private static TreeViewItem ContainerFromItem(ItemContainerGenerator containerGenerator, object item)
        {
            // Top-level items are found directly by the tree's own generator.
            var tvi = (TreeViewItem)containerGenerator.ContainerFromItem(item);
            if (tvi != null)
                return tvi;

            // Otherwise each generated top-level container is checked, first its direct children
            // and then deeper levels. Items under containers that have not been generated are not
            // found, and null is returned.
            foreach (object o in containerGenerator.Items)
            {
                var tviChild = containerGenerator.ContainerFromItem(o) as TreeViewItem;
                if (tviChild == null)
                    continue;
                tvi = tviChild.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;
                if (tvi != null)
                    return tvi;
                tvi = ContainerFromItem(tviChild.ItemContainerGenerator, item);
                if (tvi != null)
                    return tvi;
            }

            return null;
        }
    }
}
