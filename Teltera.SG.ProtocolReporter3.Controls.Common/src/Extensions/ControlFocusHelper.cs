/*
 * Moves focus to the control whose validation adorner matches a validation path, opening any
 * Expander or selecting any TabItem that hides it. FindAdorner queues the search on the window's
 * dispatcher. FindAdornerInternal then picks one adorner from those the window contains.
 * FindAndFocusParent climbs from that adorner's element to the root, handling each ancestor in its
 * own dispatcher call before recursing upward. The target itself is focused last, after every
 * container above it has been handled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace Teltera.SG.ProtocolReporter3.Controls.Common.Extensions
{
    public class ControlFocusHelper
    {
        private Dispatcher _dispatcher;
        private Window _window;

        public ControlFocusHelper(Window window, Dispatcher dispatcher)
        {
            _window = window;
            _dispatcher = dispatcher;
        }

        /// <summary>
        /// Running at ApplicationIdle lets pending layout and rendering work finish before the
        /// adorners are read.
        /// </summary>
        public void FindAdorner(string gotoPath)
        {
            _dispatcher.Invoke(new Action(() =>
            {
                FindAdornerInternal(gotoPath);
            }), DispatcherPriority.ApplicationIdle);
        }

        private void FindAdornerInternal(string gotoPath)
        {
            var adorners = PR3ValidationUI.GetContainedValidationAdorners(_window);
            if (adorners == null || gotoPath == null)
                return;

            IEnumerable<PR3ValidationAdorner> filteredAdorners = adorners.Where(a => a.ResolvedValidationPath == gotoPath);
            PR3ValidationAdorner finalTarget = null;

            // An exact path match wins. Otherwise the longest adorner path that is a whole-segment
            // prefix is used, because the prefix test appends a dot. For example, with gotoPath
            // "Order.Lines.Qty", adorners on "Order" and "Order.Lines" both qualify and
            // "Order.Lines" wins, while "Order.Line" never matches.
            if(filteredAdorners.Any())
            {
                finalTarget = filteredAdorners.FirstOrDefault();
            } else
            {
                // Get all adorners whose path is a prefix of the goto path, then sort them by
                //  path length, and choose the longest one.
                finalTarget = adorners
                    .Where(a => gotoPath.StartsWith(a.ResolvedValidationPath + "."))
                    .OrderByDescending(a => a.ResolvedValidationPath.Length)
                    .FirstOrDefault();
            }

            // Grab hold of the FrameworkElement final target and call FindParent and friends...
            if(finalTarget != null)
            {
                FrameworkElement last = finalTarget.AdornedElement as FrameworkElement;
                if(last != null)
                {
                    // The adorned element is passed both as the start of the climb and as the
                    // element to focus once the climb ends.
                    FindAndFocusParent(last, last);
                }
            }
        }

        /// <summary>
        /// Recursion stops at the first element with no visual, logical or grid parent. Only then
        /// does finalTarget get both logical and keyboard focus, so focus set on ancestors along
        /// the way is replaced by focus on the target.
        /// </summary>
        public void FindAndFocusParent(FrameworkElement target, FrameworkElement finalTarget)
        {
            // Get the actual visual tree parent...
            FrameworkElement parent = VisualTreeHelper.GetParent(target) as FrameworkElement;
            if (parent == null)
                parent = LogicalTreeHelper.GetParent(target) as FrameworkElement;

            // Special case of grid rows...
            if (parent == null && target is DataGridRow)
                parent = PR3ValidationUI.GetParentGrid((DataGridRow)target);

            if(parent != null)
            {
                if(parent is Expander)
                {
                    _dispatcher.Invoke(new Action(() =>
                    {
                        ExpandExpander(parent as Expander);
                        FindAndFocusParent(parent, finalTarget);
                    }), DispatcherPriority.Background);

                }
                else if(parent is TabItem)
                {
                    _dispatcher.Invoke(new Action(() =>
                    {
                        SelectTabItem(parent as TabItem);
                        FindAndFocusParent(parent, finalTarget);
                    }), DispatcherPriority.Background);
                }
                else 
                {
                    _dispatcher.Invoke(new Action(() =>
                    {
                        FocusControl(parent);
                        FindAndFocusParent(parent, finalTarget);
                    }), DispatcherPriority.Background);
                }
            } else
            {
                _dispatcher.Invoke(new Action(() =>
                {
                    FocusControl(finalTarget);
                    KeyboardFocusControl(finalTarget);
                }), DispatcherPriority.Background);
            }
        }

        private static void ExpandExpander(Expander ctrl)
        {
            ctrl.SetValue(Expander.IsExpandedProperty, true);
        }

        private static void SelectTabItem(TabItem tab)
        {
            tab.SetValue(TabItem.IsSelectedProperty, true);
        }

        private static void FocusControl(FrameworkElement element)
        {
            if(element != null)
            {
                // This sets logical focus within the element's focus scope only. Keyboard focus is
                // added separately by KeyboardFocusControl, and only for the final target.
                FocusManager.SetFocusedElement(FocusManager.GetFocusScope(element), element);
            }
        }

        private static void KeyboardFocusControl(FrameworkElement element)
        {
            if(element != null)
            {
                Keyboard.Focus(element);
            }
        }
    }
}
