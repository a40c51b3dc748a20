/*
 * Code-behind for the auditing view that only loads its XAML layout.
 */
using System.Windows.Controls;

namespace AdminUI.Installer.UI.Views.Auditing
{
    public partial class AuditingUC : UserControl
    {
        public AuditingUC()
        {
            InitializeComponent();
        }
    }
}
