/*
 * Code-behind for the licence view. When its DataContext becomes an EulaViewModel, it hands over
 * EulaTextBox so the text can be loaded into it; other contexts are ignored.
 */
using System.Windows;
using System.Windows.Controls;

namespace AdminUI.Installer.UI.Views.Eula
{
    public partial class EulaUC : UserControl
    {
        public EulaUC()
        {
            InitializeComponent();
            DataContextChanged += OnDataContextChanged;
        }

        void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            (DataContext as EulaViewModel)?.Loaded(EulaTextBox);
        }
    }
}
