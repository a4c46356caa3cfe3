using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Clients.Tests;

/// <summary>
/// A local HTTP endpoint for the client tests: hands each request (method, path and query, headers,
/// body) to the given function and writes back its JSON answer.
/// </summary>
sealed class LocalHttp : IDisposable
{
    private readonly HttpListener listener = new();
    public string Url { get; }

    public LocalHttp(Func<HttpListenerRequest, string, (int Status, string Body)> respond)
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Url = $"http://127.0.0.1:{port}/";
        listener.Prefixes.Add(Url);
        listener.Start();
        _ = Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await listener.GetContextAsync(); } catch { return; }
                var body = await new StreamReader(ctx.Request.InputStream).ReadToEndAsync();
                (int status, string text) answer;
                try { answer = respond(ctx.Request, body); } catch (Exception e) { answer = (500, e.Message); }
                ctx.Response.StatusCode = answer.status;
                ctx.Response.ContentType = "application/json";
                var bytes = Encoding.UTF8.GetBytes(answer.text);
                await ctx.Response.OutputStream.WriteAsync(bytes);
                ctx.Response.Close();
            }
        });
    }

    public void Dispose() => listener.Close();
}
