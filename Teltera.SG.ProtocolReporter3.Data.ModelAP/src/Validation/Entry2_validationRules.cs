/*
 * Validates two kinds of declaration entries, exports (Entry2a6b) and imports (Entry2a6c), each
 * through a static rule class with the same three methods. ExecuteRuleSet checks one entry field
 * by field and records every finding in the shared ValidationContext. One of its steps is
 * ValidateOtherOption. ValidateQuantityThreshold works on the whole declaration instead. It sums
 * quantities per state and material type across all entries of one kind and compares each sum with
 * a threshold read from a lookup table. Both kinds read compositions from the same "Model
 * ChemicalCompositions" lookup, so a change to that table's columns affects every method here.
 */
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Lookups;
using Teltera.SG.ProtocolReporter3.Data.Common.Validation;
using Teltera.SG.ProtocolReporter3.Data.ModelAP.DataTypes;
using System.Collections.Generic;
using System.Linq;
using Teltera.SG.ProtocolReporter3.Data.ModelAP.Controls;


namespace Teltera.SG.ProtocolReporter3.Data.ModelAP.Validation
{
    /// <summary>
    /// Rules for entries that carry a destination and an export date.
    /// </summary>
    public static class Entry2a6bValidationRules
    {
        /// <summary>
        /// A composition whose lookup row has IsOther true requires OtherChemicalComposition to be
        /// filled. A missing row or a null IsOther counts as not requiring it, so no message is
        /// raised then.
        /// </summary>
        public static void ValidateOtherOption(Entry2a6b entry, Common.Validation.ValidationContext ctx)
		{
			// Blank compositions are skipped here because ExecuteRuleSet already reports them as
			// blank.
			if (!string.IsNullOrWhiteSpace(entry.ChemicalComposition))
			{
				// get isOther for selected chemical composition
				bool? isOther = Common.Lookups.LookupHelpers.GetBoolValueForQuery("Model ChemicalCompositions", "IsOther", 
					new Dictionary<string, object>() { { "Value", entry.ChemicalComposition } }, null, null);

				
				
				bool isOtherSelected = !string.IsNullOrWhiteSpace(entry.OtherChemicalComposition);
				// isOtherIsRequired is declared nullable but is always assigned a plain bool, so
				// the .Value used below always has a value. Example: IsOther true with
				// OtherChemicalComposition "  " gives isOtherSelected false and required true. The
				// condition is then false and a Critical result is added.
				bool? isOtherIsRequired = isOther.HasValue && isOther.Value == true;

				// check if requested fields are specified

				ctx.ValidateConditionIsTrue(isOtherSelected || !isOtherIsRequired.Value, "OtherChemicalComposition",
					ValidationMessageType.Error, ModelAPValidationMessages.Entry2a6OtherRequired);
						
				
				
						
			}
		}

