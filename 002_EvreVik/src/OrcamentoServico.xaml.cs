/*
 * A WPF window for service orders. It lists orders from pedido_serv_cliente, filtered by a date
 * range, a status filter and an optional single-column filter. For the selected order it shows the
 * customer header, the service items from pedido_prod_servico and the products attached to each
 * item through pedido_aux_serv. The user can insert, edit and delete orders and items, move them
 * between phases and print FastReport reports. The sPedido lists are the collections the grids
 * display: handlers write to the database and then change those lists in place and refresh the
 * grids. The Tag strings on the image controls and the InsertOuEditeCliente/InsertOuEditeServ
 * modes decide which handlers act, and PodeBuscar holds back every search until Inicializa has set
 * both dates.
 */
using FastReport;
using Npgsql;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using ViewModel;
using EvreVik.Relatorios;
using DataTable = System.Data.DataTable;
using Npgsql.Schema;
using EvreVik.Selects;
using System.Windows.Threading;
using EvreVik.NFSe;
using EvreVik.sql_Insert;
using EvreVik.Email;
using EvreVik.Custom_Dialog;
using EvreVik.ViewModel;
using EvreVik.Custom_Control;
using EvreVik.classWebServiceRestFull;
using static EvreVik.ViewModel.ClassJSonBuscaCNPJ;
using SharedList;
using MyRow = EvreVik.ViewModel.ClassPedidoServico;

namespace EvreVik
{
	/// <summary>
	/// Interaction logic for OrcamentoServico.xaml
	/// </summary>
	public partial class OrcamentoServico : Window
	{
		private int tipo_frete = 0;

		/// <summary>
		/// One-shot delay timer: RowDoubleClick and mnAddProd_Click start it, and its Tick stops it
		/// first. Each Start therefore gives one fill of the nested aux-product grid inside the
		/// expanded row, after WPF has had a turn to build that row's details.
		/// </summary>
		DispatcherTimer dispatcherTimer;


		private InsertNFSe iCab = new InsertNFSe();
		ClassUpdate SQL = new ClassUpdate();
		classFoto auxFoto = new classFoto();
		SelectFone sFone = new SelectFone();
		/// <summary>
		/// The Clifor and Produto collections on the application object carry the choices made in
		/// the BuscaClifor and Tabela_Produto dialogs back into this window after ShowDialog
		/// returns true.
		/// </summary>
		App app = Application.Current as App;
		SelectAuxNFe nfe = new SelectAuxNFe();
		SelectEmail sEmail = new SelectEmail();
		EnviaEmailSSL e_email = new EnviaEmailSSL();
		SelectsClifor sClifor = new SelectsClifor();
		SelectsClifor sTransp = new SelectsClifor();
		SelectProduto sProduto = new SelectProduto();
		SelectsClifor s_MeuCad = new SelectsClifor();
		InsertEstoque iEstoque = new InsertEstoque();
		classAuxiliarTelas Aux = new classAuxiliarTelas();
		SelectAuxDiversos AuxDiv = new SelectAuxDiversos();
		SelectConfigGerais sConfig = new SelectConfigGerais();
		/// <summary>
		/// Holds ListPedServ, ListProdServ and ListProdAuxServ. The handlers here remove, edit and
		/// reassign items in these lists and call Items.Refresh on the matching grid instead of
		/// querying again.
		/// </summary>
		SelectPedidoServico sPedido = new SelectPedidoServico();
		SelectPrazoPagamento sPrazo = new SelectPrazoPagamento();
		SelectCongGeraisLogo sGerais = new SelectCongGeraisLogo();
		classWebOrcamentoPedido wOrcamentoPedido = new classWebOrcamentoPedido();
		/// <summary>
		/// Mirrors the last argument given to Habilitar. While it is true, Restaurar returns at
		/// once, so a grid selection change cannot overwrite fields the user is editing.
		/// </summary>
		bool Habilit = false;
		/// <summary>
		/// Status filter text chosen in cbxTipoBusca_SelectionChanged and passed unchanged to
		/// BuscaPedidoServ. It starts empty until the combo raises its first selection change.
		/// </summary>
		string TipoBusca = "";
		/// <summary>
		/// Built from the picker's date string by taking its first ten characters and turning '/'
		/// into '.'. A culture that prints dd/MM/yyyy gives dd.MM.yyyy. An empty value in either
		/// field makes BuscaPedidoAsync skip the query.
		/// </summary>
		string DataINI = "";
		string DataFIM = "";
		/// <summary>
		/// "I" makes btnOk_Click insert a new header row and "E" makes it update the selected one.
		/// Habilitar(false) and a completed save reset it to "".
		/// </summary>
		string InsertOuEditeCliente = "";
		/// <summary>
		/// Same switch for the service item: "I" routes to InsertServico and "E" routes to
		/// EditarServico. It is set by btnAdd_Click, EditarCadastro and btnAddServico_Click.
		/// </summary>
		string InsertOuEditeServ = "";
		string email = "";
		int Id_Produto = 0;
		int id_clifor = 0;
		/// <summary>
		/// id_pedido read through MaxIdPed right after InsertCliente. btnOk_Click and the cancel
		/// branch of btnExcluir_Click reselect the row with this id.
		/// </summary>
		int UtimoIdPed = 0;
		int id_transp = 0;
		int id_prazo_pag = 0;
		int id_email = 0;
		int CasasDecimais = 2;
		int id_nfe_entrada = 0;
		string IPI = "0";
		string TipoCadastro = "";
		string ObsProduto = "";
		/// <summary>
		/// Column filter state. mnFiltrarPro_Click fills both from the current cell, and
		/// chkColunaBusca_Unchecked clears them. BuscaPedidoAsync adds an operator to COLUNA only
		/// for the length of one search.
		/// </summary>
		string TEXTO = "";
		string COLUNA = "";
		/// <summary>
		/// False until Inicializa has set both dates; InsertCliente also holds it false while it
		/// resets the pickers. Every entry to BuscaPedidoAsync checks it first.
		/// </summary>
		Boolean PodeBuscar = false;
		string TipoDeNF = "";
		/// <summary>
		/// The product-grid row whose details section was last opened. The timer tick, the
		/// nested-grid context menu, copy and edit handlers all search this row's visual tree for
		/// the nested DataGrid.
		/// </summary>
		DataGridRow row = null;
		/// <summary>
		/// Request passed to the next timer tick: when SelecionaUltimo is true, the tick selects
		/// the aux item whose id equals IdSelecionar, then clears both.
		/// </summary>
		bool SelecionaUltimo = false;
		int IdSelecionar = 0;

		/// <summary>
		/// Setting the two pickers here raises their SelectedDateChanged handlers before PodeBuscar
		/// is true. Those handlers fill DataINI/DataFIM, but their searches return at once, so the
		/// first real query comes from Inicializa.
		/// </summary>
		public OrcamentoServico()
		{
			InitializeComponent();
			cbxDtInicial.SelectedDate = DateTime.Now.AddDays(-30);
			cbxDatafinal.SelectedDate = DateTime.Now;
			Inicializa();

			dispatcherTimer = new DispatcherTimer();
			dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
			// 10 ms is a short delay, not a poll: the tick handler stops the timer before doing
			// its work.
			dispatcherTimer.Interval = TimeSpan.FromMilliseconds(10);


		}

		/// <summary>
		/// Async void, so the constructor carries on while the configuration loads. The dates and
		/// PodeBuscar are set only after that await, which keeps searches off until then.
		/// </summary>
		private async void Inicializa()
		{
			await sConfig.BuscaConfigSitema(SharedVariables.apps.StrConn);
			// With several configuration rows the last one's casas_decimal wins. With none, the
			// field keeps its initial 2.
			foreach (var c in sConfig.ListConfig)
			{
				CasasDecimais = c.casas_decimal;
			}

			// Both pickers were given values in the constructor, so SelectedDate is not null here
			// and Substring(0, 10) takes the date part of the culture's string.
			DataINI = cbxDtInicial.SelectedDate.ToString().Substring(0, 10).Replace('/', '.');
			DataFIM = cbxDatafinal.SelectedDate.ToString().Substring(0, 10).Replace('/', '.');
			// Opened only after both date strings exist, so the search that CarregaLista starts
			// has a full range.
			PodeBuscar = true;
			CarregaLista();
		}
		/// <summary>
		/// Loads the payment terms before the first search. Restaurar and btnBuscaCliente_Click
		/// look up an order's or client's term in sPrazo.ListPrazo, so it has to be filled before
		/// rows get selected.
		/// </summary>
		private async void CarregaLista()
		{
			Thread.CurrentThread.IsBackground = true;

			cbxPrazoPag.ItemsSource = await sPrazo.ListaPrazo(SharedVariables.apps.StrConn);


			BuscaPedido();
		}

		private void CarregaFoto()
		{

		}

		private void btnBuscaNFe_Click(object sender, RoutedEventArgs e)
		{
			if (imgOk.Tag.Equals("D"))
				return;

		
		}

		/// <summary>
		/// Fills the header from a client picked in the BuscaClifor dialog: identity, payment term,
		/// freight type, default transporter, up to two phones and an NFe e-mail. Each lookup after
		/// the dialog awaits the database in turn.
		/// </summary>
		private async void btnBuscaCliente_Click(object sender, RoutedEventArgs e)
		{
			// The "D" Tag on imgOk marks the window as not editing. btnAdd_Click and
			// EditarCadastro set it to "A", and a save or a cancel sets it back to "D".
			if (imgOk.Tag.Equals("D"))
				return;
			BuscaClifor Cad_Clifor = new BuscaClifor()
			{
				Owner = this.Owner,
			};
			Cad_Clifor.ParametroInicial("C", "NFe", false);
			if (Cad_Clifor.ShowDialog() == true)
			{
				if (app.Clifor == null)
					return;

				// A null entry stops the loop. If the dialog returns several clients, each one
				// overwrites the fields, so the last non-null one remains.
				foreach (var c in app.Clifor)
				{
					if (c == null)
						break;

					id_clifor = c.id_clifor;
					edtCnpj.Text = c.cnpj_cpf;
					edtRazaoSocial.Text = c.razaosocial;
					// Matching by id selects the exact object held by the combo's ItemsSource. A
					// client whose term is not in the list leaves the current selection unchanged.
					if (sPrazo.ListPrazo != null)
					{
						foreach (var p in sPrazo.ListPrazo)
						{
							if (p.id == c.id_prazopagamento)
							{
								cbxPrazoPag.SelectedItem = p;
								break;
							}
						}
					}
					// Maps the client's default freight code to a combo index: 0 and 3 give 0, 1
					// and 4 give 1, 2 and 9 give 2, and any other value clears the selection. For
					// example, a client with code 4 gets index 1.
					var padraoFrete = c.default_pagtofrete;
					switch (padraoFrete)
					{
						case 0:
							cbxTipFrete.SelectedIndex = 0;
							break;
						case 1:
							cbxTipFrete.SelectedIndex = 1;
							break;
						case 2:
							cbxTipFrete.SelectedIndex = 2;
							break;
						case 3:
							cbxTipFrete.SelectedIndex = 0;
							break;
						case 4:
							cbxTipFrete.SelectedIndex = 1;
							break;
						case 9:
							cbxTipFrete.SelectedIndex = 2;
							break;
						default:
							cbxTipFrete.SelectedIndex = -1;
							break;
					}

					// Queries transporters by the client's default transporter id. The loop below
					// then checks the id again before copying it into id_transp and edtTransp.
					await sTransp.ListaClifor(SharedVariables.apps.StrConn, "T", "ID", c.transportadorpadrao.ToString());
					if (sTransp.ListClifor != null)
					{
						foreach (var t in sTransp.ListClifor)
						{
							if (t.id_clifor == c.transportadorpadrao)
							{
								id_transp = t.id_clifor;
								edtTransp.Text = t.razaosocial;
								break;
							}
						}
					}
					// Only empty boxes are filled: the first number goes to edtFone1 if it is
					// blank, the next one to edtFone2, and the loop then stops. Numbers left from
					// earlier input are not cleared first.
					await sFone.ListaFone(SharedVariables.apps.StrConn, id_clifor, -1);
					foreach (var f in sFone.ListFone)
					{
						if (edtFone1.Text.Equals(""))
							edtFone1.Text = "(" + f.ddd + ") " + f.numerofone;
						else
						if (edtFone2.Text.Equals(""))
						{
							edtFone2.Text = "(" + f.ddd + ") " + f.numerofone;
							break;
						}
					}

					await sEmail.ListaEmail(SharedVariables.apps.StrConn, id_clifor);
					// Takes the first address flagged email_nfe. If none is flagged, edtEmail
					// keeps whatever it already held.
					foreach (var em in sEmail.ListEmail.Where(x => x.email_nfe))
					{
						edtEmail.Text = em.email;
						break;
					}
				}

			}
		}

		/// <summary>
		/// Picks a transporter with the same dialog in "T" mode. Only id_transp and edtTransp
		/// change; with several results the last non-null one wins, and a null ends the handler.
		/// </summary>
		private void btnBuscaTranp_Click(object sender, RoutedEventArgs e)
		{
			if (imgOk.Tag.Equals("D"))
				return;

			BuscaClifor Cad_Clifor = new BuscaClifor()
			{
				Owner = this.Owner,
			};
			Cad_Clifor.ParametroInicial("T", "T", false);
			if (Cad_Clifor.ShowDialog() == true)
			{
				if (app.Clifor == null)
					return;
				// Returns as soon as an entry is null, so entries after a null are ignored.
				foreach (var c in app.Clifor)
				{
					if (c == null)
						return;
					id_transp = c.id_clifor;
					edtTransp.Text = c.razaosocial; ;
				}

			}
		}

		private async void SalvarFoto_Click(object sender, RoutedEventArgs e)
		{




		}

		private async void ApgFoto_Click(object sender, RoutedEventArgs e)
		{




		}

		private void edtBusca_KeyUp(object sender, KeyEventArgs e)
		{
			if (e.Key == System.Windows.Input.Key.Return)
			{
				BuscaPedido();
			}
		}

		private void btnPesquisa_Click(object sender, RoutedEventArgs e)
		{
			BuscaPedido();
		}

