/*
 * Lists the info of each loaded plugin in a combo box, preselects the stored default template and
 * compares the selection with that default to report pending changes. Each selection change raises
 * PropertyChanged for HasChanges, so the host can refresh its save state.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using Teltera.SG.ProtocolReporter3.Controls.Models;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;

namespace Teltera.SG.ProtocolReporter3.Controls
{
    /// <summary>
    /// Settings section for the default data template (SettingsManager.DataTemplateSettings.Default),
    /// chosen among the loaded plugins. The choice is written only by SaveChanges.
    /// </summary>
    public partial class DataTemplateSettings : UserControl, ISettingsWindowSection
    {
        public DataTemplateSettings()
        {
            InitializeComponent();
            // If either manager is not ready, the combo box stays empty and HasChanges stays
            // false, because SelectedValue is null.
            if (PluginManager.IsInitialized && SettingsManager.IsInitialized)
            {
                DefaultTemplateComboBox.ItemsSource = PluginManager.Current.Plugins.Select(p => p.Info).ToList();
                DefaultTemplateComboBox.SelectedValue = SettingsManager.Current.DataTemplateSettings.Default;
            }
        }

        public IEnumerable<ISettingsWindowSection> AllSections { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        public bool HasChanges
        {
            get
            {
                var selected = DefaultTemplateComboBox.SelectedValue as string;
                // No selection, or a selection equal to the stored default, is not a change.
                return selected != null && SettingsManager.IsInitialized && selected != SettingsManager.Current.DataTemplateSettings.Default;
            }
        }

        /// <summary>
        /// Stores the chosen default; no restart is needed for it.
        /// </summary>
        public bool SaveChanges()
        {
            if (HasChanges)
            {
                SettingsManager.Current.DataTemplateSettings.Default = (string)DefaultTemplateComboBox.SelectedValue;
                // Raised after storing, so the host sees HasChanges turn false.
                OnPropertyChanged("HasChanges");
            }
            // False tells the host no restart is needed, whether or not anything was saved.
            return false;
        }

        private void DefaultTemplateComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            OnPropertyChanged("HasChanges");
        }

        private void OnPropertyChanged(string property)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(property));
        }
    }
}
