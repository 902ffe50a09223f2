/*
 * Turns help content into HTML strings by filling the embedded templates, which the base class
 * loads, with string.Format. A topic page gets its title, its processed detail and a sources
 * block. A subitem gets a heading with a clamped level and optional collapse classes. The table of
 * contents is rendered recursively into nested lists, and the frameset wraps an absolute content
 * URL. HelpPageBuilder calls the page and subitem renderers while it expands a topic, and
 * HelpCompiler uses the TOC and frameset renderers when it writes files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Help
{
    public class DefaultHelpPageTemplater : HelpPageTemplaterBase
    {
        /// <summary>
        /// Manifest resource names of the four templates. The base class constructor reads them
        /// through the overriding properties below, looking first in this type's assembly.
        /// </summary>
        private const string INDEX_TEMPLATE = "Teltera.SG.ProtocolReporter3.Data.Common.Help.HelpIndexTemplate.html";
        private const string PAGE_TEMPLATE = "Teltera.SG.ProtocolReporter3.Data.Common.Help.PageTemplate.html";
        private const string SUBITEM_TEMPLATE = "Teltera.SG.ProtocolReporter3.Data.Common.Help.SubitemTemplate.html";
        private const string TOC_TEMPLATE = "Teltera.SG.ProtocolReporter3.Data.Common.Help.TOCTemplate.html";

        /// <summary>
        /// Folder name for topics that have no template code. HelpCompiler writes those pages under
        /// the same name, so TOC links resolve to them.
        /// </summary>
        private const string GENERAL_TEMPLATE_CODE = "__General__";

        protected override string FramesetTemplatePath
        {
            get { return INDEX_TEMPLATE; }
        }

        protected override string PageTemplatePath
        {
            get { return PAGE_TEMPLATE; }
        }

        protected override string SubitemTemplatePath
        {
            get { return SUBITEM_TEMPLATE; }
        }

        protected override string TOCTemplatePath
        {
            get { return TOC_TEMPLATE; }
        }

        /// <summary>
        /// Builds the sources footer. It returns an empty string when neither the topic nor any
        /// subitem has a source. Otherwise it writes a div holding the topic's own sources, joined
        /// by "; " after blanks are dropped, the rest sorted and duplicates removed, followed by
        /// one paragraph for each subitem that has sources.
        /// </summary>
        private string BuildSources(IEnumerable<string> sources, IEnumerable<HelpPageBuilder.SourcesCollection> subitemSources)
        {
            if ((sources == null || !sources.Any()) &&
                (subitemSources == null || !subitemSources.Any(s => s.Sources != null && s.Sources.Any())))
            {
                return string.Empty;
            }

            var srcLen = sources != null ? sources.Count() : 0;
            var subSrcLen = subitemSources != null ? subitemSources.Sum(s => s.Sources != null ? s.Sources.Count : 0) : 0;
            // The label is "Source" when there is exactly one entry in total and "Sources"
            // otherwise; for example, one topic source plus two subitem sources gives 3, so the
            // plural is used.
            var isPlural = (srcLen + subSrcLen) != 1;

            var content = new StringBuilder();
            content.AppendFormat("<div id='helpSources'><strong>Source{0}</strong>: ", isPlural ? "s" : string.Empty);
            if (srcLen > 0)
            {
                content.AppendLine(string.Join("; ", sources.Where(x => !string.IsNullOrWhiteSpace(x)).OrderBy(x => x).ToArray().Distinct()));
            }
            if (subSrcLen > 0)
            {
                content.AppendLine("<div id='helpSubSources'>");
                foreach (var subitem in subitemSources.Where(s => s.Sources != null && s.Sources.Any()))
                {
                    content.AppendFormat("<p><strong>{0}</strong>: {1}</p>{2}", subitem.Title,
                        string.Join("; ", subitem.Sources.Where(x => !string.IsNullOrWhiteSpace(x)).OrderBy(x => x).ToArray().Distinct()),
                        Environment.NewLine);
                }
                content.AppendLine("</div>");
            }
            content.AppendLine("</div>");

            return content.ToString();
        }

        public override string RenderPage(string title, string detail, IEnumerable<string> sources, IEnumerable<HelpPageBuilder.SourcesCollection> subitemSources)
        {
            // The page template receives the title as {0}, the detail as {1} and the sources
            // block, which may be empty, as {2}.
            return string.Format(_pageTemplate, title, detail, BuildSources(sources, subitemSources));
        }

        private int Clamp(int value, int min, int max)
        {
            if (value < min) { return min; }
            if (value > max) { return max; }
            return value;
        }

        /// <summary>
        /// When showHeader is false only the detail is returned, so the template, the ID and the
        /// collapse classes are skipped entirely.
        /// </summary>
        public override string RenderSubitem(string topicId, string title, string detail, int level, bool showHeader, HelpTopicCollapsible isCollapsible)
        {
            var collapseClasses = string.Empty;
            switch (isCollapsible)
            {
                case HelpTopicCollapsible.Closed:
                    collapseClasses = "collapsible ";
                    break;
                case HelpTopicCollapsible.Open:
                    collapseClasses = "collapsible-open ";
                    break;
                default:
                case HelpTopicCollapsible.None:
                    break;
            }
            // The heading level is level + 1 clamped to 2..6: level 0 gives 2, level 4 gives 5 and
            // level 9 gives 6. The same collapse class string fills two placeholders. A fresh Guid
            // on every call gives each rendered subitem a distinct value, even when the same topic
            // appears twice on a page.
            return showHeader ? string.Format(_subitemTemplate, Clamp(level + 1, 2, 6), title, detail, topicId, collapseClasses, 
                collapseClasses, Guid.NewGuid()) : detail;
        }

        public override string RenderTOC(IEnumerable<TOCItem> contents, string targetPath)
        {
            var innerContent = new StringBuilder();
            RenderTOCItems(innerContent, contents, targetPath);
            return string.Format(_tocTemplate, innerContent.ToString());
        }

        /// <summary>
        /// Returns null for anything that is not an absolute URI. HelpCompiler then writes no
        /// redirect file and returns null from GetTopicUrl.
        /// </summary>
        public override string RenderFrameset(string contentUrl)
        {
            Uri uri;
            if (Uri.TryCreate(contentUrl, UriKind.Absolute, out uri))
            {
                return string.Format(_framesetTemplate, uri.ToString());
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// An explicit Url takes precedence over a TopicID. A topic link points at
        /// targetPath/templateCode/TopicID.html, using the general folder when the code is blank,
        /// and is converted to a file URI. Items with neither a Url nor a TopicID become plain
        /// headers. Children are rendered depth first inside a nested ul before the li is closed.
        /// </summary>
        private void RenderTOCItems(StringBuilder sb, IEnumerable<TOCItem> items, string targetPath)
        {
            foreach (var item in items)
            {
                if (!string.IsNullOrWhiteSpace(item.Url))
                {
                    sb.AppendFormat("<li><span class='header'><a href=\"{0}\" target=\"content\">{1}</a></span>", item.Url, item.Header);
                }
                else if (!string.IsNullOrWhiteSpace(item.TopicID))
                {
                    var tpath = Path.Combine(targetPath, !string.IsNullOrWhiteSpace(item.TemplateCode) ? item.TemplateCode : GENERAL_TEMPLATE_CODE, item.TopicID + ".html");
                    sb.AppendFormat("<li><span class='header'><a href=\"{0}\" target=\"content\">{1}</a></span>", new Uri(tpath).ToString(), item.Header);
                }
                else
                {
                    sb.AppendFormat("<li><span class='header'>{0}</span>", item.Header);
                }

                if (item.Children != null && item.Children.Any())
                {
                    sb.Append("<ul>");
                    RenderTOCItems(sb, item.Children, targetPath);
                    sb.Append("</ul>");
                }
                sb.Append("</li>");
            }
        }
    }
}
