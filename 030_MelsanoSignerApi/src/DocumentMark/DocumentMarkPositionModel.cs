using Melsano.Signer.Api;

namespace Melsano.Signer.Api.DocumentMark
{
    /// <summary>
    /// Where a mark is drawn: page and top-left corner, width and height in the page's units.
    /// </summary>
    public class DocumentMarkPositionModel
    {
        public int? PageNumber { get; set; }
        public double TopLeftX { get; set; }
        public double TopLeftY { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public double? FontSize { get; set; }
    }
}
