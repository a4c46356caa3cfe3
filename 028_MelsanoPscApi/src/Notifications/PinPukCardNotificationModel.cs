/*
 * Returns card bytes, a card ticket, and a nullable WasSentSuccessfully that may stay unset.
 */
namespace Melsano.Psc.Api.Notifications
{
    public class PinPukCardNotificationModel
    {
        public byte[] CardContent { get; set; }
        public bool? WasSentSuccessfully { get; set; }
        public string CardTicket { get; set; }
    }
}
