/*
 * Code-behind for a XAML resource dictionary of shared control templates, holding the handlers
 * those templates reference. Two calendar button handlers move a Calendar's displayed date one
 * year back or forward. They find the Calendar by climbing from the button through its templated
 * parents. A ToolBar load handler binds the margin of the template's main panel border to whether
 * the toolbar has overflow items, and sets every Image it finds in the toolbar to 25 by 25.
 */
using Teltera.SG.ProtocolReporter3.Controls.Common.Converters;
using Teltera.SG.ProtocolReporter3.Controls.Common.Extensions;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Teltera.SG.ProtocolReporter3.Controls.Common
{
    public partial class ControlsStylesheet : ResourceDictionary
    {
        public ControlsStylesheet()
        {
            InitializeComponent();
        }

        private void PART_PreviousYearButton_Click(object sender, RoutedEventArgs e)
        {
            var calendar = GetCalendarFromCalendarItemControl(sender);
            // When the button is not inside a CalendarItem template that is itself inside a
            // Calendar, the helper returns null and the click does nothing.
            if (calendar != null)
                calendar.SetCurrentValue(Calendar.DisplayDateProperty, calendar.DisplayDate.AddYears(-1));
        }

        private void PART_NextYearButton_Click(object sender, RoutedEventArgs e)
        {
            var calendar = GetCalendarFromCalendarItemControl(sender);
            if (calendar != null)
                calendar.SetCurrentValue(Calendar.DisplayDateProperty, calendar.DisplayDate.AddYears(1));
        }

        private Calendar GetCalendarFromCalendarItemControl(object control)
        {
            // The sender must be a Control. The button's templated parent is the CalendarItem, and
            // that item's templated parent is the Calendar.
            var calendarItem = ((Control)control).TemplatedParent as CalendarItem;

            if (calendarItem != null)
                return calendarItem.TemplatedParent as Calendar;

            return null;
        }

        private void ToolBar_Loaded(object sender, RoutedEventArgs e)
        {
            var toolBar = sender as ToolBar;
            if (toolBar == null)
                return;

            var mainPanelBorder = toolBar.Template.FindName("MainPanelBorder", toolBar) as FrameworkElement;
            if (mainPanelBorder != null)
            {
                // The border's margin is read once, at load. While HasOverflowItems is true the
                // border keeps that margin. When it is false, or not a bool, the border gets a
                // zero Thickness.
                mainPanelBorder.SetBinding(FrameworkElement.MarginProperty, new Binding("HasOverflowItems") { Source = toolBar, Converter = new ToolbarOverflowConverter(mainPanelBorder.Margin, new Thickness(), new Thickness()) });
            }

            foreach (var image in toolBar.FindChildrenOfType<Image>())
            {
                image.Height = 25;
                image.Width = 25;
            }
        }

        private class ToolbarOverflowConverter : IValueConverter
        {
            private object _trueValue;
            private object _falseValue;
            private object _defaultValue;

            public ToolbarOverflowConverter(object trueValue, object falseValue, object defaultValue)
            {
                _trueValue = trueValue;
                _falseValue = falseValue;
                _defaultValue = defaultValue;
            }

            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                bool? flag = value as bool?;
                // A value that is not a bool becomes a null bool?, which selects the default
                // value.
                return (flag.HasValue && flag.Value) ? _trueValue : (flag.HasValue && !flag.Value) ? _falseValue : _defaultValue;
            }

            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                // The binding is only used one way, so nothing is converted back.
                return null;
            }
        }
    }
}
