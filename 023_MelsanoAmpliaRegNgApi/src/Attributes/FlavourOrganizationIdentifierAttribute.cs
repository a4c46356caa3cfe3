/*
 * Does no checking of its own. It forwards the value, the context and itself to the
 * IFlavourOrganizationIdentifierValidator registered in the ValidationContext's services, and
 * fails with an exception when none is registered.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Attributes
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class FlavourOrganizationIdentifierAttribute : ValidationAttribute
    {
        public FlavourOrganizationIdentifierAttribute()
        {
        }

        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            return (validationContext.GetService(typeof(Validators.IFlavourOrganizationIdentifierValidator)) as Validators.IFlavourOrganizationIdentifierValidator).IsValid(value, validationContext, this);
        }
    }
}
