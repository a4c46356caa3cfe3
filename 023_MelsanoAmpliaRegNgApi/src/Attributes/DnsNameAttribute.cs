/*
 * Accepts a field or property when it is empty, or when Validations.IsValidDnsName finds a DNS
 * name, an IPv4 or IPv6 address, or a "*." wildcard name.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Attributes
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class DnsNameAttribute : ValidationAttribute
    {
        public DnsNameAttribute()
        {
        }

        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            if (string.IsNullOrEmpty(value?.ToString()))
            {
                // not validating, one can add a Required attribute.
                return ValidationResult.Success;
            }
            // Whitespace-only text gets past the empty check and fails here; a set ErrorMessage
            // replaces the "Invalid DNS" text.
            if (!Validations.IsValidDnsName(value.ToString()))
            {
                return new ValidationResult(ErrorMessage ?? "Invalid DNS");
            }
            return ValidationResult.Success;
        }
    }
}
