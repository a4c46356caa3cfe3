// Stand-in for the Scanner API (an outside service, not in this tree) for the 081 client: creates scan
// sessions for one API key, takes documents the user's scanner uploads to a session (Upload, standing in
// for the user's scan page), and serves the sessions and document contents with their SHA-256 hashes.
using System.Net;
using System.Security.Cryptography;
using Newtonsoft.Json.Linq;

namespace StandIns;

public sealed class ScannerServer : StandInServer
{
    private readonly string apiKey;
    private readonly Dictionary<Guid, (bool Multifile, List<(Guid Id, string FileName, byte[] Content)> Documents)> sessions = new();

    public ScannerServer(string apiKey) => this.apiKey = apiKey;

    /// <summary>The user's scanner uploads a scanned file to the session; false when the session takes no more files.</summary>
    public bool Upload(Guid scanSessionId, string fileName, byte[] content)
    {
        lock (Calls)
        {
            var session = sessions[scanSessionId];
            if (!session.Multifile && session.Documents.Count > 0)
                return false;
            session.Documents.Add((Guid.NewGuid(), fileName, content));
            return true;
        }
    }

    protected override Answer Respond(HttpListenerRequest request, byte[] body)
    {
        if (request.Headers["Authorization"] != "Bearer " + apiKey)
            return Json(401, new JObject { ["message"] = "Unauthorized" });
        var segments = request.Url!.AbsolutePath.Split('/', StringSplitOptions.RemoveEmptyEntries);
        switch (request.HttpMethod, segments)
        {
            case ("POST", ["api", "scan-sessions"] or ["api", "v2", "scan-sessions"]):
                var multifile = (bool?)JObject.Parse(Text(body)).GetValue("multifile", StringComparison.OrdinalIgnoreCase) ?? false;
                var id = Guid.NewGuid();
                sessions[id] = (multifile, new());
                return Json(200, new JObject { ["scanSessionId"] = id, ["redirectUrl"] = $"{Url}scan/{id}" });
            case ("GET", ["api", "scan-sessions", var sessionId]):
                if (!Guid.TryParse(sessionId, out var sid) || !sessions.TryGetValue(sid, out var session))
                    return error("ScanSessionNotFound");
                return Json(200, new JObject
                {
                    ["id"] = sid,
                    ["multifile"] = session.Multifile,
                    ["result"] = session.Documents.Count > 0 ? "Success" : null,
                    ["documents"] = new JArray(session.Documents.Select(d => new JObject
                    {
                        ["id"] = d.Id,
                        ["fileName"] = d.FileName,
                        ["contentLength"] = d.Content.Length,
                        ["contentType"] = d.FileName.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase) ? "application/pdf" : "application/octet-stream",
                        ["hash"] = new JObject { ["algorithm"] = "SHA256", ["value"] = Convert.ToBase64String(SHA256.HashData(d.Content)) },
                    })),
                });
            case ("GET", ["api", "documents", var documentId, "content"]):
                var document = sessions.Values.SelectMany(s => s.Documents).FirstOrDefault(d => d.Id.ToString() == documentId);
                return document.Content == null ? error("DocumentNotFound") : new(200, "application/octet-stream", document.Content);
            default:
                return Json(404, new JObject { ["message"] = "Not found" });
        }
    }

    private static Answer error(string code) => Json(422, new JObject { ["code"] = code, ["message"] = code });
}
