// Base of the local HTTP stand-ins in stubs/ for outside services the clients call (Datavalid, FaceTec,
// TelreTo): listens on 127.0.0.1 on a free port (or the one given) and hands every request to the stand-in, which does the
// called work on it. Not a copy of any of those services.
using System.Net;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandIns;

public abstract class StandInServer : IDisposable
{
    private readonly HttpListener listener = new();

    public string Url { get; }

    /// <summary>Requests the stand-in answered, as "METHOD path".</summary>
    public List<string> Calls { get; } = new();

    protected StandInServer(int port = 0)
    {
        if (port == 0)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
        }
        Url = $"http://127.0.0.1:{port}/";
        listener.Prefixes.Add(Url);
        listener.Start();
        _ = Task.Run(serveAsync);
    }

    protected record Answer(int Status, string ContentType, byte[] Body, string Location = null);

    protected abstract Answer Respond(HttpListenerRequest request, byte[] body);

    protected static Answer Json(int status, JToken body) =>
        new(status, "application/json", Encoding.UTF8.GetBytes(body.ToString(Formatting.None)));

    protected static string Text(byte[] body) => Encoding.UTF8.GetString(body);

    private async Task serveAsync()
    {
        while (listener.IsListening)
        {
            HttpListenerContext ctx;
            try { ctx = await listener.GetContextAsync(); } catch { return; }
            using var buffer = new MemoryStream();
            await ctx.Request.InputStream.CopyToAsync(buffer);
            Answer answer;
            try
            {
                lock (Calls)
                {
                    Calls.Add($"{ctx.Request.HttpMethod} {ctx.Request.Url!.AbsolutePath}");
                    answer = Respond(ctx.Request, buffer.ToArray());
                }
            }
            catch (Exception e) { answer = new(500, "text/plain", Encoding.UTF8.GetBytes(e.Message)); }
            ctx.Response.StatusCode = answer.Status;
            ctx.Response.ContentType = answer.ContentType;
            if (answer.Location != null)
                ctx.Response.RedirectLocation = answer.Location;
            await ctx.Response.OutputStream.WriteAsync(answer.Body);
            ctx.Response.Close();
        }
    }

    public void Dispose() => listener.Close();
}
