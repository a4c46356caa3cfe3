/*
 * Holds the result of extending an archival signature along with the current and new CAdES
 * timestamps; Extended is true whenever ExtendedContent is non-null, even if empty.
 */
using Melsano.Pki.Cades;
using Newtonsoft.Json;
namespace Melsano.TelreTo.Site.Services.RemoteSignature;

public class ExtendArchivalSignatureResult {
    public bool Extended => ExtendedContent != null;
    public byte[] ExtendedContent { get; set; }

    public CadesTimestamp CurrentTimestamp { get; set; }

    public CadesTimestamp NewTimestamp { get; set; }
}
