/*
 * Makes dynamically loaded schemes resolvable through the options system under their own names.
 * For each scheme, LoadSchemes finds the options type for its handler in HandlerMap and then runs
 * three steps in order: an optional registered Action<TOptions> edits the scheme's options, every
 * IPostConfigureOptions<TOptions> runs with the scheme name, and the finished object is stored in
 * IOptionsMonitorCache<TOptions>. Caching comes last so that the cache holds the fully configured
 * object. A failure for one scheme is logged and collected, so the remaining schemes still load.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Cydetra.DynamicAuthenticationProviders.Configuration;
using Cydetra.DynamicAuthenticationProviders.Exceptions;
using Cydetra.DynamicAuthenticationProviders.Stores;
using System.Reflection;

namespace Cydetra.DynamicAuthenticationProviders.Services;

internal class DefaultOptionsMonitorCacheService : IOptionsMonitorService
{
    private readonly DynamicAuthenticationSchemeOptions options;
    private readonly IServiceProvider services;
    private readonly ILogger<IOptionsMonitorService> logger;

    public DefaultOptionsMonitorCacheService(IOptions<DynamicAuthenticationSchemeOptions> options, IServiceProvider services, ILogger<IOptionsMonitorService> logger)
    {
        this.options = options?.Value ?? throw new ArgumentNullException(nameof(options));
        this.services = services ?? throw new ArgumentNullException(nameof(services));
        this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public Task LoadSchemes(IEnumerable<DynamicAuthenticationScheme> schemes)
    {
        var failedSchemes = new List<DynamicAuthenticationScheme>();
        foreach (var scheme in schemes)
        {
            try
            {
                // For a handler with no mapping, the error is only logged and the scheme is not
                // added to failedSchemes.
                if (options.HandlerMap.TryGetValue(scheme.HandlerType, out var optionsType))
                {
                    AugmentOptions(scheme, optionsType);
                    PostConfigureOptions(scheme, optionsType);
                    AddSchemeOptions(scheme, optionsType);
                }
                else
                {
                    logger.LogError($"Unable to find mapping of options type for handler type {scheme.HandlerType.Name}. Skipping scheme type {scheme.Name}...");
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Error loading scheme {scheme} with exception {ex}", scheme.Name, ex.Message);
                failedSchemes.Add(scheme);
            }
        }

        // Only exceptions count as failures here; unmapped handlers and a missing cache service
        // (logged in AddSchemeOptions) do not.
        if (failedSchemes.Any())
        {
            throw new FailedToLoadAllSchemesException(failedSchemes);
        }

        return Task.CompletedTask;
    }

    private void AugmentOptions(DynamicAuthenticationScheme scheme, Type optionsType)
    {
        // For example, OpenIdConnectOptions leads to a request for Action<OpenIdConnectOptions>.
        // GetService yields a single registration, so at most one action runs.
        var optionsAction = typeof(Action<>).MakeGenericType(optionsType);
        var optionsAugmenter = services.GetService(optionsAction);
        if (optionsAugmenter != null)
        {
            dynamic dynamicAction = optionsAugmenter;
            // Casting Options to dynamic makes the binder match its runtime type against the
            // action's parameter. A mismatch throws at run time and is caught in LoadSchemes.
            dynamicAction.Invoke((dynamic)scheme.Options);
        }
    }

    private void PostConfigureOptions(DynamicAuthenticationScheme scheme, Type optionsType)
    {
        var postConfigureOptions = typeof(IPostConfigureOptions<>).MakeGenericType(optionsType);
        var configurators = services.GetServices(postConfigureOptions);
        if (configurators != null)
        {
            // Calling through MethodInfo means an exception thrown inside a configurator arrives
            // wrapped in TargetInvocationException.
            var method = postConfigureOptions.GetMethod("PostConfigure");
            foreach (var configurator in configurators)
            {
                method.Invoke(configurator, new object[] { scheme.Name, scheme.Options });
            }
        }
    }

    private void AddSchemeOptions(DynamicAuthenticationScheme scheme, Type optionsType)
    {
        var optionsCache = typeof(IOptionsMonitorCache<>).MakeGenericType(optionsType);
        var cachedOptions = services.GetService(optionsCache);
        if (cachedOptions == null)
        {
            logger.LogError($"Unable to find options of type {optionsType.Name}. Skipping scheme type {scheme.Name}...");
            return;
        }

        dynamic dynamicCache = cachedOptions;
        try
        {
            // The dynamic call binds only if the runtime cache type exposes a public AddOrUpdate
            // taking a name and TOptions. Otherwise RuntimeBinderException is raised, which is
            // rethrown below.
            dynamicCache.AddOrUpdate(scheme.Name, (dynamic)scheme.Options);
        }
        catch (Microsoft.CSharp.RuntimeBinder.RuntimeBinderException ex)
        {
            logger.LogError("Implementation of IOptionsMonitorCache is missing the required AddOrUpdate method. Please ensure IExtendedOptionsMonitorCache is implemented.");
            throw new OptionMonitorCacheException("Implementation of IOptionsMonitorCache is missing the required AddOrUpdate method. Please ensure IExtendedOptionsMonitorCache is implemented.", ex);
        }
    }
}
