/*
 * Entry record inside a LegacyDeclaration, with an identifier, article reference, document
 * references and key/value pairs as string tuples. Both collections start empty, not null.
 */
using System;
using System.Collections.ObjectModel;

namespace Teltera.SG.ProtocolReporter3.Data.Common.DataTypes
{
    public class LegacyEntry : IDeclarationData
    {
        public String InternalID { get; set; }

        public String APArticle { get; set; }
        public ObservableCollection<PR3Document> DocumentReferences { get; set; }
        public ObservableCollection<Tuple<String, String>> EntryData { get; set; }

        public LegacyEntry()
        {
            DocumentReferences = new ObservableCollection<PR3Document>();
            EntryData = new ObservableCollection<Tuple<string, string>>();
        }
    }
}
