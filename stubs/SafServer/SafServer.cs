// Stand-in for the anti-fraud service (SAF) that 006's SAF jobs call through Melsano.SafClient: a SOAP 1.1
// service over HTTPS that requires a client certificate, answering the three operations the client calls
// (restaura: the full reference lists and occurrence numbers; sincroniza: what changed since aPartirDe;
// sincronizaOcorrencia: one occurrence by its number). It holds no registry data of its own: it answers from
// what the test registers, each entry stamped with the time it was registered. The messages are in the form
// the site's client reads them (its data-contract namespace, members in ordinal order, base members first).
// It listens on 127.0.0.1 (on a free port or the one given) with a throwaway self-signed server certificate whose
// SHA-1 thumbprint it gives, and accepts only the client certificate it is given.
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Server.Kestrel.Https;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace StandIns;

/// <summary>
/// Each With… call stores an entry under (list, code) stamped with the current UTC time, replacing
/// and restamping any earlier one, and WithOccurrence also keeps the full occurrence by its number.
/// answerAsync takes the first element of the SOAP body as the operation and that element's first
/// child as its argument. restaura returns every entry, sincroniza only those stamped at or after
/// aPartirDe, both grouped by list name, and an unknown operation gets a bare 500. member writes
/// nested nodes, lists (each item named by its type), dates, base64 bytes and numbers, with null as
/// xsi:nil. Registrations and answers share one lock on entries.
/// </summary>
public sealed class SafServer : IDisposable
{
    static readonly XNamespace soap = "http://schemas.xmlsoap.org/soap/envelope/";
    static readonly XNamespace service = "http://saf.iti.gov.br/";
    static readonly XNamespace data = "http://schemas.datacontract.org/2004/07/Melsano.SafClient";
    static readonly XNamespace xsi = "http://www.w3.org/2001/XMLSchema-instance";

    record Node(string Type, SortedDictionary<string, object?> Fields);
    record Entry(string List, Node Item, DateTime Changed);

    private readonly Dictionary<(string list, string key), Entry> entries = new();
    private readonly Dictionary<string, Node> occurrences = new();
    private readonly WebApplication app;

    public string Url { get; }

    /// <summary>SHA-1 thumbprint (hex) of the server's throwaway certificate.</summary>
    public string ServerCertificateThumbprint { get; }

    /// <summary>Operations answered, by name.</summary>
    public List<string> Calls { get; } = new();

