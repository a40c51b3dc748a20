namespace Cydetra.IdentityModel.Metadata
{
    /// <summary>
    /// Adds service-provider-only data. Both flags default to false, and assertion consumer
    /// services are keyed by their index.
    /// </summary>
    public class ServiceProviderSingleSignOnDescriptor : SingleSignOnDescriptor
    {
        public bool AuthenticationRequestsSigned { get; set; }
        public bool WantAssertionsSigned { get; set; }
        public IndexedCollectionWithDefault<IndexedEndpoint> AssertionConsumerServices { get; } = new IndexedCollectionWithDefault<IndexedEndpoint>();
    }
}
