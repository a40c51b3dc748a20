/*
 * Hosts the installer wizard in a centred window: it starts the install flow, binds the window to
 * the wizard's view model, and lets the shell service decide whether the window may close.
 */
using System.ComponentModel;
using AdminUI.Installer.UI.Services;
using AdminUI.Installer.UI.States;

namespace AdminUI.Install.UIApp
{
    public partial class MainWindow
    {
        private readonly IShellService shellService;

        public MainWindow(InstallerWizard installerWizard, IShellService shellService)
        {
            this.shellService = shellService;
            InitializeComponent();
            WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            // ViewModel is read only after StartInstall has run.
            installerWizard.StartInstall();
            DataContext = installerWizard.ViewModel;
            Closing += OnClosing;
        }

        private void OnClosing(object sender, CancelEventArgs e)
        {
            // The window stays open whenever Quit returns false.
            e.Cancel = !shellService.Quit(true);
        }
    }
}
