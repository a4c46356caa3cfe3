/*
 * Rewrites outgoing notification HTML so that opens and link clicks can be recorded, and records
 * those events as NotificationEvidence rows. TrackEmail protects the notification id, turns it
 * into a URL-safe token, prepends a tracking image pointing at /timage and redirects selected
 * anchors through /trdir. SavePixelAsync and SaveLinkAsync take those tokens back, reverse the
 * encoding through getNotificationAsync and add evidence via saveEvidence before saving. All
 * tokens go through the one protector created in the constructor, so they decode only through a
 * protector with the same purpose string. CheckRedirectUri accepts a URL only when its scheme,
 * host and port match the site or the OIDC authority.
 */
using Microsoft.AspNetCore.DataProtection;
using System;
using Microsoft.EntityFrameworkCore;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Classes;
using HtmlAgilityPack;
using System.Text;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.IdentityModel.Tokens;
using Microsoft.Extensions.Options;
using Melsano.Spa.Engine.Configuration;
using Melsano.Signer.Api;

namespace Melsano.Signer.Site.Services
{
    public class EmailTrackingService
    {

        private readonly IDataProtector dataProtector;
        private readonly IOptions<GeneralConfig> generalConfig;
        private readonly AppDbContext dbContext;
        private readonly ILogger<EmailTrackingService> logger;
        private readonly IOptions<OidcConfig> oidcConfig;

        public EmailTrackingService(IOptions<GeneralConfig> generalConfig, IDataProtectionProvider dataProtectionProvider, AppDbContext dbContext, ILogger<EmailTrackingService> logger, IOptions<OidcConfig> oidcConfig)
        {
            // The purpose string is the class's full name, so payloads protected here can be
            // unprotected only by a protector created with that same purpose.
            this.dataProtector = dataProtectionProvider.CreateProtector(typeof(EmailTrackingService).FullName);
            this.generalConfig = generalConfig;
            this.dbContext = dbContext;
            this.logger = logger;
            this.oidcConfig = oidcConfig;
        }

        /// <summary>
        /// SelectNodes yields null when nothing matches, hence the null check; anchors with a
        /// missing or empty href are left untouched.
        /// </summary>
        private void updateLinks(HtmlNodeCollection collection, string notification)
        {
            if (collection is not null)
            {
                foreach (var item in collection)
                {
                    var link = item.Attributes["href"];
                    if (link is not null && !string.IsNullOrEmpty(link.Value))
                    {
                        var href = link.Value;
                        var text = item.InnerText?.Trim();
                        // Trimmed link text is protected, Base64-encoded, then Base64Url-encoded
                        // again so it survives in a query string; blank text gives an empty t
                        // parameter.
                        var encodedText = !string.IsNullOrEmpty(text) ? Base64UrlEncoder.Encode(Convert.ToBase64String(dataProtector.Protect(Encoding.UTF8.GetBytes(text)))) : string.Empty;
                        // The original href is URL-encoded so its own query string stays inside
                        // the single l parameter; a relative path starting with a slash resolves
                        // against the site root, discarding any path in SiteUrl.
                        link.Value = new Uri(new Uri(generalConfig.Value.SiteUrl), $"/trdir?l={System.Web.HttpUtility.UrlEncode(href)}&n={notification}&t={encodedText}").ToString();
                    }
                }
            }
        }

        /// <summary>
        /// On any failure the error is logged and the unchanged content is returned, so the email
        /// can still go out untracked.
        /// </summary>
        public string TrackEmail(string content, Guid notificationId)
        {
            try
            {
                // One encoded id is built per call and shared by the image URL and every rewritten
                // link.
                var encodedNotificationId = Base64UrlEncoder.Encode(Convert.ToBase64String(dataProtector.Protect(notificationId.ToByteArray())));

                var htmlDoc = new HtmlDocument();
                htmlDoc.LoadHtml(content);

                // Only the first body gets the image; without a body no image is added, but links
                // are still rewritten.
                var bodyNode = htmlDoc.DocumentNode.SelectNodes("//body")?.FirstOrDefault();
                if (bodyNode is not null)
                {
                    // A fresh Guid in t makes each rendered email's image URL distinct.
                    var timageUrl = new Uri(new Uri(generalConfig.Value.SiteUrl), "/timage?t=" + Guid.NewGuid().ToString() + "&n=" + encodedNotificationId);
                    var imgNode = HtmlNode.CreateNode($"<img src=\"{timageUrl}\" />");
                    bodyNode.PrependChild(imgNode);
                }

                // The class tests are exact attribute matches, so an anchor whose class holds
                // several names, or none of these, keeps its original href.
                var blocks = new List<HtmlNodeCollection>
                {
                    htmlDoc.DocumentNode.SelectNodes("//a[@class=\"button-link\"]"),
                    htmlDoc.DocumentNode.SelectNodes("//a[@class=\"anchor-link\"]"),
                    htmlDoc.DocumentNode.SelectNodes("//a[@class=\"extra-link\"]"),
                    htmlDoc.DocumentNode.SelectNodes("//a[@class=\"public-action-link\"]"),
                    htmlDoc.DocumentNode.SelectNodes("//a[@class=\"item-link\"]")
                };

                foreach (var block in blocks)
                {
                    updateLinks(block, encodedNotificationId);
                }

                using var docWriter = new StringWriter();
                htmlDoc.Save(docWriter);
                return docWriter.ToString();
            }
            catch (Exception e)
            {
                logger.LogError(e, "Error tracking notification {NotificationId}", notificationId);
                return content;
            }
        }

