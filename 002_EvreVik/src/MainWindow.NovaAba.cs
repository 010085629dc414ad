/*
 * Opens an application screen as a new tab in the main window's tab control, chosen by a string
 * tag. NovaAba first reads the tab's title and 16x16 icon from the ribbon control that raised the
 * request. It then scans the shared myJanelas list, whose entries pair a screen name with a count
 * of open copies, to decide whether the screen may open and to raise that count. If it may open,
 * the method builds a header with icon, title and close button, adds the tab, and moves the
 * Content of a newly created screen window into it. The myJanelas counters, the idTab sequence and
 * the per-screen instance fields are state shared with the rest of MainWindow.
 */
using System;
using System.Linq;
using EvreVik.Graficos;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Controls.Ribbon;
using MessageBox = System.Windows.MessageBox;
using Orientation = System.Windows.Controls.Orientation;
using Window = System.Windows.Window;

namespace EvreVik
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Tag picks the screen and must equal one of the literals checked below exactly, because
        /// string.Equals is ordinal and case-sensitive; a null Tag throws at the first comparison
        /// when myJanelas has any entry. sender is the ribbon control that was clicked, or null for
        /// the fixed-title path. The method returns without adding a tab only when a copy is
        /// already counted and the user declines or may not open another. Otherwise it adds exactly
        /// one tab, even for a tag that matches no branch; that tab then holds only an empty panel.
        /// </summary>
        public void NovaAba(string Tag, System.Object sender)
        {
            // One flag per screen this method can open, 45 in all, each starting false. The scan
            // below sets at most one of them, because every matching branch ends in break or
            // return, and the creation block for that flag later builds the screen. The flags are
            // locals, so nothing carries over from one call to the next.
            var CadastroNFeAbrirAba = false;
            var CadFornAbrirAba = false;
            var CadCliAbrirAba = false;
            var CadTranspAbrirAba = false;
            var CadRepreAbrirAba = false;
            var CadFuncAbrirAba = false;
            var GrupoProdAbrrirAba = false;
            var TabelaProdAbrrirAba = false;
            var EstruturaProdutoAbrirAba = false;
            var ContasRecAbrirAba = false;
            var CadBancAbrirAba = false;
            var ContaPagAbrirAba = false;
            var ImportNFeAbrirAba = false;
            var OrdCompraAbrirAba = false;
            var OrcaPedidoAbrirAba = false;
            var OrcaServicoAbrirAba = false;
            var OrdProducaoAbrirAba = false;
            var CadCnaeAbrirAba = false;
            var projecoesAbirAba = false;
            var FluxoCaixaAbirAba = false;
            var ContasContabeisAbrirAba = false;
            var MovBancariosAbirAba = false;
            var ComprasFatAbirAba = false;
            var RoteiroProdAbirAba = false;
            var CadNcmIpiAbirAba = false;
            var CadNfsAbirAba = false;
            var HistMovEstoqAbirAba = false;
            var DespReceitaAbirAba = false;
            var CadEstoqReservAbirAba = false;
            var CadClienteParticipAbirAba = false;
            var ProdCliAbirAba = false;
            var FechamentoscaixaAbirAba = false;
            var PromocoesAbirAba = false;
            var PetCadGeralAbirAba = false;
            var PetEnvioNotifAbirAba = false;
            var graficprodutomaisvendidoAbrirAba = false;
            var graficGrupoParticipFatAbrirAba = false;
            var graficProdutosVendidosAbrirAba = false;
            var graficTicketMedioAbrirAba = false;
            var EstoqueTerceiroAbrirAba = false;
            var ProdutoRastreabilidadeAbrirAba = false;
            var FaturamentoDiarioAbrirAba = false;
            var OutSourcingAbrirAba = false;
            var ProdutoHistoricoAbrirAba = false;
            var MetodosPagamentoAbrirAba = false;

            // The wallpaper grid is hidden before anything else, so it is also collapsed when the
            // method returns early to reselect an existing tab.
            GridWallPaper.Visibility = Visibility.Collapsed;

            // These defaults stay when sender is none of the handled ribbon types: the tab then
            // gets an empty title and a blank icon.
            string TagTittleAba = "";
            ImageSource ImagemTabAba = null;

            // The type checks run in order and the first pattern that matches wins. An exception
            // from any read in this block passes control to the catch below.
            try
            {
                if (sender is RibbonButton ribbonButton)
                {
                    // A ribbon button supplies its Label as the title and its SmallImageSource as
                    // the tab icon.
                    TagTittleAba = ribbonButton.Label;
                    ImagemTabAba = ribbonButton.SmallImageSource;
                }
                else if (sender is RibbonMenuItem ribbonMenuItem)
                {
                    // A menu item supplies its Header, converted to text with ToString, and its
                    // ImageSource. A null Header throws here, which sends control to the catch
                    // block.
                    TagTittleAba = ribbonMenuItem.Header.ToString();
                    ImagemTabAba = ribbonMenuItem.ImageSource;
                }
                else if (sender is RibbonGalleryItem ribbonGalleryItem)
                {
                    // A gallery item carries its title in Tag rather than in a label. The icon is
                    // a fixed calendar image, loaded from the Icons assembly through a relative
                    // pack-style component URI.
                    TagTittleAba = ribbonGalleryItem.Tag.ToString();
                    ImagemTabAba = new BitmapImage(new Uri("/Icons;component/Imagens_16x16/Calendar_16x16.png", UriKind.RelativeOrAbsolute));
                }
                else if(sender == null)
                {
                    // A null sender is the only case with a hard-coded title. The
                    // ProdutoRastreabilidade creation block checks for null sender again and then
                    // presets a date and runs a search.
                    TagTittleAba = "Produtos Controle de Validade";
                    ImagemTabAba = new BitmapImage(new Uri("/Icons;component/Imagens_16x16/Calendar_16x16.png", UriKind.RelativeOrAbsolute));
                }
            }
            catch(Exception ex)
            {
                // On any exception from the reads above, sender is read again as a RibbonMenuItem
                // for its Header and ImageSource.
                RibbonMenuItem ribbonMenuItem = (RibbonMenuItem)sender;
                TagTittleAba = ribbonMenuItem.Header.ToString();
                ImagemTabAba = ribbonMenuItem.ImageSource;
            }

            // Each myJanelas entry pairs a screen name, NomeJanela, with Quantidade, the number of
            // copies counted as open. A branch requires both the requested Tag and the entry's
            // name to equal the same literal, so only the entry for the requested screen can
            // match. The first match ends the loop with break or ends the method with return. If
            // no entry matches, no flag is set and the tab built later keeps its empty
            // placeholder.
            foreach (var janelasOpen in myJanelas)
            {
                // Fornecedor register. Quantidade 0 means no copy is counted, so the count goes to
                // 1 with no prompt. Any other value asks the user whether to open one more copy.
                if (Tag.Equals("CadFornecedor") == true && janelasOpen.NomeJanela.Equals(Tag) == true)
                {
                    if (janelasOpen.Quantidade != 0)
                    {
                        // The question defaults to No, so pressing Enter reselects the existing
                        // tab instead of opening a duplicate. The message begins with the title
                        // read from sender above.
                        MessageBoxResult question = System.Windows.MessageBox.Show(TagTittleAba + ", já está aberto, você deseja abrir mais uma janela?", "Atenção!", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
                        switch (question)
                        {
                            // Yes raises the count, for example from 1 to 2, and sets the flag.
                            // The break here leaves only the switch; the break after the if-else
                            // then leaves the foreach, and the method goes on to build the tab.
                            case MessageBoxResult.Yes:
                                janelasOpen.Quantidade += 1;
                                CadFornAbrirAba = true;
                                break;
                            case MessageBoxResult.No:
                                // No brings forward the first tab in Tab.Items whose Tag equals
                                // this name, then returns before any tab is built. First throws
                                // InvalidOperationException when no such tab exists, so this
                                // relies on Quantidade staying in step with the tabs actually
                                // present.
                                Tab.SelectedItem = Tab.Items.OfType<TabItem>().First(n => n.Tag.Equals("CadFornecedor"));
                                CadFornAbrirAba = false;
                                return;
                        }
                    }
                    else
                    {
                        // First copy: the count goes from 0 to 1 and the flag is set without any
                        // dialog.
                        janelasOpen.Quantidade += 1;
                        CadFornAbrirAba = true;
                    }
                    // Scanning stops at the matching entry, so entries after it are not examined
                    // in this call.
                    break;
                }
                else if (Tag.Equals("CadCliente") == true && janelasOpen.NomeJanela.Equals(Tag) == true)
                {
                    // Cliente register, same count-and-prompt pattern with its own flag,
                    // CadCliAbrirAba.
                    if (janelasOpen.Quantidade != 0)
                    {
                        MessageBoxResult question = System.Windows.MessageBox.Show(TagTittleAba + ", já está aberto, você deseja abrir mais uma janela?", "Atenção!", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
                        switch (question)
                        {
                            case MessageBoxResult.Yes:
                                janelasOpen.Quantidade += 1;
                                CadCliAbrirAba = true;
                                break;
                            case MessageBoxResult.No:
                                // Tab.Items keeps insertion order, so this reselects the earliest
                                // CadCliente tab still open, not the latest one.
                                Tab.SelectedItem = Tab.Items.OfType<TabItem>().First(n => n.Tag.Equals("CadCliente"));
                                CadCliAbrirAba = false;
                                return;
                        }
                    }
                    else
                    {
                        janelasOpen.Quantidade += 1;
                        CadCliAbrirAba = true;
                    }
                    break;
                }
                else if (Tag.Equals("CadTransportador") == true && janelasOpen.NomeJanela.Equals(Tag) == true)
                {
                    // Transportador register: it prompts only when a copy is already counted, and
                    // sets CadTranspAbrirAba.
                    if (janelasOpen.Quantidade != 0)
                    {
                        var question = System.Windows.MessageBox.Show(TagTittleAba + ", já está aberto, você deseja abrir mais uma janela?", "Atenção!", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
                        switch (question)
                        {
                            case MessageBoxResult.Yes:
                                janelasOpen.Quantidade += 1;
                                CadTranspAbrirAba = true;
                                break;
                            case MessageBoxResult.No:
                                Tab.SelectedItem = Tab.Items.OfType<TabItem>().First(n => n.Tag.Equals("CadTransportador"));
                                CadTranspAbrirAba = false;
                                return;
                        }
                    }
                    else
                    {
                        janelasOpen.Quantidade += 1;
                        CadTranspAbrirAba = true;
                    }
                    break;
                }
                else if (Tag.Equals("CadRepresentante") == true && janelasOpen.NomeJanela.Equals(Tag) == true)
                {
                    // Representante register; a Yes answer raises this entry's count and sets
                    // CadRepreAbrirAba.
                    if (janelasOpen.Quantidade != 0)
                    {
                        var question = System.Windows.MessageBox.Show(TagTittleAba + ", já está aberto, você deseja abrir mais uma janela?", "Atenção!", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
                        switch (question)
                        {
                            case MessageBoxResult.Yes:
                                janelasOpen.Quantidade += 1;
                                CadRepreAbrirAba = true;
                                break;
                            case MessageBoxResult.No:
                                Tab.SelectedItem = Tab.Items.OfType<TabItem>().First(n => n.Tag.Equals("CadRepresentante"));
                                CadRepreAbrirAba = false;
                                return;
                        }
                    }
                    else
                    {
                        janelasOpen.Quantidade += 1;
                        CadRepreAbrirAba = true;
                    }
                    break;
                }
                else if (Tag.Equals("CadFuncionario") == true && janelasOpen.NomeJanela.Equals(Tag) == true)
                {
                    // Funcionario register. Like the four register branches before it, it leads to
                    // a cad_clifor instance further down, created with its own one-letter code.
                    if (janelasOpen.Quantidade != 0)
                    {
                        var question = System.Windows.MessageBox.Show(TagTittleAba + ", já está aberto, você deseja abrir mais uma janela?", "Atenção!", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
                        switch (question)
                        {
                            case MessageBoxResult.Yes:
                                janelasOpen.Quantidade += 1;
                                CadFuncAbrirAba = true;
                                break;
                            case MessageBoxResult.No:
                                Tab.SelectedItem = Tab.Items.OfType<TabItem>().First(n => n.Tag.Equals("CadFuncionario"));
                                CadFuncAbrirAba = false;
                                return;
                        }
                    }
                    else
                    {
                        janelasOpen.Quantidade += 1;
                        CadFuncAbrirAba = true;
                    }
                    break;
                }
                else if (Tag.Equals("GrupoProduto") == true && janelasOpen.NomeJanela.Equals(Tag) == true)
                {
                    // GrupoProduto screen; it sets GrupoProdAbrrirAba, which the Cad_GrupoProduto
                    // block reads.
                    if (janelasOpen.Quantidade != 0)
                    {
                        var question = System.Windows.MessageBox.Show(TagTittleAba + ", já está aberto, você deseja abrir mais uma janela?", "Atenção!", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
                        switch (question)
                        {
                            case MessageBoxResult.Yes:
                                janelasOpen.Quantidade += 1;
                                GrupoProdAbrrirAba = true;
                                break;
                            case MessageBoxResult.No:
                                Tab.SelectedItem = Tab.Items.OfType<TabItem>().First(n => n.Tag.Equals("GrupoProduto"));
                                GrupoProdAbrrirAba = false;
                                return;
                        }
                    }
                    else
                    {
                        janelasOpen.Quantidade += 1;
                        GrupoProdAbrrirAba = true;
                    }
                    break;
                }
                else if (Tag.Equals("TabelaDeProduto") == true && janelasOpen.NomeJanela.Equals(Tag) == true)
                {
                    // TabelaDeProduto screen; it sets TabelaProdAbrrirAba, whose creation block
                    // also shows the screen's menu button.
                    if (janelasOpen.Quantidade != 0)
                    {
                        var question = System.Windows.MessageBox.Show(TagTittleAba + ", já está aberto, você deseja abrir mais uma janela?", "Atenção!", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
                        switch (question)
                        {
                            case MessageBoxResult.Yes:
                                janelasOpen.Quantidade += 1;
                                TabelaProdAbrrirAba = true;
                                break;
                            case MessageBoxResult.No:
                                Tab.SelectedItem = Tab.Items.OfType<TabItem>().First(n => n.Tag.Equals("TabelaDeProduto"));
                                TabelaProdAbrrirAba = false;
                                return;
                        }
                    }
                    else
                    {
                        janelasOpen.Quantidade += 1;
                        TabelaProdAbrrirAba = true;
                    }
                    break;
                }
                else if (Tag.Equals("CadastroNFe") == true && janelasOpen.NomeJanela.Equals(Tag) == true)
                {
                    // CadastroNFe opens only one copy. When a copy is counted, no question is
                    // asked: an information box is shown, the existing tab is reselected and the
                    // method returns. A second copy cannot be opened from here.
                    if (janelasOpen.Quantidade != 0)
                    {
                        // The box offers only OK with the asterisk icon, so the user has no choice
                        // to make.
                        System.Windows.MessageBox.Show(TagTittleAba + ", já está aberto!", "Atenção!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        // This selects the first tab tagged CadastroNFe and relies on that tab
                        // still existing while the count is nonzero.
                        Tab.SelectedItem = Tab.Items.OfType<TabItem>().First(n => n.Tag.Equals("CadastroNFe"));
                        CadastroNFeAbrirAba = false;
                        return;
                    }
                    else
                    {
                        // No copy is counted yet, so the count becomes 1 and the screen opens.
                        janelasOpen.Quantidade += 1;
                        CadastroNFeAbrirAba = true;
                    }
                    break;
                }
                else if (Tag.Equals("EstruturaProduto") == true && janelasOpen.NomeJanela.Equals(Tag) == true)
                {
                    // EstruturaProduto screen: it prompts for another copy when one is already
                    // counted, and sets EstruturaProdutoAbrirAba.
                    if (janelasOpen.Quantidade != 0)
                    {
                        var question = System.Windows.MessageBox.Show(TagTittleAba + ", já está aberto, você deseja abrir mais uma janela?", "Atenção!", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
                        switch (question)
                        {
                            case MessageBoxResult.Yes:
                                janelasOpen.Quantidade += 1;
                                EstruturaProdutoAbrirAba = true;
                                break;
                            case MessageBoxResult.No:
                                Tab.SelectedItem = Tab.Items.OfType<TabItem>().First(n => n.Tag.Equals("EstruturaProduto"));
                                EstruturaProdutoAbrirAba = false;
                                return;
                        }
                    }
                    else
                    {
                        janelasOpen.Quantidade += 1;
                        EstruturaProdutoAbrirAba = true;
                    }
                    break;
                }
                else if (Tag.Equals("ContasReceber") == true && janelasOpen.NomeJanela.Equals(Tag) == true)
                {
                    // ContasReceber tag. Its creation block uses the ContasReceber class with the
                    // REC code. The ContasPagar branch uses the same class with PAG, but each
                    // branch matches the entry named after its own tag, so the two counts are
                    // separate.
                    if (janelasOpen.Quantidade != 0)
                    {
                        var question = System.Windows.MessageBox.Show(TagTittleAba + ", já está aberto, você deseja abrir mais uma janela?", "Atenção!", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
                        switch (question)
                        {
                            case MessageBoxResult.Yes:
                                janelasOpen.Quantidade += 1;
                                ContasRecAbrirAba = true;
                                break;
                            case MessageBoxResult.No:
                                Tab.SelectedItem = Tab.Items.OfType<TabItem>().First(n => n.Tag.Equals("ContasReceber"));
                                ContasRecAbrirAba = false;
                                return;
                        }
                    }
                    else
                    {
                        janelasOpen.Quantidade += 1;
                        ContasRecAbrirAba = true;
                    }
                    break;
                }
                else if (Tag.Equals("CadastroBancos") == true && janelasOpen.NomeJanela.Equals(Tag) == true)
                {
                    // CadastroBancos screen; it sets CadBancAbrirAba for the BancoCadastro block.
                    if (janelasOpen.Quantidade != 0)
                    {
                        var question = System.Windows.MessageBox.Show(TagTittleAba + ", já está aberto, você deseja abrir mais uma janela?", "Atenção!", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
                        switch (question)
                        {
                            case MessageBoxResult.Yes:
                                janelasOpen.Quantidade += 1;
                                CadBancAbrirAba = true;
                                break;
                            case MessageBoxResult.No:
                                Tab.SelectedItem = Tab.Items.OfType<TabItem>().First(n => n.Tag.Equals("CadastroBancos"));
                                CadBancAbrirAba = false;
                                return;
                        }
                    }
                    else
                    {
                        janelasOpen.Quantidade += 1;
                        CadBancAbrirAba = true;
                    }
                    break;
                }
                else if (Tag.Equals("ContasPagar") == true && janelasOpen.NomeJanela.Equals(Tag) == true)
                {
                    // ContasPagar tag. It is counted against the entry named ContasPagar even
                    // though it opens the same class as ContasReceber.
                    if (janelasOpen.Quantidade != 0)
                    {
                        var question = System.Windows.MessageBox.Show(TagTittleAba + ", já está aberto, você deseja abrir mais uma janela?", "Atenção!", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
                        switch (question)
                        {
                            case MessageBoxResult.Yes:
                                janelasOpen.Quantidade += 1;
                                ContaPagAbrirAba = true;
                                break;
                            case MessageBoxResult.No:
                                Tab.SelectedItem = Tab.Items.OfType<TabItem>().First(n => n.Tag.Equals("ContasPagar"));
                                ContaPagAbrirAba = false;
                                return;
                        }
                    }
                    else
                    {
                        janelasOpen.Quantidade += 1;
                        ContaPagAbrirAba = true;
                    }
                    break;
                }
                else if (Tag.Equals("ImportNfe") == true && janelasOpen.NomeJanela.Equals(Tag) == true)
                {
                    // The literal here is ImportNfe with a lower-case fe. Because the comparison
                    // is case-sensitive, callers must pass exactly this spelling, even though the
                    // flag is named ImportNFeAbrirAba.
                    if (janelasOpen.Quantidade != 0)
                    {
                        var question = System.Windows.MessageBox.Show(TagTittleAba + ", já está aberto, você deseja abrir mais uma janela?", "Atenção!", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
                        switch (question)
                        {
                            case MessageBoxResult.Yes:
                                janelasOpen.Quantidade += 1;
                                ImportNFeAbrirAba = true;
                                break;
                            case MessageBoxResult.No:
                                Tab.SelectedItem = Tab.Items.OfType<TabItem>().First(n => n.Tag.Equals("ImportNfe"));
                                ImportNFeAbrirAba = false;
                                return;
                        }
                    }
                    else
                    {
                        janelasOpen.Quantidade += 1;
                        ImportNFeAbrirAba = true;
                    }
                    break;
                }
                else if (Tag.Equals("OrdemCompra") == true && janelasOpen.NomeJanela.Equals(Tag) == true)
                {
                    // OrdemCompra screen; a declined prompt reselects the earliest OrdemCompra
                    // tab.
                    if (janelasOpen.Quantidade != 0)
                    {
                        var question = System.Windows.MessageBox.Show(TagTittleAba + ", já está aberto, você deseja abrir mais uma janela?", "Atenção!", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
                        switch (question)
                        {
                            case MessageBoxResult.Yes:
                                janelasOpen.Quantidade += 1;
                                OrdCompraAbrirAba = true;
                                break;
                            case MessageBoxResult.No:
                                Tab.SelectedItem = Tab.Items.OfType<TabItem>().First(n => n.Tag.Equals("OrdemCompra"));
                                OrdCompraAbrirAba = false;
                                return;
                        }
                    }
                    else
                    {
                        janelasOpen.Quantidade += 1;
                        OrdCompraAbrirAba = true;
                    }
                    break;
                }
                else if (Tag.Equals("OrcamentoPedido") == true && janelasOpen.NomeJanela.Equals(Tag) == true)
                {
                    // OrcamentoPedido also opens only one copy: information box, reselect, return.
                    if (janelasOpen.Quantidade != 0)
                    {
                        System.Windows.MessageBox.Show(TagTittleAba + ", já está aberto!", "Atenção!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        Tab.SelectedItem = Tab.Items.OfType<TabItem>().First(n => n.Tag.Equals("OrcamentoPedido"));
                        OrcaPedidoAbrirAba = false;
                        return;
                    }
                    else
                    {
                        janelasOpen.Quantidade += 1;
                        OrcaPedidoAbrirAba = true;
                    }
                    break;
                }
                else if (Tag.Equals("OrcamentoServico") == true && janelasOpen.NomeJanela.Equals(Tag) == true)
                {
                    // Unlike OrcamentoPedido, OrcamentoServico allows more copies once the user
                    // confirms.
                    if (janelasOpen.Quantidade != 0)
                    {
                        var question = System.Windows.MessageBox.Show(TagTittleAba + ", já está aberto, você deseja abrir mais uma janela?", "Atenção!", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
                        switch (question)
                        {
                            case MessageBoxResult.Yes:
                                janelasOpen.Quantidade += 1;
                                OrcaServicoAbrirAba = true;
                                break;
                            case MessageBoxResult.No:
                                Tab.SelectedItem = Tab.Items.OfType<TabItem>().First(n => n.Tag.Equals("OrcamentoServico"));
                                OrcaServicoAbrirAba = false;
                                return;
                        }
                    }
                    else
                    {
                        janelasOpen.Quantidade += 1;
                        OrcaServicoAbrirAba = true;
                    }
                    break;
                }
                else if (Tag.Equals("OrdemProducao") == true && janelasOpen.NomeJanela.Equals(Tag) == true)
                {
                    // OrdemProducao opens only one copy, like CadastroNFe and OrcamentoPedido; an
                    // existing copy is reselected after an OK-only box.
                    if (janelasOpen.Quantidade != 0)
                    {
                        System.Windows.MessageBox.Show(TagTittleAba + ", já está aberto!", "Atenção!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        Tab.SelectedItem = Tab.Items.OfType<TabItem>().First(n => n.Tag.Equals("OrdemProducao"));
                        OrdProducaoAbrirAba = false;
                        return;
                    }
                    else
                    {
                        janelasOpen.Quantidade += 1;
                        OrdProducaoAbrirAba = true;
                    }
                    break;
                }
                else if (Tag.Equals("CadCnae") == true && janelasOpen.NomeJanela.Equals(Tag) == true)
                {
                    // CadCnae register; it sets CadCnaeAbrirAba for the cad_cnae block.
                    if (janelasOpen.Quantidade != 0)
                    {
                        var question = System.Windows.MessageBox.Show(TagTittleAba + ", já está aberto, você deseja abrir mais uma janela?", "Atenção!", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
                        switch (question)
                        {
                            case MessageBoxResult.Yes:
                                janelasOpen.Quantidade += 1;
                                CadCnaeAbrirAba = true;
                                break;
                            case MessageBoxResult.No:
                                Tab.SelectedItem = Tab.Items.OfType<TabItem>().First(n => n.Tag.Equals("CadCnae"));
                                CadCnaeAbrirAba = false;
                                return;
                        }
                    }
                    else
                    {
                        janelasOpen.Quantidade += 1;
                        CadCnaeAbrirAba = true;
                    }
                    break;
                }
                else if (Tag.Equals("Projecao") == true && janelasOpen.NomeJanela.Equals(Tag) == true)
                {
                    // Projecao tag; its flag projecoesAbirAba opens the Projecoes screen below.
                    if (janelasOpen.Quantidade != 0)
                    {
                        var question = System.Windows.MessageBox.Show(TagTittleAba + ", já está aberto, você deseja abrir mais uma janela?", "Atenção!", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
                        switch (question)
                        {
                            case MessageBoxResult.Yes:
                                janelasOpen.Quantidade += 1;
                                projecoesAbirAba = true;
                                break;
                            case MessageBoxResult.No:
                                Tab.SelectedItem = Tab.Items.OfType<TabItem>().First(n => n.Tag.Equals("Projecao"));
                                projecoesAbirAba = false;
                                return;
                        }
                    }
                    else
                    {
                        janelasOpen.Quantidade += 1;
                        projecoesAbirAba = true;
                    }
                    break;
                }
                else if (Tag.Equals("fluxoCaixa") == true && janelasOpen.NomeJanela.Equals(Tag) == true)
                {
                    // The literal fluxoCaixa begins with a lower-case f and must be passed that
                    // way. It leads to graficFluxoCaixa.
                    if (janelasOpen.Quantidade != 0)
                    {
                        var question = System.Windows.MessageBox.Show(TagTittleAba + ", já está aberto, você deseja abrir mais uma janela?", "Atenção!", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
                        switch (question)
                        {
                            case MessageBoxResult.Yes:
                                janelasOpen.Quantidade += 1;
                                FluxoCaixaAbirAba = true;
                                break;
                            case MessageBoxResult.No:
                                Tab.SelectedItem = Tab.Items.OfType<TabItem>().First(n => n.Tag.Equals("fluxoCaixa"));
                                FluxoCaixaAbirAba = false;
                                return;
                        }
                    }
                    else
                    {
                        janelasOpen.Quantidade += 1;
                        FluxoCaixaAbirAba = true;
                    }
                    break;
                }
                else if (Tag.Equals("gContasContabeis") == true && janelasOpen.NomeJanela.Equals(Tag) == true)
                {
                    // The gContasContabeis tag matches an entry with the same name and opens
                    // graficContasContabeis.
                    if (janelasOpen.Quantidade != 0)
                    {
                        var question = System.Windows.MessageBox.Show(TagTittleAba + ", já está aberto, você deseja abrir mais uma janela?", "Atenção!", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
                        switch (question)
                        {
                            case MessageBoxResult.Yes:
                                janelasOpen.Quantidade += 1;
                                ContasContabeisAbrirAba = true;
                                break;
                            case MessageBoxResult.No:
                                Tab.SelectedItem = Tab.Items.OfType<TabItem>().First(n => n.Tag.Equals("gContasContabeis"));
                                ContasContabeisAbrirAba = false;
                                return;
                        }
                    }
                    else
                    {
                        janelasOpen.Quantidade += 1;
                        ContasContabeisAbrirAba = true;
                    }
                    break;
                }
                else if (Tag.Equals("movimentosBancarios") == true && janelasOpen.NomeJanela.Equals(Tag) == true)
                {
                    // movimentosBancarios also begins in lower case; it opens banco_movimentos.
                    if (janelasOpen.Quantidade != 0)
                    {
                        var question = System.Windows.MessageBox.Show(TagTittleAba + ", já está aberto, você deseja abrir mais uma janela?", "Atenção!", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
                        switch (question)
                        {
                            case MessageBoxResult.Yes:
                                janelasOpen.Quantidade += 1;
                                MovBancariosAbirAba = true;
                                break;
                            case MessageBoxResult.No:
                                Tab.SelectedItem = Tab.Items.OfType<TabItem>().First(n => n.Tag.Equals("movimentosBancarios"));
                                MovBancariosAbirAba = false;
                                return;
                        }
                    }
                    else
                    {
                        janelasOpen.Quantidade += 1;
                        MovBancariosAbirAba = true;
                    }
                    break;
                }
                else if (Tag.Equals("ComprasFaturamento") == true && janelasOpen.NomeJanela.Equals(Tag) == true)
                {
                    // ComprasFaturamento opens graficComprasFaturamento after the usual count
                    // check.
                    if (janelasOpen.Quantidade != 0)
                    {
                        var question = System.Windows.MessageBox.Show(TagTittleAba + ", já está aberto, você deseja abrir mais uma janela?", "Atenção!", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
                        switch (question)
                        {
                            case MessageBoxResult.Yes:
                                janelasOpen.Quantidade += 1;
                                ComprasFatAbirAba = true;
                                break;
                            case MessageBoxResult.No:
                                Tab.SelectedItem = Tab.Items.OfType<TabItem>().First(n => n.Tag.Equals("ComprasFaturamento"));
                                ComprasFatAbirAba = false;
                                return;
                        }
                    }
                    else
                    {
                        janelasOpen.Quantidade += 1;
                        ComprasFatAbirAba = true;
                    }
                    break;
                }
                else if (Tag.Equals("RoteiroDeProducao") == true && janelasOpen.NomeJanela.Equals(Tag) == true)
                {
                    // RoteiroDeProducao opens pcp_RoteiroProducao; more copies are allowed once
                    // the user confirms.
                    if (janelasOpen.Quantidade != 0)
                    {
                        var question = System.Windows.MessageBox.Show(TagTittleAba + ", já está aberto, você deseja abrir mais uma janela?", "Atenção!", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
                        switch (question)
                        {
                            case MessageBoxResult.Yes:
                                janelasOpen.Quantidade += 1;
                                RoteiroProdAbirAba = true;
                                break;
                            case MessageBoxResult.No:
                                Tab.SelectedItem = Tab.Items.OfType<TabItem>().First(n => n.Tag.Equals("RoteiroDeProducao"));
                                RoteiroProdAbirAba = false;
                                return;
                        }
                    }
                    else
                    {
                        janelasOpen.Quantidade += 1;
                        RoteiroProdAbirAba = true;
                    }
                    break;
                }
                else if (Tag.Equals("CadNcmIpiCest") == true && janelasOpen.NomeJanela.Equals(Tag) == true)
                {
                    // CadNcmIpiCest opens cad_ncm_ipi_cest and follows the prompting pattern.
                    if (janelasOpen.Quantidade != 0)
                    {
                        var question = System.Windows.MessageBox.Show(TagTittleAba + ", já está aberto, você deseja abrir mais uma janela?", "Atenção!", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
                        switch (question)
                        {
                            case MessageBoxResult.Yes:
                                janelasOpen.Quantidade += 1;
                                CadNcmIpiAbirAba = true;
                                break;
                            case MessageBoxResult.No:
                                Tab.SelectedItem = Tab.Items.OfType<TabItem>().First(n => n.Tag.Equals("CadNcmIpiCest"));
                                CadNcmIpiAbirAba = false;
                                return;
                        }
                    }
                    else
                    {
                        janelasOpen.Quantidade += 1;
                        CadNcmIpiAbirAba = true;
                    }
                    break;
                }
                else if (Tag.Equals("CadNFs") == true && janelasOpen.NomeJanela.Equals(Tag) == true)
                {
                    // CadNFs is the fourth and last screen here that opens only one copy; an
                    // existing copy is only reselected.
                    if (janelasOpen.Quantidade != 0)
                    {
                        System.Windows.MessageBox.Show(TagTittleAba + ", já está aberto!", "Atenção!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        Tab.SelectedItem = Tab.Items.OfType<TabItem>().First(n => n.Tag.Equals("CadNFs"));
                        CadNfsAbirAba = false;
                        return;
                    }
                    else
                    {
                        janelasOpen.Quantidade += 1;
                        CadNfsAbirAba = true;
                    }
                    break;
                }
                else if (Tag.Equals("HistMovEstoque") == true && janelasOpen.NomeJanela.Equals(Tag) == true)
                {
                    // HistMovEstoque opens hist_mov_estoque; more copies are allowed after
                    // confirmation.
                    if (janelasOpen.Quantidade != 0)
                    {
                        var question = System.Windows.MessageBox.Show(TagTittleAba + ", já está aberto, você deseja abrir mais uma janela?", "Atenção!", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
                        switch (question)
                        {
                            case MessageBoxResult.Yes:
                                janelasOpen.Quantidade += 1;
                                HistMovEstoqAbirAba = true;
                                break;
                            case MessageBoxResult.No:
                                Tab.SelectedItem = Tab.Items.OfType<TabItem>().First(n => n.Tag.Equals("HistMovEstoque"));
                                HistMovEstoqAbirAba = false;
                                return;
                        }
                    }
                    else
                    {
                        janelasOpen.Quantidade += 1;
                        HistMovEstoqAbirAba = true;
                    }
                    break;
                }
                else if (Tag.Equals("despXreceita") == true && janelasOpen.NomeJanela.Equals(Tag) == true)
                {
                    // despXreceita must match with this exact mixed case; it opens desp_X_receita.
                    if (janelasOpen.Quantidade != 0)
                    {
                        var question = System.Windows.MessageBox.Show(TagTittleAba + ", já está aberto, você deseja abrir mais uma janela?", "Atenção!", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
                        switch (question)
                        {
                            case MessageBoxResult.Yes:
                                janelasOpen.Quantidade += 1;
                                DespReceitaAbirAba = true;
                                break;
                            case MessageBoxResult.No:
                                Tab.SelectedItem = Tab.Items.OfType<TabItem>().First(n => n.Tag.Equals("despXreceita"));
                                DespReceitaAbirAba = false;
                                return;
                        }
                    }
                    else
                    {
                        janelasOpen.Quantidade += 1;
                        DespReceitaAbirAba = true;
                    }
                    break;
                }
                else if (Tag.Equals("CadEstoqReserv") == true && janelasOpen.NomeJanela.Equals(Tag) == true)
                {
                    // CadEstoqReserv opens cad_estoque_reservado.
                    if (janelasOpen.Quantidade != 0)
                    {
                        var question = System.Windows.MessageBox.Show(TagTittleAba + ", já está aberto, você deseja abrir mais uma janela?", "Atenção!", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
                        switch (question)
                        {
                            case MessageBoxResult.Yes:
                                janelasOpen.Quantidade += 1;
                                CadEstoqReservAbirAba = true;
                                break;
                            case MessageBoxResult.No:
                                Tab.SelectedItem = Tab.Items.OfType<TabItem>().First(n => n.Tag.Equals("CadEstoqReserv"));
                                CadEstoqReservAbirAba = false;
                                return;
                        }
                    }
                    else
                    {
                        janelasOpen.Quantidade += 1;
                        CadEstoqReservAbirAba = true;
                    }
                    break;
                }
                else if (Tag.Equals("gCliParticipacao") == true && janelasOpen.NomeJanela.Equals(Tag) == true)
                {
                    // gCliParticipacao sets CadClienteParticipAbirAba, which opens
                    // graficCliParticipacao below.
                    if (janelasOpen.Quantidade != 0)
                    {
                        var question = System.Windows.MessageBox.Show(TagTittleAba + ", já está aberto, você deseja abrir mais uma janela?", "Atenção!", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
                        switch (question)
                        {
                            case MessageBoxResult.Yes:
                                janelasOpen.Quantidade += 1;
                                CadClienteParticipAbirAba = true;
                                break;
                            case MessageBoxResult.No:
                                Tab.SelectedItem = Tab.Items.OfType<TabItem>().First(n => n.Tag.Equals("gCliParticipacao"));
                                CadClienteParticipAbirAba = false;
                                return;
                        }
                    }
                    else
                    {
                        janelasOpen.Quantidade += 1;
                        CadClienteParticipAbirAba = true;
                    }
                    break;
                }
                else if (Tag.Equals("ProdutoDoCliente") == true && janelasOpen.NomeJanela.Equals(Tag) == true)
                {
                    // ProdutoDoCliente sets ProdCliAbirAba and opens a class of the same name.
                    if (janelasOpen.Quantidade != 0)
                    {
                        var question = System.Windows.MessageBox.Show(TagTittleAba + ", já está aberto, você deseja abrir mais uma janela?", "Atenção!", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
                        switch (question)
                        {
                            case MessageBoxResult.Yes:
                                janelasOpen.Quantidade += 1;
                                ProdCliAbirAba = true;
                                break;
                            case MessageBoxResult.No:
                                Tab.SelectedItem = Tab.Items.OfType<TabItem>().First(n => n.Tag.Equals("ProdutoDoCliente"));
                                ProdCliAbirAba = false;
                                return;
                        }
                    }
                    else
                    {
                        janelasOpen.Quantidade += 1;
                        ProdCliAbirAba = true;
                    }
                    break;
                }
                else if (Tag.Equals("FechamentosDeCaixa") == true && janelasOpen.NomeJanela.Equals(Tag) == true)
                {
                    // FechamentosDeCaixa opens the screen of that name in PDV_Telas, which is
                    // written with its full namespace below.
                    if (janelasOpen.Quantidade != 0)
                    {
                        var question = System.Windows.MessageBox.Show(TagTittleAba + ", já está aberto, você deseja abrir mais uma janela?", "Atenção!", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
                        switch (question)
                        {
                            case MessageBoxResult.Yes:
                                janelasOpen.Quantidade += 1;
                                FechamentoscaixaAbirAba = true;
                                break;
                            case MessageBoxResult.No:
                                Tab.SelectedItem = Tab.Items.OfType<TabItem>().First(n => n.Tag.Equals("FechamentosDeCaixa"));
                                FechamentoscaixaAbirAba = false;
                                return;
                        }
                    }
                    else
                    {
                        janelasOpen.Quantidade += 1;
                        FechamentoscaixaAbirAba = true;
                    }
                    break;
                }
                else if (Tag.Equals("Promocoes") == true && janelasOpen.NomeJanela.Equals(Tag) == true)
                {
                    // Promocoes sets PromocoesAbirAba; the screen is stored in the PromocoesEmail
                    // field.
                    if (janelasOpen.Quantidade != 0)
                    {
                        var question = System.Windows.MessageBox.Show(TagTittleAba + ", já está aberto, você deseja abrir mais uma janela?", "Atenção!", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
                        switch (question)
                        {
                            case MessageBoxResult.Yes:
                                janelasOpen.Quantidade += 1;
                                PromocoesAbirAba = true;
                                break;
                            case MessageBoxResult.No:
                                Tab.SelectedItem = Tab.Items.OfType<TabItem>().First(n => n.Tag.Equals("Promocoes"));
                                PromocoesAbirAba = false;
                                return;
                        }
                    }
                    else
                    {
                        janelasOpen.Quantidade += 1;
                        PromocoesAbirAba = true;
                    }
                    break;
                }
                else if (Tag.Equals("CadastroGeralPet") == true && janelasOpen.NomeJanela.Equals(Tag) == true)
                {
                    // CadastroGeralPet opens PetCadastroGeral, which is kept in CadastroPet.
                    if (janelasOpen.Quantidade != 0)
                    {
                        var question = System.Windows.MessageBox.Show(TagTittleAba + ", já está aberto, você deseja abrir mais uma janela?", "Atenção!", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
                        switch (question)
                        {
                            case MessageBoxResult.Yes:
                                janelasOpen.Quantidade += 1;
                                PetCadGeralAbirAba = true;
                                break;
                            case MessageBoxResult.No:
                                Tab.SelectedItem = Tab.Items.OfType<TabItem>().First(n => n.Tag.Equals("CadastroGeralPet"));
                                PetCadGeralAbirAba = false;
                                return;
                        }
                    }
                    else
                    {
                        janelasOpen.Quantidade += 1;
                        PetCadGeralAbirAba = true;
                    }
                    break;
                }
                else if (Tag.Equals("PetEnvioNotificacao") == true && janelasOpen.NomeJanela.Equals(Tag) == true)
                {
                    // PetEnvioNotificacao opens a class of the same name, which is kept in
                    // PetNotificacao.
                    if (janelasOpen.Quantidade != 0)
                    {
                        var question = System.Windows.MessageBox.Show(TagTittleAba + ", já está aberto, você deseja abrir mais uma janela?", "Atenção!", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
                        switch (question)
                        {
                            case MessageBoxResult.Yes:
                                janelasOpen.Quantidade += 1;
                                PetEnvioNotifAbirAba = true;
                                break;
                            case MessageBoxResult.No:
                                Tab.SelectedItem = Tab.Items.OfType<TabItem>().First(n => n.Tag.Equals("PetEnvioNotificacao"));
                                PetEnvioNotifAbirAba = false;
                                return;
                        }
                    }
                    else
                    {
                        janelasOpen.Quantidade += 1;
                        PetEnvioNotifAbirAba = true;
                    }
                    break;
                }
                else if (Tag.Equals("graficProdMaisVendido") == true && janelasOpen.NomeJanela.Equals(Tag) == true)
                {
                    // graficProdMaisVendido: the tag and the class opened share this name.
                    if (janelasOpen.Quantidade != 0)
                    {
                        var question = System.Windows.MessageBox.Show(TagTittleAba + ", já está aberto, você deseja abrir mais uma janela?", "Atenção!", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
                        switch (question)
                        {
                            case MessageBoxResult.Yes:
                                janelasOpen.Quantidade += 1;
                                graficprodutomaisvendidoAbrirAba = true;
                                break;
                            case MessageBoxResult.No:
                                Tab.SelectedItem = Tab.Items.OfType<TabItem>().First(n => n.Tag.Equals("graficProdMaisVendido"));
                                graficprodutomaisvendidoAbrirAba = false;
                                return;
                        }
                    }
                    else
                    {
                        janelasOpen.Quantidade += 1;
                        graficprodutomaisvendidoAbrirAba = true;
                    }
                    break;
                }
                else if (Tag.Equals("graficGrupoParticipFaturamento") == true && janelasOpen.NomeJanela.Equals(Tag) == true)
                {
                    // graficGrupoParticipFaturamento opens the class of that name from the
                    // Graficos namespace.
                    if (janelasOpen.Quantidade != 0)
                    {
                        var question = System.Windows.MessageBox.Show(TagTittleAba + ", já está aberto, você deseja abrir mais uma janela?", "Atenção!", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
                        switch (question)
                        {
                            case MessageBoxResult.Yes:
                                janelasOpen.Quantidade += 1;
                                graficGrupoParticipFatAbrirAba = true;
                                break;
                            case MessageBoxResult.No:
                                Tab.SelectedItem = Tab.Items.OfType<TabItem>().First(n => n.Tag.Equals("graficGrupoParticipFaturamento"));
                                graficGrupoParticipFatAbrirAba = false;
                                return;
                        }
                    }
                    else
                    {
                        janelasOpen.Quantidade += 1;
                        graficGrupoParticipFatAbrirAba = true;
                    }
                    break;
                }
                else if (Tag.Equals("ProdutosVendidos") == true && janelasOpen.NomeJanela.Equals(Tag) == true)
                {
                    // ProdutosVendidos sets graficProdutosVendidosAbrirAba; the class opened is
                    // ProdutosVendidos.
                    if (janelasOpen.Quantidade != 0)
                    {
                        var question = System.Windows.MessageBox.Show(TagTittleAba + ", já está aberto, você deseja abrir mais uma janela?", "Atenção!", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
                        switch (question)
                        {
                            case MessageBoxResult.Yes:
                                janelasOpen.Quantidade += 1;
                                graficProdutosVendidosAbrirAba = true;
                                break;
                            case MessageBoxResult.No:
                                Tab.SelectedItem = Tab.Items.OfType<TabItem>().First(n => n.Tag.Equals("ProdutosVendidos"));
                                graficProdutosVendidosAbrirAba = false;
                                return;
                        }
                    }
                    else
                    {
                        janelasOpen.Quantidade += 1;
                        graficProdutosVendidosAbrirAba = true;
                    }
                    break;
                }
                else if (Tag.Equals("TicketMedio") == true && janelasOpen.NomeJanela.Equals(Tag) == true)
                {
                    // TicketMedio sets graficTicketMedioAbrirAba and opens
                    // Graficos.VendasTicketMedio.
                    if (janelasOpen.Quantidade != 0)
                    {
                        var question = System.Windows.MessageBox.Show(TagTittleAba + ", já está aberto, você deseja abrir mais uma janela?", "Atenção!", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
                        switch (question)
                        {
                            case MessageBoxResult.Yes:
                                janelasOpen.Quantidade += 1;
                                graficTicketMedioAbrirAba = true;
                                break;
                            case MessageBoxResult.No:
                                Tab.SelectedItem = Tab.Items.OfType<TabItem>().First(n => n.Tag.Equals("TicketMedio"));
                                graficTicketMedioAbrirAba = false;
                                return;
                        }
                    }
                    else
                    {
                        janelasOpen.Quantidade += 1;
                        graficTicketMedioAbrirAba = true;
                    }
                    break;
                }
                else if (Tag.Equals("EstoqueTerceiros") == true && janelasOpen.NomeJanela.Equals(Tag) == true)
                {
                    // EstoqueTerceiros sets EstoqueTerceiroAbrirAba and opens the EstoqueTerceiros
                    // class.
                    if (janelasOpen.Quantidade != 0)
                    {
                        var question = System.Windows.MessageBox.Show(TagTittleAba + ", já está aberto, você deseja abrir mais uma janela?", "Atenção!", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
                        switch (question)
                        {
                            case MessageBoxResult.Yes:
                                janelasOpen.Quantidade += 1;
                                EstoqueTerceiroAbrirAba = true;
                                break;
                            case MessageBoxResult.No:
                                Tab.SelectedItem = Tab.Items.OfType<TabItem>().First(n => n.Tag.Equals("EstoqueTerceiros"));
                                EstoqueTerceiroAbrirAba = false;
                                return;
                        }
                    }
                    else
                    {
                        janelasOpen.Quantidade += 1;
                        EstoqueTerceiroAbrirAba = true;
                    }
                    break;
                }
                else if (Tag.Equals("ProdutoRastreabilidade") == true && janelasOpen.NomeJanela.Equals(Tag) == true)
                {
                    // ProdutoRastreabilidade's count is handled like any other here. Its creation
                    // block is the only one that also checks whether sender is null.
                    if (janelasOpen.Quantidade != 0)
                    {
                        var question = System.Windows.MessageBox.Show(TagTittleAba + ", já está aberto, você deseja abrir mais uma janela?", "Atenção!", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
                        switch (question)
                        {
                            case MessageBoxResult.Yes:
                                janelasOpen.Quantidade += 1;
                                ProdutoRastreabilidadeAbrirAba = true;
                                break;
                            case MessageBoxResult.No:
                                Tab.SelectedItem = Tab.Items.OfType<TabItem>().First(n => n.Tag.Equals("ProdutoRastreabilidade"));
                                ProdutoRastreabilidadeAbrirAba = false;
                                return;
                        }
                    }
                    else
                    {
                        janelasOpen.Quantidade += 1;
                        ProdutoRastreabilidadeAbrirAba = true;
                    }
                    break;
                }
                else if (Tag.Equals("gFaturamentoDiario") == true && janelasOpen.NomeJanela.Equals(Tag) == true)
                {
                    // gFaturamentoDiario opens graficFaturamentoDiario.
                    if (janelasOpen.Quantidade != 0)
                    {
                        var question = System.Windows.MessageBox.Show(TagTittleAba + ", já está aberto, você deseja abrir mais uma janela?", "Atenção!", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
                        switch (question)
                        {
                            case MessageBoxResult.Yes:
                                janelasOpen.Quantidade += 1;
                                FaturamentoDiarioAbrirAba = true;
                                break;
                            case MessageBoxResult.No:
                                Tab.SelectedItem = Tab.Items.OfType<TabItem>().First(n => n.Tag.Equals("gFaturamentoDiario"));
                                FaturamentoDiarioAbrirAba = false;
                                return;
                        }
                    }
                    else
                    {
                        janelasOpen.Quantidade += 1;
                        FaturamentoDiarioAbrirAba = true;
                    }
                    break;
                }
                else if (Tag.Equals("Outsourcing") == true && janelasOpen.NomeJanela.Equals(Tag) == true)
                {
                    // Outsourcing sets OutSourcingAbrirAba and opens OutsourcingPrint.
                    if (janelasOpen.Quantidade != 0)
                    {
                        var question = System.Windows.MessageBox.Show(TagTittleAba + ", já está aberto, você deseja abrir mais uma janela?", "Atenção!", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
                        switch (question)
                        {
                            case MessageBoxResult.Yes:
                                janelasOpen.Quantidade += 1;
                                OutSourcingAbrirAba = true;
                                break;
                            case MessageBoxResult.No:
                                Tab.SelectedItem = Tab.Items.OfType<TabItem>().First(n => n.Tag.Equals("Outsourcing"));
                                OutSourcingAbrirAba = false;
                                return;
                        }
                    }
                    else
                    {
                        janelasOpen.Quantidade += 1;
                        OutSourcingAbrirAba = true;
                    }
                    break;
                }
                else if (Tag.Equals("ProdutoHistoricoCliente") == true && janelasOpen.NomeJanela.Equals(Tag) == true)
                {
                    // ProdutoHistoricoCliente opens the class of that name, which is kept in
                    // ProdHistCli.
                    if (janelasOpen.Quantidade != 0)
                    {
                        var question = System.Windows.MessageBox.Show(TagTittleAba + ", já está aberto, você deseja abrir mais uma janela?", "Atenção!", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
                        switch (question)
                        {
                            case MessageBoxResult.Yes:
                                janelasOpen.Quantidade += 1;
                                ProdutoHistoricoAbrirAba = true;
                                break;
                            case MessageBoxResult.No:
                                Tab.SelectedItem = Tab.Items.OfType<TabItem>().First(n => n.Tag.Equals("ProdutoHistoricoCliente"));
                                ProdutoHistoricoAbrirAba = false;
                                return;
                        }
                    }
                    else
                    {
                        janelasOpen.Quantidade += 1;
                        ProdutoHistoricoAbrirAba = true;
                    }
                    break;
                }
                else if (Tag.Equals("GraficMetodosPagamento") == true && janelasOpen.NomeJanela.Equals(Tag) == true)
                {
                    // GraficMetodosPagamento is the last tag checked. Any other Tag falls through
                    // every branch and produces a tab with only the empty panel.
                    if (janelasOpen.Quantidade != 0)
                    {
                        var question = System.Windows.MessageBox.Show(TagTittleAba + ", já está aberto, você deseja abrir mais uma janela?", "Atenção!", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
                        switch (question)
                        {
                            case MessageBoxResult.Yes:
                                janelasOpen.Quantidade += 1;
                                MetodosPagamentoAbrirAba = true;
                                break;
                            case MessageBoxResult.No:
                                Tab.SelectedItem = Tab.Items.OfType<TabItem>().First(n => n.Tag.Equals("GraficMetodosPagamento"));
                                MetodosPagamentoAbrirAba = false;
                                return;
                        }
                    }
                    else
                    {
                        janelasOpen.Quantidade += 1;
                        MetodosPagamentoAbrirAba = true;
                    }
                    break;
                }
            }

            // This point is reached only when no branch returned. The tab is built whether or not
            // a flag was set, so an unknown Tag still gives a closable tab with an empty panel.
            var TabItem = new TabItem();
            var stkpn = new StackPanel();
            stkpn.Orientation = Orientation.Horizontal;
            // The tab's Tag holds the plain screen name; the reselect branches above search for
            // exactly this value.
            TabItem.Tag = Tag;

            // The icon is 16x16 to match the close button; a null ImagemTabAba leaves this space
            // blank.
            var img = new Image { Source = ImagemTabAba, Height = 16, Width = 16 };
            // The title has 5-unit side margins, which separate it from the icon and the close
            // button.
            var txtblk = new TextBlock { Text = TagTittleAba, Margin = new Thickness(5, 0, 5, 0), VerticalAlignment = VerticalAlignment.Center };

            // idTab is a counter kept across calls and raised before use: a call that finds 7
            // numbers this tab 8.
            idTab++;

            // Example: Tag CadCliente with idTab 8 gives the name CadCliente_8. WPF requires Name
            // to be a valid identifier, which these letter-only tags joined by an underscore and a
            // number satisfy.
            TabItem.Name = Tag + "_" + idTab.ToString();

            // Loads the close icon from the Icons assembly for the header button.
            var myBitmap = new BitmapImage(new Uri("/Icons;component/Imagens_16x16/delete_x_16x16cz.png", UriKind.RelativeOrAbsolute));
            
            // The close button has a transparent border and background, so only its icon shows.
            // Its Tag uses a hyphen, for example CadCliente-8, unlike the tab Name's underscore.
            // This button is the sender that the Click handler wired at the end receives.
            var btn = new Button
            {
                Width = 16,
                Height = 16,
                Cursor = Cursors.Hand,
                BorderBrush = Brushes.Transparent,
                Background = Brushes.Transparent,
                ToolTip = "Fechar Aba",
                Tag = Tag + "-" + idTab.ToString(),
                Content = new Image { Source = myBitmap, VerticalAlignment = VerticalAlignment.Center }
            };

            // The header shows, left to right, the icon, the title and the close button.
            stkpn.Children.Add(img);
            stkpn.Children.Add(txtblk);
            stkpn.Children.Add(btn);
            TabItem.Header = stkpn;

            // This placeholder is replaced below when a flag is set, and stays when no branch
            // matched.
            TabItem.Content = new StackPanel();
            // The tab joins Tab.Items before its screen exists, so it is already in the control
            // when the screen content moves in and the tab is selected.
            Tab.Items.Add(TabItem);

            // Each block below creates a new screen window with this window as Owner, moves that
            // window's Content into the tab, then shows and selects the tab. The window object
            // goes into a MainWindow field that each new copy overwrites, so the field refers only
            // to the latest copy. At most one block runs per call.
            if (CadFornAbrirAba == true)
            {
                CadFornAbrirAba = false;
                // cad_clifor serves five tags, and each passes a different one-letter code to
                // _myTag before its content is taken; this one passes F and is kept in
                // CadFornecedor.
                CadFornecedor = new cad_clifor { Owner = this };
                CadFornecedor._myTag("F");
                TabItem.Content = CadFornecedor.Content;
                TabItem.Visibility = Visibility.Visible;
                TabItem.IsSelected = true;
            }

            // Cliente copy of cad_clifor, set up with C and kept in CadCliente.
            if (CadCliAbrirAba == true)
            {
                CadCliAbrirAba = false;
                CadCliente = new cad_clifor { Owner = this };
                CadCliente._myTag("C");
                TabItem.Content = CadCliente.Content;
                TabItem.Visibility = Visibility.Visible;
                TabItem.IsSelected = true;
            }

            // Transportador copy of cad_clifor, code T, kept in CadTransportador.
            if (CadTranspAbrirAba == true)
            {
                CadTranspAbrirAba = false;
                CadTransportador = new cad_clifor { Owner = this };
                CadTransportador._myTag("T");
                TabItem.Content = CadTransportador.Content;
                TabItem.Visibility = Visibility.Visible;
                TabItem.IsSelected = true;
            }

            // Representante copy of cad_clifor, code R, kept in CadRepresentante.
            if (CadRepreAbrirAba == true)
            {
                CadRepreAbrirAba = false;
                CadRepresentante = new cad_clifor { Owner = this };
                CadRepresentante._myTag("R");
                TabItem.Content = CadRepresentante.Content;
                TabItem.Visibility = Visibility.Visible;
                TabItem.IsSelected = true;
            }

            // Funcionario copy, code E; this is the last use of cad_clifor.
            if (CadFuncAbrirAba == true)
            {
                CadFuncAbrirAba = false;
                CadFuncionario = new cad_clifor { Owner = this };
                CadFuncionario._myTag("E");
                TabItem.Content = CadFuncionario.Content;
                TabItem.Visibility = Visibility.Visible;
                TabItem.IsSelected = true;
            }

            // Cad_GrupoProduto needs no setup before its content moves into the tab.
            if (GrupoProdAbrrirAba == true)
            {
                GrupoProdAbrrirAba = false;
                CadGrupoProduto = new Cad_GrupoProduto { Owner = this };
                TabItem.Content = CadGrupoProduto.Content;
                TabItem.Visibility = Visibility.Visible;
                TabItem.IsSelected = true;
            }

            // Tabela_Produto's ButtonOpenMenu is made visible before its content is taken, so the
            // button appears inside the tab.
            if (TabelaProdAbrrirAba == true)
            {
                TabelaProdAbrrirAba = false;
                TabelaDeProduto = new Tabela_Produto { Owner = this };
                TabelaDeProduto.ButtonOpenMenu.Visibility = Visibility.Visible;
                TabItem.Content = TabelaDeProduto.Content;
                TabItem.Visibility = Visibility.Visible;
                TabItem.IsSelected = true;
            }

            // cadNFe, which the branch above lets open only while its count is 0.
            if (CadastroNFeAbrirAba == true)
            {
                CadastroNFeAbrirAba = false;
                CadastroNFe = new cadNFe { Owner = this };
                TabItem.Content = CadastroNFe.Content;
                TabItem.Visibility = Visibility.Visible;
                TabItem.IsSelected = true;
            }

            // estrutura_produto2 is the class created for the EstruturaProduto tag.
            if (EstruturaProdutoAbrirAba == true)
            {
                EstruturaProdutoAbrirAba = false;
                EstruturaProduto = new estrutura_produto2 { Owner = this };
                TabItem.Content = EstruturaProduto.Content;
                TabItem.Visibility = Visibility.Visible;
                TabItem.IsSelected = true;
            }

            // ContasReceber is given myTag("REC") before its content is taken; the ContasPagar
            // block creates the same class with PAG.
            if (ContasRecAbrirAba == true)
            {
                EstruturaProdutoAbrirAba = false;
                contas_receber = new ContasReceber { Owner = this };
                contas_receber.myTag("REC");
                TabItem.Content = contas_receber.Content;
                TabItem.Visibility = Visibility.Visible;
                TabItem.IsSelected = true;
            }

            // BancoCadastro is kept in cad_bancos.
            if (CadBancAbrirAba == true)
            {
                CadBancAbrirAba = false;
                cad_bancos = new BancoCadastro { Owner = this };
                TabItem.Content = cad_bancos.Content;
                TabItem.Visibility = Visibility.Visible;
                TabItem.IsSelected = true;
            }

            // The second use of ContasReceber, set up with PAG and kept in the separate
            // contas_pagar field, so a REC copy and a PAG copy can be open side by side.
            if (ContaPagAbrirAba == true)
            {
                ContaPagAbrirAba = false;
                contas_pagar = new ContasReceber { Owner = this };
                contas_pagar.myTag("PAG");
                TabItem.Content = contas_pagar.Content;
                TabItem.Visibility = Visibility.Visible;
                TabItem.IsSelected = true;
            }

            // ImportNFe is kept in importnfe.
            if (ImportNFeAbrirAba == true)
            {
                ImportNFeAbrirAba = false;
                importnfe = new ImportNFe { Owner = this };
                TabItem.Content = importnfe.Content;
                TabItem.Visibility = Visibility.Visible;
                TabItem.IsSelected = true;
            }

            // OrdemCompra is kept in ordem_compra.
            if (OrdCompraAbrirAba == true)
            {
                OrdCompraAbrirAba = false;
                ordem_compra = new OrdemCompra { Owner = this };
                TabItem.Content = ordem_compra.Content;
                TabItem.Visibility = Visibility.Visible;
                TabItem.IsSelected = true;
            }

            // OrcamentoPedido is kept in orcamento_pedido; the branch above lets this block run
            // only while the count is 0.
            if (OrcaPedidoAbrirAba == true)
            {
                OrcaPedidoAbrirAba = false;
                orcamento_pedido = new OrcamentoPedido { Owner = this };
                TabItem.Content = orcamento_pedido.Content;
                TabItem.Visibility = Visibility.Visible;
                TabItem.IsSelected = true;
            }

            // OrcamentoServico is kept in orcamento_servico.
            if (OrcaServicoAbrirAba == true)
            {
                OrcaServicoAbrirAba = false;
                orcamento_servico = new OrcamentoServico { Owner = this };
                TabItem.Content = orcamento_servico.Content;
                TabItem.Visibility = Visibility.Visible;
                TabItem.IsSelected = true;
            }

            // OrdemProducao, another screen that the branch above opens only at count 0.
            if (OrdProducaoAbrirAba == true)
            {
                OrdProducaoAbrirAba = false;
                ordem_producao = new OrdemProducao { Owner = this };
                TabItem.Content = ordem_producao.Content;
                TabItem.Visibility = Visibility.Visible;
                TabItem.IsSelected = true;
            }

            // cad_cnae is kept in cadcnae.
            if (CadCnaeAbrirAba == true)
            {
                CadCnaeAbrirAba = false;
                cadcnae = new cad_cnae { Owner = this };
                TabItem.Content = cadcnae.Content;
                TabItem.Visibility = Visibility.Visible;
                TabItem.IsSelected = true;
            }

            // Projecoes is kept in projecoes.
            if (projecoesAbirAba == true)
            {
                projecoesAbirAba = false;
                projecoes = new Projecoes { Owner = this };
                TabItem.Content = projecoes.Content;
                TabItem.Visibility = Visibility.Visible;
                TabItem.IsSelected = true;
            }

            // graficFluxoCaixa is kept in fluxoCaixa.
            if (FluxoCaixaAbirAba == true)
            {
                FluxoCaixaAbirAba = false;
                fluxoCaixa = new graficFluxoCaixa { Owner = this };
                TabItem.Content = fluxoCaixa.Content;
                TabItem.Visibility = Visibility.Visible;
                TabItem.IsSelected = true;
            }

            // graficContasContabeis is kept in a field named gContasContabeis, the same text as
            // its tag.
            if (ContasContabeisAbrirAba == true)
            {
                ContasContabeisAbrirAba = false;
                gContasContabeis = new graficContasContabeis { Owner = this };
                TabItem.Content = gContasContabeis.Content;
                TabItem.Visibility = Visibility.Visible;
                TabItem.IsSelected = true;
            }

            // banco_movimentos is kept in bancoMovimentos.
            if (MovBancariosAbirAba == true)
            {
                MovBancariosAbirAba = false;
                bancoMovimentos = new banco_movimentos { Owner = this };
                TabItem.Content = bancoMovimentos.Content;
                TabItem.Visibility = Visibility.Visible;
                TabItem.IsSelected = true;
            }

            // graficComprasFaturamento is kept in ComprasFaturamento.
            if (ComprasFatAbirAba == true)
            {
                ComprasFatAbirAba = false;
                ComprasFaturamento = new graficComprasFaturamento { Owner = this };
                TabItem.Content = ComprasFaturamento.Content;
                TabItem.Visibility = Visibility.Visible;
                TabItem.IsSelected = true;
            }

            // pcp_RoteiroProducao is kept in RoteiroDeProducao.
            if (RoteiroProdAbirAba == true)
            {
                RoteiroProdAbirAba = false;
                RoteiroDeProducao = new pcp_RoteiroProducao { Owner = this };
                TabItem.Content = RoteiroDeProducao.Content;
                TabItem.Visibility = Visibility.Visible;
                TabItem.IsSelected = true;
            }

            // cad_ncm_ipi_cest is kept in ncm_ipi_cest.
            if (CadNcmIpiAbirAba == true)
            {
                CadNcmIpiAbirAba = false;
                ncm_ipi_cest = new cad_ncm_ipi_cest { Owner = this };
                TabItem.Content = ncm_ipi_cest.Content;
                TabItem.Visibility = Visibility.Visible;
                TabItem.IsSelected = true;
            }

            // CadNFSe is qualified with its NFSe namespace and, like cadNFe, opens only at count
            // 0.
            if (CadNfsAbirAba == true)
            {
                CadNfsAbirAba = false;
                Cadnfs = new NFSe.CadNFSe { Owner = this };
                TabItem.Content = Cadnfs.Content;
                TabItem.Visibility = Visibility.Visible;
                TabItem.IsSelected = true;
            }

            // hist_mov_estoque is kept in HistMovEstoq.
            if (HistMovEstoqAbirAba == true)
            {
                HistMovEstoqAbirAba = false;
                HistMovEstoq = new hist_mov_estoque { Owner = this };
                TabItem.Content = HistMovEstoq.Content;
                TabItem.Visibility = Visibility.Visible;
                TabItem.IsSelected = true;
            }

            // desp_X_receita is kept in gDespReceita.
            if (DespReceitaAbirAba == true)
            {
                DespReceitaAbirAba = false;
                gDespReceita = new desp_X_receita { Owner = this };
                TabItem.Content = gDespReceita.Content;
                TabItem.Visibility = Visibility.Visible;
                TabItem.IsSelected = true;
            }

            // cad_estoque_reservado is kept in CadEstoqReserv.
            if (CadEstoqReservAbirAba == true)
            {
                CadEstoqReservAbirAba = false;
                CadEstoqReserv = new cad_estoque_reservado { Owner = this };
                TabItem.Content = CadEstoqReserv.Content;
                TabItem.Visibility = Visibility.Visible;
                TabItem.IsSelected = true;
            }

            // graficCliParticipacao is kept in gCliParticipacao.
            if (CadClienteParticipAbirAba == true)
            {
                CadClienteParticipAbirAba = false;
                gCliParticipacao = new graficCliParticipacao { Owner = this };
                TabItem.Content = gCliParticipacao.Content;
                TabItem.Visibility = Visibility.Visible;
                TabItem.IsSelected = true;
            }

            // ProdutoDoCliente is kept in produto_do_cliente.
            if (ProdCliAbirAba == true)
            {
                ProdCliAbirAba = false;
                produto_do_cliente = new ProdutoDoCliente { Owner = this };
                TabItem.Content = produto_do_cliente.Content;
                TabItem.Visibility = Visibility.Visible;
                TabItem.IsSelected = true;
            }

            // PDV_Telas.FechamentosDeCaixa, fully qualified, is kept in Fechamentos_De_Caixa.
            if (FechamentoscaixaAbirAba == true)
            {
                FechamentoscaixaAbirAba = false;
                Fechamentos_De_Caixa = new EvreVik.PDV_Telas.FechamentosDeCaixa { Owner = this };
                TabItem.Content = Fechamentos_De_Caixa.Content;
                TabItem.Visibility = Visibility.Visible;
                TabItem.IsSelected = true;
            }

            // Promocoes is kept in PromocoesEmail.
            if (PromocoesAbirAba == true)
            {
                PromocoesAbirAba = false;
                PromocoesEmail = new Promocoes { Owner = this };
                TabItem.Content = PromocoesEmail.Content;
                TabItem.Visibility = Visibility.Visible;
                TabItem.IsSelected = true;
            }

            // PetCadastroGeral is kept in CadastroPet.
            if (PetCadGeralAbirAba == true)
            {
                PetCadGeralAbirAba = false;
                CadastroPet = new PetCadastroGeral { Owner = this };
                TabItem.Content = CadastroPet.Content;
                TabItem.Visibility = Visibility.Visible;
                TabItem.IsSelected = true;
            }

            // PetEnvioNotificacao is kept in PetNotificacao.
            if (PetEnvioNotifAbirAba == true)
            {
                PetEnvioNotifAbirAba = false;
                PetNotificacao = new PetEnvioNotificacao { Owner = this };
                TabItem.Content = PetNotificacao.Content;
                TabItem.Visibility = Visibility.Visible;
                TabItem.IsSelected = true;
            }

            // graficProdMaisVendido is kept in gProdMaisVendido.
            if (graficprodutomaisvendidoAbrirAba == true)
            {
                graficprodutomaisvendidoAbrirAba = false;
                gProdMaisVendido = new graficProdMaisVendido { Owner = this };
                TabItem.Content = gProdMaisVendido.Content;
                TabItem.Visibility = Visibility.Visible;
                TabItem.IsSelected = true;
            }

            // Graficos.graficGrupoParticipFaturamento, fully qualified, is kept in
            // gGrupoParticipFaturamento.
            if (graficGrupoParticipFatAbrirAba == true)
            {
                graficGrupoParticipFatAbrirAba = false;
                gGrupoParticipFaturamento = new EvreVik.Graficos.graficGrupoParticipFaturamento { Owner = this };
                TabItem.Content = gGrupoParticipFaturamento.Content;
                TabItem.Visibility = Visibility.Visible;
                TabItem.IsSelected = true;
            }

            // ProdutosVendidos is kept in produtos_vendidos.
            if (graficProdutosVendidosAbrirAba == true)
            {
                graficProdutosVendidosAbrirAba = false;
                produtos_vendidos = new ProdutosVendidos { Owner = this };
                TabItem.Content = produtos_vendidos.Content;
                TabItem.Visibility = Visibility.Visible;
                TabItem.IsSelected = true;
            }

            // Graficos.VendasTicketMedio is kept in gVendasTicketMedio.
            if (graficTicketMedioAbrirAba == true)
            {
                graficTicketMedioAbrirAba = false;
                gVendasTicketMedio = new EvreVik.Graficos.VendasTicketMedio { Owner = this };
                TabItem.Content = gVendasTicketMedio.Content;
                TabItem.Visibility = Visibility.Visible;
                TabItem.IsSelected = true;
            }

            // EstoqueTerceiros is kept in estoque_terceiros.
            if (EstoqueTerceiroAbrirAba == true)
            {
                EstoqueTerceiroAbrirAba = false;
                estoque_terceiros = new EstoqueTerceiros { Owner = this };
                TabItem.Content = estoque_terceiros.Content;
                TabItem.Visibility = Visibility.Visible;
                TabItem.IsSelected = true;
            }

            // ProdutoRastreabilidade is the only block that does extra work depending on how the
            // call arrived.
            if (ProdutoRastreabilidadeAbrirAba == true)
            {
                ProdutoRastreabilidadeAbrirAba = false;
                ProdRastro = new EvreVik.ProdutoRastreabilidade { Owner = this };
                TabItem.Content = ProdRastro.Content;
                TabItem.Visibility = Visibility.Visible;
                TabItem.IsSelected = true;
                // A null sender means the request did not come from a ribbon control. In that case
                // the screen's start date is set to DataVct, and then BuscaInformacoes runs at
                // once. By then the content is already in the selected tab.
                if(sender == null)
                {
                    ProdRastro.cbxDtInicial.SelectedDate = DataVct;
                    ProdRastro.BuscaInformacoes();
                }
            }

            // graficFaturamentoDiario is kept in gFaturamentoDiario.
            if (FaturamentoDiarioAbrirAba == true)
            {
                FaturamentoDiarioAbrirAba = false;
                gFaturamentoDiario = new graficFaturamentoDiario { Owner = this };
                TabItem.Content = gFaturamentoDiario.Content;
                TabItem.Visibility = Visibility.Visible;
                TabItem.IsSelected = true;
            }

            // OutsourcingPrint is kept in Outsourcing.
            if (OutSourcingAbrirAba == true)
            {
                OutSourcingAbrirAba = false;
                Outsourcing = new OutsourcingPrint { Owner = this };
                TabItem.Content = Outsourcing.Content;
                TabItem.Visibility = Visibility.Visible;
                TabItem.IsSelected = true;
            }

            // ProdutoHistoricoCliente is kept in ProdHistCli.
            if (ProdutoHistoricoAbrirAba == true)
            {
                ProdutoHistoricoAbrirAba = false;
                ProdHistCli = new ProdutoHistoricoCliente { Owner = this };
                TabItem.Content = ProdHistCli.Content;
                TabItem.Visibility = Visibility.Visible;
                TabItem.IsSelected = true;
            }

            // Graficos.GraficMetodosPagamento is kept in gMetodosPagamento; this is the last
            // screen block.
            if (MetodosPagamentoAbrirAba == true)
            {
                MetodosPagamentoAbrirAba = false;
                gMetodosPagamento = new EvreVik.Graficos.GraficMetodosPagamento { Owner = this };
                TabItem.Content = gMetodosPagamento.Content;
                TabItem.Visibility = Visibility.Visible;
                TabItem.IsSelected = true;
            }

            // The close, hover-in and hover-out handlers are wired last, on every tab built,
            // including a tab left with the placeholder panel.
            btn.Click += MyButtonFecharAba;
            btn.MouseEnter += myMouseEnter;
            btn.MouseLeave += myMouseLeave;
            // Shows the tab control, which now holds at least the tab just added.
            Tab.Visibility = Visibility.Visible;
        }
    }
}
