/*
 * Closes document tabs in the main window and keeps a per-kind count of open tabs in myJanelas,
 * and its click handlers open new tabs through NovaAba. A close button carries a tag of the form
 * key-suffix. MyButtonFecharAba removes the TabItem whose Name, with underscores turned into
 * hyphens, equals that tag, and decrements idTab. It then finds the myJanelas entry whose
 * NomeJanela equals the key. That entry's Quantidade is lowered by one, or, once it is at most
 * one, set to zero and the field tied to that key is closed. The mouse enter and leave handlers
 * swap the close button's icon.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using SharedVariables;

namespace EvreVik
{
    /// <summary>
    /// Lógica interna para MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Handles a click on a tab's close button, where sender is the Button whose Tag holds the
        /// tab key. The steps run in a fixed order: remove the matching TabItem, decrement idTab,
        /// reset all counters if no tab is left, then adjust the counter of the key's own kind and
        /// close its field when that count reaches zero.
        /// </summary>
        void MyButtonFecharAba(object sender, EventArgs e)         {

            // This branch is taken only when Tab holds no items at click time, and it makes the
            // wallpaper grid visible.
            if (Tab.Items.Count == 0 )
            {
                GridWallPaper.Visibility = Visibility.Visible;
                Tab.Items.RemoveAt(0);
            }

            else
            {
                // The cast throws InvalidCastException if sender is anything but a Button, so this
                // handler only suits Button close controls.
                Button btn = (Button)sender;
                // Splitting on '-' leaves the kind key in element 0. A tag such as "CadCliente-3"
                // yields "CadCliente", and a tag with no hyphen yields the whole tag. Only element
                // 0 is read below.
                string[] NomeJanela = btn.Tag.ToString().Split('-');

                // Each TabItem that FindVisualChildren returns for Tab is tested, so the tab is
                // found by its name rather than by its relation to the clicked button.
                foreach (TabItem item in FindVisualChildren<TabItem>(Tab))
                {
                    // Item names use underscores where the tag uses hyphens, because a WPF element
                    // Name must be a valid identifier and cannot hold '-'. For example, Name
                    // "CadCliente_3" becomes "CadCliente-3" and matches Tag "CadCliente-3".
                    string RemoveCaracter = item.Name.Replace("_", "-");

                    // Tag is typed as object, so Equals dispatches to the string's own override
                    // when the tag is a string and compares content ordinally and
                    // case-sensitively. A tag that is not a string never equals the name.
                    if ((btn.Tag.Equals(RemoveCaracter)))
                    {
                        Tab.Items.Remove(item);
                    }
                }

                // idTab is lowered by one per close click, independent of how many items the loop
                // removed.
                idTab--;

                // When the last tab is gone, the tab control is collapsed so the wallpaper shows,
                // and every counter in myJanelas is zeroed. This runs before the per-kind step
                // below, which still closes the key's own field. Trace: with a last tab of kind
                // CadCliente at Quantidade 1, the reset sets it to 0, and the CadCliente branch
                // then sees 0 <= 1 and calls Close. Fields of other kinds only have their counters
                // zeroed here.
                if (Tab.Items.Count == 0)
                {
                    Tab.Visibility = Visibility.Collapsed;
                    GridWallPaper.Visibility = Visibility.Visible;

                    foreach (ListJanelasAbertas itemJanela in myJanelas)
                    {
                        itemJanela.Quantidade = 0;
                    }
                }

                // Dispatch on the kind key. Each branch scans myJanelas for the first entry whose
                // NomeJanela equals the key and stops there with break. At Quantidade 1 or less,
                // the entry is set to zero and the field tied to that key is closed. Above one, it
                // is only decremented, for example 3 becomes 2 and the field stays open. Entries
                // with other names pass both conditions by, and a key with no entry changes
                // nothing.
                if (NomeJanela[0].Equals("CadFornecedor"))
                {
                    // Key CadFornecedor pairs with the CadFornecedor field and is opened by
                    // rbCadFornecedor_Click with the same literal.
                    foreach (ListJanelasAbertas itemLista in myJanelas)
                    {
                        // The close test is checked before the decrement arm, so a count of 1
                        // closes the field instead of dropping to 0 with it left open. A count
                        // already at 0 after the reset above also closes.
                        if (itemLista.NomeJanela.Equals("CadFornecedor") && itemLista.Quantidade <= 1)
                        {
                            itemLista.Quantidade = 0;
                            CadFornecedor.Close();
                            break;
                        }
                        else if (itemLista.NomeJanela.Equals("CadFornecedor"))
                        {
                            itemLista.Quantidade--;
                            break;
                        }
                    }
                }
                else if (NomeJanela[0].Equals("CadCliente"))
                {
                    // Key CadCliente closes the CadCliente field, and rbCadCliente_Click opens
                    // tabs of this kind with the same literal.
                    foreach (ListJanelasAbertas itemLista in myJanelas)
                    {
                        if (itemLista.NomeJanela.Equals("CadCliente") && itemLista.Quantidade <= 1)
                        {
                            itemLista.Quantidade = 0;
                            CadCliente.Close();
                            break;
                        }
                        else if (itemLista.NomeJanela.Equals("CadCliente"))
                        {
                            itemLista.Quantidade--;
                            break;
                        }
                    }
                }
                else if (NomeJanela[0].Equals("CadTransportador"))
                {
                    // Key CadTransportador closes the CadTransportador field, following the same
                    // count-then-close rule as the branches above.
                    foreach (ListJanelasAbertas itemLista in myJanelas)
                    {
                        if (itemLista.NomeJanela.Equals("CadTransportador") && itemLista.Quantidade <= 1)
                        {
                            itemLista.Quantidade = 0;
                            CadTransportador.Close();
                            break;
                        }
                        else if (itemLista.NomeJanela.Equals("CadTransportador"))
                        {
                            itemLista.Quantidade--;
                            break;
                        }
                    }
                }
                else if (NomeJanela[0].Equals("CadRepresentante"))
                {
                    // Key CadRepresentante closes the CadRepresentante field and is opened by
                    // RbCadRepresentante_Click under the same literal.
                    foreach (ListJanelasAbertas itemLista in myJanelas)
                    {
                        if (itemLista.NomeJanela.Equals("CadRepresentante") && itemLista.Quantidade <= 1)
                        {
                            itemLista.Quantidade = 0;
                            CadRepresentante.Close();
                            break;
                        }
                        else if (itemLista.NomeJanela.Equals("CadRepresentante"))
                        {
                            itemLista.Quantidade--;
                            break;
                        }
                    }
                }
                else if (NomeJanela[0].Equals("CadFuncionario"))
                {
                    // Key CadFuncionario is singular, exactly as rbCadFuncionarios_Click passes
                    // it, and it closes the CadFuncionario field.
                    foreach (ListJanelasAbertas itemLista in myJanelas)
                    {
                        if (itemLista.NomeJanela.Equals("CadFuncionario") && itemLista.Quantidade <= 1)
                        {
                            itemLista.Quantidade = 0;
                            CadFuncionario.Close();
                            break;
                        }
                        else if (itemLista.NomeJanela.Equals("CadFuncionario"))
                        {
                            itemLista.Quantidade--;
                            break;
                        }
                    }
                }
                else if (NomeJanela[0].Equals("GrupoProduto"))
                {
                    // The key GrupoProduto maps to the CadGrupoProduto field, so the key and the
                    // field name differ here.
                    foreach (ListJanelasAbertas itemLista in myJanelas)
                    {
                        if (itemLista.NomeJanela.Equals("GrupoProduto") && itemLista.Quantidade <= 1)
                        {
                            itemLista.Quantidade = 0;
                            CadGrupoProduto.Close();
                            break;
                        }
                        else if (itemLista.NomeJanela.Equals("GrupoProduto"))
                        {
                            itemLista.Quantidade--;
                            break;
                        }
                    }
                }
                else if (NomeJanela[0].Equals("TabelaDeProduto"))
                {
                    // Key TabelaDeProduto closes the TabelaDeProduto field and is opened by
                    // rbTabelaDeProduto_Click.
                    foreach (ListJanelasAbertas itemLista in myJanelas)
                    {
                        if (itemLista.NomeJanela.Equals("TabelaDeProduto") && itemLista.Quantidade <= 1)
                        {
                            itemLista.Quantidade = 0;
                            TabelaDeProduto.Close();
                            break;
                        }
                        else if (itemLista.NomeJanela.Equals("TabelaDeProduto"))
                        {
                            itemLista.Quantidade--;
                            break;
                        }
                    }
                }
                else if (NomeJanela[0].Equals("CadastroNFe"))
                {
                    // Key CadastroNFe closes the CadastroNFe field. rbCadNFe_Click opens this kind
                    // after its TipoVersao check.
                    foreach (ListJanelasAbertas itemLista in myJanelas)
                    {
                        if (itemLista.NomeJanela.Equals("CadastroNFe") && itemLista.Quantidade <= 1)
                        {
                            itemLista.Quantidade = 0;
                            CadastroNFe.Close();
                            break;
                        }
                        else if (itemLista.NomeJanela.Equals("CadastroNFe"))
                        {
                            itemLista.Quantidade--;
                            break;
                        }
                    }
                }
                else if (NomeJanela[0].Equals("EstruturaProduto"))
                {
                    // Key EstruturaProduto, opened by rbEstruProd_Click, closes the
                    // EstruturaProduto field.
                    foreach (ListJanelasAbertas itemLista in myJanelas)
                    {
                        if (itemLista.NomeJanela.Equals("EstruturaProduto") && itemLista.Quantidade <= 1)
                        {
                            itemLista.Quantidade = 0;
                            EstruturaProduto.Close();
                            break;
                        }
                        else if (itemLista.NomeJanela.Equals("EstruturaProduto"))
                        {
                            itemLista.Quantidade--;
                            break;
                        }
                    }
                }
                else if (NomeJanela[0].Equals("ContasReceber"))
                {
                    // Key ContasReceber is opened by VendasReceber_Click and closes the
                    // contas_receber field.
                    foreach (ListJanelasAbertas itemLista in myJanelas)
                    {
                        if (itemLista.NomeJanela.Equals("ContasReceber") && itemLista.Quantidade <= 1)
                        {
                            itemLista.Quantidade = 0;
                            contas_receber.Close();
                            break;
                        }
                        else if (itemLista.NomeJanela.Equals("ContasReceber"))
                        {
                            itemLista.Quantidade--;
                            break;
                        }
                    }
                }
                else if (NomeJanela[0].Equals("CadastroBancos"))
                {
                    // Key CadastroBancos, opened by Bancos_Click, closes the cad_bancos field.
                    foreach (ListJanelasAbertas itemLista in myJanelas)
                    {
                        if (itemLista.NomeJanela.Equals("CadastroBancos") && itemLista.Quantidade <= 1)
                        {
                            itemLista.Quantidade = 0;
                            cad_bancos.Close();
                            break;
                        }
                        else if (itemLista.NomeJanela.Equals("CadastroBancos"))
                        {
                            itemLista.Quantidade--;
                            break;
                        }
                    }
                }
                else if (NomeJanela[0].Equals("ContasPagar"))
                {
                    // Key ContasPagar, opened by ContasPagar_Click, closes the contas_pagar field.
                    foreach (ListJanelasAbertas itemLista in myJanelas)
                    {
                        if (itemLista.NomeJanela.Equals("ContasPagar") && itemLista.Quantidade <= 1)
                        {
                            itemLista.Quantidade = 0;
                            contas_pagar.Close();
                            break;
                        }
                        else if (itemLista.NomeJanela.Equals("ContasPagar"))
                        {
                            itemLista.Quantidade--;
                            break;
                        }
                    }
                }
                else if (NomeJanela[0].Equals("ImportNfe"))
                {
                    // Key ImportNfe, sent by rbImpNFe_Click, closes importnfe. The comparison is
                    // case-sensitive, so a tag prefix of "ImportNFe" would match no branch.
                    foreach (ListJanelasAbertas itemLista in myJanelas)
                    {
                        if (itemLista.NomeJanela.Equals("ImportNfe") && itemLista.Quantidade <= 1)
                        {
                            itemLista.Quantidade = 0;
                            importnfe.Close();
                            break;
                        }
                        else if (itemLista.NomeJanela.Equals("ImportNfe"))
                        {
                            itemLista.Quantidade--;
                            break;
                        }
                    }
                }
                else if (NomeJanela[0].Equals("OrdemCompra"))
                {
                    // Key OrdemCompra, opened by rbOrdemCompra_Click, closes the ordem_compra
                    // field.
                    foreach (ListJanelasAbertas itemLista in myJanelas)
                    {
                        if (itemLista.NomeJanela.Equals("OrdemCompra") && itemLista.Quantidade <= 1)
                        {
                            itemLista.Quantidade = 0;
                            ordem_compra.Close();
                            break;
                        }
                        else if (itemLista.NomeJanela.Equals("OrdemCompra"))
                        {
                            itemLista.Quantidade--;
                            break;
                        }
                    }
                }
                else if (NomeJanela[0].Equals("OrcamentoPedido"))
                {
                    // Key OrcamentoPedido, opened by rbCadOrcamentoPedido_Click, closes the
                    // orcamento_pedido field.
                    foreach (ListJanelasAbertas itemLista in myJanelas)
                    {
                        if (itemLista.NomeJanela.Equals("OrcamentoPedido") && itemLista.Quantidade <= 1)
                        {
                            itemLista.Quantidade = 0;
                            orcamento_pedido.Close();
                            break;
                        }
                        else if (itemLista.NomeJanela.Equals("OrcamentoPedido"))
                        {
                            itemLista.Quantidade--;
                            break;
                        }
                    }
                }
                else if (NomeJanela[0].Equals("OrcamentoServico"))
                {
                    // Key OrcamentoServico, opened by rbCadOrcamentoServico_Click, closes the
                    // orcamento_servico field.
                    foreach (ListJanelasAbertas itemLista in myJanelas)
                    {
                        if (itemLista.NomeJanela.Equals("OrcamentoServico") && itemLista.Quantidade <= 1)
                        {
                            itemLista.Quantidade = 0;
                            orcamento_servico.Close();
                            break;
                        }
                        else if (itemLista.NomeJanela.Equals("OrcamentoServico"))
                        {
                            itemLista.Quantidade--;
                            break;
                        }
                    }
                }
                else if (NomeJanela[0].Equals("OrdemProducao"))
                {
                    // Key OrdemProducao, opened by rbOrdemProducao_Click, closes the
                    // ordem_producao field.
                    foreach (ListJanelasAbertas itemLista in myJanelas)
                    {
                        if (itemLista.NomeJanela.Equals("OrdemProducao") && itemLista.Quantidade <= 1)
                        {
                            itemLista.Quantidade = 0;
                            ordem_producao.Close();
                            break;
                        }
                        else if (itemLista.NomeJanela.Equals("OrdemProducao"))
                        {
                            itemLista.Quantidade--;
                            break;
                        }
                    }
                }
                else if (NomeJanela[0].Equals("CadCnae"))
                {
                    // Key CadCnae, from rbCadCNAE_Click, closes cadcnae. Only the literal's casing
                    // matters for the match, not the handler name.
                    foreach (ListJanelasAbertas itemLista in myJanelas)
                    {
                        if (itemLista.NomeJanela.Equals("CadCnae") && itemLista.Quantidade <= 1)
                        {
                            itemLista.Quantidade = 0;
                            cadcnae.Close();
                            break;
                        }
                        else if (itemLista.NomeJanela.Equals("CadCnae"))
                        {
                            itemLista.Quantidade--;
                            break;
                        }
                    }
                }
                else if (NomeJanela[0].Equals("Projecao"))
                {
                    // Key Projecao, opened by Projecao_Click, closes the projecoes field.
                    foreach (ListJanelasAbertas itemLista in myJanelas)
                    {
                        if (itemLista.NomeJanela.Equals("Projecao") && itemLista.Quantidade <= 1)
                        {
                            itemLista.Quantidade = 0;
                            projecoes.Close();
                            break;
                        } 
                        else if (itemLista.NomeJanela.Equals("Projecao"))
                        {
                            itemLista.Quantidade--;
                            break;
                        }
                    }
                }
                else if (NomeJanela[0].Equals("fluxoCaixa"))
                {
                    // Key fluxoCaixa starts with a lower-case letter, exactly as FluxoCaixa_Click
                    // passes it, and closes the field of the same name.
                    foreach (ListJanelasAbertas itemLista in myJanelas)
                    {
                        if (itemLista.NomeJanela.Equals("fluxoCaixa") && itemLista.Quantidade <= 1)
                        {
                            itemLista.Quantidade = 0;
                            fluxoCaixa.Close();
                            break;
                        }
                        else if (itemLista.NomeJanela.Equals("fluxoCaixa"))
                        {
                            itemLista.Quantidade--;
                            break;
                        }
                    }
                }
                else if (NomeJanela[0].Equals("gContasContabeis"))
                {
                    // Key gContasContabeis, from btnGrafContaContabil_Click, closes the field of
                    // the same name.
                    foreach (ListJanelasAbertas itemLista in myJanelas)
                    {
                        if (itemLista.NomeJanela.Equals("gContasContabeis") && itemLista.Quantidade <= 1)
                        {
                            itemLista.Quantidade = 0;
                            gContasContabeis.Close();
                            break;
                        }
                        else if (itemLista.NomeJanela.Equals("gContasContabeis"))
                        {
                            itemLista.Quantidade--;
                            break;
                        }
                    }
                }
                else if (NomeJanela[0].Equals("movimentosBancarios"))
                {
                    // Key movimentosBancarios, from BancoMovimentos_Click, closes the
                    // bancoMovimentos field.
                    foreach (ListJanelasAbertas itemLista in myJanelas)
                    {
                        if (itemLista.NomeJanela.Equals("movimentosBancarios") && itemLista.Quantidade <= 1)
                        {
                            itemLista.Quantidade = 0;
                            bancoMovimentos.Close();
                            break;
                        }
                        else if (itemLista.NomeJanela.Equals("movimentosBancarios"))
                        {
                            itemLista.Quantidade--;
                            break;
                        }
                    }
                }
                else if (NomeJanela[0].Equals("ComprasFaturamento"))
                {
                    // Key ComprasFaturamento, from Compras_X_Faturamento_Click, closes the
                    // ComprasFaturamento field.
                    foreach (ListJanelasAbertas itemLista in myJanelas)
                    {
                        if (itemLista.NomeJanela.Equals("ComprasFaturamento") && itemLista.Quantidade <= 1)
                        {
                            itemLista.Quantidade = 0;
                            ComprasFaturamento.Close();
                            break;
                        }
                        else if (itemLista.NomeJanela.Equals("ComprasFaturamento"))
                        {
                            itemLista.Quantidade--;
                            break;
                        }
                    }
                }
                else if (NomeJanela[0].Equals("RoteiroDeProducao"))
                {
                    // Key RoteiroDeProducao, from rbRoteiroProducao_Click, closes the field of the
                    // same name.
                    foreach (ListJanelasAbertas itemLista in myJanelas)
                    {
                        if (itemLista.NomeJanela.Equals("RoteiroDeProducao") && itemLista.Quantidade <= 1)
                        {
                            itemLista.Quantidade = 0;
                            RoteiroDeProducao.Close();
                            break;
                        }
                        else if (itemLista.NomeJanela.Equals("RoteiroDeProducao"))
                        {
                            itemLista.Quantidade--;
                            break;
                        }
                    }
                }
                else if (NomeJanela[0].Equals("CadNcmIpiCest"))
                {
                    // Key CadNcmIpiCest, from RbNCM_Click, closes the ncm_ipi_cest field.
                    foreach (ListJanelasAbertas itemLista in myJanelas)
                    {
                        if (itemLista.NomeJanela.Equals("CadNcmIpiCest") && itemLista.Quantidade <= 1)
                        {
                            itemLista.Quantidade = 0;
                            ncm_ipi_cest.Close();
                            break;
                        }
                        else if (itemLista.NomeJanela.Equals("CadNcmIpiCest"))
                        {
                            itemLista.Quantidade--;
                            break;
                        }
                    }
                }
                else if (NomeJanela[0].Equals("CadNFs"))
                {
                    // Key CadNFs, opened by rbCadNFSe_Click, closes Cadnfs. The key and the field
                    // differ in casing.
                    foreach (ListJanelasAbertas itemLista in myJanelas)
                    {
                        if (itemLista.NomeJanela.Equals("CadNFs") && itemLista.Quantidade <= 1)
                        {
                            itemLista.Quantidade = 0;
                            Cadnfs.Close();
                            break;
                        }
                        else if (itemLista.NomeJanela.Equals("CadNFs"))
                        {
                            itemLista.Quantidade--;
                            break;
                        }
                    }
                }
                else if (NomeJanela[0].Equals("HistMovEstoque"))
                {
                    // Key HistMovEstoque, from rbHistMovEstoq_Click, closes HistMovEstoq, whose
                    // name is shorter than the key.
                    foreach (ListJanelasAbertas itemLista in myJanelas)
                    {
                        if (itemLista.NomeJanela.Equals("HistMovEstoque") && itemLista.Quantidade <= 1)
                        {
                            itemLista.Quantidade = 0;
                            HistMovEstoq.Close();
                            break;
                        }
                        else if (itemLista.NomeJanela.Equals("HistMovEstoque"))
                        {
                            itemLista.Quantidade--;
                            break;
                        }
                    }
                }
                else if (NomeJanela[0].Equals("despXreceita"))
                {
                    // Key despXreceita, from btnDesp_X_Receita_Click, closes the gDespReceita
                    // field.
                    foreach (ListJanelasAbertas itemLista in myJanelas)
                    {
                        if (itemLista.NomeJanela.Equals("despXreceita") && itemLista.Quantidade <= 1)
                        {
                            itemLista.Quantidade = 0;
                            gDespReceita.Close();
                            break;
                        }
                        else if (itemLista.NomeJanela.Equals("despXreceita"))
                        {
                            itemLista.Quantidade--;
                            break;
                        }
                    }
                }
                else if (NomeJanela[0].Equals("CadEstoqReserv"))
                {
                    // Key CadEstoqReserv, from rbCadEstoqReserv_Click, closes the field of the
                    // same name.
                    foreach (ListJanelasAbertas itemLista in myJanelas)
                    {
                        if (itemLista.NomeJanela.Equals("CadEstoqReserv") && itemLista.Quantidade <= 1)
                        {
                            itemLista.Quantidade = 0;
                            CadEstoqReserv.Close();
                            break;
                        }
                        else if (itemLista.NomeJanela.Equals("CadEstoqReserv"))
                        {
                            itemLista.Quantidade--;
                            break;
                        }
                    }
                }
                else if (NomeJanela[0].Equals("gCliParticipacao"))
                {
                    // Key gCliParticipacao, from btnCliParticipacao_Click, closes the field of the
                    // same name.
                    foreach (ListJanelasAbertas itemLista in myJanelas)
                    {
                        if (itemLista.NomeJanela.Equals("gCliParticipacao") && itemLista.Quantidade <= 1)
                        {
                            itemLista.Quantidade = 0;
                            gCliParticipacao.Close();
                            break;
                        }
                        else if (itemLista.NomeJanela.Equals("gCliParticipacao"))
                        {
                            itemLista.Quantidade--;
                            break;
                        }
                    }
                }
                else if (NomeJanela[0].Equals("ProdutoDoCliente"))
                {
                    // Key ProdutoDoCliente closes the produto_do_cliente field.
                    foreach (ListJanelasAbertas itemLista in myJanelas)
                    {
                        if (itemLista.NomeJanela.Equals("ProdutoDoCliente") && itemLista.Quantidade <= 1)
                        {
                            itemLista.Quantidade = 0;
                            produto_do_cliente.Close();
                            break;
                        }
                        else if (itemLista.NomeJanela.Equals("ProdutoDoCliente"))
                        {
                            itemLista.Quantidade--;
                            break;
                        }
                    }
                }
                else if (NomeJanela[0].Equals("FechamentosDeCaixa"))
                {
                    // Key FechamentosDeCaixa closes the Fechamentos_De_Caixa field.
                    foreach (ListJanelasAbertas itemLista in myJanelas)
                    {
                        if (itemLista.NomeJanela.Equals("FechamentosDeCaixa") && itemLista.Quantidade <= 1)
                        {
                            itemLista.Quantidade = 0;
                            Fechamentos_De_Caixa.Close();
                            break;
                        }
                        else if (itemLista.NomeJanela.Equals("FechamentosDeCaixa"))
                        {
                            itemLista.Quantidade--;
                            break;
                        }
                    }
                }
                else if (NomeJanela[0].Equals("Promocoes"))
                {
                    // Key Promocoes closes PromocoesEmail. From here on the decrement is written
                    // as -= 1, which has the same effect as the -- used above.
                    foreach (ListJanelasAbertas itemLista in myJanelas)
                    {
                        if (itemLista.NomeJanela.Equals("Promocoes") && itemLista.Quantidade <= 1)
                        {
                            itemLista.Quantidade = 0;
                            PromocoesEmail.Close();
                            break;
                        }
                        else if (itemLista.NomeJanela.Equals("Promocoes"))
                        {
                            itemLista.Quantidade -= 1;
                            break;
                        }
                    }
                }
                else if (NomeJanela[0].Equals("CadastroGeralPet"))
                {
                    // Key CadastroGeralPet closes the CadastroPet field.
                    foreach (ListJanelasAbertas itemLista in myJanelas)
                    {
                        if (itemLista.NomeJanela.Equals("CadastroGeralPet") && itemLista.Quantidade <= 1)
                        {
                            itemLista.Quantidade = 0;
                            CadastroPet.Close();
                            break;
                        }
                        else if (itemLista.NomeJanela.Equals("CadastroGeralPet"))
                        {
                            itemLista.Quantidade -= 1;
                            break;
                        }
                    }
                }
                else if (NomeJanela[0].Equals("PetEnvioNotificacao"))
                {
                    // Key PetEnvioNotificacao closes the PetNotificacao field.
                    foreach (ListJanelasAbertas itemLista in myJanelas)
                    {
                        if (itemLista.NomeJanela.Equals("PetEnvioNotificacao") && itemLista.Quantidade <= 1)
                        {
                            itemLista.Quantidade = 0;
                            PetNotificacao.Close();
                            break;
                        }
                        else if (itemLista.NomeJanela.Equals("PetEnvioNotificacao"))
                        {
                            itemLista.Quantidade -= 1;
                            break;
                        }
                    }
                }
                else if (NomeJanela[0].Equals("graficProdMaisVendido"))
                {
                    // Key graficProdMaisVendido closes the gProdMaisVendido field.
                    foreach (ListJanelasAbertas itemLista in myJanelas)
                    {
                        if (itemLista.NomeJanela.Equals("graficProdMaisVendido") && itemLista.Quantidade <= 1)
                        {
                            itemLista.Quantidade = 0;
                            gProdMaisVendido.Close();
                            break;
                        }
                        else if (itemLista.NomeJanela.Equals("graficProdMaisVendido"))
                        {
                            itemLista.Quantidade -= 1;
                            break;
                        }
                    }
                }
                else if (NomeJanela[0].Equals("graficGrupoParticipFaturamento"))
                {
                    // Key graficGrupoParticipFaturamento closes the gGrupoParticipFaturamento
                    // field.
                    foreach (ListJanelasAbertas itemLista in myJanelas)
                    {
                        if (itemLista.NomeJanela.Equals("graficGrupoParticipFaturamento") && itemLista.Quantidade <= 1)
                        {
                            itemLista.Quantidade = 0;
                            gGrupoParticipFaturamento.Close();
                            break;
                        }
                        else if (itemLista.NomeJanela.Equals("graficGrupoParticipFaturamento"))
                        {
                            itemLista.Quantidade -= 1;
                            break;
                        }
                    }
                }
                else if (NomeJanela[0].Equals("ProdutosVendidos"))
                {
                    // From this branch on, Where pre-filters myJanelas by name, so the loop body
                    // no longer tests NomeJanela. Both arms break, so only the first matching
                    // entry is touched, as in the earlier branches. Key ProdutosVendidos closes
                    // produtos_vendidos.
                    foreach (ListJanelasAbertas itemLista in myJanelas.Where(x => x.NomeJanela.Equals("ProdutosVendidos")))
                    {
                        if (itemLista.Quantidade <= 1)
                        {
                            itemLista.Quantidade = 0;
                            produtos_vendidos.Close();
                            break;
                        }
                        else
                        {
                            itemLista.Quantidade -= 1;
                            break;
                        }
                    }
                }
                else if (NomeJanela[0].Equals("TicketMedio"))
                {
                    // Key TicketMedio closes the gVendasTicketMedio field.
                    foreach (ListJanelasAbertas itemLista in myJanelas.Where(x => x.NomeJanela.Equals("TicketMedio")))
                    {
                        if (itemLista.Quantidade <= 1)
                        {
                            itemLista.Quantidade = 0;
                            gVendasTicketMedio.Close();
                            break;
                        }
                        else
                        {
                            itemLista.Quantidade -= 1;
                            break;
                        }
                    }
                }
                else if (NomeJanela[0].Equals("EstoqueTerceiros"))
                {
                    // Key EstoqueTerceiros closes the estoque_terceiros field.
                    foreach (ListJanelasAbertas itemLista in myJanelas.Where(x => x.NomeJanela.Equals("EstoqueTerceiros")))
                    {
                        if (itemLista.Quantidade <= 1)
                        {
                            itemLista.Quantidade = 0;
                            estoque_terceiros.Close();
                            break;
                        }
                        else
                        {
                            itemLista.Quantidade -= 1;
                            break;
                        }
                    }
                }
                else if (NomeJanela[0].Equals("ProdutoRastreabilidade"))
                {
                    // Key ProdutoRastreabilidade closes the ProdRastro field.
                    foreach (ListJanelasAbertas itemLista in myJanelas.Where(x => x.NomeJanela.Equals("ProdutoRastreabilidade")))
                    {
                        if (itemLista.Quantidade <= 1)
                        {
                            itemLista.Quantidade = 0;
                            ProdRastro.Close();
                            break;
                        }
                        else
                        {
                            itemLista.Quantidade -= 1;
                            break;
                        }
                    }
                }
                else if (NomeJanela[0].Equals("gFaturamentoDiario"))
                {
                    // Key gFaturamentoDiario closes the field of the same name.
                    foreach (ListJanelasAbertas itemLista in myJanelas.Where(x => x.NomeJanela.Equals("gFaturamentoDiario")))
                    {
                        if (itemLista.Quantidade <= 1)
                        {
                            itemLista.Quantidade = 0;
                            gFaturamentoDiario.Close();
                            break;
                        }
                        else
                        {
                            itemLista.Quantidade -= 1;
                            break;
                        }
                    }
                }
                else if (NomeJanela[0].Equals("Outsourcing"))
                {
                    // Key Outsourcing closes the field of the same name.
                    foreach (ListJanelasAbertas itemLista in myJanelas.Where(x => x.NomeJanela.Equals("Outsourcing")))
                    {
                        if (itemLista.Quantidade <= 1)
                        {
                            itemLista.Quantidade = 0;
                            Outsourcing.Close();
                            break;
                        }
                        else
                        {
                            itemLista.Quantidade -= 1;
                            break;
                        }
                    }
                }
                else if (NomeJanela[0].Equals("ProdutoHistoricoCliente"))
                {
                    // Key ProdutoHistoricoCliente closes the ProdHistCli field.
                    foreach (ListJanelasAbertas itemLista in myJanelas.Where(x => x.NomeJanela.Equals("ProdutoHistoricoCliente")))
                    {
                        if (itemLista.Quantidade <= 1)
                        {
                            itemLista.Quantidade = 0;
                            ProdHistCli.Close();
                            break;
                        }
                        else
                        {
                            itemLista.Quantidade -= 1;
                            break;
                        }
                    }
                }
                else if (NomeJanela[0].Equals("GraficMetodosPagamento"))
                {
                    // Key GraficMetodosPagamento closes gMetodosPagamento. It is the last key this
                    // handler knows, so any other key falls through every branch and leaves the
                    // counters unchanged.
                    foreach (ListJanelasAbertas itemLista in myJanelas.Where(x => x.NomeJanela.Equals("GraficMetodosPagamento")))
                    {
                        if (itemLista.Quantidade <= 1)
                        {
                            itemLista.Quantidade = 0;
                            gMetodosPagamento.Close();
                            break;
                        }
                        else
                        {
                            itemLista.Quantidade -= 1;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs while the pointer enters a close button and replaces the Button's Content with a
        /// new Image on each call. The pack URI points to a resource in the Icons assembly, so that
        /// assembly must be referenced and must carry the file under Imagens_16x16.
        /// </summary>
        void myMouseEnter(object sender, EventArgs e)
        {
            Button btn = (Button)sender;
            Image img = new Image();
            img.Source = new BitmapImage(new Uri(@"/Icons;component/Imagens_16x16/delete_x_16x16.png", UriKind.RelativeOrAbsolute));
            btn.Content = img;

        }
        /// <summary>
        /// Puts the other icon back when the pointer leaves. This handler and myMouseEnter differ
        /// only in the file name, so the button toggles between the two images on each enter and
        /// leave.
        /// </summary>
        void myMouseLeave(object sender, EventArgs e)
        {
            Button btn = (Button)sender;
            Image img = new Image();
            img.Source = new BitmapImage(new Uri(@"/Icons;component/Imagens_16x16/delete_x_16x16cz.png", UriKind.RelativeOrAbsolute));
            btn.Content = img;
        }

        /// <summary>
        /// Each click handler passes a fixed key to NovaAba together with the clicked element.
        /// MyButtonFecharAba compares the same literal against the tag prefix when a tab is closed.
        /// </summary>
        private void rbCadCliente_Click(object sender, RoutedEventArgs e)
        {
            NovaAba("CadCliente", sender);            
        }

        /// <summary>
        /// Key CadFornecedor matches the first branch of the close handler.
        /// </summary>
        private void rbCadFornecedor_Click(object sender, RoutedEventArgs e)
        {
            NovaAba("CadFornecedor", sender);            
        }

        /// <summary>
        /// Key CadTransportador.
        /// </summary>
        private void rbCadTransportador_Click(object sender, RoutedEventArgs e)
        {
            NovaAba("CadTransportador", sender);            
        }

        private void RbCadRepresentante_Click(object sender, RoutedEventArgs e)
        {
            NovaAba("CadRepresentante", sender);
        }

        /// <summary>
        /// The handler name is plural, but the key passed is the singular CadFuncionario that the
        /// close handler matches.
        /// </summary>
        private void rbCadFuncionarios_Click(object sender, RoutedEventArgs e)
        {
            NovaAba("CadFuncionario", sender);            
        }

        private void Projecao_Click(object sender, RoutedEventArgs e)
        {
            NovaAba("Projecao", sender);            
        }

        private void rbCadCNAE_Click(object sender, RoutedEventArgs e)
        {
            NovaAba("CadCnae", sender);            
        }

        private void rbCadGrupo_Click(object sender, RoutedEventArgs e)
        {
            NovaAba("GrupoProduto", sender);            
        }

        private void rbTabelaDeProduto_Click(object sender, RoutedEventArgs e)
        {
            NovaAba("TabelaDeProduto", sender);            
        }

        /// <summary>
        /// When TipoVersao is "L", a notice is shown and a web page is launched before the tab
        /// opens. Any other non-empty value skips the notice. NovaAba is reached in every case, so
        /// the check only adds the notice and the launch.
        /// </summary>
        private void rbCadNFe_Click(object sender, RoutedEventArgs e)
        {
            // When TipoVersao is not read yet (empty), the plan notice is skipped and the tab opens
            // directly.
            if(!string.IsNullOrEmpty(apps.TipoVersao))
            {
                if (apps.TipoVersao.Equals("L"))
                {
                    MessageBox.Show("Sua Versão do Sistema não contempla a emissão de NFe. Para utilizar essa funcionalidade você deve adquirir um de nossos planos.", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);

                    var url = "https://vendor-site.example/#";

                    try
                    {
                        // Process.Start with a URL relies on the shell to choose the browser. If
                        // that raises Win32Exception, the fallback starts the named browser
                        // executable with the URL as its argument. Other exception types are not
                        // caught here.
                        System.Diagnostics.Process.Start(url);
                    }
                    catch (System.ComponentModel.Win32Exception)
                    {
                        System.Diagnostics.Process.Start("IExplore.exe", url);
                    }
                }
            }
            
            
            // Reached for every TipoVersao value, including "L".
            NovaAba("CadastroNFe", sender);
        }

        /// <summary>
        /// Key ImportNfe, with a lower-case "fe", is the exact spelling the close handler expects.
        /// </summary>
        private void rbImpNFe_Click(object sender, RoutedEventArgs e)
        {
            NovaAba("ImportNfe", sender);            
        }

        private void rbEstruProd_Click(object sender, RoutedEventArgs e)
        {
            NovaAba("EstruturaProduto", sender);            
        }

        /// <summary>
        /// The handler name speaks of sales, but the key is ContasReceber, which the close handler
        /// pairs with contas_receber.
        /// </summary>
        private void VendasReceber_Click(object sender, RoutedEventArgs e)
        {
            NovaAba("ContasReceber", sender);            
        }

        /// <summary>
        /// Key CadastroBancos pairs with the cad_bancos field on close.
        /// </summary>
        private void Bancos_Click(object sender, RoutedEventArgs e)
        {
            NovaAba("CadastroBancos", sender);            
        }

        private void ContasPagar_Click(object sender, RoutedEventArgs e)
        {
            NovaAba("ContasPagar", sender);            
        }

        private void rbOrdemCompra_Click(object sender, RoutedEventArgs e)
        {
            NovaAba("OrdemCompra", sender);            
        }

        private void rbCadOrcamentoPedido_Click(object sender, RoutedEventArgs e)
        {
            NovaAba("OrcamentoPedido", sender);            
        }

        private void rbCadOrcamentoServico_Click(object sender, RoutedEventArgs e)
        {
            NovaAba("OrcamentoServico", sender);            
        }

        private void rbOrdemProducao_Click(object sender, RoutedEventArgs e)
        {
            NovaAba("OrdemProducao", sender);            
        }

        /// <summary>
        /// Key fluxoCaixa is passed in lower camel case; changing its casing would stop the close
        /// handler from matching it.
        /// </summary>
        private void FluxoCaixa_Click(object sender, RoutedEventArgs e)
        {
            NovaAba("fluxoCaixa", sender);            
        }

        private void btnGrafContaContabil_Click(object sender, RoutedEventArgs e)
        {
            NovaAba("gContasContabeis", sender);            
        }

        /// <summary>
        /// Key movimentosBancarios pairs with the bancoMovimentos field on close.
        /// </summary>
        private void BancoMovimentos_Click(object sender, RoutedEventArgs e)
        {
            NovaAba("movimentosBancarios", sender);            
        }

        private void Compras_X_Faturamento_Click(object sender, RoutedEventArgs e)
        {
            NovaAba("ComprasFaturamento", sender);            
        }

        private void rbRoteiroProducao_Click(object sender, RoutedEventArgs e)
        {
            NovaAba("RoteiroDeProducao", sender);            
        }

        /// <summary>
        /// Key CadNcmIpiCest pairs with the ncm_ipi_cest field on close.
        /// </summary>
        private void RbNCM_Click(object sender, RoutedEventArgs e)
        {
            NovaAba("CadNcmIpiCest", sender);            
        }

        private void rbCadNFSe_Click(object sender, RoutedEventArgs e)
        {
            // Unlike the NFe handler, a TipoVersao not read yet (empty) ends here and no tab is
            // opened.
            if (string.IsNullOrEmpty(apps.TipoVersao))
            {
                return;
            }

            // For "L", the NFSe notice and the same browser launch run, and the tab is still
            // opened below. Any other non-empty value goes straight to NovaAba.
            if (apps.TipoVersao.Equals("L"))
            {
                MessageBox.Show("Sua Versão do Sistema não contempla a emissão de Nota Fiscal de Serviço. Para utilizar essa funcionalidade você deve adquirir um de nossos planos.", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);

                var url = "https://vendor-site.example/#";

                try
                {
                    // Same launch as in rbCadNFe_Click, with a single retry through the named
                    // executable when Win32Exception is raised.
                    System.Diagnostics.Process.Start(url);
                }
                catch (System.ComponentModel.Win32Exception)
                {
                    System.Diagnostics.Process.Start("IExplore.exe", url);
                }
            }


            // Key CadNFs is what the close handler pairs with the Cadnfs field.
            NovaAba("CadNFs", sender);
        }

        private void rbHistMovEstoq_Click(object sender, RoutedEventArgs e)
        {
            // Key HistMovEstoque pairs with the HistMovEstoq field on close.
            NovaAba("HistMovEstoque", sender);            
        }

        private void btnDesp_X_Receita_Click(object sender, RoutedEventArgs e)
        {
            // Key despXreceita pairs with the gDespReceita field on close.
            NovaAba("despXreceita", sender);            
        }

        private void rbCadEstoqReserv_Click(object sender, RoutedEventArgs e)
        {
            // Key CadEstoqReserv pairs with the field of the same name.
            NovaAba("CadEstoqReserv", sender);            
        }

        private void btnCliParticipacao_Click(object sender, RoutedEventArgs e)
        {
            // Key gCliParticipacao pairs with the field of the same name.
            NovaAba("gCliParticipacao", sender);            
        }
    }    
}
