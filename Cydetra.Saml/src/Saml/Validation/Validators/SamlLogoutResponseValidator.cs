/*
 * Parses and checks a logout response after the base chain succeeds. Artifact binding unwraps an
 * artifact response wrapper and rewrites DecodedRawSamlMessage to the inner response XML, while
 * other bindings parse the decoded text directly. The response needs a status whose code is in
 * SuccessStatuses, the LogoutResponse type, an ID and an issuer. It is then stored as Message.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Cydetra.Saml.Models;

// ReSharper disable once CheckNamespace
namespace Cydetra.Saml.Validation.Validators;

internal class SamlLogoutResponseValidator : ValidatorDecorator
{
    /// <summary>
    /// These are the codes treated as a successful logout: plain success, partial logout and two
    /// logout timeout codes. Matching uses exact, case-sensitive string equality through
    /// Enumerable.Contains.
    /// </summary>
    private static readonly IReadOnlyList<string> SuccessStatuses = new ReadOnlyCollection<string>([
        SamlStatusCodes.Success,
        SamlStatusCodes.PartialLogout,
        "urn:oasis:names:tc:SAML:2.0:logout:global-timeout",
        "urn:oasis:names:tc:SAML:2.0:logout:sp-timeout"
    ]);

    public SamlLogoutResponseValidator(IValidator validator)
        : base(validator)
    {
    }

    public override async Task<SamlValidationResult> Validate()
    {
        var validation = await base.Validate();
        if (validation.IsError)
        {
            return validation;
        }

        var validatedXmlMessage = validation.ValidatedMessage;
        var response = default(SamlResponse);
        try
        {
            // The raw text is rewritten before any check runs and stays rewritten if a check
            // fails.
            if (validatedXmlMessage.BindingType == SamlBindingType.Artifact)
            {
                var artifactResponseWrapper = new SamlArtifactResponseWrapper(validatedXmlMessage.DecodedRawSamlMessage);
                validatedXmlMessage.DecodedRawSamlMessage = artifactResponseWrapper.ResponseXml;
                response = artifactResponseWrapper;
            }
            else
            {
                response = new SamlResponse(validatedXmlMessage.DecodedRawSamlMessage);
            }
        }
        catch (Exception ex)
        {
            return Invalid(validatedXmlMessage, "Invalid SAML Response", ex.Message);
        }

        // A missing status is rejected outright, so the list lookup below always has a status to
        // read.
        if (response.Status is null)
        {
            return Invalid(validatedXmlMessage, "Invalid SAML Response", "SAMLResponse Response is missing status");
        }

        if (response.Status != null && !SuccessStatuses.Contains(response.Status?.Code))
        {
            return Invalid(validatedXmlMessage, "Invalid SAML Response", $"SAMLResponse Status is not success {response.Status}");
        }

        if (response.Type != SamlMessageType.LogoutResponse)
        {
            return Invalid(validatedXmlMessage, "Invalid SAML Response", "Invalid response type");
        }

        if (string.IsNullOrWhiteSpace(response.Id?.Value))
        {
            return Invalid(validatedXmlMessage, "Invalid SAML Response", "LogoutResponse is missing ID");
        }

        if (string.IsNullOrWhiteSpace(response.Issuer?.Id))
        {
            return Invalid(validatedXmlMessage, "Invalid SAML Response", "LogoutResponse is missing issuer");
        }

        validatedXmlMessage.Message = response;

        return new SamlValidationResult(validatedXmlMessage);
    }
}
