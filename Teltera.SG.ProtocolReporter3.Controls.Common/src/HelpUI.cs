/*
 * Adds context help to WPF elements through attached properties: a help topic string on any
 * element, an F1 key binding on windows, help tooltips on controls that load on first opening, and
 * Help-button setup for Xceed wizards. A topic is found by walking up from an element, using its
 * logical parent or, if there is none, its visual parent, until an element carries a topic. A
 * topic starting with '#' is only an anchor and takes its topic and template from the next topic
 * found above it. Pressing F1 starts from the focused element and the wizard Help button starts
 * from the current page; both pass the result to HelpViewer.Open.
 */
using Teltera.SG.ProtocolReporter3.Data.Common.Help;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Xceed.Wpf.Toolkit;

namespace Teltera.SG.ProtocolReporter3.Controls.Common
{
    /// <summary>
    /// Eigenschaft für Topic-ID, die beim Drücken von F1 aufgerufen werden soll
    /// </summary>
    public static class HelpUI
    {
        /// <summary>
        /// Holds either a full topic text for HelpIdentifier.Parse or a relative '#anchor';
        /// elements without a value are skipped by the tree walk.
        /// </summary>
        public static readonly DependencyProperty F1HelpTopicProperty =
            DependencyProperty.RegisterAttached("F1HelpTopic", typeof(string), typeof(HelpUI));

        public static void SetF1HelpTopic(this DependencyObject obj, string value)
        {
            // SetCurrentValue changes the value without removing a binding or style setter that
            // may supply it.
            obj.SetCurrentValue(F1HelpTopicProperty, value);
        }

        public static string GetF1HelpTopic(this DependencyObject obj)
        {
            return obj.GetValue(F1HelpTopicProperty) as string;
        }

        /// <summary>
        /// Konvertierung in HelpIdentifier
        /// </summary>
        public static HelpIdentifier? ParseRelativeHelpIdentifier(string text, DependencyObject source)
        {

            // A null topic resolves to no help at all.
            if (text == null)
            {
                return null;
            }

            // Relative anchor, e.g. "#step2" under an ancestor with topic T gives T's TopicID and
            // TemplateCode with anchor "step2"; any anchor of T is replaced.
            if (text.StartsWith("#"))
            {
                HelpIdentifier? baseTopic = GetF1HelpTopicFromVisualTree(source);
                if (baseTopic != null)
                {
                    return new HelpIdentifier(baseTopic.Value.TopicID, baseTopic.Value.TemplateCode, text.Substring(1));
                }
                else
                {
                    // An anchor with no absolute topic above it cannot be resolved.
                    return null;
                }
            }
            return HelpIdentifier.Parse(text);
        }

        /// <summary>
        /// Recurses upward one parent per call and returns null once it passes the root without
        /// finding a topic.
        /// </summary>
        public static HelpIdentifier? GetF1HelpTopicFromVisualTree(DependencyObject source)
        {
            if (source == null)
            {
                return null;
            }

            // The logical parent is preferred; the visual parent covers elements that only exist
            // in a template.
            DependencyObject parent = LogicalTreeHelper.GetParent(source);
            if (parent == null)
            {
                parent = VisualTreeHelper.GetParent(source);
            }

            string topic = source.GetF1HelpTopic();
            if (topic == null)
            {
                return GetF1HelpTopicFromVisualTree(parent);
            }
            // The found topic is parsed against the parent, so a '#' topic continues the walk
            // above this element to find its base topic.
            return ParseRelativeHelpIdentifier(topic, parent);
        }

        /// <summary>
        /// TabItem mit F1- Hilfe erzeugen statt Lable nutzen HelpLable 
        /// </summary>
        public static TabItem CreateTabItemWithF1Help(string label, object content, string topicId)
        {
            // The header label and the tab both carry the topic, so F1 works whether focus is in
            // the header or in the content.
            TabItem result = new TabItem()
            {
                Header = new HelpLabel(label, topicId, topicId),
                Content = content
            };
            result.SetF1HelpTopic(topicId);
            return result;
        }

        public static TabItem CreateTabItemWithF1Help(object header, object content, string topicId)
        {
            TabItem result = new TabItem()
            {
                Header = header,
                Content = content
            };
            result.SetF1HelpTopic(topicId);
            return result;
        }

        /// <summary>
        /// Command für F1-Taste
        /// </summary>
        public class F1HelpCommand : ICommand
        {
            /// <summary>
            /// Window whose focused element is the starting point of the topic search.
            /// </summary>
            private Window _owner;

