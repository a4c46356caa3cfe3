/*
 * Sends a push notification to one device token, with an optional action URL.
 */
using System.Threading.Tasks;

namespace Melsano.Signer.Site.Services
{
    public interface IPushNotificationSender
    {
        Task SendAsync(string deviceToken, string subject, string content, string actionUrl = null);
    }
}
