using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using ViewModel;
using Selects;
using Microsoft.Win32;
using System.IO;
using System.IO.Packaging;
using System.Windows.Markup;
using System.Globalization;
using Microsoft.Reporting.WinForms;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using System.Threading;
using System.Collections.ObjectModel;
using System.Data;
using System.Windows.Resources;
using System.Drawing.Printing;
using Xceed.Wpf.Toolkit;
using System.Drawing;
using System.Windows.Threading;
using EvreVik.ViewModel;
using EvreVik.Selects;
using EvreVik.Custom_Control;
using Control = System.Windows.Controls.Control;
using Image = System.Windows.Controls.Image;
using Color = System.Windows.Media.Color;
using MessageBox = System.Windows.MessageBox;

namespace EvreVik
{
    /// <summary>
    /// Interaction logic for OrdemCompra.xaml
    /// </summary>
    public partial class OrdemCompra : Window
    {
        public OrdemCompra()
        {
            InitializeComponent();
            CarregaProgresBarTodaTela.Visibility = Visibility.Visible;
            GridLancarProdutos.Visibility = Visibility.Hidden;
            cbxDtInicial.SelectedDate = DateTime.Now.AddDays(-30);
            cbxDatafinal.SelectedDate = DateTime.Now; // use this the set the defult date to current date 
            DataINI = Aux.FormatData_MMddyyyy(cbxDtInicial.SelectedDate.Value);
            DataFIM = Aux.FormatData_MMddyyyy(cbxDatafinal.SelectedDate.Value);
            // The "on" gradient goes from Lime in the centre to opaque dark green at the edge. The
            // "off" one below uses the same green with alpha 0, so the stage edge fades out.
            GradientMais.GradientStops.Add(new GradientStop(Color.FromArgb(255, 5, 64, 5), 1));
            GradientMais.GradientStops.Add(new GradientStop(Colors.Lime, 0));
            GradientMenos.GradientStops.Add(new GradientStop(Color.FromArgb(0, 5, 64, 5), 1));
            GradientMenos.GradientStops.Add(new GradientStop(Colors.Lime, 0));
            // PodeBuscar turns true only after both dates are set. Any date-change search fired
            // earlier returns at once, before the combo lists exist.
            PodeBuscar = true;
            CarregaLista();
        }
        /// <summary>
        /// FUNÇÃO CHAMADA APÓS CARREGAR A TELA
        /// </summary>
        private async void CarregaLista()
        {
            await s_Prazo.ListaPrazo(SharedVariables.apps.StrConn);
            cbxPrazoPag.ItemsSource = s_Prazo.ListPrazo.Where(x => !x.desc_prazo.Contains("ESCOLHER"));
            // s_transp and s_clifor are separate SelectsClifor instances. Each keeps its own
            // ListClifor, transporters ("T") in one and suppliers ("F") in the other, and
            // Restaurar and VerificaPedido rely on that split.
            cbxTrans.ItemsSource = await s_transp.ListaClifor(SharedVariables.apps.StrConn, "T", "SEM_BUSCA", "0");
            cbxFornecedor.ItemsSource = await s_clifor.ListaClifor(SharedVariables.apps.StrConn, "F", "SEM_BUSCA", "0");
            // The order search runs last, because Restaurar matches the selected order against
            // s_clifor, s_Prazo and s_transp lists that the awaits above fill.
            BuscaFornecedor();
        }



        /// <summary>
        /// Troca a foto que está na tela, depois que seleciona um produto nos grids
        /// </summary>
        private void CarregaFoto()
        {
            new Thread(() =>
            {
                Thread.CurrentThread.IsBackground = true;
                // The work is posted to the dispatcher, so it runs on the UI thread, as needed to
                // touch myFoto and LoaderImage2. Id_Produto is read when the action runs, not when
                // the thread starts.
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(async () =>
                {
                    LoaderImage2.Visibility = Visibility.Visible;
                    // A missing photo leaves Source null, and the placeholder image below is shown
                    // instead.
                    myFoto.Source = await auxFoto.SelectFoto(Id_Produto, SharedVariables.apps.StrConn);
                    if (myFoto.Source == null)
                    {
                        myFoto.Source = new BitmapImage(new Uri("/Icons;component/ImagensComum/semfoto.png", UriKind.RelativeOrAbsolute));
                    }
                    LoaderImage2.Visibility = Visibility.Hidden;
                }));
            }).Start();
        }

        /// <summary>
        /// Salvar a Foto do produto selecionado nos grids
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void SalvarFoto_Click(object sender, RoutedEventArgs e)
        {
            var Item = GridProduto.SelectedItem as classOrdemProduto; if (Item == null) return;

            string folder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            try
            {
                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.InitialDirectory = folder;
                saveFileDialog.FileName = Item.codigo + ".jpg";
                saveFileDialog.Filter = "Imagem file (*.jpg)|*.jpg";
                // Cancelling the dialog returns before the success message.
                if (saveFileDialog.ShowDialog() == true)
                {
                    // Id_Produto follows the product grid selection through
                    // GridProduto_SelectionChanged.
                    File.WriteAllBytes(saveFileDialog.FileName, await auxFoto.SelectByteFoto(Id_Produto, SharedVariables.apps.StrConn));
                }
                else
                    return;
                MessageBox.Show("O Arquivo foi salvo no local especificado!", "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Apagar uma imagem da tabela "Produto_img"
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void ApgFoto_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MessageBoxResult result = MessageBox.Show("Deseja apagar está Foto?", "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
                switch (result)
                {
                    case MessageBoxResult.Yes:
                        await auxFoto.ExcluirtFoto(Id_Produto, SharedVariables.apps.StrConn);
                        myFoto.Source = new BitmapImage(new Uri("/Icons;component/ImagensComum/semfoto.png", UriKind.RelativeOrAbsolute));
                        break;
                    case MessageBoxResult.No:
                        break;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Ao apertar a tecla Enter em cima da edtBusca será filtrada a busca.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void edtBusca_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                BuscaFornecedor();
            }
        }

        /// <summary>
        /// Evento de click do botão pesquisa filtrar a busca.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnPesquisa_Click(object sender, RoutedEventArgs e)
        {
            BuscaFornecedor();
        }

        /// <summary>
        /// Busca todas as Ordem emitidas.
        /// </summary>
        private async void BuscaFornecedor()
        {
            if (!PodeBuscar) return;
            // imgOk "A" means the header is open for insert or edit. Reloading now would replace
            // the grid under unsaved work, so the search is refused.
            if (imgOk.Tag.Equals("A")) { MessageBox.Show("Antes de fazer uma busca Salve o seu trabalho!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information); return; }
            CarregaProgresBarTodaTela.Visibility = Visibility.Visible;
            // With a date missing, no query runs and the grid keeps its previous rows.
            if (!DataINI.Equals("") && !DataFIM.Equals(""))
            {
                GridFornecedor.ItemsSource = await s_ordem.ListaOrdemCompra(SharedVariables.apps.StrConn, DataINI, DataFIM, edtBusca.Text.Trim(), TipoBusca);
            }
            // This reads s_ordem.ListOrdemCompra, the list left by the last query, not the value
            // just bound.
            if (s_ordem.ListOrdemCompra == null || s_ordem.ListOrdemCompra.Count == 0)
            {
                GridProduto.ItemsSource = null;
                gridMenuOrdem.Visibility = Visibility.Hidden;
                // "ED" makes the cancel/delete button do nothing while there is no order to act
                // on.
                imgCancelar.Tag = "ED";
            }
            else gridMenuOrdem.Visibility = Visibility.Visible;
            CarregaProgresBarTodaTela.Visibility = Visibility.Hidden;
            // Limpar also unbinds the product grid, so no products show until an order is
            // selected.
            Limpar();
        }

        /// <summary>
        /// Função que faz o scrooll no grid (GridFornecedor) funcionar.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GridFornecedor_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            mouse.PreviewMouseWheel(GridFornecedor, e);
        }

        /// <summary>
        /// Quando mudar de linha do grid (GridFornecedor) carregar o os dados dos produtos que está na ordem de compra selecionada.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void GridFornecedor_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            await Restaurar();
        }

        /// <summary>
        /// Função que faz a busca dos produtos na mudança de ordemcompra
        /// </summary>
        /// <returns></returns>
        private async Task<bool> Restaurar()
        {
            // While editing (Habilit true), a selection change must not overwrite the fields being
            // typed. Habilitar also disables the grid, so this mostly guards programmatic
            // selection.
            if (Habilit) return false;
            var item = GridFornecedor.SelectedItem as classOrdemCompra;
            // se o grid for nulo todos as opções ficaram desabilitadas
            if (item == null)
            {
                imgAddEmail.Tag = "D";
                imgEditar.Tag = "D";
                imgCancelar.Tag = "ED";
                imgEmail.Tag = "D";
                return false;
            }

            // seta o ultimo id da ordem como a que está selecionada.
            UtimoIdOrdem = item.id_ordem;

            // Função para alterar a barra de progresso de acordo com o status da ordem de compra - "Em digitação, Aguardando Entrega, Entrega Finalizada e Finalizada"
            StatusEntrega(Aux.StringToInt(item.fase));
            // os seleches abaixo tem propose de fixa na combobox o item selecionado de acordos com a linha do grid
            foreach (classListClifor c in s_clifor.ListClifor)
            {
                // If no supplier matches, id_clifor keeps its previous value and the e-mail list
                // below loads for it.
                if (item.id_clifor == c.id_clifor)
                {
                    cbxFornecedor.SelectedItem = c;
                    id_clifor = c.id_clifor;
                    break;
                }
            }
            cbxEmail.ItemsSource = await s_Email.ListaEmailSetor(SharedVariables.apps.StrConn, id_clifor, 4);

            // Each combo is cleared first, so an id with no match leaves it empty rather than
            // showing the previous order's value.
            cbxPrazoPag.SelectedIndex = -1;
            foreach (classPrazoPagamento c in s_Prazo.ListPrazo)
            {
                if (c.id == item.id_prazo_pag)
                {
                    cbxPrazoPag.SelectedItem = c;
                    break;
                }
            }
            cbxTrans.SelectedIndex = -1;
            foreach (classListClifor c in s_transp.ListClifor)
            {
                if (c.id_clifor == item.id_transp)
                {
                    cbxTrans.SelectedItem = c;
                    break;
                }
            }
            cbxEmail.SelectedIndex = -1;
            if (s_Email.ListEmailSetor != null)
            {
                foreach (classEmail c in s_Email.ListEmailSetor)
                {
                    if (c.id_email == item.id_email)
                    {
                        cbxEmail.SelectedItem = c;
                        break;
                    }
                }
            }

            // The freight code maps to the combo index. 0 to 4 map one to one, 9 maps to index 5,
            // and anything else leaves the combo empty so VerificaPedido will demand a choice.
            switch (item.tipo_frete)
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
                // 9 - Sem Frete
                case 9:
                    cbxTipFrete.SelectedIndex = 5;
                    break;
                default:
                    cbxTipFrete.SelectedIndex = -1;
                    break;
            }
            // "EA" makes the cancel button delete the selected order.
            imgCancelar.Tag = "EA";

            // se o status da ordem de compra é em aguardando entrega minimo o liberar a edição e email, caso contrario eles não poderam ser feitas.
            imgEditar.Tag = "A";
            // From phase 2 on the header is locked and product entries can be launched. Before
            // that it can still be edited. E-mail is enabled in both cases.
            if (Aux.StringToInt(item.fase) >= 2)
            {
                imgEmail.Tag = "A";
                imgEditar.Tag = "D";
                imgLancaProd.Tag = "A";
                mnLancarEntrada.IsEnabled = true;
            }
            else
            {
                imgEmail.Tag = "A";
                imgEditar.Tag = "A";
                imgLancaProd.Tag = "D";
                mnLancarEntrada.IsEnabled = false;
            }

            // busca os produtos que estão cadastrados na ordem de compra selecionada
            GridProduto.ItemsSource = await s_ordem.ListaOrdemProduto(SharedVariables.apps.StrConn, item.id_ordem);
            // se tem pelo meno um produto liberar as opção no menu do grid (GridProduto)
            if (s_ordem.ListOrdemProduto.Count > 0) gridMenuProd.Visibility = Visibility.Visible; else gridMenuProd.Visibility = Visibility.Hidden;
            // quando carrega o grid de produtos a grid fica na ultima linha de adição do produto, essa receita fez ela retornar para a linha um
            if (GridProduto.Items != null && GridProduto.Items.Count > 0)
            {
                // After loading, the grid would sit on the last added row, so the first row is
                // selected instead.
                GridProduto.SelectedIndex = 0;
            }
            return true;
        }

        /// <summary>
        /// Função que faz a troca da barra de progresso de acordo com o status da ordem de compra
        /// </summary>
        /// <param name="fase">Variavel que passa o status da ordem de compra para fazer a troca</param>
        private void StatusEntrega(int fase)
        {
            // When the bar value is exactly 99, nothing is changed.
            if (prgbar.Value == 99) return;
            // Phases 1 to 4 light stages up to their own and move the bar to 0, 33, 66 or 100. Any
            // other phase, such as 5, leaves the bar and shapes as they were.
            switch (fase)
            {
                case 1: // Em digitação
                    // BrushMais and BrushMenos are single instances shared by all stage shapes.
                    // Changing their Color changes every shape that uses them.
                    prgbar.Value = 0.0;
                    BrushMais.Color = Color.FromArgb(255, 22, 122, 0);
                    stDigitacao.Stroke = BrushMais;
                    stDigitacao.Fill = GradientMais;
                    BrushMenos.Color = Color.FromArgb(0, 22, 122, 0);
                    stEntrega.Stroke = BrushMenos;
                    stEntrega.Fill = GradientMenos;
                    stEntregaParc.Stroke = BrushMenos;
                    stEntregaParc.Fill = GradientMenos;
                    stFinalizado.Stroke = BrushMenos;
                    stFinalizado.Fill = GradientMenos;
                    break;
                case 2: // Aguardando Entrega
                    prgbar.Value = 33.0;
                    BrushMais.Color = Color.FromArgb(255, 22, 122, 0);
                    stDigitacao.Stroke = BrushMais;
                    stDigitacao.Fill = GradientMais;
                    stEntrega.Stroke = BrushMais;
                    stEntrega.Fill = GradientMais;
                    BrushMenos.Color = Color.FromArgb(0, 22, 122, 0);
                    stEntregaParc.Stroke = BrushMenos;
                    stEntregaParc.Fill = GradientMenos;
                    stFinalizado.Stroke = BrushMenos;
                    stFinalizado.Fill = GradientMenos;
                    break;
                case 3: // Recebimento Parcial
                    prgbar.Value = 66.0;
                    BrushMais.Color = Color.FromArgb(255, 22, 122, 0);
                    stDigitacao.Stroke = BrushMais;
                    stDigitacao.Fill = GradientMais;
                    stEntrega.Stroke = BrushMais;
                    stEntrega.Fill = GradientMais;
                    stEntregaParc.Stroke = BrushMais;
                    stEntregaParc.Fill = GradientMais;
                    BrushMenos.Color = Color.FromArgb(0, 22, 122, 0);
                    stFinalizado.Stroke = BrushMenos;
                    stFinalizado.Fill = GradientMenos;
                    break;
                case 4: // Recebido por completo
                    prgbar.Value = 100.0;
                    BrushMais.Color = Color.FromArgb(255, 22, 122, 0);
                    stDigitacao.Stroke = BrushMais;
                    stDigitacao.Fill = GradientMais;
                    stEntrega.Stroke = BrushMais;
                    stEntrega.Fill = GradientMais;
                    stEntregaParc.Stroke = BrushMais;
                    stEntregaParc.Fill = GradientMais;
                    stFinalizado.Stroke = BrushMais;
                    stFinalizado.Fill = GradientMais;
                    break;
            }
        }

        /// <summary>
        /// EVENTO DESABILITADO
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GridProduto_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// Função para habilitar o scrooll no grid (GridProduto)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GridProduto_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            mouse.PreviewMouseWheel(GridProduto, e);
        }

        /// <summary>
        /// Ao trocar a linha no grid de produtos mudar os campos aixo de acordos com a linha selecionada.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GridProduto_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // se o status for de insert fase pode cair fora.
            if (InsertOuEdite.Equals("I")) return;
            // se o grid for nulo todos campos serão limpos
            var item = GridProduto.SelectedItem as classOrdemProduto;
            // An empty selection also zeroes Id_Produto and UtimoIdOrdemProd, so photo and edit
            // actions have no row to point at.
            if (item == null)
            {
                edtCodProd.Text = "";
                edtDescProd.Text = "";
                edtObsProd.Text = "";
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
                Id_Produto = item.id_prod;
                UtimoIdOrdemProd = item.id;
                edtCodProd.Text = item.codigo;
                edtDescProd.Text = item.descricao;
                edtQtd.Value = item.qtd;
                edtValor.Value = item.vlr_unit;
                edtDesconto.Value = item.vlr_desc;
                edtTotal.Value = item.vlr_total;
                edtObsProd.Text = item.obs;
                // data_entrega must be empty or exactly dd/MM/yyyy. Any other text makes
                // ParseExact throw a FormatException.
                if (!item.data_entrega.Equals("")) cbxDataEntrega.SelectedDate = DateTime.ParseExact(item.data_entrega, "dd/MM/yyyy", CultureInfo.InvariantCulture);
                else cbxDataEntrega.SelectedDate = null;
                // Id_Produto is set above before the photo load reads it.
                CarregaFoto();
            }
        }