            public static void DetachFrom(Window window)
            {
                // Only a binding that runs this command is removed; an F1 binding to another
                // command is left in place.
                var binding = window.InputBindings.OfType<KeyBinding>().FirstOrDefault(b =>
                    b.Key == Key.F1 && b.Modifiers == ModifierKeys.None && b.Command is F1HelpCommand);
                if (binding != null)
                {
                    window.InputBindings.Remove(binding);
                }
            }

            public static void AttachTo(Window window)
            {
                // Any existing unmodified F1 binding, even one for another command, stops a second
                // binding being added.
                if (window.InputBindings.OfType<KeyBinding>().Any(b => b.Key == Key.F1 && b.Modifiers == ModifierKeys.None))
                {
                    return;
                }

                KeyBinding binding = new KeyBinding(new F1HelpCommand(window), Key.F1, ModifierKeys.None);
                window.InputBindings.Add(binding);
            }

            public F1HelpCommand(Window owner)
            {
                _owner = owner;
            }


            public void Execute(object parameter)
            {
                if (_owner == null)
                {
                    return;
                }

                // Uses the window's logical focus, so it works even when keyboard focus is
                // elsewhere.
                var focused = FocusManager.GetFocusedElement(_owner) as DependencyObject;
                if (focused == null)
                {
                    // With nothing focused, only a topic on the window itself can apply.
                    focused = _owner;
                }

                HelpIdentifier? identifier = GetF1HelpTopicFromVisualTree(focused);
                // When no topic is found anywhere up the tree, F1 does nothing.
                if (identifier != null)
                {
                    HelpViewer.Open(_owner, identifier.Value.TemplateCode, identifier.Value.TopicID, identifier.Value.Anchor);
                }
            }

            public bool CanExecute(object parameter)
            {
                return true;
            }

            public event EventHandler CanExecuteChanged;
        }

        /// <summary>
        /// Setting this to true on a Window adds the F1 binding and false removes it; on other
        /// elements it has no effect.
        /// </summary>
        public static readonly DependencyProperty SupportsF1HelpProperty =
            DependencyProperty.RegisterAttached("SupportsF1Help", typeof(bool), typeof(HelpUI),
                                                new PropertyMetadata(false, SupportsF1HelpChanged));

        private static void SupportsF1HelpChanged(DependencyObject dependencyObject,
                                                  DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            Window window = dependencyObject as Window;
            // Holds the new value: true attaches, false detaches.
            bool? oldValue = dependencyPropertyChangedEventArgs.NewValue as bool?;

            if (window == null || oldValue == null)
            {
                return;
            }

            if (oldValue.Value)
            {
                F1HelpCommand.AttachTo(window);
            }
            else
            {
                F1HelpCommand.DetachFrom(window);
            }
        }

        public static bool GetSupportsF1Help(this Window window)
        {
            return (bool)window.GetValue(SupportsF1HelpProperty);
        }

        public static void SetSupportsF1Help(this Window window, bool support)
        {
            window.SetValue(SupportsF1HelpProperty, support);
        }

        /// <summary>
        /// Set on a control once its HelpTooltip and ToolTipOpening handler are installed, so
        /// repeated topic changes do not add them again.
        /// </summary>
        private static readonly DependencyProperty HelpTooltipAttachedProperty =
   DependencyProperty.RegisterAttached("HelpTooltipAttached", typeof(bool), typeof(HelpUI));


        /// <summary>
        /// Stored on the HelpTooltip; false means its content must be reloaded before it is next
        /// shown.
        /// </summary>
        private static readonly DependencyProperty HelpTooltipLoadedProperty =
   DependencyProperty.RegisterAttached("HelpTooltipLoaded", typeof(bool), typeof(HelpUI));

        public static readonly DependencyProperty AttachedTooltipTopicProperty =
   DependencyProperty.RegisterAttached("AttachedTooltipTopic", typeof(string), typeof(HelpUI), new PropertyMetadata(null, AttachedTooltipTopicChanged));

        private static void AttachedTooltipTopicChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            Control target = obj as Control;

            if (target == null)
            {
                return;
            }

            // A null or blank topic is ignored, so clearing it leaves the current tooltip and its
            // loaded flag unchanged.
            if (String.IsNullOrWhiteSpace(e.NewValue as string))
            {
                return;
            }

            if (!(bool)target.GetValue(HelpTooltipAttachedProperty))
            {
                target.ToolTip = new HelpTooltip();
                target.ToolTipOpening += (sender, args) => UpdateTooltip(sender as Control);
                target.SetValue(HelpTooltipAttachedProperty, true);
            }

