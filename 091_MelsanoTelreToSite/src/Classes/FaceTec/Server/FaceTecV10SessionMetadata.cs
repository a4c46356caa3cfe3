/*
 * Adds the platform type, as a string, to the base FaceTec session metadata.
 */
namespace Melsano.TelreTo.Site.Classes.FaceTec.Server
{
    public class FaceTecV10SessionMetadata
        : FaceTecBaseSessionMetadata
    {
        public string PlatformType { get; set; }
    }
}
