/*
 * Sets both notarization image ids; unlike SubscriptionModel, they are non-nullable Guids here.
 */
using System;

namespace FendaVan.Servicos.Api.Subscriptions
{
    public class UpdateSubscriptionNotarizationPreferencesRequest
    {
        public Guid NotarizationLogoImageId { get; set; }
        public Guid NotarizationSignatureImageId { get; set; }
    }
}
