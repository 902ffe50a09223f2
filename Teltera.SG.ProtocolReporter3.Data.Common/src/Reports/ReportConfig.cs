using System.Collections.Generic;
using System.Linq;
using System;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Reports {
    /// <summary>
    /// Collection of information relating to a report
    /// </summary>
    public abstract class ReportConfig {
        /// <summary>
        /// Gets the title.
        /// </summary>
        /// <value>
        /// The title.
        /// </value>
        public string Title { get; protected set; }

        /// <summary>
        /// Gets the main report.
        /// </summary>
        /// <value>
        /// The main report.
        /// </value>
        public ReportFile MainReport { get; protected set; }

        /// <summary>
        /// Gets the data.
        /// </summary>
        /// <value>
        /// The data.
        /// </value>
        public virtual List<ReportData> Data { get; protected set; }

        /// <summary>
        /// Gets the subreports.
        /// </summary>
        /// <value>
        /// The subreports.
        /// </value>
        public virtual IEnumerable<SubreportFile> Subreports { get; protected set; }

        /// <summary>
        /// Gets the parameters.
        /// </summary>
        /// <value>
        /// The parameters.
        /// </value>
        public virtual IEnumerable<ReportParameterPrompt> Parameters { get; protected set; }

        /// <summary>
        /// Gets the fixed parameters.
        /// </summary>
        /// <value>
        /// The fixed parameters.
        /// </value>
        public virtual Dictionary<string, object> FixedParameters { get; protected set; }

        /// <summary>
        /// Gets the help topic.
        /// </summary>
        /// <value>
        /// The help topic.
        /// </value>
        public virtual string HelpTopic { get { return null; } }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportConfig" /> class.
        /// </summary>
        protected ReportConfig() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportConfig"/> class.
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="mainReport">The main report.</param>
        /// <param name="data">The data.</param>
        /// <param name="subreports">The subreports.</param>
        /// <param name="parameters">The parameters.</param>
        /// <param name="fixedParameters">The fixed parameters.</param>
        public ReportConfig(string title, ReportFile mainReport, List<ReportData> data, IEnumerable<SubreportFile> subreports, IEnumerable<ReportParameterPrompt> parameters, Dictionary<string, object> fixedParameters) {
            this.Title = title;
            this.MainReport = mainReport;
            this.Data = data;
            this.Subreports = subreports;
            this.Parameters = parameters;
            FixedParameters = fixedParameters;
        }

        /// <summary>
        /// Gets the parameter value.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="parameterName">Name of the parameter.</param>
        /// <returns></returns>
        public T GetParameterValue<T>(string parameterName) where T : class {
            if(Parameters != null) {
                var prompt = Parameters.FirstOrDefault(p => p.Name == parameterName);
                if(prompt != null) {
                    return prompt.Value as T;
                }
            }
            return null;
        }

        /// <summary>
        /// Gets the parameter date.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        public DateTime? GetParameterDate(string name) {
            return Parameters.Where(p => p.Name == name)
                        .Select(p => p.Value)
                        .FirstOrDefault() as DateTime?;
        }
        public abstract void UpdateMainDataSources();
        public abstract IEnumerable<ReportData> GetDataSourcesForSubreport(string name, Dictionary<string, object> parameters);

        /// <summary>
        /// Validates the parameters.
        /// </summary>
        /// <returns></returns>
        public virtual string ValidateParameters() {
            return null;
        }
    }
}
