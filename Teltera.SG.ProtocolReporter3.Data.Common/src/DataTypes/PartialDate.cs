/*
 * Holds a year with an optional month and day, and at type initialization builds a shared list of
 * day-free parse patterns by removing day specifiers from fixed and invariant-culture patterns.
 * Parse tries a bare year, then each of those patterns in list order, then a general full-date
 * parse. It rebuilds the pattern list first whenever the thread culture's LCID differs from the
 * one recorded at the last build. ToDateTime and ToLastMatchingDateTime map a partial value to the
 * first or last calendar day it covers. Comparison places a missing part before any present one.
 */
using Teltera.SG.ProtocolReporter3.Data.Common.Transfer;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

namespace Teltera.SG.ProtocolReporter3.Data.Common.DataTypes
{
    [Serializable]
    [PR3ExportableClass("PartialDate")]
    public class PartialDate : PropertyChangeBase, IEquatable<PartialDate>, IComparable<PartialDate>, IComparable
    {
        #region FIELDS

        /// <summary>
        /// Backing fields are kept out of JSON; the public properties carry the values instead.
        /// </summary>
        [JsonIgnore]
        private int? month;
        [JsonIgnore]
        private int? day;
        [JsonIgnore]
        private int? year;

        /// <summary>
        /// Patterns containing any of these specifiers (fractions of a second, era, hours, minutes,
        /// seconds, AM/PM, offset) are dropped; the check is case-sensitive, so lowercase m
        /// excludes minutes but not the month code M.
        /// </summary>
        private static readonly string[] IgnoredDateFormatParts = { "f", "F", "g", "h", "H", "m", "s", "t", "z" };
        /// <summary>
        /// Seeds the day-free list ahead of culture patterns; each entry still goes through day
        /// stripping, so the first entry contributes "yyyy-MMM".
        /// </summary>
        private static readonly string[] DefaultFormats = {
            defaultPR3DateFormat,
            "MMM yyyy",
            "MMMM yyyy",
            "MMM, yyyy",          // apr, 2015
            "MMMM, yyyy",
            "M-yyyy",
            "MM-yyyy",
            "yyyy-MMMM"
        };
        private const string WeekDayShortCode = "ddd";
        private const string WeekDayFullCode = "dddd";
        private const string MonthCode = "M";
        private const string YearCode = "y";

        /// <summary>
        /// Removes a day code together with the separator before it, e.g. "yyyy-MMM-dd" becomes
        /// "yyyy-MMM".
        /// </summary>
        private static readonly Regex StripDayWithLeading = new Regex(@"[^My]+d+");
        /// <summary>
        /// Removes a day code together with the separator after it; on "yyyy-MMM-dd" nothing
        /// follows the day, so the text is unchanged and later rejected because it ends in d.
        /// </summary>
        private static readonly Regex StripDayWithFollowing = new Regex(@"d+[^My]+");

        private const string defaultPR3DateFormat = "yyyy-MMM-dd";
        private const string defaultPR3DateFormatWithoutDay = "yyyy-MMM";
        private const string yearOnlyFormat = "yyyy";
        private static DateTimeFormatInfo DateTimeFormat;
        private static int previousCultureLCID;
        /// <summary>
        /// Shared by every caller and replaced by a newly built list on each rebuild; order matters because
        /// Parse stops at the first pattern that matches.
        /// </summary>
        private static List<string> DaylessFormats = new List<string>();
        #endregion FIELDS

        #region PROPERTIES

        [PR3ExportableField(Transfer.XmlExportStructure.Attribute, null, ExportLevel.Internal, XmlNodeRequired.Required, ExportLevel = Transfer.ExportLevel.Declarable, FieldType = XmlNodeRequired.Optional)]
        public int? Month
        {
            get { return month; }
            // The field is stored before OnPropertyChanged runs, so anything reacting to it reads
            // the new value.
            set
            {
                month = value;
                OnPropertyChanged("Month");
            }
        }


        [PR3ExportableField(Transfer.XmlExportStructure.Attribute, null, ExportLevel.Internal, XmlNodeRequired.Required, ExportLevel = Transfer.ExportLevel.Declarable, FieldType = XmlNodeRequired.Optional)]
        public int? Day
        {
            get { return day; }
            set
            {
                day = value;
                OnPropertyChanged("Day");
            }
        }


        [PR3ExportableField(Transfer.XmlExportStructure.Attribute, null, ExportLevel.Internal, XmlNodeRequired.Required, ExportLevel = Transfer.ExportLevel.Declarable, FieldType = XmlNodeRequired.Optional)]
        public int? Year
        {
            get { return year; }
            set
            {
                year = value;
                OnPropertyChanged("Year");
            }
        }

        #endregion PROPERTIES

        #region ctor
        public PartialDate()
        {
        }

