// Stand-in for the Audit API (an outside service, not in this tree) for the 036 client's organization calls:
// for one API key, creates organizations (with the caller's identifier) and finds them by that identifier.
using System.Net;
using Newtonsoft.Json.Linq;

namespace StandIns;

public sealed class AuditServer : StandInServer
{
    private readonly string apiKey;
    private readonly Guid subscriptionId = Guid.NewGuid();
    private readonly Dictionary<Guid, JObject> organizations = new();

    public AuditServer(string apiKey) => this.apiKey = apiKey;

    protected override Answer Respond(HttpListenerRequest request, byte[] body)
    {
        if (request.Headers["Authorization"] != "Bearer " + apiKey)
            return Json(401, new JObject { ["message"] = "Unauthorized" });
        var segments = request.Url!.AbsolutePath.Split('/', StringSplitOptions.RemoveEmptyEntries);
        switch (request.HttpMethod, segments)
        {
            case ("POST", ["api", "organizations"]):
                var create = JObject.Parse(Text(body));
                string field(string name) => (string)create.GetValue(name, StringComparison.OrdinalIgnoreCase);
                var identifier = Guid.TryParse(field("identifier"), out var given) ? given : Guid.NewGuid();
                if (organizations.ContainsKey(identifier))
                    return Json(422, new JObject { ["code"] = "Unknown", ["message"] = "An organization with this identifier exists" });
                var now = DateTimeOffset.UtcNow;
                var organization = new JObject
                {
                    ["id"] = Guid.NewGuid(), ["subscriptionId"] = subscriptionId, ["name"] = field("name"), ["key"] = field("key"),
                    ["dateCreated"] = now, ["dateUpdated"] = now,
                };
                organizations[identifier] = organization;
                return Json(200, organization);
            case ("GET", ["api", "organizations", "search", var searched]):
                return Guid.TryParse(searched, out var id) && organizations.TryGetValue(id, out var found)
                    ? Json(200, found)
                    : Json(422, new JObject { ["code"] = "OrganizationNotFound", ["message"] = "Organization not found" });
            default:
                return Json(404, new JObject { ["message"] = "Not found" });
        }
    }
}
