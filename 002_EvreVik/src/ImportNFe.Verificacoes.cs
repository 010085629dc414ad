/*
 * Validates a supplier's electronic invoice and imports it into the database from a WPF window.
 * Verificacoes rebuilds the pending-error list from the item collection prod, checking each item's
 * product link, entry CFOP, unit conversion and third-party client. Double-clicking an error opens
 * the dialog that resolves it, and the result is written back into prod through
 * SharedVariables.apps. btnOk_Click runs Verificacoes first. Only when that passes does it insert
 * the invoice, settle pending purchase orders, move stock, post titles, store the XML and reset
 * the window. Small helpers convert CFOP codes, pick tax values from the ICMS and IPI groups, and
 * clean text and folder names.
 */
using EvreVik.ViewModel;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using EvreVik.Functions;
using ViewModel;
using Microsoft.Win32;
using ESC_POS_USB_NET.Enums;
using Npgsql;
using System.Management;
using System.ServiceProcess;
using System.Data;

using System.Windows.Media;
using System.Net.Mail;
using System.Windows.Controls;
using System.Threading;
using Microsoft.Win32.SafeHandles;
using Selects;

namespace EvreVik
{
    public partial class ImportNFe : Window
    {
        /// <summary>
        /// Keeps the first digit of the invoice code and the last three digits of cfop_utilizar,
        /// mapping the first digit 5 to 1, 6 to 2 and 7 to 3. For example, nota "6102" with
        /// utilizar "5405" gives "2405". If cfop_utilizar is empty or Aux.StringToInt gives 0,
        /// index_cfop stays empty, no case matches, and cfop_nota comes back unchanged.
        /// </summary>
        private string ConvertCFOP(string cfop_nota, string cfop_utilizar)
        {
            string index_cfop = "";
            string ret_cfop = cfop_nota;
            if (!string.IsNullOrEmpty(cfop_utilizar) && Aux.StringToInt(cfop_utilizar) != 0)
            {
                // Drops the first digit, so cfop_utilizar needs at least four characters, and
                // cfop_nota needs at least one for the next line. Shorter strings throw
                // ArgumentOutOfRangeException.
                cfop_utilizar = cfop_utilizar.Substring(1, 3);
                index_cfop = cfop_nota.Substring(0, 1);
            }

            // Any other first digit, such as 1, also leaves ret_cfop as the invoice's own code.
            switch (index_cfop)
            {
                case "5":
                    ret_cfop = "1" + cfop_utilizar;
                    break;
                case "6":
                    ret_cfop = "2" + cfop_utilizar;
                    break;
                case "7":
                    ret_cfop = "3" + cfop_utilizar;
                    break;
            }

            return ret_cfop;
        }
        /// <summary>
        /// Returns the ICMS-ST value of whichever supported group is present, or 0 for a null input
        /// or when none of these six groups is set. The checks run in order and each overwrites sT,
        /// so if several groups were filled, the last one checked wins.
        /// </summary>
        private decimal CalculaST(nfeProcNFeInfNFeDetImpostoICMS c)
        {
            decimal sT = 0;
            if (c == null)
                return 0;

            if (c.ICMS10 != null)
            {
                sT = c.ICMS10.vICMSST;
            }
            if (c.ICMS30 != null)
            {
                sT = c.ICMS30.vICMSST;
            }
            if (c.ICMS70 != null)
            {
                sT = c.ICMS70.vICMSST;
            }
            if (c.ICMSSN201 != null)
            {
                sT = c.ICMSSN201.vICMSST;
            }
            if (c.ICMSSN202 != null)
            {
                sT = c.ICMSSN202.vICMSST;
            }
            if (c.ICMSSN900 != null)
            {
                sT = c.ICMSSN900.vICMSST;
            }
            return sT;
        }
        /// <summary>
        /// Only the taxed IPI group contributes. A null input, or an IPI block without IPITrib,
        /// yields 0.
        /// </summary>
        private decimal CalculaIPI(nfeProcNFeInfNFeDetImpostoIPI c)
        {
            decimal iPI = 0;
            if(c!=null)
            if (c.IPITrib != null)
            {
                iPI = c.IPITrib.vIPI;
            }
            return iPI;
        }
        /// <summary>
        /// Builds a folder name from the supplier name. It removes every character
        /// Path.GetInvalidFileNameChars reports and trims trailing dots and spaces, which Windows
        /// does not allow at the end of a folder name. A null name becomes an empty string. For
        /// example, "Loja A/B. " gives "Loja AB". It is used as the last path segment in
        /// btnOk_Click and GardarXMLPasta.
        /// </summary>
        private static string NomePastaFornecedor(string nome)
        {
            char[] invalidos = Path.GetInvalidFileNameChars();
            string pasta = new string((nome ?? "").Where(ch => !invalidos.Contains(ch)).ToArray());
            return pasta.TrimEnd('.', ' ');
        }
        /// <summary>
        /// Removes Environment.NewLine, then bare "\n", then each pair of spaces, and finally trims
        /// the ends. "A   B" (three spaces) becomes "A B", and "A  B" becomes "AB". Null or empty
        /// input is returned as is.
        /// </summary>
        private string Adj(string Valor)
        {

            if (!string.IsNullOrEmpty(Valor))
                return Valor.Replace(Environment.NewLine, "").Replace("\n", "").Replace("  ", "").Trim();
            else
                return Valor;
        } 
        #region ListaErros
        /// <summary>
        /// Resolves the selected errors by their tag, opening the dialog that fits each one. Only
        /// the VincProd and CFOP branches set itemExcluir, and only after their dialog returns
        /// true. Even then, just the last resolved entry is removed from ListaErros. The other tags
        /// leave their entry in place until Verificacoes rebuilds the list.
        /// </summary>
        private async void myErros_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            classListaErro itemExcluir = null;
            foreach (classListaErro c in myErros.SelectedItems)
            {
                if (c.tag.Equals("VincProd"))
                {
                    Tabela_Produto TabelaDeProduto = new Tabela_Produto() { Owner = Owner };
                    TabelaDeProduto.Width = 800;
                    TabelaDeProduto.Height = 400;
                    TabelaDeProduto.btnAjuda.Visibility = System.Windows.Visibility.Collapsed;
                    TabelaDeProduto.btnOk.Visibility = System.Windows.Visibility.Visible;
                    TabelaDeProduto.ResizeMode = System.Windows.ResizeMode.NoResize;
                    bool? res = TabelaDeProduto.ShowDialog();
                    if (res == true)
                    {
                        // For every item with this num_item, the fields are copied from each entry
                        // of app.Produto in turn. When app.Produto holds more than one product,
                        // the last one's values remain.
                        foreach (DetProd p in prod.Where(x => x.num_item == c.num_item))
                        {
                            foreach (classProduto ic in app.Produto)
                            {
                                p.id_prod = ic.id_prod;
                                p.referencia = ic.codigo;
                                p.unid_uso = ic.unid_uso;
                                // The final pass of Verificacoes accepts this mark, as well as the
                                // green one, as a checked item.
                                p.img_check = "/Icons;component/Imagens_16x16/Checks/mark_vermelho.png";
                                p.check_code = "T";
                                p.ax_padrao = ic.ax_padrao;
                            }
                        }
                        // Marked for removal only after the user confirmed a product in the
                        // dialog.
                        itemExcluir = c;
                    }
                }
                else if (c.tag.Equals("CFOP"))
                {

                    foreach (DetProd p in prod.Where(x => x.num_item == c.num_item))
                    {
                        // These shared values are set before BuscaCFOP opens. The chosen code
                        // comes back through SharedVariables.apps.CFOPCod.
                        SharedVariables.apps.CFOP_ent_saida = "E";
                        // Assumes cFOP has at least four characters, like ConvertCFOP does.
                        string newCfop = p.cFOP.Substring(1, 3);
                        string indexCFOP = p.cFOP.Substring(0, 1);
                        SharedVariables.apps.CFOP_fora_estado = "";
                        // The flag is "D" for first digit 5, "F" for 6 or 7, and empty for any
                        // other digit.
                        if (indexCFOP.Equals("5"))
                            SharedVariables.apps.CFOP_fora_estado = "D";
                        else
                        if (indexCFOP.Equals("6") || indexCFOP.Equals("7"))
                            SharedVariables.apps.CFOP_fora_estado = "F";

                        // Proposes the matching entry code, so "5102" becomes "1102". Other first
                        // digits leave BuscCFOP at its previous value.
                        switch (indexCFOP)
                        {
                            case "5":
                                SharedVariables.apps.BuscCFOP = "1" + newCfop;
                                break;
                            case "6":
                                SharedVariables.apps.BuscCFOP = "2" + newCfop;
                                break;
                            case "7":
                                SharedVariables.apps.BuscCFOP = "3" + newCfop;
                                break;
                        }
                    }
                    // Opened once per selected CFOP error, after the search values above are set.
                    BuscaCFOP Busca_CFOP = new BuscaCFOP("") { Owner = Owner };
                    bool? res = Busca_CFOP.ShowDialog();
                    if (res == true)
                    {
                        // Every item sharing the error's num_item gets the same chosen code.
                        foreach (DetProd x in prod)
                        {
                            if (x.num_item == c.num_item)
                            {
                                x.cfop_entrada = SharedVariables.apps.CFOPCod;
                                itemExcluir = c;
                            }
                        }
                    }
                }
                else if (c.tag.Equals("ConvUnidManual"))
                {
                    // The manual conversion dialog's result is not checked here, and the error
                    // entry is not removed.
                    await TrocarUnidadeMedida();
                }
                else if (c.tag.Equals("CadUnid"))
                {
                    // Opens the unit registration. Nothing is copied back, so the error stays
                    // until Verificacoes runs again.
                    cad_unidade windows = new cad_unidade() { Owner = Owner };
                    bool? res = windows.ShowDialog();
                    if (res == true)
                    {
                    }
                }
                else if (c.tag.Equals("ConvUnid"))
                {
                    // Opens the conversion registration. A newly saved conversion is picked up by
                    // BuscaConvUnidade on the next Verificacoes.
                    conv_unidade windows = new conv_unidade() { Owner = Owner };
                    bool? res = windows.ShowDialog();
                    if (res == true)
                    {
                    }
                }
                else if (c.tag.Equals("ProdTerc"))
                {
                    // The picked client is applied once any item carries code 5924 or 6924. This
                    // shows the client field and sets id_cli_tercerizado, which silences the
                    // ProdTerc check in Verificacoes.
                    BuscaClifor windows = new BuscaClifor() { Owner = Owner };
                    bool? res = windows.ShowDialog();
                    if (res == true)
                    {
                        foreach (DetProd p in prod)
                        {
                            if (p.cFOP.Equals("5924") || p.cFOP.Equals("6924"))
                            {
                                edtCliTerc.Text = SharedVariables.apps.RazaoSocial;
                                id_cli_tercerizado = SharedVariables.apps.id_clifor;
                                gridCliTerc.Visibility = Visibility.Visible;
                            }
                        }
                    }
                }
            }

