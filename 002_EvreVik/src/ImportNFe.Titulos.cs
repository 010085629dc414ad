/*
 * Part of the NFe import window that turns the parsed invoice in `response` into JSON payloads and
 * payable titles, and drives the window's tree, grids, menus and loading overlays. `InsertTitulos`
 * writes each installment in `s_Duplicata.ListCadTitulo` either through `wImport` (when
 * `apps.VersaoWeb` is set) or straight into `nfe_duplicata` over one Npgsql connection. Both paths
 * use `id_clifor`, `id_cab_nfe` and `id_conta_contabil`, so these must be set before the call.
 * `cbxContaContabil_SelectionChanged` also writes `id_conta_contabil`. `mnExcluir_Click` undoes an
 * imported note by reversing stock and deleting its rows, dependent rows first and the header
 * last.
 */
using ESC_POS_USB_NET.Printer;
using Npgsql;
using Selects;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.Printing;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Xceed.Wpf.Toolkit;
using System.Net.Http;
using System.Data.Common;
using Microsoft.Win32;
using Point = System.Windows.Point;
using Image = System.Windows.Controls.Image;
using Brushes = System.Windows.Media.Brushes;
using MessageBox = System.Windows.MessageBox;
using ZXing;
using ZXing.QrCode;
using Newtonsoft.Json;
using System.Web.Script.Serialization;
using ESC_POS_USB_NET.Enums;
using FastReport.Export.PdfSimple;
using SharedVariables;
using System.Globalization;
using ViewModel;
using EvreVik.ViewModel;
using EvreVik.Functions;
using Dropbox.Api.Files;

namespace EvreVik
{
    public partial class ImportNFe : Window
    {

