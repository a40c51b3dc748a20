namespace AdminUI.Installer.UI.Migrations
{
    using System;
    using System.Threading.Tasks;
    using Views;

    /// <summary>
    /// Runs one action and announces its state and outcome, so a view can show its progress.
    /// </summary>
    public class ObservableAction : BindableViewModel
    {
        private readonly Func<Task<ActionResult>> action;
        private ActionState state = ActionState.NotStarted;
        private string outcome;

        public ObservableAction(Func<Task<ActionResult>> action, string title)
        {
            this.action = action ?? throw new ArgumentNullException(nameof(action));
            this.Title = title ?? throw new ArgumentNullException(nameof(title));
        }

        public string Title { get; }

        public ActionState State
        {
            get => this.state;
            private set => this.SetProperty(ref this.state, value);
        }

        public string Outcome
        {
            get => this.outcome;
            private set => this.SetProperty(ref this.outcome, value);
        }

        /// <summary>
        /// A successful or skipped result completes the action; a failed result or an exception
        /// fails it, with the message as its outcome.
        /// </summary>
        public async Task Start()
        {
            this.State = ActionState.Running;
            try
            {
                var result = await this.action();
                this.Outcome = result.Outcome;
                this.State = result.Successful ? ActionState.Complete : ActionState.Failed;
            }
            catch (Exception e)
            {
                this.Outcome = e.Message;
                this.State = ActionState.Failed;
            }
        }
    }
}
