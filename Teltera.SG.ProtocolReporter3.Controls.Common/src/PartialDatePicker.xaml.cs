/*
 * Lets a user enter a PartialDate by typing into a text box or by choosing from a pop-up holding
 * one calendar per level of detail. The value lives in SelectedPartialDate. Every path that
 * changes it writes it and then raises PropertyChanged for SelectedPartialDateString, which the
 * text box shows one-way. Two flags keep these paths apart while a value is being written. The
 * month and year calendars have no selection event at their level, so their handlers treat a
 * drill-down to a finer display mode as the user's choice and force the calendar back to its own
 * mode.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using System.ComponentModel;
using Teltera.SG.ProtocolReporter3.Controls.Common.Extensions;

namespace Teltera.SG.ProtocolReporter3.Controls.Common
{
    /// <summary>
    /// Interaction logic for PartialDatePicker.xaml
    /// </summary>
    public partial class PartialDatePicker : UserControl, INotifyPropertyChanged
    {
        #region Fields

        /// <summary>
        /// Set only while PopupButton_Click fills the calendars, so the SelectedDatesChanged raised
        /// by that programmatic selection is ignored instead of writing the value back and closing
        /// the pop-up.
        /// </summary>
        private Boolean _openingCalendar;
        /// <summary>
        /// Set while a calendar choice or a text parse is being written. DateValue_LostFocus
        /// returns early while it is set, so a focus change during that write does not re-parse the
        /// text box over the new value.
        /// </summary>
        private Boolean _isSelectingDate;

        /// <summary>
        /// Two-way by default, so a binding on it carries choices made here back to its source. The
        /// default is null, which the text box shows as an empty string.
        /// </summary>
        public static readonly DependencyProperty SelectedPartialDateProperty = DependencyProperty.Register("SelectedPartialDate", typeof(PartialDate), typeof(PartialDatePicker), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(PartialDatePicker.SelectedPartialDatePropertyChanged)));
        public PartialDate SelectedPartialDate
        {
            get { return GetValue(SelectedPartialDateProperty) as PartialDate; }
            // Bindings and SetCurrentValue bypass this setter, so for them the static callback is
            // what refreshes the text. A set through this wrapper raises the notification from
            // both places.
            set
            {
                SetValue(SelectedPartialDateProperty, value);
                SelectedPartialDateChanged();
            }
        }
        private static void SelectedPartialDatePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            PartialDatePicker partialDatePicker = sender as PartialDatePicker;
            if (partialDatePicker != null)
            {
                partialDatePicker.SelectedPartialDateChanged();
            }
        }
        /// <summary>
        /// Notifies only SelectedPartialDateString, the text box's source. Callers that change the
        /// date's fields in place must call this themselves, because the property keeps the same
        /// reference and no dependency property callback fires.
        /// </summary>
        private void SelectedPartialDateChanged()
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs("SelectedPartialDateString"));
            }
        }

        public String SelectedPartialDateString
        {
            get
            {
                return SelectedPartialDate == null ? String.Empty : SelectedPartialDate.ToString();
            }
        }

        /// <summary>
        /// Only decides, through the XAML binding, whether the Year tab is visible. It is false by
        /// default, so year-only picking from the pop-up stays off unless it is set.
        /// </summary>
        public static readonly DependencyProperty ShowYearOnlyCalendarProperty = DependencyProperty.Register("ShowYearOnlyCalendar", typeof(Boolean), typeof(PartialDatePicker), new FrameworkPropertyMetadata(false));
        public Boolean ShowYearOnlyCalendar
        {
            get { return (Boolean)GetValue(ShowYearOnlyCalendarProperty); }
            set { SetValue(ShowYearOnlyCalendarProperty, value); }
        }
        #endregion

        public PartialDatePicker()
        {
            InitializeComponent();
        }

        private void PopupButton_Click(object sender, RoutedEventArgs e)
        {
            // Raised before the calendars are touched and cleared only at the end, so every
            // SelectedDate set below is ignored by MonthAndDayCalendar_SelectedDatesChanged.
            _openingCalendar = true;
            PopupCalendar.IsOpen = true;
            // When there is no value, or ToDateTime gives none, each calendar shows today with
            // nothing selected.
            DateTime? selectedDate = SelectedPartialDate == null ? null : SelectedPartialDate.ToDateTime();
            MonthAndDayCalendar.DisplayDate = selectedDate.HasValue ? selectedDate.Value : DateTime.Now;
            MonthAndDayCalendar.SelectedDate = selectedDate;
            MonthOnlyCalendar.DisplayDate = selectedDate.HasValue ? selectedDate.Value : DateTime.Now;
            MonthOnlyCalendar.SelectedDate = selectedDate;
            YearOnlyCalendar.DisplayDate = selectedDate.HasValue ? selectedDate.Value : DateTime.Now;
            YearOnlyCalendar.SelectedDate = selectedDate;
            // Chooses the tab by the value's detail. Year without month opens Year, but only if
            // that tab is visible. Year without day opens Month. Anything else, including no value
            // or a zero year, opens Date. For example, a value with year and month but no day
            // opens Month.
            if (SelectedPartialDate != null && SelectedPartialDate.Year.HasValue && SelectedPartialDate.Year != 0 && !SelectedPartialDate.Month.HasValue &&
                YearOnlyTab.Visibility == System.Windows.Visibility.Visible)
            {
                YearOnlyTab.IsSelected = true;
            }
            else if (SelectedPartialDate != null && SelectedPartialDate.Year.HasValue && SelectedPartialDate.Year != 0 && !SelectedPartialDate.Day.HasValue)
            {
                MonthOnlyTab.IsSelected = true;
            }
            else
            {
                MonthAndDayTab.IsSelected = true;
            }
            _openingCalendar = false;
        }

        /// <summary>
        /// This should always select year
        /// but it is possible, with quick clicks, that some others than the year gets selected
        /// because the only checks for loaded, which will be true even after the first year selection.
        /// </summary>
        private void MonthOnlyCalendar_DisplayModeChanged(object sender, CalendarModeChangedEventArgs e)
        {
            Calendar calendar = sender as Calendar;
            if (calendar == null)
            {
                return;
            }

            if (e.NewMode != CalendarMode.Year)
            {
                calendar.DisplayMode = e.OldMode;
            }

            if (e.NewMode != CalendarMode.Year)
            {
                calendar.DisplayMode = CalendarMode.Year;
            }

            // Clicking a month in Year mode makes the calendar ask for Month mode, and that
            // request, seen here as NewMode, is taken as the choice. DisplayDate supplies the year
            // and month, and the day is left empty.
            if (calendar != null && e.NewMode == CalendarMode.Month && calendar.IsLoaded)
            {
                _isSelectingDate = true;
                SetPartialDate(calendar.DisplayDate.Year, calendar.DisplayDate.Month, null);
                SelectedPartialDateChanged();
                PopupCalendar.IsOpen = false;
                _isSelectingDate = false;
            }
            ReleaseFocus(e);
        }

        /// <summary>
        /// Changes an existing PartialDate in place, so the property's reference stays the same and
        /// no change callback fires. A new instance is set only when the value is null, and
        /// SetCurrentValue leaves any binding on the property in place.
        /// </summary>
        private void SetPartialDate(int? year, int? month, int? day)
        {
            if (SelectedPartialDate != null)
            {
                SelectedPartialDate.Year = year;
                SelectedPartialDate.Month = month;
                SelectedPartialDate.Day = day;
            }
            else
            {
                PartialDate partialDate = new PartialDate();
                partialDate.Year = year;
                partialDate.Month = month;
                partialDate.Day = day;
                SetCurrentValue(SelectedPartialDateProperty, partialDate);
            }
        }

        private void YearOnlyCalendar_DisplayModeChanged(object sender, CalendarModeChangedEventArgs e)
        {
            Calendar calendar = sender as Calendar;
            if (calendar == null)
            {
                return;
            }

            // Any other mode is forced back to Decade, so this calendar only ever lists years.
            if (e.NewMode != CalendarMode.Decade)
            {
                calendar.DisplayMode = CalendarMode.Decade;
            }

            // As on the Month tab, clicking a year in Decade mode asks for Year mode, and that
            // request is taken as picking that year, with month and day cleared.
            if (calendar != null && e.NewMode == CalendarMode.Year && calendar.IsLoaded)
            {
                _isSelectingDate = true;
                SetPartialDate(calendar.DisplayDate.Year, null, null);
                SelectedPartialDateChanged();
                PopupCalendar.IsOpen = false;
                _isSelectingDate = false;
            }
            ReleaseFocus(e);
        }

        private void MonthAndDayCalendar_SelectedDatesChanged(object sender, SelectionChangedEventArgs e)
        {
            Calendar calendar = sender as Calendar;
            if (calendar != null && !_openingCalendar)
            {
                _isSelectingDate = true;
                // Clearing the selection sets the value to null. Either way the pop-up closes
                // after a single choice.
                if (calendar.SelectedDate.HasValue)
                {
                    SetPartialDate(calendar.SelectedDate.Value.Year, calendar.SelectedDate.Value.Month, calendar.SelectedDate.Value.Day);
                }
                else
                {
                    SetCurrentValue(SelectedPartialDateProperty, null);
                }
                SelectedPartialDateChanged();
                PopupCalendar.IsOpen = false;
                _isSelectingDate = false;
            }
            ReleaseFocus(e);
        }

        private void MonthAndDayCalendar_DisplayModeChanged(object sender, CalendarModeChangedEventArgs e)
        {
            ReleaseFocus(e);
            // Keeps the Date tab in Month mode, so its header cannot be used to zoom out to years
            // or decades.
            if (e.NewMode != CalendarMode.Month)
            {
                Calendar calendar = sender as Calendar;
                if (calendar != null)
                {
                    calendar.DisplayMode = CalendarMode.Month;
                }
            }
        }

        /// <summary>
        /// Releases mouse capture from the element that raised the event, so after a choice the
        /// next click elsewhere reaches its target instead of the calendar part still holding the
        /// mouse.
        /// </summary>
        private void ReleaseFocus(RoutedEventArgs e)
        {
            UIElement element = e.OriginalSource as UIElement;
            if (element != null)
            {
                element.ReleaseMouseCapture();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void DateValue_LostFocus(object sender, RoutedEventArgs e)
        {
            if (_isSelectingDate)
            {
                return;
            }
            TextBox textBox = sender as TextBox;
            if (textBox == null)
            {
                return;
            }
            _isSelectingDate = true;
            // Any text that PartialDate.Parse rejects by throwing clears the value to null rather
            // than keeping the previous date.
            try
            {
                SetCurrentValue(SelectedPartialDateProperty, PartialDate.Parse(textBox.Text));
            }
            catch
            {
                SetCurrentValue(SelectedPartialDateProperty, null);
            }
            SelectedPartialDateChanged();
            _isSelectingDate = false;
        }

        private void MonthOnlyCalendar_LayoutUpdated(object sender, EventArgs e)
        {
            // While the Month tab is selected, a layout pass that finds Month mode puts the
            // calendar back into Year mode. Decade is allowed so the user can move to another year
            // before picking a month.
            if (MonthOnlyCalendar.DisplayMode != CalendarMode.Year && MonthOnlyCalendar.DisplayMode != CalendarMode.Decade && MonthOnlyTab.IsSelected)
            {
                MonthOnlyCalendar.DisplayMode = CalendarMode.Year;
            }
        }

        private void YearOnlyCalendar_LayoutUpdated(object sender, EventArgs e)
        {
            // Like the Month tab, but only Decade mode is allowed here.
            if (YearOnlyCalendar.DisplayMode != CalendarMode.Decade && YearOnlyTab.IsSelected)
            {
                YearOnlyCalendar.DisplayMode = CalendarMode.Decade;
            }
        }

        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);
            // Only when the UserControl itself takes focus, as through keyboard navigation, is
            // focus handed on to the text box. Focus that arrives on a child element stays where
            // it is.
            if (e.OriginalSource == this)
            {
                var dateValue = this.FindChild<TextBox>("DateValue");
                if (dateValue != null)
                {
                    dateValue.Focus();
                }
            }
        }
    }
}