        /// <summary>
        /// Função que prepara as variaveis e valores para se fazer o insert.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            if (imgAdd.Tag.Equals("D")) return;
            // The filter switch happens while imgOk is not yet "A", because BuscaFornecedor
            // refuses to search while imgOk is "A". It only fires a search if the index actually
            // changes.
            cbxTipoBusca.SelectedIndex = 0;
            InsertOuEdite = "I";
            Habilitar(true);
            imgAdd.Tag = "D";
            imgEditar.Tag = "D";
            imgOk.Tag = "A";
            imgCancelar.Tag = "CA";
            imgAddProd.Tag = "A";
            imgAddEmail.Tag = "A";
            prgbar.Value = 0.0;
            BrushMais.Color = Color.FromArgb(255, 22, 122, 0);
            stDigitacao.Stroke = BrushMais;
            stDigitacao.Fill = GradientMais;

            BrushMenos.Color = Color.FromArgb(0, 22, 122, 0);
            stEntrega.Stroke = BrushMenos;
            stEntrega.Fill = GradientMenos;
            BrushMenos.Color = Color.FromArgb(0, 22, 122, 0);
            stEntregaParc.Stroke = BrushMenos;
            stEntregaParc.Fill = GradientMenos;
            BrushMenos.Color = Color.FromArgb(0, 22, 122, 0);
            stFinalizado.Stroke = BrushMenos;
            stFinalizado.Fill = GradientMenos;

