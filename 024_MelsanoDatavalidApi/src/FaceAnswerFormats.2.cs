/*
 * The attribute makes Newtonsoft write each member as its name, such as "PDF", rather than a
 * number; the values are implicit, so an unset format is JPG (0).
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Melsano.Datavalid.Api
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum FaceAnswerFormats
    {
        JPG,
        PDF,
        PNG
    }
}
