/*
 * Drives the cadastro side of the quote/order window: it loads settings and lookup lists, searches
 * orders into GridCliente, fills the form and product grid from the selected order, and moves the
 * form between browse, insert and edit modes before saving. Most loads start a thread whose only
 * job is to queue an async lambda on the WPF dispatcher, so the database calls and the control
 * updates inside it run on the UI thread, after the calling method has returned. Menu images keep
 * string Tags as state, and several click handlers return at once when their image's Tag is "D".
 * Restaurar is the hub: grid selection calls it, and it resolves client, e-mail, payment term,
 * carrier and freight for the chosen order. InsertOuEdite decides whether saving inserts or edits,
 * and Habilit stops selection from overwriting the form while editing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace EvreVik
{
    public partial class OrcamentoPedido : Window
    {

        /// <summary>
        /// Sets the date range used by BuscaPedido, queues the settings load, then opens searching
        /// and loads the lookup lists. Both date pickers must already have a date, because
        /// Nullable.Value throws InvalidOperationException when SelectedDate is null.
        /// </summary>
        private void Inicializa()
        {
           
            DataINI = Aux.FormatData_MMddyyyy(cbxDtInicial.SelectedDate.Value); // A data vai como yyyy-MM-dd, que o banco lê certo em qualquer datestyle
            DataFIM = Aux.FormatData_MMddyyyy(cbxDatafinal.SelectedDate.Value);

            // Foi passar para uma nova thread para otimizar mais e alivar a thread de inicialização
            new System.Threading.Thread(delegate ()
            {
                
            // The worker thread only posts this lambda and then ends, so the config query and the
            // FormatString changes run on the UI thread. They run after Inicializa returns, which
            // means PodeBuscar and CarregaLista below are reached first.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal,new Action(async() =>{

                await sConfig.BuscaConfigSitema(SharedVariables.apps.StrConn);
                // When ListConfig has several rows, each one overwrites the three fields, so the
                // last row's values are the ones kept.
                foreach (global::ViewModel.classConfigSistema item in sConfig.ListConfig)
                {
                    CasasDecimais = item.casas_decimal;

                    env_obs_pedido_orc_nfe = item.env_obs_pedido_orc_nfe;
                    env_obs_pedido_serv_nfe = item.env_obs_pedido_serv_nfe;
                }
                //-------------DEFINE A QTD de CASAS DECIMAIS QUE VAI TER OS UPDOWN--------------
                ((Xceed.Wpf.Toolkit.NumericUpDown<decimal?>)this.edtValor).FormatString = "C" + CasasDecimais.ToString();
                ((Xceed.Wpf.Toolkit.NumericUpDown<decimal?>)this.edtDesconto).FormatString = "C" + CasasDecimais.ToString();
                ((Xceed.Wpf.Toolkit.NumericUpDown<decimal?>)this.edtTotal).FormatString = "C" + CasasDecimais.ToString();
                //-------------DEFINE A QTD de CASAS DECIMAIS QUE VAI TER OS UPDOWN--------------
            }));
           
            }).Start();



            // PodeBuscar must be true before CarregaLista reaches BuscaPedido, otherwise
            // BuscaPedido just hides the loader and returns false.
            PodeBuscar = true;
            CarregaLista();
        }
        /// <summary>
        /// Queues the payment-term and carrier lists and then starts the order search. Restaurar
        /// later matches the selected order against s_Prazo.ListPrazo and s_transp.ListClifor.
        /// </summary>
        private void CarregaLista()
        {
            // Busca o numero do prazo de pagamento do cliente.
           new System.Threading.Thread(delegate ()
            {
            System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(async () =>{

                // SelectedIndex -1 leaves the combo empty, so VerificaPedido forces the user to
                // pick a term.
                cbxPrazoPag.ItemsSource = await s_Prazo.ListaPrazo(SharedVariables.apps.StrConn);
                cbxPrazoPag.SelectedIndex = -1;
                }));
            }).Start();
            
            new System.Threading.Thread(delegate ()
            {
            System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(async () =>{

                // The arguments "T", "SEM_BUSCA" and "0" are passed as they stand to the carrier
                // lookup.
                cbxTrans.ItemsSource = await s_transp.ListaClifor(SharedVariables.apps.StrConn, "T", "SEM_BUSCA", "0");
                cbxTrans.SelectedIndex = -1;
                }));
            }).Start();
            // The returned Task is not awaited. BuscaPedido runs until its first await, before
            // either queued list load has started.
            BuscaPedido();
        }
        /// <summary>
        /// Shows the loader, fetches the image for the current Id_Produto and falls back to the
        /// bundled no-photo image. Id_Produto must be set before this is called, as
        /// GridProduto_SelectionChanged does.
        /// </summary>
        private void CarregaFoto()
        {
            // Oculta Jogar para thread, o problema que pode acontecer é que pode demorar mais para exibir a imagem. 
            new System.Threading.Thread(delegate ()
            {
                // Marking the thread as background does not keep the process alive; the thread
                // only posts work to the dispatcher anyway.
                Thread.CurrentThread.IsBackground = true;
            System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(async () =>{

                LoaderImage2.Visibility = Visibility.Visible;

                myFoto.Source = await auxFoto.SelectFoto(Id_Produto, SharedVariables.apps.StrConn);

                // A null result from SelectFoto means no stored image, so the pack URI placeholder
                // from the Icons assembly is shown instead.
                if (myFoto.Source == null)
                { myFoto.Source = new BitmapImage(new Uri(@"/Icons;component/ImagensComum/semfoto.png", UriKind.RelativeOrAbsolute)); }

                LoaderImage2.Visibility = Visibility.Hidden;
                }));
            }).Start();
        }

        /// <summary>
        /// Saves the current product's image bytes to a .jpg chosen by the user, starting on the
        /// Desktop and named after the row's codigo. It returns silently when no product row is
        /// selected.
        /// </summary>
        private async void SalvarFoto_Click(object sender, RoutedEventArgs e)
        {
            Object selectedItem = GridProduto.SelectedItem;//pega o item selecionado no grid
            ViewModel.classPedidoProdCliente Item = selectedItem as ViewModel.classPedidoProdCliente;
            if (Item == null) return;
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            try
            {
                Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
                saveFileDialog.InitialDirectory = folder;
                saveFileDialog.FileName = Item.codigo + ".jpg";
                saveFileDialog.Filter = "Imagem file (*.jpg)|*.jpg";

                if (saveFileDialog.ShowDialog() == true)
                {
                    // The bytes are fetched by Id_Produto, not by the grid row read above; both
                    // come from the same selection when GridProduto_SelectionChanged has run.
                    System.IO.File.WriteAllBytes(saveFileDialog.FileName, await auxFoto.SelectByteFoto(Id_Produto, SharedVariables.apps.StrConn));
                    MessageBox.Show("O Arquivo foi salvo no local especificado!", "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                // Any failure, including dialog, query or disk write, is reported through
                // e_email.EnviaErro with the full exception text and then shown to the user.
                // Because of this, nothing escapes this async void handler.
                e_email.EnviaErro("OrçamentoPedido - SalvarFoto_Click()", ex.ToString());
                MessageBox.Show(ex.Message.ToString());
            }
        }

        /// <summary>
        /// Deletes the stored image of Id_Produto after a Yes/No confirmation and shows the
        /// placeholder. Choosing No leaves both the database and the displayed image untouched.
        /// </summary>
        private async void ApgFoto_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MessageBoxResult result = MessageBox.Show("Deseja apagar está Foto?", "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);

                switch (result)
                {
                    case MessageBoxResult.Yes:
                        await auxFoto.ExcluirtFoto(Id_Produto, SharedVariables.apps.StrConn);
                        // Resets the image directly instead of calling CarregaFoto, so no second
                        // query is made after the delete.
                        myFoto.Source = new BitmapImage(new Uri(@"/Icons;component/ImagensComum/semfoto.png", UriKind.RelativeOrAbsolute));
                        break;
                    case MessageBoxResult.No:

                        break;
                }
            }
            catch (Exception ex)
            {
                e_email.EnviaErro("OrçamentoPedido - ApgFoto_Click()", ex.ToString());
                MessageBox.Show(ex.Message.ToString());
            }
        }

        private void edtBusca_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Only Enter starts a search, so typing in the box does not query on every key.
            if (e.Key == Key.Return)
            {
                BuscaPedido();
            }
        }

        // Busca o clifor pelo nome do Cliente ou pelo numero do Pedido
        private void btnPesquisa_Click(object sender, RoutedEventArgs e)
        {
            BuscaPedido();
        }

        /// <summary>
        /// Runs the order search and fills GridCliente, then updates menus and clears the form. It
        /// returns false when searching is not yet allowed, when a numeric search text is invalid,
        /// or when anything throws. The result is not used by the callers shown.
        /// </summary>
        private async Task<bool> BuscaPedido()
        {
            try
            {
                // PodeBuscar is false until Inicializa sets it, which blocks searches fired by
                // control events during window load.
                if (PodeBuscar == false)
                {
                    if (GridLoader != null) GridLoader.Visibility = System.Windows.Visibility.Hidden;
                    return false;
                }
                // COLUNA is suffixed with an SQL operator only for this call, so the plain column
                // name is kept here and put back on every path that reaches the end.
                string bkpColuna = COLUNA;
                if (chkColunaBusca != null)
                {
                    if (chkColunaBusca.IsChecked == true)
                    {
                        // TEXTO and the operator are rebuilt only when the column checkbox is
                        // ticked. Otherwise TEXTO keeps its previous value and COLUNA goes without
                        // an operator.
                        TEXTO = edtBusca.Text.Trim();
                        // ******* Esse if foi adicionado para o campo numérico da busca, para não dar erro de convercão para o SQL **********
                        if (COLUNA.Equals("id_pedido"))
                        {
                            // Returns before COLUNA is changed, so no restore is needed on this
                            // path.
                            if (!Aux.IsInteiro(TEXTO))
                            {
                                MessageBox.Show("O Valor informado para a pesquisa não é valido para o campo Nº Pedido! O Campo Nº Pedido aceita apenas números!", "SSL - Validação", MessageBoxButton.OK, MessageBoxImage.Information);

                                return false;
                            }

                            // The text is replaced by the string form of Aux.StringToInt's result,
                            // so the query receives that normalized number.
                            TEXTO = Aux.StringToInt(TEXTO).ToString();
                        }
                        // *****************************************************************************************************************
                        if (COLUNA.Equals("razaosocial") || COLUNA.Equals("ped_obs"))
                        {
                            // Text columns use a contains match: searching "abc" becomes like
                            // "%abc%". The untrimmed box text is used here, not the trimmed TEXTO.
                            COLUNA += " like ";
                            TEXTO = "%" + edtBusca.Text + "%";
                        }
                        else
                        {
                            COLUNA += " =";
                        }
                    }

                    // The query runs only when both dates are filled. With an empty date the grid
                    // keeps its old rows, but the code below still evaluates
                    // sPedido.ListOrcamentoPedido.
                    if (!DataINI.Equals("") && !DataFIM.Equals(""))
                    {
                        try
                        {
                            GridCliente.ItemsSource = await sPedido.ListaOrcamentoPedido(SharedVariables.apps.StrConn, DataINI, DataFIM, edtBusca.Text.Trim(), TipoBusca, COLUNA, TEXTO);
                        }
                        finally
                        {
                            // The finally block puts back the column name even if the query
                            // throws, so the next search does not stack a second operator.
                            COLUNA = bkpColuna;
                        }
                    }
                }
                COLUNA = bkpColuna;

                // Reads the list held by sPedido, not GridCliente.ItemsSource, to decide whether
                // any order was found.
                if (sPedido.ListOrcamentoPedido == null || sPedido.ListOrcamentoPedido.Count == 0)
                {
                    GridProduto.ItemsSource = null;

                    //-----------USADO PARA BLOQUEIRA A IMAGEM DO MENU------------
                    gridMenuOrdem.Visibility = Visibility.Hidden;
                    // With no orders, the order menu is hidden and the cancel and delete images
                    // get their no-selection Tags, the same values Restaurar sets for an empty
                    // selection.
                    imgCancelar.Tag = "ED";
                    imgMnExcluir.Tag = "D";
                    //------------FIM------------------
                }
                else { gridMenuOrdem.Visibility = Visibility.Visible; }


                // Limpar runs after every successful search, so the form never shows data from an
                // order that may no longer be in the grid.
                Limpar();
                if (GridLoader != null) GridLoader.Visibility = System.Windows.Visibility.Hidden;
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        // Retirar esse bugs dos usuarios poderem movimenta a tela para cima e para baixo rapidamente e perder o foco onde estava
        private void GridCliente_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Wheel handling is delegated to the shared ViewModel.mouse helper for this grid.
            global::ViewModel.mouse.PreviewMouseWheel(GridCliente, e);
        }
       
        private void GridCliente_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Every selection change in the order grid, including the change caused by a new
            // ItemsSource, goes through Restaurar.
            Restaurar();
        }
        /// <summary>
        /// Loads the selected order into the form and sets menu Tags from its phases, with client,
        /// e-mail and product lines filled by queued dispatcher work. It does nothing while Habilit
        /// is true, so changing selection during an edit does not overwrite the form being edited.
        /// </summary>
        private void Restaurar()
        {
            if (Habilit == true) return;

            Object selectedItem = GridCliente.SelectedItem;//pega o item selecionado no grid
            ViewModel.classOrcamentoPedido item = selectedItem as ViewModel.classOrcamentoPedido;
            // With no selected order, edit and delete are disabled and the loader is hidden at
            // once, since no product load will be queued to hide it.
            if (item == null)
            {
                imgEditar.Tag = "D";
                imgCancelar.Tag = "ED";
                imgMnExcluir.Tag = "D";
                GridLoader.Visibility = Visibility.Hidden;
            }
            else
            {
                GridLoader.Visibility = Visibility.Visible;
                // Type "V" is shown as an order with the customer PO field; any other type is
                // shown as a quote.
                if (item.tipo.Trim().Equals("V"))
                {
                    gbProduto.Header = "Detalhe Pedido";
                    gbObs.Header = "Obs. do Pedido";
                    gridNumOC.Visibility = Visibility.Visible;
                }
                else
                {
                    gbProduto.Header = "Detalhe Orçamento";
                    gbObs.Header = "Obs. do Orçamento";
                    gridNumOC.Visibility = Visibility.Hidden;
                }
                edtNOrdeCompra.Text = item.num_oc_cliente;// NUMERO DA OC (ORDEM DE COMPAR)
                // The type is written to the shared app state as well, so other screens reading
                // SharedVariables.apps.PedidoClienteTipo see the selected order's type.
                SharedVariables.apps.PedidoClienteTipo = item.tipo;
                // UtimoIdOrdem remembers the shown order; btnOk_Click uses it to reselect the row
                // after saving.
                UtimoIdOrdem = item.id_pedido;

                // The observation box is cleared here and refilled from ped_obs further down, so
                // text from the previous order never remains.
                edtObsPedido.Document.Blocks.Clear();

                new System.Threading.Thread(delegate ()
                {
                    
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(async () =>{
                        
                // This queued block runs after Restaurar returns, so the prazo, carrier and Tag
                // settings below are applied before the client fields appear.
                ListClifor = await s_clifor.ListaClifor(SharedVariables.apps.StrConn, "C", "ID", item.id_clifor.ToString());

                foreach (ViewModel.classListClifor itemC in s_clifor.ListClifor)
                {
                    // Only the row whose id matches the order's id_clifor updates the fields. If
                    // none matches, id_clifor keeps its earlier value, and that value drives the
                    // e-mail query below.
                    if (item.id_clifor == itemC.id_clifor)
                    {
                        edtCliente.Text = itemC.razaosocial;

                        id_representante = itemC.id_representante;

                        id_clifor = itemC.id_clifor;
                        UF = itemC.uf;
                        break;
                    }
                }
                       // The e-mails are loaded for id_clifor with setor 14, after the loop above
                       // has set id_clifor.
                       cbxEmail.ItemsSource = await s_Email.ListaEmailSetor(SharedVariables.apps.StrConn, id_clifor, 14);

                       cbxEmail.SelectedIndex = -1;
                
                       if(s_Email.ListEmailSetor != null)
                       {
                             // Reselects the e-mail stored on the order; when none matches, the
                             // combo stays empty and VerificaPedido treats the e-mail as not
                             // chosen.
                             foreach (var itemE in s_Email.ListEmailSetor)
                             {
                                  if (itemE.id_email == item.id_email)
                                  {
                                       cbxEmail.SelectedItem = itemE;
                                       break;
                                  }
                             }
                        }
                    }));
                }).Start();

                cbxPrazoPag.SelectedIndex = -1;
                // The term is matched against the already loaded s_Prazo.ListPrazo by id, leaving
                // the combo empty when no id matches.
                foreach (ViewModel.classPrazoPagamento itemP in s_Prazo.ListPrazo)
                {
                    if (itemP.id == item.id_prazo_pag)
                    {
                        cbxPrazoPag.SelectedItem = itemP;
                        break;
                    }
                  }
                // Busca os dados da transportadora
                cbxTrans.SelectedIndex = -1;
                // The carrier is matched by id_transp against the list CarregaLista requested,
                // using the same clear-then-match pattern as the term.
                foreach (ViewModel.classListClifor itemT in s_transp.ListClifor)
                {
                    if (itemT.id_clifor == item.id_transp)
                    {
                        cbxTrans.SelectedItem = itemT;
                        break;
                    }
                }
                // Modalidade/Tipo do frete.
                switch (item.tipo_frete)
                {
                    case 0: //0=Por conta do emitente;
                        cbxTipFrete.SelectedIndex = 0;
                        break;
                    case 1://1=Por conta do destinatário/remetente;
                        cbxTipFrete.SelectedIndex = 1;
                        break;
                    case 2://2=Por conta de terceiros;
                        cbxTipFrete.SelectedIndex = 2;
                        break;
                    case 3://3=Transporte próprio por conta do remetente;
                        cbxTipFrete.SelectedIndex = 3;
                        break;
                    case 4://4=Transporte próprio por conta do destinatário;
                        cbxTipFrete.SelectedIndex = 4;
                        break;
                    case 9://9=Sem Frete. (V2.0.0.17)
                        cbxTipFrete.SelectedIndex = 5;
                        break;
                    default:
                        cbxTipFrete.SelectedIndex = -1;
                        break;
                }

                // O Botão editar sempre vai estar liberado, para poder mudar o pedido de orçamento para pedido de venda

                imgCancelar.Tag = "EA";
                // These Tags are a default that the phase checks below can override.
                imgMnExcluir.Tag = "A";
                imgEditar.Tag = "A";


                // Phases below 2 allow e-mail and block product delivery launch; phase 2 and above
                // do the opposite. For example, fase_pedido "1" enables imgEmail and disables
                // imgLancaProd and mnLancarEntrega.
                if ((Aux.StringToInt(item.fase_pedido)) < 2) //AQ VERIFICA SE O PEDIDO E TIPO = O" OU QTD" OU DTD"  = PERMITE EDITAR OU SE ELE SAI DO "V" VENDA PARA QUALQUER TIPO RETORNA O EDITAR
                {
                    imgEmail.Tag = "A";
                    imgEditar.Tag = "A";
                    imgLancaProd.Tag = "D"; // BLOQUEIA O BOTÃO DE LANCAR PRODUTO
                    mnLancarEntrega.IsEnabled = false; // BLOQUEIA O BOTÃO DE LANCAR PRODUTO NO MENU
                }
                else
                {
                    imgEmail.Tag = "D";
                    imgLancaProd.Tag = "A"; // REBILITA O BOTÃO DE LANCAR PRODUTO se tiver saido do Pedido
                    mnLancarEntrega.IsEnabled = true; // REBILITA O BOTÃO DE LANCAR PRODUTO NO MENU se tiver saido do Pedido
                }

                //Aq verifica se não j em produção o producao_concluida ="PC"
                if (item.fase_pcp.Equals(""))
                {
                    imgEditar.Tag = "A";
                }
                else
                {
                    // Only PCP phases 3 and 4 lock editing. For example, "4" sets imgEditar to
                    // "D", while "5" keeps the "A" set above.
                    if ((Aux.StringToInt(item.fase_pcp)) >= 3 && (Aux.StringToInt(item.fase_pcp) < 5)) { imgEditar.Tag = "D"; }
                }

                // Appends to the document cleared above, so the box holds exactly this order's
                // observation.
                edtObsPedido.AppendText(item.ped_obs);

                new System.Threading.Thread(delegate ()
                {

                    System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(async () =>{
                        
                        // Loads all product lines of the order, but the grid and count use only
                        // rows with producao_auxiliar false. Auxiliary production rows stay in
                        // sPedido.ListPedidoProduto but are never shown.
                        await sPedido.ListaPedidoProduto(SharedVariables.apps.StrConn, item.id_pedido, 0);
                        
                        GridProduto.ItemsSource = sPedido.ListPedidoProduto.Where(x => x.producao_auxiliar == false);
                        /*
                            É aqui que é auveriguado se o pedido é de Produtos e Serviços
                         */
                        //--------------VERIFICA BUSCA POR ALGUM PRODUTO OU SERVIO NO PEDIDO----------
                        int _itens = sPedido.ListPedidoProduto.Count(x => x.producao_auxiliar == false);
                        if (_itens > 0) gridMenuProd.Visibility = Visibility.Visible;
                        else gridMenuProd.Visibility = Visibility.Hidden;
                        
                        // Selecting the first row fires GridProduto_SelectionChanged, which fills
                        // the product fields and loads its photo.
                        if( GridProduto.Items != null && GridProduto.Items.Count > 0) { GridProduto.SelectedIndex = 0; }
                        // The loader shown at the start of Restaurar is hidden only here, after
                        // the product lines arrive.
                        GridLoader.Visibility = Visibility.Hidden;
                    }));
                    
                }).Start();

                // Resets the selective-choice state on each order change: the first product column
                // is hidden, and the choose-products menu is shown instead of the create-NFe one.
                TipoEscolhaSeletiva = false; 
                GridProduto.Columns[0].Visibility = Visibility.Hidden;
                mnEscolherProdNFe.Visibility = Visibility.Visible;
                mnCriarNFeProd.Visibility = Visibility.Hidden;
            }
        }
        
        private void GridProduto_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {

        }

        // Retirar esse bugs dos usuarios poderem movimenta a tela para cima e para baixo rapidamente e perder o foco onde estava
        private void GridProduto_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Same shared wheel handling as the order grid.
            global::ViewModel.mouse.PreviewMouseWheel(GridProduto, e);
        }

        // Metodo de troca de linha do grid do produto
        private void GridProduto_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            
            object selectedItem = GridProduto.SelectedItem;//pega o item selecionado no grid
            ViewModel.classPedidoProdCliente item = selectedItem as ViewModel.classPedidoProdCliente;
            // With no product selected, every product field is zeroed and Id_Produto becomes 0, so
            // photo save and delete act on id 0.
            if (item == null)
            {
                edtCodProd.Text = "";
                edtNumItem.Text = "";
                edtDescProd.Text = "";
                edtQtd.Value = 0;
                edtValor.Value = 0;
                edtDesconto.Value = 0;
                edtTotal.Value = 0;
                cbxDataEntrega.SelectedDate = null;
                Id_Produto = 0;
                UtimoIdOrdemProd = 0;
            }
            else
            {
                // Id_Produto is set before CarregaFoto at the end, which reads it to fetch the
                // image.
                Id_Produto = item.id_prod;
                UtimoIdOrdemProd = item.id;
                edtCodProd.Text = item.codigo;
                edtNumItem.Text = item.num_item_cli.ToString();
                edtDescProd.Text = item.descricao;
                txtQtd.Text = "Qtd: (" + item.unid_uso + ")";

                edtQtd.Value = item.qtd;
                edtValor.Value = item.vlr_unit;
                // vlr_desc is the total discount of the line, not a per-unit amount.
                edtDesconto.Value = item.vlr_desc; // Valor total Desconto
                edtTotal.Value = item.vlr_total;
                // data_entrega must be exactly day/month/four-digit year with slashes; an empty
                // string clears the picker, and any other format makes ParseExact throw a
                // FormatException.
                if (!item.data_entrega.Equals("")) cbxDataEntrega.SelectedDate = DateTime.ParseExact(item.data_entrega, "dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                else cbxDataEntrega.SelectedDate = null;

                SetTipoDesconto(item.tipo_desconto);
                CarregaFoto();
            }
        }

        /// <summary>
        /// Maps the two-letter discount code to its label; unknown codes, including null, leave the
        /// label empty.
        /// </summary>
        private void SetTipoDesconto(string tipo_desconto)
        {
            switch (tipo_desconto)
            {
                case "SD":
                    txtTipoDesconto.Text = "Tipo do Desconto: Sem Desconto";
                    break;
                case "DP":
                    txtTipoDesconto.Text = "Tipo do Desconto: Desconto Promocional";
                    break;
                case "DC":
                    txtTipoDesconto.Text = "Tipo do Desconto: Desconto Gravado Para o Cliente";
                    break;
                case "DA":
                    txtTipoDesconto.Text = "Tipo do Desconto: Desconto Por Atacado";
                    break;
                case "DN":
                    txtTipoDesconto.Text = "Tipo do Desconto: Desconto Espontâneo";
                    break;
                default:
                    txtTipoDesconto.Text = "";
                    break;
            }
        }

        // Cria um novo pedido
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // Returns at once while imgAdd is disabled.
            if (imgAdd.Tag.Equals("D")) return; // bloqueia o botao caso não tenha nenhum cliente selecionado

            Custom_Dialog.PedidoDialogTipoCad window = new Custom_Dialog.PedidoDialogTipoCad { Owner = this.Owner };
            // The dialog asks for the new record's type; after it returns true, the chosen type is
            // read from SharedVariables.apps.PedidoClienteTipo.
            window.TipoDialog("PedidoClienteTipo");
            if (window.ShowDialog() == true)
            {
                TipoCadastro = SharedVariables.apps.PedidoClienteTipo;
                if (TipoCadastro.Trim().Equals("V"))
                {
                    gridNumOC.Visibility = Visibility.Visible;
                    gbProduto.Header = "Detalhe Pedido";
                    gbObs.Header = "Obs. do Pedido";
                }
                else
                {
                    gridNumOC.Visibility = Visibility.Hidden;
                    // For a quote the search type combo is set back to its first entry, which is
                    // not done for orders.
                    cbxTipoBusca.SelectedIndex = 0;
                    gbProduto.Header = "Detalhe Orçamento";
                    gbObs.Header = "Obs. do Orçamento";
                }
            }
            else
            {
                // Cancelling the dialog returns before any state changes, so the current order
                // stays displayed.
                return;
            }
            // Clears the cached product lines too, so a later btnOk_Click count on
            // sPedido.ListPedidoProduto does not see the previous order's items.
            if (sPedido.ListPedidoProduto != null) sPedido.ListPedidoProduto.Clear();
            GridProduto.ItemsSource = null;
            // "I" makes btnOk_Click call Insert instead of Editar.
            InsertOuEdite = "I";
            // Habilitar(true) unlocks the form; while it is active, Restaurar ignores grid
            // selection as long as Habilit is true.
            Habilitar(true);


            // Bloqueio dos menus para nao add um produto antes do cadastro
            imgAdd.Tag = "D";
            imgEditar.Tag = "D";
            imgOk.Tag = "A";
            imgCancelar.Tag = "CA";
            imgMnExcluir.Tag = "D";
            imgAddProd.Tag = "A";
            imgEmail.Tag = "D";
            prgbar.Value = 0;
            // Limpar runs last, after the Tags are set, so the blank form starts in the insert
            // state.
            Limpar();
        }

        private void btnEditar_Click(object sender, RoutedEventArgs e)
        {
            EditarCadastro();
        }

        // Editar a Ordem de Servico
        public void EditarCadastro()
        {
            // Editing needs imgEditar enabled, which Restaurar sets from fase_pedido and fase_pcp.
            if (imgEditar.Tag.Equals("D")) return; // bloqueia o botao caso não tenha nenhum OS selecionado

            
            // "E" makes btnOk_Click call Editar on save.
            InsertOuEdite = "E";
            imgAddProd.Tag = "A";
            Habilitar(true);
            
            // Bloqueio dos menus
              imgAdd.Tag = "D";
              imgEditar.Tag = "D";
              imgOk.Tag = "A";
              imgCancelar.Tag = "CA";
              imgMnExcluir.Tag = "D";
            // Adding an e-mail is offered only when a client name is already displayed.
            if (edtCliente.Text.Equals("")) imgAddEmail.Tag = "D"; else imgAddEmail.Tag = "A";

            Object selectedItem = GridProduto.SelectedItem;//pega o item selecionado no grid
            ViewModel.classPedidoProdCliente item = selectedItem as ViewModel.classPedidoProdCliente;
            if (item == null)
            {
                if (sPedido.ListPedidoProduto != null)
                {
                    // If no product row is selected but visible lines exist, the first one is
                    // selected so the product fields are filled for editing.
                    if (sPedido.ListPedidoProduto.Count(x => x.producao_auxiliar == false) > 0) GridProduto.SelectedIndex = 0;
                }
            }

            
        }

        // Verifica se o Pedido/Ordem de Servico passou por todos os campos obrigatorios
        private bool VerificaPedido()
        {
            //------- VERIFICA SE FOI SELECIONADO ALGUM CLIENTE---------
            if (ListClifor == null)
            {
                // ListClifor is set only by Restaurar's client lookup, so a new record with no
                // client chosen fails here and the client picker is opened.
                MessageBox.Show("O Campo Cliente é de preenchimento Obrigatório!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                AddCliente();
                return false;
            }
            else
            {
                // Each row is copied into id_clifor, razaosocial and cnpj; with several rows, the
                // last one wins, and a null row stops validation.
                foreach (ViewModel.classListClifor item in ListClifor)
                {
                    if (item == null)
                    {
                        MessageBox.Show("O Campo Cliente é de preenchimento Obrigatório!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                        AddCliente();
                        return false;
                    }
                    else
                    {
                        id_clifor = item.id_clifor;
                        razaosocial = item.razaosocial;
                        cnpj = item.cnpj_cpf;
                    }
                }
            }
            //----------- VERIFICA SE FOI SELECIONADO ALGUM PRAZO DE PAGAMENTO-------
            Lista = new List<Object>();
            // SelectedItem is wrapped in a one-item list so the typed foreach can check it. A null
            // selection arrives as a null item, while a selected object of another type would
            // throw InvalidCastException.
            Lista.Add(cbxPrazoPag.SelectedItem);
            foreach (ViewModel.classPrazoPagamento item in Lista)
            {

                if (item == null)
                {
                    MessageBox.Show("Selecione um Prazo de Pagamento para poder continuar.", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    cbxPrazoPag.IsDropDownOpen = true;
                    cbxPrazoPag.Focus();
                    return false;
                }
                else
                {
                    // The term's id and description are stored in fields for the insert or edit
                    // that follows.
                    id_prazo_pag = item.id;
                    desc_prazo = item.desc_prazo;//descrição do prazo de pagamento
                }
            }

            if (cbxTipFrete.SelectedIndex == -1)
            {
                MessageBox.Show("O Campo \"Modalidade do Frete\" é de preenchimento Obrigatório!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                cbxTipFrete.IsDropDownOpen = true;
                cbxTipFrete.Focus();
                return false;
            }
            else
            {
                // The freight code is taken from the first character of the selected text. For
                // example, an item starting with "9" gives tipo_frete 9, which matches the mapping
                // in Restaurar.
                tipo_frete = Aux.StringToInt(cbxTipFrete.Text.Substring(0, 1));

            }

            //------- VERIFICA SE FOI SELECIONADO ALGUM E-MAIL DE PAGAMENTO---------
            Lista = new List<Object>();
            // The e-mail is optional: no selection stores id 0 and an empty address instead of
            // failing.
            Lista.Add(cbxEmail.SelectedItem);
            foreach (global::ViewModel.classEmail item in Lista)
            {
                if (item == null)
                {
                    id_email = 0;
                    email = "";
                    break;
                }
                else
                {
                    id_email = item.id_email;
                    email = item.email;
                    break;
                }
            }

            // The customer PO is limited to 20 characters; 21 or more fails here with focus on the
            // field.
            if (edtNOrdeCompra.Text.Length > 20)//não cadastra o campo  se tiver mais de 20 char
            {
                MessageBox.Show("O Campo \"Nº Ordem de Compra\" não pode ter mais que 20 caracter!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                edtNOrdeCompra.Focus();
                return false;
            }
            else
                return true;

        }


        /// <summary>
        /// Saves the form by inserting or editing, then returns the window to browse mode and
        /// reselects the order. The checks run in order: enabled Tag, order fields, PO field, then
        /// unit value; the first failure stops the save.
        /// </summary>
        private async void btnOk_Click(object sender, RoutedEventArgs e)
            {
            // Checked first so the keyboard or a disabled image cannot save outside insert or edit
            // mode.
            if (imgOk.Tag.Equals("D")) return;

            if (!VerificaPedido()) return;

            if (!VerificaCampoOrdemCompra()) return;
            
            // INCLUSÃO DA REGRA QUE O VALOR DO PRODUTO NÃO PODE SER 0 OU FICAR EM BRANCO COMO O USUARIO PASSAVA LIMPANDO OS PRODUTOS PELO INSERT SE SAVA EM BRANCO OU DAVA ERRADO NO INSERT
            if (edtValor.Value == null || edtValor.Value == 0)
            {
                // The check uses the unit value of the product currently shown in the form, and
                // both null and zero are rejected.
                MessageBox.Show("O campo \"R$ Valor Unit.\" é de preenchimento Obrigatório!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            if (InsertOuEdite.Equals("I"))
            {
                // A failed Insert or Editar returns here, leaving the form in edit mode with its
                // Tags so the user can correct and retry.
                if (!await Insert()) return;
            }


            else
            {
                if (!await Editar()) return;
            }
            // Clearing the mode before Habilitar(false) means a later OK cannot repeat the last
            // insert or edit.
            InsertOuEdite = "";

            Habilitar(false);

            // Libera os menus
            imgAddProd.Tag = "D";
            imgAdd.Tag = "A";
            imgOk.Tag = "D";
            imgEditar.Tag = "A";
            imgCancelar.Tag = "EA";
            imgMnExcluir.Tag = "A";
            // The order menu and e-mail are enabled only when the order has at least one visible
            // (non-auxiliary) product line.
            if (sPedido.ListPedidoProduto != null)
            {
                if (sPedido.ListPedidoProduto.Count(x => x.producao_auxiliar == false) > 0)
                {
                    gridMenuOrdem.Visibility = Visibility.Visible;
                    imgEmail.Tag = "A";
                }
            }


            if (GridCliente.ItemsSource != null)
            {
                // Every item is cast to classOrcamentoPedido. The row whose id_pedido equals
                // UtimoIdOrdem is selected, scrolled into view and focused, which runs Restaurar
                // for it now that Habilit no longer blocks it.
                foreach (ViewModel.classOrcamentoPedido item in GridCliente.ItemsSource)
                {
                    if (item.id_pedido == UtimoIdOrdem)
                    {
                        GridCliente.SelectedItem = item;
                        GridCliente.ScrollIntoView(item);
                        GridCliente.Focus();
                        break;
                    }
                }
            }

            
        }
    }
}
