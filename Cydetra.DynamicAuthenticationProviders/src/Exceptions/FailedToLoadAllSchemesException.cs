/*
 * An exception that carries the schemes that failed to load, with a message listing their names
 * separated by commas.
 */
using Cydetra.DynamicAuthenticationProviders.Stores;

namespace Cydetra.DynamicAuthenticationProviders.Exceptions;

public class FailedToLoadAllSchemesException : Exception
{
    public IEnumerable<DynamicAuthenticationScheme> InvalidSchemes { get; }

    private static string GenerateMessage(IEnumerable<DynamicAuthenticationScheme> invalidSchemes)
    {
        var schemeNames = invalidSchemes.Select(x => x.Name);
        // Example: schemes named a and b give "Failed to load all schemes. Invalid schemes: a, b".
        return $"Failed to load all schemes. Invalid schemes: {string.Join(", ", schemeNames)}";
    }

    public FailedToLoadAllSchemesException(List<DynamicAuthenticationScheme> invalidSchemes) : base(GenerateMessage(invalidSchemes))
    {
        InvalidSchemes = invalidSchemes ?? throw new ArgumentNullException(nameof(invalidSchemes));
        // An empty list is rejected with ArgumentException, after the base message has already
        // been built.
        if (!invalidSchemes.Any())
        {
            throw new ArgumentException("Invalid schemes cannot be empty", nameof(invalidSchemes));
        }
    }
}
