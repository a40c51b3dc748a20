/*
 * Code-behind for the missing-requirements view: each time its DataContext changes to a
 * StateViewModel, it calls Loaded, which runs the requirements check.
 */
using System.Windows;
using System.Windows.Controls;

namespace AdminUI.Installer.UI.Views.MissingSystemRequirements
{
    /// <summary>
    /// Interaction logic for MissingSystemRequirementsUC.xaml
    /// </summary>
    public partial class MissingSystemRequirementsUC : UserControl
    {
        public MissingSystemRequirementsUC()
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