        /// <summary>
        /// Runs once per declaration rather than per entry, and its results go under the "Entries"
        /// key instead of against a single entry.
        /// </summary>
        public static void ValidateQuantityThreshold(PR3Declaration dec, ValidationContext ctx)
        {
            if (dec.Entries != null)
            {
                // dictionary that contains destination state codes as keys, and values dictionaries with 
                // key equal to material code and value the sum of all quantities
                Dictionary<string, Dictionary<string, decimal>> totals = new Dictionary<string, Dictionary<string, decimal>>();

                // OfType drops entries of other kinds and null elements, so only Entry2a6b items
                // contribute to the totals.
                foreach (Entry2a6b e in dec.Entries.OfType<Entry2a6b>())
                {
                    if (e.Quantity != null)
                    {
                        // Incomplete entries are left out of the totals without a message, because
                        // ExecuteRuleSet reports them per entry. Dictionary keys use the default
                        // ordinal, case-sensitive string comparison, so "France" and "france"
                        // would form separate totals.
                        if (e.Quantity.Value.HasValue && !string.IsNullOrWhiteSpace(e.ChemicalComposition) && !string.IsNullOrWhiteSpace(e.Destination))
                        {
                            // get the material code for this chemical composition
                            string materialCode = LookupHelpers.GetStringValueForQuery("Model ChemicalCompositions", "MaterialType",
                                new Dictionary<string, object>() { { "Value", e.ChemicalComposition } }, null, null);
                            // A composition with no MaterialType in the lookup is not counted
                            // toward any material total.
                            if (!string.IsNullOrWhiteSpace(materialCode))
                            {
                                // check if the destination already exists in the dictionary; if not, add it
                                if (!totals.ContainsKey(e.Destination))
                                {
                                    totals[e.Destination] = new Dictionary<string, decimal>();
                                }


                                // destination and material code are found for this entry. Check if the material code exists already for the current destination
                                if (!totals[e.Destination].ContainsKey(materialCode))
                                {
                                    // Starting the inner sum at zero lets the addition below work
                                    // for the first entry of each state and material pair.
                                    // Example: entries of 3 and 4 for the same destination and
                                    // material leave a total of 7.
                                    totals[e.Destination][materialCode] = 0;
                                }

                                // the material code is found for this destination. Add the quantity
                                totals[e.Destination][materialCode] += e.Quantity.Value.Value;
                            }
                        }
                    }
                }

                // now let's go through the dictionaries to check the total quantity for each material
                foreach (string destination in totals.Keys)
                {
                    foreach (string materialCode in totals[destination].Keys)
                    {
                        // One threshold lookup runs per state and material pair, keyed only by
                        // material type, so every state is measured against the same value for a
                        // given material.
                        string localThreshold = LookupHelpers.GetStringValueForQuery("Model MaterialDeclarability", "SourceMaterialThreshold",
                                new Dictionary<string, object>() { { "MaterialType", materialCode } }, null, null);
                        if (!string.IsNullOrWhiteSpace(localThreshold))
                        {
                            decimal localThresholdValue = 0;
                            // A blank or unparseable threshold means that material is not checked.
                            // decimal.TryParse uses the current culture, so the lookup's decimal
                            // separator must match it.
                            if (decimal.TryParse(localThreshold, out localThresholdValue))
                            {
                                // Only a total strictly below the threshold warns, and an equal
                                // total passes. Example: a total of 7 against "10" adds a warning,
                                // while 10 against "10" does not.
                                if (totals[destination][materialCode] < localThresholdValue)
                                {
                                    // The format arguments are passed in this order: material
                                    // code, threshold text as stored in the lookup, destination
                                    // state, then the summed total.
                                    ctx.AddResult("Entries", ValidationMessageType.Warning, string.Format(ModelAPValidationMessages.Entry2a6bQuantityBelowThreshold, materialCode,
                                        localThreshold, destination, totals[destination][materialCode]));
                                }
                            }
                        }
                    }
                }


            }
        }

		/// <summary>
		/// Checks a single export entry. Every call below is unconditional, so all checks run in
		/// this order whatever earlier ones found.
		/// </summary>
		public static void ExecuteRuleSet(Entry2a6b entry, Common.Validation.ValidationContext ctx)
		{
			ctx.ValidateStringNotEmpty(entry.Destination, "Destination", ValidationMessageType.Error, ModelAPValidationMessages.DestinationIsBlank);
			ctx.ValidateStringNotEmpty(entry.ChemicalComposition, "ChemicalComposition", ValidationMessageType.Error, ModelAPValidationMessages.ChemicalCompositionIsBlank);
            // Quantity is an object holding a nullable Value, and both the wrapper and its Value
            // must be present.
            ctx.ValidateConditionIsTrue(entry.Quantity != null && entry.Quantity.Value.HasValue, "Quantity",
                ValidationMessageType.Error, ModelAPValidationMessages.QuantityIsBlank);
			ctx.ValidateConditionIsTrue(entry.ExportDate.HasValue, "ExportDate",
				ValidationMessageType.Error, ModelAPValidationMessages.ExportDateIsBlank);

            ctx.ValidateDateWithinReasonableRange(entry.ExportDate, "ExportDate");

            // Fails at Critical level when the list is null or every item's Description is blank,
            // so one described item is enough. Example: items described "" and "Port A" pass.
            ctx.ValidateConditionIsFalse(entry.InterimDestinations == null || !entry.InterimDestinations.Where(x => !string.IsNullOrWhiteSpace(x.Description)).Any(),
                "InterimDestinations", ValidationMessageType.Error,
            ModelAPValidationMessages.InterimDestinationIsBlank);
			
			// A date outside the entry's reporting period only warns, while a missing ExportDate
			// is already an error above.
			ctx.ValidateDateWithinRange(entry.ExportDate, entry.ReportingPeriodStart, entry.ReportingPeriodEnd, "ExportDate",
				ValidationMessageType.Warning, ModelAPValidationMessages.ExportDateIsOutsideReportingPeriod);
				
				

			// An unknown composition is Critical, whereas an unknown destination at the end only
			// warns.
			ctx.ValidateLookupKey(entry.ChemicalComposition, "ChemicalComposition", "Model ChemicalCompositions",
				ValidationMessageType.Error, ModelAPValidationMessages.ChemicalCompositionNotFoundInLookup);
			ValidateOtherOption(entry, ctx);
			ctx.ValidateLookupData(entry.Destination, "Destination", "States", "Name",
				ValidationMessageType.Warning, ModelAPValidationMessages.DestinationNotFoundInLookup);
		}
	}

