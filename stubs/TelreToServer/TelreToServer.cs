// Stand-in for a TelreTo server (the 091 site does not start here yet): serves, for one API key, the calls
// the 010 client makes for document keys (allocate, query) and bio liveness sessions (start, the user's
// session page, status, details, completion). It has no face capture: a session page visit ends the session as
// failed liveness and sends the user back to the return URL with the completion ticket, or, for a session of a
// trusted origin (a page that embeds the session), answers the ticket itself.
using System.Net;
using System.Security.Cryptography;
using Newtonsoft.Json.Linq;

namespace StandIns;

public sealed class TelreToServer : StandInServer
{
    private const string KeyAlphabet = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";

    private sealed class BioSession
    {
        public Guid Id;
        public string ReturnUrl;
        public string TrustedOrigin;
        public bool Ended;
        public string Ticket;
    }

    private readonly string apiKey;
    private readonly Dictionary<string, JObject> documentKeys = new();
    private readonly Dictionary<Guid, BioSession> sessions = new();

    public TelreToServer(string apiKey) => this.apiKey = apiKey;

    protected override Answer Respond(HttpListenerRequest request, byte[] body)
    {
        var path = request.Url!.AbsolutePath.TrimEnd('/');
        var segments = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
        // the user's session page (no API key: the user's browser opens it)
        if (segments is ["bio", "sessions", var pageId] && request.HttpMethod == "GET" && Guid.TryParse(pageId, out var sessionId) && sessions.TryGetValue(sessionId, out var visited))
        {
            visited.Ended = true;
            visited.Ticket = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
            if (visited.TrustedOrigin != null)
                return new(200, "text/plain", System.Text.Encoding.UTF8.GetBytes(visited.Ticket));
            return new(302, "text/plain", Array.Empty<byte>(), $"{visited.ReturnUrl}?ticket={visited.Ticket}");
        }
        if (request.Headers["X-Api-Key"] != apiKey)
            return Json(401, new JObject { ["message"] = "Missing or invalid API key" });

        switch (request.HttpMethod, segments)
        {
            case ("POST", ["api", "document-keys"]):
                var key = new string(RandomNumberGenerator.GetItems<char>(KeyAlphabet, 16));
                documentKeys[key] = new JObject { ["metadata"] = field(body, "provisionalMetadata") ?? JValue.CreateNull() };
                return Json(200, new JObject { ["key"] = key, ["formattedKey"] = format(key) });
            case ("GET", ["api", "document-keys", var queried]):
                var normalized = queried.Replace("-", "").ToUpperInvariant();
                if (!documentKeys.TryGetValue(normalized, out var entry))
                    return Json(200, new JObject { ["found"] = false });
                return Json(200, new JObject { ["found"] = true, ["formattedKey"] = format(normalized), ["hasDocument"] = false, ["provisionalMetadata"] = entry["metadata"] });
            case ("POST", ["api", "bio", "sessions", "liveness"]):
                var returnUrl = (string)field(body, "returnUrl");
                var trustedOrigin = (string)field(body, "trustedOrigin");
                if (!string.IsNullOrEmpty(returnUrl) && !string.IsNullOrEmpty(trustedOrigin))
                    return error("BioSessionInvalidInteractionMethodConfiguration", "You must only provide ReturnUrl or TrustedOrigin, not both.");
                if (string.IsNullOrEmpty(returnUrl) && string.IsNullOrEmpty(trustedOrigin))
                    return Json(400, new JObject { ["message"] = "A return URL or a trusted origin is required" });
                var session = new BioSession { Id = Guid.NewGuid(), ReturnUrl = returnUrl, TrustedOrigin = string.IsNullOrEmpty(trustedOrigin) ? null : trustedOrigin };
                sessions[session.Id] = session;
                return Json(200, new JObject { ["sessionType"] = "Liveness", ["sessionId"] = session.Id, ["sessionUrl"] = $"{Url}bio/sessions/{session.Id}" });
            case ("GET", ["api", "bio", "sessions", "liveness", var statusId, "status"]):
                return Guid.TryParse(statusId, out var id) && sessions.TryGetValue(id, out var current)
                    ? Json(200, status(current))
                    : error("BioSessionNotFound", "Session not found");
            case ("GET", ["api", "bio", "sessions", var detailId]):
                if (!Guid.TryParse(detailId, out var did) || !sessions.TryGetValue(did, out var detailed))
                    return error("BioSessionNotFound", "Session not found");
                var details = status(detailed);
                details["id"] = detailed.Id;
                details["sessionType"] = "Liveness";
                details["status"] = detailed.Ended ? "Failed" : "Started";
                details["success"] = false;
                return Json(200, details);
            case ("POST", ["api", "bio", "sessions", "liveness", "completion"]):
                var ticket = (string)field(body, "ticket");
                var completed = sessions.Values.SingleOrDefault(s => s.Ticket != null && s.Ticket == ticket);
                if (completed == null)
                    return error("BioSessionNotFound", "No session for this ticket");
                completed.Ticket = null;
                return Json(200, status(completed));
            default:
                return Json(404, new JObject { ["message"] = "Not found" });
        }
    }

    private static JObject status(BioSession session) => new()
    {
        ["sessionId"] = session.Id,
        ["success"] = session.Ended ? false : JValue.CreateNull(),
        ["resultDataAvailable"] = false,
        ["failure"] = session.Ended ? "FaceLivenessFailed" : JValue.CreateNull(),
        ["faceLivenessStatus"] = session.Ended ? new JObject { ["success"] = false, ["attemptCount"] = 1 } : JValue.CreateNull(),
    };

    /// <summary>A member of the JSON body, whatever the case of its name.</summary>
    private static JToken field(byte[] body, string name) => JObject.Parse(Text(body)).GetValue(name, StringComparison.OrdinalIgnoreCase);

    private static Answer error(string code, string message) => Json(422, new JObject { ["code"] = code, ["message"] = message });

    private static string format(string key) => string.Join("-", Enumerable.Range(0, 4).Select(i => key.Substring(i * 4, 4)));
}
