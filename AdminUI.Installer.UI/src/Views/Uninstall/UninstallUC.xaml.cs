using System.Windows;
using System.Windows.Controls;

namespace AdminUI.Installer.UI.Views.Uninstall
{
    /// <summary>
    /// Interaction logic for UninstallUC.xaml
    /// </summary>
    public partial class UninstallUC : UserControl
    {
        public UninstallUC()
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
