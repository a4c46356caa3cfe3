/*
 * Forwards checking to the IPhoneNumberValidator in the ValidationContext's services, passing the
 * value, the context and itself; that service must be registered or the call throws.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Attributes
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class PhoneNumberAttribute : ValidationAttribute
    {
        public PhoneNumberAttribute()
        {
        }

        /// <summary>
        /// Passes errorMessage to the ValidationAttribute base as this attribute's error message.
        /// </summary>
        public PhoneNumberAttribute(string errorMessage) : base(errorMessage)
        {
        }

        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            return (validationContext.GetService(typeof(Validators.IPhoneNumberValidator)) as Validators.IPhoneNumberValidator).IsValid(value, validationContext, this);
        }
    }
}
