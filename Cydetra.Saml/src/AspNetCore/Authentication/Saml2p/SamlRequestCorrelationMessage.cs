/*
 * Carries the request ID, relay state and authentication properties that tie a SAML request to its
 * response, and converts them to and from bytes.
 */
using System;
using System.IO;
using System.Text;
using Microsoft.AspNetCore.Authentication;
using Newtonsoft.Json;

namespace Cydetra.AspNetCore.Authentication.Saml2p
{
    public class SamlRequestCorrelationMessage
    {
        public SamlRequestCorrelationMessage(string messageId, string relayState, AuthenticationProperties props)
        {
            MessageId = messageId ?? throw new ArgumentNullException(nameof(messageId));
            RelayState = relayState ?? throw new ArgumentNullException(nameof(relayState));
            AuthenticationProperties = props ?? throw new ArgumentNullException(nameof(props));
        }

        public string MessageId { get; set; }

        public string RelayState { get; set; }

        public AuthenticationProperties AuthenticationProperties { get; set; }

        /// <summary>
        /// Each string is written in UTF-8 with BinaryWriter's length prefix, and the properties
        /// are written as JSON. Flush pushes buffered bytes into the stream before ToArray copies
        /// them, and the byte constructor must read the fields back in this same order.
        /// </summary>
        public byte[] Serialize()
        {
            using var stream = new MemoryStream();
            using var bw = new BinaryWriter(stream, Encoding.UTF8, true);
            bw.Write(MessageId);
            bw.Write(RelayState);
            bw.Write(JsonConvert.SerializeObject(AuthenticationProperties));
            bw.Flush();
            return stream.ToArray();
        }

        /// <summary>
        /// Reads the fields in the order Serialize wrote them. Truncated data throws
        /// EndOfStreamException.
        /// </summary>
        public SamlRequestCorrelationMessage(byte[] data)
        {
            using var stream = new MemoryStream(data);
            using var br = new BinaryReader(stream, Encoding.UTF8, true);
            MessageId = br.ReadString();
            RelayState = br.ReadString();
            AuthenticationProperties = JsonConvert.DeserializeObject<AuthenticationProperties>(br.ReadString());
        }
    }
}
