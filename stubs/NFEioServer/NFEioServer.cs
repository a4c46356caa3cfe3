// Stand-in for the NFE.io invoice service (an outside service, not here) for the 076 client: checks the bare
// API key, keeps the service invoices a company is sent under new ids (created, waiting to be sent to the city) and
// answers a missing description with the service's 400 message shape.
using System.Net;
using Newtonsoft.Json.Linq;

namespace StandIns;

public sealed class NFEioServer : StandInServer
{
    private readonly string apiKey;
    private readonly string companyId;
    private readonly Dictionary<string, JObject> invoices = new();

    public NFEioServer(string apiKey, string companyId)
    {
        this.apiKey = apiKey;
        this.companyId = companyId;
    }

    protected override Answer Respond(HttpListenerRequest request, byte[] body)
    {
        if (request.Headers["Authorization"] != apiKey)
            return Json(401, new JObject());
        var path = request.Url!.AbsolutePath;
        var invoicesPath = $"/v1/companies/{companyId}/serviceinvoices";
        if (request.HttpMethod == "POST" && path == invoicesPath)
        {
            var invoice = JObject.Parse(Text(body));
            if (string.IsNullOrEmpty((string)invoice["description"]))
                return Json(400, new JObject { ["message"] = "description is required" });
            invoice["id"] = Guid.NewGuid().ToString("N");
            invoice["status"] = "Created";
            invoice["flowStatus"] = "WaitingSend";
            invoices[(string)invoice["id"]] = invoice;
            return Json(202, invoice);
        }
        return request.HttpMethod == "GET" && path.StartsWith(invoicesPath + "/") && invoices.TryGetValue(path.Split('/').Last(), out var found)
            ? Json(200, found)
            : Json(404, new JObject());
    }
}
