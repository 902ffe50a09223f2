/*
 * Adds to an entry one new document reference per file name found in the legacy document list,
 * where a single legacy Filename may hold several comma-separated names.
 */
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using System;
using System.Collections.ObjectModel;
using System.IO;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Import
{
    public class LegacyEntryDocumentsTransformer : LegacyEntryTransformer
    {
        /// <summary>
        /// The legacy document references.  Needs to be a reference here for conversion work.  Will not be changed.
        /// </summary>
        private ObservableCollection<PR3Document> _legacyDocReferences;

        public LegacyEntryDocumentsTransformer(LegacyDataCollectionChangeTracker dataTracker,
            ObservableCollection<PR3Document> legacyDocReferences)
            : base(dataTracker)
        {
            _legacyDocReferences = legacyDocReferences;
        }

        public override void Execute(PR3Entry entry)
        {
            // Nothing is added when either collection is null; the legacy documents themselves are
            // left as they are and the data tracker is not touched.
            if (_legacyDocReferences != null && entry.DocumentReferences != null)
            {
                foreach (PR3Document doc in _legacyDocReferences)
                {
                    string fileName = doc.Filename;
                    if (fileName != null)
                    {
                        // doc filename might contain several files with comma delimiter
                        foreach (string fn in fileName.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            // Example: Filename "a.pdf, b.docx" splits into "a.pdf" and " b.docx",
                            // giving Title "a" with extension ".pdf" and Title "b" with ".docx";
                            // empty segments such as those from ",," are dropped by the split.
                            fileName = fn.Trim();
                            entry.DocumentReferences.Add(new PR3Document
                            {
                                OriginalFilename = fileName,
                                Title = Path.GetFileNameWithoutExtension(fileName),
                                FileExtension = Path.GetExtension(fileName)
                            });
                        }
                    }
                }
            }
        }
    }
}
