/*
 * Passes the validation of a field or property to the IBirthDateValidator in the
 * ValidationContext's services, along with the value, the context and this attribute; if none is
 * registered, `as` yields null and the call throws.
 */
using Melsano.AmpliaRegNg.Api.Validators;
using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Attributes
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class BirthDateAttribute : ValidationAttribute
    {
        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            return (validationContext.GetService(typeof(IBirthDateValidator)) as IBirthDateValidator).IsValid(value, validationContext, this);
        }
    }
}
