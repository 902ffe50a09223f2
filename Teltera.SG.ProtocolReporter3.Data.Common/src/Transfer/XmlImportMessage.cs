using System.Xml.Linq;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Transfer
{
    /// <summary>
    /// Message object describing errors returned by the PR3XmlImporter
    /// </summary>
    public class XmlImportMessage
    {
        public string Filename { get; private set; }
        public string Message { get; private set; }
        public XElement ApplicableXml { get; private set; }
        public Level MessageLevel { get; private set; }

        /// <summary>
        /// Structured messages about file parsing events.
        /// </summary>
        /// <param name="xml">An applicable element, useful for pinpointing in debugging.</param>
        /// <param name="level">Message level.</param>
        /// <param name="message">Message, with replacement tokens denoted with positional values.</param>
        /// <param name="messageValues">Values to insert into the message.</param>
        public XmlImportMessage(XElement xml, Level level, string message, params string[] messageValues)
        {
            ApplicableXml = xml;
            Message = string.Format(message, messageValues);
            MessageLevel = level;
        }
        public XmlImportMessage(string filename, XElement xml, Level level, string message, params string[] messageValues)
        {
            Filename = filename;
            ApplicableXml = xml;
            Message = string.Format(message, messageValues);
            MessageLevel = level;
        }
        public void SetFilename(string filename)
        {
            Filename = filename;
        }

        /// <summary>
        /// Message categories for import feedback.
        /// </summary>
        public enum Level
        {
            /// <summary>
            /// The data contained in the applicable XML could not be applied to the current system and will not be loaded
            /// </summary>
            Error,

            /// <summary>
            /// Something unexpected, but there's a built-in default, so the operation isn't impacted and the data can be added to the system.
            /// </summary>
            Warning
        }
    }
}
