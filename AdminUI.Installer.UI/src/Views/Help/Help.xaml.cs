using System.Windows.Controls;

namespace AdminUI.Installer.UI.Views.Help
{
    /// <summary>
    /// Interaction logic for Help.xaml
    /// </summary>
    public partial class Help : UserControl
    {
        /// <summary>
        /// General help panel; it has no code-behind logic beyond initialisation.
        /// </summary>
        public Help()
        {
            InitializeComponent();
        }
    }
}
