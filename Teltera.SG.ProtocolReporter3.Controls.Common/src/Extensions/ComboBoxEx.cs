/*
 * Adds an attached MaxLength property for ComboBox that limits how much text can be typed into its
 * editable text box. Setting the property subscribes a GotFocus handler, and that handler copies
 * the value onto the template's text box whenever the combo box gains focus.
 */
using System.Windows;
using System.Windows.Controls;

namespace Teltera.SG.ProtocolReporter3.Controls.Common.Extensions
{
    public static class ComboBoxEx
    {
        public static int GetMaxLength(this ComboBox obj)
        {
            return (int) obj.GetValue(MaxLengthProperty);
        }

        public static void SetMaxLength(this ComboBox obj, int value)
        {
            obj.SetValue(MaxLengthProperty, value);
        }

        private static void OnMaxLengthChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var cb = obj as ComboBox;
            if (cb == null) return;

            // The template part is looked up at focus time rather than when the property is set,
            // so a template applied later is still found; if no editable text box exists, the
            // limit is skipped.
            RoutedEventHandler handler = (s, e) =>
            {
                var tb = cb.Template.FindName("PART_EditableTextBox", cb) as TextBox;
                if (tb == null) return;

                tb.SetValue(TextBox.MaxLengthProperty, args.NewValue);
            };

            cb.GotFocus += handler;
        }

        public static DependencyProperty MaxLengthProperty = DependencyProperty.RegisterAttached(
            "MaxLength"
            , typeof(int)
            , typeof(ComboBoxEx)
            , new UIPropertyMetadata(OnMaxLengthChanged));
    }
}
