/*
 * Holds the NonDefault switch and hands all checking to the IConditionalRequiredValidator taken
 * from the ValidationContext's services. It passes itself so that validator can read NonDefault,
 * and it throws if that service is not registered.
 */
using Melsano.AmpliaRegNg.Api.Validators;
using System.ComponentModel.DataAnnotations;
using System;

namespace Melsano.AmpliaRegNg.Api.Attributes
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class ConditionalRequiredAttribute : ValidationAttribute
    {
        /// <summary>
        /// nonDefault defaults to false, so a bare [ConditionalRequired] leaves NonDefault off.
        /// </summary>
        public ConditionalRequiredAttribute(bool nonDefault = false)
        {
            this.NonDefault = nonDefault;
        }

        /// <summary>
        /// Se configurado, valida se o valor da propriedade nao possui um valor default.
        /// </summary>
        public bool NonDefault { get; }

        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            return (validationContext.GetService(typeof(IConditionalRequiredValidator)) as IConditionalRequiredValidator).IsValid(value, validationContext, this);
        }
    }
}
