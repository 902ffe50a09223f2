using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using Teltera.SG.ProtocolReporter3.Data.Common.Logging;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Search
{
    /// <summary>
    /// Stores the indexed results.
    /// </summary>
    public class IndexingResult : IEnumerable<IndexingResult.Field>
    {
        private const bool DETAILED_LOGGING = false;

        public const string INTERNAL_ID = "InternalID";
        public const string DATATYPE = "DeclarationDataType";
        public const string DATATYPE_ENTRY = "Entry";
        public const string DATATYPE_SUBMISSION = "Submission";
        public const string FULLTEXT = "FullText";
        private const string PathSeparator = ".";
        private const string DataSeparator = " ";

        internal string DataType;

        /// <summary>
        /// Debugs the log.
        /// </summary>
        /// <param name="logMessage">The log message.</param>
        /// <param name="args">The arguments.</param>
        private void DebugLog(string logMessage, params string[] args)
        {
        }

        private Dictionary<string, List<Field>> resultsByFieldName = new Dictionary<string, List<Field>>();
        
        private Stack<string> currentPath = new Stack<string>();
        
        private Stack<List<string>> currentFullTextValue = new Stack<List<string>>();
        
        private string prefix = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="IndexingResult"/> class.
        /// </summary>
        public IndexingResult()
        {
            LoggingWrapper.Debug("Starting indexing");
            currentFullTextValue.Push(new List<string>());
        }

        /// <summary>
        /// Starts the indexing.
        /// </summary>
        /// <param name="obj">The object.</param>
        public void StartIndexing(object obj)
        {
            DataType = obj.GetType().FullName;
        }

        public void FinishIndexing()
        {
            LoggingWrapper.Debug("Finishing indexing");
            resultsByFieldName.Remove(FULLTEXT);
            IndexField(FULLTEXT, string.Join(DataSeparator, currentFullTextValue.Peek()), Storage.No, FieldType.String);
        }

        public void IndexSubfield(string name, IIndexable subfield, bool storeCombined = true)
        {
            if (subfield == null)
            {
                return;
            }

            DescendToSubfield(name);
            subfield.IndexForSearch(this);
            ReturnFromSubfield(storeCombined);
        }

        /// <summary>
        /// Indexes the subfield.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="subfield">The subfield.</param>
        public void IndexSubfield(string name, IEnumerable<string> subfield)
        {
            if (subfield == null)
            {
                return;
            }
            
            DebugLog("Indexing list {0}", prefix + "." + name);
            IndexField(name, string.Join(DataSeparator, subfield), Storage.No, FieldType.String);
        }

        /// <summary>
        /// Indexes the subfield.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="subfields">The subfields.</param>
        /// <param name="storeCombined">if set to <c>true</c> [store combined].</param>
        public void IndexSubfield(string name, IEnumerable<IIndexable> subfields, bool storeCombined = true)
        {
            if (subfields == null)
            {
                return;
            }
            
            DescendToSubfield(name);

            foreach (IIndexable obj in subfields)
            {
                if (obj != null)
                {
                    DebugLog("Indexing subfield of type {0}", obj.GetType().FullName);
                    obj.IndexForSearch(this);
                }
            }

            ReturnFromSubfield(storeCombined);
        }

        /// <summary>
        /// Descends to subfield.
        /// </summary>
        /// <param name="attribute">The attribute.</param>
        private void DescendToSubfield(string attribute)
        {
            currentPath.Push(attribute);
            currentFullTextValue.Push(new List<string>());
            RebuildPrefix();

            DebugLog("Indexing subfield {0}", prefix);
        }

        /// <summary>
        /// Returns the from subfield.
        /// </summary>
        /// <param name="storeCombined">if set to <c>true</c> [store combined].</param>
        private void ReturnFromSubfield(bool storeCombined)
        {
            if (currentFullTextValue.Peek().Any())
            {
                currentFullTextValue.ElementAt(1).Add(string.Join(" ", currentFullTextValue.Peek()));

                //Should we also store the combined value?
                if (storeCombined)
                {
                    StoreSubfield();
                }
            }

            currentPath.Pop();
            currentFullTextValue.Pop();
            RebuildPrefix();

            DebugLog("Returning to parent field {0}", prefix);
        }

        /// <summary>
        /// Stores the subfield.
        /// </summary>
        private void StoreSubfield()
        {
            DebugLog("Storing subfield {0}", prefix);
            resultsByFieldName.Remove(prefix);
            IndexField(prefix, string.Join(" ", currentFullTextValue.Peek()));
        }

        /// <summary>
        /// Rebuilds the prefix.
        /// </summary>
        private void RebuildPrefix()
        {
            prefix = string.Join(PathSeparator, currentPath.Reverse());
        }

        /// <summary>
        /// Indexes the specified field.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="field">The field.</param>
        public void IndexField(string name, IIndexField field)
        {
            if (field == null)
            {
                return;
            }

            DebugLog("Indexing field {0} as {1}", prefix, field.GetType().FullName);
            field.IndexAsFieldForSearch(this, name);
        }

        /// <summary>
        /// Indexes the specified field.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        public void IndexField(string name, string value)
        {
            IndexField(name, value, Storage.No, FieldType.String);
        }

        /// <summary>
        /// Indexes the specified field.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        public void IndexField(string name, DateTime? value)
        {
            if (value.HasValue)
            {
                IndexField(name, value, Storage.No, FieldType.Date);
            }
        }

        /// <summary>
        /// Indexes the specified field.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        /// <param name="store">The store.</param>
        internal void IndexField(string name, object value, Storage store, FieldType fieldType)
        {
            if (value == null || (value is string && string.IsNullOrWhiteSpace(value as string)))
            {
                return;
            }

            string fieldName = prefix + (!string.IsNullOrEmpty(prefix) ? PathSeparator : "") + name;
            DebugLog("Indexing field value for {0}", fieldName);
            

            if (fieldType == FieldType.String)
            {
                currentFullTextValue.Peek().Add(value as string);
            }

            bool stored = false;
            if (prefix != name)
            {
                Add(new Field()
                {
                    Name = fieldName,
                    Value = value,
                    Analyzed = store != Storage.StoreDoNotAnalyze,
                    Stored = store != Storage.No,
                    Type = fieldType
                });
                stored = true;
            }

            if (!string.IsNullOrEmpty(prefix) && name != INTERNAL_ID && name != DATATYPE)
            {
                Add(new Field()
                {
                    Name = name,
                    Value = value,
                    Analyzed = store != Storage.StoreDoNotAnalyze,
                    Stored = store != Storage.No,
                    Type = fieldType
                });
                stored = true;
            }

            if (!stored)
            {
                DebugLog("Did not store field {0} with storage type {1}", fieldName, store.ToString());
            }
        }

        /// <value>
        /// Returns an enumerator that iterates through the collection.
        /// </value>
        public IEnumerator<Field> GetEnumerator()
        {
            return resultsByFieldName.SelectMany(kvp => kvp.Value).GetEnumerator();
        }

        /// <summary>
        /// Adds the specified field.
        /// </summary>
        /// <param name="field">The field.</param>
        private void Add(Field field)
        {
            if (!resultsByFieldName.ContainsKey(field.Name))
            {
                resultsByFieldName[field.Name] = new List<Field>();
            }

            resultsByFieldName[field.Name].Add(field);
        }

        /// <summary>
        /// Returns an enumerator that iterates through a collection.
        /// </summary>
        /// <returns>
        /// An <see cref="IEnumerator"/> object that can be used to iterate through the collection.
        /// </returns>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return resultsByFieldName.SelectMany(kvp => kvp.Value).GetEnumerator();
        }



        public enum Storage
        {
            Yes,
            No,
            StoreDoNotAnalyze
        }

        public enum FieldType
        {
            String,
            Date
        }

        public class Field
        {
            public string Name;
            public object Value;
            public bool Stored;
            public bool Analyzed;
            public FieldType Type;
        }
    }
}