        /// <summary>
        /// Builds a one-element JSON array describing a new product from the NFe item whose `nItem`
        /// equals `num_item`. Each value is written as a quoted string, including numbers, booleans
        /// and the word null. The tax codes come from whichever ICMS, PIS, COFINS or IPI group the
        /// item carries. Returns "" when no item matches or when an exception was shown to the
        /// user.
        /// </summary>
        private string CriaStrJsonProd(int num_item)
        {
            string strJson = "";

            try
            {
                // The `Where` filter already limits the loop to matching items. The `return`
                // inside the loop means only the first match is used. With no match, control falls
                // through to `return ""`.
                foreach (nfeProcNFeInfNFeDet prod in response.NFe.infNFe.det.Where(x => x.nItem == num_item))
                {
                    if (prod.nItem == num_item)
                    {
                        // `id_grupo` is fixed at -1 and `tipo_produto` at 1. The code gets a
                        // suffix so the user knows to replace it. Newlines are stripped from the
                        // description, and purchase and use units both come from `uCom`. Booleans
                        // concatenate as "True". The fragment ends with a comma because more keys
                        // follow.
                        strJson = "[{\"id_grupo\":\"" + (-1).ToString() +
                                   "\",\"tipo_produto\":\"" + (1).ToString() +
                                   "\",\"codigo\":\"" + TextoJson(prod.prod.cProd.ToUpper() + " - SUBSTITUA ESSE CODIGO") +
                                   "\",\"descricao\":\"" + TextoJson(prod.prod.xProd.Replace(Environment.NewLine, "").ToUpper()) +
                                   "\",\"desc_reduzida\":\"" + TextoJson(prod.prod.xProd.Replace(Environment.NewLine, "").ToUpper()) +
                                   "\",\"situacao\":\"" + "A" +
                                   "\",\"id_marca\":\"" + "null" +
                                   "\",\"unid_compra\":\"" + TextoJson(prod.prod.uCom.ToUpper()) +
                                   "\",\"unid_uso\":\"" + TextoJson(prod.prod.uCom.ToUpper()) +
                                   "\",\"gerar_etiqueta\":\"" + true +
                                   "\",\"controlar_estoque\":\"" + true +
                                   "\",\"soma_estoque\":\"" + true +
                                   "\",\"forn_padrao\":\"" + id_clifor.ToString() + "\",";
                        // `prod_origem` comes from the ICMS group present on the item. The else-if
                        // chain starting at ICMS10 takes the first non-null group in this order.
                        // If no listed group is present, the key is left out of the JSON.
                        if (prod.imposto.ICMS.ICMS00 != null)
                        {
                            strJson += "\"prod_origem\":\"" + prod.imposto.ICMS.ICMS00.orig + "\",";
                        }
                        if (prod.imposto.ICMS.ICMS10 != null)
                        {
                            strJson += "\"prod_origem\":\"" + prod.imposto.ICMS.ICMS10.orig + "\",";
                        }
                        else if (prod.imposto.ICMS.ICMS20 != null)
                        {
                            strJson += "\"prod_origem\":\"" + prod.imposto.ICMS.ICMS20.orig + "\",";
                        }
                        else if (prod.imposto.ICMS.ICMS30 != null)
                        {
                            strJson += "\"prod_origem\":\"" + prod.imposto.ICMS.ICMS30.orig.ToString() + "\",";
                        }
                        else if (prod.imposto.ICMS.ICMS40 != null)
                        {
                            strJson += "\"prod_origem\":\"" + prod.imposto.ICMS.ICMS40.orig + "\",";
                        }
                        else if (prod.imposto.ICMS.ICMS51 != null)
                        {
                            strJson += "\"prod_origem\":\"" + prod.imposto.ICMS.ICMS51.orig + "\",";
                        }
                        else if (prod.imposto.ICMS.ICMS60 != null)
                        {
                            strJson += "\"prod_origem\":\"" + prod.imposto.ICMS.ICMS60.orig + "\",";
                        }
                        else if (prod.imposto.ICMS.ICMS70 != null)
                        {
                            strJson += "\"prod_origem\":\"" + prod.imposto.ICMS.ICMS70.orig + "\",";
                        }
                        else if (prod.imposto.ICMS.ICMS90 != null)
                        {
                            strJson += "\"prod_origem\":\"" + prod.imposto.ICMS.ICMS90.orig + "\",";
                        }
                        else if (prod.imposto.ICMS.ICMSSN101 != null)
                        {
                            strJson += "\"prod_origem\":\"" + prod.imposto.ICMS.ICMSSN101.orig + "\",";
                        }
                        else if (prod.imposto.ICMS.ICMSSN102 != null)
                        {
                            strJson += "\"prod_origem\":\"" + prod.imposto.ICMS.ICMSSN102.orig + "\",";
                        }
                        else if (prod.imposto.ICMS.ICMSSN201 != null)
                        {
                            strJson += "\"prod_origem\":\"" + prod.imposto.ICMS.ICMSSN201.orig + "\",";
                        }
                        else if (prod.imposto.ICMS.ICMSSN202 != null)
                        {
                            strJson += "\"prod_origem\":\"" + prod.imposto.ICMS.ICMSSN202.orig + "\",";
                        }
                        else if (prod.imposto.ICMS.ICMSSN500 != null)
                        {
                            strJson += "\"prod_origem\":\"" + prod.imposto.ICMS.ICMSSN500.orig + "\",";
                        }
                        else if (prod.imposto.ICMS.ICMSSN900 != null)
                        {
                            strJson += "\"prod_origem\":\"" + prod.imposto.ICMS.ICMSSN900.orig + "\",";
                        }
                        // NCM goes through `TextoJson` so quotes or backslashes in it are escaped.
                        // A missing CEST is written as the quoted text "null", not a JSON null.
                        strJson += "\"cod_ncm\":\"" + TextoJson(prod.prod.NCM) + "\",";
                        if (prod.prod.CEST == null)
                            strJson += "\"cod_cest\":\"" + "null" + "\",";
                        else strJson += "\"cod_cest\":\"" + TextoJson(prod.prod.CEST) + "\",";
                        strJson += "\"extipi\":\"" + "null" + "\",";
                        // The PIS CST is taken from the PISNT, PISAliq or PISOutr group, whichever
                        // is present. If none is present, `cst_pis` is left out.
                        if (prod.imposto.PIS.PISNT != null)
                        {
                            strJson += "\"cst_pis\":\"" + prod.imposto.PIS.PISNT.CST + "\",";
                        }
                        if (prod.imposto.PIS.PISAliq != null)
                        {
                            strJson += "\"cst_pis\":\"" + prod.imposto.PIS.PISAliq.CST + "\",";
                        }
                        if (prod.imposto.PIS.PISOutr != null)
                        {
                            strJson += "\"cst_pis\":\"" + prod.imposto.PIS.PISOutr.CST + "\",";
                        }
                        // The COFINS CST is chosen by else-if, so the first present group in the
                        // order NT, Aliq, Outr wins. With no group, `cst_cofins` is left out.
                        if (prod.imposto.COFINS.COFINSNT != null)
                        {
                            strJson += "\"cst_cofins\":\"" + prod.imposto.COFINS.COFINSNT.CST + "\",";
                        }
                        else if (prod.imposto.COFINS.COFINSAliq != null)
                        {
                            strJson += "\"cst_cofins\":\"" + prod.imposto.COFINS.COFINSAliq.CST + "\",";
                        }
                        else if (prod.imposto.COFINS.COFINSOutr != null)
                        {
                            strJson += "\"cst_cofins\":\"" + prod.imposto.COFINS.COFINSOutr.CST + "\",";
                        }
                        // The IPI group is optional. When present, the CST comes from IPINT or
                        // IPITrib and the enquadramento from `cEnq`. When absent, both keys get
                        // the quoted text "null".
                        if (prod.imposto.IPI != null)
                        {
                            if (prod.imposto.IPI.IPINT != null)
                            {
                                strJson += "\"cst_ipi\":\"" + prod.imposto.IPI.IPINT.CST + "\",";
                            }
                            else if (prod.imposto.IPI.IPITrib != null)
                            {
                                strJson += "\"cst_ipi\":\"" + prod.imposto.IPI.IPITrib.CST + "\",";
                            }
                            strJson += "\"enq_ipi\":\"" + TextoJson(prod.imposto.IPI.cEnq) + "\",";
                        }
                        else
                        {
                            strJson += "\"cst_ipi\":\"" + "null" + "\",";
                            strJson += "\"enq_ipi\":\"" + "null" + "\",";
                        }
                        // `cst_icms` follows the same group order as `prod_origem`. Regular-regime
                        // groups supply `CST`, while the Simples Nacional groups (ICMSSN*) supply
                        // `CSOSN` under the same key.
                        if (prod.imposto.ICMS.ICMS00 != null)
                        {
                            strJson += "\"cst_icms\":\"" + prod.imposto.ICMS.ICMS00.CST + "\",";
                        }
                        if (prod.imposto.ICMS.ICMS10 != null)
                        {
                            strJson += "\"cst_icms\":\"" + prod.imposto.ICMS.ICMS10.CST + "\",";
                        }
                        else if (prod.imposto.ICMS.ICMS20 != null)
                        {
                            strJson += "\"cst_icms\":\"" + prod.imposto.ICMS.ICMS20.CST + "\",";
                        }
                        else if (prod.imposto.ICMS.ICMS30 != null)
                        {
                            strJson += "\"cst_icms\":\"" + prod.imposto.ICMS.ICMS30.CST + "\",";
                        }
                        else if (prod.imposto.ICMS.ICMS40 != null)
                        {
                            strJson += "\"cst_icms\":\"" + prod.imposto.ICMS.ICMS40.CST + "\",";
                        }
                        else if (prod.imposto.ICMS.ICMS51 != null)
                        {
                            strJson += "\"cst_icms\":\"" + prod.imposto.ICMS.ICMS51.CST + "\",";
                        }
                        else if (prod.imposto.ICMS.ICMS60 != null)
                        {
                            strJson += "\"cst_icms\":\"" + prod.imposto.ICMS.ICMS60.CST + "\",";
                        }
                        else if (prod.imposto.ICMS.ICMS70 != null)
                        {
                            strJson += "\"cst_icms\":\"" + prod.imposto.ICMS.ICMS70.CST + "\",";
                        }
                        else if (prod.imposto.ICMS.ICMS90 != null)
                        {
                            strJson += "\"cst_icms\":\"" + prod.imposto.ICMS.ICMS90.CST + "\",";
                        }
                        else if (prod.imposto.ICMS.ICMSSN101 != null)
                        {
                            strJson += "\"cst_icms\":\"" + prod.imposto.ICMS.ICMSSN101.CSOSN + "\",";
                        }
                        else if (prod.imposto.ICMS.ICMSSN102 != null)
                        {
                            strJson += "\"cst_icms\":\"" + prod.imposto.ICMS.ICMSSN102.CSOSN + "\",";
                        }
                        else if (prod.imposto.ICMS.ICMSSN201 != null)
                        {
                            strJson += "\"cst_icms\":\"" + prod.imposto.ICMS.ICMSSN201.CSOSN + "\",";
                        }
                        else if (prod.imposto.ICMS.ICMSSN202 != null)
                        {
                            strJson += "\"cst_icms\":\"" + prod.imposto.ICMS.ICMSSN202.CSOSN + "\",";
                        }
                        else if (prod.imposto.ICMS.ICMSSN500 != null)
                        {
                            strJson += "\"cst_icms\":\"" + prod.imposto.ICMS.ICMSSN500.CSOSN + "\",";
                        }
                        else if (prod.imposto.ICMS.ICMSSN900 != null)
                        {
                            strJson += "\"cst_icms\":\"" + prod.imposto.ICMS.ICMSSN900.CSOSN + "\",";
                        }

                        // Closes the object and the array. The ICMS rates are fixed as the text
                        // "null" and `ax_padrao` is fixed at 1.
                        strJson += "\"aliq_icms\":\"" + "null" +
                                   "\",\"aliq_icms_redu\":\"" + "null" +
                                   "\",\"ax_padrao\":\"" + (1).ToString() +
                                   "\"}]";
                    }
                    return strJson;
                }
            }
            catch (Exception Erro)
            {
                // The full exception text is shown, and the method then returns "" below.
                MessageBox.Show(Erro.ToString());
            }
            return "";
        }

