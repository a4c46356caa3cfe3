/*
 * Tests that the time provider built by AddNtpSync follows an SNTP server's clock, and that it
 * refuses to give a time when sync is required and no server answers. SntpServer is a minimal
 * responder on loopback whose clock runs a fixed offset ahead of this machine. startAsync builds a
 * host from in-memory "NtpSync" settings and awaits INtpManager.InitializeAsync before returning
 * the host. Each test then reads ITimeProvider.Now.
 */
using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;
using ITimeProvider = Melsano.Abstractions.ITimeProvider;
using Melsano.Commons.NtpSync;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Commons.Tests;

public class NtpSyncTests
{
    /// <summary>
    /// An SNTP server on 127.0.0.1 whose clock runs ahead of this machine's by the given offset.
    /// </summary>
    private sealed class SntpServer : IDisposable
    {
        /// <summary>
        /// Binding to port 0 lets the OS pick a free port, and Port reads the chosen number back
        /// for the settings.
        /// </summary>
        private readonly UdpClient udp = new(new IPEndPoint(IPAddress.Loopback, 0));
        public int Port => ((IPEndPoint)udp.Client.LocalEndPoint!).Port;

        public SntpServer(TimeSpan offset)
        {
            // The receive loop runs in the background until Dispose closes the socket, which makes
            // ReceiveAsync throw and the loop return.
            _ = Task.Run(async () =>
            {
                while (true)
                {
                    UdpReceiveResult request;
                    try { request = await udp.ReceiveAsync(); } catch { return; }
                    var reply = new byte[48];
                    reply[0] = 0x24; // version 4, mode 4 (server)
                    reply[1] = 1;    // stratum
                    // Copies the request's transmit timestamp (bytes 40–47) into the reply's
                    // originate field (bytes 24–31), so the client can match the reply to its
                    // request.
                    request.Buffer.AsSpan(40, 8).CopyTo(reply.AsSpan(24));
                    var now = DateTime.UtcNow + offset;
                    // The receive and transmit timestamps are both set to the shifted time, so the
                    // server appears to take no processing time.
                    writeTimestamp(reply, 32, now);
                    writeTimestamp(reply, 40, now);
                    await udp.SendAsync(reply, request.RemoteEndPoint);
                }
            });
        }

        private static void writeTimestamp(byte[] buffer, int offset, DateTime time)
        {
            // The NTP timestamp is seconds since 1900 in the high 32 bits, followed by the
            // fraction of a second scaled to 2^32. For example, 0.5 s is 5,000,000 ticks, and
            // 5,000,000 × 2^32 / 10^7 = 0x80000000.
            var ticks = (time - new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc)).Ticks;
            BinaryPrimitives.WriteUInt32BigEndian(buffer.AsSpan(offset), (uint)(ticks / TimeSpan.TicksPerSecond));
            BinaryPrimitives.WriteUInt32BigEndian(buffer.AsSpan(offset + 4), (uint)((ticks % TimeSpan.TicksPerSecond) * 0x100000000L / TimeSpan.TicksPerSecond));
        }

        public void Dispose() => udp.Dispose();
    }

    private static async Task<IHost> startAsync(Dictionary<string, string?> settings)
    {
        var builder = Host.CreateApplicationBuilder();
        builder.Configuration.AddInMemoryCollection(settings);
        builder.Services.AddNtpSync().Configure(builder.Configuration.GetSection("NtpSync"));
        var host = builder.Build();
        await host.Services.GetRequiredService<INtpManager>().InitializeAsync();
        return host;
    }

    [Fact]
    public async Task Time_provider_follows_the_ntp_server_clock()
    {
        using var server = new SntpServer(TimeSpan.FromSeconds(30));
        using var host = await startAsync(new() { ["NtpSync:Servers:local:Host"] = "127.0.0.1", ["NtpSync:Servers:local:Port"] = server.Port.ToString() });

        // The 29–31 s window allows for the loopback round trip and the time between the two clock
        // reads.
        var difference = host.Services.GetRequiredService<ITimeProvider>().Now - DateTimeOffset.Now;
        Assert.InRange(difference.TotalSeconds, 29, 31);
    }

    [Fact]
    public async Task Required_sync_without_a_server_in_sync_refuses_to_give_the_time()
    {
        // No SntpServer listens on this port, so every request goes unanswered and each attempt
        // ends at the 200 ms TimeoutMS.
        var silentPort = LocalServers.FreeTcpPort();
        using var host = await startAsync(new()
        {
            ["NtpSync:Servers:local:Host"] = "127.0.0.1", ["NtpSync:Servers:local:Port"] = silentPort.ToString(),
            ["NtpSync:Servers:local:TimeoutMS"] = "200", ["NtpSync:RequireSync"] = "true",
        });

        Assert.Throws<NtpTimeNotAvailableException>(() => host.Services.GetRequiredService<ITimeProvider>().Now);
    }
}
