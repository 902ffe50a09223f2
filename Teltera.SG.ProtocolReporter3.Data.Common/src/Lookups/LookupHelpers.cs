using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Lookups
{
	public static class LookupHelpers
	{
		/// <summary>
		/// Implements SQL-like query. The query parameter contain pairs of [column]=value, which are used to filter the
		/// given table.
		/// </summary>
		/// <param name="table"></param>
		/// <param name="query"></param>
		/// <returns></returns>
		public static DataView QueryTable(DataTable table, Dictionary<string, object> query)
		{
			var view = new DataView(table);
			var parts = new List<string>();
			// Prepare query
			foreach (var pair in query)
			{
				if (pair.Value != null)
				{
					var value = EscapeValueString(pair.Value.ToString()); // escape ' character
					parts.Add(string.Format("[{0}]='{1}'", pair.Key, value));
				}
				else
					parts.Add(string.Format("[{0}] IS NULL", pair.Key));
			}
			try
			{
				view.RowFilter = string.Join(" AND ", parts.ToArray());
			}
			catch (SyntaxErrorException)
			{
				view.Dispose();
                Common.Logging.LoggingWrapper.Error(string.Format("Failed querying table {0} with expression {1}",
                    table == null ? ("(null)") : (table.TableName), string.Join(" AND ", parts.ToArray())));
				return null;
			}
			return view;
		}

        public static DataView QueryTableByPrefix(DataTable table, Dictionary<string, object> query)
        {
            var view = new DataView(table);
            var parts = new List<string>();
            // Prepare query
            foreach (var pair in query)
            {
                if (pair.Value != null)
                {
                    var value = EscapeLikeValue(EscapeValueString(pair.Value.ToString())); // escape ' and wildcard characters
                    parts.Add(string.Format("[{0}] LIKE '{1}%'", pair.Key, value));
                }
                else
                    parts.Add(string.Format("[{0}] IS NULL", pair.Key));
            }
            try
            {
                view.RowFilter = string.Join(" AND ", parts.ToArray());
            }
            catch (SyntaxErrorException)
            {
                view.Dispose();
                Common.Logging.LoggingWrapper.Error(string.Format("Failed querying table {0} with expression {1}",
                    table == null ? ("(null)") : (table.TableName), string.Join(" AND ", parts.ToArray())));
                return null;
            }
            return view;
        }


        private static string EscapeValueString(string text)
        {
            text = text.Replace("'", "''");
            return text;
        }

        private static string EscapeLikeValue(string text)
        {
            var sb = new System.Text.StringBuilder(text.Length);
            foreach (var c in text)
            {
                if (c == '*' || c == '%' || c == '[' || c == ']')
                    sb.Append('[').Append(c).Append(']');
                else
                    sb.Append(c);
            }
            return sb.ToString();
        }

		/// <summary>
		/// Implements SQL-like "SELECT COUNT(*) > 0", checks if a row matches the query.
		/// </summary>
		/// <param name="table"></param>
		/// <param name="query"></param>
		/// <returns></returns>
		public static bool TableContainsRow(DataTable table, Dictionary<string, object> query)
		{
			var view = QueryTable(table, query);
			if (view == null)
				return false;
			var count = view.Count;
			view.Dispose();
			return count > 0;
		}

		/// <summary>
		/// Implements SQL-like "SELECT * WHERE [query]".
		/// </summary>
		/// <param name="table"></param>
		/// <param name="query"></param>
		/// <returns></returns>
		public static DataRow GetRowByQuery(DataTable table, Dictionary<string, object> query)
		{
			var view = QueryTable(table, query);
			if (view == null)
				return null;
			var count = view.Count > 0 ? view[0].Row : null;
			view.Dispose();
			return count;
		}

        /// <summary>
        /// Implements SQL-like "SELECT * WHERE [query]".
        /// </summary>
        /// <param name="table"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public static DataRow GetRowByPrefixQuery(DataTable table, Dictionary<string, object> query)
        {
            var view = QueryTableByPrefix(table, query);
            if (view == null)
                return null;
            var count = view.Count > 0 ? view[0].Row : null;
            view.Dispose();
            return count;
        }
        
		/// <summary>
		/// Implements SQL-like "SELECT * WHERE [query]". The row is from
		/// lookup table at given template ID.
		/// </summary>
		public static DataRow GetRowByQuery(string lookupTableID, Dictionary<string, object> query, string templateID = null, LookupManager lookupManager = null)
		{
			var table = GetTableIfExist(lookupTableID, templateID, lookupManager);
			if (table == null)
				return null;
			return GetRowByQuery(table, query);
        }

        /// <summary>
        /// Implements SQL-like "SELECT * WHERE [query]". The row is from
        /// lookup table at given template ID.
        /// </summary>
        public static DataRow GetRowByPrefixQuery(string lookupTableID, Dictionary<string, object> query, string templateID = null, LookupManager lookupManager = null)
        {
            var table = GetTableIfExist(lookupTableID, templateID, lookupManager);
            if (table == null)
                return null;
            return GetRowByPrefixQuery(table, query);
        }

        public static DataTable GetTableIfExist(string lookupTableID, string templateID = null, LookupManager lookupManager = null)
        {
            if (lookupManager == null)
            {
                if (LookupManager.IsInitialized)
                    lookupManager = LookupManager.Current;
                else
                    return null;
            }

            LookupTableCollection data; // Normal data collection for all templates, or specific data for some template.
            if (templateID != null && (lookupManager.DataByTemplate.ContainsKey(templateID)))
                data = lookupManager.DataByTemplate[templateID];
            else
                data = lookupManager.Data;
            
			// Check lookup exists
			if (!data.Contains(lookupTableID) || data[lookupTableID] == null)
				return null;

			// Do the query
			return data[lookupTableID].Data;
        }

		/// <summary>
		/// Gets a cell (column) string value for given query filter. Similar to SQL "SELECT [column] FROM [table] WHERE [query]".
		/// </summary>
		/// <param name="lookupTableID"></param>
		/// <param name="columnName"></param>
		/// <param name="query"></param>
		/// <param name="templateID"></param>
		/// <param name="lookupManager"></param>
		/// <returns></returns>
		public static string GetStringValueForQuery(string lookupTableID, string columnName, Dictionary<string, object> query, string templateID = null, LookupManager lookupManager = null)
		{
            var table = GetTableIfExist(lookupTableID, templateID, lookupManager);
            if (table == null)
                return null;

			// Do the query
			var row = GetRowByQuery(table, query);
			if (row == null || !row.Table.Columns.Contains(columnName))
				return null;

			return row[columnName] as string;
		}


		/// <summary>
		/// Gets a cell (column) bool value for given query filter. Similar to SQL "SELECT [column] FROM [table] WHERE [query]".
		/// </summary>
		/// <param name="lookupTableID"></param>
		/// <param name="columnName"></param>
		/// <param name="query"></param>
		/// <param name="templateID"></param>
		/// <param name="lookupManager"></param>
		/// <returns></returns>
		public static bool? GetBoolValueForQuery(string lookupTableID, string columnName, Dictionary<string, object> query, string templateID = null, LookupManager lookupManager = null)
		{
            var table = GetTableIfExist(lookupTableID, templateID, lookupManager);
            if (table == null)
                return null;

			// Do the query
			var row = GetRowByQuery(table, query);
			if (row == null || !row.Table.Columns.Contains(columnName))
				return null;

			// Get value
			var value = row[columnName];
			if (value != null  && value != DBNull.Value && value is bool)
			{
				return (bool)value;
			}

			return null;
        }
    }
}