            Limpar();
            // The previous order's products are dropped from memory, so the new order starts
            // empty.
            if (s_ordem.ListOrdemProduto != null)  s_ordem.ListOrdemProduto.Clear();
            GridProduto.Items.Refresh();
        }

        /// <summary>
        /// Função que prepara as variaveis e valores para se fazer o Editar.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnEditar_Click(object sender, RoutedEventArgs e)
        {
            if (imgEditar.Tag.Equals("D")) return;
            InsertOuEdite = "E";
            Habilitar(true);
            imgAdd.Tag = "D";
            imgEditar.Tag = "D";
            imgOk.Tag = "A";
            imgCancelar.Tag = "CA";
            imgAddProd.Tag = "A";
            imgAddEmail.Tag = "A";
            // With no product selected, the first one is selected so its fields are loaded. Editar
            // updates the selected row.
            var item = GridProduto.SelectedItem as classOrdemProduto;
            if (item == null)
            {
                if (s_ordem.ListOrdemProduto != null)
                {
                    if (s_ordem.ListOrdemProduto.Count > 0) GridProduto.SelectedIndex = 0;
                }
            }
        }

        /// <summary>
        /// Função para fazer a verificação nos campos obrigatórios da Ordem de compra (cabeçalho)
        /// </summary>
        /// <returns></returns>
        private bool VerificaPedido()
        {
            /// cria uma lista na memoria para compara se oa campos cbxFornecedor , cbxPrazoPag , cbxTrans e cbxEmail estão nulos
            Lista = new List<object>();
            /// colocar os campos conforme a informação que será checada.
            Lista.Add(cbxFornecedor.SelectedItem);
            // The list holds just the selected item, so the loop body runs once. The cast lets
            // null through to the check, but a non-null item of another type would throw
            // InvalidCastException.
            foreach (classListClifor c in Lista)
            {
                if (c == null)
                {
                    MessageBox.Show("O Campo Fornecedor é de preenchimento Obrigatório!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                    cbxFornecedor.IsDropDownOpen = true;
                    cbxFornecedor.Focus();
                    return false;
                }
                // The supplier fields stored here are what Insert and Editar write and show.
                id_clifor = c.id_clifor;
                razaosocial = c.razaosocial;
                cnpj = c.cnpj_cpf;
            }
            Lista = new List<object>();
            Lista.Add(cbxPrazoPag.SelectedItem);
            foreach (classPrazoPagamento t in Lista)
            {
                if (t == null)
                {
                    MessageBox.Show("Selecione um Prazo de Pagamento para poder continuar.", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    cbxPrazoPag.IsDropDownOpen = true;
                    cbxPrazoPag.Focus();
                    return false;
                }
                id_prazo_pag = t.id;
                desc_prazo = t.desc_prazo;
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
                // The freight code is read from the first character of the combo text. Each item's
                // text must start with its code digit: index 5 reads as 9, indices 0 to 4 read as
                // 0 to 4, matching the switch in Restaurar.
                tipo_frete = Aux.StringToInt(cbxTipFrete.Text.Substring(0, 1));
                // id_transp is reset first, so it stays 0 when no transporter is chosen. Editar
                // then writes NULL.
                id_transp = 0;
                // Only freight code 1 (index 1) makes the transporter mandatory. Below, any chosen
                // transporter is kept whatever the mode.
                if (cbxTipFrete.SelectedIndex == 1)
                {
                    Lista = new List<object>();
                    Lista.Add(cbxTrans.SelectedItem);
                    foreach (classListClifor t in Lista)
                    {
                        if (t == null)
                        {
                            MessageBox.Show("O Campo Transportador deve ser informado!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                            cbxTrans.IsDropDownOpen = true;
                            cbxTrans.Focus();
                            return false;
                        }
                        id_transp = t.id_clifor;
                    }
                }
                if (cbxTrans.SelectedIndex > -1)
                {
                    Lista = new List<object>();
                    Lista.Add(cbxTrans.SelectedItem);
                    foreach (classListClifor t in Lista)
                    {
                        if (t == null)
                        {
                            MessageBox.Show("O Campo Transportador deve ser informado!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                            cbxTrans.IsDropDownOpen = true;
                            cbxTrans.Focus();
                            return false;
                        }
                        id_transp = t.id_clifor;
                    }
                }
                Lista = new List<object>();
                Lista.Add(cbxEmail.SelectedItem);
                foreach (classEmail t in Lista)
                {
                    if (t == null)
                    {
                        // The e-mail is optional. No choice stores id 0 and an empty address.
                        id_email = 0;
                        email = "";
                        break;
                    }
                    id_email = t.id_email;
                    email = t.email;
                    break;
                }
                return true;
            }
        }

        /// <summary>
        /// BOTÃO OK "INFORMAÇÕES DO CABEÇALHO" //
        /// REDIRECIONA PARA UMA DAS FUNÇÕES "INSERT" ~OU~ "UPDATE"
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void btnOk_Click(object sender, RoutedEventArgs e)
        {
            await GravaOrdem();
        }

        private async Task GravaOrdem()
        {
            // The supplier id is captured before VerificaPedido overwrites id_clifor from the
            // combo. It is used at the end to reselect an order of that supplier.
            int Id = id_clifor;
            if (imgOk.Tag.Equals("D")) return;
            if (!VerificaPedido()) return;
            if (InsertOuEdite.Equals("I"))
            {
                if (!await Insert()) return;
            }
            else
            {
                // Only the edit path checks the product fields. A freshly inserted header has no
                // product line yet.
                if (!VerificaProduto()) return;
                if (!await Editar()) return;
            }
            InsertOuEdite = "";
            cbxTipoBusca.SelectedIndex = 5;
            // Habilitar(false) must come before the reselect loop below, because Restaurar ignores
            // selection changes while Habilit is true. The loop has no break, so when the supplier
            // has several orders the last matching row stays selected.
            Habilitar(false);
            imgAddProd.Tag = "D";
            imgAdd.Tag = "A";
            imgOk.Tag = "D";
            imgEditar.Tag = "A";
            imgAddEmail.Tag = "D";
            imgCancelar.Tag = "EA";
            foreach (classOrdemCompra drv in GridFornecedor.ItemsSource)
            {
                if (drv.id_clifor == Id)
                {
                    GridFornecedor.SelectedItem = drv;
                    GridFornecedor.ScrollIntoView(drv);
                    GridFornecedor.Focus();
                }
            }
        }

        /// <summary>
        /// Faz a verificação dos produtos em cada ordem de compra, e lança as obseravões de erro na barra lateral da tela de Ordem de Compra
        /// </summary>
        /// <returns></returns>
        private async Task<int> VerificaProdutos()
        {
            ListaErros.Clear();
            // The products are reread from the database for the current order before checking, so
            // the errors reflect saved data.
            await s_ordem.ListaOrdemProduto(SharedVariables.apps.StrConn, UtimoIdOrdem);

            foreach (var p in s_ordem.ListOrdemProduto)
            {
                if (String.IsNullOrEmpty(p.data_entrega))
                {
                    // The tag strings "Data", "Preco", "qtd" and "unidade" must match the ones
                    // tested in myErros_MouseDoubleClick.
                    ListaErros.Add(new classListaErroProd("/Icons;component/Imagens_128x128/7160_128x128.png", "Produto sem data de entraga", "O produto: " + p.descricao + " Não tem uma data de entrega!", "Data", p.id));
                }
                if (p.vlr_unit == 0)
                {
                    ListaErros.Add(new classListaErroProd("/Icons;component/Imagens_128x128/7160_128x128.png", "Produto sem preço", "O produto: " + p.descricao + " Não tem um valor de compra definido!", "Preco", p.id));
                }
                if (p.qtd <= 0)
                {
                    ListaErros.Add(new classListaErroProd("/Icons;component/Imagens_128x128/7160_128x128.png", "Produto com quantidade zerada", "O produto: " + p.descricao + " Tem uma quantidade menor ou igual a zero!", "qtd", p.id));
                }
                // The unit check carries id_prod instead of the row id. myErros_MouseDoubleClick
                // matches "unidade" entries on id_prod.
                if (p.unid_compra.Equals(""))
                {
                    ListaErros.Add(new classListaErroProd("/Icons;component/Imagens_128x128/7160_128x128.png", "Produto sem unidade de compra", "O produto: " + p.descricao + " precisa de uma unidade de compra cadastrada!", "unidade", p.id_prod));
                }

            }
            myErros.ItemsSource = ListaErros;
            int qtdErros = ListaErros.Count();
            if (qtdErros > 0)
            {
                myErros.Visibility = Visibility.Visible;
                gidList.Visibility = Visibility.Visible;
            }
            else { gidList.Visibility = Visibility.Hidden; }
            // Any error count above zero makes e-mail and print stop.
            return qtdErros;
        }

        #region "Eventos do Log de Erros da Ordem de Compra"
        private void btnUP_Click(object sender, RoutedEventArgs e)
        {
            gidList.Visibility = Visibility.Visible;
        }

        private void btnDown_Click(object sender, RoutedEventArgs e)
        {
            gidList.Visibility = Visibility.Hidden;
        }

        private void myErros_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A pending header is saved first, and the form is then put in edit mode so the
            // flagged field can be corrected.
            if (imgOk.Tag.Equals("A")) btnOk.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            InsertOuEdite = "E";
            btnEditar.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            foreach (classListaErroProd item in myErros.SelectedItems)
            {
                if (item.tag.Equals("Data"))
                {
                    foreach (classOrdemProduto drv in GridProduto.ItemsSource)
                    {
                        if (drv.id == item.num_item)
                        {
                            GridProduto.SelectedItem = drv;
                            GridProduto.ScrollIntoView(drv);
                            GridProduto.Focus();
                        }
                    }
                    cbxDataEntrega.IsDropDownOpen = true;
                }
                if (item.tag.Equals("qtd"))
                {
                    foreach (classOrdemProduto drv in GridProduto.ItemsSource)
                    {
                        if (drv.id == item.num_item)
                        {
                            GridProduto.SelectedItem = drv;
                            GridProduto.ScrollIntoView(drv);
                            GridProduto.Focus();
                        }
                    }
                    edtQtd.Focus();
                }
                if (item.tag.Equals("Preco"))
                {
                    foreach (classOrdemProduto drv in GridProduto.ItemsSource)
                    {
                        if (drv.id == item.num_item)
                        {
                            GridProduto.SelectedItem = drv;
                            GridProduto.ScrollIntoView(drv);
                            GridProduto.Focus();
                        }
                    }
                    edtValor.Focus();
                }
                if (item.tag.Equals("unidade"))
                {
                    foreach (classOrdemProduto drv in GridProduto.ItemsSource)
                    {
                        if (drv.id_prod == item.num_item)
                        {
                            SharedVariables.apps.id_produto = drv.id_prod;
                            GridProduto.SelectedItem = drv;
                            GridProduto.ScrollIntoView(drv);
                            GridProduto.Focus();
                        }
                    }
                    AbreCadastro();
                }
            }
        }

        private void btnExcluirItemErro_Click(object sender, RoutedEventArgs e)
        {
            Button b = (Button)sender;
            classListaErroProd item = (classListaErroProd)b.DataContext;
            // This only removes the entry from the list on screen. The product itself is
            // unchanged.
            ListaErros.Remove(item);
            myErros.Items.Refresh();
            if (myErros.Items.Count == 0) gidList.Visibility = Visibility.Hidden;
        }
        #endregion
        /// <summary>
        /// Busca Produtos baseado no código e no fornecedor
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void btnBuscaProd_Click(object sender, RoutedEventArgs e)
        {
            // Products can be added only while editing, with the add button enabled.
            if (!Habilit || imgAddProd.Tag.Equals("D")) return;
            // verifica se o campo está no modo Insert
            if (InsertOuEdite.Equals("I") && Habilit)
            {
                // se o cabeçalho estiver preenchido da proximo passo
                if (!VerificaPedido()) { return; }
                // laça o cabecalho no banco de digo e já preciona o botão editar para habilitar edição
                if (!await Insert()) return;
                // Edit must be enabled first, because btnEditar_Click returns while imgEditar is
                // "D". After this, the new header is edited, no longer inserted.
                imgEditar.Tag = "A";
                btnEditar.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
            // Instancia os objetos do modal que vai fazer a busca dos produtos
            Tabela_Produto TabelaDeProduto = new Tabela_Produto { Owner = this.Owner };
            // habilita as configurações do modal
            TabelaDeProduto.Width = 800; TabelaDeProduto.Height = 400; TabelaDeProduto.btnAjuda.Visibility = Visibility.Hidden; TabelaDeProduto.btnOk.Visibility = Visibility.Visible; TabelaDeProduto.ResizeMode = ResizeMode.NoResize;
            if (TabelaDeProduto.ShowDialog() == true)
            {
                string Cod_fornecedor = "";
                // verifica se o produto está inativo ou ativo.
                foreach (classProduto item in app.Produto)
                {
                    // Every product returned by the search overwrites Id_Produto and num_ra, so
                    // the last one wins. An inactive product stops the whole action.
                    Id_Produto = item.id_prod;
                    num_ra = item.num_ra.ToString();
                    if (item.situacao.Equals("I"))
                    {
                        MessageBox.Show("O produto \"" + item.codigo + " - " + item.descricao + "\" \r\n\r\nEstá inativo e não pode ser mais comprado!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                        return;
                    }
                }
                string UNIDADE = "";
                // select em pedido_prod_fornec
                await s_ordem.ListaProdFornecedor(SharedVariables.apps.StrConn, id_clifor, Id_Produto);
                List<classAuxProdForn> nListaProduto = new List<classAuxProdForn>();
                // If exactly one supplier record is the default, it is used. Otherwise the whole
                // list is used. The loop below breaks after its first record, so only one record
                // ever fills the fields.
                if (s_ordem.ListProdFornecedor.Where(x => x.forne_padrao).Count() == 1) nListaProduto = s_ordem.ListProdFornecedor.Where(x => x.forne_padrao).ToList(); else { nListaProduto = s_ordem.ListProdFornecedor.ToList(); }
                // em uma lista nListaProduto é feita uma verificação se na busca do pedido_prod_fornec só veio algum dado referente ao produto, exemplo: "Banana" vários fornecedores ta ligado, quais são os cadastros dessa fornecedor.
                foreach (classAuxProdForn item in nListaProduto)
                {
                    edtCodProd.Text = item.codigo;
                    Cod_fornecedor = item.cod_fornecedor;
                    edtDescProd.Text = item.descricao;
                    edtQtd.Text = item.qtd_min_compra.ToString();
                    UNIDADE = item.unid_compra;
                    txtUnid.Text = "(" + UNIDADE + ")";
                    edtValor.Value = item.vlr_padrao_compra;
                    edtDesconto.Value = 0;
                    // The suggested line total is the default unit price times the minimum
                    // purchase quantity, with no discount.
                    edtTotal.Value = edtValor.Value * item.qtd_min_compra;
                    // Delivery lead time: "D" counts days, "S" counts weeks of 7 days, "M" counts
                    // months of 30 days (2 months gives 60 days). An empty type, or one outside
                    // these three, leaves the date empty.
                    if (!String.IsNullOrEmpty(item.tipo_prazo))
                    {
                        switch (item.tipo_prazo)
                        {
                            case "D":
                                cbxDataEntrega.SelectedDate = DateTime.Now.AddDays(item.prazo_entrega);
                                break;
                            case "S":
                                cbxDataEntrega.SelectedDate = DateTime.Now.AddDays(item.prazo_entrega * 7);
                                break;
                            case "M":
                                cbxDataEntrega.SelectedDate = DateTime.Now.AddDays(item.prazo_entrega * 30);
                                break;
                        }
                        break;
                    }
                    cbxDataEntrega.SelectedDate = null;
                    break;
                }
                // An empty UNIDADE also covers an empty supplier list, because the loop never ran.
                if (String.IsNullOrEmpty(UNIDADE))
                {
                    MessageBox.Show("Este produto não tem uma unidade de compra cadastrada. Cadastre e tente novamente!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                    SharedVariables.apps.id_produto = Id_Produto;
                    AbreCadastro();
                    return;
                }
                // chama uma função que faz o insert na pedido_prod_rnecedor e devole o ultimo id digitado
                UtimoIdOrdemProd = await solicCompra.InsertProduto(s_ordem.ListProdFornecedor, UtimoIdOrdem, edtObsProd.Text.Trim());
                if (UtimoIdOrdemProd > 0)
                {
                    // Limpar unbinds the grid, so a fresh collection is created and bound whenever
                    // either side is null. Otherwise the new row would not show.
                    if (s_ordem.ListOrdemProduto == null || GridProduto.ItemsSource == null)
                    {
                        s_ordem.ListOrdemProduto = new ObservableCollection<classOrdemProduto>();
                        GridProduto.ItemsSource = s_ordem.ListOrdemProduto;
                    }
                    s_ordem.ListOrdemProduto.Add(new classOrdemProduto(UtimoIdOrdemProd, UtimoIdOrdem, Id_Produto, "1", cod_fornecedor, edtCodProd.Text.Trim(), num_ra, edtDescProd.Text.Trim(), Convert.ToDecimal(edtQtd.Value), UNIDADE, Convert.ToDecimal(edtValor.Value), Convert.ToDecimal(edtDesconto.Value), Convert.ToDecimal(edtTotal.Value), 0, "", false, SharedVariables.apps.NomeUser, edtObsProd.Text.Trim()));
                    GridProduto.Items.Refresh(); GridFornecedor.Items.Refresh();
                    foreach (classOrdemProduto drv in GridProduto.ItemsSource)
                    {
                        if (drv.id == UtimoIdOrdemProd)
                        {
                            GridProduto.SelectedItem = drv;
                            GridProduto.ScrollIntoView(drv);
                            GridProduto.Focus();
                            break;
                        }
                    }
                    // This return skips the refresh below, which runs only when the dialog was
                    // cancelled or the insert returned no id.
                    return;
                }
            }
            GridProduto.Items.Refresh();
            GridFornecedor.Items.Refresh();
        }

        /// <summary>
        /// Insert do cabeçalho da ordem.
        /// </summary>
        /// <returns></returns>
        private async Task<Boolean> Insert()
        {
            List<InsertUpdateOrdem> ListInsertUpdateOrdem = new List<InsertUpdateOrdem>();
            // "1" is the typing phase. Every new order starts there.
            ListInsertUpdateOrdem.Add(new InsertUpdateOrdem(id_clifor, id_prazo_pag, "1", tipo_frete, SharedVariables.apps.id_user, edtObs.Text.Trim(), id_transp, id_email));
            UtimoIdOrdem = await solicCompra.InsertOrdem(ListInsertUpdateOrdem);
            // The database id of the new order becomes UtimoIdOrdem, which later product inserts
            // and updates refer to. An id of 0 or less counts as failure.
            if (UtimoIdOrdem > 0)
            {
                /// se n tiver lançamento na memória, atualiza a tela pra mostrar a ultima incluida
                s_ordem.ListOrdemCompra.Add(new classOrdemCompra(UtimoIdOrdem, id_clifor, cnpj, razaosocial, "", DateTime.Now.Date, id_prazo_pag, desc_prazo, "1", 0.0M, tipo_frete, SharedVariables.apps.id_user, edtObs.Text.Trim(), "", id_transp, 0, 0, false, id_email, email, DateTime.Now));
                GridFornecedor.Items.Refresh();
                // The new order is added to the in-memory list so it shows without running the
                // search again.
                return true;
            }
            return false;
        }

        /// <summary>
        /// Editar o registro do cabeçalho ou produto caso não tenha mudado nada no cabeçalho.
        /// </summary>
        /// <returns></returns>
        private async Task<Boolean> Editar()
        {
            string UPDATE = "";
            var item = GridProduto.SelectedItem as classOrdemProduto;
            if (item != null)
            {
                // update no banco de dados
                string data_entrega = "null";
                // The literal text null, unquoted, makes the column SQL NULL. Real values are
                // wrapped in single quotes, and embedded quotes are doubled.
                string obs = "null";
                if (cbxDataEntrega.SelectedDate.HasValue) data_entrega = "'" + Aux.FormatData_MMddyyyy(cbxDataEntrega.SelectedDate.Value) + "'";
                if (!edtObsProd.Text.Trim().Equals("")) obs = "'" + edtObsProd.Text.Trim().Replace("'", "''") + "'";
                // The update targets UtimoIdOrdemProd, the row id taken from the grid selection,
                // not item.id. The two match only while the selection handler has run for the
                // current row.
                UPDATE = "update pedido_prod_fornec set qtd ='" + Aux.ReplaceVirgula(edtQtd.Text).Replace("'", "''") + "', vlr_unit ='" + Aux.ReplaceVirgula(edtValor.Value.ToString()) + "', vlr_desc ='" + Aux.ReplaceVirgula(edtDesconto.Value.ToString()) + "', vlr_total ='" + Aux.ReplaceVirgula(edtTotal.Value.ToString()) + "', data_entrega =" + data_entrega + ", obs=" + obs + " where id ='" + UtimoIdOrdemProd.ToString() + "';";
                if (await Update.ExcSql(SharedVariables.apps.StrConn, UPDATE))
                {
                    // altera lista na memoria para devolver o valor necessário na tela
                    foreach (var c in s_ordem.ListOrdemProduto)
                    {
                        if (item.id == c.id)
                        {
                            c.qtd = edtQtd.Value.Value;
                            c.vlr_unit = edtValor.Value.Value;
                            c.vlr_desc = edtDesconto.Value.Value;
                            c.vlr_total = edtTotal.Value.Value;
                            c.obs = edtObsProd.Text.Trim();
                            if (!cbxDataEntrega.SelectedDate.HasValue) c.data_entrega = ""; else c.data_entrega = cbxDataEntrega.SelectedDate.Value.ToShortDateString();
                            break;
                        }
                    }
                    GridProduto.Items.Refresh();
                }
            }

            string ped_obs = "null";
            string _id_transp = "null";
            string _id_email = "null";
            if (!edtObs.Text.Trim().Equals("")) ped_obs = "'" + edtObs.Text.Trim().Replace("'", "''") + "'";
            // se id_transp for igual há zero queria dizer que nisso nao estava selecionado, se id é igual a zero ele vai ignorar a informação, caso contrario insere.
            if (id_transp != 0) _id_transp = "'" + id_transp.ToString() + "'";
            if (id_email != 0) _id_email = "'" + id_email.ToString() + "'";

            // The order total is read from the database after the product row update above. That
            // way vlr_tot_ped already includes the edited line.
            decimal vlr_tot_ped = await s_ordem.SelectTotalProd(SharedVariables.apps.StrConn, UtimoIdOrdem);

            // update no banco de dados
            UPDATE = "update pedido_fornecedor set id_clifor ='" + id_clifor.ToString() + "', id_prazo_pag ='" + id_prazo_pag.ToString() + "', tipo_frete ='" + tipo_frete.ToString() + "', ped_obs =" + ped_obs + ", id_transp =" + _id_transp + ", vlr_tot_ped ='" + Aux.ReplaceVirgula(vlr_tot_ped.ToString()) + "', id_email =" + _id_email + " where id_ordem ='" + UtimoIdOrdem.ToString() + "'";
            if (await Update.ExcSql(SharedVariables.apps.StrConn, UPDATE))
            {
                // aletara lista na memoria para mostra o resultado na tela sem precisar da load novamente
                foreach (var c in s_ordem.ListOrdemCompra)
                {
                    if (UtimoIdOrdem == c.id_ordem)
                    {
                        c.id_clifor = id_clifor;
                        c.razaosocial = razaosocial;
                        c.id_prazo_pag = id_prazo_pag;
                        c.desc_prazo = desc_prazo;
                        c.tipo_frete = tipo_frete;
                        c.ped_obs = edtObs.Text.Trim();
                        c.id_transp = id_transp;
                        c.vlr_tot_ped = vlr_tot_ped;
                        c.id_email = id_email;
                        break;
                    }
                }
                GridFornecedor.Items.Refresh();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Regras de negócio do lançamente os produtos.
        /// </summary>
        /// <returns></returns>
        private bool VerificaProduto()
        {
            if (!cbxDataEntrega.SelectedDate.HasValue)
            {
                MessageBox.Show("A Data Prevista da Entrega é de preenchimento obrigatório!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                cbxDataEntrega.IsDropDownOpen = true;
                return false;
            }
            // A zero or empty quantity or price is refused. A negative quantity passes here but is
            // flagged by VerificaProdutos.
            if ((Decimal?)edtQtd.Value == 0 || edtQtd.Value == null)
            {
                MessageBox.Show("A quantidade não pode ser zero!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                edtQtd.Focus();
                return false;
            }
            if ((Decimal?)edtValor.Value == 0 || edtValor.Value == null)
            {
                MessageBox.Show("O valor do produto não pode ser zero!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                edtValor.Focus();
                return false;
            }
            if ((Decimal?)edtDesconto.Value < 0)
            {
                MessageBox.Show("O valor do desconto não pode ser negativo!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                edtValor.Focus();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Evento para exluir uma ordem de compra
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void mnExcluirOrdem_Click(object sender, RoutedEventArgs e)
        {
            ExcluirOrdemDeCompra();
        }

        /// <summary>
        /// Exclui a ordem ao clicar no botão cancelar excluir ordem
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCancelarExcluirOrdem_Click(object sender, RoutedEventArgs e)
        {
            ExcluirOrdemDeCompra();
        }

        /// <summary>
        /// Exclui a ordem de compra (Cabeçalho e produtos)
        /// </summary>
        private async void ExcluirOrdemDeCompra()
        {
            var item = GridFornecedor.SelectedItem as classOrdemCompra;

            // Se o botão de "imgCancelar" se o Tag for igual "CA"
            if (imgCancelar.Tag.Equals("CA"))
            {
                InsertOuEdite = "";
                if (item != null)
                {
                    // Cancelling an edit: a phase above 2 keeps edit disabled, otherwise edit is
                    // re-enabled. With no order selected the form is cleared and the first stage
                    // shape is turned off.
                    if (Aux.StringToInt(item.fase) > 2)
                    {
                        imgEditar.Tag = "D";
                    }
                    else
                    {
                        imgEditar.Tag = "A";
                        imgAddEmail.Tag = "D";
                    }
                }
                else
                {
                    imgEditar.Tag = "D";
                    Limpar();
                    BrushMenos.Color = Color.FromArgb(0, 22, 122, 0);
                    stDigitacao.Stroke = BrushMenos;
                    stDigitacao.Fill = GradientMenos;
                }
                Habilitar(false);
                imgAddProd.Tag = "D";
                imgAdd.Tag = "A";
                imgAddEmail.Tag = "D";
                imgOk.Tag = "D";
                imgCancelar.Tag = "EA";
                foreach (classOrdemCompra drv in GridFornecedor.ItemsSource)
                {
                    if (drv.id_ordem == UtimoIdOrdem)
                    {
                        GridFornecedor.SelectedItem = drv;
                        GridFornecedor.ScrollIntoView(drv);
                        GridFornecedor.Focus();
                        break;
                    }
                }
            }
            else if (imgCancelar.Tag.Equals("EA"))
            {
                // With Tag "ED", neither this branch nor the one above runs, so the button does
                // nothing while no order is selected.
                InsertOuEdite = "";
                if (item == null) return;
                if (imgCancelar.Tag.Equals("D")) return;
                // Only orders in phase 1 or 2 can be deleted.
                if (Aux.StringToInt(item.fase) > 2)
                {
                    MessageBox.Show("Essa ordem de compra não pode mais ser excluida!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                MessageBoxResult result = MessageBox.Show("Deseja excluir está ordem de compra emitida para:\r\n\r\n" + item.razaosocial + "\r\n", "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
                switch (result)
                {
                    case MessageBoxResult.Yes:
                        if (item != null)
                        {
                            // Product rows are deleted before the header row. If the first delete
                            // fails, nothing else is removed.
                            if (await Update.ExcSql(SharedVariables.apps.StrConn, "delete from pedido_prod_fornec where id_ordem = '" + item.id_ordem.ToString() + "'"))
                            {
                                if (await Update.ExcSql(SharedVariables.apps.StrConn, "delete from pedido_fornecedor where id_ordem = '" + item.id_ordem.ToString() + "'"))
                                {
                                    // Only orders past phase 1 had their quantities added to
                                    // qtd_compras, so only those are subtracted back.
                                    if (Aux.StringToInt(item.fase) > 1) SubtraiProdEmCompra();
                                    s_ordem.ListOrdemCompra.Remove(item);
                                    GridFornecedor.Items.Refresh();
                                    s_ordem.ListOrdemProduto.Clear(); GridProduto.Items.Refresh();
                                    Limpar();
                                }
                            }
                        }
                        break;
                    case MessageBoxResult.No:
                        break;
                }
            }
        }

        private void btnAtualizar_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Envia o e-mail da ordem de compra, e verifica se todos os campos necessários para a impressão foram preenchidos.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void btnEmail_Click(object sender, RoutedEventArgs e)
        {
            if (imgOk.Tag.Equals("A")) await GravaOrdem();

            var item = GridFornecedor.SelectedItem as classOrdemCompra;
            if (item == null) return;
            // E-mail is sent only when no product has an error.
            if (await VerificaProdutos() > 0) return;
            myErros.Visibility = Visibility.Visible;
            gidList.Visibility = Visibility.Visible;
            string EmailDestinatario = item.email;
            EmailEnvio envio_email = new EmailEnvio();
            envio_email.Owner = Owner;
            await envio_email.PassaIdOrdem(item.id_clifor, UtimoIdOrdem,EmailDestinatario,"OC");
            if (envio_email.ShowDialog() == true)
            {
                // Ordem já em compra (fase 2 a 4): não volta a fase nem soma de novo a qtd em compra.
                int FaseAnterior = Aux.StringToInt(item.fase);
                // An order already in phase 2, 3 or 4 had its quantities added to qtd_compras when
                // it first left typing. Resending the e-mail must not add them again. Any other
                // phase goes on below.
                if (FaseAnterior >= 2 && FaseAnterior <= 4) return;
                // Altera a fase da ordem de compra apartir que manda o E-Mail. e faz a gravação da qtd em compra
                item.fase = "2";
                GridFornecedor.Items.Refresh();
                // The products are reloaded before GravaQtdEmCompra, because that method walks
                // s_ordem.ListOrdemProduto and writes each row's phase and qtd_compras.
                GridProduto.ItemsSource = await s_ordem.ListaOrdemProduto(SharedVariables.apps.StrConn, UtimoIdOrdem);
                StatusEntrega(2);
                await GravaQtdEmCompra(item.id_ordem);
            }
        }

        /// <summary>
        /// Faz a gravação nos produtos da quantidade que foi pedida e faz a troca das fases para não cumulative 2x.
        /// </summary>
        /// <param name="id_ordem"></param>
        /// <returns></returns>
        private async Task<Boolean> GravaQtdEmCompra(int id_ordem)
        {
            await Update.ExcSql(SharedVariables.apps.StrConn, "update pedido_fornecedor set fase ='2' where id_ordem = '" + id_ordem.ToString() + "'");
            /// ORDEM DE COMPRA ALTERADA PARA "AGUARDANDO ENTREGA"
            foreach (classOrdemProduto p in s_ordem.ListOrdemProduto)
            {
                // Each product's phase comes from what was delivered. With qtd 10: 4 delivered
                // gives 3, 10 or more gives 4, and 0 gives 2. A negative delivered value matches
                // none of these and keeps its phase.
                if (p.qtd_entregue > 0 && p.qtd_entregue < p.qtd)
                {
                    p.fase = "3";
                    await Update.ExcSql(SharedVariables.apps.StrConn, "update pedido_prod_fornec set fase ='3' where id = '" + p.id.ToString() + "'");
                }
                else if (p.qtd_entregue >= p.qtd && p.qtd_entregue > 0)
                {
                    p.fase = "4";
                    await Update.ExcSql(SharedVariables.apps.StrConn, "update pedido_prod_fornec set fase ='4' where id = '" + p.id.ToString() + "'");
                }
                else if (p.qtd_entregue == 0)
                {
                    p.fase = "2";
                    await Update.ExcSql(SharedVariables.apps.StrConn, "update pedido_prod_fornec set fase ='2' where id = '" + p.id.ToString() + "'");
                }
                /// FAZ A SOMA NA QUANTIDADE COMPRADA PARA O PRODUTO, SE AINDA NÃO FOR CANCELADO.
                if (p.cancelado != true) await Update.ExcSql(SharedVariables.apps.StrConn, "update produto_cad set qtd_compras = qtd_compras + '" + Aux.ReplaceVirgula(p.qtd.ToString()) + "' where id_prod ='" + p.id_prod.ToString() + "'");
            }
            GridProduto.Items.Refresh();
            return true;
        }

        /// <summary>
        /// Exporta a Ordem de Compra para PDF
        /// </summary>
        public void SavePDF(ReportViewer viewer, string savePath)
        {
            // The second argument is the device info for Render, left empty.
            byte[] bytes = viewer.LocalReport.Render("PDF", "");
            // FileMode.Create overwrites an existing file at savePath.
            using (FileStream fs = new FileStream(savePath, FileMode.Create))
            {
                fs.Write(bytes, 0, bytes.Length);
            }
        }

        /// <summary>
        /// Chama o Report da ordem de compra.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void btnImprimir_Click(object sender, RoutedEventArgs e)
        {
            // The report needs at least one installed printer driver.
            if (PrinterSettings.InstalledPrinters.Count == 0)
            {
                MessageBox.Show("Você não tem nenhum drive de impressora instalada!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information); return;
            }


            // The shared id and transporter are set before the report window is created.
            SharedVariables.apps.id_ordem_compra = UtimoIdOrdem;
            SharedVariables.apps.transportador = "";

            if (imgOk.Tag.Equals("A")) await GravaOrdem();
            // A pending header is saved and the products are checked before printing. Any error
            // stops the print.
            if (await VerificaProdutos() > 0) return;

            if (!(cbxTrans.SelectedIndex == -1))
            {
                SharedVariables.apps.transportador = cbxTrans.Text.Trim();
            }
            rlOrdemCompraView _OrdemCompra = new rlOrdemCompraView { Owner = this.Owner };
            _OrdemCompra.ShowDialog();
        }

        #region "Funções uteis, funções utilizadas como ferramentas."

        /// <summary>
        /// Função para limpar toda a tela
        /// </summary>
        private void Limpar()
        {
            prgbar.Value = 0.0;
            BrushMenos.Color = Color.FromArgb(0, 22, 122, 0);
            stDigitacao.Stroke = BrushMenos;
            stDigitacao.Fill = GradientMenos;
            stEntrega.Stroke = BrushMenos;
            stEntrega.Fill = GradientMenos;
            stEntregaParc.Stroke = BrushMenos;
            stEntregaParc.Fill = GradientMenos;
            stFinalizado.Stroke = BrushMenos;
            stFinalizado.Fill = GradientMenos;
            cbxFornecedor.SelectedIndex = -1;
            cbxPrazoPag.SelectedIndex = -1;
            cbxTrans.SelectedIndex = -1;
            cbxTipFrete.SelectedIndex = -1;
            cbxEmail.SelectedIndex = -1;
            cbxDataEntrega.SelectedDate = null;
            edtCodProd.Text = "";
            edtDescProd.Text = "";
            edtQtd.Value = 0;
            edtValor.Value = 0;
            edtDesconto.Value = 0;
            edtTotal.Value = 0;
            edtObs.Text = "";
            edtObsProd.Text = "";
            // Unbinding the grid makes btnBuscaProd_Click bind a fresh collection on its next
            // insert.
            GridProduto.ItemsSource = null;
        }

        /// <summary>
        /// Habilita os campos em cima do botão add e do botão editar principalmente nas telas de cadastros , como o google faz na ORDEM DE COMPRA
        /// </summary>
        /// <param name="SimNao"></param>
        private void Habilitar(Boolean SimNao)
        {
            // Habilit is read by Restaurar, the product search, the calculators and the supplier
            // defaults.
            Habilit = SimNao;
            Util.TrocaCor(cbxFornecedor, SimNao);
            Util.TrocaCor(cbxPrazoPag, SimNao);
            Util.TrocaCor(cbxDataEntrega, SimNao);
            Util.TrocaCor(cbxTrans, SimNao);
            Util.TrocaCor(cbxTipFrete, SimNao);
            Util.TrocaCor(edtCodProd, SimNao);
            Util.TrocaCor(edtQtd, SimNao);
            Util.TrocaCor(btnCalcQtd, SimNao);
            Util.TrocaCor(edtValor, SimNao);
            Util.TrocaCor(btnCalcValor, SimNao);
            Util.TrocaCor(edtDesconto, SimNao);
            Util.TrocaCor(btnCalcDesconto, SimNao);
            Util.TrocaCor(edtObsProd, SimNao);
            Util.TrocaCor(edtObs, SimNao);
            // Both grids are disabled while editing, so the order or product being edited cannot
            // be switched by clicking.
            GridFornecedor.IsEnabled = !SimNao;
            GridProduto.IsEnabled = !SimNao;
            cbxFornecedor.IsReadOnly = !SimNao;
            cbxPrazoPag.IsReadOnly = !SimNao;
            cbxTrans.IsReadOnly = !SimNao;
            cbxTipFrete.IsReadOnly = !SimNao;
            edtObsProd.IsReadOnly = !SimNao;
            edtQtd.IsReadOnly = !SimNao;
            edtValor.IsReadOnly = !SimNao;
            edtDesconto.IsReadOnly = !SimNao;
            edtObs.IsReadOnly = !SimNao;

        }

        #pragma warning disable IDE1006 // Estilos de Nomenclatura
        private void cbxPrazoPag_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }
        #pragma warning restore IDE1006 // Estilos de Nomenclatura

        /// <summary>
        /// Chama a tela CadPrazoPagamento, para fazer os cadastros caso tenha necessidade de ter um novo prazo de pagamento.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void btnAddPrazo_Click(object sender, RoutedEventArgs e)
        {
            Lista = new List<object>();
            Lista.Add(cbxPrazoPag.SelectedItem);
            cadPrazoPagamento CadPrazoPagamento = new cadPrazoPagamento();
            CadPrazoPagamento.Owner = this.Owner;
            if (CadPrazoPagamento.ShowDialog() == true)
            {
                // atualiza o prazo após fazer um cadastro novo de prazo.
                cbxPrazoPag.ItemsSource = await s_Prazo.ListaPrazo(SharedVariables.apps.StrConn);
            }
            // The previous choice is matched again by id, not by reference, after the list may
            // have been reloaded.
            foreach (classPrazoPagamento c in s_Prazo.ListPrazo)
            {
                foreach (classPrazoPagamento P in Lista)
                {
                    if (P != null)
                    {
                        if (c.id == P.id)
                        {
                            cbxPrazoPag.SelectedItem = c;
                        }
                    }
                }
            }
        }

        #pragma warning disable IDE1006 // Estilos de Nomenclatura
        private void cbxTrans_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }
        #pragma warning restore IDE1006 // Estilos de Nomenclatura
        #endregion

        #region "Alterações rápidas de status - pop up"

        /// <summary>
        /// Quando você precizar colocar a ordem ou um produto em produção, coloca a ordem ou produto to modo de digitação.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void mnDigitacao_Click(object sender, RoutedEventArgs e)
        {
            var item = GridFornecedor.SelectedItem as classOrdemCompra;
            if (item == null) return;
            // An order already in typing is left alone.
            if (Aux.StringToInt(item.fase) == 1) return;
            // realiza a troca de fase na ordem de compra e envia valores necessarios como "fase" para alterar também a barra de progresso.
            TrocadeFase(item.id_ordem, 1);
            item.fase = "1";
            StatusEntrega(1);
            GridFornecedor.Items.Refresh();
            // update para alterar o status para cada produto e o status dele e todos os produtos, levando como base a ordem de compra .
            if (await Update.ExcSql(SharedVariables.apps.StrConn, "update pedido_prod_fornec set fase ='1', cancelado ='F' where id_ordem = '" + item.id_ordem.ToString() + "'"))
            {
                foreach (classOrdemProduto p in s_ordem.ListOrdemProduto)
                {
                    // The cancel flag is cleared in memory before SubtraiProdEmCompra runs, so
                    // every product of the order is subtracted.
                    p.cancelado = false;
                    if (p.qtd_entregue > 0 && p.qtd_entregue < p.qtd)
                    {
                        p.fase = "3";
                    }
                    if (p.qtd_entregue >= p.qtd)
                    {
                        p.fase = "4";
                    }
                    if (p.qtd_entregue == 0)
                    {
                        p.fase = "1";
                    }
                }
                imgEditar.Tag = "A";             // habilita a edição
                SubtraiProdEmCompra();          // subtrai a quantidade que foi colocada em compra
                GridProduto.Items.Refresh();    // atualiza o grid dos produtos sem precisar carregar novamente da memoria
            }
        }

        /// <summary>
        /// Função que subtrai os produtos em compra.
        /// </summary>
        private async void SubtraiProdEmCompra()
        {
            // Para cada produto que tiver dentro da ordem a função vai realizar a subtração dos mesmos na table "produto_cad"
            foreach (classOrdemProduto p in s_ordem.ListOrdemProduto.ToList())
            {
                // ToList copies the product list before the first await. ExcluirOrdemDeCompra
                // calls this without awaiting and clears ListOrdemProduto right after, so without
                // the copy the loop could find the list already empty.
                if (p.cancelado != true) await Update.ExcSql(SharedVariables.apps.StrConn, "update produto_cad set qtd_compras = qtd_compras - '" + Aux.ReplaceVirgula(p.qtd.ToString()) + "' where id_prod ='" + p.id_prod.ToString() + "'");
            }
        }

        /// <summary>
        /// Pop-Up "Alteração rapida Status do pedido - aguardando Entrega"
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void mnAguardEntrega_Click(object sender, RoutedEventArgs e)
        {
            var item = GridFornecedor.SelectedItem as classOrdemCompra;
            if (item == null) return;
            if (Aux.StringToInt(item.fase) == 2) return;
            item.fase = "2";
            StatusEntrega(2);
            item.cancelada = false;
            TrocadeFase(item.id_ordem, 2);
            GridFornecedor.Items.Refresh();
            // The quantities are added to qtd_compras before the per-product phases below are
            // written.
            await GravaQtdEmCompra(item.id_ordem);
            foreach (classOrdemProduto p in s_ordem.ListOrdemProduto)
            {
                // Any product with a delivery moves the whole order on to phase 3.
                if (p.qtd_entregue > 0)
                {
                    p.fase = "3";
                    item.fase = "3";
                    StatusEntrega(3);
                    TrocadeFase(item.id_ordem, 3);
                    GridFornecedor.Items.Refresh();
                    await Update.ExcSql(SharedVariables.apps.StrConn, "update pedido_prod_fornec set fase ='3', cancelado='F' where id = '" + p.id.ToString() + "';");
                }
                else
                {
                    p.fase = "2";
                    await Update.ExcSql(SharedVariables.apps.StrConn, "update pedido_prod_fornec set fase ='2', cancelado='F' where id = '" + p.id.ToString() + "';");
                }
            }
        }

        private void mnEntParcial_Click(object sender, RoutedEventArgs e)
        {
            var item = GridFornecedor.SelectedItem as classOrdemCompra; if (item == null) return;
            // Only the order header changes. Product phases stay as they were.
            item.fase = "3";
            StatusEntrega(3);
            TrocadeFase(item.id_ordem, 3);
            GridFornecedor.Items.Refresh();
        }

        /// <summary>
        /// Pop-Up "Alteração rapida Status do pedido - Entrega Finalizada"
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void mnEntFinalizada_Click(object sender, RoutedEventArgs e)
        {
            var item = GridFornecedor.SelectedItem as classOrdemCompra;
            if (item == null) return;
            // Phase "5" marks a cancelled product. A count of 0 means every product is cancelled,
            // or the list is empty.
            int Count = s_ordem.ListOrdemProduto.Where(x => !x.fase.Equals("5")).Count();
            if (Count == 0)
            {
                MessageBoxResult result = MessageBox.Show("Todos os itens dessa Ordem de Compra estão cancelado! Você deseja realmente descancelar essa Ordem de Compra e definir todos seus itens como finalizados (Entregue)?", "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
                switch (result)
                {
                    case MessageBoxResult.Yes:
                        if (await Update.ExcSql(SharedVariables.apps.StrConn, "update pedido_prod_fornec set fase ='4', cancelado='F' where id_ordem = '" + item.id_ordem.ToString() + "';"))
                        {
                            TrocadeFase(item.id_ordem, 4);
                            item.fase = "4";
                            item.cancelada = false;
                            StatusEntrega(4);
                            GridFornecedor.Items.Refresh();
                            foreach (classOrdemProduto p in s_ordem.ListOrdemProduto)
                            {
                                p.fase = "4";
                                p.cancelado = false;
                            }
                            GridProduto.Items.Refresh();
                        }
                        break;
                    case MessageBoxResult.No:
                        break;
                }
            }
            else
            {
                MessageBoxResult result = MessageBox.Show("Deseja realmente finalizar essa compra? Todos os produtos dessa compra vão ser finalizados!", "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
                switch (result)
                {
                    case MessageBoxResult.Yes:
                        // Any product short of its ordered quantity needs a justification before
                        // the whole order can be finished.
                        if (s_ordem.ListOrdemProduto.Where(x => x.qtd_entregue == 0 || x.qtd_entregue < x.qtd).Count() > 0)
                        {
                            MessageBox.Show("Essa Ordem de Compra tem quantidades que ainda não foram entregue. Para poder finalizar você vai ter de informar um motivo!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                            foreach (classOrdemProduto p in s_ordem.ListOrdemProduto.Where(x => (x.qtd_entregue == 0 || x.qtd_entregue < x.qtd) && x.cancelado != true))
                            {
                                CustomInputDIalog custo_dialog = new CustomInputDIalog();
                                custo_dialog.Owner = this.Owner;
                                custo_dialog.Title = "Insira uma justificativa...";
                                custo_dialog.txtTextoInical.Text = "Insira uma justificativa para finalizar a ordem com material faltante";
                                // Refusing any one dialog stops the finish. Justifications already
                                // given for earlier products stay saved.
                                if (custo_dialog.ShowDialog() == true)
                                {
                                    p.obs = p.obs + " - " + SharedVariables.apps.Justificativa.Trim();
                                    await Update.ExcSql(SharedVariables.apps.StrConn, "update pedido_prod_fornec set obs = '" + p.obs.Replace("'", "''") + "' where id = '" + p.id.ToString() + "';");
                                }
                                else return;
                            }
                        }
                        TrocadeFase(item.id_ordem, 4);
                        item.fase = "4";
                        StatusEntrega(4);
                        GridFornecedor.Items.Refresh();
                        // Only products not cancelled and below phase 5 are set to phase 4, so
                        // cancelled items keep their state.
                        if (await Update.ExcSql(SharedVariables.apps.StrConn, "update pedido_prod_fornec set fase ='4' where id_ordem = '" + item.id_ordem.ToString() + "' and (cancelado = 'F' and fase < 5);"))
                        {
                            foreach (classOrdemProduto p in s_ordem.ListOrdemProduto.Where(x => !x.fase.Equals("5")))
                            {
                                p.fase = "4";
                            }
                            GridProduto.Items.Refresh();
                        }
                        break;
                    case MessageBoxResult.No:
                        break;
                }
            }
        }

        /// <summary>
        /// async void, so callers cannot await it. The phase update may finish after the statements
        /// that follow the call.
        /// </summary>
        private async void TrocadeFase(int id, int Fase)
        {
            string Cancelada = "";
            // Going to phase 2 clears the order's cancelled flag, and going to 5 sets it. Other
            // phases leave it as it is.
            if (Fase == 2) Cancelada = ", cancelada ='F' ";
            if (Fase == 5) Cancelada = ", cancelada ='T' ";
            await Update.ExcSql(SharedVariables.apps.StrConn, "update pedido_fornecedor set fase ='" + Fase.ToString() + "'" + Cancelada + " where id_ordem = '" + id.ToString() + "'");
        }
        #endregion

        #region "MenuPopUp do GridProduto"

        /// <summary>
        /// Chamar a tela de cadastro de produto, caso houver a edição de produto, carrega as imagens após a tela de protudo fechar.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CadProduto_Click(object sender, RoutedEventArgs e)
        {
            var item = GridProduto.SelectedItem as classOrdemProduto; if (item == null) return;
            SharedVariables.apps.id_produto = item.id_prod;
            AbreCadastro();
        }

        private void AbreCadastro()
        {
            // The product id is passed through SharedVariables.apps.id_produto. It is reset to 0
            // in both branches once the dialog closes.
            cad_produto CadProduto = new cad_produto();
            CadProduto.Owner = this.Owner;
            if (CadProduto.ShowDialog() == true)
            {
                int id_prod = SharedVariables.apps.id_produto;
                // The id is copied into a local first because SharedVariables.apps.id_produto is
                // reset to 0 just after Start, before the dispatched action runs.
                new Thread(() =>
                {
                    Thread.CurrentThread.IsBackground = true;
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(async () =>
                    {
                        LoaderImage2.Visibility = Visibility.Visible;
                        myFoto.Source = await auxFoto.SelectFoto(id_prod, SharedVariables.apps.StrConn);
                        if (myFoto.Source == null)
                        {
                            myFoto.Source = new BitmapImage(new Uri("/Icons;component/ImagensComum/semfoto.png", UriKind.RelativeOrAbsolute));
                        }
                        LoaderImage2.Visibility = Visibility.Hidden;
                    }));
                }).Start();
                SharedVariables.apps.id_produto = 0;
            }
            else
            {
                SharedVariables.apps.id_produto = 0;
            }
        }

        /// <summary>
        /// Pop-Up "Cancelar Produto"
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void mnCancelar_Click(object sender, RoutedEventArgs e)
        {
            // Realiza a função que se tiver algum produto dentro da ordem de compra a mesma será cancelada.
            var item = GridProduto.SelectedItem as classOrdemProduto;
            if (item == null) return;
            MessageBoxResult result = MessageBox.Show("Deseja realmente cancelar a compra desse item?\r\n\r\n" + item.codigo + " - " + item.descricao + "\r\n", "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
            switch (result)
            {
                case MessageBoxResult.Yes:
                    if (await Update.ExcSql(SharedVariables.apps.StrConn, "update pedido_prod_fornec set cancelado ='T', fase='5' where id = '" + item.id.ToString() + "'"))
                    {
                        item.fase = "5";
                        item.cancelado = true;
                        // The cancelled quantity is taken back from qtd_compras. The context menu
                        // enables this option only for products in phase 2, which are the ones
                        // whose quantity was added.
                        await Update.ExcSql(SharedVariables.apps.StrConn, "update produto_cad set qtd_compras = qtd_compras - '" + Aux.ReplaceVirgula(item.qtd.ToString()) + "' where id_prod ='" + item.id_prod.ToString() + "'");
                        GridProduto.Items.Refresh();
                        // The order becomes cancelled (phase 5) when this was its only product or
                        // when no product is left outside phase 5.
                        if (s_ordem.ListOrdemProduto.Count == 1 || s_ordem.ListOrdemProduto.Where(x => !x.fase.Equals("5")).Count() == 0)
                        {
                            var FornItem = GridFornecedor.SelectedItem as classOrdemCompra; if (FornItem == null) return;
                            TrocadeFase(FornItem.id_ordem, 5);
                            FornItem.fase = "5";
                            FornItem.cancelada = true;
                            GridFornecedor.Items.Refresh();
                        }
                    }
                    break;
                case MessageBoxResult.No:
                    break;
            }
        }

        /// <summary>
        /// Pop-Up "Cancelar Ordem"
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void mnPedidoCancelar_Click(object sender, RoutedEventArgs e)
        {
            // Cancela a ordem de compra e todos os produtos dentro da mesma.
            var item = GridFornecedor.SelectedItem as classOrdemCompra;
            if (item == null) return;
            MessageBoxResult result = MessageBox.Show("Deseja realmente cancelar essa Ordem de Compra?", "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
            switch (result)
            {
                case MessageBoxResult.Yes:
                    TrocadeFase(item.id_ordem, 5);
                    item.fase = "5";
                    item.cancelada = true;
                    GridFornecedor.Items.Refresh();
                    if (await Update.ExcSql(SharedVariables.apps.StrConn, "update pedido_prod_fornec set cancelado ='T', fase='5' where id_ordem = '" + item.id_ordem.ToString() + "'"))
                    {
                        foreach (classOrdemProduto p in s_ordem.ListOrdemProduto)
                        {
                            p.fase = "5";
                            p.cancelado = true;
                        }
                    }
                    GridProduto.Items.Refresh();
                    break;
                case MessageBoxResult.No:
                    break;
            }
        }


        /// <summary>
        /// Pop-Up "Excluir Produto da ordem de compra" a ordem de compra pode esta aberta ou finalizada.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void mnExcluir_Click(object sender, RoutedEventArgs e)
        {
            // Faz a exclusão do produto da Ordem de Compra selecionada.
            var item = GridProduto.SelectedItem as classOrdemProduto;
            if (item == null) return;
            if (await Update.ExcSql(SharedVariables.apps.StrConn, "delete from pedido_prod_fornec where id = '" + item.id.ToString() + "'"))
            {
                s_ordem.ListOrdemProduto.Remove(item);
                GridProduto.Items.Refresh();
            }
        }

        /// <summary>
        /// Faz as validações de quais botões deverão ser liberados ou desabilitados dependo o status do item no determinado momento.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GridProduto_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            var itemOrdem = GridFornecedor.SelectedItem as classOrdemCompra;
            var item = GridProduto.SelectedItem as classOrdemProduto;
            if (item == null || itemOrdem == null) return;
            try
            {
                gridMenuProd.Visibility = Visibility.Visible;
                mnCopiarProd.Visibility = Visibility.Visible;
                // With no current cell, Column is null and the exception below hides the copy item
                // instead of showing a wrong header.
                var c = GridProduto.CurrentCell.Column.Header; TextInfo myTI = Thread.CurrentThread.CurrentCulture.TextInfo;
                mnCopiarProd.Header = "Copiar " + myTI.ToTitleCase(c.ToString()) + "...";
            }
            catch (Exception ex)
            {
                ex.Message.ToString();
                mnCopiarProd.Visibility = Visibility.Hidden;
            }
            // Menu rules by product phase: up to 1, delete only; 2, cancel and entry; 3 or 4,
            // entry only; 5, nothing. Below, a phase 4 product in an order back in phase 1 may be
            // deleted.
            if (Aux.StringToInt(item.fase) > 1)
            {
                mnExcluir.IsEnabled = false;
                imgExcProd.Tag = "D";
                if (item.fase.Equals("5"))
                {
                    imgLancaProd.Tag = "D";
                    mnLancarEntrada.IsEnabled = false;
                    mnCancelar.IsEnabled = false;
                    imgCacelProd.Tag = "D";
                }
                else
                {
                    imgLancaProd.Tag = "A";
                    mnLancarEntrada.IsEnabled = true;
                    if (Aux.StringToInt(item.fase) >= 4)
                    {
                        mnCancelar.IsEnabled = false;
                        imgCacelProd.Tag = "D";
                    }
                    else
                    {
                        mnCancelar.IsEnabled = true;
                        imgCacelProd.Tag = "A";
                    }
                }
            }
            else
            {
                mnExcluir.IsEnabled = true;
                mnCancelar.IsEnabled = false;
                imgExcProd.Tag = "A";
                imgCacelProd.Tag = "D";
            }
            if (Aux.StringToInt(item.fase) == 3)
            {
                mnCancelar.IsEnabled = false;
                imgCacelProd.Tag = "D";
            }
            if (itemOrdem.fase.Equals("1"))
            {
                if (item.fase.Equals("4"))
                {
                    mnExcluir.IsEnabled = true;
                    imgExcProd.Tag = "A";
                }
            }

        }

        /// <summary>
        /// Pop-Up "Copiar Produto com botão direito do mouse"
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void mnCopiarProd_Click(object sender, RoutedEventArgs e)
        {
            var item = GridProduto.SelectedItem as classOrdemProduto;
            if (item == null) return;
            // The first display column is never copied.
            int contaColumuns = GridProduto.CurrentCell.Column.DisplayIndex;
            if (contaColumuns == 0) return;
            var cell = GridProduto.CurrentCell.Column.GetCellContent(item) as TextBlock;
            var copyValue = cell.Text;
            try
            {
                // The clipboard can be held by another process, and SetDataObject then throws. The
                // failure is ignored.
                Clipboard.SetDataObject(copyValue);
            }
            catch (Exception ex)
            {
                ex.Message.ToString();
            }
        }

        /// <summary>
        /// Pop-up "Lançar Entrada - Apontar entrega"
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void mnLancarEntrada_Click(object sender, RoutedEventArgs e)
        {
            var item = GridProduto.SelectedItem as classOrdemProduto; if (item == null) return;
            txtDescProd.Text = item.descricao;
            edtQtdPedido.Text = item.qtd.ToString();
            edtQtdJaEntregue.Text = item.qtd_entregue.ToString();
            // The finalize toggle starts on for products already in phase 4.
            tgFinalizar.trocaStatus(item.fase.Equals("4") ? true : false);
            GridLancarProdutos.Visibility = Visibility.Visible;
            edtQtdEntrega.Focus();
        }

        /// <summary>
        /// Botão OK "lançar entrada etc."
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void btnOKLancaProd_Click(object sender, RoutedEventArgs e)
        {
            var ItemOrdem = GridFornecedor.SelectedItem as classOrdemCompra;
            var item = GridProduto.SelectedItem as classOrdemProduto; if (item == null || ItemOrdem == null) return;
            // The starting phase and cancel flag are kept so that a refused justification can undo
            // the changes made to the item.
            int FaseIncial = Aux.StringToInt(item.fase); decimal nQtd;
            string FaseTexto = item.fase; bool CanceladoInicial = item.cancelado;
            if (edtQtdEntrega.Value == null && !tgFinalizar.Toggled1) { MessageBox.Show("Informe uma quantidade válida.", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information); edtQtdEntrega.Focus(); return; }
            // With finalize on and no quantity typed, the entry counts as 0. The product can then
            // be closed without receiving anything new.
            if (edtQtdEntrega.Value == null && tgFinalizar.Toggled1 == true) edtQtdEntrega.Value = 0;
            nQtd = edtQtdEntrega.Value.Value;
            item.qtd_entregue = item.qtd_entregue + nQtd;
            // Example with qtd 10 and 4 already delivered: entering 3 gives 7 and phase 3,
            // entering 6 gives 10 and phase 4. Entering 0 or a negative value, without finalize,
            // keeps the current phase.
            if (item.qtd_entregue > 0 && item.qtd_entregue < item.qtd && !tgFinalizar.Toggled1)
            {
                item.fase = "3";
                item.cancelado = false;
            }
            else if (item.qtd_entregue >= item.qtd && item.qtd_entregue > 0 || tgFinalizar.Toggled1)
            {
                item.fase = "4";
                item.cancelado = false;
                if (item.qtd_entregue < item.qtd)
                {
                    MessageBox.Show("Esse produto tem quantidades que ainda não foram entregue. Para poder finalizar você vai ter de informar um motivo!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);

                    CustomInputDIalog custo_dialog = new CustomInputDIalog();
                    custo_dialog.Owner = this.Owner;
                    custo_dialog.Title = "Insira uma justificativa...";
                    custo_dialog.txtTextoInical.Text = "Insira uma justificativa para finalizar a ordem com material faltante";
                    if (custo_dialog.ShowDialog() == true)
                    {
                        item.obs = item.obs + " - " + SharedVariables.apps.Justificativa.Trim();
                        edtObsProd.Text = item.obs;
                        await Update.ExcSql(SharedVariables.apps.StrConn, "update pedido_prod_fornec set obs = '" + item.obs.Replace("'", "''") + "' where id = '" + item.id.ToString() + "';");
                    }
                    else
                    {
                        // If the justification is refused, the in-memory delivered quantity, phase
                        // and cancel flag go back to the values saved at the start, and nothing is
                        // written.
                        item.qtd_entregue = item.qtd_entregue - nQtd;
                        item.fase = FaseTexto;
                        item.cancelado = CanceladoInicial;
                        return;
                    }
                }
            }
            // The database adds nQtd to its own qtd_entregue rather than writing the in-memory
            // total. The cancel flag is always cleared here.
            await Update.ExcSql(SharedVariables.apps.StrConn, "update pedido_prod_fornec set qtd_entregue = qtd_entregue + '" + Aux.ReplaceVirgula(nQtd.ToString()) + "', fase ='" + item.fase + "', cancelado ='F' where id = '" + item.id + "'");
            // qtd_compras is recomputed from the database and written as an absolute value, not
            // adjusted by nQtd.
            decimal QtdEmCompra = await s_produto.QuantidadeEmCompra(SharedVariables.apps.StrConn, item.id_prod);
            await Update.ExcSql(SharedVariables.apps.StrConn, "update produto_cad set qtd_compras = '" + Aux.ReplaceVirgula(QtdEmCompra.ToString()) + "' where id_prod ='" + item.id_prod.ToString() + "'");
            GridProduto.Items.Refresh();
            bool VerfEntregaParcial = false;
            // ContSemEntrega counts every product, cancelled ones included. So ContSemEntrega
            // differing from CountNaoEntrege means at least one product has a non-zero delivered
            // quantity.
            int ContSemEntrega = s_ordem.ListOrdemProduto.Count();
            int CountNaoEntrege = 0;
            int CountItens = s_ordem.ListOrdemProduto.Where(x => !x.fase.Equals("5")).Count();
            // A product counts as finished when it is fully delivered or in phase 4. Example:
            // three products, one cancelled and two in phase 4, gives 2 finished of 2 active, so
            // the order goes to phase 4.
            int CountItensFinalizados = s_ordem.ListOrdemProduto.Where(x => x.qtd_entregue >= x.qtd || x.fase.Equals("4")).Count();

            foreach (classOrdemProduto p in s_ordem.ListOrdemProduto)
            {
                if (p.qtd_entregue < p.qtd && p.qtd_entregue > 0)
                {
                    VerfEntregaParcial = true;
                }

                if (p.qtd_entregue == 0)
                {
                    CountNaoEntrege++;
                }
            }
            // With active products still open, any delivery puts the order in phase 3, and no
            // delivery at all puts it back to phase 2.
            if (CountItensFinalizados < CountItens)
            {
                if (VerfEntregaParcial || ContSemEntrega != CountNaoEntrege)
                {
                    await Update.ExcSql(SharedVariables.apps.StrConn, "update pedido_fornecedor set fase ='3' where id_ordem='" + item.id_ordem + "'");
                    ItemOrdem.fase = "3";
                    StatusEntrega(3);
                }
                else if (ContSemEntrega == CountNaoEntrege)
                {
                    await Update.ExcSql(SharedVariables.apps.StrConn, "update pedido_fornecedor set fase ='2' where id_ordem='" + item.id_ordem + "'");
                    ItemOrdem.fase = "2";
                    StatusEntrega(2);
                }
            }
            if (CountItensFinalizados >= CountItens)
            {
                // The delivery date is stamped only when the order reaches phase 4.
                await Update.ExcSql(SharedVariables.apps.StrConn, "update pedido_fornecedor set fase ='4', data_entrega = now() where id_ordem='" + item.id_ordem + "'");
                ItemOrdem.fase = "4";
                ItemOrdem.data_entrega = DateTime.Now.Date.ToShortDateString();
                StatusEntrega(4);
            }
            edtQtdEntrega.Value = 0;
            GridFornecedor.Items.Refresh();
            GridLancarProdutos.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Botão cancel, apenas fecha a tela de lançar produtos.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            GridLancarProdutos.Visibility = Visibility.Hidden;
        }
        #endregion

        #region "Eventos de Serviço da tela (Ordem de Compra)"


        #region "Busca de elementos na árvore visual"

        /// <summary>
        /// Procura na árvore visual um filho do tipo informado, opcionalmente pelo nome.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="childName"></param>
        /// <returns></returns>
        public static T FindVisualChild<T>(DependencyObject parent, string childName)
           where T : DependencyObject
        {
            // Returns null for a null parent or when no match is found. The search is depth first,
            // and the first match wins.
            if (parent == null) return null;

            T foundChild = null;

            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                // If the child is not of the request child type child
                var childType = child as T;
                // Only children that are not of type T are searched recursively. A T child whose
                // name does not match is skipped along with its whole subtree.
                if (childType == null)
                {
                    // recursively drill down the tree
                    foundChild = FindVisualChild<T>(child, childName);

                    // If the child is found, break so we do not overwrite the found child. 
                    if (foundChild != null) break;
                }
                else if (!string.IsNullOrEmpty(childName))
                {
                    var frameworkElement = child as FrameworkElement;
                    // If the child's name is set for search
                    if (frameworkElement != null && frameworkElement.Name == childName)
                    {
                        // if the child's name is of the request name
                        foundChild = (T)child;
                        break;
                    }
                }
                else
                {
                    // child element found.
                    foundChild = (T)child;
                    break;
                }
            }

            return foundChild;
        }

        #endregion

        /// <summary>
        /// Habilita ou desabilita as opções do menu da ordem de compra de acordo com a fase da ordem e as entregas dos produtos.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GridFornecedor_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            bool Achou = false;
            bool Achou2 = true;
            bool Achou3 = true;
            var item = GridFornecedor.SelectedItem as classOrdemCompra; if (item == null) return;
            foreach (classOrdemProduto p in s_ordem.ListOrdemProduto)
            {
                if (p.qtd_entregue > 0) { Achou = true; }
                if (p.qtd_entregue > 0 && !p.cancelado) { Achou2 = false; }
                Achou3 = false;
            }
            // Once anything was delivered, the order can no longer go back to typing. The phase
            // check further down sets mnAguardEntrega again, so the value set here for it does not
            // last.
            if (Achou)
            {
                mnDigitacao.IsEnabled = false;
                imgMDigitacao.Tag = "D";
                mnAguardEntrega.IsEnabled = false;
                imgMnAguardEntrega.Tag = "D";
            }
            else
            {
                if (item.fase.Equals("1"))
                {
                    mnDigitacao.IsEnabled = false;
                    imgMDigitacao.Tag = "D";
                }
                else
                {
                    mnDigitacao.IsEnabled = true;
                    imgMDigitacao.Tag = "A";
                }
                mnAguardEntrega.IsEnabled = true;
                imgMnAguardEntrega.Tag = "A";
            }
            // Finishing is offered only when some product that is not cancelled has a delivery.
            if (Achou2)
            {
                mnEntFinalizada.IsEnabled = false;
                imgMdfEntFinalizada.Tag = "D";
            }
            else
            {
                mnEntFinalizada.IsEnabled = true;
                imgMdfEntFinalizada.Tag = "A";
            }
            if (Aux.StringToInt(item.fase) >= 3)
            {
                mnAguardEntrega.IsEnabled = false;
                imgMnAguardEntrega.Tag = "D";
            }
            else
            {
                mnAguardEntrega.IsEnabled = true;
                imgMnAguardEntrega.Tag = "A";
            }
            // An order can be deleted unless it is in phase 4 or the form is in insert or edit
            // mode.
            if (Aux.StringToInt(item.fase) != 4 && InsertOuEdite.Equals(""))
            {
                mnExcluirOrdem.IsEnabled = true;
                imgMnExcluir.Tag = "A";
            }
            else
            {
                mnExcluirOrdem.IsEnabled = false;
                imgMnExcluir.Tag = "D";
            }
            if (Aux.StringToInt(item.fase) == 5)
            {
                mnPedidoCancelar.IsEnabled = false;
                imgCancelPedido.Tag = "D";
            }
            else
            {
                mnPedidoCancelar.IsEnabled = true;
                imgCancelPedido.Tag = "A";
            }
        }

        /// <summary>
        ///  Quando a função de aveso de erro na ordem de compra trazer os itens citados, após ser "Dropado" no grid (GridFornecedor) todos os produtos apontados irão ser jogados para a ordem escolhida no grido de "GridFornecedor"
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GridFornecedor_Drop(object sender, DragEventArgs e)
        {
            var item = GridProduto.SelectedItem as classOrdemProduto; if (item == null) return;
            // Drop only raises a flag. The move is done in Row_MouseEnter, where the row under the
            // pointer tells which order is the target.
            SoltadoItem = true;
        }

        /// <summary>
        /// O mouse entrar em alguma ordem de compra, depois que o produto foi segurado no grid de produtos e "Dropado" no grid (GridFornecedor)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void Row_MouseEnter(object sender, MouseEventArgs e)
        {
            var itemProd = GridProduto.SelectedItem as classOrdemProduto; if (itemProd == null) return;
            // Only products still in typing (phase 1) can move, and only into an order also in
            // phase 1.
            if (!itemProd.fase.Equals("1")) return;
            // The flag is consumed at the first row entered, so a later mouse pass over rows does
            // nothing until another drop.
            if (SoltadoItem)
            {
                SoltadoItem = false;
                DataGridRow row = (DataGridRow)sender;
                classOrdemCompra item = row.Item as classOrdemCompra;
                if (!item.fase.Equals("1"))
                {
                    MessageBox.Show("Só é possível mover itens que estejam em digitação! Itens que ja foram movimentados não podem ser movidos!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                Lista = new List<object>();
                Lista.Add(GridProduto.SelectedItems);
                var collection = GridProduto.SelectedItems.Cast<classOrdemProduto>();
                foreach (var c in collection)
                {
                    // Only the database row is changed here. The grid shows the new state after
                    // the target order is selected below, which reloads its products through
                    // Restaurar.
                    await Update.ExcSql(SharedVariables.apps.StrConn, "update pedido_prod_fornec set id_ordem='" + item.id_ordem.ToString() + "' where id ='" + c.id.ToString() + "';");
                }
                GridProduto.Items.Refresh();

                foreach (classOrdemCompra drv in GridFornecedor.ItemsSource)
                {
                    if (drv.id_ordem == item.id_ordem)
                    {
                        GridFornecedor.SelectedItem = drv;
                        GridFornecedor.ScrollIntoView(drv);
                        GridFornecedor.Focus();
                        break;
                    }
                }
            }
        }
        bool allowdrag;

        /// <summary>
        /// Saber quando o produto deve ser pego pelo mouse e pode ser "Dropado" em alguma das ordens de compra.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GridProduto_MouseMove(object sender, MouseEventArgs e)
        {
            var item = GridProduto.SelectedItem as classOrdemProduto; if (item == null) return;
            if (e.LeftButton == MouseButtonState.Pressed && allowdrag)
            {
                // The effect is reported as Copy. The actual move is done in Row_MouseEnter.
                DragDrop.DoDragDrop(GridProduto, item, DragDropEffects.Copy);
            }
        }

        /// <summary>
        /// Saber quando o botão esquerdo do mouse foi acionado dentro do grid (GridProduto)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GridProduto_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DataGrid dg = sender as DataGrid;
            // A drag may start only when the press is inside the grid and clear of both scroll
            // bars, so dragging a scroll bar thumb does not start a drag and drop.
            allowdrag = e.GetPosition(sender as IInputElement).X < (dg.ActualWidth - SystemParameters.VerticalScrollBarWidth) &&
                        e.GetPosition(sender as IInputElement).Y < (dg.ActualHeight - SystemParameters.HorizontalScrollBarHeight);
        }

        /// <summary>
        /// Verifica se o botão edição está pressionado, caso não esteja a caixa combinada cbxPrazoPag não poderam ter os dados modificados.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbxPrazoPag_DropDownOpened(object sender, EventArgs e)
        {
            // IsReadOnly on a non-editable ComboBox does not stop picking from the list. Closing
            // the drop-down is what keeps the value fixed while imgOk is "D".
            if (imgOk.Tag.Equals("D")) cbxPrazoPag.IsDropDownOpen = false;
        }

        /// <summary>
        /// Verifica se o botão edição está pressionado, caso não esteja a caixa combinada cbxTipFrete não poderam ter os dados modificados.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbxTipFrete_DropDownOpened(object sender, EventArgs e)
        {
            if (imgOk.Tag.Equals("D")) cbxTipFrete.IsDropDownOpen = false;
        }

        /// <summary>
        /// Verifica se o botão edição está pressionado, caso não esteja a caixa combinada cbxEmail não poderam ter os dados modificados.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbxEmail_DropDownOpened(object sender, EventArgs e)
        {
            if (imgOk.Tag.Equals("D")) cbxEmail.IsDropDownOpen = false;
        }

        /// <summary>
        /// Verifica se o botão edição está pressionado, caso não esteja a caixa combinada cbxFornecedor não poderam ter os dados modificados.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbxFornecedor_DropDownOpened(object sender, EventArgs e)
        {
            if (imgOk.Tag.Equals("D")) cbxFornecedor.IsDropDownOpen = false;
        }

        /// <summary>
        /// Verifica se o botão edição está pressionado, caso não esteja a caixa combinada cbxTrans não poderam ter os dados modificados.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbxTrans_DropDownOpened(object sender, EventArgs e)
        {
            if (imgOk.Tag.Equals("D")) cbxTrans.IsDropDownOpen = false;
        }


        /// <summary>
        /// Botão que chama as ferramenta da calculadora disponivel para o campo edtQtdEntrega.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCalcQtdEntregue_Click(object sender, RoutedEventArgs e)
        {
            // Each click flips the calculator of the delivered quantity open or closed.
            if (!edtQtdEntrega.IsOpen) edtQtdEntrega.IsOpen = true; else edtQtdEntrega.IsOpen = false;
        }

        /// <summary>
        /// Quando mudar o item da caixa combinada cbxFornecedor (nome: Fornecedor) carregar os dados comfome o mesmo já tenha um cadastro.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void cbxFornecedor_SelectionChanged_1(object sender, SelectionChangedEventArgs e)
        {
            // Supplier defaults are applied only while editing. Programmatic selection from
            // Restaurar or Limpar happens with Habilit false and must not overwrite the stored
            // order's values.
            if (Habilit)
            {
                Lista = new List<object>();
                Lista.Add(cbxFornecedor.SelectedItem);
                foreach (classListClifor c in Lista)
                {
                    if (c == null)
                    {
                        break;
                    }
                    SharedVariables.apps.id_clifor = c.id_clifor;
                    id_clifor = c.id_clifor;
                    cbxPrazoPag.SelectedIndex = -1;
                    foreach (classPrazoPagamento P in s_Prazo.ListPrazo)
                    {
                        if (P.id == c.id_prazopagamento)
                        {
                            cbxPrazoPag.SelectedItem = P;
                            break;
                        }
                    }
                    // The e-mail list is reloaded for the new supplier, always with the setor 4
                    // filter, and its first address is preselected.
                    cbxEmail.ItemsSource = await s_Email.ListaEmailSetor(SharedVariables.apps.StrConn, c.id_clifor, 4);
                    cbxEmail.SelectedIndex = -1;
                    if (s_Email.ListEmailSetor != null)
                    {
                        foreach (classEmail E in s_Email.ListEmailSetor)
                        {
                            cbxEmail.SelectedItem = E;
                            break;
                        }
                    }
                    cbxTrans.SelectedIndex = -1;
                    foreach (classListClifor T in s_transp.ListClifor)
                    {
                        if (T.id_clifor == c.transportadorpadrao)
                        {
                            cbxTrans.SelectedItem = T;
                            break;
                        }
                    }
                    switch (c.default_pagtofrete)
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
                        // 9 - Sem Frete
                        case 9:
                            cbxTipFrete.SelectedIndex = 5;
                            break;
                        default:
                            cbxTipFrete.SelectedIndex = -1;
                            break;
                    }
                }
            }
            else
            {

            }
        }

        /// <summary>
        /// Chamar a calculadora equivalente a quantidade do produto
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCalcQtd_Click(object sender, RoutedEventArgs e)
        {
            // The calculators open only while editing, like the fields they feed.
            if (Habilit) edtQtd.IsOpen = true;
        }

        /// <summary>
        /// Chamar a calculadora equivalente ao valor do produto
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCalcValor_Click(object sender, RoutedEventArgs e)
        {
            if (Habilit) edtValor.IsOpen = true;
        }

        /// <summary>
        /// Chamar a calculadora equivalente ao valor de desconto do produto
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCalcDesc_Click(object sender, RoutedEventArgs e)
        {
            if (Habilit) edtDesconto.IsOpen = true;
        }

        /// <summary>
        /// Botão que chama a tela para se adicionar novos emails no fornecedor (Nome: Fornecedor)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void btnAddEmail_Click(object sender, RoutedEventArgs e)
        {
            if (imgAddEmail.Tag.Equals("D")) return;
            SharedVariables.apps.id_clifor = id_clifor;
            cad_email CadEmail = new cad_email();
            Lista = new List<object>();
            Lista.Add(cbxEmail.SelectedItem);
            CadEmail.Owner = this.Owner;
            CadEmail.FixaSetor(4);
            // Only a false result returns. The block below then reloads the setor 4 list and
            // reselects the earlier address by id.
            if (CadEmail.ShowDialog() == false) return;
            {
                cbxEmail.ItemsSource = await s_Email.ListaEmailSetor(SharedVariables.apps.StrConn, id_clifor, 4);
                foreach (classEmail c in s_Email.ListEmailSetor)
                {
                    foreach (classEmail P in Lista)
                    {
                        if (P != null)
                        {
                            if (c.id_email == P.id_email)
                            {
                                cbxEmail.SelectedItem = c;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Chama a função que efetua o calculo dos produtos da forma "QTD * VALOR - DESCONTO"
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnTotal_Click(object sender, RoutedEventArgs e)
        {
            if (!Habilit) return;
            edtTotal.IsOpen = true;
        }

        #region "Eventos de Lost foco equivalentes a subtração com do desconto"

        /// <summary>
        /// Quando o lost focus acontecer na quantidade realizar um novo calculo da base da quantidade com o valor e o desconto , formula: QTD * VALOR - DESCONTO
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void edtQtd_LostFocus(object sender, RoutedEventArgs e)
        {
            CalculaTotal();
        }

        /// <summary>
        /// Quando o lost focus acontecer no valor realizar um novo calculo da base da quantidade com o valor e o desconto , formula: QTD * VALOR - DESCONTO
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void edtValor_LostFocus(object sender, RoutedEventArgs e)
        {
            CalculaTotal();
        }

        /// <summary>
        /// Quando o lost focus acontecer no desconto realizar um novo calculo da base da quantidade com o valor e o desconto , formula: QTD * VALOR - DESCONTO
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void edtDesconto_LostFocus(object sender, RoutedEventArgs e)
        {
            CalculaTotal();
        }

        /// <summary>
        /// Quando o lost focus acontecer no Total realizar um novo calculo da base da quantidade com o valor e o desconto , formula: QTD * VALOR - DESCONTO
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void edtTotal_LostFocus(object sender, RoutedEventArgs e)
        {
            CalculaTotal();
        }


        /// <summary>
        /// Calcula os produtos da ordem de compra.
        /// </summary>
        private void CalculaTotal()
        {
            int aux = 1;
            if (edtDesconto.Value == null) edtDesconto.Value = 0;
            // An empty quantity counts as 1, empty price and discount as 0. The discount comes off
            // the line total, not per unit: 3 × 12.50 − 2 = 35.50.
            if (edtQtd.Value == null) edtQtd.Value = aux;
            if (edtValor.Value == null) edtValor.Value = 0;
            edtTotal.Value = (edtQtd.Value * edtValor.Value) - Convert.ToDecimal(edtDesconto.Value);
        }

        #endregion

        /// <summary>
        /// Função que pinta de amarelo todas as linhas que estão em aberto ou que tenham em log de erro, de vermelho as que estão cancelada.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GridFornecedor_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            var item = e.Row.DataContext as classOrdemCompra;
            if (item != null)
            {
                // Late orders in phase 2 or 3 turn orange. The cancelled check comes after it, so
                // a cancelled order shows red even when it is late.
                if (item.dias_atrazo > 0 && (item.fase.Equals("2") || item.fase.Equals("3")))
                    e.Row.Background = new SolidColorBrush(Color.FromRgb(255, 176, 82));
                if (item.cancelada)
                    e.Row.Background = new SolidColorBrush(Color.FromRgb(255, 183, 183));
            }
        }
        #endregion

        private void cbxDtInicial_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing a date keeps the previous filter value and does not search.
            if (!cbxDtInicial.SelectedDate.HasValue) return;
            DataINI = Aux.FormatData_MMddyyyy(cbxDtInicial.SelectedDate.Value);
            BuscaFornecedor();
        }

        private void cbxDatafinal_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!cbxDatafinal.SelectedDate.HasValue) return;
            DataFIM = Aux.FormatData_MMddyyyy(cbxDatafinal.SelectedDate.Value);
            BuscaFornecedor();
        }

        private void cbxTipoBusca_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Indices 0 to 5 map to the filter strings sent to ListaOrdemCompra. Any other index
            // keeps the previous TipoBusca.
            if (cbxTipoBusca.SelectedIndex == 0)
            {
                TipoBusca = "DIGITACAO";
            }
            else if (cbxTipoBusca.SelectedIndex == 1)
            {
                TipoBusca = "ATRASO";
            }
            else if (cbxTipoBusca.SelectedIndex == 2)
            {
                TipoBusca = "ABERTO";
            }
            else if (cbxTipoBusca.SelectedIndex == 3)
            {
                TipoBusca = "ENTREGUE";
            }
            else if (cbxTipoBusca.SelectedIndex == 4)
            {
                TipoBusca = "CANCELADO";
            }
            else if (cbxTipoBusca.SelectedIndex == 5)
            {
                TipoBusca = "TODOS";
            }
            BuscaFornecedor();
        }

        #region "Efetuando a busca apartir da data incial e data final, var a ação que define se tem de ser feita a busca baseado no STATUS se será por futuras matérias, baseado no vencimento, equivalento a entrega deles..., ou produtos que estão em aberto."


        /// <summary>
        /// Empty until the filter combo first changes.
        /// </summary>
        string TipoBusca = "";
        string DataINI = "";
        string DataFIM = "";
        #endregion

        #region "INICIALIZAÇÃO DE VARIAVEIS"

        // INICIA A CLASS PRODUTO [SELECT)
        SelectProduto s_produto = new SelectProduto();

        // INICIA A CLASS ATUALIZAÇÃO DE FOTOS
        classFoto auxFoto = new classFoto();

        //INICIA A CLASS DE SELECT E INSERT DE PRAZOS
        SelectPrazoPagamento s_Prazo = new SelectPrazoPagamento();

        //INICIA A CLASS DE SELECT E INSERT DE CLIENTE E FORNECEDOR
        SelectsClifor s_clifor = new SelectsClifor();

        //INICIA A CLASS DE SELECT E INSERT DE CLIENTE E FORNECEDOR
        SelectsClifor s_transp = new SelectsClifor();

        //INICIA A CLASS DE SELECT E INSERT DO PEDIDO DE FORNECEDOR
        SelectOrdemCompra s_ordem = new SelectOrdemCompra();

        // INICIA A CLASS DE SELECT DOS PEDIDOS
        SelectEmail s_Email = new SelectEmail();

        // INICIA A CLASS EFETUAR INSERT DA ORDEM DE COMPRA
        classAuxiliarTelas Aux = new classAuxiliarTelas();
        classSolicitarCompra solicCompra = new classSolicitarCompra();


        ClassUpdate Update = new ClassUpdate();

        // LISTA DE ERROS DOS PRODUTOS DA ORDEM DE COMPRA
        ObservableCollection<classListaErroProd> ListaErros = new ObservableCollection<classListaErroProd>();

        /// <summary>
        /// "I" for insert, "E" for edit, empty when not editing. GridProduto_SelectionChanged and
        /// GridFornecedor_ContextMenuOpening both test it.
        /// </summary>
        string InsertOuEdite = "";
        string num_ra = "";
        string razaosocial = "";
        string cnpj = "";
        string desc_prazo = "";
        string email = "";
        string cod_fornecedor = "";
        int Id_Produto = 0;
        int id_clifor = 0;
        /// <summary>
        /// The id of the selected or newly inserted order. Every header update, product insert and
        /// phase change in this window uses it.
        /// </summary>
        int UtimoIdOrdem = 0;
        /// <summary>
        /// The id of the product row now loaded in the fields. Editar updates this row.
        /// </summary>
        int UtimoIdOrdemProd = 0;
        int id_prazo_pag = 0;
        int id_email = 0;
        int tipo_frete;
        int id_transp;
        /// <summary>
        /// A scratch list reused by several handlers to hold a single selected item for the typed
        /// foreach pattern.
        /// </summary>
        List<object> Lista = null;

        App app = Application.Current as App;

        bool Habilit = false;
        /// <summary>
        /// False until the constructor has set the dates, which blocks searches fired during
        /// startup.
        /// </summary>
        bool PodeBuscar = false;
        bool SoltadoItem = false;

        /// usada para troca de cor nos status de acordo com o status da ordem de compra - Fase de 1 a 5
        SolidColorBrush BrushMenos = new SolidColorBrush(),
            BrushMais = new SolidColorBrush();

        /// usada para "Degrade" no status de acordo com o status da ordem de compra - Fase de 1 a 5
        RadialGradientBrush GradientMais = new RadialGradientBrush(),
            GradientMenos = new RadialGradientBrush();

        #endregion

    }
}
