/*
 * Code-behind that only loads the locations view's XAML.
 */
using System.Windows.Controls;

namespace AdminUI.Installer.UI.Views.Locations
{
    public partial class LocationsUC : UserControl
    {
        public LocationsUC()
        {
            InitializeComponent();
        }
    }
}
