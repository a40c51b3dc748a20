using System.Xml;
using System.Security.Cryptography.Xml;
using Cydetra.Saml;

namespace Cydetra.Saml.TokenHandling;

/// <summary>
///     In XML signature, the SignedXml object serializes the EncryptedData object
///     to XML under the Reference element of the signed XML. In the EncryptedData. 
///     KeyInfo, the KeyInfoEncryptedKey does not serialize the EncryptedKey element. 
///     Since signature reference transformation is responding to create dynamic encrypted
///     data decryption transformation, this causes the descryption probelm.
///     The customized EncryptedDataSerializer serializes the EncrtyptedKey elements.
///     It is used for the signature reference decryption transformation. 
/// </summary>
public class EncryptedDataSerializer
{
    /// <summary>
    /// Serializes the encrypted data to XML.
    /// </summary>
    /// <param name="encryptedData">The encrypted data.</param>
    /// <returns>XML element</returns>
    /// <exception cref="System.ArgumentNullException">encryptedData</exception>
    public XmlElement ToXml(EncryptedData encryptedData)
    {
        // A null argument is rejected before GetXml is reached, so callers get
        // ArgumentNullException rather than a NullReferenceException.
        if (encryptedData == null)
        {
            throw new ArgumentNullException( nameof( encryptedData ));
        }
        var xmlElement = encryptedData.GetXml();

        //
        // If EncryptedData.KeyInfo contains KeyInfoEncryptedKey but EncryptedData XML does not contain EncryptedKey,
        // then insert KeyInfoEncryptedKey into the XML.
        // 
        if (encryptedData.KeyInfo.Count > 0
            && xmlElement.GetElementsByTagName( "EncryptedKey", "http://www.w3.org/2001/04/xmlenc#" ).Count == 0)
        {
            // Only KeyInfoEncryptedKey clauses are copied; other clause types are already in the
            // XML that GetXml produced.
            foreach (var keyInfoClause in encryptedData.KeyInfo)
            {
                if (keyInfoClause is KeyInfoEncryptedKey keyInfoEncryptedKey)
                {
                    // The EncryptedKey is imported and appended to the KeyInfo of EncryptedData,
                    // which is added before CipherData when missing, so that decryption can find
                    // the key.
                    var keyInfoElement = xmlElement["KeyInfo", SignedXml.XmlDsigNamespaceUrl]
                        ?? (XmlElement)xmlElement.InsertBefore( xmlElement.OwnerDocument.CreateElement( "KeyInfo", SignedXml.XmlDsigNamespaceUrl ),
                            xmlElement["CipherData", EncryptedXml.XmlEncNamespaceUrl] );
                    keyInfoElement.AppendChild( xmlElement.OwnerDocument.ImportNode( keyInfoEncryptedKey.GetXml(), true ) );
                }
            }
        }

        // When no EncryptedKey clause is present, or the XML already holds one, the element is
        // returned unchanged.
        return xmlElement;
    }
}
