/*
 * A modal confirmation window used in place of the standard message box. It can also show a data
 * grid of items, custom button captions, a system icon and a "don't show again" checkbox. Every
 * public Show overload goes through the one private constructor, opens the window with
 * ShowDialog(parent), and returns the result field that a button handler set before closing. The
 * constructor sets things up in a fixed order: checkbox, caption and message, grid layout, row
 * style, captions, button set with Enter and Escape roles, then the icon. Each button click first
 * records the don't-show choice, then stores its result and closes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Teltera.SG.ProtocolReporter3.Controls.Common
{
    /// <summary>
    /// Interaction logic for CustomConfirmationBox.xaml
    /// </summary>
    public partial class CustomConfirmationBox : Window
    {
        #region Fields

        /// <summary>
        /// Stays at MessageBoxResult.None, the enum default, when the window closes without a
        /// button click, for example from its title bar. Show then returns None.
        /// </summary>
        private MessageBoxResult ConfirmationResult;
        /// <summary>
        /// Set only when the caller passes a non-blank key. While it is null, MarkDontShowAgain
        /// returns at once.
        /// </summary>
        private string _dontShowKey;
        #endregion

        #region Static Methods

        /// <summary>
        /// Shows a plain message with only an OK button. All captions are null, so every button
        /// keeps the content it already has.
        /// </summary>
        public static MessageBoxResult Show(Window parent, string message, string caption, MessageBoxImage icon = MessageBoxImage.None)
        {
            CustomConfirmationBox box = new CustomConfirmationBox(message,
                                                                    caption,
                                                                    null,
                                                                    null,
                                                                    null,
                                                                    MessageBoxButton.OK,
                                                                    null,
                                                                    null,
                                                                    null,
                                                                    null,
                                                                    null,
                                                                    icon);
            box.ShowDialog(parent);
            return box.ConfirmationResult;
        }

        /// <summary>
        /// Same as the OK-only overload, but the caller chooses the button set. No custom captions
        /// are given.
        /// </summary>
        public static MessageBoxResult Show(Window parent, string message, string caption, MessageBoxButton buttons, MessageBoxImage icon = MessageBoxImage.None)
        {
            CustomConfirmationBox box = new CustomConfirmationBox(message,
                                                                    caption,
                                                                    null,
                                                                    null,
                                                                    null,
                                                                    buttons,
                                                                    null,
                                                                    null,
                                                                    null,
                                                                    null,
                                                                    null,
                                                                    icon);
            box.ShowDialog(parent);
            return box.ConfirmationResult;
        }

        /// <summary>
        /// A custom caption replaces a button's content only when it is non-empty. A null or empty
        /// name leaves that button unchanged.
        /// </summary>
        public static MessageBoxResult Show(Window parent, string message, string caption, MessageBoxButton buttons, string yesName, string noName, string okName, string cancelName, string dontShowKey = null, MessageBoxImage icon = MessageBoxImage.None)
        {
            CustomConfirmationBox box = new CustomConfirmationBox(message,
                                                                    caption,
                                                                    null,
                                                                    null,
                                                                    null,
                                                                    buttons,
                                                                    yesName,
                                                                    noName,
                                                                    okName,
                                                                    cancelName,
                                                                    dontShowKey,
                                                                    icon);


            box.ShowDialog(parent);
            return box.ConfirmationResult;
        }

        /// <summary>
        /// This grid overload takes its captions from MenuResources instead of from the caller.
        /// Passing null data gives the plain message layout.
        /// </summary>
        public static MessageBoxResult Show(Window parent, string message, string caption,
                                                           IEnumerable data, IEnumerable<DataGridColumn> columns,
                                                           MessageBoxButton buttons, string dontShowKey = null,
                                                           MessageBoxImage icon = MessageBoxImage.None)
        {
            CustomConfirmationBox box = new CustomConfirmationBox(
                                                                    message,
                                                                    caption,
                                                                    data,
                                                                    columns,
                                                                    null,
                                                                    buttons,
                                                                    MenuResources.Confirmation_Yes,
                                                                    MenuResources.Confirmation_No,
                                                                    MenuResources.Confirmation_OK,
                                                                    MenuResources.Confirmation_Cancel,
                                                                    dontShowKey,
                                                                    icon);

            box.ShowDialog(parent);
            return box.ConfirmationResult;
        }

        /// <summary>
        /// Same as the overload above, except that the caller supplies the captions. Null ones
        /// leave the buttons unchanged.
        /// </summary>
        public static MessageBoxResult Show(Window parent, string message, string caption,
                                           IEnumerable data, IEnumerable<DataGridColumn> columns,
                                           MessageBoxButton buttons, string yesName, string noName, string okName, string cancelName, string dontShowKey = null,
                                           MessageBoxImage icon = MessageBoxImage.None)
        {
            CustomConfirmationBox box = new CustomConfirmationBox(
                                                                     message,
                                                                     caption,
                                                                     data,
                                                                     columns,
                                                                     null,
                                                                     buttons,
                                                                     yesName,
                                                                     noName,
                                                                     okName,
                                                                     cancelName,
                                                                     dontShowKey,
                                                                     icon);


            box.ShowDialog(parent);
            return box.ConfirmationResult;
        }

        /// <summary>
        /// Also takes a Style for ConfirmationDataGrid.RowStyle. A null style leaves the grid's own
        /// row style in place.
        /// </summary>
        public static MessageBoxResult Show(Window parent, string message, string caption,
                                          IEnumerable data, IEnumerable<DataGridColumn> columns, Style rowStyle,
                                          MessageBoxButton buttons, string yesName, string noName, string okName, string cancelName, string dontShowKey = null,
                                          MessageBoxImage icon = MessageBoxImage.None)
        {
            CustomConfirmationBox box = new CustomConfirmationBox(
                                                                    message,
                                                                    caption,
                                                                    data,
                                                                    columns,
                                                                    rowStyle,
                                                                    buttons,
                                                                    yesName,
                                                                    noName,
                                                                    okName,
                                                                    cancelName,
                                                                    dontShowKey,
                                                                    icon);


            box.ShowDialog(parent);
            return box.ConfirmationResult;
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Only reachable through the Show overloads.
        /// </summary>
        private CustomConfirmationBox(string message, string caption, IEnumerable data, IEnumerable<DataGridColumn> columns,
                                      Style rowStyle, MessageBoxButton buttons, string yesName, string noName, string okName,
                                      string cancelName, string dontShowKey, MessageBoxImage icon)
        {
            InitializeComponent();

            // A whitespace-only key counts as no key. The checkbox is then hidden and nothing is
            // recorded on click.
            if (!string.IsNullOrWhiteSpace(dontShowKey))
            {
                _dontShowKey = dontShowKey;
                DontShowCheckbox.Visibility = Visibility.Visible;
            }
            else
            {
                DontShowCheckbox.Visibility = Visibility.Collapsed;
            }

            Title = caption;
            MessageBlock.Text = message;

            // Without data, the grid and its row are removed. The window then sizes itself to the
            // message and buttons in both directions and cannot be resized.
            if (data == null)
            {
                ConfirmationDataGrid.Visibility = Visibility.Collapsed;
                ConfirmationRow.Height = new GridLength(0);
                ResizeMode = ResizeMode.NoResize;
                SizeToContent = SizeToContent.WidthAndHeight;
            }
            else
            {
                // Given columns are added to this grid as they are. With no columns, the grid
                // generates its own columns from the item properties.
                if (columns != null)
                {
                    foreach (var column in columns)
                    {
                        ConfirmationDataGrid.Columns.Add(column);
                    }
                }
                else
                {
                    ConfirmationDataGrid.AutoGenerateColumns = true;
                }

                ConfirmationDataGrid.ItemsSource = data;

                // With data, only the width follows the content. The height is kept at no less
                // than 300 so the grid has room.
                SizeToContent = SizeToContent.Width;
                MinHeight = 300;
            }
            // The style is applied even when data is null. In that case the grid is collapsed and
            // the style has no visible effect.
            if (rowStyle != null)
            {
                ConfirmationDataGrid.RowStyle = rowStyle;
            }


            ConfigureButtons(yesName, noName, okName, cancelName);
            // ShowButtons hides the buttons that are not in the chosen set. A caption set above
            // for a hidden button is therefore never seen.
            ShowButtons(buttons);
            ShowMessageIcon(icon);
        }

        #endregion

        #region Methods

        private void ConfigureButtons(string yesName, string noName, string okName, string cancelName)
        {
            // An empty string is treated like null here, but a whitespace-only name is applied as
            // given.
            if (!string.IsNullOrEmpty(yesName))
            {
                YesButton.Content = yesName;
            }

            if (!string.IsNullOrEmpty(noName))
            {
                NoButton.Content = noName;
            }

            if (!string.IsNullOrEmpty(okName))
            {
                OKButton.Content = okName;
            }

            if (!string.IsNullOrEmpty(cancelName))
            {
                CancelButton.Content = cancelName;
            }
        }

        // The logic below is to enable the user to simply press ENTER to accept, or ESCAPE to reject the pop-up message.

        private void ShowButtons(MessageBoxButton buttons)
        {
            // Buttons outside the chosen set are collapsed and disabled. With OK alone, OK is both
            // default and cancel, so Enter and Escape both return OK. In YesNo, Escape returns No.
            // In YesNoCancel, Enter returns Yes and Escape returns Cancel. A value outside these
            // four cases leaves all buttons untouched.
            switch (buttons)
            {
                case MessageBoxButton.OK:
                    YesButton.Visibility = NoButton.Visibility = CancelButton.Visibility = Visibility.Collapsed;
                    NoButton.IsEnabled = YesButton.IsEnabled = CancelButton.IsEnabled = false;
                    OKButton.IsDefault = true;
                    OKButton.IsCancel = true;
                    break;
                case MessageBoxButton.OKCancel:
                    YesButton.Visibility = NoButton.Visibility = Visibility.Collapsed;
                    NoButton.IsEnabled = YesButton.IsEnabled = false;
                    OKButton.IsDefault = true;
                    CancelButton.IsCancel = true;
                    break;
                case MessageBoxButton.YesNo:
                    OKButton.Visibility = CancelButton.Visibility = Visibility.Collapsed;
                    CancelButton.IsEnabled = OKButton.IsEnabled = false;
                    YesButton.IsDefault = true;
                    NoButton.IsCancel = true;
                    break;
                case MessageBoxButton.YesNoCancel:
                    OKButton.Visibility = Visibility.Collapsed;
                    OKButton.IsEnabled = false;
                    YesButton.IsDefault = true;
                    CancelButton.IsCancel = true;
                    break;
            }
        }

        private void ShowMessageIcon(MessageBoxImage icon)
        {
            // None hides the icon element instead of binding it.
            if (icon == MessageBoxImage.None)
            {
                MessageIcon.Visibility = Visibility.Collapsed;
                return;
            }

            var iconConverter = new Common.Converters.SystemIconConverter();
            // The binding has no Source or Path, so its value comes from the element's
            // DataContext. The icon choice reaches the converter only through ConverterParameter,
            // as the enum name, for example "Question".
            var binding2 = new Binding
                            {
                                Converter = iconConverter,
                                ConverterParameter = icon.ToString(),
                            };

            MessageIcon.SetBinding(Image.SourceProperty, binding2);
        }

        private void MarkDontShowAgain()
        {
            // Called from every button handler, including No and Cancel, so a checked box is
            // recorded whatever the answer.
            if (string.IsNullOrWhiteSpace(_dontShowKey))
                return;

            // A three-state checkbox in its indeterminate state counts as not checked.
            if (DontShowCheckbox.IsChecked == null)
                return;

            var dontShow = (bool)DontShowCheckbox.IsChecked;
            if (!dontShow)
                return;

            // This class only records the key. It never reads the mark back before showing the
            // dialog.
            UIPersistence.MarkDontShowAgain(_dontShowKey);
        }

        #endregion

        #region Event handlers

        private void YesButton_Click(object sender, RoutedEventArgs e)
        {
            MarkDontShowAgain();
            // The result is stored before Close, so it is already set when ShowDialog returns to
            // Show.
            ConfirmationResult = MessageBoxResult.Yes;
            Close();
        }

        private void NoButton_Click(object sender, RoutedEventArgs e)
        {
            MarkDontShowAgain();
            ConfirmationResult = MessageBoxResult.No;
            Close();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            MarkDontShowAgain();
            ConfirmationResult = MessageBoxResult.OK;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            MarkDontShowAgain();
            ConfirmationResult = MessageBoxResult.Cancel;
            Close();
        }

        #endregion


    }
}
