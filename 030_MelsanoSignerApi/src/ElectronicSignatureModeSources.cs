using Melsano.DataAnnotations;

namespace Melsano.Signer.Api
{
    /// <summary>
    /// Sent as member names in JSON, so renaming changes payloads.
    /// </summary>
    [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum ElectronicSignatureModeSources
    {
        Configuration,

        Setting,
        // Members the site uses that this version lacked (appended).
        Config,
        SuperAdmin
    }
}
