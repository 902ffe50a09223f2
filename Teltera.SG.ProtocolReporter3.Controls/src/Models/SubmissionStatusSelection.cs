/*
 * Builds pick lists that pair each PR3SubmissionStatus with a display label, optionally headed by
 * a null "select" entry. Each list is built on first request and cached in a static field, so
 * later calls return that same instance. Labels prefer the localized description and fall back to
 * the plain description.
 */
using System;
using System.Collections.Generic;
using Teltera.SG.ProtocolReporter3.Controls.Common;
using Teltera.SG.ProtocolReporter3.Controls.Common.Extensions;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;

namespace Teltera.SG.ProtocolReporter3.Controls.Models
{
    public class SubmissionStatusSelection
    {
        /// <summary>
        /// Stays null until GenerateWithNullOption first runs; afterwards it holds the finished
        /// list for the life of the process.
        /// </summary>
        private static List<SubmissionStatusSelection> _valuesWithNull = null;
        private static List<SubmissionStatusSelection> _valuesOnly = null;

        /// <summary>
        /// Null only on the placeholder entry that GenerateWithNullOption puts first.
        /// </summary>
        public PR3SubmissionStatus? Value { get; set; }

        public string DisplayText { get; set; }

        public SubmissionStatusSelection(PR3SubmissionStatus? value, string displayText)
        {
            this.Value = value;
            this.DisplayText = displayText;
        }

        public static IEnumerable<SubmissionStatusSelection> GenerateWithNullOption()
        {
            if (_valuesWithNull == null)
            {
                _valuesWithNull = new List<SubmissionStatusSelection>();
                // Added before the loop so the placeholder always heads the list.
                _valuesWithNull.Add(new SubmissionStatusSelection(null, FormLabels.SelectOption));

                // Enum.GetValues returns the members sorted by their underlying value, which sets
                // the list order.
                foreach (PR3SubmissionStatus status in Enum.GetValues(typeof(PR3SubmissionStatus)))
                {
                    string localizedSource = null;
                    // If the localized lookup fails, the plain description is used instead.
                    if (!status.TryGetLocalizedDescription(out localizedSource))
                    {
                        localizedSource = status.GetDescription();
                    }

                    _valuesWithNull.Add(new SubmissionStatusSelection(status, localizedSource));
                }
            }

            return _valuesWithNull;
        }

        public static IEnumerable<SubmissionStatusSelection> GenerateWithoutNullOption()
        {
            // Uses its own cache, so both lists can exist side by side.
            if (_valuesOnly == null)
            {
                _valuesOnly = new List<SubmissionStatusSelection>();
                foreach (PR3SubmissionStatus status in Enum.GetValues(typeof(PR3SubmissionStatus)))
                {
                    string localizedSource = null;
                    if (!status.TryGetLocalizedDescription(out localizedSource))
                    {
                        localizedSource = status.GetDescription();
                    }

                    _valuesOnly.Add(new SubmissionStatusSelection(status, localizedSource));
                }
            }

            return _valuesOnly;
        }
    }
}
