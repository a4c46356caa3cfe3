namespace Melsano.Signer.Api.Settings
{
    /// <summary>
    /// Single switch; its false default leaves the calculation off.
    /// </summary>
    public class TelrivikConfigModel
    {
        /// <summary>
        /// Defines if certificates total and recent awareness informations are calculated for downloaded certificates.
        /// </summary>
        public bool Enabled { get; set; }
    }
}
