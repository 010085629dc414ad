/*
 * Sets up the order screen's defaults from the chosen client and creates an electronic invoice
 * (NFe) from the selected order. Picking a client fills the email, payment term, carrier and
 * freight combos. The products grid can switch into a check mode, where rows are ticked and the
 * quantity still to be sent is shown. Both create-invoice menu paths go through EscolhaDeNFe,
 * which either lets the user pick an existing note or calls CriarUmaNovaNota. That method writes
 * the header, then references to incoming notes, then the item lines, and recomputes totals. These
 * steps share the Check flag on product rows, TipoEscolhaSeletiva, image Tag values and
 * SharedVariables.apps.
 */
using EvreVik.Custom_Dialog;
using EvreVik.NFe;
using EvreVik.Selects;
using EvreVik.sql_Insert;
using EvreVik.ViewModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.IO.Compression;
using System.Linq;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using ViewModel;
using System.Windows.Documents;

namespace EvreVik
{
    /// <summary>
    /// Interação lógica para OrcamentoPedido.xam
    /// </summary>
    public partial class OrcamentoPedido : Window
    {
        /// <summary>
        /// Fills the screen defaults from the entries in ListClifor. Each non-null entry overwrites
        /// the same combos, so the last one decides the result. A null entry disables the email
        /// button and stops at once.
        /// </summary>
        private async void cbxCliente_SelectionChanged()
        {
            // Habilit gates all the handlers in this file, so nothing changes while the screen is
            // read-only.
            if (Habilit)
            {
                foreach (classListClifor c in ListClifor)
                {
                    if (c != null)
                    {
                        // Tag "A" enables btnAddEmail_Click. Tag "D" makes that handler return
                        // without doing anything.
                        imgAddEmail.Tag = "A";
                        id_clifor = c.id_clifor;
                        // The email list for sector 14 is reloaded only while inserting ("I") or
                        // editing ("E"), and the first address is preselected when any exist.
                        if (InsertOuEdite.Equals("I") || InsertOuEdite.Equals("E"))
                        {
                            cbxEmail.ItemsSource = await s_Email.ListaEmailSetor(SharedVariables.apps.StrConn, id_clifor, 14);
                            if (s_Email.ListEmailSetor != null)
                            {
                                if (s_Email.ListEmailSetor.Count > 0)
                                {
                                    cbxEmail.SelectedIndex = 0;
                                }
                            }
                        }
                        #region "Seleciona Prazo de Pagamento
                        // The payment term selection is cleared first, so a client whose
                        // id_prazopagamento matches no entry in s_Prazo.ListPrazo leaves the combo
                        // empty instead of keeping the previous client's term.
                        cbxPrazoPag.SelectedIndex = -1;
                        foreach (classPrazoPagamento x in s_Prazo.ListPrazo)
                        {
                            if (x.id == c.id_prazopagamento)
                            {
                                cbxPrazoPag.SelectedItem = x;
                                break;
                            }
                        }
                        #endregion
                        #region "Seleciona Transportadora
                        // The carrier selection is cleared first, so a transportadorpadrao that is
                        // not found in s_transp.ListClifor leaves the combo empty.
                        cbxTrans.SelectedIndex = -1;
                        foreach (classListClifor x in s_transp.ListClifor)
                        {
                            if (x.id_clifor == c.transportadorpadrao)
                            {
                                cbxTrans.SelectedItem = x;
                                break;
                            }
                        }
                        #endregion
                        #region "Seleciona Frete
                        // Codes 0 to 4 map to the same combo index. Code 9 maps to index 5, the
                        // sixth entry. Any other code clears the selection, which later blocks
                        // CriarUmaNovaNota because the freight text is then empty.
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
                            case 9:
                                cbxTipFrete.SelectedIndex = 5;
                                break;
                            default:
                                cbxTipFrete.SelectedIndex = -1;
                                break;
                        }
                        #endregion
                    }
                    else
                    {
                        imgAddEmail.Tag = "D";
                        return;
                    }
                }
                // With an empty client text the email button is disabled again, even after the
                // loop enabled it.
                if (edtCliente.Text.Equals("")) imgAddEmail.Tag = "D";
            }
        }


