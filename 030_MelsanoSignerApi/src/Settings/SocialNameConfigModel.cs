namespace Melsano.Signer.Api.Settings
{
    /// <summary>
    /// Whether social names are enabled.
    /// </summary>
    public class SocialNameConfigModel
    {
        public bool Enabled { get; set; }
    }
}
