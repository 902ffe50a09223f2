/*
 * Builds the choices for a status selector: each choice pairs an entry status (or null) with
 * display text, preferring the localized description and falling back to the plain one. Both lists
 * are built once, on first request, then held in static fields, so later calls return the same
 * list instance to every caller.
 */
using Teltera.SG.ProtocolReporter3.Controls.Common;
using Teltera.SG.ProtocolReporter3.Controls.Common.Extensions;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using System;
using System.Collections.Generic;

namespace Teltera.SG.ProtocolReporter3.Controls.Models
{
	public class EntryStatusSelection
	{
		/// <summary>
		/// Filled by the first call to GenerateWithNullOption; its first item has a null Value.
		/// </summary>
		private static List<EntryStatusSelection> _valuesWithNull;

		private static List<EntryStatusSelection> _valuesOnly;

		public PR3EntryStatus? Value { get; set; }
		public string DisplayText { get; set; }

		public EntryStatusSelection(PR3EntryStatus? value, string displayText)
		{
			Value = value;
			DisplayText = displayText;
		}

		public static IEnumerable<EntryStatusSelection> GenerateWithNullOption()
		{
			if (_valuesWithNull == null)
			{
				_valuesWithNull = new List<EntryStatusSelection>();
				// Leading null choice lets a control show that no status is chosen yet.
				_valuesWithNull.Add(new EntryStatusSelection(null, FormLabels.SelectOption));
				foreach (PR3EntryStatus status in Enum.GetValues(typeof(PR3EntryStatus)))
				{
					string value;
					// Falls back to the plain description when no localized text is found.
					if (!status.TryGetLocalizedDescription(out value))
					{
						value = status.GetDescription();
					}
					_valuesWithNull.Add(new EntryStatusSelection(status, value));
				}
			}

			return _valuesWithNull;
		}

		public static IEnumerable<EntryStatusSelection> GenerateWithoutNullOption()
		{
			if (_valuesOnly == null)
			{
				_valuesOnly = new List<EntryStatusSelection>();
				foreach (PR3EntryStatus status in Enum.GetValues(typeof(PR3EntryStatus)))
				{
					string value;
					if (!status.TryGetLocalizedDescription(out value))
					{
						value = status.GetDescription();
					}
					_valuesOnly.Add(new EntryStatusSelection(status, value));
				}
			}
			return _valuesOnly;
		}
	}
}
