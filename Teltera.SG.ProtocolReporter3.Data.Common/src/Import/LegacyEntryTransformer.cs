/*
 * Base for transformers that adjust one imported PR3Entry through the overridable Execute, which
 * does nothing here. It keeps the shared change tracker and a culture, which defaults to the
 * current culture. It also gives subclasses helpers to unwrap parenthesised values and to resolve
 * codes against lookup tables held by LookupManager.
 */
using System;
using System.Linq;
using System.Data;
using System.Globalization;
using System.Diagnostics.CodeAnalysis;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Import
{
    public abstract class LegacyEntryTransformer
    {
        protected LegacyDataCollectionChangeTracker dataTracker;
        protected CultureInfo culture;

        public LegacyEntryTransformer(LegacyDataCollectionChangeTracker dataTracker)
            : this(dataTracker, CultureInfo.CurrentCulture)
        {
        }

        public LegacyEntryTransformer(LegacyDataCollectionChangeTracker dataTracker, CultureInfo culture)
        {
            this.dataTracker = dataTracker;
            this.culture = culture;
        }

        public virtual void Execute(PR3Entry entry)
        {
        }

        /// <summary>
        /// Removes one outer pair of parentheses only when the value both starts with "(" and ends
        /// with ")". So "(ii)" gives "ii", "()" gives an empty string, and "(a" is returned
        /// unchanged.
        /// </summary>
        protected string StripParenthesis(string value)
        {
            if (value == null)
            {
                return null;
            }

            if (value.StartsWith("(") && value.EndsWith(")"))
            {
                return value.Substring(1, value.Length - 2);
            }

            return value;
        }

        /// <summary>
        /// A template-specific table takes precedence over the shared table with the same ID. The
        /// result is null when LookupManager is not initialized or neither source has the ID.
        /// </summary>
        protected DataTable GetLookupTable(string tableID, string templateCode)
        {
            if (LookupManager.IsInitialized)
            {
                if (LookupManager.Current.DataByTemplate.ContainsKey(templateCode) &&
                    LookupManager.Current.DataByTemplate[templateCode].Contains(tableID))
                {
                    return LookupManager.Current.DataByTemplate[templateCode][tableID].Data;
                }
                else if (LookupManager.Current.Data.Contains(tableID))
                {
                    return LookupManager.Current.Data[tableID].Data;
                }
            }

            return null;
        }

        /// <summary>
        /// Finds the first row whose valueColumn cell, read as a string, equals value, so
        /// non-string cells never match. On a match, GroupID comes from groupColumn and Description
        /// from descriptionColumn. If a column is absent, GroupID is null and Description falls
        /// back to the value itself.
        /// </summary>
        protected GroupedLookupValue GetGroupedLookupValue(string value, string tableID, string groupColumn, string valueColumn, string descriptionColumn, string templateCode)
        {
            DataTable lookupTable = GetLookupTable(tableID, templateCode);

            var row = lookupTable != null && lookupTable.Columns.Contains(valueColumn) ?
                      lookupTable.AsEnumerable().Where(dr => dr[valueColumn] as string == value).FirstOrDefault() :
                      null;

            if (row != null)
            {
                return new GroupedLookupValue()
                             {
                                 GroupID = lookupTable.Columns.Contains(groupColumn) ? row[groupColumn] as string : null,
                                 Value = value,
                                 Description = lookupTable.Columns.Contains(descriptionColumn) ? row[descriptionColumn] as string : value
                             };
            }
            else
            {
                // A null Value marks that no row matched, while the raw input is kept in
                // Description.
                return new GroupedLookupValue() { GroupID = null, Value = null, Description = value };
            }
        }

    }
}
