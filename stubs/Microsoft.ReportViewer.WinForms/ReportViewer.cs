// Stand-in for the WinForms report viewer control (Microsoft.Reporting.WinForms.ReportViewer in
// Microsoft.ReportViewer.WinForms), written from 002_EvreVik's callers and XAML (hosted in a WindowsFormsHost,
// Load wired there). A stand-in: a plain WinForms UserControl that keeps its LocalReport and the settings it is
// given; RefreshReport draws no report.
using System.Drawing.Printing;
using System.Windows.Forms;

namespace Microsoft.Reporting.WinForms
{
    public enum DisplayMode
    {
        Normal,
        PrintLayout
    }

    public enum ZoomMode
    {
        FullPage,
        PageWidth,
        Percent
    }

    public class ReportViewer : UserControl
    {
        private readonly LocalReport localReport = new LocalReport();
        private PageSettings pageSettings;
        private DisplayMode displayMode = DisplayMode.Normal;

        public LocalReport LocalReport
        {
            get { return localReport; }
        }

        public ZoomMode ZoomMode { get; set; } = ZoomMode.Percent;

        public int ZoomPercent { get; set; } = 100;

        public bool ShowPrintButton { get; set; } = true;

        public bool ShowExportButton { get; set; } = true;

        public void SetPageSettings(PageSettings pageSettings)
        {
            this.pageSettings = pageSettings;
        }

        public void SetDisplayMode(DisplayMode mode)
        {
            displayMode = mode;
        }

        /// <summary>Would process and show the report; the stand-in shows nothing.</summary>
        public void RefreshReport()
        {
        }
    }
}