        public PartialDate(int year, int? month, int? day)
        {
            Year = year;
            Month = month;
            Day = day;
        }

        /// <summary>
        /// Guarantees the pattern list exists before the first Parse call.
        /// </summary>
        static PartialDate()
        {
            ReloadDateFormats();
        }

        private static void ReloadDateFormats()
        {
            // Parse compares the thread culture against this value to decide on a rebuild, even
            // though the patterns themselves always come from the invariant culture.
            previousCultureLCID = Thread.CurrentThread.CurrentCulture.LCID;
            var daylessFormats = new List<string>();

            DateTimeFormat = CultureInfo.InvariantCulture.DateTimeFormat;
            var formats = new List<string>();
            formats.AddRange(DefaultFormats);
            formats.AddRange(DateTimeFormat.GetAllDateTimePatterns().Where(pattern => !IgnoredDateFormatParts.Any(c => pattern.Contains(c))));
            foreach (var originalDateTimeFormat in formats)
            {
                var strippedFormats = StripDayFormats(originalDateTimeFormat);
                foreach (var strippedFormat in strippedFormats)
                {
                    // A pattern is kept only if it both starts and ends with a month or year code,
                    // which drops stripped results that still end in a day code or start with
                    // leftover separators.
                    if (strippedFormat.EndsWith(MonthCode) || strippedFormat.EndsWith(YearCode))
                    {
                        if (strippedFormat.StartsWith(MonthCode) || strippedFormat.StartsWith(YearCode))
                        {
                            // Both strip variants often give the same text, and the same pattern
                            // can come from several sources, so duplicates are skipped.
                            if (!daylessFormats.Contains(strippedFormat))
                                daylessFormats.Add(strippedFormat);
                        }
                    }
                }
            }
            DaylessFormats = daylessFormats;
        }

        private static string[] StripDayFormats(string format)
        {
            // Weekday names are removed first so that only numeric day codes remain for the two
            // regexes.
            var stripped = format.Replace(WeekDayShortCode, string.Empty).Replace(WeekDayFullCode, string.Empty);
            return new[]
            {
                StripDayWithLeading.Replace(stripped, string.Empty),
                StripDayWithFollowing.Replace(stripped, string.Empty)
            };
        }

        private static DateTime? TryParseExact(string text, string formatString, DateTimeFormatInfo formatInfo)
        {
            DateTime tempDate;
            // Whitespace before, after and inside the text is tolerated, so " 2015 " still parses
            // as a year.
            var flags = DateTimeStyles.AllowWhiteSpaces;
            if (DateTime.TryParseExact(text, formatString, formatInfo, flags, out tempDate))
                return tempDate;
            return null;
        }

        /// <summary>
        /// Returns null when no step matches. For "Apr 2015" the year step fails, "yyyy-MMM" fails,
        /// then "MMM yyyy" matches and gives Year 2015, Month 4 with no day.
        /// </summary>
        public static PartialDate Parse(string dateString)
        {
            if (Thread.CurrentThread.CurrentCulture.LCID != previousCultureLCID)
                ReloadDateFormats();
            //первый шаг - определяем несколько самых распространенных форматов  дат

            // Пробуем распарсить как год
            var possibleDate = TryParseExact(dateString, yearOnlyFormat, DateTimeFormat);
            // Tried first so that plain "2015" yields only a year rather than a full date filled
            // in with January 1.
            if (possibleDate != null)
                return new PartialDate { Year = possibleDate.Value.Year };

            // Пробуем распарсить как месяц+год
            if (DateTimeFormat != null)
            {
                DateTime? result = null;
                foreach (var format in DaylessFormats)
                {
                    result = TryParseExact(dateString, format, DateTimeFormat);
                    if (result != null)
                        return new PartialDate { Year = result.Value.Year, Month = result.Value.Month };
                }
            }

            //если первый вариант не сработал то пробуем еще раз разными предустановленными форматами
            DateTime parsedDateTime;
            // Falls back to the current culture's general parser; any success fills all three
            // parts, and the time of day is discarded.
            if (DateTime.TryParse(dateString, out parsedDateTime))
                return new PartialDate
                {
                    Year = parsedDateTime.Year,
                    Month = parsedDateTime.Month,
                    Day = parsedDateTime.Day
                };
            return null;
        }

        /// <summary>
        /// Lets a DateTime be used wherever a PartialDate is expected; only the calendar day is
        /// kept.
        /// </summary>
        public static implicit operator PartialDate(DateTime date)
        {
            return new PartialDate
            {
                Year = date.Year,
                Month = date.Month,
                Day = date.Day
            };
        }

        #endregion ctor

