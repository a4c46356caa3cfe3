/*
 * Issues and checks tickets that bind a URL path to an expiry time. The payload is 8 bytes of UTC
 * ticks followed by the UTF-8 path, protected with MachineKey under a fixed purpose. Only a host
 * with the same machine key, using the same purpose, can unprotect it. Validate returns the path,
 * or null on any failure.
 */
using NLog;
using System;
using System.Linq;
using System.Text;
using System.Web.Security;

using Logger = NLog.Logger;

namespace Melsano.TelreTo.Site.Classes {
    public class DownloadTicket {

        private static Logger logger = NLog.LogManager.GetCurrentClassLogger();
        private const string purpose = "download ticket";

        public static readonly TimeSpan DefaultValidityPeriod = TimeSpan.FromMinutes(60);

        public static string Issue(string path, TimeSpan? validityPeriod = null) {
            var now = DateTimeOffset.Now;
            // With the default 60 minutes, a ticket issued at 10:00 UTC expires at 11:00 UTC.
            var expiryTime = now + (validityPeriod ?? DefaultValidityPeriod);

            var pathBytes = Encoding.UTF8.GetBytes(path);

            var allBytes = BitConverter.GetBytes(expiryTime.UtcTicks)
                .Concat(pathBytes).ToArray();

            var protectedBytes = MachineKey.Protect(allBytes, purpose);

            string ticket = Util.ConvertToBase64UrlString(protectedBytes);
            return ticket;
        }

        public static string Validate(string ticket) {
            try {
                var protectedBytes = Util.ConvertFromBase64UrlString(ticket);

                var allBytes = MachineKey.Unprotect(protectedBytes, purpose);

                // Both methods use BitConverter, so the 8-byte prefix is read with the same byte
                // order it was written with.
                var expiryTimeBytes = allBytes.Take(8).ToArray();
                var pathBytes = allBytes.Skip(8).ToArray();

                long expiryTimeTicks = BitConverter.ToInt64(expiryTimeBytes, 0);

                var expiryTime = new DateTimeOffset(expiryTimeTicks, TimeSpan.Zero);
                // DateTimeOffset compares instants, so comparing local now with the UTC expiry is
                // consistent.
                if (DateTimeOffset.Now > expiryTime) {
                    logger.Info("Received expired download ticket: " + ticket);
                    return null;
                }

                string path = Encoding.UTF8.GetString(pathBytes);
                return path;
            }
            catch (Exception ex) {
                logger.Info(ex, "Received invalid download ticket: " + ticket);
                return null;
            }
        }
    }
}
