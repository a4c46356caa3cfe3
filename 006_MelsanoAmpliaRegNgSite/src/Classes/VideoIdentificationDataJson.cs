using Melsano.AmpliaRegNg.Api.Orders;
using Melsano.TelreTo.Api.Bio.Sessions;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Melsano.AmpliaRegNg.Site.Classes;

/// <summary>
/// The stored form of a video identification's result: the session status as JSON, read back as
/// the API's VideoIdentificationData (same member names).
/// </summary>
public class VideoIdentificationDataJson
{
    private static readonly JsonSerializerSettings settings = new() { Converters = { new StringEnumConverter() } };

    private readonly string json;

    public VideoIdentificationDataJson(VideoIdentificationSessionStatusModel sessionStatus)
    {
        json = JsonConvert.SerializeObject(sessionStatus, settings);
    }

    public string Serialize() => json;

    public static VideoIdentificationData Deserialize(string json) => JsonConvert.DeserializeObject<VideoIdentificationData>(json, settings);
}