            // Marking the tooltip as not loaded makes the next opening load the new topic instead
            // of showing the old one.
            HelpTooltip tooltip = target.ToolTip as HelpTooltip;
            if (tooltip != null)
            {
                tooltip.SetCurrentValue(HelpTooltipLoadedProperty, false);
            }


        }

        /// <summary>
        /// Runs on each ToolTipOpening but loads the topic only once per topic change; the loaded
        /// flag ends up true only after LoadTopic has been called.
        /// </summary>
        private static void UpdateTooltip(Control target)
        {
            // If the ToolTip was replaced by something else, nothing is loaded.
            HelpTooltip tooltip = target.ToolTip as HelpTooltip;
            if (tooltip == null)
            {
                return;
            }

            if ((bool)tooltip.GetValue(HelpTooltipLoadedProperty))
            {
                return;
            }

            string topic = target.GetValue(AttachedTooltipTopicProperty) as string;

            if (String.IsNullOrWhiteSpace(topic))
            {
                return;
            }

            tooltip.LoadTopic(topic);
            tooltip.SetValue(HelpTooltipLoadedProperty, true);
        }

        [AttachedPropertyBrowsableForType(typeof(Control))]
        public static void SetAttachedTooltipTopic(this Control obj, string value)
        {
            obj.SetCurrentValue(AttachedTooltipTopicProperty, value);
        }

        public static string GetAttachedTooltipTopic(this Control obj)
        {
            return obj.GetValue(AttachedTooltipTopicProperty) as string;
        }

        /// <summary>
        /// Copies the current page's topic onto the window, so an F1 walk that reaches the window
        /// root finds the page's help.
        /// </summary>
        private static void WizardPage_Changed(object sender, RoutedEventArgs e)
        {
            var wizard = sender as Wizard;
            if (wizard == null || wizard.CurrentPage == null)
            {
                return;
            }

            var window = Window.GetWindow(wizard);
            if (window == null)
            {
                return;
            }

            window.SetF1HelpTopic(wizard.CurrentPage.GetF1HelpTopic());

        }

        private static void Wizard_OnHelp(object sender, RoutedEventArgs e)
        {
            var wizard = sender as Wizard;
            if (wizard == null || wizard.CurrentPage == null)
            {
                return;
            }

            // The page is passed as source, so a '#anchor' page topic takes its base topic from an
            // ancestor of the page.
            HelpIdentifier? topicId = HelpUI.ParseRelativeHelpIdentifier(wizard.CurrentPage.GetF1HelpTopic(), wizard.CurrentPage);

            if (topicId != null)
            {
                HelpViewer.Open(Window.GetWindow(wizard), topicId.Value.TemplateCode, topicId.Value.TopicID, topicId.Value.Anchor);
            }


            // The event is marked handled even when no topic is found.
            e.Handled = true;
        }

        /// <summary>
        /// The handlers are removed first so that setting the mode again does not subscribe them
        /// twice; the set-up itself waits for Loaded, when the pages and the owning window are
        /// available.
        /// </summary>
        private static void WizardPageHelp_Changed(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            WizardHelpMode? support = e.NewValue as WizardHelpMode?;
            if (support == null)
            {
                return;
            }

            Wizard wizard = sender as Wizard;
            if (wizard == null)
            {
                return;
            }

            wizard.PageChanged -= WizardPage_Changed;
            wizard.Help -= Wizard_OnHelp;
            wizard.Loaded += Wizard_Loaded;
        }


        public static WizardHelpMode GetWizardPageHelp(this Wizard window)
        {
            return (WizardHelpMode)window.GetValue(WizardPageHelpProperty);
        }

        public static void SetWizardPageHelp(this Wizard window, WizardHelpMode support)
        {
            window.SetValue(WizardPageHelpProperty, support);
        }

