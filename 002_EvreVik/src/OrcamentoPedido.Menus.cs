/*
 * Drives the order/quote window's edit mode and its two grid context menus. It switches fields
 * between editable and read-only, changes the phase of an order or its product lines, cancels or
 * deletes lines, and reopens an order for typing. Most actions read the selected row of
 * GridCliente (the order) or GridProduto (a product line). They write the change through
 * wOrcamentoPedido when SharedVariables.apps.VersaoWeb is set, or with a direct Npgsql command
 * otherwise, then copy the change into the in-memory objects and call Items.Refresh.
 * sPedido.ListPedidoProduto is the shared list of lines; display and bulk updates skip the entries
 * flagged producao_auxiliar. The ContextMenuOpening handlers enable or disable menu entries from
 * fase_pedido, fase_pcp, the line phase and the production status returned by
 * VerificaStatusOrdemProducao.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using EvreVik.ViewModel;
using Xceed.Wpf.Toolkit.Primitives;
using static System.Windows.Input.Mouse;
using Util = global::ViewModel.Util;

namespace EvreVik
{
    /// <summary>
    ///     Lógica interna para OrcamentoPedido.xaml
    /// </summary>
    public partial class OrcamentoPedido : Window
    {
        /// <summary>
        /// Switches the header fields and product-entry fields between editable (SimNao true) and
        /// read-only (false). GridCliente is disabled while editing is on, which keeps the selected
        /// order row fixed during the edit.
        /// </summary>
        private void Habilitar(bool SimNao)
        {
            Habilit = SimNao;

            Util.TrocaCor(edtCliente, SimNao);
            Util.TrocaCor(cbxPrazoPag, SimNao);
            Util.TrocaCor(cbxTrans, SimNao);
            Util.TrocaCor(cbxTipFrete, SimNao);
            Util.TrocaCor(edtNOrdeCompra, SimNao);
            Util.TrocaCor(edtObsPedido, SimNao);

            // The icon Tag is "A" when the mode is on and "D" when it is off; every menu icon in
            // this file pairs these two letters with its IsEnabled value.
            imgAddCliente.Tag = SimNao ? "A" : "D";

            GridCliente.IsEnabled = !SimNao;

            cbxTrans.IsReadOnly = !SimNao;
            cbxTipFrete.IsReadOnly = !SimNao;

            edtNOrdeCompra.IsReadOnly = !SimNao;
            edtObsPedido.IsReadOnly = !SimNao;

            // In edit mode ("E") the product fields also depend on the saved phase of the selected
            // order. An order at fase_pedido 3 or higher keeps them locked even when SimNao is
            // true. For example, phase "4" with SimNao true still leaves edtQtd read-only and
            // imgAddProd tagged "D".
            if (InsertOuEdite.Equals("E"))
            {
                var itemCliente = GridCliente.SelectedItem as classOrcamentoPedido;
                // With no selected order the method stops here, so the product fields and
                // cbxPrazoPag keep the read-only state they already had.
                if (itemCliente == null) return;

                if (Aux.StringToInt(itemCliente.fase_pedido) >= 3)
                {
                    Util.TrocaCor(edtCodProd, false);
                    Util.TrocaCor(edtNumItem, false);
                    Util.TrocaCor(edtQtd, false);
                    Util.TrocaCor(btnCalcQtd, false);
                    Util.TrocaCor(edtValor, false);
                    Util.TrocaCor(btnCalcValor, false);
                    Util.TrocaCor(edtDesconto, false);
                    Util.TrocaCor(btnCalcDesconto, false);
                    Util.TrocaCor(cbxDataEntrega, false);

                    // cbxPrazoPag is locked together with the product fields, even though TrocaCor
                    // above received SimNao for it.
                    cbxPrazoPag.IsReadOnly = true;
                    edtQtd.IsReadOnly = true;
                    edtNumItem.IsReadOnly = true;
                    edtValor.IsReadOnly = true;
                    edtDesconto.IsReadOnly = true;

                    imgAddProd.Tag = "D";
                }
                else
                {
                    Util.TrocaCor(edtCodProd, SimNao);
                    Util.TrocaCor(edtNumItem, SimNao);
                    Util.TrocaCor(edtQtd, SimNao);
                    Util.TrocaCor(btnCalcQtd, SimNao);
                    Util.TrocaCor(edtValor, SimNao);
                    Util.TrocaCor(btnCalcValor, SimNao);
                    Util.TrocaCor(edtDesconto, SimNao);
                    Util.TrocaCor(btnCalcDesconto, SimNao);
                    Util.TrocaCor(cbxDataEntrega, SimNao);

                    cbxPrazoPag.IsReadOnly = !SimNao;
                    edtNumItem.IsReadOnly = !SimNao;
                    edtQtd.IsReadOnly = !SimNao;
                    edtValor.IsReadOnly = !SimNao;
                    edtDesconto.IsReadOnly = !SimNao;

                    imgAddProd.Tag = "A";
                }


            }
            else
            {
                // Any InsertOuEdite value other than "E" makes the product fields follow SimNao
                // directly, with no phase check.
                Util.TrocaCor(edtCodProd, SimNao);
                Util.TrocaCor(edtQtd, SimNao);
                Util.TrocaCor(edtNumItem, SimNao);
                Util.TrocaCor(btnCalcQtd, SimNao);
                Util.TrocaCor(edtValor, SimNao);
                Util.TrocaCor(btnCalcValor, SimNao);
                Util.TrocaCor(edtDesconto, SimNao);
                Util.TrocaCor(btnCalcDesconto, SimNao);
                Util.TrocaCor(cbxDataEntrega, SimNao);

                cbxPrazoPag.IsReadOnly = !SimNao;
                edtNumItem.IsReadOnly = !SimNao;
                edtQtd.IsReadOnly = !SimNao;
                edtValor.IsReadOnly = !SimNao;
                edtDesconto.IsReadOnly = !SimNao;

                imgAddProd.Tag = "A";
            }
        }


        private void cbxPrazoPag_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }




        /// <summary>
        /// Opens the payment-term dialog and, when it returns true, reloads the combo from
        /// s_Prazo.ListaPrazo. It then reselects the previously chosen term by matching id, not
        /// reference, against s_Prazo.ListPrazo.
        /// </summary>
        private async void btnAddPrazo_Click(object sender, RoutedEventArgs e)
        {
            // Lista keeps the selection made before the dialog, so it is still available after
            // ItemsSource is replaced.
            Lista = new List<object>();
            Lista.Add(cbxPrazoPag.SelectedItem);
            // The dialog is owned by this window's own Owner, not by this window.
            var CadPrazoPagamento = new cadPrazoPagamento {Owner = Owner};
            if (CadPrazoPagamento.ShowDialog() == true)
                cbxPrazoPag.ItemsSource = await s_Prazo.ListaPrazo(SharedVariables.apps.StrConn);
            // This loop runs whether or not the dialog was accepted. A null previous selection
            // matches nothing because of the null check.
            foreach (var p in s_Prazo.ListPrazo)
            foreach (classPrazoPagamento item in Lista)
                if (item != null)
                    if (p.id == item.id)
                        cbxPrazoPag.SelectedItem = p;
        }

        /// <summary>
        /// Copies the chosen carrier's id_clifor into id_transp and its razaosocial into
        /// SharedVariables.apps.transportador. With no selection, id_transp becomes 0 and
        /// transportador keeps its old value.
        /// </summary>
        private void cbxTrans_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Lista = new List<object>();
            Lista.Add(cbxTrans.SelectedItem);

            foreach (classListClifor item in Lista)
            {
                id_transp = 0;
                if (item != null)
                {
                    id_transp = item.id_clifor;
                    SharedVariables.apps.transportador = item.razaosocial;
                    break;
                }
            }
        }





        /// <summary>
        /// Reopens an order or quote for typing. It refuses while production is running, asks for
        /// confirmation, and sets pedido_cliente to fase_pedido 1 and fase_pcp 5. It then resets
        /// the product lines in the database and recomputes their in-memory phase from the
        /// delivered quantity.
        /// </summary>
        private async void MnDigitacao_Click(object sender, RoutedEventArgs e)
        {

            var seleçao = GridCliente.SelectedItem;
            var Pedido = seleçao as classOrcamentoPedido;
            if (Pedido == null) return;

            // A production status of 3 or 4 blocks the action. Status 5, which this method itself
            // writes, does not block it, so an order reopened earlier can be reopened again.
            var FasePCP = await sPedido.VerificaStatusOrdemProducao(SharedVariables.apps.StrConn, Pedido.id_pedido);
            if (FasePCP >= 3 && FasePCP < 5)
            {
                MessageBox.Show("Não é possível colocar em digitação um pedido que já foi iniciado a produção!", "SSL Info",
                    MessageBoxButton.OK, MessageBoxImage.Information);
                return;

            }


            var Msg = "";
            // For a tipo other than "V" or "O", Msg stays empty and the confirmation box shows no
            // text.
            if (Pedido.tipo.Equals("V"))
                Msg = "Deseja colocar esse Pedido de Venda em digitação?\r\n\r\n" + Pedido.id_pedido.ToString("00000") +
                      " - " + Pedido.razaosocial;
            else if (Pedido.tipo.Equals("O"))
                Msg = "Deseja colocar esse Orçamento em digitação?\r\n\r\n" + Pedido.id_pedido.ToString("00000") + " - " +
                      Pedido.razaosocial;

            var result = MessageBox.Show(Msg, "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
            switch (result)
            {
                case MessageBoxResult.Yes:


                    // The grid row is set to phase "1" right after this call, whatever ExcSql
                    // returns.
                    await sql.ExcSql(SharedVariables.apps.StrConn,
                        "update pedido_cliente set fase_pedido ='1', fase_pcp = '5' where id_pedido = '" +
                        Pedido.id_pedido + "'"); //prepara para ser editado

                    Pedido.fase_pedido = "1";
                    GridCliente.Items.Refresh();

                    if (SharedVariables.apps.VersaoWeb)
                    {
                        if (await wOrcamentoPedido.ColocarEmDigitacaoProduto(Pedido.id_pedido.ToString()))
                        {
                            // Each non-auxiliary line gets its phase from its delivered quantity:
                            // partly delivered gives "3", fully delivered gives "4", nothing
                            // delivered gives "1". For example, with qtd 10, qtd_entregue 4 gives
                            // "3", 10 gives "4" and 0 gives "1". A negative qtd_entregue leaves
                            // the phase unchanged.
                            foreach (var p in sPedido.ListPedidoProduto.Where(x => !x.producao_auxiliar))
                            {
                                if (p.qtd_entregue > 0 && p.qtd_entregue < p.qtd)
                                    p.fase = "3";

                                if (p.qtd_entregue >= p.qtd)
                                    p.fase = "4";

                                if (p.qtd_entregue == 0)
                                    p.fase = "1";
                            }

                            GridProduto.Items.Refresh();
                        }
                        
                    }
                    else
                    {
                        using (var Conex1 = new Npgsql.NpgsqlConnection(SharedVariables.apps.StrConn))
                        {
                            Conex1.Open();
                            var UPDATE = "update pedido_prod_cliente set fase ='1' where id_pedido = '" + Pedido.id_pedido +
                                         "'"; //prepara para ser editado
                            using (var pgCom = new Npgsql.NpgsqlCommand(UPDATE, Conex1))
                            {
                                try
                                {
                                    pgCom.ExecuteNonQuery();
                                    if (sPedido.ListPedidoProduto != null)
                                    {
                                        foreach (var p in sPedido.ListPedidoProduto.Where(x => !x.producao_auxiliar))
                                        {
                                            if (p.qtd_entregue > 0 && p.qtd_entregue < p.qtd)
                                                p.fase = "3";

                                            if (p.qtd_entregue >= p.qtd)
                                                p.fase = "4";

                                            if (p.qtd_entregue == 0)
                                                p.fase = "1";
                                        }
                                    }

                                    GridProduto.Items.Refresh();
                                }
                                catch (Exception Erro)
                                {
                                    e_email.EnviaErro("OrçamentoPedido - dfDigitacao_Click()", Erro.ToString());
                                    MessageBox.Show(Erro.ToString());
                                }
                            }
                        }
                    }
                    break;
                case MessageBoxResult.No:
                    break;
            }
        }


        /// <summary>
        /// Marks the order as sent. It moves the order to phase 6 through TrocadeFase, then sets
        /// every non-auxiliary, non-cancelled line to fully delivered with fase '4'. The order row
        /// shows "6" whatever TrocadeFase returns; the lines change in memory only when the batch
        /// update succeeds.
        /// </summary>
        private async void dfEnviado_Click(object sender, RoutedEventArgs e)
        {
            var seleçao = GridCliente.SelectedItem;
            var ItemPedido = seleçao as classOrcamentoPedido;
            if (ItemPedido == null) return;


            var result = MessageBox.Show(
                ItemPedido.id_pedido.ToString("00000") + " - " + ItemPedido.razaosocial +
                "\r\n\r\nDeseja definir esse pedido como já enviado ao cliente? Todos os itens serão definidos como entregue!",
                "SSL - Info", MessageBoxButton.YesNo,
                MessageBoxImage.Question);

            switch (result)
            {
                case MessageBoxResult.Yes:
                    await TrocadeFase(ItemPedido.id_pedido, 6);

                    var SQL = "";
                    // The per-line statements are joined with ';' into one string and sent in a
                    // single ExcSql call. With two lines, for example, two update statements run
                    // in one round trip.
                    foreach (var p in sPedido.ListPedidoProduto.Where(x => !x.producao_auxiliar))
                    {
                        SQL +=
                            "update pedido_prod_cliente set qtd_entregue = qtd, fase ='4', cancelado_pedido ='F' where id = '" +
                            p.id + "' and cancelado_pedido <> 'T';";
                    }
                    if (await update(SQL))
                    {
                        foreach (var p in sPedido.ListPedidoProduto.Where(x => !x.producao_auxiliar))
                        {
                            p.fase = "4";
                            p.qtd_entregue = p.qtd;
                        }
                    }

                    ItemPedido.fase_pedido = "6";
                    GridCliente.Items.Refresh();
                    GridProduto.Items.Refresh();

                    break;
                case MessageBoxResult.No:
                    break;
            }
        }




        /// <summary>
        /// Runs the statement through sql.ExcSql, refreshes GridProduto only when it reports
        /// success, and returns that result.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> update(string UPDATE)
        {

            if (await sql.ExcSql(SharedVariables.apps.StrConn, UPDATE))
            {
                GridProduto.Items.Refresh();
                return true;
            }
            return false;

        }



        /// <summary>
        /// Moves the order to phase 3 and copies that into the row. The row shows "3" whatever
        /// TrocadeFase returns.
        /// </summary>
        private async void dfEntParcial_Click(object sender, RoutedEventArgs e)
        {
            var seleçao = GridCliente.SelectedItem;
            var Item = seleçao as classOrcamentoPedido;
            if (Item == null) return;

            await TrocadeFase(Item.id_pedido, 3);

            Item.fase_pedido = "3";
            GridCliente.Items.Refresh();
        }



        /// <summary>
        /// Writes a new fase_pedido for one order. It uses the web call when VersaoWeb is set and a
        /// direct update otherwise. It returns true on success; on a failed update it returns false
        /// after the error has been sent to e_email.EnviaErro and shown.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> TrocadeFase(int id_pedido, int Fase)
        {
            if (SharedVariables.apps.VersaoWeb)
            {
                return await wOrcamentoPedido.TrocaDeFase(id_pedido.ToString(), Fase.ToString());
            }
            else
            {
                using (var Conex1 = new Npgsql.NpgsqlConnection(SharedVariables.apps.StrConn))
                {
                    Conex1.Open();
                    var UPDATE = "update pedido_cliente set fase_pedido ='" + Fase + "' where id_pedido = '" +
                                 id_pedido + "'";
                    using (var pgCom = new Npgsql.NpgsqlCommand(UPDATE, Conex1))
                        try
                        {
                            pgCom.ExecuteNonQuery();
                            return true;
                        }
                        catch (Exception Erro)
                        {
                            // The report passes the failing SQL text ahead of the exception text.
                            e_email.EnviaErro("OrçamentoPedido - TrocadeFase()", UPDATE + "\r\n\r\n" + Erro);
                            MessageBox.Show(Erro.ToString());
                        }
                }
            }

            return false;
        }



        /// <summary>
        /// Hands the selected line's product id to the product form through
        /// SharedVariables.apps.id_produto; AbreCadastro reads that value and then resets it to 0.
        /// </summary>
        private void CadProduto_Click(object sender, RoutedEventArgs e)
        {
            var seleçao = GridProduto.SelectedItem;
            var it = seleçao as classPedidoProdCliente;
            if (it == null) return;
            SharedVariables.apps.id_produto = it.id_prod;
            AbreCadastro();
        }




        /// <summary>
        /// Opens the product form and, when it returns true, reloads myFoto for the product id held
        /// in id_produto. The id is copied to a local first because id_produto is reset to 0 right
        /// after the thread starts. The queued delegate runs later, so without the copy it would
        /// read 0.
        /// </summary>
        private void AbreCadastro()
        {
            var CadPro = new cad_produto { Owner = Owner };
            if (CadPro.ShowDialog() == true)
            {
                var id_prod = SharedVariables.apps.id_produto;
                // The background thread only queues a delegate on the application dispatcher, so
                // the photo load and the LoaderImage2 changes still run on the UI thread.
                new System.Threading.Thread(delegate ()
                {
                    System.Threading.Thread.CurrentThread.IsBackground = true;

                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(async delegate ()
                    {
                        LoaderImage2.Visibility = Visibility.Visible;

                        myFoto.Source = await auxFoto.SelectFoto(id_prod, SharedVariables.apps.StrConn);
                        // When SelectFoto returns no image, myFoto shows a packaged image resource
                        // instead.
                        if (myFoto.Source == null)
                        {
                            myFoto.Source = new BitmapImage(new Uri("/Icons;component/ImagensComum/semfoto.png",
                                UriKind.RelativeOrAbsolute));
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
        /// Cancels one product line by setting cancelado_pedido to 'T' and fase to '0', through the
        /// web call or a direct update. The item is changed in memory only after the write
        /// succeeds. No confirmation is asked, unlike the delete below.
        /// </summary>
        private async void mnCancelar_Click(object sender, RoutedEventArgs e)
        {
            var seleçao = GridProduto.SelectedItem;
            var item = seleçao as classPedidoProdCliente;
            if (item == null) return;

            if (SharedVariables.apps.VersaoWeb)
            {
                if (await wOrcamentoPedido.CancelarItemPedido(item.id.ToString()))
                {
                    item.cancelado_pedido = true;
                    item.fase = "0";
                    GridProduto.Items.Refresh();
                }

            }
            else
            {
                using (var Conex1 = new Npgsql.NpgsqlConnection(SharedVariables.apps.StrConn))
                {
                    Conex1.Open();
                    var UPDATE = "update pedido_prod_cliente set cancelado_pedido ='T', fase='0' where id = '" + item.id +
                                 "'";
                    using (var pgCom = new Npgsql.NpgsqlCommand(UPDATE, Conex1))
                        try
                        {
                            pgCom.ExecuteNonQuery();
                            item.cancelado_pedido = true;
                            item.fase = "0";
                            GridProduto.Items.Refresh();
                        }
                        catch (Exception Erro)
                        {
                            e_email.EnviaErro("OrçamentoPedido - mnCancelar_Click()", UPDATE + "\r\n\r\n" + Erro);
                            MessageBox.Show(Erro.ToString());
                        }
                }
            }
        }

        /// <summary>
        /// Deletes one product line after confirmation. Atualizar records whether the web or SQL
        /// delete succeeded, and only then is the item removed from sPedido.ListPedidoProduto and
        /// the grid rebound.
        /// </summary>
        private async void mnExcluir_Click(object sender, RoutedEventArgs e)
        {
            var seleçao = GridProduto.SelectedItem;
            var item = seleçao as classPedidoProdCliente;
            if (item == null) return;

            var result = MessageBox.Show(
                "Deseja excluir este Produto:\r\n\r\n" + item.codigo + " - " + item.descricao + "\r\n",
                "SSL - Info", MessageBoxButton.YesNo,
                MessageBoxImage.Question);

            switch (result)
            {
                case MessageBoxResult.Yes:
                    var Atualizar = false;
                    if (SharedVariables.apps.VersaoWeb)
                    {
                        if (await wOrcamentoPedido.DeletarProdutoCliente(item.id.ToString())) Atualizar = true;
                        else Atualizar = false;
                    }
                    else
                    {
                        using (var Conex1 = new Npgsql.NpgsqlConnection(SharedVariables.apps.StrConn))
                        {
                            Conex1.Open();
                            var UPDATE = "delete from pedido_prod_cliente where id = '" + item.id + "'";
                            using (var pgCom = new Npgsql.NpgsqlCommand(UPDATE, Conex1))
                                try
                                {
                                    pgCom.ExecuteNonQuery();
                                    Atualizar = true;
                                }
                                catch (Exception Erro)
                                {
                                    e_email.EnviaErro("OrçamentoPedido - mnExcluir_Click()", UPDATE + "\r\n\r\n" + Erro);
                                    Atualizar = false;
                                    MessageBox.Show(Erro.ToString());
                                }
                        }
                    }

                    if (Atualizar)
                    {
                        sPedido.ListPedidoProduto.Remove(item);
                        // ItemsSource is set to a fresh filtered query over the list, so
                        // auxiliary-production lines stay hidden. Where is deferred, so each
                        // refresh re-reads the current list.
                        GridProduto.ItemsSource = sPedido.ListPedidoProduto.Where(x => !x.producao_auxiliar);
                        GridProduto.Items.Refresh();
                    }

                    break;
                case MessageBoxResult.No:
                    break;
            }
        }





        /// <summary>
        /// Sets up the product menu. The menu is hidden unless both an order and a line are
        /// selected. Otherwise delete is allowed when the line phase converts to 1 or less, and
        /// cancel is allowed from phase 2 on, except phase 3. For example, line "2" allows cancel
        /// only and line "3" allows neither. Line "4" allows cancel, plus delete when the order is
        /// in typing (fase_pedido "1").
        /// </summary>
        private void GridProduto_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            var ItemCliente = GridCliente.SelectedItem as classOrcamentoPedido;

            if (ItemCliente == null)
            {
                gridMenuProd.Visibility = Visibility.Hidden;
            }
            else
            {
                var ItemProduto = GridProduto.SelectedItem as classPedidoProdCliente;
                if (ItemProduto == null)
                {
                    gridMenuProd.Visibility = Visibility.Hidden;
                }
                else
                {
                    try
                    {
                        gridMenuProd.Visibility = Visibility.Visible;
                        MnCopiar.Visibility = Visibility.Visible;
                        // The copy entry's header names the current column in title case; a header
                        // "código" becomes "Copiar Código...". Any exception while reading the
                        // column hides the copy entry.
                        if (GridProduto.CurrentCell.Column != null)
                        {

                            var COLUNA = GridProduto.CurrentCell.Column.Header.ToString();
                            var cultureInfo = System.Threading.Thread.CurrentThread.CurrentCulture;
                            var textInfo = cultureInfo.TextInfo;
                            MnCopiar.Header = "Copiar " + textInfo.ToTitleCase(COLUNA) + "...";
                        }
                    }
                    catch (Exception)
                    {
                        MnCopiar.Visibility = Visibility.Hidden;
                    }

                    if (Aux.StringToInt(ItemProduto.fase) > 1)
                    {
                        mnExcluir.IsEnabled = false;
                        imgExcProd.Tag = "D";

                        if (ItemProduto.fase.Equals("0"))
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
                    else
                    {
                        mnExcluir.IsEnabled = true;
                        mnCancelar.IsEnabled = false;
                        imgExcProd.Tag = "A";
                        imgCacelProd.Tag = "D";
                    }

                    if (Aux.StringToInt(ItemProduto.fase) == 3)
                    {
                        mnCancelar.IsEnabled = false;
                        imgCacelProd.Tag = "D";
                    }

                    if (ItemCliente.fase_pedido.Equals("1"))
                    {

                        if (ItemProduto.fase.Equals("4"))
                        {
                            mnExcluir.IsEnabled = true;
                            imgExcProd.Tag = "A";
                        }
                    }

                    // mnCriarNFeProd is shown when at least one line in the whole list, auxiliary
                    // lines included, has Check "T".
                    if (sPedido.ListPedidoProduto.Where(x => x.Check.Equals("T")).Count() > 0)
                    {
                        mnCriarNFeProd.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        mnCriarNFeProd.Visibility = Visibility.Hidden;
                    }
                }
            }
        }

        /// <summary>
        /// Depth-first search of the visual tree for the first element of type T. When childName is
        /// non-empty, the element must also have that Name. It returns null when parent is null or
        /// nothing matches. An element of type T with a different name is passed over, and the
        /// search does not look inside it.
        /// </summary>
        public static T FindVisualChild<T>(DependencyObject parent, string childName) where T : DependencyObject
        {
            if (parent == null) return null;

            var foundChild = default(T);

            var childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (var i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);

                var ourChild = child as T;
                if (ourChild == null)
                {
                    foundChild = FindVisualChild<T>(child, childName);
                    if (foundChild != null) break;
                }
                else if (!string.IsNullOrEmpty(childName))
                {
                    var frameworkElement = child as FrameworkElement;
                    if (frameworkElement != null && frameworkElement.Name == childName)
                    {
                        foundChild = (T)child;
                        break;
                    }
                }
                else
                {
                    foundChild = (T)child;
                    break;
                }
            }

            return foundChild;
        }


        /// <summary>
        /// Sets up the order menu. The handler awaits VerificaStatusOrdemProducao, so the menu can
        /// open with its previous entry states, and those states change once the status arrives.
        /// </summary>
        private async void GridCliente_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {

            var seleçao = GridCliente.SelectedItem;
            var Pedido = seleçao as classOrcamentoPedido;
            if (Pedido == null)
            {
                gridMenuOrdem.Visibility = Visibility.Hidden;
                return;
            }
            try
            {
                var COLUNA = "";
                gridMenuOrdem.Visibility = Visibility.Visible;
                mnCopiarPedido.Visibility = Visibility.Visible;
                if (GridCliente.CurrentCell.Column != null)
                {
                    COLUNA = GridCliente.CurrentCell.Column.Header.ToString();
                    var cultureInfo = System.Threading.Thread.CurrentThread.CurrentCulture;
                    var textInfo = cultureInfo.TextInfo;
                    mnCopiarPedido.Header = "Copiar " + textInfo.ToTitleCase(COLUNA) + "...";
                }

            }
            catch (Exception)
            {
                mnCopiarPedido.Visibility = Visibility.Hidden;
            }


            var FasePCP = await sPedido.VerificaStatusOrdemProducao(SharedVariables.apps.StrConn, Pedido.id_pedido);
            // While production is running (status 3 or 4), five entries are disabled and the
            // method returns, skipping every rule below.
            if (FasePCP >= 3 && FasePCP < 5)
            {

                mnConfirmaPedido.IsEnabled = false;
                imgConfPedido.Tag = "D";

                mnSolicitaProd.IsEnabled = false;
                imgSolicitaProd.Tag = "D";

                mnExcluirOrdem.IsEnabled = false;
                imgMnExcluir.Tag = "D";

                MnDigitacao.IsEnabled = false;
                imgMDigitacao.Tag = "D";

                dfAguradando.IsEnabled = false;
                imgMAguradando.Tag = "D";

                return;
            }


            // Otherwise the status-change entry starts enabled, and dfAguradando is enabled only
            // for an order at phase 1.
            mnConfirmaPedido.IsEnabled = true;
            imgConfPedido.Tag = "A";
            var ckFase = Aux.StringToInt(Pedido.fase_pedido);
            if (ckFase == 1)
            {
                dfAguradando.IsEnabled = true;
                imgMAguradando.Tag = "A";
            }
            else
            {
                dfAguradando.IsEnabled = false;
                imgMAguradando.Tag = "D";
            }

            // The saved fase_pcp is checked separately from the fresh status. A value of 3 or 4
            // there disables typing, and mnExcluirOrdem keeps whatever state it had before.
            var ckFasepcp = Aux.StringToInt(Pedido.fase_pcp);
            if (ckFasepcp >= 3 && ckFasepcp < 5)
            {
                MnDigitacao.IsEnabled = false;
                imgMDigitacao.Tag = "D";
            }
            else
            {
                MnDigitacao.IsEnabled = true;
                imgMDigitacao.Tag = "A";
                mnExcluirOrdem.IsEnabled = true;
                imgMnExcluir.Tag = "A";
            }

            var ckFases = Aux.StringToInt(Pedido.fase_pedido);
            // Requesting production is disabled from phase 4 on unless the order is cancelled. For
            // example, phase 4 not cancelled disables it, phase 4 cancelled enables it, and phase
            // 2 enables it.
            if (ckFases >= 4 && !Pedido.cancelado)
            {
                imgSolicitaProd.Tag = "D";
                mnSolicitaProd.IsEnabled = false;
            }
            else
            {
                imgSolicitaProd.Tag = "A";
                mnSolicitaProd.IsEnabled = true;
            }

            // At phase 3 or higher the entry is worded for an order; below that, for a quote.
            if (Aux.StringToInt(Pedido.fase_pedido) >= 3)
            {
                mnConfirmaPedido.Header = "Mudar Status do Pedido";
            }
            else
            {
                mnConfirmaPedido.Header = "Mudar Status do Orçamento";
            }

            // Phase 6, the value dfEnviado_Click writes, disables the status-change entry.
            if (Aux.StringToInt(Pedido.fase_pedido) == 6)
            {
                mnConfirmaPedido.IsEnabled = false;
                imgConfPedido.Tag = "D";
            }


        }



    }
}
