using Teltera.SG.ProtocolReporter3.Data.Common.Lookups;
using Teltera.SG.ProtocolReporter3.Data.Common.Templates;

namespace Teltera.SG.ProtocolReporter3.Controls.Models
{
	/// <summary>
    /// Provides a description for an ArticleInfo.
    /// </summary>
    public class ArticleSelection
    {
        /// <summary>
        /// Basic class constructor.
        /// </summary>
        public ArticleSelection()
        { }

        /// <summary>
        /// Contains the article information.
        /// </summary>
        public ArticleInfo ArticleInfo
        {
            get;
            set;
        }

        /// <summary>
        /// Description of the article.
        /// </summary>
        public string ArticleDescription
        {
            get;
            set;
        }
    }
}
