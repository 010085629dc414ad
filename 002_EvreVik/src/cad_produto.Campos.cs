/*
 * Drives the product registration window's edit state and field contents. Habilitado switches
 * every input between editable and read-only, colouring each through Util.TrocaCor and setting
 * IsReadOnly or IsEnabled. It also sets the toolbar image Tags that Window_Closing later reads to
 * decide whether the window may close. LimpaCampos resets the form to defaults. Choosing a product
 * group copies that group's defaults and builds a product code, either from the group's mask and
 * counter or from a database sequence formatted by CriaCodigoSerial. The NCM lookup dialog hands
 * its results back through SharedVariables.apps, and btnNCM_Click derives the IPI rate and IPI CST
 * selection from them.
 */
using EvreVik.ViewModel;
using ViewModel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ServiceModel;
using System.Windows;
using System.Windows.Media;
using Microsoft.Win32;
using Xceed.Wpf.Toolkit;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading.Tasks;
using EvreVik;
using System.Windows.Media.Imaging;

namespace EvreVik
{
    public partial class cad_produto : Window
    {
        /// <summary>
        /// SimNao true puts the form into editing mode and false makes it read-only. Most controls
        /// get both their colour and their IsReadOnly/IsEnabled state from the same flag, so a
        /// control added to only one of the two lists would look editable while being locked, or
        /// the reverse.
        /// </summary>
        private void Habilitado(bool SimNao)
        {
            Util.TrocaCor(cbxTipoProd, SimNao);
            Util.TrocaCor(cbxGrupoProd, SimNao);
            Util.TrocaCor(edtCodigo, SimNao);
            Util.TrocaCor(edtDesc, SimNao);
            Util.TrocaCor(edtDescRed, SimNao);
            Util.TrocaCor(edtCor, SimNao);
            Util.TrocaCor(edtAuxTamanho, SimNao);
            Util.TrocaCor(cbxMarca, SimNao);
            Util.TrocaCor(edtPosicao, SimNao);
            Util.TrocaCor(cbxUniCompra, SimNao);
            Util.TrocaCor(cbxUniUso, SimNao);
            Util.TrocaCor(cbxConvEnt, SimNao);
            Util.TrocaCor(edtValConv, SimNao);
            Util.TrocaCor(edtEmCompra, SimNao);
            Util.TrocaCor(edtEmEstoque, SimNao);
            Util.TrocaCor(edtPeso, SimNao);
            Util.TrocaCor(cbxUniPeso, SimNao);
            Util.TrocaCor(edtAltura, SimNao);
            Util.TrocaCor(edtLargura, SimNao);
            Util.TrocaCor(edtCompr, SimNao);
            Util.TrocaCor(cbxUniMedida, SimNao);
            Util.TrocaCor(edtnFCI, SimNao);
            Util.TrocaCor(edtNCMDesc, SimNao);
            Util.TrocaCor(edtInfoAdd, SimNao);

            // A fixed colour used only for the markup and sale-price controls while editing, so
            // they stand apart from the normal editable colour applied by Util.TrocaCor.
            System.Windows.Media.Color c = System.Windows.Media.Color.FromArgb(255, 255, 215, 255);
            // In editing mode these four controls bypass TrocaCor and get the fixed colour. When
            // leaving editing mode they go back through TrocaCor so they match the other read-only
            // controls.
            if (SimNao)
            {
                edtMarkap.Background = new SolidColorBrush(c);
                edtVlrVenda.Background = new SolidColorBrush(c);
                btnCalcMarkap.Background = new SolidColorBrush(c);
                btnCalcVlrVenda.Background = new SolidColorBrush(c);
            }
            else
            {
                Util.TrocaCor(edtMarkap, SimNao);
                Util.TrocaCor(edtVlrVenda, SimNao);
                Util.TrocaCor(btnCalcMarkap, SimNao);
                Util.TrocaCor(btnCalcVlrVenda, SimNao);
            }

            Util.TrocaCor(edtDescEnqIPI, SimNao);
            Util.TrocaCor(edtAliqICMsNormal, SimNao);
            Util.TrocaCor(edtAliqICMsRedu, SimNao);
            Util.TrocaCor(edtCestCod, SimNao);
            Util.TrocaCor(edtCFOPDesc, SimNao);
            Util.TrocaCor(edtCFOPDescImpNFe, SimNao);
            Util.TrocaCor(edtAliqReduBC, SimNao);
            Util.TrocaCor(edtAliqCerdICMS, SimNao);
            Util.TrocaCor(edtMVA, SimNao);
            Util.TrocaCor(edtAliqICMSST, SimNao);
            Util.TrocaCor(edtAliqICMsReduST, SimNao);
            Util.TrocaCor(edtpFCPST, SimNao);
            Util.TrocaCor(cbxModBC, SimNao);
            Util.TrocaCor(cbxModBCST, SimNao);
            Util.TrocaCor(edtCustoSemImp, SimNao);
            Util.TrocaCor(edtCustoComImp, SimNao);
            Util.TrocaCor(btnCalcCustoSemImp, SimNao);
            Util.TrocaCor(btnCalcCustoComImp, SimNao);
            Util.TrocaCor(edtCEAN, SimNao);
            Util.TrocaCor(edtEstoqMinimo, SimNao);
            Util.TrocaCor(cbxOrigem, SimNao);
            Util.TrocaCor(edtCSTDesc, SimNao);

            Util.TrocaCor(btnPrcDescAvista, SimNao);
            Util.TrocaCor(btnCalcVlrVendaAvista, SimNao);

            Util.TrocaCor(edtPrcDescAvista, SimNao);
            Util.TrocaCor(edtVlrVendaAvista, SimNao);

            // The manufacturer CNPJ field is only greyed when disabling. Enabling leaves its
            // colour and read-only state as they were, so this method never unlocks it.
            if (!SimNao)
            {
                Util.TrocaCor(edtCnpjFab, false);
            }


            // Check boxes and the tax-mode and origin combos are locked through IsEnabled, while
            // text fields and the other combos use IsReadOnly below.
            ckEtiqueta.IsEnabled = SimNao;
            ckContrEstoque.IsEnabled = SimNao;
            ckSomarEstoque.IsEnabled = SimNao;
            ckEstrutura.IsEnabled = SimNao;
            ckPdv.IsEnabled = SimNao;
            ckPreferencial.IsEnabled = SimNao;

            cbxModBC.IsEnabled = SimNao;
            cbxModBCST.IsEnabled = SimNao;
            chkEmPromocao.IsEnabled = SimNao;

            cbxOrigem.IsEnabled = SimNao;
            cbxTipoProd.IsReadOnly = !SimNao;
            cbxGrupoProd.IsReadOnly = !SimNao;
            cbxMarca.IsReadOnly = !SimNao;
            cbxUniCompra.IsReadOnly = !SimNao;
            cbxUniUso.IsReadOnly = !SimNao;
            cbxConvEnt.IsReadOnly = !SimNao;
            cbxUniMedida.IsReadOnly = !SimNao;
            // The CST description is read-only in both modes, even though its colour follows the
            // mode through TrocaCor above.
            edtCSTDesc.IsReadOnly = true;
            cbxUniPeso.IsReadOnly = !SimNao;


            cbxCST_PIS.IsReadOnly = !SimNao;
            cbxCST_Cofins.IsReadOnly = !SimNao;
            cbxEstoqPadrao.IsReadOnly = !SimNao;


            edtPosicao.IsReadOnly = !SimNao;
            edtCodigo.IsReadOnly = !SimNao;
            edtDesc.IsReadOnly = !SimNao;
            edtDescRed.IsReadOnly = !SimNao;
            edtCor.IsReadOnly = !SimNao;
            edtAuxTamanho.IsReadOnly = !SimNao;
            edtValConv.IsReadOnly = !SimNao;
            edtEmCompra.IsReadOnly = !SimNao;
            edtEmEstoque.IsReadOnly = !SimNao;
            edtPeso.IsReadOnly = !SimNao;
            edtAltura.IsReadOnly = !SimNao;
            edtLargura.IsReadOnly = !SimNao;
            edtCompr.IsReadOnly = !SimNao;
            edtDescEnqIPI.IsReadOnly = !SimNao;
            edtAliqICMsNormal.IsReadOnly = !SimNao;
            edtAliqICMsRedu.IsReadOnly = !SimNao;
            edtVlrVenda.IsReadOnly = !SimNao;
            edtCestCod.IsReadOnly = !SimNao;
            edtInfoAdd.IsReadOnly = !SimNao;
            edtnFCI.IsReadOnly = !SimNao;
            edtAliqReduBC.IsReadOnly = !SimNao;
            edtAliqCerdICMS.IsReadOnly = !SimNao;
            edtMVA.IsReadOnly = !SimNao;
            edtAliqICMSST.IsReadOnly = !SimNao;
            edtAliqICMsReduST.IsReadOnly = !SimNao;
            edtpFCPST.IsReadOnly = !SimNao;
            edtCustoSemImp.IsReadOnly = !SimNao;
            edtCustoComImp.IsReadOnly = !SimNao;
            edtCEAN.IsReadOnly = !SimNao;
            edtMarkap.IsReadOnly = !SimNao;
            edtEstoqMinimo.IsReadOnly = !SimNao;
            edtPrcDescAvista.IsReadOnly = !SimNao;
            edtVlrVendaAvista.IsReadOnly = !SimNao;

            // The promotion controls end up editable only when the promotion box is checked and
            // SimNao is true. The checked branch first unlocks them, then locks them again if the
            // form is being disabled.
            if (chkEmPromocao.IsChecked.Value)
            {
                Util.TrocaCor(cbxDtInicial, true);
                Util.TrocaCor(cbxDatafinal, true);
                Util.TrocaCor(edtMarDesc, true);
                Util.TrocaCor(edtNovoVlrVenda, true);
                Util.TrocaCor(btnCalcMarDesc, true);
                Util.TrocaCor(btnCalcNovoVlrVenda, true);

                cbxDtInicial.IsEnabled = true;
                cbxDatafinal.IsEnabled = true;
                edtMarDesc.IsReadOnly = false;
                edtNovoVlrVenda.IsReadOnly = false;

                if (!SimNao)
                {
                    Util.TrocaCor(cbxDtInicial, false);
                    Util.TrocaCor(cbxDatafinal, false);
                    Util.TrocaCor(edtMarDesc, false);
                    Util.TrocaCor(edtNovoVlrVenda, false);
                    Util.TrocaCor(btnCalcMarDesc, false);
                    Util.TrocaCor(btnCalcNovoVlrVenda, false);

                    cbxDtInicial.IsEnabled = false;
                    cbxDatafinal.IsEnabled = false;
                    edtMarDesc.IsReadOnly = true;
                    edtNovoVlrVenda.IsReadOnly = true;
                }
            }
            else
            {
                Util.TrocaCor(cbxDtInicial, false);
                Util.TrocaCor(cbxDatafinal, false);
                Util.TrocaCor(edtMarDesc, false);
                Util.TrocaCor(edtNovoVlrVenda, false);
                Util.TrocaCor(btnCalcMarDesc, false);
                Util.TrocaCor(btnCalcNovoVlrVenda, false);

                cbxDtInicial.IsEnabled = false;
                cbxDatafinal.IsEnabled = false;
                edtMarDesc.IsReadOnly = true;
                edtNovoVlrVenda.IsReadOnly = true;
            }



            // The client-specific fields are toggled only while a client entry is being inserted
            // ("I") or edited ("E"). For any other value they keep their previous colour and lock
            // state.
            if (InsertOuEditeProdCliente.Equals("E") || InsertOuEditeProdCliente.Equals("I"))
            {


                Util.TrocaCor(edtRefCliente, SimNao);
                Util.TrocaCor(edtLoteC, SimNao);
                Util.TrocaCor(edtVlrVendaPadraoC, SimNao);
                Util.TrocaCor(btnCalcCustoPadraoC, SimNao);

                edtRefCliente.IsReadOnly = !SimNao;
                edtLoteC.IsReadOnly = !SimNao;
                edtVlrVendaPadraoC.IsReadOnly = !SimNao;
            }

            // The supplier fields follow the same rule, keyed on InsertOuEditeProdForne.
            if (InsertOuEditeProdForne.Equals("E") || InsertOuEditeProdForne.Equals("I"))
            {


                Util.TrocaCor(edtRefForn, SimNao);
                Util.TrocaCor(edtLote, SimNao);
                Util.TrocaCor(edtCustoPadraoF, SimNao);
                Util.TrocaCor(btnCalcCustoPadrao, SimNao);
                Util.TrocaCor(edtPrazo, SimNao);
                Util.TrocaCor(cbxTipoPrazo, SimNao);

                edtRefForn.IsReadOnly = !SimNao;
                edtLote.IsReadOnly = !SimNao;
                edtCustoPadraoF.IsReadOnly = !SimNao;
                edtPrazo.IsReadOnly = !SimNao;
                cbxTipoPrazo.IsReadOnly = !SimNao;
            }

            // These Tags record which toolbar actions apply in the current mode. imgOk gets "A"
            // only in editing mode, and Window_Closing relies on that to refuse closing.
            if (SimNao)
            {
                imgAdd.Tag = "D";
                imgEditar.Tag = "D";
                imgOk.Tag = "A";
                imgCopiar.Tag = "D";
                imgCancelar.Tag = "ED";
                imgAtualizar.Tag = "D";
            }
            else
            {
                imgAdd.Tag = "A";
                imgEditar.Tag = "A";
                imgOk.Tag = "D";
                imgCopiar.Tag = "A";
                imgCancelar.Tag = "EA";
                // Only leaving editing mode resets the wholesale group to height 321, disables its
                // fields and hides its buttons. Entering editing mode does not reverse this here.
                GrupoAtacado.Height = 321;
                DesabilitaCamposAtacado();
                BtnsAtacado.Visibility = Visibility.Collapsed;
                imgAtualizar.Tag = "A";
            }
        }

