/*
 * Two location strings: one for the signature stamp image and one for the signature image.
 */
namespace FendaVan.Servicos.Api.Subscriptions
{
    public class SubscriptionImagesLinks
    {
        public string SignatureStampImageLocation { get; set; }
        public string SignatureImageLocation { get; set; }
    }
}
