// Plain stand-ins for outside programs and services that no registry serves here:
// - Microsoft.Office.Interop.Excel: Excel is a host program; this keeps the cells a caller writes.
// - Microsoft.Reporting.WebForms: the report renderer; it renders no report, only a one-page PDF
//   that names the report and its data, so that the callers' PDF files exist.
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
            // Reading gives the stored value, or null if the cell was never written, whereas
            // Excel's Cells indexer returns a Range for that cell.
            get { celdas.TryGetValue((Convert.ToInt32(Fila), Convert.ToInt32(Columna)), out object valor); return valor; }
            set { celdas[(Convert.ToInt32(Fila), Convert.ToInt32(Columna))] = value; }
        }

        /// <summary>
        /// Changes no widths and returns true.
        /// </summary>
        public object AutoFit() => true;
    }

    public class Workbooks
    {
        public int Count { get; private set; }
        /// <summary>
        /// Ignores Template and returns the running count of calls rather than a Workbook.
        /// </summary>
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

        /// <summary>
        /// format and deviceInfo are ignored, so a PDF comes back for any format name, where the
        /// report viewer renders the format asked for.
        /// </summary>
        public byte[] Render(string format, string deviceInfo, out string mimeType, out string encoding,
            out string fileNameExtension, out string[] streams, out Warning[] warnings)
        {
            mimeType = "application/pdf";
            encoding = "";
            fileNameExtension = "pdf";
            streams = new string[0];
            warnings = new Warning[0];
            List<string> Lineas = new List<string> { "Reporte " + System.IO.Path.GetFileNameWithoutExtension(ReportPath ?? "") };
            foreach (ReportDataSource Origen in DataSources)
                Lineas.Add(Origen.Name + ": " + ((Origen.Value as System.Data.DataTable)?.Rows.Count ?? 0) + " registros");
            return Pdf(Lineas);
        }

        /// <summary>A one-page PDF with one text line for each of Lineas.</summary>
        static byte[] Pdf(IList<string> Lineas)
        {
            System.Text.StringBuilder Texto = new System.Text.StringBuilder("BT /F1 11 Tf 14 TL 56 760 Td");
            foreach (string Linea in Lineas)
                Texto.Append(" (").Append(Linea.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)")).Append(") '");
            Texto.Append(" ET");
            string[] Objetos = {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>",
                "<< /Length " + Texto.Length + " >>\nstream\n" + Texto + "\nendstream" };
            System.Text.StringBuilder Archivo = new System.Text.StringBuilder("%PDF-1.4\n");
            List<int> Posiciones = new List<int>();
            for (int i = 0; i < Objetos.Length; i++)
            {
                Posiciones.Add(Archivo.Length);
                Archivo.Append(i + 1).Append(" 0 obj\n").Append(Objetos[i]).Append("\nendobj\n");
            }
            int Referencias = Archivo.Length;
            Archivo.Append("xref\n0 ").Append(Objetos.Length + 1).Append("\n0000000000 65535 f \n");
            foreach (int Posicion in Posiciones) Archivo.Append(Posicion.ToString("D10")).Append(" 00000 n \n");
            Archivo.Append("trailer\n<< /Size ").Append(Objetos.Length + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(Referencias).Append("\n%%EOF\n");
            return System.Text.Encoding.GetEncoding(1252).GetBytes(Archivo.ToString());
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
