/*
 * Each method returns a new LookupStructure built from an ID, a display name, a key column, a
 * table type and an array of column names. Four tables also get a second name array: Annex II,
 * operation statuses, materials and chemical compositions. The ID is what pairs a structure with
 * the table of the same ID from ModelAPLookupFileTableFactory, and every structure here is
 * NonEditable. In each call the key argument repeats the first entry of the column array, so
 * changing the columns means changing the key as well.
 */
using Teltera.SG.ProtocolReporter3.Data.Common.Lookups;

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP.Lookups
{
    /// <summary>
    /// Creates the structures of the Model AP lookup tables, with the IDs and columns the template
    /// queries. The first column of each table is its primary key.
    /// </summary>
    public abstract class ModelAPLookupStructureFactory : LookupStructureFactory
    {
        /// <summary>
        /// These are the public entry points for the three fuel-cycle sections; each passes its own
        /// ID and display name to the private CreateFuelCycleStages.
        /// </summary>
        public static LookupStructure CreateFuelCycleStages2a1()
        {
            return CreateFuelCycleStages("Model FuelCycleStages2a1", "Fuel Cycle Stages 2.a.(i)");
        }

        public static LookupStructure CreateFuelCycleStages2a10()
        {
            return CreateFuelCycleStages("Model FuelCycleStages2a10", "Fuel Cycle Stages 2.a.(x)");
        }

        public static LookupStructure CreateFuelCycleStages2b1()
        {
            return CreateFuelCycleStages("Model FuelCycleStages2b1", "Fuel Cycle Stages 2.b.(i)");
        }

        /// <summary>
        /// All three fuel-cycle tables share this method, so the key FuelCycleStage and the columns
        /// FuelCycleStage, DisplayText and Tooltip change for all of them at once.
        /// </summary>
        private static LookupStructure CreateFuelCycleStages(string id, string displayName)
        {
            return new LookupStructure(id, displayName, "FuelCycleStage", LookupTableType.NonEditable,
                new[] { "FuelCycleStage", "DisplayText", "Tooltip" });
        }

        public static LookupStructure CreateUnitOfQuantityNuclearMaterial()
        {
            return new LookupStructure("Model UnitOfQuantityNuclearMaterial", "Units of Quantity (Nuclear Material)", "Unit", LookupTableType.NonEditable,
                new[] { "Unit" });
        }

        public static LookupStructure CreateAnnexI()
        {
            return new LookupStructure("Model AnnexI", "Annex I", "Value", LookupTableType.NonEditable,
                new[] { "Value", "Description", "GroupID" });
        }

        /// <summary>
        /// Annex II is the only structure with a Parent column, and its second array holds
        /// Disabled.
        /// </summary>
        public static LookupStructure CreateAnnexII()
        {
            return new LookupStructure("Model AnnexII", "Annex II", "Value", LookupTableType.NonEditable,
                new[] { "Value", "Description", "Parent", "GroupID" },
                new[] { "Disabled" });
        }

        public static LookupStructure CreateMinePlantOperations()
        {
            return new LookupStructure("Model MinePlantOperations", "Mine/Plant Operations", "Value", LookupTableType.NonEditable,
                new[] { "Value", "OperationTypes", "MaterialType" });
        }

        public static LookupStructure CreateStateTotalOperations()
        {
            return new LookupStructure("Model StateTotalOperations", "State Total Operations", "Value", LookupTableType.NonEditable,
                new[] { "Value", "OperationType", "MaterialType" });
        }

        public static LookupStructure CreateOperationStatuses()
        {
            return new LookupStructure("Model OperationStatuses", "Operation Statuses", "Value", LookupTableType.NonEditable,
                new[] { "Value" },
                new[] { "Operating" });
        }

        public static LookupStructure CreateIntendedUseCodes()
        {
            return new LookupStructure("Model IntendedUseCodes", "Intended Use Codes", "Value", LookupTableType.NonEditable,
                new[] { "Value", "Description" });
        }

        /// <summary>
        /// This table has the same columns as the plain intended-use table; only the ID and the
        /// display name tell the two apart.
        /// </summary>
        public static LookupStructure CreateIntendedUseCodesExemptions()
        {
            return new LookupStructure("Model IntendedUseCodes-Exemptions", "Intended Use Codes (Exemptions)", "Value", LookupTableType.NonEditable,
                new[] { "Value", "Description" });
        }

        public static LookupStructure CreateExemptions()
        {
            return new LookupStructure("Model Exemptions", "Exemptions", "Exemption", LookupTableType.NonEditable,
                new[] { "Exemption" });
        }

        /// <summary>
        /// Materials is keyed by Code, not Value, and its second array holds IsUranium.
        /// </summary>
        public static LookupStructure CreateMaterials()
        {
            return new LookupStructure("Model Materials", "Materials", "Code", LookupTableType.NonEditable,
                new[] { "Code", "Description" },
                new[] { "IsUranium" });
        }

        /// <summary>
        /// MaterialType is the key here, while in mine/plant operations, state total operations and
        /// chemical compositions it is an ordinary column.
        /// </summary>
        public static LookupStructure CreateMaterialDeclarability()
        {
            return new LookupStructure("Model MaterialDeclarability", "Material Declarability", "MaterialType", LookupTableType.NonEditable,
                new[] { "MaterialType", "SourceMaterialThreshold" });
        }

        public static LookupStructure CreateChemicalCompositions()
        {
            return new LookupStructure("Model ChemicalCompositions", "Chemical Compositions", "Value", LookupTableType.NonEditable,
                new[] { "Value", "MaterialType" },
                new[] { "IsOther" });
        }

        public static LookupStructure CreateUnitOfQuantityManufacturing()
        {
            return new LookupStructure("Model UnitOfQuantityManufacturing", "Units of Quantity (Manufacturing)", "Unit", LookupTableType.NonEditable,
                new[] { "Unit" });
        }

        public static LookupStructure CreateUnitOfArea()
        {
            return new LookupStructure("Model UnitOfArea", "Units of Area", "Unit", LookupTableType.NonEditable,
                new[] { "Unit" });
        }

        /// <summary>
        /// Its two columns, Value and Index, fit the two-string rows that
        /// ModelAPLookupFileTableFactory.CreateDeclarationType fills, such as the name
        /// NewInformation with "0".
        /// </summary>
        public static LookupStructure CreateDeclarationTypes()
        {
            return new LookupStructure("Model DeclarationType", "Declaration Types", "Value", LookupTableType.NonEditable,
                new[] { "Value", "Index" });
        }
    }
}