        /// <summary>
        /// Escapes a value for insertion between hand-written JSON quotes. `Convert.ToString` turns
        /// null into "". `JsonConvert.ToString` returns a quoted, escaped literal, and `Substring`
        /// strips the outer quotes. Example: the text ab"c becomes "ab\"c" and then ab\"c; for ""
        /// the literal is two quote characters and `Substring(1, 0)` gives "".
        /// </summary>
        private static string TextoJson(object valor)
        {
            string json = JsonConvert.ToString(Convert.ToString(valor));
            return json.Substring(1, json.Length - 2);
        }


        /// <summary>
        /// Records every installment of `s_Duplicata.ListCadTitulo` as a payable title linked to
        /// note `id_cab_nfe`. Returns true only when at least one installment was written and none
        /// failed. An empty list returns false. On the first failure, every `nfe_duplicata` row for
        /// this note is deleted and false is returned.
        /// </summary>
        private async Task<bool> InsertTitulos()
        {
            bool retorno = false;
            // With a selection, the account comes from the selected `classContaContabil`; any
            // other item type leaves `id_conta_contabil` unchanged. With no selection, account 115
            // is used.
            if (cbxContaContabil.SelectedIndex != -1)
            {
                var item = cbxContaContabil.SelectedItem;
                if (item is classContaContabil contContab)
                    id_conta_contabil = contContab.id;
            }
            else id_conta_contabil = 115;
            // Web mode: each installment is serialized by `CriaJSonTitulos` and posted by
            // `wImport.InsertTitulos`. The amount text first passes through `Aux.ReplaceVirgula`.
            if (apps.VersaoWeb)
            {
                foreach (var item in s_Duplicata.ListCadTitulo)
                {
                    string JSon = CriaJSonTitulos(item.ndup, item.dvenc, id_conta_contabil.ToString(), Aux.ReplaceVirgula(item.vdup.ToString()), item.num_nfe.ToString(), item.num_serie_nf.ToString());
                    if (!await wImport.InsertTitulos(JSon))
                    {
                        // Removes the titles already posted for this note, so a failed batch does
                        // not leave part of the installments behind.
                        await sql.ExcSql(apps.StrConn, "delete from nfe_duplicata where id_nfentrada ='" + id_cab_nfe.ToString() + "';");
                        return false;
                    }
                    else retorno = true;
                }
            }
            else
            {
                // Local mode: one connection stays open for all inserts and is disposed when the
                // loop ends or returns.
                using (NpgsqlConnection Conex1 = new NpgsqlConnection(apps.StrConn))
                {
                    Conex1.Open();

                    foreach (var item in s_Duplicata.ListCadTitulo)
                    {
                        string INSERT = "insert into nfe_duplicata (id_clifor, ndup, data_lancamento, dvenc, id_conta_contabil, vdup, num_nfe, num_serie_nf, obs, tipo_titulo, id_nfentrada) values (@id_clifor, @ndup, @data_lancamento, @dvenc, @id_conta_contabil, @vdup, @num_nfe, @num_serie_nf, @obs, @tipo_titulo, @id_nfentrada )";
                        // Every value is passed as a parameter. `num_nfe` is sent as decimal,
                        // `obs` is a fixed note, and `tipo_titulo` is always "PAG".
                        using (NpgsqlCommand pgCom = new NpgsqlCommand(INSERT, Conex1))
                        {
                            decimal vParcela = item.vdup;
                            pgCom.Parameters.Clear();
                            pgCom.Parameters.AddWithValue("id_clifor", id_clifor);
                            pgCom.Parameters.AddWithValue("ndup", item.ndup);
                            // Only the date part of the launch and due dates is stored.
                            pgCom.Parameters.AddWithValue("data_lancamento", item.data_lancamento.Date);
                            pgCom.Parameters.AddWithValue("dvenc", item.dvenc.Date);
                            pgCom.Parameters.AddWithValue("id_conta_contabil", id_conta_contabil);
                            pgCom.Parameters.AddWithValue("vdup", vParcela);
                            pgCom.Parameters.AddWithValue("num_nfe", (decimal)item.num_nfe);
                            pgCom.Parameters.AddWithValue("num_serie_nf", item.num_serie_nf);
                            pgCom.Parameters.AddWithValue("obs", "Lançado automaticamente pela Importação da NFe");
                            pgCom.Parameters.AddWithValue("tipo_titulo", "PAG");
                            pgCom.Parameters.AddWithValue("id_nfentrada", id_cab_nfe);

                            try
                            {
                                pgCom.ExecuteNonQuery();
                                retorno = true;
                            }
                            catch (Exception Erro)
                            {
                                // On a failed insert, the error is shown and all rows of the note
                                // are deleted, including those inserted earlier in this loop. An
                                // e-mail with `fileName` attached is sent through the shared
                                // `email` helper, and the method returns false without trying the
                                // rest.
                                MessageBox.Show(Erro.ToString());
                                await sql.ExcSql(apps.StrConn, "delete from nfe_duplicata where id_nfentrada ='" + id_cab_nfe.ToString() + "'");
                                email.paramentrosMail("Kestrel - Info XML", "suporte@kestrel.example;dev@parceiro.example", "", "ERRO TITULO NA IMPORTAÇÃO DE XML", "");
                                email.AddAnexoPath(fileName);
                                email.EnviarEmail();
                                return false;
                            }
                        }
                    }
                }
            }

            return retorno;
        }