            // At most one entry is removed per double-click, even with several rows selected.
            if (itemExcluir != null) ListaErros.Remove(itemExcluir);
            if (ListaErros.Count == 0) gidList.Visibility = Visibility.Collapsed;

            // Refreshes the product grid so changed marks, links and CFOPs show up.
            GridProduto.Items.Refresh();
        }
       
        /// <summary>
        /// Removes only the list entry; the item itself is unchanged. Verificacoes clears and
        /// rebuilds ListaErros, so the error reappears if the problem still exists.
        /// </summary>
        private void ExcluirErro_Click(object sender, RoutedEventArgs e)
        {
            Button excluir = (Button)sender;
            classListaErro c = (classListaErro)excluir.DataContext;
            ListaErros.Remove(c);
            myErros.Items.Refresh();
            if (myErros.Items.Count == 0) gidList.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Clears ListaErros and checks every item in prod, adding one error entry per problem. It
        /// also fills conversion data on items through BuscaConvUnidade and the packaging fraction.
        /// Returns false when any problem is found, or when any item ends without an accepted check
        /// mark. Showing the error panel and widening GridPendencias is repeated in each failing
        /// branch.
        /// </summary>
        public async Task<bool> Verificacoes()
        {
            bool retorno = true;
            bool DetectouItemTercerizado = false;
            ListaErros.Clear();
            foreach (DetProd c in prod)
            {
                // An empty referencia means the item was never linked to an internal product.
                if (string.IsNullOrEmpty(c.referencia))
                {
                    retorno = false;
                    gidList.Visibility = Visibility.Visible;
                    myErros.Visibility = Visibility.Visible;
                    GridPendencias.Width = 485;
                    ListaErros.Add(new classListaErro("/Icons;component/Imagens_128x128/7160_128x128.png", c.cProd, "Produto Não Vinculado", c.xProd + " não tem um código interno vinculado. Vincule este item a um dos seus produtos e tente novamente!", "VincProd", c.num_item));
                }

                // The entry CFOP is only required when VerificarCFOP is set.
                if (VerificarCFOP)
                {
                    if (string.IsNullOrEmpty(c.cfop_entrada))
                    {
                        retorno = false;
                        gidList.Visibility = Visibility.Visible;
                        myErros.Visibility = Visibility.Visible;
                        GridPendencias.Width = 485;
                        ListaErros.Add(new classListaErro("/Icons;component/Imagens_128x128/exclamation128x128.png", c.cProd, "CFOP de Entrada Não Vinculada", c.xProd + " não tem uma CFOP vinculada. Vincule uma CFOP de acordo com o destino que será dado para esta mercdoria!", "CFOP", c.num_item));
                    }
                }
                //Converter unidades

                if (!c.unid_uso.Equals(c.uCom.ToUpper()) && c.fator_conv == 0)
                {
                    // Reached when the in-use unit differs from the uppercased invoice unit and no
                    // factor is stored yet. BuscaConvUnidade returns the converted quantity, or 0
                    // after adding its own error entry.
                    decimal QtdConvertida = await BuscaConvUnidade(c.num_item, c.cProd, c.uCom.ToUpper(), c.unid_uso.ToUpper(), c.qCom);
                    if (QtdConvertida > 0)
                    {
                        c.qtd_uso = QtdConvertida;
                        // Unit prices stay per invoice unit. For example, 2 CX for 48.00 converted
                        // at 12 per box gives qtd_uso 24 and vUnCom 24.00. A qCom of zero throws
                        // DivideByZeroException.
                        c.vUnCom = c.vProd / c.qCom;
                        c.vUnTrib = c.vProd / c.qCom;
                        c.unid_uso = c.unid_uso.ToUpper();
                        c.uTrib = c.unid_uso.ToUpper();
                        c.img_check = "/Icons;component/Imagens_16x16/Checks/mark_vd_vm.png";
                        c.check_code = "T";
                        c.check_unid = "T";
                    }
                    else
                    {
                        // Falls back to the packaging fraction stored for the item's EAN.
                        decimal VlrFrac = await sFracEmb.BuscaValorFracionamento(SharedVariables.apps.StrConn, c.cEAN.ToString());
                        if (VlrFrac > 0)
                        {
                            // Fraction 10 on qCom 3 gives qtd_uso 30. Type "M" matches the
                            // multiplying branch used by BuscaConvUnidade.
                            c.qtd_uso = VlrFrac * c.qCom;
                            c.vUnCom = c.vProd / c.qCom;
                            c.vUnTrib = c.vProd / c.qCom;
                            c.check_unid = "T";
                            c.fator_conv = VlrFrac;
                            c.tipo_conv = "M";
                            // Removes every pending error for this item, including ones
                            // BuscaConvUnidade just added and any link or CFOP entry added earlier
                            // in this pass.
                            if (ListaErros != null && ListaErros.Count > 0)
                            {
                                // The matches are copied first, because removing from ListaErros
                                // while enumerating Where over it would throw
                                // InvalidOperationException.
                                ObservableCollection<classListaErro> tempListaErros = new ObservableCollection<classListaErro>();
                                foreach (classListaErro er in ListaErros.Where(x => x.num_item == c.num_item))
                                {
                                    tempListaErros.Add(er);
                                }
                                foreach (classListaErro er in tempListaErros)
                                {
                                    ListaErros.Remove(er);
                                }
                                myErros.Items.Refresh();
                            }
                        }
                        else if (!string.IsNullOrEmpty(c.referencia))
                        {
                            retorno = false;
                            gidList.Visibility = Visibility.Visible;
                            myErros.Visibility = Visibility.Visible;
                            GridPendencias.Width = 485;
                            if (ListaErros.Where(x => x.tag.Equals("ConvUnid") && x.num_item == c.num_item).Count() == 0)
                            {
                                ListaErros.Add(new classListaErro("/Icons;component/Imagens_128x128/shapes-icon128x128.png", c.cProd, "Unidade Sem Conversão Cadastrada", "A unidade de medida \"" + c.uCom + "\" no produto " + c.xProd + " não possui uma conversão para \"" + c.unid_uso + "\". Se for o caso você tambem pode fazer uma conversão manual!", "ConvUnid", c.num_item));
                            }
                        }
                        // This pass fails even after a fraction match. On the next call fator_conv
                        // is non-zero, so the item takes the else branch and is marked green if
                        // linked.
                        retorno = false;
                    }
                }
                else
                {
                    // Units already match, or a factor exists. Only items with a product id get
                    // the green mark.
                    if (c.id_prod > 0)
                    {
                        c.img_check = "/Icons;component/Imagens_16x16/Checks/mark_vd_vm.png";
                        c.check_code = "T";
                        c.check_unid = "T";
                    }
                }

                // Only the first item with code 5924 or 6924 adds an error, and only while no
                // third-party client is chosen.
                if (!DetectouItemTercerizado)
                {
                    if (id_cli_tercerizado == 0 && (c.cFOP.Equals("5924") || c.cFOP.Equals("6924")))
                    {
                        retorno = false;
                        DetectouItemTercerizado = true;
                        gidList.Visibility = Visibility.Visible;
                        myErros.Visibility = Visibility.Visible;
                        GridPendencias.Width = 485;
                        ListaErros.Add(new classListaErro("/Icons;component/Imagens_128x128/shapes-icon128x128.png", c.cProd, "Nota com produtos para tercerização", "Você precisa informar o Cliente que esta enviando essa mercadoria para tercerização.", "ProdTerc", c.num_item));
                    }
                }
            }

            // Hides the panel when every problem was resolved during this pass.
            if (ListaErros.Count == 0) gidList.Visibility = Visibility.Collapsed;
            GridProduto.Items.Refresh();

            // Also catches items that passed every check above but were never marked. For example,
            // an item whose units match but whose id_prod is 0 keeps its old img_check and fails
            // here.
            foreach (DetProd c in prod)
            {
                if (!c.img_check.Equals("/Icons;component/Imagens_16x16/Checks/mark_vermelho.png") &&
                    !c.img_check.Equals("/Icons;component/Imagens_16x16/Checks/mark_vd_vm.png"))
                {
                    retorno = false;
                }
            }
            // Rebinds the list so the error view shows the rebuilt collection.
            myErros.ItemsSource = ListaErros;
            return retorno;
        }
        /// <summary>
        /// Resets the window for the next import. The titles list is replaced with a new empty
        /// collection, while prod is cleared in place and rebound. A failure in the grid part is
        /// sent through email.EnviaErro, and the text fields below are still reset.
        /// </summary>
        private void LimpaCampos()
        {
            try
            {
                s_Duplicata.ListCadTitulo = new ObservableCollection<classCadastroTitulo>();
                if (s_Duplicata.ListCadTitulo != null)
                    s_Duplicata.ListCadTitulo.Clear();

                if (prod != null) prod.Clear();
                GridTitulos.ItemsSource = s_Duplicata.ListCadTitulo;
                GridProduto.ItemsSource = prod;
                GridProduto.Items.Refresh();
            }
            catch (Exception ex)
            {
                email.EnviaErro("ImportNFe - LimpaCampos()", ex.ToString());
            }
            id_cli_tercerizado = 0;
            edtNumNFe.Text = ""; edtSerie.Text = ""; edtChave.Text = ""; edtCNPJ.Text = "";
            edtInsEstad.Text = ""; edtInsMunicipal.Text = ""; edtCliTerc.Text = "";
            edtRazao.Text = ""; edtFantasia.Text = ""; edtEmisao.Text = ""; edtEndereco.Text = "";
            edtNumero.Text = ""; edtComp.Text = ""; edtBairo.Text = "";
            edtCep.Text = ""; edtEstado.Text = ""; edtCidade.Text = "";
            gridCliTerc.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// Looks up the conversions loaded for unit De and uses the first one whose trimmed de and
        /// para equal De and myUso exactly. It stores that conversion's factor and action on the
        /// item. Action "D" divides and any other action multiplies, so 500 with factor 1000 and
        /// "D" gives 0.5, and 2 with 12 and "M" gives 24. Returns 0 when myUso is blank or no match
        /// exists, and adds an error entry on no match.
        /// </summary>
        private async Task<decimal> BuscaConvUnidade(int num_item, string Produto, string De, string myUso, decimal Qtd)
        {
            if (myUso.Trim().Equals(""))
            {
                return 0;
            }
            await s_ConvUnid.ListaConvUnidades(SharedVariables.apps.StrConn, De, "");
            foreach (classConvUnidade conv in s_ConvUnid.ListConvUnidades)
            {
                if (conv.de.Trim().Equals(De) && conv.para.Trim().Equals(myUso))
                {
                    foreach (DetProd x in prod.Where(x => x.num_item == num_item))
                    {
                        x.fator_conv = conv.valor;
                        x.tipo_conv = conv.acao;
                    }
                    if (conv.acao.Trim().Equals("D"))
                    {
                        return Qtd / conv.valor;
                    }
                    else
                    {
                        return Qtd * conv.valor;
                    }
                }
            }

            // When the lookup reports possibilities for De, a manual conversion entry is added.
            // Unlike the ConvUnid entry, this one is not checked for duplicates.
            if (await s_ConvUnid.VerificaPossibilidade(SharedVariables.apps.StrConn, De) > 0)
            {
                gidList.Visibility = Visibility.Visible;
                myErros.Visibility = Visibility.Visible;
                GridPendencias.Width = 485;
                ListaErros.Add(new classListaErro("/Icons;component/Imagens_128x128/shapes-icon128x128.png", Produto, "Conversão Manual", "O Produto " + Produto + " possui uma unidade sem conversão e vai precisar de um conversão manual!\r\n\r\nNão é possível converter automaticamente de " + De + " para " + myUso, "ConvUnidManual", num_item));
                return 0;
            }
            else
            {
                gidList.Visibility = Visibility.Visible;
                myErros.Visibility = Visibility.Visible;
                GridPendencias.Width = 485;
                // Adds the registration error only once per item.
                if (ListaErros.Where(x => x.tag.Equals("ConvUnid") && x.num_item == num_item).Count() == 0)
                {
                    ListaErros.Add(new classListaErro("/Icons;component/Imagens_128x128/shapes-icon128x128.png", Produto, "Unidade Sem Conversão", "Está unidade de medida \"" + De + "\" não tem uma conversao cadastrada para \"" + myUso + "\" Cadastre e tente novamente!", "ConvUnid", num_item));
                }
            }
            return 0;
        }
        /// <summary>
        /// Items without stock control are shown with a grey row.
        /// </summary>
        public void GridProduto_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            var rowItem = e.Row.DataContext as DetProd;
            if (!rowItem.controlar_estoque)
                e.Row.Background = new SolidColorBrush(Color.FromRgb(192, 192, 192));
        }
        /// <summary>
        /// Returns early while imgOk.Tag is "D", which is set after a successful import. After
        /// Verificacoes passes, steps run in order: header, items, trace data, purchase orders,
        /// order status, stock, titles, XML storage, file move, pending-download cleanup and
        /// manifest. A failed header or item insert hides the progress overlay and stops the
        /// import.
        /// </summary>
        public async void btnOk_Click(object sender, RoutedEventArgs e)
        {
            if (imgOk.Tag.Equals("D")) 
                return;

            decimal valor = prod.Sum(x => x.vProd);
            

            if (!await Verificacoes())
                return;

            ProgressTodaTela(true);

            if (!await InsertCab())
            {
                ProgressTodaTela(false);
                return;
            }

            if (!await InsertPordutoNFe())
            {
                ProgressTodaTela(false);
                return;
            }

            // Its result is not checked, so the import continues either way.
            await InsertProdutoRastro();

            // Runs after the header, item and trace inserts above.
            foreach (DetProd c in prod)
            {
                if (c.id_prod <= 0)
                {
                    MessageBox.Show("Existem códigos não vinculados neste XML. Para continuar vc deve vincular todos os códigos!", "PRIRORA - Importação de XML", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    ProgressTodaTela(false);
                    return;
                }
            }

            // Holds the last order id touched across all items. Only that order is passed to
            // AtualizaStatusOrdem, and any exception resets it to 0.
            int id_ordem = 0;
            foreach (DetProd c in prod)
            {
                if (c.id_prod>0)
                {
                    await inserts.InsertProdutoFornec(SharedVariables.apps.StrConn, c.id_prod, id_clifor, c.cProd, c.uCom);
                    try
                    {
                        // Loads open orders for this supplier and product into
                        // sOrdemCompra.ListOrdemPendente.
                        await sOrdemCompra.ListaOrdemPendente(SharedVariables.apps.StrConn, id_clifor, c.id_prod);
                        if (sOrdemCompra.ListOrdemPendente != null)
                        if (sOrdemCompra.ListOrdemPendente.Count > 0)
                        {
                            int countOrdems = sOrdemCompra.ListOrdemPendente.Count();
                            decimal qRestante = c.qCom;
                            foreach (classOrdemPendente co in sOrdemCompra.ListOrdemPendente)
                            {
                                id_ordem = co.id_ordem;
                                // Orders in another purchase unit are skipped and keep the
                                // remaining quantity untouched.
                                if (c.uCom.Equals(co.unid_compra))
                                {
                                    int Fase = 3;
                                    if (countOrdems > 1)
                                    {
                                        decimal qtdEntregue = co.qtd_entregue;
                                        // With several orders, the quantity fills them in list
                                        // order. For example, with qCom 10, order A (qtd 10,
                                        // delivered 4) becomes full with phase 4 and carries 4
                                        // over. Order B (qtd 20, delivered 0) then gets delivered
                                        // 4 with phase 3, and the loop stops.
                                        if (co.qtd_entregue + qRestante >= co.qtd)
                                        {
                                            if ((co.qtd_entregue + qRestante) > co.qtd)
                                            {
                                                Fase = 4;
                                                // The surplus moves on to the next order; the
                                                // line quantity c.qCom stays as invoiced.
                                                qRestante = (co.qtd_entregue + qRestante) - co.qtd;
                                                await sql.ExcSql(SharedVariables.apps.StrConn, "update pedido_prod_fornec set qtd_entregue = qtd, fase = '" + Fase.ToString() + "', cancelado='F' where id='" + co.id.ToString() + "';");
                                            } else if ((co.qtd_entregue + qRestante) == co.qtd)
                                            {
                                                // An exact fill closes this order and stops, leaving
                                                // later orders untouched.
                                                Fase = 4;
                                                await sql.ExcSql(SharedVariables.apps.StrConn, "update pedido_prod_fornec set qtd_entregue = qtd, fase = '" + Fase.ToString() + "', cancelado='F' where id='" + co.id.ToString() + "';");
                                                break;
                                            }
                                        } else
                                        if ((co.qtd_entregue + qRestante) < co.qtd)
                                            {
                                                Fase = 3;
                                                qtdEntregue = co.qtd_entregue + qRestante;

                                                await sql.ExcSql(SharedVariables.apps.StrConn, "update pedido_prod_fornec set qtd_entregue ='" + Aux.ReplaceVirgula(qtdEntregue.ToString()) + "', fase = '" + Fase.ToString() + "', cancelado='F' where id='" + co.id.ToString() + "';");
                                                break;

                                            }
                                    }
                                    else
                                    {
                                        //Verif. se todo o pedido foi entregue
                                        if ((co.qtd_entregue + qRestante) >= co.qtd)
                                            Fase = 4;
                                        else if ((co.qtd_entregue + qRestante) < co.qtd)
                                            Fase = 3;

                                        // A single order receives the whole quantity, even beyond
                                        // qtd. With delivered 6, qtd 10 and qCom 5, it reaches 11
                                        // with phase 4.
                                        await sql.ExcSql(SharedVariables.apps.StrConn, "update pedido_prod_fornec set qtd_entregue = qtd_entregue + '" + Aux.ReplaceVirgula(qRestante.ToString()) + "', fase = '" + Fase.ToString() + "', cancelado='F' where id='" + co.id.ToString() + "';");

                                    }
                                }
                            }

                            // Lowers the product's pending purchase quantity by the invoiced
                            // quantity, once per item that has pending orders.
                            await sql.ExcSql(SharedVariables.apps.StrConn, "update produto_cad set qtd_compras = qtd_compras - '" + Aux.ReplaceVirgula(c.qCom.ToString()) + "' where id_prod ='" + c.id_prod.ToString() + "'");
                        }
                    } catch(Exception ex)
                    {
                        id_ordem = 0;
                        email.EnviaErro("ImportNFe - btnOk_Click()", ex.ToString());
                    }
                }
            }

            

            // Runs on a background thread, and this method does not wait for it.
            AtualizaStatusOrdem(id_ordem);
            
            // The stock entry uses qtd_uso, the converted quantity, and is only made for items
            // with stock control.
            if (chkMovStatus.Tag.Equals("S"))
            {
                foreach (DetProd c in prod)
                {
                    if (c.controlar_estoque)
                    {
                        await inEstoque.InsertEstoqueMovimentos(SharedVariables.apps.StrConn, "E", "S", c.id_prod, c.qtd_uso, c.ax_padrao, "IMPORT. XML NFE", SharedVariables.apps.id_user, "", 0);
                    }
                }
            }

            if (GridTitulos.Items.Count > 0)
            {
                if (chkTitulosStatus.Tag.Equals("S"))
                {
                    // A failure only shows a warning; the rest of the import continues.
                    if (!await InsertTitulos())
                    {
                        MessageBox.Show("Um erro ocorreu ao lançar os Títulos desta NFe. Os Títulos não foram lançados!", "PRIRORA - Importação de XML", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    }
                }
            }


            // Passes the file name when the XML came from disk, otherwise the XML text in XML_Imp.
            if (!string.IsNullOrEmpty(fileName))
            {
                if (await s_Selects.GravarXMLEntrada(SharedVariables.apps.StrConn, fileName, id_cab_nfe, DataEmisao)){
                }
            }
            else
            {
                if (await s_Selects.GravarXMLEntrada(SharedVariables.apps.StrConn, XML_Imp, id_cab_nfe, DataEmisao))
                {
                }
            }

            string Mes = "";
            string PathMeusDocumentos = "";
            Mes = DataEmisao.Date.Month.ToString() + " - " + System.Globalization.CultureInfo.CurrentCulture.TextInfo.ToTitleCase(DataEmisao.ToString("MMMM",
            System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR")));
            PathMeusDocumentos = SharedVariables.apps.PathMeusDocumentos + "\\ZALLENIX\\" + SharedVariables.apps.myCNPJ.Replace("/", "-") + "\\XML_ENTRADA\\" + DataEmisao.Date.Year.ToString() + "\\" + Mes.ToUpper() + "\\" + NomePastaFornecedor(razaosocial)+"\\";

            // The XML is moved only when it came from a file.
            if (!string.IsNullOrEmpty(fileName))
                GardarXMLPasta();

            // Single quotes in the key are doubled so they stay inside the SQL literal, and a null
            // key becomes empty.
            sql.ExcSql(SharedVariables.apps.StrConn, "delete from nfe_xml_baixar where chave='" + (chave ?? "").Replace("'", "''") + "';");
            MontaTreeViewXMLBaixar();
            MessageBox.Show("Importando Com Sucesso!", "PRIRORA - Importação de XML", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            // Sends the manifest event for this key after the success message.
            await DownNFe.Manifesto(chave, "210200", false, "");
 
            // Marks both buttons as done. This makes the early return at the top of this method
            // apply to further clicks.
            imgOk.Tag = "D";
            imgCancelar.Tag = "D";
            imgCancelar.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Icons;component/Imagens_32x32/cancelar_32x32cz.png", UriKind.RelativeOrAbsolute));

            // Clears the fields and the items, and empties fileName so the next import starts
            // without a file.
            LimpaCampos();
            ProgressTodaTela(false);
            gidList.Visibility = Visibility.Collapsed;
            fileName = "";
        }
        /// <summary>
        /// The counts come from every product row of the order. Items finished means delivered at
        /// least qtd, or phase "4", counted against items not in phase "5". When fewer are
        /// finished, the order goes to phase 3 if any row is partly delivered, or if not every row
        /// is still at zero. For example, three rows with one full, one partial and one empty give
        /// phase 3. When none is missing, phase 4 and today's delivery date are written.
        /// </summary>
        private void AtualizaStatusOrdem(int id_ordem)
        {
            new Thread(async () =>
            {
                Thread.CurrentThread.IsBackground = true;

                    if (id_ordem > 0)
                    {
                        bool VerfEntregaParcial = false;
                        await sOrdemCompra.ListaOrdemProduto(SharedVariables.apps.StrConn, id_ordem);
                        // Without a product list for the order, no status is written.
                        if (sOrdemCompra.ListOrdemProduto == null) return;
                        int ContSemEntrega = sOrdemCompra.ListOrdemProduto.Count;
                        int CountNaoEntrege = 0;
                        int CountItens = sOrdemCompra.ListOrdemProduto.Where(x => !x.fase.Equals("5")).Count();
                        int CountItensFinalizados = sOrdemCompra.ListOrdemProduto.Where(x => x.qtd_entregue >= x.qtd || x.fase.Equals("4")).Count();

                        foreach (classOrdemProduto co in sOrdemCompra.ListOrdemProduto)
                        {
                            if (co.qtd_entregue < co.qtd && co.qtd_entregue > 0)
                            {
                                VerfEntregaParcial = true;
                            }
                            if(co.qtd_entregue == 0)
                            {
                                CountNaoEntrege ++;
                            }
                        }

                        if (CountItensFinalizados<CountItens)
                        {
                            // If every row is still undelivered and none is partial, the order
                            // phase is left unchanged.
                            if (VerfEntregaParcial||!(ContSemEntrega==CountNaoEntrege))
                            {
                                await sql.ExcSql(SharedVariables.apps.StrConn, "update pedido_fornecedor set fase ='3' where id_ordem='" + id_ordem.ToString() + "'");
                            }
                        }

                        if (!(CountItensFinalizados < CountItens ))
                        {
                            await sql.ExcSql(SharedVariables.apps.StrConn, "update pedido_fornecedor set fase ='4', data_entrega = now() where id_ordem='" + id_ordem.ToString()+ "'");
                        }
                        
                    }
                  
            }).Start();

        }
        /// <summary>
        /// The background thread only queues the work on the UI dispatcher, so the move itself runs
        /// on the UI thread. This only happens when the keep-XML option's Tag is "S". The target is
        /// PathMeusDocumentos, then a fixed folder, then the CNPJ with "/" replaced by "-", then
        /// XML_ENTRADA, the year, the uppercased "month - Name" (March gives "3 - MARÇO") and the
        /// cleaned supplier name.
        /// </summary>
        private void GardarXMLPasta()
        {
            new Thread(() =>
            {
                Thread.CurrentThread.IsBackground = true;
                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                    new Action(() =>
                    {
                        string Mes = "", PathMeusDocumentos = "";
                        if (chkGuardXml.Tag.Equals("S"))
                        {
                            Mes = DataEmisao.Date.Month.ToString() + " - " + System.Globalization.CultureInfo.CurrentCulture.TextInfo.ToTitleCase(DataEmisao.ToString("MMMM",
                                        System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR")));
                            PathMeusDocumentos = SharedVariables.apps.PathMeusDocumentos + "\\ZALLENIX\\" + SharedVariables.apps.myCNPJ.Replace("/", "-") + "\\XML_ENTRADA\\" + DataEmisao.Date.Year.ToString() + "\\" + Mes.ToUpper() + "\\" + NomePastaFornecedor(razaosocial)+ "\\";

                            // Directory.CreateDirectory also creates any missing parent folders.
                            if (!Directory.Exists(PathMeusDocumentos))
                            {
                                DirectoryInfo dir = Directory.CreateDirectory(PathMeusDocumentos);
                            }
                            try
                            {
                                // File.Move throws when the target file already exists or the
                                // source is missing. Any failure only shows the message and leaves
                                // the file where it was.
                                File.Move(fileName, PathMeusDocumentos + NomeArquivo);
                            }
                            catch (Exception)
                            {
                                MessageBox.Show("Não foi possível mover o XML para pasta de destino:\r\n\r\n" + PathMeusDocumentos, "PRIRORA - Importação de XML", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            }
                        }
                    }));
            }).Start();
        }
        
        #endregion
    }
}
