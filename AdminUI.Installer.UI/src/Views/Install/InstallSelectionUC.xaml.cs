/*
 * Code-behind for the install-selection view: it calls the bound view model's Loaded once WPF
 * loads the control, and it subscribes a handler to DataContextChanged.
 */
using System.Windows;
using System.Windows.Controls;

// ReSharper disable once CheckNamespace

namespace AdminUI.Installer.UI.Views.Install
{
    public partial class InstallSelectionUC : UserControl
    {
        public InstallSelectionUC()
        {
            InitializeComponent();

            // Here Loaded is tied to the control's Loaded event each time WPF raises it, not to
            // the DataContext being set.
            Loaded += (sender, args) => (DataContext as StateViewModel).Loaded();

            DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }
    }
}
