/*
 * Holds a flow action ticket's recipient contact, requester, rule user and expiry, and
 * Newtonsoft.Json skips null values when writing it. Two computed properties are kept out of the
 * JSON: one checks expiry against the current clock, and the other works out which authentication
 * route the ticket uses. After deserialization, the obsolete sign-rule user id fills RuleUserId
 * when that is empty.
 */
using System;
using System.Runtime.Serialization;

namespace Melsano.Signer.Site.Classes.Dto
{
    [Newtonsoft.Json.JsonObject(ItemNullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
    public class FlowActionTicketDto
    {
        public Guid FlowActionId { get; set; }
        public string RecipientEmail { get; set; }
        public string RecipientPhone { get; set; }

        /// <summary>
        /// Define o provedor para o caso de ser enviado por SMS.
        /// </summary>
        public TicketPhoneAuthenticationType? PhoneAuthenticationType { get; set; }
        public Guid? RequesterApplicationId { get; set; }
        public Guid? RequesterUserId { get; set; }

        [Obsolete("Use RuleUserId")]
        public Guid? SignRuleUserId { get; set; }
        public Guid? RuleUserId { get; set; }
        public DateTimeOffset ExpirationDate { get; set; }

        /// <summary>
        /// The comparison is strict, so a ticket whose expiry equals the current instant is not yet
        /// expired.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public bool IsExpired => ExpirationDate < DateTimeOffset.Now;

        [Newtonsoft.Json.JsonIgnore]
        public FlowActionTicketAuthenticationType AuthenticationType
        {
            // Checks in a fixed order: a requester application first, then email, then phone. For
            // example, a ticket with both email and phone yields Email. A phone with no provider
            // set falls through to None.
            get
            {
                if (RequesterApplicationId.HasValue)
                    return FlowActionTicketAuthenticationType.Application;

                if (!string.IsNullOrEmpty(RecipientEmail))
                    return FlowActionTicketAuthenticationType.Email;

                if (!string.IsNullOrEmpty(RecipientPhone))
                {
                    if (PhoneAuthenticationType != null)
                    {
                        switch (PhoneAuthenticationType.Value)
                        {
                            case TicketPhoneAuthenticationType.SMS:
                                return FlowActionTicketAuthenticationType.SMS;
                            case TicketPhoneAuthenticationType.Whatsapp:
                                return FlowActionTicketAuthenticationType.Whatsapp;
                        }
                    }
                }

                return FlowActionTicketAuthenticationType.None;
            }
        }

        /// <summary>
        /// Lets payloads that carry only SignRuleUserId still fill RuleUserId. A RuleUserId already
        /// present is never overwritten.
        /// </summary>
        [OnDeserialized]
        internal void OnDeserializedMethod(StreamingContext context)
        {
            if (!RuleUserId.HasValue)
            {
                if (SignRuleUserId.HasValue)
                {
                    RuleUserId = SignRuleUserId;
                }
            }
        }
    }

    public enum FlowActionTicketAuthenticationType
    {
        None,
        Application,
        Email,
        SMS,
        Whatsapp,
    }

    public enum TicketPhoneAuthenticationType
    {
        SMS,
        Whatsapp
    }
}
