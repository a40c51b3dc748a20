/*
 * Runs the IIS, .NET Core and .NET Framework prerequisite checks in parallel. It then routes the
 * wizard to install selection when all of them pass, or to the missing-requirements step when any
 * fails.
 */
using System;
using System.Threading.Tasks;
using AdminUI.Installer.UI.Services;
using System.Linq;
using AdminUI.Installer.UI.Views;
using AdminUI.Installer.UI.Views.CheckSystemRequirements;
using System.Collections.Generic;

namespace AdminUI.Installer.UI.States
{
    public class CheckSystemRequirements : State, ICheckSystemRequirements
    {
        private readonly IPrerequisitesChecker prerequisitesChecker;

        public CheckSystemRequirements(IWizardNavigation wizardNavigation, IShellService shellService, IPrerequisitesChecker prerequisitesChecker, IStateFactory stateFactory)
            : base(wizardNavigation, shellService, stateFactory)
        {
            this.prerequisitesChecker = prerequisitesChecker ?? throw new ArgumentNullException(nameof(prerequisitesChecker));
        }

        /// <summary>
        /// A new view model is built on every read, unlike the steps that cache one.
        /// </summary>
        public override StateViewModel ViewModel => new CheckSystemRequirementsViewModel(this);

        public Task CheckRequisitesExist()
        {
            // Unwrap makes the returned task finish only after StateCheckingFinished has set the
            // next state; if a check throws, awaiting the combined result rethrows and no next
            // state is set.
            return Task.WhenAll(new List<Task<bool>>
            {
                Task.Run(() => prerequisitesChecker.HasIIS()),
                Task.Run(() => prerequisitesChecker.HasNetCore()),
                Task.Run(() => prerequisitesChecker.HasNetFramework())
            }).ContinueWith(StateCheckingFinished).Unwrap();
        }

        private async Task StateCheckingFinished(Task<bool[]> requisitesOutcome)
        {
            if ((await requisitesOutcome).All(x => x))
            {
                SetNextState<IInstallSelection>();
            }
            else
            {
                SetNextState<IMissingSystemRequirements>();
            }
        }
    }
}
