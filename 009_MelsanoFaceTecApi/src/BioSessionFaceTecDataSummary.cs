/*
 * Holds one biometric session's outcome: whether it succeeded, how many liveness and ID-scan
 * attempts it took, and the latest captured images as raw bytes.
 */
using System;

namespace Melsano.FaceTec.Api;

public class BioSessionFaceTecDataSummary
{
    public Guid BioSessionId { get; set; }
    public bool BioSessionSuccess { get; set; }
    public int LivenessAttempts { get; set; }
    public int IdScanAttempts { get; set; }
    public byte[]? LatestAuditTrailImage { get; set; }
    public byte[]? LatestPhotoIDBackCrop { get; set; }
    public byte[]? LatestPhotoIDFrontCrop { get; set; }
    public byte[]? LatestPhotoIDFaceCrop {  get; set; }
}
