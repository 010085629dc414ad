// Stand-in for the PayGo/Muxx TEF library (payment terminal): the terminal's operator window.
// A plain stand-in: it keeps the values the caller hands over and opens no window.
namespace Muxx.UI.Windows
{
    public class TefWindow
    {
        private static readonly TefWindow instance = new TefWindow();

        public static TefWindow Instance
        {
            get { return instance; }
        }

        public static string OPERACAO { get; set; }
        public static string TIPO_DE_CARTAO { get; set; }
        public static string TIPO_FINANCIAMENTO { get; set; }
        public static string NUMERO_DE_PARCELAS { get; set; }
        public static string VALOR { get; set; }
        public static string REF { get; set; }
        public static string TipoOperacao { get; set; }

        /// <summary>Seconds the window waits for the operator; null waits without limit.</summary>
        public int? TimeOut { get; set; }

        /// <summary>Joins the window to the library's display callbacks.</summary>
        public void BindMuxxLib()
        {
        }

        /// <summary>Shows the "please wait" display.</summary>
        public void BindDisplayAguarde()
        {
        }

        /// <summary>Hides the window; none is open.</summary>
        public void Hide()
        {
        }
    }
}
