// Stand-in for IdentityServer's profile service: the host's source of user claims and of whether a user is active.
using Duende.IdentityServer.Models;

namespace Duende.IdentityServer.Services;

/// <summary>
/// Gives a user's claims and says whether the user is active.
/// </summary>
public interface IProfileService
{
    Task GetProfileDataAsync(ProfileDataRequestContext context);

    Task IsActiveAsync(IsActiveContext context);
}

/// <summary>
/// Issues the claims of the signed-in principal whose types were requested; every user is active.
/// </summary>
public class DefaultProfileService : IProfileService
{
    public Task GetProfileDataAsync(ProfileDataRequestContext context)
    {
        ArgumentNullException.ThrowIfNull(context);
        var requested = context.RequestedClaimTypes?.ToHashSet() ?? new HashSet<string>();
        context.IssuedClaims.AddRange(context.Subject.Claims.Where(claim => requested.Contains(claim.Type)));
        return Task.CompletedTask;
    }

    public Task IsActiveAsync(IsActiveContext context)
    {
        ArgumentNullException.ThrowIfNull(context);
        context.IsActive = true;
        return Task.CompletedTask;
    }
}
