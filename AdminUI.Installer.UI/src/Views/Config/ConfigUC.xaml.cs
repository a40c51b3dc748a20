/*
 * Code-behind for the configuration view: it loads its XAML and, whenever the DataContext changes,
 * calls Loaded on the new context if it is a StateViewModel.
 */
using System.Windows;
using System.Windows.Controls;
using AdminUI.Installer.UI.Migrations;

namespace AdminUI.Installer.UI.Views.Config
{
    public partial class ConfigUC : UserControl
    {
        public ConfigUC()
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
