/*
 * Ways a citizen's consent was collected. StringEnumConverter writes and reads each member as its
 * EnumMember text, so FormularioWebInternet travels as "FORMULARIO_WEB_INTERNET" rather than as
 * its number.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Melsano.Datavalid.Api
{
    /// <summary>
    /// Meio utilizado para coletar o consentimento do cidadão: "FORMULARIO_IMPRESSO", "FORMULARIO_WEB_INTERNET", "FORMULARIO_WEB_INTRANET", "APLICATIVO_WEB", "MANIFESTACAO_AUDIO_VIDEO"
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum MeioColetaConsentimentoV5
    {
        /// <summary>
        /// Numbering starts at 1, so an unset value of 0 matches no member and has no EnumMember
        /// text.
        /// </summary>
        [EnumMember(Value = "FORMULARIO_IMPRESSO")]
        FormularioImpresso = 1,
        [EnumMember(Value = "FORMULARIO_WEB_INTERNET")]
        FormularioWebInternet = 2,
        [EnumMember(Value = "FORMULARIO_WEB_INTRANET")]
        FormularioWebIntranet = 3,
        [EnumMember(Value = "APLICATIVO_WEB")]
        AplicativoWeb = 4,
        [EnumMember(Value = "MANIFESTACAO_AUDIO_VIDEO")]
        ManifestacaoAudioVideo = 5
    }
}
