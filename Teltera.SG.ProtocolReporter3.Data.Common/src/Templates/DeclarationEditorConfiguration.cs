using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Templates
{
    /// <summary>
    /// Specifies configuration values for declaration management and editing
    /// </summary>
    public struct DeclarationEditorConfiguration
    {
        /// <summary>
        /// Gets or sets the AP Article this configuration applies to
        /// </summary>
        public string APArticle { get; set; }
        /// <summary>
        /// Gets or sets the collection of DeclarationTypes that the current declaration can have
        /// </summary>
        public PR3DeclarationType[] AllowedDeclarationTypes { get; set; }
        /// <summary>
        /// Gets or sets a value indicating that reporting period is not set for this type of declaration
        /// </summary>
        public bool ReportingPeriodNotRequired { get; set; }
    }
}
