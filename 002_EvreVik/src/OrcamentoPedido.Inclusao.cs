/*
 * Adds a product line to the order shown in this window, creating the order header first when the
 * window is still in insert mode. btnBuscaProd_Click checks the window state and saves the header
 * through Insert or Editar. It then opens a product picker and reads the chosen products from
 * app.Produto. It fills the item editor with quantity, unit price, discount, total and IPI, and
 * stores the item either through the wOrcamentoPedido web service (VersaoWeb) or a direct Npgsql
 * insert. VerificaTipoDesconto picks the discount code from promotion dates, per-client prices and
 * quantity tiers. Insert sets UtimoIdOrdem, which the item insert then uses as id_pedido, so the
 * header must exist before any item is written.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using EvreVik.ViewModel;
using System.Windows.Threading;
using Xceed.Wpf.Toolkit;
using Npgsql;
using Xceed.Wpf.Toolkit.Primitives;
using MessageBox = System.Windows.MessageBox;

namespace EvreVik
{
    /// <summary>
    /// Interação lógica para OrcamentoPedido.xam
    /// </summary>
    public partial class OrcamentoPedido : Window
    {
        /// <summary>
        /// Handles the add-product action. Any early return leaves the item editor fields and the
        /// item list unchanged, except where a header save already ran before the return.
        /// </summary>
        private async void btnBuscaProd_Click(object sender, RoutedEventArgs e)
        {
            int QtdInicial = 1;
            // Nothing happens while the window is not enabled for changes or while the add image
            // carries the tag "D".
            if (!Habilit || imgAddProd.Tag.Equals("D"))
                return;

            // VerificaPedido must approve the order before a header or item is written.
            if (!VerificaPedido())
            {
                return;
            }

            string data_entrega = "null";
            // In insert mode the header is created first so the item has an order id. A failed
            // Insert stops here. On success, the edit button's Click event is raised so its
            // handler runs as if the user had pressed it, with imgEditar tagged "A" beforehand.
            if (InsertOuEdite.Equals("I") && Habilit)
            {
			    if (!await Insert()) return;
			    
			    imgEditar.Tag = "A";
			    btnEditar.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
            else if (InsertOuEdite.Equals("E") && Habilit)
            {
                // In edit mode the header is saved only when a delivery date is chosen. With no
                // date and a selected grid row, the user is sent to the date picker and the method
                // stops. With no date and no selection, it goes on without saving the header.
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
                    if (GridProduto.Items != null)
                    {
                        if (GridProduto.SelectedIndex > -1)
                        {
                            MessageBox.Show("O campo Data Prevista da Entrega é de preenchimento Obrigatório!", "PRIRORA - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            cbxDataEntrega.IsDropDownOpen = true;
                            return;
                        }
                    }
                }
            }

            // The code is reset before the picker opens. The web path never calls
            // VerificaTipoDesconto, so web items keep "SD".
            TipoDesconto = "SD";
            Tabela_Produto TabelaDeProduto = new Tabela_Produto();
            TabelaDeProduto.Owner = this.Owner;
            TabelaDeProduto.Width = 800;
            TabelaDeProduto.Height = 400;
            TabelaDeProduto.btnAjuda.Visibility = Visibility.Collapsed;
            TabelaDeProduto.btnOk.Visibility = Visibility.Visible;
            TabelaDeProduto.ResizeMode = ResizeMode.NoResize;
            // The picker receives the client id. Only a true DialogResult continues; a cancel
            // falls through to the grid refresh at the end.
            TabelaDeProduto.PassaParamentros(id_clifor);
            if (TabelaDeProduto.ShowDialog() == true)
            {
                // Id_Produto is overwritten for each picked product, so after the loop it holds
                // the last one. That last product is the one inserted below.
                foreach (var c in app.Produto)
                {
                    Id_Produto = c.id_prod;
                    edtNumItem.Text = ""; // A cada novo item limpa o campo...

                    // A single inactive product ("I") aborts the whole action, even when other
                    // picked products are valid.
                    if (c.situacao.Equals("I"))
                    {
                        MessageBox.Show("O produto \"" + c.codigo + " - " + c.descricao + "\r\n\r\nEstá inativo e não pode ser mais Vendido!", "PRIRORA - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return;
                    }
                    if (sPedido.ListPedidoProduto != null)
                    {
                        foreach (var p in sPedido.ListPedidoProduto.Where(x => x.producao_auxiliar == false))  // Tira os itens em Produção auxiliar da auditoria...
                        {
                            // Only stock-controlled products are rejected as repeats. Items
                            // flagged producao_auxiliar are skipped in the comparison, and a
                            // product without stock control can be added more than once.
                            if (c.id_prod == p.id_prod && c.controlar_estoque)
                            {
                                MessageBox.Show("Este produto já foi incluido e não pode ser incluido novamente! Se for preciso você pode optar por alterar sua quantidade...", "PRIRORA - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                return;
                            }
                        }
                    }
                }

                // These locals carry the values filled by the web or desktop loop into the insert
                // and the list row. If a loop runs more than once, the last row's values win.
                string UNIDADE = "";
                string cod_cliente = "";
                int ax_padrao = 1;
                decimal em_estoq = 0;
                decimal prc_desc_promo = 0;
                edtNumItem.Focus();

                if (SharedVariables.apps.VersaoWeb)
                {
                    // Asks the web service for the product's data as seen by this client. Prices
                    // and quantities come back as strings and are converted by Aux.
                    RootProdutoInsert ListProd = await wOrcamentoPedido.SelectProdutoInsert(id_clifor.ToString(), Id_Produto.ToString());

                    foreach (RowProdutoInsert c in ListProd.rows)
                    {
                        edtCodProd.Text = c.codigo;
                        edtDescProd.Text = c.descricao;

                        if (!string.IsNullOrEmpty(c.qtd_min_venda))
                            edtQtd.Text = c.qtd_min_venda;
                        else
                        {
                            edtQtd.Text = "1";
                        }

                        // The unit price falls back in this order: client price, then list price,
                        // then zero.
                        if (!string.IsNullOrEmpty(c.vlr_venda_cliente))
                        {
                            edtValor.Value = Aux.ConverterParaDecimal(c.vlr_venda_cliente);
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(c.valor_venda))
                                edtValor.Value = Aux.ConverterParaDecimal(c.valor_venda);
                            else
                            {
                                edtValor.Value = 0;
                            }
                        }

                        edtDesconto.Value = 0;

                        // Pode ter qtd_min_venda e valor_venda; Ou SÓ vlr_cliente na busca...
                        if (!string.IsNullOrEmpty(c.qtd_min_venda))
                        {
                            // The total uses the minimum quantity rather than edtQtd, for example
                            // 12.50 × 4 − 0 = 50.00. Without a minimum quantity the total stays 0
                            // even though the quantity shows 1.
                            edtTotal.Value = (edtValor.Value.Value * Aux.ConverterParaDecimal(c.qtd_min_venda)) - edtDesconto.Value.Value;
                        }
                        else
                        {
                            edtTotal.Value = 0;
                        }

                        cod_cliente = "";
                        if (!string.IsNullOrEmpty(c.cod_cliente))
                            cod_cliente = c.cod_cliente;

                        // Both an empty rate and the literal "NT" store IPI as "0". Any other text
                        // is kept as given and later parsed with Aux.ConverterParaDecimal.
                        if (!string.IsNullOrEmpty(c.aliq_ipi))
                        {
                            if (c.aliq_ipi.Equals("NT"))
                                IPI = "0";
                            else
                                IPI = c.aliq_ipi;
                        }
                        else
                        {
                            IPI = "0";
                        }

                        ax_padrao = Aux.StringToInt(c.ax_padrao);
                        UNIDADE = c.unid_uso;
                        txtQtd.Text = "Qtd: (" + UNIDADE + ")";

                        edtDesconto.Value = 0;

                        em_estoq = Aux.ConverterParaDecimal(c.em_estoq);
                    }
                }
                else
                {
                    // Desktop path. The fields start at quantity 1 and list price, with total
                    // equal to the price. The discount branches below may replace them.
                    foreach (var prod in app.Produto)
                    {
                        cod_cliente = "";
                        edtCodProd.Text = prod.codigo;
                        edtDescProd.Text = prod.descricao;
                        edtQtd.Value = QtdInicial;
                        edtValor.Value = prod.valor_venda;
                        edtTotal.Value = prod.valor_venda;
                        edtDesconto.Value = 0;

                        ax_padrao = prod.ax_padrao;
                        UNIDADE = prod.unid_uso;
                        txtQtd.Text = "Qtd: (" + UNIDADE + ")";

                        if (!string.IsNullOrEmpty(prod.aliq_ipi))
                        {
                            if (prod.aliq_ipi.Equals("NT"))
                                IPI = "0";
                            else
                                IPI = prod.aliq_ipi;
                        }
                        else
                        {
                            IPI = "0";
                        }

                        // Stock is read from one of three quantity fields chosen by ax_padrao 1, 2
                        // or 3. Any other value leaves em_estoq at 0.
                        if (prod.ax_padrao == 1)
                            em_estoq = prod.qtd_estq_mp;
                        else if (prod.ax_padrao == 2)
                            em_estoq = prod.qtd_estq_pe;
                        else if (prod.ax_padrao == 3)
                            em_estoq = prod.qtd_estq_pa;

                        // Defaults are quantity 1 and the list price. A client row replaces each
                        // one only when its value is positive, and among several rows the last
                        // positive one wins.
                        decimal qtd_min_venda = 1, vlr_venda_cliente = prod.valor_venda;

                        await sProduto.ListaProdClienteNFe(SharedVariables.apps.StrConn, prod.id_prod, id_clifor);
                        if (sProduto.ListProdCliente != null && sProduto.ListProdCliente.Count > 0)
                        {
                            foreach (global::ViewModel.classProdCliente pCli in sProduto.ListProdCliente)
                            {
                                if (pCli.vlr_venda_cliente > 0)
                                    vlr_venda_cliente = pCli.vlr_venda_cliente;

                                if (pCli.qtd_min_venda > 0)
                                    qtd_min_venda = pCli.qtd_min_venda;
                            }
                        }

                        // VerificaTipoDesconto compares quantity tiers against edtQtd. That field
                        // was set to 1 above, so at this point only tiers with quantity 1 or less
                        // can match.
                        TipoDesconto = await VerificaTipoDesconto(prod);
                        if (TipoDesconto.Equals("DP")) // Promoção
                        {
                            prc_desc_promo = prod.prc_desc_promo;

                            edtValor.Value = prod.valor_venda;
                            // prc_desc_promo is a fraction of the list price, and the unit price
                            // field keeps the undiscounted price. Example: price 20, fraction
                            // 0.10, minimum quantity 3 gives a promo unit price of 18, discount 6
                            // and total 54.
                            decimal ValorVendaPromo = prod.valor_venda - (prod.valor_venda * prod.prc_desc_promo);
                            edtQtd.Value = qtd_min_venda;
                            edtDesconto.Value = (qtd_min_venda * prod.valor_venda) * prc_desc_promo;
                            edtTotal.Value = qtd_min_venda * ValorVendaPromo;
                        }
                        else if (TipoDesconto.Equals("DC")) // Desconto sobre o cliente
                        {
                            // The client price replaces the list price with no separate discount.
                            // Example: client price 15 and minimum quantity 2 give a total of 30.
                            prc_desc_promo = 0;
                            edtDesconto.Value = 0;

                            edtValor.Value = vlr_venda_cliente;
                            edtQtd.Value = qtd_min_venda;
                            edtTotal.Value = qtd_min_venda * vlr_venda_cliente;
                        }
                        else if (TipoDesconto.Equals("DA")) // Desconto por Quantidade...
                        {
                            // Reads the tiers that VerificaTipoDesconto loaded into
                            // ListProdDescQtd, which it loads only when there is no client price,
                            // as the "DA" code requires. The first tier valid today whose quantity
                            // is met sets the discount. Example: quantity 10, price 5, tier 0.05
                            // give discount 2.50 and total 47.50. If no tier matches, the starting
                            // values remain.
                            foreach (var c in sProduto.ListProdDescQtd.Where(x => x.desc_por_atacado == true))
                            {
                                DateTime Hoje = DateTime.Now.Date;
                                int dat1 = DateTime.Compare(Hoje, c.data_ini);
                                int dat2 = DateTime.Compare(Hoje, c.data_fim);

                                // The date range is inclusive at both ends and is compared against
                                // today's date with no time part.
                                if (dat1 >= 0 && dat2 <= 0)
                                {
                                    if (edtQtd.Value >= c.qtd)
                                    {
                                        edtValor.Value = prod.valor_venda;
                                        edtDesconto.Value = (edtQtd.Value * prod.valor_venda) * c.prc_desconto;
                                        edtTotal.Value = (edtQtd.Value * prod.valor_venda) - edtDesconto.Value;

                                        break;
                                    }
                                }
                            }
                        }
                    }
                }

                SetTipoDesconto(TipoDesconto);
                bool Atualizar = false;

                if (SharedVariables.apps.VersaoWeb)
                {
                    // Casting SelectedDate needs a chosen delivery date, so the item is not sent
                    // without one.
                    if (cbxDataEntrega.SelectedDate == null)
                    {
                        MessageBox.Show("O campo Data Prevista da Entrega é de preenchimento Obrigatório!", "PRIRORA - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        cbxDataEntrega.IsDropDownOpen = true;
                        return;
                    }
                    // The total is cast from edtTotal, and the date is formatted by
                    // Aux.FormatData_MMddyyyy for the JSON body. The service's boolean result
                    // decides whether the item is added locally.
                    string StringJson = CriaStringJSonProd((decimal)edtTotal.Value, Aux.FormatData_MMddyyyy((DateTime)cbxDataEntrega.SelectedDate), cod_cliente);
                    Atualizar = await wOrcamentoPedido.InsertUpdateProdutoCliente("iProdutoCliente", StringJson);
                }
                else
                {
                    // The insert returns the new item id, which is kept in UtimoIdOrdemProd for
                    // the list row. UtimoIdOrdem links the item to the header saved above.
                    using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
                    {
                        Conex1.Open();
                        string INSERT = "insert into pedido_prod_cliente (id_pedido, id_prod, cod_cliente, qtd, vlr_unit, vlr_desc, vlr_total, aliq_ipi, prc_desc_promo, num_item_cli, tipo_desconto ) values (@id_pedido, @id_prod, @cod_cliente, @qtd, @vlr_unit, @vlr_desc, @vlr_total, @aliq_ipi, @prc_desc_promo, @num_item_cli, @tipo_desconto) returning id";
                        using (NpgsqlCommand pgCom = new NpgsqlCommand(INSERT, Conex1))
                        {
                            pgCom.Parameters.AddWithValue("id_pedido", UtimoIdOrdem);
                            pgCom.Parameters.AddWithValue("id_prod", Id_Produto);
                            // A blank client code is stored as NULL rather than an empty string.
                            if (cod_cliente.Trim().Equals(""))
                                pgCom.Parameters.AddWithValue("cod_cliente", DBNull.Value);
                            else
                                pgCom.Parameters.AddWithValue("cod_cliente", cod_cliente);

                            pgCom.Parameters.AddWithValue("qtd", edtQtd.Value);
                            pgCom.Parameters.AddWithValue("vlr_unit", edtValor.Value);
                            pgCom.Parameters.AddWithValue("vlr_total", edtTotal.Value);
                            pgCom.Parameters.AddWithValue("aliq_ipi", Aux.ConverterParaDecimal(IPI));
                            pgCom.Parameters.AddWithValue("vlr_desc", edtDesconto.Value);
                            // This is nonzero only when the promotion branch ran. Other branches
                            // leave it at 0.
                            pgCom.Parameters.AddWithValue("prc_desc_promo", prc_desc_promo);
                            pgCom.Parameters.AddWithValue("num_item_cli", Aux.StringToInt(edtNumItem.Text));
                            pgCom.Parameters.AddWithValue("tipo_desconto", TipoDesconto);

                            try
                            {
                                UtimoIdOrdemProd = Convert.ToInt32(pgCom.ExecuteScalar());
                                Atualizar = true;
                            }
                            catch (Exception ex)
                            {
                                // A failure whose message names the pedido_prod_cliente_idx index
                                // counts as a repeated product. The existing grid row is selected,
                                // and focus moves to the quantity field.
                                if (ex.Message.Contains("pedido_prod_cliente_idx"))
                                {
                                    MessageBox.Show("Este produto já foi incluido e não pode ser incluido novamente! Se for preciso você pode optar por alterar sua quantidade...", "PRIRORA - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    foreach (classPedidoProdCliente drv in GridProduto.ItemsSource)
                                    {
                                        if (drv.id_prod == Id_Produto)
                                        {
                                            GridProduto.SelectedItem = drv;
                                            GridProduto.ScrollIntoView(drv);
                                            GridProduto.Focus();

                                            break;
                                        }
                                    }

                                    Atualizar = false;
                                    edtQtd.Focus();
                                }

                                // Every failure, including the repeat case, is reported through
                                // e_email.EnviaErro and the raw message is also shown. Atualizar
                                // stays false, so nothing is added to the list.
                                e_email.EnviaErro("OrçamentoPedido - btnBuscaProd_Click()", ex.ToString());
                                MessageBox.Show(ex.Message.ToString());
                            }
                        }
                    }
                }


                if (Atualizar)
                {
                    // The desktop insert returned the new item's id itself. The web version reads
                    // it back as the table maximum, which assumes no other insert lands in between.
                    if (SharedVariables.apps.VersaoWeb) UtimoIdOrdemProd = await sPedido.MaxIdPedidoProd(SharedVariables.apps.StrConn);

                    // The list is created on first use so the first item of a new order can be
                    // added.
                    if (sPedido.ListPedidoProduto == null)
                        sPedido.ListPedidoProduto = new ObservableCollection<ViewModel.classPedidoProdCliente>();

                    decimal QTD = edtQtd.Value.Value;

                    // The row takes its item and order ids from the values set by the inserts, and
                    // its quantity, price, discount and total from the editor fields as they stand
                    // now.
                    sPedido.ListPedidoProduto.Add(new ViewModel.classPedidoProdCliente("F", null, UtimoIdOrdemProd, UtimoIdOrdem, Id_Produto, "1", "1", cod_cliente, edtCodProd.Text.Trim(), edtDescProd.Text.Trim(), QTD, 0, QTD, em_estoq, UNIDADE, 0, edtValor.Value.Value, edtDesconto.Value.Value, edtTotal.Value.Value, 0, "", false, false, IPI, ax_padrao, 0, true, ObsProduto, id_tipo_servico, false, 0, false, prc_desc_promo,
                         Aux.StringToInt(edtNumItem.Text), 0, 0, 0, TipoDesconto));

                    // Where is deferred, so the grid re-runs the filter on each refresh. Newly
                    // added non-auxiliary items therefore appear after Items.Refresh.
                    GridProduto.ItemsSource = sPedido.ListPedidoProduto.Where(x => x.producao_auxiliar == false);  // Tira os itens em Produção auxiliar da auditoria...

                    GridProduto.Items.Refresh();
                    GridCliente.Items.Refresh();

                    // Selects the first grid row with the new product id. If a product without
                    // stock control was added twice, the earlier row is selected.
                    foreach (classPedidoProdCliente drv in GridProduto.ItemsSource)
                    {
                        if (drv.id_prod == Id_Produto)
                        {
                            GridProduto.SelectedItem = drv;
                            GridProduto.ScrollIntoView(drv);
                            GridProduto.Focus();

                            break;
                        }
                    }
                }
            }

            // Runs whether or not a product was picked or stored, so both grids reflect any header
            // save made above.
            GridProduto.Items.Refresh();
            GridCliente.Items.Refresh();
        }

        /// <summary>
        /// Returns a discount code: "SD" by default, "DP" for promotion, "DC" for client price,
        /// "DA" for quantity tier. As a side effect it fills sProduto.ListProdCliente, and
        /// ListProdDescQtd when no client price exists, and the caller's "DA" branch reads
        /// ListProdDescQtd.
        /// </summary>
        private async Task<string> VerificaTipoDesconto(global::ViewModel.classProduto prod)
        {
            string TipoDesconto = "SD";
            bool PromocaoValida = false;
            decimal prc_desc_promo = 0;
            decimal ValorVendaPromo = prod.valor_venda;

            DateTime Hoje = DateTime.Now.Date;
            int dat1 = DateTime.Compare(Hoje, prod.data_ini_promo);
            int dat2 = DateTime.Compare(Hoje, prod.data_fim_promo);

            // A promotion counts only while the product is flagged em_promocao and today falls
            // within its inclusive date range.
            if (prod.em_promocao && dat1 >= 0 && dat2 <= 0)
            {
                PromocaoValida = true;
                TipoDesconto = "DP";
                ValorVendaPromo = prod.valor_venda - (prod.valor_venda * prod.prc_desc_promo);
                prc_desc_promo = prod.prc_desc_promo;
            }

            bool TemDescCliente = false;
            decimal prcCliente = 0;

            try
            {
                await sProduto.ListaProdClienteNFe(SharedVariables.apps.StrConn, prod.id_prod, id_clifor);
                if (sProduto.ListProdCliente != null && sProduto.ListProdCliente.Count > 0)
                {
                    foreach (global::ViewModel.classProdCliente pCli in sProduto.ListProdCliente)
                    {
                        // Any client row with a positive price sets "DC" and converts that price
                        // to a fraction off the list price. Example: list 20 and client 17 give
                        // 0.15. A zero list price gives 0, which avoids division by zero. Rows
                        // without a positive price put back "DP" when the promotion is valid.
                        if (pCli.vlr_venda_cliente > 0)
                        {
                            TemDescCliente = true;
                            if (prod.valor_venda == 0)
                                prcCliente = 0;
                            else
                                prcCliente = 1 - (pCli.vlr_venda_cliente / prod.valor_venda); // Em Percentual...

                            TipoDesconto = "DC";
                        }
                        else if (PromocaoValida)
                            TipoDesconto = "DP";
                    }
                }
            }
            catch (Exception) { }

            // A larger promotion fraction beats the client price. Example: 0.20 against 0.15 gives
            // "DP". prcCliente comes from the last client row with a positive price.
            if (prc_desc_promo > prcCliente && PromocaoValida)
                TipoDesconto = "DP";

            // Quantity tiers are checked only when no client price exists. The first tier valid
            // today whose quantity is met decides: "DP" if the promotion fraction is larger,
            // otherwise "DA". If no tier matches, "SD" or "DP" stands.
            if (!TemDescCliente)
            {
                await sProduto.BuscaDescontoPorQuantidade(SharedVariables.apps.StrConn, prod.id_prod, "DESC");
                foreach (var c in sProduto.ListProdDescQtd.Where(x => x.desc_por_atacado == true)) // Por atacado (Quantidade)
                {
                    DateTime Hoje1 = DateTime.Now.Date;
                    int dat11 = DateTime.Compare(Hoje1, c.data_ini);
                    int dat21 = DateTime.Compare(Hoje1, c.data_fim);
                    if (dat11 >= 0 && dat21 <= 0)
                    {
                        if (edtQtd.Value >= c.qtd)
                        {
                            if (prc_desc_promo > c.prc_desconto && PromocaoValida)
                                TipoDesconto = "DP";
                            else
                                TipoDesconto = "DA";

                            break;
                        }
                    }
                }
            }

            return TipoDesconto;
        }

        /// <summary>
        /// Creates the order header and sets UtimoIdOrdem. It returns false on failure, and the
        /// caller then stops before any item is written.
        /// </summary>
        private async Task<bool> Insert()
        {
            bool Atualizar = false;
            // The RichTextBox text read through TextRange includes a trailing line break, so it is
            // trimmed wherever it is stored.
            string ObsPedido = new TextRange(edtObsPedido.Document.ContentStart, edtObsPedido.Document.ContentEnd).Text;

            if (SharedVariables.apps.VersaoWeb)
            {
                // On the web path an empty order number is sent as the text "null", and single
                // quotes are removed before the JSON is built.
                string num_oc_cliente = "null";
                if (!edtNOrdeCompra.Text.Trim().Equals(""))
                    num_oc_cliente = edtNOrdeCompra.Text.Trim();

                string StringJson = CriaStringJSonPedido(0, ObsPedido.Trim(), id_email.ToString(), num_oc_cliente.Replace("'", ""));
                if (await wOrcamentoPedido.InsertUpdatePedidoCliente("iPedidoCliente", StringJson))
                {
                    GridCliente.Items.Refresh();
                    Atualizar = true;
                }
                else
                    Atualizar = false;
            }
            else
            {
                using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
                {
                    Conex1.Open();
                    string INSERT = "insert into pedido_cliente (id_clifor, id_prazo_pag, fase_pedido, fase_pcp, tipo_frete, id_user, ped_obs, id_transp, id_email, tipo, num_oc_cliente, id_representante) values (@id_clifor, @id_prazo_pag, @fase_pedido, @fase_pcp, @tipo_frete, @id_user, @ped_obs, @id_transp, @id_email, @tipo, @num_oc_cliente, @id_representante) returning id_pedido";
                    using (NpgsqlCommand pgCom = new NpgsqlCommand(INSERT, Conex1))
                    {
                        pgCom.Parameters.AddWithValue("id_clifor", id_clifor);
                        pgCom.Parameters.AddWithValue("id_prazo_pag", id_prazo_pag);
                        // New headers start with fixed stage values 1 and 5.
                        pgCom.Parameters.AddWithValue("fase_pedido", 1);
                        pgCom.Parameters.AddWithValue("fase_pcp", 5);
                        pgCom.Parameters.AddWithValue("tipo_frete", tipo_frete);
                        pgCom.Parameters.AddWithValue("id_user", SharedVariables.apps.id_user);

                        if (ObsPedido.Trim().Equals(""))
                            pgCom.Parameters.AddWithValue("ped_obs", DBNull.Value);
                        else
                            pgCom.Parameters.AddWithValue("ped_obs", ObsPedido.Trim());

                        // Zero ids for carrier, e-mail and representative are stored as NULL
                        // rather than 0.
                        if (id_transp == 0)
                            pgCom.Parameters.AddWithValue("id_transp", DBNull.Value);
                        else
                            pgCom.Parameters.AddWithValue("id_transp", id_transp);

                        if (id_email == 0)
                            pgCom.Parameters.AddWithValue("id_email", DBNull.Value);
                        else
                            pgCom.Parameters.AddWithValue("id_email", id_email);

                        pgCom.Parameters.AddWithValue("tipo", TipoCadastro);

                        if (edtNOrdeCompra.Text.Trim().Equals(""))
                            pgCom.Parameters.AddWithValue("num_oc_cliente", DBNull.Value);
                        else
                            pgCom.Parameters.AddWithValue("num_oc_cliente", edtNOrdeCompra.Text.Trim());

                        if (id_representante == 0)
                            pgCom.Parameters.AddWithValue("id_representante", DBNull.Value);
                        else
                            pgCom.Parameters.AddWithValue("id_representante", id_representante);

                        try
                        {
                            UtimoIdOrdem = Convert.ToInt32(pgCom.ExecuteScalar());
                            Atualizar = true;
                        }
                        catch (Exception ex)
                        {
                            // The failure is reported through e_email.EnviaErro and shown to the
                            // user, and false is returned so no header row is added to the list.
                            e_email.EnviaErro("OrçamentoPedido - Insert()", ex.ToString());
                            MessageBox.Show(ex.Message.ToString());
                            Atualizar = false;
                        }
                    }
                }
            }

            if (Atualizar)
            {
                // The desktop insert returned the new header id itself. The web version reads it
                // back as the table maximum. Items inserted later depend on this value being the
                // new row's id.
                if (SharedVariables.apps.VersaoWeb) UtimoIdOrdem = await sPedido.MaxIdPedido(SharedVariables.apps.StrConn);
                // The local list row is dated today and starts with a zero total.
                sPedido.ListOrcamentoPedido.Add(new ViewModel.classOrcamentoPedido(UtimoIdOrdem, id_clifor, cnpj, razaosocial, "", DateTime.Now.Date, id_prazo_pag, desc_prazo, "1", 0.0M, tipo_frete, SharedVariables.apps.id_user, ObsPedido.Trim(), "", id_transp, false, 0, 0, false, false, id_email, email, TipoCadastro, "", edtNOrdeCompra.Text.Trim(), UF, 0));
                GridCliente.Items.Refresh();
            }

            return Atualizar;
        }
    }
}
