// Stand-in for the PDF service (an outside service, not in this tree) for the 027 client's PDF/A validation:
// reads the named blob from the blob store it shares with its callers (kept in memory here) and checks what
// it can without a PDF/A validator: the file must be a PDF, and it must declare a PDF/A part and conformance
// in its XMP metadata (pdfaid) matching the asked profile. Nothing else of the standard is checked.
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace StandIns;

public sealed class PdfServiceServer : StandInServer
{
    private readonly string apiKey;

    /// <summary>The shared blob store, by "folder/name".</summary>
    public Dictionary<string, byte[]> Blobs { get; } = new();

    public PdfServiceServer(string apiKey) => this.apiKey = apiKey;

    protected override Answer Respond(HttpListenerRequest request, byte[] body)
    {
        if (request.Headers["X-Api-Key"] != apiKey)
            return Json(401, new JObject());
        if (request.HttpMethod != "POST" || !request.Url!.AbsolutePath.EndsWith("/pdfa"))
            return Json(404, new JObject());
        var validation = JObject.Parse(Text(body));
        var blob = (JObject)validation.GetValue("inputBlob", StringComparison.OrdinalIgnoreCase);
        var name = $"{(string)blob?.GetValue("folder", StringComparison.OrdinalIgnoreCase)}/{(string)blob?.GetValue("name", StringComparison.OrdinalIgnoreCase)}";
        if (!Blobs.TryGetValue(name, out var file) || !Encoding.ASCII.GetString(file, 0, Math.Min(5, file.Length)).Equals("%PDF-"))
            return Json(422, new JObject { ["code"] = "InvalidPdfFile", ["message"] = "The input blob is not a PDF file" });

        var text = Encoding.Latin1.GetString(file);
        var part = Regex.Match(text, "pdfaid:part(?:=\"|>)(\\d)");
        var conformance = Regex.Match(text, "pdfaid:conformance(?:=\"|>)([ABUabu])");
        var failures = new JArray();
        string declared = null;
        if (!part.Success || !conformance.Success)
            failures.Add(new JObject { ["specification"] = "ISO 19005", ["clause"] = "6.6.4", ["description"] = "The PDF/A version and conformance level are not identified in the XMP metadata" });
        else
            declared = $"PdfA{part.Groups[1].Value}{conformance.Groups[1].Value.ToLowerInvariant()}";
        var asked = validation.GetValue("profile", StringComparison.OrdinalIgnoreCase);
        var askedName = asked == null || asked.Type == JTokenType.Null ? null : asked.Type == JTokenType.Integer ? Enum.GetName(typeof(Profiles), (int)asked) : (string)asked;
        if (declared != null && askedName != null && askedName != declared)
            failures.Add(new JObject { ["specification"] = "ISO 19005", ["clause"] = "6.6.4", ["description"] = $"The file declares {declared}, not {askedName}" });
        var response = new JObject { ["isCompliant"] = failures.Count == 0, ["failures"] = failures };
        if ((askedName ?? declared) != null)
            response["profile"] = askedName ?? declared;
        return Json(200, response);
    }

    private enum Profiles { PdfA1a = 1, PdfA1b, PdfA2a, PdfA2b, PdfA2u, PdfA3a, PdfA3b, PdfA3u }
}
