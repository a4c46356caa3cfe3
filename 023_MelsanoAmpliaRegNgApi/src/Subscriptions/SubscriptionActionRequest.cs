/*
 * The action Type carries a non-default requirement. Reason is optional free text with no length
 * limit here.
 */
using Melsano.DataAnnotations;
using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Subscriptions
{
    public class SubscriptionActionRequest
    {
        public string Reason { get; set; }

        [RequiredNonDefault]
        public SubscriptionActionTypes Type { get; set; }
    }
}
