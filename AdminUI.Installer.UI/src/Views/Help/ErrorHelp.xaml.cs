using System.Windows.Controls;

namespace AdminUI.Installer.UI.Views.Help
{
    /// <summary>
    /// Interaction logic for ErrorHelp.xaml
    /// </summary>
    public partial class ErrorHelp : UserControl
    {
        /// <summary>
        /// Help panel for the error page; it has no code-behind logic.
        /// </summary>
        public ErrorHelp()
        {
            InitializeComponent();
        }
    }
}
