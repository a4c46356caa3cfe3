using System.ComponentModel.DataAnnotations;

// In the namespace the site's upload service imports.
namespace Melsano.TelreTo.Api
{
    /// <summary>
    /// Starts the upload of an enrollment batch file. The file then goes up in segments of the
    /// given length, each answered with the ticket for the next one.
    /// </summary>
    public class StartBioEnrollmentBatchUploadRequest
    {
        [Required]
        public string FileName { get; set; }
        public string ContentType { get; set; }
        public long FileLength { get; set; }
    }

    public class StartBioEnrollmentBatchUploadResponse
    {
        public string Ticket { get; set; }
        public int SegmentLength { get; set; }
        public int SegmentCount { get; set; }
    }

    public class BioEnrollmentBatchUploadSegmentResponse
    {
        public string Ticket { get; set; }
        public int SegmentNumber { get; set; }
        public long BytesReceived { get; set; }
        public bool Completed { get; set; }
    }
}
