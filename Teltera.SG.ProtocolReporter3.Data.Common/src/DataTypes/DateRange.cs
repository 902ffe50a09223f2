/*
 * Holds an inclusive range of whole calendar days. The constructors and both setters drop the time
 * of day and keep the start no later than the end, swapping the two if needed. The nullable
 * backing fields tell "unset" apart from a real date, but the public getters report an unset side
 * as DateTime.MinValue. ToDates, ToString and ToLookupValue read the fields directly and treat a
 * single set side, or equal sides, as a one-day range. The lookup text is one "yyyy-MM-dd" date or
 * "start,end", with several ranges joined by ";", and FromLookupValue parses it back through the
 * setters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Teltera.SG.ProtocolReporter3.Data.Common.Search;
using Teltera.SG.ProtocolReporter3.Data.Common.Transfer;
using Newtonsoft.Json;

namespace Teltera.SG.ProtocolReporter3.Data.Common.DataTypes
{
    /// <summary>
    /// Datatype providing an inclusive date-range
    /// </summary>
    [Serializable]
    [PR3ExportableClass("DateRange")]
    public class DateRange : IIndexable
    {
        /// <summary>
        /// Null means that side is unset; JSON carries the dates through the public StartDate and
        /// EndDate properties instead.
        /// </summary>
        [JsonIgnore]
        private DateTime? _startDate;
        [JsonIgnore]
        private DateTime? _endDate;

        public DateRange(){}

        public DateRange(DateTime startDate, DateTime endDate)
        {
            // Enforce that the StartDate is always the earlier date
            // This is an implicit switch around rather than an exception
            if (startDate > endDate)
            {
                // Reversed arguments are swapped, so passing a later date first gives the same
                // range as the ordered call.
                _startDate = endDate.Date;
                _endDate = startDate.Date;
                return;
            }
            _startDate = startDate.Date;
            _endDate = endDate.Date;
        }

        public DateRange(IEnumerable<DateTime> range)
        {
            // An empty sequence leaves both sides unset; otherwise the earliest and latest values
            // become the bounds, whatever their order in the sequence.
            if (!range.Any()) return;
            _startDate = range.Min().Date;
            _endDate = range.Max().Date;
        }



        [PR3ExportableField(XmlExportStructure.Attribute, level: ExportLevel.Internal, required: XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable, FieldType = XmlNodeRequired.Optional)]
        public DateTime StartDate
        {
            get
            {
                // An unset start reads as DateTime.MinValue, so callers of this getter cannot tell
                // "unset" apart from that value.
                return _startDate == null ? DateTime.MinValue : _startDate.Value;
            }
            set
            {
                // The time of day is dropped before the comparison below, so two times on the same
                // day never count as out of order.
                _startDate = value.Date;
                // If the end date is not set, it can be the same date as the start
                // Otherwise, move the start date to protect dates outside the range boundaries
                if (_endDate == null)
                {
                    _endDate = value.Date;
                }else if (_endDate.Value < _startDate.Value)
                {
                    // Switch the start and end over 
                    var tmpDate = _startDate.Value;
                    _startDate = _endDate;
                    _endDate = tmpDate;
                }
            }
        }

        [PR3ExportableField(XmlExportStructure.Attribute, level: ExportLevel.Internal, required: XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable, FieldType = XmlNodeRequired.Optional)]
        public DateTime EndDate
        {
            get
            {
                return _endDate == null ? DateTime.MinValue : _endDate.Value;
            }
            set
            {
                // The time of day is dropped here too, so the swap test below compares days only.
                _endDate = value.Date;
                // If the start date is not set, it can be the same date as the end
                // Otherwise, move the end date to protect dates outside the range boundaries
                if (_startDate == null)
                {
                    _startDate = value.Date;
                }
                else if (_endDate.Value < _startDate.Value)
                {
                    // Switch the start and end over 
                    var tmpDate = _startDate.Value;
                    _startDate = _endDate;
                    _endDate = tmpDate;
                }
            }
        }

        /// <summary>
        /// Expands the object from a start-end date range to every date therein.
        /// Inclusive with both the start and end dates included in the result.
        /// </summary>
        public IEnumerable<DateTime> ToDates()
        {
            var dates = new List<DateTime>();
            // With both sides unset the result is an empty list.
            if (_startDate != null || _endDate != null)
            {
                if (_startDate == null)
                {
                    dates.Add(_endDate.Value);
                }
                else if (_endDate == null || _startDate.Value == _endDate.Value)
                {
                    dates.Add(_startDate.Value);
                }
                else
                {
                    // Steps one day at a time from the start up to and including the end, so a
                    // start three days before the end yields four dates.
                    var dateCounter = _startDate.Value;
                    while (dateCounter <= _endDate.Value || _endDate.Value < _startDate.Value )
                    {
                        dates.Add(dateCounter);
                        dateCounter = dateCounter.AddDays(1);
                    }
                }
            }
            return dates;
        }

        public static implicit operator DateRange(DateTime dateTime)
        {
            // A single DateTime converts to a one-day range at midnight of that day.
            return new DateRange(dateTime, dateTime);
        }

        public override string ToString()
        {
            // The "MMM" month name follows the current culture, so this display text is not meant
            // for parsing; ToLookupValue gives the numeric form.
            if (_startDate == null && _endDate == null) return string.Empty;
            if (_startDate == null) return _endDate.Value.ToString("yyyy-MMM-dd");

            return (_endDate == null || _startDate.Value == _endDate.Value ?
                _startDate.Value.ToString("yyyy-MMM-dd") : 
                string.Format("{0} - {1}", _startDate.Value.ToString("yyyy-MMM-dd"), _endDate.Value.ToString("yyyy-MMM-dd")));
        }

        public void IndexForSearch(IndexingResult result)
        {
            // The nullable fields are indexed as they are, so an unset side reaches the index as
            // null rather than MinValue.
            result.IndexField("Start", _startDate);
            result.IndexField("End", _endDate);
        }

        private const string LOOKUP_FORMAT = @"yyyy-MM-dd";

        public string ToLookupValue()
        {
            // An unset range gives an empty string, which ToLookupValues then skips.
            if (_startDate == null && _endDate == null) return string.Empty;
            if (_startDate == null) return _endDate.Value.ToString(LOOKUP_FORMAT);

            return (_endDate == null || _startDate.Value == _endDate.Value ?
                _startDate.Value.ToString(LOOKUP_FORMAT) :
                string.Format("{0},{1}", _startDate.Value.ToString(LOOKUP_FORMAT), _endDate.Value.ToString(LOOKUP_FORMAT)));
        }


        public static string ToLookupValues(IEnumerable<DateRange> dateRanges)
        {
            // A null sequence gives null, while a sequence with nothing usable gives an empty
            // string; null ranges and empty ranges are both skipped.
            if (dateRanges == null) return null;
            var result = new List<string>();
            foreach (var dateRange in dateRanges)
            {
                if (dateRange == null) continue;
                var lookupValue = dateRange.ToLookupValue();
                if (string.IsNullOrWhiteSpace(lookupValue)) continue;
                result.Add(lookupValue);
            }
            return string.Join(";", result);
        }

        // Returns true if value loaded successfully
        public bool FromLookupValue(string value)
        {
            // Text with more than two comma-separated parts, or any part that DateTime.TryParse
            // (current culture) rejects, returns false.
            if (string.IsNullOrWhiteSpace(value)) return false;
            var parts = value.Split(',');
            DateTime time1;
            if (parts.Length > 0 && DateTime.TryParse(parts[0], out time1))
            {
                if (parts.Length == 1)
                {
                    StartDate = time1;
                    EndDate = time1;
                    return true;
                }
                DateTime time2;
                if (parts.Length == 2 && DateTime.TryParse(parts[1], out time2))
                {
                    // On a fresh instance StartDate sets both sides to the first date, then
                    // EndDate moves the end and swaps if it is earlier, so "b,a" loads as a to b.
                    StartDate = time1;
                    EndDate = time2;
                    return true;
                }
            }
            return false;
        }

        public static IEnumerable<DateRange> FromLookupValues(string values)
        {
            // Blank input gives null; segments that fail to parse are dropped silently rather than
            // failing the whole string.
            if (string.IsNullOrWhiteSpace(values)) return null;
            var dateRanges = new List<DateRange>();

            var segments = values.Split(';');
            foreach (var segment in segments)
            {
                // Each segment gets a fresh instance so the setters never compare against dates
                // from an earlier segment.
                var dateRange = new DateRange();
                if (dateRange.FromLookupValue(segment))
                {
                    dateRanges.Add(dateRange);
                }
            }
            return dateRanges;
        }
    }
}
