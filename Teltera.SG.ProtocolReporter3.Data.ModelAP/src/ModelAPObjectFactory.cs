/*
 * Gives the host this model's article codes and answers its data requests by forwarding each one
 * to a static factory: ArticleFactory for article lists and lookups, SubmissionFactory for
 * per-submission declaration articles and new submissions, DeclarationFactory for new
 * declarations, and EntryFactory for new entries and wizard groups. Every method passes its
 * arguments through unchanged and returns the factory's result directly, so codes must match the
 * strings those factories use. The constructor only stores the template, and no other state is
 * kept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Teltera.SG.ProtocolReporter3.Data.Common.Templates;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP
{
    public class ModelAPObjectFactory : DataObjectFactoryBase
    {
        private ModelAPDataTemplate Plugin;
        /// <summary>
        /// A plain code such as 2.a.(v) shares its prefix with suffixed codes such as 2.a.(v)
        /// Mine/Plant; only the suffixed codes have entry editor tabs in
        /// ModelAPInterfaceComponentFactory.
        /// </summary>
        public const string ARTICLE_2A1 = "2.a.(i)";
        public const string ARTICLE_2A2 = "2.a.(ii)";
        public const string ARTICLE_2A3 = "2.a.(iii)";
        public const string ARTICLE_2A4 = "2.a.(iv)";
        public const string ARTICLE_2A5 = "2.a.(v)";
        public const string ARTICLE_2A5_MINEPLANT = "2.a.(v) Mine/Plant";
        public const string ARTICLE_2A5_TOTAL = "2.a.(v) State Total";
        public const string ARTICLE_2A6 = "2.a.(vi)";
        public const string ARTICLE_2A6A = "2.a.(vi)(a)";
        public const string ARTICLE_2A6B = "2.a.(vi)(b)";
        public const string ARTICLE_2A6C = "2.a.(vi)(c)";
        public const string ARTICLE_2A7 = "2.a.(vii)";
        public const string ARTICLE_2A8 = "2.a.(viii)";
        public const string ARTICLE_2A8_LOCATION = "2.a.(viii) Location Change";
        public const string ARTICLE_2A8_PROCESSING = "2.a.(viii) Processing";
        public const string ARTICLE_2A9 = "2.a.(ix)";
        public const string ARTICLE_2A9A = "2.a.(ix)(a)";
        public const string ARTICLE_2A9B = "2.a.(ix)(b)";
        public const string ARTICLE_2A10 = "2.a.(x)";
        public const string ARTICLE_2B1 = "2.b.(i)";
        public const string ARTICLE_2B2 = "2.b.(ii)";
        public const string ARTICLE_2C = "2.c";
        /// <summary>
        /// Two casings of the same word are kept as separate codes; string comparison here is
        /// case-sensitive, so Note and NOTE never match each other.
        /// </summary>
        public const string ARTICLE_Note = "Note";
        public const string ARTICLE_NOTE = "NOTE";

        /// <summary>
        /// Submission-level codes, among them General and 3.g, the two under which a 2.a.(ix)
        /// declaration gets an editor tab.
        /// </summary>
        public const string ARTICLE_3A = "3.a";
        public const string ARTICLE_3B = "3.b";
        public const string ARTICLE_3C = "3.c";
        public const string ARTICLE_3D = "3.d";
        public const string ARTICLE_3E = "3.e";
        public const string ARTICLE_3F = "3.f";
        public const string ARTICLE_3G = "3.g";
        public const string ARTICLE_RESPONSE = "Response to Agency Request";
        public const string ARTICLE_GENERAL = "General";

        public ModelAPObjectFactory(ModelAPDataTemplate plugin)
        {
            this.Plugin = plugin;
        }

        public override IEnumerable<PR3Declaration> CreateDeclarations(Common.DataTypes.PR3Submission submission, IEnumerable<Common.DataTypes.PR3Entry> entries)
        {
            return DeclarationFactory.CreateDeclarations(submission, entries);
        }

        public override ArticleInfo[] GetEntryArticles()
        {
            return ArticleFactory.CreateEntryArticleInfos();
        }

        public override ArticleInfo[] GetDeclarationArticles()
        {
            return ArticleFactory.CreateDeclarationArticleInfos();
        }

        public override ArticleInfo[] GetSubmissionArticles()
        {
            return ArticleFactory.CreateSubmissionArticleInfos();
        }

        /// <summary>
        /// Looks up one article by exact ID. With a context, only the declaration articles of that
        /// submission article are searched, so a code outside it returns null even if it exists
        /// elsewhere; without a context, all article infos are searched. FirstOrDefault keeps the
        /// first match when IDs repeat and gives null when none match.
        /// </summary>
        public override ArticleInfo GetArticleInformation(string articleCode, string contextArticle = null)
        {
            if (contextArticle != null)
                return SubmissionFactory.CreateDeclarationArticleInfos(contextArticle).Where(ai => ai.ID.Equals(articleCode)).FirstOrDefault();
            return ArticleFactory.CreateArticleInfos().Where(ai => ai.ID.Equals(articleCode)).FirstOrDefault();
        }

        public override ArticleInfo[] GetEntryArticlesForDeclaration(string declarationArticle, string submissionArticle)
        {
            return ArticleFactory.CreateDeclarationEntryArticleInfos(declarationArticle, submissionArticle);
        }

        public override DeclarationArticleInfo[] GetDeclarationArticlesForSubmission(string submissionArticle)
        {
            return SubmissionFactory.CreateDeclarationArticleInfos(submissionArticle);
        }

        public override PR3Entry InitializeEntry(string entryArticle)
        {
            return EntryFactory.CreateEntry(entryArticle);
        }

        public override PR3Declaration InitializeDeclaration(string declarationArticle)
        {
            return DeclarationFactory.CreateDeclaration(declarationArticle);
        }

        public override Common.DataTypes.PR3Submission InitializeSubmission(string submissionArticle)
        {
            return SubmissionFactory.CreateSubmission(submissionArticle);
        }

        public override EntryWizardEntryGroup[] GetEntryGroupsForNewEntryWizard()
        {
            return EntryFactory.CreateEntryWizardEntryGroup();
        }
    }
}
