/*
 * Shows and edits one product's bill of materials as a flat, indented list in GridTabEstrutura,
 * where each row carries its level, parent product, link id and an expand marker. A product picked
 * in the search dialog becomes the root, and sBuscaRecur.AddItemNivel1 loads its tree into
 * ListEstrutura. Expanding and collapsing only flip pode_mostrar and seta on rows before a grid
 * refresh. Insert, move, copy, paste, substitute, edit and delete write to produto_estrutura
 * through Npgsql, the web service or Update.ExcSql, then either patch ListEstrutura in place or
 * reload it with Atualizar. CalcPreco then rolls leaf costs up into parent rows and writes parent
 * totals to produto_cad.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Data;
using Npgsql;
using ClosedXML.Excel;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ViewModel;
using EvreVik.Selects;
using EvreVik.Relatorios;
using System.Data.SqlClient;
using EvreVik.classWebServiceRestFull;
using Xceed.Wpf.Toolkit;
using System.Threading.Tasks;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using static EvreVik.CriarPasta;
using System.Threading;
using EvreVik.ViewModel;
using System.Windows.Threading;
using System.Globalization;
using MessageBox = System.Windows.MessageBox;

namespace EvreVik
{
    /// <summary>
    /// Interaction logic for estrutura_produto2.xaml
    /// </summary>
    public partial class estrutura_produto2 : Window
    {
        /// <summary>
        /// Flat rows of the loaded structure in display order, bound as the grid's ItemsSource. It
        /// is replaced by a new collection on load and in Atualizar, so the grid source is
        /// reassigned after each reload.
        /// </summary>
        public ObservableCollection<classViewEstrutura> ListEstrutura { get; set; }

        /// <summary>
        /// Fetches the product photo shown for the selected row.
        /// </summary>
        classFoto auxFoto = new classFoto();
        private App app = System.Windows.Application.Current as App;
        ClassUpdate Update = new ClassUpdate();
        SelectProduto sProd = new SelectProduto();
        SelectEstruturas sEstru = new SelectEstruturas();
        /// <summary>
        /// Holds the subtree of a moved or copied row with structure. ColaOuMoveItem fills it and
        /// MoveOuCopiaEstrutura renumbers its levels in place and inserts it.
        /// </summary>
        public ObservableCollection<classViewEstrutura> ListAuxEstrutura = new ObservableCollection<classViewEstrutura>();
        /// <summary>
        /// CalcPreco points this and ListAuxCusto at ListEstrutura itself, so costs written through
        /// them land directly on the displayed rows.
        /// </summary>
        public ObservableCollection<classViewEstrutura> ListCusto = new ObservableCollection<classViewEstrutura>();
        public ObservableCollection<classViewEstrutura> ListAuxCusto = new ObservableCollection<classViewEstrutura>();
        classAuxiliarTelas Aux = new classAuxiliarTelas();
        SelectEstruturas sEstruAux = new SelectEstruturas();
        /// <summary>
        /// Builds the flat row list for a product and the indentation strings (Espacamento) that
        /// match a level.
        /// </summary>
        ClassEstruturaBuscaRecusiva sBuscaRecur = new ClassEstruturaBuscaRecusiva();
        classWebEstruturas wEstru = new classWebEstruturas();

        ClassEstruturaBuscaRecusiva sBuscaRecurAux = new ClassEstruturaBuscaRecusiva();

        /// <summary>
        /// Link id of the row last loaded into the edit panel by HabilitaEdicao.
        /// </summary>
        int IdEdicao = 0;
        /// <summary>
        /// Product id of the root chosen in btnPesquisa_Click. Atualizar reloads from it, and
        /// printing falls back to it when no row is selected.
        /// </summary>
        int Id_PaiPrincipal = 0;
        /// <summary>
        /// Clone of the row copied from the menu or dropped by drag. It is null when nothing is
        /// pending, and ColaOuMoveItem sets it back to null after a paste or move.
        /// </summary>
        classViewEstrutura ListBackup = null;
        /// <summary>
        /// Grid index of the last visible row selected. SelectionChanged uses it to tell whether
        /// the user is moving down or up when skipping hidden rows.
        /// </summary>
        int UltimaPos = 0;
        /// <summary>
        /// Set by Drop and cleared by Row_MouseEnter, so the move runs when the pointer next enters
        /// a row after the drop.
        /// </summary>
        bool SoltadoItem = false;
        /// <summary>
        /// Every ancestor product id found by BuscaRecusrOndeUsado for the current PodeInserir
        /// check.
        /// </summary>
        List<int> ListOndeUsado = new List<int>();
        /// <summary>
        /// True while Atualizar rebuilds the list, so that LoadingRow does not renumber row indexes
        /// during the rebuild.
        /// </summary>
        bool Desabilitado = false;
        /// <summary>
        /// Both the edit panel and the folder-delete panel start hidden until a row action opens
        /// them.
        /// </summary>
        public estrutura_produto2()
        {
            InitializeComponent();
            ListEstrutura = new ObservableCollection<classViewEstrutura>();
            gridPainelEdicao.Visibility = Visibility.Hidden;
            gridPainelExcluirPasta.Visibility = Visibility.Hidden;
        }
        /// <summary>
        /// Handles a click on the arrow cell. An empty seta means a leaf and nothing happens, "▷"
        /// opens one level, and any other marker collapses the whole subtree under the row.
        /// </summary>
        private void TextBlock_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            classViewEstrutura item = GridTabEstrutura.SelectedItem as classViewEstrutura;
            if (item == null)
                return;
            if (item.seta.Equals(""))
                return;
            if (item.seta.Equals("▷"))
            {
                AbrirNivel();
            }
            else
            {
                // Hides every descendant of the clicked row. The clicked row itself then gets "▷"
                // back if it has structure, so it can be opened again.
                FecharNivel1(item.id);
                if (item.contem_estrutura)
                {
                    item.seta = "▷";
                    item.pode_mostrar = true;
                }
                GridTabEstrutura.Items.Refresh();
            }
        }
        /// <summary>
        /// Shows only the direct children of the selected row: rows whose id_pai is its product and
        /// whose level is exactly one deeper. Example: selecting product 15 at level 2 reveals rows
        /// with id_pai 15 and nivel 3, while their own children keep their hidden flags. Matching
        /// is by product id, so children of another occurrence of the same product at the same
        /// level are revealed too.
        /// </summary>
        private void AbrirNivel()
        {
            classViewEstrutura item = GridTabEstrutura.SelectedItem as classViewEstrutura;
            if (item == null) return;
            
            if (!item.contem_estrutura) return;

            var Result = from x in ListEstrutura
                         where x.id_pai == item.id_prod
                         && x.nivel == item.nivel + 1
                         select x;
            foreach (var x in Result)
            {
                x.pode_mostrar = true;
            }
            if (item.contem_estrutura)
            {
                item.seta = "◢";
            }
            GridTabEstrutura.Items.Refresh();
        }
        /// <summary>
        /// Walks the row with link id idx_pai and the rows whose idx_pai points at it. The row
        /// itself stays visible with "▷". Children with structure are hidden and recursed into
        /// through FecharNivel2, and leaf children are hidden.
        /// </summary>
        private void FecharNivel1(int idx_pai)
        {
            var Result = from x in ListEstrutura
                         where x.id == idx_pai
                            || x.idx_pai == idx_pai
                         select x;
            foreach (var x in Result)
            {
                if (x.contem_estrutura)
                {
                    x.seta = "▷";
                    if (x.id == idx_pai)
                        x.pode_mostrar = true;
                    else
                    {
                        x.pode_mostrar = false;
                        FecharNivel2(x.id);
                    }
                }
                else
                {
                    // Rows with id 0 are never hidden here.
                    if (x.id != 0) x.pode_mostrar = false;
                }
            }
        }
        /// <summary>
        /// Recursively hides everything below a row id and resets each structured descendant's
        /// marker to "▷". The id check keeps a row from recursing into itself, and rows with id 0
        /// stay visible.
        /// </summary>
        private void FecharNivel2(int idx_pai)
        {
            var Result = from x in ListEstrutura
                         where x.idx_pai == idx_pai                         
                         select x;
            foreach (var x in Result)
            {
                if (x.contem_estrutura && x.id != 0)
                {
                    x.pode_mostrar = false;
                    x.seta = "▷";
                    if (x.id != idx_pai) FecharNivel2(x.id);
                }
                else {
                    if (x.id != 0) x.pode_mostrar = false;
                }                
            }
        }

        private void GridTabEstrutura_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Wheel scrolling is handed to the shared mouse helper for this grid.
            mouse.PreviewMouseWheel(GridTabEstrutura, e);
        }

        /// <summary>
        /// Keyboard navigation can land on hidden rows, so the handler moves the selection past
        /// them in the direction of travel. Example: with UltimaPos 3, pressing down onto hidden
        /// row 4 sets SelectedIndex to 5, which raises this event again until a visible row is
        /// reached. Hitting the last index jumps back to UltimaPos. Moving up steps back one row at
        /// a time and stops at 0.
        /// </summary>
        private void GridTabEstrutura_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Carrega dados

            classViewEstrutura item = GridTabEstrutura.SelectedItem as classViewEstrutura;
            if (item == null)
                return;
            int Ind = GridTabEstrutura.Items.IndexOf(item);
            int MaxItems = GridTabEstrutura.Items.Count -1;

            if (!item.pode_mostrar)
            {
                if (UltimaPos < Ind && Ind <= MaxItems)
                {
                    // Move para baixo
                    if (Ind == MaxItems)
                    {
                        GridTabEstrutura.SelectedIndex = UltimaPos;
                    }
                    else
                        GridTabEstrutura.SelectedIndex = GridTabEstrutura.SelectedIndex + 1;
                }
                else if (Ind < UltimaPos)
                {
                    // Move para Cima
                    if (Ind <= 0)
                    {
                        GridTabEstrutura.SelectedIndex = 0;
                    }
                    else
                        GridTabEstrutura.SelectedIndex = GridTabEstrutura.SelectedIndex - 1;
                }
                else UltimaPos = Ind;
                return;
            }
            
            // Copies the row into the read-only detail panel on the side.
            edtCod.Text = item.cod_prod;
            edtDesc.Text = item.descricao;
            edtQtd.Value = item.qtd;
            edtUnid.Text = item.unidade;
            cbxDtInicio.SelectedDate = item.ini_validade;
            cbxDtFim.SelectedDate = item.fim_validade;                
            chkCheckList.IsChecked = item.check_list;
            chkCusto.IsChecked = item.flg_custo;
            chkFantasma.IsChecked = item.item_fantasma;
            chkPackingList.IsChecked = item.packing_list;
            chkTercerizado.IsChecked = item.tercerizado;

            // Tags act as button states: handlers return early when a tag is "D". A level-1 row
            // enables Add and disables Edit. Other rows switch Edit to "AL" while the Ok button is
            // locked.
            if (item.nivel == 1)
            {
                imgAdd.Tag = "A";
                imgEditar.Tag = "D";
            }
            else if (imgOk.Tag.Equals("D"))
                imgEditar.Tag = "AL";

            UltimaPos = Ind;

            // A background thread queues the photo load onto the UI dispatcher. The loader image
            // shows while SelectFoto is awaited, and a bundled placeholder replaces a null result.
            new Thread(() =>
            {
                // Queue the task.
                Thread.CurrentThread.IsBackground = true;
                System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(async () =>
                {
                    LoaderImage.Visibility = Visibility.Visible;                                     
                    myFoto.Source = await auxFoto.SelectFoto(item.id_prod, SharedVariables.apps.StrConn);
                    if (myFoto.Source == null)
                    {
                        myFoto.Source = new BitmapImage(new Uri("/Icons;component/ImagensComum/semfoto.png", UriKind.RelativeOrAbsolute));
                    }
                    LoaderImage.Visibility = Visibility.Hidden;
                }));
            }).Start();
        }

        /// <summary>
        /// Enables context-menu entries by the kind of row selected. Rows with positive id_grupo
        /// get New folder and Register product enabled and Rename disabled, and every other row
        /// gets the reverse.
        /// </summary>
        private async void GridTabEstrutura_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // ocutar os menus conforme 
            // seleção de Pasta
            // seleção de produto
            // seleção de materia prima

            classViewEstrutura item = GridTabEstrutura.SelectedItem as classViewEstrutura;
            if (item == null)
            {                
                gridMenu.Visibility = Visibility.Hidden;
                return;
            }
            gridMenu.Visibility = Visibility.Visible;
            if (item.id_grupo > 0)
            {
                // Trabalhando com Pasta
                mnRenomear.IsEnabled = false;
                imgRenomear.Tag = "D";
                mnNovaPasta.IsEnabled = true;
                imgNovaPasta.Tag = "A";

                // New folder is turned off again when the parent product is itself reported as a
                // folder by VerificaSePasta.
                bool PaiHePasta = await sEstru.VerificaSePasta(SharedVariables.apps.StrConn, item.id_pai);
                if (PaiHePasta)
                {
                    // pai é da categoria pasta, não pode inserir nova pasta
                    mnNovaPasta.IsEnabled = false;
                    imgNovaPasta.Tag = "D";
                }
                
                mnCadProd.IsEnabled = true;
                imgCadProd.Tag = "A";
            }
            else
            {
                // Trabalhando com produto ou matéria prima
                mnCadProd.IsEnabled = false;
                imgCadProd.Tag = "D";
                mnRenomear.IsEnabled = true;
                imgRenomear.Tag = "A";
                mnNovaPasta.IsEnabled = false;
                imgNovaPasta.Tag = "D";
            }
            // When a row is pending in ListBackup, paste is first disabled on that same row. The
            // block that follows then sets paste purely from whether ListBackup is null, and
            // ColaOuMoveItem clears the clipboard when the target and source are the same row.
            if (ListBackup != null)
            {
                if (item.id == ListBackup.id)
                {
                    imgColarItem.Tag = "D";
                    mnColarItem.IsEnabled = false;
                }
                else
                {
                    imgColarItem.Tag = "A";
                    mnColarItem.IsEnabled = true;
                }

            }
            if (ListBackup == null)
            {
                imgColarItem.Tag = "D";
                mnColarItem.IsEnabled = false;
            }
            else
            {
                imgColarItem.Tag=  "A";
                mnColarItem.IsEnabled = true;
            }
            // Substitute is offered only for rows without structure, and its icon tag follows the
            // menu state.
            mnSubstituir.IsEnabled = !item.contem_estrutura;
            imgSubstituir.Tag = mnSubstituir.IsEnabled ? "A" : "D";

            // The copy entry's caption is built from the current column header in title case for
            // the current culture. If reading the column throws, the entry is hidden.
            try {
                string COLUNA = "";
                mnCopiar.Visibility = Visibility.Visible;
                if (GridTabEstrutura.CurrentCell.Column != null)
                {
                    COLUNA = GridTabEstrutura.CurrentCell.Column.Header.ToString();
                    CultureInfo cultureInfo = Thread.CurrentThread.CurrentCulture;
                    TextInfo textInfo = cultureInfo.TextInfo;
                    mnCopiar.Header = "Copiar "+ textInfo.ToTitleCase(COLUNA) + "...";
                }

            }
            catch (Exception) {
                mnCopiar.Visibility = Visibility.Hidden;
                return;
            }           
        }
            
        /// <summary>
        /// Opens the product picker filtered with "E". Only the first product returned in
        /// app.Produto is used, because the loop breaks after one pass. It becomes the root: the
        /// tree is loaded, costs are computed, and the action buttons are locked.
        /// </summary>
        private async void btnPesquisa_Click(object sender, RoutedEventArgs e)
        {
            Tabela_Produto TabelaDeProduto = new Tabela_Produto
            {
                Owner = this.Owner,
                Width = 800,
                Height = 400,
                btnOk = { Visibility = Visibility.Visible }
            };

            TabelaDeProduto.ResizeMode = ResizeMode.NoResize;
            TabelaDeProduto.BuscaApenasMateriaPrima("E");
            TabelaDeProduto.DefineTipoTelaChamada("ESTRUTURA");
            TabelaDeProduto.mnEstruProd.Visibility = Visibility.Hidden;
            if (TabelaDeProduto.ShowDialog() == true)
            {
                if (app.Produto != null)
                {
                    foreach (var item in app.Produto)
                    {
                        Limpar();
                        Id_PaiPrincipal = item.id_prod;
                        ListEstrutura = await sBuscaRecur.AddItemNivel1(Id_PaiPrincipal, false, 0);
                        CalcPreco();
                        GridTabEstrutura.ItemsSource = ListEstrutura;
                        imgEditar.Tag = "D";
                        imgAdd.Tag = "D";
                        imgOk.Tag = "D";
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Resets the detail panel. Dates go back to today and to the fixed end date this window
        /// uses for new links.
        /// </summary>
        private void Limpar()
        {
            edtCod.Text = "";
            edtDesc.Text = "";
            edtQtd.Text = "";
            edtUnid.Text = "";
            cbxDtInicio.SelectedDate = DateTime.Now;
            cbxDtFim.SelectedDate = new DateTime(2117, 1, 1);
            chkCheckList.IsChecked = false;
            chkCusto.IsChecked = false;
            chkFantasma.IsChecked = false;
            chkPackingList.IsChecked = false;
            chkTercerizado.IsChecked = false;
        }

        /// <summary>
        /// Inserts each product picked in the dialog under id_pai. Checks run in this order: the
        /// product cannot be the selected row's own product, a product with structure cannot go
        /// into a folder, and the insert must not create a cycle (PodeInserir). The first failed
        /// check returns false and skips the remaining picks, while picks already inserted stay in
        /// place.
        /// </summary>
        async Task<bool> IncluirItemEstrutura(int id_pai)
        {
            classViewEstrutura item = GridTabEstrutura.SelectedItem as classViewEstrutura;
            if (item == null)
            {
                MessageBox.Show("Para poder incluir Produto Selecione um item na tabela de Estrutura.", "SSL - Info",
                 MessageBoxButton.OK, MessageBoxImage.Information);
                return false;
            }
            int id = 0;
            Tabela_Produto TabelaDeProduto = new Tabela_Produto
            {
                Owner = this.Owner,
                Width = 800,
                Height = 400,
                btnOk = { Visibility = Visibility.Visible }
             };

            TabelaDeProduto.ResizeMode = ResizeMode.NoResize;            
            TabelaDeProduto.DefineTipoTelaChamada("ESTRUTURA");
            if (TabelaDeProduto.ShowDialog() == true)
            {
                bool Pasta = false;
                int ID_PROD = 0;

                foreach (var app_item in app.Produto)
                {
                    // The current pick's id is published through the shared id_produto variable.
                    SharedVariables.apps.id_produto = app_item.id_prod;
                    Pasta = false;
                    // Products with id_grupo -1 are stored with the pasta flag set on the new
                    // link.
                    if (app_item.id_grupo == -1)
                    {
                        Pasta = true;
                    }
                    if (app_item.id_prod == item.id_prod)
                    {
                        MessageBox.Show("Não é possível colocar um produto dentro dele mesmo! Escolha outro produto!", "SSL - Info",
                            MessageBoxButton.OK, MessageBoxImage.Information);
                        return false;
                    }
                    // A target counts as a folder either by id_grupo -1 or by a parent code
                    // containing "PASTA".
                    if (app_item.contem_estrutura && (item.id_grupo == -1 || item.cod_pai.Contains("PASTA")))
                    {
                        MessageBox.Show("Não é possível colocar um item que pode conter estrutura dentro de um pasta! Dentro das pastas deve ter apenas matéria prima."
                            , "SSL - Campo Obrigatório",
                      MessageBoxButton.OK, MessageBoxImage.Information);
                        return false;
                    }

                    bool Result = await PodeInserir(item.id_prod, app_item.id_prod);
                    if (!Result)
                        return false;

                    // Inserir
                    string StrJSon = "";
                    DateTime DataFinal = DateTime.ParseExact("2117-01-01", "yyyy-MM-dd", CultureInfo.InvariantCulture);

                    // The web version sends a one-element JSON array whose values are all strings,
                    // with quantity 1, cost flag True and the fixed end date.
                    if (SharedVariables.apps.VersaoWeb)
                    {
                        try
                        {
                            // Converte para Json
                            StrJSon = @"[{""id_pai"":""" + id_pai.ToString() +
                                                    @""",""id_prod"":""" + app_item.id_prod.ToString() +
                                                    @""",""qtd"":""" + 1.ToString() +
                                                    @""",""fim_validade"":""" + "01.01.2117" +
                                                    @""",""flg_custo"":""" + "True" +
                                                    @""",""pasta"":""" + Pasta.ToString() + @"""}]";
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.ToString());
                            return false;
                        }
                        if (await wEstru.IncluirItemEstrutura(StrJSon))
                        {
                            ID_PROD = app_item.id_prod;
                        }
                        else
                            return false;
                    } else
                    {
                        // The direct path inserts the link with quantity 1, costing on, and the
                        // fixed end date written as literal SQL text.
                        using (NpgsqlConnection Conex4 = new NpgsqlConnection(SharedVariables.apps.StrConn))
                        {
                            Conex4.Open();

                            string INSERT = "insert into produto_estrutura (id_pai, id_prod, qtd, fim_validade, flg_custo, pasta) values ("
                                + "@id_pai"                     // Int
                                + ", @id_prod"                  // Int
                                + ", @qtd"                      // Decimal
                                + ", '01.01.2117'"                // Date
                                + ", @flg_custo"                // Boolean
                                + ", @pasta"                // Boolean
                                + ")";


                            using (NpgsqlCommand pgCom = new NpgsqlCommand(INSERT, Conex4))
                            {
                                pgCom.Parameters.AddWithValue("id_pai", id_pai);
                                pgCom.Parameters.AddWithValue("id_prod", Convert.ToInt32(app_item.id_prod));
                                pgCom.Parameters.AddWithValue("qtd", 1);
                                pgCom.Parameters.AddWithValue("flg_custo", true);
                                pgCom.Parameters.AddWithValue("pasta", Pasta);
                                try
                                {
                                    pgCom.ExecuteNonQuery();
                                    // The id of the new link is read back as the current maximum
                                    // id in the table.
                                    id = sEstru.BuscaMaxId(SharedVariables.apps.StrConn);
                                }
                                catch (Exception ex)
                                {
                                    // A duplicate product under the same parent is recognised by
                                    // the unique index name in the exception text. The existing
                                    // row one level below is then selected and scrolled into view
                                    // so the user can see it.
                                    if (ex.ToString().Contains("produto_estrutura_idx"))
                                    {
                                        MessageBox.Show("Não é possível colocar um produto duas vezes, em um mesmo nível da estrutura!", "SSL - Info",
                                        MessageBoxButton.OK, MessageBoxImage.Information);
                                        foreach (var drv in GridTabEstrutura.ItemsSource)
                                        {
                                            var itm = drv as classViewEstrutura;
                                            if(itm.id_prod == app_item.id_prod && itm.nivel == item.nivel + 1)
                                            {                                                
                                                GridTabEstrutura.SelectedItem = drv;
                                                GridTabEstrutura.ScrollIntoView(drv);
                                                break;
                                            }
                                        }
                                        
                                    }
                                    else
                                        MessageBox.Show(ex.ToString());
                                    return false;
                                }
                            }
                            ID_PROD = app_item.id_prod;
                        }
                    }                    
                    // Mirrors the insert in the in-memory list, then opens the edit panel for the
                    // selected row.
                    AddNovoItemEstrutura(item, app_item, id);
                    HabilitaEdicao();
                }
            }
            return true;
        }
        /// <summary>
        /// Adds an in-memory row for a new child under every occurrence of its parent product,
        /// because the same parent can appear several times in the flat list. Example: parent 40 at
        /// rows 2 and 9 with levels 1 and 3 gives inserts at index 3 (2+1+0) and 11 (9+1+1), at
        /// levels 2 and 4. The +i makes up for earlier inserts shifting later rows down.
        /// </summary>
        async void AddNovoItemEstrutura(classViewEstrutura item, classProduto app_item, int id)
        {
            List<int> RowIndex = new List<int>();
            List<int> Nivel = new List<int>();

            bool NovoCodigoTemEstrutura = app_item.contem_estrutura;
            // A leaf row takes the new item as a sibling under its own parent, and a row with
            // structure takes it as a child.
            int id_pai = !item.contem_estrutura ? item.id_pai : item.id_prod;
            int count = (from x in ListEstrutura
                         where x.id_prod == id_pai
                         select x).Count();

            // Verifica o index dos pais onde o id_prod vai ser isnerido
            foreach (var x in (from x in ListEstrutura
                               where x.id_prod == id_pai
                               select x).ToList())
            {
                // Parent positions are captured before any insert. The +i in the insert index
                // corrects them afterwards.
                RowIndex.Add(GridTabEstrutura.Items.IndexOf(x));
                Nivel.Add(x.nivel);
            }

            for (int i = 0; i < count; i++)
            {
                classViewEstrutura newItem = new classViewEstrutura();
                newItem.id = id;
                newItem.id_pai = id_pai;
                newItem.cod_pai = (item.contem_estrutura ? item.cod_prod : item.cod_pai);
                newItem.id_prod = app_item.id_prod;
                newItem.id_grupo = app_item.id_grupo;
                newItem.cod_prod = app_item.codigo;
                newItem.descricao = app_item.descricao;
                newItem.qtd = 1;
                newItem.unidade = app_item.unid_uso;
                newItem.peso = app_item.peso;
                newItem.flg_custo = true;
                newItem.check_list = false;
                newItem.packing_list = false;
                newItem.tercerizado = false;
                newItem.pasta = app_item.id_grupo == -1 ? true : false;
                newItem.ini_validade = DateTime.Now;
                newItem.fim_validade = DateTime.ParseExact("01-01-2117", "dd-MM-yyyy", CultureInfo.InvariantCulture);
                newItem.item_fantasma = false;
                newItem.contem_estrutura = app_item.contem_estrutura;
                newItem.item_valido = true;
                newItem.img_contem_estrutura = "";
                newItem.custo_com_imp = app_item.custo_com_imp;
                newItem.custo_sem_imp = app_item.custo_sem_imp;
                newItem.localizador = app_item.localizador;
                newItem.nivel = Nivel[i] + 1;
                newItem.ax_padrao = app_item.ax_padrao;
                newItem.controlar_estoque = app_item.controlar_estoque;
                newItem.qtd_estq_pa = app_item.qtd_estq_pa;
                // The new row is hidden when the selected row is collapsed ("▷").
                newItem.pode_mostrar = item.seta.Equals("▷")? false : true;
                newItem.endentacao = sBuscaRecur.Espacamento(Nivel[i] + 1, false);
                newItem.seta = app_item.contem_estrutura ? "▷" : "";
                ListEstrutura.Insert(RowIndex[i] + 1 + i, newItem);
                // Clearing to -1 first forces SelectionChanged to fire even when the index does
                // not change.
                GridTabEstrutura.SelectedIndex = -1;
                GridTabEstrutura.SelectedIndex = RowIndex[i] + 1;
            }
            // A child that has its own structure needs its subtree loaded. The list is reloaded,
            // the row with the newest id is looked up and selected, and its level is opened.
            if (NovoCodigoTemEstrutura)
            {
                // novo componente contém estrutura
                int UltimoId = sEstru.BuscaMaxId(SharedVariables.apps.StrConn);
                Atualizar();
                // Posiciona no ID recem adicionado
                foreach (var drv in GridTabEstrutura.ItemsSource)
                {
                    var itm = drv as classViewEstrutura;
                    if (itm.id == UltimoId)
                    {
                        GridTabEstrutura.SelectedItem = drv;
                        GridTabEstrutura.ScrollIntoView(drv);
                        break;
                    }
                }
                AbrirNivel();
            }
        }        

        /// <summary>
        /// Pushes a nested dispatcher frame that ends once a Render-priority callback runs, then
        /// drains Background work. This lets pending layout and rendering run before the caller
        /// continues its loop.
        /// </summary>
        private void AllowUIToUpdate()
        {
            DispatcherFrame frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Render, new DispatcherOperationCallback(delegate (object parameter)
            {
                frame.Continue = false;
                return null;
            }), null);
            Dispatcher.PushFrame(frame);
            System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(delegate { }));
        }

        /// <summary>
        /// Ignored while Add is locked. The parent is the selected product when it has structure,
        /// otherwise that product's parent.
        /// </summary>
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            if (imgAdd.Tag.Equals("D")) return;
            classViewEstrutura item = GridTabEstrutura.SelectedItem as classViewEstrutura;
            if (item == null) return;
            IncluirItemEstrutura(item.contem_estrutura ? item.id_prod: item.id_pai);
        }

        /// <summary>
        /// Unless Edit is in the "AL" state, this first widens the side panel to its open width.
        /// "AL" only resets the three tags to active, while any other enabled state opens the edit
        /// panel.
        /// </summary>
        private void btnEditar_Click(object sender, RoutedEventArgs e)
        {

            if (imgEditar.Tag.Equals("D")) return;
            if (!imgEditar.Tag.Equals("AL"))
            {
                gridPainelLateral.Width = 395;
            }
            VerificaMarcaAbrirFechar();
            if (imgEditar.Tag.Equals("AL"))
            {
                // Fechei pelo botão fechar
                // No resto do movimento
                imgEditar.Tag = "A";
                imgAdd.Tag = "A";
                imgOk.Tag = "A";
            }

            else
                HabilitaEdicao();
        }

        /// <summary>
        /// Recomputes costs and locks editing. Add and Ok go to "D", and Edit goes to "D" on the
        /// root level or "AL" elsewhere. An Ok tag of "D" also blocks drag and drop in the mouse
        /// handlers.
        /// </summary>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            classViewEstrutura item = GridTabEstrutura.SelectedItem as classViewEstrutura;
            if (item == null) return;
            CalcPreco();
            imgAdd.Tag = "D";            
            if (item.nivel == 1)
                imgEditar.Tag = "D";
            else
                imgEditar.Tag = "AL";
            imgOk.Tag = "D";
        }

        /// <summary>
        /// Toggles whether the window stays on top of others.
        /// </summary>
        private void SalvarFoto_Click(object sender, RoutedEventArgs e)
        {            
            if (Topmost)
                Topmost = false;
            else
                Topmost = true;
        }
        private void btnAtualizar_Click(object sender, RoutedEventArgs e)
        {
            Atualizar();
        }
        /// <summary>
        /// Reloads the tree from the database while keeping what was expanded. It numbers the rows,
        /// snapshots seta for every row with structure, reloads, and restores each marker by link
        /// id. Children whose parent snapshot was "◢" are shown and all others hidden, and ids
        /// missing after the reload are simply skipped. The selection is restored by position, not
        /// by row.
        /// </summary>
        private async void Atualizar()
        {
            Desabilitado = true;
            int item = GridTabEstrutura.SelectedIndex;
            List<classAuxExpand> newVerf = new List<classAuxExpand>();            
            int i = 0;
            foreach (var x in ListEstrutura)
            {
                x.index = i++;
            }
            foreach (var x in ListEstrutura.Where(x => x.contem_estrutura == true))
            {
                newVerf.Add(new classAuxExpand(x.id, x.idx_pai, x.id, x.id_prod, x.seta, x.pode_mostrar));
            }
            ListEstrutura = await sBuscaRecur.AddItemNivel1(Id_PaiPrincipal, false, 0);            
            foreach (var x in newVerf)
            {
                // Verica se o item existe na Lista
                foreach (var m in ListEstrutura.Where(a => a.id == x.id))
                {
                    m.seta = x.seta;
                }
                var subList = ListEstrutura.Where(a => a.idx_pai == x.id);
                foreach (var m in subList)
                {
                    m.pode_mostrar = !x.seta.Equals("◢") ? false : true;
                    // Lets the grid render between child updates during a long restore.
                    AllowUIToUpdate();
                }
            }
            Desabilitado = false;
            CalcPreco();
            GridTabEstrutura.ItemsSource = ListEstrutura;
            GridTabEstrutura.SelectedIndex = item;
        }

        /// <summary>
        /// Prints the structure of the selected product, or of the root when nothing is selected,
        /// passing the id through shared variables.
        /// </summary>
        private void btnImprimir_Click(object sender, RoutedEventArgs e)
        {  
            classViewEstrutura item = GridTabEstrutura.SelectedItem as classViewEstrutura;
            if(item == null)
            {
                SharedVariables.apps.id_produto = Id_PaiPrincipal;
            }else
            {
                SharedVariables.apps.id_produto = item.id_prod;
            }            
            SharedVariables.apps.MultEstrutura = 0;
            rlEstruturaView escolherPasta = new rlEstruturaView
            {
                Owner = this.Owner
            };
            escolherPasta.ShowDialog();
        }

        private void btnCalcCusto_Click(object sender, RoutedEventArgs e)
        {            
        }

        private void btnCalcQtd_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Switches the detail fields between editable and read-only, and recolours the quantity
        /// and date inputs to match.
        /// </summary>
        private void Habilitar(bool SimNao)
        {
            Util.TrocaCor(edtQtd, SimNao);
            Util.TrocaCor(cbxDtInicio, SimNao);
            Util.TrocaCor(cbxDtFim, SimNao);
            
            edtQtd.IsReadOnly = !SimNao;            
            chkCusto.IsEnabled = SimNao;
            chkPackingList.IsEnabled = SimNao;
            chkCheckList.IsEnabled = SimNao;
            chkTercerizado.IsEnabled = SimNao;
            chkFantasma.IsEnabled = SimNao;
            cbxDtInicio.IsEnabled = SimNao;
            cbxDtFim.IsEnabled = SimNao;
        }

        /// <summary>
        /// Toggles the side panel between its collapsed width of 2 and its open width of 395, then
        /// syncs the open and close markers.
        /// </summary>
        private void GridAba_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (gridPainelLateral.Width > 2)
            {
                gridPainelLateral.Width = 2;
            }
            else
            {
                gridPainelLateral.Width = 395;
            }
            VerificaMarcaAbrirFechar();
        }
        /// <summary>
        /// Shows the close marker when the panel is open and the open marker when it is collapsed.
        /// </summary>
        private void VerificaMarcaAbrirFechar()
        {
            if (gridPainelLateral.Width > 2)
            {
                stAbrir.Visibility = Visibility.Hidden;
                stFechar.Visibility = Visibility.Visible;
            } else
            {
                stAbrir.Visibility = Visibility.Visible;
                stFechar.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Passes the selected product to the product registration dialog through
        /// SharedVariables.apps.id_produto.
        /// </summary>
        private void CadProduto_Click(object sender, RoutedEventArgs e)
        {
            classViewEstrutura item = GridTabEstrutura.SelectedItem as classViewEstrutura;
            if (item == null) return;
            SharedVariables.apps.id_produto = item.id_prod;
            AbreCadastro();
        }

        /// <summary>
        /// The shared id is reset to 0 after the dialog closes, whichever button closed it.
        /// </summary>
        void AbreCadastro()
        {
            cad_produto tabela = new cad_produto
            {
                Owner = this.Owner
            };
            if (tabela.ShowDialog() == true)
            {
                int idEspecial = SharedVariables.apps.id_produto;
                SharedVariables.apps.id_produto = 0;
            }
            else
            {
                SharedVariables.apps.id_produto = 0;
            }
        }

        /// <summary>
        /// Deletion depends on the row kind. A leaf deletes its link by id and drops every
        /// in-memory row with the same parent and product. A row with structure and positive
        /// id_grupo deletes all links of that product under that parent, hides its subtree and
        /// removes the row. A row with id_grupo -1 only opens the folder-delete panel.
        /// </summary>
        async Task<bool> ExcluirItemEstrutura(classViewEstrutura item)
        {
            bool Result = false;
            if (!item.contem_estrutura)
            {
                // Exclui somente o filho.   
                Result = await Update.ExcSql(SharedVariables.apps.StrConn, "delete from produto_estrutura where id= '" + item.id + "'");

                if (Result)
                {
                    classViewEstrutura exc = null;
                    int count2 = (from x in ListEstrutura
                                  where x.id_pai == item.id_pai
                                  && x.id_prod == item.id_prod
                                  select x).Count();
                    // Rows are removed one per pass, each time taking the first match, so the
                    // query is never enumerated while the collection changes.
                    for (int i = 0; i < count2; i++)
                    {
                        foreach (var m in from x in ListEstrutura
                                          where x.id_pai == item.id_pai
                                          && x.id_prod == item.id_prod
                                          select x)
                        {
                            exc = m;
                            break;
                        }
                        ListEstrutura.Remove(exc);
                        GridTabEstrutura.Items.Refresh();
                    }
                }
            }
            if (item.contem_estrutura && item.id_grupo > 0)
            {
                Result = await Update.ExcSql(SharedVariables.apps.StrConn, "delete from produto_estrutura where id_prod ='" + item.id_prod + "' and id_pai='" + item.id_pai + "'");

                if (Result)
                {
                    // Descendants are hidden through FecharNivel1 before the row itself is removed
                    // from the list.
                    FecharNivel1(item.id);
                    ListEstrutura.Remove(item);
                }
            }

            if (item.id_grupo == -1)
            {
                gridPainelExcluirPasta.Visibility = Visibility.Visible;
            }
            else
            {
                CalcPreco();
                GridTabEstrutura.Items.Refresh();
            }
            return Result;
        }

        /// <summary>
        /// Folder rows go straight to the folder-delete panel without a confirmation. Every other
        /// selection is confirmed, listing each selected code and description.
        /// </summary>
        private async void mnExcluir_Click(object sender, RoutedEventArgs e)
        {
            classViewEstrutura item = GridTabEstrutura.SelectedItem as classViewEstrutura;
            if (item == null)
                return;
            if (item.id_grupo == -1)
            {
                gridPainelExcluirPasta.Visibility = Visibility.Visible;
                return;

            }
            string msg = "Deseja realmente excluir esse item?\r\n\r\n" + item.cod_prod + " - " + item.descricao;
            if (GridTabEstrutura.SelectedItems.Count > 1)
            {
                msg = "Deseja realmente excluir esse item?\r\n";
                for (int i = 0; i < GridTabEstrutura.SelectedItems.Count; i++)
                {
                    var exc = GridTabEstrutura.SelectedItems[i] as classViewEstrutura;
                    msg += "\r\n" + exc.cod_prod + " - " + exc.descricao;
                }
            }

            MessageBoxResult result = MessageBox.Show(msg,
                "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
            switch (result)
            {
                case MessageBoxResult.Yes:
                    if (GridTabEstrutura.SelectedItems.Count > 1)
                    {
                        // Selected items are copied into a separate collection first, because each
                        // delete changes the grid's selection while the loop runs.
                        ObservableCollection<classViewEstrutura> customerList = new ObservableCollection<classViewEstrutura>();
                        for (int i = 0; i < GridTabEstrutura.SelectedItems.Count; i++)
                        {
                            customerList.Add(GridTabEstrutura.SelectedItems[i] as classViewEstrutura);
                        }
                        foreach (var exc in customerList)
                            await ExcluirItemEstrutura(exc);
                    }
                    else
                        await ExcluirItemEstrutura(item);


                    // When nothing remains selected after the delete, the action buttons are
                    // locked.
                    if (GridTabEstrutura.SelectedItem == null)
                    {
                        imgAdd.Tag = "D";
                        imgEditar.Tag = "D";
                        imgOk.Tag = "D";
                    }
                    break;
                case MessageBoxResult.No:
                    break;
            }
        }

        /// <summary>
        /// Copies the current cell's text to the clipboard. The product-code column uses cod_prod
        /// directly, and other columns read the TextBlock shown in the cell. Any exception, such as
        /// a cell not rendered as a TextBlock, leaves the clipboard unchanged.
        /// </summary>
        private void mnCopiar_Click(object sender, RoutedEventArgs e)
        {
            classViewEstrutura item = GridTabEstrutura.SelectedItem as classViewEstrutura;
            if (item == null)
                return;
            try
            {
                string StrCelula = "";
                int col = GridTabEstrutura.CurrentCell.Column.DisplayIndex;

                if (GridTabEstrutura.CurrentCell.Column.Header.Equals("Código do Produto"))
                {
                    StrCelula = item.cod_prod;
                }
                else
                    StrCelula = (GridTabEstrutura.CurrentCell.Column.GetCellContent(item) as TextBlock).Text;

                System.Windows.Clipboard.SetDataObject(StrCelula);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Reuses the folder dialog in rename mode and preselects the folder's current unit. On OK,
        /// only the first row with that product gets the new name and unit from the shared
        /// variables.
        /// </summary>
        private async void mnRenomear_Click(object sender, RoutedEventArgs e)
        {
            classViewEstrutura item = GridTabEstrutura.SelectedItem as classViewEstrutura;
            if (item == null)
                return;
            CriarPasta NovaPasta = new CriarPasta
            {
                Owner = this.Owner
            };
            NovaPasta._CriarPasta(item.id_prod.ToString(), item.descricao);
            NovaPasta.Title = "Renomear Pasta";
            NovaPasta.txtDestino.Text = "Nome Atual:";
            NovaPasta.txtNomePasta.Text = "Digite um novo nome para está pasta:";
            string Unidade = await sEstru.RetUnidUso(SharedVariables.apps.StrConn, item.id_prod.ToString());
            foreach(var x in NovaPasta.s_unidU.ListUnidades)
            {
                if (x.sigla.Equals(Unidade))
                {
                    NovaPasta.cbxUniUso.SelectedItem = x;
                    break;
                }
            }
            if (NovaPasta.ShowDialog() == true)
            {
                foreach(var x in ListEstrutura)
                {
                    if(x.id_prod == item.id_prod)
                    {
                        x.descricao = SharedVariables.apps.NomePasta;
                        x.unidade = SharedVariables.apps.UnidadeUso;
                        break;
                    }
                }
                GridTabEstrutura.Items.Refresh();
            }
        }

        /// <summary>
        /// Creates a folder under the selected product, or under its parent for a leaf. The new
        /// folder product is then loaded through ID_Pasta and added to the list under each
        /// occurrence of that parent.
        /// </summary>
        private async void mnNovaPasta_Click(object sender, RoutedEventArgs e)
        {
            classViewEstrutura item = GridTabEstrutura.SelectedItem as classViewEstrutura;
            if (item == null)
                return;
            CriarPasta NovaPasta = new CriarPasta
            {
                Owner = this.Owner
            };

            int id_pai = !item.contem_estrutura ? item.id_pai : item.id_prod;

            NovaPasta._CriarPasta(id_pai.ToString(), item.descricao);

            if (NovaPasta.ShowDialog() == true)
            {
                int id = sEstru.BuscaMaxId(SharedVariables.apps.StrConn);
                await sProd.ListaProduto(SharedVariables.apps.StrConn, SharedVariables.apps.ID_Pasta, "TODOS_ID", 0, false);
                foreach (var prod in sProd.ListProduto)
                    AddNovoItemEstrutura(item, prod, id);                
            }
        }

        /// <summary>
        /// Same insert as the Add button, but without the tag check.
        /// </summary>
        private void mnAddProd_Click(object sender, RoutedEventArgs e)
        {
            classViewEstrutura item = GridTabEstrutura.SelectedItem as classViewEstrutura;
            if (item == null)
                return;
            IncluirItemEstrutura(item.contem_estrutura ? item.id_prod : item.id_pai);
        }

        /// <summary>
        /// At drop time SelectedItem is the row under the pointer, set by Row_DragOver. The grid's
        /// CurrentItem is what gets cloned into ListBackup, and the move itself waits for
        /// Row_MouseEnter.
        /// </summary>
        private void GridTabEstrutura_Drop(object sender, DragEventArgs e)
        {
            classViewEstrutura item = GridTabEstrutura.SelectedItem as classViewEstrutura;
            if (item == null)
                return;
            DataGrid s = e.Source as DataGrid;            
            classViewEstrutura targetItem = s.CurrentItem as classViewEstrutura;

            CopiaObjeto(targetItem);

            SoltadoItem = true;
        }
        /// <summary>
        /// Set on mouse press only when the press falls inside the grid and outside the scrollbar
        /// strips.
        /// </summary>
        private bool allowdrag;

        /// <summary>
        /// The first row entered after a drop triggers the move, unless the Ok tag is locked.
        /// </summary>
        private void Row_MouseEnter(object sender, MouseEventArgs e)
        {
            if (imgOk.Tag.Equals("D")) return;
            if (SoltadoItem)
            {
                SoltadoItem = false;
                allowdrag = false;
                ColaOuMoveItem();
            }
        }
        /// <summary>
        /// Moves (default) or copies the ListBackup row under the selected row. The target is the
        /// selected product when it has structure, otherwise its parent. Checks block dropping a
        /// row on itself, a folder into a folder, a product with structure into a folder, and
        /// cycles. Any exception ends the operation without a message.
        /// </summary>
        async void ColaOuMoveItem(bool Copiando = false)
        {
            classViewEstrutura item = GridTabEstrutura.SelectedItem as classViewEstrutura;
            if (item == null)
                return;
            try
            {
                int Novo_Id = 0;
                int MeuId = ListBackup.id;
                int id_pai = (item.contem_estrutura ? item.id_prod : item.id_pai);
                if (item.id == ListBackup.id)
                {
                    ListBackup = null;
                    return;
                }
                // Opening the target first makes the moved row land among visible siblings.
                if (item.contem_estrutura)
                    AbrirNivel();
                classViewEstrutura exc = null;

                foreach (var x in ListEstrutura)
                {
                    if (ListBackup.id == x.id)
                    {
                        exc = x;
                        // Verifica se não está tentando colar uma pasta em outra pasta
                        if (ListBackup.id_grupo == -1 && item.id_grupo == -1)
                        {
                            MessageBox.Show("Não é possível mover uma pasta para dentro de outra pasta!", "SSL - Campo Obrigatório",
                                   MessageBoxButton.OK, MessageBoxImage.Information);
                            return;
                        }
                        if (ListBackup.contem_estrutura && (item.id_grupo == -1 || item.cod_pai.Contains("PASTA")))
                        {
                            MessageBox.Show("Não é possível mover um item que pode conter estrutura para dentro de um pasta! Dentro das pastas deve ter apenas matéria prima."
                                , "SSL - Campo Obrigatório",
                      MessageBoxButton.OK, MessageBoxImage.Information);
                            return;
                        }

                        bool Result = await PodeInserir(item.id_prod, ListBackup.id_prod);
                        if (!Result)
                            return;

                        break;
                    }
                }
                // A move rewrites the link's parent in the database and drops the old row from the
                // list.
                if (!Copiando)
                {
                    string sql = "update produto_estrutura set id_pai='"+ id_pai.ToString() +"' where id ='"+ ListBackup.id.ToString() + "';";
                    bool Result = await Update.ExcSql(SharedVariables.apps.StrConn, sql);
                    if (!Result)
                        return;

                    ListEstrutura.Remove(exc);
                }


                // A copy inserts a new link with the same settings, and the clone takes the new
                // id.
                if (Copiando)
                {                    
                    // Faz um novo insert
                    Novo_Id = await FazInsertNovoItem(id_pai, ListBackup);
                    if (Novo_Id == 0)
                    {
                        return;
                    }
                    ListBackup.id = Novo_Id;
                }
                // The live row found in the list, not the clone, decides whether a subtree has to
                // travel too.
                if (!exc.contem_estrutura)
                { 
                    MoveOuCopiaItemEstrutura(item, ListBackup);
                }
                else
                {
                   
                    // Loads the subtree of the moved or copied link. On a move, each of its rows
                    // is then removed from the list by id before MoveOuCopiaEstrutura reinserts
                    // them under the target.
                    ListAuxEstrutura = await sBuscaRecur.AddItemNivel1(ListBackup.id_prod, true, ListBackup.id);
                    if (!Copiando)
                    {
                        foreach (var x in ListAuxEstrutura)
                        {
                            foreach (var m in ListEstrutura)
                            {
                                if (m.id == x.id)
                                {
                                    exc = m;
                                    break;
                                }
                            }
                            ListEstrutura.Remove(exc);
                        }
                    }
                    MoveOuCopiaEstrutura(item);                    
                }
                GridTabEstrutura.Items.Refresh();
                ListBackup = null;
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Inserts a copy of row c's link settings under id_pai. It returns the new link id, read
        /// as the current maximum id, or 0 after showing an error. A duplicate product under the
        /// same parent gets its own message.
        /// </summary>
        async Task<int> FazInsertNovoItem(int id_pai, classViewEstrutura c)
        {
            int id = 0;
            using (NpgsqlConnection Conex4 = new NpgsqlConnection(SharedVariables.apps.StrConn))
            {
                Conex4.Open();

                string INSERT = "insert into produto_estrutura (id_pai, id_prod, qtd, flg_custo, packing_list, check_list, tercerizado, ini_validade, fim_validade, item_fantasma, pasta) values ("
                    + "@id_pai"                     // Int
                    + ", @id_prod"                  // Int
                    + ", @qtd"                      // Decimal
                    + ", @flg_custo"                // Boolean
                    + ", @packing_list"             // Boolean
                    + ", @check_list"                // Boolean
                    + ", @tercerizado"                // Boolean
                    + ", @ini_validade"               // Date
                    + ", @fim_validade"               // Date
                    + ", @item_fantasma"             // Boolean
                    + ", @pasta"                    // Boolean
                    + ")";


                using (NpgsqlCommand pgCom = new NpgsqlCommand(INSERT, Conex4))
                {
                    pgCom.Parameters.AddWithValue("id_pai", id_pai);
                    pgCom.Parameters.AddWithValue("id_prod", c.id_prod);
                    pgCom.Parameters.AddWithValue("qtd", c.qtd);
                    pgCom.Parameters.AddWithValue("flg_custo", c.flg_custo);
                    pgCom.Parameters.AddWithValue("packing_list", c.packing_list);
                    pgCom.Parameters.AddWithValue("check_list", c.check_list);
                    pgCom.Parameters.AddWithValue("tercerizado", c.tercerizado);
                    pgCom.Parameters.AddWithValue("ini_validade", c.ini_validade);
                    pgCom.Parameters.AddWithValue("fim_validade", c.fim_validade);
                    pgCom.Parameters.AddWithValue("item_fantasma", c.item_fantasma);
                    pgCom.Parameters.AddWithValue("pasta", c.pasta);

                    try
                    {
                        pgCom.ExecuteNonQuery();
                        id = sEstru.BuscaMaxId(SharedVariables.apps.StrConn);
                    }
                    catch (Exception ex)
                    {

                        if (ex.ToString().Contains("produto_estrutura_idx"))
                        {
                            MessageBox.Show("Não é possível colocar um produto duas vezes, em um mesmo nível da estrutura!", "SSL - Info",
                            MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                        else
                            MessageBox.Show(ex.ToString());
                        return 0;
                    }
                }
            }
            return id;
        }

        /// <summary>
        /// Starts the drag with the selected row as data while the left button is held and the
        /// press began inside the grid body. DoDragDrop blocks until the drop ends.
        /// </summary>
        private void GridTabEstrutura_MouseMove(object sender, MouseEventArgs e)
        {
            classViewEstrutura item = GridTabEstrutura.SelectedItem as classViewEstrutura;
            if (item == null)
                return;

            if (imgOk.Tag.Equals("D")) return;
            if (e.LeftButton == MouseButtonState.Pressed && allowdrag)
            {                
                DragDrop.DoDragDrop(GridTabEstrutura, item, DragDropEffects.Copy);
            }
        }
        private void GridTabEstrutura_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {   
            if (imgOk.Tag.Equals("D")) return;
            DataGrid grid = sender as DataGrid;
            // Both operands are bools, so & gives the same result as &&, only without
            // short-circuiting.
            allowdrag = e.GetPosition(sender as IInputElement).X < grid.ActualWidth-
                SystemParameters.VerticalScrollBarWidth
                &
                e.GetPosition(sender as IInputElement).Y < grid.ActualHeight-
                SystemParameters.HorizontalScrollBarHeight;
        }
        private void GridTabEstrutura_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            allowdrag = false;
        }
        /// <summary>
        /// Selects and scrolls to the row under the pointer during the drag, so Drop and
        /// Row_MouseEnter see it as the target.
        /// </summary>
        private void Row_DragOver(object sender, DragEventArgs e)
        {
            DataGridRow dataGridRow = (DataGridRow)sender;
            GridTabEstrutura.SelectedItem = dataGridRow.Item;
            GridTabEstrutura.ScrollIntoView(dataGridRow.Item);
        }

        /// <summary>
        /// Stores a clone of the row made by ObjectUtil as the pending copy or move.
        /// </summary>
        void CopiaObjeto(classViewEstrutura c)
        {
            ListBackup = ObjectUtil<classViewEstrutura>.Clone(c);
        }

        /// <summary>
        /// Inserts a single row just below the target. It copies every field from c except the
        /// indentation, which is taken from the target. The Atualizar call then reloads the tree
        /// from the database, so levels come from there.
        /// </summary>
        void MoveOuCopiaItemEstrutura(classViewEstrutura item, classViewEstrutura c)
        {
            classViewEstrutura newItem = new classViewEstrutura();
            newItem.id = c.id;
            newItem.id_pai = c.id_pai;
            newItem.cod_pai = c.cod_pai;
            newItem.id_prod = c.id_prod;
            newItem.id_grupo = c.id_grupo;
            newItem.cod_prod = c.cod_prod;
            newItem.descricao = c.descricao;
            newItem.qtd = c.qtd;
            newItem.unidade = c.unidade;
            newItem.peso = c.peso;
            newItem.flg_custo = c.flg_custo;
            newItem.check_list = c.check_list;
            newItem.packing_list = c.packing_list;
            newItem.tercerizado = c.tercerizado;
            newItem.pasta = c.pasta;
            newItem.ini_validade = c.ini_validade;
            newItem.fim_validade = c.fim_validade;
            newItem.item_fantasma = c.item_fantasma;
            newItem.contem_estrutura = c.contem_estrutura;
            newItem.item_valido = c.item_valido;
            newItem.img_contem_estrutura = c.img_contem_estrutura;
            newItem.custo_com_imp = c.custo_com_imp;
            newItem.custo_sem_imp = c.custo_sem_imp;
            newItem.localizador = c.localizador;
            newItem.nivel = c.nivel;
            newItem.ax_padrao = c.ax_padrao;
            newItem.controlar_estoque = c.controlar_estoque;
            newItem.qtd_estq_pa = c.qtd_estq_pa;
            newItem.pode_mostrar = c.pode_mostrar;
            newItem.endentacao = item.endentacao;
            newItem.seta = c.seta;
            int x = GridTabEstrutura.Items.IndexOf(item);
            ListEstrutura.Insert(x + 1, newItem);
            GridTabEstrutura.SelectedIndex = -1;
            GridTabEstrutura.SelectedIndex = x;
            Atualizar();            
        }
        /// <summary>
        /// Inserts the loaded subtree below the target and shifts its levels to fit. The root's new
        /// level t is one below a target with structure, or the target's level for a leaf. Example:
        /// a target at level 2 with structure gives t 3, and loaded levels 1,2,2,3 become 3,4,4,5.
        /// When t is not above the loaded root level, the levels are kept as they are.
        /// </summary>
        void MoveOuCopiaEstrutura(classViewEstrutura item)
        {
            classViewEstrutura newItem;
            int x = GridTabEstrutura.Items.IndexOf(item) + 1;            
            int t = item.contem_estrutura ? item.nivel + 1 : item.nivel;
            int temp = 0;
            foreach (var r in ListAuxEstrutura)
            {
                temp = r.nivel;
                break;
            }
            if (t > temp)
            {
                // O nivel selecionado já tem filhos na estrutura. t = nivel selecionado + 1, para inicialzar na [| (Barra em seguida do (|)] tem que aumentar - 1 
                // no resto dos itens.
                bool primeiro = true;
                foreach (var m in ListAuxEstrutura)
                {
                    if (primeiro)
                    {
                        m.nivel = t;
                        primeiro = false;
                    }
                    else
                        m.nivel = m.nivel + t - 1;
                }
            }
            foreach (var m in ListAuxEstrutura)
            {
                newItem = new classViewEstrutura();
                newItem.id = m.id;
                newItem.id_pai = m.id_pai;
                newItem.cod_pai = m.cod_pai;
                newItem.id_prod = m.id_prod;
                newItem.id_grupo = m.id_grupo;
                newItem.cod_prod = m.cod_prod;
                newItem.descricao = m.descricao;
                newItem.qtd = m.qtd;
                newItem.unidade = m.unidade;
                newItem.peso = m.peso;
                newItem.flg_custo = m.flg_custo;
                newItem.check_list = m.check_list;
                newItem.packing_list = m.packing_list;
                newItem.tercerizado = m.tercerizado;
                newItem.pasta = m.pasta;
                newItem.ini_validade = m.ini_validade;
                newItem.fim_validade = m.fim_validade;
                newItem.item_fantasma = m.item_fantasma;
                newItem.contem_estrutura = m.contem_estrutura;
                newItem.item_valido = m.item_valido;
                newItem.img_contem_estrutura = m.img_contem_estrutura;
                newItem.custo_com_imp = m.custo_com_imp;
                newItem.custo_sem_imp = m.custo_sem_imp;
                newItem.localizador = m.localizador;
                newItem.nivel = m.nivel;
                newItem.ax_padrao = m.ax_padrao;
                newItem.controlar_estoque = m.controlar_estoque;
                newItem.qtd_estq_pa = m.qtd_estq_pa;
                newItem.pode_mostrar = m.pode_mostrar;
                // Indentation is recomputed from the shifted level.
                newItem.endentacao = sBuscaRecur.Espacamento(m.nivel, m.contem_estrutura);
                newItem.seta = m.seta;
                // The post-increment keeps the subtree in its loaded order.
                ListEstrutura.Insert(x++, newItem);
                GridTabEstrutura.Items.Refresh();
            }
            GridTabEstrutura.SelectedIndex = -1;
            GridTabEstrutura.SelectedIndex = x;
            Atualizar();
            GridTabEstrutura.Items.Refresh();
        }

        private void mnExpandir_Click(object sender, RoutedEventArgs e)
        {
            ExpandirEstrutura();
        }
        /// <summary>
        /// Shows every row and marks every row with structure as open.
        /// </summary>
        void ExpandirEstrutura()
        {
            foreach (var x in ListEstrutura)
            {
                if (x.contem_estrutura)
                    x.seta = "◢";
                x.pode_mostrar = true;
            }
            GridTabEstrutura.Items.Refresh();
        }

        /// <summary>
        /// Collapses the view to the first two levels. Rows with structure below the root get "▷",
        /// rows deeper than level 2 are hidden, and the first row is selected.
        /// </summary>
        private void mnFechar_Click(object sender, RoutedEventArgs e)
        {
            foreach (var x in ListEstrutura)
            {
                if (x.contem_estrutura && x.nivel > 1)
                    x.seta = "▷";
                if (x.nivel > 2)
                    x.pode_mostrar = false;
            }
            GridTabEstrutura.Items.Refresh();
            GridTabEstrutura.SelectedIndex = 0;
        }

        /// <summary>
        /// Keeps a clone of the selected row for a later paste.
        /// </summary>
        private void mnCopiarItem_Click(object sender, RoutedEventArgs e)
        {
            classViewEstrutura item = GridTabEstrutura.SelectedItem as classViewEstrutura;
            if (item == null)
                return;
            CopiaObjeto(item);
        }
        /// <summary>
        /// Checks for a cycle before pasting, then pastes as a copy. The menu entry is only enabled
        /// while a row is pending.
        /// </summary>
        private async void mnColarItem_Click(object sender, RoutedEventArgs e)
        {
            classViewEstrutura item = GridTabEstrutura.SelectedItem as classViewEstrutura;
            if (item == null)
                return;
            bool Result = await PodeInserir(item.id_prod, ListBackup.id_prod);
            if(Result)
                ColaOuMoveItem(true);
        }
        
        /// <summary>
        /// Collects every product that contains idPaiOndeVaiSerUsado, directly or at any depth, and
        /// rejects id_prod if it is among them. Example: A contains B, which contains C. Inserting
        /// A under C finds ancestors B and A, so it is rejected as circular.
        /// </summary>
        private async Task<bool> PodeInserir(int idPaiOndeVaiSerUsado, int id_prod)
        {
            ListOndeUsado = new List<int>();
            await BuscaRecusrOndeUsado(idPaiOndeVaiSerUsado);
            foreach (var x in ListOndeUsado)
            {
                if (id_prod == x)
                {
                    MessageBox.Show("Não é possível adicionar esse item, ele resulta em uma referência circular!", "SSL - Info",
                        MessageBoxButton.OK, MessageBoxImage.Information);
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Lists the links where the product is a child, records each parent and recurses upward.
        /// Rows with id_prod 0 are skipped. An ancestor reached through several paths is added more
        /// than once, which does not change the membership test.
        /// </summary>
        async Task BuscaRecusrOndeUsado(int id_prod)
        {
            var Resul = await sEstru.ListaViewEstrutura(SharedVariables.apps.StrConn, id_prod.ToString(), "ID_FILHO", 0);
            foreach (var x in Resul)
            {
                if (x.id_prod > 0)
                {
                    ListOndeUsado.Add(x.id_pai);
                    await BuscaRecusrOndeUsado(x.id_pai);
                }
            }
        }

        /// <summary>
        /// Rolls costs up the tree on the UI thread, synchronously at Background priority. Rows are
        /// renumbered and their computed costs zeroed. A leaf with costing on and a valid date
        /// range gets unit cost × quantity. Rows with structure are then processed from the end of
        /// the list backwards, so deeper rows, which follow their parents, come first.
        /// </summary>
        void CalcPreco()
        {
            int index = 0;
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background
                , new Action(() =>
                {
                    ListCusto = ListEstrutura;
                    ListAuxCusto = ListEstrutura;
                    foreach(var item in ListCusto)
                    {
                        item.index = index++;
                        item.custo_calc_com_imp = 0;
                        item.custo_calc_sem_imp = 0;
                    }
                    int id_pai = 0;
                    decimal custo_com_imp = 0;
                    decimal custo_sem_imp = 0;
                    int Count = ListCusto.Count;
                    try
                    {
                        // Calcula os itens sem estrutura
                        foreach (var n in from x in ListCusto
                                          where x.contem_estrutura == false
                                          select x)
                        {
                            if (n.flg_custo && n.item_valido)
                            {
                                n.custo_calc_com_imp = (n.custo_com_imp * n.qtd);
                                n.custo_calc_sem_imp = (n.custo_sem_imp * n.qtd);
                            }
                        }
                        // Calcula o Familiar
                        foreach (var p in (from x in ListCusto
                                           where x.contem_estrutura == true
                                           orderby x.index descending
                                           select x))
                        {
                            // Deve ser feito o levantamento de trás para a frente
                            string cod_pai = p.cod_prod;
                            id_pai = p.id_prod;
                            int Count2 = (from x in ListAuxCusto
                                          where x.id_prod == id_pai
                                          select x).Count();

                            // Children of p are the rows whose parent is p's product, reduced to
                            // one row per link id, since the same link can appear at several
                            // places in the flat list.
                            List<classViewEstrutura> G1 = (from x in ListAuxCusto
                                                           where x.id_pai == id_pai
                                                           group x by new { x.id }
                                                           into g
                                                           select g.First()).ToList();

                            List<classViewEstrutura> result2 = (from x in ListAuxCusto
                                        where x.id_pai == id_pai
                                        group x by new
                                        {
                                            x.id
                                        }
                                        into g
                                        select g.First()).ToList();

                            // Below the root, a parent sums each child's stored unit cost ×
                            // quantity, not the value computed in this pass. The root sums the
                            // children's computed costs instead. Example: a level-2 parent with
                            // quantity 2 over leaves 3×4 and 5×1 totals 17, shows 34, and has 17
                            // written to produto_cad.
                            foreach (var n in result2)
                                {
                                    if (p.nivel > 1)
                                    {
                                        if (n.flg_custo && n.item_valido)
                                        {
                                            custo_com_imp += (n.custo_com_imp * n.qtd);
                                            custo_sem_imp += (n.custo_sem_imp * n.qtd);
                                        }
                                    }
                                    else
                                    {
                                        custo_com_imp += n.custo_calc_com_imp;
                                        custo_sem_imp += n.custo_calc_sem_imp;
                                    }


                                }
                                // The row shows the per-unit total times its own quantity, while
                                // produto_cad receives the per-unit total.
                                p.custo_calc_com_imp = (custo_com_imp * p.qtd);
                                p.custo_calc_sem_imp = (custo_sem_imp * p.qtd);
                                AtualizaCustoProduto(p.id_prod, custo_com_imp, custo_sem_imp);
                                custo_com_imp = 0;
                                custo_sem_imp = 0;
                        }
                    }
                    catch (Exception)
                    {

                    }
                    // Computed costs are copied back by link id to every row of the displayed
                    // list.
                    foreach (var m in ListEstrutura)
                    {
                        foreach (var n in from x in ListCusto
                                          where x.id == m.id
                                          select x)
                        {
                            m.custo_calc_com_imp = n.custo_calc_com_imp;
                            m.custo_calc_sem_imp = n.custo_calc_sem_imp;
                        }
                    }
                    GridTabEstrutura.Items.Refresh();
                } ));
        }
        /// <summary>
        /// Writes per-unit cost totals to the product record on its own connection. A failure is
        /// shown to the user and the cost pass goes on.
        /// </summary>
        void AtualizaCustoProduto(int id_prod, decimal custo_com_imp, decimal custo_sem_imp)
        {
            using (NpgsqlConnection con = new NpgsqlConnection(SharedVariables.apps.StrConn))
            {
                con.Open();
                string sql = @"update produto_cad set custo_com_imp = @custo_com_imp, custo_sem_imp = @custo_sem_imp where id_prod=@id_prod;";

                using (NpgsqlCommand cmd = new NpgsqlCommand(sql, con))
                {
                    cmd.Parameters.AddWithValue("custo_com_imp", custo_com_imp);
                    cmd.Parameters.AddWithValue("custo_sem_imp", custo_sem_imp);
                    cmd.Parameters.AddWithValue("id_prod", id_prod);
                    try
                    {
                        cmd.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.ToString());
                        return;
                    }
                }
            }
        }
        private void mnEditarProd_Click(object sender, RoutedEventArgs e)
        {
            HabilitaEdicao();
        }
        /// <summary>
        /// Loads the selected row into the edit panel fields, whose names end in 2, and shows the
        /// panel.
        /// </summary>
        void HabilitaEdicao()
        {
            classViewEstrutura item = GridTabEstrutura.SelectedItem as classViewEstrutura;
            if (item == null)
                return;
            IdEdicao = item.id;
            edtCod2.Text = item.cod_prod;
            edtDesc2.Text = item.descricao;
            edtQtd2.Value = item.qtd;
            edtUnid2.Text = item.unidade;
            cbxDtInicio2.SelectedDate = item.ini_validade;
            cbxDtFim2.SelectedDate = item.fim_validade;
            chkCusto2.IsChecked = item.flg_custo;
            chkTercerizado2.IsChecked = item.tercerizado;
            chkFantasma2.IsChecked = item.item_fantasma;
            chkCheckList2.IsChecked = item.check_list;
            chkPackingList2.IsChecked = item.packing_list;
            gridPainelEdicao.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Closes the edit panel without saving and recalculates costs.
        /// </summary>
        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            gridPainelEdicao.Visibility = Visibility.Hidden;
            CalcPreco();
        }

        /// <summary>
        /// Saves the edit panel. Quantity must be set and above zero. The link row is updated by
        /// id, then every in-memory row with the same parent and product gets the new values.
        /// Validity is recalculated on dates only: a start after today or an end before today makes
        /// the row invalid, so a start date of tomorrow excludes it from costing.
        /// </summary>
        private void btnSalvar_Click(object sender, RoutedEventArgs e)
        {
            classViewEstrutura item = GridTabEstrutura.SelectedItem as classViewEstrutura;
            if (item == null)
                return;
            decimal qtd = 0;
            if (edtQtd2.Value == null)
            {
                MessageBox.Show("O campo Quantidade deve ter um valor!", "SSL - Campo Obrigatório", 
                    MessageBoxButton.OK, MessageBoxImage.Information);
                edtQtd2.Focus();
                return;
            }
            qtd = (decimal)edtQtd2.Value;
            if (qtd <= 0)
            {
                MessageBox.Show("O campo Quantidade deve se maior que zero!", "SSL - Campo Obrigatório",
                   MessageBoxButton.OK, MessageBoxImage.Information);
                edtQtd2.Focus();
                return;
            }
            using (NpgsqlConnection con = new NpgsqlConnection(SharedVariables.apps.StrConn))
            {
                con.Open();
                string sql = @"update produto_estrutura set qtd = @qtd, flg_custo = @flg_custo, packing_list = @packing_list, check_list = @check_list, tercerizado = @tercerizado, ini_validade = @ini_validade, fim_validade = @fim_validade, item_fantasma = @item_fantasma where id=@id;";

                using (NpgsqlCommand cmd = new NpgsqlCommand(sql, con))
                {
                   cmd.Parameters.AddWithValue("qtd", edtQtd2.Value);
                    cmd.Parameters.AddWithValue("flg_custo", chkCusto2.IsChecked);
                    cmd.Parameters.AddWithValue("packing_list", chkPackingList2.IsChecked);
                    cmd.Parameters.AddWithValue("check_list", chkCheckList2.IsChecked);
                    cmd.Parameters.AddWithValue("tercerizado", chkTercerizado2.IsChecked);
                    cmd.Parameters.AddWithValue("item_fantasma", chkFantasma2.IsChecked);
                    cmd.Parameters.AddWithValue("ini_validade", cbxDtInicio2.SelectedDate);
                    cmd.Parameters.AddWithValue("fim_validade", cbxDtFim2.SelectedDate);
                    cmd.Parameters.AddWithValue("id", item.id);
                    try
                    {
                        cmd.ExecuteNonQuery();
                        // Atualiza items abaixo
                        foreach (var x in (from x in ListEstrutura
                                          where x.id_pai == item.id_pai
                                          && x.id_prod == item.id_prod
                                          select x))
                        {
                            x.qtd = (decimal)edtQtd2.Value;
                            x.ini_validade = (DateTime)cbxDtInicio2.SelectedDate;
                            x.fim_validade = (DateTime)cbxDtFim2.SelectedDate;
                            x.flg_custo = (Boolean)chkCusto2.IsChecked;
                            x.tercerizado = (Boolean)chkTercerizado2.IsChecked;
                            x.item_fantasma = (Boolean)chkFantasma2.IsChecked;
                            x.check_list = (Boolean)chkCheckList2.IsChecked;
                            x.packing_list = (Boolean)chkPackingList2.IsChecked;
                            if (x.ini_validade.Date > DateTime.Now.Date)
                                x.item_valido = false;
                            else if (x.fim_validade.Date < DateTime.Now.Date)
                                x.item_valido = false;
                            else
                                x.item_valido = true;
                            // The read-only detail panel is kept in sync with the saved values.
                            edtQtd.Value = edtQtd2.Value;
                            cbxDtInicio.SelectedDate = cbxDtInicio2.SelectedDate;
                            cbxDtFim.SelectedDate = cbxDtFim2.SelectedDate;
                            chkCusto.IsChecked = chkCusto2.IsChecked;
                            chkTercerizado.IsChecked = chkTercerizado2.IsChecked;
                            chkFantasma.IsChecked = chkFantasma2.IsChecked;
                            chkCheckList.IsChecked = chkCheckList2.IsChecked;
                            chkPackingList.IsChecked = chkPackingList2.IsChecked;
                        }
                        CalcPreco();
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.ToString());
                        return;
                    }
                }
            }
            GridTabEstrutura.Items.Refresh();
            gridPainelEdicao.Visibility = Visibility.Hidden;
            // After saving, the tree is reloaded so that in-memory rows match the database.
            Atualizar();
        }
        
        private void btnCalcQtd2_Click(object sender, RoutedEventArgs e)
        {
            // Opens the calculator drop-down of the quantity input.
            edtQtd2.IsOpen = true;
        }

        /// <summary>
        /// Stripes rows by index. While the list is not being rebuilt, every row load renumbers the
        /// list counting only visible rows, so colours alternate among the rows actually shown.
        /// </summary>
        private void GridTabEstrutura_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            classViewEstrutura item = e.Row.DataContext as classViewEstrutura;
            int index = 0;
            if (!Desabilitado)
            {
                foreach (var x in ListEstrutura)
                {
                    if (x.pode_mostrar)
                        x.index = index++;
                }
            }
            if (item.index % 2 == 0)
            {
                e.Row.Background = new SolidColorBrush(Color.FromRgb(251, 255, 177));
            }
            else
            {
                e.Row.Background = new SolidColorBrush(Color.FromRgb(208, 251, 255));
            }
        }

        /// <summary>
        /// Replaces the selected leaf product with a product chosen from the picker, which is
        /// filtered with "M". Each choice must be confirmed, and answering No stops the rest. Every
        /// link with the same parent and old product is updated in the database and in memory, with
        /// computed cost set to new unit cost × quantity before the full recalculation.
        /// </summary>
        private async void mnSubstituir_Click(object sender, RoutedEventArgs e)
        {
            classViewEstrutura item = GridTabEstrutura.SelectedItem as classViewEstrutura;
            if (item == null)
                return;
            Tabela_Produto TabelaDeProduto = new Tabela_Produto
            {
                Owner = this.Owner,
                Width = 800,
                Height = 400,
                btnOk = { Visibility = Visibility.Visible }
            };

            TabelaDeProduto.ResizeMode = ResizeMode.NoResize;
            TabelaDeProduto.BuscaApenasMateriaPrima("M");

            TabelaDeProduto.DefineTipoTelaChamada("ESTRUTURA");
            if (TabelaDeProduto.ShowDialog() == true)
            {
                foreach(var prod in app.Produto)
                {
                    MessageBoxResult result2 = MessageBox.Show("Deseja realmente substituir esse produto?\r\n\r\n"
                    + item.cod_prod + " - " + item.descricao + "\r\n\r\nPor esse:\r\n\r\n" + prod.codigo + " - " + prod.descricao, "SSL - Info",
                    MessageBoxButton.YesNo, MessageBoxImage.Question);
                    switch (result2)
                    {
                        case MessageBoxResult.Yes: break;
                        case MessageBoxResult.No: return;
                    }
                    string sql = "update produto_estrutura set id_prod='"+ prod.id_prod.ToString() + "' where id_pai='" + item.id_pai.ToString() + "' and  id_prod='"+ item.id_prod.ToString() + "';";
                    bool Result = await Update.ExcSql(SharedVariables.apps.StrConn, sql);
                    if (!Result)
                        return;
                    foreach(var x in (from a in ListEstrutura
                                      where a.id_pai == item.id_pai
                                      && a.id_prod == item.id_prod
                                      select a))
                    {
                        x.id_prod = prod.id_prod;
                        x.cod_prod = prod.codigo;
                        x.descricao = prod.descricao;
                        x.custo_calc_com_imp = prod.custo_com_imp * x.qtd;
                        x.custo_calc_sem_imp = prod.custo_sem_imp * x.qtd;
                    }
                    GridTabEstrutura.Items.Refresh();
                }
                CalcPreco();
            }
        }
         /// <summary>
         /// Deletes the folder but keeps its contents, moving them up to the folder's parent. It
         /// looks up where the folder is used, clears routing, demand and auxiliary order rows tied
         /// to it, and deletes the folder product only when it is used once. If the parent already
         /// has a child's product, the quantity is added to that link. Otherwise a new link is
         /// inserted. Example: folder X2 and Y1 under a parent that already holds X3 leaves X5 and
         /// a new Y1.
         /// </summary>
         private async void btnDeletarPasta_Click(object sender, RoutedEventArgs e)
        {
            classViewEstrutura item = GridTabEstrutura.SelectedItem as classViewEstrutura;
            if (item == null)
                return;
            //1- Verificar se item existe em outras estruturas.
            var OndeUsado = await sEstruAux.ListaViewEstrutura(SharedVariables.apps.StrConn, item.id_prod.ToString(), "ID_FILHO", 0);
            // 2- Deleta roteiro_producao pois esta preso a uma estrutura
            await Update.ExcSql(SharedVariables.apps.StrConn, "delete from pcp_roteiro_producao where case WHEN id_estrutura is NULL THEN id_prod ='" + item.id_prod + "' else id_estrutura ='" + item.id + "' end;");
            // 3- Deleta Depenencia
           await Update.ExcSql(SharedVariables.apps.StrConn, "delete from produto_demanda where id_prod ='" + item.id_prod + "';");            
            // 4- PCP_AUX_ORDEM Se item existir la pode ser deletado. pq apenas os itens da paleta que são enviado para ser calculado.
            await Update.ExcSql(SharedVariables.apps.StrConn, "delete from aux_ordem_pcp where id_prod ='" + item.id_prod + "';");

            // Se o item for único na estrutura pode apagar o prod_cad
            if (OndeUsado.Count == 1)            
                await Update.ExcSql(SharedVariables.apps.StrConn, "delete from produto_cad where id_prod ='" + item.id_prod + "' and id_grupo = '-1';");

            // The folder's children are taken as the qtd rows right after it in the list, with
            // qtd being the number of distinct child link ids.
            int index = ListEstrutura.IndexOf(item);
            int qtd = (from x in ListEstrutura
                                          where x.id_pai == item.id_prod
                       group x by new { x.id
                                            }
                                             into g
                                            select g.First()).ToList().Count;

            // Apaga o item principal, Pasta.
            if (await Update.ExcSql(SharedVariables.apps.StrConn, "delete from produto_estrutura where id ='" + item.id + "';"))
            {
                // Lists the links already under the folder's parent, so that children already
                // present there are merged instead of inserted twice.
                var TestarStruturação = await sEstruAux.ListaViewEstrutura(SharedVariables.apps.StrConn, item.id_pai.ToString(), "IDs", 0);

                // Os filhos da pasta passam para o pai da pasta
                foreach (var x in ListEstrutura.Skip(index + 1).Take(qtd).ToList())
                {
                    int Existe = TestarStruturação.Where(m => m.id_prod == x.id_prod).Count();
                    if (Existe == 0)
                        x.id = await FazInsertNovoItem(item.id_pai, x);
                    else
                    {
                            // The quantity is formatted by ConverterDecimalString before being
                            // placed into the SQL text.
                            if (await Update.ExcSql(SharedVariables.apps.StrConn, "update produto_estrutura set qtd=qtd + '"+ Aux.ConverterDecimalString(x.qtd) + "' where id_pai ='" + item.id_pai + "' and id_prod='" + x.id_prod + "';"))
                        {
                            foreach (var p in ListEstrutura.Where(m => m.id_pai == item.id_pai && m.id_prod == x.id_prod))
                            {
                                p.qtd += x.qtd;
                                // Index -1 marks merged rows for removal after the loop.
                                x.index = -1;
                            }
                        }
                    }
                    // Moved children take over the folder's parent and level, with indentation for
                    // that level.
                    x.id_pai = item.id_pai;
                    x.nivel = item.nivel;
                    x.endentacao = sBuscaRecur.Espacamento(item.nivel, false);
                }
                classViewEstrutura exc = null;
                // Remove os itens que foram somados a itens já existentes
                int count2 = (from x in ListEstrutura where x.index < 0 select x).Count();
                // Marked rows are removed one per pass, taking the first match each time. Removing
                // the folder row again after its first removal has no effect.
                for (int i = 0; i < count2; i++)
                {
                    foreach (var m in from x in ListEstrutura where x.index < 0 select x)
                    {
                        exc = m;
                        break;
                    }
                    ListEstrutura.Remove(exc);
                    ListEstrutura.Remove(item);
                }

                ListEstrutura.Remove(item);
            }
            Limpar();
            GridTabEstrutura.Items.Refresh();
            CalcPreco();
            gridPainelExcluirPasta.Visibility = Visibility.Hidden;
        }
        private void btnDeletarPastaFilhos_Click(object sender, RoutedEventArgs e)
        {            
            DeletarTudo();
        }

        /// <summary>
        /// Deletes the folder together with its contents. The same dependent rows are cleared
        /// first. When the folder is used in only one place, its child links and then its product
        /// record are deleted as well. A failed delete of the child links or of the folder link
        /// ends the method before the list is touched.
        /// </summary>
        private async void DeletarTudo()
        {
            classViewEstrutura item = GridTabEstrutura.SelectedItem as classViewEstrutura;
            if (item == null)
                return;           
            var OndeUsado = await sEstruAux.ListaViewEstrutura(SharedVariables.apps.StrConn, item.id_prod.ToString(), "ID_FILHO", 0);           
            // Deleta roteiro_producao pois esta preso a uma estrutura
            await Update.ExcSql(SharedVariables.apps.StrConn, "delete from pcp_roteiro_producao where case WHEN id_estrutura is NULL THEN id_prod ='" + item.id_prod + "' else id_estrutura ='" + item.id + "' end;");
            // Deleta Depenencia
            await Update.ExcSql(SharedVariables.apps.StrConn, "delete from produto_demanda where id_prod ='" + item.id_prod + "'");
            await Update.ExcSql(SharedVariables.apps.StrConn, "delete from aux_ordem_pcp where id_prod ='" + item.id_prod + "'");

            // Se o item for único na estrutura pode apagar o prod_cad, devido a ele poder estar em outras estruturas.
            if (OndeUsado.Count == 1)
            {
                if (!await Update.ExcSql(SharedVariables.apps.StrConn, "delete from produto_estrutura where id_pai = '" + item.id_prod + "'"))
                    return;
            }

            if (!await Update.ExcSql(SharedVariables.apps.StrConn, "delete from produto_estrutura where id ='" + item.id + "'"))
            {
                return;
            }

            if (OndeUsado.Count == 1)
            {
                await Update.ExcSql(SharedVariables.apps.StrConn, "delete from produto_cad where id_prod ='" + item.id_prod + "' and id_grupo = '-1'");
            }

            // The folder's children are taken to be the rows that directly follow it, one per
            // distinct child link id.
            int index = ListEstrutura.IndexOf(item);
            // Apagar todos os filhos da pasta.
            int qtd = (from x in ListEstrutura
                            where x.id_pai == item.id_prod
                       group x by new
                       {
                           x.id
                                        }
                                             into g
                       select g.First()).ToList().Count;
            // Removes the qtd rows that follow the folder in the list.
            foreach (var j in ListEstrutura.Skip(index + 1).Take(qtd).ToList())
            {
                ListEstrutura.Remove(j);
                ListEstrutura.Remove(item);
            }
            GridTabEstrutura.Items.Refresh();
            Limpar();
            CalcPreco();
            gridPainelExcluirPasta.Visibility = Visibility.Hidden;
        }

        private void btnCancelarExcluir_Click(object sender, RoutedEventArgs e)
        {
            gridPainelExcluirPasta.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Opens the help video with the system's default handler and ignores any failure to launch
        /// it.
        /// </summary>
        private void btnAjuda_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start("https://www.youtube.com/watch?v=z3sFyi7vGL8&t=490s");
            }
            catch (Exception) { }
        }
    }
}
