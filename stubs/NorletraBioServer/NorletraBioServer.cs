// Stand-in for the Norletra agent biometrics service (fingerprint enrolment and one-to-one verification of
// registration agents), serving the calls 006's NorletraBioService makes: enrol a subject with its captured
// body parts (POST api/v2/subject), verify one captured body part against the enrolled subject (POST
// api/v2/verify), delete a subject (DELETE api/v2/subject/{uuid}). It does no fingerprint matching: a
// capture matches when its template bytes equal the ones enrolled for that body part.
using System.Net;
using Newtonsoft.Json.Linq;

namespace StandIns;

public sealed class NorletraBioServer : StandInServer
{
    private readonly Dictionary<string, Dictionary<string, string>> subjects = new();

    public NorletraBioServer(int port = 0) : base(port) { }

    protected override Answer Respond(HttpListenerRequest request, byte[] body)
    {
        var segments = request.Url!.AbsolutePath.Trim('/').Split('/', StringSplitOptions.RemoveEmptyEntries);
        switch (request.HttpMethod, segments)
        {
            case ("POST", ["api", "v2", "subject"]):
            {
                var enrol = JObject.Parse(Text(body));
                var uuid = Guid.NewGuid().ToString();
                subjects[uuid] = templates(enrol);
                return Json(200, new JObject { ["uuid"] = uuid, ["code"] = enrol["code"], ["applicationId"] = enrol["applicationId"] });
            }
            case ("POST", ["api", "v2", "verify"]):
            {
                var verify = JObject.Parse(Text(body));
                if (!subjects.TryGetValue((string)verify["uuid"] ?? "", out var enrolled))
                    return Json(404, new JObject { ["message"] = "Subject not found" });
                var match = templates(verify).All(t => enrolled.TryGetValue(t.Key, out var data) && data == t.Value);
                return Json(200, new JObject { ["result"] = match ? "MATCH" : "NO_MATCH" });
            }
            case ("DELETE", ["api", "v2", "subject", var uuid]):
                return subjects.Remove(uuid) ? Json(200, new JObject()) : Json(404, new JObject { ["message"] = "Subject not found" });
            default:
                return Json(404, new JObject { ["message"] = "Not found" });
        }
    }

    /// <summary>The template (base64 data) of each body part that has one, by body part.</summary>
    private static Dictionary<string, string> templates(JObject request) =>
        ((JArray)request["bodyParts"] ?? new JArray()).OfType<JObject>()
            .Where(p => p["data"] != null && p["data"].Type != JTokenType.Null)
            .GroupBy(p => (string)p["bodyPart"])
            .ToDictionary(g => g.Key, g => (string)g.First()["data"]);
}
