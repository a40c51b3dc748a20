/*
 * Holds the four parts of a parsed artifact and checks them on construction, throwing
 * SamlArtifactException when any part is out of range.
 */
using Cydetra.Saml.Exceptions;

namespace Cydetra.Saml.Services;

public class SamlArtifact : ISamlArtifact
{
    // 44 is the total size in bytes of type code, endpoint index, message handle and source id
    public SamlArtifact(int typeCode, int endpointIndex, byte[] sourceId, byte[] messageHandle)
    {
        // Only type code 4 is accepted, so a value of 1 throws here.
        if (typeCode != 0X0004)
        {
            throw new SamlArtifactException( $"Invalid artifact TypeCode '{typeCode}'" );
        }

        // The index is an int, so only negative values fail this check.
        if (endpointIndex < 0)
        {
            throw new SamlArtifactException( $"Invalid artifact Endpoint Index '{endpointIndex}'" );
        }

        if (sourceId == null || sourceId.Length != 20)
        {
            throw new SamlArtifactException( $"Invalid artifact Source ID" );
        }

        if (messageHandle == null || messageHandle.Length != 20)
        {
            throw new SamlArtifactException( $"Invalid artifact Message Handle" );
        }

        TypeCode = typeCode;
        EndpointIndex = endpointIndex;
        // The arrays are stored as given, so later changes by the caller show through SourceId and
        // MessageHandle.
        SourceId = sourceId;
        MessageHandle = messageHandle;
    }

    public int TypeCode { get; }
    public int EndpointIndex { get; }
    public byte[] SourceId { get; }
    public byte[] MessageHandle { get; }
}
