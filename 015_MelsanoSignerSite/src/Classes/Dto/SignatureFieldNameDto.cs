using Melsano.Spa.Engine;
using Microsoft.Extensions.Logging;

namespace Melsano.Signer.Site.Classes.Dto;

/*
        field name format:

        Common for all types:         lcn (three letters, indicating the field name is custom)

        ElectronicTimestamp:                 lcn:{InstanceId}:{TypeCode}:{FlowActionId}:{UserId}
        ElectronicSelfSignedCertificate:     lcn:{InstanceId}:{TypeCode}:{FlowActionId}:{UserId}

        FlowActionId and UserId are GUIDs.
*/

/// <summary>
/// Carries FlowAction and User for field name, that points to PAdES digital signature field (form field)
/// I.e. Every electronic signature and every timestamp must be linked to FlowAction and User.
/// </summary>
/// <remarks>
/// Documents signed in the context of a FlowAction are stamped by the service, not by the user.
/// In order to keep track of the FlowAction and the User, the PDF field name will follow this pattern
/// </remarks>
public class CustomSignatureFieldNameDto : SignatureFieldNameDto
{
    protected override string CommonPrefix => "lcn";

    public System.Guid FlowActionId { get; set; }
    public System.Guid UserId { get; set; }

    public CustomSignatureFieldNameDto()
    {
    }

    public static CustomSignatureFieldNameDto CreateElectronicTimestamp( System.Guid flowActionId, System.Guid userId )
    {
        return new CustomSignatureFieldNameDto { Type = SignatureFieldNameTypes.ElectronicTimestamp, FlowActionId = flowActionId, UserId = userId };
    }

    public static CustomSignatureFieldNameDto CreateElectronicSelfSignedCertificate( System.Guid flowActionId, System.Guid userId )
    {
        return new CustomSignatureFieldNameDto { Type = SignatureFieldNameTypes.ElectronicSelfSignedCertificate, FlowActionId = flowActionId, UserId = userId };
    }

    public static CustomSignatureFieldNameDto? TryParse( string fieldName, ILogger? logger = null )
    {
        return TryParse<CustomSignatureFieldNameDto>( fieldName, logger );
    }

    public static CustomSignatureFieldNameDto Parse( string fieldName )
    {
        return Parse<CustomSignatureFieldNameDto>( fieldName );
    }

    protected override void ParseData( string[] data )
    {
        FlowActionId = System.Guid.Parse( data[3] );
        UserId = System.Guid.Parse( data[4] );
    }

    public override string ToString()
    {
        return $"{BuildPrefix()}:{FlowActionId:N}:{UserId:N}";
    }
}


/// <summary>
/// Base class for all field names that we forge, sent to the lib/service
/// </summary>
public abstract class SignatureFieldNameDto
{
    /// <summary>
    /// This must never contain ':', because Parse finds every value by its position after splitting
    /// on ':'.
    /// </summary>
    private const string InstanceId = "";

    protected abstract string CommonPrefix { get; }
    protected abstract void ParseData( string[] data );

    public SignatureFieldNameTypes Type { get; set; }

    /// <summary>
    /// Concatenates delimited values such as 
    /// lcn:{InstanceId}:{TypeCode}:{extraValue1}:{extraValue2}:...
    /// </summary>
    protected string BuildPrefix()
    {
        // Token layout is 0 prefix, 1 InstanceId, 2 type code, with subclass values from token 3
        // on. GetCode here and EnumEncoding.GetValue in Parse must map each type both ways.
        return $"{CommonPrefix}:{InstanceId}:{EnumEncoding.GetCode( Type )}";
    }

    protected static T? Parse<T>( string fieldName )
        where T : SignatureFieldNameDto, new()
    {
        var handler = new T();
        // Returns null for null, empty or other-prefix names. The check is on the raw start of the
        // string, not on token 0.
        if ( !string.IsNullOrEmpty( fieldName ) && fieldName.StartsWith( handler.CommonPrefix ) )
        {
            var tokens = fieldName.Split( ':' );
            // A name with fewer than three tokens throws IndexOutOfRangeException here.
            var type = EnumEncoding.GetValue<SignatureFieldNameTypes>( tokens[2] );

            // Only None and ElectronicSelfSignedCertificate pass. Any other type,
            // ElectronicTimestamp included, throws NotSupportedException, which TryParse turns
            // into null.
            if ( type != SignatureFieldNameTypes.None &&
                 type != SignatureFieldNameTypes.ElectronicSelfSignedCertificate )
            {
                throw new System.NotSupportedException( $"Field name type not supported ({type})" );
            }

            handler.Type = type;
            // ParseData indexes tokens directly, so a missing token or a malformed GUID throws.
            handler.ParseData( tokens );

            return handler;
        }

        return null;
    }

    protected static T? TryParse<T>( string fieldName, ILogger? logger = null )
        where T : SignatureFieldNameDto, new()
    {
        try
        {
            return Parse<T>( fieldName );
        }
        catch ( System.Exception ex )
        {
            // Every exception from Parse becomes a warning and a null result; nothing is logged
            // when logger is null.
            logger?.LogWarning( ex, $"Could not parse custom signature field name ({typeof( T ).Name})" );
            return null;
        }
    }
}
