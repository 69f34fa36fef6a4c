// Plain stand-ins for outside programs and services that no registry serves here:
// - Microsoft.Office.Interop.Excel: Excel is a host program; this keeps the cells a caller writes.
// - Microsoft.Reporting.WebForms: the report renderer; rendering reports that none is installed.
// - Google.Apis.Drive.v3: the Drive service needs a signed-in account; with none, no file is listed.
using System;
using System.Collections.Generic;

namespace Microsoft.Office.Interop.Excel
{
    public class Range
    {
        readonly Dictionary<(int, int), object> celdas = new Dictionary<(int, int), object>();

        public object this[object Fila, object Columna]
        {
            get { celdas.TryGetValue((Convert.ToInt32(Fila), Convert.ToInt32(Columna)), out object valor); return valor; }
            set { celdas[(Convert.ToInt32(Fila), Convert.ToInt32(Columna))] = value; }
        }

        public object AutoFit() => true;
    }

    public class Workbooks
    {
        public int Count { get; private set; }
        public object Add(object Template) => ++Count;
    }

    public class _Application
    {
        public Application Application => (Application)this;
        public Workbooks Workbooks { get; } = new Workbooks();
        public Range Cells { get; } = new Range();
        public Range Columns { get; } = new Range();
        public bool Visible { get; set; }
    }

    public class Application : _Application
    {
    }
}

namespace Microsoft.Reporting.WebForms
{
    public class Warning
    {
        public string Message { get; set; }
    }

    public class ReportDataSource
    {
        public ReportDataSource(string name, System.Data.DataTable dataSourceValue)
        {
            Name = name;
            Value = dataSourceValue;
        }

        public string Name { get; }
        public object Value { get; }
    }

    public class LocalReport
    {
        public string ReportPath { get; set; }
        public IList<ReportDataSource> DataSources { get; } = new List<ReportDataSource>();

        public byte[] Render(string format, string deviceInfo, out string mimeType, out string encoding,
            out string fileNameExtension, out string[] streams, out Warning[] warnings)
        {
            throw new NotSupportedException("El visor de reportes no está instalado en este equipo.");
        }
    }
}

namespace Google.Apis.Drive.v3.Data
{
    public class File
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }

    public class FileList
    {
        public IList<File> Files { get; set; } = new List<File>();
    }
}

namespace Google.Apis.Drive.v3
{
    public class DriveService
    {
        public FilesResource Files { get; } = new FilesResource();
    }

    public class FilesResource
    {
        public ListRequest List() => new ListRequest();

        public class ListRequest
        {
            public int? PageSize { get; set; }
            public string Fields { get; set; }
            public Data.FileList Execute() => new Data.FileList();
        }
    }
}
