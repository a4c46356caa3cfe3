/*
 * Contract that each attribute-specific validator implements; DeferValidation selects one by
 * attribute type.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.DataAnnotations
{
    public interface IValidator<TAttribute> where TAttribute : ValidationAttribute
    {
        ValidationResult Validate(object value, ValidationContext validationContext, TAttribute attribute);
    }
}
