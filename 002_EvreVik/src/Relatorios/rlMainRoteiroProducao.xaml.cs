/*
 * Fills this window's ReportViewer with a production routing report. It covers either a whole
 * order, a single product or one line of an order, chosen from the ids in SharedVariables.apps.
 * RoteiroProducao_Load loads logo and own-company data and builds the product lines. For each line
 * it expands the structure into formaLista, gathers routing steps into ListRoteiroRelatorio and
 * writes stock-use notes along the way. The lists are bound as named data sources, parameters come
 * from the first order row, and the report is refreshed in print layout. The Selects helpers
 * expose results through properties such as ListMatPrimaNivel1, so each call's results are read
 * before the next call on the same helper.
 */
using EvreVik.ViewModel;
using Microsoft.Reporting.WinForms;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Printing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ViewModel;
using ZXing;
using ZXing.Common;
using static EvreVik.Selects.SelectEstruturas;

namespace EvreVik.Relatorios
{
    /// <summary>
    /// Interação lógica para rlMainRoteiroProducao.xam
    /// </summary>
    public partial class rlMainRoteiroProducao : Window
    {
        private readonly Selects.SelectsPCP s_PCP = new Selects.SelectsPCP();

        App app = Application.Current as App;
        readonly Selects.SelectFone s_Fone = new Selects.SelectFone();
        readonly Selects.SelectEmail s_Email = new Selects.SelectEmail();
        readonly Selects.SelectsClifor s_clifor = new Selects.SelectsClifor();
        readonly Selects.SelectProduto s_Produto = new Selects.SelectProduto();
        readonly classAuxiliarTelas Aux = new classAuxiliarTelas();
        readonly Selects.SelectEstruturas s_Composicao = new Selects.SelectEstruturas();
        readonly Selects.SelectCongGeraisLogo s_Gerais = new Selects.SelectCongGeraisLogo();
        readonly Selects.SelectOrcamentoPedido s_pedido = new Selects.SelectOrcamentoPedido();
        readonly ComposicaoRelatRoteiro s_Estrutura = new ComposicaoRelatRoteiro();
        /// <summary>
        /// These lists are only appended to and never cleared here, so a second load on the same
        /// window adds to the first load's rows.
        /// </summary>
        readonly List<classEstruturaPCP> formaLista = new List<classEstruturaPCP>();
        readonly List<classRoteiroRelatorio> ListRoteiroRelatorio = new List<classRoteiroRelatorio>();
        public rlMainRoteiroProducao()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Mode rules: an order id with product id 0 loads the order and its lines; product id
        /// alone builds a sample order and one product line; both ids load the order with only line
        /// id_tab_prod_ordem. With neither id positive, ListProdutoOrdem stays null and the product
        /// loop below throws NullReferenceException.
        /// </summary>
        private async void RoteiroProducao_Load(object sender, EventArgs e)
        {
            ObservableCollection<classOrcamentoPedido> ListOrdemProducao = null;
            ObservableCollection<classPedidoProdCliente> ListProdutoOrdem = null;
            ObservableCollection<classEstrutura> ListComposicao = new ObservableCollection<classEstrutura>();
            string Observacoes = "";
            RoteiroProducao.LocalReport.ReportEmbeddedResource = "EvreVik.Relatorios.rlRoteiroProducao.rdlc";

            ObservableCollection<classConfigGeral_Logo> Logo = await s_Gerais.ListaGerais(SharedVariables.apps.StrConn);
            #region Dados eu da minha empresa
            ObservableCollection<classListClifor> MeusDados = await s_clifor.ListaClifor(SharedVariables.apps.StrConn, "M", "ID", "-1");
            #endregion
            if (SharedVariables.apps.id_OrdemProducao > 0 && SharedVariables.apps.id_produto == 0)
            {

                ListOrdemProducao = await s_pedido.ListaOrcamentoPedidoID(SharedVariables.apps.StrConn, SharedVariables.apps.id_OrdemProducao);
                ListProdutoOrdem = await s_pedido.ListaPedidoProduto(SharedVariables.apps.StrConn, SharedVariables.apps.id_OrdemProducao, 0);
            }
            else if (SharedVariables.apps.id_OrdemProducao == 0 && SharedVariables.apps.id_produto > 0)
            {

                // Se id_pedido == 0, cria um novo pedido, se não usa o pedido com id_pedido
                ListOrdemProducao = new ObservableCollection<classOrcamentoPedido>();
                // Adds one placeholder order per own-company row, filled with fixed sample values
                // such as the test description.
                foreach (var item in MeusDados)
                    ListOrdemProducao.Add(new classOrcamentoPedido(1, item.id_clifor, item.cnpj_cpf, item.razaosocial, "(54) 9999-9999", DateTime.Today, -1, "SEM PAGAMENTO", "4", 0, 0, -1,
                        "Teste de Impressão do relatório", "",
                        -1, true, 0, 0, false, true, -1, "contato@empresa.example", "", "", "1", "", 0));

                Selects.SelectProduto s_produto = new Selects.SelectProduto();
                ListProdutoOrdem = new ObservableCollection<classPedidoProdCliente>();
                // The return value is discarded; the rows are read from s_produto.ListProduto
                // afterwards.
                _ = await s_produto.ListaProduto(SharedVariables.apps.StrConn, SharedVariables.apps.id_produto.ToString(), "ID", 0, false);
                foreach (var item in s_produto.ListProduto)
                    ListProdutoOrdem.Add(new classPedidoProdCliente("F", null, 1, 1, item.id_prod, "4", "4", item.codigo, item.codigo,
                        item.descricao, 1, 0, 1, item.qtd_estq_pa, item.unid_uso, item.peso, 0, 0, 0, 0, DateTime.Today.ToShortDateString(), false, false, "", 3, 0, item.controlar_estoque, "", 0, false, 0, false, 0, 0, 0, 0, 0, "SD"));

            }
            else if (SharedVariables.apps.id_OrdemProducao > 0 && SharedVariables.apps.id_produto > 0)
            {
                ListOrdemProducao = await s_pedido.ListaOrcamentoPedidoID(SharedVariables.apps.StrConn, SharedVariables.apps.id_OrdemProducao);
                // Same queries as the first branch, but passing id_tab_prod_ordem instead of 0 as
                // the line argument.
                ListProdutoOrdem = await s_pedido.ListaPedidoProduto(SharedVariables.apps.StrConn, SharedVariables.apps.id_OrdemProducao, SharedVariables.apps.id_tab_prod_ordem);
            }

            foreach (var itemProdOrdem in ListProdutoOrdem)
            {
                ObservableCollection<classEstrutura> ListaEstrutura = await s_Composicao.ListaEstrutura(SharedVariables.apps.StrConn, itemProdOrdem.id_prod.ToString(), "IDs");

                // Realiza explosão de 3 níveis somente se a estrutura tiver apenas 2 níveis
                foreach (var lvl0 in ListaEstrutura)
                {
                    // e.g. a structure quantity of 2 on a line producing 10 gives 20, passed to
                    // Aux.Truncar with 4.
                    decimal qtd = lvl0.qtd * itemProdOrdem.produzir;
                    if (itemProdOrdem.codigo.Equals(lvl0.cod_pai)) break; // Sai do loop pq não é pra explodir a partir do item principal

                    formaLista.Add(new classEstruturaPCP(itemProdOrdem.codigo, lvl0.id_pai, lvl0.cod_pai, lvl0.id_pai, lvl0.cod_pai, lvl0.descricao, Aux.Truncar(qtd, 4), lvl0.unidade, lvl0.peso, lvl0.tercerizado, true, lvl0.localizador, lvl0.ax_padrao, lvl0.controlar_estoque));

                    // Aqui vou carregar matérias-primas de nivel 0
                    bool Achou = false;
                    await s_Composicao.ApenasNivel1MatPrima(SharedVariables.apps.StrConn, lvl0.id_pai.ToString());
                    // Each raw material's qtd is multiplied by produzir in place on the helper's
                    // list object.
                    foreach (var lvl1 in s_Composicao.ListMatPrimaNivel1)
                    {
                        Achou = true;
                        lvl1.qtd = (lvl1.qtd * itemProdOrdem.produzir);
                        formaLista.Add(new classEstruturaPCP(itemProdOrdem.codigo, lvl0.id_pai, lvl0.cod_pai, lvl1.id_prod, lvl1.cod_prod, lvl1.descricao, Aux.Truncar(lvl1.qtd, 4), lvl1.unidade, lvl1.peso, lvl1.tercerizado, false, lvl1.localizador, lvl1.ax_padrao, lvl1.controlar_estoque));
                    }
                    // Removes the parent header just added when the parent has no raw materials,
                    // so no empty group reaches the report.
                    if (!Achou) formaLista.RemoveAt(formaLista.Count - 1);
                    break;
                }

                // Routing rows for the line's own product are copied without any duplicate check.
                await s_PCP.ListaRoteiroRelatorio(SharedVariables.apps.StrConn, itemProdOrdem.id_prod);
                foreach (var item in s_PCP.ListRoteiroRelatorio)
                    ListRoteiroRelatorio.Add(new classRoteiroRelatorio(item.id_prod, item.codigo,
                        item.nome_linha, item.desc_prod, item.nome_processo, item.descricao_operacao));

                // Segundo level da estrutura para verificar os níveis abaixo de 3
                foreach (var lvl0 in ListaEstrutura)
                {
                    decimal qtd = lvl0.qtd * itemProdOrdem.produzir;


                    // Called before the reserve query so ListMatPrimaNivel1 holds this component's
                    // materials when the inner loop reads it.
                    await s_Composicao.ApenasNivel1MatPrima(SharedVariables.apps.StrConn, lvl0.id_prod.ToString());

                    decimal ValorRes = 0;
                    //Verificar se o item tem reserva ou não
                    if (lvl0.ax_padrao == 3)
                    {
                        ValorRes = await s_PCP.ListaQtdReservada(SharedVariables.apps.StrConn, SharedVariables.apps.id_OrdemProducao, lvl0.id_prod, lvl0.id_pai);
                        if (ValorRes > 0)
                        {
                            Observacoes = Observacoes + lvl0.cod_prod + " - Usar " + ValorRes.ToString() + " " + lvl0.unidade + " do Estoque;\r\n ";

                        }
                    }

                    // With a reserve the quantity drops by it: 20 needed and 5 reserved gives 15,
                    // plus the note "<cod_prod> - Usar 5 <unidade> do Estoque;". Without one the
                    // untruncated qtd is used.
                    formaLista.Add(new classEstruturaPCP(itemProdOrdem.codigo, lvl0.id_prod, lvl0.cod_prod, lvl0.id_prod, lvl0.cod_prod, lvl0.descricao, ValorRes > 0 ? Aux.Truncar(qtd - ValorRes, 4) : qtd, lvl0.unidade, lvl0.peso, lvl0.tercerizado, true, lvl0.localizador, lvl0.ax_padrao, lvl0.controlar_estoque));

                    // Aqui eu vou carregar as matérias primas primeiro nivel de cada lvl0
                    foreach (var lvl1 in s_Composicao.ListMatPrimaNivel1)
                    {
                        lvl1.qtd = (lvl1.qtd * itemProdOrdem.produzir);
                        formaLista.Add(new classEstruturaPCP(itemProdOrdem.codigo, lvl0.id_prod,
                            lvl0.cod_prod, lvl1.id_prod, lvl1.cod_prod, lvl1.descricao, Aux.Truncar(lvl1.qtd, 4), lvl1.unidade, lvl1.peso, lvl1.tercerizado, false, lvl1.localizador, lvl1.ax_padrao, lvl1.controlar_estoque));
                    }


                    // Runs only when qtd differs from usar_estoque. For each formaLista row with
                    // positive qtd, the component's routing is queried again. An entry is added
                    // only while none with its id_prod exists, so this path adds at most one
                    // routing row per id_prod.
                    if (itemProdOrdem.qtd != itemProdOrdem.usar_estoque && formaLista != null)
                    {
                        foreach (var lvl1 in formaLista)
                        {
                            if (lvl1.qtd > 0)
                            {
                                await s_PCP.ListaRoteiroRelatorio(SharedVariables.apps.StrConn, lvl0.id_prod);
                                foreach (var item in s_PCP.ListRoteiroRelatorio)
                                    if (ListRoteiroRelatorio.Count(p => p.id_prod == item.id_prod) == 0)
                                        ListRoteiroRelatorio.Add(new classRoteiroRelatorio(item.id_prod, item.codigo, item.nome_linha,
                                           item.desc_prod, item.nome_processo, item.descricao_operacao));
                            }
                        }
                    }
                }
            }

            // Adds a note for each line with usar_estoque above zero, after the reserve notes,
            // e.g. "P1 - Usar 3 UN do Estoque;".
            foreach (var item in ListProdutoOrdem)
                if (item.usar_estoque > 0)
                    Observacoes = Observacoes + item.codigo + " - Usar " + item.usar_estoque.ToString() + " " + item.unid_uso + " do Estoque;\r\n ";

            // The names must match the datasets declared in rlRoteiroProducao.rdlc for binding to
            // work.
            ReportDataSource dsLogo = new ReportDataSource("dsLogo", Logo);
            ReportDataSource dsMeusDados = new ReportDataSource("dsMeusDados", MeusDados);
            ReportDataSource dsOrdemProducao = new ReportDataSource("dsOrdemProducao", ListOrdemProducao);
            ReportDataSource dsComposicoes = new ReportDataSource("dsComposicoes", formaLista);
            ReportDataSource dsProdOrdem = new ReportDataSource("dsProdOrdem", ListProdutoOrdem);
            ReportDataSource dsRoteiro = new ReportDataSource("dsRoteiro", ListRoteiroRelatorio);

            // A one-row dataset whose only value is an empty string, bound as dsTabelaVazia.
            List<classValorVazio> valor = new List<classValorVazio>();
            valor.Add(new classValorVazio(""));
            ReportDataSource dsTabelaVazia = new ReportDataSource("dsTabelaVazia", valor);

            ImageModel img = new ImageModel();
            // Only the first logo row is used, because the loop breaks after it.
            foreach (var item in Logo)
            {
                img.Blob = item.logo;
                break;
            }
            RoteiroProducao.LocalReport.SetParameters(new ReportParameter("PaddingLeft", img.PaddingLeft));

            PageSettings newPageSettings = new PageSettings();
            // 827 × 1169 hundredths of an inch is 8.27 × 11.69 in, the A4 size; RawKind marks it
            // as the standard A4 paper kind.
            newPageSettings.PaperSize = new PaperSize("A4", 827, 1169) { RawKind = (int)PaperKind.A4 };
            newPageSettings.Margins = new Margins(0, 0, 0, 0);
            RoteiroProducao.SetPageSettings(newPageSettings);

            RoteiroProducao.LocalReport.DataSources.Add(dsLogo);
            RoteiroProducao.LocalReport.DataSources.Add(dsOrdemProducao);
            RoteiroProducao.LocalReport.DataSources.Add(dsMeusDados);
            RoteiroProducao.LocalReport.DataSources.Add(dsComposicoes);
            RoteiroProducao.LocalReport.DataSources.Add(dsProdOrdem);
            RoteiroProducao.LocalReport.DataSources.Add(dsRoteiro);
            RoteiroProducao.LocalReport.DataSources.Add(dsTabelaVazia);
            // A null page value becomes an empty string before it is sent as the pagina parameter.
            if (string.IsNullOrEmpty(SharedVariables.apps.paginaRoteiro)) SharedVariables.apps.paginaRoteiro = "";

            // Only the first order row sets these parameters; e.g. id_pedido 42 is shown as OP
            // 00042. With no order rows, these three parameters are not set. The collected notes
            // come before the order's own notes.
            foreach (var itemPed in ListOrdemProducao)
            {

                RoteiroProducao.LocalReport.SetParameters(new ReportParameter("NumeroDaOP", "Relatório Roteiro de Produção - OP " + itemPed.id_pedido.ToString("00000")));
                RoteiroProducao.LocalReport.SetParameters(new ReportParameter("NumeroOC", itemPed.num_oc_cliente));
                RoteiroProducao.LocalReport.SetParameters(new ReportParameter("obs_pedido", Observacoes + itemPed.ped_obs));
                break;
            }
            RoteiroProducao.LocalReport.SetParameters(new ReportParameter("pagina", SharedVariables.apps.paginaRoteiro));

            RoteiroProducao.SetDisplayMode(DisplayMode.PrintLayout);
            RoteiroProducao.ZoomMode = ZoomMode.Percent;
            RoteiroProducao.ZoomPercent = 100;

            RoteiroProducao.RefreshReport();
            // Cleared after the report is built so the next load takes a product branch only if
            // id_produto is set again.
            SharedVariables.apps.id_produto = 0;
        }
    }
}
