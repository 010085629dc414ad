/*
 * Declares the references that the cad_produto window keeps to the named pieces of its interface:
 * tab controls, text boxes, combo boxes, check boxes, date pickers, data grids with context menus,
 * images, buttons, layout panels and Xceed CalculatorUpDown inputs. The fields only hold
 * references. Nothing here creates, assigns or reads them, so each reference-type field stays null
 * until another part of this partial class sets it. Apart from delayRestaurar and _contentLoaded,
 * every field is internal and carries the same CA1823 suppression, so code anywhere in the
 * assembly can reach these controls directly.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace EvreVik
{
    /// <summary>
    /// Lógica interna para cad_produto.xaml
    /// </summary>
    public partial class cad_produto : Window
    {
        /// <summary>
        /// Private timer field, and the only field here other than _contentLoaded without the
        /// analyzer attribute. It is null until assigned. A DispatcherTimer raises Tick on the
        /// dispatcher of the thread that created it, so a handler can touch the controls below
        /// without marshalling. It keeps firing at its Interval until Stop is called.
        /// </summary>
        private DispatcherTimer delayRestaurar;

        /// <summary>
        /// SuppressMessageAttribute is conditional on the CODE_ANALYSIS symbol, so this CA1823
        /// suppression only stays in the build when that symbol is defined, and it never changes
        /// runtime behavior. myTab is one of three TabControl fields; the other two are myTabOutros
        /// and myTabImpostos further down. Its SelectedIndex is -1 while no tab is selected.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal TabControl myTab;

        /// <summary>
        /// Typed TextBlock, so it only displays text and raises no TextChanged event. The editable
        /// TextBox fields such as edtDesc and edtDescRed are separate fields declared below.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal TextBlock txtDescRedu;

        /// <summary>
        /// cbxGrupoProd and cbxTipoProd are plain ComboBox references. While nothing is chosen,
        /// SelectedItem is null and SelectedIndex is -1, and any code reading these fields has to
        /// allow for that.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal ComboBox cbxGrupoProd;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal ComboBox cbxTipoProd;

        /// <summary>
        /// TextBox.Text is a string and is empty when nothing is typed. Reading a number from
        /// edtCodigo needs a parse that copes with empty or non-digit text.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal TextBox edtCodigo;

        /// <summary>
        /// Status is a TextBlock, so it holds display text only. back is a Border, which can hold a
        /// single Child element.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal TextBlock Status;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Border back;

        /// <summary>
        /// Written with its full namespace because System.Windows.Shapes is not among this file's
        /// using directives. The Xceed.Wpf.Toolkit and Custom_Control types further down are
        /// qualified the same way.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal System.Windows.Shapes.Rectangle Fundo;

        /// <summary>
        /// Toggle is a Border, not a ToggleButton or CheckBox. It has no IsChecked state, so any
        /// on/off behavior must be tracked elsewhere.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Border Toggle;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal TextBox edtDesc;

        /// <summary>
        /// btnBuscaServ is a Button, so it raises Click and exposes no selected value of its own.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Button btnBuscaServ;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal TextBox edtDescRed;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal ComboBox cbxMarca;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal TextBox edtCor;

        /// <summary>
        /// cbxEstoqPadrao, like the other ComboBox fields, yields null from SelectedItem until a
        /// choice is made.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal ComboBox cbxEstoqPadrao;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Button btnAddPrazo;

        /// <summary>
        /// cbxUniCompra, cbxUniUso and cbxConvEnt are three separate ComboBox fields declared in a
        /// row. The TextBoxes edtValConv and edtEmCompra follow them, and their Text is a string
        /// that needs parsing to be used as a number.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal ComboBox cbxUniCompra;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal ComboBox cbxUniUso;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal ComboBox cbxConvEnt;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal TextBox edtValConv;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal TextBox edtEmCompra;

        /// <summary>
        /// txtUnidCompra is a TextBlock, so whatever it shows has to be assigned to its Text in
        /// code or through a binding. The user cannot type into it.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal TextBlock txtUnidCompra;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal TextBox edtPosicao;

        /// <summary>
        /// Despite its prefix, edtRa is a TextBlock and not a TextBox. It cannot be edited and has
        /// no TextChanged event, so code treating it like the other edt fields must use TextBlock
        /// members.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal TextBlock edtRa;

        /// <summary>
        /// imgPodAlt is an Image. Its Source is null until an ImageSource is assigned, and it then
        /// renders nothing.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Image imgPodAlt;

        /// <summary>
        /// grupEspeciais is a GroupBox. The four CheckBox fields after it are separate references.
        /// CheckBox.IsChecked is a bool?, so a test should compare with true rather than cast,
        /// because a three-state box can be null.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal GroupBox grupEspeciais;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal CheckBox ckEtiqueta;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal CheckBox ckContrEstoque;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal CheckBox ckSomarEstoque;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal CheckBox ckEstrutura;

        /// <summary>
        /// gridPDV is a StackPanel, not a Grid. Its children are laid out in one direction with no
        /// rows or columns.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal StackPanel gridPDV;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal CheckBox ckPdv;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal CheckBox ckPreferencial;

        /// <summary>
        /// GridFoto and btnActionFoto are both Grid panels, and myFoto between them is an Image.
        /// btnActionFoto is not a Button, so it raises no Click.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Grid GridFoto;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Image myFoto;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Grid btnActionFoto;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Button btnImageAjuda;

        /// <summary>
        /// LoaderImage is a Grid. Loader, declared next, is of the Custom_Control.ProgressLoader
        /// type.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Grid LoaderImage;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Custom_Control.ProgressLoader Loader;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Button btnFoto;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Button btnQRCode;

        /// <summary>
        /// gridRestaurante is a StackPanel. The two Button fields after it, btnDescPrato and
        /// btnReceita, are plain buttons.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal StackPanel gridRestaurante;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Button btnDescPrato;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Button btnReceita;

        /// <summary>
        /// GridEmEstoque is a GroupBox. The TextBox and TextBlock fields that follow hold string
        /// text only, and no numeric value is kept by these references.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal GroupBox GridEmEstoque;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal TextBox edtEmEstoque;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal TextBlock labelUnidEstoque;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal TextBox edtEstoqMinimo;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal TextBlock txtUnidEstoq;

        /// <summary>
        /// edtAuxTamanho, edtPeso, edtAltura, edtLargura and edtCompr are TextBox fields whose Text
        /// is a string. cbxUniPeso and cbxUniMedida are the ComboBox fields declared among them.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal TextBox edtAuxTamanho;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal TextBox edtPeso;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal ComboBox cbxUniPeso;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal TextBox edtAltura;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal TextBox edtLargura;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal TextBox edtCompr;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal ComboBox cbxUniMedida;

        /// <summary>
        /// CalculatorUpDown, from Xceed.Wpf.Toolkit, is a decimal up-down with a popup calculator.
        /// Its Value is a decimal? and is null when the user clears it. Each CalculatorUpDown field
        /// from here through edtVlrVendaAvista is declared directly before a Button field.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Xceed.Wpf.Toolkit.CalculatorUpDown edtCustoComImp;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Button btnCalcCustoComImp;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Xceed.Wpf.Toolkit.CalculatorUpDown edtCustoSemImp;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Button btnCalcCustoSemImp;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Xceed.Wpf.Toolkit.CalculatorUpDown edtMarkap;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Button btnCalcMarkap;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Xceed.Wpf.Toolkit.CalculatorUpDown edtVlrVenda;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Button btnCalcVlrVenda;

        /// <summary>
        /// gridVlrAvista is a StackPanel holding a reference group distinct from the GroupBox
        /// fields. The two CalculatorUpDown fields after it are each followed by a Button field.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal StackPanel gridVlrAvista;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Xceed.Wpf.Toolkit.CalculatorUpDown edtPrcDescAvista;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Button btnPrcDescAvista;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Xceed.Wpf.Toolkit.CalculatorUpDown edtVlrVendaAvista;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Button btnCalcVlrVendaAvista;

        /// <summary>
        /// GrupoAtacado is a GroupBox, chkAtacado a CheckBox with a bool? IsChecked, and txtAtacado
        /// a TextBlock.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal GroupBox GrupoAtacado;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal CheckBox chkAtacado;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal TextBlock txtAtacado;

        /// <summary>
        /// Despite the cbx prefix, both fields are DatePicker. SelectedDate is a DateTime? and is
        /// null until a date is picked, so code comparing the two dates must handle null on either
        /// side.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal DatePicker cbxAtacadoDtInicial;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal DatePicker cbxAtacadoDtFinal;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal TextBox edtQtdAtacado;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Xceed.Wpf.Toolkit.CalculatorUpDown edtDescAtacado;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Button btnCalcDescAtacado;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Xceed.Wpf.Toolkit.CalculatorUpDown edtVlrVendaAtacado;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Button btnCalcVlrAtacado;

        /// <summary>
        /// GridAtacado is a DataGrid. Its SelectedItem is null when no row is selected.
        /// ContextMenuAtacado and the two MenuItem fields after it are separate references and are
        /// not tied to the grid by anything in this part of the class.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal DataGrid GridAtacado;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal ContextMenu ContextMenuAtacado;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal MenuItem mnExcluirItemAtacado;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Image imgDelPrecoAtacado;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal MenuItem mnEditarAtacado;

        /// <summary>
        /// BtnsAtacado is a Grid. The Button and Image fields declared after it alternate as pairs:
        /// btnAddDesconto with imgAddDesc, and btnCancelarDesconto with imgCancelDesc.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Grid BtnsAtacado;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Button btnAddDesconto;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Image imgAddDesc;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Button btnCancelarDesconto;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Image imgCancelDesc;

        /// <summary>
        /// chkEmPromocao is a CheckBox, txtPromocao a TextBlock, and cbxDtInicial and cbxDatafinal
        /// are DatePicker fields despite their prefix. Their SelectedDate is null until chosen.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal CheckBox chkEmPromocao;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal TextBlock txtPromocao;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal DatePicker cbxDtInicial;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal DatePicker cbxDatafinal;

        /// <summary>
        /// edtMarDesc and edtNovoVlrVenda are CalculatorUpDown fields, each declared before its own
        /// Button. Their nullable Value needs a null check before arithmetic.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Xceed.Wpf.Toolkit.CalculatorUpDown edtMarDesc;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Button btnCalcMarDesc;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Xceed.Wpf.Toolkit.CalculatorUpDown edtNovoVlrVenda;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Button btnCalcNovoVlrVenda;

        /// <summary>
        /// edtCEAN and edtCestCod are TextBox fields, so their codes are held as strings. Leading
        /// zeros survive only while the value stays a string.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal TextBox edtCEAN;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Button btnprodu;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Image imgBuscaBarra;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal TextBox edtCestCod;

        /// <summary>
        /// The code and description fields here are all TextBox. The TextBlock and Button fields in
        /// between, txtncm with btnNCM and txtCFOP_Saida with btnCFOP, are separate references. A
        /// code and its description are two independent Text values.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal TextBox edtNCMCod;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal TextBox edtCFOPCodSaida;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal TextBox edtNCMDesc;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal TextBlock txtncm;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Button btnNCM;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal TextBox edtCFOPDesc;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal TextBlock txtCFOP_Saida;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Button btnCFOP;

        /// <summary>
        /// edtCFOPCodImpNFe and edtCFOPDescImpNFe are TextBox fields. After them come a TextBlock
        /// and a Button, matching the layout of the fields just above.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal TextBox edtCFOPCodImpNFe;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal TextBox edtCFOPDescImpNFe;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal TextBlock txtCFOP_Entrada;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Button btnCFOPImpNFe;

        /// <summary>
        /// myTabOutros and myTabImpostos are TabControl fields separate from myTab. Each has its
        /// own SelectedIndex and SelectedItem.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal TabControl myTabOutros;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal TabControl myTabImpostos;

        /// <summary>
        /// cbxOrigem is a ComboBox. txtIcms and txtcst are TextBlock fields and edtCSTDesc is a
        /// TextBox, so only the description is editable here.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal ComboBox cbxOrigem;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal TextBlock txtIcms;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal TextBox edtCSTDesc;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal TextBlock txtcst;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Button btnCST;

        /// <summary>
        /// stpModBC and stpModBCST are StackPanels, each declared right before its ComboBox,
        /// cbxModBC and cbxModBCST. The TextBox fields between them hold rates as strings.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal StackPanel stpModBC;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal ComboBox cbxModBC;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal TextBox edtAliqICMsNormal;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal TextBox edtAliqCerdICMS;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal TextBox edtAliqReduBC;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal TextBox edtAliqICMsRedu;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal StackPanel stpModBCST;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal ComboBox cbxModBCST;

        /// <summary>
        /// ST_Retido is a Grid. The TextBox fields after it, from edtMVA to edtpFCPST, hold their
        /// numbers as text, so parsing has to respect the decimal separator of the current culture.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Grid ST_Retido;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal TextBox edtMVA;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal TextBox edtAliqICMsReduST;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal TextBox edtpST;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal TextBox edtAliqICMSST;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal TextBox edtpFCPST;

        /// <summary>
        /// cbxCST_IPI is a ComboBox. edtCodEnqIpi, edtAliqIPI and edtDescEnqIPI are TextBox fields.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal ComboBox cbxCST_IPI;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal TextBox edtCodEnqIpi;

        /// <summary>
        /// _txtEqIPI and txtEqIPI are two distinct TextBlock fields whose names differ only by the
        /// leading underscore. Code must name the exact one it means, because each refers to a
        /// different element.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal TextBlock _txtEqIPI;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Button btnEqIPI;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal TextBox edtAliqIPI;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal TextBox edtDescEnqIPI;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal TextBlock txtEqIPI;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal TextBox edtEXTIPI;

        /// <summary>
        /// cbxCST_PIS and cbxCST_Cofins are ComboBox fields, each followed by a TextBox holding its
        /// rate as a string.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal ComboBox cbxCST_PIS;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal TextBox edtAliqPIS;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal ComboBox cbxCST_Cofins;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal TextBox edtAliqCofins;

        /// <summary>
        /// edtPesoL, edtnFCI, edtCnpjFab and edtInfoAdd are TextBox fields, with cbxEscala the only
        /// ComboBox among them.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal TextBox edtPesoL;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal TextBox edtnFCI;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal ComboBox cbxEscala;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal TextBox edtCnpjFab;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal TextBox edtInfoAdd;

        /// <summary>
        /// edtCodigoC starts a group of fields ending in C. txtDescprodC, txtUniLoteC and
        /// txtUniCompradaC are TextBlock fields, and edtVlrVendaPadraoC is a CalculatorUpDown
        /// followed by its Button.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal TextBox edtCodigoC;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal TextBlock txtDescprodC;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal TextBox edtRefCliente;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal TextBox edtLoteC;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal TextBlock txtUniLoteC;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Xceed.Wpf.Toolkit.CalculatorUpDown edtVlrVendaPadraoC;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Button btnCalcCustoPadraoC;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal TextBox edtDataUtimaCompC;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal TextBox edtValorPagoC;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal TextBox edtQtdVendida;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal TextBlock txtUniCompradaC;

        /// <summary>
        /// btnAddCliente and imgAddCliente are a Button and an Image. GridCliente is a DataGrid,
        /// and gridProdCliente, despite its name, is a ContextMenu.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Button btnAddCliente;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Image imgAddCliente;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal DataGrid GridCliente;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal ContextMenu gridProdCliente;

        /// <summary>
        /// mnExcluirItemCliente and mnHistoricoPreco are MenuItem fields, with the Image
        /// imgDelPrecoCliente between them.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal MenuItem mnExcluirItemCliente;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Image imgDelPrecoCliente;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal MenuItem mnHistoricoPreco;

        /// <summary>
        /// edtCodigoF starts a group that matches the C fields above: TextBlock labels, a
        /// CalculatorUpDown edtCustoPadraoF with its Button, and TextBox fields for dates and
        /// values held as strings.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal TextBox edtCodigoF;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal TextBlock txtDescprod;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal TextBox edtRefForn;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal TextBox edtLote;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal TextBlock txtUniLote;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Xceed.Wpf.Toolkit.CalculatorUpDown edtCustoPadraoF;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Button btnCalcCustoPadrao;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal TextBox edtPrazo;

        /// <summary>
        /// cbxTipoPrazo is a ComboBox with the TextBox edtPrazo declared before it. A prazo value
        /// therefore comes from two separate controls.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal ComboBox cbxTipoPrazo;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal TextBox edtDataUtimaComp;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal TextBox edtValorPago;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal TextBox edtQtdComprado;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal TextBlock txtUniComprada;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Button btnAddFornecedor;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Image imgAddForn;

        /// <summary>
        /// GridFornecedor is a DataGrid, and gridProdFornecedor, despite its name, is a
        /// ContextMenu. mnExcluirItem and imgCancelItem follow as a MenuItem and an Image.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal DataGrid GridFornecedor;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal ContextMenu gridProdFornecedor;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal MenuItem mnExcluirItem;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Image imgCancelItem;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Grid GridMenuAba;

        /// <summary>
        /// ListErros is a ListView, so its content is reached through Items or ItemsSource.
        /// GridMenuAba before it is a Grid.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal ListView ListErros;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Button ButtonOpenMenu;

        /// <summary>
        /// imgMenu is a StackPanel, not an Image, so it has no Source property. ButtonOpenMenu
        /// before it is a Button.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal StackPanel imgMenu;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Button btnAjuda;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Button btnAdd;

        /// <summary>
        /// TipTitulo and TipDetalhe are TextBlock fields declared between btnAdd and imgAdd.
        /// TipTilCancelar and TipDetalheCalcelar later sit between btnCancelar and imgCancelar in
        /// the same way.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal TextBlock TipTitulo;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal TextBlock TipDetalhe;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Image imgAdd;

        /// <summary>
        /// The toolbar fields from btnEditar to imgAtualizar alternate Button then Image. This
        /// order holds for btnEditar, btnCopiar, btnOk, btnEstoq and btnAtualizar.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Button btnEditar;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Image imgEditar;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Button btnCopiar;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Image imgCopiar;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Button btnOk;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Image imgOk;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Button btnCancelar;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal TextBlock TipTilCancelar;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal TextBlock TipDetalheCalcelar;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Image imgCancelar;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Button btnEstoq;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Image imgEstoq;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Button btnAtualizar;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Image imgAtualizar;

        /// <summary>
        /// gridObs is a Grid. IconRestObs is an Image, txtTituloObs a TextBlock and edtObs a
        /// TextBox. The two Buttons after them are separate references.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Grid gridObs;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Image IconRestObs;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal TextBlock txtTituloObs;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal TextBox edtObs;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Button btnOKInfo;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Button btnCancelInfo;

        /// <summary>
        /// CarregaProgresBar is a Grid. It is the last control reference, and only the private flag
        /// follows it.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal Grid CarregaProgresBar;

        /// <summary>
        /// Private flag that defaults to false. Nothing in this part of the class reads or sets it.
        /// </summary>
        private bool _contentLoaded;
    }
}
