/*
 * Defines an attached string property that turns a help-topic identifier into the tooltip title
 * and description of a ribbon button. Changing the value parses it with HelpIdentifier.Parse,
 * looks the summary up through HelpCompiler.Current and HTML-decodes both strings onto the
 * control. A blank value, an unparsable identifier or a topic with no summary clears the tooltip
 * instead. SetRibbonButtonTooltip dispatches on the concrete control type, and controls other than
 * the three ribbon button kinds are left untouched.
 */
using Teltera.SG.ProtocolReporter3.Data.Common.Help;
using System.Windows.Controls.Ribbon;
using System;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Teltera.SG.ProtocolReporter3.Controls
{
    public static class RibbonHelpUI
    {
        /// <summary>
        /// Using a DependencyProperty as the backing store for Attach Tooltip.  
        /// This enables animation, styling, binding, etc...
        /// </summary>
        public static readonly DependencyProperty AttachedTooltipTopicProperty =
            DependencyProperty.RegisterAttached("AttachedTooltipTopic", typeof(string), typeof(RibbonHelpUI), new PropertyMetadata(null, AttachedTooltipTopicChanged));

        /// <summary>
        /// Also runs when the value is reset to null, which takes the clearing path at the end.
        /// </summary>
        private static void AttachedTooltipTopicChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (obj == null) { return; }

            var value = e.NewValue as String;

            if (!String.IsNullOrWhiteSpace(value))
            {
                var id = HelpIdentifier.Parse(value);
                if (id.HasValue)
                {
                    var summary = HelpCompiler.Current.GetSummary(id.Value.TemplateCode, id.Value.TopicID);
                    if (summary != null)
                    {
                        // Entities such as &amp; in the help text are decoded before being shown
                        // as plain tooltip text.
                        SetRibbonButtonTooltip(obj, HttpUtility.HtmlDecode(summary.Title), HttpUtility.HtmlDecode(summary.Summary));
                        return;
                    }
                }
            }

            //Else clear everything
            SetRibbonButtonTooltip(obj, null, null);
        }

        /// <summary>
        /// Casts to each supported button type in turn and calls the matching overload. Any other
        /// control type gets no tooltip and raises no error.
        /// </summary>
        private static void SetRibbonButtonTooltip(DependencyObject control, String title, String description)
        {
            var button = control as RibbonButton;
            if (button != null)
            {
                SetRibbonButtonTooltip(button, title, description);
                return;
            }
            var toggle = control as RibbonToggleButton;

            if (toggle != null)
            { 
                SetRibbonButtonTooltip(toggle, title, description);
                return;
            }

            var menu = control as RibbonMenuButton;
            if (menu != null)
            { 
                SetRibbonButtonTooltip(menu, title, description);
                return;
            }
        }

        private static void SetRibbonButtonTooltip(RibbonButton button, String title, String description)        
        {
            button.ToolTipTitle = title;
            button.ToolTipDescription = description;
        }

        private static void SetRibbonButtonTooltip(RibbonToggleButton button, String title, String description)
        {
            button.ToolTipTitle = title;
            button.ToolTipDescription = description;
        }

        private static void SetRibbonButtonTooltip(RibbonMenuButton button, String title, String description)
        {
            button.ToolTipTitle = title;
            button.ToolTipDescription = description;
        }
 
        /// <summary>
        /// The attributes limit the element types on which designers offer this property.
        /// SetCurrentValue changes the value without removing a binding or style setter that
        /// supplies it.
        /// </summary>
        [AttachedPropertyBrowsableForType(typeof(RibbonButton))]
        [AttachedPropertyBrowsableForType(typeof(RibbonMenuButton))]
        [AttachedPropertyBrowsableForType(typeof(RibbonToggleButton))]
        public static void SetAttachedTooltipTopic(this Control ribbon, string value)
        {
            ribbon.SetCurrentValue(AttachedTooltipTopicProperty, value);
        }
        /// <summary>
        /// Returns null when no topic has been set, since null is the property's default.
        /// </summary>
        public static String GetAttachedTooltipTopic(this Control obj)
        {
            return obj.GetValue(AttachedTooltipTopicProperty) as String;
        }
    }
}
