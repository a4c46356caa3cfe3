/*
 * Image formats for a face answer, written and read by member name through StringEnumConverter.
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
