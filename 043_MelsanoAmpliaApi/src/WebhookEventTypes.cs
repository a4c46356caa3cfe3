using Melsano.DataAnnotations;


namespace Melsano.Amplia.Api
{
    /// <summary>
    /// The Code attribute gives each event a text form alongside its number.
    /// </summary>
    public enum WebhookEventTypes
    {
        [Code("ORD_ISSD")]
        OrderCertificateIssued = 1
    }
}
