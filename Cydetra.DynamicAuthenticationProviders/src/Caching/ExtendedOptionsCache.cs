using Microsoft.Extensions.Options;

namespace Cydetra.DynamicAuthenticationProviders.Caching;

/// <summary>
/// An extended implementation of <see cref="IOptionsMonitorCache{TOptions}"/> that adds an AddOrUpdate method.
/// </summary>
public class ExtendedOptionsCache<TOptions> : IExtendedOptionsMonitorCache<TOptions> where TOptions : class
{
    /// <summary>
    /// Ordinal keys make option names case-sensitive; every access below locks on this dictionary.
    /// </summary>
    private readonly IDictionary<string, TOptions> cache =
        new Dictionary<string, TOptions>(StringComparer.Ordinal);

    public ExtendedOptionsCache()
    {
    }

    internal ExtendedOptionsCache(IDictionary<string, TOptions> cache)
    {
        this.cache = cache ?? throw new ArgumentNullException(nameof(cache));
    }

    /// <summary>
    /// Clear the cache.
    /// </summary>
    public void Clear()
    {
        lock (cache)
        {
            cache.Clear();
        }
    }

    /// <summary>
    /// Gets a named options instance, or adds a new instance created with createOptions.
    /// </summary>
    /// <param name="name">The name of the options instance.</param>
    /// <param name="createOptions">The func used to create the new instance.</param>
    /// <returns>The options instance.</returns>
    public TOptions GetOrAdd(string? name, Func<TOptions> createOptions)
    {
        if (createOptions is null)
        {
            throw new ArgumentNullException(nameof(createOptions));
        }

        // A null name maps to the default options name, matching IOptionsMonitorCache behaviour.
        name ??= Microsoft.Extensions.Options.Options.DefaultName;
        TOptions? item;
        lock (cache)
        {
            if (!cache.TryGetValue(name, out item))
            {
                // The factory runs inside the lock, so it is called at most once per name but
                // blocks other callers while it runs.
                item = createOptions();
                cache[name] = item;
            }
        }

        return item;
    }

    /// <summary>
    /// Try to add the new instance of a named options.
    /// </summary>
    /// <param name="name">The name of the options instance.</param>
    /// <param name="options">The options.</param>
    /// <returns>Returns true if added; otherwise, false to indicate that an options instance with the same name already exists.</returns>
    public bool TryAdd(string? name, TOptions options)
    {
        if (options is null)
        {
            throw new ArgumentNullException(nameof(options));
        }

        name ??= Microsoft.Extensions.Options.Options.DefaultName;
        bool added;
        lock (cache)
        {
            if (added = !cache.ContainsKey(name))
            {
                cache.Add(name, options);
            }
        }

        return added;
    }

    /// <summary>
    /// Try to remove an options instance.
    /// </summary>
    /// <param name="name">The name of the options instance.</param>
    /// <returns>True if an instance was removed.</returns>
    public bool TryRemove(string? name)
    {
        name ??= Microsoft.Extensions.Options.Options.DefaultName;
        bool removed;
        lock (cache)
        {
            removed = cache.Remove(name);
        }

        return removed;
    }

    /// <summary>
    /// Replaces any existing entry, which is how a changed provider's options take effect at
    /// runtime.
    /// </summary>
    public void AddOrUpdate(string name, TOptions options)
    {
        lock (cache)
        {
            cache[name] = options;
        }
    }
}
