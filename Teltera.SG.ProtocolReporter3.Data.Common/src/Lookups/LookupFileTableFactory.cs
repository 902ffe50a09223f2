/*
 * Turns lists of string tuples into LookupFileTable objects, one method per lookup kind. Every
 * method follows the same path: it walks the input list in order, builds one Dictionary row per
 * tuple under that kind's fixed column keys, and returns the rows together with the caller's id.
 * Some kinds also add constant columns that do not come from the input. No state is shared between
 * calls, so the methods can be called in any order and each returns a new table.
 */
using System;
using System.Collections.Generic;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Lookups
{
    /// <summary>
    /// Declared abstract and holds only static methods, so it is never instantiated and callers
    /// invoke the factory methods on the type itself.
    /// </summary>
    public abstract class LookupFileTableFactory
    {
        /// <summary>
        /// Builds the fuel cycle stage table, where Item1 is the stage and Item2 its tooltip.
        /// </summary>
        public static LookupFileTable CreateFuelCycleStage(string id, List<Tuple<string, string>> list)
        {
            // Rows are appended in input order and nothing is deduplicated, so two equal tuples
            // become two equal rows; an empty list yields a table with an empty, non-null
            // LookupData.
            var lookupData = new List<Dictionary<string, string>>();
            // A null list throws NullReferenceException at the foreach, and a null element throws
            // when Item1 is read; null Item values are stored as null dictionary values without
            // error.
            foreach (var item in list)
            {
                // Item1 fills both FuelCycleStage and DisplayText, so the displayed text always
                // equals the stored key; only the tooltip comes from Item2.
                var row = new Dictionary<string, string>
                {
                    { "FuelCycleStage", item.Item1 },
                    { "DisplayText", item.Item1 },
                    { "Tooltip", item.Item2 }
                };
                lookupData.Add(row);
            }

            // The id is stored as given, with no check for null or for uniqueness against other
            // tables.
            return new LookupFileTable { ID = id, LookupData = lookupData };
        }

        /// <summary>
        /// One-column table: each single-element tuple becomes a row with only a "Unit" key.
        /// </summary>
        public static LookupFileTable CreateUnitOfQuantityNuclearMaterial(string id, List<Tuple<string>> list)
        {
            var lookupData = new List<Dictionary<string, string>>();
            foreach (var item in list)
            {
                var row = new Dictionary<string, string>
                {
                    { "Unit", item.Item1 }
                };
                lookupData.Add(row);
            }

            return new LookupFileTable { ID = id, LookupData = lookupData };
        }

        /// <summary>
        /// Every row is tagged with the constant GroupID "AP Annex I", which the caller cannot
        /// change; for example ("a","b") becomes Value=a, Description=b, GroupID=AP Annex I.
        /// </summary>
        public static LookupFileTable CreateAnnexI(string id, List<Tuple<string, string>> list)
        {
            var lookupData = new List<Dictionary<string, string>>();
            foreach (var item in list)
            {
                var row = new Dictionary<string, string>
                {
                    { "Value", item.Item1 },
                    { "Description", item.Item2 },
                    { "GroupID", "AP Annex I"}
                };
                lookupData.Add(row);
            }

            return new LookupFileTable { ID = id, LookupData = lookupData };
        }

        /// <summary>
        /// Item3 goes to "Parent" as given, with no check that it matches another row's Value;
        /// every row also gets GroupID "AP Annex II" and the string "False" under "Disabled", not a
        /// bool.
        /// </summary>
        public static LookupFileTable CreateAnnexII(string id, List<Tuple<string, string, string>> list)
        {
            var lookupData = new List<Dictionary<string, string>>();
            foreach (var item in list)
            {
                var row = new Dictionary<string, string>
                {
                    { "Value", item.Item1 },
                    { "Description", item.Item2 },
                    { "Parent", item.Item3 },
                    { "GroupID", "AP Annex II"},
                    { "Disabled", "False"}
                };
                lookupData.Add(row);
            }

            return new LookupFileTable { ID = id, LookupData = lookupData };
        }

        /// <summary>
        /// The second column key is the plural "OperationTypes", while CreateStateTotalOperations
        /// uses the singular "OperationType", so code that reads these rows must use the exact key
        /// of each table.
        /// </summary>
        public static LookupFileTable CreateMinePlantOperations(string id, List<Tuple<string, string, string>> list)
        {
            var lookupData = new List<Dictionary<string, string>>();
            foreach (var item in list)
            {
                var row = new Dictionary<string, string>
                {
                    { "Value", item.Item1 },
                    { "OperationTypes", item.Item2 },
                    { "MaterialType", item.Item3 }
                };
                lookupData.Add(row);
            }

            return new LookupFileTable { ID = id, LookupData = lookupData };
        }

        /// <summary>
        /// Same three-column shape as the mine and plant table, but with the singular
        /// "OperationType" key.
        /// </summary>
        public static LookupFileTable CreateStateTotalOperations(string id, List<Tuple<string, string, string>> list)
        {
            var lookupData = new List<Dictionary<string, string>>();
            foreach (var item in list)
            {
                var row = new Dictionary<string, string>
                {
                    { "Value", item.Item1 },
                    { "OperationType", item.Item2 },
                    { "MaterialType", item.Item3 }
                };
                lookupData.Add(row);
            }

            return new LookupFileTable { ID = id, LookupData = lookupData };
        }

        /// <summary>
        /// The "Operating" column holds Item2 as raw text; it is not parsed or checked here.
        /// </summary>
        public static LookupFileTable CreateOperationStatuses(string id, List<Tuple<string, string>> list)
        {
            var lookupData = new List<Dictionary<string, string>>();
            foreach (var item in list)
            {
                var row = new Dictionary<string, string>
                {
                    { "Value", item.Item1 },
                    { "Operating", item.Item2 }
                };
                lookupData.Add(row);
            }

            return new LookupFileTable { ID = id, LookupData = lookupData };
        }

        /// <summary>
        /// Produces Value/Description rows; CreateIntendedUseCodesExemptions builds the same shape,
        /// and the two tables are told apart only by the id passed in.
        /// </summary>
        public static LookupFileTable CreateIntendedUseCodes(string id, List<Tuple<string, string>> list)
        {
            var lookupData = new List<Dictionary<string, string>>();
            foreach (var item in list)
            {
                var row = new Dictionary<string, string>
                {
                    { "Value", item.Item1 },
                    { "Description", item.Item2 }
                };
                lookupData.Add(row);
            }

            return new LookupFileTable { ID = id, LookupData = lookupData };
        }

        /// <summary>
        /// Same row layout as CreateIntendedUseCodes; only the id and the source list differ.
        /// </summary>
        public static LookupFileTable CreateIntendedUseCodesExemptions(string id, List<Tuple<string, string>> list)
        {
            var lookupData = new List<Dictionary<string, string>>();
            foreach (var item in list)
            {
                var row = new Dictionary<string, string>
                {
                    { "Value", item.Item1 },
                    { "Description", item.Item2 }
                };
                lookupData.Add(row);
            }

            return new LookupFileTable { ID = id, LookupData = lookupData };
        }

        /// <summary>
        /// Item1 is stored under "TELTERACode" and Item2 under "Name".
        /// </summary>
        public static LookupFileTable CreateStates(string id, List<Tuple<string, string>> list)
        {
            var lookupData = new List<Dictionary<string, string>>();
            foreach (var item in list)
            {
                var row = new Dictionary<string, string>
                {
                    { "TELTERACode", item.Item1 },
                    { "Name", item.Item2 }
                };
                lookupData.Add(row);
            }

            return new LookupFileTable { ID = id, LookupData = lookupData };
        }

        /// <summary>
        /// One-column table keyed "Exemption".
        /// </summary>
        public static LookupFileTable CreateExemptions(string id, List<Tuple<string>> list)
        {
            var lookupData = new List<Dictionary<string, string>>();
            foreach (var item in list)
            {
                var row = new Dictionary<string, string>
                {
                    { "Exemption", item.Item1 }
                };
                lookupData.Add(row);
            }

            return new LookupFileTable { ID = id, LookupData = lookupData };
        }

        /// <summary>
        /// "IsUranium" holds Item3 as text, so any string the caller passes is stored unchanged.
        /// </summary>
        public static LookupFileTable CreateMaterials(string id, List<Tuple<string, string, string>> list)
        {
            var lookupData = new List<Dictionary<string, string>>();
            foreach (var item in list)
            {
                var row = new Dictionary<string, string>
                {
                    { "Code", item.Item1 },
                    { "Description", item.Item2 },
                    { "IsUranium", item.Item3 }
                };
                lookupData.Add(row);
            }

            return new LookupFileTable { ID = id, LookupData = lookupData };
        }

        /// <summary>
        /// The threshold is kept as a string under "SourceMaterialThreshold"; no numeric conversion
        /// happens here.
        /// </summary>
        public static LookupFileTable CreateMaterialDeclarability(string id, List<Tuple<string, string>> list)
        {
            var lookupData = new List<Dictionary<string, string>>();
            foreach (var item in list)
            {
                var row = new Dictionary<string, string>
                {
                    { "MaterialType", item.Item1 },
                    { "SourceMaterialThreshold", item.Item2 }
                };
                lookupData.Add(row);
            }

            return new LookupFileTable { ID = id, LookupData = lookupData };
        }

        /// <summary>
        /// "IsOther" is stored as the caller's string, like IsUranium in the materials table.
        /// </summary>
        public static LookupFileTable CreateChemicalCompositions(string id, List<Tuple<string, string, string>> list)
        {
            var lookupData = new List<Dictionary<string, string>>();
            foreach (var item in list)
            {
                var row = new Dictionary<string, string>
                {
                    { "Value", item.Item1 },
                    { "MaterialType", item.Item2 },
                    { "IsOther", item.Item3 }
                };
                lookupData.Add(row);
            }

            return new LookupFileTable { ID = id, LookupData = lookupData };
        }
        
        /// <summary>
        /// Same single "Unit" column as the nuclear material units table, but built from a separate
        /// list.
        /// </summary>
        public static LookupFileTable CreateUnitOfQuantityManufacturing(string id, List<Tuple<string>> list)
        {
            var lookupData = new List<Dictionary<string, string>>();
            foreach (var item in list)
            {
                var row = new Dictionary<string, string>
                {
                    { "Unit", item.Item1 }
                };
                lookupData.Add(row);
            }

            return new LookupFileTable { ID = id, LookupData = lookupData };
        }

        /// <summary>
        /// Area units also use the "Unit" key, so rows look identical to the quantity unit tables
        /// and only the id separates them.
        /// </summary>
        public static LookupFileTable CreateUnitOfArea(string id, List<Tuple<string>> list)
        {
            var lookupData = new List<Dictionary<string, string>>();
            foreach (var item in list)
            {
                var row = new Dictionary<string, string>
                {
                    { "Unit", item.Item1 }
                };
                lookupData.Add(row);
            }

            return new LookupFileTable { ID = id, LookupData = lookupData };
        }

        /// <summary>
        /// "Index" is stored as text and does not change row order; rows stay in input order
        /// whatever their Index values.
        /// </summary>
        public static LookupFileTable CreateDeclarationType(string id, List<Tuple<string, string>> list)
        {
            var lookupData = new List<Dictionary<string, string>>();
            foreach (var item in list)
            {
                var row = new Dictionary<string, string>
                {
                    { "Value", item.Item1 },
                    { "Index", item.Item2 }
                };
                lookupData.Add(row);
            }

            return new LookupFileTable { ID = id, LookupData = lookupData };
        }
    }
}
