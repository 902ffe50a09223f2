// Stand-in for the Xceed WPF Toolkit (not served by any registry): only the members Protocol Reporter 3 uses, built on WPF's own controls.
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit.Core;

namespace Xceed.Wpf.Toolkit.Core
{
    public class CancelRoutedEventArgs : RoutedEventArgs
    {
    }

    public delegate void CancelRoutedEventHandler(object sender, CancelRoutedEventArgs e);
}

namespace Xceed.Wpf.Toolkit
{
    public enum WizardPageType
    {
        Exterior,
        Interior
    }

    public enum WizardPageButtonVisibility
    {
        Inherit,
        Visible,
        Collapsed
    }

    /// <summary>
    /// Holds its WizardPages as Items and shows CurrentPage under its Title and Description, above
    /// Help, Back, Next, Finish and Cancel buttons (template in Themes/Generic.xaml). Back goes to the page's
    /// PreviousPage, else the item before; Next goes to the item after. Finish and Cancel raise their
    /// events and close the window (Finish only while FinishButtonClosesWindow).
    /// </summary>
    public class Wizard : ItemsControl
    {
        public static readonly DependencyProperty CurrentPageProperty = DependencyProperty.Register("CurrentPage", typeof(WizardPage), typeof(Wizard),
            new PropertyMetadata(null, (d, e) => ((Wizard)d).OnCurrentPageChanged((WizardPage)e.OldValue)));
        public static readonly DependencyProperty CanHelpProperty = Register("CanHelp", true, typeof(Wizard));
        public static readonly DependencyProperty HelpButtonContentProperty = Register<object>("HelpButtonContent", "Help", typeof(Wizard));
        public static readonly DependencyProperty HelpButtonVisibilityProperty = Register("HelpButtonVisibility", Visibility.Collapsed, typeof(Wizard));

        private Button[] _buttons;
        private bool _changingPage;

