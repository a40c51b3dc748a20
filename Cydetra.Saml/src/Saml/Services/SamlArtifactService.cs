using Microsoft.Extensions.Logging;

using Cydetra.Saml.Exceptions;

using System.Security.Cryptography;
using System.Text;

namespace Cydetra.Saml.Services;

public class SamlArtifactService : ISamlArtifactService
{
    private readonly ILogger<ISamlArtifactService> logger;

    public SamlArtifactService(ILogger<ISamlArtifactService> logger)
    {
        this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public string CreateArtifact(string entityId, int endpointIndex)
    {
        if (string.IsNullOrWhiteSpace( entityId ))
        {
            throw new ArgumentNullException( nameof( entityId ) );
        }

        var artifact = new byte[44];
        // Byte 0 stays zero, so the two bytes form type code 0x0004.
        artifact[1] = 0X04; // TypeCode, there are no TypeCodes defined, 0X0004 is the standard, and 0X0001 was previously used but obsoleted

        // Endpoint index part of the artifact is 2 bytes long, but organized in big endian, which is non-
        // standard. Technically the standard states that endpointIndex should reside within the range of 0X0000
        // to OXFFFF. So the best would be to throw an exception if somebody passes in something larger than OxFFFF.
        // However it is likely that the implementation might have switched the bytes of the endpoint index. 
        // Hence we are using great endedness rather than relying on the system architecture.
            
        artifact[2] = (byte) (endpointIndex >> 8);
        // The index is written big-endian and truncated to 16 bits. For example, 0x0102 gives
        // bytes 0x01 and 0x02, and 0x10001 is written as 0x0001.
        artifact[3] = (byte) (endpointIndex);

        // Layout: bytes 0-1 are the type, 2-3 the index, 4-23 the source ID and 24-43 the message
        // handle, 44 bytes in all.
        Array.Copy(CreateSourceId( entityId ), 0, artifact, 4, 20);
        Array.Copy( CreateMessageHandle(), 0, artifact, 24, 20 );

        return Convert.ToBase64String( artifact );
    }

    public ISamlArtifact ParseArtifact(string artifact)
    {
        if (string.IsNullOrWhiteSpace( artifact ))
        {
            throw new ArgumentNullException( nameof( artifact ) );
        }

        byte[] sourceData;
        try
        {
            sourceData = Convert.FromBase64String( artifact );
        }
        catch (FormatException)
        {
            logger.LogDebug( "Artifact is not base64 encoded: '" + artifact + "'" );
            throw new SamlArtifactTypeNotSupportedException( "Artifact is not base64 encoded" );
        }

        if (sourceData == null)
        {
            logger.LogDebug( "Artifact could not be converted to bytes: '" + artifact + "'" );
            throw new SamlArtifactTypeNotSupportedException( "Artifact could not be converted to bytes" );
        }

        // Any decoded length other than 44 is rejected before fixed offsets are read.
        if (sourceData.Length != 44)
        {
            logger.LogInformation( "Artifact does not contain expected number of bytes: '" + artifact + "'" );
            throw new SamlArtifactTypeNotSupportedException( "Artifact does not contain expected number of bytes" );
        }

        int typeCode = Convert.ToInt32( sourceData[1] );
        // This reverses the big-endian write in CreateArtifact, so the index is always between 0
        // and 65535.
        int endpointIndex = (sourceData[2] << 8) | sourceData[3];

        // Source ID is SourceData.Skip(4).Take(20).ToArray()
        // Message Handle is SourceData.Skip(24).Take(20).ToArray()

        var sourceIdBytes = new byte[20];
        Array.Copy(sourceData, 4, sourceIdBytes, 0, 20);

        var messageHandleBytes = new byte[20];
        Array.Copy(sourceData, 24, messageHandleBytes, 0, 20);

        try
        {
            // Type code and field lengths are validated by the SamlArtifact constructor.
            return new SamlArtifact( typeCode, endpointIndex, sourceIdBytes, messageHandleBytes );
        }
        catch (SamlArtifactException ex)
        {
            logger.LogDebug( exception: ex, "Failed to parse artifact: '" + artifact + "'" );
            throw;
        }
    }

    /// <summary>
    /// SHA1 hash of the entity id of the SP
    /// </summary>
    /// <param name="entityId"></param>
    /// <returns>byte array of size 20</returns>
    public byte[] CreateSourceId(string entityId)
    {
        if (string.IsNullOrWhiteSpace(entityId))
        {
            throw new ArgumentNullException(nameof(entityId));
        }

        using var sha1 = SHA1.Create();
        // SHA-1 always yields 20 bytes, which matches the source ID field.
        return sha1.ComputeHash(Encoding.UTF8.GetBytes(entityId));
    }

    /// <summary>
    /// This is virtual so tests can supply a fixed handle.
    /// </summary>
    internal virtual byte[] CreateMessageHandle()
    {
        return SamlCryptoRandom.CreateRandomBytes(20);
    }
}
