// Stand-in for the WinForms report viewer's local report engine (Microsoft.Reporting.WinForms in
// Microsoft.ReportViewer.WinForms), written from 002_EvreVik's callers. A stand-in: a report keeps the
// embedded report name, data sources and parameters it is given; it processes no .rdlc layout and renders
// no pages (Render hands no stream out and returns no bytes).
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing.Printing;
using System.IO;
using System.Text;

namespace Microsoft.Reporting.WinForms
{
    /// <summary>Called by Render for each page it produces (the stand-in produces none).</summary>
    public delegate Stream CreateStreamCallback(string name, string extension, Encoding encoding, string mimeType, bool willSeek);

    /// <summary>A message of the report engine about a render.</summary>
    public sealed class Warning
    {
        public string Message { get; internal set; }
    }

    public sealed class ReportDataSource
    {
        public ReportDataSource(string name, object dataSourceValue)
        {
            Name = name;
            Value = dataSourceValue;
        }

        public string Name { get; set; }
        public object Value { get; set; }
    }

    public sealed class ReportDataSourceCollection : Collection<ReportDataSource>
    {
    }

    public sealed class ReportParameter
    {
        public ReportParameter(string name, string value)
        {
            Name = name;
            Values = new List<string> { value };
        }

        public string Name { get; set; }
        public List<string> Values { get; private set; }
    }

    /// <summary>The page size and margins of a report, in hundredths of an inch.</summary>
    public sealed class ReportPageSettings
    {
        internal ReportPageSettings(PaperSize paperSize, Margins margins)
        {
            PaperSize = paperSize;
            Margins = margins;
        }

        public PaperSize PaperSize { get; private set; }
        public Margins Margins { get; private set; }
    }

    public abstract class Report
    {
        /// <summary>
        /// The page the report asks for. The stand-in reads no report layout, so this is always A4
        /// (827 x 1169 hundredths of an inch) with no margins.
        /// </summary>
        public ReportPageSettings GetDefaultPageSettings()
        {
            return new ReportPageSettings(new PaperSize("A4", 827, 1169), new Margins(0, 0, 0, 0));
        }
    }

    public sealed class LocalReport : Report
    {
        private readonly Dictionary<string, ReportParameter> parameters = new Dictionary<string, ReportParameter>();
        private readonly ReportDataSourceCollection dataSources = new ReportDataSourceCollection();

        public string ReportEmbeddedResource { get; set; }

        public ReportDataSourceCollection DataSources
        {
            get { return dataSources; }
        }

        /// <summary>Keeps the parameter; a later one of the same name replaces it.</summary>
        public void SetParameters(ReportParameter parameter)
        {
            parameters[parameter.Name] = parameter;
        }

        /// <summary>Renders nothing: no page goes to createStream and no warning is given.</summary>
        public void Render(string format, string deviceInfo, CreateStreamCallback createStream, out Warning[] warnings)
        {
            warnings = new Warning[0];
        }

        /// <summary>Renders nothing: returns no bytes.</summary>
        public byte[] Render(string format, string deviceInfo)
        {
            return new byte[0];
        }
    }
}
