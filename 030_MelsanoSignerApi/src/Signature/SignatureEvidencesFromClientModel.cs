using System;

namespace Melsano.Signer.Api.Signature;

/// <summary>
/// Evidence gathered on the client. Every member may be null, and the ID scan and liveness members
/// hold ids rather than data.
/// </summary>
public class SignatureEvidencesFromClientModel
{
    /// <summary>
    /// Signer geolocation
    /// </summary>
    public GeolocationModel Geolocation { get; set; }

    /// <summary>
    /// Selfie image taken by the client (in base64)
    /// </summary>
    public SelfieModel SelfieImage { get; set; }

    /// <summary>
    /// Id of ID scan (from DataValid integration).
    /// </summary>
    public Guid? IdScanAuthenticationId { get; set; }
    
    /// <summary>
    /// Id of Liveness (from DataValid integration).
    /// </summary>
    public Guid? LivenessAuthenticationId { get; set; }
    public string Ip { get; set; }
    public double? Latitude { get; set; }
    public double? Longitude { get; set; }
}
