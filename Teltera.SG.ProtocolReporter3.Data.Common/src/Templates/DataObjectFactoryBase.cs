using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using System.Collections.Generic;
using System.Linq;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Templates
{
	/// <summary>
	/// This class is the factory class which must create the DataTemplatePlugin DataTypes
	/// </summary>
	public abstract class DataObjectFactoryBase
	{
        /// <summary>
        /// Gets the state template defaults
        /// </summary>
        /// <returns>a <c>StateTemplateDefaults</c> object containing information about the state submitting either 
        /// protocol report data or additional information protocol and allowing new entries to be automatically populated
        /// from that data ; or null</returns>
        public virtual StateTemplateDefaults GetStateTemplateDefaults()
        {
            return null;
        }

        public virtual IEnumerable<PR3Declaration> CreateDeclarations(PR3Submission submission, IEnumerable<PR3Entry> entries)
        {
            return null;
        }

		/// <summary>
		/// Gets a collection of ArticleInfo containing article code and name information about the Entry Articles 
		/// within this data submission template.
		/// </summary>
		/// <returns>a collection of ArticleInfo objects or null if no entries are defined</returns>
		public virtual ArticleInfo[] GetEntryArticles()
		{
			return null;
		}
		/// <summary>
		/// Gets a collection of ArticleInfo containing article code and name information about the Declaration Articles 
		/// within this data submission template.
		/// </summary>
		/// <returns>a collection of ArticleInfo objects or null if no declarations are defined</returns>
		public virtual ArticleInfo[] GetDeclarationArticles()
		{
			return null;
		}
		/// <summary>
		/// Gets a collection of ArticleInfo containing article code and name information about the Submission Articles 
		/// within this data submission template.
		/// </summary>
		/// <returns>a collection of ArticleInfo objects or null if no submissions are defined</returns>
		public virtual ArticleInfo[] GetSubmissionArticles()
		{
			return null;
		}
		/// <summary>
		/// Gets the <c>ArticleInfo</c> for the given article code if applicable
		/// </summary>
        /// <param name="articleCode">the article code value (ID property of ArticleInfo)</param>
        /// <param name="contextArticle">the context article info such as parent article for an Entry or a Submission for Declaration
        /// that must be set only if the same articleCode exists within more than one Entry in a template -- such as MBA enrichment article codes
        /// participant. If not provided the method may crash. This value must not exist if the article code is unique within the template.</param>
		/// <returns>an ArticleInfo or null if not found</returns>
		public virtual ArticleInfo GetArticleInformation(string articleCode, string contextArticle = null)
		{
			return null;
		}
		/// <summary>
		/// Gets the applicable Entry Articles for the given declaration article within a given submission article
		/// </summary>
		/// <param name="declarationArticle">the article code identifying the declaration in question</param>
		/// <param name="submissionArticle">the article code identifying the submission in question</param>
		/// <returns>a collection of ArticleInfo containing the applicable entry articles or null if none are found</returns>
		public virtual ArticleInfo[] GetEntryArticlesForDeclaration(string declarationArticle, string submissionArticle)
		{
			return null;
		}
		/// <summary>
		/// Gets the applicable Declaration Articles for the given submission article
		/// </summary>
		/// <param name="submissionArticle">the article code for the submission</param>
		/// <returns>a collection of DeclarationArticleInfo containing the applicable declaration articles or null if none are found</returns>
		public virtual DeclarationArticleInfo[] GetDeclarationArticlesForSubmission(string submissionArticle)
		{
			return null;
		}
        /// <summary>
        /// Creates a new Entry object using the information provided
        /// </summary>
        /// <param name="entryArticle">the entry article code that identifies the Entry which will be created</param>
        /// <returns>a <c>PR3Entry</c> object or null if it cannot be created</returns>
		public virtual PR3Entry InitializeEntry(string entryArticle)
		{
			return null;
		}
        /// <summary>
        /// Creates a new Declaration object using the information provided
        /// </summary>
        /// <param name="declarationArticle">the declaration article code that identifies the Declaration which will be created</param>
        /// <returns>a <c>PR3Declaration</c> object or null if it cannot be created</returns>
		public virtual PR3Declaration InitializeDeclaration(string declarationArticle)
		{
			return null;
		}
        /// <summary>
        /// Creates a new Submission object using the information provided
        /// </summary>
        /// <param name="submissionArticle">the submission article code that identifies the submission which will be created</param>
        /// <returns>a <c>PR3Submission</c> object or null if it cannot be created</returns>
		public virtual PR3Submission InitializeSubmission(string submissionArticle)
		{
			return null;
		}
        /// <summary>
        /// Returns the entry groups that will be used for the new entry wizard.
        /// </summary>
        /// <returns>a collection of <c>EntryWizardEntryGroup</c> holding one group with an item for each entry article</returns>
		public virtual EntryWizardEntryGroup[] GetEntryGroupsForNewEntryWizard()
        {
            return new EntryWizardEntryGroup[] { new EntryWizardEntryGroup("Entries") {
            GroupEntries = (from ai in (GetEntryArticles() ?? new ArticleInfo[0]) select new EntryWizardEntryItem(ai, ai.DisplayName))
            }};
        }
	}
}