        private static void Wizard_Loaded(object sender, EventArgs e)
        {
            Wizard wizard = sender as Wizard;
            if (wizard == null)
            {
                return;
            }

            // The mode is read when Loaded fires, so a change made before then is the one applied.
            WizardHelpMode mode = wizard.GetWizardPageHelp();

            // Unsubscribing makes the set-up run once per mode change and not on every later load.
            wizard.Loaded -= Wizard_Loaded;

            switch (mode)
            {
                case WizardHelpMode.None:
                    wizard.CanHelp = false;
                    wizard.HelpButtonVisibility = Visibility.Collapsed;
                    // With help off, each page's button visibility goes back to Inherit, which
                    // follows the now collapsed wizard button.
                    foreach (var page in wizard.Items.OfType<WizardPage>())
                    {
                        page.HelpButtonVisibility = WizardPageButtonVisibility.Inherit;
                    }
                    break;
                case WizardHelpMode.IndividualPages:
                    {
                        // Each page brings its own topic: the window's topic follows page changes
                        // for F1, and the Help button opens the current page's topic.
                        wizard.PageChanged += WizardPage_Changed;
                        wizard.Help += Wizard_OnHelp;
                        // These are lazy queries, so each loop below checks the topics again when
                        // it runs.
                        var pagesWithTopic = wizard.Items.OfType<WizardPage>().Where(p => !String.IsNullOrWhiteSpace(p.GetF1HelpTopic()));
                        var pagesWithoutTopic = wizard.Items.OfType<WizardPage>().Where(p => String.IsNullOrWhiteSpace(p.GetF1HelpTopic()));

                        // The wizard-level Help button shows only if at least one page has a
                        // topic.
                        if (pagesWithTopic.Any())
                        {
                            wizard.CanHelp = true;
                            wizard.HelpButtonContent = FormLabels.Help;
                            wizard.HelpButtonVisibility = Visibility.Visible;
                        }

                        foreach (var page in pagesWithTopic)
                        {
                            page.CanHelp = true;
                            page.HelpButtonVisibility = WizardPageButtonVisibility.Visible;
                        }

                        foreach (var page in pagesWithoutTopic)
                        {
                            page.CanHelp = false;
                            page.HelpButtonVisibility = WizardPageButtonVisibility.Collapsed;
                        }
                    }
                    break;
                case WizardHelpMode.RelativeAnchors:
                    {
                        // PageChanged is not hooked here, so the window keeps its own topic and
                        // pages can refer to it with '#anchor' topics.
                        wizard.Help += Wizard_OnHelp;
                        var pagesWithTopic = wizard.Items.OfType<WizardPage>().Where(p => !String.IsNullOrWhiteSpace(p.GetF1HelpTopic()));
                        var pagesWithoutTopic = wizard.Items.OfType<WizardPage>().Where(p => String.IsNullOrWhiteSpace(p.GetF1HelpTopic()));

                        // True whenever the wizard has any page, since each page is either with or
                        // without a topic.
                        if (pagesWithTopic.Any() || pagesWithoutTopic.Any())
                        {
                            wizard.CanHelp = true;
                            wizard.HelpButtonContent = FormLabels.Help;
                            wizard.HelpButtonVisibility = Visibility.Visible;
                        }

                        var window = Window.GetWindow(wizard);

                        foreach (var page in pagesWithTopic)
                        {
                            page.CanHelp = true;
                            page.HelpButtonVisibility = WizardPageButtonVisibility.Visible;
                        }

                        // A page without a topic gets the window's current topic copied onto it
                        // and a visible Help button; if the wizard has no window, these pages are
                        // left unchanged.
                        foreach (var page in pagesWithoutTopic)
                        {
                            {
                                if (window != null)
                                {
                                    page.CanHelp = true;
                                    page.HelpButtonVisibility = WizardPageButtonVisibility.Visible;
                                    page.SetF1HelpTopic(window.GetF1HelpTopic());
                                }
                            }
                        }
                    }

                    break;
            }
        }

        public static readonly DependencyProperty WizardPageHelpProperty =
          DependencyProperty.RegisterAttached("WizardPageHelp", typeof(WizardHelpMode), typeof(HelpUI), new PropertyMetadata(WizardHelpMode.None, WizardPageHelp_Changed));

        /// <summary>
        /// Selects how Wizard_Loaded sets up Help buttons: None turns help off, IndividualPages
        /// uses each page's own topic, RelativeAnchors lets pages fall back to the window's topic.
        /// </summary>
        public enum WizardHelpMode
        {
            None,
            IndividualPages,
            RelativeAnchors
        }
        /// <summary>
        /// Helpe Button Icon
        /// </summary>

        private static readonly Uri helpIconUri = new Uri("pack://application:,,,/Teltera.SG.ProtocolReporter3.Controls.Common;component/Images/Custom/help.png");
        /// <summary>
        /// Returns the embedded help icon as a System.Drawing image, or null when the resource is
        /// missing or cannot be read as an image.
        /// </summary>
        public static System.Drawing.Image GetHelpIcon()
        {
            try
            {
                var resource = Application.GetResourceStream(helpIconUri);
                if (resource == null)
                {
                    return null;
                }

                // The resource stream is left open, which Image.FromStream needs for as long as
                // the image is in use.
                return System.Drawing.Image.FromStream(resource.Stream);
            }
            catch (ArgumentException)
            {
                return null;
            }
            catch (IOException)
            {
                return null;
            }
        }
    }
}
