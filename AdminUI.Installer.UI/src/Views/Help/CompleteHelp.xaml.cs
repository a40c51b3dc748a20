using System.Windows.Controls;

namespace AdminUI.Installer.UI.Views.Help
{
    /// <summary>
    /// Interaction logic for CompleteHelp.xaml
    /// </summary>
    public partial class CompleteHelp : UserControl
    {
        /// <summary>
        /// Help panel for the completion page; it has no code-behind logic.
        /// </summary>
        public CompleteHelp()
        {
            InitializeComponent();
        }
    }
}
