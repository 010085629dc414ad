/*
 * Hosts a WebBrowser in a dialog window, hides script error dialogs after each navigation, and on
 * OK stores the trimmed CNAE description in SharedVariables.apps. Browser_Loaded attaches the
 * Navigated handler, so silencing starts only after the control has loaded. Each navigation then
 * reaches the control's private COM object through reflection to set Silent.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Navigation;
using System.Security.Permissions;


namespace EvreVik
{
    [ComVisible(true)]
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    public partial class SSL_WebBrowser : Window
    {
        App app = Application.Current as App;
        public SSL_WebBrowser()
        {
            this.InitializeComponent();
        }

        private void Browser_Loaded(object sender, RoutedEventArgs e)
        {
            Browser.Navigated += WebBrowser_Navigated;
        }

        void WebBrowser_Navigated(object sender, NavigationEventArgs e)
        {
            // 'silencie' os erros de script
            HideJsScriptErrors((WebBrowser)sender);
        }

        public void HideJsScriptErrors(WebBrowser wb)
        {
            // WPF's WebBrowser keeps its COM browser in this non-public field, and reflection is
            // used because no public member exposes Silent.
            var fiComWebBrowser = typeof(WebBrowser).GetField("_axIWebBrowser2", BindingFlags.Instance | BindingFlags.NonPublic);
            // Returns quietly when the field is not found or the COM object is not created yet, so
            // the only loss is that errors stay visible.
            if (fiComWebBrowser == null) return;
            object objComWebBrowser = fiComWebBrowser.GetValue(wb);
            if (objComWebBrowser == null) return;
            // Setting Silent to true on the COM browser suppresses its script error dialogs.
            objComWebBrowser.GetType().InvokeMember("Silent", BindingFlags.SetProperty, null, objComWebBrowser, new object[] { true });
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Whitespace-only text counts as empty, which gives a false result and leaves DescCNAE
            // unchanged.
            if (!String.IsNullOrEmpty(edtDescCNAE.Text.Trim()))
            {
                SharedVariables.apps.DescCNAE = edtDescCNAE.Text.Trim();

                // Setting DialogResult closes a window opened with ShowDialog and returns this
                // value to its caller.
                DialogResult = true;
            }
            else
            {
                DialogResult = false;
            }
        }

        private async void Browser_LoadCompleted(object sender, NavigationEventArgs e)
        {
        }
    }
}