	/// <summary>
	/// Mirrors the export rules, but keys totals by exporting state and checks an import date, an
	/// intended use and locations of intended use.
	/// </summary>
	public static class Entry2a6cValidationRules
	{
		
		/// <summary>
		/// Same rule as the export version: IsOther true in the lookup requires
		/// OtherChemicalComposition, and a missing row or null flag requires nothing.
		/// </summary>
		public static void ValidateOtherOption(Entry2a6c entry, Common.Validation.ValidationContext ctx)
		{
			if (!string.IsNullOrWhiteSpace(entry.ChemicalComposition))
			{
				// get isOther for selected chemical composition
				bool? isOther = Common.Lookups.LookupHelpers.GetBoolValueForQuery("Model ChemicalCompositions", "IsOther",
					new Dictionary<string, object>() { { "Value", entry.ChemicalComposition } }, null, null);



				bool isOtherSelected = !string.IsNullOrWhiteSpace(entry.OtherChemicalComposition);
				bool? isOtherIsRequired = isOther.HasValue && isOther.Value == true;

				// check if requested fields are specified

				ctx.ValidateConditionIsTrue(isOtherSelected || !isOtherIsRequired.Value, "OtherChemicalComposition",
					ValidationMessageType.Error, ModelAPValidationMessages.Entry2a6OtherRequired);




			}
		}
		/// <summary>
		/// Same summing and comparison as the export version, except totals are grouped by
		/// ExportingState and warnings use the Entry2a6c message.
		/// </summary>
		public static void ValidateQuantityThreshold(PR3Declaration dec, ValidationContext ctx)
		{
			if (dec.Entries != null)
			{
				// dictionary that contains exporting state codes as keys, and values dictionaries with 
				// key equal to material code and value the sum of all quantities
				Dictionary<string, Dictionary<string, decimal>> totals = new Dictionary<string, Dictionary<string, decimal>>();

				foreach (Entry2a6c e in dec.Entries.OfType<Entry2a6c>())
				{
					if (e.Quantity != null)
					{
						// Entries missing a quantity value, composition or exporting state are
						// left out of the totals.
						if (e.Quantity.Value.HasValue && !string.IsNullOrWhiteSpace(e.ChemicalComposition) && !string.IsNullOrWhiteSpace(e.ExportingState))
						{
							// get the material code for this chemical composition
							string materialCode = LookupHelpers.GetStringValueForQuery("Model ChemicalCompositions", "MaterialType",
								new Dictionary<string, object>() { { "Value", e.ChemicalComposition } }, null, null);
							if (!string.IsNullOrWhiteSpace(materialCode))
							{
								// check if the exporting state already exists in the dictionary; if not, add it
								if (!totals.ContainsKey(e.ExportingState))
								{
									totals[e.ExportingState] = new Dictionary<string, decimal>();
								}


								// exporting state and material code are found for this entry. Check if the material code exists already for the current exporting state
								if (!totals[e.ExportingState].ContainsKey(materialCode))
								{
									totals[e.ExportingState][materialCode] = 0;
								}

								// the material code is found for this exporting state. Add the quantity
								totals[e.ExportingState][materialCode] += e.Quantity.Value.Value;
							}
						}
					}
				}

				// now let's go through the dictionaries to check the total quantity for each material
				foreach (string exportingState in totals.Keys)
				{
					foreach (string materialCode in totals[exportingState].Keys)
					{
						// A blank or unparseable threshold skips the material, and only totals
						// strictly below it warn.
						string localThreshold = LookupHelpers.GetStringValueForQuery("Model MaterialDeclarability", "SourceMaterialThreshold",
								new Dictionary<string, object>() { { "MaterialType", materialCode } }, null, null);
						if (!string.IsNullOrWhiteSpace(localThreshold))
						{
							decimal localThresholdValue = 0;
							if (decimal.TryParse(localThreshold, out localThresholdValue))
							{
								if (totals[exportingState][materialCode] < localThresholdValue)
								{
									// The arguments are passed as material code, threshold text,
									// exporting state, then total.
									ctx.AddResult("Entries", ValidationMessageType.Warning, string.Format(ModelAPValidationMessages.Entry2a6cQuantityBelowThreshold, materialCode,
										localThreshold, exportingState, totals[exportingState][materialCode]));
								}
							}
						}
					}
				}


			}
		}

