using System.Windows.Controls;

namespace AdminUI.Installer.UI.Views.Help
{
    /// <summary>
    /// Interaction logic for InstallHelp.xaml
    /// </summary>
    public partial class InstallHelp : UserControl
    {
        /// <summary>
        /// Help panel for the install page; it has no code-behind logic.
        /// </summary>
        public InstallHelp()
        {
            InitializeComponent();
        }
    }
}
