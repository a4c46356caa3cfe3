/*
 * Starts a video identification session for a subject, optionally with the document type and
 * number the captured ID is expected to show.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.TelreTo.Api.Bio.Sessions
{
    public class StartVideoIdentificationSessionRequest : StartBioSessionRequest
    {
        [MaxLength(200)]
        public string SubjectIdentifier { get; set; }
        public IdentificationDocumentParams ExpectedIdCaptureParams { get; set; }
        /// <summary>
        /// Nullable, so unset stays distinguishable from false.
        /// </summary>
        public bool? AllowIdCaptureValidationSkips { get; set; }
    }

    /// <summary>
    /// Expected document values, capped at 200 and 64 characters.
    /// </summary>
    public class IdentificationDocumentParams
    {
        [MaxLength(200)]
        public string DocumentType { get; set; }
        [MaxLength(64)]
        public string IdNumber { get; set; }
    }
}