		/// <summary>
		/// Async void wrapper so event handlers can start a search without awaiting it.
		/// InsertCliente calls BuscaPedidoAsync directly because it must have the new rows in the
		/// grid before it selects one.
		/// </summary>
		async private void BuscaPedido()
		{
			await BuscaPedidoAsync();
		}

		/// <summary>
		/// Runs the order query for the date range, TipoBusca and the optional column filter. It
		/// then selects the first row, which fills the detail panes through
		/// GridCliente_SelectionChanged. Afterwards it sets the order menu and Tags from whether
		/// any rows came back.
		/// </summary>
		private async Task BuscaPedidoAsync()
		{
			// Returns before any UI change while PodeBuscar is false. This covers the start-up
			// handlers and the date reset inside InsertCliente.
			if (!PodeBuscar)
				return;
			// COLUNA gets an operator appended below and is restored at the end. That way the next
			// search, or mnFiltrarPro_Click, again sees the bare column name.
			string bkpColuna = COLUNA;
			// The whole query sits inside this check, so no query runs if the checkbox does not
			// exist yet. The empty-list handling after the block still runs on whatever
			// ListPedServ already holds.
			if (chkColunaBusca != null)
			{
				if (chkColunaBusca.IsChecked == true)
				{
					TEXTO = edtBusca.Text.Trim();
					if (COLUNA.Equals("id_pedido"))
					{
						// For the id_pedido column the text must be an integer. Otherwise a
						// message is shown and the method returns, before COLUNA has been changed,
						// so nothing needs restoring.
						if (!Aux.IsInteiro(TEXTO))
						{
							System.Windows.MessageBox.Show("O Valor informado para a pesquisa não é válido para o campo Nº O.P.! O Campo Nº O.P. aceita apenas números!", "SSL - Validação", MessageBoxButton.OK, MessageBoxImage.Information);
							return;
						}
						TEXTO = Aux.StringToInt(TEXTO).ToString();
					}

					// Text columns become a LIKE match with the text wrapped in %. For example,
					// COLUNA "razaosocial" and text abc are sent as "razaosocial like " and
					// "%abc%". Every other column gets " =".
					if (COLUNA.Equals("razaosocial")|| COLUNA.Equals("ped_obs"))
					{
						COLUNA += " like ";
						TEXTO = "%" + edtBusca.Text + "%";
					}
					else
					{
						COLUNA += " =";
					}
				}
				// Either picker cleared turns its string to "", and then no query runs. The grid
				// keeps its previous rows.
				if (!DataINI.Equals("") && !DataFIM.Equals(""))
				{
					
					GridCliente.ItemsSource = await sPedido.BuscaPedidoServ(SharedVariables.apps.StrConn, DataINI, DataFIM, edtBusca.Text.Trim(), TipoBusca, COLUNA, TEXTO);
					if (sPedido.ListPedServ != null && sPedido.ListPedServ.Count>0)
					{
						// Selecting row 0 raises SelectionChanged, which runs Restaurar and loads
						// that order's service items.
						GridCliente.SelectedIndex = 0;
					}
				}
			}
			COLUNA = bkpColuna;
			// A null or empty result clears the item grid, hides the order menu and sets the
			// cancel and delete Tags to the values used when nothing is selected.
			if (sPedido.ListPedServ == null || sPedido.ListPedServ.Count == 0)
			{
				GridProduto.ItemsSource = null;
				gridMenuOrdem.Visibility = Visibility.Hidden;
				imgCancelar.Tag = "ED";
				imgMnExcluir.Tag = "D";
			}
			else
			{
				gridMenuOrdem.Visibility = Visibility.Visible;
			}


		}

		private void GridCliente_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
		{
			mouse.PreviewMouseWheel(GridCliente, e);
		}

		private void GridCliente_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			Restaurar();
		}

		/// <summary>
		/// Copies the selected order into the header fields, sets the toolbar Tags from its phase,
		/// and then loads its service items. Selecting the first item fills the item fields, or
		/// LimparDadosServiço runs when there are none.
		/// </summary>
		private async void Restaurar()
		{
			


			// Skipped while editing, so the user's unsaved input stays in the fields.
			if (Habilit)
				return;
			var myRow = GridCliente.SelectedItem as MyRow;
			if (myRow == null)
			{
				imgEditar.Tag = "D";
				imgCancelar.Tag = "ED";
				imgMnExcluir.Tag = "D";
				return;
			}
			// The ids go into fields because InsertCliente and EditarCliente read id_nfe_entrada
			// and id_transp from these fields, not from the row.
			id_nfe_entrada = myRow.id_nfe_entrada;
			id_transp = myRow.id_transp;
			edtNumNFe.Text = myRow.num_nf_cliente == 0 ? "" : myRow.num_nf_cliente.ToString();
			edtCnpj.Text = myRow.cpf_cnpj;
			// Stores the order's tipo in the shared variable. The delete branch of
			// btnExcluir_Click reads it to word its confirmation.
			SharedVariables.apps.PedidoClienteTipo = myRow.tipo;
			
			edtRazaoSocial.Text = myRow.razao_social;
			edtFone1.Text = myRow.fone_1;
			edtFone2.Text = myRow.fone_2;
			edtEmail.Text = myRow.email;
			// Cleared first so that a term id not found in ListPrazo leaves the combo empty
			// instead of showing the previous order's term.
			cbxPrazoPag.SelectedIndex = -1;
			foreach (var p in sPrazo.ListPrazo)
			{
				if (p.id == myRow.id_prazo_pag)
				{
					cbxPrazoPag.SelectedItem = p;
					break;
				}
			}

			edtTransp.Text = myRow.transp_nome;
			// Only codes 0, 1 and 9 are mapped here. Any other stored code, 2 for example, shows
			// no freight selection.
			switch (myRow.tipo_frete)
			{
				case 0:
					cbxTipFrete.SelectedIndex = 0;
					break;
				case 1:
					cbxTipFrete.SelectedIndex = 1;
					break;
				case 9:
					cbxTipFrete.SelectedIndex = 2;
					break;
				default:
					cbxTipFrete.SelectedIndex = -1;
					break;
			}
			imgCancelar.Tag = "EA";
			imgMnExcluir.Tag = "A";
			imgEditar.Tag = "A";
			// From phase 2 up, e-mail is turned off and the entry item and mnLancarEntrega are
			// turned on; below 2 it is the other way round. imgEditar is "A" in both branches.
			if (myRow.fase_pedido>=2)
            {
				imgEmail.Tag = "D";
				imgLancaProd.Tag = "A";
				mnLancarEntrega.IsEnabled = true;
			}
            else
            {
				imgEmail.Tag = "A";
				imgEditar.Tag = "A";
				imgLancaProd.Tag = "D";
				mnLancarEntrega.IsEnabled = false;
			}
	

			// RichTextBox.AppendText adds to the existing document, so the blocks are cleared
			// first. Without that, notes from earlier selections would pile up.
			edtObsPedido.Document.Blocks.Clear();
			edtObsPedido.AppendText(myRow.ped_obs_geral);

			// The item menu is shown only when the order has items. Selecting item 0 fills the
			// item fields through GridProduto_SelectionChanged.
			GridProduto.ItemsSource = await sPedido.BuscaProdServ(SharedVariables.apps.StrConn, myRow.id_pedido);
			if (sPedido.ListProdServ.Count > 0)
				gridMenu.Visibility = Visibility.Visible;
			else
				gridMenu.Visibility = Visibility.Hidden;
			// With no items, the item fields are cleared explicitly, because
			// GridProduto_SelectionChanged returns on a null selection and would leave the last
			// order's item data in place.
			if (GridProduto.Items != null && GridProduto.Items.Count > 0)
			{
				GridProduto.SelectedIndex = 0;
			}
			else
			{
				LimparDadosServiço();
			}


		}

