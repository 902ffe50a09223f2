using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using System.Linq;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Templates
{
    /// <summary>
    /// Describes default date presentation for a given submission article
    /// </summary>
    public struct DefaultDateConfiguration
    {
        /// <summary>
        /// Gets and sets the type of default date that should appear for the given article
        /// </summary>
        public DefaultDateType? DateType { get; set; }
        /// <summary>
        /// Gets or sets the collection of article codes indicating which submission article's fields should be used to get the default 
        /// date from. May be null.
        /// </summary>
        public string[] SubmissionArticleCodes { get;set; }
    }
}
