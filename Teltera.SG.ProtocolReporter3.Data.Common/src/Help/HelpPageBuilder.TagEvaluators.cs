using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Help
{
    public partial class HelpPageBuilder
    {
        /// <summary>
        /// Replaces one kind of tag in a topic's detail. Attributes are read with <see cref="TagAttributeEvaluator"/>;
        /// an ID is written as for <see cref="HelpIdentifier.Parse"/> ("topic;template;anchor") or as "#anchor",
        /// and a missing template means the template of the topic being rendered.
        /// </summary>
        private abstract class TagEvaluatorBase
        {
            protected abstract Regex TagPattern { get; }

            protected abstract string Render(BuilderContext ctx, HelpPageBuilder builder, Dictionary<string, string> attribs, Match tag, int level);

            public string Evaluate(BuilderContext ctx, HelpPageBuilder builder, string text, int level)
            {
                if (string.IsNullOrEmpty(text)) { return text; }
                return TagPattern.Replace(text, m => Render(ctx, builder, builder.TagAttributeEvaluator(m.Groups[1].Value), m, level));
            }

            protected static HelpIdentifier? GetIdentifier(BuilderContext ctx, Dictionary<string, string> attribs)
            {
                var current = ctx.RenderedIDs.Peek();
                var text = attribs.GetValue("id", null);
                if (text != null && text.StartsWith("#"))
                {
                    return new HelpIdentifier(current.ID, current.TemplateCode, text.Substring(1));
                }
                var ident = HelpIdentifier.Parse(text);
                if (ident != null && string.IsNullOrWhiteSpace(ident.Value.TemplateCode))
                {
                    return new HelpIdentifier(ident.Value.TopicID, current.TemplateCode, ident.Value.Anchor);
                }
                return ident;
            }
        }

        /// <summary>
        /// Includes other topics: &lt;Topic ID="..." /&gt; or &lt;Topic Tag="..." /&gt;, with the optional attributes
        /// ShowHeader="false" and Collapsible="Closed|Open". Text inside &lt;Topic&gt;...&lt;/Topic&gt; replaces the title.
        /// </summary>
        private class TopicTagEvaluator : TagEvaluatorBase
        {
            private static readonly Regex TAG = new Regex(@"<Topic\b([^>]*?)(?:/>|>(.*?)</Topic>)",
                RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Singleline);

            protected override Regex TagPattern { get { return TAG; } }

            protected override string Render(BuilderContext ctx, HelpPageBuilder builder, Dictionary<string, string> attribs, Match tag, int level)
            {
                var showHeader = attribs.GetValue("showheader", "true") != "false";
                HelpTopicCollapsible isCollapsible;
                Enum.TryParse(attribs.GetValue("collapsible", "none"), true, out isCollapsible);

                var byTag = attribs.GetValue("tag", null);
                if (byTag != null)
                {
                    return builder.RenderSubitemByTag(ctx, byTag, level + 1, showHeader, isCollapsible);
                }
                var ident = GetIdentifier(ctx, attribs);
                if (ident == null) { return tag.Value; }
                return builder.RenderSubitem(ctx, ident.Value.TopicID, ident.Value.TemplateCode, level + 1, showHeader, tag.Groups[2].Value, isCollapsible);
            }
        }

        /// <summary>
        /// Links to topics: &lt;TopicLink ID="..."&gt;text&lt;/TopicLink&gt; (the topic title if no text is given),
        /// or &lt;TopicLink Tag="..." /&gt; for a list of links to all topics with that tag.
        /// </summary>
        private class TopicLinkTagEvaluator : TagEvaluatorBase
        {
            private static readonly Regex TAG = new Regex(@"<TopicLink\b([^>]*?)(?:/>|>(.*?)</TopicLink>)",
                RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Singleline);

            protected override Regex TagPattern { get { return TAG; } }

            protected override string Render(BuilderContext ctx, HelpPageBuilder builder, Dictionary<string, string> attribs, Match tag, int level)
            {
                var byTag = attribs.GetValue("tag", null);
                if (byTag != null)
                {
                    return builder.RenderLinkList(byTag);
                }
                var ident = GetIdentifier(ctx, attribs);
                if (ident == null) { return tag.Value; }
                return builder.RenderLink(ident.Value.TopicID, ident.Value.TemplateCode, tag.Groups[2].Value, ident.Value.Anchor);
            }
        }
    }
}
