/*
 * Code-behind for the error view that only loads its XAML.
 */
using System.Windows.Controls;

namespace AdminUI.Installer.UI.Views.Error
{
    public partial class ErrorUC : UserControl
    {
        public ErrorUC()
        {
            InitializeComponent();
        }
    }
}
