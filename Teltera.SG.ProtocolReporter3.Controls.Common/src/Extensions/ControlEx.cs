/*
 * Extension helpers for WPF windows and controls. They close a window with the failure logged
 * instead of thrown, walk the visual tree up to an ancestor or down to named or typed descendants,
 * and move focus before running an action once the dispatcher has processed pending binding work.
 * The helpers share no state.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Teltera.SG.ProtocolReporter3.Data.Common.Logging;

namespace Teltera.SG.ProtocolReporter3.Controls.Common.Extensions
{
    public static class ControlEx
    {
        public static void SafeClose(this Window window)
        {
            try
            {
                window.Close();
            }
            catch (System.InvalidOperationException ex)
            {
                // Only InvalidOperationException is caught and logged, such as when Close is
                // called while the window is already closing; any other exception still
                // propagates.
                LoggingWrapper.Error("Error closing window", ex);
            }
        }

        /// <summary>
        /// Starts with the control itself and matches only the exact type, not subclasses. It
        /// returns null when the walk passes the root or reaches a parent that is not a
        /// FrameworkElement.
        /// </summary>
        public static FrameworkElement GetAncestorOfType<T>(this FrameworkElement control)
        {
            FrameworkElement search = control;
            while (search != null)
            {
                if (search.GetType() == typeof(T))
                    return search;
                search = VisualTreeHelper.GetParent(search) as FrameworkElement;
            }
            return search;
        }

        public static void WaitForDataBindingUpdateAsync(this Window window, FrameworkElement focus, System.Delegate operation = null)
        {
            // Moving focus lets bindings that update on lost focus push their values. The
            // operation is queued at Render priority, which is below DataBind, so those updates
            // run first. This overload returns at once without waiting.
            FocusManager.SetFocusedElement(window, focus);
            if (operation != null)
                window.Dispatcher.BeginInvoke(operation, DispatcherPriority.Render);
        }

        /// <summary>
        /// Like the async form, but it waits until the operation has run.
        /// </summary>
        public static void WaitForDataBindingUpdate(this Window window, FrameworkElement focus, System.Delegate operation)
        {
            FocusManager.SetFocusedElement(window, focus);
            if (operation != null)
                window.Dispatcher.Invoke(operation, DispatcherPriority.Render);
        }

        public static void WaitForDataBindingUpdate(this DependencyObject control, FrameworkElement focus, System.Delegate operation)
        {
            // A control not hosted in a Window is ignored: neither the focus change nor the
            // operation is applied.
            var wnd = Window.GetWindow(control);
            if (wnd == null)
                return;

            FocusManager.SetFocusedElement(wnd, focus);
            if(operation != null)
                wnd.Dispatcher.Invoke(operation, DispatcherPriority.Render);
        }

        public static void WaitForDataBindingUpdateAsync(this DependencyObject control, FrameworkElement focus, System.Delegate operation = null)
        {
            var wnd = Window.GetWindow(control);
            if (wnd == null)
                return;

            FocusManager.SetFocusedElement(wnd, focus);
            if(operation != null)
                wnd.Dispatcher.BeginInvoke(operation, DispatcherPriority.Render);
        }

        /// <typeparam name="T">Type of the control to search for</typeparam>
        public static T FindChild<T>(this DependencyObject parent, string name) where T : FrameworkElement
        {
            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i) as FrameworkElement;
                if (child == null)
                    continue;

                // Searches depth-first and returns the first exact-type match with the given name.
                // A child of type T with a different name is neither returned nor searched below.
                if (child.GetType() != typeof (T))
                {
                    var result = FindChild<T>(child, name);
                    if (result != null)
                        return result;
                }
                else if (child.Name == name)
                    return child as T;
            }
            return null;
        }

        /// <typeparam name="T">Type of the control to search for</typeparam>
        public static IEnumerable<T> FindChildrenOfType<T>(this DependencyObject parent) where T : DependencyObject
        {
            int numberChildren = VisualTreeHelper.GetChildrenCount(parent);

            for (int i = 0; i < numberChildren; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                // Uses is, so subclasses of T match too. Results come lazily in depth-first
                // pre-order, and the parent itself is never included.
                if (child != null && child is T)
                    yield return (T)child;

                foreach (T grandChild in FindChildrenOfType<T>(child))
                    yield return grandChild;
            }
        }
    }
}
