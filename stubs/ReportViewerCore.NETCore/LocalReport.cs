// Stand-in for the NuGet package ReportViewerCore.NETCore (namespace Microsoft.Reporting.NETCore), which is not served here.
// No RDLC renderer is rebuilt: Render writes a plain document (CSV for "CSV", HTML otherwise)
// from the parameters and every row of every data source it was given, as UTF-8 bytes.
using System.Collections.ObjectModel;
using System.Data;
using System.Net;
using System.Text;

namespace Microsoft.Reporting.NETCore
{
    public class ReportDataSource
    {
        public ReportDataSource(string name, DataTable dataSourceValue)
        {
            Name = name;
            Value = dataSourceValue;
        }

        public string Name { get; }

        public DataTable Value { get; }
    }

    public class ReportParameter
    {
        public ReportParameter(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }

        public string Value { get; }
    }

    public class LocalReport
    {
        private readonly Dictionary<string, string> _parameters = new();
        private string _title = "Report";

        public Collection<ReportDataSource> DataSources { get; } = new();

        /// <summary>Takes the report definition; only its file name is used, as the document title.</summary>
        public void LoadReportDefinition(Stream definition)
        {
            if (definition is FileStream fs)
                _title = Path.GetFileNameWithoutExtension(fs.Name);
        }

        public void SetParameters(IEnumerable<ReportParameter> parameters)
        {
            foreach (var p in parameters)
                _parameters[p.Name] = p.Value;
        }

        public byte[] Render(string format)
        {
            string text = string.Equals(format, "CSV", StringComparison.OrdinalIgnoreCase) ? RenderCsv() : RenderHtml();
            return Encoding.UTF8.GetBytes(text);
        }

        private string RenderCsv()
        {
            static string Cell(object? v)
            {
                string s = Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture) ?? string.Empty;
                return s.IndexOfAny(new[] { ',', '"', '\r', '\n' }) >= 0 ? "\"" + s.Replace("\"", "\"\"") + "\"" : s;
            }

            var sb = new StringBuilder();
            sb.AppendLine(Cell(_title));
            foreach (var p in _parameters)
                sb.AppendLine(Cell(p.Key) + "," + Cell(p.Value));
            foreach (var ds in DataSources)
            {
                sb.AppendLine();
                sb.AppendLine(Cell(ds.Name));
                sb.AppendLine(string.Join(",", ds.Value.Columns.Cast<DataColumn>().Select(c => Cell(c.ColumnName))));
                foreach (DataRow row in ds.Value.Rows)
                    sb.AppendLine(string.Join(",", row.ItemArray.Select(Cell)));
            }
            return sb.ToString();
        }

        private string RenderHtml()
        {
            static string E(object? v) => WebUtility.HtmlEncode(Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture) ?? string.Empty);

            var sb = new StringBuilder();
            sb.Append("<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>").Append(E(_title)).Append("</title></head><body>");
            sb.Append("<h1>").Append(E(_title)).Append("</h1>");
            if (_parameters.Count > 0)
            {
                sb.Append("<dl>");
                foreach (var p in _parameters)
                    sb.Append("<dt>").Append(E(p.Key)).Append("</dt><dd>").Append(E(p.Value)).Append("</dd>");
                sb.Append("</dl>");
            }
            foreach (var ds in DataSources)
            {
                sb.Append("<h2>").Append(E(ds.Name)).Append("</h2><table border=\"1\"><tr>");
                foreach (DataColumn c in ds.Value.Columns)
                    sb.Append("<th>").Append(E(c.ColumnName)).Append("</th>");
                sb.Append("</tr>");
                foreach (DataRow row in ds.Value.Rows)
                {
                    sb.Append("<tr>");
                    foreach (var v in row.ItemArray)
                        sb.Append("<td>").Append(E(v)).Append("</td>");
                    sb.Append("</tr>");
                }
                sb.Append("</table>");
            }
            sb.Append("</body></html>");
            return sb.ToString();
        }
    }
}
