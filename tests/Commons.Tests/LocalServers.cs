using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;

namespace Commons.Tests;

/// <summary>
/// Small servers on 127.0.0.1 that the tests start themselves.
/// </summary>
static class LocalServers
{
    public static int FreeTcpPort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>
    /// Starts a server told to listen on port 0 (so no other process can take its port between a probe and its bind)
    /// and waits for the port it names in its output ("... http://127.0.0.1:PORT").
    /// </summary>
    public static async Task<(Process Process, int Port)> StartOnFreePortAsync(string fileName, string arguments, params (string Name, string Value)[] environment)
    {
        var listening = new TaskCompletionSource<int>(TaskCreationOptions.RunContinuationsAsynchronously);
        var process = Start(fileName, arguments, line =>
        {
            if (line == null)
                listening.TrySetException(new InvalidOperationException($"{fileName} closed its output before it listened"));
            else if (Regex.Match(line, @"http://127\.0\.0\.1:(\d+)") is { Success: true } match)
                listening.TrySetResult(int.Parse(match.Groups[1].Value));
        }, environment);
        try
        {
            return (process, await listening.Task.WaitAsync(TimeSpan.FromMinutes(3)));
        }
        catch
        {
            process.Kill(true);
            throw;
        }
    }

    public static string RepoRoot { get; } = Path.GetFullPath(Path.Combine(thisFileDir(), "..", ".."));

    private static string thisFileDir([System.Runtime.CompilerServices.CallerFilePath] string path = "") => Path.GetDirectoryName(path)!;

    /// <summary>
    /// The full path of a command on PATH, else of the first fallback that exists, else the name itself.
    /// </summary>
    public static string FindCommand(string name, params string[] fallbacks)
    {
        var onPath = (Environment.GetEnvironmentVariable("PATH") ?? "").Split(':').Select(d => Path.Combine(d, name)).FirstOrDefault(File.Exists);
        return onPath ?? fallbacks.FirstOrDefault(File.Exists) ?? name;
    }

    public static Process Start(string fileName, string arguments, Action<string?> output, params (string Name, string Value)[] environment)
    {
        var psi = new ProcessStartInfo(fileName, arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
        foreach (var (name, value) in environment)
            psi.Environment[name] = value;
        var process = Process.Start(psi)!;
        process.OutputDataReceived += (_, e) => output(e.Data);
        process.ErrorDataReceived += (_, e) => output(e.Data);
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        return process;
    }
}

/// <summary>
/// moto_server (AWS S3/SES/SNS) on a free port, for the whole test collection.
/// </summary>
public sealed class MotoFixture : IAsyncLifetime
{
    private Process? process;
    public string Endpoint { get; private set; } = "";

    public async Task InitializeAsync()
    {
        // flask-cors is not on the machine: stubs/flask_cors stands in for it.
        var motoServer = LocalServers.FindCommand("moto_server", Path.Combine(Environment.GetEnvironmentVariable("HOME") ?? "/root", ".pyenv", "shims", "moto_server"));
        (process, var port) = await LocalServers.StartOnFreePortAsync(motoServer, "-H 127.0.0.1 -p 0", ("PYTHONPATH", Path.Combine(LocalServers.RepoRoot, "stubs", "flask_cors")));
        Endpoint = $"http://127.0.0.1:{port}";
        // The SES and SNS clients find moto like the AWS SDK finds a custom endpoint.
        Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL_SESV2", Endpoint);
        Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL_SNS", Endpoint);
    }

    public Task DisposeAsync()
    {
        process?.Kill(true);
        return Task.CompletedTask;
    }

