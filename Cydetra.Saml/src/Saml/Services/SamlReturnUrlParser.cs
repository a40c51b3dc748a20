using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Logging;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Extensions;
using Cydetra.Saml.Validation;

namespace Cydetra.Saml.Services;

/// <summary>
/// A SAML return URL is a local URL of the sign-on endpoint ({SamlEndpoint}/sso) carrying the id of a
/// stored sign-on request; parsing it gives that request.
/// </summary>
public class SamlReturnUrlParser : ISamlReturnUrlParser
{
    private readonly ISamlPersistedGrantService persistedGrantService;
    private readonly ISamlNameValueCollectionConverter nameValueCollectionConverter;
    private readonly SamlIdpOptions options;
    private readonly ILogger<ISamlReturnUrlParser> logger;

    public SamlReturnUrlParser(
        ISamlPersistedGrantService persistedGrantService,
        ISamlNameValueCollectionConverter nameValueCollectionConverter,
        SamlIdpOptions options,
        ILogger<ISamlReturnUrlParser> logger)
    {
        this.persistedGrantService = persistedGrantService ?? throw new ArgumentNullException(nameof(persistedGrantService));
        this.nameValueCollectionConverter = nameValueCollectionConverter ?? throw new ArgumentNullException(nameof(nameValueCollectionConverter));
        this.options = options ?? throw new ArgumentNullException(nameof(options));
        this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public bool IsValidReturnUrl(string returnUrl)
    {
        // Only local URLs qualify.
        if (string.IsNullOrWhiteSpace(returnUrl) || !returnUrl.IsLocalUrl())
        {
            return false;
        }

        var queryStart = returnUrl.IndexOf('?');
        // The query is ignored when comparing the path.
        var path = queryStart < 0 ? returnUrl : returnUrl[..queryStart];
        // The path must be the SAML endpoint followed by "sso", ignoring case and a trailing
        // slash.
        if (!string.Equals(path.RemoveTrailingSlash(), this.options.SamlEndpoint.EnsureTrailingSlash() + "sso", StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        // This checks only that a request id is present, not that it is stored.
        return !string.IsNullOrWhiteSpace(this.ReadRequestId(returnUrl));
    }

    /// <summary>
    /// Null when the URL is not a SAML return URL or names no stored request.
    /// </summary>
    protected async Task<ValidatedSamlMessage> ParseIntoValidatedRequest(string returnUrl)
    {
        if (!this.IsValidReturnUrl(returnUrl))
        {
            this.logger.LogTrace("Not a SAML return URL: {ReturnUrl}", returnUrl);
            return null;
        }

        // The sign-on request is not consumed, so the same return URL can be parsed again until
        // its grant expires.
        var request = await this.persistedGrantService.GetSignOnRequest(this.ReadRequestId(returnUrl));
        if (request == null)
        {
            this.logger.LogDebug("The sign-on request of the return URL was not found or has expired");
        }

        return request;
    }

    private string ReadRequestId(string returnUrl)
    {
        var queryStart = returnUrl.IndexOf('?');
        if (queryStart < 0)
        {
            return null;
        }

        // The query is parsed with its leading "?", which QueryHelpers.ParseQuery accepts.
        var parameters = this.nameValueCollectionConverter.Convert(QueryHelpers.ParseQuery(returnUrl[queryStart..]));
        return parameters.Get(this.options.UserInteraction.RequestIdParameter);
    }
}