        /// <summary>
        /// GetLeftPart(Authority) keeps only scheme, host and non-default port, so paths and
        /// queries are ignored in the comparison; a relative, malformed or null URL throws, is
        /// logged and yields false.
        /// </summary>
        public bool CheckRedirectUri(string url)
        {
            try
            {
                var uri = new Uri(url);
                var baseUri = new Uri(uri.GetLeftPart(UriPartial.Authority));
                return baseUri == new Uri(generalConfig.Value.SiteUrl) || baseUri == new Uri(oidcConfig.Value.Authority);
            }
            catch (Exception e)
            {
                logger.LogError(e, $"Invalid redirect URL: {url}");
            }
            return false;
        }

        /// <summary>
        /// Reverses the token from TrackEmail; malformed Base64 or a payload that fails Unprotect
        /// throws here and reaches the caller, while an unknown id is logged and returns null.
        /// </summary>
        private async Task<Notification> getNotificationAsync(string encodedNotificationId)
        {
            var encryptedNotificationId = Base64UrlEncoder.Decode(encodedNotificationId);
            var notificationIdBytes = dataProtector.Unprotect(Convert.FromBase64String(encryptedNotificationId));
            Guid notificationId = new Guid(notificationIdBytes);
            var notification = await dbContext.Notifications.FirstOrDefaultAsync(n => n.Id == notificationId);

            if (notification is null)
                logger.LogError($"Notification {notificationId} not found for encoded {encodedNotificationId}");
            return notification;
        }

        public async Task SavePixelAsync(Guid id, string encodedNotificationId, string ip)
        {
            var notification = await getNotificationAsync(encodedNotificationId);

            if (notification is null)
                return;

            // Evidence is keyed by the given id, so repeated calls with the same id store a single
            // pixel record.
            var existingEvidence = await dbContext.NotificationEvidences.AnyAsync(ne => ne.Id == id);
            if (!existingEvidence)
            {
                saveEvidence(id, Api.NotificationEvidenceTypes.Pixel, ip, notification.Id);
                await dbContext.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Unlike the pixel path, clicks are not de-duplicated: each call adds a row with a newly
        /// generated id.
        /// </summary>
        public async Task SaveLinkAsync(string encodedNotificationId, string encodedText, string ip)
        {

            var notification = await getNotificationAsync(encodedNotificationId);

            if (notification is null)
                return;


            string text = null;
            // Empty or missing text leaves Text null instead of attempting to decode it.
            if (!string.IsNullOrEmpty(encodedText))
            {
                var encryptedText = Base64UrlEncoder.Decode(encodedText);
                var textBytes = dataProtector.Unprotect(Convert.FromBase64String(encryptedText));
                text = Encoding.UTF8.GetString(textBytes);
            }
            saveEvidence(null, Api.NotificationEvidenceTypes.Link, ip, notification.Id, text);
            await dbContext.SaveChangesAsync();
        }

        /// <summary>
        /// Only stages the entity in the context; callers must call SaveChangesAsync to persist it.
        /// A null id gets a new Guid.
        /// </summary>
        private NotificationEvidence saveEvidence(Guid? id, NotificationEvidenceTypes type, string ip, Guid notificationId, string text = null)
        {
            var evidence = new NotificationEvidence
            {
                Id = id ?? Guid.NewGuid(),
                Type = type,
                CreationDate = DateTimeOffset.Now,
                Ip = ip,
                NotificationId = notificationId,
                Text = text.Truncate(250)
            };
            dbContext.NotificationEvidences.Add(evidence);
            return evidence;
        }
    }
}
