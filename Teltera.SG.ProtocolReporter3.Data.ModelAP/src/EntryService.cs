/*
 * Supplies fixed lists of the entry article codes that allow a final report, an update or an as-of
 * date. Requests for editor columns are passed through to the injected EntryEditorColumnsFactory.
 */
using Teltera.SG.ProtocolReporter3.Data.Common.Templates;

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP
{
    public class EntryService
    {
        private EntryEditorColumnsFactory _entryEditorColumnsFactory;

        public EntryService(EntryEditorColumnsFactory entryEditorColumnsFactory)
        {
            _entryEditorColumnsFactory = entryEditorColumnsFactory;
        }

        /// <summary>
        /// Holds the same codes as the update list, except for "2.a.(v) State Total", which may be
        /// updated and dated but is not given a final report.
        /// </summary>
        public string[] GetEntriesThatAllowFinalReport()
        {
            return new string[] { "2.a.(i)", "2.a.(iii)", "2.a.(iv)", "2.a.(v) Mine/Plant", "2.a.(vi)(a)", "2.a.(vii)", "2.a.(x)", "2.b.(i)" };
        }

        /// <summary>
        /// Returns entries that can be updated.
        /// </summary>
        public string[] GetEntriesThatCanBeUpdated()
        {
            // A new array is built on every call, so a caller that changes the returned array
            // affects no later caller.
            return new string[] { "2.a.(i)", "2.a.(iii)", "2.a.(iv)", "2.a.(v) Mine/Plant", "2.a.(v) State Total", "2.a.(vi)(a)", "2.a.(vii)", "2.a.(x)", "2.b.(i)" };
        }

        public string[] GetEntriesThatAllowAsOfDate()
        {
             return new string[] { "2.a.(i)", "2.a.(iii)", "2.a.(iv)", "2.a.(v) Mine/Plant", "2.a.(v) State Total", "2.a.(vi)(a)", "2.a.(vii)", "2.a.(x)", "2.b.(i)" };
        }

        /// <summary>
        /// The article code goes unchanged to the factory, and its result is returned as is.
        /// </summary>
        public EntryColumn[] GetEntryEditorColumns(string apArticle)
        {
            return _entryEditorColumnsFactory.CreateColumns(apArticle);
        }
    }
}
