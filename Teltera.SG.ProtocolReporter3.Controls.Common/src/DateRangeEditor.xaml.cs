/*
 * A user control that edits a bound list of date ranges through a popup with a start calendar and
 * an end calendar. When a date is picked in one calendar and the other is empty, the other is set
 * to the same date; the settingDate flag stops that copy from triggering the other calendar's
 * handler. Opening the popup clears both calendars. The add command is enabled only when both
 * dates are set and the start is not after the end; running it appends a range to Value and closes
 * the popup. The remove command deletes the selected list entry, and the two calendars' display
 * dates are kept so the start calendar never shows a later date than the end calendar.
 */
using Teltera.SG.ProtocolReporter3.Data.Common;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Teltera.SG.ProtocolReporter3.Data.Common.Validation;
using System.Windows.Controls.Primitives;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data;

namespace Teltera.SG.ProtocolReporter3.Controls.Common
{
    /// <summary>
    /// Interaction logic for DateRangeEditor.xaml
    /// </summary>
    public partial class DateRangeEditor : UserControl
    {
        /// <summary>
        /// True only while one calendar's SelectedDate is being set from the other, so the
        /// receiving handler returns at once instead of copying back and re-running validation.
        /// </summary>
        bool settingDate;

        public object Header
        {
            get { return (object)GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register("Header", typeof(object), typeof(DateRangeEditor));

        public IList<DateRange> Value
        {
            get { return (IList<DateRange>)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// The add handler calls Value.Add without a null check, so a list must be bound before a
        /// range is added; the remove handler returns early when Value is null.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(IList<DateRange>), typeof(DateRangeEditor),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        
        public static readonly RoutedCommand AddDateRangeCommand = new RoutedCommand();

        public static RoutedCommand RemoveDateCommand = new RoutedCommand();

        public DateRangeEditor()
        {
            InitializeComponent();
        }

        private void AddDatePopupButton_Click(object sender, RoutedEventArgs e)
        {
            AddDatePopup.IsOpen = !AddDatePopup.IsOpen;
        }

        private void FromCalendar_SelectedDatesChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (settingDate)
            {
                return;
            }
            
            // If the end date is empty then set it to the start date.
            if (!ToCalendar.SelectedDate.HasValue)
            {
                // Example: picking 5 March with the end calendar empty sets the end to 5 March as
                // well, so a single-day range is valid at once.
                settingDate = true;
                ToCalendar.SelectedDate = FromCalendar.SelectedDate;
                settingDate = false;
            }

            // Allow the mouse to be captured, required for the paragraph.
            Mouse.Capture( null );

            // Runs after the copy so the message reflects the final pair of dates.
            SetDateRangeError();

            e.Handled = true;
        }

        private void ToCalendar_SelectedDatesChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (settingDate)
            {
                return;
            }

            // If the start date is empty then set it to the end date.
            if (!FromCalendar.SelectedDate.HasValue)
            {
                settingDate = true;
                FromCalendar.SelectedDate = ToCalendar.SelectedDate;
                settingDate = false;
            }

            // Allow the mouse to be captured, required for the paragraph.
            Mouse.Capture(null);

            SetDateRangeError();

            e.Handled = true;
        }

        private void AddDatePopup_Opened(object sender, EventArgs e)
        {
            // Clearing leaves no dates from an earlier use, so the add command stays disabled
            // until both dates are picked again; SetDateRangeError then hides any old message,
            // since a missing date counts as no error.
            FromCalendar.SelectedDate = null;
            ToCalendar.SelectedDate = null;

            SetDateRangeError();
        }

        private void CanExecuteAddDateRange(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = IsDateRangeValid();
            e.Handled = true;
        }

        private void ExecuteAddDateRange(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (FromCalendar.SelectedDate.HasValue)
            {
                if (ToCalendar.SelectedDate.HasValue)
                {
                    // Both dates are checked again here because the command can run without going
                    // through CanExecuteAddDateRange first.
                    Value.Add(new DateRange(FromCalendar.SelectedDate.Value, ToCalendar.SelectedDate.Value));
                }
            }

            AddDatePopup.IsOpen = false;
            e.Handled = true;
        }

        private void CancelAddDateButton_Click(object sender, RoutedEventArgs e)
        {
            AddDatePopup.IsOpen = false;
        }

        private void SetDateRangeError()
        {
            if (FromCalendar.SelectedDate.HasValue)
            {
                if (ToCalendar.SelectedDate.HasValue)
                {
                    // Example: a start of 10 May and an end of 3 May shows the error, while equal
                    // dates show none.
                    if (FromCalendar.SelectedDate.Value > ToCalendar.SelectedDate.Value)
                    {
                        ErrorMessageText.Visibility = Visibility.Visible;
                        ErrorMessageText.Text = FormLabels.DateRange_Error;
                        return;
                    }
                }
            }

            ErrorMessageText.Visibility = Visibility.Collapsed;
            ErrorMessageText.Text = string.Empty;
        }

        /// <summary>
        /// Returns false when either date is missing, whereas SetDateRangeError shows nothing in
        /// that case, so the add command is disabled without any error text appearing.
        /// </summary>
        private bool IsDateRangeValid()
        {
            if (FromCalendar.SelectedDate.HasValue)
            {
                if (ToCalendar.SelectedDate.HasValue)
                {
                    // The To Date must be greater than or equal to the From Date.
                    return FromCalendar.SelectedDate.Value <= ToCalendar.SelectedDate.Value;
                }
            }

            return false;
        }

        private void CanExecuteRemoveDateCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.DateList.SelectedItem != null;
            e.Handled = true;
        }

        private void ExecuteRemoveDateCommand(object sender, ExecutedRoutedEventArgs e)
        {
            if (Value == null)
            {
                return;
            }

            // Removes only the entry selected in DateList from Value; the as-cast gives null if
            // the selected item is not a DateRange.
            Value.Remove(this.DateList.SelectedItem as DateRange);
        }

        /// <summary>
        /// Handles the display date changes of the calendars so that always:
        /// from dates occur before to dates.
        /// </summary>
        private void FromCalendarChanged()
        {
            // Example: if the start calendar moves to June while the end calendar shows April, the
            // end calendar moves to June. Its own handler then finds the two dates equal and
            // changes nothing, so the calls do not loop.
            if (FromCalendar.DisplayDate > ToCalendar.DisplayDate)
            {
                ToCalendar.DisplayDate = FromCalendar.DisplayDate;
            }
        }

        /// <summary>
        /// Handles the display date changes of the calendars so that always:
        /// from dates occur before to dates.
        /// </summary>
        private void ToCalendarChanged()
        {
            if (FromCalendar.DisplayDate > ToCalendar.DisplayDate)
            {
                FromCalendar.DisplayDate = ToCalendar.DisplayDate;
            }
        }

        private void FromCalendar_DisplayDateChanged(object sender, System.Windows.Controls.CalendarDateChangedEventArgs e)
        {
            FromCalendarChanged();
        }

        private void ToCalendar_DisplayDateChanged(object sender, System.Windows.Controls.CalendarDateChangedEventArgs e)
        {
            ToCalendarChanged();
        }

        /// <summary>
        /// A change of display mode, such as month to year view, runs the same check as a change of
        /// display date.
        /// </summary>
        private void FromCalendar_DisplayModeChanged(object sender, System.Windows.Controls.CalendarModeChangedEventArgs e)
        {
            FromCalendarChanged();
        }

        private void ToCalendar_DisplayModeChanged(object sender, System.Windows.Controls.CalendarModeChangedEventArgs e)
        {
            ToCalendarChanged();
        }
    }
}
