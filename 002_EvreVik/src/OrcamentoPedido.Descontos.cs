/*
 * Runs the discount and total logic for the product line selected in GridProduto, and moves the
 * orders selected in GridCliente between phases. The handlers share form state: imgOk.Tag set to
 * "D" marks the form as not editable and makes them stop early, TipoDesconto holds the discount
 * type last worked out, and DataINI, DataFIM and TipoBusca are the filters that BuscaPedido reads.
 * Changes to discount, quantity, value or total end in CalculaTotal, which rewrites the discount
 * and total fields. Order phase changes go through the wOrcamentoPedido web calls when
 * SharedVariables.apps.VersaoWeb is set, and otherwise through SQL run by FazUpdate. Only after
 * that call succeeds is the in-memory row updated and the grid refreshed.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Npgsql;
using ClosedXML.Excel;
using System.Diagnostics.CodeAnalysis;
using System.Data;
using BarcodeLib;
using System.Windows.Interop;
using EvreVik.Selects;
using EvreVik.ViewModel;
using SharedVariables;
using ViewModel;
using EvreVik.Email;
using Xceed.Wpf.Toolkit;

namespace EvreVik
{
    /// <summary>
    /// Interaction logic for OrcamentoPedido.xaml
    /// </summary>
    public partial class OrcamentoPedido : Window
    {
        /// <summary>
        /// Works out the discount type for the selected line and sets its prc_desc_promo to match,
        /// then saves the type to pedido_prod_cliente and passes it to SetTipoDesconto. It is async
        /// void, so callers go on before the database work ends.
        /// </summary>
        async void VerificaSeTemDescontoAtacado()
        {
            if (imgOk.Tag.Equals("D"))
                return;

            //verifica se tem desconto por atacado
            var item = GridProduto.SelectedItem as classPedidoProdCliente;
            if (item == null) return;


            // A quantity of zero or less resets the line to "SD", unless the type is already "DC",
            // which is kept even at zero. A null quantity fails the <= test and goes on to the
            // product lookup.
            if (edtQtd.Value <= 0 && !TipoDesconto.Equals("DC"))
            {
                edtQtd.Value = 0;
                TipoDesconto = "SD";
                //atualiza o Tipo de desconto no pedido_prod
                if (await sql.ExcSql(SharedVariables.apps.StrConn, "update pedido_prod_cliente set tipo_desconto ='" + TipoDesconto + "' where id ='" + item.id + "';"))
                {
                    item.tipo_desconto = TipoDesconto;
                }
                return;
            }

            // The product is loaded by ID into sProduto.ListProduto. The loop sets TipoDesconto
            // again for each entry, so if more than one comes back, the last one decides the type
            // that is saved.
            await sProduto.ListaProduto(SharedVariables.apps.StrConn, item.id_prod.ToString(), "ID", 0, false);
            foreach (var p in sProduto.ListProduto)
            {
                TipoDesconto = await VerificaTipoDesconto(p);

                if (TipoDesconto.Equals("DP"))
                {
                    item.prc_desc_promo = p.prc_desc_promo;
                }
                else if (TipoDesconto.Equals("DA"))
                {
                    await sProduto.BuscaDescontoPorQuantidade(SharedVariables.apps.StrConn, item.id_prod, "DESC");
                    // Only tiers flagged as wholesale count. A tier applies when today falls
                    // within data_ini..data_fim (both ends included) and the typed quantity is at
                    // least its qtd. With tiers of 10 and 50 and a quantity of 30, only the 10
                    // tier applies. With 60, both apply and the one met later in the list wins.
                    foreach (var c in sProduto.ListProdDescQtd.Where(x => x.desc_por_atacado == true))
                    {
                        // Today is taken without its time, so a tier whose end date is today still
                        // counts through the whole day.
                        DateTime Hoje = DateTime.Now.Date;

                        int dat1 = DateTime.Compare(Hoje, c.data_ini);
                        int dat2 = DateTime.Compare(Hoje, c.data_fim);

                        if (dat1 >= 0 && dat2 <= 0)
                        {
                            if (edtQtd.Value >= c.qtd)
                            {
                                item.prc_desc_promo = c.prc_desconto;
                            }
                        }
                    }
                }
                else if (TipoDesconto.Equals("DC"))
                {
                    item.prc_desc_promo = p.prc_desc_promo;
                }
            }

            //atualiza o Tipo de desconto no pedido_prod
            if (await sql.ExcSql(SharedVariables.apps.StrConn, "update pedido_prod_cliente set tipo_desconto ='" + TipoDesconto + "' where id ='" + item.id + "';"))
            {
                item.tipo_desconto = TipoDesconto;
            }

            SetTipoDesconto(TipoDesconto);



        }

        /// <summary>
        /// Leaving the discount field runs the same check as pressing Enter.
        /// </summary>
        private void edtDesconto_LostFocus(object sender, RoutedEventArgs e)
        {
            if (imgOk.Tag.Equals("D"))
                return;

            VerificaDesconto();

        }

        private void edtDesconto_KeyDown(object sender, KeyEventArgs e)
        {
            if (imgOk.Tag.Equals("D"))
                return;

            if (e.Key == Key.Return || e.Key == Key.Return)
                VerificaDesconto();
        }

        /// <summary>
        /// The prompt appears only when the line has a promotional rate and the user cleared the
        /// discount field. Choosing Yes sets the rate to 0 and the type to "SD", in the database
        /// and on the item. CalculaTotal runs after either answer. After No, the rate is still
        /// above zero, so CalculaTotal puts the cleared discount back.
        /// </summary>
        async void VerificaDesconto()
        {
            var item = GridProduto.SelectedItem as classPedidoProdCliente;
            if (item == null) return;


            if (item.prc_desc_promo > 0 && edtDesconto.Value <= 0)
            {
                MessageBoxResult result = System.Windows.MessageBox.Show("Deseja apagar o Desconto Promocional para este Produto?", "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
                switch (result)
                {
                    case MessageBoxResult.Yes:
                        //apaga o desconto_promo --> altera o status do desconto para SD
                        if (await sql.ExcSql(SharedVariables.apps.StrConn, "update pedido_prod_cliente set prc_desc_promo ='0', tipo_desconto ='SD' where id ='" + item.id + "';"))
                        {
                            edtDesconto.Value = 0;
                            item.prc_desc_promo = 0;
                            item.tipo_desconto = "SD";
                            GridProduto.Items.Refresh();
                        }
                        break;

                    case MessageBoxResult.No:
                        //do no stuff
                        break;
                }
            }

            CalculaTotal();
        }

        private void edtValor_LostFocus(object sender, RoutedEventArgs e)
        {
            CalculaTotal();
        }

        private void edtTotal_LostFocus(object sender, RoutedEventArgs e)
        {
            CalculaTotal();
        }

        /// <summary>
        /// Total is quantity times unit value minus discount. A null discount counts as 0, a null
        /// quantity as 1 and a null value as 0. If the line has prc_desc_promo, the discount is
        /// worked out again as a fraction of the gross amount. For example, quantity 3 at 10 with a
        /// rate of 0.1 gives a discount of 3 and a total of 27, whatever was typed in the discount
        /// field.
        /// </summary>
        void CalculaTotal()
        {
            int Qtd = 1;
            var item = GridProduto.SelectedItem as classPedidoProdCliente;
            if (item == null) return;

            // The item check comes first, so with no row selected nothing is changed, even while
            // editing.
            if (imgOk.Tag.Equals("D"))
                return;

            if (edtDesconto.Value == null)
                edtDesconto.Value = 0;

            if (edtQtd.Value == null)
                edtQtd.Value = Qtd;

            decimal ValorTotalProd = (decimal)(edtQtd.Value * (edtValor.Value ?? 0));
            if (item.prc_desc_promo > 0)
            {
                edtDesconto.Value = ValorTotalProd * item.prc_desc_promo;
            }

            edtTotal.Value = ValorTotalProd - edtDesconto.Value;

        }

        /// <summary>
        /// Late orders in phase "2" turn orange and cancelled orders turn pink. The cancelled check
        /// runs second, so it wins when both apply.
        /// </summary>
        private void GridCliente_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            var item = e.Row.DataContext as classOrcamentoPedido;
            if (item == null) return;

            if (item.dias_atrazo > 0 && item.fase_pedido.Equals("2"))
                e.Row.Background = new SolidColorBrush(Color.FromRgb(255, 176, 82));

            if (item.cancelado)
                e.Row.Background = new SolidColorBrush(Color.FromRgb(255, 183, 183));
        }

        /// <summary>
        /// When the date is cleared, SelectedDate.Value throws. The empty catch then skips the
        /// search, and DataINI keeps its old value. The date is stored as an MM/dd/yyyy string for
        /// BuscaPedido.
        /// </summary>
        private void cbxDtInicial_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                DataINI = Aux.FormatData_MMddyyyy(cbxDtInicial.SelectedDate.Value);
                BuscaPedido();
            }
            catch (Exception) { }
        }

        private void cbxDatafinal_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                DataFIM = Aux.FormatData_MMddyyyy(cbxDatafinal.SelectedDate.Value);
                BuscaPedido();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Maps the combo index to the search keyword. An index outside 0–6 leaves TipoBusca as it
        /// was, yet the search still runs.
        /// </summary>
        private void cbxTipoBusca_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbxTipoBusca.SelectedIndex == 0)
            {
                TipoBusca = "DIGITAÇÃO";
            }

            if (cbxTipoBusca.SelectedIndex == 1)
            {
                TipoBusca = "COTAÇÃO";
            }
            else if (cbxTipoBusca.SelectedIndex == 2)
            {
                TipoBusca = "ABERTO";
            }
            else if (cbxTipoBusca.SelectedIndex == 3)
            {
                TipoBusca = "ATRASO";
            }
            else if (cbxTipoBusca.SelectedIndex == 4)
            {
                TipoBusca = "PRODUCAO";
            }
            else if (cbxTipoBusca.SelectedIndex == 5)
            {
                TipoBusca = "ENTREGUE";
            }
            else if (cbxTipoBusca.SelectedIndex == 6)
            {
                TipoBusca = "TODOS";
            }
            BuscaPedido();
        }

        /// <summary>
        /// Orders whose production phase is 3 or 4 cannot change status here. The dialog leaves its
        /// choice in SharedVariables.apps.PedidoClienteTipo: "S" makes the order a sale (tipo 'V',
        /// phase 3), and "N" sets phase 0.
        /// </summary>
        async void mnConfirmaPedido_Click(object sender, RoutedEventArgs e)
        {
            var ItemPedido = GridCliente.SelectedItem as classOrcamentoPedido;
            if (ItemPedido == null) return;

            //verifica se tem alguma ordem de produção
            int FasePCP = await sPedido.VerificaStatusOrdemProducao(SharedVariables.apps.StrConn, ItemPedido.id_pedido);

            if (FasePCP >= 3 && FasePCP < 5) // 3= ordem de produção | 4= solicitada | 5= em aberto, ou seja o pedido pode ter alteração do status.
            {
                System.Windows.MessageBox.Show("Você não pode modificar o Status de um pedido que ja está em produção!", "SSL - Info", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                return;
            }

            var d = new Custom_Dialog.PedidoDialogTipoCad
            {
                Owner = Owner
            };
            d.TipoDialog("ConfimaPedido");

            if (d.ShowDialog() == true)
            {
                // After a confirmed sale, the purchase-order field is shown. If the user agrees,
                // the form goes into edit mode with that field focused and selected, so the number
                // can be typed right away.
                if (SharedVariables.apps.PedidoClienteTipo.Equals("S"))
                {
                    bool Atualizar = false;

                    if (SharedVariables.apps.VersaoWeb)
                    {
                        if (await wOrcamentoPedido.SetaComoVenda(ItemPedido.id_pedido.ToString()))
                            Atualizar = true;
                    }
                    else
                    {
                        if (FazUpdate("update pedido_cliente set tipo='V', fase_pedido ='3' where id_pedido = '" + ItemPedido.id_pedido + "'"))
                            Atualizar = true;
                    }

                    if (Atualizar)
                    {
                        ItemPedido.fase_pedido = "3";
                        ItemPedido.tipo = "V";

                        gridNumOC.Visibility = Visibility.Visible;
                        MessageBoxResult result = System.Windows.MessageBox.Show("Deseja informar o número da Ordem de Compra do Cliente?", "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
                        switch (result)
                        {
                            case MessageBoxResult.Yes:

                                EditarCadastro();
                                edtNOrdeCompra.Focus();
                                edtNOrdeCompra.SelectAll();
                                break;

                            case MessageBoxResult.No:
                                //do no stuff
                                break;
                        }

                    }
                }
                else if (SharedVariables.apps.PedidoClienteTipo.Equals("N"))
                {
                    if (SharedVariables.apps.VersaoWeb)
                    {
                        if (await wOrcamentoPedido.CancelarPedido(ItemPedido.id_pedido.ToString()))
                            ItemPedido.fase_pedido = "0";
                    }
                    else
                    {
                        if (FazUpdate("update pedido_cliente set fase_pedido ='0' where id_pedido = '" + ItemPedido.id_pedido + "'"))
                            ItemPedido.fase_pedido = "0";
                    }

                }

            }
            // The refresh runs even when the dialog was cancelled or the update failed. At that
            // point only rows changed in memory above look different.
            GridCliente.Items.Refresh();
        }

        /// <summary>
        /// Moves the quote to phase "2", awaiting approval. The SQL path also sets tipo to 'O', and
        /// the in-memory row gets only the phase.
        /// </summary>
        async void DfAguradando_Click(object sender, RoutedEventArgs e)
        {
            var ItemPedido = GridCliente.SelectedItem as classOrcamentoPedido;
            if (ItemPedido == null) return;

            MessageBoxResult result = System.Windows.MessageBox.Show("Deseja definir essa cotação como aguardando Aprovação?\r\n\r\n", "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
            switch (result)
            {
                case MessageBoxResult.Yes:
                    if (SharedVariables.apps.VersaoWeb)
                    {
                        if (await wOrcamentoPedido.AguardandoConfimacao(ItemPedido.id_pedido.ToString()))
                            ItemPedido.fase_pedido = "2";
                    }
                    else
                    {
                        if (FazUpdate("update pedido_cliente set tipo='O', fase_pedido ='2' where id_pedido = '" + ItemPedido.id_pedido + "'"))
                        {
                            ItemPedido.fase_pedido = "2";
                        }
                    }
                    break;

                case MessageBoxResult.No:
                    //do no stuff
                    break;
            }
            GridCliente.Items.Refresh();
        }

        /// <summary>
        /// Asks for production without any confirmation. The order goes to phase 4 with fase_pcp 1.
        /// On the SQL path, its product lines are set to fase 2 in a second statement whose result
        /// does not affect Atualizar.
        /// </summary>
        async void mnSolicitaProd_Click(object sender, RoutedEventArgs e)
        {
            var Pedido = GridCliente.SelectedItem as classOrcamentoPedido;
            if (Pedido == null) return;

            bool Atualizar = false;

            if (SharedVariables.apps.VersaoWeb)
            {
                //SolicitaProducao
                if (await wOrcamentoPedido.SolicitaProducao(Pedido.id_pedido.ToString()))
                    Atualizar = true;
            }
            else
            {
                if (FazUpdate("update pedido_cliente set fase_pedido ='4', fase_pcp ='1', tipo='V' where id_pedido = '" + Pedido.id_pedido + "'"))
                {
                    Atualizar = true;
                    //Atualiza os produtos para fase de pedido cliente e não op
                    FazUpdate("update pedido_prod_cliente set fase ='2' where id_pedido = '" + Pedido.id_pedido + "'");
                }
            }

            if (Atualizar)
            {
                Pedido.fase_pedido = "4";
                Pedido.fase_pcp = "1";
                if (sPedido.ListPedidoProduto != null)
                {
                    // In memory, only lines not marked producao_auxiliar are moved to fase "2".
                    // The product-line update on the SQL path has no such filter.
                    foreach (var p in sPedido.ListPedidoProduto.Where(x => x.producao_auxiliar == false))// 1 - aberto | 2 = PCP | 3 = Solicitada PCP | 4 = Ordem de produção gerada | 5 = Entregue
                    {
                        p.fase = "2";
                    }
                }

                System.Windows.MessageBox.Show("A produção foi solicitada com sucesso!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                // After the request, the form is locked: editing is turned off and the tags are
                // set so that saving and adding products are disabled, while adding, editing,
                // cancelling and deleting stay available.
                Habilitar(false);

                imgAddProd.Tag = "D"; //desabilitar
                imgAdd.Tag = "A";
                imgOk.Tag = "D";
                imgEditar.Tag = "A";
                imgCancelar.Tag = "EA";

                imgMnExcluir.Tag = "A";
            }

            GridCliente.Items.Refresh();
            GridProduto.Items.Refresh();
        }

        /// <summary>
        /// Runs one statement on a new, synchronous connection and reports success as a bool.
        /// con.Open is outside the try, so a connection failure throws to the caller instead of
        /// returning false. A failing command sends the statement and exception through
        /// e_email.EnviaErro, shows the exception text, and returns false.
        /// </summary>
        private bool FazUpdate(string UPDATE)
        {
            using (NpgsqlConnection con = new NpgsqlConnection(SharedVariables.apps.StrConn))
            {
                con.Open();

                using (NpgsqlCommand cmd = new NpgsqlCommand(UPDATE, con))
                {
                    try
                    {
                        cmd.ExecuteNonQuery();
                        return true;

                    }
                    catch (Exception ex)
                    {
                        e_email.EnviaErro("OrçamentoPedido - FazUpdate()", UPDATE + "\r\n\r\n" + ex.ToString());
                        System.Windows.MessageBox.Show(ex.ToString());
                        return false;
                    }
                }
            }
        }
        /// <summary>
        /// Opens the help video in the built-in player window. If creating or showing that window
        /// throws, the video address is given to the operating system to open instead.
        /// </summary>
        private void btnAjuda_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                myPlayer media = new myPlayer
                {
                    Owner = Owner
                };
                media.PassaURL("Jf6fyOskdNM");
                media.Show();
            }
            catch (Exception)
            {
                System.Diagnostics.Process.Start(@"https://www.youtube.com/watch?v=Jf6fyOskdNM&t=65s");
            }
        }
    }
}
