/*
 * Holds Google Tag Manager container settings; every property is a string with no default value.
 */
namespace Melsano.Signer.Site.Configuration;

public class GoogleTagManagerConfig
{
    public string Id { get; set; }
    public string Auth { get; set; }
    public string Preview { get; set; }
    public string ResourcePath { get; set; }
    public string CspNonce { get; set; }
}