		public static void ExecuteRuleSet(Entry2a6c entry, Common.Validation.ValidationContext ctx)
		{
			// Locations are validated item by item with the shared location rule set, with IsEmpty
			// deciding which items count as empty. The call passes a Warning with LocationIsBlank
			// and an Error with LocationsOfIntendedUseIsBlank.
			ctx.ValidateCollection(entry.Locations, Common.Validation.LocationValidationRules.ExecuteRuleSet, Common.Validation.LocationValidationRules.IsEmpty,
				"Locations", Controls.FormLabels.Location, ValidationMessageType.Warning, Common.Validation.ValidationMessages.LocationIsBlank,
				ValidationMessageType.Error, ModelAPValidationMessages.LocationsOfIntendedUseIsBlank);

			ctx.ValidateStringNotEmpty(entry.ExportingState, "ExportingState", ValidationMessageType.Error, ModelAPValidationMessages.ExportingStateIsBlank);
            ctx.ValidateStringNotEmpty(entry.ChemicalComposition, "ChemicalComposition", ValidationMessageType.Error, ModelAPValidationMessages.ChemicalCompositionIsBlank);
            ctx.ValidateConditionIsTrue(entry.Quantity != null && entry.Quantity.Value.HasValue, "Quantity",
                ValidationMessageType.Error, ModelAPValidationMessages.QuantityIsBlank);
			ctx.ValidateStringNotEmpty(entry.IntendedUse, "IntendedUse", ValidationMessageType.Error, ModelAPValidationMessages.IntendedUseIsBlank);
			ctx.ValidateConditionIsTrue(entry.ImportDate.HasValue, "ImportDate",
				ValidationMessageType.Error, ModelAPValidationMessages.ImportDateIsBlank);
			
			// An import date outside the reporting period only warns, while its absence is
			// reported above as an error.
			ctx.ValidateDateWithinRange(entry.ImportDate, entry.ReportingPeriodStart, entry.ReportingPeriodEnd, "ImportDate",
				ValidationMessageType.Warning, ModelAPValidationMessages.ImportDateIsOutsideReportingPeriod);
				
			
			ctx.ValidateDateWithinReasonableRange(entry.ImportDate, "ImportDate");

			ctx.ValidateLookupKey(entry.ChemicalComposition, "ChemicalComposition", "Model ChemicalCompositions", ValidationMessageType.Error,
				ModelAPValidationMessages.ChemicalCompositionNotFoundInLookup);
			ValidateOtherOption(entry, ctx);
			// An exporting state missing from the States lookup only warns.
			ctx.ValidateLookupData(entry.ExportingState, "ExportingState", "States", "Name",
				ValidationMessageType.Warning, ModelAPValidationMessages.ExportingStateNotFoundInLookup);
		}
	}
}
