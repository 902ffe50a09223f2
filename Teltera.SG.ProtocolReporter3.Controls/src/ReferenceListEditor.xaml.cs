/*
 * Lists an entry's references (ItemsSource, bound to Entry.References) and edits them: Add and Edit
 * show a ReferenceEditor in a small dialog (Edit works on a copy, which replaces the item on OK),
 * Remove drops the selected reference, and Open (or a double-click) opens the referenced entry.
 * ItemChanged is raised with each added or edited reference. IsReadOnly disables the edit buttons.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Teltera.SG.ProtocolReporter3.Controls.Common;
using Teltera.SG.ProtocolReporter3.Controls.Extensions;
using Teltera.SG.ProtocolReporter3.Controls.Models;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;

namespace Teltera.SG.ProtocolReporter3.Controls
{
    public partial class ReferenceListEditor : UserControl
    {
        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register(nameof(IsReadOnly), typeof(bool), typeof(ReferenceListEditor),
                new FrameworkPropertyMetadata(false, (d, e) => ((ReferenceListEditor)d).EditButtons.IsEnabled = !(bool)e.NewValue));

        public ObservableCollection<PR3Reference> ItemsSource
        {
            get { return (ObservableCollection<PR3Reference>)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register(nameof(ItemsSource), typeof(ObservableCollection<PR3Reference>), typeof(ReferenceListEditor),
                new PropertyMetadata(null));

        /// <summary>
        /// Raised with the reference that was added or edited.
        /// </summary>
        public event Action<object> ItemChanged;

        public ReferenceListEditor()
        {
            InitializeComponent();
        }

        private PR3Reference SelectedReference
        {
            get { return ReferencesGrid.SelectedItem as PR3Reference; }
        }

        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            if (ItemsSource == null)
                return;
            var reference = EditReference(new PR3Reference() { ReferenceType = PR3ReferenceType.Related }, null);
            if (reference != null)
            {
                ItemsSource.Add(reference);
                RaiseItemChanged(reference);
            }
        }

        private void EditButton_Click(object sender, RoutedEventArgs e)
        {
            var selected = SelectedReference;
            if (selected == null || ItemsSource == null)
                return;
            var copy = new PR3Reference()
            {
                ReferenceType = selected.ReferenceType, InternalID = selected.InternalID, State = selected.State, StateCode = selected.StateCode,
                Declaration = selected.Declaration, Entry = selected.Entry, Notes = selected.Notes, LocalID = selected.LocalID, ObjectTitle = selected.ObjectTitle
            };
            var reference = EditReference(copy, selected);
            if (reference != null)
            {
                ItemsSource[ItemsSource.IndexOf(selected)] = reference;
                RaiseItemChanged(reference);
            }
        }

        private void RemoveButton_Click(object sender, RoutedEventArgs e)
        {
            var selected = SelectedReference;
            if (selected != null && ItemsSource != null)
                ItemsSource.Remove(selected);
        }

        private void OpenButton_Click(object sender, RoutedEventArgs e)
        {
            new ReferenceHelper(Window.GetWindow(this), DataContext as EntryEditorModel).OpenReferencedItem(SelectedReference);
        }

        private void ReferencesGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (SelectedReference != null)
                OpenButton_Click(sender, e);
        }

        /// <summary>
        /// Shows the reference in a ReferenceEditor dialog; gives it back on OK unless it is empty.
        /// </summary>
        private PR3Reference EditReference(PR3Reference value, PR3Reference original)
        {
            var model = DataContext as EntryEditorModel;
            var editor = new ReferenceEditor()
            {
                Value = value,
                ParentObject = model == null ? null : model.Entry,
                ParentSelectionIDs = ItemsSource.Where(r => r != original).Select(r => r.InternalID).ToList()
            };
            return ShowEditorDialog(editor, Window.GetWindow(this)) ? value : null;
        }

        /// <summary>
        /// Shows a subfield editor in a small OK/Cancel dialog; true on OK unless its value is empty.
        /// The document list editor shows its DocumentEditor the same way.
        /// </summary>
        internal static bool ShowEditorDialog(SubfieldEditorBase editor, Window owner)
        {
            var okButton = new Button() { Content = "OK", IsDefault = true, MinWidth = 75, Margin = new Thickness(4) };
            var buttons = new StackPanel() { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(okButton);
            buttons.Children.Add(new Button() { Content = "Cancel", IsCancel = true, MinWidth = 75, Margin = new Thickness(4) });
            var panel = new DockPanel();
            DockPanel.SetDock(buttons, Dock.Bottom);
            panel.Children.Add(buttons);
            panel.Children.Add(editor);

            var window = new Window() { Content = panel, SizeToContent = SizeToContent.WidthAndHeight, ShowInTaskbar = false, ResizeMode = ResizeMode.NoResize };
            window.Title = editor.WindowTitle;
            okButton.Click += (s, e) => window.DialogResult = true;
            editor.Loaded += (s, e) => Keyboard.Focus(editor.GetInitialFocus());

            return window.ShowDialog(owner) == true && !editor.IsValueEmpty();
        }

        private void RaiseItemChanged(object value)
        {
            if (ItemChanged != null)
                ItemChanged(value);
        }
    }
}
