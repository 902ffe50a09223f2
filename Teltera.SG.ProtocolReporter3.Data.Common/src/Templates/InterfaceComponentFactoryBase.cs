using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using System.Windows.Controls;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Templates
{
    /// <summary>
    /// Represents a factory class for creating TabItem objects which provide the data editing interface for
    /// a given entry, declaration and submission article.
    /// </summary>
    public abstract class InterfaceComponentFactoryBase
    {
        
        public  virtual TabItem[] EditorsForEntryArticle(string entryArticle, bool isInSubmission)
        {
            return null;
        }
        /// <summary>
        /// Gets the TabItem objects which provide the data editing interface for the given declaration
        /// article code and submission article code.
        /// </summary>
        /// <param name="declarationArticle">the article code for the declaration being edited</param>
        /// <param name="submissionArticle">the article code for the submission that holds this declaration which is being edited</param>
        /// <returns>a collection of TabItem objects or null if not applicable</returns>
        public virtual TabItem[] EditorsForDeclarationArticle(string declarationArticle, string submissionArticle)
        {
            return null;
        }
        /// <summary>
        /// Gets the TabItem objects which provide the data editing interface for the given submission
        /// article code.
        /// </summary>
        /// <param name="submissionArticle">the article code for the submission which is being edited</param>
        /// <returns>a collection of TabItem objects or null if not applicable.</returns>
        public virtual TabItem[] EditorsForSubmissionArticle(string submissionArticle)
        {
            return null;
        }
    }
}
