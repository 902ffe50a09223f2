using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Lookups;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;
using Teltera.SG.ProtocolReporter3.Data.Common.Templates;
using System;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Reports
{
    /// <summary>
    /// Stores information related to an upcoming due date.
    /// </summary>
    public class DueDate
    {
        /// <summary>
        /// Gets or sets the ap article.
        /// </summary>
        /// <value>
        /// The ap article.
        /// </value>
        public string APArticle { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the date.
        /// </summary>
        /// <value>
        /// The date.
        /// </value>
        public DateTime? Date { get; set; }

        /// <summary>
        /// Gets or sets the null due date description.
        /// </summary>
        /// <value>
        /// The null due date description.
        /// </value>
        public string NullDueDateDescription { get; set; }

        /// <summary>
        /// Gets or sets the start of the reporting period.
        /// </summary>
        /// <value>
        /// The reporting period start.
        /// </value>
        public DateTime? ReportingPeriodStart { get; set; }

        /// <summary>
        /// Gets or sets the end of the reporting period.
        /// </summary>
        /// <value>
        /// The reporting period end.
        /// </value>
        public DateTime? ReportingPeriodEnd { get; set; }

        /// <summary>
        /// Gets or sets the description of the reporting period maintained by administrators
        /// when there is no known reporting period start and end dates.
        /// </summary>
        /// <value>
        /// The null reporting period description.
        /// </value>
        public string NullReportingPeriodDescription { get; set; }

        /// <summary>
        /// Gets or sets the string listing the required articles.
        /// </summary>
        /// <value>
        /// The required articles.
        /// </value>
        public string RequiredArticles { get; set; }

        /// <summary>
        /// Gets or sets the optional articles.
        /// </summary>
        /// <value>
        /// The optional articles.
        /// </value>
        public string OptionalArticles { get; set; }

        /// <summary>
        /// Gets or sets the rule.
        /// </summary>
        /// <value>
        /// The rule.
        /// </value>
        public string Rule { get; set; }
    }
}
