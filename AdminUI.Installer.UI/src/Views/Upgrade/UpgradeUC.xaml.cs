using System.Windows;
using System.Windows.Controls;

namespace AdminUI.Installer.UI.Views.Upgrade
{
    /// <summary>
    /// Interaction logic for UpgradeUC.xaml
    /// </summary>
    public partial class UpgradeUC : UserControl
    {
        public UpgradeUC()
        {
            InitializeComponent();
            DataContextChanged += OnDataContextChanged;
        }

        /// <summary>
        /// Each new data context runs Loaded on it; null or other types are ignored.
        /// </summary>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            (DataContext as StateViewModel)?.Loaded();
        }
    }
}
