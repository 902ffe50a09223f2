using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Teltera.SG.ProtocolReporter3.Controls.Commands;
using Teltera.SG.ProtocolReporter3.Controls.Common;
using Teltera.SG.ProtocolReporter3.Controls.Models;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;
using MessageBox = Xceed.Wpf.Toolkit.MessageBox;

namespace Teltera.SG.ProtocolReporter3.Controls
{
    /// <summary>
    /// Settings section for the database file: new, open (switch), backup and restore through
    /// DatabaseFileCommand. The commands change SettingsManager.DatabaseSettings at once; a new or opened
    /// database needs a restart, which SaveChanges reports (and HasChanges until then). A restore closes
    /// the database and search index at once, so it restarts the program as the main window's restore does.
    /// </summary>
    public partial class DatabaseSettings : UserControl, ISettingsWindowSection
    {
        private bool _restartRequired;

        public DatabaseSettings()
        {
            InitializeComponent();
            NewDatabaseButton.Command = new DatabaseFileCommand(DatabaseFileCommandMode.CreateAndSwitch, OnDatabaseChanged, OnError);
            OpenDatabaseButton.Command = new DatabaseFileCommand(DatabaseFileCommandMode.Switch, OnDatabaseChanged, OnError);
            BackupDatabaseButton.Command = new DatabaseFileCommand(DatabaseFileCommandMode.Backup, null, OnError);
            RestoreDatabaseButton.Command = new DatabaseFileCommand(DatabaseFileCommandMode.Restore, c => EditorWindowManager.Restart(), OnError);
            ShowLocation();
        }

        public IEnumerable<ISettingsWindowSection> AllSections { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        public bool HasChanges
        {
            get { return _restartRequired; }
        }

        public bool SaveChanges()
        {
            var restart = _restartRequired;
            _restartRequired = false;
            OnPropertyChanged("HasChanges");
            return restart;
        }

        private void ShowLocation()
        {
            if (SettingsManager.IsInitialized)
                DatabaseLocationTextBox.Text = SettingsManager.Current.DatabaseSettings.DatabaseLocation;
        }

        private void OnDatabaseChanged(DatabaseFileCommand command)
        {
            _restartRequired = true;
            ShowLocation();
            OnPropertyChanged("HasChanges");
        }

        private void OnError(string message)
        {
            MessageBox.Show(Window.GetWindow(this), message, FormLabels.Database, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        private void OnPropertyChanged(string property)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(property));
        }
    }
}
