/*
 * Holds a topic reference, made of a topic ID, an optional template code and an optional anchor,
 * and converts it to and from a semicolon-separated string.
 */
namespace Teltera.SG.ProtocolReporter3.Data.Common.Help
{
    public struct HelpIdentifier
    {
        public string TemplateCode;
        public string TopicID;
        public string Anchor;

        private const string SEPARATOR = ";";

        public HelpIdentifier(string topicId, string templateCode = null, string anchor = null)
        {
            TemplateCode = templateCode;
            TopicID = topicId;
            Anchor = anchor;
        }

        /// <summary>
        /// Trailing empty parts are left out: ("intro", "calc", null) gives "intro;calc". With an
        /// anchor but no template code, the middle part stays empty and the result is
        /// "intro;;sec1".
        /// </summary>
        public override string ToString()
        {
            if (!string.IsNullOrWhiteSpace(Anchor))
            {
                return string.Format("{0}{1}{2}{1}{3}", TopicID, SEPARATOR, TemplateCode, Anchor);
            }
            else if (!string.IsNullOrWhiteSpace(TemplateCode))
            {
                return string.Format("{0}{1}{2}", TopicID, SEPARATOR, TemplateCode);
            }
            else
            {
                return TopicID;
            }
        }

        /// <summary>
        /// Reverses ToString: "intro;;sec1" yields an empty template code and the anchor "sec1".
        /// Parts after the third are ignored, and blank input gives null.
        /// </summary>
        public static HelpIdentifier? Parse(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) { return null; }
            var parts = text.Split(new string[] { SEPARATOR }, System.StringSplitOptions.None);
            if (parts.Length == 0) { return null; }
            else if (parts.Length == 1) { return new HelpIdentifier(parts[0], null, null); }
            else if (parts.Length == 2) { return new HelpIdentifier(parts[0], parts[1], null); }
            else { return new HelpIdentifier(parts[0], parts[1], parts[2]); }
        }
    }
}
