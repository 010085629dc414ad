/*
 * Connects the named elements of the cad_clifor window's markup to this partial class's fields and
 * attaches their event handlers. While WPF builds the element tree, it calls Connect once for each
 * connection id and passes the element created for that id. Each case casts that element to its
 * control type and stores it in a field. Cases for interactive controls also subscribe a handler
 * method of this class. Until a field's case has run, that field still holds its default null, so
 * code that touches controls before the window content is loaded finds nothing. Ids 1 through 169
 * each have a case, and any other id only sets the _contentLoaded flag.
 */
using System.Windows;

namespace EvreVik {
    public partial class cad_clifor : Window, System.Windows.Markup.IComponentConnector
    {
        /// <summary>
        /// Implemented explicitly, so it can be called only through an IComponentConnector
        /// reference, which is how the WPF loader reaches it. connectionId selects the case and
        /// target is the element instance for that id. Every cast is a direct cast. If an element's
        /// type in markup stops matching the type written here, loading throws InvalidCastException
        /// at that case instead of leaving the field null.
        /// </summary>
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
                // Each id stands for exactly one element of the markup. Adding, removing or
                // reordering named or event-bearing elements shifts the numbers, so this switch
                // and the markup must always change together.
                switch (connectionId)
        {
        case 1:
            // Id 1 is the root element, cast to cad_clifor and kept in myCadCifor. Its Closing and
            // Closed events are wired through that reference.
            myCadCifor = (cad_clifor)target;
            // Closing takes a CancelEventHandler, so Window_Closing can set e.Cancel to keep the
            // window open. Closed fires only after closing has gone through and cannot be
            // cancelled.
            myCadCifor.Closing += new System.ComponentModel.CancelEventHandler(this.Window_Closing);
            myCadCifor.Closed += new System.EventHandler(this.Window_Closed);
            break;
        case 2:
            // Tab controls, panels, labels and input boxes that get no handler are only stored.
            // Nothing here watches their values; other code in the class must read them when it
            // needs them.
            this.TabCadastros = (System.Windows.Controls.TabControl)target;
            break;
        case 3:
            this.txtCPF_CNPJ = (System.Windows.Controls.TextBlock)target;
            break;
        case 4:
            // This box gets three handlers that fire at different moments. KeyDown runs before the
            // key's character reaches the text, KeyUp runs after the text has changed, and
            // LostFocus runs when the user leaves the box.
            this.edtCNPJ = (System.Windows.Controls.TextBox)target;
            this.edtCNPJ.KeyUp += new System.Windows.Input.KeyEventHandler(this.edtCNPJ_KeyUp);
            this.edtCNPJ.KeyDown += new System.Windows.Input.KeyEventHandler(this.edtCNPJ_KeyDown);
            this.edtCNPJ.LostFocus += new System.Windows.RoutedEventHandler(this.edtCNPJ_LostFocus);
            break;
        case 5:
            this.btnBusca = (System.Windows.Controls.Button)target;
            // Click is a routed event. btnBusca_Click receives the button as sender and a
            // RoutedEventArgs.
            this.btnBusca.Click += new System.Windows.RoutedEventHandler(this.btnBusca_Click);
            break;
        case 6:
            this.tt = (System.Windows.Controls.ToolTip)target;
            break;
        case 7:
            this.btnGeraNovoCPF = (System.Windows.Controls.Button)target;
            // btnGeraNovoCPF runs btnGeraNovoCPF_Click on Click.
            this.btnGeraNovoCPF.Click += new System.Windows.RoutedEventHandler(this.btnGeraNovoCPF_Click);
            break;
        case 8:
            this.PanelInsEstad = (System.Windows.Controls.StackPanel)target;
            break;
        case 9:
            // edtInsEstad has no handler, so its text is seen only when some other method reads
            // it.
            this.edtInsEstad = (System.Windows.Controls.TextBox)target;
            break;
        case 10:
            this.btnAddInsc = (System.Windows.Controls.Button)target;
            // btnAddInsc runs btnAddInsc_Click on Click.
            this.btnAddInsc.Click += new System.Windows.RoutedEventHandler(this.btnAddInsc_Click);
            break;
        case 11:
            this.PanelRG = (System.Windows.Controls.StackPanel)target;
            break;
        case 12:
            this.edtRG = (System.Windows.Controls.TextBox)target;
            break;
        case 13:
            // Despite its name, GridInscMunip is cast to StackPanel, and so are GridCRC_Contador
            // and GridEstdoCivil below. Code using them only gets StackPanel members, and a Grid
            // in markup at these ids would throw here.
            this.GridInscMunip = (System.Windows.Controls.StackPanel)target;
            break;
        case 14:
            this.edtInsMunicipal = (System.Windows.Controls.TextBox)target;
            break;
        case 15:
            this.GridCRC_Contador = (System.Windows.Controls.StackPanel)target;
            break;
        case 16:
            this.edtCRC_Contador = (System.Windows.Controls.TextBox)target;
            break;
        case 17:
            this.txtRazaoNome = (System.Windows.Controls.TextBlock)target;
            break;
        case 18:
            this.edtRazao = (System.Windows.Controls.TextBox)target;
            // edtRazao reacts only to KeyUp, so its handler sees the text after each key, but
            // nothing runs when focus leaves the box.
            this.edtRazao.KeyUp += new System.Windows.Input.KeyEventHandler(this.edtRazao_KeyUp);
            break;
        case 19:
            this.GridEstdoCivil = (System.Windows.Controls.StackPanel)target;
            break;
        case 20:
            this.txtStadoCivil = (System.Windows.Controls.TextBlock)target;
            break;
        case 21:
            // cbxEstCivil has no SelectionChanged handler; its selection is only read on demand.
            this.cbxEstCivil = (System.Windows.Controls.ComboBox)target;
            break;
        case 22:
            this.txtFantazia = (System.Windows.Controls.TextBlock)target;
            break;
        case 23:
            this.edtFantasia = (System.Windows.Controls.TextBox)target;
            // edtFantasia, like edtRazao, reacts only to KeyUp.
            this.edtFantasia.KeyUp += new System.Windows.Input.KeyEventHandler(this.edtFantasia_KeyUp);
            break;
        case 24:
            this.GridAniversario = (System.Windows.Controls.StackPanel)target;
            break;
        case 25:
            this.txtDataNasct = (System.Windows.Controls.TextBlock)target;
            break;
        case 26:
            // cbxDataAniver is a DatePicker, not a ComboBox, despite the prefix. Its SelectedDate
            // is a nullable DateTime, so code reading it must handle null.
            this.cbxDataAniver = (System.Windows.Controls.DatePicker)target;
            break;
        case 27:
            // Endereco is a Grid that is only stored.
            this.Endereco = (System.Windows.Controls.Grid)target;
            break;
        case 28:
            this.edtEndereco = (System.Windows.Controls.TextBox)target;
            break;
        case 29:
            this.btnBuscaCep = (System.Windows.Controls.Button)target;
            // btnBuscaCep runs btnBuscaCep_Click on Click. The Image at id 30 is stored on its own
            // field without a handler.
            this.btnBuscaCep.Click += new System.Windows.RoutedEventHandler(this.btnBuscaCep_Click);
            break;
        case 30:
            this.imgBtnCorreios = (System.Windows.Controls.Image)target;
            break;
        case 31:
            this.tdt = (System.Windows.Controls.ToolTip)target;
            break;
        case 32:
            this.edtNumero = (System.Windows.Controls.TextBox)target;
            break;
        case 33:
            this.edtComp = (System.Windows.Controls.TextBox)target;
            // edtComp and edtBairro each react only to KeyUp. edtNumero at id 32 has no handler.
            this.edtComp.KeyUp += new System.Windows.Input.KeyEventHandler(this.edtComp_KeyUp);
            break;
        case 34:
            this.edtBairro = (System.Windows.Controls.TextBox)target;
            this.edtBairro.KeyUp += new System.Windows.Input.KeyEventHandler(this.edtBairro_KeyUp);
            break;
        case 35:
            this.edtCep = (System.Windows.Controls.TextBox)target;
            // edtCep gets KeyUp for per-key work and LostFocus for work when the user leaves the
            // box, but no KeyDown, unlike edtCNPJ.
            this.edtCep.KeyUp += new System.Windows.Input.KeyEventHandler(this.edtCep_KeyUp);
            this.edtCep.LostFocus += new System.Windows.RoutedEventHandler(this.edtCep_LostFocus);
            break;
        case 36:
            this.cbxEstado = (System.Windows.Controls.ComboBox)target;
            // Of the two combo boxes at ids 36 and 37, only cbxEstado reports selection changes.
            // Choices made in cbxCidades are not observed by any handler wired here.
            this.cbxEstado.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.cbxEstado_SelectionChanged);
            break;
        case 37:
            this.cbxCidades = (System.Windows.Controls.ComboBox)target;
            break;
        case 38:
            this.TabAuxiliares = (System.Windows.Controls.TabControl)target;
            break;
        case 39:
            this.GridFone = (System.Windows.Controls.DataGrid)target;
            // LoadingRow fires each time the grid prepares a row container, including containers
            // reused during virtualized scrolling, so LoadingGridFone may run more than once for
            // the same row position.
            this.GridFone.LoadingRow += new System.EventHandler<System.Windows.Controls.DataGridRowEventArgs>(this.LoadingGridFone);
            // PreviewMouseWheel tunnels from the window down before the grid's own scroll viewer
            // handles the wheel. The handler can therefore intercept scrolling by setting
            // e.Handled.
            this.GridFone.PreviewMouseWheel += new System.Windows.Input.MouseWheelEventHandler(this.GridFone_PreviewMouseWheel);
            this.GridFone.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.GridFone_SelectionChanged);
            // ContextMenuOpening fires before the menu is shown. GridFone_ContextMenuOpening can
            // cancel the menu by setting e.Handled.
            this.GridFone.ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.GridFone_ContextMenuOpening);
            break;
        case 40:
            this.gridMenuFone = (System.Windows.Controls.ContextMenu)target;
            break;
        case 41:
            this.mnWhatsapp = (System.Windows.Controls.MenuItem)target;
            // mnWhatsapp is the only item at these ids given a Click handler. The ContextMenu at
            // id 40 is only stored.
            this.mnWhatsapp.Click += new System.Windows.RoutedEventHandler(this.mnWhatsapp_Click);
            break;
        case 42:
            this.BotoesFone = (System.Windows.Controls.StackPanel)target;
            break;
        case 43:
            // The four phone buttons each pair with an Image at the next id: add, edit, cancel and
            // update. The images are stored without handlers.
            this.btnAddFone = (System.Windows.Controls.Button)target;
            this.btnAddFone.Click += new System.Windows.RoutedEventHandler(this.btnAddFone_Click);
            break;
        case 44:
            this.imgAddFone = (System.Windows.Controls.Image)target;
            break;
        case 45:
            this.btnEditarFone = (System.Windows.Controls.Button)target;
            this.btnEditarFone.Click += new System.Windows.RoutedEventHandler(this.btnEditarFone_Click);
            break;
        case 46:
            this.imgEditarFone = (System.Windows.Controls.Image)target;
            break;
        case 47:
            this.btnCancelarFone = (System.Windows.Controls.Button)target;
            // btnCancelarFone runs btnCancelarFone_Click on Click.
            this.btnCancelarFone.Click += new System.Windows.RoutedEventHandler(this.btnCancelarFone_Click);
            break;
        case 48:
            this.imgCancelarFone = (System.Windows.Controls.Image)target;
            break;
        case 49:
            this.btnAtualizarFone = (System.Windows.Controls.Button)target;
            this.btnAtualizarFone.Click += new System.Windows.RoutedEventHandler(this.btnAtualizarFone_Click);
            break;
        case 50:
            this.imgAtualizarFone = (System.Windows.Controls.Image)target;
            break;
        case 51:
            this.GridEmail = (System.Windows.Controls.DataGrid)target;
            // GridEmail gets LoadingRow, PreviewMouseWheel and SelectionChanged. Unlike GridFone,
            // it gets no ContextMenuOpening handler.
            this.GridEmail.LoadingRow += new System.EventHandler<System.Windows.Controls.DataGridRowEventArgs>(this.LoadingGridEmail);
            this.GridEmail.PreviewMouseWheel += new System.Windows.Input.MouseWheelEventHandler(this.GridEmail_PreviewMouseWheel);
            this.GridEmail.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.GridEmail_SelectionChanged);
            break;
        case 52:
            this.btnAddEmail = (System.Windows.Controls.Button)target;
            this.btnAddEmail.Click += new System.Windows.RoutedEventHandler(this.btnAddEmail_Click);
            break;
        case 53:
            this.imgAddEmail = (System.Windows.Controls.Image)target;
            break;
        case 54:
            this.btnEditarEmail = (System.Windows.Controls.Button)target;
            this.btnEditarEmail.Click += new System.Windows.RoutedEventHandler(this.btnEditarEmail_Click);
            break;
        case 55:
            this.imgEditarEmail = (System.Windows.Controls.Image)target;
            break;
        case 56:
            this.btnCancelarEmail = (System.Windows.Controls.Button)target;
            // The handler's name does not match the button's. Clicking btnCancelarEmail runs
            // btnExcluirEmail_Click, so trace this button by that handler name.
            this.btnCancelarEmail.Click += new System.Windows.RoutedEventHandler(this.btnExcluirEmail_Click);
            break;
        case 57:
            this.imgCancelarEmail = (System.Windows.Controls.Image)target;
            break;
        case 58:
            this.btnAtualizarEmail = (System.Windows.Controls.Button)target;
            // btnAtualizarEmail runs btnAtualizarEmail_Click; its Image is at id 59.
            this.btnAtualizarEmail.Click += new System.Windows.RoutedEventHandler(this.btnAtualizarEmail_Click);
            break;
        case 59:
            this.imgAtualizarEmail = (System.Windows.Controls.Image)target;
            break;
        case 60:
            this.GridGeralJuridico = (System.Windows.Controls.StackPanel)target;
            break;
        case 61:
            this.edtDescCNAE = (System.Windows.Controls.TextBox)target;
            break;
        case 62:
            this.btnBuscaCNAE = (System.Windows.Controls.Button)target;
            // btnBuscaCNAE runs btnBuscaCNAE_Click. edtDescCNAE at id 61 has no handler.
            this.btnBuscaCNAE.Click += new System.Windows.RoutedEventHandler(this.btnBuscaCNAE_Click);
            break;
        case 63:
            this.edtWWW = (System.Windows.Controls.TextBox)target;
            break;
        case 64:
            this.btnWWW = (System.Windows.Controls.Button)target;
            // Here too the names differ: btnWWW's Click runs btnSite_Click.
            this.btnWWW.Click += new System.Windows.RoutedEventHandler(this.btnSite_Click);
            break;
        case 65:
            this.GridCfop = (System.Windows.Controls.StackPanel)target;
            break;
        case 66:
            this.edtCFOPCod = (System.Windows.Controls.TextBox)target;
            break;
        case 67:
            this.edtCFOPDesc = (System.Windows.Controls.TextBox)target;
            break;
        case 68:
            this.txtcfop = (System.Windows.Controls.TextBlock)target;
            break;
        case 69:
            this._btnCFOP = (System.Windows.Controls.Button)target;
            // The field is named _btnCFOP with a leading underscore, while its handler is
            // btnCFOP_Click. edtCFOPCod and edtCFOPDesc have no handlers.
            this._btnCFOP.Click += new System.Windows.RoutedEventHandler(this.btnCFOP_Click);
            break;
        case 70:
            this.PanelContabil = (System.Windows.Controls.StackPanel)target;
            break;
        case 71:
            this.cbxContaContabil = (System.Windows.Controls.ComboBox)target;
            break;
        case 72:
            this.btnAddNovaConta = (System.Windows.Controls.Button)target;
            // btnAddNovaConta runs btnAddNovaConta_Click. cbxContaContabil at id 71 is only
            // stored.
            this.btnAddNovaConta.Click += new System.Windows.RoutedEventHandler(this.btnAddNovaConta_Click);
            break;
        case 73:
            this.gridRepDiaPagamento = (System.Windows.Controls.Grid)target;
            break;
        case 74:
            // IntegerUpDown comes from the Xceed WPF Toolkit. Its Value is a nullable int, so
            // readers of edtDiaFecha and edtDiaVcto must handle an empty value.
            this.edtDiaFecha = (Xceed.Wpf.Toolkit.IntegerUpDown)target;
            break;
        case 75:
            this.edtDiaVcto = (Xceed.Wpf.Toolkit.IntegerUpDown)target;
            break;
        case 76:
            this.TabDadosComp = (System.Windows.Controls.TabItem)target;
            break;
        case 77:
            this.Filiacao = (System.Windows.Controls.GroupBox)target;
            break;
        case 78:
            this.edtMae = (System.Windows.Controls.TextBox)target;
            break;
        case 79:
            this.edtPai = (System.Windows.Controls.TextBox)target;
            break;
        case 80:
            this.groupNFe = (System.Windows.Controls.GroupBox)target;
            break;
        case 81:
            this.GridIndICMS = (System.Windows.Controls.StackPanel)target;
            break;
        case 82:
            // The combo boxes in this group (cbxIndICMS, cbxCRT, cbxIndPresenca, cbxIndFinal) have
            // no handlers. Their selections are read only when some other method asks.
            this.cbxIndICMS = (System.Windows.Controls.ComboBox)target;
            break;
        case 83:
            this.GridCRT = (System.Windows.Controls.StackPanel)target;
            break;
        case 84:
            this.cbxCRT = (System.Windows.Controls.ComboBox)target;
            break;
        case 85:
            this.GridTipoOperacao = (System.Windows.Controls.StackPanel)target;
            break;
        case 86:
            this.cbxIndPresenca = (System.Windows.Controls.ComboBox)target;
            break;
        case 87:
            this.gridNatOP = (System.Windows.Controls.StackPanel)target;
            break;
        case 88:
            this.edtNatOperacao = (System.Windows.Controls.TextBox)target;
            break;
        case 89:
            this.gridIndFinal = (System.Windows.Controls.StackPanel)target;
            break;
        case 90:
            this.cbxIndFinal = (System.Windows.Controls.ComboBox)target;
            break;
        case 91:
            this.Financeiro = (System.Windows.Controls.GroupBox)target;
            break;
        case 92:
            // edtLimit is a plain TextBox, so any number in it arrives as text and must be parsed
            // by whoever reads it.
            this.edtLimit = (System.Windows.Controls.TextBox)target;
            break;
        case 93:
            this.cbxFormaPg = (System.Windows.Controls.ComboBox)target;
            // cbxFormaPg is the only combo box in this group with a SelectionChanged handler.
            this.cbxFormaPg.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.cbxFormaPg_SelectionChanged);
            break;
        case 94:
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.btnPagamento_Click);
            break;
        case 95:
            // cbxDesconto is stored, and the unnamed button at id 96 runs btnDesconto_Click.
            this.cbxDesconto = (System.Windows.Controls.ComboBox)target;
            break;
        case 96:
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.btnDesconto_Click);
            break;
        case 97:
            this.GridTransport = (System.Windows.Controls.GroupBox)target;
            break;
        case 98:
            this.gridTipoFrete = (System.Windows.Controls.StackPanel)target;
            break;
        case 99:
            this.cbxTipFrete = (System.Windows.Controls.ComboBox)target;
            break;
        case 100:
            this.gridTransportador = (System.Windows.Controls.StackPanel)target;
            break;
        case 101:
            this.cbxTrans = (System.Windows.Controls.ComboBox)target;
            // cbxTrans and cbxUF at id 103 each report selection changes. cbxTipFrete at id 99
            // does not.
            this.cbxTrans.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.cbxTrans_SelectionChanged);
            break;
        case 102:
            this.edtPlaca = (System.Windows.Controls.TextBox)target;
            break;
        case 103:
            this.cbxUF = (System.Windows.Controls.ComboBox)target;
            this.cbxUF.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.cbxUF_SelectionChanged);
            break;
        case 104:
            // edtPlaca and edtRNTRC are only stored.
            this.edtRNTRC = (System.Windows.Controls.TextBox)target;
            break;
        case 105:
            this.TabDadosServico = (System.Windows.Controls.TabItem)target;
            break;
        case 106:
            this.edtCodServico = (System.Windows.Controls.TextBox)target;
            break;
        case 107:
            this.btnBuscaServico = (System.Windows.Controls.Button)target;
            // The handler name starts with a capital B while the field starts with a lower-case b.
            // C# is case-sensitive, so both spellings must stay as they are.
            this.btnBuscaServico.Click += new System.Windows.RoutedEventHandler(this.BtnBuscaServico_Click);
            break;
        case 108:
            this.imgAddServ = (System.Windows.Controls.Image)target;
            break;
        case 109:
            this.edtDescSevico = (System.Windows.Controls.TextBox)target;
            break;
        case 110:
            this.edtAlicota = (System.Windows.Controls.TextBox)target;
            break;
        case 111:
            // CalculatorUpDown is also from the Xceed WPF Toolkit. Its Value is a nullable
            // decimal, and the same holds for edtVlrDesconto at id 113.
            this.edtVlrServico = (Xceed.Wpf.Toolkit.CalculatorUpDown)target;
            break;
        case 112:
            this.btnCalcVlrServico = (System.Windows.Controls.Button)target;
            // btnCalcVlrServico and btnCalcVlrDesconto each run their own Click handler.
            this.btnCalcVlrServico.Click += new System.Windows.RoutedEventHandler(this.BtnCalcVlrServico_Click);
            break;
        case 113:
            this.edtVlrDesconto = (Xceed.Wpf.Toolkit.CalculatorUpDown)target;
            break;
        case 114:
            this.btnCalcVlrDesconto = (System.Windows.Controls.Button)target;
            this.btnCalcVlrDesconto.Click += new System.Windows.RoutedEventHandler(this.BtnCalcVlrDesconto_Click);
            break;
        case 115:
            this.cbxUniUso = (System.Windows.Controls.ComboBox)target;
            break;
        case 116:
            this.GridServico = (System.Windows.Controls.DataGrid)target;
            // GridServico gets SelectionChanged and PreviewMouseWheel but no LoadingRow, so its
            // rows are not adjusted as they load.
            this.GridServico.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.GridServico_SelectionChanged);
            this.GridServico.PreviewMouseWheel += new System.Windows.Input.MouseWheelEventHandler(this.GridServico_PreviewMouseWheel);
            break;
        case 117:
            this.mnExcluirServico = (System.Windows.Controls.MenuItem)target;
            // Clicking mnExcluirServico runs MnExcluirServico_Click; its Image at id 118 is stored
            // without a handler.
            this.mnExcluirServico.Click += new System.Windows.RoutedEventHandler(this.MnExcluirServico_Click);
            break;
        case 118:
            this.imgnExcluirServico = (System.Windows.Controls.Image)target;
            break;
        case 119:
            this.TabClienteRepresentante = (System.Windows.Controls.TabItem)target;
            break;
        case 120:
            this.edtNomeCliente = (System.Windows.Controls.TextBox)target;
            break;
        case 121:
            this.btnBuscaCliente = (System.Windows.Controls.Button)target;
            // btnBuscaCliente runs BtnBuscaCliente_Click. edtNomeCliente and edtComissao have no
            // handlers.
            this.btnBuscaCliente.Click += new System.Windows.RoutedEventHandler(this.BtnBuscaCliente_Click);
            break;
        case 122:
            this.imgAddCliente = (System.Windows.Controls.Image)target;
            break;
        case 123:
            this.edtComissao = (System.Windows.Controls.TextBox)target;
            break;
        case 124:
            this.GridClienteComissao = (System.Windows.Controls.DataGrid)target;
            // GridClienteComissao gets the same two events as GridServico, in the opposite
            // subscription order.
            this.GridClienteComissao.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.GridClienteComissao_SelectionChanged);
            this.GridClienteComissao.PreviewMouseWheel += new System.Windows.Input.MouseWheelEventHandler(this.GridClienteComissao_PreviewMouseWheel);
            break;
        case 125:
            this.mnExcluirCliente = (System.Windows.Controls.MenuItem)target;
            this.mnExcluirCliente.Click += new System.Windows.RoutedEventHandler(this.MnExcluirCliente_Click);
            break;
        case 126:
            this.imgnExcluirCliente = (System.Windows.Controls.Image)target;
            break;
        case 127:
            this.TabAutorizadoNFe = (System.Windows.Controls.TabItem)target;
            break;
        case 128:
            this.edtCNPJAutorizado = (System.Windows.Controls.TextBox)target;
            // edtCNPJAutorizado gets the same KeyUp, KeyDown and LostFocus trio as edtCNPJ, each
            // with its own handler.
            this.edtCNPJAutorizado.KeyUp += new System.Windows.Input.KeyEventHandler(this.edtCNPJAutorizado_KeyUp);
            this.edtCNPJAutorizado.KeyDown += new System.Windows.Input.KeyEventHandler(this.edtCNPJAutorizado_KeyDown);
            this.edtCNPJAutorizado.LostFocus += new System.Windows.RoutedEventHandler(this.edtCNPJAutorizado_LostFocus);
            break;
        case 129:
            this.btnAddAutorizado = (System.Windows.Controls.Button)target;
            this.btnAddAutorizado.Click += new System.Windows.RoutedEventHandler(this.btnAddAutorizado_Click);
            break;
        case 130:
            this.imgAddAutorizado = (System.Windows.Controls.Image)target;
            break;
        case 131:
            this.btnBuscaAutorizado = (System.Windows.Controls.Button)target;
            // btnAddAutorizado and btnBuscaAutorizado each pair with an Image at the next id.
            this.btnBuscaAutorizado.Click += new System.Windows.RoutedEventHandler(this.btnBuscaAutorizado_Click);
            break;
        case 132:
            this.imgBuscaAutorizado = (System.Windows.Controls.Image)target;
            break;
        case 133:
            this.GridClienteAutorizado = (System.Windows.Controls.DataGrid)target;
            this.GridClienteAutorizado.PreviewMouseWheel += new System.Windows.Input.MouseWheelEventHandler(this.GridClienteAutorizado_PreviewMouseWheel);
            // GridClienteAutorizado gets ContextMenuOpening but no LoadingRow. Its ContextMenu at
            // id 134 holds mnExcluirAutorizado.
            this.GridClienteAutorizado.ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.GridClienteAutorizado_ContextMenuOpening);
            this.GridClienteAutorizado.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.GridClienteAutorizado_SelectionChanged);
            break;
        case 134:
            this.mnAutorizados = (System.Windows.Controls.ContextMenu)target;
            break;
        case 135:
            this.mnExcluirAutorizado = (System.Windows.Controls.MenuItem)target;
            this.mnExcluirAutorizado.Click += new System.Windows.RoutedEventHandler(this.mnExcluirAutorizado_Click);
            break;
        case 136:
            this.imgnExcluirAutorizado = (System.Windows.Controls.Image)target;
            break;
        case 137:
            this.edtBusca = (System.Windows.Controls.TextBox)target;
            // A search can start in two ways: edtBusca on KeyUp, or btnPesquisa at id 138 on
            // Click.
            this.edtBusca.KeyUp += new System.Windows.Input.KeyEventHandler(this.edtBusca_KeyUp);
            break;
        case 138:
            this.btnPesquisa = (System.Windows.Controls.Button)target;
            this.btnPesquisa.Click += new System.Windows.RoutedEventHandler(this.btnPesquisa_Click);
            break;
        case 139:
            this.GridClifor = (System.Windows.Controls.DataGrid)target;
            // GridClifor gets all four grid events used in this window: LoadingRow,
            // PreviewMouseWheel, SelectionChanged and ContextMenuOpening.
            this.GridClifor.LoadingRow += new System.EventHandler<System.Windows.Controls.DataGridRowEventArgs>(this.LoadingGridClifor);
            this.GridClifor.PreviewMouseWheel += new System.Windows.Input.MouseWheelEventHandler(this.GridClifor_PreviewMouseWheel);
            this.GridClifor.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.GridClifor_SelectionChanged);
            this.GridClifor.ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.GridClifor_ContextMenuOpening);
            break;
        case 140:
            this.gridMenu = (System.Windows.Controls.ContextMenu)target;
            break;
        case 141:
            this.mnMenu1 = (System.Windows.Controls.MenuItem)target;
            // mnMenu1 to mnMenu5 each get their own Click handler, and each is followed by an
            // Image at the next id. mnCadPet, mnLGPD and mnLGPDAceite have handlers but no images.
            this.mnMenu1.Click += new System.Windows.RoutedEventHandler(this.mnMenu1_Click);
            break;
        case 142:
            this.imgnMenu1 = (System.Windows.Controls.Image)target;
            break;
        case 143:
            this.mnMenu2 = (System.Windows.Controls.MenuItem)target;
            this.mnMenu2.Click += new System.Windows.RoutedEventHandler(this.mnMenu2_Click);
            break;
        case 144:
            this.imgnMenu2 = (System.Windows.Controls.Image)target;
            break;
        case 145:
            this.mnMenu3 = (System.Windows.Controls.MenuItem)target;
            this.mnMenu3.Click += new System.Windows.RoutedEventHandler(this.mnMenu3_Click);
            break;
        case 146:
            this.imgnMenu3 = (System.Windows.Controls.Image)target;
            break;
        case 147:
            this.mnMenu4 = (System.Windows.Controls.MenuItem)target;
            this.mnMenu4.Click += new System.Windows.RoutedEventHandler(this.mnMenu4_Click);
            break;
        case 148:
            this.imgnMenu4 = (System.Windows.Controls.Image)target;
            break;
        case 149:
            this.mnMenu5 = (System.Windows.Controls.MenuItem)target;
            this.mnMenu5.Click += new System.Windows.RoutedEventHandler(this.mnMenu5_Click);
            break;
        case 150:
            this.imgnMenu5 = (System.Windows.Controls.Image)target;
            break;
        case 151:
            this.mnCadPet = (System.Windows.Controls.MenuItem)target;
            this.mnCadPet.Click += new System.Windows.RoutedEventHandler(this.mnCadPet_Click);
            break;
        case 152:
            this.mnLGPD = (System.Windows.Controls.MenuItem)target;
            this.mnLGPD.Click += new System.Windows.RoutedEventHandler(this.mnLGPD_Click);
            break;
        case 153:
            this.mnLGPDAceite = (System.Windows.Controls.MenuItem)target;
            this.mnLGPDAceite.Click += new System.Windows.RoutedEventHandler(this.mnLGPDAceite_Click);
            break;
        case 154:
            this.btnAdd = (System.Windows.Controls.Button)target;
            // btnAdd runs btnAdd_Click. The TextBlocks at ids 155 and 156 sit between the button
            // and its Image and are stored on their own fields.
            this.btnAdd.Click += new System.Windows.RoutedEventHandler(this.btnAdd_Click);
            break;
        case 155:
            this.TipTitulo = (System.Windows.Controls.TextBlock)target;
            break;
        case 156:
            this.TipDetalhe = (System.Windows.Controls.TextBlock)target;
            break;
        case 157:
            this.imgAdd = (System.Windows.Controls.Image)target;
            break;
        case 158:
            this.btnEditar = (System.Windows.Controls.Button)target;
            // btnEditar runs btnEditar_Click; imgEditar is stored without a handler.
            this.btnEditar.Click += new System.Windows.RoutedEventHandler(this.btnEditar_Click);
            break;
        case 159:
            this.imgEditar = (System.Windows.Controls.Image)target;
            break;
        case 160:
            this.btnOk = (System.Windows.Controls.Button)target;
            // btnOk runs btnOk_Click.
            this.btnOk.Click += new System.Windows.RoutedEventHandler(this.btnOk_Click);
            break;
        case 161:
            this.imgOk = (System.Windows.Controls.Image)target;
            break;
        case 162:
            this.btnCancelar = (System.Windows.Controls.Button)target;
            // btnCancelar's Click runs btnExcluir_Click, not a handler named after the button.
            this.btnCancelar.Click += new System.Windows.RoutedEventHandler(this.btnExcluir_Click);
            break;
        case 163:
            this.TipTilCancelar = (System.Windows.Controls.TextBlock)target;
            break;
        case 164:
            this.TipDetalheCalcelar = (System.Windows.Controls.TextBlock)target;
            break;
        case 165:
            this.imgCancelar = (System.Windows.Controls.Image)target;
            break;
        case 166:
            this.btnAtualizar = (System.Windows.Controls.Button)target;
            // btnAtualizar runs btnAtualizar_Click, and its Image at id 167 is stored.
            this.btnAtualizar.Click += new System.Windows.RoutedEventHandler(this.btnAtualizar_Click);
            break;
        case 167:
            this.imgAtualizar = (System.Windows.Controls.Image)target;
            break;
        case 168:
            this.GridLoader = (System.Windows.Controls.Grid)target;
            break;
        case 169:
            // The cast needs EvreVik.Custom_Control.ProgressLoader. Only the reference is kept
            // here; GridLoader at id 168 is a plain Grid.
            this.Loader = (EvreVik.Custom_Control.ProgressLoader)target;
            break;
        default:
            // Any id outside 1 to 169 binds no element and only sets _contentLoaded to true.
            this._contentLoaded = true;
            break;
        }
        }
    }
}
