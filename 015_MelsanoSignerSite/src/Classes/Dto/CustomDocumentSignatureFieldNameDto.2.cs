using Microsoft.Extensions.Logging;
using System;

namespace Melsano.Signer.Site.Classes.Dto;

/// <summary>
/// Fields name standards
/// </summary>
public class CustomDocumentSignatureFieldNameDto : SignatureFieldNameDto
{
    /// <summary>
    /// <inheritdoc />
    /// </summary>
    protected override string CommonPrefix => "doclcn";

    public Guid DocumentId { get; set; }

    /// <summary>
    /// Generate CustomDocumentSignatureFieldNameDto class
    /// </summary>
    public CustomDocumentSignatureFieldNameDto() { }

    /// <summary>
    /// Generate CustomDocumentSignatureFieldNameDto class
    /// </summary>
    public static CustomDocumentSignatureFieldNameDto Create(SignatureFieldNameTypes type, Guid documentId)
    {
        return new CustomDocumentSignatureFieldNameDto
        {
            Type = type,
            DocumentId = documentId
        };
    }

    /// <summary>
    /// Try generate CustomDocumentSignatureFieldNameDto class. If not possible, format it empty (unknown).
    /// <br/>
    /// <br/>
    /// Will never throw
    /// </summary>
    public static CustomDocumentSignatureFieldNameDto TryParse(string fieldName, ILogger? logger = null) => TryParse<CustomDocumentSignatureFieldNameDto>(fieldName, logger);

    /// <summary>
    /// Parse field name to Dto. Pseudo unit test.
    /// </summary>
    /// <exception cref="NotSupportedException" />
    public static CustomDocumentSignatureFieldNameDto Parse(string fieldName) => Parse<CustomDocumentSignatureFieldNameDto>(fieldName);

    /// <summary>
    /// Segment 3 holds the document id as written by ToString; a malformed value makes Guid.Parse
    /// throw, which TryParse turns into null.
    /// </summary>
    protected override void ParseData(string[] data)
    {
        DocumentId = Guid.Parse(data[3]);
    }

    /// <summary>
    /// <inheritdoc />
    /// </summary>
    public override string ToString()
    {
        // With the N format the id is 32 hex digits without dashes, so the name keeps exactly four
        // colon-separated segments and ParseData finds the id at index 3.
        var s = BuildPrefix() + $":{DocumentId:N}";

        return s;
    }
}
