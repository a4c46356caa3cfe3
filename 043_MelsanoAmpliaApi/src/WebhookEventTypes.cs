using Melsano.DataAnnotations;


namespace Melsano.Amplia.Api
{
    /// <summary>
    /// The Code attribute gives each event a text form alongside its number.
    /// </summary>
    public enum WebhookEventTypes
    {
        [Code("ORD_ISSD")]
        OrderCertificateIssued = 1,
        // Names used by the site and the clients of other versions; aliases share the value of the name they repeat.
        [Code("ORD_ISSD")] CertificateIssued = OrderCertificateIssued,
    }
}
