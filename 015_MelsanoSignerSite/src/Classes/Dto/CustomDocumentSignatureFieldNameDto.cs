/*
 * Builds and reads signature field names that carry a document id under the doclcn prefix, while
 * the base class supplies the shared prefix, type code and parsing.
 */
using Microsoft.Extensions.Logging;

namespace Melsano.Signer.Site.Classes.Dto;

/// <summary>
/// Carries the DocumentId for a custom signature field name.
/// Format: doclcn:{InstanceId}:{TypeCode}:{documentId-nohyphens}
/// </summary>
public class CustomDocumentSignatureFieldNameDto : SignatureFieldNameDto
{
    protected override string CommonPrefix => "doclcn";

    public System.Guid DocumentId { get; set; }

    public CustomDocumentSignatureFieldNameDto()
    {
    }

    public static CustomDocumentSignatureFieldNameDto Create( SignatureFieldNameTypes type, System.Guid documentId )
    {
        return new CustomDocumentSignatureFieldNameDto { Type = type, DocumentId = documentId };
    }

    /// <summary>
    /// Returns null instead of throwing on any parse failure, logging a warning when a logger is
    /// given.
    /// </summary>
    public static CustomDocumentSignatureFieldNameDto? TryParse( string fieldName, ILogger? logger = null )
    {
        return TryParse<CustomDocumentSignatureFieldNameDto>( fieldName, logger );
    }

    public static CustomDocumentSignatureFieldNameDto Parse( string fieldName )
    {
        return Parse<CustomDocumentSignatureFieldNameDto>( fieldName );
    }

    /// <summary>
    /// data is the whole name split on colons, so index 3 follows prefix, instance id and type
    /// code; Guid.Parse throws on a malformed value.
    /// </summary>
    protected override void ParseData( string[] data )
    {
        DocumentId = System.Guid.Parse( data[3] );
    }

    /// <summary>
    /// N format writes the Guid as 32 hex digits without hyphens, which ParseData reads back.
    /// </summary>
    public override string ToString()
    {
        return $"{BuildPrefix()}:{DocumentId:N}";
    }
}
