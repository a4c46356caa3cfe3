namespace Melsano.Signer.Api.Settings
{
    /// <summary>
    /// Single switch; its false default leaves CSC integration off.
    /// </summary>
    public class CscConfigModel
    {
        /// <summary>
        /// Defines if csc integration is enabled.
        /// </summary>
        public bool Enabled { get; set; }
    }
}
