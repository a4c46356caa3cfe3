/*
 * Stored data of a version-9 FaceTec attempt, versioned JSON that reports its version.
 */
using Melsano.FaceTec.Engine;
namespace Melsano.TelreTo.Site.Classes.FaceTec.Storage
{
    public interface IFaceTecV9AttemptStorageData : IVersionedJsonStorageData
    {
        FaceTecServerInfo ServerInfo { get; set; }
        FaceTecAdditionalSessionData AdditionalSessionData { get; set; }
    }
}
