using System.Collections.Generic;
using System.Linq;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Lookups
{
    /// <summary>
    /// Describes a lookup table: its ID, display name, primary key, type, text columns, flag (bool)
    /// columns and column default values
    /// </summary>
    public class LookupStructure
    {
        /// <summary>
        /// Column holding the name of the lookup file a row came from
        /// </summary>
        internal const string SOURCE_COLUMN = "__SOURCE__";

        /// <summary>
        /// Column holding the name of the lookup file whose row was overridden
        /// </summary>
        internal const string PREVIOUS_SOURCE_COLUMN = "__PREVIOUS_SOURCE__";

        public string ID { get; private set; }

        public string DisplayName { get; private set; }

        public string PrimaryKey { get; private set; }

        public LookupTableType LookupType { get; set; }

        public List<string> Columns { get; private set; }

        public List<string> Flags { get; private set; }

        public Dictionary<string, object> DefaultValues { get; private set; }

        public LookupStructure(string id, string displayName, string primaryKey
            , LookupTableType lookupType
            , string[] columns, string[] flags = null
            , Dictionary<string, object> defaultValues = null)
        {
            ID = id;
            DisplayName = displayName;
            PrimaryKey = primaryKey;
            LookupType = lookupType;
            Columns = columns != null ? columns.ToList() : new List<string>();
            Flags = flags != null ? flags.ToList() : new List<string>();
            DefaultValues = defaultValues != null ? new Dictionary<string, object>(defaultValues) : new Dictionary<string, object>();
        }

        /// <summary>
        /// True if the primary key, a column or a flag uses a name reserved for the source columns
        /// </summary>
        public bool AreReservedNamesUsed()
        {
            return IsReservedName(PrimaryKey) || Columns.Any(IsReservedName) || Flags.Any(IsReservedName);
        }

        /// <summary>
        /// True for the names of the columns that track where a row came from
        /// </summary>
        public static bool IsReservedName(string name)
        {
            return name == SOURCE_COLUMN || name == PREVIOUS_SOURCE_COLUMN;
        }
    }
}