        /// <summary>
        /// Clears the form for a new product. Text fields become empty, numeric controls 0 and
        /// combos unselected (-1). The client lot defaults to "1", the check boxes get preset
        /// states and the photo becomes the placeholder.
        /// </summary>
        private void LimpaCampos()
        {
            edtCodigo.Text = "";
            edtDesc.Text = "";
            edtDescRed.Text = "";
            edtCor.Text = "";
            edtAuxTamanho.Text = "";
            edtPosicao.Text = "";
            edtValConv.Text = "";
            edtEmCompra.Text = "";
            edtEmEstoque.Text = "";
            edtPeso.Text = "";
            edtAltura.Text = "";
            edtLargura.Text = "";
            edtCompr.Text = "";
            edtNCMCod.Text = "";
            edtNCMDesc.Text = "";
            edtCestCod.Text = "";
            edtEXTIPI.Text = "";
            edtCodEnqIpi.Text = "";
            edtDescEnqIPI.Text = "";
            edtAliqICMsNormal.Text = "";
            edtAliqICMsRedu.Text = "";
            edtCustoComImp.Value = 0;
            edtCustoSemImp.Value = 0;
            edtVlrVenda.Value = 0;
            edtMarkap.Value = 0;
            edtCnpjFab.Text = "";
            edtInfoAdd.Text = "";
            edtnFCI.Text = "";
            edtCFOPDesc.Text = "";
            edtCFOPDescImpNFe.Text = "";
            edtCFOPCodImpNFe.Text = "";
            edtCFOPCodSaida.Text = "";
            edtCEAN.Text = "";
            edtAliqReduBC.Text = "";
            edtAliqCerdICMS.Text = "";
            edtAliqICMsRedu.Text = "";
            edtMVA.Text = "";
            edtAliqICMSST.Text = "";
            edtAliqICMsReduST.Text = "";
            edtpFCPST.Text = "";
            txtncm.Text = "";
            txtCFOP_Saida.Text = "";
            txtCFOP_Entrada.Text = "";
            edtCSTDesc.Text = "";
            edtRefCliente.Text = "";
            edtLoteC.Text = "1";
            edtVlrVendaPadraoC.Value = 0;

            edtPrcDescAvista.Value = 0;
            edtVlrVendaAvista.Value = 0;
            edtMarDesc.Value = 0;
            edtNovoVlrVenda.Value = 0;

            cbxUniMedida.SelectedIndex = -1;
            cbxMarca.SelectedIndex = -1;
            cbxUniPeso.SelectedIndex = -1;
            cbxUniCompra.SelectedIndex = -1;
            cbxUniUso.SelectedIndex = -1;
            cbxConvEnt.SelectedIndex = -1;
            cbxTipoProd.SelectedIndex = -1;
            cbxGrupoProd.SelectedIndex = -1;
            cbxEscala.SelectedIndex = -1;
            cbxEstoqPadrao.SelectedIndex = -1;
            cbxOrigem.SelectedIndex = -1;
            cbxCST_IPI.SelectedIndex = -1;
            cbxCST_PIS.SelectedIndex = -1;
            cbxCST_Cofins.SelectedIndex = -1;
            cbxModBC.SelectedIndex = -1;
            cbxModBCST.SelectedIndex = -1;


            ckEtiqueta.IsChecked = true;
            ckContrEstoque.IsChecked = true;
            ckSomarEstoque.IsChecked = true;
            ckEstrutura.IsChecked = false;
            chkEmPromocao.IsChecked = false;
            // The PDV box is checked when the version type is "L" or "C" or lite mode is on. If
            // the version type is null or empty the box keeps its current state, even when
            // ModoLite is true.
            if (!String.IsNullOrEmpty(SharedVariables.apps.TipoVersao))
            {
                if (SharedVariables.apps.TipoVersao.Equals("L") || SharedVariables.apps.TipoVersao.Equals("C") || (ModoLite == true))
                    ckPdv.IsChecked = true;
                else
                    ckPdv.IsChecked = false;
            }
            txtUnidCompra.Text = "--";
            labelUnidEstoque.Text = "--";
            // Loads the placeholder photo from the Icons assembly through a pack URI, replacing
            // any photo from the previous product.
            BitmapImage bi3 = new BitmapImage();
            bi3.BeginInit();
            bi3.UriSource = new Uri(@"pack://application:,,,/Icons;component/ImagensComum/semfoto.png", UriKind.RelativeOrAbsolute);
            bi3.EndInit();
            this.myFoto.Source = bi3;
            btnQRCode.IsEnabled = false;
            btnDescPrato.IsEnabled = false;
            btnReceita.IsEnabled = false;
            // When RamoAtividade is "C", the product type is forced to the classification with id
            // 3 and the stock location to the one with id_ax 1, and both combos are locked. If no
            // item has that id, the combo stays unselected but is still locked.
            if (SharedVariables.apps.RamoAtividade.Equals("C"))
            {
                foreach (classClassificacaoProd item in cbxTipoProd.Items)
                {
                    if (item.id == 3)
                    {
                        cbxTipoProd.SelectedItem = item;
                        break;
                    }
                }
                cbxTipoProd.IsEnabled = false;
                
                foreach (classAlmoxarifado item in cbxEstoqPadrao.Items)
                {
                    if (item.id_ax == 1)
                    {
                        cbxEstoqPadrao.SelectedItem = item;
                        break;
                    }
                }
                cbxEstoqPadrao.IsEnabled = false;
            }
            else
            {
                cbxTipoProd.IsEnabled = true;
                cbxEstoqPadrao.IsEnabled = true;
            }

        }


