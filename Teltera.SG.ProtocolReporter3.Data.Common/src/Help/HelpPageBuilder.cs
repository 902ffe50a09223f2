/*
 * Expands a help topic's raw detail into a full HTML page and hands the result to the templater.
 * The detail passes through tag evaluators, which can embed other topics as subitems or insert
 * links. A BuilderContext travels through one page render. It tracks the topics and tags being
 * expanded, which stops endless inclusion, and collects the sources of the page and of each
 * included subitem for the footer. Topic lookups go through HelpRepository with IDs and template
 * codes lowercased.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Help
{
    public partial class HelpPageBuilder
    {
        private HelpRepository _repo;
        private HelpPageTemplaterBase _tpl;
        public HelpPageTemplaterBase Templater { get { return _tpl; } }
        public HelpRepository Repository { get { return _repo; } }

        /// <summary>
        /// Applied in insertion order: topic inclusion runs first, then link expansion, and each
        /// evaluator receives the previous one's output.
        /// </summary>
        private List<TagEvaluatorBase> _tagEvals = new List<TagEvaluatorBase>();

        public HelpPageBuilder(HelpRepository repo)
        {
            _repo = repo;
            _tpl = new DefaultHelpPageTemplater();

            _tagEvals.Add(new TopicTagEvaluator());
            _tagEvals.Add(new TopicLinkTagEvaluator());
        }

        /// <summary>
        /// Render state for one page. RenderedIDs is the chain of topics currently being expanded,
        /// RenderedTags holds the tags already expanded on this page, and the two source lists feed
        /// the page footer.
        /// </summary>
        public class BuilderContext
        {
            public Stack<string> RenderedTags = new Stack<string>();
            public Stack<TopicID> RenderedIDs = new Stack<TopicID>();
            public List<string> Sources = new List<string>();
            public List<SourcesCollection> SubitemSources = new List<SourcesCollection>();
        }
        public class SourcesCollection
        {
            public string Title;
            public List<string> Sources = new List<string>();
        }

        /// <summary>
        /// The level is passed on to each evaluator so that nested subitems can get deeper
        /// headings.
        /// </summary>
        private string ProcessDetail(BuilderContext ctx, string rawDetail, int level = 0)
        {
            var f = rawDetail;
            foreach (var eval in _tagEvals)
            {
                f = eval.Evaluate(ctx, this, f, level);
            }
            return f;
        }

        /// <summary>
        /// Parses attribute text such as id="Intro" tpl='Calc' into {id: intro, tpl: calc}. Names
        /// and values are lowercased, whitespace and '=' outside quotes are skipped, and a value
        /// ends at either quote character. Inside a value, \" and \' yield the bare quote, while
        /// any other backslash pair is kept as written. A trailing value with no closing quote is
        /// still stored when both its name and value are non-empty. A later duplicate name
        /// overwrites the earlier one.
        /// </summary>
        private Dictionary<string, string> TagAttributeEvaluator(string txt)
        {
            var attribs = new Dictionary<string, string>();

            var i = 0;
            var namechars = new List<char>();
            var valuechars = new List<char>();
            var readingValue = false;
            var escapeNextChar = false;

            for (; i < txt.Length; i++)
            {
                var c = txt[i];
                if (readingValue)
                {
                    if (escapeNextChar)
                    {
                        switch (c)
                        {
                            case '"': // allowed escapes
                            case '\'':
                                break;
                            default:
                                valuechars.Add('\\');
                                break;
                        }
                        valuechars.Add(c);
                        escapeNextChar = false;
                    }
                    else
                    {
                        if (c == '\\') { escapeNextChar = true; continue; }
                        if (c == '"' || c == '\'')
                        {
                            attribs[string.Join(string.Empty, namechars.ToArray()).ToLower()] = string.Join(string.Empty, valuechars.ToArray()).ToLower();
                            namechars.Clear();
                            valuechars.Clear();
                            readingValue = false;
                        }
                        else
                        {
                            valuechars.Add(c);
                        }
                    }
                }
                else
                {
                    if (char.IsWhiteSpace(c) || c == '=') { continue; }
                    if (c == '"' || c == '\'') { readingValue = true; continue; }
                    namechars.Add(c);
                }
            }
            if (namechars.Count > 0 && valuechars.Count > 0)
            {
                attribs[string.Join(string.Empty, namechars.ToArray()).ToLower()] = string.Join(string.Empty, valuechars.ToArray()).ToLower();
            }

            return attribs;
        }

        /// <summary>
        /// Key for RenderedIDs. As a struct it compares by both ID and template code, and
        /// Stack.Contains relies on that.
        /// </summary>
        public struct TopicID
        {
            public string ID { get; set; }
            public string TemplateCode { get; set; }
        }

        /// <summary>
        /// Returns an empty string when the topic is not found.
        /// </summary>
        public string GetTopicTitle(string id, string templateCode)
        {
            var topic = _repo.GetTopic(id, templateCode);

            if (topic != null)
            {
                return topic.Title;
            }
            return string.Empty;
        }

        /// <summary>
        /// Entry point for rendering one full page. Seeding RenderedIDs with the page's own topic
        /// makes any self-inclusion render as an error marker. Returns an empty string for an
        /// unknown topic.
        /// </summary>
        public string RenderTopic(string id, string templateCode)
        {
            id = id != null ? id.ToLower() : string.Empty;
            templateCode = templateCode != null ? templateCode.ToLower() : string.Empty;
            var topicID = new TopicID() { ID = id, TemplateCode = templateCode };

            var topic = _repo.GetTopic(id, templateCode);
            if (topic == null) { return string.Empty; }

            var ctx = new BuilderContext();
            ctx.RenderedIDs.Push(topicID);
            if (topic.Source != null)
            {
                ctx.Sources.AddRange(topic.Source);
            }
            
            return _tpl.RenderPage(
                topic.Title,
                ProcessDetail(ctx, topic.Detail, 0),
                ctx.Sources,
                ctx.SubitemSources);
        }

        /// <summary>
        /// A topic already on the RenderedIDs stack renders an error marker instead of recursing.
        /// The ID stays pushed only while its detail is processed and is popped afterwards, so the
        /// same topic can appear in sibling positions but never inside itself. The ID in its
        /// original case is what the templater receives.
        /// </summary>
        public string RenderSubitem(BuilderContext ctx, string id, string templateCode, int level = 0, 
            bool showHeader = true, string title = null, HelpTopicCollapsible isCollapsible = HelpTopicCollapsible.None)
        {
            var orig_id = id;
            id = id != null ? id.ToLower() : string.Empty;
            templateCode = templateCode != null ? templateCode.ToLower() : string.Empty;
            var topicID = new TopicID() { ID = id, TemplateCode = templateCode };
            if (ctx.RenderedIDs.Contains(topicID)) { return ErrorLink(id, templateCode, "Topic"); }

            var topic = _repo.GetTopic(id, templateCode);
            if (topic == null) { return ErrorLink(id, templateCode, "Topic"); }

            // An included topic's sources are listed under its title in the footer, not mixed into
            // the page's own sources.
            if (topic.Source != null && topic.Source.Any())
            {
                ctx.SubitemSources.Add(new SourcesCollection() { Title = topic.Title, Sources = new List<string>(topic.Source) });
            }
            ctx.RenderedIDs.Push(topicID);
            var rendered = _tpl.RenderSubitem(orig_id, string.IsNullOrWhiteSpace(title) ? topic.Title : title, ProcessDetail(ctx, topic.Detail, level),
                level, showHeader, isCollapsible);
            ctx.RenderedIDs.Pop();
            return rendered;
        }

        /// <summary>
        /// Renders every topic that carries the tag as a subitem, joined by newlines. The tag is
        /// lowercased and pushed but never popped, so a given tag expands at most once per page.
        /// Later occurrences, nested ones included, give an empty string.
        /// </summary>
        public string RenderSubitemByTag(BuilderContext ctx, string tag, int level = 0, bool showHeader = true,
            HelpTopicCollapsible isCollapsible = HelpTopicCollapsible.None)
        {
            tag = tag.ToLower();
            if (ctx.RenderedTags.Contains(tag)) { return string.Empty; }

            var topics = _repo.GetTopicByTag(tag);

            if (topics != null)
            {
                ctx.RenderedTags.Push(tag);
                var rendered = new List<string>();
                foreach (var topic in topics)
                {
                    rendered.Add(RenderSubitem(ctx, topic.ID, topic.DataTemplateCode, level, showHeader, null, isCollapsible));
                }
                return string.Join(Environment.NewLine, rendered.ToArray());
            }
            return string.Empty;
        }

        public string RenderFrameset(string contentUrl)
        {
            return Templater.RenderFrameset(contentUrl);
        }

        /// <summary>
        /// Builds an unordered list of links to all topics with the tag, sorted by title.
        /// </summary>
        public string RenderLinkList(string tag)
        {
            var links = _repo.GetTopicByTag(tag).OrderBy(t => t.Title).Select(t => RenderLink(t.ID, t.DataTemplateCode, t.Title, null));
            var content = new StringBuilder();
            content.AppendLine("<ul>");
            foreach (var l in links)
            {
                content.AppendFormat("<li>{0}</li>", l);
            }
            content.AppendLine("</ul>");
            return content.ToString();
        }

        /// <summary>
        /// Links are relative ("../code/id.html") because pages live in one folder per template
        /// code; a link resolved to topic intro with no template code and anchor "a1" gives
        /// ../__General__/intro.html#a1. The folder and ID come from the resolved identifier, while
        /// the fallback title is looked up with the arguments as given.
        /// </summary>
        public string RenderLink(string id, string templateCode, string title, string anchor)
        {
            var ident = _repo.ResolveLink(id, templateCode);
            if (ident != null)
            {
                var usedTemplateCode = ident.Value.TemplateCode;
                if (string.IsNullOrWhiteSpace(usedTemplateCode))
                {
                    usedTemplateCode = "__General__";
                }

                var topic = _repo.GetTopic(id, templateCode);
                var usedTitle = !string.IsNullOrWhiteSpace(title) ? title : (topic != null ? topic.Title : string.Empty);
                return string.Format("<a href='../{0}/{1}.html{3}{4}'>{2}</a>", usedTemplateCode, ident.Value.TopicID, usedTitle,
                    !string.IsNullOrEmpty(anchor) ? "#" : string.Empty, anchor);
            }
            else
            {
                return ErrorLink(id, templateCode, "Topic Link");
            }
        }

        /// <summary>
        /// Visible red marker for unresolved references. A blank template code is shown as
        /// "__GENERAL__".
        /// </summary>
        private static string ErrorLink(string id, string templateCode, string refType)
        {
            return string.Format("<span style=\"color: red;\">[{2}: {0};{1} not found]</span>", id, !string.IsNullOrWhiteSpace(templateCode) ? templateCode : "__GENERAL__", refType);
        }
    }
}
