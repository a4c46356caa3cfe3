// Stand-in for a FaceTec Server (a licensed biometric server, not here): issues session tokens to a known
// device key and runs the checks it can on a 3D liveness request (audit trail present, FaceScan not replayed,
// session token issued here). It has no liveness engine, so liveness is never proven: success is always false.
using System.Net;
using Newtonsoft.Json.Linq;

namespace StandIns;

public sealed class FaceTecServer : StandInServer
{
    private readonly string deviceKey;
    private readonly HashSet<string> sessionTokens = new();
    private readonly HashSet<string> faceScans = new();

    /// <summary>The X-User-Agent header of the last request, as the client forwarded it.</summary>
    public string LastFaceTecUserAgent { get; private set; }

    public FaceTecServer(string deviceKey) => this.deviceKey = deviceKey;

    protected override Answer Respond(HttpListenerRequest request, byte[] body)
    {
        if (request.Headers["X-Device-Key"] != deviceKey)
            return Json(401, new JObject { ["success"] = false, ["wasProcessed"] = false, ["error"] = true, ["errorMessage"] = "Invalid device key" });
        LastFaceTecUserAgent = request.Headers["X-User-Agent"];
        switch (request.HttpMethod + " " + request.Url!.AbsolutePath)
        {
            case "GET /session-token":
                var token = Convert.ToBase64String(Guid.NewGuid().ToByteArray());
                sessionTokens.Add(token);
                return Json(200, new JObject { ["sessionToken"] = token, ["success"] = true, ["wasProcessed"] = true });
            case "POST /liveness-3d":
                var scan = JObject.Parse(Text(body));
                var faceScan = (string)scan["faceScan"];
                if (string.IsNullOrEmpty(faceScan))
                    return Json(400, new JObject { ["success"] = false, ["wasProcessed"] = false, ["error"] = true, ["errorMessage"] = "faceScan is required" });
                var checks = new JObject
                {
                    ["auditTrailVerificationCheckSucceeded"] = !string.IsNullOrEmpty((string)scan["auditTrailImage"]),
                    ["faceScanLivenessCheckSucceeded"] = false,
                    ["replayCheckSucceeded"] = faceScans.Add(faceScan),
                    ["sessionTokenCheckSucceeded"] = sessionTokens.Contains((string)scan["sessionId"] ?? ""),
                };
                return Json(200, new JObject { ["success"] = false, ["wasProcessed"] = true, ["faceScanSecurityChecks"] = checks });
            default:
                return Json(404, new JObject { ["success"] = false, ["wasProcessed"] = false, ["error"] = true, ["errorMessage"] = "Unknown endpoint" });
        }
    }
}
