/*
 * Binding request for the SOAP binding, with nothing beyond the base members.
 */
namespace Cydetra.Saml.Services;

public class SoapBindingRequest : BindingRequest
{
}
