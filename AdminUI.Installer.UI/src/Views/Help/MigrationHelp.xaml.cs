using System.Windows.Controls;

namespace AdminUI.Installer.UI.Views.Help
{
    /// <summary>
    /// Interaction logic for MigrationHelp.xaml
    /// </summary>
    public partial class MigrationHelp : UserControl
    {
        /// <summary>
        /// Help panel for the migration page; it has no code-behind logic.
        /// </summary>
        public MigrationHelp()
        {
            InitializeComponent();
        }
    }
}
