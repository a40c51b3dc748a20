/*
 * Code-behind for the migrations view: when a StateViewModel becomes its DataContext it calls
 * Loaded, which for MigrationsViewModel starts the migrations.
 */
using System.Windows;
using System.Windows.Controls;

namespace AdminUI.Installer.UI.Views.Migrations
{
    /// <summary>
    /// Interaction logic for MigrationsUC.xaml
    /// </summary>
    public partial class MigrationsUC : UserControl
    {
        public MigrationsUC()
        {
            InitializeComponent();

            DataContextChanged += OnDataContextChanged;
        }

        /// <summary>
        /// This runs on every DataContext change, so binding a view model again calls its Loaded
        /// again.
        /// </summary>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            (DataContext as StateViewModel)?.Loaded();
        }
    }
}
