// Stand-in for Microsoft ReportViewer's local processing (Microsoft.Reporting.WinForms.LocalReport and its parameter and data source
// types, not served for .NET): only the members the report window uses. It keeps the RDLC definitions, parameters and data sources,
// and when processed raises SubreportProcessing for each subreport the definitions name (once per row of the data set around it).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;

namespace Microsoft.Reporting.WinForms
{
    public delegate void SubreportProcessingEventHandler(object sender, SubreportProcessingEventArgs e);

    public class LocalProcessingException : Exception
    {
        public LocalProcessingException(string message, Exception innerException = null) : base(message, innerException) { }
    }

    public class ReportParameter
    {
        public ReportParameter(string name, string value) : this(name, new[] { value }) { }

        public ReportParameter(string name, string[] values)
        {
            Name = name;
            Values = new List<string>(values);
        }

        public string Name { get; set; }
        public IList<string> Values { get; private set; }
    }

    public class ReportParameterInfo
    {
        internal ReportParameterInfo(string name, bool multiValue, IList<string> values)
        {
            Name = name;
            MultiValue = multiValue;
            Values = values;
        }

        public string Name { get; private set; }
        public bool MultiValue { get; private set; }
        public IList<string> Values { get; private set; }
    }

    public class ReportParameterInfoCollection : ReadOnlyCollection<ReportParameterInfo>
    {
        internal ReportParameterInfoCollection(IList<ReportParameterInfo> list) : base(list) { }
    }

    public class ReportDataSource
    {
        public ReportDataSource(string name, object dataSourceValue)
        {
            Name = name;
            Value = dataSourceValue;
        }

        public string Name { get; set; }
        public object Value { get; set; }
    }

    public class ReportDataSourceCollection : Collection<ReportDataSource>
    {
    }

    public class SubreportProcessingEventArgs : EventArgs
    {
        internal SubreportProcessingEventArgs(string reportPath, ReportParameterInfoCollection parameters)
        {
            ReportPath = reportPath;
            Parameters = parameters;
            DataSources = new ReportDataSourceCollection();
        }

        public string ReportPath { get; private set; }
        public ReportParameterInfoCollection Parameters { get; private set; }
        public ReportDataSourceCollection DataSources { get; private set; }
    }

    public class LocalReport
    {
        private static readonly Regex FieldOrParameter = new Regex(@"^=\s*(Fields|Parameters)!(\w+)\.Value\s*$");
        private string _definition;
        private readonly Dictionary<string, string> _subreports = new Dictionary<string, string>();
        private readonly Dictionary<string, IList<string>> _parameters = new Dictionary<string, IList<string>>();

        public LocalReport()
        {
            DataSources = new ReportDataSourceCollection();
        }

        public ReportDataSourceCollection DataSources { get; private set; }
        public string DisplayName { get; set; }
        public bool ShowDetailedSubreportMessages { get; set; }
        public bool EnableExternalImages { get; set; }
        public bool EnableHyperlinks { get; set; }

        public event SubreportProcessingEventHandler SubreportProcessing;

        public void LoadReportDefinition(Stream report)
        {
            _definition = ReadAll(report);
        }

        public void LoadSubreportDefinition(string reportName, Stream report)
        {
            _subreports[reportName] = ReadAll(report);
        }

        public void SetBasePermissionsForSandboxAppDomain(PermissionSet permissions)
        {
        }

        public void SetParameters(IEnumerable<ReportParameter> parameters)
        {
            var declared = _definition != null ? ParameterElements(Parse(_definition)).Select(p => (string)p.Attribute("Name")).ToList() : null;
            foreach (var p in parameters)
            {
                if (declared != null && !declared.Contains(p.Name))
                    throw new LocalProcessingException(String.Format("An attempt was made to set a report parameter '{0}' that is not defined in this report.", p.Name));
                _parameters[p.Name] = p.Values;
            }
        }

        /// <summary>Processes the report for the viewer: returns the text it shows in place of the rendered pages.</summary>
        internal string Process()
        {
            if (_definition == null)
                throw new LocalProcessingException("The report definition for report '" + DisplayName + "' has not been specified.");

            var text = new StringBuilder(DisplayName).AppendLine().AppendLine();
            foreach (var p in _parameters)
                text.AppendLine(p.Key + " = " + String.Join(", ", p.Value));
            ProcessReport(Parse(_definition), DataSources, _parameters, 0, text);
            return text.ToString();
        }

