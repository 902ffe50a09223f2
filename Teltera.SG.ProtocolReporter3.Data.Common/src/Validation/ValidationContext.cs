using System;
using System.Collections.Generic;
using System.Linq;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Lookups;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Validation
{
	public class ValidationContext
	{
		#region CONSTANTS
		// Fieldname creator:
		//   {0} = existing fieldname prefix, 
		//   {1} = connector, use "." to connect subfield to existing object, or empty unless a prefix and a fieldname are given, 
		//   {2} = subfieldname, give fieldname of subfield or empty to just add index, 
		//   {3} = optional index
		private const string FIELDNAME_FORMAT = "{0}{1}{2}{3}";
		// Fieldname separator
		public const string ValidationPathSeparator = ".";
		// Array indexer format
		public const string ValidationPathIndexerFormat = "[{0}]";
		public const string ValidationPathIndexerFormatWithSeparator = ValidationPathSeparator + ValidationPathIndexerFormat;

		// Friendly fieldname creator:
		//   {0} = existing friendly fieldname, 
		//   {1} = connector, use ", " to connect multiple parts, or empty unless a prefix and a fieldname are given, 
		//   {2} = friendly fieldname
		//   {3} = connector to index, or empty if there is no friendly index/fieldname
		//   {4} = index, if present
		private const string FIELDNAME_FRIENDLY_FORMAT = "{0}{1}{2}{3}{4}";
		// Friendly fieldname separator
		public const string FriendlyNameSeparator = ", ";
		// Friendly fieldname separator for indices
		private const string FriendlyNameIndexSeparator = " #";
		#endregion

		#region PROPERTIES
		public string ValidatedObjectType { get; set; }
		public ValidationResultSet Results { get; private set; }
		public string InternalID { get; set; }
		public string FieldPathPrefix { get; set; }
		public PR3Entry ContainingEntry { get; set; }
		public PR3Declaration ContainingDeclaration { get; set; }
		public PR3Submission ContainingSubmission { get; set; }
		private ValidationContext _rootContext = null;
		public string FieldFriendlyName { get; set; }
		public object ListItemIndex { get; set; }
		public ValidationReader DataReader { get; private set; }
		#endregion

		#region CONSTRUCTOR
		public ValidationContext(ValidationReader dataReader)
		{
			Results = new ValidationResultSet();
			_rootContext = this;
			DataReader = dataReader;
		}
		#endregion

		public static string BuildFieldPath(string existingPathPrefix, string fieldName, object index = null)
		{
			// {0} is current path
			// {1} = "." unless (a) we're on the first field and/or (b) the fieldname is empty
			// {2} = current fieldname
			// {3} = indexer if given
			return string.Format(FIELDNAME_FORMAT,
				existingPathPrefix,
				(!string.IsNullOrWhiteSpace(existingPathPrefix) && !string.IsNullOrWhiteSpace(fieldName)) ? ValidationPathSeparator : string.Empty,
				fieldName,
				index != null ? string.Format(ValidationPathIndexerFormatWithSeparator, index) : string.Empty
			);
		}

		public static string BuildFieldFriendlyName(string existingFriendlyName, string fieldName, object index = null)
		{
			// {0} is current friendly path
			// {1} = ", " unless (a) we're on the first field and/or (b) the fieldname is empty
			// {2} = current fieldname
			// {3} = connector to index, or empty if there is no friendly index/fieldname
			// {4} = index if present
			return string.Format(FIELDNAME_FRIENDLY_FORMAT,
				existingFriendlyName,
				(!string.IsNullOrWhiteSpace(existingFriendlyName) && !string.IsNullOrWhiteSpace(fieldName)) ? FriendlyNameSeparator : string.Empty,
				fieldName,
				(!string.IsNullOrWhiteSpace(fieldName) && index != null) ? FriendlyNameIndexSeparator : string.Empty,
				index != null ? index : string.Empty
			);
		}



		#region VALIDATION FUNCTIONS
		/// <summary>
		/// Add a validation error if the first parameter is false
		/// </summary>
		/// <param name="condition"></param>
		/// <param name="fieldName"></param>
		/// <param name="messageText"></param>
		public void ValidateConditionIsTrue(bool condition, string fieldName, ValidationMessageType messageType, string messageText)
		{
			if (!condition)
			{
				AddResult(fieldName, messageType, messageText);
			}
		}

		/// <summary>
		/// Add a validation error if the first parameter is true
		/// </summary>
		/// <param name="condition"></param>
		/// <param name="fieldName"></param>
		/// <param name="messageText"></param>
		public void ValidateConditionIsFalse(bool condition, string fieldName, ValidationMessageType messageType, string messageText)
		{
			if (condition)
			{
				AddResult(fieldName, messageType, messageText);
			}
		}

		/// <summary>
		/// Add a validation error if the first parameter is true
		/// </summary>
		/// <param name="condition"></param>
		/// <param name="fieldName"></param>
		/// <param name="messageText"></param>
		public void ValidateConditionIsFalse(bool? condition, string fieldName, ValidationMessageType messageType, string messageText)
		{
			if (condition.HasValue && condition.Value)
			{
				AddResult(fieldName, messageType, messageText);
			}
		}

		/// <summary>
		/// Add a validation error if the first parameter is false
		/// </summary>
		/// <param name="condition"></param>
		/// <param name="fieldName"></param>
		/// <param name="messageText"></param>
		public void ValidateConditionIsTrue(bool? condition, string fieldName, ValidationMessageType messageType, string messageText)
		{
			if (condition.HasValue && !condition.Value)
			{
				AddResult(fieldName, messageType, messageText);
			}
		}

		/// <summary>
		/// Validate that a string is not empty
		/// </summary>
		/// <param name="value"></param>
		/// <param name="fieldName"></param>
		/// <param name="messageType"></param>
		/// <param name="messageText"></param>
		public void ValidateStringNotEmpty(string value, string fieldName, ValidationMessageType messageType, string messageText)
		{
			if (string.IsNullOrWhiteSpace(value))
			{
				AddResult(fieldName, messageType, messageText);
			}
		}

		/// <summary>
		/// Validate the the start of a date range is not after the end of the range
		/// </summary>
		/// <param name="startDate"></param>
		/// <param name="endDate"></param>
		/// <param name="fieldName"></param>
		/// <param name="messageType"></param>
		/// <param name="messageText"></param>
		public void ValidateValidDateRange(DateTime? startDate, DateTime? endDate, string fieldName, ValidationMessageType messageType, string messageText)
		{
			ValidateConditionIsTrue(!startDate.HasValue || !endDate.HasValue || startDate.Value.Date <= endDate.Value.Date, fieldName, messageType, messageText);
		}

		/// <summary>
		/// Validate the the start of a date range is not after the end of the range
		/// </summary>
		/// <param name="startDate"></param>
		/// <param name="endDate"></param>
		/// <param name="fieldName"></param>
		/// <param name="messageType"></param>
		/// <param name="messageText"></param>
		public void ValidateValidDateRange(PartialDate startDate, PartialDate endDate, string fieldName, ValidationMessageType messageType, string messageText)
		{
			ValidateConditionIsTrue(startDate == null || !startDate.IsValidDate || endDate == null || !endDate.IsValidDate || startDate <= endDate, fieldName, messageType, messageText);
		}

		/// <summary>
		/// Validate a range of dates overlaps another one
		/// </summary>
		/// <param name="valueStart">The start day of the range being tested</param>
		/// <param name="valueEnd">The end day of the range being tested</param>
		/// <param name="testRangeStart">The start day of the range to check the dates against</param>
		/// <param name="testRangeEnd">The end day of the range to check the dates against</param>
		/// <param name="valueStartFieldName">The name of the start day field for the date being tested</param>
		/// <param name="valueEndFieldName">The name of the end day field for the date being tested</param>
		/// <param name="messageType"></param>
		public void ValidateDateRangesOverlap(DateTime? valueStart, DateTime? valueEnd, DateTime? testRangeStart, DateTime? testRangeEnd, string valueStartFieldName, string valueEndFieldName,
			ValidationMessageType messageType, string valueAfterRangeMessage, string valueBeforeRangeMessage)
		{
			ValidateConditionIsTrue(!valueStart.HasValue || !testRangeEnd.HasValue || valueStart.Value <= testRangeEnd.Value, valueStartFieldName, messageType, valueAfterRangeMessage);
			ValidateConditionIsTrue(!valueEnd.HasValue || !testRangeStart.HasValue || valueEnd.Value >= testRangeStart.Value, valueEndFieldName, messageType, valueBeforeRangeMessage);
		}

		/// <summary>
		/// Validate that the given date (i.e. which may have problems with unknown day/month causing uncertainty when the
		/// partial date is converted to a valid full date) falls within the given time period
		/// </summary>
		/// <param name="value">The date value - this will be checked if it is still valid as a DateTime after unknown days/months have been replaced with low/high end values</param>
		/// <param name="periodStart">Beginning of the period - checked against the LOWEST result from converting the partial date to one or more valid dates (if none are valid, no checking occurs)</param>
		/// <param name="periodEnd">End of the period - checked again the HIGHEST end result of converting the partial date to one or more valid dates (if none are valid, no checking occurs)</param>
		/// <param name="fieldName"></param>
		/// <param name="messageType"></param>
		/// <param name="messageText"></param>
		public void ValidateDateWithinRange(PartialDate value, DateTime? periodStart, DateTime? periodEnd, string fieldName, ValidationMessageType messageType, string messageText)
		{
			if (value == null || !value.IsValidDate)
			{
				return;
			}
			ValidateConditionIsFalse(
				(periodStart.HasValue && periodStart.Value > value.ToLastMatchingDateTime()) || (periodEnd.HasValue && periodEnd.Value < value.ToDateTime()),
				fieldName,
				messageType,
				messageText
		   );
		}

		/// <summary>
		/// Validates that a date falls within the given date range
		/// </summary>
		/// <param name="value"></param>
		/// <param name="periodStart"></param>
		/// <param name="periodEnd"></param>
		public void ValidateDateWithinRange(DateTime? value, DateTime? periodStart, DateTime? periodEnd, string fieldName, ValidationMessageType messageType, string messageText)
		{
			if (!value.HasValue)
			{
				return;
			}
			ValidateConditionIsFalse(
				(periodStart.HasValue && periodStart.Value > value.Value) || (periodEnd.HasValue && periodEnd.Value < value.Value),
				fieldName,
				messageType,
				messageText
		   );
		}

		/// <summary>
		/// Validates that the date provided falls within some days range - this is used for things like IO Visit dates which
		/// are too early to be realistic
		/// </summary>
		/// <param name="date"></param>
		/// <param name="fieldName"></param>
		public void ValidateDateWithinReasonableRange(DateTime? date, string fieldName)
		{
			if (!date.HasValue)
			{
				return;
			}
			ValidateConditionIsTrue(
				ValidationHelpers.IsDateWithinReasonableRange(date),
				fieldName,
				ValidationMessageType.Warning,
				string.Format(ValidationMessages.DateTooEarly, date.Value.ToString("yyyy-MMM-dd"))
		   );
		}

		/// <summary>
		/// Validates that the date provided falls within some days range - this is used for things like IO Visit dates which
		/// are too early to be realistic
		/// </summary>
		/// <param name="date"></param>
		/// <param name="fieldName"></param>
		public void ValidateDateWithinReasonableRange(PartialDate date, string fieldName)
		{
			if (date == null || !date.IsValidDate)
			{
				return;
			}
			ValidateConditionIsTrue(
				ValidationHelpers.IsDateWithinReasonableRange(date),
				fieldName,
				ValidationMessageType.Warning,
				string.Format(ValidationMessages.DateTooEarly, date)
		   );
		}

		/// <summary>
		/// Validates that the date provided falls within some days range - this is used for things like IO Visit dates which
		/// are too early to be realistic
		/// </summary>
		/// <param name="range"></param>
		/// <param name="fieldName"></param>
		public void ValidateDateWithinReasonableRange(DateRange range, string fieldName)
		{
			if (range == null || range.StartDate.Date == DateTime.MinValue.Date)
			{
				return;
			}
			ValidateConditionIsTrue(
				ValidationHelpers.IsDateWithinReasonableRange(range.StartDate),
				fieldName,
				ValidationMessageType.Warning,
				string.Format(ValidationMessages.DateTooEarly, range.StartDate)
			);
			if (range.StartDate.Date != range.EndDate.Date)
			{
				ValidateConditionIsTrue(
					ValidationHelpers.IsDateWithinReasonableRange(range.EndDate),
					fieldName,
					ValidationMessageType.Warning,
					string.Format(ValidationMessages.DateTooEarly, range.EndDate)
				);
			}
		}

		/// <summary>
		/// Validates a value exists in the loaded lookup tables
		/// </summary>
		/// <param name="value"></param>
		/// <param name="fieldName"></param>
		/// <param name="lookupTable"></param>
		/// <param name="lookupColumn"></param>
		/// <param name="messageType"></param>
		/// <param name="messageText"></param>
		public void ValidateLookupData(string value, string fieldName, string lookupTable, string lookupColumn, ValidationMessageType messageType, string messageText)
		{
			if (string.IsNullOrWhiteSpace(value))
			{
				return;
			}
			ValidateConditionIsTrue(ValidationHelpers.HasLookupRow(lookupTable, new Dictionary<string, object> { { lookupColumn, value } }), fieldName, messageType, messageText);
		}

		/// <summary>
		/// Validates a key exists in the loaded lookup tables
		/// </summary>
		/// <param name="value"></param>
		/// <param name="fieldName"></param>
		/// <param name="lookupTable"></param>
		/// <param name="messageType"></param>
		/// <param name="messageText"></param>
		public void ValidateLookupKey(string value, string fieldName, string lookupTable, ValidationMessageType messageType, string messageText)
		{
			if (string.IsNullOrWhiteSpace(value))
			{
				return;
			}
			ValidateConditionIsTrue(ValidationHelpers.HasLookupKey(lookupTable, value), fieldName, messageType, messageText);
		}
		#endregion

		/// <summary>
		/// Add a new result
		/// </summary>
		/// <param name="fieldName"></param>
		/// <param name="messageType"></param>
		/// <param name="messageText"></param>
		public void AddResult(string fieldName, ValidationMessageType messageType, string messageText)
		{
			Results.Add(new PR3ValidationResult
			{
				InternalID = InternalID,
				FieldPath = BuildFieldPath(FieldPathPrefix, fieldName),
				MessageType = messageType,
				MessageText = messageText,
				FieldFriendlyName = !string.IsNullOrWhiteSpace(FieldFriendlyName) ? FieldFriendlyName : ValidatedObjectType,
				FieldIndex = ListItemIndex,
				OriginalSortOrder = Results.Count,
				EntryID = ContainingEntry != null ? ContainingEntry.InternalID : null,
				DeclarationID = ContainingDeclaration != null ? ContainingDeclaration.InternalID : null,
				SubmissionID = ContainingSubmission != null ? ContainingSubmission.InternalID : null
			});
		}

		/// <summary>
		/// Get a new context for validating a subobject of the current object, adding to the fieldname of the subobject
		/// </summary>
		/// <param name="subfield"></param>
		/// <returns></returns>
		public ValidationContext GetContextForSubfield(string subfield, string friendlyName, object key = null, object friendlyIndex = null, PR3Entry entry = null, PR3Declaration dec = null, PR3Submission sub = null)
		{
			return new ValidationContext(DataReader)
			{
				Results = Results,
				InternalID = InternalID,
				FieldPathPrefix = BuildFieldPath(FieldPathPrefix, subfield, key),
				ContainingEntry = entry != null ? entry : ContainingEntry,
				ContainingDeclaration = dec != null ? dec : ContainingDeclaration,
				ContainingSubmission = sub != null ? sub : ContainingSubmission,
				FieldFriendlyName = BuildFieldFriendlyName(FieldFriendlyName, friendlyName, friendlyIndex != null ? friendlyIndex : key),
				ListItemIndex = key,
				ValidatedObjectType = this.ValidatedObjectType,
				_rootContext = this._rootContext
			};
		}

		/// <summary>
		/// Validate a collection - run the validation rule on any non-blank objects in the
		/// collection, and add a result if an item is blank or if the collection is empty
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="collection"></param>
		/// <param name="validationRule"></param>
		/// <param name="emptyTest"></param>
		/// <param name="fieldName"></param>
		/// <param name="emptyItemSeverity"></param>
		/// <param name="emptyItemMessage"></param>
		/// <param name="emptyCollectionSeverity"></param>
		/// <param name="emptyCollectionMessage"></param>
		public void ValidateCollection<T>(IList<T> collection, Action<T, ValidationContext> validationRule,
			Func<T, bool> emptyTest, string fieldName, string friendlyName, ValidationMessageType? emptyItemSeverity, string emptyItemMessage,
			ValidationMessageType? emptyCollectionSeverity = null, string emptyCollectionMessage = null)
		{
			if (collection != null && collection.Any())
			{
				for (int i = 0; i < collection.Count; ++i)
				{
					T obj = collection[i];
					ValidateObject(obj, validationRule, emptyTest, fieldName, friendlyName, emptyItemSeverity, emptyItemMessage, i + 1);
				}
			}
			else if (emptyCollectionSeverity.HasValue)
			{
				this.AddResult(fieldName, emptyCollectionSeverity.Value, emptyCollectionMessage);
			}
		}

		/// <summary>
		/// Validate a single object with a rule or pass unless the emptyTest returns true
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="obj"></param>
		/// <param name="validationRule"></param>
		/// <param name="emptyTest"></param>
		/// <param name="fieldName"></param>
		/// <param name="emptyItemSeverity"></param>
		/// <param name="emptyItemMessage"></param>
		public void ValidateObject<T>(T obj, Action<T, ValidationContext> validationRule, Func<T, bool> emptyTest, string fieldName, string friendlyName, ValidationMessageType? emptyItemSeverity, string emptyItemMessage, object itemIndex = null)
		{
			if (emptyTest(obj))
			{
				if (emptyItemSeverity.HasValue)
				{
					this.GetContextForSubfield(fieldName, friendlyName, itemIndex).AddResult(string.Empty, emptyItemSeverity.Value, emptyItemMessage);
				}
			}
			else
			{
				validationRule(obj, GetContextForSubfield(fieldName, friendlyName, itemIndex));
			}
		}
	}
}
