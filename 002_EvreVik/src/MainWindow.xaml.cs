/*
 * Holds the main window's state as fields of a partial class: a public list of open windows, three
 * dispatcher timers, and one private reference for each screen and chart type the window can hold.
 * Apart from the list, every field starts as null, so any code that reads one must assign it first
 * or check for null.
 */
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Media;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Threading;
using BarcodeLib;
using ESC_POS_USB_NET.Printer;
using EvreVik.Graficos;
using EvreVik.NFSe;
using EvreVik.PDV_Telas;
using Newtonsoft.Json;
using Npgsql;
using SharedList;
using SharedVariables;
using MessageBox = System.Windows.MessageBox;

using Point = System.Windows.Point;

namespace EvreVik
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Created empty when the window is constructed, so it is never null at first use; because
        /// it is public, other classes can read and change it directly.
        /// </summary>
        public List<ListJanelasAbertas> myJanelas = new List<ListJanelasAbertas>();
        /// <summary>
        /// None of the three timers is created here; each has no instance, interval or handler
        /// until one is assigned.
        /// </summary>
        private DispatcherTimer dispatcherBuscaXML;
        private DispatcherTimer dispatcherAtualizacao;
        private DispatcherTimer dispatcherApiTelegram;
        /// <summary>
        /// These five fields share the type cad_clifor but are separate references, so each role
        /// can hold its own instance at the same time.
        /// </summary>
        private cad_clifor CadFornecedor;
        private cad_clifor CadCliente;
        private cad_clifor CadTransportador;
        private cad_clifor CadRepresentante;
        private cad_clifor CadFuncionario;
        private Cad_GrupoProduto CadGrupoProduto;
        private Tabela_Produto TabelaDeProduto;
        private cadNFe CadastroNFe;
        private estrutura_produto2 EstruturaProduto;
        private ContasReceber contas_receber;
        /// <summary>
        /// Typed ContasReceber like contas_receber but a distinct field, so the two can hold
        /// separate instances side by side.
        /// </summary>
        private ContasReceber contas_pagar;
        private ImportNFe importnfe;
        private OrdemCompra ordem_compra;
        private OrcamentoPedido orcamento_pedido;
        private OrcamentoServico orcamento_servico;
        private OrdemProducao ordem_producao;
        private cad_cnae cadcnae;
        private Projecoes projecoes;
        private banco_movimentos bancoMovimentos;
        private BancoCadastro cad_bancos;
        private pcp_RoteiroProducao RoteiroDeProducao;
        private cad_ncm_ipi_cest ncm_ipi_cest;
        private CadNFSe Cadnfs;
        private hist_mov_estoque HistMovEstoq;
        private cad_estoque_reservado CadEstoqReserv;
        private ProdutoDoCliente produto_do_cliente;
        private FechamentosDeCaixa Fechamentos_De_Caixa;
        private Promocoes PromocoesEmail;
        private ProdutosVendidos produtos_vendidos;
        private EstoqueTerceiros estoque_terceiros;
        private ProdutoRastreabilidade ProdRastro;
        private OutsourcingPrint Outsourcing;
        private ProdutoHistoricoCliente ProdHistCli;
        /// <summary>
        /// Each chart field holds at most one reference of its type and stays null until assigned.
        /// </summary>
        private graficFluxoCaixa fluxoCaixa;
        private graficComprasFaturamento ComprasFaturamento;
        private graficContasContabeis gContasContabeis;
        private desp_X_receita gDespReceita;
        private graficCliParticipacao gCliParticipacao;
        private graficProdMaisVendido gProdMaisVendido;
        private graficGrupoParticipFaturamento gGrupoParticipFaturamento;
        private VendasTicketMedio gVendasTicketMedio;
        private graficFaturamentoDiario gFaturamentoDiario;
        private GraficMetodosPagamento gMetodosPagamento;
        /// <summary>
        /// The two Pet fields work the same way: one reference per screen type, null until set.
        /// </summary>
        private PetCadastroGeral CadastroPet;
        private PetEnvioNotificacao PetNotificacao;
    }
}
