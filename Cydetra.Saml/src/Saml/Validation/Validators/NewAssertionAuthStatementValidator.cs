/*
 * Checks the authentication statement of a SAML response as one step of the context-based
 * validation used for single sign-on responses. Problems are recorded on the shared context
 * through AddError rather than returned, so later validators still run. Wrong option or message
 * types throw ArgumentException instead. The response must hold exactly one statement, and when a
 * requested authentication context is configured, its comparison mode selects a local function
 * that checks the statement's class reference.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.IdentityModel.Tokens.Saml2;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Models;
using Cydetra.Saml.Validation.Errors;

namespace Cydetra.Saml.Validation.Validators;

internal class NewAssertionAuthStatementValidator : ISamlMessageValidator
{
    public Task Validate(ISamlMessageValidationContext validationContext)
    {
        if (validationContext.SamlOptions is not SamlSpOptions samlOptions)
        {
            throw new ArgumentException("SAML Options not of Type SamlSpOptions");
        }

        if (validationContext.SamlMessage is not SamlResponse samlResponse)
        {
            throw new ArgumentException("SAML Message is not SamlResponse");
        }
        
        // A response without an assertion counts as one without an authentication statement.
        var authenticationStatements =
            samlResponse.Assertion?.Statements.OfType<Saml2AuthenticationStatement>().ToList() ?? [];

        // Missing statements and too many statements are reported as separate error types. The
        // method returns straight after recording either one, so the context check is skipped.
        if (!authenticationStatements.Any())
        {
            var error = new AssertionAuthStatementMissing(typeof(NewAssertionAuthStatementValidator), validationContext.EntityId);
            validationContext.AddError(error);
            return Task.CompletedTask;
        }

        // The statement count goes into the error, so a response with three statements records 3.
        if (authenticationStatements.Count > 1)
        {
            var error = new AssertionAuthStatementTooMany(typeof(NewAssertionAuthStatementValidator), validationContext.EntityId, authenticationStatements.Count);
            validationContext.AddError(error);
            return Task.CompletedTask;
        }
        
        // Without a requested authentication context, any single statement is accepted.
        if (samlOptions.RequestedAuthenticationContext == null)
        {
            return Task.CompletedTask;
        }
        
        var contextRef = authenticationStatements[0].AuthenticationContext.ClassReference;
        Action validateAuthenticationContext;
        // Exact uses URI comparison, while Minimum, Better and Maximum all go to the same
        // delegate-based check. An undefined enum value throws ArgumentOutOfRangeException.
        switch (samlOptions.RequestedAuthenticationContext.Comparison)
        {
            case Comparison.Exact:
                validateAuthenticationContext = new Action(ValidateExactAuthenticationContext);
                break;
            case Comparison.Minimum:
                validateAuthenticationContext = new Action(ValidateMinimaAuthenticationContext);
                break;
            case Comparison.Better:
                validateAuthenticationContext = new Action(ValidateMinimaAuthenticationContext);
                break;
            case Comparison.Maximum:
                validateAuthenticationContext = new Action(ValidateMinimaAuthenticationContext);
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        validateAuthenticationContext.Invoke();
        
        return Task.CompletedTask;

        // Records an error when no configured reference matches the received one as an absolute,
        // unescaped URI compared ordinally. An empty reference list always records an error,
        // because All over no items is true.
        void ValidateExactAuthenticationContext()
        {
            var authenticationContext = samlOptions.RequestedAuthenticationContext;
            if (authenticationContext.ContextClassReferences.All(x =>
                    Uri.Compare(x, contextRef, UriComponents.AbsoluteUri, UriFormat.Unescaped, StringComparison.Ordinal) != 0))
            {
                var statementContextError = new AuthStatementContextNotMet(
                    typeof(NewAssertionAuthStatementValidator),
                    validationContext.EntityId, 
                    authenticationContext.ContextClassReferences,
                    contextRef,
                    Comparison.Exact);
                validationContext.AddError(statementContextError);
            }
        }

        // Leaves the decision to the configured ContextClassReferenceValidator delegate. On a
        // false return, the recorded error carries the configured comparison mode rather than
        // Exact.
        void ValidateMinimaAuthenticationContext()
        {
            var authenticationContext = samlOptions.RequestedAuthenticationContext;
            var contextValidation = authenticationContext.ContextClassReferenceValidator;
            var responseAuthnStatementContext =
                new ResponseAuthnStatementContext(authenticationContext, samlResponse, contextRef);
            if (contextValidation(responseAuthnStatementContext) == false)
            {
                var statementContextError = new AuthStatementContextNotMet(
                    typeof(NewAssertionAuthStatementValidator),
                    validationContext.EntityId, 
                    authenticationContext.ContextClassReferences,
                    contextRef,
                    authenticationContext.Comparison);
                validationContext.AddError(statementContextError);
            }
        }
    }
}
