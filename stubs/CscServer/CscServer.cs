// Stand-in for a CSC remote signing provider (an outside service of the Cloud Signature Consortium API, not in
// this tree) for 015's CscClientService: the client's token (client credentials), the user's authorization page
// (it authorizes the user signed in at the provider at once and redirects to the client's registered callback
// with a one-time code and the state), the code's exchange for the token that activates the user's credentials,
// the user's credential list and info (certificate chain), and signHash, which signs the sent hashes with the
// credential's own key. Errors answer as the provider does: a numeric "error" and an "error_description".
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Web;
using Newtonsoft.Json.Linq;

namespace StandIns;

public sealed class CscServer : StandInServer
{
    /// <summary>A user's credential: its id and its certificate with the RSA private key.</summary>
    public record Credential(string UserId, string Id, X509Certificate2 Certificate);

    private readonly string clientId;
    private readonly string clientSecret;
    private readonly string redirectUri;
    private readonly List<Credential> credentials;
    private readonly HashSet<string> clientTokens = new();
    private readonly Dictionary<string, string> codes = new();
    private readonly Dictionary<string, string> userTokens = new();

    /// <summary>The user signed in at the provider's authorization page.</summary>
    public string SignedInUser { get; set; }

    /// <param name="redirectUri">The client's registered callback, where the authorization page sends the user back.</param>
    public CscServer(string clientId, string clientSecret, string redirectUri, params Credential[] credentials)
    {
        this.clientId = clientId;
        this.clientSecret = clientSecret;
        this.redirectUri = redirectUri;
        this.credentials = credentials.ToList();
    }

    protected override Answer Respond(HttpListenerRequest request, byte[] body)
    {
        switch (request.HttpMethod, request.Url!.AbsolutePath)
        {
            case ("GET", "/csc/v1/oauth2/authorize"):
                var query = request.QueryString;
                if (query["client_id"] != clientId || query["response_type"] != "code" || SignedInUser == null)
                    return error(400, 59033, "Unknown client or no user signed in");
                var code = Guid.NewGuid().ToString("N");
                codes[code] = SignedInUser;
                return new(302, "text/plain", Array.Empty<byte>(), $"{redirectUri}?code={code}&state={HttpUtility.UrlEncode(query["state"])}");
            case ("POST", "/csc/v1/oauth2/token"):
                var form = HttpUtility.ParseQueryString(Text(body));
                if (form["client_id"] != clientId || form["client_secret"] != clientSecret)
                    return error(401, 59033, "Invalid client credentials");
                var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
                if (form["grant_type"] == "client_credentials")
                    clientTokens.Add(token);
                else if (form["grant_type"] == "authorization_code" && codes.Remove(form["code"] ?? "", out var user))
                    userTokens[token] = user;
                else
                    return error(400, 59080, "Invalid or expired code");
                return Json(200, new JObject { ["access_token"] = token, ["token_type"] = "Bearer", ["expires_in"] = 3600 });
        }
        if (!clientTokens.Contains(request.Headers["Authorization"]?.Replace("Bearer ", "") ?? ""))
            return error(401, 59033, "Invalid access token");
        var json = JObject.Parse(Text(body));
        switch (request.Url.AbsolutePath)
        {
            case "/csc/v1/credentials/list":
                var userId = (string)json["userID"];
                return credentials.Any(c => c.UserId == userId)
                    ? Json(200, new JObject { ["credentialIDs"] = new JArray(credentials.Where(c => c.UserId == userId).Select(c => c.Id)) })
                    : error(400, 59009, "User does not exist");
            case "/csc/v1/credentials/info":
                var credential = credentials.FirstOrDefault(c => c.Id == (string)json["credentialID"]);
                if (credential == null)
                    return error(400, 59034, "Credential does not exist");
                var certificate = credential.Certificate;
                return Json(200, new JObject
                {
                    ["description"] = certificate.Subject,
                    ["key"] = new JObject { ["status"] = "enabled", ["algo"] = new JArray("1.2.840.113549.1.1.1"), ["len"] = certificate.GetRSAPublicKey()!.KeySize },
                    ["cert"] = new JObject
                    {
                        ["status"] = "valid", ["certificates"] = new JArray(Convert.ToBase64String(certificate.RawData)),
                        ["issuerDN"] = certificate.Issuer, ["serialNumber"] = certificate.SerialNumber, ["subjectDN"] = certificate.Subject,
                        ["validFrom"] = certificate.NotBefore.ToUniversalTime().ToString("yyyyMMddHHmmss'Z'"),
                        ["validTo"] = certificate.NotAfter.ToUniversalTime().ToString("yyyyMMddHHmmss'Z'"),
                    },
                    ["authMode"] = "oauth2code", ["SCAL"] = "1", ["multisign"] = 100,
                });
            case "/csc/v1/signatures/signHash":
                var signer = credentials.FirstOrDefault(c => c.Id == (string)json["credentialID"]);
                if (signer == null)
                    return error(400, 59034, "Credential does not exist");
                // The activation data is a token the user's authorization gave, for the credential's own user.
                if (!userTokens.TryGetValue((string)json["SAD"] ?? "", out var authorized) || authorized != signer.UserId)
                    return error(400, 59080, "Invalid signature activation data");
                var hashes = json["hash"]!.Select(h => Convert.FromBase64String((string)h!)).ToList();
                using (var key = signer.Certificate.GetRSAPrivateKey()!)
                    return Json(200, new JObject
                    {
                        ["signatures"] = new JArray(hashes.Select(h => Convert.ToBase64String(key.SignHash(h, digest((string)json["hashAlgo"], h.Length), RSASignaturePadding.Pkcs1)))),
                    });
            default:
                return error(404, 0, "Not found");
        }
    }

    /// <summary>The hash algorithm sent, or else the one of the hash's length.</summary>
    private static HashAlgorithmName digest(string oid, int length) => oid switch
    {
        "2.16.840.1.101.3.4.2.1" => HashAlgorithmName.SHA256,
        "2.16.840.1.101.3.4.2.2" => HashAlgorithmName.SHA384,
        "2.16.840.1.101.3.4.2.3" => HashAlgorithmName.SHA512,
        _ => length switch { 20 => HashAlgorithmName.SHA1, 48 => HashAlgorithmName.SHA384, 64 => HashAlgorithmName.SHA512, _ => HashAlgorithmName.SHA256 },
    };

    private static Answer error(int status, int code, string description) =>
        Json(status, new JObject { ["error"] = code, ["error_description"] = description });
}
