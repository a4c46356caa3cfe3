/*
 * Declares the success and processed flags that a FaceTec server response exposes. The base class
 * adds a nullable error flag, where null means no value was sent, plus additional session data and
 * server info.
 */
using Melsano.FaceTec.Engine;
namespace Melsano.TelreTo.Site.Classes.FaceTec.Server
{
    public interface IFaceTecServerResponse
    {
        bool Success { get; set; }
        bool WasProcessed { get; set; }
    }

    public class BaseFaceTecServerResponse
        : IFaceTecServerResponse
    {
        public bool Success { get; set; }
        public bool WasProcessed { get; set; }

        public bool? Error { get; set; }
        public FaceTecAdditionalSessionData AdditionalSessionData { get; set; }
        public FaceTecServerInfo ServerInfo { get; set; }
    }
}
