/*
 * Signature options serialized with Json.NET under short property names such as "t" and "iru",
 * which keeps the serialized form compact.
 */
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.Signature;
using Melsano.TelreTo.Site.Classes;
using Newtonsoft.Json;
namespace Melsano.TelreTo.Site.Services.RemoteSignature;

public class SignatureOptions {
    /// <summary>
    /// Leaves Type at the enum's default value and all format-specific option objects null.
    /// </summary>
    public SignatureOptions() { }
    public SignatureOptions(SignatureTypes type) {
        Type = type;
    }


    [JsonProperty("t")]
    public SignatureTypes Type { get; set; }

    [JsonProperty("p")]
    public PdfSignatureOptions Pdf { get; set; }

    [JsonProperty("c")]
    public CmsSignatureOptions Cms { get; set; }

    [JsonProperty("x")]
    public XmlSignatureOptions Xml { get; set; }

    [JsonProperty("iru")]
    public bool IgnoreRevocationStatusUnknown { get; set; }
    /// <summary>
    /// Nullable, so an unset value stays distinguishable from an explicit false.
    /// </summary>
    [JsonProperty("scc")]
    public bool? SubjectIsCmsToCoSign { get; set; }
}
