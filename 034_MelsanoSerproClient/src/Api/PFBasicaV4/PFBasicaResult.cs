/*
 * Holds a basic person check result: RFB and CNH existence flags, defaulting to false, plus each
 * part's details.
 */
using Melsano.SerproClient.Api.Result;

namespace Melsano.SerproClient.Api.PFBasicaV4;

public class PFBasicaResult
{
    public bool RFBExiste { get; set; } = false;

    public bool CNHExiste { get; set; } = false;

    public RFBResult? RFB { get; set; }

    public CNHResult? CNH { get; set; }
}
