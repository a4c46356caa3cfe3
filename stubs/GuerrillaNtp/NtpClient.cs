// Stand-in for the NuGet package GuerrillaNtp (not served here): an SNTP (RFC 4330) client with the
// members the NTP sync part (057) calls: new NtpClient(host, timeout, port), QueryAsync() -> CorrectionOffset.
using System;
using System.Buffers.Binary;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace GuerrillaNtp
{
    /// <summary>
    /// Sends one 48-byte SNTP client request over UDP, cancelled after the timeout or by the
    /// caller's token, and returns ((t2 − t1) + (t3 − t4)) / 2 as the offset. For example, t1
    /// 10.000, t2 12.000, t3 12.010 and t4 10.030 give 1.990 s. Its NtpClock carries only that
    /// offset.
    /// </summary>
    public class NtpClient
    {
        private static readonly DateTime Epoch = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        private readonly string host;
        private readonly TimeSpan timeout;
        private readonly int port;

        public NtpClient(string host, TimeSpan? timeout = null, int? port = null)
        {
            this.host = host;
            this.timeout = timeout ?? TimeSpan.FromSeconds(1);
            this.port = port ?? 123;
        }

        public async Task<NtpClock> QueryAsync(CancellationToken token = default)
        {
            using var cts = CancellationTokenSource.CreateLinkedTokenSource(token);
            cts.CancelAfter(timeout);
            using var udp = new UdpClient();
            udp.Connect(host, port);
            var request = new byte[48];
            request[0] = 0x23; // no leap warning, version 4, mode 3 (client)
            var t1 = DateTime.UtcNow;
            writeTimestamp(request, 40, t1);
            await udp.SendAsync(request, cts.Token);
            var response = (await udp.ReceiveAsync(cts.Token)).Buffer;
            var t4 = DateTime.UtcNow;
            if (response.Length < 48 || (response[0] & 0x07) != 4)
                throw new InvalidOperationException("Invalid NTP response");
            var t2 = readTimestamp(response, 32);
            var t3 = readTimestamp(response, 40);
            return new NtpClock(TimeSpan.FromTicks(((t2 - t1) + (t3 - t4)).Ticks / 2));
        }

        private static void writeTimestamp(byte[] buffer, int offset, DateTime time)
        {
            var ticks = (time - Epoch).Ticks;
            BinaryPrimitives.WriteUInt32BigEndian(buffer.AsSpan(offset), (uint)(ticks / TimeSpan.TicksPerSecond));
            BinaryPrimitives.WriteUInt32BigEndian(buffer.AsSpan(offset + 4), (uint)((ticks % TimeSpan.TicksPerSecond) * 0x100000000L / TimeSpan.TicksPerSecond));
        }

        private static DateTime readTimestamp(byte[] buffer, int offset)
        {
            long seconds = BinaryPrimitives.ReadUInt32BigEndian(buffer.AsSpan(offset));
            long fraction = BinaryPrimitives.ReadUInt32BigEndian(buffer.AsSpan(offset + 4));
            return Epoch.AddTicks(seconds * TimeSpan.TicksPerSecond + fraction * TimeSpan.TicksPerSecond / 0x100000000L);
        }
    }

    public class NtpClock
    {
        public NtpClock(TimeSpan correctionOffset) => CorrectionOffset = correctionOffset;

        /// <summary>
        /// What to add to the local clock to get the server's time.
        /// </summary>
        public TimeSpan CorrectionOffset { get; }
    }
}
