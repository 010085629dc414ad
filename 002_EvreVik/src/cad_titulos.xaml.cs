/*
 * Registers receivable ("REC") or payable ("PAG") titles in the nfe_duplicata table, either on
 * their own or linked to a fiscal document (NFe, NFCe, NFSe, incoming NF or an avulso id). A
 * caller sets the screen type with TelaChamado and then prepares the window with myTag or
 * ConfgIniNFCeCrediario. Restaurar and DefineClientePelaNfe can then load existing titles or the
 * customer. Button handlers switch an edit mode (Habilit), and string Tags on the image controls
 * act as enabled/disabled flags that other handlers check before acting. Salvar sends the work to
 * Insert or Editar, which write through a web service when VersaoWeb is set and straight to
 * PostgreSQL otherwise, then copy the change into s_Duplicata.ListCadTitulo, the list shown in
 * GridDetalhe. On close, AtualizarAoSair becomes the DialogResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Globalization;
using Npgsql;
using EvreVik.Selects;
using ViewModel;
using EvreVik.ViewModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using EvreVik.Email;
using EvreVik.classWebServiceRestFull;

namespace EvreVik
{
	/// <summary>
	/// Interaction logic for cad_titulos.xaml
	/// </summary>
	public partial class cad_titulos : Window
	{
		/// <summary>
		/// Runs raw SQL statements through ExcSql: the month/year fill-in, the commission links,
		/// the deletes and the balance adjustment.
		/// </summary>
		private ClassUpdate up = new ClassUpdate();
		/// <summary>
		/// Set by cbxPrazoPagamento_SelectionChanged from the selected term. QtdParcela is the
		/// number of rows Insert writes and the divisor for the installment value; btnAddParcela
		/// and method index 14 force it to 1.
		/// </summary>
		int QtdParcela, DiasParcela;
		private App app = Application.Current as App;
		EnviaEmailSSL email = new EnviaEmailSSL();
		int id_clifor;
		/// <summary>
		/// Habilit is true while adding or editing, and most handlers return early based on it.
		/// AdicionandoParcela marks a single extra installment, which changes the due-date rule and
		/// skips the final rebalance. AtualizarAoSair becomes the DialogResult. DesabilitaNumNFE
		/// keeps the title and NF number fields out of Habilitado's toggling.
		/// </summary>
		bool Habilit = false, AdicionandoParcela = false, AtualizarAoSair = false, DesabilitaNumNFE = false;
		/// <summary>
		/// Ids of the source document. Insert writes only the one that matches TipoTela or
		/// TituloAvulso into the new rows.
		/// </summary>
		public int id_nfe = 0, id_prazo = 0,
				   id_abertura_cx = 0,
				   id_caixa = 0,
		           id_nfs = 0,
				   id_nfentrada = 0,
				   id_avulso = 0;
		Selects.SelectsClifor s_Clifor = new SelectsClifor();
		Selects.SelectNumNFe s_NumAvulsoNF = new SelectNumNFe();
		classAuxiliarTelas Aux = new classAuxiliarTelas();
		/// <summary>
		/// Scratch list reused to wrap a single SelectedItem, so that a typed foreach casts it. A
		/// null selection gives a null loop variable, which the loops test for.
		/// </summary>
		List<object> Lista = null;
		Selects.SelectFinanceiro s_Metodo = new SelectFinanceiro();
		classWebServiceRestFull.classWebTitulos webTitulos = new classWebTitulos();
		Selects.SelectFinanceiro s_Duplicata = new SelectFinanceiro();
		classAuxiliarTelas auxTela = new classAuxiliarTelas();

		Selects.SelectBancoConta sBancoConta = new Selects.SelectBancoConta();
		Selects.SelectPrazoPagamento s_Prazo = new Selects.SelectPrazoPagamento();
		Selects.SelectContaContabil s_ContaContabil = new Selects.SelectContaContabil();
		/// <summary>
		/// id_dup is the title that Editar updates and that Salvar selects again. It is set by
		/// GridDetalhe_SelectionChanged and by each inserted row. indpag is set by MetodoPagamento,
		/// Insert and Editar.
		/// </summary>
		int id_dup = 0, indpag = -1;
		/// <summary>
		/// TipoTela comes from TelaChamado and is compared with "NFe", "NFCe", "NFSe" and
		/// "xmlNF_Entrada". metodpag_nfe holds a two-character code in Insert, but in Editar it
		/// holds a quoted SQL literal or the text null.
		/// </summary>
		private string TipoTela = "", metodpag_nfe = "";
		private string TipoCadastro = "";
		/// <summary>
		/// "I" for insert, "E" for edit, or empty when neither is in progress; Salvar dispatches on
		/// it.
		/// </summary>
		private string InsertOuEdite = "";
		/// <summary>
		/// Total value typed for the whole title. Insert compares it with the sum of installments
		/// to absorb rounding differences.
		/// </summary>
		private decimal ValorFatura = 0;
		/// <summary>
		/// PodeAtualizarListaCarteira = false stops cbxBanco_SelectionChanged from reloading and
		/// auto-selecting carteiras while Restaurar sets the bank in code. TituloAvulso comes from
		/// the "-AVULSO" tag suffix or from id_avulso &gt; 0.
		/// </summary>
		private bool PodeAtualizarListaCarteira = true, TituloAvulso = false;

		public cad_titulos()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Must be called before myTag, Insert or DefineClientePelaNfe, because all of them branch
		/// on TipoTela.
		/// </summary>
		public void TelaChamado(string Tela)
		{
			TipoTela = Tela;
		}

		/// <summary>
		/// Prepares the window for a new title list. A tag such as "REC-AVULSO" sets TituloAvulso
		/// and leaves TipoCadastro as "REC". The payment terms are awaited first because the
		/// customer loop matches the customer's id_prazopagamento against s_Prazo.ListPrazo. Every
		/// path through the code shown returns true.
		/// </summary>
		public async Task<Boolean> myTag(string _Tag, int _id_clifor, string TipoCadClifor)
		{
			Boolean valores_escolhido = false;
			this.TipoCadastro = _Tag;
			this.id_clifor = _id_clifor;
			cbxPrazoPagamento.ItemsSource = await s_Prazo.ListaPrazo(SharedVariables.apps.StrConn);
			if (TipoCadastro.Contains("-AVULSO"))
			{
				TituloAvulso = true;
				TipoCadastro = TipoCadastro.Replace("-AVULSO", "");
			}

			// With no customer type given, REC defaults to "C" and PAG to "F"; other tags leave it
			// empty, and no label case matches.
			if (string.IsNullOrEmpty(TipoCadClifor))
			{
				if (this.TipoCadastro.Equals("REC")) { TipoCadClifor = "C"; }
				if (this.TipoCadastro.Equals("PAG")) { TipoCadClifor = "F"; }
			}

			switch (TipoCadClifor)
			{
				case "C":
					txtClifor.Text = "Cliente:";
					break;
				case "F":
					txtClifor.Text = "Fornecedor:";
					break;
				case "T":
					txtClifor.Text = "Transportador:";
					break;
				case "R":
					txtClifor.Text = "Representante:";
					break;
				case "E":
					txtClifor.Text = "Funcionário:";
					break;
				case "TODOS":
					if (this.TipoCadastro.Equals("REC"))
					{ txtClifor.Text = "Cliente:"; }

					if (this.TipoCadastro.Equals("PAG"))
					{ txtClifor.Text = "Fornecedor:"; }
					break;
			}

			if (this.TipoCadastro.Equals("REC"))
			{
				imgAddParcela.Tag = "RD";
				this.cbxContaContabil.ItemsSource = await this.s_ContaContabil.ListaContaContabil(SharedVariables.apps.StrConn, 4);
				this.cbxBanco.ItemsSource = await this.s_Metodo.ListaMetodoPag(SharedVariables.apps.StrConn, "S");
				// When opened from a fiscal-note screen, or with a known customer id, the customer
				// is loaded by ID. imgAddCliente is then tagged "D", so btnAddCliente_Click
				// ignores clicks and the customer stays fixed.
				if ((TipoTela.Equals("NFe") || TipoTela.Equals("NFCe") || TipoTela.Equals("NFSe")) || id_clifor != 0)
				{
					await s_Clifor.ListaClifor(SharedVariables.apps.StrConn, "TODOS", "ID", id_clifor.ToString());
					imgAddCliente.Tag = "D";
				}
				else
				{
					await s_Clifor.ListaClifor(SharedVariables.apps.StrConn, TipoCadClifor, "SEM_BUSCA", "0");
				}
				// For each loaded customer, the name is copied and the customer's default term is
				// preselected. The due date becomes emission + dias_entre_parc, for example 1
				// March + 30 = 31 March. valores_escolhido keeps these choices from being reset at
				// the end.
				if (this.id_clifor != 0)
				{
					foreach (classListClifor c in s_Clifor.ListClifor)
					{
						this.id_clifor = c.id_clifor;
						edtCliente.Text = c.razaosocial;

						foreach (classPrazoPagamento x in s_Prazo.ListPrazo)
						{
							if (x.id.Equals(c.id_prazopagamento))
							{
								this.cbxPrazoPagamento.SelectedItem = x;
								valores_escolhido = true;
								if (!cbxDtEmissao.SelectedDate.HasValue) cbxDtEmissao.SelectedDate = DateTime.Now;
								DateTime _data = cbxDtEmissao.SelectedDate.Value.Date;
								cbxDtVencimento.SelectedDate = _data.AddDays(x.dias_entre_parc);
								break;
							}
						}
					}

				}

				// Lists the titles already stored for the NFS, avulso id and customer. The REC
				// query passes 0 for the incoming-NF id.
				this.GridDetalhe.ItemsSource = await this.s_Duplicata.ListaCadTitulo(SharedVariables.apps.StrConn, 0, this.id_nfs, 0, this.id_avulso, 0, this.id_clifor, this.TipoCadastro);
				this.GridMetodoPag.Visibility = Visibility.Visible;
			}
			else
			{
				imgAddParcela.Tag = "PD";
				this.cbxContaContabil.ItemsSource = await this.s_ContaContabil.ListaContaContabil(SharedVariables.apps.StrConn, 3);
				if (id_clifor != 0)
					await s_Clifor.ListaClifor(SharedVariables.apps.StrConn, "TODOS", "ID", id_clifor.ToString());
				else
					await s_Clifor.ListaClifor(SharedVariables.apps.StrConn, TipoCadClifor, "SEM_BUSCA", "0");

				// The PAG branch loads the customer the same way but presets no term. If the query
				// returns several rows, the last one stays in id_clifor.
				foreach (classListClifor c in s_Clifor.ListClifor)
				{
					this.id_clifor = c.id_clifor;
					edtCliente.Text = c.razaosocial;
				}
				this.GridDetalhe.ItemsSource = await this.s_Duplicata.ListaCadTitulo(SharedVariables.apps.StrConn, 0, this.id_nfs, this.id_nfentrada, this.id_avulso, 0, this.id_clifor, this.TipoCadastro);
				// With the method panel hidden, Insert's checks guarded by GridMetodoPag.IsVisible
				// are skipped for payables.
				this.GridMetodoPag.Visibility = Visibility.Hidden;
			}

			if (this.id_clifor == 0)
			{ edtCliente.Text = ""; }
			// No term was preselected, so the term, account and bank combos start empty.
			if (valores_escolhido == false)
			{
				cbxPrazoPagamento.SelectedIndex = -1;
				this.cbxContaContabil.SelectedIndex = -1;
				cbxBanco.SelectedIndex = -1;
			}
			return true;
		}

		/// <summary>
		/// Loads the titles of an existing document and shows the first one in the form. Call it
		/// after myTag, which sets TipoCadastro and fills the customer, account and method lists
		/// that this method searches. The outer loop breaks after the first title, so only that
		/// title fills the fields.
		/// </summary>
		public async Task<Boolean> Restaurar(int id, int _id_nfe, int id_nfse, int _id_nfentrada, int _id_avulso, int num_Serie, int id_clifor)
		{
			this.id_nfs = id_nfse;
			this.id_nfe = _id_nfe;
			this.id_nfentrada = _id_nfentrada;
			this.id_avulso = _id_avulso;
			if (id_avulso > 0) TituloAvulso = true;

			this.GridDetalhe.ItemsSource = await this.s_Duplicata.ListaCadTitulo(SharedVariables.apps.StrConn, _id_nfe, id_nfs, id_nfentrada, id_avulso, num_Serie, id_clifor, this.TipoCadastro);
			// These Tag values are the state flags that btnExcluir_Click, btnAddParcela_Click and
			// btnEditar_Click check.
			this.imgCancelar.Tag = "EA";

			if (this.TipoCadastro.Equals("REC"))
				imgAddParcela.Tag = "RA";
			else
				imgAddParcela.Tag = "PA";
			imgEditar.Tag = "A";
			foreach (classCadastroTitulo x in s_Duplicata.ListCadTitulo)
			{
				foreach (classListClifor c in s_Clifor.ListClifor)
				{
					edtCliente.Text = c.razaosocial;
				}
				if (id_clifor == 0) edtCliente.Text = "";
				// Existing titles show a day count (edtDias) in place of the term combo; AddTitulo
				// reverses this.
				GridPrazoPagamento.Visibility = Visibility.Hidden;
				edtDias.Visibility = Visibility.Visible;
				if (s_ContaContabil.ListContaContabil.Count() > 0)
				{
					foreach (classContaContabil c in s_ContaContabil.ListContaContabil)
					{
						if (c.id == x.id_conta_contabil)
						{
							this.cbxContaContabil.SelectedItem = c;
							break;
						}
					}
				}

				// The carteira list is loaded here explicitly for the title's bank, with the bank
				// handler suspended. The title's carteira can then be selected from
				// s_Metodo.ListCarteira before the flag is set back.
				if (this.TipoCadastro.Equals("REC"))
				{
					foreach (classAuxMetodo c in s_Metodo.ListMetodoPag)
					{
						if (c.id_metodo.Equals(x.metodpag))
						{
							PodeAtualizarListaCarteira = false;
							this.cbxBanco.SelectedItem = c;
							this.cbxCarteira.ItemsSource = await s_Metodo.ListaCarteiraBanco(SharedVariables.apps.StrConn, c.codigo_banco, true);
							break;
						}
					}

					if (s_Metodo.ListCarteira != null)
					{
						foreach (classAuxCarteira c in s_Metodo.ListCarteira)
						{
							if (c.id_carteira == x.id_carteira)
							{
								this.cbxCarteira.SelectedItem = c;
								break;
							}
						}
					}
					PodeAtualizarListaCarteira = true;
				}

				edtNumTitulo.Text = x.ndup;
				// num_nfe 0 together with series -1 marks a title with no NF; the two number
				// fields only get a different foreground color. Otherwise the customer is locked,
				// unless the title number contains "CV".
				if (x.num_nfe == 0 && x.num_serie_nf == -1)
				{
					edtNumNF.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(251, 255, 170));
					edtNumSerieNF.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(251, 255, 170));
				}
				else
				{
					if (!x.ndup.Contains("CV"))
						imgAddCliente.Tag = "D";
				}
				// Stays set, so a later Habilitado(true) for editing leaves the title and NF
				// number fields read-only.
				DesabilitaNumNFE = true;
				txtDescDias.Text = "Dias p/ Vencimento:";
				edtNumNF.Text = x.num_nfe.ToString();
				edtNumSerieNF.Text = x.num_serie_nf.ToString();
				// Series -5 is displayed as an empty field.
				if (x.num_serie_nf == -5)
				{
					edtNumSerieNF.Text = "";
				}
				cbxDtEmissao.SelectedDate = x.data_lancamento;
				cbxDtVencimento.SelectedDate = x.dvenc;
				// Brazilian currency format, for example 1234.5 shows as "R$ 1.234,50".
				edtValPago.Text = string.Format(new CultureInfo("pt-BR"), "{0:c}", x.vdup);
				edtObs.Text = x.obs;

				foreach (classCadastroTitulo c in GridDetalhe.ItemsSource)
				{
					if (c.id == id)
					{
						try
						{
							this.GridDetalhe.SelectedItem = c;
							GridDetalhe.ScrollIntoView(c);
							this.GridDetalhe.Focus();
						}
						catch (Exception)
						{

						}
					}
				}
				if (id == 0 && this.GridDetalhe.Items.Count > 0)
				{
					this.GridDetalhe.SelectedIndex = 0;
				}
				MetodoPagamento(x.metodpag_nfe);
				edtJustificativa.Text = x.xpag;
				break;
			}
			return true;
		}

		/// <summary>
		/// Maps a stored two-character code to a position in cbxMetodo and sets indpag to 0, 1 or
		/// -1. For example, "03" selects index 2 with indpag 1. Unknown codes clear the selection.
		/// Insert reads the code back from the first two characters of cbxMetodo.Text, so the item
		/// order in cbxMetodo must match this table. Elsewhere, index 14 ("90") means no payment,
		/// and indexes 8 and 9 ("14" and "15") require a bank and a carteira.
		/// </summary>
		private void MetodoPagamento(string metodpag_nfe)
		{
			switch (metodpag_nfe)
			{
				case "01":
					indpag = 0;
					cbxMetodo.SelectedIndex = 0;
					break;
				case "02":
					indpag = 0;
					cbxMetodo.SelectedIndex = 1;
					break;
				case "03":
					indpag = 1;
					cbxMetodo.SelectedIndex = 2;
					break;
				case "04":
					indpag = 0;
					cbxMetodo.SelectedIndex = 3;
					break;
				case "05":
					indpag = 1;
					cbxMetodo.SelectedIndex = 4;
					break;
				case "10":
					indpag = 1;
					cbxMetodo.SelectedIndex = 5;
					break;
				case "11":
					indpag = 1;
					cbxMetodo.SelectedIndex = 6;
					break;
				case "12":
					indpag = 1;
					cbxMetodo.SelectedIndex = 7;
					break;
				case "14":
					indpag = 1;
					cbxMetodo.SelectedIndex = 8;
					break;
				case "15":
					indpag = 1;
					cbxMetodo.SelectedIndex = 9;
					break;
				case "16":
					indpag = 0;
					cbxMetodo.SelectedIndex = 10;
					break;
				case "17":
					indpag = 0;
					cbxMetodo.SelectedIndex = 11;
					break;
				case "18":
					indpag = 0;
					cbxMetodo.SelectedIndex = 12;
					break;
				case "19":
					indpag = 0;
					cbxMetodo.SelectedIndex = 13;
					break;
				case "90":
					indpag = -1;
					cbxMetodo.SelectedIndex = 14;
					break;
				case "99":
					indpag = -1;
					cbxMetodo.SelectedIndex = 15;
					break;
				default:
					indpag = -1;
					cbxMetodo.SelectedIndex = -1;
					break;
			}
		}
		/// <summary>
		/// Works only in edit mode and while the customer is not locked ("D"). The picker dialog
		/// reports its choice through the shared app.Clifor list, and the customer's default term
		/// and due date are then preset as in myTag. For NFCe the picker is made topmost so it
		/// stays above the sale screen.
		/// </summary>
		private void btnAddCliente_Click(object sender, RoutedEventArgs e)
		{
			if (!Habilit) return;
			if (imgAddCliente.Tag.Equals("D")) return;

			BuscaClifor Cad_Clifor = new BuscaClifor { Owner = this.Owner };
			Cad_Clifor.ParametroInicial(this.TipoCadastro.Equals("REC") ? "C" : "F", "NFe", false);
			if (TipoTela.Equals("NFCe")) Cad_Clifor.Topmost = true;
			if (Cad_Clifor.ShowDialog() == true)
			{
				if (app.Clifor == null) return;
				foreach (classListClifor c in this.app.Clifor)
				{
					// A null entry in the shared list ends the handler without changing the form.
					if (c == null) return;
					this.id_clifor = c.id_clifor;
					edtCliente.Text = c.razaosocial;
					foreach (classPrazoPagamento x in s_Prazo.ListPrazo)
					{
						if (x.id.Equals(c.id_prazopagamento))
						{
							cbxPrazoPagamento.SelectedItem = x;
							if (!cbxDtEmissao.SelectedDate.HasValue) cbxDtEmissao.SelectedDate = DateTime.Now;
							DateTime _data = cbxDtEmissao.SelectedDate.Value.Date;
							cbxDtVencimento.SelectedDate = _data.AddDays(x.dias_entre_parc);
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Prepares a receivable for an NFCe credit sale, storing the NFCe id in id_nfe and keeping
		/// the cash-session ids. Insert writes id_abertura_cx and id_caixa only when TipoTela is
		/// "NFCe", which this method does not set itself. The method is async void, so its combos
		/// may still be filling after it returns to the caller.
		/// </summary>
		public async void ConfgIniNFCeCrediario(string CPF, int id_nfce, int id_abertura, int id_cx)
		{
			this.TipoCadastro = "REC";
			this.id_clifor = 0;
			this.id_nfe = id_nfce;
			id_abertura_cx = id_abertura;
			id_caixa = id_cx;
			cbxPrazoPagamento.ItemsSource = await s_Prazo.ListaPrazo(SharedVariables.apps.StrConn);
			cbxPrazoPagamento.SelectedIndex = -1;
			txtClifor.Text = "Cliente:";
			imgAddParcela.Tag = "RD";
			this.cbxContaContabil.ItemsSource = await this.s_ContaContabil.ListaContaContabil(SharedVariables.apps.StrConn, 4);
			// An empty CPF, the empty input mask or all zeros means no customer, so the customer
			// picker stays usable ("A"). Otherwise the customer is found by CPF/CNPJ and locked.
			if (!CPF.Equals("") && !CPF.Equals("___.___.___-__") && !CPF.Equals("000.000.000-00"))
			{
				await s_Clifor.ListaClifor(SharedVariables.apps.StrConn, "C", "CNPJ-CPF", CPF);
				foreach (classListClifor c in s_Clifor.ListClifor)
				{
					this.id_clifor = c.id_clifor;
					edtCliente.Text = c.razaosocial;
				}
				imgAddCliente.Tag = "D";
			}
			else
			{
				imgAddCliente.Tag = "A";
				edtCliente.Text = "";
			}

			this.GridDetalhe.ItemsSource = await this.s_Duplicata.ListaCadTitulo(SharedVariables.apps.StrConn, 0, 0, id_nfentrada, this.id_avulso, 0, this.id_clifor, TipoCadastro);
			this.GridMetodoPag.Visibility = Visibility.Visible;

			// Preselects the account with id 171 when the loaded list contains it.
			foreach (classContaContabil c in this.s_ContaContabil.ListContaContabil)
			{
				if (c.id == 171)
				{
					this.cbxContaContabil.SelectedItem = c;
					break;
				}
			}

			this.cbxBanco.ItemsSource = await this.s_Metodo.ListaMetodoPag(SharedVariables.apps.StrConn, "S");
			cbxBanco.SelectedIndex = -1;
		}

		/// <summary>
		/// Stores the document id in the field that matches TipoTela. It then copies the customer
		/// from the list that myTag already loaded; the idCliente argument does not take part in
		/// this.
		/// </summary>
		public void DefineClientePelaNfe(int idCliente, int id_NFe)
		{
			if (TipoTela.Equals("NFSe")) this.id_nfs = id_NFe;
			if (TipoTela.Equals("NFe")) this.id_nfe = id_NFe;
			if (TipoTela.Equals("xmlNF_Entrada")) this.id_nfentrada = id_NFe;

			if(s_Clifor.ListClifor != null)
			{
				foreach (classListClifor c in s_Clifor.ListClifor)
				{
					this.id_clifor = c.id_clifor;
					edtCliente.Text = c.razaosocial;
				}
			}
			
		}

		/// <summary>
		/// Resets every input. The due date defaults to today + 28 days, for example 1 March → 29
		/// March, and the value to R$ 0,00.
		/// </summary>
		private void LimpaCampos()
		{
			edtCliente.Text = "";
			edtNumTitulo.Text = "";
			edtNumNF.Text = "";
			edtNumSerieNF.Text = "";
			cbxDtEmissao.SelectedDate = DateTime.Now;
			edtDias.Text = "";
			cbxPrazoPagamento.SelectedIndex = -1;
			edtValPago.Text = string.Format(new CultureInfo("pt-BR"), "{0:c}", 0);
			cbxContaContabil.SelectedIndex = -1;
			cbxBanco.SelectedIndex = -1;
			cbxCarteira.SelectedIndex = -1;
			cbxDtVencimento.SelectedDate = DateTime.Now.AddDays(28);
			edtObs.Text = "";
			edtJustificativa.Text = "";
		}

		/// <summary>
		/// Switches the form between editable and read-only, recolors the controls, and sets the
		/// Tags of the Add, Edit, Ok, Cancel and Refresh buttons to match. The title and NF number
		/// fields change only when DesabilitaNumNFE is false. With no grid row selected, the fields
		/// are also cleared.
		/// </summary>
		private void Habilitado(Boolean SimNao)
		{
			Util.TrocaCor(edtDias, SimNao);
			Util.TrocaCor(edtValPago, SimNao);
			Util.TrocaCor(cbxContaContabil, SimNao);
			Util.TrocaCor(btnCalcValPago, SimNao);
			Util.TrocaCor(edtObs, SimNao);
			Util.TrocaCor(edtJustificativa, SimNao);
			Util.TrocaCor(cbxBanco, SimNao);
			Util.TrocaCor(cbxCarteira, SimNao);
			if (!DesabilitaNumNFE)
			{
				Util.TrocaCor(edtNumTitulo, SimNao);
				Util.TrocaCor(edtNumNF, SimNao);
				Util.TrocaCor(edtNumSerieNF, SimNao);
				edtNumTitulo.IsReadOnly = !SimNao;
				edtNumNF.IsReadOnly = !SimNao;
				edtNumSerieNF.IsReadOnly = !SimNao;
			}

			this.cbxDtEmissao.IsEnabled = SimNao;
			this.edtDias.IsReadOnly = !SimNao;
			this.cbxPrazoPagamento.IsReadOnly = !SimNao;
			this.edtValPago.IsReadOnly = !SimNao;
			this.cbxContaContabil.IsReadOnly = !SimNao;
			this.cbxDtVencimento.IsEnabled = SimNao;
			edtObs.IsReadOnly = !SimNao;
			this.cbxBanco.IsReadOnly = !SimNao;
			this.cbxCarteira.IsReadOnly = !SimNao;
			this.edtJustificativa.IsReadOnly = !SimNao;

			if (GridDetalhe.SelectedItem == null)
			{
				this.LimpaCampos();
			}
			if (SimNao)
			{
				imgAdd.Tag = "D";
				imgEditar.Tag = "D";
				imgOk.Tag = "A";
				imgCancelar.Tag = "CA";
				imgAtualizar.Tag = "D";
			}
			else
			{
				imgAdd.Tag = "A";
				imgEditar.Tag = "A";
				imgOk.Tag = "D";
				imgCancelar.Tag = "EA";
				imgAtualizar.Tag = "A";
			}
		}
		private void btnAdd_Click(object sender, RoutedEventArgs e)
		{
			AddTitulo();
		}

		/// <summary>
		/// Ignored while already adding or editing. It clears the list behind the grid, so the grid
		/// then shows only the installments this new title creates. It also switches back from the
		/// day count to the term combo and unlocks the customer.
		/// </summary>
		public void AddTitulo()
		{
			if (!Habilit)
			{
				Habilit = true;
				DesabilitaNumNFE = false;
				txtDescDias.Text = "Forma de Pagamento:";
				this.GridPrazoPagamento.Visibility = Visibility.Visible;
				edtDias.Visibility = Visibility.Hidden;
				if (s_Duplicata.ListCadTitulo != null) this.s_Duplicata.ListCadTitulo.Clear();
				GridDetalhe.Items.Refresh();
				imgAddCliente.Tag = "A";
				InsertOuEdite = "I";
				Habilitado(true);
				TipTitulo.Text = "Novo Cadastro";
				TipDetalhe.Text = "Clique aqui para adicionar um novo cadastro.";
				TipTilCancelar.Text = "Cancelar Ação";
				TipDetalheCalcelar.Text = "\r\nCancelar esta ação neste cadastro, as alterações feitas não serão salvas.";
				imgAdd.Tag = "D";
				imgCancelar.Tag = "CA";
				this.LimpaCampos();
				// The due date is left empty until a term is chosen;
				// CbxPrazoPagamento_DropDownClosed or the date picker then fills it.
				this.cbxDtVencimento.SelectedDate = null;
				this.cbxDtVencimento.IsEnabled = true;
			}
		}

		/// <summary>
		/// Adds one more installment to the listed title. It runs only when the Tag is "RA" or "PA"
		/// (set after Restaurar, Insert or a cancel) and no edit is in progress. The new number is
		/// the text before the first '-' plus (row count + 1), for example "1234-3" with 3 rows
		/// becomes "1234-4". Insert keeps that number as it is because it already contains '-'.
		/// </summary>
		private void btnAddParcela_Click(object sender, RoutedEventArgs e)
		{
			if (imgAddParcela.Tag.Equals("PD") || imgAddParcela.Tag.Equals("RD")) return;
			if (Habilit == true)
			{ return; }
			else
			{
				GridDetalhe.IsEnabled = false;
				if (TipoCadastro.Equals("REC"))
				{
					imgAddParcela.Tag = "RD";
				}
				else
				{
					imgAddParcela.Tag = "PD";
				}
				string[] Aux_ndup = this.edtNumTitulo.Text.Split('-');

				int TotItens = this.GridDetalhe.Items.Count + 1;
				classCadastroTitulo TB = this.GridDetalhe.SelectedItem as classCadastroTitulo;
				if (TB == null) return;
				// One row is inserted, reusing the selected row's method code and term. The bank,
				// carteira and account controls are disabled; btnExcluir_Click enables them again.
				QtdParcela = 1;
				AdicionandoParcela = true;
				this.metodpag_nfe = TB.metodpag_nfe;
				id_prazo = TB.id_prazoPag;
				this.InsertOuEdite = "I";
				Habilit = true;
				this.Habilitado(true);
				this.cbxBanco.IsEnabled = false;
				this.cbxCarteira.IsEnabled = false;
				this.cbxContaContabil.IsEnabled = false;
				this.edtNumTitulo.IsReadOnly = true;
				this.edtNumTitulo.Text = Aux_ndup[0] + "-" + TotItens.ToString();
				Util.TrocaCor(edtNumTitulo, false);
				this.TipTilCancelar.Text = "Cancelar Ação";
				this.TipDetalheCalcelar.Text = "Cancelar esta ação neste cadastro, as alterações feitas não serão salvas.";
				this.imgCancelar.Tag = "CA";
			}
		}

		/// <summary>
		/// Editing needs an enabled Tag and at least one row. Editar then updates the row whose id
		/// GridDetalhe_SelectionChanged stored in id_dup.
		/// </summary>
		private void btnEditar_Click(object sender, RoutedEventArgs e)
		{
			if (imgEditar.Tag.Equals("D") || this.GridDetalhe.Items.Count == 0)
			{
				return;
			}
			else if (Habilit == false)
			{
				imgEditar.Tag = "D";
				this.InsertOuEdite = "E";
				Habilit = true;
				this.Habilitado(true);
				this.TipTilCancelar.Text = "Cancelar Ação";
				this.TipDetalheCalcelar.Text = "Cancelar esta ação neste cadastro, as alterações feitas não serão salvas.";
				imgAdd.Tag = "D";
				this.imgCancelar.Tag = "CA";
			}
		}
		private void btnOk_Click(object sender, RoutedEventArgs e)
		{
			Salvar();
		}


		/// <summary>
		/// Shared by the Ok button and Ctrl+O; the Tag "D" blocks it outside edit mode. An NF
		/// number longer than 9 characters, such as "1234567890", is rejected. If Insert or Editar
		/// fails, the window stays in edit mode so the user can correct the fields.
		/// </summary>
		private async void Salvar()
		{
			if (imgOk.Tag.Equals("D")) return;

			if (edtNumNF.Text.Length > 9)
			{
				MessageBox.Show("O valor informado no campo Nº da NF é muito grande para ser um número de Nota Fiscal!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				edtNumNF.Focus();
				return;
			}

			if (InsertOuEdite.Equals("I"))
			{
				if (!await Insert()) return;
				AdicionandoParcela = false;
			}
			else if (InsertOuEdite.Equals("E"))
			{
				if (!await Editar())
				{
					return;
				}
			}

			// The save succeeded, so edit mode ends, the customer is locked, and the caller will
			// be told to refresh.
			this.InsertOuEdite = "";
			Habilit = false;

			this.imgEditar.Tag = "A";

			this.imgAddCliente.Tag = "D";
			this.Habilitado(false);
			GridDetalhe.IsEnabled = true;
			AtualizarAoSair = true;
			// Fills mes_lanc and ano_lanc from data_lancamento for every row in the table that
			// still lacks them, not only the rows just written.
			await this.up.ExcSql(SharedVariables.apps.StrConn, "update nfe_duplicata set mes_lanc = date_part('month'::text, data_lancamento), ano_lanc = date_part('year'::text, data_lancamento) " +
					  " where data_lancamento is not null and mes_lanc is null; ");
			try
			{
				// Selects the saved or last inserted row again and copies its due date back into
				// the picker.
				foreach (classCadastroTitulo c in GridDetalhe.ItemsSource)
				{
					if (c.id == this.id_dup)
					{
						GridDetalhe.SelectedItem = c;
						GridDetalhe.ScrollIntoView(c);
						this.cbxDtVencimento.SelectedDate = c.dvenc;
						this.GridDetalhe.Focus();
					}
				}
			}
			catch (Exception ee)
			{
				System.Windows.MessageBox.Show(ee.Message);
			}
		}

		/// <summary>
		/// Returns 0 on the NFSe screen; otherwise gets a new id from s_NumAvulsoNF. If it returns
		/// 0, id_avulso stays 0, and the next installment asks again.
		/// </summary>
		public async Task<int> CriaIdNf()
		{
			if (TipoTela.Equals("NFSe"))
			{
				return 0;
			}
			else
				return await this.s_NumAvulsoNF.CriaIdNFTitulo(SharedVariables.apps.StrConn);
		}

		/// <summary>
		/// Validates the form and writes QtdParcela rows. The checks run in this order: NF and
		/// series, title number, customer, method, term, bank and carteira, value, account,
		/// justification. Any failed check shows a message and returns false before anything is
		/// written. Installments written before a later failure stay in the database and in the
		/// list.
		/// </summary>
		private async Task<Boolean> Insert()
		{
			uint i_num_nf = 0;
			int i_num_serie_nf = 0, metodpag = 0, dias = 0, id_conta_contabil = 0, id_carteira = 0;
			String CodBanco = "0";
			String num_nf = "null", num_serie_nf = "null", ndup = "", str_metodpag = "";
			DateTime datapagar = cbxDtEmissao.SelectedDate.Value.Date;

			// Filling either NF field requires both. Each value is kept twice: as a quoted literal
			// for the SQL text and as an integer for the in-memory row.
			if (!edtNumNF.Text.Trim().Equals("") || !edtNumSerieNF.Text.Trim().Equals(""))
			{
				if (edtNumNF.Text.Trim().Equals(""))
				{
					MessageBox.Show("O Campo Nº da NF é de preenchimento Obrigatório!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
					return false;
				}
				else { num_nf = "'" + this.edtNumNF.Text.Trim().Replace("'", "''") + "'"; i_num_nf = (uint)Aux.StringToInt(edtNumNF.Text); }
				if (edtNumSerieNF.Text.Trim().Equals(""))
				{
					MessageBox.Show("O Campo Nº Série NF é de preenchimento Obrigatório!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
					return false;
				}
				else { num_serie_nf = "'" + this.edtNumSerieNF.Text.Trim().Replace("'", "''") + "'"; i_num_serie_nf = Aux.StringToInt(edtNumSerieNF.Text.Trim()); }
			}
			if (this.edtNumTitulo.Text.Trim().Equals(""))
			{
				MessageBox.Show("O Campo Nº do Título é de preenchimento Obrigatório!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				this.edtNumTitulo.Focus();
				return false;
			}
			// With no customer, the picker opens. Its choice also sets
			// SharedVariables.apps.DestinatarioCNPJ, which the NFCe header update uses later.
			if (id_clifor == 0)
			{
				MessageBox.Show("O Campo Cliente é de preenchimento Obrigatório!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				BuscaClifor Cad_Clifor = new BuscaClifor { Owner = this.Owner };
				Cad_Clifor.ParametroInicial(TipoCadastro.Equals("REC") ? "C" : "F", "NFe", false);
				if (TipoTela.Equals("NFCe")) Cad_Clifor.Topmost = true;
				if (Cad_Clifor.ShowDialog() == true)
				{
					if (app.Clifor == null)
					{
						MessageBox.Show("O Campo Cliente é de preenchimento Obrigatório!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
						return false;
					}

					foreach (classListClifor c in this.app.Clifor)
					{
						this.id_clifor = c.id_clifor;
						edtCliente.Text = c.razaosocial;
						SharedVariables.apps.DestinatarioCNPJ = c.cnpj_cpf;
					}
				}
				else
				{
					return false;
				}
			}
			if (cbxMetodo.SelectedIndex == -1 && GridMetodoPag.IsVisible)
			{
				MessageBox.Show("O campo \"Método de Pagamento\" é de preenchimento Obrigatório!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				cbxMetodo.IsDropDownOpen = true;
				return false;
			}
			// str_metodpag is the code that goes into the indpag sent to the database; it stays
			// empty for payables, whose method panel is hidden.
			if (GridMetodoPag.IsVisible) str_metodpag = cbxMetodo.Text.Substring(0, 2).Trim();

			if (this.GridPrazoPagamento.IsVisible)
			{

				this.Lista = new List<object>();
				this.Lista.Add(this.cbxPrazoPagamento.SelectedItem);
				foreach (classPrazoPagamento x in this.Lista)
				{
					if (x == null)
					{
						MessageBox.Show("Selecione um Prazo de Pagamento para poder continuar.", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
						cbxPrazoPagamento.IsDropDownOpen = true;
						cbxPrazoPagamento.Focus();
						return false;
					}

					// Term id -1 is accepted only with method index 14 or no method. Term id -2
					// means the dates are typed by hand, so dias = due date − emission date; for
					// example, 1 March to 15 March gives 14.
					if (x.id == -1 && cbxMetodo.SelectedIndex != -1)
					{
						if (cbxMetodo.SelectedIndex != 14)
						{
							MessageBox.Show("Prazo de pagamento Selecionado como SEM PAGAMENTO porém método de cobrança selecionado com pagamento.", "SSL - Divergência", MessageBoxButton.OK, MessageBoxImage.Asterisk);
							cbxMetodo.IsDropDownOpen = true;
							return false;
						}
					}

					if (x.id != -2)
					{
						dias = x.dias_entre_parc;
					}
					else if (x.id == -2)
					{
						if (!cbxDtEmissao.SelectedDate.HasValue)
						{
							MessageBox.Show("A Data de Emissão é de preenchimento Obrigatório!", "SSL - Divergência", MessageBoxButton.OK, MessageBoxImage.Asterisk);
							cbxDtEmissao.IsDropDownOpen = true;
							return false;
						}
						if (!cbxDtVencimento.SelectedDate.HasValue)
						{
							MessageBox.Show("A Data de Vencimento é de preenchimento Obrigatório!", "SSL - Divergência", MessageBoxButton.OK, MessageBoxImage.Asterisk);
							cbxDtEmissao.IsDropDownOpen = true;
							return false;
						}

						string dEmi = cbxDtEmissao.SelectedDate.Value.Date.ToShortDateString();
						string dVct = cbxDtVencimento.SelectedDate.Value.Date.ToShortDateString();
						DateTime DataEmisao = Aux.ConverterParaData(dEmi);
						DateTime DataVencimento = Aux.ConverterParaData(dVct);
						TimeSpan valor = DataVencimento.Subtract(DataEmisao);
						dias = valor.Days;
					}
					id_prazo = x.id;
				}
			}
			// For receivables, methods 8 and 9 need a bank, and a bank whose code is above 0 also
			// needs a carteira. Method 14 forces a single installment with value zero.
			if (TipoCadastro.Equals("REC"))
			{
				if (cbxMetodo.SelectedIndex == 8 || cbxMetodo.SelectedIndex == 9)
				{
					this.Lista = new List<object>();
					this.Lista.Add(this.cbxBanco.SelectedItem);
					foreach (classAuxMetodo x in this.Lista)
					{
						if (x != null)
						{
							metodpag = x.id_metodo;
							CodBanco = x.codigo_banco;
							break;
						}
					}
					if (cbxBanco.SelectedIndex == -1)
					{
						MessageBox.Show("O campo \"Banco Cobrança\" é de preenchimento Obrigatório!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
						return false;
					}
					if (cbxBanco.SelectedIndex > -1)
					{
						if (Convert.ToInt16(CodBanco) > 0)
						{
							if (this.cbxCarteira.SelectedItem != null)
							{
								this.Lista = new List<object>();
								this.Lista.Add(this.cbxCarteira.SelectedItem);
								foreach (classAuxCarteira x in this.Lista)
								{
									if (x != null)
									{
										id_carteira = x.id_carteira;
										break;
									}
								}
							}
							else
							{
								MessageBox.Show("O campo \"Carteira\" é de preenchimento Obrigatório!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
								return false;
							}
						}
					}
				}
				else if (cbxMetodo.SelectedIndex == 14)
				{
					QtdParcela = 1;
					edtValPago.Text = string.Format(new CultureInfo("pt-BR"), "{0:c}", 0);
				}
			}
			// Each installment is the total divided by QtdParcela, rounded by formatting to two
			// decimals. For example, 100 / 3 = 33.333… becomes 33.33; the leftover 0.01 is added
			// back in the rebalance at the end of this method.
			decimal vParcela = 0;
			this.ValorFatura = 0;
			if (cbxMetodo.SelectedIndex != 14)
			{
				if (this.edtValPago.Value == 0)
				{
					MessageBox.Show("O R$ Valor a Pagar não pode ser Zero!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
					this.edtValPago.Focus();
					return false;
				}
				this.ValorFatura = this.edtValPago.Value.Value;
				vParcela = this.ValorFatura / QtdParcela;
				vParcela = Decimal.Parse(String.Format("{0:0.00}", vParcela));
			}
			this.Lista = new List<object>();
			this.Lista.Add(this.cbxContaContabil.SelectedItem);
			foreach (classContaContabil x in this.Lista)
			{
				if (x == null)
				{
					MessageBox.Show("O Campo Conta Contábil é de preenchimento Obrigatório!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
					cbxContaContabil.IsDropDownOpen = true;
					cbxContaContabil.Focus();
					return false;
				}
				id_conta_contabil = x.id;
				// For this account, the NF given by number and series must exist and have a
				// non-zero total. id_nfe and TipoTela are then switched to "NFe" so the direct
				// insert links id_nf, and the observation text is filled from the NF data.
				if (id_conta_contabil == 158) //comissao
				{
					SelectNfeCab sNfeCab = new SelectNfeCab();
					var Dicionario = await sNfeCab.BuscaInfoNFe(SharedVariables.apps.StrConn, Aux.StringToInt(edtNumNF.Text), Aux.StringToInt(edtNumSerieNF.Text));
					string Msg = "Verifique se o número da nota e o número de série da nota estão correto! Não foi encontrado nenhuma nota com essas informações!";
					if (Dicionario.ContainsKey("id") == true)
					{
						this.id_nfe = Aux.StringToInt(Dicionario["id"]);
						if (this.id_nfe == 0)
						{
							MessageBox.Show(Msg, "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
							return false;
						}
						myTab.SelectedIndex = 1;
						this.TipoTela = "NFe";
						decimal ValorNota = Aux.ConverterParaDecimal(Dicionario["tot_vnf"]);
						if (ValorNota == 0)
						{
							MessageBox.Show("Você não pode criar uma comissão para uma nota que não gerou pagamento!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
							return false;
						}
						edtObs.Text = "Referete a Nota Fiscal Nº " + edtNumNF.Text.Trim() + " emitida para: " + Dicionario["dest_razao_social"] + ", no valor de " + string.Format("{0:C2}", Aux.ConverterParaDecimal(Dicionario["tot_vnf"]));
					}
					else
					{
						MessageBox.Show(Msg, "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
						return false;
					}

				}
			}
			// The two-character code is taken from the start of the method text. Code "99"
			// requires the justification tab to be filled in.
			if (cbxMetodo.SelectedIndex == -1) metodpag_nfe = "";
			else metodpag_nfe = this.cbxMetodo.Text.Substring(0, 2);
			if (!string.IsNullOrEmpty(metodpag_nfe) && metodpag_nfe.Equals("99") && edtJustificativa.Text.Trim().Equals(""))
			{
				MessageBox.Show("Quando for utilizado a opção 99 - Outros você precisa informar uma descrição (Justificativa) para a maneira como será feito o recebimento!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				myTab.SelectedIndex = 2;
				this.edtJustificativa.Focus();
				return false;
			}

			// This indpag, computed from metodpag_nfe, is stored only in the in-memory row; the
			// database and web service receive indpag(str_metodpag).
			indpag = this.s_Duplicata.indpag(metodpag_nfe);
			// Used by the direct PostgreSQL path. The emission date, NF number and series are
			// written into the text (the date with '/' replaced by '.'), and every other value is
			// a parameter.
			string INSERT = "insert into nfe_duplicata (id_clifor, ndup, data_lancamento, dvenc, id_conta_contabil, vdup, num_nfe, num_serie_nf, obs, " +
				" tipo_titulo, metodpag, cod_banco, id_carteira, id_prazo, metodpag_nfe, indpag, id_abertura_cx, id_caixa, id_nf, id_nfs, id_avulso, id_nfentrada, xpag ) " +
				" values (@id_clifor, @ndup, '" + this.cbxDtEmissao.SelectedDate.Value.ToShortDateString().Replace("/", ".") + "', @dvenc, @id_conta_contabil, @vdup," +
				num_nf + "," + num_serie_nf + ", @obs, @tipo_titulo," +
				" @metodpag, @cod_banco, @id_carteira, @id_prazo, @metodpag_nfe, @indpag, @id_abertura_cx, @id_caixa, @id_nf, @id_nfs, @id_avulso, @id_nfentrada, @xpag )";
			string[] diasPrazo = null;
			this.Lista = new List<object>();
			this.Lista.Add(this.cbxPrazoPagamento.SelectedItem);

			// A term description with '/' is formatted and split into one day offset per
			// installment, counted from the emission date. For example, a formatted "30/60/90"
			// gives 30, 60 and 90 for installments 1 to 3. An added installment never uses this
			// list.
			if (!AdicionandoParcela)
			{
				foreach (classPrazoPagamento x in this.Lista)
				{
					if (x.desc_prazo.Contains("/"))
					{
						string Prazo = Aux.FormataPrazoPagamento(x.desc_prazo.ToUpper());
						diasPrazo = Prazo.Split('/');
					}
				}
			}

			// Web path: each installment is posted as a one-element JSON array in which every
			// value is a string, with "null" for absent links. The title number always gets the
			// suffix "-i" here. A returned id of 0 or less stops the loop with false.
			if (SharedVariables.apps.VersaoWeb)
			{
				string StringJson = "";
				for (int i = 1; i <= this.QtdParcela; i++)
				{
					if (string.IsNullOrEmpty(CodBanco)) CodBanco = "0";

					if (TituloAvulso)
					{
						if (this.id_avulso == 0)
						{
							this.id_avulso = await this.CriaIdNf();
						}
					}

					ndup = this.edtNumTitulo.Text.Trim() + "-" + i.ToString();
					try
					{
						StringJson = "[{\"id\":\"0\",\"num_nfe\":\"" + num_nf.Replace("'", "") +
							"\",\"id_nf\":\"" + (id_nfe.ToString().Equals("0") ? "null" : id_nfe.ToString()) +
							"\",\"num_serie_nf\":\"" + num_serie_nf.Replace("'", "") +
							"\",\"ndup\":\"" + ndup +
							"\",\"id_clifor\":\"" + id_clifor.ToString() +
							"\",\"id_conta_contabil\":\"" + id_conta_contabil.ToString() +
							"\",\"data_lancamento\":\"" + Aux.FormatData_MMddyyyy(cbxDtEmissao.SelectedDate.Value) +
							"\",";
						// Without a split term, each due date adds dias to the previous one.
						// Starting from the emission date with dias 30, three installments fall on
						// +30, +60 and +90 days.
						if (diasPrazo == null)
							datapagar = datapagar.Date.AddDays(dias);
						else
							datapagar = cbxDtEmissao.SelectedDate.Value.Date.AddDays(Aux.StringToInt(diasPrazo[i - 1]));
						StringJson = StringJson + "\"dvenc\":\"" + Aux.FormatData_MMddyyyy(datapagar.Date) + "\",";

						StringJson = StringJson + "\"vdup\":\"" + vParcela.ToString().Replace(",", ".") +
							"\",\"obs\":\"" + Aux.EscapaJson(edtObs.Text.Trim()) +
							"\",\"tipo_titulo\":\"" + TipoCadastro +
							"\",\"cod_banco\":\"" + (CodBanco.Equals("0") ? "null" : CodBanco) +
							"\",\"id_carteira\":\"" + (id_carteira.ToString().Equals("0") ? "null" : id_carteira.ToString()) +
							"\",\"metodpag\":\"" + (metodpag.ToString().Equals("0") ? "null" : metodpag.ToString()) +
							"\",\"metodpag_nfe\":\"" + (string.IsNullOrEmpty(metodpag_nfe) ? "null" : metodpag_nfe) +
							"\",\"id_abertura_cx\":\"" + (TipoTela.Equals("NFCe") ? this.id_abertura_cx.ToString() : "null") +
							"\",\"id_caixa\":\"" + (TipoTela.Equals("NFCe") ? this.id_caixa.ToString() : "null") +
							"\",\"id_nfs\":\"" + (TipoTela.Equals("NFSe") ? this.id_nfs.ToString() : "null") +
							"\",\"id_avulso\":\"" + (TituloAvulso ? this.id_avulso.ToString() : "null") +
							"\",\"id_prazo\":\"" + this.id_prazo.ToString() +
							"\",\"id_nfentrada\":\"" + (id_nfentrada > 0 ? id_nfentrada.ToString() : "null") +
							"\",\"xpag\":\"" + Aux.EscapaJson(edtJustificativa.Text.Replace(System.Environment.NewLine, " ").Replace("  ", " ").Trim()) +
							"\",\"indpag\":\"" + s_Duplicata.indpag(str_metodpag) + "\"}]";
					}
					catch (Exception ex)
					{
						System.Windows.MessageBox.Show(ex.ToString());
						return false;
					}
					id_dup = await this.webTitulos.InsertUpdateTitulo("iTitulo", StringJson);
					if (id_dup > 0)
					{
						s_Duplicata.ListCadTitulo.Add(new classCadastroTitulo(id_dup,
													id_clifor,
													0,
													i_num_nf,
													i_num_serie_nf,
													ndup,
													cbxDtEmissao.SelectedDate.Value,
													datapagar,
													vParcela,
													TipoCadastro,
													id_conta_contabil,
													edtObs.Text.Trim(),
													false,
													metodpag,
													CodBanco,
													id_carteira,
													id_prazo,
													metodpag_nfe,
													indpag,
													false,
													this.id_nfs,
													id_nfentrada,
												 this.id_avulso,
												 0,
												 edtJustificativa.Text.Trim()));
						GridDetalhe.Items.Refresh();
						this.GridDetalhe.SelectedIndex = 0;
						this.edtDias.Text = dias.ToString();
					}
					else
						return false;
				}
			}
			else
			{
				// Direct path: a single connection is used for all installments. The "-i" suffix
				// is added only when the title number has no '-', so a number built by
				// btnAddParcela is kept unchanged.
				using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
				{
					Conex1.Open();
					for (int i = 1; i <= this.QtdParcela; i++)
					{
						if (TituloAvulso)
						{
							if (this.id_avulso == 0)
							{
								this.id_avulso = await this.CriaIdNf();
							}
						}
						using (NpgsqlCommand pgCom = new NpgsqlCommand(INSERT, Conex1))
						{
							pgCom.Parameters.Clear();
							if (!this.edtNumTitulo.Text.Contains("-")) ndup = this.edtNumTitulo.Text.Trim() + "-" + i.ToString();
							else ndup = this.edtNumTitulo.Text.Trim();
							if(diasPrazo == null)
							{
								datapagar = datapagar.Date.AddDays(dias);
							}
							else
							{
								// An added installment with a split term is due today + edtDias
								// days, not counted from the emission date.
								if (!AdicionandoParcela)
									datapagar = cbxDtEmissao.SelectedDate.Value.Date.AddDays(Aux.StringToInt(diasPrazo[i - 1]));
								else
									datapagar = System.DateTime.Now.Date.AddDays(Aux.StringToInt(edtDias.Text));
							}

							pgCom.Parameters.AddWithValue("id_clifor", this.id_clifor);
							pgCom.Parameters.AddWithValue("ndup", ndup);
							pgCom.Parameters.AddWithValue("id_conta_contabil", id_conta_contabil);
							pgCom.Parameters.AddWithValue("vdup", vParcela);
							pgCom.Parameters.AddWithValue("obs", this.edtObs.Text.Trim());
							pgCom.Parameters.AddWithValue("tipo_titulo", this.TipoCadastro);
							pgCom.Parameters.AddWithValue("dvenc", datapagar);
							// Zero ids and empty codes are stored as NULL, and each document link
							// is written only for the TipoTela it belongs to.
							if (metodpag == 0)
								pgCom.Parameters.AddWithValue("metodpag", DBNull.Value);
							else
								pgCom.Parameters.AddWithValue("metodpag", metodpag);
							if (CodBanco.Equals("") || CodBanco.Equals("0"))
								pgCom.Parameters.AddWithValue("cod_banco", DBNull.Value);
							else
								pgCom.Parameters.AddWithValue("cod_banco", CodBanco);
							if (id_carteira == 0)
								pgCom.Parameters.AddWithValue("id_carteira", DBNull.Value);
							else
								pgCom.Parameters.AddWithValue("id_carteira", id_carteira);
							pgCom.Parameters.AddWithValue("id_prazo", this.id_prazo);
							if (string.IsNullOrEmpty(metodpag_nfe))
								pgCom.Parameters.AddWithValue("metodpag_nfe", DBNull.Value);
							else
								pgCom.Parameters.AddWithValue("metodpag_nfe", metodpag_nfe);
							pgCom.Parameters.AddWithValue("indpag", s_Duplicata.indpag(str_metodpag));
							if (TipoTela.Equals("NFCe"))
								pgCom.Parameters.AddWithValue("id_abertura_cx", this.id_abertura_cx);
							else
								pgCom.Parameters.AddWithValue("id_abertura_cx", DBNull.Value);
							if (TipoTela.Equals("NFCe"))
								pgCom.Parameters.AddWithValue("id_caixa", this.id_caixa);
							else
								pgCom.Parameters.AddWithValue("id_caixa", DBNull.Value);
							if (TipoTela.Equals("NFSe"))
								pgCom.Parameters.AddWithValue("id_nfs", this.id_nfs);
							else
								pgCom.Parameters.AddWithValue("id_nfs", DBNull.Value);
							if (TipoTela.Equals("NFe") || TipoTela.Equals("NFCe"))
								pgCom.Parameters.AddWithValue("id_nf", this.id_nfe);
							else
								pgCom.Parameters.AddWithValue("id_nf", DBNull.Value);
							if (id_avulso == 0)
								pgCom.Parameters.AddWithValue("id_avulso", DBNull.Value);
							else
								pgCom.Parameters.AddWithValue("id_avulso", this.id_avulso);
							if (TipoTela.Equals("xmlNF_Entrada"))
								pgCom.Parameters.AddWithValue("id_nfentrada", this.id_nfentrada);
							else
								pgCom.Parameters.AddWithValue("id_nfentrada", DBNull.Value);

							// The direct path stores the justification only for code "99"; the web
							// path always sends it.
							if (!string.IsNullOrEmpty(metodpag_nfe) && metodpag_nfe.Equals("99"))
								pgCom.Parameters.AddWithValue("xpag", edtJustificativa.Text.Replace(System.Environment.NewLine, " ").Replace("  ", " ").Trim());
							else
								pgCom.Parameters.AddWithValue("xpag", DBNull.Value);
							try
							{
								pgCom.ExecuteNonQuery();

								// The new row's id is read back as the highest id through a
								// separate call, after the insert.
								this.id_dup = await s_Duplicata.SelectMaxId(SharedVariables.apps.StrConn);
								s_Duplicata.ListCadTitulo.Add(new classCadastroTitulo(id_dup,
															  id_clifor,
															  0,
															  i_num_nf,
															  i_num_serie_nf,
															  ndup,
															  cbxDtEmissao.SelectedDate.Value,
															  datapagar,
															  vParcela,
															  TipoCadastro,
															  id_conta_contabil,
															  edtObs.Text.Trim(),
															  false,
															  metodpag,
															  CodBanco,
															  id_carteira,
															  id_prazo,
															  metodpag_nfe,
															  indpag,
															  false,
															  this.id_nfs,
															  id_nfentrada,
															  this.id_avulso,
															  0,
															  edtJustificativa.Text.Trim()));

								// For an NFCe, the note header's recipient is updated to the
								// chosen customer and DestinatarioCNPJ, or an empty string when
								// that is null.
								if (TipoTela.Equals("NFCe"))
								{
									using (NpgsqlCommand cmdCab = new NpgsqlCommand("update nfe_cabecalho set id_destinatario ='" + this.id_clifor.ToString() + "', dest_razao_social=@dest_razao_social, dest_cnpj_cpf=@dest_cnpj_cpf where id ='" + this.id_nfe.ToString() + "';", Conex1))
									{
										cmdCab.Parameters.AddWithValue("dest_razao_social", edtCliente.Text.Trim());
										cmdCab.Parameters.AddWithValue("dest_cnpj_cpf", SharedVariables.apps.DestinatarioCNPJ ?? "");
										cmdCab.ExecuteNonQuery();
									}
								}

								// A commission title is linked to the title that generated it,
								// found by its number without "CV" and by id_nfe, and is flagged
								// comissao in the database.
								if (id_conta_contabil == 158) //comissao
								{
									int id = await this.s_Duplicata.BuscaIdDupGerouComissao(SharedVariables.apps.StrConn, ndup.Replace("CV", "").Trim(), this.id_nfe);
									await this.up.ExcSql(SharedVariables.apps.StrConn, "update nfe_duplicata set comissao=true, id_dup_comissao='" + id.ToString() + "' where id='" + this.id_dup.ToString() + "';");
								}

								GridDetalhe.Items.Refresh();
								this.GridDetalhe.SelectedIndex = 0;
								this.edtDias.Text = dias.ToString();
							}
							catch (Exception ex)
							{
								// Errors that MessagemErrosPostgres does not handle are emailed
								// and shown in a message box; either way the insert stops with
								// false.
								if (!Aux.MessagemErrosPostgres(ex.ToString()))
								{
									email.EnviaErro("cad_titulos Receber Insert()", ex.ToString());
									System.Windows.MessageBox.Show("cad_titulos()\r\n\r\n" + ex.ToString(), "SSL - Erro", MessageBoxButton.OK, MessageBoxImage.Hand);
								}
								return false;
							}
						}
					}
				}
			}

			// Adding installments becomes available again ("RA" or "PA").
			if (TipoCadastro.Equals("REC"))
				imgAddParcela.Tag = "RA";
			else
				imgAddParcela.Tag = "PA";

			// If the listed installments do not add up to the typed total, the difference is
			// applied to the first row in the list and to its database row. Example: 100 in 3
			// installments gives 99.99, so the first row becomes 33.34. Avulso titles and added
			// installments are not rebalanced.
			decimal Soma = this.s_Duplicata.ListCadTitulo.Sum(x => x.vdup);
			if (!TituloAvulso && !AdicionandoParcela)
			{
				if (this.ValorFatura != Soma)
				{
					decimal NovoValor = 0;
					int id = 0;
					if (ValorFatura > Soma)
					{
						NovoValor = Math.Round(this.ValorFatura - Soma, 2);

						foreach (classCadastroTitulo c in this.s_Duplicata.ListCadTitulo)
						{
							NovoValor = NovoValor + c.vdup;
							c.vdup = NovoValor;
							id = c.id;
							break;
						}
					}
					if (ValorFatura < Soma)
					{
						NovoValor = Math.Round(Soma - this.ValorFatura, 2);

						foreach (classCadastroTitulo c in this.s_Duplicata.ListCadTitulo)
						{
							NovoValor = c.vdup - NovoValor;
							c.vdup = NovoValor;
							id = c.id;
							break;
						}
					}
					ClassUpdate up = new ClassUpdate();
					string SQL = "update nfe_duplicata set vdup ='" + NovoValor.ToString().Replace(",", ".") + "' where id ='" + id.ToString() + "'";
					await up.ExcSql(SharedVariables.apps.StrConn, SQL);
				}
			}
			return true;
		}


		/// <summary>
		/// Updates the title whose id is in id_dup, then writes the account, method, bank and
		/// carteira again to the selected grid row. Receivable methods 8 and 9 need a bank and, for
		/// a bank code above 0, a carteira; a missing bank is reported as a missing payment method.
		/// </summary>
		private async Task<Boolean> Editar()
		{
			int id_conta_contabil = 0, id_carteira = 0, id_metodo = 0;
			string CodBanco = "";

			if (TipoCadastro.Equals("REC"))
			{
				if (cbxMetodo.SelectedIndex == 8 || cbxMetodo.SelectedIndex == 9)
				{
					if (cbxBanco.SelectedIndex > -1)
					{
						this.Lista = new List<object>();
						this.Lista.Add(this.cbxBanco.SelectedItem);
						foreach (classAuxMetodo x in this.Lista)
						{
							if (x != null)
							{
								id_metodo = x.id_metodo;
								CodBanco = x.codigo_banco;
								break;
							}
						}
					}
					else
					{
						MessageBox.Show("O campo \"Método de Pagamento\" é de preenchimento Obrigatório!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
						return false;
					}
					if (cbxBanco.SelectedIndex > -1)
					{
						if (Convert.ToInt16(CodBanco) > 0)
						{
							if (this.cbxCarteira.SelectedIndex > -1)
							{
								this.Lista = new List<object>();
								this.Lista.Add(this.cbxCarteira.SelectedItem);
								foreach (classAuxCarteira x in this.Lista)
								{
									if (x != null)
									{
										id_carteira = x.id_carteira;
										break;
									}
								}
							}
							else
							{
								MessageBox.Show("O campo \"Carteira\" é de preenchimento Obrigatório!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
								return false;
							}
						}
					}
				}
			}

			// The term is checked only while the term combo is visible, with the same id -1 and
			// method-14 rule as Insert.
			if (this.GridPrazoPagamento.IsVisible)
			{
				this.Lista = new List<object>();
				this.Lista.Add(cbxPrazoPagamento.SelectedItem);
				foreach (classPrazoPagamento x in this.Lista)
				{
					if (x == null)
					{
						MessageBox.Show("Selecione um Prazo de Pagamento para poder continuar.", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
						cbxPrazoPagamento.IsDropDownOpen = true;
						cbxPrazoPagamento.Focus();
						return false;
					}
					if (x.id == -1 && cbxMetodo.SelectedIndex != -1)
					{
						if (cbxMetodo.SelectedIndex != 14)
						{
							MessageBox.Show("Prazo de pagamento Selecionado como SEM PAGAMENTO porém método de cobrança selecionado com pagamento.", "SSL - Divergência", MessageBoxButton.OK, MessageBoxImage.Asterisk);
							cbxMetodo.IsDropDownOpen = true;
							return false;
						}
					}
				}
			}


			if (cbxMetodo.SelectedIndex != 14)
			{
				if (this.edtValPago.Value == 0)
				{
					MessageBox.Show("O R$ Valor a Pagar não pode ser Zero!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
					this.edtValPago.Focus();
					return false;
				}
			}
			this.Lista = new List<object>();
			this.Lista.Add(this.cbxContaContabil.SelectedItem);
			foreach (classContaContabil x in this.Lista)
			{
				if (x == null)
				{
					MessageBox.Show("O Campo Conta Contábil é de preenchimento Obrigatório!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
					cbxContaContabil.IsDropDownOpen = true;
					cbxContaContabil.Focus();
					return false;
				}
				id_conta_contabil = x.id;
			}
			// Here metodpag_nfe becomes a quoted literal such as '03', or the text null, and
			// indpag is computed from it with the quotes removed.
			if (cbxMetodo.SelectedIndex == -1) { metodpag_nfe = "null"; }
			else { metodpag_nfe = "'" + cbxMetodo.Text.Substring(0, 2) + "'"; }
			decimal vParcela = (decimal)this.edtValPago.Value;
			// Without a due date, dvenc is the text null; otherwise it is the picker's date,
			// formatted and quoted.
			String UPDATE = "", dvenc = "null";
			if (cbxDtVencimento.SelectedDate.HasValue)
				dvenc = "'" + Aux.FormatData_MMddyyyy(cbxDtVencimento.SelectedDate.Value) + "'";
			indpag = s_Metodo.indpag(metodpag_nfe.Replace("'", ""));
			// CodBanco likewise becomes the text null or a quoted value, ready to be placed in the
			// UPDATE text.
			if (string.IsNullOrEmpty(CodBanco)) CodBanco = "null"; else CodBanco = "'" + CodBanco + "'";

			if (!string.IsNullOrEmpty(metodpag_nfe) && metodpag_nfe.Equals("'99'") && edtJustificativa.Text.Trim().Equals(""))
			{
				MessageBox.Show("Quando for utilizado a opção 99 - Outros você precisa informar uma descrição (Justificativa) para a maneira como será feito o recebimento!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				myTab.SelectedIndex = 2;
				this.edtJustificativa.Focus();
				return false;
			}


			Boolean ResultUpdate = false;
			// Web path: sends the edited fields as "uGeralTitulo"; a positive reply counts as
			// success.
			if (SharedVariables.apps.VersaoWeb)
			{
				string StringJson = "";
				try
				{
					StringJson = "[{\"id\":\"" + id_dup.ToString() +
							"\",\"id_conta_contabil\":\"" + id_conta_contabil.ToString() +
							"\",\"vdup\":\"" + vParcela.ToString().Replace(",", ".") +
							"\",\"data_lancamento\":\"" + Aux.FormatData_MMddyyyy(cbxDtEmissao.SelectedDate.Value) +
							"\",\"dvenc\":\"" + dvenc +
							"\",\"obs\":\"" + Aux.EscapaJson(edtObs.Text.Trim()) +
							"\",\"cod_banco\":\"" + CodBanco +
							"\",\"id_carteira\":\"" + id_carteira.ToString() +
							"\",\"metodpag\":\"" + id_metodo.ToString() +
							"\",\"metodpag_nfe\":\"" + metodpag_nfe +
							"\",\"xpag\":\"" + Aux.EscapaJson(edtJustificativa.Text.Replace(System.Environment.NewLine, " ").Replace("  ", " ").Trim()) + "\"" +
							",\"indpag\":\"" + indpag.ToString() + "\"}]";
				}
				catch (Exception ex)
				{
					System.Windows.MessageBox.Show(ex.ToString());
				}
				if (await webTitulos.InsertUpdateTitulo("uGeralTitulo", StringJson) > 0)
				{
					ResultUpdate = true;
				}
			}
			else
			{
				// Direct path: the justification becomes NULL when blank, otherwise single quotes
				// are doubled and line breaks are joined with spaces.
				string xpag = "null";
				if (!edtJustificativa.Text.Trim().Equals("")) xpag = "'" + edtJustificativa.Text.Replace(System.Environment.NewLine, " ").Replace("  ", " ").Trim().Replace("'", "''") + "'";
				UPDATE = "update nfe_duplicata set id_conta_contabil = '" + id_conta_contabil.ToString() +
										"', vdup = '" + vParcela.ToString().Replace(",", ".") +
										"', data_lancamento ='" + Aux.FormatData_MMddyyyy(cbxDtEmissao.SelectedDate.Value) +
										"', dvenc=" + dvenc + ", obs ='" + edtObs.Text.Replace("'", "''") +
										"', cod_banco =" + CodBanco + ", id_carteira ='" + id_carteira.ToString() +
										"', metodpag ='" + id_metodo.ToString() +
										"', metodpag_nfe =" + metodpag_nfe + ", indpag='" + indpag.ToString() + "', xpag=" + xpag +
										" where id ='" + this.id_dup.ToString() + "'";
				if (UpdateTituloPostgres(UPDATE))
					ResultUpdate = true;
				else
					return false;
			}
			// If any listed title number contains "CV", the customer is copied to every title of
			// that title's NF; with several such titles, the last one's NF is used. A missing
			// customer is asked for first.
			Boolean EditaComicao = false;
			int id_nf = 0;
			foreach (classCadastroTitulo c in this.s_Duplicata.ListCadTitulo)
			{
				if (c.ndup.Contains("CV"))
				{
					id_nf = c.id_nf;
					EditaComicao = true;
				}
			}

			if (EditaComicao == true)
			{
				if (id_clifor == 0)
				{
					MessageBox.Show("O Campo Cliente é de preenchimento Obrigatório!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
					BuscaClifor Cad_Clifor = new BuscaClifor { Owner = this.Owner };
					Cad_Clifor.ParametroInicial(TipoCadastro.Equals("REC") ? "C" : "F", "NFe", false);
					if (Cad_Clifor.ShowDialog() == true)
					{
						foreach (classListClifor c in this.app.Clifor)
						{
							this.id_clifor = c.id_clifor;
							edtCliente.Text = c.razaosocial;
						}
					}
					else return false;
				}

				string SQL = "update nfe_duplicata set id_clifor ='" + id_clifor.ToString() + "' where id_nf='" + id_nf.ToString() + "';";
				await up.ExcSql(SharedVariables.apps.StrConn, SQL);
			}


			// After a successful update, the in-memory row takes the new value and dates. Account,
			// method, bank and carteira are then written once more for the grid's selected row,
			// and metodpag is mirrored in the list.
			if (ResultUpdate)
			{
				foreach (classCadastroTitulo c in this.s_Duplicata.ListCadTitulo)
				{
					if (c.id == id_dup)
					{
						c.vdup = vParcela;
						c.data_lancamento = cbxDtEmissao.SelectedDate.Value;
						if (cbxDtVencimento.SelectedDate.HasValue)
						{
							c.dvenc = cbxDtVencimento.SelectedDate.Value;
						}
						string umSerieNF = "is null";
						if (!edtNumSerieNF.Text.Trim().Equals(""))
						{
							umSerieNF = "='" + edtNumSerieNF.Text.Trim() + "'";
						}

						classCadastroTitulo item = this.GridDetalhe.SelectedItem as classCadastroTitulo;

						if (SharedVariables.apps.VersaoWeb)
						{
							string StringJson = "";
							try
							{
								StringJson = "[{\"id_conta_contabil\":\"" + id_conta_contabil.ToString() +
									"\",\"metodpag\":\"" + id_metodo.ToString() +
									"\",\"cod_banco\":\"" + CodBanco +
									"\",\"id_carteira\":\"" + id_carteira.ToString() +
									"\",\"id\":\"" + item.id.ToString() + "\"}]";
							}
							catch (Exception ex)
							{
								System.Windows.MessageBox.Show(ex.ToString());
							}

							if (await webTitulos.InsertUpdateTitulo("uParcelasTitulo", StringJson) > 0)
							{
								foreach (classCadastroTitulo x in this.s_Duplicata.ListCadTitulo.Where(x => x.id == item.id))
								{
									x.metodpag = id_metodo;
								}
							}
							else
							{
								return false;
							}
						}
						else
						{
							UPDATE = "update nfe_duplicata set id_conta_contabil = '" + id_conta_contabil.ToString() +
									"', metodpag ='" + id_metodo.ToString() +
									"', cod_banco =" + CodBanco + ", id_carteira ='" + id_carteira.ToString() +
									"' where id ='" + item.id.ToString() + "';";
							if (UpdateTituloPostgres(UPDATE))
							{
								foreach (classCadastroTitulo x in this.s_Duplicata.ListCadTitulo.Where(x => x.id == item.id))
								{
									x.metodpag = id_metodo;
									x.metodpag_nfe = metodpag_nfe.Replace("'", "");
								}
							}
							else
							{
								return false;
							}
						}
						this.GridDetalhe.Items.Refresh();
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Runs one statement on its own connection and returns true when it completes. Errors that
		/// MessagemErrosPostgres does not handle are emailed and shown; every error ends in false.
		/// </summary>
		private Boolean UpdateTituloPostgres(string UPDATE)
		{
			using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
			{
				try
				{
					Conex1.Open();
					using (NpgsqlCommand pgCom = new NpgsqlCommand(UPDATE, Conex1))
					{
						pgCom.ExecuteNonQuery();
						return true;
					}
				}
				catch (Exception ex)
				{
					if (!Aux.MessagemErrosPostgres(ex.ToString()))
					{
						email.EnviaErro("cad_titulos UpdateTituloPostgres()", ex.ToString());
						System.Windows.MessageBox.Show("cad_titulos UpdateTituloPostgres()\r\n\r\n" + ex.ToString(), "SSL Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Serves as both Cancel and Delete. In edit mode it leaves editing without saving,
		/// restores the Tags according to the selection, and re-enables the controls that
		/// btnAddParcela_Click disabled. Otherwise it deletes the selected title after
		/// confirmation, unless the Tag is "ED" or "CD".
		/// </summary>
		private async void btnExcluir_Click(object sender, RoutedEventArgs e)
		{
			if (Habilit)
			{
				Habilit = false;
				Habilitado(false);
				TipTilCancelar.Text = "Apagar um registro";
				TipDetalheCalcelar.Text = "Clique aqui para apagar este registro.\r\n\r\nObs.: Registros que já foram utilizados não podem ser apagados... ";
				if (GridDetalhe.SelectedItem == null)
				{
					imgCancelar.Tag = "ED";
					imgEditar.Tag = "D";
				}
				else
				{
					imgCancelar.Tag = "EA";
					imgEditar.Tag = "A";
				}

				if (TipoCadastro.Equals("REC"))
				{
					imgAddParcela.Tag = "RA";
				}
				else
				{
					imgAddParcela.Tag = "PA";
				}
				imgAddCliente.Tag = "D";
				AdicionandoParcela = false;
				this.cbxBanco.IsEnabled = true;
				this.cbxCarteira.IsEnabled = true;
				this.cbxContaContabil.IsEnabled = true;
				GridDetalhe.IsEnabled = true;
			}
			else
			{
				if (imgCancelar.Tag.Equals("ED") || imgCancelar.Tag.Equals("CD")) return;

				classCadastroTitulo titulo = this.GridDetalhe.SelectedItem as classCadastroTitulo;
				if (titulo == null)
				{
					return;
				}

				MessageBoxResult result = MessageBox.Show("Deseja cancelar este Título no valor de " + string.Format(new CultureInfo("pt-BR"), "{0:c}", titulo.vdup) + "\r\n" +
					"Emitido para: " + edtCliente.Text, "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);

				switch (result)
				{
					case MessageBoxResult.Yes:
						// Bank movements pointing at the title are deleted before the title
						// itself. DeletaTitulo is not awaited, so the lines below can run before
						// the row leaves the list.
						await this.up.ExcSql(SharedVariables.apps.StrConn, "delete from banco_movimentos where id_titulo ='" + titulo.id.ToString() + "'");
						this.DeletaTitulo(titulo.id);
						if (this.s_Duplicata.ListCadTitulo.Count == 0)
							this.id_clifor = 0;
						break;
					case MessageBoxResult.No:
						break;
				}
				Habilit = false;
				Habilitado(false);
			}
		}

		/// <summary>
		/// After the delete succeeds, the row is removed from the list at the grid's SelectedIndex;
		/// this matches because the grid is bound to that list. The first remaining row is then
		/// selected.
		/// </summary>
		private async void DeletaTitulo(int id)
		{
			String DELETE = "delete from nfe_duplicata where id = '" + id.ToString() + "'";

			if (await this.up.ExcSql(SharedVariables.apps.StrConn, DELETE))
			{
				try
				{
					this.s_Duplicata.ListCadTitulo.RemoveAt(this.GridDetalhe.SelectedIndex);
					GridDetalhe.Items.Refresh();
					if (this.GridDetalhe.Items.Count > 0)
						GridDetalhe.SelectedIndex = 0;
				}
				catch (Exception ex)
				{
					System.Windows.MessageBox.Show(ex.ToString());
				}

			}
		}

		/// <summary>
		/// Remembers the ids of the current term, bank, carteira and account, reloads all four
		/// lists from the database, and selects the same items again. The carteira list is reloaded
		/// for the remembered bank code.
		/// </summary>
		private async void btnAtualizar_Click(object sender, RoutedEventArgs e)
		{
			int id_clifor = 0, id_Prazo = 0, id_carteira = 0, id_conta_contabil = 0;
			string CodBanco = "";

			this.Lista = new List<object>();
			this.Lista.Add(cbxPrazoPagamento.SelectedItem);
			foreach (classPrazoPagamento x in this.Lista)
			{
				if (x != null)
				{
					id_Prazo = x.id;
					break;
				}
			}
			this.Lista = new List<object>();
			this.Lista.Add(cbxBanco.SelectedItem);
			foreach (classAuxMetodo x in this.Lista)
			{
				if (x != null)
				{
					CodBanco = x.codigo_banco;
					break;
				}
			}
			this.Lista = new List<object>();
			this.Lista.Add(cbxCarteira.SelectedItem);
			foreach (classAuxCarteira x in this.Lista)
			{
				if (x != null)
				{
					id_carteira = x.id_carteira;
					break;
				}
			}
			this.Lista = new List<object>();
			this.Lista.Add(cbxContaContabil.SelectedItem);
			foreach (classContaContabil x in this.Lista)
			{
				if (x != null)
				{
					id_conta_contabil = x.id;
					break;
				}
			}
			this.cbxPrazoPagamento.ItemsSource = await this.s_Prazo.ListaPrazo(SharedVariables.apps.StrConn);
			this.cbxBanco.ItemsSource = await this.s_Metodo.ListaMetodoPag(SharedVariables.apps.StrConn, "S");
			this.cbxCarteira.ItemsSource = await s_Metodo.ListaCarteiraBanco(SharedVariables.apps.StrConn, CodBanco, true);
			this.cbxContaContabil.ItemsSource = await this.s_ContaContabil.ListaContaContabil(SharedVariables.apps.StrConn, this.TipoCadastro.Equals("REC") ? 4 : 3);

			this.cbxPrazoPagamento.SelectedIndex = -1;
			this.cbxBanco.SelectedIndex = -1;
			this.cbxCarteira.SelectedIndex = -1;
			this.cbxContaContabil.SelectedIndex = -1;

			foreach (classPrazoPagamento x in s_Prazo.ListPrazo)
			{
				if (x.id == id_Prazo)
				{
					this.cbxPrazoPagamento.SelectedItem = x;
				}
			}
			foreach (classAuxMetodo c in s_Metodo.ListMetodoPag)
			{
				if (c.codigo_banco.Equals(CodBanco))
				{
					this.cbxBanco.SelectedItem = c;
					break;
				}
			}
			foreach (classAuxCarteira x in s_Metodo.ListCarteira)
			{
				if (x.id_carteira == id_carteira)
				{
					this.cbxCarteira.SelectedItem = x;
					break;
				}
			}
			foreach (classContaContabil x in s_ContaContabil.ListContaContabil)
			{
				if (x.id == id_conta_contabil)
				{
					this.cbxContaContabil.SelectedItem = x;
					break;
				}
			}

		}

		/// <summary>
		/// Turns the wheel into row-by-row movement: up selects the previous row (stopping at 0),
		/// and down selects the next row.
		/// </summary>
		private void GridDetalhe_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
		{
			int selecionado = GridDetalhe.SelectedIndex;
			if (e.Delta > 0)
			{
				if (GridDetalhe.SelectedIndex != 0)
				{
					selecionado--;
				}
			}
			if (!(e.Delta > 0))
			{
				if (GridDetalhe.SelectedIndex != GridDetalhe.Items.Count)
				{
					selecionado++;
				}

			}

			if (selecionado < 0)
			{
				selecionado = 0;
			}
			GridDetalhe.SelectedIndex = selecionado;
		}

		/// <summary>
		/// Ignored while editing, so that the form being edited is not overwritten. The row's bank,
		/// carteira, method and account are selected in the combos, and its values are copied into
		/// the fields. A cancelled row disables Edit and Delete ("ED"), and a paid row disables
		/// Edit. The day count is due − emission, for example 1 to 31 March gives 30.
		/// </summary>
		private void GridDetalhe_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (Habilit == true) return;
			classCadastroTitulo t = this.GridDetalhe.SelectedItem as classCadastroTitulo;
			if (t == null) return;
			if (this.TipoCadastro.Equals("REC"))
			{
				foreach (classAuxMetodo c in s_Metodo.ListMetodoPag)
				{
					if (c.codigo_banco.Equals(t.cod_banco))
					{
						this.cbxBanco.SelectedItem = c;
						break;
					}
				}
				if (s_Metodo.ListCarteira != null)
				{
					foreach (classAuxCarteira x in s_Metodo.ListCarteira)
					{
						if (x.id_carteira == t.id_carteira)
						{
							this.cbxCarteira.SelectedItem = x;
							break;
						}
					}
				}
				else
				{
					cbxCarteira.SelectedIndex = -1;
				}
			}
			MetodoPagamento(t.metodpag_nfe);

			if (s_ContaContabil.ListContaContabil != null)
			{
				foreach (classContaContabil x in s_ContaContabil.ListContaContabil)
				{
					if (x.id == t.id_conta_contabil)
					{
						this.cbxContaContabil.SelectedItem = x;
						break;
					}
				}
			}
			else
			{
				cbxContaContabil.SelectedIndex = -1;
			}

			if (t.cancelado == true)
			{
				imgEditar.Tag = "D";
				imgCancelar.Tag = "ED";
				imgEditar.Tag = "D";
			}
			else
			{
				imgEditar.Tag = "A";
				imgCancelar.Tag = "EA";
				imgEditar.Tag = "A";
			}

			if (t.pago == true)
			{
				imgEditar.Tag = "D";
			}

			this.id_dup = t.id;
			edtNumTitulo.Text = t.ndup;
			edtNumNF.Text = t.num_nfe.ToString();
			edtNumSerieNF.Text = t.num_serie_nf.ToString();
			if (t.num_serie_nf == -5)
			{
				edtNumSerieNF.Text = "";
			}
			cbxDtEmissao.SelectedDate = t.data_lancamento;
			cbxDtVencimento.SelectedDate = t.dvenc;
			edtValPago.Text = string.Format(new CultureInfo("pt-BR"), "{0:c}", t.vdup);
			edtObs.Text = t.obs;

			TimeSpan tspan = (TimeSpan)(((DateTime)cbxDtVencimento.SelectedDate) - ((DateTime)cbxDtEmissao.SelectedDate));
			edtDias.Text = tspan.Days.ToString();
		}

		/// <summary>
		/// Opens the value field's calculator popup, only while adding or editing.
		/// </summary>
		private void btnCalcValPago_Click(object sender, RoutedEventArgs e)
		{
			if (!Habilit) return;
			this.edtValPago.IsOpen = true;
		}

		/// <summary>
		/// A blank day count is restored from the selected row's dates. The due date then becomes
		/// emission + days. Text that is not a number resets the days to 0 and the due date to
		/// today.
		/// </summary>
		private void edtDias_LostFocus(object sender, RoutedEventArgs e)
		{
			classCadastroTitulo t = GridDetalhe.SelectedItem as classCadastroTitulo;
			if (t == null) return;
			try
			{
				TimeSpan dias = t.dvenc.Subtract(t.data_lancamento);
				if (edtDias.Text.Trim().Equals(""))
				{
					this.edtDias.Text = dias.Days.ToString();
				}
				DateTime data = this.cbxDtEmissao.SelectedDate.Value.Date;
				cbxDtVencimento.SelectedDate = data.AddDays(Convert.ToDouble(this.edtDias.Text));
			}
			catch (Exception)
			{
				this.edtDias.Text = "0";
				cbxDtVencimento.SelectedDate = System.DateTime.Now;
			}

		}

		/// <summary>
		/// Sets the due date from the chosen term, or clears it when the term's text is "SEM
		/// PAGAMENTO". The emission date must already have a value.
		/// </summary>
		private void CbxPrazoPagamento_DropDownClosed(object sender, EventArgs e)
		{
			if (GridPrazoPagamento.IsVisible)
			{
				this.Lista = new List<object>();
				this.Lista.Add(this.cbxPrazoPagamento.SelectedItem);
				foreach (classPrazoPagamento x in this.Lista)
				{
					if (x == null) return;
					cbxDtVencimento.SelectedDate = this.cbxDtEmissao.SelectedDate.Value.Date.AddDays(Convert.ToDouble(x.dias_entre_parc));
					if (cbxPrazoPagamento.Text.Equals("SEM PAGAMENTO"))
					{
						cbxDtVencimento.SelectedDate = null;
					}
				}
			}
		}

		/// <summary>
		/// Keeps edtDias in step with both pickers; each handler returns when there is no due date.
		/// </summary>
		private void cbxDtVencimento_CalendarClosed(object sender, RoutedEventArgs e)
		{
			if (!cbxDtVencimento.SelectedDate.HasValue) return;
			TimeSpan tspan = (TimeSpan)(((DateTime)cbxDtVencimento.SelectedDate) - ((DateTime)cbxDtEmissao.SelectedDate));
			this.edtDias.Text = tspan.Days.ToString();
		}

		private void cbxDtEmissao_CalendarClosed(object sender, RoutedEventArgs e)
		{
			if (!cbxDtVencimento.SelectedDate.HasValue) return;
			TimeSpan tspan = (TimeSpan)(((DateTime)cbxDtVencimento.SelectedDate) - ((DateTime)cbxDtEmissao.SelectedDate));
			this.edtDias.Text = tspan.Days.ToString();
		}

		/// <summary>
		/// After the account editor closes with OK, the account list is reloaded (4 for REC, 3 for
		/// PAG) and the account that was selected before is chosen again.
		/// </summary>
		private async void btnAddContaContabil_Click(object sender, RoutedEventArgs e)
		{
			int id_conta = 0;
			this.Lista = new List<object>();
			if (this.cbxContaContabil.SelectedItem != null)
			{
				this.Lista.Add(this.cbxContaContabil.SelectedItem);
				foreach (classContaContabil x in this.Lista)
				{
					if (x != null)
						id_conta = x.id;
				}
			}

			Cad_ContaContabil Cad = new Cad_ContaContabil { Owner = this.Owner };
			if (Topmost) Cad.Topmost = true;
			if (Cad.ShowDialog() == true)
			{
				if (this.TipoCadastro.Equals("REC"))
					this.cbxContaContabil.ItemsSource = await this.s_ContaContabil.ListaContaContabil(SharedVariables.apps.StrConn, 4);
				else
					this.cbxContaContabil.ItemsSource = await this.s_ContaContabil.ListaContaContabil(SharedVariables.apps.StrConn, 3);
				foreach (classContaContabil x in this.s_ContaContabil.ListContaContabil)
				{
					if (x.id == id_conta)
					{
						this.cbxContaContabil.SelectedItem = x;
						break;
					}
				}
			}
		}

		/// <summary>
		/// Opens the carteira editor; the carteira combo is not reloaded afterwards.
		/// </summary>
		private void btnAddCarteira_Click(object sender, RoutedEventArgs e)
		{
			BancoCarteira BancoCarteira = new BancoCarteira { Owner = this.Owner };
			if (Topmost) BancoCarteira.Topmost = true;
			if (BancoCarteira.ShowDialog() == true)
			{
			}
		}

		private void cadtitulo_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			ComboBox cbo = cbxPrazoPagamento;

			// Get combobox EditableTextBox
			TextBox tb = (TextBox)cbo.Template.FindName("PART_EditableTextBox", cbo);

			// If tb is not null, that means we can look for properties
			// If an user is typing and hits the down key, open the dropddown
			if (tb != null)
			{
				if ((tb.IsKeyboardFocused || tb.IsFocused) && e.Key == Key.Down)
				{
					if (!cbxPrazoPagamento.IsDropDownOpen)
					{
						e.Handled = true;
						cbxPrazoPagamento.IsDropDownOpen = true;
						cbxPrazoPagamento.SelectedIndex = 0;
					}
				}
			}

			// Ctrl+S closes the window, so the Closing handler reports AtualizarAoSair. Ctrl+O
			// saves through Salvar.
			if (((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control) && e.Key == Key.S)
			{
				e.Handled = true;
				this.Close();
			}
			else if (((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control) && e.Key == Key.O)
			{
				e.Handled = true;
				Salvar();
			}
		}

		private void cadtitulo_Loaded(object sender, RoutedEventArgs e)
		{

		}

		/// <summary>
		/// Accepts only digit keys; Tab moves focus to the due date and is handled here.
		/// </summary>
		private void edtDias_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Tab)
			{
				this.cbxDtVencimento.Focus();
				e.Handled = true;
			}
			else if (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)
			{
				e.Handled = false;
			}
			else if (e.Key >= Key.D0 && e.Key <= Key.D9)
			{
				e.Handled = false;
			}
			else
				e.Handled = true;
		}

		/// <summary>
		/// Only warns and selects the text; Salvar is what rejects more than 9 characters.
		/// </summary>
		private void edtNumNF_LostFocus(object sender, RoutedEventArgs e)
		{
			if (edtNumNF.Text.Length > 9)
			{
				MessageBox.Show("O valor informado é muito grande para ser um número de Nota Fiscal!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				edtNumNF.SelectAll();
			}
		}

		private void edtNumTitulo_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Tab)
			{
				this.edtNumNF.Focus();
			}
		}

		/// <summary>
		/// Digits pass through, Tab moves to the series field, and every other key is blocked.
		/// edtNumSerieNF_KeyDown applies the same rule, with Tab moving to the emission date.
		/// </summary>
		private void edtNumNF_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Tab)
			{
				edtNumSerieNF.Focus();
			}
			else if (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)
			{
				e.Handled = false;
				return;
			}
			else if (e.Key >= Key.D0 && e.Key <= Key.D9)
			{
				e.Handled = false;
				return;
			}
			e.Handled = true;
		}

		private void edtNumSerieNF_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Tab)
			{
				this.cbxDtEmissao.Focus();
			}
			else if (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)
			{
				e.Handled = false;
				return;
			}
			else if (e.Key >= Key.D0 && e.Key <= Key.D9)
			{
				e.Handled = false;
				return;
			}
			e.Handled = true;
		}

		/// <summary>
		/// Blocked while the Tag is "D", which cbxMetodo_SelectionChanged sets for methods other
		/// than 8 and 9. After the dialog closes with OK, the bank list is reloaded.
		/// </summary>
		private async void btnAddBanco_Click(object sender, RoutedEventArgs e)
		{
			if (imgAddBanco.Tag.Equals("D")) return;

			cad_MetodoPag CadMetodoPag = new cad_MetodoPag { Owner = this.Owner };
			CadMetodoPag.Listar_Banco("S");
			CadMetodoPag.btnAdd.Visibility = Visibility.Hidden;
			if (CadMetodoPag.Topmost) this.Topmost = true;
			if (TipoCadastro.Equals("REC"))
			{
				CadMetodoPag.Listar_Banco("S");
			}
			if (CadMetodoPag.ShowDialog() == true)
			{
				cbxBanco.ItemsSource = await this.s_Metodo.ListaMetodoPag(SharedVariables.apps.StrConn, "S");
			}
		}

		private void CbxCliente_DropDownOpened(object sender, EventArgs e)
		{

		}

		/// <summary>
		/// Suspended while PodeAtualizarListaCarteira is false. Reloads the carteiras of the chosen
		/// bank. For receivables, it selects the carteira whose code matches one of that bank's
		/// accounts; when several match, the last account wins. Otherwise the carteira is cleared.
		/// </summary>
		private async void cbxBanco_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (!PodeAtualizarListaCarteira) return;
			this.Lista = new List<object>();
			this.Lista.Add(this.cbxBanco.SelectedItem);
			foreach (classAuxMetodo x in this.Lista)
			{
				if (x != null)
				{
					cbxCarteira.ItemsSource = null;
					await this.s_Metodo.ListaCarteiraBanco(SharedVariables.apps.StrConn, x.codigo_banco, true);
					cbxCarteira.ItemsSource = s_Metodo.ListCarteira;
					if (TipoCadastro.Equals("REC"))
					{
						await this.sBancoConta.ListaContaBanco(SharedVariables.apps.StrConn, x.codigo_banco);
						if (this.sBancoConta.ListContaBanco != null && sBancoConta.ListContaBanco.Count() > 0)
						{
							foreach (classBancoContaBoleto c in sBancoConta.ListContaBanco)
							{
								foreach (classAuxCarteira y in s_Metodo.ListCarteira)
								{
									if (y.cod_carteira.Equals(c.cod_carteira))
									{
										this.cbxCarteira.SelectedItem = y;
										break;
									}
								}
							}
						}
						else
						{
							cbxCarteira.SelectedIndex = -1;
						}
					}
					else
					{
						cbxCarteira.SelectedIndex = -1;
					}

				}
				break;
			}
		}

		/// <summary>
		/// Stores the term's installment count and days between installments for Insert; no
		/// selection sets both to 0. Term id -1 switches the method to index 14, and
		/// cbxMetodo_SelectionChanged switches the term back to -1 for index 14, so the two stay
		/// consistent.
		/// </summary>
		private void cbxPrazoPagamento_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			this.Lista = new List<object>();
			this.Lista.Add(this.cbxPrazoPagamento.SelectedItem);
			foreach (classPrazoPagamento x in this.Lista)
			{
				if (x == null)
				{
					this.QtdParcela = 0;
					this.DiasParcela = 0;
					return;
				}
				if (x.id == -1)
				{
					this.cbxMetodo.SelectedIndex = 14;
				}
				else
				{

				}

				this.QtdParcela = x.qtd_parcela;
				this.DiasParcela = x.dias_entre_parc;
			}
		}

		/// <summary>
		/// Methods 8 and 9 enable the bank, the carteira and the add-bank button; any other method
		/// disables them and tags the button "D".
		/// </summary>
		private void cbxMetodo_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (cbxMetodo.SelectedIndex == 14)
			{
				foreach (classPrazoPagamento x in s_Prazo.ListPrazo)
				{
					if (x != null)
					{
						if (x.id == -1)
						{
							this.cbxPrazoPagamento.SelectedItem = x;
						}
					}
				}
			}
			if (cbxMetodo.SelectedIndex == 8 || cbxMetodo.SelectedIndex == 9)
			{
				this.cbxBanco.IsEnabled = true;
				imgAddBanco.Tag = "A";
				this.cbxCarteira.IsEnabled = true;
			}
			else
			{
				this.cbxBanco.IsEnabled = false;
				imgAddBanco.Tag = "D";
				this.cbxCarteira.IsEnabled = false;
			}
		}

		private void cbxCliente_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{

		}

		/// <summary>
		/// The caller receives true only if at least one save succeeded while the window was open.
		/// </summary>
		private void cadtitulo_Closing(object sender, CancelEventArgs e)
		{
			this.DialogResult = AtualizarAoSair;
		}

		/// <summary>
		/// After a new term is created, the term list is reloaded and the selection cleared, so the
		/// user picks the term again.
		/// </summary>
		private async void btnAddPrazo_Click(object sender, RoutedEventArgs e)
		{
			cadPrazoPagamento NovoPrazo = new cadPrazoPagamento { Owner = this.Owner };
			if (Topmost) NovoPrazo.Topmost = true;
			if (NovoPrazo.ShowDialog() == true)
			{
				this.cbxPrazoPagamento.ItemsSource = await s_Prazo.ListaPrazo(SharedVariables.apps.StrConn);
				this.cbxPrazoPagamento.SelectedIndex = -1;
			}
		}

	}
}
