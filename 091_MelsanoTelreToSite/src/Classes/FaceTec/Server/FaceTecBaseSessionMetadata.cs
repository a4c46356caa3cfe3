namespace Melsano.TelreTo.Site.Classes.FaceTec.Server
{
    /// <summary>The session metadata common to the FaceTec server versions; V10 adds the platform type.</summary>
    public class FaceTecBaseSessionMetadata
    {
        public Guid? SessionID { get; set; }
        public string AppID { get; set; }
        public string InstallationID { get; set; }
        public string IpAddress { get; set; }
        public string DeviceSDKVersion { get; set; }
        public string DeviceModel { get; set; }
        public string UserAgent { get; set; }
    }
}
