/*
 * Passes an object if any property named in the attribute's PropertyList exists on its runtime
 * type and holds a non-null value. A null object also passes. Otherwise the result carries the
 * attribute's ErrorMessage, or a message listing every name.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;

namespace Melsano.DataAnnotations
{
    internal class AtLeastOnePropertyValidator : IValidator<AtLeastOnePropertyAttribute>
    {
        public ValidationResult Validate(object value, ValidationContext validationContext, AtLeastOnePropertyAttribute attribute)
        {
            if (value == null)
            {
                return ValidationResult.Success;
            }

            foreach (var propertyName in attribute.PropertyList)
            {
                // A name with no matching public property is skipped, so a mistyped name only
                // counts as not set.
                var propertyInfo = value.GetType().GetRuntimeProperty(propertyName);
                if (propertyInfo != null && propertyInfo.GetValue(value, null) != null)
                {
                    return ValidationResult.Success;
                }
            }

            return new ValidationResult(attribute.ErrorMessage ?? $"At least one of the following properties must be set: {string.Join(", ", attribute.PropertyList)}");
        }
    }
}
