/*
 * Notification toggle and email address, matching the SubscriptionData notification fields.
 */
namespace FendaVan.Servicos.Api.Subscriptions
{
    public class UpdateSubscriptionPreferencesRequest
    {
        public bool SendNotifications { get; set; }
        public string NotificationEmailAddress { get; set; }
    }
}