        /// <summary>
        /// Fills group defaults and generates a new product code when a group is picked. Unless
        /// PermirtGerarNovoCodigo is set, nothing happens when InsertOuEdite is empty. A code is
        /// then generated only when the code box is empty, an insert is in progress, or generation
        /// is explicitly allowed.
        /// </summary>
        private async void cbxGrupoProd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (PermirtGerarNovoCodigo == false)
            {
                if (InsertOuEdite.Equals("") || cbxGrupoProd.SelectedItem == null)
                    return;
            }

            if (cbxGrupoProd.SelectedItem == null)
                return;
            if(edtCodigo.Text.Equals("") || InsertOuEdite.Equals("I") || PermirtGerarNovoCodigo == true)
            {
                // The list always holds just the selected group, so the loop below runs once, with
                // item being that group.
                List<classGrupoProd> Lista = new List<classGrupoProd>();
                Lista.Add((classGrupoProd)cbxGrupoProd.SelectedItem);

                cbxGrupoProd.SelectedItem = Lista[0];

                Lista = new List<classGrupoProd>();
                Lista.Add((classGrupoProd)cbxGrupoProd.SelectedItem);

                foreach (var item in Lista)
                {
                    // cod_pai and contem_estrutura are kept in fields for use elsewhere in the
                    // window. The check boxes take the group's defaults.
                    cod_pai = item.grupo_pai;
                    contem_estrutura = item.contem_estrutura;
                    ckSomarEstoque.IsChecked = item.somar_calc_estoque;
                    ckEstrutura.IsChecked = item.contem_estrutura;
                    ckPdv.IsChecked = item.permite_venda_pdv;
                    // Matches the group's default unit by sigla and selects the first match. With
                    // no match, cbxUniUso and UnidadeUso keep their previous values.
                    foreach (classUnidade item2 in s_unidU.ListUnidades)
                    {
                        if (item.unidade_padrao == item2.sigla)
                        {
                            UnidadeUso = item2.sigla;
                            cbxUniUso.SelectedItem = item2;
                            break;
                        }
                    }
                    foreach (classClassificacaoProd item2 in s_clasifc.ListClassificacao)
                    {
                        if (item.mercgru_categoria == item2.id)
                        {
                            cbxTipoProd.SelectedItem = item2;
                            break;
                        }
                    }
                    // Searches the combo's own items rather than a service list, so only stock
                    // locations already loaded into cbxEstoqPadrao can be selected.
                    foreach (classAlmoxarifado item2 in cbxEstoqPadrao.Items)
                    {
                        if (item.ax_padrao == item2.id_ax)
                        {                           
                            cbxEstoqPadrao.SelectedItem = item2;
                            break;
                        }
                    }

                    // Mask mode builds the code as mask, then zero padding, then num_sequencial +
                    // 1, padded until the total length reaches autonum_qtd. Example: mask "AB",
                    // num_sequencial 41, autonum_qtd 6 gives 42; "AB" grows to "AB0" (5) and then
                    // "AB00" (6), so the result is "AB0042". A mask already at or past that length
                    // gets no zeros.
                    if (UsarCodigoSequecial == false)
                    {
                        IncSequanecia = item.num_sequencial + 1;
                        edtCodigo.Text = item.mascara;
                        for (int i = 0; edtCodigo.Text.Length + IncSequanecia.ToString().Length < item.autonum_qtd; i++)
                        {
                            edtCodigo.Text = edtCodigo.Text + "0";
                        }
                        edtCodigo.Text = edtCodigo.Text + (item.num_sequencial + 1);
                    }
                    else if (UsarCodigoSequecial == true)
                    {


                        // Serial mode asks the database for the next product code value, then
                        // CriaCodigoSerial formats it into edtCodigo. Its return value is
                        // discarded.
                        int NovoCodigo = await sProduto.ProximoValorCodigoProd(SharedVariables.apps.StrConn);

                        var _ = await CriaCodigoSerial(item, NovoCodigo);
                    }
                }
            }
        }

