/*
 * Loads, cancels and deletes the product record shown in this window, and manages its photo.
 * Restaurar reads one product through sProduto and copies its fields into the controls, picking
 * combo items from lists the s_* helpers must already hold, which is why btnAtualizar_Click
 * reloads those lists first. Some lookups (client and supplier grids, NCM, input and output CFOP,
 * IPI framework) are posted to the UI dispatcher from short-lived threads and complete without
 * Restaurar waiting for them. Shared state steers the flow: Restaurar does nothing while Habilit
 * is set outside the "AltoNFe" mode, and btnExcluirCancelar_Click reads Habilit and
 * imgCancelar.Tag to choose between cancelling an edit and deleting. The photo handlers resize a
 * chosen or dropped image to 160 by 160 and store it through auxFoto only once the product has an
 * id, setting AtualizarAoSair when stored data changes.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Reporting.WinForms;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Npgsql;
using Xceed.Wpf.Toolkit.Primitives;
using System.Threading.Tasks;
using System.ServiceModel;
using ViewModel;
using SharedVariables;

namespace EvreVik
{
    /// <summary>
    /// Interaction logic for cad_produto.xaml
    /// </summary>
    public partial class cad_produto : Window
    {
        /// <summary>
        /// Acts as both Cancel and Delete. If an edit is in progress (Habilit) or the image tag is
        /// "CA", which Restaurar sets in the "AltoNFe" mode, it drops the edit and reloads the
        /// stored record. Otherwise it asks for confirmation and deletes the current product.
        /// </summary>
        private async void btnExcluirCancelar_Click(object sender, RoutedEventArgs e)
        {
            if (Habilit || imgCancelar.Tag.Equals("CA"))
            {
                // Habilit must be cleared before Restaurar is awaited below. Outside the "AltoNFe"
                // mode, Restaurar returns false and loads nothing while Habilit is true.
                Habilit = false;
                Habilitado(false);
                InsertOuEdite = "";
                imgBuscaBarra.Tag = "A";
                // The form goes back to read-only display, so the buttons that act on a saved
                // product are enabled again.
                btnFoto.IsEnabled = true;
                btnQRCode.IsEnabled = true;
                btnDescPrato.IsEnabled = true;
                btnReceita.IsEnabled = true;

                TipTilCancelar.Text = "Apagar um registro";
                TipDetalheCalcelar.Text = "Clique aqui para apagar este registro.\r\n\r\n"
                                        + "Obs.: Registros que já foram utilizados não podem ser apagados... ";

                // Reloads the saved values over whatever was typed. It then reloads the wholesale
                // quantity-discount grid in ascending order ("ASC").
                await Restaurar(Id_Produto);
                GridAtacado.ItemsSource = await sProduto.BuscaDescontoPorQuantidade(
                                                        apps.StrConn, Id_Produto, "ASC");
                // These tags are written after Restaurar runs. The "EA" set here therefore
                // replaces the "CA" that Restaurar sets in the "AltoNFe" mode, and the next click
                // on this button deletes instead of cancelling.
                imgEstoq.Tag = "A";
                imgCopiar.Tag = "A";
                imgCancelar.Tag = "EA";
                // With no product loaded (id 0), the edit, stock, delete and copy images are
                // tagged as disabled, as Restaurar does for id 0.
                if (Id_Produto == 0)
                {
                    imgEditar.Tag = "D";
                    imgEstoq.Tag = "D";
                    imgCancelar.Tag = "ED";
                    imgCopiar.Tag = "D";
                }
            }
            else
            {
                // The delete path also leaves edit mode before showing the confirmation box, so
                // the form is read-only whatever the answer.
                Habilit = false;
                Habilitado(false);
                // The prompt repeats the code and description currently on screen, so the user
                // confirms the exact record being removed.
                MessageBoxResult result = MessageBox.Show("Deseja apagar este produto? " + "\r\n" +
                                                                      edtCodigo.Text + " - " + edtDesc.Text, 
                                                                      "SSL - Info", 
                                                                      MessageBoxButton.YesNo, 
                                                                      MessageBoxImage.Question);
                switch (result)
                {
                    case MessageBoxResult.Yes:

                        #region Se for Versao Web
                        // In the web version the photo is deleted first, then the product through
                        // the wProduto service. Only a true result ends the handler here; a false
                        // result falls through to the direct database delete below.
                        if (apps.VersaoWeb)
                        {
                            await auxFoto.ExcluirtFoto(Id_Produto, apps.StrConn); //Tem que apagar a foto antes do produto!

                            if (await wProduto.DeletarProduto(Id_Produto.ToString()))
                            {
                                AtualizarAoSair = true;
                                LimpaCampos();
                                return;
                            }
                        }
                        #endregion

                        // The direct delete goes to PostgreSQL through Npgsql using apps.StrConn.
                        // The using blocks dispose the command and the connection on every path
                        // out.
                        using (NpgsqlConnection Conex1 = new NpgsqlConnection(apps.StrConn))
                        {
                            Conex1.Open();

                            // The photo goes in the same command, so a refused product delete
                            // rolls it back and the photo stays with the product.
                            string DELETE = "delete from produto_foto where id_produto = @id_prod; delete from produto_cad where id_prod = @id_prod";

                            using (NpgsqlCommand pgCom = new NpgsqlCommand(DELETE, Conex1))
                            {
                                // One parameter is bound and used by both statements in the
                                // command text.
                                pgCom.Parameters.AddWithValue("@id_prod", Id_Produto);
                                try
                                {
                                    pgCom.ExecuteNonQuery();
                                    // On success, AtualizarAoSair records that stored data
                                    // changed, and the fields are cleared.
                                    AtualizarAoSair = true;
                                    LimpaCampos();
                                }
                                catch (Exception ex)
                                {
                                    // The failure is classified by the foreign-key constraint name
                                    // found in the database error text. A product referenced by
                                    // stock movements fails on "estoque_movimentos_fk", and one
                                    // used by an NF-e XML import fails on "nfe_imp_produto_fk2".
                                    // Any other error, even one not caused by a reference, gets
                                    // the generic "already used" message.
                                    if (ex.Message.Contains("estoque_movimentos_fk"))
                                    {
                                        MessageBox.Show("Este Produto já movimentou estoque e não pode mais ser excluido!",
                                                       "SSL - Info",
                                                       MessageBoxButton.OK,
                                                       MessageBoxImage.Asterisk);
                                    }
                                    else if (ex.Message.Contains("nfe_imp_produto_fk2"))
                                    {
                                        MessageBox.Show("Este Produto já foi utilizado na importação do XML e não pode mais ser excluido!",
                                                       "SSL - Info",
                                                       MessageBoxButton.OK,
                                                       MessageBoxImage.Asterisk);
                                    }
                                    else
                                    {
                                        MessageBox.Show("Este Produto já foi utilizado e não pode mais ser excluido!",
                                                       "SSL - Info",
                                                       MessageBoxButton.OK,
                                                       MessageBoxImage.Asterisk);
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

        /// <summary>
        /// Ignored while editing. Every combo list is reloaded before restoring, because Restaurar
        /// selects items by searching these same lists (ListUnidades, ListMarcas, ListGrupo,
        /// ListClassificacao). Restoring first would match against old list contents.
        /// </summary>
        private async void btnAtualizar_Click(object sender, RoutedEventArgs e)
        {
            if (Habilit) return;

            cbxUniCompra.ItemsSource = await s_unidC.ListaUnidades(apps.StrConn);
            cbxUniUso.ItemsSource = await s_unidU.ListaUnidades(apps.StrConn);
            cbxMarca.ItemsSource = await s_marcas.ListaMarcas(apps.StrConn);
            cbxGrupoProd.ItemsSource = await s_gproduto.ListaGrupo(apps.StrConn, "");
            cbxTipoProd.ItemsSource = await s_clasifc.ListaClassificacaoProduto(apps.StrConn);
            await Restaurar(Id_Produto);
        }

        /// <summary>
        /// Loads product id into the form and returns true. It returns false without loading when
        /// editing is active outside the "AltoNFe" mode, and also when id is 0, in which case the
        /// fields are cleared.
        /// </summary>
        private async Task<bool> Restaurar(int id)
        {
            // The "AltoNFe" mode skips the Habilit guard, so the record loads even while the form
            // is enabled. TipoCadProd is reset to "" further down, but only after a non-zero id
            // has passed the id check.
            if (!TipoCadProd.Equals("AltoNFe"))
            {
                if (Habilit) return false;
            }

            InsertOuEditeProdForne = "";
            TipTilCancelar.Text = "Apagar um registro";
            TipDetalheCalcelar.Text = "Clique aqui para apagar este registro.\r\n\r\n"
                                    + "Obs.: Registros que já foram utilizados não podem ser apagados... ";

            //Restaurar
            new Thread((ThreadStart)(() =>
            {
                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send,
                                          new Action(async () =>
                                          {
                                              GridCliente.ItemsSource = await sProduto.ListaProdCliente(apps.StrConn,
                                                                                      Id_Produto.ToString(),
                                                                                      "ID");
                                              // The first client row is selected only when
                                              // ListProdCliente is not empty after the query.
                                              if (sProduto.ListProdCliente.Count > 0) GridCliente.SelectedIndex = 0;
                                          }));
            })).Start();
            // The supplier grid is loaded the same way: posted to the dispatcher, it reads
            // Id_Produto, and selects the first row only if ListProdForn has rows.
            new Thread((ThreadStart)(() =>
            {
                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send,
                                          new Action(async () =>
                                          {
                                              GridFornecedor.ItemsSource = await sProduto.ListaProdForn(apps.StrConn,
                                                                                        Id_Produto.ToString(),
                                                                                        "ID");
                                              if (sProduto.ListProdForn.Count > 0) GridFornecedor.SelectedIndex = 0;
                                          }));
            })).Start();
            // For id 0 the action images are tagged "D" and "ED" and the fields are cleared. The
            // client and supplier lookups above were already posted, so they still run.
            if (id == 0)
            {
                imgEditar.Tag = "D";
                imgCopiar.Tag = "D";
                imgCancelar.Tag = "ED";
                imgAddForn.Tag = "D";
                imgAddCliente.Tag = "D";
                LimpaCampos();
                return false;
            }
            else
            {
                imgEditar.Tag = "A";
                imgCopiar.Tag = "A";
                // "CA" makes the next click on the cancel/delete button cancel rather than delete;
                // see btnExcluirCancelar_Click.
                if (TipoCadProd.Equals("AltoNFe"))
                    imgCancelar.Tag = "CA";
                else
                    imgCancelar.Tag = "EA";

                imgAddForn.Tag = "A";
                imgAddCliente.Tag = "A";
            }

            TipoCadProd = "";
            // ListaProduto fills sProduto.ListProduto, and the loop below copies each returned row
            // into the controls. With several rows the last row's values remain. With no rows
            // nothing is copied and the method still returns true.
            await sProduto.ListaProduto(apps.StrConn,
                                      id.ToString(),
                                      "TODOS_ID",
                                      0,
                                      false);
            foreach (var item in sProduto.ListProduto)
            {
                ProdutoAtivo(item.situacao);
                ckEtiqueta.IsChecked = item.gerar_etiqueta;
                ckContrEstoque.IsChecked = item.controlar_estoque;
                ckSomarEstoque.IsChecked = item.soma_estoque;
                ckEstrutura.IsChecked = item.contem_estrutura;
                ckPdv.IsChecked = item.permite_venda_pdv;
                ckPreferencial.IsChecked = item.preferencial;
                // id_serv keeps the stored service type only when the product type matched below
                // has id 7. Any other matched type resets it to 0.
                id_serv = item.id_tipo_servico;
                edtCSTDesc.Tag = item.cst_icsms;
                edtCSTDesc.Text = item.cst_icsms + " - " + item.cst_desc;                
                #region Grupo Produto
                // There is no break, so every group whose id_grupo matches is selected in turn. A
                // null ListGrupo, which also happens if the lists were never loaded, shows the
                // warning that no group exists.
                if (s_gproduto.ListGrupo != null)
                {
                    foreach (ViewModel.classGrupoProd c in s_gproduto.ListGrupo)
                    {
                        if (c.id_grupo == item.id_grupo)
                        {
                            cbxGrupoProd.SelectedItem = c;
                        }
                    }
                }
                else
                {
                    MessageBox.Show("Parece que você não tem nenhum grupo de produto cadastrado. " +
                                    "Cadastre pelo menos um grupo para poder continuar!",
                                    "SSL - Info",
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Asterisk);
                }
                #endregion Grupo Produto
                edtCodigo.Text = item.codigo;
                edtDesc.Text = item.descricao;
                edtDescRed.Text = item.desc_reduzida;
                edtCEAN.Text = item.cod_barra_princ;
                #region Variação Cores
                edtCor.Text = item.aux_cor;
                edtAuxTamanho.Text = item.aux_tamanho;
                #endregion Variação Cores
                #region Marca do Produto
                // A marca id of 0 clears the selection on every pass. Otherwise the first marca
                // with that id is selected, and an id with no match leaves the previous selection
                // in place.
                if (s_marcas.ListMarcas != null)
                {
                    foreach (ViewModel.classMarca c in s_marcas.ListMarcas)
                    {
                        if (item.id_marca == 0)
                        {
                            cbxMarca.SelectedIndex = -1;
                        }
                        else if (c.id == item.id_marca)
                        {
                            cbxMarca.SelectedItem = c;
                            break;
                        }
                    }
                }
                #endregion Marca do Produto
                edtInfoAdd.Text = item.inf_adprod;
                edtnFCI.Text = item.nfci;
                #region Tipo de produto                
                // An unmatched tipo_produto leaves both the previous combo selection and id_serv
                // unchanged.
                foreach (ViewModel.classClassificacaoProd c in s_clasifc.ListClassificacao)
                {
                    if (c.id == item.tipo_produto)
                    {
                        if (c.id != 7) id_serv = 0;
                        cbxTipoProd.SelectedItem = c;
                        break;
                    }
                }
                #endregion Tipo de produto
                edtPosicao.Text = item.localizador;
                #region Unidades_Produto
                // A blank unid_compra clears the selection on the first pass and stops. The usage
                // unit below has no such check, so a blank or unmatched unid_uso keeps the
                // previous selection.
                foreach (ViewModel.classUnidade c in s_unidC.ListUnidades)
                {
                    if (item.unid_compra.Trim().Equals(""))
                    {
                        cbxUniCompra.SelectedIndex = -1;
                        break;
                    }

                    if (c.sigla == item.unid_compra)
                    {
                        cbxUniCompra.SelectedItem = c;
                        break;
                    }
                }
                foreach (ViewModel.classUnidade c in s_unidU.ListUnidades)
                {
                    if (c.sigla == item.unid_uso)
                    {
                        cbxUniUso.SelectedItem = c;
                        break;
                    }
                }
                #endregion Unidades_Produto
                
                // prod_origem -1 clears the origin on each pass. Any other value selects the first
                // origin with that id_codigo.
                foreach (ViewModel.classOrigemProd c in s_origem.ListOrigemProd)
                {
                    if (item.prod_origem != -1)
                    {
                        if (c.id_codigo == item.prod_origem)
                        {
                            cbxOrigem.SelectedItem = c;
                            break;
                        }
                    }
                    else
                    {
                        cbxOrigem.SelectedIndex = -1;
                    }
                }
                    // The CST IPI item is found by comparing codigo strings with Equals, so the
                    // stored code must match exactly, including any padding.
                    foreach (EvreVik.ViewModel.classCST_IPI c in s_CST_IPI.ListCST_IPI)
                    {
                        if (c.codigo.Equals(item.cst_ipi))
                        {
                            cbxCST_IPI.SelectedItem = c;
                            break;
                        }
                    }

                    #region NCM Produto
                    // NCM details are loaded at Normal priority after Restaurar's synchronous
                    // part, so they replace the cod_ncm, cod_cest and extipi values written
                    // directly further down. Each row either fills or clears the fields, so the
                    // last row processed decides what stays. CEST falls back to the product's own
                    // cod_cest when the NCM row has none.
                    new Thread((ThreadStart)(() =>
                    {
                        Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                                                  new Action(async () =>
                                                  {
                                                      await s_NCM.ListaNCM(apps.StrConn, item.cod_ncm);
                                                      foreach (EvreVik.ViewModel.classNCM c in s_NCM.ListNCM)
                                                      {
                                                          if (c != null)
                                                          {
                                                              if (item.cod_ncm == c.ncm)
                                                              {
                                                                  edtNCMCod.Text = c.ncm;
                                                                  edtCestCod.Text = (string.IsNullOrEmpty(c.cest)) ? item.cod_cest : c.cest;
                                                                  edtEXTIPI.Text = c.ex;
                                                                  // Long descriptions are cut for the box and kept in
                                                                  // full in txtncm. A 70-character text becomes its
                                                                  // first 57 characters plus "...", 60 characters in
                                                                  // all.
                                                                  if (c.descricao.Length > 57)
                                                                      edtNCMDesc.Text = c.descricao.Substring(0, 57) + "...";
                                                                  else
                                                                      edtNCMDesc.Text = c.descricao;

                                                                  txtncm.Text = c.descricao;
                                                                  edtAliqIPI.Text = string.Format(cultura, "{0:N2}",c.aliq_ipi);
                                                              }//equals
                                                              else
                                                              {
                                                                  edtNCMCod.Text = "";
                                                                  edtNCMDesc.Text = "";
                                                                  edtCestCod.Text = "";
                                                                  edtEXTIPI.Text = "";
                                                                  txtncm.Text = "";
                                                                  edtAliqIPI.Text = "";
                                                              }

                                                          }//null 
                                                          else
                                                          {
                                                              edtNCMCod.Text = "";
                                                              edtNCMDesc.Text = "";
                                                              edtCestCod.Text = "";
                                                              edtEXTIPI.Text = "";
                                                              txtncm.Text = "";
                                                          }
                                                      }
                                                  }));
                    })).Start();
                    #endregion NCM Produto

                    #region CFOP Entrada
                    // The input CFOP lookup is filtered by code and "E". It shares s_cfop with the
                    // output lookup below, and each one reads s_cfop.ListCFOP after its own await.
                    new Thread((ThreadStart)(() =>
                    {
                        Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                                                  new Action(async () =>
                                                  {
                                                      // Code and description are cleared up front so a
                                                      // lookup with no match does not leave the previous
                                                      // product's text behind.
                                                      edtCFOPCodImpNFe.Text = "";
                                                      edtCFOPDescImpNFe.Text = "";
                                                      await s_cfop.ListaCFOP(apps.StrConn, item.cfop_entrada.ToString(), "", "E", false);
                                                      foreach (EvreVik.ViewModel.classCFOP i in s_cfop.ListCFOP)
                                                      {
                                                          // A null row ends the search and leaves both fields
                                                          // empty.
                                                          if (i == null) { break; ;}

                                                          // A code of 0 never matches, so a product without an
                                                          // input CFOP leaves both fields empty.
                                                          if (i.codigo == item.cfop_entrada && i.codigo > 0)
                                                          {
                                                              edtCFOPCodImpNFe.Text = item.cfop_entrada.ToString();
                                                              // The input CFOP description box takes up to 85
                                                              // characters before cutting. The full text goes to
                                                              // txtCFOP_Entrada.
                                                              if (i.descricao.Length > 85)
                                                                  edtCFOPDescImpNFe.Text = i.descricao.Substring(0, 85) + "...";
                                                              else
                                                                  edtCFOPDescImpNFe.Text = i.descricao;
                                                              txtCFOP_Entrada.Text = i.descricao;
                                                              break;
                                                          }
                                                      }
                                                  }));
                    })).Start();
                    #endregion CFOP Entrada

                    #region CFOP Saida
                    new Thread((ThreadStart)(() =>
                    {
                        Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                                                  new Action(async () =>
                                                  {
                                                      edtCFOPCodSaida.Text = "";
                                                      edtCFOPDesc.Text = "";
                                                      // The output lookup uses filter "S" and the same
                                                      // matching rules as the input one. It cuts the
                                                      // description at 57 characters in edtCFOPDesc and
                                                      // keeps the full text in txtCFOP_Saida.
                                                      await s_cfop.ListaCFOP(apps.StrConn, item.cfop_saida.ToString(), "", "S", false);
                                                      foreach (EvreVik.ViewModel.classCFOP i in s_cfop.ListCFOP)
                                                      {
                                                          if (i == null)
                                                          {
                                                              break;
                                                          }

                                                          if (i.codigo == item.cfop_saida && i.codigo > 0)
                                                          {
                                                              edtCFOPCodSaida.Text = item.cfop_saida.ToString();
                                                              if (i.descricao.Length > 57)
                                                                  edtCFOPDesc.Text = i.descricao.Substring(0, 57) + "...";
                                                              else
                                                                  edtCFOPDesc.Text = i.descricao;            
                                                              txtCFOP_Saida.Text = i.descricao;
                                                              break;
                                                          }
                                                          // This runs for every row before a match. Once a
                                                          // match is found, the break keeps its description.
                                                          // Both fields are also cleared before the lookup.
                                                          edtCFOPDesc.Text = "";

                                                      }
                                                  }));
                    })).Start();
                    #endregion CFOP Saida

                    #region EnqIPI
                    // The IPI framework lookup uses item.enq_ipi. As in the NCM lookup, each row
                    // fills or clears both fields, so the last row decides the result, and
                    // descriptions over 50 characters are cut to 50 plus "...".
                    new Thread((ThreadStart)(() =>
                    {
                        Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                                                  new Action(async () =>
                                                  {
                                                      await s_EnqIPI.ListaEnqIPI(apps.StrConn, item.enq_ipi, "");
                                                      foreach (ViewModel.classEnqIPI c in s_EnqIPI.ListEnqIPI)
                                                      {
                                                          if (c != null)
                                                          {
                                                              if (item.enq_ipi == c.codigo)
                                                              {
                                                                  edtCodEnqIpi.Text = c.codigo;
                                                                  if (c.descricao.Length > 50)
                                                                  {
                                                                      edtDescEnqIPI.Text = c.descricao.Substring(0, 50) + "...";
                                                                  }
                                                                  else
                                                                  {
                                                                      edtDescEnqIPI.Text = c.descricao;
                                                                  }
                                                              }
                                                              else
                                                              {
                                                                  edtCodEnqIpi.Text = "";
                                                                  edtDescEnqIPI.Text = "";
                                                              }
                                                          }
                                                          else
                                                          {
                                                              edtCodEnqIpi.Text = "";
                                                              edtDescEnqIPI.Text = "";
                                                          }
                                                      }
                                                  }));
                    })).Start();
                    #endregion EnqIPI

                    // The PIS and COFINS CST combos are matched by exact code against separate
                    // lists held by s_PIS and s_COFINS.
                    foreach (EvreVik.ViewModel.classCST_PIS_COFINS c in s_PIS.ListCST_PIS_COFINS)
                    {
                        if (c.codigo.Equals(item.cst_pis))
                        {
                            cbxCST_PIS.SelectedItem = c;
                            break;
                        }
                    }
                    foreach (EvreVik.ViewModel.classCST_PIS_COFINS c in s_COFINS.ListCST_PIS_COFINS)
                    {
                        if (c.codigo.Equals(item.cst_cofins))
                        {
                            cbxCST_Cofins.SelectedItem = c;
                            break;
                        }
                    }

                    /*Estoque*/
                    int ID_AX = 0;
                    // The default warehouse is matched against the combo's current Items. ID_AX
                    // stays 0 when nothing matches, and that hides the stock quantity below.
                    foreach (global::ViewModel.classAlmoxarifado c in cbxEstoqPadrao.Items)
                    {
                        if (c.id_ax == item.ax_padrao)
                        {
                            ID_AX = c.id_ax;
                            cbxEstoqPadrao.SelectedItem = c;
                            break;
                        }
                    }
                    
                    // Scale indicator "S" selects the first entry and "N" the second. Any other
                    // value, including null, clears the selection.
                    switch (item.ind_escala)
                    {
                        case "S":
                            cbxEscala.SelectedIndex = 0;
                            break;

                        case "N":
                            cbxEscala.SelectedIndex = 1;
                            break;
                            
                        default:
                            cbxEscala.SelectedIndex = -1;
                            break;
                    }
                       

                    edtCnpjFab.Text = item.cnpj_fab;//CNPJ do Fabricante. Obrigatório informar para os produtos em que o IPI é recolhido por ST (CST = 05). 14 posições

                    // id_conv, modbc and modbcst are used directly as combo positions, so the
                    // combo items must be ordered to follow the stored codes. For example, modbc 2
                    // selects the third entry.
                    cbxConvEnt.SelectedIndex = item.id_conv;
                    edtValConv.Text = item.val_conv.ToString();
                    edtEmCompra.Text = item.qtd_compras.ToString();

                    // Warehouse 1 shows qtd_estq_mp, 2 shows qtd_estq_pe and 3 shows qtd_estq_pa.
                    // Any other id hides the panel and leaves edtEmEstoque unchanged.
                    switch (ID_AX)
                    {
                        case 1:
                            edtEmEstoque.Text = item.qtd_estq_mp.ToString();
                            GridEmEstoque.Visibility = Visibility.Visible;
                            break;
                        case 2:
                            edtEmEstoque.Text = item.qtd_estq_pe.ToString();
                            GridEmEstoque.Visibility = Visibility.Visible;
                            break;
                        case 3:
                            edtEmEstoque.Text = item.qtd_estq_pa.ToString();                           
                            GridEmEstoque.Visibility = Visibility.Visible;
                            break;

                        default:
                            GridEmEstoque.Visibility = Visibility.Hidden;
                            break;
                    }

                    // The same code, description and units are repeated in other controls of the
                    // window so they show the loaded product.
                    txtDescprod.Text = item.descricao;
                    edtCodigoF.Text = item.codigo;
                    edtCodigoC.Text = item.codigo;
                    txtUniLote.Text = item.unid_compra;
                    txtUniLoteC.Text = item.unid_uso;
                    edtEstoqMinimo.Text = item.estoq_min.ToString();
                    #region Dimensões do Produto
                    edtPeso.Text = item.peso.ToString();
                    // Unit strings are trimmed before use, so a padded stored value such as "KG  "
                    // is set as "KG".
                    cbxUniPeso.Text = item.peso_unidade.Trim();
                    edtAltura.Text = item.altura.ToString();
                    edtLargura.Text = item.largura.ToString();
                    edtCompr.Text = item.comprimento.ToString();
                    cbxUniMedida.Text = item.unid_dimensao.Trim();
                    #endregion Dimensões do Produto
                    #region Informações fiscais
                    // These are written synchronously. The NCM lookup posted earlier runs
                    // afterwards and can overwrite or clear them.
                    edtNCMCod.Text = item.cod_ncm;
                    edtCestCod.Text = item.cod_cest;
                    edtEXTIPI.Text = item.extipi;
                    edtAliqICMsNormal.Text = item.aliq_icms.ToString();
                    edtAliqICMsRedu.Text = item.aliq_icms_redu.ToString();
                    #endregion  Informações fiscais
                    #region Valores, etc.
                    edtCustoSemImp.Value = item.custo_sem_imp;
                    edtCustoComImp.Value = item.custo_com_imp;
                    edtVlrVenda.Value = item.valor_venda;
                    edtMarkap.Value = item.margem_venda;
                    cbxModBC.SelectedIndex = item.modbc;
                    cbxModBCST.SelectedIndex = item.modbcst;
                    edtAliqReduBC.Text = item.predbc.ToString();
                    edtAliqCerdICMS.Text = item.pcredsn.ToString();
                    edtMVA.Text = item.pmvast.ToString();
                    edtAliqICMSST.Text = item.picmsst.ToString();
                    edtAliqICMsReduST.Text = item.predbcst.ToString();
                    edtpFCPST.Text = item.icms_pfcpst.ToString();
                    #endregion Valores, etc.
                    #region Promoção 
                    chkEmPromocao.IsChecked = item.em_promocao;
                    // The promotion label is shown in bold only while the product is in promotion.
                    if (item.em_promocao)
                        txtPromocao.FontWeight = FontWeights.Bold;
                    else
                        txtPromocao.FontWeight = FontWeights.Normal;
                    cbxDtInicial.SelectedDate = item.data_ini_promo;
                    cbxDatafinal.SelectedDate = item.data_fim_promo;
                    edtMarDesc.Value = item.prc_desc_promo;
                    edtNovoVlrVenda.Value = item.vlr_desc_promo; 
                    #endregion Promoção

                    #region Valor a vista
                    edtPrcDescAvista.Value = item.prc_desc_avista;
                    // CalculaValorAvista is called only for a positive cash discount. With 0 the
                    // cash-price fields keep whatever they held.
                    if (item.prc_desc_avista > 0) CalculaValorAvista();
                    #endregion Valor a vista

                    #region Desconto por atacado
                    chkAtacado.IsChecked = item.desc_por_atacado;

                    #endregion
                    // When the code text contains this marker, the product type selection is
                    // cleared after loading.
                    if (edtCodigo.Text.Contains("SUBSTITUA ESSE CODIGO"))
                    {
                        cbxTipoProd.SelectedIndex = -1;
                    }
                    // The photo is loaded for each row, after all its fields are set.
                    CarregaFoto();
            }
            return true;
        }

        /// <summary>
        /// Asks before deleting. After Yes, the placeholder image is shown whether or not
        /// ExcluirtFoto reports success; AtualizarAoSair is set only on success. Exceptions are
        /// sent through email.EnviaErro and a generic message is shown.
        /// </summary>
        private async void ApgFoto_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MessageBoxResult result = MessageBox.Show("Deseja apagar está Foto?",
                                                          "SSL - Info",
                                                          MessageBoxButton.YesNo,
                                                          MessageBoxImage.Question);
                switch (result)
                {
                    case MessageBoxResult.Yes:
                        if (await auxFoto.ExcluirtFoto(Id_Produto, apps.StrConn))
                        {
                            AtualizarAoSair = true;
                        }
                        myFoto.Source = new BitmapImage(new Uri("pack://application:,,,/Icons;component/ImagensComum/semfoto.png", UriKind.RelativeOrAbsolute));
                        break;

                    case MessageBoxResult.No:
                        break;
                }
            }
            catch (Exception ex)
            {
                email.EnviaErro("Cadastro de Produto - ApgFoto_Click() \r\n\r\n\r\n", ex.ToString());
                MessageBox.Show("Houve um erro ao apagar foto do produto.",
                                "SSL - Info",
                                MessageBoxButton.OK,
                                MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// Writes the stored photo bytes to the user's Desktop as the trimmed product code plus
        /// ".JPG", whatever format was stored. File.WriteAllBytes replaces an existing file of that
        /// name. Any exception is sent through email.EnviaErro and a message is shown.
        /// </summary>
        private async void SalvarFoto_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                String folderPath = System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                File.WriteAllBytes(folderPath + "\\" + edtCodigo.Text.Trim() + ".JPG", await auxFoto.SelectByteFoto(Id_Produto, apps.StrConn));
                MessageBox.Show("A imagem do produto foi salvo no Desktop",
                                "SSL Info",
                                MessageBoxButton.OK,
                                MessageBoxImage.Asterisk);
            }
            catch (Exception ex)
            {
                email.EnviaErro("Cadastro de Produto - SalvarFoto_Click() \r\n\r\n\r\n", ex.ToString());
                MessageBox.Show("Houve um erro ao salvar imagem deste produto.",
                                "SSL - Info",
                                MessageBoxButton.OK,
                                MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// Lets the user pick an image, resizes it to 160 by 160, shows it and stores it through
        /// SalvaFoto.
        /// </summary>
        private async void btnAddFoto_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
                dlg.Filter = "Image Files(*.BMP;*.JPG;*.PNG;)|*.BMP;*.JPG;*.PNG*;" + "|All files (*.*)|*.*";

                if (dlg.ShowDialog() == true)
                {
                    // ext_foto holds the extension in upper case without the dot; for example,
                    // "foto.png" gives "PNG". It is passed to GravarFoto together with the image.
                    ext_foto = System.IO.Path.GetExtension(dlg.FileName).Replace(".", "").ToUpper();
                    FotoParaSalvar = auxFoto.CreateResizedImage(dlg.FileName, 160, 160, 0);
                    myFoto.Source = FotoParaSalvar;

                    await SalvaFoto();
                }
            }
            catch (Exception ex)
            {
                // Access problems are recognised by searching the full exception text, so an
                // UnauthorizedAccessException nested as an inner exception also matches. Other
                // errors are only sent through email.EnviaErro, with no message to the user.
                if (ex.ToString().Contains("System.UnauthorizedAccessException"))
                {
                    MessageBox.Show("O PrinoMex não conseguiu ler e/ou salvar essa imagem. O Acesso foi negado, ou o arquivo esta sendo usado por outro processo!",
                                    "SSL - Info",
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Asterisk);
                }
                else
                {
                    email.EnviaErro("Cadastro de Produto - btnAddFoto_Click() \r\n\r\n\r\n", ex.ToString());
                }
            }
        }

        /// <summary>
        /// Stores FotoParaSalvar only when an image is present and the product already has an id
        /// above 0. For a product not yet saved it returns false, and the image stays in
        /// FotoParaSalvar and on screen. It returns true and sets AtualizarAoSair only when
        /// GravarFoto succeeds.
        /// </summary>
        private async Task<bool> SalvaFoto()
        {
            if (FotoParaSalvar != null)
            {
                if (Id_Produto > 0)
                {
                    if (await auxFoto.GravarFoto(FotoParaSalvar, apps.StrConn, Id_Produto, ext_foto))
                    {
                        AtualizarAoSair = true;
                        return true;
                    }
                }
            }
            return false;
        }

        private void GridFoto_Drop(object sender, DragEventArgs e)
        {
            // Only the first dropped file is used. Drops that carry no file list return without
            // doing anything.
            string[] filenames = e.Data.GetData(DataFormats.FileDrop) as string[];
            if (filenames == null || filenames.Length == 0) return;
            AddArquivo(filenames[0]);
        }

        /// <summary>
        /// Handles a dropped file: copies it, checks the extension, then resizes, shows and stores
        /// it the same way btnAddFoto_Click does.
        /// </summary>
        private async void AddArquivo(string files)
        {
            string CaminhoLogo = files;
            string FileExt = System.IO.Path.GetExtension(files);

            try
            {
                // The copy goes to a fixed "Logo" name under ZALLENIX in apps.PathMeusDocumentos
                // and keeps the original extension. Any failure, such as an existing target
                // (File.Copy without overwrite throws), is ignored and loading continues.
                System.IO.File.Copy(CaminhoLogo, apps.PathMeusDocumentos + "\\ZALLENIX\\Logo" + FileExt.ToLower());
            }
            catch (Exception)
            {

            }


            ext_foto = FileExt.Replace(".", "").ToUpper();
            // Only JPG, JPEG and PNG pass this check; the file dialog in btnAddFoto_Click also
            // lists BMP, which this check does not accept. For example, "Foto.Jpeg" gives "JPEG"
            // and passes, while a file without an extension gives "" and is refused.
            if (!ext_foto.Equals("JPG") && !ext_foto.Equals("JPEG") && !ext_foto.Equals("PNG"))
            {
                MessageBox.Show("Este arquivo não é um arquivo de imagem válido.  Ex. jpg, jpeg, png",
                                 "SSL - Info",
                                 MessageBoxButton.OK,
                                 MessageBoxImage.Hand);
                return;
            }
            try
            {
                FotoParaSalvar = auxFoto.CreateResizedImage(CaminhoLogo, 160, 160, 0);
                myFoto.Source = FotoParaSalvar;
                await SalvaFoto();
            }
            catch (Exception ex)
            {
                email.EnviaErro("Cadastro de Produto - AddArquivo() \r\n\r\n\r\n", ex.ToString());
                MessageBox.Show("Houve um erro ao ler imagem deste produto.",
                                "SSL - Info",
                                MessageBoxButton.OK,
                                MessageBoxImage.Asterisk);
            }
        }

        private async void btnMarca_Click(object sender, RoutedEventArgs e)
        {
            // Opens the brand form modally with this window's own Owner as owner. The brand list
            // is reloaded only when the form returns true, and the previous selection is not
            // reapplied.
            cad_marca Cad_Marca = new cad_marca();
            Cad_Marca.Owner = Owner;
            if (Cad_Marca.ShowDialog() == true)
            {
                //Redesenha combo de marca
                cbxMarca.ItemsSource = await s_marcas.ListaMarcas(apps.StrConn);
            }
        }

        private async void btnGrupo_Click(object sender, RoutedEventArgs e)
        {
            // The group position is saved and reapplied by index after the reload. If the reloaded
            // list is ordered differently, a different group ends up selected.
            int i = cbxGrupoProd.SelectedIndex;
            Cad_GrupoProduto Cad_Grupo = new Cad_GrupoProduto();
            Cad_Grupo.Owner = Owner;
            if (Cad_Grupo.ShowDialog() == true)
            {
                //Redesenha combo de grupo de produto
                cbxGrupoProd.ItemsSource = await s_gproduto.ListaGrupo(apps.StrConn, "");
                cbxGrupoProd.SelectedIndex = i;
            }
        }

        private void btnUnidade_Click(object sender, RoutedEventArgs e)
        {
            BuscaCadUnid();          
        }

        /// <summary>
        /// Keeps the selected units, opens the unit form, and reloads both unit lists when it
        /// returns true. It then reselects the kept items by reference whether or not the form was
        /// accepted.
        /// </summary>
        private async void BuscaCadUnid()
        {
            var unidC = cbxUniCompra.SelectedItem;
            var unidU = cbxUniUso.SelectedItem;
            cad_unidade Cad_Unidade = new cad_unidade();
            Cad_Unidade.Owner = Owner;
            if (Cad_Unidade.ShowDialog() == true)
            {
                //Redesenha combo
                await s_unidC.ListaUnidades(apps.StrConn);
                await s_unidU.ListaUnidades(apps.StrConn);
                cbxUniCompra.ItemsSource = s_unidC.ListUnidades;
                cbxUniUso.ItemsSource = s_unidU.ListUnidades;
            }

            if (unidC != null) cbxUniCompra.SelectedItem = unidC;
            if (unidU != null) cbxUniUso.SelectedItem = unidU;
               
        }

        

    }
}
