/*
 * Adds optional front and back document images to the required scan bytes.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.FaceTec.Api.IdScan;

public class FaceTecIdScanOnlyRequest : FaceTecIdScanBaseRequest
{
    public byte[]? IdScanFrontImage { get; set; }
    public byte[]? IdScanBackImage { get; set; }
}
