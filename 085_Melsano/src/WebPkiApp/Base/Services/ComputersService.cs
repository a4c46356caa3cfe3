/*
 * Keeps the list of connected computers, each stored as a session row in AppDatabase. ConnectAsync
 * reads a scanned code, derives a key from its one-time secret, registers the session with the
 * cloud service and saves the session with that key. ListComputersAsync returns the saved sessions
 * as view models after filterItems drops stale ones, and UpdateActivityAsync refreshes a session's
 * activity time, which is what keeps it from going stale.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Melsano.WebPkiApp.Base.Clients;
using Melsano.WebPkiApp.Base.Database;
using Melsano.WebPkiApp.Base.Models;
using Melsano.Xam.XLogger;

namespace Melsano.WebPkiApp.Base.Services
{
    public static class ComputersService
    {
        /// <summary>
        /// Shared across all calls; the MinValue start makes the first listing always filter.
        /// </summary>
        static DateTimeOffset lastFilteredDate = DateTimeOffset.MinValue;

        public static async Task<List<ComputerItem>> ListComputersAsync()
        {
            return filterItems((await AppDatabase.Instance.ListSessionsAsync()).ConvertAll(s => s.ToViewModel()));
        }
        public static async Task<bool> HasConnectedComputersAsync(string sessionId)
        {
            return (await AppDatabase.Instance.ListSessionsAsync()).Any(s => s.Guid == sessionId);
        }
        public static async Task RemoveComputerAsync(int id)
        {
            await AppDatabase.Instance.DeleteSessionAsync(id);
        }
        public static async Task RemoveAllComputersAsync()
        {
            await AppDatabase.Instance.DeleteAllSessionsAsync();
        }

        public static async Task UpdateActivityAsync(int id)
        {
            var computerSession = await AppDatabase.Instance.GetSessionAsync(id);
            // Fails if no session has this id, because the result is used without a null check.
            computerSession.UpdateDateUtc = DateTimeOffset.Now.UtcDateTime;
            await AppDatabase.Instance.SaveSessionAsync(computerSession);
        }

        public static async Task<ComputerItem> ConnectAsync(string code)
        {
            Logger.Debug("Connecting with computer");
            // The code is split on colons with empty parts dropped, and needs at least four parts:
            // the third is a Base64 GUID of 16 bytes used as the session id, the fourth a Base64
            // one-time secret. Any decoding or key error is rethrown as a QRCodeException.
            var split = code.Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
            if (split.Length < 4)
            {
                throw new QRCodeException("Scanned code has incorrect size: " + code, true);
            }
            ECPublicAndSecret key;
            string sessionId;
            try
            {
                sessionId = new Guid(Convert.FromBase64String(split[2])).ToString();
                var oneTimeSecret = Convert.FromBase64String(split[3]);
                key = ECCrypto.ECCreateSecret(oneTimeSecret);
            }
            catch (Exception e)
            {
                throw new QRCodeException($"Error processing scanned code {code} parameters: {e}", e);
            }
            // Without a username the device is registered first, so the connect call below has a
            // username and notification token to send.
            if (AccountStoreService.Instance.Username == null)
            {
                await NotificationService.Instance.CreateOrUpdateDeviceAsync(false);
            }
            var notificationToken = await NotificationService.Instance.GetTokenAsync();

            var response = await CloudClient.Instance.Connect(sessionId.ToString(), AccountStoreService.Instance.Username, notificationToken, false);
            if (response.Properties == null)
            {
                throw new Exception("No properties returned");
            }
            Session session = new Session
            {
                Guid = sessionId,
                Browser = response.Properties.Browser,
                OperatingSystem = response.Properties.OperatingSystem,
                KeyB64 = Convert.ToBase64String(key.Secret),
                EncodedXYB64 = Convert.ToBase64String(key.EncodedXY),
                UpdateDateUtc = DateTimeOffset.Now.UtcDateTime
            };
            await AppDatabase.Instance.SaveSessionAsync(session);
            return session.ToViewModel();
        }

        /// <summary>
        /// Filters at most once an hour; within an hour of the last pass the list is returned
        /// unchanged. A session is deleted only when both the install date and its own last
        /// activity are more than 40 days old. For example, with the install 50 days ago, a session
        /// idle for 41 days is deleted while one active 10 days ago is kept.
        /// </summary>
        static List<ComputerItem> filterItems(List<ComputerItem> items)
        {
            var now = DateTimeOffset.Now;
            if (now <= lastFilteredDate + TimeSpan.FromHours(1))
            {
                return items;
            }
            var validItems = new List<ComputerItem>();
            TimeSpan invalidateTime = TimeSpan.FromDays(40);
            bool invalidateEverything = (now > Settings.FormsVersionInstallDate + invalidateTime);
            foreach (var item in items)
            {
                bool invalidateItem = (now > item.LastActivityDate + invalidateTime);
                if (invalidateEverything && invalidateItem)
                {
                    AppDatabase.Instance.DeleteSessionAsync(item.Id);
                }
                else
                {
                    validItems.Add(item);
                }
            }
            lastFilteredDate = now;
            return validItems;
        }
    }
}
