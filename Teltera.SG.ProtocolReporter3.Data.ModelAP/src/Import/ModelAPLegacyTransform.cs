/*
 * Builds current-model submissions, declarations and entries from legacy import records by running
 * a fixed sequence of field converters over each one. Objects are created through the plugin's
 * ModelAPObjectFactory for the record's article. They are then filled by converters picked from a
 * table keyed by name or article. A declaration's entries are converted one by one and appended to
 * it, and for article 2.a.(iii) each entry takes the declaration's site name. Every declaration
 * and every entry gets a fresh table whose converters all share one change tracker.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Import;
using Teltera.SG.ProtocolReporter3.Data.Common.Templates;
using Teltera.SG.ProtocolReporter3.Data.Common.Validation;
using Teltera.SG.ProtocolReporter3.Data.ModelAP.DataTypes;

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP.Import
{
    public class ModelAPLegacyTransform : LegacyTransformBase
    {
        /// <summary>
        /// Data template whose object factory creates every converted object; the casts below
        /// require that factory to be a ModelAPObjectFactory, or they throw InvalidCastException.
        /// </summary>
        private ModelAPDataTemplate Plugin { get; set; }

        public ModelAPLegacyTransform(ModelAPDataTemplate plugin)
        {
            Plugin = plugin;
        }

        public override PR3Submission InitializeSubmission(string legacySubmissionAPArticle)
        {
            // Get the default data template submission.
            return ((ModelAPObjectFactory)Plugin.ObjectFactory).InitializeSubmission(legacySubmissionAPArticle);
        }

        public override PR3Declaration TransformLegacyDeclaration(PR3Submission submission, LegacyDeclaration legacyDeclaration, PR3EntryStatus entryStatus, CultureInfo culture)
        {
            // If the factory returns null, no converter runs and null is returned.
            PR3Declaration retDeclaration = ((ModelAPObjectFactory)Plugin.ObjectFactory).InitializeDeclaration(legacyDeclaration.APArticle);
            if (retDeclaration != null)
            {
                Dictionary<String, LegacyDeclarationTransformer> transformers = CreateDeclarationTransformers(submission, legacyDeclaration);
                // The converters run in a fixed order against one shared tracker: submission
                // fields, common fields, documents, then the article-specific converter if the
                // table has one, and internal comments last. Articles with no declaration
                // converter of their own, such as 2.a.(i), are filled by the shared converters
                // only.
                transformers["DeclarationSubmissionFields"].Execute(retDeclaration);
                transformers["DeclarationCommonFields"].Execute(retDeclaration);
                transformers["DeclarationDocuments"].Execute(retDeclaration);
                if (transformers.ContainsKey(legacyDeclaration.APArticle)) { transformers[legacyDeclaration.APArticle].Execute(retDeclaration); }
                transformers["DeclarationInternalComments"].Execute(retDeclaration);

                // Process each entry.
                if (legacyDeclaration.Entries != null && retDeclaration.Entries != null)
                {
                    // Entries are converted only when both entry lists are non-null; otherwise the
                    // declaration is returned without converted entries.
                    foreach (LegacyEntry entry in legacyDeclaration.Entries)
                    {
                        PR3Entry retEntry = TransformLegacyEntry(entry, entryStatus, culture);
                        #region MODELAP-SPECIFIC
                        // The site name is copied as each 2.a.(iii) entry is converted, so the
                        // entry carries it from import on; Declaration2a3.RefreshChildObjectData
                        // repeats this copy whenever it is called.
                        if (retDeclaration.APArticle == "2.a.(iii)")
                        {
                            Declaration2a3 declaration2a3 = retDeclaration as Declaration2a3;
                            Entry2a3 entry2a3 = retEntry as Entry2a3;
                            if (entry2a3 != null && declaration2a3 != null)
                            {
                                entry2a3.SiteName = declaration2a3.SiteName;
                            }
                        }
                        #endregion
                        retDeclaration.Entries.Add(retEntry);
                    }
                }
            }
            return retDeclaration;
        }

        /// <summary>
        /// Converts one legacy entry. The factory creates the object for legacyEntry.APArticle,
        /// then common fields, documents, references, the article converter and internal comments
        /// are applied in that order. Unlike declarations, an article with no converter in the
        /// table throws NotImplementedException. Nothing here catches it, so it also ends
        /// TransformLegacyDeclaration for the whole declaration. A null from the factory returns
        /// null.
        /// </summary>
        public PR3Entry TransformLegacyEntry(LegacyEntry legacyEntry, PR3EntryStatus status, CultureInfo culture)
        {
            // Get the data template entry.
            PR3Entry retEntry = ((ModelAPObjectFactory)Plugin.ObjectFactory).InitializeEntry(legacyEntry.APArticle);
            if (retEntry != null)
            {
                Dictionary<String, LegacyEntryTransformer> transformers = CreateEntryTransformers(legacyEntry, status, culture);
                transformers["EntryCommonFields"].Execute(retEntry);
                transformers["EntryDocuments"].Execute(retEntry);
                transformers["EntryReferences"].Execute(retEntry);
                if (transformers.ContainsKey(legacyEntry.APArticle)) { transformers[legacyEntry.APArticle].Execute(retEntry); }
                else { throw new NotImplementedException(string.Format("Article {0} transformation is not supported.", legacyEntry.APArticle)); }
                transformers["EntryInternalComments"].Execute(retEntry);
            }
            return retEntry;
        }

        /// <summary>
        /// Builds a new table for each declaration, and every converter in it shares one
        /// LegacyDataCollectionChangeTracker built over that declaration's legacy data.
        /// </summary>
        private Dictionary<string, LegacyDeclarationTransformer> CreateDeclarationTransformers(PR3Submission submission, LegacyDeclaration legacyDeclaration)
        {
            LegacyDataCollectionChangeTracker tracker = new LegacyDataCollectionChangeTracker(legacyDeclaration.DeclarationData);

            return new Dictionary<string, LegacyDeclarationTransformer>
            {
                {"DeclarationSubmissionFields", new LegacyDeclarationSubmissionFieldsTransformer(tracker, submission, "States", (StateTemplateDefaults)null)},
                {"DeclarationCommonFields", new LegacyDeclarationCommonFieldsTransformer(tracker, "Model DeclarationType")},
                {"DeclarationDocuments", new LegacyDeclarationDocumentsTransformer(tracker, legacyDeclaration.DocumentReferences)},
                {"DeclarationInternalComments", new LegacyDeclarationInternalCommentsTransformer(tracker)},

                // Article Specific Transformers
                {"2.a.(iii)", new ModelAPLegacyDeclaration2a3Transformer(tracker)},
                {"2.b.(ii)", new ModelAPLegacyDeclaration2b2Transformer(tracker)},
                {"2.c", new ModelAPLegacyDeclaration2cTransformer(tracker)},
            };
        }

        /// <summary>
        /// Keys for 2.a.(v) and 2.a.(viii) are the split names returned by
        /// ModelAPLegacyImport.DetermineEntryArticle, not the raw article numbers, and several
        /// converters also receive the culture passed in. "Note" and "NOTE" are separate keys
        /// because the dictionary compares keys case-sensitively, so each spelling reaches its own
        /// converter.
        /// </summary>
        private Dictionary<string, LegacyEntryTransformer> CreateEntryTransformers(LegacyEntry legacyEntry, PR3EntryStatus status, CultureInfo culture)
        {
            LegacyDataCollectionChangeTracker tracker = new LegacyDataCollectionChangeTracker(legacyEntry.EntryData);

            return new Dictionary<string, LegacyEntryTransformer>
            {
                {"EntryCommonFields", new LegacyEntryCommonFieldsTransformer(tracker, status, legacyEntry.APArticle, "States", (StateTemplateDefaults)null)},
                {"EntryDocuments", new LegacyEntryDocumentsTransformer(tracker, legacyEntry.DocumentReferences)},
                {"EntryReferences", new LegacyEntryReferencesTransformer(tracker)},
                {"EntryInternalComments", new LegacyEntryInternalCommentsTransformer(tracker)},

                // Article Specific Transformers
                {"2.a.(i)", new ModelAPLegacyEntry2a1Transformer(tracker)},
                {"2.a.(ii)", new ModelAPLegacyEntry2a2Transformer(tracker)},
                {"2.a.(iii)", new ModelAPLegacyEntry2a3Transformer(tracker)},
                {"2.a.(iv)", new ModelAPLegacyEntry2a4Transformer(tracker)},
                {"2.a.(v) Mine/Plant", new ModelAPLegacyEntry2a5MinePartTransformer(tracker, culture)},
                {"2.a.(v) State Total", new ModelAPLegacyEntry2a5TotalTransformer(tracker, culture)},
                {"2.a.(vi)(a)", new ModelAPLegacyEntry2a6aTransformer(tracker, culture)},
                {"2.a.(vi)(b)", new ModelAPLegacyEntry2a6bTransformer(tracker, culture)},
                {"2.a.(vi)(c)", new ModelAPLegacyEntry2a6cTransformer(tracker, culture)},
                {"2.a.(vii)", new ModelAPLegacyEntry2a7Transformer(tracker, culture)},
                {"2.a.(viii) Location Change", new ModelAPLegacyEntry2a8LocationTransformer(tracker, culture)},
                {"2.a.(viii) Processing", new ModelAPLegacyEntry2a8ProcessingTransformer(tracker, culture)},
                {"2.a.(ix)(a)", new ModelAPLegacyEntry2a9aTransformer(tracker, culture)},
                {"2.a.(ix)(b)", new ModelAPLegacyEntry2a9bTransformer(tracker, culture)},
                {"2.a.(x)", new ModelAPLegacyEntry2a10Transformer(tracker)},
                {"2.b.(i)", new ModelAPLegacyEntry2b1Transformer(tracker)},
                {"2.b.(ii)", new ModelAPLegacyEntry2b2Transformer(tracker)},
                {"2.c", new ModelAPLegacyEntry2cTransformer(tracker)},
                {"Note", new ModelAPLegacyEntryNoteTransformer(tracker)},
                {"NOTE", new ModelAPLegacyEntryNoteTransformer2(tracker)},
            };
        }
    }
}