    public SafServer(X509Certificate2 clientCertificate, int port = 0)
    {
        using var key = RSA.Create(2048);
        var request = new CertificateRequest("CN=127.0.0.1", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        var names = new SubjectAlternativeNameBuilder();
        names.AddIpAddress(IPAddress.Loopback);
        names.AddDnsName("localhost");
        request.CertificateExtensions.Add(names.Build());
        using var created = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddMinutes(-5), DateTimeOffset.UtcNow.AddDays(1));
        var serverCertificate = X509CertificateLoader.LoadPkcs12(created.Export(X509ContentType.Pfx), null);
        ServerCertificateThumbprint = serverCertificate.Thumbprint;

        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, port, l => l.UseHttps(serverCertificate, https =>
        {
            https.ClientCertificateMode = ClientCertificateMode.RequireCertificate;
            https.ClientCertificateValidation = (certificate, _, _) => certificate.Thumbprint == clientCertificate.Thumbprint;
        })));
        app = builder.Build();
        app.Run(answerAsync);
        app.StartAsync().GetAwaiter().GetResult();
        Url = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First().TrimEnd('/') + "/";
    }

    public SafServer WithAuthority(int code, string name) => with("autoridades", "TAutoridade", code, ("nome", name));
    public SafServer WithDocumentType(int code, string description) => with("tiposDeDocumentos", "TTipoDeDocumento", code, ("descricao", description));
    public SafServer WithCodename(int code, string codename) => with("codinomes", "TCodinome", code, ("codinome", codename));
    public SafServer WithDiligence(int code, string description) => with("diligencias", "TDiligencia", code, ("descricao", description));
    public SafServer WithIssuer(int code, string acronym, string name) => with("orgaosEmissores", "TOrgaoEmissor", code, ("sigla", acronym), ("nome", name));
    public SafServer WithFeatureType(int code, string description) => with("tiposDeCaracteristicas", "TTipoDeCaracteristica", code, ("descricao", description));
    public SafServer WithFeatureOption(int code, string description, int featureType) => with("opcoesDeCaracteristicas", "TOpcaoDeCaracteristica", code, ("descricao", description), ("tipo", featureType));

    /// <summary>An occurrence reported on a person, with its attachments (document type code, file name, content).</summary>
    public SafServer WithOccurrence(string number, DateTime date, string description, string cpf, string name, string phone, params (int type, string fileName, byte[] content)[] attachments)
    {
        lock (entries)
        {
            occurrences[number] = node("TOcorrencia",
                ("dataDaOcorrencia", date), ("descricao", description),
                ("pessoa", node("TPessoa", ("cpf", cpf), ("nome", name), ("telefone", phone))),
                ("anexos", attachments.Select(a => node("TAnexo", ("tipo", a.type), ("nome", a.fileName), ("conteudo", a.content))).ToList()));
            entries[("ocorrencias", number)] = new("ocorrencias", node("TNumeroOcorrencia", ("numero", number)), DateTime.UtcNow);
        }
        return this;
    }

    SafServer with(string list, string type, int code, params (string, object?)[] fields)
    {
        lock (entries)
            entries[(list, code.ToString())] = new(list, node(type, [("codigo", code), .. fields]), DateTime.UtcNow);
        return this;
    }

    static Node node(string type, params (string name, object? value)[] fields)
    {
        var sorted = new SortedDictionary<string, object?>(StringComparer.Ordinal);
        foreach (var (name, value) in fields)
            sorted[name] = value;
        return new(type, sorted);
    }

    async Task answerAsync(HttpContext context)
    {
        var envelope = await XDocument.LoadAsync(context.Request.Body, LoadOptions.None, context.RequestAborted);
        var operation = envelope.Root!.Element(soap + "Body")!.Elements().First();
        var command = operation.Elements().FirstOrDefault();
        string value(string name) => command?.Elements().FirstOrDefault(e => e.Name.LocalName == name)?.Value;

        XElement result;
        lock (entries)
        {
            Calls.Add(operation.Name.LocalName);
            switch (operation.Name.LocalName)
            {
                case "restaura":
                    result = lists(entries.Values);
                    break;
                case "sincroniza":
                    var since = XmlConvert.ToDateTime(value("aPartirDe") ?? "", XmlDateTimeSerializationMode.Utc);
                    result = lists(entries.Values.Where(e => e.Changed >= since));
                    break;
                case "sincronizaOcorrencia":
                    var number = value("numeroDaOcorrencia") ?? "";
                    result = occurrences.TryGetValue(number, out var occurrence)
                        ? reply("Sucesso", null, ("ocorrencia", occurrence))
                        : reply("NaoEncontrado", $"Ocorrencia {number} nao encontrada");
                    break;
                default:
                    context.Response.StatusCode = 500;
                    return;
            }
        }

        var name = operation.Name.LocalName;
        result.Name = service + (name + "Result");
        var answer = new XDocument(new XElement(soap + "Envelope", new XAttribute(XNamespace.Xmlns + "s", soap),
            new XElement(soap + "Body", new XElement(service + (name + "Response"), result))));
        context.Response.ContentType = "text/xml; charset=utf-8";
        await context.Response.Body.WriteAsync(Encoding.UTF8.GetBytes(answer.ToString(SaveOptions.DisableFormatting)));
    }

    static XElement lists(IEnumerable<Entry> selected) =>
        reply("Sucesso", null, selected.GroupBy(e => e.List).Select(g => (g.Key, (object?)g.Select(e => e.Item).ToList())).ToArray());

    /// <summary>A reply: the base members (codigo, mensagem) first, then the reply's own in ordinal order.</summary>
    static XElement reply(string code, string? message, params (string name, object? value)[] members)
    {
        var result = new XElement("result", new XAttribute(XNamespace.Xmlns + "a", data), new XAttribute(XNamespace.Xmlns + "i", xsi),
            member("codigo", code), member("mensagem", message));
        foreach (var (name, value) in members.OrderBy(m => m.name, StringComparer.Ordinal))
            result.Add(member(name, value));
        return result;
    }

    static XElement member(string name, object? value) => value switch
    {
        null => new XElement(data + name, new XAttribute(xsi + "nil", true)),
        Node n => new XElement(data + name, n.Fields.Select(f => member(f.Key, f.Value))),
        List<Node> items => new XElement(data + name, items.Select(i => member(i.Type, i) )),
        DateTime d => new XElement(data + name, XmlConvert.ToString(d, XmlDateTimeSerializationMode.RoundtripKind)),
        byte[] b => new XElement(data + name, Convert.ToBase64String(b)),
        int i => new XElement(data + name, XmlConvert.ToString(i)),
        _ => new XElement(data + name, value.ToString()),
    };

    public void Dispose()
    {
        app.StopAsync().GetAwaiter().GetResult();
        ((IDisposable)app).Dispose();
    }
}
