/*
 * Holds the edit, delete, email and clear actions of the order and quote window. Editar saves the
 * selected product line and then the order header. Each save goes either to a web service as a
 * JSON string or straight to PostgreSQL through Npgsql, chosen by SharedVariables.apps.VersaoWeb.
 * It then copies the new values into the in-memory lists bound to GridProduto and GridCliente. The
 * two delete handlers check production and invoice state, ask for confirmation, remove product
 * rows before the header row, and drop the selected list entry. The string Tag values on the image
 * controls act as mode flags shared by these handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using EvreVik.Email;
using EvreVik.Selects;
using EvreVik.ViewModel;
using Npgsql;

namespace EvreVik
{
    /// <summary>
    /// Interaction logic for OrcamentoPedido.xaml
    /// </summary>
    public partial class OrcamentoPedido : Window
    {

        #region GRAVAR E EDITAR DADOS

        /// <summary>
        /// Returns false when the delivery date is missing, the line save fails or the header save
        /// fails, and true only after the header update succeeds. With no product row selected, the
        /// line save is skipped and only the header is saved.
        /// </summary>
        private async Task<bool> Editar()
        {
            // Each of these starts as the literal text null so it can go unquoted into SQL. It
            // becomes a single-quoted literal when a value exists.
            string data_entrega = "null";
            string _id_email = "null";
            string _id_transp = "null";
            string num_oc_cliente = "null";




            // The product line being edited is the one selected in GridProduto. The SQL update
            // further down targets UtimoIdOrdemProd, while the in-memory copy is matched on
            // item.id.
            ViewModel.classPedidoProdCliente item = this.GridProduto.SelectedItem as ViewModel.classPedidoProdCliente;
            if (item!=null)
            {
                // The short date has its slashes replaced by dots and is wrapped in quotes. A
                // dd/MM/yyyy date becomes 'dd.MM.yyyy'.
                if (cbxDataEntrega.SelectedDate.HasValue) data_entrega = "'"+cbxDataEntrega.SelectedDate.Value.ToShortDateString().Replace("/", ".")+"'";
                else
                {
                    // A missing date stops the whole edit, header included, and opens the picker
                    // so the user can choose one.
                    MessageBox.Show("O campo Data Prevista da Entrega é de preenchimento Obrigatório!", "SSL - Campo Obrigatório",
                        MessageBoxButton.OK, MessageBoxImage.Information);
                    cbxDataEntrega.IsDropDownOpen = true;
                    return false;
                }

                if (cbxEmail.SelectedIndex > -1)
                {
                    // With an email selected and an id_email of 0, this leaves the text 0 in
                    // place, because the later quoting step only runs for nonzero ids.
                    _id_email = id_email.ToString();
                }


                // Runs before edtTotal is read, since both save paths below send edtTotal.Value.
                CalculaTotal();
                bool Atualizar = false;
                if (SharedVariables.apps.VersaoWeb)
                {
                    // The web path sends the date through Aux.FormatData_MMddyyyy instead of the
                    // dotted SQL literal. It passes an empty cod_cliente, which the builder turns
                    // into null.
                    string StringJson = CriaStringJSonProd(edtTotal.Value.Value, Aux.FormatData_MMddyyyy(cbxDataEntrega.SelectedDate.Value),"");


                    // A false result from the service ends the edit before the header is touched.
                    Atualizar = await wOrcamentoPedido.InsertUpdateProdutoCliente("uProdutoCliente", StringJson);
                    if (!Atualizar)return false;
                }
                else
                {
                    using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
                    {
                        Conex1.Open();
                        // Only qtd is bound as a parameter. The money values go through
                        // Aux.ConverterDecimalString, and the item number goes through
                        // Aux.StringToInt, so non-numeric text is converted before it is sent.
                        string UPDATE = "update pedido_prod_cliente set qtd =@qtd, vlr_unit ='" + Aux.ConverterDecimalString(edtValor.Value.Value) + "', vlr_desc ='" + Aux.ConverterDecimalString(edtDesconto.Value.Value) + "', vlr_total ='" + Aux.ConverterDecimalString(edtTotal.Value.Value) + "', data_entrega =" + data_entrega + ", num_item_cli ='" + Aux.StringToInt(edtNumItem.Text) + "'  where id ='" + UtimoIdOrdemProd + "'";
                        using (NpgsqlCommand pgCom = new NpgsqlCommand(UPDATE, Conex1))
                        {
                            // The quantity is sent as text with NpgsqlDbType.Unknown, so
                            // PostgreSQL infers its type from the qtd column.
                            pgCom.Parameters.Add(new NpgsqlParameter("qtd", NpgsqlTypes.NpgsqlDbType.Unknown) { Value = Aux.ReplaceVirgula(edtQtd.Text) });
                            try
                            {
                                pgCom.ExecuteNonQuery();
                                Atualizar = true;
                            }
                            catch (Exception s)
                            {
                                // The full exception is mailed with the method label and the
                                // message is shown. Returning false here skips the header update.
                                e_email.EnviaErro("OrçamentoPedido - Editar()", s.ToString());


                                MessageBox.Show(s.Message);
                                System.Diagnostics.Debug.WriteLine(s.Message);
                                return false;
                            }

                        }

                    }

                }

                // Mirrors the saved values into the list GridProduto shows. The list is filtered
                // on producao_auxiliar the same way the grid binding is, and the loop stops at the
                // first id match.
                if (Atualizar)
                {
                    foreach (ViewModel.classPedidoProdCliente c in sPedido.ListPedidoProduto.Where(x => x.producao_auxiliar == false))
                    {
                        if ( item.id == c.id )
                        {
                            c.qtd = edtQtd.Value.Value;
                            c.vlr_unit = edtValor.Value.Value;
                            c.vlr_desc = edtDesconto.Value.Value;
                            c.vlr_total = edtTotal.Value.Value;
                            c.num_item_cli = Aux.StringToInt(edtNumItem.Text);
                            if (!cbxDataEntrega.SelectedDate.HasValue) c.data_entrega = "";
                            else c.data_entrega = cbxDataEntrega.SelectedDate.Value.ToShortDateString();

                            break;
                        }

                    }
                }

                // Refresh makes the grid re-read the properties just changed on the row object.
                GridProduto.Items.Refresh();

            }

            // A TextRange over the whole FlowDocument ends with a paragraph break, so the text is
            // trimmed before the empty check. For example, "abc" plus a line break becomes 'abc'.
            string ped_obs = new TextRange(edtObsPedido.Document.ContentStart,edtObsPedido.Document.ContentEnd).Text;
            if (!ped_obs.Trim().Equals("")) ped_obs = "'"+ped_obs.Trim()+"'";
            else ped_obs = "null";


            // An id of 0 means no carrier or email was chosen, so the text null is kept.
            if (id_transp != 0) _id_transp = "'" + id_transp + "'";
            if (id_email != 0) _id_email = "'" + id_email + "'";

            if (!edtNOrdeCompra.Text.Trim().Equals("")) num_oc_cliente = "'"+edtNOrdeCompra.Text.Trim()+"'";
            // The total is read for UtimoIdOrdem only after the line update above has finished.
            decimal vlr_tot_ped = await sPedido.SelectTotalProd(SharedVariables.apps.StrConn, UtimoIdOrdem);
            // A repeated purchase order number only triggers a warning. The save still continues.
            if (!num_oc_cliente.Equals("null") && !num_oc_cliente.Equals("0"))
            {
                // The quotes added above are stripped again before the lookup by client and
                // number.
                List<int> ListId_Pedido = await sPedido.VerificaSeOrdemClienteJaExiste(SharedVariables.apps.StrConn, id_clifor, num_oc_cliente.Replace("'","").Trim());

                foreach(int n in ListId_Pedido)
                {
                    // The current order's own id is ignored, so a warning appears only when
                    // another order of this client already uses the number. One warning is shown
                    // at most.
                    if (n != UtimoIdOrdem)
                    {
                        MessageBox.Show("Você ja possui um pedido para este este número de OC: " + num_oc_cliente.Replace("'", "").Trim(), "Ordem de Compra Repetida",
                            MessageBoxButton.OK, MessageBoxImage.Warning);
                        break;
                    }
                }
            }


            if (SharedVariables.apps.VersaoWeb)
            {
                // Single quotes are removed from every value, including any apostrophes the user
                // typed in the observation. A missing observation or email id is passed on as the
                // text null.
                string StringJson = CriaStringJSonPedido(vlr_tot_ped,ped_obs.Replace("'",""), _id_email.Replace("'", ""), num_oc_cliente.Replace("'", ""));


                if (await wOrcamentoPedido.InsertUpdatePedidoCliente("uPedidoCliente", StringJson))
                {
                    GridCliente.Items.Refresh();
                    return true;
                }
                else return false;


            }
            else
            {
                using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
                {
                    Conex1.Open();
                    // ped_obs and num_oc_cliente are bound as parameters. The ids, freight type
                    // and total are written into the statement text, and the row is chosen by
                    // UtimoIdOrdem.
                    string UPDATE = "update pedido_cliente set id_clifor ='" + id_clifor + "', id_prazo_pag ='" + id_prazo_pag + "', tipo_frete ='" + tipo_frete + "', ped_obs =@ped_obs, id_transp =" + _id_transp + ", vlr_tot_ped ='" + Aux.ReplaceVirgula(vlr_tot_ped.ToString()) + "', id_email =" + _id_email + ", num_oc_cliente=@num_oc_cliente where id_pedido ='" + UtimoIdOrdem + "'";
                    using (NpgsqlCommand pgCom = new NpgsqlCommand(UPDATE, Conex1))
                    {
                        // Substring(1, Length - 2) removes the quotes added earlier, so 'abc' is
                        // stored as abc. The text null becomes DBNull.
                        pgCom.Parameters.AddWithValue("ped_obs", ped_obs.Equals("null") ? (object)DBNull.Value : ped_obs.Substring(1, ped_obs.Length - 2));
                        pgCom.Parameters.AddWithValue("num_oc_cliente", num_oc_cliente.Equals("null") ? (object)DBNull.Value : num_oc_cliente.Substring(1, num_oc_cliente.Length - 2));
                        try
                        {
                            pgCom.ExecuteNonQuery();

                            //Pesquisa id, e Atualiza DataGrid
                            foreach (ViewModel.classOrcamentoPedido c in sPedido.ListOrcamentoPedido)
                            {
                                // Copies the saved header into the matching row of
                                // ListOrcamentoPedido. The observation is read again untrimmed
                                // from the editor.
                                if (UtimoIdOrdem == c.id_pedido)
                                {
                                    c.id_clifor = id_clifor;
                                    c.razaosocial = razaosocial;

                                    c.id_prazo_pag = id_prazo_pag;
                                    c.desc_prazo = desc_prazo;

                                    c.tipo_frete = tipo_frete;
                                    c.ped_obs = new TextRange(edtObsPedido.Document.ContentStart, edtObsPedido.Document.ContentEnd).Text;

                                    c.id_transp = id_transp;
                                    c.vlr_tot_ped = vlr_tot_ped;

                                    c.id_email = id_email;

                                    c.num_oc_cliente = edtNOrdeCompra.Text.Trim();



                                    break;
                                }

                            }

                            GridCliente.Items.Refresh();
                            return true;
                        }
                        catch (Exception s)
                        {
                            // The error mail carries the SQL text along with the exception, unlike
                            // the line-save error.
                            e_email.EnviaErro("OrçamentoPedido - Editar()", UPDATE + " - " + s.ToString());


                            MessageBox.Show(s.Message);
                            return false;
                        }
                    }

                }


            }

        }

        /// <summary>
        /// Builds a one-element JSON array in which every value, including null, is written as a
        /// JSON string. Only ped_obs passes through Aux.EscapaJson. Zero carrier and representative
        /// ids, and an empty or 0 email id, are sent as null. If building throws, the exception is
        /// shown and an empty string is returned.
        /// </summary>
        private string CriaStringJSonPedido(decimal vlr_tot_ped, string ped_obs, string _id_email, string num_oc_cliente)
        {
            string StringJson = "";
            if (_id_email.Equals("") || _id_email.Equals("0")) _id_email = "null";

            try
            {
                StringJson = "[{\"id_pedido\":\"" + UtimoIdOrdem+"\",\"id_clifor\":\"" + id_clifor +
                    "\",\"id_user\":\"" + SharedVariables.apps.id_user +
                    "\",\"id_prazo_pag\":\"" + id_prazo_pag +
                    "\",\"tipo_frete\":\"" + tipo_frete +
                    "\",\"ped_obs\":\"" + Aux.EscapaJson(ped_obs) + "\",\"id_transp\":\"" + (id_transp.ToString().Equals("0") ? "null" : id_transp.ToString()) +
                    "\",\"vlr_tot_ped\":\"" + Aux.ReplaceVirgula(vlr_tot_ped.ToString()) +
                    "\",\"id_email\":\"" + _id_email +
                    "\",\"tipo\":\"" + TipoCadastro + "\",\"num_oc_cliente\":\"" + num_oc_cliente +
                    "\",\"id_representante\":\"" + (id_representante.ToString().Equals("0") ? "null" : id_representante.ToString()) + "\"}]";
            }
            catch (Exception e)
            { MessageBox.Show(e.ToString()); }

            return StringJson;
        }

        /// <summary>
        /// Builds the product-line JSON in the same one-element array shape. With UtimoIdOrdemProd
        /// 7, UtimoIdOrdem 3 and an empty cod_cliente, the text starts with id 7 and id_pedido 3
        /// and carries cod_cliente null, each value as a quoted string. qtd comes from the raw
        /// edtQtd text, while the unit price and discount come from the numeric control values.
        /// </summary>
        private string CriaStringJSonProd(decimal vTotal, string data_entrega, string cod_cliente)
        {
            string StringJson = "";
            try
            {
                StringJson = "[{\"id\":\"" + UtimoIdOrdemProd + "\",\"id_pedido\":\"" + UtimoIdOrdem + "\",\"id_prod\":\"" + Id_Produto + "\",\"cod_cliente\":\""+ (cod_cliente.Equals("") ? "null" : cod_cliente) +"\",\"aliq_ipi\":\"" + Aux.ReplaceVirgula(IPI) + "\",\"qtd\":\"" + Aux.ReplaceVirgula(edtQtd.Text) + "\",\"vlr_unit\":\"" + Aux.ConverterDecimalString(edtValor.Value.Value) + "\",\"vlr_desc\":\"" + Aux.ConverterDecimalString(edtDesconto.Value.Value) + "\",\"vlr_total\":\"" + Aux.ReplaceVirgula(vTotal.ToString()) + "\",\"data_entrega\":\"" + data_entrega + "\"}]";

            }
            catch (Exception e)
            { MessageBox.Show(e.ToString()); }


            return StringJson;
        }
        #endregion

        #region MENU EXCLUIR ORÇAMENTO E PEDIDO
        /// <summary>
        /// Context-menu delete that acts only while imgCancelar.Tag is EA. It blocks orders in
        /// production phase 4 or orders that already produced an invoice. It then deletes through
        /// the web service or through three direct SQL statements.
        /// </summary>
        private async void MenuItem_Click(object sender, RoutedEventArgs e)
        {

            ViewModel.classOrcamentoPedido item = this.GridCliente.SelectedItem as ViewModel.classOrcamentoPedido;
            if (item==null) return;
            string Msg = "";


            if (imgCancelar.Tag.Equals("EA"))
            {

                InsertOuEdite = "";
                if (item == null) return;
                if (imgCancelar.Tag.Equals("D")) return;

                int FasePCP = await sPedido.VerificaStatusOrdemProducao(SharedVariables.apps.StrConn, item.id_pedido);

                // Only phase 4 passes this integer range, so phases 3 and 5 still allow deletion
                // here.
                if (FasePCP > 3 && FasePCP < 5)// Pedido sendo produzido
                {
                    Msg = "A produção desse pedido já foi iniciada! Este Pedido não pode mais ser excluido. Para poder excluir esse pedido a produção deve ser estornada!";
                    MessageBox.Show(Msg, "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;

                }

                
                // The prompt text depends on tipo. Any tipo other than O, P or V leaves Msg empty,
                // so only the company name is asked about.
                if (item.tipo.Equals("O")) Msg = "Deseja excluir este Orçamento emitido para:\r\n\r\n";
                else if (item.tipo.Equals("P") || item.tipo.Equals("V")) Msg = "Deseja excluir este Pedido emitido para:\r\n\r\n";

                MessageBoxResult result = MessageBox.Show(
                    Msg + item.razaosocial + "\r\n",
                    "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);


                switch (result)
                {
                    case MessageBoxResult.Yes:

                        int id_pedido = item.id_pedido;

                        // A count above zero means an invoice was already generated from this
                        // order, and deletion stops before any row is touched.
                        if (await sPedido.VerificaPedidoGerouNFe(SharedVariables.apps.StrConn, id_pedido) > 0)
                        {
                            MessageBox.Show("Já foi gerado uma Nota Fiscal a partir desse pedido! Esse pedido não pode mais ser excluído! Se for o caso você pode cancelar esse pedido...",
                                "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                            return;
                        }


                        if (SharedVariables.apps.VersaoWeb)
                        {

                            if (await wOrcamentoPedido.DeletaPedidoCliente(item.id_pedido.ToString()))
                            {
                                sPedido.ListPedidoProduto.Clear();
                                GridProduto.Items.Refresh();
                                Limpar();

                                // Removing by GridCliente.SelectedIndex requires the grid to show
                                // ListOrcamentoPedido in the same order, unsorted and unfiltered.
                                sPedido.ListOrcamentoPedido.RemoveAt(GridCliente.SelectedIndex);
                                GridCliente.Items.Refresh();
                            }

                        }
                        else
                        {

                            using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
                            {
                                try
                                {
                                    Conex1.Open();
                                    if (item != null)
                                    {
                                        // Product rows are deleted first, then nfe_produtos links
                                        // are set to null, then the header row goes. This way
                                        // nothing still points at id_pedido when the header row is
                                        // removed.
                                        string DELETE_PROD = "delete from pedido_prod_cliente where id_pedido = '" + id_pedido + "'";
                                        using (NpgsqlCommand pgCom = new NpgsqlCommand(DELETE_PROD, Conex1))
                                        {
                                            try
                                            {
                                                pgCom.ExecuteNonQuery();
                                                sPedido.ListPedidoProduto.Clear();
                                                GridProduto.Items.Refresh();
                                                Limpar();
                                            }
                                            catch (Exception s)
                                            {
                                                // When Aux.MessagemErrosPostgres returns true, the
                                                // error mail and the message box are skipped. A
                                                // failure here does not stop the header delete that
                                                // follows.
                                                if (!Aux.MessagemErrosPostgres(s.ToString()))
                                                {
                                                    e_email.EnviaErro("OrçamentoPedido - MenuItem_Click()", s.ToString());
                                                    MessageBox.Show(s.ToString());
                                                }
                                            }

                                        }
                                        // This update goes through sql.ExcSql with the connection
                                        // string, not through Conex1, so it runs apart from the
                                        // two delete commands.
                                        await sql.ExcSql(SharedVariables.apps.StrConn, "update nfe_produtos set id_pedido=null where id_pedido ='" + id_pedido + "';");

                                        string DELETE_ORDEM = "delete from pedido_cliente where id_pedido = '" + id_pedido + "'";
                                        using (NpgsqlCommand pgCom = new NpgsqlCommand(DELETE_ORDEM, Conex1))
                                        {
                                            try
                                            {
                                                pgCom.ExecuteNonQuery();
                                                sPedido.ListOrcamentoPedido.RemoveAt(GridCliente.SelectedIndex);
                                                GridCliente.Items.Refresh();
                                            }
                                            catch (Exception s)
                                            {
                                                if (!Aux.MessagemErrosPostgres(s.ToString()))
                                                {
                                                    e_email.EnviaErro("OrçamentoPedido - MenuItem_Click()", s.ToString());
                                                    MessageBox.Show(s.ToString());
                                                }
                                            }

                                        }




                                    }
                                }
                                catch (Exception s)
                                {

                                    if (!Aux.MessagemErrosPostgres(s.ToString()))
                                    {
                                        e_email.EnviaErro("OrçamentoPedido - MenuItem_Click()", s.ToString());
                                        MessageBox.Show(s.ToString());
                                    }

                                }

                            }
                        }
                        break;


                    case MessageBoxResult.No:
                        break;
                }
            }
        }
        #endregion
        #region BOTÃO EXCLUIR
        /// <summary>
        /// The button works in two modes chosen by imgCancelar.Tag. Under CA it cancels the current
        /// entry, resets the toolbar flags and reselects the current order. Under EA it deletes the
        /// selected order.
        /// </summary>
        private async void btnExcluir_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.classOrcamentoPedido item = this.GridCliente.SelectedItem as ViewModel.classOrcamentoPedido;
            if (imgCancelar.Tag.Equals("CA"))
            {
                InsertOuEdite = "";
                if (item != null)
                {
                    // An empty production phase is stored on the row as 1 before the checks below
                    // use it.
                    if (string.IsNullOrEmpty(item.fase_pcp)) item.fase_pcp = "1";

                    // Order phase 1 or 3 and above enable editing. Otherwise a production phase of
                    // 3 or more disables it. For example, order phase 2 with production phase 3
                    // gives D, and order phase 2 with an empty production phase gives A.
                    if (Aux.StringToInt(item.fase_pedido)>=3 || Aux.StringToInt(item.fase_pedido) == 1)
                    {
                        imgEditar.Tag = "A";
                        
                    }
                    else if (Aux.StringToInt(item.fase_pcp) >= 3)
                    {
                        imgEditar.Tag = "D";
                    }
                    else imgEditar.Tag = "A";

                    // Turns off selective mode: the first product column is hidden, and the
                    // invoice-pick menu replaces the invoice-create menu.
                    TipoEscolhaSeletiva = false;
                    GridProduto.Columns[0].Visibility = Visibility.Hidden;
                    mnEscolherProdNFe.Visibility = Visibility.Visible;
                    mnCriarNFeProd.Visibility = Visibility.Hidden;

                }
                else
                {
                    // With no row selected, the order number panel is hidden, editing is disabled
                    // and the form is cleared.
                    gridNumOC.Visibility = Visibility.Hidden;
                    imgEditar.Tag = "D";
                    Limpar();
                }
                Habilitar(false);
                imgAddProd.Tag = "D";
                imgAdd.Tag = "A";
                imgOk.Tag = "D";
                // Switching to EA makes the next press of this button, and the context-menu
                // delete, act as delete.
                imgCancelar.Tag = "EA";
                imgMnExcluir.Tag = "A";



                // Reselects, scrolls to and focuses the row whose id_pedido equals UtimoIdOrdem,
                // stopping at the first match.
                foreach (classOrcamentoPedido drv in GridCliente.ItemsSource)
                {
                    if (!drv.id_pedido.Equals(this.UtimoIdOrdem)) continue;

                    this.GridCliente.SelectedItem = drv;
                    this.GridCliente.ScrollIntoView(drv);
                    this.GridCliente.Focus();
                    break;
                }



            }
            else if (imgCancelar.Tag.Equals("EA"))
            {

                InsertOuEdite = "";
                if (item == null) return;
                if (imgCancelar.Tag.Equals("D")) return;
                // Order phases above 2 block deletion before production is checked.
                if (Aux.StringToInt(item.fase_pedido) > 2)//Produção, Entregue, Fatura, Compra
                {
                    MessageBox.Show("Este pedido de venda/orçamento não pode mais ser excluida!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                string Tipo = "";

                // The prompt wording comes from the global SharedVariables.apps.PedidoClienteTipo,
                // not from the row's own tipo.
                if (SharedVariables.apps.PedidoClienteTipo.Equals("V")) Tipo = "Deseja excluir este pedido de venda emitido";
                else Tipo = "Deseja excluir este orçamento emitido";


                int FasePCP = await sPedido.VerificaStatusOrdemProducao(SharedVariables.apps.StrConn, item.id_pedido);

                // Production phases 3 and 4 block deletion here, one phase wider than the
                // context-menu check.
                if (FasePCP >= 3 && FasePCP < 5)
                {
                    MessageBox.Show("Você não pode deletar um Pedido que está em produção!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;

                }



                MessageBoxResult result = MessageBox.Show(
                Tipo + " para:\r\n\r\n" + item.razaosocial + "\r\n",
                    "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);


                switch (result)
                {
                    case MessageBoxResult.Yes:

                        // This path always deletes through a direct connection, whatever VersaoWeb
                        // says. It neither checks invoices nor unlinks nfe_produtos.
                        using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
                        { 
                        Conex1.Open();
                        if (item != null)
                        {
                            string DELETE_PROD = "delete from pedido_prod_cliente where id_pedido = '" + item.id_pedido + "'";
                            using (NpgsqlCommand pgCom = new NpgsqlCommand(DELETE_PROD, Conex1))
                            {
                                try
                                {
                                    pgCom.ExecuteNonQuery();
                                    if (sPedido.ListPedidoProduto != null) sPedido.ListPedidoProduto.Clear();
                                    GridProduto.Items.Refresh();
                                }
                                catch (Exception s)
                                {
                                    e_email.EnviaErro("OrçamentoPedido - btnExcluir_Click()", s.ToString());
                                    MessageBox.Show(s.ToString());
                                    // Returning on a failed product delete keeps the header row
                                    // from being deleted.
                                    return;
                                }

                            }

                            string DELETE_ORDEM = "delete from pedido_cliente where id_pedido = '" + item.id_pedido + "'";
                            using (NpgsqlCommand pgCom = new NpgsqlCommand(DELETE_ORDEM, Conex1))
                            {
                                try
                                {
                                    pgCom.ExecuteNonQuery();
                                    // Like the context-menu delete, this removes by SelectedIndex
                                    // and depends on the grid order matching ListOrcamentoPedido.
                                    sPedido.ListOrcamentoPedido.RemoveAt(GridCliente.SelectedIndex);
                                    GridCliente.Items.Refresh();
                                }
                                catch (Exception s)
                                {
                                    e_email.EnviaErro("OrçamentoPedido - btnExcluir_Click()", s.ToString());
                                    MessageBox.Show(s.ToString());
                                    return;
                                }

                            }
                            Limpar();
                        }
                        }
                        break;

                    case MessageBoxResult.No:
                        break;
                }
            }


        }
        #endregion

        #region BOTÃO ATUALIZAR

        /// <summary>
        /// Reloads the order list through CarregaLista.
        /// </summary>
        private void btnAtualizar_Click(object sender, RoutedEventArgs e)
        {
            CarregaLista();

        }
        #endregion

        #region BOTÃO EMAIL
        /// <summary>
        /// Opens the email dialog modally for the selected client and UtimoIdOrdem. After the
        /// dialog closes, whatever its result, it raises the order phase to 2 when the phase is
        /// below 2.
        /// </summary>
        private async void btnEmail_Click(object sender, RoutedEventArgs e)
        {
            object ob = this.GridCliente.SelectedItem;
            classOrcamentoPedido item = ob as classOrcamentoPedido;
            if (item == null) return;
            string EmailDestinatario = item.email;

            EmailEnvio envio_email = new EmailEnvio() { Owner = Owner };
            // The dialog is prepared with the client id, order id, recipient address and the code
            // OR before it is shown.
            await envio_email.PassaIdOrdem(item.id_clifor, this.UtimoIdOrdem, EmailDestinatario, "OR");
            envio_email.ShowDialog();

            // Phase 0 or 1 becomes 2, while phase 2 or higher is left as it is.
            if (Aux.StringToInt(item.fase_pedido) < 2) //Enviado para Email
            {
                // The phase is set in memory and the grid refreshed before the database write
                // below.
                item.fase_pedido = "2";
                GridCliente.Items.Refresh();

                // The product list is reloaded for UtimoIdOrdem and rebound with the same
                // producao_auxiliar filter used elsewhere.
                await sPedido.ListaPedidoProduto(SharedVariables.apps.StrConn, UtimoIdOrdem, 0);
                GridProduto.ItemsSource = sPedido.ListPedidoProduto.Where(x => x.producao_auxiliar == false);

                using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
                {
                    Conex1.Open();
                    // The phase update always goes through a direct connection, whatever VersaoWeb
                    // says, and uses the row's id_pedido.
                    string UPDATE = "update pedido_cliente set fase_pedido ='2' where id_pedido = '" + item.id_pedido + "'";
                    using (NpgsqlCommand pgCom = new NpgsqlCommand(UPDATE, Conex1))
                    {
                        try
                        {
                            pgCom.ExecuteNonQuery();
                            GridProduto.Items.Refresh();
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.ToString());
                        }
                    }
                }

            }

        }
        #endregion





        /// <summary>
        /// Resets the selection boxes, date, text boxes, numeric fields, observation editor and
        /// quantity label, and unbinds GridProduto. Fields such as UtimoIdOrdem, id_email and
        /// id_transp keep their values.
        /// </summary>
        private void Limpar()
        {

            cbxPrazoPag.SelectedIndex = -1;
            cbxTrans.SelectedIndex = -1;
            cbxTipFrete.SelectedIndex = -1;
            cbxEmail.SelectedIndex = -1;

            cbxDataEntrega.SelectedDate = null;

            edtCliente.Text = "";
            edtCodProd.Text = "";
            edtDescProd.Text = "";
            edtNOrdeCompra.Text = "";

            edtQtd.Value = 0;
            edtValor.Value = 0;
            edtDesconto.Value = 0;
            edtTotal.Value = 0;
            
            // Setting ItemsSource to null unbinds the product grid without clearing
            // ListPedidoProduto itself.
            GridProduto.ItemsSource = null;
            
            this.edtObsPedido.Document.Blocks.Clear();
            txtQtd.Text = "Qtd:";


        }


    }
}
