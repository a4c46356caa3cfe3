/*
 * Wraps card data with a DoNotSend flag and an IsNewVersion flag.
 */
namespace Melsano.Psc.Api.Notifications
{
    public class PinPukCardNotificationData
    {
        public PinPukCardData CardData { get; set; }
        public bool DoNotSend { get; set; }
        public bool IsNewVersion { get; set; }
    }
}