        /// <summary>
        /// Builds a one-element JSON array for one title sent to the web service; every value is a
        /// quoted string. Dates use the current culture's short date with '/' replaced by '.', so a
        /// dd/MM/yyyy pattern gives dd.MM.yyyy. `data_lancamento` is always today here, unlike the
        /// database path, which uses `item.data_lancamento`. `id_conta_contabil` and `vParcela` are
        /// inserted without `TextoJson`, so callers pass plain numeric text.
        /// </summary>
        private string CriaJSonTitulos(string ndup, DateTime dvenc, string id_conta_contabil, string vParcela, string num_nfe, string num_serie_nf)
        {
            string strJson = "";

            try
            {
                strJson = "[{\"id_nf\":\"" + "null" +
                                "\",\"id_clifor\":\"" + id_clifor.ToString() +
                                "\",\"ndup\":\"" + TextoJson(ndup) +
                                "\",\"data_lancamento\":\"" + DateTime.Now.Date.ToShortDateString().Replace("/", ".") +
                                "\",\"dvenc\":\"" + dvenc.ToShortDateString().Replace("/", ".") +
                                "\",\"id_conta_contabil\":\"" + id_conta_contabil +
                                "\",\"vdup\":\"" + vParcela +
                                "\",\"num_nfe\":\"" + TextoJson(num_nfe) +
                                "\",\"num_serie_nf\":\"" + TextoJson(num_serie_nf) +
                                "\",\"obs\":\"" + "Lançado automaticamente pela Importação da NFe" +
                                "\",\"id_nfentrada\":\"" + id_cab_nfe.ToString() +
                                "\",\"id_avulso\":\"" + "null" +
                                "\",\"tipo_titulo\":\"" + "PAG" +
                                "\"}]";
            }
            catch (Exception Erro)
            {
                MessageBox.Show(Erro.ToString());
            }
            return strJson;
        }

