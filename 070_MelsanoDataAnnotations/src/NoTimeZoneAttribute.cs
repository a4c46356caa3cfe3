/*
 * Validation attribute for fields and properties that hands every check to DeferValidation, which
 * finds an IValidator<NoTimeZoneAttribute>.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.DataAnnotations
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class NoTimeZoneAttribute : ValidationAttribute
    {
        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            return validationContext.DeferValidation(value, this);
        }
    }
}
