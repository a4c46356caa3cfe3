// Stand-in for SERPRO Datavalid (a government web service, not reachable here): issues client-credential
// tokens and checks the answers of a validation against the people it was given, as the validation routes
// of the 071 client call it (V2/V3 key/answer bodies, V5 cpf/validacao bodies). It holds no face or
// fingerprint base: biometrics always come back unavailable.
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace StandIns;

public sealed class DatavalidServer : StandInServer
{
    public record Person(string Name, DateTime BirthDate);

    private readonly string basicCredentials;
    private readonly Dictionary<string, Person> people;
    private readonly HashSet<string> tokens = new();

    public DatavalidServer(string consumerKey, string consumerSecret, Dictionary<string, Person> people)
    {
        basicCredentials = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes($"{consumerKey}:{consumerSecret}"));
        this.people = people;
    }

    protected override Answer Respond(HttpListenerRequest request, byte[] body)
    {
        var path = request.Url!.AbsolutePath;
        if (path == "/token" && request.HttpMethod == "POST")
        {
            if (request.Headers["Authorization"] != basicCredentials || !Text(body).Contains("grant_type=client_credentials"))
                return Json(401, new JObject { ["error"] = "invalid_client" });
            var token = Guid.NewGuid().ToString("N");
            // Tokens stay valid for as long as this server runs, although the answer states
            // expires_in 3600.
            tokens.Add(token);
            return Json(200, new JObject { ["access_token"] = token, ["token_type"] = "Bearer", ["expires_in"] = 3600, ["scope"] = "am_application_scope" });
        }
        var auth = request.Headers["Authorization"];
        if (auth == null || !auth.StartsWith("Bearer ") || !tokens.Contains(auth.Substring(7)))
            return Json(401, new JObject { ["message"] = "Invalid Credentials" });
        if (request.HttpMethod != "POST" || !path.Contains("/validate/pf-"))
            return Json(404, new JObject { ["message"] = "No resource" });

        var payload = JObject.Parse(Text(body));
        if (path.Contains("/v5/validate/"))
            return respondV5(payload);
        var cpf = (string)payload["key"]?["cpf"] ?? "";
        if (!isValidCpf(cpf))
            return Json(422, new JArray(new JObject { ["code"] = "DV010", ["property"] = "key.cpf", ["message"] = "CPF inválido" }));
        var answer = (JObject)payload["answer"] ?? new JObject();
        var result = new JObject { ["cpf_disponivel"] = people.TryGetValue(cpf, out var person) };
        if (person != null)
        {
            if (answer["nome"] != null)
            {
                var name = (string)answer["nome"];
                result["nome"] = string.Equals(name.Trim(), person.Name, StringComparison.OrdinalIgnoreCase);
                result["nome_similaridade"] = similarity(name.Trim().ToUpperInvariant(), person.Name.ToUpperInvariant());
            }
            if (answer["data_nascimento"] != null)
                result["data_nascimento"] = (string)answer["data_nascimento"] == person.BirthDate.ToString("yyyy-MM-dd");
        }
        if (answer["biometria_face"] != null)
            result["biometria_face"] = new JObject { ["disponivel"] = false };
        return Json(200, result);
    }

    /// <summary>
    /// The V5 body names the CPF (with or without punctuation) and the fields to compare under "validacao";
    /// the RFB answers sit under "rfb".
    /// </summary>
    private Answer respondV5(JObject payload)
    {
        var cpf = new string(((string)payload["cpf"] ?? "").Where(char.IsDigit).ToArray());
        if (!isValidCpf(cpf))
            return Json(422, new JArray(new JObject { ["code"] = "DV010", ["property"] = "cpf", ["message"] = "CPF inválido" }));
        var validation = (JObject)payload["validacao"] ?? new JObject();
        var result = new JObject { ["rfb_existe"] = people.TryGetValue(cpf, out var person) };
        if (person != null)
        {
            var rfb = new JObject();
            if (validation["nome"] != null)
                rfb["nome_similaridade"] = similarity(((string)validation["nome"]).Trim().ToUpperInvariant(), person.Name.ToUpperInvariant());
            if (validation["data_nascimento"] != null)
                rfb["data_nascimento"] = (string)validation["data_nascimento"] == person.BirthDate.ToString("yyyy-MM-dd");
            result["rfb"] = rfb;
        }
        if (validation["biometria_facial"] != null)
            result["biometria_facial"] = new JObject { ["disponivel"] = false };
        return Json(200, result);
    }

    /// <summary>The CPF's two check digits (mod 11).</summary>
    private static bool isValidCpf(string cpf)
    {
        if (cpf.Length != 11 || !cpf.All(char.IsDigit) || cpf.Distinct().Count() == 1)
            return false;
        for (var n = 9; n <= 10; n++)
        {
            var sum = 0;
            for (var i = 0; i < n; i++)
                sum += (cpf[i] - '0') * (n + 1 - i);
            var digit = sum * 10 % 11 % 10;
            if (cpf[n] - '0' != digit)
                return false;
        }
        return true;
    }

    /// <summary>1 minus the edit distance over the longer length.</summary>
    private static float similarity(string a, string b)
    {
        var d = new int[a.Length + 1, b.Length + 1];
        for (var i = 0; i <= a.Length; i++) d[i, 0] = i;
        for (var j = 0; j <= b.Length; j++) d[0, j] = j;
        for (var i = 1; i <= a.Length; i++)
            for (var j = 1; j <= b.Length; j++)
                d[i, j] = Math.Min(Math.Min(d[i - 1, j] + 1, d[i, j - 1] + 1), d[i - 1, j - 1] + (a[i - 1] == b[j - 1] ? 0 : 1));
        var max = Math.Max(a.Length, b.Length);
        return max == 0 ? 1 : 1 - (float)d[a.Length, b.Length] / max;
    }
}
