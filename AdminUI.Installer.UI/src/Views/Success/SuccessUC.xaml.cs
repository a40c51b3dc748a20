using System.Windows.Controls;

namespace AdminUI.Installer.UI.Views.Success
{
    /// <summary>
    /// Interaction logic for SuccessUC.xaml
    /// </summary>
    public partial class SuccessUC : UserControl
    {
        public SuccessUC()
        {
            InitializeComponent();
        }
    }
}
