// Plain stand-in of the ReportViewer control (Microsoft.Reporting.WebForms), a report renderer that no registry
// serves: the members this project calls. Render lays out no report design; it gives back a one-page PDF that
// lists the data sources it was given, their columns and rows (text outside ASCII shown as '?').
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Microsoft.Reporting.WebForms
{
    /// <summary>
    /// Only Local exists in this stub; the library's enum also has Remote, for reports processed on
    /// a report server.
    /// </summary>
    public enum ProcessingMode
    {
        Local
    }

    public class Warning
    {
    }

    public class ReportDataSource
    {
        public ReportDataSource(string name, object dataSourceValue)
        {
            Name = name;
            Value = dataSourceValue;
        }

        public string Name { get; private set; }
        public object Value { get; private set; }
    }

    public class ReportDataSourceCollection : Collection<ReportDataSource>
    {
    }

    public class ReportViewer
    {
        public ReportViewer()
        {
            LocalReport = new LocalReport();
        }

        public LocalReport LocalReport { get; private set; }
        public ProcessingMode ProcessingMode { get; set; }
    }

    public class LocalReport : IDisposable
    {
        private const int LinesOnPage = 60;

        public LocalReport()
        {
            DataSources = new ReportDataSourceCollection();
        }

        public string ReportPath { get; set; }
        public string ReportEmbeddedResource { get; set; }
        public ReportDataSourceCollection DataSources { get; private set; }

        /// <summary>
        /// The library renders the report in the format asked for. This stub ignores format and
        /// deviceInfo, always returns PDF, uses ReportPath only for the title, shows a source that
        /// is not a DataTable as empty, stops after 60 lines and never returns warnings.
        /// </summary>
        public byte[] Render(string format, string deviceInfo, out string mimeType, out string encoding, out string fileNameExtension, out string[] streams, out Warning[] warnings)
        {
            List<string> lines = new List<string> { "Report " + Path.GetFileNameWithoutExtension(ReportPath ?? "") };
            foreach (ReportDataSource source in DataSources)
            {
                DataTable table = source.Value as DataTable ?? new DataTable();
                lines.Add(source.Name + " (" + table.Rows.Count + " rows)");
                lines.Add(string.Join(" | ", table.Columns.Cast<DataColumn>().Select(c => c.ColumnName)));
                lines.AddRange(table.Rows.Cast<DataRow>().Select(r => string.Join(" | ", r.ItemArray.Select(v => Convert.ToString(v, CultureInfo.InvariantCulture)))));
            }
            mimeType = "application/pdf";
            encoding = null;
            fileNameExtension = "pdf";
            streams = new string[0];
            warnings = new Warning[0];
            return Pdf(lines.Take(LinesOnPage));
        }

        private static byte[] Pdf(IEnumerable<string> lines)
        {
            StringBuilder content = new StringBuilder("BT /F1 9 Tf 36 806 Td 12 TL\n");
            foreach (string line in lines)
            {
                string ascii = new string(line.Select(c => c < 32 || c > 126 ? '?' : c).ToArray());
                content.Append("(" + ascii.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)") + ") Tj T*\n");
            }
            content.Append("ET");
            string[] objects =
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>",
                "<< /Length " + content.Length + " >>\nstream\n" + content + "\nendstream"
            };
            StringBuilder pdf = new StringBuilder("%PDF-1.4\n");
            List<int> offsets = new List<int>();
            for (int i = 0; i < objects.Length; i++)
            {
                offsets.Add(pdf.Length);
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
            }
            int xref = pdf.Length;
            pdf.Append("xref\n0 ").Append(objects.Length + 1).Append("\n0000000000 65535 f \n");
            foreach (int offset in offsets)
            {
                pdf.Append(offset.ToString("D10")).Append(" 00000 n \n");
            }
            pdf.Append("trailer\n<< /Size ").Append(objects.Length + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            return Encoding.ASCII.GetBytes(pdf.ToString());
        }

        public void Dispose()
        {
        }
    }
}
