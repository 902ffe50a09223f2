/*
 * Builds the editor tabs the host shows for this model's entry and declaration articles, each tab
 * wrapping a newly created editor control together with an F1 help key. The host passes in an
 * article code string, a switch picks the matching editors in a fixed tab order, and each editor
 * goes through HelpUI.CreateTabItemWithF1Help with its FormLabels caption and its help key
 * constant. A code that matches no case yields an empty array, not null, so callers can always
 * enumerate the result. No state is kept between calls, so every call builds new controls.
 */
using Teltera.SG.ProtocolReporter3.Data.Common.Templates;
using System.Windows.Controls;
using Teltera.SG.ProtocolReporter3.Controls.Common;
using Teltera.SG.ProtocolReporter3.Data.ModelAP.Controls;
using FormLabels = Teltera.SG.ProtocolReporter3.Data.ModelAP.Controls.FormLabels;
using Teltera.SG.ProtocolReporter3.Data.ModelAP.Import;
using Teltera.SG.ProtocolReporter3.Data.Common.Import;

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP
{
    public class ModelAPInterfaceComponentFactory: InterfaceComponentFactoryBase
    {
        /// <summary>
        /// Help keys are handed unchanged to HelpUI; each is a topic text, a semicolon, then
        /// ModelAP, and the number after TAB matches the number of the editor it belongs to. Being
        /// public const, the values are compiled into any assembly that references them, so
        /// changing one means rebuilding those assemblies too.
        /// </summary>
        public const string HELP_ENTRY2A1_TAB1 = "Entry2a1Editor1;ModelAP";
        public const string HELP_ENTRY2A1_TAB2 = "Entry2a1Editor2;ModelAP";
        public const string HELP_ENTRY2A1_TAB3 = "Entry2a1Editor3;ModelAP";
        public const string HELP_ENTRY2A1_TAB4 = "Entry2a1Editor4;ModelAP";

        public const string HELP_ENTRY2A2_TAB1 = "Entry2a2Editor1;ModelAP";

        public const string HELP_ENTRY2A3_TAB1 = "Entry2a3Editor1;ModelAP";
        public const string HELP_ENTRY2A3_TAB2 = "Entry2a3Editor2;ModelAP";

        public const string HELP_ENTRY2A4_TAB1 = "Entry2a4Editor1;ModelAP";

        public const string HELP_ENTRY2A5_MINEPLANT_TAB1 = "Entry2a5MinePlantEditor1;ModelAP";
        public const string HELP_ENTRY2A5_TOTAL_TAB1 = "Entry2a5StateTotalEditor1;ModelAP";

        public const string HELP_ENTRY2A6A_TAB1 = "Entry2a6aEditor1;ModelAP";
        public const string HELP_ENTRY2A6B_TAB1 = "Entry2a6bEditor1;ModelAP";
        public const string HELP_ENTRY2A6C_TAB1 = "Entry2a6cEditor1;ModelAP";

        public const string HELP_ENTRY2A7_TAB1 = "Entry2a7Editor1;ModelAP";

        public const string HELP_ENTRY2A8_LOCATION_TAB1 = "Entry2a8LocationEditor1;ModelAP";
        public const string HELP_ENTRY2A8_LOCATION_TAB2 = "Entry2a8LocationEditor2;ModelAP";
        public const string HELP_ENTRY2A8_LOCATION_TAB3 = "Entry2a8LocationEditor3;ModelAP";

        public const string HELP_ENTRY2A8_PROCESSING_TAB1 = "Entry2a8ProcessingEditor1;ModelAP";
        public const string HELP_ENTRY2A8_PROCESSING_TAB2 = "Entry2a8ProcessingEditor2;ModelAP";
        public const string HELP_ENTRY2A8_PROCESSING_TAB3 = "Entry2a8ProcessingEditor3;ModelAP";

        public const string HELP_ENTRY2A9A_TAB1 = "Entry2a9aEditor1;ModelAP";

        public const string HELP_ENTRY2A9B_TAB1 = "Entry2a9bEditor1;ModelAP";
        public const string HELP_ENTRY2A9B_TAB2 = "Entry2a9bEditor2;ModelAP";

        public const string HELP_ENTRY2A10_TAB1 = "Entry2a10Editor1;ModelAP";
        public const string HELP_ENTRY2A10_TAB2 = "Entry2a10Editor2;ModelAP";
        public const string HELP_ENTRY2A10_TAB3 = "Entry2a10Editor3;ModelAP";

        public const string HELP_ENTRY2B1_TAB1 = "Entry2b1Editor1;ModelAP";
        public const string HELP_ENTRY2B1_TAB2 = "Entry2b1Editor2;ModelAP";
        public const string HELP_ENTRY2B1_TAB3 = "Entry2b1Editor3;ModelAP";
        public const string HELP_ENTRY2B1_TAB4 = "Entry2b1Editor4;ModelAP";

        public const string HELP_ENTRY2B2_TAB1 = "Entry2b2Editor1;ModelAP";
        public const string HELP_ENTRY2B2_TAB2 = "Entry2b2Editor2;ModelAP";
        public const string HELP_ENTRY2B2_TAB3 = "Entry2b2Editor3;ModelAP";

        public const string HELP_ENTRY2C_TAB1 = "Entry2cEditor1;ModelAP";

        public const string HELP_ENTRYNOTE_TAB1 = "EntryNoteEditor1;ModelAP";

        /// <summary>
        /// Declaration-level help keys, used only by EditorsForDeclarationArticle and named by the
        /// section they cover rather than by tab number.
        /// </summary>
        public const string HELP_2A3SITEINFO = "DeclarationEditor_2a3SiteInformation;ModelAP";
        public const string HELP_2A9AGENCYREQ = "DeclarationEditor_2a9AgencyRequest;ModelAP";
        public const string HELP_2B2AGENCYREQ = "DeclarationEditor_2b2AgencyRequest;ModelAP";
        public const string HELP_2CAGENCYREQ = "DeclarationEditor_2cAgencyRequest;ModelAP";
        /// <summary>
        /// Returns the tabs for one entry article code in display order; the code must match a case
        /// label exactly, including spaces, parentheses and letter case, because the switch
        /// compares strings ordinally.
        /// </summary>
        public override TabItem[] EditorsForEntryArticle(string entryArticle, bool isInSubmission)
        {
            // Parent codes without a suffix, such as 2.a.(v), 2.a.(vi) or 2.a.(ix), have no case,
            // so only their split codes get editors: 2.a.(v) Mine/Plant returns one
            // MinePlantInformation tab, while plain 2.a.(v) falls through to the empty array.
            switch (entryArticle)
            {
                case "2.a.(i)":
                    // Four tabs, with editors numbered 1 to 4 and each paired with the help key of
                    // the same number, a pattern the other multi-tab cases follow as well.
                    return new TabItem[] {
                        HelpUI.CreateTabItemWithF1Help(FormLabels.RDProjectDetails, new Entry2a1Editor1(), HELP_ENTRY2A1_TAB1),
                        HelpUI.CreateTabItemWithF1Help(FormLabels.RDObjectives, new Entry2a1Editor2(), HELP_ENTRY2A1_TAB2),
                        HelpUI.CreateTabItemWithF1Help(FormLabels.Location, new Entry2a1Editor3(), HELP_ENTRY2A1_TAB3),
                        HelpUI.CreateTabItemWithF1Help(FormLabels.RDParticipants, new Entry2a1Editor4(), HELP_ENTRY2A1_TAB4)
                    };
                case "2.a.(ii)":
                    return new TabItem[] {
                        HelpUI.CreateTabItemWithF1Help(FormLabels.AgreedInformation, new Entry2a2Editor1(), HELP_ENTRY2A2_TAB1) };
                case "2.a.(iii)":
                    return new TabItem[] {
                        HelpUI.CreateTabItemWithF1Help(FormLabels.BuildingInformation, new Entry2a3Editor1(), HELP_ENTRY2A3_TAB1),
                        HelpUI.CreateTabItemWithF1Help(FormLabels.FacilityLOFInformation, new Entry2a3Editor2(), HELP_ENTRY2A3_TAB2)};
                case "2.a.(iv)":
                    return new TabItem[] {
                        HelpUI.CreateTabItemWithF1Help(FormLabels.EntryInformation, new Entry2a4Editor1(), HELP_ENTRY2A4_TAB1) };
                case "2.a.(v) Mine/Plant":
                    return new TabItem[] {
                        HelpUI.CreateTabItemWithF1Help(FormLabels.MinePlantInformation, new Entry2a5MinePlantEditor1(), HELP_ENTRY2A5_MINEPLANT_TAB1) };
                // The State Total editor class name has no number suffix, yet it is paired with
                // the TAB1 key like the other single-tab cases.
                case "2.a.(v) State Total":
                    return new TabItem[] {
                        HelpUI.CreateTabItemWithF1Help(FormLabels.StateTotalInformation, new Entry2a5StateTotalEditor(), HELP_ENTRY2A5_TOTAL_TAB1) };
                case "2.a.(vi)(a)":
                    return new TabItem[] {
                        HelpUI.CreateTabItemWithF1Help(FormLabels.EntryInformation, new Entry2a6aEditor1(), HELP_ENTRY2A6A_TAB1) };
                case "2.a.(vi)(b)":
                    return new TabItem[] {
                        HelpUI.CreateTabItemWithF1Help(FormLabels.EntryInformation, new Entry2a6bEditor1(), HELP_ENTRY2A6B_TAB1) };
                case "2.a.(vi)(c)":
                    return new TabItem[] {
                        HelpUI.CreateTabItemWithF1Help(FormLabels.EntryInformation, new Entry2a6cEditor1(), HELP_ENTRY2A6C_TAB1) };
                case "2.a.(vii)":
                    return new TabItem[] {
                        HelpUI.CreateTabItemWithF1Help(FormLabels.EntryInformation, new Entry2a7Editor1(), HELP_ENTRY2A7_TAB1) };
                case "2.a.(viii) Location Change":
                    return new TabItem[] {
                        HelpUI.CreateTabItemWithF1Help(FormLabels.Waste, new Entry2a8LocationEditor1(), HELP_ENTRY2A8_LOCATION_TAB1),
                        HelpUI.CreateTabItemWithF1Help(FormLabels.PreviousLocation, new Entry2a8LocationEditor2(), HELP_ENTRY2A8_LOCATION_TAB2),
                        HelpUI.CreateTabItemWithF1Help(FormLabels.NewLocation, new Entry2a8LocationEditor3(), HELP_ENTRY2A8_LOCATION_TAB3)};
                case "2.a.(viii) Processing":
                    return new TabItem[] {
                        HelpUI.CreateTabItemWithF1Help(FormLabels.Waste, new Entry2a8ProcessingEditor1(), HELP_ENTRY2A8_PROCESSING_TAB1),
                        HelpUI.CreateTabItemWithF1Help(FormLabels.Processing, new Entry2a8ProcessingEditor2(), HELP_ENTRY2A8_PROCESSING_TAB2),
                        HelpUI.CreateTabItemWithF1Help(FormLabels.OriginalLocation, new Entry2a8ProcessingEditor3(), HELP_ENTRY2A8_PROCESSING_TAB3) };
                case "2.a.(ix)(a)":
                    return new TabItem[] {
                        HelpUI.CreateTabItemWithF1Help(FormLabels.ExportItem, new Entry2a9aEditor1(), HELP_ENTRY2A9A_TAB1) };
                case "2.a.(ix)(b)":
                    return new TabItem[] {
                        HelpUI.CreateTabItemWithF1Help(FormLabels.AgencyRequest, new Entry2a9bEditor1(), HELP_ENTRY2A9B_TAB1),
                        HelpUI.CreateTabItemWithF1Help(FormLabels.ImportItem, new Entry2a9bEditor2(), HELP_ENTRY2A9B_TAB2) };
                case "2.a.(x)":
                    return new TabItem[] {
                        HelpUI.CreateTabItemWithF1Help(FormLabels.FuelCycleStages, new Entry2a10Editor1(), HELP_ENTRY2A10_TAB1),
                        HelpUI.CreateTabItemWithF1Help(FormLabels.Participants, new Entry2a10Editor2(), HELP_ENTRY2A10_TAB2),
                        HelpUI.CreateTabItemWithF1Help(FormLabels.PlanDescription, new Entry2a10Editor3(), HELP_ENTRY2A10_TAB3) };
                case "2.b.(i)":
                    // Same four captions as 2.a.(i) but with separate 2b1 editor classes and help
                    // keys, so changing one article's tabs does not affect the other.
                    return new TabItem[] {
                        HelpUI.CreateTabItemWithF1Help(FormLabels.RDProjectDetails, new Entry2b1Editor1(), HELP_ENTRY2B1_TAB1),
                        HelpUI.CreateTabItemWithF1Help(FormLabels.RDObjectives, new Entry2b1Editor2(), HELP_ENTRY2B1_TAB2),
                        HelpUI.CreateTabItemWithF1Help(FormLabels.Location, new Entry2b1Editor3(), HELP_ENTRY2B1_TAB3),
                        HelpUI.CreateTabItemWithF1Help(FormLabels.RDParticipants, new Entry2b1Editor4(), HELP_ENTRY2B1_TAB4)
                    };
                case "2.b.(ii)":
                    // Tab order here is editor 1, then 3, then 2, which puts Location before the
                    // activity description; each editor still carries the help key with its own
                    // number, so reordering tabs means moving editor and key together.
                    return new TabItem[] {
                        HelpUI.CreateTabItemWithF1Help(FormLabels.AgencyRequest, new Entry2b2Editor1(), HELP_ENTRY2B2_TAB1),
                        HelpUI.CreateTabItemWithF1Help(FormLabels.Location, new Entry2b2Editor3(), HELP_ENTRY2B2_TAB3),
                        HelpUI.CreateTabItemWithF1Help(FormLabels.DescriptionOfActivities, new Entry2b2Editor2(), HELP_ENTRY2B2_TAB2)};
                case "2.c": return new TabItem[] { HelpUI.CreateTabItemWithF1Help(FormLabels.AgencyRequest, new Entry2cEditor1(), HELP_ENTRY2C_TAB1) };
                // Only the mixed-case Note code matches; NOTE in capitals returns no tabs.
                case "Note":
                    return new TabItem[] {
                        HelpUI.CreateTabItemWithF1Help(FormLabels.Note, new EntryNoteEditor(), HELP_ENTRYNOTE_TAB1) };
            }
            // Reached for any unmatched or null code; a null string in a switch matches no case
            // label, so null gives an empty array instead of an exception.
            return new TabItem[] { };
        }

        /// <summary>
        /// Only four declaration codes get an editor, each as a single tab, and submissionArticle
        /// affects only the 2.a.(ix) case.
        /// </summary>
        public override TabItem[] EditorsForDeclarationArticle(string declarationArticle, string submissionArticle)
        {
            switch (declarationArticle)
            {
                case "2.a.(iii)":
                    return new TabItem[] {
                        HelpUI.CreateTabItemWithF1Help(FormLabels.SiteInformation, new Declaration2a3Editor(), HELP_2A3SITEINFO)};
                case "2.a.(ix)":
                    // 2.a.(ix) gets its AgencyRequest tab only under the General or 3.g submission
                    // articles, compared exactly; for example, declaration 2.a.(ix) inside
                    // submission 3.a gets an empty array and no editor.
                    if (submissionArticle == "General" || submissionArticle == "3.g")
                    {
                        return new TabItem[] {
                            HelpUI.CreateTabItemWithF1Help(FormLabels.AgencyRequest, new Declaration2a9Editor(), HELP_2A9AGENCYREQ)};
                    }
                    return new TabItem[] { };
                case "2.b.(ii)":
                    return new TabItem[] {
                        HelpUI.CreateTabItemWithF1Help(FormLabels.AgencyRequest, new Declaration2b2Editor(), HELP_2B2AGENCYREQ)};
                case "2.c":
                    return new TabItem[] {
                        HelpUI.CreateTabItemWithF1Help(FormLabels.AgencyRequest, new Declaration2cEditor(), HELP_2CAGENCYREQ)};
            }
            // Every other declaration code, including entry-only codes such as 2.a.(i), has no
            // declaration editor.
            return new TabItem[] { };
        }

        /// <summary>
        /// No submission article gets editor tabs from this factory; the array is empty whatever
        /// code is passed.
        /// </summary>
        public override TabItem[] EditorsForSubmissionArticle(string submissionArticle)
        {
            return new TabItem[] { };
        }
    }
}
