/*
 * Filters what users can type or paste into a latitude/longitude editor, keeping only characters
 * valid for each coordinate. Typed text reaches ProcessTextComposition through the two
 * PreviewTextInput handlers, which rebuild the box's text from its filtered parts and move the
 * caret. Pastes are caught by OnPaste, registered for both boxes in OnInitialized, which filters
 * the clipboard text, inserts it itself and cancels the default paste. When focus lands on the
 * control itself it is passed to the latitude box, and the value counts as empty unless it is a
 * non-empty GeoCoordinates.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Controls.Common.Extensions;
using System.Text.RegularExpressions;
using System.Windows.Input;
using Teltera.SG.ProtocolReporter3.Data.Common.Validation;

namespace Teltera.SG.ProtocolReporter3.Controls.Common
{
    public partial class GeocoordinateEditor : SubfieldEditorBase
    {
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // Both boxes share one paste handler, which tells them apart by comparing the sender
            // with each box.
            DataObject.AddPastingHandler(LatitudeTextBox, new DataObjectPastingEventHandler(OnPaste));
            DataObject.AddPastingHandler(LongitudeTextBox, new DataObjectPastingEventHandler(OnPaste));
        }

        public GeocoordinateEditor()
        {
            InitializeComponent();
        }

        public override IInputElement GetInitialFocus()
        {
            return LatitudeTextBox;
        }

        //Points	http://www.regular-expressions.info/unicode.html
        private static Regex LONGITUDE_CHARACTERS  = new Regex( @"([^\-\+\s0-9,\.WE°'′\""″]*)");
        /// <summary>
        /// Each pattern matches runs of characters outside the allowed set (signs, whitespace,
        /// digits, comma, dot, degree, minute and second marks, plus N/S for latitude or W/E for
        /// longitude), so replacing matches with an empty string keeps only allowed characters.
        /// </summary>
        private static Regex LATITUDE_CHARACTERS   = new Regex( @"([^\-\+\s0-9,\.NS°'′\""″]*)");

        /// <summary>
        /// Processes the composition of the text, allowing the valid input to pass.
        /// </summary>
        /// <param name="textBox">The text box.</param>
        /// <param name="comp">The composed text.</param>
        /// <param name="regex">The valid input regex.</param>
        private void ProcessTextComposition(TextBox textBox, TextComposition comp, Regex regex)
        {
            int additionalSelectionStart = 0;

            //Account for removed characters in the left of cursor
            string textBeforeCursor = textBox.Text.Substring(0, textBox.SelectionStart);
            string textBeforeCursorFixed = regex.Replace(textBeforeCursor, String.Empty);
            // This starts as minus the number of characters stripped before the caret; for "1x2"
            // with the caret at 3, the fixed text is "12", giving -1.
            additionalSelectionStart = textBeforeCursorFixed.Length - textBeforeCursor.Length;

            //Add the valid part of the composed text
            string appendText = regex.Replace(comp.Text, String.Empty);
            // Continuing the example, typing "N" adds 1, so the caret ends at 3 + 0 = 3, just
            // after "12N".
            additionalSelectionStart += appendText.Length;

            //Hold absolute cursor position
            int absoluteSelectionStart = textBox.SelectionStart + additionalSelectionStart;

            //Set new content
            textBox.Text = textBeforeCursorFixed + appendText + regex.Replace(textBox.Text.Substring(textBox.SelectionStart + textBox.SelectionLength), String.Empty);
            
            //Restore cursor position
            if (absoluteSelectionStart > 0)
            {
                // The caret is set only when the new position is above zero, and any selection is
                // collapsed.
                textBox.SelectionStart = absoluteSelectionStart;
                textBox.SelectionLength = 0;
            }

        }

        private void Longitude_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            TextBox textBox = sender as TextBox; if (textBox == null) return;
            ProcessTextComposition(textBox, e.TextComposition, LONGITUDE_CHARACTERS);
            // Handled stops WPF from inserting the composition again, since the text has already
            // been written.
            e.Handled = true;
        }

        private void Latitude_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            TextBox textBox = sender as TextBox; if (textBox == null) return;
            ProcessTextComposition(textBox, e.TextComposition, LATITUDE_CHARACTERS);
            e.Handled = true;
        }

        /// <summary>
        /// Processes the text to be pasted.
        /// </summary>
        private void OnPaste(object sender, DataObjectPastingEventArgs e)
        {
            // Non-text data is left to the default paste handling.
            if (!e.SourceDataObject.GetDataPresent(DataFormats.Text, true)) return;

            TextBox textBox = sender as TextBox; if (textBox == null) return;

            //Get only those characters, which are valid inside the text box
            string clipboardContent = e.SourceDataObject.GetData(DataFormats.Text) as string; if (clipboardContent == null) return;
            // A sender that is neither coordinate box gets the clipboard text unfiltered.
            if (textBox == LatitudeTextBox)
                clipboardContent = LATITUDE_CHARACTERS.Replace(clipboardContent, String.Empty);
            else if (textBox == LongitudeTextBox)
                clipboardContent = LONGITUDE_CHARACTERS.Replace(clipboardContent, String.Empty);


            //Extract content outside the selection
            int selectionStart = textBox.SelectionStart;
            int selectionLength = textBox.SelectionLength;
            string originalContent = textBox.Text.Substring(0, selectionStart);
            // This keeps only the text outside the selection, and selectionStart stays valid as
            // the insertion point because the removed part began there.
            originalContent += textBox.Text.Substring(selectionStart + selectionLength);

            //Set new content
            string newContent = originalContent.Substring(0, selectionStart) + clipboardContent;
            newContent += originalContent.Substring(selectionStart);
            textBox.Text = newContent;
            // With a selection starting at 2 and "45" pasted, the caret moves to 4.
            textBox.CaretIndex = selectionStart + clipboardContent.Length;

            // Cancelling stops the default paste from inserting the unfiltered text after this
            // handler.
            e.CancelCommand();
        }


        public override bool IsValueEmpty()
        {
            GeoCoordinates geoCoord = Value as GeoCoordinates;
            // A value of another type is treated the same as null.
            return geoCoord == null || GeoCoordinatesValidationRules.IsEmpty(geoCoord);
        }

        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);
            // Only focus given to the editor itself is redirected, not focus arriving on one of
            // its children.
            if (e.OriginalSource == this)
            {
                // If no child with this name is found, focus stays where it is.
                TextBox txtBox = this.FindChild<TextBox>("LatitudeTextBox");
                if (txtBox != null)
                {
                    txtBox.Focus();
                }
            }
        }

    }
}
