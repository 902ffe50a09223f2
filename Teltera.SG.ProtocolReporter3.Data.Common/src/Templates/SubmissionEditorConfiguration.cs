using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Templates
{
    /// <summary>
    /// Specifies values that should be used to configre the Submission editor
    /// </summary>
    public struct SubmissionEditorConfiguration
    {
        /// <summary>
        /// Specifies the eligibility of various reporting period types
        /// </summary>
        public enum ReportingPeriodType
        {
            /// <summary>
            /// The reporting period is allowed.
            /// </summary>
            ReportingPeriod,
            /// <summary>
            /// Only the as of date is permitted as indicator of reporting period
            /// </summary>
            AsOfDate
        }
        /// <summary>
        /// Gets or sets the permitted reporting period type
        /// </summary>
        public ReportingPeriodType ReportingPeriod { get; set; }
        /// <summary>
        /// Gets or sets the AP Article codes that are allowed for creating new declarations
        /// </summary>
        public PR3DeclarationType[] AllowedDeclarationTypes { get; set; }

        /// <summary>
        /// Gets/sets the declaration-specific configuration settings if any
        /// </summary>
        public DeclarationEditorConfiguration[] DeclarationSpecificConfigurations { get; set; }
    }
}
