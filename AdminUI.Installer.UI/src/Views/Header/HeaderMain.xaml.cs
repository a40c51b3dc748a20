/*
 * Header control that resolves its HeaderMainViewModel from the application's static container
 * when constructed and sets it as its own DataContext.
 */
using System.Windows.Controls;
using static AdminUI.Installer.UI.App;

namespace AdminUI.Installer.UI.Views.Header
{
    /// <summary>
    /// Interaction logic for HeaderMain.xaml
    /// </summary>
    public partial class HeaderMain : UserControl
    {
        public HeaderMain()
        {
            InitializeComponent();
            DataContext = container.GetInstance<HeaderMainViewModel>();
        }
    }
}
