using System.Web;
using System.Windows;
using System.Windows.Controls;
using Teltera.SG.ProtocolReporter3.Data.Common.Help;

namespace Teltera.SG.ProtocolReporter3.Controls.Common
{
    /// <summary>
    /// Tooltip showing the title and summary of a help topic (see HelpUI.AttachedTooltipTopic).
    /// </summary>
    public class HelpTooltip : ToolTip
    {
        /// <summary>
        /// Loads the summary of a topic given as "TopicID;TemplateCode"; a topic without a summary
        /// hides the tooltip.
        /// </summary>
        public void LoadTopic(string topic)
        {
            var id = HelpIdentifier.Parse(topic);
            var summary = id.HasValue ? HelpCompiler.Current.GetSummary(id.Value.TemplateCode, id.Value.TopicID) : null;
            if (summary == null)
            {
                Content = null;
                Visibility = Visibility.Collapsed;
                return;
            }

            var panel = new StackPanel { MaxWidth = 400 };
            panel.Children.Add(new TextBlock { Text = HttpUtility.HtmlDecode(summary.Title), FontWeight = FontWeights.Bold });
            panel.Children.Add(new TextBlock { Text = HttpUtility.HtmlDecode(summary.Summary), TextWrapping = TextWrapping.Wrap });
            Content = panel;
            Visibility = Visibility.Visible;
        }
    }
}
