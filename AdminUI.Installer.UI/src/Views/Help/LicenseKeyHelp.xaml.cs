using System.Windows.Controls;

namespace AdminUI.Installer.UI.Views.Help
{
    /// <summary>
    /// Interaction logic for LicenseKeyHelp.xaml
    /// </summary>
    public partial class LicenseKeyHelp : UserControl
    {
        /// <summary>
        /// Help panel for the licence key page; it has no code-behind logic.
        /// </summary>
        public LicenseKeyHelp()
        {
            InitializeComponent();
        }
    }
}
