/*
 * One text anchor found on a PDF page: its page number, its box given by a top-left corner, width
 * and height, and that page's width and height.
 */
namespace Melsano.Signer.Api.Uploads
{
    public class UploadAnchorModel
    {
        public string Text { get; set; }

        public int PageNumber { get; set; }

        public double TopLeftX { get; set; }

        public double TopLeftY { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }

        public double PageWidth { get; set; }

        public double PageHeight { get; set; }
    }
}