        /// <summary>
        /// The text is read before the current key is applied. Once the notes already exceed 200
        /// characters, each further key is marked handled, so the box does not process it.
        /// </summary>
        private void edtObsPedido_KeyDown(object sender, KeyEventArgs e)
        {
            string texto = new TextRange(edtObsPedido.Document.ContentStart, edtObsPedido.Document.ContentEnd).Text;
            if (texto.Length > 200)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// The three calculator buttons open their popups only while Habilit is set.
        /// </summary>
        private void btnCalcQtd_Click(object sender, RoutedEventArgs e)
        {
            if (Habilit) edtQtd.IsOpen = true;
        }

        private void btnCalcValor_Click(object sender, RoutedEventArgs e)
        {
            if (Habilit) edtValor.IsOpen = true;
        }

        private void btnCalcDesc_Click(object sender, RoutedEventArgs e)
        {
            if (Habilit) edtDesconto.IsOpen = true;
        }

        /// <summary>
        /// Opens the email registration dialog for the current client with the sector fixed to 14.
        /// If the dialog returns true, the list is reloaded and the previous choice is selected
        /// again.
        /// </summary>
        private async void btnAddEmail_Click(object sender, RoutedEventArgs e)
        {
            if (imgAddEmail.Tag.Equals("D")) return;
            SharedVariables.apps.id_clifor = id_clifor;
            cad_email CadEmail = new cad_email
            {
                Owner = this.Owner
            };
            // The current selection is stored before the dialog opens, because the reload below
            // replaces the combo's items.
            Lista = new List<object>();
            Lista.Add(cbxEmail.SelectedItem);
            CadEmail.FixaSetor(14);
            bool? res = CadEmail.ShowDialog();
            // Only an explicit false result stops here. A true result reloads the list.
            if (res == false) return;
            cbxEmail.ItemsSource = await s_Email.ListaEmailSetor(SharedVariables.apps.StrConn, id_clifor, 14);
            // The reloaded items are matched to the stored one by id_email, not by reference,
            // because the list now holds new objects. A null stored selection is skipped.
            foreach (classEmail c in s_Email.ListEmailSetor)
            {
                foreach (classEmail x in Lista)
                {
                    if (x != null)
                    {
                        if (c.id_email == x.id_email)
                        {
                            cbxEmail.SelectedItem = c;
                        }
                    }
                }
            }
        }

        private void GridProduto_LoadingRow(object sender, DataGridRowEventArgs e)
        {

        }

        private void EdtNOrdeCompra_KeyDown(object sender, KeyEventArgs e)
        {

        }

        /// <summary>
        /// Tag "D" on the create-invoice image blocks this menu entry. Passing false makes the note
        /// include all of the order's products.
        /// </summary>
        private void MnCriarNFe_Click(object sender, RoutedEventArgs e)
        {
            if (imgCriarNFe.Tag.Equals("D")) return;
            EscolhaDeNFe(false);
        }

        /// <summary>
        /// Works on the order selected in GridCliente. If the client already has notes listed by
        /// nfe.ListaEscolhaNFe, a dialog asks whether to start a new note or add to an existing
        /// one. Otherwise a new note is created at once.
        /// </summary>
        private async void EscolhaDeNFe(bool TipoSeletiva)
        {
            object obj = GridCliente.SelectedItem;
            classOrcamentoPedido orcamento = obj as classOrcamentoPedido;
            if (orcamento == null) return;

            // The additional product info gets "Referente a OC-" plus the purchase order number.
            // When the number is "0" or empty, it is set to an empty string, so text from an
            // earlier order does not carry over.
            if (!orcamento.num_oc_cliente.Equals("0") && !orcamento.num_oc_cliente.Equals(""))
            {
                SharedVariables.apps.inf_adprod = $"Referente a OC-" + orcamento.num_oc_cliente;
            }
            else
                SharedVariables.apps.inf_adprod = $"";

            ListEscolhaProduzir.ItemsSource = await nfe.ListaEscolhaNFe(SharedVariables.apps.StrConn, orcamento.id_clifor, "NFe");
            if (nfe.ListEscolhaNFe.Count == 0)
            {
                CriarUmaNovaNota(orcamento, TipoSeletiva);
            }
            else
            {
                pedidoNfeEscolha windows = new pedidoNfeEscolha
                {
                    Owner = this.Owner
                };
                bool? res = windows.ShowDialog();
                if (res == true)
                {
                    // The dialog reports its choice through SharedVariables.apps.escolha.
                    // "UsarExistente" only shows gridEscolhaNFe, so adding to an existing note
                    // continues from that grid.
                    if (SharedVariables.apps.escolha.Equals("NovaNota"))
                    {
                        CriarUmaNovaNota(orcamento, TipoSeletiva);
                    }
                    else if (SharedVariables.apps.escolha.Equals("UsarExistente"))
                    {
                        gridEscolhaNFe.Visibility = Visibility.Visible;
                    }
                }
            }
        }

        /// <summary>
        /// Enters check mode. It shows the checkbox column, clears every tick, then ticks the row
        /// currently selected in the grid and shows how much of it is still to be sent.
        /// </summary>
        private async void mnEscolherProdNFe_Click(object sender, RoutedEventArgs e)
        {
            GridProduto.Columns[0].Visibility = Visibility.Visible;
            mnEscolherProdNFe.Visibility = Visibility.Hidden;
            imgCancelar.Tag = "CA";
            // Ticks are cleared both in sPedido.ListPedidoProduto (non-auxiliary rows) and in the
            // grid's own items, because CriarUmaNovaNota reads the former and the grid displays
            // the latter.
            foreach (classPedidoProdCliente p in sPedido.ListPedidoProduto.Where(x => x.producao_auxiliar == false))
            {
                p.Check = "F";
            }

            foreach (classPedidoProdCliente item in GridProduto.ItemsSource)
            {
                item.Check = "F";
            }
            // TipoEscolhaSeletiva stays false if no row is selected, because the method returns
            // before setting it to true.
            TipoEscolhaSeletiva = false;
            GridProduto.Items.Refresh();
            object obj = GridProduto.SelectedItem;
            classPedidoProdCliente p1 = obj as classPedidoProdCliente;
            if (p1 == null) return;
            p1.Check = "T";
            GridProduto.Items.Refresh();
            imgCancelar.Tag = "CA";
            TipoEscolhaSeletiva = true;
            mnCriarNFeProd.Visibility = Visibility.Visible;
            #region "Altera os Valores do Print"
            // The quantity still to send is the order quantity minus the sum of quantities already
            // on notes. For example, 10 ordered and 4 sent shows 6. If 12 were already sent, the
            // result is negative and the value is clamped to 0.
            await sPedido.BuscaProdutosEnviadosNFe(SharedVariables.apps.StrConn, p1.id_pedido, p1.id_prod);
            decimal qdtEntregue = sPedido.ListPedidoProdEnvioNFe.Sum(x => x.qtd);
            decimal QtdFaltante = p1.qtd - qdtEntregue;
            edtQtdPedidoEnvioNFe.Text = p1.qtd.ToString();
            edtQtdJaEnviadaNFe.Text = qdtEntregue.ToString();
            edtQtdEnviarNFe.Value = QtdFaltante > 0 ? QtdFaltante : 0;
            GridQtdProdutosNFe.Visibility = Visibility.Visible;
            #endregion
        }

        /// <summary>
        /// Toggles a row's tick, but only when the click started on the image named imgCheck.
        /// Clicks anywhere else in the row are ignored.
        /// </summary>
        private async void GridProduto_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            bool HeImagem = false;
            object obj = GridProduto.SelectedItem;
            classPedidoProdCliente p1 = obj as classPedidoProdCliente;
            if (p1 == null) return;
            DependencyObject dep = (DependencyObject)e.OriginalSource;
            try
            {
                Image img = dep as Image;
                if (img != null)
                {
                    if (img.Name.Equals("imgCheck")) HeImagem = true;
                }
            }
            catch (Exception)
            {
                return;
            }
            // Walks up the visual tree from the clicked element until it reaches a cell or a
            // column header. A header click, or no such ancestor, does nothing.
            while ((dep != null) && !(dep is DataGridCell) && !(dep is DataGridColumnHeader))
            {
                dep = VisualTreeHelper.GetParent(dep);
            }
            if (dep == null)
                return;
            if ((dep is DataGridCell) && HeImagem)
            {
                DataGridCell cell = dep as DataGridCell;
                classPedidoProdCliente pg = cell.DataContext as classPedidoProdCliente;
                // Ticking marks every non-auxiliary order row with the same id. It then recomputes
                // the remaining quantity per row, so the panel ends up showing the last matching
                // row.
                if (pg.Check.Equals("F"))
                {
                    pg.Check = "T";
                    imgCancelar.Tag = "CA";
                    TipoEscolhaSeletiva = true;
                    mnCriarNFeProd.Visibility = Visibility.Visible;
                    foreach (classPedidoProdCliente p in sPedido.ListPedidoProduto.Where(x => x.id == pg.id && x.producao_auxiliar == false))
                    {
                        p.Check = "T";
                        #region "Altera os Valores do Print"
                        await sPedido.BuscaProdutosEnviadosNFe(SharedVariables.apps.StrConn, p.id_pedido, p.id_prod);
                        decimal qdtEntregue = sPedido.ListPedidoProdEnvioNFe.Sum(x => x.qtd);
                        decimal QtdFaltante = p.qtd - qdtEntregue;
                        edtQtdPedidoEnvioNFe.Text = p.qtd.ToString();
                        edtQtdJaEnviadaNFe.Text = qdtEntregue.ToString();
                        edtQtdEnviarNFe.Value = QtdFaltante > 0 ? QtdFaltante : 0;
                        GridQtdProdutosNFe.Visibility = Visibility.Visible;
                        #endregion
                    }
                }
                else
                {
                    // Unticking clears the matching rows, then scans all non-auxiliary rows. Only
                    // when no tick remains does it hide the create menu and leave selective mode.
                    pg.Check = "F";
                    bool Achei = false;
                    foreach (classPedidoProdCliente p in sPedido.ListPedidoProduto.Where(x => x.id == pg.id && x.producao_auxiliar == false))
                    {
                        p.Check = "F";
                    }
                    foreach (classPedidoProdCliente p in sPedido.ListPedidoProduto.Where(x => x.producao_auxiliar == false))
                    {
                        if (p.Check.Equals("T")) Achei = true;
                    }
                    if (!Achei)
                    {
                        mnCriarNFeProd.Visibility = Visibility.Hidden;
                        TipoEscolhaSeletiva = false;
                    }
                }
                // The grid is refreshed because Check is changed directly on the row objects.
                GridProduto.Items.Refresh();
            }
        }

