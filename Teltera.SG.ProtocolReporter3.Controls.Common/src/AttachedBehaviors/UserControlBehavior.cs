using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace Teltera.SG.ProtocolReporter3.Controls.Common.AttachedBehaviors
{
    /// <summary>
    /// Represents the user control behavior
    /// </summary>
    public static class UserControlBehavior
    {
        /// <summary>
        /// Registers the FocusFirstFocusedWhenLoaded property
        /// </summary>
        public static readonly DependencyProperty FocusFirstFocusedWhenLoadedProperty = DependencyProperty.RegisterAttached("FocusFirstFocusedWhenLoaded", typeof(bool), typeof(UserControlBehavior), new UIPropertyMetadata(false, OnFocusFirstFocusedWhenLoaded));

        /// <summary>
        /// Gets the focus first focused when loaded.
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <returns>bool indicating if the element first be focused when loaded</returns>
        public static bool GetFocusFirstFocusedWhenLoaded(UserControl obj)
        {
            return (bool)obj.GetValue(FocusFirstFocusedWhenLoadedProperty);
        }

        /// <summary>
        /// Sets the focus first focused when loaded.
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <param name="value">if set to <c>true</c> [value].</param>
        public static void SetFocusFirstFocusedWhenLoaded(UserControl obj, bool value)
        {
            obj.SetValue(FocusFirstFocusedWhenLoadedProperty, value);
        }

        /// <summary>
        /// Called when [focus first focused when loaded].
        /// </summary>
        /// <param name="obj">The dependency obj.</param>
        /// <param name="e">The DependencyPropertyChangedEventArgs.</param>
        private static void OnFocusFirstFocusedWhenLoaded(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = (UserControl)obj;

            if ((bool)e.NewValue)
            {
                ctrl.Loaded += OnLoaded;
                return;
            }

            ctrl.Loaded -= OnLoaded;
        }

        /// <summary>
        /// Called when when loaded.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The RoutedEventArgs instance containing the event data.</param>
        private static void OnLoaded(object sender, RoutedEventArgs e)
        {
            var ctrl = sender as UserControl;

            System.Action ctrlAction = () =>
            {
                ctrl.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            };
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, ctrlAction);
        }
    }
}
