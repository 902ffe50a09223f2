/*
 * Toggles help-label hinting from the ribbon and keeps it in step with the saved general settings.
 * The constructor pushes the saved flag to HelpLabel and shows HelpLabel's resulting value as the
 * checked state. While loaded, the button stays registered with HelpLabel, and each check or
 * uncheck updates HelpLabel and then saves the new flag.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls.Ribbon;
using Teltera.SG.ProtocolReporter3.Controls.Common;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;

namespace Teltera.SG.ProtocolReporter3.Controls
{
    public partial class HelpHintingToggle : RibbonToggleButton
    {
        [SuppressMessage("Microsoft.Performance", "CA1803:AvoidCostlyCallsWherePossible")]
        public HelpHintingToggle()
        {
            InitializeComponent();
            HelpLabel.ToggleHelpLabelHinting(SettingsManager.Current.GeneralSettings.HelpHinting);
            // SetCurrentValue changes IsChecked without replacing any binding or style value on
            // it, which a plain assignment would do.
            this.SetCurrentValue(IsCheckedProperty, HelpLabel.GetHintingValue());
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        private void OnUnloaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // Undoes the OnLoaded registration, so the button is registered only while it is
            // loaded.
            HelpLabel.UnregisterForHinting(this);
        }

        private void OnLoaded (object sender, RoutedEventArgs routedEventArgs)
        {
            HelpLabel.RegisterForHinting(this);
        }

        protected override void OnChecked(RoutedEventArgs e)
        {
            base.OnChecked(e);
            HelpLabel.ToggleHelpLabelHinting(true);
            StoreHinting(true);
        }

        protected override void OnUnchecked(RoutedEventArgs e)
        {
            base.OnUnchecked(e);
            HelpLabel.ToggleHelpLabelHinting(false);
            StoreHinting(false);
        }

        private static void StoreHinting(bool hinting)
        {
            var settings = SettingsManager.Current;
            // Skips the write and save when the stored flag already matches, for example when a
            // check event repeats the saved value.
            if (settings.GeneralSettings.HelpHinting == hinting)
                return;
            settings.GeneralSettings.HelpHinting = hinting;
            settings.SaveChanges();
        }
    }
}
