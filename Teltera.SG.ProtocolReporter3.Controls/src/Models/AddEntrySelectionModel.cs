/*
 * Backs a checklist of entries that can be added to a submission, narrowed by reporting period,
 * status and search results. RetrieveData loads the eligible entries once into a private list, and
 * UpdateFilteredItems rebuilds the visible list from it on every filter change. Because
 * UpdateFilteredItems reads both that list and StatusFilter, RetrieveData and
 * InitializeStatusFilter must run before any filter property is set. Changing a date property or
 * toggling a status checkbox refilters at once. Setting the search properties does not refilter.
 */
using Teltera.SG.ProtocolReporter3.Controls.Common.Extensions;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;
using Teltera.SG.ProtocolReporter3.Data.Common.Storage;
using Teltera.SG.ProtocolReporter3.Data.Managers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace Teltera.SG.ProtocolReporter3.Controls.Models
{
    internal class AddEntrySelectionModel : PropertyChangeBase
    {
        private string _dataTemplateCode;
        private string[] _allowedArticles;

        /// <summary>
        /// Full unfiltered list, null until RetrieveData assigns it.
        /// </summary>
        private List<EntrySelection> AllItems;

        /// <summary>
        /// Writes the backing fields rather than the properties, so no refiltering runs before
        /// AllItems is loaded.
        /// </summary>
        public AddEntrySelectionModel(string dataTemplateCode, string[] allowedArticles,
                                      DateTime? defaultReportingStart, DateTime? defaultReportingEnd)
        {
            _dataTemplateCode = dataTemplateCode;
            _allowedArticles = allowedArticles;
            reportingStart = defaultReportingStart;
            reportingEnd = defaultReportingEnd;
        }

        #region Filtering
        public List<EntrySelection> FilteredItems { get; set; }

        private bool MatchesStatusFilter(PR3Entry entry)
        {
            // An entry passes only when its status is among the checked items, so with no status
            // checked every entry is filtered out.
            return StatusFilter.Where(sf => sf.IsChecked)
                               .Select(sf => sf.Status)
                               .Contains(entry.Status);
        }

        private bool MatchesSearchFilter(PR3Entry entry)
        {
            // A null result array means no search is applied, while an empty array excludes every
            // entry.
            return SearchResultIDs == null || SearchResultIDs.Contains(entry.InternalID);
        }
        #endregion

        #region SelectedItem Prop
        public ItemCollection GridItems { get; set; }
        /// <summary>
        /// Counts the checked entries in the grid's items when a grid collection is attached,
        /// otherwise in FilteredItems, and returns zero when neither exists.
        /// </summary>
        public int SelectedItemCount
        {
            get
            {
                if (GridItems == null)
                {
                    if (FilteredItems == null) return 0;
                    return FilteredItems.Where(se => se.IsChecked).Count();
                }
                else
                {
                    return GridItems.OfType<EntrySelection>()
                                    .Where(se => se.IsChecked).Count();
                }
            }
        }
        #endregion
        
        public void UpdateFilteredItems()
        {
            // An entry must pass all three filters to stay visible.
            FilteredItems = AllItems.Where(e => MatchesDateRange(e.Entry) &&
                                                MatchesStatusFilter(e.Entry) &&
                                                MatchesSearchFilter(e.Entry))
                                    .ToList();

            // Hidden entries are unchecked, so the selection never includes rows the user cannot
            // see.
            foreach (EntrySelection unmatched in AllItems.Where(i => FilteredItems.Contains(i) == false))
            {
                unmatched.IsChecked = false;
            }

            OnPropertyChanged("FilteredItems");
            OnPropertyChanged("SelectedItemCount");
        }

        public void RetrieveData()
        {
            using (EntryReader reader = new EntryReader(DataRepository.Current))
            {
                // Entries already pending addition in an editor window are left out, so they
                // cannot be offered twice.
                this.AllItems = reader.GetEntriesEligibleForAdditionToSubmission(_dataTemplateCode, _allowedArticles)
                                  .Where(e => EditorWindowManager.IsPendingAddition(e.InternalID) == false)
                                  .Select(e => new EntrySelection(e))
                                  .ToList();
            }
        }

        /// <summary>
        /// EntrySelection.IsChecked raises no change event, so after a checkbox changes, this call
        /// makes bindings re-read the count.
        /// </summary>
        public void TriggerSelectedUpdate()
        {
            OnPropertyChanged("SelectedItemCount");
        }

        #region Status Filter Prop Support
        /// <summary>
        /// Null until InitializeStatusFilter creates it.
        /// </summary>
        public Data.Common.Helpers.ItemObservableCollection<StatusFilterItem> StatusFilter { get; private set; }

        public string StatusFilterText
        {
            get
            {
                // For example, checked items named A and B give "A, B", and no checked items give
                // an empty string.
                return string.Join(", ", StatusFilter.Where(sf => sf.IsChecked)
                                                     .Select(sf => sf.DisplayName)
                                                     .ToArray());
            }
        }

        public class StatusFilterItem : PropertyChangeBase
        {
            public string DisplayName { get; set; }

            public PR3EntryStatus Status { get; set; }

            private bool _IsChecked;
            public bool IsChecked
            {
                get { return _IsChecked; }
                set
                {
                    // Notifies only on a real change, so the collection's handler refilters only
                    // when a box is actually toggled.
                    if (_IsChecked != value)
                    {
                        _IsChecked = value;
                        OnPropertyChanged("IsChecked");
                    }
                }
            }
        }

        public void InitializeStatusFilter()
        {
            this.StatusFilter = new Data.Common.Helpers.ItemObservableCollection<StatusFilterItem>();

            // One filter item per enum value, in the order Enum.GetValues returns them.
            foreach (PR3EntryStatus pes in Enum.GetValues(typeof(PR3EntryStatus)))
            {
                // Grab the localized description for the enum value.
                string localizedDesc = string.Empty;
                if(Controls.Common.Extensions.EnumEx.TryGetLocalizedDescription(pes, out localizedDesc) == false)
                {
                    // Try fallback to English.
                    localizedDesc = pes.GetDescription();
                }

                // Preset the checked state to the statuses that are ready for the agency.
                bool isReadyForAgency = pes.IsReadyForAgency();

                // Add to our filter collection.
                this.StatusFilter.Add(new StatusFilterItem()
                                            {
                                                DisplayName = localizedDesc,
                                                Status = pes,
                                            IsChecked = isReadyForAgency});
            }

            // The handler is attached after the preset items are added, so the initial checked
            // states do not trigger refiltering.
            StatusFilter.ItemPropertyChanged += (sender, e) =>
                {
                    if (e.PropertyName == "IsChecked")
                    {
                        OnPropertyChanged("StatusFilter");
                        OnPropertyChanged("StatusFilterText");
                        UpdateFilteredItems();
                    }
                };
        }
        #endregion

        #region Search Filter
        public string SearchText { get; set; }
        public string[] SearchResultIDs { get; set; }
        #endregion

        #region Reporting Period Filtering

        /// <summary>
        /// Backing fields for the date filters, also set directly by the constructor.
        /// </summary>
        private DateTime? reportingStart;
        public DateTime? ReportingStart
        {
            get
            {
                return this.reportingStart;
            }
            set
            {
                this.reportingStart = value;
                UpdateFilteredItems();
            }
        }

        private DateTime? reportingEnd;
        public DateTime? ReportingEnd
        {
            get
            {
                return this.reportingEnd;
            }
            set
            {
                this.reportingEnd = value;
                UpdateFilteredItems();
            }
        }

        private bool includeNullReporting = false;
        public bool IncludeNullReporting
        {
            get
            {
                return this.includeNullReporting;
            }
            set
            {
                this.includeNullReporting = value;
                UpdateFilteredItems();
            }
        }

        /// <summary>
        /// Keeps an entry whose reporting period overlaps the filter range. For example, with a
        /// filter from day 10 to day 20, an entry from day 1 to day 5 fails because 10 &gt; 5. An
        /// entry with only a start on day 12 passes both checks.
        /// </summary>
        private bool MatchesDateRange(PR3Entry entry)
        {
            if (ReportingStart == null && ReportingEnd == null)
            {
                // No date range filtering to apply.
                return true;
            }

            if (entry.ReportingPeriodStart == null && entry.ReportingPeriodEnd == null)
            {
                // Entry has no reporting period dates.
                return IncludeNullReporting;
            }

            // When the entry lacks an end date, its start date stands in as a single-day period
            // for the comparison with the filter start.
            if (ReportingStart != null)
            {
                if (entry.ReportingPeriodEnd != null && ReportingStart.Value > entry.ReportingPeriodEnd.Value)
                    return false;
                else if (entry.ReportingPeriodEnd == null && ReportingStart.Value > entry.ReportingPeriodStart.Value)
                    return false;
            }

            // Likewise, a missing entry start is replaced by its end date when comparing against
            // the filter end.
            if (ReportingEnd != null)
            {
                if (entry.ReportingPeriodStart != null && ReportingEnd.Value < entry.ReportingPeriodStart.Value)
                    return false;
                else if (entry.ReportingPeriodStart == null && ReportingEnd.Value < entry.ReportingPeriodEnd.Value)
                    return false;
            }
            // An open side of the filter, where start or end is null, places no limit on that
            // side.
            return true;
        }

        #endregion

        public class EntrySelection : PropertyChangeBase
        {
            /// <summary>
            /// The setter raises no property change, so views are refreshed through
            /// TriggerSelectedUpdate or UpdateFilteredItems instead.
            /// </summary>
            private bool isChecked;
            public bool IsChecked
            {
                get { return isChecked; }
                set { 
                        isChecked = value; 
                    }
            }
            /// <summary>
            /// The wrapped entry whose dates, status and ID drive all three filters.
            /// </summary>
            public PR3Entry Entry { get; set; }

            public EntrySelection(PR3Entry entry)
            {
                this.Entry = entry;
            }
        }
    }
}
