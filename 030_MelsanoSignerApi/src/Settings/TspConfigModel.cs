namespace Melsano.Signer.Api.Settings
{
    /// <summary>
    /// Trust service provider (cloud certificate) settings the client needs.
    /// </summary>
    public class TspConfigModel
    {
        public bool Enabled { get; set; }
        public bool DiscoveryEnabled { get; set; }
    }
}
