// Stand-in for a GrantId sign-in server (an identity server, not rebuilt here) for the 040/041 client: its
// token endpoint checks the client credentials and grants client-credential tokens and resource-owner
// password sign-ins for the users it was given (a wrong password locks the account: no attempts left);
// its identity API, called with a granted client token, knows the users and pending invitations it was given:
// a user or invitation is found by username, a user created under an invited username takes the invitation's id
// (the invitation is accepted), and the user holding an e-mail is given a subject (its id).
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
    private readonly List<JObject> users = new();
    private readonly List<JObject> invitations = new();

    public GrantIdServer(string clientId, string clientSecret, Dictionary<string, string> passwords, int port = 0) : base(port)
    {
        this.clientId = clientId;
        this.clientSecret = clientSecret;
        this.passwords = passwords;
    }

    /// <summary>A registered (confirmed) user.</summary>
    public void AddUser(string id, string username, string name, string email) =>
        users.Add(new JObject { ["id"] = id, ["username"] = username, ["name"] = name, ["email"] = email });

    /// <summary>An invitation sent to the username and not yet accepted; its id becomes its user's.</summary>
    public void Invite(string id, string username, string email) =>
        invitations.Add(new JObject { ["id"] = id, ["username"] = username, ["email"] = email });

    /// <summary>The users, as the identity API holds them.</summary>
    public IReadOnlyList<JObject> Users => users;

    private static JObject byField(List<JObject> list, string field, string value) =>
        list.FirstOrDefault(u => string.Equals((string)u[field], value, StringComparison.OrdinalIgnoreCase));

    private static Answer notFound() => Json(404, new JObject { ["code"] = "UserNotFound", ["description"] = "User not found" });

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
        if (!(path.StartsWith("/api/users") && auth != null && auth.StartsWith("Bearer ") && clientTokens.Contains(auth.Substring(7))))
            return Json(401, new JObject());
        if (path == "/api/users/user-or-invitation" && request.HttpMethod == "GET")
        {
            var username = request.QueryString["username"];
            if (byField(users, "username", username) is { } user)
                return Json(200, new JObject(user) { ["confirmed"] = true });
            return byField(invitations, "username", username) is { } invitation ? Json(200, new JObject(invitation) { ["confirmed"] = false }) : notFound();
        }
        if (path == "/api/users" && request.HttpMethod == "POST")
        {
            var created = JObject.Parse(Text(body));
            string field(string name) => (string)created.GetValue(name, StringComparison.OrdinalIgnoreCase);
            var username = field("username");
            if (byField(users, "username", username) != null)
                return Json(400, new JObject { ["code"] = "UserUsernameAlreadyExists", ["description"] = "Username already exists" });
            var invitation = byField(invitations, "username", username);
            invitations.Remove(invitation);
            var id = (string)invitation?["id"] ?? Guid.NewGuid().ToString();
            AddUser(id, username, field("name"), field("email") ?? (string)invitation?["email"]);
            return Json(200, new JObject { ["id"] = id });
        }
        if (path == "/api/users/subject" && request.HttpMethod == "PUT")
        {
            var link = JObject.Parse(Text(body));
            var user = byField(users, "email", (string)link["email"]);
            if (user == null)
                return notFound();
            var holder = byField(users, "id", (string)link["subject"]);
            if (holder != null && holder != user)
                return Json(400, new JObject { ["code"] = "ResourceNameAlreadyExists", ["description"] = "The subject belongs to another user" });
            user["id"] = (string)link["subject"];
            return Json(200, new JObject());
        }
        if (path.StartsWith("/api/users/"))
            return notFound();
        return Json(401, new JObject());
    }

    private static string newToken() => Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
}
