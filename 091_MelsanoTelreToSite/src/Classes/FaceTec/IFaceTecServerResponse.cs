/*
 * Common fields of a FaceTec server response; Error is a nullable bool, so it can be true, false
 * or absent.
 */
using Melsano.FaceTec.Engine;
namespace Melsano.TelreTo.Site.Classes.FaceTec
{
    public interface IFaceTecServerResponse
    {
        bool Success { get; set; }
        bool WasProcessed { get; set; }
        bool? Error { get; set; }
        FaceTecAdditionalSessionData AdditionalSessionData { get; set; }
        FaceTecServerInfo ServerInfo { get; set; }
    }
}
