/*
 * License step. The accepted flag is stored on the bundle, and Next moves to the locations step
 * only once that flag is set; otherwise Next does nothing.
 */
using System;
using AdminUI.Installer.UI.Services;
using AdminUI.Installer.UI.Models;
using AdminUI.Installer.UI.Views;
using AdminUI.Installer.UI.Views.Eula;

namespace AdminUI.Installer.UI.States
{
    public class Eula : StepState, IEula
    {
        private readonly Bundle bundle;
        private EulaViewModel viewModel;

        public Eula(IWizardNavigation wizardNavigation, IShellService shellService, Bundle bundle, IStateFactory stateFactory, IPrintService printService, IFileService fileService)
             : base(wizardNavigation, shellService, stateFactory)
        {
            this.bundle = bundle ?? throw new ArgumentNullException(nameof(bundle));

            // The print and file services go to the view model only; this state does not keep
            // them.
            viewModel = new EulaViewModel(this, printService, fileService);
        }

        public override StateViewModel ViewModel => viewModel;

        public bool Accepted { get => bundle.AcceptedEula; set => bundle.AcceptedEula = value; }

        public override void Next()
        {
            if (Accepted)
            {
                SetNextState<ILocations>();
            }
        }
    }
}
