/*
 * Rewrites outgoing notification email HTML so that opening it loads a tracking image and clicking
 * selected links passes through a redirect endpoint, and later records those opens and clicks as
 * notification evidence. TrackEmail builds the tracking parameters: the notification id and each
 * link's text are protected with the class's data protector, turned into standard base64, and that
 * string is then base64url-encoded. getNotificationAsync and SaveLinkAsync reverse those steps
 * when the endpoints are hit. SavePixelAsync and SaveLinkAsync stage rows through saveEvidence and
 * then save them. CheckRedirectUri accepts a URL only when its authority matches the site URL or
 * the OIDC authority.
 */
using HtmlAgilityPack;
using Melsano.Signer.Api;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Classes;
using Melsano.Spa.Engine.Configuration;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Tokens;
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
            // The protector's purpose is this class's full name, so values protected in TrackEmail
            // unprotect only through a protector created with that same purpose.
            this.dataProtector = dataProtectionProvider.CreateProtector(typeof(EmailTrackingService).FullName);
            this.generalConfig = generalConfig;
            this.dbContext = dbContext;
            this.logger = logger;
            this.oidcConfig = oidcConfig;
        }

        /// <summary>
        /// Points each anchor that has a non-empty href at the site's /trdir endpoint. The original
        /// URL goes in l (URL-encoded), the caller's notification value in n, and the protected
        /// link text in t. A null collection, which SelectNodes returns when nothing matches, is
        /// skipped, and anchors without an href are left as they are.
        /// </summary>
        private void updateLinks(HtmlNodeCollection collection, string notification)
        {
            if (collection != null)
            {
                foreach (var href in collection)
                {
                    var att = href.Attributes["href"];
                    if (att != null && !string.IsNullOrEmpty(att.Value))
                    {
                        var originalUrl = att.Value;
                        var linkText = href.InnerText?.Trim();
                        // Empty or whitespace-only link text gives an empty t, which SaveLinkAsync
                        // reads as no text.
                        var encodedText = !string.IsNullOrEmpty(linkText)
                            ? Base64UrlEncoder.Encode(Convert.ToBase64String(dataProtector.Protect(System.Text.Encoding.UTF8.GetBytes(linkText))))
                            : string.Empty;
                        // The relative part starts with a slash, so it replaces any path already
                        // in SiteUrl and keeps only its scheme, host and port.
                        att.Value = new Uri(new Uri(generalConfig.Value.SiteUrl), $"/trdir?l={System.Web.HttpUtility.UrlEncode(originalUrl)}&n={notification}&t={encodedText}").ToString();
                    }
                }
            }
        }

        /// <summary>
        /// Returns the rewritten HTML. On any exception it logs the error and returns the content
        /// unchanged, so sending can go on without tracking.
        /// </summary>
        public string TrackEmail(string content, Guid notificationId)
        {
            try
            {
                var encodedNotificationId = Base64UrlEncoder.Encode(Convert.ToBase64String(dataProtector.Protect(notificationId.ToByteArray())));
                HtmlDocument doc = new HtmlDocument();
                doc.LoadHtml(content);
                // SelectNodes yields null when there is no body element, so this call throws and
                // the method ends in the catch with the original content.
                var body = doc.DocumentNode.SelectNodes("//body").FirstOrDefault();
                if (body != null)
                {
                    // The fresh Guid in t makes every generated pixel URL distinct.
                    var apigw = new Uri(new Uri(generalConfig.Value.SiteUrl), "/timage?t=" + Guid.NewGuid().ToString() + "&n=" + encodedNotificationId);
                    var imageTag = HtmlNode.CreateNode($"<img src=\"{apigw}\" />");
                    body.PrependChild(imageTag);
                }

                // The XPath compares the whole class attribute, so an anchor whose class holds
                // more than one value matches none of these queries and keeps its link.
                var links = new List<HtmlNodeCollection>()
                {
                    doc.DocumentNode.SelectNodes("//a[@class=\"button-link\"]"),
                    doc.DocumentNode.SelectNodes("//a[@class=\"anchor-link\"]"),
                    doc.DocumentNode.SelectNodes("//a[@class=\"extra-link\"]"),
                    doc.DocumentNode.SelectNodes("//a[@class=\"public-action-link\"]"),
                    doc.DocumentNode.SelectNodes("//a[@class=\"item-link\"]")
                };
                // Every link gets the same encoded notification id, so clicks can be traced back
                // to the notification.
                foreach (var href in links)
                {
                    updateLinks(href, encodedNotificationId);
                }

                using (var sw = new StringWriter())
                {
                    // Serializes the modified document, including the added image and the
                    // rewritten hrefs.
                    doc.Save(sw);
                    return sw.ToString();
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Error tracking notification {NotificationId}", notificationId);
                return content;
            }
        }

        /// <summary>
        /// Rebuilds a Uri from just the scheme, host and port of the URL and compares it with the
        /// two configured URIs using Uri equality. A relative or malformed URL throws, is logged,
        /// and gives false.
        /// </summary>
        public bool CheckRedirectUri(string url)
        {
            try
            {
                var uri = new Uri(url);
                var authority = new Uri(uri.GetLeftPart(UriPartial.Authority));
                return (authority == new Uri(generalConfig.Value.SiteUrl) || authority == new Uri(oidcConfig.Value.Authority));
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Invalid redirect URL: " + url);
            }
            return false;
        }

        /// <summary>
        /// Reverses TrackEmail's encoding to recover the Guid. Malformed input or a failed
        /// unprotect throws to the caller. A valid id with no matching row is logged and gives
        /// null.
        /// </summary>
        private async Task<Notification?> getNotificationAsync(string encodedNotificationId)
        {
            var encodedProton64 = Base64UrlEncoder.Decode(encodedNotificationId);
            var protected64 = Convert.FromBase64String(encodedProton64);
            var protectedBytes = dataProtector.Unprotect(protected64);
            // Guid(byte[]) needs exactly 16 bytes, which is what ToByteArray produced before
            // protection.
            var notificationId = new Guid(protectedBytes);
            var notification = await dbContext.Notifications.FirstOrDefaultAsync(n => n.Id == notificationId);
            if (notification == null)
            {
                logger.LogError($"Notification {notificationId} not found for encoded {encodedNotificationId}");
            }
            return notification;
        }

        /// <summary>
        /// Records at most one EmailReadPixel evidence per notification, and only while
        /// ReadDateDerived is still null. The caller's id becomes the evidence id.
        /// </summary>
        public async Task SavePixelAsync(Guid id, string encodedNotificationId, string ip)
        {
            var notification = await getNotificationAsync(encodedNotificationId);
            if (notification == null)
            {
                return;
            }

            if (notification.ReadDateDerived == null)
            {
                // The lookup filters on TypeCode, so it uses the code that EnumEncoding yields for
                // the pixel type rather than the enum value.
                var pixelCode = Melsano.Spa.Engine.EnumEncoding.GetCode(NotificationEvidenceTypes.EmailReadPixel);
                var evPix = await dbContext.NotificationEvidences.FirstOrDefaultAsync(n => n.NotificationId == notification.Id &&
                    n.TypeCode == pixelCode);
                if (evPix == null)
                {
                    saveEvidence(id, NotificationEvidenceTypes.EmailReadPixel, ip, notification.Id);
                }
            }
            // Called even when nothing was staged, in which case it writes nothing.
            await dbContext.SaveChangesAsync();
        }

        /// <summary>
        /// Unlike the pixel, every call adds a new LinkVisit evidence, so repeated clicks give
        /// repeated rows.
        /// </summary>
        public async Task SaveLinkAsync(string encodedNotificationId, string encodedText, string ip)
        {
            var notification = await getNotificationAsync(encodedNotificationId);
            if (notification == null)
            {
                return;
            }
            string? text = null;
            if (!string.IsNullOrEmpty(encodedText))
            {
                // Decodes t in the same order updateLinks encoded it: base64url, then base64, then
                // unprotect, then UTF-8.
                var encodedProton64 = Base64UrlEncoder.Decode(encodedText);
                var protected64 = Convert.FromBase64String(encodedProton64);
                var protectedBytes = dataProtector.Unprotect(protected64);
                text = System.Text.Encoding.UTF8.GetString(protectedBytes);
            }
            saveEvidence(null, NotificationEvidenceTypes.LinkVisit, ip, notification.Id, text);
            await dbContext.SaveChangesAsync();
        }

        /// <summary>
        /// Only adds the entity to the context; callers must call SaveChangesAsync. A null id gets
        /// a new Guid, CreationDate uses the server's local offset, and the text passes through
        /// Truncate(250).
        /// </summary>
        private NotificationEvidence saveEvidence(Guid? id, NotificationEvidenceTypes type, string ip, Guid notificationId, string? text = null)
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
