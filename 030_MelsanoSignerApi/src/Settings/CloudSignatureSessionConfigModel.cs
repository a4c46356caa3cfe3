namespace Melsano.Signer.Api.Settings
{
    /// <summary>
    /// Both flags default to false: there is no consent modal, and the checkbox starts unchecked.
    /// </summary>
    public class CloudSignatureSessionConfigModel
    {
        /// <summary>
        /// Defines if cloud signature session modal should be enabled
        /// </summary>
        public bool Enabled { get; set; }
        /// <summary>
        /// Defines if cloud signature session checkbox should be checked by default
        /// </summary>
        public bool CheckboxCheckedByDefault { get; set; }
    }
}
