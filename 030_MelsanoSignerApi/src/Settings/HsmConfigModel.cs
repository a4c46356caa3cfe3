namespace Melsano.Signer.Api.Settings
{
    /// <summary>
    /// The values are numbered implicitly from zero, so inserting or reordering members shifts
    /// every later number.
    /// </summary>
    public enum HsmServiceTypes
    {
	    None,
	    ConfidSign,
        SafeSign,
        NorletraDesk
    }

    public class HsmConfigModel
    {
        /// <summary>
        /// Defines if hsm integration is enabled.
        /// </summary>
        public bool Enabled { get; set; }
        /// <summary>
        /// Defines if local certificate authority integration is enabled.
        /// </summary>
        public bool EnableLocalCA { get; set; }
        /// <summary>
        /// Holds None, the zero value, when unset.
        /// </summary>
        public HsmServiceTypes Type { get; set; }
        public string ImageUrl { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// Define if the Pin is Pin Safenet.
        /// </summary>
        public bool SupportsPinProtection { get; set; }
    }
}
