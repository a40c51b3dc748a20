/*
 * Flattens a validated SAML message into a few string properties and renders them as indented JSON
 * through LogSerializer when converted to a string.
 */
using Cydetra.Saml.Stores;
using Cydetra.Saml.Validation;

namespace Cydetra.Saml.Logging;

class ValidatedSamlMessageLog
{
    public string Issuer { get; set; }
    public string SubjectId { get; set; }
    public string BindingType { get; set; }
    public string RelayState { get; set; }
    public string SignatureAlgorithm { get; set; }
    
    /// <summary>
    ///     Client/SP ID, if present
    /// </summary>
    public string ClientId { get; set; }

    /// <summary>
    ///     Client/SP name, if present
    /// </summary>
    public string ClientName { get; set; }
    
    /// <summary>
    /// The request itself must not be null, but a missing message, issuer or client just leaves
    /// those properties null.
    /// </summary>
    public ValidatedSamlMessageLog(ValidatedSamlMessage request)
    {
        Issuer = request.Message?.Issuer?.Id;
        if (request.Client != null)
        {
            ClientId = request.Client.ClientId;
            ClientName = request.Client.ClientName;
        }
        // A subject without a "sub" claim is logged as "anonymous". With no subject at all,
        // SubjectId stays null and is left out of the JSON, because the serializer ignores nulls.
        if (request.Subject != null)
        {
            var sub = request.Subject.FindFirst("sub");

            if (sub != null)
            {
                SubjectId = sub.Value;
            }
            else
            {
                SubjectId = "anonymous";
            }
        }
        
        BindingType = request.BindingType;
        RelayState = request.RelayState;
        SignatureAlgorithm = request.SignatureAlgorithm;
    }

    public override string ToString()
    {
        return LogSerializer.Serialize(this);
    }
}
