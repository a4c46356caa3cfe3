using Microsoft.Extensions.Logging;
using System;

namespace Melsano.Signer.Site.Classes.Dto;

/// <summary>
/// Fields name standards
/// </summary>
public class CustomSignatureFieldNameDto : SignatureFieldNameDto
{
    /// <summary>
    /// <inheritdoc />
    /// </summary>
    protected override string CommonPrefix => "lcn";

    /// <summary>
    /// Parsed from segment 3 of the field name.
    /// </summary>
    public Guid FlowActionId { get; set; }
    /// <summary>
    /// Parsed from segment 4 of the field name.
    /// </summary>
    public Guid UserId { get; set; }

    /// <summary>
    /// Generate CustomSignatureFieldNameDto class
    /// </summary>
    public CustomSignatureFieldNameDto() { }

    /// <summary>
    /// Generate CustomSignatureFieldNameDto class
    /// </summary>
    public static CustomSignatureFieldNameDto CreateElectronicTimestamp(Guid flowActionId, Guid userId)
    {
        // Builds a name of type ElectronicTimestamp; note that Parse throws NotSupportedException
        // for this type, so such names only come back from TryParse as null.
        return new CustomSignatureFieldNameDto
        {
            Type = SignatureFieldNameTypes.ElectronicTimestamp,
            FlowActionId = flowActionId,
            UserId = userId
        };
    }

    /// <summary>
    /// Generate CustomSignatureFieldNameDto class
    /// </summary>
    public static CustomSignatureFieldNameDto CreateElectronicSelfSignedCertificate(Guid flowActionId, Guid userId)
    {
        // ElectronicSelfSignedCertificate is the one non-Unknown type Parse accepts, so names
        // built here parse back.
        return new CustomSignatureFieldNameDto
        {
            Type = SignatureFieldNameTypes.ElectronicSelfSignedCertificate,
            FlowActionId = flowActionId,
            UserId = userId
        };
    }

    /// <summary>
    /// Try generate CustomSignatureFieldNameDto class. If not possible, format it empty (unknown).
    /// <br/>
    /// <br/>
    /// Will never throw
    /// </summary>
    public static CustomSignatureFieldNameDto TryParse(string fieldName, ILogger? logger = null) => TryParse<CustomSignatureFieldNameDto>(fieldName, logger);

    /// <summary>
    /// Parse field name to Dto. Pseudo unit test.
    /// </summary>
    /// <exception cref="NotSupportedException" />
    public static CustomSignatureFieldNameDto Parse(string fieldName) => Parse<CustomSignatureFieldNameDto>(fieldName);

    protected override void ParseData(string[] data)
    {
        // Indexes 3 and 4 follow the layout from ToString; a name with fewer segments throws
        // IndexOutOfRangeException.
        FlowActionId = Guid.Parse(data[3]);
        UserId = Guid.Parse(data[4]);
    }

    /// <summary>
    /// <inheritdoc />
    /// </summary>
    public override string ToString()
    {
        // Gives prefix:instance:type:flowAction:user, five segments in all, both ids in N format
        // without dashes.
        var s = BuildPrefix() + $":{FlowActionId:N}:{UserId:N}";

        return s;
    }
}
