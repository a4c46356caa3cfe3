// Stand-in for Microsoft Graph's OneDrive items (an outside service, not here) for the Signer site's GraphService
// (015, Graph:Endpoint): keeps the items uploaded by path in one drive, converts an item to PDF on a download
// with format=pdf through LibreOffice headless (Debian's libreoffice-writer-nogui, `soffice`), and deletes
// items. Only those three calls; a conversion LibreOffice refuses answers 406 as Graph does for a format it
// cannot give.
using System.Diagnostics;
using System.Net;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace StandIns;

public sealed class GraphServer : StandInServer
{
    private readonly string driveId;
    private readonly Dictionary<string, (string Name, byte[] Content)> items = new();

    public GraphServer(string driveId) => this.driveId = driveId;

    /// <summary>The items the drive holds now, by id.</summary>
    public IReadOnlyCollection<string> ItemIds => items.Keys;

    protected override Answer Respond(HttpListenerRequest request, byte[] body)
    {
        var path = Uri.UnescapeDataString(request.Url!.AbsolutePath);
        var upload = Regex.Match(path, $"^/v1.0/drives/{Regex.Escape(driveId)}/root:/(.+):/content$");
        if (request.HttpMethod == "PUT" && upload.Success)
        {
            var id = Guid.NewGuid().ToString("N");
            items[id] = (upload.Groups[1].Value.Split('/').Last(), body);
            return Json(201, new JObject { ["id"] = id, ["name"] = items[id].Name, ["size"] = body.Length, ["lastModifiedDateTime"] = DateTimeOffset.UtcNow.ToString("o") });
        }
        var item = Regex.Match(path, $"^/v1.0/drives/{Regex.Escape(driveId)}/items/([^/]+)(/content)?$");
        if (!item.Success || !items.TryGetValue(item.Groups[1].Value, out var found))
            return Json(404, new JObject { ["error"] = new JObject { ["code"] = "itemNotFound", ["message"] = "The resource could not be found." } });
        if (request.HttpMethod == "DELETE" && !item.Groups[2].Success)
        {
            items.Remove(item.Groups[1].Value);
            return new Answer(204, "text/plain", []);
        }
        if (request.HttpMethod != "GET" || !item.Groups[2].Success)
            return Json(405, new JObject());
        var format = request.QueryString["format"] ?? request.QueryString["$format"];
        if (string.IsNullOrEmpty(format))
            return new Answer(200, "application/octet-stream", found.Content);
        var pdf = format == "pdf" ? convertToPdf(found.Name, found.Content) : null;
        return pdf == null
            ? Json(406, new JObject { ["error"] = new JObject { ["code"] = "notSupported", ["message"] = $"Cannot convert {found.Name} to {format}." } })
            : new Answer(200, "application/pdf", pdf);
    }

    private static byte[] convertToPdf(string name, byte[] content)
    {
        var dir = Directory.CreateTempSubdirectory("graph-convert").FullName;
        try
        {
            var input = Path.Combine(dir, Path.GetFileName(name));
            File.WriteAllBytes(input, content);
            var start = new ProcessStartInfo("soffice", ["--headless", $"-env:UserInstallation=file://{dir}/profile", "--convert-to", "pdf", "--outdir", dir, input])
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            using var process = Process.Start(start)!;
            process.StandardOutput.ReadToEnd();
            process.StandardError.ReadToEnd();
            process.WaitForExit();
            var output = Path.Combine(dir, Path.GetFileNameWithoutExtension(input) + ".pdf");
            return File.Exists(output) ? File.ReadAllBytes(output) : null;
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }
}
