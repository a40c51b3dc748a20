/*
 * Checks the authentication statement of a SAML response as one decorator in a validator chain. It
 * runs the wrapped validator first and returns that validator's error unchanged. Otherwise it
 * requires a SamlResponse whose assertion holds exactly one AuthnStatement. When a requested
 * authentication context is configured, the statement's class reference is checked either by exact
 * URI match or by the configured validator delegate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.IdentityModel.Tokens.Saml2;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Exceptions;
using Cydetra.Saml.Models;

namespace Cydetra.Saml.Validation.Validators;

internal class AssertionAuthStatementValidator : ValidatorDecorator
{
    private readonly SamlSpOptions options;

    public AssertionAuthStatementValidator(SamlSpOptions options, IValidator validator)
        : base(validator)
    {
        this.options = options ?? throw new ArgumentNullException(nameof(options));
    }

    public async override Task<SamlValidationResult> Validate()
    {
        SamlValidationResult validationResult = await base.Validate();

        if (validationResult.IsError)
        {
            return validationResult;
        }

        ValidatedSamlMessage validatedMessage = validationResult.ValidatedMessage;
        // Reaching this point with anything other than a SamlResponse throws ValidatorException
        // instead of returning an error result, so this decorator belongs only in response chains.
        if (validatedMessage.Message is not SamlResponse samlResponse)
        {
            throw new ValidatorException();
        }

        if (samlResponse.Assertion == null)
        {
            return Invalid(validatedMessage, "Invalid SAML Response", "Cannot parse SAMLResponse assertions");
        }

        List<Saml2AuthenticationStatement> authenticationStatements =
            samlResponse.Assertion.Statements.OfType<Saml2AuthenticationStatement>()
                .ToList();

        // A count of zero fails this check just as several statements do.
        if (authenticationStatements.Count != 1)
        {
            return Invalid(validatedMessage, "Invalid SAML Response",
                "Assertion contains too many AuthnStatements",
                $"Assertion contains '{authenticationStatements.Count}' authentication statements. Expected 1.");
        }

        if (options.RequestedAuthenticationContext != null)
        {
            var contextRef = authenticationStatements[0].AuthenticationContext.ClassReference;

            var responseComparison = options.RequestedAuthenticationContext.Comparison;
            switch (responseComparison)
            {
                case Comparison.Exact:
                    // The check passes when any configured reference equals the received one as an
                    // absolute, unescaped URI compared ordinally. With A and B configured, a
                    // response naming B passes and one naming C fails. An empty reference list
                    // fails every response, because All over no items is true.
                    if (options.RequestedAuthenticationContext.ContextClassReferences.All(x =>
                            Uri.Compare(x, contextRef, UriComponents.AbsoluteUri, UriFormat.Unescaped, StringComparison.Ordinal) != 0))
                    {
                        return Invalid(validatedMessage, "Invalid SAML Response",
                            "Subject was not authenticated using a required authentication context");
                    }

                    break;
                // Minimum, Better, Maximum and any other comparison value are decided by the
                // configured ContextClassReferenceValidator delegate. The delegate receives the
                // requested context, the response and the received reference, and a false return
                // rejects the response.
                default:

                    var contextValidation =
                        options.RequestedAuthenticationContext.ContextClassReferenceValidator;
                    var responseAuthnStatementContext =
                        new ResponseAuthnStatementContext(options.RequestedAuthenticationContext, samlResponse,
                            contextRef);
                    if (contextValidation(responseAuthnStatementContext) == false)
                    {
                        return Invalid(validatedMessage, "Invalid SAML Response",
                            "Subject was not authenticated using a required authentication context");
                    }
                    break;
            }
        }

        return new SamlValidationResult(validatedMessage);
    }
}
