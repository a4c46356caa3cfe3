/*
 * Facts about an uploaded PDF: page count, whether signature fields exist, and the text anchors
 * found.
 */
using System.Collections.Generic;

namespace Melsano.Signer.Api.Uploads
{
    public class UploadPdfInfoResponse
    {
        public bool HasSignatureFields { get; set; }

        public int PageCount { get; set; }

        public List<UploadAnchorModel> Anchors { get; set; }
    }
}
