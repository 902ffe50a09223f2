using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;
using System.Xml.Serialization;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Lookups;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Validation
{
    public static class ValidationHelpers
    {
        private static readonly DateTime EarlyDate = new DateTime(1900, 1, 1);

        public static bool IsDateWithinReasonableRange(DateTime? dateTime)
        {
            if (dateTime != null)
            {
                return dateTime.Value.Date >= EarlyDate;
            }
            return true;
        }

        public static bool IsDateWithinReasonableRange(PartialDate date)
        {
            if (date.IsValidDate)
            {
                return date.ToDateTime() >= EarlyDate;
            }
            return true;
        }

        /// <summary>
        /// Check if a given DataTable (from any LookupTable) contains the rows imported with the given criteria
        /// </summary>
        /// <param name="table"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public static bool TableContainsRow(DataTable table, Dictionary<string, object> query)
        {
            return LookupHelpers.TableContainsRow(table, query);
        }

        /// <summary>
        /// Check whether the indicated table contains one or more rows matching the given query (assuming the lookup tables
        /// are initialized - if not, returns null)
        /// </summary>
        /// <param name="lookupTableID"></param>
        /// <param name="query">Represents a column name and a value for that column to match</param>
        /// <returns></returns>
        public static bool? HasLookupRow(string lookupTableID, Dictionary<string, object> query, string templateID = null)
        {
            if (!LookupManager.IsInitialized)
            {
                return null;
            }
            LookupTableCollection tables = templateID == null || !LookupManager.Current.DataByTemplate.ContainsKey(templateID) ?
                LookupManager.Current.Data :
                LookupManager.Current.DataByTemplate[templateID];

            if (!tables.Contains(lookupTableID))
            {
                return null;
            }
            bool? result;
            try
            {
                result = TableContainsRow(tables[lookupTableID].Data, query);
            }
            catch
            {
                result = null;
            }
            return result;
        }


        /// <summary>
        /// Get the (string) value of the indicated column where the lookup table's key is the provided key
        /// </summary>
        /// <param name="lookupTableID"></param>
        /// <param name="key"></param>
        /// <param name="columnName"></param>
        /// <returns></returns>
        public static string GetStringValueForLookupKey(string lookupTableID, string key, string columnName, string templateID = null)
        {
            if (!LookupManager.IsInitialized)
            {
                return null;
            }
            LookupTableCollection tables = templateID == null || !LookupManager.Current.DataByTemplate.ContainsKey(templateID) ?
                LookupManager.Current.Data :
                LookupManager.Current.DataByTemplate[templateID];

            if (!tables.Contains(lookupTableID))
            {
                return null;
            }
            try
            {
                object value =  tables[lookupTableID].Data.Rows.Find(key)[columnName];
                return value as string;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Check whether the indicated table contains a row with the indicated key (assuming the lookup tables
        /// are initialized - if not, returns null)
        /// </summary>
        /// <param name="lookupTableID"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static bool? HasLookupKey(string lookupTableID, string key, string templateID = null)
        {

            if (!LookupManager.IsInitialized)
            {
                return null;
            }
            LookupTableCollection tables = templateID == null || !LookupManager.Current.DataByTemplate.ContainsKey(templateID) ?
                LookupManager.Current.Data :
                LookupManager.Current.DataByTemplate[templateID];
            if (!tables.Contains(lookupTableID))
            {
                return null;
            }
            bool? result;
            try
            {
                result = tables[lookupTableID].Data.Rows.Find(key) != null;
            }
            catch
            {
                result = null;
            }
            return result;
        }

        /// <summary>
        /// Check if the indicated key exists in the indicated lookup table (returns false if the tables are not initialized)
        /// </summary>
        /// <param name="lookupTableID"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static bool IsLookupKey(string lookupTableID, string key)
        {
            bool? result = HasLookupKey(lookupTableID, key);
            return result.HasValue && result.Value; 
        }


        /// <summary>
        /// Check if the indicated column has the given value for one or more rows in the given lookup table
        /// (if the tables are not initialized, returns false)
        /// </summary>
        /// <param name="lookupTableID"></param>
        /// <param name="lookupColumn"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool IsLookupData(string lookupTableID, string lookupColumn, string value)
        {
            bool? result = HasLookupRow(lookupTableID, new Dictionary<string, object> { { lookupColumn, value } });
            return result.HasValue && result.Value; 
        }
    }
}
