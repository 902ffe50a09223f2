/*
 * Declaration record holding an identifier, an article reference, free key/value pairs as string
 * tuples, document references and nested entries. The constructor creates every collection empty,
 * so a new instance starts with no null lists, though the setters allow replacing them.
 */
using System;
using System.Collections.ObjectModel;

namespace Teltera.SG.ProtocolReporter3.Data.Common.DataTypes
{
    public class LegacyDeclaration : IDeclarationData
    {
        public String InternalID { get; set; }

        public String APArticle { get; set; }
        public ObservableCollection<Tuple<String, String>> DeclarationData { get; set; }
        public ObservableCollection<PR3Document> DocumentReferences { get; set; }

        public ObservableCollection<LegacyEntry> Entries { get; set; }

        public LegacyDeclaration()
        {
            DeclarationData = new ObservableCollection<Tuple<string, string>>();
            DocumentReferences = new ObservableCollection<PR3Document>();
            Entries = new ObservableCollection<LegacyEntry>();
        }
    }
}
