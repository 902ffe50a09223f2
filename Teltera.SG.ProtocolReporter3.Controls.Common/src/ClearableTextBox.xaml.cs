using System;
using System.Windows;
using System.Windows.Controls;

namespace Teltera.SG.ProtocolReporter3.Controls.Common
{
    /// <summary>
    /// Text box with a clear button. Clearing empties the text, writes it to
    /// the bound source at once and raises TextCleared.
    /// </summary>
    public partial class ClearableTextBox : TextBox
    {
        public event Action TextCleared;

        public ClearableTextBox()
        {
            InitializeComponent();
        }

        private void ClearButton_Click(object sender, RoutedEventArgs e)
        {
            Clear();
        }

        private new void Clear()
        {
            SetCurrentValue(TextProperty, string.Empty);
            var binding = GetBindingExpression(TextProperty);
            if (binding != null)
                binding.UpdateSource();
            if (TextCleared != null)
                TextCleared();
        }
    }
}
