namespace Cydetra.Saml.Validation.Validators;

/// <summary>
/// Decorator that checks a message's Destination is the identity provider endpoint it reached. A
/// missing Destination passes unless the service provider requires one.
/// </summary>
internal class SamlIdpDestinationValidator : ValidatorDecorator
{
    private readonly string expectedDestination;

    public SamlIdpDestinationValidator(string expectedDestination, IValidator validator) : base(validator)
    {
        this.expectedDestination = expectedDestination ?? throw new ArgumentNullException(nameof(expectedDestination));
    }

    public override async Task<SamlValidationResult> Validate()
    {
        var validation = await base.Validate();
        if (validation.IsError)
        {
            return validation;
        }

        var message = validation.ValidatedMessage;
        var destination = message.Message.Destination?.OriginalString;
        // A missing Destination passes when there is no service provider or when the service
        // provider does not require one.
        if (destination == null && message.ServiceProvider?.RequireSamlMessageDestination != true)
        {
            return validation;
        }

        // The comparison is ordinal and exact, so a Destination that differs only in case or by a
        // trailing slash fails.
        if (!string.Equals(destination, this.expectedDestination, StringComparison.Ordinal))
        {
            return Invalid(message, "Invalid SAML Request", "Message has invalid Destination",
                $"Received message destination: '{destination}'. Expected: '{this.expectedDestination}'");
        }

        return validation;
    }
}
