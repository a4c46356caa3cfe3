using Melsano.Signer.Site.Classes.Utils;
using Melsano.Spa.Engine;
using Microsoft.Extensions.Logging;
using System;

namespace Melsano.Signer.Site.Classes.Dto;

/// <summary>
/// Fields name standards
/// </summary>
public abstract class SignatureFieldNameDto
{
    /// <summary>
    /// An empty segment keeps the names as prefix::type, so parsers still find the type at index 2.
    /// </summary>
    private const string InstanceId = ""; //We no longer need instance Id

    protected abstract string CommonPrefix { get; }

    public SignatureFieldNameTypes Type { get; set; }

    /// <summary>
    /// Generate full name
    /// </summary>
    protected string BuildPrefix() => CommonPrefix + ":" + InstanceId + ":" + EnumEncoding.GetCode(Type);

    /// <summary>
    /// Force parse field name to selected Dto
    /// </summary>
    /// <exception cref="NotSupportedException" />
    protected static T? Parse<T>(string fieldName) where T:SignatureFieldNameDto, new()
    {
        var Dto = new T();

        // The prefix check is a plain StartsWith, so the "lcn" check also matches names beginning
        // "lcn..." only, not "doclcn"; a non-matching or empty name yields null.
        if (!String.IsNullOrEmpty(fieldName) && fieldName.StartsWith(Dto.CommonPrefix))
        {
            var data = fieldName.Split(':');

            // Segment 2 holds the encoded type; a name without that many segments throws here.
            var type = EnumEncoding.GetValue<SignatureFieldNameTypes>(data[2]);
            // Only Unknown and ElectronicSelfSignedCertificate pass; any other known type throws
            // NotSupportedException.
            if (type != SignatureFieldNameTypes.Unknown && type != SignatureFieldNameTypes.ElectronicSelfSignedCertificate)
                throw new NotSupportedException($"Field name type not supported ({type})");

            Dto.Type = type;
            Dto.ParseData(data);

            return Dto;
        }

        return null;
    }
    protected abstract void ParseData(string[] data);

    /// <summary>
    /// Try parse field name to selected Dto without eception, logging it.
    /// </summary>
    protected static T? TryParse<T>(string fieldName, ILogger? logger = null) where T : SignatureFieldNameDto, new()
    {
        // Any exception from Parse, including bad Guid or missing segments, is logged as a warning
        // and turned into null.
        try
        {
            return Parse<T>(fieldName);
        }
        catch(Exception ex)
        {
            logger?.LogWarning(ex, "Could not parse custom signature field name ("+typeof(T).Name+")");

            return null;
        }
    }
}
