/*
 * Copies file references from a supplied collection of legacy documents into a declaration's own
 * document list. Each legacy document's Filename may name several files separated by commas, and
 * each one becomes a separate PR3Document. Nothing is added when either the supplied collection or
 * the declaration's DocumentReferences is null.
 */
using System;
using System.Collections.ObjectModel;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Import
{
    public class LegacyDeclarationDocumentsTransformer : LegacyDeclarationTransformer
    {
        private ObservableCollection<PR3Document> _legacyDocReferences;
        public LegacyDeclarationDocumentsTransformer(LegacyDataCollectionChangeTracker dataTracker, ObservableCollection<PR3Document> legacyDocReferences) : base(dataTracker)
        {
            this._legacyDocReferences = legacyDocReferences;
        }

        public override void Execute(PR3Declaration declaration)
        {
            if (_legacyDocReferences != null && declaration.DocumentReferences != null)
            {
                foreach (var doc in _legacyDocReferences)
                {
                    var docNames = doc.Filename;
                    if (docNames != null)
                    {
                        // RemoveEmptyEntries drops only zero-length pieces, so a name is trimmed
                        // after the split. For example, "a.pdf, b.doc" yields two documents:
                        // titles "a" and "b", extensions ".pdf" and ".doc", and the trimmed full
                        // names as OriginalFilename.
                        foreach (var docName in docNames.Split(new string[] { ",", }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            docNames = docName.Trim();
                            declaration.DocumentReferences.Add(new PR3Document()
                                                                    {
                                                                        OriginalFilename = docNames,
                                                                        Title = System.IO.Path.GetFileNameWithoutExtension(docNames),
                                                                        FileExtension = System.IO.Path.GetExtension(docNames)
                                                                    });
                        }
                    }
                }
            }
        }
    }
}
