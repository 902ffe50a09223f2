namespace Teltera.SG.ProtocolReporter3.Data.Common.Search
{
    /// <summary>
    /// Marks a given field name as having a specific <see cref="IndexingMode"/>.
    /// </summary>
    public class FieldAnalyzer
    {
        /// <summary>
        /// Gets or sets the name of the field.
        /// </summary>
        /// <value>
        /// The name of the field.
        /// </value>
        public string FieldName { get; set; }

        /// <summary>
        /// Gets or sets the mode.
        /// </summary>
        /// <value>
        /// The mode.
        /// </value>
        public IndexingMode Mode { get; set; }
    }
}
