namespace Melsano.TelreTo.Site.Classes.FaceTec.Server
{
    /// <summary>The session metadata common to the FaceTec server versions; V10 adds the platform type.</summary>
    public class FaceTecBaseSessionMetadata
    {
    }
}
