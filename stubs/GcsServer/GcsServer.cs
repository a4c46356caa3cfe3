// Stand-in for Google Cloud Storage and its OAuth token endpoint, which can't be had here: a small
// local HTTP server that keeps objects in memory and serves the calls the GCP blob provider (032)
// makes: token grant, JSON API (metadata, list, media download, resumable upload, delete, copy,
// rewrite, move) and the XML multipart upload (initiate, upload part, list parts, complete).
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;

namespace GcsServer;

public sealed class GcsServer : IDisposable
{
    private sealed class StoredObject
    {
        public byte[] Data;
        public string ETag;
    }

    private readonly HttpListener listener = new();
    private readonly Dictionary<string, StoredObject> objects = new();
    private readonly Dictionary<string, SortedDictionary<int, byte[]>> multipartUploads = new();
    private readonly Dictionary<string, string> resumableUploads = new();
    private readonly HashSet<string> tokens = new();

    public string Url { get; }

    /// <summary>Requests the server could not serve (method and path), for a test to show.</summary>
    public List<string> Unserved { get; } = new();

    public GcsServer()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Url = $"http://127.0.0.1:{port}";
        listener.Prefixes.Add(Url + "/");
        listener.Start();
        _ = Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await listener.GetContextAsync(); } catch { return; }
                try
                {
                    using var buffer = new MemoryStream();
                    // Google's client compresses JSON bodies.
                    await (ctx.Request.Headers["Content-Encoding"] == "gzip" ? new System.IO.Compression.GZipStream(ctx.Request.InputStream, System.IO.Compression.CompressionMode.Decompress) : ctx.Request.InputStream).CopyToAsync(buffer);
                    lock (objects) serve(ctx.Request, buffer.ToArray(), ctx.Response);
                }
                catch (Exception e)
                {
                    ctx.Response.StatusCode = 500;
                    write(ctx.Response, "text/plain", Encoding.UTF8.GetBytes(e.Message));
                }
                ctx.Response.Close();
            }
        });
    }

    public void Dispose() => listener.Close();

    private void serve(HttpListenerRequest request, byte[] body, HttpListenerResponse response)
    {
        var path = request.Url!.AbsolutePath;
        var query = request.QueryString;
        if (request.HttpMethod == "POST" && path == "/token")
        {
            // A JWT-bearer grant: the assertion must name the grant type and carry three parts.
            var form = System.Web.HttpUtility.ParseQueryString(Encoding.UTF8.GetString(body));
            // Only the grant type and the assertion's three dot-separated parts are checked,
            // whereas Google's token endpoint also verifies the assertion's signature, issuer,
            // audience and expiry before granting a token.
            if (form["grant_type"] != "urn:ietf:params:oauth:grant-type:jwt-bearer" || form["assertion"]?.Split('.').Length != 3)
            {
                json(response, 400, new JObject { ["error"] = "invalid_grant" });
                return;
            }
            var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
            // Granted tokens are kept for the server's lifetime and are still accepted after the
            // advertised 3600 seconds, whereas Google rejects an expired access token with 401.
            tokens.Add(token);
            json(response, 200, new JObject { ["access_token"] = token, ["token_type"] = "Bearer", ["expires_in"] = 3600 });
            return;
        }
        var auth = request.Headers["Authorization"];
        if (auth == null || !auth.StartsWith("Bearer ") || !(tokens.Contains(auth.Substring(7)) || selfSignedJwtIsCurrent(auth.Substring(7))))
        {
            error(response, 401, "Invalid Credentials");
            return;
        }
        var segments = path.Split('/', StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray();
        if (segments.Length >= 6 && segments[0] == "upload" && segments[1] == "storage" && segments[5] == "o")
        {
            // Resumable upload: the first POST names the object and gets a session URL.
            var session = Guid.NewGuid().ToString("N");
            resumableUploads[session] = segments[4] + "/" + (query["name"] ?? (string)JObject.Parse(Encoding.UTF8.GetString(body))["name"]);
            response.AddHeader("Location", $"{Url}/resumable/{session}");
            json(response, 200, new JObject());
            return;
        }
        // A session takes the whole body in one request and is then removed, so a later request to
        // the same session URL ends up as a 404. Google's resumable sessions accept the object in
        // several Content-Range chunks and answer 308 until the last chunk.
        if (segments.Length == 2 && segments[0] == "resumable" && resumableUploads.Remove(segments[1], out var target))
        {
            json(response, 200, put(target, body));
            return;
        }
        if (segments.Length >= 5 && segments[0] == "download")
            segments = segments.Skip(1).ToArray();
        if (segments.Length >= 5 && segments[0] == "storage" && segments[2] == "b" && segments[4] == "o")
        {
            serveJsonApi(request.HttpMethod, segments[3], segments.Skip(5).ToArray(), query, response);
            return;
        }
        if (segments.Length >= 2)
        {
            serveXmlApi(request.HttpMethod, segments[0] + "/" + string.Join("/", segments.Skip(1)), query, body, response);
            return;
        }
        Unserved.Add(request.HttpMethod + " " + request.Url.PathAndQuery);
        error(response, 404, "Not Found");
    }

    private void serveJsonApi(string method, string bucket, string[] rest, System.Collections.Specialized.NameValueCollection query, HttpListenerResponse response)
    {
        if (rest.Length == 0 && method == "GET")
        {
            var prefix = query["prefix"] ?? "";
            // All matching objects come back in one page, with no nextPageToken and no delimiter
            // handling, whereas the real listing pages its results and can group names into
            // prefixes.
            var items = new JArray(objects.Keys.Where(k => k.StartsWith(bucket + "/" + prefix)).OrderBy(k => k, StringComparer.Ordinal).Select(k => metadata(k)));
            json(response, 200, new JObject { ["kind"] = "storage#objects", ["items"] = items });
            return;
        }
        var name = bucket + "/" + rest[0];
        if (!objects.TryGetValue(name, out var stored))
        {
            error(response, 404, $"No such object: {name}");
            return;
        }
        if (rest.Length == 1 && method == "GET")
        {
            if (query["alt"] == "media")
                write(response, "application/octet-stream", stored.Data);
            else
                json(response, 200, metadata(name));
            return;
        }
        if (rest.Length == 1 && method == "DELETE")
        {
            objects.Remove(name);
            response.StatusCode = 204;
            return;
        }
        // copyTo/b/{bucket}/o/{name}, rewriteTo/b/{bucket}/o/{name} and moveTo/o/{name}.
        var destination = rest.Length == 5 ? rest[2] + "/" + rest[4] : rest.Length == 3 && rest[1] == "moveTo" ? bucket + "/" + rest[2] : null;
        if (method == "POST" && destination != null && rest[1] is "copyTo" or "rewriteTo" or "moveTo")
        {
            var copied = put(destination, stored.Data);
            if (rest[1] == "moveTo")
                objects.Remove(name);
            // A rewrite here always finishes in one call with done true, whereas Google may answer
            // done false with a rewriteToken for a large copy, and the caller must then repeat the
            // call.
            json(response, 200, rest[1] == "rewriteTo"
                ? new JObject { ["kind"] = "storage#rewriteResponse", ["done"] = true, ["totalBytesRewritten"] = stored.Data.Length, ["objectSize"] = stored.Data.Length, ["resource"] = copied }
                : copied);
            return;
        }
        error(response, 400, "Unsupported request");
    }

    private void serveXmlApi(string method, string name, System.Collections.Specialized.NameValueCollection query, byte[] body, HttpListenerResponse response)
    {
        XNamespace ns = "http://s3.amazonaws.com/doc/2006-03-01/";
        var uploadId = query["uploadId"];
        if (method == "POST" && query.AllKeys.Contains(null) && query.GetValues(null)!.Contains("uploads"))
        {
            var id = Guid.NewGuid().ToString("N");
            multipartUploads[id] = new SortedDictionary<int, byte[]>();
            xml(response, new XElement(ns + "InitiateMultipartUploadResult", new XElement(ns + "UploadId", id)));
            return;
        }
        if (uploadId == null || !multipartUploads.TryGetValue(uploadId, out var parts))
        {
            response.StatusCode = 404;
            xml(response, new XElement("Error", new XElement("Code", "NoSuchUpload")));
            return;
        }
        if (method == "PUT")
        {
            var number = int.Parse(query["partNumber"]!);
            parts[number] = body;
            response.AddHeader("ETag", "\"" + Convert.ToHexString(MD5.HashData(body)).ToLowerInvariant() + "\"");
            return;
        }
        if (method == "GET")
        {
            var marker = int.TryParse(query["part-number-marker"], out var m) ? m : 0;
            // Every part is listed in one page, with IsTruncated false and the current time as
            // LastModified, whereas Google's ListParts pages long lists and reports each part's
            // actual upload time.
            xml(response, new XElement(ns + "ListPartsResult",
                new XElement(ns + "IsTruncated", "false"),
                parts.Where(p => p.Key > marker).Select(p => new XElement(ns + "Part",
                    new XElement(ns + "PartNumber", p.Key),
                    new XElement(ns + "ETag", "\"" + Convert.ToHexString(MD5.HashData(p.Value)).ToLowerInvariant() + "\""),
                    new XElement(ns + "Size", p.Value.Length),
                    new XElement(ns + "LastModified", DateTime.UtcNow.ToString("o"))))));
            return;
        }
        // Complete: the listed parts, in the listed order, must each match the ETag of a stored part.
        var listed = XDocument.Parse(Encoding.UTF8.GetString(body)).Root!.Elements("Part")
            .Select(p => (Number: int.Parse(p.Element("PartNumber")!.Value), ETag: p.Element("ETag")!.Value.Trim('"'))).ToList();
        var data = new MemoryStream();
        foreach (var (number, etag) in listed)
        {
            if (!parts.TryGetValue(number, out var part) || Convert.ToHexString(MD5.HashData(part)).ToLowerInvariant() != etag)
            {
                response.StatusCode = 400;
                xml(response, new XElement("Error", new XElement("Code", "InvalidPart")));
                return;
            }
            data.Write(part);
        }
        multipartUploads.Remove(uploadId);
        put(name, data.ToArray());
        xml(response, new XElement(ns + "CompleteMultipartUploadResult", new XElement(ns + "Key", name)));
    }

    /// <summary>
    /// Service accounts may also send a JWT they sign themselves; it must be unexpired. The
    /// signature is not checked: the stand-in holds no service-account keys.
    /// </summary>
    private static bool selfSignedJwtIsCurrent(string token)
    {
        var parts = token.Split('.');
        if (parts.Length != 3)
            return false;
        var payload = parts[1].Replace('-', '+').Replace('_', '/');
        payload = payload.PadRight(payload.Length + (4 - payload.Length % 4) % 4, '=');
        var claims = JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(payload)));
        return (long?)claims["exp"] > DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    }

    private JObject put(string name, byte[] data)
    {
        objects[name] = new StoredObject { Data = data, ETag = Convert.ToBase64String(MD5.HashData(data)) };
        return metadata(name);
    }

    private JObject metadata(string name)
    {
        var stored = objects[name];
        var slash = name.IndexOf('/');
        return new JObject
        {
            ["kind"] = "storage#object", ["bucket"] = name.Substring(0, slash), ["name"] = name.Substring(slash + 1),
            ["size"] = stored.Data.Length.ToString(), ["etag"] = stored.ETag, ["md5Hash"] = Convert.ToBase64String(MD5.HashData(stored.Data)),
        };
    }

    private static void error(HttpListenerResponse response, int status, string message)
        => json(response, status, new JObject { ["error"] = new JObject { ["code"] = status, ["message"] = message, ["errors"] = new JArray(new JObject { ["message"] = message }) } });

    private static void json(HttpListenerResponse response, int status, JObject value)
    {
        response.StatusCode = status;
        write(response, "application/json", Encoding.UTF8.GetBytes(value.ToString()));
    }

    private static void xml(HttpListenerResponse response, XElement value)
        => write(response, "application/xml", Encoding.UTF8.GetBytes(value.ToString()));

    private static void write(HttpListenerResponse response, string contentType, byte[] data)
    {
        response.ContentType = contentType;
        response.OutputStream.Write(data);
    }
}
