/*
 * Code-behind for the IIS setup view: it loads its XAML and, whenever the DataContext changes,
 * calls Loaded on the new context if it is a StateViewModel.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace AdminUI.Installer.UI.Views.IISSetup
{
    /// <summary>
    /// Interaction logic for IISSetupUC.xaml
    /// </summary>
    public partial class IISSetupUC : UserControl
    {
        public IISSetupUC()
        {
            InitializeComponent();
            DataContextChanged += OnDataContextChanged;
        }

        void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            (DataContext as StateViewModel)?.Loaded();
        }
    }
}
