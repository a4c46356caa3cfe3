using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Melsano.TelreTo.Api.File
{
    /// <summary>
    /// Older upload in parts: begin gives a blob token and the part size, each part is posted
    /// and the end request lists the ids the parts were given, in order.
    /// </summary>
    public class MultipartUploadBeginResponse
    {
        public string BlobToken { get; set; }
        public int PartSize { get; set; }
    }

    public class MultipartUploadEndRequest
    {
        [Required]
        public List<string> PartETags { get; set; }
    }
}
