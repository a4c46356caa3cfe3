// Stand-in for the GerenciaNet Pix gateway (a payment gateway, not here) for the 074 client: grants a token
// for the Basic client credentials, keeps the immediate charges it creates and serves their QR codes and
// queries. Nothing is ever paid: every charge stays ATIVA and no Pix is ever received.
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace StandIns;

/// <summary>
/// Each /oauth/token call with the exact Basic client credentials adds a fresh GUID token, and any
/// token once handed out stays valid. Charges are keyed by a generated txid and get loc id count +
/// 1, which the /v2/loc/{id}/qrcode route looks up.
/// </summary>
public sealed class PixGateway : StandInServer
{
    private readonly string basicCredentials;
    private readonly HashSet<string> tokens = new();
    private readonly Dictionary<string, JObject> charges = new();

    public PixGateway(string clientId, string clientSecret) =>
        basicCredentials = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes($"{clientId}:{clientSecret}"));

    protected override Answer Respond(HttpListenerRequest request, byte[] body)
    {
        var path = request.Url!.AbsolutePath;
        if (path == "/oauth/token")
        {
            if (request.Headers["Authorization"] != basicCredentials)
                return Json(401, new JObject { ["error"] = "invalid_client", ["error_description"] = "bad credentials" });
            var token = Guid.NewGuid().ToString("N");
            tokens.Add(token);
            return Json(200, new JObject { ["access_token"] = token, ["token_type"] = "Bearer", ["expires_in"] = 3600 });
        }
        var auth = request.Headers["Authorization"];
        if (auth == null || !auth.StartsWith("Bearer ") || !tokens.Contains(auth.Substring(7)))
            return Json(401, new JObject { ["nome"] = "nao_autorizado", ["mensagem"] = "token" });
        if (path == "/v2/cob" && request.HttpMethod == "POST")
        {
            var charge = JObject.Parse(Text(body));
            charge["txid"] = Guid.NewGuid().ToString("N");
            charge["status"] = "ATIVA";
            charge["loc"] = new JObject { ["id"] = charges.Count + 1 };
            charges[(string)charge["txid"]] = charge;
            return Json(201, charge);
        }
        if (path.StartsWith("/v2/cob/"))
            return charges.TryGetValue(path.Substring(8), out var charge)
                ? Json(200, charge)
                : Json(404, new JObject { ["nome"] = "cobranca_nao_encontrada", ["mensagem"] = "Nenhuma cobranca encontrada" });
        if (path.StartsWith("/v2/loc/") && path.EndsWith("/qrcode"))
        {
            var charge = charges.Values.SingleOrDefault(c => (int)c["loc"]["id"] == int.Parse(path.Split('/')[3]));
            return charge == null
                ? Json(404, new JObject { ["nome"] = "location_nao_encontrada", ["mensagem"] = "Nenhuma location encontrada" })
                : Json(200, new JObject { ["qrcode"] = $"pix:{charge["chave"]}:{charge["valor"]["original"]}" });
        }
        if (path == "/v2/pix" && request.QueryString["inicio"] != null && request.QueryString["fim"] != null)
            return Json(200, new JObject { ["pix"] = new JArray() });
        return Json(400, new JObject { ["nome"] = "requisicao_invalida", ["mensagem"] = "invalid" });
    }
}
