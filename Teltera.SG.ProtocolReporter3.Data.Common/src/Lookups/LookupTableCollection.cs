using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using Teltera.SG.ProtocolReporter3.Data.Common.Logging;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Lookups
{
    /// <summary>
    /// A set of lookup tables keyed by ID: the data of one lookup file, the internal data, or the
    /// merged data of several of them
    /// </summary>
    public class LookupTableCollection : KeyedCollection<string, LookupTable>
    {
        /// <summary>
        /// Name of the lookup file the data came from
        /// </summary>
        public string Filename { get; set; }

        /// <summary>
        /// Template the lookup file is for; null or empty for all templates
        /// </summary>
        public string TemplateID { get; set; }

        /// <summary>
        /// Merge order: data with a lower priority overrides data with a higher one
        /// </summary>
        public int Priority { get; set; }

        /// <summary>
        /// Header of the lookup file the data came from
        /// </summary>
        public LookupFileHeader FileHeader { get; set; }

        public LookupTableCollection()
        {
        }

        /// <summary>
        /// Creates an empty table for each structure
        /// </summary>
        public LookupTableCollection(LookupStructureCollection structure)
        {
            if (structure != null)
            {
                foreach (var struc in structure)
                {
                    Add(new LookupTable(struc));
                }
            }
        }

        /// <summary>
        /// Creates a table for each structure and fills them from a lookup file
        /// </summary>
        public LookupTableCollection(LookupStructureCollection structure, LookupFile file, int priority)
            : this(structure)
        {
            Priority = priority;
            LoadData(file);
        }

        protected override string GetKeyForItem(LookupTable item)
        {
            return item.ID;
        }

        /// <summary>
        /// Adds the rows of a lookup file to the tables; a row replaces the one with the same primary
        /// key. Tables of the file that are not in the collection are skipped.
        /// </summary>
        public void LoadData(LookupFile file)
        {
            Filename = file.Filename;
            FileHeader = file.Header;
            TemplateID = file.Header != null ? file.Header.AssociatedTemplateID : null;

            if (file.LookupLists == null)
                return;

            foreach (LookupFileTable fileTable in file.LookupLists)
            {
                if (fileTable == null || fileTable.ID == null || !Contains(fileTable.ID))
                {
                    LoggingWrapper.Debug("Skipping unregistered lookup table '{0}' in file '{1}'", fileTable != null ? fileTable.ID : null, file.Filename);
                    continue;
                }
                if (fileTable.LookupData == null)
                    continue;

                LookupTable table = this[fileTable.ID];
                DataColumn[] primaryKey = table.Data.PrimaryKey;
                foreach (Dictionary<string, string> values in fileTable.LookupData)
                {
                    if (values == null)
                        continue;

                    DataRow row = table.Data.NewRow();
                    foreach (var pair in values)
                    {
                        if (!table.Data.Columns.Contains(pair.Key) || pair.Key == LookupStructure.SOURCE_COLUMN)
                            continue;
                        row[pair.Key] = ParseValue(table.Data.Columns[pair.Key], pair.Value);
                    }
                    row[LookupStructure.SOURCE_COLUMN] = (object)file.Filename ?? DBNull.Value;

                    if (primaryKey.Length > 0)
                    {
                        if (row.IsNull(primaryKey[0]) || string.IsNullOrEmpty(row[primaryKey[0]] as string))
                            continue;
                        DataRow existing = table.FindRow(row[primaryKey[0]]);
                        if (existing != null)
                            table.Data.Rows.Remove(existing);
                    }
                    table.Data.Rows.Add(row);
                }
            }
        }

        private static object ParseValue(DataColumn column, string value)
        {
            if (value == null)
                return DBNull.Value;
            if (column.DataType == typeof(bool))
            {
                bool flag;
                return bool.TryParse(value, out flag) ? (object)flag : DBNull.Value;
            }
            return value;
        }

        /// <summary>
        /// Ensures the collection has a table with the given structure
        /// </summary>
        public void ApplyStructure(LookupStructure structure)
        {
            if (Contains(structure.ID))
            {
                this[structure.ID].ApplyStructure(structure);
            }
            else
            {
                Add(new LookupTable(structure));
            }
        }

        /// <summary>
        /// Merges the rows of another collection into this one; its rows override the rows with the
        /// same primary key, which are recorded as the previous source
        /// </summary>
        public void Merge(LookupTableCollection other)
        {
            foreach (LookupTable otherTable in other)
            {
                if (!Contains(otherTable.ID))
                {
                    Add(otherTable.Copy());
                    continue;
                }

                DataTable target = this[otherTable.ID].Data;
                foreach (DataRow otherRow in otherTable.Data.Rows)
                {
                    DataRow row = null;
                    if (target.PrimaryKey.Length > 0 && otherTable.Data.Columns.Contains(target.PrimaryKey[0].ColumnName))
                    {
                        row = this[otherTable.ID].FindRow(otherRow[target.PrimaryKey[0].ColumnName]);
                    }
                    bool add = row == null;
                    object previousSource = add ? DBNull.Value : row[LookupStructure.SOURCE_COLUMN];
                    if (add)
                    {
                        row = target.NewRow();
                    }

                    foreach (DataColumn column in otherTable.Data.Columns)
                    {
                        if (target.Columns.Contains(column.ColumnName))
                        {
                            row[column.ColumnName] = otherRow[column];
                        }
                    }
                    if (!add && row.IsNull(LookupStructure.PREVIOUS_SOURCE_COLUMN))
                    {
                        row[LookupStructure.PREVIOUS_SOURCE_COLUMN] = previousSource;
                    }

                    if (add)
                    {
                        target.Rows.Add(row);
                    }
                }
            }
        }

        /// <summary>
        /// Writes the data of all tables to a lookup file; the __SOURCE__ column is left out
        /// </summary>
        public LookupFile ToLookupFile(DateTime? releaseDate, string author, string associatedTemplateID)
        {
            var tables = new List<LookupFileTable>();
            foreach (LookupTable table in this)
            {
                var lookupData = new List<Dictionary<string, string>>();
                foreach (DataRow row in table.Data.Rows)
                {
                    var values = new Dictionary<string, string>();
                    foreach (DataColumn column in table.Data.Columns)
                    {
                        if (column.ColumnName == LookupStructure.SOURCE_COLUMN)
                            continue;
                        values[column.ColumnName] = row.IsNull(column) ? null : row[column].ToString();
                    }
                    lookupData.Add(values);
                }
                tables.Add(new LookupFileTable { ID = table.ID, LookupData = lookupData });
            }

            return new LookupFile
            {
                Filename = Filename,
                Header = new LookupFileHeader
                {
                    ReleaseDate = releaseDate,
                    Author = author,
                    AssociatedTemplateID = associatedTemplateID
                },
                LookupLists = tables
            };
        }

        /// <summary>
        /// Creates a copy with copies of all the tables
        /// </summary>
        public LookupTableCollection Copy()
        {
            var copy = new LookupTableCollection
            {
                Filename = Filename,
                TemplateID = TemplateID,
                Priority = Priority,
                FileHeader = FileHeader
            };
            foreach (LookupTable table in this)
            {
                copy.Add(table.Copy());
            }
            return copy;
        }
    }
}
