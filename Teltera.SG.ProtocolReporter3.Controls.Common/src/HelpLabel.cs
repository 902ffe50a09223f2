/*
 * All labels and the registered toggle buttons follow one static hinting switch. Loaded labels
 * listen to a static event. ToggleHelpLabelHinting raises that event, then syncs the toggles, and
 * each label recolors itself.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Teltera.SG.ProtocolReporter3.Controls.Common
{
    /// <summary>
    /// Label with a help tooltip and an F1 topic. While help hinting is on (the hinting toggle
    /// buttons), labels that have help are highlighted.
    /// </summary>
    public class HelpLabel : Label
    {
        private static bool _hinting;
        private static readonly List<ToggleButton> _hintingToggles = new List<ToggleButton>();
        private static event Action<bool> HintingChanged;

        public HelpLabel()
        {
            // Subscribing only while loaded keeps the static event from holding labels that have
            // left the tree; the immediate call picks up a switch made while unloaded.
            Loaded += (sender, e) =>
            {
                HintingChanged += ApplyHinting;
                ApplyHinting(_hinting);
            };
            Unloaded += (sender, e) => HintingChanged -= ApplyHinting;
        }

        public HelpLabel(object content, string tooltipTopic, string helpTopic) : this()
        {
            Content = content;
            this.SetAttachedTooltipTopic(tooltipTopic);
            this.SetF1HelpTopic(helpTopic);
        }

        public static bool GetHintingValue()
        {
            return _hinting;
        }

        /// <summary>
        /// Keeps a toggle button checked while hinting is on.
        /// </summary>
        public static void RegisterForHinting(ToggleButton toggle)
        {
            if (!_hintingToggles.Contains(toggle))
                _hintingToggles.Add(toggle);
            // A newly registered toggle shows the current state at once.
            toggle.SetCurrentValue(ToggleButton.IsCheckedProperty, _hinting);
        }

        public static void UnregisterForHinting(ToggleButton toggle)
        {
            _hintingToggles.Remove(toggle);
        }

        public static void ToggleHelpLabelHinting(bool hinting)
        {
            // Unchanged state returns early, so a toggle checked from here that calls back cannot
            // start another round.
            if (_hinting == hinting)
                return;

            _hinting = hinting;
            if (HintingChanged != null)
                HintingChanged(hinting);
            // ToArray copies the list, so toggles can be unregistered while they are updated.
            foreach (var toggle in _hintingToggles.ToArray())
                toggle.SetCurrentValue(ToggleButton.IsCheckedProperty, hinting);
        }

        private void ApplyHinting(bool hinting)
        {
            // Only labels with a tooltip topic are highlighted; ClearValue restores the styled or
            // inherited background.
            if (hinting && !string.IsNullOrWhiteSpace(this.GetAttachedTooltipTopic()))
                Background = Brushes.LightYellow;
            else
                ClearValue(BackgroundProperty);
        }
    }
}
