/*
 * Stored data of a version-10 FaceTec attempt. As versioned JSON data, it must also report its
 * version through GetVersion.
 */
using Melsano.FaceTec.Engine;
using Melsano.TelreTo.Site.Classes.FaceTec.Server;

namespace Melsano.TelreTo.Site.Classes.FaceTec.Storage
{
    public interface IFaceTecV10AttemptStorageData : IVersionedJsonStorageData
    {
        bool Success { get; set; }
        public FaceTecV10SessionMetadata SessionMetadata { get; set; }
        string SessionExtraFlags { get; set; }
        FaceTecServerInfo ServerInfo { get; set; }
    }
}
