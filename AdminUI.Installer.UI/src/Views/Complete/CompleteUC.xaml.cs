/*
 * Code-behind for the completion view: it loads its XAML and calls Loaded on any StateViewModel
 * set as its DataContext.
 */
using System.Windows;
using System.Windows.Controls;

namespace AdminUI.Installer.UI.Views.Complete
{
    public partial class CompleteUC : UserControl
    {
        public CompleteUC()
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
