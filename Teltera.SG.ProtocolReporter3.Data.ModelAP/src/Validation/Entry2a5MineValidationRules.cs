/*
 * Checks declaration entries for mine and plant records and for state production totals, recording
 * each finding on a shared ValidationContext with a field name, a severity and a message. The
 * per-entry rule sets test required fields, a location collection, reference and attachment
 * presence, capacity and production against the operating flag of the status, and lookup
 * membership. A declaration-level pass turns the operations used by mine/plant entries and by
 * state-total entries into material-and-operation pairs read from lookup rows. It then reports, as
 * one error, every mine/plant pair that has no matching state-total pair.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Teltera.SG.ProtocolReporter3.Data.Common.Validation;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.ModelAP.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.ModelAP.Controls;
using Teltera.SG.ProtocolReporter3.Data.Common.Lookups;
using System.Collections;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP.Validation
{
    public static class Entry2a5MinePlantValidationRules
    {
        /// <summary>
        /// Runs every rule in a fixed sequence for one Entry2a5MinePlant and never returns early,
        /// so one entry can collect several results for the same field, such as a blank Error and a
        /// lookup Warning on Operation.
        /// </summary>
        public static void ExecuteRuleSet(Entry2a5MinePlant entry, ValidationContext ctx)
        {
            // Identifier, operation and status are each checked for content at Error severity; the
            // lookup checks at the end test the same three fields again at Warning severity.
            ctx.ValidateStringNotEmpty(
                entry.MinePlantIdentifier, "MinePlantIdentifier",
                ValidationMessageType.Error,
                ModelAPValidationMessages.MinePlantIdentifierIsBlank);

            ctx.ValidateStringNotEmpty(
                entry.Operation, "Operation",
                ValidationMessageType.Error,
                ModelAPValidationMessages.OperationIsBlank);

            ctx.ValidateStringNotEmpty(
                entry.OperationStatus, "OperationStatus",
                ValidationMessageType.Error,
                ModelAPValidationMessages.OperationStatusIsBlank);

            // Capacity counts as present only when both the wrapper object and its inner nullable
            // value are set; a wrapper holding no value fails the same way as a missing wrapper.
            ctx.ValidateConditionIsTrue(
                entry.EstimatedAnnualCapacity != null && entry.EstimatedAnnualCapacity.Value.HasValue,
                "EstimatedAnnualCapacity",
                ValidationMessageType.Error,
                ModelAPValidationMessages.EstimatedAnnualCapacityIsBlank
                );

            // Each location goes through the GPS rule set, with its IsEmpty predicate passed
            // alongside; the Warning pairs with the per-location blank message and the Error with
            // the whole-collection blank message.
            ctx.ValidateCollection<PR3Location>(
                entry.Locations, GpsLocationValidationRules.ExecuteRuleSet, GpsLocationValidationRules.IsEmpty,
                "Locations",
                FormLabels.Location, ValidationMessageType.Warning, ValidationMessages.LocationIsBlank,
                ValidationMessageType.Error, ValidationMessages.LocationsIsBlank
                );

            // True when at least one non-null location has a non-blank FacilityLofCode; null items
            // in the list are skipped rather than dereferenced.
            bool attemptedFacilityLofCodeAutofill = entry.Locations != null
                && entry.Locations.Any(l => l != null && !string.IsNullOrWhiteSpace(l.FacilityLofCode));
            // Only references of type ExternalDocument count here.
            bool hasReference = entry.References != null
                && entry.References.Any(r => r.ReferenceType == PR3ReferenceType.Related);
            // The reference rule runs only when a LOF code is present and a data reader is
            // available. Inside, the && short-circuits, so HasReferenceOfType is queried only when
            // an ExternalDocument reference exists, and the declaration number passed is null when
            // there is no containing declaration.
            if (attemptedFacilityLofCodeAutofill && ctx.DataReader != null)
            {
                //Reference requirement for LOF autofill
                if (!(hasReference && ctx.DataReader.HasReferenceOfType(entry.References, "ModelAP",
                    "2.a.(iii)", ctx.ContainingDeclaration?.DeclarationNumber, entry.State, entry.StateCode)))
                {
                    // The warning is recorded against the References field, not against Locations
                    // where the LOF code sits.
                    ctx.AddResult("References", ValidationMessageType.Warning, ModelAPValidationMessages.Entry2a5FLOFCodeMustHaveReference);
                }
            }

            //Operation/Status/Capacity check
            bool? notoperating = ValidationHelpers.HasLookupRow("Model OperationStatuses", new Dictionary<string, object>(){
            { "Value", entry.OperationStatus},
            {"Operating", false }});
            // Both queries match the status against the same lookup with opposite Operating flags.
            // A null result, or a status found in neither form, leaves both flags unset, so
            // neither capacity block below runs.
            bool? operating = ValidationHelpers.HasLookupRow("Model OperationStatuses", new Dictionary<string, object>(){
            { "Value", entry.OperationStatus},
            {"Operating", true }});

            // For a status marked not operating, any capacity or production above zero draws a
            // Warning, while a blank value or zero passes; for example, capacity 0 with production
            // 5 gives only the production warning.
            if (notoperating.HasValue && notoperating.Value)
            {
                ctx.ValidateConditionIsFalse(entry.EstimatedAnnualCapacity != null && entry.EstimatedAnnualCapacity.Value.HasValue
                && entry.EstimatedAnnualCapacity.Value > 0,
                    "EstimatedAnnualCapacity",
                    ValidationMessageType.Warning,
                    ModelAPValidationMessages.NonoperatingEstimatedAnnualCapacityIsGreaterThanZero
                    );
                ctx.ValidateConditionIsFalse(entry.ActualCurrentYearProduction != null && entry.ActualCurrentYearProduction.Value.HasValue
                && entry.ActualCurrentYearProduction.Value > 0,
                    "ActualCurrentYearProduction",
                    ValidationMessageType.Warning,
                    ModelAPValidationMessages.NonoperatingActualProductionIsGreaterThanZero
                    );
            }
            // For a status marked operating, the test flips to exactly zero: capacity 0 warns,
            // while a blank capacity passes here and is caught only by the required-capacity Error
            // above.
            if (operating.HasValue && operating.Value)
            {
                ctx.ValidateConditionIsFalse(entry.EstimatedAnnualCapacity != null && entry.EstimatedAnnualCapacity.Value.HasValue
                    && entry.EstimatedAnnualCapacity.Value == 0,
                    "EstimatedAnnualCapacity",
                    ValidationMessageType.Warning,
                    ModelAPValidationMessages.OperatingEstimatedCapacityIsZero
                    );
                ctx.ValidateConditionIsFalse(entry.ActualCurrentYearProduction != null && entry.ActualCurrentYearProduction.Value.HasValue
                    && entry.ActualCurrentYearProduction.Value == 0,
                    "ActualCurrentYearProduction",
                    ValidationMessageType.Warning,
                    ModelAPValidationMessages.OperatingAnnualProductionIsZero
                    );
            }

            //Quick hack to start looking at the actual Production requirement
            if (!string.IsNullOrWhiteSpace(entry.MinePlantIdentifier))
            {
                // The requirement comes from a MinePlant lookup row that matches the identifier
                // and has RequiresActualProduction set to true; the whole check is skipped when
                // the identifier is blank.
                var require = ValidationHelpers.HasLookupRow("MinePlant", new Dictionary<string, object>(){
                    {"MinePlantName",entry.MinePlantIdentifier},
                    {"RequiresActualProduction",true}});
                // A null lookup result counts as not required.
                bool hasValue = require.HasValue && require.Value;
                // Passes when production is not required; when it is required, both the wrapper
                // and its value must be set, or an Error is recorded.
                ctx.ValidateConditionIsTrue(!hasValue || (entry.ActualCurrentYearProduction != null && entry.ActualCurrentYearProduction.Value != null),
                    "ActualCurrentYearProduction", ValidationMessageType.Error, ModelAPValidationMessages.ActualProductionIsBlank);
            }

            //The 2a5 list is empty it the DocReference properties on the entry and the declaration ancestor
            if (ctx.ContainingDeclaration == null)
                ctx.ValidateConditionIsFalse(entry.DocumentReferences == null || entry.DocumentReferences.Count == 0,
                    "DocumentReferences", ValidationMessageType.Info, ModelAPValidationMessages.Attachments2a5AreEmptyEntryOnly);
            else
                ctx.ValidateConditionIsFalse(
                    (entry.DocumentReferences == null || entry.DocumentReferences.Count == 0) &&
                    (ctx.ContainingDeclaration.DocumentReferences == null || ctx.ContainingDeclaration.DocumentReferences.Count == 0),
                    "DocumentReferences", ValidationMessageType.Info, ModelAPValidationMessages.Attachments2a5AreEmptyDeclarationIncluded);


            //lookup tests

            ctx.ValidateLookupKey(entry.Operation, "Operation", "Model MinePlantOperations",
                ValidationMessageType.Warning,
                ModelAPValidationMessages.OperationNotFoundInLookup);

            ctx.ValidateLookupKey(entry.OperationStatus, "OperationStatus", "Model OperationStatuses",
                ValidationMessageType.Warning,
                ModelAPValidationMessages.OperationStatusNotFoundInLookup);

            // The identifier is checked against the same MinePlant lookup that drives the
            // actual-production requirement above.
            ctx.ValidateLookupKey(entry.MinePlantIdentifier, "MinePlantIdentifier", "MinePlant",
                ValidationMessageType.Warning,
                ModelAPValidationMessages.MinePlantNameNotInLookup);
        }
    }

    public static class Entry2a5StateTotalValidationRules
    {
        /// <summary>
        /// State totals need only an operation and an actual production value; capacity, locations
        /// and status are not checked for them.
        /// </summary>
        public static void ExecuteRuleSet(Entry2a5StateTotal entry, ValidationContext ctx)
        {
            ctx.ValidateStringNotEmpty(
                entry.Operation, "Operation",
                ValidationMessageType.Error,
                ModelAPValidationMessages.OperationIsBlank);

            // Uses the same two-level presence test as capacity: the wrapper and its inner value
            // must both be set.
            ctx.ValidateConditionIsTrue(
                entry.ActualCurrentYearProduction != null && entry.ActualCurrentYearProduction.Value.HasValue,
                "ActualCurrentYearProduction",
                ValidationMessageType.Error,
                ModelAPValidationMessages.ActualProductionStateIsBlank);

            ctx.ValidateLookupKey(entry.Operation, "Operation", "Model StateTotalOperations",
                ValidationMessageType.Warning,
                ModelAPValidationMessages.OperationNotFoundInLookup);
        }

        /// <summary>
        /// Works at declaration level and calls OfType on dec.Entries directly, so Entries must be
        /// non-null here. It builds one pair set for each side and then compares them.
        /// </summary>
        public static void ValidateMatchedOperationTypes(PR3Declaration dec, ValidationContext ctx)
        {
            // Distinct uses exact string comparison, so operations that differ only in case are
            // looked up separately; duplicate pairs are removed case-insensitively below.
            var entryOps = dec.Entries.OfType<Entry2a5MinePlant>().Select(ent => ent.Operation).Distinct();

            var totOps = dec.Entries.OfType<Entry2a5StateTotal>().Select(ent => ent.Operation).Distinct();

            //Get valid material and operation combination items      
            List<MaterialAndOperation> entryCombinations = new List<MaterialAndOperation>();
            List<MaterialAndOperation> stCombinations = new List<MaterialAndOperation>();

            foreach (var entryOp in entryOps)
            {

                // One mine/plant operation row can list several operation types, so it yields a
                // list of pairs that all share the row's MaterialType; null comes back when the
                // row is missing or lacks either column value.
                var rows = MaterialAndOperation.FromMinePlantOperationRow(
                    LookupHelpers.GetRowByQuery("Model MinePlantOperations", new Dictionary<string, object>()
                    {
                        {"Value", entryOp}
                    }));

                if (rows != null)
                {
                    foreach (var combo in rows)
                    {
                        // A pair is added only if no existing pair has the same material and
                        // operation, ignoring case.
                        if (combo != null &&
                            !entryCombinations.Any(x => x.Material.ToLower() == combo.Material.ToLower() && x.Operation.ToLower() == combo.Operation.ToLower()))
                            entryCombinations.Add(combo);
                    }
                }
            }
            foreach (var stOp in totOps)
            {
                var row = LookupHelpers.GetRowByQuery("Model StateTotalOperations", new Dictionary<string, object>()
                    {
                        {"Value", stOp}
                    });
                // A state-total row yields at most one pair, built from its MaterialType and
                // OperationType columns.
                MaterialAndOperation combo = MaterialAndOperation.FromStateTotalOperation(row);
                if (combo != null &&
                    !stCombinations.Any(x => x.Material.ToLower() == combo.Material.ToLower() && x.Operation.ToLower() == combo.Operation.ToLower()))
                    stCombinations.Add(combo);
            }

            // Check that every combination in entryCombinations exists in stCombinations.
            // Any combination found in entryCombinations that doesn't exist in stCombinations
            // is a problem, and should be flagged by a validation rule

            var lostCombos = entryCombinations.Where(x =>
                !stCombinations.Any(y => x.Material.ToLower() == y.Material.ToLower() && x.Operation.ToLower() == y.Operation.ToLower()));

            // Each unmatched pair is rendered as material, a space, then operation; for example,
            // missing pairs (M, A) and (M, B) appear as "M A, M B" in the message.
            var lostOps = lostCombos.Select(x => string.Format("{0} {1}", x.Material, x.Operation));

            // lostCombos is a deferred query, enumerated both here for Any and again for the
            // joined text. A declaration with no mine/plant pairs has nothing to lose and so gets
            // no error.
            ctx.ValidateConditionIsFalse(lostCombos.Any(), "Entries", ValidationMessageType.Error, string.Format(ModelAPValidationMessages.Unmatched2a5Operations, string.Join(", ", lostOps.ToArray())));

        }

        /// <summary>
        /// Holds one material type with one operation type; callers compare instances field by
        /// field, ignoring case, rather than through Equals.
        /// </summary>
        private class MaterialAndOperation
        {
            public string Material;
            public string Operation;

            /// <summary>
            /// Column names read from the lookup DataRows: mine/plant rows carry a list in
            /// OperationTypes, while state-total rows carry a single OperationType.
            /// </summary>
            private const string MATERIAL_TYPE = "MaterialType";
            private const string OPERATION_TYPE = "OperationType";
            private const string OPERATION_TYPES = "OperationTypes";

            public static MaterialAndOperation FromStateTotalOperation(DataRow dr)
            {
                if (dr == null)
                    return null;
                // A missing column, or a DBNull or non-string cell, gives null through the as
                // cast, and the blank test below turns that into a null result.
                var material = dr.Table.Columns.Contains(MATERIAL_TYPE) ? dr[MATERIAL_TYPE] as string : null;
                var operation = dr.Table.Columns.Contains(OPERATION_TYPE) ? dr[OPERATION_TYPE] as string : null;
                if (string.IsNullOrWhiteSpace(material) || string.IsNullOrWhiteSpace(operation))
                    return null;

                return new MaterialAndOperation()
                {
                    Operation = operation,
                    Material = material
                };
            }

            public static IEnumerable<MaterialAndOperation> FromMinePlantOperationRow(DataRow dr)
            {
                if (dr == null)
                    return null;
                var material = dr.Table.Columns.Contains(MATERIAL_TYPE) ? dr[MATERIAL_TYPE] as string : null;
                var operationTypes = dr.Table.Columns.Contains(OPERATION_TYPES) ? dr[OPERATION_TYPES] as string : null;

                if (string.IsNullOrWhiteSpace(material) || string.IsNullOrWhiteSpace(operationTypes))
                    return null;
                if (operationTypes == null)
                    return null;
                // Both commas and semicolons separate entries. For "A; B, " the split gives "A", "
                // B" and " "; the blank piece is dropped and the rest trimmed, giving two pairs
                // with the same material.
                string[] operations = operationTypes.Split(new Char[] { ',', ';' });

                if (operations == null)
                    return null;
                IEnumerable<string> query = from s in operations
                                            where !string.IsNullOrWhiteSpace(s)
                                            select s.Trim();

                // The pairs are built into a list so the caller's loop works on a fixed set.
                List<MaterialAndOperation> mnops = new List<MaterialAndOperation>();
                foreach (var op in query)
                {
                    mnops.Add(new MaterialAndOperation()
                    {
                        Operation = op,
                        Material = material
                    });
                }
                return mnops;
            }

        }
    }
}
