/*
 * Builds the report setup for a set of entries or a set of submissions: the main RDLC container,
 * nested container and subfield subreports, fixed parameters and user prompts, all chosen by which
 * constructor runs and whether the output is an agency export. The constructors fill InternalID
 * lookups that GetReferencedObject later uses to turn IDs in subreport parameters back into
 * objects. ApplyDetailReports merges supplied subreports, pushes the detail ones into every
 * container and sets Subreports, which GetDataSourcesForSubreport searches by name.
 * UpdateMainDataSources rebuilds the "Submissions" data set from the chosen DeclarationIDParam
 * value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Teltera.SG.ProtocolReporter3.Data.Common;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Reports;
using Teltera.SG.ProtocolReporter3.Controls.Common;
using System.Collections.ObjectModel;

namespace Teltera.SG.ProtocolReporter3.Controls.Reports
{
    /// <summary>
    /// Report configuration for entries or submissions, including their subreports and print parameters.
    /// </summary>
    public class DeclarationDataReportConfig : ReportConfig
    {
        /// <summary>
        /// Help topic names; each constructor stores one in _helpTopic, which HelpTopic returns.
        /// </summary>
        const string ENTRY_HELP = "EntryDetailsReport";
        const string SUBMISSION_HELP = "SubmissionDetailsReport";

        private string _helpTopic;
        /// <summary>
        /// Lookups keyed by InternalID. The entries constructor fills only _entriesById, so the
        /// submission and declaration lookups stay null there, which is why every lookup below
        /// checks for null first.
        /// </summary>
        private Dictionary<string, PR3Submission> _submissionsById;
        private Dictionary<string, PR3Declaration> _declarationsById;
        private Dictionary<string, PR3Entry> _entriesById;
        /// <summary>
        /// The data sets handed to the report; UpdateMainDataSources swaps its "Submissions" item
        /// in place.
        /// </summary>
        private List<ReportData> _data;

        /// <summary>
        /// Only the submissions constructor sets the container and other subreport lists; on the
        /// entries path they stay null until ApplyDetailReports assigns _otherSubreports.
        /// </summary>
        private IEnumerable<DeclarationDataContainerFile> _containerSubreports;
        /// <summary>
        /// Set only by ApplyDetailReports, from the detail subreports passed to it.
        /// </summary>
        private IEnumerable<DeclarationDataDetailsSubreportFile> _detailSubreports;
        /// <summary>
        /// Kept as a List so ApplyDetailReports can append the subfield subreports it is given.
        /// </summary>
        private List<SubfieldListSubreportFile> _subfieldSubreports;
        private IEnumerable<SubreportFile> _otherSubreports;

        public override string HelpTopic { get { return _helpTopic; } }

        public override List<ReportData> Data
        {
            get
            {
                return _data;
            }
        }

        /// <summary>
        /// Entry-based report: the entries are the single "Entries" data set and EntryContainer is
        /// the main report.
        /// </summary>
        public DeclarationDataReportConfig(IEnumerable<PR3Entry> entries, string title, bool isAgencyExport, Type resourceType = null) : base()
        {
            var executingAssembly = Assembly.GetExecutingAssembly();

            this.Title = title;

            // ToDictionary throws if two entries share an InternalID, so entry IDs must be unique.
            _entriesById = entries.ToDictionary(ent => ent.InternalID, ent => ent);

            _data = new List<ReportData>()
            {
                new ReportData("Entries", entries)
            };

            // Agency export fixes the watermark off and internal fields off, and sets Parameters
            // to null so nothing is prompted.
            if (isAgencyExport)
            {
                FixedParameters = new Dictionary<string, object>()
			    {
				    { "ShowWatermark", false },
                    { "IsInternal", false }
			    };

                Parameters = null;
            }
            else
            {
                // Internal use shows the watermark and lets the user choose internal fields and
                // sort order.
                FixedParameters = new Dictionary<string, object>()
			    {
				    { "ShowWatermark", true }
			    };

                Parameters = new ObservableCollection<ReportParameterPrompt>()
				{
                    IsInternalParameter(),
                    SortOrderParameter()
                };
            }

            // EntryContainer is the top-level report here, so no container subreports are
            // registered on this path.
            this.MainReport = new DeclarationDataContainerFile("EntryContainer", executingAssembly, "Teltera.SG.ProtocolReporter3.Controls.Reports.EntryContainer.rdlc", DeclarationDetailType.Entry, resourceType);

            _subfieldSubreports = new List<SubfieldListSubreportFile>()
            {
				new EntryAttachmentsSubreportFile(),
                new EntryReferencesSubreportFiles(),
                new EntryContributorSubreportFiles()
			};

            _helpTopic = ENTRY_HELP;
        }

        /// <summary>
        /// Submission-based report, rendered through nested Submission, Declaration and Entry
        /// containers.
        /// </summary>
        public DeclarationDataReportConfig(IEnumerable<PR3Submission> submissions, string title, bool isAgencyExport, Type resourceType = null) : base()
        {
            var executingAssembly = Assembly.GetExecutingAssembly();

            this.Title = title;

            foreach (var sub in submissions)
            {
                // Called on each submission before the lookups below read its Declarations and
                // Entries.
                sub.RefreshChildObjectData();
            }

            // Create lookup collections used for parameter id lookup
            _submissionsById = submissions.ToDictionary(sub => sub.InternalID, sub => sub);
            // Submissions whose Declarations is null are skipped; a declaration ID repeated across
            // submissions makes ToDictionary throw.
            _declarationsById = _submissionsById.Values.Where(s => s.Declarations != null).SelectMany(s => s.Declarations).ToDictionary(dec => dec.InternalID, dec => dec);
            _entriesById = _declarationsById.Values.SelectMany(dec => dec.Entries).ToDictionary(ent => ent.InternalID, ent => ent);
            // The submissions keep the name "Submissions", which UpdateMainDataSources looks for
            // when it filters them.
            _data = new List<ReportData>()
            {
                new ReportData("Submissions", submissions)
            };

            if (isAgencyExport)
            {
                FixedParameters = new Dictionary<string, object>()
			    {
				    { "ShowWatermark", false },
                    { "IsInternal", false }
			    };

                // Agency export fixes IsInternal to false but still prompts for the cover sheet
                // (defaulting to Yes) and for the declaration.
                Parameters = new ObservableCollection<ReportParameterPrompt>()
				{
                    PrintCoverSheetParameter(isAgencyExport),
                    DeclarationIDParameter()
                };
            }
            else
            {
                FixedParameters = new Dictionary<string, object>()
			    {
				    { "ShowWatermark", true }
			    };

                // Internal use adds the IsInternal prompt; the cover sheet defaults to No because
                // isAgencyExport is false here.
                Parameters = new ObservableCollection<ReportParameterPrompt>()
				{
                    IsInternalParameter(),
                    PrintCoverSheetParameter(isAgencyExport),
                    DeclarationIDParameter()
                };
            }

            this.MainReport = new DeclarationDataContainerFile("SubmissionContainer", executingAssembly, "Teltera.SG.ProtocolReporter3.Controls.Reports.SubmissionContainer.rdlc", DeclarationDetailType.Submission, resourceType);

            // Nested containers for the levels below the main submission container;
            // ApplyDetailReports later gives each one the detail subreports.
            _containerSubreports = new List<DeclarationDataContainerFile>()
            {
                new DeclarationDataContainerFile("DeclarationContainer", executingAssembly, "Teltera.SG.ProtocolReporter3.Controls.Reports.DeclarationContainer.rdlc", DeclarationDetailType.Declaration, resourceType),
                new DeclarationDataContainerFile("EntryContainer", executingAssembly, "Teltera.SG.ProtocolReporter3.Controls.Reports.EntryContainer.rdlc", DeclarationDetailType.Entry, resourceType)
            };

            _subfieldSubreports = new List<SubfieldListSubreportFile>()
            {
				new EntryAttachmentsSubreportFile(),
				new DeclarationAttachmentsSubreportFile(),
				new SubmissionAttachmentsSubreportFile(),
				new EntryReferencesSubreportFiles(),
                new EntryContributorSubreportFiles()
			};

            // Registered up front here; ApplyDetailReports replaces this list when it is given a
            // non-null set of reports.
            _otherSubreports = new List<SubreportFile>()
			{
				new SubreportFile("SubmissionDeclarationSummary", executingAssembly, "Teltera.SG.ProtocolReporter3.Controls.Reports.SubmissionDeclarationSummary.rdlc", resourceType)
			};

            _helpTopic = SUBMISSION_HELP;
        }

        /// <summary>
        /// Combo prompt defaulting to "Numbering"; each option value is the name of an
        /// ArticleElementDataSortField member.
        /// </summary>
        private ReportParameterPrompt SortOrderParameter()
        {
            return new ReportParameterPrompt(
                "SortOrder",
                FormLabels.SortOrder,
                ReportParameterPrompt.ParameterType.ComboBox,
                "Numbering",
                new List<ReportParameterOption>()
                {
                    new ReportParameterOption(ArticleElementDataSortField.Numbering.ToString(), "Numbering"),
                    new ReportParameterOption(ArticleElementDataSortField.APArticle.ToString(), "AP Article"),
                    new ReportParameterOption(ArticleElementDataSortField.ObjectTitle.ToString(), "Title"),
                    new ReportParameterOption(ArticleElementDataSortField.LocalID.ToString(), "Local ID"),
                    new ReportParameterOption(ArticleElementDataSortField.State.ToString(), "State"),
                    new ReportParameterOption(ArticleElementDataSortField.ReportingPeriodStart.ToString(), "Reporting Period")
                }
            );
        }

        /// <summary>
        /// Defaults to true, while the option values are the strings "False" and "True".
        /// </summary>
        private ReportParameterPrompt IsInternalParameter()
        {
            return new ReportParameterPrompt(
                "IsInternal",
                FormLabels.ShowInternalFieldsParameter,
                ReportParameterPrompt.ParameterType.ComboBox,
                true,
                new List<ReportParameterOption>()
                {
                    new ReportParameterOption("False", "No"),
                    new ReportParameterOption("True", "Yes")
                }
            );
        }
        /// <summary>
        /// The default follows isAgencyExport: Yes for agency exports, No otherwise.
        /// </summary>
        private ReportParameterPrompt PrintCoverSheetParameter(bool isAgencyExport)
        {
            return new ReportParameterPrompt(
                "PrintCoverSheet",
                FormLabels.PrintCoverPage,
                ReportParameterPrompt.ParameterType.ComboBox,
                isAgencyExport,
                new List<ReportParameterOption>()
                {
                    new ReportParameterOption("False", "No"),
                    new ReportParameterOption("True", "Yes")
                }
            );
        }
        /// <summary>
        /// Reads _declarationsById, so it may only run after the submissions constructor has filled
        /// that lookup.
        /// </summary>
        private ReportParameterPrompt DeclarationIDParameter()
        {
            var defaultValue = "all";
            var options = new List<ReportParameterOption>();
            foreach (var i in _declarationsById)
            {
                options.Add(new ReportParameterOption(i.Value.InternalID, i.Value.DisplayName));
            }
            // Example: three declarations give four options with "all" first and selected; one
            // declaration gives just that one, selected by its ID; none gives an empty list whose
            // default stays "all".
            if (options.Count > 1)
            {
                options.Insert(0, new ReportParameterOption(defaultValue, defaultValue)); // Add first item for multi declaration data types (user option to print all or one)
            }
            else if (options.Count > 0)
            {
                defaultValue = options.First().Value; // If single option, use it.
            }

            return new ReportParameterPrompt(
                "DeclarationIDParam",
                FormLabels.DeclarationNo,
                ReportParameterPrompt.ParameterType.ComboBox,
                defaultValue,
                options
            );
        }

        /// <summary>
        /// Each call appends any supplied subfield subreports to the existing list; with null
        /// reports the earlier lists are kept and Subreports is simply rebuilt from them.
        /// </summary>
        public void ApplyDetailReports(IEnumerable<SubreportFile> reports)
        {
            if (reports != null)
            {
                _detailSubreports = reports.OfType<DeclarationDataDetailsSubreportFile>().ToList();
                _subfieldSubreports.AddRange(reports.OfType<SubfieldListSubreportFile>());
                // Whatever is not a detail, subfield or container subreport lands in the other
                // list; the container check is guarded because entry-based configs have no
                // container list.
                _otherSubreports = reports.Where(r => !_detailSubreports.Contains(r) && !_subfieldSubreports.Contains(r) && (_containerSubreports == null || !_containerSubreports.Contains(r))).ToList();
            }

            // Detail subreports are pushed into the main container and into every nested container
            // so each level can render them.
            if (_detailSubreports != null)
            {
                var mainContainer = this.MainReport as DeclarationDataContainerFile;
                if (mainContainer != null)
                {
                    mainContainer.ApplySubreports(_detailSubreports);
                }

                if (_containerSubreports != null)
                {
                    foreach (var containerSubreport in _containerSubreports)
                    {
                        containerSubreport.ApplySubreports(_detailSubreports);
                    }
                }
            }

            // Built in the order containers, subfield, detail, other; GetDataSourcesForSubreport
            // falls back to the first name match, so this order decides which wins when names
            // repeat.
            List<SubreportFile> subreports = new List<SubreportFile>();
            if (_containerSubreports != null)
            {
                subreports.AddRange(_containerSubreports);
            }

            if (_subfieldSubreports != null)
            {
                subreports.AddRange(_subfieldSubreports);
            }

            if (_detailSubreports != null)
            {
                subreports.AddRange(_detailSubreports);
            }

            if (_otherSubreports != null)
            {
                subreports.AddRange(_otherSubreports);
            }

            this.Subreports = subreports;
        }

        /// <summary>
        /// Precedence is entry, then declaration, then submission. Example: with EntryID and
        /// SubmissionID both present and the entry known, the entry is returned; an unknown EntryID
        /// falls through to the next ID. Values that are not strings count as missing because of
        /// the 'as' cast.
        /// </summary>
        private IDeclarationData GetReferencedObject(Dictionary<string, object> parameters)
        {
            // Get referenced item in order of precedence (there may be other reference IDs in the args collection but we only care about these).
            string submissionId = parameters.ContainsKey("SubmissionID") ? parameters["SubmissionID"] as string : null;
            string declarationId = parameters.ContainsKey("DeclarationID") ? parameters["DeclarationID"] as string : null;
            string entryId = parameters.ContainsKey("EntryID") ? parameters["EntryID"] as string : null;
            if (entryId != null && _entriesById != null && _entriesById.ContainsKey(entryId))
            {
                return _entriesById[entryId];
            }
            else if (declarationId != null && _declarationsById != null && _declarationsById.ContainsKey(declarationId))
            {
                return _declarationsById[declarationId];
            }
            else if (submissionId != null && _submissionsById != null && _submissionsById.ContainsKey(submissionId))
            {
                return _submissionsById[submissionId];
            }

            return null;
        }

        public override IEnumerable<ReportData> GetDataSourcesForSubreport(string name, Dictionary<string, object> parameters)
        {
            // Matching is by exact subreport name.
            IEnumerable<SubreportFile> matchingReports = this.Subreports.Where(sr => sr.Name == name);

            IDeclarationData referencedObject = GetReferencedObject(parameters);
            // When several subreports share a name, the subfield subreport whose ParentObjectType
            // is the referenced object's exact type is preferred; failing that, the first one
            // whose ParentObjectType is assignable from it.
            if (matchingReports.Count() > 1 && referencedObject != null)
            {
                Type parentObjectType = referencedObject.GetType();
                var parentSubfieldSubreport = matchingReports.OfType<SubfieldListSubreportFile>().Where(sr => sr.ParentObjectType == parentObjectType).FirstOrDefault();
                if (parentSubfieldSubreport == null && parentObjectType != null)
                {
                    // try finding a subreport for the base type
                    parentSubfieldSubreport = matchingReports.OfType<SubfieldListSubreportFile>().Where(sr => sr.ParentObjectType != null && sr.ParentObjectType.IsAssignableFrom(parentObjectType)).FirstOrDefault();
                }
                if (parentSubfieldSubreport != null)
                {
                    return parentSubfieldSubreport.GetSubreportData(this.Data, referencedObject, parameters);
                }
            }

            // should only be one with the subject name (or no match at all)
            SubreportFile targetSubreport = matchingReports.FirstOrDefault();

            if (targetSubreport == null)
            {
                return null;
            }

            // Otherwise, pass reference to the referenced object in just in case.
            List<ReportData> subreportData = new List<ReportData>();
            // Subfield subreports build their own data from the full data sets and the referenced
            // object.
            if (targetSubreport is SubfieldListSubreportFile)
            {
                return (targetSubreport as SubfieldListSubreportFile).GetSubreportData(Data, referencedObject, parameters);
            }
            else if (referencedObject is PR3Entry)
            {
                // An entry is passed alone under "Entry".
                subreportData.Add(new ReportData("Entry", referencedObject));
            }
            else if (referencedObject is PR3Declaration)
            {
                // A declaration is passed together with its entries.
                subreportData.Add(new ReportData("Declaration", referencedObject));
                subreportData.Add(new ReportData("Entries", (referencedObject as PR3Declaration).Entries));
            }
            else if (referencedObject is PR3Submission)
            {
                subreportData.Add(new ReportData("Submission", referencedObject));

                // DeclarationIDParam narrows the declarations: with a known ID only that one
                // declaration is passed, as a single object; with "all" or an unknown ID every
                // declaration of the submission is passed.
                string declarationId = parameters.ContainsKey("DeclarationIDParam") ? parameters["DeclarationIDParam"] as string : null;
                if (declarationId != null && declarationId != "all" && _declarationsById != null && _declarationsById.ContainsKey(declarationId))
                {
                    subreportData.Add(new ReportData("Declarations", (referencedObject as PR3Submission).Declarations.FirstOrDefault(d => d.InternalID == declarationId)));
                }
                else
                {
                    subreportData.Add(new ReportData("Declarations", (referencedObject as PR3Submission).Declarations));
                }
              }
            else
            {
                // With no referenced object of a known type, the subreport supplies its own data
                // from the main data sets.
                return targetSubreport.GetSubreportData(this.Data, parameters);
            }

            // Add lookups if there is data in subreportData
            if (subreportData.Any())
            {
                // Every data set whose name ends in "Lookup" is appended so subreports can resolve
                // lookup values.
                subreportData.AddRange(Data.Where(d => d.Name.EndsWith("Lookup")));
            }

            return subreportData;
        }

		// If the filter criteria for the report change, we need to update the report source to filter the data
		public override void UpdateMainDataSources()
		{
			// Save local reference to the DeclarationIDParam parameter
			var declarationIdParameter = this.Parameters.FirstOrDefault(p => p.Name == "DeclarationIDParam");

			// Sanity check
			if (declarationIdParameter == null)
			{
				// Returns without change when there is no DeclarationIDParam prompt.
				return;
			}

			// Save local reference to the ReportData for submissions
			ReportData submissionsReportData = _data.FirstOrDefault(d => d.Name == "Submissions");

			// Remove the ReportData items so we can re-add them
			if (submissionsReportData != null)
			{
				// The old submissions item is removed first so exactly one "Submissions" data set
				// remains after the re-add.
				_data.Remove(submissionsReportData);
			}

			// Get all submissions or only those containing the specified declaration
			if (declarationIdParameter.Value.ToString() == "all")
			{
				// "all" restores every submission from the lookup.
				_data.Add(new ReportData("Submissions", _submissionsById.Values));
			}
			else
			{
				string declarationId = declarationIdParameter.Value.ToString();
				// Otherwise only submissions holding a declaration with the chosen ID are kept;
				// submissions whose Declarations is null are dropped.
				_data.Add(new ReportData("Submissions", _submissionsById.Values.Where(s => s.Declarations != null && s.Declarations.Any(d => d.InternalID == declarationId))));
			}
		}
    }
}
