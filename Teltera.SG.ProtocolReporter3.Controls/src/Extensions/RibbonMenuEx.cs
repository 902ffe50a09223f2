/*
 * Defines three attached properties that adjust the WPF Ribbon's template: hiding the quick access
 * area, capping the width of the application menu's auxiliary pane, and adding minimize and
 * maximize buttons to the ribbon header. Each property's change callback does no visual work
 * itself. Instead, it subscribes a handler to SizeChanged or Loaded, because template parts exist
 * only after the template has been applied. Each handler unsubscribes itself once it has applied
 * its change, so the adjustment is made once per control. If a template part is missing, the
 * handler returns early and stays subscribed, so it tries again on the next event.
 */
using Teltera.SG.ProtocolReporter3.Controls.Common;
using Teltera.SG.ProtocolReporter3.Controls.Common.Converters;
using Teltera.SG.ProtocolReporter3.Controls.Common.Extensions;
using System.Windows.Controls.Ribbon;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Teltera.SG.ProtocolReporter3.Controls.Extensions
{
    public static class RibbonMenuEx
    {
        #region Hide Ribbon Quick Access Toolbar dependency property

        /// <summary>The HideQuickAccess property is a flag that can be used on <see cref="Ribbon"/> objects to hide the embedded Quick Access
        /// toolbar and menu. Then the window buttons will have the extra vertical space above them.</summary>
        public static readonly DependencyProperty HideQuickAccessProperty =
            DependencyProperty.RegisterAttached("HideQuickAccess", typeof(bool), typeof(RibbonMenuEx),
                                                new PropertyMetadata(false, HideQuickAccessChanged));

        /// <summary>Set the HideQuickAccess property</summary>
        [AttachedPropertyBrowsableForType(typeof(Ribbon))]
        public static void SetHideQuickAccess(this Ribbon ribbon, bool value)
        {
            ribbon.SetValue(HideQuickAccessProperty, value);
        }

        /// <summary>Get the HideQuickAccess property</summary>
        public static bool GetHideQuickAccess(this Ribbon ribbon)
        {
            return (bool)ribbon.GetValue(HideQuickAccessProperty);
        }

        /// <summary>
        /// Subscribes only on a false-to-true change, so setting true twice does not add the
        /// handler twice. Setting the value back to false neither unsubscribes nor restores
        /// anything.
        /// </summary>
        private static void HideQuickAccessChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var ribbon = sender as Ribbon;
            if (ribbon == null) return;

            var newValue = e.NewValue as bool?;
            var oldValue = e.OldValue as bool?;

            if ((newValue != null) && newValue.Value)
            {
                if ((oldValue == null) || (false == oldValue.Value) )
                    ribbon.SizeChanged += Ribbon_HideQuickAccess;
            }
        }

        private static void Ribbon_HideQuickAccess(object sender, RoutedEventArgs e)
        {
            var ribbon = sender as Ribbon;
            if (ribbon == null) return;

            // windowButtonPlaceHolder is looked up by name in the Ribbon template; the whole
            // parent DockPanel of that part is collapsed, not just the placeholder.
            var windowButtonPlaceHolder = ribbon.Template.FindName("windowButtonPlaceHolder", ribbon) as ContentControl;
            if (windowButtonPlaceHolder == null) return;
            var dockPanel = windowButtonPlaceHolder.Parent as DockPanel;
            if (dockPanel == null) return;
            dockPanel.Visibility = System.Windows.Visibility.Collapsed;

            // Items are removed from the front until a single item is left; with four items, only
            // the fourth remains.
            while (ribbon.ContextMenu.Items.Count > 1)
                ribbon.ContextMenu.Items.RemoveAt(0);

            // Unsubscribing here makes this run on the first SizeChanged where the template part
            // is found, and not on later resizes.
            ribbon.SizeChanged -= Ribbon_HideQuickAccess;
        }

        #endregion

        #region RibbonApplicationMenu AuxiliaryPaneMaxWidth attached property

        /// <summary>This dependency property allows you to change the maximum width of the auxilary panel
        /// in <see cref="RibbonApplicationMenu"/> objects.</summary>
        public static readonly DependencyProperty AuxiliaryPaneMaxWidthProperty =
            DependencyProperty.RegisterAttached("AuxiliaryPaneMaxWidth", typeof(double), typeof(RibbonMenuEx),
                                                new PropertyMetadata(double.NaN, AuxiliaryPaneMaxWidthChanged));

        /// <summary>Set the AuxiliaryPaneMaxWidth property</summary>
        [AttachedPropertyBrowsableForType(typeof(RibbonApplicationMenu))]
        public static void SetAuxiliaryPaneMaxWidth(this RibbonApplicationMenu menu, double value)
        {
            menu.SetValue(AuxiliaryPaneMaxWidthProperty, value);
        }

        /// <summary>Get the AuxiliaryPaneMaxWidth property</summary>
        public static double GetAuxiliaryPaneMaxWidth(this RibbonApplicationMenu menu)
        {
            return (double)menu.GetValue(AuxiliaryPaneMaxWidthProperty);
        }

        /// <summary>
        /// Any value change subscribes the Loaded handler, with no comparison of old and new
        /// values. The handler reads the property's current value when it runs, not the value from
        /// this change.
        /// </summary>
        private static void AuxiliaryPaneMaxWidthChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var menu = sender as RibbonApplicationMenu;
            if (menu == null) return;

            menu.Loaded += RibbonApplicationMenu_AuxiliaryPanelMaxWidth;
        }

        private static void RibbonApplicationMenu_AuxiliaryPanelMaxWidth(object sender, RoutedEventArgs e)
        {
            var menu = sender as RibbonApplicationMenu;
            if (menu == null) return;

            if (menu.Template != null)
            {
                var mainPaneBorder = menu.Template.FindName("MainPaneBorder", menu) as Border;
                if (mainPaneBorder != null)
                {
                    var parentPanel = mainPaneBorder.Parent as Grid;
                    if (parentPanel == null) return;

                    // The third column (index 2) of the Grid containing MainPaneBorder gets the
                    // current property value as its MaxWidth, so that grid must have at least
                    // three columns.
                    parentPanel.ColumnDefinitions[2].MaxWidth
                        = GetAuxiliaryPaneMaxWidth(menu);
                    menu.Loaded -= RibbonApplicationMenu_AuxiliaryPanelMaxWidth;
                }
            }
        }

        #endregion

        #region Ribbon ShowMinimizeButton attached property

        /// <summary>This dependency property allows you to allow the Minimize button to remain enabled when the ribbon has
        /// been minimized into a drop down menu.</summary>
        public static readonly DependencyProperty ShowMinimizeButtonProperty =
            DependencyProperty.RegisterAttached("ShowMinimizeButton", typeof(bool), typeof(RibbonMenuEx),
                                                new PropertyMetadata(false, ShowMinimizeButtonChanged));

        /// <summary>Set the ShowMinimizeButton property</summary>
        [AttachedPropertyBrowsableForType(typeof(Ribbon))]
        public static void SetShowMinimizeButton(this Ribbon ribbon, bool value)
        {
            ribbon.SetValue(ShowMinimizeButtonProperty, value);
        }

        /// <summary>Get the ShowMinimizeButton property</summary>
        public static bool GetShowMinimizeButton(this Ribbon ribbon)
        {
            return (bool)ribbon.GetValue(ShowMinimizeButtonProperty);
        }

        /// <summary>
        /// Same false-to-true guard as for HideQuickAccess, but here the handler subscribes to
        /// Loaded.
        /// </summary>
        private static void ShowMinimizeButtonChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var ribbon = sender as Ribbon;
            if (ribbon == null) return;

            var newValue = e.NewValue as bool?;
            var oldValue = e.OldValue as bool?;

            if ((newValue != null) && newValue.Value)
            {
                if ((oldValue == null) || (false == oldValue.Value))
                    ribbon.Loaded += Ribbon_ShowMinimizeButton;
            }
        }

        private static void Ribbon_ShowMinimizeButton(object sender, RoutedEventArgs e)
        {
            var ribbon = sender as Ribbon;
            if (ribbon == null) return;

            // The first Grid returned by FindChildrenOfType for the ribbon is treated as the
            // header panel.
            var headerPanel = ribbon.FindChildrenOfType<Grid>().FirstOrDefault();
            if (headerPanel == null) return;

            // An Auto-width column is appended, so the header grid gains one column; the loop
            // below widens existing multi-column children to cover it.
            var extraColumn = new ColumnDefinition() { Width = GridLength.Auto };
            headerPanel.ColumnDefinitions.Add(extraColumn);

            // A new ControlsStylesheet instance supplies the two button styles, looked up by key;
            // a missing key leaves the Style null.
            var dictionary = new ControlsStylesheet();

            var minimizeButton = new Button()
            {
                Style = dictionary["MinimizeRibbonButton"] as Style
            };
            minimizeButton.SetValue(Grid.RowProperty, 1);
            // Both buttons share row 1, column 4; because their Visibility bindings are opposite,
            // only one of them is shown at a time.
            minimizeButton.SetValue(Grid.ColumnProperty, 4);
            minimizeButton.Command = System.Windows.Controls.Ribbon.RibbonCommands.MinimizeRibbonCommand;
            // The minimize button is visible while IsMinimized is false and collapsed while it is
            // true.
            BindingOperations.SetBinding(minimizeButton, UIElement.VisibilityProperty, new Binding()
            {
                Source = ribbon,
                Path = new PropertyPath("IsMinimized"),
                Mode = BindingMode.OneWay,
                Converter = new CustomizableBooleanToInvisiblityConverter()
                {
                    TrueValue = System.Windows.Visibility.Collapsed,
                    FalseValue = System.Windows.Visibility.Visible
                }
            });
            headerPanel.Children.Add(minimizeButton);

            var maximizeButton = new Button()
            {
                Style = dictionary["MaximizeRibbonButton"] as Style
            };
            maximizeButton.SetValue(Grid.RowProperty, 1);
            maximizeButton.SetValue(Grid.ColumnProperty, 4);
            maximizeButton.Command = System.Windows.Controls.Ribbon.RibbonCommands.MaximizeRibbonCommand;
            // The maximize button is the mirror image: it is visible only while the ribbon is
            // minimized.
            BindingOperations.SetBinding(maximizeButton, UIElement.VisibilityProperty, new Binding()
            {
                Source = ribbon,
                Path = new PropertyPath("IsMinimized"),
                Mode = BindingMode.OneWay,
                Converter = new CustomizableBooleanToInvisiblityConverter()
                {
                    TrueValue = System.Windows.Visibility.Visible,
                    FalseValue = System.Windows.Visibility.Collapsed
                }
            });
            headerPanel.Children.Add(maximizeButton);

            foreach (FrameworkElement child in headerPanel.Children)
            {
                // Example: a child spanning 3 columns gets a span of 4. Children with the default
                // span of 1 are left alone, including the two new buttons.
                var columnSpan = child.GetValue(Grid.ColumnSpanProperty) as int?;
                if ((columnSpan != null) && (columnSpan.Value != 1))
                    child.SetValue(Grid.ColumnSpanProperty, columnSpan.Value + 1);
            }

            // Unsubscribing stops later Loaded events from adding a second pair of buttons and
            // another column.
            ribbon.Loaded -= Ribbon_ShowMinimizeButton;
        }

        #endregion
    }
}
