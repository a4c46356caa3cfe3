/*
 * Input for an ID-only scan: the ID scan is required, the front and back images are optional, and
 * a flag allows skipping user confirmation.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.TelreTo.Site.Classes.FaceTec.Api.IdScan;

public class FaceTecIdScanOnlyRequest
{
    [Required]
    public byte[] IdScan { get; set; }
    
    public bool SkipUserConfirmation { get; set; }
    
    public byte[] IdScanFrontImage { get; set; }
    
    public byte[] IdScanBackImage { get; set; }
}
