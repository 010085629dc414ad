/*
 * Handles the photo, search and product-entry actions of the production order window: loading,
 * saving and deleting a product photo, filtering the order list, showing an order's client, email,
 * transport, products and demand when a row is selected, and switching between view, insert and
 * edit modes. Selecting an order row runs Restaurar. Selecting a product row runs
 * GridProduto_SelectionChanged, which sets Id_Produto before CarregaFoto and the photo buttons
 * read it. COLUNA and TEXTO carry the current filter into BuscaPedido, while InsertOuEdite,
 * Habilit and the image Tag strings carry the edit state between btnAdd, btnEditar, btnBuscaProd
 * and btnOk. Several loaders start a thread that only queues an async lambda on the application
 * dispatcher, so the awaited database calls and control updates run on the UI thread. New product
 * rows go to a web service as JSON or straight to PostgreSQL, chosen by
 * SharedVariables.apps.VersaoWeb.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Dropbox.Api;
using EvreVik.ViewModel;
using Microsoft.Win32;
using Npgsql;
using ViewModel;


namespace EvreVik
{
    public partial class OrdemProducao : Window
    {
        /// <summary>
        /// Shows the photo of the product in Id_Produto, so it must run after
        /// GridProduto_SelectionChanged has set that field.
        /// </summary>
        private void CarregaFoto()
        {
            Thread t = new Thread(() =>
            {
                Thread.CurrentThread.IsBackground = true;
                // The thread only queues this lambda on the application dispatcher and then ends;
                // the lambda itself runs on the UI thread, which is why it may touch LoaderImage2
                // and myFoto directly.
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(async () =>
                {
                    LoaderImage2.Visibility = Visibility.Visible;
                    myFoto.Source = await auxFoto.SelectFoto(Id_Produto, SharedVariables.apps.StrConn);
                    // When SelectFoto yields no image, the bundled placeholder from the Icons
                    // resource assembly is shown instead, so the image area never stays empty.
                    if (myFoto.Source == null)
                    {
                        myFoto.Source = new BitmapImage(new Uri("/Icons;component/ImagensComum/semfoto.png", UriKind.RelativeOrAbsolute));
                    }
                    LoaderImage2.Visibility = Visibility.Hidden;
                }));
            }); t.Start();
        }

        /// <summary>
        /// Writes the stored photo bytes of the product in Id_Produto to a .jpg file the user
        /// picks, named after the selected row's codigo by default.
        /// </summary>
        private async void SalvarFoto_Click(object sender, RoutedEventArgs e)
        {
            var item = GridProduto.SelectedItem;
            var selecionado = item as classPedidoProdCliente;

            // With no product row selected there is no code to name the file, so nothing happens.
            if (selecionado == null)
                return;

            string folder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

            try
            {
                Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
                saveFileDialog.InitialDirectory = folder;
                saveFileDialog.FileName = selecionado.codigo + ".jpg";
                saveFileDialog.Filter = "Imagem file (*.jpg)|*.jpg";

                if (saveFileDialog.ShowDialog() == true)
                {
                    // The bytes are fetched only after the dialog is confirmed, so cancelling
                    // costs no database call.
                    File.WriteAllBytes(saveFileDialog.FileName, await auxFoto.SelectByteFoto(Id_Produto, SharedVariables.apps.StrConn));
                    MessageBox.Show("O Arquivo foi salvo no local especificado!", "SSL Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }

            }
            catch (Exception ex)
            {

                // Any failure, from the dialog, the fetch or the file write, is sent by e-mail
                // with the method name as subject and then shown to the user.
                e_email.EnviaErro("ORDEM PRODUCAO - SalvarFoto_Click()", ex.ToString());
                MessageBox.Show(ex.Message.ToString());

            }

        }

        /// <summary>
        /// Deletes the photo of the product in Id_Produto after a Yes/No confirmation and puts the
        /// placeholder image back in its place.
        /// </summary>
        private async void ApgFoto_Click(object sender, RoutedEventArgs e)
        {


            try
            {
                var result = MessageBox.Show("Deseja apagar está Foto?", "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
                switch (result)
                {
                    case MessageBoxResult.Yes:
                        // The placeholder is set only after the delete call returns, so a failing
                        // delete leaves the old photo on screen and goes to the catch block.
                        await auxFoto.ExcluirtFoto(Id_Produto, SharedVariables.apps.StrConn);
                        myFoto.Source = new BitmapImage(new Uri("/Icons;component/ImagensComum/semfoto.png", UriKind.RelativeOrAbsolute)); ;
                        break;
                    case MessageBoxResult.No:
                        break;
                }
            }
            catch (Exception ex)
            {

                e_email.EnviaErro("ORDEM PRODUCAO - ApgFoto_Click()", ex.ToString());
                MessageBox.Show(ex.Message.ToString());

            }

        }

        /// <summary>
        /// Enter in the search box runs the same search as the search button; other keys are
        /// ignored.
        /// </summary>
        private async void edtBusca_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                await BuscaPedido();
            }

        }

        private async void btnPesquisa_Click(object sender, RoutedEventArgs e)
        {
            await BuscaPedido();
        }

        /// <summary>
        /// Reloads the order grid with the date range, search type and, when the column filter is
        /// ticked, the column and value from COLUNA and TEXTO. Returns false when searching is
        /// blocked or an order-number filter is not an integer, and true otherwise.
        /// </summary>
        private async Task<bool> BuscaPedido()
        {
            if (PodeBuscar == false)
                return false;

            // COLUNA gets an SQL operator appended below for the query, so its bare column name is
            // saved here and restored afterwards; without that, each search would append another
            // operator.
            string bkpColuna = this.COLUNA;

            if (this.chkColunaBusca != null)
            {
                if (this.chkColunaBusca.IsChecked == true)
                {
                    this.TEXTO = this.edtBusca.Text.Trim();

                    // The order number column only takes whole numbers, so the text is checked and
                    // then normalized through Aux.StringToInt before use.
                    if (this.COLUNA.Equals("id_pedido"))
                    {
                        if (!Aux.IsInteiro(this.TEXTO))
                        {
                            MessageBox.Show("O Valor informado para a pesquisa não é válido para o campo Nº O.P.! O Campo Nº O.P. aceita apenas números!", "SSL - Validação", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            return false;
                        }

                        this.TEXTO = Aux.StringToInt(this.TEXTO).ToString();
                    }

                    // Text columns get a contains match, for example COLUNA "razaosocial" and text
                    // abc become "razaosocial like " and "%abc%". Every other column gets an exact
                    // match, as "id_pedido =".
                    if (this.COLUNA.Equals("razaosocial") || this.COLUNA.Equals("ped_obs"))
                    {
                        this.COLUNA += " like ";
                        this.TEXTO = "%" + edtBusca.Text + "%";
                    }
                    else
                    {
                        this.COLUNA += " =";
                    }
                }

                // The list is only requested when both range dates are set; otherwise the grid
                // keeps whatever it showed.
                if (!this.DataINI.Equals("") && !this.DataFIM.Equals(""))
                {
                    GridCliente.ItemsSource = await s_pedido.ListaOrdemProducao(SharedVariables.apps.StrConn, this.DataINI, this.DataFIM, edtBusca.Text.Trim(), this.TipoBusca, this.COLUNA, this.TEXTO);
                }
            }

            this.COLUNA = bkpColuna;

            // The check reads the service's ListOrdemProducao; when it is null or empty the
            // product and demand grids are cleared, the order menu is hidden and the cancel button
            // gets the "ED" tag.
            if (s_pedido.ListOrdemProducao == null || s_pedido.ListOrdemProducao.Count == 0)
            {
                this.GridProduto.ItemsSource = null;
                this.GridDemanda.ItemsSource = null;
                gridMenuOrdem.Visibility = Visibility.Hidden;
                imgCancelar.Tag = "ED";
            }
            else
            {
                gridMenuOrdem.Visibility = Visibility.Visible;
            }

            Limpar();

            CarregaProgresBar.Visibility = Visibility.Hidden;


            return true;
        }

        /// <summary>
        /// Builds a column filter from the grid cell under the cursor: its shown text becomes
        /// TEXTO, its column's SortMemberPath becomes COLUNA and its header becomes the check box
        /// caption.
        /// </summary>
        private async void mnFiltrar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                classOrcamentoPedido item = GridCliente.SelectedItem as classOrcamentoPedido;

                if (item != null)
                {
                    if (GridCliente.CurrentCell.Column != null)
                    {
                        // When the cell content is not a TextBlock the cast gives null and reading
                        // Text throws, which lands in the catch below.
                        this.TEXTO = ((GridCliente.CurrentCell.Column.GetCellContent(item)) as TextBlock).Text;
                        this.COLUNA = GridCliente.CurrentCell.Column.SortMemberPath;
                        this.chkColunaBusca.Content = GridCliente.CurrentCell.Column.Header.ToString();

                        if (this.COLUNA.Equals("id_pedido"))
                            this.TEXTO = Aux.StringToInt(this.TEXTO).ToString();

                    }
                }

            }
            catch (Exception)
            {
                // Unticking the box raises chkColunaBusca_Unchecked when it was ticked, which
                // clears the filter and searches again.
                this.chkColunaBusca.IsChecked = false;
                gridFiltrar.Visibility = Visibility.Hidden;
                return;
            }

            // Ticking the box and copying the value into the search box, with any % signs removed,
            // keeps the search box showing the same filter BuscaPedido will apply.
            if (!this.COLUNA.Equals(""))
            {
                this.chkColunaBusca.IsChecked = true;
                gridFiltrar.Visibility = Visibility.Visible;
                this.edtBusca.Text = this.TEXTO.Replace("%", "");
                await BuscaPedido();
            }
        }

        /// <summary>
        /// Clears the column filter state and the search text, then reloads the list without a
        /// filter.
        /// </summary>
        private async void chkColunaBusca_Unchecked(object sender, RoutedEventArgs e)
        {
            edtBusca.Text = "";
            this.TEXTO = "";
            this.COLUNA = "";
            gridFiltrar.Visibility = Visibility.Hidden;
            await BuscaPedido();
        }


        private void GridCliente_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            mouse.PreviewMouseWheel(GridCliente, e);
        }

        private void GridCliente_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            Restaurar();
        }

        /// <summary>
        /// Fills the order header fields and starts loading the client, e-mail, products and demand
        /// for the selected order row.
        /// </summary>
        private void Restaurar()
        {
            // While Habilit is true the user is editing, so a selection change must not overwrite
            // the fields being edited.
            if (this.Habilit == true)
                return;

            classOrcamentoPedido item = GridCliente.SelectedItem as classOrcamentoPedido;

            if (item == null)
            {
                // The click handlers return early when a button's Tag is "D", so this blocks
                // editing when no order is selected.
                imgEditar.Tag = "D";
                imgCancelar.Tag = "ED";
            }
            else
            {
                CarregaProgresBar.Visibility = Visibility.Visible;
                // UtimoIdOrdem keeps the selected order id; btnBuscaProd and CriaJSonProduto
                // attach new product rows to it.
                UtimoIdOrdem = item.id_pedido;


                edtObs.Document.Blocks.Clear();
                edtNOrdeCompra.Text = item.num_oc_cliente;

                Thread t = new Thread(() =>
                {

                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(async () =>
                    {
                        // The client list is queried by id, and the loop then takes the entry
                        // whose id matches the order's client to fill the client name, id_clifor
                        // and UF.
                        ListClifor = await s_clifor.ListaClifor(SharedVariables.apps.StrConn,"C", "ID", item.id_clifor.ToString());

                        foreach (classListClifor cli in s_clifor.ListClifor)
                        {
                            if (item.id_clifor == cli.id_clifor)
                            {
                                edtCliente.Text = cli.razaosocial;
                                id_clifor = cli.id_clifor;
                                UF = cli.uf;
                                break;
                            }
                        }

                        // The e-mail list depends on id_clifor set just above, so both calls share
                        // one queued lambda and run in that order.
                        cbxEmail.ItemsSource = await s_Email.ListaEmailSetor(SharedVariables.apps.StrConn, id_clifor, 14);


                        // Clearing the selection first means an order whose e-mail is not in the
                        // list shows no e-mail instead of one left from the previous order.
                        cbxEmail.SelectedIndex = -1;
                        if (s_Email.ListEmailSetor != null)
                        {
                            foreach (classEmail email in s_Email.ListEmailSetor)
                            {
                                if (email.id_email == item.id_email)
                                {
                                    cbxEmail.SelectedItem = email;
                                    break;
                                }
                            }
                        }
                    }));
                }); t.Start();

                // The transport list in s_transp is read as it already is, so this selection runs
                // at once rather than on the queued work.
                cbxTrans.SelectedIndex = -1;
                foreach (classListClifor cli in s_transp.ListClifor)
                {
                    if (cli.id_clifor == item.id_transp)
                    {
                        cbxTrans.SelectedItem = cli;
                        break;
                    }
                }

                // The cancel tag depends on fase_pcp before the empty value is turned into "1", so
                // an empty phase gets "EA" like every phase other than "0".
                if (item.fase_pcp.Equals("0"))
                    imgCancelar.Tag = "ED";
                else
                    imgCancelar.Tag = "EA";

                imgEditar.Tag = "A";

                if (item.fase_pcp.Equals(""))
                    item.fase_pcp = "1";

                // Only orders of type "P" may be edited here; any other type sets the edit tag
                // back to "D" after the line above enabled it.
                if (!item.tipo.Trim().Equals("P"))
                    imgEditar.Tag = "D";

                if (item.fase_pcp.Equals("4"))
                    imgImprimir.Tag = "D";


                edtObs.Document.Blocks.Clear();
                edtObs.AppendText(item.ped_obs);


                Thread t1 = new Thread(() =>
                {

                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(async () =>
                    {
                        // Products are loaded on the dispatcher; the menu is shown only when the
                        // order has products, and the first row is selected so its details and
                        // photo load.
                        GridProduto.ItemsSource = await s_pedido.ListaPedidoProduto(SharedVariables.apps.StrConn, item.id_pedido, 0);

                        if (s_pedido.ListPedidoProduto.Count > 0)
                            gridMenu.Visibility = Visibility.Visible;
                        else
                            gridMenu.Visibility = Visibility.Hidden;

                        if (GridProduto.Items != null && GridProduto.Items.Count > 0)
                        {
                            GridProduto.SelectedIndex = 0;
                        }

                        CarregaProgresBar.Visibility = Visibility.Hidden;
                    }));
                }); t1.Start();

                // Demand is loaded separately; the task result is not awaited, so this method
                // returns before demand or products are shown.
                var x = Task.Run(() => CarregaDemanda(item.id_pedido));
            }


        }

        /// <summary>
        /// Loads the demand of the given order and shows only the rows where contem_estrutura is
        /// false or ax_padrao equals 3.
        /// </summary>
        private void CarregaDemanda(int id_pedido)
        {
            Thread t = new Thread(() =>
            {
                Thread.CurrentThread.IsBackground = true;
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(async () =>
                {

                    await s_PCP.ListaDemandaOrdem(SharedVariables.apps.StrConn, id_pedido);

                    // Where is lazy, so the filter runs each time the grid enumerates its items,
                    // against the same ListDemandaOrdem instance.
                    GridDemanda.ItemsSource = s_PCP.ListDemandaOrdem.Where(x => x.contem_estrutura == false || x.ax_padrao == 3);
                }));
            }); t.Start();

        }

        private void GridProduto_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {

        }

        private void GridProduto_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            mouse.PreviewMouseWheel(GridProduto, e);
        }

        /// <summary>
        /// Copies the selected product row into the detail fields and sets Id_Produto and
        /// UtimoIdOrdemProd, which the photo and product actions read; with no row both ids become
        /// 0.
        /// </summary>
        private void GridProduto_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.Habilit == true)
                return;

            classPedidoProdCliente item = GridProduto.SelectedItem as classPedidoProdCliente;

            if (item == null)
            {
                edtCodProd.Text = "";
                edtDescProd.Text = "";
                edtQtd.Value = 0;
                cbxDataEntrega.SelectedDate = null;

                Id_Produto = 0;
                UtimoIdOrdemProd = 0;
            }
            else
            {

                Id_Produto = item.id_prod;
                UtimoIdOrdemProd = item.id;
                edtCodProd.Text = item.codigo;
                edtDescProd.Text = item.descricao;

                txtQtd.Text = "Qtd: (" + item.unid_uso + ")";

                edtQtd.Value = item.qtd;

                // ParseExact accepts only dd/MM/yyyy, so data_entrega must be in exactly that form
                // or the call throws; an empty string clears the date.
                if (!item.data_entrega.Equals(""))
                    cbxDataEntrega.SelectedDate = DateTime.ParseExact(item.data_entrega, "dd/MM/yyyy", CultureInfo.InvariantCulture);
                else
                    cbxDataEntrega.SelectedDate = null;

                // Called after Id_Produto is set, because CarregaFoto reads that field.
                CarregaFoto();
            }
        }

        /// <summary>
        /// Starts insert mode: clears the product list and grid, sets InsertOuEdite to "I", enables
        /// the fields and leaves only OK, cancel and add-product active.
        /// </summary>
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            if (imgAdd.Tag.Equals("D"))
                return;

            cbxTipoBusca.SelectedIndex = 0;

            if (this.s_pedido.ListPedidoProduto != null)
                this.s_pedido.ListPedidoProduto.Clear();
            GridProduto.ItemsSource = null;

            this.InsertOuEdite = "I";
            Habilitar(true);

            imgAdd.Tag = "D";
            imgEditar.Tag = "D";
            imgOk.Tag = "A";
            imgCancelar.Tag = "CA";

            imgAddProd.Tag = "A";

            Limpar();
        }

        /// <summary>
        /// Starts edit mode for the current order and, when no product row is selected but products
        /// exist, selects the first so the detail fields are filled.
        /// </summary>
        private void btnEditar_Click(object sender, RoutedEventArgs e)
        {
            if (imgEditar.Tag.Equals("D"))
                return;

            this.InsertOuEdite = "E";
            Habilitar(true);

            imgAdd.Tag = "D";
            imgEditar.Tag = "D";
            imgOk.Tag = "A";
            imgCancelar.Tag = "CA";


            classPedidoProdCliente item = GridProduto.SelectedItem as classPedidoProdCliente;

            if (item == null)
            {
                if (this.s_pedido.ListPedidoProduto != null)
                {
                    if (this.s_pedido.ListPedidoProduto.Count > 0)
                        GridProduto.SelectedIndex = 0;
                }
            }
        }

        /// <summary>
        /// Copies the client, transport and e-mail choices into the fields used by Insert, Editar
        /// and the JSON builders; returns false only when the client list holds a null entry.
        /// </summary>
        private bool VerificaPedido()
        {
            // Each entry overwrites id_clifor, razaosocial and cnpj, so with several entries the
            // last one wins; an empty list passes without setting them.
            foreach (classListClifor cbx in ListClifor)
            {
                if (cbx == null)
                {
                    MessageBox.Show("O Campo Cliente é de preenchimento Obrigatório!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    AddCliente();
                    return false;
                }

                    id_clifor = cbx.id_clifor;
                    razaosocial = cbx.razaosocial;
                    cnpj = cbx.cnpj_cpf;
            }


            Lista = new List<object>();

            // Only the empty case is handled here; with a transport selected id_transp keeps the
            // value it already had.
            if (cbxTrans.SelectedIndex == -1)
                id_transp = 0;


            Lista = new List<object>();
            // The selected e-mail is wrapped in a one-item list; a null selection yields id 0 and
            // an empty address, which CriaJSonCliente sends as "null".
            Lista.Add(cbxEmail.SelectedItem);

            foreach (classEmail cbx in Lista)
            {
                if (cbx == null)
                {
                    id_email = 0;
                    email = "";
                    break;
                }
                else
                {
                    id_email = cbx.id_email;
                    email = cbx.email;
                    break;
                }
            }


            return true;
        }

        /// <summary>
        /// Saves the order being inserted or edited. The steps run in order: tag guard,
        /// VerificaPedido, VerificaCampoOrdemCompra, then Insert or Editar; any false result
        /// returns and leaves the window in edit mode.
        /// </summary>
        private async void btnOk_Click(object sender, RoutedEventArgs e)
        {
            if (imgOk.Tag.Equals("D"))
                return;

            if (!VerificaPedido())
                return;


            if (!VerificaCampoOrdemCompra())
                return;

            if (InsertOuEdite.Equals("I"))
            {
                if (!await Insert())
                    return;
            }
            else
            {
                if (!await Editar())
                    return;
            }

            // Only after a successful save does the window go back to view mode with add, edit and
            // cancel active and OK and add-product blocked.
            InsertOuEdite = "";
            Habilitar(false);

            imgAddProd.Tag = "D";

            imgAdd.Tag = "A";
            imgOk.Tag = "D";
            imgEditar.Tag = "A";
            imgCancelar.Tag = "EA";
        }

        /// <summary>
        /// Adds one product to the current order. The order is saved first, then the product is
        /// picked in Tabela_Produto, checked, and inserted as a new row.
        /// </summary>
        private async void btnBuscaProd_Click(object sender, RoutedEventArgs e)
        {
            if (!Habilit || imgAddProd.Tag.Equals("D"))
                return;

            if (!VerificaPedido())
            {
                return;
            }

            string data_entrega = "null";

           

            // A new order is inserted before any product so UtimoIdOrdem refers to it; the edit
            // tag is set to "A" first because btnEditar_Click returns when it is "D", and the
            // raised click then switches InsertOuEdite to "E".
            if (InsertOuEdite.Equals("I") && Habilit == true)                
            {

                if (!await Insert())
                    return;

                imgEditar.Tag = "A";
                btnEditar.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));


            }
            else if (InsertOuEdite.Equals("E") && Habilit == true)
            {
                // In edit mode the order is saved again when a delivery date is set; the date text
                // has its slashes replaced by dots and is wrapped in single quotes, for example
                // dd/MM/yyyy becomes 'dd.MM.yyyy'.
                if (cbxDataEntrega.SelectedDate != null)
                {
                    data_entrega = "'" + cbxDataEntrega.SelectedDate.Value.ToShortDateString().Replace("/", ".") + "'";
                    if (!await Editar())
                    {
                        return;
                    }
                }
                else
                {
                    // Without a date, adding is refused only when a product row is selected; the
                    // date picker is opened to prompt for it.
                    if (GridProduto.Items != null)
                    {
                        if (GridProduto.SelectedIndex > -1)
                        {

                            MessageBox.Show("O campo Data Prevista da Entrega é de preenchimento Obrigatório!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            cbxDataEntrega.IsDropDownOpen = true;
                            return;
                        }
                    }
                }
            }

            Tabela_Produto TabelaDeProduto = new Tabela_Produto() { Owner = this.Owner };

            TabelaDeProduto.Width = 800;
            TabelaDeProduto.Height = 400;
            TabelaDeProduto.btnOk.Visibility = Visibility.Visible;
            TabelaDeProduto.btnAjuda.Visibility = Visibility.Hidden;
            TabelaDeProduto.ResizeMode = System.Windows.ResizeMode.NoResize;


            TabelaDeProduto.PassaParamentros(id_clifor);
            if (TabelaDeProduto.ShowDialog() == true)
            {
                // Each picked product overwrites Id_Produto and id_tipo_servico, so the last one
                // is used; any inactive product, marked "I", stops the whole add.
                foreach (classProduto item in app.Produto)
                {
                    Id_Produto = item.id_prod;
                    id_tipo_servico = item.id_tipo_servico;

                    if (item.situacao.Equals("I"))
                    {
                        MessageBox.Show("O produto \"" + item.codigo + " - " + item.descricao + "\" \r\n\r\nEstá inativo e não pode ser mais utilizado!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return;
                    }

                }

                if (this.s_pedido.ListPedidoProduto != null)
                {
                    // A product already in the order's list is refused here before any database
                    // call; the unique index check below covers rows the list does not hold.
                    foreach (classPedidoProdCliente PedProd in this.s_pedido.ListPedidoProduto.Where(x => x.id_prod == this.Id_Produto))
                    {
                        MessageBox.Show("Este produto já foi incluido e não pode ser incluido novamente! Se for preciso você pode optar por alterar sua quantidade...", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return;
                    }
                }

                int ax_padrao = 1;
                string UNIDADE = "";
                string cod_cliente = "";
                string IPI = "0";
                decimal em_estoq = 0;


                // Auxiliary data for this client and product fills the code, description, minimum
                // sale quantity, IPI rate, ax_padrao, unit and stock used for the new row.
                await s_PCP.ListaDadosAuxProduto(id_clifor, Id_Produto);

                foreach (DadosAuxProduto aux in s_PCP.ListDadosAuxProduto)
                {
                    edtCodProd.Text = aux.codigo;
                    edtDescProd.Text = aux.descricao;
                    edtQtd.Text = aux.qtd_min_venda.ToString();

                    // An IPI rate of "NT", null or empty becomes "0", so the row always gets a
                    // number as text.
                    if (!String.IsNullOrEmpty(aux.aliq_ipi))
                    {
                        if (aux.aliq_ipi.Equals("NT"))
                            IPI = "0";
                        else
                            IPI = aux.aliq_ipi;
                    }
                    else
                    {
                        IPI = "0";
                    }

                    ax_padrao = aux.ax_padrao;

                    UNIDADE = aux.unid_uso;

                    txtQtd.Text = "Qtd: (" + UNIDADE + ")";
                    em_estoq = aux.em_estoq;
                    cbxDataEntrega.IsDropDownOpen = true;
                }


                string Resultado = "";

                // Both paths report through a string. "Sucesso!" marks success, and any other text
                // is the error. A reply that contains neither the index name nor "Sucesso!" adds
                // nothing and is reported as an error.
                if (SharedVariables.apps.VersaoWeb)
                {
                    classWebServiceRestFull.classWebOrdemProducao wOrdem = new classWebServiceRestFull.classWebOrdemProducao();
                    Resultado = await wOrdem.InsertProduto(CriaJSonProduto(cod_cliente, ax_padrao.ToString()));
                }
                else
                {
                    string INSERT = "insert into pedido_prod_cliente (id_pedido, id_prod, cod_cliente, qtd, ax_padrao, obs_produto) " +
                                "values (@id_pedido, @id_prod, @cod_cliente, @qtd, @ax_padrao, @obs_produto)";

                    // In this path cod_cliente is still empty, so its parameter is sent as DBNull;
                    // ObsProduto does the same when empty.
                    using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
                    {
                        Conex1.Open();
                        using (NpgsqlCommand pgCom = new NpgsqlCommand(INSERT, Conex1))
                        {
                            pgCom.Parameters.AddWithValue("id_pedido", UtimoIdOrdem);
                            pgCom.Parameters.AddWithValue("id_prod", this.Id_Produto);

                            if (cod_cliente.Trim().Equals(""))
                                pgCom.Parameters.AddWithValue("cod_cliente", DBNull.Value);
                            else
                                pgCom.Parameters.AddWithValue("cod_cliente", cod_cliente);

                            pgCom.Parameters.AddWithValue("qtd", Aux.ConverterParaDecimal( edtQtd.Text));
                            pgCom.Parameters.AddWithValue("ax_padrao", ax_padrao);

                            if (string.IsNullOrEmpty(ObsProduto))
                                pgCom.Parameters.AddWithValue("obs_produto", DBNull.Value);
                            else
                                pgCom.Parameters.AddWithValue("obs_produto", ObsProduto);

                            try
                            {
                                pgCom.ExecuteNonQuery();
                                Resultado = "Sucesso!";
                            }
                            catch (Exception ex)
                            {

                                // The full exception text is kept so the unique index name in a
                                // constraint error can be matched below.
                                Resultado = ex.ToString();
                            }

                        }
                    }
                }


                // The unique index name in the reply means the product was already in the order:
                // the user is told and the grid jumps to that product's row before the error is
                // e-mailed and shown.
                if (Resultado.Contains("pedido_prod_cliente_idx"))
                {
                    MessageBox.Show("Este produto já foi incluido e não pode ser incluido novamente! Se for preciso você pode optar por alterar sua quantidade...", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    foreach (classPedidoProdCliente linha in GridProduto.ItemsSource)
                    {
                        if (linha.id_prod == this.Id_Produto)
                        {
                            GridProduto.SelectedItem = linha;
                            GridProduto.ScrollIntoView(linha);
                            GridProduto.Focus();
                            break;
                        }
                    }

                    e_email.EnviaErro("ORDEM PRODUCAO -  btnBuscaProd_Click()", Resultado);
                    MessageBox.Show(Resultado);
                    return;
                }
                else if (Resultado.Contains("Sucesso!"))
                {
                    // The new row takes the highest id returned by MaxIdPedidoProd, read after the
                    // insert succeeded.
                    UtimoIdOrdemProd = await s_pedido.MaxIdPedidoProd(SharedVariables.apps.StrConn);
                    if (s_pedido.ListPedidoProduto == null)
                    {
                        s_pedido.ListPedidoProduto = new ObservableCollection<classPedidoProdCliente>();
                    }

                    
                    BitmapImage imgProd = await auxFoto.SelectFoto(Id_Produto, SharedVariables.apps.StrConn);

                    if (imgProd == null)
                    {
                        imgProd = new BitmapImage(new Uri("/Icons;component/ImagensComum/semfoto.png", UriKind.RelativeOrAbsolute));
                    }

                    // The new row uses the quantity in edtQtd both as ordered and as remaining
                    // quantity, with the stock value from the auxiliary data.
                    decimal QTD = edtQtd.Value.Value;
                    s_pedido.ListPedidoProduto.Add(new classPedidoProdCliente("F", imgProd, UtimoIdOrdemProd,
                            UtimoIdOrdem, Id_Produto, "1", "1", cod_cliente, edtCodProd.Text.Trim(), edtDescProd.Text.Trim(),
                            QTD, 0, QTD, em_estoq, UNIDADE, 0, 0, 0, 0, 0, "", false, false, IPI, ax_padrao, 0, true, "", id_tipo_servico, false, 0, false, 0, 0, 0, 0, 0, "SD"));


                    // The grid is pointed at the list again and refreshed, and the loop selects
                    // and scrolls to the new product so its details and photo load.
                    GridProduto.ItemsSource = this.s_pedido.ListPedidoProduto;

                    GridProduto.Items.Refresh();
                    GridCliente.Items.Refresh();



                    foreach (classPedidoProdCliente linha in GridProduto.ItemsSource)
                    {

                        if (linha.id_prod == this.Id_Produto)
                        {
                            GridProduto.SelectedItem = linha;
                            GridProduto.ScrollIntoView(linha);
                            GridProduto.Focus();
                            break;
                        }
                    }


                }
                else
                {
                    e_email.EnviaErro("ORDEM PRODUCAO -  btnBuscaProd_Click()", Resultado);
                    MessageBox.Show(Resultado);
                }
            }

            GridProduto.Items.Refresh();
            GridCliente.Items.Refresh();
        }

        /// <summary>
        /// Builds the order header as a JSON array with one object; every value is written as a
        /// quoted string, so an empty observation, transport or e-mail becomes the text "null".
        /// </summary>
        private string CriaJSonCliente()
        {
            string JSonCliente = "";

            try
            {
                string TextOBS = new TextRange(edtObs.Document.ContentStart, edtObs.Document.ContentEnd).Text;

                // The observation is the whole RichTextBox text passed through Aux.EscapaJson,
                // while fase_pcp is always "2" and tipo always "P".
                JSonCliente = "[{" +
                          "\"id_clifor\":\"" + id_clifor.ToString() + "\"," +
                          "\"id_prazo_pag\":\"" + "null" + "\"," +
                          "\"fase_pcp\":\"" + "2" + "\"," +
                          "\"tipo_frete\":\"" + tipo_frete.ToString() + "\"," +
                          "\"id_user\":\"" + SharedVariables.apps.id_user.ToString() + "\"," +
                          "\"ped_obs\":\"" + (String.IsNullOrEmpty(TextOBS) ? "null" : Aux.EscapaJson(TextOBS)) + "\"," +
                          "\"id_transp\":\"" + (id_transp == 0 ? "null" : id_transp.ToString()) + "\"," +
                          "\"id_email\":\"" + (id_email == 0 ? "null" : id_email.ToString()) + "\"," +                          
                          "\"tipo\":\"" + "P" + "\"" +
                           "}" + "]";

                return JSonCliente;
            }
            catch (Exception e)
            {
                // On an error the message is shown and an empty string is returned, which the
                // caller then sends on.
                MessageBox.Show(e.ToString());
            }

            return "";
        }



        /// <summary>
        /// Builds the new product row for the web service as a JSON array with one object for order
        /// UtimoIdOrdem and product Id_Produto; for example an empty cod_cliente with ax_padrao 1
        /// gives "cod_cliente":"null" and "ax_padrao":"1".
        /// </summary>
        private string CriaJSonProduto(string cod_cliente, string ax_padrao)
        {
            string JSonProduto = "";

            try
            {

                string TextOBS = new TextRange(edtObs.Document.ContentStart, edtObs.Document.ContentEnd).Text;


                // The quantity comes from the edtQtd text through Aux.ReplaceVirgula, and an empty
                // ObsProduto is sent as the text "null".
                JSonProduto = "[{" +
                                  "\"id_pedido\":\"" + UtimoIdOrdem.ToString() + "\"," +
                                  "\"id_prod\":\"" + Id_Produto.ToString() + "\"," +
                                  "\"cod_cliente\":\"" + (String.IsNullOrEmpty(cod_cliente) ? "null" : cod_cliente) + "\"," +
                                  "\"qtd\":\"" + Aux.ReplaceVirgula(edtQtd.Text) + "\"," +
                                  "\"ax_padrao\":\"" + ax_padrao + "\"," +
                                  "\"obs_produto\":\"" + (String.IsNullOrEmpty(ObsProduto)? "null" : ObsProduto) + "\"" +
                                   "}" + "]";

                return JSonProduto;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
            }

            return "";
        }
    }    
}
