/*
 * Gives sort comparers one compare helper for each type. Every nullable helper reads the shared
 * SortDirection property, so a caller sets that property before each call. Descending is the exact
 * mirror of ascending. Nulls sort before any value when ascending and after every value when
 * descending, and two nulls compare equal.
 */
namespace Teltera.SG.ProtocolReporter3.Controls.Common.Converters
{
    using System;
    using System.ComponentModel;

    using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
    public class PR3SorterBase
    {
        /// <summary>
        /// Not read in this class; PR3SubmissionSorter walks it to choose which properties to
        /// compare and in which direction.
        /// </summary>
        public SortDescriptionCollection SortDescriptions { get; set; }
        /// <summary>
        /// Read by every helper below; it starts as Ascending, the zero value of the enum, until a
        /// caller sets it.
        /// </summary>
        public ListSortDirection SortDirection { get; set; }

        /// <summary>
        /// Returns negative, zero or positive like CompareTo. Example, ascending: (null, "a") gives
        /// -1 and ("b", "a") gives a positive value. Descending, the same pairs give 1 and a
        /// negative value.
        /// </summary>
        public int StringCompare(string str1, string str2)
        {
            if (SortDirection == ListSortDirection.Ascending)
            {
                bool isStr1Null = (str1 == null);
                bool isStr2Null = (str2 == null);
                // XOR is true when exactly one side is null; the null side then goes first, with
                // no call to CompareTo.
                if (isStr1Null ^ isStr2Null)
                {
                    if (isStr1Null)
                    { return -1; }
                    else
                    { return 1; }
                }
                if (isStr1Null && isStr2Null)
                { return 0; }
                // Both strings are non-null here, so CompareTo cannot throw; it compares by the
                // current culture, so the order can change with culture settings.
                return str1.CompareTo(str2);
            }
            else
            {
                bool isStr1Null = (str1 == null);
                bool isStr2Null = (str2 == null);
                if (isStr1Null ^ isStr2Null)
                {
                    if (isStr1Null)
                    { return 1; }
                    else
                    { return -1; }
                }
                if (isStr1Null && isStr2Null)
                { return 0; }
                // Swapping the operands reverses the order without negating the result.
                return str2.CompareTo(str1);
            }
        }

        public int DateTimeCompare(DateTime? dt1, DateTime? dt2)
        {
            if (SortDirection == ListSortDirection.Ascending)
            {
                bool isDt1Null = (dt1 == null);
                bool isDt2Null = (dt2 == null);
                if (isDt1Null ^ isDt2Null)
                {
                    if (isDt1Null)
                    { return -1; }
                    else
                    { return 1; }
                }
                if (isDt1Null && isDt2Null)
                { return 0; }
                // Both values are present here, so the casts cannot throw; DateTime.CompareTo
                // compares ticks and ignores Kind.
                return((DateTime)dt1).CompareTo((DateTime)dt2);
            }
            else
            {
                bool isDt1Null = (dt1 == null);
                bool isDt2Null = (dt2 == null);
                if (isDt1Null ^ isDt2Null)
                {
                    if (isDt1Null)
                    { return 1; }
                    else
                    { return -1; }
                }
                if (isDt1Null && isDt2Null)
                { return 0; }
                return ((DateTime)dt2).CompareTo((DateTime)dt1);
            }
        }

        /// <summary>
        /// Same null rules as the other helpers. Example, descending: (3, 7) gives a positive
        /// value, so 7 sorts first, and (null, 7) gives 1.
        /// </summary>
        public int IntCompare(int? int1, int? int2)
        {
            if (SortDirection == ListSortDirection.Ascending)
            {
                bool isInt1Null = (int1 == null);
                bool isInt2Null = (int2 == null);
                if (isInt1Null ^ isInt2Null)
                {
                    if (isInt1Null)
                    { return -1; }
                    else
                    { return 1; }
                }
                if (isInt1Null && isInt2Null)
                { return 0; }
                return ((int)int1).CompareTo((int)int2);
            }
            else
            {
                bool isInt1Null = (int1 == null);
                bool isInt2Null = (int2 == null);
                if (isInt1Null ^ isInt2Null)
                {
                    if (isInt1Null)
                    { return 1; }
                    else
                    { return -1; }
                }
                if (isInt1Null && isInt2Null)
                { return 0; }
                return ((int)int2).CompareTo((int)int1);
            }
        }

        /// <summary>
        /// Neither value can be null; false sorts before true when ascending and after true when
        /// descending.
        /// </summary>
        public int BoolCompare(bool bool1, bool bool2)
        {
            if (SortDirection == ListSortDirection.Ascending)
            {
                return (bool1.CompareTo(bool2));
            }
            else
            {
                return (bool2.CompareTo(bool1));
            }
        }

    }
}
