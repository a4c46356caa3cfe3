/*
 * Subscription view extending EngineSubscriptionModel with the same address, notification and
 * price table fields as SubscriptionData, plus nullable ids of the notarization logo and signature
 * images.
 */
using Melsano.Spa.Api.Subscriptions;
using System;

namespace FendaVan.Servicos.Api.Subscriptions
{
    public class SubscriptionModel : EngineSubscriptionModel
    {
        public string Cns { get; set; }
        public AddressData Address { get; set; }
        public bool SendNotifications { get; set; }
        public string NotificationEmailAddress { get; set; }
        public Guid? PriceTableId { get; set; }
        public Guid? NotarizationLogoImageId { get; set; }
        public Guid? NotarizationSignatureImageId { get; set; }
    }
}
