using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Templates;
using System;
using System.Linq;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Reports
{
    /// <summary>
    /// A summary class for past submissions.
    /// </summary>
    public class PastSubmission
    {
        /// <summary>
        /// Gets or sets the ap article.
        /// </summary>
        /// <value>
        /// The ap article.
        /// </value>
        public string APArticle { get; set; }

        /// <summary>
        /// Gets or sets the submission date.
        /// </summary>
        /// <value>
        /// The submission date.
        /// </value>
        public DateTime? SubmissionDate { get; set; }

        /// <summary>
        /// Gets or sets the reporting period start.
        /// </summary>
        /// <value>
        /// The reporting period start.
        /// </value>
        public DateTime? ReportingPeriodStart { get; set; }

        /// <summary>
        /// Gets or sets the reporting period end.
        /// </summary>
        /// <value>
        /// The reporting period end.
        /// </value>
        public DateTime? ReportingPeriodEnd { get; set; }

        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        /// <value>
        /// The status.
        /// </value>
        public PR3SubmissionStatus Status { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the included articles.
        /// </summary>
        /// <value>
        /// The included articles.
        /// </value>
        public string IncludedArticles { get; set; }

        /// <summary>
        /// Gets or sets the string listing declaration numbers.
        /// </summary>
        /// <value>
        /// The declaration numbers.
        /// </value>
        public string DeclarationNumbers { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="PastSubmission"/> class.
        /// </summary>
        /// <param name="submission">The submission.</param>
        /// <param name="plugin">The plugin.</param>
        /// <param name="declarations">The declarations.</param>
        public PastSubmission(PR3Submission submission, DataTemplatePluginBase plugin, string declarations)
        {
            this.APArticle = submission.APArticle;
            var info = plugin.ObjectFactory.GetArticleInformation(APArticle, null);
            this.Description = info.DisplayName;
            this.SubmissionDate = submission.SubmissionDate;
            this.Status = submission.Status;
            this.DeclarationNumbers = submission.DeclarationNumbersText;

            if(submission.Declarations != null)
            {
                this.ReportingPeriodStart = submission.Declarations.Where(d => d.ReportingPeriodStart.HasValue).Min(d => d.ReportingPeriodStart);
                this.ReportingPeriodEnd = submission.Declarations.Where(d => d.ReportingPeriodEnd.HasValue).Max(d => d.ReportingPeriodEnd);
            }
            this.IncludedArticles = declarations;
        }
    }
}
