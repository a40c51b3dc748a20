using Microsoft.Extensions.DependencyInjection;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Stores;

namespace Cydetra.Saml.Validation;

/// <summary>
/// Fails startup when the SAML endpoint is not a path or no service provider store is registered.
/// </summary>
public class SamlStartupValidator : ISamlStartupValidator
{
    public Task Validate(IServiceProvider services)
    {
        if (services == null) throw new ArgumentNullException(nameof(services));

        var options = services.GetRequiredService<SamlIdpOptions>();
        // A null, blank or relative endpoint such as "saml" fails here, at startup, rather than on
        // the first request.
        if (string.IsNullOrWhiteSpace(options.SamlEndpoint) || !options.SamlEndpoint.StartsWith('/'))
        {
            throw new InvalidOperationException($"SamlEndpoint must be a path starting with '/', not '{options.SamlEndpoint}'");
        }

        // A scope lets a store that is registered as scoped be resolved, instead of resolving it
        // from the root provider.
        using var scope = services.CreateScope();
        if (scope.ServiceProvider.GetService<IServiceProviderStore>() == null)
        {
            throw new InvalidOperationException("No service provider store is registered: call AddInMemoryServiceProviders or AddServiceProviderStore");
        }

        return Task.CompletedTask;
    }
}
