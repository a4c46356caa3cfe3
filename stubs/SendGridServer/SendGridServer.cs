// Stand-in for SendGrid's Web API v3, serving the one call 054's SendGrid mail provider makes (POST v3/mail/send,
// what 031 mails the PIN/PUK card through): it takes a message sent with a Bearer API key (any key), keeps it,
// writes its sender, recipients, subject, text (tags dropped) and attachment names to its console output and saves
// its attachments (Base64 content) in the folder it was given, each as <mail number>-<file name>. It delivers nothing.
using System.Net;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace StandIns;

public sealed class SendGridServer : StandInServer
{
    /// <summary>A message taken: its recipients, subject, first content as sent and the paths of its saved attachments.</summary>
    public record Mail(string To, string Subject, string Text, List<string> Attachments);

    public string Folder { get; }

    public List<Mail> Mails { get; } = new();

    public SendGridServer(string folder, int port = 0) : base(port) => Folder = Directory.CreateDirectory(folder).FullName;

    protected override Answer Respond(HttpListenerRequest request, byte[] body)
    {
        if ((request.HttpMethod, request.Url!.AbsolutePath.TrimEnd('/')) != ("POST", "/v3/mail/send"))
            return Json(404, new JObject { ["errors"] = new JArray(new JObject { ["message"] = "Not found" }) });
        if (request.Headers["Authorization"]?.StartsWith("Bearer ") != true)
            return Json(401, new JObject { ["errors"] = new JArray(new JObject { ["message"] = "The provided authorization grant is invalid, expired, or revoked" }) });
        var message = JObject.Parse(Text(body));
        var personalization = (JObject)message["personalizations"]?.First ?? new JObject();
        var to = string.Join(", ", (personalization["to"] ?? new JArray()).Select(a => (string)a["email"]));
        var subject = (string)personalization["subject"] ?? (string)message["subject"];
        var text = (string)message["content"]?.First?["value"] ?? "";
        var number = Mails.Count + 1;
        var attachments = new List<string>();
        foreach (var attachment in message["attachments"] ?? new JArray())
        {
            var path = Path.Combine(Folder, $"{number}-{Path.GetFileName((string)attachment["filename"])}");
            File.WriteAllBytes(path, Convert.FromBase64String((string)attachment["content"]));
            attachments.Add(path);
        }
        Mails.Add(new Mail(to, subject, text, attachments));
        Console.WriteLine($"SendGridServer: mail {number} from {message["from"]?["email"]} to {to}\n  subject: {subject}\n  text: "
            + Regex.Replace(Regex.Replace(text, "<[^>]*>", " "), @"\s+", " ").Trim()
            + string.Concat(attachments.Select(a => $"\n  attachment: {a}")));
        return new Answer(202, "text/plain", []);
    }
}
