/*
 * Code-behind for a WPF window that keeps one instance of each data-access, update, email and
 * stock-insert helper, plus per-window state such as selected ids, search text and option flags.
 * The constructor builds the controls, hides two grids and defaults the date range to the last 30
 * days before calling Inicializa.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using EvreVik.sql_Insert;
using EvreVik.Selects;
using Xceed.Wpf.Toolkit.Primitives;
using System.Windows.Media.Animation;
using EvreVik.Email;
using Microsoft.Win32;
using Xceed.Wpf.Toolkit;
using System.Drawing;
using ClosedXML.Excel;
using Npgsql;
using System.Windows.Threading;
using Point = System.Windows.Point;
using System.Collections.ObjectModel;
using FastReport;
using Selects;
using EvreVik.ViewModel;

namespace EvreVik
{
    public partial class OrcamentoPedido : Window
    {
        global::ViewModel.classFoto auxFoto = new global::ViewModel.classFoto();
        global::ViewModel.ClassUpdate sql = new global::ViewModel.ClassUpdate();
        /// <summary>
        /// The `as` cast gives null rather than throwing if the running application is not an App
        /// instance.
        /// </summary>
        App app = System.Windows.Application.Current as App;
        EvreVik.Selects.SelectAuxNFe nfe = new EvreVik.Selects.SelectAuxNFe();
        EvreVik.Selects.SelectEmail s_Email = new EvreVik.Selects.SelectEmail();
        EnviaEmailSSL e_email = new EnviaEmailSSL();
        InsertEstoque iEstoque = new InsertEstoque();
        EvreVik.Selects.SelectsClifor s_clifor = new EvreVik.Selects.SelectsClifor();
        /// <summary>
        /// A second, separate instance of the same type as s_clifor, so the two lookups do not
        /// share one object.
        /// </summary>
        EvreVik.Selects.SelectsClifor s_transp = new EvreVik.Selects.SelectsClifor();
        EvreVik.Selects.SelectProduto sProduto = new EvreVik.Selects.SelectProduto();
        global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();
        EvreVik.Selects.SelectAuxDiversos AuxDiv = new EvreVik.Selects.SelectAuxDiversos();
        EvreVik.Selects.SelectConfigGerais sConfig = new EvreVik.Selects.SelectConfigGerais();
        EvreVik.Selects.SelectPrazoPagamento s_Prazo = new EvreVik.Selects.SelectPrazoPagamento();
        EvreVik.Selects.SelectOrcamentoPedido sPedido = new EvreVik.Selects.SelectOrcamentoPedido();
        EvreVik.ViewModel.classWebOrcamentoPedido wOrcamentoPedido = new EvreVik.ViewModel.classWebOrcamentoPedido();
        /// <summary>
        /// Not assigned here, so it is null until something sets it.
        /// </summary>
        ObservableCollection<EvreVik.ViewModel.classListClifor> ListClifor;

        string TipoBusca = "";
        string DataINI = "";
        string DataFIM = "";
        string InsertOuEdite = "";
        string razaosocial = "";
        string cnpj = "";
        string desc_prazo = "";
        string email = "";
        string UF = "";
        string ObsProduto = "";
        int tipo_frete = 0;
        int id_transp = 0;
        int Id_Produto = 0;
        int id_clifor = 0;
        int id_representante = 0;
        int UtimoIdOrdem = 0;
        int UtimoIdOrdemProd = 0;
        int id_prazo_pag = 0;
        int id_email = 0;
        /// <summary>
        /// Starts at 2, the precision used unless it is changed later.
        /// </summary>
        int CasasDecimais = 2;
        int id_tipo_servico = 0;
        string IPI = "0";
        string TipoCadastro = "";
        string TEXTO = "";
        string COLUNA = "";
        /// <summary>
        /// Starts as "SD" rather than empty, so the discount type always has a value.
        /// </summary>
        string TipoDesconto = "SD";
        decimal prc_desc_promo = 0;
        List<object> Lista = null;
        bool Habilit = false;
        bool PodeBuscar = false;
        bool TipoEscolhaSeletiva = false;
        bool env_obs_pedido_orc_nfe = false;
        bool env_obs_pedido_serv_nfe = false;

        public OrcamentoPedido()
        {
            InitializeComponent();
            // Collapsed, unlike Hidden, also frees the grid's layout space.
            GridLancarProdutos.Visibility = Visibility.Collapsed;
            GridQtdProdutosNFe.Visibility = Visibility.Collapsed;
            // DateTime.Now carries the time of day, so the start is exactly 30 days before this
            // moment, not midnight.
            cbxDtInicial.SelectedDate = DateTime.Now.AddDays(-30);
            cbxDatafinal.SelectedDate = DateTime.Now;
            // Runs last, so the controls, hidden grids and default dates already exist when it
            // starts.
            Inicializa();
        }
    }
}
