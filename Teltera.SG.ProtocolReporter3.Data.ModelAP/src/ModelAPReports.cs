/*
 * Chooses the report templates for a Model AP declaration and computes the submission deadlines
 * for each article. GetEntrySubreports and GetDeclarationSubreports turn a set of selected article
 * keys into ordered SubreportFile arrays. Each SubreportFile pairs a name with one of two
 * assemblies set up by the constructor and a dotted template path built by GetReportPath.
 * GetDueDateInfo picks a deadline scheme from the article key. It then calls one of three private
 * generators: May 15 each year with a possible first partial period, the same from the
 * entry-into-force date, or 60 days after each calendar quarter. Each generator returns only
 * deadlines that fall inside the requested start/end window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Teltera.SG.ProtocolReporter3.Data.Common.Logging;
using Teltera.SG.ProtocolReporter3.Data.Common.Reports;
using Teltera.SG.ProtocolReporter3.Data.ModelAP.Reports;

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP
{
	/// <summary>
	/// Keeps no state besides the two assemblies captured at construction, so its methods can be
	/// called in any order and repeatedly.
	/// </summary>
	public class ModelAPReports : Common.Templates.ReportConfigurationBase
	{
        /// <summary>
        /// The assembly running this code, which holds the Model AP detail templates under the
        /// default namespace of GetReportPath.
        /// </summary>
        private Assembly _assembly;
	    /// <summary>
	    /// Stays null when the load in the constructor fails, and is passed unchanged to every
	    /// subreport that uses a shared Controls template.
	    /// </summary>
	    private Assembly _controlsAssembly;
        /// <summary>
        /// Namespace prefix given to GetReportPath for templates looked up in _controlsAssembly
        /// rather than in _assembly.
        /// </summary>
        private const string CONTROLS_ASSEMBLY_NAMESPACE = "Teltera.SG.ProtocolReporter3.Controls.Reports";

		/// <summary>
		/// Loads both assemblies once so that every later subreport list reuses the same Assembly
		/// instances.
		/// </summary>
		public ModelAPReports()
		{
            _assembly = Assembly.GetExecutingAssembly();
            // Loads the Controls assembly (the host has it loaded already). Only missing-file,
            // load and bad-image failures are caught and logged, so construction still succeeds;
            // any other exception propagates to the caller.
            try
            {
                _controlsAssembly = Assembly.Load("Teltera.SG.ProtocolReporter3.Controls");
            }
            catch (System.IO.FileNotFoundException fnfe)
            {
                LoggingWrapper.Error("Could not load Controls assembly", fnfe);
            }
            catch (System.IO.FileLoadException fle)
            {
                LoggingWrapper.Error("Could not load Controls assembly", fle);
            }
            catch (BadImageFormatException bfie)
            {
                LoggingWrapper.Error("Could not load Controls assembly", bfie);
            }
		}

        /// <summary>
        /// Joins namespace, name and extension with dots, e.g. GetReportPath("Entry2a1Detail")
        /// gives "Teltera.SG.ProtocolReporter3.Data.ModelAP.Reports.Entry2a1Detail.rdlc". The
        /// namespace must match the assembly the caller pairs it with.
        /// </summary>
        private static string GetReportPath(string reportName, string reportNamespace = "Teltera.SG.ProtocolReporter3.Data.ModelAP.Reports", string reportExtension = "rdlc")
        {
            return string.Format("{0}.{1}.{2}", reportNamespace, reportName, reportExtension);
        }

        /// <summary>
        /// Each article key is matched exactly and case-sensitively with Enumerable.Contains, so an
        /// unknown key adds nothing, and a repeated key still adds its group only once. The output
        /// order follows the order of the if blocks, not the order of the input. An empty input
        /// gives an empty array, and a null input makes Contains throw ArgumentNullException.
        /// </summary>
        public override SubreportFile[] GetEntrySubreports(IEnumerable<string> articles)
        {
            // Collects the subreports of every matched article before converting them to an array
            // at the end.
            var sfiles = new List<SubreportFile>();

            // An article group starts with its ENTRY_DETAILS detail template from this assembly.
            // It is followed by any list subreports, which reuse the generic Locations,
            // ForeignCollaborations or OrganizationInvolvement templates from the Controls
            // assembly under distinct subreport names.
            if (articles.Contains("2.a.(i)"))
            {
                sfiles.AddRange(new SubreportFile[]
                                   {
                                       new DeclarationDataDetailsSubreportFile("ModelAPEntry2a1Detail", _assembly, GetReportPath("Entry2a1Detail"), "ModelAP", "2.a.(i)", DeclarationDetailType.Entry),
                                       new Entry2a1LocationsReport("ModelAPEntry2a1Locations", _controlsAssembly, GetReportPath("LocationsSubreport", CONTROLS_ASSEMBLY_NAMESPACE)),
                                       new Entry2a1ForeignCollaborationsReport("ModelAPEntry2a1ForeignCollaboration", _controlsAssembly, GetReportPath("ForeignCollaborationsSubreport", CONTROLS_ASSEMBLY_NAMESPACE)),
                                       new Entry2a1OrgInvolveReport("ModelAPEntry2a1OrgInvolvement", _controlsAssembly, GetReportPath("OrganizationInvolvementSubreport", CONTROLS_ASSEMBLY_NAMESPACE)),
                                   });
            }
            if (articles.Contains("2.a.(ii)"))
            {
                sfiles.AddRange(new SubreportFile[]
                                   {
                                       new DeclarationDataDetailsSubreportFile("ModelAPEntry2a2Detail", _assembly, GetReportPath("Entry2a2Detail"), "ModelAP", "2.a.(ii)", DeclarationDetailType.Entry),
                                   });
            }
            // Unlike most list subreports, the facility LOF template is taken from this assembly
            // under the default Model AP namespace.
            if (articles.Contains("2.a.(iii)"))
            {
                sfiles.AddRange(new SubreportFile[]
                                   {
                                       new DeclarationDataDetailsSubreportFile("ModelAPEntry2a3Detail", _assembly, GetReportPath("Entry2a3Detail"), "ModelAP", "2.a.(iii)", DeclarationDetailType.Entry),
                                       new Entry2a3FacilityLofReport("ModelAPEntry2a3FacilityLofs",_assembly, GetReportPath("FacilityLofSubreport")),
                                   });
            }
            if (articles.Contains("2.a.(iv)"))
            {
                sfiles.AddRange(new SubreportFile[]
                                   {
                                       new DeclarationDataDetailsSubreportFile("ModelAPEntry2a4Detail", _assembly, GetReportPath("Entry2a4Detail"), "ModelAP", "2.a.(iv)", DeclarationDetailType.Entry),
                                       new Entry2a4LocationsReport("ModelAPEntry2a4Locations", _controlsAssembly, GetReportPath("LocationsSubreport", CONTROLS_ASSEMBLY_NAMESPACE)),
                                   });
            }
            // Mine/plant locations use this assembly's GpsLocationsSubreport template instead of
            // the shared Controls LocationsSubreport.
            if (articles.Contains("2.a.(v) Mine/Plant"))
            {
                sfiles.AddRange(new SubreportFile[]
                                   {
                                       new DeclarationDataDetailsSubreportFile("ModelAPEntry2a5MinePlantDetail", _assembly, GetReportPath("Entry2a5MinePlantDetail"), "ModelAP","2.a.(v) Mine/Plant", DeclarationDetailType.Entry),
                                       new Entry2a5MinePlantLocationsReport("ModelAPEntry2a5MinePlantLocations", _assembly, GetReportPath("GpsLocationsSubreport"))
                                   });
            }
            if (articles.Contains("2.a.(v) State Total"))
            {
                sfiles.AddRange(new SubreportFile[]
                                   {
                                       new DeclarationDataDetailsSubreportFile("ModelAPEntry2a5StateTotalDetail", _assembly, GetReportPath("Entry2a5StateTotalDetail"), "ModelAP", "2.a.(v) State Total", DeclarationDetailType.Entry)
                                   });
            }
            if (articles.Contains("2.a.(vi)(a)"))
            {
                sfiles.AddRange(new SubreportFile[]
                                   {
                                       new DeclarationDataDetailsSubreportFile("ModelAPEntry2a6aDetail", _assembly, GetReportPath("Entry2a6aDetail"), "ModelAP","2.a.(vi)(a)", DeclarationDetailType.Entry),
                                       new Entry2a6aLocationsReport("ModelAPEntry2a6aLocations", _controlsAssembly, GetReportPath("LocationsSubreport", CONTROLS_ASSEMBLY_NAMESPACE)),
                                   });
            }
            if (articles.Contains("2.a.(vi)(b)"))
            {
                sfiles.AddRange(new SubreportFile[]
                                   {
                                       new DeclarationDataDetailsSubreportFile("ModelAPEntry2a6bDetail", _assembly, GetReportPath("Entry2a6bDetail"), "ModelAP","2.a.(vi)(b)", DeclarationDetailType.Entry),
                                   });
            }
            if (articles.Contains("2.a.(vi)(c)"))
            {
                sfiles.AddRange(new SubreportFile[]
                                   {
                                       new DeclarationDataDetailsSubreportFile("ModelAPEntry2a6cDetail", _assembly, GetReportPath("Entry2a6cDetail"), "ModelAP","2.a.(vi)(c)", DeclarationDetailType.Entry),
                                       new Entry2a6cLocationsReport("ModelAPEntry2a6cLocations", _controlsAssembly, GetReportPath("LocationsSubreport", CONTROLS_ASSEMBLY_NAMESPACE)),
                                   });
            }
            if (articles.Contains("2.a.(vii)"))
            {
                sfiles.AddRange(new SubreportFile[]
                                   {
                                       new DeclarationDataDetailsSubreportFile("ModelAPEntry2a7Detail", _assembly, GetReportPath("Entry2a7Detail"), "ModelAP","2.a.(vii)", DeclarationDetailType.Entry),
                                       new Entry2a7LocationsReport("ModelAPEntry2a7Locations", _controlsAssembly, GetReportPath("LocationsSubreport", CONTROLS_ASSEMBLY_NAMESPACE)),
                                   });
            }
            // The new and previous location subreports render the same LocationsSubreport
            // template; only their subreport names and types tell them apart.
            if (articles.Contains("2.a.(viii) Location Change"))
            {
                sfiles.AddRange(new SubreportFile[]
                                   {
                                       new DeclarationDataDetailsSubreportFile("ModelAPEntry2a8LocationDetail", _assembly, GetReportPath("Entry2a8LocationDetail"), "ModelAP","2.a.(viii) Location Change", DeclarationDetailType.Entry),
                                       new Entry2a8LocationNewLocationReport("ModelAPEntry2a8NewLocation", _controlsAssembly, GetReportPath("LocationsSubreport", CONTROLS_ASSEMBLY_NAMESPACE)),
                                       new Entry2a8LocationPreviousLocationReport("ModelAPEntry2a8PreviousLocation", _controlsAssembly, GetReportPath("LocationsSubreport", CONTROLS_ASSEMBLY_NAMESPACE)),
                                   });
            }
            // Two location subreports again share one template, told apart by the singular and
            // plural names of their types.
            if (articles.Contains("2.a.(viii) Processing"))
            {
                sfiles.AddRange(new SubreportFile[]
                                   {
                                       new DeclarationDataDetailsSubreportFile("ModelAPEntry2a8ProcessingDetail", _assembly, GetReportPath("Entry2a8ProcessingDetail"), "ModelAP","2.a.(viii) Processing", DeclarationDetailType.Entry),
                                       new Entry2a8ProcessingLocationReport("ModelAPEntry2a8ProcessingLocation", _controlsAssembly, GetReportPath("LocationsSubreport", CONTROLS_ASSEMBLY_NAMESPACE)),
                                       new Entry2a8ProcessingLocationsReport("ModelAPEntry2a8ProcessingLocations", _controlsAssembly, GetReportPath("LocationsSubreport", CONTROLS_ASSEMBLY_NAMESPACE)),
                                   });
            }
            if (articles.Contains("2.a.(ix)(a)"))
            {
                sfiles.AddRange(new SubreportFile[]
                                   {
                                       new DeclarationDataDetailsSubreportFile("ModelAPEntry2a9aDetail", _assembly, GetReportPath("Entry2a9aDetail"), "ModelAP","2.a.(ix)(a)", DeclarationDetailType.Entry),
                                   });
            }
            if (articles.Contains("2.a.(ix)(b)"))
            {
                sfiles.AddRange(new SubreportFile[]
                                   {
                                       new DeclarationDataDetailsSubreportFile("ModelAPEntry2a9bDetail", _assembly, GetReportPath("Entry2a9bDetail"), "ModelAP","2.a.(ix)(b)", DeclarationDetailType.Entry),
                                       new Entry2a9bLocationsReport("ModelAPEntry2a9bLocations", _controlsAssembly, GetReportPath("LocationsSubreport", CONTROLS_ASSEMBLY_NAMESPACE)),
                                   });
            }
            if (articles.Contains("2.a.(x)"))
            {
                sfiles.AddRange(new SubreportFile[]
                                   {
                                       new DeclarationDataDetailsSubreportFile("ModelAPEntry2a10Detail", _assembly, GetReportPath("Entry2a10Detail"), "ModelAP","2.a.(x)", DeclarationDetailType.Entry),
                                       new Entry2a10ForeignCollaborationsReport("ModelAPEntry2a10ForeignCollaboration", _controlsAssembly, GetReportPath("ForeignCollaborationsSubreport", CONTROLS_ASSEMBLY_NAMESPACE)),
                                       new Entry2a10OrgInvolveReport("ModelAPEntry2a10OrgInvolvement", _controlsAssembly, GetReportPath("OrganizationInvolvementSubreport", CONTROLS_ASSEMBLY_NAMESPACE)),
                                   });
            }
            if (articles.Contains("2.b.(i)"))
            {
                sfiles.AddRange(new SubreportFile[]
                                   {
                                       new DeclarationDataDetailsSubreportFile("ModelAPEntry2b1Detail", _assembly, GetReportPath("Entry2b1Detail"), "ModelAP","2.b.(i)", DeclarationDetailType.Entry),
                                       new Entry2b1LocationsReport("ModelAPEntry2b1Locations", _controlsAssembly, GetReportPath("LocationsSubreport", CONTROLS_ASSEMBLY_NAMESPACE)),
                                       new Entry2b1ForeignCollaborationsReport("ModelAPEntry2b1ForeignCollaboration", _controlsAssembly, GetReportPath("ForeignCollaborationsSubreport", CONTROLS_ASSEMBLY_NAMESPACE)),
                                       new Entry2b1OrgInvolveReport("ModelAPEntry2b1OrgInvolvement", _controlsAssembly, GetReportPath("OrganizationInvolvementSubreport", CONTROLS_ASSEMBLY_NAMESPACE)),
                                   });
            }
            if (articles.Contains("2.b.(ii)"))
            {
                sfiles.AddRange(new SubreportFile[]
                                   {
                                       new DeclarationDataDetailsSubreportFile("ModelAPEntry2b2Detail", _assembly, GetReportPath("Entry2b2Detail"), "ModelAP","2.b.(ii)", DeclarationDetailType.Entry),
                                       new Entry2b2LocationsReport("ModelAPEntry2b2Locations", _controlsAssembly, GetReportPath("LocationsSubreport", CONTROLS_ASSEMBLY_NAMESPACE)),
                                       new Entry2b2OrgInvolveReport("ModelAPEntry2b2OrgInvolvement", _controlsAssembly, GetReportPath("OrganizationInvolvementSubreport", CONTROLS_ASSEMBLY_NAMESPACE)),
                                   });
            }
            if (articles.Contains("2.c"))
            {
                sfiles.AddRange(new SubreportFile[]
                                   {
                                       new DeclarationDataDetailsSubreportFile("ModelAPEntry2cDetail", _assembly, GetReportPath("Entry2cDetail"), "ModelAP","2.c", DeclarationDetailType.Entry),
                                   });
            }
            // "Note" is matched like an article key and adds one detail template of the same
            // ENTRY_DETAILS kind.
            if (articles.Contains("Note"))
            {
                sfiles.AddRange(new SubreportFile[]
                                   {
                                       new DeclarationDataDetailsSubreportFile("ModelAPEntryNoteDetail", _assembly, GetReportPath("EntryNoteDetail"), "ModelAP","Note", DeclarationDetailType.Entry),
                                   });
            }

            // Returns a new array, so callers can change it without affecting this object.
            return sfiles.ToArray();
        }

        /// <summary>
        /// Only four article keys produce DATA_TABLE detail templates here; any other key,
        /// including the finer entry keys such as "2.a.(ix)(a)", contributes nothing.
        /// </summary>
        public override SubreportFile[] GetDeclarationSubreports(IEnumerable<string> articles)
        {
            var sfiles = new List<SubreportFile>();

            if (articles.Contains("2.a.(iii)"))
            {
                sfiles.AddRange(new SubreportFile[]
                                   {
                                       new DeclarationDataDetailsSubreportFile("ModelAPDeclaration2a3Detail", _assembly, GetReportPath("Declaration2a3Detail"), "ModelAP", "2.a.(iii)", DeclarationDetailType.Declaration),
                                   });
            }
            if (articles.Contains("2.a.(ix)"))
            {
                sfiles.AddRange(new SubreportFile[]
                                   {
                                       new DeclarationDataDetailsSubreportFile("ModelAPDeclaration2a9Detail", _assembly, GetReportPath("Declaration2a9Detail"), "ModelAP", "2.a.(ix)", DeclarationDetailType.Declaration),
                                   });
            }
            if (articles.Contains("2.b.(ii)"))
            {
                sfiles.AddRange(new SubreportFile[]
                                   {
                                       new DeclarationDataDetailsSubreportFile("ModelAPDeclaration2b2Detail", _assembly, GetReportPath("Declaration2b2Detail"), "ModelAP", "2.b.(ii)", DeclarationDetailType.Declaration),
                                   });
            }
            if (articles.Contains("2.c"))
            {
                sfiles.AddRange(new SubreportFile[]
                                   {
                                       new DeclarationDataDetailsSubreportFile("ModelAPDeclaration2cDetail", _assembly, GetReportPath("Declaration2cDetail"), "ModelAP", "2.c", DeclarationDetailType.Declaration),
                                   });
            }

            return sfiles.ToArray();
        }

        /// <summary>
        /// The as-of date takes precedence over the entry-into-force date when both are set. Either
        /// one may add a first deadline for the partial or null period; otherwise the first year is
        /// derived from start. After that, one entry per calendar year is due on 15 May of the
        /// following year, kept only when that date lies within start..end.
        /// </summary>
        private IEnumerable<Common.Templates.DueDateInfo> GetMay15DueDates(DateTime start, DateTime end, DateTime? eifDate, DateTime? asOfDate, DateTime? dueDate3a, string standardRule, string first3bRule, string first3bDueBefore3aRule)
        {
            var dis = new List<Common.Templates.DueDateInfo>();
            DateTime comp;

            // With an as-of date, the first report covers the rest of that year after the as-of
            // date.
            if (asOfDate.HasValue)
            {
                // For example, as-of 2015-03-10 gives a first due date of 2016-05-15 covering
                // 2015-03-11 to 2015-12-31.
                var may15NextYear = new DateTime(asOfDate.Value.Year + 1, 5, 15);
                // The year stays the same after adding one day unless the date is 31 December. An
                // as-of date on 31 December leaves no partial period, so no first entry is made.
                var may15NextYearComp = asOfDate.Value.Year == asOfDate.Value.AddDays(1).Year; // as-of date is not the last day of the year

                // The first entry is checked only against start, not against end. The rule text
                // switches when the 3.a deadline falls after this May 15. For example, EIF
                // 2015-12-01 gives 3.a due 2016-05-29, which is later than 2016-05-15.
                if (may15NextYearComp && may15NextYear >= start.Date)
                {
                    dis.Add(new Common.Templates.DueDateInfo()
                                {
                                    DueDate = may15NextYear,
                                    ReportingPeriodStart = asOfDate.Value.AddDays(1),
                                    ReportingPeriodEnd = new DateTime(asOfDate.Value.Year, 12, 31),
                                    Rule = dueDate3a.HasValue && dueDate3a.Value.Date > may15NextYear.Date ? first3bDueBefore3aRule : first3bRule,
                                });
                }

                // The yearly loop starts at the year after the as-of date so that the partial
                // first year is not reported twice.
                comp = new DateTime(asOfDate.Value.Year + 1, 1, 1);
            }
            else if (eifDate.HasValue)
            {
                // Without an as-of date, the first deadline has no period start or end, only a
                // description formatted with the entry-into-force year.
                var may15NextYear = new DateTime(eifDate.Value.Year + 1, 5, 15);

                if (may15NextYear >= start.Date)
                {
                    dis.Add(new Common.Templates.DueDateInfo()
                    {
                        DueDate = may15NextYear,
                        NullReportingPeriodDescription = string.Format(DueDateRules.NullReportingPeriod3b, eifDate.Value.Year),
                        Rule = dueDate3a.HasValue && dueDate3a.Value.Date > may15NextYear.Date ? first3bDueBefore3aRule : first3bRule,
                    });
                }

                // The yearly loop begins with the calendar year after entry into force, whose
                // report is due on 15 May two years after that year.
                comp = new DateTime(eifDate.Value.Year + 1, 1, 1);
            }
            else
            {
                // With neither date, start on or before 15 May of its year reaches back to the
                // previous year, whose deadline is that same 15 May. For example, start 2018-03-01
                // gives 2017-01-01, due 2018-05-15, and start 2018-06-01 gives 2018-01-01, due
                // 2019-05-15.
                comp = start.Date <= new DateTime(start.Year, 5, 15) ? new DateTime(start.Date.Year - 1, 1, 1) : new DateTime(start.Date.Year, 1, 1);
            }

            // Each step moves comp by one year, so the loop ends once comp passes end. The last
            // pass produces nothing, because its May 15 is later than end.
            while (comp <= end.Date)
            {
                var may15 = new DateTime(comp.Year + 1, 5, 15);

                // Deadlines before start are skipped here, while the period they belong to still
                // advances.
                if (may15 <= end.Date && may15 >= start.Date)
                {
                    dis.Add(new Common.Templates.DueDateInfo()
                                {
                                    DueDate = may15,
                                    ReportingPeriodStart = comp,
                                    ReportingPeriodEnd = new DateTime(comp.Year, 12, 31),
                                    Rule = standardRule,
                                });
                }

                // comp always stays on 1 January, so AddYears never meets a leap-day adjustment.
                comp = comp.AddYears(1);
            }

            return dis;
        }

        /// <summary>
        /// Dereferences nothing itself but needs a real entry-into-force date. The first deadline
        /// always covers from that date to 31 December of the same year. For example, EIF
        /// 2015-07-01 gives 2016-05-15 for 2015-07-01..2015-12-31, then 2017-05-15 for all of 2016.
        /// </summary>
        private IEnumerable<Common.Templates.DueDateInfo> GetMay15DueDates3c(DateTime start, DateTime end, DateTime eifDate, string standardRule, string first3cRule)
        {
            var dis = new List<Common.Templates.DueDateInfo>();

            // Set before the first entry is added so that the yearly loop starts with the first
            // full calendar year.
            var comp = new DateTime(eifDate.Year + 1, 1, 1);

            var may15 = new DateTime(eifDate.Year + 1, 5, 15);
            // Like the first 3.b entry, this is filtered only by start, so it can fall after end.
            if (may15 >= start.Date)
            {
                dis.Add(new Common.Templates.DueDateInfo()
                {
                    DueDate = may15,
                    ReportingPeriodStart = eifDate,
                    ReportingPeriodEnd = new DateTime(eifDate.Year, 12, 31),
                    Rule = first3cRule,
                });
            }

            // This is the same yearly loop as in GetMay15DueDates, with the period always being a
            // full calendar year.
            while (comp <= end.Date)
            {
                var may15dt = new DateTime(comp.Year + 1, 5, 15);

                if (may15dt <= end.Date && may15dt >= start.Date)
                {
                    dis.Add(new Common.Templates.DueDateInfo()
                    {
                        DueDate = may15dt,
                        ReportingPeriodStart = comp,
                        ReportingPeriodEnd = new DateTime(comp.Year, 12, 31),
                        Rule = standardRule,
                    });
                }

                comp = comp.AddYears(1);
            }

            return dis;
        }

        /// <summary>
        /// Returns the latest quarter end on or before date from 31 Dec of the previous year, 31
        /// Mar, 30 Jun and 30 Sep. The previous 31 Dec is always a candidate, so Max never sees an
        /// empty sequence. 31 Dec of the same year is not in the list, so 2016-12-31 maps to
        /// 2016-09-30, and 2016-08-15 maps to 2016-06-30.
        /// </summary>
        private DateTime GetLastQuarterEndDate(DateTime date)
        {
            return (new DateTime[] { new DateTime(date.Year - 1, 12, 31), new DateTime(date.Year, 3, 31), new DateTime(date.Year, 6, 30), new DateTime(date.Year, 9, 30) }).Where(d => d <= date).Max();
        }

        /// <summary>
        /// Returns the first day of the quarter that contains endDate. For example, 2016-06-30
        /// gives 2016-04-01 and 2015-12-31 gives 2015-10-01; 1 January is always a candidate.
        /// </summary>
        private DateTime GetQuarterStartDate(DateTime endDate)
        {
            return (new DateTime[] { new DateTime(endDate.Year, 1, 1), new DateTime(endDate.Year, 4, 1), new DateTime(endDate.Year, 7, 1), new DateTime(endDate.Year, 10, 1) }).Where(d => d <= endDate).Max();
        }

        /// <summary>
        /// Walks the quarter ends from the one before max(eif, start) up to end. Each deadline is
        /// daysAfterQuarter days after a quarter end and is kept only inside start..end. A quarter
        /// that ends before entry into force is skipped. The quarter in which entry into force
        /// falls is reported from the EIF date.
        /// </summary>
        private IEnumerable<Common.Templates.DueDateInfo> GetQuarterDueDates(DateTime start, DateTime end, DateTime? eif, int daysAfterQuarter, string rule)
        {
            // Starting from the later of EIF and start means no quarter fully before either date
            // is generated.
            var comp = GetLastQuarterEndDate(eif.HasValue && eif.Value > start ? eif.Value : start);

            var dis = new List<Common.Templates.DueDateInfo>();

            while (comp <= end)
            {
                var quarterStart = GetQuarterStartDate(comp);
                // For example, a quarter ending 2016-03-31 with 60 days is due on 2016-05-30, and
                // one ending 2015-12-31 is due on 2016-02-29 because 2016 is a leap year.
                var due = comp.AddDays(daysAfterQuarter);

                if (due <= end && due >= start)
                {
                    // With EIF 2016-02-10, the quarter ending 2015-12-31 is dropped here even
                    // though its due date may lie within the window.
                    if (!eif.HasValue || eif.Value <= comp)
                    {
                        // With EIF 2016-02-10, the quarter 2016-01-01..2016-03-31 is reported as
                        // 2016-02-10..2016-03-31.
                        if (eif.HasValue && eif.Value > quarterStart)
                        {
                            dis.Add(new Common.Templates.DueDateInfo()
                            {
                                DueDate = due,
                                ReportingPeriodStart = eif.Value,
                                ReportingPeriodEnd = comp,
                                Rule = rule,
                            });
                        }
                        else
                        {
                            // Used without an EIF date, or when EIF falls on or before the
                            // quarter's first day.
                            dis.Add(new Common.Templates.DueDateInfo()
                            {
                                DueDate = due,
                                ReportingPeriodStart = quarterStart,
                                ReportingPeriodEnd = comp,
                                Rule = rule,
                            });
                        }
                    }
                }
                
                // Adding four months and then stepping back to a quarter end yields the next
                // quarter end, e.g. 2016-09-30 becomes 2017-01-30 and then 2016-12-31. With three
                // months, 2016-09-30 would become 2016-12-30, whose last quarter end is 2016-09-30
                // again, so the loop would not advance.
                comp = comp.AddMonths(4);
                comp = GetLastQuarterEndDate(comp);
            }

            return dis;
        }

	    /// <summary>
	    /// Dispatches on the exact article key. Articles with no periodic obligation give an empty
	    /// array. Keys not listed, and a 3.a date that is missing or outside the window, give null,
	    /// so callers must handle both.
	    /// </summary>
	    public override IEnumerable<Common.Templates.DueDateInfo> GetDueDateInfo(string apArticle, DateTime start, DateTime end, DateTime? asOf, DateTime? eif)
	    {
            switch (apArticle)
            {
                case "3.a":
                    if (eif.HasValue)
                    {
                        // The 3.a deadline is 180 days after entry into force; for example,
                        // 2015-12-01 gives 2016-05-29.
                        var due3a = eif.Value.AddDays(180);
                        if (due3a >= start && due3a <= end)
                        {
                            return new Common.Templates.DueDateInfo[]
                                       {
                                           new Common.Templates.DueDateInfo()
                                               {
                                                   // The as-of date becomes the period start. When it
                                                   // is absent, the rule text for the as-of date is
                                                   // used as the period description instead.
                                                   DueDate = due3a,
                                                   ReportingPeriodStart = asOf,
                                                   NullReportingPeriodDescription = asOf.HasValue ? string.Empty : DueDateRules.AsOfDate,
                                                   Rule = DueDateRules.DueDate3a,
                                               },
                                       };
                        }                        
                    }
                    // Leaving the switch here makes 3.a return null, not an empty array.
                    break;
                case "3.b":
                    // Passes the 3.a deadline (EIF + 180 days) so that the first 3.b entry can say
                    // whether it is due before 3.a.
                    return GetMay15DueDates(start, end, eif, asOf, eif.HasValue ? (DateTime?)eif.Value.AddDays(180) : null, DueDateRules.DueDate3b, DueDateRules.DueDateFirst3b, DueDateRules.DueDateFirst3bBefore3a);
                case "3.c":
                    // eif.Value throws InvalidOperationException when no entry-into-force date is
                    // given, so 3.c requires one.
                    return GetMay15DueDates3c(start, end, eif.Value, DueDateRules.DueDate3c, DueDateRules.DueDateFirst3c);
                case "3.d":
                    // Quarterly reports due 60 days after each quarter end, clipped to entry into
                    // force when it is known.
                    return GetQuarterDueDates(start, end, eif, 60, DueDateRules.DueDate3d);
                case "3.e":
                    // 3.e is scheduled by the same generator and with the same two rule texts as
                    // 3.c, and it likewise requires an entry-into-force date.
                    return GetMay15DueDates3c(start, end, eif.Value, DueDateRules.DueDate3c, DueDateRules.DueDateFirst3c);
                case "3.f":
                    // These articles have no computed deadlines, so an empty array is returned
                    // rather than null.
                    return new Common.Templates.DueDateInfo[] { };
                case "3.g":
                    return new Common.Templates.DueDateInfo[] { };
                case "Response to Agency Request":
                    return new Common.Templates.DueDateInfo[] { };
                case "General":
                    return new Common.Templates.DueDateInfo[] { };
            }
            // Reached for any key not matched above, and for 3.a with no deadline inside the
            // window.
            return null;
	    }
	}
}
