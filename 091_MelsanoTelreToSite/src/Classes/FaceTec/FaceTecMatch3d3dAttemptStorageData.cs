/*
 * Face-scan storage plus an integer match level; overrides the layout version to 1, below the
 * parent's 2.
 */
using Melsano.TelreTo.Site.Classes.FaceTec.Storage;
using Melsano.TelreTo.Site.Classes.FaceTec.Api.Liveness;
using Newtonsoft.Json;

namespace Melsano.TelreTo.Site.Classes.FaceTec
{
    public class FaceTecMatch3d3dAttemptStorageData : FaceTecFaceScanAttemptStorageData
    {
        public override int GetVersion() => 1;
        public int MatchLevel { get; set; }
    }
}
