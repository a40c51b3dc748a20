using System.Windows.Controls;

// ReSharper disable once CheckNamespace

namespace AdminUI.Installer.UI.Views.LicenseKey
{
    /// <summary>
    /// Interaction logic for LicenseKeyUC.xaml
    /// </summary>
    public partial class LicenseKeyUC : UserControl
    {
        public LicenseKeyUC()
        {
            // The code-behind only loads the XAML and never calls the view model's Loaded.
            InitializeComponent();
        }
    }
}