        /// <summary>
        /// EscolhaDeNFe is async void and not awaited. The lines below therefore run as soon as it
        /// reaches its first await, before any note is written.
        /// </summary>
        private void MnCriarNFeProd_Click(object sender, RoutedEventArgs e)
        {
            EscolhaDeNFe(true);
            GridProduto.Columns[0].Visibility = Visibility.Hidden;
            mnEscolherProdNFe.Visibility = Visibility.Visible;
            mnCriarNFeProd.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Builds a new note from the order. It first checks the freight and whether rows are
        /// linked to incoming notes. It then creates the header from the first eligible row, adds
        /// references for further incoming notes, inserts items and recomputes totals. The
        /// full-screen loader is shown for the whole run and hidden on every early return shown
        /// here.
        /// </summary>
        private async void CriarUmaNovaNota(classOrcamentoPedido item, bool TipoSeletiva)
        {
            SelectNFeXmlEntrada sChave = new SelectNFeXmlEntrada();
            string TipoNFOut = "1";
            if (string.IsNullOrEmpty(cbxTipFrete.Text))
            {
                MessageBox.Show("Escolha o tipo de frete antes de criar a Nota Fiscal.", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            fLoaderNFeTelaToda(true);
            NFeInsertTelaOrcamento Insert = new NFeInsertTelaOrcamento();
            int id_nfe = 0;
            // In full mode all non-auxiliary rows must agree: either every one is linked to an
            // incoming note or none is. A mix is refused because the note type is taken from a
            // single row.
            if (!TipoSeletiva)
            {
                int QtdNotaDev = sPedido.ListPedidoProduto.Where(x => x.id_nfe_entrada > 0 && x.producao_auxiliar == false).Count();
                int QtdNotaSemDev = sPedido.ListPedidoProduto.Where(x => x.id_nfe_entrada == 0 && x.producao_auxiliar == false).Count();
                if (QtdNotaDev > 0 && QtdNotaSemDev > 0)
                {
                    MessageBox.Show("Esse pedido possui produtos com nota de entrada vinculada e produtos sem nota de entrada vinculada. Sendo assim o Falcon não consegue determinar que tipo de Nota Fiscal precisa ser gerada. Revise os produtos abaixo, se for o caso crie uma nota escolhendo individualmente os produtos que devem estar em cada tipo de Nota Fiscal.", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    fLoaderNFeTelaToda(false);
                    return;
                }
                // Every row is ticked, including auxiliary ones, so the loop below can use the
                // same Check filter as selective mode.
                foreach (classPedidoProdCliente p in sPedido.ListPedidoProduto)
                {
                    p.Check = "T";
                }
            }
            else
            {
                // In selective mode the same agreement rule is applied, but only to the rows the
                // user ticked.
                int QtdNotaDev = sPedido.ListPedidoProduto.Where(x => x.Check.Equals("T") && x.id_nfe_entrada > 0 && x.producao_auxiliar == false).Count();
                int QtdNotaSemDev = sPedido.ListPedidoProduto.Where(x => x.Check.Equals("T") && x.id_nfe_entrada == 0 && x.producao_auxiliar == false).Count();
                if (QtdNotaDev > 0 && QtdNotaSemDev > 0)
                {
                    MessageBox.Show("Você escolheu produtos com nota de entrada vinculada e produtos sem nota de entrada vinculada. Sendo assim o Falcon não consegue determinar que tipo de Nota Fiscal precisa ser gerada. Revise os produtos abaixo, se for o caso crie uma nota escolhendo individualmente os produtos que devem estar em cada tipo de Nota Fiscal.", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    fLoaderNFeTelaToda(false);
                    return;
                }
            }
            int IdNFeEntrada = 0;
            // Only the first row creates the header, and its link decides the note type for the
            // whole note. Example: rows linked to incoming notes 7, 7, 9 give a header with 7,
            // nothing for the second row, and one reference for 9. When no row is linked,
            // IdNFeEntrada stays 0 and no reference is written.
            foreach (classPedidoProdCliente p in sPedido.ListPedidoProduto.Where(x => x.Check.Equals("T") && x.producao_auxiliar == false))
            {
                if (id_nfe == 0)
                {
                    #region "Cabeçalho"
                    TipoNFOut = p.id_nfe_entrada > 0 ? "1.6" : "1";
                    // The freight code is the first character of the freight combo text, so a
                    // freight type must be chosen before this runs; the start of this method
                    // checks that the text is not empty.
                    id_nfe = await Insert.AddCabecalho(SharedVariables.apps.StrConn, 55, item.id_clifor, cbxTipFrete.Text.Substring(0, 1), item.num_oc_cliente, TipoNFOut, p.id_nfe_entrada, env_obs_pedido_orc_nfe ? item.ped_obs : "");
                    #endregion
                }
                else
                {
                    // IdNFeEntrada holds the previous row's value, so a reference is added when
                    // the incoming invoice changes.
                    if (!(IdNFeEntrada == p.id_nfe_entrada))
                    {
                        string Chave = await sChave.SelectChaveNFeEntrada(SharedVariables.apps.StrConn, p.id_nfe_entrada);
                        // A null key becomes empty. Single quotes are doubled so a quote inside
                        // the key does not end the SQL string literal.
                        string ChaveSegura = (Chave ?? "").Replace("'", "''");
                        if (await sql.ExcSql(SharedVariables.apps.StrConn, $"INSERT INTO nfe_referenciada (id_nfe, chave_nfe, id_clifor, id_nfe_ref, tipo_nfe) VALUES ('{id_nfe.ToString()}','{ChaveSegura}','{item.id_clifor.ToString()}','{p.id_nfe_entrada.ToString()}','E')"))
                        {
                        }
                    }
                }
                IdNFeEntrada = p.id_nfe_entrada;
            }

            // With no ticked eligible rows, or a header insert that returns 0, there is no note to
            // fill, so the method stops.
            if (id_nfe == 0)
            {
                fLoaderNFeTelaToda(false);
                return;
            }
            // "D" is used when the client's state equals the company's own state, otherwise "F".
            // AddProd receives this as a flag that is true for "F".
            SharedVariables.apps.CFOP_fora_estado = "F";
            if (item.uf.Equals(SharedVariables.apps.MeuEstado))
            {
                SharedVariables.apps.CFOP_fora_estado = "D";
            }
            AddProdNFe add_prod = new AddProdNFe();
            #region "Insere Itens"
            // When TipoEscolhaSeletiva is false, the order's product list is re-read through
            // ListaPedidoProduto before items are added.
            if (!TipoEscolhaSeletiva) await sPedido.ListaPedidoProduto(SharedVariables.apps.StrConn, item.id_pedido, 0);
            if (!TipoSeletiva)
            {
                foreach (classPedidoProdCliente p in sPedido.ListPedidoProduto.Where(x => x.producao_auxiliar == false))
                {
                    var produto = await sProduto.ListaProduto(SharedVariables.apps.StrConn, p.id_prod.ToString(), "ID", 0, false);
                    // A row with nothing left to deliver is added only if the user confirms, and
                    // then at its full ordered quantity. Otherwise only the remainder is added.
                    // For example, 10 ordered with 4 delivered adds 6.
                    if (p.qtd <= p.qtd_entregue)
                    {
                        MessageBoxResult result = MessageBox.Show($"O Produto {p.codigo} - {p.descricao} já foi totalmente entregue! Deseja lançar ele na NFe mesmo assim?", "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
                        switch (result)
                        {
                            case MessageBoxResult.Yes:
                                await add_prod.AddProd(SharedVariables.apps.StrConn, id_nfe, "S", 1, "0", produto, item.id_clifor, 55, SharedVariables.apps.CFOP_fora_estado.Equals("F") ? true : false, p.qtd, p.vlr_unit, p.vlr_desc, SharedVariables.apps.id_user, p.id_pedido, p.prc_desc_promo, edtNOrdeCompra.Text.Trim(), Aux.StringToInt(edtNumItem.Text));
                                break;
                            case MessageBoxResult.No:
                                break;
                        }
                    }
                    else
                        await add_prod.AddProd(SharedVariables.apps.StrConn, id_nfe, "S", 1, "0", produto, item.id_clifor, 55, SharedVariables.apps.CFOP_fora_estado.Equals("F") ? true : false, p.qtd - p.qtd_entregue, p.vlr_unit, p.vlr_desc, SharedVariables.apps.id_user, p.id_pedido, p.prc_desc_promo, edtNOrdeCompra.Text.Trim(), Aux.StringToInt(edtNumItem.Text));
                }
            }
            else
            {
                // Selective rows use qtd_envio_nfe as the quantity instead of the ordered or
                // remaining amount.
                foreach (classPedidoProdCliente p in sPedido.ListPedidoProduto.Where(x => x.Check.Equals("T") && x.producao_auxiliar == false))
                {
                    var produto = await sProduto.ListaProduto(SharedVariables.apps.StrConn, p.id_prod.ToString(), "ID", 0, false);
                    if (p.qtd <= p.qtd_entregue)
                    {
                        MessageBoxResult result = MessageBox.Show($"O Produto {p.codigo} - {p.descricao} já foi totalmente entregue! Deseja lançar ele na NFe mesmo assim?", "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
                        switch (result)
                        {
                            case MessageBoxResult.Yes:
                                await add_prod.AddProd(SharedVariables.apps.StrConn, id_nfe, "S", 1, "0", produto, item.id_clifor, 55, SharedVariables.apps.CFOP_fora_estado.Equals("F") ? true : false, p.qtd_envio_nfe, p.vlr_unit, p.vlr_desc, SharedVariables.apps.id_user, p.id_pedido, p.prc_desc_promo, edtNOrdeCompra.Text.Trim(), Aux.StringToInt(edtNumItem.Text));
                                break;
                            case MessageBoxResult.No:
                                break;
                        }
                    }
                    else
                    {
                        // For a note of type "1.6", the fixed code "5124" is passed and the row's
                        // product is also linked to its incoming note through
                        // InsertProdutoNfeEntrada.
                        await add_prod.AddProd(SharedVariables.apps.StrConn, id_nfe, "S", 1, TipoNFOut.Equals("1.6") ? "5124" : "0", produto, item.id_clifor, 55, SharedVariables.apps.CFOP_fora_estado.Equals("F") ? true : false, p.qtd_envio_nfe, p.vlr_unit, p.vlr_desc, SharedVariables.apps.id_user, p.id_pedido, prc_desc_promo, edtNOrdeCompra.Text.Trim(), Aux.StringToInt(edtNumItem.Text));
                        if (TipoNFOut.Equals("1.6"))
                        {
                            InsertProdutoNotaComplementar i_prod = new InsertProdutoNotaComplementar();
                            i_prod.InsertProdutoNfeEntrada(SharedVariables.apps.StrConn, SharedVariables.apps.CRT, p.id_nfe_entrada, id_nfe, 1, TipoNFOut, p.id_prod, p.qtd_envio_nfe, true);
                        }
                    }
                }
            }

            #endregion
            // After the items are in, the choice grid is hidden and the note's totals are
            // recomputed. All ticks are cleared and the checkbox column is hidden, so the next run
            // starts from a clean selection.
            gridEscolhaNFe.Visibility = Visibility.Hidden;
            CalculaTotaisNFe rTotais = new CalculaTotaisNFe();
            rTotais.SelectsTotaisNFe(SharedVariables.apps.StrConn, id_nfe);
            MessageBox.Show("Os Produtos deste Orçamento/Pedido foi adicionado em uma nova NFe ", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            foreach (classPedidoProdCliente p in sPedido.ListPedidoProduto)
                p.Check = "F";
            GridProduto.Columns[0].Visibility = Visibility.Hidden;
            fLoaderNFeTelaToda(false);
        }
    }
}
