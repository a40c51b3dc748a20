namespace AdminUI.Installer.UI.Migrations
{
    /// <summary>
    /// The outcome of one installer action: succeeded, skipped (which also counts as succeeded)
    /// or failed, with the text to show.
    /// </summary>
    public class ActionResult
    {
        private ActionResult(bool successful, bool skipped, string outcome)
        {
            this.Successful = successful;
            this.Skipped = skipped;
            this.Outcome = outcome;
        }

        public bool Successful { get; }

        public bool Skipped { get; }

        public string Outcome { get; }

        public static ActionResult Success(string outcome) => new ActionResult(true, false, outcome);

        public static ActionResult Skip(string outcome) => new ActionResult(true, true, outcome);

        public static ActionResult Failure(string outcome) => new ActionResult(false, false, outcome);
    }
}
