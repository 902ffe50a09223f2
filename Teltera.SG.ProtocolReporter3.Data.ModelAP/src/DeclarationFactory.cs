/*
 * Builds the declarations of a submission from report entries. CreateDeclarations sorts the
 * entries by article order, finds or creates a declaration for each through
 * GetOrCreateDeclaration, and returns every declaration that received an entry. Sub-article
 * entries such as "2.a.(vi)(b)" fold into their parent article's declaration. Entries for
 * 2.a.(iii) are grouped by site name, and entries for 2.a.(ix)(b), 2.b.(ii) and 2.c by agency
 * request number. The submission's Declarations list is shared state: lookups search it first and
 * every new declaration is added to it, so repeated calls reuse earlier declarations.
 */
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;
using Teltera.SG.ProtocolReporter3.Data.Common.Lookups;
using Teltera.SG.ProtocolReporter3.Data.Common.Templates;
using System;
using System.Collections.Generic;
using System.Linq;
using Teltera.SG.ProtocolReporter3.Data.ModelAP.DataTypes;

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP
{
    public class DeclarationFactory
    {
        /// <summary>
        /// Creates a new declaration with a fresh GUID as InternalID and the "ModelAP" template
        /// code. Four articles get their own subclasses and the rest a plain PR3Declaration. "NOTE"
        /// is stored with APArticle "Note", and any key not listed, including sub-article codes
        /// such as "2.a.(v) Mine/Plant", throws ArgumentException.
        /// </summary>
        public static PR3Declaration CreateDeclaration(string key)
        {
            switch (key)
            {
                case "2.a.(iii)":
                    return new Declaration2a3() { InternalID = Guid.NewGuid().ToString(), APArticle = key, DataTemplateCode = "ModelAP" };
                case "2.a.(ix)":
                    return new Declaration2a9() { InternalID = Guid.NewGuid().ToString(), APArticle = key, DataTemplateCode = "ModelAP" };
                case "2.b.(ii)":
                    return new Declaration2b2() { InternalID = Guid.NewGuid().ToString(), APArticle = key, DataTemplateCode = "ModelAP" };
                case "2.c":
                    return new Declaration2c() { InternalID = Guid.NewGuid().ToString(), APArticle = key, DataTemplateCode = "ModelAP" };
                case "2.a.(i)":
                case "2.a.(ii)":
                case "2.a.(iv)":
                case "2.a.(v)":
                case "2.a.(vi)":
                case "2.a.(vii)":
                case "2.a.(viii)":
                case "2.a.(x)":
                case "2.b.(i)":
                case "Note":
                    return new PR3Declaration() { InternalID = Guid.NewGuid().ToString(), APArticle = key, DataTemplateCode = "ModelAP" };
                case "NOTE":
                    return new PR3Declaration() { InternalID = Guid.NewGuid().ToString(), APArticle = "Note", DataTemplateCode = "ModelAP" };
                default:
                    throw new ArgumentException(string.Format("Declaration article type '{0}' not recognized by declaration factory", key));
            }
        }

        /// <summary>
        /// Attaches each entry to its declaration and returns the declarations it touched, in
        /// first-use order. The entries are added into each declaration's Entries, and
        /// submission.Declarations grows with any declaration created along the way.
        /// </summary>
        public static IEnumerable<PR3Declaration> CreateDeclarations(PR3Submission submission, IEnumerable<PR3Entry> entries)
        {
            List<PR3Declaration> declarations = new List<PR3Declaration>();
            var entryArticleInfos = ArticleFactory.CreateEntryArticleInfos();

            // Sorts entries by the index of their article in the entry article info array, so
            // declarations are created and returned in that article order. An article with no
            // matching info gives index -1 and sorts first. OrderBy is stable, so entries of the
            // same article keep their input order.
            foreach (var entry in entries.OrderBy(e => Array.IndexOf(entryArticleInfos, entryArticleInfos.Where(ai => ai.ID == e.APArticle).FirstOrDefault())))
            {
                var declaration = GetOrCreateDeclaration(submission, entry);

                // A null declaration comes from a typed article whose entry is not of the expected
                // entry class. Such an entry is skipped and joins no declaration.
                if (declaration != null)
                {
                    declaration.Entries.Add(entry);

                    // Many entries share one declaration, so it goes into the result only with its
                    // first entry.
                    if (!declarations.Contains(declaration))
                    {
                        declarations.Add(declaration);
                    }
                }
            }

            DataObjectInitializer.InitializeDeclarationType(declarations);

            return declarations;
        }

        /// <summary>
        /// Maps an entry's article to the declaration it belongs to. Sub-article codes collapse to
        /// their parent; for example, "2.a.(viii) Processing" and "2.a.(viii) Location Change" both
        /// go to the single "2.a.(viii)" declaration. Keyed articles read their grouping key from
        /// the typed entry.
        /// </summary>
        private static PR3Declaration GetOrCreateDeclaration(PR3Submission submission, PR3Entry entry)
        {
            PR3Declaration declaration = null;

            switch (entry.APArticle)
            {
                case "2.a.(iii)":
                    if (entry is Entry2a3)
                        declaration = GetOrCreateDeclaration2a3(submission, ((Entry2a3)entry).SiteName);
                    break;
                case "2.a.(v) Mine/Plant":
                case "2.a.(v) State Total":
                    declaration = GetOrCreateDeclaration(submission, "2.a.(v)");
                    break;
                case "2.a.(vi)(a)":
                case "2.a.(vi)(b)":
                case "2.a.(vi)(c)":
                    declaration = GetOrCreateDeclaration(submission, "2.a.(vi)");
                    break;
                case "2.a.(viii) Location Change":
                case "2.a.(viii) Processing":
                    declaration = GetOrCreateDeclaration(submission, "2.a.(viii)");
                    break;
                // These entries match on the article alone, so they join the first "2.a.(ix)"
                // declaration in the submission, whatever its request number.
                case "2.a.(ix)(a)":
                    declaration = GetOrCreateDeclaration(submission, "2.a.(ix)");
                    break;
                case "2.a.(ix)(b)":
                    if (entry is Entry2a9b)
                        declaration = GetOrCreateDeclaration2a9(submission, ((Entry2a9b)entry).AgencyRequestNumber, ((Entry2a9b)entry).AgencyRequestDate);
                    break;
                case "2.b.(ii)":
                    if (entry is Entry2b2)
                        declaration = GetOrCreateDeclaration2b2(submission, ((Entry2b2)entry).AgencyRequestNumber, ((Entry2b2)entry).AgencyRequestDate, ((Entry2b2)entry).RelatedSiteName);
                    break;
                case "2.c":
                    if (entry is Entry2c)
                        declaration = GetOrCreateDeclaration2c(submission, ((Entry2c)entry).AgencyRequestNumber, ((Entry2c)entry).AgencyRequestDate);
                    break;
                // Any other article is used directly as the declaration key. If no declaration
                // with that article exists yet, an article that CreateDeclaration does not list
                // throws ArgumentException here.
                default:
                    declaration = GetOrCreateDeclaration(submission, entry.APArticle);
                    break;
            }

            return declaration;
        }

        /// <summary>
        /// Returns the first declaration in the submission with the given article. Otherwise it
        /// creates one, sets its reporting period from the submission and registers it, so every
        /// later entry of that article reuses it.
        /// </summary>
        private static PR3Declaration GetOrCreateDeclaration(PR3Submission submission, string apArticle)
        {
            var declaration = submission.Declarations.Where(d => d.APArticle == (apArticle == "NOTE" ? "Note" : apArticle)).FirstOrDefault();

            if (declaration == null)
            {
                declaration = CreateDeclaration(apArticle);
                DataObjectInitializer.InitializeDeclarationReportingPeriod(declaration, submission);
                submission.Declarations.Add(declaration);
            }

            return declaration;
        }

        private static PR3Declaration GetOrCreateDeclaration2a3(PR3Submission submission, string siteName)
        {
            // There is one 2.a.(iii) declaration per site name: entries for the same site share
            // it, and a different site gets a new one.
            var declaration = submission.Declarations.Where(d => d.APArticle == "2.a.(iii)" && d is Declaration2a3 && ((Declaration2a3)d).SiteName == siteName).FirstOrDefault() as Declaration2a3;

            if (declaration == null)
            {
                declaration = CreateDeclaration("2.a.(iii)") as Declaration2a3;
                DataObjectInitializer.InitializeDeclarationReportingPeriod(declaration, submission);
                declaration.SiteName = siteName;
                // The site code is looked up from the SiteNames query by site name, and only when
                // the declaration is first created.
                declaration.SiteCode = LookupHelpers.GetStringValueForQuery("SiteNames", "SiteCode", new Dictionary<string, object>() { { "SiteName", siteName } });
                submission.Declarations.Add(declaration);
            }

            return declaration;
        }

        private static PR3Declaration GetOrCreateDeclaration2a9(PR3Submission submission, string agencyRequestNumber, DateTime? agencyRequestDate)
        {
            // Grouped by agency request number only. The request date is copied from the entry
            // that creates the declaration, and later entries with the same number but another
            // date still join it.
            var declaration = submission.Declarations.Where(d => d is Declaration2a9 && ((Declaration2a9)d).AgencyRequestNumber == agencyRequestNumber).FirstOrDefault() as Declaration2a9;

            if (declaration == null)
            {
                declaration = CreateDeclaration("2.a.(ix)") as Declaration2a9;
                DataObjectInitializer.InitializeDeclarationReportingPeriod(declaration, submission);
                declaration.AgencyRequestNumber = agencyRequestNumber;
                declaration.AgencyRequestDate = agencyRequestDate;
                submission.Declarations.Add(declaration);
            }

            return declaration;
        }

        private static PR3Declaration GetOrCreateDeclaration2b2(PR3Submission submission, string agencyRequestNumber, DateTime? agencyRequestDate, string relatedSiteName)
        {
            // As with 2.a.(ix), the match uses the request number only, so the date and related
            // site name come from the first entry for each request number.
            var declaration = submission.Declarations.Where(d => d is Declaration2b2 && ((Declaration2b2)d).AgencyRequestNumber == agencyRequestNumber).FirstOrDefault() as Declaration2b2;

            if (declaration == null)
            {
                declaration = CreateDeclaration("2.b.(ii)") as Declaration2b2;
                DataObjectInitializer.InitializeDeclarationReportingPeriod(declaration, submission);
                declaration.AgencyRequestNumber = agencyRequestNumber;
                declaration.AgencyRequestDate = agencyRequestDate;
                declaration.RelatedSiteName = relatedSiteName;
                submission.Declarations.Add(declaration);
            }

            return declaration;
        }

        private static PR3Declaration GetOrCreateDeclaration2c(PR3Submission submission, string agencyRequestNumber, DateTime? agencyRequestDate)
        {
            // 2.c declarations are likewise keyed by agency request number alone.
            var declaration = submission.Declarations.Where(d => d is Declaration2c && ((Declaration2c)d).AgencyRequestNumber == agencyRequestNumber).FirstOrDefault() as Declaration2c;

            if (declaration == null)
            {
                declaration = CreateDeclaration("2.c") as Declaration2c;
                DataObjectInitializer.InitializeDeclarationReportingPeriod(declaration, submission);
                declaration.AgencyRequestNumber = agencyRequestNumber;
                declaration.AgencyRequestDate = agencyRequestDate;
                submission.Declarations.Add(declaration);
            }

            return declaration;
        }

    }
}
