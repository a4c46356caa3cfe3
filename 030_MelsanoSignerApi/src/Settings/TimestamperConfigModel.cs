namespace Melsano.Signer.Api.Settings
{
    /// <summary>
    /// Timestamper settings the client needs.
    /// </summary>
    public class TimestamperConfigModel
    {
        public bool Enabled { get; set; }
        public bool DisableOrganizationSettingsByNonInstanceAdmin { get; set; }
    }
}
