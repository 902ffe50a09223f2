namespace Teltera.SG.ProtocolReporter3.Data.Common.Reports {
    /// <summary>
    /// An option for a select or multiselectbox
    /// </summary>
    public class ReportParameterOption {
        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public string Value { get; private set; }
        /// <summary>
        /// Gets the display text.
        /// </summary>
        /// <value>
        /// The display text.
        /// </value>
        public string DisplayText { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportParameterOption"/> class.
        /// </summary>
        /// <param name="value">Value for parameter selection</param>
        /// <param name="displayText">Text to display for selection</param>
        public ReportParameterOption(string value, string displayText = null) {
            Value = value;
            DisplayText = (displayText != null) ? displayText : value;
        }
    }
}