		private void GridProduto_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			
		}

		private void GridProduto_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
		{
			mouse.PreviewMouseWheel(GridProduto, e);
		}

		/// <summary>
		/// Copies the selected service item into the item fields. A null selection, as when
		/// ItemsSource is reset, returns and leaves the fields as they were.
		/// </summary>
		private void GridProduto_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			var myRow = GridProduto.SelectedItem as ClassProdServ;
			if (myRow == null)
				return;
			edtDescProd.Text = myRow.descricao_prod;
			edtMarca.Text = myRow.marca;
			edtModelo.Text = myRow.modelo;
			edtNumSerie.Text = myRow.num_serie;
			cbxDataFabri.SelectedDate = myRow.data_fabricacao;
			cbxDataPrev.SelectedDate = myRow.data_prev_entrega;
			// The toggle and the Sim/Não label are set together here. tgGarantia_MouseLeftButtonUp
			// keeps them in step when the user clicks.
			tgGarantia.trocaStatus(myRow.em_garantia);
			if (myRow.em_garantia)
				txtGarantia.Text = "Sim";
			else
				txtGarantia.Text = "Não";
			// Each RichTextBox is cleared before AppendText, for the same reason as in Restaurar.
			edtDescServ.Document.Blocks.Clear();
			edtDescServ.AppendText(myRow.desc_servico_cli);
			edtServRealizado.Document.Blocks.Clear();
			edtServRealizado.AppendText(myRow.desc_serv_realizado);

			CarregaFoto();

		}

		/// <summary>
		/// Starts a new order. The type dialog reports its choice through
		/// SharedVariables.apps.PedidoClienteTipo: "O" gives TipoCadastro "O" and sets the status
		/// filter to index 0; any other answer gives "S". Cancelling the dialog leaves everything
		/// as it was.
		/// </summary>
		private void btnAdd_Click(object sender, RoutedEventArgs e)
		{
			if (imgAdd.Tag.Equals("D"))
				return;

            PedidoDialogTipoCad td = new PedidoDialogTipoCad()
            {
                Owner = this.Owner
            };
            td.TipoDialog("Serviço");
            if (td.ShowDialog() == true)
            {
				// TipoCadastro later decides fase_pedido and novo_servico in InsertCliente, and
				// tipo is written from it as it stands.
				TipoCadastro = SharedVariables.apps.PedidoClienteTipo;
				if (TipoCadastro.Equals("O"))
				{
					TipoCadastro = "O";
					cbxTipoBusca.SelectedIndex = 0;
				}
				else
				{
					TipoCadastro = "S";
				}					
            }
            else
            {
				return;
			}
			// The item list and grid are emptied so InsertServico and btnAddServico_Click start
			// from a new order with no items shown.
			if (sPedido.ListProdServ != null)
				sPedido.ListProdServ.Clear();
			GridProduto.ItemsSource = null;
			InsertOuEditeCliente = "I";
			InsertOuEditeServ= "I";
			Habilitar(true);
			imgAdd.Tag = "D";
			imgEditar.Tag = "D";
			imgOk.Tag = "A";
			imgCancelar.Tag = "CA";
			imgMnExcluir.Tag = "D";
			imgEmail.Tag = "D";
			Limpar();


		}

		private void btnEditar_Click(object sender, RoutedEventArgs e)
		{
			EditarCadastro();
		}

		/// <summary>
		/// Enters edit mode on the selected order. Items are inserted when the order has none and
		/// updated otherwise. The first item is selected when none is, so EditarServico has a
		/// target.
		/// </summary>
		public void EditarCadastro()
		{
			if (imgEditar.Tag.Equals("D"))
				return;
			InsertOuEditeCliente = "E";
			// A null or empty item list makes a following save insert the item instead of updating
			// it.
			if (sPedido.ListProdServ == null || sPedido.ListProdServ.Count == 0)
				InsertOuEditeServ = "I";
			else
				InsertOuEditeServ = "E";

			Habilitar(true);
			imgAdd.Tag = "D";
			imgEditar.Tag = "D";
			imgOk.Tag = "A";
			imgCancelar.Tag = "CA";
			imgMnExcluir.Tag = "D";
			// EditarServico returns false without a selected item, so one is picked here when the
			// list has rows.
			if (sPedido.ListProdServ != null)
			{
				var myRow = GridProduto.SelectedItem as ClassProdServ;
				if (myRow == null)
				{
					if (sPedido.ListProdServ.Count > 0)
						GridProduto.SelectedIndex = 0;
				}
			}
		}

		/// <summary>
		/// Only the client name is required; every other header field may be blank and is stored as
		/// NULL.
		/// </summary>
		private bool VerificaPedido()
		{
			if (edtRazaoSocial.Text.Equals(""))
			{
				System.Windows.MessageBox.Show("O Campo Cliente é de preenchimento Obrigatório!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
				
				return false;
			}

			else
				return true;
		}

		/// <summary>
		/// Saves the header and then the service item according to the two mode fields. Any failing
		/// step returns and leaves the window in edit mode, so the user can correct the input and
		/// press OK again.
		/// </summary>
		private async void btnOk_Click(object sender, RoutedEventArgs e)
		{
			
			if (imgOk.Tag.Equals("D"))
				return;
			if (!VerificaPedido())
				return;
			if (InsertOuEditeCliente.Equals("I"))
			{
				if (!await InsertCliente())
					return;
				// The header mode becomes "E" before the item insert. If InsertServico then fails,
				// the next OK updates the header row that now exists instead of inserting a second
				// one.
				InsertOuEditeCliente = "E";
				if (!await InsertServico())
					return;

			}
			else
			{
				if (!await EditarCliente())
					return;
				// In edit mode the header update runs first, then the item insert or update chosen
				// by InsertOuEditeServ.
				if (InsertOuEditeServ.Equals("I"))
				{
					if (!await InsertServico())
						return;
				}
				else
				{
					if (!await EditarServico())
						return;

				}

			}

			// Save finished: both modes are cleared, fields are locked and the Tags go back to
			// browsing values.
			InsertOuEditeCliente = "";
			InsertOuEditeServ = "";
			Habilitar(false);

			imgAdd.Tag = "A";
			imgOk.Tag = "D";
			imgEditar.Tag = "A";
			imgCancelar.Tag = "EA";
			imgMnExcluir.Tag = "A";
			// The order menu and e-mail Tag are turned on only when the order has at least one
			// item.
			if (sPedido.ListProdServ != null)
			{
				if (sPedido.ListProdServ.Count > 0)
				{
					gridMenuOrdem.Visibility = Visibility.Visible;
					imgEmail.Tag = "A";
				}
			}
			// Moves the selection to the row with id UtimoIdPed. That field is set only by
			// InsertCliente, so after a plain edit with no such row in the grid the selection
			// stays where it is.
			if (GridCliente.ItemsSource != null)
			{
				foreach (MyRow drv in GridCliente.ItemsSource)
				{
					if (drv.id_pedido == UtimoIdPed)
					{
						GridCliente.SelectedItem = drv;
						GridCliente.ScrollIntoView(drv);
						GridCliente.Focus();
						break;
					}
				}
			}


		}

		/// <summary>
		/// Inserts a header row from the form fields, turning blank text, zero ids and empty
		/// selections into NULL. It then reloads the last 30 days and selects the new row. It
		/// returns false on a database error, which stops btnOk_Click and btnAddServico_Click.
		/// </summary>
		async private Task<Boolean> InsertCliente()
		{
			
			// A TextRange over the whole document includes its trailing paragraph break, so the
			// value is trimmed before the emptiness test and before storing.
			string ObsPedido = new TextRange(edtObsPedido.Document.ContentStart, edtObsPedido.Document.ContentEnd).Text;

			try
			{
				using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
				{
					Conex1.Open();


					string INSERT = "insert into pedido_serv_cliente (id_clifor, cpf_cnpj, razao_social," +
															   " fase_pedido, id_user, tipo_frete, " +
															   " id_transp, fone_1, fone_2, email," +
															   " id_prazo_pag, tipo, num_nf_cliente, novo_servico, " +
															   " id_nfe_entrada, ped_obs_geral)" +
															   " values (@id_clifor, @cpf_cnpj, @razao_social," +
															   " @fase_pedido, @id_user, @tipo_frete, " +
															   " @id_transp, @fone_1, @fone_2, @email, " +
															   " @id_prazo_pag, @tipo, @num_nf_cliente, @novo_servico, " +
															   " @id_nfe_entrada, @ped_obs_geral)";

					using (NpgsqlCommand pgCom = new NpgsqlCommand(INSERT, Conex1))
					{
						// An id of 0 means no client was chosen through the lookup dialog, and it
						// is stored as NULL.
						if (id_clifor == 0)
							pgCom.Parameters.AddWithValue("id_clifor", DBNull.Value);
						else
							pgCom.Parameters.AddWithValue("id_clifor", id_clifor);
						if (edtCnpj.Text.Trim().Equals(""))
							pgCom.Parameters.AddWithValue("cpf_cnpj", DBNull.Value);
						else
							pgCom.Parameters.AddWithValue("cpf_cnpj", edtCnpj.Text.Trim());
						pgCom.Parameters.AddWithValue("razao_social", edtRazaoSocial.Text.Trim());
						// TipoCadastro "O" starts the row at fase_pedido 2 and novo_servico false.
						// Any other type starts at 3 with novo_servico true.
						if (TipoCadastro.Equals("O"))
                        {
							pgCom.Parameters.AddWithValue("fase_pedido", 2);
						}
                        else {
							pgCom.Parameters.AddWithValue("fase_pedido", 3);
						}
							pgCom.Parameters.AddWithValue("id_user", SharedVariables.apps.id_user);
						// The stored freight code is the first character of the combo's display
						// text converted by StringToInt. The stored digit is therefore whatever
						// digit the chosen item's text starts with.
						if (cbxTipFrete.SelectedIndex == -1)
							pgCom.Parameters.AddWithValue("tipo_frete", DBNull.Value);
						else
							pgCom.Parameters.AddWithValue("tipo_frete", Aux.StringToInt(cbxTipFrete.Text.Substring(0, 1).Trim()));
						if (id_transp == 0)
						{
							pgCom.Parameters.AddWithValue("id_transp", DBNull.Value);
						}
						else
						{
							pgCom.Parameters.AddWithValue("id_transp", id_transp);
						}

						if (edtFone1.Text.Trim().Equals(""))
							pgCom.Parameters.AddWithValue("fone_1", DBNull.Value);
						else
							pgCom.Parameters.AddWithValue("fone_1", edtFone1.Text.Trim());
						if (edtFone2.Text.Trim().Equals(""))
							pgCom.Parameters.AddWithValue("fone_2", DBNull.Value);
						else
							pgCom.Parameters.AddWithValue("fone_2", edtFone2.Text.Trim());
						if (edtEmail.Text.Trim().Equals(""))
							pgCom.Parameters.AddWithValue("email", DBNull.Value);
						else
							pgCom.Parameters.AddWithValue("email", edtEmail.Text.Trim());
						var x = (classPrazoPagamento)cbxPrazoPag.SelectedItem;
						if (x == null)
							pgCom.Parameters.AddWithValue("id_prazo_pag", DBNull.Value);
						else
							pgCom.Parameters.AddWithValue("id_prazo_pag", x.id);
						pgCom.Parameters.AddWithValue("tipo", TipoCadastro);

						if (edtNumNFe.Text.Trim().Equals(""))
							pgCom.Parameters.AddWithValue("num_nf_cliente", DBNull.Value);
						else
							pgCom.Parameters.AddWithValue("num_nf_cliente", Aux.StringToInt(edtNumNFe.Text));

						if (id_nfe_entrada == 0)
							pgCom.Parameters.AddWithValue("id_nfe_entrada", DBNull.Value);
						else
							pgCom.Parameters.AddWithValue("id_nfe_entrada", id_nfe_entrada);

						// novo_servico is derived from the same TipoCadastro test as fase_pedido
						// above.
						if (TipoCadastro.Equals("O"))
							pgCom.Parameters.AddWithValue("novo_servico", false);
						else
							pgCom.Parameters.AddWithValue("novo_servico", true);

						if (ObsPedido.Trim().Equals(""))
							pgCom.Parameters.AddWithValue("ped_obs_geral", DBNull.Value);
						else
							pgCom.Parameters.AddWithValue("ped_obs_geral", ObsPedido.Trim());

						pgCom.ExecuteNonQuery();
					}
				}
			}
			catch (Exception ex)
			{

				// When Aux.MessagemErrosPostgres returns false, the exception is e-mailed through
				// EnviaErro and its message shown. In every case the method returns false.
				if (!Aux.MessagemErrosPostgres(ex.ToString()))
				{
					e_email.EnviaErro("OrcamentoServico - Insert()", ex.ToString());
					System.Windows.MessageBox.Show(ex.Message);
				}
				return false;
			}

			// The new order's id is taken as the value MaxIdPed returns right after the insert.
			UtimoIdPed = await sPedido.MaxIdPed(SharedVariables.apps.StrConn);
			// Resets the range to the last 30 days ending today. The search waits until both
			// dates are set.
			PodeBuscar = false;
			cbxDtInicial.SelectedDate = DateTime.Now.AddDays(-30);
			cbxDatafinal.SelectedDate = DateTime.Now;
			PodeBuscar = true;
			// Awaited, not fired through BuscaPedido, so the grid holds the new rows before the
			// loop below looks for UtimoIdPed.
			await BuscaPedidoAsync();
			if (GridCliente.ItemsSource != null)
			{
				foreach (MyRow drv in GridCliente.ItemsSource)
				{
					if (drv.id_pedido == UtimoIdPed)
					{
						GridCliente.SelectedItem = drv;
						GridCliente.ScrollIntoView(drv);
						GridCliente.Focus();
					}
				}
			}
			AuxTelas.AllowUIToUpdate();
			return true;
		}

		/// <summary>
		/// Updates the selected order's header from the fields, then copies the same values into
		/// the matching ListPedServ entry so the grid shows them without another query. It returns
		/// false when no order is selected or the update fails.
		/// </summary>
		async private Task<Boolean> EditarCliente()
		{
			
			var myRow = GridCliente.SelectedItem as MyRow;
			if (myRow == null)
				return false;
			string ObsPedido = new TextRange(edtObsPedido.Document.ContentStart, edtObsPedido.Document.ContentEnd).Text;

			try
			{
				using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
				{
					Conex1.Open();


					// fase_pedido and tipo are not in this UPDATE; phase and type change only
					// through the context-menu handlers.
					string INSERT = "update pedido_serv_cliente set id_clifor = @id_clifor, cpf_cnpj = @cpf_cnpj," +
															  " razao_social = @razao_social, tipo_frete = @tipo_frete," +
															  " id_transp = @id_transp," +
															  " fone_1 = @fone_1, fone_2 = @fone_2, email = @email," +
															  " id_prazo_pag = @id_prazo_pag, id_nfe_entrada = @id_nfe_entrada," +
															  " num_nf_cliente = @num_nf_cliente, ped_obs_geral = @ped_obs_geral" +
															  " where id_pedido = @id_pedido";
					using (NpgsqlCommand pgCom = new NpgsqlCommand(INSERT, Conex1))
					{
						pgCom.Parameters.AddWithValue("id_pedido", myRow.id_pedido);
						if (id_clifor == 0)
							pgCom.Parameters.AddWithValue("id_clifor", DBNull.Value);
						else
							pgCom.Parameters.AddWithValue("id_clifor", id_clifor);
						if (edtCnpj.Text.Trim().Equals(""))
							pgCom.Parameters.AddWithValue("cpf_cnpj", DBNull.Value);
						else
							pgCom.Parameters.AddWithValue("cpf_cnpj", edtCnpj.Text.Trim());
						pgCom.Parameters.AddWithValue("razao_social", edtRazaoSocial.Text.Trim());
						if (cbxTipFrete.SelectedIndex == -1)
							pgCom.Parameters.AddWithValue("tipo_frete", DBNull.Value);
						else
							pgCom.Parameters.AddWithValue("tipo_frete", Aux.StringToInt(cbxTipFrete.Text.Substring(0, 1).Trim()));
						if (id_transp == 0)
						{
							pgCom.Parameters.AddWithValue("id_transp", DBNull.Value);
						}
						else
						{
							pgCom.Parameters.AddWithValue("id_transp", id_transp);
						}

						if (edtFone1.Text.Trim().Equals(""))
							pgCom.Parameters.AddWithValue("fone_1", DBNull.Value);
						else
							pgCom.Parameters.AddWithValue("fone_1", edtFone1.Text.Trim());
						if (edtFone2.Text.Trim().Equals(""))
							pgCom.Parameters.AddWithValue("fone_2", DBNull.Value);
						else
							pgCom.Parameters.AddWithValue("fone_2", edtFone2.Text.Trim());
						if (edtEmail.Text.Trim().Equals(""))
							pgCom.Parameters.AddWithValue("email", DBNull.Value);
						else
							pgCom.Parameters.AddWithValue("email", edtEmail.Text.Trim());
						var x = (classPrazoPagamento)cbxPrazoPag.SelectedItem;
						if (x == null)
							pgCom.Parameters.AddWithValue("id_prazo_pag", DBNull.Value);
						else
							pgCom.Parameters.AddWithValue("id_prazo_pag", x.id);

						if (edtNumNFe.Text.Trim().Equals(""))
							pgCom.Parameters.AddWithValue("num_nf_cliente", DBNull.Value);
						else
							pgCom.Parameters.AddWithValue("num_nf_cliente", Aux.StringToInt(edtNumNFe.Text));

						if (id_nfe_entrada == 0)
							pgCom.Parameters.AddWithValue("id_nfe_entrada", DBNull.Value);
						else
							pgCom.Parameters.AddWithValue("id_nfe_entrada", id_nfe_entrada);

						if (TipoCadastro.Equals("O"))
							pgCom.Parameters.AddWithValue("novo_servico", false);
						else
							pgCom.Parameters.AddWithValue("novo_servico", true);

						if (ObsPedido.Trim().Equals(""))
							pgCom.Parameters.AddWithValue("ped_obs_geral", DBNull.Value);
						else
							pgCom.Parameters.AddWithValue("ped_obs_geral", ObsPedido.Trim());

						pgCom.ExecuteNonQuery();
					}
				}
			}
			catch (Exception ex)
			{

				if (!Aux.MessagemErrosPostgres(ex.ToString()))
				{
					e_email.EnviaErro("OrcamentoServico - EditarCliente()", ex.ToString());
					System.Windows.MessageBox.Show(ex.Message);
				}
				return false;
			}




			// Mirrors the saved values into the in-memory row. When the freight or term combo is
			// empty, the row keeps its previous tipo_frete or id_prazo_pag.
			foreach (var c in sPedido.ListPedServ.Where(x => x.id_pedido == myRow.id_pedido))
			{
				c.id_clifor = id_clifor;
				c.cpf_cnpj = edtCnpj.Text.Trim();
				c.razao_social = edtRazaoSocial.Text.Trim();
				if (!(cbxTipFrete.SelectedIndex == -1))
					c.tipo_frete = Aux.StringToInt(cbxTipFrete.Text.Substring(0, 1).Trim());
				c.id_transp = id_transp;
				c.transp_nome = edtTransp.Text.Trim();
				c.fone_1 = edtFone1.Text.Trim();
				c.fone_2 = edtFone2.Text.Trim();
				c.email = edtEmail.Text.Trim();
				var x = (classPrazoPagamento)cbxPrazoPag.SelectedItem;
				if (x != null)
					c.id_prazo_pag = x.id;
				c.id_nfe_entrada = id_nfe_entrada;
				c.num_nf_cliente = Aux.StringToInt(edtNumNFe.Text);
				c.ped_obs_geral = ObsPedido;
			}
			GridCliente.Items.Refresh();
			return true;
		}

		/// <summary>
		/// Inserts one service item for the selected order from the item fields. It then takes
		/// MaxIdServ as the new item's id, reloads the order's items and selects the new one.
		/// </summary>
		async private Task<Boolean> InsertServico()
		{
			string desc_servico_cli = new TextRange(edtDescServ.Document.ContentStart, edtDescServ.Document.ContentEnd).Text;
			string desc_serv_realizado = new TextRange(edtServRealizado.Document.ContentStart, edtServRealizado.Document.ContentEnd).Text;

			// The order must be selected in GridCliente; on an insert path InsertCliente has just
			// selected it.
			var item = GridCliente.SelectedItem as MyRow;
			if (item == null)
			{

				return false;
			}
			// A blank product description counts as success with nothing inserted, so a header can
			// be saved without any item.
			if (edtDescProd.Text.Trim().Equals(""))
				return true;
			try
			{
				using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
				{
					Conex1.Open();

					string INSERT = "insert into pedido_prod_servico (id_ped_serv, descricao_prod, marca, modelo, num_serie, data_fabricacao, em_garantia, desc_servico_cli, desc_serv_realizado, data_prev_entrega) values (" +
															   "@id_ped_serv, @descricao_prod, @marca, @modelo, @num_serie, @data_fabricacao, @em_garantia, @desc_servico_cli, @desc_serv_realizado, @data_prev_entrega)";


					using (NpgsqlCommand pgCom = new NpgsqlCommand(INSERT, Conex1))
					{
						pgCom.Parameters.AddWithValue("id_ped_serv", item.id_pedido);
						pgCom.Parameters.AddWithValue("descricao_prod", edtDescProd.Text.Trim());
						if (edtMarca.Text.Trim().Equals(""))
							pgCom.Parameters.AddWithValue("marca", DBNull.Value);
						else
							pgCom.Parameters.AddWithValue("marca", edtMarca.Text.Trim());
						if (edtModelo.Text.Trim().Equals(""))
							pgCom.Parameters.AddWithValue("modelo", DBNull.Value);
						else
							pgCom.Parameters.AddWithValue("modelo", edtModelo.Text.Trim());
						if (edtNumSerie.Text.Trim().Equals(""))
							pgCom.Parameters.AddWithValue("num_serie", DBNull.Value);
						else
							pgCom.Parameters.AddWithValue("num_serie", edtNumSerie.Text.Trim());
						if (!cbxDataFabri.SelectedDate.HasValue)
							pgCom.Parameters.AddWithValue("data_fabricacao", DBNull.Value);
						else
							pgCom.Parameters.AddWithValue("data_fabricacao", cbxDataFabri.SelectedDate);
						if (!cbxDataPrev.SelectedDate.HasValue)
							pgCom.Parameters.AddWithValue("data_prev_entrega", DBNull.Value);
						else
							pgCom.Parameters.AddWithValue("data_prev_entrega", cbxDataPrev.SelectedDate);
						if (string.IsNullOrEmpty(desc_servico_cli.Trim()))
							pgCom.Parameters.AddWithValue("desc_servico_cli", DBNull.Value);
						else
							pgCom.Parameters.AddWithValue("desc_servico_cli", desc_servico_cli.Trim());
						if (string.IsNullOrEmpty(desc_serv_realizado.Trim()))
							pgCom.Parameters.AddWithValue("desc_serv_realizado", DBNull.Value);
						else
							pgCom.Parameters.AddWithValue("desc_serv_realizado", desc_serv_realizado.Trim());
						pgCom.Parameters.AddWithValue("em_garantia", tgGarantia.Toggled1);

						pgCom.ExecuteNonQuery();

					}


				}


			}
			catch (Exception ex)
			{


				if (!Aux.MessagemErrosPostgres(ex.ToString()))
				{
					e_email.EnviaErro("OrcamentoServico - InsertServico()", ex.ToString());
					System.Windows.MessageBox.Show(ex.Message);
				}
				return false;
			}

			// Read after the insert and used only to find the new item in the reloaded list.
			int Id_serv = await sPedido.MaxIdServ(SharedVariables.apps.StrConn);
			GridProduto.ItemsSource = await sPedido.BuscaProdServ(SharedVariables.apps.StrConn, item.id_pedido);
			if (GridProduto.ItemsSource != null)
			{
				foreach (ClassProdServ drv in GridProduto.ItemsSource)
				{
					if (drv.id == Id_serv)
					{
						GridProduto.SelectedItem = drv;
						GridProduto.ScrollIntoView(drv);
						GridProduto.Focus();
					}
				}
			}
			return true;

		}

		/// <summary>
		/// Updates the selected service item from the item fields and mirrors the values into
		/// ListProdServ. It returns false with no selection or on error, and true without updating
		/// when the description is blank.
		/// </summary>
		async private Task<Boolean> EditarServico()
		{
			var item = GridProduto.SelectedItem as ClassProdServ;
			if (item == null)
				return false;
			string desc_servico_cli = new TextRange(edtDescServ.Document.ContentStart, edtDescServ.Document.ContentEnd).Text;
			string desc_serv_realizado = new TextRange(edtServRealizado.Document.ContentStart, edtServRealizado.Document.ContentEnd).Text;
			// Same blank-description rule as InsertServico: the header save still counts as
			// successful.
			if (edtDescProd.Text.Trim().Equals(""))
				return true;
			try
			{
				using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
				{
					Conex1.Open();


					string UPDATE = "update pedido_prod_servico set " +
						"descricao_prod = @descricao_prod, marca = @marca, modelo = @modelo, " +
						"num_serie = @num_serie, data_fabricacao = @data_fabricacao, em_garantia = @em_garantia, " +
						"desc_servico_cli = @desc_servico_cli, desc_serv_realizado = @desc_serv_realizado, " +
						"data_prev_entrega =  @data_prev_entrega" +
						" where id = @id;";

					using (NpgsqlCommand pgCom = new NpgsqlCommand(UPDATE, Conex1))
					{
						pgCom.Parameters.AddWithValue("id", item.id);
						pgCom.Parameters.AddWithValue("descricao_prod", edtDescProd.Text.Trim());
						if(edtMarca.Text.Trim().Equals(""))
							pgCom.Parameters.AddWithValue("marca", DBNull.Value);
						else
							pgCom.Parameters.AddWithValue("marca", edtMarca.Text.Trim());
						if (edtModelo.Text.Trim().Equals(""))
							pgCom.Parameters.AddWithValue("modelo", DBNull.Value);
						else
							pgCom.Parameters.AddWithValue("modelo", edtModelo.Text.Trim());
						if (edtNumSerie.Text.Trim().Equals(""))
							pgCom.Parameters.AddWithValue("num_serie", DBNull.Value);
						else
							pgCom.Parameters.AddWithValue("num_serie", edtNumSerie.Text.Trim());
						if (!cbxDataFabri.SelectedDate.HasValue)
							pgCom.Parameters.AddWithValue("data_fabricacao", DBNull.Value);
						else
							pgCom.Parameters.AddWithValue("data_fabricacao", cbxDataFabri.SelectedDate);
						if (!cbxDataPrev.SelectedDate.HasValue)
							pgCom.Parameters.AddWithValue("data_prev_entrega", DBNull.Value);
						else
							pgCom.Parameters.AddWithValue("data_prev_entrega", cbxDataPrev.SelectedDate);
						if(string.IsNullOrEmpty(desc_servico_cli.Trim()))
							pgCom.Parameters.AddWithValue("desc_servico_cli", DBNull.Value);
						else
							pgCom.Parameters.AddWithValue("desc_servico_cli", desc_servico_cli.Trim());
						if(string.IsNullOrEmpty(desc_serv_realizado.Trim()))
							pgCom.Parameters.AddWithValue("desc_serv_realizado", DBNull.Value);
						else
							pgCom.Parameters.AddWithValue("desc_serv_realizado", desc_serv_realizado.Trim());
						pgCom.Parameters.AddWithValue("em_garantia", tgGarantia.Toggled1);

						pgCom.ExecuteNonQuery();

					}




				}


			}
			catch (Exception ex)
			{


				if (!Aux.MessagemErrosPostgres(ex.ToString()))
				{
					e_email.EnviaErro("OrcamentoServico - EditarServico()", ex.ToString());
					System.Windows.MessageBox.Show(ex.Message);
				}
				return false;
			}




			foreach (var c in sPedido.ListProdServ.Where(x => x.id == item.id))
			{
				c.descricao_prod = edtDescProd.Text.Trim();
				c.marca = edtMarca.Text.Trim();
				c.modelo = edtModelo.Text.Trim();
				c.num_serie = edtNumSerie.Text.Trim();
				// A cleared date goes to the database as NULL, but in memory it becomes
				// DateTime.MinValue, since the property is set from new DateTime().
				c.data_fabricacao = cbxDataFabri.SelectedDate ?? new DateTime();
				c.em_garantia = tgGarantia.Toggled1;
				c.desc_servico_cli = desc_servico_cli.Trim();
				c.desc_serv_realizado = desc_serv_realizado.Trim();
				c.data_prev_entrega = cbxDataPrev.SelectedDate ?? new DateTime();
			}

			GridProduto.Items.Refresh();
			return true;
		}

		/// <summary>
		/// Deletes the selected order from its context menu, but only while imgCancelar's Tag is
		/// "EA". The web version calls DeletaPedidoCliente. The local version deletes the order's
		/// items and then the order row, and updates both lists after each step.
		/// </summary>
		async private void MenuItem_Click(object sender, RoutedEventArgs e)
		{
			var myRow = GridCliente.SelectedItem as MyRow;
			if (myRow == null)
				return;
			string Msg = "";

			// Any other Tag, such as "CA" during editing, makes the menu item do nothing.
			if (imgCancelar.Tag.Equals("EA"))
			{
				
				InsertOuEditeCliente = "";
				if (myRow == null)
					return;
				if (imgCancelar.Tag.Equals("D"))
					return;
				// Orders past phase 2 are refused with a message chosen by tipo.
				if (myRow.fase_pedido > 2)
				{
					if (myRow.tipo.Equals("O"))
						Msg = "Este Orçamento não pode mais ser excluido!";
					else if (myRow.tipo.Equals("P") || myRow.tipo.Equals("V"))
						Msg = "Este Pedido não pode mais ser excluido!";

					System.Windows.MessageBox.Show(Msg, "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
					return;
				}
				// Only tipo "O", "P" and "V" get a prefix. For any other tipo, "S" for example,
				// the question shows just the client name.
				if (myRow.tipo.Equals("O"))
					Msg = "Deseja excluir este Orçamento emitido para:\r\n\r\n";
				else if (myRow.tipo.Equals("P") || myRow.tipo.Equals("V"))
					Msg = "Deseja excluir este Pedido emitido para:\r\n\r\n";

				MessageBoxResult result = System.Windows.MessageBox.Show(Msg + myRow.razao_social + "\r\n" , "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
				switch (result)
				{
					case MessageBoxResult.Yes:
						// The web path clears the item list and removes the order from ListPedServ
						// only when DeletaPedidoCliente returns true.
						if (SharedVariables.apps.VersaoWeb)
						{
							if(await wOrcamentoPedido.DeletaPedidoCliente(myRow.id_pedido.ToString()))
							{
								sPedido.ListProdServ.Clear();
								GridProduto.Items.Refresh();
								Limpar();
								sPedido.ListPedServ.RemoveAt(GridCliente.SelectedIndex);
								GridCliente.Items.Refresh();
							}
						}
						else
						{
							using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
							{
								Conex1.Open();
								if (myRow != null)
								{
									// Items go first. If this delete throws, the handler reports
									// it and returns before the order delete is tried.
									string DELETE_PROD = "delete from pedido_prod_servico where id_ped_serv = @id_pedido";
									using (NpgsqlCommand pgCom = new NpgsqlCommand(DELETE_PROD, Conex1))
									{
										pgCom.Parameters.AddWithValue("id_pedido", myRow.id_pedido);
										try
										{
											pgCom.ExecuteNonQuery();
											sPedido.ListProdServ.Clear();

											GridProduto.Items.Refresh();
											Limpar();
										}
										catch (Exception ex)
										{
											e_email.EnviaErro("OrçamentoPedido - MenuItem_Click()", ex.ToString());
											System.Windows.MessageBox.Show(ex.ToString());
											return;
										}
									}

									// RemoveAt uses the grid's SelectedIndex as the list index,
									// which relies on GridCliente showing ListPedServ in the same
									// order.
									string DELETE_ORDEM = "delete from pedido_serv_cliente where id_pedido = @id_pedido";
									using (NpgsqlCommand pgCom = new NpgsqlCommand(DELETE_ORDEM, Conex1))
									{
										pgCom.Parameters.AddWithValue("id_pedido", myRow.id_pedido);
										try
										{
											pgCom.ExecuteNonQuery();
											sPedido.ListPedServ.RemoveAt(GridCliente.SelectedIndex);
											GridCliente.Items.Refresh();
										}
										catch (Exception ex)
										{
											e_email.EnviaErro("OrçamentoPedido - MenuItem_Click()", ex.ToString());
											System.Windows.MessageBox.Show(ex.ToString());
										}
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
		/// Serves two roles, chosen by imgCancelar's Tag. "CA" cancels an edit in progress. "EA"
		/// deletes the selected order after a confirmation, provided its phase is 2 or lower.
		/// </summary>
		async private void btnExcluir_Click(object sender, RoutedEventArgs e)
		{
			var myRow = GridCliente.SelectedItem as MyRow;

			// Cancel branch: with an order still selected, editing stays available; without one,
			// the fields are cleared and editing is turned off. The fields are not reloaded from
			// the row.
			if (imgCancelar.Tag.Equals("CA"))
			{
				InsertOuEditeCliente = "";
				if (myRow != null)
				{
					if (myRow.fase_pedido >= 3)
					{
						imgEditar.Tag = "A";
					}
					else
					{
						

						imgEditar.Tag = "A";
						
						

					}
				}
				else
				{
					imgEditar.Tag = "D";
					Limpar();
				}
				Habilitar(false);


				imgAdd.Tag = "A";
				imgOk.Tag = "D";
				imgCancelar.Tag = "EA";
				imgMnExcluir.Tag = "A";
				foreach (MyRow drv in GridCliente.ItemsSource)
				{
					if (drv.id_pedido == UtimoIdPed)
					{
						GridCliente.SelectedItem = drv;
						GridCliente.ScrollIntoView(drv);
						GridCliente.Focus();
						break;
					}
				}
			}
			else if (imgCancelar.Tag.Equals("EA"))
			{
				// Delete branch: same phase limit as MenuItem_Click. The confirmation text comes
				// from PedidoClienteTipo, which Restaurar set from the selected row.
				InsertOuEditeCliente = "";
				if (myRow == null)
					return;
				if (imgCancelar.Tag.Equals("D"))
					return;
				if (myRow.fase_pedido > 2)
				{
					System.Windows.MessageBox.Show("Este pedido de venda/orçamento não pode mais ser excluida!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
					return;
				}

				// Only "V" gives the sales-order wording; every other type is worded as a quote.
				string Tipo = "";
				if (SharedVariables.apps.PedidoClienteTipo.Equals("V"))
					Tipo = "Deseja excluir este pedido de venda emitido";
				else
					Tipo = "Deseja excluir este orçamento emitido";
				MessageBoxResult result = System.Windows.MessageBox.Show(Tipo + " para:\r\n\r\n" + myRow.razao_social + "\r\n" , "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
				switch (result)
				{
					case MessageBoxResult.Yes:


						if (myRow != null)
						{
							// Items are deleted before the order. A false result from ExcSql stops
							// the handler before the next step and before the lists change.
							string DELETE_PROD = "delete from pedido_prod_servico where id_ped_serv = '" + myRow.id_pedido.ToString() + "'";
							if (!await SQL.ExcSql(SharedVariables.apps.StrConn, DELETE_PROD))
								return;
							sPedido.ListProdServ.Clear();
							GridProduto.Items.Refresh();

							string DELETE_ORDEM = "delete from pedido_serv_cliente where id_pedido = '" + myRow.id_pedido.ToString() + "'";
							if (!await SQL.ExcSql(SharedVariables.apps.StrConn, DELETE_ORDEM))
								return;
							sPedido.ListPedServ.RemoveAt(GridCliente.SelectedIndex);
							GridCliente.Items.Refresh();
							Limpar();
						}

						break;
					case MessageBoxResult.No:
						break;
				}
			}


		}

		private void btnAtualizar_Click(object sender, RoutedEventArgs e)
		{
		}

		async private void btnEmail_Click(object sender, RoutedEventArgs e)
		{
			var myRow = GridCliente.SelectedItem as MyRow;
			if (myRow == null)
				return;

			
		}

		/// <summary>
		/// Clears the header fields and resets the three ids to 0, so an insert that follows does
		/// not carry the previous client, transporter or NF entry into the new row.
		/// </summary>
		private void Limpar()
		{
			id_nfe_entrada = 0;
			id_clifor = 0;
			id_transp = 0;
			edtCnpj.Text = "";
			edtRazaoSocial.Text = "";
			cbxPrazoPag.SelectedIndex = -1;
			edtTransp.Text = "";
			cbxTipFrete.SelectedIndex = -1;
			edtEmail.Text = "";
			edtFone1.Text = "";
			edtFone2.Text = "";
			edtObsPedido.Document.Blocks.Clear();
			LimparDadosServiço();


		}
		/// <summary>
		/// Clears the service item fields and both description documents; Restaurar also calls it
		/// when an order has no items.
		/// </summary>
		private void LimparDadosServiço()
		{			
			edtDescProd.Text = "";
			edtMarca.Text = "";
			edtModelo.Text = "";
			edtNumNFe.Text = ""; 
			edtNumSerie.Text = "";
			cbxDataFabri.SelectedDate = null;
			cbxDataPrev.SelectedDate = null;
			edtDescServ.Document.Blocks.Clear();
			edtServRealizado.Document.Blocks.Clear();
			
		}

		/// <summary>
		/// Switches the form between editing (true) and browsing (false) in one place. Colours go
		/// through Util.TrocaCor, and read-only or enabled flags are set to match. Both grids are
		/// disabled while editing, so the selected order and item cannot change mid-edit.
		/// </summary>
		private void Habilitar(bool SimNao)
		{
			Habilit = SimNao;

			//--cliente
			global::ViewModel.Util.TrocaCor(edtCnpj, SimNao);
			global::ViewModel.Util.TrocaCor(edtRazaoSocial, SimNao);
			global::ViewModel.Util.TrocaCor(cbxPrazoPag, SimNao);
			global::ViewModel.Util.TrocaCor(edtTransp, SimNao);
			global::ViewModel.Util.TrocaCor(cbxTipFrete, SimNao);
			global::ViewModel.Util.TrocaCor(edtNumNFe, SimNao);
			global::ViewModel.Util.TrocaCor(edtEmail, SimNao);
			global::ViewModel.Util.TrocaCor(edtFone1, SimNao);
			global::ViewModel.Util.TrocaCor(edtFone2, SimNao);
			global::ViewModel.Util.TrocaCor(edtObsPedido, SimNao);
			edtCnpj.IsReadOnly = !SimNao;
			edtRazaoSocial.IsReadOnly = !SimNao;
			// The payment-term combo is read-only whatever SimNao is.
			cbxPrazoPag.IsReadOnly = true;
			cbxTipFrete.IsReadOnly = !SimNao;
			edtNumNFe.IsReadOnly = !SimNao;
			edtObsPedido.IsReadOnly = !SimNao;
			edtDescServ.IsReadOnly = !SimNao;
			edtServRealizado.IsReadOnly = !SimNao;
			edtEmail.IsReadOnly = !SimNao;
			edtFone1.IsReadOnly = !SimNao;
			edtFone2.IsReadOnly = !SimNao;
			// With the grids disabled the user cannot raise SelectionChanged, which the Habilit
			// guard in Restaurar also covers.
			GridCliente.IsEnabled = !SimNao;
			GridProduto.IsEnabled = !SimNao;
			//--servico
			global::ViewModel.Util.TrocaCor(edtDescProd, SimNao);
			global::ViewModel.Util.TrocaCor(edtMarca, SimNao);
			global::ViewModel.Util.TrocaCor(edtModelo, SimNao);
			global::ViewModel.Util.TrocaCor(edtNumSerie, SimNao);
			global::ViewModel.Util.TrocaCor(cbxDataFabri, SimNao);
			global::ViewModel.Util.TrocaCor(cbxDataPrev, SimNao);
			global::ViewModel.Util.TrocaCor(edtDescServ, SimNao);
			global::ViewModel.Util.TrocaCor(edtServRealizado, SimNao);
			edtDescProd.IsReadOnly = !SimNao;
			edtMarca.IsReadOnly = !SimNao;
			edtModelo.IsReadOnly = !SimNao;
			edtNumSerie.IsReadOnly = !SimNao;
			cbxDataFabri.IsEnabled = SimNao;
			cbxDataPrev.IsEnabled = SimNao;
			edtDescServ.IsReadOnly = !SimNao;
			edtServRealizado.IsReadOnly = !SimNao;
			tgGarantia.IsEnabled = SimNao;




			// Leaving edit mode also clears both insert/edit modes, so any later OK acts only
			// after btnAdd_Click or EditarCadastro sets them again.
			if (!SimNao)
			{
				imgAddServ.Tag = "D";
				imgAtualizar.Tag = "A";
				InsertOuEditeCliente = "";
				InsertOuEditeServ = "";
			}
			else
			{
				imgAddServ.Tag = "A";
				imgAtualizar.Tag = "D";
			}



		}

		/// <summary>
		/// Opens the payment-term editor and reloads the combo when it returns true. The earlier
		/// choice is then restored by id, because the reloaded list holds different objects.
		/// </summary>
		private async void btnAddPrazo_Click(object sender, RoutedEventArgs e)
		{
			var Itemx = cbxPrazoPag.SelectedItem as classPrazoPagamento;
			cadPrazoPagamento CadPrazoPagamento = new cadPrazoPagamento()
			{
				Owner = this.Owner,
			};

			// The list is reloaded only on a true dialog result; otherwise the combo keeps its
			// current items.
			if (CadPrazoPagamento.ShowDialog() == true)
			{
				cbxPrazoPag.ItemsSource = await sPrazo.ListaPrazo(SharedVariables.apps.StrConn);
			}
			// Restoring runs either way. When nothing was selected before, nothing is selected
			// now.
			if (Itemx != null)
			{
				foreach (var c in sPrazo.ListPrazo)
				{
					if (c.id == Itemx.id)
					{
						cbxPrazoPag.SelectedItem = c;
						break;
					}
				}
			}
		}



		/// <summary>
		/// Hides the item menu grid when no order is selected. With an order but no item, Handled =
		/// true stops the context menu from opening.
		/// </summary>
		private void GridProduto_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
			var myRow = GridCliente.SelectedItem as MyRow;
			if (myRow == null)
			{
				gridMenu.Visibility = Visibility.Hidden;
				return;
			}
			var myRowItem = GridProduto.SelectedItem as ClassProdServ;
			if (myRowItem == null)
			{
				e.Handled = true;
				return;
			}
		}

		private async void btnOKLancaProd_Click(object sender, RoutedEventArgs e)
		{
           
		}

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
			GridLancarProdutos.Visibility = Visibility.Hidden;
		}

        /// <summary>
        /// No selected order means no menu. The status actions are turned on only when the order
        /// has service items.
        /// </summary>
        private void GridCliente_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
			var myRow = GridCliente.SelectedItem as MyRow;
			if (myRow == null)
            {
				e.Handled =true;
				return;
            }

            
			// Both the Tag used for the icon and IsEnabled are set, so the look and the click
			// behaviour stay together.
			if (sPedido.ListProdServ == null || sPedido.ListProdServ.Count==0)
            {
				imgMAguradando.Tag = "D";
				imgSolicitaProd.Tag = "D";
				imgMEnviado.Tag = "D";
				imgCriarNFe.Tag = "D";
				dfAguradando.IsEnabled = false;
				mnSolicitaProd.IsEnabled = false;
				dfEnviado.IsEnabled = false;
				mnCriarNFe.IsEnabled = false;
			}
            else {
				imgMAguradando.Tag = "A";
				imgSolicitaProd.Tag = "A";
				imgMEnviado.Tag = "A";
				imgCriarNFe.Tag = "A";
				dfAguradando.IsEnabled = true;
				mnSolicitaProd.IsEnabled = true;
				dfEnviado.IsEnabled = true;
				mnCriarNFe.IsEnabled = true;
			}
        }

        /// <summary>
        /// Once the notes text, trailing paragraph break included, is longer than 600 characters,
        /// each KeyDown on the box is marked handled.
        /// </summary>
        private void edtObsPedido_KeyDown(object sender, KeyEventArgs e)
        {
			string ObsNFe = new TextRange(edtObsPedido.Document.ContentStart, edtObsPedido.Document.ContentEnd).Text;
			if (ObsNFe.Length > 600)
			{
				e.Handled = true;
			}
		}

        private void GridProduto_LoadingRow(object sender, DataGridRowEventArgs e)
        {
		}

        /// <summary>
        /// Only D0–D9 and NumPad0–NumPad9 pass; every other key, navigation and editing keys
        /// included, is marked handled.
        /// </summary>
        private void edtNumNFe_KeyDown(object sender, KeyEventArgs e)
        {
			if ((e.Key >= Key.D0 && e.Key <= Key.D9) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9))
			{
				e.Handled = false;
			}
			else
			{
				e.Handled = true;
			}
		}

        private async void MnCriarNFe_Click(object sender, RoutedEventArgs e)
        {
			if (imgCriarNFe.Tag.Equals("D"))
				return;
		}

		async private void CriarUmaNovaNFSe(MyRow item)
		{
			
			fLoaderNFeTelaToda(true);
			
			fLoaderNFeTelaToda(false);
		}
		async private void CriarUmaNovaNFe(MyRow item)
		{
		}

		
		/// <summary>
		/// Shows or hides the full-window loader. The short-lived thread only posts the change back
		/// to the dispatcher, so the change runs later on the UI thread, and calls made in sequence
		/// apply in the same order.
		/// </summary>
		private void fLoaderNFeTelaToda(bool Mostrar)
		{
			// Marked background inside the lambda so it never keeps the process alive.
			new Thread(() =>
			{
				Thread.CurrentThread.IsBackground = true;
				Application.Current.Dispatcher.BeginInvoke(
					DispatcherPriority.Normal,
					(Action)(() =>
					{
						if (Mostrar)
							LoaderNFeAll.Visibility = Visibility.Visible;
						else
							LoaderNFeAll.Visibility = Visibility.Hidden;
					}));
			}).Start();
		}

		/// <summary>
		/// Makes the escolha flags act as a single choice: all are cleared, then only the selected
		/// entry is set. Any exception, such as a null list, is swallowed.
		/// </summary>
		private void ListEscolhaProduzir_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			try
			{
				// nfe.ListEscolhaNFe is read here without being loaded anywhere else in this
				// window.
				foreach (var c in nfe.ListEscolhaNFe)
				{
					c.escolha = false;
				}
				var x = ListEscolhaProduzir.SelectedItem as CabNFeEscolha;
				if (x != null)
					x.escolha = true;
				ListEscolhaProduzir.Items.Refresh();
			}
			catch (Exception)
			{


			}
		}

		/// <summary>
		/// Same single-choice reset as the list's selection handler, and it also keeps the clicked
		/// radio button checked.
		/// </summary>
		private void CheckUsar_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				foreach (var c in nfe.ListEscolhaNFe)
				{
					c.escolha = false;
				}
				var x = ListEscolhaProduzir.SelectedItem as CabNFeEscolha;
				if (x != null)
					x.escolha = true;
				// The handler is expected to be wired to RadioButtons; any other sender makes the
				// cast null, and the resulting exception is swallowed.
				RadioButton radioButton = sender as RadioButton;
				radioButton.IsChecked = true;
				ListEscolhaProduzir.Items.Refresh();
			}
			catch (Exception)
			{

			}
		}

        private async void BtnOkEscolha_Click(object sender, RoutedEventArgs e)
        {
			int id_nfe = 0;
			fLoaderNFe(true);
		
			fLoaderNFe(false);
		}

		async private void EscolhaNFSe()
		{
		
			fLoaderNFe(false);
		}

        /// <summary>
        /// Runs after the toggle has flipped on mouse up, so Toggled1 already holds the new state.
        /// </summary>
        private void tgGarantia_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
			if (tgGarantia.Toggled1)
				txtGarantia.Text = "Sim";
			else
				txtGarantia.Text = "Não";
		}

        /// <summary>
        /// Marks the selected service item as fase 3 after a confirmation. It updates the in-memory
        /// item and then checks whether the whole order can move to phase 6.
        /// </summary>
        private async void mnLancarEntrega_Click(object sender, RoutedEventArgs e)
        {
			var myRow = GridProduto.SelectedItem as ClassProdServ;
			if (myRow == null)
				return;
			MessageBoxResult result = System.Windows.MessageBox.Show("Deseja realmente definir como entregue?" , "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
			switch (result)
			{
				case MessageBoxResult.Yes:
					// Memory changes only when ExcSql returns true, so the grid never shows a
					// phase the database did not accept.
					if (await SQL.ExcSql(SharedVariables.apps.StrConn, "update pedido_prod_servico set fase = 3 where id='" + myRow.id.ToString() + "';"))
					{
						myRow.fase = 3;
						myRow.cancelado = false;
						GridProduto.Items.Refresh();
						VerificaSeTodosEntregue(myRow.id_ped_serv);

					}
					break;
				case MessageBoxResult.No:
					break;
			}		
			
		}

		/// <summary>
		/// Sets the order to fase_pedido 6 when every item in ListProdServ has fase 3. Any
		/// cancelled item (fase 0) or item in work (fase 1) blocks it. An empty list passes, so
		/// deleting an order's last item also moves the order to 6.
		/// </summary>
		async private void VerificaSeTodosEntregue(int id_ped_serv)
        {
			Boolean TodosEntregue = true;
			// Checks the items currently loaded for the selected order, not a fresh database
			// query.
			foreach (var b in sPedido.ListProdServ)
            {
				if (b.fase != 3)
                {
					TodosEntregue = false;
					break;
                }
            }
			// The database update uses the id passed in, but the in-memory change goes to whatever
			// row GridCliente has selected.
			if (TodosEntregue)
            {
				if (await SQL.ExcSql(SharedVariables.apps.StrConn, "update pedido_serv_cliente set fase_pedido = 6 where id_pedido='" + id_ped_serv.ToString() + "';"))
                {
					var myRow = GridCliente.SelectedItem as MyRow;
					if (myRow == null)
						return;

					myRow.fase_pedido = 6;
					myRow.cancelado = false;
					GridCliente.Items.Refresh();
				}
            }
        }

		/// <summary>
		/// Moves the selected item to fase 1, then moves its order to fase_pedido 4. The order
		/// update runs only when the item update succeeded.
		/// </summary>
		private async void mnDefTrabalho_Click(object sender, RoutedEventArgs e)
		{
			var myRow = GridProduto.SelectedItem as ClassProdServ;
			if (myRow == null)
				return;
			MessageBoxResult result = System.Windows.MessageBox.Show("Deseja realmente definir como em trabalho?", "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
			
			switch (result)
			{
				case MessageBoxResult.Yes:
					if (await SQL.ExcSql(SharedVariables.apps.StrConn, "update pedido_prod_servico set fase = 1 where id='" + myRow.id.ToString() + "';"))
					{						
						myRow.fase = 1;
						myRow.cancelado = false;
						GridProduto.Items.Refresh();
						// Runs for any order phase, so an order already at a later phase goes back
						// to 4 here.
						if (await SQL.ExcSql(SharedVariables.apps.StrConn, "update pedido_serv_cliente set fase_pedido = 4 where id_pedido='" + myRow.id_ped_serv.ToString() + "';"))
						{
							var pedido = GridCliente.SelectedItem as MyRow;
							if (pedido == null)
								return;

							pedido.fase_pedido = 4;							
							GridCliente.Items.Refresh();
						}
					}
					break;
				case MessageBoxResult.No:
					break;
			}

		}

		/// <summary>
		/// Cancels an item without asking: fase 0 in the database, cancelado true in memory. The
		/// phase-6 check then runs, and it cannot pass while this item stays at 0.
		/// </summary>
		async private void mnCancelar_Click(object sender, RoutedEventArgs e)
		{
			var myRow = GridProduto.SelectedItem as ClassProdServ;
			if (myRow == null)
				return;
			if (await SQL.ExcSql(SharedVariables.apps.StrConn, "update pedido_prod_servico set fase ='0' where id = '" + myRow.id.ToString() + "';"))
			{
			
				myRow.fase = 0;
				myRow.cancelado = true;
				GridProduto.Items.Refresh();
				VerificaSeTodosEntregue(myRow.id_ped_serv);
			}
		}

		

		/// <summary>
		/// Deletes the selected item after a confirmation, removes that object from ListProdServ
		/// and re-runs the phase-6 check on what remains.
		/// </summary>
		async private void mnExcluir_Click(object sender, RoutedEventArgs e)
		{
			var myRow = GridProduto.SelectedItem as ClassProdServ;
			if (myRow == null)
				return;
			MessageBoxResult result = System.Windows.MessageBox.Show("Deseja excluir este item:\r\n\r\n" + myRow.descricao_prod , "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
			switch (result)
			{
				case MessageBoxResult.Yes:
					if (await SQL.ExcSql(SharedVariables.apps.StrConn, "delete from pedido_prod_servico where id = '" + myRow.id.ToString() + "'"))
					{
						sPedido.ListProdServ.Remove(myRow);
						GridProduto.Items.Refresh();
						VerificaSeTodosEntregue(myRow.id_ped_serv);

					}
					break;
				case MessageBoxResult.No:
					break;
			}
		}

		/// <summary>
		/// Saves the item currently in the item fields and empties them for the next one. When the
		/// order itself is new, it inserts the header first so the item has an order to reference.
		/// </summary>
		private async void btnAddServico_Click(object sender, RoutedEventArgs e)
		{
			if (imgAddServ.Tag.Equals("D"))
				return;
            if (edtDescProd.Text.Equals(""))
            {
				System.Windows.MessageBox.Show("A descrição do serviço é obrigatória!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
				return;
            }
			// Editing is turned on even when this is reached from browsing, so the new item's
			// fields stay writable afterwards.
			Habilitar(true);
			// A successful header insert switches the header to "E", so the final OK only updates
			// it.
			if (InsertOuEditeCliente.Equals("I"))
            {
                if (await InsertCliente())
                {
					InsertOuEditeCliente = "E";
                }
				else
					return;
            }		

			bool salvou;
			// The item mode decides the call, so an item already loaded by EditarCadastro is
			// updated rather than duplicated.
			if (InsertOuEditeServ.Equals("I"))
				salvou = await InsertServico();
			else
				salvou = await EditarServico();
			if (!salvou)
				return;

			// After any successful save the mode becomes "I", so the next click adds another item
			// even if this one was an update.
			LimparDadosServiço();
			InsertOuEditeServ = "I";
		}

		/// <summary>
		/// Filters the order list by the clicked cell: its TextBlock text becomes TEXTO, the
		/// column's SortMemberPath becomes COLUNA, and the header becomes the checkbox caption. It
		/// then runs the search.
		/// </summary>
		private void mnFiltrarPro_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				MyRow X = GridCliente.SelectedItem as MyRow;
				if (X != null)
				{
					if (GridCliente.CurrentCell.Column != null)
					{
						// A cell whose content is not a TextBlock makes the cast null. The
						// exception lands in the catch, which hides the filter and returns.
						TEXTO = ((GridCliente.CurrentCell.Column.GetCellContent(X) as TextBlock).Text);
						COLUNA = GridCliente.CurrentCell.Column.SortMemberPath;
						chkColunaBusca.Content = GridCliente.CurrentCell.Column.Header.ToString();
						if (COLUNA.Equals("id_pedido"))
							TEXTO = Aux.StringToInt(TEXTO).ToString();
					}

				}
			}
			catch (Exception)
			{
				// Setting IsChecked to false raises chkColunaBusca_Unchecked when it was checked,
				// which clears the filter and searches again.
				chkColunaBusca.IsChecked = false;
				gridFiltrar.Visibility = Visibility.Hidden;
				return;
			}

			// A column without SortMemberPath leaves COLUNA empty, and then no filter is applied.
			if (!(COLUNA.Equals("")))
			{
				chkColunaBusca.IsChecked = true;
				gridFiltrar.Visibility = Visibility.Visible;
				edtBusca.Text = TEXTO.Replace("%", "");
				BuscaPedido();
			}
		}

		private void fLoaderNFe(bool Mostrar)
		{

			new Thread(() =>
			{
				Thread.CurrentThread.IsBackground = true;
				Application.Current.Dispatcher.BeginInvoke(
					DispatcherPriority.Normal,
					(Action)(() =>
					{
						if (Mostrar)
							LoaderNFe.Visibility = Visibility.Visible;
						else
							LoaderNFe.Visibility = Visibility.Hidden;
					}));
			}).Start();
		}

		/// <summary>
		/// EditBox.ApenasNumerosInteiros decides which keys reach the box; the separators are added
		/// by the KeyUp handler.
		/// </summary>
		private void edtCnpj_KeyDown(object sender, KeyEventArgs e)
        {
			EditBox.ApenasNumerosInteiros(e);
		}

		/// <summary>
		/// Builds the CNPJ mask while typing by adding a separator once the text reaches set
		/// lengths. For example, 12 becomes "12.", "12.345" becomes "12.345.", "12.345.678" becomes
		/// "12.345.678/" and "12.345.678/0001" becomes "12.345.678/0001-".
		/// </summary>
		private void edtCnpj_KeyUp(object sender, KeyEventArgs e)
		{
			// Backspace is left alone, so deleting back to one of those lengths does not add the
			// separator again.
			if (e.Key == System.Windows.Input.Key.Back)
			{

			}else
            {
				if (e.Key == Key.Return)
				{
					UIElement keyboardFocus = sender as UIElement;
					if (keyboardFocus != null)
						keyboardFocus.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
				}

				if (e.Key == Key.Tab)
				{
					UIElement keyboardFocus = sender as UIElement;
					if (keyboardFocus != null)
						keyboardFocus.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
				}

				// Length checks run after Enter or Tab too, so moving focus from a box at one of
				// the lengths still appends its separator.
				if (edtCnpj.Text.Length == 2)
				{
					edtCnpj.Text += ".";
					edtCnpj.Select(edtCnpj.Text.Length, 0);
				}
				else if (edtCnpj.Text.Length == 6)
				{
					edtCnpj.Text += ".";
					edtCnpj.Select(edtCnpj.Text.Length, 0);
				}
				else if (edtCnpj.Text.Length == 10)
				{
					edtCnpj.Text += "/";
					edtCnpj.Select(edtCnpj.Text.Length, 0);
				}
				else if (edtCnpj.Text.Length == 15)
				{
					edtCnpj.Text += "-";
					edtCnpj.Select(edtCnpj.Text.Length, 0);
				}
			}	
		}

		/// <summary>
		/// On leaving the box during editing, reformats it as a CPF or a CNPJ. For a CNPJ it also
		/// tries to fill the client name from ClassWebApiBuscaCNPJ.
		/// </summary>
		async private void edtCnpj_LostFocus(object sender, RoutedEventArgs e)
		{
			if (imgOk.Tag.Equals("D"))
				return;

			try
			{
				// Eleven characters from Aux.SemFormatacao are treated as a CPF. For example,
				// 12345678901 becomes 123.456.789-01.
				if (Aux.SemFormatacao(edtCnpj.Text).Length == 11)
					edtCnpj.Text = Convert.ToUInt64(Aux.SemFormatacao(edtCnpj.Text)).ToString(@"000\.000\.000\-00");
				else
				{
					if (!(edtCnpj.Text.Trim().Equals("")))
					{
						// Any other non-blank value is padded to the 14-digit mask. For example,
						// 123 becomes 00.000.000/0001-23.
						edtCnpj.Text = Convert.ToUInt64(Aux.SemFormatacao(edtCnpj.Text)).ToString(@"00\.000\.000\/0000\-00");

						try
						{
							ClassWebApiBuscaCNPJ Api = new ClassWebApiBuscaCNPJ();
							// Lookup failures are swallowed. The name is replaced only when a
							// status exists and is not "ERROR".
							JSonDados result = await Api.ApiBuscaCNPJ(edtCnpj.Text.Trim());
							if (result != null)
							{
								if (result.rows.status != null && !result.rows.status.Equals("ERROR"))
								{
									edtRazaoSocial.Text = result.rows.nome;
								}

							}

						}
						catch (Exception)
						{


						}
					}
				}
					

			}
			catch (Exception)
			{
				// Reached when the conversion to UInt64 throws, for text with non-digits or a
				// value too large.
				System.Windows.MessageBox.Show("O CPF e/ou CNPJ informado não é válido!", "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);

			}
		}

        /// <summary>
        /// Same cap as the notes box, here 400 characters including the trailing paragraph break.
        /// </summary>
        private void edtDescServ_KeyDown(object sender, KeyEventArgs e)
        {
			string caracteres = new TextRange(edtDescServ.Document.ContentStart, edtDescServ.Document.ContentEnd).Text;
			if (caracteres.Length > 400)
			{
				e.Handled = true;
			}
		}

        /// <summary>
        /// Same cap, here 800 characters.
        /// </summary>
        private void edtServRealizado_KeyDown(object sender, KeyEventArgs e)
        {
			string caracteres = new TextRange(edtServRealizado.Document.ContentStart, edtServRealizado.Document.ContentEnd).Text;
			if (caracteres.Length > 800)
			{
				e.Handled = true;
			}
		}

        /// <summary>
        /// Clears the column filter and its text and runs the search again over the date range and
        /// status filter only.
        /// </summary>
        private void chkColunaBusca_Unchecked(object sender, RoutedEventArgs e)
        {
			edtBusca.Text = "";
			TEXTO = "";
			COLUNA = "";
			gridFiltrar.Visibility = Visibility.Hidden;
			BuscaPedido();
		}

        private void BtnCancelEscolha_Click(object sender, RoutedEventArgs e)
        {
			gridEscolhaNFe.Visibility = Visibility.Hidden;
		}

        private void btnImprimir_Click(object sender, RoutedEventArgs e)
        {
			gridEscolhaRelatorio.Visibility = Visibility.Visible;
		}

        /// <summary>
        /// Both toggles can be on, and then both reports open, one after the other as each is
        /// started.
        /// </summary>
        private void btnOkImp_Click(object sender, RoutedEventArgs e)
        {
			if (tgOrçamento.Toggled1)
			{
				ImprimeOrdemServico();

			}
			if (tgPedidosPendentes.Toggled1)
			{
				ImprimePendencias();
			}
		}


		/// <summary>
		/// Prints pending services. The report file is loaded from Relatorios under the base
		/// directory and given three data sources: "c", the orders now in the grid list; "s", the
		/// pending items from BuscaProdServPendente; and "l", the logo rows.
		/// </summary>
		async private void ImprimePendencias()
        {
			string Domian = AppDomain.CurrentDomain.BaseDirectory;
			FastReport.Report report = new FastReport.Report();

			await sGerais.ListaGerais(SharedVariables.apps.StrConn);
			// The path is built from AppDomain.CurrentDomain.BaseDirectory, so the .frx files must
			// sit in a Relatorios folder beside the executable.
			report.Load(Domian + "\\Relatorios\\rlOrdemServicoPendente.frx");

			List<MyRow> ListCliente = new List<MyRow>();
			List<ClassProdServ> ListServicos = new List<ClassProdServ>();
			List<classConfigGeral_Logo> Logo = new List<classConfigGeral_Logo>();
			// ToList copies the current order list, so the report shows the grid's rows, filters
			// included, at the moment of printing.
			ListCliente = sPedido.ListPedServ.ToList();
			ListServicos = (await sPedido.BuscaProdServPendente(SharedVariables.apps.StrConn)).ToList();
			Logo = sGerais.ListLogo.ToList();

			report.RegisterData(ListCliente, "c");
			report.RegisterData(ListServicos, "s");
			report.RegisterData(Logo, "l");

			// With several "M" rows the last one's name is the one left in the parameter.
			await s_MeuCad.ListaClifor(SharedVariables.apps.StrConn, "M", "SEM_BUSCA", "");
			foreach (var m in s_MeuCad.ListClifor)
			{
				report.SetParameterValue("razaosocial", m.razaosocial);
			}
			report.SetParameterValue("NomeRelatorio", "Serviços Pendentes");
			// As with the name, each phone overwrites the parameter, so the last one listed is
			// printed.
			await sFone.ListaFone(SharedVariables.apps.StrConn, -1, -1);
			foreach (var f in sFone.ListFone)
			{
				report.SetParameterValue("Fone", "(" + f.ddd + ") " + f.numerofone);
			}
            EvreVik.Relatorios.RelatoriosPreview windows = new EvreVik.Relatorios.RelatoriosPreview(report, "Serviços Pendentes")
            {
                Owner = this.Owner,
            };
            windows.Title = "Serviços Pendentes";
			if (windows.ShowDialog() == true)
			{

			}

		}

		/// <summary>
		/// Prints one service order: the selected order as "c", its items as "s" and the logo rows
		/// as "l". The title holds the id padded to six digits, so id 42 prints as 000042.
		/// </summary>
		async private void ImprimeOrdemServico()
		{
			string Domian = AppDomain.CurrentDomain.BaseDirectory;
			FastReport.Report report = new FastReport.Report();

			await sGerais.ListaGerais(SharedVariables.apps.StrConn);
			var itemCli = GridCliente.SelectedItem as MyRow;
			if (itemCli == null)
				return;
			// The return value is discarded; the items are read back from sPedido.ListProdServ,
			// which this call refills.
			await sPedido.BuscaProdServ(SharedVariables.apps.StrConn, itemCli.id_pedido);
			if (sPedido.ListProdServ.Count() == 0)
            {
				System.Windows.MessageBox.Show("Esta Ordem de serviço não tem nenhum serviço cadastrado. Cadastre pelo menos um serviço para esta ordem!", "SSL Info", MessageBoxButton.OK, MessageBoxImage.Information);
				gridEscolhaRelatorio.Visibility = Visibility.Hidden;
				tgOrçamento.trocaStatus(false);
				tgPedidosPendentes.trocaStatus(false);
				return;
            }
			report.Load(Domian + "\\Relatorios\\rlOrdemServico.frx");

			List<MyRow> ListCliente = new List<MyRow>();
			List<ClassProdServ> ListServicos = new List<ClassProdServ>();
			List<classConfigGeral_Logo> Logo = new List<classConfigGeral_Logo>();
			ListCliente.Add(itemCli);
			ListServicos = sPedido.ListProdServ.ToList();
			Logo = sGerais.ListLogo.ToList();

			report.RegisterData(ListCliente, "c");
			report.RegisterData(ListServicos, "s");
			report.RegisterData(Logo, "l");

			await s_MeuCad.ListaClifor(SharedVariables.apps.StrConn, "M", "SEM_BUSCA", "");
			foreach (var m in s_MeuCad.ListClifor)
			{
				report.SetParameterValue("razaosocial", m.razaosocial);
			}
			// The same six-digit title is used as the report parameter, the preview's name and the
			// window title.
			report.SetParameterValue("NomeRelatorio", "Ordem de Serviço - " + itemCli.id_pedido.ToString("000000"));
			await sFone.ListaFone(SharedVariables.apps.StrConn, -1, -1);
			foreach (var f in sFone.ListFone)
			{
				report.SetParameterValue("Fone", "(" + f.ddd + ") " + f.numerofone);
			}
			EvreVik.Relatorios.RelatoriosPreview windows = new EvreVik.Relatorios.RelatoriosPreview(report, "Ordem de Serviço - " + itemCli.id_pedido.ToString("000000"))
			{
				Owner = this.Owner,
			};
			windows.Title = "Ordem de Serviço - " + itemCli.id_pedido.ToString("000000");
			if (windows.ShowDialog() == true)
			{
				
			}
		}

        private void btnCancelImp_Click(object sender, RoutedEventArgs e)
        {
			gridEscolhaRelatorio.Visibility = Visibility.Hidden;
			tgOrçamento.trocaStatus(false);
			tgPedidosPendentes.trocaStatus(false);
		}

        /// <summary>
        /// Tints rows whose order is cancelled with RGB 255,183,183; other rows keep the background
        /// they already have.
        /// </summary>
        private void GridCliente_LoadingRow(object sender, DataGridRowEventArgs e)
        {
			var item = e.Row.DataContext as MyRow;
			if (item != null)
			{
				if (item.cancelado)
					e.Row.Background = new SolidColorBrush(Color.FromRgb(255, 183, 183));
				
			}
		}

        /// <summary>
        /// A cleared picker gives "", which makes BuscaPedidoAsync skip the query until a date is
        /// chosen again.
        /// </summary>
        private void cbxDtInicial_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
			DataINI = cbxDtInicial.SelectedDate.HasValue ? cbxDtInicial.SelectedDate.ToString().Substring(0, 10).Replace('/', '.') : "";
			BuscaPedido();
		}

        private void cbxDatafinal_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
			DataFIM = cbxDatafinal.SelectedDate.HasValue ? cbxDatafinal.SelectedDate.ToString().Substring(0, 10).Replace('/', '.') : "";
			BuscaPedido();
		}

        private void cbxTipoBusca_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbxTipoBusca.SelectedIndex == 0)
            {
				TipoBusca = "AGUARDANDO_APROVAÇÃO"; 
            }
			else if (cbxTipoBusca.SelectedIndex == 1)
			{
				TipoBusca = "EM_SERVIÇO_(PENDENTES)";
			}
			else if (cbxTipoBusca.SelectedIndex == 2)
			{
				TipoBusca = "SERVIÇO_JÁ_ENTREGUE";
			}
			else if (cbxTipoBusca.SelectedIndex == 3)
			{
				TipoBusca = "CANCELADOS";
			}
			else if (cbxTipoBusca.SelectedIndex == 4)
			{
				TipoBusca = "TODOS";
			}
			else
				TipoBusca = "TODOS";

			BuscaPedido();

		}

        /// <summary>
        /// Marks the whole order as delivered after a confirmation: the order gets fase_pedido 6
        /// and tipo 'S', then every item gets fase 3. Memory changes only after each update
        /// succeeds.
        /// </summary>
        private async void dfEnviado_Click(object sender, RoutedEventArgs e)
        {
			var ItemPedido = GridCliente.SelectedItem as MyRow;
			if (ItemPedido == null)
				return;

			MessageBoxResult result = System.Windows.MessageBox.Show(ItemPedido.id_pedido.ToString("00000")+" - "+ItemPedido.razao_social+"\r\n\r\nDeseja definir esse pedido como já enviado ao cliente?", "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
			switch (result)
			{
				case MessageBoxResult.Yes:
					// In memory the row's tipo is not changed; only the phase and the cancelled
					// flag are.
					string UPDATE = "update pedido_serv_cliente set fase_pedido ='6', tipo='S' where id_pedido = '" + ItemPedido.id_pedido.ToString() + "';";
					if (await SQL.ExcSql(SharedVariables.apps.StrConn, UPDATE))
					{
						ItemPedido.fase_pedido = 6;
						ItemPedido.cancelado = false;
                        // Updates every item of the order in one statement; the loop then mirrors
                        // that onto all loaded items.
                        if (await SQL.ExcSql(SharedVariables.apps.StrConn, "update pedido_prod_servico set fase ='3' where id_ped_serv = '" + ItemPedido.id_pedido.ToString() + "';"))
                        {
                            foreach (var p in sPedido.ListProdServ)
                            {
								p.fase = 3;
								p.cancelado = false;
							}
						}
					}
					// Both grids are refreshed whatever the outcome, which is harmless when
					// nothing changed.
					GridCliente.Items.Refresh();
					GridProduto.Items.Refresh();
					break;
				case MessageBoxResult.No:
					break;
			}
		}

		/// <summary>
		/// Confirms or rejects an order through PedidoDialogTipoCad, which answers in
		/// PedidoClienteTipo. "S" sets tipo 'S' and phase 3. "N" sets phase 0 and marks the row
		/// cancelled in memory. Any other answer changes nothing.
		/// </summary>
		async private void mnConfirmaPedido_Click(object sender, RoutedEventArgs e)
        {
			var ItemPedido = GridCliente.SelectedItem as MyRow;
			if (ItemPedido == null)
				return;
			PedidoDialogTipoCad td = new PedidoDialogTipoCad()
			{
				Owner = this.Owner
			};
			td.TipoDialog("ConfimaPedido");
			if (td.ShowDialog() == true)
			{
				// The database and the in-memory row change together only when ExcSql returns
				// true.
				if (SharedVariables.apps.PedidoClienteTipo.Equals("S"))
				{
					if (await SQL.ExcSql(SharedVariables.apps.StrConn, "update pedido_serv_cliente set tipo='S', fase_pedido ='3' where id_pedido = '" + ItemPedido.id_pedido.ToString() + "'"))
					{
						ItemPedido.cancelado = false;
						ItemPedido.fase_pedido = 3;
						ItemPedido.tipo = "S";
					}
				}
				else if (SharedVariables.apps.PedidoClienteTipo.Equals("N"))
                {
					// Rejection only resets the phase in the database; the cancelled flag is set
					// on the in-memory row.
					if (await SQL.ExcSql(SharedVariables.apps.StrConn, "update pedido_serv_cliente set fase_pedido ='0' where id_pedido = '" + ItemPedido.id_pedido.ToString() + "'"))
					{
						ItemPedido.fase_pedido = 0;
						ItemPedido.cancelado = true;
					}
                }
			}
			GridCliente.Items.Refresh();
		}

		/// <summary>
		/// Puts the order back to phase 2 after a confirmation, through the web service or a local
		/// update. The local update also sets tipo 'O'.
		/// </summary>
		async private void DfAguradando_Click(object sender, RoutedEventArgs e)
        {
			var ItemPedido = GridCliente.SelectedItem as MyRow;
			if (ItemPedido == null)
				return;

			MessageBoxResult result = System.Windows.MessageBox.Show("Deseja definir essa cotação como aguardando Aprovação?\r\n\r\n" , "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
			switch (result)
			{
				case MessageBoxResult.Yes:
					// In both paths the in-memory phase changes only when the call returns true.
					if (SharedVariables.apps.VersaoWeb)
					{
						if(await wOrcamentoPedido.AguardandoConfimacao(ItemPedido.id_pedido.ToString()))
                        {
							ItemPedido.fase_pedido = 2;
							ItemPedido.cancelado = false;						
						}
					}
					else
					{
						// The row's tipo in memory stays as it was, though the database now holds
						// 'O'.
						if (await SQL.ExcSql(SharedVariables.apps.StrConn, "update pedido_serv_cliente set tipo='O', fase_pedido ='2' where id_pedido = '" + ItemPedido.id_pedido.ToString() + "'"))
						{
							ItemPedido.fase_pedido = 2;
							ItemPedido.cancelado = false;
						}
					}					
					break;
				case MessageBoxResult.No:
					break;
			}
			GridCliente.Items.Refresh();
		}

		/// <summary>
		/// Moves the order to phase 4 with tipo 'S' through the web service or SQL. On success it
		/// also leaves edit mode and resets the toolbar Tags.
		/// </summary>
		async private void mnSolicitaProd_Click(object sender, RoutedEventArgs e)
        {
			var ItemPedido = GridCliente.SelectedItem as MyRow;
			if (ItemPedido == null)
				return;
			bool Atualizar = false;
			if (SharedVariables.apps.VersaoWeb)
			{
				if (await wOrcamentoPedido.SolicitaProducao(ItemPedido.id_pedido.ToString()))
					Atualizar=true;
			}
			else
			{
				if (await SQL.ExcSql(SharedVariables.apps.StrConn, "update pedido_serv_cliente set fase_pedido ='4', tipo='S' where id_pedido = '" + ItemPedido.id_pedido.ToString() + "'"))
					Atualizar = true;
			}

			// Ending edit mode here means any unsaved input in the fields is dropped from the edit
			// flow.
			if (Atualizar)
			{
				ItemPedido.fase_pedido = 4;
				ItemPedido.cancelado = false;
				Habilitar(false);

				imgAdd.Tag = "A";
				imgOk.Tag = "D";
				imgEditar.Tag = "A";
				imgCancelar.Tag = "EA";
				imgMnExcluir.Tag = "A";
			}
			GridCliente.Items.Refresh();
		}

        private void btnAjuda_Click(object sender, RoutedEventArgs e)
        {

        }

		/// <summary>
		/// Attaches products to the selected service item. For each product chosen in
		/// Tabela_Produto, it inserts an aux row with quantity 1 and unit and total equal to the
		/// sale price. It then opens PedidoAuxProd on that row and expands the item's details to
		/// show it.
		/// </summary>
		async private void mnAddProd_Click(object sender, RoutedEventArgs e)
		{

			var item = GridProduto.SelectedItem as ClassProdServ;
			if (item == null)
				return;
			Tabela_Produto TabelaDeProduto = new Tabela_Produto()
			{
				Owner = this.Owner,
			};
			TabelaDeProduto.Width = 800;
			TabelaDeProduto.Height = 400;
			TabelaDeProduto.btnAjuda.Visibility = Visibility.Hidden;
			TabelaDeProduto.btnOk.Visibility = Visibility.Visible;
			TabelaDeProduto.ResizeMode = ResizeMode.NoResize;
			// The product table receives the current client id, which Limpar resets to 0 and
			// Restaurar does not set.
			TabelaDeProduto.PassaParamentros(id_clifor);
			if (TabelaDeProduto.ShowDialog() == true)
			{
				foreach (var c in app.Produto)
				{
					Id_Produto = c.id_prod;
					// An inactive product stops the whole loop with a message, so products after
					// it in the selection are not added.
					if (c.situacao.Equals("I"))
					{
						System.Windows.MessageBox.Show("O produto \"" + c.codigo + " - " + c.descricao + "\r\n\r\nEstá inativo e não pode ser mais Vendido!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
						break;
					}
					// Prices go through Aux.ConverterDecimalString before being put into the
					// statement; total equals unit because the quantity is 1.
					string INSERT = "insert into pedido_aux_serv ( id_prod_serv, id_prod, qtd, vlr_unitario, vlr_total) values ('" + item.id.ToString() + "','" + c.id_prod.ToString() + "', '1', " +
							"'" + Aux.ConverterDecimalString(c.valor_venda) + "', " +
							"'" + Aux.ConverterDecimalString(c.valor_venda) + "');";

					if (await SQL.ExcSql(SharedVariables.apps.StrConn, INSERT))
					{
						try
						{
							// The new aux row is identified as the value MaxAuxIdServ returns
							// after the insert.
							int MaxId = await sPedido.MaxAuxIdServ(SharedVariables.apps.StrConn);
							PedidoAuxProd windows = new PedidoAuxProd(MaxId)
							{
								Owner = this.Owner,
							};
							if (windows.ShowDialog() == true)
							{
								await sPedido.BuscaProdAuxServ(SharedVariables.apps.StrConn, item.id, 0);
								int rowIndex = GridProduto.SelectedIndex;
								// ContainerFromIndex returns null when the row has not been
								// generated. The exception that follows is swallowed by the catch
								// below.
								row = (DataGridRow)GridProduto.ItemContainerGenerator.ContainerFromIndex(rowIndex);
								row.DetailsVisibility = Visibility.Visible;
								if (row.DetailsVisibility == Visibility.Visible)
								{
									SelecionaUltimo = true;
									IdSelecionar = MaxId;
									dispatcherTimer.Start();
								}
							}
						}
						catch (Exception)
						{


						}
					}


				}
			}
		}

		/// <summary>
		/// Toggles the details section of a double-clicked item row, collapsing any other row that
		/// was open. It loads that item's products and starts the timer to fill the nested grid
		/// once it exists.
		/// </summary>
		async private void RowDoubleClick(object sender, RoutedEventArgs e)
		{
			// Only one item row shows details at a time; `row` then tracks the new one for the
			// timer and the context menus.
			if (row != null && row != sender)
			{
				row.DetailsVisibility = Visibility.Collapsed;
			}
			row = (DataGridRow)sender;

			var Item = (ClassProdServ)row.DataContext;
			IEnumerable<DataGrid> GridProd = FindVisualChildren<DataGrid>(row);
			foreach (DataGrid childGrid in GridProd)
            {
				childGrid.Width = double.NaN;
				childGrid.Height = double.NaN; 
				// The nested grid is capped relative to the window. A window 700 high gives 470,
				// and one 300 or lower gives 100.
				childGrid.MaxHeight = this.ActualHeight>300? this.ActualHeight-230:100;
			}
			if (row.DetailsVisibility == Visibility.Collapsed)
				row.DetailsVisibility = Visibility.Visible;
			else
				row.DetailsVisibility = Visibility.Collapsed;
			// Loaded after the toggle and before the timer starts, so the tick binds the fresh
			// ListProdAuxServ.
			await sPedido.BuscaProdAuxServ(SharedVariables.apps.StrConn, Item.id, 0);
			if(row.DetailsVisibility == Visibility.Visible)
            {
				dispatcherTimer.Start();
			}
			
		}

		/// <summary>
		/// Binds ListProdAuxServ to every DataGrid found under `row` and reapplies the size limits.
		/// When SelecionaUltimo is set, it also selects and scrolls to the item with id
		/// IdSelecionar. Any exception is swallowed.
		/// </summary>
		private void dispatcherTimer_Tick(object sender, EventArgs e)
		{
			// Stopped first so the 10 ms timer acts as a single delayed call.
			dispatcherTimer.Stop();
			IEnumerable<DataGrid> GridProd = FindVisualChildren<DataGrid>(row);
			try
			{
				foreach (DataGrid childGrid in GridProd)
				{
					childGrid.ItemsSource = sPedido.ListProdAuxServ;
					childGrid.Items.Refresh();
					GridProd = FindVisualChildren<DataGrid>(row);
					childGrid.Width = double.NaN;
					childGrid.Height = double.NaN;
					childGrid.MaxHeight = this.ActualHeight > 300 ? this.ActualHeight - 230 : 100;
					// The request is served by the first nested grid that contains the id, and
					// IdSelecionar is then cleared.
					if (SelecionaUltimo)
					{
						foreach(var f in childGrid.ItemsSource)
                        {
							var item = f as ClassAuxServ;
							if (item.id == IdSelecionar)
							{
								childGrid.SelectedItem = item;
								childGrid.ScrollIntoView(item);
								childGrid.Focus();
								IdSelecionar = 0;
								break;
							}
						}
						
					}
				}
				
			}
			catch (Exception)
			{ }

			// Cleared even when nothing matched or an exception was thrown, so a later tick
			// started by RowDoubleClick does not try to reselect.
			SelecionaUltimo = false;
		}

		/// <summary>
		/// Renames the first item of the nested grid's context menu after the current column. The
		/// header is title-cased with the current culture; a header "descrição" becomes "Copiar
		/// Descrição...". Errors are ignored.
		/// </summary>
		private void GridAuxServ_ContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
			try
			{
				IEnumerable<DataGrid> GridProd = FindVisualChildren<DataGrid>(row);
				foreach (DataGrid childGrid in GridProd)
                {
					MenuItem _mnCopiarProd = (MenuItem)childGrid.ContextMenu.Items.GetItemAt(0);
					_mnCopiarProd.Visibility = Visibility.Visible;

					if (childGrid.CurrentCell.Column != null)
					{
						string texto = childGrid.CurrentCell.Column.Header.ToString();
						System.Globalization.CultureInfo cultureInfo = System.Threading.Thread.CurrentThread.CurrentCulture;
						System.Globalization.TextInfo textInfo = cultureInfo.TextInfo;
						// TextInfo.ToTitleCase leaves words written entirely in upper case
						// unchanged.
						_mnCopiarProd.Header = "Copiar " + textInfo.ToTitleCase(texto) + "...";
					}
				}
			}
			catch (Exception)
			{


			}
		}

		/// <summary>
		/// Copies the text of the current cell of the selected aux product to the clipboard. It
		/// stops when nothing is selected or no column is current.
		/// </summary>
		private void MnCopiarProd_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				IEnumerable<DataGrid> GridProd = FindVisualChildren<DataGrid>(row);
				foreach (DataGrid childGrid in GridProd)
                {
					var X = childGrid.SelectedItem as ClassAuxServ;
					if (X == null)
						return;

					int Index = childGrid.CurrentCell.Column.DisplayIndex;
					if (Index < 0)
						return;
					string clip = ((childGrid.CurrentCell.Column.GetCellContent(X) as TextBlock).Text);
					try
					{
						// Clipboard access can throw when another process holds the clipboard, so
						// that failure is ignored separately.
						Clipboard.SetDataObject(clip);
					}
					catch (Exception)
					{

					}
				}


			}
			catch (Exception)
			{


			}
		}

		/// <summary>
		/// Opens PedidoAuxProd for the aux product under the context menu. On OK it reloads that
		/// item's products, rebinds the nested grid and reselects the edited entry. Any exception
		/// ends the handler quietly.
		/// </summary>
		async private void mmEditarAuxProd_Click(object sender, RoutedEventArgs e)
		{
			

			try
			{
				// Retrieve the ContextMenu that was the DataContext owner of the selected MenuItem  
				MenuItem menuItem = ((MenuItem)sender);
				ContextMenu contextMenu = (ContextMenu)menuItem.Parent;

				// Retrieve the target element of the ContextMenu via the PlacementTarget property
				DataGrid item = ((DataGrid)(contextMenu.PlacementTarget));

				// Uses the first selected cell's item, so the menu acts on the row the user
				// right-clicked only if that row is selected.
				ClassAuxServ itemProduto = (ClassAuxServ)item.SelectedCells[0].Item;

				PedidoAuxProd windows = new PedidoAuxProd(itemProduto.id)
				{
					Owner = this.Owner,
				};
				if (windows.ShowDialog() == true)
				{
					// Reloads by id_prod_serv of the edited entry, then looks up the container of
					// the currently selected item row to find the nested grid again.
					await sPedido.BuscaProdAuxServ(SharedVariables.apps.StrConn, itemProduto.id_prod_serv, 0);
					int rowIndex = GridProduto.SelectedIndex;
					row = (DataGridRow)GridProduto.ItemContainerGenerator.ContainerFromIndex(rowIndex);
					IEnumerable<DataGrid> GridProd = FindVisualChildren<DataGrid>(row);
					foreach (DataGrid childGrid in GridProd)
					{
						childGrid.ItemsSource = sPedido.ListProdAuxServ;
						childGrid.Items.Refresh();
						if (childGrid != null)
						{
							foreach (ClassAuxServ drv in childGrid.ItemsSource)
							{
								if (drv.id == itemProduto.id)
								{
									childGrid.SelectedItem = drv;
									childGrid.ScrollIntoView(drv);
									childGrid.Focus();
									break;
								}
							}
						}
					}
				}
			}
			catch (Exception)
			{
				return;
			}
		}

		/// <summary>
		/// Opens the product register for the aux product under the context menu. The product id
		/// travels through SharedVariables.apps.id_produto, which AbreCadastro clears after the
		/// dialog closes.
		/// </summary>
		private void CadProduto_Click(object sender, RoutedEventArgs e)
		{
			// Retrieve the ContextMenu that was the DataContext owner of the selected MenuItem  
			MenuItem menuItem = ((MenuItem)sender);
			ContextMenu contextMenu = (ContextMenu)menuItem.Parent;

			// Retrieve the target element of the ContextMenu via the PlacementTarget property
			DataGrid item = ((DataGrid)(contextMenu.PlacementTarget));

			ClassAuxServ itemProduto = (ClassAuxServ)item.SelectedCells[0].Item;

			// Set before AbreCadastro because cad_produto is created inside it.
			SharedVariables.apps.id_produto = itemProduto.id_prod;
			AbreCadastro();
		}

		/// <summary>
		/// Shows cad_produto above other windows and resets the shared product id to 0 after it
		/// closes, so later registers do not open on this product.
		/// </summary>
		async private void AbreCadastro()
		{
			try
			{
				cad_produto Cad_Produto = new cad_produto()
				{
					Owner = this.Owner,
				};
				Cad_Produto.Topmost = true;
				if (Cad_Produto.ShowDialog() == true)
				{

				}
				SharedVariables.apps.id_produto = 0;


			}
			catch (Exception ex)
			{
				System.Windows.MessageBox.Show(ex.ToString());
			}
		}
		
		/// <summary>
		/// Deletes the aux product under the context menu after a confirmation. On success it
		/// removes that object from ListProdAuxServ and refreshes the grid it came from.
		/// </summary>
		async private void mnExcluirProd_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				MessageBoxResult result = System.Windows.MessageBox.Show("Deseja realmente excluir esse Produto/Serviço", "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
				switch (result)
				{
					case MessageBoxResult.Yes:
						// Retrieve the ContextMenu that was the DataContext owner of the selected MenuItem  
						MenuItem menuItem = ((MenuItem)sender);
						ContextMenu contextMenu = (ContextMenu)menuItem.Parent;

						// Retrieve the target element of the ContextMenu via the PlacementTarget property
						DataGrid item = ((DataGrid)(contextMenu.PlacementTarget));

						ClassAuxServ itemProduto = (ClassAuxServ)item.SelectedCells[0].Item;

						// The nested grid's list is changed only when ExcSql returns true.
						if (await SQL.ExcSql(SharedVariables.apps.StrConn, "delete from pedido_aux_serv where id='" + itemProduto.id.ToString() + "';"))
						{
							sPedido.ListProdAuxServ.Remove(itemProduto);
							item.Items.Refresh();
						}
						break;
					case MessageBoxResult.No:
						break;


				}
			}
			catch (Exception)
			{


			}

		}

		/// <summary>
		/// Lazily walks the visual tree under depObj depth-first, yielding each child of type T
		/// before that child's own descendants. A row whose details are not yet generated yields no
		/// DataGrid.
		/// </summary>
		public static IEnumerable<T> FindVisualChildren<T>(FrameworkElement depObj) where T : FrameworkElement
		{
			if (depObj != null)
			{
				for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
				{
					FrameworkElement child = (FrameworkElement)VisualTreeHelper.GetChild(depObj, i);
					if (child != null && child is T)
					{
						yield return (T)child;
					}

					// Recurses into every child, matching or not, so grids nested at any depth are
					// returned; a null start returns an empty sequence.
					foreach (T childOfChild in FindVisualChildren<T>(child))
					{
						yield return childOfChild;
					}
				}
			}
		}

		
	}
}
