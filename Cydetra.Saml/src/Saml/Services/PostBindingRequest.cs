/*
 * Binding request for the POST binding, adding a settable Destination.
 */
namespace Cydetra.Saml.Services;

public class PostBindingRequest : BindingRequest
{
    public string Destination { get; set; }
}
