/*
 * Supplies the main window's "new entry" and "new submission" menus and exposes the
 * contributor-mode setting for binding. Each menu is built once through MenuViewModel and kept for
 * later reads. Changes to the global general settings are passed on only when the ContributorMode
 * property changes.
 */
using System.ComponentModel;
using System.Windows;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;

namespace Teltera.SG.ProtocolReporter3.Models
{
    internal class MainWindowModel : PropertyChangeBase
    {
        private Window _owner;
        private System.Collections.Generic.IEnumerable<MenuViewModel> newEntryMenu;
        private System.Collections.Generic.IEnumerable<MenuViewModel> newSubmissionMenu;
        public MainWindowModel(Window owner)
        {
            SettingsManager.Current.GeneralSettings.PropertyChanged += SettingsChanged;
            _owner = owner;
        }


        public System.Collections.Generic.IEnumerable<MenuViewModel> NewEntryOptions
        {
            get
            {
                // A null result from the builder, such as when plugins are not yet initialized, is
                // not kept, so the build runs again on the next read.
                if (newEntryMenu == null)
                {
                    newEntryMenu = MenuViewModel.GetEntries(_owner, true);
                }

                return newEntryMenu;
            }
        }

        public System.Collections.Generic.IEnumerable<MenuViewModel> NewSubmissionOptions
        {
            get
            {
                if (newSubmissionMenu == null)
                {
                    newSubmissionMenu = MenuViewModel.GetSubmissions(_owner, true);
                }

                return newSubmissionMenu;
            }
        }

        protected void SettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only this setting is passed on. Other settings changes raise nothing here.
            if (e.PropertyName == "ContributorMode")
            {
                // Binding clients re-read ContributorMode, which always returns the live value
                // from the shared settings.
                OnPropertyChanged("ContributorMode");
            }
        }

        public bool ContributorMode
        {
            get
            {
                return SettingsManager.Current.GeneralSettings.ContributorMode;
            }
        }
    }
}
