/*
 * Service provider error for a response whose Destination does not match the provider's assertion
 * consumer service URL. The message names the entity ID, the received Destination and the
 * configured ACS URL.
 */
namespace Cydetra.Saml.Validation.Errors
{ 
 public class InvalidAssertionConsumerEndpoint : SamlServiceProviderValidatorError
 {
 private const string errorId = "InvalidAssertionConsumerServiceUrl";
 public InvalidAssertionConsumerEndpoint(Type validator, string serviceProviderEntityId, string samlResponseDestination, string serviceProviderAcsUrl)
 :base(validator, serviceProviderEntityId, errorId, GetErrorMessage(serviceProviderEntityId, samlResponseDestination, serviceProviderAcsUrl))
 {}
 private static string GetErrorMessage(string serviceProviderEntityId, string samlResponseDestination, string serviceProviderAcsUrl) 
 => $"Destination does not match ServiceProvider: {serviceProviderEntityId} ACS Url :" +
 $"Comparing Destination {samlResponseDestination} to ACS of {serviceProviderAcsUrl}";
 }
}
