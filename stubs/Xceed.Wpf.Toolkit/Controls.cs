// Stand-in for the Xceed WPF Toolkit (not served by any registry): only the members Protocol Reporter 3 uses, built on WPF's own controls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using Xceed.Wpf.Toolkit.Primitives;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

namespace Xceed.Wpf.Toolkit.Primitives
{
    public class ItemSelectionChangedEventArgs : EventArgs
    {
    }

    public delegate void ItemSelectionChangedEventHandler(object sender, ItemSelectionChangedEventArgs e);
}

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// A button (Content, Command) with an arrow that drops down DropDownContent; clicking a menu item
    /// there closes the drop-down. Clicks inside the drop-down do not click the button itself.
    /// </summary>
    public class SplitButton : Button
    {
        static SplitButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SplitButton), new FrameworkPropertyMetadata(typeof(SplitButton)));
        }

        public SplitButton()
        {
            AddHandler(MenuItem.ClickEvent, new RoutedEventHandler((s, e) => ((ToggleButton)GetTemplateChild("PART_Toggle")).IsChecked = false));
        }

        public object DropDownContent { get; set; }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            ((ContentPresenter)GetTemplateChild("PART_DropDown")).Content = DropDownContent;
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            if (!(e.OriginalSource is Visual source) || IsAncestorOf(source))
            {
                base.OnMouseLeftButtonDown(e);
            }
        }
    }

    /// <summary>A text box for a whole number (Value) with up and down buttons.</summary>
    public class IntegerUpDown : TextBox
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(int?), typeof(IntegerUpDown),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((IntegerUpDown)d).ShowValue()));

        static IntegerUpDown()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IntegerUpDown), new FrameworkPropertyMetadata(typeof(IntegerUpDown)));
        }

        public int? Value { get { return (int?)GetValue(ValueProperty); } set { SetValue(ValueProperty, value); } }

        private int? Parse()
        {
            return int.TryParse(Text, out int value) ? value : null;
        }

        private void ShowValue()
        {
            if (Parse() != Value)
            {
                Text = Value?.ToString();
            }
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            SetCurrentValue(ValueProperty, Parse());
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            ((RepeatButton)GetTemplateChild("PART_Up")).Click += (s, e) => SetCurrentValue(ValueProperty, (Value ?? 0) + 1);
            ((RepeatButton)GetTemplateChild("PART_Down")).Click += (s, e) => SetCurrentValue(ValueProperty, (Value ?? 0) - 1);
        }
    }

    /// <summary>WPF's DatePicker with a DateTime? Value: the date is picked, the time of day in Value is kept.</summary>
    public class DateTimePicker : DatePicker
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(DateTime?), typeof(DateTimePicker),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => d.SetCurrentValue(SelectedDateProperty, ((DateTime?)e.NewValue)?.Date)));

        public DateTime? Value { get { return (DateTime?)GetValue(ValueProperty); } set { SetValue(ValueProperty, value); } }

        protected override void OnSelectedDateChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectedDateChanged(e);
            if (SelectedDate != Value?.Date)
            {
                SetCurrentValue(ValueProperty, SelectedDate + (Value?.TimeOfDay ?? TimeSpan.Zero));
            }
        }
    }

    /// <summary>
    /// A drop-down of check boxes, one per item. SelectedItems is SelectedItemsOverride when that is set,
    /// else a list of its own; the closed box lists the checked items (by DisplayMemberPath when set).
    /// </summary>
    public class CheckComboBox : ItemsControl
    {
        private readonly List<object> _selectedItems = new List<object>();
        private IList _selectedItemsOverride;

        static CheckComboBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CheckComboBox), new FrameworkPropertyMetadata(typeof(CheckComboBox)));
        }

        public event ItemSelectionChangedEventHandler ItemSelectionChanged;

        public IList SelectedItems => _selectedItemsOverride ?? _selectedItems;

        public IList SelectedItemsOverride
        {
            get { return _selectedItemsOverride; }
            set { _selectedItemsOverride = value; ShowSelection(); }
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new CheckBox { Margin = new Thickness(4, 2, 4, 2) };
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is CheckBox;
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            var box = (CheckBox)element;
            box.IsChecked = SelectedItems.Contains(item);
            box.Click -= Item_Click;
            box.Click += Item_Click;
        }

        private void Item_Click(object sender, RoutedEventArgs e)
        {
            var box = (CheckBox)sender;
            object item = ItemContainerGenerator.ItemFromContainer(box);
            if (box.IsChecked == true)
            {
                SelectedItems.Add(item);
            }
            else
            {
                SelectedItems.Remove(item);
            }
            ShowSelection();
            ItemSelectionChanged?.Invoke(this, new ItemSelectionChangedEventArgs());
        }

        private void ShowSelection()
        {
            foreach (object item in Items)
            {
                if (ItemContainerGenerator.ContainerFromItem(item) is CheckBox box)
                {
                    box.IsChecked = SelectedItems.Contains(item);
                }
            }
            if (GetTemplateChild("PART_Text") is TextBlock text)
            {
                text.Text = string.Join(", ", Items.Cast<object>().Where(SelectedItems.Contains)
                    .Select(i => string.IsNullOrEmpty(DisplayMemberPath) ? i : i?.GetType().GetProperty(DisplayMemberPath)?.GetValue(i)));
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            ShowSelection();
        }
    }
}
