/*
 * Maps a declaration article key to a fixed set of EntryColumn descriptions. Each column pairs a
 * field name with a header from FormLabels, and some columns also carry a date pattern or a
 * percent format with a converter and culture. One method holds the whole mapping as a single
 * string switch. It keeps no state and builds new arrays and columns on every call, so no setup or
 * call order is needed. A key that matches no case, including null, yields an empty array rather
 * than an error.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Markup;

using Teltera.SG.ProtocolReporter3.Data.Common;

using Teltera.SG.ProtocolReporter3.Controls.Common;
using FormLabels = Teltera.SG.ProtocolReporter3.Data.ModelAP.Controls.FormLabels;
using Teltera.SG.ProtocolReporter3.Data.Common.Templates;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP
    {
    /// <summary>
    /// Implements IEntryEditorColumnsFactory. It has no fields, so one instance can serve any
    /// number of callers.
    /// </summary>
    public class EntryEditorColumnsFactory : IEntryEditorColumnsFactory
        {
        #region CreateColumns
        /// <summary>
        /// Returns a new array on every call, so a caller that reorders or edits the result leaves
        /// later calls unaffected. Columns come out in the order written in each case, and every
        /// non-empty set ends with DeclarableComments.
        /// </summary>
        public EntryColumn[] CreateColumns(string apArticle)
            {
            // Case labels match the whole key exactly and case-sensitively. Extra spaces, a
            // different case, or a bare "2.a.(v)" without its " Mine/Plant" or " State Total"
            // suffix all fall to the default branch.
            switch (apArticle)
                {
                // Written first but still taken only when no label matches, since C# picks a
                // switch section by its labels and not its position. A null key lands here too.
                default:
                    return new EntryColumn[0];
                // Both article keys fall through to one shared set, so editing it changes the
                // columns for both. The period columns use "yyyy-MMM-dd": a four-digit year, the
                // current culture's abbreviated month name and a two-digit day.
                case "2.a.(i)":
                case "2.b.(i)":
                    // Headers on the insert and edit templates.

                    return new EntryColumn[]
                        {
                        new EntryColumn("REPORT_FuelCycleStages",  FormLabels.FuelCycleStages),
                        new EntryColumn("ProjectTitle", FormLabels.ProjectTitle),
                        new EntryColumn("ProjectID", FormLabels.ProjectID),
                        new EntryColumn("ProjectStartPeriod", "yyyy-MMM-dd", FormLabels.ProjectStartPeriod),
                        new EntryColumn("ProjectEndPeriod", "yyyy-MMM-dd", FormLabels.ProjectEndPeriod),
                        new EntryColumn("DeclarableComments", FormLabels.DeclarableComments),
                        };
                case "2.a.(ii)":
                    return new EntryColumn[]
                        {
                        new EntryColumn("AgreedInformation", FormLabels.AgreedInformation),
                        new EntryColumn("DeclarableComments", FormLabels.DeclarableComments),
                        };
                // The FacilitiesText field is shown under the FacilityLOFInformation header. Here
                // the field name and the label key differ, so searching by either name alone
                // misses the pair.
                case "2.a.(iii)":
                    return new EntryColumn[]
                        {
                        new EntryColumn("BuildingID", FormLabels.BuildingID),
                        new EntryColumn("NumberOfFloors", FormLabels.NumberOfFloors),
                        new EntryColumn("BuildingSize", FormLabels.BuildingSize),
                        new EntryColumn("Use", FormLabels.Use),
                        new EntryColumn("FacilitiesText", FormLabels.FacilityLOFInformation),
                        new EntryColumn("DeclarableComments", FormLabels.DeclarableComments),
                        };
                // ExtentUsed combines the "{0:P}" format with a DivideDoubleBy100Converter and the
                // current culture. The P specifier multiplies the value it receives by 100 and
                // adds the culture's percent sign. For example, a converted value of 0.42 shows as
                // 42.00% under en-US settings. It is the converter's output, not the stored field,
                // that gets multiplied.
                case "2.a.(iv)":
                    return new EntryColumn[]
                        {
                        new EntryColumn("AnnexI", FormLabels.AnnexIItem),
                        new EntryColumn("Capacity", FormLabels.Capacity),
                        new EntryColumn("ExtentUsed", "{0:P}", new DivideDoubleBy100Converter(), System.Globalization.CultureInfo.CurrentCulture, FormLabels.ExtentUsed),
                        new EntryColumn("BriefDescription", FormLabels.BriefDescription),
                        new EntryColumn("DeclarableComments", FormLabels.DeclarableComments),
                        };
                // "2.a.(v)" is split into two keys by suffix. This one lists per-site rows with
                // identifier, status and capacity, while the State Total key keeps only the
                // operation and production columns.
                case "2.a.(v) Mine/Plant":
                    return new EntryColumn[]
                        {
                        new EntryColumn("MinePlantIdentifier", FormLabels.MinePlantIdentifier),
                        new EntryColumn("Operation", FormLabels.Operation),
                        new EntryColumn("OperationStatus", FormLabels.OperationStatus),
                        new EntryColumn("EstimatedAnnualCapacity", FormLabels.EstimatedAnnualCapacity),
                        new EntryColumn("ActualCurrentYearProduction", FormLabels.ActualCurrentYearProduction),
                        new EntryColumn("DeclarableComments", FormLabels.DeclarableComments),
                        };
                case "2.a.(v) State Total":
                    return new EntryColumn[]
                        {
                        new EntryColumn("Operation", FormLabels.Operation),
                        new EntryColumn("ActualCurrentYearProduction", FormLabels.ActualCurrentYearProduction),
                        new EntryColumn("DeclarableComments", FormLabels.DeclarableComments),
                        };
                // LocationName appears under the Location header, and ChemicalComposition appears
                // under the SourceMaterial header, as it also does in the export and import sets
                // that follow.
                case "2.a.(vi)(a)":
                    // Headers on the insert and edit templates.
                    return new EntryColumn[]
                        {
                        new EntryColumn("LocationName", FormLabels.Location),
                        new EntryColumn("ChemicalComposition", FormLabels.SourceMaterial),
                        new EntryColumn("Quantity", FormLabels.Quantity),
                        new EntryColumn("IntendedUseCode", FormLabels.IntendedUseCode),
                        new EntryColumn("IntendedUse", FormLabels.IntendedUse),
                        new EntryColumn("DeclarableComments", FormLabels.DeclarableComments),
                        };
                // The export and import sets mirror each other: Destination and ExportDate here,
                // ExportingState and ImportDate in the next case, both with the "yyyy-MMM-dd"
                // pattern.
                case "2.a.(vi)(b)":
                    return new EntryColumn[] 
                        {
                        new EntryColumn("Destination", FormLabels.ExportDestination),
                        new EntryColumn("ChemicalComposition", FormLabels.SourceMaterial),
                        new EntryColumn("Quantity", FormLabels.Quantity),
                        new EntryColumn("ExportDate", "yyyy-MMM-dd", FormLabels.ExportDate),
                        new EntryColumn("DeclarableComments", FormLabels.DeclarableComments),
                        };
                // SourceMaterial and Quantity sit in the second and third positions here, the same
                // positions they hold in the export set.
                case "2.a.(vi)(c)":
                    return new EntryColumn[] 
                        {
                        new EntryColumn("ExportingState", FormLabels.ExportingState),
                        new EntryColumn("ChemicalComposition", FormLabels.SourceMaterial),
                        new EntryColumn("Quantity", FormLabels.Quantity),
                        new EntryColumn("ImportDate", "yyyy-MMM-dd", FormLabels.ImportDate),
                        new EntryColumn("DeclarableComments", FormLabels.DeclarableComments),
                        };
                // PercentUranium uses the same percent format, converter and current culture as
                // ExtentUsed in 2.a.(iv). The two are written separately, so any change to that
                // display rule has to be made in both places.
                case "2.a.(vii)":
                    return new EntryColumn[] 
                        {
                        new EntryColumn("LocationName", FormLabels.Location),
                        new EntryColumn("Exemption", FormLabels.Exemption),
                        new EntryColumn("Material", FormLabels.Material),
                        new EntryColumn("PercentUranium", "{0:P}", new DivideDoubleBy100Converter(), System.Globalization.CultureInfo.CurrentCulture, FormLabels.PercentUranium),
                        new EntryColumn("Weight", FormLabels.Weight), 
                        new EntryColumn("IntendedUseCode", FormLabels.IntendedUseCode),
                        new EntryColumn("IntendedUse", FormLabels.IntendedUse),
                        new EntryColumn("DeclarableComments", FormLabels.DeclarableComments),
                        };
                // PreviousLocation.Name and NewLocation.Name are dotted field names, read as
                // property paths into related location objects rather than plain fields.
                // ItemsDisplay appears under the NumberOfItems header, and it and the four
                // quantity columns match the Processing variant.
                case "2.a.(viii) Location Change":
                    // Table column headers.
                    return new EntryColumn[] 
                        {
                        new EntryColumn("WasteType", FormLabels.WasteType),
                        new EntryColumn("ItemsDisplay", FormLabels.NumberOfItems),
                        new EntryColumn("ConditionedForm", FormLabels.ConditionedForm),
                        new EntryColumn("QuantityPu", FormLabels.QuantityPu),
                        new EntryColumn("QuantityHEU", FormLabels.QuantityHEU),
                        new EntryColumn("QuantityU233", FormLabels.QuantityU233),
                        new EntryColumn("QuantityNpAm", FormLabels.QuantityNpAm),
                        new EntryColumn("PreviousLocation.Name", FormLabels.PreviousLocation),
                        new EntryColumn("NewLocation.Name", FormLabels.NewLocation),
                        new EntryColumn("DeclarableComments", FormLabels.DeclarableComments),
                        };
                // Shares its first seven columns with the Location Change variant. It then puts
                // ProcessingLocation.Name in place of the two location columns and adds start and
                // end dates in "yyyy-MMM-dd".
                case "2.a.(viii) Processing":
                    // Table column headers.
                    return new EntryColumn[] 
                        {
                        new EntryColumn("WasteType", FormLabels.WasteType),
                        new EntryColumn("ItemsDisplay", FormLabels.NumberOfItems),
                        new EntryColumn("ConditionedForm", FormLabels.ConditionedForm),
                        new EntryColumn("QuantityPu", FormLabels.QuantityPu),
                        new EntryColumn("QuantityHEU", FormLabels.QuantityHEU),
                        new EntryColumn("QuantityU233", FormLabels.QuantityU233),
                        new EntryColumn("QuantityNpAm", FormLabels.QuantityNpAm),
                        new EntryColumn("ProcessingLocation.Name", FormLabels.ProcessingLocation),
                        new EntryColumn("StartDate", "yyyy-MMM-dd", FormLabels.StartDate),
                        new EntryColumn("EndDate", "yyyy-MMM-dd", FormLabels.EndDate),
                        new EntryColumn("DeclarableComments", FormLabels.DeclarableComments),
                        };
                // The two ix sets differ only in their fourth and fifth columns: destination state
                // and export date here, country of origin and import date in (b).
                case "2.a.(ix)(a)":
                    return new EntryColumn[] 
                        {
                        new EntryColumn("AnnexII", FormLabels.AnnexIIParagraph), 
                        new EntryColumn("ItemIdentity", FormLabels.ItemIdentity),
                        new EntryColumn("Quantity", FormLabels.Quantity),
                        new EntryColumn("ExportDestinationState", FormLabels.ExportDestination),
                        new EntryColumn("ExportDate", "yyyy-MMM-dd", FormLabels.ExportDate),
                        new EntryColumn("DeclarableComments", FormLabels.DeclarableComments),
                        };
                // AnnexII, ItemIdentity and Quantity hold the same first three positions as in
                // (a).
                case "2.a.(ix)(b)":
                    return new EntryColumn[] 
                        {
                        new EntryColumn("AnnexII", FormLabels.AnnexIIParagraph), 
                        new EntryColumn("ItemIdentity", FormLabels.ItemIdentity),
                        new EntryColumn("Quantity", FormLabels.Quantity),
                        new EntryColumn("CountryOfOrigin", FormLabels.CountryOfOrigin),
                        new EntryColumn("ImportDate", "yyyy-MMM-dd", FormLabels.ImportDate),
                        new EntryColumn("DeclarableComments", FormLabels.DeclarableComments),
                        };
                // Reuses the REPORT_FuelCycleStages field from the 2.a.(i) set, followed by the
                // plan type and description.
                case "2.a.(x)":
                    return new EntryColumn[] 
                        {
                        new EntryColumn("REPORT_FuelCycleStages", FormLabels.FuelCycleStages),
                        new EntryColumn("PlanType", FormLabels.PlanType), 
                        new EntryColumn("PlanDescription", FormLabels.PlanDescription),
                        new EntryColumn("DeclarableComments", FormLabels.DeclarableComments),
                        };
                // Apart from the set shared with 2.b.(i), this is the only 2.b key. Like the other
                // location sets, it shows LocationName under the Location header.
                case "2.b.(ii)":
                    return new EntryColumn[] 
                        {
                        new EntryColumn("LocationName", FormLabels.Location), 
                        new EntryColumn("PhysicalFeatures", FormLabels.PhysicalFeatures),
                        new EntryColumn("DescriptionOfActivities", FormLabels.DescriptionOfActivities),
                        new EntryColumn("DeclarableComments", FormLabels.DeclarableComments),
                        };
                // Response and comments only; neither this set nor Note uses date or percent
                // formatting.
                case "2.c":
                    return new EntryColumn[] 
                        {
                        new EntryColumn("Response", FormLabels.Response), 
                        new EntryColumn("DeclarableComments", FormLabels.DeclarableComments),
                        };
                // "Note" is matched like an article key; its GeneralDescription field is shown
                // under the Note header.
                case "Note":
                    return new EntryColumn[] 
                        {
                        new EntryColumn("GeneralDescription", FormLabels.Note), 
                        new EntryColumn("DeclarableComments", FormLabels.DeclarableComments), 
                        };
                }
            }
        #endregion CreateColumns
        }
    }
