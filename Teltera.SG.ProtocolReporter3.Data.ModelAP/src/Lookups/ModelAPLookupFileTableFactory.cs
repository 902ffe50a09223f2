/*
 * Each public method hands a fixed table ID and a row list to a creator inherited from
 * LookupFileTableFactory, and returns what that creator builds. Each ID matches, character for
 * character, the ID that ModelAPLookupStructureFactory gives the matching structure, so renaming
 * an ID here means renaming it there too. The tuple type of each list sets how many strings one
 * row carries. Every list is empty except the one for declaration types.
 */
using System;
using System.Collections.Generic;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Lookups;

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP.Lookups
{
    /// <summary>
    /// Creates the default lookup file tables of the template, one per structure of
    /// ModelAPLookupStructureFactory except site names. The template ships no list contents; the
    /// tables are filled from the lookup files. Only the declaration types, whose Index column the
    /// legacy import maps onto PR3DeclarationType, have rows.
    /// </summary>
    public abstract class ModelAPLookupFileTableFactory : LookupFileTableFactory
    {
        /// <summary>
        /// The three fuel-cycle-stage tables share one creator and differ only in their ID suffix:
        /// 2a1, 2a10 and 2b1.
        /// </summary>
        public static LookupFileTable CreateFuelCycleStages2a1()
        {
            return CreateFuelCycleStage("Model FuelCycleStages2a1", new List<Tuple<string, string>>());
        }

        public static LookupFileTable CreateFuelCycleStages2a10()
        {
            return CreateFuelCycleStage("Model FuelCycleStages2a10", new List<Tuple<string, string>>());
        }

        public static LookupFileTable CreateFuelCycleStages2b1()
        {
            return CreateFuelCycleStage("Model FuelCycleStages2b1", new List<Tuple<string, string>>());
        }

        /// <summary>
        /// Single-string tuples go with the tables whose structure has exactly one column: both
        /// quantity-unit tables, area units and exemptions.
        /// </summary>
        public static LookupFileTable CreateUnitOfQuantityNuclearMaterial()
        {
            return CreateUnitOfQuantityNuclearMaterial("Model UnitOfQuantityNuclearMaterial", new List<Tuple<string>>());
        }

        public static LookupFileTable CreateAnnexI()
        {
            return CreateAnnexI("Model AnnexI", new List<Tuple<string, string>>());
        }

        public static LookupFileTable CreateAnnexII()
        {
            return CreateAnnexII("Model AnnexII", new List<Tuple<string, string, string>>());
        }

        public static LookupFileTable CreateMinePlantOperations()
        {
            return CreateMinePlantOperations("Model MinePlantOperations", new List<Tuple<string, string, string>>());
        }

        public static LookupFileTable CreateStateTotalOperations()
        {
            return CreateStateTotalOperations("Model StateTotalOperations", new List<Tuple<string, string, string>>());
        }

        public static LookupFileTable CreateOperationStatuses()
        {
            return CreateOperationStatuses("Model OperationStatuses", new List<Tuple<string, string>>());
        }

        public static LookupFileTable CreateIntendedUseCodes()
        {
            return CreateIntendedUseCodes("Model IntendedUseCodes", new List<Tuple<string, string>>());
        }

        public static LookupFileTable CreateIntendedUseCodesExemptions()
        {
            // The hyphen is part of the ID and must stay identical to the structure ID "Model
            // IntendedUseCodes-Exemptions".
            return CreateIntendedUseCodesExemptions("Model IntendedUseCodes-Exemptions", new List<Tuple<string, string>>());
        }

        public static LookupFileTable CreateExemptions()
        {
            return CreateExemptions("Model Exemptions", new List<Tuple<string>>());
        }

        public static LookupFileTable CreateMaterials()
        {
            return CreateMaterials("Model Materials", new List<Tuple<string, string, string>>());
        }

        public static LookupFileTable CreateMaterialDeclarability()
        {
            return CreateMaterialDeclarability("Model MaterialDeclarability", new List<Tuple<string, string>>());
        }

        public static LookupFileTable CreateChemicalCompositions()
        {
            return CreateChemicalCompositions("Model ChemicalCompositions", new List<Tuple<string, string, string>>());
        }

        public static LookupFileTable CreateUnitOfQuantityManufacturing()
        {
            return CreateUnitOfQuantityManufacturing("Model UnitOfQuantityManufacturing", new List<Tuple<string>>());
        }

        public static LookupFileTable CreateUnitOfArea()
        {
            return CreateUnitOfArea("Model UnitOfArea", new List<Tuple<string>>());
        }

        /// <summary>
        /// The method name has no trailing s, unlike
        /// ModelAPLookupStructureFactory.CreateDeclarationTypes, yet both use the ID "Model
        /// DeclarationType".
        /// </summary>
        public static LookupFileTable CreateDeclarationType()
        {
            // Each row pairs the name of an enum member with its index, for example NoChange with
            // "1". The first item comes from ToString, so renaming a PR3DeclarationType member
            // changes the stored text while the index stays the number the legacy import maps.
            return CreateDeclarationType("Model DeclarationType", new List<Tuple<string, string>>
            {
                Tuple.Create(PR3DeclarationType.NewInformation.ToString(), "0"),
                Tuple.Create(PR3DeclarationType.NoChange.ToString(), "1"),
                Tuple.Create(PR3DeclarationType.NothingToDeclare.ToString(), "2")
            });
        }
    }
}
