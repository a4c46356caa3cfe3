/*
 * Marks a parameter, property or field at most once and leaves the check itself to DeferValidation
 * on the validation context.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.DataAnnotations
{
    /// <summary>
    /// Attribute to validate for not default values
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
    public class RequiredNonDefaultAttribute : ValidationAttribute
    {

        /// <summary>
        /// The base class falls back to this text as the error message when none is set on the
        /// attribute.
        /// </summary>
        public RequiredNonDefaultAttribute() : base("There is a required field which cannot be empty.")
        {
        }

        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            return validationContext.DeferValidation(value, this);
        }
    }
}
