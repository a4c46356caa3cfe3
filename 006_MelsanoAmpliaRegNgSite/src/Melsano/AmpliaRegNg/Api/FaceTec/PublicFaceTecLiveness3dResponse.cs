/*
 * Liveness response for anonymous callers: the constructor copies the FaceTec result fields from
 * the client response, and State carries the next session token, which FaceTecService fills in.
 */
using Melsano.FaceTec.Api;
using Melsano.FaceTec.Api.Liveness;

namespace Melsano.AmpliaRegNg.Api.FaceTec;

public class PublicFaceTecLiveness3dResponse : FaceTecLiveness3dResponse
{
    public string State { get; set; }

    public PublicFaceTecLiveness3dResponse(FaceTecLiveness3dResponse response)
    {
        ScanResultBlob = response.ScanResultBlob;
        FaceScanSecurityChecks = response.FaceScanSecurityChecks;
        Success = response.Success;
        WasProcessed = response.WasProcessed;
        SessionState = response.SessionState;
    }
}
