/*
 * Holds the display texts a client uses for the word subscription in its singular, definite,
 * plural, "all" and selection forms.
 */
namespace Melsano.AmpliaReg.Api.Configuration
{
    public class ClientLabelsConfig
    {
        public string Subscription { get; set; }
        public string TheSubscription { get; set; }
        public string Subscriptions { get; set; }
        public string AllSubscriptions { get; set; }
        public string SelectSubscription { get; set; }
    }
}
