/*
 * Lets a panel placed in a Grid cell switch between docked and undocked from a button, and resizes
 * its own column (VerticalPanel) or row (HorizontalPanel) in the parent Grid. Docking saves the
 * current width or height in rememberedSize and sets that definition to Auto. Undocking writes the
 * saved size back. The grid is left alone when the parent is not a Grid or when the attached
 * column or row index has no matching definition.
 */
using System.Windows;
using System.Windows.Controls;

namespace Teltera.SG.ProtocolReporter3.Controls.Common
{
    public partial class GridDock : HeaderedContentControl
    {
        public static DependencyProperty DockModeProperty = DependencyProperty.Register("DockMode", typeof(GridDockMode), typeof(GridDock), new PropertyMetadata(GridDockMode.VerticalPanel));
        /// <summary>
        /// Binds two-way by default, so a binding on IsDocked gets the state that the button
        /// toggles.
        /// </summary>
        public static DependencyProperty IsDockedProperty = DependencyProperty.Register("IsDocked", typeof(bool), typeof(GridDock), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Holds the width or height from before docking. It stays Auto until the first dock, so
        /// undocking before any dock restores Auto.
        /// </summary>
        private GridLength rememberedSize = GridLength.Auto;

        public enum GridDockMode
        {
            VerticalPanel,
            HorizontalPanel
        }

        public GridDockMode DockMode
        {
            get { return (GridDockMode)this.GetValue(DockModeProperty); }
            set { this.SetValue(DockModeProperty, value); }
        }

        public bool IsDocked
        {
            get { return (bool)this.GetValue(IsDockedProperty); }
            set { this.SetValue(IsDockedProperty, value); }
        }

        public GridDock()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The size must be saved before the toggle and restored after it. Going from false to true
        /// saves the size; going from true to false restores it. Example: a column of 2* becomes
        /// Auto when docked and 2* again when undocked.
        /// </summary>
        private void DockButton_Click(object sender, RoutedEventArgs e)
        {
            if (!this.IsDocked)
            {
                RememberGridRowOrColumnSize();                
            }

            this.IsDocked = !this.IsDocked;

            if (!this.IsDocked)
            {
                ResetGridRowOrColumnSize();
            }
        }

        /// <summary>
        /// Uses Grid.Column for VerticalPanel and Grid.Row for HorizontalPanel. The Count check
        /// skips the work when the attached index is out of range.
        /// </summary>
        private void RememberGridRowOrColumnSize()
        {
            var parentGrid = this.Parent as Grid;

            if(parentGrid == null)
            {
                return;
            }

            if(this.DockMode == GridDockMode.VerticalPanel)
            {
                var columnIndex = Grid.GetColumn(this);

                if (parentGrid.ColumnDefinitions.Count > columnIndex)
                {
                    this.rememberedSize = parentGrid.ColumnDefinitions[columnIndex].Width;
                    parentGrid.ColumnDefinitions[columnIndex].Width = GridLength.Auto;
                }
            }
            else if(this.DockMode == GridDockMode.HorizontalPanel)
            {
                var rowIndex = Grid.GetRow(this);

                if (parentGrid.RowDefinitions.Count > rowIndex)
                {
                    this.rememberedSize = parentGrid.RowDefinitions[rowIndex].Height;
                    parentGrid.RowDefinitions[rowIndex].Height = GridLength.Auto;
                }
            }
        }

        /// <summary>
        /// Mirrors RememberGridRowOrColumnSize with the same guards, but writes rememberedSize back
        /// instead of reading it.
        /// </summary>
        private void ResetGridRowOrColumnSize()
        {
            var parentGrid = this.Parent as Grid;

            if (parentGrid == null)
            {
                return;
            }

            if (this.DockMode == GridDockMode.VerticalPanel)
            {
                var columnIndex = Grid.GetColumn(this);

                if (parentGrid.ColumnDefinitions.Count > columnIndex)
                {
                    parentGrid.ColumnDefinitions[columnIndex].Width = this.rememberedSize;
                }
            }
            else if (this.DockMode == GridDockMode.HorizontalPanel)
            {
                var rowIndex = Grid.GetRow(this);

                if (parentGrid.RowDefinitions.Count > rowIndex)
                {
                    parentGrid.RowDefinitions[rowIndex].Height = this.rememberedSize;
                }
            }
        }
    }
}
