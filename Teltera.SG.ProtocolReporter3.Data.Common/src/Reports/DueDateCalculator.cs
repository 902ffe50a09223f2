using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Lookups;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;
using Teltera.SG.ProtocolReporter3.Data.Common.Reports;
using Teltera.SG.ProtocolReporter3.Data.Common.Templates;
using Teltera.SG.ProtocolReporter3.Data.Common.Validation;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Reports
{
    /// <summary>
    /// Calculates when due dates are calculated.
    /// </summary>
    public class DueDateCalculator
    {
        private DataTemplatePluginBase _plugin;

        /// <summary>
        /// Initializes a new instance of the <see cref="DueDateCalculator"/> class.
        /// </summary>
        /// <param name="pluginId">The plugin id.</param>
        public DueDateCalculator(string pluginId)
        {
            _plugin = PluginManager.Current.GetPlugin(pluginId);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DueDateCalculator"/> class.
        /// </summary>
        /// <param name="plugin">The plugin.</param>
        public DueDateCalculator(DataTemplatePluginBase plugin)
        {
            _plugin = plugin;
        }

        /// <summary>
        /// Determines whether this calculator has sufficient information to generate a report.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance can generate report; otherwise, <c>false</c>.
        /// </returns>
        protected bool CanGenerateReport()
        {
            if (_plugin == null || _plugin.ReportConfiguration == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Generates the due dates.
        /// </summary>
        /// <param name="start">The start.</param>
        /// <param name="end">The end.</param>
        /// <param name="asOf">The known date as of.</param>
        /// <param name="eif">The known eif.</param>
        /// <returns>All of the due dates the group could potentially owe in order of soonest first.</returns>
        public IEnumerable<DueDate> GenerateDueDates(DateTime? start, DateTime? end, DateTime? asOf = null, DateTime? eif = null)
        {
            if (!CanGenerateReport())
            {
                return null;
            }

            List<DueDate> dueDates = new List<DueDate>();
            if (!start.HasValue || !end.HasValue)
            {
                return dueDates;
            }

            ArticleInfo[] submissionArticles = _plugin.ObjectFactory.GetSubmissionArticles();

            foreach (ArticleInfo apArticle in submissionArticles)
            {
                IEnumerable<DueDateInfo> ownedByAPArticle = _plugin.ReportConfiguration.GetDueDateInfo(apArticle.ID, start.Value, end.Value, asOf, eif);

                if (ownedByAPArticle != null)
                {
                    DeclarationArticleInfo[] requiredDeclarations = _plugin.ObjectFactory.GetDeclarationArticlesForSubmission(apArticle.ID);
                    string requiredArticles = string.Join(", ", requiredDeclarations
                        .Where(d => d.MinimumRequired > 0)
                        .SelectMany(d => _plugin.ObjectFactory.GetEntryArticlesForDeclaration(d.ID, apArticle.ID))
                        .Select(ai => ai.ID).ToArray());

                    dueDates.AddRange(ownedByAPArticle.Select(
                        d => new DueDate()
                        {
                            APArticle = apArticle.ID,
                            Description = apArticle.DisplayName,
                            Date = d.DueDate,
                            NullDueDateDescription = d.NullDueDateDescription,
                            ReportingPeriodStart = d.ReportingPeriodStart,
                            ReportingPeriodEnd = d.ReportingPeriodEnd,
                            NullReportingPeriodDescription = d.NullReportingPeriodDescription,
                            RequiredArticles = requiredArticles,
                            Rule = d.Rule
                        }));
                }
            }
            return dueDates.OrderBy(d => { return d.Date.HasValue ? d.Date.Value : DateTime.MaxValue; }).ToArray();
        }

        /// <summary>
        /// Generates the due date report warnings.
        /// </summary>
        /// <param name="start">The start.</param>
        /// <param name="end">The end.</param>
        /// <param name="asOf">The known date as of.</param>
        /// <param name="eif">The known eif.</param>
        /// <returns></returns>
        public IEnumerable<string> GenerateDueDateReportWarnings(DateTime? start, DateTime? end, DateTime? asOf = null, DateTime? eif = null)
        {
            List<string> warnings = new List<string>();

            if (asOf.HasValue && eif.HasValue)
            {
                if(Math.Abs((eif.Value - asOf.Value).Days) > 180)
                {
                    warnings.Add(ValidationMessages.DueDatesAsOfDateWarning);
                }
            }

            return warnings;
        }
    }
}