    /// <summary>
    /// A plain request to moto's API for setting things up (moto reads the service from the credential scope
    /// and checks no signature).
    /// </summary>
    public async Task<string> SendAsync(HttpMethod method, string path, string service, string? form = null)
    {
        using var http = new HttpClient();
        var request = new HttpRequestMessage(method, Endpoint + path);
        request.Headers.TryAddWithoutValidation("Authorization", $"AWS4-HMAC-SHA256 Credential=test/20260101/us-east-1/{service}/aws4_request, SignedHeaders=host, Signature=x");
        if (form != null)
            request.Content = new StringContent(form, Encoding.UTF8, "application/x-www-form-urlencoded");
        var response = await http.SendAsync(request);
        var text = await response.Content.ReadAsStringAsync();
        response.EnsureSuccessStatusCode();
        return text;
    }
}

[CollectionDefinition("moto")]
public class MotoCollection : ICollectionFixture<MotoFixture> { }

/// <summary>
/// A plain HTTP stand-in for an outside gateway: records each request and answers with the given function.
/// </summary>
sealed class HttpStandIn : IDisposable
{
    private readonly HttpListener listener;
    public string Url { get; }
    public List<(string Method, string Path, string Body, WebHeaderCollection Headers)> Requests { get; } = new();

    public HttpStandIn(Func<string, (int Status, string Body)> respond)
    {
        // Another process can take the probed port before the listener binds it: then another port is probed
        // (a listener that failed to start is disposed).
        while (true)
        {
            Url = $"http://127.0.0.1:{LocalServers.FreeTcpPort()}/";
            listener = new HttpListener { Prefixes = { Url } };
            try { listener.Start(); break; } catch (HttpListenerException) { }
        }
        _ = Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await listener.GetContextAsync(); } catch { return; }
                var body = await new StreamReader(ctx.Request.InputStream).ReadToEndAsync();
                lock (Requests) Requests.Add((ctx.Request.HttpMethod, ctx.Request.Url!.AbsolutePath, body, (WebHeaderCollection)ctx.Request.Headers));
                var (status, responseBody) = respond(ctx.Request.Url.AbsolutePath);
                ctx.Response.StatusCode = status;
                ctx.Response.ContentType = "application/json";
                var bytes = Encoding.UTF8.GetBytes(responseBody);
                await ctx.Response.OutputStream.WriteAsync(bytes);
                ctx.Response.Close();
            }
        });
    }

    public void Dispose() => listener.Close();
}

/// <summary>
/// Accepts SMTP sessions (no TLS, no auth) and keeps each message's envelope and data.
/// </summary>
sealed class SmtpReceiver : IDisposable
{
    private readonly TcpListener listener = new(IPAddress.Loopback, 0);
    public int Port { get; }
    public List<(List<string> Recipients, string Data)> Messages { get; } = new();

    public SmtpReceiver()
    {
        listener.Start();
        Port = ((IPEndPoint)listener.LocalEndpoint).Port;
        _ = Task.Run(async () =>
        {
            while (true)
            {
                TcpClient client;
                try { client = await listener.AcceptTcpClientAsync(); } catch { return; }
                _ = Task.Run(() => serveAsync(client));
            }
        });
    }

    private async Task serveAsync(TcpClient client)
    {
        using var _ = client;
        using var stream = client.GetStream();
        var reader = new StreamReader(stream, Encoding.ASCII);
        var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
        await writer.WriteLineAsync("220 localhost ready");
        var recipients = new List<string>();
        string? line;
        while ((line = await reader.ReadLineAsync()) != null)
        {
            var command = line.ToUpperInvariant();
            if (command.StartsWith("EHLO") || command.StartsWith("HELO")) await writer.WriteLineAsync("250 localhost");
            else if (command.StartsWith("RCPT TO:")) { recipients.Add(line.Substring(8).Trim(' ', '<', '>')); await writer.WriteLineAsync("250 OK"); }
            else if (command.StartsWith("DATA"))
            {
                await writer.WriteLineAsync("354 End data with <CR><LF>.<CR><LF>");
                var data = new StringBuilder();
                while ((line = await reader.ReadLineAsync()) != null && line != ".") data.AppendLine(line);
                lock (Messages) Messages.Add((recipients, data.ToString()));
                recipients = new List<string>();
                await writer.WriteLineAsync("250 OK queued");
            }
            else if (command.StartsWith("QUIT")) { await writer.WriteLineAsync("221 Bye"); return; }
            else await writer.WriteLineAsync("250 OK");
        }
    }

    public void Dispose() => listener.Stop();
}
