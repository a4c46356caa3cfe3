using Melsano.DataAnnotations;

namespace Melsano.Signer.Api
{
    /// <summary>
    /// Sent as names in JSON; Timestamp, being zero, is the default value.
    /// </summary>
    [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum ElectronicSignatureModes
    {
        /// <summary>
        /// Modo padrão que utiliza carimbo de tempo com certificado compartilhado.
        /// </summary>
        Timestamp,

        /// <summary>
        /// Modo que utiliza um certificado próprio auto-assinado.
        /// </summary>
        SelfSigned,
        // Members the site uses that this version lacked (appended).
        Automatic
    }
}
