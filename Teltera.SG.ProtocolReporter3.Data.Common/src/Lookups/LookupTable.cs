using System;
using System.Data;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Lookups
{
    /// <summary>
    /// The data of one lookup table. Columns are strings, flags are bools, and every table also has
    /// the __SOURCE__ and __PREVIOUS_SOURCE__ columns.
    /// </summary>
    public class LookupTable
    {
        public string ID { get; private set; }

        public string DisplayName { get; private set; }

        public LookupTableType LookupType { get; private set; }

        public DataTable Data { get; private set; }

        public LookupTable(LookupStructure structure)
        {
            ID = structure.ID;
            Data = new DataTable(structure.ID);
            Data.Columns.Add(LookupStructure.SOURCE_COLUMN, typeof(string));
            Data.Columns.Add(LookupStructure.PREVIOUS_SOURCE_COLUMN, typeof(string));
            ApplyStructure(structure);
        }

        private LookupTable(LookupTable source)
        {
            ID = source.ID;
            DisplayName = source.DisplayName;
            LookupType = source.LookupType;
            Data = source.Data.Copy();
        }

        /// <summary>
        /// Ensures the table has the columns, flags, primary key and default values of the structure
        /// </summary>
        internal void ApplyStructure(LookupStructure structure)
        {
            DisplayName = structure.DisplayName;
            LookupType = structure.LookupType;

            if (!string.IsNullOrEmpty(structure.PrimaryKey) && !Data.Columns.Contains(structure.PrimaryKey))
            {
                Data.Columns.Add(structure.PrimaryKey, typeof(string));
            }
            foreach (string col in structure.Columns)
            {
                if (!Data.Columns.Contains(col))
                {
                    Data.Columns.Add(col, typeof(string));
                }
            }
            foreach (string flag in structure.Flags)
            {
                if (!Data.Columns.Contains(flag))
                {
                    Data.Columns.Add(flag, typeof(bool));
                }
            }
            foreach (var defaultValue in structure.DefaultValues)
            {
                if (Data.Columns.Contains(defaultValue.Key))
                {
                    Data.Columns[defaultValue.Key].DefaultValue = defaultValue.Value ?? DBNull.Value;
                }
            }
            if (Data.PrimaryKey.Length == 0 && !string.IsNullOrEmpty(structure.PrimaryKey))
            {
                Data.PrimaryKey = new[] { Data.Columns[structure.PrimaryKey] };
            }
        }

        /// <summary>
        /// Finds the row with the same primary key value, or null if the table has no primary key
        /// </summary>
        internal DataRow FindRow(object key)
        {
            if (Data.PrimaryKey.Length == 0 || key == null || key == DBNull.Value)
                return null;
            return Data.Rows.Find(key);
        }

        internal LookupTable Copy()
        {
            return new LookupTable(this);
        }
    }
}