        /// <summary>
        /// Writes a zero-padded code into edtCodigo. The format string has QtdZerosNumSeq + 1
        /// zeros, so with QtdZerosNumSeq 4 it is "00000". In that case Seq 7 displays 8 as "00008",
        /// while 7 itself is returned.
        /// </summary>
        private async Task<int> CriaCodigoSerial(classGrupoProd item, int Seq)
        {
            string Zeros = "0";
            for(int i =0; i < QtdZerosNumSeq; i++)
            {
                Zeros += "0";
            }
            // For any Seq other than 1, the displayed code is one past Seq. Seq 1 goes through the
            // branch below instead.
            if(Seq != 1)
                edtCodigo.Text = (Seq + 1).ToString(Zeros);
            else
            {
                // When the sequence reports 1, the product list is reloaded. If exactly one
                // product exists, Seq is bumped to 2, so both the displayed and the returned code
                // become 2.
                await sProduto.ListaProduto(SharedVariables.apps.StrConn, "", "", 0, false);
                if(sProduto.ListProduto != null)
                {
                    if (sProduto.ListProduto.Count == 1 && Seq == 1)
                        Seq++;
                }
                edtCodigo.Text = Seq.ToString(Zeros);

            }
            return Seq;
        }


        /// <summary>
        /// Blocks closing while imgOk.Tag is "A", which Habilitado(true) sets for editing mode.
        /// Otherwise it passes AtualizarAoSair to the caller as the DialogResult.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                if (imgOk.Tag.Equals("A"))
                {
                    e.Cancel = true;
                    System.Windows.MessageBox.Show("Você deve Cancelar ou Salvar seu trabalho antes de fechar está janela!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                else
                {
                    // Any exception from the Tag check or from setting DialogResult is swallowed,
                    // and the window still closes. Setting DialogResult throws, for instance, when
                    // the window was opened with Show rather than ShowDialog, or when the Tag is
                    // null.
                    DialogResult = AtualizarAoSair;
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Marks Oem3 key presses as handled in the description box. The reduced description
        /// handler below does the same.
        /// </summary>
        private void edtDesc_KeyDown(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Oem3)
                e.Handled = true;
        }

        private void edtDescRed_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Oem3)
                e.Handled = true;
        }

