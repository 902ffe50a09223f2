/*
 * Defines a bool attached property, defaulting to false, that XAML can set or bind on any element;
 * the static Get and Set accessors read and write it through the registered DependencyProperty,
 * and WPF calls the change callback with the old and new values. One static timer field is shared
 * by every element that uses the property.
 */
using System.Windows;
using System.Windows.Threading;

namespace Teltera.SG.ProtocolReporter3.Controls.Extensions
{
    /// <summary>
    /// This is an object which defines an attached property.  For example this
    /// property:
    /// extensions:AttachedProperties.IsOpenWorkspace="true"
    /// or
    /// extensions:AttachedProperties.IsOpenWorkspace="{Binding IsOpenWorkspaceBinding}"
    /// </summary>
    public class OpenWorkspaceAttachedProperty : DependencyObject
    {
        /// <summary>
        /// The registered name must match the Get/Set accessor names so the XAML parser can resolve
        /// the attached property.
        /// </summary>
        public static readonly DependencyProperty IsOpenWorkspaceProperty =
            DependencyProperty.RegisterAttached("IsOpenWorkspace", typeof(bool),
            typeof(OpenWorkspaceAttachedProperty),
            new UIPropertyMetadata(false, OnIsOpenWorkspaceChanged));

        public static bool GetIsOpenWorkspace(DependencyObject obj)
        {
            return ((bool)obj.GetValue(OpenWorkspaceAttachedProperty.IsOpenWorkspaceProperty));
        }

        public static void SetIsOpenWorkspace(DependencyObject obj, bool value)
        {
            obj.SetValue(OpenWorkspaceAttachedProperty.IsOpenWorkspaceProperty, value);
        }

        private static void OnIsOpenWorkspaceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
            }
        }


        private static DispatcherTimer _timer;

        /// <summary>
        /// Calling this with no timer does nothing, and clearing the field after stopping makes
        /// repeated calls harmless.
        /// </summary>
        private static void StopTimer()
        {
            if (_timer != null)
            {
                _timer.Stop();
                _timer = null;
            }
        }


    }
}
