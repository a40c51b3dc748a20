namespace AdminUI.Installer.UI.States
{
    /// <summary>
    /// The site name and URLs step.
    /// </summary>
    public interface IIISSetup : IState
    {
        string UIWebsiteName { get; set; }

        string AuthorityUrl { get; set; }

        string UiUrl { get; set; }

        bool Valid();
    }
}
