/*
 * Base class for the installer's wizard states, each exposing a view model and a fixed set of user
 * actions. Moving forward asks the state factory for an instance of the requested state type and
 * hands it to the wizard navigation, while moving back simply tells navigation to step back. Every
 * action method throws NotImplementedException unless a derived state overrides it, so each state
 * supports only the actions it overrides.
 */
using AdminUI.Installer.UI.Services;
using AdminUI.Installer.UI.Views;
using System;

namespace AdminUI.Installer.UI.States
{
    public abstract class State : IState
    {
        private readonly IShellService shellService;
        private readonly IStateFactory stateFactory;

        private IWizardNavigation navigation;

        /// <summary>
        /// Each concrete state supplies the view model the wizard shows for it.
        /// </summary>
        public abstract StateViewModel ViewModel { get; }

        /// <summary>
        /// All three dependencies are required; a null throws ArgumentNullException before the
        /// state can be used.
        /// </summary>
        protected State(IWizardNavigation wizardNavigation, IShellService shellService, IStateFactory stateFactory)
        {
            this.shellService = shellService ?? throw new ArgumentNullException(nameof(shellService));
            this.stateFactory = stateFactory ?? throw new ArgumentNullException(nameof(stateFactory));
            this.navigation = wizardNavigation ?? throw new ArgumentNullException(nameof(wizardNavigation));
        }

        /// <summary>
        /// The factory, not the caller, builds the next state, so a subclass names only its type,
        /// and navigation then receives that instance.
        /// </summary>
        public void SetNextState<TState>() where TState : class, IState
        {
            navigation.NextState(stateFactory.GetState<TState>());
        }

        public void SetPreviousState()
        {
            navigation.PreviousState();
        }

        /// <summary>
        /// The base implementation rejects the action; a derived state overrides only the actions
        /// its page offers, and calling any other action throws NotImplementedException.
        /// </summary>
        public virtual void Cancel()
        {
            throw new NotImplementedException();
        }

        public virtual void Exit()
        {
            throw new NotImplementedException();
        }

        public virtual void Install()
        {
            throw new NotImplementedException();
        }

        public virtual void Next()
        {
            throw new NotImplementedException();
        }

        public virtual void Back()
        {
            throw new NotImplementedException();
        }

        public virtual void RunMigrations()
        {
            throw new NotImplementedException();
        }

        public virtual void SkipMigrations()
        {
            throw new NotImplementedException();
        }

        public virtual void Modify()
        {
            throw new NotImplementedException();
        }

        public virtual void Upgrade()
        {
            throw new NotImplementedException();
        }
    }
}
