/*
 * Code-behind for the requirements-check view: it loads its XAML and, each time the DataContext
 * changes, calls Loaded on the new context when that context is a StateViewModel.
 */
using System.Windows;
using System.Windows.Controls;

namespace AdminUI.Installer.UI.Views.CheckSystemRequirements
{
    public partial class CheckSystemRequirementsUC : UserControl
    {
        public CheckSystemRequirementsUC()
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
