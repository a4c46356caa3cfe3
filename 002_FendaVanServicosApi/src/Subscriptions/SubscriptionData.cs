/*
 * Subscription input: Name is required and at most 300 chars, Cns required and at most 10, Alias
 * optional up to 300; the other fields carry no validation attributes.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace FendaVan.Servicos.Api.Subscriptions
{
    public class SubscriptionData
    {

        [Required, MaxLength(300)]
        public string Name { get; set; }

        [Required, MaxLength(10)]
        public string Cns { get; set; }

        [MaxLength(300)]
        public string Alias { get; set; }
        public AddressData Address { get; set; }
        public bool SendNotifications { get; set; }
        public string NotificationEmailAddress { get; set; }
        public Guid? PriceTableId { get; set; }
    }
}
