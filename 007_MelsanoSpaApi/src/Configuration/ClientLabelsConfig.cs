/*
 * Supplies the words used for a subscription in singular, with article, plural and "all" forms,
 * plus its grammatical gender.
 */
namespace Melsano.Spa.Api.Configuration
{
    public class ClientLabelsConfig
    {
        public string Subscription { get; set; }
        public string TheSubscription { get; set; }
        public string Subscriptions { get; set; }
        public string AllSubscriptions { get; set; }
        public GrammaticalGender SubscriptionGender { get; set; }
    }      
}
