// Stand-in for the FaceTec Server (a licensed 3D liveness / face-matching server, not here) as the
// TelreTo site (091) calls it: the V10 session route "process-request", which reads the SDK's request
// blob, its FaceMap public key (export-facemap-public-key), the 2D routes (liveness-2d, match-2d-2d,
// match-3d-2d-face-portrait, their low-quality forms) and the face databases the site's identifications
// use (3d-db, 3d-2d-face-portrait-db, 2d-2d-face-portrait-db: enroll, search, get, delete by identifier
// within a group).
// There is no device SDK here either, so the request blob is this stand-in's own form: UTF-8 JSON
// {"faceScan": base64 face template, "auditTrailImage": base64 image, "sessionMetadata": {...},
//  "idScan": {"frontImage": base64, "documentFace": base64 template, "documentData": "...", "ocrTemplateMatched": bool}};
// a blob with neither scan is the SDK's startup round trip and gets no result.
// It has no liveness engine: a face scan counts as live when it comes with its audit trail image and its
// blob was not sent before (a resent blob fails the replay check unless the request is flagged a replay).
// FaceMaps it issues hold the face template; matches compare the templates byte by byte: the share of
// equal bytes, on the level scale of the comparison (3D-3D 0-15, 3D-2D 0-10, 2D-2D 0-6), matched from 90%. Images it saw with a live face scan are remembered, so 2D routes match them
// through their template and 2D liveness passes only for them; an image it never saw has no face it can find.
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

namespace StandIns;

public sealed class FaceTecV10Server : StandInServer
{
    private static readonly byte[] faceMapMagic = Encoding.ASCII.GetBytes("SIFM");

    private readonly HashSet<string> seenBlobs = new();
    private readonly Dictionary<string, byte[]> imageTemplates = new();
    private readonly Dictionary<Guid, int> launchAttempts = new();
    private readonly RSA faceMapKey = RSA.Create(2048);
    /// <summary>Face databases: route, then group name, then identifier to the enrolled face template.</summary>
    private readonly Dictionary<string, Dictionary<string, Dictionary<string, byte[]>>> databases = new();

    public FaceTecV10Server(int port = 0) : base(port) { }

    protected override Answer Respond(HttpListenerRequest request, byte[] body)
    {
        var path = request.Url!.AbsolutePath.TrimStart('/');
        if (request.HttpMethod == "GET" && path == "export-facemap-public-key")
            return Json(200, new JObject { ["faceMapPublicKey"] = faceMapKey.ExportSubjectPublicKeyInfo() });
        if (request.HttpMethod != "POST")
            return error(404, "Unknown endpoint");
        var json = JObject.Parse(Text(body));
        switch (path)
        {
            case "process-request":
                return processRequest(json);
            case "liveness-2d":
                var known = templateOfImage(json["image"]) != null;
                return Json(200, new JObject { ["success"] = known, ["wasProcessed"] = true, ["isLikelyRealPerson"] = known, ["liveness2DStatusEnumInt"] = known ? 0 : 1 });
            case "match-2d-2d":
            case "match-2d-2d-low-quality":
                return match(templateOfImage(json["image0"]), templateOfImage(json["image1"]), 6, (int?)json["minMatchLevel"] ?? 0, "image0ProcessingStatusEnumInt", "image1ProcessingStatusEnumInt");
            case "match-3d-2d-face-portrait":
            case "match-3d-2d-face-portrait-low-quality":
                var faceMap = templateOfFaceMap(bytes(json["faceMap"]));
                if (faceMap == null)
                    return error(400, "faceMap is not a FaceMap of this server");
                return match(faceMap, templateOfImage(json["image"]), 10, (int?)json["minMatchLevel"] ?? 0, null, "imageProcessingStatusEnumInt");
            default:
                var slash = path.LastIndexOf('/');
                var database = slash > 0 ? path[..slash] : null;
                if (database is "3d-db" or "3d-2d-face-portrait-db" or "2d-2d-face-portrait-db")
                    return faceDatabase(database, path[(slash + 1)..], json);
                return error(404, "Unknown endpoint");
        }
    }