        static Wizard()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Wizard), new FrameworkPropertyMetadata(typeof(Wizard)));
        }

        public event RoutedEventHandler Cancel;
        public event RoutedEventHandler Finish;
        public event RoutedEventHandler Help;
        public event RoutedEventHandler PageChanged;
        public event CancelRoutedEventHandler Next;
        public event CancelRoutedEventHandler Previous;

        public WizardPage CurrentPage { get { return (WizardPage)GetValue(CurrentPageProperty); } set { SetValue(CurrentPageProperty, value); } }
        public bool CanHelp { get { return (bool)GetValue(CanHelpProperty); } set { SetValue(CanHelpProperty, value); } }
        public object HelpButtonContent { get { return GetValue(HelpButtonContentProperty); } set { SetValue(HelpButtonContentProperty, value); } }
        public Visibility HelpButtonVisibility { get { return (Visibility)GetValue(HelpButtonVisibilityProperty); } set { SetValue(HelpButtonVisibilityProperty, value); } }
        public bool FinishButtonClosesWindow { get; set; } = true;

        /// <summary>Registers a property whose change refreshes the wizard's buttons.</summary>
        internal static DependencyProperty Register<T>(string name, T defaultValue, Type owner)
        {
            return DependencyProperty.Register(name, typeof(T), owner,
                new PropertyMetadata(defaultValue, (d, e) => (d as Wizard ?? (d as FrameworkElement)?.Parent as Wizard)?.UpdateButtons()));
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            if (CurrentPage == null)
            {
                CurrentPage = Items.OfType<WizardPage>().FirstOrDefault();
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _buttons = new[] { "Help", "Back", "Next", "Finish", "Cancel" }.Select(n => (Button)GetTemplateChild("PART_" + n)).ToArray();
            _buttons[0].Click += (s, e) => Help?.Invoke(this, new RoutedEventArgs());
            _buttons[1].Click += (s, e) => Move(-1);
            _buttons[2].Click += (s, e) => Move(1);
            _buttons[3].Click += (s, e) => Close(Finish, FinishButtonClosesWindow);
            _buttons[4].Click += (s, e) => Close(Cancel, true);
            UpdateButtons();
        }

        private WizardPage Target(int step)
        {
            WizardPage page = CurrentPage;
            int index = Items.IndexOf(page) + step;
            if (step < 0 && page?.PreviousPage != null)
            {
                return page.PreviousPage;
            }
            return index >= 0 && index < Items.Count ? Items[index] as WizardPage : null;
        }

        private void Move(int step)
        {
            (step > 0 ? Next : Previous)?.Invoke(this, new CancelRoutedEventArgs());
            WizardPage target = Target(step);
            if (target != null)
            {
                CurrentPage = target;
            }
        }

        private void Close(RoutedEventHandler handler, bool closeWindow)
        {
            handler?.Invoke(this, new RoutedEventArgs());
            if (closeWindow)
            {
                Window.GetWindow(this)?.Close();
            }
        }

        /// <summary>
        /// Raises Leave on the old page, then PageChanged and Enter on the new one. A Leave or Enter
        /// handler may set CurrentPage again; the loop then follows it, raising PageChanged for each
        /// page passed through before its Enter.
        /// </summary>
        private void OnCurrentPageChanged(WizardPage left)
        {
            if (_changingPage)
            {
                return;
            }
            _changingPage = true;
            try
            {
                WizardPage page;
                do
                {
                    page = CurrentPage;
                    left?.Raise(false);
                    left = null;
                    if (CurrentPage != page)
                    {
                        continue;
                    }
                    PageChanged?.Invoke(this, new RoutedEventArgs());
                    page?.Raise(true);
                    left = page;
                }
                while (CurrentPage != page);
            }
            finally
            {
                _changingPage = false;
            }
            UpdateButtons();
        }

        internal void UpdateButtons()
        {
            WizardPage page = CurrentPage;
            if (_buttons == null || page == null)
            {
                return;
            }
            _buttons[0].Visibility = page.HelpButtonVisibility == WizardPageButtonVisibility.Inherit ? HelpButtonVisibility
                : page.HelpButtonVisibility == WizardPageButtonVisibility.Visible ? Visibility.Visible : Visibility.Collapsed;
            _buttons[0].IsEnabled = CanHelp && page.CanHelp;
            _buttons[1].IsEnabled = page.CanSelectPreviousPage && Target(-1) != null;
            _buttons[2].IsEnabled = page.CanSelectNextPage && Target(1) != null;
            _buttons[3].IsEnabled = page.CanFinish;
            _buttons[4].IsEnabled = page.CanCancel;
        }
    }

    /// <summary>A page of a Wizard; its Can* properties enable the wizard's buttons.</summary>
    public class WizardPage : ContentControl
    {
        public static readonly DependencyProperty TitleProperty = Wizard.Register<string>("Title", null, typeof(WizardPage));
        public static readonly DependencyProperty DescriptionProperty = Wizard.Register<string>("Description", null, typeof(WizardPage));
        public static readonly DependencyProperty PageTypeProperty = Wizard.Register("PageType", WizardPageType.Interior, typeof(WizardPage));
        public static readonly DependencyProperty CanFinishProperty = Wizard.Register("CanFinish", false, typeof(WizardPage));
        public static readonly DependencyProperty CanCancelProperty = Wizard.Register("CanCancel", true, typeof(WizardPage));
        public static readonly DependencyProperty CanHelpProperty = Wizard.Register("CanHelp", true, typeof(WizardPage));
        public static readonly DependencyProperty CanSelectPreviousPageProperty = Wizard.Register("CanSelectPreviousPage", true, typeof(WizardPage));
        public static readonly DependencyProperty CanSelectNextPageProperty = Wizard.Register("CanSelectNextPage", true, typeof(WizardPage));
        public static readonly DependencyProperty HelpButtonVisibilityProperty = Wizard.Register("HelpButtonVisibility", WizardPageButtonVisibility.Inherit, typeof(WizardPage));

        public event RoutedEventHandler Enter;
        public event RoutedEventHandler Leave;

        public string Title { get { return (string)GetValue(TitleProperty); } set { SetValue(TitleProperty, value); } }
        public string Description { get { return (string)GetValue(DescriptionProperty); } set { SetValue(DescriptionProperty, value); } }
        public WizardPageType PageType { get { return (WizardPageType)GetValue(PageTypeProperty); } set { SetValue(PageTypeProperty, value); } }
        public bool CanFinish { get { return (bool)GetValue(CanFinishProperty); } set { SetValue(CanFinishProperty, value); } }
        public bool CanCancel { get { return (bool)GetValue(CanCancelProperty); } set { SetValue(CanCancelProperty, value); } }
        public bool CanHelp { get { return (bool)GetValue(CanHelpProperty); } set { SetValue(CanHelpProperty, value); } }
        public bool CanSelectPreviousPage { get { return (bool)GetValue(CanSelectPreviousPageProperty); } set { SetValue(CanSelectPreviousPageProperty, value); } }
        public bool CanSelectNextPage { get { return (bool)GetValue(CanSelectNextPageProperty); } set { SetValue(CanSelectNextPageProperty, value); } }
        public WizardPageButtonVisibility HelpButtonVisibility { get { return (WizardPageButtonVisibility)GetValue(HelpButtonVisibilityProperty); } set { SetValue(HelpButtonVisibilityProperty, value); } }

        /// <summary>Where Back goes from this page; when null, the item before it.</summary>
        public WizardPage PreviousPage { get; set; }

        internal void Raise(bool enter)
        {
            (enter ? Enter : Leave)?.Invoke(this, new RoutedEventArgs());
        }
    }
}
