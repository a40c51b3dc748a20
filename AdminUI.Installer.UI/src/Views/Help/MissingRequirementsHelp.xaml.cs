/*
 * Code-behind for a help control, with no logic beyond loading its XAML in the constructor.
 */
using System.Windows.Controls;

namespace AdminUI.Installer.UI.Views.Help
{
    /// <summary>
    /// Interaction logic for MissingRequirementsHelp.xaml
    /// </summary>
    public partial class MissingRequirementsHelp : UserControl
    {
        public MissingRequirementsHelp()
        {
            InitializeComponent();
        }
    }
}
