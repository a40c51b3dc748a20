/*
 * Code-behind for the installing view: each time its DataContext changes to a StateViewModel, it
 * calls that view model's Loaded.
 */
using System.Windows;
using System.Windows.Controls;

// ReSharper disable once CheckNamespace

namespace AdminUI.Installer.UI.Views.Installing
{
    /// <summary>
    /// Interaction logic for InstallingUC.xaml
    /// </summary>
    public partial class InstallingUC : UserControl
    {
        public InstallingUC()
        {
            InitializeComponent();
            
            DataContextChanged += OnDataContextChanged;
        }

        /// <summary>
        /// The null-conditional call skips Loaded when the new context is null or is not a
        /// StateViewModel.
        /// </summary>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            (DataContext as StateViewModel)?.Loaded();
        }
    }
}
