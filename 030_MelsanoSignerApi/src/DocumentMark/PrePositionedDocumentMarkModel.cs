using Melsano.Signer.Api;

namespace Melsano.Signer.Api.DocumentMark
{
    /// <summary>
    /// A mark placed before signing, of a type, optionally on one upload of an envelope.
    /// </summary>
    public class PrePositionedDocumentMarkModel : DocumentMarkPositionModel
    {
        public DocumentMarkType Type { get; set; }
        public string UploadId { get; set; }
    }
}
