using Melsano.TelreTo.Site.ClientAppApi.Bio.Dashboard;
using System.Collections.Generic;

namespace Melsano.TelreTo.Site.Classes.FortFace
{
    /// <summary>
    /// Debug view listing every FortFace session of one bio session (the FortFace counterpart of
    /// BioSessionFaceTecDebugData).
    /// </summary>
    public class BioSessionFortFaceDebugData
    {
        public List<FortFaceSessionDebugData> Sessions { get; set; }
    }

    /// <summary>
    /// A FortFace session as the dashboard shows it, with its stored data (null when it has none).
    /// </summary>
    public class FortFaceSessionDebugData : FortFaceSessionModel
    {
        public object StorageData { get; set; }
    }
}
