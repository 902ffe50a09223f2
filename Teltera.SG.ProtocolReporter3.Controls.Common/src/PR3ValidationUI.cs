using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Teltera.SG.ProtocolReporter3.Data.Common.Validation;

namespace Teltera.SG.ProtocolReporter3.Controls.Common
{
    /// <summary>
    /// Shows validation results in a window. An element given a ValidationPath gets a
    /// PR3ValidationAdorner (its full path joins the paths of its parents with "."), the window
    /// keeps its adorners and its last results, and UpdateInWindowValidationResults passes new
    /// results to every adorner of the window.
    /// </summary>
    public static class PR3ValidationUI
    {
        public static readonly DependencyProperty ValidationPathProperty = DependencyProperty.RegisterAttached("ValidationPath", typeof(string), typeof(PR3ValidationUI),
            new PropertyMetadata(null, OnValidationPathChanged));

        public static readonly DependencyProperty ShowMessagesForChildrenProperty = DependencyProperty.RegisterAttached("ShowMessagesForChildren", typeof(bool), typeof(PR3ValidationUI),
            new PropertyMetadata(false));

        private static readonly DependencyProperty ValidationAdornerProperty = DependencyProperty.RegisterAttached("ValidationAdorner", typeof(PR3ValidationAdorner), typeof(PR3ValidationUI));
        private static readonly DependencyProperty ContainedValidationAdornersProperty = DependencyProperty.RegisterAttached("ContainedValidationAdorners", typeof(IList<PR3ValidationAdorner>), typeof(PR3ValidationUI));
        private static readonly DependencyProperty ContainedValidationTriggersProperty = DependencyProperty.RegisterAttached("ContainedValidationTriggers", typeof(IList<FrameworkElement>), typeof(PR3ValidationUI));
        private static readonly DependencyProperty LastValidationResultsProperty = DependencyProperty.RegisterAttached("LastValidationResults", typeof(IEnumerable<PR3ValidationResult>), typeof(PR3ValidationUI));
        private static readonly DependencyProperty ParentGridProperty = DependencyProperty.RegisterAttached("ParentGrid", typeof(DataGrid), typeof(PR3ValidationUI));

        public static string GetValidationPath(DependencyObject obj)
        {
            return (string)obj.GetValue(ValidationPathProperty);
        }

        public static void SetValidationPath(DependencyObject obj, string value)
        {
            obj.SetValue(ValidationPathProperty, value);
        }

        public static bool GetShowMessagesForChildren(FrameworkElement element)
        {
            return (bool)element.GetValue(ShowMessagesForChildrenProperty);
        }

        public static void SetValidationAdorner(FrameworkElement element, PR3ValidationAdorner adorner)
        {
            element.SetValue(ValidationAdornerProperty, adorner);
        }

        public static IList<PR3ValidationAdorner> GetContainedValidationAdorners(Window window)
        {
            var adorners = (IList<PR3ValidationAdorner>)window.GetValue(ContainedValidationAdornersProperty);
            if (adorners == null)
            {
                adorners = new List<PR3ValidationAdorner>();
                window.SetValue(ContainedValidationAdornersProperty, adorners);
            }
            return adorners;
        }

        public static IList<FrameworkElement> GetContainedValidationTriggers(Window window)
        {
            var triggers = (IList<FrameworkElement>)window.GetValue(ContainedValidationTriggersProperty);
            if (triggers == null)
            {
                triggers = new List<FrameworkElement>();
                window.SetValue(ContainedValidationTriggersProperty, triggers);
            }
            return triggers;
        }

        /// <summary>
        /// The results last shown in the window, or null when it shows none.
        /// </summary>
        public static IEnumerable<PR3ValidationResult> GetLastValidationResults(Window window)
        {
            return (IEnumerable<PR3ValidationResult>)window.GetValue(LastValidationResultsProperty);
        }

        /// <summary>
        /// Stores the results on the window and shows them on its adorners; null clears them.
        /// </summary>
        public static void UpdateInWindowValidationResults(Window window, IEnumerable<PR3ValidationResult> results)
        {
            window.SetValue(LastValidationResultsProperty, results);
            foreach (var adorner in new List<PR3ValidationAdorner>(GetContainedValidationAdorners(window)))
                adorner.UpdateValidationResult(results);
        }

        /// <summary>
        /// The grid of a row, also after the row has left the visual tree.
        /// </summary>
        public static DataGrid GetParentGrid(DataGridRow row)
        {
            return (DataGrid)row.GetValue(ParentGridProperty) ?? ItemsControl.ItemsControlFromItemContainer(row) as DataGrid;
        }

        /// <summary>
        /// Brings the adorner of a (reused) grid row up to the row's current path.
        /// </summary>
        public static void UpdateRowAdorner(DataGridRow row)
        {
            var grid = ItemsControl.ItemsControlFromItemContainer(row) as DataGrid;
            if (grid != null)
                row.SetValue(ParentGridProperty, grid);

            UpdateAdorner(row, grid ?? (FrameworkElement)row);
        }

        /// <summary>
        /// Brings an element's existing adorner up to the element's current path and the last
        /// results of the window that holds windowElement.
        /// </summary>
        private static void UpdateAdorner(FrameworkElement element, FrameworkElement windowElement)
        {
            var adorner = (PR3ValidationAdorner)element.GetValue(ValidationAdornerProperty);
            if (adorner == null)
                return;

            adorner.SetCurrentValidationPath(GetValidationPath(element));
            var window = Window.GetWindow(windowElement);
            if (window != null)
                adorner.UpdateValidationResult(GetLastValidationResults(window));
        }

        private static void OnValidationPathChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = d as FrameworkElement;
            if (element == null || element is Window)
                return;

            // A bound path that changes (the selected declaration's) is brought to its adorner.
            if (element.GetValue(ValidationAdornerProperty) != null)
            {
                UpdateAdorner(element, element);
                return;
            }

            var adorner = new PR3ValidationAdorner(element);
            SetValidationAdorner(element, adorner);

            // The window is known only once the element is loaded.
            RoutedEventHandler register = (sender, args) =>
            {
                var window = Window.GetWindow(element);
                if (window == null)
                    return;
                var adorners = GetContainedValidationAdorners(window);
                if (!adorners.Contains(adorner))
                    adorners.Add(adorner);
                adorner.ReparentValidationPath();
                adorner.UpdateValidationResult(GetLastValidationResults(window));
            };
            element.Loaded += register;
            if (element.IsLoaded)
                register(element, null);
        }
    }
}
