using System;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Templates
{
    /// <summary>
    /// This class holds default values for the additional protocol in a DataTemplate
    /// </summary>
    public class StateTemplateDefaults
    {
        /// <summary>
        /// Gets or sets the name of the state to which the data template applies to
        /// </summary>
        public string State { get; set; }
        /// <summary>
        /// Gets or sets the ISO 2-Character state code associated with the data template
        /// </summary>
        public string StateCode { get; set; }
        /// <summary>
        /// Gets or sets the 'INFCIRC/xxx' Value the template represents
        /// </summary>
        public string INFCIRC { get; set; }
        /// <summary>
        /// Gets or sets the as of date to which the data pertains
        /// </summary>
        public DateTime? AsOfDate { get; set; }
        /// <summary>
        /// Gets or sets the EIF date to which the data pertains
        /// </summary>
        public DateTime? EIFDate { get; set; }
    }
}
