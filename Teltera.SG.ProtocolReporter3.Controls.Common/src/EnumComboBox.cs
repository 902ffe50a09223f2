using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Teltera.SG.ProtocolReporter3.Controls.Common.Extensions;

namespace Teltera.SG.ProtocolReporter3.Controls.Common
{
    /// <summary>
    /// Combo box of the values of an enum, shown by their descriptions. The enum is taken from the
    /// first value given to SelectedItem (usually by a binding); AllowableValues narrows the list.
    /// </summary>
    public class EnumComboBox : ComboBox
    {
        private IEnumerable _allowableValues;

        static EnumComboBox()
        {
            // Replaces the selector's check so the list can be filled from the type of the first value.
            SelectedItemProperty.OverrideMetadata(typeof(EnumComboBox), new FrameworkPropertyMetadata(null, null, CoerceSelectedItem));
        }

        public EnumComboBox()
        {
            var text = new FrameworkElementFactory(typeof(TextBlock));
            text.SetBinding(TextBlock.TextProperty, new Binding { Converter = new EnumDescriptionConverter() });
            ItemTemplate = new DataTemplate { VisualTree = text };
        }

        /// <summary>
        /// The values offered; null offers every value of the enum.
        /// </summary>
        public IEnumerable AllowableValues
        {
            get { return _allowableValues; }
            set
            {
                _allowableValues = value;
                ItemsSource = value ?? (SelectedItem is Enum ? Enum.GetValues(SelectedItem.GetType()) : null);
            }
        }

        private static object CoerceSelectedItem(DependencyObject d, object value)
        {
            var combo = (EnumComboBox)d;
            if (combo.ItemsSource == null && value is Enum)
                combo.ItemsSource = combo._allowableValues ?? Enum.GetValues(value.GetType());

            return value == null || combo.Items.Contains(value) ? value : DependencyProperty.UnsetValue;
        }
    }
}
