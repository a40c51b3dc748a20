namespace Cydetra.Saml.Parsers;

/// <summary>
/// Checks the signature of a metadata document.
/// </summary>
public interface ISamlMetadataSignatureValidator
{
    Task Validate(string metadataXml, bool requireValidMetadataSignature);
}