        /// <summary>
        /// Resets the five tree nodes and builds the tree's context menu with a view item and a
        /// delete item. The delete item starts collapsed. Icons load from pack URIs in the Icons
        /// assembly. The click handlers and the `Loaded` hook are attached to the new menu stored
        /// in `menu`.
        /// </summary>
        private void Limpar()
        {
            NoPai = new TreeViewItem();
            Nivel1 = new TreeViewItem();
            Nivel2 = new TreeViewItem();
            Nivel3 = new TreeViewItem();
            Nivel4 = new TreeViewItem();

            Image img = new Image();
            Image img2 = new Image();

            MenuItem itemVisual = new MenuItem();
            itemVisual.Cursor = Cursors.Hand;
            itemVisual.Header = "Visualizar detalhe";
            img.Source = new BitmapImage(new Uri(@"/Icons;component/Imagens_16x16/arrow-right-end_16x16.png", UriKind.RelativeOrAbsolute));
            itemVisual.Icon = img;

            MenuItem itemExcluir = new MenuItem();
            itemExcluir.Cursor = Cursors.Hand;
            itemExcluir.Header = "Excluir";
            img2.Source = new BitmapImage(new Uri(@"/Icons;component/Imagens_16x16/delete_x_16x16.png", UriKind.RelativeOrAbsolute));
            itemExcluir.Visibility = Visibility.Collapsed;
            itemExcluir.Icon = img2;

            itemVisual.Click += AddItem_Click;
            itemExcluir.Click += ExcluirItem_Click;

            menu = new ContextMenu();
            menu.Items.Add(itemVisual);
            menu.Items.Add(itemExcluir);
            menu.Cursor = Cursors.Hand;

            menu.Loaded += AntesDeAbrirMenu_Click;
        }

        /// <summary>
        /// Runs when `menu` loads and walks its items, matching them by header text.
        /// </summary>
        private void AntesDeAbrirMenu_Click(object sender, RoutedEventArgs e)
        {
            foreach (MenuItem itensmenu in menu.Items)
            {
                if (itensmenu.Header.Equals("Incluir um novo item"))
                {
                }
            }
        }

