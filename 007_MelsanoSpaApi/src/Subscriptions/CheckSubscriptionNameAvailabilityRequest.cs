/*
 * Asks whether a subscription name is available; Name is required and limited to 300 characters,
 * and Id is optional.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Spa.Api.Subscriptions
{
    public class CheckSubscriptionNameAvailabilityRequest
    {
        [Required]
        [MaxLength(300)]
        public string Name { get; set; }
        public Guid? Id { get; set; }
    }
}
