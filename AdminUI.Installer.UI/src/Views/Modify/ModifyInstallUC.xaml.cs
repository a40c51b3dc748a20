/*
 * Calls Loaded on any StateViewModel assigned as DataContext, so package discovery in
 * ModifyInstallViewModel runs on each assignment; DataContext values of other types are ignored.
 */
using System.Windows;
using System.Windows.Controls;

namespace AdminUI.Installer.UI.Views.Modify
{
    public partial class ModifyInstallUC : UserControl
    {
        public ModifyInstallUC()
        {
            InitializeComponent();

            DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DataContext is StateViewModel viewModel)
            {
                viewModel.Loaded();
            }
        }
    }
}
