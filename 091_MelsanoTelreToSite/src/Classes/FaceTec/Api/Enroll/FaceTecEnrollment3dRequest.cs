/*
 * Adds a required subject identifier to the inherited liveness inputs, which are the face scan and
 * both audit trail images.
 */
using System.ComponentModel.DataAnnotations;
using Melsano.TelreTo.Site.Classes.FaceTec.Api.Liveness;

namespace Melsano.TelreTo.Site.Classes.FaceTec.Api.Enroll;

public class FaceTecEnrollment3dRequest: FaceTecLiveness3dRequest
{
    [Required]
    public string SubjectIdentifier { get; set; }
}