        /// <summary>
        /// Reloads the note grid filtered by the first four segments of `ArrayTag`. If `ArrayTag`
        /// is null or has fewer than four segments, the exception is caught and the user is asked
        /// to select a tree item first.
        /// </summary>
        private async void AddItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                GridNotaFiscal.ItemsSource = await s_NfeCab_E.ListaNFeEntradaAno(SharedVariables.apps.StrConn, ArrayTag[0], ArrayTag[1], ArrayTag[2], ArrayTag[3]);
            }
            catch (Exception)
            {
                MessageBox.Show("Para poder incluir Produto Selecione um item na Arvore de Estrutura.", "Kestrel - Info", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Finds the `TreeViewItem` the menu was opened on and reads `Label` tags split by '/'. The
        /// first pass takes the first label under the parent `ItemsControl` as `idSelecionado`. The
        /// second pass resets `ArrayTag` and scans the item's labels for one whose first segment
        /// equals `IdFilhoTreeview`. If none matches, the last label's segments remain; if there
        /// are no labels, `ArrayTag` stays null.
        /// </summary>
        private void ExcluirItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuitem = (MenuItem)sender;
            ContextMenu ctxmenu = (ContextMenu)menuitem.Parent;
            TreeViewItem item = (TreeViewItem)ctxmenu.PlacementTarget;

            string idSelecionado = "";

            ArrayTag = null;
            TreeViewItem tvi = (TreeViewItem)ctxmenu.PlacementTarget;
            if (tvi != null)
            {
                ItemsControl itmc = ItemsControl.ItemsControlFromItemContainer(tvi);
                if (itmc != null)
                {
                    foreach (var child in FindVisualChildren<Label>(itmc))
                    {
                        ArrayTag = child.Tag.ToString().Split('/');
                        idSelecionado = ArrayTag[0];
                        break;
                    }
                }
            }

            ArrayTag = null;
            foreach (var child in FindVisualChildren<Label>(item))
            {
                ArrayTag = child.Tag.ToString().Split('/');
                if (ArrayTag[0].Equals(IdFilhoTreeview))
                {
                    ArrayTag = child.Tag.ToString().Split('/');
                    break;
                }
            }
        }

        /// <summary>
        /// Builds a tree header: a horizontal panel with a 16-pixel-high icon and a blue label. The
        /// label is bold for the "Notas Disponível" entry and for the unit and supplier icons. The
        /// label's `Tag` holds `TagStr` when it is non-empty, otherwise the
        /// `ClassListInfoXmlBaixar` object. Other handlers split the string form of this tag by
        /// '/'.
        /// </summary>
        private async Task<StackPanel> CriaPainel(string imagePath, string Descricao, string TagStr, ClassListInfoXmlBaixar tag = null)
        {
            StackPanel stack = new StackPanel();
            stack.Orientation = Orientation.Horizontal;

            Image image = new Image();
            image.Height = 16;
            image.Source = new BitmapImage(new Uri(imagePath, UriKind.RelativeOrAbsolute));

            Label lbl = new Label();
            lbl.Content = Descricao;
            lbl.Foreground = Brushes.Blue;
            if (Descricao.Equals("Notas Disponível") || imagePath.Equals("/Icons;component/Imagens_16x16/unidade16.png") || imagePath.Equals("/Icons;component/Imagens_16x16/fornecedor16x16.png"))
            {
                lbl.FontWeight = FontWeights.Bold;
            }
            if (!string.IsNullOrEmpty(TagStr))
                lbl.Tag = TagStr;
            else lbl.Tag = tag;
            stack.Children.Add(image);
            stack.Children.Add(lbl);
            return stack;
        }

        /// <summary>
        /// Expands the whole subtree, depth first, so descendants are expanded before their parent
        /// item. The explicit cast throws if a child is not a `TreeViewItem`; the null check only
        /// skips null entries.
        /// </summary>
        private void ExpandAllNodes(TreeViewItem rootItem)
        {
            foreach (var item in rootItem.Items)
            {
                TreeViewItem itemTreeView = (TreeViewItem)item;
                if (itemTreeView != null)
                {
                    ExpandAllNodes(itemTreeView);
                    itemTreeView.IsExpanded = true;
                }
            }
        }

        /// <summary>
        /// Mirror of `ExpandAllNodes` that collapses every descendant, deepest first.
        /// </summary>
        private void FechaAllNodes(TreeViewItem rootItem)
        {
            foreach (var item in rootItem.Items)
            {
                TreeViewItem itemTreeView = (TreeViewItem)item;
                if (itemTreeView != null)
                {
                    FechaAllNodes(itemTreeView);
                    itemTreeView.IsExpanded = false;
                }
            }
        }

        /// <summary>
        /// Hands wheel events to the shared `mouse` helper, passing the grid that raised them.
        /// </summary>
        private void GridNotaFiscal_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            mouse.PreviewMouseWheel(GridNotaFiscal, e);
        }

