/*
 * Hands validation of a field or property to the IFlavourIdentifierValidator from the
 * ValidationContext's services, with the value, the context and this attribute; without that
 * service the call throws.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Attributes
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class FlavourIdentifierAttribute : ValidationAttribute
    {
        public FlavourIdentifierAttribute()
        {
        }

        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            return (validationContext.GetService(typeof(Validators.IFlavourIdentifierValidator)) as Validators.IFlavourIdentifierValidator).IsValid(value, validationContext, this);
        }
    }
}
