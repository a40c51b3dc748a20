/*
 * Runs the installer wizard as a stack of states. NextState pushes a state, PreviousState pops
 * one, and the top of the stack is the current screen. Each button action, such as Next, Back,
 * Install or Cancel, is forwarded to that top state, which decides where to go. After every push
 * or pop the view model association is dropped and NotifyStateChange is raised on the UI thread so
 * the view can rebind. A bootstrapper error pushes the IError state.
 */
using AdminUI.Installer.UI.Services;
using AdminUI.Installer.UI.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace AdminUI.Installer.UI.States
{
    public class InstallerWizard : IWizardNavigation, IWizardFunctions
    {
        private readonly IStateFactory stateFactory;
        private readonly IDispatcher dispatcher;
        private readonly IShellService shellService;
        public event EventHandler NotifyStateChange;

        public InstallerWizard(IStateFactory stateFactory, IDispatcher dispatcher, IShellService shellService)
        {
            this.stateFactory = stateFactory ?? throw new ArgumentNullException(nameof(stateFactory));
            this.dispatcher = dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));
            this.shellService = shellService ?? throw new ArgumentNullException(nameof(shellService));

            ViewModel = new InstallerWizardViewModel(this, dispatcher);

            shellService.BootstrapperErrorOccured += BootstrapperErrorOccured;
        }

        private void BootstrapperErrorOccured(object sender, EventArgs e)
        {
            NextState(stateFactory.GetState<IError>());
        }

        public InstallerWizardViewModel ViewModel { get; }
        /// <summary>
        /// On every read, copies the wizard's ModifyMode onto the current view model when it
        /// implements IModifyViewModel. A view read after ModifyMode changes therefore sees the new
        /// value.
        /// </summary>
        public AdminUI.Installer.UI.Views.StateViewModel CurrentStateViewModel
        {
            get
            {
                if (CurrentState?.ViewModel is IModifyViewModel modifyViewModel)
                {
                    modifyViewModel.InModifyMode = ModifyMode;
                }
                return CurrentState?.ViewModel;
            }
        }
        /// <summary>
        /// This is null until the first state is pushed, so the forwarding methods below have no
        /// state to call before StartInstall.
        /// </summary>
        public IState CurrentState { get => states.Any() ? states.Peek() : null; }
        public bool ModifyMode { get; set; }

        Stack<IState> states = new Stack<IState>();

        public void NextState(IState state)
        {
            // An error screen is terminal: while IError is on top, every push is ignored,
            // including a second error.
            if (!(CurrentState is IError))
            {
                ViewModel.RemoveStateViewModelAssociation();

                states.Push(state);

                RaiseNotifyStateChange();
            }
        }

        public void PreviousState()
        {
            ViewModel.RemoveStateViewModelAssociation();

            // Needs at least one state on the stack, because Stack.Pop throws
            // InvalidOperationException when the stack is empty.
            states.Pop();

            RaiseNotifyStateChange();
        }

        /// <summary>
        /// Stack.ToArray lists items from top to bottom. History[0] is therefore the current state,
        /// and the last item is the first state pushed.
        /// </summary>
        public ReadOnlyCollection<IState> History => new ReadOnlyCollection<IState>(states.ToArray());

        public void Cancel()
        {
            CurrentState.Cancel();
        }

        public void Exit()
        {
            CurrentState.Exit();
        }

        public void Install()
        {
            CurrentState.Install();
        }

        public void Next()
        {
            CurrentState.Next();
        }

        public void Back()
        {
            CurrentState.Back();
        }

        public void RunMigrations()
        {
            CurrentState.RunMigrations();
        }

        public void SkipMigrations()
        {
            CurrentState.SkipMigrations();
        }

        public void Modify()
        {
            CurrentState.Modify();
        }

        public void Upgrade()
        {
            CurrentState.Upgrade();
        }

        private void RaiseNotifyStateChange()
        {
            dispatcher.ToUIThread(() => NotifyStateChange?.Invoke(this, EventArgs.Empty));
        }

        public void StartInstall()
        {
            NextState(stateFactory.GetState<IDetect>());
        }
    }
}
