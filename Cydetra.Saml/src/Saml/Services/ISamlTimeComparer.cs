namespace Cydetra.Saml.Services;

/// <summary>
/// Compares SAML timestamps with the current time, allowing a tolerance in seconds.
/// </summary>
public interface ISamlTimeComparer
{
    bool IsPast(DateTime value, int tolerance = 10);
    bool IsFuture(DateTime value, int tolerance = 10);
}
