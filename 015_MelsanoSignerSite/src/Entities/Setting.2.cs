/*
 * Key/value setting with a value of up to 600 characters, optionally tied to an Agent and a
 * Subscription through nullable foreign keys; either, both or neither may be set.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Site.Entities {
    public class Setting {
        public Guid Id { get; set; }

        [Required]
        [MaxLength(100)]
        public string Key { get; set; } = null!;

        [MaxLength(600)]
        public string? Value { get; set; }

        public Guid? AgentId { get; set; }
        public Agent? Agent { get; set; }

        public Guid? SubscriptionId { get; set; }
        public Subscription? Subscription { get; set; }

    }
}
