/*
 * Stores one key-value setting of up to 600 characters, tied to an agent, a subscription, both or
 * neither, since both keys are nullable.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Melsano.Signer.Site.Entities
{
    public class Setting
    {
        public Guid Id { set; get; }
        [Required]
        [MaxLength(100)]
        public string Key { set; get; }

        [MaxLength(600)]
        public string Value { set; get; }

        public Guid? AgentId { set; get; }
        public Agent Agent { set; get; }

        public Guid? SubscriptionId { set; get; }
        public Subscription Subscription { get; set; }        
    }
}