        private void ProcessReport(XDocument definition, IList<ReportDataSource> dataSources, IDictionary<string, IList<string>> parameters, int depth, StringBuilder text)
        {
            var indent = new string(' ', depth * 4);
            foreach (var dataSet in definition.Descendants().Where(e => e.Name.LocalName == "DataSet").Select(e => (string)e.Attribute("Name")))
            {
                var source = dataSources.FirstOrDefault(d => d.Name == dataSet);
                if (source == null)
                    throw new LocalProcessingException("A data source instance has not been supplied for the data source '" + dataSet + "'.");
                text.AppendLine(indent + dataSet + ": " + Rows(source.Value).Count() + " row(s)");
            }

            foreach (var subreport in definition.Descendants().Where(e => e.Name.LocalName == "Subreport").ToList())
            {
                var name = Child(subreport, "ReportName");
                string subDefinition;
                _subreports.TryGetValue(name, out subDefinition);
                var subDocument = subDefinition != null ? Parse(subDefinition) : null;

                // A subreport inside a data region is processed once for each row of that region's data set.
                var dataSetName = subreport.Ancestors().Select(a => Child(a, "DataSetName")).FirstOrDefault(n => n != null);
                var source = dataSources.FirstOrDefault(d => d.Name == dataSetName);
                foreach (var row in source != null ? Rows(source.Value) : new object[] { null })
                {
                    var values = subreport.Descendants().Where(e => e.Name.LocalName == "Parameter" && e.Parent.Parent == subreport)
                        .ToDictionary(e => (string)e.Attribute("Name"), e => Evaluate(Child(e, "Value"), row, parameters));
                    var infos = values.Select(v => new ReportParameterInfo(v.Key, subDocument != null && ParameterElements(subDocument)
                        .Any(p => (string)p.Attribute("Name") == v.Key && Child(p, "MultiValue") == "true"), v.Value)).ToList();

                    var args = new SubreportProcessingEventArgs(name, new ReportParameterInfoCollection(infos));
                    text.AppendLine(indent + "[" + name + "] " + String.Join(", ", values.Select(v => v.Key + " = " + String.Join(", ", v.Value))));
                    if (SubreportProcessing != null)
                        SubreportProcessing(this, args);
                    try
                    {
                        if (subDocument == null)
                            throw new LocalProcessingException("The definition of the subreport '" + name + "' has not been specified.");
                        if (depth < 10)
                            ProcessReport(subDocument, args.DataSources, values, depth + 1, text);
                    }
                    catch (LocalProcessingException ex)
                    {
                        text.AppendLine(indent + "    Error: Subreport could not be shown. " + ex.Message);
                    }
                }
            }
        }

        private static IList<string> Evaluate(string expression, object row, IDictionary<string, IList<string>> parameters)
        {
            if (expression == null || !expression.StartsWith("="))
                return new List<string> { expression };

            var match = FieldOrParameter.Match(expression);
            if (!match.Success)
                return new List<string>();

            var name = match.Groups[2].Value;
            if (match.Groups[1].Value == "Parameters")
                return parameters.ContainsKey(name) ? parameters[name] : new List<string>();

            var property = row != null ? TypeDescriptor.GetProperties(row).Find(name, false) : null;
            return new List<string> { property != null ? Convert.ToString(property.GetValue(row), CultureInfo.InvariantCulture) : null };
        }

        private static IEnumerable<object> Rows(object value)
        {
            var table = value as DataTable;
            if (table != null)
                return table.DefaultView.Cast<object>();
            var list = value as IEnumerable;
            return list != null && !(value is string) ? list.Cast<object>() : new[] { value };
        }

        private static IEnumerable<XElement> ParameterElements(XDocument definition)
        {
            return definition.Descendants().Where(e => e.Name.LocalName == "ReportParameter");
        }

        private static string Child(XElement element, string localName)
        {
            var child = element.Elements().FirstOrDefault(e => e.Name.LocalName == localName);
            return child != null ? child.Value : null;
        }

        private static string ReadAll(Stream report)
        {
            if (report == null)
                throw new ArgumentNullException("report");
            using (var reader = new StreamReader(report, Encoding.UTF8, true, 1024, true))
                return reader.ReadToEnd();
        }

        private static XDocument Parse(string definition)
        {
            try
            {
                return XDocument.Parse(definition);
            }
            catch (XmlException ex)
            {
                throw new LocalProcessingException("The report definition is not valid: " + ex.Message, ex);
            }
        }
    }
}
