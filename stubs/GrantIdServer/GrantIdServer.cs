// Stand-in for a GrantId sign-in server (an identity server, not rebuilt here) for the 040/041 client: its
// token endpoint checks the client credentials and grants client-credential tokens and resource-owner
// password sign-ins for the users it was given (a wrong password locks the account: no attempts left);
// its identity API, called with a granted client token, knows the users and pending invitations it was given:
// a user or invitation is found by username, a user created under an invited username takes the invitation's id
// (the invitation is accepted), and the user holding an e-mail is given a subject (its id).
// For 031's account jobs it also keeps each created user's password (its username is its e-mail when none is
// given) and e-mail confirmation; its discovery document, key set, userinfo and introspection endpoints answer for
// the users' signed-in (reference) tokens; the identity API looks users up by identifier, id and query (plain and
// paginated), updates, deletes them and revokes their tokens, sets and changes passwords, and sends e-mail factor
// codes by writing them to its console output (5 attempts per code) and verifies them (which confirms the e-mail).
using System.Net;
using System.Security.Cryptography;
using System.Text;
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

    private readonly Dictionary<string, string> userTokens = new(), refreshTokens = new(); // token -> username
    private readonly Dictionary<string, (string Code, int AttemptsLeft)> emailCodes = new(); // user id -> code
    private readonly RSA signingKey = RSA.Create(2048);

    private static JToken value(JObject o, string name) => o.GetValue(name, StringComparison.OrdinalIgnoreCase);

    private static string signIn(Dictionary<string, string> tokens, string username)
    {
        var token = newToken();
        tokens[token] = username;
        return token;
    }

    private JObject tokenUser(string token) =>
        token != null && userTokens.TryGetValue(token, out var username) ? byField(users, "username", username) : null;

    private static JObject userModel(JObject user) => new()
    {
        ["id"] = user["id"], ["name"] = user["name"], ["email"] = user["email"], ["phone"] = user["phone"], ["username"] = user["username"], ["claims"] = new JArray()
    };

    private static JObject claims(JObject user) => new()
    {
        ["sub"] = user["id"], ["name"] = user["name"], ["email"] = user["email"], ["email_verified"] = (bool?)user["emailConfirmed"] ?? true, ["preferred_username"] = user["username"]
    };

    private Answer passwordResult(JObject user, string current, string newPassword)
    {
        var username = (string)user["username"];
        if (current != null && (!passwords.TryGetValue(username, out var password) || password != current))
            return Json(200, new JObject { ["succeeded"] = false, ["failReason"] = "INVALID_CURRENT_PASSWORD" });
        if (string.IsNullOrEmpty(newPassword))
            return Json(200, new JObject { ["succeeded"] = false, ["failReason"] = "INVALID_NEW_PASSWORD" });
        passwords[username] = newPassword;
        return Json(200, new JObject { ["succeeded"] = true });
    }

    private Answer usersQuery(HttpListenerRequest request, bool paginated)
    {
        var q = request.QueryString["q"];
        var found = users.Where(u => string.IsNullOrEmpty(q) || new[] { "name", "email", "username" }.Any(f => ((string)u[f])?.Contains(q, StringComparison.OrdinalIgnoreCase) == true)).ToList();
        var size = int.Parse(request.QueryString["pageSize"] ?? "10");
        var page = new JArray(found.Skip(size * int.Parse(request.QueryString["pageOffset"] ?? "0")).Take(size).Select(userModel));
        return Json(200, paginated ? new JObject { ["count"] = found.Count, ["users"] = page } : page);
    }

    /// <summary>The user's own routes (api/users/{id}...), called with a client token.</summary>
    private Answer userRoute(HttpListenerRequest request, string[] segments, byte[] body)
    {
        var user = byField(users, "id", segments[3]);
        if (user == null)
            return notFound();
        var method = request.HttpMethod;
        var route = string.Join("/", segments.Skip(4));
        var data = body.Length > 0 ? JObject.Parse(Text(body)) : new JObject();
        var username = (string)user["username"];
        switch (method, route)
        {
            case ("GET", ""):
                var info = userModel(user);
                info["hasPassword"] = passwords.ContainsKey(username);
                info["emailConfirmed"] = (bool?)user["emailConfirmed"] ?? true;
                return Json(200, info);
            case ("PUT", ""):
                foreach (var f in new[] { "name", "email", "phone", "username" })
                    if ((string)value(data, f) is { } changed)
                        user[f] = changed;
                return Json(200, new JObject { ["id"] = user["id"] });
            case ("DELETE", ""):
                users.Remove(user);
                passwords.Remove(username);
                foreach (var tokens in new[] { userTokens, refreshTokens })
                    foreach (var t in tokens.Where(t => t.Value == username).ToList())
                        tokens.Remove(t.Key);
                return Json(200, new JObject());
            case ("PUT", "email"):
                user["email"] = (string)value(data, "email");
                user["emailConfirmed"] = (bool)value(data, "isEmailVerified");
                return Json(200, new JObject());
            case ("POST", "password"):
                return passwordResult(user, null, (string)value(data, "newPassword"));
            case ("PUT", "password"):
                return passwordResult(user, (string)value(data, "currentPassword") ?? "", (string)value(data, "newPassword"));
            case ("POST", "email-factor"):
                var confirmed = (bool?)user["emailConfirmed"] ?? true;
                if (confirmed && (bool)value(data, "ignoreIfAlreadyConfirmed"))
                    return Json(200, new JObject { ["emailSent"] = false, ["emailAlreadyConfirmed"] = true });
                var code = RandomNumberGenerator.GetInt32(1000000).ToString("D6");
                emailCodes[(string)user["id"]] = (code, 5);
                Console.WriteLine($"GrantIdServer: e-mail to {user["email"]}: your code is {code}");
                return Json(200, new JObject { ["emailSent"] = true, ["emailAlreadyConfirmed"] = confirmed });
            case ("POST", "email-factor/verify"):
                var id = (string)user["id"];
                var verified = emailCodes.TryGetValue(id, out var sent) && sent.AttemptsLeft > 0 && sent.Code == (string)value(data, "code");
                if (verified)
                {
                    emailCodes.Remove(id);
                    user["emailConfirmed"] = true;
                }
                else if (sent.Code != null && !(bool)value(data, "ignoreLockout"))
                    emailCodes[id] = sent = (sent.Code, Math.Max(0, sent.AttemptsLeft - 1));
                return Json(200, new JObject { ["isVerified"] = verified, ["lockout"] = new JObject { ["attemptsLeft"] = sent.Code == null ? 0 : sent.AttemptsLeft } });
            case ("DELETE", _) when segments.Length == 6 && segments[4] == "tokens":
                var key = Uri.UnescapeDataString(segments[5]);
                var held = userTokens.Where(t => t.Value == username && key == hash(t.Key + ":reference_token")).Select(t => (userTokens, t.Key))
                    .Concat(refreshTokens.Where(t => t.Value == username && key == hash(t.Key + ":refresh_token")).Select(t => (refreshTokens, t.Key))).ToList();
                if (held.Count == 0)
                    return Json(404, new JObject { ["code"] = "Token_NotFound", ["description"] = "Token not found" });
                held.ForEach(t => t.Item1.Remove(t.Key));
                return Json(200, new JObject());
        }
        return notFound();
    }

    // The token key the client library names a token by (SHA-256 of the token and its kind, Base64).
    private static string hash(string text) => Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(text)));

    /// <summary>Discovery, key set, userinfo and introspection of the sign-in server; null for other paths.</summary>
    private Answer openIdRoute(HttpListenerRequest request, string path, byte[] body)
    {
        var issuer = Url.TrimEnd('/');
        switch (path)
        {
            case "/.well-known/openid-configuration":
                // The document carries only these five entries. OpenID Connect Discovery also
                // requires others, such as authorization_endpoint, response_types_supported,
                // subject_types_supported and id_token_signing_alg_values_supported, which this
                // stub leaves out.
                return Json(200, new JObject
                {
                    ["issuer"] = issuer, ["token_endpoint"] = issuer + "/connect/token", ["userinfo_endpoint"] = issuer + "/connect/userinfo",
                    ["introspection_endpoint"] = issuer + "/connect/introspect", ["jwks_uri"] = issuer + "/.well-known/openid-configuration/jwks"
                });
            case "/.well-known/openid-configuration/jwks":
                // The key is made fresh for each server instance and signs nothing, since every
                // token this stub issues is a random reference string rather than a signed JWT.
                var key = signingKey.ExportParameters(false);
                return Json(200, new JObject { ["keys"] = new JArray(new JObject
                {
                    ["kty"] = "RSA", ["use"] = "sig", ["alg"] = "RS256", ["kid"] = hash(Convert.ToBase64String(key.Modulus!)),
                    ["n"] = System.Buffers.Text.Base64Url.EncodeToString(key.Modulus), ["e"] = System.Buffers.Text.Base64Url.EncodeToString(key.Exponent)
                }) });
            case "/connect/userinfo":
                var auth = request.Headers["Authorization"];
                return tokenUser(auth?.StartsWith("Bearer ") == true ? auth.Substring(7) : null) is { } user ? Json(200, claims(user)) : Json(401, new JObject { ["error"] = "invalid_token" });
            case "/connect/introspect" when request.HttpMethod == "POST":
                // The client authenticates with HTTP Basic or with form fields.
                var form = System.Web.HttpUtility.ParseQueryString(Text(body));
                var basic = request.Headers["Authorization"];
                var credentials = basic?.StartsWith("Basic ") == true ? Encoding.UTF8.GetString(Convert.FromBase64String(basic.Substring(6))).Split(':', 2).Select(Uri.UnescapeDataString).ToArray() : new[] { form["client_id"], form["client_secret"] };
                if (credentials[0] != clientId || credentials.ElementAtOrDefault(1) != clientSecret)
                    return Json(401, new JObject { ["error"] = "invalid_client" });
                var holder = tokenUser(form["token"]);
                return Json(200, holder == null ? new JObject { ["active"] = false } : new JObject(claims(holder)) { ["active"] = true, ["client_id"] = clientId });
        }
        return null;
    }

    private static JObject byField(List<JObject> list, string field, string value) =>
        list.FirstOrDefault(u => string.Equals((string)u[field], value, StringComparison.OrdinalIgnoreCase));

    private static Answer notFound() => Json(404, new JObject { ["code"] = "UserNotFound", ["description"] = "User not found" });

    protected override Answer Respond(HttpListenerRequest request, byte[] body)
    {
        var path = request.Url!.AbsolutePath;
        if (path == "/connect/token" && request.HttpMethod == "POST")
        {
            var form = System.Web.HttpUtility.ParseQueryString(Text(body));
            // Client credentials are read only from form fields here, whereas an OAuth 2.0 token
            // endpoint must also accept them through HTTP Basic, as the introspection route above
            // does.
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
                    return Json(200, new JObject { ["access_token"] = signIn(userTokens, form["username"]), ["refresh_token"] = signIn(refreshTokens, form["username"]), ["token_type"] = "Bearer", ["expires_in"] = 300 });
                passwords.Remove(form["username"]);
                return Json(400, new JObject { ["error"] = "invalid_grant", ["error_description"] = "AccountLocked", ["attempts_left"] = 0 });
            }
            // A refresh_token grant also ends up here, because no branch redeems the refresh
            // tokens issued above. An OAuth 2.0 server that issues refresh tokens accepts them at
            // its token endpoint.
            return Json(400, new JObject { ["error"] = "invalid_grant", ["error_description"] = "InvalidCredentials" });
        }
        if (openIdRoute(request, path, body) is { } answer)
            return answer;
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
            var username = field("username") ?? field("email");
            if (byField(users, "username", username) != null)
                return Json(400, new JObject { ["code"] = "UserUsernameAlreadyExists", ["description"] = "Username already exists" });
            var invitation = byField(invitations, "username", username);
            invitations.Remove(invitation);
            var id = (string)invitation?["id"] ?? Guid.NewGuid().ToString();
            AddUser(id, username, field("name"), field("email") ?? (string)invitation?["email"]);
            users[^1]["emailConfirmed"] = (bool?)value(created, "isEmailConfirmed") == true;
            if (field("password") is { } password)
                passwords[username] = password;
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
        if (path == "/api/users/by-identifier" && request.HttpMethod == "GET")
        {
            var identifier = request.QueryString["identifier"];
            var user = byField(users, "email", identifier) ?? byField(users, "username", identifier);
            return user == null ? Json(404, new JObject { ["code"] = "IDENTIFIER_NOT_FOUND", ["description"] = "Identifier not found" }) : Json(200, userModel(user));
        }
        if ((path == "/api/users/query" || path == "/api/users/query/paginated") && request.HttpMethod == "GET")
            return usersQuery(request, path.EndsWith("/paginated"));
        if (path.StartsWith("/api/users/"))
            return userRoute(request, path.Split('/'), body);
        return Json(401, new JObject());
    }

    // 64 characters, the reference tokens the client keys (SignInResult), in Base64url: hex digits parse as a structured API
    // key (StructuredApiKey.TryParse), which 091 sends to its API-key scheme, not to introspection.
    private static string newToken() => System.Buffers.Text.Base64Url.EncodeToString(RandomNumberGenerator.GetBytes(48));
}