        private void GridProdutoNFe_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            mouse.PreviewMouseWheel(GridProdutoNFe, e);
        }

        /// <summary>
        /// When the selection is not a note (cleared or another type), the product list
        /// `s_produ.prod_imp_nfe` is emptied and the product grid redrawn. Otherwise, the products
        /// imported for `nota.id` are loaded into the product grid.
        /// </summary>
        private async void GridNotaFiscal_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var item = GridNotaFiscal.SelectedItem;

            if (!(item is classNFeCabXmlEntrada nota))
            {
                
                s_produ.prod_imp_nfe.Clear();
                GridProdutoNFe.Items.Refresh();
                return;
            }

            GridProdutoNFe.ItemsSource = await s_produ.ListaProdImportNFe(SharedVariables.apps.StrConn, nota.id);

        }

        /// <summary>
        /// Titles the copy menu after the current column using the current culture, so a header
        /// "valor unit" gives "Copiar Valor Unit...". When no cell is current, reading `Column`
        /// throws and the copy item is hidden instead.
        /// </summary>
        private void GridProdutoNFe_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            try
            {
                mnCopiarNFePod.Visibility = Visibility.Visible;
                string aux = GridProdutoNFe.CurrentCell.Column.Header.ToString();
                CultureInfo myCIintl = Thread.CurrentThread.CurrentCulture;
                TextInfo TI = myCIintl.TextInfo;
                mnCopiarNFePod.Header = "Copiar " + TI.ToTitleCase(aux) + "...";
            }
            catch (Exception)
            {
                mnCopiarNFePod.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Acts on the first selected cell's row only, and returns when nothing is selected or the
        /// row is not a `ProdImportNFeEntrada`. The product id is placed in the shared
        /// `apps.id_produto` before `AbreCadastro` is called.
        /// </summary>
        private void MnAbrirCadProd_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuitem = (MenuItem)sender;
            ContextMenu ctxmenu = (ContextMenu)menuitem.Parent;
            DataGrid grid = (DataGrid)ctxmenu.PlacementTarget;
            if (grid.SelectedCells.Count == 0 || !(grid.SelectedCells[0].Item is ProdImportNFeEntrada)) return;
            ProdImportNFeEntrada prod = (ProdImportNFeEntrada)grid.SelectedCells[0].Item;
            SharedVariables.apps.id_produto = prod.id_prod;
            AbreCadastro();
        }

        private void tv_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// Shows the errors panel and widens the pending-items grid to 485; `btnDown_Click`
        /// reverses both, to 150.
        /// </summary>
        private void btnUP_Click(object sender, RoutedEventArgs e)
        {
            myErros.Visibility = Visibility.Visible;
            GridPendencias.Width = 485;
        }

        private void btnDown_Click(object sender, RoutedEventArgs e)
        {
            myErros.Visibility = Visibility.Collapsed;
            GridPendencias.Width = 150;
        }

        /// <summary>
        /// Posts the visibility change to the UI dispatcher from a background thread with
        /// `BeginInvoke`. The change is queued rather than applied at once, so it takes effect
        /// after the caller's current UI work yields. `IsBackground` keeps the thread from holding
        /// the process open.
        /// </summary>
        private void Progress(bool Visivel)
        {
            new System.Threading.Thread(() =>
            {
                System.Threading.Thread.CurrentThread.IsBackground = true;
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(delegate ()
                {
                    if (Visivel)
                        CarregaProgresBar.Visibility = Visibility.Visible;
                    else CarregaProgresBar.Visibility = Visibility.Collapsed;
                }));
            }).Start();
        }

        /// <summary>
        /// Same queued pattern as `Progress`, for the full-window overlay.
        /// </summary>
        private void ProgressTodaTela(bool Visivel)
        {
            new System.Threading.Thread(() =>
            {
                System.Threading.Thread.CurrentThread.IsBackground = true;
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(delegate ()
                {
                    if (Visivel)
                        CarregaProgresBarTodaTela.Visibility = Visibility.Visible;
                    else CarregaProgresBarTodaTela.Visibility = Visibility.Collapsed;
                }));
            }).Start();
        }

        /// <summary>
        /// Copies the chosen account to every installment and to `id_conta_contabil`, which
        /// `InsertTitulos` reads. Nothing changes when the list is null or the selection is not an
        /// account. With an empty list, `id_conta_contabil` is not updated either, because the
        /// assignment sits inside the loop.
        /// </summary>
        private void cbxContaContabil_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbxContaContabil.SelectedItem is classContaContabil contaContabil && s_Duplicata.ListCadTitulo != null)
            {
                foreach (var item in s_Duplicata.ListCadTitulo)
                {
                    item.id_conta_contabil = contaContabil.id;
                    id_conta_contabil = contaContabil.id;
                }
            }
        }

        /// <summary>
        /// Saves the XML item's `cfop_entrada` as the default entry CFOP of `produto_cad` row
        /// `id_prod`. Single quotes are doubled to keep the SQL literal intact. Does nothing when
        /// the CFOP is empty or no `DetProd` is selected.
        /// </summary>
        private async void cfopPadrao_Click(object sender, RoutedEventArgs e)
        {
            var item = GridProduto.SelectedItem;

            if (!(item is DetProd prodXml)) return;
            if (!string.IsNullOrEmpty(prodXml.cfop_entrada))
            {
                if (await sql.ExcSql(apps.StrConn, "update produto_cad set cfop_entrada ='" + prodXml.cfop_entrada.Replace("'", "''") + "' where id_prod ='" + prodXml.id_prod.ToString() + "';"))
                {
                    MessageBox.Show("A CFOP " + prodXml.cfop_entrada + " foi adicionada ao produto " + prodXml.referencia, "Kestrel Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                else
                {
                    MessageBox.Show("Falha ao vincular esta CFOP", "Kestrel Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
        }

        /// <summary>
        /// After the dialog is confirmed, each item's commercial and taxable units are replaced
        /// with the registered unit returned by `VerifExisteUnid`. When it returns "", the original
        /// unit is kept in upper case. The overlay is hidden at the end even if the dialog was
        /// cancelled.
        /// </summary>
        private async void btnUnidPadrao_Click(object sender, RoutedEventArgs e)
        {
            UnidadeMedidaPadronizada wind = new UnidadeMedidaPadronizada
            {
                Owner = Owner
            };
            if (wind.ShowDialog() == true)
            {
                ProgressTodaTela(true);
                if (response != null)
                {
                    foreach (var item in response.NFe.infNFe.det)
                    {
                        string unidCom = await s_Unid.VerifExisteUnid(apps.StrConn, item.prod.uCom);
                        string unidTrib = await s_Unid.VerifExisteUnid(apps.StrConn, item.prod.uTrib);
                        item.prod.uCom = (!unidCom.Equals("")) ? unidCom : item.prod.uCom.ToUpper();
                        item.prod.uTrib = (!unidTrib.Equals("")) ? unidTrib : item.prod.uTrib.ToUpper();
                    }
                }

                GridProduto.Items.Refresh();
            }
            ProgressTodaTela(false);
        }

        /// <summary>
        /// After confirmation, the XML is saved first (the message points to the Desktop copy)
        /// while its rows still exist. Then titles are deleted and stock is reversed with an "S"
        /// movement of `qtd_uso` for each product in `s_produ.prod_imp_nfe`. That list must still
        /// hold this note's products.
        /// </summary>
        private async void mnExcluir_Click(object sender, RoutedEventArgs e)
        {

            var item = GridNotaFiscal.SelectedItem;
            
            if (!(item is classNFeCabXmlEntrada nota)) return;
            MessageBoxResult result = MessageBox.Show("Deseja excluir a importação dessa nota? Isso vai apagar todas as entradas dessa nota estornando o estoque e deletando os títulos gerado no financeiro!", "Kestrel - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
            switch (result)
            {
                case MessageBoxResult.Yes:
                    await SalvarXML();
                    await sql.ExcSql(apps.StrConn, "delete from nfe_duplicata where id_nfentrada ='" + nota.id.ToString() + "';");
                    foreach (var prod in s_produ.prod_imp_nfe)
                    {
                        await inEstoque.InsertEstoqueMovimentos(apps.StrConn, "S", "S", prod.id_prod, prod.qtd_uso, prod.ax_padrao,"ESTORNO IMPORTAÇÃO NFE", apps.id_user, "", 0);
                        await sql.ExcSql(apps.StrConn, "update nfe_produtos set id_prod_nfe_entrada = null where id_prod_nfe_entrada ='" + prod.id.ToString() + "';");
                    }
                    // Dependent rows (third-party stock control, imported products, stored XML)
                    // are removed before the `nfe_imp_cab_xml` header row.
                    await sql.ExcSql(apps.StrConn, "delete from estoque_terceiros_controle where id_nfe_entrada ='" + nota.id.ToString() + "';");
                    await sql.ExcSql(apps.StrConn, "delete from nfe_imp_produto where id_nf ='" + nota.id.ToString() + "'");
                    await sql.ExcSql(apps.StrConn, "delete from nfe_xml_entrada where id_nf ='" + nota.id.ToString() + "';");
                    await sql.ExcSql(apps.StrConn, "delete from nfe_imp_cab_xml where id ='" + nota.id.ToString() + "';");
                    s_NfeCab_E.ListNFeEntradaXML.Remove(nota);
                    GridNotaFiscal.Items.Refresh();
                    // Selecting the first remaining note fires `GridNotaFiscal_SelectionChanged`,
                    // which loads its products. With no notes left, the product grid is emptied.
                    if (s_NfeCab_E.ListNFeEntradaXML.Count > 0)
                        GridNotaFiscal.SelectedIndex = 0;
                    else GridProdutoNFe.ItemsSource = null;
                    MessageBox.Show("Essa Nota Fiscal foi Excluida! Uma cópia do XML foi salva no Desktop.", "Kestrel Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                  
                    break;

                case MessageBoxResult.No:
                    break;
            }
        }

        /// <summary>
        /// Flips `controlar_estoque` on the selected XML item in memory only, and redraws the grid
        /// to show the new value.
        /// </summary>
        private void mnControlarEstoque_Click(object sender, RoutedEventArgs e)
        {

            var item = GridProduto.SelectedItem;

            if (!(item is DetProd prodXml)) return;
            prodXml.controlar_estoque = !prodXml.controlar_estoque;
            GridProduto.Items.Refresh();
        }
    }
}