        /// <summary>
        /// Missing parts become 1, so year 2015 alone gives January 1, 2015, and a day without a
        /// month falls in January.
        /// </summary>
        public DateTime? ToDateTime()
        {
            if (!Year.HasValue) return null;
            try
            {
                return new DateTime(Year.Value, Month ?? 1, Day ?? 1);
            }
            catch (ArgumentOutOfRangeException)
            {
                // Impossible combinations such as month 13 or February 30 give null instead of
                // throwing.
                return null;
            }
        }

        /// <summary>
        /// Gives the last day the value covers: year only gives December 31, and 2016 with month 2
        /// gives February 29 through DaysInMonth.
        /// </summary>
        public DateTime? ToLastMatchingDateTime()
        {
            if (!Year.HasValue || Year.Value == 0) return null;
            if (!Month.HasValue) return new DateTime(Year.Value, 12, 31);
            if (!Day.HasValue) return new DateTime(Year.Value, Month.Value, DateTime.DaysInMonth(Year.Value, Month.Value));
            return ToDateTime();
        }

        /// <summary>
        /// Uses the invariant culture so month names are always English abbreviations, e.g.
        /// 2015-Apr-03, 2015-Apr or 2015; a value that ToDateTime rejects prints as an empty
        /// string.
        /// </summary>
        public override string ToString()
        {
            var time = ToDateTime();
            if (!time.HasValue) return string.Empty;
            if (Day.HasValue) return time.Value.ToString(defaultPR3DateFormat, CultureInfo.InvariantCulture);
            if (Month.HasValue) return time.Value.ToString(defaultPR3DateFormatWithoutDay, CultureInfo.InvariantCulture);
            return time.Value.ToString(yearOnlyFormat, CultureInfo.InvariantCulture);
        }

        #region Equals Members

        [JsonIgnore]
        public string DisplayValue
        {
            get { return ToString(); }
        }
        public bool Equals(PartialDate other)
        {
            // A null argument counts as equal to an instance that is not a valid date, such as one
            // with no year.
            if (other == null) return !IsValidDate;
            // Each part must be either missing on both sides or present and equal on both sides,
            // so 2015 and 2015-Jan are not equal.
            if (other.Year.HasValue == Year.HasValue &&
                (!Year.HasValue || other.Year.Value.Equals(Year.Value)) &&
                other.Month.HasValue == Month.HasValue &&
                (!Month.HasValue || other.Month.Value.Equals(Month.Value)) &&
                other.Day.HasValue == Day.HasValue &&
                (!Day.HasValue || other.Day.Value.Equals(Day.Value)))
                return true;
            return false;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as PartialDate);
        }

        [JsonIgnore]
        public bool IsValidDate
        {
            // Requires a year, and a day is allowed only together with a month.
            get { return Year != null && (Day == null || Month != null); }
        }

        #endregion Equals Members

        #region IComparable Members

        /// <summary>
        /// Orders part by part, with a missing part sorting first: 2015 &lt; 2015-Mar &lt;
        /// 2015-Mar-01. Null, or a value without a year, sorts below any value that has a year.
        /// </summary>
        public int CompareTo(PartialDate other)
        {
            if (other == null || other.Year == null)
                return Year == null ? 0 : 1;
            if (Year == null)
                return -1;
            var temp = Year.Value.CompareTo(other.Year);
            if (temp != 0)
                return temp;

            // With equal years, two values that both lack a month are equal regardless of their
            // days.
            if (Month == null && other.Month == null)
                return 0;
            if (Month == null)
                return -1;
            if (other.Month == null)
                return 1;

            var val = Month.Value.CompareTo(other.Month);
            if (val != 0)
                return val;

            if (Day == null && other.Day == null)
                return 0;
            if (Day == null)
                return -1;
            if (other.Day == null)
                return 1;

            return Day.Value.CompareTo(other.Day.Value);
        }

        public int CompareTo(object obj)
        {
            // Any argument that is not a PartialDate becomes null and so sorts below this instance
            // when it has a year.
            return CompareTo(obj as PartialDate);
        }

        #endregion IComparable Members

        #region Operators
        /// <summary>
        /// A null left operand counts as smaller than any non-null value; a non-null left operand
        /// follows CompareTo.
        /// </summary>
        public static bool operator <(PartialDate us, PartialDate them)
        {
            if (us == null)
                return them != null;
            return us.CompareTo(them) < 0;
        }

        public static bool operator >(PartialDate us, PartialDate them)
        {
            // Null is never greater than anything.
            if (us == null)
                return false;
            return us.CompareTo(them) > 0;
        }

        public static bool operator <=(PartialDate us, PartialDate them)
        {
            // Null is always less than or equal.
            if (us == null)
                return true;
            return us.CompareTo(them) <= 0;
        }

        public static bool operator >=(PartialDate us, PartialDate them)
        {
            // Null is greater than or equal only to another null.
            if (us == null)
                return them == null;
            return us.CompareTo(them) >= 0;
        }
        #endregion Operators
    }
}
