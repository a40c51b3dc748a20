/*
 * Code-behind for the detection view: it loads its XAML and calls Loaded on any StateViewModel
 * assigned as its DataContext.
 */
using System.Windows.Controls;
using System.Windows;

namespace AdminUI.Installer.UI.Views.Detect
{
    public partial class DetectUC : UserControl
    {
        public DetectUC()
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