        /// <summary>
        /// The purchase unit's sigla is shown in the unit label and both lot labels. Clearing the
        /// selection resets only the unit label, so the lot labels keep the last sigla.
        /// </summary>
        private void cbxUniCompra_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbxUniCompra.SelectedItem != null)
            {
                List<classUnidade> Lista = new List<classUnidade>();
                Lista.Add((classUnidade)cbxUniCompra.SelectedItem);

                foreach (var item in Lista)
                {
                    txtUnidCompra.Text = item.sigla;
                    txtUniLote.Text = item.sigla;
                    txtUniLoteC.Text = item.sigla;
                    break;
                }
            }
            else
            {
                txtUnidCompra.Text = "--";
            }
        }

        /// <summary>
        /// Does nothing unless Habilit is true. The current NCM code is passed to the lookup dialog
        /// through SharedVariables.apps, and the dialog's results come back through the same object
        /// once it returns true.
        /// </summary>
        private void btnNCM_Click(object sender, RoutedEventArgs e)
        {
            if (Habilit == false)
                return;
            SharedVariables.apps.BuscNCM = edtNCMCod.Text;
            BuscaNCM cBuscaNcm = new BuscaNCM();
            cBuscaNcm.Owner = this.Owner;
            bool Res = cBuscaNcm.ShowDialog() == true;
            if (Res == true)
            {
                edtNCMCod.Text = SharedVariables.apps.CodNCM;
                // The edit box shows at most 57 characters of the NCM description plus "...", so a
                // 70-character description shows its first 57 characters. txtncm always receives
                // the full text.
                if (SharedVariables.apps.DescNCM.Length > 57)
                    edtNCMDesc.Text = SharedVariables.apps.DescNCM.Substring(0, 57) + "...";
                else
                    edtNCMDesc.Text = SharedVariables.apps.DescNCM;
                txtncm.Text = SharedVariables.apps.DescNCM;

                edtCestCod.Text = SharedVariables.apps.CodCest;
                edtEXTIPI.Text = SharedVariables.apps.ExtIPI;
                // For CRT 1 or 4 the IPI rate is forced to "0", whatever rate the NCM lookup
                // returned.
                if (SharedVariables.apps.CRT == 1 || SharedVariables.apps.CRT == 4)
                    edtAliqIPI.Text = "0";
                else
                    edtAliqIPI.Text = SharedVariables.apps.AliqIPI;

                // Derives the IPI CST from the rate text. "NT" gives 53. With CRT 2 or 3, a zero
                // rate gives 51 and a positive rate gives 50, and with CRT 1 or 4 it gives 53.
                // Empty text overrides everything with 99. Any other case, such as a negative rate
                // or another CRT, leaves the code empty.
                decimal AliqIPI = 0;
                string CSTIPIP = "";
                try
                {
                    if (!edtAliqIPI.Text.Equals("NT"))
                    {
                        AliqIPI = Aux.ConverterParaDecimal(edtAliqIPI.Text);
                        if (SharedVariables.apps.CRT == 3 || SharedVariables.apps.CRT == 2)
                        {
                            if (AliqIPI == 0)
                            {
                                CSTIPIP = "51";
                            }
                            if (AliqIPI > 0)
                            {
                                CSTIPIP = "50";
                            }
                        }
                        else if (SharedVariables.apps.CRT == 1 || SharedVariables.apps.CRT == 4)
                        {
                            CSTIPIP = "53";
                        }
                    }
                    else if (edtAliqIPI.Text.Equals("NT"))
                    {
                        CSTIPIP = "53";
                    }

                    if (edtAliqIPI.Text.Equals(""))
                    {
                        CSTIPIP = "99";

                    }
                }
                catch
                {
                    if (SharedVariables.apps.AliqIPI.Equals("NT"))
                    {
                        CSTIPIP = "53";
                    }

                    if (SharedVariables.apps.AliqIPI.Equals(""))
                    {
                        CSTIPIP = "99";

                    }
                }

                // Selects the IPI CST item whose code matches. When nothing matches, including an
                // empty code, the previous selection stays.
                if (s_CST_IPI.ListCST_IPI != null)
                    foreach (classCST_IPI ic in s_CST_IPI.ListCST_IPI)
                    {
                        if (ic.codigo.Equals(CSTIPIP))
                        {
                            cbxCST_IPI.SelectedItem = ic;
                            break;
                        }
                    }
            }
        }
    }
}
