/*
 * Holds a list of property names for a class-level check and leaves the actual decision to
 * DeferValidation on the validation context.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.DataAnnotations
{
    /// <summary>
    ///     Attribute to mark different required fields.
    /// </summary>
    [AttributeUsage (AttributeTargets.Class)]
    public class AtLeastOnePropertyAttribute : ValidationAttribute
    {
        public string[] PropertyList { get; }

        /// <summary>
        /// Calling this with no names gives an empty array, not null.
        /// </summary>
        public AtLeastOnePropertyAttribute (params string[] propertyList)
        {
            PropertyList = propertyList;
        }

        protected override ValidationResult IsValid (object value, ValidationContext validationContext)
        {
            return validationContext.DeferValidation (value, this);
        }
    }
}
