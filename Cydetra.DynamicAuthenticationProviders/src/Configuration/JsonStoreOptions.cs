/*
 * Holds one optional Path setting, which stays null unless configured.
 */
namespace Cydetra.DynamicAuthenticationProviders.Configuration;

public class JsonStoreOptions
{
    public string? Path { get; set; }
}
