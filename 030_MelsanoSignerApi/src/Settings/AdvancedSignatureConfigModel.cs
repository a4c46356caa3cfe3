namespace Melsano.Signer.Api.Settings
{
    /// <summary>
    /// Advanced (certificate) signature settings the client needs.
    /// </summary>
    public class AdvancedSignatureConfigModel
    {
        public bool DisplaySecurityContextNames { get; set; }
    }
}
