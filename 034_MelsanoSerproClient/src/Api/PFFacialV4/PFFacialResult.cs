/*
 * Holds the face person check result: nullable RFB and CNH existence flags, their details and the
 * face liveness outcome.
 */
using Melsano.SerproClient.Api.Result;

namespace Melsano.SerproClient.Api.PFFacialV4;

public class PFFacialResult
{
    public bool? RFBExiste { get; set; }

    public bool? CNHExiste { get; set; }

    public RFBResult? RFB { get; set; }

    public CNHResult? CNH { get; set; }

    public FaceLivenessResult? BiometriaFacial { get; set; }
}
