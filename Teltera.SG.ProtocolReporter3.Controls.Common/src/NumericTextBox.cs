/*
 * A WPF TextBox that limits typed and pasted input to digits and, when the matching flags are set,
 * a minus sign and the '.' and ',' separators. Typed input is checked in OnPreviewTextInput
 * through IsNumericValue, and anything that fails is discarded. Pasted text is caught by a handler
 * added in OnInitialized, filtered by StripCharacters, and put in place of the current selection,
 * and the built-in paste is then cancelled. The checks look only at which characters appear, not
 * at their order or how many there are.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Teltera.SG.ProtocolReporter3.Controls.Common
{
    public class NumericTextBox : TextBox
    {
        /// <summary>
        /// These patterns are anchored at both ends, so every character of the input must be in the
        /// set, and an empty string matches.
        /// </summary>
        static Regex PositiveNumericRegex = new Regex("^[0-9\\.,]*$");
        static Regex NegativeNumericRegex = new Regex("^[\\-0-9\\.,]*$");
        static Regex PositiveWholeNumericRegex = new Regex("^[0-9]*$");
        static Regex NegativeWholeNumericRegex = new Regex("^[\\-0-9]*$");

        /// <summary>
        /// These patterns match runs of characters outside the set, and Replace deletes them. For
        /// example, "1a-2.5" with only decimals allowed becomes "12.5".
        /// </summary>
        static Regex StripPositiveNumericRegex = new Regex("[^0-9\\.,]*");
        static Regex StripNegativeNumericRegex = new Regex("[^\\-0-9\\.,]*");
        static Regex StripPositiveWholeNumericRegex = new Regex("[^0-9]*");
        static Regex StripNegativeWholeNumericRegex = new Regex("[^\\-0-9]*");
        /// <summary>
        /// Matches text made only of zeros, such as "000", but not "0.0" or "".
        /// </summary>
        static Regex ZeroNumberRegex = new Regex("^0+$");

        public static DependencyProperty AllowNegativeValueProperty = DependencyProperty.Register("AllowNegativeValue", typeof(bool), typeof(NumericTextBox));
        public static DependencyProperty AllowDecimalValueProperty = DependencyProperty.Register("AllowDecimalValue", typeof(bool), typeof(NumericTextBox));
        /// <summary>
        /// Only AllowZeroValue defaults to true; the other two are false, so by default the box
        /// accepts positive whole numbers.
        /// </summary>
        public static DependencyProperty AllowZeroValueProperty = DependencyProperty.Register("AllowZeroValue", typeof(bool), typeof(NumericTextBox), new PropertyMetadata(true));

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // A paste does not raise PreviewTextInput, so it needs its own handler.
            DataObject.AddPastingHandler(this, OnPaste);
        }

        public bool AllowNegativeValue
        {
            get { return (bool)this.GetValue(AllowNegativeValueProperty); }
            set { this.SetValue(AllowNegativeValueProperty, value); }
        }

        public bool AllowDecimalValue
        {
            get { return (bool)this.GetValue(AllowDecimalValueProperty); }
            set { this.SetValue(AllowDecimalValueProperty, value); }
        }

        public bool AllowZeroValue
        {
            get { return (bool)this.GetValue(AllowZeroValueProperty); }
            set { this.SetValue(AllowZeroValueProperty, value); }
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            base.OnPreviewTextInput(e);
            // Setting Handled to true discards the typed text.
            e.Handled = !IsNumericValue(e.Text);
        }

        private void OnPaste(object sender, DataObjectPastingEventArgs e)
        {
            // Returning without cancelling lets the built-in paste go ahead unchanged.
            if (!e.SourceDataObject.GetDataPresent(DataFormats.Text, true))
                return;

            TextBox textBox = sender as TextBox;
            if (textBox == null)
                return;

            String pastingText = e.SourceDataObject.GetData(DataFormats.Text) as String;
            if (pastingText == null)
                return;

            pastingText = StripCharacters(pastingText);

            string wholeText;

            int x = textBox.SelectionStart;
            int selectionLength = textBox.SelectionLength;
            int caretIndex = textBox.CaretIndex;

            // Removes the selected text. For example, Text "12345" with SelectionStart 1 and
            // SelectionLength 2 gives "145".
            wholeText = textBox.Text.Substring(0, x);
            wholeText += textBox.Text.Substring(x + selectionLength);

            // Inserts the filtered paste at the caret index read before the edit. With caret 1,
            // pasting "9" into "145" gives "1945".
            string newText = wholeText.Substring(0, textBox.CaretIndex) + pastingText;
            newText += wholeText.Substring(caretIndex);

            if (!AllowZeroValue)
            {
                // If the result is only zeros, the box is cleared and the caret is moved to the
                // start.
                if (ZeroNumberRegex.IsMatch(newText))
                {
                    // Default to empty
                    newText = String.Empty;
                    textBox.Text = newText;
                    textBox.CaretIndex = 0;

                }
                else
                {
                    textBox.Text = newText;
                    // Increment CaretIndex by pasted text
                    textBox.CaretIndex = caretIndex + pastingText.Length;
                }

            }
            else
            {
                textBox.Text = newText;
                // Increment CaretIndex by pasted text
                textBox.CaretIndex = caretIndex + pastingText.Length;

            }

            // Cancel command because we pre-process the pasted text
            e.CancelCommand();
        }

        //constructor
        public NumericTextBox() : base()
        {
        }

        /// <summary>
        /// Picks one of four strip patterns using the same flag order as IsNumericValue. With both
        /// flags set, minus, digits, '.' and ',' are kept.
        /// </summary>
        public string StripCharacters(String text)
        {
            if (AllowNegativeValue && AllowDecimalValue)
            {
                return StripNegativeNumericRegex.Replace(text, string.Empty);
            }
            else if (AllowNegativeValue)
            {
                return StripNegativeWholeNumericRegex.Replace(text, string.Empty);
            }
            else if (AllowDecimalValue)
            {
                return StripPositiveNumericRegex.Replace(text, string.Empty);
            }
            else
            {
                return StripPositiveWholeNumericRegex.Replace(text, string.Empty);
            }
        }

        protected bool IsNumericValue(String text)
        {
            // Text and SelectionLength here refer to the box's current contents, while text is the
            // incoming fragment. A run of zeros is refused only when the box is empty or fully
            // selected, so typing "0" after "1" is still allowed.
            if (!AllowZeroValue)
            {
                // Empty preferred over zero
                if (string.IsNullOrWhiteSpace(Text) || SelectionLength == Text.Length)
                {
                    if (ZeroNumberRegex.IsMatch(text))
                        return false;
                }
            }
            // Only the incoming fragment is tested, not the text it would produce.
            if (AllowNegativeValue && AllowDecimalValue)
            {
                return NegativeNumericRegex.IsMatch(text);
            }
            else if (AllowNegativeValue)
            {
                return NegativeWholeNumericRegex.IsMatch(text);
            }
            else if (AllowDecimalValue)
            {
                return PositiveNumericRegex.IsMatch(text);
            }
            else
            {
                return PositiveWholeNumericRegex.IsMatch(text);
            }
        }
    }
}
