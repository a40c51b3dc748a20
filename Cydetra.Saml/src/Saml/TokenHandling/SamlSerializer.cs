using System.Xml;
using System.Security.Claims;
using System.Security.Cryptography.Xml;
using System.Security.Cryptography.X509Certificates;

using Microsoft.IdentityModel.Tokens;
using Microsoft.IdentityModel.Tokens.Saml2;

using Cydetra.Saml.Exceptions;

using Cydetra.Saml.Configuration;
using Cydetra.Saml.Extensions;
using Cydetra.Saml.Services;

namespace Cydetra.Saml.TokenHandling;

// In here so we can override some default behaviours within TokenHandlerService and still have
// the exception handling and logging behaviours offered by the shipped Saml2SecurityTokenHandler type.
public class SamlSerializer : Saml2Serializer
{
    private readonly X509Certificate2 encryptionCertificate;
    private readonly ISamlDecryptionService decryptionService;
    private readonly SamlSpOptions options;

    /// <summary>
    /// The encryption certificate is optional here, but ReadEncryptedId needs it and uses its RSA
    /// private key.
    /// </summary>
    public SamlSerializer(
        ISamlDecryptionService decryptionService,
        SamlSpOptions options,
        X509Certificate2? encryptionCertificate = null)
    {
        this.decryptionService = decryptionService ?? throw new ArgumentNullException(nameof(decryptionService));
        this.options = options ?? throw new ArgumentNullException(nameof(options));
        this.encryptionCertificate = encryptionCertificate;
    }

    protected override Saml2NameIdentifier ReadEncryptedId(XmlDictionaryReader reader)
    {
        // we are overriding this because under certain circumstances the EncryptedData.KeyInfo
        // may not have contained an EncryptedKey element (e.g. multiple certs), so we needed to do some
        // re-writing of the XML  in those cases.

        if (reader == null)
        {
            throw new ArgumentNullException(nameof(reader));
        }

        reader.MoveToContent();
        // When the reader is not on EncryptedID, ReadStartElement is called only so that it throws
        // the XML reader's own error.
        if (!reader.IsStartElement(
                "EncryptedID",
                "urn:oasis:names:tc:SAML:2.0:assertion" ) )
        {
            reader.ReadStartElement(
                "EncryptedID",
                "urn:oasis:names:tc:SAML:2.0:assertion" );
        }

        // The whole EncryptedID subtree is read into a separate document so that the decryption
        // service can rewrite and decrypt it as XML.
        var document = reader.ReadOuterXml().CreateFromString();
        var nameIdXmlElement = document.DocumentElement!;


        // This blocks on the async decryption because the overridden base method is synchronous.
        using var encryptionKey = encryptionCertificate!.GetRSAPrivateKey();
        var nameIdElement = decryptionService
            .DecryptXml( nameIdXmlElement, encryptionKey )
            .Result;

        // A null result from decryption becomes a SAML-specific exception rather than a failure
        // later in ReadNameId.
        if (nameIdElement == null)
        {
            throw new SamlDecryptionException("Failed to parse encrypted ID");
        }

        // The decrypted element is re-read through a fresh dictionary reader because ReadNameId
        // only accepts that reader type.
        using var stringReader = new StringReader(nameIdElement.OuterXml);
        using var xmlReader = stringReader.CreateXmlReader();
        using var dictionaryReader = XmlDictionaryReader.CreateDictionaryReader(xmlReader);

        return ReadNameId(dictionaryReader);
    }

    protected override Saml2AuthenticationContext ReadAuthenticationContext(XmlDictionaryReader reader)
    {
        try
        {
            if (options.SkipAuthnContextCheck)
            {
                // When the check is skipped, the element is consumed and an uninitialized context
                // is returned, so none of its constructor checks run.
                reader.Skip();
                return (Saml2AuthenticationContext)System.Runtime.CompilerServices.
                    RuntimeHelpers.GetUninitializedObject(typeof(Saml2AuthenticationContext));
            }

            // This goes through the virtual wrapper so that tests can replace the base read.
            return BaseReadAuthenticationContext(reader);
        }
        catch (Saml2SecurityTokenReadException ex) when (ex.Message.Contains("IDX13118"))
        {
            // We could handle the thrown exception in the ProcessAuthenticationStatement. However, tokens are evaluated lazily
            // and so the exception will be thrown only when accessing the token groups and claims. Calling an extra and reading
            // it explicitly here keeps the exception from being thrown at all.
            // 
            // The IDX13118 exception occurs when an AuthnContext does not have either an AuthnContextClassRef or AuthnContextDecl
            // element. It must have at least one of them, but it doesn't have to have both. Whether the lack of one is valid depends
            // on the implementation. Even though that exception was thrown in the super's version, we seem to only see the failures
            // when we access the the property, so we catch and ignore here.
        }

        // After the IDX13118 case, only an AuthnContextDecl holding an absolute URI is accepted as
        // a fallback.
        if (!reader.IsStartElement("AuthnContextDecl", "urn:oasis:names:tc:SAML:2.0:assertion"))
        {
            throw new SamlNotSupportedException(
                "AuthnContext must contain an authentication class reference or declaration");
        }

        Uri? declarationReference = reader.ReadUriElement(UriKind.Absolute);
        if (declarationReference == null)
        {
            throw new SamlNotSupportedException("AuthnContextDecl must contain an absolute URI");
        }

        var authenticationContext = new Saml2AuthenticationContext(declarationReference);
        // Any AuthenticatingAuthority elements are collected in order, and both relative and
        // absolute URIs are allowed.
        while (reader.IsStartElement("AuthenticatingAuthority", "urn:oasis:names:tc:SAML:2.0:assertion"))
        {
            authenticationContext.AuthenticatingAuthorities.Add(reader.ReadUriElement(UriKind.RelativeOrAbsolute));
        }

        // This consumes the closing AuthnContext tag so that the caller's reader stays aligned.
        reader.ReadEndElement();

        return authenticationContext;
    }

    // this method is mean to be called by the TokenHandlerServiceSpy, it's only purpose is to make
    // testing simpler, since there are no interfaces involved in this project's class hierarchy
    internal Saml2AuthenticationContext? ReadAuthenticationContextSpy(XmlDictionaryReader reader)
    {
        return ReadAuthenticationContext(reader);
    }

    // this method is marked as virtual just so we can spy on it during testing (because the base method isn't marked as virtual)
    internal virtual Saml2AuthenticationContext? BaseReadAuthenticationContext(XmlDictionaryReader reader)
    {
        return base.ReadAuthenticationContext(reader);
    }
}
