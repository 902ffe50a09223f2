/*
 * Extends the standard date picker. Once the template is loaded, it adds a clear button taken from
 * the control's own resources into the template's root grid, and it rebinds the template text box
 * to SelectedDate with a fixed display format. Focus given to the picker itself is passed on to a
 * child text box.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Teltera.SG.ProtocolReporter3.Controls.Common.Extensions;
using System.Windows.Data;
using System.Windows.Media;

namespace Teltera.SG.ProtocolReporter3.Controls.Common
{
    /// <summary>
    /// Interaction logic for ClearableDatePicker.xaml
    /// </summary>
    public partial class ClearableDatePicker : DatePicker
    {
        /// <summary>
        /// Set once the button is in the grid. An element can have only one visual parent, so
        /// adding it a second time would throw.
        /// </summary>
        private bool _hasAddedClearButton;
        private const string CLEAR_BUTTON_RESOURCE = "ClearButton";


        public ClearableDatePicker()
        {
            this.InitializeComponent();
            this.Loaded += this.OnLoaded;

            this.Margin = new Thickness(0.0);
            this.Padding = new Thickness(0.0);
            this.VerticalAlignment = VerticalAlignment.Center;
            this.MinWidth = Convert.ToDouble("150");
            this.Width = Convert.ToDouble("200");
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            if (_hasAddedClearButton)
            {
                return;
            }

            // GetTemplateChild returns null before the template is applied, and in that case
            // nothing is changed on this load.
            var grid = this.GetTemplateChild("PART_Root") as Grid;
            if (grid == null)
            {
                return;
            }

            if (this.Resources.Contains(CLEAR_BUTTON_RESOURCE))
            {
                var button = this.Resources[CLEAR_BUTTON_RESOURCE] as Button;
                if (button == null)
                {
                    // Returning here also skips the text box binding below.
                    return;
                }

                button.Click += ClearButton_Click;
                grid.Children.Add(button);
                _hasAddedClearButton = true;
                // Unsubscribing after success stops work on later Loaded events. If the resource
                // is missing, the handler stays attached and the binding is created again on every
                // load.
                this.Loaded -= this.OnLoaded;
            }

            var textBox = this.GetTemplateChild("PART_TextBox") as DatePickerTextBox;
            if (textBox != null)
            {
                // Binds to SelectedDate of the nearest DatePicker ancestor and shows a four-digit
                // year, an abbreviated month name and a two-digit day. TextBox.Text binds two-way
                // by default, so edits to the text are written back through this binding.
                var binding = new Binding("SelectedDate") {RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)};
                binding.RelativeSource.AncestorType = typeof (DatePicker);
                binding.StringFormat = "yyyy-MMM-dd";
                textBox.SetBinding(TextBox.TextProperty, binding);
            }

        }

        /// <summary>
        /// The default is taken from the default value in Control.Background's metadata.
        /// </summary>
        public static readonly DependencyProperty TextBackgroundColorProperty
           = DependencyProperty.Register("TextBackgroundColor", typeof(Brush), typeof(ClearableDatePicker), new PropertyMetadata(Control.BackgroundProperty.DefaultMetadata.DefaultValue));

        public Brush TextBackgroundColor
        {
            get { return (Brush)GetValue(TextBackgroundColorProperty); }
            set { SetValue(TextBackgroundColorProperty, value); }
        }

        private void ClearButton_Click(object sender, RoutedEventArgs e)
        {
            // SetCurrentValue clears the date without removing a binding or other value source on
            // SelectedDate, which SetValue would replace.
            SetCurrentValue(SelectedDateProperty, null);
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!(sender is TextBox textBox)) return;

            if (string.IsNullOrWhiteSpace(textBox.Text))
            {
                SetCurrentValue(SelectedDateProperty, null);
            }
        }




        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);
            // Acts only when the picker itself, not one of its parts, receives focus; passing
            // focus to the child text box lets typing start at once.
            if (e.OriginalSource == this)
            {
                var datetextBox = this.FindChild<TextBox>("DateTextBox");
                if (datetextBox != null)
                {
                    datetextBox.Focus();
                }
            }
        }


    }
}
