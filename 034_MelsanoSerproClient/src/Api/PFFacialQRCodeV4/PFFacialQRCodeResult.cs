/*
 * Holds the face-plus-QR-code person check result: nullable existence flags, RFB and CNH details,
 * the QR code comparison and the face liveness outcome.
 */
using Melsano.SerproClient.Api.Result;
using Newtonsoft.Json;

namespace Melsano.SerproClient.Api.PFFacialQRCodeV4;

public class PFFacialQRCodeResult
{
    public bool? RFBExiste { get; set; }

    public bool? CNHExiste { get; set; }

    public RFBResult? RFB { get; set; }

    public CNHResult? CNH { get; set; }

    /// <summary>
    /// Maps the lowercase "qrcode" key, which default name matching might not bind to this
    /// property.
    /// </summary>
    [JsonProperty("qrcode")]
    public Result.QRCodeResult? QRCode { get; set; }

    public FaceLivenessResult? BiometriaFacial { get; set; }
}
