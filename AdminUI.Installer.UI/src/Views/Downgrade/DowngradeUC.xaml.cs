using System.Windows.Controls;

namespace AdminUI.Installer.UI.Views.Downgrade
{
    /// <summary>
    /// Interaction logic for DowngradeUC.xaml
    /// </summary>
    public partial class DowngradeUC : UserControl
    {
        /// <summary>
        /// Page shown when installing an older version is blocked; it has no code-behind logic.
        /// </summary>
        public DowngradeUC()
        {
            InitializeComponent();
        }
    }
}
