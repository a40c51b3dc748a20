namespace Cydetra.Saml.Validation;

public partial class SamlResponseMessageValidator : ISamlMessageValidator
{
}
