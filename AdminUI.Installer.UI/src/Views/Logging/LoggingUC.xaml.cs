/*
 * Code-behind that only loads the logging view's XAML.
 */
using System.Windows.Controls;

namespace AdminUI.Installer.UI.Views.Logging
{
    public partial class LoggingUC : UserControl
    {
        public LoggingUC()
        {
            InitializeComponent();
        }
    }
}
