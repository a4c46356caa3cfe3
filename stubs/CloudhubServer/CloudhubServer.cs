// Stand-in for Cloudhub (an outside hub to cloud signing services, not in this tree) for the 088/089
// client: for one API key, discovers which of its trust services holds a certificate for an identifier,
// sends the user to the service's authorization page (AuthUrl: the page authorizes at once and redirects
// back with the session), then serves that session's certificate and custom state and signs hashes with
// the session's key. The trust services and their keys are the test's own.
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json.Linq;

namespace StandIns;

public sealed class CloudhubServer : StandInServer
{
    public record Holder(string Service, string Identifier, X509Certificate2 Certificate);

    private record Pending(Holder Holder, string RedirectUri, string CustomState);

    private readonly string apiKey;
    private readonly List<Holder> holders;
    private readonly Dictionary<string, Pending> pending = new();
    private readonly Dictionary<string, Pending> sessions = new();

    /// <param name="holders">Certificates with their RSA private keys, by trust service and holder identifier.</param>
    public CloudhubServer(string apiKey, params Holder[] holders)
    {
        this.apiKey = apiKey;
        this.holders = holders.ToList();
    }

    protected override Answer Respond(HttpListenerRequest request, byte[] body)
    {
        var segments = request.Url!.AbsolutePath.Split('/', StringSplitOptions.RemoveEmptyEntries);
        // the trust service's authorization page, opened by the user's browser
        if (segments is ["auth", var code] && pending.Remove(code, out var authorized))
        {
            var session = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
            sessions[session] = authorized;
            return new(302, "text/plain", Array.Empty<byte>(), $"{authorized.RedirectUri}?session={session}");
        }
        if (request.Headers["Authorization"] != "Bearer " + apiKey)
            return Json(401, new JObject { ["message"] = "Unauthorized" });
        var query = request.QueryString;
        switch (request.HttpMethod, segments)
        {
            case ("POST", ["api", "sessions"]):
                var create = JObject.Parse(Text(body));
                string field(string name) => (string)create.GetValue(name, StringComparison.OrdinalIgnoreCase);
                if (string.IsNullOrEmpty(field("identifier")))
                    return error("IdentifierRequiredToDiscover");
                if (!Uri.TryCreate(field("redirectUri"), UriKind.Absolute, out _))
                    return error("InvalidRedirectUri");
                var services = new JArray();
                foreach (var holder in holders.Where(h => h.Identifier == field("identifier")))
                {
                    var authCode = Guid.NewGuid().ToString("N");
                    pending[authCode] = new(holder, field("redirectUri"), field("customState"));
                    services.Add(new JObject
                    {
                        ["serviceInfo"] = new JObject { ["serviceName"] = holder.Service, ["provider"] = holder.Service, ["endpoint"] = Url },
                        ["authUrl"] = $"{Url}auth/{authCode}",
                    });
                }
                return Json(200, new JObject { ["services"] = services });
            case ("GET", ["api", "v2", "sessions", "certificate"]):
                return sessions.TryGetValue(query["session"] ?? "", out var current)
                    ? Json(200, new JObject { ["content"] = Convert.ToBase64String(current.Holder.Certificate.RawData), ["alias"] = current.Holder.Certificate.Subject, ["serviceName"] = current.Holder.Service })
                    : error("SessionInvalidOrAlreadyUsed");
            case ("GET", ["api", "sessions", "custom-state"]):
                return sessions.TryGetValue(query["session"] ?? "", out var withState)
                    ? Json(200, withState.CustomState)
                    : error("SessionInvalidOrAlreadyUsed");
            case ("POST", ["api", "sessions", "sign-hash"]):
                var sign = JObject.Parse(Text(body));
                if (!sessions.TryGetValue((string)sign.GetValue("session", StringComparison.OrdinalIgnoreCase) ?? "", out var signer))
                    return error("SessionInvalidOrAlreadyUsed");
                var digest = digestAlgorithm((string)sign.GetValue("digestAlgorithmOid", StringComparison.OrdinalIgnoreCase), (string)sign.GetValue("digestAlgorithm", StringComparison.OrdinalIgnoreCase));
                if (digest == null)
                    return error("InvalidDigestAlgorithm");
                var hash = Convert.FromBase64String((string)sign.GetValue("hash", StringComparison.OrdinalIgnoreCase));
                using (var key = signer.Holder.Certificate.GetRSAPrivateKey()!)
                    return Json(200, Convert.ToBase64String(key.SignHash(hash, digest.Value, RSASignaturePadding.Pkcs1)));
            default:
                return Json(404, new JObject { ["message"] = "Not found" });
        }
    }

    private static HashAlgorithmName? digestAlgorithm(string oid, string name) => (oid, name?.ToUpperInvariant().Replace("-", "")) switch
    {
        ("2.16.840.1.101.3.4.2.1", _) or (null, "SHA256") => HashAlgorithmName.SHA256,
        ("2.16.840.1.101.3.4.2.2", _) or (null, "SHA384") => HashAlgorithmName.SHA384,
        ("2.16.840.1.101.3.4.2.3", _) or (null, "SHA512") => HashAlgorithmName.SHA512,
        _ => null,
    };

    private static Answer error(string code) => Json(422, new JObject { ["code"] = code, ["message"] = code });
}
