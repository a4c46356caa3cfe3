/*
 * Versioned JSON storage data that also carries FaceTec server info and additional session data.
 */
using Melsano.FaceTec.Engine;
namespace Melsano.TelreTo.Site.Classes.FaceTec.Storage;

public interface IFaceTecAttemptStorageData : IVersionedJsonStorageData
{
    public FaceTecServerInfo ServerInfo { get; set; }
    public FaceTecAdditionalSessionData AdditionalSessionData { get; set; }
}