    /// <summary>A face database: the face is a FaceMap (3D) or an image seen with a live scan (2D).</summary>
    private Answer faceDatabase(string database, string action, JObject request)
    {
        var groups = databases.TryGetValue(database, out var g) ? g : databases[database] = new();
        var groupName = (string)request["groupName"] ?? "";
        var group = groups.TryGetValue(groupName, out var e) ? e : groups[groupName] = new();
        var identifier = (string)request["identifier"];
        var face = request["faceMap"] != null ? templateOfFaceMap(bytes(request["faceMap"])) : templateOfImage(request["image"]);
        switch (action)
        {
            case "enroll":
                if (string.IsNullOrEmpty(identifier) || face == null)
                    return Json(200, new JObject { ["success"] = false, ["wasProcessed"] = true });
                group[identifier] = face;
                return Json(200, new JObject { ["success"] = true, ["wasProcessed"] = true });
            case "search":
                if (face == null)
                    return Json(200, new JObject { ["success"] = false, ["wasProcessed"] = true });
                var minMatchLevel = (int?)request["minMatchLevel"] ?? 0;
                var scale = database switch { "3d-db" => 15, "3d-2d-face-portrait-db" => 10, _ => 6 };
                var results = new JArray(group.Select(r => new { r.Key, Level = levelOf(r.Value, face, scale) })
                    .Where(r => r.Level >= minMatchLevel).OrderByDescending(r => r.Level)
                    .Select(r => new JObject { ["identifier"] = r.Key, ["matchLevel"] = r.Level }));
                return Json(200, new JObject { ["success"] = true, ["wasProcessed"] = true, ["results"] = results });
            case "get":
                return Json(200, new JObject { ["success"] = identifier != null && group.ContainsKey(identifier), ["wasProcessed"] = true });
            case "delete":
                return Json(200, new JObject { ["success"] = identifier != null && group.Remove(identifier), ["wasProcessed"] = true });
            default:
                return error(404, "Unknown endpoint");
        }
    }

    private Answer processRequest(JObject request)
    {
        var blob = bytes(request["requestBlob"]);
        if (blob == null || blob.Length == 0)
            return error(400, "requestBlob is required");
        var sdk = JObject.Parse(Encoding.UTF8.GetString(blob));
        var isReplay = (bool?)request["isReplay"] ?? false;

        // one launch per history key the site sends back; a first request opens a new launch
        var launchId = (request["historyData"] as JObject)?.Properties().Select(p => Guid.Parse(p.Name)).FirstOrDefault() ?? Guid.NewGuid();
        launchAttempts[launchId] = launchAttempts.GetValueOrDefault(launchId) + 1;

        var replayFailed = !isReplay && !seenBlobs.Add(Convert.ToHexString(SHA256.HashData(blob)));
        var faceScan = bytes(sdk["faceScan"]);
        var auditTrail = bytes(sdk["auditTrailImage"]);
        var enrolled = templateOfFaceMap(bytes(request["faceMap"]));
        if (request["faceMap"] != null && enrolled == null)
            return error(400, "faceMap is not a FaceMap of this server");

        var metadata = (sdk["sessionMetadata"] as JObject ?? new JObject());
        metadata["sessionID"] = Guid.NewGuid();
        var response = new JObject
        {
            ["launchId"] = launchId,
            ["replayCheckConsulted"] = !isReplay,
            ["sessionHistoryData"] = Encoding.UTF8.GetBytes(new JObject { ["attempts"] = launchAttempts[launchId] }.ToString()),
            ["serverInfo"] = new JObject { ["coreServerSDKVersion"] = "stand-in", ["customOrStandardServerSDKVersion"] = "stand-in", ["mode"] = "stand-in" },
        };

        if (sdk["idScan"] == null && sdk["faceScan"] == null)
        {
            // a blob with no scan (the SDK's startup round trip) gets an answer with no result
            response["responseBlob"] = Encoding.UTF8.GetBytes(new JObject { ["ready"] = true }.ToString());
            return Json(200, response);
        }
        if (sdk["idScan"] is JObject idScan)
        {
            var documentFace = bytes(idScan["documentFace"]);
            var result = new JObject
            {
                ["sessionMetadata"] = metadata,
                ["idScanSessionId"] = Guid.NewGuid().ToString(),
                // no document detection: the crops are the front image as sent
                ["photoIDFrontImage"] = idScan["frontImage"],
                ["photoIDFrontCrop"] = idScan["frontImage"],
                ["photoIDFaceCrop"] = idScan["frontImage"],
                ["documentData"] = idScan["documentData"],
                ["didMatchIDScanToOCRTemplate"] = (bool?)idScan["ocrTemplateMatched"] ?? false,
                ["unexpectedMediaEncounteredAtLeastOnce"] = replayFailed,
                ["expectedMediaStatus"] = replayFailed ? "UNABLE_TO_CONFIRM_PHYSICAL_ID" : "LIKELY_PHYSICAL_ID",
            };
            var scanned = !replayFailed && idScan["frontImage"] != null && documentFace is { Length: > 0 };
            if (enrolled != null)
            {
                result["matchLevel"] = levelOf(enrolled, documentFace, 10);
                scanned &= matches(enrolled, documentFace);
            }
            result["success"] = scanned;
            result["photoIDNextStep"] = scanned ? "COMPLETE" : "FRONT_RETRY";
            response[enrolled != null ? "idScanMatch3d2dResult" : "idScanOnlyResult"] = result;
        }
        else
        {
            var live = !replayFailed && faceScan is { Length: > 0 } && auditTrail is { Length: > 0 };
            if (live)
                imageTemplates[imageKey(auditTrail)] = faceScan;
            var result = new JObject
            {
                ["platformType"] = metadata["platformType"],
                ["deviceSdkVersion"] = metadata["deviceSDKVersion"],
                ["sessionMetadata"] = metadata,
                ["livenessStatus"] = live ? "LIVENESS_PROVEN" : "LIVENESS_NOT_PROVEN_USER_NEEDS_TO_RETRY",
            };
            if (live)
            {
                result["faceMap"] = faceMapMagic.Concat(faceScan).ToArray();
                result["auditTrailImage"] = auditTrail;
            }
            if (enrolled != null)
            {
                result["matchLevel"] = live ? levelOf(enrolled, faceScan, 15) : 0;
                result["success"] = live && matches(enrolled, faceScan);
                response["liveness3dMatch3d3dResult"] = result;
            }
            else
            {
                result["success"] = live;
                response["liveness3dResult"] = result;
            }
        }
        response["responseBlob"] = Encoding.UTF8.GetBytes(new JObject { ["success"] = response.Properties().Last().Value["success"] }.ToString());
        return Json(200, response);
    }

