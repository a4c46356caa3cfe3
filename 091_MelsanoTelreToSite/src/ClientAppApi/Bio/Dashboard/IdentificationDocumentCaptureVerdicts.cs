/*
 * Verdict on a document capture; NotAttempted is zero, so an unset value reads as not attempted.
 */
using Melsano.DataAnnotations;

namespace Melsano.TelreTo.Site.ClientAppApi.Bio.Dashboard
{
    public enum IdentificationDocumentCaptureVerdicts
    {
        NotAttempted = 0,
        Accepted = 1,
        AcceptedWithWaivedCriteria = 2,
        Rejected = 3
    }
}
