/*
 * Adds a subject identifier with no length cap, unlike the liveness and video identification
 * requests.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.TelreTo.Api.Bio.Sessions
{
    public class StartIdentificationDocumentCaptureSessionRequest : StartBioSessionRequest
    {
        public string SubjectIdentifier { get; set; }
    }
}