    private static Answer match(byte[] a, byte[] b, int scale, int minMatchLevel, string statusA, string statusB)
    {
        var level = a != null && b != null ? levelOf(a, b, scale) : 0;
        var response = new JObject { ["success"] = a != null && b != null && level >= minMatchLevel, ["wasProcessed"] = true, ["matchLevel"] = level };
        if (statusA != null)
            response[statusA] = a != null ? 0 : 2;
        response[statusB] = b != null ? 0 : 2;
        return Json(200, response);
    }

    /// <summary>Share of equal bytes, position by position, over the longer template.</summary>
    private static double shareOf(byte[] a, byte[] b)
    {
        if (a == null || b == null || a.Length == 0 || b.Length == 0)
            return 0;
        return (double)a.Zip(b).Count(p => p.First == p.Second) / Math.Max(a.Length, b.Length);
    }

    private static int levelOf(byte[] a, byte[] b, int scale) => (int)Math.Floor(scale * shareOf(a, b));

    private static bool matches(byte[] a, byte[] b) => shareOf(a, b) >= 0.9;

    private static byte[] templateOfFaceMap(byte[] faceMap) =>
        faceMap != null && faceMap.Length > faceMapMagic.Length && faceMap.Take(faceMapMagic.Length).SequenceEqual(faceMapMagic)
            ? faceMap.Skip(faceMapMagic.Length).ToArray() : null;

    private byte[] templateOfImage(JToken image)
    {
        var data = bytes(image);
        return data != null && imageTemplates.TryGetValue(imageKey(data), out var template) ? template : null;
    }

    private static string imageKey(byte[] image) => Convert.ToHexString(SHA256.HashData(image));

    private static byte[] bytes(JToken token) =>
        token == null || token.Type == JTokenType.Null ? null : Convert.FromBase64String((string)token);

    private static Answer error(int status, string message) =>
        Json(status, new JObject { ["success"] = false, ["wasProcessed"] = false, ["error"] = true, ["errorMessage"] = message });
}
