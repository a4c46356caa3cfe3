namespace Melsano.Signer.Api.Settings
{
    /// <summary>
    /// Colours of the site theme.
    /// </summary>
    public class ThemeConfigModel
    {
        public string Primary { get; set; }
        public string Accent { get; set; }
    }
}
