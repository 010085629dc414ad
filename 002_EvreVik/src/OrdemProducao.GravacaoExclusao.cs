/*
 * Saves, edits, reverses, cancels and deletes production orders behind the order form, along with
 * several toolbar and form-state handlers. Insert writes a new order header either through a web
 * service or by SQL. Editar updates the selected product row and the header by SQL. Both then
 * patch the matching objects in the s_pedido lists and refresh the grids rather than reloading
 * them. Deleting an order and sending it back to typing both go through EstornaOrdem, which undoes
 * stock movements, reserved stock and demand before it resets, deletes or cancels the order. The
 * shared state is UtimoIdOrdem, id_clifor, id_transp and id_email, the toolbar images' Tag strings
 * that act as a mode switch, and the s_pedido and s_PCP lists bound to the grids.
 */
using ClosedXML.Excel;
using EvreVik.ViewModel;
using FastReport;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Npgsql;
using Selects;
using SharedList;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Threading.Tasks;
using System.Threading;
using ViewModel;

namespace EvreVik
{
    public partial class OrdemProducao : Window
    {

        /// <summary>
        /// Creates a new order header and returns whether it was saved. In the web build the whole
        /// record goes out as JSON and the service's answer is returned as is; nothing is added to
        /// the local list or grid on that path.
        /// </summary>
        private async Task<bool> Insert()
        {
            if (SharedVariables.apps.VersaoWeb)
            {
                var wOrdemProd = new classWebServiceRestFull.classWebOrdemProducao ();
                // The JSON comes from CriaJSonCliente and is sent under the "iOrdem" name.
                return await wOrdemProd.InsertOrUpdate("iOrdem", CriaJSonCliente());
            }
            else
            {
                using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
                {
                    Conex1.Open();

                    // RETURNING id_pedido makes ExecuteScalar hand back the key the database
                    // generated. That key becomes UtimoIdOrdem, which Editar, btnEmail_Click and
                    // btnCancelar_Click later use to find this order.
                    string INSERT = "insert into pedido_cliente (id_clifor, id_prazo_pag, fase_pcp, tipo_frete, id_user, ped_obs, " +
                                                                "id_transp, id_email, tipo) values (@id_clifor, @id_prazo_pag, @fase_pcp, @tipo_frete, @id_user, @ped_obs, " +
                                                                "@id_transp, @id_email, @tipo) returning id_pedido";

                    using (NpgsqlCommand pgCom = new NpgsqlCommand(INSERT, Conex1))
                    {
                        pgCom.Parameters.AddWithValue("id_clifor", id_clifor);
                        // A new order is saved with no payment term, although the in-memory copy
                        // below still carries id_prazo_pag and desc_prazo from the form.
                        pgCom.Parameters.AddWithValue("id_prazo_pag", DBNull.Value);
                        // New orders start in PCP phase 2. EstornaOrdem sets the same value when
                        // it sends an order back to typing.
                        pgCom.Parameters.AddWithValue("fase_pcp", 2);
                        pgCom.Parameters.AddWithValue("tipo_frete", tipo_frete);
                        pgCom.Parameters.AddWithValue("id_user", SharedVariables.apps.id_user);

                        // The observation is read as plain text from the rich text box's flow
                        // document. The trailing line break that this text carries is removed by
                        // Trim, so an untouched box counts as empty and is saved as NULL.
                        string ObsPedido = new TextRange(edtObs.Document.ContentStart, edtObs.Document.ContentEnd).Text;
                        if (ObsPedido.Trim().Equals("")) pgCom.Parameters.AddWithValue("ped_obs", DBNull.Value); else pgCom.Parameters.AddWithValue("ped_obs", ObsPedido.Trim());

                        // Zero is used in memory to mean "no transporter" or "no email" and is
                        // stored as NULL. cbxTrans_SelectionChanged sets id_transp to 0 when the
                        // combo is cleared.
                        if (id_transp == 0) pgCom.Parameters.AddWithValue("id_transp", DBNull.Value); else pgCom.Parameters.AddWithValue("id_transp", id_transp);
                        if (id_email == 0) pgCom.Parameters.AddWithValue("id_email", DBNull.Value); else pgCom.Parameters.AddWithValue("id_email", id_email);

                        pgCom.Parameters.AddWithValue("tipo", "P");

                        try
                        {
                            // ExecuteScalar returns the new id_pedido as object. Convert.ToInt32
                            // turns it into the int key used everywhere else in the form.
                            UtimoIdOrdem = Convert.ToInt32(pgCom.ExecuteScalar());
                            // The new row is added to the bound list by hand, with the values just
                            // written: fase "2", tipo "P", total 0 and today's date. Refreshing
                            // the grid then shows it without another query.
                            s_pedido.ListOrdemProducao.Add(new classOrcamentoPedido(UtimoIdOrdem, id_clifor, cnpj, razaosocial, "", DateTime.Now.Date, id_prazo_pag, desc_prazo, "1",
                                            0.0M, tipo_frete, SharedVariables.apps.id_user, ObsPedido.Trim(), "", id_transp, false, 0, 0,
                                            false, false, id_email, email, "P", "2", "", UF, 0));
                            GridCliente.Items.Refresh();

                            return true;
                        }
                        catch (Exception ex)
                        {
                            // Any failure during execution or the list update is reported three
                            // ways (error email, message box and debug output) and turns into a
                            // false result, so the caller can keep the form in edit mode.
                            e_email.EnviaErro("ORDEM PRODUCAO - Insert()", ex.ToString());
                            MessageBox.Show(ex.Message.ToString());
                            Debug.WriteLine(ex.Message.ToString());
                            return false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Saves edits in two steps. First the selected product row is saved (quantity and delivery
        /// date), then the order header. A missing delivery date stops everything before any SQL
        /// runs. If no product is selected, only the header is updated. The method returns true
        /// only when the header update and its in-memory patch succeed.
        /// </summary>
        private async Task<bool> Editar()
        {
            var item = GridProduto.SelectedItem as classPedidoProdCliente;
            if (item != null)
            {
                string data_entrega = "null";
                // The date goes into the SQL text as a quoted literal. When the short date pattern
                // uses slashes, they are replaced by dots, so "dd/MM/yyyy" is sent as
                // "dd.MM.yyyy".
                if (cbxDataEntrega.SelectedDate != null) data_entrega = "'" + cbxDataEntrega.SelectedDate.Value.ToShortDateString().Replace("/",".") + "'";
                else
                {
                    MessageBox.Show("O campo Data Prevista da Entrega é de preenchimento Obrigatório!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                    // Opens the date picker so the user lands straight on the field that must be
                    // filled.
                    cbxDataEntrega.IsDropDownOpen = true;

                    return false;
                }

                // The quantity is formatted by Aux.ReplaceVirgula before it is placed in the SQL.
                // The row is found by UtimoIdOrdemProd, not by the grid item's id, while the
                // in-memory patch below matches on item.id.
                string UPDATE_PROD = "update pedido_prod_cliente set qtd ='" + Aux.ReplaceVirgula(edtQtd.Value.GetValueOrDefault().ToString()) + "', data_entrega =" + data_entrega + " where id ='" + UtimoIdOrdemProd + "'";

                if (await Update.ExcSql (SharedVariables.apps.StrConn, UPDATE_PROD))
                {
                    // atualiza o objeto
                    try
                    {
                        foreach (classPedidoProdCliente m in s_pedido.ListPedidoProduto)
                        {
                            if (item.id == m.id)
                            {
                                // The quantity to produce is reset to the edited quantity, so any
                                // earlier difference between the two is lost on edit.
                                m.qtd = edtQtd.Value.Value;
                                m.produzir = m.qtd;
                                if (cbxDataEntrega.SelectedDate == null) m.data_entrega = ""; else m.data_entrega = cbxDataEntrega.SelectedDate.Value.ToShortDateString();

                                break;
                            }
                        }
                        GridProduto.Items.Refresh();
                    }
                    catch (Exception ex)
                    {
                        e_email.EnviaErro("ORDEM PRODUCAO - Editar()", ex.ToString());
                        MessageBox.Show(ex.Message.ToString());
                        Debug.WriteLine(ex.Message.ToString());
                    }
                }
            }

            // Each optional header value becomes either a quoted SQL literal or the bare word
            // null, so the UPDATE text can take it directly.
            string _id_transp = "null";
            string _id_email = "null";
            string ped_obs = new TextRange(edtObs.Document.ContentStart, edtObs.Document.ContentEnd).Text;
            // Single quotes are doubled so the observation stays one SQL string literal. For
            // example, it's becomes 'it''s'.
            if (!ped_obs.Trim().Equals("")) ped_obs = "'" + ped_obs.Trim().Replace("'", "''") + "'"; else ped_obs = "null";

            if (id_transp != 0) _id_transp = "'" + id_transp.ToString() + "'";
            if (id_email != 0) _id_email = "'" + id_email.ToString() + "'";

            // The header total is recalculated from the stored products after the product update
            // above, so a changed quantity is already counted.
            decimal vlr_tot_ped = await s_pedido.SelectTotalProd(SharedVariables.apps.StrConn, UtimoIdOrdem);

            string UPDATE_CLIENTE = "update pedido_cliente set id_clifor ='" + id_clifor + "', tipo_frete ='" + tipo_frete + "', ped_obs =" + ped_obs + ", " +
                                    "id_transp =" + _id_transp + ", vlr_tot_ped ='" + Aux.ReplaceVirgula(vlr_tot_ped.ToString()) + "', id_email =" + _id_email + " where id_pedido ='" + UtimoIdOrdem + "'";

            
            if (await Update.ExcSql (SharedVariables.apps.StrConn, UPDATE_CLIENTE ))
            {
                // atualiza o objeto
                try
                {
                    // Only the entry whose id_pedido equals UtimoIdOrdem is patched. The loop
                    // stops at the first match.
                    foreach (classOrcamentoPedido m in s_pedido.ListOrdemProducao)
                    {
                        if (UtimoIdOrdem == m.id_pedido)
                        {
                            m.id_clifor = id_clifor;
                            m.razaosocial = razaosocial;
                            m.id_prazo_pag = id_prazo_pag;
                            m.desc_prazo = desc_prazo;
                            m.tipo_frete = tipo_frete;
                            // The list keeps the raw, untrimmed observation text, while the
                            // database got the trimmed and escaped version.
                            m.ped_obs = new TextRange(edtObs.Document.ContentStart, edtObs.Document.ContentEnd).Text;
                            m.id_transp = id_transp;
                            m.vlr_tot_ped = vlr_tot_ped;
                            m.id_email = id_email;

                            break;
                        }
                    }
                    GridCliente.Items.Refresh();
                    return true;
                }
                catch (Exception ex)
                {
                    e_email.EnviaErro("ORDEM PRODUCAO - Editar()", ex.ToString());
                    MessageBox.Show(ex.Message.ToString());
                    return false;
                }
            }
            // Reached when the header UPDATE reports failure. A product update made above is not
            // undone.
            return false;
        }

        #region "TOOLBAR CLIENTE"  
        // ########################################  TOOL BAR CLIENTE  #################################################################

        private void mnExcluirOrdem_Click(object sender, RoutedEventArgs e)
        {
            // Deleting is refused while Aux.RedeWifi() is true, the machine is not marked
            // heServidor and Trabalha_Wifi is false. If any of those three conditions does not
            // hold, EXCLUIR runs.
            if (Aux.RedeWifi() && !SharedVariables.apps.heServidor && !Trabalha_Wifi)
            {
                MessageBox.Show("Não é possível Excluir uma Ordem de Produção em uma rede WI-FI! Conecte seu computador em uma rede com Cabo...", "SSL Info",
                       MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else EXCLUIR();
      }
        
        /// <summary>
        /// Sends the selected order back to typing. EstornaOrdem(false, false) reverses stock and
        /// demand and resets the phase, but keeps the order and its products.
        /// </summary>
        private void mnDigitacao_Click(object sender, RoutedEventArgs e)
        {
            if (!(GridCliente.SelectedItem is classOrcamentoPedido item)) 
                return;

            if (Aux.RedeWifi() && !SharedVariables.apps.heServidor && !Trabalha_Wifi)
            {
                MessageBox.Show("Não é possível colocar uma Ordem de Produção em digitação em uma rede WI-FI! Conecte seu computador em uma rede com Cabo...", "SSL Info",
                       MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                // The order number is shown padded to five digits. For example, order 42 is
                // displayed as 00042.
                MessageBoxResult result = MessageBox.Show("Deseja colocar essa ordem de produção em digitação?\r\nIsso vai estornar a demanda atual.\r\n\r\n" + item.id_pedido.ToString("00000") + " - " + item.razaosocial + "?", "SSL - Info",
                              MessageBoxButton.YesNo, MessageBoxImage.Question);

                switch (result)
                {
                    case MessageBoxResult.Yes:
                        EstornaOrdem(false, false);
                        break;

                    case MessageBoxResult.No:
                        break;
                }
            }
        }

        /// <summary>
        /// Deletes or cancels the selected order, but only while imgCancelar.Tag is "EA", the
        /// browsing state that btnCancelar_Click sets. Orders whose fase_pedido is 2 or higher are
        /// cancelled, which keeps the rows and marks them. Lower phases are deleted outright. For
        /// example, "2" leads to EstornaOrdem(false, true) and "1" leads to EstornaOrdem(true,
        /// false).
        /// </summary>
        private void EXCLUIR()
        {
            if (!(GridCliente.SelectedItem is classOrcamentoPedido item)) return;

            if (imgCancelar.Tag.Equals("EA"))
            {
                InsertOuEdite = "";
                if (item == null) return;
                if (imgCancelar.Tag.Equals("D"))
                {
                    return;
                }

                if (Aux.StringToInt(item.fase_pedido) > 1)
                {
                    MessageBoxResult resultDELETE = MessageBox.Show("Essa ordem de compra não pode mais ser excluida! Ela será cancelada e sua demanda excluida. Deseja prosseguir?", "SSL - Info",
                                      MessageBoxButton.YesNo, MessageBoxImage.Question);

                    switch (resultDELETE)
                    {
                        case MessageBoxResult.Yes:
                            // The progress bar is shown before the work starts, and EstornaOrdem
                            // hides it again when it finishes.
                            CarregaProgresBar.Visibility = Visibility.Visible;
                            EstornaOrdem(false, true);
                            break;

                        case MessageBoxResult.No:
                            break;
                    }                    
                }
                else
                {
                    MessageBoxResult result = MessageBox.Show("Deseja excluir está ordem de produção emitida para:\r\n\r\n" + item.razaosocial + "\r\n",
                                  "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);

                    switch (result)
                    {
                        case MessageBoxResult.Yes:
                            CarregaProgresBar.Visibility = Visibility.Visible;
                            EstornaOrdem(true, false);
                            break;

                        case MessageBoxResult.No:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Reverses everything the order has moved in stock, then applies one of three endings.
        /// With both flags false it returns to typing. Excluir deletes the order and its products.
        /// Cancelar marks the order cancelled with phase "0". The id is copied out before the
        /// thread starts, so a later change of grid selection cannot redirect the SQL.
        /// </summary>
        private void EstornaOrdem(bool Excluir, bool Cancelar)
        {
            if (!(GridCliente.SelectedItem is classOrcamentoPedido Item)) return;
            if (!(GridCliente.SelectedItem is classOrcamentoPedido itemCliente)) return;
            int id_pedido = itemCliente.id_pedido;

            // The new thread does nothing except post the async delegate back onto the UI
            // dispatcher. All database calls and control updates therefore run on the UI thread,
            // between awaits.
            Thread t = new Thread(delegate ()
            {
                Thread.CurrentThread.IsBackground = true;

                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                    new Action(async delegate ()
                    {
                        CarregaProgresBar.Visibility = Visibility.Visible;

                        //Atualiza a fase do PCP  - Elaboração.
                        if (await Update.ExcSql(SharedVariables.apps.StrConn, "update pedido_prod_cliente set fase_pcp_prod = '1', usar_estoque = '0' where id_pedido = '" + id_pedido + "'"))
                        {
                            await Update.ExcSql(SharedVariables.apps.StrConn, "delete from aux_ordem_pcp where id_ordem ='" + id_pedido + "'");

                            // Estorna todos os produtos para o Estoque e segreta o reservado. E apaga a demanda
                            foreach (classDemanda n in s_PCP.ListDemandaOrdem.Where(i => (i.contem_estrutura == false || i.ax_padrao == 3) && (i.cancelado == false) && (i.controlar_estoque == true)))
                            {
                                // In phase "4" the goods have not left stock yet, so nothing is
                                // reversed from the demand list. The PRODUZIR quantities are
                                // reversed further down instead.
                                if (!Item.fase_pcp.Equals("4")) // Se a fase estiver na fase PRODUZIR não tem o que estornar. Eles não saíram ainda. 
                                {
                                    if (!n.tem_qtd_reservada)
                                    {
                                        // Each reversal is a pair of movements: an "S" with code 2
                                        // out of elaboration, then an "E" back into the line's own
                                        // ax_padrao location, both for the same quantity. A
                                        // failure is logged locally with the current SQL error and
                                        // the sequence continues, so the two halves can end up
                                        // unbalanced.
                                        if (!await inEstoque.InsertEstoqueMovimentos(SharedVariables.apps.StrConn, "S", "S", n.id_prod, n.qtd, 2, "ORDEM PRODUCAO " + id_pedido.ToString("00000") + " ESTORNO SAI DA ELABORAÇÃO", SharedVariables.apps.id_user, "OP", id_pedido))
                                        {
                                            SQLite.InsertLogErroOP(id_pedido, SharedVariables.apps.ErrosSQL);
                                        }
                                        if (!await inEstoque.InsertEstoqueMovimentos(SharedVariables.apps.StrConn, "E", "S", n.id_prod, n.qtd, n.ax_padrao, "ORDEM PRODUCAO " + id_pedido.ToString("00000") + " ESTORNO ENTRA NO ESTOQUE", SharedVariables.apps.id_user, "OP", id_pedido))
                                        {
                                            SQLite.InsertLogErroOP(id_pedido, SharedVariables.apps.ErrosSQL);
                                        }
                                    }
                                }
                            }


                            // Subtrair PRODUZIR da OP
                            if (Item.fase_pcp.Equals("4"))
                            {
                                foreach (classPedidoProdCliente k in s_pedido.ListPedidoProduto.Where(k => k.controlar_estoque == true))
                                {
                                    // For phase "4" orders, each stock-controlled product's
                                    // produzir quantity is taken out with code 3.
                                    if (!await inEstoque.InsertEstoqueMovimentos(SharedVariables.apps.StrConn, "S", "S", k.id_prod, k.produzir, 3, "ORDEM PRODUCAO " + id_pedido.ToString("00000") + " ESTORNO", SharedVariables.apps.id_user, "OP", id_pedido))
                                    {
                                        SQLite.InsertLogErroOP(id_pedido, SharedVariables.apps.ErrosSQL);
                                    }
                                }
                            }

                            // Atualiza o Reservado do PCP
                            await s_PCP.ListaEstoqueReservado(SharedVariables.apps.StrConn, id_pedido);

                            // Each reserved quantity leaves the reserve with code 4 and returns to
                            // its ax_padrao location. The reserve row is then reduced by the same
                            // amount. For example, a reserve of 10 for one product is moved back
                            // in full and left at 0.
                            foreach (classEstoqueReservado n in s_PCP.ListEstoqueReservado.Where(m => m.controlar_estoque == true))
                            {
                                if (!await inEstoque.InsertEstoqueMovimentos(SharedVariables.apps.StrConn, "S", "S", n.id_prod, n.qtd, 4, "ORDEM PRODUCAO " + id_pedido.ToString("00000") + " ESTORNO SAI DO RESERVADO", SharedVariables.apps.id_user, "OP", id_pedido))
                                {
                                    SQLite.InsertLogErroOP(id_pedido, SharedVariables.apps.ErrosSQL);
                                }

                                if (!await inEstoque.InsertEstoqueMovimentos(SharedVariables.apps.StrConn, "E", "S", n.id_prod, n.qtd, n.ax_padrao, "ORDEM PRODUCAO " + id_pedido.ToString("00000") + " ESTORNO", SharedVariables.apps.id_user, "OP", id_pedido))
                                {
                                    SQLite.InsertLogErroOP(id_pedido, SharedVariables.apps.ErrosSQL);
                                }

                                if (!await Update.ExcSql(SharedVariables.apps.StrConn, "update estoque_prod_reservado set qtd = qtd - '" + Aux.ReplaceVirgula(n.qtd.ToString()) + "' where id_pedido ='" + id_pedido + "' and id_prod ='" + n.id_prod + "'"))
                                {
                                    SQLite.InsertLogErroOP(id_pedido, SharedVariables.apps.ErrosSQL);
                                }                                
                            }

                            //Apaga a demanda
                            if (!await Update.ExcSql(SharedVariables.apps.StrConn, "delete from produto_demanda where id_pedido = '" + id_pedido + "'"))
                            {
                                SQLite.InsertLogErroOP(id_pedido, SharedVariables.apps.ErrosSQL);
                            }

                            // The demand rows are already deleted, so the bound list is emptied to
                            // match. GridDemanda is refreshed at the end.
                            s_PCP.ListDemandaOrdem.Clear();

                            //Só exclui o finais de Estoque da PRODUÇÃO
                            if (!Cancelar)
                            {
                                // Rows marked producao_auxiliar are removed on delete and on
                                // return to typing. A cancelled order keeps them.
                                await Update.ExcSql(SharedVariables.apps.StrConn, "delete from pedido_prod_cliente where id_pedido ='" + id_pedido + "' and producao_auxiliar = true");
                            }
                        }


                        // This block is skipped only when both flags are true, which no call here
                        // does. It therefore also runs before a delete, and it resets phases even
                        // when the first stock step failed.
                        if (!Excluir || !Cancelar)
                        {
                            // Atualiza a fase na Ordem de Produção para voltar para a DIGITAÇÃO
                            if (await Update.ExcSql(SharedVariables.apps.StrConn, "update pedido_cliente set fase_pcp ='2' where id_pedido = '" + id_pedido + "'"))
                            {
                                // The in-memory row only follows the database when the header
                                // UPDATE succeeds.
                                Item.fase_pcp = "2";
                                GridCliente.Items.Refresh();
                            }

                            // Atualiza a fase nas Ordem de Produção para voltar para a DIGITAÇÃO
                            await Update.ExcSql(SharedVariables.apps.StrConn, "update pedido_prod_cliente set qtd_produzida = '0', usar_estoque = '0', fase_pcp_prod ='1', aux_verificado = 'F' where id_pedido = '" + id_pedido + "'");
                        }

                        if (Excluir)
                        {

                            string DELETE_PROD = "delete from pedido_prod_cliente where id_pedido = '" + id_pedido + "'";

                            // The header is deleted only after its product rows are gone. If the
                            // product delete fails, the order stays in the database and in the
                            // list.
                            if (await Update.ExcSql (SharedVariables.apps.StrConn, DELETE_PROD))
                            {
                                s_pedido.ListPedidoProduto.Clear();
                                GridProduto.Items.Refresh();
                                // Limpar also clears the grid selection and the product grid, so
                                // the form shows no order after a delete.
                                Limpar();

                                string DELETE_ORDEM = "delete from pedido_cliente where id_pedido = '" + id_pedido + "'";

                                if (await Update.ExcSql (SharedVariables.apps.StrConn, DELETE_ORDEM))
                                {
                                    s_pedido.ListOrdemProducao.Remove(itemCliente);
                                    GridCliente.Items.Refresh();
                                }
                            }
                        }

                        if (Cancelar)
                        {
                            // Products are flagged first, and the header phase "0" is written only
                            // if that succeeds. The in-memory rows are then flagged the same way
                            // without waiting for the header result.
                            if (await Update.ExcSql(SharedVariables.apps.StrConn, "update pedido_prod_cliente set cancelado_ordem = 'T' where id_pedido = '" + id_pedido + "'"))
                            {
                                await Update.ExcSql(SharedVariables.apps.StrConn,"update pedido_cliente set fase_pcp ='0' where id_pedido = '" + id_pedido + "'");
                                itemCliente.fase_pcp = "0";

                                foreach (classPedidoProdCliente n in s_pedido.ListPedidoProduto) 
                                {
                                    n.cancelado_ordem = true;
                                }
                            }
                        }

                        // The product grid is reloaded from the database for the same id, so it
                        // shows the final state whichever path ran.
                        GridProduto.ItemsSource = await s_pedido.ListaPedidoProduto(SharedVariables.apps.StrConn, id_pedido, 0);
                        GridCliente.Items.Refresh();
                        GridProduto.Items.Refresh();
                        GridDemanda.Items.Refresh();
                        Restaurar();
                        CarregaProgresBar.Visibility = Visibility.Hidden;
                    }));
            });

            t.Start();
        }

        /// <summary>
        /// One button, two meanings. With Tag "CA" it abandons the current insert or edit and
        /// returns the form to browsing. With Tag "EA" it deletes through EXCLUIR.
        /// </summary>
        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            var item = GridCliente.SelectedItem as classOrcamentoPedido;
            
            if (imgCancelar.Tag.Equals("CA"))
            {
                InsertOuEdite = "";
                if (item != null)
                {
                    // Orders past fase_pedido 2 cannot be edited, so the edit button is disabled
                    // for them.
                    if (Aux.StringToInt(item.fase_pedido) > 2)
                    {
                        imgEditar.Tag = "D";
                    }
                    else
                    {
                        imgEditar.Tag = "A";
                    }
                }
                else
                {
                    imgEditar.Tag = "D";

                    Limpar();
                    // A zero alpha makes this brush fully transparent, whatever its RGB values.
                    BrushMenos.Color = Color.FromArgb(0, 22, 122, 0);
                }
                Habilitar(false);
                imgAddProd.Tag = "D";

                imgAdd.Tag = "A";
                imgOk.Tag = "D";
                // Setting "EA" here is what lets a second press of this button, or EXCLUIR, act as
                // delete.
                imgCancelar.Tag = "EA";

                // Posiciona no item.                
                foreach (classOrcamentoPedido m in GridCliente.ItemsSource)
                {
                    if (m.id_pedido == UtimoIdOrdem)
                    {
                        GridCliente.SelectedItem = m;
                        GridCliente.ScrollIntoView(m);
                        GridCliente.Focus();
                        break;
                    }
                }
            }
            else if (imgCancelar.Tag.Equals("EA"))
            {
                InsertOuEdite = "";
                if (item == null) return;
                if (imgCancelar.Tag.Equals("D"))
                {
                    return;
                }

                EXCLUIR();                
            }
        }

        /// <summary>
        /// Opens the email dialog for the selected order. The order id passed is UtimoIdOrdem,
        /// while the customer id and recipient come from the selected row. "OR" is passed as the
        /// send type.
        /// </summary>
        private async void btnEmail_Click(object sender, RoutedEventArgs e)
        {
            if (!(GridCliente.SelectedItem is classOrcamentoPedido item)) return;
            string EmailDestinatario = item.email;

            // Send e_mail
            var envio_email = new EmailEnvio
            {
                Owner = Owner,
            };

            await envio_email.PassaIdOrdem(item.id_clifor, UtimoIdOrdem, EmailDestinatario, "OR");

            // ShowDialog returns true only when the dialog confirms a send. Only then is the row's
            // fase_pedido moved to "2" and its products reloaded.
            if (envio_email.ShowDialog() == true)
            {
                item.fase_pedido = "2";
                GridCliente.Items.Refresh();
                GridProduto.ItemsSource = await s_pedido.ListaPedidoProduto(SharedVariables.apps.StrConn, UtimoIdOrdem, 0);
            }
        }

        private void btnImprimir_Click(object sender, RoutedEventArgs e)
        {
            // Counts the printers installed on this machine. With none, the report choice panel is
            // never shown.
            if (System.Drawing.Printing.PrinterSettings.InstalledPrinters.Count == 0)
            {
                MessageBox.Show("Você não tem nenhum drive de impressora instalada!", "SSL - Info",
                                           MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else gridEscolhaRelatorio.Visibility = Visibility.Visible;
        }

        #endregion

        /// <summary>
        /// Resets every entry field and both grids to an empty state. It is used after a delete and
        /// when cancelling with no order selected.
        /// </summary>
        private void Limpar()
        {
            edtCliente.Text = "";
            cbxTrans.SelectedIndex = -1;
            cbxEmail.SelectedIndex = -1;

            GridCliente.SelectedIndex = -1;
            cbxDataEntrega.SelectedDate = null;

            edtCodProd.Text = "";
            edtDescProd.Text = "";
            edtQtd.Value = 0;
            edtObs.Document.Blocks.Clear();
            GridProduto.ItemsSource = null;
            txtQtd.Text = "Qtd:";
            edtNOrdeCompra.Text = "";
        }

        /// <summary>
        /// Switches the form between editing (SimNao true) and browsing, and stores the choice in
        /// Habilit. The date and transporter fields always follow SimNao.
        /// </summary>
        private void Habilitar(bool SimNao)
        {
            Habilit = SimNao;
            var item = GridCliente.SelectedItem as classOrcamentoPedido;

            global::ViewModel.Util.TrocaCor(cbxDataEntrega, SimNao);
            global::ViewModel.Util.TrocaCor(cbxTrans, SimNao);

            // Orders whose fase_pcp is 3 or more keep the customer, product and quantity fields
            // locked in either mode. Only the observation can still be typed, and no product can
            // be added. For example, phase "3" with SimNao true allows editing of the observation
            // alone. Phase "2" unlocks everything and sets imgAddProd to "A".
            if (item != null && !(Aux.StringToInt(item.fase_pcp) < 3))
            {
                if (SimNao)
                {
                    global::ViewModel.Util.TrocaCor(edtCliente, false);
                    global::ViewModel.Util.TrocaCor(edtCodProd, false);
                    global::ViewModel.Util.TrocaCor(edtQtd, false);
                    global::ViewModel.Util.TrocaCor(btnCalcQtd, false);

                    global::ViewModel.Util.TrocaCor(edtObs, SimNao);

                    imgAddCliente.Tag = (SimNao) ? "A" : "D";

                    edtQtd.IsReadOnly = true;
                    edtObs.IsReadOnly = false;
                    // Both grids are disabled while editing, so the selected order cannot change
                    // under an unsaved edit.
                    GridProduto.IsEnabled = !SimNao;
                    GridCliente.IsEnabled = !SimNao;
                    cbxTrans.IsReadOnly = true;

                    imgAddProd.Tag = "D";
                }
                else
                {
                    global::ViewModel.Util.TrocaCor(edtCliente, false);
                    global::ViewModel.Util.TrocaCor(edtCodProd, false);
                    global::ViewModel.Util.TrocaCor(edtQtd, false);
                    global::ViewModel.Util.TrocaCor(btnCalcQtd, false);

                    global::ViewModel.Util.TrocaCor(edtObs, SimNao);

                    imgAddCliente.Tag = (SimNao) ? "A" : "D";

                    edtQtd.IsReadOnly = true;
                    edtObs.IsReadOnly = false;
                    GridProduto.IsEnabled = !SimNao;
                    GridCliente.IsEnabled = !SimNao;
                    cbxTrans.IsReadOnly = true;

                    imgAddProd.Tag = "D";
                }                    
            }
            else
            {
                global::ViewModel.Util.TrocaCor(edtCliente, SimNao);
                global::ViewModel.Util.TrocaCor(edtCodProd, SimNao);
                global::ViewModel.Util.TrocaCor(edtQtd, SimNao);
                global::ViewModel.Util.TrocaCor(btnCalcQtd, SimNao);

                global::ViewModel.Util.TrocaCor(edtObs, SimNao);

                imgAddCliente.Tag = (SimNao) ? "A" : "D";

                edtQtd.IsReadOnly = !SimNao;
                edtObs.IsReadOnly = !SimNao;
                GridProduto.IsEnabled = !SimNao;
                GridCliente.IsEnabled = !SimNao;
                cbxTrans.IsReadOnly = !SimNao;

                if (SimNao) imgAddProd.Tag = "A"; else imgAddProd.Tag = "D";
            }
        }

        private void cbxTrans_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The selected item is wrapped in a one-element list, so the loop below runs exactly
            // once. A cleared combo gives a null entry, which Cast lets through.
            Lista = new List<object>
            {
                cbxTrans.SelectedItem
            };

            foreach (var c in Lista.Cast<classListClifor>())
            {
                // Resetting to 0 first means a cleared combo leaves no transporter. Insert and
                // Editar then store NULL.
                id_transp = 0;
                if (c == null) continue;
                id_transp = c.id_clifor;
                // The chosen transporter's name is also published through SharedVariables.apps.
                SharedVariables.apps.transportador = c.razaosocial;
                break;
            }
        }

        private void CadProduto_Click(object sender, RoutedEventArgs e)
        {
            // The product id and the order-row id are written to SharedVariables.apps before the
            // product form opens, so they are set while that dialog is showing.
            if (!(GridProduto.SelectedItem is classPedidoProdCliente item)) return;
            SharedVariables.apps.id_produto = item.id_prod;

            SharedVariables.apps.id_tab_prod_ordem = item.id;

            AbreCadastro();
        }

        /// <summary>
        /// Shows the product form modally. When it closes with true, the product photo is reloaded.
        /// In both outcomes the shared product id is reset to 0, so no stale id remains for the
        /// next caller.
        /// </summary>
        private void AbreCadastro()
        {
            var produto = new cad_produto
            {
                Owner = Owner
            };

            var UnloadProd = produto.ShowDialog();

            if (UnloadProd == true)
            {
                // The id must be copied here. The dispatched delegate runs only after the line
                // that resets SharedVariables.apps.id_produto to 0, so reading the shared value
                // inside it would load photo 0.
                int id_prod = SharedVariables.apps.id_produto;

                // As in EstornaOrdem, the thread only posts work back to the UI dispatcher. The
                // photo query and image updates run on the UI thread while the loader image is
                // visible.
                Thread t = new Thread(delegate ()
                {
                    Thread.CurrentThread.IsBackground = true;

                    Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                        new Action(async delegate ()
                        {
                            LoaderImage2.Visibility = Visibility.Visible;

                            myFoto.Source = await auxFoto.SelectFoto(id_prod, SharedVariables.apps.StrConn);

                            if (myFoto.Source == null)
                            {
                                // A product with no stored photo shows the placeholder image from
                                // the Icons assembly resources.
                                myFoto.Source = new BitmapImage(new Uri("/Icons;component/ImagensComum/semfoto.png", UriKind.RelativeOrAbsolute));
                            }

                            LoaderImage2.Visibility = Visibility.Collapsed;
                        }));
                });

                t.Start();

                SharedVariables.apps.id_produto = 0;
            }
            else
            {
                SharedVariables.apps.id_produto = 0;
            }
        }
    }
}
