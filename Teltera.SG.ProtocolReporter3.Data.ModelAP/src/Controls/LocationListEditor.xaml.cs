/*
 * The locations of an entry (ItemsSource, bound to its Locations list), each shown with its fields
 * and its coordinates in a GeocoordinateEditor. Add appends an empty location with empty
 * coordinates; Remove takes out the location of its row.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP.Controls
{
    /// <summary>
    /// Interaction logic for LocationListEditor.xaml
    /// </summary>
    public partial class LocationListEditor : UserControl
    {
        public ObservableCollection<PR3Location> ItemsSource
        {
            get { return (ObservableCollection<PR3Location>)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register(nameof(ItemsSource), typeof(ObservableCollection<PR3Location>), typeof(LocationListEditor),
                new PropertyMetadata(null));

        public LocationListEditor()
        {
            InitializeComponent();
        }

        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            if (ItemsSource is not null)
            {
                ItemsSource.Add(new PR3Location());
            }
        }

        private void RemoveButton_Click(object sender, RoutedEventArgs e)
        {
            if (ItemsSource is not null && ((FrameworkElement)sender).DataContext is PR3Location location)
            {
                ItemsSource.Remove(location);
            }
        }
    }
}
