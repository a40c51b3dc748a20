using System.Windows.Controls;

namespace AdminUI.Installer.UI.Views.ModifyComplete
{
    /// <summary>
    /// Interaction logic for ModifyCompleteUC.xaml
    /// </summary>
    public partial class ModifyCompleteUC : UserControl
    {
        public ModifyCompleteUC()
        {
            InitializeComponent();
        }
    }
}
