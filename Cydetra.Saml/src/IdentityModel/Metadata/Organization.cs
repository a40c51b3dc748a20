namespace Cydetra.IdentityModel.Metadata
{
    /// <summary>
    /// The organization an entity's metadata names: its names, display names and URLs, each by
    /// language.
    /// </summary>
    public class Organization
    {
        public LocalizedEntryCollection<LocalizedName> Names { get; } = new LocalizedEntryCollection<LocalizedName>();
        public LocalizedEntryCollection<LocalizedName> DisplayNames { get; } = new LocalizedEntryCollection<LocalizedName>();
        public LocalizedEntryCollection<LocalizedUri> Urls { get; } = new LocalizedEntryCollection<LocalizedUri>();
    }
}
