/*
 * Wraps a library liveness response and adds a State string for the caller.
 */
using Melsano.FaceTec.Api.Liveness;

namespace Melsano.AmpliaRegNg.Api.FaceTec
{
  public class PublicFaceTecLiveness3dResponse : FaceTecLiveness3dResponse
  {
    public string State { get; set; }

    /// <summary>
    /// Copies four result fields from the given response; State is not set here and stays null
    /// until assigned separately. A null response throws.
    /// </summary>
    public PublicFaceTecLiveness3dResponse(FaceTecLiveness3dResponse response)
    {
      ScanResultBlob = response.ScanResultBlob;
      FaceScanSecurityChecks = response.FaceScanSecurityChecks;
      Success = response.Success;
      WasProcessed = response.WasProcessed;
    }
  }
}
