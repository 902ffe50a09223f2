/*
 * Holds the initial-setup values, copies them from the settings manager's general settings when
 * constructed and writes them back on Save. Each date setter also raises a change notice for the
 * derived warning flag, so a bound view re-checks the warning when either date changes. Save and
 * Skip both mark initial settings as done and persist them, but only Save copies the edited values
 * over first.
 */
namespace Teltera.SG.ProtocolReporter3.Controls.Models
{
    using System;

    using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
    using Teltera.SG.ProtocolReporter3.Data.Common.Managers;

    /// <summary>
    /// Model used in initial setup window.
    /// </summary>
    public class InitialSettingsModel : PropertyChangeBase
    {
        /// <summary>
        /// Backing fields for the two dates; each setter compares against these so an unchanged
        /// value raises no notifications.
        /// </summary>
        private DateTime? _defaultEifDate;
        private DateTime? _defaultAsOfDate;

        /// <summary>
        /// Source and sink for every value; when null, Load leaves each property at its default.
        /// </summary>
        private readonly SettingsManager _settings;

        public string ContributorUsername { get; set; }
        public string DefaultState { get; set; }
        public string DefaultINFCIRC { get; set; }
        public bool ContributorMode { get; set; }

        public DateTime? DefaultEIFDate
        {
            get
            {
                return this._defaultEifDate;
            }
            set
            {
                if (this._defaultEifDate == value)
                {
                    return;
                }

                this._defaultEifDate = value;
                OnPropertyChanged("DefaultEIFDate");
                // The warning flag is computed from this date, so it is notified too.
                OnPropertyChanged("ShowEIFAsOfDateWarning");
            }
        }

        public DateTime? DefaultAsOfDate
        {
            get
            {
                return this._defaultAsOfDate;
            }
            set
            {
                if (this._defaultAsOfDate == value)
                {
                    return;
                }

                this._defaultAsOfDate = value;
                OnPropertyChanged("DefaultAsOfDate");
                OnPropertyChanged("ShowEIFAsOfDateWarning");
            }
        }

        public bool ShowEIFAsOfDateWarning
        {
            get
            {
                // No warning is shown while either date is unset.
                if (!DefaultEIFDate.HasValue || !DefaultAsOfDate.HasValue)
                {
                    return false;
                }

                // Both values are cut to midnight, so the difference is a whole number of days and
                // Ceiling leaves it unchanged; an as-of date 181 days after the EIF date gives
                // 181.
                var days = (int)Math.Ceiling((DefaultAsOfDate.Value.Date - DefaultEIFDate.Value.Date).TotalDays);

                // Warns when the as-of date comes before the EIF date or more than 180 days after
                // it: -1 and 181 warn, while 0 and 180 do not.
                return days < 0 || days > 180;
            }
        }

        public InitialSettingsModel(SettingsManager settings)
        {
            this._settings = settings;

            // Loading in the constructor means bound fields start out showing the stored values.
            this.Load();
        }

        private void Load()
        {
            if (this._settings == null)
            {
                return;
            }

            this.ContributorUsername = this._settings.GeneralSettings.ContributorUsername;
            this.DefaultState = this._settings.GeneralSettings.DefaultState;
            this.DefaultINFCIRC = this._settings.GeneralSettings.DefaultINFCIRC;
            // Assigning through the properties raises change notifications for the dates and the
            // warning flag.
            this.DefaultEIFDate = this._settings.GeneralSettings.DefaultEIFDate;
            this.DefaultAsOfDate = this._settings.GeneralSettings.DefaultAsOfDate;
            this.ContributorMode = this._settings.GeneralSettings.ContributorMode;
        }

        public void Save()
        {
            // Blank strings and unset dates are skipped so they do not overwrite stored values;
            // ContributorMode is always copied.
            if (this._settings.GeneralSettings != null)
            {
                if (!string.IsNullOrWhiteSpace(this.ContributorUsername))
                {
                    this._settings.GeneralSettings.ContributorUsername = this.ContributorUsername;
                }

                if (!string.IsNullOrWhiteSpace(this.DefaultState))
                {
                    this._settings.GeneralSettings.DefaultState = this.DefaultState;
                }

                if (!string.IsNullOrWhiteSpace(this.DefaultINFCIRC))
                {
                    this._settings.GeneralSettings.DefaultINFCIRC = this.DefaultINFCIRC;
                }

                if (this.DefaultEIFDate.HasValue)
                {
                    this._settings.GeneralSettings.DefaultEIFDate = this.DefaultEIFDate;
                }

                if (this.DefaultAsOfDate.HasValue)
                {
                    this._settings.GeneralSettings.DefaultAsOfDate = this.DefaultAsOfDate;
                }

                this._settings.GeneralSettings.ContributorMode = this.ContributorMode;
            }

            // The flag is set and persisted even when general settings are null.
            this._settings.HasSetInitialSettings = true;
            this._settings.SaveChanges();
        }

        public void Skip()
        {
            // Marks setup as done without copying any edited values.
            this._settings.HasSetInitialSettings = true;
            this._settings.SaveChanges();
        }
    }
}
