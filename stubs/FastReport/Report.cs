// Stand-in for the FastReport report engine (FastReport.Report and its exports), written from 002_EvreVik's
// callers. A stand-in: a report keeps the .frx file name, the data and the parameter values it is given; it
// reads no report file and renders no page, and an export writes no file (ImageExport lists none in
// GeneratedFiles).
using System.Collections;
using System.Collections.Generic;
using FastReport.Export;

namespace FastReport
{
    public class Report
    {
        private readonly Dictionary<string, IEnumerable> data = new Dictionary<string, IEnumerable>();
        private readonly Dictionary<string, object> parameters = new Dictionary<string, object>();

        private string fileName;

        /// <summary>Keeps the file name; the stand-in does not read the file.</summary>
        public void Load(string fileName)
        {
            this.fileName = fileName;
        }

        /// <summary>Keeps the rows under the name the report file uses for them.</summary>
        public void RegisterData(IEnumerable data, string name)
        {
            this.data[name] = data;
        }

        public void SetParameterValue(string complexName, object value)
        {
            parameters[complexName] = value;
        }

        /// <summary>Would build the report's pages; the stand-in builds none.</summary>
        public void Prepare()
        {
        }

        /// <summary>Hands the report to the export, which writes nothing.</summary>
        public void Export(ExportBase export, string fileName)
        {
            export.Export(this, fileName);
        }
    }
}

namespace FastReport.Export
{
    public abstract class ExportBase
    {
        private readonly List<string> generatedFiles = new List<string>();

        /// <summary>The files the last export wrote (none, in the stand-in).</summary>
        public List<string> GeneratedFiles
        {
            get { return generatedFiles; }
        }

        /// <summary>Would write the prepared pages to fileName; the stand-in writes nothing.</summary>
        public void Export(Report report, string fileName)
        {
            generatedFiles.Clear();
        }
    }
}

namespace FastReport.Export.Image
{
    public enum ImageExportFormat
    {
        Png
    }

    public class ImageExport : ExportBase
    {
        public ImageExportFormat ImageFormat { get; set; }
        public bool HasMultipleFiles { get; set; }
        public int Resolution { get; set; }
    }
}

namespace FastReport.Export.PdfSimple
{
    public class PDFSimpleExport : ExportBase
    {
    }
}
