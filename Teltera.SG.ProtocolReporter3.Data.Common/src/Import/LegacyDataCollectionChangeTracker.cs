using System;
using System.Collections.Generic;
using System.Linq;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using System.Globalization;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Import
{
    public class LegacyDataCollectionChangeTracker
    {
        /// <summary>
        /// The values associated with keys
        /// </summary>
        List<LegacyDataItemTracked> Values { get; set; }

        public LegacyDataCollectionChangeTracker(ICollection<Tuple<string/*key*/, string/*value*/>> values)
        {
            // now we convert each item into a tracked item with a boolean flag to remember if data was converted from the value
            Values = (from v in values
                      select new LegacyDataItemTracked
                          {
                              Key = v.Item1,
                              Value = v.Item2,
                              Visited = false
                          }).ToList<LegacyDataItemTracked>();
        }

        /// <summary>
        /// Check to see if key exists
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public bool IsKeyExist(string key)
        {
            return Values.Any<LegacyDataItemTracked>(v => v.Key == key);
        }

        /// <summary>
        /// Return the first occurrence of a string value for any of the keys
        /// </summary>
        /// <param name="keys"></param>
        /// <returns></returns>
        public string FirstValueForKeys(params string[] keys)
        {
            LegacyDataItemTracked dataItem = (from tuple in Values where keys.Contains<string>(tuple.Key) select tuple).FirstOrDefault<LegacyDataItemTracked>();
            if (dataItem != null)
            {
                dataItem.Visited = true;
                return dataItem.Value;
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Return the first occurrence of a LegacyDataItemTracked data item when match is found
        /// </summary>
        /// <param name="keys"></param>
        /// <returns></returns>
        public LegacyDataItemTracked ValueForKeys(params string[] keys)
        {
            return (from tuple in Values where keys.Contains<string>(tuple.Key) select tuple).FirstOrDefault<LegacyDataItemTracked>();
        }
        /// <summary>
        /// Return the first occurrence of a int32 value for any of the keys
        /// </summary>
        /// <param name="keys"></param>
        /// <returns></returns>
        public int? FirstIntValueForKeys(params string[] keys)
        {
            LegacyDataItemTracked dataItem = (from v in Values where keys.Contains<string>(v.Key) select v).FirstOrDefault<LegacyDataItemTracked>();
            int i;
            if (dataItem != null &&
                int.TryParse(dataItem.Value, out i))
            {
                dataItem.Visited = true;
                return i;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Return the first occurrence of a decimal data value for any of the keys
        /// </summary>
        /// <param name="keys"></param>
        /// <returns></returns>
        public decimal? FirstDecimalValueForKeys(params string[] keys)
        {
            LegacyDataItemTracked dataItem = (from v in Values where keys.Contains<string>(v.Key) select v).FirstOrDefault<LegacyDataItemTracked>();
            decimal d;
            if (dataItem != null &&
                decimal.TryParse(dataItem.Value, out d))
            {
                dataItem.Visited = true;
                return d;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Return the first occurrence of a non-negative integer (from 0 to UInt32.MaxValue) data value for any of the keys
        /// </summary>
        /// <param name="keys"></param>
        /// <returns></returns>
        public uint? FirstUIntValueForKeys(params string[] keys)
        {
            LegacyDataItemTracked dataItem = (from v in Values where keys.Contains<string>(v.Key) select v).FirstOrDefault<LegacyDataItemTracked>();
            uint num;
            if (dataItem != null &&
                uint.TryParse(dataItem.Value, out num))
            {
                dataItem.Visited = true;
                return num;
            }
            else
            {
                return null;
            }

        }

        /// <summary>
        /// Return the first occurrence of a DateTime data value for any of the keys
        /// </summary>
        /// <param name="keys"></param>
        /// <returns></returns>
        public DateTime? FirstDateTimeValueForKeys(params string[] keys)
        {
            LegacyDataItemTracked dataItem = (from v in Values where keys.Contains<string>(v.Key) select v).FirstOrDefault<LegacyDataItemTracked>();
            DateTime d;
            if (dataItem != null &&
                DateTime.TryParse(dataItem.Value, out d))
            {
                dataItem.Visited = true;
                return d;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Return the first occurrence of a PR3Quantity data value for any of the keys using the prescribed culture to parse by
        /// </summary>
        /// <param name="culture"></param>
        /// <param name="keys"></param>
        /// <returns></returns>
        public PR3Quantity FirstPR3QuantityValueForKeys(CultureInfo culture, params string[] keys)
        {
            LegacyDataItemTracked dataItem = (from v in Values where keys.Contains<string>(v.Key) select v).FirstOrDefault<LegacyDataItemTracked>();
            PR3Quantity q;
            if (dataItem != null &&
                PR3QuantityParser.TryParse(dataItem.Value, out q, culture))
            {
                dataItem.Visited = true;
                return q;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Return the first occurrence of a PR3Quantity data value for any of the keys
        /// </summary>
        /// <param name="keys"></param>
        /// <returns></returns>
        public PR3Quantity FirstPR3QuantityValueForKeys(params string[] keys)
        {
            return FirstPR3QuantityValueForKeys(CultureInfo.CurrentCulture, keys);
        }

        /// <summary>
        /// Return the first occurrence of a PR3Location data value for any of the keys
        /// </summary>
        /// <param name="keys"></param>
        /// <returns></returns>
        public PR3Location FirstPR3LocationValueForKeys(params string[] keys)
        {
            LegacyDataItemTracked dataItem = (from v in Values where keys.Contains<string>(v.Key) select v).FirstOrDefault<LegacyDataItemTracked>();
            if (dataItem != null &&
                !string.IsNullOrWhiteSpace(dataItem.Value))
            {
                dataItem.Visited = true;
                return new PR3Location { Address = dataItem.Value };
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Return the first occurrence of a ForeignCollaboration data type
        /// </summary>
        /// <param name="keys"></param>
        /// <returns></returns>
        public ForeignCollaboration FirstForeignCollaborationForKeys(params string[] keys)
        {
            LegacyDataItemTracked dataItem = (from v in Values where keys.Contains<string>(v.Key) select v).FirstOrDefault<LegacyDataItemTracked>();

            ForeignCollaboration collab;
            if (dataItem != null &&
                ForeignCollaboration.TryParseLegacy(dataItem.Value, out collab))
            {
                dataItem.Visited = true;
                return collab;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Return the first occurrence of an OrganizationInvolvement data type
        /// </summary>
        /// <param name="keys"></param>
        /// <returns></returns>
        public OrganizationInvolvement FirstOrganizationInvolvementForKeys(params string[] keys)
        {
            LegacyDataItemTracked dataItem = (from v in Values where keys.Contains<string>(v.Key) select v).FirstOrDefault<LegacyDataItemTracked>();

            OrganizationInvolvement orgs;
            if (dataItem != null &&
                OrganizationInvolvement.TryParseLegacy(dataItem.Value, out orgs))
            {
                dataItem.Visited = true;
                return orgs;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Return the first occurrence of two Start/End date time values for any of the keys
        /// </summary>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <param name="keys"></param>
        /// <returns></returns>
        public bool FirstDateRangeValuesForKeys(out DateTime? startDate, out DateTime? endDate, params string[] keys)
        {
            bool ret = false;
            startDate = null;
            endDate = null;
            DateTime d, d2;

            LegacyDataItemTracked dataItem = (from v in Values where keys.Contains<string>(v.Key) select v).FirstOrDefault<LegacyDataItemTracked>();
            // now we need to match the value against the regexp below to confirm that this data item contains date range data (ex. 2016-01-01 to 2016-01-02)
            if (dataItem != null &&
                !string.IsNullOrWhiteSpace(dataItem.Value))
            {
                var regex = new System.Text.RegularExpressions.Regex(@"(\d{4}-\d{2}-\d{2}) to (\d{4}-\d{2}-\d{2})");
                var match = regex.Match(dataItem.Value);
                if (match.Success &&
                    DateTime.TryParse(match.Groups[1].ToString(), out d) &&
                    DateTime.TryParse(match.Groups[2].ToString(), out d2))
                {
                    // these are our dates
                    startDate = d;
                    endDate = d2;
                    // flag success
                    ret = true;
                    dataItem.Visited = true;
                }
            }
            return ret;
        }

        /// <summary>
        /// Take not visited values and make text values out of them
        /// </summary>
        /// <returns></returns>
        public string UnvisitedValuesToComments()
        {
            return (from v in Values
                    where !v.Visited &&
                        !string.IsNullOrWhiteSpace(v.Value)
                    select string.Format("{0}: {1}", v.Key, v.Value)).Aggregate<string, string>("", (a, b) => a + b + Environment.NewLine).TrimEnd();
        }
    }
}
