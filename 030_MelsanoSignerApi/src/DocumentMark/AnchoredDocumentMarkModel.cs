using Melsano.Signer.Api;

namespace Melsano.Signer.Api.DocumentMark
{
    /// <summary>
    /// A mark placed relative to a text found in the document, shifted by the offsets.
    /// </summary>
    public class AnchoredDocumentMarkModel
    {
        public DocumentMarkType Type { get; set; }
        public string AnchorText { get; set; }
        public bool CaseSensitive { get; set; }
        public bool IgnoreIfNotPresent { get; set; }
        public double OffsetX { get; set; }
        public double OffsetY { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
    }
}
