/*
 * Renders a text string as inline content in which each TopicLink tag becomes a clickable Run that
 * opens a help topic. The static constructor hooks Text changes so that every new value is passed
 * to ParseAndSplit. That method clears Inlines and rebuilds them. Text between matches is added
 * unchanged. Each match's link text becomes a Run whose mouse-up handler resolves the ID through
 * HelpUI and opens HelpViewer.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace Teltera.SG.ProtocolReporter3.Controls.Common
{
    /// <summary>
    /// Displays a string that should be parsed to look for &lt;TopicLink&gt; sections.
    /// Everything outside &lt;TopicLink&gt; sections will be kept as is, while everything
    /// inside will be converted into a Run with a click handler. The "HelpLinkInline"
    /// style from the resources, if present, will be applied to the link
    /// </summary>
    public partial class HelpParsedTextBlock : System.Windows.Controls.TextBlock
    {
        const string LINK_STYLE = "HelpLinkInline";

        /// <summary>
        /// Lazy groups make each tag end at its first closing tag, so two links in one string stay
        /// separate; Singleline lets link text span newlines. A tag whose only attribute is not
        /// exactly ID="..." does not match and stays literal text.
        /// </summary>
        static System.Text.RegularExpressions.Regex TOPIC_LINK = new System.Text.RegularExpressions.Regex(
            "<TopicLink ID=\"(.*?)\">(.*?)</TopicLink>",
            System.Text.RegularExpressions.RegexOptions.Compiled |
            System.Text.RegularExpressions.RegexOptions.IgnoreCase |
            System.Text.RegularExpressions.RegexOptions.Singleline);

        public HelpParsedTextBlock()
        {
            InitializeComponent();
        }

        static HelpParsedTextBlock()
        {
            // The callback is added through metadata overridden for this type alone, so plain
            // TextBlocks are unaffected.
            System.Windows.Controls.TextBlock.TextProperty.OverrideMetadata(
                typeof(HelpParsedTextBlock),
                new System.Windows.FrameworkPropertyMetadata(
                    new System.Windows.PropertyChangedCallback(TextPropertyChanged)));
        }

        private static void TextPropertyChanged(System.Windows.DependencyObject sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            var tb = sender as HelpParsedTextBlock;

            if (tb == null)
            {
                return; // this doesn't happen
            }

            // A non-string new value becomes null, which ParseAndSplit treats as empty.
            tb.ParseAndSplit(e.NewValue as string);
        }

        private void ParseAndSplit(string text)
        {
            // Clearing before the empty check means null or whitespace-only text leaves the block
            // empty rather than showing stale content.
            this.Inlines.Clear();

            if (string.IsNullOrWhiteSpace(text))
            {
                return; // bail
            }

            var matches = TOPIC_LINK.Matches(text);

            if (matches.Count == 0)
            {
                // everything fine, add the text as is
                this.Inlines.Add(text);
            }
            else
            {
                // lastMatch is the index just past the previous match. For "See <TopicLink
                // ID="a">here</TopicLink>.", the match at index 4 first adds "See ", then the Run
                // "here", and the trailing "." is added after the loop.
                int lastMatch = 0;

                foreach (System.Text.RegularExpressions.Match m in matches)
                {
                    if (lastMatch != m.Index)
                    {
                        // add the inline content outside the TopicLink (as is)
                        this.Inlines.Add(text.Substring(lastMatch, m.Index - lastMatch));
                    }

                    string topicId = m.Groups[1].Value;
                    var run = new System.Windows.Documents.Run(m.Groups[2].Value);

                    // topicId is a per-iteration local, so each Run's handler opens its own topic.
                    // The clicked inline is passed so that a relative ID can be resolved from that
                    // element.
                    run.MouseUp += (object sender, MouseButtonEventArgs args) =>
                    {
                        Inline inlineClicked = sender as Inline;

                        if (inlineClicked == null)
                        {
                            return;
                        }

                        var helpId = HelpUI.ParseRelativeHelpIdentifier(topicId, inlineClicked);

                        if (helpId != null)
                        {
                            HelpViewer.Open(
                                callingWindow: System.Windows.Window.GetWindow(this),
                                templateCode: helpId.Value.TemplateCode,
                                id: helpId.Value.TopicID,
                                anchor: helpId.Value.Anchor);

                            // Handled is set only when an identifier was resolved; otherwise the
                            // click keeps bubbling.
                            args.Handled = true;
                        }
                    };

                    // The style lookup checks only this control's own Resources dictionary.
                    if (this.Resources.Contains(LINK_STYLE))
                    {
                        run.Style = this.Resources[LINK_STYLE] as System.Windows.Style;
                    }

                    this.Inlines.Add(run);

                    lastMatch = m.Index + m.Length;
                }

                if (lastMatch != text.Length)
                {
                    // add the text after the last match
                    this.Inlines.Add(text.Substring(lastMatch));
                }
            }
        }
    }
}
