// Stand-in for a GrantId sign-in server (an identity server, not rebuilt here) for the 040/041 client: its
// token endpoint checks the client credentials and grants client-credential tokens and resource-owner
// password sign-ins for the users it was given (a wrong password locks the account: no attempts left);
// its identity API, called with a granted client token, knows no users.
using System.Net;
using System.Security.Cryptography;
using Newtonsoft.Json.Linq;

namespace StandIns;

public sealed class GrantIdServer : StandInServer
{
    private readonly string clientId;
    private readonly string clientSecret;
    private readonly Dictionary<string, string> passwords;
    private readonly HashSet<string> clientTokens = new();

    public GrantIdServer(string clientId, string clientSecret, Dictionary<string, string> passwords)
    {
        this.clientId = clientId;
        this.clientSecret = clientSecret;
        this.passwords = passwords;
    }

    protected override Answer Respond(HttpListenerRequest request, byte[] body)
    {
        var path = request.Url!.AbsolutePath;
        if (path == "/connect/token" && request.HttpMethod == "POST")
        {
            var form = System.Web.HttpUtility.ParseQueryString(Text(body));
            if (form["client_id"] != clientId || form["client_secret"] != clientSecret)
                return Json(401, new JObject { ["error"] = "invalid_client" });
            if (form["grant_type"] == "client_credentials")
            {
                var token = newToken();
                clientTokens.Add(token);
                return Json(200, new JObject { ["access_token"] = token, ["token_type"] = "Bearer", ["expires_in"] = 3600 });
            }
            if (form["grant_type"] == "password" && form["username"] != null && passwords.TryGetValue(form["username"], out var password))
            {
                if (form["password"] == password)
                    return Json(200, new JObject { ["access_token"] = newToken(), ["refresh_token"] = newToken(), ["token_type"] = "Bearer", ["expires_in"] = 300 });
                passwords.Remove(form["username"]);
                return Json(400, new JObject { ["error"] = "invalid_grant", ["error_description"] = "AccountLocked", ["attempts_left"] = 0 });
            }
            return Json(400, new JObject { ["error"] = "invalid_grant", ["error_description"] = "InvalidCredentials" });
        }
        var auth = request.Headers["Authorization"];
        if (path.StartsWith("/api/users/") && auth != null && auth.StartsWith("Bearer ") && clientTokens.Contains(auth.Substring(7)))
            return Json(404, new JObject { ["code"] = "UserNotFound", ["description"] = "User not found" });
        return Json(401, new JObject());
    }

    private static string newToken() => Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
}
