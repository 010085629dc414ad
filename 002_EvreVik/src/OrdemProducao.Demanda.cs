/*
 * Implements the production-order demand workflow for the order selected in GridCliente.
 * mnGerarDemanda_Click loads the order's products into s_pedido.ListPedidoProduto. If any product
 * has stock, the user first picks how much stock to use (clamped by QtdUsar_LostFocus and applied
 * by BtnOkEscolha_Click); otherwise the code goes straight to IniciarDemanda. IniciarDemanda moves
 * the order to PCP phase 3, runs GerarDemanda, then marks the products phase 2. GerarDemanda
 * writes produto_demanda and aux_ordem_pcp rows, reserves finished-product stock and moves stock
 * into type 2. FINALIZAR_PRODUCAO later posts production entries, takes stock back out of type 2
 * and reverses reservations.
 */
using Microsoft.Reporting.WinForms;
using Selects;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Imaging;
using System.Linq;
using System.Printing;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using ViewModel;

namespace EvreVik
{
    /// <summary>
    /// Interação lógica para ordem_producao.xam
    /// </summary>
    public partial class OrdemProducao : System.Windows.Window
    {
        /// <summary>
        /// Entry point for generating demand. It returns silently without a selected order, and it
        /// is blocked when Aux.RedeWifi() is true, this machine is not the server (heServidor) and
        /// Trabalha_Wifi is off. After confirmation it either opens the stock-choice panel or
        /// starts the demand directly.
        /// </summary>
        private async void mnGerarDemanda_Click(object sender, RoutedEventArgs e)
        {
            var item = GridCliente.SelectedItem;

            var ItemPedido = item as ViewModel.classOrcamentoPedido;

            if (ItemPedido == null) return;

            // All three conditions must hold for the block: a Wi-Fi client with Trabalha_Wifi set,
            // or the server machine, may proceed.
            if (Aux.RedeWifi() && !SharedVariables.apps.heServidor && !Trabalha_Wifi)
            {
                MessageBox.Show("Não é possível gerar a Demanda em uma rede WI-FI! Conecte seu computador em uma rede com Cabo...", "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            MessageBoxResult result = MessageBox.Show("Deseja gerar uma demanda para o pedido:\r\n\r\n" +
            "Nº " + ItemPedido.id_pedido.ToString("00000") + " - " + ItemPedido.razaosocial + "?", "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
            switch (result)
            {
                case MessageBoxResult.Yes:
                    int CountItens = 0;
                    CarregaProgresBar.Visibility = Visibility.Visible;
                    // Fills s_pedido.ListPedidoProduto for this order, and the filters below read
                    // that list. The progress bar shown just before stays visible until
                    // GerarDemanda finishes or the choice panel is cancelled.
                    await s_pedido.ListaPedidoProduto(SharedVariables.apps.StrConn, ItemPedido.id_pedido,0);

                    // The choice list offers only products that have stock, are not cancelled in
                    // the order and are not in product phase "5".
                    listEscolhaProduzir.ItemsSource = s_pedido.ListPedidoProduto.Where(x => x.em_estoq > 0 && x.cancelado_ordem == false && !x.fase_pcp_prod.Equals("5"));

                    // The count ignores stock, so an order whose remaining products all lack stock
                    // still proceeds. It stops only when every product is cancelled or already in
                    // phase "5".
                    CountItens = s_pedido.ListPedidoProduto.Where(x => x.cancelado_ordem == false && !x.fase_pcp_prod.Equals("5")).Count();

                    if(CountItens == 0)
                    {
                        MessageBox.Show("Essa Ordem de Produção não possui nenhum produto para gerar demanda!", "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                        CarregaProgresBar.Visibility = Visibility.Hidden;
                        return;
                    }

                    // This loops over every product, not just the filtered ones. A single product
                    // with em_estoq > 0 shows the choice panel, and then IniciarDemanda waits for
                    // BtnOkEscolha_Click. The in-memory cancel flags are cleared after the count
                    // above has been taken.
                    foreach (var x in s_pedido.ListPedidoProduto)
                    {
                        if (x.em_estoq > 0)
                            gridEscolhaQtdProduzir.Visibility = Visibility.Visible;
                        if (x.cancelado_ordem)
                            x.cancelado_ordem = false;
                    }

                    // When the panel was not made visible, no stock choice is needed, so the
                    // demand is generated now with each product's existing produzir values.
                    if (!gridEscolhaQtdProduzir.IsVisible)
                    {
                        await IniciarDemanda();
                    }

                    // For a cancelled order, this clears cancelado_ordem on all of its product
                    // rows in the database. It mirrors the in-memory reset done in the loop above.
                    if(ItemPedido.cancelado)
                    {
                        await Update.ExcSql(SharedVariables.apps.StrConn, "update pedido_prod_cliente set cancelado_ordem = false where id_pedido ='" + ItemPedido.id_pedido.ToString() + "'");
                    }


                    GridProduto.Items.Refresh();
                    break;
                case MessageBoxResult.No:
                    break;
            }
        }

        /// <summary>
        /// Starts the demand in three steps. It sets the order to fase_pcp '3', regenerates the
        /// demand, then sets every product row to fase_pcp_prod '2'. GerarDemanda and the product
        /// update run only if the first update succeeds. The method returns false only when no
        /// order is selected, and true otherwise, including when an update fails.
        /// </summary>
        private async Task<bool> IniciarDemanda()
        {
            var item = GridCliente.SelectedItem;

            var ItemPedido = item as ViewModel.classOrcamentoPedido;

            if (ItemPedido == null) return false;

            if(await Update.ExcSql(SharedVariables.apps.StrConn, "update pedido_cliente set fase_pcp ='3' where id_pedido = '" + ItemPedido.id_pedido.ToString() + "'"))
            {
                // The in-memory order row is updated to match, so GridCliente shows phase 3 after
                // the refresh at the end without a reload.
                ItemPedido.fase_pcp = "3";
                // The product list is reloaded before GerarDemanda, which iterates
                // s_pedido.ListPedidoProduto and reads each product's produzir.
                GridProduto.ItemsSource = await s_pedido.ListaPedidoProduto(SharedVariables.apps.StrConn, ItemPedido.id_pedido,0);
                await GerarDemanda(ItemPedido.id_pedido);
                // This update covers every product row of the order, and the loop below mirrors it
                // onto every item in the list.
                if (await Update.ExcSql(SharedVariables.apps.StrConn, "update pedido_prod_cliente set fase_pcp_prod ='2' where id_pedido = '" + ItemPedido.id_pedido.ToString() + "'"))
                {
                    foreach (var x in s_pedido.ListPedidoProduto)
                    {
                        x.fase_pcp_prod = "2";
                    }
                    GridProduto.Items.Refresh();
                }


            }

            GridCliente.Items.Refresh();
            return true;
        }

        /// <summary>
        /// Applies the user's stock choices, then starts the demand. For each product with
        /// usar_estoque &gt; 0, produzir becomes qtd minus usar_estoque. For example, qtd 10 with
        /// usar_estoque 4 gives produzir 6. The chosen amount is saved and reserved. Products
        /// without a choice produce their full qtd and have usar_estoque reset to 0.
        /// </summary>
        private async void BtnOkEscolha_Click(object sender, RoutedEventArgs e)
        {
            var item = GridCliente.SelectedItem;

            var ItemPedido = item as ViewModel.classOrcamentoPedido;

            if (ItemPedido == null) return;

            foreach (var x in s_pedido.ListPedidoProduto)
            {
                if (x.usar_estoque > 0)
                {
                    x.produzir = x.qtd - x.usar_estoque;
                    // The decimal is written with its comma turned into a dot. For example, 2,5 is
                    // stored as '2.5'.
                    await Update.ExcSql(SharedVariables.apps.StrConn, "update pedido_prod_cliente set usar_estoque ='" + x.usar_estoque.ToString().Replace(",", ".") + "' where id ='" + x.id.ToString() + "'");
                    // The reservation passes the product's producao_auxiliar flag. em_estoq is
                    // lowered in memory only when the reservation succeeds. The usar_estoque
                    // update above is not conditional on it.
                    if (await inEstoque.InsertEstoqueReservadosOrdem(SharedVariables.apps.StrConn, x.ax_padrao, x.id_prod, x.usar_estoque, SharedVariables.apps.id_user, x.id_pedido, x.producao_auxiliar))
                    {
                        x.em_estoq = x.em_estoq - x.usar_estoque;
                    }
                    
                }
                else
                {
                    x.produzir = x.qtd;
                    await Update.ExcSql(SharedVariables.apps.StrConn, "update pedido_prod_cliente set usar_estoque ='0' where id ='" + x.id.ToString() + "'");
                }
            }

            // This runs after every product has its produzir set, because GerarDemanda computes
            // the demand quantities from produzir.
            await IniciarDemanda();

            GridProduto.ItemsSource = s_pedido.ListPedidoProduto;

            gridEscolhaQtdProduzir.Visibility = Visibility.Hidden;
            GridCliente.Items.Refresh();
            GridProduto.Items.Refresh();
        }

        /// <summary>
        /// Closing the choice panel also hides the progress bar left visible by
        /// mnGerarDemanda_Click. No demand is generated and nothing is written.
        /// </summary>
        private void BtnCancelEscolha_Click(object sender, RoutedEventArgs e)
        {
            gridEscolhaQtdProduzir.Visibility = Visibility.Hidden;
            CarregaProgresBar.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Clamps the typed stock quantity when the box loses focus. It expects the original source
        /// to be a TextBox whose DataContext is a classPedidoProdCliente row.
        /// </summary>
        private void QtdUsar_LostFocus(object sender, RoutedEventArgs e)
        {

            var tex = (TextBox)e.OriginalSource;
            var item = tex.DataContext as ViewModel.classPedidoProdCliente;

            // The stock limit is checked first, and the clamp also respects qtd. For example, with
            // em_estoq 8, qtd 5 and a typed 9, usar_estoque becomes 5. With em_estoq 8, qtd 12 and
            // a typed 9, it becomes 8.
            if(item.usar_estoque > item.em_estoq)
            {
                item.usar_estoque = Math.Min(item.em_estoq, item.qtd);
                MessageBox.Show("A quantidade informada é maior que a quantidade em estoque!", "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                listEscolhaProduzir.Items.Refresh();
            }
            else if(item.usar_estoque > item.qtd)
            {
                item.usar_estoque = item.qtd;
                MessageBox.Show("A quantidade informada é maior que a quantidade solicitada na Ordem de Produção!", "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                listEscolhaProduzir.Items.Refresh();
            }           
        }

        private void QtdUsar_MouseWheel(object sender, MouseWheelEventArgs e)
        {
        }

        /// <summary>
        /// Builds the order's demand in three passes. First, finished-product children (ax_padrao
        /// 3) of finished products are reserved from stock or queued as complementary production.
        /// Second, each product's structure, or the product itself when it has no structure, is
        /// written to produto_demanda. Third, stock-controlled demand is moved out of its stock
        /// type and into type 2. Most write failures in the last two passes are logged through
        /// SQLite.InsertLogErroOP.
        /// </summary>
        private async Task GerarDemanda(int id_pedido)
        {
            ViewModel.Composicao op = new ViewModel.Composicao();
            ViewModel.SubProdutoAProduzir spp = new ViewModel.SubProdutoAProduzir();

            // Only products being produced take part (produzir not 0). Their level-1 children are
            // read with the order id, and only children that are themselves ax_padrao 3 are
            // handled.
            foreach (var p in s_pedido.ListPedidoProduto.Where(p => p.ax_padrao == 3)) // verificando PA
            {
                if (p.produzir != 0)
                {
                    var ProdAcabado = await spp.Nivel_1(SharedVariables.apps.StrConn, p.id_prod, true,p.id_pedido);
                    if (ProdAcabado != null)
                    {
                        foreach (var c in ProdAcabado.Where(c => c.ax_padrao == 3).ToList())
                        {
                            // The required child quantity is produzir times the child's per-unit
                            // qtd, with the ordered qtd used instead when that product is 0. For
                            // example, produzir 5 with c.qtd 2 gives vQtd 10.
                            decimal vQtd = p.produzir * c.qtd;
                            if (vQtd == 0)
                            {
                                vQtd = p.qtd * c.qtd;
                            }

                            // This is the branch where the need meets or exceeds the child's
                            // finished stock. The shortfall is qtd_produzir. For example, vQtd 10
                            // with qtd_estq_pa 4 gives qtd_produzir 6, and 4 units are covered
                            // from stock.
                            if (vQtd >= c.qtd_estq_pa)
                            {
                                decimal qtd_produzir = vQtd - c.qtd_estq_pa;

                                // A complementary production line is registered for the full vQtd,
                                // with the parent's code in its text and its delivery date.
                                spp.FazInsertPA(p.id_pedido, c.ax_padrao, c.id_pai, c.id_prod,
                                                vQtd,
                                                0,
                                                "Produção complementar do produto " + p.codigo,
                                                Aux.ConverterParaData(p.data_entrega));

                                // The highest product-row id is taken as the line just registered.
                                // The usar_estoque update below targets that id.
                                UtimoIdOrdemProd = await s_pedido.MaxIdPedidoProd(SharedVariables.apps.StrConn);

                                if (c.qtd_estq_pa > 0)
                                {
                                    // The reserved amount is vQtd - qtd_produzir, which equals the
                                    // stock on hand, 4 in the example above. The demand row,
                                    // usar_estoque and aux_ordem_pcp writes happen only if this
                                    // reservation succeeds.
                                    if (await inEstoque.InsertEstoqueReservadosOrdem(SharedVariables.apps.StrConn, c.ax_padrao, c.id_prod, vQtd - qtd_produzir, SharedVariables.apps.id_user, p.id_pedido,true))
                                    {
                                        decimal QtdProduzir = vQtd - qtd_produzir;

                                        await Update.ExcSql(SharedVariables.apps.StrConn, "insert into produto_demanda (id_pedido, id_prod, qtd, tercerizado, tem_qtd_reservada) VALUES("
                                            + id_pedido.ToString() + ", "
                                            + c.id_prod.ToString() + ", "
                                            + Aux.ReplaceVirgula(QtdProduzir.ToString()) + ", "
                                            + c.tercerizado.ToString() + ", 'T');");

                                        await Update.ExcSql(SharedVariables.apps.StrConn,
                                        "update pedido_prod_cliente set usar_estoque ='" + Aux.ReplaceVirgula(QtdProduzir.ToString()) + "' where id ='" + UtimoIdOrdemProd.ToString() + "'");

                                        await Update.ExcSql(SharedVariables.apps.StrConn, "insert into aux_ordem_pcp (id_ordem, id_pai, id_prod, qtd_usado) VALUES('" + id_pedido.ToString() + "','"
                                            + c.id_pai.ToString() + "','"
                                            + c.id_prod.ToString() + "','"
                                            + Aux.ReplaceVirgula(QtdProduzir.ToString()) + "');");
                                    }
                                }
                            }
                            else
                            {
                                // Here stock exceeds the need. For example, vQtd 3 with
                                // qtd_estq_pa 5 reserves all 3 and queues no extra production.
                                if (c.qtd_estq_pa > 0)
                                {
                                    decimal QtdProduzir = vQtd;
                                    if (await inEstoque.InsertEstoqueReservadosOrdem(SharedVariables.apps.StrConn, c.ax_padrao, c.id_prod, QtdProduzir, SharedVariables.apps.id_user, p.id_pedido,true))
                                    {
                                        await Update.ExcSql(SharedVariables.apps.StrConn, "insert into produto_demanda (id_pedido, id_prod, qtd, tercerizado, tem_qtd_reservada) VALUES("
                                            + id_pedido.ToString() + ", "
                                            + c.id_prod.ToString() + ", "
                                            + Aux.ReplaceVirgula(QtdProduzir.ToString()) + ", "
                                            + c.tercerizado.ToString() + ", 'T');");
                                        await Update.ExcSql(SharedVariables.apps.StrConn, "insert into aux_ordem_pcp (id_ordem, id_pai, id_prod, qtd_usado) VALUES('" + id_pedido.ToString() + "','"
                                            + c.id_pai.ToString() + "','"
                                            + c.id_prod.ToString() + "','"
                                            + Aux.ReplaceVirgula(QtdProduzir.ToString()) + "');");
                                        // The parent product row is flagged aux_verificado. The
                                        // second pass then skips adding this child's quantity
                                        // again when a demand row for it already exists.
                                        await Update.ExcSql(SharedVariables.apps.StrConn,
                                        "update pedido_prod_cliente set aux_verificado = 'T' where id = '"+ p.id.ToString()+"';");
                                    }
                                        
                                }
                            }
                        }
                    }
                }
            }

            // The list is reloaded so the structure pass sees the rows and values written above.
            GridProduto.ItemsSource = await s_pedido.ListaPedidoProduto(SharedVariables.apps.StrConn, id_pedido,0);

            foreach (var x in s_pedido.ListPedidoProduto)
            {
                bool tem_qtd_reservada = false;

                if (!x.cancelado_pedido)
                {
                    bool TemEstrutura = false;

                    // A product counts as having reserved quantity when produzir differs from qtd,
                    // that is when part of the order is served from stock.
                    if (x.produzir != x.qtd)
                        tem_qtd_reservada = true;
                    else
                        tem_qtd_reservada = false;

                    // These are the product's level-1 structure components. Finding any component
                    // marks the product as structured, so its own demand row is skipped below.
                    var Nivel_1 = await op.Nivel_1(SharedVariables.apps.StrConn, x.id_prod, true);

                    foreach (var c in Nivel_1)
                    {
                        TemEstrutura = true;
                        // TemItemDemanda returning 0 means this component has no demand row for
                        // the order yet. A new row is inserted with c.qtd times produzir. For
                        // example, 2 per unit times 6 gives 12. Finished-product components are
                        // inserted only when the parent uses stock and is producao_auxiliar.
                        if (await s_PCP.TemItemDemanda(SharedVariables.apps.StrConn, id_pedido, c.id_prod) == 0)
                        {
                            if (c.ax_padrao == 3 && (x.usar_estoque > 0 && x.producao_auxiliar))
                            {
                                await Update.ExcSql(SharedVariables.apps.StrConn, "insert into produto_demanda (id_pedido, id_prod, qtd, tercerizado, tem_qtd_reservada) VALUES("
                                           + id_pedido.ToString() + ", "
                                           + c.id_prod.ToString() + ", "
                                           + Aux.ReplaceVirgula((c.qtd * x.produzir).ToString()) + ", "
                                           + c.tercerizado.ToString() + ","
                                           + tem_qtd_reservada.ToString() + ");");
                            }
                            else if (c.ax_padrao != 3)
                            {
                                await Update.ExcSql(SharedVariables.apps.StrConn, "insert into produto_demanda (id_pedido, id_prod, qtd, tercerizado, tem_qtd_reservada) VALUES("
                                           + id_pedido.ToString() + ", "
                                           + c.id_prod.ToString() + ", "
                                           + Aux.ReplaceVirgula((c.qtd * x.produzir).ToString()) + ", "
                                           + c.tercerizado.ToString() + ","
                                           + tem_qtd_reservada.ToString() + ");");
                            }
                                   
                        }
                        else
                        {
                            // An existing row is increased by the same product of quantities,
                            // unless the parent was already flagged aux_verificado in the first
                            // pass.
                            if (!x.aux_verificado)
                                await Update.ExcSql(SharedVariables.apps.StrConn, "update produto_demanda set qtd = (qtd + "
                                + Aux.ReplaceVirgula((c.qtd * x.produzir).ToString())
                                + ") where id_pedido ='" + id_pedido.ToString() + "' and id_prod = '"
                                + c.id_prod.ToString() + "'");
                        }

                        // This link row is written whether or not the demand row was inserted or
                        // increased above.
                        if (c.ax_padrao == 3 && (x.usar_estoque > 0 && x.producao_auxiliar))
                            await Update.ExcSql(SharedVariables.apps.StrConn, "insert into aux_ordem_pcp (id_ordem, id_pai, id_prod, qtd_usado) VALUES('" + id_pedido.ToString() + "','"
                                        + c.id_pai.ToString() + "','"
                                        + c.id_prod.ToString() + "','"
                                        + Aux.ReplaceVirgula((c.qtd * x.produzir).ToString()) + "');");
                    }
                    // Significa que não tem estrutura, é um item normal

                    if (!TemEstrutura)
                    {
                        // For a product without structure, the amount is produzir. When part is
                        // reserved, it is the stock-served part instead. For example, qtd 10 and
                        // produzir 6 give Valor 4.
                        decimal Valor = x.produzir;

                        if (tem_qtd_reservada)
                            Valor = x.qtd-x.produzir;


                        if (await s_PCP.TemItemDemanda(SharedVariables.apps.StrConn, id_pedido, x.id_prod) == 0)
                        {
                            // Finished products get a new row only when they use stock. Other
                            // products always get one. The SQL error text is logged when the
                            // insert fails.
                            if (x.ax_padrao == 3 && x.usar_estoque > 0)
                            {
                                if(!await Update.ExcSql(SharedVariables.apps.StrConn, "insert into produto_demanda (id_pedido, id_prod, qtd, tercerizado, tem_qtd_reservada) VALUES("
                                           + id_pedido.ToString() + ", "
                                           + x.id_prod.ToString() + ", "
                                           + Aux.ReplaceVirgula(Valor.ToString()) + ", 'F',"
                                           + tem_qtd_reservada.ToString() + ");"))
                                SQLite.InsertLogErroOP(id_pedido, SharedVariables.apps.ErrosSQL);
                            }
                            else if (x.ax_padrao != 3)
                            {
                                if (!await Update.ExcSql(SharedVariables.apps.StrConn, "insert into produto_demanda (id_pedido, id_prod, qtd, tercerizado, tem_qtd_reservada) VALUES("
                                        + id_pedido.ToString() + ", "
                                        + x.id_prod.ToString() + ", "
                                        + Aux.ReplaceVirgula(Valor.ToString()) + ", 'F',"
                                        + tem_qtd_reservada.ToString() + ");"))
                                    SQLite.InsertLogErroOP(id_pedido, SharedVariables.apps.ErrosSQL);
                            }

                        }
                        else
                        {
                            // An existing demand row for the product is increased by Valor rather
                            // than duplicated.
                            if (!await Update.ExcSql(SharedVariables.apps.StrConn, "update produto_demanda set qtd = (qtd + "
                                + Aux.ReplaceVirgula(Valor.ToString())
                                + ") where id_pedido ='" + id_pedido.ToString() + "' and id_prod = '"
                                + x.id_prod.ToString() + "'"))
                                SQLite.InsertLogErroOP(id_pedido, SharedVariables.apps.ErrosSQL);
                        }
                    }
                }
            }

            // Fills s_PCP.ListDemandaOrdem with the order's demand, which drives the stock
            // movements and the demand grid.
            await s_PCP.ListaDemandaOrdem(SharedVariables.apps.StrConn, id_pedido);

            // The candidates are stock-controlled items without structure, plus all finished
            // products. Finished products whose demand is already reserved are skipped by the
            // inner check.
            foreach (var x in s_PCP.ListDemandaOrdem.Where(x => (x.contem_estrutura == false && x.controlar_estoque) || x.ax_padrao == 3))
            {
                if(x.ax_padrao != 3 || !x.tem_qtd_reservada)
                {
                    // Each quantity leaves its own stock type ("S") and then enters type 2.
                    // FINALIZAR_PRODUCAO later takes non-finished items back out of type 2.
                    if (!await inEstoque.InsertEstoqueMovimentos(SharedVariables.apps.StrConn, "S", "S", x.id_prod, x.qtd, x.ax_padrao, "ORDEM PRODUCAO OP-" + x.id_pedido.ToString("00000") + " MOVIMENTACAO DE ESTOQUE", SharedVariables.apps.id_user, "OP", x.id_pedido))
                        SQLite.InsertLogErroOP(id_pedido, SharedVariables.apps.ErrosSQL);

                    if (!await inEstoque.InsertEstoqueMovimentos(SharedVariables.apps.StrConn, "E", "S", x.id_prod, x.qtd, 2/*Produto em Processo*/, "ORDEM PRODUCAO OP-" + x.id_pedido.ToString("00000") + " MOVIMENTACAO DE ESTOQUE", SharedVariables.apps.id_user, "OP", x.id_pedido))
                        SQLite.InsertLogErroOP(id_pedido, SharedVariables.apps.ErrosSQL);

                }
                
            }


            // The grid shows the same leaf-or-finished-product rows, whether or not they are
            // stock-controlled. The window then switches to the second tab and hides the progress
            // bar.
            GridDemanda.ItemsSource = s_PCP.ListDemandaOrdem.Where(x => x.contem_estrutura == false || x.ax_padrao == 3);



            GridDemanda.Items.Refresh();
            myTab.SelectedIndex = 1;
            CarregaProgresBar.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Opens the product registration for the selected demand row. The product id is placed in
        /// SharedVariables.apps.id_produto before AbreCadastro is called.
        /// </summary>
        private void mnAbrirProdDemanda_Click(object sender, RoutedEventArgs e)
        {
            var item = GridDemanda.SelectedItem as ViewModel.classDemanda;

            if (item == null) return;

            SharedVariables.apps.id_produto = item.id_prod;

            AbreCadastro();
        }

        /// <summary>
        /// Confirms and finalizes production of the selected order, with the same Wi-Fi block as
        /// demand generation.
        /// </summary>
        private async void mnFinalizaProd_Click(object sender, RoutedEventArgs e)
        {
            var item = GridCliente.SelectedItem;

            var ItemPedido = item as ViewModel.classOrcamentoPedido;

            if (ItemPedido == null) return;

            item = GridCliente.SelectedItem;

            var ItemOrdem = item as ViewModel.classOrcamentoPedido;

            if (ItemOrdem == null) return;


            if (Aux.RedeWifi() && !SharedVariables.apps.heServidor && !Trabalha_Wifi)
            {
                MessageBox.Show("Não é possível finalizar produção em uma rede WI-FI! Conecte seu computador em uma rede com Cabo...", "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            MessageBoxResult result = MessageBox.Show("Deseja encerrar a produção para o pedido Nº " +
            ItemPedido.id_pedido.ToString("00000") + " - " + ItemPedido.razaosocial + "?",
            "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);

            switch (result)
            {
                case MessageBoxResult.Yes:

                    // Finalization runs only while fase_pedido is below 5 and fase_pcp is below 4.
                    // FINALIZAR_PRODUCAO sets them to 5 and 4, so a second confirmation on the
                    // same order does nothing.
                    if(Aux.StringToInt(ItemOrdem.fase_pedido) < 5 && Aux.StringToInt(ItemOrdem.fase_pcp) < 4)
                    await FINALIZAR_PRODUCAO();

                    break;
                case MessageBoxResult.No:
                    break;
            }
        }

        /// <summary>
        /// Closes the order's production. It sets the phases and the closing date, posts the
        /// production entries for each product, takes demand stock out of type 2 and reverses the
        /// order's reservations. It returns false only without a selected order. Steps after the
        /// first update still run even if that update fails.
        /// </summary>
        public async Task<bool> FINALIZAR_PRODUCAO()
        {
            var item = GridCliente.SelectedItem;
            var ItemPedido = item as ViewModel.classOrcamentoPedido;

            if (ItemPedido == null) return false;

            // The closing date is the current culture's short date with slashes replaced by dots.
            string DataHoje = DateTime.Now.ToShortDateString().Replace("/", ".");

            CarregaProgresBar.Visibility = Visibility.Visible;

            // On success, aux_ordem_pcp links for the order are deleted, the in-memory phase is
            // set to 4 and imgImprimir's Tag is set to "D".
            if(await Update.ExcSql(SharedVariables.apps.StrConn, "update pedido_cliente set fase_pcp ='4', fase_pedido ='5', finalizacao_op ='"+DataHoje+"' where id_pedido = '" + ItemPedido.id_pedido.ToString()+"'"))
            {
                ItemPedido.fase_pcp = "4";
                imgImprimir.Tag = "D";
                await Update.ExcSql(SharedVariables.apps.StrConn, "delete from aux_ordem_pcp where id_ordem ='" + ItemPedido.id_pedido.ToString() + "'");
            }


            foreach (var x in s_pedido.ListPedidoProduto)
            {
                // Production entries are posted only for stock-controlled products that are not
                // already in phase "4" and are not producao_auxiliar.
                if (!x.fase_pcp_prod.Equals("4") && !x.producao_auxiliar)
                {
                    // The target is qtd - usar_estoque. For example, qtd 10 with usar_estoque 4
                    // gives a target of 6. With nothing produced, 6 enters. With 2 produced, the
                    // remaining 4 enters. With exactly 6 produced, qtd_produzida (6) enters.
                    if (x.qtd_produzida == 0 && x.controlar_estoque)
                    {
                        if (!await inEstoque.InsertEstoqueMovimentos(SharedVariables.apps.StrConn, "E", "S", x.id_prod, x.qtd - x.usar_estoque, x.ax_padrao, "LANCA PRODUCAO OP-" + x.id_pedido.ToString("00000"), SharedVariables.apps.id_user, "OP", x.id_pedido))
                            SQLite.InsertLogErroOP(x.id_pedido, SharedVariables.apps.ErrosSQL);
                    }
                    else if (x.qtd_produzida < (x.qtd - x.usar_estoque) && x.controlar_estoque)
                    {
                        if (!await inEstoque.InsertEstoqueMovimentos(SharedVariables.apps.StrConn, "E", "S", x.id_prod, (x.qtd-x.usar_estoque) - x.qtd_produzida, x.ax_padrao, "ORDEM PRODUCAO " + x.id_pedido.ToString("00000") + " LANCAMENTO PARCIAL PRODUCAO", SharedVariables.apps.id_user, "OP", x.id_pedido))
                            SQLite.InsertLogErroOP(x.id_pedido, SharedVariables.apps.ErrosSQL);
                    }
                    else if (x.qtd_produzida == (x.qtd - x.usar_estoque) && x.controlar_estoque)
                    {
                        if (!await inEstoque.InsertEstoqueMovimentos(SharedVariables.apps.StrConn, "E", "S", x.id_prod, x.qtd_produzida, x.ax_padrao, "LANCA PRODUCAO OP-" + x.id_pedido.ToString("00000"), SharedVariables.apps.id_user, "OP", x.id_pedido))
                            SQLite.InsertLogErroOP(x.id_pedido, SharedVariables.apps.ErrosSQL);
                    }
                }

                // This must follow the stock entries above, because they read qtd_produzida before
                // it is overwritten with qtd - usar_estoque. The in-memory row is updated only
                // when the database update succeeds.
                if(!x.cancelado_ordem && !x.fase_pcp_prod.Equals("4"))
                {
                    if (await Update.ExcSql(SharedVariables.apps.StrConn, "update pedido_prod_cliente set qtd_produzida = (qtd - usar_estoque), fase_pcp_prod = '4' where id_pedido ='" + ItemPedido.id_pedido.ToString() + "' and id_prod ='" + x.id_prod.ToString() + "' and id_pedido = '" + ItemPedido.id_pedido.ToString() + "'"))
                    {
                        x.fase_pcp_prod = "4";
                        x.qtd_produzida = x.qtd - x.usar_estoque;
                    }
                }

                
            }

            GridProduto.Items.Refresh();

            await s_PCP.ListaDemandaOrdem(SharedVariables.apps.StrConn, ItemPedido.id_pedido);

            // Non-finished, stock-controlled demand with a positive quantity leaves type 2,
            // reversing the type 2 entries made in GerarDemanda.
            foreach (var x in s_PCP.ListDemandaOrdem.Where(x => x.cancelado == false && x.controlar_estoque && x.ax_padrao != 3))
            {
                if (x.qtd > 0)
                {
                    if (!await inEstoque.InsertEstoqueMovimentos(SharedVariables.apps.StrConn, "S", "S", x.id_prod, x.qtd, 2/*Produto em Processo*/, "LANCA PRODUCAO OP-" + x.id_pedido.ToString("00000"), SharedVariables.apps.id_user, "OP", x.id_pedido))
                        SQLite.InsertLogErroOP(x.id_pedido, SharedVariables.apps.ErrosSQL);
                }
            }

            //CARREGA O QUE FOI RESERVADO PARA ABATER NO ESTOQUE DE MOVIMENTOS
            await s_PCP.ListaEstoqueReservado(SharedVariables.apps.StrConn, ItemPedido.id_pedido);

            // Each stock-controlled reservation of the order is reversed, passing its
            // producao_auxiliar flag.
            foreach (var x in s_PCP.ListEstoqueReservado.Where(x => x.controlar_estoque))
            {
                if (!await inEstoque.EstornoEstoqueReservadoOrdem(SharedVariables.apps.StrConn, x.id_prod, x.qtd, x.ax_padrao, x.id_pedido, SharedVariables.apps.id_user,x.producao_auxiliar))
                    SQLite.InsertLogErroOP(x.id_pedido, SharedVariables.apps.ErrosSQL);
            }

            GridCliente.Items.Refresh();
            GridProduto.ItemsSource = await s_pedido.ListaPedidoProduto(SharedVariables.apps.StrConn, ItemPedido.id_pedido, 0);
            GridProduto.Items.Refresh();
            CarregaProgresBar.Visibility = Visibility.Hidden;

            return true;
        }

        /// <summary>
        /// Reloads the order's products. When a product was selected, the first row with the same
        /// id_prod is reselected after the reload and scrolled into view.
        /// </summary>
        private async void btnAtualizar_Click(object sender, RoutedEventArgs e)
        {
            var itemC = GridCliente.SelectedItem;

            var ItemPedido = itemC as ViewModel.classOrcamentoPedido;

            if (ItemPedido == null) return;

            var item = GridProduto.SelectedItem as ViewModel.classPedidoProdCliente;

            if (item == null)
            {
                GridProduto.ItemsSource = await s_pedido.ListaPedidoProduto(SharedVariables.apps.StrConn, ItemPedido.id_pedido,0);
                return;
            }


            int idProduto = item.id_prod;

            GridProduto.ItemsSource = await s_pedido.ListaPedidoProduto(SharedVariables.apps.StrConn, item.id_pedido,0);

            // Selection is matched by id_prod because the reload supplies new row objects.
            foreach (ViewModel.classPedidoProdCliente drv in GridProduto.ItemsSource)
            {
                if (drv.id_prod == idProduto)
                {
                    GridProduto.SelectedItem = drv;
                    GridProduto.ScrollIntoView(drv);
                    break;
                }
            }
        }

        /// <summary>
        /// Opens the scrap panel for the selected product, filling it with the product's code and
        /// description. It does nothing when imgMoveSucata's Tag equals "D" or no product is
        /// selected.
        /// </summary>
        private void mnMoveSucata_Click(object sender, RoutedEventArgs e)
        {
            if (imgMoveSucata.Tag.Equals("D"))
                return;

            var it = GridProduto.SelectedItem as ViewModel.classPedidoProdCliente;

            if (it == null) return;

            txtDescProdSucata.Text = it.codigo + " - " + it.descricao;
            GridLancarSucata.Visibility = Visibility.Visible;


        }
    }
}
